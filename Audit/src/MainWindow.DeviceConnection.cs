/*
 * Connects the audit gauges, pushes the session's tolerance, mode, unit and door settings to each
 * one, and keeps the window's controls in step with what is connected. ConnectAllDevices and
 * DoubleClickEzDevice both start a connection on a worker thread. They then poll the device's
 * ConnectionStatus and Status on the UI thread with fixed delays, and configure the device once it
 * reports Initialized. Both read the shared App.SessionSettings values, the mainViewModel.Connect
 * device list, the numConnectedDevices counter and the licence list listLicTypes. They finish by
 * calling ToggleRecordState so the record and download buttons match the devices that are now
 * initialized. SetToleranceValues copies the session tolerances into the editors and chart lines,
 * detaching the energy editors' handlers while it does so.
 */
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Charts;
using DevExpress.Xpf.Ribbon;
using CalvoMex;
using CalvoMex.DRM;
using CalvoMex.EZAnything;
using CalvoMex.EZAnything.Data;
using CalvoMex.EZAnything.Data.Models;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Dynamic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Path = System.IO.Path;
using DevExpress.Xpf.Docking;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Windows.Interop;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.Grid;
using MoreLinq.Extensions;
using Color = System.Windows.Media.Color;

namespace Audit
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : DXRibbonWindow
    {
        #region Connect Stuff

        /// <summary>
        /// Connects every listed device one after another, never in parallel, because each
        /// iteration awaits that device's connection, configuration and door setup before the next
        /// begins. The method is async void, so callers cannot await it or see its exceptions; the
        /// disabled controls are the only sign that it is still running.
        /// </summary>
        private async void ConnectAllDevices()
        {
            // The device controls and the session button stay disabled until the whole loop ends,
            // so the user cannot start a session or a second connection while devices are still
            // being configured.
            ToggleDeviceControls(false, "Connecting Devices... Please wait");
            toggleSessionButton.IsEnabled = false;
            foreach (var d in mainViewModel.Connect.Devices)
            {
                await Task.Run(() =>
                {
                    // ConnectToDevice runs on the thread pool so the window stays responsive;
                    // everything after the await continues on the UI thread, which is why the
                    // later calls can touch controls directly.
                    mainViewModel.Connect.Select(d).ConnectToDevice();
                });
                // The loop waits while the device is still connecting (or connected) and not yet
                // past initialization, checking every 2 s. For example, a device that finishes
                // initializing 5 s after the call is checked at 2, 4 and 6 s and leaves the loop
                // at the 6 s check. A device that drops to any other ConnectionStatus also ends
                // the wait, and the Initialized checks below then skip its configuration.
                await Task.Delay(2000);
                while ((d.ConnectionStatus == "Connecting" || d.ConnectionStatus == "Connected") &&
                       (d.Status == InitializationStatus.Uninitialized || d.Status == InitializationStatus.Initializing))
                {
                    await Task.Delay(2000);
                }
                
                // Only an initialized gauge is configured. The speed gauge gets the Actual speed
                // tolerance and warning values from the session, then its mode, gap tolerance and
                // units. After that, ConfigureDevice sends the setup, followed by a 2 s pause
                // before the door step.
                if (d.Type == DeviceType.LinearSpeedGauge && d.Status == InitializationStatus.Initialized)
                {
                    mainViewModel.Connect.Select(d)
                       .SetUpperTolerance(App.SessionSettings.ActualEzSpeedUpperTolerance);
                    mainViewModel.Connect.Select(d)
                        .SetUpperWarning(App.SessionSettings.ActualEzSpeedUpperWarning);
                    mainViewModel.Connect.Select(d)
                        .SetLowerTolerance(App.SessionSettings.ActualEzSpeedLowerTolerance);
                    mainViewModel.Connect.Select(d)
                        .SetLowerWarning(App.SessionSettings.ActualEzSpeedLowerWarning);
                    

                    mainViewModel.Connect.Select(d)
                        .SetMode(App.SessionSettings.EZSpeedMode);

                    mainViewModel.Connect.Select(d)
                        .SetGapTolerance(App.SessionSettings.ActualEzSpeedGapTolerance);
                    // The units come from the combo box's selected index cast straight to
                    // UnitsOfMeasurement, so the combo box items must stay in the same order as
                    // the enum's numeric values. An index of -1 (nothing selected) would pass an
                    // undefined value.
                    mainViewModel.Connect.Select(d)
                        .SetUnitsOfMeasurement((UnitsOfMeasurement)ezspeedUnitsCombobox.SelectedIndex);
                   
                    mainViewModel.Connect.Select(d)
                        .ConfigureDevice();
                    await Task.Delay(2000);
                }
                else if (d.Type == DeviceType.AngularSpeedGauge && d.Status == InitializationStatus.Initialized)
                {
                    // The energy gauge receives the EzEnergy...Base session values unchanged:
                    // EzEnergyUtBase, EzEnergyUwBase, EzEnergyLtBase, EzEnergyLwBase,
                    // EzEnergyGtBase, EzEnergyMaBase, EzEnergyRaBase and EzEnergyMmAngleBase. Its
                    // units come from the session here rather than from a combo box.
                    mainViewModel.Connect.Select(d)
                      .SetUpperTolerance(App.SessionSettings.EzEnergyUtBase);
                    mainViewModel.Connect.Select(d)
                        .SetUpperWarning(App.SessionSettings.EzEnergyUwBase);
                    mainViewModel.Connect.Select(d)
                        .SetLowerTolerance(App.SessionSettings.EzEnergyLtBase);
                    mainViewModel.Connect.Select(d)
                        .SetLowerWarning(App.SessionSettings.EzEnergyLwBase);
                    mainViewModel.Connect.Select(d)
                      .SetGapTolerance(App.SessionSettings.EzEnergyGtBase);
                    mainViewModel.Connect.Select(d)
                       .SetMaxAngle(App.SessionSettings.EzEnergyMaBase);
                    mainViewModel.Connect.Select(d)
                       .SetRadiusofCurvature(App.SessionSettings.EzEnergyRaBase);
                    mainViewModel.Connect.Select(d)
                     .SetAngleforSpeed(App.SessionSettings.EzEnergyMmAngleBase);
                    mainViewModel.Connect.Select(d)
                        .SetMode(App.SessionSettings.EZEnergyMode);
                    mainViewModel.Connect.Select(d)
                        .SetUnitsOfMeasurement(App.SessionSettings.EnergyUnits);
                    
                    mainViewModel.Connect.Select(d)
                        .ConfigureDevice();
                    await Task.Delay(2000);
                }
                else if (d.Type == DeviceType.PressureGauge && d.Status == InitializationStatus.Initialized)
                {
                    // The pressure gauge only takes units and mode before ConfigureDevice.
                    mainViewModel.Connect.Select(d).SetUnitsOfMeasurement(App.SessionSettings.PressureUnits);
                    mainViewModel.Connect.Select(d).SetMode(App.SessionSettings.EZPressureMode);
                    mainViewModel.Connect.Select(d).ConfigureDevice();
                    await Task.Delay(2000);
                }

                // The door and location step runs for every device whenever at least one location
                // is active. Only the first active location is used, and the Any check guarantees
                // FirstOrDefault below returns a non-null location.
                if (mainViewModel.LocationViewModel.Locations.Any(m => m.IsActive) )
                {
                    if (listLicTypes.Contains(AuditFeature.ezLock))
                    {
                        Console.WriteLine("set door");
                        // Zero stays as the door value when the active location's name matches
                        // none of the names below. Any other location name therefore sends
                        // DoorLocation 0 to the device.
                        DoorLocation doorLoc = 0;
                        // Names are matched exactly, case included; a door and its window on the
                        // same side map to the same DoorLocation. For example, "Right Rear Window"
                        // gives RearRight and "Trunk" gives Trunk.
                        if (mainViewModel.LocationViewModel.Locations.Where(m => m.IsActive).FirstOrDefault()
                            .Name == "Left Front Door" || mainViewModel.LocationViewModel.Locations
                            .Where(m => m.IsActive)
                            .FirstOrDefault()
                            .Name == "Left Front Window")
                        {
                            doorLoc = DoorLocation.FrontLeft;
                        }
                        else if (mainViewModel.LocationViewModel.Locations.Where(m => m.IsActive)
                            .FirstOrDefault()
                            .Name == "Left Rear Door" || mainViewModel.LocationViewModel.Locations
                            .Where(m => m.IsActive)
                            .FirstOrDefault()
                            .Name == "Left Rear Window")
                        {
                            doorLoc = DoorLocation.RearLeft;
                        }
                        else if (mainViewModel.LocationViewModel.Locations.Where(m => m.IsActive)
                            .FirstOrDefault()
                            .Name == "Right Front Door" || mainViewModel.LocationViewModel.Locations
                            .Where(m => m.IsActive)
                            .FirstOrDefault()
                            .Name == "Right Front Window")
                        {
                            doorLoc = DoorLocation.FrontRight;
                        }
                        else if (mainViewModel.LocationViewModel.Locations.Where(m => m.IsActive)
                            .FirstOrDefault()
                            .Name == "Right Rear Door" || mainViewModel.LocationViewModel.Locations
                            .Where(m => m.IsActive)
                            .FirstOrDefault()
                            .Name == "Right Rear Window")
                        {
                            doorLoc = DoorLocation.RearRight;
                        }
                        else if (mainViewModel.LocationViewModel.Locations.Where(m => m.IsActive)
                            .FirstOrDefault()
                            .Name == "Trunk")
                        {
                            doorLoc = DoorLocation.Trunk;
                        }
                        // The door is displayed first and activated 3 s later; the following 2 s
                        // pause happens before the next device is handled.
                        mainViewModel.Connect.Select(d).DisplayDoors(doorLoc);
                        await Task.Delay(3000);
                        mainViewModel.Connect.Select(d).ActivateDoor(doorLoc);
                        await Task.Delay(2000);
                    }
                    // The location is stored on the device even without the ezLock feature; only
                    // the door commands depend on that licence.
                    d.Location = mainViewModel.LocationViewModel.Locations.Where(m => m.IsActive).FirstOrDefault();
                }
            }
            // After a final 1 s pause, the session button and device controls are re-enabled, and
            // the record button is re-evaluated against the devices that ended up initialized.
            await Task.Delay(1000);
            toggleSessionButton.IsEnabled = true;
            ToggleDeviceControls(true, "");
            ToggleRecordState();
        }

        /// <summary>
        /// A double click on a device toggles it. An initialized, connected device is disconnected;
        /// otherwise the handler asks for a Wi-Fi IP address if one is needed and connects, subject
        /// to the multipleDevices licence. It then configures the device and re-evaluates the
        /// session, record and download buttons.
        /// </summary>
        private async void DoubleClickEzDevice(object sender, MouseButtonEventArgs e)
        {
            var device = (EZSimpleDevice)ezDevicesListView.SelectedValue;
            // The selected index is cast straight to ConnectionTypes, so the combo box item order
            // must match the enum's numeric values.
            var connType = (ConnectionTypes)connectionTypeComboBox.SelectedIndex;


            toggleSessionButton.IsEnabled = false;
            ToggleDeviceControls(false,
                device.ConnectionStatus == "Connected"
                  ? "Disconnecting Device... Please wait"
                  : "Connecting Device... Please wait");
            ezDevicesListView.IsEnabled = false;

            if (mainViewModel.Connect.Devices.Any())
            {
                // Holding the right button during the double click always opens the IP prompt,
                // pre-filled with the current address, so a known Wi-Fi address can be changed.
                if (e.RightButton == MouseButtonState.Pressed)
                {
                    var idialog = new InputDialog("Wifi Connection",
                        "Enter the IP address for the device:",
                        device.IpAddress);
                    idialog.ShowDialog();
                    if (idialog.Values.Any())
                    {
                        device.IpAddress = idialog.Values[0];
                        // Setting BluetoothAddress to 0 whenever an IP address is accepted leaves
                        // the IP address as the only address the device carries.
                        device.BluetoothAddress = 0;
                    }
                    else
                    {
                        AlertQueue.Enqueue(new AlertInfo
                        {
                            Title = "Error",
                            Caption = "No value entered.",
                            ButtonOptions = MessageBoxButton.OK
                        });
                        ToggleDeviceControls(true);
                        toggleSessionButton.IsEnabled = true;
                        return;
                    }
                }
                // A disconnected device with no IP address cannot be reached over Wi-Fi, so the
                // user is prompted; cancelling leaves the device untouched and returns before any
                // connection attempt.
                if (string.IsNullOrEmpty(device.IpAddress) && connType == ConnectionTypes.Wifi &&
                    device.ConnectionStatus == "Disconnected")
                {
                    var idialog = new InputDialog("Wi-Fi Connection",
                        "Enter the IP address for the device:", "");
                    idialog.ShowDialog();
                    if (idialog.Values.Any())
                    {
                        device.IpAddress = idialog.Values[0];
                        device.BluetoothAddress = 0;
                    }
                    else
                    {
                        AlertQueue.Enqueue(new AlertInfo
                        {
                            Title = "Error",
                            Caption = "No value entered.",
                            ButtonOptions = MessageBoxButton.OK
                        });
                        ToggleDeviceControls(true);
                        toggleSessionButton.IsEnabled = true;
                        return;
                    }
                }
            }

            // Disconnect path. The device's session is ended and the session button is refreshed
            // first. The download button is turned off once no pressure or energy gauge has an
            // active session. The device is then disconnected, the connected count drops by one,
            // and the device returns to Uninitialized so the next double click connects it again.
            if (device.ConnectionStatus == "Connected" &&
                device.Status == InitializationStatus.Initialized)
            {
                device.SessionActive = false;
                SetStatusSessionButton();
                if (!mainViewModel.Connect.Devices.Where(
                    m =>
                        ((m.Type == DeviceType.PressureGauge ||
                          m.Type == DeviceType.AngularSpeedGauge) && m.SessionActive)
                ).Any())
                {
                    // Dispatcher.Invoke runs the assignment on the UI thread and waits for it to
                    // finish before the disconnect continues.
                    Application.Current.Dispatcher.Invoke(delegate
                    {
                        return downloadDataButton.IsEnabled = false;

                    });
                }

                mainViewModel.Connect.Select(device).DisconnectFromDevice(false);
                numConnectedDevices--;
                device.Status = InitializationStatus.Uninitialized;
                ToggleDeviceControls(true, "");
                ToggleRecordState();
                ezDevicesListView.IsEnabled = true;
                toggleSessionButton.IsEnabled = true;

                return;
            }

            // A new connection is attempted only when nothing is counted as connected or the
            // multipleDevices feature is licensed. Without that licence and with one device
            // already counted, Status is left as it was and the method goes straight to
            // re-enabling the controls.
            if (numConnectedDevices < 1 || listLicTypes.Contains(AuditFeature.multipleDevices))
            {
                Console.WriteLine("initialize");
                device.Status = InitializationStatus.Initializing;
                await Task.Run(() => { mainViewModel.Connect.Select(device).ConnectToDevice(); });
                // After a 5 s grace period, Status is polled every 3 s, and the splash screen is
                // shown on each pass while the device is still initializing. A device that never
                // leaves Initializing keeps this loop running.
                await Task.Delay(5000);
                while (device.Status == InitializationStatus.Initializing)
                {
                    EnableSplashScreen(true);
                    await Task.Delay(3000);
                }
            }

            // The counter is raised only after a successful initialization, which is what the
            // limit check above reads on the next double click.
            if (device.Status == InitializationStatus.Initialized)
            {
                numConnectedDevices++;
                try
                {
                    switch (device.Type)
                    {
                        case DeviceType.AngularSpeedGauge:
                            // The matching settings panel is removed and reinserted at index 1, so
                            // the most recently connected gauge's panel sits second in
                            // mainSettingsGrid. Removing it first keeps WPF from rejecting an
                            // element that is already a child. Any exception is only written to
                            // the console, and configuration still goes ahead.
                            mainSettingsGrid.Children.Remove(ezenergySettingsGrid);
                            mainSettingsGrid.Children.Insert(1, ezenergySettingsGrid);
                            break;
                        case DeviceType.LinearSpeedGauge:
                            mainSettingsGrid.Children.Remove(ezspeedSettingsGrid);
                            mainSettingsGrid.Children.Insert(1, ezspeedSettingsGrid);
                            break;
                        case DeviceType.PressureGauge:
                            mainSettingsGrid.Children.Remove(ezpressureSettingsGrid);
                            mainSettingsGrid.Children.Insert(1, ezpressureSettingsGrid);
                            break;
                    }
                }
                catch (Exception)
                {
                    Console.WriteLine("Error Occurred");
                }


                Console.WriteLine("configure device");
                // These are the same settings ConnectAllDevices sends. Here the speed and pressure
                // gauges wait 2 s after the setters and before ConfigureDevice, and the energy
                // gauge calls SendTolerances before ConfigureDevice.
                if (device.Type == DeviceType.LinearSpeedGauge)
                {
                    mainViewModel.Connect.Select(device)
                                          .SetUpperTolerance(App.SessionSettings.ActualEzSpeedUpperTolerance);
                    mainViewModel.Connect.Select(device)
                        .SetUpperWarning(App.SessionSettings.ActualEzSpeedUpperWarning);
                    mainViewModel.Connect.Select(device)
                        .SetLowerWarning(App.SessionSettings.ActualEzSpeedLowerWarning);
                    mainViewModel.Connect.Select(device)
                        .SetLowerTolerance(App.SessionSettings.ActualEzSpeedLowerTolerance);
                    mainViewModel.Connect.Select(device)
                        .SetMode(App.SessionSettings.EZSpeedMode);
                    
                    mainViewModel.Connect.Select(device)
                        .SetGapTolerance(App.SessionSettings.ActualEzSpeedGapTolerance);
                    mainViewModel.Connect.Select(device)
                        .SetUnitsOfMeasurement(
                            (UnitsOfMeasurement)ezspeedUnitsCombobox.SelectedIndex);
                    await Task.Delay(2000);
                    mainViewModel.Connect.Select(device)
                        .ConfigureDevice();
                }
                else if (device.Type == DeviceType.AngularSpeedGauge)
                {
                    mainViewModel.Connect.Select(device)
                                        .SetUpperTolerance(App.SessionSettings.EzEnergyUtBase);
                    mainViewModel.Connect.Select(device)
                        .SetUpperWarning(App.SessionSettings.EzEnergyUwBase);
                    mainViewModel.Connect.Select(device)
                        .SetLowerWarning(App.SessionSettings.EzEnergyLwBase);
                    mainViewModel.Connect.Select(device)
                        .SetLowerTolerance(App.SessionSettings.EzEnergyLtBase);
                    mainViewModel.Connect.Select(device)
                        .SetGapTolerance(App.SessionSettings.EzEnergyGtBase);

                    mainViewModel.Connect.Select(device)
                        .SetMode(App.SessionSettings.EZEnergyMode);
                    mainViewModel.Connect.Select(device)
                        .SetUnitsOfMeasurement(App.SessionSettings.EnergyUnits);
       
                    mainViewModel.Connect.Select(device)
                          .SetMaxAngle(App.SessionSettings.EzEnergyMaBase);
                    mainViewModel.Connect.Select(device)
                        .SetAngleforSpeed(App.SessionSettings.EzEnergyMmAngleBase);
                    mainViewModel.Connect.Select(device)
                       .SetRadiusofCurvature(App.SessionSettings.EzEnergyRaBase);
                    mainViewModel.Connect.Select(device)
                        .SendTolerances();
                    mainViewModel.Connect.Select(device)
                        .ConfigureDevice();
                    await Task.Delay(2000);
                }
                else if (device.Type == DeviceType.PressureGauge)
                {
                    mainViewModel.Connect.Select(device)
                        .SetUnitsOfMeasurement(App.SessionSettings.PressureUnits);
                    mainViewModel.Connect.Select(device).
                        SetMode(App.SessionSettings.EZPressureMode);
                    await Task.Delay(2000);
                    mainViewModel.Connect.Select(device)
                     .ConfigureDevice();
                }
            }

            // The session button is re-enabled unless some device in the external-control mode has
            // an active session.
            if (!mainViewModel.Connect.Devices.Where(m => m.Mode == DeviceMode.KeyenceExternalControl && m.SessionActive).Any())
            {
                toggleSessionButton.IsEnabled = true;
            }

            ToggleDeviceControls(true, "");
            ToggleRecordState();
            // Downloading needs both an active session on a pressure or energy gauge and the
            // dataCollection licence; otherwise the button is switched off.
            if (mainViewModel.Connect.Devices.Any(
                    m =>
                        ((m.Type == DeviceType.PressureGauge ||
                          m.Type == DeviceType.AngularSpeedGauge) && m.SessionActive)) &&
                listLicTypes.Contains(AuditFeature.dataCollection))
            {
                Application.Current.Dispatcher.Invoke(() => { return downloadDataButton.IsEnabled = true; });
            }
            else
            {
                Application.Current.Dispatcher.Invoke(delegate
                {
                    return downloadDataButton.IsEnabled = false;
                });
            }

            ezDevicesListView.IsEnabled = true;
            await Task.Delay(1000);
        }

        /// <summary>
        /// Recording needs the dataCollection licence and at least one initialized energy or
        /// pressure gauge; speed gauges alone never enable it. When those hold but a session is
        /// already active, the button is left in whatever state it had.
        /// </summary>
        private void ToggleRecordState()
        {
            if (mainViewModel.Connect.Devices.Any(m => m.Status == InitializationStatus.Initialized &&
                                                       (m.Type == DeviceType.AngularSpeedGauge ||
                                                        m.Type == DeviceType.PressureGauge)) &&
                listLicTypes.Contains(AuditFeature.dataCollection))
            {
                if (!mainViewModel.Connect.Devices.Any(m => m.SessionActive))
                {
                    recordDataButton.IsEnabled = true;
                }
            }
            else
            {
                recordDataButton.IsEnabled = false;
            }
        }

        /// <summary>
        /// The index is cast straight to the ConnectionTypes flags enum, and each search button is
        /// shown only when its flag is set. The combo box items must therefore stay in the order of
        /// the enum's numeric values for USB and Wi-Fi to show the right buttons.
        /// </summary>
        private void connectionTypeComboBox_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            App.SessionSettings.EnabledConnectionTypes = (ConnectionTypes)connectionTypeComboBox.SelectedIndex;
            searchForDevicesButton.IsVisible = App.SessionSettings.EnabledConnectionTypes.HasFlag(ConnectionTypes.USB);
            addWifiDeviceButton.IsVisible = App.SessionSettings.EnabledConnectionTypes.HasFlag(ConnectionTypes.Wifi);
        }

        #endregion Connect Stuff
        #region Speed Device stuff


        /// <summary>
        /// Copies the session tolerances into the speed and energy editors, then draws each chart
        /// line from the editor's value rather than from the setting, so the lines show what the
        /// editors hold.
        /// </summary>
        private void SetToleranceValues()
        {
            ezspeedUpperToleranceEditor.Value = (decimal)App.SessionSettings.ActualEzSpeedUpperTolerance;
            ezspeedLowerToleranceEditor.Value = (decimal)App.SessionSettings.ActualEzSpeedLowerTolerance;
            ezspeedUpperWarningToleranceEditor.Value = (decimal)App.SessionSettings.ActualEzSpeedUpperWarning;
            ezspeedLowerWarningToleranceEditor.Value = (decimal)App.SessionSettings.ActualEzSpeedLowerWarning;
            ezspeedGapToleranceEditor.Value = (decimal)App.SessionSettings.ActualEzSpeedGapTolerance;
            upperToleranceSpeedLine.Value = (double)ezspeedUpperToleranceEditor.Value;
            upperWarningSpeedLine.Value = (double)ezspeedUpperWarningToleranceEditor.Value;
            lowerWarningSpeedLine.Value = (double)ezspeedLowerWarningToleranceEditor.Value;
            lowerToleranceSpeedLine.Value = (double)ezspeedLowerToleranceEditor.Value;
            
             // The energy editors' change handlers are detached while their values are set from
             // the session. Otherwise each assignment would run a handler such as
             // ezenergyUpperToleranceEditor_EditValueChanged, which passes the value through
             // HandleUpperToleranceInput and writes the results back into App.SessionSettings
             // while the other editors are still loading. The speed editors keep their handlers;
             // the one shown here, for the gap tolerance, only redraws the chart lines.
             ezenergyUpperToleranceEditor.EditValueChanged -= ezenergyUpperToleranceEditor_EditValueChanged;
            ezenergyLowerToleranceEditor.EditValueChanged -= ezenergyLowerToleranceEditor_EditValueChanged;
            ezenergyUpperWarningToleranceEditor.EditValueChanged -= ezenergyUpperWarningToleranceEditor_EditValueChanged;
            ezenergyLowerWarningToleranceEditor.EditValueChanged -= ezenergyLowerWarningToleranceEditor_EditValueChanged;
            ezenergyGapToleranceEditor.EditValueChanged -= ezenergyGapToleranceEditor_EditValueChanged;
            ezenergyUpperToleranceEditor.Value = (decimal)App.SessionSettings.EzEnergyUtBase;
            ezenergyLowerToleranceEditor.Value = (decimal)App.SessionSettings.EzEnergyLtBase;
            ezenergyUpperWarningToleranceEditor.Value = (decimal)App.SessionSettings.EzEnergyUwBase;
            ezenergyLowerWarningToleranceEditor.Value = (decimal)App.SessionSettings.EzEnergyLwBase;
            ezenergyMaxAngleEditor.Value = (decimal)App.SessionSettings.EzEnergyMaBase;
            ezenergyGapToleranceEditor.Value = (decimal)App.SessionSettings.EzEnergyGtBase;
            upperToleranceEnergyLine.Value = (double)ezenergyUpperToleranceEditor.Value;
            upperWarningEnergyLine.Value = (double)ezenergyUpperWarningToleranceEditor.Value;
            lowerWarningEnergyLine.Value = (double)ezenergyLowerWarningToleranceEditor.Value;
            lowerTolerenceEnergyLine.Value = (double)ezenergyLowerToleranceEditor.Value;
            maxAngleEnergyLine.Value = (double)ezenergyMaxAngleEditor.Value;
            // The handlers are reattached only after every energy value is in place, so later
            // edits made by the user are handled again.
            ezenergyUpperToleranceEditor.EditValueChanged += ezenergyUpperToleranceEditor_EditValueChanged;
            ezenergyLowerToleranceEditor.EditValueChanged += ezenergyLowerToleranceEditor_EditValueChanged;
            ezenergyUpperWarningToleranceEditor.EditValueChanged += ezenergyUpperWarningToleranceEditor_EditValueChanged;
            ezenergyLowerWarningToleranceEditor.EditValueChanged += ezenergyLowerWarningToleranceEditor_EditValueChanged;
            ezenergyGapToleranceEditor.EditValueChanged += ezenergyGapToleranceEditor_EditValueChanged;
            UpdateSpeedChartLines();
            UpdateEnergyChartLines();
        }

        



        /// <summary>
        /// A gap tolerance edit changes no setting here; it only refreshes the speed chart lines.
        /// </summary>
        private void ezspeedGapToleranceEditor_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            UpdateSpeedChartLines();
        }

        

        /// <summary>
        /// Applies a new upper tolerance for the energy gauge. The value is passed with the current
        /// EzEnergyUtBase, EzEnergyUwBase, EzEnergyLwBase and EzEnergyLtBase to
        /// HandleUpperToleranceInput, whose adjusted results are written back to the editor and
        /// the session settings.
        /// </summary>
        private void ezenergyUpperToleranceEditor_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            // NewValue must hold a boxed decimal; the double cast happens only after unboxing, and
            // any other type throws InvalidCastException.
            double utValue = (double)(decimal)e.NewValue;
            // The input and the stored upper tolerance go in by reference, so a value below the
            // lower tolerance is rejected: utValue is written back to the editor and ut is stored
            // as EzEnergyUtBase.
            var ut = App.SessionSettings.EzEnergyUtBase;
            var uwValue = App.SessionSettings.EzEnergyUwBase;
            var lwValue = App.SessionSettings.EzEnergyLwBase;
            var ltValue = App.SessionSettings.EzEnergyLtBase;
            // The four current limits are read from the session rather than from their editors,
            // and whatever HandleUpperToleranceInput leaves in them replaces the stored settings.
            HandleUpperToleranceInput(ref utValue, ref ut, ref uwValue, ref lwValue, ref ltValue);
            ezenergyUpperToleranceEditor.Value = (decimal)utValue;
            App.SessionSettings.EzEnergyUtBase = ut;
            App.SessionSettings.EzEnergyUwBase = uwValue;
            App.SessionSettings.EzEnergyLwBase = lwValue;
            App.SessionSettings.EzEnergyLtBase = ltValue;

            // The chart line is read back from the editor after the assignment above, so it shows
            // the value the editor finally holds.
            upperToleranceEnergyLine.Value = (double)ezenergyUpperToleranceEditor.Value;
            // The warnings the handler may have lowered are shown in their editors and lines too.
            ezenergyUpperWarningToleranceEditor.Value = (decimal)uwValue;
            ezenergyLowerWarningToleranceEditor.Value = (decimal)lwValue;
            upperWarningEnergyLine.Value = uwValue;
            lowerWarningEnergyLine.Value = lwValue;
            ezenergyUpperToleranceEditor.IsEnabled = false;
            ezenergyUpperToleranceEditor.IsEnabled = true;
        }

       

        #endregion Speed Device stuff

    }
}
