/*
 * Code-behind for the main audit window. It puts the ribbon and settings panels into the audit
 * state and maps location names to images. Its LostFocus handlers take each energy and speed limit
 * the user enters, cap or reconcile it, and store it in App.SessionSettings. For every initialized
 * device of the matching type, the handler then sets and sends the value through
 * mainViewModel.Connect.Select and moves the matching chart limit line. Scroll and zoom handlers
 * save the chart's axis ranges so RestoreZoom can put them back after the charts are rebuilt.
 * Enter-key and focus handlers, and a timer-driven alert queue, complete the window's input
 * handling.
 */
using System;
using System.IO.Ports;
using System.Timers;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using DevExpress.Data;
using DevExpress.Xpf.Charts;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Printing;
using DevExpress.Xpf.Ribbon;
using CalvoMex.EZAnything;
using Application = System.Windows.Application;
using ComboBox = DevExpress.Xpf.Editors.ComboBoxEdit;
using DataObject = System.Windows.DataObject;
using Grid = DevExpress.Xpf.Grid.GridControl;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using MessageBox = DevExpress.Xpf.Core.DXMessageBox;
using StackPanel = System.Windows.Controls.StackPanel;
using System.Net.NetworkInformation;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Media.Imaging;
using CalvoMex.EZAnything.Data;
using MoreLinq;
using OfficeOpenXml;
using OfficeOpenXml.Drawing;
using DevExpress.XtraPrinting;
using Path = System.IO.Path;
using DevExpress.Xpf.Bars;
using CalvoMex.EZAnything.Data.Models;

namespace Audit {
    /// <summary>
    /// Логика взаимодействия для MainWindow.xaml
    /// </summary>
    public partial class MainWindow : DXRibbonWindow
    {
        /// <summary>
        /// Switches the window into the audit state. It first stops showing the active location,
        /// then sets every ribbon and panel control's IsEnabled. The device settings, chart tabs,
        /// settings grids and session toggle end up enabled, while connection, recording, vehicle
        /// creation, download and graph export end up disabled. The exportMeasurementsButton is
        /// assigned twice, and the later assignment leaves it enabled.
        /// </summary>
        private void LoadAuditCore()
        {
            // Only the first active location has IsViewed cleared, and ViewNoLocations runs only
            // when some location is active; with no active location both steps are skipped.
            if (mainViewModel.LocationViewModel.Locations.Any(m => m.IsActive)) {
                mainViewModel.LocationViewModel.Locations.Where(m => m.IsActive).FirstOrDefault().IsViewed = false;
                ViewNoLocations();
            }

            devicesSettingsTab.IsEnabled = true;
            connectAllDevicesButton.IsEnabled = false;
            barcodeReaderButton.IsEnabled = false;
            exportVehiclesButton.IsEnabled = false;
            doorLocationMenu.IsEnabled = false;
            toggleSessionButton.IsEnabled = true;
            recordDataButton.IsEnabled = false;
            createVehicleButton.IsEnabled = false;
            downloadDataButton.IsEnabled = false;
            exportMeasurementsButton.IsEnabled = false;
            exportCurrnetGraphCsvButton.IsEnabled = false;
            exportCurrnetGraphExcelButton.IsEnabled = false;
            generalGrid.IsEnabled = true;
            energyCurveGraphTab.IsEnabled = true;
            pressureCurveGraphTab.IsEnabled = true;
            ezpressureSettingsGrid.IsEnabled = true;
            ezenergySettingsGrid.IsEnabled = true;
            ezspeedSettingsGrid.IsEnabled = true;
            exportMeasurementsButton.IsEnabled = true;
            toggleVehiclesViewButton.IsEnabled = false;

            // Disabling a toggle button does not clear its checked state, so the scanner and
            // vehicles-view toggles are reset to unchecked explicitly after being disabled.
            if (barcodeReaderButton.IsChecked == true)
            {
                barcodeReaderButton.IsChecked = false;
            }

            if (toggleVehiclesViewButton.IsChecked == true)
            {
                toggleVehiclesViewButton.IsChecked = false;
            }

            ToggleActiveVehicleViewButton.IsEnabled = true;
            // ResetLayout runs only after every control's enabled state has been set.
            ResetLayout();
            
           
        }

