using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using LiveCharts;
using LiveCharts.Defaults;
using RestSharp;

namespace DORVOLOR
{
    public partial class MainWindow : Window
    {
        private bool _buzzerBusy = false;
        private DateTime? _chargeAt;
        private DateTime? _tpAt;
        private const double AUTO_CHARGE_MIN_BT = 165.0;
        // ROR local constraints
        private const double ROR_MAX_STEP_PER_SEC = 1.2;   // max Δ ROR per second (°C/min/s)
        private const double ROR_SMOOTH_BASE_SEC = 8.0;    // baseline smoothing window for EMA
        // hard clamp to prevent spikes (°C/min). Set a bit above typical roasting ROR limits.
        private const double ROR_MAX_ABS_JUMP = 8.0;

        // === ROR WINDOW (UNIFIED) ===
        // One source of truth for ROR computing everywhere.
        private double ROR_WINDOW_SEC => ROR_DELTA_SPAN_BASE;

        public static MainWindow AppWindow;
        public RestClient restClient;
        public int TimeMin;
        public int TimeSec;
        public DateTime dtStart;
        public DateTime dtEvent;
        public DateTime dtROR;
        public DateTime dtDev;
        public DateTime dtDrop;
        public DateTime dtDryending;
        public DateTime dtCracking1;
        public DateTime dtCrack1At;
        public int Loop_Poll = 0;

        //Roast Event
        public bool Ev_Charge;
        public bool Ev_TP;
        public bool Ev_DryEnd;
        public bool Ev_Crack1;
        public bool Ev_Crack2;
        public bool Ev_Drop;
        public bool Ev_CoolEnd;

        //
        public bool bAutoEvent;
        public bool bConnected;
        public bool bStarted;
        public bool bCharge;
        public bool bTP;
        public bool bDryend;
        public bool bCrack1;
        public bool bCrack2;
        public bool bDrop;
        public bool bCoolend;

        //
        public double lastBT;
        public double lastET;
        public double ROR_lastBT;
        public bool bPreheating;
        public bool bRoasting;
        public bool bDevelop;
        public bool bCooling;
        public bool bLogging;
        public bool bDryending;
        public bool bCracking1;
        public double lx = 0;
        public double yCharge;
        public int iCharge;

        // Remember the charge timestamp for "since Charge: X min"
        public int iChargeEvent;
        public DateTime tCharge;
        private long lrx;
        private long ltx;
        public string ValBT;
        public string ValCharge;
        public int SelAutoEvent;
        private int Notif_Step;
        private int Notif_No;
        public bool Set_BlinkBtn;
        public bool Set_AiPredict;
        public bool Set_PredCursor;

        //Alert Sounds
        public bool Set_Buzzer;
        public bool Set_Warning;
        private bool bBuzzer = false;
        private bool bWarning = false;
        SettingsWindow setWin;
        // OpenFileLog: >= 0 kanal digambar bloknya sendiri (nilai kosong dan -1 dilewati), < 0 blok biasa
        int burnerBlock;
        private int damperBlock = 0;
        private int drumBlock;
        public enum ChargeMode { Manual = 0, Auto = 1, Hybrid = 2, Off = 3 }
        private ChargeMode _chargeMode = ChargeMode.Manual;
        private bool _origMarkChargeSetting;

        // === Crosshair overlay visuals (Canvas snap line) ===
        private Line _vLine;
        private Line _hLine;
        private Ellipse _dot;           // Red dot beneath the snap point
        private TextBlock _lblX;        // X-axis roast time label (Row 1..)
        private TextBlock _lblBT;       // BT value next to BT dot (green)
        private TextBlock _lblROR;      // ROR value next to ROR dot (blue/teal)
        private Border _lblXBox;        // Border behind X time label
        private Border _lblBTBox;       // Border behind BT pill (green bg)
        private Border _lblRORBox;       // Border behind ROR pill (dark red bg)
        private Border _snapTipBox;      // Tooltip border for snap info
        private TextBlock _snapTipText;  // Tooltip text

        // --- Auto-charge protection helpers ---
        private bool AfterTPGuard => _chargeAt.HasValue && DateTime.Now - _chargeAt.Value >= _guardTPAfterCharge;
        private bool AfterDryFromTP => _tpAt.HasValue && DateTime.Now - _tpAt.Value >= _guardDryFromTP;
        /// <summary>
        /// dtCrack1At defaults to DateTime.MinValue. If bCrack1 is set without it, the span counts
        /// as already passed.
        /// </summary>
        private bool AfterDropFromCrack1 => bCrack1 && DateTime.Now - dtCrack1At >= _guardDropFromCrack1;

