/*
 * Groups readings from connected devices into complete records and feeds the results into the
 * collections that the graphs bind to. A record closes in one of three ways: every expected device
 * has reported, a device reports a second time, or the timer runs out. Device events build up
 * currentCompleteMeasurement. A closed record is added to the local cache of the
 * complete-measurement set, stamped with door and vehicle data, pushed into the speed and energy
 * graph collections, and announced with an "UpdateDatabase" change notification. The timer
 * callback closes its record on the UI thread, where device events arrive. The Task.Run work runs
 * off the UI thread, so every change to a bound collection goes through the application
 * Dispatcher. GraphCurves rebuilds the curve lists for a chosen record and derives moving averages
 * of force and speed from them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Entity;
using System.Linq;
using CalvoMex.Collections;
using CalvoMex.EZAnything;
using CalvoMex.EZAnything.Data;
using CalvoMex.EZAnything.Data.Models;
using CalvoMex.MVVM;
using MoreLinq;

namespace Audit.Data.ViewModels
{
    /// <summary>
    /// Owns only its timer; Dispose releases nothing else, so the DbSets and their context stay
    /// with the caller.
    /// </summary>
    public class CompleteMeasurementsViewModel : BindableBase, IDisposable
    {
        /// <summary>
        /// The constructor loads this set, so Measurements.Local holds every stored measurement,
        /// and the filter methods query that cache in memory.
        /// </summary>
        public DbSet<Measurement> Measurements; 

        /// <summary>
        /// Plain lists, so adding to or clearing them raises no collection-change events;
        /// GraphCurves assigns a new list here for a record with pressure readings.
        /// </summary>
        public List<CurveData> CurrentEZPressureGraphData { get; private set; }
        /// <summary>
        /// Force and Speed points of the selected record; this list is the only input of
        /// CalcEnergyAverageCurve.
        /// </summary>
        public List<CurveData> CurrentForceAndSpeedGraphData { get; private set; }
        public List<CurveData> CurrentForceAverageGraphData { get; private set; }
        public List<CurveData> CurrentSpeedAverageGraphData { get; private set; }
        /// <summary>
        /// EZ-type readings; AddMeasurementsToGraphs appends to it, while
        /// FilterSpeedGraphMeasurements replaces it with a new collection.
        /// </summary>
        public BulkObservableCollection<Measurement> CurrentEZSpeedGraphData { get; private set; }
        public BulkObservableCollection<Measurement> CurrentEnergyGraphData { get; private set; }
        public BulkObservableCollection<Measurement> CurrentKineticGraphData { get; private set; }
        /// <summary>
        /// Complete records whose door is viewed; the location filter methods add and remove
        /// records here as a door's IsViewed changes.
        /// </summary>
        public BulkObservableCollection<CompleteMeasurement> FilteredMeasurements { get; private set; }

        public ObservableCollection<CompleteMeasurement> CompleteMeasurements
        {
            // Returns the DbSet's Local view, so adding a record here puts it into the context as
            // Added and raises ObservableCollection events for the UI; nothing reaches the
            // database until the context is saved.
            get { return completeMeasurements.Local; }
        }

        /// <summary>
        /// The record still collecting readings, or null between records; the timer and device
        /// handlers write the field directly, so those changes raise no notification.
        /// </summary>
        public CompleteMeasurement CurrentCompleteMeasurement
        {
            get { return currentCompleteMeasurement; }
            set { SetValue(ref currentCompleteMeasurement, value); }
        }

        /// <summary>
        /// Set to a record's Id each time it is closed, which raises a change notification.
        /// </summary>
        public Guid LastCompleteMeasurementId
        {
            get { return lastCompleteMeasurementId; }
            set { SetValue(ref lastCompleteMeasurementId, value); }
        }

        public bool MeasurementInProgress
        {
            get { return measurementInProgress; }
            set { SetValue(ref measurementInProgress, value); }
        }

        private readonly DbSet<CompleteMeasurement> completeMeasurements;
        private readonly DbSet<CurveData> curveData;
        /// <summary>
        /// The grouping window: 5000 ms unless ChangeMeasurementTimeout sets another value. It
        /// starts with the first reading of a record, and on elapse the callback stops it and
        /// closes the record.
        /// </summary>
        private readonly System.Timers.Timer measurementTimer = new System.Timers.Timer(5000);
        private CompleteMeasurement currentCompleteMeasurement;
        private Guid lastCompleteMeasurementId;
        /// <summary>
        /// Device list from the most recent device event; the timer callback uses it to find active
        /// devices that sent nothing.
        /// </summary>
        private IEnumerable<EZSimpleDevice> latestConnectedDevices;
        private bool measurementInProgress;
        private double EnergyCount;
        /// <summary>
        /// Static, so it is shared across instances; the timer callback holds it while it closes a
        /// record.
        /// </summary>
        public static readonly object MeasurementLocker = new object();
        public static readonly object DownloadLocker = new object();

        public CompleteMeasurementsViewModel(DbSet<CompleteMeasurement> newCompleteMeasurements, DbSet<Measurement> newMeasurements, DbSet<CurveData> newCurveData)
        {
            Measurements = newMeasurements;
            // Load fills Measurements.Local, which the filter methods read without going back to
            // the database.
            Measurements.Load();
            this.curveData = newCurveData;
            completeMeasurements = newCompleteMeasurements;

            completeMeasurements.Load();
            currentCompleteMeasurement = null;
            lastCompleteMeasurementId = Guid.Empty;
            // AutoReset keeps the timer repeating, but every path that closes a record stops it
            // and a new record starts it again.
            measurementTimer.Elapsed += MeasurementTimerComplete;
            measurementTimer.AutoReset = true;
            CurrentEZPressureGraphData = new List<CurveData>();
            CurrentForceAndSpeedGraphData = new List<CurveData>();
            CurrentForceAverageGraphData = new List<CurveData>();
            CurrentSpeedAverageGraphData = new List<CurveData>();
            FilteredMeasurements = new BulkObservableCollection<CompleteMeasurement>();
            CurrentEZSpeedGraphData = new BulkObservableCollection<Measurement>();
            CurrentEnergyGraphData  =new BulkObservableCollection<Measurement>();
            CurrentKineticGraphData = new BulkObservableCollection<Measurement>();
        }

        public void Dispose()
        {
            measurementTimer.Dispose();
        }

        public void ChangeMeasurementTimeout(double seconds)
        {
            // Converts seconds to the timer's milliseconds, e.g. 7.5 gives 7500;
            // System.Timers.Timer throws ArgumentException for zero or negative intervals.
            measurementTimer.Interval = seconds*1000;
        }

        /// <summary>
        /// Rebuilds the EZ speed list from all cached readings of viewed doors; with activeOnly it
        /// also requires the door to be active.
        /// </summary>
        public void FilterSpeedGraphMeasurements(bool activeOnly)
        {
            if (activeOnly)
            {
                try
                {
                    // Any exception here is discarded, leaving the previous collection in place.
                    CurrentEZSpeedGraphData =
                        new BulkObservableCollection<Measurement>(Measurements.Local.Where(m => m.Location.IsActive && m.Location.IsViewed && m.Type == MeasurementType.EZ));
                }
                catch
                {
                }
            }
            else
            {
                CurrentEZSpeedGraphData =
                        new BulkObservableCollection<Measurement>(Measurements.Local.Where(m => m.Location.IsViewed && m.Type == MeasurementType.EZ));
            }
        }

        /// <summary>
        /// Same filtering as FilterSpeedGraphMeasurements, but for Energy-type readings and the
        /// energy graph collection.
        /// </summary>
        public void FilterEnergyGraphMeasurements(bool activeOnly)
        {
            if (activeOnly)
            {
                try
                {
                    CurrentEnergyGraphData =
                      new BulkObservableCollection<Measurement>(Measurements.Local.Where(m => m.Location.IsActive && m.Location.IsViewed && m.Type == MeasurementType.Energy));
                }
                catch
                {
                }
            }
            else
            {
                CurrentEnergyGraphData =
                      new BulkObservableCollection<Measurement>(Measurements.Local.Where(m => m.Location.IsViewed && m.Type == MeasurementType.Energy));
            }
        }

        public void FilterKineticGraphMeasurements(bool activeOnly)
        {
        }

        /// <summary>
        /// Keeps the new records whose GetLocation is non-null and viewed, then appends them in one
        /// AddRange; every item in NewItems must be a CompleteMeasurement or the cast throws.
        /// </summary>
        public void AddMeasurementIfViewed(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            var viewed = new List<CompleteMeasurement>();
            foreach (CompleteMeasurement completeMeasurement in e.NewItems)
            {
                var location = completeMeasurement.GetLocation();
                if (location != null && location.IsViewed)
                {
                    viewed.Add(completeMeasurement);
                }
            }
            
            // Invoke runs the append on the UI thread and blocks the caller until it finishes.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                FilteredMeasurements.AddRange(viewed);
            });
        }

        /// <summary>
        /// Splits a batch of readings into the speed graph (EZ) and the energy graph (Energy); each
        /// graph has its own session setting that limits it to the active door.
        /// </summary>
        public void AddMeasurementsToGraphs(List<Measurement> measurements)
        {
            if (measurements.Any(m => m.Type == MeasurementType.EZ))
            {
                if (App.SessionSettings.ShowActiveDoorOnlyInGraph)
                {
                    // Where is lazy, so this filter runs when AddRange enumerates it inside the
                    // dispatcher call, on the UI thread.
                    var addedMeasurements = measurements.Where(m => m.Type == MeasurementType.EZ && m.Location?.IsActive == true);
                    // Send is the highest dispatcher priority, so this append runs ahead of other
                    // queued UI work while the caller waits.
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        CurrentEZSpeedGraphData.AddRange(addedMeasurements);
                    }, System.Windows.Threading.DispatcherPriority.Send);
                }
                else
                {
                    var addedMeasurements = measurements.Where(m => m.Type == MeasurementType.EZ); 
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        CurrentEZSpeedGraphData.AddRange(addedMeasurements);
                    }, System.Windows.Threading.DispatcherPriority.Send);
                }
            }
            if (measurements.Any(m => m.Type == MeasurementType.Energy))
            {
                if (App.SessionSettings.ShowActiveDoorOnlyInEnergyGraph)
                {
                    var addedMeasurements = measurements.Where(m => m.Type == MeasurementType.Energy && m.Location?.IsActive == true);
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        CurrentEnergyGraphData.AddRange(addedMeasurements);
                    }, System.Windows.Threading.DispatcherPriority.Send);
                }
                else
                {
                    var addedMeasurements =
                        measurements.Where(m => m.Type == MeasurementType.Energy);
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        CurrentEnergyGraphData.AddRange(addedMeasurements);
                    }, System.Windows.Threading.DispatcherPriority.Send);
                }
            }
        }

        /// <summary>
        /// Same adding path as the viewed branch of FilterMeasurementsByLocation, but it runs on
        /// the caller's thread and does nothing for a null or unviewed location.
        /// </summary>
        public void InitializeMeasurements(Location location)
        {
            if (location != null && location.IsViewed)
            {
                // Queries the DbSet itself, so LINQ to Entities runs this in the database; a
                // record counts as belonging to the location of its first reading.
                var cm = completeMeasurements.Where(m => m.Measurements.Any() && location.Id == m.Measurements.FirstOrDefault().Location.Id).ToList();
                AddMeasurementsToGraphs(location.Measurements.ToList());
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                   FilteredMeasurements.AddRange(cm);
                });
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. A viewed location gets its records and readings added to
        /// the graphs; otherwise they are removed. Exceptions in both branches are logged.
        /// </summary>
        public System.Threading.Tasks.Task FilterMeasurementsByLocation(Location location)
        {
            return System.Threading.Tasks.Task.Run(() =>
            {
                if (location.IsViewed)
                {
                    try
                    {
                        var cm = completeMeasurements.Where(m => m.Measurements.Any() && location.Id == m.Measurements.FirstOrDefault().Location.Id).ToList();

                        AddMeasurementsToGraphs(location.Measurements.ToList());

                        System.Windows.Application.Current.Dispatcher.Invoke(() =>
                        {
                            FilteredMeasurements.AddRange(cm);
                        });
                    }
                    catch (Exception ex)
                    {
                        Logger.Log("show location", LogType.Error, ex);
                    }
                }
                else if (!location.IsViewed)
                {
                    // The database query runs before the dispatcher call, so the UI thread only
                    // does the removals.
                    var cm = completeMeasurements.Where(m => m.Measurements.Any() && location.Id == m.Measurements.FirstOrDefault().Location.Id).ToList();
                    try
                    {
                        System.Windows.Application.Current.Dispatcher.Invoke(() =>
                        {
                            // Both graph collections drop the location's readings; readings not
                            // present are simply not found.
                            CurrentEZSpeedGraphData.RemoveRange(location.Measurements.ToList());
                            CurrentEnergyGraphData.RemoveRange(location.Measurements.ToList());
                            FilteredMeasurements.RemoveRange(cm);
                        });
                    }
                    catch (Exception ex)
                    {
                        Logger.Log("hide location", LogType.Error, ex);
                    }
                }
            });
        }

        /// <summary>
        /// Fires on a thread-pool thread when the window ends before the record filled up, and
        /// passes itself to the UI thread, where device events arrive and take the same lock.
        /// There, under the lock, it stops the timer, notes active-session devices with no reading
        /// in the record, then closes the record the same way as the complete path. The warning is
        /// shown only after the lock is released.
        /// </summary>
        private void MeasurementTimerComplete(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (!System.Windows.Application.Current.Dispatcher.CheckAccess())
            {
                // The timer thread holds no lock while it waits, so it cannot block a device
                // event on the UI thread that waits for the lock.
                System.Windows.Application.Current.Dispatcher.Invoke(() => MeasurementTimerComplete(sender, e));
                return;
            }
            var deviceList = "";

            lock (MeasurementLocker)
            {
                if (currentCompleteMeasurement != null)
                {
                    try
                    {
                        measurementTimer.Stop();
                        var measuredDevices = currentCompleteMeasurement.Measurements.Select(m => m.Device.Name).ToList();
                        // Matches by device name; e.g. with active devices A, B and C and readings
                        // only from A, the list becomes "B, C, ".
                        foreach (var device in latestConnectedDevices.Where(d => d.SessionActive).Select(d => d.Name))
                        {
                            if (measuredDevices.FirstOrDefault(d2 => d2 == device) == null)
                            {
                                deviceList += device + ", ";
                            }
                        }
                        ////might have been set to null in MeasumentAddedFromDevice;
                        if (currentCompleteMeasurement != null)
                        {
                            // Door and vehicle fields are copied from the location of the record's
                            // first reading; without one, the complete path's placeholders are used.
                            if (currentCompleteMeasurement.GetLocation() != null)
                            {
                                currentCompleteMeasurement.Location = currentCompleteMeasurement.Measurements.FirstOrDefault().Location.Name;
                                currentCompleteMeasurement.Vin = currentCompleteMeasurement.Measurements.FirstOrDefault().Location.Vehicle.Vin;
                                currentCompleteMeasurement.Description = currentCompleteMeasurement.Measurements.FirstOrDefault().Location.Vehicle.Description;
                                currentCompleteMeasurement.Vehicle = currentCompleteMeasurement.Measurements.FirstOrDefault().Location.Vehicle.Name;
                            }
                            else
                            {
                                currentCompleteMeasurement.Location = "Default Door";
                                currentCompleteMeasurement.Vehicle = "Default Vehicle";
                            }
                            CompleteMeasurements.Add(currentCompleteMeasurement);
                            AddMeasurementsToGraphs(currentCompleteMeasurement.Measurements.ToList());

                            LastCompleteMeasurementId = currentCompleteMeasurement.Id;
                            currentCompleteMeasurement = null;

                            // "UpdateDatabase" is not a property of this class; it serves as a
                            // signal to whatever listens on PropertyChanged.
                            OnPropertyChanged("UpdateDatabase");
                        }

                        MeasurementInProgress = false;
                    }
                    catch (Exception ex)
                    {
                        // A failure is logged and the callback goes on; a non-empty device list is
                        // still shown.
                        Logger.Log("measuremennt timer", LogType.Error, ex);
                    }
                }
            }
            if (deviceList != "")
            {
                // Drops the trailing ", ", turning "B, C, " into "B, C".
                deviceList = deviceList.Substring(0, deviceList.Length - 2);
                // The message box is modal and runs on the UI thread, so the timer thread waits
                // until the user dismisses it.
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    DevExpress.Xpf.Core.DXMessageBox.Show("A measurement wasn't recieved from " + deviceList + ". Please take another measurement with all devices.", "Error", 
                        System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                });
            }
        }

        /// <summary>
        /// Handles new readings from devices. latestConnectedDevices is stored first so the timer
        /// sees the current device list. Only Add actions with items are processed.
        /// </summary>
        public void MeasurementAddedFromDevice(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e, IEnumerable<EZSimpleDevice> connectedDevices)
        {
            latestConnectedDevices = connectedDevices;
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add && e.NewItems.Count > 0)
            {
                // The first reading of a cycle creates the record and starts its window.
                if (currentCompleteMeasurement == null)
                {
                    currentCompleteMeasurement = new CompleteMeasurement(true);
                    measurementTimer.Start();
                    Console.WriteLine("cm started " + DateTime.Now);
                }

                foreach (Measurement measurement in e.NewItems)
                {
                    if (measurement.Device == null)
                    {
                        // A reading with no device ends processing of the whole batch, so it and
                        // any later readings in the batch join no record.
                        return;
                    }
                    if (measurement.Location == null)
                    {
                        // A reading without its own location inherits the location of its device.
                        measurement.Location = measurement.Device.Location;
                    }
                    // UWBBR devices and reference-mode devices may send several readings per
                    // record; any other device sending a second reading starts a new cycle.
                    if (measurement.Device.Type != CalvoMex.EZAnything.Data.DeviceType.UWBBR &&
                        measurement.Device.Mode != CalvoMex.EZAnything.Data.DeviceMode.Reference)
                    {
                        var existingMeasurementOfDevice = currentCompleteMeasurement.Measurements.FirstOrDefault(m => m.Device.Name == measurement.Device.Name);
                        if (existingMeasurementOfDevice != null)
                        {
                            // Closes the current record as it stands, with door and vehicle data,
                            // graph update and UpdateDatabase notification as the other paths, and
                            // opens a new one with a fresh window.
                            measurementTimer.Stop();
                            if (currentCompleteMeasurement.GetLocation() != null)
                            {
                                currentCompleteMeasurement.UpdateVehicleInfo();
                            }
                            else
                            {
                                currentCompleteMeasurement.Location = "Default Door";
                                currentCompleteMeasurement.Vehicle = "Default Vehicle";
                            }
                            CompleteMeasurements.Add(currentCompleteMeasurement);
                            LastCompleteMeasurementId = currentCompleteMeasurement.Id;
                            AddMeasurementsToGraphs(currentCompleteMeasurement.Measurements.ToList());
                            
                            currentCompleteMeasurement = null;
                            OnPropertyChanged("UpdateDatabase");
                            currentCompleteMeasurement = new CompleteMeasurement(true);
                            measurementTimer.Start();
                            Console.WriteLine("duplicate");
                        }
                    }
                    Console.WriteLine("m added");
                    // Ties the reading to the record by Id before it is added to the record.
                    measurement.CompleteMeasurementId = currentCompleteMeasurement.Id;
                    currentCompleteMeasurement.Measurements.Add(measurement);
                }
                // The number of readings that make the record complete.
                var totalMeasurementsToBeRecieved = 0.0;

                // Without a reference-mode reading, each connected device counts as one. With one,
                // an EnergyBackRest device counts three and any other device one, e.g. one
                // EnergyBackRest plus two other devices gives 3 + 1 + 1 = 5.
                if (!currentCompleteMeasurement.Measurements.Any(m => m.Device.Mode == CalvoMex.EZAnything.Data.DeviceMode.Reference))
                {
                    totalMeasurementsToBeRecieved = latestConnectedDevices.Count();
                }
                else
                {
                    foreach (var device in latestConnectedDevices)
                    {
                        if (device.Type == CalvoMex.EZAnything.Data.DeviceType.EnergyBackRest)
                        {
                            totalMeasurementsToBeRecieved += 3;
                        }
                        else
                        {
                            totalMeasurementsToBeRecieved += 1;
                        }

                    }
                }
                // The record closes only when pressure, energy and speed readings add up exactly
                // to the expected total; if the count passes the total, this never matches and the
                // timer closes the record instead.
                if ((currentCompleteMeasurement.GetNumberOfPressureMeasurements() + currentCompleteMeasurement.GetNumberOfEnergyMeasurements() + currentCompleteMeasurement.GetNumberOfSpeedMeasurements() == totalMeasurementsToBeRecieved)
                    && currentCompleteMeasurement != null)
                {
                    Console.WriteLine("cm done started " + DateTime.Now);
                    measurementTimer.Stop();
                    Console.WriteLine("cm done");
                    if (currentCompleteMeasurement.Measurements.FirstOrDefault().Location != null)
                    {
                        currentCompleteMeasurement.Location = currentCompleteMeasurement.Measurements.FirstOrDefault().Location.Name;
                        currentCompleteMeasurement.Vin = currentCompleteMeasurement.Measurements.FirstOrDefault().Location.Vehicle.Vin;
                        currentCompleteMeasurement.Description = currentCompleteMeasurement.Measurements.FirstOrDefault().Location.Vehicle.Description;
                        currentCompleteMeasurement.Vehicle = currentCompleteMeasurement.Measurements.FirstOrDefault().Location.Vehicle.Name;
                    }
                    else
                    {
                        // With no location on the first reading, placeholder names are used and
                        // Vin and Description are left unset.
                        currentCompleteMeasurement.Location = "Default Door";
                        currentCompleteMeasurement.Vehicle = "Default Vehicle";
                    }
                    LastCompleteMeasurementId = currentCompleteMeasurement.Id;
                    
                    // Added after LastCompleteMeasurementId is set and before the graphs are fed;
                    // the field is cleared last so the timer callback finds no record to close.
                    CompleteMeasurements.Add(currentCompleteMeasurement);
                    AddMeasurementsToGraphs(currentCompleteMeasurement.Measurements.ToList());
                    Console.WriteLine("id change " + DateTime.Now);
                    currentCompleteMeasurement = null;

                    OnPropertyChanged("UpdateDatabase");
                    MeasurementInProgress = false;
                    GC.Collect();
                }
            }
        }

        /// <summary>
        /// Runs CalcEnergyAverageCurve on a thread-pool thread; the average lists are complete once
        /// the task finishes.
        /// </summary>
        public System.Threading.Tasks.Task CalcEnergyAverageCurveAsync()
        {
            return System.Threading.Tasks.Task.Run(() =>
            {
                CalcEnergyAverageCurve();
            });
        }

        /// <summary>
        /// Builds a moving average for each force and speed point from up to the window size of
        /// points at and after it plus up to the window size at and before it, so the point itself
        /// counts twice. E.g. window 3 over 1,2,3,4,5: at index 0 it averages 1,2,3 and 1, giving
        /// 1.75; at index 2 it averages 3,4,5 and 3,2,1, giving 3.
        /// </summary>
        public void CalcEnergyAverageCurve()
        {
            // With a window of zero or less, the value list stays empty and Average throws
            // InvalidOperationException.
            var averageWindowSize    = App.SessionSettings.MovingAverageForceSpeed;
            CurrentForceAverageGraphData.Clear();
            CurrentSpeedAverageGraphData.Clear();
            // Sorting by Time makes index neighbours into time neighbours, which the window
            // depends on.
            List<CurveData> force   =  CurrentForceAndSpeedGraphData.Where(c => c.Type == CurveType.Force).OrderBy(c => c.Time).ToList();
            List<CurveData> speed   =  CurrentForceAndSpeedGraphData.Where(c => c.Type == CurveType.Speed).OrderBy(c => c.Time).ToList();

            for (var i = 0; i < force.Count(); i++)
            {
                List<double> toAvgForce = new List<double>();
                for (int k = 0; k < averageWindowSize; k++)
                {
                    // Near the ends the window is cut short, so edge averages use fewer points.
                    if (i + k < force.Count())
                    {
                        CurveData c = force.ElementAtOrDefault(i + k);
                        if (c != null)
                        {
                            toAvgForce.Add(c.RawValue);
                        }
                    }
                }

                for (int k = 0; k < averageWindowSize; k++)
                {
                    if (i - k >= 0)
                    {
                        CurveData c = force.ElementAtOrDefault(i - k);
                        if (c != null)
                        {
                            toAvgForce.Add(c.RawValue);
                        }
                    }
                }

                // Each average point keeps the time, device name and type of its centre point, and
                // takes Guid.Empty as its id.
                CurrentForceAverageGraphData.Add(new CurveData(Guid.Empty, toAvgForce.Average(), force[i].Time, force[i].DeviceName, force[i].Type));
            }

            // Same windowing as the force loop, applied to the speed points.
            for (var i = 0; i < speed.Count(); i++)
            {
                List<double> toAvgSpeed = new List<double>();
                for (int k = 0; k < averageWindowSize; k++)
                {
                    if (i + k < speed.Count())
                    {
                        CurveData c = speed.ElementAtOrDefault(i + k);
                        if (c != null)
                        {
                            toAvgSpeed.Add(c.RawValue);
                        }
                    }
                }

                for (int k = 0; k < averageWindowSize; k++)
                {
                    if (i - k >= 0)
                    {
                        var c = speed.ElementAtOrDefault(i - k);
                        if (c != null)
                        {
                            toAvgSpeed.Add(c.RawValue);
                        }
                    }
                }

                CurrentSpeedAverageGraphData.Add(new CurveData(Guid.Empty, toAvgSpeed.Average(), speed[i].Time, speed[i].DeviceName, speed[i].Type));
            }

        }

        /// <summary>
        /// Clears all four curve lists, then refills the pressure and force/speed lists from the
        /// CurveData of the record with this Id and recomputes the averages. An empty or unknown
        /// Id, or a record without curve data, leaves every list empty.
        /// </summary>
        public void GraphCurves(Guid id)
        {
            CurrentEZPressureGraphData.Clear();
            CurrentForceAndSpeedGraphData.Clear();
            CurrentSpeedAverageGraphData.Clear();
            CurrentForceAverageGraphData.Clear();
            if (id != Guid.Empty)
            {
                var cm = CompleteMeasurements.FirstOrDefault(m => m.Id == id);
                if (cm?.CurveData != null)
                {
                    Console.WriteLine("graphing");
                    if (cm.GetNumberOfPressureMeasurements() > 0)
                    {
                        CurrentEZPressureGraphData = cm.CurveData.Where(d => d.Type == CurveType.Pressure).ToList();
                    }
                    // Force and speed curves are shown for records with energy readings or with
                    // Kinetic, EZ or Prev readings.
                    if (cm.GetNumberOfEnergyMeasurements() > 0 || cm.Measurements.Any(m => m.Type == MeasurementType.Kinetic) || cm.Measurements.Any(m => m.Type == MeasurementType.EZ) || cm.Measurements.Any(m => m.Type == MeasurementType.Prev))
                    {
                        CurrentForceAndSpeedGraphData = cm.CurveData.Where(d => d.Type == CurveType.Force || d.Type == CurveType.Speed).ToList();
                        CalcEnergyAverageCurve();
                    }
                    // Blocks the calling thread for two seconds before returning.
                    System.Threading.Thread.Sleep(2000);
                    Console.WriteLine("Got values");
                }
            }
        }

        /// <summary>
        /// Runs GraphCurves on a thread-pool thread, so the two-second pause does not block the
        /// caller; the lists are filled by the time the task completes.
        /// </summary>
        public System.Threading.Tasks.Task GraphCurvesAsync(Guid id)
        {
            return System.Threading.Tasks.Task.Run(() =>
            {
                GraphCurves(id);
            });
        }
    }
}
