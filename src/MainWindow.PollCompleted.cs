/*
 * Handles the completion of a BackgroundWorker poll and turns the latest readings into on-screen
 * values, chart points and roast events. Data is processed only when RunData is set: on every
 * completion in HTTP mode, otherwise once Loop_Poll has reached 2, and the counter is then reset.
 * The first two SetInputs entries feed the BT and ET readouts and series. BT also drives the
 * turning point, dry end, crack and drop marks, the smoothed rate-of-rise series and the
 * straight-line predictions. Auto charge detection then replays buffered events onto a new time
 * base, analog and digital write entries are charted or mirrored back into sliders and toggle
 * icons, cooling may be switched on, and the buzzer and warning indicators are refreshed.
 */
using LiveCharts;
using LiveCharts.Defaults;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;

namespace DORVOLOR
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The completion arguments (Error, Cancelled, Result) are never read. When RunData stays
        /// false the method changes nothing at all, so Loop_Poll keeps its value and no control,
        /// series or flag is touched.
        /// </summary>
        private void BwPoll_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            bool RunData = false;
            // Holds this cycle's BT reading for the auto-cooling check near the end. It stays 0
            // when input 1 has no value or the device is not connected, so with a positive
            // PrefInitCoolend that check cannot fire on such a cycle.
            double BT_now = 0;
            // 1-based position inside whichever list is being walked; each loop resets it. The
            // switch statements map positions to fixed controls, so reordering SetInputs,
            // SetAnaWrites, SetExtraInputs or SetDigWrites changes which readout or icon shows
            // which entry.
            int index = 0;

            // Outside HTTP mode a counter value of 0 or 1 skips the whole update, and 2 or more
            // runs it. For example, counter values 0, 1, 2 give skip, skip, run, and the reset
            // below starts the count over.
            if (SetModbus.ModType == "HTTP")
            {
                RunData = true;
            }
            else
            {
                if (Loop_Poll >= 2)
                {
                    RunData = true;
                }
            }

            if (RunData)
            {
                // Resetting here means the next non-HTTP update again waits for the counter to
                // climb back to 2.
                Loop_Poll = 0;
                index = 0;
                // Only positions 1 (BT) and 2 (ET) are shown and charted. Later inputs still pass
                // through String2Double and can stretch the axes below, but they land in the
                // default case.
                foreach (clsSetInput objSetInput in SetInputs)
                {
                    index++;
                    // Checked per entry, so while disconnected nothing is shown or plotted, yet
                    // index still advances and the position mapping stays intact.
                    if (bConnected)
                    {
                        if (objSetInput.Value != null)
                        {
                            // Elapsed roast time in fractional minutes, used as the X of every
                            // chart point. For example, TimeMin 3 and TimeSec 30 give 3.5.
                            double Time_min = TimeMin + TimeSec / 60.0;
                            // The numeric value drives every comparison and chart point, while the
                            // raw string is what gets displayed.
                            double dVal = String2Double(objSetInput.Value);
                            switch (index)
                            {
                                case 1:
                                    BT_now = dVal;
                                    txtBT.Text = objSetInput.Value;
                                    // The text copy kept in ValBT is what the turning-point label
                                    // shows below.
                                    ValBT = txtBT.Text;
                                    if (bStarted)
                                    {
                                        if (!bDrop)
                                        {
                                            // draw curve
                                            if (SerBT.Values.Count <= 1)
                                            {
                                                // While the series holds at most one point, each
                                                // reading is appended unconditionally and seeds
                                                // lastBT. lstBTtemp is not fed on this path, so
                                                // these first readings never reach turning-point,
                                                // drop or charge detection.
                                                lastBT = dVal;
                                                SerBT.Values.Add(new ObservablePoint(Time_min, dVal));
                                            }
                                            else
                                            {
                                                // Exact comparison with the previous reading. An
                                                // equal value moves the last point's X to now
                                                // instead of appending a point. For example, 140 at
                                                // 1.00, 150 at 1.05 and 150 at 1.10 leave (1.00,140)
                                                // and (1.10,150), so the rise is drawn across the
                                                // whole interval. The cast requires the series to
                                                // hold ObservablePoint items.
                                                if (dVal == lastBT)
                                                {
                                                    ObservablePoint tmpPoint = SerBT.Values[SerBT.Values.Count - 1] as ObservablePoint;

                                                    tmpPoint.X = Time_min;
                                                } else
                                                {
                                                    lastBT = dVal;
                                                    SerBT.Values.Add(new ObservablePoint(Time_min, dVal));
                                                }

                                                // Every reading after the seeding phase is recorded,
                                                // repeats included, so lstBTtemp, lstDTtemp and
                                                // lstTStemp each grow by one entry per processed
                                                // cycle and stay index-aligned. The turning point,
                                                // drop and charge logic read from the end of
                                                // lstBTtemp.
                                                lstBTtemp.Add(dVal);
                                                lstDTtemp.Add(Time_min);
                                                lstTStemp.Add(TimeAll);

                                                // The prediction starts only once the series has
                                                // more than totpred_bt points. The newest totpred_bt
                                                // points are copied newest first (j = 0 is the last
                                                // point), and Forecast receives them with 1020 as
                                                // the X at which to evaluate.
                                                if (SerBT.Values.Count > totpred_bt)
                                                {
                                                    double[] TimeT = new double[totpred_bt];
                                                    double[] ValT = new double[totpred_bt];
                                                    int i = SerBT.Values.Count - 1;

                                                    for (int j = 0; j < totpred_bt; j++)
                                                    {
                                                        ObservablePoint tmp = SerBT.Values[i - j] as ObservablePoint;

                                                        TimeT[j] = tmp.X;
                                                        ValT[j] = tmp.Y;
                                                    }
                                                    double PredVal = Forecast(TimeT, ValT, 1020);

                                                    serPredBt.Visibility = Visibility.Visible;
                                                    // serPredBt must already hold at least two
                                                    // ObservablePoints. They are mutated in place, not
                                                    // replaced: the first is pinned to the latest BT
                                                    // point and the second to (1020, forecast), so the
                                                    // series draws one segment from the current reading
                                                    // to the forecast.
                                                    ObservablePoint p1 = SerBT.Values[SerBT.Values.Count - 1] as ObservablePoint;
                                                    ObservablePoint p2 = serPredBt.Values[0] as ObservablePoint;
                                                    ObservablePoint p22 = serPredBt.Values[1] as ObservablePoint;

                                                    p2.X = p1.X;
                                                    p2.Y = p1.Y;

                                                    p22.X = 1020;
                                                    p22.Y = PredVal;
                                                }

                                            }

                                            //draw Turning Point
                                            if (bCharge && !bTP)
                                            {
                                                // Runs after charge and until bTP is set. The first
                                                // rise between the two newest lstBTtemp entries
                                                // counts as the turning point. N1 > 2 requires three
                                                // entries, although only the last two are compared.
                                                int N1 = lstBTtemp.Count;
                                                if (N1 > 2)
                                                {
                                                    double Val0 = lstBTtemp[N1 - 1];
                                                    double Val1 = lstBTtemp[N1 - 2];
                                                    double ValD = Val0 - Val1;

                                                    // For example, 95.2 followed by 95.4 gives ValD 0.2
                                                    // and triggers. An unchanged reading gives 0 and
                                                    // does not.
                                                    if (ValD > 0)
                                                    {
                                                        // The labels and the marker position update on every
                                                        // rise while bTP is false, even when AfterTPGuard is
                                                        // not met. The marker therefore follows each new
                                                        // rise until the guard lets the panel, bTP, the
                                                        // event flag and the button pulse through.
                                                        txtTPVal.Text = ValBT + "°";
                                                        txtTPTime.Text = TimeAll;
                                                        visTP.X = TimeMin + TimeSec / 60.0;
                                                        visTP.Y = dVal;
                                                        if (AfterTPGuard) pnlTP.Visibility = Visibility.Visible;
                                                        if (AfterTPGuard)
                                                        {
                                                            _tpAt = DateTime.Now;
                                                            bTP = true;
                                                        }
                                                        // Flags the newest event entry, so MyEvents must be
                                                        // non-empty when the guard passes.
                                                        if (AfterTPGuard) MyEvents[MyEvents.Count - 1].Ev_TP = "1";

                                                        // Looks for the first enabled button whose
                                                        // upper-cased label starts with "TURNING POINT" or
                                                        // whose command contains "/EVENT_TURNING_POINT". A
                                                        // null label or command becomes an empty string and
                                                        // never matches, and the index stays -1 when nothing
                                                        // is found.
                                                        int TPbuttonIndex = -1;
                                                        for (int i = 0; i < SetButtons.Count; i++)
                                                        {
                                                            if (SetButtons[i].Enable)
                                                            {
                                                                string label = SetButtons[i].Label != null ? SetButtons[i].Label.ToUpper() : "";
                                                                string cmd  = SetButtons[i].Command != null ? SetButtons[i].Command.ToUpper() : "";
                                                                if (label == "TURNING POINT" || label.StartsWith("TURNING POINT") || cmd.Contains("/EVENT_TURNING_POINT"))
                                                                {
                                                                    TPbuttonIndex = i;
                                                                    break;
                                                                }
                                                            }
                                                        }

                                                        // The button is only written and pulsed when the
                                                        // guard has passed and a matching button exists.
                                                        // Without a match, bTP is still set above and no
                                                        // command is sent.
                                                        if (AfterTPGuard && TPbuttonIndex >= 0)
                                                        {
                                                            SetButtons[TPbuttonIndex].ReqWrite = true;
                                                            SetToggleButton(SetButtons[TPbuttonIndex].Command);
                                                            PulseBuzzer();
                                                        }

                                                    }
                                                }
                                            }

                                            // Auto mark for Dry end
                                            if (bTP && !bDryend && SetRoastPref.MarkDryend && AfterDryFromTP)
                                            {
                                                // Dry end is marked automatically only after the
                                                // turning point, when enabled and AfterDryFromTP
                                                // holds, once BT reaches PrefDryend. The button
                                                // handler is reused with null sender and arguments,
                                                // and this block is skipped as soon as bDryend is
                                                // true.
                                                float tmpVal = SetRoastPref.PrefDryend;

                                                if (dVal >= tmpVal)
                                                {
                                                    btnDryEnd_Click(null, null);
                                                }
                                            }

                                            // Auto mark for Crack-1
                                            if (bTP && !bCrack1 && SetRoastPref.MarkCrack1 && !bAutoEvent)
                                            {
                                                // First crack uses the same pattern with PrefCrack1
                                                // and is also held back while bAutoEvent is set. It
                                                // does not require dry end to have been marked or
                                                // AfterDryFromTP to hold.
                                                float tmpVal = SetRoastPref.PrefCrack1;

                                                if (dVal >= tmpVal)
                                                {
                                                    btnCrack1_Click(null, null);
                                                }
                                            }

                                            //Auto mark for Crack-2
                                            if (bTP && !bCrack2 && SetRoastPref.MarkCrack2 && !bAutoEvent)
                                            {
                                                // Second crack is checked independently of whether
                                                // first crack has been marked.
                                                float tmpVal = SetRoastPref.PrefCrack2;

                                                if (dVal >= tmpVal)
                                                {
                                                    btnCrack2_Click(null, null);
                                                }
                                            }

                                            //Auto mark for Drop
                                            if (bCrack1 || bCrack2)
                                            {
                                                // Drop is considered only after a crack mark. The
                                                // newest BT is compared with the entry N2_ROR - 1
                                                // positions earlier in lstBTtemp. With
                                                // PrefDecDropTime 0 that is the previous reading,
                                                // and with 5 it is four readings back and needs more
                                                // than five entries.
                                                if (!bDrop && SetRoastPref.MarkDrop && AfterDropFromCrack1)
                                                {
	                                                int N2 = lstBTtemp.Count;
                                                    int N2_ROR = 2;

                                                    if (SetRoastPref.PrefDecDropTime > 0)
                                                    {
                                                        N2_ROR = SetRoastPref.PrefDecDropTime;
                                                    }

                                                    if (N2 > N2_ROR)
                                                    {
                                                        double Val0 = lstBTtemp[N2 - 1];
                                                        double Val2 = lstBTtemp[N2 - N2_ROR];
                                                        double ValD2 = Val0 - Val2;
                                                        float tmpVal = SetRoastPref.PrefDecDrop;

                                                        // Drop fires when the change is at or below
                                                        // PrefDecDrop. For example, with PrefDecDrop -1,
                                                        // readings 205.0 and then 203.5 give -1.5 and
                                                        // trigger btnDrop_Click.
                                                        if (ValD2 <= tmpVal)
                                                        {
                                                            btnDrop_Click(null, null);

                                                            // Only this automatic drop path starts the cool-end
                                                            // timer, with PrefCoolend interpreted as minutes. A
                                                            // value of 0 or less leaves the timer alone.
                                                            if (SetRoastPref.PrefCoolend > 0)
                                                            {
                                                                TimerCoolend.Interval = TimeSpan.FromMinutes(SetRoastPref.PrefCoolend);
                                                                TimerCoolend.Start();
                                                            }
                                                        }
                                                    }
                                                } //if (!bDrop && SetRoastPref.MarkDrop)
                                            }

                                            // Show Dry ending 
                                            if (bTP && !bDryend && !bCooling && AfterDryFromTP)
                                            {
                                                // While BT is at least 100 but below PrefDryend,
                                                // bDryending stays set. dtDryending is stamped only
                                                // on the false-to-true edge, so it keeps the moment
                                                // BT entered the band. Leaving the band clears the
                                                // flag, and re-entering stamps a new time.
                                                double ValD2 = SetRoastPref.PrefDryend;

                                                if (dVal >= 100 && dVal < ValD2)
                                                {
                                                    if (!bDryending) dtDryending = DateTime.Now;
                                                    bDryending = true;
                                                }
                                                else bDryending = false;
                                            }

                                            // Show Cracking_1 ending 
                                            if (bTP && !bCrack1 && !bCooling)
                                            {
                                                // Same edge-stamped pattern for the band from
                                                // PrefDryend up to, but not including, PrefCrack1,
                                                // tracked by bCracking1 and dtCracking1.
                                                double min = SetRoastPref.PrefDryend;
                                                double max = SetRoastPref.PrefCrack1;

                                                if (dVal >= min && dVal < max)
                                                {
                                                    if (!bCracking1) dtCracking1 = DateTime.Now;
                                                    bCracking1 = true;
                                                }
                                                else bCracking1 = false;
                                            }

                                            // calculate ROR
                                            if (bRoasting)
                                            {
                                                DateTime dtNow = DateTime.Now;
                                                // BT is re-read from the text box, which holds this
                                                // cycle's input 1 value, and appended to lstBTs on
                                                // every roasting cycle.
                                                double now_val = String2Double(txtBT.Text);

                                                lstBTs.Add(now_val);

                                                // Nothing is computed during the first 90 seconds of
                                                // wall time since dtStart, so txtROR and SerROR keep
                                                // their previous contents. lstBTs keeps growing
                                                // during that time, and afterwards each computed
                                                // cycle adds one entry and removes one, so its
                                                // length stays at what it had reached.
                                                double sinceStartSec = (dtNow - dtStart).TotalSeconds;
                                                double warmupSec = 90.0;

                                                if (sinceStartSec >= warmupSec)
                                                {

                                                    // With fewer than two BT points there is nothing to
                                                    // difference, so 0 is shown and no ROR point is
                                                    // stored.
                                                    if (SerBT == null || SerBT.Values == null || SerBT.Values.Count < 2)
                                                    {
                                                        txtROR.Text = "0";
                                                        ROR_lastBT = now_val;
                                                    }
                                                    else
                                                    {
                                                        double now_min = Time_min;

                                                        // ---- dynamic window (by time) ----
                                                        double nowSec = now_min * 60.0;
                                                        // The window is based on roast time from Time_min,
                                                        // not the wall time used for the warm-up. Below 120
                                                        // s it is 60% of the elapsed time, clamped between 2
                                                        // s and ROR_WINDOW_SEC. If ROR_WINDOW_SEC is 30: at
                                                        // 40 s, 0.6 × 40 = 24, giving 24 s; at 60 s, 36 is
                                                        // capped to 30; at 2 s, 1.2 is raised to 2.
                                                        // ComputeRorDeltaSpan then takes the BT change over
                                                        // that window from the series.
                                                        double targetWin = ROR_WINDOW_SEC;
                                                        double windowSecLocal = (nowSec < 120.0)
                                                            ? Math.Max(2.0, Math.Min(targetWin, 0.6 * nowSec))
                                                            : targetWin;

                                                        // ---- compute ROR as ΔBT over the window ----
                                                        double ror_instant = ComputeRorDeltaSpan(
                                                            SerBT.Values as ChartValues<ObservablePoint>,
                                                            now_min,
                                                            windowSecLocal);

                                                        // ---- smoothing with EMA in wall time ----
                                                        double dtSeconds = double.IsNaN(_lastRoTimeMin)
                                                            ? windowSecLocal
                                                            : Math.Max(0.1, (now_min - _lastRoTimeMin) * 60.0);
                                                        // updates _lastRoTimeMin
                                                        _lastRoTimeMin = now_min;

                                                        // On the first computation _lastRoTimeMin is NaN, so
                                                        // the step length used is the window itself. Later
                                                        // steps use the roast-time gap since the previous
                                                        // computation, floored at 0.1 s. A NaN EMA starts
                                                        // from 0, and EmaStep then blends in the instant
                                                        // value using that step length and ROR_SMOOTH_SEC.
                                                        if (double.IsNaN(_rorEmaLive)) _rorEmaLive = 0.0;
                                                        _rorEmaLive = EmaStep(_rorEmaLive, ror_instant, dtSeconds, ROR_SMOOTH_SEC);

                                                        // ---- slew (rate-of-change) limiter ----
                                                        double slewPerSecond = ROR_SLEW_PER_SEC_DEFAULT;
                                                        // The allowed change grows with the elapsed step.
                                                        // For example, if ROR_SLEW_PER_SEC_DEFAULT is 0.5
                                                        // and 2 s passed, the shown value may move by at
                                                        // most 1.0.
                                                        double slewCap = slewPerSecond * dtSeconds;

                                                        // The reference is the last stored ROR point. When
                                                        // the series is empty the current EMA is used, which
                                                        // makes the delta 0.
                                                        double prevShown = (SerROR != null && SerROR.Values != null && SerROR.Values.Count > 0)
                                                                           ? ((ObservablePoint)SerROR.Values[SerROR.Values.Count - 1]).Y
                                                                           : _rorEmaLive;

                                                        double rawDelta = _rorEmaLive - prevShown;
                                                        double displayRor = _rorEmaLive;
                                                        // no limiting during the first 2 minutes or before TP is detected
                                                        bool skipSlew = now_min < 2.0 || !bTP;
                                                        // Before 2 roast minutes or before the turning
                                                        // point, the EMA is shown unlimited. Otherwise, with
                                                        // a previous value of 12.0, an EMA of 14.0 and a cap
                                                        // of 1.0, the display shows 13.0. Only the displayed
                                                        // and stored value is clamped; _rorEmaLive keeps its
                                                        // full value, so the display catches up over later
                                                        // cycles.
                                                        if (!skipSlew && !double.IsNaN(_lastRoTimeMin))
                                                        {
                                                            if (rawDelta > slewCap) displayRor = prevShown + slewCap;
                                                            else if (rawDelta < -slewCap) displayRor = prevShown - slewCap;
                                                        }

                                                        // ---- display and store ----
                                                        txtROR.Text = Math.Round(displayRor, 2).ToString();

                                                        // An empty ROR series is regenerated from the whole
                                                        // BT series with the full ROR_WINDOW_SEC, and this
                                                        // cycle's displayRor is not added separately.
                                                        // Otherwise the last point is overwritten when roast
                                                        // time has not moved (within 1e-6 minutes), and a
                                                        // new point is appended when it has.
                                                        if (SerROR.Values.Count == 0)
                                                        {
                                                            RebuildRorFromBtSeries(
                                                                SerBT.Values as ChartValues<ObservablePoint>,
                                                                SerROR.Values as ChartValues<ObservablePoint>,
                                                                ROR_WINDOW_SEC);
                                                        }
                                                        else
                                                        {
                                                            ObservablePoint last = SerROR.Values[SerROR.Values.Count - 1] as ObservablePoint;
                                                            if (last != null && Math.Abs(last.X - now_min) < 1e-6)
                                                                last.Y = displayRor;
                                                            else
                                                                SerROR.Values.Add(new ObservablePoint(now_min, displayRor));
                                                        }

                                                        // keep progress
                                                        ROR_lastBT = now_val;

                                                        // Drops the oldest entry, which balances the append
                                                        // above once warm-up is over.
                                                        lstBTs.RemoveAt(0);

                                                        // Same two-point prediction as BT, built from the
                                                        // newest totpred_ror ROR points. It is hidden
                                                        // whenever the shown ROR is negative, but its points
                                                        // are still updated.
                                                        if (SerROR.Values.Count > totpred_ror)
                                                        {
                                                            double[] TimeT = new double[totpred_ror];
                                                            double[] ValT = new double[totpred_ror];
                                                            int i = SerROR.Values.Count - 1;

                                                            for (int j = 0; j < totpred_ror; j++)
                                                            {
                                                                ObservablePoint tmp = SerROR.Values[i - j] as ObservablePoint;

                                                                TimeT[j] = tmp.X;
                                                                ValT[j] = tmp.Y;
                                                            }
                                                            double PredVal = Forecast(TimeT, ValT, 1020);

                                                            if (displayRor < 0) serPredRor.Visibility = Visibility.Hidden;
                                                            else serPredRor.Visibility = Visibility.Visible;

                                                            ObservablePoint p1 = SerROR.Values[SerROR.Values.Count - 1] as ObservablePoint;
                                                            ObservablePoint p2 = serPredRor.Values[0] as ObservablePoint;
                                                            ObservablePoint p22 = serPredRor.Values[1] as ObservablePoint;

                                                            p2.X = p1.X;
                                                            p2.Y = p1.Y;
                                                            p22.X = 1020;
                                                            p22.Y = PredVal;
                                                        }
                                                    }
                                                } // if (sinceStartSec >= warmupSec)
                                            } // if (bRoasting)
                                        }
                                    }
                                    break;
                                case 2:
                                    // Position 2 is ET. It is charted with the same seed,
                                    // slide-on-repeat and prediction steps as BT, but it drives no
                                    // events.
                                    txtET.Text = objSetInput.Value;
                                    if (bStarted)
                                    {
                                        if (!bDrop)
                                        {
                                            if (SerET.Values.Count <= 1)
                                            {
                                                lastET = dVal;
                                                SerET.Values.Add(new ObservablePoint(Time_min, dVal));
                                            }
                                            else
                                            {
                                                if (dVal == lastET)
                                                {
                                                    ObservablePoint tmpPoint = SerET.Values[SerET.Values.Count - 1] as ObservablePoint;
                                                    tmpPoint.X = Time_min;
                                                } else
                                                {
                                                    lastET = dVal;
                                                    SerET.Values.Add(new ObservablePoint(Time_min, dVal));
                                                }

                                                // As with BT, every ET reading after the seeding
                                                // phase is recorded here, repeats included.
                                                lstETtemp.Add(dVal);

                                                // serPredEt must hold two ObservablePoints, which
                                                // are mutated in place to join the last ET point to
                                                // (1020, forecast).
                                                if (SerET.Values.Count > totpred_et)
                                                {
                                                    double[] TimeT = new double[totpred_et];
                                                    double[] ValT = new double[totpred_et];
                                                    int i = SerET.Values.Count - 1;

                                                    for (int j = 0; j < totpred_et; j++)
                                                    {
                                                        ObservablePoint tmp = SerET.Values[i - j] as ObservablePoint;

                                                        TimeT[j] = tmp.X;
                                                        ValT[j] = tmp.Y;
                                                    }
                                                    double PredVal = Forecast(TimeT, ValT, 1020);

                                                    serPredEt.Visibility = Visibility.Visible;
                                                    ObservablePoint p1 = SerET.Values[SerET.Values.Count - 1] as ObservablePoint;
                                                    ObservablePoint p2 = serPredEt.Values[0] as ObservablePoint;
                                                    ObservablePoint p22 = serPredEt.Values[1] as ObservablePoint;

                                                    p2.X = p1.X;
                                                    p2.Y = p1.Y;
                                                    p22.X = 1020;
                                                    p22.Y = PredVal;
                                                }
                                            }
                                        }
                                    }
                                    break;
                                default:
                                    break;
                            }

                            // Before drop, any input with a value, not just BT and ET, can extend
                            // the axes so new points stay in view.
                            if (!bDrop)
                            {
                                if (dVal >= axisY.MaxValue)
                                {
                                    // The Y maximum grows in whole steps of 10 past the reading.
                                    // For example, a maximum of 250 and a reading of 253 give
                                    // (int)0.3 + 1 = 1 step, so 260; a reading of exactly 250 also
                                    // gives 260.
                                    double dVal2 = ((int)((dVal - axisY.MaxValue) / 10) + 1) * 10;
                                    axisY.MaxValue = axisY.MaxValue + dVal2;
                                }
                                if (Time_min >= axisX.MaxValue)
                                {
                                    // The X maximum grows by whole minutes. For example, a maximum
                                    // of 12 and Time_min 12.4 give (int)0.4 + 1 = 1, so 13.
                                    double dVal2 = (int)(Time_min - axisX.MaxValue) + 1;
                                    axisX.MaxValue = axisX.MaxValue + dVal2;
                                }
                            }
                        }
                    }
                }

                // Check Auto Charge event
                if (bStarted && !bCharge && SetRoastPref.MarkCharge && _chargeMode != ChargeMode.Off && !bAutoEvent && !TimerWaitAutoEvent.IsEnabled && String2Double(txtBT.Text) >= AUTO_CHARGE_MIN_BT)
                {
                    // Auto charge runs only after start and before charge, when enabled, with the
                    // mode not Off, no auto event pending, the wait timer stopped and BT at least
                    // AUTO_CHARGE_MIN_BT. It tracks a run of non-rising BT steps in lstBTdec.
                    double Val0 = 0;
                    double Val1 = 0;

                    int i0 = lstBTtemp.Count;
                    if (i0 > 1)
                    {
                        Val0 = lstBTtemp[i0 - 1];
                        Val1 = lstBTtemp[i0 - 2];
                        double ValD3 = Val0 - Val1;

                        // Any rise discards the run, and yCharge 0 marks "no run in progress". The
                        // first non-rise records the reading just before it as the charge
                        // temperature, its lstBTtemp index, the time, and an event index using the
                        // same offset of two from the end of MyEvents.
                        if (ValD3 > 0) { lstBTdec.Clear(); yCharge = 0; }
                        else
                        {
                            lstBTdec.Add(ValD3);
                            if (yCharge == 0)
                            {
                                yCharge = Val1;
                                iCharge = i0 - 2;

                                tCharge = DateTime.Now;
                                iChargeEvent = MyEvents.Count - 2;
                            }
                        }
                    }

                    // nbuff is the number of step differences needed before judging: 2 by default,
                    // or PrefDecChargeTime when positive.
                    int nbuff = 2;
                    if (SetRoastPref.PrefDecChargeTime > 0)
                    {
                        nbuff = SetRoastPref.PrefDecChargeTime;
                    }

                    int i1 = lstBTdec.Count;
                    if (i1 > (nbuff - 1))
                    {
                        // The run is judged on its mean step. For example, with nbuff 3 and steps
                        // -2.0, -1.5 and -0.4, the mean is -1.3, which triggers charge if
                        // PrefDecCharge is -1.
                        double avgROR = lstBTdec.Average();
                        float ValD3 = SetRoastPref.PrefDecCharge;

                        if (avgROR <= ValD3)
                        {
                            // The events from iChargeEvent onward are copied before
                            // btnCharge_Click runs. Afterwards they are replayed onto the series
                            // and event list, so the replayed points follow whatever the handler
                            // leaves in place.
                            List<clsEvent> objTmpEvents = new List<clsEvent>();
                            int Eventindex = 0;

                            for (int i = iChargeEvent; i < MyEvents.Count; i++)
                            {
                                objTmpEvents.Add(MyEvents[i]);
                            }

                            btnCharge_Click(null, null);

                            Eventindex = 0;
                            double tmpET = 0;
                            double tmpBT = 0;
                            foreach (clsEvent objEvent in objTmpEvents)
                            {
                                // Replayed entries are spaced one second (1/60 minute) apart on
                                // the new time base starting at 0.
                                double offset = Eventindex * (1.0 / 60.0);

                                ObservablePoint BTval = new ObservablePoint() { X = offset, Y = String2Double(objEvent.Val_BT) };
                                ObservablePoint ETval = new ObservablePoint() { X = offset, Y = String2Double(objEvent.Val_ET) };

                                // tmpBT and tmpET start at 0, so the first replayed point is
                                // appended unless its reading is 0. An equal consecutive value
                                // replaces the last point, keeping only the latest time for a flat
                                // stretch.
                                if (BTval.Y != tmpBT)
                                {
                                    SerBT.Values.Add(BTval);
                                    tmpBT = BTval.Y;
                                }
                                else SerBT.Values[SerBT.Values.Count - 1] = BTval;

                                if (ETval.Y != tmpET)
                                {
                                    SerET.Values.Add(ETval);
                                    tmpET = ETval.Y;
                                }
                                else SerET.Values[SerET.Values.Count - 1] = ETval;

                                // Each replayed event is flagged as charge, given an "00:ss" time
                                // from its position, and appended to MyEvents again.
                                objEvent.Ev_Charge = "1";
                                objEvent.Time = "00:" + Eventindex.ToString("00");
                                MyEvents.Add(objEvent);

                                Eventindex++;
                            }
                            // Steps back to the index of the last replayed event. For example, 4
                            // events get times 00:00 to 00:03, leave Eventindex at 3, set the
                            // roast clock to 0 min 3 s, and move dtStart back 3 s so the wall-time
                            // checks agree.
                            Eventindex--;

                            visCharge.Y = yCharge;
                            txtChargeVal.Text = yCharge.ToString() + "°";
                            TimeAll = "00:" + Eventindex.ToString("00");
                            TimeMin = 0;
                            TimeSec = Eventindex;

                            dtStart = dtStart.AddSeconds(-1 * Eventindex);
                        }

                        // Once enough steps have been collected the run is cleared whether or not
                        // charge fired, so each run is judged once and detection starts over.
                        yCharge = 0;
                        lstBTdec.Clear();
                    }
                }

                index = 0;
                foreach (clsSetAnaWrite objSetAnaWrite in SetAnaWrites)
                {
                    index++;
                    double Time_min = TimeMin + TimeSec / 60.0;
                    // The slider value is used only when ValWrite is non-null; otherwise 0 is
                    // charted.
                    double valueAna = (objSetAnaWrite.ValWrite != null) ? objSetAnaWrite.ValSlide : 0;

                    // Damper / Airflow / Burner diskalakan: min = 0%, max = 100%
                    if (objSetAnaWrite.Label == "BURNER" || objSetAnaWrite.Label == "DAMPER" || objSetAnaWrite.Label == "AIRFLOW")
                    {
                        // Raw values are mapped onto 0 to 100. For example, Min 0, Max 4000 and
                        // slide 1000 give 25, and results outside the range are clamped. When Max
                        // is not above Min, the raw value is kept.
                        double rawMin = String2Double(objSetAnaWrite.Min);
                        double rawMax = String2Double(objSetAnaWrite.Max);

                        if (rawMax > rawMin)
                        {
                            // hitung persen 0% ~ 100%
                            double perc = (valueAna - rawMin) * 100.0 / (rawMax - rawMin);

                            if (perc < 0) perc = 0;
                            if (perc > 100) perc = 100;

                            valueAna = perc;
                        }
                    }

                    // Control curves are charted only before drop and after start. Position 1 is
                    // used only when labelled DRUM, position 3 as damper and position 4 as burner,
                    // without any label check for 3 and 4.
                    if (!bDrop)
                    {
                        switch (index)
                        {
                            // Drum
                            case 1:
                                if (bStarted)
                                {
                                    if (objSetAnaWrite.Label == "DRUM")
                                    {
                                        // A step-curve rule: a new Y different from the last point
                                        // is appended. A Y equal to the last but different from
                                        // the one before it is appended too, opening a flat
                                        // segment. A Y equal to both slides the last point's X.
                                        // For example, 50 at 1.0, then 60 at 1.1, 1.2 and 1.3
                                        // gives (1.0,50), (1.1,60), (1.3,60).
                                        if (SerDrum.Values.Count > 0)
                                        {
                                            ObservablePoint tmpPoint1 = (ObservablePoint)SerDrum.Values[SerDrum.Values.Count - 1];

                                            if (tmpPoint1.Y != valueAna)
                                            {
                                                SerDrum.Values.Add(new ObservablePoint(Time_min, valueAna));
                                            }
                                            else
                                            {
                                                if (SerDrum.Values.Count > 1)
                                                {
                                                    ObservablePoint tmpPoint2 = (ObservablePoint)SerDrum.Values[SerDrum.Values.Count - 2];
                                                    
                                                    if (tmpPoint2.Y != valueAna)
                                                    {
                                                        SerDrum.Values.Add(new ObservablePoint(Time_min, valueAna));
                                                    }
                                                    else
                                                    {
                                                        tmpPoint1.X = Time_min;
                                                    }
                                                }
                                                else
                                                {
                                                    SerDrum.Values.Add(new ObservablePoint(Time_min, valueAna));
                                                }
                                            }
                                        } else SerDrum.Values.Add(new ObservablePoint(Time_min, valueAna));
                                    }
                                }
                                break;

                            // Damper
                            case 3:
                                if (bStarted)
                                {
                                    // Damper follows the same step-curve rule as the drum series
                                    // above.
                                    if (SerDamper.Values.Count > 0)
                                    {
                                        ObservablePoint tmpPoint1 = (ObservablePoint)SerDamper.Values[SerDamper.Values.Count - 1];

                                        if (tmpPoint1.Y != valueAna)
                                        {
                                            SerDamper.Values.Add(new ObservablePoint(Time_min, valueAna));
                                        }
                                        else
                                        {
                                            if (SerDamper.Values.Count > 1)
                                            {
                                                ObservablePoint tmpPoint2 = (ObservablePoint)SerDamper.Values[SerDamper.Values.Count - 2];

                                                if (tmpPoint2.Y != valueAna)
                                                {
                                                    SerDamper.Values.Add(new ObservablePoint(Time_min, valueAna));
                                                }
                                                else
                                                {
                                                    tmpPoint1.X = Time_min;
                                                }
                                            }
                                            else
                                            {
                                                SerDamper.Values.Add(new ObservablePoint(Time_min, valueAna));
                                            }
                                        }
                                    } else SerDamper.Values.Add(new ObservablePoint(Time_min, valueAna));
                                }
                                break;
                            // Burner
                            case 4:
                                if (bStarted)
                                {
                                    // Burner follows the same step-curve rule as the drum series
                                    // above.
                                    if (SerBurner.Values.Count > 0)
                                    {
                                        ObservablePoint tmpPoint1 = (ObservablePoint)SerBurner.Values[SerBurner.Values.Count - 1];

                                        if (tmpPoint1.Y != valueAna)
                                        {
                                            SerBurner.Values.Add(new ObservablePoint(Time_min, valueAna));
                                        }
                                        else
                                        {
                                            if (SerBurner.Values.Count > 1)
                                            {
                                                ObservablePoint tmpPoint2 = (ObservablePoint)SerBurner.Values[SerBurner.Values.Count - 2];

                                                if (tmpPoint2.Y != valueAna)
                                                {
                                                    SerBurner.Values.Add(new ObservablePoint(Time_min, valueAna));
                                                }
                                                else
                                                {
                                                    tmpPoint1.X = Time_min;
                                                }
                                            }
                                            else
                                            {
                                                SerBurner.Values.Add(new ObservablePoint(Time_min, valueAna));
                                            }
                                        }
                                    } else SerBurner.Values.Add(new ObservablePoint(Time_min, valueAna));
                                }
                                break;
                            default:
                                break;
                        }
                    }
                }

                // SetExtraInput
                index = 0;
                // Enabled extra inputs at positions 1 to 4 copy their raw value into the matching
                // text box. Disabled ones keep whatever text was last shown.
                foreach (clsSetExtraInput objSetExtraInput in SetExtraInputs)
                {
                    index++;
                    if (objSetExtraInput.Enable)
                    {
                        switch (index)
                        {
                            case 1:
                                txtExtraInput1.Text = objSetExtraInput.Value;
                                break;
                            case 2:
                                txtExtraInput2.Text = objSetExtraInput.Value;
                                break;
                            case 3:
                                txtExtraInput3.Text = objSetExtraInput.Value;
                                break;
                            case 4:
                                txtExtraInput4.Text = objSetExtraInput.Value;
                                break;
                            default:
                                break;
                        }
                    }
                }

                // SetAnalogWrite
                index = 0;
                foreach (clsSetAnaWrite objSetAnaWrite in SetAnaWrites)
                {
                    index++;
                    // While a write is pending, the device status is not mirrored back, so the
                    // user's value is not overwritten mid-write.
                    if (objSetAnaWrite.ReqWrite)
                    {
                        // Do nothing. Wait for writing
                    }
                    else
                    {
                        if (objSetAnaWrite.SkipStatus)
                        {
                            // SkipStatus holds back the mirror for exactly one update and is
                            // consumed here.
                            objSetAnaWrite.SkipStatus = false;
                        }
                        else
                        {
                            // The status is mirrored only when the entry is enabled, has a
                            // non-empty Status, its ValStatus differs from ValWrite, and
                            // StatusChanged is set. The flag is cleared so each change is applied
                            // once.
                            if (objSetAnaWrite.Enable && objSetAnaWrite.Status != null && objSetAnaWrite.Status != "" && objSetAnaWrite.ValWrite != objSetAnaWrite.ValStatus)
                            {
                                if (objSetAnaWrite.StatusChanged)
                                {
                                    objSetAnaWrite.StatusChanged = false;

                                    string Factor = objSetAnaWrite.Factor;
                                    string Offset = objSetAnaWrite.Offset;

                                    // An empty Factor or Offset falls back to the identity scaling
                                    // of 1 and 0.
                                    if (Factor == "") Factor = "1";
                                    if (Offset == "") Offset = "0";

                                    // ValStatus must parse as an integer, since int.Parse throws
                                    // otherwise. It is converted back as (raw - Offset) / Factor.
                                    // For example, 255 with Factor 10 and Offset 0 gives 25.5,
                                    // which Math.Round's default to-even rule makes 26, while 24.5
                                    // would become 24.
                                    int Val = int.Parse(objSetAnaWrite.ValStatus);
                                    double ValDouble = (Val - String2Float(Offset)) / String2Float(Factor);
                                    int ValInt = (int)Math.Round(ValDouble, 0);

                                    switch (index)
                                    {
                                        case 1:
                                            txtAna1.Text = ValInt.ToString();
                                            sldAna1.Value = ValInt;
                                            break;
                                        case 2:
                                            txtAna2.Text = ValInt.ToString();
                                            sldAna2.Value = ValInt;
                                            break;
                                        case 3:
                                            txtAna3.Text = ValInt.ToString();
                                            sldAna3.Value = ValInt;
                                            break;
                                        case 4:
                                            txtAna4.Text = ValInt.ToString();
                                            sldAna4.Value = ValInt;
                                            break;

                                        default:
                                            break;
                                    }
                                }
                            }
                        }
                    }
                }

                // SetDigWrite
                index = 0;
                foreach (clsSetDigWrite objSetDigWrite in SetDigWrites)
                {
                    index++;
                    // Digital entries use the same pending-write and skip-once gating as the
                    // analog ones.
                    if (objSetDigWrite.ReqWrite)
                    {
                        // Do nothing. Wait for writing
                    }
                    else
                    {
                        if (objSetDigWrite.SkipStatus)
                        {
                            objSetDigWrite.SkipStatus = false;
                        }
                        else
                        {
                            // The icon is rebuilt only when ValStatus differs from the stored
                            // Value. Copying ValStatus into Value afterwards stops repeated
                            // reloads until the status changes again.
                            if (objSetDigWrite.Enable && objSetDigWrite.Status != null && objSetDigWrite.Status != "" && objSetDigWrite.Value != objSetDigWrite.ValStatus)
                            {
                                // The image loads from an application resource pack URI. "OFF"
                                // selects the off icon, and any other status selects the on icon.
                                var image = new BitmapImage();
                                image.BeginInit();
                                if (objSetDigWrite.ValStatus == "OFF")
                                    image.UriSource = new Uri("pack://application:,,,/icon/tog_off.png");
                                else
                                    image.UriSource = new Uri("pack://application:,,,/icon/tog_on.png");
                                image.EndInit();

                                objSetDigWrite.Value = objSetDigWrite.ValStatus;
                                // Positions 1 to 7 map to fixed toggle icons, and further entries
                                // are ignored.
                                switch (index)
                                {
                                    case 1:
                                        imgBurner.Source = image;
                                        break;
                                    case 2:
                                        imgCooling.Source = image;
                                        break;
                                    case 3:
                                        imgAgitator.Source = image;
                                        break;
                                    case 4:
                                        imgLamp.Source = image;
                                        break;
                                    case 5:
                                        imgHopper.Source = image;
                                        break;
                                    case 6:
                                        imgDrum.Source = image;
                                        break;
                                    case 7:
                                        imgFlap.Source = image;
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }
                    }
                }

                // Auto-send Cooling
                if (bStarted)
                {
                    // Auto cooling applies once a crack is marked and cooling is not yet on. It
                    // fires when BT_now reaches a positive PrefInitCoolend.
                    if (bCrack1 || bCrack2)
                    {
                        if (!bCooling)
                        {
                            if (SetRoastPref.PrefInitCoolend > 0)
                            {
                                double tTmp = SetRoastPref.PrefInitCoolend;

                                if (BT_now >= tTmp)
                                {
                                    // bCooling is set even when no enabled COOLING entry exists,
                                    // so the check runs only once per roast either way.
                                    bCooling = true;

                                    // The first enabled entry labelled COOLING gets an ON write
                                    // request, and its CommandOn is sent.
                                    int coolingIndex = SetDigWrites.FindIndex(a => { return a.Label == "COOLING" && a.Enable; });

                                    if (coolingIndex >= 0)
                                    {
                                        SetDigWrites[coolingIndex].ValWrite = "ON";
                                        SetDigWrites[coolingIndex].ReqWrite = true;

                                        SetToggleButton(SetDigWrites[coolingIndex].CommandOn);
                                    }
                                }
                            }
                        }
                    }
                }

                // Each indicator is a pair of borders. Exactly one of each pair is visible,
                // matching bBuzzer and bWarning on every processed update.
                if (bBuzzer) {
                    borBuzzOn.Visibility = Visibility.Visible;
                    borBuzzOff.Visibility = Visibility.Collapsed;
                }
                else {
                    borBuzzOn.Visibility = Visibility.Collapsed;
                    borBuzzOff.Visibility = Visibility.Visible;
                }

                if (bWarning) {
                    borWarnOn.Visibility = Visibility.Visible;
                    borWarnOff.Visibility = Visibility.Collapsed;
                }
                else {
                    borWarnOn.Visibility = Visibility.Collapsed;
                    borWarnOff.Visibility = Visibility.Visible;
                }
            }
        }
    }
}
