/*
 * Keeps each docking panel's two toggle buttons (app menu and View ribbon) matched to the panel's
 * open or closed state, and runs the user's main actions against the devices in
 * mainViewModel.Connect. Starting or ending a session, activating a door location and downloading
 * data each disable part of the window and show a splash or progress overlay while they await
 * device and view-model work, then restore it. Closing the window saves grid and dock layouts and
 * settings, disconnects every connected device, closes alerts and saves the database. Shared state
 * includes mainViewModel, listLicTypes, the view-mode string viewMode and the autoupdate flag.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using Microsoft.Win32;
using MahApps.Metro;
using DevExpress.Data;
using DevExpress.Xpf;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Ribbon;
using DevExpress.Xpf.Docking.Base;
using DevExpress.Xpf.Charts;
using DevExpress.Xpf.Layout.Core;
using Audit.Data;
using Audit.Data.ViewModels;
using CalvoMex.DRM;
using CalvoMex.EZAnything;
using CalvoMex.EZAnything.Data;
using CalvoMex.EZAnything.Data.Models;

namespace Audit
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// Sets the check state of the toggle buttons depending on if the dock is open or closed.
        /// </summary>
        private void SetToggleButtonsCheckState()
        {
            //app menu
            toggleDevicesButton.IsChecked = !ezDevicesDock.IsClosed;
            // Each app menu button takes the inverse of its dock's IsClosed, so a checked button
            // always means an open panel.
            toggleGraphsButton.IsChecked = !graphDock.IsClosed;
            toggleVehiclesButton.IsChecked = !vehiclesDock.IsClosed;
            ToggleActiveVehicleButton.IsChecked = !ActiveVehicleDock.IsClosed;
            toggleMeasurementsButton.IsChecked = !measurementsDock.IsClosed;

            //view ribbon
            toggleDevicesViewButton.IsChecked = !ezDevicesDock.IsClosed;
            toggleGraphsViewButton.IsChecked = !graphDock.IsClosed;
            ToggleActiveVehicleViewButton.IsChecked = !ActiveVehicleDock.IsClosed;
            // Only the View ribbon's vehicles button depends on the Vehicles feature being in
            // listLicTypes; the app menu's vehicles button is always updated.
            if (listLicTypes.Contains(AuditFeature.Vehicles))
            {
                toggleVehiclesViewButton.IsChecked = !vehiclesDock.IsClosed;
            }
            toggleMeasurementsViewButton.IsChecked = !measurementsDock.IsClosed;
        }

        /// <summary>
        /// Handles the closing event of the application.
        /// </summary>
        /// <param name="sender">The object sending the closing event</param>
        /// <param name="e">The arguments from the event</param>
        private void DXRibbonWindow_Closing(object sender, CancelEventArgs e)
        {
            // The closing event is never cancelled here, so the window closes once these
            // synchronous steps finish; the overlay text is set and the window disabled before the
            // slow saves and disconnects begin.
            SetToClose = true;
            alertTimer.Stop();

            progressControl.Visibility = Visibility.Visible;
            progressTextblock.Text = "Disconnecting... Please Wait";
            IsEnabled = false;

            // The grid and dock layouts are written to their layout paths before any device is
            // disconnected or the database saved.
            var settingsSaver = new GridControlLayoutSavior();

            //Save layout changes
            settingsSaver.SaveLayout(locationsGrid, locationGridLayoutPath);
            dockManager.SaveLayoutToXml(dockLayoutPath);
            settingsSaver.SaveLayout(measurementGrid, measurementGridLayoutPath);

            //save current settings
            App.SessionSettings.SaveSettings();

            //disconnect all devices
            mainViewModel.Connect.DevicesConnected.ToList().ForEach(d => mainViewModel.Connect.Select(d).DisconnectFromDevice(false));

            //close any alerts
            AlertWindow.CloseAll();

            //saving database in case it hasn't been done
            if (!mainViewModel.SavingDatabase)
            {
                // SaveDatabase is called only when no save is already running, so closing during a
                // save does not start a second one. Devices were disconnected above from a ToList
                // snapshot, so the loop is unaffected if disconnecting changes DevicesConnected.
                mainViewModel.SaveDatabase();
            }
        }
        #region Toggle Docks
        /// <summary>
        /// When a dock is closed from the Dock Manager, update the toggle buttons.
        /// </summary>
        /// <param name="sender">The object sending the event</param>
        /// <param name="e">Event Arguments</param>
        private void dockManager_DockItemClosed(object sender, DockItemClosedEventArgs e)
        {
            // A panel closed with its own close button leaves its toggles checked; recomputing
            // every pair from the dock states clears them.
            SetToggleButtonsCheckState();
        }

        /// <summary>
        /// The clicked BarCheckItem has already flipped its own check state, so the handler flips
        /// the other button of the pair instead. For example, with both buttons unchecked, clicking
        /// the app menu button checks it; the handler then changes toggleGraphsViewButton from
        /// false to true and docks graphDock. If the sender is not a BarCheckItem,
        /// toggleGraphsButton itself is flipped.
        /// </summary>
        private void toggleGraphsButton_ItemClick(object sender, ItemClickEventArgs e)
        {
            var item = toggleGraphsButton;
            if (sender.GetType() == typeof(BarCheckItem))
            {
                item = (BarCheckItem) sender;
                if (item.Name == "toggleGraphsButton")
                {
                    item = toggleGraphsViewButton;
                }
                else
                {
                    item = toggleGraphsButton;
                }
            }
            // IsChecked is a bool?, so negating null gives null, and GetValueOrDefault(false)
            // below then closes the panel.
            item.IsChecked = ! item.IsChecked;

            if (item.IsChecked.GetValueOrDefault(false))
                dockManager.DockController.Dock(graphDock);
            else
                dockManager.DockController.Close(graphDock);
        }

        /// <summary>
        /// Same pairing as the graphs toggle, for ActiveVehicleDock. When the sender is not a
        /// BarCheckItem, the View ribbon button is flipped by default.
        /// </summary>
        private void toggleActiveDock_ItemClick(object sender, ItemClickEventArgs e)
        {
            var item = ToggleActiveVehicleViewButton;
            if (sender.GetType() == typeof(BarCheckItem))
            {
                item = (BarCheckItem)sender;
                if (item.Name == "ToggleActiveVehicleButton")
                {
                    item = ToggleActiveVehicleViewButton;
                }
                else
                {
                    item = ToggleActiveVehicleButton;
                }
            }
            item.IsChecked = !item.IsChecked;

            if (item.IsChecked.GetValueOrDefault(false))
                dockManager.DockController.Dock(ActiveVehicleDock);
            else
                dockManager.DockController.Close(ActiveVehicleDock);
        }


        /// <summary>
        /// Same pairing as the graphs toggle, mapping toggleDevicesButton and
        /// toggleDevicesViewButton to ezDevicesDock.
        /// </summary>
        private void toggleDevicesButton_ItemClick(object sender, ItemClickEventArgs e)
        {
            
            var item = toggleDevicesButton;
            if (sender.GetType() == typeof(BarCheckItem))
            {
                item = (BarCheckItem)sender;
                if (item.Name == "toggleDevicesButton")
                {
                    item = toggleDevicesViewButton;
                }
                else
                {
                    item = toggleDevicesButton;
                }
            }
            item.IsChecked = !item.IsChecked;

            if (item.IsChecked.GetValueOrDefault(false))
                dockManager.DockController.Dock(ezDevicesDock);
            else
                dockManager.DockController.Close(ezDevicesDock);
        }

        /// <summary>
        /// Same pairing as the graphs toggle, for vehiclesDock.
        /// </summary>
        private void toggleVehiclesButton_ItemClick(object sender, ItemClickEventArgs e)
        {

            var item = toggleVehiclesButton;
            if (sender.GetType() == typeof(BarCheckItem))
            {
                item = (BarCheckItem)sender;
                if (item.Name == "toggleVehiclesButton")
                {
                    item = toggleVehiclesViewButton;
                }
                else
                {
                    item = toggleVehiclesButton;
                }
            }
            item.IsChecked = !item.IsChecked;

            if (item.IsChecked.GetValueOrDefault(false))
                dockManager.DockController.Dock(vehiclesDock);
            else
                dockManager.DockController.Close(vehiclesDock);
        }

        /// <summary>
        /// Drives the same ActiveVehicleDock and button pair as toggleActiveDock_ItemClick. The
        /// only difference is the default button, which here is the app menu one.
        /// </summary>
        private void toggleActiveVehiclesButton_ItemClick(object sender, ItemClickEventArgs e)
        {
            var item = ToggleActiveVehicleButton;
            if (sender.GetType() == typeof(BarCheckItem))
            {
                item = (BarCheckItem)sender;
                if (item.Name == "ToggleActiveVehicleButton")
                {
                    item = ToggleActiveVehicleViewButton;
                }
                else
                {
                    item = ToggleActiveVehicleButton;
                }
            }
            item.IsChecked = !item.IsChecked;

            if (item.IsChecked.GetValueOrDefault(false))
                dockManager.DockController.Dock(ActiveVehicleDock);
            else
                dockManager.DockController.Close(ActiveVehicleDock);
        }

        /// <summary>
        /// Same pairing as the graphs toggle, for measurementsDock.
        /// </summary>
        private void toggleMeasurementsButton_ItemClick(object sender, ItemClickEventArgs e)
        {
            var item = toggleMeasurementsButton;
            if (sender.GetType() == typeof(BarCheckItem))
            {
                item = (BarCheckItem)sender;
                if (item.Name == "toggleMeasurementsButton")
                {
                    item = toggleMeasurementsViewButton;
                }
                else
                {
                    item = toggleMeasurementsButton;
                }
            }
            item.IsChecked = !item.IsChecked; 

            if (item.IsChecked.GetValueOrDefault(false))
                dockManager.DockController.Dock(measurementsDock);
            else
                dockManager.DockController.Close(measurementsDock);
        }

        #endregion


        // Handles the action when the start session button is clicked
        private async void toggleSessionButton_ItemClick(object sender, ItemClickEventArgs e)
        {
            // The button stays disabled through every await below, so a second click cannot start
            // an overlapping toggle. It is re-enabled at the end on both branches.
            toggleSessionButton.IsEnabled = false;

            //if a device is connected, attempt to start a session
            if (mainViewModel.Connect.DevicesConnected.Count > 0)
            {
                EnableSplashScreen(true);
                // Dispatcher.Invoke runs the async lambda and returns its Task, which is awaited.
                // ToggleSession gets the checked state the button already has from this click.
                await Application.Current.Dispatcher.Invoke(async () => await mainViewModel.ToggleSession(toggleSessionButton.IsChecked.GetValueOrDefault(false)));
                // Content still holds the label from before this click, so "Start Session" means a
                // session is being started. The label is switched only after both branches have
                // run.
                if (toggleSessionButton.Content.ToString() == "Start Session")
                {
                    foreach (var device in mainViewModel.Connect.DevicesConnected)
                    {
                        // One second passes before each device starts, so three connected devices
                        // take about three seconds. SessionActive is set before StartSession is
                        // called.
                        await Task.Delay(1000);
                        device.SessionActive = true;
                        Application.Current.Dispatcher.Invoke(() => mainViewModel.Connect.Select(device).StartSession());
                    }
                }
                else if (toggleSessionButton.Content.ToString() == "End Session")
                {
                    // Only devices still marked active are ended, and each is marked inactive
                    // before EndSession is called.
                    var onDevices = mainViewModel.Connect.DevicesConnected.Where(m => m.SessionActive);
                    foreach (var device in onDevices)
                    {
                        device.SessionActive = false;
                        Application.Current.Dispatcher.Invoke(() => mainViewModel.Connect.Select(device).EndSession());
                    }
                }

                //change session button content and set it's check value
                toggleSessionButton.Content = toggleSessionButton.IsChecked.GetValueOrDefault(false) ? "End Session" : "Start Session";
                // A half-second pause before the splash screen is removed.
                await Task.Delay(500);
                EnableSplashScreen(false);

                //Attempt to change ribbon buttons
                if (listLicTypes.Contains(AuditFeature.Graphs))
                {
                    // This scans all devices in Devices, not only DevicesConnected. Any door or
                    // door-and-window device with an active session enables the download button.
                    foreach (var device in mainViewModel.Connect.Devices.Where(m => m.SessionActive))
                    {
                        if (device.Type == DeviceType.Door || device.Type == DeviceType.DoorAndWindow)
                        {
                            //Check if API has downloaded data so that download button can be enabled
                            Application.Current.Dispatcher.Invoke(() => downloadDataButton.IsEnabled = true);
                        }
                    }
                    // When no door-type device has an active session, downloading is turned off.
                    // With no door-type devices at all, Any is false, so the button is also
                    // disabled.
                    if (!(mainViewModel.Connect.Devices.Where(m => m.Type == DeviceType.Door || m.Type == DeviceType.DoorAndWindow)).Any(m => m.SessionActive))
                    {
                        Application.Current.Dispatcher.Invoke(() => downloadDataButton.IsEnabled = false);
                    }
                }
            }
            else
            {
                // With no connected device, the label and check state are reset to the not-started
                // state, so the button does not show a session that never began.
                toggleSessionButton.Content = "Start Session";
                toggleSessionButton.IsChecked = false;
                AlertQueue.Enqueue(new AlertInfo
                    {
                        Title = "Attention",
                        Caption = "One or more devices must be connected to do this.",
                        ButtonOptions = MessageBoxButton.OK
                    });
            }

        toggleSessionButton.IsEnabled = true;
    }

    /// <summary>
    /// Runs only when a location is selected. It then reapplies the active-door filter to the speed
    /// graph and the energy graph, each according to its own session setting.
    /// </summary>
    private void UpdateDoorMenuIcon()
        {
            if (mainViewModel.LocationViewModel.SelectedLocation != null)
            {
                if (App.SessionSettings.ShowActiveDoorOnlyInGraph)
                {
                    FilterSpeedGraph(true);
                }

                if (App.SessionSettings.ShowActiveDoorOnlyInEnergyGraph)
                {
                    FilterEnergyGraph(true);
                }
            }
        }
        //Changes the location to the selected choice from the View Ribbon Dropdown button
        private async void doorButton_ItemClick(object sender, ItemClickEventArgs e)
        {
            // The clicked item's Content is passed as the location name. Nothing below runs unless
            // CreateOrActivateLocation returns Result.Okay.
            if (await mainViewModel.LocationViewModel.CreateOrActivateLocation(e.Item.Content.ToString()) == Result.Okay)
            {
                UpdateDoorMenuIcon();
                    //activate door
                    foreach (var device in mainViewModel.Connect.Devices.Where(m => m.Status == InitializationStatus.Success))
                    {
                        // If the active location's name matches none of the names below, door
                        // keeps default(DoorLocation), the enum's zero value, and that value is
                        // still sent to the device.
                        DoorLocation door = default(DoorLocation);
                        // A door and the window on the same side map to one DoorLocation, so "Left
                        // Front Window" activates LeftFront just as "Left Front Door" does.
                        // "Trunk" maps to Tailgate.
                        if (mainViewModel.LocationViewModel.Locations.Where(m => m.IsActive).FirstOrDefault().Name == "Left Front Door" || mainViewModel.LocationViewModel.Locations.Where(m => m.IsActive).FirstOrDefault().Name == "Left Front Window")
                        {
                            door = DoorLocation.LeftFront;
                        }
                        else if (mainViewModel.LocationViewModel.Locations.Where(m => m.IsActive).FirstOrDefault().Name == "Left Rear Door" || mainViewModel.LocationViewModel.Locations.Where(m => m.IsActive).FirstOrDefault().Name == "Left Rear Window")
                        {
                            door = DoorLocation.LeftRear;
                        }
                        else if (mainViewModel.LocationViewModel.Locations.Where(m => m.IsActive).FirstOrDefault().Name == "Right Front Door" || mainViewModel.LocationViewModel.Locations.Where(m => m.IsActive).FirstOrDefault().Name == "Right Front Window")
                        {
                            door = DoorLocation.RightFront;
                        }
                        else if (mainViewModel.LocationViewModel.Locations.Where(m => m.IsActive).FirstOrDefault().Name == "Right Rear Door" || mainViewModel.LocationViewModel.Locations.Where(m => m.IsActive).FirstOrDefault().Name == "Right Rear Window")
                        {
                            door = DoorLocation.RightRear;
                        }
                        else if (mainViewModel.LocationViewModel.Locations.Where(m => m.IsActive).FirstOrDefault().Name == "Trunk")
                        {
                            door = DoorLocation.Tailgate;
                        }
                        
                        // Each device that initialized successfully gets DisplayDoors, a
                        // two-second wait, then ActivateDoor and another two seconds, so two
                        // devices hold the splash for about eight seconds.
                        EnableSplashScreen(true);
                        mainViewModel.Connect.Select(device).DisplayDoors(door);
                        await Task.Delay(2000);
                        mainViewModel.Connect.Select(device).ActivateDoor(door);
                        device.Location = mainViewModel.LocationViewModel.Locations.Where(m => m.IsActive).FirstOrDefault();
                        await Task.Delay(2000);
                        EnableSplashScreen(false);
                    }
                
                // The vehicle name, location name and image shown in the active-door panel are all
                // read from the active location.
                ActiveDoorVehicle.Text = mainViewModel.LocationViewModel.Locations.Where(m => m.IsActive).FirstOrDefault().Vehicle.Name.ToString();
                ActiveDoorLocation.Text = mainViewModel.LocationViewModel.Locations.Where(m => m.IsActive).FirstOrDefault().Name.ToString();
                ActiveDoorImage.Source = FindRightImage(ActiveDoorLocation.Text);
                // viewMode selects which view handler is replayed for the new location: "none", "all" or
                // "active". Any other value leaves the graph view as it is.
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

        /// <summary>
        /// Downloads all device data and updates the charts and the measurement grid afterwards.
        /// </summary>
        /// <returns>A task object</returns>
        private async Task DownloadData()
        {
            // The window stays disabled until the end of the method, even if the download fails.
            IsEnabled = false;
            Application.Current.Dispatcher.Invoke(() =>
                                            {
                                                progressControl.Visibility = Visibility.Visible;
                                                progressTextblock.Text = "Downloading... Please Wait";
                                            });
            // The half-second delay lets the overlay render before the download starts.
            await Task.Delay(500);


            //make room for progress bar
            dockManager.Margin = new Thickness(0, 0, 0, 25);
            // The dock manager's 25-unit bottom margin made above leaves room for the progress bar
            // grid; both are undone once the download ends.
            progressBarGrid.Visibility = Visibility.Visible;

            Console.WriteLine("download acquire id " + DateTime.Now);
            // Exceptions from the view model's download are logged and swallowed, so the charts
            // are still refreshed and the window re-enabled afterwards.
            try
            {
                await mainViewModel.DownloadData();
            }
            catch (Exception e)
            {
                Logger.Log("download error. main.cs line 443", LogType.Error, e);
            }
            //remove progress bar
            progressBarGrid.Visibility = Visibility.Collapsed;
            dockManager.Margin = new Thickness(0, 0, 0, 0);

            //update main screen charts
            Console.WriteLine("About to enter UPDATECHARTS()");
            // The pressure series are named from the last complete measurement, if there is one,
            // before the charts are redrawn and zoomed out.
            if (mainViewModel.CompleteMeasurementsViewModel.CompleteMeasurements.Any())
            {
                SetPressureSeriesNames(mainViewModel.CompleteMeasurementsViewModel.CompleteMeasurements.Last());
            }
            UpdateCharts();
            ZoomOutInGraphs();
            
            // When autoupdate is true and the newest measurement has curve data, the HasCurveData
            // and ShowCurve columns are made visible. This loop only ever shows those columns and
            // never hides them.
            foreach (GridColumn c in measurementGrid.Columns)
            {
                if (autoupdate == true)
                {
                    if (c.FieldName == "HasCurveData" || c.FieldName == "ShowCurve")
                    {
                        if (mainViewModel.CompleteMeasurementsViewModel.CompleteMeasurements.LastOrDefault()?.HasCurveData == true)
                        {
                            c.Visible = true;
                        }
                    }
                }
            }

            abc = 0;

            // Hides the overlay and re-enables the window, undoing the state set at the start of
            // the download.
            progressControl.Visibility = Visibility.Collapsed;

            IsEnabled = true;
        }
    }
}
