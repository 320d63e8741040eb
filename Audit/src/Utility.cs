/*
 * Static helpers that turn device data into numbers and text and back. They decode a reading
 * packed into a character string into a double, pad or trim a number into a four-character digit
 * string, map mode and unit enums to indexes and abbreviations, and map door and window display
 * names to enum values, one-letter codes and icon bitmaps. The methods share no state and can be
 * called in any order. Door and window names must match the exact, case-sensitive strings used in
 * the if and switch chains.
 */
using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using CalvoMex.EZAnything.Data;
using Image = System.Windows.Controls.Image;

namespace Audit
{
    public class Utility
    {
        /// <summary>
        /// One generator for every call: generators seeded within the same clock tick would give
        /// the same sequence.
        /// </summary>
        private static readonly Random random = new Random((int) DateTime.Now.Ticks);

        [DllImport("gdi32.dll")]
        internal static extern bool DeleteObject(IntPtr hObject);

        //Random number generator
        public static double GetRandomNumber(double minimum, double maximum)
        {
            // NextDouble lies in [0, 1), so the result lies in [minimum, maximum); for minimum 2
            // and maximum 5, a draw of 0.5 gives 0.5*3+2 = 3.5.
            return random.NextDouble()*(maximum - minimum) + minimum;
        }

        /// <summary>
        /// Reads fixed character positions, so the message needs at least 14 characters; a shorter
        /// string makes Substring throw ArgumentOutOfRangeException, and null throws
        /// NullReferenceException.
        /// </summary>
        public static double NumberFrom8ByteFloatingPoint(string message)
        {
            // Character 6 signs the leading number and character 7 signs the exponent; characters
            // 8-9 are the two exponent digits and characters 10-13 the four digits of the number.
            string upperSign = message.Substring(6, 1);
            string lowerSign = message.Substring(7, 1);
            string lowerNumber = message.Substring(8, 2);
            string upperNumber = message.Substring(10, 4);

            double number;
            // Only "0" means positive; any other character, not just "1", gives a minus sign.
            if (lowerSign == "0")
            {
                lowerSign = "+";
            }
            else
            {
                lowerSign = "-";
            }

            if (upperSign == "0")
            {
                upperSign = "+";
            }
            else
            {
                upperSign = "-";
            }

            // The pieces form scientific notation with one digit before the point: signs 0 and 1,
            // exponent 02 and digits 1234 build "+1.234E-02", which parses to 0.01234; invariant
            // culture keeps '.' as the separator on any system locale.
            if (
                Double.TryParse(
                    string.Format("{0}{1}.{2}E{3}{4}", upperSign, upperNumber.Substring(0, 1), upperNumber.Substring(1, 3), lowerSign,
                                  lowerNumber), NumberStyles.Float, CultureInfo.InvariantCulture,
                    out number))
            {
                return number;
            }
            // Text that does not parse, such as a letter in a digit field, yields 0 instead of
            // throwing.
            return 0;
        }

