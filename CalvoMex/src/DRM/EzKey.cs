/*
 * Reads this machine's licence key, derives a status for it, and writes changes back. The static
 * side logs in to the hardware key and parses its memory; when that login fails, it falls back to
 * the software key files. The constructor performs that read under AllKeysLock and then calls
 * UpdateKeyStatus. The status comes first from the login result, then from the licence data: the
 * key id must match, licences must be present, and time or usage limits are checked. ImportKeyData
 * and WriteToKey write either the hardware memory or the software files, chosen by KeyType.
 */
using System;
using System.Collections.Generic;
using Aladdin.HASP;
using CalvoMex.Data;
using CalvoMex.Debugging;
using CalvoMex.Utils;

namespace CalvoMex.DRM
{
    /// <summary>
    /// The licence key of this machine: a hardware key (HASP dongle, its memory holding the header and the key
    /// data) or a software key (the device id file, the encrypted software licence file for that id and the
    /// tracing file), with the status the key data gives.
    /// </summary>
    public class EzKey
    {
        #region Enums

        /// <summary>
        /// Default only marks a key whose type has not been read yet; the read sets Hardware or
        /// Software.
        /// </summary>
        public enum EzKeyType
        {
            Default,
            Hardware,
            Software
        }

        public enum EzKeyStatus
        {
            KeyMissing,
            Ok,
            /// <summary>
            /// VALID shares Ok's value, so the two compare equal.
            /// </summary>
            VALID = Ok,
            EmptyKey,
            DataCorrupt,
            InvalidLicense,
            Locked,
            TimeExpired,
            TimeNearExpire,
            UseExpired,
            UseNearExpired,
            TooManyInstances,
            GenericError
        }

        public enum LoginStatusType
        {
            KeyMissing,
            LoggedIn,
            EmptyKey,
            BadData,
            Locked,
            HaspDllBrokenOrMissing
        }

        public enum UpdateStatus
        {
            NoError,
            /// <summary>
            /// Success shares NoError's value, 0.
            /// </summary>
            Success = NoError,
            BadV2C,
            WrongKey,
            WriteError
        }

        public enum InstancesNumberVerificationStatus
        {
            Undefined,
            NotChecked,
            Checked,
            Failed
        }

        #endregion Enums

        #region Static

        /// <summary>
        /// Static locks shared by all EzKey instances. In this class AllKeysLock wraps the whole
        /// read in the constructor, and HardwareKeyLock wraps creating and logging in to the Hasp
        /// object.
        /// </summary>
        public static readonly object AllKeysLock = new object();
        public static readonly object HardwareKeyLock = new object();
        public static readonly object SoftwareLicenseFileLock = new object();
        public static readonly object TracingInfoFileLock = new object();
        public static readonly object DeviceIdFileLock = new object();

        /// <summary>
        /// The vendor code: logs in to the hardware key and is the secret of the key texts' encryption.
        /// </summary>
        public static readonly string EzVendorcode = "CalvoMex-EzKey-VendorCode";

        /// <summary>
        /// Starts every key text, so that a decrypted text can be told from a damaged one.
        /// </summary>
        public static readonly string EzKeyHeader = "#EZKEY#";

        public static string License_Directory()
        {
            return Settings.CalvoMexLicensePath;
        }

        public static string ID_Directory()
        {
            return Settings.CalvoMexKeyIdPath;
        }

        public static string Encrypt(string m, string key)
        {
            return EzKeyManager.Encrypt(m, key);
        }

        /// <summary>
        /// Returns null when the text cannot be decrypted.
        /// </summary>
        public static string Decrypt(string encryptedMessage, string key)
        {
            return EzKeyManager.Decrypt(encryptedMessage, key);
        }

        public static string[] DecryptAndSplit(string encryptedMessage, string key, string[] separator)
        {
            // Null from Decrypt is passed through instead of being split. StringSplitOptions.None
            // keeps empty fields, so positions stay fixed: "a##b" split on "#" gives ["a","","b"].
            return Decrypt(encryptedMessage, key)?.Split(separator, StringSplitOptions.None);
        }

        public static bool HasValidHeader(string m)
        {
            // Null text and text shorter than the header are rejected before EzKeyManager is
            // asked.
            return m != null && m.Length >= EzKeyHeader.Length && EzKeyManager.HasValidHeader(m);
        }

        public static string StripHeader(string m)
        {
            return EzKeyManager.StripHeader(m);
        }

        /// <summary>
        /// The encrypted text of a key data export (licence request or update file).
        /// </summary>
        public static string ExportKeyData(EzKeyData _keyData)
        {
            // The header is put in front before encryption, so a reader can check HasValidHeader
            // after decrypting.
            return DRM_Utils.GetEncryptedString(EzKeyHeader + _keyData.ToString());
        }

