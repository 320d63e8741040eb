using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using CalvoMex.EZAnything.Data;
using CalvoMex.EZAnything.Data.Models;
using EZGauges;

namespace CalvoMex.EZAnything
{
    /// <summary>
    /// A gauge as the program sees it: what it announced (serial, kind, name), its connection and session state, the
    /// settings sent to it and waiting to be sent, and the readings of its current session.
    /// </summary>
    public class EZSimpleDevice : INotifyPropertyChanged
    {
        private InitializationStatus status;
        private string connectionStatus = "Disconnected";
        private bool sessionActive;
        private DeviceMode mode;
        private UnitsOfMeasurement units;
        private Location location;

        public EZSimpleDevice(ref EZDevice device) : this(device)
        {
        }

        internal EZSimpleDevice(Gauge gauge, DeviceType type, string ipAddress, long bluetoothAddress)
            : this(new EZDevice(gauge.Serial, type, 0, gauge.Name, ipAddress, bluetoothAddress))
        {
            Gauge = gauge;
        }

        private EZSimpleDevice(EZDevice device)
        {
            Device = device;
            mode = device.Mode;
            units = device.Units;
            location = device.Location;
            CurSessionMeasurements = new ObservableCollection<Measurement>();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The stored form of the gauge.
        /// </summary>
        public EZDevice Device { get; private set; }

        /// <summary>
        /// The gauge itself; null for a device rebuilt from stored readings.
        /// </summary>
        internal Gauge Gauge { get; set; }

        public string Name
        {
            get { return Device.Name; }
        }

        public string SerialNumber
        {
            get { return Device.Serial; }
        }

        public DeviceType Type
        {
            get { return Device.Type; }
        }

        /// <summary>
        /// Wi-Fi address; when set, ConnectToDevice reaches the gauge through it.
        /// </summary>
        public string IpAddress
        {
            get { return Device.IpAddress; }
            set { Device.IpAddress = value; }
        }

        /// <summary>
        /// Bluetooth address; 0 for none.
        /// </summary>
        public long BluetoothAddress
        {
            get { return Device.BluetoothAddress; }
            set { Device.BluetoothAddress = value; }
        }

        /// <summary>
        /// Connected and initialized.
        /// </summary>
        public bool IsActive
        {
            get { return Status == InitializationStatus.Initialized; }
        }

        public InitializationStatus Status
        {
            get { return status; }
            set { SetValue(ref status, value); }
        }

        /// <summary>
        /// "Disconnected", "Connecting" or "Connected".
        /// </summary>
        public string ConnectionStatus
        {
            get { return connectionStatus; }
            internal set { SetValue(ref connectionStatus, value); }
        }

        public bool SessionActive
        {
            get { return sessionActive; }
            set { SetValue(ref sessionActive, value); }
        }

        /// <summary>
        /// Mode the gauge holds (set by ConfigureDevice).
        /// </summary>
        public DeviceMode Mode
        {
            get { return mode; }
            internal set { SetValue(ref mode, value); }
        }

        /// <summary>
        /// Units the gauge holds (set by ConfigureDevice).
        /// </summary>
        public UnitsOfMeasurement Units
        {
            get { return units; }
            internal set { SetValue(ref units, value); }
        }

        /// <summary>
        /// Units set for the gauge: the ones waiting for ConfigureDevice, else the ones it holds.
        /// </summary>
        public UnitsOfMeasurement UnitsOfMeasurement
        {
            get { return PendingUnits ?? Units; }
        }

        /// <summary>
        /// Door the gauge was last told it measures.
        /// </summary>
        public DoorLocation Door { get; internal set; } = DoorLocation.None;

        /// <summary>
        /// Location the readings of this gauge belong to.
        /// </summary>
        public Location Location
        {
            get { return location; }
            set { SetValue(ref location, value); }
        }

        public bool ManualMode { get; internal set; }

        public ObservableCollection<Measurement> CurSessionMeasurements { get; internal set; }

        // Settings waiting for ConfigureDevice or a Send... call.
        internal DeviceMode? PendingMode { get; set; }

        internal UnitsOfMeasurement? PendingUnits { get; set; }

        internal Dictionary<string, double> PendingSettings { get; } = new Dictionary<string, double>();

        /// <summary>
        /// The measurement type of this gauge's readings.
        /// </summary>
        public MeasurementType MeasurementType
        {
            get
            {
                switch (Type)
                {
                    case DeviceType.EZEnergy:
                    case DeviceType.EnergyBackRest:
                        return MeasurementType.Energy;
                    case DeviceType.Kinetic:
                        return MeasurementType.Kinetic;
                    case DeviceType.EZPressure:
                        return MeasurementType.Peak;
                    default:
                        return MeasurementType.EZ;
                }
            }
        }

        public override string ToString()
        {
            return Name;
        }

        internal void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void SetValue<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (Equals(field, value))
            {
                return;
            }
            field = value;
            OnPropertyChanged(propertyName);
        }
    }
}
