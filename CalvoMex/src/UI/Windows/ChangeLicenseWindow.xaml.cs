/*
 * Dialog that collects company, user name and e-mail for a license request and writes the key data
 * to a .c2v file. The constructor copies the existing license data into three text boxes. Focus
 * handlers swap placeholder prompts in and out, and every change runs CheckInputFields, which
 * marks invalid boxes and enables the request button only when all three are valid. Export copies
 * the box texts back into the shared key data object and serializes it through EzKey to the file
 * the user picks.
 */
using System;
using System.Windows;
using DevExpress.Xpf.Core;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.IO;
using CalvoMex.DRM;

namespace CalvoMex.UI.Windows
{
    /// <summary>
    /// Interaction logic for ChangeLicense.xaml
    /// </summary>
    public partial class ChangeLicenseWindow : DXWindow
    {
        /// <summary>
        /// Supplies the device id used in the suggested file name.
        /// </summary>
        private ProductChecker myProductChecker;

        private EzKeyData _localKeyData;
        /// <summary>
        /// Shared with the caller, so export writes the entered details into this same object.
        /// </summary>
        public EzKeyData LocalKeyData
        {
            get
            {
                return _localKeyData;
            }
            set
            {
                _localKeyData = value;
            }
        }
        public string CopanyName = "";

        /// <summary>
        /// Placeholder prompts; a box holding one of these counts as empty.
        /// </summary>
        const string orgName_default = "Enter Company Name here";
        const string userName_default = "Enter User Name here";
        const string email_default = "Enter your Email here";

        public void OnUpdate()
        {
        }

        /// <summary>
        /// Both arguments must be non-null, and _keyData must carry LicenseData, since its fields
        /// are read at once.
        /// </summary>
        public ChangeLicenseWindow(ProductChecker _myProductChecker, EzKeyData _keyData)
        {
            InitializeComponent();
            myProductChecker = _myProductChecker;

            LocalKeyData = _keyData;

            orgNameBox.Text = LocalKeyData.LicenseData.OrgName;
            userNameBox.Text = LocalKeyData.LicenseData.UserName;
            emailBox.Text = LocalKeyData.LicenseData.Email;

            UpdateUI();

        }

        void UpdateUI()
        {
            // CheckInputFields re-enables the button right away if the prefilled data is already
            // valid.
            requestButton.IsEnabled = false;
            CheckInputFields();
            
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            CheckInputFields();
        }

        private void ExportRequestButton(object sender, RoutedEventArgs e)
        {
            // The components are joined without zero padding, so month 3, day 7, hour 9 and minute
            // 5 give a date part ending in "37" and a time part of "95".
            string timeStamp = (DateTime.UtcNow.Year) + "" + (DateTime.UtcNow.Month) + "" + (DateTime.UtcNow.Day) + "_" + DateTime.UtcNow.Hour + "" + (DateTime.UtcNow.Minute);

            // Set file name, default file extension and filter 
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.FileName = "EZLID_" + myProductChecker.DeviceId_string + "_" + timeStamp + "_Request";
            dlg.DefaultExt = "c2v";
            dlg.InitialDirectory = Data.Settings.CalvoMexC2VPath;
            dlg.Filter = "License Information File (.c2v)|*.c2v";

            // Display SaveFileDialog by calling ShowDialog method 
            Nullable<bool> result = dlg.ShowDialog();

            // On cancel, this returns before the key data is touched, so the data keeps its
            // previous values.
            if (result == null || result == false)
            {
                // selection canceled.
                return;
            }

            // The key data is updated before the write, so it holds the new values even if saving
            // fails.
            LocalKeyData.LicenseData.OrgName = orgNameBox.Text;
            LocalKeyData.LicenseData.UserName = userNameBox.Text;
            LocalKeyData.LicenseData.Email = emailBox.Text;



            string content = EzKey.ExportKeyData(LocalKeyData);

            try
            {
                File.WriteAllText(dlg.FileName, content);
                // The window closes before the confirmation appears; on a write error it stays
                // open for another try.
                this.Close();
                DXMessageBox.Show("Your license request has been prepared and saved succesfully. \n\nPlease submit the file via email to license@vendor.example", "License Request", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch
            {
                DXMessageBox.Show("An error occured while trying to save the license.", "License Request", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox textbox = (TextBox)sender;
            // Any text containing "Enter" is treated as a placeholder and cleared.
            if (textbox.Text.Contains("Enter"))
            {
                textbox.Text = "";
            }
            textbox.SelectAll();
            // Detaching this handler makes the clearing happen only once, so later focus keeps
            // typed text; LostFocus reattaches it when the box is left blank.
            textbox.GotFocus -= TextBox_GotFocus;
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox textbox = (TextBox)sender;
            // Whitespace-only input counts as blank and is replaced by that box's placeholder,
            // chosen by control name.
            if(textbox.Text.Trim().Equals(""))
            {
                switch(textbox.Name)
                {
                    case "orgNameBox":
                        textbox.Text = orgName_default;
                        break;
                    case "userNameBox":
                        textbox.Text = userName_default;
                        break;
                    case "emailBox":
                        textbox.Text = email_default;
                        break;
                }
                textbox.GotFocus += TextBox_GotFocus;
            }
            CheckInputFields();

        }

        void OnC2VDataChanged(object sender, PropertyChangedEventArgs _eventArgs)
        {
            CheckInputFields();
        }

        void CheckInputFields()
        {
            // Empty or placeholder text turns the border red and shows the warning icon; valid
            // text restores a gray border and hides the icon.
            if (orgNameBox.Text.Equals("") || orgNameBox.Text.Equals(orgName_default))
            {
                orgNameIcon.Visibility = Visibility.Visible;
                orgNameBox.BorderBrush = new SolidColorBrush(Colors.Red);
            }
            else
            {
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
            // The e-mail box must also pass IsValidEmail.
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
            // Repeats the three field checks so the button is enabled only when all of them pass.
            if (orgNameBox.Text.Equals("") || orgNameBox.Text.Equals(orgName_default) || userNameBox.Text.Equals("") || userNameBox.Text.Equals(userName_default) || emailBox.Text.Equals("") || emailBox.Text.Equals(email_default) || !IsValidEmail(emailBox.Text))
            {
                requestButton.IsEnabled = false;
                OnUpdate();
            }
            else
            {
                requestButton.IsEnabled = true;
            }
        }

        public static bool IsValidEmail(string strIn)
        {

            return Regex.IsMatch(strIn, "^(?(\")(\"[^\"]+?\"@)|(([0-9a-zA-Z]((\\.(?!\\.))|[-!#\\$%&'\\*\\+/=\\?\\^`\\{\\}\\|~\\w])*)(?<=[0-9a-zA-Z])@))(?(\\[)(\\[(\\d{1,3}\\.){3}\\d{1,3}\\])|(([0-9a-zA-Z][-\\w]*[0-9a-zA-Z]\\.)+[a-zA-Z]{2,6}))$");

        }
    }

    class ChangeLicenseEventArgs
    {

    }
}
