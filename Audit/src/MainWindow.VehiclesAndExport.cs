/*
 * Handles the main audit window's ribbon and grid events: creating vehicles, switching the active
 * door location, formatting and exporting grid data, and enabling graph export. Location state
 * lives in mainViewModel.LocationViewModel.Locations, and the first entry with IsActive set counts
 * as the active door. The header labels, the window title and each enabled gauge's Location all
 * follow that entry. Door changes reach gauges through mainViewModel.Connect.Select(device), and
 * every shown path calls DisplayDoors before ActivateDoor with fixed waits between them. The
 * DualDoor feature in listLicTypes chooses between the single-door path and the dialog-driven
 * path.
 */
using System;
using System.Data.Entity;
using System.Linq;
using System.Windows;
using System.Windows.Media.Animation;
using DevExpress.Xpf.Charts;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Ribbon;
using CalvoMex.DRM;
using CalvoMex.EZAnything;
using CalvoMex.EZAnything.Data;
using CalvoMex.EZAnything.Data.Models;
using Microsoft.Win32;
using System.Threading.Tasks;
using DevExpress.Xpf.Bars;
using Audit.Data.ViewModels;
using System.Data.SqlClient;
using DevExpress.XtraPrinting;

namespace Audit {
    public partial class MainWindow : DXRibbonWindow {

        #region event handlers