        /// <summary>
        /// Reads the key data from the hardware key; the beginning instance is the first free slot of its instances.
        /// </summary>
        public static HaspStatus ReadKeyDataFromHaspMemory(out EzKeyData _keyData, out int _beginningInstance, out LoginStatusType _loginStatus)
        {
            _keyData = null;
            _beginningInstance = 0;
            Hasp hasp;
            HaspStatus status;
            // Only the creation and login are locked; the memory read and logout below run outside
            // the lock.
            lock (HardwareKeyLock)
            {
                hasp = new Hasp();
                status = hasp.Login(EzVendorcode);
            }
            _loginStatus = ToLoginStatus(status);
            // On a failed login, the status is returned with null data and a zero beginning
            // instance.
            if (status != HaspStatus.StatusOk)
            {
                return status;
            }

            string content = DRM_Utils.ReadHaspMemory(ref hasp);
            hasp.Logout();
            _keyData = EzKeyConverter.String2KeyData(content);
            if (_keyData == null)
            {
                // Unparseable memory still returns StatusOk, so callers treat the key as hardware;
                // only the login status tells an empty memory (EmptyKey) from unreadable content
                // (BadData).
                _loginStatus = string.IsNullOrEmpty(content) ? LoginStatusType.EmptyKey : LoginStatusType.BadData;
                return status;
            }
            // Example: with two working apps recorded, the beginning instance is 2. Missing
            // tracing data gives 0.
            _beginningInstance = _keyData.TracingInfo?.WorkingApps?.Count ?? 0;
            return status;
        }

        /// <summary>
        /// Reads the key of this machine: the hardware key when one answers, else the software key (device id
        /// file, software licence file for that id, tracing file).
        /// </summary>
        public static void ReadDataFromKey(ref EzKeyType _keyType, out EzKeyData _keyData, out int _deviceId, out LoginStatusType _loginStatus, ref bool _drmIsStarted)
        {
            int beginningInstance;
            HaspStatus status = ReadKeyDataFromHaspMemory(out _keyData, out beginningInstance, out _loginStatus);
            if (status == HaspStatus.StatusOk)
            {
                _keyType = EzKeyType.Hardware;
                // The device id is taken from the key's own licence, so StatusOfKeyData's KeyId
                // check always matches for a hardware key whose licence data exists.
                _deviceId = _keyData?.LicenseData?.KeyId ?? 0;
                _drmIsStarted = true;
                return;
            }

            // Any failed hardware login (key missing, HASP library broken, locked or another
            // error) falls back to the software key. ReadDeviceIdFile then overwrites the login
            // status.
            _keyType = EzKeyType.Software;
            DRM_Utils.ReadDeviceIdFile(out _loginStatus, out _deviceId);
            SoftwareLicense license;
            try
            {
                license = DRM_Utils.ReadSoftwareLicenseFile();
            }
            catch (Exception ex)
            {
                // A licence file that cannot be read is logged and passed on as null instead of
                // aborting the read.
                Logger.Log("Unable to reach the SoftwareLicense file", LogType.Error, ex);
                license = null;
            }
            _keyData = EzKeyData.GetKeyData(DRM_Utils.GetKeyDataFromKey(_deviceId, license));
            if (_keyData != null)
            {
                TracingInformation tracingInfo = DRM_Utils.ReadTracingFile();
                if (tracingInfo == null)
                {
                    // Licence data without a readable tracing file gives BadData, which
                    // UpdateKeyStatus turns into DataCorrupt.
                    _loginStatus = LoginStatusType.BadData;
                }
                else
                {
                    _keyData.SetTracingInfo(tracingInfo);
                }
            }
            _drmIsStarted = true;
        }

        private static LoginStatusType ToLoginStatus(HaspStatus _status)
        {
            switch (_status)
            {
                case HaspStatus.StatusOk:
                    return LoginStatusType.LoggedIn;
                case HaspStatus.HaspNotFound:
                    return LoginStatusType.KeyMissing;
                case HaspStatus.HaspDllBroken:
                case HaspStatus.HaspDllNotFound:
                    return LoginStatusType.HaspDllBrokenOrMissing;
                // Every status not listed, for example any other login error, counts as Locked.
                default:
                    return LoginStatusType.Locked;
            }
        }

        #endregion Static

        #region Key

        public EzKeyType KeyType { get; set; }

        public int DeviceId { get; set; }

        public EzKeyData KeyData { get; set; }

        public EzKeyStatus KeyStatus { get; private set; }

        public LoginStatusType LoginStatus { get; set; }

        /// <summary>
        /// Set once this app has counted its own start in the key's usages.
        /// </summary>
        public bool AppUsesCounterIncreased { get; set; }