        // === Unified ROR parameters ===
        double ROR_SMOOTH_SEC => ((SetRoastPref != null && SetRoastPref.ROR_SmoothSec > 0) ? SetRoastPref.ROR_SmoothSec : 12.0);
        /// <summary>
        /// Preference values apply only when positive. Otherwise slew defaults to 0.6 °C/min per
        /// second and the delta span, which is also ROR_WINDOW_SEC, to 10 s.
        /// </summary>
        double ROR_SLEW_PER_SEC_DEFAULT => ((SetRoastPref != null && SetRoastPref.ROR_SlewPerSec > 0) ? SetRoastPref.ROR_SlewPerSec : 0.6);
        double ROR_DELTA_SPAN_BASE => ((SetRoastPref != null && SetRoastPref.ROR_DeltaSpanSec > 0) ? SetRoastPref.ROR_DeltaSpanSec : 10.0);

        // === ROR helpers (fixed span + unit-aware) ===
        // ROR from BT series (unit-aware) using WINDOW over {X, BT} with no timebase assumptions
        private double ComputeRorDeltaSpan(
            ChartValues<ObservablePoint> btValues,
            double tNowMin,
            double windowSec
        )
        {
            // Zero is returned for every unusable input: no points, a non-positive window, a
            // missing end value or a non-finite slope.
            if (btValues == null || btValues.Count == 0) return 0;

            if (windowSec <= 0) return 0;

            // Decide time-scale conversion based on sample spacing (robust vs session-based X)
            double stepSample = MedianStep(btValues);
            // The X unit is chosen from sample spacing. A median step of 0.5 or more means X is in
            // seconds, so it is scaled by 1/60; a smaller step means X is already in minutes. With
            // fewer than three points MedianStep returns 0, so X is read as minutes.
            bool isSessionSeconds = stepSample >= 0.5;      // ~1s per sample in session-based X
            double xToMin = isSessionSeconds ? (1.0 / 60.0) : 1.0;

            // Window lower bound in minutes
            double tPrevMin = tNowMin - (windowSec / 60.0);

            // Interpolate BT at both ends
            double bNow = InterpY_UnitAware(btValues, tNowMin, xToMin);
            double bPrev = InterpY_UnitAware(btValues, tPrevMin, xToMin);
            if (double.IsNaN(bNow) || double.IsNaN(bPrev)) return 0;

            double dBT = bNow - bPrev;              // °C over the window

            // Divides by the nominal window, not by the span the samples actually cover. Example:
            // BT 180.0 → 182.0 across a 10 s window gives 2 / (10/60) = 12 °C/min.
            double rorInst = dBT / (windowSec / 60.0); // °C per minute over the chosen window

            // Clamp to protect charting scale
            if (double.IsInfinity(rorInst) || double.IsNaN(rorInst)) return 0;
            // Results outside the range are capped at ±60 °C/min rather than dropped, so one bad
            // sample gives a bounded value.
            if (rorInst > 60) rorInst = 60;
            if (rorInst < -60) rorInst = -60;

            return rorInst;
        }

        // === Simple audible pulse controller ===
        private void PulseBuzzer(double seconds = 1.2)
        {
            // Only one pulse runs at a time. A call made during a pulse is dropped, not queued or
            // extended.
            if (_buzzerBusy) return;
            // Only an enabled digital output labelled exactly "BUZZER" is driven. Without one the
            // call does nothing and the busy flag stays clear.
            int idx = SetDigWrites.FindIndex(a => a.Enable && a.Label == "BUZZER");
            if (idx < 0) return;

            _buzzerBusy = true;
            SetDigWrites[idx].ValWrite = "ON";
            SetDigWrites[idx].ReqWrite = true;

            var t = new System.Windows.Threading.DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(seconds)
            };
            // Stopping inside Tick makes the timer fire once. DispatcherTimer raises Tick on the
            // dispatcher thread, so OFF and the flag reset run on the thread that set ON.
            t.Tick += (s, e) =>
            {
                t.Stop();
                SetDigWrites[idx].ValWrite = "OFF";
                SetDigWrites[idx].ReqWrite = true;
                _buzzerBusy = false;
            };
            t.Start();
        }

