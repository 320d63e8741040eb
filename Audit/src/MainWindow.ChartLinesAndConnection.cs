/*
 * Draws the gap lines on the speed and energy charts and drives the device connection and session
 * controls of the main window. The two chart-line methods read the selected location's
 * measurements from the complete-measurements view model and compare the gap against the session
 * tolerance. They run again whenever a graph is filtered or the connect view model reports a
 * closed door. Connect_PropertyChanged dispatches on property-name strings raised by the connect
 * view model. It moves UI work onto the dispatcher and keeps the download, record and session
 * buttons in step with each device's session and mode. The connection handlers show a busy state
 * while they work, and they always finish through refreshColsAndCtrls, which rebuilds the
 * measurement columns and enables the controls again.
 */
using DevExpress.Xpf.Charts;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Ribbon;
using MahApps.Metro.Controls;
using System;
using System.Linq;
using System.Media;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using MoreLinq;
using OfficeOpenXml;
using OfficeOpenXml.Table;
using DevExpress.XtraPrinting;
using DevExpress.XtraReports.UI;
using System.ComponentModel;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using CalvoMex;
using CalvoMex.EZAnything;
using CalvoMex.EZAnything.Data;
using CalvoMex.EZAnything.Data.Models;
using Audit.Data.ViewModels;
using CalvoMex.DRM;



namespace Audit
{
    /// <summary>
    /// Main window of the program, contains all of the 'tabs', with their respective content and all of the event handling for user input within
    /// </summary>
    public partial class MainWindow : DXRibbonWindow
    {
        #region Methods

