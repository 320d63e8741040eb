using System;

namespace CalvoMex.EZAnything.Data
{
    /// <summary>
    /// Gauge kinds. Names that callers use for the same kind share one value.
    /// </summary>
    public enum DeviceType
    {
        None = 0,
        // The speed gauge. Audit builds a gauge's grid label from ToString(), which gives the name that a binary
        // search over the sorted values meets first, so the EZ name of each family stands where that search lands.
        EzStandard = 1,
        EZSPEED = EzStandard,
        EZ = EzStandard,
        Speed = EzStandard,
        LinearSpeedGauge = EzStandard,
        Velocity = EzStandard,
        EZSpeed = EzStandard,
        Gap = EzStandard,
        Speedometer = EzStandard,
        EzSimpleConnect = 2,
        CdgTestDevice = 3,
        // The energy (door force-track) gauge: its force and gyro curves are downloaded.
        EzEnergy = 4,
        Energy = EzEnergy,
        AngularSpeedGauge = EzEnergy,
        EZForceTrack = EzEnergy,
        EZEnergy = EzEnergy,
        EZDoor = EzEnergy,
        Door = EzEnergy,
        Apb = EzEnergy,
        Dynamometer = EzEnergy,
        // The pressure (pressure-track) gauge: its pressure curve is downloaded.
        Pressure = 5,
        PressureGauge = Pressure,
        EZPressureTrack = Pressure,
        EZPressure = Pressure,
        PressureTransducer = Pressure,
        EzAudit = Pressure,
        EngineMap = Pressure,
        Kinetic = 6,
        Kinetics = Kinetic,
        DoorAndWindow = 7,
        EnergyBackRest = 9,
        UWBBR = 10
    }

    /// <summary>
    /// Gauge modes, stored by SessionSettings as ints.
    /// </summary>
    public enum DeviceMode
    {
        TWO_WAY = 0,
        Speed = TWO_WAY,
        FOUR_WAY = 1,
        Pressure = FOUR_WAY,
        PressureRegular = FOUR_WAY,
        ENERGY = 2,
        Energy = ENERGY,
        EnergyEight = 3,
        EnergyForceSingle = 4,
        EnergyForceEight = 5,
        EnergyAngular = 6,
        SystemEnergyAngle = 7,
        Radius = 8,
        Reference = 9,
        EZPunch = 10,
        GaugeContinuous = 11,
        TorqueWrench = 12,
        Latch = 13,
        Average = 14,
        LVDT = 15,
        Instantaneous = 16,
        AbsolutePeak = 17,
        RelativePeak = 18,
        Cycle = 19,
        Testing = 20,
        MeasureRaPower = 21,
        KeyenceExternalControl = 22,
        AutoSpeedAndEnergySingle = 23,
        AutoSpeedAndEnergySingleAngle = 24,
        // The energy modes whose curves Audit downloads, under the names of the modes its energy combo sends.
        DynamicEnergy = EnergyEight,
        DynamicForce = EnergyForceSingle,
        StaticEnergy = ENERGY
    }

    /// <summary>
    /// Units a gauge reports in. The order follows the stored settings: speed units from 0 (the speed combo casts
    /// its index), pressure from 4, energy 8, force from 9.
    /// </summary>
    public enum UnitsOfMeasurement
    {
        Millimeters = 0,
        Meters = 1,
        MillimeterPerSecond = Meters,
        Feet = 2,
        FeetPerSecond = Feet,
        DegreesPerSecond = 3,
        Millibar = 4,
        Minibar = Millibar,
        mBar = Millibar,
        Pascal = 5,
        Pascals = Pascal,
        Hectopascals = Pascal,
        MillimetersOfMercury = 6,
        MillimeterMercury = MillimetersOfMercury,
        MillimetersMercury = MillimetersOfMercury,
        mmHg = MillimetersOfMercury,
        MillimetersWater = 7,
        MillimeterH20 = MillimetersWater,
        mmH2O = MillimetersWater,
        Joules = 8,
        JouleEight = Joules,
        Newtons = 9,
        Newton = Newtons,
        PoundForce = 10,
        Pound = PoundForce,
        Lbs = PoundForce,
        KilogramForce = 11,
        Kilogram = KilogramForce,
        KiloGram = KilogramForce,
        Degrees = 12,
        InHg = 14,
        Inches = 15,
        Psi = 16,
        Kpa = 17,
        Bar = 18,
        InMin = 19,
        InSec = 20,
        MmSec = 21,
        MSec = 22,
        SpeedMemoryBase = 23,
        EzSpringNewton = 24,
        EzSpringPound = 25,
        EzSpringInWeight = 26,
        RaBase = 27,
        MaBase = 28,
        MmAngleBase = 29,
        PressureMemoryBase = 30,
        MegaAmps = 31
    }

