using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Net.Http;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Web.WebView2.Wpf;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using LiveCharts;
using LiveCharts.Wpf;           //the WPF assembly  
using LiveCharts.Defaults;      //for ObservableValue
using System.Windows.Automation.Peers;
using Microsoft.Win32;
using Microsoft.Web.WebView2.Core;

namespace DORVOLOR
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        internal Button btnMenuShow;
        internal StackPanel pnlLogo;
        internal Button btnStart;
        internal TextBlock txtBtnStart;
        internal Button btnStop;
        internal TextBlock txtBtnStop;
        internal Button btnAutoEvents;
        internal TextBlock txtBtnAutoEvent;
        internal Button btnAutoEventsRun;
        internal Button btnConnect;
        internal Button btnDisconnect;
        internal StackPanel pnlLinks;
        internal Button btnHome;
        internal Button btnInventory;
        internal Button btnOpenConfig;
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
        internal RowSeries SerProg;
        internal AxisSection secProg;
        internal VisualElement txtProg1;
        internal VisualElement txtProg2;
        internal VisualElement txtProg3;
        internal Grid grdTopChart2;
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
        internal VisualElement visPred_;
        internal Grid visPred;
        internal Image predRotate;
        internal RotateTransform rotate;
        internal System.Windows.Shapes.Ellipse myrect;
        internal TextBlock txtVisPred;
        internal Canvas CrosshairCanvas;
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
        internal RotateTransform angleBtnProp;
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
        internal StackPanel pnlBuzzer;
        internal Border borBuzzOff;
        internal Border borBuzzOn;
        internal StackPanel pnlWarning;
        internal Border borWarnOn;
        internal Border borWarnOff;
        internal TextBlock txtMachine;
        internal Grid pnlSlider;
        internal DockPanel pnlAna4;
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
        internal Grid grdEula;
        internal Button btnOkEula;
        internal CheckBox chkAgree;
        internal TextBox txtEula;

        public void InitializeComponent()
        {
            Loaded += Window_Loaded;
            Unloaded += Window_Unloaded;
            SizeChanged += Window_SizeChanged;

            var root = new Grid();

            // top bar
            btnMenuShow = new Button { Name = "btnMenuShow" };
            btnMenuShow.Click += btnMenuShow_Click;
            pnlLogo = new StackPanel { Name = "pnlLogo" };

            txtBtnStart = new TextBlock { Name = "txtBtnStart" };
            btnStart = new Button { Name = "btnStart", Content = txtBtnStart };
            btnStart.Click += btnStart_Click;

            txtBtnStop = new TextBlock { Name = "txtBtnStop" };
            btnStop = new Button { Name = "btnStop", Content = txtBtnStop };
            btnStop.Click += btnStop_Click;

            txtBtnAutoEvent = new TextBlock { Name = "txtBtnAutoEvent" };
            btnAutoEvents = new Button { Name = "btnAutoEvents", Content = txtBtnAutoEvent };
            btnAutoEvents.Click += btnAutoEvents_Click;
            btnAutoEventsRun = new Button { Name = "btnAutoEventsRun" };

            btnConnect = new Button { Name = "btnConnect" };
            btnConnect.Click += btnConnect_Click;
            btnDisconnect = new Button { Name = "btnDisconnect" };
            btnDisconnect.Click += btnDisconnect_Click;

            btnHome = new Button { Name = "btnHome" };
            btnHome.Click += btnHome_Click;
            btnInventory = new Button { Name = "btnInventory" };
            btnInventory.Click += btnInventory_Click;
            btnOpenConfig = new Button { Name = "btnOpenConfig" };
            btnOpenConfig.Click += btnOpenConfig_Click;
            pnlLinks = new StackPanel { Name = "pnlLinks" };
            AddChildren(pnlLinks, btnHome, btnInventory, btnOpenConfig);

            // roast timing
            txtTimeCool = new TextBlock { Name = "txtTimeCool" };
            txtTimeDev = new TextBlock { Name = "txtTimeDev" };
            txtTime2 = new TextBlock { Name = "txtTime2" };
            txtTime1 = new TextBlock { Name = "txtTime1" };
            txtPrefDryend = new TextBlock { Name = "txtPrefDryend" };
            txtPrefCrack1 = new TextBlock { Name = "txtPrefCrack1" };
            txtTimeDryend = new TextBlock { Name = "txtTimeDryend" };
            txtTimeCrack1 = new TextBlock { Name = "txtTimeCrack1" };

            txtAiLang = new TextBlock { Name = "txtAiLang" };
            btnAiLang = new Button { Name = "btnAiLang", Content = txtAiLang };
            btnAiLang.Click += btnAiLang_Click;

            canMain = new Canvas { Name = "canMain" };
            txtNotif = new TextBlock { Name = "txtNotif" };

            // roast information
            txtSingleorigin = new TextBlock { Name = "txtSingleorigin" };
            txtCap = new TextBlock { Name = "txtCap" };
            txtChargeTemp = new TextBlock { Name = "txtChargeTemp" };
            txtDropTemp = new TextBlock { Name = "txtDropTemp" };
            txtDuration = new TextBlock { Name = "txtDuration" };
            txtDevelop = new TextBlock { Name = "txtDevelop" };
            txtOperator = new TextBlock { Name = "txtOperator" };
            txtType = new TextBlock { Name = "txtType" };
            txtET = new TextBlock { Name = "txtET" };
            txtBT = new TextBlock { Name = "txtBT" };
            txtROR = new TextBlock { Name = "txtROR" };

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

            btnReset = new Button { Name = "btnReset" };
            btnReset.Click += btnReset_Click;

            // actuator buttons
            imgBurner = new Image { Name = "imgBurner" };
            btnBurner = new Button { Name = "btnBurner", Content = imgBurner };
            btnBurner.Click += btnBurner_Click;
            pnlBtnBurner = new DockPanel { Name = "pnlBtnBurner" };
            pnlBtnBurner.Children.Add(btnBurner);

            imgCooling = new Image { Name = "imgCooling" };
            btnCooling = new Button { Name = "btnCooling", Content = imgCooling };
            btnCooling.Click += btnCooling_Click;
            pnlBtnCooling = new DockPanel { Name = "pnlBtnCooling" };
            pnlBtnCooling.Children.Add(btnCooling);

            imgAgitator = new Image { Name = "imgAgitator" };
            btnAgitator = new Button { Name = "btnAgitator", Content = imgAgitator };
            btnAgitator.Click += btnAgitator_Click;
            pnlBtnAgitator = new DockPanel { Name = "pnlBtnAgitator" };
            pnlBtnAgitator.Children.Add(btnAgitator);

            imgLamp = new Image { Name = "imgLamp" };
            btnLamp = new Button { Name = "btnLamp", Content = imgLamp };
            btnLamp.Click += btnLamp_Click;
            pnlBtnLamp = new DockPanel { Name = "pnlBtnLamp" };
            pnlBtnLamp.Children.Add(btnLamp);

            imgHopper = new Image { Name = "imgHopper" };
            btnHopper = new Button { Name = "btnHopper", Content = imgHopper };
            btnHopper.Click += btnHopper_Click;
            pnlBtnHopper = new DockPanel { Name = "pnlBtnHopper" };
            pnlBtnHopper.Children.Add(btnHopper);

            imgDrum = new Image { Name = "imgDrum" };
            btnDrum = new Button { Name = "btnDrum", Content = imgDrum };
            btnDrum.Click += btnDrum_Click;
            pnlBtnDrum = new DockPanel { Name = "pnlBtnDrum" };
            pnlBtnDrum.Children.Add(btnDrum);

            imgFlap = new Image { Name = "imgFlap" };
            btnFlap = new Button { Name = "btnFlap", Content = imgFlap };
            btnFlap.Click += btnFlap_Click;
            pnlBtnFlap = new DockPanel { Name = "pnlBtnFlap" };
            pnlBtnFlap.Children.Add(btnFlap);

            pnlButton = new StackPanel { Name = "pnlButton" };
            AddChildren(pnlButton, pnlBtnBurner, pnlBtnCooling, pnlBtnAgitator, pnlBtnLamp, pnlBtnHopper, pnlBtnDrum, pnlBtnFlap);

            // progress charts
            SerProg = new RowSeries { Name = "SerProg" };
            secProg = new AxisSection { Name = "secProg" };
            txtProg1 = new VisualElement { Name = "txtProg1" };
            txtProg2 = new VisualElement { Name = "txtProg2" };
            txtProg3 = new VisualElement { Name = "txtProg3" };
            var chartProg = new CartesianChart
            {
                Series = new SeriesCollection { SerProg },
                AxisX = new AxesCollection { new Axis { Sections = new SectionsCollection { secProg } } },
                VisualElements = new VisualElementsCollection { txtProg1, txtProg2, txtProg3 }
            };
            grdTopChart1 = new Grid { Name = "grdTopChart1" };
            grdTopChart1.Children.Add(chartProg);

            secProg1 = new AxisSection { Name = "secProg1" };
            secProg2 = new AxisSection { Name = "secProg2" };
            secProg3 = new AxisSection { Name = "secProg3" };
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
                AxisX = new AxesCollection { new Axis { Sections = new SectionsCollection { secProg1, secProg2, secProg3 } } },
                VisualElements = new VisualElementsCollection { visProg1, visProg2, visProg3 }
            };
            grdTopChart2 = new Grid { Name = "grdTopChart2" };
            grdTopChart2.Children.Add(chartPhases);

            // roast event buttons
            btnCharge = new Button { Name = "btnCharge" };
            btnCharge.Click += btnCharge_Click;
            btnDryEnd = new Button { Name = "btnDryEnd" };
            btnDryEnd.Click += btnDryEnd_Click;
            btnCrack1 = new Button { Name = "btnCrack1" };
            btnCrack1.Click += btnCrack1_Click;
            btnCrack2 = new Button { Name = "btnCrack2" };
            btnCrack2.Click += btnCrack2_Click;
            btnDrop = new Button { Name = "btnDrop" };
            btnDrop.Click += btnDrop_Click;
            pnlEvent = new Grid { Name = "pnlEvent" };
            AddChildren(pnlEvent, btnCharge, btnDryEnd, btnCrack1, btnCrack2, btnDrop);

            // main chart
            SerRORb = new LineSeries { Name = "SerRORb" };
            SerBTb = new LineSeries { Name = "SerBTb" };
            SerETb = new LineSeries { Name = "SerETb" };
            SerBurnerb = new StepLineSeries { Name = "SerBurnerb" };
            SerDamperb = new StepLineSeries { Name = "SerDamperb" };
            SerDrumb = new StepLineSeries { Name = "SerDrumb" };
            serPredRor = new LineSeries { Name = "serPredRor" };
            serPredBt = new LineSeries { Name = "serPredBt" };
            serPredEt = new LineSeries { Name = "serPredEt" };
            SerROR = new LineSeries { Name = "SerROR" };
            SerBT = new LineSeries { Name = "SerBT" };
            SerET = new LineSeries { Name = "SerET" };
            SerBurner = new StepLineSeries { Name = "SerBurner" };
            SerDamper = new StepLineSeries { Name = "SerDamper" };
            SerDrum = new StepLineSeries { Name = "SerDrum" };

            sepChartX = new LiveCharts.Wpf.Separator { Name = "sepChartX" };
            axisX = new Axis { Name = "axisX", Separator = sepChartX };
            sepChartY = new LiveCharts.Wpf.Separator { Name = "sepChartY" };
            axisY = new Axis { Name = "axisY", Separator = sepChartY };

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

            lineDryend = new StackPanel { Name = "lineDryend" };
            visLineDryend = new VisualElement { Name = "visLineDryend", UIElement = lineDryend };

            txtCrack1Valb = new TextBlock { Name = "txtCrack1Valb" };
            txtCrack1Timeb = new TextBlock { Name = "txtCrack1Timeb" };
            pnlCrack1b = new StackPanel { Name = "pnlCrack1b" };
            AddChildren(pnlCrack1b, txtCrack1Valb, txtCrack1Timeb);
            visCrack1b = new VisualElement { Name = "visCrack1b", UIElement = pnlCrack1b };

            lineCrack1 = new StackPanel { Name = "lineCrack1" };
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

            lineDrop = new StackPanel { Name = "lineDrop" };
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
            myrect = new System.Windows.Shapes.Ellipse { Name = "myrect" };
            txtVisPred = new TextBlock { Name = "txtVisPred" };
            visPred = new Grid { Name = "visPred" };
            AddChildren(visPred, predRotate, myrect, txtVisPred);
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
                AxisY = new AxesCollection { axisY },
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

            CrosshairCanvas = new Canvas { Name = "CrosshairCanvas" };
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
            btnShowProp = new Button { Name = "btnShowProp", RenderTransform = angleBtnProp };
            btnShowProp.Click += btnShowProp_Click;
            var pnlPropContent = NewStack(
                txtPropDate, txtPropBatch, txtPropBeans, txtPropCrop, txtPropWeight, txtPropVolume,
                txtPropDensity, txtPropMoisture, txtPropColor, txtPropOrganization, txtPropOperator,
                txtPropMachine, txtPropModel, txtPropHeating, txtPropPressure, txtPropSpeed, txtPropNote,
                btnShowProp);
            pnlPropb = new MaterialDesignThemes.Wpf.ColorZone { Name = "pnlPropb", Content = pnlPropContent };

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
            txtYourLogo = new TextBlock { Name = "txtYourLogo" };
            grdYourLogo = new Grid { Name = "grdYourLogo" };
            grdYourLogo.Children.Add(txtYourLogo);
            btnImgLogo = new Button { Name = "btnImgLogo" };
            btnImgLogo.Click += mnuChangeLogo_Click;
            grdLogo = new Grid { Name = "grdLogo", ContextMenu = mnuLogo };
            AddChildren(grdLogo, imgLogo, grdYourLogo, btnImgLogo);

            angleBtnLogo = new RotateTransform();
            btnShowLogo = new Button { Name = "btnShowLogo", RenderTransform = angleBtnLogo };
            btnShowLogo.Click += btnShowLogo_Click;

            // indicators
            borBuzzOff = new Border { Name = "borBuzzOff" };
            borBuzzOn = new Border { Name = "borBuzzOn" };
            pnlBuzzer = new StackPanel { Name = "pnlBuzzer" };
            AddChildren(pnlBuzzer, borBuzzOff, borBuzzOn);

            borWarnOn = new Border { Name = "borWarnOn" };
            borWarnOff = new Border { Name = "borWarnOff" };
            pnlWarning = new StackPanel { Name = "pnlWarning" };
            AddChildren(pnlWarning, borWarnOn, borWarnOff);

            txtMachine = new TextBlock { Name = "txtMachine" };

            // analog sliders
            lblAna4 = new TextBlock { Name = "lblAna4" };
            borLblBurner = new Border { Name = "borLblBurner", Child = lblAna4 };
            borLblBurner.SizeChanged += lblBurner_SizeChanged;
            txtAna4 = new TextBlock { Name = "txtAna4" };
            sldAna4 = new Slider { Name = "sldAna4" };
            sldAna4.PreviewMouseDown += sldAna4_PreviewMouseDown;
            sldAna4.PreviewMouseUp += sldAna4_PreviewMouseUp;
            pnlAna4 = new DockPanel { Name = "pnlAna4" };
            AddChildren(pnlAna4, borLblBurner, txtAna4, sldAna4);

            lblAna3 = new TextBlock { Name = "lblAna3" };
            borLblDamper = new Border { Name = "borLblDamper", Child = lblAna3 };
            borLblDamper.SizeChanged += lblDamper_SizeChanged;
            txtAna3 = new TextBlock { Name = "txtAna3" };
            sldAna3 = new Slider { Name = "sldAna3" };
            sldAna3.PreviewMouseDown += sldAna3_PreviewMouseDown;
            sldAna3.PreviewMouseUp += sldAna3_PreviewMouseUp;
            pnlAna3 = new DockPanel { Name = "pnlAna3" };
            AddChildren(pnlAna3, borLblDamper, txtAna3, sldAna3);

            lblAna2 = new TextBlock { Name = "lblAna2" };
            borLblSvBt = new Border { Name = "borLblSvBt", Child = lblAna2 };
            txtAna2 = new TextBlock { Name = "txtAna2" };
            sldAna2 = new Slider { Name = "sldAna2" };
            sldAna2.PreviewMouseDown += sldAna2_PreviewMouseDown;
            sldAna2.PreviewMouseUp += sldAna2_PreviewMouseUp;
            pnlAna2 = new DockPanel { Name = "pnlAna2" };
            AddChildren(pnlAna2, borLblSvBt, txtAna2, sldAna2);

            lblAna1 = new TextBlock { Name = "lblAna1" };
            borLblSvEt = new Border { Name = "borLblSvEt", Child = lblAna1 };
            txtAna1 = new TextBlock { Name = "txtAna1" };
            sldAna1 = new Slider { Name = "sldAna1" };
            sldAna1.PreviewMouseDown += sldAna1_PreviewMouseDown;
            sldAna1.PreviewMouseUp += sldAna1_PreviewMouseUp;
            pnlAna1 = new DockPanel { Name = "pnlAna1" };
            AddChildren(pnlAna1, borLblSvEt, txtAna1, sldAna1);

            pnlSlider = new Grid { Name = "pnlSlider" };
            AddChildren(pnlSlider, pnlAna4, pnlAna3, pnlAna2, pnlAna1);

            // side menu
            btnMenuHide = new Button { Name = "btnMenuHide" };
            btnMenuHide.Click += btnMenuHide_Click;
            txtVersion = new TextBlock { Name = "txtVersion" };
            lsvMenu = new ListView { Name = "lsvMenu" };
            lsvMenu.SelectionChanged += lsvMenu_SelectionChanged;
            lsvSampleLog = new ListView { Name = "lsvSampleLog" };
            lsvSampleLog.SelectionChanged += lsvSampleLog_SelectionChanged;
            lsvRecent = new ListView { Name = "lsvRecent" };
            lsvRecent.SelectionChanged += lsvRecent_SelectionChanged;
            Toggle = new System.Windows.Controls.Primitives.ToggleButton { Name = "Toggle" };
            Toggle.Checked += Toggle_Checked;
            Toggle.Unchecked += Toggle_Unchecked;
            btnAppstore = new Button { Name = "btnAppstore" };
            btnAppstore.Click += btnAppstore_Click;
            btnGplay = new Button { Name = "btnGplay" };
            btnGplay.Click += btnGplay_Click;
            grdMenu = new Grid { Name = "grdMenu" };
            AddChildren(grdMenu, btnMenuHide, txtVersion, lsvMenu, lsvSampleLog, lsvRecent, Toggle, btnAppstore, btnGplay);
            for (int i = 0; i < 4; i++)
            {
                var btnLink = new Button();
                btnLink.Click += btnLinkNor_Click;
                grdMenu.Children.Add(btnLink);
            }

            pnlSideMenu = new DockPanel { Name = "pnlSideMenu" };
            pnlSideMenu.MouseDown += pnlSideMenu_MouseDown;

            // licence agreement
            btnOkEula = new Button { Name = "btnOkEula" };
            btnOkEula.Click += btnOkEula_Click;
            chkAgree = new CheckBox { Name = "chkAgree" };
            chkAgree.Checked += chkAgree_Checked;
            chkAgree.Unchecked += chkAgree_Unchecked;
            txtEula = new TextBox { Name = "txtEula" };
            grdEula = new Grid { Name = "grdEula" };
            AddChildren(grdEula, btnOkEula, chkAgree, txtEula);

            AddChildren(root,
                btnMenuShow, pnlLogo, btnStart, btnStop, btnAutoEvents, btnAutoEventsRun, btnConnect, btnDisconnect, pnlLinks,
                txtTimeCool, txtTimeDev, txtTime2, txtTime1, txtPrefDryend, txtPrefCrack1, txtTimeDryend, txtTimeCrack1,
                btnAiLang, canMain, txtNotif,
                txtSingleorigin, txtCap, txtChargeTemp, txtDropTemp, txtDuration, txtDevelop, txtOperator, txtType, txtET, txtBT, txtROR,
                panExtraInput1, panExtraInput2, panExtraInput3, panExtraInput4,
                btnReset, pnlButton, grdTopChart1, grdTopChart2, pnlEvent, ChartContainerGrid, pnlPropb,
                grdLogo, btnShowLogo, pnlBuzzer, pnlWarning, txtMachine, pnlSlider, grdMenu, pnlSideMenu, grdEula);

            Content = root;
        }

        private static void AddChildren(Panel panel, params UIElement[] children)
        {
            foreach (var child in children)
            {
                panel.Children.Add(child);
            }
        }

        private static StackPanel NewStack(params UIElement[] children)
        {
            var panel = new StackPanel();
            AddChildren(panel, children);
            return panel;
        }
    }
}
