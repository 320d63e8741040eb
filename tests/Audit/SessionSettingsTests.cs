/*
 * Checks that SessionSettings reads its defaults when no saved file exists and that values saved
 * by one instance are read back by a new one.
 */
using System.IO;
using Audit.Data;
using CalvoMex.Data;
using CalvoMex.DRM;
using CalvoMex.EZAnything.Data;
using Xunit;

namespace Audit.Tests
{
    public class SessionSettingsTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so this runs before every test and removes
        /// the saved Settings.data; without it, values saved by one test could replace the defaults
        /// another test reads.
        /// </summary>
        public SessionSettingsTests()
        {
            File.Delete(Path.Combine(Settings.AppFullPath, "Settings.data"));
        }

        [Fact]
        public void FreshSettingsReadTheirDefaults()
        {
            var settings = new SessionSettings();

            Assert.Equal(3000, settings.EnergyRecordingTime);
            Assert.Equal(4000, settings.NumberOfPressureSamples);
            Assert.Equal(UnitsOfMeasurement.Millibar, settings.PressureUnits);
            Assert.Equal(AuditFeature.AUDIT, settings.SoftwareType);
            Assert.True(settings.ShowEzspeedToleranceLines);
            Assert.Equal("#FF4F81BD", settings.PressureSeries1Color);
        }

        [Fact]
        public void ValuesWrittenAreReadBackByTheNextSession()
        {
            var settings = new SessionSettings();
            settings.NumberOfEnergySamples = 600;
            settings.SpeedUnits = UnitsOfMeasurement.FeetPerSecond;
            settings.ShowOnlyPreviouslyConnectDevices = true;
            settings.SaveSettings();

            // A new instance reads the file SaveSettings wrote, so the values set before saving
            // come back instead of the defaults.
            var next = new SessionSettings();

            Assert.Equal(600, next.NumberOfEnergySamples);
            Assert.Equal(UnitsOfMeasurement.FeetPerSecond, next.SpeedUnits);
            Assert.True(next.ShowOnlyPreviouslyConnectDevices);
        }
    }
}
