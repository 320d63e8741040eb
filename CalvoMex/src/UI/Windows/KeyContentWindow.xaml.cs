/*
 * Reads license and tracing data from a key through EzKey, exposes it through an EZKeyViewModel
 * set as the window's DataContext, and fills two list boxes from it. The constructor loads the key
 * data into the view model before calling LoadLicenseInfo and LoadTracingInfo, because both read
 * it. Licenses are listed as a disabled gray header for each product, followed by its licensed
 * feature names. Tracing info pairs working and waiting app counts by index.
 */
using System;
using System.Windows;
using System.Globalization;
using DevExpress.Xpf.Core;
using System.Windows.Controls;
using System.Windows.Media;
using CalvoMex.DRM;

namespace CalvoMex.UI.Windows
{
    /// <summary>
    /// Interaction logic for KeyContentWindow.xaml
    /// </summary>
    public partial class KeyContentWindow : DXWindow
    {
        public static string PrivateKey = EzKey.EzVendorcode;

        public DateTime NewExpireDate = DateTime.Now;
        EZKeyViewModel myKeyDataViewModel = new EZKeyViewModel();

        public KeyContentWindow(long _productChecker_AppStartTime)
        {

            InitializeComponent();
            WindowStartupLocation = WindowStartupLocation.CenterScreen;

            EzKeyData TempEzKeyData;
            var keyType = EzKey.EzKeyType.Default;
            int keyId;
            EzKey.LoginStatusType loginstatus;
            bool isFeatureDataOk = true;
            EzKey.ReadDataFromKey(ref keyType, out TempEzKeyData, out keyId, out loginstatus, ref isFeatureDataOk);

            myKeyDataViewModel.KeyData = TempEzKeyData;
            DataContext = myKeyDataViewModel;

            // The numeric argument is shown in its decimal form as the app ID string.
            this.myKeyDataViewModel.AppIdString = _productChecker_AppStartTime.ToString();

            LoadLicenseInfo();
            LoadTracingInfo();
        }

        public DateTime String2DateTime(string str)
        {
            DateTime datetime;
            // Empty input maps to DateTime.MinValue; any string that does not match the chosen
            // format makes ParseExact throw a FormatException.
            if (str == "")
            {
                datetime = DateTime.MinValue;
            }
            else if(str.Length < 11)
            {
                datetime =
                DateTime.ParseExact(str, "yyyy/M/d", CultureInfo.InvariantCulture);
            }
            else
            {
                datetime = DateTime.ParseExact(str, "yyyy/M/d H:m:s", CultureInfo.InvariantCulture);
            }
            return datetime;
        }

        private void CloseButton_Clicked(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        #region LoadKeyDataFunctions
        private void LoadLicenseInfo()
        {

            SelectedFeatureListString.Items.Clear();

            // Every Product value gets a header row, even when the key holds no license for it.
            foreach (Product item in Enum.GetValues(typeof(Product)))
            {
                ListBoxItem productName = new ListBoxItem()
                {
                    Content = item.ToString(),
                    IsEnabled = false,
                    Background = Brushes.DarkGray
                };
                SelectedFeatureListString.Items.Add(productName);

                Type myType = Enums.ProductFeature[item];
                //Enums.ProductFeature反解，
                if (myKeyDataViewModel.KeyData.LicenseData.Licenses.ContainsKey(item))
                {
                    foreach (int i in myKeyDataViewModel.KeyData.LicenseData.Licenses[item])
                    {
                        // Enum.Parse on a numeric string gives the feature with that value; a
                        // number that is not defined in the enum still parses and prints as the
                        // number itself.
                        string f = Convert.ToString(i);
                        ListBoxItem featureeName = new ListBoxItem()
                        {
                            Content = new Feature()
                            {
                                Product = item,
                                FeatureName = Enum.Parse(myType, f).ToString()
                            }
                        };
                        SelectedFeatureListString.Items.Add(featureeName);
                    }
                }
            }
        }

        private void LoadTracingInfo()
        {
            TracingInfoListString.Items.Clear();
            //AppWork
            for (int i = 0; i < myKeyDataViewModel.KeyData.TracingInfo.WorkingApps.Count; i++)
            {
                ListBoxItem TracingInfo = new ListBoxItem()
                {
                    Content = new AppWorkState()
                    {
                        WorkingApp = myKeyDataViewModel.KeyData.TracingInfo.WorkingApps[i],
                        WaitingLineApp = myKeyDataViewModel.KeyData.TracingInfo.WaitingLineApps[i]
                    }
                };
                TracingInfoListString.Items.Add(TracingInfo);
            }
        }

        #endregion
    }
}
