/*
 * Shows an About and licensing window: application identity comes from the entry assembly's
 * attributes, and the license state comes from the ProductChecker passed in. The constructor
 * copies the checker's key fields into a local EzKeyData and the view model, then UpdateUI picks
 * one of three layouts: unregistered, keyed, or no valid license ID. Importing a .v2c file feeds
 * new key data to the checker, re-checks it and rebuilds the same state before UpdateUI runs
 * again. Exporting either opens ChangeLicenseWindow for a registered customer or writes an
 * encrypted .c2v request built from the edited local key data. Placeholder handlers and
 * CheckInputFields enable the request button only when all three fields are filled and the email
 * passes IsValidEmail, while the update buttons hand off to a caller-supplied action or start a
 * separate DownloadCenter program.
 */
using System;
using System.Reflection;
using System.Windows;
using System.IO;
using System.Windows.Input;
using System.Text.RegularExpressions;
using System.Windows.Media;
using System.Windows.Controls;
using DevExpress.Xpf.Core;
using Microsoft.Win32;
using CalvoMex.DRM;
using CalvoMex.Data;
using System.Diagnostics;
using System.ComponentModel;
using System.Net;

namespace CalvoMex.UI.Windows
{
    /// <summary>
    /// Interaction logic for SoftwareAdminWindow.xaml
    /// </summary>
    public partial class SoftwareAdminWindow : DXWindow
    {
       

        /// <summary>
        /// Callback given by the creator of the window; updateButton_ItemClick closes the window
        /// and then invokes it, and a null value means the click does nothing beyond closing.
        /// </summary>
        private Action UpdateButtonAction;

        /// <summary>
        /// Working copy of the checker's key, rebuilt by CreateLocalKeyData at construction and
        /// after each import; ExportRequestButton_Clicked edits its license data in place before
        /// handing it on or exporting it.
        /// </summary>
        private EzKeyData _localKeyData;
        public EzKeyData LocalKeyData
        {
            get { return _localKeyData; }
            set { _localKeyData = value; }
        }
        /// <summary>
        /// Single source of the key fields, status checks and device ID shown here; it must be
        /// assigned before CreateLocalKeyData or UpdateUI run, because both read it without a null
        /// check.
        /// </summary>
        private ProductChecker myProductChecker;
        private SoftwareAdminViewModel viewModel;

        private string AssemblyCopyright
        {
            get
            {
                object[] attributes = Assembly.GetEntryAssembly().GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
                if (attributes.Length == 0)
                {
                    return "";
                }
                return ((AssemblyCopyrightAttribute)attributes[0]).Copyright;
            }
        }

        /// <summary>
        /// Same lookup as AssemblyCopyright, but for the company attribute, again falling back to
        /// an empty string when the attribute is absent.
        /// </summary>
        private string AssemblyCompany
        {
            get
            {
                object[] attributes = Assembly.GetEntryAssembly().GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
                if (attributes.Length == 0)
                {
                    return "";
                }
                return ((AssemblyCompanyAttribute)attributes[0]).Company;
            }
        }

        private string AssemblyVersion
        {
            get
            {
                return Assembly.GetEntryAssembly().GetName().Version.ToString();
            }
        }

        /// <summary>
        /// Simple name of the entry assembly, used in the title only when the product is
        /// EZAnything.
        /// </summary>
        private string AssemblyName
        {
            get { return Assembly.GetEntryAssembly().GetName().Name; }
        }

        /// <summary>
        /// Placeholder texts for the three request fields; TextBox_LostFocus restores them, and
        /// CheckInputFields treats them like an empty field, so changing one here changes what
        /// counts as unfilled.
        /// </summary>
        private const string orgName_default = "Enter Company Name here";
        private const string userName_default = "Enter User Name here";
        private const string email_default = "Enter your Email here";