        #region Chart Variables Methods
        /// <summary>
        /// Updates the lowest closed, highest not closed and current gap lines of the speed chart for the selected location.
        /// The lines are hidden when there is no data to show them for.
        /// </summary>
        private void UpdateSpeedChartLines()
        {
            // Lines are drawn only when a location is selected and the speed gap tolerance is
            // positive; a tolerance of zero or less hides all four elements, just as when there is
            // no data.
            if (mainViewModel.LocationViewModel.SelectedLocation != null && App.SessionSettings.ActualEzSpeedGapTolerance > 0)
            {
                var activeLocation = mainViewModel.LocationViewModel.SelectedLocation;
                // The lowest closed point must belong to the selected location (matched by Id) and
                // be a Speed measurement; without it the gap has no upper bound.
                var lowestClosed = mainViewModel.CompleteMeasurementsViewModel.CurrentEZSpeedGraphData.FirstOrDefault(m => m.IsLowestClosed && m.Location.Id == activeLocation.Id && m.Type == MeasurementType.Speed);
                if (lowestClosed != null)
                {
                    // This only checks that at least one not-closed speed measurement exists at
                    // the location; the value actually drawn comes from the MaxBy query below.
                    var currentMeasurement = mainViewModel.CompleteMeasurementsViewModel.CurrentEZSpeedGraphData.FirstOrDefault(m => !m.IsClosed && !m.IsAssumedClosed && m.Location.Id == activeLocation.Id && m.Type == MeasurementType.Speed);
                    if (currentMeasurement != null)
                    {
                        var lowestClosedValue = lowestClosed.ActualValue;
                        // Among the not-closed speed measurements at this location, excluding the
                        // one flagged lowest closed, MoreLinq's MaxBy picks the element with the
                        // largest ActualValue, and its value becomes the lower edge of the gap.
                        var highestNotClosedValue = mainViewModel.CompleteMeasurementsViewModel.CurrentEZSpeedGraphData.Where(m => !m.IsClosed && !m.IsAssumedClosed && !m.IsLowestClosed && m.Location.Id == activeLocation.Id && m.Type == MeasurementType.Speed).MaxBy(m => m.ActualValue).First().ActualValue;
                        string unit = Utility.GetUnitAbbrevation(App.SessionSettings.SpeedUnits);
                        // Worked example: lowest closed 5.00 and highest not closed 3.80 give a
                        // current gap of 1.20 in the session speed unit.
                        double currentGap = lowestClosedValue - highestNotClosedValue;
                        string currentGapTitle = string.Empty;
                        // The comparison is strict, so a gap exactly equal to the tolerance falls
                        // into the out-of-tolerance branch; with tolerance 1.50 and gap 1.20 the
                        // title reports 0.30 within tolerance.
                        if (currentGap < App.SessionSettings.ActualEzSpeedGapTolerance) // within specifications
                        {
                            currentGapTitle = "Current Gap: " + string.Format("{0:n2} {1}", currentGap, unit) + "(" + string.Format("{0:n2} {1} ", App.SessionSettings.ActualEzSpeedGapTolerance - currentGap, unit + " within tolerance)");
                        }
                        else // out of specifications (show the amount that the door is out of spec)
                        {
                            // With tolerance 1.00 and gap 1.20 the title reports 0.20 out of
                            // tolerance, the amount by which the gap exceeds the tolerance.
                            currentGapTitle = "Current Gap: " + string.Format("{0:n2} {1}", currentGap, unit + " (" + string.Format("{0:n2} {1} ", currentGap - App.SessionSettings.ActualEzSpeedGapTolerance, unit) + " out of tolerance)");
                        }
                        speedLowestClosedLine.Value = lowestClosedValue;
                        speedLowestClosedLine.Title.Content = "Lowest Closed: " + string.Format("{0:n2} {1}", lowestClosedValue, unit);
                        speedHighestNotClosedLine.Value = highestNotClosedValue;
                        speedHighestNotClosedLine.Title.Content = "Highest Not Closed: " + string.Format("{0:n2} {1}", highestNotClosedValue, unit);
                        // The strip spans from the highest not-closed value up to the lowest
                        // closed value, shading exactly the measured gap.
                        speedGapToleranceStrip.MinLimit = highestNotClosedValue;
                        speedGapToleranceStrip.MaxLimit = lowestClosedValue;
                        // The current-gap line sits at the midpoint of the strip; for 3.80 and
                        // 5.00 it is drawn at 3.80 + 0.60 = 4.40.
                        speedCurrentGapLine.Value = highestNotClosedValue + (currentGap / 2);
                        speedCurrentGapLine.Title.Content = currentGapTitle;

                        // All four elements are made visible together only after their values and
                        // titles are set.
                        speedGapToleranceStrip.Visible = true;
                        speedCurrentGapLine.Visible = true;
                        speedLowestClosedLine.Visible = true;
                        speedHighestNotClosedLine.Visible = true;
                    }
                    else
                    {
                        // A lowest closed point exists but no not-closed measurement does, so
                        // there is no gap to draw.
                        speedGapToleranceStrip.Visible = false;
                        speedCurrentGapLine.Visible = false;
                        speedLowestClosedLine.Visible = false;
                        speedHighestNotClosedLine.Visible = false;
                    }
                }
                else
                {
                    // No lowest closed speed measurement at the selected location, so nothing is
                    // drawn.
                    speedGapToleranceStrip.Visible = false;
                    speedCurrentGapLine.Visible = false;
                    speedLowestClosedLine.Visible = false;
                    speedHighestNotClosedLine.Visible = false;
                }
            }
            else
            {
                // No location is selected, or the speed gap tolerance is not positive.
                speedGapToleranceStrip.Visible = false;
                speedCurrentGapLine.Visible = false;
                speedLowestClosedLine.Visible = false;
                speedHighestNotClosedLine.Visible = false;
            }
        }