        // Wraps ComputeRorDeltaSpan to write into a secondary series while keeping the primary ROR series intact.
        private void RebuildRorFromBtSeries(
            ChartValues<ObservablePoint> btValues,
            ChartValues<ObservablePoint> rorValues,
            double windowSec)
        {
            BuildRorSeriesUnified(
                btValues, rorValues,
                windowSec,                 // same WINDOW
                ROR_SMOOTH_SEC,            // EMA smooth (e.g. 12s)
                ROR_SLEW_PER_SEC_DEFAULT   // slew/s (0=free)
            );
        }


        /// <summary>
        /// Rebuilds the whole ROR series from BT in three stages: window slope, then time-aware
        /// EMA, then slew limit. It emits one point per BT point at the same X. rorValues is
        /// cleared first, so it must be a different collection from btValues.
        /// </summary>
        private void BuildRorSeriesUnified(
            ChartValues<ObservablePoint> btValues,
            ChartValues<ObservablePoint> rorValues,
            double windowSec,          // WINDOW only (e.g. 10s) — no double-smoothing
            double smoothSec,          // EMA only (e.g. 12s)
            double slewPerSec          // 0 = no slew; else °C/min per second
        )
        {
            if (btValues == null || rorValues == null) return;
            rorValues.Clear();
            if (btValues.Count == 0) return;

            double stepSample = MedianStep(btValues);
            // Same unit rule as ComputeRorDeltaSpan, so the minutes computed here match the ones
            // it interpolates in.
            bool isSession = stepSample >= 0.5;                 // ~1 s per sample
            double xToMin = isSession ? (1.0 / 60.0) : 1.0;

            double emaState = double.NaN;       // EMA only
            double prevXMin = double.NaN;
            double prevRorSm = double.NaN;

            for (int i = 0; i < btValues.Count; i++)
            {
                var p = btValues[i];
                if (p == null) continue;

                double tNowMin = p.X * xToMin;

                // 1) WINDOW only (single source of truth)
                double rorInst = ComputeRorDeltaSpan(btValues, tNowMin, windowSec);

                // 2) EMA only
                double dtSec = double.IsNaN(prevXMin)
                    ? Math.Max(0.10, windowSec)
                    : Math.Max(0.05, (tNowMin - prevXMin) * 60.0);

                // A zero seed makes the first output only a fraction of the first slope. The first
                // dt is the window length (at least 0.1 s); later dt values are the real gap,
                // floored at 0.05 s. Example: dt 10 s with smoothSec 12 s gives alpha = 10/22 ≈
                // 0.45.
                if (double.IsNaN(emaState)) emaState = 0;          // neutral seed
                emaState = EmaStep(emaState, rorInst, dtSec, smoothSec);
                double rorSm = emaState;

                // 3) Optional SLEW (if provided and after warm-up)
                bool warmupSlew = tNowMin < 2.0; // skip slew before t=2 min
                // The slew limit is skipped for the first point and while t < 2 min. After that
                // each step may move at most slewPerSec × dtSec. Example: 0.6 × 1 s allows a 0.6
                // °C/min change per 1 s sample.
                double rorOut;
                if (double.IsNaN(prevRorSm) || warmupSlew)
                {
                    rorOut = rorSm;
                }
                else
                {
                    double maxDelta = Math.Max(0.0, slewPerSec) * dtSec;
                    double delta = rorSm - prevRorSm;
                    rorOut = (delta > maxDelta) ? (prevRorSm + maxDelta)
                           : (delta < -maxDelta) ? (prevRorSm - maxDelta)
                           : rorSm;
                }

                // 4) EMIT only — NEVER read from rorValues here
                rorValues.Add(new ObservablePoint(p.X, rorOut));

                prevXMin = tNowMin;
                // Stores the slewed value, so the next limit is measured against what was emitted,
                // not against the raw EMA.
                prevRorSm = rorOut;
            }
        }