        /// <summary>
        /// engineVersion is optional; when it is null the engine version line is collapsed instead
        /// of showing an empty value.
        /// </summary>
        public SoftwareAdminWindow(Action _updateButtonAction, ProductChecker _productChecker, string engineVersion = null)
        {
            InitializeComponent();
            // The view model is taken from the XAML resource named theViewModel, and the as-cast
            // gives null if that resource is missing or of another type, which would fail at the
            // first OrgName assignment below.
            this.viewModel = this.Resources["theViewModel"] as SoftwareAdminViewModel;
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;

            // bind elements to env data
            if (_productChecker.MyProduct != Product.EZAnything)
            {
                // Named products get their enum name in the title, while the generic EZAnything
                // product falls back to the entry assembly's name.
                this.Title = "About " + _productChecker.MyProduct;
            }
            else
            {
                this.Title = "About " + this.AssemblyName;
            }

            this.copyrightText.Text = this.AssemblyCopyright;
            this.companyText.Text = this.AssemblyCompany;
            this.uiVersionText.Text = "Version: " + this.AssemblyVersion;
            if (engineVersion != null)
            {
                this.engineVersionText.Text = "Engine Version: " + engineVersion;
            }
            else
            {
                this.engineVersionText.Visibility = Visibility.Collapsed;
            }
            UpdateButtonAction = _updateButtonAction;

            // START OF DRM STUFF
            this.myProductChecker = _productChecker;
            // The device ID is shown before any license check so that it is visible even when no
            // key is present; UpdateUI writes it again in every branch.
            this.deviceIdValue.Text = myProductChecker.DeviceId_string;

            // The local key copy and the view model must be filled before UpdateUI, because the
            // keyed branch reads OrgName, UserName and Email from the view model to choose which
            // fields get a warning icon.
            this.LocalKeyData = this.CreateLocalKeyData(this.myProductChecker);
            this.viewModel.OrgName = myProductChecker.Key_OrgName;
            this.viewModel.UserName = myProductChecker.Key_UserName;
            this.viewModel.Email = myProductChecker.Key_Email;
            this.UpdateUI();
        }

        /// <summary>
        /// Builds a detached snapshot of the checker's current key: the license fields go into
        /// V2CData and the usage counter and last known time go into TracingInformation. The window
        /// edits this snapshot for export, so the checker itself is not changed by typing in the
        /// form.
        /// </summary>
        private EzKeyData CreateLocalKeyData(ProductChecker _productChecker)
        {
            V2CData licenseData = new V2CData(
                                _productChecker.KeyType,
                                _productChecker.DeviceId,
                                _productChecker.Key_OrgName,
                                _productChecker.Key_UserName,
                                _productChecker.Key_Email,
                                _productChecker.Key_CustomerId,
                                _productChecker.Key_LicType,
                                _productChecker.Key_ExpirationDate,
                                _productChecker.Key_AppUsages,
                                _productChecker.Key_InstancesNumber,
                                _productChecker.Key_DevicesNumber,
                                _productChecker.Key_Licenses);
            TracingInformation tracingInfo = new TracingInformation(
                _productChecker.Key_CurrentAppUsages,
                _productChecker.Key_LastKnownTime);
            return new EzKeyData(licenseData, tracingInfo);
        }

