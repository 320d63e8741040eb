/*
 * About dialog that fills its text fields from the attributes and name of the running
 * application's entry assembly, so the details shown follow that assembly rather than this
 * library. Each accessor reads the metadata when called and returns "" when an attribute is
 * missing. The constructor sets all fields once, after InitializeComponent has created the
 * controls, and shows an optional engine version only when one is given.
 */
using System.Reflection;
using DevExpress.Xpf.Core;

namespace CalvoMex.UI.Windows
{
    /// <summary>
    /// Interaction logic for AboutWindow.xaml
    /// </summary>
    public partial class AboutWindow : DXWindow
    {

        #region Assembly Attribute Accessors

        private string AssemblyDescription
        {
            get
            {
                // The false argument skips inherited attributes, and only the first match is used.
                object[] attributes = Assembly.GetEntryAssembly().GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
                if (attributes.Length == 0)
                {
                    return "";
                }
                return ((AssemblyDescriptionAttribute)attributes[0]).Description;
            }
        }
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
                // Gives the full four-part version in the form major.minor.build.revision.
                return Assembly.GetEntryAssembly().GetName().Version.ToString();
            }
        }
        private string AssemblyName
        {
            get
            {
                return Assembly.GetEntryAssembly().GetName().Name;
            }
        }

        #endregion

        public AboutWindow(string engineVersion = null)
        {
            // Must run first, because the named text blocks below exist only after it.
            InitializeComponent();

            Title = "About " + AssemblyName;
            copyrightText.Text = AssemblyCopyright;
            companyText.Text = AssemblyCompany;
            uiVersionText.Text = "Version: " + AssemblyVersion;
            // A null engine version leaves the line blank rather than showing a bare label.
            engineVersionText.Text = engineVersion == null ?"" : "Engine Version: " + engineVersion;
            descriptionText.Text = AssemblyDescription;
        }

    }
}
