/*
 * Pins down Utility's door name parsing, message number formatting and 8-byte number reading
 * through worked values.
 */
using System;
using CalvoMex.EZAnything.Data;
using Xunit;

namespace Audit.Tests
{
    public class UtilityTests
    {
        [Fact]
        public void DoorAndWindowNamesMapToTheirDoor()
        {
            // Window names map to the door on the same side, and a return location can also be
            // parsed from a number string.
            Assert.Equal(DoorLocation.LeftFrontDoor, Utility.ParseDoorLocation("Left Front Window"));
            Assert.Equal(DoorLocation.RightRearDoor, Utility.ParseDoorLocation("Right Rear Door"));
            Assert.Equal(DoorReturnLocation.RightFrontDoor, Utility.DoorLocationToDoorReturnByte("Right Front Window"));
            Assert.Equal(DoorReturnLocation.Trunk, Utility.DoorLocationToDoorReturnByte("Trunk"));
            Assert.Equal("h", Utility.DoorByteFromEnum(Utility.ParseDoorLocation("Left Rear Window")));
            Assert.Equal(DoorReturnLocation.LeftFrontDoor, Utility.DoorReturnLocationFromString("4"));
        }

        [Fact]
        public void UnknownOrMiscasedDoorNamesGiveNoDoor()
        {
            // Matching is exact: a lower-case name, null, an unknown name or a number with a
            // leading space gives NoDoor rather than an exception, and NoDoor maps to an empty
            // door string.
            Assert.Equal(DoorLocation.NoDoor, Utility.ParseDoorLocation("left front door"));
            Assert.Equal(DoorLocation.NoDoor, Utility.ParseDoorLocation(null));
            Assert.Equal(DoorReturnLocation.NoDoor, Utility.DoorLocationToDoorReturnByte("Hood"));
            Assert.Equal(DoorReturnLocation.NoDoor, Utility.DoorReturnLocationFromString(" 4"));
            Assert.Equal("", Utility.DoorByteFromEnum(DoorLocation.NoDoor));
        }

        [Fact]
        public void FormatMessageNumberPadsAndCutsToFourDigits()
        {
            // Worked values: 3.5 with Newtons becomes 0350 and 12.345 with Pounds becomes 1234, a
            // scale of 100 with the fraction dropped; 56789.6 with Joules keeps only its last four
            // whole digits, 6789, and 42 with Metric is padded to 0042.
            Assert.Equal("0350", Utility.FormatMessageNumber(3.5, DeviceType.Speed, EZUnits.Newtons));
            Assert.Equal("1234", Utility.FormatMessageNumber(12.345, DeviceType.Pressure, EZUnits.Pounds));
            Assert.Equal("6789", Utility.FormatMessageNumber(56789.6, DeviceType.Speed, EZUnits.Joules));
            Assert.Equal("0042", Utility.FormatMessageNumber(42, DeviceType.None, EZUnits.Metric));
        }

        [Fact]
        public void FormatMessageNumberRejectsUnitsItHasNoScaleFor()
        {
            // A unit the formatter has no scale for throws instead of giving a number, so callers
            // must pass a supported unit.
            Assert.Throws<ArgumentOutOfRangeException>(() => Utility.FormatMessageNumber(1, DeviceType.Energy, EZUnits.Pascal));
        }

        [Fact]
        public void EightByteFloatingPointReadsSignsExponentAndDigits()
        {
            // The first six characters are the same in each case; changing the two-character field
            // from 01 to 10 turns 0.01234 into -123.4, and a non-digit among the digits gives 0
            // instead of throwing.
            Assert.Equal(0.01234, Utility.NumberFrom8ByteFloatingPoint("ABCDEF01021234"), 10);
            Assert.Equal(-123.4, Utility.NumberFrom8ByteFloatingPoint("ABCDEF10021234"), 10);
            Assert.Equal(0, Utility.NumberFrom8ByteFloatingPoint("ABCDEF0002X234"));
        }
    }
}
