/*
 * Holds the main window's shared state and its startup and navigation code: configuration objects,
 * event, file and notification lists, the Modbus client, dispatcher timers and temperature
 * buffers. The constructor forces en-US culture, repairs the stored theme and styles the chart
 * series. Window_Loaded then shows the license panel if needed, loads settings and file lists,
 * wires the background poll worker and the timers, and seeds the prediction series. Two
 * rate-of-rise helpers turn recent BT samples into a noise figure, and that figure widens the
 * window and smoothing and lowers the slew limit. Timer ticks rotate notification text, wait for
 * an auto-event selection and trigger a delayed stop.
 */
using System;
using System.Collections.Generic;
using EasyModbus;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using LiveCharts;
using LiveCharts.Defaults;
using System.ComponentModel;
using System.IO;
using System.Linq;

namespace DORVOLOR
{
    public partial class MainWindow : Window
    {
        // connect Modbus
        public clsSetModbus SetModbus = new clsSetModbus();
        public clsSetHttp SetHttp = new clsSetHttp();
        public List<clsSetInput> SetInputs = new List<clsSetInput>();
        public List<clsSetExtraInput> SetExtraInputs = new List<clsSetExtraInput>();
        public List<clsSetAnaWrite> SetAnaWrites = new List<clsSetAnaWrite>();
        public List<clsSetDigWrite> SetDigWrites = new List<clsSetDigWrite>();
        public List<clsSetButton> SetButtons = new List<clsSetButton>();
        public clsSetRoastPref SetRoastPref = new clsSetRoastPref();
        public List<clsEvent> MyEvents = new List<clsEvent>();
        public List<clsEvent> MyAutoEvents = new List<clsEvent>();
        public List<clsFiles> MyProfiles = new List<clsFiles>();
        public List<clsFiles> MySamples = new List<clsFiles>();
        public List<clsFiles> MyRecents = new List<clsFiles>();
        public List<clsNotif> MyNotifs = new List<clsNotif>();
        public ModbusClient MyModbus = new ModbusClient();
        public DispatcherTimer TimerScroll = new DispatcherTimer();
        public DispatcherTimer TimerPoll = new DispatcherTimer();
        public DispatcherTimer TimerTime = new DispatcherTimer();
        public DispatcherTimer TimerStop = new DispatcherTimer();
        public DispatcherTimer TimerCoolend = new DispatcherTimer();
        public DispatcherTimer TimerWaitAutoEvent = new DispatcherTimer();
        public DispatcherTimer TimerBlink = new DispatcherTimer();
        public string TimeAll = "00:00";
        private BackgroundWorker bwPoll = new BackgroundWorker();
        public string FileOpened = "";
        public int idAutoEvent = -1;
        public string SetMachine = "";
        public List<double> lstBTtemp = new List<double>();
        public List<double> lstETtemp = new List<double>();
        public List<double> lstDTtemp = new List<double>();
        public List<string> lstTStemp = new List<string>();
        public List<double> lstBTs = new List<double>();
        public List<double> lstETs = new List<double>();
        public List<double> lstRORs = new List<double>();
        public List<double> lstBTdec = new List<double>();
        private string fileLogo = @"C:\Dorvolor\logo";
        private int totpred_et = 10;
        private int totpred_bt = 10;
        private int totpred_ror = 23;
        private int totpred_dryend = 20;
        private int totpred_crack1 = 20;
        private string Notif_Lang = "EN";
        public string Set_Buzz_Status = "";
        public string Set_Warn_Status = "";
        public int Set_TimeRor = 30;
        public double Set_DeltaRor = 0.5;

        /// <summary>
        /// Colors are ARGB hex; the two f brushes carry a low alpha byte, so they draw
        /// semi-transparent over the background.
        /// </summary>
        SolidColorBrush bLight = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFFAFAFA");
        SolidColorBrush bDark = (SolidColorBrush)new BrushConverter().ConvertFrom("#FF303030");
        SolidColorBrush fLight = (SolidColorBrush)new BrushConverter().ConvertFrom("#33ECECEC");
        SolidColorBrush fDark = (SolidColorBrush)new BrushConverter().ConvertFrom("#33424141");

