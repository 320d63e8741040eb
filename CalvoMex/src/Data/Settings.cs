/*
 * Stores named string settings in a text file of Name=Value lines and exposes static folder paths
 * and fixed defaults. The constructor builds the file path under AppFullPath, then either creates
 * the file with a single ParentWindow entry or loads every line into _savedSettings. The getters
 * and setters then work on that in-memory list. Each setter, and each getter that has to add a
 * missing default, calls SaveSettings, which rewrites the whole file from the list. GetSetting and
 * GetSettingList convert stored text back to string, int, double or bool and fall back to the
 * caller's default when that fails.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CalvoMex.Debugging;
using CalvoMex.Utils;
using System.Reflection;
using System.ComponentModel;
using System.IO;

namespace CalvoMex.Data
{
    /// <summary>
    ///     A class to get and set settings from file easily
    /// </summary>
    public class Settings
    {
        /// <summary>
        /// Month, day, hour, minute and second use single-letter specifiers, so they are written
        /// without leading zeros.
        /// </summary>
        public const string DateTimeFormat = "yyyy/M/d";
        public const string DateTimeFormatLong = "yyyy/M/d H:m:s";
        public const double WarningPeriod = 30;
        public const double WarningUses = 10;

        /// <summary>
        ///     The list of all settings as a read only collection
        /// </summary>
        public ReadOnlyCollection<Setting> AllSettings => _savedSettings.AsReadOnly();

        /// <summary>
        ///     Location of setting file on the local machine
        /// </summary>
        private string _settingsFilePath;

        /// <summary>
        ///     A writable collection of all settings
        /// </summary>
        private readonly List<Setting> _savedSettings = new List<Setting>();

        /// <summary>
        /// Delegates with "none" as the ParentWindow value written into a newly created file.
        /// </summary>
        public Settings(List<string> subFolders, string fileName = "Settings")
            : this(subFolders, fileName, "none")
        {
            // Empty
        }

        /// <summary>
        ///     This is my own ini / settings system becase C# lacked one
        /// </summary>
        /// <param name="fileName">The .ini file to create and save to</param>
        /// <param name="parentSettingFileName"></param>
        /// <param name="subFolders"></param>
        public Settings(List<string> subFolders, string fileName, string parentSettingFileName)
        {
            // For subFolders ["A", "B"] and fileName "Settings" the path is
            // AppFullPath\A\B\Settings.data, using the platform's directory separator.
            _settingsFilePath =
                Path.Combine(
                    AppFullPath,
                    Path.Combine(subFolders.ToArray()),
                    fileName + ".data");
            Logger.Log($"Opening Settings File: {_settingsFilePath}", LogType.Info, null);

            if (!File.Exists(_settingsFilePath))
            {
                Logger.Log($"File {_settingsFilePath} does not exist.", LogType.Error, null);
                Directory.CreateDirectory(Path.GetDirectoryName(_settingsFilePath));
                // A new file gets one ParentWindow line, and the same entry is added in memory so
                // the list matches the file.
                File.AppendAllText(_settingsFilePath, $"ParentWindow={parentSettingFileName}");
                _savedSettings.Add(new Setting("ParentWindow", parentSettingFileName));
                return;
            }

            // Search all lines for valid settings and add them to _savedSettings
            File.ReadAllLines(_settingsFilePath).ToList()
                .ForEach(line =>
                {
                    try
                    {
                        // Each line splits at its first '=', so "Title=a=b" gives name "Title" and
                        // value "a=b"; a line without '=' makes IndexOf return -1 and Substring
                        // throw, which the catch logs before skipping that line.
                        var key = line.Substring(0, line.IndexOf("=", StringComparison.Ordinal));
                        var val = line.Substring(line.IndexOf("=", StringComparison.Ordinal) + 1);
                        // Repeated names are all kept here; GetSetting later treats such a name as
                        // an error and returns its default.
                        _savedSettings.Add(new Setting(key, val));
                    }
                    catch (Exception e)
                    {
                        Logger.Log($"Line '{line}' is not valid", LogType.Error, e);
                    }
                });
        }

        private static readonly string baseFolder = "CalvoMex";
        private static readonly string licensingFolder = "Licensing";
        private static readonly string loggingFolder = "Logging";

        public static string DeviceIdFilename = "Intelx86_231233.sys";
        public static string SoftwareLicenseFilename = "Driver.sys";
        public static string TracingInfoFilename = "Instances.tmp";
        public static string SessionListLayoutFilename = "SessionListLayout.xml";

        /// <summary>
        /// Each read builds a fresh TimeSpan; DoubleRefreshRate adds RefreshRate to itself, giving
        /// 30 seconds.
        /// </summary>
        public static TimeSpan DefaultTimeSpan => new TimeSpan(0, 0, 15);
        public static TimeSpan RefreshRate => new TimeSpan(0, 0, 15);
        public static TimeSpan DoubleRefreshRate => RefreshRate + RefreshRate;
        public static TimeSpan ShorterRefreshRate => new TimeSpan(0, 0, 1);
        public static string[] StringSeparator = new[] { ":" };

        public static string DefaultOrgName = "Enter company name here";
        public static string DefaultUserName = "Enter user name here";
        public static string DefaultEmail = "Enter contact email here";

        /// <summary>
        /// Every read creates CalvoMexFullPath joined with the name from
        /// AssemblyNameParser.GetAssemblyName if it is absent, so callers can write into the
        /// returned folder at once.
        /// </summary>
        public static string AppFullPath
        {
            get
            {
                var fullPath = Path.Combine(CalvoMexFullPath, AssemblyNameParser.GetAssemblyName());
                Directory.CreateDirectory(fullPath);
                return fullPath;
            }
        }

        /// <summary>
        /// Appends the platform directory separator, e.g. C:\Data becomes C:\Data\ on Windows; a
        /// path already ending in a separator gets a second one.
        /// </summary>
        public static string MatlabPathFormat(string windowsPath)
        {
            return windowsPath + Path.DirectorySeparatorChar;
        }

        public static string CalvoMexFullPath
        {
            get
            {
                // The documents folder shared by all users, plus baseFolder, created on every
                // read.
                var fullPath = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments),
                    baseFolder);
                Directory.CreateDirectory(fullPath);

                return fullPath;
            }
        }

        /// <summary>
        /// Returns the all-users application data folder itself, with no program subfolder added.
        /// </summary>
        public static string CalvoMexKeyIdPath
        {
            get
            {
                var path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>
        /// Returns the all-users pictures folder itself, with no program subfolder added.
        /// </summary>
        public static string CalvoMexLicensePath
        {
            get
            {
                var path = Environment.GetFolderPath(Environment.SpecialFolder.CommonPictures);
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>
        /// Same root as CalvoMexFullPath with licensingFolder beneath it, created on each read.
        /// </summary>
        public static string CalvoMexC2VPath
        {
            get
            {
                var c2VCodePath1 =
                    Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments),
                        baseFolder,
                        licensingFolder);

                Directory.CreateDirectory(c2VCodePath1);
                return c2VCodePath1;
            }
        }

        /// <summary>
        /// Only the parent folder is created here, via AppFullPath; the Logging folder itself is
        /// not.
        /// </summary>
        public static string CalvoMexLoggingPath
        {
            get
            {
                return Path.Combine(AppFullPath, loggingFolder);
            }
        }

        /// <summary>
        /// Places the file directly under AppFullPath without the constructor's subfolders; nothing
        /// is loaded or saved here, so the next SaveSettings writes the current list to the new
        /// path.
        /// </summary>
        public void UpdateSettingsPath(string newFileName)
        {
            _settingsFilePath = Path.Combine(AppFullPath, newFileName + ".data");
        }

        /// <summary>
        ///     Saves the in memory settings to hard drive file
        /// </summary>
        public void SaveSettings()
        {
            try
            {
                // Deleting first turns the following append into a full rewrite, since
                // AppendAllLines would otherwise add after the old content.
                if (File.Exists(_settingsFilePath))
                {
                    try
                    {
                        File.Delete(_settingsFilePath);
                    }
                    catch (Exception e)
                    {
                        Logger.Log($"Failed to save {_settingsFilePath}", LogType.Error, e);
                    }
                }
                // Lines are written in list order as Name=Value, the same form the constructor
                // reads back.
                File.AppendAllLines(_settingsFilePath, _savedSettings.Select(s => s.Name + "=" + s.Value));
            }
            catch (Exception e)
            {
                Logger.Log($"Failed to save {_settingsFilePath}", LogType.Error, e);
            }
        }

        /// <summary>
        ///     Returns a single saved setting or a default value is it can't be found or return null if no setting or default
        ///     value is provided
        /// </summary>
        /// <typeparam name="T">The type of variable the setting is</typeparam>
        /// <param name="settingName"></param>
        /// <param name="defaultVal">A default variable if no setting value was found</param>
        /// <returns>the retrieved setting</returns>
        public T GetSetting<T>(string settingName, T defaultVal)
        {
            Setting setting = null;
            try
            {
                // SingleOrDefault throws InvalidOperationException when the name occurs more than
                // once, so a duplicated name always yields defaultVal and the entries are left as
                // they are.
                setting = _savedSettings.SingleOrDefault(k => k.Name == settingName);
            }
            catch (InvalidOperationException e)
            {
                Logger.Log("Some Settings.data file has more than one line for same Control", LogType.Error, e);
                return defaultVal;
            }
            // A missing name is stored with defaultVal's ToString text, or null if defaultVal is
            // null, and the file is saved before defaultVal is returned.
            if (setting == null || setting.Name != settingName) //False if the setting does not exist
            {
                var val = defaultVal?.ToString();
                _savedSettings.Add(new Setting(settingName, val));
                SaveSettings();
                return defaultVal;
            }
            //True if the setting exists
            var converter = TypeDescriptor.GetConverter(typeof(T));
            //Works when the setting is a string
            if (typeof(T) == typeof(string))
            {
                return (T)converter.ConvertFrom(setting.Value);
            }
            else if (typeof(T) == typeof(int))
            {
                int dummy;
                // TryParse checks the text first, so a malformed value, e.g. "abc" read as int,
                // falls through to defaultVal without throwing and without changing the stored
                // text.
                if (int.TryParse(setting.Value, out dummy))
                {
                   return (T)converter.ConvertFrom(setting.Value);
                }
            }
            else if (typeof(T) == typeof(double))
            {
                double dummy;
                if (double.TryParse(setting.Value, out dummy))
                {
                    return (T)converter.ConvertFrom(setting.Value);
                }
            }
            else if (typeof(T) == typeof(bool))
            {
                bool dummy;
                if (bool.TryParse(setting.Value, out dummy))
                {
                    return (T)converter.ConvertFrom(setting.Value);
                }
            }
            else
            {
                // Types other than string, int, double and bool are logged and answered with
                // defaultVal.
                Logger.Log("Unsupported ezKeyType:" + typeof(T), LogType.Error, new ArgumentException());
            }
            return defaultVal;
        }

        /// <summary>
        /// Reads a comma-joined list; unlike GetSetting it takes the first entry when a name is
        /// repeated, and it throws on an empty name or a null default instead of logging.
        /// </summary>
        public List<T> GetSettingList<T>(string settingName, List<T> defaultVal)
        {
            if (string.IsNullOrEmpty(settingName))
                throw new ArgumentException("settingName can't be " + settingName);
            if (defaultVal == null)
                throw new ArgumentNullException("defaultVal can't be null");
            var setting = _savedSettings.FirstOrDefault(k => k.Name == settingName);
            //False if the setting does not exist
            if (setting == null || setting.Name != settingName)
            {
                // A missing name is stored as the default items joined by commas, e.g. [1, 2]
                // becomes "1,2", and saved.
                _savedSettings.Add(new Setting(settingName, string.Join(",", defaultVal)));
                SaveSettings();
                return defaultVal;
            }
            // An empty stored value returns the default list rather than a list with one empty
            // item.
            if (setting.Value == "") return defaultVal;
            // The element type is read from defaultVal's runtime generic argument.
            var type = defaultVal.GetType().GetGenericArguments()[0];
            try
            {
                // Items are split on every comma with no escaping, so a string item that contained
                // a comma comes back as two items; "True,False" read as bool gives [true, false].
                if (type == typeof(string)) return setting.Value.Split(',').ToList().Cast<T>().ToList();
                if (type == typeof(bool)) return setting.Value.Split(',').Select(bool.Parse).ToList().Cast<T>().ToList();
                if (type == typeof(double)) return setting.Value.Split(',').Select(double.Parse).ToList().Cast<T>().ToList();
                if (type == typeof(int)) return setting.Value.Split(',').Select(int.Parse).ToList().Cast<T>().ToList();
            }
            catch (Exception e) when (e is FormatException || e is OverflowException)
            {
            }
            // Reached after a FormatException or OverflowException during parsing, or when the
            // element type is none of string, bool, double or int.
            return defaultVal;
        }

        /// <summary>
        ///     Sets a setting using a variable of the generic type
        /// </summary>
        /// <typeparam name="T">The type of the val param</typeparam>
        /// <param name="settingName"></param>
        /// <param name="value">The saved value</param>
        public void SetSetting<T>(string settingName, T value)
        {
            if (string.IsNullOrEmpty(settingName))
                throw new ArgumentException("settingName can't be " + settingName);
            if (value == null)
                throw new ArgumentNullException("value can't be null");
            // A name stored twice passes Any, then makes Single throw InvalidOperationException,
            // so neither entry is updated.
            if (_savedSettings.Any(k => k.Name == settingName))
                _savedSettings.Single(k => k.Name == settingName).Value = value.ToString();
            else
                _savedSettings.Add(new Setting(settingName,value.ToString()));
            // Every call rewrites the whole file, so setting many values in a row costs one full
            // write each.
            SaveSettings();
        }

        /// <summary>
        ///     Sets a setting using a variable of the generic type
        /// </summary>
        /// <typeparam name="T">The type of the val param</typeparam>
        /// <param name="settingName"></param>
        /// <param name="value">The saved value</param>
        public void SetSettingList<T>(string settingName, List<T> value)
        {
            var type = typeof(T);
            if (string.IsNullOrEmpty(settingName))
                throw new ArgumentException("settingName can't be " + settingName);
            if (value == null)
                throw new ArgumentNullException("value can't be null");
            if (_savedSettings.Any(k => k.Name == settingName))
            {
                if (type.GetCustomAttributes(false).Contains(typeof(SavedSettingAttribute)))
                {
                    var cmpVal = settingName + "=";
                    foreach (var t in value)
                    {
                        foreach (var propertyInfo in type.GetProperties())
                        {
                            if (propertyInfo.GetCustomAttributes(false).Contains(typeof(SavedSettingAttribute)))
                            {
                                cmpVal += $"{propertyInfo.Name}>{propertyInfo.GetValue(t)}" + ",";
                            }
                        }
                    }
                }
                else
                {
                    // The items are stored comma-joined, e.g. [1, 2, 3] becomes "1,2,3", the form
                    // GetSettingList splits back.
                    _savedSettings.Single(k => k.Name == settingName).Value = string.Join(",", value);
                }
            }
            else
                _savedSettings.Add(new Setting(settingName, string.Join(",", value)));
            
            SaveSettings();
        }
        
    }
}
