/*
 * Exposes the fields of one EzKeyData as bindable properties. Each getter and setter reads or
 * writes straight through to KeyData.LicenseData or KeyData.TracingInfo, so edits land in the
 * wrapped object itself and no copy is kept. KeyData must be assigned before any other property
 * except AppIdString is used, or the access throws a NullReferenceException. None of the setters
 * here call a change-notification method.
 */
using CalvoMex.MVVM;

namespace CalvoMex.DRM
{
    class EZKeyViewModel : BindableBase
    {
        /// <summary>
        /// Replacing KeyData redirects every pass-through property to the new object at once.
        /// AppIdString is plain view state and is not stored in KeyData.
        /// </summary>
        public EzKeyData KeyData { get; set;}
        public string AppIdString
        {
            get;
            set;
        }

        public EzKey.EzKeyType KeyType
        {
            get
            {
                return KeyData.LicenseData.EzKeyType;
            }
            set
            {
                KeyData.LicenseData.EzKeyType = value;
            }
        }

        /// <summary>
        /// Read-only text form of the key type, taken from the enum name, so Hardware gives
        /// "Hardware".
        /// </summary>
        public string KeyTypeString
        {
            get 
            { return KeyData.LicenseData.EzKeyType.ToString(); }
        }

        public int KeyId
        {
            get
            {
                return KeyData.LicenseData.KeyId;
            }
            set
            {
                KeyData.LicenseData.KeyId = value;
            }
        }

        public int CustomerId
        {
            get
            {
                return KeyData.LicenseData.CustomerId;
            }
            set
            {
                KeyData.LicenseData.CustomerId = value;
            }
        }


        public string OrgName
        {
            get { return KeyData.LicenseData.OrgName; }
            set {
                KeyData.LicenseData.OrgName = value;
            }
        }

        public string UserName
        {
            get { return KeyData.LicenseData.UserName; }
            set
            {
                KeyData.LicenseData.UserName = value;
            }
        }

        public string Email
        {
            get { return KeyData.LicenseData.Email; }
            set
            {
                KeyData.LicenseData.Email = value;
            } 
        }


        public LicenseType LicType
        { 
            get
            {
                return KeyData.LicenseData.LicType;
            }
            set
            {
                KeyData.LicenseData.LicType = value;
            }
        }

        public System.DateTime ExpirationDate
        {
            get
            {
                return KeyData.LicenseData.ExpirationDate;
            }
            set
            {
                KeyData.LicenseData.ExpirationDate = value;
            }
        }

        /// <summary>
        /// This property and CurrentAppUsages go through KeyData.TracingInfo rather than
        /// LicenseData, so they throw if TracingInfo is null.
        /// </summary>
        public System.DateTime LastKnownTime
        {
            get
            {
                return KeyData.TracingInfo.LastKnownTime;
            }
            set
            {
                KeyData.TracingInfo.LastKnownTime = value;
            }
        }

        /// <summary>
        /// AppUsages is the licensed value in LicenseData. EzKeyData.Equals does not compare it, so
        /// changing it alone does not affect equality.
        /// </summary>
        public int AppUsages
        {
            get
            {
                return KeyData.LicenseData.AppUsages;
            }
            set
            {
                KeyData.LicenseData.AppUsages = value;
            }
        }

        public int CurrentAppUsages
        {
            get
            {
                return KeyData.TracingInfo.CurrentAppUsages;
            }
            set
            {
                KeyData.TracingInfo.CurrentAppUsages = value;
            }
        }

        /// <summary>
        /// InstancesNumber and DevicesNumber are both compared by EzKeyData.Equals, so editing
        /// either makes the data unequal to its former copy.
        /// </summary>
        public int InstancesNumber
        {
            get
            {
                return KeyData.LicenseData.InstancesNumber;
            }
            set
            {
                KeyData.LicenseData.InstancesNumber = value;
            }
        }

        public int DevicesNumber
        {
            get
            {
                return KeyData.LicenseData.DevicesNumber;
            }
            set
            {
                KeyData.LicenseData.DevicesNumber = value;
            }
        }
   }
}