        public EzKey(bool _drmIsStarted)
        {
            EzKeyType keyType = EzKeyType.Default;
            EzKeyData keyData;
            int deviceId;
            LoginStatusType loginStatus;
            lock (AllKeysLock)
            {
                // The whole read runs under AllKeysLock, so two keys being built at once do not
                // interleave hardware and file access. KeyStatus still has its default value,
                // KeyMissing, at this point, so the TooManyInstances carry-over in UpdateKeyStatus
                // cannot apply to a new key.
                ReadDataFromKey(ref keyType, out keyData, out deviceId, out loginStatus, ref _drmIsStarted);
            }
            KeyType = keyType;
            KeyData = keyData;
            DeviceId = deviceId;
            LoginStatus = loginStatus;
            UpdateKeyStatus();
        }

        public EzKey(EzKeyType _keyType, int _deviceId, EzKeyData _keyData)
        {
            KeyType = _keyType;
            DeviceId = _deviceId;
            KeyData = _keyData;
            // A key built from given data is assumed logged in, so its status comes from the data
            // alone.
            LoginStatus = LoginStatusType.LoggedIn;
            UpdateKeyStatus();
        }

        public EzKey MakeCopy()
        {
            EzKey copy = new EzKey(KeyType, DeviceId, KeyData == null ? null : new EzKeyData(KeyData));
            // The status fields are copied after construction, so a status set from outside, such
            // as TooManyInstances, replaces the one the copy just computed.
            copy.LoginStatus = LoginStatus;
            copy.KeyStatus = KeyStatus;
            copy.AppUsesCounterIncreased = AppUsesCounterIncreased;
            return copy;
        }

        public string DeviceId_string
        {
            get { return DRM_Utils.Convert_Id_to_string(KeyType, DeviceId); }
        }

        /// <summary>
        /// With missing data these getters return 0, "", DateTime.MinValue, LicenseType.Default or
        /// a new empty dictionary. That dictionary is created on each call, so adding to it never
        /// changes the key.
        /// </summary>
        public int Key_CustomerId => KeyData?.LicenseData?.CustomerId ?? 0;
        public int Key_InstancesNumber => KeyData?.LicenseData?.InstancesNumber ?? 0;
        public int Key_AppUsages => KeyData?.LicenseData?.AppUsages ?? 0;
        public int Key_CurrentAppUsages => KeyData?.TracingInfo?.CurrentAppUsages ?? 0;
        public int Key_DevicesNumber => KeyData?.LicenseData?.DevicesNumber ?? 0;
        public string Key_OrgName => KeyData?.LicenseData?.OrgName ?? "";
        public string Key_UserName => KeyData?.LicenseData?.UserName ?? "";
        public string Key_Email => KeyData?.LicenseData?.Email ?? "";
        public DateTime Key_ExpirationDate => KeyData?.LicenseData?.ExpirationDate ?? DateTime.MinValue;
        public string Key_ExpirationDate_string => Key_ExpirationDate.ToString(Settings.DateTimeFormat);
        public DateTime Key_LastKnownTime => KeyData?.TracingInfo?.LastKnownTime ?? DateTime.MinValue;
        public Dictionary<Product, List<int>> Key_Licenses => KeyData?.LicenseData?.Licenses ?? new Dictionary<Product, List<int>>();
        public string Key_Licenses_string => SeveralUtils.FormatLicenseInformation(Key_Licenses);
        public LicenseType Key_LicType => KeyData?.LicenseData?.LicType ?? LicenseType.Default;
        public string Key_LicType_string => Key_LicType.ToString();

        public void SetEzKeyStatus(EzKeyStatus _status)
        {
            // A status set here sticks through later UpdateKeyStatus calls only for
            // TooManyInstances, and only under the conditions described there.
            KeyStatus = _status;
        }

        /// <summary>
        /// Sets the status from the login and the key data. A key found with too many instances stays so while
        /// its data would otherwise pass.
        /// </summary>
        public void UpdateKeyStatus()
        {
            EzKeyStatus status;
            // KeyMissing and a broken HASP library both map to KeyMissing, Locked stays Locked,
            // and BadData becomes DataCorrupt. LoggedIn and EmptyKey go on to the data checks;
            // with no licence data, those checks return KeyMissing.
            switch (LoginStatus)
            {
                case LoginStatusType.KeyMissing:
                case LoginStatusType.HaspDllBrokenOrMissing:
                    status = EzKeyStatus.KeyMissing;
                    break;
                case LoginStatusType.Locked:
                    status = EzKeyStatus.Locked;
                    break;
                case LoginStatusType.BadData:
                    status = EzKeyStatus.DataCorrupt;
                    break;
                default:
                    status = StatusOfKeyData();
                    break;
            }
            // Example: a key held at TooManyInstances whose data now gives TimeExpired takes
            // TimeExpired; if the data gives Ok, it stays TooManyInstances.
            if (KeyStatus == EzKeyStatus.TooManyInstances
                && (status == EzKeyStatus.Ok || status == EzKeyStatus.TimeNearExpire || status == EzKeyStatus.UseNearExpired))
            {
                status = EzKeyStatus.TooManyInstances;
            }
            KeyStatus = status;
        }

