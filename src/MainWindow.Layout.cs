/*
 * Builds the whole main window in code. InitializeComponent creates every named control, stores it
 * in an internal field for the rest of the partial class, wires its event handlers, and arranges
 * everything in a grid. The grid has a top bar, a notification strip, and readouts, charts and
 * controls in three columns, with the side menu and licence overlays laid over all of them. The
 * static helpers at the end build the small repeated panels. The fields stay null until
 * InitializeComponent has run, so it must run before any handler or other code reads them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using LiveCharts;
using LiveCharts.Wpf;           //the WPF assembly  

namespace DORVOLOR
{
    public partial class MainWindow : Window
    {
        internal Button btnMenuShow;
        internal StackPanel pnlLogo;
        /// <summary>
        /// Shares one Overlap cell with btnStop. It starts disabled, and btnStop starts Hidden, so
        /// the window opens showing an inactive START.
        /// </summary>
        internal Button btnStart;
        internal TextBlock txtBtnStart;
        internal Button btnStop;
        internal TextBlock txtBtnStop;
        internal Button btnAutoEvents;
        internal TextBlock txtBtnAutoEvent;
        internal Button btnAutoEventsRun;
        /// <summary>
        /// Shares one Overlap cell with btnDisconnect, which starts Hidden; only one of the pair is
        /// meant to be visible at a time.
        /// </summary>
        internal Button btnConnect;
        internal Button btnDisconnect;
        internal StackPanel pnlLinks;
        internal Button btnHome;
        internal Button btnInventory;
        internal Button btnOpenConfig;
        internal Button btnPricelist;
        internal TextBlock txtTimeCool;
        internal TextBlock txtTimeDev;
        internal TextBlock txtTime2;
        internal TextBlock txtTime1;
        internal TextBlock txtPrefDryend;
        internal TextBlock txtPrefCrack1;
        internal TextBlock txtTimeDryend;
        internal TextBlock txtTimeCrack1;
        internal Button btnAiLang;
        internal TextBlock txtAiLang;
        /// <summary>
        /// Only 30 high with ClipToBounds set, so any part of txtNotif moved outside the canvas is
        /// cut off.
        /// </summary>
        internal Canvas canMain;
        internal TextBlock txtNotif;
        internal TextBlock txtSingleorigin;
        internal TextBlock txtCap;
        internal TextBlock txtChargeTemp;
        internal TextBlock txtDropTemp;
        internal TextBlock txtDuration;
        internal TextBlock txtDevelop;
        internal TextBlock txtOperator;
        internal TextBlock txtType;
        internal TextBlock txtET;
        internal TextBlock txtBT;
        internal TextBlock txtROR;
        internal StackPanel panExtraInput1;
        internal TextBlock lblExtraInput1;
        internal TextBlock txtExtraInput1;
        internal StackPanel panExtraInput2;
        internal TextBlock lblExtraInput2;
        internal TextBlock txtExtraInput2;
        internal StackPanel panExtraInput3;
        internal TextBlock lblExtraInput3;
        internal TextBlock txtExtraInput3;
        internal StackPanel panExtraInput4;
        internal TextBlock lblExtraInput4;
        internal TextBlock txtExtraInput4;
        internal Button btnReset;
        /// <summary>
        /// Starts disabled, which disables all seven actuator switches inside it. Every switch
        /// image starts from the same shared tog_off bitmap.
        /// </summary>
        internal StackPanel pnlButton;
        internal DockPanel pnlBtnBurner;
        internal Button btnBurner;
        internal Image imgBurner;
        internal DockPanel pnlBtnCooling;
        internal Button btnCooling;
        internal Image imgCooling;
        internal DockPanel pnlBtnAgitator;
        internal Button btnAgitator;
        internal Image imgAgitator;
        internal DockPanel pnlBtnLamp;
        internal Button btnLamp;
        internal Image imgLamp;
        internal DockPanel pnlBtnHopper;
        internal Button btnHopper;
        internal Image imgHopper;
        internal DockPanel pnlBtnDrum;
        internal Button btnDrum;
        internal Image imgDrum;
        internal DockPanel pnlBtnFlap;
        internal Button btnFlap;
        internal Image imgFlap;
        internal Grid grdTopChart1;
        /// <summary>
        /// Drawn on an X axis fixed at 0 to 17 with Y at -1 to 1 and labels hidden, so only the bar
        /// and the shaded secProg show.
        /// </summary>
        internal RowSeries SerProg;
        internal AxisSection secProg;
        internal VisualElement txtProg1;
        internal VisualElement txtProg2;
        internal VisualElement txtProg3;
        internal Grid grdTopChart2;
        /// <summary>
        /// These three sections shade the phase strip. It uses the same 0 to 17 X range as axisX,
        /// so a phase section lines up with the main chart when both use the same X values.
        /// </summary>
        internal AxisSection secProg1;
        internal AxisSection secProg2;
        internal AxisSection secProg3;
        internal VisualElement visProg1;
        internal TextBlock txtMin1;
        internal TextBlock txtPer1;
        internal VisualElement visProg2;
        internal TextBlock txtMin2;
        internal TextBlock txtPer2;
        internal VisualElement visProg3;
        internal TextBlock txtMin3;
        internal TextBlock txtPer3;
        internal Grid pnlEvent;
        internal Button btnCharge;
        internal Button btnDryEnd;
        internal Button btnCrack1;
        internal Button btnCrack2;
        internal Button btnDrop;
        internal Grid ChartContainerGrid;
        /// <summary>
        /// Holds 15 series in this order: six background ones ending in b, three prediction series,
        /// then six live series. The RoR series set ScalesYAt = 1, so they scale on the second Y
        /// axis, -60 to 60, instead of axisY.
        /// </summary>
        internal CartesianChart Mychart;
        internal LineSeries SerRORb;
        internal LineSeries SerBTb;
        internal LineSeries SerETb;
        internal StepLineSeries SerBurnerb;
        internal StepLineSeries SerDamperb;
        internal StepLineSeries SerDrumb;
        internal LineSeries serPredRor;
        internal LineSeries serPredBt;
        internal LineSeries serPredEt;
        internal LineSeries SerROR;
        internal LineSeries SerBT;
        internal LineSeries SerET;
        internal StepLineSeries SerBurner;
        internal StepLineSeries SerDamper;
        internal StepLineSeries SerDrum;
        /// <summary>
        /// Starts at 0 to 17 on X and 0 to 250 on Y.
        /// </summary>
        internal Axis axisX;
        internal LiveCharts.Wpf.Separator sepChartX;
        internal Axis axisY;
        internal LiveCharts.Wpf.Separator sepChartY;
        internal VisualElement visChargeb;
        internal StackPanel pnlChargeb;
        internal TextBlock txtChargeValb;
        internal TextBlock txtChargeTimeb;
        internal VisualElement visTPb;
        internal StackPanel pnlTPb;
        internal TextBlock txtTPValb;
        internal TextBlock txtTPTimeb;
        internal VisualElement visDryEndb;
        internal StackPanel pnlDryEndb;
        internal TextBlock txtDryEndValb;
        internal TextBlock txtDryEndTimeb;
        internal VisualElement visLineDryend;
        internal StackPanel lineDryend;
        internal VisualElement visCrack1b;
        internal StackPanel pnlCrack1b;
        internal TextBlock txtCrack1Valb;
        internal TextBlock txtCrack1Timeb;
        internal VisualElement visLineCrack1;
        internal StackPanel lineCrack1;
        internal VisualElement visCrack2b;
        internal StackPanel pnlCrack2b;
        internal TextBlock txtCrack2Valb;
        internal TextBlock txtCrack2Timeb;
        internal VisualElement visDropb;
        internal StackPanel pnlDropb;
        internal TextBlock txtDropValb;
        internal TextBlock txtDropTimeb;
        internal VisualElement visLineDrop;
        internal StackPanel lineDrop;
        internal VisualElement visEndCoolb;
        internal StackPanel pnlEndCoolb;
        internal TextBlock txtEndCoolValb;
        internal TextBlock txtEndCoolTimeb;
        internal VisualElement visCharge;
        internal StackPanel pnlCharge;
        internal TextBlock txtChargeVal;
        internal TextBlock txtChargeTime;
        internal VisualElement visTP;
        internal StackPanel pnlTP;
        internal TextBlock txtTPVal;
        internal TextBlock txtTPTime;
        internal VisualElement visDryEnd;
        internal StackPanel pnlDryEnd;
        internal TextBlock txtDryEndVal;
        internal TextBlock txtDryEndTime;
        internal VisualElement visCrack1;
        internal StackPanel pnlCrack1;
        internal TextBlock txtCrack1Val;
        internal TextBlock txtCrack1Time;
        internal VisualElement visCrack2;
        internal StackPanel pnlCrack2;
        internal TextBlock txtCrack2Val;
        internal TextBlock txtCrack2Time;
        internal VisualElement visDrop;
        internal StackPanel pnlDrop;
        internal TextBlock txtDropVal;
        internal TextBlock txtDropTime;
        internal VisualElement visEndCool;
        internal StackPanel pnlEndCool;
        internal TextBlock txtEndCoolVal;
        internal TextBlock txtEndCoolTime;
        /// <summary>
        /// visPred_ is the chart VisualElement; visPred is the grid it wraps. The grid starts
        /// Collapsed, so no prediction marker shows until code makes it visible.
        /// </summary>
        internal VisualElement visPred_;
        internal Grid visPred;
        internal Image predRotate;
        internal RotateTransform rotate;
        internal System.Windows.Shapes.Ellipse predDot;
        internal TextBlock txtVisPred;
        /// <summary>
        /// Set not hit-test visible, so mouse moves over the crosshair still reach Mychart and its
        /// MouseMove handler. It lies over the chart in the same grid cell.
        /// </summary>
        internal Canvas CrosshairCanvas;
        /// <summary>
        /// Collapsed at first and right-aligned in the chart row, so when shown it covers the right
        /// 240 pixels of the chart.
        /// </summary>
        internal MaterialDesignThemes.Wpf.ColorZone pnlPropb;
        internal TextBlock txtPropDate;
        internal TextBlock txtPropBatch;
        internal TextBlock txtPropBeans;
        internal TextBlock txtPropCrop;
        internal TextBlock txtPropWeight;
        internal TextBlock txtPropVolume;
        internal TextBlock txtPropDensity;
        internal TextBlock txtPropMoisture;
        internal TextBlock txtPropColor;
        internal TextBlock txtPropOrganization;
        internal TextBlock txtPropOperator;
        internal TextBlock txtPropMachine;
        internal TextBlock txtPropModel;
        internal TextBlock txtPropHeating;
        internal TextBlock txtPropPressure;
        internal TextBlock txtPropSpeed;
        internal TextBlock txtPropNote;
        internal Button btnShowProp;
        /// <summary>
        /// RenderTransformOrigin is 0.5, 0.5 on btnShowProp, so a rotation set here turns the arrow
        /// about its centre.
        /// </summary>
        internal RotateTransform angleBtnProp;
        /// <summary>
        /// Right-clicking opens the hide, show and reset menu. btnImgLogo is added last and fills
        /// the grid, so a left click goes to mnuChangeLogo_Click.
        /// </summary>
        internal Grid grdLogo;
        internal MenuItem mnuHideLogo;
        internal MenuItem mnuShowLogo;
        internal MenuItem mnuResetLogo;
        internal Image imgLogo;
        internal Grid grdYourLogo;
        internal TextBlock txtYourLogo;
        internal Button btnImgLogo;
        internal VisualElement visDeg1;
        internal TextBlock txtDeg1;
        internal TextBlock txtRor1;
        internal VisualElement visDeg2;
        internal TextBlock txtDeg2;
        internal TextBlock txtRor2;
        internal VisualElement visDeg3;
        internal TextBlock txtDeg3;
        internal TextBlock txtRor3;
        internal Button btnShowLogo;
        internal RotateTransform angleBtnLogo;
        /// <summary>
        /// The on and off borders both sit in the panel, and only the off one starts visible. The
        /// whole panel also starts Collapsed.
        /// </summary>
        internal StackPanel pnlBuzzer;
        internal Border borBuzzOff;
        internal Border borBuzzOn;
        internal StackPanel pnlWarning;
        internal Border borWarnOn;
        internal Border borWarnOff;
        internal TextBlock txtMachine;
        /// <summary>
        /// Starts disabled. Its rows hold, top to bottom, the ana4, ana3, ana2 and ana1 sliders.
        /// </summary>
        internal Grid pnlSlider;
        internal DockPanel pnlAna4;
        /// <summary>
        /// Only this label and borLblDamper have a SizeChanged handler; the two set-value labels
        /// have none.
        /// </summary>
        internal Border borLblBurner;
        internal TextBlock lblAna4;
        internal TextBlock txtAna4;
        internal Slider sldAna4;
        internal DockPanel pnlAna3;
        internal Border borLblDamper;
        internal TextBlock lblAna3;
        internal TextBlock txtAna3;
        internal Slider sldAna3;
        internal DockPanel pnlAna2;
        internal Border borLblSvBt;
        internal TextBlock lblAna2;
        internal TextBlock txtAna2;
        internal Slider sldAna2;
        internal DockPanel pnlAna1;
        internal Border borLblSvEt;
        internal TextBlock lblAna1;
        internal TextBlock txtAna1;
        internal Slider sldAna1;
        internal Grid grdMenu;
        internal Button btnMenuHide;
        internal TextBlock txtVersion;
        internal ListView lsvMenu;
        internal ListView lsvSampleLog;
        internal ListView lsvRecent;
        internal System.Windows.Controls.Primitives.ToggleButton Toggle;
        internal Button btnAppstore;
        internal Button btnGplay;
        internal DockPanel pnlSideMenu;
        /// <summary>
        /// Starts Collapsed. btnOkEula starts disabled, and only the chkAgree Checked and Unchecked
        /// handlers can change that.
        /// </summary>
        internal Grid grdEula;
        internal Button btnOkEula;
        internal CheckBox chkAgree;
        internal TextBox txtEula;

        /// <summary>
        /// Subscribes the window events, builds each group of controls, and assembles the layout
        /// last. The fields must be assigned before the layout code references them. Root rows are
        /// Auto, Auto and star. grdMenu and grdEula span all three rows and are added last, so they
        /// draw above everything else when visible. Main columns are 230, star and 280. At the
        /// default width of 1366, the centre column gets under 856 pixels once the window frame is
        /// taken. The pnlSlider row loop relies on children having been added in ana4, ana3, ana2,
        /// ana1 order.
        /// </summary>
        public void InitializeComponent()
        {
            Loaded += Window_Loaded;
            Unloaded += Window_Unloaded;
            SizeChanged += Window_SizeChanged;

            var root = new Grid();

            // top bar
            btnMenuShow = new Button { Name = "btnMenuShow", Content = "☰", Width = 40 };
            btnMenuShow.Click += btnMenuShow_Click;
            pnlLogo = new StackPanel { Name = "pnlLogo", Orientation = Orientation.Horizontal };

            txtBtnStart = new TextBlock { Name = "txtBtnStart", Text = "START" };
            btnStart = new Button { Name = "btnStart", Content = txtBtnStart, IsEnabled = false };
            btnStart.Click += btnStart_Click;

            txtBtnStop = new TextBlock { Name = "txtBtnStop", Text = "STOP" };
            btnStop = new Button { Name = "btnStop", Content = txtBtnStop, Visibility = Visibility.Hidden };
            btnStop.Click += btnStop_Click;

            txtBtnAutoEvent = new TextBlock { Name = "txtBtnAutoEvent", Text = "AUTO EVENT" };
            btnAutoEvents = new Button { Name = "btnAutoEvents", Content = txtBtnAutoEvent, IsEnabled = false };
            btnAutoEvents.Click += btnAutoEvents_Click;
            btnAutoEventsRun = new Button { Name = "btnAutoEventsRun", Content = "AUTO EVENT RUNNING", Visibility = Visibility.Hidden };

            btnConnect = new Button { Name = "btnConnect", Content = "CONNECT" };
            btnConnect.Click += btnConnect_Click;
            btnDisconnect = new Button { Name = "btnDisconnect", Content = "DISCONNECT", Visibility = Visibility.Hidden };
            btnDisconnect.Click += btnDisconnect_Click;

            btnHome = new Button { Name = "btnHome", Content = "HOME" };
            btnHome.Click += btnHome_Click;
            btnInventory = new Button { Name = "btnInventory", Content = "INVENTORY" };
            btnInventory.Click += btnInventory_Click;
            btnOpenConfig = new Button { Name = "btnOpenConfig", Content = "SETTINGS" };
            btnOpenConfig.Click += btnOpenConfig_Click;
            btnPricelist = new Button { Name = "btnPricelist", Content = "PRICELIST" };
            btnPricelist.Click += btnPricelist_Click;
            pnlLinks = new StackPanel { Name = "pnlLinks", Orientation = Orientation.Horizontal };
            AddChildren(pnlLinks, btnHome, btnInventory, btnOpenConfig, btnPricelist);

            // roast timing
            txtTimeCool = new TextBlock { Name = "txtTimeCool", Text = "00:00", FontSize = 18 };
            txtTimeDev = new TextBlock { Name = "txtTimeDev", Text = "00:00", FontSize = 18 };
            txtTime2 = new TextBlock { Name = "txtTime2", Text = "00:00", FontSize = 18 };
            txtTime1 = new TextBlock { Name = "txtTime1", Text = "00:00", FontSize = 18 };
            txtPrefDryend = new TextBlock { Name = "txtPrefDryend" };
            txtPrefCrack1 = new TextBlock { Name = "txtPrefCrack1" };
            txtTimeDryend = new TextBlock { Name = "txtTimeDryend", Text = "00:00", FontSize = 18 };
            txtTimeCrack1 = new TextBlock { Name = "txtTimeCrack1", Text = "00:00", FontSize = 18 };

            txtAiLang = new TextBlock { Name = "txtAiLang", Text = "EN" };
            btnAiLang = new Button { Name = "btnAiLang", Content = txtAiLang };
            btnAiLang.Click += btnAiLang_Click;

            canMain = new Canvas { Name = "canMain", Height = 30, ClipToBounds = true };
            txtNotif = new TextBlock { Name = "txtNotif", FontSize = 14 };
            Canvas.SetTop(txtNotif, 7);
            canMain.Children.Add(txtNotif); // Scroll() menggerakkan Canvas.Top/Left txtNotif di dalam canMain

            // roast information
            txtSingleorigin = new TextBlock { Name = "txtSingleorigin", Text = "-" };
            txtCap = new TextBlock { Name = "txtCap", Text = "-" };
            txtChargeTemp = new TextBlock { Name = "txtChargeTemp", Text = "-" };
            txtDropTemp = new TextBlock { Name = "txtDropTemp", Text = "-" };
            txtDuration = new TextBlock { Name = "txtDuration", Text = "-" };
            txtDevelop = new TextBlock { Name = "txtDevelop", Text = "-" };
            txtOperator = new TextBlock { Name = "txtOperator", Text = "-" };
            txtType = new TextBlock { Name = "txtType", Text = "-" };
            txtET = new TextBlock { Name = "txtET", Text = "0", FontSize = 32, FontWeight = FontWeights.Bold };
            txtBT = new TextBlock { Name = "txtBT", Text = "0", FontSize = 32, FontWeight = FontWeights.Bold };
            txtROR = new TextBlock { Name = "txtROR", Text = "0", FontSize = 32, FontWeight = FontWeights.Bold };

            lblExtraInput1 = new TextBlock { Name = "lblExtraInput1" };
            txtExtraInput1 = new TextBlock { Name = "txtExtraInput1" };
            panExtraInput1 = new StackPanel { Name = "panExtraInput1" };
            AddChildren(panExtraInput1, lblExtraInput1, txtExtraInput1);
            lblExtraInput2 = new TextBlock { Name = "lblExtraInput2" };
            txtExtraInput2 = new TextBlock { Name = "txtExtraInput2" };
            panExtraInput2 = new StackPanel { Name = "panExtraInput2" };
            AddChildren(panExtraInput2, lblExtraInput2, txtExtraInput2);
            lblExtraInput3 = new TextBlock { Name = "lblExtraInput3" };
            txtExtraInput3 = new TextBlock { Name = "txtExtraInput3" };
            panExtraInput3 = new StackPanel { Name = "panExtraInput3" };
            AddChildren(panExtraInput3, lblExtraInput3, txtExtraInput3);
            lblExtraInput4 = new TextBlock { Name = "lblExtraInput4" };
            txtExtraInput4 = new TextBlock { Name = "txtExtraInput4" };
            panExtraInput4 = new StackPanel { Name = "panExtraInput4" };
            AddChildren(panExtraInput4, lblExtraInput4, txtExtraInput4);

            btnReset = new Button { Name = "btnReset", Content = "RESET", Margin = new Thickness(0, 8, 0, 0) };
            btnReset.Click += btnReset_Click;

            // actuator buttons: SetDigLogo membaca img.Source, jadi setiap saklar mulai dari tog_off
            var togOff = new BitmapImage(new System.Uri("pack://application:,,,/icon/tog_off.png"));
            imgBurner = new Image { Name = "imgBurner", Source = togOff, Width = 48, Height = 24 };
            btnBurner = new Button { Name = "btnBurner", Content = imgBurner };
            btnBurner.Click += btnBurner_Click;
            pnlBtnBurner = new DockPanel { Name = "pnlBtnBurner" };
            pnlBtnBurner.Children.Add(btnBurner);
            pnlBtnBurner.Children.Add(new TextBlock { Text = "BURNER", VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(8, 0, 0, 0) });

            imgCooling = new Image { Name = "imgCooling", Source = togOff, Width = 48, Height = 24 };
            btnCooling = new Button { Name = "btnCooling", Content = imgCooling };
            btnCooling.Click += btnCooling_Click;
            pnlBtnCooling = new DockPanel { Name = "pnlBtnCooling" };
            pnlBtnCooling.Children.Add(btnCooling);
            pnlBtnCooling.Children.Add(new TextBlock { Text = "COOLING", VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(8, 0, 0, 0) });

            imgAgitator = new Image { Name = "imgAgitator", Source = togOff, Width = 48, Height = 24 };
            btnAgitator = new Button { Name = "btnAgitator", Content = imgAgitator };
            btnAgitator.Click += btnAgitator_Click;
            pnlBtnAgitator = new DockPanel { Name = "pnlBtnAgitator" };
            pnlBtnAgitator.Children.Add(btnAgitator);
            pnlBtnAgitator.Children.Add(new TextBlock { Text = "AGITATOR", VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(8, 0, 0, 0) });

            imgLamp = new Image { Name = "imgLamp", Source = togOff, Width = 48, Height = 24 };
            btnLamp = new Button { Name = "btnLamp", Content = imgLamp };
            btnLamp.Click += btnLamp_Click;
            pnlBtnLamp = new DockPanel { Name = "pnlBtnLamp" };
            pnlBtnLamp.Children.Add(btnLamp);
            pnlBtnLamp.Children.Add(new TextBlock { Text = "LAMP", VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(8, 0, 0, 0) });

            imgHopper = new Image { Name = "imgHopper", Source = togOff, Width = 48, Height = 24 };
            btnHopper = new Button { Name = "btnHopper", Content = imgHopper };
            btnHopper.Click += btnHopper_Click;
            pnlBtnHopper = new DockPanel { Name = "pnlBtnHopper" };
            pnlBtnHopper.Children.Add(btnHopper);
            pnlBtnHopper.Children.Add(new TextBlock { Text = "FLAP HOPPER", VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(8, 0, 0, 0) });

            imgDrum = new Image { Name = "imgDrum", Source = togOff, Width = 48, Height = 24 };
            btnDrum = new Button { Name = "btnDrum", Content = imgDrum };
            btnDrum.Click += btnDrum_Click;
            pnlBtnDrum = new DockPanel { Name = "pnlBtnDrum" };
            pnlBtnDrum.Children.Add(btnDrum);
            pnlBtnDrum.Children.Add(new TextBlock { Text = "DRUM DOOR", VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(8, 0, 0, 0) });

            imgFlap = new Image { Name = "imgFlap", Source = togOff, Width = 48, Height = 24 };
            btnFlap = new Button { Name = "btnFlap", Content = imgFlap };
            btnFlap.Click += btnFlap_Click;
            pnlBtnFlap = new DockPanel { Name = "pnlBtnFlap" };
            pnlBtnFlap.Children.Add(btnFlap);
            pnlBtnFlap.Children.Add(new TextBlock { Text = "FLAP COOLER", VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(8, 0, 0, 0) });

            pnlButton = new StackPanel { Name = "pnlButton", IsEnabled = false };
            AddChildren(pnlButton, pnlBtnBurner, pnlBtnCooling, pnlBtnAgitator, pnlBtnLamp, pnlBtnHopper, pnlBtnDrum, pnlBtnFlap);

            // progress charts
            SerProg = new RowSeries { Name = "SerProg" };
            secProg = new AxisSection { Name = "secProg", Fill = new SolidColorBrush(Color.FromArgb(0x30, 0, 0, 0)) };
            txtProg1 = new VisualElement { Name = "txtProg1", UIElement = new TextBlock { Text = "Drying", FontSize = 11 } };
            txtProg2 = new VisualElement { Name = "txtProg2", UIElement = new TextBlock { Text = "Maillard", FontSize = 11 } };
            txtProg3 = new VisualElement { Name = "txtProg3", UIElement = new TextBlock { Text = "Development", FontSize = 11 } };
            var chartProg = new CartesianChart
            {
                Series = new SeriesCollection { SerProg },
                AxisX = new AxesCollection { new Axis { MinValue = 0, MaxValue = 17, ShowLabels = false, Sections = new SectionsCollection { secProg } } },
                AxisY = new AxesCollection { new Axis { MinValue = -1, MaxValue = 1, ShowLabels = false } },
                VisualElements = new VisualElementsCollection { txtProg1, txtProg2, txtProg3 }
            };
            grdTopChart1 = new Grid { Name = "grdTopChart1", Height = 28 };
            grdTopChart1.Children.Add(chartProg);

            secProg1 = new AxisSection { Name = "secProg1", Fill = new SolidColorBrush(Color.FromArgb(0x40, 0xFF, 0xD5, 0x4F)) };
            secProg2 = new AxisSection { Name = "secProg2", Fill = new SolidColorBrush(Color.FromArgb(0x40, 0xFF, 0x8A, 0x65)) };
            secProg3 = new AxisSection { Name = "secProg3", Fill = new SolidColorBrush(Color.FromArgb(0x40, 0x8D, 0x6E, 0x63)) };
            txtMin1 = new TextBlock { Name = "txtMin1" };
            txtPer1 = new TextBlock { Name = "txtPer1" };
            visProg1 = new VisualElement { Name = "visProg1", UIElement = NewStack(txtMin1, txtPer1) };
            txtMin2 = new TextBlock { Name = "txtMin2" };
            txtPer2 = new TextBlock { Name = "txtPer2" };
            visProg2 = new VisualElement { Name = "visProg2", UIElement = NewStack(txtMin2, txtPer2) };
            txtMin3 = new TextBlock { Name = "txtMin3" };
            txtPer3 = new TextBlock { Name = "txtPer3" };
            visProg3 = new VisualElement { Name = "visProg3", UIElement = NewStack(txtMin3, txtPer3) };
            var chartPhases = new CartesianChart
            {
                AxisX = new AxesCollection { new Axis { MinValue = 0, MaxValue = 17, ShowLabels = false, Sections = new SectionsCollection { secProg1, secProg2, secProg3 } } },
                AxisY = new AxesCollection { new Axis { MinValue = -1, MaxValue = 1, ShowLabels = false } },
                VisualElements = new VisualElementsCollection { visProg1, visProg2, visProg3 }
            };
            grdTopChart2 = new Grid { Name = "grdTopChart2", Height = 40 };
            grdTopChart2.Children.Add(chartPhases);

            // roast event buttons
            btnCharge = new Button { Name = "btnCharge", Content = "CHARGE", IsEnabled = false, Height = 40, Margin = new Thickness(2) };
            Grid.SetColumn(btnCharge, 0);
            btnCharge.Click += btnCharge_Click;
            btnDryEnd = new Button { Name = "btnDryEnd", Content = "DRY END", IsEnabled = false, Height = 40, Margin = new Thickness(2) };
            Grid.SetColumn(btnDryEnd, 1);
            btnDryEnd.Click += btnDryEnd_Click;
            btnCrack1 = new Button { Name = "btnCrack1", Content = "1ST CRACK", IsEnabled = false, Height = 40, Margin = new Thickness(2) };
            Grid.SetColumn(btnCrack1, 2);
            btnCrack1.Click += btnCrack1_Click;
            btnCrack2 = new Button { Name = "btnCrack2", Content = "2ND CRACK", IsEnabled = false, Height = 40, Margin = new Thickness(2) };
            Grid.SetColumn(btnCrack2, 3);
            btnCrack2.Click += btnCrack2_Click;
            btnDrop = new Button { Name = "btnDrop", Content = "DROP", IsEnabled = false, Height = 40, Margin = new Thickness(2) };
            Grid.SetColumn(btnDrop, 4);
            btnDrop.Click += btnDrop_Click;
            pnlEvent = new Grid { Name = "pnlEvent" };
            for (int i = 0; i < 5; i++) pnlEvent.ColumnDefinitions.Add(new ColumnDefinition());
            AddChildren(pnlEvent, btnCharge, btnDryEnd, btnCrack1, btnCrack2, btnDrop);

            // main chart
            SerRORb = new LineSeries { Name = "SerRORb", ScalesYAt = 1 };
            SerBTb = new LineSeries { Name = "SerBTb" };
            SerETb = new LineSeries { Name = "SerETb" };
            SerBurnerb = new StepLineSeries { Name = "SerBurnerb" };
            SerDamperb = new StepLineSeries { Name = "SerDamperb" };
            SerDrumb = new StepLineSeries { Name = "SerDrumb" };
            serPredRor = new LineSeries { Name = "serPredRor", ScalesYAt = 1 };
            serPredBt = new LineSeries { Name = "serPredBt" };
            serPredEt = new LineSeries { Name = "serPredEt" };
            SerROR = new LineSeries { Name = "SerROR", ScalesYAt = 1 };
            SerBT = new LineSeries { Name = "SerBT" };
            SerET = new LineSeries { Name = "SerET" };
            SerBurner = new StepLineSeries { Name = "SerBurner" };
            SerDamper = new StepLineSeries { Name = "SerDamper" };
            SerDrum = new StepLineSeries { Name = "SerDrum" };

            sepChartX = new LiveCharts.Wpf.Separator { Name = "sepChartX" };
            axisX = new Axis { Name = "axisX", Separator = sepChartX, MinValue = 0, MaxValue = 17 };
            sepChartY = new LiveCharts.Wpf.Separator { Name = "sepChartY" };
            axisY = new Axis { Name = "axisY", Separator = sepChartY, MinValue = 0, MaxValue = 250 };

            txtChargeValb = new TextBlock { Name = "txtChargeValb" };
            txtChargeTimeb = new TextBlock { Name = "txtChargeTimeb" };
            pnlChargeb = new StackPanel { Name = "pnlChargeb" };
            AddChildren(pnlChargeb, txtChargeValb, txtChargeTimeb);
            visChargeb = new VisualElement { Name = "visChargeb", UIElement = pnlChargeb };

            txtTPValb = new TextBlock { Name = "txtTPValb" };
            txtTPTimeb = new TextBlock { Name = "txtTPTimeb" };
            pnlTPb = new StackPanel { Name = "pnlTPb" };
            AddChildren(pnlTPb, txtTPValb, txtTPTimeb);
            visTPb = new VisualElement { Name = "visTPb", UIElement = pnlTPb };

            txtDryEndValb = new TextBlock { Name = "txtDryEndValb" };
            txtDryEndTimeb = new TextBlock { Name = "txtDryEndTimeb" };
            pnlDryEndb = new StackPanel { Name = "pnlDryEndb" };
            AddChildren(pnlDryEndb, txtDryEndValb, txtDryEndTimeb);
            visDryEndb = new VisualElement { Name = "visDryEndb", UIElement = pnlDryEndb };

            lineDryend = new StackPanel { Name = "lineDryend", Width = 1, Height = 60, Background = Brushes.Gray };
            visLineDryend = new VisualElement { Name = "visLineDryend", UIElement = lineDryend };

            txtCrack1Valb = new TextBlock { Name = "txtCrack1Valb" };
            txtCrack1Timeb = new TextBlock { Name = "txtCrack1Timeb" };
            pnlCrack1b = new StackPanel { Name = "pnlCrack1b" };
            AddChildren(pnlCrack1b, txtCrack1Valb, txtCrack1Timeb);
            visCrack1b = new VisualElement { Name = "visCrack1b", UIElement = pnlCrack1b };

            lineCrack1 = new StackPanel { Name = "lineCrack1", Width = 1, Height = 60, Background = Brushes.Gray };
            visLineCrack1 = new VisualElement { Name = "visLineCrack1", UIElement = lineCrack1 };

            txtCrack2Valb = new TextBlock { Name = "txtCrack2Valb" };
            txtCrack2Timeb = new TextBlock { Name = "txtCrack2Timeb" };
            pnlCrack2b = new StackPanel { Name = "pnlCrack2b" };
            AddChildren(pnlCrack2b, txtCrack2Valb, txtCrack2Timeb);
            visCrack2b = new VisualElement { Name = "visCrack2b", UIElement = pnlCrack2b };

            txtDropValb = new TextBlock { Name = "txtDropValb" };
            txtDropTimeb = new TextBlock { Name = "txtDropTimeb" };
            pnlDropb = new StackPanel { Name = "pnlDropb" };
            AddChildren(pnlDropb, txtDropValb, txtDropTimeb);
            visDropb = new VisualElement { Name = "visDropb", UIElement = pnlDropb };

            lineDrop = new StackPanel { Name = "lineDrop", Width = 1, Height = 60, Background = Brushes.Gray };
            visLineDrop = new VisualElement { Name = "visLineDrop", UIElement = lineDrop };

            txtEndCoolValb = new TextBlock { Name = "txtEndCoolValb" };
            txtEndCoolTimeb = new TextBlock { Name = "txtEndCoolTimeb" };
            pnlEndCoolb = new StackPanel { Name = "pnlEndCoolb" };
            AddChildren(pnlEndCoolb, txtEndCoolValb, txtEndCoolTimeb);
            visEndCoolb = new VisualElement { Name = "visEndCoolb", UIElement = pnlEndCoolb };

            txtChargeVal = new TextBlock { Name = "txtChargeVal" };
            txtChargeTime = new TextBlock { Name = "txtChargeTime" };
            pnlCharge = new StackPanel { Name = "pnlCharge" };
            AddChildren(pnlCharge, txtChargeVal, txtChargeTime);
            visCharge = new VisualElement { Name = "visCharge", UIElement = pnlCharge };

            txtTPVal = new TextBlock { Name = "txtTPVal" };
            txtTPTime = new TextBlock { Name = "txtTPTime" };
            pnlTP = new StackPanel { Name = "pnlTP" };
            AddChildren(pnlTP, txtTPVal, txtTPTime);
            visTP = new VisualElement { Name = "visTP", UIElement = pnlTP };

            txtDryEndVal = new TextBlock { Name = "txtDryEndVal" };
            txtDryEndTime = new TextBlock { Name = "txtDryEndTime" };
            pnlDryEnd = new StackPanel { Name = "pnlDryEnd" };
            AddChildren(pnlDryEnd, txtDryEndVal, txtDryEndTime);
            visDryEnd = new VisualElement { Name = "visDryEnd", UIElement = pnlDryEnd };

            txtCrack1Val = new TextBlock { Name = "txtCrack1Val" };
            txtCrack1Time = new TextBlock { Name = "txtCrack1Time" };
            pnlCrack1 = new StackPanel { Name = "pnlCrack1" };
            AddChildren(pnlCrack1, txtCrack1Val, txtCrack1Time);
            visCrack1 = new VisualElement { Name = "visCrack1", UIElement = pnlCrack1 };

            txtCrack2Val = new TextBlock { Name = "txtCrack2Val" };
            txtCrack2Time = new TextBlock { Name = "txtCrack2Time" };
            pnlCrack2 = new StackPanel { Name = "pnlCrack2" };
            AddChildren(pnlCrack2, txtCrack2Val, txtCrack2Time);
            visCrack2 = new VisualElement { Name = "visCrack2", UIElement = pnlCrack2 };

            txtDropVal = new TextBlock { Name = "txtDropVal" };
            txtDropTime = new TextBlock { Name = "txtDropTime" };
            pnlDrop = new StackPanel { Name = "pnlDrop" };
            AddChildren(pnlDrop, txtDropVal, txtDropTime);
            visDrop = new VisualElement { Name = "visDrop", UIElement = pnlDrop };

            txtEndCoolVal = new TextBlock { Name = "txtEndCoolVal" };
            txtEndCoolTime = new TextBlock { Name = "txtEndCoolTime" };
            pnlEndCool = new StackPanel { Name = "pnlEndCool" };
            AddChildren(pnlEndCool, txtEndCoolVal, txtEndCoolTime);
            visEndCool = new VisualElement { Name = "visEndCool", UIElement = pnlEndCool };

            rotate = new RotateTransform();
            predRotate = new Image { Name = "predRotate", RenderTransform = rotate };
            predDot = new System.Windows.Shapes.Ellipse { Name = "predDot", Width = 10, Height = 10, Fill = Brushes.Orange };
            txtVisPred = new TextBlock { Name = "txtVisPred", Margin = new Thickness(0, -28, 0, 0) };
            visPred = new Grid { Name = "visPred", Visibility = Visibility.Collapsed };
            AddChildren(visPred, predRotate, predDot, txtVisPred);
            visPred_ = new VisualElement { Name = "visPred_", UIElement = visPred };

            txtDeg1 = new TextBlock { Name = "txtDeg1" };
            txtRor1 = new TextBlock { Name = "txtRor1" };
            visDeg1 = new VisualElement { Name = "visDeg1", UIElement = NewStack(txtDeg1, txtRor1) };
            txtDeg2 = new TextBlock { Name = "txtDeg2" };
            txtRor2 = new TextBlock { Name = "txtRor2" };
            visDeg2 = new VisualElement { Name = "visDeg2", UIElement = NewStack(txtDeg2, txtRor2) };
            txtDeg3 = new TextBlock { Name = "txtDeg3" };
            txtRor3 = new TextBlock { Name = "txtRor3" };
            visDeg3 = new VisualElement { Name = "visDeg3", UIElement = NewStack(txtDeg3, txtRor3) };

            Mychart = new CartesianChart
            {
                Name = "Mychart",
                Series = new SeriesCollection
                {
                    SerRORb, SerBTb, SerETb, SerBurnerb, SerDamperb, SerDrumb,
                    serPredRor, serPredBt, serPredEt,
                    SerROR, SerBT, SerET, SerBurner, SerDamper, SerDrum
                },
                AxisX = new AxesCollection { axisX },
                AxisY = new AxesCollection { axisY, new Axis { Name = "axisRor", MinValue = -60, MaxValue = 60 } }, // AxisY[1]: RoR (°C/min)
                VisualElements = new VisualElementsCollection
                {
                    visChargeb, visTPb, visDryEndb, visLineDryend, visCrack1b, visLineCrack1, visCrack2b, visDropb, visLineDrop, visEndCoolb,
                    visCharge, visTP, visDryEnd, visCrack1, visCrack2, visDrop, visEndCool,
                    visPred_, visDeg1, visDeg2, visDeg3
                }
            };
            Mychart.MouseMove += Mychart_MouseMove;
            Mychart.MouseEnter += Mychart_MouseEnter;
            Mychart.MouseLeave += Mychart_MouseLeave;

            CrosshairCanvas = new Canvas { Name = "CrosshairCanvas", Visibility = Visibility.Collapsed, IsHitTestVisible = false };
            ChartContainerGrid = new Grid { Name = "ChartContainerGrid" };
            AddChildren(ChartContainerGrid, Mychart, CrosshairCanvas);

            // batch properties
            txtPropDate = new TextBlock { Name = "txtPropDate" };
            txtPropBatch = new TextBlock { Name = "txtPropBatch" };
            txtPropBeans = new TextBlock { Name = "txtPropBeans" };
            txtPropCrop = new TextBlock { Name = "txtPropCrop" };
            txtPropWeight = new TextBlock { Name = "txtPropWeight" };
            txtPropVolume = new TextBlock { Name = "txtPropVolume" };
            txtPropDensity = new TextBlock { Name = "txtPropDensity" };
            txtPropMoisture = new TextBlock { Name = "txtPropMoisture" };
            txtPropColor = new TextBlock { Name = "txtPropColor" };
            txtPropOrganization = new TextBlock { Name = "txtPropOrganization" };
            txtPropOperator = new TextBlock { Name = "txtPropOperator" };
            txtPropMachine = new TextBlock { Name = "txtPropMachine" };
            txtPropModel = new TextBlock { Name = "txtPropModel" };
            txtPropHeating = new TextBlock { Name = "txtPropHeating" };
            txtPropPressure = new TextBlock { Name = "txtPropPressure" };
            txtPropSpeed = new TextBlock { Name = "txtPropSpeed" };
            txtPropNote = new TextBlock { Name = "txtPropNote" };
            angleBtnProp = new RotateTransform();
            btnShowProp = new Button { Name = "btnShowProp", RenderTransform = angleBtnProp, RenderTransformOrigin = new Point(0.5, 0.5), Content = "◀", Width = 28, Visibility = Visibility.Collapsed };
            btnShowProp.Click += btnShowProp_Click;
            var pnlPropContent = NewStack(
                Labeled("Date", txtPropDate), Labeled("Batch", txtPropBatch), Labeled("Beans", txtPropBeans), Labeled("Crop", txtPropCrop),
                Labeled("Weight", txtPropWeight), Labeled("Volume", txtPropVolume), Labeled("Density", txtPropDensity),
                Labeled("Moisture", txtPropMoisture), Labeled("Color", txtPropColor), Labeled("Organization", txtPropOrganization),
                Labeled("Operator", txtPropOperator), Labeled("Machine", txtPropMachine), Labeled("Model", txtPropModel),
                Labeled("Heating", txtPropHeating), Labeled("Pressure", txtPropPressure), Labeled("Speed", txtPropSpeed), Labeled("Note", txtPropNote));
            txtPropNote.TextWrapping = TextWrapping.Wrap;
            pnlPropb = new MaterialDesignThemes.Wpf.ColorZone
            {
                Name = "pnlPropb", Content = pnlPropContent, Width = 240, Padding = new Thickness(8), Visibility = Visibility.Collapsed,
                Background = new SolidColorBrush(Color.FromArgb(0xE0, 0x30, 0x30, 0x30)), Foreground = Brushes.White
            };

            // logo
            mnuHideLogo = new MenuItem { Name = "mnuHideLogo" };
            mnuHideLogo.Click += mnuHideLogo_Click;
            mnuShowLogo = new MenuItem { Name = "mnuShowLogo" };
            mnuShowLogo.Click += mnuShowLogo_Click;
            mnuResetLogo = new MenuItem { Name = "mnuResetLogo" };
            mnuResetLogo.Click += mnuResetLogo_Click;
            var mnuLogo = new ContextMenu();
            mnuLogo.Items.Add(mnuHideLogo);
            mnuLogo.Items.Add(mnuShowLogo);
            mnuLogo.Items.Add(mnuResetLogo);

            imgLogo = new Image { Name = "imgLogo" };
            txtYourLogo = new TextBlock { Name = "txtYourLogo", Text = "YOUR LOGO", FontSize = 18, FontWeight = FontWeights.Bold, VerticalAlignment = VerticalAlignment.Center };
            grdYourLogo = new Grid { Name = "grdYourLogo" };
            grdYourLogo.Children.Add(txtYourLogo);
            btnImgLogo = new Button { Name = "btnImgLogo", Background = Brushes.Transparent, BorderThickness = new Thickness(0), ToolTip = "Change logo" };
            btnImgLogo.Click += mnuChangeLogo_Click;
            mnuHideLogo.Header = "Hide logo";
            mnuShowLogo.Header = "Show logo";
            mnuResetLogo.Header = "Reset logo";
            grdLogo = new Grid { Name = "grdLogo", ContextMenu = mnuLogo, Width = 140, Height = 40 };
            AddChildren(grdLogo, imgLogo, grdYourLogo, btnImgLogo);

            angleBtnLogo = new RotateTransform();
            btnShowLogo = new Button { Name = "btnShowLogo", RenderTransform = angleBtnLogo, RenderTransformOrigin = new Point(0.5, 0.5), Content = "◀", Width = 28 };
            btnShowLogo.Click += btnShowLogo_Click;
            AddChildren(pnlLogo, grdLogo, btnShowLogo);

            // indicators
            borBuzzOff = new Border { Name = "borBuzzOff", Child = Indicator("BUZZER"), Background = Brushes.DimGray };
            borBuzzOn = new Border { Name = "borBuzzOn", Child = Indicator("BUZZER"), Background = Brushes.OrangeRed, Visibility = Visibility.Collapsed };
            pnlBuzzer = new StackPanel { Name = "pnlBuzzer", Visibility = Visibility.Collapsed };
            AddChildren(pnlBuzzer, borBuzzOff, borBuzzOn);

            borWarnOn = new Border { Name = "borWarnOn", Child = Indicator("WARNING"), Background = Brushes.Red, Visibility = Visibility.Collapsed };
            borWarnOff = new Border { Name = "borWarnOff", Child = Indicator("WARNING"), Background = Brushes.DimGray };
            pnlWarning = new StackPanel { Name = "pnlWarning", Visibility = Visibility.Collapsed };
            AddChildren(pnlWarning, borWarnOn, borWarnOff);

            txtMachine = new TextBlock { Name = "txtMachine", FontWeight = FontWeights.Bold, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(8, 0, 8, 0) };

            // analog sliders
            lblAna4 = new TextBlock { Name = "lblAna4" };
            borLblBurner = new Border { Name = "borLblBurner", Child = lblAna4 };
            borLblBurner.SizeChanged += lblBurner_SizeChanged;
            txtAna4 = new TextBlock { Name = "txtAna4" };
            sldAna4 = new Slider { Name = "sldAna4" };
            sldAna4.PreviewMouseDown += sldAna4_PreviewMouseDown;
            sldAna4.PreviewMouseUp += sldAna4_PreviewMouseUp;
            pnlAna4 = new DockPanel { Name = "pnlAna4", Margin = new Thickness(0, 4, 0, 4) };
            borLblBurner.Width = 90;
            txtAna4.Width = 40;
            txtAna4.TextAlignment = TextAlignment.Right;
            DockPanel.SetDock(txtAna4, Dock.Right);
            AddChildren(pnlAna4, borLblBurner, txtAna4, sldAna4);

            lblAna3 = new TextBlock { Name = "lblAna3" };
            borLblDamper = new Border { Name = "borLblDamper", Child = lblAna3 };
            borLblDamper.SizeChanged += lblDamper_SizeChanged;
            txtAna3 = new TextBlock { Name = "txtAna3" };
            sldAna3 = new Slider { Name = "sldAna3" };
            sldAna3.PreviewMouseDown += sldAna3_PreviewMouseDown;
            sldAna3.PreviewMouseUp += sldAna3_PreviewMouseUp;
            pnlAna3 = new DockPanel { Name = "pnlAna3", Margin = new Thickness(0, 4, 0, 4) };
            borLblDamper.Width = 90;
            txtAna3.Width = 40;
            txtAna3.TextAlignment = TextAlignment.Right;
            DockPanel.SetDock(txtAna3, Dock.Right);
            AddChildren(pnlAna3, borLblDamper, txtAna3, sldAna3);

            lblAna2 = new TextBlock { Name = "lblAna2" };
            borLblSvBt = new Border { Name = "borLblSvBt", Child = lblAna2 };
            txtAna2 = new TextBlock { Name = "txtAna2" };
            sldAna2 = new Slider { Name = "sldAna2" };
            sldAna2.PreviewMouseDown += sldAna2_PreviewMouseDown;
            sldAna2.PreviewMouseUp += sldAna2_PreviewMouseUp;
            pnlAna2 = new DockPanel { Name = "pnlAna2", Margin = new Thickness(0, 4, 0, 4) };
            borLblSvBt.Width = 90;
            txtAna2.Width = 40;
            txtAna2.TextAlignment = TextAlignment.Right;
            DockPanel.SetDock(txtAna2, Dock.Right);
            AddChildren(pnlAna2, borLblSvBt, txtAna2, sldAna2);

            lblAna1 = new TextBlock { Name = "lblAna1" };
            borLblSvEt = new Border { Name = "borLblSvEt", Child = lblAna1 };
            txtAna1 = new TextBlock { Name = "txtAna1" };
            sldAna1 = new Slider { Name = "sldAna1" };
            sldAna1.PreviewMouseDown += sldAna1_PreviewMouseDown;
            sldAna1.PreviewMouseUp += sldAna1_PreviewMouseUp;
            pnlAna1 = new DockPanel { Name = "pnlAna1", Margin = new Thickness(0, 4, 0, 4) };
            borLblSvEt.Width = 90;
            txtAna1.Width = 40;
            txtAna1.TextAlignment = TextAlignment.Right;
            DockPanel.SetDock(txtAna1, Dock.Right);
            AddChildren(pnlAna1, borLblSvEt, txtAna1, sldAna1);

            pnlSlider = new Grid { Name = "pnlSlider", IsEnabled = false };
            AddChildren(pnlSlider, pnlAna4, pnlAna3, pnlAna2, pnlAna1);
            for (int i = 0; i < 4; i++)
            {
                pnlSlider.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                Grid.SetRow(pnlSlider.Children[i], i);
            }

            // side menu
            btnMenuHide = new Button { Name = "btnMenuHide", Content = "☰", Width = 40, HorizontalAlignment = HorizontalAlignment.Left };
            btnMenuHide.Click += btnMenuHide_Click;
            txtVersion = new TextBlock { Name = "txtVersion", Margin = new Thickness(8) };
            lsvMenu = new ListView { Name = "lsvMenu", Background = Brushes.Transparent, Foreground = Brushes.White, BorderThickness = new Thickness(0) };
            // urutan dipakai lsvMenu_SelectionChanged dan Ctrl+N/O/S
            foreach (var item in new[] { "NEW", "OPEN", "SAVE", "SETTINGS", "SUPPORT", "TUTORIAL", "HELP", "PRICELIST" })
                lsvMenu.Items.Add(item);
            lsvMenu.SelectionChanged += lsvMenu_SelectionChanged;
            lsvSampleLog = new ListView { Name = "lsvSampleLog", Background = Brushes.Transparent, BorderThickness = new Thickness(0) };
            lsvSampleLog.SelectionChanged += lsvSampleLog_SelectionChanged;
            lsvRecent = new ListView { Name = "lsvRecent", Background = Brushes.Transparent, BorderThickness = new Thickness(0) };
            lsvRecent.SelectionChanged += lsvRecent_SelectionChanged;
            Toggle = new System.Windows.Controls.Primitives.ToggleButton { Name = "Toggle", Content = "DARK THEME" };
            Toggle.Checked += Toggle_Checked;
            Toggle.Unchecked += Toggle_Unchecked;
            btnAppstore = new Button { Name = "btnAppstore", Content = "APP STORE" };
            btnAppstore.Click += btnAppstore_Click;
            btnGplay = new Button { Name = "btnGplay", Content = "GOOGLE PLAY" };
            btnGplay.Click += btnGplay_Click;
            grdMenu = new Grid { Name = "grdMenu", Visibility = Visibility.Collapsed };
            var pnlMenu = NewStack(btnMenuHide, txtVersion, lsvMenu, MenuHeader("SAMPLE LOG"), lsvSampleLog, MenuHeader("RECENT"), lsvRecent, Toggle, btnAppstore, btnGplay);
            var links = new (string Caption, RoutedEventHandler Click)[]
            {
                ("ROASTER SITE", btnLinkNor_Click), ("VENDOR SITE", btnLinkHome_Click), ("CHECK UPDATE", btnLinkCek_Click), ("HELP", btnLinkHelp_Click)
            };
            for (int i = 0; i < 4; i++)
            {
                var btnLink = new Button { Content = links[i].Caption };
                btnLink.Click += links[i].Click;
                pnlMenu.Children.Add(btnLink);
            }
            var borMenu = new Border
            {
                Width = 300, Padding = new Thickness(8), Background = new SolidColorBrush(Color.FromRgb(0x20, 0x20, 0x20)),
                Child = new ScrollViewer { Content = pnlMenu, Foreground = Brushes.White, VerticalScrollBarVisibility = ScrollBarVisibility.Auto }
            };

            // klik di luar menu menutup menu
            pnlSideMenu = new DockPanel { Name = "pnlSideMenu", Background = new SolidColorBrush(Color.FromArgb(0x80, 0, 0, 0)) };
            pnlSideMenu.MouseDown += pnlSideMenu_MouseDown;
            grdMenu.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grdMenu.ColumnDefinitions.Add(new ColumnDefinition());
            Grid.SetColumn(pnlSideMenu, 1);
            AddChildren(grdMenu, borMenu, pnlSideMenu);

            // licence agreement
            btnOkEula = new Button { Name = "btnOkEula", Content = "OK", Width = 100, IsEnabled = false, HorizontalAlignment = HorizontalAlignment.Right };
            btnOkEula.Click += btnOkEula_Click;
            chkAgree = new CheckBox { Name = "chkAgree", Content = "I have read and agree to the License Agreement", Foreground = Brushes.White, Margin = new Thickness(0, 8, 0, 8) };
            chkAgree.Checked += chkAgree_Checked;
            chkAgree.Unchecked += chkAgree_Unchecked;
            txtEula = new TextBox
            {
                Name = "txtEula", IsReadOnly = true, TextWrapping = TextWrapping.Wrap, Height = 400,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto
            };
            grdEula = new Grid { Name = "grdEula", Visibility = Visibility.Collapsed, Background = new SolidColorBrush(Color.FromArgb(0xC0, 0, 0, 0)) };
            grdEula.Children.Add(new Border
            {
                Width = 640, Padding = new Thickness(16), VerticalAlignment = VerticalAlignment.Center,
                Background = new SolidColorBrush(Color.FromRgb(0x30, 0x30, 0x30)),
                Child = NewStack(new TextBlock { Text = "LICENSE AGREEMENT", FontSize = 18, FontWeight = FontWeights.Bold, Foreground = Brushes.White, Margin = new Thickness(0, 0, 0, 8) },
                                                            txtEula, chkAgree, btnOkEula)
            });

            // layout: top bar, ticker, then readouts | charts | switches and sliders; menu and licence cover the window
            Title = "DORVOLOR Ai+ - Roast Log";
            Width = 1366;
            Height = 800;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;

            var btnCapture = new Button { Content = "CAPTURE" };
            btnCapture.Click += btnCapture_Click;
            var topBar = new DockPanel { Margin = new Thickness(4) };
            var pnlTopRight = new StackPanel { Orientation = Orientation.Horizontal };
            AddChildren(pnlTopRight, pnlBuzzer, pnlWarning, pnlLinks, btnCapture);
            DockPanel.SetDock(pnlTopRight, Dock.Right);
            AddChildren(topBar, pnlTopRight, btnMenuShow, pnlLogo,
                Overlap(btnConnect, btnDisconnect), Overlap(btnStart, btnStop), Overlap(btnAutoEvents, btnAutoEventsRun),
                btnAiLang, txtMachine);
            foreach (FrameworkElement child in topBar.Children) DockPanel.SetDock(child, child == pnlTopRight ? Dock.Right : Dock.Left);
            foreach (var panel in new Panel[] { pnlTopRight, pnlLinks })
                foreach (FrameworkElement child in panel.Children) child.Margin = new Thickness(2, 0, 2, 0);

            var pnlLeft = NewStack(
                Labeled("BT", txtBT), Labeled("ET", txtET), Labeled("RoR", txtROR),
                Labeled("PREHEAT", txtTime1), Labeled("ROAST", txtTime2), Labeled("DEVELOP", txtTimeDev), Labeled("COOLING", txtTimeCool),
                Labeled("DRY END", NewStack(txtPrefDryend, txtTimeDryend)), Labeled("1ST CRACK", NewStack(txtPrefCrack1, txtTimeCrack1)),
                panExtraInput1, panExtraInput2, panExtraInput3, panExtraInput4,
                Labeled("BEANS", txtSingleorigin), Labeled("WEIGHT", txtCap), Labeled("CHARGE TEMP", txtChargeTemp), Labeled("DROP TEMP", txtDropTemp),
                Labeled("DURATION", txtDuration), Labeled("DEVELOPMENT", txtDevelop), Labeled("OPERATOR", txtOperator), Labeled("MODEL", txtType));
            pnlLeft.Margin = new Thickness(8);
            foreach (var pan in new[] { panExtraInput1, panExtraInput2, panExtraInput3, panExtraInput4 }) pan.Margin = new Thickness(0, 4, 0, 4);

            // chart area: phase charts, main chart with the properties panel over its right side, event buttons
            var grdCenter = new Grid();
            foreach (var h in new[] { GridLength.Auto, GridLength.Auto, new GridLength(1, GridUnitType.Star), GridLength.Auto })
                grdCenter.RowDefinitions.Add(new RowDefinition { Height = h });
            pnlPropb.HorizontalAlignment = HorizontalAlignment.Right;
            btnShowProp.HorizontalAlignment = HorizontalAlignment.Right;
            btnShowProp.VerticalAlignment = VerticalAlignment.Top;
            AddChildren(grdCenter, grdTopChart1, grdTopChart2, ChartContainerGrid, pnlPropb, btnShowProp, pnlEvent);
            Grid.SetRow(grdTopChart2, 1);
            foreach (var e in new UIElement[] { ChartContainerGrid, pnlPropb, btnShowProp }) Grid.SetRow(e, 2);
            Grid.SetRow(pnlEvent, 3);

            var pnlRight = NewStack(pnlButton, pnlSlider, btnReset);
            pnlRight.Margin = new Thickness(8);
            foreach (FrameworkElement sw in pnlButton.Children) sw.Margin = new Thickness(0, 2, 0, 2);

            var grdMain = new Grid();
            grdMain.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(230) });
            grdMain.ColumnDefinitions.Add(new ColumnDefinition());
            grdMain.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(280) });
            AddChildren(grdMain, new ScrollViewer { Content = pnlLeft, VerticalScrollBarVisibility = ScrollBarVisibility.Auto }, grdCenter, pnlRight);
            Grid.SetColumn(grdCenter, 1);
            Grid.SetColumn(pnlRight, 2);

            root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            root.RowDefinitions.Add(new RowDefinition());
            AddChildren(root, topBar, canMain, grdMain, grdMenu, grdEula);
            Grid.SetRow(canMain, 1);
            Grid.SetRow(grdMain, 2);
            foreach (var overlay in new UIElement[] { grdMenu, grdEula }) Grid.SetRowSpan(overlay, 3);

            Content = root;
        }

        /// <summary>
        /// Adds children in argument order. Order matters: in a Grid, later children draw on top,
        /// and callers index Children by position. With no arguments nothing is added.
        /// </summary>
        private static void AddChildren(Panel panel, params UIElement[] children)
        {
            foreach (var child in children)
            {
                panel.Children.Add(child);
            }
        }

        /// <summary>
        /// A new StackPanel keeps the default vertical orientation, so children stack top to bottom
        /// in argument order.
        /// </summary>
        private static StackPanel NewStack(params UIElement[] children)
        {
            var panel = new StackPanel();
            AddChildren(panel, children);
            return panel;
        }

        // caption on the left, the element beside it
        private static DockPanel Labeled(string caption, UIElement element)
        {
            // The caption docks left by default with a fixed width of 90. The DockPanel fills its
            // last child, so the element takes the rest of the row.
            var panel = new DockPanel { Margin = new Thickness(0, 2, 0, 2) };
            AddChildren(panel, new TextBlock { Text = caption, Width = 90, Opacity = 0.7, VerticalAlignment = VerticalAlignment.Center }, element);
            return panel;
        }

        // two buttons in one place: the code shows one and hides the other
        private static Grid Overlap(UIElement first, UIElement second)
        {
            // Both elements share the single cell, and the second draws above the first. The
            // callers' second buttons start Hidden, which keeps their size in the cell while
            // showing only the first.
            var grid = new Grid { Margin = new Thickness(2, 0, 2, 0) };
            AddChildren(grid, first, second);
            return grid;
        }

        /// <summary>
        /// Returns a new TextBlock each call, because an element can have only one parent. That is
        /// why borBuzzOff and borBuzzOn each call it separately.
        /// </summary>
        private static TextBlock Indicator(string text) =>
            new TextBlock { Text = text, Foreground = Brushes.White, Margin = new Thickness(6, 2, 6, 2) };

        /// <summary>
        /// Bold caption with a wider top margin, used to separate the sample log and recent lists
        /// in the side menu.
        /// </summary>
        private static TextBlock MenuHeader(string text) =>
            new TextBlock { Text = text, FontWeight = FontWeights.Bold, Margin = new Thickness(8, 12, 0, 4) };
    }
}
