using System.Collections.Generic;
using System.Linq;
using System.Text;
using Aladdin.HASP;
using System.Xml.Linq;
using Newtonsoft.Json;
using System.IO;
using CalvoMex.Utils;
using CalvoMex.Data;

namespace CalvoMex.DRM
{
    public class EzKeyManager
    {
        #region Properties

        public EzKey.EzKeyType KeyType;

        public MethodOfBurning BurnMethod;

        public EzKeyData ManData;            

        public enum MethodOfBurning
        {
            KeyPresent, KeyNotPresent
        }

        public Aladdin.HASP.Hasp Hasp { get { return _hasp; } private set { _hasp = value; } }
        private Aladdin.HASP.Hasp _hasp;

        public int? Id
        {
            get
            {
                if (KeyType == EzKey.EzKeyType.Hardware)
                {
                    return GetHardwareKeyId();
                }
                else
                {
                    return GetSoftwareKeyId();
                }
            }
        }

        public EzKey.EzKeyStatus Status { get { return _status; } private set { _status = value; } }
        private SoftwareLicense _softwareLicense = null;

        EzKey.EzKeyStatus _status;

        #endregion

        public EzKeyManager()
        {
            var status = HardwareLogin();
            switch (status.ToString())
            {
                case "HaspDllBrokenOrMissing":
                    BurnMethod = MethodOfBurning.KeyNotPresent;
                    break;
                case "KeyMissing":
                    BurnMethod = MethodOfBurning.KeyNotPresent;
                    break;
                default:
                    BurnMethod = MethodOfBurning.KeyPresent;
                    break;
            }
        }

        private int? GetSoftwareKeyId()
        {
            return null;
        }

