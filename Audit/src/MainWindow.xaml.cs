/*
 * Main window that builds the view model, hooks the device connection's events and runs the first
 * set of handheld devices. Connection events go two ways: measurement, collection, error and
 * download events go to MainViewModel, while readiness, session-end and property changes come to
 * this window, which can read controls such as the speed units combo box. Connect_Ready has two
 * jobs. When a device finishes configuration, it pushes mode, units and gap tolerance for that
 * device type. When a session starts, it tells the device which door or window of the active
 * location is being measured. Each call narrows Connect's shared selection to one device and then
 * restores the previous selection.
 */
#region Using Directives

using Audit.Data;
using Audit.Data.ViewModels;
using MahApps.Metro.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using CalvoMex.EZAnything;
using CalvoMex.EZAnything.Data;
using System.Windows.Controls;
using System.Windows.Input;
using CalvoMex.DRM;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Charts;
using DevExpress.Xpf.Printing;
using DevExpress.XtraPrinting;
using System.Drawing.Printing;
using DevExpress.Xpf.Editors;

#endregion

namespace Audit
{
    /// <summary>
    /// Interaction logic for MainWindow.
    /// </summary>
    public partial class MainWindow
    {
        #region Data Members

        /// <summary>
        /// The layout files sit under the public Documents folder, so every Windows user on the
        /// machine shares the same grid and dock layouts.
        /// </summary>
        readonly string locationGridLayoutPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + @"\CalvoMex\Audit\location_grid_layout.data";
        readonly string measurementGridLayoutPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + @"\CalvoMex\Audit\measurement_grid_layout.data";
        readonly string dockLayoutPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + @"\CalvoMex\Audit\dock_layout.xml";

        /// <summary>
        /// The main window's view model.
        /// </summary>
        private readonly MainViewModel mainViewModel;

        /// <summary>
        /// These routed commands are bound in the constructor to their execute handlers and share
        /// one can-execute check, CanExecuteDeleteCommand.
        /// </summary>
        private readonly System.Windows.Input.RoutedCommand deleteMeasurementCommand = new System.Windows.Input.RoutedCommand();
        private readonly System.Windows.Input.RoutedCommand deleteLocationCommand = new System.Windows.Input.RoutedCommand();

        private bool canDelete = true;

        /// <summary>
        /// Exports cell content as text rather than as typed values, for both the XLSX and the
        /// comma-separated CSV export.
        /// </summary>
        private readonly XlsxExportOptions xlsxPrintOptions = new XlsxExportOptions(TextExportMode.Text, false);
        private readonly CsvExportOptions csvPrintOptions = new CsvExportOptions()
        {
            Separator = ",",
            TextExportMode = TextExportMode.Text
        };

        private bool firstTry = true;
        private bool continueCheckingHasp = true;

        private bool startup = true;

        private System.Timers.Timer alertTimer;
        private bool windowLoaded = false;

        /// <summary>
        /// Alerts are queued rather than shown at once; the constructor's startup-error path adds
        /// to this queue.
        /// </summary>
        public Queue<AlertInfo> AlertQueue = new Queue<AlertInfo>();
        public bool SetToClose = false;

        private Guid lastenergymeasurement;
        private Guid lastpressuremeasurement;
        /// <summary>
        /// System.Timers.Timer with a one-second interval raises Elapsed on a thread-pool thread,
        /// so any UI work it does has to go through the dispatcher.
        /// </summary>
        private System.Timers.Timer timer = new System.Timers.Timer(1000);

        private CountDownWindow countdownWin = null;

        public bool IsManual = false;
        private int abc = 0;
        private int numConnectedDevices = 0;

        bool autoupdate = true;

        private IInputElement lastRefocusedElement;