        #region ROR estimation & stability helpers (Bow-wave suppression + live cap)

        // smoothing ROR tampil (live)
        private double _rorEmaLive = double.NaN;
        private double _lastRoTimeMin = double.NaN;

        // estimasi noise BT (MAD ringan dari selisih berturut-turut)
        private double EstimateBtNoise(ChartValues<ObservablePoint> bt, int tailCount = 12)
        {
            // Fewer than four points gives no usable spread of differences, so the noise is
            // reported as 0.
            if (bt == null || bt.Count < 4) return 0;
            int n = bt.Count;
            // k is capped at n - 1 because n points give only n - 1 consecutive differences; with
            // n = 20 and the default 12, k = 12.
            int k = Math.Min(tailCount, n - 1);
            // With n at least 4, k can only drop to 2 or below when the caller passes a tailCount
            // under 3.
            if (k <= 2) return 0;

            double[] diffs = new double[k];
            for (int i = 0; i < k; i++)
            {
                // i = 0 pairs the last two points, so the loop walks backwards over the newest k
                // steps; with n = 20 and k = 12 it spans indices 19 down to 7.
                double dy = bt[n - 1 - i].Y - bt[n - 2 - i].Y;
                diffs[i] = Math.Abs(dy);
            }
            // median
            Array.Sort(diffs);
            // Odd k takes the middle value; even k averages the two middle ones, e.g. k = 12
            // averages diffs[5] and diffs[6] after sorting.
            double med = (k % 2 == 1) ? diffs[k / 2] : (diffs[(k / 2) - 1] + diffs[k / 2]) * 0.5;

            // MAD ≈ 1.4826 * median(abs(dev)) kalau koef lebih robust, tapi untuk stabilitas ringan kita pakai median-diff
            return med; // ini perkiraan noise per-step
        }

        // Ambil parameter efektif (window, smoothing, slew) dari sample data 'live'
        private void GetRorParamsFor(ChartValues<ObservablePoint> btValues, double windowSecRequest, out double effWindowSec, out double effSmoothSec, out double effSlewPerSec)
        {
            // A request of zero or less falls back to the class-wide base span.
            double baseWindow = (windowSecRequest > 0) ? windowSecRequest : ROR_DELTA_SPAN_BASE;
            double baseSmooth = 8.0;
            double baseSlew = ROR_SLEW_PER_SEC_DEFAULT;

            double medStep = MedianStep(btValues);
            // A median step of 0.5 or more is read as seconds; a smaller one is read as minutes
            // and converted, so a step of 1/60 minute becomes 1 second.
            bool isSecLog = medStep >= 0.5;
            double stepSec = isSecLog ? medStep : medStep * 60.0;
            // A NaN or non-positive step is replaced by 1 second, which keeps spanScale at 1.0.
            if (double.IsNaN(stepSec) || stepSec <= 0) stepSec = 1.0;

            double noise = EstimateBtNoise(btValues);   // °C per step

            // Sample intervals under one second widen window and smoothing by a quarter; for
            // example a 0.5 s step gives 1.25.
            double spanScale = (stepSec < 1.0) ? 1.25 : 1.0;

            // BOW-WAVE SUPPRESSION:
            // jika noise tinggi (morph/BT wave) → perbesar window & kuatkan smoothing & turunkan slew
            double noiseBoost = (noise >= 0.6) ? 1.35 : (noise >= 0.30 ? 1.15 : 1.0);

            // Example: a 12 s request, a 0.5 s step and noise 0.7 give 12 × 1.25 × 1.35 = 20.25 s,
            // capped to 18 s; the same inputs give smoothing 8 × 1.6875 = 13.5 s, under its 15 s
            // cap.
            effWindowSec = Math.Min(18.0, baseWindow * spanScale * noiseBoost); // klamp biar live tidak terlalu telat
            effSmoothSec = Math.Min(15.0, baseSmooth * spanScale * noiseBoost);
            // The slew limit is divided by the same noise bands as the boost (1.6 at 0.6 or more,
            // 1.3 at 0.30 or more), so noisier BT lets the displayed value change more slowly.
            effSlewPerSec = baseSlew / ((noise >= 0.6) ? 1.6 : (noise >= 0.30 ? 1.3 : 1.0));

            // Whatever the division gives, the slew limit never drops below 0.35 per second.
            if (effSlewPerSec < 0.35) effSlewPerSec = 0.35; // lantai minimal
        }

