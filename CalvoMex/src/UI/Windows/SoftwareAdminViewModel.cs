/*
 * Holds the organisation, user and email text for an admin window, raising a change notification
 * through BindableBase each time one of these three is set.
 */
using CalvoMex.DRM;
using CalvoMex.MVVM;
namespace CalvoMex.UI.Windows
{
    class SoftwareAdminViewModel:BindableBase
    {
        private string _CompanyName;
        private string _UserName;
        private string _Email;

        /// <summary>
        /// Stored in _CompanyName but notified under the name OrgName, which is the name bindings
        /// must use.
        /// </summary>
        public string OrgName
        {
            get { return _CompanyName; }
            set
            {
                _CompanyName = value;
                OnPropertyChanged("OrgName", false);
            }
        }

        public string UserName
        {
            get { return _UserName; }
            set
            {
                _UserName = value;
                OnPropertyChanged("UserName", false);
            }
        }
        public string Email
        {
            get { return _Email; }
            set
            {
                _Email = value;
                OnPropertyChanged("Email", false);
            }
        }

        /// <summary>
        /// Only this assembly can assign it, and assigning it raises no change notification.
        /// </summary>
        public string InstancesNumberValue
        {
            get;
            internal set;
        }


    }
}
