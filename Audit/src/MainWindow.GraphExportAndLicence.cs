/*
 * Handles the main window's ribbon actions, dock layout and licence changes. Export buttons read
 * the selected graph tab index, take the first filtered measurement marked to show its curve, and
 * pass its id and a chosen file path to the view model. Image buttons briefly restyle a chart so
 * it can be rendered for print preview or the clipboard. On load, the enabled licence features are
 * copied into listLicTypes and SetUiPrivileges enables controls to match. Key changes can reset
 * that list to NONE and move connected devices into connectedInPast, which are reconnected later
 * once the core feature returns.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Charts;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Layout.Core;
using DevExpress.Xpf.Ribbon;
using CalvoMex.DRM;
using CalvoMex.EZAnything;
using CalvoMex.EZAnything.Data;
using CalvoMex.EZAnything.Data.Models;
using DevExpress.XtraReports.UI;
using DevExpress.Xpf.Printing;
using DevExpress.XtraPrinting;
using System.Drawing.Imaging;
using System.Security.Cryptography;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using MoreLinq;
using ChartControl = DevExpress.Xpf.Charts.ChartControl;

namespace Audit
{
    public partial class MainWindow
    {
        /// <summary>
        /// Exports the shown curve's data to CSV. The same logic as the Excel handler is used, but
        /// true is passed as the first argument of the export call, where the Excel handler passes
        /// false. Only tab indexes 3 and 1 export anything; other tabs do nothing and show no
        /// alert.
        /// </summary>
        private async void exportCurrentGraphCsvButton_ItemClick(object sender, ItemClickEventArgs e)
        {
            ChartControl graphChartSelected = new ChartControl();
            var SelectedGraph = graphTabControl.SelectedIndex;

            // Index 3 exports energy data. Any filtered measurement with ShowCurve set qualifies
            // here, and the energy count is checked after the pick, so only the first such
            // measurement is ever considered.
            if (SelectedGraph == 3) //energy graph
            {
                var currentMeasurement = mainViewModel.CompleteMeasurementsViewModel.FilteredMeasurements.FirstOrDefault(m => m.ShowCurve);

                if ((currentMeasurement != null) && (currentMeasurement.GetNumberOfEnergyMeasurements() > 0))
                {
                    var saveFileDialog = new Microsoft.Win32.SaveFileDialog { Title = "Export As...", Filter = "CSV File (*.csv)|*.csv" };
                    var result = saveFileDialog.ShowDialog();

                    // ShowDialog returns a nullable bool, and only an explicit true (the user
                    // pressed Save) leads to an export. Cancel or closing the dialog writes
                    // nothing.
                    if (result.HasValue && result.Value)
                    {
                        // Only the measurement id is passed on, so the view model looks up and
                        // writes the data itself; the handler just awaits completion.
                        await mainViewModel.ExportEnergyData(true, saveFileDialog.FileName, currentMeasurement.Id);
                    }
                }
                else
                {
                    AlertQueue.Enqueue(new AlertInfo
                    {
                        Title = "No data to export. Requires a measurement selected with energy data. \r\n(In Measurements Page)",
                        Caption = "Attention",
                        ButtonOptions = MessageBoxButton.OK
                    });
                }
            }
            else if (SelectedGraph == 1) //pressure graph
            {
                // Unlike the energy branch, the pressure branch also requires HasCurveData, so a
                // measurement that is shown but has no curve data is skipped in favour of a later
                // one.
                var cm = mainViewModel.CompleteMeasurementsViewModel.FilteredMeasurements.FirstOrDefault(m => m.HasCurveData && m.ShowCurve);

                if ((cm != null) && (cm.GetNumberOfPressureMeasurements() > 0))
                {
                    var saveFileDialog = new Microsoft.Win32.SaveFileDialog { Title = "Export As...", Filter = "CSV File (*.csv)|*.csv" };
                    var result = saveFileDialog.ShowDialog();

                    if (result.HasValue && result.Value)
                    {
                        await mainViewModel.ExportPressureData(true, saveFileDialog.FileName, cm.Id);
                    }
                }
                else
                {
                    AlertQueue.Enqueue(new AlertInfo
                    {
                        Title = "No data to export. Requires a measurement selected with pressure data.",
                        Caption = "Attention",
                        ButtonOptions = MessageBoxButton.OK
                    });
                }
            }
        }

        /// <summary>
        /// Mirrors the CSV handler, but filters the dialog to .xlsx and passes false as the format
        /// flag to the same export methods.
        /// </summary>
        private async void exportCurrentGraphExcelButton_ItemClick(object sender, ItemClickEventArgs e)
        {


            ChartControl graphChartSelected = new ChartControl();

            var SelectedGraph = graphTabControl.SelectedIndex;

            if (SelectedGraph == 3) //energy graph
            {
                var currentMeasurement = mainViewModel.CompleteMeasurementsViewModel.FilteredMeasurements.FirstOrDefault(m => m.ShowCurve);

                if ((currentMeasurement != null) && (currentMeasurement.GetNumberOfEnergyMeasurements() > 0))
                {
                    var saveFileDialog = new Microsoft.Win32.SaveFileDialog { Title = "Export As...", Filter = "Excel File (*.xlsx)|*.xlsx" };
                    var result = saveFileDialog.ShowDialog();

                    if (result.HasValue && result.Value)
                    {
                        // False as the first argument selects the Excel form of the energy export,
                        // matching the .xlsx filter above.
                        await mainViewModel.ExportEnergyData(false, saveFileDialog.FileName, currentMeasurement.Id);
                    }
                }
                else
                {
                    AlertQueue.Enqueue(new AlertInfo
                    {
                        Title = "No data to export. Requires a measurement selected with energy data. \r\n(In Measurements Pane)",
                        Caption = "Attention",
                        ButtonOptions = MessageBoxButton.OK
                    });
                }
            }
            else if (SelectedGraph == 1) //pressure graph
            {
                var cm = mainViewModel.CompleteMeasurementsViewModel.FilteredMeasurements.FirstOrDefault(m => m.HasCurveData && m.ShowCurve);

                if ((cm != null) && (cm.GetNumberOfPressureMeasurements() > 0))
                {
                    var saveFileDialog = new Microsoft.Win32.SaveFileDialog { Title = "Export As...", Filter = "Excel File (*.xlsx)|*.xlsx" };
                    var result = saveFileDialog.ShowDialog();

                    if (result.HasValue && result.Value)
                    {
                        // The same pressure export as the CSV path, with false as the first
                        // argument and the .xlsx file name.
                        await mainViewModel.ExportPressureData(false, saveFileDialog.FileName, cm.Id);
                    }
                }
                else
                {
                    AlertQueue.Enqueue(new AlertInfo
                    {
                        Title = "No data to export. Requires a measurement selected with pressure data.",
                        Caption = "Attention",
                        ButtonOptions = MessageBoxButton.OK
                    });
                }
            }
        }

        #region PNG BUTTON CLICKS
        /// <summary>
        /// Sends the chart on the selected tab to ExportChartPNG. Despite the name, that method
        /// opens a print preview of a report built from the rendered image rather than saving a PNG
        /// file. Indexes outside 0 to 3 match no case, so nothing is rendered.
        /// </summary>
        private void exportCurrentGraphPngButton_ItemClick(object sender, ItemClickEventArgs e)
        {
            var graphChartSelected = new ChartControl();
            var SelectedGraph = graphTabControl.SelectedIndex;
            // selected graph index
            // 0: Speed
            // 1: Pressure
            // 2: Energy
            // 3: EnergyForce

            switch (SelectedGraph)
            {

                case 0:
                    ExportChartPNG(ezSpeedChart);

                    break;

                case 2:
                    ExportChartPNG(ezenergyEnergyChart);

                    break;

                case 3:
                    ExportChartPNG(ezenergyEnergyForceChart);

                    break;

                case 1:
                    ExportChartPNG(ezPressureChart);

                    break;
            }
            if (graphChartSelected == null)
            {
                AlertQueue.Enqueue(new AlertInfo
                {
                    Title = "You don't have a curve selected to export.",
                    Caption = "Attention",
                    ButtonOptions = MessageBoxButton.OK
                });
            }
        }

        /// <summary>
        /// Temporarily switches the chart to a light built-in theme and turns off axis navigation
        /// for the render, then restores the application theme and navigation. The stream lives
        /// only inside the using block, so the report must be built and previewed before it closes.
        /// </summary>
        private async void ExportChartPNG(ChartControl chart)
        {
            using (Stream stream = new MemoryStream())
            {
                // The theme is set before rendering so the exported image uses the light look
                // instead of the on-screen one.
                ThemeManager.SetThemeName(chart, "Office 2013");

                // Only XY diagrams have axis navigation. Charts with other diagram types are
                // rendered without this toggle.
                if (chart.Diagram is XYDiagram2D)
                {
                    (chart.Diagram as XYDiagram2D).EnableAxisXNavigation = false;
                    (chart.Diagram as XYDiagram2D).EnableAxisYNavigation = false;
                }

                // The render is queued on the UI dispatcher and awaited. The theme change is
                // therefore applied before ExportToImage runs, and the restore below happens only
                // after the image has been written to the stream.
                await Application.Current.Dispatcher.BeginInvoke(
                new Action(() => chart.ExportToImage(stream, new ImageExportOptions(ImageFormat.MemoryBmp))));

                ThemeManager.SetThemeName(chart, "DRADAVO");

                if (chart.Diagram is XYDiagram2D)
                {
                    (chart.Diagram as XYDiagram2D).EnableAxisXNavigation = true;
                    (chart.Diagram as XYDiagram2D).EnableAxisYNavigation = true;
                }

                // An empty stream means nothing was rendered, and in that case no report or
                // preview is opened.
                if (stream.Length > 0)
                {
                    stream.Position = 0;
                    var printTool = new ReportPrintTool(new GraphReport(stream));
                    // CreateDocument(false) builds the pages synchronously. The preview dialog is
                    // modal, so the stream stays open until the dialog closes.
                    printTool.Report.CreateDocument(false);
                    printTool.ShowPreviewDialog();
                }
            }
        }
        #endregion


        /// <summary>
        /// Copies the chart on the selected tab to the clipboard as a bitmap. It uses the same
        /// index-to-chart mapping and the same theme and navigation swap as the print preview path.
        /// </summary>
        private async void exportCurrentGraphCopyButton_ItemClick(object sender, ItemClickEventArgs e)
        {
            var SelectedChartTab = new ChartControl();
            var SelectedGraph = graphTabControl.SelectedIndex;

            switch (SelectedGraph)
            {

                case 0:
                    SelectedChartTab = ezSpeedChart;

                    break;

                case 2:
                    SelectedChartTab = ezenergyEnergyChart;

                    break;

                case 3:
                    SelectedChartTab =
                        ezenergyEnergyForceChart;

                    break;

                case 1:
                    SelectedChartTab = ezPressureChart;

                    break;
            }

            if (SelectedChartTab != null)
            {
                ThemeManager.SetThemeName(SelectedChartTab, "Office 2013");
                (SelectedChartTab.Diagram as XYDiagram2D).EnableAxisXNavigation = false;
                (SelectedChartTab.Diagram as XYDiagram2D).EnableAxisYNavigation = false;

                // Waits one second so the chart can redraw in the light theme before it is
                // captured. Without the wait, the bitmap could show the previous styling.
                await Task.Delay(1000);

                var graphWidth = SelectedChartTab.ActualWidth;
                var graphHeight = SelectedChartTab.ActualHeight;

                // The bitmap size is the chart's on-screen size rounded to whole pixels at 96 DPI.
                // For example, an 812.6 by 400.4 chart gives an 813 by 400 pixel image.
                var rtb = new RenderTargetBitmap(
                    (int)Math.Round(graphWidth), (int)Math.Round(graphHeight), 96d,
                    96d, PixelFormats.Default);
                var dv = new DrawingVisual();
                using (var dc = dv.RenderOpen())
                {
                    // The chart is painted through a VisualBrush into a separate DrawingVisual, so
                    // the capture starts at the origin regardless of where the chart sits inside
                    // its parent.
                    var vb = new VisualBrush(SelectedChartTab);
                    dc.DrawRectangle(vb, null, new Rect(new Point(), new Size(graphWidth,
                        graphHeight)));
                }
                rtb.Render(dv);

                Clipboard.SetImage(rtb);

                // Restores the application theme and re-enables axis navigation once the image is
                // on the clipboard.
                ThemeManager.SetThemeName(SelectedChartTab, "DRADAVO");
                (SelectedChartTab.Diagram as XYDiagram2D).EnableAxisXNavigation = true;
                (SelectedChartTab.Diagram as XYDiagram2D).EnableAxisYNavigation = true;
            }
            else
            {
                DXMessageBox.Show("Please select a Graph to export", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

        }
        /// <summary>
        /// The delete command's availability simply follows the canDelete field; whatever sets that
        /// field controls the command.
        /// </summary>
        private void CanExecuteDeleteCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = canDelete;
        }

        /// <summary>
        /// The button is disabled while the request is dispatched. Both helpers are async void, so
        /// the button is re-enabled as soon as they reach their first await, before the scanner
        /// result is known. ConnectBarcodeScanner then sets the final checked and enabled state.
        /// </summary>
        private void connectBarcodeReaderButton_ItemClick(object sender, ItemClickEventArgs e)
        {
            barcodeReaderButton.IsEnabled = false;

            if (barcodeReaderButton.IsChecked == false)
            {
                DisconnectBarcodeScanner();
            }
            else
            {
                ConnectBarcodeScanner();
            }
            barcodeReaderButton.IsEnabled = true;
        }

        private async void DisconnectBarcodeScanner()
        {
            await mainViewModel.DisconnectBarcodeScanner();
        }

        private async void ConnectBarcodeScanner()
        {
            var connected = await mainViewModel.ConnectBarcodeReader();

            // After a successful connection the button is left checked and disabled, so it cannot
            // be used to disconnect again.
            if (connected == BarcodeScannerResult.Success)
            {
                barcodeReaderButton.IsChecked = true;
                barcodeReaderButton.IsEnabled = false;
            }
            else if (connected == BarcodeScannerResult.NoScannersFound)
            {
                // On a failed connection the button is unchecked and enabled again, so the user
                // can retry.
                barcodeReaderButton.IsEnabled = true;
                barcodeReaderButton.IsChecked = false;
                // While firstTry is set, a failure only clears the flag and no alert is queued.
                // Every later failure queues an alert.
                if (firstTry)
                {
                    firstTry = false;
                }
                else
                {
                    AlertQueue.Enqueue(new AlertInfo
                    {
                        Title = "Motorola Scanner",
                        Caption = "No Scanners Found.",
                        ButtonOptions = MessageBoxButton.OK
                    });
                }

            }
            else if (connected == BarcodeScannerResult.Exception)
            {
                barcodeReaderButton.IsEnabled = true;
                barcodeReaderButton.IsChecked = false;
                if (firstTry)
                {
                    firstTry = false;
                }
                else
                {
                    AlertQueue.Enqueue(new AlertInfo
                    {
                        Title = "Motorola Scanner",
                        Caption = "An Error Occured",
                        ButtonOptions = MessageBoxButton.OK
                    });
                }
            }
        }

        private void mainWindow_KeyUp(object sender, KeyEventArgs e)
        {

        }

        /// <summary>
        /// Shows every grid column again, clears grouping, then closes and re-docks all five
        /// panels. The docking order matters, because each Dock call places its panel relative to a
        /// panel that must already be docked. The graph is placed above the devices panel first,
        /// and the other panels are placed relative to the graph.
        /// </summary>
        private void ResetLayout()
        {
            // reload default layout
            measurementGrid.ClearGrouping();
            measurementGrid.Columns.ForEach(c => c.Visible = true);
            locationsGrid.ClearGrouping();
            locationsGrid.Columns.ForEach(c => c.Visible = true);
            dockManager.DockController.Close(ezDevicesDock);
            dockManager.DockController.Close(vehiclesDock);
            dockManager.DockController.Close(ActiveVehicleDock);
            dockManager.DockController.Close(measurementsDock);
            dockManager.DockController.Close(graphDock);
            dockManager.DockController.Dock(ezDevicesDock);
            dockManager.DockController.Dock(graphDock, ezDevicesDock, DockType.Top);
            // With the doors feature, the vehicles panel sits above the graph, the active vehicle
            // panel to its right, and measurements below it. Without it, measurements take the
            // vehicles panel's place above the graph.
            if (listLicTypes.Contains(AuditFeature.EZ_AUDIT_DOORS) == true)
            {
                dockManager.DockController.Dock(vehiclesDock, graphDock, DockType.Top);
                dockManager.DockController.Dock(ActiveVehicleDock, vehiclesDock, DockType.Right);
                dockManager.DockController.Dock(measurementsDock, vehiclesDock, DockType.Bottom);
            }
            else
            {
                dockManager.DockController.Dock(measurementsDock, graphDock, DockType.Top);
                dockManager.DockController.Dock(ActiveVehicleDock, measurementsDock, DockType.Right);
            }

            // Syncs the panel toggle buttons with the panels that are now docked.
            SetToggleButtonsCheckState();
        }

        private void setDefaultLayoutButton_ItemClick(object sender, ItemClickEventArgs e)
       {
            ResetLayout();
        }

        /// <summary>
        /// SoftwareType is set to NONE before the key is first checked. After the check, the
        /// handler is subscribed and continuous checking starts, so later key changes reach
        /// OnKeyChanged.
        /// </summary>
        private void mainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            windowLoaded = true;
            

            App.SessionSettings.SoftwareType = AuditFeature.NONE;
            App.MyProductChecker.CheckKeyAtStart();
            App.MyProductChecker.OnKeyChanged += OnKeyChanged;
            App.MyProductChecker.StartContinuousCheck();

           
            listLicTypes.Clear();
            // Each enabled feature is cast from its integer value to AuditFeature. Duplicates are
            // skipped, so listLicTypes holds each feature at most once.
            foreach (var feature in App.MyProductChecker.EnabledFeatures)
            {
                var licToAdd = (AuditFeature)feature;
                if (!listLicTypes.Contains(licToAdd)) listLicTypes.Add(licToAdd);
            }

            UpdateWindowTitle();

            SetUiPrivileges();

            // A System.Timers.Timer raises CheckAlerts every second on a thread-pool thread, not
            // on the UI thread.
            alertTimer = new System.Timers.Timer(1000);
            alertTimer.Elapsed += CheckAlerts;
            alertTimer.Start();
        }

        /// <summary>
        /// Acts only when the product licence no longer checks as VALID. The UI work runs through
        /// Dispatcher.Invoke so that controls and device lists are touched on the UI thread.
        /// </summary>
        private void OnKeyChanged(object sender, LicenseChangedEventArgs e)
        {
            var oldSoftwareType = App.SessionSettings.SoftwareType;
            var keyStatus = App.MyProductChecker.CheckProductLicense();

            if (keyStatus != EzKey.EzKeyStatus.VALID)
            {
                // The list is reset to NONE only when the new feature set contains none of the
                // doors, core or optional graph features. Otherwise listLicTypes is left
                // unchanged.
                if (!e.NewFeatures.Contains((int)AuditFeature.EZ_AUDIT_DOORS) && !e.NewFeatures.Contains((int)AuditFeature.EZ_AUDIT_CORE) && !e.NewFeatures.Contains((int)AuditFeature.EZ_AUDIT_OPTIONAL_GRAPHS)) // License error - need to disable everything, go back to keyless mode.
                {
                    listLicTypes.Clear();
                    listLicTypes.Add(AuditFeature.NONE);
                }


                Dispatcher.Invoke(new Action(() =>
               {
                   UpdateWindowTitle();

                   if (!listLicTypes.Contains(AuditFeature.EZ_AUDIT_CORE))
                   {
                       // Without the core feature, devices are disconnected until one remains, and
                       // each one is remembered in connectedInPast for a later reconnect. For
                       // example, with three devices connected, the first two are disconnected and
                       // recorded, and the third stays connected.
                       while (mainViewModel.Connect.DevicesConnected.Count() > 1)
                       {
                           var dev = mainViewModel.Connect.DevicesConnected.First();
                           mainViewModel.Connect.Select(dev).DisconnectFromDevice(false);
                           connectedInPast.Add(dev);
                       }

                       // The alert and the privilege refresh run only when moving from a licensed
                       // type into NONE. Returning here skips the reconnect branch.
                       if (listLicTypes.Contains(AuditFeature.NONE) && oldSoftwareType != AuditFeature.NONE)
                       {
                           AlertQueue.Enqueue(new AlertInfo
                           {
                               Title = "License Error",
                               Caption = "USB license key is no longer detected. Some features will be disabled until the key is plugged in again.",
                               ButtonOptions = MessageBoxButton.OK
                           });

                           SetUiPrivileges();
                           return;
                       }

                   }
                   else
                   {
                       // With the core feature, device controls are disabled while the remembered
                       // devices reconnect on a background task. The controls are re-enabled
                       // through the dispatcher once every device in connectedInPast has been
                       // tried and the list cleared.
                       ToggleDeviceControls(false, "Connecting Devices... Please wait");

                       Task.Run(() =>
                       {
                           connectedInPast.ForEach(dev => mainViewModel.Connect.Select(dev).ConnectToDevice());
                           connectedInPast.Clear();

                           Dispatcher.Invoke(() => ToggleDeviceControls(true, ""));
                       });
                   }
               }));
            }
        }

        /// <summary>
        /// Accepts the listed EZUnits values and throws ArgumentOutOfRangeException for any other
        /// value, such as an undefined enum number.
        /// </summary>
        public void SetDefaultEZSpeedUnit(EZUnits defaultUnits)
        {
            switch (defaultUnits)
            {
                case EZUnits.NotDefined:
                case EZUnits.osi:
                case EZUnits.mpa:
                case EZUnits.mtpermin:
                case EZUnits.kph:
                case EZUnits.mps:
                    {
                        break;
                    }
                default:
                    throw new ArgumentOutOfRangeException("defaultUnits", defaultUnits, null);
            }
        }
        /// <summary>
        /// Shows the splash screen and enables the controls that listLicTypes allows. It also
        /// chooses the active door: the licensed doors path uses the first active location, while
        /// keyless mode uses a default vehicle and shows every measurement. Features that are not
        /// licensed get no enabling call here.
        /// </summary>
        async void SetUiPrivileges()
        {
            lmnop++;
            EnableSplashScreen(true);

            // Delay for loading splash screen
            await Task.Delay(1000);

            // A SoftwareType value of -1 resets the feature list to NONE, which sends this method
            // into the keyless branch.
            if ((int)App.SessionSettings.SoftwareType == -1)
            {
                listLicTypes.Clear();
                listLicTypes.Add(AuditFeature.NONE);
            }

            LoadAuditCore();

            if (listLicTypes.Contains(AuditFeature.EZ_AUDIT_DOORS))
            {
                barcodeReaderButton.IsEnabled = true;
                doorLocationMenu.IsEnabled = true;
                exportVehiclesButton.IsEnabled = true;
                createVehicleButton.IsEnabled = true;
                toggleVehiclesViewButton.IsEnabled = true;

                string currentActiveLocation = "";

                // If a location is already active, the first active one is marked viewed, and
                // measurements are filtered to it before the active door panel is filled in.
                if (mainViewModel.LocationViewModel.Locations.Any(m => m.IsActive))
                {
                    currentActiveLocation = mainViewModel.LocationViewModel.Locations.Where(m => m.IsActive).FirstOrDefault().Name;

                    var currentLoc = mainViewModel.LocationViewModel.Locations.Where(m => m.IsActive).FirstOrDefault();
                    currentLoc.IsViewed = true;

                    await mainViewModel.CompleteMeasurementsViewModel.FilterMeasurementsByLocation(currentLoc);

                    ActiveDoorVehicle.Text = mainViewModel.LocationViewModel.Locations.Where(m => m.IsActive).FirstOrDefault().Vehicle.Name.ToString();
                    ActiveDoorLocation.Text = currentActiveLocation.ToString();
                    ActiveDoorImage.Source = FindRightImage(currentActiveLocation);
                }
                else if (mainViewModel.LocationViewModel.Locations.Any())
                {
                    mainViewModel.LocationViewModel.Locations.FirstOrDefault().IsActive = true;
                    currentActiveLocation = mainViewModel.LocationViewModel.Locations.Where(m => m.IsActive).FirstOrDefault().Name;
                    var currentLoc = mainViewModel.LocationViewModel.Locations.Where(m => m.IsActive).FirstOrDefault();
                    currentLoc.IsViewed = true;
                    await mainViewModel.CompleteMeasurementsViewModel.FilterMeasurementsByLocation(currentLoc);
                    ActiveDoorVehicle.Text = mainViewModel.LocationViewModel.Locations.Where(m => m.IsActive).FirstOrDefault().Vehicle.Name.ToString();
                    ActiveDoorLocation.Text = currentActiveLocation.ToString();
                    ActiveDoorImage.Source = FindRightImage(currentActiveLocation);
                }

                // Each saved layout file is loaded only if it exists, so a first run keeps the
                // default grid and dock layout.
                if (File.Exists(locationGridLayoutPath))
                {
                    new GridControlLayoutSavior().LoadSavedLayout(locationsGrid, locationGridLayoutPath);
                }

                if (File.Exists(dockLayoutPath))
                {
                    dockManager.RestoreLayoutFromXml(dockLayoutPath);
                }

                if (File.Exists(measurementGridLayoutPath))
                {
                    new GridControlLayoutSavior().LoadSavedLayout(measurementGrid, measurementGridLayoutPath);
                }
            }
            else
            {
                // create default vehicle for keyless mode
                if (!mainViewModel.LocationViewModel.Locations.Any(l => (l.Vehicle.Name == "Default Vehicle")))
                {
                    mainViewModel.LocationViewModel.CreateVehicle("Default Door", "", "Default Vehicle", "", true);
                }

                // Deactivates every location, then activates each location named "Default Door".
                // The active door is found by name, not by vehicle.
                foreach (var location in mainViewModel.LocationViewModel.Locations)
                {
                    location.IsActive = false;
                    if (location.Name == "Default Door")
                    {
                        location.IsActive = true;
                    }
                }

                ActiveDoorVehicle.Text = "Default Vehicle";
                ActiveDoorLocation.Text = "Default Door";
                ActiveDoorImage.Source = FindRightImage(ActiveDoorLocation.Text);

                // Keyless mode has no door filter, so all measurements are appended to the
                // filtered list, and every measurement's points go to the graphs with the
                // active-door-only option turned off.
                mainViewModel.CompleteMeasurementsViewModel.FilteredMeasurements.AddRange(mainViewModel.CompleteMeasurementsViewModel.CompleteMeasurements);

                App.SessionSettings.ShowActiveDoorOnlyInGraph = false;
                mainViewModel.CompleteMeasurementsViewModel.AddMeasurementsToGraphs(mainViewModel.CompleteMeasurementsViewModel.CompleteMeasurements.SelectMany(m => m.Measurements).ToList());
                mainViewModel.LocationViewModel.ViewAllLocations();
            }

            // The optional graphs feature enables the CSV and Excel exports and the pressure and
            // energy tabs that the export handlers depend on.
            if (listLicTypes.Contains(AuditFeature.EZ_AUDIT_OPTIONAL_GRAPHS))
            {
                //enable exports
                exportCurrnetGraphCsvButton.IsEnabled = true;
                exportCurrnetGraphExcelButton.IsEnabled = true;
                energyCurveGraphTab.IsEnabled = true;
                pressureCurveGraphTab.IsEnabled = true;
            }

            if (listLicTypes.Contains(AuditFeature.EZ_AUDIT_CORE))
            {
                connectAllDevicesButton.IsEnabled = true;
            }

            SetToggleButtonsCheckState();
            // The splash screen is hidden only after every enabling step above, including the
            // awaited measurement filtering, has finished.
            EnableSplashScreen(false);
        }
    }
}