        /// <summary>
        /// Lays out the license area from the checker's state in three cases. With no enabled
        /// features and customer ID 0 the form becomes an editable request form. A non-Default key
        /// type shows the key's details and a status colour. A Default key type hides nearly
        /// everything and reports that no valid license ID was found.
        /// </summary>
        private void UpdateUI()
        {
            // Resets colours and opacity first, because the failure paths below turn some values
            // red; without this reset, a red value would persist after a successful import calls
            // UpdateUI again.
            expirationValue.Foreground = InstancesNumberValue.Foreground = deviceIdValue.Foreground = licenseInfoValue.Foreground = Brushes.White;
            expirationValue.Opacity = InstancesNumberValue.Opacity = deviceIdValue.Opacity = licenseInfoValue.Opacity = 0.75;
            // Check to see if there are any product licenses and set the product license text accordingly
            if (myProductChecker.EnabledFeatures.Count == 0 && myProductChecker.Key_CustomerId == 0)
            {
                // Unregistered case: only the gray icon stays visible, and customer, instance and
                // expiration rows are hidden because there is no key data to show.
                this.licenceStateValue.Text = "Unregistered License";
                this.licenceStateGrayIcon.Visibility = Visibility.Visible;
                this.licenceStateGreenIcon.Visibility = this.licenceStateYellowIcon.Visibility = this.licenceStateRedIcon.Visibility = Visibility.Collapsed;

                this.deviceIdValue.Text = myProductChecker.DeviceId_string;

                // hide uneeded elements
                this.customerIdLabel.Visibility = this.customerIdValue.Visibility = Visibility.Collapsed;
                this.InstancesNumberLabel.Visibility = this.InstancesNumberValue.Visibility = Visibility.Collapsed;
                this.expirationTypeLabel.Visibility = this.expirationTypeValue.Visibility = this.expirationLabel.Visibility = this.expirationValue.Visibility = Visibility.Collapsed;

                // make input fields editable
                orgNameBox.Text = orgName_default;
                // The focus handlers implement the placeholder behaviour: the first focus clears
                // the placeholder, and leaving a blank box puts it back. The handlers are attached
                // here each time this branch runs.
                orgNameBox.GotFocus += TextBox_GotFocus;
                orgNameBox.LostFocus += TextBox_LostFocus;
                orgNameBox.IsReadOnly = false;
                orgNameValue.Visibility = Visibility.Collapsed;
                orgNameBox.Visibility = Visibility.Visible;
                orgNameBox.IsReadOnly = false;
                userNameBox.Text = userName_default;
                userNameBox.GotFocus += TextBox_GotFocus;
                userNameBox.LostFocus += TextBox_LostFocus;
                userNameBox.IsReadOnly = false;
                userNameValue.Visibility = Visibility.Collapsed;
                userNameBox.Visibility = Visibility.Visible;
                userNameBox.IsReadOnly = false;
                emailBox.Text = email_default;
                emailBox.GotFocus += TextBox_GotFocus;
                emailBox.LostFocus += TextBox_LostFocus;
                emailBox.IsReadOnly = false;
                emailValue.Visibility = Visibility.Collapsed;
                emailBox.Visibility = Visibility.Visible;
                emailBox.IsReadOnly = false;

                //set the validation icons as visible so that the user is notified to fill them in
                licenseInfoValue.Text = "License is invalid or expired." + Environment.NewLine + "To obtain a new license, please:" + Environment.NewLine + "1. Fill out the fields above" + Environment.NewLine + "2. Click \"RequestLicense\" to generate file" + Environment.NewLine + "3. Email *.c2v file to license@vendor.example";
                // Warning icons start visible, and CheckInputFields below immediately recomputes
                // them along with the button state; since the placeholders fail validation, the
                // request button ends up disabled until the user fills all three fields.
                this.orgNameIcon.Visibility = this.userNameIcon.Visibility = this.emailIcon.Visibility = Visibility.Visible;
                this.requestButton.IsEnabled = true;
                CheckInputFields();
            }
            else
            {
                // Check to see if the type of key is a demo or not
                if (myProductChecker.KeyType != EzKey.EzKeyType.Default)
                {
                    this.licenceStateGrayIcon.Visibility = this.licenceStateRedIcon.Visibility = this.licenceStateYellowIcon.Visibility = Visibility.Collapsed;
                    this.licenceStateGreenIcon.Visibility = Visibility.Visible;
                    this.licenceStateValue.Text = "Valid License";
                    this.deviceIdValue.Text = myProductChecker.DeviceId_string;
                    this.customerIdValue.Text = myProductChecker.Key_CustomerId.ToString();
                    // The instance count goes both to the view model and directly to the text
                    // block, so bindings and the named element show the same value.
                    this.viewModel.InstancesNumberValue = myProductChecker.Key_InstancesNumber.ToString();
                    this.InstancesNumberValue.Text = myProductChecker.Key_InstancesNumber.ToString();
                    this.customerIdLabel.Visibility = this.customerIdValue.Visibility = this.InstancesNumberLabel.Visibility = this.InstancesNumberValue.Visibility = Visibility.Visible;

                    this.orgNameValue.Visibility = Visibility.Visible;
                    this.orgNameBox.Visibility = Visibility.Collapsed;
                    this.orgNameBox.IsReadOnly = true;
                    // Each stored identity field is shown as read-only text; an empty stored value
                    // leaves the text block unchanged and shows the warning icon instead.
                    if (!string.IsNullOrEmpty(viewModel.OrgName))
                    {
                        this.orgNameValue.Text = viewModel.OrgName;
                        this.orgNameIcon.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        this.orgNameIcon.Visibility = Visibility.Visible;
                    }
                    this.userNameValue.Visibility = Visibility.Visible;
                    this.userNameBox.Visibility = Visibility.Collapsed;
                    this.userNameBox.IsReadOnly = true;
                    if (!string.IsNullOrEmpty(viewModel.UserName))
                    {
                        this.userNameValue.Text = viewModel.UserName;
                        this.userNameIcon.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        this.userNameIcon.Visibility = Visibility.Visible;
                    }
                    this.emailValue.Visibility = Visibility.Visible;
                    this.emailBox.Visibility = Visibility.Collapsed;
                    this.emailBox.IsReadOnly = true;
                    if (!string.IsNullOrEmpty(viewModel.Email))
                    {
                        this.emailValue.Text = viewModel.Email;
                        this.emailIcon.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        this.emailIcon.Visibility = Visibility.Visible;
                    }

                    // set the licence type string
                    this.expirationTypeValue.Text = myProductChecker.Key_LicType_string;
                    this.expirationTypeLabel.Visibility = this.expirationTypeValue.Visibility = Visibility.Visible;
                    if (myProductChecker.Key_LicType == LicenseType.Use)
                    {
                        // If the license type is of "Use" (demo)
                        // Display the number of uses left before expiration
                        this.expirationLabel.Visibility = this.expirationValue.Visibility = Visibility.Visible;
                        this.expirationLabel.Content = "Number of uses left:";
                        this.expirationValue.Text = myProductChecker.Key_RemainingUsages_string;
                    }
                    else if (myProductChecker.Key_LicType == LicenseType.Time)
                    {
                        // else if the license type is "Time" display the expiration date
                        this.expirationLabel.Visibility = this.expirationValue.Visibility = Visibility.Visible;
                        this.expirationLabel.Content = "Expiration Date:";
                        this.expirationValue.Text = myProductChecker.Key_ExpirationDate_string;
                    }
                    else if (myProductChecker.Key_LicType == LicenseType.Permanent)
                    {
                        // if the license is permanent (unexpiring)
                        // then set the expiration stuffz to hidden
                        this.expirationLabel.Visibility = this.expirationValue.Visibility = Visibility.Collapsed;
                    }

                    // set the enabled features text block to the license string
                    licenseInfoValue.Text = myProductChecker.Key_Licenses_string;

                    // The status comes from a fresh check rather than from the fields above, so
                    // the icon and text show the checker's current judgement of the key.
                    EzKey.EzKeyStatus ks = myProductChecker.CheckProductLicense();

                    // An Ok status whose instance count has not yet been verified is shown as
                    // yellow "being checked", not as valid.
                    if (ks == EzKey.EzKeyStatus.Ok && myProductChecker.InstancesNumberStatus == EzKey.InstancesNumberVerificationStatus.NotChecked)
                    {
                        this.licenceStateGrayIcon.Visibility = this.licenceStateRedIcon.Visibility = Visibility.Collapsed;
                        this.licenceStateGreenIcon.Visibility = Visibility.Collapsed;
                        this.licenceStateYellowIcon.Visibility = Visibility.Visible;
                        this.licenceStateValue.Text = "License is being checked";
                        requestButton.Content = "Request Changes";
                    }
                    else if (ks == EzKey.EzKeyStatus.Ok
                            || ks == EzKey.EzKeyStatus.TooManyInstances && myProductChecker.InstancesNumberStatus == EzKey.InstancesNumberVerificationStatus.Checked)
                    {
                        this.licenceStateGrayIcon.Visibility = this.licenceStateRedIcon.Visibility = this.licenceStateYellowIcon.Visibility = Visibility.Collapsed;
                        this.licenceStateGreenIcon.Visibility = Visibility.Visible;
                        this.licenceStateValue.Text = "Valid License";
                        requestButton.Content = "Request Changes";
                    }
                    else if (ks == EzKey.EzKeyStatus.TimeNearExpire || ks == EzKey.EzKeyStatus.UseNearExpired)
                    {
                        this.licenceStateGrayIcon.Visibility = this.licenceStateRedIcon.Visibility = Visibility.Collapsed;
                        this.licenceStateYellowIcon.Visibility = Visibility.Visible;
                        this.licenceStateGreenIcon.Visibility = Visibility.Collapsed;
                        this.licenceStateValue.Text = "License is about to expire. Please renew.";
                        requestButton.Content = "Renew Request";
                    }
                    else
                    {
                        this.licenceStateGrayIcon.Visibility = Visibility.Collapsed;
                        this.licenceStateRedIcon.Visibility = Visibility.Visible;
                        this.licenceStateYellowIcon.Visibility = this.licenceStateGreenIcon.Visibility = Visibility.Collapsed;
                        this.licenceStateValue.Text = "Invalid License";
                        requestButton.Content = "Request New";

                        // licensing has failed, analyze the expiration states
                        if (ks == EzKey.EzKeyStatus.TooManyInstances && (myProductChecker.InstancesNumberStatus != EzKey.InstancesNumberVerificationStatus.Checked))
                        {
                            this.licenceStateGrayIcon.Visibility = Visibility.Collapsed;
                            this.licenceStateRedIcon.Visibility = Visibility.Visible;
                            this.licenceStateYellowIcon.Visibility = this.licenceStateGreenIcon.Visibility = Visibility.Collapsed;
                            this.licenceStateValue.Text = "Instances limit is achieved. Please close one.";
                        }

                        if (ks == EzKey.EzKeyStatus.TimeExpired || ks == EzKey.EzKeyStatus.UseExpired)
                        {
                            this.licenceStateGrayIcon.Visibility = Visibility.Collapsed;
                            this.licenceStateRedIcon.Visibility = Visibility.Visible;
                            this.licenceStateYellowIcon.Visibility = this.licenceStateGreenIcon.Visibility = Visibility.Collapsed;
                            // Expired licenses colour the expiration value red, pointing at the
                            // date or use count that ran out.
                            expirationValue.Foreground = Brushes.Red;
                            this.licenceStateValue.Text = "Expired license. Please renew.";
                        }

                        if (ks == EzKey.EzKeyStatus.Locked)
                        {
                            this.licenceStateGrayIcon.Visibility = Visibility.Collapsed;
                            this.licenceStateRedIcon.Visibility = Visibility.Visible;
                            this.licenceStateYellowIcon.Visibility = this.licenceStateGreenIcon.Visibility = Visibility.Collapsed;
                            // A locked license colours the device ID red.
                            deviceIdValue.Foreground = Brushes.Red;
                            this.licenceStateValue.Text = "Locked license. Please renew.";
                        }
                        // InvalidLicense keeps the generic "Invalid License" text and only marks
                        // the license details red.
                        if (ks == EzKey.EzKeyStatus.InvalidLicense)
                        {
                            this.licenceStateGrayIcon.Visibility = Visibility.Collapsed;
                            this.licenceStateRedIcon.Visibility = Visibility.Visible;
                            this.licenceStateYellowIcon.Visibility = this.licenceStateGreenIcon.Visibility = Visibility.Collapsed;
                            this.licenseInfoValue.Foreground = Brushes.Red;
                        }
                        // GenericError shows the gray icon instead of red, while still marking the
                        // license details red.
                        if (ks == EzKey.EzKeyStatus.GenericError)
                        {
                            this.licenceStateGrayIcon.Visibility = Visibility.Visible;
                            this.licenceStateRedIcon.Visibility = this.licenceStateYellowIcon.Visibility = this.licenceStateGreenIcon.Visibility = Visibility.Collapsed;
                            this.licenseInfoValue.Foreground = Brushes.Red;
                        }
                    }

                    // In the keyed branch all three warning icons are hidden at the end,
                    // overriding the per-field choices made above, and the request button stays
                    // enabled whatever the status.
                    this.orgNameIcon.Visibility = this.userNameIcon.Visibility = this.emailIcon.Visibility = Visibility.Collapsed;
                    this.requestButton.IsEnabled = true;
                }
                else
                {
                    // Default key type: the form is reduced to the device ID and a red message.
                    // Name and email labels are hidden too, so no request fields are offered in
                    // this state.
                    this.deviceIdValue.Text = myProductChecker.DeviceId_string;
                    this.licenseInfoValue.Text = "No Valid License ID Found";
                    this.customerIdLabel.Visibility = this.customerIdValue.Visibility = this.InstancesNumberLabel.Visibility = this.InstancesNumberValue.Visibility = Visibility.Collapsed;
                    this.orgNameLabel.Visibility = this.orgNameIcon.Visibility = this.orgNameBox.Visibility = this.orgNameValue.Visibility = Visibility.Collapsed;
                    this.userNameLabel.Visibility = this.userNameIcon.Visibility = this.userNameBox.Visibility = this.userNameValue.Visibility = Visibility.Collapsed;
                    this.emailLabel.Visibility = this.emailIcon.Visibility = this.emailBox.Visibility = this.emailValue.Visibility = Visibility.Collapsed;
                    this.expirationTypeLabel.Visibility = this.expirationTypeValue.Visibility = this.expirationLabel.Visibility = this.expirationIcon.Visibility = this.expirationValue.Visibility = Visibility.Collapsed;
                    this.licenceStateGrayIcon.Visibility = Visibility.Visible;
                    this.licenceStateRedIcon.Visibility = this.licenceStateYellowIcon.Visibility = this.licenceStateGreenIcon.Visibility = Visibility.Collapsed;
                    this.licenseInfoValue.Foreground = Brushes.Red;
                }
            }
        }

