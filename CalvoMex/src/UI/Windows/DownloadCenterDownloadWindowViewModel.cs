/*
 * Downloads an installer with WebClient into a fixed folder under the public documents directory,
 * reports progress to a progress bar and to bound size and time properties, and launches the file
 * when the download finishes. Download starts the transfer and attaches both handlers. The
 * progress handler updates state while bytes arrive. The completion handler disposes the client
 * and then either starts the file or shows an error message. dlProgressBar has to be assigned
 * before Download is called.
 */
using DevExpress.Xpf.Core;
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Windows.Controls;
using CalvoMex.MVVM;

namespace CalvoMex.UI.Windows
{
    class DownloadCenterDownloadWindowViewModel : BindableBase
    {
        #region Properties

        DownloadCenterDownloadWindowViewModel TheViewModel;
        public int DownloadPercentage { get; set; }
        public long TotalDownloadSize { get; set; }
        public long RecievedSize { get; set; }
        public DateTime _startTime { get; set; }
        public string TimeRemaining { get; set; }
        public ProgressBar dlProgressBar;

        #endregion

        public DownloadCenterDownloadWindowViewModel()
        {
            
        }

        #region Methods

        public void Download()
        {
             WebClient wc = new WebClient();
             Uri address = new Uri("https://downloads.example/intdocs/SoftwareUpdates/DownloadCenter/DownloadCenter-1.0.0.0.exe");

             string downloadFolderPath = @"C:\Users\Public\Documents\CalvoMex\DownloadCenter";
             // CreateDirectory does nothing if the folder already exists, so repeated downloads
             // reuse it and write over the same file.
             System.IO.Directory.CreateDirectory(downloadFolderPath);
             string path = downloadFolderPath + @"\DownloadCenter-1.0.0.0.exe";

             try
             {
                 DXMessageBox.Show("Download Started, Please Wait...");
                 _startTime = DateTime.Now;
                 wc.DownloadFileAsync(address, path);
                 wc.DownloadProgressChanged += wc_DownloadProgressChanged;
                 wc.DownloadFileCompleted += wc_DownloadFileCompleted;
             }
             catch (Exception ex)
             {
                 // Only errors thrown while starting the transfer land here; failures during the
                 // download itself arrive in the completion handler through e.Error.
                 Console.WriteLine(ex.Message.ToString());
             }
        }

        void wc_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            dlProgressBar.Value = e.ProgressPercentage;
            RecievedSize = e.BytesReceived;
            TotalDownloadSize = e.TotalBytesToReceive;
            var timeSpan = DateTime.Now - _startTime;
            // Nothing received yet, or no size sent by the server, gives no estimate.
            if (e.BytesReceived > 0 && e.TotalBytesToReceive > 0)
            {
                // Projects the total time from the average rate so far and subtracts the elapsed
                // time: 10 s elapsed with 25 of 100 bytes received gives 10 * 100 / 25 - 10 = 30 s
                // left.
                var estimatedTime = TimeSpan.FromSeconds(timeSpan.TotalSeconds * e.TotalBytesToReceive / e.BytesReceived - timeSpan.TotalSeconds);
                // Minutes are the whole total, while seconds are only the remainder, so 90 s reads
                // as 1 minute, 30 seconds.
                TimeRemaining = string.Format("Time Remaining: {0} Minutes, {1} Seconds", (int)estimatedTime.TotalMinutes, estimatedTime.Seconds);
            }
            OnPropertyChanged("RecievedSize");
            OnPropertyChanged("TotalDownloadSize");
            OnPropertyChanged("TimeRemaining");
        }

        void wc_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            ((WebClient)sender).Dispose();
            if (e.Error == null)
            {
                DXMessageBox.Show("Thank You For Downloading The Download Center, We Will Start That For You Now");
                // This is the same path Download writes to, so the two must be changed together.
                System.Diagnostics.Process.Start(@"C:\Users\Public\Documents\CalvoMex\DownloadCenter\DownloadCenter-1.0.0.0.exe");
            }
            else
            {
                DXMessageBox.Show("Oops, Something Went Wrong Please Try Again");
            }
        }
        #endregion
    }
}