        /// <summary>
        /// Energy counterpart of UpdateSpeedChartLines. It reads CurrentEnergyGraphData, uses
        /// EzEnergyGtBase as the gap tolerance and a fixed joule unit, then sets the unit-dependent
        /// reference lines whichever gap branch ran.
        /// </summary>
        private void UpdateEnergyChartLines()
        {
            // EzEnergyGtBase serves both as the switch for drawing lines (it must be positive) and
            // as the tolerance the gap is compared against.
            if (mainViewModel.LocationViewModel.SelectedLocation != null && App.SessionSettings.EzEnergyGtBase > 0)
            {
                var activeLocation = mainViewModel.LocationViewModel.SelectedLocation;
                var lowestClosed = mainViewModel.CompleteMeasurementsViewModel.CurrentEnergyGraphData.FirstOrDefault(m => m.IsLowestClosed && m.Location.Id == activeLocation.Id && m.Type == MeasurementType.Energy);
                if (lowestClosed != null)
                {
                    var currentMeasurement = mainViewModel.CompleteMeasurementsViewModel.CurrentEnergyGraphData.FirstOrDefault(m => !m.IsClosed && !m.IsAssumedClosed && m.Location.Id == activeLocation.Id && m.Type == MeasurementType.Energy);
                    if (currentMeasurement != null)
                    {
                        var lowestClosedValue = lowestClosed.ActualValue;
                        // Picks the largest not-closed energy value at this location, excluding
                        // the lowest closed one, in the same way as the speed chart.
                        var highestNotClosedValue = mainViewModel.CompleteMeasurementsViewModel.CurrentEnergyGraphData.Where(m => !m.IsClosed && !m.IsAssumedClosed && !m.IsLowestClosed && m.Location.Id == activeLocation.Id && m.Type == MeasurementType.Energy).MaxBy(m => m.ActualValue).First().ActualValue;
                        string unit = "J";
                        double currentGap = lowestClosedValue - highestNotClosedValue;
                        string currentGapTitle = string.Empty;
                        // The comparison is strict here too: gap 2.00 J against tolerance 2.00 J
                        // is reported as 0.00 J out of tolerance.
                        if (currentGap < App.SessionSettings.EzEnergyGtBase) // within specifications
                        {
                            currentGapTitle = "Current Gap: " + string.Format("{0:n2} {1}", currentGap, unit) + "(" + string.Format("{0:n2} {1} ", App.SessionSettings.EzEnergyGtBase - currentGap, unit + " within tolerance)");
                        }
                        else // out of specifications (show the amount that the door is out of spec)
                        {
                            currentGapTitle = "Current Gap: " + string.Format("{0:n2} {1}", currentGap, unit + " (" + string.Format("{0:n2} {1} ", currentGap - App.SessionSettings.EzEnergyGtBase, unit) + " out of tolerance)");
                        }
                        energyLowestClosedLine.Value = lowestClosedValue;
                        energyLowestClosedLine.Title.Content = "Lowest Closed: " + string.Format("{0:n2} {1}", lowestClosedValue, unit);
                        energyHighestNotClosedLine.Value = highestNotClosedValue;
                        energyHighestNotClosedLine.Title.Content = "Highest Not Closed: " + string.Format("{0:n2} {1}", highestNotClosedValue, unit);
                        energyGapToleranceStrip.MinLimit = highestNotClosedValue;
                        energyGapToleranceStrip.MaxLimit = lowestClosedValue;
                        // Midpoint of the strip; highest not closed 10.00 J and lowest closed
                        // 14.00 J put the line at 12.00 J.
                        energyCurrentGapLine.Value = highestNotClosedValue + (currentGap / 2);
                        energyCurrentGapLine.Title.Content = currentGapTitle;

                        energyGapToleranceStrip.Visible = true;
                        energyCurrentGapLine.Visible = true;
                        energyLowestClosedLine.Visible = true;
                        energyHighestNotClosedLine.Visible = true;
                    }
                    else
                    {
                        energyGapToleranceStrip.Visible = false;
                        energyCurrentGapLine.Visible = false;
                        energyLowestClosedLine.Visible = false;
                        energyHighestNotClosedLine.Visible = false;
                    }
                }
                else
                {
                    energyGapToleranceStrip.Visible = false;
                    energyCurrentGapLine.Visible = false;
                    energyLowestClosedLine.Visible = false;
                    energyHighestNotClosedLine.Visible = false;
                }

            }
            else
            {
                energyGapToleranceStrip.Visible = false;
                energyCurrentGapLine.Visible = false;
                energyLowestClosedLine.Visible = false;
                energyHighestNotClosedLine.Visible = false;
            }

            // Runs after the gap lines regardless of which branch above was taken. In MegaAmps
            // units only the max-angle line at EzEnergyMaBase shows; every other unit shows the
            // four tolerance and warning lines and hides the max-angle line.
            if (App.SessionSettings.EnergyUnits == UnitsOfMeasurement.MegaAmps)
            {
                maxAngleEnergyLine.Visible = true;
                maxAngleEnergyLine.Value = App.SessionSettings.EzEnergyMaBase;
                upperToleranceEnergyLine.Visible = false;
                upperWarningEnergyLine.Visible = false;
                lowerWarningEnergyLine.Visible = false;
                lowerTolerenceEnergyLine.Visible = false;
            }
            else
            {
                maxAngleEnergyLine.Visible = false;
                upperToleranceEnergyLine.Visible = true;
                upperWarningEnergyLine.Visible = true;
                lowerWarningEnergyLine.Visible = true;
                lowerTolerenceEnergyLine.Visible = true;
            }
        }