        private EzKeyStatus StatusOfKeyData()
        {
            // The checks run in order and the first failing one decides the result.
            V2CData license = KeyData?.LicenseData;
            if (license == null)
            {
                return EzKeyStatus.KeyMissing;
            }
            if (license.KeyId != DeviceId)
            {
                return EzKeyStatus.InvalidLicense;
            }
            if (license.Licenses == null || license.Licenses.Count == 0)
            {
                return EzKeyStatus.EmptyKey;
            }
            if (license.LicType == LicenseType.Time)
            {
                if (DateTime.UtcNow > license.ExpirationDate)
                {
                    return EzKeyStatus.TimeExpired;
                }
                // Example: with a warning period of 30 days and an expiry 10 days away, UtcNow
                // plus 30 days passes the expiry, so the result is TimeNearExpire.
                if (DateTime.UtcNow.AddDays(Settings.WarningPeriod) > license.ExpirationDate)
                {
                    return EzKeyStatus.TimeNearExpire;
                }
            }
            else if (license.LicType == LicenseType.Use)
            {
                int usages = KeyData.TracingInfo?.CurrentAppUsages ?? 0;
                // Reaching the limit exactly is not expiry. Example: AppUsages 100 and WarningUses
                // 10 give 95 → near, 100 → near, 101 → expired. Licence types other than Time and
                // Use skip both limits and return Ok.
                if (usages > license.AppUsages)
                {
                    return EzKeyStatus.UseExpired;
                }
                if (usages + Settings.WarningUses > license.AppUsages)
                {
                    return EzKeyStatus.UseNearExpired;
                }
            }
            return EzKeyStatus.Ok;
        }

        /// <summary>
        /// Takes an update file's key data for this key: it must be issued for this key's id; the key's own
        /// tracing information is kept.
        /// </summary>
        public UpdateStatus ImportKeyData(EzKeyData _keyData)
        {
            if (_keyData?.LicenseData == null)
            {
                return UpdateStatus.BadV2C;
            }
            // For a hardware key, DeviceId came from the old licence's KeyId, or is 0 when there
            // was none, so an update must carry that same id.
            if (_keyData.LicenseData.KeyId != DeviceId)
            {
                return UpdateStatus.WrongKey;
            }

            // The update supplies only licence data; the key's current tracing information is
            // carried over into the new data.
            EzKeyData newKeyData = new EzKeyData(_keyData.LicenseData, new TracingInformation());
            if (KeyData != null)
            {
                newKeyData.SetTracingInfo(KeyData);
            }
            bool written;
            if (KeyType == EzKeyType.Hardware)
            {
                written = DRM_Utils.WriteHaspMemory(null, EzKeyHeader + newKeyData.ToString()) == HaspStatus.StatusOk;
            }
            else
            {
                // The && skips the tracing write when the licence write fails. If the licence is
                // written but the tracing write fails, WriteError is returned even though the
                // licence file was already written.
                written = DRM_Utils.WriteSoftwareLicense(DeviceId, newKeyData) && DRM_Utils.WriteTracingFile(newKeyData.TracingInfo);
            }
            if (!written)
            {
                return UpdateStatus.WriteError;
            }

            // The in-memory data changes only after a successful write.
            KeyData = newKeyData;
            // Resetting to KeyMissing first drops any TooManyInstances carry-over, so the new
            // licence is judged on its own data.
            KeyStatus = EzKeyStatus.KeyMissing;
            UpdateKeyStatus();
            return UpdateStatus.NoError;
        }

        /// <summary>
        /// Writes the tracing information (instances, usages, last known time) to the key.
        /// </summary>
        public bool WriteToKey(TracingInformation _tracingInfo)
        {
            if (KeyData == null || _tracingInfo == null)
            {
                return false;
            }
            // The tracing information goes into the in-memory data before the write, so it stays
            // there even if the write fails.
            KeyData.SetTracingInfo(_tracingInfo);
            return WriteToKey(KeyData);
        }

        public bool WriteToKey(EzKeyData _keyData)
        {
            if (_keyData == null)
            {
                return false;
            }
            // KeyData is replaced before the write, whatever the write's outcome.
            KeyData = _keyData;
            if (KeyType == EzKeyType.Hardware)
            {
                return DRM_Utils.WriteHaspMemory(null, EzKeyHeader + _keyData.ToString()) == HaspStatus.StatusOk;
            }
            // A software key gets only its tracing file written here; the licence file is left as
            // it is.
            return DRM_Utils.WriteTracingFile(_keyData.TracingInfo);
        }

        #endregion Key
    }
}
