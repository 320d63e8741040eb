/*
 * Formats the main window's measurement grid and handles its door list. The grid's display-text
 * hook adds unit suffixes to numeric cells, chosen by the column's field name. For energy-device
 * columns it first looks up the matching raw reading. When the filtered measurement collection
 * changes, columns are repopulated, the new row is selected and the chart tab is switched by
 * device type. While auto-update is on, columns are shown only when some row holds a value, and
 * the startup flag stops this on the first add. The view buttons and the delete command rebuild
 * the filtered list, graphs and grids, disabling controls or showing progress while they work.
 */
#region Using Directives

using DevExpress.Xpf.Grid;
using CalvoMex.EZAnything.Data;
using CalvoMex.EZAnything.Data.Models;
using MoreLinq;
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Audit.Data.ViewModels;
using System.Timers;
using System.Windows.Input;

#endregion

namespace Audit
{
    /// <summary>
    ///     Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// Matches substrings of the column's field name; several branches can match one column,
        /// and the last one to set DisplayText wins. Null values keep the grid's default text.
        /// Numbers use the n2 format, so under an English culture 1234.5 shows as "1,234.50"
        /// followed by the unit abbreviation.
        /// </summary>
        private void measurementGrid_CustomColumnDisplayText(object sender, CustomColumnDisplayTextEventArgs e)
        {
            // Any exception in a branch, such as e.Value failing to unbox to double, is caught
            // here. The cell keeps whatever text was set before the exception.
            try
            {
                if (e.Column.FieldName.Contains("EZ Speed"))
                {
                    if (e.Value != null)
                        e.DisplayText = string.Format("{0:n2} {1}", e.Value, Utility.GetUnitAbbrevation(App.SessionSettings.SpeedUnits));

                }
                // Peak and vacuum pressure columns use the session pressure unit, while pressure
                // time columns get a fixed millisecond suffix.
                if (e.Column.FieldName.Contains("EZ Pressure") && e.Column.FieldName.Contains("Peak"))
                {
                    if (e.Value != null)
                        e.DisplayText = string.Format("{0:n2} {1}", e.Value, Utility.GetUnitAbbrevation(App.SessionSettings.PressureUnits));

                }
                if (e.Column.FieldName.Contains("EZ Pressure") && e.Column.FieldName.Contains("Vacuum"))
                {
                    if (e.Value != null)
                        e.DisplayText = string.Format("{0:n2} {1}", e.Value, Utility.GetUnitAbbrevation(App.SessionSettings.PressureUnits));

                }
                if (e.Column.FieldName.Contains("EZ Pressure") && e.Column.FieldName.Contains("Time"))
                {
                    if (e.Value != null)
                        e.DisplayText = string.Format("{0:n2} {1}", e.Value, " ms");

                }
                // For energy-device columns the unit is added only when the row's measurement set
                // holds a reading from the same device, of the expected type and with the same
                // value. The device is matched by building "EZ " + the type text minus its first
                // two characters + " " + the serial, then comparing that with the first fourteen
                // characters of the field name.
                if (e.Column.FieldName.Contains("EZ Energy") && e.Column.FieldName.Contains("EnergyMeas"))
                {
                    if (e.Value != null)
                    {
                        // ElementAtOrDefault with the grid's list-source index gives null past the
                        // end of the filtered list. The ?. then leaves reading null, so no unit is
                        // added.
                        var measurement = mainViewModel.CompleteMeasurementsViewModel.FilteredMeasurements.ElementAtOrDefault(e.ListSourceIndex);
                        var reading = measurement?.Measurements.FirstOrDefault(m => "EZ " + m.EZDevice_Type.ToString().Substring(2) + " " + m.EZDevice_Serial.ToString() == e.Column.FieldName.Substring(0, 14) && m.Type == MeasurementType.ActualEnergy && m.RawValue == (double)e.Value);
                        if (reading != null)
                            e.DisplayText = string.Format("{0:n2} {1}", e.Value, "J");
                    }

                }
                if (e.Column.FieldName.Contains("EZ Energy") && e.Column.FieldName.Contains("Force"))
                {
                    if (e.Value != null)
                    {
                        var measurement = mainViewModel.CompleteMeasurementsViewModel.FilteredMeasurements.ElementAtOrDefault(e.ListSourceIndex);
                        // The raw value is converted to the session's energy force unit before the
                        // exact equality test with the cell value. The suffix therefore appears
                        // only when the cell holds that converted number; speed below is converted
                        // the same way, energy is compared raw.
                        var reading = measurement?.Measurements.FirstOrDefault(m => "EZ " + m.EZDevice_Type.ToString().Substring(2) + " " + m.EZDevice_Serial.ToString() == e.Column.FieldName.Substring(0, 14) && m.Type == MeasurementType.ActualForce && Converter.ConvertForceUnits(m.RawValue, App.SessionSettings.EnergyForceUnits) == (double)e.Value);
                        if (reading != null)
                            e.DisplayText = string.Format("{0:n2} {1}", e.Value, Utility.GetUnitAbbrevation(App.SessionSettings.EnergyForceUnits));
                    }

                }
                if (e.Column.FieldName.Contains("EZ Energy") && e.Column.FieldName.Contains("Speed"))
                {
                    if (e.Value != null)
                    {
                        var measurement = mainViewModel.CompleteMeasurementsViewModel.FilteredMeasurements.ElementAtOrDefault(e.ListSourceIndex);
                        var reading = measurement?.Measurements.FirstOrDefault(m => "EZ " + m.EZDevice_Type.ToString().Substring(2) + " " + m.EZDevice_Serial.ToString() == e.Column.FieldName.Substring(0, 14) && m.Type == MeasurementType.ActualVelocity && Converter.ConvertSpeedUnits(m.RawValue, App.SessionSettings.EnergySpeedUnits) == (double)e.Value);
                        if (reading != null)
                            e.DisplayText = string.Format("{0:n2} {1}", e.Value, Utility.GetUnitAbbrevation(App.SessionSettings.EnergySpeedUnits));
                    }

                }
                if (e.Column.FieldName.Contains("EZ Energy") && e.Column.FieldName.Contains("Angle"))
                {
                    if (e.Value != null)
                    {
                        var measurement = mainViewModel.CompleteMeasurementsViewModel.FilteredMeasurements.ElementAtOrDefault(e.ListSourceIndex);
                        var reading = measurement?.Measurements.FirstOrDefault(m => "EZ " + m.EZDevice_Type.ToString().Substring(2) + " " + m.EZDevice_Serial.ToString() == e.Column.FieldName.Substring(0, 14) && m.Type == MeasurementType.Angle && m.RawValue == (double)e.Value);
                        if (reading != null)
                            e.DisplayText = string.Format("{0:n2} {1}", e.Value, "deg");
                    }

                }
                // Kinetic columns share the speed unit used by EZ Speed columns.
                if (e.Column.FieldName.Contains("EZ Kinetic"))
                {
                    if (e.Value != null)
                        e.DisplayText = String.Format("{0:n2} {1}", e.Value, Utility.GetUnitAbbrevation(App.SessionSettings.SpeedUnits));
                }
                // Timestamp, vehicle and location cells show the value's own ToString.
                if (e.Column.FieldName == "TimeStamp")
                {
                    if (e.Value != null)
                        e.DisplayText = e.Value.ToString();
                }
                if (e.Column.FieldName == "Vehicle")
                {
                    if (e.Value != null)
                        e.DisplayText = e.Value.ToString();
                }
                if (e.Column.FieldName == "Location")
                {
                    if (e.Value != null)
                        e.DisplayText = e.Value.ToString();
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Toggles auto-update. Turning it on also clears grouping and makes every column visible,
        /// so the column pass in FilteredMeasurements_CollectionChanged starts from the full set.
        /// Turning it off leaves columns as they are.
        /// </summary>
        private void autoUpdateButton_Click(object sender, RoutedEventArgs e)
        {
            if (autoupdate)
            {
                autoUpdateButton.IsChecked = false;
                autoupdate = false;
            }
            else
            {
                measurementGrid.ClearGrouping();
                measurementGrid.Columns.ForEach(c =>
                {
                    c.Visible = true;
                });
                autoupdate = true;
                autoUpdateButton.IsChecked = true;
            }
        }

        /// <summary>
        /// Runs on every change to the filtered measurements. Columns are populated and the grid is
        /// refreshed first, synchronously at Send priority, so the row handles and cell values read
        /// below reflect the new items.
        /// </summary>
        private void FilteredMeasurements_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        { 
                PopulateMeasurementColumns();
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => { measurementGrid.RefreshData(); }), DispatcherPriority.Send);
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                // Only the first new item is used: it becomes the selection and decides the chart
                // tab.
                if (e.NewItems.Count > 0)
                {
                    measurementGrid.SelectedItem = e.NewItems[0];
                    Console.WriteLine();
                    var newMeasurement = e.NewItems[0] as CompleteMeasurement;
                    // A measurement set with no readings leaves the tab and columns unchanged. It
                    // also leaves startup set.
                    if(newMeasurement.Measurements.Count == 0) return;
                    DeviceType type;
                    // When the reading's Device reference is not loaded, dereferencing it throws.
                    // The type is then rebuilt from the stored serial and device type through an
                    // EZDevice.
                    try
                    {
                         type = newMeasurement.Measurements.FirstOrDefault().Device.Type;
                    }
                    catch(NullReferenceException)
                    {
                        type = new EZDevice(newMeasurement.Measurements.FirstOrDefault().EZDevice_Serial, newMeasurement.Measurements.FirstOrDefault().EZDevice_Type).Type;
                    }
                    // Speed devices select tab 0 and kinetic devices tab 1. Energy devices switch
                    // to tab 2 only in Cycle mode and otherwise keep the current tab.
                    switch (type)
                        {
                            case DeviceType.EZSpeed:
                                graphTabControl.SelectedIndex = 0;
                                break;
                            case DeviceType.EZEnergy:
                                if (App.SessionSettings.EZEnergyMode == DeviceMode.Cycle)
                                {
                                    graphTabControl.SelectedIndex = 2;
                                }
                                break;
                            case DeviceType.Kinetics:
                                graphTabControl.SelectedIndex = 1;
                                break;
                        }
                    // Focus follows the selected row, so the grid moves to the new measurement.
                    if (measurementGrid.GetSelectedRowHandles().Length != 0)
                        measurementTableView.MoveFocusedRow(measurementGrid.GetSelectedRowHandles()[0]);
                    // For a selected row past handle 0, columns are only ever turned on. A column
                    // becomes or stays visible when it is already visible or the new row has a
                    // value in it, except the fixed door and status columns. Nothing changes while
                    // auto-update is off or during startup.
                    if (measurementGrid.GetSelectedRowHandles().Length != 0 && measurementGrid.GetSelectedRowHandles()[0] > 0)
                    {
                        foreach (GridColumn c in measurementGrid.Columns)
                        {
                            if (c.Header != null)
                            {
                                if (autoupdate)
                                {
                                    // The .Result waits on the async cell read, so each column is
                                    // decided before the next one is checked.
                                    if (c.Visible || measurementGrid.GetRowValueAsync(measurementGrid.GetSelectedRowHandles()[0], c.FieldName).Result != null)
                                    {
                                        if (c.Header.ToString() != "Vehicle" && c.Header.ToString() != "Vin" && 
                                            c.Header.ToString() != "Description" && c.Header.ToString() != "Location" &&
                                            c.Header.ToString() != "TimeStamp" && c.Header.ToString() != "IsClosed" && 
                                            c.Header.ToString() != "View Data" && c.Header.ToString() != "Data Downloaded" &&
                                            !startup)
                                            c.Visible = true;

                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // When the selected handle is 0, or the grid selected no row, visibility
                        // is recomputed from scratch.
                        // Each data column is hidden, then rows are scanned from handle 0 until
                        // GetRow returns null, and the column is shown at the next visible
                        // position on its first non-null value. Visible fixed columns take their
                        // own slot in the same sequence. For example, a visible Vehicle column, an
                        // empty speed column and an energy column with data in row 2 end up at
                        // positions 0, hidden and 1.
                        int rowHandle = 0;
                        int visibleIndex = 0;
                        for(int index = 0; index < measurementGrid.Columns.Count(); index ++)
                        {
                            GridColumn column = measurementGrid.Columns[index];
                            if (column.Header != null && autoupdate &&
                                column.Header.ToString() != "Vehicle" && column.Header.ToString() != "Vin" && 
                                column.Header.ToString() != "Description" && 
                                column.Header.ToString() != "Location" &&
                                column.Header.ToString() != "TimeStamp" &&
                                column.Header.ToString() != "IsClosed" && !startup)
                            {
                                column.Visible = false;
                                while (measurementGrid.GetRow(rowHandle) != null)
                                {
                                    if (measurementGrid.GetRowValueAsync(rowHandle, column.FieldName).Result != null)
                                    {
                                        column.Visible = true;
                                        column.VisibleIndex = visibleIndex;
                                        visibleIndex++;
                                        break;
                                    }
                                    rowHandle++;
                                }
                            }
                            else if (autoupdate && column.Visible)
                            {
                                column.VisibleIndex = visibleIndex;
                                visibleIndex++;
                            }
                            // The row scan restarts at handle 0 for each column.
                            rowHandle = 0;
                        }
                    }
                    // startup is cleared only after the first added measurement set that has
                    // readings, so that first add never alters column visibility.
                    if (startup)
                    {
                        startup = false;
                    }
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                // After a removal the same from-scratch pass runs. Columns whose only values were
                // in the removed rows become hidden, and the remaining visible columns are
                // renumbered without gaps.
                int rowHandle = 0;
                int visibleIndex = 0;
                for (int index = 0; index < measurementGrid.Columns.Count(); index++)
                {
                    GridColumn column = measurementGrid.Columns[index];
                    if (column.Header != null && autoupdate &&
                        column.Header.ToString() != "Vehicle" && column.Header.ToString() != "Vin" &&
                        column.Header.ToString() != "Description" &&
                        column.Header.ToString() != "Location" &&
                        column.Header.ToString() != "TimeStamp" &&
                        column.Header.ToString() != "IsClosed" && !startup)
                    {
                        column.Visible = false;
                        while (measurementGrid.GetRow(rowHandle) != null)
                        {
                            if (measurementGrid.GetRowValueAsync(rowHandle, column.FieldName).Result != null)
                            {
                                column.Visible = true;
                                column.VisibleIndex = visibleIndex;
                                visibleIndex++;
                                break;
                            }
                            rowHandle++;
                        }
                    }
                    else if (autoupdate && column.Visible)
                    {
                        column.VisibleIndex = visibleIndex;
                        visibleIndex++;
                    }
                    rowHandle = 0;
                }
            }
        }

        /// <summary>
        /// Deletes the door selected in the locations grid after a Yes/No prompt, or shows an OK
        /// alert while any connected device has an active session. The session check runs when the
        /// command fires, not when Yes is clicked.
        /// </summary>
        private async void ExecutedDeleteLocationCommand(object sender, ExecutedRoutedEventArgs e)
        {
            if (!mainViewModel.Connect.Devices.Any(m => m.SessionActive))
            {
                AlertQueue.Enqueue(new AlertInfo()
                {
                    Title = "Attention",
                    Caption = @"Are you sure you want to delete this Door?",
                    ButtonOptions = MessageBoxButton.YesNo,
                    CallBack = async result =>
                    {
                        if (result == MessageBoxResult.Yes)
                        {
                            int selectedRow = 0;
                            // The progress overlay is shown and the window disabled for the whole
                            // delete. Both are undone only after the awaited delete and all
                            // refreshes complete.
                            progressControl.Visibility = Visibility.Visible;
                            progressTextblock.Text = "Deleting... Please Wait";
                            IsEnabled = false;
                            try
                            {
                                // The selected row handle is converted to a list index, because
                                // Locations.Local below is indexed by list position rather than by
                                // grid handle.
                                selectedRow = locationsGrid.GetListIndexByRowHandle(locationsGrid.GetSelectedRowHandles()[0]);
                            }
                            catch
                            {
                                // No door row is selected: nothing is deleted and the window is
                                // given back.
                                progressControl.Visibility = Visibility.Hidden;
                                IsEnabled = true;
                                return;
                            }
                            var locToBeDeleted = mainViewModel.DataContext.Locations.Local[selectedRow];
                            // The door is taken out of view and, if active, deselected before
                            // deletion, so the location view model no longer points at it.
                            if (locToBeDeleted.IsViewed)
                                locToBeDeleted.IsViewed = false;
                            if (locToBeDeleted.IsActive)
                            {
                                locToBeDeleted.IsActive = false;
                                mainViewModel.LocationViewModel.SelectedLocation = null;
                            }
                            await mainViewModel.DeleteLocation(selectedRow);
                            // Window title, chart lines and both grids are refreshed after the
                            // delete, so the removed door's data is redrawn away.
                            UpdateWindowTitle();
                            UpdateSpeedChartLines();
                            UpdateEnergyChartLines();
                            locationsGrid.RefreshData();
                            measurementGrid.RefreshData();
                            progressControl.Visibility = Visibility.Hidden;
                            IsEnabled = true;
                            canDelete = true;
                        }
                    }
                });
            }
            else
            {
                AlertQueue.Enqueue(new AlertInfo()
                {
                    Title = "Cannot delete a Door while in an active session.",
                    Caption = "Attention",
                    ButtonOptions = MessageBoxButton.OK,
                });
            }
        }

        /// <summary>
        /// Deletes the measurement selected in the measurement grid through the view model, then
        /// redraws the chart lines and the grid. The can-execute check keeps it from running while
        /// a measurement is in progress.
        /// </summary>
        private async void ExecutedDeleteMeasurementCommand(object sender, ExecutedRoutedEventArgs e)
        {
            var selectedRow = measurementGrid.GetListIndexByRowHandle(measurementGrid.GetSelectedRowHandles()[0]);
            await mainViewModel.DeleteMeasurement(selectedRow);
            UpdateSpeedChartLines();
            UpdateEnergyChartLines();
            measurementGrid.RefreshData();
        }

        /// <summary>
        /// Clears the measurement view and marks no door as viewed. The view buttons are disabled
        /// and the loading panel shown around the work.
        /// </summary>
        private async void viewNoneButton_Click(object sender, RoutedEventArgs e)
        {
            viewAllButton.IsEnabled = false;
            viewNoneButton.IsEnabled = false;
            locationsGrid.ShowLoadingPanel = true;
            ViewNoLocations();
            viewAllButton.IsEnabled = true;
            viewNoneButton.IsEnabled = true;
            locationsGrid.ShowLoadingPanel = false;
            viewMode = "none";
        }

        /// <summary>
        /// Shows only the selected door: the view is cleared, that door is marked viewed and its
        /// measurements are loaded by the awaited filter. With no door selected nothing is cleared
        /// and the buttons are simply restored.
        /// </summary>
        private async void viewActiveButton_Click(object sender, RoutedEventArgs e)
        {
            viewAllButton.IsEnabled = false;
            viewNoneButton.IsEnabled = false;
            locationsGrid.ShowLoadingPanel = true;
            if (mainViewModel.LocationViewModel.SelectedLocation != null)
            {
                ViewNoLocations();
                mainViewModel.LocationViewModel.SelectedLocation.IsViewed = true;
                await mainViewModel.CompleteMeasurementsViewModel.FilterMeasurementsByLocation(mainViewModel.LocationViewModel.SelectedLocation);
            }
            viewAllButton.IsEnabled = true;
            viewNoneButton.IsEnabled = true;
            locationsGrid.ShowLoadingPanel = false;
            viewMode = "active";
        }

        /// <summary>
        /// Empties the filtered list and both graph data sets, then tells the location view model
        /// no door is viewed and refreshes the locations grid.
        /// </summary>
        private void ViewNoLocations()
        {
            mainViewModel.CompleteMeasurementsViewModel.FilteredMeasurements.Clear();
            mainViewModel.CompleteMeasurementsViewModel.CurrentEZSpeedGraphData.Clear();
            mainViewModel.CompleteMeasurementsViewModel.CurrentEnergyGraphData.Clear();
            mainViewModel.LocationViewModel.ViewNoLocations(true);
            locationsGrid.RefreshData();
        }

        /// <summary>
        /// Shows every door's measurements by rebuilding the filtered list and graph data in one
        /// dispatcher call at Send priority. Awaiting that operation keeps the buttons disabled
        /// until the rebuild has run.
        /// </summary>
        private async void viewAllButton_Click(object sender, RoutedEventArgs e)
        {

            viewAllButton.IsEnabled = false;
            viewNoneButton.IsEnabled = false;
            locationsGrid.ShowLoadingPanel = true;
            await Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Change handlers are detached during the bulk clear and refill, so the per-change
                // column pass, row selection and chart handlers do not run for each added
                // measurement. They are reattached afterwards, and the charts and grids are
                // updated once.
                mainViewModel.CompleteMeasurementsViewModel.CurrentEZSpeedGraphData.CollectionChanged -= CurrentEZSpeedGraphData_CollectionChanged;
                mainViewModel.CompleteMeasurementsViewModel.CurrentEnergyGraphData.CollectionChanged -= CurrentEnergyGraphData_CollectionChanged;
                mainViewModel.CompleteMeasurementsViewModel.FilteredMeasurements.CollectionChanged -= FilteredMeasurements_CollectionChanged;
                mainViewModel.CompleteMeasurementsViewModel.FilteredMeasurements.Clear();
                mainViewModel.CompleteMeasurementsViewModel.CurrentEZSpeedGraphData.Clear();
                mainViewModel.CompleteMeasurementsViewModel.CurrentEnergyGraphData.Clear();
                mainViewModel.CompleteMeasurementsViewModel.FilteredMeasurements.AddRange(mainViewModel.CompleteMeasurementsViewModel.CompleteMeasurements);
                // Graph data is built from every reading of every complete measurement, flattened
                // into one list.
                mainViewModel.CompleteMeasurementsViewModel.AddMeasurementsToGraphs(mainViewModel.CompleteMeasurementsViewModel.CompleteMeasurements.SelectMany(m => m.Measurements).ToList());
                mainViewModel.LocationViewModel.ViewAllLocations();
                mainViewModel.CompleteMeasurementsViewModel.CurrentEZSpeedGraphData.CollectionChanged += CurrentEZSpeedGraphData_CollectionChanged;
                mainViewModel.CompleteMeasurementsViewModel.CurrentEnergyGraphData.CollectionChanged += CurrentEnergyGraphData_CollectionChanged;
                mainViewModel.CompleteMeasurementsViewModel.FilteredMeasurements.CollectionChanged += FilteredMeasurements_CollectionChanged;
               
                ezSpeedChart.UpdateData();
                ezenergyEnergyChart.UpdateData();
                UpdateSpeedChartLines();
                UpdateEnergyChartLines();
                locationsGrid.RefreshData();
                measurementGrid.RefreshData();
            }), DispatcherPriority.Send);

                // Buttons and the loading panel are restored only after the awaited rebuild
                // returns.
                viewAllButton.IsEnabled = true;
                viewNoneButton.IsEnabled = true;
                locationsGrid.ShowLoadingPanel = false;
                viewMode = "all";

            
        }

    }
}
