/*
 * Runs a timed manual measurement session on the first active EzAudit or EzEnergy device and can
 * download the result into the main window. The constructor switches the device to MeasureRaPower
 * and subscribes to the connection's download events. Start turns on manual mode and a one-second
 * countdown (25 s for EzEnergy, 10 s for EzAudit), and Stop, Stop & Download or expiry reset it.
 * The fields download, timerexpired, count and lastId are shared between the button handlers and
 * Device_DownloadDataReady, which downloads at most once per run and only when a measurement with
 * a new Id has appeared. Closing turns manual mode off, ends the session, unsubscribes and
 * restores the configured mode and units.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using DevExpress.Xpf.Charts;
using DevExpress.Xpf.Core;
using CalvoMex.EZAnything;
using CalvoMex.EZAnything.Data;

namespace Audit
{
    /// <summary>
    /// Interaction logic for CountDownWindow.xaml
    /// </summary>
    public partial class CountDownWindow : DXWindow
    {
        private readonly EZSimpleDevice device;
        private readonly Audit.Data.ViewModels.MainViewModel mainViewModel;
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a pool thread, so TimerOnElapsed makes all UI
        /// changes through the dispatcher.
        /// </summary>
        public Timer timer = new Timer(1000);
        /// <summary>
        /// Static, so it holds the main window passed to the most recently constructed instance.
        /// </summary>
        private static MainWindow mainWindow;
        private int seconds;

        
        /// <summary>
        /// Id of the newest complete measurement already seen; a download happens only when the
        /// newest Id differs from it.
        /// </summary>
        private Guid lastId;

        /// <summary>
        /// Set when the countdown reaches zero; it makes the next download-ready event ask the user
        /// whether to download.
        /// </summary>
        private bool timerexpired;
        private bool download = false;
        public bool DownloadData { get; private set; }

        /// <summary>
        /// Downloads done since the last reset. The download handler runs only while it is zero,
        /// and Stop &amp; Download or expiry set it back to zero.
        /// </summary>
        private int count = 0;

        public CountDownWindow()
        {
            InitializeComponent();
        }

        public CountDownWindow(Data.ViewModels.MainViewModel viewModel, MainWindow window)
        {
            InitializeComponent();
            mainViewModel = viewModel;
            mainWindow = window;
            // Takes the first device that is active and of type EzAudit or EzEnergy; the countdown
            // lengths below cover only these two types.
            device=mainViewModel.Connect.Devices.FirstOrDefault(m => (m.Type == DeviceType.EzAudit || m.Type == DeviceType.EzEnergy) && m.Status == InitializationStatus.Active);
            mainViewModel.Connect.Select(device).SetMode(DeviceMode.MeasureRaPower);

            mainViewModel.Connect.Select(device).ConfigureDevice();
            mainViewModel.Connect.DataDownloadedReady += Device_DownloadDataReady;
            mainViewModel.Connect.DataDownloadedZero += DataDownloadManualMeasZeroChanged;
            mainViewModel.Connect.DataDownloadedError += mainViewModel.DataDownloadErrorListener;
            timer.Elapsed += TimerOnElapsed;

            if (device.Type == DeviceType.EzEnergy)
            {
                seconds = 25;
            }
            else if (device.Type == DeviceType.EzAudit)
            {
                seconds = 10;
            }
            timerTextBlock.Text = seconds.ToString();

            SpinnySpinnyControlArea.Visibility = System.Windows.Visibility.Collapsed;
            startButton.IsEnabled = true;
            stopButton.IsEnabled = false;
            stopdownloadButton.IsEnabled = false;
            // Baseline for detecting new measurements; with no complete measurement yet it is
            // Guid.Empty, which no measurement has.
            lastId = mainViewModel.CompleteMeasurementsViewModel.CompleteMeasurements.Select(m => m.Id).LastOrDefault();
        }

              
        /// <summary>
        /// Counts down one second per tick. Example on EzAudit: after ten ticks seconds is 0, so
        /// the timer stops, timerexpired is set, the display resets to 10 and only Start and Close
        /// stay enabled.
        /// </summary>
        private void TimerOnElapsed(object sender, ElapsedEventArgs elapsedEventArgs)
        {
            seconds--;
            System.Windows.Application.Current.Dispatcher.Invoke(
                    new Action(
                        () =>
                        {
                            timerTextBlock.Text = seconds.ToString();
                            if (seconds == 0)
                            {
                                timer.Stop();
                                timerexpired = true;
                                SpinnySpinnyControlArea.Visibility = System.Windows.Visibility.Collapsed;

                                if (device.Type == DeviceType.EzEnergy)
                                {
                                    seconds = 25;
                                }
                                else if (device.Type == DeviceType.EzAudit)
                                {
                                    seconds = 10;
                                }
                                timerTextBlock.Text = seconds.ToString();

                                startButton.IsEnabled = true;
                                stopButton.IsEnabled = false;
                                stopdownloadButton.IsEnabled = false;
                                closeButton.IsEnabled = true;
                                count = 0;
                            }
                        }));
        }

        private async void startButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            device.SessionActive = true;
            download = false;
            startButton.IsEnabled = false;
            stopdownloadButton.IsEnabled = true;
            stopButton.IsEnabled = true;
            closeButton.IsEnabled = false;
            // Refreshes the baseline only when the list has entries, so measurements recorded
            // before this run are never treated as new.
            if (mainViewModel.CompleteMeasurementsViewModel.CompleteMeasurements.Count() > 0)
            {
                lastId = mainViewModel.CompleteMeasurementsViewModel.CompleteMeasurements.Last().Id;
            }

            mainViewModel.Connect.Select(device).TriggerManualMode(true);     
            timer.Start();
            SpinnySpinnyControlArea.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Ends the run without downloading. The download flag stays false from Start, and moving
        /// lastId to the current newest measurement stops a later ready event from treating that
        /// measurement as new.
        /// </summary>
        private void stopButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            timer.Stop();
            SpinnySpinnyControlArea.Visibility = System.Windows.Visibility.Collapsed;

            startButton.IsEnabled = true;
            stopdownloadButton.IsEnabled = false;
            stopButton.IsEnabled = false;
            closeButton.IsEnabled = true;
            mainViewModel.Connect.Select(device).TriggerManualMode(false);

            if (device.Type == DeviceType.EzEnergy)
            {
                seconds = 25;
            }
            else if (device.Type == DeviceType.EzAudit)
            {
                seconds = 10;
            }
            timerTextBlock.Text = seconds.ToString();

            lastId = mainViewModel.CompleteMeasurementsViewModel.CompleteMeasurements.Select(m => m.Id).LastOrDefault();
        }

        /// <summary>
        /// Ends the run and marks a download as requested, so the next ready event with a new
        /// measurement Id downloads it. Count is cleared to allow that one download. For EzAudit,
        /// the pressure series names are set from the current newest measurement, if any, before
        /// the reset.
        /// </summary>
        private async void stopDownloadButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            timer.Stop();
            SpinnySpinnyControlArea.Visibility = System.Windows.Visibility.Collapsed;
            download = true;

            startButton.IsEnabled = true;
            stopdownloadButton.IsEnabled = false;
            stopButton.IsEnabled = false;
            closeButton.IsEnabled = true;
            mainViewModel.Connect.Select(device).TriggerManualMode(false);

            if (device.Type == DeviceType.EzEnergy)
            {
                seconds = 25;
            }
            else if (device.Type == DeviceType.EzAudit)
            {
                if (mainViewModel.CompleteMeasurementsViewModel.CompleteMeasurements.Count() > 0)
                {
                    mainWindow.SetPressureSeriesNames(mainViewModel.CompleteMeasurementsViewModel.CompleteMeasurements.Last());
                }
                seconds = 10;
            }
            timerTextBlock.Text = seconds.ToString();
            count = 0;
            await Task.Delay(3000);
        }

        /// <summary>
        /// Handles the connection's download-ready event. Buttons are changed through the
        /// dispatcher, and if the countdown had expired, the user's Yes/No answer replaces the
        /// download flag. A download runs only when count is 0, download is set and the newest Id
        /// differs from lastId; count is then raised so a repeated event does not download twice.
        /// lastId is updated whether or not a download ran.
        /// </summary>
        private async void Device_DownloadDataReady(object sender, DownloadDataReadyArgs e)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(
                       new Action(
                           () =>
                           {
                               startButton.IsEnabled = false;
                               closeButton.IsEnabled = false;

                           }));

            if (timerexpired)
            {
                

                var result = DXMessageBox.Show("Timer expired. Would you like to download data? ", "Download Data?",
                    System.Windows.MessageBoxButton.YesNo);
                switch (result)
                {
                    case System.Windows.MessageBoxResult.Yes:

                        download = true;
                        break;
                    case System.Windows.MessageBoxResult.No:

                        download = false;
                        break;

                }
                timerexpired = false;
            }

        
            if (count == 0 && download && lastId != mainViewModel.CompleteMeasurementsViewModel.CompleteMeasurements.Select(m => m.Id).LastOrDefault())
            {
                count++;
                
                mainViewModel.ManualMode = true;
                mainWindow.EnableSplashScreen(true);

                // Charts update only after a successful download; if either step fails, the user
                // is told, and the tab switch and splash removal still run.
                try
                {
                    await mainViewModel.DownloadData();
                    mainWindow.UpdateCharts();
                }
                catch (Exception ex)
                {
                    DXMessageBox.Show("Data unable to download. " + ex.Message);
                }


                // Shows the chart tab for the device: index 3 for EzEnergy, index 1 for EzAudit.
                if (device.Type == DeviceType.EzEnergy)
                {
                    mainWindow.graphTabControl.SelectedIndex = 3;
                }
                else if (device.Type == DeviceType.EzAudit)
                {
                    mainWindow.graphTabControl.SelectedIndex = 1;
                }
                await Task.Delay(1000);

                mainWindow.EnableSplashScreen(false);               
            }

            lastId = mainViewModel.CompleteMeasurementsViewModel.CompleteMeasurements.Select(m => m.Id).LastOrDefault();

            System.Windows.Application.Current.Dispatcher.Invoke(
                    new Action(
                        () =>
                        {
                            startButton.IsEnabled = true;
                            closeButton.IsEnabled = true;
                        }));




        }

        /// <summary>
        /// Reports an invalid measurement only when the user has asked for a download.
        /// </summary>
        void DataDownloadManualMeasZeroChanged(object sender, DownloadDataZeroEventArgs e)
        {
            if (download)
            {

                DXMessageBox.Show("Invalid measurement. Data unable to download");

            }
        }


        /// <summary>
        /// Undoes the constructor's setup in order: countdown timer released, manual mode off,
        /// session ended, record button unchecked and event handlers removed. Then the mode and
        /// units are restored from settings and the device is reconfigured before IsManual is
        /// cleared on the UI thread.
        /// </summary>
        private void OnClose(object sender, CancelEventArgs e)
        {
            timer.Dispose();
            mainViewModel.Connect.Select(device).TriggerManualMode(false);
            mainViewModel.Connect.Select(device).EndSession();
            mainWindow.recordDataButton.IsChecked = false;

            mainViewModel.Connect.DataDownloadedZero -= DataDownloadManualMeasZeroChanged;
            mainViewModel.Connect.DataDownloadedReady -= Device_DownloadDataReady;
            mainViewModel.Connect.DataDownloadedError -= mainViewModel.DataDownloadErrorListener;

            mainViewModel.Connect.Select(device).SetMode(App.SessionSettings.EZEnergyMode);
            mainViewModel.Connect.Select(device).SetUnitsOfMeasurement(App.SessionSettings.EnergyUnits);
            mainViewModel.Connect.Select(device).ConfigureDevice();
            System.Windows.Application.Current.Dispatcher.Invoke(() => mainWindow.IsManual = false);


        }

        private void CloseButton_OnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Lets other code close the dialog through the same Close call that the Close button uses.
        /// </summary>
        public void CloseFromMainViewModel()
        {
            Close();
        }

    }
}