        /// <summary>
        /// Imports a license update file chosen by the user. The file text is decrypted into
        /// EzKeyData and applied to the checker. On success the key is re-checked and this window's
        /// state is rebuilt in the same order as in the constructor.
        /// </summary>
        private void ImportLicense_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog { InitialDirectory = Settings.CalvoMexC2VPath, DefaultExt = ".v2c", Filter = "License Update Files (.v2c)|*.v2c" };
            bool? result = openFileDialog.ShowDialog();
            if (result == true)
            {
                try
                {
                    // Errors while reading the file, converting its contents or importing the key
                    // are all caught below and shown as the exception message.
                    EzKeyData keyData = EzKeyConverter.EncryptedString2KeyData(File.ReadAllText(openFileDialog.FileName));

                    EzKey.UpdateStatus updateStatus = myProductChecker.ImportKeyData(keyData);

                    // A rejected update reports its UpdateStatus name and returns before the
                    // re-check, so the window keeps showing the previous key.
                    if (updateStatus != EzKey.UpdateStatus.NoError)
                    {
                        DXMessageBox.Show("An error occured while importing the licensee.\n\nError Code : " + updateStatus.ToString(),
                            "License Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }

                    // The key must be re-evaluated before the snapshot is rebuilt, so that
                    // CreateLocalKeyData and UpdateUI read the imported values.
                    myProductChecker.CheckKeyAtStart();
                    this.LocalKeyData = this.CreateLocalKeyData(this.myProductChecker);
                    this.viewModel.OrgName = myProductChecker.Key_OrgName;
                    this.viewModel.UserName = myProductChecker.Key_UserName;
                    this.viewModel.Email = myProductChecker.Key_Email;
                    this.UpdateUI();
                    DXMessageBox.Show("Please restart software to finish importing license. \n\n", "License Import", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                catch (Exception ioe)
                {
                    DXMessageBox.Show(ioe.Message);
                }
            }
        }

        // generate file
        private void ExportRequestButton_Clicked(object sender, RoutedEventArgs e)
        {
            if (myProductChecker!=null && this.LocalKeyData.LicenseData.CustomerId !=0)
            {
                Console.WriteLine(myProductChecker.KeyType);
                // Copies the view model values into the shared snapshot before the modal change
                // window opens, so that window receives current identity data; these edits remain
                // on LocalKeyData afterwards.
                this.LocalKeyData.LicenseData.OrgName = this.viewModel.OrgName;
                this.LocalKeyData.LicenseData.UserName = this.viewModel.UserName;
                this.LocalKeyData.LicenseData.Email = this.viewModel.Email; 
                ChangeLicenseWindow changeLic = new ChangeLicenseWindow(this.myProductChecker, this.LocalKeyData);
                changeLic.ShowDialog();
            }
            else
            {
                // The timestamp parts are UTC and joined without zero padding, so month 3 and day
                // 7 contribute "37" and hour 9 with minute 5 gives "95".
                string now = DateTime.UtcNow.Year.ToString() + DateTime.UtcNow.Month.ToString() + DateTime.UtcNow.Day.ToString() + "_" +
                     DateTime.UtcNow.Hour.ToString() + DateTime.UtcNow.Minute.ToString();
                SaveFileDialog saveFileDialog = new SaveFileDialog { FileName = @"EZLID_" + myProductChecker.DeviceId_string + "_" + now + "_Request", DefaultExt = ".c2v", Filter = "License Information File (.c2v)|*.c2v" };
                bool? result = saveFileDialog.ShowDialog();
                if (result == true)
                {
                    // The request takes the raw text box contents and the device ID as KeyId;
                    // CheckInputFields has already kept the button disabled while any box still
                    // holds a placeholder or an invalid email.
                    LocalKeyData.LicenseData.OrgName = this.orgNameBox.Text;
                    LocalKeyData.LicenseData.UserName = this.userNameBox.Text;
                    LocalKeyData.LicenseData.Email = this.emailBox.Text;
                    LocalKeyData.LicenseData.KeyId = myProductChecker.DeviceId;
                    string encryptedString = EzKey.ExportKeyData(LocalKeyData);
                    try
                    {
                        File.WriteAllText(saveFileDialog.FileName, encryptedString);
                        // The window closes only after the file is written; if the write throws,
                        // the error box appears and the window stays open.
                        this.Close();
                        DXMessageBox.Show("Your license request has been prepared and saved succesfully. \n\nLocated in C:\\Users\\Public\\Documents\\CalvoMex\\Licensing \n\nPlease submit the file via email to License@vendor.example",
                                            "License Request", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    catch
                    {
                        DXMessageBox.Show("An error occured while trying to save the license.", "License Request", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
        }

        /// <summary>
        /// The window is closed before the update action runs, so the update action never runs with
        /// this window still open.
        /// </summary>
        private void updateButton_ItemClick(object sender, RoutedEventArgs e)
        {
            // start updater program
            this.Close();
            UpdateButtonAction?.Invoke();
        }

        /// <summary>
        /// Launches the external DownloadCenter program for this process. Its folder is read from a
        /// fixed ini file; when the ini file or the executable is missing, the user is asked to
        /// locate it instead.
        /// </summary>
        private void noUpdateButton_ItemClick(object sender, RoutedEventArgs e)
        {
            string iniPath = @"C:\Users\Public\Documents\CalvoMex\Updater\DownloadCenter\DownloadCenter.ini";

            // The process name and the full path of the running executable are passed as "/n name
            // /p "path"", with the path quoted so that spaces in it survive argument parsing.
            String name = Process.GetCurrentProcess().ProcessName;
            String CallingAppPath = Process.GetCurrentProcess().MainModule.FileName;

            if (File.Exists(iniPath))
            {
                // Expects at least two lines and takes the text after the first '=' on the second
                // line as a folder. For example, "Path=D:\Apps" becomes
                // "D:\Apps\DownloadCenter.exe"; a line with no '=' is used whole, because IndexOf
                // returns -1 and adding 1 gives 0.
                string[] savedPath = File.ReadAllLines(iniPath);
                string downloadCenterLocation = savedPath[1].Substring(savedPath[1].IndexOf('=') + 1) + "\\DownloadCenter.exe";
                if (File.Exists(downloadCenterLocation))
                {

                    var update_proc = new ProcessStartInfo
                    {
                        FileName = downloadCenterLocation,
                        Arguments = "/n " + name + " /p \"" + CallingAppPath + "\""
                    };
                    Process.Start(update_proc);
                }
                else
                    GetDLCenterLocation(name, CallingAppPath);
                
            }
            else
                GetDLCenterLocation(name, CallingAppPath);
        }

        /// <summary>
        /// Lets the user locate DownloadCenter.exe. If the user declines to search or cancels the
        /// picker, a DownloadCenterDownloadWindow opens instead. A picked file with any other name
        /// is ignored without a message.
        /// </summary>
        private void GetDLCenterLocation(string name, string CallingAppPath)
        {
            if (DXMessageBox.Show("Would You Like To Search Your Computer For Download Center? ", "Search", MessageBoxButton.YesNo) == (MessageBoxResult.Yes))
            {
                // This uses the Windows Forms file dialog, not the WPF one used elsewhere in this
                // window, so its result is compared with DialogResult.OK.
                System.Windows.Forms.OpenFileDialog ofDialog = new System.Windows.Forms.OpenFileDialog();
                ofDialog.Title = "Select DownloadCenter.exe";
                ofDialog.DefaultExt = ".exe";
                ofDialog.Filter = "EXE Files (.EXE|*.exe"; 

                if (ofDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    string fileName = ofDialog.FileName;
                    // Takes the part after the last backslash and compares it case-insensitively,
                    // so both "C:\x\downloadcenter.EXE" and "C:\x\DownloadCenter.exe" are
                    // accepted.
                    if (fileName.Substring(fileName.LastIndexOf('\\') + 1, fileName.Length - fileName.LastIndexOf('\\') - 1).Equals("DownloadCenter.exe", StringComparison.OrdinalIgnoreCase))
                    {
                        var update_proc = new ProcessStartInfo
                        {
                            FileName = fileName,
                            Arguments = "/n " + name + " /p \"" + CallingAppPath + "\""
                        };

                        Process.Start(update_proc);
                    }
                }
                else
                {
                    DownloadCenterDownloadWindow dCenterWindow = new DownloadCenterDownloadWindow();
                    dCenterWindow.Show();
                }
            }
            else
            {
                DownloadCenterDownloadWindow dCenterWindow = new DownloadCenterDownloadWindow();
                dCenterWindow.Show();
            }
        }

        /// <summary>
        /// After a Yes answer, creates the target folder and downloads the installer
        /// asynchronously; wc_DownloadFileCompleted then disposes the client and starts the
        /// installer if the download succeeded.
        /// </summary>
        private void DownloadTheCenterPrompt()
        {
            if (DXMessageBox.Show("Would You Like To Download Our Download Center App To Keep All Your Software Updated?", "Download?", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                WebClient wc = new WebClient();

                
                Uri u = new Uri("https://www.vendor.example/intdocs/SoftwareUpdates/EZDownloadCenter/DownloadCenter-1.0.0.0.exe");
                string FilePath = "C:\\Users\\Public\\Documents\\CalvoMex\\DownloadCenter";
                // CreateDirectory does nothing when the folder already exists, so repeated
                // downloads reuse the same folder.
                Directory.CreateDirectory(FilePath);
                string fileLoc = FilePath + "\\DownloadCenter-1.0.0.0.exe";
                try
                {
                    DXMessageBox.Show("Download Started, Please Wait...");
                    wc.DownloadFileAsync(u, fileLoc);
                    wc.DownloadFileCompleted += wc_DownloadFileCompleted;
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message.ToString());
                }
            }
            else
            {
                DXMessageBox.Show("Please Visit Our Website To Install At A Later Time");
            }
        }

        /// <summary>
        /// Runs when the asynchronous download ends. It disposes the sender WebClient, then starts
        /// the installer from the same path the download wrote to only when e.Error is null.
        /// </summary>
        void wc_DownloadFileCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            ((WebClient)sender).Dispose();
            if (e.Error == null)
            {
                DXMessageBox.Show("Thank You For Downloading The Download Center, We Will Start That For You Now");
                Process.Start("C:\\Users\\Public\\Documents\\CalvoMex\\DownloadCenter\\DownloadCenter-1.0.0.0.exe");
            }
            else
            {
                DXMessageBox.Show("Oops, Something Went Wrong Please Try Again");
            }
        }

        private void close_Click(object sender, RoutedEventArgs routedEventArgs)
        {
            this.Close();
        }

        // will handle the input text boxes and clearing them out for user input
        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox SenderTextBox = (TextBox)sender;
            SenderTextBox.Text = "";
            SenderTextBox.GotFocus -= TextBox_GotFocus;
        }

        /// <summary>
        /// A box left empty or holding only whitespace gets its placeholder back, chosen by the
        /// element name from XAML, and the clear-on-focus handler is reattached. Every focus loss
        /// then re-runs validation.
        /// </summary>
        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox SenderTextBox = (TextBox)sender;
            if (SenderTextBox.Text.Trim().Equals(""))
            {
                // The cases must match the XAML element names exactly; a box with any other name
                // is left blank but still has the focus handler reattached.
                switch (SenderTextBox.Name)
                {
                    case "orgNameBox":
                        SenderTextBox.Text = orgName_default;
                        break;
                    case "userNameBox":
                        SenderTextBox.Text = userName_default;
                        break;
                    case "emailBox":
                        SenderTextBox.Text = email_default;
                        break;
                }
                SenderTextBox.GotFocus += TextBox_GotFocus;
            }
            CheckInputFields();
        }

        /// <summary>
        /// Recomputes the request button and each field's icon and border. The button is enabled
        /// only when all three boxes differ from both empty and their placeholder, and the email
        /// also passes IsValidEmail.
        /// </summary>
        private void CheckInputFields()
        {
            if (orgNameBox.Text.Equals("") || orgNameBox.Text.Equals(orgName_default) || userNameBox.Text.Equals("")
                || userNameBox.Text.Equals(userName_default) || emailBox.Text.Equals("") || emailBox.Text.Equals(email_default) || !IsValidEmail(emailBox.Text))
            {
                requestButton.IsEnabled = false;
            }
            else
            {
                requestButton.IsEnabled = true;
            }

            if (orgNameBox.Text.Equals("") || orgNameBox.Text.Equals(orgName_default))
            {
                orgNameIcon.Visibility = Visibility.Visible;
                orgNameBox.BorderBrush = new SolidColorBrush(Colors.Red);
            }
            else
            {
                // Hidden, not Collapsed, keeps the icon's layout space, so the form does not shift
                // as fields become valid.
                orgNameIcon.Visibility = Visibility.Hidden;
                orgNameBox.BorderBrush = new SolidColorBrush(Colors.DarkGray);
            }
            if (userNameBox.Text.Equals("") || userNameBox.Text.Equals(userName_default))
            {
                userNameIcon.Visibility = Visibility.Visible;
                userNameBox.BorderBrush = new SolidColorBrush(Colors.Red);
            }
            else
            {
                userNameIcon.Visibility = Visibility.Hidden;
                userNameBox.BorderBrush = new SolidColorBrush(Colors.DarkGray);
            }
            if (emailBox.Text.Equals("") || emailBox.Text.Equals(email_default) || !IsValidEmail(emailBox.Text))
            {
                emailIcon.Visibility = Visibility.Visible;
                emailBox.BorderBrush = new SolidColorBrush(Colors.Red);
            }
            else
            {
                emailIcon.Visibility = Visibility.Hidden;
                emailBox.BorderBrush = new SolidColorBrush(Colors.DarkGray);
            }
        }

        public static bool IsValidEmail(string strIn)
        {
            // Return true if strIn is in valid e-mail format.
            return Regex.IsMatch(strIn, @"^(?(\"")(\""[^\""]+?\""@)|(([0-9a-zA-Z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-zA-Z])@))" +
                @"(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-zA-Z][-\w]*[0-9a-zA-Z]\.)+[a-zA-Z]{2,6}))$");
        }

        /// <summary>
        /// Runs validation on every keystroke, so the button and icons react before the box loses
        /// focus.
        /// </summary>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            CheckInputFields();
        }

        /// <summary>
        /// Opens a modal window showing key contents, passing it the time recorded by the checker
        /// when the application started.
        /// </summary>
        private void MetrologyLogo_Clicked(object sender, MouseButtonEventArgs e)
        {
            KeyContentWindow keyWindow = new KeyContentWindow(this.myProductChecker.AppStartTime);
            keyWindow.ShowDialog();
        }
    }
}
