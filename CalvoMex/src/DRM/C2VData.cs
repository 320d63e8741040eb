using Newtonsoft.Json;
using System;
using System.ComponentModel;

namespace CalvoMex.DRM
{
    public class C2VData
    {
        /// <summary>
        /// The type of key.
        /// </summary>
        public EzKey.EzKeyType EzKeyType;

        public int KeyId;

        /// <summary>
        /// Customer identification number
        /// </summary>
        public int CustomerId;

        public string OrgName;

        public string UserName;

        public string Email;

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        public C2VData()
        {
            EzKeyType = EzKey.EzKeyType.Default;
            OrgName = UserName = Email = "";
        }
        public C2VData(EzKey.EzKeyType _ezKeyType, int _keyId, string _orgName, string _userName, string _email, int _customerId = 0)
            : this()
        {
            EzKeyType = _ezKeyType;
            KeyId = _keyId;
            CustomerId = _customerId;
            OrgName = _orgName;
            UserName = _userName;
            Email = _email;
        }

        /// <summary>
        /// Converts V2C data object into a valid C2V object
        /// </summary>
        public C2VData(V2CData _V2CData) : this(_V2CData.EzKeyType, _V2CData.KeyId, _V2CData.OrgName, _V2CData.UserName, _V2CData.Email, _V2CData.CustomerId)
        {
        }

        ///<summary>
        /// Textrepresentation of the key
        /// </summary>
        public override string ToString()
        {
            return ToString(false);
        }

        /// Convert C2V to text
        ///
        /// This method serializes the C2VData object to text format. With the doFormat flag if can or can not be indented and have tabs and line feeds.
        public string ToString(bool doFormat)
        {
            Formatting _format = doFormat ? Formatting.Indented : Formatting.None;
            return JsonConvert.SerializeObject(this, _format);
        }
    }
}