        #endregion






        #region Filter Method Calls
        /// <summary>
        /// Checking the box limits the speed graph to the active measurements; unchecking shows
        /// them all.
        /// </summary>
        private void showActiveMeasurementsCheckbox_Checked(object sender, RoutedEventArgs e)
        {
            FilterSpeedGraph(true);
        }
        private void showActiveMeasurementsCheckbox_Unchecked(object sender, RoutedEventArgs e)
        {
            FilterSpeedGraph(false);
        }
        #endregion

        #region Filter Method Definition
        /// <summary>
        /// Filters the speed graph data and redraws the chart and gap lines. It stores the choice
        /// and the axis option in session settings so they persist.
        /// </summary>
        private void FilterSpeedGraph(bool active)
        {
            // Removing the handler first and adding it back at the end keeps exactly one
            // subscription, even when the handler was not attached before the call.
            mainViewModel.CompleteMeasurementsViewModel.CurrentEZSpeedGraphData.CollectionChanged -= CurrentEZSpeedGraphData_CollectionChanged; // Turned off while filtering so the chart is not updated for every change
            mainViewModel.CompleteMeasurementsViewModel.FilterSpeedGraphMeasurements(active);
            // Every filter resets the axis option to index 1, and the same value is saved to
            // EzSpeedAxisOption below so the combo box and settings agree.
            ezSpeedAxisOptionComboBox.SelectedIndex = 1;
            ezSpeedChart.UpdateData();
            // The gap lines are recomputed from the filtered collection, so they only ever reflect
            // the measurements currently shown.
            UpdateSpeedChartLines();
            ezSpeedChart.DataSource = mainViewModel.CompleteMeasurementsViewModel.CurrentEZSpeedGraphData;
            mainViewModel.CompleteMeasurementsViewModel.CurrentEZSpeedGraphData.CollectionChanged += CurrentEZSpeedGraphData_CollectionChanged;
            App.SessionSettings.ShowActiveDoorOnlyInGraph = active;
            App.SessionSettings.EzSpeedAxisOption = 1;
        }

        /// <summary>
        /// Energy-graph version of FilterSpeedGraph, following the same unsubscribe, filter, redraw
        /// and resubscribe order and persisting ShowActiveDoorOnlyInEnergyGraph and the energy axis
        /// option.
        /// </summary>
        private void FilterEnergyGraph(bool active)
        {
            mainViewModel.CompleteMeasurementsViewModel.CurrentEnergyGraphData.CollectionChanged -= CurrentEnergyGraphData_CollectionChanged; // Turned off while filtering so the chart is not updated for every change
            mainViewModel.CompleteMeasurementsViewModel.FilterEnergyGraphMeasurements(active);
            ezenergyEnergyAxisOptionComboBox.SelectedIndex = 1;
            ezenergyEnergyChart.UpdateData();
            UpdateEnergyChartLines();
            ezenergyEnergyChart.DataSource = mainViewModel.CompleteMeasurementsViewModel.CurrentEnergyGraphData;
            mainViewModel.CompleteMeasurementsViewModel.CurrentEnergyGraphData.CollectionChanged += CurrentEnergyGraphData_CollectionChanged;
            App.SessionSettings.ShowActiveDoorOnlyInEnergyGraph = active;
            App.SessionSettings.EzEnergyEnergyAxisOption = 1;
        }
        #endregion