        /// <summary>
        /// Returns the image for a location name by exact, case-sensitive comparison against nine
        /// door, window and trunk names plus "Default Door". Any other string, including null
        /// (string == null is simply false), falls through to the NoDoor image. Every call builds a
        /// fresh WPF BitmapSource from the resource bitmap's GDI handle, which is then deleted, so
        /// results are not cached between calls.
        /// </summary>
        private System.Windows.Media.ImageSource FindRightImage(String locationName)
        {
            if (locationName == "Left Front Door")
                return
                    CreateBitmapSourceFromHBitmap(Properties.Resources.FrontLeftDoor.GetHbitmap(), IntPtr.Zero,
                        System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            if (locationName == "Left Rear Door")
                return
                    CreateBitmapSourceFromHBitmap(Properties.Resources.RearLeftDoor.GetHbitmap(), IntPtr.Zero,
                        System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());

            if (locationName == "Right Front Door")
                return
                    CreateBitmapSourceFromHBitmap(Properties.Resources.FrontRightDoor.GetHbitmap(), IntPtr.Zero,
                        System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            if (locationName == "Right Rear Door")
                return
                    CreateBitmapSourceFromHBitmap(Properties.Resources.RearRightDoor.GetHbitmap(), IntPtr.Zero,
                        System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            if (locationName == "Trunk")
                return
                    CreateBitmapSourceFromHBitmap(Properties.Resources.Trunk.GetHbitmap(), IntPtr.Zero,
                        System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());

            if (locationName == "Left Front Window")
                return
                    CreateBitmapSourceFromHBitmap(Properties.Resources.FrontLeftWindow.GetHbitmap(), IntPtr.Zero,
                        System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            if (locationName == "Left Rear Window")
                return
                    CreateBitmapSourceFromHBitmap(Properties.Resources.RearLeftWindow.GetHbitmap(), IntPtr.Zero,
                        System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());

            if (locationName == "Right Front Window")
                return
                    CreateBitmapSourceFromHBitmap(Properties.Resources.FrontRightWindow.GetHbitmap(), IntPtr.Zero,
                        System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());

            if (locationName == "Right Rear Window")
                return
                    CreateBitmapSourceFromHBitmap(Properties.Resources.RearRightWindow.GetHbitmap(), IntPtr.Zero,
                        System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());

            if (locationName == "Default Door")
                return
                    CreateBitmapSourceFromHBitmap(Properties.Resources.carbutton.GetHbitmap(), IntPtr.Zero,
                        System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());

            // Fallback for every unmatched name, so the method never returns null.
            return CreateBitmapSourceFromHBitmap(Properties.Resources.NoDoor.GetHbitmap(), IntPtr.Zero,
                System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        }

        /// <summary>
        /// Imaging.CreateBitmapSourceFromHBitmap copies the bitmap, so the GDI handle that
        /// GetHbitmap made is deleted right after.
        /// </summary>
        private static BitmapSource CreateBitmapSourceFromHBitmap(IntPtr bitmap, IntPtr palette, System.Windows.Int32Rect sourceRect, BitmapSizeOptions sizeOptions)
        {
            var source = Imaging.CreateBitmapSourceFromHBitmap(bitmap, palette, sourceRect, sizeOptions);
            Utility.DeleteObject(bitmap);
            return source;
        }

        /// <summary>
        /// Persists the moving-average window and recomputes the averaged energy curve, then
        /// redraws the charts and puts back the zoom the user had.
        /// </summary>
        private async void averageForceSpeedEditor_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            // The integer cast drops any fraction, so an editor value of 4.7 is stored as 4.
            App.SessionSettings.MovingAverageForceSpeed = (int)averageForceSpeedEditor.Value;
            // The continuation runs off the UI thread, so both chart calls are marshalled through
            // the dispatcher. UpdateCharts runs before RestoreZoom so the saved ranges are applied
            // to the redrawn chart. ContinueWith with no options also runs when the calculation
            // fails, and awaiting it does not rethrow the calculation's exception.
            await mainViewModel.CompleteMeasurementsViewModel.CalcEnergyAverageCurveAsync().ContinueWith(c =>
            {
                Application.Current.Dispatcher.Invoke(UpdateCharts);

                Application.Current.Dispatcher.Invoke(RestoreZoom);
            });
        }

        /// <summary>
        /// Reapplies the axis ranges last recorded by energyForceDiagram_Scroll or
        /// energyForceDiagram_Zoom to the energy chart's visible range.
        /// </summary>
        private void RestoreZoom()
        {
            energyForceDiagram.ActualAxisX.ActualVisualRange.SetMinMaxValues(xAxisRangeMin, xAxisRangeMax);
            energyForceDiagram.ActualAxisY.ActualVisualRange.SetMinMaxValues(yAxisRangeMin, yAxisRangeMax);
        }

        /// <summary>
        /// Saves the ranges the chart showed before this scroll step. Cleared events are skipped so
        /// that resetting the view does not overwrite the saved ranges.
        /// </summary>
        private void energyForceDiagram_Scroll(object sender, DevExpress.Xpf.Charts.XYDiagram2DScrollEventArgs e)
        {
            if (e.Type != XYDiagram2DScrollEventType.Cleared)
            {
                // Old ranges are stored, not new ones. Scrolling x from 0–100 to 20–120 saves
                // 0–100, which is what RestoreZoom will later apply.
                xAxisRangeMax = e.OldXRange.Max;
                xAxisRangeMin = e.OldXRange.Min;
                yAxisRangeMax = e.OldYRange.Max;
                yAxisRangeMin = e.OldYRange.Min;
            }
        }

        /// <summary>
        /// Same bookkeeping as the scroll handler. Zooming x from 0–100 into 20–50 saves 0–100, and
        /// a Cleared zoom leaves the saved ranges untouched.
        /// </summary>
        private void energyForceDiagram_Zoom(object sender, DevExpress.Xpf.Charts.XYDiagram2DZoomEventArgs e)
        {
            if (e.Type != XYDiagram2DZoomEventType.Cleared)
            {
                xAxisRangeMax = e.OldXRange.Max;
                xAxisRangeMin = e.OldXRange.Min;
                yAxisRangeMax = e.OldYRange.Max;
                yAxisRangeMin = e.OldYRange.Min;
            }
        }

        /// <summary>
        /// Persists the choice, then applies the visibility it sets; an indeterminate (null)
        /// checkbox is stored as false.
        /// </summary>
        private void hideSettingsCheckbox_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            App.SessionSettings.HideDeviceSettings = hideSettingsCheckbox.IsChecked.GetValueOrDefault(false);
            ToggleSettingsVisibility();
        }

        /// <summary>
        /// Enter advances focus like Tab; all other keys are left for the editor's default
        /// handling.
        /// </summary>
        private void SpinEditTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                MoveToNextElement(e);
            }
        }

        /// <summary>
        /// Moves keyboard focus to the next element. The event is marked handled only when focus
        /// actually moved, so with nothing focused or no next element, Enter still reaches other
        /// handlers.
        /// </summary>
        private void MoveToNextElement(KeyEventArgs e)
        {
            TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.Next);
            UIElement keyboardFocus = Keyboard.FocusedElement as UIElement;

            if (keyboardFocus != null && keyboardFocus.MoveFocus(tRequest))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// In a combo box Enter opens the dropdown instead of moving on; focus advances once the
        /// popup closes with a matching selection.
        /// </summary>
        void ComboBoxEdit_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
                ((ComboBoxEdit)sender).ShowPopup();
        }
        /// <summary>
        /// Advances focus from the element recorded in devicesSettingsTab's focus scope, not from
        /// the current keyboard focus; nothing happens when no element has been recorded.
        /// </summary>
        private void SetFocusedElementCB()
        {
            TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.Next);
            var el = (UIElement)FocusManager.GetFocusedElement(devicesSettingsTab);
            if (el != null)
            {
                el.MoveFocus(tRequest);
            }
        }

