/*
 * Builds the measurement grid's columns from the currently filtered measurements, and adds each
 * column only when no column with its field name exists yet, so the method can run again after
 * every filter change without duplicating columns. It first gathers one device for every
 * measurement, building one from the stored serial and type when the measurement carries none. It
 * then adds general record columns, reading columns for each distinct device name, and two
 * curve-data columns when any dynamometer or engine-map device is present. Every new column gets
 * the current column count as its visible index, so the order of the Add calls is the display
 * order. The method reads the filtered list from mainViewModel and changes only measurementGrid.
 */
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Charts;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Ribbon;
using DevExpress.XtraPrinting;
using CalvoMex.EZAnything.Data;
using CalvoMex.EZAnything.Data.Models;

using System;
using System.Linq;
using System.Data.SqlClient;
using System.Data.Entity;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using CalvoMex.EZAnything;
using System.Collections.Generic;
using System.Runtime.CompilerServices;



using MahApps.Metro.Controls;
using MoreLinq;
using DevExpress.Utils;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.Grid;
using System.Windows.Threading;
using DevExpress.Xpf.Layout.Core;
using System.Data.SqlClient;
using System.Data.Entity;
using System.Windows.Threading;
using CalvoMex.EZAnything.Data.Models;
using System.IO.Compression;
using MoreLinq;
using DevExpress.Data;
using System.ComponentModel;
using System.Runtime.Serialization.Json;



