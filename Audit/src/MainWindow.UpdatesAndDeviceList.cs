/*
 * Handles the main window's ribbon, chart and device-list events. The device-list buttons flip a
 * flag in the shared App.SessionSettings, then reassign ezDevicesListView.ItemsSource from
 * mainViewModel.Connect.Devices and reapply pressure-line visibility. The software window gets
 * CheckForUpdates as a callback, which starts the updater elevated and then ends this process.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using MoreLinq;
using CalvoMex.UI.Windows;
using CalvoMex.EZAnything;
using System.Windows.Input;
using CalvoMex.Utils;
using CalvoMex.DRM;
using CalvoMex.Data;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Ribbon;
using Audit.Data;
using Audit.Data.ViewModels;

namespace Audit {
    public partial class MainWindow : DXRibbonWindow {
        
        private void aboutButton_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e) {
            new CalvoMex.UI.Windows.AboutWindow(null).ShowDialog();
        }
                
        private void softwareButton_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e) {
            // CheckForUpdates is passed as a method group, so the software window decides when the
            // updater starts.
            new SoftwareAdminWindow(this.CheckForUpdates, new ProductChecker(Product.EZVII, 0L), null).ShowDialog();
        }
        
        private void CheckForUpdates() {
            try {
                // Verb "runas" asks for elevation, which needs UseShellExecute to be true; with
                // shell execute, the relative file name is looked up in the current directory.
                Process.Start(new System.Diagnostics.ProcessStartInfo {
                    UseShellExecute = true,
                    WorkingDirectory = Environment.CurrentDirectory,
                    FileName = "Update Utility.exe",
                    Verb = "runas",
                    Arguments = "Audit"
                });
                // Exit runs only if Process.Start returned, and it ends the whole application. If
                // the user declines elevation, Process.Start throws instead and the catch block
                // runs.
                Environment.Exit(0);
            }
            catch (Exception ex) {
                Audit.Data.Logger.Log("updater", Audit.Data.LogType.Error, ex);
                // The original exception is only logged; the caller receives a new
                // UpdaterFailedException.
                throw new CalvoMex.Utils.UpdaterFailedException();
            }
        }
        
        /// <summary>
        /// A double-click swaps the legend between RightOutside and Right; any other position
        /// becomes RightOutside.
        /// </summary>
        private void Legend_OnMouseDoubleClick(object sender, MouseButtonEventArgs e) {
            (sender as DevExpress.Xpf.Charts.Legend).HorizontalPosition = (sender as DevExpress.Xpf.Charts.Legend).HorizontalPosition == DevExpress.Xpf.Charts.HorizontalPosition.RightOutside? DevExpress.Xpf.Charts.HorizontalPosition.Right: DevExpress.Xpf.Charts.HorizontalPosition.RightOutside;
        }
        
        private void ShowPreviousButton_Click(object sender, RoutedEventArgs e) {
            App.SessionSettings.ShowOnlyPreviouslyConnectDevices = !App.SessionSettings.ShowOnlyPreviouslyConnectDevices;
            this.ezDevicesListView.ItemsSource = this.mainViewModel.Connect.Devices;
            // Reapplies the current pressure-line setting without flipping it.
            TogglePressureLines(App.SessionSettings.PressureLinesVisible);
        }
        
        private void ShowActiveButton_Click(object sender, RoutedEventArgs e) {
            App.SessionSettings.ShowActiveDevicesOnly = !App.SessionSettings.ShowActiveDevicesOnly;
            this.ezDevicesListView.ItemsSource = this.mainViewModel.Connect.Devices;
            TogglePressureLines(App.SessionSettings.PressureLinesVisible);
            ToggleSettingsVisibility();
        }

        private void showkineticActiveMeasurementsCheckbox_Unchecked(object sender, RoutedEventArgs e) {
        }

        private void EzkineticToleranceAndWarningEditor_OnCustomDisplayText(object sender, DevExpress.Xpf.Editors.CustomDisplayTextEventArgs e) {
            // For example, 12.5 shows as "12.50 J"; n2 also adds group separators for the current
            // culture.
            e.DisplayText = $"{e.EditValue:n2} J";
            // Handled tells the editor to use this text in place of its own formatting.
            e.Handled = true;
        }
        
        private void DeleteDeviceButton_Click(object sender, RoutedEventArgs e) {
            // A device is removed only when one is selected and the user answers Yes; any other
            // answer leaves the list unchanged.
            if ((EZSimpleDevice)this.ezDevicesListView.SelectedValue != null) {
                if (DXMessageBox.Show("Are you sure you want to delete " + ((EZSimpleDevice)this.ezDevicesListView.SelectedValue).Name + "?", "Delete Device", MessageBoxButton.YesNo) == MessageBoxResult.Yes) {
                    this.mainViewModel.Connect.SavedDevicesRemove((EZSimpleDevice)this.ezDevicesListView.SelectedValue);
                    // Reassigning the source rebinds the list after the device is removed.
                    this.ezDevicesListView.ItemsSource = this.mainViewModel.Connect.Devices;
                }
            }
            else {
                DXMessageBox.Show("No device selected to delete");
            }
        }
    }
}