        /// <summary>
        /// Records whichever element now holds keyboard focus as devicesSettingsTab's logical
        /// focus, which SetFocusedElement and SetFocusedElementCB read later. Marking the event
        /// handled stops GotFocus from bubbling further.
        /// </summary>
        private void DeviceSettingsItems_GotFocus(object sender, RoutedEventArgs e)
        {
            var keyboardFocus = Keyboard.FocusedElement as UIElement;
            FocusManager.SetFocusedElement(devicesSettingsTab, keyboardFocus);
            e.Handled = true;
        }

        /// <summary>
        /// Called by the energy LostFocus handlers after their device loops to give keyboard focus
        /// back to the element recorded in the settings tab. lastRefocusedElement holds the last
        /// element refocused here, so the same element is not refocused on consecutive calls, and a
        /// null recording is ignored.
        /// </summary>
        private void SetFocusedElement()
        {
            var keyboardFocus = FocusManager.GetFocusedElement(devicesSettingsTab);
            if (lastRefocusedElement != keyboardFocus && keyboardFocus != null)
            {
                lastRefocusedElement = keyboardFocus;
                keyboardFocus.Focus();
            }
        }

        /// <summary>
        /// Moves focus on only when the popup closes with SelectedItemValue and EditValue equal as
        /// strings, so an item value of 5 and an edit value "5" count as a match. With no item
        /// selected focus stays.
        /// </summary>
        private void ComboBoxEdit_PopupClosed(object sender, ClosePopupEventArgs e)
        {
            if (((ComboBoxEdit)sender).SelectedItemValue != null && ((ComboBoxEdit)sender).SelectedItemValue.ToString() == ((ComboBoxEdit)sender).EditValue?.ToString())
            {
                SetFocusedElementCB();
            }
        }
        /// <summary>
        /// Caps the stored maximum angle at 99.99, writing the cap to both the editor and the
        /// settings: 120 becomes 99.99, while 50 passes unchanged. The value is then sent to every
        /// initialized Apb device, and the chart's max-angle line is moved. Because this async void
        /// handler awaits per device, the loop goes on after the LostFocus event has returned.
        /// </summary>
        private async void ezenergyMaxAngleEditor_LostFocus(object sender, RoutedEventArgs e)
        {
            double apbAngleMax = App.SessionSettings.EzEnergyMaBase;
            if (apbAngleMax > 99.99)
            {
                apbAngleMax = 99.99;
                ezenergyMaxAngleEditor.Value = (decimal)99.99;
                App.SessionSettings.EzEnergyMaBase = apbAngleMax;
            }

            // Only devices whose Status is InitializationStatus.Device and whose Type is Apb are
            // updated; others, including those still initializing, are skipped without a message.
            foreach (EZSimpleDevice dev in mainViewModel.Connect.Devices)
            {
                if (dev.Status == InitializationStatus.Device && dev.Type == DeviceType.Apb)
                {
                    // Select(dev) is called once to set the value and again to send it, so the
                    // value is set before the splash screen appears and before the send.
                    mainViewModel.Connect.Select(dev).SetMaxAngle(App.SessionSettings.EzEnergyMaBase);
                    EnableSplashScreen(true);
                    mainViewModel.Connect.Select(dev).SendTolerances();
                    // Each device gets a 500 ms pause with the splash screen shown. With three Apb
                    // devices that is about 1.5 s, during which the UI thread stays free between
                    // devices.
                    await Task.Delay(500);
                    EnableSplashScreen(false);
                    Console.WriteLine(dev.Name);
                }
            }

            SetFocusedElement();
            // The chart line reads the setting after capping, so it shows 99.99 rather than an
            // over-range entry.
            maxAngleEnergyLine.Value = App.SessionSettings.EzEnergyMaBase;
        }
        /// <summary>
        /// Caps the stored multimode angle at 99.99, then sends it to each initialized Apb device
        /// through SetAngleforSpeed followed by SendTolerances. No chart line follows this value.
        /// </summary>
        private async void ezenergyMultimodeEditor_LostFocus(object sender, RoutedEventArgs e)
        {
            double multimodeAngle = App.SessionSettings.EzEnergyMmAngleBase;
            if (multimodeAngle > 99.99)
            {
                multimodeAngle = 99.99;
                ezEnergyMultimodeEditor.Value = (decimal)99.99;
                App.SessionSettings.EzEnergyMmAngleBase = multimodeAngle;
            }

            foreach (EZSimpleDevice dev in mainViewModel.Connect.Devices)
            {
                if (dev.Status == InitializationStatus.Device && dev.Type == DeviceType.Apb)
                {
                    mainViewModel.Connect.Select(dev).SetAngleforSpeed(App.SessionSettings.EzEnergyMmAngleBase);
                    EnableSplashScreen(true);
                    mainViewModel.Connect.Select(dev).SendTolerances();
                    await Task.Delay(500);
                    EnableSplashScreen(false);
                    Console.WriteLine(dev.Name);
                }
            }
            SetFocusedElement();
        }
        /// <summary>
        /// The radius of curvature has a tighter cap of 9.999: an entry of 12.5 is stored and shown
        /// as 9.999. After all Apb devices are updated, the measurement grid reloads its rows; no
        /// chart line is moved.
        /// </summary>
        private async void ezenergyRadiusEditor_LostFocus(object sender, RoutedEventArgs e)
        {
            double radiusOfCurvature = App.SessionSettings.EzEnergyRaBase;
            if (radiusOfCurvature > 9.999)
            {
                radiusOfCurvature = 9.999;
                ezenergyRadiusEditor.Value = (decimal)9.999;
                App.SessionSettings.EzEnergyRaBase = radiusOfCurvature;
            }
            foreach (EZSimpleDevice dev in mainViewModel.Connect.Devices)
            {
                if (dev.Status == InitializationStatus.Device && dev.Type == DeviceType.Apb)
                {
                    mainViewModel.Connect.Select(dev).SetRadiusofCurvature(App.SessionSettings.EzEnergyRaBase);
                    EnableSplashScreen(true);
                    mainViewModel.Connect.Select(dev).SendTolerances();
                    await Task.Delay(500);
                    EnableSplashScreen(false);
                    Console.WriteLine(dev.Name);
                }
            }
            SetFocusedElement();
            measurementGrid.RefreshData();
        }
        /// <summary>
        /// Caps the energy upper tolerance at 99.99. Unlike the other energy limits, it is sent
        /// with SendUpperTolerance(null) rather than SendTolerances, and then the upper-tolerance
        /// chart line is moved.
        /// </summary>
        private async void ezenergyUpperToleranceEditor_LostFocus(object sender, RoutedEventArgs e)
        {
            double upperTolerance = App.SessionSettings.EzEnergyUtBase;
            if (upperTolerance > 99.99)
            {
                upperTolerance = 99.99;
                ezenergyUpperToleranceEditor.Value = (decimal)99.99;
                App.SessionSettings.EzEnergyUtBase = upperTolerance;
            }
            foreach (EZSimpleDevice dev in mainViewModel.Connect.Devices)
            {
                if (dev.Status == InitializationStatus.Device && dev.Type == DeviceType.Apb)
                {
                    mainViewModel.Connect.Select(dev).SetUpperTolerance(App.SessionSettings.EzEnergyUtBase);
                    EnableSplashScreen(true);
                    mainViewModel.Connect.Select(dev).SendUpperTolerance(null);
                    await Task.Delay(500);
                    EnableSplashScreen(false);
                    Console.WriteLine(dev.Name);
                }
            }
            SetFocusedElement();
            upperToleranceEnergyLine.Value = App.SessionSettings.EzEnergyUtBase;
        }

