/*
 * Fills the unbound cells of the measurement grid, one call per cell, by picking a record from the
 * row's entry in the filtered measurements list. The column's field name chooses the reading kind
 * and the column tag names the device. Pressure and speed columns match a label built from device
 * type and serial. Energy columns match the device name first and fall back to a serial taken from
 * the tag when a record has no device. The result is scaled to the session's units, with pressure
 * going through convert, and any failure leaves the cell blank.
 */
using CalvoMex.EZAnything.Data;
using CalvoMex.EZAnything.Data.Models;
using MahApps.Metro.Controls;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Ribbon;
using DevExpress.Xpf.Grid;
using System.Windows.Markup;
using System.Runtime.CompilerServices;
using System.Windows.Media.Animation;
using Audit.Data.ViewModels;

namespace Audit
{
   /// <summary>
   /// Interaction logic for MainWindow.xaml
   /// </summary>
   public partial class MainWindow : DXRibbonWindow 
   {
      /// <summary>
      /// Grid callback for unbound columns; it only ever writes e.Value, and leaves it untouched
      /// when no record matches, the reading is zero, or anything throws.
      /// </summary>
      private void measurementGrid_CustomUnboundColumnData(object sender, GridColumnDataEventArgs e)
      {
         // Only read requests are served. An empty filtered list returns at once, so the row index
         // below is never used against an empty list.
         if (e.IsGetData && mainViewModel.CompleteMeasurementsViewModel.FilteredMeasurements.Any())
         {
            // The outer catch swallows every exception, including an out-of-range row index, a
            // short tag in the Substring calls or a null Device in the Kinetic branch, so a bad
            // cell just shows blank.
            try
            {
               // ListSourceRowIndex is used directly as an index into FilteredMeasurements, so the
               // grid rows must be in the same order as that list.
               if (mainViewModel.CompleteMeasurementsViewModel.FilteredMeasurements[e.ListSourceRowIndex].Measurements.Any())
               {
                  double value = 0;
                  var currentMeasurement = mainViewModel.CompleteMeasurementsViewModel.FilteredMeasurements[e.ListSourceRowIndex];
                  // A column without a tag gets an empty name, which matches no device label, and
                  // the fallback's Substring(10) on it throws into the outer catch.
                  var targetDeviceName = e.Column.Tag?.ToString() ?? string.Empty;
                  Measurement find = null;
                  // Branches test the field name with Contains and the first one that matches
                  // wins, so a field name holding two keywords takes the earlier branch.
                  if (e.Column.FieldName.Contains("EZ Pressure") && e.Column.FieldName.Contains("Peak") && currentMeasurement != null)
                  {
                     // The label is "EZ ", the device type text without its first two characters,
                     // a space and the serial. For example, a type text "ABCD" with serial "77"
                     // gives "EZ CD 77". A type text shorter than two characters throws and is
                     // swallowed.
                     find = currentMeasurement.Measurements.Where(m => (("EZ " + (m.EZDevice_Type.ToString()).Substring(2) + " " + m.EZDevice_Serial.ToString()) == targetDeviceName) && m.Type == MeasurementType.Peak).FirstOrDefault();
                     if (find != null)
                     {
                        // Peak uses RawValue, scaled by convert to the session pressure units.
                        value = convert(find.RawValue);
                     }
                  }
                  else if (e.Column.FieldName.Contains("EZ Pressure") && e.Column.FieldName.Contains("Vacuum") && currentMeasurement != null)
                  {
                     // Vacuum reads the same Peak record as the peak column, only a different
                     // field of it.
                     find = currentMeasurement.Measurements.Where(m => (("EZ " + (m.EZDevice_Type.ToString()).Substring(2) + " " + m.EZDevice_Serial.ToString()) == targetDeviceName) && m.Type == MeasurementType.Peak).FirstOrDefault();
                     if (find != null)
                     {
                        value = convert(find.RawHighestUnclosedValue);
                     }
                  }
                  else if (e.Column.FieldName.Contains("EZ Pressure") && e.Column.FieldName.Contains("Time") && currentMeasurement != null)
                  {
                     find = currentMeasurement.Measurements.Where(m => (("EZ " + (m.EZDevice_Type.ToString()).Substring(2) + " " + m.EZDevice_Serial.ToString()) == targetDeviceName) && m.Type == MeasurementType.Peak).FirstOrDefault();
                     if (find != null)
                     {
                        // Time is taken as stored, with no unit conversion.
                        value = find.LowestClosedValue;
                     }
                  }
                  else if (e.Column.FieldName.Contains("EZ Energy") && e.Column.FieldName.Contains("EnergyMeas") && currentMeasurement != null)
                  {
                     try
                     {
                        // FirstOrDefault stops at the first match, so the NullReferenceException
                        // only fires if a record with a null Device comes before any match; that
                        // is the only way into the fallback.
                        find = currentMeasurement.Measurements.Where(m => m.Device.Name == targetDeviceName && m.Type == MeasurementType.Energy).FirstOrDefault();
                     }
                     catch (NullReferenceException)
                     {
                        var serial = "";
                        // The fallback treats everything from index 10 of the tag as the serial
                        // and only looks at records of the energy gauge type, whose columns these are.
                        if (currentMeasurement.Measurements.Any(m => m.EZDevice_Type == DeviceType.EZEnergy && m.EZDevice_Serial == targetDeviceName.Substring(10)))
                        {
                           // The same query runs twice; both calls return the same first record,
                           // giving its type name, a space and its serial, e.g. "EZEnergy 77".
                           serial = currentMeasurement.Measurements.Where(m => m.EZDevice_Type == DeviceType.EZEnergy && m.EZDevice_Serial == targetDeviceName.Substring(10)).FirstOrDefault().EZDevice_Type.ToString()
                             + " " + currentMeasurement.Measurements.Where(m => m.EZDevice_Type == DeviceType.EZEnergy && m.EZDevice_Serial == targetDeviceName.Substring(10)).FirstOrDefault().EZDevice_Serial.ToString();
                        }
                        // The tag from index 3 with "EZ" in front is the text the built serial
                        // label has to equal before the serial-only lookup runs: the tag
                        // "EZ Energy 77" gives "EZEnergy 77".
                        var modifiedEZName = "EZ" + targetDeviceName.Substring(3);

                        //legacy device
                        if (serial == modifiedEZName)
                        {
                           // A legacy record is matched by serial and reading type only, without
                           // checking the device type.
                           find = currentMeasurement.Measurements.Where(m => m.EZDevice_Serial == targetDeviceName.Substring(10) && m.Type == MeasurementType.Energy).FirstOrDefault();
                        }

                     }
                     // If the fallback leaves find null, value stays 0 and the cell stays blank.
                     if (find != null && find.Type == MeasurementType.Energy)
                     {
                        // The energy reading uses ActualValue with no unit conversion.
                        value = find.ActualValue;
                     }

                  }
                  else if (e.Column.FieldName.Contains("EZ Energy") && e.Column.FieldName.Contains("Force") && currentMeasurement != null)
                  {
                     try
                     {
                        // Same name-first lookup and serial fallback as the energy branch,
                        // filtered to Force records.
                        find = currentMeasurement.Measurements.Where(m => m.Device.Name == targetDeviceName && m.Type == MeasurementType.Force).FirstOrDefault();
                     }
                     catch (NullReferenceException)
                     {
                        var serial = "";
                        if (currentMeasurement.Measurements.Any(m => m.EZDevice_Type == DeviceType.EZEnergy && m.EZDevice_Serial == targetDeviceName.Substring(10)))
                        {
                           serial = currentMeasurement.Measurements.Where(m => m.EZDevice_Type == DeviceType.EZEnergy && m.EZDevice_Serial == targetDeviceName.Substring(10)).FirstOrDefault().EZDevice_Type.ToString()
                             + " " + currentMeasurement.Measurements.Where(m => m.EZDevice_Type == DeviceType.EZEnergy && m.EZDevice_Serial == targetDeviceName.Substring(10)).FirstOrDefault().EZDevice_Serial.ToString();
                        }
                        var modifiedEZName = "EZ" + targetDeviceName.Substring(3);

                        //this is legacy support
                        if (serial == modifiedEZName)
                        {
                           find = currentMeasurement.Measurements.Where(m => m.EZDevice_Serial == targetDeviceName.Substring(10) && m.Type == MeasurementType.Force).FirstOrDefault();
                        }

                     }
                     if (find != null && find.Type == MeasurementType.Force)
                     {
                        // Force goes through Converter using the energy force units from the
                        // session settings.
                        value = Converter.ConvertForceUnits(find.RawValue, App.SessionSettings.EnergyForceUnits);
                     }

                  }
                  else if (e.Column.FieldName.Contains("EZ Energy") && e.Column.FieldName.Contains("Speed") && currentMeasurement != null)
                  {
                     try
                     {
                        // Same lookup as the energy branch, filtered to Speed records.
                        find = currentMeasurement.Measurements.Where(m => m.Device.Name == targetDeviceName && m.Type == MeasurementType.Speed).FirstOrDefault();
                     }
                     catch (NullReferenceException)
                     {
                        var serial = "";
                        if (currentMeasurement.Measurements.Any(m => m.EZDevice_Type == DeviceType.EZEnergy && m.EZDevice_Serial == targetDeviceName.Substring(10)))
                        {
                           serial = currentMeasurement.Measurements.Where(m => m.EZDevice_Type == DeviceType.EZEnergy && m.EZDevice_Serial == targetDeviceName.Substring(10)).FirstOrDefault().EZDevice_Type.ToString()
                             + " " + currentMeasurement.Measurements.Where(m => m.EZDevice_Type == DeviceType.EZEnergy && m.EZDevice_Serial == targetDeviceName.Substring(10)).FirstOrDefault().EZDevice_Serial.ToString();
                        }

                        var modifiedEZName = "EZ" + targetDeviceName.Substring(3);

                        //legacy device
                        if (serial == modifiedEZName)
                        {
                           find = currentMeasurement.Measurements.Where(m => m.EZDevice_Serial == targetDeviceName.Substring(10) && m.Type == MeasurementType.Speed).FirstOrDefault();
                        }

                     }
                     if (find != null && find.Type == MeasurementType.Speed)
                     {
                        value = Converter.ConvertSpeedUnits(find.RawValue, App.SessionSettings.EnergySpeedUnits);
                     }
                  }
                  else if (e.Column.FieldName.Contains("EZ Energy") && e.Column.FieldName.Contains("Angle") && currentMeasurement != null)
                  {
                     try
                     {
                        // Same lookup as the energy branch, filtered to Angle records.
                        find = currentMeasurement.Measurements.Where(m => m.Device.Name == targetDeviceName && m.Type == MeasurementType.Angle).FirstOrDefault();
                     }
                     catch (NullReferenceException)
                     {
                        var serial = "";
                        if (currentMeasurement.Measurements.Any(m => m.EZDevice_Type == DeviceType.EZEnergy && m.EZDevice_Serial == targetDeviceName.Substring(10)))
                        {
                           serial = currentMeasurement.Measurements.Where(m => m.EZDevice_Type == DeviceType.EZEnergy && m.EZDevice_Serial == targetDeviceName.Substring(10)).FirstOrDefault().EZDevice_Type.ToString()
                             + " " + currentMeasurement.Measurements.Where(m => m.EZDevice_Type == DeviceType.EZEnergy && m.EZDevice_Serial == targetDeviceName.Substring(10)).FirstOrDefault().EZDevice_Serial.ToString();
                        }
                        var modifiedEZName = "EZ" + targetDeviceName.Substring(3);

                        if (serial == modifiedEZName)
                        {
                           find = currentMeasurement.Measurements.Where(m => m.EZDevice_Serial == targetDeviceName.Substring(10) && m.Type == MeasurementType.Angle).FirstOrDefault();
                        }

                     }
                     if (find != null && find.Type == MeasurementType.Angle)
                     {
                        // The angle is shown as stored in ActualValue.
                        value = find.ActualValue;
                     }

                  }
                  else if (e.Column.FieldName.Contains("EZ Kinetic") && currentMeasurement != null)
                  {
                     // There is no type filter and no local catch. The first record whose device
                     // name matches is used, and a null Device before it throws into the outer
                     // catch.
                     find = currentMeasurement.Measurements.Where(m  => m.Device.Name == targetDeviceName).FirstOrDefault();
                     if (find != null) value = find.ActualValue;
                  }
                  else if (e.Column.FieldName.Contains("EZ Speed") && currentMeasurement != null)
                  {
                     // Uses the same composed label as the pressure branches and accepts any
                     // reading type.
                     find = currentMeasurement.Measurements.Where(m => ("EZ " + (m.EZDevice_Type.ToString()).Substring(2) + " " + m.EZDevice_Serial.ToString()) == targetDeviceName).FirstOrDefault();
                     if (find != null) value = Converter.ConvertSpeedUnits(find.RawValue,App.SessionSettings.SpeedUnits);
                  }

                  // A genuine zero reading is also left blank, the same as when nothing matched.
                  if (value != 0) e.Value = value;
               }
            }
            catch (Exception)
            {
               
            }
         }
      }

      /// <summary>
      /// Scales a raw pressure (mbar) to App.SessionSettings.PressureUnits. For example, raw 1.5 gives
      /// 1.5 for mbar, 150 for Pascal, 1.5 × 0.75006157584566 = 1.125… rounded to 1.13 for mmHg, and
      /// 15.2957… rounded to 15.3 for mmH2O.
      /// </summary>
      private double convert(double rawpressure)
      {
         switch (App.SessionSettings.PressureUnits)
         {
            case UnitsOfMeasurement.Millibar:
               return rawpressure;
            case UnitsOfMeasurement.Pascal:
               // The Pascal result is not rounded, unlike the two cases below it.
               return (rawpressure * 100);
            case UnitsOfMeasurement.mmHg:
               return Math.Round((rawpressure * 0.75006157584566), 2);
            case UnitsOfMeasurement.mmH2O:
               return Math.Round((rawpressure * 10.197162129779), 2);
         }
         // Any other unit returns 0, which the grid callback then shows as a blank cell.
         return 0;
      }
   }
}
