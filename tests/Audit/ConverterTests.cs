/*
 * Checks the force and pressure conversions against known factors: 100 N is 22.480894 lbf and
 * 10.197162 kgf, each converting back to 100, and pressures go to millibar.
 */
using CalvoMex.EZAnything.Data;
using Xunit;

namespace Audit.Tests
{
    public class ConverterTests
    {
        [Theory]
        [InlineData(UnitsOfMeasurement.PoundForce, 22.480894)]
        [InlineData(UnitsOfMeasurement.KilogramForce, 10.197162)]
        public void ForceConvertsFromNewtonsAndBack(UnitsOfMeasurement unit, double hundredNewtons)
        {
            Assert.Equal(hundredNewtons, Converter.ConvertForceUnits(100, unit), 5);
            Assert.Equal(100, Converter.ForceUnitsToBase(hundredNewtons, unit), 4);
        }

        [Fact]
        public void PressureToBaseIsMillibar()
        {
            // 100 Pa is 1 mbar and 1 mmHg comes out as exactly 1.33322 to ten places, while
            // Newtons, not a pressure unit, pass through unchanged.
            Assert.Equal(1, Converter.PressureUnitsToBase(100, EZUnits.Pascal), 10);
            Assert.Equal(1.33322, Converter.PressureUnitsToBase(1, EZUnits.MilimetersOfMercury), 10);
            Assert.Equal(7, Converter.PressureUnitsToBase(7, EZUnits.Newtons));
        }
    }
}