        /// <summary>
        /// Caps the stored upper warning at 99.99, sends it to each initialized Apb device through
        /// SendUpperTolerance(null), then moves the upper-warning chart line.
        /// </summary>
        private async void ezenergyUpperWarningEditor_LostFocus(object sender, RoutedEventArgs e)
        {
            double upperWarning = App.SessionSettings.EzEnergyUwBase;
            if (upperWarning > 99.99)
            {
                upperWarning = 99.99;
                ezenergyUpperWarningToleranceEditor.Value = (decimal)99.99;
                App.SessionSettings.EzEnergyUwBase = upperWarning;
            }
            foreach (EZSimpleDevice dev in mainViewModel.Connect.Devices)
            {
                if (dev.Status == InitializationStatus.Device && dev.Type == DeviceType.Apb)
                {
                    mainViewModel.Connect.Select(dev).SetUpperWarning(App.SessionSettings.EzEnergyUwBase);
                    EnableSplashScreen(true);
                    mainViewModel.Connect.Select(dev).SendUpperTolerance(null);
                    await Task.Delay(500);
                    EnableSplashScreen(false);
                    Console.WriteLine(dev.Name);
                }
            }
            SetFocusedElement();
            upperWarningEnergyLine.Value = App.SessionSettings.EzEnergyUwBase;
        }

