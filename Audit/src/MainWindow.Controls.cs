/*
 * Builds the main audit window's controls in code. InitializeComponent keeps a reference to the
 * window, subscribes its Closing, KeyUp and Loaded events and creates two empty root grids. It
 * then calls five builders in a fixed order: ribbon, devices dock with its settings editors,
 * graphs dock, vehicle and measurement docks, and progress indicators. Each builder assigns the
 * internal fields declared below and attaches handler methods by name. Small factory methods give
 * families of similar controls the same shared handlers, plus one handler of their own where
 * needed. Every field stays null until InitializeComponent has run, so it must come before any
 * code that reads them.
 */
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Charts;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Docking.Base;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.Ribbon;
using MahApps.Metro;
using Color = System.Windows.Media.Color;
using CheckBox = System.Windows.Controls.CheckBox;
using SpinEdit = DevExpress.Xpf.Editors.SpinEdit;
using Microsoft.Win32;
using MessageBox = System.Windows.MessageBox;
using MoreLinq;
using System.Windows.Controls.Primitives;
using ConstantLine = DevExpress.Xpf.Charts.ConstantLine;
using Application = System.Windows.Forms.Application;
using Point = System.Windows.Point;

namespace Audit {
    public partial class MainWindow : DXRibbonWindow {
        /// <summary>
        /// Set to this in InitializeComponent, so the window's own events are subscribed through
        /// this field rather than through this.
        /// </summary>
        internal MainWindow mainWindow;
        /// <summary>
        /// Both root grids are created empty by InitializeComponent. Grid is written fully
        /// qualified throughout because DevExpress.Xpf.Grid is also imported and a bare Grid would
        /// not resolve to the WPF panel.
        /// </summary>
        internal System.Windows.Controls.Grid LoadingGrid;
        internal System.Windows.Controls.Grid RealAuditGrid;

        /// <summary>
        /// Ribbon commands. Each button is a field so its state, for example IsChecked on the
        /// BarCheckItems, can be read or set after construction.
        /// </summary>
        internal RibbonControl mainRibbonControl;
        internal RibbonPage deviceRibbonPage;
        internal BarCheckItem toggleDevicesButton;
        internal RibbonPageGroup connectionRibbonGroup;
        internal BarButtonItem searchForDevicesButton;
        internal BarButtonItem addWifiDeviceButton;
        internal BarButtonItem connectAllDevicesButton;
        /// <summary>
        /// A check item rather than a plain button, so it keeps a pressed state between clicks. Its
        /// handler is connectBarcodeReaderButton_ItemClick.
        /// </summary>
        internal BarCheckItem barcodeReaderButton;
        internal BarCheckItem toggleVehiclesButton;
        internal BarCheckItem toggleMeasurementsButton;
        internal BarCheckItem toggleGraphsButton;
        internal BarCheckItem ToggleActiveVehicleButton;
        internal BarButtonItem createVehicleButton;
        /// <summary>
        /// Submenu for the nine door, trunk and window buttons. All of them are made by
        /// CreateDoorButton and share one click handler.
        /// </summary>
        internal BarSubItem doorLocationMenu;
        internal BarButtonItem leftFrontButton;
        internal BarButtonItem leftRearButton;
        internal BarButtonItem rightFrontButton;
        internal BarButtonItem rightRearButton;
        internal BarButtonItem trunkButton;
        internal BarButtonItem leftFrontWindowButton;
        internal BarButtonItem leftRearWindowButton;
        internal BarButtonItem rightFrontWindowButton;
        internal BarButtonItem rightRearButtonWindow;
        /// <summary>
        /// Session and recording toggles are check items, so their handlers get a toggled state
        /// rather than a single click. Downloading is a plain button.
        /// </summary>
        internal BarCheckItem toggleSessionButton;
        internal BarButtonItem downloadDataButton;
        internal BarCheckItem recordDataButton;
        internal BarSubItem exportMeasurementsButton;
        internal BarButtonItem exportMeasurementsCsvButton;
        internal BarButtonItem exportMeasurementsExcelButton;
        internal BarSubItem exportVehiclesButton;
        internal BarButtonItem exportVehiclesCsvButton;
        internal BarButtonItem exportVehiclesExcelButton;
        internal BarSubItem exportCurrentGraphButton;
        internal BarButtonItem exportCurrentGraphPngButton;
        internal BarButtonItem exportCurrnetGraphCopyButton;
        internal BarButtonItem exportCurrnetGraphCsvButton;
        internal BarButtonItem exportCurrnetGraphExcelButton;
        /// <summary>
        /// The View copies of the dock toggles. They are wired to the same handlers as the ribbon
        /// toggles, so either button of a pair runs the same action.
        /// </summary>
        internal BarCheckItem toggleDevicesViewButton;
        internal BarCheckItem toggleVehiclesViewButton;
        internal BarCheckItem toggleMeasurementsViewButton;
        internal BarCheckItem toggleGraphsViewButton;
        internal BarCheckItem ToggleActiveVehicleViewButton;
        internal BarButtonItem setDefaultLayoutButton;
        internal BarButtonItem softwareButton;
        internal BarButtonItem aboutButton;

        /// <summary>
        /// Hosts the dockable panels. Its DockItemClosed event is subscribed in CreateDevicesDock.
        /// </summary>
        internal DockLayoutManager dockManager;
        internal LayoutPanel ezDevicesDock;
        internal DXTabControl devicesTabControl;
        internal DXTabItem devicesOverviewTab;
        internal System.Windows.Controls.ProgressBar connectionProgressBar;
        internal TextBlock connectionMessageTextBlock;
        /// <summary>
        /// Device list and the button that removes a device from it.
        /// </summary>
        internal System.Windows.Controls.ListView ezDevicesListView;
        internal System.Windows.Controls.Button DeleteDeviceButton;
        internal System.Windows.Controls.Button ShowPreviousButton;
        internal System.Windows.Controls.Button ShowActiveButton;
        internal DXTabItem devicesSettingsTab;
        internal StackPanel mainSettingsGrid;
        internal System.Windows.Controls.Grid generalGrid;
        /// <summary>
        /// Settings tab editors. Grids for general, speed, pressure and energy settings are stacked
        /// in mainSettingsGrid, in that order, each headed by a Border holding a TextBlock from
        /// CreateSettingsHeader.
        /// </summary>
        internal ComboBoxEdit connectionTypeComboBox;
        internal CheckEdit hideSettingsCheckbox;
        /// <summary>
        /// Speed device limits: upper and lower tolerances, warning bands inside them, a gap
        /// tolerance and a unit choice.
        /// </summary>
        internal System.Windows.Controls.Grid ezspeedSettingsGrid;
        internal SpinEdit ezspeedUpperToleranceEditor;
        internal SpinEdit ezspeedUpperWarningToleranceEditor;
        internal SpinEdit ezspeedLowerWarningToleranceEditor;
        internal SpinEdit ezspeedLowerToleranceEditor;
        internal SpinEdit ezspeedGapToleranceEditor;
        internal ComboBoxEdit ezspeedUnitsCombobox;
        internal System.Windows.Controls.Grid ezpressureSettingsGrid;
        internal ComboBoxEdit ezpressureUnitsCombobox;
        /// <summary>
        /// Energy device settings: tolerance and warning limits, maximum angle, gap tolerance,
        /// radius, multimode value, mode, and force and speed units.
        /// </summary>
        internal System.Windows.Controls.Grid ezenergySettingsGrid;
        internal SpinEdit ezenergyUpperToleranceEditor;
        internal SpinEdit ezenergyUpperWarningToleranceEditor;
        internal SpinEdit ezenergyLowerWarningToleranceEditor;
        internal SpinEdit ezenergyLowerToleranceEditor;
        internal SpinEdit ezenergyMaxAngleEditor;
        internal SpinEdit ezenergyGapToleranceEditor;
        internal SpinEdit ezenergyRadiusEditor;
        internal SpinEdit ezEnergyMultimodeEditor;
        internal ComboBoxEdit ezenergyModeCombobox;
        internal ComboBoxEdit ezenergyForceUnitsCombobox;
        internal ComboBoxEdit ezenergySpeedUnitsCombobox;

