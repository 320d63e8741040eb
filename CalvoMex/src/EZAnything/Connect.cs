using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CalvoMex.EZAnything.Data;
using CalvoMex.EZAnything.Data.Models;
using EZGauges;

namespace CalvoMex.EZAnything
{
    /// <summary>
    /// The hub for the gauges: finds and connects them, keeps the list of known devices, and sends commands to the
    /// devices chosen by the last Select call. Events report readings, readiness, session ends and curve downloads.
    /// Events are raised synchronously through the SynchronizationContext that was current when the hub was created
    /// (a window's thread), and directly when there was none.
    /// </summary>
    public class Connect : INotifyPropertyChanged
    {
        public const string ReadForceData = "ReadForceData";
        public const string ReadGyroData = "ReadGyroData";
        public const string ReadPressureData = "ReadPressureData";
        public const string ReadManualData = "ReadManualData";

        private List<EZSimpleDevice> devicesSelected = new List<EZSimpleDevice>();

        private readonly SynchronizationContext context = SynchronizationContext.Current;

        /// <param name="usb">Look for gauges on USB.</param>
        /// <param name="wifi">Look for gauges on Wi-Fi.</param>
        /// <param name="bluetooth">Look for gauges over Bluetooth.</param>
        /// <param name="autoConnect">Connect found gauges at once.</param>
        /// <param name="connectionAttempts">Tries per connection.</param>
        /// <param name="productChecker">The licence checker of the program that uses the gauges.</param>
        public Connect(bool usb, bool wifi, bool bluetooth, bool autoConnect, int connectionAttempts, object productChecker)
        {
            Usb = usb;
            Wifi = wifi;
            Bluetooth = bluetooth;
            AutoConnect = autoConnect;
            ConnectionAttempts = connectionAttempts;
            ProductChecker = productChecker;
            Devices = new ObservableCollection<EZSimpleDevice>();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler<MeasurementEventArgs> Measurement;

        public event NotifyCollectionChangedEventHandler MeasurementsOnCollectionChanged;

        public event EventHandler<ErrorEventArgs> Error;

        public event EventHandler<ReadyEventArgs> Ready;

        public event EventHandler<SessionEndEventArgs> SessionEnd;

        public event EventHandler<CurrentlySendingAndReceivingChangedArgs> CurrentlySendingAndReceivingChanged;

        public event EventHandler<DownloadDataEventArgs> DataDownloaded;

        public event EventHandler<DownloadDataErrorEventArgs> DataDownloadedError;

        public event EventHandler<DownloadDataReadyArgs> DataDownloadedReady;

        public event EventHandler<DownloadDataZeroEventArgs> DataDownloadedZero;

        public bool Usb { get; private set; }

        public bool Wifi { get; private set; }

        public bool Bluetooth { get; private set; }

        public bool AutoConnect { get; private set; }

        public int ConnectionAttempts { get; private set; }

        public object ProductChecker { get; private set; }

        /// <summary>
        /// Every gauge found or added.
        /// </summary>
        public ObservableCollection<EZSimpleDevice> Devices { get; private set; }

        public List<EZSimpleDevice> DevicesConnected
        {
            get { return Devices.Where(d => d.ConnectionStatus == "Connected").ToList(); }
        }

        /// <summary>
        /// A copy of the current selection; Select(DevicesSelected) restores it later.
        /// </summary>
        public List<EZSimpleDevice> DevicesSelected
        {
            get { return devicesSelected.ToList(); }
        }

        #region Finding gauges

        /// <summary>
        /// Adds the Bluetooth gauges in range that are not known yet.
        /// </summary>
        public Task SearchForBluetoothDevices()
        {
            bool added = false;
            foreach (var found in GaugeRange.SearchBluetooth())
            {
                if (Devices.Any(d => d.Gauge == found.Value))
                {
                    continue;
                }
                Devices.Add(new EZSimpleDevice(found.Value, TypeOf(found.Value), null, found.Key));
                added = true;
            }
            if (added)
            {
                OnPropertyChanged("DeviceList");
            }
            return Task.FromResult(0);
        }

        /// <summary>
        /// Adds the gauge at a Wi-Fi address and connects to it. With no gauge there, Error is raised.
        /// </summary>
        public void CreateAndConnectToWifiDevice(string address)
        {
            var gauge = GaugeRange.AtAddress(address);
            if (gauge == null)
            {
                OnError(null, "No device answers at " + address);
                return;
            }
            var device = Devices.FirstOrDefault(d => d.Gauge == gauge);
            if (device == null)
            {
                device = new EZSimpleDevice(gauge, TypeOf(gauge), address, 0);
                Devices.Add(device);
                OnPropertyChanged("DeviceList");
            }
            var selected = DevicesSelected;
            Select(device).ConnectToDevice();
            Select(selected);
        }

        /// <summary>
        /// Forgets a saved gauge: it is disconnected and leaves Devices.
        /// </summary>
        public void SavedDevicesRemove(EZSimpleDevice device)
        {
            if (device == null)
            {
                return;
            }
            var selected = DevicesSelected;
            Select(device).DisconnectFromDevice(true);
            selected.Remove(device);
            Select(selected);
        }

        private static DeviceType TypeOf(Gauge gauge)
        {
            DeviceType type;
            return Enum.TryParse(gauge.Kind, true, out type) ? type : DeviceType.None;
        }

        #endregion

        #region Selection

        /// <summary>
        /// The following commands reach only this device.
        /// </summary>
        public Connect Select(EZSimpleDevice device)
        {
            devicesSelected = device == null ? new List<EZSimpleDevice>() : new List<EZSimpleDevice> { device };
            return this;
        }

        /// <summary>
        /// The following commands reach only these devices.
        /// </summary>
        public Connect Select(IEnumerable<EZSimpleDevice> devices)
        {
            devicesSelected = devices == null ? new List<EZSimpleDevice>() : devices.Where(d => d != null).ToList();
            return this;
        }

        #endregion

        #region Connection

        public Connect ConnectToDevice()
        {
            foreach (var device in DevicesSelected)
            {
                device.ConnectionStatus = "Connecting";
                device.Status = InitializationStatus.Initializing;
                // The gauge is reached through the Wi-Fi address when there is one, else over Bluetooth.
                var gauge = !string.IsNullOrEmpty(device.IpAddress) ? GaugeRange.AtAddress(device.IpAddress)
                    : device.BluetoothAddress != 0 ? GaugeRange.AtBluetooth(device.BluetoothAddress) : device.Gauge;
                if (gauge != null && device.Gauge != null && gauge != device.Gauge)
                {
                    device.Gauge.ReadingTaken -= Gauge_ReadingTaken;
                }
                device.Gauge = gauge;
                if (gauge == null)
                {
                    device.ConnectionStatus = "Disconnected";
                    device.Status = InitializationStatus.Uninitialized;
                    OnError(device, "Device not found");
                    continue;
                }
                gauge.ReadingTaken -= Gauge_ReadingTaken;
                gauge.Open();
                gauge.ReadingTaken += Gauge_ReadingTaken;
                device.CurSessionMeasurements.CollectionChanged -= CurSessionMeasurements_CollectionChanged;
                device.CurSessionMeasurements.CollectionChanged += CurSessionMeasurements_CollectionChanged;
                device.Mode = (DeviceMode)gauge.Mode;
                device.Units = (UnitsOfMeasurement)gauge.Units;
                device.ConnectionStatus = "Connected";
                device.Status = InitializationStatus.Initialized;
                OnPropertyChanged("DeviceAdded");
                OnPropertyChanged("DeviceList");
                // The gauge has reported its configuration: it is ready to be configured.
                OnReady(device, ReadyType.Configuration);
            }
            return this;
        }

        /// <param name="remove">Also forget the device (it leaves Devices).</param>
        public Connect DisconnectFromDevice(bool remove)
        {
            foreach (var device in DevicesSelected)
            {
                var gauge = device.Gauge;
                if (gauge != null)
                {
                    gauge.ReadingTaken -= Gauge_ReadingTaken;
                    gauge.Close();
                }
                device.CurSessionMeasurements.CollectionChanged -= CurSessionMeasurements_CollectionChanged;
                device.SessionActive = false;
                device.ConnectionStatus = "Disconnected";
                device.Status = InitializationStatus.Uninitialized;
                OnPropertyChanged("DeviceUninitialized");
                if (remove)
                {
                    Devices.Remove(device);
                }
                OnPropertyChanged("DeviceList");
            }
            return this;
        }

        /// <summary>
        /// Asks the gauges for their state and updates Status, ConnectionStatus, Mode and Units.
        /// </summary>
        public Connect DeviceInfo()
        {
            foreach (var device in DevicesSelected)
            {
                var gauge = device.Gauge;
                if (gauge != null && gauge.Connected)
                {
                    device.Mode = (DeviceMode)gauge.Mode;
                    device.Units = (UnitsOfMeasurement)gauge.Units;
                    device.ConnectionStatus = "Connected";
                    device.Status = InitializationStatus.Initialized;
                }
                else
                {
                    device.ConnectionStatus = "Disconnected";
                    device.Status = InitializationStatus.Uninitialized;
                }
            }
            return this;
        }

        #endregion

        #region Settings

        public Connect SetMode(DeviceMode mode)
        {
            DevicesSelected.ForEach(d => d.PendingMode = mode);
            return this;
        }

        public Connect SetUnitsOfMeasurement(UnitsOfMeasurement units)
        {
            DevicesSelected.ForEach(d => d.PendingUnits = units);
            return this;
        }

        public Connect SetUpperTolerance(double value)
        {
            return SetPending("UpperTolerance", value);
        }

        public Connect SetLowerTolerance(double value)
        {
            return SetPending("LowerTolerance", value);
        }

        public Connect SetUpperWarning(double value)
        {
            return SetPending("UpperWarning", value);
        }

        public Connect SetLowerWarning(double value)
        {
            return SetPending("LowerWarning", value);
        }

        public Connect SetGapTolerance(double value)
        {
            return SetPending("GapTolerance", value);
        }

        public Connect SetMaxAngle(double value)
        {
            return SetPending("MaxAngle", value);
        }

        public Connect SetRadiusofCurvature(double value)
        {
            return SetPending("RadiusOfCurvature", value);
        }

        public Connect SetAngleforSpeed(double value)
        {
            return SetPending("AngleForSpeed", value);
        }

        private Connect SetPending(string setting, double value)
        {
            DevicesSelected.ForEach(d => d.PendingSettings[setting] = value);
            return this;
        }

        /// <summary>
        /// Sends the upper and lower tolerances and warnings, max angle, angle for speed and radius of curvature set before.
        /// </summary>
        public Connect SendTolerances()
        {
            return SendSettings("UpperTolerance", "LowerTolerance", "UpperWarning", "LowerWarning", "MaxAngle", "AngleForSpeed", "RadiusOfCurvature");
        }

        /// <summary>
        /// Sends the upper tolerance and upper warning; a value given here replaces the upper tolerance set before.
        /// </summary>
        public Connect SendUpperTolerance(double? value)
        {
            if (value.HasValue)
            {
                SetUpperTolerance(value.Value);
            }
            return SendSettings("UpperTolerance", "UpperWarning");
        }

        public Connect SendGapTolerance()
        {
            return SendSettings("GapTolerance");
        }

        /// <summary>
        /// Sends the speed and force units of a gauge that shows both.
        /// </summary>
        public Connect SendMultiUnits(UnitsOfMeasurement speedUnits, UnitsOfMeasurement forceUnits)
        {
            SetPending("SpeedUnits", (int)speedUnits);
            SetPending("ForceUnits", (int)forceUnits);
            return SendSettings("SpeedUnits", "ForceUnits");
        }

        private Connect SendSettings(params string[] settings)
        {
            foreach (var device in DevicesSelected)
            {
                Send(device, gauge =>
                {
                    foreach (var setting in settings)
                    {
                        double value;
                        if (device.PendingSettings.TryGetValue(setting, out value))
                        {
                            gauge.Set(setting, value);
                        }
                    }
                });
            }
            return this;
        }

        /// <summary>
        /// Sends everything set before (mode, units, tolerances, angles).
        /// </summary>
        public Connect ConfigureDevice()
        {
            foreach (var device in DevicesSelected)
            {
                bool sent = Send(device, gauge =>
                {
                    gauge.Configure((int)(device.PendingMode ?? device.Mode), (int)(device.PendingUnits ?? device.Units));
                    foreach (var setting in device.PendingSettings)
                    {
                        gauge.Set(setting.Key, setting.Value);
                    }
                });
                if (!sent)
                {
                    continue;
                }
                device.PendingMode = null;
                device.PendingUnits = null;
                var modeChanged = device.Mode != (DeviceMode)device.Gauge.Mode;
                var unitsChanged = device.Units != (UnitsOfMeasurement)device.Gauge.Units;
                device.Mode = (DeviceMode)device.Gauge.Mode;
                device.Units = (UnitsOfMeasurement)device.Gauge.Units;
                if (modeChanged)
                {
                    OnPropertyChanged("Mode");
                }
                if (unitsChanged)
                {
                    OnPropertyChanged("Units");
                }
            }
            return this;
        }

        #endregion

        #region Doors and sessions

        /// <summary>
        /// Tells the gauges which door they measure and which door code they return.
        /// </summary>
        public Connect SendVehicle(DoorLocation door, DoorLocation returnDoor)
        {
            foreach (var device in DevicesSelected)
            {
                if (Send(device, gauge => gauge.SetDoor((int)door, (int)returnDoor)))
                {
                    device.Door = door;
                }
            }
            return this;
        }

        /// <summary>
        /// Shows a door on the gauges' displays.
        /// </summary>
        public Connect DisplayDoors(DoorLocation door)
        {
            foreach (var device in DevicesSelected)
            {
                Send(device, gauge => gauge.Set("DisplayDoor", (int)door));
            }
            return this;
        }

        /// <summary>
        /// Makes a door the one the gauges measure.
        /// </summary>
        public Connect ActivateDoor(DoorLocation door)
        {
            return SendVehicle(door, door);
        }

        public Connect TriggerManualMode(bool on)
        {
            foreach (var device in DevicesSelected)
            {
                if (Send(device, gauge => gauge.Set("ManualMode", on ? 1 : 0)))
                {
                    device.ManualMode = on;
                }
            }
            return this;
        }

        public Connect StartSession()
        {
            foreach (var device in DevicesSelected)
            {
                if (!Send(device, gauge => gauge.StartSession()) || !device.Gauge.SessionActive)
                {
                    continue;
                }
                // A new session starts an empty reading list.
                device.CurSessionMeasurements.CollectionChanged -= CurSessionMeasurements_CollectionChanged;
                device.CurSessionMeasurements = new ObservableCollection<Measurement>();
                device.CurSessionMeasurements.CollectionChanged += CurSessionMeasurements_CollectionChanged;
                device.SessionActive = true;
                OnPropertyChanged("SessionActive");
                OnReady(device, ReadyType.Session);
            }
            return this;
        }

        public Connect EndSession()
        {
            foreach (var device in DevicesSelected)
            {
                Send(device, gauge => gauge.EndSession());
                device.SessionActive = false;
                device.ManualMode = false;
                OnPropertyChanged("SessionActive");
                Raise(() => SessionEnd?.Invoke(this, new SessionEndEventArgs(device)));
            }
            return this;
        }

        #endregion

        #region Readings and downloads

        private void Gauge_ReadingTaken(Gauge gauge, double value, bool doorClosed)
        {
            var device = Devices.FirstOrDefault(d => d.Gauge == gauge);
            if (device == null || !device.SessionActive)
            {
                return;
            }
            var measurement = new Measurement(device, value, device.MeasurementType, device.Location);
            measurement.IsClosed = doorClosed;
            device.CurSessionMeasurements.Add(measurement);
            Raise(() => Measurement?.Invoke(device, new MeasurementEventArgs(device, measurement)));
            if (doorClosed)
            {
                OnPropertyChanged("DoorClosed");
            }
            if (device.ManualMode)
            {
                if (value == 0)
                {
                    Raise(() => DataDownloadedZero?.Invoke(this, new DownloadDataZeroEventArgs(device)));
                }
                else
                {
                    Raise(() => DataDownloadedReady?.Invoke(this, new DownloadDataReadyArgs(device)));
                }
            }
        }

        private void CurSessionMeasurements_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var device = Devices.FirstOrDefault(d => d.CurSessionMeasurements == sender);
            Raise(() => MeasurementsOnCollectionChanged?.Invoke(device, e));
        }

