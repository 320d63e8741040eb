using System;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace CalvoMex.DRM
{
    public class V2CData : C2VData
    {
        public LicenseType LicType;

        public DateTime ExpirationDate;

        /// <summary>
        /// The number of concurrent application instances the license can support.
        /// </summary>
        public int AppUsages;

        /// <summary>
        /// The maximum number of App instances allowed.
        /// </summary>
        public int InstancesNumber;

        /// <summary>
        /// Maximum number of devices the License can support
        /// </summary>
        public int DevicesNumber;

        /// <summary>
        /// Dictionaries for holding what Licenses the customer has.
        /// </summary>
        public Dictionary<Product, List<int>> Licenses { get; set; }


        public V2CData() : base()
        {
            LicType = LicenseType.Default;
            Licenses = new Dictionary<Product, List<int>>();
            DevicesNumber = 0;
            InstancesNumber = 1;
            AppUsages = 1;
            ExpirationDate = DateTime.UtcNow.AddMinutes(5);
        }

        public V2CData(V2CData _other) : base(_other)
        {
            LicType = _other.LicType;
            ExpirationDate = _other.ExpirationDate; 
            AppUsages = _other.AppUsages;
            InstancesNumber = _other.InstancesNumber;
            DevicesNumber = _other.DevicesNumber;
            if (_other.Licenses != null)
            {
                Licenses = new Dictionary<Product, List<int>>(_other.Licenses);
            }
        }

        /// <summary>
        /// Converts this key data into a valid V2CData object
        /// </summary>
        public V2CData(EzKeyData _keyData) : this(_keyData.LicenseData)
        {
        }

        public V2CData(EzKey.EzKeyType ezKeyType, int keyId, string orgName, string userName, string email,
            int customerId = 0,
            LicenseType licType = LicenseType.Default,
            DateTime? expirationDate = null,
            int appUsages = 1, int instancesNumber = 1, int devicesNumber = 0, Dictionary<Product, List<int>> licenses = null
            )
            : base(ezKeyType, keyId, orgName, userName, email,customerId)
        {
            LicType = licType;
            if (expirationDate != null)
            {
                ExpirationDate = (DateTime)expirationDate; 
            }
            else
            {
                ExpirationDate = DateTime.MinValue;
            }
            AppUsages = appUsages;
            InstancesNumber = instancesNumber;
            DevicesNumber = devicesNumber;
            if (licenses != null)
            {
                Licenses = new Dictionary<Product, List<int>>(licenses);
            }
        }

        ///<summary>
        /// Textrepresentation of the key
        /// </summary>
        public override string ToString()
        {
            return ToString(false);
        }

        /// <summary>
        /// Convert V2C object to text format.
        /// </summary>
        /// <param name="doFormat">Format the output by using tabs and line feeds</param>
        /// <returns>V2C Text</returns>
        public string ToString(bool doFormat)
        {
            Formatting _format = doFormat ? Formatting.Indented : Formatting.None;
            return JsonConvert.SerializeObject(this, _format);
        }

        public static V2CData GetLicenseData(string _json)
        {
            if (_json == null) { return null; }
            try
            {
                V2CData returnObject = JsonConvert.DeserializeObject<V2CData>(_json);
                return returnObject;
            }
            catch
            {
                return null;
            }
        }

    }
}