        // --- Unit-aware interpolation over BT (°C/min space) using X in "X-domain" with scale to minutes ---
        // xMin = target time in minutes; scaleToMinutes converts X-domain to minutes (e.g., 1/60 if X are seconds)
        private double InterpY_UnitAware(ChartValues<ObservablePoint> series, double xMin, double scaleToMinutes)
        {
            // Requires X in ascending order. The first and last points are taken as the range, and
            // the binary search relies on that order.
            if (series == null || series.Count == 0) return double.NaN;

            // Convert series boundaries to minutes for comparison
            double minXMin = series[0].X * scaleToMinutes;
            double maxXMin = series[series.Count - 1].X * scaleToMinutes;

            // Targets outside the series return the nearest end value instead of NaN, so NaN only
            // ever means an empty series.
            if (xMin <= minXMin) return series[0].Y;
            if (xMin >= maxXMin) return series[series.Count - 1].Y;

            int lo = 0, hi = series.Count - 1;
            // The loop keeps X[lo] ≤ xMin < X[hi] (in minutes), so it ends on the bracketing pair.
            while (hi - lo > 1)
            {
                int mid = (hi + lo) / 2;
                double midXMin = series[mid].X * scaleToMinutes;
                if (midXMin <= xMin) lo = mid; else hi = mid;
            }

            var p1 = series[lo];
            var p2 = series[hi];

            // Convert to a unit-consistent X value for interpolation (minutes)
            double x1 = p1.X * scaleToMinutes;
            double x2 = p2.X * scaleToMinutes;

            // Equal X values at both ends would divide by zero, so the left value is returned.
            if (x2 == x1) return p1.Y;

            // Example: X 60 → 61 s with scale 1/60, BT 150 → 151, and a target of 60.5/60 min give
            // ratio 0.5 and BT 150.5.
            double ratio = (xMin - x1) / (x2 - x1);
            return p1.Y + ratio * (p2.Y - p1.Y);
        }

        // === Helpers for time-stamped ROR series ===
        /// <summary>
        /// Estimate typical spacing between samples using median X-step.
        /// Returns 0 if not enough samples.
        /// </summary>
        private double MedianStep(ChartValues<ObservablePoint> series)
        {
            // Uses absolute gaps, so point order does not change the result. With an even count
            // the two middle gaps are averaged. Example: X 0, 1, 2, 4 → gaps 1, 1, 2 → median 1.
            int n = series?.Count ?? 0;
            if (n < 3) return 0;
            var steps = new double[n - 1];
            for (int i = 1; i < n; i++)
                steps[i - 1] = Math.Abs(series[i].X - series[i - 1].X);
            Array.Sort(steps);
            int mid = steps.Length / 2;
            return (steps.Length % 2 == 1) ? steps[mid] : 0.5 * (steps[mid - 1] + steps[mid]);
        }

        /// <summary>
        /// Continuous EMA step based on irregular sampling (alpha = dt / (window + dt)).
        /// </summary>
        private double EmaStep(double prev, double xNow, double dtSec, double windowSec)
        {
            // A non-positive window turns smoothing off and returns the input unchanged. Example:
            // dt 1 s with window 12 s gives alpha 1/13 ≈ 0.077, about an 8 % move toward the new
            // value.
            if (windowSec <= 0) return xNow;
            double alpha = dtSec / (windowSec + dtSec);
            if (double.IsNaN(prev)) return xNow;
            return prev + alpha * (xNow - prev);
        }

        /// <summary>
        /// Two trailing moving averages of the same width give triangular weights over 2×window−1
        /// points, with a lag. Only Y is overwritten; X stays. A window of 1 or less leaves the
        /// series unchanged.
        /// </summary>
        private void SmoothSeriesInPlace(ChartValues<ObservablePoint> series, int window)
        {
            if (series == null) return;
            var n = series.Count;
            if (n == 0 || window <= 1) return;

            double[] ys = new double[n];
            for (int i = 0; i < n; i++) ys[i] = series[i].Y;

            // first pass
            double[] tmp = new double[n];
            int buffer = window;
            double runningSum = 0;

            for (int i = 0; i < n; i++)
            {
                runningSum += ys[i];
                if (i >= buffer) runningSum -= ys[i - buffer];
                // Until a full window is available, only the points seen so far are averaged.
                // Example: window 3 gives tmp[0] = y0, tmp[1] = (y0+y1)/2, tmp[2] = (y0+y1+y2)/3.
                int count = i < buffer - 1 ? i + 1 : buffer;
                tmp[i] = runningSum / Math.Max(1, count);
            }

            // second pass
            runningSum = 0;
            for (int i = 0; i < n; i++)
            {
                runningSum += tmp[i];
                if (i >= buffer) runningSum -= tmp[i - buffer];
                int count = i < buffer ? i + 1 : buffer;
                double smoothed = runningSum / Math.Max(1, count);
                series[i].Y = smoothed; // overwrite in place
            }
        }
    }
}
