using System;
using Newtonsoft.Json;

namespace CalvoMex.DRM
{
    public class EzKeyConverter
    {

    /// Convert data to V2C
    ///
    /// This method takes a V2CData object and feed it to the crypto functions in order to create the encrypted V2C string as the result.
        public static string EzKeyDataToV2C(V2CData data)
        {
            return EzKey.Encrypt(EzKey.EzKeyHeader + data.ToString(), EzKey.EzVendorcode);
        }

    /// Convert text to EzKeyData object
    ///
    /// This method tries to parse a V2C string with the EzKey header format. If all steps are passed successfully, we return a EzKeyData object.
    /// Otherwise, null will be returned.
        public static EzKeyData V2CToEzKeyData(string _V2C)
        {
            string returnString = EzKey.Decrypt(_V2C, EzKey.EzVendorcode);
            if (!EzKey.HasValidHeader(returnString))
            {
                return null;
            }
            string stripString = EzKey.StripHeader(returnString);
            try
            {
                return EzKeyData.GetKeyData(V2CData.GetLicenseData(stripString));
            }
            catch
            {
                return new EzKeyData();
            }
        }

    /// Convert text to EzKeyData object
    ///
    /// This method tries to convert an encrypted string to an EzKeyData object.
        public static EzKeyData EncryptedString2KeyData(string str)
        {
            return String2KeyData(EzKey.Decrypt(str, EzKey.EzVendorcode));
        }

        public static EzKeyData String2KeyData(string str)
        {
            if (!EzKey.HasValidHeader(str))
            {
                return null;
            }
            string stripString = EzKey.StripHeader(str);
            try
            {
                return EzKeyData.GetKeyData(stripString);
            }
            catch
            {
                return new EzKeyData();
            }
        }
    }
}
