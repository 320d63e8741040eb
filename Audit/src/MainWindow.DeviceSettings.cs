/*
 * Keeps the energy tolerance and warning limits in App.SessionSettings in order as staff edit
 * them, shows editor values with their units, and sends unit and mode choices from the combo boxes
 * to every connected sensor of the matching type. Each unit or mode handler first records the
 * choice in session settings. For each matching device it then sets units and mode and, only once
 * the device has finished initializing, shows the splash screen, calls ConfigureDevice and waits
 * one second. The four Handle...Input methods take the new value and all four limits by ref, so
 * each energy editor copies the limits out, lets the method adjust them and writes them back.
 * Changes to live graph data and the ShowCurve grid column trigger chart redraws, and at most one
 * measurement's curves are shown at a time.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Audit.Data;
using DevExpress.Xpf.Charts;
using CalvoMex.EZAnything.Data.Models;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Settings;
using CalvoMex.EZAnything.Data;
using Microsoft.Win32;
using MoreLinq;
using Audit.Data.ViewModels;

namespace Audit
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : DevExpress.Xpf.Ribbon.DXRibbonWindow

    {

        /// <summary>
        /// Applies a new energy lower tolerance. The four current limits are copied out of session
        /// settings, HandleLowerToleranceInput may raise the warnings or reject the value, and the
        /// results are stored back.
        /// </summary>
        private void ezenergyLowerToleranceEditor_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            // Get new value
            var newVal = (double)(decimal)e.NewValue;

            // get old values
            var eut = App.SessionSettings.EzEnergyUtBase;
            var euw = App.SessionSettings.EzEnergyUwBase;
            var elw = App.SessionSettings.EzEnergyLwBase;
            var elt = App.SessionSettings.EzEnergyLtBase;

            // Arguments go in upper tolerance, upper warning, lower warning, lower tolerance order
            // to match the handler's parameters; swapping two would store limits in the wrong
            // settings.
            HandleLowerToleranceInput(ref newVal, ref eut, ref euw, ref elw, ref elt);

            // If the handler rejected the value, newVal now holds the old lower tolerance, so
            // writing it to the editor makes the typed value snap back.
            ezenergyLowerToleranceEditor.Value = (decimal)newVal;

            // Update to new values
            App.SessionSettings.EzEnergyUtBase = eut;
            App.SessionSettings.EzEnergyUwBase = euw;
            App.SessionSettings.EzEnergyLwBase = elw;
            App.SessionSettings.EzEnergyLtBase = elt;

            // Redraw the line
            lowerTolerenceEnergyLine.Value = (double)ezenergyLowerToleranceEditor.Value;
            // The warnings the handler may have raised are shown in their editors and lines too.
            ezenergyUpperWarningToleranceEditor.Value = (decimal)euw;
            ezenergyLowerWarningToleranceEditor.Value = (decimal)elw;
            upperWarningEnergyLine.Value = euw;
            lowerWarningEnergyLine.Value = elw;
        }


        /// <summary>
        /// Same read, adjust and write-back pattern as the lower tolerance editor, but
        /// HandleUpperWarningInput only accepts or rejects the value and never moves another limit.
        /// </summary>
        private void ezenergyUpperWarningToleranceEditor_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            // Get new value
            var newVal = (double)(decimal)e.NewValue;

            // get current values
            var eut = App.SessionSettings.EzEnergyUtBase;
            var euw = App.SessionSettings.EzEnergyUwBase;
            var elw = App.SessionSettings.EzEnergyLwBase;
            var elt = App.SessionSettings.EzEnergyLtBase;

            HandleUpperWarningInput(ref newVal, ref eut, ref euw, ref elw, ref elt);

            ezenergyUpperWarningToleranceEditor.Value = (decimal)newVal;

            // Update new values
            App.SessionSettings.EzEnergyUtBase = eut;
            App.SessionSettings.EzEnergyUwBase = euw;
            App.SessionSettings.EzEnergyLwBase = elw;
            App.SessionSettings.EzEnergyLtBase = elt;

            // Redraw the line
            upperWarningEnergyLine.Value = (double)ezenergyUpperWarningToleranceEditor.Value;
        }

        private void ezenergyMaxAngleEditor_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            // The editor value is treated as a boxed decimal, so it is unboxed to decimal before
            // being converted; unboxing it straight to double would throw.
            App.SessionSettings.EzEnergyMaBase = (double)(decimal)e.NewValue;
        }

        /// <summary>
        /// A lower warning is accepted only between the lower tolerance and both upper limits;
        /// otherwise the editor reverts to the stored lower warning.
        /// </summary>
        private void ezenergyLowerWarningToleranceEditor_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            // Get new value
            var newVal = (double)(decimal)e.NewValue;

            // get current values
            var eut = App.SessionSettings.EzEnergyUtBase;
            var euw = App.SessionSettings.EzEnergyUwBase;
            var elw = App.SessionSettings.EzEnergyLwBase;
            var elt = App.SessionSettings.EzEnergyLtBase;

            HandleLowerWarningInput(ref newVal, ref eut, ref euw, ref elw, ref elt);

            ezenergyLowerWarningToleranceEditor.Value = (decimal)newVal;

            // Update new values
            App.SessionSettings.EzEnergyUtBase = eut;
            App.SessionSettings.EzEnergyUwBase = euw;
            App.SessionSettings.EzEnergyLwBase = elw;
            App.SessionSettings.EzEnergyLtBase = elt;

            // Redraw the line
            lowerWarningEnergyLine.Value = (double)ezenergyLowerWarningToleranceEditor.Value;
        }

        private void ezenergyGapToleranceEditor_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            // The gap tolerance is not checked against the other limits, and the energy chart
            // lines are redrawn right after it is stored.
            App.SessionSettings.EzEnergyGtBase = (double)(decimal)e.NewValue;
            UpdateEnergyChartLines();
        }

        private void ezenergyRadiusEditor_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            var radius = (double)(decimal)e.NewValue;
            // Radii above 9.99 are clamped, and the editor is set to the clamped value; for
            // example, 12.5 is stored and shown as 9.99. Values at or below the cap pass through
            // unchanged.
            if (radius > 9.99)
            {
                radius = 9.99;
                ezenergyRadiusEditor.Value = 9.99M;
            }
            App.SessionSettings.EzEnergyRaBase = radius;
        }

        private void ezenergyRadiusEditor_CustomDisplayText(object sender, CustomDisplayTextEventArgs e)
        {
            // Shows two decimals and the metre unit, for example 3.5 as 3.50  m; Handled makes the
            // editor use this text instead of its default.
            e.DisplayText = $"{e.EditValue:n2}  m";
            e.Handled = true;
        }

        private void ezenergyMultimodeEditor_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            var angle = (double)(decimal)e.NewValue;
            // Same cap pattern as the radius: anything above 99.99 degrees is stored and shown as
            // 99.99.
            if (angle > 99.99)
            {
                angle = 99.99;
                ezEnergyMultimodeEditor.Value = 99.99M;
            }
            App.SessionSettings.EzEnergyMmAngleBase = angle;
        }

        private void ezenergyMultimodeEditor_CustomDisplayText(object sender, CustomDisplayTextEventArgs e)
        {
            e.DisplayText = $"{e.EditValue:n2} °";
            e.Handled = true;
        }

        private void ezspeedToleranceEditor_CustomDisplayText(object sender, CustomDisplayTextEventArgs e)
        {
            // The suffix follows the current session speed units; for any other unit DisplayText
            // is left unchanged, yet Handled is still set.
            switch (App.SessionSettings.SpeedUnits)
            {
                case UnitsOfMeasurement.Millimeters:
                    e.DisplayText = $"{e.EditValue:n2}  mm/s";
                    break;
                case UnitsOfMeasurement.Meters:
                    e.DisplayText = $"{e.EditValue:n2}  m/s";
                    break;
                case UnitsOfMeasurement.Feet:
                    e.DisplayText = $"{e.EditValue:n2}  ft/s";
                    break;
            }
            e.Handled = true;
        }

        // Handle Upper tolerance input
        private void HandleUpperToleranceInput(ref double newVal, ref double upperTolerance, ref double upperWarning,
            ref double lowerWarning, ref double lowerTolerance)
        {
            // A value above the current upper tolerance is taken as is and leaves the other limits
            // alone.
            if (newVal > upperTolerance)
            {
                upperTolerance = newVal;
            }
            else if (newVal < lowerTolerance)
            {
                // A value below the lower tolerance is rejected: newVal is reset to the current
                // upper tolerance, so the caller's editor shows that again.
                newVal = upperTolerance;
            }
            else
            {
                // Lowering the upper tolerance drags down any warning above the new value, so both
                // warnings stay at or below it. Example: with limits 10, 8, 4, 2 (upper tolerance,
                // upper warning, lower warning, lower tolerance), entering 6 gives 6, 6, 4, 2 and
                // entering 3 gives 3, 3, 3, 2.
                if (newVal < upperWarning) upperWarning = newVal;
                if (newVal < lowerWarning) lowerWarning = newVal;
                upperTolerance = newVal;
            }
        }

        // Handle upperwarning input
        private void HandleUpperWarningInput(ref double newVal, ref double upperTolerance, ref double upperWarning,
            ref double lowerWarning, ref double lowerTolerance)
        {
            // Values above the upper tolerance or below either lower limit are rejected, so an
            // accepted upper warning lies between the lower warning and the upper tolerance.
            // Example: with limits 10, 8, 4, 2, entering 12 or 3 keeps 8, while entering 9 stores
            // 9.
            if (newVal > upperTolerance || newVal < lowerWarning || newVal < lowerTolerance)
            {
                // On rejection newVal becomes the stored upper warning, which the caller writes
                // back to its editor.
                newVal = upperWarning;
            }
            else
            {
                upperWarning = newVal;
            }
        }

        // Handle lowerWarning input
        private void HandleLowerWarningInput(ref double newVal, ref double upperTolerance, ref double upperWarning,
            ref double lowerWarning, ref double lowerTolerance)
        {
            // Mirrors the upper warning check: an accepted lower warning lies between the lower
            // tolerance and the upper warning, and nothing else changes. Example: with limits 10,
            // 8, 4, 2, entering 9 or 1 keeps 4, while entering 3 stores 3.
            if (newVal > upperTolerance || newVal > upperWarning || newVal < lowerTolerance)
            {
                newVal = lowerWarning;
            }
            else
            {
                lowerWarning = newVal;
            }
        }

        // Handle lowerTolerance input
        private void HandleLowerToleranceInput(ref double newVal, ref double upperTolerance, ref double upperWarning,
            ref double lowerWarning, ref double lowerTolerance)
        {
            // A value below the current lower tolerance is taken as is and leaves the other limits
            // alone.
            if (newVal < lowerTolerance)
            {
                lowerTolerance = newVal;
            }
            else if (newVal > upperTolerance)
            {
                // A value above the upper tolerance is rejected by resetting newVal to the current
                // lower tolerance.
                newVal = lowerTolerance;
            }
            else
            {
                // Raising the lower tolerance pushes up any warning below the new value. Example:
                // with limits 10, 8, 4, 2, entering 5 gives 10, 8, 5, 5 and entering 9 gives 10,
                // 9, 9, 9.
                if (newVal > upperWarning) upperWarning = newVal;
                if (newVal > lowerWarning) lowerWarning = newVal;
                lowerTolerance = newVal;
            }
        }

        private void ezenergyToleranceEditor_CustomDisplayText(object sender, CustomDisplayTextEventArgs e)
        {
            // Energy tolerance values are shown with two decimals and a joule suffix, for example
            // 1.2 as 1.20 J.
            e.DisplayText = $"{e.EditValue:n2} J";
            e.Handled = true;
        }

        private void ezenergyMaxAngleEditor_CustomDisplayText(object sender, CustomDisplayTextEventArgs e)
        {
            e.DisplayText = $"{e.EditValue:n2} °";
            e.Handled = true;
        }

        /// <summary>
        /// Reads the pressure mode already held in session settings (this handler does not write
        /// it) and sends it to every pressure device. The await sits inside the loop, so devices
        /// are configured one after another, each behind the splash screen for at least one second.
        /// </summary>
        private async void ezpressureModeCombobox_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            var pressureSensors = mainViewModel.Connect.Devices.Where(m => m.Type == DeviceType.Pressure);
            foreach (var item in pressureSensors)
            {
                mainViewModel.Connect.Select(item).SetMode(App.SessionSettings.EZPressureMode);
                // Only fully initialized devices are reconfigured; the others just have the mode
                // set.
                if (item.Status == InitializationStatus.Complete)
                {
                    EnableSplashScreen(true);
                    mainViewModel.Connect.Select(item).ConfigureDevice();
                    await Task.Delay(1000);
                    EnableSplashScreen(false);
                }
            }
        }

        /// <summary>
        /// Maps a device mode to the kind of units that change with it. EnergyEight,
        /// EnergyForceSingle and AutoSpeedAndEnergySingle give Energy, and
        /// AutoSpeedAndEnergySingleAngle gives Angular. EnergyForceEight and every unlisted mode
        /// give Speed.
        /// </summary>
        public ChangeDeviceUnits GetUnitsToChange(DeviceMode m)
        {
            switch (m)
            {
                case DeviceMode.EnergyEight:
                case DeviceMode.EnergyForceSingle:
                    return ChangeDeviceUnits.Energy;
                case DeviceMode.AutoSpeedAndEnergySingle:
                    return ChangeDeviceUnits.Energy;
                case DeviceMode.AutoSpeedAndEnergySingleAngle:
                    return ChangeDeviceUnits.Angular;
                case DeviceMode.EnergyForceEight:
                    return ChangeDeviceUnits.Speed;
            }
            return ChangeDeviceUnits.Speed;
        }

        /// <summary>
        /// Only makes the speed axis visible; no settings or devices are changed here.
        /// </summary>
        private void ezenergyModeCombobox_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            // Update Charts
            speedAxis.Visibility = Visibility.Visible;

        }

        private async void ezspeedUnitsCombobox_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            // Combo index 0, 1 or 2 maps to mm/s, m/s or ft/s; any other index leaves the chart
            // title and the stored units as they were.
            switch (ezspeedUnitsCombobox.SelectedIndex)
            {
                case 0:
                    speedTitle.Content = "Speed (mm/s)";
                    App.SessionSettings.SpeedUnits = UnitsOfMeasurement.Millimeters;
                    break;
                case 1:
                    speedTitle.Content = "Speed (m/s)";
                    App.SessionSettings.SpeedUnits = UnitsOfMeasurement.Meters;
                    break;
                case 2:
                    speedTitle.Content = "Speed (ft/s)";
                    App.SessionSettings.SpeedUnits = UnitsOfMeasurement.Feet;
                    break;
            }

            var speedSensors = mainViewModel.Connect.Devices.Where(m => m.Type == DeviceType.Velocity);
            foreach (var item in speedSensors)
            {
                // Units and mode are set on every velocity device, but ConfigureDevice runs only
                // for initialized ones.
                mainViewModel.Connect.Select(item).SetUnitsOfMeasurement(App.SessionSettings.SpeedUnits);
                mainViewModel.Connect.Select(item).SetMode(App.SessionSettings.EZSpeedMode);
                if (item.Status == InitializationStatus.Complete)
                {
                    EnableSplashScreen(true);
                    mainViewModel.Connect.Select(item).ConfigureDevice();
                    await Task.Delay(1000);
                    EnableSplashScreen(false);
                    Console.WriteLine(item.Name);
                }
            }
            // Focus, chart, grids and tolerance values are refreshed only after every velocity
            // device has been handled, so with several initialized devices this waits at least one
            // second per device.
            SetFocusedElementCB();
            ezSpeedChart.UpdateData();
            measurementGrid.RefreshData();
            locationsGrid.RefreshData();
            SetToleranceValues();
        }
    


        private async void ezpressureUnitsCombobox_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            // Index 0 to 3 maps to mbar, Pascal, mmHg or mmH20 with a matching title; any other
            // index changes nothing.
            switch (ezpressureUnitsCombobox.SelectedIndex)
            {
                case 0:
                    pressureTitle.Content = "Pressure (mbar)";
                    App.SessionSettings.PressureUnits = UnitsOfMeasurement.Minibar;
                    break;
                case 1:
                    pressureTitle.Content = "Pressure (Pascal)";
                    App.SessionSettings.PressureUnits = UnitsOfMeasurement.Pascal;
                    break;
                case 2:
                    pressureTitle.Content = "Pressure (mmHg)";
                    App.SessionSettings.PressureUnits = UnitsOfMeasurement.MillimeterMercury;
                    break;
                case 3:
                    pressureTitle.Content = "Pressure (mmH20)";
                    App.SessionSettings.PressureUnits = UnitsOfMeasurement.MillimeterH20;
                    break;
            }
            // Rebuilds each series' crosshair label so the value carries the new unit
            // abbreviation; {S}, {V} and {A} are the series name, value and argument. Every series
            // in the diagram must be a LineSeries2D, or the cast throws.
            ezPressureChart.Diagram.Series.ForEach(s =>
            {
                ((LineSeries2D)s).CrosshairLabelPattern = "{S}: Pressure = {V:#.00} " +
                                                          Utility.GetUnitAbbrevation(App.SessionSettings
                                                              .PressureUnits) + " - Time: {A:#.00} ms";
            });
            // Unlike the speed handler, the grid and charts are refreshed before the devices are
            // reconfigured, so the new units appear without waiting for the device delays.
            measurementGrid.RefreshData();
            ezPressureChart.UpdateData();
            UpdateCharts();

            var pressureSensors = mainViewModel.Connect.Devices.Where(m => m.Type == DeviceType.Pressure);

            foreach (var item in pressureSensors)
            {
                mainViewModel.Connect.Select(item).SetUnitsOfMeasurement(App.SessionSettings.PressureUnits);
                mainViewModel.Connect.Select(item).SetMode(App.SessionSettings.EZPressureMode);
                if (item.Status == InitializationStatus.Complete)
                {
                    EnableSplashScreen(true);
                    mainViewModel.Connect.Select(item).ConfigureDevice();
                    await Task.Delay(1000);
                    EnableSplashScreen(false);
                }
            }
            SetFocusedElementCB();
            // The pressure limit lines are updated last, after every pressure device has been
            // handled.
            UpdatePressureLineValues();
        }

        private async void ezenergyModeCombobox_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            var box = (ComboBoxEdit)sender;
            // Each index sets both the energy units and the device mode. Indexes 1 and 2 take the
            // current force and speed units, index 3 uses degrees, and indexes 0 and 4 use
            // JouleEight. Any other index keeps the previous mode and units.
            switch (ezenergyModeCombobox.SelectedIndex)
            {
                case 0:
                    App.SessionSettings.EnergyUnits = UnitsOfMeasurement.JouleEight;
                    App.SessionSettings.EZEnergyMode = DeviceMode.EnergyEight;
                    break;
                case 1:
                    App.SessionSettings.EnergyUnits = App.SessionSettings.EnergyForceUnits;
                    App.SessionSettings.EZEnergyMode = DeviceMode.EnergyForceSingle;
                    break;
                case 2:
                    App.SessionSettings.EnergyUnits = App.SessionSettings.EnergySpeedUnits;
                    App.SessionSettings.EZEnergyMode = DeviceMode.EnergyForceEight;
                    break;
                case 3:
                    App.SessionSettings.EnergyUnits = UnitsOfMeasurement.Degrees;
                    App.SessionSettings.EZEnergyMode = DeviceMode.EnergyAngular;
                    break;
                case 4:
                    App.SessionSettings.EnergyUnits = UnitsOfMeasurement.JouleEight;
                    App.SessionSettings.EZEnergyMode = DeviceMode.SystemEnergyAngle;
                    break;
            }

            // Tolerance values are set for the new mode before any device is touched.
            SetToleranceValues();

            var energySensors = mainViewModel.Connect.Devices.Where(m => m.Type == DeviceType.Energy);

            foreach (var item in energySensors)
            {
                mainViewModel.Connect.Select(item).SetUnitsOfMeasurement(App.SessionSettings.EnergyUnits);
                mainViewModel.Connect.Select(item).SetMode(App.SessionSettings.EZEnergyMode);

                if (item.Status == InitializationStatus.Complete)
                {
                    EnableSplashScreen(true);
                    // In SystemEnergyAngle mode the multimode angle, the speed and force units and
                    // the tolerances are sent before ConfigureDevice; other modes go straight to
                    // ConfigureDevice.
                    if (App.SessionSettings.EZEnergyMode == DeviceMode.SystemEnergyAngle)
                    {
                        mainViewModel.Connect.Select(item).SetAngleforSpeed(App.SessionSettings.EzEnergyMmAngleBase);
                        mainViewModel.Connect.Select(item)
                            .SendMultiUnits(App.SessionSettings.EnergySpeedUnits, App.SessionSettings.EnergyForceUnits);
                        mainViewModel.Connect.Select(item).SendTolerances();
                    }
                    mainViewModel.Connect.Select(item).ConfigureDevice();
                    await Task.Delay(1000);
                    EnableSplashScreen(false);
                }
            }
            SetFocusedElementCB();
        }


        private async void ezenergyForceUnitsCombobox_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            // Index 0 to 2 maps to newtons, pounds or kilograms.
            switch (ezenergyForceUnitsCombobox.SelectedIndex)
            {
                case 0:
                    forceTitle.Content = "Force(Newtons)";
                    App.SessionSettings.EnergyForceUnits = UnitsOfMeasurement.Newton;
                    break;
                case 1:
                    forceTitle.Content = "Force(lbs)";
                    App.SessionSettings.EnergyForceUnits = UnitsOfMeasurement.Pound;
                    break;
                case 2:
                    forceTitle.Content = "Force(kgs)";
                    App.SessionSettings.EnergyForceUnits = UnitsOfMeasurement.KiloGram;
                    break;
            }
            UpdateCharts();
            ezenergyEnergyChart.UpdateData();
            ezenergyEnergyForceChart.UpdateData();
            measurementGrid.RefreshData();

            // In EnergyForceSingle mode the energy units follow the force units, matching what the
            // energy mode combo sets for that mode.
            if (App.SessionSettings.EZEnergyMode == DeviceMode.EnergyForceSingle)
            {
                App.SessionSettings.EnergyUnits = App.SessionSettings.EnergyForceUnits;
            }

            var energySensors = mainViewModel.Connect.Devices.Where(m => m.Type == DeviceType.Energy);
            foreach (var item in energySensors)
            {
                // Every energy device gets the force units, whatever the current energy mode.
                mainViewModel.Connect.Select(item).SetUnitsOfMeasurement(App.SessionSettings.EnergyForceUnits);
                if (item.Status == InitializationStatus.Complete)
                {
                    EnableSplashScreen(true);
                    mainViewModel.Connect.Select(item).ConfigureDevice();
                    await Task.Delay(1000);
                    EnableSplashScreen(false);
                }
            }
            SetFocusedElementCB();
        }

        private async void ezenergySpeedUnitsCombobox_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            // Index 3 adds degrees per second to the three linear speed units.
            switch (ezenergySpeedUnitsCombobox.SelectedIndex)
            {
                case 0:
                    energySpeedTitle.Content = "Speed(mm/s)";
                    App.SessionSettings.EnergySpeedUnits = UnitsOfMeasurement.Millimeters;
                    break;
                case 1:
                    energySpeedTitle.Content = "Speed(m/s)";
                    App.SessionSettings.EnergySpeedUnits = UnitsOfMeasurement.Meters;
                    break;
                case 2:
                    energySpeedTitle.Content = "Speed(ft/s)";
                    App.SessionSettings.EnergySpeedUnits = UnitsOfMeasurement.Feet;
                    break;
                case 3:
                    energySpeedTitle.Content = "Speed(deg/s)";
                    App.SessionSettings.EnergySpeedUnits = UnitsOfMeasurement.DegreesPerSecond;
                    break;
            }
            UpdateCharts();
            ezenergyEnergyChart.UpdateData();
            ezenergyEnergyForceChart.UpdateData();
            measurementGrid.RefreshData();

            // In EnergyForceEight mode the energy units follow the energy speed units, as the
            // energy mode combo sets for index 2.
            if (App.SessionSettings.EZEnergyMode == DeviceMode.EnergyForceEight)
            {
                App.SessionSettings.EnergyUnits = App.SessionSettings.EnergySpeedUnits;
            }

            var energySensors = mainViewModel.Connect.Devices.Where(m => m.Type == DeviceType.Energy);
            foreach (var item in energySensors)
            {
                // Every energy device gets the speed units, whatever the current energy mode.
                mainViewModel.Connect.Select(item).SetUnitsOfMeasurement(App.SessionSettings.EnergySpeedUnits);
                if (item.Status == InitializationStatus.Complete)
                {
                    EnableSplashScreen(true);
                    mainViewModel.Connect.Select(item).ConfigureDevice();
                    await Task.Delay(1000);
                    EnableSplashScreen(false);
                }
            }
            SetFocusedElementCB();
        }

        /// <summary>
        /// Runs on every change to the live speed graph data, so the chart and its limit lines are
        /// redrawn as points arrive.
        /// </summary>
        private void CurrentEZSpeedGraphData_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            ezSpeedChart.UpdateData();
            UpdateSpeedChartLines();
        }

        /// <summary>
        /// Does the same for the live energy data and its chart lines.
        /// </summary>
        private void CurrentEnergyGraphData_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            ezenergyEnergyChart.UpdateData();
            UpdateEnergyChartLines();
        }

        private async void measurementTableView_CellValueChanging(object sender, DevExpress.Xpf.Grid.CellValueChangedEventArgs e)
        {
            // Only the ShowCurve checkbox column is acted on; edits to other columns pass through
            // untouched.
            if (e.Column.FieldName == "ShowCurve")
            {
                // The measurement comes from the first selected row, mapped to its index in
                // FilteredMeasurements. At least one row must be selected, or the [0] index
                // throws.
                var index = measurementGrid.GetListIndexByRowHandle(measurementGrid.GetSelectedRowHandles()[0]);
                var cm = mainViewModel.CompleteMeasurementsViewModel.FilteredMeasurements[index];

                SetPressureSeriesNames(cm);

                // The grid is disabled behind a loading panel while curves load, so no other row
                // can be toggled in the meantime.
                measurementGrid.ShowLoadingPanel = true;
                measurementGrid.IsEnabled = false;

                // Clearing ShowCurve on every other filtered measurement keeps at most one curve
                // shown.
                mainViewModel.CompleteMeasurementsViewModel.FilteredMeasurements
                    .Where(m => m.Id != cm.Id).ForEach(m => m.ShowCurve = false);

                // Curves are drawn only when the box is checked and the measurement has curve
                // data; otherwise GraphCurvesAsync gets Guid.Empty instead of an id.
                if ((bool)e.Value && cm.HasCurveData)
                {
                    // The continuation is not tied to the UI thread, so UpdateCharts is sent back
                    // through the dispatcher. A failed load is logged before the redraw.
                    await mainViewModel.CompleteMeasurementsViewModel.GraphCurvesAsync(cm.Id).ContinueWith(t =>
                    {
                        if (t.IsFaulted) Logger.Log("curve loading error", LogType.Error, t.Exception);
                        Application.Current.Dispatcher.Invoke(UpdateCharts);
                    });
                }
                else
                {
                    await mainViewModel.CompleteMeasurementsViewModel.GraphCurvesAsync(Guid.Empty).ContinueWith(t =>
                    {
                        if (t.IsFaulted) Logger.Log("curve loading error", LogType.Error, t.Exception);
                        Application.Current.Dispatcher.Invoke(UpdateCharts);
                    });
                }

                measurementGrid.IsEnabled = true;
                measurementGrid.ShowLoadingPanel = false;
                // PostEditor commits the checkbox edit to the row once the grid is enabled again.
                measurementTableView.PostEditor();
            }

        }
    }
}