        /// <summary>
        /// Caps the stored lower warning at 99.99, sends it with SendTolerances to each initialized
        /// Apb device, then moves the lower-warning chart line.
        /// </summary>
        private async void ezenergyLowerWarningEditor_LostFocus(object sender, RoutedEventArgs e)
        {
            double lowerWarning = App.SessionSettings.EzEnergyLwBase;
            if (lowerWarning > 99.99)
            {
                lowerWarning = 99.99;
                ezenergyLowerWarningToleranceEditor.Value = (decimal)99.99;
                App.SessionSettings.EzEnergyLwBase = lowerWarning;
            }
            foreach (EZSimpleDevice dev in mainViewModel.Connect.Devices)
            {
                if (dev.Status == InitializationStatus.Device && dev.Type == DeviceType.Apb)
                {
                    mainViewModel.Connect.Select(dev).SetLowerWarning(App.SessionSettings.EzEnergyLwBase);
                    EnableSplashScreen(true);
                    mainViewModel.Connect.Select(dev).SendTolerances();
                    await Task.Delay(500);
                    EnableSplashScreen(false);
                    Console.WriteLine(dev.Name);
                }
            }
            SetFocusedElement();
            lowerWarningEnergyLine.Value = App.SessionSettings.EzEnergyLwBase;
        }
        /// <summary>
        /// Caps the stored lower tolerance at 99.99 and sends it with SendTolerances to each
        /// initialized Apb device. Focus is then restored and the lower-tolerance chart line is
        /// moved.
        /// </summary>
        private async void ezenergyLowerToleranceEditor_LostFocus(object sender, RoutedEventArgs e)
        {
            double lowerTolerance = App.SessionSettings.EzEnergyLtBase;
            if (lowerTolerance > 99.99)
            {
                lowerTolerance = 99.99;
                ezenergyLowerToleranceEditor.Value = (decimal)99.99;
                App.SessionSettings.EzEnergyLtBase = lowerTolerance;
            }
            foreach (EZSimpleDevice dev in mainViewModel.Connect.Devices)
            {
                if (dev.Status == InitializationStatus.Device && dev.Type == DeviceType.Apb)
                {
                    mainViewModel.Connect.Select(dev).SetLowerTolerance(App.SessionSettings.EzEnergyLtBase);
                    EnableSplashScreen(true);
                    mainViewModel.Connect.Select(dev).SendTolerances();
                    await Task.Delay(500);
                    EnableSplashScreen(false);
                    Console.WriteLine(dev.Name);
                }
            }

            e.Handled = true;

            SetFocusedElement();
            lowerTolerenceEnergyLine.Value = App.SessionSettings.EzEnergyLtBase;
        }
        /// <summary>
        /// Caps the stored gap tolerance at 99.99 and sends it with the dedicated SendGapTolerance
        /// call; no chart line or grid is updated.
        /// </summary>
        private async void ezenergyGapToleranceEditor_LostFocus(object sender, RoutedEventArgs e)
        {
            double gapTolerance = App.SessionSettings.EzEnergyGtBase;
            if (gapTolerance > 99.99)
            {
                gapTolerance = 99.99;
                ezenergyGapToleranceEditor.Value = (decimal)99.99;
                App.SessionSettings.EzEnergyGtBase = gapTolerance;
            }
            foreach (EZSimpleDevice dev in mainViewModel.Connect.Devices)
            {
                if (dev.Status == InitializationStatus.Device && dev.Type == DeviceType.Apb)
                {
                    mainViewModel.Connect.Select(dev).SetGapTolerance(App.SessionSettings.EzEnergyGtBase);
                    EnableSplashScreen(true);
                    mainViewModel.Connect.Select(dev).SendGapTolerance();
                    await Task.Delay(500);
                    EnableSplashScreen(false);
                    Console.WriteLine(dev.Name);
                }
            }
            SetFocusedElement();
        }
        /// <summary>
        /// The speed limits read the editor's own value instead of the stored setting, and they go
        /// to Gap devices rather than Apb. This handler does not call SetFocusedElement.
        /// </summary>
        private async void ezspeedUpperToleranceEditor_LostFocus(object sender, RoutedEventArgs e)
        {
            double upperTolerance = (double) ezspeedUpperToleranceEditor.Value;
            double upperProperTolerance = App.SessionSettings.ActualEzSpeedUpperTolerance;
            double upperProperWarning = App.SessionSettings.ActualEzSpeedUpperWarning;
            double lowerProperWarning = App.SessionSettings.ActualEzSpeedLowerWarning;
            double lowerProperTolerance = App.SessionSettings.ActualEzSpeedLowerTolerance;
            // The entered value and all four current speed limits are passed by ref, and the
            // handler may change any of them. Whatever it leaves in the five locals is written
            // back: the first to the editor, the rest to the four settings.
            HandleUpperToleranceInput(ref upperTolerance, ref upperProperTolerance, ref upperProperWarning, 
                ref lowerProperWarning, ref lowerProperTolerance);
            ezspeedUpperToleranceEditor.Value = (Decimal) upperTolerance;
            App.SessionSettings.ActualEzSpeedUpperTolerance = upperProperTolerance;
            App.SessionSettings.ActualEzSpeedUpperWarning = upperProperWarning;
            App.SessionSettings.ActualEzSpeedLowerWarning = lowerProperWarning;
            App.SessionSettings.ActualEzSpeedLowerTolerance = lowerProperTolerance;
            foreach (EZSimpleDevice dev in mainViewModel.Connect.Devices)
            {
                if (dev.Status == InitializationStatus.Device && dev.Type == DeviceType.Gap)
                {
                    mainViewModel.Connect.Select(dev).SetUpperTolerance(App.SessionSettings.ActualEzSpeedUpperTolerance);
                    EnableSplashScreen(true);
                    mainViewModel.Connect.Select(dev).SendUpperTolerance(null);
                    await Task.Delay(500);
                    EnableSplashScreen(false);
                    Console.WriteLine(dev.Name);
                }
            }
            // The chart line reads the setting after reconciliation, so it reflects any adjustment
            // made by HandleUpperToleranceInput.
            upperToleranceSpeedLine.Value = (decimal) App.SessionSettings.ActualEzSpeedUpperTolerance;
        }

