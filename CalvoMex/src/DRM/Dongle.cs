using System;
using System.Collections.Generic;

namespace CalvoMex.DRM
{
    /// <summary>
    /// List of the licensable products in CalvoMex.
    /// </summary>
    public enum Product
    {
        Audit,
        EzSlam,
        PL5,
        EZ3D,
        EZMotion,
        EZMatix,
        EZTools,
        EZAnything,
        EZVII = Audit
    }

    #region Scopes

    /// <summary>
    /// List of all possible scopes in the Audit Application
    /// </summary>
    public enum AuditFeature
    {
        NONE = int.MinValue,
        Base,
        Database,
        Multidevice,
        Download,
        AUDIT = Base,
        AuditBasic = Base,
        EZ_AUDIT_CORE = Base,
        DataStorage = Database,
        EZ_AUDIT_DOORS = Database,
        Vehicles = Database,
        CarDoor = Database,
        DualDoor = Database,
        ezLock = Database,
        multipleDevices = Multidevice,
        dataCollection = Download,
        ExportReports = Download,
        Graphs = Download,
        EZGraph = Download,
        EZ_AUDIT_OPTIONAL_GRAPHS = Download
    }

    /// <summary>
    /// List of all possible scopes in the EZ3D Application
    /// </summary>
    public enum EZ3DFeature
    {
        Base,
        Acquisition
    }

    /// <summary>
    /// List of all possible scopes in the EZTools Application
    /// </summary>
    public enum EZToolFeature
    {
        Base
    }

    /// <summary>
    /// List of all possible scopes in the EZ3DMotionScan Application
    /// </summary>
    public enum MotionFeature
    {
        Base,
        Engine,
        Wheel,
        Sync
    }

    /// <summary>
    /// List of all possible scopes in the EZMatix Application
    /// </summary>
    public enum MatixFeature
    {
        Base
    }

    /// <summary>
    /// List of all possible scopes in the EZSlam Application
    /// </summary>
    public enum SlamFeature
    {
        Base,
        Processing,
        Acquisition,
        Comparison,
        Tuneup
    }

    /// <summary>
    /// List of all possible scopes in the PL5 Application
    /// </summary>
    public enum Pl5Feature
    {
        Base,
        Vin
    }

    public enum EZAnythingFeature
    {
        Communication
    }
    #endregion

    /// <summary>
    /// Determines the type of licensing enacted on the feature. 
    /// </summary>
    public enum LicenseType
    {
        Default,
        /// <summary>
        /// Usage based licensing, where the feature will just check if the license was used or not.
        /// </summary>
        Use,
        /// <summary>
        /// Time based licensing, where the feature will check it the feature was activated in the allowed time.
        /// </summary>
        Time,
        /// <summary>
        /// Standard licensing, where the feature will check if it can run any more.
        /// </summary>
        Permanent
    }

    /// <summary>
    /// Determines wether the dongle is a software or a hardware dongle.
    /// </summary>
    public enum DongleType
    {
        Hardware,
        Software
    }
}
