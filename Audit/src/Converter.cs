/*
 * Converts readings between device base units and the units chosen in App.SessionSettings, which
 * every method reads as shared global state. The Convert methods turn a base value into a display
 * unit: speed from mm/s, pressure from millibar, and force from the value as given. The ToBase
 * methods turn speed, pressure and force back into base units. Any unit that no case matches falls
 * through to default and returns the value unchanged. The degree cases read EzEnergyRaBase, so
 * that setting must be loaded before they are called.
 */
using System;
using CalvoMex.EZAnything;
using CalvoMex.EZAnything.Data;

namespace Audit
{
    class Converter
    {
        /// <summary>
        /// Four-decimal pi used by every degree conversion in place of Math.PI, so the forward and
        /// reverse degree formulas still cancel each other exactly.
        /// </summary>
        const double OurPI = 3.1416;

        /// <summary>
        /// Converts to an explicit target unit; e.g. 2500 with MillimeterPerSecond gives 2.5, and
        /// 1000 with FeetPerSecond gives 3.28084.
        /// </summary>
        public static double ConvertSpeedUnits(double value, UnitsOfMeasurement unit)
        {
            switch (unit)
            {
                case UnitsOfMeasurement.MillimeterPerSecond:
                    return value / 1000;
                case UnitsOfMeasurement.FeetPerSecond:
                    return value * 0.00328084;
                case UnitsOfMeasurement.DegreesPerSecond:
                    // Scales by 180/OurPI and divides by EzEnergyRaBase*1000; with EzEnergyRaBase
                    // 1, an input of 3141.6 gives 180.
                    return (180 * value) / (App.SessionSettings.EzEnergyRaBase * 1000 * OurPI);
                default:
                    return value;
            }
        }


        /// <summary>
        /// Picks the target unit from settings by device: EzEnergy uses EnergyUnits, the other
        /// listed types use SpeedUnits, and any other type throws ArgumentOutOfRangeException
        /// before converting.
        /// </summary>
        public static double ConvertSpeedUnits(double valueAsMms, DeviceType typeOfDevice = DeviceType.EzStandard)
        {
            UnitsOfMeasurement unit=App.SessionSettings.SpeedUnits;
            switch (typeOfDevice)
            {
                case DeviceType.EzStandard:
                case DeviceType.EzSimpleConnect:
                case DeviceType.EzAudit:
                case DeviceType.CdgTestDevice:
                    break;
                case DeviceType.EzEnergy:
                    unit = App.SessionSettings.EnergyUnits;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("typeOfDevice", typeOfDevice, null);
            }
            switch (unit)
            {
                case UnitsOfMeasurement.MillimeterPerSecond:
                    return valueAsMms * .001;
                case UnitsOfMeasurement.FeetPerSecond:
                    return valueAsMms * 0.0032808399;
                case UnitsOfMeasurement.DegreesPerSecond:
                    return (180 * valueAsMms) / (App.SessionSettings.EzEnergyRaBase * 1000 * OurPI);
                default:
                    return valueAsMms;
            }
        }

        /// <summary>
        /// Target unit comes only from PressureUnits; e.g. 10 with Pascal gives 1000, 10 with
        /// MillimetersOfMercury gives about 7.5, and 10 with MillimetersWater gives about 102.
        /// </summary>
        public static double ConvertPressureUnits(double valueAsMillibar)
        {
            switch (App.SessionSettings.PressureUnits)
            {
                case UnitsOfMeasurement.Pascal:
                    return valueAsMillibar * 100;
                case UnitsOfMeasurement.MillimetersOfMercury:
                    return valueAsMillibar * .7500637554192;
                case UnitsOfMeasurement.MillimetersWater:
                    return valueAsMillibar * 10.197162129779;
                default:
                    return valueAsMillibar;
            }
        }

        /// <summary>
        /// Example: 100 with PoundForce gives about 22.48, and 100 with KilogramForce gives about
        /// 10.2.
        /// </summary>
        public static double ConvertForceUnits(double valueAsMNewtons, UnitsOfMeasurement unit)
        {
            switch (unit)
            {
                case UnitsOfMeasurement.PoundForce:
                    return valueAsMNewtons * 0.2248089438709618;
                case UnitsOfMeasurement.KilogramForce:
                    return valueAsMNewtons * 0.10197162129779283;
                default:
                    return valueAsMNewtons;
            }
        }

        /// <summary>
        /// Reverses the speed conversions; e.g. 2.5 with MillimeterPerSecond gives 2500, and 1 with
        /// FeetPerSecond gives 304.8. The DegreesPerSecond case multiplies by EzEnergyRaBase*1000*OurPI/180,
        /// the inverse of the DegreesPerSecond scaling.
        /// </summary>
        public static double SpeedUnitsToBase(double value, UnitsOfMeasurement currentUnit)
        {
            switch (currentUnit)
            {
                case UnitsOfMeasurement.MillimeterPerSecond:
                    return value * 1000;
                case UnitsOfMeasurement.FeetPerSecond:
                    return value * 304.8;
                case UnitsOfMeasurement.DegreesPerSecond:
                    return (App.SessionSettings.EzEnergyRaBase * 1000) * value * (OurPI / 180);
                default:
                    return value;
            }
        }

        /// <summary>
        /// Takes an EZUnits value rather than UnitsOfMeasurement; 100 Pascal gives 1, and 1
        /// MilimetersOfMercury gives 1.33322.
        /// </summary>
        public static double PressureUnitsToBase(double value, EZUnits currentUnit)
        {
            switch (currentUnit)
            {
                case EZUnits.Pascal:
                    return value * .01;
                case EZUnits.MilimetersOfMercury:
                    return value *1.33322;
                default:
                    return value;
            }
        }

        /// <summary>
        /// 1 PoundForce gives 4.4482216 and 1 KilogramForce gives 9.80665, the inverses of the
        /// factors in ConvertForceUnits.
        /// </summary>
        public static double ForceUnitsToBase(double value, UnitsOfMeasurement currentUnit)
        {
            switch (currentUnit)
            {
                case UnitsOfMeasurement.PoundForce:
                    return value * 4.4482216;
                case UnitsOfMeasurement.KilogramForce:
                    return value * 9.80665;
                default:
                    return value;
            }
        }
    }
}