        private int? GetHardwareKeyId()
        {
            try
            {
                string xmlResult = null;
                Aladdin.HASP.HaspStatus returnStatus = Aladdin.HASP.Hasp.GetInfo(
                    "<?xml version=\"1.0\" encoding=\"UTF-8\" ?><haspscope/>",
                        "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>" +
                        "<haspformat root=\"haspscope\">" +
                        "    <hasp>" +
                        "        <attribute name=\"id\" />" +
                        "    </hasp>" +
                        "</haspformat>",
                    EzKey.EzVendorcode, ref xmlResult);
                if (returnStatus != Aladdin.HASP.HaspStatus.StatusOk)
                    return null;
                IEnumerable<int> xmlids = from item in XElement.Parse(xmlResult).Descendants("hasp")
                                          select (int)item.Attribute("id");
                if (xmlids.Count() == 1)
                    return xmlids.FirstOrDefault();
            }
            catch
            {
                // errors are ignored and null is returned
            }
            return null;
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~EzKeyManager()
        {
            Hasp?.Logout();
        }


        /// Login and read the key
        ///
        /// This method first tries to log in to the HASP key. If okay, tries to read the key. If the login fails there will not be any attempt to read the key.
        private EzKey.LoginStatusType HardwareLogin()
        {
            KeyType = EzKey.EzKeyType.Hardware;
            if (_hasp != null) { _hasp.Logout(); }
            _hasp = new Aladdin.HASP.Hasp();
            Aladdin.HASP.HaspStatus status = _hasp.Login(EzKey.EzVendorcode);
            ManData = null;

            if (status == Aladdin.HASP.HaspStatus.StatusOk)
            {
                UpdateDataFromKey();
                return EzKey.LoginStatusType.LoggedIn;
            }
            else if (status == Aladdin.HASP.HaspStatus.HaspNotFound)
            {
                return EzKey.LoginStatusType.KeyMissing;
            }
            else if (status == Aladdin.HASP.HaspStatus.HaspDllBroken || status == Aladdin.HASP.HaspStatus.HaspDllNotFound)
            {
                return EzKey.LoginStatusType.HaspDllBrokenOrMissing;
            }
            else
            {
                return EzKey.LoginStatusType.Locked;
            }
        }

    /// Updates EzKeyManager ManData from key
    ///
    /// This method gets the data from the key and feed it to format-from-string method to create the object.
        public void UpdateDataFromKey()
        {
            string str = ReadFromFile();
            ManData = EzKeyConverter.String2KeyData(str);
        }

    /// Convert data to text
    ///
        public override string ToString()
        {
            return ManData.ToString(false);
        }

    /// Convert data to text
    ///
        public string ToString(bool doFormat)
        {
            return ManData.ToString(doFormat);
        }

    /// Create C2V string using EzKeyManager ManData
    ///
    /// This method creates a string to be stored in a C2V file.
    /// It uses the data and metadata to create an encrypted string version.
    public string ExportC2V()
        {
            return Encrypt(EzKey.EzKeyHeader + ManData, EzKey.EzVendorcode);
        }

    ///Try Import (parse) a V2C file.
    ///
    /// This method tries to open and parse a V2C file with the EzKey Header format.
        public EzKey.UpdateStatus UpdateDataFromFile(string str)
        {
            EzKeyData vdata = EzKeyConverter.EncryptedString2KeyData(str); //returns null if it can not import it.
            if (vdata == null)
            {
                return EzKey.UpdateStatus.BadV2C;
            }
            else
            {
                ManData = vdata;
                return EzKey.UpdateStatus.Success;
            }
        }

        public static string StripHeader(string m)
        {
            string header = EzKey.EzKeyHeader;
            return m.Substring(header.Length, m.Length - header.Length);
        }

        public static string Decrypt(string encryptedMessage, string key)
        {
            try
            {
                return Crypto.DecryptStringAES(encryptedMessage, key);
            }
            catch (System.Exception)
            {
                return null;
            }
        }

        public static string Encrypt(string m, string key)
        {
            try
            {
                return Crypto.EncryptStringAES(m, key);
            }
            catch (System.Exception)
            {
                return null;
            }
        }

    /// Check the EzKey text header
    ///
    /// This method checks if the text provided has the EzKeyHeader string.
        public static bool HasValidHeader(string m)
        {
            int headerSize = EzKey.EzKeyHeader.Length;
            return m.Substring(0, headerSize).Equals(EzKey.EzKeyHeader);
        }

    /// Read data from HASP key or from the software license file
    ///
        private string ReadFromFile()
        {
            // First, make sure we set the object properly in the event they haven't done so already.
            if (KeyType == EzKey.EzKeyType.Default)
            {
                KeyType = EzKey.EzKeyType.Software;
            }

            if (KeyType == EzKey.EzKeyType.Hardware)
            {
                HaspFile file = _hasp.GetFile(HaspFileId.ReadWrite);

                // Get the file size
                int intFileSize = 0;
                HaspStatus status = file.FileSize(ref intFileSize);
                if (status != HaspStatus.StatusOk)
                {
                    return null;
                }

                // Prepare read buffer
                byte[] dataBuffer = new byte[intFileSize];

                // Perform read operation
                status = file.Read(dataBuffer, 0, intFileSize);
                if (status != HaspStatus.StatusOk)
                {
                    return null;
                }

                return Encoding.ASCII.GetString(dataBuffer).Trim('\0');

            }
            else if (KeyType == EzKey.EzKeyType.Software)
            {
                string jsonContent = null;

                var filename = CalvoMex.Data.Settings.SoftwareLicenseFilename;
                lock ( EzKey.SoftwareLicenseFileLock )
                {
                    if ( File.Exists ( filename ) )
                    {
                        try
                        {
                            jsonContent = File.ReadAllText ( filename );
                            jsonContent = Decrypt ( jsonContent, EzKey.EzVendorcode );
                        }
                        catch ( System.Exception )
                        {
                        }
                    }
                    else
                    {
                        return null;
                    }
                }

                try
                {
                    var newSoftwareLicense = JsonConvert.DeserializeObject<SoftwareLicense>( jsonContent );

                    int? myId = GetSoftwareKeyId();
                    if ( ( newSoftwareLicense != null ) && myId != null && ( newSoftwareLicense.KeyId == (int)myId ) )
                    {
                        _softwareLicense = newSoftwareLicense;
                        return newSoftwareLicense.Data;
                    }
                }
                catch ( System.Exception )
                {
                }
            }
            return null;
        }
    }


}