namespace Audit
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : DXRibbonWindow
    {
        #region Methods
        #region Grid Methods
        /// <summary>
        /// Loops through all filtered measurements and populates column headers and widths accordingly for devices and measurement name.
        /// </summary>
        private void PopulateMeasurementColumns()
        {
            // Pins the colDelete column to the first visible position before anything is appended,
            // so every column added below comes after it.
            measurementGrid.Columns.GetColumnByName("colDelete").VisibleIndex = 0;

            // Holds one entry per measurement, repeats included. Three measurements taken with the
            // same dynamometer add three entries here, but the DistinctBy below reduces them to
            // one set of columns.
            List<EZSimpleDevice> Devices = new List<EZSimpleDevice>();

            foreach (CompleteMeasurement fm in mainViewModel.CompleteMeasurementsViewModel.FilteredMeasurements)
            {
                foreach (Measurement m in fm.Measurements)
                {
                    EZSimpleDevice device = m.Device;

                    // When a measurement has no device object, one is built from the serial and
                    // type stored on the measurement. The last two constructor arguments are
                    // passed as 0 and an empty string, so only serial, type and whatever the
                    // wrapper derives from them can be relied on downstream.
                    if (device == null)
                    {
                        EZDevice ezDevice = new EZDevice(m.EZDevice_Serial, m.EZDevice_Type, 0, "");
                        device = new EZSimpleDevice(ref ezDevice);
                    }

                    Devices.Add(device);
                }
            }

            // The general columns are added only when the filtered list holds at least one
            // measurement. With an empty filter, the only change this method makes is moving
            // colDelete.
            if (Devices.Any())
            {
                // Each general column is found by FieldName, not by header. An existing column is
                // left where it is, with its current settings, instead of being re-added.
                var timeStampColumn = measurementGrid.Columns.FirstOrDefault(c => c.FieldName == "TimeStamp");

                if (timeStampColumn == null)
                {
                    // VisibleIndex is read before Add runs, so the new column lands after every
                    // existing one. With four columns already present, it gets index 4 and the
                    // count becomes 5.
                    measurementGrid.Columns.Add(new GridColumn()
                    {
                        Header = "TimeStamp",
                        FieldName = "TimeStamp",
                        ReadOnly = true,
                        UnboundType = DevExpress.Data.UnboundColumnType.Bound,
                        Visible = true,
                        AllowEditing = DefaultBoolean.False,
                        Width = 100,
                        VisibleIndex = measurementGrid.Columns.Count
                    });

                    // The template is attached after the column is added, by finding the column
                    // again by field name. FindResource throws if no resource with the key
                    // DateTimeCellTemplate can be found from this window.
                    measurementGrid.Columns.First(c => c.FieldName == "TimeStamp").CellTemplate = (DataTemplate)FindResource("DateTimeCellTemplate");
                }

                // Vehicle, Vin, Location and Description are set as printable, bound, read-only
                // columns. Their values come from row properties with the same names.
                var vehicleColumn = measurementGrid.Columns.FirstOrDefault(c => c.FieldName == "Vehicle");

                if (vehicleColumn == null)
                {
                    measurementGrid.Columns.Add(new GridColumn()
                    {
                        AllowPrinting = true,
                        Header = "Vehicle",
                        FieldName = "Vehicle",
                        ReadOnly = true,
                        UnboundType = DevExpress.Data.UnboundColumnType.Bound,
                        Visible = true,
                        VisibleIndex = measurementGrid.Columns.Count
                    });
                }

                var vinColumn = measurementGrid.Columns.FirstOrDefault(c => c.FieldName == "Vin");

                if (vinColumn == null)
                {
                    measurementGrid.Columns.Add(new GridColumn()
                    {
                        AllowPrinting = true,
                        Header = "Vin",
                        FieldName = "Vin",
                        ReadOnly = true,
                        UnboundType = DevExpress.Data.UnboundColumnType.Bound,
                        Visible = true,
                        VisibleIndex = measurementGrid.Columns.Count
                    });
                }

                var locationColumn = measurementGrid.Columns.FirstOrDefault(c => c.FieldName == "Location");

                if (locationColumn == null)
                {
                    measurementGrid.Columns.Add(new GridColumn()
                    {
                        AllowPrinting = true,
                        Header = "Location",
                        FieldName = "Location",
                        ReadOnly = true,
                        UnboundType = DevExpress.Data.UnboundColumnType.Bound,
                        Visible = true,
                        VisibleIndex = measurementGrid.Columns.Count
                    });
                }

                // IsClosed gets a fixed width of 50 with resizing turned off, so this narrow flag
                // column keeps its size when the grid is printed or laid out.
                var isClosedColumn = measurementGrid.Columns.FirstOrDefault(c => c.FieldName == "IsClosed");

                if (isClosedColumn == null)
                {
                    measurementGrid.Columns.Add(new GridColumn()
                    {
                        Header = "IsClosed",
                        FieldName = "IsClosed",
                        ReadOnly = true,
                        UnboundType = DevExpress.Data.UnboundColumnType.Bound,
                        Visible = true,
                        AllowEditing = DefaultBoolean.False,
                        Width = 50,
                        AllowResizing = DefaultBoolean.False,
                        VisibleIndex = measurementGrid.Columns.Count
                    });
                }

                // The Description column is checked and created under the field name Description,
                // whatever the local variable is called.
                var nameColumn = measurementGrid.Columns.FirstOrDefault(c => c.FieldName == "Description");

                if (nameColumn == null)
                {
                    measurementGrid.Columns.Add(new GridColumn()
                    {
                        AllowPrinting = true,
                        Header = "Description",
                        FieldName = "Description",
                        ReadOnly = true,
                        UnboundType = DevExpress.Data.UnboundColumnType.Bound,
                        Visible = true,
                        VisibleIndex = measurementGrid.Columns.Count
                    });
                }
            }

            // DistinctBy keeps the first device for each Name. Two devices that share a Name but
            // differ in serial produce one set of columns, and the headers show the first device's
            // serial.
            foreach (EZSimpleDevice device in Devices.DistinctBy(m => m.Name))
            {
                // This check finds a column only when its FieldName equals the bare device name,
                // which only the speedometer case creates. Dynamometer and engine-map columns use
                // suffixed names, so their cases do their own existence checks.
                var dynoColumn = measurementGrid.Columns.FirstOrDefault(c => c.FieldName == device.Name);

                if (dynoColumn == null)
                {
                    switch (device.Type)
                    {
                        // A dynamometer always gets all four columns together. They are added only
                        // when none of the four exists, so if any one already exists none are
                        // added; a later run only shows those whose reading type the filter now
                        // holds.
                        case DeviceType.Dynamometer:
                            var dynoEnergyColumn = measurementGrid.Columns.FirstOrDefault(c => c.FieldName == device.Name + "EnergyMeas");
                            var dynoForceColumn = measurementGrid.Columns.FirstOrDefault(c => c.FieldName == device.Name + "Force");
                            var dynoSpeedColumn = measurementGrid.Columns.FirstOrDefault(c => c.FieldName == device.Name + "Speed");
                            var dynoAngleColumn = measurementGrid.Columns.FirstOrDefault(c => c.FieldName == device.Name + "Angle");

                            if (dynoEnergyColumn == null && dynoForceColumn == null && dynoSpeedColumn == null && dynoAngleColumn == null)
                            {
                                // Energy is shown only if some filtered measurement of the
                                // steering-wheel type came from this device, matched on both type
                                // and serial. Otherwise the column is still created but hidden, so
                                // the full set exists for the device and is not added again later.
                                if (mainViewModel.CompleteMeasurementsViewModel.FilteredMeasurements.Any(fm => fm.Measurements.Any(m => m.Type == MeasurementType.SteeringWheelDynamometer && m.EZDevice_Type == device.Type && m.EZDevice_Serial == device.SerialNumber)))
                                {
                                    // Reading columns carry the device name in Tag, which ties
                                    // them to their device. Their Decimal unbound type means the
                                    // row object needs no property with this field name, and the
                                    // grid's unbound-data mechanism must supply the values.
                                    measurementGrid.Columns.Add(new GridColumn()
                                    {
                                        Tag = device.Name,
                                        Header = "Energy (" + device.SerialNumber + ")",
                                        FieldName = device.Name + "EnergyMeas",
                                        ReadOnly = true,
                                        UnboundType = DevExpress.Data.UnboundColumnType.Decimal,
                                        Visible = true,
                                        VisibleIndex = measurementGrid.Columns.Count,
                                    });
                                }
                                else
                                {
                                    measurementGrid.Columns.Add(new GridColumn()
                                    {
                                        Tag = device.Name,
                                        Header = "Energy (" + device.SerialNumber + ")",
                                        FieldName = device.Name + "EnergyMeas",
                                        ReadOnly = true,
                                        UnboundType = DevExpress.Data.UnboundColumnType.Decimal,
                                        Visible = false,
                                        VisibleIndex = measurementGrid.Columns.Count,
                                    });
                                }

                                // The Force column follows the EffortDynamometer measurement type.
                                // For a device with only effort readings, Force is visible and
                                // Energy, Speed and Angle are hidden.
                                if (mainViewModel.CompleteMeasurementsViewModel.FilteredMeasurements.Any(fm => fm.Measurements.Any(m => m.Type == MeasurementType.EffortDynamometer && m.EZDevice_Type == device.Type && m.EZDevice_Serial == device.SerialNumber)))
                                {
                                    measurementGrid.Columns.Add(new GridColumn()
                                    {
                                        Tag = device.Name,
                                        Header = "Force (" + device.SerialNumber + ")",
                                        FieldName = device.Name + "Force",
                                        ReadOnly = true,
                                        UnboundType = DevExpress.Data.UnboundColumnType.Decimal,
                                        Visible = true,
                                        VisibleIndex = measurementGrid.Columns.Count,
                                    });
                                }
                                else
                                {
                                    measurementGrid.Columns.Add(new GridColumn()
                                    {
                                        Tag = device.Name,
                                        Header = "Force (" + device.SerialNumber + ")",
                                        FieldName = device.Name + "Force",
                                        ReadOnly = true,
                                        UnboundType = DevExpress.Data.UnboundColumnType.Decimal,
                                        Visible = false,
                                        VisibleIndex = measurementGrid.Columns.Count,
                                    });
                                }

                                // Each visibility test rescans the whole filtered list, so a
                                // dynamometer costs four full passes over all measurements.
                                if (mainViewModel.CompleteMeasurementsViewModel.FilteredMeasurements.Any(fm => fm.Measurements.Any(m => m.Type == MeasurementType.SpeedDynamometer && m.EZDevice_Type == device.Type && m.EZDevice_Serial == device.SerialNumber)))
                                {
                                    measurementGrid.Columns.Add(new GridColumn()
                                    {
                                        Tag = device.Name,
                                        Header = "Speed (" + device.SerialNumber + ")",
                                        FieldName = device.Name + "Speed",
                                        ReadOnly = true,
                                        UnboundType = DevExpress.Data.UnboundColumnType.Decimal,
                                        Visible = true,
                                        VisibleIndex = measurementGrid.Columns.Count,
                                    });
                                }
                                else
                                {
                                    measurementGrid.Columns.Add(new GridColumn()
                                    {
                                        Tag = device.Name,
                                        Header = "Speed (" + device.SerialNumber + ")",
                                        FieldName = device.Name + "Speed",
                                        ReadOnly = true,
                                        UnboundType = DevExpress.Data.UnboundColumnType.Decimal,
                                        Visible = false,
                                        VisibleIndex = measurementGrid.Columns.Count,
                                    });
                                }

                                // Angle follows the Angle measurement type for this device. It is
                                // the last of the four, so it takes the highest visible index in
                                // the set.
                                if (mainViewModel.CompleteMeasurementsViewModel.FilteredMeasurements.Any(fm => fm.Measurements.Any(m => m.Type == MeasurementType.Angle && m.EZDevice_Type == device.Type && m.EZDevice_Serial == device.SerialNumber)))
                                {
                                    measurementGrid.Columns.Add(new GridColumn()
                                    {
                                        Tag = device.Name,
                                        Header = "Angle (" + device.SerialNumber + ")",
                                        FieldName = device.Name + "Angle",
                                        ReadOnly = true,
                                        UnboundType = DevExpress.Data.UnboundColumnType.Decimal,
                                        Visible = true,
                                        VisibleIndex = measurementGrid.Columns.Count,
                                    });
                                }
                                else
                                {
                                    measurementGrid.Columns.Add(new GridColumn()
                                    {
                                        Tag = device.Name,
                                        Header = "Angle (" + device.SerialNumber + ")",
                                        FieldName = device.Name + "Angle",
                                        ReadOnly = true,
                                        UnboundType = DevExpress.Data.UnboundColumnType.Decimal,
                                        Visible = false,
                                        VisibleIndex = measurementGrid.Columns.Count,
                                    });
                                }

                            }
                            else
                            {
                                // A column created hidden is shown once the filter holds this
                                // device's readings of its type, by the same tests as above.
                                Func<MeasurementType, bool> hasReadings = type => mainViewModel.CompleteMeasurementsViewModel.FilteredMeasurements.Any(fm => fm.Measurements.Any(m => m.Type == type && m.EZDevice_Type == device.Type && m.EZDevice_Serial == device.SerialNumber));
                                if (dynoEnergyColumn != null && hasReadings(MeasurementType.SteeringWheelDynamometer)) dynoEnergyColumn.Visible = true;
                                if (dynoForceColumn != null && hasReadings(MeasurementType.EffortDynamometer)) dynoForceColumn.Visible = true;
                                if (dynoSpeedColumn != null && hasReadings(MeasurementType.SpeedDynamometer)) dynoSpeedColumn.Visible = true;
                                if (dynoAngleColumn != null && hasReadings(MeasurementType.Angle)) dynoAngleColumn.Visible = true;
                            }
                            // After the dynamometer case, the columns for this device are
                            // complete, whether they were added visible, hidden or not at all.
                            break;

                        case DeviceType.EngineMap:
                            // Only the Peak column is checked. If it exists, Vacuum and Time are
                            // assumed to exist as well and none of the three is added. Unlike the
                            // dynamometer columns, all three are always visible and don't depend
                            // on the measurement type.
                            if (measurementGrid.Columns.FirstOrDefault(c => c.FieldName == device.Name + "Peak") == null)
                            {
                                measurementGrid.Columns.Add(new GridColumn()
                                {
                                    Tag = device.Name,
                                    Header = "Peak (" + device.SerialNumber + ")",
                                    FieldName = device.Name + "Peak",
                                    ReadOnly = true,
                                    UnboundType = DevExpress.Data.UnboundColumnType.Decimal,
                                    Visible = true,
                                    VisibleIndex = measurementGrid.Columns.Count,
                                });

                                // Vacuum comes directly after Peak because its visible index is
                                // taken from the count, which the Peak add just raised by one.
                                measurementGrid.Columns.Add(new GridColumn()
                                {
                                    Tag = device.Name,
                                    Header = "Vacuum (" + device.SerialNumber + ")",
                                    FieldName = device.Name + "Vacuum",
                                    ReadOnly = true,
                                    UnboundType = DevExpress.Data.UnboundColumnType.Decimal,
                                    Visible = true,
                                    VisibleIndex = measurementGrid.Columns.Count,
                                });

                                // The header reads Time Difference, but the field name uses the
                                // suffix Time. Any code that reads or fills this column must use
                                // the Time suffix.
                                measurementGrid.Columns.Add(new GridColumn()
                                {
                                    Tag = device.Name,
                                    Header = "Time Difference (" + device.SerialNumber + ")",
                                    FieldName = device.Name + "Time",
                                    ReadOnly = true,
                                    UnboundType = DevExpress.Data.UnboundColumnType.Decimal,
                                    Visible = true,
                                    VisibleIndex = measurementGrid.Columns.Count,
                                });
                            }
                            break;

                        // A speedometer gets one column whose FieldName is the bare device name.
                        // That is the exact name the check above looks for, so it is added only
                        // once.
                        case DeviceType.Speedometer:
                            measurementGrid.Columns.Add(new GridColumn()
                            {
                                Tag = device.Name,
                                Header = "Speed (" + device.SerialNumber + ")",
                                FieldName = device.Name,
                                ReadOnly = true,
                                UnboundType = DevExpress.Data.UnboundColumnType.Decimal,
                                Visible = true,
                                VisibleIndex = measurementGrid.Columns.Count,
                            });
                            break;
                    }
                }
            }

            // Only lists that contain a dynamometer or engine-map device get the curve columns. A
            // list with speedometers only never receives them.
            if (Devices.Any())
            {
                // Engine-map devices qualify even though their own columns are always visible. One
                // such device anywhere in the list is enough to add both columns.
                if (Devices.FirstOrDefault(d => d.Type == DeviceType.Dynamometer || d.Type == DeviceType.EngineMap) != null)
                {
                    // Data Downloaded is a bound, read-only column left out of printing, since it
                    // only describes the state of the stored curve data.
                    if (measurementGrid.Columns.FirstOrDefault(c => c.FieldName == "HasCurveData") == null)
                    {
                        measurementGrid.Columns.Add(new GridColumn()
                        {
                            AllowPrinting = false,
                            Header = "Data Downloaded",
                            FieldName = "HasCurveData",
                            ReadOnly = true,
                            UnboundType = DevExpress.Data.UnboundColumnType.Bound,
                            Visible = true,
                            AllowEditing = DefaultBoolean.False,
                            VisibleIndex = measurementGrid.Columns.Count,
                        });
                    }

                    // View Data is the only column created with editing allowed, so its cell
                    // editor can take input. Grouping and sorting are turned off, and it is left
                    // out of printing.
                    if (measurementGrid.Columns.FirstOrDefault(c => c.FieldName == "ShowCurve") == null)
                    {
                        measurementGrid.Columns.Add(new GridColumn()
                        {
                            AllowPrinting = false,
                            Header = "View Data",
                            FieldName = "ShowCurve",
                            AllowGrouping = DefaultBoolean.False,
                            AllowSorting = DefaultBoolean.False,
                            UnboundType = DevExpress.Data.UnboundColumnType.Bound,
                            Visible = true,
                            AllowEditing = DefaultBoolean.True,
                            VisibleIndex = measurementGrid.Columns.Count,
                        });
                    }
                }
            }
        }
        #endregion
        #endregion
    }
}