        /// <summary>
        /// Graphs dock with four tabs: speed points, pressure curve, energy points and energy/force
        /// curve. Each tab has its own ChartControl.
        /// </summary>
        internal LayoutPanel graphDock;
        internal DXTabControl graphTabControl;
        internal DXTabItem speedPointsGraphTab;
        internal System.Windows.Controls.Grid speedPointsGraphGrid;
        internal ComboBoxEdit ezSpeedAxisOptionComboBox;
        internal CheckEdit showToleranceLinesCheckbox;
        internal CheckEdit showActiveMeasurementsCheckbox;
        internal ChartControl ezSpeedChart;
        internal AxisTitle speedTitle;
        /// <summary>
        /// The speed tab's gap strip, tolerance and warning lines, and gap lines; the energy tab
        /// has its own set further down.
        /// </summary>
        internal Strip speedGapToleranceStrip;
        internal ConstantLine upperToleranceSpeedLine;
        internal ConstantLine upperWarningSpeedLine;
        internal ConstantLine lowerWarningSpeedLine;
        internal ConstantLine lowerToleranceSpeedLine;
        internal ConstantLine speedCurrentGapLine;
        internal ConstantLine speedHighestNotClosedLine;
        internal ConstantLine speedLowestClosedLine;
        internal DXTabItem pressureCurveGraphTab;
        /// <summary>
        /// Pressure tab: one colour picker per series, a checkbox for the peak and vacuum lines,
        /// and a peak and a vacuum constant line for each of the four series.
        /// </summary>
        internal TextBlock pressureSeries1TextBlock;
        internal PopupColorEdit pressureSeries1ColorPicker;
        internal PopupColorEdit pressureSeries2ColorPicker;
        internal PopupColorEdit pressureSeries3ColorPicker;
        internal PopupColorEdit pressureSeries4ColorPicker;
        internal CheckEdit togglePressureLinesCheckbox;
        internal ChartControl ezPressureChart;
        internal XYDiagram2D pressureDiagram;
        internal AxisTitle pressureTitle;
        internal ConstantLine pressurePeak1Line;
        internal ConstantLine pressureVacuum1Line;
        internal ConstantLine pressurePeak2Line;
        internal ConstantLine pressureVacuum2Line;
        internal ConstantLine pressurePeak3Line;
        internal ConstantLine pressureVacuum3Line;
        internal ConstantLine pressurePeak4Line;
        internal ConstantLine pressureVacuum4Line;
        /// <summary>
        /// The four pressure series, added to pressureDiagram in this numbered order.
        /// </summary>
        internal LineSeries2D pressureSeries1;
        internal LineSeries2D pressureSeries2;
        internal LineSeries2D pressureSeries3;
        internal LineSeries2D pressureSeries4;
        internal DXTabItem energyPointsGraphTab;
        /// <summary>
        /// Energy points tab: axis option, tolerance and active-measurement checkboxes, tolerance
        /// and warning lines, a max-angle line, gap lines, and four point series that split results
        /// by closed state.
        /// </summary>
        internal ComboBoxEdit ezenergyEnergyAxisOptionComboBox;
        internal CheckEdit showEnergyToleranceLinesCheckbox;
        internal CheckEdit showEnergyActiveMeasurementsCheckbox;
        internal ChartControl ezenergyEnergyChart;
        internal Strip energyGapToleranceStrip;
        internal ConstantLine upperToleranceEnergyLine;
        internal ConstantLine upperWarningEnergyLine;
        internal ConstantLine lowerWarningEnergyLine;
        internal ConstantLine lowerTolerenceEnergyLine;
        internal ConstantLine maxAngleEnergyLine;
        internal ConstantLine energyCurrentGapLine;
        internal ConstantLine energyHighestNotClosedLine;
        internal ConstantLine energyLowestClosedLine;
        internal PointSeries2D energyAssumedClosedSeries;
        internal PointSeries2D energyClosedSeries;
        internal PointSeries2D energyLowestClosedSeries;
        internal PointSeries2D energyUnclosedSeries;
        internal DXTabItem energyCurveGraphTab;
        /// <summary>
        /// Energy curve tab: force and speed series plus averaged copies of each. speedAxis gives
        /// speed its own Y scale on the same diagram.
        /// </summary>
        internal SpinEdit averageForceSpeedEditor;
        internal ChartControl ezenergyEnergyForceChart;
        internal XYDiagram2D energyForceDiagram;
        internal SecondaryAxisY2D speedAxis;
        internal AxisTitle energySpeedTitle;
        internal AxisTitle forceTitle;
        internal LineSeries2D energyForceSeries;
        internal LineSeries2D energySpeedSeries;
        internal LineSeries2D averagedForceSeries;
        internal LineSeries2D averageSpeedSeries;

        /// <summary>
        /// Shows the active vehicle's door as an image plus two text lines, one for the vehicle and
        /// one for the door location.
        /// </summary>
        internal LayoutPanel ActiveVehicleDock;
        internal System.Windows.Controls.Image ActiveDoorImage;
        internal TextBlock ActiveDoorVehicle;
        internal TextBlock ActiveDoorLocation;

        /// <summary>
        /// Measurement grid with a delete column and button, its table view, and a checkbox whose
        /// Click handler is autoUpdateButton_Click.
        /// </summary>
        internal LayoutPanel measurementsDock;
        internal GridControl measurementGrid;
        internal GridColumn colDelete;
        internal ButtonInfo deleteMeasurementButton;
        internal TableView measurementTableView;
        internal CheckBox autoUpdateButton;
        /// <summary>
        /// Vehicle and location grid with its delete button and table view. The three radio buttons
        /// select all, active or none, and each has its own Click handler.
        /// </summary>
        internal LayoutPanel vehiclesDock;
        internal GridControl locationsGrid;
        internal ButtonEditSettings deleteButton;
        internal ButtonInfo deleteLocationButton;
        internal TableView locationTableView;
        internal RadioButton viewAllButton;
        internal RadioButton viewActiveButton;
        internal RadioButton viewNoneButton;

        /// <summary>
        /// Three progress displays: a ring with a caption, a download bar with a caption, and a
        /// manual bar with a caption. None of them subscribes to any event.
        /// </summary>
        internal StackPanel progressControl;
        internal MahApps.Metro.Controls.ProgressRing progressRing;
        internal TextBlock progressTextblock;
        internal System.Windows.Controls.Grid progressBarGrid;
        internal System.Windows.Controls.ProgressBar downloadProgressBar;
        internal TextBlock progressBarTextBlock;
        internal System.Windows.Controls.Grid manualBarGrid;
        internal System.Windows.Controls.ProgressBar manualProgressBar;
        internal TextBlock manualBarTextBlock;

        /// <summary>
        /// Must run before anything reads the fields. The builders create every control and attach
        /// handlers, and the window's Loaded handler is subscribed first so it is in place before
        /// the window loads.
        /// </summary>
        private void InitializeComponent() {
            mainWindow = this;
            // The window's own name scope, so FindName finds the controls registered by SetName.
            NameScope.SetNameScope(this, new NameScope());
            mainWindow.Closing += DXRibbonWindow_Closing;
            mainWindow.KeyUp += mainWindow_KeyUp;
            mainWindow.Loaded += mainWindow_Loaded;

            LoadingGrid = new System.Windows.Controls.Grid();
            RealAuditGrid = new System.Windows.Controls.Grid();

            CreateRibbon();
            CreateDevicesDock();
            CreateGraphsDock();
            CreateVehicleDocks();
            CreateProgressIndicators();

            // The ribbon sits above the dock manager; the progress displays lie over the docks and
            // the loading overlay over everything.
            RealAuditGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            RealAuditGrid.RowDefinitions.Add(new RowDefinition());
            RealAuditGrid.Children.Add(mainRibbonControl);
            foreach (var element in new FrameworkElement[] { dockManager, progressBarGrid, manualBarGrid, progressControl }) {
                System.Windows.Controls.Grid.SetRow(element, 1);
                RealAuditGrid.Children.Add(element);
            }
            System.Windows.Controls.Grid.SetRowSpan(LoadingGrid, 2);
            LoadingGrid.Background = new SolidColorBrush(Color.FromArgb(0x80, 0xFF, 0xFF, 0xFF));
            RealAuditGrid.Children.Add(LoadingGrid);
            Content = RealAuditGrid;
        }