        /// <summary>
        /// Creates a vehicle and its door location, then makes it active. Without DualDoor it
        /// creates a placeholder named "NewVehicle" with empty text fields. With DualDoor it takes
        /// the details from a dialog and moves every enabled gauge to the new door.
        /// </summary>
        private async void createVehicleButton_ItemClick(object sender, ItemClickEventArgs e)
        {
            // Disables the button for the whole async run so a second click cannot start another
            // creation while the gauge delays are still awaited.
            createVehicleButton.IsEnabled = false;

                // Without the DualDoor feature, the vehicle is created directly with no dialog and
                // no gauge movement.
                if (!listLicTypes.Contains(AuditFeature.DualDoor))
                {
                    // Hides all locations in the grid before the placeholder vehicle is added.
                    ViewNoLocations();
                    // Passes the fixed name "NewVehicle" and empty VIN, name and description
                    // strings, plus the final argument true.
                    await mainViewModel.LocationViewModel.CreateVehicle("NewVehicle", "", "", "", true);
                    // The confirmation box appears after CreateVehicle completes, so the header
                    // labels below update only once the operator dismisses it.
                    DXMessageBox.Show("Door created");
                    ActiveDoorLocation.Text = "Door Active";
                    ActiveDoorImage.Source = FindRightImage(ActiveDoorLocation.Text);
                }
                else
                {

                    // ShowDialog blocks until the window closes, and its fields are read
                    // afterwards.
                    var newVehicle = new NewVehicleWindow();
                    newVehicle.ShowDialog();

                    // A null SelectedItemValue means the dialog closed without a location, so
                    // nothing is created and control goes straight to re-enabling the button.
                    if (newVehicle.NewVehicleLocation.SelectedItemValue != null)
                    {
                        // Clears IsActive on every location first, so the one created next is the
                        // only active entry that the FirstOrDefault lookups below can find.
                        if (mainViewModel.LocationViewModel.Locations.Any(m => m.IsActive))
                        {
                            foreach (var loc in mainViewModel.LocationViewModel.Locations.Where(m => m.IsActive == true))

                            {
                                loc.IsActive = false;
                            }
                        }

                        // Creates the vehicle from the dialog's location, VIN, name and
                        // description boxes, passing true as the last argument.
                        await mainViewModel.LocationViewModel.CreateVehicle(newVehicle.NewVehicleLocation.SelectedItemValue.ToString(), newVehicle.VinBox.Text.ToString(), newVehicle.NameBox.Text.ToString(), newVehicle.DescriptionBox.Text.ToString(), true);


                        // Reads the vehicle name and door name back from the first active
                        // location, not from the dialog, so the labels show what the view model
                        // actually holds.
                        ActiveDoorVehicle.Text = (mainViewModel.LocationViewModel.Locations.Where(m => m.IsActive == true)).FirstOrDefault().Vehicle.Name.ToString();
                        ActiveDoorLocation.Text = (mainViewModel.LocationViewModel.Locations.Where(m => m.IsActive == true)).FirstOrDefault().Name.ToString();
                        ActiveDoorImage.Source = FindRightImage(ActiveDoorLocation.Text);



                        // Branches on the string in viewMode and replays the handler of the matching view
                        // button for "none", "all" or "active". Any other value leaves the grid's
                        // view as it is.
                        if (viewMode == "none")
                        {
                            viewNoneButton_Click(sender, e);
                            
                        }
                        else if (viewMode == "all")
                        {
                            viewAllButton_Click(sender, e);
                        }
                        else if (viewMode == "active")
                        {   viewActiveButton_Click(sender,e);
                        }

                        // Shown before the gauges move, so the doors are driven after the operator
                        // dismisses this box.
                        DXMessageBox.Show("Door created");

                        #region Open Door on Vehicle Create
                        //Turn on splash screen

                        EnableSplashScreen(true);

                        //Move doors and set Location

                        //Open the doors
                        foreach (var device in mainViewModel.Connect.Devices.Where(m => m.Status == InitializationStatus.Enabled))
                        {
                            // The door's name is mapped to a gauge position by exact,
                            // case-sensitive string match. A door and the window on the same side
                            // share one position, so "Right Rear Window" gives RightRear. A name
                            // not listed, or a differently spelled one, leaves None.
                            DoorLocation selloc = DoorLocation.None;

                            if (mainViewModel.LocationViewModel.Locations.Where(m => m.IsActive == true).FirstOrDefault().Name == "Left Front Door" ||
                                mainViewModel.LocationViewModel.Locations.Where(m => m.IsActive == true).FirstOrDefault().Name == "Left Front Window")
                            { selloc = DoorLocation.LeftFront; }
                            else if (mainViewModel.LocationViewModel.Locations.Where(m => m.IsActive == true).FirstOrDefault().Name == "Left Rear Door" ||
                                     mainViewModel.LocationViewModel.Locations.Where(m => m.IsActive == true).FirstOrDefault().Name == "Left Rear Window")
                            { selloc = DoorLocation.LeftRear; }
                            else if (mainViewModel.LocationViewModel.Locations.Where(m => m.IsActive == true).FirstOrDefault().Name == "Right Front Door" ||
                                     mainViewModel.LocationViewModel.Locations.Where(m => m.IsActive == true).FirstOrDefault().Name == "Right Front Window")
                            { selloc = DoorLocation.RightFront; }
                            else if (mainViewModel.LocationViewModel.Locations.Where(m => m.IsActive == true).FirstOrDefault().Name == "Right Rear Door" ||
                            mainViewModel.LocationViewModel.Locations.Where(m => m.IsActive == true).FirstOrDefault().Name == "Right Rear Window")
                            { selloc = DoorLocation.RightRear; }
                            else if (mainViewModel.LocationViewModel.Locations.Where(m => m.IsActive == true).FirstOrDefault().Name == "Trunk")
                            { selloc = DoorLocation.Trunk; }

                            // Each enabled gauge first displays the door, then after 2 seconds
                            // activates it, then waits 6 more seconds. The gauges are handled one
                            // after another, so three gauges take about 24 seconds under the
                            // splash screen.
                            mainViewModel.Connect.Select(device).DisplayDoors(selloc);
                            await Task.Delay(2000);
                            mainViewModel.Connect.Select(device).ActivateDoor(selloc);

                            await Task.Delay(6000);

                            // Binds the gauge to the active location only after its activation
                            // wait, so its Location changes after the door switch.
                            device.Location = mainViewModel.LocationViewModel.Locations.Where(m => m.IsActive == true).FirstOrDefault(); 

                        }

                        // Waits one more second after the last gauge before refreshing the title
                        // and removing the splash screen.
                        await Task.Delay(1000);
                        UpdateWindowTitle();
                        EnableSplashScreen(false);
                }
                #endregion

            }

            // Runs on every path that completes without an exception, including a cancelled dialog
            // and the single-door path.
            createVehicleButton.IsEnabled = true;

        }