        public Connect DownloadForceData()
        {
            return Download("Force", CurveType.Force, ReadForceData);
        }

        public Connect DownloadGyroData()
        {
            return Download("Gyro", CurveType.Speed, ReadGyroData);
        }

        public Connect DownloadPressureData()
        {
            return Download("Pressure", CurveType.Pressure, ReadPressureData);
        }

        public Connect DownloadManualData()
        {
            // A pressure gauge's manual recording is a pressure curve, an energy gauge's a force curve.
            return Download("Manual", DevicesSelected.Any(d => d.Type == DeviceType.EZPressure) ? CurveType.Pressure : CurveType.Force, ReadManualData);
        }

        /// <summary>
        /// Reads a recorded curve from each selected gauge: DataDownloaded with its points, or DataDownloadedError
        /// with the message type when the gauge has no such curve or cannot be reached.
        /// </summary>
        private Connect Download(string curve, CurveType type, string messageType)
        {
            foreach (var device in DevicesSelected)
            {
                IList<GaugePoint> points = null;
                Send(device, gauge => points = gauge.Read(curve));
                if (points == null || points.Count == 0)
                {
                    Raise(() => DataDownloadedError?.Invoke(this, new DownloadDataErrorEventArgs(device, messageType)));
                    continue;
                }
                var data = new ObservableCollection<CurveData>(
                    points.Select(p => new CurveData(Guid.Empty, p.Value, p.Time, device.Name, type)));
                Raise(() => DataDownloaded?.Invoke(this, new DownloadDataEventArgs(device, messageType, data)));
            }
            return this;
        }