        /// <summary>
        /// Gives the control its Name and registers it in the window's name scope, for the code
        /// that compares names or looks controls up with FindName.
        /// </summary>
        private void SetName(FrameworkElement element, string name) {
            element.Name = name;
            RegisterName(name, element);
        }

        /// <summary>
        /// Captions a bar item and adds it to a ribbon group or submenu.
        /// </summary>
        private static void AddItem(ItemCollection items, BarItem item, string caption) {
            item.Content = caption;
            items.Add(item);
        }

        /// <summary>
        /// Lays a panel out as a row of option controls above its main control (a chart or a grid).
        /// </summary>
        private static System.Windows.Controls.Grid OptionsAbove(System.Windows.Controls.Grid grid, FrameworkElement main, params FrameworkElement[] options) {
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition());
            for (int i = 0; i < options.Length; i++) {
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                System.Windows.Controls.Grid.SetColumn(options[i], i);
                options[i].Margin = new Thickness(4);
                grid.Children.Add(options[i]);
            }
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            System.Windows.Controls.Grid.SetRow(main, 1);
            System.Windows.Controls.Grid.SetColumnSpan(main, options.Length + 1);
            grid.Children.Add(main);
            return grid;
        }

        /// <summary>
        /// Adds settings editors below a section's header, one row each, with the setting's name as
        /// their tooltip.
        /// </summary>
        private static void AddSettings(System.Windows.Controls.Grid section, params object[] editorsAndNames) {
            section.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            for (int i = 0; i < editorsAndNames.Length; i += 2) {
                var editor = (FrameworkElement)editorsAndNames[i];
                editor.ToolTip = editorsAndNames[i + 1];
                editor.Margin = new Thickness(4, 2, 4, 2);
                section.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                System.Windows.Controls.Grid.SetRow(editor, section.RowDefinitions.Count - 1);
                section.Children.Add(editor);
            }
        }

        /// <summary>
        /// Gives a points chart a diagram with its four series, named as SetupChart looks them up,
        /// and the axis title, gap strip and lines drawn over it.
        /// </summary>
        private static XYDiagram2D CreatePointsDiagram(ChartControl chart, AxisTitle title, Strip gapStrip, PointSeries2D[] unclosedClosedAssumedLowest, params ConstantLine[] lines) {
            var diagram = new XYDiagram2D();
            var names = new[] { "Unclosed", "Closed", "AssumedClosed", "LowestClosed" };
            for (int i = 0; i < names.Length; i++) {
                unclosedClosedAssumedLowest[i].DisplayName = names[i];
                diagram.Series.Add(unclosedClosedAssumedLowest[i]);
            }
            diagram.ActualAxisY.Title = title;
            diagram.ActualAxisY.Strips.Add(gapStrip);
            foreach (var line in lines) {
                diagram.ActualAxisY.ConstantLinesInFront.Add(line);
            }
            chart.Diagram = diagram;
            return diagram;
        }

