/*
 * At startup the optional first command-line argument replaces the software name in the shared
 * settings, which later log entries carry. An AppDomain-wide handler logs any unhandled exception
 * as fatal under that name, then shows an error dialog.
 */
using System;
using System.Linq;
using System.Windows;
using AutoUpdater.Properties;

namespace AutoUpdater
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public string AppToUpdate = null;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            if (e.Args.Any())
                AutoUpdater.Properties.Settings.Default.SoftwareName = e.Args[0];

            AppDomain currentDomain = AppDomain.CurrentDomain;
            currentDomain.UnhandledException += CurrentDomainOnUnhandledException;
        }

        private void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Logger.Log("Startup error", LogType.Fatal, Settings.Default.SoftwareName, (Exception)e.ExceptionObject);

            // The exception can arrive on a non-UI thread, so the dialog is marshalled onto the
            // application dispatcher.
            Current.Dispatcher.Invoke(() =>
            {
                MessageBox.Show($"Failed to start update", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            });
        }
    }
}
