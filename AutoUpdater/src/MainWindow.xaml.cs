/*
 * Replaces an installed program's files in the working directory with a newer zipped release from
 * a web server, then offers to start it. When the window loads, Update runs on a thread-pool task.
 * It waits for the program to exit, compares the local version text with the server's, and zips
 * the current files into a backup named for the local version. It then deletes those files,
 * downloads and extracts the new zip, and records the new version. Every control change goes
 * through the dispatcher. On failure after the deletion, files missing from the working directory
 * are restored from the backup zip.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using AutoUpdater.Properties;

namespace AutoUpdater
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        private const string serverVersionFileName = "server_version.txt";
        private const string baseDevDownloadUrl = "https://www.calvomex.example/SoftwareUpdates/Development";
        private const string baseProdDownloadUrl = "https://www.calvomex.example/SoftwareUpdates/Production";
        private string LocalVersionPath => Path.Combine(localPath, "version.txt");
        /// <summary>
        /// downloadUrl ends with '/', which Path.Combine accepts as a separator, so the result is
        /// the folder URL followed directly by server_version.txt, with no backslash.
        /// </summary>
        private string ServerVersionUrl => Path.Combine(downloadUrl, serverVersionFileName);

        /// <summary>
        /// Only the exact Branch value "Dev" selects the development base; any other value selects
        /// production. The trailing slash is needed both here and for the plain concatenation
        /// downloadUrl + fileName in Update.
        /// </summary>
        private readonly string downloadUrl = $"{(Settings.Default.Branch == "Dev" ? baseDevDownloadUrl : baseProdDownloadUrl)}/{Settings.Default.SoftwareName}/";

        /// <summary>
        /// Holds version.txt and the "Previous Versions" backup zips. It sits under the shared
        /// documents folder, not under the working directory.
        /// </summary>
        private readonly string localPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "CalvoMex", Settings.Default.SoftwareName);

        public MainWindow()
        {
            // Startup errors are logged as fatal and shown in a message box instead of escaping
            // the constructor.
            try
            {
                InitializeComponent();
                titleText.Text = Settings.Default.SoftwareName + " Update Utility v" + Assembly.GetExecutingAssembly().GetName().Version;
            }
            catch (Exception e)
            {
                Logger.Log("Startup error", LogType.Fatal, Settings.Default.SoftwareName, e);

                Application.Current.Dispatcher.Invoke(() =>
                {
                    MessageBox.Show($"Failed to start update: {e.Message}\n{e.StackTrace}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                });
            }
        }

        /// <summary>
        /// Update catches its failures inside its own task, so the await mainly keeps this handler
        /// alive until the work ends.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            await Update();
        }

        private Task Update()
        {
            // The work runs off the UI thread so the window keeps repainting; every access to
            // titleText, updatingText or ProgressBar is therefore marshalled through
            // Application.Current.Dispatcher.Invoke.
            return Task.Run(async () =>
            {
                string localVersion = string.Empty;
                // Stays null until the old files are about to be deleted, and is reset after
                // extraction; the catch restores from this zip only while it is set.
                string restoreZipPath = null;

                try
                {
                    Application.Current.Dispatcher.Invoke(() => { updatingText.Text = $"Waiting for {Settings.Default.SoftwareName} to close..."; });
                    // The name is matched without ".exe". Only the first match is waited on, for
                    // up to 10 seconds; after that the update proceeds and the leftover-file check
                    // below catches files that are still locked.
                    Process[] processes = Process.GetProcessesByName(Settings.Default.SoftwareName);

                    if (processes.Length > 0)
                        processes[0].WaitForExit(10000);

                    Application.Current.Dispatcher.Invoke(() => { updatingText.Text = "Checking versions..."; });

                    if (File.Exists(LocalVersionPath))
                        localVersion = File.ReadAllText(LocalVersionPath);

                    // A missing or empty version file counts as version "0". Example: with no
                    // version.txt and a server text of "2.1", the texts differ and the update
                    // runs.
                    if (localVersion == string.Empty)
                        localVersion = "0";

                    using (WebClient client = new WebClient())
                    {
                        string serverVersion = client.DownloadString(ServerVersionUrl);

                        // This is plain string inequality, not an ordering: any difference,
                        // including a lower server version, triggers the update.
                        if (serverVersion != localVersion)
                        {
                            Application.Current.Dispatcher.Invoke(() => { updatingText.Text = $"Preparing to update to version {serverVersion}..."; });

                            // Example: SoftwareName "App", server "2.1", local "0" gives a
                            // download of "App_2.1.zip" and a backup at Previous
                            // Versions\App_0.zip.
                            string fileName = $"{Settings.Default.SoftwareName}_{serverVersion}.zip";
                            string zipPath = Path.Combine(localPath, "Previous Versions", $"{Settings.Default.SoftwareName}_{localVersion}.zip");

                            if (!Directory.Exists(Path.Combine(localPath, "Previous Versions")))
                                Directory.CreateDirectory(Path.Combine(localPath, "Previous Versions"));

                            // The backup is made once per local version; an existing zip of that
                            // name is reused as is. The whole working directory goes into it,
                            // updater files included.
                            if (!File.Exists(zipPath))
                                ZipFile.CreateFromDirectory(Environment.CurrentDirectory, zipPath);

                            restoreZipPath = zipPath;
                            // From here on, a failure leaves the working directory partly emptied,
                            // which is why restoreZipPath was set just before this call.
                            DeleteFilesAndFolders(Environment.CurrentDirectory);

                            // DeleteFilesAndFolders swallows every error, so leftovers are
                            // detected here. Any remaining file whose path lacks "Update Utility"
                            // means something held it open. Throwing sends control to the catch,
                            // which puts the deleted files back.
                            if (Directory.EnumerateFiles(Environment.CurrentDirectory, "*", SearchOption.AllDirectories).Any(f => !f.Contains("Update Utility")))
                                throw new IOException($"Files of {Settings.Default.SoftwareName} could not be deleted; is it still running?");

                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                ProgressBar.IsIndeterminate = false;
                                updatingText.Text = "Downloading files...";
                                ProgressBar.Minimum = 0;
                                ProgressBar.Maximum = 100;
                            });

                            // The handler is attached only for this download and maps
                            // ProgressPercentage (0–100) onto the bar set up just above.
                            client.DownloadProgressChanged += ClientOnDownloadProgressChanged;
                            await client.DownloadFileTaskAsync(new Uri(downloadUrl + fileName), Path.Combine(Environment.CurrentDirectory, fileName));
                            client.DownloadProgressChanged -= ClientOnDownloadProgressChanged;

                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                ProgressBar.IsIndeterminate = true;
                                updatingText.Text = "Installing update...";
                            });

                            // ExtractToDirectory does not overwrite existing files, which is why
                            // the old files had to be removed and checked first.
                            ZipFile.ExtractToDirectory(Path.Combine(Environment.CurrentDirectory, fileName), Environment.CurrentDirectory);
                            // Once extraction has succeeded, later failures (the version write or
                            // the zip delete) no longer trigger a restore.
                            restoreZipPath = null;

                            // The version is recorded only after extraction, so a failed update
                            // keeps the old version text and the next run tries again.
                            File.WriteAllText(LocalVersionPath, serverVersion);
                            File.Delete(Path.Combine(Environment.CurrentDirectory, fileName));

                            Application.Current.Dispatcher.Invoke(() => { updatingText.Text = "Done"; });
                        }
                        else
                        {
                            Application.Current.Dispatcher.Invoke(() => { updatingText.Text = "Done"; });

                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                if (MessageBox.Show($"{Settings.Default.SoftwareName} is already up to date. Would you like start it?", "Attention", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                                    StartApplication();
                            });

                            // The up-to-date path exits here, so the success dialog below is
                            // reached only after an update.
                            Environment.Exit(0);
                        }
                    }

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        if (MessageBox.Show($"Update Successful. Would you like to start {Settings.Default.SoftwareName}?", "Done", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                            StartApplication();
                    });

                    Environment.Exit(0);
                }
                catch (Exception ex)
                {
                    Logger.Log("Update error", LogType.Fatal, Settings.Default.SoftwareName, ex);

                    // The installed files were deleted: put back those of the previous version that are missing
                    if (restoreZipPath != null)
                        using (ZipArchive backup = ZipFile.OpenRead(restoreZipPath))
                            foreach (ZipArchiveEntry entry in backup.Entries.Where(e => e.Name != string.Empty && !File.Exists(Path.Combine(Environment.CurrentDirectory, e.FullName))))
                            {
                                // Directory entries have an empty Name and are filtered out above.
                                // Creating the parent first handles entries in subfolders that the
                                // deletion removed.
                                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(Environment.CurrentDirectory, entry.FullName)));
                                entry.ExtractToFile(Path.Combine(Environment.CurrentDirectory, entry.FullName));
                            }

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        MessageBox.Show($"Failed to update: {ex.Message}\n{ex.StackTrace}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    });

                    Environment.Exit(0);
                }
            });
        }

        /// <summary>
        /// Runs the program's exe from the working directory. It is called inside
        /// Dispatcher.Invoke, so its MessageBox shows on the UI thread.
        /// </summary>
        private static void StartApplication()
        {
            if (File.Exists(Path.Combine(Environment.CurrentDirectory, $"{Settings.Default.SoftwareName}.exe")))
                Process.Start(Path.Combine(Environment.CurrentDirectory, $"{Settings.Default.SoftwareName}.exe"));
            else
                MessageBox.Show($"Cannot find {Settings.Default.SoftwareName}.exe", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// WebClient raises progress events outside the UI thread here, so the bar is set through
        /// the dispatcher.
        /// </summary>
        private void ClientOnDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(() => { ProgressBar.Value = e.ProgressPercentage; });
        }

        /// <summary>
        /// Works depth first: it deletes the files whose full path lacks "Update Utility", recurses
        /// into every subdirectory, then tries to remove the directory itself. Directory.Delete
        /// without recursion fails on a non-empty directory, so folders still holding updater
        /// files, and the working directory itself, survive. All errors are ignored here; the
        /// caller checks what is left.
        /// </summary>
        private void DeleteFilesAndFolders(string directory)
        {
            List<string> filesList = Directory.EnumerateFiles(directory).Where(f => !f.Contains("Update Utility")).ToList();

            foreach (string file in filesList)
            {
                try
                {
                    File.Delete(file);
                }
                catch (Exception)
                {
                }
            }

            foreach (string subDirectory in Directory.EnumerateDirectories(directory))
            {
                try
                {
                    DeleteFilesAndFolders(subDirectory);
                }
                catch (Exception)
                {
                }
            }

            try
            {
                Directory.Delete(directory);
            }
            catch (Exception)
            {
            }
        }
    }
}
