/*
 * Starts the external updater program with an elevation request and shows any launch failure in an
 * error dialog instead of letting it propagate.
 */
using System;
using System.Diagnostics;
using System.Windows;
using DevExpress.Xpf.Core;

namespace CalvoMex.Utilities
{
    internal class Utility
    {
        public static void CheckVersion()
        {
            try
            {
                // The relative file name resolves against the current directory, and the "runas"
                // verb only takes effect with shell execution; the call returns without waiting
                // for the updater.
                Process.Start(new ProcessStartInfo()
                {
                    UseShellExecute = true,
                    WorkingDirectory = Environment.CurrentDirectory,
                    FileName = @"Update Utility.exe",
                    Verb = "runas"
                });
            }
            catch (Exception e)
            {
                // Declining the elevation prompt also lands here, because the launch then throws.
                DXMessageBox.Show(e.ToString(), "Failed to run updater.", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
