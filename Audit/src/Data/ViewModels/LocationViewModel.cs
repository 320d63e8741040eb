/*
 * Keeps the audit's vehicles and their inspected locations in step with the Entity Framework local
 * caches, so that only one location and its vehicle are active at a time. The constructor loads
 * both sets and hooks change handlers on every location and vehicle. Activating a location,
 * whether from the UI or from CreateOrActivateLocation, runs through location_PropertyChanged,
 * which clears the other active flags and moves SelectedLocation. CreateVehicle finds or builds a
 * vehicle and then awaits CreateOrActivateLocation, which runs on the UI dispatcher.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using CalvoMex.EZAnything.Data;
using CalvoMex.EZAnything.Data.Models;
using CalvoMex.MVVM;
using MoreLinq;
using DevExpress.Xpf.Core;

namespace Audit.Data.ViewModels
{
    public class LocationViewModel : BindableBase
    {
        /// <summary>
        /// Raised only when a location that was not yet viewed becomes selected; it is not raised
        /// if nobody has subscribed.
        /// </summary>
        public EventHandler<EventArgs> OnChangeViewedMeasurements;
        private DbSet<Location> locations;
        private Location selectedLocation;

        public ObservableCollection<Location> Locations
        {
            // Exposes the context's tracked locations, so adding here queues an insert and fires
            // Locations_CollectionChanged.
            get { return locations.Local; }
        }

        public Location SelectedLocation
        {
            get { return selectedLocation; }
           
            set
            {
                // Held on the shared measurement lock so that the selection and the IsViewed flag
                // change as one step against any other code taking that lock.
                lock (CompleteMeasurementsViewModel.MeasurementLocker)
                {
                    SetValue(ref selectedLocation, value, propertyName: "SelectedLocation");
                    // Null, an already viewed location or no subscriber leaves the selection
                    // stored but raises nothing, so each location signals once until IsViewed is
                    // cleared again.
                    if (value == null || value.IsViewed || OnChangeViewedMeasurements == null) return;
                    value.IsViewed = true;
                    OnChangeViewedMeasurements(this, new EventArgs());
                }
            }
        }
        private DbSet<Vehicle> vehicles;

        public LocationViewModel() { }

        public LocationViewModel(DbSet<Location> newLocations, DbSet<Vehicle> newVehicles)
        {
            locations = newLocations;
            locations.Load();
            locations.Local.CollectionChanged += Locations_CollectionChanged;


            vehicles = newVehicles;
            vehicles.Load();

            locations.Include(l => l.Vehicle);
            locations.Include(l => l.Measurements);
            vehicles.Include(d => d.Locations);

            foreach (var location in Locations)
            {
                location.PropertyChanged += location_PropertyChanged;
            }

            foreach (var v in vehicles)
            {
                v.PropertyChanged += vehicle_PropertyChanged;
            }

            // Goes through the setter, so the first active location is marked viewed and may raise
            // OnChangeViewedMeasurements during construction.
            SelectedLocation = Locations.FirstOrDefault(l => l.IsActive);
        }

        void vehicle_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any vehicle property change is reported as VehicleInformation so that bound vehicle
            // details refresh.
            OnPropertyChanged("VehicleInformation");
        }

        private void Locations_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Locations added later get the same IsActive handler as those loaded in the
            // constructor, and removed ones are unhooked.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (var location in e.NewItems.Cast<Location>())
                {
                    location.PropertyChanged += location_PropertyChanged;
                }
            }
            if (e.Action != NotifyCollectionChangedAction.Remove) return;
            foreach (var location in e.OldItems.Cast<Location>())
            {
                location.PropertyChanged -= location_PropertyChanged;
            }
        }

        private void location_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var changedLocation = sender as Location;

            // Reacts only to a location turning active; clearing IsActive on the others below
            // re-enters this handler but returns here, which stops recursion.
            if ((e.PropertyName != "IsActive") || (changedLocation == null) ||  !changedLocation.IsActive) return;
            foreach (var v in vehicles.Local)
            {
                v.IsActive = false;
            }
            foreach (var l in Locations.Where(l => l.Id != changedLocation.Id))
            {
                l.IsActive = false;
                l.IsViewed = false;
            }
            // The vehicle that owns the new active location becomes the only active vehicle.
            changedLocation.Vehicle.IsActive = true;
            SelectedLocation = changedLocation;
        }


        public void ViewAllLocations()
        {
            foreach (var location in Locations)
            {
                location.IsViewed = true;
            }
        }

        public void ViewNoLocations(bool silent)
        {
            foreach (var location in Locations)
            {
                location.IsViewed = false;
            }
        }

        /// <summary>
        /// Placeholder menu entries fall back to the left front door, and a vehicle is matched by
        /// VIN unless newVehicleBtn forces a new one.
        /// </summary>
        public async Task CreateVehicle(string doorMenuSelection, string vin = "", string name = "", string description = "", bool newVehicleBtn = false)
        {
            var locationName = doorMenuSelection;
            if (locationName == "No Door Selected" || locationName == "NewVehicle")
            {
                locationName = "Left Front Door";
            }

            var currentVehicle = vehicles.Local.FirstOrDefault(veh => veh.Vin == vin);
            if (newVehicleBtn)
            {
                currentVehicle = null;
            }


            if (currentVehicle == null)
            {
                // Without a name, the vehicle is numbered one past the highest three-digit suffix
                // after the ten-character NewVehicle prefix; for example NewVehicle007 gives
                // NewVehicle008. A suffix that does not parse counts as the vehicle count plus one.
                // Vehicles not saved yet count too.
                if (name == "")
                {
                    var i = 1;
                    foreach (var vehicle in vehicles.Local)
                        if (vehicle.Name.Contains("NewVehicle"))
                        {
                            try
                            {
                                if (Convert.ToInt32(vehicle.Name.Substring(10, 3)) + 1 > i)
                                {
                                    i = Convert.ToInt32(vehicle.Name.Substring(10, 3)) + 1;
                                }
                            }
                            catch (Exception)
                            {
                                i = Math.Max(i, vehicles.Local.Count + 1);
                            }
                        }
                    currentVehicle = new Vehicle("NewVehicle" + i.ToString().PadLeft(3, '0'), vin, description);
                }
                else
                {
                    currentVehicle = new Vehicle(name, vin, description);
                }
                vehicles.Add(currentVehicle);
            }

            foreach (var v in vehicles.Local)
            {
                v.IsActive = false;
            }
            vehicles.Where(v => v.IsActive).ForEach(v => v.IsActive = false);
            currentVehicle.IsActive = true;

            // Clearing the selection raises nothing, because the setter returns on null.
            SelectedLocation = null;

            await CreateOrActivateLocation(locationName);
        }

        /// <summary>
        /// Runs on the UI dispatcher, where the context, the bound collection and the selection
        /// belong; the dispatcher calls inside run at once there.
        /// </summary>
        public Task<Result> CreateOrActivateLocation(string name)
        {
            return Application.Current.Dispatcher.InvokeAsync(() =>
            {
                if (vehicles.Local.Any())
                {
                    var vehicle = vehicles.Local.FirstOrDefault(v => v.IsActive);
                    if (vehicle != null)
                    {
                        var location = vehicle.Locations.FirstOrDefault(l => l.Name == name);
                        if (location == null)
                        {
                            // Names outside the six known ones keep DoorLocation.NoneSelected.
                            var doorLoc = DoorLocation.NoneSelected;
                            if (name == "Left Front Door")
                            {
                                doorLoc = DoorLocation.LeftFront;
                            }
                            else if (name == "Left Rear Door")
                            {
                                doorLoc = DoorLocation.LeftRear;
                            }
                            else if (name == "Right Front Door")
                            {
                                doorLoc = DoorLocation.RightFront;
                            }
                            else if (name == "Right Rear Door")
                            {
                                doorLoc = DoorLocation.RightRear;
                            }
                            else if (name == "Hood")
                            {
                                doorLoc = DoorLocation.Hood;
                            }
                            else if (name == "Trunk")
                            {
                                doorLoc = DoorLocation.Trunk;
                            }
                            location = new Location(name, vehicle, doorLoc);

                            Application.Current.Dispatcher.Invoke((Action)delegate {
                                // Adding through the dispatcher hooks location_PropertyChanged on
                                // the new location before it is activated below.
                                Locations.Add(location);
                            });

                            // Raised so that listeners know a new location is waiting to be saved.
                            OnPropertyChanged("UpdateDatabase");
                        } else if (vehicle.Locations.FirstOrDefault(l => l.Name == name) != null)
                        {
                            location = vehicle.Locations.FirstOrDefault(l => l.Name == name);
                        }

                        foreach (var l in Locations.Where(l => l.Id != location.Id))
                        {
                            l.IsActive = false;
                        }
                       
                        // Setting IsActive fires location_PropertyChanged, which activates this
                        // location's vehicle and selects it; IsViewed and SelectedLocation are
                        // then set directly.
                        location.IsActive = true;
                        location.IsViewed = true;
                        SelectedLocation = location;
                        return Result.Success;
                    }
                    // Code 01 means vehicles exist but none is active.
                    Application.Current.Dispatcher.Invoke((Action)delegate {
                        DXMessageBox.Show("Please add a vehicle to proceed.", "No Active Vehicle (01)", MessageBoxButton.OK, MessageBoxImage.Hand);
                    });

                    return Result.Failure;
                }

                // Code 02 means no vehicle has been loaded or added.
                Application.Current.Dispatcher.Invoke((Action)delegate
                {
                    DXMessageBox.Show("Please add a vehicle to proceed.", "No Active Vehicle (02)", MessageBoxButton.OK, MessageBoxImage.Hand);
                });
                
                return Result.Failure;
            }).Task;
        }
    }
}