        #endregion

        /// <summary>
        /// Runs a command on the device's gauge, with CurrentlySendingAndReceivingChanged around it. A device
        /// without a connected gauge gets Error and false.
        /// </summary>
        private bool Send(EZSimpleDevice device, Action<Gauge> command)
        {
            var gauge = device.Gauge;
            if (gauge == null || !gauge.Connected)
            {
                OnError(device, "Device not connected");
                return false;
            }
            Raise(() => CurrentlySendingAndReceivingChanged?.Invoke(this, new CurrentlySendingAndReceivingChangedArgs(device, true)));
            try
            {
                command(gauge);
            }
            finally
            {
                Raise(() => CurrentlySendingAndReceivingChanged?.Invoke(this, new CurrentlySendingAndReceivingChangedArgs(device, false)));
            }
            return true;
        }

        private void OnReady(EZSimpleDevice device, ReadyType type)
        {
            Raise(() => Ready?.Invoke(this, new ReadyEventArgs(device, type)));
        }

        private void OnError(EZSimpleDevice device, string message)
        {
            Raise(() => Error?.Invoke(this, new ErrorEventArgs(device, message)));
        }

        private void OnPropertyChanged(string propertyName)
        {
            Raise(() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName)));
        }

        /// <summary>
        /// Runs an event's handlers on the creating thread's context and returns when they are done.
        /// </summary>
        private void Raise(Action raise)
        {
            if (context == null)
            {
                raise();
            }
            else
            {
                context.Send(_ => raise(), null);
            }
        }
    }
}
