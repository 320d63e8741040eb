// Stand-in for the EZ measuring gauges (EZ speed, energy, pressure and force-track devices) reached over Bluetooth,
// Wi-Fi or USB. A Gauge is a plain in-process device: it keeps the mode, units, tolerances and door it is sent,
// holds a session state, and hands back only the readings and curve points that are given to it through Take and
// Record. It makes up no readings of its own. GaugeRange is the air around the computer: the gauges in it are the
// ones a Bluetooth search finds or a Wi-Fi address reaches.
using System;
using System.Collections.Generic;
using System.Linq;

namespace EZGauges
{
    /// <summary>
    /// One curve point as the gauge stores it: milliseconds from the start of the stroke and the value.
    /// </summary>
    public class GaugePoint
    {
        public GaugePoint(double time, double value)
        {
            Time = time;
            Value = value;
        }

        public double Time { get; private set; }

        public double Value { get; private set; }
    }

    public class Gauge
    {
        private readonly Dictionary<string, double> settings = new Dictionary<string, double>();
        private readonly Dictionary<string, List<GaugePoint>> curves = new Dictionary<string, List<GaugePoint>>();
        private double? manualReading;

        /// <param name="name">Name the gauge announces.</param>
        /// <param name="serial">Serial number.</param>
        /// <param name="kind">Gauge kind as the gauge announces it, e.g. "EZSpeed", "EZEnergy", "EZPressure",
        /// "EZForceTrack", "EZPressureTrack".</param>
        public Gauge(string name, string serial, string kind)
        {
            Name = name;
            Serial = serial;
            Kind = kind;
        }

        public string Name { get; private set; }

        public string Serial { get; private set; }

        public string Kind { get; private set; }

        public bool Connected { get; private set; }

        public int Mode { get; private set; }

        public int Units { get; private set; }

        public int Door { get; private set; }

        public int ReturnDoor { get; private set; }

        public bool SessionActive { get; private set; }

        /// <summary>
        /// Raised with the value of each reading the gauge takes while a session is active, and whether the door
        /// closed on that stroke.
        /// </summary>
        public event Action<Gauge, double, bool> ReadingTaken;

        public void Open()
        {
            Connected = true;
        }

        public void Close()
        {
            SessionActive = false;
            Connected = false;
        }

        /// <summary>
        /// Stores mode and units.
        /// </summary>
        public void Configure(int mode, int units)
        {
            Mode = mode;
            Units = units;
        }

        /// <summary>
        /// Stores a named setting (tolerances, gap, angles, radius). Setting "ManualMode" to 0 ends a manual
        /// recording: the gauge then reports the reading it holds.
        /// </summary>
        public void Set(string setting, double value)
        {
            settings[setting] = value;
            if (setting == "ManualMode" && value == 0 && manualReading.HasValue)
            {
                var reading = manualReading.Value;
                manualReading = null;
                ReadingTaken?.Invoke(this, reading, false);
            }
        }

        public double? Get(string setting)
        {
            double value;
            return settings.TryGetValue(setting, out value) ? value : (double?)null;
        }

        public void SetDoor(int door, int returnDoor)
        {
            Door = door;
            ReturnDoor = returnDoor;
        }

        public void StartSession()
        {
            if (Connected)
            {
                SessionActive = true;
            }
        }

        public void EndSession()
        {
            SessionActive = false;
        }

        /// <summary>
        /// A reading given to the gauge (by a person pressing it, or a test). In manual mode the gauge holds it until
        /// manual mode ends; otherwise, outside a session, the gauge ignores it.
        /// </summary>
        public bool Take(double value, bool doorClosed = false)
        {
            if (Connected && Get("ManualMode") == 1)
            {
                manualReading = value;
                return true;
            }
            if (!Connected || !SessionActive)
            {
                return false;
            }
            var handler = ReadingTaken;
            if (handler != null)
            {
                handler(this, value, doorClosed);
            }
            return true;
        }

        /// <summary>
        /// Records the points of a curve the gauge measured, under a curve name ("Force", "Gyro", "Pressure",
        /// "Manual"); they replace the last ones of that name.
        /// </summary>
        public void Record(string curve, IEnumerable<GaugePoint> points)
        {
            curves[curve] = points.ToList();
        }

        /// <summary>
        /// The recorded points of a curve; null when the gauge is not connected or never recorded that curve.
        /// </summary>
        public IList<GaugePoint> Read(string curve)
        {
            List<GaugePoint> points;
            if (!Connected || !curves.TryGetValue(curve, out points))
            {
                return null;
            }
            return points.ToList();
        }
    }

    /// <summary>
    /// The gauges within reach: Bluetooth ones by search, Wi-Fi ones by address.
    /// </summary>
    public static class GaugeRange
    {
        private static readonly Dictionary<long, Gauge> bluetooth = new Dictionary<long, Gauge>();
        private static readonly Dictionary<string, Gauge> wifi = new Dictionary<string, Gauge>();
        private static readonly object sync = new object();

        public static void PlaceBluetooth(long address, Gauge gauge)
        {
            lock (sync)
            {
                bluetooth[address] = gauge;
            }
        }

        public static void PlaceWifi(string address, Gauge gauge)
        {
            lock (sync)
            {
                wifi[address] = gauge;
            }
        }

        public static void Clear()
        {
            lock (sync)
            {
                bluetooth.Clear();
                wifi.Clear();
            }
        }

        /// <summary>
        /// The Bluetooth gauges in range, by address.
        /// </summary>
        public static IList<KeyValuePair<long, Gauge>> SearchBluetooth()
        {
            lock (sync)
            {
                return bluetooth.ToList();
            }
        }

        public static Gauge AtBluetooth(long address)
        {
            lock (sync)
            {
                Gauge gauge;
                return bluetooth.TryGetValue(address, out gauge) ? gauge : null;
            }
        }

        public static Gauge AtAddress(string address)
        {
            lock (sync)
            {
                Gauge gauge;
                return address != null && wifi.TryGetValue(address, out gauge) ? gauge : null;
            }
        }
    }
}
