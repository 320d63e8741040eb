/*
 * Shows the download window, hands its progress bar to the view model declared in the XAML
 * resources, and starts the download when the button is clicked, revealing the bar's grid first.
 */
using DevExpress.Xpf.Core;
using System.Windows;
using System.Windows.Controls;
using CalvoMex.MVVM;
using System.Windows.Threading;

namespace CalvoMex.UI.Windows
{
    /// <summary>
    /// Interaction logic for DownloadCenterDownloadWindow.xaml
    /// </summary>
    public partial class DownloadCenterDownloadWindow : DXWindow
    {

        private DownloadCenterDownloadWindowViewModel TheViewModel;

        public DownloadCenterDownloadWindow()
        {
            InitializeComponent();
            TheViewModel = Resources["TheViewModel"] as DownloadCenterDownloadWindowViewModel;
            // The view model writes progress straight into this bar, so it must be assigned before
            // Download runs.
            TheViewModel.dlProgressBar = DownloadProgressBar;
        }

        private void btnDownload_Click(object sender, RoutedEventArgs e)
        {
            gridDLBar.Visibility = Visibility.Visible;
            TheViewModel.Download();
        }
    }
}
