/*
 * Keeps the operator's session preferences as typed properties over one key-value settings store:
 * connection choices, recording times and sample counts, tolerance and warning limits for the EZ
 * speed, energy and kinetic devices, units, device modes, graph flags, axis options and pressure
 * series colours. Every getter calls settings.GetSetting with a string key and a default argument.
 * Every setter calls settings.SetSetting with the same key, so the key strings, not the property
 * names, link a value to what is stored. Enums are kept as ints and cast in both directions. Speed
 * limits are stored in a base form and converted on each access by the Actual* wrappers. No setter
 * calls SaveSettings; the caller does that.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using CalvoMex;
using CalvoMex.EZAnything;
using CalvoMex.EZAnything.Data;
using CalvoMex.DRM;
using CalvoMex.Data;
using ConnectionTypes = CalvoMex.EZAnything.Data.ConnectionTypes;
using UnitsOfMeasurement = CalvoMex.EZAnything.Data.UnitsOfMeasurement;
using DeviceMode = CalvoMex.EZAnything.Data.DeviceMode;
using DeviceType = CalvoMex.EZAnything.Data.DeviceType;
using EZUnits = CalvoMex.EZAnything.Data.EZUnits;
using AuditFeature = CalvoMex.DRM.AuditFeature;
using Settings = CalvoMex.Data.Settings;




namespace Audit.Data
{
    /// <summary>
    /// The class holds no backing fields. Each getter goes to the settings field on every access,
    /// so two instances each work through their own Settings object.
    /// </summary>
    public class SessionSettings : CalvoMex.MVVM.BindableBase
    {
        /// <summary>
        /// The one store that all properties share. The key strings passed to it are the names
        /// under which values are kept. If a key is changed in a getter but not in its setter,
        /// reads and writes go to different entries. If it is changed in both, values stored under
        /// the old key are no longer read.
        /// </summary>
        Settings settings = new Settings(new List<string>(), "Settings");
        /// <summary>
        /// Used only inside the catch branches of the tolerance getters, as the format provider for
        /// String.Format. It sets a point as the group separator and a comma as the decimal
        /// separator.
        /// </summary>
        NumberFormatInfo nfi = new NumberFormatInfo()
        { NumberGroupSeparator = ".", NumberDecimalSeparator = "," };

        //Connections
        public ConnectionTypes EnabledConnectionTypes
        {
            // The int is cast without checking, so a stored number that matches no ConnectionTypes
            // member is still returned. The default argument is 0.
            get { return (ConnectionTypes)settings.GetSetting<int>("enabledConnectionTypes", 0); }
            set { settings.SetSetting<int>("enabledConnectionTypes", (int)value); }
        }
        
        public int ConnectionType
        {
            get { return settings.GetSetting<int>("connectionType", 0); }
            set { settings.SetSetting<int>("connectionType", value); }
        }

        public int MovingAverageForceSpeed
        {
            get { return settings.GetSetting<int>("MovingAverageForceSpeed", 1); }
            set { settings.SetSetting<int>("MovingAverageForceSpeed", value); }
        }

        /// <summary>
        /// Recording times and sample counts are doubles, not ints. A caller that needs a whole
        /// sample count has to round or convert the value itself.
        /// </summary>
        public double EnergyRecordingTime
        {
            get { return settings.GetSetting<double>("EnergyRecordingTime", 3000); }
            set { settings.SetSetting<double>("EnergyRecordingTime", value); }
        }
        public double NumberOfEnergySamples
        {
            get { return settings.GetSetting<double>("NumberOfEnergySamples", 1200); }
            set { settings.SetSetting<double>("NumberOfEnergySamples", value); }
        }
        //reduce by
        public double ReduceEnergyValuesBy
        {
            get { return settings.GetSetting<double>("ReduceEnergyValuesBy", 1); }
            set { settings.SetSetting<double>("ReduceEnergyValuesBy", value); }
        }

        public double ReducePressureValuesBy
        {
            get { return settings.GetSetting<double>("ReducePressureValuesBy", 1); }
            set { settings.SetSetting<double>("ReducePressureValuesBy", value); }
        }

        public double PressureRecordingTime
        {
            get { return settings.GetSetting<double>("PressureRecordingTime", 2000); }
            set { settings.SetSetting<double>("PressureRecordingTime", value); }
        }
        public double NumberOfPressureSamples
        {
            get { return settings.GetSetting<double>("NumberOfPressureSamples", 4000); }
            set { settings.SetSetting<double>("NumberOfPressureSamples", value); }
        }

        public bool HideDeviceSettings
        {
            get { return settings.GetSetting<bool>("HideDeviceSettings", false); }
            set { settings.SetSetting<bool>("HideDeviceSettings", value); }
        }
  
	 /// <summary>
	 /// The *Base properties give the stored number unchanged, and the Actual* wrappers further
	 /// down convert it. Every speed Base getter wraps its read in try/catch, so an exception from
	 /// GetSetting leads to a second attempt.
	 /// </summary>
	 public double EzSpeedUtBase
        {
            get 
            {
                try
                {

                    return settings.GetSetting<double>("ezspeedUpperTolerance", 1200);
                }
                catch
                { return Convert.ToDouble(String.Format(nfi, "{0:0},-", settings.GetSetting<double>("ezspeedUpperTolerance", 1200))); }
}
            set { settings.SetSetting<double>("ezspeedUpperTolerance", value); }
        }
        public double EzSpeedLtBase
        {
            get 
            {
                try
                {
                    return settings.GetSetting<double>("ezspeedLowerTolerance", 400);
                }
                catch
                { return Convert.ToDouble(String.Format(nfi, "{0:0},-", settings.GetSetting<double>("ezspeedLowerTolerance", 400))); }
            
            }
            set { settings.SetSetting<double>("ezspeedLowerTolerance", value); }
        }
        /// <summary>
        /// The warning bases follow the same try/catch pattern. Their default arguments give the
        /// order lower tolerance 400 &lt; lower warning 800 &lt; upper warning 1000 &lt; upper
        /// tolerance 1200. No setter enforces that order, so a caller can store limits that cross.
        /// </summary>
        public double EzSpeedUwBase
        {
            get
            {
                try
                {
                    return settings.GetSetting<double>("EZSpeedUpperWarningBase", 1000);
                }
                catch
                { return Convert.ToDouble(String.Format(nfi, "{0:0},-", settings.GetSetting<double>("EZSpeedUpperWarningBase", 1000))); }

            }
            set { settings.SetSetting<double>("EZSpeedUpperWarningBase", value); }
        }
        public double EzSpeedLwBase
        {
            get
            {
                try
                {
                    return settings.GetSetting<double>("EZSpeedLowerWarningBase", 800);
                }
                catch
                { return Convert.ToDouble(String.Format(nfi, "{0:0},-", settings.GetSetting<double>("EZSpeedLowerWarningBase", 800))); }

            }
            set { settings.SetSetting<double>("EZSpeedLowerWarningBase", value); }
        }
        /// <summary>
        /// The gap tolerance uses the same pattern with a default argument of 50. It is a separate
        /// limit and has no place in the tolerance/warning order.
        /// </summary>
        public double EzSpeedGtBase
        {
            get
            {
                try
                {
                    return settings.GetSetting<double>("ezspeedGapTolerance", 50);
                }
                catch
                { return Convert.ToDouble(String.Format(nfi, "{0:0},-", settings.GetSetting<double>("ezspeedGapTolerance", 50))); }
            }
            set { settings.SetSetting<double>("ezspeedGapTolerance", value); }
        }
        /// <summary>
        /// The getter passes the stored base value and DeviceType.EZSPEED to
        /// Converter.ConvertSpeedUnits. The setter passes the given value and the current
        /// SpeedUnits to Converter.SpeedUnitsToBase, then stores the result through EzSpeedUtBase.
        /// Because conversion runs on every access, changing SpeedUnits changes how the next
        /// assigned value is read in, while the stored base values stay as they are.
        /// </summary>
        public double ActualEzSpeedUpperTolerance
        {
            get { return Converter.ConvertSpeedUnits(this.EzSpeedUtBase, DeviceType.EZSPEED); }
            set { this.EzSpeedUtBase = Converter.SpeedUnitsToBase(value, this.SpeedUnits); }
        }
        public double ActualEzSpeedLowerTolerance
        {
            get { return Converter.ConvertSpeedUnits(this.EzSpeedLtBase, DeviceType.EZSPEED); }
            set { this.EzSpeedLtBase = Converter.SpeedUnitsToBase(value, this.SpeedUnits); }

        }
        public double ActualEzSpeedUpperWarning
        {
            get { return Converter.ConvertSpeedUnits(this.EzSpeedUwBase, DeviceType.EZSPEED); }
            set { this.EzSpeedUwBase = Converter.SpeedUnitsToBase(value, this.SpeedUnits); }
        }
        public double ActualEzSpeedLowerWarning
        {
            get { return Converter.ConvertSpeedUnits(this.EzSpeedLwBase, DeviceType.EZSPEED); }
            set { this.EzSpeedLwBase = Converter.SpeedUnitsToBase(value, this.SpeedUnits); }
        }
        public double ActualEzSpeedGapTolerance
        {
            get { return Converter.ConvertSpeedUnits(this.EzSpeedGtBase, DeviceType.EZSPEED); }
            set { this.EzSpeedGtBase = Converter.SpeedUnitsToBase(value, this.SpeedUnits); }
        }
        public double EzEnergyUtBase
        {
            get 
            {
                try
                {
                    return settings.GetSetting<double>("ezenergyUpperTolerance", 5);
                }
                catch
                { return Convert.ToDouble(Convert.ToString(settings.GetSetting<double>(String.Format(nfi, "{0:0},-", "ezenergyUpperTolerance"), 5))); }
            }
            set { settings.SetSetting<double>("ezenergyUpperTolerance", value); }
        }
        public double EzEnergyLtBase
        {
            get 
            {
                try
                {
                    return settings.GetSetting<double>("ezenergyLowerTolerance", 4);
                }
                catch
                { return Convert.ToDouble(Convert.ToString(settings.GetSetting<double>(String.Format(nfi, "{0:0},-", "ezenergyLowerTolerance"), 4))); }
            
            }
            set { settings.SetSetting<double>("ezenergyLowerTolerance", value); }
        }

        public double EzEnergyUwBase
        {
            get
            {
                try
                {
                    return settings.GetSetting<double>("ezenergyUpperWarningTolerance", 4.8);
                }
                catch
                { return Convert.ToDouble(Convert.ToString(settings.GetSetting<double>(String.Format(nfi, "{0:0},-", "ezenergyUpperWarningTolerance"), 4.8))); }

            }
            set { settings.SetSetting<double>("ezenergyUpperWarningTolerance", value); }
        }
        public double EzEnergyLwBase
        {
            get
            {
                // Unlike the other tolerance getters, this read has no try/catch, so an exception
                // from GetSetting reaches the caller directly.
                return settings.GetSetting<double>("ezenergyLowerWarningTolerance", 4.2);                 

            }
            set { settings.SetSetting<double>("ezenergyLowerWarningTolerance", value); }
        }

        /// <summary>
        /// The remaining energy parameters have no Actual* wrapper and are always given
        /// unconverted. Their defaults are max angle 15, gap 0.5, radius 1 and multimode angle 3.
        /// Each uses the same key-based catch as the energy tolerances.
        /// </summary>
        public double EzEnergyMaBase
        {
            get {
                try
                {
                    return settings.GetSetting<double>("ezenergyMaxAngle", 15);
                }
                catch
                { return Convert.ToDouble(Convert.ToString(settings.GetSetting<double>(String.Format(nfi, "{0:0},-", "ezenergyMaxAngle"), 15))); }
            
            }
            set { settings.SetSetting<double>("ezenergyMaxAngle", value); }
        }
        public double EzEnergyGtBase
        {
            get 
                {
                    try
                    {
                        return settings.GetSetting<double>("ezenergyGapTolerance", 0.5);
                    }
                    catch
                    { return Convert.ToDouble(Convert.ToString(settings.GetSetting<double>(String.Format(nfi, "{0:0},-", "ezenergyGapTolerance"), 0.5))); }
                }
            set { settings.SetSetting<double>("ezenergyGapTolerance", value); }
        }
        public double EzEnergyRaBase
        {
            get 
            {
                try
                {
                    return settings.GetSetting<double>("ezenergyRadius", 1);
                }
                catch
                { return Convert.ToDouble(Convert.ToString(settings.GetSetting<double>(String.Format(nfi, "{0:0},-", "ezenergyRadius"), 1))); }
            
            }
            set { settings.SetSetting<double>("ezenergyRadius", value); }
        }
        public double EzEnergyMmAngleBase
        {
            get {
                try
                {
                    return settings.GetSetting<double>("ezenergyMultimodeAngle", 3);
                }
                catch
                { return Convert.ToDouble(Convert.ToString(settings.GetSetting<double>(String.Format(nfi, "{0:0},-", "ezenergyMultimodeAngle"), 3))); }
            
            }
            set { settings.SetSetting<double>("ezenergyMultimodeAngle", value); }
        }
        public int EzenergyPhysicalQty
        {
            get { return settings.GetSetting<int>("ezenergyPhysicalQty", 1); }
            set { settings.SetSetting<int>("ezenergyPhysicalQty", value); }
        }

        /// <summary>
        /// Stored as the int value of the AuditFeature member. The default argument is the int of
        /// AuditFeature.AUDIT.
        /// </summary>
        public AuditFeature SoftwareType
        {
            get { return (AuditFeature)settings.GetSetting<int>("SoftwareType", (int) AuditFeature.AUDIT); }
            set { settings.SetSetting<int>("SoftwareType", (int) value); }
        }

        /// <summary>
        /// Unit selections are stored as ints with numeric default arguments, and each getter casts
        /// that int straight to the enum. A stored number is therefore read through the enum's
        /// member values. Changing those values would change how settings already stored are read.
        /// </summary>
        public UnitsOfMeasurement SpeedUnits
        {
            get { return (UnitsOfMeasurement)settings.GetSetting<int>("speedUnits", 0); }
            set { settings.SetSetting<int>("speedUnits", (int)value); }
        }

        public UnitsOfMeasurement PressureUnits
        {
            get { return (UnitsOfMeasurement)settings.GetSetting<int>("pressureUnits", (int)UnitsOfMeasurement.Millibar); }
            set { settings.SetSetting<int>("pressureUnits", (int)value); }
        }

        public UnitsOfMeasurement EnergyForceUnits
        {
            get { return (UnitsOfMeasurement)settings.GetSetting<int>("forceUnits", (int)UnitsOfMeasurement.Newtons); }
            set { settings.SetSetting<int>("forceUnits", (int)value); }
        }

        public UnitsOfMeasurement EnergyUnits
        {
            get { return (UnitsOfMeasurement)settings.GetSetting<int>("energyUnits", (int)UnitsOfMeasurement.Joules); }
            set { settings.SetSetting<int>("energyUnits", (int)value); }
        }

        public UnitsOfMeasurement EnergySpeedUnits
        {
            get { return (UnitsOfMeasurement)settings.GetSetting<int>("energySpeedUnits", 0); }
            set { settings.SetSetting<int>("energySpeedUnits", (int)value); }
        }
        

       
        /// <summary>
        /// EnergyAngularUnits and KineticForceUnits are typed as EZUnits, while the other unit
        /// properties use UnitsOfMeasurement. All of them are stored the same way, as ints.
        /// </summary>
        public EZUnits EnergyAngularUnits
        {
             get { return (EZUnits)settings.GetSetting<int>("angularUnits", 3); }
             set { settings.SetSetting<int>("angularUnits", (int)value); }
        }

        public EZUnits KineticForceUnits
        {
            get { return (EZUnits)settings.GetSetting<int>("KineticForceUnits", 0); }
            set { settings.SetSetting<int>("KineticForceUnits", (int)value); }
        }

        public UnitsOfMeasurement KineticEnergyUnits
        {
            get { return (UnitsOfMeasurement)settings.GetSetting<int>("KineticEnergyUnits", 0); }
            set { settings.SetSetting<int>("KineticEnergyUnits", (int)value); }
        }


        public CalvoMex.EZAnything.Data.DeviceMode EZSpeedMode
        {
            get { return (CalvoMex.EZAnything.Data.DeviceMode)settings.GetSetting<int>("ezspeedMode", (int)DeviceMode.TWO_WAY); }
            // The setter ignores value and always stores DeviceMode.TWO_WAY, which is also the
            // getter's default argument. Assigning any other mode leaves TWO_WAY in the store.
            set { settings.SetSetting<int>("ezspeedMode", (int)DeviceMode.TWO_WAY); }
        }
        public CalvoMex.EZAnything.Data.DeviceMode EZEnergyMode
        {
            get {return (CalvoMex.EZAnything.Data.DeviceMode)settings.GetSetting<int>("ezenergyMode", (int)DeviceMode.ENERGY);}
            set {settings.SetSetting<int>("ezenergyMode", (int)value);}
        }
        public CalvoMex.EZAnything.Data.DeviceMode EZPressureMode
        {
            get {return (CalvoMex.EZAnything.Data.DeviceMode)settings.GetSetting<int>("ezpressureMode", (int)DeviceMode.FOUR_WAY);}
            // As with EZSpeedMode, the setter ignores value and always stores DeviceMode.FOUR_WAY,
            // which is also the getter's default.
            set {settings.SetSetting<int>("ezpressureMode", (int)DeviceMode.FOUR_WAY);}
        }
        public CalvoMex.EZAnything.Data.DeviceMode EZKineticMode
        {
            get { return (CalvoMex.EZAnything.Data.DeviceMode)settings.GetSetting<int>("EZKineticMode", 0); }
            set { settings.SetSetting<int>("EZKineticMode", (int)value); }
        }

        /// <summary>
        /// The three active-door-only graph flags default to false. The tolerance-line flags that
        /// follow default to true.
        /// </summary>
        public bool ShowActiveDoorOnlyInGraph
        {
            get {return settings.GetSetting<bool>("showActiveDoorOnlyInGraph", false);}
            set {settings.SetSetting<bool>("showActiveDoorOnlyInGraph", value);}
        }

        public bool ShowActiveDoorOnlyInKineticGraph
        {
            get { return settings.GetSetting<bool>("showActiveDoorOnlyInKineticGraph", false); }
            set { settings.SetSetting<bool>("showActiveDoorOnlyInKineticGraph", value); }
        }

        public bool ShowActiveDoorOnlyInEnergyGraph
        {
            get { return settings.GetSetting<bool>("showActiveDoorOnlyInEnergyGraph", false); }
            set { settings.SetSetting<bool>("showActiveDoorOnlyInEnergyGraph", value); }
        }

        public bool ShowEzspeedToleranceLines
        {
            get { return settings.GetSetting<bool>("showEzSpeedToleranceLines", true);}
            set { settings.SetSetting<bool>("showEzSpeedToleranceLines", value);}
        }

        public bool ShowEzenergyToleranceLines
        {
            get { return settings.GetSetting<bool>("showEzEnergyToleranceLines", true); }
            set { settings.SetSetting<bool>("showEzEnergyToleranceLines", value); }
        }

        public bool ShowEzKineticToleranceLines
        {
            get { return settings.GetSetting<bool>("showEzKineticToleranceLines", true); }
            set { settings.SetSetting<bool>("showEzKineticToleranceLines", value); }
        }
    
        public bool ShowActiveDevicesOnly
        {
            get {return settings.GetSetting<bool>("showActiveDevicesOnly", false);}
            set {settings.SetSetting<bool>("showActiveDevicesOnly", value);}
        }

        /// <summary>
        /// The property name reads "Connect", but the key is "showOnlyPreviouslyConnectedDevices".
        /// The key string must stay as it is, or values stored earlier are no longer found.
        /// </summary>
        public bool ShowOnlyPreviouslyConnectDevices
        {
            get { return settings.GetSetting<bool>("showOnlyPreviouslyConnectedDevices", false); }
            set { settings.SetSetting<bool>("showOnlyPreviouslyConnectedDevices", value); }
        }

        /// <summary>
        /// Each axis option is an int with a default argument of 1.
        /// </summary>
        public Int32 EzSpeedAxisOption
        {
            get { return settings.GetSetting<int>("EzSpeedAxisOption", 1); }
            set { settings.SetSetting<int>("EzSpeedAxisOption", value); }
        }

        /// <summary>
        /// EzEnergyEnergyAxisOption reads and writes the key "EzEnergyAxisOption", not a key that
        /// matches its own name.
        /// </summary>
        public Int32 EzEnergyEnergyAxisOption
        {
            get { return settings.GetSetting<int>("EzEnergyAxisOption", 1); }
            set { settings.SetSetting<int>("EzEnergyAxisOption", value); }
        }

        public Int32 EzKineticAxisOption
        {
            get { return settings.GetSetting<int>("EzKineticAxisOption", 1); }
            set { settings.SetSetting<int>("EzKineticAxisOption", value); }
        }

        #region GRAPH
        /// <summary>
        /// Series colours are kept as strings in WPF's #AARRGGBB hex form, with FF as the alpha
        /// byte in every default. A consumer has to convert them to a Color or Brush. A malformed
        /// string is stored without any check.
        /// </summary>
        public string PressureSeries1Color
        {
            get { return settings.GetSetting<string>("pressureSeries1Color", "#FF4F81BD"); }
            set { settings.SetSetting<string>("pressureSeries1Color", value); }
        }
        public string PressureSeries2Color
        {
            get { return settings.GetSetting<string>("pressureSeries2Color", "#FFC0504D"); }
            set { settings.SetSetting<string>("pressureSeries2Color", value); }
        }
        public string PressureSeries3Color
        {
            get { return settings.GetSetting<string>("pressureSeries3Color", "#FF9BBB59"); }
            set { settings.SetSetting<string>("pressureSeries3Color", value); }
        }
        public string PressureSeries4Color
        {
            get { return settings.GetSetting<string>("pressureSeries4Color", "#FF8064A2"); }
            set { settings.SetSetting<string>("pressureSeries4Color", value); }
        }
        public bool PressureLinesVisible
        {
            get { return settings.GetSetting<bool>("pressureLinesVisible", true); }
            set { settings.SetSetting<bool>("pressureLinesVisible", value); }
        }
        #endregion

        #region _EZKinetic_
        public double EzKineticUtBase
        {
            get
            {
                try
                {
                    // The type argument is left out here, so the compiler infers double from the
                    // 12.0 literal. Writing 12 instead would infer int and give a different
                    // GetSetting call.
                    return settings.GetSetting("ezKineticUpperTolerance", 12.0);
                }
                catch
                {
                    return Convert.ToDouble(Convert.ToString(settings.GetSetting<double>(String.Format(nfi, "{0:0},-", "ezKineticUpperTolerance"), 12.0)));
                }
            }
            set
            {
                settings.SetSetting<double>("ezKineticUpperTolerance", value);
            }
        }
        public double EzKineticUwBase
        {
            get
            {
                try
                {
                    // Kinetic default arguments give the order lower tolerance 4.0 < lower warning
                    // 4.5 < upper warning 11.5 < upper tolerance 12.0. The kinetic catch branches
                    // retry with the key-plus-",-" form used by the energy getters.
                    return settings.GetSetting<double>("EZKineticUpperWarningBase", 11.5);
                }
                catch
                {
                    return Convert.ToDouble(Convert.ToString(settings.GetSetting<double>(String.Format(nfi, "{0:0},-", "EZKineticUpperWarningBase"), 11.5)));
                }

            }
            set
            {
                settings.SetSetting<double>("EZKineticUpperWarningBase", value);
            }
        }
        public double EzKineticLwBase
        {
            get
            {
                try
                {
                    return settings.GetSetting<double>("EZKineticLowerWarningBase", 4.5);
                }
                catch
                {
                    return Convert.ToDouble(Convert.ToString(settings.GetSetting<double>(String.Format(nfi, "{0:0},-", "EZKineticLowerWarningBase"), 4.5)));
                }

            }
            set
            {
                settings.SetSetting<double>("EZKineticLowerWarningBase", value);
            }
        }
        public double EzKineticLtBase
        {
            get
            {
                try
                {
                    return settings.GetSetting<double>("ezKineticLowerTolerance", 4.0);
                }
                catch
                {
                    // The default in this catch is the int 4. The explicit <double> type argument
                    // converts it to 4.0.
                    return Convert.ToDouble(Convert.ToString(settings.GetSetting<double>(String.Format(nfi, "{0:0},-", "ezKineticLowerTolerance"), 4)));
                }
            }
            set
            {
                settings.SetSetting<double>("ezKineticLowerTolerance", value);
            }
        }

        public double EzKineticGtBase
        {
            get
            {
                try
                {
                    return settings.GetSetting<double>("ezKineticGapTolerance", 1.0);
                }
                catch
                {
                    return Convert.ToDouble(Convert.ToString(settings.GetSetting<double>(String.Format(nfi, "{0:0},-", "ezKineticGapTolerance"), 1.0)));
                }
            }
            set
            {
                settings.SetSetting<double>("ezKineticGapTolerance", value);
            }
        }

        /// <summary>
        /// Unlike the speed wrappers, the kinetic Actual* properties pass values straight to and
        /// from the *Base properties with no unit conversion. KineticForceUnits and
        /// KineticEnergyUnits play no part here.
        /// </summary>
        public double ActualEzKineticUpperTolerance
        {
            get { return EzKineticUtBase; }
            set { this.EzKineticUtBase = value; }
        }
        
        public double ActualEzKineticLowerTolerance
        {
            get { return EzKineticLtBase; }
            set { this.EzKineticLtBase = value; }

        }
        public double ActualEzKineticUpperWarning
        {
            get { return EzKineticUwBase; }
            set { this.EzKineticUwBase = value; }
        }
        public double ActualEzKineticLowerWarning
        {
            get { return EzKineticLwBase; }
            set { this.EzKineticLwBase = value; }
        }
        public double ActualEzKineticGapTolerance
        {
            get { return EzKineticGtBase; }
            set { this.EzKineticGtBase = value; }
        }
        #endregion
        

        
        /// <summary>
        /// Forwards to the store's own SaveSettings. None of the setters above call it, so values
        /// assigned through the properties reach settings.SaveSettings only when a caller invokes
        /// this method.
        /// </summary>
        public void SaveSettings()
        {
            settings.SaveSettings();
        }
    }
}
