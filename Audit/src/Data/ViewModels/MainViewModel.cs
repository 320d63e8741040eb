/*
 * Connects the measuring devices, the local database and the window for the rest of the
 * application. The constructor builds the Entity Framework context first and then wires the
 * measurement and location view models to its sets. DownloadData asks each device for its curves
 * and then waits for device callbacks. Those callbacks report back through the shared fields
 * curvevalue, isdownloaded and stopdownload, which DownloadData polls. Every write to the database
 * goes through SaveDatabase, which holds the static DatabaseLock and sets SavingDatabase while it
 * runs. Progress updates and dialogs are sent to the WPF dispatcher because deletes, exports and
 * saves can run on thread-pool threads through Task.Run.
 */
namespace Audit.Data.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Data.Entity.Validation;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using CalvoMex.BarcodeInput.Scanner;
    using DevExpress.Xpf.Core;
    using DevExpress.Xpf.Editors;
    using CalvoMex.EZAnything;
    using CalvoMex.EZAnything.Data;
    using CalvoMex.EZAnything.Data.Models;
    using ErrorEventArgs = CalvoMex.EZAnything.ErrorEventArgs;
    using Logger = Audit.Data.Logger;
    using Mvvm = CalvoMex.MVVM.BindableBase;
    using MoreLinq;
    using OfficeOpenXml;

    /// <summary>
    ///     Primary ViewModel for the application
    /// </summary>
    public class MainViewModel : Mvvm
    {
        /// <summary>
        ///     lock object for accessing database
        /// </summary>
        public static readonly object DatabaseLock = new object();
        /// <summary>
        /// Set to true for the whole of a SaveDatabase call. DownloadData and
        /// CompleteMeasurementsViewModel_PropertyChanged read it outside the lock and do not start
        /// another save while it is true.
        /// </summary>
        public bool SavingDatabase = false;
        /// <summary>
        /// When true, DownloadData takes the manual-data path. DownloadData sets it back to false
        /// only after a download that reaches the graph and save steps; an early return leaves it
        /// as it was.
        /// </summary>
        public bool ManualMode = false;

        /// <summary>
        /// Device hub created in the constructor. DownloadData filters its Devices list, and
        /// Select(device) sends download or info commands to one device.
        /// </summary>
        public CalvoMex.EZAnything.Connect Connect;

        /// <summary>
        /// The context must exist before the child view models are built, because they are built
        /// from its sets. If creating it throws, the error is logged and shown through a
        /// synchronous Dispatcher.Invoke, and the process exits with code 1, so the code below
        /// never runs with a null DataContext.
        /// </summary>
        public MainViewModel()
        {
            try
            {
                DataContext = new AuditDataContext();
            }
            catch (Exception ex)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    Logger.Log("db create", LogType.Fatal, ex);
                    DXMessageBox.Show(Application.Current.MainWindow, ex.Message, "Failed to create database",
                        MessageBoxButton.OK,
                        MessageBoxImage.Error);
                    Environment.Exit(1);
                }));
            }

            Connect = new Connect(false, false, false, false, 2, App.MyProductChecker);

            // This view model works over the complete-measurement, measurement and curve-data sets
            // of this same context, so SaveDatabase persists the changes it makes.
            CompleteMeasurementsViewModel =
                new CompleteMeasurementsViewModel(DataContext.CompleteMeasurements, DataContext.Measurements,
                    DataContext.CurveData);
            // Additions to the complete measurements go to AddMeasurementIfViewed, and an
            // "UpdateDatabase" notification from this view model triggers a save.
            CompleteMeasurementsViewModel.CompleteMeasurements.CollectionChanged +=
                CompleteMeasurements_CollectionChanged;
            CompleteMeasurementsViewModel.PropertyChanged += CompleteMeasurementsViewModel_PropertyChanged;

            // Location notifications either refilter the displayed measurements, refresh vehicle
            // info on every complete measurement or save, depending on the property name.
            LocationViewModel = new LocationViewModel(DataContext.Locations, DataContext.Vehicles);
            LocationViewModel.PropertyChanged += LocationViewModel_PropertyChanged;
            LocationViewModel.OnChangeViewedMeasurements += OnChangeViewedMeasurements;
        }

        public AuditDataContext DataContext { get; private set; }

        public LocationViewModel LocationViewModel { get; private set; }

        public CompleteMeasurementsViewModel CompleteMeasurementsViewModel { get; private set; }
        /// <summary>
        /// Set to true by DataDownloadErrorListener when the user declines a retry. DownloadData's
        /// wait loops check it so they can give up and return.
        /// </summary>
        private bool stopdownload = false;
        /// <summary>
        /// Holds the most recent downloaded curve. DataDownloadListener replaces it
        /// with the event's collection, and DownloadData clears it after appending its points to
        /// the target measurement.
        /// </summary>
        private ObservableCollection<CurveData> curvevalue = new ObservableCollection<CurveData>();
        /// <summary>
        /// Handshake flag between the download callback and DownloadData. The callback sets it to
        /// true, and DownloadData sets it back to false after taking the data so the wait for the
        /// next request does not pass at once.
        /// </summary>
        private bool isdownloaded = false;
        public bool datafinished = false;
        /// <summary>
        /// Downloads curves into the last complete measurement from force and pressure devices that
        /// have an active session or are in punch mode, replacing any curve points it already had.
        /// Each request is followed by a polling loop that ends on the data callback, on a user
        /// stop or, in the automatic path, when the device leaves the Initialized status. The
        /// progress total is two steps per force device (force and gyro) plus one per pressure
        /// device, plus one more. For example, two force devices and one pressure device give 2*2+1
        /// = 5, so the maximum is 6.
        /// </summary>
        public async Task DownloadData()
        {
            Console.WriteLine("in downloaddata");

            List<EZSimpleDevice> devices =
                Connect.Devices.Where(
                        d => (d.Type == DeviceType.EZForceTrack || d.Type == DeviceType.EZPressureTrack) &&
                             (d.SessionActive || d.Mode == DeviceMode.EZPunch))
                    .ToList();
            // The newest complete measurement is the download target; with none yet it is null,
            // and the check below tells the user there are no curves to download.
            var targetCm = CompleteMeasurementsViewModel.CompleteMeasurements.LastOrDefault();
            int totalProgress = (2*devices.Where(m => m.Type == DeviceType.EZForceTrack).Count()) +
                                (devices.Where(m => m.Type == DeviceType.EZPressureTrack).Count());
            SetupProgess(totalProgress + 1);
            // When there are no eligible devices, totalProgress is 0 and the user is told there
            // are no curves to download.
            if (targetCm != null && totalProgress != 0)
            {
                // The old points are removed from the context under DatabaseLock so that a
                // SaveChanges on another thread cannot run in the middle of the removal. The
                // in-memory collection is then cleared so the new download replaces the old curve
                // instead of adding to it.
                if (targetCm.CurveData != null && targetCm.CurveData.Any())
                {
                    lock (DatabaseLock)
                    {
                        DataContext.CurveData.RemoveRange(targetCm.CurveData);
                    }

                    targetCm.CurveData.Clear();
                }
                // Hides every displayed curve first. After the download, only the target is shown
                // again, and only if it received points.
                CompleteMeasurementsViewModel.FilteredMeasurements.ForEach(cm => cm.ShowCurve = false);
                try
                {
                    if (targetCm.CurveData == null)
                    {
                        targetCm.CurveData = new ObservableCollection<CurveData>();
                    }

                    // The automatic path goes through only the devices that have an active
                    // session, choosing the download commands by device type.
                    if (!ManualMode)
                    {
                        foreach (
                            var d in
                                devices.Where(
                                    d =>
                                        (d.Type == DeviceType.EZForceTrack || d.Type == DeviceType.EZPressureTrack) &&
                                        d.SessionActive))
                        {
                            if (d.Type == DeviceType.EZForceTrack)
                            {
                                // A device is downloaded only when its last session measurement
                                // has a positive value. Last() throws if the device has no session
                                // measurements, and the catch below turns that into the "Not all
                                // devices" message.
                                if (d.CurSessionMeasurements.Last().ActualValue > 0)
                                {
                                    // Reset before each request so that a stop left from an
                                    // earlier device does not end this wait at once.
                                    stopdownload = false;
                                    Connect.Select(d).DownloadForceData();
                                    // Checks once a second. If the device's status stops being
                                    // Initialized, the loop ends without data, and the code goes
                                    // on with whatever curvevalue holds at that moment.
                                    while (!isdownloaded && !stopdownload && d.Status == InitializationStatus.Initialized)
                                    {
                                        await Task.Delay(1000);
                                    }
                                    // The user chose No in the retry dialog. The method returns at
                                    // once, so the progress bar is not finished, nothing is saved
                                    // or graphed, and ManualMode keeps its value.
                                    if (stopdownload && isdownloaded == false)
                                    {
                                        DXMessageBox.Show("Data download stopped");
                                        return;
                                    }
                                    // One progress step per finished curve. For example, with a
                                    // maximum of 6, the second step shows "Downloading...33%".
                                    UpdateProgess(true, "Downloading...");
                                    // Appends the points just downloaded to the target measurement
                                    // before curvevalue is cleared for the next request.
                                    curvevalue.ForEach(targetCm.CurveData.Add);
                                    // Resets the handshake before the next request so that the
                                    // gyro wait below does not pass at once on the force data's
                                    // flag.
                                    isdownloaded = false;
                                    // Waits three seconds between the force and gyro requests to
                                    // the same device. curvevalue is cleared only after this
                                    // pause.
                                    await Task.Delay(3000);
                                    curvevalue.Clear();
                                    stopdownload = false;
                                    // Force devices also supply a gyro curve. It goes through the
                                    // same request, wait and append steps and counts as the
                                    // device's second progress step.
                                    Connect.Select(d).DownloadGyroData();
                                    while (!isdownloaded && !stopdownload && d.Status == InitializationStatus.Initialized)
                                    {
                                        await Task.Delay(1000);
                                    }
                                    if (stopdownload && isdownloaded == false)
                                    {
                                        DXMessageBox.Show("Data download stopped");
                                        return;
                                    }
                                    UpdateProgess(true, "Downloading...");
                                    curvevalue.ForEach(targetCm.CurveData.Add);
                                    isdownloaded = false;
                                    await Task.Delay(3000);
                                    curvevalue.Clear();
                                }
                            }
                            else
                            {
                                // Pressure devices supply a single pressure curve, which counts as
                                // one progress step.
                                if (d.Type == DeviceType.EZPressureTrack)
                                {
                                    if (d.CurSessionMeasurements.Last().ActualValue > 0)
                                    {
                                        stopdownload = false;
                                        Connect.Select(d).DownloadPressureData();
                                        while (!isdownloaded && !stopdownload &&
                                               d.Status == InitializationStatus.Initialized)
                                        {
                                            await Task.Delay(1000);
                                        }
                                        if (stopdownload && isdownloaded == false)
                                        {
                                            DXMessageBox.Show("Data download stopped");
                                            return;
                                        }
                                        UpdateProgess(true, "Downloading...");
                                        curvevalue.ForEach(targetCm.CurveData.Add);
                                        isdownloaded = false;
                                        await Task.Delay(3000);
                                        curvevalue.Clear();
                                    }
                                }
                            }
                        }
                        GC.Collect();
                    }
                    else
                    {
                        // The manual path requests manual data from every force device whether or
                        // not it has a session. Pressure devices are asked only if they have an
                        // active session, so punch-mode pressure devices without a session are
                        // skipped.
                        foreach (
                            var device in
                                devices.Where(
                                    d =>
                                        d.Type == DeviceType.EZForceTrack ||
                                        (d.Type == DeviceType.EZPressureTrack && d.SessionActive)))
                        {
                            Connect.Select(device).DownloadManualData();
                            // Waits one second, then checks every two seconds. Unlike the
                            // automatic path, this loop does not look at device status, so it ends
                            // only on data or a stop.
                            await Task.Delay(1000);
                            while (!isdownloaded && !stopdownload)
                            {
                                await Task.Delay(2000);
                            }
                            if (stopdownload && isdownloaded == false)
                            {
                                DXMessageBox.Show("Data download stopped");
                                return;
                            }
                            UpdateProgess(true, "Downloading...");
                            curvevalue.ForEach(targetCm.CurveData.Add);
                            isdownloaded = false;
                            curvevalue.Clear();
                        }
                    }
                }
                catch (Exception)
                {
                    // Any exception ends the remaining downloads. Control still falls through to
                    // the flag, save and graph steps below with whatever points were collected so
                    // far.
                    Application.Current.Dispatcher.Invoke(
                        new Action(
                            () =>
                                DXMessageBox.Show("Not all devices were able to complete downloading.", "Download Error",
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Error)));
                }

                // Only a target that received points is flagged, saved and shown. If another save
                // is running, this save is skipped, and the new points stay tracked in the context
                // until the next SaveChanges.
                if (targetCm.CurveData.Count > 0)
                {
                    targetCm.HasCurveData = true;
                    if (!SavingDatabase)
                    {
                        await SaveDatabaseAsync();
                    }
                    targetCm.ShowCurve = true;
                }
                // The target is graphed whether or not it received points.
                CompleteMeasurementsViewModel.GraphCurves(targetCm.Id);
                // Called without an increment, so the bar stays at totalProgress out of
                // totalProgress + 1 steps. For example, 5 of 6 shows "Saving...83%".
                UpdateProgess(false, "Saving...");
                ManualMode = false;
                await Task.Delay(1500);
            }
            else
            {
                Application.Current.Dispatcher.Invoke(
                    new Action(
                        () =>
                            DXMessageBox.Show(Application.Current.MainWindow, "There aren't any curves to download.",
                                "Attention", MessageBoxButton.OK,
                                MessageBoxImage.Warning)));
            }
        }


        /// <summary>
        /// Called when a device finishes a download. It raises the flag DownloadData polls and
        /// replaces curvevalue with the event's collection instead of copying the points into it.
        /// </summary>
        public void DataDownloadListener(object sender, DownloadDataEventArgs e)
        {
            isdownloaded = true;
            curvevalue = e.Data;
        }
        /// <summary>
        /// Called when a device download fails. Yes refreshes the device info and sends the same
        /// download command again, chosen by the failed message type, while DownloadData keeps
        /// waiting. No refreshes the info and sets stopdownload so the waiting loop returns. A
        /// message type other than the four listed gets no retry, so the wait goes on.
        /// </summary>
        public void DataDownloadErrorListener(object sender, DownloadDataErrorEventArgs e)
        {
            var results = DXMessageBox.Show("Data download error. Retry?", "Download Data Failed", MessageBoxButton.YesNo);
            switch (results)
            {
                case MessageBoxResult.Yes:
                    Connect.Select(e.Device).DeviceInfo(); //Updates the status
                    if (e.MessageType == "ReadForceData")
                    {
                        Connect.Select(e.Device).DownloadForceData();
                    }
                    else
                    if (e.MessageType == "ReadGyroData")
                    {
                        Connect.Select(e.Device).DownloadGyroData();
                    }
                    else
                    if (e.MessageType == "ReadPressureData")
                    {
                        Connect.Select(e.Device).DownloadPressureData();
                    }
                    else
                    if (e.MessageType == "ReadManualData")
                    {
                        Connect.Select(e.Device).DownloadManualData();
                        
                    }
                    break;
                case MessageBoxResult.No:
                    Connect.Select(e.Device).DeviceInfo(); //Updates the status
                    stopdownload = true;
                    break;
            }
        }

        public void Connect_DownloadDataReady(object sender, DownloadDataReadyArgs e)
        {
        }

        /// <summary>
        ///     Setup progress bar
        /// </summary>
        /// <param name="max">new maximum value for the progress bar</param>
        private void SetupProgess(int max)
        {
            // Runs on the dispatcher because the controls belong to the UI thread. Both controls
            // are looked up by name on each call, and nothing happens if either is missing. The
            // text always reads "Preparing... 0%" because Value has just been reset.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                var progressBar = Application.Current.MainWindow.FindName("downloadProgressBar") as System.Windows.Controls.ProgressBar;
                var progressBarTextBlock = Application.Current.MainWindow.FindName("progressBarTextBlock") as System.Windows.Controls.TextBlock;
                if (progressBar != null && progressBarTextBlock != null)
                {
                    progressBar.Maximum = max;
                    progressBar.Value = 0;
                    progressBarTextBlock.Text = "Preparing... " +
                                                (int) ((progressBar.Value/progressBar.Maximum)*100) + "%";
                }
            }));
        }
        /// <summary>
        ///     increment the progress bar and/or update the value
        /// </summary>
        /// <param name="increment">boolean to increment the progress bar</param>
        /// <param name="text">updated text for progress bare</param>
        private void UpdateProgess(bool increment, string text)
        {
            // The percentage is Value/Maximum times 100, truncated to an int and appended straight
            // after the text. For example, Value 2 of Maximum 6 gives 33.33, shown as
            // "Downloading...33%".
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                var progressBar = Application.Current.MainWindow.FindName("downloadProgressBar") as System.Windows.Controls.ProgressBar;
                var progressBarTextBlock = Application.Current.MainWindow.FindName("progressBarTextBlock") as System.Windows.Controls.TextBlock;
                if (progressBar != null && progressBarTextBlock != null)
                {
                    if (increment)
                    {
                        progressBar.Value++;
                    }
                    progressBarTextBlock.Text = text + (int) ((progressBar.Value/progressBar.Maximum)*100) + "%";
                }
            }));
        }

        #region Event Handlers

        /// <summary>
        /// Refilters the displayed measurements to the selected location whenever the location view
        /// model raises this event. The method is async void, so the raiser cannot observe
        /// exceptions from the filter.
        /// </summary>
        private async void OnChangeViewedMeasurements(object sender, EventArgs eventArgs)
        {
            await CompleteMeasurementsViewModel.FilterMeasurementsByLocation(LocationViewModel.SelectedLocation);
        }

        private async void LocationViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Choosing a location first clears the displayed measurements and both graph
            // collections on the UI thread. It then calls ViewNoLocations(true), marks the new
            // selection as viewed and refilters.
            if (e.PropertyName == "SelectedLocation")
            {
                // A null selection is ignored, which leaves the current list and graphs as they
                // are.
                if (LocationViewModel.SelectedLocation != null)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        CompleteMeasurementsViewModel.FilteredMeasurements.Clear();
                        CompleteMeasurementsViewModel.CurrentEZSpeedGraphData.Clear();
                        CompleteMeasurementsViewModel.CurrentEnergyGraphData.Clear();
                    }));
                    LocationViewModel.ViewNoLocations(true);
                    LocationViewModel.SelectedLocation.IsViewed = true;
                    await CompleteMeasurementsViewModel.FilterMeasurementsByLocation(LocationViewModel.SelectedLocation);
                }
            }
            else if (e.PropertyName == "VehicleInformation")
            {
                foreach (var cm in CompleteMeasurementsViewModel.CompleteMeasurements)
                    cm.UpdateVehicleInfo();
            }
            else if (e.PropertyName == "UpdateDatabase") //Edited locations or vehicles
                SaveDatabase();
        }

        #endregion


        /// <summary>
        ///     set the "current EZ Speed" graph unit
        /// </summary>
        public static void SetMainWindowDefaultEZSpeedUnit(EZUnits defaultUnits)
        {
            // Maps the units to a combo box index: Metric is 0, Imperial is 1 and Other is 2. The
            // custom units keep the default of 0, and an undefined enum value throws before any UI
            // work.
            var selectIndex = 0;
            switch (defaultUnits)
            {
                case EZUnits.Metric:
                    selectIndex = 0;
                    break;
                case EZUnits.Imperial:
                    selectIndex = 1;
                    break;
                case EZUnits.Other:
                    selectIndex = 2;
                    break;
                case EZUnits.CustomA:
                case EZUnits.CustomB:
                case EZUnits.CustomC:
                    break;
                default:
                    throw new ArgumentOutOfRangeException("defaultUnits", defaultUnits, null);
            }
            // The lookup result is cast directly and used, so a combo box with this name must
            // exist in the main window.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                var ezspeedUnitsCombobox = (ComboBoxEdit)Application.Current.MainWindow.FindName("ezspeedUnitsCombobox");
                ezspeedUnitsCombobox.SelectedIndex = selectIndex;
            }));
        }

        /// <summary>
        ///     connects (or disconnects) EZSpeed session
        /// </summary>
        /// <param name="enabled"></param>
        /// <returns></returns>
        public async Task ToggleSession(bool enabled)
        {
        }

        private void LiveForceDataRecieved(object sender, EventArgs eventArgs)
        {
        }

        public void ErrorListener(object sender, ErrorEventArgs e)
        {
        }

        public void CompleteMeasurementsViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Saves when the measurement view model raises "UpdateDatabase", unless a save is
            // already flagged. Because the check is outside the lock, SaveDatabase's lock is what
            // actually keeps saves one at a time.
            if (e.PropertyName == "UpdateDatabase")
            {
                if (!SavingDatabase)
                {
                    SaveDatabase();
                }
            }
        }

        private void EZDevices_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
        }

        public void OnMeasurement(object sender, MeasurementEventArgs e)
        {
        }

        /// <summary>
        ///     listener to handle updating the complete measurement if a new device is added to a location OR a device has been
        ///     removed from a location
        /// </summary>
        private void CompleteMeasurements_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only additions are passed on. Removals, moves and resets are ignored here.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                CompleteMeasurementsViewModel.AddMeasurementIfViewed(e);
            }
        }

        /// <summary>
        ///     listener to handle saving a new device measurement as a measurement object in the database
        /// </summary>
        public void DeviceMeasurements_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Holds the view model's measurement locker so that this handling does not overlap
            // other code taking the same lock. MeasurementInProgress is set to true on every call,
            // even for actions other than Add.
            lock (CompleteMeasurementsViewModel.MeasurementLocker)
            {
                CompleteMeasurementsViewModel.MeasurementInProgress = true;


                if (e.Action == NotifyCollectionChangedAction.Add)
                {
                    // When no location is active, the new device measurement is not recorded and
                    // only a modal message is shown, while the locker is still held.
                    if (!LocationViewModel.Locations.Any(m => m.IsActive))
                    {
                        DXMessageBox.Show("No Active Location");
                    }
                    else
                    {
                        // Passes the sender and the event on, together with every device whose
                        // session is active.
                        CompleteMeasurementsViewModel.MeasurementAddedFromDevice(sender, e,
                            Connect.Devices.Where(m => m.SessionActive == true));
                    }
                }
            }
        }

        public void ErrorEventArgs(object sender, ErrorEventArgs e)
        {
        }

        public void CurrentlySendingAndReceivingListener(object sender,
            CurrentlySendingAndReceivingChangedArgs e)
        {
        }

        /// <summary>
        ///     Delete specific measurement from favorites
        /// </summary>
        /// <param name="index">index of the measurement in the favorites list</param>
        /// <returns>task representing this action</returns>
        public Task DeleteMeasurement(int index)
        {
            // Runs on a worker thread. index refers to FilteredMeasurements as it stands when the
            // task runs. The three queries are deferred, so they are enumerated only inside the
            // dispatcher call, where the RemoveRange calls consume them. That call removes graph
            // points before the measurements themselves.
            return Task.Run(() =>
            {
                var cm = CompleteMeasurementsViewModel.FilteredMeasurements[index];

                var deletedCurveData = DataContext.CurveData.Where(m => m.CompleteMeasurementId == cm.Id);
                var deletedSpeeds = cm.Measurements.Where(m => m.Type == MeasurementType.EZForceTrackSpeed);

                var deletedEnergy = cm.Measurements.Where(m => m.Type == MeasurementType.EZForceTrackEnergy);


                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    DataContext.CurveData.RemoveRange(deletedCurveData);
                    CompleteMeasurementsViewModel.CurrentEZSpeedGraphData.RemoveRange(deletedSpeeds);
                    CompleteMeasurementsViewModel.CurrentEnergyGraphData.RemoveRange(deletedEnergy);
                    DataContext.Measurements.RemoveRange(cm.Measurements);
                    CompleteMeasurementsViewModel.FilteredMeasurements.Remove(cm);
                    // Removing the entity from the set's Local collection marks it for deletion in
                    // the context, the same as calling Remove on the set.
                    DataContext.CompleteMeasurements.Local.Remove(cm);
                }));

                // Saves once after all removals, from the worker thread, under SaveDatabase's
                // lock.
                SaveDatabase();
            });
        }

        /// <summary>
        ///     Delete specific location from the database
        /// </summary>
        /// <param name="index">index of the location in the list of locations</param>
        /// <returns></returns>
        public Task DeleteLocation(int index)
        {
            // Runs on a worker thread. index refers to Locations.Local when the task runs. Curve
            // points and complete measurements are collected first, and then view and context
            // removals are split between this thread and two dispatcher calls, ending with one
            // save.
            return Task.Run(() =>
            {
                var location = DataContext.Locations.Local[index];

                List<CompleteMeasurement> measurementsToDelete = new List<CompleteMeasurement>();
                List<CurveData> curvedataToDelete = new List<CurveData>();


                // Deferred queries over every measurement at this location. They are enumerated in
                // the dispatcher call below, before the location itself is removed.
                var deletedSpeeds = CompleteMeasurementsViewModel.Measurements.Where(
                    m => m.Location.Id == location.Id &&
                         m.Type == MeasurementType.EZForceTrackSpeed);
                var deletedEnergys = CompleteMeasurementsViewModel.Measurements.Where(
                    m => m.Location.Id == location.Id &&
                         m.Type == MeasurementType.EZForceTrackEnergy);
                try
                {
                    // Collects every complete measurement whose location matches, with its curve
                    // points. One with no readings has no location and matches none.
                    foreach (CompleteMeasurement cm in DataContext.CompleteMeasurements)
                    {
                        if (cm.GetLocation()?.Id == location.Id)
                        {
                            curvedataToDelete.AddRange(
                                DataContext.CurveData.Where(d => d.CompleteMeasurementId == cm.Id));
                            measurementsToDelete.Add(cm);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any exception during the search abandons the whole delete before anything is
                    // removed or saved, and the user is told.
                    Logger.Log("delete location", LogType.Error, e);
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                        DXMessageBox.Show("The door could not be deleted.", "Error", MessageBoxButton.OK,
                            MessageBoxImage.Error)));
                    return;
                }
                DataContext.CurveData.RemoveRange(curvedataToDelete);
                DataContext.CompleteMeasurements.RemoveRange(measurementsToDelete);
                try
                {
                    // Removes the vehicle when this location is its only one. Any exception here,
                    // such as one from a null vehicle, is swallowed so the delete goes on.
                    if (location.Vehicle.Locations.Count == 1) // if the only location the vehicle is in is being deleted
                        DataContext.Vehicles.Remove(location.Vehicle);
                }
                catch
                {
                }


                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    CompleteMeasurementsViewModel.CurrentEZSpeedGraphData.RemoveRange(deletedSpeeds);
                    CompleteMeasurementsViewModel.CurrentEnergyGraphData.RemoveRange(deletedEnergys);
                    // Iterates a copy made by ToList so that removing items does not break the
                    // enumeration. Every displayed measurement is removed from the view.
                    foreach (CompleteMeasurement measurement in CompleteMeasurementsViewModel.FilteredMeasurements.ToList())
                    {
                        if (CompleteMeasurementsViewModel.FilteredMeasurements.Contains(measurement))
                            CompleteMeasurementsViewModel.FilteredMeasurements.Remove(measurement);
                    }
                    DataContext.Locations.Remove(location);
                }));
                // After the location is removed, complete measurements left with no measurements
                // and measurements whose Location is null are cleaned up. Both queries are
                // deferred and are enumerated in the next dispatcher call.
                var emptyCompleteMeasurements =
                    CompleteMeasurementsViewModel.CompleteMeasurements.Where(
                        i => i.Measurements.Count == 0);
                var nullMeasurements =
                    CompleteMeasurementsViewModel.Measurements.Local.Where(m => m.Location == null);

                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    CompleteMeasurementsViewModel.Measurements.RemoveRange(nullMeasurements);
                    DataContext.CompleteMeasurements.RemoveRange(emptyCompleteMeasurements);
                }));

                SaveDatabase();
            });
        }


        /// <summary>
        ///     Save the current contents of the database
        /// </summary>
        public void SaveDatabase()
        {
            // Keeps SaveChanges to one thread at a time on DatabaseLock, the same lock
            // DownloadData takes while removing curve points. Both failure paths log a fatal error
            // and offer a restart. Yes saves session settings, starts a new instance and exits
            // with code 1. No keeps running with the changes still tracked, so the next
            // SaveChanges tries them again.
            lock (DatabaseLock)
                // only allow one thread at a time to save database
        {
            SavingDatabase = true;
            try
            {
                Console.WriteLine("saving database");
                DataContext.SaveChanges();
                Console.WriteLine("saved database");
            }
            catch (DbEntityValidationException e)
            {
                var log = new List<string>();
                foreach (var eve in e.EntityValidationErrors)
                {
                    // Each invalid entity gets a header line with the time, the entity type and
                    // its state, followed by one line per failed property.
                    log.Add(string.Format("{0}: Entity of type \"{1}\" in state \"{2}\" has the following validation errors:", DateTime.Now, eve.Entry.Entity.GetType().Name,
                        eve.Entry.State));

                    foreach (var ve in eve.ValidationErrors)
                    {
                        log.Add(string.Format("- Property: \"{0}\", Error: \"{1}\"", ve.PropertyName, ve.ErrorMessage));
                    }
                }

                if (e.InnerException != null)
                {
                    log.Add(e.InnerException.Message);
                }
                log.Add("\n\n");
                Logger.Log("db error 1", LogType.Fatal, e);

                    // Dispatcher.Invoke is synchronous, so a save on a worker thread blocks here,
                    // still holding the lock, until the dialog is closed.
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        var result = DXMessageBox.Show(Application.Current.MainWindow, "An error occured while writing to the database. Please restart to prevent data loss.\n\nRestart now?", "Error", MessageBoxButton.YesNo,
                            MessageBoxImage.Error);
                        if (result == MessageBoxResult.Yes)
                        {
                            App.SessionSettings.SaveSettings();
                            System.Windows.Forms.Application.Restart();
                            Environment.Exit(1);
                        }
                    }));
            }
            catch (Exception e)
            {
                Logger.Log("db error 2", LogType.Fatal, e);

                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        var result = DXMessageBox.Show(Application.Current.MainWindow, "An error occured while writing to the database. Please restart to prevent data loss.\n\nRestart now?", "Error", MessageBoxButton.YesNo,
                    MessageBoxImage.Error);
                        if (result == MessageBoxResult.Yes)
                        {
                            App.SessionSettings.SaveSettings();
                            System.Windows.Forms.Application.Restart();
                            Environment.Exit(1);
                        }
                    }));
                }
                // Cleared after the try/catch and still inside the lock, so SavingDatabase stays
                // true while a failure dialog is open.
                SavingDatabase = false;
            }
        }

        /// <summary>
        ///     Save the current contents of the database
        /// </summary>
        public Task SaveDatabaseAsync()
        {
            // Runs SaveDatabase on the thread pool. Callers still share the same lock and the same
            // SavingDatabase flag.
            return Task.Run(() => { SaveDatabase(); });
        }

        /// <summary>
        /// Writes the pressure curves of one complete measurement as side-by-side columns: a device
        /// name and value pair per device, then a time column taken from the first device. Devices
        /// are found through the measurement's pressure measurements by name, and each device's
        /// points are sorted by time. Rows are matched by index, so row i joins the i-th point of
        /// every device, and a device with fewer points than the first leaves its cells empty. An
        /// unknown id, or a measurement with no pressure devices, writes nothing.
        /// </summary>
        public Task ExportPressureData(bool isCsv, string path, Guid id)
        {
            return Task.Run(() =>
            {
                var completeMeasurement = DataContext.CompleteMeasurements.FirstOrDefault(cm => cm.Id == id);
                if (completeMeasurement != null)
                {
                    var pressureMeasurements =
                        completeMeasurement.Measurements.Select(m => m)
                            .Where(m => m.Device.Type == DeviceType.EZPressureTrack);
                    var pressureDevices =
                        pressureMeasurements.Select(u => u.Device.Name).Distinct().ToList();
                    var pressureData = new List<List<CurveData>>();
                    for (var i = 0; i < pressureDevices.Count(); i++)
                    {
                        pressureData.Add(
                            completeMeasurement.CurveData.Where(c => c.DeviceName.ToString() == pressureDevices[i])
                            .OrderBy(c => c.Time)
                            .ToList());
                    }
                    // With no pressure devices, no file is created or overwritten.
                    if (pressureData.Count == 0)
                        return;
                    if (isCsv)
                    {
                        try
                        {
                            using (
                                var streamWriter =
                                    new StreamWriter(new FileStream(path, FileMode.Create, FileAccess.Write,
                                        FileShare.Read)))
                            {
                                for (var i = 0; i < pressureDevices.Count; i++)
                                {
                                    // For two devices the header is
                                    // "device,pressureU,device,pressureU,time(ms)", where U is the
                                    // unit abbreviation from session settings, without
                                    // parentheses. The Excel header puts the unit in parentheses.
                                    streamWriter.Write("device,pressure" + Utility.GetUnitAbbrevation(App.SessionSettings.PressureUnits) + ",");
                                }
                                streamWriter.WriteLine("time(ms)");
                                // The first device sets the row count, and each row reads index i
                                // from every device's list; a device with fewer points leaves its
                                // fields empty.
                                for (var i = 0; i < pressureData[0].Count; i++)
                                {
                                    var csv = "";
                                    for (var j = 0; j < pressureDevices.Count; j++)
                                    {
                                        csv += pressureData[j].ElementAtOrDefault(i)?.DeviceName + "," + pressureData[j].ElementAtOrDefault(i)?.ActualValue + ",";
                                    }
                                    streamWriter.WriteLine(csv + pressureData[0][i].Time);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // Any failure while opening or writing the file is logged and reported
                            // as "Cannot create file."
                            Logger.Log("export pressure", LogType.Error, e);
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                                DXMessageBox.Show("Cannot create file.", "Error", MessageBoxButton.OK,
                                    MessageBoxImage.Error)));
                        }
                    }
                    else //Excel
                    {
                        // An existing file is deleted first; otherwise EPPlus would load that
                        // workbook and add the "Data" sheet to it.
                        var workbook = new FileInfo(path);

                        if (workbook.Exists)
                        {
                            File.Delete(workbook.FullName);
                        }

                        using (var package = new ExcelPackage(workbook))
                        {
                            var worksheet = package.Workbook.Worksheets.Add("Data");

                            // Columns use single letters only. Device j fills columns 2j and 2j+1,
                            // and the time column follows; for example, two devices fill A to D
                            // and time goes in E. The table fits at most 12 devices, which puts
                            // time in Y.
                            var alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ".ToCharArray();

                            var currentLetter = 0;
                            // Row 1 holds the bold headers. Data starts in row 2, so curve point i
                            // goes in row i + 2.
                            worksheet.Row(1).Style.Font.Bold = true;
                            for (var i = 0; i < pressureDevices.Count * 2; i += 2)
                            {
                                worksheet.Cells[alphabet[i] + "1"].Value = "device";
                                worksheet.Cells[alphabet[i + 1] + "1"].Value =
                                        "pressure(" + Utility.GetUnitAbbrevation(App.SessionSettings.PressureUnits) + ")";
                            }
                            worksheet.Cells[alphabet[pressureDevices.Count * 2] + "1"].Value = "time(ms)";

                            for (var i = 0; i < pressureData[0].Count; i++)
                            {
                                currentLetter = 0;
                                for (var j = 0; j < pressureDevices.Count; j++)
                                {
                                    worksheet.Cells[alphabet[currentLetter] + (i + 2).ToString()].Value = pressureData[j].ElementAtOrDefault(i)?.DeviceName;
                                    currentLetter++;
                                    worksheet.Cells[alphabet[currentLetter] + (i + 2).ToString()].Value = pressureData[j].ElementAtOrDefault(i)?.ActualValue;
                                    currentLetter++;
                                }
                                worksheet.Cells[alphabet[currentLetter] + (i + 2).ToString()].Value = pressureData[0][i].Time;
                            }
                            // Dimension covers every used cell, so all columns are sized to their
                            // content before saving.
                            worksheet.Cells[worksheet.Dimension.Address].AutoFitColumns();
                            package.Save();
                        }
                    }
                }
            });
        }

        /// <summary>
        /// The id only decides whether anything is exported. The data comes from the view model's
        /// current average force and speed graph lists, not from that measurement. Devices are
        /// taken from the force names. Each device's speed and force points are sorted by time and
        /// paired by index, and rows run to the longer list. For example, 3 force and 5 speed
        /// points give 5 rows, and the last two have empty force and time.
        /// </summary>
        public Task ExportEnergyData(bool isCsv, string path, Guid id)
        {
            return Task.Run(() =>
            {
                System.Collections.Generic.List<CurveData> speedData =
                    CompleteMeasurementsViewModel.CurrentSpeedAverageGraphData;
                System.Collections.Generic.List<CurveData> forceData =
                    CompleteMeasurementsViewModel.CurrentForceAverageGraphData;
                if (DataContext.CompleteMeasurements.FirstOrDefault(cm => cm.Id == id) != null)
                {
                    var energyDevices =
                        forceData.Select(u => u.DeviceName).Distinct().ToList();
                    if (isCsv)
                    {
                        try
                        {
                            using (
                                var streamWriter =
                                    new StreamWriter(new FileStream(path, FileMode.Create, FileAccess.Write,
                                        FileShare.Read)))
                            {
                                // The header units are fixed text. Unlike the pressure export,
                                // they do not come from session settings.
                                streamWriter.WriteLine("device,force(newtons),speed(m/s),time(ms)");
                            
                                    
foreach (var device in energyDevices)
                                {
                                    var listspeedData = speedData
                                            .Where(d => d.DeviceName == device)
                                            .OrderBy(p => p.Time)
                                            .ToList();
                                        var listforceData = forceData
                                            .Where(d => d.DeviceName == device)
                                            .OrderBy(p => p.Time)
                                            .ToList();

                                        // When one list runs out, ElementAtOrDefault returns null,
                                        // and the ?. gives a null value that the format writes as
                                        // an empty field.
                                        for (int i = 0; i < listspeedData.Count || i < listforceData.Count; i++)
                                        {
                                            var speed = listspeedData.ElementAtOrDefault(i)?.ActualValue;
                                            var force = listforceData.ElementAtOrDefault(i)?.ActualValue;
                                            var time = listforceData.ElementAtOrDefault(i)?.Time;

                                            streamWriter.WriteLine("{0},{1},{2},{3}", device, force, speed, time);
                                }
                                }
                            }
                        }



                        catch (Exception e)
                        {
                            Logger.Log("export energy", LogType.Error, e);

                            Application.Current.Dispatcher.Invoke(new Action(() =>
                                DXMessageBox.Show("Cannot create file.", "Error", MessageBoxButton.OK,
                                    MessageBoxImage.Error)));
                        }
                    }
                    else
                    {
                        // If deleting an existing file throws an IOException, the message is shown
                        // and workbook is set to null, which skips the Excel export.
                        var workbook = new FileInfo(path);

                        if (workbook.Exists)
                        {
                            try
                            {
                                File.Delete(workbook.FullName);
                            }
                            catch (IOException e)
                            {
                                workbook = null;
                                Application.Current.Dispatcher.Invoke(new Action(() =>
                                    DXMessageBox.Show(e.Message, "Error", MessageBoxButton.OK,
                                        MessageBoxImage.Error)));
                            }
                        }
                        if (workbook != null)
                        {
                            using (var package = new ExcelPackage(workbook))
                            {
                                var worksheet = package.Workbook.Worksheets.Add("Data");
                                // Devices are written one after another starting in row 2 under
                                // the bold header row, with one row per force and speed pair.
                                var rowIndex = 2;
                                worksheet.Row(1).Style.Font.Bold = true;
                                worksheet.Cells["a1"].Value = "device";
                                worksheet.Cells["b1"].Value = "force(newtons)";
                                worksheet.Cells["c1"].Value = "speed(m/s)";
                                worksheet.Cells["d1"].Value = "time(ms)";

                                foreach (var device in energyDevices)
                                {
                                    var listspeedData = speedData.Where(d => d.DeviceName == device)
                                        .OrderBy(p => p.Time)
                                        .ToList();
                                    var listforceData =
                                        forceData.Where(d => d.DeviceName == device)
                                            .OrderBy(p => p.Time)
                                            .ToList();
                                    for (var i = 0; i < listforceData.Count || i < listspeedData.Count; i++)
                                    {
                                        var speed = listspeedData.ElementAtOrDefault(i)?.ActualValue;
                                        var force = listforceData.ElementAtOrDefault(i)?.ActualValue;

                                        var forcetime = listforceData.ElementAtOrDefault(i)?.Time;


                                        worksheet.Cells["a" + rowIndex].Value = device;
                                        worksheet.Cells["b" + rowIndex].Value = force;
                                        worksheet.Cells["c" + rowIndex].Value = speed;
                                        worksheet.Cells["d" + rowIndex].Value = forcetime;

                                        rowIndex++;
                                    }
                                }
                                worksheet.Cells[worksheet.Dimension.Address].AutoFitColumns();
                                package.Save();
                            }
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Subscribes OnBarCodeReceived to the first scanner found. The result tells the caller
        /// whether no scanner was found, the lookup threw (which is logged), or the subscription
        /// succeeded. Each successful call adds another subscription.
        /// </summary>
        public Task<BarcodeScannerResult> ConnectBarcodeReader()
        {
            return Task.Run(() =>
            {
                try
                {
                    var barcodeScanner = MotorolaBarcodeScanner.Scanners.FirstOrDefault();
                    if (barcodeScanner != null)
                        barcodeScanner.OnBarCodeReceived += OnBarCodeReceived;
                    else
                        return BarcodeScannerResult.BarcodeScannerNotFound;
                }
                catch (Exception e)
                {
                    Logger.Log("scanner connect", LogType.Error, e);
                    return BarcodeScannerResult.BarcodeScannerFailed;
                }

                return BarcodeScannerResult.Success;
            });
        }

        /// <summary>
        /// Each scan creates a vehicle record from the barcode. It is given the selected location's
        /// name, or the literal "No Door Selected" when no location is selected. The window title
        /// is then refreshed, and any exception from that refresh is ignored.
        /// </summary>
        private void OnBarCodeReceived(object sender, BarcodeReceivedEventArgs e)
        {
            LocationViewModel?.CreateVehicle(
                LocationViewModel.SelectedLocation != null ? LocationViewModel.SelectedLocation.Name : "No Door Selected",
                e.Barcode, "", "", false);
            try
            {
                ((MainWindow)Application.Current.MainWindow).UpdateWindowTitle();
            }
            catch
            {
            }
        }

        public Task DisconnectBarcodeScanner()
        {
            return Task.Run(() =>
            {
            });
        }
    }
}
