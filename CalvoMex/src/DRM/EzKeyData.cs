using CalvoMex.DRM;
using CalvoMex.Utils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CalvoMex.DRM
{
    public class EzKeyData
    {
        public V2CData LicenseData;
        public TracingInformation TracingInfo;

        public EzKeyData()
        {
            LicenseData = new V2CData();
            TracingInfo = new TracingInformation();
        }

        public EzKeyData(V2CData v2cData) : this()
        {
            LicenseData = new V2CData(v2cData);
        }

        public EzKeyData(EzKeyData _other) : this(_other.LicenseData)
        {
            TracingInfo = new TracingInformation(_other.TracingInfo);
        }

        public EzKeyData(V2CData v2cData, TracingInformation tracingInfo) : this(v2cData)
        {
            TracingInfo = tracingInfo;
        }

        public static EzKeyData GetKeyData(V2CData _V2CData)
        {
            if (_V2CData != null)
            {
                return new EzKeyData(_V2CData);
            }
            else
            {
                return null;
            }
        }

        /// Convert text to EzKeyData
        ///
        /// This method tries to deserialize the text and obtain the EzKeyData object. If fails, returns null.
        public static EzKeyData GetKeyData(string _json)
        {
            if (_json == null) { return null; }
            try
            {
                EzKeyData returnObject = JsonConvert.DeserializeObject<EzKeyData>(_json);
                return returnObject;
            }
            catch
            {
                return null;
            }
        }

        public void SetTracingInfo(TracingInformation _tracingInfo)
        {
            TracingInfo = new TracingInformation(_tracingInfo);
        }

        public void SetTracingInfo(EzKeyData _other)
        {
            if (_other.TracingInfo != null)
            {
                SetTracingInfo(_other.TracingInfo);
            }
            else
            {
                SetTracingInfo(new TracingInformation());
            }
        }

        ///<summary>
        /// Textrepresentation of the key
        /// </summary>
        public override string ToString()
        {
            return ToString(false);
        }

        /// Convert EzKeyData to text
        ///
        /// This method serializes the EzKeyData object to text format. With the doFormat flag if can or can not be indented and have tabs and line feeds.
        public string ToString(bool doFormat)
        {
            Formatting _format = doFormat ? Formatting.Indented : Formatting.None;
            return JsonConvert.SerializeObject(this, _format);
        }

        ///<summary>
        /// Returns the key id prefixed with its key type
        /// </summary>
        public string KeyId_string()
        {
            if (LicenseData.EzKeyType == EzKey.EzKeyType.Hardware)
            {
                return "HW-" + LicenseData.KeyId.ToString();
            }
            else if (LicenseData.EzKeyType == EzKey.EzKeyType.Software)
            {
                return "SW-" + LicenseData.KeyId.ToString();
            }
            return "?";
        }

        public override bool Equals(object obj)
        {
            EzKeyData m = obj as EzKeyData;
            TimeSpan TOLERANCE = TimeSpan.FromMinutes(5);
            return m != null
                && LicenseData.CustomerId.Equals(m.LicenseData.CustomerId)
                && LicenseData.KeyId.Equals(m.LicenseData.KeyId)
                && LicenseData.LicType.Equals(m.LicenseData.LicType)
                && LicenseData.InstancesNumber == m.LicenseData.InstancesNumber
                && LicenseData.DevicesNumber == m.LicenseData.DevicesNumber
                && LicensesEqual(LicenseData.Licenses, m.LicenseData.Licenses)
                && TimeEqual(LicenseData.ExpirationDate, m.LicenseData.ExpirationDate, TOLERANCE.TotalMilliseconds);
        }

        private bool TimeEqual(DateTime d1, DateTime d2, double toleranceInMilliseconds)
        {
            return Math.Abs((d1 - d2).TotalMilliseconds) <= toleranceInMilliseconds;
        }

        private static bool LicensesEqual(Dictionary<Product, List<int>> a, Dictionary<Product, List<int>> b)
        {
            if (a == b) { return true; } // Quick reference check.
            if (a == null || b == null) { return false; } // Return false if either but not both are null.
            if (a.Count != b.Count) { return false; } // Ensure we have the same number of Key Value Pairs
            // Ensure that every key in a exists in b and that its values in b and a are equal
            foreach (KeyValuePair<Product, List<int>> kvp in a)
            {
                if (!b.ContainsKey(kvp.Key)) { return false; }
                if (!SeveralUtils.ScrambledEquals(kvp.Value, b[kvp.Key])) { return false; }
            }
            return true;

        }

        public void RemoveAllLicenses()
        {
            LicenseData.Licenses = new Dictionary<Product, List<int>>();
        }
    }
}
