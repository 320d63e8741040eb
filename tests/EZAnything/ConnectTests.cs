/*
 * Exercises the EZ gauge hub Connect against simulated gauges placed on Wi-Fi addresses through
 * GaugeRange. Each test connects gauges with Reach, selects a device with Select and chains
 * commands on it. It then checks both the simulated Gauge state and the events Connect raises:
 * Ready on connect and session start, SessionEnd, measurement collection changes, curve downloads
 * and their errors, and manual-mode announcements. One test checks that events pass through the
 * synchronization context that was current when Connect was built, and the last one pins the enum
 * aliases and unit abbreviations that stored values depend on.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CalvoMex.EZAnything;
using CalvoMex.EZAnything.Data;
using CalvoMex.EZAnything.Data.Models;
using EZGauges;
using Xunit;

namespace Audit.Tests.EZAnything
{
    public class ConnectTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test starts with its own Connect, an
        /// empty device list and an empty ready log.
        /// </summary>
        private readonly Connect connect = new Connect(false, false, false, false, 2, null);
        private readonly List<ReadyEventArgs> ready = new List<ReadyEventArgs>();

        public ConnectTests()
        {
            connect.Ready += (s, e) => ready.Add(e);
        }

        /// <summary>
        /// Places the gauge at the address, connects to it and returns the one device whose serial
        /// matches; Single throws if none or several match.
        /// </summary>
        private EZSimpleDevice Reach(Gauge gauge, string address)
        {
            GaugeRange.PlaceWifi(address, gauge);
            connect.CreateAndConnectToWifiDevice(address);
            return connect.Devices.Single(d => d.SerialNumber == gauge.Serial);
        }

        [Fact]
        public void ConnectingRaisesReadyAndSelectedSettingsReachOnlyTheSelectedGauge()
        {
            var speedGauge = new Gauge("EZ Speed 1", "S1", "EZSpeed");
            var otherGauge = new Gauge("EZ Speed 2", "S2", "EZSpeed");
            var speed = Reach(speedGauge, "config-speed-1");
            var other = Reach(otherGauge, "config-speed-2");
            Assert.Equal(2, connect.DevicesConnected.Count);
            // Each connection raises exactly one Ready, in connection order, and every one of them
            // has type Configuration.
            Assert.Equal(new[] { speed, other }, ready.Select(r => r.Device));
            Assert.All(ready, r => Assert.Equal(ReadyType.Configuration, r.Type));

            // The chained setters are delivered together by ConfigureDevice and only to the
            // selected gauge, as the unchanged otherGauge shows.
            connect.Select(speed).SetMode(DeviceMode.TorqueWrench).SetUnitsOfMeasurement(UnitsOfMeasurement.Feet)
                .SetGapTolerance(5).ConfigureDevice();

            Assert.Equal((int)DeviceMode.TorqueWrench, speedGauge.Mode);
            Assert.Equal((int)UnitsOfMeasurement.FeetPerSecond, speedGauge.Units);
            Assert.Equal(5, speedGauge.Get("GapTolerance"));
            Assert.Equal(DeviceMode.TorqueWrench, speed.Mode);
            Assert.Equal(0, otherGauge.Mode);
            Assert.Null(otherGauge.Get("GapTolerance"));
            // Configuring reports no ready, so a handler that configures on Ready does not start a loop.
            Assert.Equal(2, ready.Count);

            // A saved selection comes back after commands to another gauge.
            var saved = connect.DevicesSelected;
            // No send follows here, so the value 3 never reaches the other gauge, nor does it
            // carry over to the saved selection.
            connect.Select(other).SetUpperTolerance(3);
            // Selecting the saved set goes back to the speed gauge, and SendTolerances delivers 7
            // and 80 to it.
            connect.Select(saved).SetUpperTolerance(7).SetMaxAngle(80).SendTolerances();
            Assert.Equal(7, speedGauge.Get("UpperTolerance"));
            Assert.Equal(80, speedGauge.Get("MaxAngle"));
            Assert.Null(otherGauge.Get("UpperTolerance"));
        }

        [Fact]
        public void SessionStartAndEndChangeTheSessionStateAndRaiseTheEvents()
        {
            var gauge = new Gauge("EZ Energy 1", "E1", "EZEnergy");
            var device = Reach(gauge, "session-energy-1");
            var changed = new List<string>();
            var ended = new List<SessionEndEventArgs>();
            // These handlers are added after Reach, so only session events are collected; the
            // ready log already holds the Configuration entry, hence the check on Last.
            connect.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            connect.SessionEnd += (s, e) => ended.Add(e);

            connect.Select(device).StartSession();

            Assert.True(device.SessionActive);
            Assert.True(gauge.SessionActive);
            Assert.Equal(ReadyType.Session, ready.Last().Type);
            Assert.Contains("SessionActive", changed);

            // Ending the session is expected to raise SessionEnd exactly once, for this device.
            connect.Select(device).EndSession();

            Assert.False(device.SessionActive);
            Assert.False(gauge.SessionActive);
            Assert.Same(device, Assert.Single(ended).Device);
        }

        [Fact]
        public void ReadingsInASessionArriveAsMeasurementsWithTheSessionsDoorAndType()
        {
            var gauge = new Gauge("EZ Speed 3", "S3", "EZSpeed");
            var device = Reach(gauge, "reading-speed-3");
            var arrived = new List<Measurement>();
            connect.MeasurementsOnCollectionChanged += (s, e) => arrived.AddRange(e.NewItems.Cast<Measurement>());

            // Outside a session a reading is refused and produces no measurement.
            Assert.False(gauge.Take(1.5));
            // The door sent here is expected on the measurement as LeftFrontDoor, an alias that
            // compares equal to LeftFront.
            connect.Select(device).SendVehicle(DoorLocation.LeftFront, DoorLocation.LeftFront);
            connect.Select(device).StartSession();
            Assert.True(gauge.Take(1.25, true));
            connect.Select(device).EndSession();
            // This reading comes after EndSession and adds nothing, so only the 1.25 reading
            // arrives.
            gauge.Take(2.0);

            var measurement = Assert.Single(arrived);
            Assert.Equal(1.25, measurement.ActualValue);
            Assert.Equal(DoorLocation.LeftFrontDoor, measurement.Door);
            Assert.Equal(MeasurementType.EZ, measurement.Type);
            Assert.Equal("S3", measurement.EZDevice_Serial);
            Assert.Equal(DeviceType.EZSpeed, measurement.EZDevice_Type);
            Assert.True(measurement.IsClosed);
            Assert.Same(measurement, device.CurSessionMeasurements.Last());

            // After a restart the grid rebuilds the gauge from serial and type; its name is the cells' label.
            var stored = new EZDevice(measurement.EZDevice_Serial, measurement.EZDevice_Type, 0, "");
            // Worked example: EZSpeed from its third letter gives Speed, so the name is "EZ Speed"
            // followed by the serial S3.
            Assert.Equal("EZ Speed S3", new EZSimpleDevice(ref stored).Name);
            // An empty record counts as not closed; adding the closed measurement makes the record
            // closed.
            var record = new CompleteMeasurement(true);
            Assert.False(record.IsClosed);
            record.Measurements.Add(measurement);
            Assert.True(record.IsClosed);
        }

        /// <summary>
        /// Runs each Send callback inline and sets Inside only while it runs, so a handler can tell
        /// whether it was called through this context.
        /// </summary>
        private class WindowContext : SynchronizationContext
        {
            public bool Inside;

            public override void Send(SendOrPostCallback callback, object state)
            {
                Inside = true;
                callback(state);
                Inside = false;
            }
        }

        [Fact]
        public void EventsOfAGaugeConnectedOnAnotherThreadArriveThroughTheCreatorsContext()
        {
            var previous = SynchronizationContext.Current;
            var window = new WindowContext();
            SynchronizationContext.SetSynchronizationContext(window);
            Connect hub;
            try
            {
                // Connect is built while the window context is current so it can capture it; the
                // finally restores the previous context for the rest of the thread.
                hub = new Connect(false, false, false, false, 2, null);
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
            var gauge = new Gauge("EZ Speed 4", "S4", "EZSpeed");
            GaugeRange.PlaceWifi("context-speed-4", gauge);
            var throughWindow = new List<bool>();
            hub.Ready += (s, e) => throughWindow.Add(window.Inside);

            // The connection runs on a pool thread that lacks the window context, and Wait blocks
            // until it finishes. A single Ready seen inside Send therefore shows the event was
            // passed through the creator's context.
            Task.Run(() => hub.CreateAndConnectToWifiDevice("context-speed-4")).Wait();

            Assert.Equal(new[] { true }, throughWindow);
        }

        [Fact]
        public void CurveDownloadsReturnTheRecordedPointsAndReportWhatIsMissing()
        {
            var gauge = new Gauge("EZ Force 1", "F1", "EZForceTrack");
            var device = Reach(gauge, "download-force-1");
            // Two force points at times 0 and 5 are expected back in order, typed Force and
            // labelled with the gauge's name.
            gauge.Record("Force", new[] { new GaugePoint(0, 10), new GaugePoint(5, 12.5) });
            var downloaded = new List<DownloadDataEventArgs>();
            var failed = new List<DownloadDataErrorEventArgs>();
            connect.DataDownloaded += (s, e) => downloaded.Add(e);
            connect.DataDownloadedError += (s, e) => failed.Add(e);

            connect.Select(device).DownloadForceData();
            // No gyro curve was recorded, so this download raises DataDownloadedError naming
            // ReadGyroData and the device, and adds nothing to the downloaded list.
            connect.Select(device).DownloadGyroData();

            var points = Assert.Single(downloaded).Data;
            Assert.Equal(new[] { 0d, 5d }, points.Select(p => p.Time));
            Assert.Equal(new[] { 10d, 12.5 }, points.Select(p => p.RawValue));
            Assert.All(points, p => Assert.Equal(CurveType.Force, p.Type));
            Assert.All(points, p => Assert.Equal("EZ Force 1", p.DeviceName));
            var error = Assert.Single(failed);
            Assert.Equal("ReadGyroData", error.MessageType);
            Assert.Same(device, error.Device);
        }

        [Fact]
        public void AManualRecordingIsAnnouncedWhenManualModeEndsAndDownloadsAsItsGaugesCurve()
        {
            var gauge = new Gauge("EZ Pressure 2", "P2", "EZPressure");
            var device = Reach(gauge, "manual-pressure-2");
            var readyToDownload = 0;
            var zero = 0;
            var downloaded = new List<DownloadDataEventArgs>();
            connect.DataDownloadedReady += (s, e) => readyToDownload++;
            connect.DataDownloadedZero += (s, e) => zero++;
            connect.DataDownloaded += (s, e) => downloaded.Add(e);
            // As the countdown dialog starts and stops a recording.
            device.SessionActive = true;
            // Nothing is announced while manual mode is on; turning it off after the 3.5 reading
            // raises DataDownloadedReady once.
            connect.Select(device).TriggerManualMode(true);
            gauge.Take(3.5);
            Assert.Equal(0, readyToDownload);
            connect.Select(device).TriggerManualMode(false);
            Assert.Equal(1, readyToDownload);
            connect.Select(device).TriggerManualMode(true);
            // A recording whose reading is 0 is expected to raise DataDownloadedZero when manual
            // mode ends.
            gauge.Take(0);
            connect.Select(device).TriggerManualMode(false);
            Assert.Equal(1, zero);

            gauge.Record("Manual", new[] { new GaugePoint(0, 980) });
            // The manual curve takes its type from the gauge, so a pressure gauge yields
            // CurveType.Pressure.
            connect.Select(device).DownloadManualData();
            Assert.Equal(CurveType.Pressure, Assert.Single(Assert.Single(downloaded).Data).Type);
        }

        [Fact]
        public void EnumsJoinTheNamesCallersUseForOneThing()
        {
            // Aliases compare equal because each pair shares one underlying value.
            Assert.Equal(DoorLocation.LeftFront, DoorLocation.FrontLeft);
            Assert.Equal(DoorLocation.RightRearDoor, DoorLocation.RearRight);
            Assert.Equal(DoorLocation.NoDoor, DoorLocation.Unknown);
            Assert.Equal((int)DoorReturnLocation.LeftFrontDoor, (int)DoorLocation.LeftFrontDoor);
            // DoorReturnLocation matches DoorLocation for LeftFrontDoor, and its LeftFront has the
            // value 4.
            Assert.Equal(4, (int)DoorReturnLocation.LeftFront);
            Assert.Equal(DeviceType.EzEnergy, DeviceType.EZForceTrack);
            Assert.Equal(DeviceType.EZSPEED, DeviceType.EzStandard);
            Assert.Equal(InitializationStatus.Initialized, InitializationStatus.Active);
            Assert.Equal(InitializationStatus.Success, InitializationStatus.Enabled);
            // Audit labels a reading's gauge "EZ " + its type's name from the third letter on.
            Assert.Equal(new[] { "EZSpeed", "EZEnergy", "EZPressure" },
                new[] { DeviceType.Speedometer, DeviceType.Dynamometer, DeviceType.EngineMap }.Select(t => t.ToString()));

            // Stored unit ints: the speed combo's order from 0, pressure from 4, energy 8, force 9.
            Assert.Equal(new[] { "mm/s", "m/s", "ft/s", "deg/s" },
                Enumerable.Range(0, 4).Select(i => Utility.GetUnitAbbrevation((UnitsOfMeasurement)i)));
            // Six values from 4 cover the four pressure units and then J and N.
            Assert.Equal(new[] { "mbar", "Pa", "mmHg", "mmH2O", "J", "N" },
                Enumerable.Range(4, 6).Select(i => Utility.GetUnitAbbrevation((UnitsOfMeasurement)i)));
        }
    }
}