        /// <summary>
        /// Reacts to edits in the locations grid. IsViewed filters the measurements to one
        /// location. IsActive pushes tolerances to the gauges and moves them to the door, or
        /// releases them to None. A Vehicle column edit refreshes the charts and saves.
        /// </summary>
        private async void locationTableView_CellValueChanging(object sender, CellValueChangedEventArgs e)
        {
            // Commits the in-place editor and refreshes the grid, so the checkbox state is written
            // to the bound location before the handler reads the Locations collection.
            locationTableView.PostEditor();
            locationsGrid.RefreshData();

            if (e.Column.FieldName == "IsViewed")
            {


                // Maps the first selected row handle to its index in the source list, which is
                // then used to index Locations. This needs at least one selected row and the
                // grid's list order to match Locations.
                int locationViewSelection = locationsGrid.GetListIndexByRowHandle(locationsGrid.GetSelectedRowHandles()[0]);


                // Filters the measurements to the chosen location only.
                await mainViewModel.CompleteMeasurementsViewModel.FilterMeasurementsByLocation(mainViewModel.LocationViewModel.Locations[locationViewSelection]);



                // Unchecks all three view toggles, since the measurement view is now a
                // single-location filter rather than none, all or active.
                viewNoneButton.IsChecked = false;
                viewAllButton.IsChecked = false;
                viewActiveButton.IsChecked = false;

            }

            // The checkbox value arrives in e.Value. False means the door was deactivated and true
            // means it was activated.
            if (e.Column.FieldName == "IsActive")
            {
                // Deactivating always clears SelectedLocation. Only the DualDoor feature also
                // returns the gauges to no door and resets the header.
                if ((bool)e.Value == false)
                {
                    // Clears the view model's selected location whether or not the DualDoor
                    // feature is licensed.
                    mainViewModel.LocationViewModel.SelectedLocation = null;

                    if (listLicTypes.Contains(AuditFeature.DualDoor))
                    {
                        foreach (var device in mainViewModel.Connect.Devices.Where(m => m.Status == InitializationStatus.Enabled))
                        {
                            // Uses the same display, wait 2 seconds, activate order as activation,
                            // with DoorLocation.None, and then detaches each gauge from any
                            // location.
                            mainViewModel.Connect.Select(device).DisplayDoors(DoorLocation.None);
                            await Task.Delay(2000);
                            mainViewModel.Connect.Select(device).ActivateDoor(DoorLocation.None);
                            device.Location = null;
                        }

                        // Resets the header texts, and FindRightImage receives "No Active Door" to
                        // pick the image.
                        ActiveDoorVehicle.Text = "No Active Vehicle";
                        ActiveDoorLocation.Text = "No Active Door";
                        ActiveDoorImage.Source = FindRightImage(ActiveDoorLocation.Text);

                    }

                }
                else
                {
                    // Runs for every enabled gauge whether or not DualDoor is licensed. The
                    // tolerances are pushed before any door is moved.
                    foreach (var device in mainViewModel.Connect.Devices.Where(m => m.Status == InitializationStatus.Enabled))
                    {
                        // EZSpeed gauges take the Actual* speed settings as upper and lower
                        // tolerance, upper and lower warning, and gap tolerance.
                        if (device.Type == DeviceType.EZSpeed)
                        {
                            this.mainViewModel.Connect.Select(device).SetUpperTolerance(App.SessionSettings.ActualEzSpeedUpperTolerance);
                            this.mainViewModel.Connect.Select(device).SetUpperWarning(App.SessionSettings.ActualEzSpeedUpperWarning);
                            this.mainViewModel.Connect.Select(device).SetLowerWarning(App.SessionSettings.ActualEzSpeedLowerWarning);
                            this.mainViewModel.Connect.Select(device).SetLowerTolerance(App.SessionSettings.ActualEzSpeedLowerTolerance);
                            this.mainViewModel.Connect.Select(device).SetGapTolerance(App.SessionSettings.ActualEzSpeedGapTolerance);
                        }
                        else if (device.Type == DeviceType.EZEnergy)
                        {
                            // EZEnergy gauges take the *Base energy settings in the same five
                            // slots as the speed gauge.
                            this.mainViewModel.Connect.Select(device).SetUpperTolerance(App.SessionSettings.EzEnergyUtBase);
                            this.mainViewModel.Connect.Select(device).SetUpperWarning(App.SessionSettings.EzEnergyUwBase);
                            this.mainViewModel.Connect.Select(device).SetLowerWarning(App.SessionSettings.EzEnergyLwBase);
                            this.mainViewModel.Connect.Select(device).SetLowerTolerance(App.SessionSettings.EzEnergyLtBase);
                            this.mainViewModel.Connect.Select(device).SetGapTolerance(App.SessionSettings.EzEnergyGtBase);

                        }
                        else if (device.Type == DeviceType.EZPressure)
                        {
                            // EZPressure gauges receive only the pressure units and mode, with no
                            // tolerances.
                            this.mainViewModel.Connect.Select(device).SetUnitsOfMeasurement(App.SessionSettings.PressureUnits);
                            this.mainViewModel.Connect.Select(device).SetMode(App.SessionSettings.EZPressureMode);
                        }

                        // Only with DualDoor, and only if some location is still active after the
                        // edit, is this gauge moved to the active door.
                        if (mainViewModel.LocationViewModel.Locations.Any(m => m.IsActive) && listLicTypes.Contains(AuditFeature.DualDoor))
                        {
                            DoorLocation selectloc = DoorLocation.None;
                            // Uses the same name-to-position table as vehicle creation, and
                            // unmatched names stay None.
                            if (mainViewModel.LocationViewModel.Locations.Where(m => m.IsActive == true).FirstOrDefault().Name == "Left Front Door" ||
                                mainViewModel.LocationViewModel.Locations.Where(m => m.IsActive == true).FirstOrDefault().Name == "Left Front Window")
                            { selectloc = DoorLocation.LeftFront; }
                            else if (mainViewModel.LocationViewModel.Locations.Where(m => m.IsActive == true).FirstOrDefault().Name == "Left Rear Door" ||
                                     mainViewModel.LocationViewModel.Locations.Where(m => m.IsActive == true).FirstOrDefault().Name == "Left Rear Window")
                            { selectloc = DoorLocation.LeftRear; }
                            else if (mainViewModel.LocationViewModel.Locations.Where(m => m.IsActive == true).FirstOrDefault().Name == "Right Front Door" ||
                                     mainViewModel.LocationViewModel.Locations.Where(m => m.IsActive == true).FirstOrDefault().Name == "Right Front Window")
                            { selectloc = DoorLocation.RightFront; }
                            else if (mainViewModel.LocationViewModel.Locations.Where(m => m.IsActive == true).FirstOrDefault().Name == "Right Rear Door" ||
                                mainViewModel.LocationViewModel.Locations.Where(m => m.IsActive == true).FirstOrDefault().Name == "Right Rear Window")
                            { selectloc = DoorLocation.RightRear; }
                            else if (mainViewModel.LocationViewModel.Locations.Where(m => m.IsActive == true).FirstOrDefault().Name == "Trunk")
                            { selectloc = DoorLocation.Trunk; }

                            //Turn on splash screen
                            EnableSplashScreen(true);

                            // The splash screen is turned on and off around each gauge, and the
                            // wait here is 8 seconds after activation rather than 6. Each gauge
                            // therefore takes about 10 seconds.
                            mainViewModel.Connect.Select(device).DisplayDoors(selectloc);
                            await Task.Delay(2000);
                            mainViewModel.Connect.Select(device).ActivateDoor(selectloc);

                            await Task.Delay(8000);

                            // Binds the gauge to the active location after its activation wait.
                            device.Location = mainViewModel.LocationViewModel.Locations.Where(m => m.IsActive == true).FirstOrDefault();
                            EnableSplashScreen(false);
                        }




                    }

                    // Refreshes the header from the first active location and replays the view
                    // chosen by viewMode, as vehicle creation does.
                    if (listLicTypes.Contains(AuditFeature.DualDoor))
                    {
                        ActiveDoorVehicle.Text = (mainViewModel.LocationViewModel.Locations.Where(m => m.IsActive == true)).FirstOrDefault().Vehicle.Name.ToString();
                        ActiveDoorLocation.Text = (mainViewModel.LocationViewModel.Locations.Where(m => m.IsActive == true)).FirstOrDefault().Name.ToString();
                        ActiveDoorImage.Source = FindRightImage(ActiveDoorLocation.Text);


                        if (viewMode == "none")
                        {
                            viewNoneButton_Click(sender, e);

                        }
                        else if (viewMode == "all")
                        {
                            viewAllButton_Click(sender, e);
                        }
                        else if (viewMode == "active")
                        {
                            viewActiveButton_Click(sender, e);
                        }


                    }
                }

                // Refreshes the title after any IsActive edit, licensed for DualDoor or not.
                UpdateWindowTitle();



            }
            else if (e.Column.Header.ToString() == "Vehicle")
            {
                // This branch pairs with the IsActive test, so it runs only when the edited column
                // is not IsActive and its header reads "Vehicle".
                UpdateWindowTitle();

                // Redraws the speed and energy charts before saving, then awaits SaveChangesAsync
                // on the shared context to persist the edit.
                ezSpeedChart.UpdateData();
                ezenergyEnergyChart.UpdateData();

                await this.mainViewModel.DataContext.SaveChangesAsync();
            }

            
        }