        #endregion

        public MainWindow()
        {
            InitializeComponent();
            // AppWindow points at this instance until the window closes.
            AppWindow = this;
            Closed += MainWindow_Closed;
            // Fixing the thread culture to en-US keeps number formatting and parsing on this
            // thread using a dot as the decimal separator.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("en-US");
            // Any stored theme other than Dark or Light is replaced with Dark and saved, so the
            // toggle below always matches a valid value.
            if (Properties.Settings.Default.Theme != MaterialDesignThemes.Wpf.BaseTheme.Dark && Properties.Settings.Default.Theme != MaterialDesignThemes.Wpf.BaseTheme.Light)
            {
                Properties.Settings.Default.Theme = MaterialDesignThemes.Wpf.BaseTheme.Dark;
                Properties.Settings.Default.Save();
            }
            Toggle.IsChecked = (Properties.Settings.Default.Theme == MaterialDesignThemes.Wpf.BaseTheme.Dark);
            SetTheme();


            // Series styling runs after InitializeComponent, because the series objects it styles
            // are created there.
            InitSeriesColors();
        }

        private void MainWindow_Closed(object sender, EventArgs e)
        {
            // The reference is cleared only if it still points to this window, so a newer instance
            // that set AppWindow keeps it.
            if (AppWindow == this) AppWindow = null;
        }
        private void InitSeriesColors()
        {
            // Each series is styled only if it exists, and any exception is swallowed, so a
            // styling failure never stops the constructor.
            try
            {
                // garis utama
                if (SerBT != null)
                {
                    SerBT.Stroke = BT_STROKE;
                    SerBT.Fill = Brushes.Transparent;     // garis saja
                    SerBT.StrokeThickness = 1.9;
                }
                if (SerET != null)
                {
                    SerET.Stroke = ET_STROKE;
                    SerET.Fill = Brushes.Transparent;     // garis saja
                    SerET.StrokeThickness = 1.9;
                }
                if (SerROR != null)
                {
                    SerROR.Stroke = ROR_STROKE;
                    SerROR.Fill = Brushes.Transparent;    // garis saja
                    SerROR.StrokeThickness = 1.9;
                }

                // band tipis
                if (SerBTb != null)
                {
                    SerBTb.Stroke = BT_BG_STROKE;
                    SerBTb.Fill = Brushes.Transparent;
                    SerBTb.StrokeThickness = 1.7;        // sedikit lebih tipis supaya “band”
                }
                if (SerETb != null)
                {
                    SerETb.Stroke = ET_BG_STROKE;
                    SerETb.Fill = Brushes.Transparent;
                    SerETb.StrokeThickness = 1.7;
                }
                if (SerRORb != null)
                {
                    SerRORb.Stroke = ROR_BG_STROKE;
                    SerRORb.Fill = Brushes.Transparent;
                    SerRORb.StrokeThickness = 1.7;
                }
            }
            catch
            {
                // aman meski nama series berubah; UI tetap jalan
            }
        }