        public static void FixDirectories()
        {
            // Directory.CreateDirectory also creates missing parent folders, so CalvoMex and Audit
            // are both made in one call; App.DataPath names the same folder.
            if (!Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + @"\CalvoMex\Audit"))
            {
                Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + @"\CalvoMex\Audit");
            }
        }

        /// <summary>
        /// Maps each mode to a fixed position from 0 to 5; any value outside the six listed cases
        /// throws ArgumentOutOfRangeException instead of returning a default.
        /// </summary>
        public static int GetModeIndex(DeviceMode mode)
        {
            switch (mode)
            {
                case DeviceMode.AbsolutePeak:
                    return 0;
                case DeviceMode.RelativePeak:
                    return 1;
                case DeviceMode.Latch:
                    return 2;
                case DeviceMode.Average:
                    return 3;
                case DeviceMode.LVDT:
                    return 4;
                case DeviceMode.Instantaneous:
                    return 5;
                default:
                    throw new ArgumentOutOfRangeException("mode", mode, null);
            }
        }

        public static DeviceType DeviceTypeFromString(string deviceName)
        {
            // ToLower makes the match ignore case, so "Speed" and "SPEED" both give Speed; a null
            // name throws NullReferenceException, and any other text returns DeviceType.None.
            switch (deviceName.ToLower())
            {
                case "speed":
                    return DeviceType.Speed;
                case "pressure":
                    return DeviceType.Pressure;
                case "energy":
                    return DeviceType.Energy;
                case "kinetic":
                    return DeviceType.Kinetic;
                default:
                    return DeviceType.None;
            }
        }

        public static string GetUnitAbbrevation(UnitsOfMeasurement units)
        {
            // Units without a case fall to the default and return an empty string, so appended
            // unit text is simply absent.
            switch (units)
            {
                case UnitsOfMeasurement.Degrees:
                    return "deg";
                case UnitsOfMeasurement.FeetPerSecond:
                    return "ft/s";
                case UnitsOfMeasurement.Joules:
                    return "J";
                case UnitsOfMeasurement.Kilogram:
                    return "kg";
                case UnitsOfMeasurement.Lbs:
                    return "lb";
                case UnitsOfMeasurement.Millibar:
                    return "mbar";
                case UnitsOfMeasurement.MillimeterPerSecond:
                    return "m/s";
                case UnitsOfMeasurement.Millimeters:
                    return "mm/s";
                case UnitsOfMeasurement.MillimetersMercury:
                    return "mmHg";
                case UnitsOfMeasurement.MillimetersWater:
                    return "mmH2O";
                case UnitsOfMeasurement.Newtons:
                    return "N";
                case UnitsOfMeasurement.Pascals:
                    return "Pa";
                case UnitsOfMeasurement.DegreesPerSecond:
                    return "deg/s";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Each listed door maps to a one-letter code; NoDoor and any value not listed return an
        /// empty string.
        /// </summary>
        public static string DoorByteFromEnum(DoorLocation door)
        {
            if (door == DoorLocation.LeftFrontDoor)
            {
                return "p";
            }
            if (door == DoorLocation.LeftRearDoor)
            {
                return "h";
            }
            if (door == DoorLocation.RightFrontDoor)
            {
                return "d";
            }
            if (door == DoorLocation.RightRearDoor)
            {
                return "b";
            }
            if (door == DoorLocation.Trunk)
            {
                return "a";
            }
            return "";
        }

        /// <summary>
        /// Door and window names on the same side fold to the same DoorLocation, so "Left Front
        /// Window" gives LeftFrontDoor; the match is exact and case-sensitive, and unknown text or
        /// null returns NoDoor.
        /// </summary>
        public static DoorLocation ParseDoorLocation(string door)
        {
            if (door == ("Left Front Door") || door == ("Left Front Window"))
            {
                return DoorLocation.LeftFrontDoor;
            }
            if (door == ("Right Front Door") || door == ("Right Front Window"))
            {
                return DoorLocation.RightFrontDoor;
            }
            if (door == ("Left Rear Door") || door == ("Left Rear Window"))
            {
                return DoorLocation.LeftRearDoor;
            }
            if (door == ("Right Rear Door") || door == ("Right Rear Window"))
            {
                return DoorLocation.RightRearDoor;
            }
            if (door == ("Trunk"))
            {
                return DoorLocation.Trunk;
            }
            return DoorLocation.NoDoor;
        }

        /// <summary>
        /// Uses the same name list as ParseDoorLocation but returns DoorReturnLocation, so a name
        /// added to one method is not recognised by the other unless it is added there too.
        /// </summary>
        public static DoorReturnLocation DoorLocationToDoorReturnByte(string location)
        {
            if (location == ("Left Front Door") || location == ("Left Front Window"))
            {
                return DoorReturnLocation.LeftFrontDoor;
            }
            if (location == ("Right Front Door") || location == ("Right Front Window"))
            {
                return DoorReturnLocation.RightFrontDoor;
            }
            if (location == ("Left Rear Door") || location == ("Left Rear Window"))
            {
                return DoorReturnLocation.LeftRearDoor;
            }
            if (location == ("Right Rear Door") || location == ("Right Rear Window"))
            {
                return DoorReturnLocation.RightRearDoor;
            }
            if (location == ("Trunk"))
            {
                return DoorReturnLocation.Trunk;
            }
            return DoorReturnLocation.NoDoor;
        }

        /// <summary>
        /// Maps single-digit strings to doors: "4" left front, "2" right front, "3" left rear, "1"
        /// right rear and "0" trunk; anything else, including "5" or a padded " 4", gives NoDoor.
        /// </summary>
        public static DoorReturnLocation DoorReturnLocationFromString(string door)
        {
            if (door == ("4"))
            {
                return DoorReturnLocation.LeftFrontDoor;
            }
            if (door == ("2"))
            {
                return DoorReturnLocation.RightFrontDoor;
            }
            if (door == ("3"))
            {
                return DoorReturnLocation.LeftRearDoor;
            }
            if (door == ("1"))
            {
                return DoorReturnLocation.RightRearDoor;
            }
            if (door == ("0"))
            {
                return DoorReturnLocation.Trunk;
            }
            return DoorReturnLocation.NoDoor;
        }

        /// <summary>
        /// Unlike ParseDoorLocation, windows get their own bitmaps here rather than folding into
        /// doors; each call builds a new BitmapSource, and an unknown name returns null, so the
        /// caller must cope with a missing icon.
        /// </summary>
        public static System.Windows.Media.Imaging.BitmapSource GetDoorIcon(string doorName)
        {
            IntPtr hBitmap = IntPtr.Zero;
            try
            {
                switch (doorName)
                {
                    case "Left Front Door":
                        // GetHbitmap yields a GDI bitmap handle that CreateBitmapSourceFromHBitmap
                        // copies into a WPF BitmapSource; IntPtr.Zero means no palette and
                        // Int32Rect.Empty takes the whole image.
                        return Imaging.CreateBitmapSourceFromHBitmap(hBitmap = Properties.Resources.FrontLeftDoor.GetHbitmap(), IntPtr.Zero,
                                                                     System.Windows.Int32Rect.Empty,
                                                                     System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
                    case "Left Rear Door":
                        return Imaging.CreateBitmapSourceFromHBitmap(hBitmap = Properties.Resources.RearLeftDoor.GetHbitmap(), IntPtr.Zero,
                                                                     System.Windows.Int32Rect.Empty,
                                                                     System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
                    case "Right Front Door":
                        return Imaging.CreateBitmapSourceFromHBitmap(hBitmap = Properties.Resources.FrontRightDoor.GetHbitmap(), IntPtr.Zero,
                                                                     System.Windows.Int32Rect.Empty,
                                                                     System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
                    case "Right Rear Door":
                        return Imaging.CreateBitmapSourceFromHBitmap(hBitmap = Properties.Resources.RearRightDoor.GetHbitmap(), IntPtr.Zero,
                                                                     System.Windows.Int32Rect.Empty,
                                                                     System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
                    case "Left Front Window":
                        return Imaging.CreateBitmapSourceFromHBitmap(hBitmap = Properties.Resources.FrontLeftWindow.GetHbitmap(), IntPtr.Zero,
                                                                     System.Windows.Int32Rect.Empty,
                                                                     System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
                    case "Right Front Window":
                        return Imaging.CreateBitmapSourceFromHBitmap(hBitmap = Properties.Resources.FrontRightWindow.GetHbitmap(), IntPtr.Zero,
                                                                     System.Windows.Int32Rect.Empty,
                                                                     System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
                    case "Left Rear Window":
                        return Imaging.CreateBitmapSourceFromHBitmap(hBitmap = Properties.Resources.RearLeftWindow.GetHbitmap(), IntPtr.Zero,
                                                                     System.Windows.Int32Rect.Empty,
                                                                     System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
                    case "Right Rear Window":
                        return Imaging.CreateBitmapSourceFromHBitmap(hBitmap = Properties.Resources.RearRightWindow.GetHbitmap(), IntPtr.Zero,
                                                                     System.Windows.Int32Rect.Empty,
                                                                     System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
                    case "Trunk":
                        return Imaging.CreateBitmapSourceFromHBitmap(hBitmap = Properties.Resources.Trunk.GetHbitmap(), IntPtr.Zero,
                                                                     System.Windows.Int32Rect.Empty,
                                                                     System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
                    default:
                        return null;
                }
            }
            finally
            {
                // The BitmapSource holds its own copy, so the GDI handle is deleted here.
                DeleteObject(hBitmap);
            }
        }

        /// <summary>
        /// Returns the number as four characters with the decimal point dropped, so the decimal
        /// count chosen from device type and units sets the scale: two decimals keep two integer
        /// and two fractional digits, zero keeps four integer digits.
        /// </summary>
        public static string FormatMessageNumber(double number, DeviceType deviceType, EZUnits deviceUnits)
        {
            int numberOfDecimals = 0;
            #region test statement

            #region decimal testing
            // Only Newtons or Pounds on Speed and Pressure, and Kilograms on Energy and Kinetic,
            // use two decimals; the other listed units use none, and a unit missing from a case
            // list throws.
            switch (deviceType)
            {
                case DeviceType.Speed:
                case DeviceType.Pressure:
                    switch (deviceUnits)
                    {
                        case EZUnits.Kilograms:
                        case EZUnits.Joules:
                        case EZUnits.FootPound:
                        case EZUnits.InchPound:
                            break;
                        case EZUnits.Newtons:
                        case EZUnits.Pounds:
                            numberOfDecimals = 2;
                            break;
                        default:
                            throw new ArgumentOutOfRangeException("deviceUnits", deviceUnits, null);
                    }
                    break;
                case DeviceType.Energy:
                    switch (deviceUnits)
                    {
                        case EZUnits.Joules:
                        case EZUnits.FootPound:
                        case EZUnits.InchPound:
                        case EZUnits.Pounds:
                        case EZUnits.Newtons:
                            break;
                        case EZUnits.Kilograms:
                            numberOfDecimals = 2;
                            break;
                        default:
                            throw new ArgumentOutOfRangeException("deviceUnits", deviceUnits, null);
                    }
                    break;
                case DeviceType.Kinetic:
                    switch (deviceUnits)
                    {
                        case EZUnits.Joules:
                        case EZUnits.FootPound:
                        case EZUnits.InchPound:
                        case EZUnits.Pounds:
                        case EZUnits.Newtons:
                            break;
                        case EZUnits.Kilograms:
                            numberOfDecimals = 2;
                            break;
                        default:
                            throw new ArgumentOutOfRangeException("deviceUnits", deviceUnits, null);
                    }
                    break;
                // A device type without a case throws, while None falls through with zero decimals
                // whatever the units.
                default:
                    throw new ArgumentOutOfRangeException("deviceType", deviceType, null);
                case DeviceType.None:
                    break;
            }

            #endregion
            #endregion


            // numberOfDecimals can only be 0 or 2 at this point, so this range check passes for
            // every value the switch sets.
            if (numberOfDecimals > 4 || numberOfDecimals < 0)
            {
                throw new ArgumentException("Argument Out Of Range, must be between 0 and 4, inclusive.", "numDecPoints");
            }

            // Invariant culture keeps '.' as the separator that the following steps search for,
            // whatever the system locale.
            string numstr = number.ToString(CultureInfo.InvariantCulture);

            // A whole number such as 42 prints as "42", so a point is appended to give the padding
            // loops a split position.
            if (numstr.IndexOf(".", StringComparison.Ordinal) == -1)	 //No decimal points
            {
                //Add a decimal point for measure.

                numstr += '.';
            }


            //Add the leading zeros until 4 digits before the decimal.
            while (numstr.Substring(0, numstr.IndexOf('.')).Length < 4 - numberOfDecimals)
            {
                // With two decimals 3.5 becomes "03.5"; with none, 42 becomes "0042."; a minus
                // sign counts as one of the leading characters.
                numstr = '0' + numstr; // insert a leading zero
            }

            //Trim off the length digits until 4 digits before the decimal.
            while (numstr.Substring(0, numstr.IndexOf('.')).Length > 4 - numberOfDecimals)
            {
                // Digits above the kept range are dropped, not rounded: with zero decimals 56789.6
                // becomes "6789.6".
                numstr = numstr.Remove(0, 1);		// remove leftmost digit.
            }

            //Add the trailing zeros until the decimal location is correct
            while (numstr.Substring(numstr.IndexOf('.')).Length - 1 < numberOfDecimals)
            {
                // With two decimals "03.5" becomes "03.50".
                numstr += '0'; // insert a trailing zero
            }

            //Trim off the length until the decimal location is correct
            while (numstr.Substring(numstr.IndexOf('.')).Length - 1 > numberOfDecimals)
            {
                // Extra fractional digits are cut without rounding: 12.345 with two decimals
                // becomes "12.34", and "6789.6" with none becomes "6789.".
                numstr = numstr.Remove(numstr.Length - 1);		// remove right digit
            }

            // Removing the point leaves 4 - numberOfDecimals leading characters followed by
            // numberOfDecimals fractional ones, so "03.50" becomes "0350" and "12.34" becomes
            // "1234".
            numstr = numstr.Remove((numstr.IndexOf('.')), 1);		//Remove the decimal point.

            if (numstr.Length > 4)
            {
                numstr = numstr.Substring(0, 4);
            }

            return numstr;
        }

        /// <summary>
        /// Only the exact string "1" gives -1; every other value, including "0", an empty string or
        /// null, gives 1.
        /// </summary>
        public static int ParseModifier(string mod)
        {
            if (mod == "1")
            {
                return -1;
            }
            return 1;
        }

        /// <summary>
        /// Checks characters only, not their order or count: digits, '.', ',', '-' and 'A' pass in
        /// any mix, so "--,," and the empty string return true; null and any other character return
        /// false.
        /// </summary>
        public static bool IsValidNumber(string number)
        {
            if (number == null)
                return false;

            for (var i = 0; i < number.Length; i++)
            {
                // char.IsDigit also accepts Unicode decimal digits outside ASCII, so those pass as
                // well.
                if (!char.IsDigit(number[i]) && number[i] != '.' && number[i] != ',' && number[i] != '-' && number[i] != 'A')
                {
                    return false;
                }
            }
            return true;
        }
    }
}
