/*
 * Turns a UnitsOfMeasurement value into the short text shown beside a number, with one string
 * literal per listed unit. The class keeps no state, so results do not depend on the order of
 * calls.
 */
using CalvoMex.EZAnything.Data;

namespace CalvoMex.EZAnything
{
    public static class Utility
    {
        /// <summary>
        /// Short unit text for labels and file headers, e.g. "mbar" or "mm/s"; units without one give "".
        /// </summary>
        public static string GetUnitAbbrevation(UnitsOfMeasurement units)
        {
            // A value outside the named members, such as an integer cast to the enum, matches no
            // case and falls to default like an unlisted unit.
            switch (units)
            {
                case UnitsOfMeasurement.Millimeters:
                    return "mm/s";
                case UnitsOfMeasurement.MillimeterPerSecond:
                    return "m/s";
                case UnitsOfMeasurement.FeetPerSecond:
                    return "ft/s";
                case UnitsOfMeasurement.DegreesPerSecond:
                    return "deg/s";
                case UnitsOfMeasurement.Degrees:
                    return "deg";
                case UnitsOfMeasurement.Millibar:
                    return "mbar";
                case UnitsOfMeasurement.Pascal:
                    return "Pa";
                case UnitsOfMeasurement.MillimetersOfMercury:
                    return "mmHg";
                case UnitsOfMeasurement.MillimetersWater:
                    return "mmH2O";
                case UnitsOfMeasurement.Joules:
                    return "J";
                case UnitsOfMeasurement.Newtons:
                    return "N";
                case UnitsOfMeasurement.PoundForce:
                    return "lb";
                case UnitsOfMeasurement.KilogramForce:
                    return "kg";
                default:
                    return "";
            }
        }
    }
}