        /// <summary>
        /// Same read, reconcile and write-back pattern as the upper tolerance, using
        /// HandleUpperWarningInput. Only the upper warning is sent, with SetUpperWarning and
        /// SendTolerances, to each initialized Gap device.
        /// </summary>
        private async void ezspeedUpperWarningEditor_LostFocus(object sender, RoutedEventArgs e)
        {
            double newVal = (double) ezspeedUpperWarningToleranceEditor.Value;
            double upperProperTolerance = App.SessionSettings.ActualEzSpeedUpperTolerance;
            double upperProperWarning = App.SessionSettings.ActualEzSpeedUpperWarning;
            double lowerProperWarning = App.SessionSettings.ActualEzSpeedLowerWarning;
            double lowerProperTolerance = App.SessionSettings.ActualEzSpeedLowerTolerance;
            HandleUpperWarningInput(ref newVal, ref upperProperTolerance, ref upperProperWarning, 
                ref lowerProperWarning, ref lowerProperTolerance);
            ezspeedUpperWarningToleranceEditor.Value = (Decimal) newVal;
            App.SessionSettings.ActualEzSpeedUpperTolerance = upperProperTolerance;
            App.SessionSettings.ActualEzSpeedUpperWarning = upperProperWarning;
            App.SessionSettings.ActualEzSpeedLowerWarning = lowerProperWarning;
            App.SessionSettings.ActualEzSpeedLowerTolerance = lowerProperTolerance;
            foreach (EZSimpleDevice dev in mainViewModel.Connect.Devices)
            {
                if (dev.Status == InitializationStatus.Device && dev.Type == DeviceType.Gap)
                {
                    mainViewModel.Connect.Select(dev).SetUpperWarning(App.SessionSettings.ActualEzSpeedUpperWarning);
                    EnableSplashScreen(true);
                    mainViewModel.Connect.Select(dev).SendTolerances();
                    await Task.Delay(500);
                    EnableSplashScreen(false);
                    Console.WriteLine(dev.Name);
                }
            }
            upperWarningSpeedLine.Value = (decimal) App.SessionSettings.ActualEzSpeedUpperWarning;
        }

