/*
 * Dialog for adding a vehicle with name, VIN, description and location fields: the constructor
 * preselects the first location entry, Create only closes the window, and Cancel empties the
 * location list before closing.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Threading;
using Audit.Data;
using MahApps.Metro.Controls;

namespace Audit
{
    public partial class NewVehicleWindow : DevExpress.Xpf.Core.DXWindow
    {

        public NewVehicleWindow()
        {
            this.InitializeComponent();
            this.NewVehicleLocation.SelectedIndex = 0;
        }

        private void FinishCreateVehicle_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void CancelCreateVehicle_Click(object sender, RoutedEventArgs e)
        {
            this.NewVehicleLocation.Items.Clear();
            this.Close();
        }
    }
}