        /// <summary>
        /// Creates every ribbon command and subscribes its ItemClick. The View-page toggles reuse
        /// the ribbon toggle handlers, so each pair of buttons runs the same code.
        /// </summary>
        private void CreateRibbon() {
            mainRibbonControl = new RibbonControl();
            deviceRibbonPage = new RibbonPage();
            connectionRibbonGroup = new RibbonPageGroup();

            toggleDevicesButton = new BarCheckItem();
            toggleDevicesButton.ItemClick += toggleDevicesButton_ItemClick;
            searchForDevicesButton = new BarButtonItem();
            searchForDevicesButton.ItemClick += searchForDevicesButton_ItemClick;
            addWifiDeviceButton = new BarButtonItem();
            addWifiDeviceButton.ItemClick += addWifiDevice_ItemClick;
            connectAllDevicesButton = new BarButtonItem();
            connectAllDevicesButton.ItemClick += connectAllDevicesButton_ItemClick;
            barcodeReaderButton = new BarCheckItem();
            barcodeReaderButton.ItemClick += connectBarcodeReaderButton_ItemClick;
            toggleVehiclesButton = new BarCheckItem();
            toggleVehiclesButton.ItemClick += toggleVehiclesButton_ItemClick;
            toggleMeasurementsButton = new BarCheckItem();
            toggleMeasurementsButton.ItemClick += toggleMeasurementsButton_ItemClick;
            toggleGraphsButton = new BarCheckItem();
            toggleGraphsButton.ItemClick += toggleGraphsButton_ItemClick;
            ToggleActiveVehicleButton = new BarCheckItem();
            ToggleActiveVehicleButton.ItemClick += toggleActiveDock_ItemClick;
            createVehicleButton = new BarButtonItem();
            createVehicleButton.ItemClick += createVehicleButton_ItemClick;

            // All nine door and window buttons come from CreateDoorButton and share
            // doorButton_ItemClick, so that handler has to tell them apart from the event's item
            // or sender. The trunk counts as one of the nine.
            doorLocationMenu = new BarSubItem();
            leftFrontButton = CreateDoorButton();
            leftRearButton = CreateDoorButton();
            rightFrontButton = CreateDoorButton();
            rightRearButton = CreateDoorButton();
            trunkButton = CreateDoorButton();
            leftFrontWindowButton = CreateDoorButton();
            leftRearWindowButton = CreateDoorButton();
            rightFrontWindowButton = CreateDoorButton();
            rightRearButtonWindow = CreateDoorButton();

            // The session toggle, the download button and the record toggle each get their own
            // handler.
            toggleSessionButton = new BarCheckItem();
            toggleSessionButton.ItemClick += toggleSessionButton_ItemClick;
            downloadDataButton = new BarButtonItem();
            downloadDataButton.ItemClick += downloadDataButton_ItemClick;
            recordDataButton = new BarCheckItem();
            recordDataButton.ItemClick += recordDataButton_ItemClick;

            // Export submenus for measurements and vehicles hold CSV and Excel buttons, each with
            // its own handler.
            exportMeasurementsButton = new BarSubItem();
            exportMeasurementsCsvButton = new BarButtonItem();
            exportMeasurementsCsvButton.ItemClick += exportMeasurementsCsvButton_ItemClick;
            exportMeasurementsExcelButton = new BarButtonItem();
            exportMeasurementsExcelButton.ItemClick += exportMeasurementsExcelButton_ItemClick;

            exportVehiclesButton = new BarSubItem();
            exportVehiclesCsvButton = new BarButtonItem();
            exportVehiclesCsvButton.ItemClick += exportVehiclesCsvButton_ItemClick;
            exportVehiclesExcelButton = new BarButtonItem();
            exportVehiclesExcelButton.ItemClick += exportVehiclesExcelButton_ItemClick;

            // The current-graph submenu has a click handler of its own, besides the PNG, clipboard
            // copy, CSV and Excel items. The Currnet spelling is in the field names only; the
            // handlers are spelled exportCurrentGraph.
            exportCurrentGraphButton = new BarSubItem();
            exportCurrentGraphButton.ItemClick += exportCurrentGraphButton_ItemClick;
            exportCurrentGraphPngButton = new BarButtonItem();
            exportCurrentGraphPngButton.ItemClick += exportCurrentGraphPngButton_ItemClick;
            exportCurrnetGraphCopyButton = new BarButtonItem();
            exportCurrnetGraphCopyButton.ItemClick += exportCurrentGraphCopyButton_ItemClick;
            exportCurrnetGraphCsvButton = new BarButtonItem();
            exportCurrnetGraphCsvButton.ItemClick += exportCurrentGraphCsvButton_ItemClick;
            exportCurrnetGraphExcelButton = new BarButtonItem();
            exportCurrnetGraphExcelButton.ItemClick += exportCurrentGraphExcelButton_ItemClick;

            // The View-page copies are wired to the same methods as the ribbon toggles created
            // above.
            toggleDevicesViewButton = new BarCheckItem();
            toggleDevicesViewButton.ItemClick += toggleDevicesButton_ItemClick;
            toggleVehiclesViewButton = new BarCheckItem();
            toggleVehiclesViewButton.ItemClick += toggleVehiclesButton_ItemClick;
            toggleMeasurementsViewButton = new BarCheckItem();
            toggleMeasurementsViewButton.ItemClick += toggleMeasurementsButton_ItemClick;
            toggleGraphsViewButton = new BarCheckItem();
            toggleGraphsViewButton.ItemClick += toggleGraphsButton_ItemClick;
            ToggleActiveVehicleViewButton = new BarCheckItem();
            ToggleActiveVehicleViewButton.ItemClick += toggleActiveDock_ItemClick;
            setDefaultLayoutButton = new BarButtonItem();
            setDefaultLayoutButton.ItemClick += setDefaultLayoutButton_ItemClick;
            softwareButton = new BarButtonItem();
            softwareButton.ItemClick += softwareButton_ItemClick;
            aboutButton = new BarButtonItem();
            aboutButton.ItemClick += aboutButton_ItemClick;

            // The toggle handlers tell the two buttons of a pair apart by these names.
            SetName(toggleDevicesButton, "toggleDevicesButton");
            SetName(toggleVehiclesButton, "toggleVehiclesButton");
            SetName(toggleMeasurementsButton, "toggleMeasurementsButton");
            SetName(toggleGraphsButton, "toggleGraphsButton");
            SetName(ToggleActiveVehicleButton, "ToggleActiveVehicleButton");

            // Items into groups, groups into pages, pages into the ribbon. The door buttons'
            // captions are the location names doorButton_ItemClick passes on, and the session
            // button's caption is the state toggleSessionButton_ItemClick reads.
            mainRibbonControl.Items.Add(deviceRibbonPage);
            deviceRibbonPage.Header = "Audit";
            deviceRibbonPage.Groups.Add(connectionRibbonGroup);
            connectionRibbonGroup.Header = "Connection";
            AddItem(connectionRibbonGroup.Items, searchForDevicesButton, "Search For Devices");
            AddItem(connectionRibbonGroup.Items, addWifiDeviceButton, "Add Wi-Fi Device");
            AddItem(connectionRibbonGroup.Items, connectAllDevicesButton, "Connect All");
            AddItem(connectionRibbonGroup.Items, barcodeReaderButton, "Barcode Reader");
            var vehicleGroup = new RibbonPageGroup { Header = "Vehicle" };
            deviceRibbonPage.Groups.Add(vehicleGroup);
            AddItem(vehicleGroup.Items, createVehicleButton, "Create Vehicle");
            AddItem(vehicleGroup.Items, doorLocationMenu, "Door Location");
            AddItem(doorLocationMenu.Items, leftFrontButton, "Left Front Door");
            AddItem(doorLocationMenu.Items, leftRearButton, "Left Rear Door");
            AddItem(doorLocationMenu.Items, rightFrontButton, "Right Front Door");
            AddItem(doorLocationMenu.Items, rightRearButton, "Right Rear Door");
            AddItem(doorLocationMenu.Items, trunkButton, "Trunk");
            AddItem(doorLocationMenu.Items, leftFrontWindowButton, "Left Front Window");
            AddItem(doorLocationMenu.Items, leftRearWindowButton, "Left Rear Window");
            AddItem(doorLocationMenu.Items, rightFrontWindowButton, "Right Front Window");
            AddItem(doorLocationMenu.Items, rightRearButtonWindow, "Right Rear Window");
            var sessionGroup = new RibbonPageGroup { Header = "Session" };
            deviceRibbonPage.Groups.Add(sessionGroup);
            AddItem(sessionGroup.Items, toggleSessionButton, "Start Session");
            AddItem(sessionGroup.Items, downloadDataButton, "Download Data");
            AddItem(sessionGroup.Items, recordDataButton, "Record Data");
            var exportGroup = new RibbonPageGroup { Header = "Export" };
            deviceRibbonPage.Groups.Add(exportGroup);
            AddItem(exportGroup.Items, exportMeasurementsButton, "Measurements");
            AddItem(exportMeasurementsButton.Items, exportMeasurementsCsvButton, "CSV");
            AddItem(exportMeasurementsButton.Items, exportMeasurementsExcelButton, "Excel");
            AddItem(exportGroup.Items, exportVehiclesButton, "Vehicles");
            AddItem(exportVehiclesButton.Items, exportVehiclesCsvButton, "CSV");
            AddItem(exportVehiclesButton.Items, exportVehiclesExcelButton, "Excel");
            AddItem(exportGroup.Items, exportCurrentGraphButton, "Current Graph");
            AddItem(exportCurrentGraphButton.Items, exportCurrentGraphPngButton, "Print Preview");
            AddItem(exportCurrentGraphButton.Items, exportCurrnetGraphCopyButton, "Copy");
            AddItem(exportCurrentGraphButton.Items, exportCurrnetGraphCsvButton, "CSV");
            AddItem(exportCurrentGraphButton.Items, exportCurrnetGraphExcelButton, "Excel");
            var panelsGroup = new RibbonPageGroup { Header = "Panels" };
            deviceRibbonPage.Groups.Add(panelsGroup);
            AddItem(panelsGroup.Items, toggleDevicesButton, "Devices");
            AddItem(panelsGroup.Items, toggleVehiclesButton, "Vehicles");
            AddItem(panelsGroup.Items, toggleMeasurementsButton, "Measurements");
            AddItem(panelsGroup.Items, toggleGraphsButton, "Graphs");
            AddItem(panelsGroup.Items, ToggleActiveVehicleButton, "Active Vehicle");

            var viewPage = new RibbonPage { Header = "View" };
            mainRibbonControl.Items.Add(viewPage);
            var viewGroup = new RibbonPageGroup { Header = "Layout" };
            viewPage.Groups.Add(viewGroup);
            AddItem(viewGroup.Items, toggleDevicesViewButton, "Devices");
            AddItem(viewGroup.Items, toggleVehiclesViewButton, "Vehicles");
            AddItem(viewGroup.Items, toggleMeasurementsViewButton, "Measurements");
            AddItem(viewGroup.Items, toggleGraphsViewButton, "Graphs");
            AddItem(viewGroup.Items, ToggleActiveVehicleViewButton, "Active Vehicle");
            AddItem(viewGroup.Items, setDefaultLayoutButton, "Default Layout");
            var softwareGroup = new RibbonPageGroup { Header = "Software" };
            viewPage.Groups.Add(softwareGroup);
            AddItem(softwareGroup.Items, softwareButton, "Software");
            AddItem(softwareGroup.Items, aboutButton, "About");
        }

        /// <summary>
        /// Factory for the door-location buttons, so all nine get the same single handler.
        /// </summary>
        private BarButtonItem CreateDoorButton() {
            var button = new BarButtonItem();
            button.ItemClick += doorButton_ItemClick;
            return button;
        }