        /// <summary>
        /// The lower-warning editor's value goes through HandleLowerWarningInput, which may adjust
        /// it and the other four limits before they are written back.
        /// </summary>
        private async void ezspeedLowerWarningEditor_LostFocus(object sender, RoutedEventArgs e)
        {
            double newVal = (double) ezspeedLowerWarningToleranceEditor.Value;
            double upperProperTolerance = App.SessionSettings.ActualEzSpeedUpperTolerance;
            double upperProperWarning = App.SessionSettings.ActualEzSpeedUpperWarning;
            double lowerProperWarning = App.SessionSettings.ActualEzSpeedLowerWarning;
            double lowerProperTolerance = App.SessionSettings.ActualEzSpeedLowerTolerance;
            HandleLowerWarningInput(ref newVal, ref upperProperTolerance, ref upperProperWarning, 
                ref lowerProperWarning, ref lowerProperTolerance);
            // The editor is updated before the settings, so it already shows the reconciled value
            // while the devices are being updated.
            ezspeedLowerWarningToleranceEditor.Value = (Decimal) newVal;
            App.SessionSettings.ActualEzSpeedUpperTolerance = upperProperTolerance;
            App.SessionSettings.ActualEzSpeedUpperWarning = upperProperWarning;
            App.SessionSettings.ActualEzSpeedLowerWarning = lowerProperWarning;
            App.SessionSettings.ActualEzSpeedLowerTolerance = lowerProperTolerance;
            foreach (EZSimpleDevice dev in mainViewModel.Connect.Devices)
            {
                if (dev.Status == InitializationStatus.Device && dev.Type == DeviceType.Gap)
                {
                    mainViewModel.Connect.Select(dev).SetLowerWarning(App.SessionSettings.ActualEzSpeedLowerWarning);
                    EnableSplashScreen(true);
                    mainViewModel.Connect.Select(dev).SendTolerances();
                    await Task.Delay(500);
                    EnableSplashScreen(false);
                    Console.WriteLine(dev.Name);
                }
            }
            lowerWarningSpeedLine.Value = (decimal) App.SessionSettings.ActualEzSpeedLowerWarning;
        }

        /// <summary>
        /// Reconciles the lower tolerance through HandleLowerToleranceInput and writes all limits
        /// back. Unlike the other speed handlers, it moves the chart line before the device loop,
        /// so the chart shows the new value while devices are still receiving it.
        /// </summary>
        private async void ezspeedLowerToleranceEditor_LostFocus(object sender, RoutedEventArgs e)
        {
            double newVal = (double) ezspeedLowerToleranceEditor.Value;
            double upperProperTolerance = App.SessionSettings.ActualEzSpeedUpperTolerance;
            double upperProperWarning = App.SessionSettings.ActualEzSpeedUpperWarning;
            double lowerProperWarning = App.SessionSettings.ActualEzSpeedLowerWarning;
            double lowerProperTolerance = App.SessionSettings.ActualEzSpeedLowerTolerance;
            HandleLowerToleranceInput(ref newVal, ref upperProperTolerance, ref upperProperWarning, 
                ref lowerProperWarning, ref lowerProperTolerance);
            ezspeedLowerToleranceEditor.Value = (Decimal) newVal;
            App.SessionSettings.ActualEzSpeedUpperTolerance = upperProperTolerance;
            App.SessionSettings.ActualEzSpeedUpperWarning = upperProperWarning;
            App.SessionSettings.ActualEzSpeedLowerWarning = lowerProperWarning;
            App.SessionSettings.ActualEzSpeedLowerTolerance = lowerProperTolerance;
            lowerToleranceSpeedLine.Value = (decimal) App.SessionSettings.ActualEzSpeedLowerTolerance;
            foreach (EZSimpleDevice dev in mainViewModel.Connect.Devices)
            {
                if (dev.Status == InitializationStatus.Device && dev.Type == DeviceType.Gap)
                {
                    mainViewModel.Connect.Select(dev).SetLowerTolerance(App.SessionSettings.ActualEzSpeedLowerTolerance);
                    EnableSplashScreen(true);
                    mainViewModel.Connect.Select(dev).SendTolerances();
                    await Task.Delay(500);
                    EnableSplashScreen(false);
                    Console.WriteLine(dev.Name);
                }
            }
        }