        #region EZSPEED Events

        #region Connection Methods
        /// <summary>
        /// Toggles the display of Ez Speed Device Settings and a loading screen over the devices. This should
        /// be called when devices are actively connecting to minimize user error where the user tries to connect
        /// to devices while already connecting to devices.
        /// </summary>
        private void ToggleDeviceControls(bool state, string message = "")
        {
            // state true means idle and usable; false means busy. While busy, the list moves down
            // 35 to make room for the progress bar and message, and the list and connection ribbon
            // group are disabled.
            ezDevicesListView.Margin = state ? new Thickness(0, 0, 0, 35) : new Thickness(0, 35, 0, 35);
            connectionProgressBar.Visibility = state ? Visibility.Collapsed : Visibility.Visible;
            EnableSplashScreen(!state);
            connectionMessageTextBlock.Visibility = state ? Visibility.Collapsed : Visibility.Visible;
            // Calls with state true pass no message, so the text is cleared to the empty default
            // as it is hidden.
            connectionMessageTextBlock.Text = message;
            ezDevicesListView.IsEnabled = state;
            connectionRibbonGroup.IsEnabled = state;
        }

        /// <summary>
        /// Called when a device indicates that there is data ready for download.
        /// </summary>
        private void DataReadyToDownload(object sender, PropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Called when a property is set in the connect view model (code-behind)
        /// </summary>
        private void Connect_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Branches on the property-name string, so a renamed property in the connect view
            // model would silently match no branch.
            Console.WriteLine(e.PropertyName);
            // Recomputes the selected location's lowest closed value before the redraw, because
            // both chart-line methods read the IsLowestClosed flag.
            if (e.PropertyName == "DoorClosed")
            {
                {
                    // We reach the below code block when a device has been closed (amongst other scenarios).
                    // We want to update stuff here concerning the speed/energy graphs, location grids, and measurement grids
                    // at the data resource.

                    mainViewModel.LocationViewModel.SelectedLocation?.UpdateLowestClosed();
                    // Invoke at Send priority runs synchronously on the UI thread, so the lines
                    // and grids are redrawn before the handler goes on; the lines are set before
                    // the charts refresh.
                    App.Current.Dispatcher.Invoke(() =>
                    {
                        UpdateSpeedChartLines();
                        UpdateEnergyChartLines();
                        ezSpeedChart.UpdateData();
                        ezenergyEnergyChart.UpdateData();
                        measurementGrid.RefreshData();
                        locationsGrid.RefreshData();

                    }, DispatcherPriority.Send);
                    // When autoupdate is set, the IsClosed column is made visible; this loop never
                    // hides it.
                    foreach (var s in measurementGrid.Columns)
                    {
                        if (autoupdate && s.FieldName == "IsClosed")
                        {

                            s.Visible = true;
                        }
                    }

                }
            }
            else if (e.PropertyName == "DeviceList")
            {
                // BeginInvoke queues the rebinding without waiting; the device list, settings
                // panels and pressure lines are refreshed together from the current devices and
                // settings.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    ezDevicesListView.ItemsSource = mainViewModel.Connect.Devices;
                    ToggleSettingsVisibility();
                    TogglePressureLines(App.SessionSettings.PressureLinesVisible);
                }), DispatcherPriority.Send);
            }
            else if (e.PropertyName == "Mode")
            {
            }
            else if (e.PropertyName == "Units")
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                }), DispatcherPriority.Send);
            }
            else if (e.PropertyName == "DeviceAdded")
            {
                // A new device can add measurement types, so the measurement grid columns are
                // rebuilt.
                Application.Current.Dispatcher.BeginInvoke(new Action(PopulateMeasurementColumns), DispatcherPriority.Send);
            }
            else if (e.PropertyName == "SessionActive")
            {
                // Download and record buttons are only managed when the licence list includes
                // ExportReports; the session button below is updated in every case.
                if (listLicTypes.Contains(AuditFeature.ExportReports))
                {
                    // For each EZDoor or PressureTransducer with an active session, recording is
                    // disabled; download is enabled only if that device is not in Testing mode.
                    // For example, one door in Testing mode leaves download as it was but still
                    // disables record.
                    foreach (EZSimpleDevice dev in mainViewModel.Connect.Devices.Where(m => m.SessionActive))
                    {
                        if (dev.Type == DeviceType.EZDoor || dev.Type == DeviceType.PressureTransducer)
                        {
                            if (dev.Mode != DeviceMode.Testing)
                            {
                                Application.Current.Dispatcher.Invoke(() => downloadDataButton.IsEnabled = true);
                            }
                            Application.Current.Dispatcher.Invoke(() => recordDataButton.IsEnabled = false);
                        }
                    }
                    // Once no door or transducer has an active session, download is disabled.
                    if (!mainViewModel.Connect.Devices.Where(m => m.Type == DeviceType.EZDoor || m.Type == DeviceType.PressureTransducer).Any(m => m.SessionActive))
                    {
                        Application.Current.Dispatcher.Invoke(() => downloadDataButton.IsEnabled = false);
                    }
                    // Record is enabled again only when no device of any type has an active
                    // session and at least one door or transducer is initialized.
                    if (!mainViewModel.Connect.Devices.Any(m => m.SessionActive))
                    {
                        if (mainViewModel.Connect.Devices.Where(m => m.Status == InitializationStatus.Initialized).Any(m => m.Type == DeviceType.EZDoor || m.Type == DeviceType.PressureTransducer))
                        {
                            Application.Current.Dispatcher.Invoke(() => recordDataButton.IsEnabled = true);
                        }
                    }
                }
                SetStatusSessionButton();
            }
            else if (e.PropertyName == "DeviceUninitialized")
            {
                // Closes the countdown window only in manual mode and only when no initialized
                // device is left in Testing mode.
                if (!mainViewModel.Connect.Devices.Any(m => m.Status == InitializationStatus.Initialized && m.Mode == DeviceMode.Testing) && IsManual)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        countdownWin.CloseFromMainViewModel();
                    });
                }
            }
            

        }

        /// <summary>
        /// Sets the session toggle from the devices: any active session checks it, labels it End
        /// Session, and locks the main settings and locations grids so they cannot change
        /// mid-session; otherwise it reverses all of these.
        /// </summary>
        private void SetStatusSessionButton()
        {
            if (mainViewModel.Connect.Devices.Any(m => m.SessionActive))
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    toggleSessionButton.IsChecked = true;
                    toggleSessionButton.Content = "End Session";
                    mainSettingsGrid.IsEnabled = false;
                    locationsGrid.IsEnabled = false;
                });
            }
            else
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    toggleSessionButton.IsChecked = false;
                    toggleSessionButton.Content = "Start Session";
                    mainSettingsGrid.IsEnabled = true;
                    locationsGrid.IsEnabled = true;
                });
            }
        }

        /// <summary>
        /// Shows or hides certain settings depending on what is connected. If a door is connected, show door settings...
        /// </summary>
        private void ToggleSettingsVisibility()
        {
            // With ShowActiveDevicesOnly or HideDeviceSettings set, each settings grid is shown
            // only while an active device of its type is present: EZSpeed for speed,
            // PressureTransducer for pressure, EZDoor for energy. Otherwise all three are shown.
            if (App.SessionSettings.ShowActiveDevicesOnly || App.SessionSettings.HideDeviceSettings)
            {
                ezspeedSettingsGrid.Visibility = mainViewModel.Connect.Devices.Any(d => d.Type == DeviceType.EZSpeed && d.IsActive) ? Visibility.Visible : Visibility.Collapsed;
                ezpressureSettingsGrid.Visibility = mainViewModel.Connect.Devices.Any(d => d.Type == DeviceType.PressureTransducer && d.IsActive) ? Visibility.Visible : Visibility.Collapsed;
                ezenergySettingsGrid.Visibility = mainViewModel.Connect.Devices.Any(d => d.Type == DeviceType.EZDoor && d.IsActive) ? Visibility.Visible : Visibility.Collapsed;
            }
            else
            {
                ezspeedSettingsGrid.Visibility = Visibility.Visible;
                ezpressureSettingsGrid.Visibility = Visibility.Visible;
                ezenergySettingsGrid.Visibility = Visibility.Visible;
            }
        }
        #endregion

        /// <summary>
        /// Asks for comma-separated IP addresses in a modal dialog and connects to each one in
        /// turn, then always restores the controls through refreshColsAndCtrls.
        /// </summary>
        private async void addWifiDevice_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            InputDialog inputBox = new InputDialog("Wi-Fi Connection", "Enter the IP address for each device (seperated by a comma):", "");
            inputBox.ShowDialog();
            try
            {
                // When no address is entered, nothing is connected and the controls are never put
                // into the busy state.
                if (inputBox.Values.Any())
                {
                    ToggleDeviceControls(state: false, message: "Connecting Devices... Please wait");
                    for (int i = 0; i < inputBox.Values.Count(); i++)
                    {
                        EnableSplashScreen(true);
                        // Each address gets its own connection call with the splash screen shown,
                        // followed by a 1.5 second pause before the next address, so three
                        // addresses take at least 4.5 seconds.
                        mainViewModel.Connect.CreateAndConnectToWifiDevice(inputBox.Values[i]);
                        await Task.Delay(1500);
                        EnableSplashScreen(false);
                    }
                }
            }
            catch
            {
                // Any exception stops the loop, so addresses after the failing one are not tried;
                // the splash is turned off before the controls are restored.
                DXMessageBox.Show("Not all devices were able to connect");
                EnableSplashScreen(false);

            }
            refreshColsAndCtrls();
        }

        private async void searchForDevicesButton_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            // The database is saved before the search begins, and the controls stay in the busy
            // state until refreshColsAndCtrls runs.
            ToggleDeviceControls(state: false, message: "Finding Devices... Please wait");
            await mainViewModel.SaveDatabaseAsync();
            // Each click flips ShowOnlyPreviouslyConnectDevices, so successive searches alternate
            // between showing only previously connected devices and showing all of them.
            bool showPrevious = !App.SessionSettings.ShowOnlyPreviouslyConnectDevices;
            App.SessionSettings.ShowOnlyPreviouslyConnectDevices = showPrevious; // enable/disable connecting to previously connected devices
            // Search errors are swallowed, so the list is still rebound and the controls are
            // re-enabled even when the Bluetooth search fails.
            try { await mainViewModel.Connect.SearchForBluetoothDevices(); } catch { } // search even if you don't want to show previously connected devices so that the 'active devices' get updated
            ezDevicesListView.ItemsSource = mainViewModel.Connect.Devices;
            refreshColsAndCtrls();
        }

        /// <summary>
        /// Rebuilds the measurement columns first, then takes the device controls out of the busy
        /// state, which also clears the message and turns off the splash screen.
        /// </summary>
        private void refreshColsAndCtrls()
        {
            PopulateMeasurementColumns();
            ToggleDeviceControls(state: true);
        }

        /// <summary>
        /// Hands off to ConnectAllDevices; nothing is awaited here, so the handler returns as soon
        /// as that call returns.
        /// </summary>
        private async void connectAllDevicesButton_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            ConnectAllDevices();
        }
        #endregion
    }
        #endregion

}