        /// <summary>
        /// Builds the devices dock, its overview and settings tabs, and the per-device settings
        /// editors. The editors come from the factory helpers, so they all share the focus, key and
        /// popup handlers and differ only in their value and focus-loss handlers.
        /// </summary>
        private void CreateDevicesDock() {
            dockManager = new DockLayoutManager();
            // Lets code react when the user closes a dock panel, for example by unchecking the
            // matching toggle.
            dockManager.DockItemClosed += dockManager_DockItemClosed;

            ezDevicesDock = new LayoutPanel();
            devicesTabControl = new DXTabControl();
            devicesOverviewTab = new DXTabItem();
            connectionProgressBar = new System.Windows.Controls.ProgressBar();
            connectionMessageTextBlock = new TextBlock();
            ezDevicesListView = new System.Windows.Controls.ListView();
            DeleteDeviceButton = new System.Windows.Controls.Button();
            DeleteDeviceButton.Click += DeleteDeviceButton_Click;
            // Double-clicking a device connects or disconnects it; the two list buttons switch
            // between previously connected and active devices.
            ezDevicesListView.MouseDoubleClick += DoubleClickEzDevice;
            ShowPreviousButton = new System.Windows.Controls.Button();
            ShowPreviousButton.Click += ShowPreviousButton_Click;
            ShowActiveButton = new System.Windows.Controls.Button();
            ShowActiveButton.Click += ShowActiveButton_Click;
            devicesSettingsTab = new DXTabItem();
            mainSettingsGrid = new StackPanel();

            // Each settings section is a Grid with a clickable header (a TextBlock in a Border) as
            // its first child, then added to mainSettingsGrid. So the stacking order is general, speed,
            // pressure, energy.
            generalGrid = new System.Windows.Controls.Grid();
            generalGrid.Children.Add(CreateSettingsHeader());
            mainSettingsGrid.Children.Add(generalGrid);
            // Built by hand rather than by CreateSettingsComboBox: it gets the shared GotFocus and
            // PopupClosed handlers but no KeyDown. It has two value handlers,
            // ezpressureUnitsCombobox_EditValueChanged on EditValueChanged and its own
            // SelectedIndexChanged handler.
            connectionTypeComboBox = new ComboBoxEdit();
            connectionTypeComboBox.GotFocus += DeviceSettingsItems_GotFocus;
            connectionTypeComboBox.PopupClosed += ComboBoxEdit_PopupClosed;
            connectionTypeComboBox.EditValueChanged += ezpressureUnitsCombobox_EditValueChanged;
            connectionTypeComboBox.SelectedIndexChanged += connectionTypeComboBox_SelectedIndexChanged;
            hideSettingsCheckbox = new CheckEdit();
            hideSettingsCheckbox.EditValueChanged += hideSettingsCheckbox_EditValueChanged;

            ezspeedSettingsGrid = new System.Windows.Controls.Grid();
            ezspeedSettingsGrid.Children.Add(CreateSettingsHeader());
            mainSettingsGrid.Children.Add(ezspeedSettingsGrid);
            // Speed tolerance editors apply their value through their LostFocus handler. All five
            // share ezspeedToleranceEditor_CustomDisplayText, so they format their values the same
            // way.
            ezspeedUpperToleranceEditor = CreateSettingsSpinEdit(ezspeedUpperToleranceEditor_LostFocus);
            ezspeedUpperToleranceEditor.CustomDisplayText += ezspeedToleranceEditor_CustomDisplayText;
            ezspeedUpperWarningToleranceEditor = CreateSettingsSpinEdit(ezspeedUpperWarningEditor_LostFocus);
            ezspeedUpperWarningToleranceEditor.CustomDisplayText += ezspeedToleranceEditor_CustomDisplayText;
            ezspeedLowerWarningToleranceEditor = CreateSettingsSpinEdit(ezspeedLowerWarningEditor_LostFocus);
            ezspeedLowerWarningToleranceEditor.CustomDisplayText += ezspeedToleranceEditor_CustomDisplayText;
            ezspeedLowerToleranceEditor = CreateSettingsSpinEdit(ezspeedLowerToleranceEditor_LostFocus);
            ezspeedLowerToleranceEditor.CustomDisplayText += ezspeedToleranceEditor_CustomDisplayText;
            // Of the speed editors, only the gap tolerance editor also listens to
            // EditValueChanged, so it reacts while the value is still being edited, not just when
            // focus leaves.
            ezspeedGapToleranceEditor = CreateSettingsSpinEdit(ezspeedGapToleranceEditor_LostFocus);
            ezspeedGapToleranceEditor.EditValueChanged += ezspeedGapToleranceEditor_EditValueChanged;
            ezspeedGapToleranceEditor.CustomDisplayText += ezspeedToleranceEditor_CustomDisplayText;
            ezspeedUnitsCombobox = CreateSettingsComboBox(ezspeedUnitsCombobox_EditValueChanged);

            ezpressureSettingsGrid = new System.Windows.Controls.Grid();
            ezpressureSettingsGrid.Children.Add(CreateSettingsHeader());
            mainSettingsGrid.Children.Add(ezpressureSettingsGrid);
            // The pressure section holds only the unit selector.
            ezpressureUnitsCombobox = CreateSettingsComboBox(ezpressureUnitsCombobox_EditValueChanged);

            ezenergySettingsGrid = new System.Windows.Controls.Grid();
            ezenergySettingsGrid.Children.Add(CreateSettingsHeader());
            mainSettingsGrid.Children.Add(ezenergySettingsGrid);
            // Unlike the speed editors, every energy editor has both an EditValueChanged and a
            // LostFocus handler.
            ezenergyUpperToleranceEditor = CreateSettingsSpinEdit(ezenergyUpperToleranceEditor_LostFocus);
            ezenergyUpperToleranceEditor.EditValueChanged += ezenergyUpperToleranceEditor_EditValueChanged;
            // The four limits and the gap tolerance share
            // ezenergyToleranceEditor_CustomDisplayText, so they format alike.
            ezenergyUpperToleranceEditor.CustomDisplayText += ezenergyToleranceEditor_CustomDisplayText;
            ezenergyUpperWarningToleranceEditor = CreateSettingsSpinEdit(ezenergyUpperWarningEditor_LostFocus);
            ezenergyUpperWarningToleranceEditor.EditValueChanged += ezenergyUpperWarningToleranceEditor_EditValueChanged;
            ezenergyUpperWarningToleranceEditor.CustomDisplayText += ezenergyToleranceEditor_CustomDisplayText;
            ezenergyLowerWarningToleranceEditor = CreateSettingsSpinEdit(ezenergyLowerWarningEditor_LostFocus);
            ezenergyLowerWarningToleranceEditor.EditValueChanged += ezenergyLowerWarningToleranceEditor_EditValueChanged;
            ezenergyLowerWarningToleranceEditor.CustomDisplayText += ezenergyToleranceEditor_CustomDisplayText;
            ezenergyLowerToleranceEditor = CreateSettingsSpinEdit(ezenergyLowerToleranceEditor_LostFocus);
            ezenergyLowerToleranceEditor.EditValueChanged += ezenergyLowerToleranceEditor_EditValueChanged;
            ezenergyLowerToleranceEditor.CustomDisplayText += ezenergyToleranceEditor_CustomDisplayText;
            // Max angle, radius and multimode each have their own display-text handler, since
            // their values are formatted differently from the tolerances.
            ezenergyMaxAngleEditor = CreateSettingsSpinEdit(ezenergyMaxAngleEditor_LostFocus);
            ezenergyMaxAngleEditor.EditValueChanged += ezenergyMaxAngleEditor_EditValueChanged;
            ezenergyMaxAngleEditor.CustomDisplayText += ezenergyMaxAngleEditor_CustomDisplayText;
            ezenergyGapToleranceEditor = CreateSettingsSpinEdit(ezenergyGapToleranceEditor_LostFocus);
            ezenergyGapToleranceEditor.EditValueChanged += ezenergyGapToleranceEditor_EditValueChanged;
            ezenergyGapToleranceEditor.CustomDisplayText += ezenergyToleranceEditor_CustomDisplayText;
            ezenergyRadiusEditor = CreateSettingsSpinEdit(ezenergyRadiusEditor_LostFocus);
            ezenergyRadiusEditor.EditValueChanged += ezenergyRadiusEditor_EditValueChanged;
            ezenergyRadiusEditor.CustomDisplayText += ezenergyRadiusEditor_CustomDisplayText;
            ezEnergyMultimodeEditor = CreateSettingsSpinEdit(ezenergyMultimodeEditor_LostFocus);
            ezEnergyMultimodeEditor.EditValueChanged += ezenergyMultimodeEditor_EditValueChanged;
            ezEnergyMultimodeEditor.CustomDisplayText += ezenergyMultimodeEditor_CustomDisplayText;
            // The mode and the force and speed unit selectors get the shared combo box handlers
            // plus one value handler each.
            ezenergyModeCombobox = CreateSettingsComboBox(ezenergyModeCombobox_EditValueChanged);
            ezenergyForceUnitsCombobox = CreateSettingsComboBox(ezenergyForceUnitsCombobox_EditValueChanged);
            ezenergySpeedUnitsCombobox = CreateSettingsComboBox(ezenergySpeedUnitsCombobox_EditValueChanged);

            // Panels into the dock manager; the names are what its saved layout refers to.
            dockManager.LayoutRoot.Items.Add(ezDevicesDock);
            SetName(ezDevicesDock, "ezDevicesDock");
            ezDevicesDock.Header = "Devices";
            ezDevicesDock.Content = devicesTabControl;
            devicesTabControl.Items.Add(devicesOverviewTab);
            devicesTabControl.Items.Add(devicesSettingsTab);
            devicesOverviewTab.Header = "Devices";
            devicesSettingsTab.Header = "Settings";
            devicesSettingsTab.Content = mainSettingsGrid;

            // The list leaves 35 at its bottom for the buttons, and ToggleDeviceControls moves it
            // 35 down while the connection bar and message show above it.
            var overviewGrid = new System.Windows.Controls.Grid();
            devicesOverviewTab.Content = overviewGrid;
            connectionProgressBar.IsIndeterminate = true;
            connectionProgressBar.Height = 12;
            connectionProgressBar.VerticalAlignment = VerticalAlignment.Top;
            connectionProgressBar.Visibility = Visibility.Collapsed;
            connectionMessageTextBlock.Margin = new Thickness(0, 14, 0, 0);
            connectionMessageTextBlock.Visibility = Visibility.Collapsed;
            ezDevicesListView.Margin = new Thickness(0, 0, 0, 35);
            ezDevicesListView.DisplayMemberPath = "Name";
            DeleteDeviceButton.Content = "Delete Device";
            DeleteDeviceButton.HorizontalAlignment = HorizontalAlignment.Right;
            ShowPreviousButton.Content = "Show Previous";
            ShowPreviousButton.HorizontalAlignment = HorizontalAlignment.Left;
            ShowActiveButton.Content = "Show Active";
            ShowActiveButton.HorizontalAlignment = HorizontalAlignment.Center;
            foreach (var button in new[] { DeleteDeviceButton, ShowPreviousButton, ShowActiveButton }) {
                button.VerticalAlignment = VerticalAlignment.Bottom;
                button.Height = 30;
            }
            foreach (var element in new FrameworkElement[] { ezDevicesListView, connectionProgressBar, connectionMessageTextBlock, DeleteDeviceButton, ShowPreviousButton, ShowActiveButton }) {
                overviewGrid.Children.Add(element);
            }

            // The section headers and the editors under them. The combo box items stand in the
            // order of the indexes the handlers and PopulateSettingsPanel map.
            ((TextBlock)((Border)generalGrid.Children[0]).Child).Text = "General";
            ((TextBlock)((Border)ezspeedSettingsGrid.Children[0]).Child).Text = "EZ Speed";
            ((TextBlock)((Border)ezpressureSettingsGrid.Children[0]).Child).Text = "EZ Pressure";
            ((TextBlock)((Border)ezenergySettingsGrid.Children[0]).Child).Text = "EZ Energy";
            hideSettingsCheckbox.Content = "Hide Settings";
            AddSettings(generalGrid, connectionTypeComboBox, "Connection Type", hideSettingsCheckbox, "Hide Settings");
            AddSettings(ezspeedSettingsGrid, ezspeedUpperToleranceEditor, "Upper Tolerance", ezspeedUpperWarningToleranceEditor, "Upper Warning",
                ezspeedLowerWarningToleranceEditor, "Lower Warning", ezspeedLowerToleranceEditor, "Lower Tolerance",
                ezspeedGapToleranceEditor, "Gap Tolerance", ezspeedUnitsCombobox, "Units");
            AddSettings(ezpressureSettingsGrid, ezpressureUnitsCombobox, "Units");
            AddSettings(ezenergySettingsGrid, ezenergyModeCombobox, "Mode", ezenergyUpperToleranceEditor, "Upper Tolerance",
                ezenergyUpperWarningToleranceEditor, "Upper Warning", ezenergyLowerWarningToleranceEditor, "Lower Warning",
                ezenergyLowerToleranceEditor, "Lower Tolerance", ezenergyGapToleranceEditor, "Gap Tolerance",
                ezenergyMaxAngleEditor, "Max Angle", ezenergyRadiusEditor, "Radius", ezEnergyMultimodeEditor, "Multimode Angle",
                ezenergyForceUnitsCombobox, "Force Units", ezenergySpeedUnitsCombobox, "Speed Units");
            new[] { "None", "USB", "Wi-Fi", "USB and Wi-Fi" }.ForEach(i => connectionTypeComboBox.Items.Add(i));
            new[] { "mm/s", "m/s", "ft/s" }.ForEach(i => ezspeedUnitsCombobox.Items.Add(i));
            new[] { "mbar", "Pascal", "mmHg", "mmH2O" }.ForEach(i => ezpressureUnitsCombobox.Items.Add(i));
            new[] { "Energy", "Energy/Force", "Energy/Speed", "Angular", "System Energy Angle" }.ForEach(i => ezenergyModeCombobox.Items.Add(i));
            new[] { "Newtons", "lbs", "kgs" }.ForEach(i => ezenergyForceUnitsCombobox.Items.Add(i));
            new[] { "mm/s", "m/s", "ft/s", "deg/s" }.ForEach(i => ezenergySpeedUnitsCombobox.Items.Add(i));
            // MainViewModel looks the speed units combo box up by name.
            SetName(ezspeedUnitsCombobox, "ezspeedUnitsCombobox");
        }