        /// <summary>
        /// Logs the time since the previous call and restarts the stopwatch, so repeated calls
        /// report per-step durations rather than a running total.
        /// </summary>
        private static void Tick(string label, System.Diagnostics.Stopwatch sw)
        {
            System.Diagnostics.Debug.WriteLine($"{label} +{sw.ElapsedMilliseconds} ms");
            sw.Restart();
        }
        private void btnHome_Click(object sender, RoutedEventArgs e)
        {
            // The INV button below reuses the open-file handler rather than having its own logic.
            OpenHomeFromMainWindow();
        }
        private void btnInventory_Click(object sender, RoutedEventArgs e)
        {
            // Tombol INV di top bar → perilaku sama seperti Open
            btnOpenFile_Click(sender, e);
        }
        private void OpenHomeFromMainWindow()
        {
            try
            {
                // Coba fokuskan instance Home kalau sudah ada
                var home = System.Windows.Application.Current.Windows
                             .OfType<Home>()
                             .FirstOrDefault();

                // An already open Home window is reused; a new one is created only when none
                // exists.
                if (home == null)
                {
                    // Kalau belum ada, buat baru
                    home = new Home();
                }

                // Show and Activate bring Home to the front before this window is hidden, not
                // closed, so its state and AppWindow stay as they are.
                home.Show();
                home.Activate();

                // sembunyikan window saat ini
                this.Hide();
            }
            catch (Exception ex)
            {
                // Any failure while finding or showing Home is reported in a message box, and this
                // window stays visible.
                System.Windows.MessageBox.Show(
                    "Gagal membuka Home:\n" + ex.Message,
                    "Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error
                );
            }
        }
        // tombol PL di header
        private void btnPricelist_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Each click creates a new Pricelist; with this window as Owner it stays above the
                // main window and minimizes with it.
                var win = new Pricelist();
                win.Owner = this;
                win.Show();
                win.Focus();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Gagal membuka Pricelist:\n" + ex.Message,
                    "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }
        private void btnOpenConfig_Click(object sender, RoutedEventArgs e)
        {
            // Settings cannot be opened while a connection is active, so the configuration cannot
            // change during a session.
            if (this.bConnected)
            {
                MessageBox.Show("Settings are disabled while connected.\nPlease disconnect first.", "Settings Locked", MessageBoxButton.OK, MessageBoxImage.Information);
                return; // block opening the window
            }

            // Only one SettingsWindow exists at a time; a second click re-shows and focuses the
            // open one.
            if (setWin == null)
            {
                setWin = new SettingsWindow();
                setWin.Closed += SetWin_Closed;
            }

            setWin.Show();
            setWin.Focus();
        }