        /// <summary>
        /// Formats the lowest-speed, lowest-energy and gap-energy columns to two decimals with a
        /// unit suffix. A zero or null value is shown as a bare "0" with no unit.
        /// </summary>
        private void locationsGrid_CustomColumnDisplayText(object sender, CustomColumnDisplayTextEventArgs e)
        {
            if (e.Column.FieldName == "LowestClosedSpeed")
            {
                // The zero test compares the default display text. A null value also falls back to
                // "0", so an unmeasured location never gets a unit appended.
                if (e.DisplayText == "0" || e.Value == null)
                {
                    // Leaves out the unit on purpose. Otherwise, for example, 1.234 in speed units
                    // shows as "1.23" followed by the abbreviation for
                    // App.SessionSettings.SpeedUnits.
                    e.DisplayText = "0";
                }
                else
                    e.DisplayText = string.Format("{0:n2} {1}", e.Value, CalvoMex.EZAnything.Utility.GetUnitAbbrevation(App.SessionSettings.SpeedUnits));
            }
            else if (e.Column.FieldName == "LowestClosedEnergy")
            {
                // Energy always uses the fixed "J" suffix. 12.5 becomes "12.50 J", and the n2
                // format also groups thousands by the current culture, for example "1,234.50 J".
                if (e.DisplayText == "0" || e.Value == null)
                {
                    e.DisplayText = "0";
                }

                else

                    e.DisplayText = string.Format("{0:n2} {1}", e.Value, "J");
            }
            else if (e.Column.FieldName == "EZKineticGapEnergy")
            {
                // Gap energy takes its suffix from the KineticEnergyUnits setting rather than a
                // fixed unit.
                if (e.DisplayText == "0" || e.Value == null)
                {
                    e.DisplayText = "0";
                }

                else

                    e.DisplayText = string.Format("{0:n2} {1}", e.Value, CalvoMex.EZAnything.Utility.GetUnitAbbrevation(App.SessionSettings.KineticEnergyUnits));
            }
        }