        /// <summary>
        /// Each section header's MouseUp goes to RowDefinition_MouseUp; one handler serves all four
        /// headers. The header sits in a Border, whose Grid that handler folds.
        /// </summary>
        private Border CreateSettingsHeader() {
            var header = new TextBlock();
            header.MouseUp += RowDefinition_MouseUp;
            return new Border { Child = header };
        }

        /// <summary>
        /// Every settings SpinEdit shares the GotFocus and KeyDown handlers. The caller passes only
        /// the focus-loss handler that applies that editor's value.
        /// </summary>
        private SpinEdit CreateSettingsSpinEdit(RoutedEventHandler lostFocus) {
            var editor = new SpinEdit();
            editor.GotFocus += DeviceSettingsItems_GotFocus;
            editor.LostFocus += lostFocus;
            editor.KeyDown += SpinEditTextBox_KeyDown;
            return editor;
        }

        /// <summary>
        /// Every settings combo box shares the focus, popup-closed and KeyDown handlers. The caller
        /// passes only the handler that applies the chosen value.
        /// </summary>
        private ComboBoxEdit CreateSettingsComboBox(EditValueChangedEventHandler editValueChanged) {
            var comboBox = new ComboBoxEdit();
            comboBox.GotFocus += DeviceSettingsItems_GotFocus;
            comboBox.PopupClosed += ComboBoxEdit_PopupClosed;
            comboBox.KeyDown += ComboBoxEdit_KeyDown;
            comboBox.EditValueChanged += editValueChanged;
            return comboBox;
        }