        /// <summary>
        /// The speed gap tolerance skips any capping or reconciliation: the editor value goes
        /// straight into the settings and, through SendGapTolerance, to each initialized Gap
        /// device.
        /// </summary>
        private async void ezspeedGapToleranceEditor_LostFocus(object sender, RoutedEventArgs e)
        {
            App.SessionSettings.ActualEzSpeedGapTolerance = (double) ezspeedGapToleranceEditor.Value;
            foreach (EZSimpleDevice dev in mainViewModel.Connect.Devices)
            {
                if (dev.Status == InitializationStatus.Device && dev.Type == DeviceType.Gap)
                {
                    mainViewModel.Connect.Select(dev).SetGapTolerance(App.SessionSettings.ActualEzSpeedGapTolerance);
                    EnableSplashScreen(true);
                    mainViewModel.Connect.Select(dev).SendGapTolerance();
                    await Task.Delay(500);
                    EnableSplashScreen(false);
                    Console.WriteLine(dev.Name);
                }
            }
        }

        /// <summary>
        /// Expands or collapses a settings section when its header TextBlock is clicked. The header
        /// must sit inside a Border; that Border's parent Grid is walked. Each non-Border child
        /// flips between Collapsed and visible, and each Border child's TextBlock swaps its cursor
        /// between UpArrow and Hand. Clicks on a TextBlock not inside a Border do nothing.
        /// </summary>
        private void RowDefinition_MouseUp(object sender, MouseButtonEventArgs e)
        {
            TextBlock textBlock = (TextBlock) sender;
            if (textBlock.Parent.GetType() == typeof(Border))
            {
                foreach (var child in ((System.Windows.Controls.Grid) ((Border) textBlock.Parent).Parent).Children)
                {
                    // Failures are caught per child and written to the console, so one bad child
                    // (for example, a Border whose Child is not a TextBlock) does not stop the
                    // rest from toggling.
                    try
                    {
                        if (child.GetType() != typeof(Border))
                        {
                            UIElement ch = (UIElement) child;
                            // Visible or Hidden children become Collapsed. Only Collapsed children
                            // whose Opacity is not exactly 0.98 become Visible, so a child with
                            // Opacity 0.98 stays collapsed once this toggle hides it.
                            if (ch.Visibility == Visibility.Collapsed && ch.Opacity != 0.98)
                            {
                                ch.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                ch.Visibility = Visibility.Collapsed;
                            }
                        }
                        else
                        {
                            // Border children, including the clicked header's own Border, only
                            // swap their cursor, marking the section's current open or closed
                            // state.
                            TextBlock b = (TextBlock) ((Border) child).Child;
                            b.Cursor = b.Cursor == System.Windows.Input.Cursors.UpArrow
                                ? System.Windows.Input.Cursors.Hand
                                : System.Windows.Input.Cursors.UpArrow;
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the scanner toggle to enabled and unchecked, then queues a disconnect notice
        /// with an OK button instead of showing it at once. CheckAlerts displays it on a later
        /// timer tick.
        /// </summary>
        public void ReenableBarcode() {
            barcodeReaderButton.IsEnabled = true;
            barcodeReaderButton.IsChecked = false;

            AlertQueue.Enqueue(new AlertInfo { Title = "Motorola Scanner", Caption = "The Scanner Disconnected", ButtonOptions = MessageBoxButton.OK });
        }

        /// <summary>
        /// Timer Elapsed handler that shows at most one queued alert per tick, and none until
        /// windowLoaded is set. The queue is checked on the timer thread, but the alert is dequeued
        /// and shown inside Dispatcher.Invoke. The modal box blocks that call until the user
        /// answers, then the result goes to the alert's CallBack.
        /// </summary>
        public void CheckAlerts(object sender, ElapsedEventArgs e) {
            if (windowLoaded && AlertQueue.Any()) {
                Application.Current.Dispatcher.Invoke(() => {
                    var alert = AlertQueue.Dequeue();
                    MessageBoxResult result = MessageBox.Show(alert.Caption, alert.Title, alert.ButtonOptions);
                    // CallBack is optional; alerts without one, such as the scanner notice, are
                    // simply dismissed.
                    alert.CallBack?.Invoke(result);
                });
            }
        }
    }
}