        /// <summary>
        /// Exports the measurement grid to CSV with the shared csvPrintOptions. Any exception is
        /// shown in a message box titled with the exception's type name.
        /// </summary>
        private void exportMeasurementsCsvButton_ItemClick(object sender, ItemClickEventArgs e)
        {
            SaveFileDialog saveDialog = new SaveFileDialog();
            saveDialog.Title = "Export As...";
            saveDialog.Filter = "CSV File (*.csv)|*.csv";


            // ShowDialog returns a nullable bool, so comparing to true skips the export on both
            // cancel and null.
            if (saveDialog.ShowDialog() == true)
            {
                try
                {
                    ((TableView)measurementGrid.View).ExportToCsv(saveDialog.FileName, csvPrintOptions);
                }
                catch (Exception ex)
                {
                    // Uses the Windows Forms message box with the exception's message as text and
                    // its type name as caption.
                    System.Windows.Forms.MessageBox.Show(ex.Message, ex.GetType().ToString(), System.Windows.Forms.MessageBoxButtons.OK);
                }
            }
        }
        /// <summary>
        /// Exports the measurement grid to an .xlsx file using xlsxPrintOptions.
        /// </summary>
        private void exportMeasurementsExcelButton_ItemClick(object sender, ItemClickEventArgs e)
        {
            SaveFileDialog saveDialog = new SaveFileDialog();
            saveDialog.Title = "Export As...";
            saveDialog.Filter = "Excel File (*.xlsx)|*.xlsx";

            if (saveDialog.ShowDialog() == true)
            {
                ((TableView)measurementGrid.View).AutoWidth = false;
                ((TableView)measurementGrid.View).BestFitColumns();
                // A file that cannot be written is reported as in the CSV export, and the
                // grid's AutoWidth is turned back on either way.
                try
                {
                    ((TableView)measurementGrid.View).ExportToXlsx(saveDialog.FileName, xlsxPrintOptions);
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show(ex.Message, ex.GetType().ToString(), System.Windows.Forms.MessageBoxButtons.OK);
                }
                ((TableView)measurementGrid.View).AutoWidth = true;
            }
        }
        /// <summary>
        /// Exports the locations grid to CSV with the same options as the measurement export.
        /// </summary>
        private void exportVehiclesCsvButton_ItemClick(object sender, ItemClickEventArgs e)
        {
            SaveFileDialog saveDialog = new SaveFileDialog();
            saveDialog.Title = "Export As...";
            saveDialog.Filter = "CSV File (*.csv)|*.csv";

            if (saveDialog.ShowDialog() == true)
            {
                try
                {
                    ((TableView)locationsGrid.View).ExportToCsv(saveDialog.FileName, csvPrintOptions);
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show(ex.Message, ex.GetType().ToString(), System.Windows.Forms.MessageBoxButtons.OK);
                }
            }
        }
        /// <summary>
        /// Exports the locations grid to .xlsx, sizing columns to their content the same way as the
        /// measurement export.
        /// </summary>
        private void exportVehiclesExcelButton_ItemClick(object sender, ItemClickEventArgs e)
        {
            SaveFileDialog saveDialog = new SaveFileDialog();
            saveDialog.Title = "Export As...";
            saveDialog.Filter = "Excel File (*.xlsx)|*.xlsx";

            if (saveDialog.ShowDialog() == true)
            {
                ((TableView)locationsGrid.View).AutoWidth = false;
                ((TableView)locationsGrid.View).BestFitColumns();
                try
                {
                    ((TableView)locationsGrid.View).ExportToXlsx(saveDialog.FileName, xlsxPrintOptions);
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show(ex.Message, ex.GetType().ToString(), System.Windows.Forms.MessageBoxButtons.OK);
                }
                ((TableView)locationsGrid.View).AutoWidth = true;
            }
        }

        /// <summary>
        /// Updates the enabled state of the current-graph CSV and Excel export buttons from the
        /// selected graph tab. It does not export anything itself.
        /// </summary>
        private void exportCurrentGraphButton_ItemClick(object sender, ItemClickEventArgs e)

        {
            ChartControl currentchart = new ChartControl();
            // Tabs 0 and 2 always disable both export buttons.
            int activechart = graphTabControl.SelectedIndex;
            
            if (activechart == 0 || activechart == 2)
            {
                exportCurrnetGraphCsvButton.IsEnabled = false;
                exportCurrnetGraphExcelButton.IsEnabled = false;
                
            }
            else 
            {
                // On any other tab, both buttons are enabled only with the EZGraph feature.
                // Without it they keep whatever state they had before.
                if (listLicTypes.Contains(AuditFeature.EZGraph))
                {
                    exportCurrnetGraphCsvButton.IsEnabled = true;
                    exportCurrnetGraphExcelButton.IsEnabled = true;
                
                }
            }
        }
 
        #endregion
    }
}