        /// <summary>
        /// Builds the four chart tabs. Each chart gets its own legend from CreateChartLegend, and
        /// each checkbox has a Checked and an Unchecked handler, so both states are handled
        /// explicitly.
        /// </summary>
        private void CreateGraphsDock() {
            graphDock = new LayoutPanel();
            graphTabControl = new DXTabControl();

            speedPointsGraphTab = new DXTabItem();
            speedPointsGraphGrid = new System.Windows.Controls.Grid();
            ezSpeedAxisOptionComboBox = new ComboBoxEdit();
            // Switching the axis option re-plots the speed chart through its SelectedIndexChanged
            // handler.
            ezSpeedAxisOptionComboBox.SelectedIndexChanged += ezSpeedAxisOptionComboBox_SelectedIndexChanged;
            showToleranceLinesCheckbox = new CheckEdit();
            showToleranceLinesCheckbox.Checked += showToleranceLinesCheckbox_Checked;
            showToleranceLinesCheckbox.Unchecked += showToleranceLinesCheckbox_Unchecked;
            showActiveMeasurementsCheckbox = new CheckEdit();
            showActiveMeasurementsCheckbox.Checked += showActiveMeasurementsCheckbox_Checked;
            showActiveMeasurementsCheckbox.Unchecked += showActiveMeasurementsCheckbox_Unchecked;
            ezSpeedChart = new ChartControl();
            ezSpeedChart.Legend = CreateChartLegend();
            speedTitle = new AxisTitle();
            speedGapToleranceStrip = new Strip();
            upperToleranceSpeedLine = new ConstantLine();
            upperWarningSpeedLine = new ConstantLine();
            lowerWarningSpeedLine = new ConstantLine();
            lowerToleranceSpeedLine = new ConstantLine();
            speedCurrentGapLine = new ConstantLine();
            speedHighestNotClosedLine = new ConstantLine();
            speedLowestClosedLine = new ConstantLine();

            pressureCurveGraphTab = new DXTabItem();
            pressureSeries1TextBlock = new TextBlock();
            // Each pressure colour picker has its own ColorChanged handler, one per series.
            pressureSeries1ColorPicker = new PopupColorEdit();
            pressureSeries1ColorPicker.ColorChanged += pressureSeries1ColorPicker_ColorChanged;
            pressureSeries2ColorPicker = new PopupColorEdit();
            pressureSeries2ColorPicker.ColorChanged += pressureSeries2ColorPicker_ColorChanged;
            pressureSeries3ColorPicker = new PopupColorEdit();
            pressureSeries3ColorPicker.ColorChanged += pressureSeries3ColorPicker_ColorChanged;
            pressureSeries4ColorPicker = new PopupColorEdit();
            pressureSeries4ColorPicker.ColorChanged += pressureSeries4ColorPicker_ColorChanged;
            togglePressureLinesCheckbox = new CheckEdit();
            togglePressureLinesCheckbox.Checked += togglePressureLinesCheckbox_Checked;
            togglePressureLinesCheckbox.Unchecked += togglePressureLinesCheckbox_Unchecked;
            // The pressure chart's diagram is assigned before the series are added, so all four
            // series are added to pressureDiagram's collection.
            ezPressureChart = new ChartControl();
            ezPressureChart.Legend = CreateChartLegend();
            pressureDiagram = new XYDiagram2D();
            ezPressureChart.Diagram = pressureDiagram;
            pressureTitle = new AxisTitle();
            pressurePeak1Line = new ConstantLine();
            pressureVacuum1Line = new ConstantLine();
            pressurePeak2Line = new ConstantLine();
            pressureVacuum2Line = new ConstantLine();
            pressurePeak3Line = new ConstantLine();
            pressureVacuum3Line = new ConstantLine();
            pressurePeak4Line = new ConstantLine();
            pressureVacuum4Line = new ConstantLine();
            pressureSeries1 = new LineSeries2D();
            pressureSeries2 = new LineSeries2D();
            pressureSeries3 = new LineSeries2D();
            pressureSeries4 = new LineSeries2D();
            // Added in numbered order, so pressureSeries1 sits at position 0 and pressureSeries4
            // at position 3 of pressureDiagram.Series.
            pressureDiagram.Series.Add(pressureSeries1);
            pressureDiagram.Series.Add(pressureSeries2);
            pressureDiagram.Series.Add(pressureSeries3);
            pressureDiagram.Series.Add(pressureSeries4);

            energyPointsGraphTab = new DXTabItem();
            ezenergyEnergyAxisOptionComboBox = new ComboBoxEdit();
            // The energy points tab repeats the speed tab's controls: an axis option combo box and
            // two checkboxes with Checked and Unchecked handlers.
            ezenergyEnergyAxisOptionComboBox.SelectedIndexChanged += ezenergyEnergyAxisOptionComboBox_SelectedIndexChanged;
            showEnergyToleranceLinesCheckbox = new CheckEdit();
            showEnergyToleranceLinesCheckbox.Checked += showEnergyToleranceLinesCheckbox_Checked;
            showEnergyToleranceLinesCheckbox.Unchecked += showEnergyToleranceLinesCheckbox_Unchecked;
            showEnergyActiveMeasurementsCheckbox = new CheckEdit();
            showEnergyActiveMeasurementsCheckbox.Checked += showEnergyActiveMeasurementsCheckbox_Checked;
            showEnergyActiveMeasurementsCheckbox.Unchecked += showEnergyActiveMeasurementsCheckbox_Unchecked;
            ezenergyEnergyChart = new ChartControl();
            ezenergyEnergyChart.Legend = CreateChartLegend();
            energyGapToleranceStrip = new Strip();
            upperToleranceEnergyLine = new ConstantLine();
            upperWarningEnergyLine = new ConstantLine();
            lowerWarningEnergyLine = new ConstantLine();
            lowerTolerenceEnergyLine = new ConstantLine();
            maxAngleEnergyLine = new ConstantLine();
            energyCurrentGapLine = new ConstantLine();
            energyHighestNotClosedLine = new ConstantLine();
            energyLowestClosedLine = new ConstantLine();
            // The four energy point series that separate closed, assumed-closed, lowest-closed and
            // unclosed results.
            energyAssumedClosedSeries = new PointSeries2D();
            energyClosedSeries = new PointSeries2D();
            energyLowestClosedSeries = new PointSeries2D();
            energyUnclosedSeries = new PointSeries2D();

            energyCurveGraphTab = new DXTabItem();
            // The averaging value for the curve tab. Its EditValueChanged handler reacts to each
            // change of value.
            averageForceSpeedEditor = new SpinEdit();
            averageForceSpeedEditor.EditValueChanged += averageForceSpeedEditor_EditValueChanged;
            ezenergyEnergyForceChart = new ChartControl();
            ezenergyEnergyForceChart.Legend = CreateChartLegend();
            energyForceDiagram = new XYDiagram2D();
            // Zoom and Scroll are both subscribed, so the handlers can respond each time the
            // visible range of the energy/force diagram changes.
            energyForceDiagram.Zoom += energyForceDiagram_Zoom;
            energyForceDiagram.Scroll += energyForceDiagram_Scroll;
            ezenergyEnergyForceChart.Diagram = energyForceDiagram;
            // The secondary Y axis is added to the diagram before the series, giving this diagram
            // two vertical scales.
            speedAxis = new SecondaryAxisY2D();
            energyForceDiagram.SecondaryAxesY.Add(speedAxis);
            energySpeedTitle = new AxisTitle();
            forceTitle = new AxisTitle();
            energyForceSeries = new LineSeries2D();
            energySpeedSeries = new LineSeries2D();
            averagedForceSeries = new LineSeries2D();
            averageSpeedSeries = new LineSeries2D();
            // Force, speed and their averaged versions are added to energyForceDiagram in this
            // order.
            energyForceDiagram.Series.Add(energyForceSeries);
            energyForceDiagram.Series.Add(energySpeedSeries);
            energyForceDiagram.Series.Add(averagedForceSeries);
            energyForceDiagram.Series.Add(averageSpeedSeries);

            // The tabs in the order of the indexes the handlers select: speed, pressure, energy
            // points, energy curve.
            dockManager.LayoutRoot.Items.Add(graphDock);
            SetName(graphDock, "graphDock");
            graphDock.Header = "Graphs";
            graphDock.Content = graphTabControl;
            graphTabControl.Items.Add(speedPointsGraphTab);
            graphTabControl.Items.Add(pressureCurveGraphTab);
            graphTabControl.Items.Add(energyPointsGraphTab);
            graphTabControl.Items.Add(energyCurveGraphTab);
            speedPointsGraphTab.Header = "Speed";
            pressureCurveGraphTab.Header = "Pressure";
            energyPointsGraphTab.Header = "Energy";
            energyCurveGraphTab.Header = "Energy Curve";

            // Axis option index 0 groups by vehicle, any other by location.
            new[] { "Vehicle", "Location" }.ForEach(i => ezSpeedAxisOptionComboBox.Items.Add(i));
            new[] { "Vehicle", "Location" }.ForEach(i => ezenergyEnergyAxisOptionComboBox.Items.Add(i));
            showToleranceLinesCheckbox.Content = "Tolerance Lines";
            showActiveMeasurementsCheckbox.Content = "Active Door Only";
            showEnergyToleranceLinesCheckbox.Content = "Tolerance Lines";
            showEnergyActiveMeasurementsCheckbox.Content = "Active Door Only";
            togglePressureLinesCheckbox.Content = "Peak/Vacuum Lines";
            pressureSeries1TextBlock.Text = "Series Colors";
            averageForceSpeedEditor.ToolTip = "Moving Average";
            speedPointsGraphTab.Content = OptionsAbove(speedPointsGraphGrid, ezSpeedChart, ezSpeedAxisOptionComboBox, showToleranceLinesCheckbox, showActiveMeasurementsCheckbox);
            pressureCurveGraphTab.Content = OptionsAbove(new System.Windows.Controls.Grid(), ezPressureChart, pressureSeries1TextBlock, pressureSeries1ColorPicker,
                pressureSeries2ColorPicker, pressureSeries3ColorPicker, pressureSeries4ColorPicker, togglePressureLinesCheckbox);
            energyPointsGraphTab.Content = OptionsAbove(new System.Windows.Controls.Grid(), ezenergyEnergyChart, ezenergyEnergyAxisOptionComboBox,
                showEnergyToleranceLinesCheckbox, showEnergyActiveMeasurementsCheckbox);
            energyCurveGraphTab.Content = OptionsAbove(new System.Windows.Controls.Grid(), ezenergyEnergyForceChart, averageForceSpeedEditor);

            // Diagrams, series, titles and lines of each chart.
            CreatePointsDiagram(ezSpeedChart, speedTitle, speedGapToleranceStrip,
                new[] { new PointSeries2D(), new PointSeries2D(), new PointSeries2D(), new PointSeries2D() },
                upperToleranceSpeedLine, upperWarningSpeedLine, lowerWarningSpeedLine, lowerToleranceSpeedLine,
                speedCurrentGapLine, speedHighestNotClosedLine, speedLowestClosedLine);
            CreatePointsDiagram(ezenergyEnergyChart, null, energyGapToleranceStrip,
                new[] { energyUnclosedSeries, energyClosedSeries, energyAssumedClosedSeries, energyLowestClosedSeries },
                upperToleranceEnergyLine, upperWarningEnergyLine, lowerWarningEnergyLine, lowerTolerenceEnergyLine,
                maxAngleEnergyLine, energyCurrentGapLine, energyHighestNotClosedLine, energyLowestClosedLine);
            pressureDiagram.ActualAxisY.Title = pressureTitle;
            foreach (var line in new[] { pressurePeak1Line, pressureVacuum1Line, pressurePeak2Line, pressureVacuum2Line,
                pressurePeak3Line, pressureVacuum3Line, pressurePeak4Line, pressureVacuum4Line }) {
                pressureDiagram.ActualAxisY.ConstantLinesInFront.Add(line);
            }
            energyForceDiagram.ActualAxisY.Title = forceTitle;
            speedAxis.Title = energySpeedTitle;
            energyForceSeries.DisplayName = "Force";
            energySpeedSeries.DisplayName = "Speed";
            averagedForceSeries.DisplayName = "Average Force";
            averageSpeedSeries.DisplayName = "Average Speed";
        }

