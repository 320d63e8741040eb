/*
 * Sets up the main audit window once its audit core is loaded. SetupUi first tidies the location
 * and measurement view models and binds them to the grids. It then pushes saved units and modes to
 * each connected device and wires the charts through SetupChart. Property-change handlers from
 * both view models come back on the UI dispatcher to refresh the door icon, the delete flag and
 * the download button. EnableSplashScreen can be called from any thread because it marshals every
 * control change through the dispatcher. UpdateWindowTitle and PopulateSettingsPanel turn licensed
 * features and saved session settings into the title and the settings controls.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using DevExpress.Xpf.Ribbon;
using MoreLinq;
using CalvoMex.EZAnything.Data;
using System.Windows;
using System.Windows.Media;
using CalvoMex.DRM;

namespace Audit
{
    // ReSharper disable once RedundantExtendsListEntry
    public partial class MainWindow : DXRibbonWindow
    {
        /// <summary>
        /// Shows or hides the loading overlay and turns the real audit grid off or on to match.
        /// Dispatcher.Invoke is synchronous, so a background caller waits until the UI has changed.
        /// Hidden keeps the overlay's layout space, where Collapsed would not.
        /// </summary>
        public void EnableSplashScreen(bool toEnable)
        {
            if (toEnable)
            {
                Application.Current.Dispatcher?.Invoke(() => LoadingGrid.Visibility = Visibility.Visible);
            }
            else
            {
                Application.Current.Dispatcher?.Invoke(() => LoadingGrid.Visibility = Visibility.Hidden);
            }
            Application.Current.Dispatcher?.Invoke(() => RealAuditGrid.IsEnabled = !toEnable);
        }

        /// <summary>
        /// The order matters: LoadAuditCore runs before anything reads the view models, and the
        /// device list's ItemsSource is set only at the end, after its Items were cleared.
        /// </summary>
        private void SetupUi()
        {
            LoadAuditCore();

            // Only the active location may stay marked as viewed; every viewed location that is
            // not active is reset.
            foreach (var location in mainViewModel.LocationViewModel.Locations.Where(l => l.IsViewed && !l.IsActive))
            {
                location.IsViewed = false;
            }

            // FirstOrDefault passes null when no location is active, so InitializeMeasurements
            // receives null in that case.
            mainViewModel.CompleteMeasurementsViewModel.InitializeMeasurements(mainViewModel.LocationViewModel.Locations.FirstOrDefault(l => l.IsActive));

            locationsGrid.ItemsSource = mainViewModel.LocationViewModel.Locations;
            // Added after the source, so the grid still makes its columns from the location type;
            // this one holds the delete-location button.
            locationsGrid.Columns.Add(new DevExpress.Xpf.Grid.GridColumn { Header = "Delete", EditSettings = deleteButton });
            // Keeps the door menu icon in step with the selected location after setup.
            mainViewModel.LocationViewModel.PropertyChanged += LocationViewModel_PropertyChanged;

            measurementGrid.ItemsSource = mainViewModel.CompleteMeasurementsViewModel.FilteredMeasurements;

            // WPF refuses to set ItemsSource while Items still holds entries, so clearing here
            // lets the assignment at the end of this method succeed.
            ezDevicesListView.Items.Clear();
            mainViewModel.CompleteMeasurementsViewModel.FilteredMeasurements.CollectionChanged += FilteredMeasurements_CollectionChanged;

            connectionTypeComboBox.SelectedIndex = (int)App.SessionSettings.EnabledConnectionTypes;

            mainViewModel.CompleteMeasurementsViewModel.PropertyChanged += CompleteMeasurementsViewModel_PropertyChanged;

            // MoreLinq's ForEach hides every measurement curve, so no curve is drawn until the
            // user asks for it.
            mainViewModel.CompleteMeasurementsViewModel.CompleteMeasurements.ForEach(cm => cm.ShowCurve = false);

            averageForceSpeedEditor.Value = (decimal)App.SessionSettings.MovingAverageForceSpeed;
            mainRibbonControl.AllowMinimizeRibbon = true;
            UpdateDoorMenuIcon();

            SetToleranceValues();
            
            // Each connected device gets mode and units by type. Devices of any other type are
            // left untouched.
            foreach (var device in mainViewModel.Connect.DevicesConnected)
            {
                if (device.Type == DeviceType.EZSpeed)
                {
                    mainViewModel.Connect.Select(device).SetMode(App.SessionSettings.EZSpeedMode);
                    // The units come from the combo box index cast to UnitsOfMeasurement.
                    // PopulateSettingsPanel fills that combo with (int)SpeedUnits, so the combo
                    // items must stay in enum order for the value to round-trip.
                    mainViewModel.Connect.Select(device).SetUnitsOfMeasurement((UnitsOfMeasurement)ezspeedUnitsCombobox.SelectedIndex);
                }
                else if (device.Type == DeviceType.EZEnergy)
                {
                    // The saved energy units are sent first. The mode is then chosen from the
                    // device's UnitsOfMeasurement as read after that call.
                    mainViewModel.Connect.Select(device).SetUnitsOfMeasurement(App.SessionSettings.EnergyUnits);
                    if (device.UnitsOfMeasurement == UnitsOfMeasurement.RaBase ||
                        device.UnitsOfMeasurement == UnitsOfMeasurement.MaBase ||
                        device.UnitsOfMeasurement == UnitsOfMeasurement.MmAngleBase
                        )
                    {
                        mainViewModel.Connect.Select(device).SetMode(App.SessionSettings.EZEnergyMode);
                    }
                    else if (device.UnitsOfMeasurement == UnitsOfMeasurement.SpeedMemoryBase)
                    {
                        // Units outside all of these groups leave the device's mode as it was.
                        mainViewModel.Connect.Select(device).SetMode(DeviceMode.Speed);
                    }
                    else if (device.UnitsOfMeasurement == UnitsOfMeasurement.PressureMemoryBase)
                    {
                        mainViewModel.Connect.Select(device).SetMode(DeviceMode.Pressure);
                    }
                    else if (device.UnitsOfMeasurement == UnitsOfMeasurement.EzSpringNewton ||
                             device.UnitsOfMeasurement == UnitsOfMeasurement.EzSpringPound ||
                             device.UnitsOfMeasurement == UnitsOfMeasurement.EzSpringInWeight)
                    {
                        mainViewModel.Connect.Select(device).SetMode(DeviceMode.Energy);
                    }
                }
                else if (device.Type == DeviceType.EZPressure)
                {
                    mainViewModel.Connect.Select(device).SetMode(App.SessionSettings.EZPressureMode);
                    mainViewModel.Connect.Select(device).SetUnitsOfMeasurement(App.SessionSettings.PressureUnits);
                }
            }
            
            // The charts are set up only after the devices have their modes and units.
            SetupChart();

            ezDevicesListView.ItemsSource = mainViewModel.Connect.Devices;

        }

        /// <summary>
        /// Compares against the literal property name, so renaming SelectedLocation silently stops
        /// the icon update. BeginInvoke queues the refresh on the UI thread without blocking the
        /// thread that raised the event.
        /// </summary>
        private void LocationViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedLocation")
            {
                Application.Current.Dispatcher?.BeginInvoke(new Action(UpdateDoorMenuIcon));
            }
        }

        /// <summary>
        /// While a measurement is in progress, deleting is blocked and downloading is disabled.
        /// When it ends, download comes back only if the AuditBasic feature is licensed; without
        /// that license the button stays disabled whatever the measurement state.
        /// </summary>
        private void CompleteMeasurementsViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(mainViewModel.CompleteMeasurementsViewModel.MeasurementInProgress))
            {
                Application.Current.Dispatcher?.BeginInvoke(new Action(() =>
                {
                    canDelete = !mainViewModel.CompleteMeasurementsViewModel.MeasurementInProgress;
                    if (listLicTypes.Contains(AuditFeature.AuditBasic))
                    {
                        downloadDataButton.IsEnabled = !mainViewModel.CompleteMeasurementsViewModel.MeasurementInProgress;
                    }
                    else
                    {
                        downloadDataButton.IsEnabled = false;
                    }
                }));
            }
        }

        /// <summary>
        /// Each chart has series looked up by DisplayName. First throws if the chart template has
        /// no series with that name, so these names must match the XAML. Every series gets two
        /// filters on the point flags. If both filters must match, each point lands in exactly one
        /// series. IsClosed false with IsAssumedClosed false goes to Unclosed. IsClosed false with
        /// IsAssumedClosed true goes to AssumedClosed. IsClosed true with IsLowestClosed false goes
        /// to Closed, and IsClosed true with IsLowestClosed true goes to LowestClosed.
        /// </summary>
        private void SetupChart()
        {
            ezSpeedChart.Diagram.Series.First(s => s.DisplayName == "Unclosed").DataFilters.Add(new
                DevExpress.Xpf.Charts.DataFilter("IsClosed", "Boolean", DevExpress.Xpf.Charts.DataFilterCondition.Equal, false));
            ezSpeedChart.Diagram.Series.First(s => s.DisplayName == "Unclosed").DataFilters.Add(new
                DevExpress.Xpf.Charts.DataFilter("IsAssumedClosed", "Boolean", DevExpress.Xpf.Charts.DataFilterCondition.Equal, false));
            ezSpeedChart.Diagram.Series.First(s => s.DisplayName == "Closed").DataFilters.Add(new
                DevExpress.Xpf.Charts.DataFilter("IsClosed", "Boolean", DevExpress.Xpf.Charts.DataFilterCondition.Equal, true));
            ezSpeedChart.Diagram.Series.First(s => s.DisplayName == "Closed").DataFilters.Add(new
                DevExpress.Xpf.Charts.DataFilter("IsLowestClosed", "Boolean", DevExpress.Xpf.Charts.DataFilterCondition.Equal, false));
            ezSpeedChart.Diagram.Series.First(s => s.DisplayName == "AssumedClosed").DataFilters.Add(new
                DevExpress.Xpf.Charts.DataFilter("IsAssumedClosed", "Boolean", DevExpress.Xpf.Charts.DataFilterCondition.Equal, true));
            ezSpeedChart.Diagram.Series.First(s => s.DisplayName == "AssumedClosed").DataFilters.Add(new
                DevExpress.Xpf.Charts.DataFilter("IsClosed", "Boolean", DevExpress.Xpf.Charts.DataFilterCondition.Equal, false));
            ezSpeedChart.Diagram.Series.First(s => s.DisplayName == "LowestClosed").DataFilters.Add(new
                DevExpress.Xpf.Charts.DataFilter("IsClosed", "Boolean", DevExpress.Xpf.Charts.DataFilterCondition.Equal, true));
            ezSpeedChart.Diagram.Series.First(s => s.DisplayName == "LowestClosed").DataFilters.Add(new
                DevExpress.Xpf.Charts.DataFilter("IsLowestClosed", "Double", DevExpress.Xpf.Charts.DataFilterCondition.Equal, true));
                
            // The data source is bound after the filters are added, so the first render already
            // uses them.
            ezSpeedChart.DataSource = mainViewModel.CompleteMeasurementsViewModel.CurrentEZSpeedGraphData;

            // The energy chart uses the same four-way split as the speed chart.
            ezenergyEnergyChart.Diagram.Series.First(s => s.DisplayName == "Unclosed").DataFilters.Add(new
                DevExpress.Xpf.Charts.DataFilter("IsClosed", "Boolean", DevExpress.Xpf.Charts.DataFilterCondition.Equal, false));
            ezenergyEnergyChart.Diagram.Series.First(s => s.DisplayName == "Unclosed").DataFilters.Add(new
                DevExpress.Xpf.Charts.DataFilter("IsAssumedClosed", "Boolean", DevExpress.Xpf.Charts.DataFilterCondition.Equal, false));
            ezenergyEnergyChart.Diagram.Series.First(s => s.DisplayName == "Closed").DataFilters.Add(new
                DevExpress.Xpf.Charts.DataFilter("IsClosed", "Boolean", DevExpress.Xpf.Charts.DataFilterCondition.Equal, true));
            ezenergyEnergyChart.Diagram.Series.First(s => s.DisplayName == "Closed").DataFilters.Add(new
                DevExpress.Xpf.Charts.DataFilter("IsLowestClosed", "Boolean", DevExpress.Xpf.Charts.DataFilterCondition.Equal, false));
            ezenergyEnergyChart.Diagram.Series.First(s => s.DisplayName == "AssumedClosed").DataFilters.Add(new
                DevExpress.Xpf.Charts.DataFilter("IsAssumedClosed", "Boolean", DevExpress.Xpf.Charts.DataFilterCondition.Equal, true));
            ezenergyEnergyChart.Diagram.Series.First(s => s.DisplayName == "AssumedClosed").DataFilters.Add(new
                DevExpress.Xpf.Charts.DataFilter("IsClosed", "Boolean", DevExpress.Xpf.Charts.DataFilterCondition.Equal, false));
            ezenergyEnergyChart.Diagram.Series.First(s => s.DisplayName == "LowestClosed").DataFilters.Add(new
                DevExpress.Xpf.Charts.DataFilter("IsClosed", "Boolean", DevExpress.Xpf.Charts.DataFilterCondition.Equal, true));
            ezenergyEnergyChart.Diagram.Series.First(s => s.DisplayName == "LowestClosed").DataFilters.Add(new
                DevExpress.Xpf.Charts.DataFilter("IsLowestClosed", "Double", DevExpress.Xpf.Charts.DataFilterCondition.Equal, true));

            // One force-and-speed data source feeds both series, split by each point's CurveType.
            ezenergyEnergyForceChart.Diagram.Series.First(s => s.DisplayName == "Force").DataFilters.Add(new
                DevExpress.Xpf.Charts.DataFilter("Type", "CurveType", DevExpress.Xpf.Charts.DataFilterCondition.Equal, CurveType.Force));
            ezenergyEnergyForceChart.Diagram.Series.First(s => s.DisplayName == "Speed").DataFilters.Add(new
                DevExpress.Xpf.Charts.DataFilter("Type", "CurveType", DevExpress.Xpf.Charts.DataFilterCondition.Equal, CurveType.Speed));

            ezenergyEnergyChart.DataSource = mainViewModel.CompleteMeasurementsViewModel.CurrentEnergyGraphData;

            togglePressureLinesCheckbox.IsChecked = App.SessionSettings.PressureLinesVisible;
            hideSettingsCheckbox.IsChecked = App.SessionSettings.HideDeviceSettings;
            // Series colors are stored as text in WPF color syntax, such as "Red" or "#FFFF0000".
            // Text that is not a valid color makes the parse throw during setup.
            pressureSeries1ColorPicker.Color = (Color)ColorConverter.ConvertFromString(App.SessionSettings.PressureSeries1Color);
            pressureSeries2ColorPicker.Color = (Color)ColorConverter.ConvertFromString(App.SessionSettings.PressureSeries2Color);
            pressureSeries3ColorPicker.Color = (Color)ColorConverter.ConvertFromString(App.SessionSettings.PressureSeries3Color);
            pressureSeries4ColorPicker.Color = (Color)ColorConverter.ConvertFromString(App.SessionSettings.PressureSeries4Color);
            
            ezPressureChart.DataSource = mainViewModel.CompleteMeasurementsViewModel.CurrentEZPressureGraphData;

            showActiveMeasurementsCheckbox.IsChecked = App.SessionSettings.ShowActiveDoorOnlyInGraph;
            ezSpeedAxisOptionComboBox.SelectedIndex = App.SessionSettings.EzSpeedAxisOption;
            showToleranceLinesCheckbox.IsChecked = App.SessionSettings.ShowEzspeedToleranceLines;

            // The collection-changed handler is attached only if all doors were to be shown when
            // setup ran. This method never detaches it, and turning the setting on later does not
            // detach it here either.
            if (!App.SessionSettings.ShowActiveDoorOnlyInGraph)
            {
                mainViewModel.CompleteMeasurementsViewModel.CurrentEZSpeedGraphData.CollectionChanged +=
                    CurrentEZSpeedGraphData_CollectionChanged;
            }

            ezenergyEnergyAxisOptionComboBox.SelectedIndex = App.SessionSettings.EzEnergyEnergyAxisOption;
            showEnergyToleranceLinesCheckbox.IsChecked = App.SessionSettings.ShowEzenergyToleranceLines;
            showEnergyActiveMeasurementsCheckbox.IsChecked = App.SessionSettings.ShowActiveDoorOnlyInEnergyGraph;
            // The energy chart follows the same rule, using its own active-door-only setting.
            if (!App.SessionSettings.ShowActiveDoorOnlyInEnergyGraph)
            {
                mainViewModel.CompleteMeasurementsViewModel.CurrentEnergyGraphData.CollectionChanged +=
                    CurrentEnergyGraphData_CollectionChanged;
            }

            ezenergyEnergyForceChart.DataSource = mainViewModel.CompleteMeasurementsViewModel.CurrentForceAndSpeedGraphData;
            averageSpeedSeries.DataSource = mainViewModel.CompleteMeasurementsViewModel.CurrentSpeedAverageGraphData;
            averagedForceSeries.DataSource = mainViewModel.CompleteMeasurementsViewModel.CurrentForceAverageGraphData;
            
        }
        /// <summary>
        /// The title is built as "Audit ", then each licensed feature except DataStorage with " +
        /// ", then "v. " and the trimmed version. If AuditBasic is licensed and a location is
        /// selected, " - " and the vehicle name are added at the end.
        /// </summary>
        public void UpdateWindowTitle()
        {
            var fvi = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            fvi = fvi.Substring(0, fvi.Length - 6);
            Title = "Audit ";
            foreach (var licType in listLicTypes)
            {
                if (licType != AuditFeature.DataStorage)
                {
                    Title = Title + licType + " + ";
                }
            }

            // "Audit " is exactly six characters, so a longer title means at least one feature was
            // appended. Cutting two characters removes the trailing "+ " and keeps the space. For
            // example, "Audit AuditBasic + " becomes "Audit AuditBasic ", and the final title is
            // "Audit AuditBasic v. 1". With no features the title is "Audit v. 1".
            if (Title.Length > 6)
            {
                Title = Title.Substring(0, Title.Length - 2);
            }
            Title = Title + "v. " + fvi;
            // Reads SelectedLocation.Vehicle.Name, so a selected location needs a vehicle here.
            if (mainViewModel.LocationViewModel.SelectedLocation != null && listLicTypes.Contains(AuditFeature.AuditBasic))
            {
                Title = Title + " - " + mainViewModel.LocationViewModel.SelectedLocation.Vehicle.Name;
            }
        }

        /// <summary>
        /// Copies saved session settings into the settings controls. Each switch maps an enum value
        /// to a fixed combo box position, so the combo items must stay in that order. A saved value
        /// that no case lists leaves that combo's previous selection in place.
        /// </summary>
        private void PopulateSettingsPanel()
        {
            // This direct cast is the reverse of the cast SetupUi uses when it reads the speed
            // units back from this combo.
            ezspeedUnitsCombobox.SelectedIndex = (int)App.SessionSettings.SpeedUnits;
            switch (App.SessionSettings.EZEnergyMode)
            {
                case DeviceMode.EnergyEight:
                    ezenergyModeCombobox.SelectedIndex = 0;
                    break;
                case DeviceMode.EnergyForceSingle:
                    ezenergyModeCombobox.SelectedIndex = 1;
                    break;
                case DeviceMode.EnergyForceEight:
                    ezenergyModeCombobox.SelectedIndex = 2;
                    break;
                case DeviceMode.EnergyAngular:
                    ezenergyModeCombobox.SelectedIndex = 3;
                    break;
                case DeviceMode.SystemEnergyAngle:
                    ezenergyModeCombobox.SelectedIndex = 4;
                    break;
            }

            switch (App.SessionSettings.EnergyForceUnits)
            {
                case UnitsOfMeasurement.Newton:
                    ezenergyForceUnitsCombobox.SelectedIndex = 0;
                    break;
                case UnitsOfMeasurement.Pound:
                    ezenergyForceUnitsCombobox.SelectedIndex = 1;
                    break;
                case UnitsOfMeasurement.KiloGram:
                    ezenergyForceUnitsCombobox.SelectedIndex = 2;
                    break;
            }

            switch (App.SessionSettings.EnergySpeedUnits)
            {
                case UnitsOfMeasurement.Millimeters:
                    ezenergySpeedUnitsCombobox.SelectedIndex = 0;
                    break;
                case UnitsOfMeasurement.Meters:
                    ezenergySpeedUnitsCombobox.SelectedIndex = 1;
                    break;
                case UnitsOfMeasurement.Feet:
                    ezenergySpeedUnitsCombobox.SelectedIndex = 2;
                    break;
                case UnitsOfMeasurement.DegreesPerSecond:
                    ezenergySpeedUnitsCombobox.SelectedIndex = 3;
                    break;
            }

            ezenergyRadiusEditor.Value = (decimal)App.SessionSettings.EzEnergyRaBase;
            ezenergyMaxAngleEditor.Value = (decimal)App.SessionSettings.EzEnergyMaBase;
            ezEnergyMultimodeEditor.Value = (decimal)App.SessionSettings.EzEnergyMmAngleBase;
            // Runs after the energy-mode switch; Radius mode, which that switch does not list,
            // selects position 4.
            if (App.SessionSettings.EZEnergyMode == DeviceMode.Radius)
                ezenergyModeCombobox.SelectedIndex = 4;


            // The cases below are the units the combo handlers (MainWindow.DeviceSettings) save for each position.
            switch (App.SessionSettings.PressureUnits)
            {
                case UnitsOfMeasurement.Minibar:
                    ezpressureUnitsCombobox.SelectedIndex = 0;
                    break;
                case UnitsOfMeasurement.Pascal:
                    ezpressureUnitsCombobox.SelectedIndex = 1;
                    break;
                case UnitsOfMeasurement.MillimeterMercury:
                    ezpressureUnitsCombobox.SelectedIndex = 2;
                    break;
                case UnitsOfMeasurement.MillimeterH20:
                    ezpressureUnitsCombobox.SelectedIndex = 3;
                    break;
            }
        }
    }
}
