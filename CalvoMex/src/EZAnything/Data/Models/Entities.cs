using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Media.Imaging;
using CalvoMex.EZAnything.Data;
using CalvoMex.MVVM;

namespace CalvoMex.EZAnything.Data.Models
{
    /// <summary>
    /// A gauge as it is stored: serial number and kind, with what it announced about itself.
    /// </summary>
    public class EZDevice
    {
        public EZDevice()
        {
        }

        public EZDevice(string serial, DeviceType type, int firmwareVersion = 0, string name = "", string ipAddress = null,
            long? bluetoothAddress = null, Location location = null, UnitsOfMeasurement? units = null, DeviceMode? mode = null)
        {
            Serial = serial;
            Type = type;
            FirmwareVersion = firmwareVersion;
            // With no name, the device takes the label a gauge announces, e.g. "EZ Speed 7".
            Name = string.IsNullOrEmpty(name) ? "EZ " + type.ToString().Substring(2) + " " + serial : name;
            IpAddress = ipAddress;
            BluetoothAddress = bluetoothAddress ?? 0;
            Location = location;
            Units = units ?? default(UnitsOfMeasurement);
            Mode = mode ?? default(DeviceMode);
        }

        public int Id { get; set; }

        public string Serial { get; set; }

        public DeviceType Type { get; set; }

        public int FirmwareVersion { get; set; }

        public string Name { get; set; }

        public string IpAddress { get; set; }

        public long BluetoothAddress { get; set; }

        public Location Location { get; set; }

        public UnitsOfMeasurement Units { get; set; }

        public DeviceMode Mode { get; set; }
    }

    public class Vehicle : BindableBase
    {
        private bool isActive;
        private string name;
        private string vin;
        private string description;

        public Vehicle()
        {
            Id = Guid.NewGuid();
            Locations = new ObservableCollection<Location>();
        }

        public Vehicle(string name, string vin, string description) : this()
        {
            this.name = name;
            this.vin = vin;
            this.description = description;
        }

        public override string ToString()
        {
            return Name;
        }

        public Guid Id { get; set; }

        public string Name
        {
            get { return name; }
            set { SetValue(ref name, value); }
        }

        public string Vin
        {
            get { return vin; }
            set { SetValue(ref vin, value); }
        }

        public string Description
        {
            get { return description; }
            set { SetValue(ref description, value); }
        }

        public bool IsActive
        {
            get { return isActive; }
            set { SetValue(ref isActive, value); }
        }

        public virtual ObservableCollection<Location> Locations { get; set; }
    }

    public class Location : BindableBase
    {
        private bool isActive;
        private bool isViewed;
        private string name;

        public Location()
        {
            Id = Guid.NewGuid();
            Measurements = new ObservableCollection<Measurement>();
        }

        /// <summary>
        /// A door (or other place) of a vehicle; it joins the vehicle's locations.
        /// </summary>
        public Location(string name, Vehicle vehicle, DoorLocation door) : this()
        {
            this.name = name;
            Vehicle = vehicle;
            Door = door;
            vehicle?.Locations.Add(this);
        }

        public Guid Id { get; set; }

        public string Name
        {
            get { return name; }
            set { SetValue(ref name, value); }
        }

        public DoorLocation Door { get; set; }

        public bool IsActive
        {
            get { return isActive; }
            set { SetValue(ref isActive, value); }
        }

        public bool IsViewed
        {
            get { return isViewed; }
            set { SetValue(ref isViewed, value); }
        }

        public virtual Vehicle Vehicle { get; set; }

        public virtual ObservableCollection<Measurement> Measurements { get; set; }

        /// <summary>
        /// Marks, for each measurement type, the closed (or assumed closed) reading with the lowest value as the
        /// lowest closed one, and clears the mark on the others.
        /// </summary>
        public void UpdateLowestClosed()
        {
            foreach (var group in Measurements.GroupBy(m => m.Type))
            {
                var lowest = group.Where(m => m.IsClosed || m.IsAssumedClosed).OrderBy(m => m.ActualValue).FirstOrDefault();
                foreach (var m in group)
                {
                    m.IsLowestClosed = m == lowest;
                }
            }
        }
    }

    /// <summary>
    /// One reading of one gauge.
    /// </summary>
    public class Measurement
    {
        public Measurement()
        {
            Id = Guid.NewGuid();
            TimeStamp = DateTime.Now;
        }

        public Measurement(EZSimpleDevice device, double value, MeasurementType type, Location location) : this()
        {
            Device = device;
            RawValue = value;
            ActualValue = value;
            Type = type;
            Location = location;
            if (device != null)
            {
                EZDevice_Serial = device.SerialNumber;
                EZDevice_Type = device.Type;
                Units = device.Units;
                Door = device.Door;
            }
        }

        public Guid Id { get; set; }

        public Guid CompleteMeasurementId { get; set; }

        public DateTime TimeStamp { get; set; }

        /// <summary>
        /// The value as the gauge sent it.
        /// </summary>
        public double RawValue { get; set; }