        /// <summary>
        /// Gives every chart its own Legend instance. Double-clicking any of the four legends runs
        /// the same Legend_OnMouseDoubleClick handler.
        /// </summary>
        private Legend CreateChartLegend() {
            var legend = new Legend();
            legend.MouseDoubleClick += Legend_OnMouseDoubleClick;
            return legend;
        }

        /// <summary>
        /// Builds the active-vehicle, measurement and vehicle docks. The two grids supply or format
        /// their cell text through grid events, and their table views check edits as they happen.
        /// </summary>
        private void CreateVehicleDocks() {
            ActiveVehicleDock = new LayoutPanel();
            ActiveDoorImage = new System.Windows.Controls.Image();
            ActiveDoorVehicle = new TextBlock();
            ActiveDoorLocation = new TextBlock();

            measurementsDock = new LayoutPanel();
            measurementGrid = new GridControl();
            // CustomUnboundColumnData supplies values for columns that are not bound to a data
            // field. CustomColumnDisplayText rewrites how cell values are shown.
            measurementGrid.CustomUnboundColumnData += measurementGrid_CustomUnboundColumnData;
            measurementGrid.CustomColumnDisplayText += measurementGrid_CustomColumnDisplayText;
            colDelete = new GridColumn();
            deleteMeasurementButton = new ButtonInfo();
            measurementTableView = new TableView();
            // CellValueChanging fires while a cell is still being edited, before the new value is
            // committed.
            measurementTableView.CellValueChanging += measurementTableView_CellValueChanging;
            autoUpdateButton = new CheckBox();
            autoUpdateButton.Click += autoUpdateButton_Click;

            vehiclesDock = new LayoutPanel();
            // The location grid only reformats display text; it has no unbound column handler.
            locationsGrid = new GridControl();
            locationsGrid.CustomColumnDisplayText += locationsGrid_CustomColumnDisplayText;
            deleteButton = new ButtonEditSettings();
            deleteLocationButton = new ButtonInfo();
            locationTableView = new TableView();
            locationTableView.CellValueChanging += locationTableView_CellValueChanging;
            // The three view buttons each have their own Click handler rather than a shared
            // Checked handler.
            viewAllButton = new RadioButton();
            viewAllButton.Click += viewAllButton_Click;
            viewActiveButton = new RadioButton();
            viewActiveButton.Click += viewActiveButton_Click;
            viewNoneButton = new RadioButton();
            viewNoneButton.Click += viewNoneButton_Click;

            foreach (var dock in new[] { vehiclesDock, ActiveVehicleDock, measurementsDock }) {
                dockManager.LayoutRoot.Items.Add(dock);
            }
            SetName(vehiclesDock, "vehiclesDock");
            SetName(ActiveVehicleDock, "ActiveVehicleDock");
            SetName(measurementsDock, "measurementsDock");
            ActiveVehicleDock.Header = "Active Vehicle";
            measurementsDock.Header = "Measurements";
            vehiclesDock.Header = "Vehicles";

            var activeDoorPanel = new StackPanel();
            ActiveDoorImage.Height = 150;
            activeDoorPanel.Children.Add(ActiveDoorImage);
            activeDoorPanel.Children.Add(ActiveDoorVehicle);
            activeDoorPanel.Children.Add(ActiveDoorLocation);
            ActiveVehicleDock.Content = activeDoorPanel;

            // The delete column comes first (PopulateMeasurementColumns finds it by name) and
            // holds the delete button; the views are given to their grids.
            colDelete.Name = "colDelete";
            colDelete.EditSettings = new ButtonEditSettings();
            ((ButtonEditSettings)colDelete.EditSettings).Buttons.Add(deleteMeasurementButton);
            measurementGrid.Columns.Add(colDelete);
            measurementGrid.View = measurementTableView;
            deleteButton.Buttons.Add(deleteLocationButton);
            locationsGrid.View = locationTableView;

            // autoupdate starts true, so the box starts checked.
            autoUpdateButton.Content = "Auto Update";
            autoUpdateButton.IsChecked = true;
            measurementsDock.Content = OptionsAbove(new System.Windows.Controls.Grid(), measurementGrid, autoUpdateButton);
            viewAllButton.Content = "View All";
            viewActiveButton.Content = "View Active";
            viewNoneButton.Content = "View None";
            vehiclesDock.Content = OptionsAbove(new System.Windows.Controls.Grid(), locationsGrid, viewAllButton, viewActiveButton, viewNoneButton);
        }

        /// <summary>
        /// Creates the three progress displays with no event handlers, so other code has to show
        /// and update them directly.
        /// </summary>
        private void CreateProgressIndicators() {
            progressControl = new StackPanel();
            progressRing = new MahApps.Metro.Controls.ProgressRing();
            progressTextblock = new TextBlock();
            progressBarGrid = new System.Windows.Controls.Grid();
            downloadProgressBar = new System.Windows.Controls.ProgressBar();
            progressBarTextBlock = new TextBlock();
            manualBarGrid = new System.Windows.Controls.Grid();
            manualProgressBar = new System.Windows.Controls.ProgressBar();
            manualBarTextBlock = new TextBlock();

            // The ring and its caption show in the middle of the window; each bar sits at the
            // bottom with its caption over it. All three stay hidden until code shows them.
            progressControl.Children.Add(progressRing);
            progressControl.Children.Add(progressTextblock);
            progressControl.HorizontalAlignment = HorizontalAlignment.Center;
            progressControl.VerticalAlignment = VerticalAlignment.Center;
            foreach (var bar in new[] { progressBarGrid, manualBarGrid }) {
                bar.Height = 25;
                bar.VerticalAlignment = VerticalAlignment.Bottom;
            }
            progressBarGrid.Children.Add(downloadProgressBar);
            progressBarGrid.Children.Add(progressBarTextBlock);
            manualBarGrid.Children.Add(manualProgressBar);
            manualBarGrid.Children.Add(manualBarTextBlock);
            foreach (var text in new[] { progressBarTextBlock, manualBarTextBlock }) {
                text.HorizontalAlignment = HorizontalAlignment.Center;
                text.VerticalAlignment = VerticalAlignment.Center;
            }
            progressControl.Visibility = Visibility.Collapsed;
            progressBarGrid.Visibility = Visibility.Collapsed;
            manualBarGrid.Visibility = Visibility.Collapsed;

            // MainViewModel and the manual progress code look these up by name.
            SetName(downloadProgressBar, "downloadProgressBar");
            SetName(progressBarTextBlock, "progressBarTextBlock");
            SetName(manualProgressBar, "manualProgressBar");
            SetName(manualBarTextBlock, "manualBarTextBlock");
        }
    }
}