        private void SetWin_Closed(object sender, EventArgs e)
        {
            // A closed WPF window cannot be shown again, so the reference is dropped and the next
            // click builds a new one.
            setWin.Closed -= SetWin_Closed;
            setWin = null;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // if eula not acc
            if (Directory.Exists(@"C:\Dorvolor") == false)
            {
                // The license text is shown only when the C:\Dorvolor folder is missing and the
                // file sits beside the executable; read errors appear in a message box and loading
                // continues.
                try
                {
                    string filePath = AppDomain.CurrentDomain.BaseDirectory + "License Agreement.txt";
                    if (File.Exists(filePath))
                    {
                        txtEula.Text = File.ReadAllText(filePath);
                        grdEula.Visibility = Visibility.Visible;
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error! " + ex.Message);
                }
            }

            // chart events visibility
            pnlCharge.Visibility = Visibility.Collapsed;
            // All chart event markers start hidden.
            pnlTP.Visibility = Visibility.Collapsed;
            pnlDryEnd.Visibility = Visibility.Collapsed;
            pnlCrack1.Visibility = Visibility.Collapsed;
            pnlCrack2.Visibility = Visibility.Collapsed;
            pnlDrop.Visibility = Visibility.Collapsed;
            pnlEndCool.Visibility = Visibility.Collapsed;

            // read initial
            LoadSettings();
            // Settings load before the file and notification lists, and before the timers below
            // read flags such as Set_BlinkBtn.
            ListFileProfiles();
            ListFileSamples();
            ListFileRecents();
            LoadNotifList();

            // init
            bwPoll.DoWork += BwPoll_DoWork;
            bwPoll.RunWorkerCompleted += BwPoll_RunWorkerCompleted;

            // TimerStop is only configured here; when started, its tick stops it and calls the
            // stop handler once.
            TimerStop.Interval = TimeSpan.FromMilliseconds(1500);
            TimerStop.Tick += TimerStop_Tick;

            // input target predict
            serPredBt.Values = new ChartValues<ObservablePoint>();
            // Each prediction series is given two points, both at (0,0), before any prediction
            // exists.
            ChartValues<ObservablePoint> point1 = (ChartValues<ObservablePoint>)serPredBt.Values;
            point1.Add(new ObservablePoint(0, 0));
            point1.Add(new ObservablePoint(0, 0));
            serPredEt.Values = new ChartValues<ObservablePoint>();
            ChartValues<ObservablePoint> point2 = (ChartValues<ObservablePoint>)serPredEt.Values;
            point2.Add(new ObservablePoint(0, 0));
            point2.Add(new ObservablePoint(0, 0));
            serPredRor.Values = new ChartValues<ObservablePoint>();
            ChartValues<ObservablePoint> point3 = (ChartValues<ObservablePoint>)serPredRor.Values;
            point3.Add(new ObservablePoint(0, 0));
            point3.Add(new ObservablePoint(0, 0));


            // The auto-event wait timer polls once a second but is not started here.
            TimerWaitAutoEvent.Interval = TimeSpan.FromSeconds(1);
            TimerWaitAutoEvent.Tick += TimerWaitAutoEvent_Tick;


            TimerScroll.Interval = TimeSpan.FromSeconds(3);
            TimerScroll.Tick += TimerScroll_Tick;
            TimerScroll.Start();
            // Calling the tick directly shows the first notification at once rather than after the
            // first 3 s interval.
            TimerScroll_Tick(null, null);

            TimerBlink.Interval = TimeSpan.FromMilliseconds(300);
            TimerBlink.Tick += TimerBlink_Tick;
            // Blinking starts only if the loaded settings enable it.
            if (Set_BlinkBtn) TimerBlink.Start();

            // TimerCoolend gets its handler here but no interval or start.
            TimerCoolend.Tick += TimerCoolend_Tick;

            AddHotKeys();

            string version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            txtVersion.Text = "version " + version;
        }

        private void TimerWaitAutoEvent_Tick(object sender, EventArgs e)
        {
            // A positive selection ends the wait: the timer stops, the running auto-event button
            // replaces the idle one, idAutoEvent resets to -1 and charge is triggered as if
            // clicked.
            if (SelAutoEvent > 0)
            {
                TimerWaitAutoEvent.Stop();
                bAutoEvent = true;
                btnAutoEvents.Visibility = Visibility.Collapsed;
                btnAutoEventsRun.Visibility = Visibility.Visible;
                idAutoEvent = -1;

                btnCharge_Click(null, null);
            }
            else if (SelAutoEvent == -1)
            {
                // A selection of -1 cancels the wait without charging; any other value keeps the
                // timer polling.
                TimerWaitAutoEvent.Stop();
            }
        }
        private void TimerScroll_Tick(object sender, EventArgs e)
        {
            // Every index is checked first; if any check fails nothing is shown and the timer
            // keeps running, so the next tick tries again.
            if (MyNotifs.Count > 0 && Notif_Step < MyNotifs.Count && MyNotifs[Notif_Step].Texts.Count > 0 && Notif_No < MyNotifs[Notif_Step].Texts.Count)
            {
                // The timer stops while a message is shown; a language other than EN or ID leaves
                // the previous text in place.
                TimerScroll.Stop();
                if (Notif_Lang == "EN")
                    txtNotif.Text = MyNotifs[Notif_Step].Texts[Notif_No].EN;
                else if (Notif_Lang == "ID")
                    txtNotif.Text = MyNotifs[Notif_Step].Texts[Notif_No].ID;

                // With prediction on, Scroll() is called and the timer is not restarted here;
                // otherwise it restarts for the next 3 s.
                if(Set_AiPredict) 
                    Scroll();
                else TimerScroll.Start();

                Notif_No++;
                // The message index wraps to 0 after the last text of the current step, so the
                // step's messages repeat in a cycle; Notif_Step itself is not changed here.
                if (Notif_No >= MyNotifs[Notif_Step].Texts.Count) Notif_No = 0;
            }
        }

        private void TimerStop_Tick(object sender, EventArgs e)
        {
            // Stopping first makes this a one-shot delay: stop runs once, 1.5 s after TimerStop
            // was started.
            TimerStop.Stop();
            btnStop_Click(null, null);
        }
    }
}
