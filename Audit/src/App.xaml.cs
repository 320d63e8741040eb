/*
 * Application class that holds process-wide paths and settings and handles crashes. OnStartup
 * hooks the AppDomain unhandled-exception event; the handler logs through Logger, gathers today's
 * log files, an exception report and a primary-screen screenshot into Logging\TempException under
 * Settings.AppFullPath, zips that folder into Logging\Exepctions, and then shows the error on the
 * UI thread. The Startup event wired in App.xaml refreshes the DevExpress theme name, and OnExit
 * calls the product checker's continuous check when no debugger is attached.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.IO.Ports;
using System.Reflection;
using System.Windows;
using Aladdin.HASP;
using Audit;
using Audit.Data;
using DevExpress.Xpf.Core;
using CalvoMex.Data;
using CalvoMex.Debugging;
using CalvoMex.DRM;
using Application = System.Windows.Application;
using Environment = System.Environment;
using VerticalAlignment = System.Windows.VerticalAlignment;
using Screen = System.Windows.Forms.Screen;
using Logger = Audit.Data.Logger;
using LogType = Audit.Data.LogType;

namespace Audit
{
    public partial class App : Application
    {
        /// <summary>
        /// Path.Combine with a single element returns it unchanged, so this is the CommonDocuments
        /// Audit folder with a trailing backslash, the same folder Utility.FixDirectories creates.
        /// </summary>
        public static readonly string DataPath = System.IO.Path.Combine(new[]
                                           {
                                               Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) +
                                               @"\CalvoMex\Audit\"
                                           });

        public static SessionSettings SessionSettings = new SessionSettings();

        private static Hasp hasp = null;
        /// <summary>
        /// Created when the App type is initialised, before OnStartup runs; OnExit may set it to
        /// null.
        /// </summary>
        public static ProductChecker MyProductChecker = new ProductChecker(Product.Audit, 0);

        protected override void OnStartup(StartupEventArgs e)
        {
            // Subscribed before base.OnStartup, which raises the Startup event, so exceptions from
            // Startup handlers also reach the handler.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainOnUnhandledException;

            base.OnStartup(e);

            // The main window is built in code, so it is opened here rather than from a XAML URI.
            new MainWindow().Show();
        }

        //Global exception handling. Loggs exception to a file and shows dialog box with info.
        private void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // The log entry and crash bundle are written before the message box, so they exist
            // even if the process ends while the box is open.
            Logger.Log("CurrentDomainOnUnhandledException", LogType.Exception, (Exception) e.ExceptionObject);
            ExceptionLog((Exception)e.ExceptionObject);
            // ReSharper disable once LocalizableElement
            Console.WriteLine(((Exception) e.ExceptionObject).ToString());

            // Dispatcher.Invoke runs the box on the UI thread and waits until it is closed,
            // because the event can be raised on whichever thread threw.
            System.Windows.Application.Current.Dispatcher.Invoke(() => DXMessageBox.Show(System.Windows.Application.Current.MainWindow, (e.ExceptionObject).ToString(), "Audit Application Error", MessageBoxButton.OK, MessageBoxImage.Error));
        }

        /// <summary>
        /// Each step has its own try with an empty catch, so a missing log file or a failed write
        /// skips only that item and the rest of the bundle is still produced.
        /// </summary>
        private void ExceptionLog(Exception exception)
        {
            string loggingDir = Path.Combine(Settings.AppFullPath, "Logging\\");

            #region Directory
            // TempException is emptied first so the zip holds only this crash's files; a file that
            // cannot be deleted stays and is zipped too.
            if (!Directory.Exists(loggingDir + "\\TempException\\"))
            {
                Directory.CreateDirectory(loggingDir + "\\TempException\\");
            }
            else
            {
                try
                {
                    Array.ForEach(Directory.GetFiles(loggingDir + "\\TempException\\"), File.Delete);   //Clears last instance files if they exist.
                }
                catch (Exception e) { }
            }
            #endregion

            #region Copy Daily Logs
            #region CSV
                // Source logs are looked up by today's date, and copies are named with the current
                // time to the second; if a source file is absent, File.Copy throws and that copy
                // is skipped.
                string srcCSV = Path.Combine(Settings.AppFullPath, @"Logging\" + DateTime.Now.ToString("yyyy-MM-dd") + " EZAnythingLog.CSV");
                string destCSV = Path.Combine(Settings.AppFullPath, @"Logging\TempException\" + DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss") + " EZAnythingLog.CSV");
                try
                {
                    File.Copy(srcCSV, destCSV, true);
                }
                catch (Exception e) { }
            #endregion
            #region Console
                string srcConsole = Path.Combine(Settings.AppFullPath, @"Logging\" + DateTime.Now.ToString("yyyy-MM-dd") + " EZAnythingConsole.txt");
                string destConsole = Path.Combine(Settings.AppFullPath, @"Logging\TempException\" + DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss") + " EZAnythingConsole.txt");
                try
                {
                    File.Copy(srcConsole, destConsole, true);
                }
                catch (Exception e) { }
            #endregion
            #region PLS Console
                string srcPLSConsole = Path.Combine(Settings.AppFullPath, @"Logging\" + DateTime.Now.ToString("yyyy-MM-dd") + " PLSConsole.txt");
            string destPLSConsole = Path.Combine(Settings.AppFullPath, @"Logging\TempException\" + DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss") + " PLSConsole.txt");
                try
                {
                    File.Copy(srcPLSConsole, destPLSConsole, true);
                }
                catch (Exception e) { }
            #endregion
            #endregion

            #region Exception Message
            string dest = Path.Combine(Settings.AppFullPath, @"Logging\TempException\" + DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss") + " Exception.txt");
            // The report starts with a line break, the current time and the executing assembly's
            // version, then the full exception text and its inner exception or "No Inner
            // Exception".
            string exceptionReport = string.Format("{0}@{1} v{2} {0}", Environment.NewLine, DateTime.Now, Assembly.GetExecutingAssembly().GetName().Version);
            exceptionReport += string.Format("Exception Info: {0}", exception) + Environment.NewLine + string.Format("Inner Exception: {0}", exception?.InnerException?.ToString() ?? "No Inner Exception") + Environment.NewLine;
            try
            {
                File.AppendAllText(dest, exceptionReport);
            }
            catch (Exception e) { }
            #endregion

            #region Screenshot
            // Only the primary screen is captured, at its full pixel size, into a 32-bit ARGB
            // bitmap copied from that screen's origin.
            Bitmap printscreen = new Bitmap(Screen.PrimaryScreen.Bounds.Width, Screen.PrimaryScreen.Bounds.Height, PixelFormat.Format32bppArgb);
            System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(printscreen);
            graphics.CopyFromScreen(Screen.PrimaryScreen.Bounds.X, Screen.PrimaryScreen.Bounds.Y, 0, 0, Screen.PrimaryScreen.Bounds.Size, CopyPixelOperation.SourceCopy);
            graphics.Dispose();
            string screenshotDest = Path.Combine(Settings.AppFullPath, @"Logging\TempException\" + DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss") + " Screenshot.png");
            try
            {
                printscreen.Save(screenshotDest, ImageFormat.Png);
            }
            catch (Exception e) { }
            printscreen.Dispose();
            #endregion

            #region Compress Zip
            string sourceDirectory = Path.Combine(Settings.AppFullPath, @"Logging\TempException\");

            // ZipFile.CreateFromDirectory throws if the zip already exists, and the name changes
            // only once per second, so a second crash within the same second leaves the first
            // archive in place.
            string zipPath = Path.Combine(Settings.AppFullPath, @"Logging\Exepctions\" + DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss") + " Exception.Zip");
            try
            {

                // The Exepctions folder is created inside the try, so a failure there also just
                // skips the archive.
                if (!Directory.Exists(loggingDir + "\\Exepctions\\"))
                {
                    Directory.CreateDirectory(loggingDir + "\\Exepctions\\");
                }

                ZipFile.CreateFromDirectory(sourceDirectory, zipPath);
            }
            catch (Exception) { }
            #endregion
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // The check runs only when no debugger is attached; the checker is then set to null.
            if (Debugger.IsAttached != true)
            {
                MyProductChecker.StartContinuousCheck();
                MyProductChecker = null;
            }

            base.OnExit(e);
        }

        private void OnAppStartup_UpdateThemeName(object sender, StartupEventArgs e)
        {
            // Runs on the Startup event wired in App.xaml and refreshes the DevExpress application
            // theme name.
            DevExpress.Xpf.Core.ApplicationThemeHelper.UpdateApplicationThemeName();
        }
    }
}
