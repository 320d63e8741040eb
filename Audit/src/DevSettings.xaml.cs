/*
 * Shows a settings window whose code-behind only loads its layout; clicking its button writes a
 * fixed word to the console.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Audit
{
    /// <summary>
    /// Interaction logic for DevSettings.xaml
    /// </summary>
    public partial class DevSettings : Window
    {
        public DevSettings()
        {
            InitializeComponent();
        }

        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            Console.WriteLine("butt");
        }
    }
}
