/*
 * Handles the main window's ribbon and graph-panel events. It decides whether the newest session
 * measurement from an energy or pressure device should be pulled into the graphs, opens the
 * countdown dialog for manual recording, and drives the manual progress bar through the UI
 * dispatcher. The pressure chart has four series, four peak lines and four vacuum lines, paired by
 * index with the first four distinct pressure devices. SetPressureSeriesNames names and filters
 * those series, TogglePressureLines sets which lines show, and UpdatePressureLineValues moves each
 * line pair to its series' max and min. Most toggles, pickers and combo boxes also write the
 * user's choice back to App.SessionSettings.
 */
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Charts;
using DevExpress.Xpf.Ribbon;
using CalvoMex.EZAnything;
using CalvoMex.EZAnything.Data;
using CalvoMex.EZAnything.Data.Models;
using MoreLinq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Audit
{
    public partial class MainWindow : DXRibbonWindow
    {
        /// <summary>
        /// Only the device whose latest current-session measurement has the newest timestamp
        /// decides the outcome. The lastenergymeasurement and lastpressuremeasurement fields hold
        /// the CompleteMeasurementId last downloaded for each type, so pressing again for the same
        /// measurement only raises the already-downloaded alert.
        /// </summary>
        private async void downloadDataButton_ItemClick(object sender, ItemClickEventArgs e)
        {
            // Keeps devices that have an active session, are of energy or pressure type and hold
            // at least one measurement; the count check also guarantees that Last() further down
            // finds an element.
            var activedevices = mainViewModel.Connect.Devices.Where(m => m.SessionActive && ((m.Type == DeviceType.Energy) || m.Type == DeviceType.Pressure) && m.CurSessionMeasurements.Count > 0).ToList();

            if (activedevices.Count > 0)
            {
                // Sorting ascending by each device's last timestamp puts the most recently
                // measuring device at the end: a pressure reading at t=5 and an energy reading at
                // t=8 make the energy device Last().
                activedevices = activedevices.OrderBy(m => m.CurSessionMeasurements.Last().TimeStamp).ToList();
                // The energy branch runs only when the newest device is an energy device and its
                // measurement id differs from the id stored by the previous energy download.
                if ((activedevices.Last().Type == DeviceType.Energy) && activedevices.Last().CurSessionMeasurements.Last().CompleteMeasurementId != lastenergymeasurement)
                {
                    // The mode is read from the first active energy device in the list, not from
                    // Last(). Dynamic energy, dynamic force and static energy modes are accepted;
                    // any other mode raises the alert instead.
                    if ((activedevices.Where(m => ((m.Type == DeviceType.Energy) && m.SessionActive)).FirstOrDefault().Mode == DeviceMode.DynamicEnergy || activedevices.Where(m => ((m.Type == DeviceType.Energy) && m.SessionActive)).FirstOrDefault().Mode == DeviceMode.DynamicForce || activedevices.Where(m => ((m.Type == DeviceType.Energy) && m.SessionActive)).FirstOrDefault().Mode == DeviceMode.StaticEnergy))
                    {
                        DownloadData();
                        // After energy data loads, the graph tabs switch to index 3; the pressure
                        // branch selects index 1.
                        graphTabControl.SelectedIndex = 3;
                        // The id is stored only after a download. A rejected mode leaves it
                        // unchanged, so a later press is checked again.
                        lastenergymeasurement = activedevices.Last().CurSessionMeasurements.Last().CompleteMeasurementId;
                    }
                    else
                    {
                        AlertQueue.Enqueue(new AlertInfo { Title = "Attention", Caption = "This Pressure Operation Can Not Be Performed In This Mode", ButtonOptions = MessageBoxButton.OK });
                    }
                }
                else if ((activedevices.Last().Type == DeviceType.Pressure) && activedevices.Last().CurSessionMeasurements.Last().CompleteMeasurementId != lastpressuremeasurement)
                {
                    // Only PressureRegular mode on the first active pressure device allows the
                    // pressure download.
                    if ((activedevices.Where(m => ((m.Type == DeviceType.Pressure) && m.SessionActive)).FirstOrDefault().Mode == DeviceMode.PressureRegular))
                    {
                        DownloadData();
                        graphTabControl.SelectedIndex = 1;
                        lastpressuremeasurement = activedevices.Last().CurSessionMeasurements.Last().CompleteMeasurementId;
                    }
                    else
                    {
                        AlertQueue.Enqueue(new AlertInfo { Title = "Attention", Caption = "This Pressure Operation Can Not Be Performed In This Mode", ButtonOptions = MessageBoxButton.OK });
                    }


                }
                else
                {
                    // Reached when the newest device's measurement id equals the id stored for its
                    // type.
                    AlertQueue.Enqueue(new AlertInfo { Title = "Attention", Caption = "Graphs for this measurement have already been downloaded", ButtonOptions = MessageBoxButton.OK });
                }
            }
            else
            {
                AlertQueue.Enqueue(new AlertInfo { Title = "Attention", Caption = "No Measurements To Graph", ButtonOptions = MessageBoxButton.OK });
            }
        }

        /// <summary>
        /// IsManual is set before ShowDialog, which blocks until the countdown window closes; the
        /// window's close clears it.
        /// </summary>
        private async void recordDataButton_ItemClick(object sender, ItemClickEventArgs e)
        {
            var dev =  mainViewModel.Connect.Devices.Where(m => (m.Type == DeviceType.Pressure || m.Type == DeviceType.Energy) && m.Status == InitializationStatus.Initialized).FirstOrDefault();

            countdownWin = new CountDownWindow(mainViewModel,mainWindow);
            IsManual = true;
            countdownWin.ShowDialog();
        }

        /// <summary>
        /// Resets the manual bar to full so UpdateProgress can count down from it: max 30 gives
        /// Maximum 30, Value 30 and the text "30". Dispatcher.Invoke runs the update on the UI
        /// thread, so callers on other threads can use it.
        /// </summary>
        private void SetupProgess(int max)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                // Both controls are looked up by name on the application's main window; if either
                // lookup returns null, nothing changes.
                ProgressBar pb = (ProgressBar)Application.Current.MainWindow.FindName("manualProgressBar");
                TextBlock tb = (TextBlock)Application.Current.MainWindow.FindName("manualBarTextBlock");
                if (pb != null && tb != null)
                {
                    pb.Maximum = max;
                    pb.Value = max;
                    tb.Text = pb.Value.ToString();
                }
            }));
        }

        /// <summary>
        /// When decrement is true, each call lowers the bar by one and shows the new value, so 30
        /// becomes 29. When it is false, only the text is refreshed from the current value.
        /// </summary>
        private void UpdateProgress(bool decrement, string text)
        {
            // Any exception from the dispatcher call, the lookups or the casts is discarded, so a
            // failed update leaves the bar and text as they were.
            try
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    ProgressBar pb = (ProgressBar)Application.Current.MainWindow.FindName("manualProgressBar");
                    TextBlock tb = (TextBlock)Application.Current.MainWindow.FindName("manualBarTextBlock");
                    if (pb != null && tb != null)
                    {
                        if (decrement) pb.Value--;
                        tb.Text = pb.Value.ToString();
                    }
                }));
            }
            catch { }
        }

        /// <summary>
        /// Puts both axes of the energy/force and pressure diagrams, and the speed axis, back to
        /// automatic range, which undoes any zoom or scroll the user applied.
        /// </summary>
        private void ZoomOutInGraphs()
        {
            energyForceDiagram.ActualAxisX.ActualVisualRange.SetAuto();
            energyForceDiagram.ActualAxisY.ActualVisualRange.SetAuto();
            pressureDiagram.ActualAxisX.ActualVisualRange.SetAuto();
            pressureDiagram.ActualAxisY.ActualVisualRange.SetAuto();
            speedAxis.VisualRange.SetAuto();
        }

        /// <summary>
        /// Applies the stored line visibility first. Then, for each of up to four distinct pressure
        /// series, it sets the peak line to that series' highest GraphValue and the vacuum line to
        /// its lowest, and writes both values into the line titles.
        /// </summary>
        private void UpdatePressureLineValues()
        {
            TogglePressureLines(App.SessionSettings.PressureLinesVisible);

            // Keeps one point per DeviceName, in first-seen order, and only names containing
            // "Pressure"; that order decides which line pair each series gets.
            var pressures =
                mainViewModel.CompleteMeasurementsViewModel.CurrentEZPressureGraphData.DistinctBy(d => d.DeviceName)
                    .Where(d => d.DeviceName.Contains("Pressure"))
                    .ToList();

            var peaklines = new List<ConstantLine>() { pressurePeak1Line, pressurePeak2Line, pressurePeak3Line, pressurePeak4Line };
            var vacuumlines = new List<ConstantLine>() { pressureVacuum1Line, pressureVacuum2Line, pressureVacuum3Line, pressureVacuum4Line };

            if (pressures.Any())
            {
                // Slots past the number of series are not touched here, because
                // TogglePressureLines has already hidden them.
                for (var i = 0; i < 4; i++)
                {
                    if (i < pressures.Count())
                    {
                        if (mainViewModel.CompleteMeasurementsViewModel.CurrentEZPressureGraphData.Any(d => d.DeviceName == pressures[i].DeviceName))
                        {
                            // MaxBy and MinBy run over the same device's points. For example,
                            // readings 1.2, 3.5 and -0.4 give a peak of 3.5 and a vacuum of -0.4.
                            var pressureMax =
                            mainViewModel.CompleteMeasurementsViewModel.CurrentEZPressureGraphData.Where(d => d.DeviceName == pressures[i].DeviceName)
                                .MaxBy(d => d.GraphValue).First()
                                .GraphValue;
                            var vacuumMax =
                                mainViewModel.CompleteMeasurementsViewModel.CurrentEZPressureGraphData.Where(d => d.DeviceName == pressures[i].DeviceName)
                                    .MinBy(d => d.GraphValue).First()
                                    .GraphValue;



                            peaklines[i].Value = pressureMax;
                            vacuumlines[i].Value = vacuumMax;

                            // {0:n2} gives two decimals with group separators, so 1234.5 shows as
                            // 1,234.50 in an en-US culture, followed by the abbreviation for the
                            // session's pressure units.
                            peaklines[i].Title.Content = pressures[i].DeviceName.ToString() + " Peak Pressure: " +
                                                         String.Format("{0:n2} {1}", pressureMax, Utility.GetUnitAbbrevation(App.SessionSettings.PressureUnits));
                            vacuumlines[i].Title.Content = pressures[i].DeviceName.ToString() + " Vacuum Pressure: " +
                                                           String.Format("{0:n2} {1}", vacuumMax, Utility.GetUnitAbbrevation(App.SessionSettings.PressureUnits));
                        }
                        else
                        {
                            peaklines[i].Title.Content = pressures[i].DeviceName + " Peak Pressure";
                            vacuumlines[i].Title.Content = pressures[i].DeviceName + " Vacuum Pressure";
                        }
                    }
                }
            }
            // Forces the chart to re-measure so the moved lines and new titles show at once.
            ezPressureChart.UpdateLayout();
        }

        /// <summary>
        /// Applies show to the line pairs of slots that have a series and always hides the rest.
        /// With three series and show true, slots 0 to 2 are shown and slot 3 is hidden.
        /// </summary>
        private void TogglePressureLines(bool show)
        {
            var pressures =
                mainViewModel.CompleteMeasurementsViewModel.CurrentEZPressureGraphData.DistinctBy(d => d.DeviceName)
                    .Where(d => d.DeviceName.Contains("Pressure"))
                    .ToList();

            //Lines
            var peaklines = new List<ConstantLine>() { pressurePeak1Line, pressurePeak2Line, pressurePeak3Line, pressurePeak4Line };
            var vacuumlines = new List<ConstantLine>() { pressureVacuum1Line, pressureVacuum2Line, pressureVacuum3Line, pressureVacuum4Line };

            //Toggle lines based on the number of dataseries on the chart.
            for (var i = 0; i < 4; i++)
            {
                if (i < pressures.Count())
                {
                    peaklines[i].Visible = show;
                    vacuumlines[i].Visible = show;
                }
                else
                {
                    peaklines[i].Visible = false;
                    vacuumlines[i].Visible = false;
                }
            }
            ezPressureChart.UpdateLayout();

            // Stored last so that the next UpdatePressureLineValues call applies the same state.
            App.SessionSettings.PressureLinesVisible = show;
        }

        #region Graph Controller Event Handlers

        private void pressureSeries1ColorPicker_ColorChanged(object sender, RoutedEventArgs e)
        {
            App.SessionSettings.PressureSeries1Color = pressureSeries1ColorPicker.Color.ToString();
        }

        private void pressureSeries2ColorPicker_ColorChanged(object sender, RoutedEventArgs e)
        {
            App.SessionSettings.PressureSeries2Color = pressureSeries2ColorPicker.Color.ToString();
        }

        private void pressureSeries3ColorPicker_ColorChanged(object sender, RoutedEventArgs e)
        {
            App.SessionSettings.PressureSeries3Color = pressureSeries3ColorPicker.Color.ToString();
        }

        private void pressureSeries4ColorPicker_ColorChanged(object sender, RoutedEventArgs e)
        {
            App.SessionSettings.PressureSeries4Color = pressureSeries4ColorPicker.Color.ToString();
        }

        private void togglePressureLinesCheckbox_Checked(object sender, RoutedEventArgs e)
        {
            TogglePressureLines(true);
        }

        private void togglePressureLinesCheckbox_Unchecked(object sender, RoutedEventArgs e)
        {
            TogglePressureLines(false);
        }

        /// <summary>
        /// Collects the pressure entries of the measurement in order, one device per entry. Entries
        /// with no loaded Device get an EZSimpleDevice built from the stored serial and type, so
        /// every entry still yields a name for its series.
        /// </summary>
        public void SetPressureSeriesNames(CompleteMeasurement cm)
        {
            var devices = new List<EZSimpleDevice>();
            foreach (var m in cm.Measurements)
            {
                if (m.EZDevice_Type == DeviceType.Pressure)
                {
                    var d = m.Device;
                    if (m.Device == null)
                    {
                        // Only the serial and type come from the measurement; the remaining
                        // constructor arguments are fixed defaults.
                        var ezDevice = new EZDevice(m.EZDevice_Serial, m.EZDevice_Type, 0, "", null, null, null, null, null);
                        d = new EZSimpleDevice(ref ezDevice);
                    }
                    devices.Add(d);
                }
            }

            // Duplicates by SerialNumber are dropped, keeping the first one seen. The loop below
            // fills at most four series, so any devices after the fourth get no series.
            var pressures = devices.DistinctBy(m => m.SerialNumber).ToList();

            //Lines
            var peaklines = new List<ConstantLine>() { pressurePeak1Line, pressurePeak2Line, pressurePeak3Line, pressurePeak4Line };
            var vacuumlines = new List<ConstantLine>() { pressureVacuum1Line, pressureVacuum2Line, pressureVacuum3Line, pressureVacuum4Line };

            //Toggle lines based on the number of dataseries on the chart.
            for (var i = 0; i < 4; i++)
            {
                if (i < pressures.Count)
                {
                    ezPressureChart.Diagram.Series[i].DisplayName = pressures[i].Name;
                    // The old filter is cleared before the new one is added, so repeated calls
                    // don't stack filters and the series shows the device it is now named after.
                    ezPressureChart.Diagram.Series[i].DataFilters.Clear();
                    //Filters
                    ezPressureChart.Diagram.Series[i].DataFilters.Add(new DataFilter("DeviceName", "String", DataFilterCondition.Equal, pressures[i].Name));

                    ezPressureChart.Diagram.Series[i].Visible = true;
                    // In the crosshair pattern, {S} is the series name, {V:#.00} the pressure with
                    // two decimals plus the unit abbreviation, and {A:#.00} the argument shown as
                    // time in ms.
                    ezPressureChart.Diagram.Series[i].ShowInLegend = true;
                    ((LineSeries2D)ezPressureChart.Diagram.Series[i]).CrosshairLabelPattern = "{S}: Pressure = {V:#.00} " +
                        Utility.GetUnitAbbrevation(App.SessionSettings.PressureUnits) + " - Time: {A:#.00} ms";

                    // The titles get device names without values here; UpdatePressureLineValues
                    // adds the peak and vacuum figures later.
                    peaklines[i].Title.Content = pressures[i].Name + " Peak Pressure";
                    vacuumlines[i].Title.Content = pressures[i].Name + " Vacuum Pressure";
                }
                else
                {
                    // Series past the device count only leave the legend; their Visible flag is
                    // not changed here.
                    ezPressureChart.Diagram.Series[i].ShowInLegend = false;
                }
            }
            ezPressureChart.UpdateLayout();
        }

        /// <summary>
        /// Index 0 groups speed points by Location.Vehicle.Id, and any other index groups them by
        /// Location.Id. The choice is saved, and UpdateData rebinds the series so the new argument
        /// member takes effect.
        /// </summary>
        private void ezSpeedAxisOptionComboBox_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            if (ezSpeedAxisOptionComboBox.SelectedIndex == 0)
            {
                foreach (var s in ezSpeedChart.Diagram.Series)
                {
                    s.ArgumentDataMember = "Location.Vehicle.Id";
                }
            }
            else
            {

                foreach (var s in ezSpeedChart.Diagram.Series)
                {
                    s.ArgumentDataMember = "Location.Id";
                }
            }
            //swap src to the updated data;
            App.SessionSettings.EzSpeedAxisOption = ezSpeedAxisOptionComboBox.SelectedIndex;

            ezSpeedChart.UpdateData();
        }

        /// <summary>
        /// Works like the speed handler: index 0 uses Location.Vehicle.Id as the argument, any
        /// other index uses Location.Id. The index is saved and the energy chart is rebound.
        /// </summary>
        private void ezenergyEnergyAxisOptionComboBox_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            if (ezenergyEnergyAxisOptionComboBox.SelectedIndex == 0)
            {
                foreach (var s in ezenergyEnergyChart.Diagram.Series)
                {
                    s.ArgumentDataMember = "Location.Vehicle.Id";
                }
            }
            else
            {
                foreach (var s in ezenergyEnergyChart.Diagram.Series)
                {
                    s.ArgumentDataMember = "Location.Id";
                }
            }
            //swap src to the updated data;
            App.SessionSettings.EzEnergyEnergyAxisOption = ezenergyEnergyAxisOptionComboBox.SelectedIndex;
            ezenergyEnergyChart.UpdateData();
        }

        /// <summary>
        /// Shows all four energy limit lines, upper and lower tolerance and warning, together and
        /// stores the choice in the session settings.
        /// </summary>
        private void showEnergyToleranceLinesCheckbox_Checked(object sender, RoutedEventArgs e)
        {
            upperToleranceEnergyLine.Visible = true;
            upperWarningEnergyLine.Visible = true;
            lowerTolerenceEnergyLine.Visible = true;
            lowerWarningEnergyLine.Visible = true;
            App.SessionSettings.ShowEzenergyToleranceLines = true;
        }

        /// <summary>
        /// The checked and unchecked handlers pass true or false to FilterEnergyGraph.
        /// </summary>
        private void showEnergyActiveMeasurementsCheckbox_Checked(object sender, RoutedEventArgs e)
        {
            FilterEnergyGraph(true);
        }

        private void showEnergyActiveMeasurementsCheckbox_Unchecked(object sender, RoutedEventArgs e)
        {
            FilterEnergyGraph(false);
        }

        /// <summary>
        /// Hides the same four energy lines that the checked handler shows and clears the stored
        /// setting.
        /// </summary>
        private void showEnergyToleranceLinesCheckbox_Unchecked(object sender, RoutedEventArgs e)
        {
            upperToleranceEnergyLine.Visible = false;
            upperWarningEnergyLine.Visible = false;
            lowerTolerenceEnergyLine.Visible = false;
            lowerWarningEnergyLine.Visible = false;
            App.SessionSettings.ShowEzenergyToleranceLines = false;
        }

        /// <summary>
        /// The speed chart's four tolerance and warning lines are switched together, and the choice
        /// is stored in ShowEzspeedToleranceLines.
        /// </summary>
        private void showToleranceLinesCheckbox_Checked(object sender, RoutedEventArgs e)
        {
            upperToleranceSpeedLine.Visible = true;
            upperWarningSpeedLine.Visible = true;
            lowerToleranceSpeedLine.Visible = true;
            lowerWarningSpeedLine.Visible = true;
            App.SessionSettings.ShowEzspeedToleranceLines = true;
        }

        /// <summary>
        /// Hides the same four speed lines and stores false in the session setting.
        /// </summary>
        private void showToleranceLinesCheckbox_Unchecked(object sender, RoutedEventArgs e)
        {
            upperToleranceSpeedLine.Visible = false;
            upperWarningSpeedLine.Visible = false;
            lowerToleranceSpeedLine.Visible = false;
            lowerWarningSpeedLine.Visible = false;
            App.SessionSettings.ShowEzspeedToleranceLines = false;
        }

        #endregion
    }
}
