/*
 * Collects a comma-separated list from a text box into Values, parsing it the same way whether the
 * window is closed by the button or otherwise.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Audit
{
    /// <summary>
    /// Interaction logic for InputDialog.xaml
    /// </summary>
    public partial class InputDialog
    {
        public List<string> Values = new List<string>();
        public InputDialog()
        {
            InitializeComponent();
        }

        public InputDialog(string title, string message, string initialValue = "")
        {
            InitializeComponent();
            Title = title;
            messageText.Text = message;
            valuesTextbox.Text = initialValue;
            Hide();
        }

        /// <summary>
        /// Splits on commas and trims each part; e.g. " a, b ,c" gives a, b, c. Empty text gives a
        /// single empty string, which the check below removes to leave an empty list. An empty part
        /// later in the list is kept.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Values = valuesTextbox.Text.Split(',').ToList();

            for (int i = 0; i < Values.Count; i++)
            {
                Values[i] = Values[i].Trim();
            }

            if (Values[0] == "")
            {
                Values.Remove("");
            }

            Close();
        }

       

        /// <summary>
        /// Repeats the parsing so Values matches the text even when the window closes without the
        /// button.
        /// </summary>
        private void DXWindow_Closing(object sender, CancelEventArgs e)
        {
            Values = valuesTextbox.Text.Split(',').ToList();

            for (int i = 0; i < Values.Count; i++)
            {
                Values[i] = Values[i].Trim();
            }

            if (Values[0] == "")
            {
                Values.Remove("");
            }

        }

        private void DXWindow_Activated(object sender, EventArgs e)
        {
            valuesTextbox.Focus();
        }
    }
}