        #endregion
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="MainWindow"/> class.
        /// </summary>
        public MainWindow()
        {
            // If setup fails, the catch logs a fatal entry, queues an alert and ends the process
            // with exit code 1 inside a synchronous Invoke. Code after the try block is therefore
            // reached only when mainViewModel was created.
            try
            {
                InitializeComponent();
                Utility.FixDirectories();

                mainViewModel = new MainViewModel();

                EnableSplashScreen(true);
            }
            catch (Exception e)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    Logger.Log("constructor", LogType.Fatal, e);
                    AlertQueue.Enqueue(new AlertInfo()
                    {
                        Title = "Startup Error",
                        Caption = e.Message,
                        ButtonOptions = MessageBoxButton.OK
                    });

                    Environment.Exit(1);
                });
            }

            // Subscriptions are made once, right after the view model exists, so events raised by
            // Connect before this point are not handled.
            mainViewModel.Connect.CurrentlySendingAndReceivingChanged += mainViewModel.CurrentlySendingAndReceivingListener;
            mainViewModel.Connect.PropertyChanged += Connect_PropertyChanged;
            mainViewModel.Connect.Measurement += mainViewModel.OnMeasurement;
            mainViewModel.Connect.MeasurementsOnCollectionChanged += mainViewModel.DeviceMeasurements_CollectionChanged;
            mainViewModel.Connect.Error += mainViewModel.ErrorListener;
            mainViewModel.Connect.DataDownloadedReady += mainViewModel.Connect_DownloadDataReady;
            mainViewModel.Connect.DataDownloaded += mainViewModel.DataDownloadListener;
            mainViewModel.Connect.DataDownloadedError += mainViewModel.DataDownloadErrorListener;
            mainViewModel.Connect.Ready += Connect_Ready;
            mainViewModel.Connect.SessionEnd += Connect_SessionEnd;

            // The settings grid is bound to the session settings before PopulateSettingsPanel
            // runs, so the panel fills against the live settings object.
            mainSettingsGrid.DataContext = App.SessionSettings;
            PopulateSettingsPanel();

            // Every startup sets pressure to GaugeContinuous and speed to TorqueWrench, replacing
            // whatever these two settings held before.
            App.SessionSettings.EZPressureMode = DeviceMode.GaugeContinuous;
            App.SessionSettings.EZSpeedMode = DeviceMode.TorqueWrench;

            SetupUi();

            // Adding the binding to the window's CommandBindings lets the button's command route
            // up to the window and find its handlers.
            var deleteMeasurementBinding = new System.Windows.Input.CommandBinding(deleteMeasurementCommand, ExecutedDeleteMeasurementCommand, CanExecuteDeleteCommand);
            CommandBindings.Add(deleteMeasurementBinding);
            deleteMeasurementButton.Command = deleteMeasurementCommand;

            var deleteLocationBinding = new System.Windows.Input.CommandBinding(deleteLocationCommand, ExecutedDeleteLocationCommand, CanExecuteDeleteCommand);
            CommandBindings.Add(deleteLocationBinding);
            deleteLocationButton.Command = deleteLocationCommand;

            ConnectBarcodeScanner();
            SetToggleButtonsCheckState();
        }
        #endregion
        #region Methods

        String viewMode = "";
        private readonly List<AuditFeature> listLicTypes = new List<AuditFeature>();
        /// <summary>
        /// Handle an audit tool being ready
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Connect_Ready(object sender, ReadyEventArgs e)
        {
            if (e.Type == ReadyType.Configuration)
            {
                // Select narrows Connect to one device for the chained calls, so the prior
                // selection is saved here and restored at the end of the branch.
                var selected = mainViewModel.Connect.DevicesSelected;

                // Device::Ready is a configuration finished message so set units and tolerances based on type
                if (e.Device.Type == DeviceType.EZEnergy)
                {
                    mainViewModel.Connect.Select(e.Device).SetMode(App.SessionSettings.EZEnergyMode).
                        SetUnitsOfMeasurement(App.SessionSettings.EnergyUnits).
                        SetGapTolerance(App.SessionSettings.EzEnergyGtBase).
                        ConfigureDevice();
                }
                else if (e.Device.Type == DeviceType.EZSpeed)
                {
                    // The units come from the combo box's SelectedIndex cast to the enum, so the
                    // combo box items must stay in the same order as UnitsOfMeasurement.
                    mainViewModel.Connect.Select(e.Device).SetMode(App.SessionSettings.EZSpeedMode).
                        SetUnitsOfMeasurement(
                            (UnitsOfMeasurement)ezspeedUnitsCombobox.SelectedIndex).
                        SetGapTolerance(App.SessionSettings.ActualEzSpeedGapTolerance).
                        ConfigureDevice();
                }
                else if (e.Device.Type == DeviceType.EZPressure)
                {
                    // Pressure devices always get GaugeContinuous here, whatever EZPressureMode
                    // holds, and no gap tolerance is sent.
                    mainViewModel.Connect.Select(e.Device).SetMode(DeviceMode.GaugeContinuous).
                        SetUnitsOfMeasurement(App.SessionSettings.PressureUnits).ConfigureDevice();
                }

                // Puts back the selection saved above so that later sends to Connect reach the
                // same devices as before this event.
                mainViewModel.Connect.Select(selected);
            }
            else if (e.Type == ReadyType.Session)
            {
                var selected = mainViewModel.Connect.DevicesSelected;

                // Only the first active location counts; the lookup is repeated for every name
                // comparison below.
                if (mainViewModel.LocationViewModel.Locations.Any(m => m.IsActive))
                {
                    // Without the CarDoor feature in listLicTypes no SendVehicle is sent, but the
                    // device still receives the active location below.
                    if (listLicTypes.Contains(AuditFeature.CarDoor))
                    {
                        Console.WriteLine("set door");
                        DoorLocation loc = DoorLocation.Unknown;

                        // A door and the window at the same corner map to the same DoorLocation;
                        // for example "Right Rear Window" gives RightRear. Matching is exact and
                        // case-sensitive, and any other name leaves loc as Unknown.
                        if (mainViewModel.LocationViewModel.Locations.Where(m => m.IsActive).FirstOrDefault().Name == "Left Front Door" || mainViewModel.LocationViewModel.Locations.Where(m => m.IsActive).FirstOrDefault().Name == "Left Front Window")
                        {
                            loc = DoorLocation.LeftFront;
                        }
                        else if (mainViewModel.LocationViewModel.Locations.Where(m => m.IsActive).FirstOrDefault().Name == "Left Rear Door" || mainViewModel.LocationViewModel.Locations.Where(m => m.IsActive).FirstOrDefault().Name == "Left Rear Window")
                        {
                            loc = DoorLocation.LeftRear;
                        }
                        else if (mainViewModel.LocationViewModel.Locations.Where(m => m.IsActive).FirstOrDefault().Name == "Right Front Door" || mainViewModel.LocationViewModel.Locations.Where(m => m.IsActive).FirstOrDefault().Name == "Right Front Window")
                        {
                            loc = DoorLocation.RightFront;
                        }
                        else if (mainViewModel.LocationViewModel.Locations.Where(m => m.IsActive).FirstOrDefault().Name == "Right Rear Door" || mainViewModel.LocationViewModel.Locations.Where(m => m.IsActive).FirstOrDefault().Name == "Right Rear Window")
                        {
                            loc = DoorLocation.RightRear;
                        }
                        else if (mainViewModel.LocationViewModel.Locations.Where(m => m.IsActive).FirstOrDefault().Name == "Trunk")
                        {
                            loc = DoorLocation.Trunk;
                        }

                        // The same DoorLocation is passed for both arguments.
                        mainViewModel.Connect.Select(e.Device).SendVehicle(loc, loc);
                    }

                    // The device keeps a reference to the active location object, whether or not a
                    // door was sent.
                    e.Device.Location = mainViewModel.LocationViewModel.Locations.Where(m => m.IsActive).FirstOrDefault();
                }
                else
                {
                    // With no active location the device is told Unknown for both arguments,
                    // through a synchronous call on the UI dispatcher.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        mainViewModel.Connect.Select(e.Device).SendVehicle(DoorLocation.Unknown, DoorLocation.Unknown);
                    });
                }

                mainViewModel.Connect.Select(selected);
            }
        }
        List<EZSimpleDevice> connectedInPast = new List<EZSimpleDevice>();

        /// <summary>
        /// Subscribed in the constructor, but the body does nothing, so a session end leaves the
        /// selection and the device's location as they were.
        /// </summary>
        private void Connect_SessionEnd(object sender, SessionEndEventArgs e)
        {

        }

        private double xAxisRangeMax, xAxisRangeMin;
        private double yAxisRangeMax, yAxisRangeMin;

        #region MessageTies to Listeners
        int lmnop = 0;

        #endregion
        #endregion
    }
}