        public double ActualValue { get; set; }

        public double RawHighestUnclosedValue { get; set; }

        public double LowestClosedValue { get; set; }

        /// <summary>
        /// The gauge saw the door close on this stroke.
        /// </summary>
        public bool IsClosed { get; set; }

        public bool IsAssumedClosed { get; set; }

        /// <summary>
        /// The lowest closing reading of its location (see Location.UpdateLowestClosed).
        /// </summary>
        public bool IsLowestClosed { get; set; }

        public MeasurementType Type { get; set; }

        public UnitsOfMeasurement Units { get; set; }

        /// <summary>
        /// Door the gauge was set to when it took the reading.
        /// </summary>
        public DoorLocation Door { get; set; }

        public string EZDevice_Serial { get; set; }

        public DeviceType EZDevice_Type { get; set; }

        public virtual Location Location { get; set; }

        public EZSimpleDevice Device { get; set; }
    }

    /// <summary>
    /// One point of a downloaded curve.
    /// </summary>
    public class CurveData
    {
        public CurveData()
        {
            Id = Guid.NewGuid();
        }

        public CurveData(Guid completeMeasurementId, double rawValue, double time, string deviceName, CurveType type) : this()
        {
            CompleteMeasurementId = completeMeasurementId;
            RawValue = rawValue;
            ActualValue = rawValue;
            GraphValue = rawValue;
            Time = time;
            DeviceName = deviceName;
            Type = type;
        }

        public Guid Id { get; set; }

        public Guid CompleteMeasurementId { get; set; }

        public double RawValue { get; set; }

        public double ActualValue { get; set; }

        /// <summary>
        /// Milliseconds from the start of the curve.
        /// </summary>
        public double Time { get; set; }

        public string DeviceName { get; set; }

        public CurveType Type { get; set; }

        /// <summary>
        /// Value as a graph shows it; not stored.
        /// </summary>
        public double GraphValue { get; set; }
    }

    /// <summary>
    /// The readings of all gauges for one stroke, with the curves downloaded for it.
    /// </summary>
    public class CompleteMeasurement : BindableBase
    {
        private bool showCurve;
        private bool hasCurveData;

        public CompleteMeasurement()
        {
            Measurements = new ObservableCollection<Measurement>();
            CurveData = new ObservableCollection<CurveData>();
        }

        /// <param name="newRecord">True for a new record: it gets a new Id and the current time.</param>
        public CompleteMeasurement(bool newRecord) : this()
        {
            if (newRecord)
            {
                Id = Guid.NewGuid();
                TimeStamp = DateTime.Now;
            }
        }

        public Guid Id { get; set; }

        public DateTime TimeStamp { get; set; }

        public string Location { get; set; }

        public string Vin { get; set; }

        public string Description { get; set; }

        public string Vehicle { get; set; }

        public bool ShowCurve
        {
            get { return showCurve; }
            set { SetValue(ref showCurve, value); }
        }

        public bool HasCurveData
        {
            get { return hasCurveData; }
            set { SetValue(ref hasCurveData, value); }
        }

        public virtual ObservableCollection<Measurement> Measurements { get; set; }

        public virtual ObservableCollection<CurveData> CurveData { get; set; }

        /// <summary>
        /// One of the readings closed the door; not stored.
        /// </summary>
        public bool IsClosed
        {
            get { return Measurements.Any(m => m.IsClosed); }
        }

        /// <summary>
        /// The location of the first reading, or null.
        /// </summary>
        public Location GetLocation()
        {
            return Measurements.FirstOrDefault()?.Location;
        }

        /// <summary>
        /// Copies location and vehicle details again from the first reading's location.
        /// </summary>
        public void UpdateVehicleInfo()
        {
            var location = GetLocation();
            if (location == null)
            {
                return;
            }
            Location = location.Name;
            if (location.Vehicle != null)
            {
                Vin = location.Vehicle.Vin;
                Description = location.Vehicle.Description;
                Vehicle = location.Vehicle.Name;
            }
        }

        public int GetNumberOfSpeedMeasurements()
        {
            return Measurements.Count(m => m.EZDevice_Type == DeviceType.EZSpeed);
        }

        public int GetNumberOfEnergyMeasurements()
        {
            return Measurements.Count(m => m.EZDevice_Type == DeviceType.EZEnergy || m.EZDevice_Type == DeviceType.EnergyBackRest);
        }

        public int GetNumberOfPressureMeasurements()
        {
            return Measurements.Count(m => m.EZDevice_Type == DeviceType.EZPressure);
        }
    }

    /// <summary>
    /// A vehicle model with its pictures; the pictures are not stored.
    /// </summary>
    public class Model
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public BitmapImage HoodImage { get; set; }

        public BitmapImage TrunkImage { get; set; }

        public BitmapImage LHFRImage { get; set; }

        public BitmapImage RHFRImage { get; set; }

        public BitmapImage LHRRImage { get; set; }

        public BitmapImage RHRRImage { get; set; }

        public BitmapImage VehicleImage { get; set; }
    }
}