    /// <summary>
    /// Unit systems and units a gauge announces as its defaults.
    /// </summary>
    public enum EZUnits
    {
        Metric = 0,
        Imperial = 1,
        Other = 2,
        CustomA = 3,
        CustomB = 4,
        CustomC = 5,
        NotDefined = 6,
        osi = 7,
        mpa = 8,
        mtpermin = 9,
        kph = 10,
        mps = 11,
        Pascal = 12,
        MilimetersOfMercury = 13,
        Newtons = 14,
        Pounds = 15,
        Kilograms = 16,
        Joules = 17,
        FootPound = 18,
        InchPound = 19
    }

    [Flags]
    public enum ConnectionTypes
    {
        None = 0,
        USB = 1,
        Wifi = 2
    }

    /// <summary>
    /// Door a gauge is measuring. The values are the door codes the gauges return (see DoorReturnLocation).
    /// </summary>
    public enum DoorLocation
    {
        Trunk = 0,
        Tailgate = Trunk,
        RightRear = 1,
        RightRearDoor = RightRear,
        RearRight = RightRear,
        RightFront = 2,
        RightFrontDoor = RightFront,
        FrontRight = RightFront,
        LeftRear = 3,
        LeftRearDoor = LeftRear,
        RearLeft = LeftRear,
        LeftFront = 4,
        LeftFrontDoor = LeftFront,
        FrontLeft = LeftFront,
        None = 5,
        NoDoor = None,
        NoneSelected = None,
        Unknown = None,
        Hood = 6
    }

    /// <summary>
    /// Door code a gauge returns: "0" trunk, "1" right rear, "2" right front, "3" left rear, "4" left front.
    /// </summary>
    public enum DoorReturnLocation
    {
        Trunk = 0,
        RightRear = 1,
        RightRearDoor = RightRear,
        RightFront = 2,
        RightFrontDoor = RightFront,
        LeftRear = 3,
        LeftRearDoor = LeftRear,
        LeftFront = 4,
        LeftFrontDoor = LeftFront,
        NoDoor = 5
    }

    /// <summary>
    /// Connection state of a gauge. Every name callers use for a ready gauge is one value.
    /// </summary>
    public enum InitializationStatus
    {
        Uninitialized = 0,
        Initializing = 1,
        Initialized = 2,
        Success = Initialized,
        Complete = Initialized,
        Enabled = Initialized,
        Active = Initialized,
        Device = Initialized
    }

    public enum MeasurementType
    {
        EZ = 0,
        Speed = EZ,
        Energy = 1,
        Kinetic = 2,
        Prev = 3,
        Force = 4,
        Angle = 5,
        Peak = 6,
        ActualEnergy = Energy,
        ActualForce = 8,
        ActualVelocity = 9,
        EZForceTrackEnergy = Energy,
        EZForceTrackSpeed = EZ,
        EffortDynamometer = 12,
        SpeedDynamometer = 13,
        SteeringWheelDynamometer = 14
    }

    public enum CurveType
    {
        Force = 0,
        Speed = 1,
        Pressure = 2,
        EnergyForce = Force,
        EnergySpeed = Speed
    }

    public enum ReadyType
    {
        Configuration = 0,
        Session = 1
    }
}
