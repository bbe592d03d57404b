/*
 * Runs a roast session in the main window. Connect builds either an HTTP client or a Modbus
 * RTU/TCP link and starts a 1-second poll timer that hands work to a background worker. Start
 * resets the roast buffers and starts a 1-second clock. Each clock tick updates the elapsed-time
 * labels, predicts dry-end and first-crack times, draws phase sections and markers when event
 * flags are raised, and logs one clsEvent row. While auto event is on, each tick drives sliders
 * from MyAutoEvents. Disconnect undoes Connect's timer and slider hookups so a later Connect
 * attaches each handler once.
 */
using RestSharp;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace DORVOLOR
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Removes a file from the recent list, rewrites Recents.txt and redraws the Recent Files
        /// panel from MyRecents. An exception at any step skips the rest and shows a message box;
        /// changes already made to MyRecents stay.
        /// </summary>
        private void RemoveRecentAndRefresh(string sfile)
        {
            try
            {
                ListFileRecents(); // baca ulang Recents.txt: SaveWindow dan Inventory juga menulisnya
                // 1) Hilangkan dari MyRecents
                int rmIdx = MyRecents.FindIndex(a =>
                    string.Equals(a.File, sfile, StringComparison.OrdinalIgnoreCase));
                // Only the first case-insensitive match is removed; a path not in the list leaves
                // MyRecents unchanged and the file is still rewritten.
                if (rmIdx >= 0) MyRecents.RemoveAt(rmIdx);

                // 2) Tulis ulang Recents.txt
                var folder = @"C:\Dorvolor";
                var pathRecent = Path.Combine(folder, "Recents.txt");
                // Creating the folder first lets WriteAllLines succeed on a fresh machine;
                // CreateDirectory does nothing if the folder already exists.
                Directory.CreateDirectory(folder);

                var lines = MyRecents
                    .Select(r =>
                    {
                        // A blank name falls back to the file name without extension, so Name ""
                        // with File "C:\r\a.csv" is written as "a#C:\r\a.csv".
                        var nm = string.IsNullOrWhiteSpace(r.Name)
                                  ? System.IO.Path.GetFileNameWithoutExtension(r.File)
                                  : r.Name;
                        return $"{nm}#{r.File}";
                    });
                // Overwrites the whole file, so the file holds exactly the entries left in
                // MyRecents after the reload and removal.
                File.WriteAllLines(pathRecent, lines);

                // 3) Re-render panel ‘Recent Files’
                lsvRecent.Items.Clear();
                foreach (var f in MyRecents)
                {
                    // Uses the same blank-name fallback as the file rows so the panel and
                    // Recents.txt show the same names.
                    var disp = string.IsNullOrWhiteSpace(f.Name)
                                ? System.IO.Path.GetFileNameWithoutExtension(f.File)
                                : f.Name;

                    var tb = new TextBlock
                    {
                        Text = "• " + disp,
                        Foreground = Brushes.White,
                        FontWeight = FontWeights.Light,
                        Margin = new Thickness(30, 0, 0, 0)
                    };
                    lsvRecent.Items.Add(tb);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Gagal memperbarui daftar Recent:\n" + ex.Message,
                    "Recent", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
        /// <summary>
        /// Begins a roast: picks a charge mode, resets the graph and the sample buffers, starts the
        /// 1-second clock and locks navigation. It needs a live connection, since Connect is what
        /// enables btnStart.
        /// </summary>
        private void btnStart_Click(object sender, RoutedEventArgs e)
        {
            int idx = 0;

            // AUTO CHARGE: pilih mode sebelum menyala
            try
            {
                AutoChargeWindow acDlg = new AutoChargeWindow { Owner = this };
                var dlg = acDlg.ShowDialog();

                // Closing or cancelling the dialog (ShowDialog not true) falls back to Manual.
                _chargeMode = (dlg == true) ? acDlg.SelectedMode : ChargeMode.Manual;
                // The user's MarkCharge value is saved before it is overwritten so the later code
                // can still see the original setting.
                _origMarkChargeSetting = SetRoastPref.MarkCharge;

                // Selain mode Manual, charge ditandai otomatis hanya bila MarkCharge aslinya Yes.
                SetRoastPref.MarkCharge = (_chargeMode != ChargeMode.Manual) && _origMarkChargeSetting;

                // Any exception in the dialog, the mode change or the CSV conversion is swallowed,
                // and the start sequence continues with whatever values were already set.
                ConvertCsvToBackground();
            }
            catch { }

            ResetGraphics();
            HideRatio();

            // dtStart is the reference for TimeAll on every tick; dtEvent and dtROR start at the
            // same instant.
            dtStart = DateTime.Now;
            TimeAll = "00:00";
            TimeMin = 0;
            TimeSec = 0;

            dtEvent = dtStart;
            dtROR = dtStart;

            // Clears the temperature histories that the prediction step in TimerTime_Tick reads by
            // index from the newest end.
            lstBTtemp.Clear();
            lstETtemp.Clear();
            lstDTtemp.Clear();
            lstTStemp.Clear();
            lstBTs.Clear();
            lstRORs.Clear();
            ltx = 0;
            lrx = 0;

            // TimerTime_Tick formats whole seconds and advances the auto-event index by one per
            // tick, so a 1-second interval keeps both in step with wall time.
            TimerTime.Interval = TimeSpan.FromSeconds(1);
            TimerTime.Tick += TimerTime_Tick;
            TimerTime.Start();

            bStarted = true;
            bPreheating = true;
            bLogging = true;
            btnStart.Visibility = Visibility.Hidden;
            btnStop.Visibility = Visibility.Visible;

            btnDisconnect.IsEnabled = false;

            // Sets ReqWrite on the first enabled entry labelled START; if there is none, nothing
            // is flagged.
            idx = SetButtons.FindIndex(a => a.Label == "START" && a.Enable);
            if (idx >= 0)
            {
                SetButtons[idx].ReqWrite = true;
            }

            // With more than one auto-event row loaded, the background profile is shown dimmed:
            // event panels at half opacity and the background series given translucent brushes.
            if (MyAutoEvents.Count > 1)
            {
                btnAutoEvents.IsEnabled = true;

                pnlChargeb.Opacity = 0.5;
                pnlTPb.Opacity = 0.5;
                pnlDryEndb.Opacity = 0.5;
                pnlCrack1b.Opacity = 0.5;
                pnlCrack2b.Opacity = 0.5;
                pnlDropb.Opacity = 0.5;
                pnlEndCoolb.Opacity = 0.5;

                // Both brushes carry an alpha byte in front of the colour, so the background
                // burner and damper/drum lines are drawn translucent.
                SolidColorBrush vBurnerBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#33FF0000");
                SolidColorBrush vDamperBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#4C008000");

                SerBTb.Stroke = BT_BG_STROKE;
                SerETb.Stroke = ET_BG_STROKE;
                SerRORb.Stroke = ROR_BG_STROKE;
                SerBurnerb.Stroke = vBurnerBrush;
                SerBurnerb.AlternativeStroke = vBurnerBrush;
                SerBurnerb.PointForeground = vBurnerBrush;
                SerDamperb.Stroke = vDamperBrush;
                SerDamperb.AlternativeStroke = vDamperBrush;
                SerDamperb.PointForeground = vDamperBrush;
                SerDrumb.Stroke = vDamperBrush;
                SerDrumb.AlternativeStroke = vDamperBrush;
                SerDrumb.PointForeground = vDamperBrush;
            }

            btnCharge.IsEnabled = true;

            // Calls the scroll handler directly so the step-2 notice shows at once rather than on
            // the next scroll tick.
            Notif_Step = 2;
            Notif_No = 0;
            TimerScroll_Tick(null, null);

            // Disable Home & Inventory saat roasting aktif
            try
            {
                btnHome.IsEnabled = false;
                btnHome.Opacity = 0.4;
                btnInventory.IsEnabled = false;
                btnInventory.Opacity = 0.4;
            }
            catch { }
        }

        /// <summary>
        /// Runs once a second during a roast. Elapsed times come from DateTime.Now minus the stored
        /// start instants, not from counting ticks, so a late tick does not make the clock drift.
        /// </summary>
        private void TimerTime_Tick(object sender, EventArgs e)
        {
            DateTime vDT = DateTime.Now;

            TimeSpan vTS = vDT - dtStart;
            // Minutes and seconds are both truncated: 125.7 s gives TimeMin 2 and TimeSec 5, so
            // TimeAll is "02:05". Past 99 minutes PadLeft does not trim, and the text becomes
            // "100:00".
            TimeMin = (int)vTS.TotalMinutes;
            TimeSec = (int)(vTS.TotalSeconds % 60);
            TimeAll = TimeMin.ToString().PadLeft(2, '0') + ":" + TimeSec.ToString().PadLeft(2, '0');

            TimeSpan vEventTS = vDT - dtEvent;
            int vEventMin = (int)vEventTS.TotalMinutes;
            int vEventSec = (int)(vEventTS.TotalSeconds % 60);

            // txtTime1 and txtTime2 both count from dtEvent; the bPreheating and bRoasting flags
            // decide which of the two labels shows it.
            if (bPreheating)
            {
                txtTime1.Text = vEventMin.ToString().PadLeft(2, '0') + ":" + vEventSec.ToString().PadLeft(2, '0');
            }

            if (bRoasting)
            {
                txtTime2.Text = vEventMin.ToString().PadLeft(2, '0') + ":" + vEventSec.ToString().PadLeft(2, '0');

                // The extra 0.05 gives the progress section a small visible width even at zero
                // elapsed time.
                secProg.Value = GetDoubleFromTime(txtTime2.Text) + 0.05;

                // Holds only between Charge and Dry End: the first phase section grows with the
                // clock, and its label stays at half the elapsed value but never below 0.5. For
                // example 0.6 would give 0.3, which is clamped to 0.5.
                if (Ev_Charge && !Ev_DryEnd)
                {
                    secProg1.Value = 0;
                    secProg1.SectionWidth = GetDoubleFromTime(txtTime2.Text) + 0.05;
                    secProg1.Visibility = Visibility.Visible;

                    txtMin1.Text = txtTime2.Text;

                    if (pnlTP.Visibility == Visibility.Visible)
                    {
                        // The degree rise for this phase is measured from the turning-point value
                        // only once the TP panel is visible.
                        txtDeg1.Text = SubDeg(txtBT.Text, txtTPVal.Text);
                    }

                    txtRor1.Text = txtROR.Text;

                    double vProg1 = GetDoubleFromTime(txtTime2.Text) / 2d;
                    if (vProg1 < 0.5) { visProg1.X = 0.5; } else { visProg1.X = vProg1; }
                    txtProg1.X = visProg1.X;

                    visDeg1.X = visProg1.X;
                }
                // Each visible section gets its share of the total roast time, recomputed every
                // tick as txtTime2 grows.
                if (secProg1.Visibility == Visibility.Visible)
                {
                    txtPer1.Text = GetRatio(txtMin1.Text, txtTime2.Text);
                }
                if (secProg2.Visibility == Visibility.Visible)
                {
                    txtPer2.Text = GetRatio(txtMin2.Text, txtTime2.Text);
                }
                if (secProg3.Visibility == Visibility.Visible)
                {
                    txtPer3.Text = GetRatio(txtMin3.Text, txtTime2.Text);
                }
            }

            if (bDevelop)
            {
                TimeSpan vDevTS = vDT - dtDev;
                int vDevMin = (int)vDevTS.TotalMinutes;
                int vDevSec = (int)(vDevTS.TotalSeconds % 60);

                txtTimeDev.Text = vDevMin.ToString().PadLeft(2, '0') + ":" + vDevSec.ToString().PadLeft(2, '0');
            }

            if (bCooling)
            {
                TimeSpan vCoolTS = vDT - dtDrop;
                int vCoolMin = (int)vCoolTS.TotalMinutes;
                int vCoolSec = (int)(vCoolTS.TotalSeconds % 60);

                txtTimeCool.Text = vCoolMin.ToString().PadLeft(2, '0') + ":" + vCoolSec.ToString().PadLeft(2, '0');
            }

            // Dry-end prediction needs at least totpred_dryend samples. It reads lstDTtemp at the
            // same indexes as lstBTtemp, so the two lists have to grow together.
            if (bDryending && (AfterDryFromTP) && lstBTtemp.Count >= totpred_dryend)
            {
                double[] yVals = new double[totpred_dryend];
                double[] xVals = new double[totpred_dryend];

                int tr = lstBTtemp.Count - 1;

                for (int i = 0; i < totpred_dryend; i++)
                {
                    // Index 0 holds the newest sample, and the arrays run backwards in time.
                    yVals[i] = lstDTtemp[tr - i];
                    xVals[i] = lstBTtemp[tr - i];
                }

                double vTimePred_ = Forecast(xVals, yVals, SetRoastPref.PrefDryend);

                TimeSpan vPredTS = TimeSpan.FromMinutes(vTimePred_);
                int vPredMin = (int)vPredTS.TotalMinutes;
                // Forecast's result is taken as minutes; 4.25 becomes 4 minutes and 15 seconds,
                // shown as "04:15".
                int vPredSec = (int)(vPredTS.TotalSeconds - vPredMin * 60);

                txtTimeDryend.Text = vPredMin.ToString().PadLeft(2, '0') + ":" + vPredSec.ToString().PadLeft(2, '0');

                // The prediction cursor moves to the predicted time at the target temperature.
                // When both predictions run on one tick, the first-crack block runs second and
                // leaves the cursor on its own values.
                if (Set_PredCursor)
                {
                    visPred_.X = vTimePred_;
                    visPred_.Y = SetRoastPref.PrefDryend;
                    txtVisPred.Text = txtTimeDryend.Text + " Min | " + SetRoastPref.PrefDryend.ToString() + "°C";
                    visPred.Visibility = Visibility.Visible;
                }
            }

            // First-crack prediction uses the same newest-first window with its own sample count
            // and target temperature.
            if (bCracking1 && lstBTtemp.Count >= totpred_crack1)
            {
                double[] yVals = new double[totpred_crack1];
                double[] xVals = new double[totpred_crack1];

                int tr = lstBTtemp.Count - 1;

                for (int i = 0; i < totpred_crack1; i++)
                {
                    yVals[i] = lstDTtemp[tr - i];
                    xVals[i] = lstBTtemp[tr - i];
                }

                double vTimePred_ = Forecast(xVals, yVals, SetRoastPref.PrefCrack1);

                TimeSpan vPredTS = TimeSpan.FromMinutes(vTimePred_);
                int vPredMin = (int)vPredTS.TotalMinutes;
                int vPredSec = (int)(vPredTS.TotalSeconds - vPredMin * 60);

                txtTimeCrack1.Text = vPredMin.ToString().PadLeft(2, '0') + ":" + vPredSec.ToString().PadLeft(2, '0');

                if (Set_PredCursor)
                {
                    visPred_.X = vTimePred_;
                    visPred_.Y = SetRoastPref.PrefCrack1;
                    txtVisPred.Text = txtTimeCrack1.Text + " Min | " + SetRoastPref.PrefCrack1.ToString() + "°C";
                    visPred.Visibility = Visibility.Visible;
                }
            }

            // Builds the row logged for this second. Burner, damper and drum values are copied
            // only when the matching analog channel carries that label; otherwise those fields
            // keep the clsEvent defaults.
            clsEvent vEvent = new clsEvent();
            vEvent.Time = TimeAll;
            vEvent.Val_BT = txtBT.Text;
            vEvent.Val_ET = txtET.Text;
            if (lblAna4.Text == "BURNER")
            {
                vEvent.Val_Burner = txtAna4.Text;
            }

            if (lblAna3.Text == "DAMPER")
            {
                vEvent.Val_Damper = txtAna3.Text;
            }

            if (lblAna1.Text == "DRUM")
            {
                vEvent.Val_Drum = txtAna1.Text;
            }
            vEvent.Val_ROR = "";

            if (Ev_Charge)
            {
                vEvent.Ev_Charge = "1";
            }

            if (Ev_TP)
            {
                vEvent.Ev_TP = "1";
            }

            // Event flags form a chain: seeing an event clears the flag of the one before it. This
            // makes each "first seen" block below run on a single tick. Here the Dry End marker
            // and section 2 are placed while Ev_Charge is still true, and then Ev_Charge is
            // cleared.
            if (Ev_DryEnd)
            {
                if (Ev_Charge)
                {
                    txtDeg1.Text = SubDeg(txtDryEndVal.Text, txtTPVal.Text);
                    visDeg1.X = GetDoubleFromTime(txtDryEndTime.Text) / 2d;
                    secProg2.Value = GetDoubleFromTime(txtDryEndTime.Text);
                    secProg2.SectionWidth = 0;
                    secProg2.Visibility = Visibility.Visible;

                    visLineDryend.X = secProg2.Value;
                    visLineDryend.Y = String2Double(txtDryEndVal.Text.Replace("°", ""));
                }

                vEvent.Ev_DryEnd = "1";

                Ev_Charge = false;

                // Until first crack, section 2 grows from the dry-end time to now. Its label is
                // centred on the section but kept at least 0.5 past the dry-end time.
                if (!Ev_Crack1)
                {
                    secProg2.SectionWidth = GetDoubleFromTime(txtTime2.Text) - GetDoubleFromTime(txtDryEndTime.Text) + 0.05;

                    txtMin2.Text = SubTime(txtTime2.Text, txtDryEndTime.Text);

                    if (visDryEnd.Visibility == Visibility.Visible)
                    {
                        txtDeg2.Text = SubDeg(txtBT.Text, txtDryEndVal.Text);
                    }

                    txtRor2.Text = txtROR.Text;

                    double vDryEnd = GetDoubleFromTime(txtDryEndTime.Text);
                    double vProg2 = vDryEnd + secProg2.SectionWidth / 2d;
                    if (vProg2 < vDryEnd + 0.5) { visProg2.X = vDryEnd + 0.5; } else { visProg2.X = vProg2; }
                    txtProg2.X = visProg2.X;

                    visDeg2.X = visProg2.X;
                }
            }

            if (Ev_Crack1)
            {
                // Runs on the first tick after Crack1, while Ev_DryEnd is still set. It freezes
                // section 2's degree label and starts section 3 at the crack time.
                if (Ev_DryEnd)
                {
                    txtDeg2.Text = SubDeg(txtCrack1Val.Text, txtDryEndVal.Text);
                    visDeg2.X = (secProg2.SectionWidth / 2d) + GetDoubleFromTime(txtDryEndTime.Text);
                    secProg3.Value = GetDoubleFromTime(txtCrack1Time.Text);
                    secProg3.SectionWidth = 0;
                    secProg3.Visibility = Visibility.Visible;

                    visLineCrack1.X = secProg3.Value;
                    visLineCrack1.Y = String2Double(txtCrack1Val.Text.Replace("°", ""));
                }

                vEvent.Ev_Crack1 = "1";

                Ev_DryEnd = false;
            }

            if (Ev_Crack2)
            {
                vEvent.Ev_Crack2 = "1";

                Ev_Crack1 = false;
            }

            // Section 3 keeps growing through first and second crack until Drop is seen.
            if (Ev_Crack1 || Ev_Crack2)
            {
                if (!Ev_Drop)
                {
                    secProg3.SectionWidth = GetDoubleFromTime(txtTime2.Text) - GetDoubleFromTime(txtCrack1Time.Text) + 0.05;
                    secProg3.Visibility = Visibility.Visible;

                    txtMin3.Text = SubTime(txtTime2.Text, txtCrack1Time.Text);

                    if (visCrack1.Visibility == Visibility.Visible)
                    {
                        txtDeg3.Text = SubDeg(txtBT.Text, txtCrack1Val.Text);
                    }

                    txtRor3.Text = txtROR.Text;

                    visProg3.X = secProg3.SectionWidth / 2d + GetDoubleFromTime(txtCrack1Time.Text);
                    // Centres the section 3 label, with the same 0.5 minimum offset from its start
                    // that section 2 uses.
                    double vCrack1 = GetDoubleFromTime(txtCrack1Time.Text);
                    double vProg3 = vCrack1 + secProg3.SectionWidth / 2d;
                    if (vProg3 < vCrack1 + 0.5) { visProg3.X = vCrack1 + 0.5; } else { visProg3.X = vProg3; }
                    txtProg3.X = visProg3.X;

                    visDeg3.X = visProg3.X;
                }
            }

            if (Ev_Drop)
            {
                // A negative X marks the drop line as not yet placed. Once X is set to the drop
                // time, the block is skipped on later ticks.
                if (visLineDrop.X < 0)
                {
                    txtDeg3.Text = SubDeg(txtDropVal.Text, txtCrack1Val.Text);
                    visDeg3.X = secProg3.SectionWidth / 2d + GetDoubleFromTime(txtCrack1Time.Text);

                    visLineDrop.X = GetDoubleFromTime(txtDropTime.Text);
                    visLineDrop.Y = String2Double(txtDropVal.Text.Replace("°", ""));
                }

                vEvent.Ev_Drop = "1";

                Ev_Crack1 = false;
                Ev_Crack2 = false;
            }

            if (Ev_CoolEnd)
            {
                vEvent.Ev_CoolEnd = "1";

                Ev_Drop = false;
            }

            // The row is added before bLogging is cleared, so the first tick that sees Drop is
            // still logged. After that, this method adds no more rows while bLogging stays false.
            if (bLogging)
            {
                MyEvents.Add(vEvent);
            }

            if (Ev_Drop)
            {
                bLogging = false;
            }

            // Replays the loaded profile. idAutoEvent jumps to a row whose Time equals TimeAll
            // when one exists; otherwise it moves ahead one row per tick. It starts at -1, so the
            // first tick without a time match uses row 0.
            if (bAutoEvent)
            {
                if (bRoasting)
                {
                    int vAEvent = MyAutoEvents.FindIndex(a => a.Time == TimeAll);
                    if (vAEvent >= 0)
                    {
                        // sinkron jika time tepat ada
                        idAutoEvent = vAEvent;
                    }
                    else
                    {
                        idAutoEvent++;
                    }

                    // Once the index runs past the last row, no further slider values are applied.
                    if (idAutoEvent < MyAutoEvents.Count)
                    {

                        clsEvent vNextEvent = MyAutoEvents[idAutoEvent];

                        // SelAutoEvent 1 drives only the PID-BT setpoint, 2 drives burner and
                        // damper, and 3 drives all of these plus drum. A value of 0 drives
                        // nothing.
                        if (SelAutoEvent == 1 || SelAutoEvent == 3)
                        {
                            if (pnlAna2.Visibility == Visibility.Visible)
                            {
                                if (lblAna2.Text == "PID-BT")
                                {
                                    if (vNextEvent.Val_BT != txtBT.Text)
                                    {
                                        // WPF raises ValueChanged synchronously inside the Value
                                        // setter, so handlers on the slider see bClicked as true
                                        // only during this one assignment.
                                        SetAnaWrites[1].bClicked = true;
                                        sldAna2.Value = String2Double(vNextEvent.Val_BT);
                                        SetAnaWrites[1].bClicked = false;
                                    }
                                }
                            }
                        }

                        if (SelAutoEvent == 2 || SelAutoEvent == 3)
                        {
                            if (pnlAna4.Visibility == Visibility.Visible)
                            {
                                if (lblAna4.Text == "BURNER")
                                {
                                    if (vNextEvent.Val_Burner != txtAna4.Text)
                                    {
                                        // SetAnaWrites indexes 0 to 3 line up with channels Ana1
                                        // to Ana4.
                                        SetAnaWrites[3].bClicked = true;
                                        sldAna4.Value = String2Double(vNextEvent.Val_Burner);
                                        SetAnaWrites[3].bClicked = false;
                                    }
                                }
                            }
                        }

                        if (SelAutoEvent == 2 || SelAutoEvent == 3)
                        {
                            if (pnlAna3.Visibility == Visibility.Visible)
                            {
                                if (lblAna3.Text == "DAMPER")
                                {
                                    if (vNextEvent.Val_Damper != txtAna3.Text)
                                    {
                                        SetAnaWrites[2].bClicked = true;
                                        sldAna3.Value = String2Double(vNextEvent.Val_Damper);
                                        SetAnaWrites[2].bClicked = false;
                                    }
                                }
                            }
                        }

                        if (SelAutoEvent == 3)
                        {
                            if (pnlAna1.Visibility == Visibility.Visible)
                            {
                                if (lblAna1.Text == "DRUM")
                                {
                                    if (vNextEvent.Val_Drum != txtAna1.Text)
                                    {
                                        SetAnaWrites[0].bClicked = true;
                                        sldAna1.Value = String2Double(vNextEvent.Val_Drum);
                                        SetAnaWrites[0].bClicked = false;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Checked last so this tick's row still carries the CoolEnd flag. Clearing the flag
            // means TimerStop is started only once for each time Ev_CoolEnd is raised.
            if (Ev_CoolEnd)
            {
                Ev_CoolEnd = false;
                TimerStop.Start();
            }
        }

        /// <summary>
        /// Works only while the button reads "AUTO EVENT" and the opened file still exists on disk.
        /// With no rows it reports empty data; with rows it arms auto event with SelAutoEvent 0 so
        /// no channel is driven until a choice is made, then shows the choice window without
        /// blocking.
        /// </summary>
        private void btnAutoEvents_Click(object sender, RoutedEventArgs e)
        {
            if (txtBtnAutoEvent.Text == "AUTO EVENT")
            {
                if (!string.IsNullOrWhiteSpace(FileOpened) && File.Exists(FileOpened))
                {
                    if (MyAutoEvents.Count > 0)
                    {
                        bAutoEvent = true;
                        SelAutoEvent = 0;
                        idAutoEvent = -1;
                        if (TimerWaitAutoEvent.IsEnabled) { TimerWaitAutoEvent.Stop(); }
                        SetAutoEvents vSetAutoEvents = new SetAutoEvents { Owner = this };
                        vSetAutoEvents.Show();
                    }
                    else
                    {
                        MessageBox.Show("Empty Data in File !");
                    }
                }
            }
        }

        /// <summary>
        /// Applies the channel choice and charges at once. A choice of 0 or less returns before any
        /// state changes.
        /// </summary>
        public void StartAutoEventFromDialog(int selAutoEvent)
        {
            if (selAutoEvent <= 0)
            {
                return;
            }

            SelAutoEvent = selAutoEvent;
            bAutoEvent = true;
            // Resetting to -1 means the first tick without a time match starts from row 0 of the
            // profile.
            idAutoEvent = -1;
            if (TimerWaitAutoEvent.IsEnabled) { TimerWaitAutoEvent.Stop(); }

            try
            {
                btnAutoEvents.Visibility = Visibility.Hidden;
                btnAutoEventsRun.Visibility = Visibility.Visible;
            }
            catch { }

            // Passing null sender and args runs the same path as a click on the Charge button.
            btnCharge_Click(null, null);
        }

        /// <summary>
        /// Sets up the selected transport and then starts polling. The early returns reset the wait
        /// cursor themselves because they skip the reset at the end. Non-numeric baudrate, databits
        /// or TCP port text makes int.Parse throw, which the outer catch reports.
        /// </summary>
        public void btnConnect_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            try
            {
                if (SetModbus.ModType == "HTTP")
                {
                    // For HTTP only the client and its basic-auth credentials are created here; no
                    // request is sent before the first poll.
                    RestClientOptions _options = new RestClientOptions("http://" + SetHttp.IP)
                    {
                        Authenticator = new RestSharp.Authenticators.HttpBasicAuthenticator(SetHttp.User, SetHttp.Pass)
                    };
                    restClient = new RestClient(_options);
                }
                else
                {
                    // A null, empty, "RTU" or "Modbus RTU" type selects serial Modbus.
                    if (SetModbus.ModType == null || SetModbus.ModType == "" || SetModbus.ModType == "RTU" || SetModbus.ModType == "Modbus RTU")
                    {
                        bool bOpenPort = false;

                        // bOpenPort ends up true when no COM port is set or the set port is not
                        // among the system's ports. In that case the port window opens and Connect
                        // stops.
                        if (SetModbus.ComPort == null || SetModbus.ComPort == "")
                        {
                            bOpenPort = true;
                        }
                        else
                        {
                            bOpenPort = true;
                            var ports = System.IO.Ports.SerialPort.GetPortNames();
                            if (ports.Length > 0)
                            {
                                foreach (string _port in ports)
                                {
                                    if (_port == SetModbus.ComPort)
                                    {
                                        bOpenPort = false;
                                        break;
                                    }
                                }
                            }
                        }

                        if (bOpenPort)
                        {
                            SetPortWindow vSetPortWindow = new SetPortWindow();
                            vSetPortWindow.Show();
                            System.Windows.Input.Mouse.OverrideCursor = null;
                            return;
                        }
                        else
                        {
                            var comPort = SetModbus.ComPort;

                            // Validasi port sebelum konfigurasi & Connect
                            var availablePorts = System.IO.Ports.SerialPort.GetPortNames();
                            // Checks the port again against a fresh list just before configuring,
                            // and gives a warning if it is gone.
                            bool portExists = !string.IsNullOrWhiteSpace(comPort) && Array.IndexOf(availablePorts, comPort) >= 0;
                            if (!portExists)
                            {
                                System.Windows.Input.Mouse.OverrideCursor = null;
                                System.Windows.MessageBox.Show(
                                    $"Port {(comPort ?? "(kosong)")} tidak tersedia." + Environment.NewLine +
                                    "Hubungkan perangkat atau pilih COM yang benar.",
                                    "Modbus RTU", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                                var vSetPortWindow2 = new SetPortWindow { Owner = this };
                                vSetPortWindow2.Show();
                                return;
                            }

                            MyModbus.SerialPort = comPort;
                            var baudrate = int.Parse(SetModbus.Baudrate);
                            MyModbus.Baudrate = baudrate;
                            // Accepts either the full parity name or its first letter; any other
                            // text leaves MyModbus.Parity as it was.
                            switch (SetModbus.Parity)
                            {
                                case "None":
                                case "N": MyModbus.Parity = System.IO.Ports.Parity.None; break;
                                case "Odd":
                                case "O": MyModbus.Parity = System.IO.Ports.Parity.Odd; break;
                                case "Even":
                                case "E": MyModbus.Parity = System.IO.Ports.Parity.Even; break;
                                case "Space":
                                case "S": MyModbus.Parity = System.IO.Ports.Parity.Space; break;
                                case "Mark":
                                case "M": MyModbus.Parity = System.IO.Ports.Parity.Mark; break;
                            }
                            MyModbus.DataBits = int.Parse(SetModbus.Databits);
                            // Any stop-bits text other than these four cases leaves
                            // MyModbus.StopBits unchanged.
                            switch (SetModbus.Stopbits)
                            {
                                case "1": MyModbus.StopBits = System.IO.Ports.StopBits.One; break;
                                case "1.5": MyModbus.StopBits = System.IO.Ports.StopBits.OnePointFive; break;
                                case "2": MyModbus.StopBits = System.IO.Ports.StopBits.Two; break;
                                case "": MyModbus.StopBits = System.IO.Ports.StopBits.One; break; // kosong: 1 stop bit (SerialPort menolak StopBits.None)
                            }
                        }
                    }
                    else if (SetModbus.ModType == "TCP" || SetModbus.ModType == "Modbus TCP")
                    {
                        MyModbus.IPAddress = SetModbus.TcpIP;
                        MyModbus.Port = int.Parse(SetModbus.TcpPort);
                        // Clearing SerialPort leaves only the IP address and port for the TCP
                        // connection.
                        MyModbus.SerialPort = null;
                    }

                    // The Timeout setting is multiplied by 1000; a setting that String2Float reads
                    // as 2 gives 2000.
                    MyModbus.ConnectionTimeout = int.Parse((String2Float(SetModbus.Timeout) * 1000).ToString());

                    try
                    {
                        // A failed Connect shows its own message and returns before the poll timer
                        // and UI are touched, so the window stays in its disconnected state.
                        MyModbus.Connect();
                    }
                    catch (Exception connEx)
                    {
                        System.Windows.Input.Mouse.OverrideCursor = null;
                        System.Windows.MessageBox.Show("Gagal konek: " + connEx.Message, "Modbus", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                        return;
                    }
                }
                // Any ModType other than the RTU and TCP names still reaches here after Connect.
                // The poll timer is set up the same way for every transport.
                Loop_Poll = 0;
                TimerPoll.Interval = TimeSpan.FromMilliseconds(1000);
                // btnDisconnect removes this handler, so connecting again after a disconnect
                // leaves a single handler attached.
                TimerPoll.Tick += TimerPoll_Tick;

                // Polls once right away so readings appear before the first timer interval ends.
                TimerPoll_Tick(null, null);
                TimerPoll.Start();

                bConnected = true;
                btnConnect.Visibility = Visibility.Hidden;
                btnDisconnect.Visibility = Visibility.Visible;

                // Disable Open Config & menu setelah Connect
                try
                {
                    // Nonaktifkan tombol Open Config
                    if (btnOpenConfig != null) { btnOpenConfig.IsEnabled = false; btnOpenConfig.Opacity = 0.4; }

                    // Nonaktifkan item ke-4 di Navigation Menu
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // Queued at Background priority so the menu's item containers exist by the
                        // time it runs. ContainerFromIndex gives null for an item with no
                        // generated container, and then nothing is changed.
                        if (lsvMenu?.ItemContainerGenerator?.ContainerFromIndex(3) is ListViewItem li)
                        {
                            li.IsEnabled = false;
                            li.Opacity = 0.4;
                        }
                    }), System.Windows.Threading.DispatcherPriority.Background);
                }
                catch { }

                btnStart.IsEnabled = true;
                pnlSlider.IsEnabled = true;
                pnlButton.IsEnabled = true;
                // Slider handlers are attached only while connected, and btnDisconnect removes
                // them again.
                sldAna1.ValueChanged += sldAna1_ValueChanged;
                sldAna2.ValueChanged += sldAna2_ValueChanged;
                sldAna3.ValueChanged += sldAna3_ValueChanged;
                sldAna4.ValueChanged += sldAna4_ValueChanged;

                Notif_Step = 1; //Connected
                Notif_No = 0;
                TimerScroll_Tick(null, null);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error Connect ! " + ex.Message);
            }

            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Reverses Connect: polling stops, the Modbus link closes if it is open, and configuration
        /// and menu access come back. It does not touch the HTTP client.
        /// </summary>
        private void btnDisconnect_Click(object sender, RoutedEventArgs e)
        {
            TimerPoll.Stop();
            // Detaching here lets the next Connect attach the handler again without a duplicate.
            TimerPoll.Tick -= TimerPoll_Tick;

            if (MyModbus != null && MyModbus.Connected) { MyModbus.Disconnect(); }

            bConnected = false;

            btnConnect.Visibility = Visibility.Visible;
            btnDisconnect.Visibility = Visibility.Hidden;

            // Enable kembali Open File & Config
            try
            {
                if (btnOpenConfig != null) { btnOpenConfig.IsEnabled = true; btnOpenConfig.Opacity = 1.0; }

                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (lsvMenu?.ItemContainerGenerator?.ContainerFromIndex(3) is ListViewItem li)
                    {
                        li.IsEnabled = true;
                        li.Opacity = 1.0;
                    }
                }), System.Windows.Threading.DispatcherPriority.Background);
            }
            catch { }

            btnStart.IsEnabled = false;
            pnlSlider.IsEnabled = false;
            pnlButton.IsEnabled = false;
            // With the handlers removed, moving a slider while disconnected does not run them.
            sldAna1.ValueChanged-= sldAna1_ValueChanged;
            sldAna2.ValueChanged -= sldAna2_ValueChanged;
            sldAna3.ValueChanged -= sldAna3_ValueChanged;
            sldAna4.ValueChanged -= sldAna4_ValueChanged;

            Notif_Step = 0;
            Notif_No = 0;
            TimerScroll_Tick(null, null);
        }

        /// <summary>
        /// Starts a poll only when the worker is idle, so a slow poll skips ticks instead of
        /// overlapping. RunWorkerAsync throws if it is called while the worker is busy.
        /// </summary>
        private void TimerPoll_Tick(object sender, EventArgs e)
        {
            if (!bwPoll.IsBusy)
            {
                // Loop_Poll counts started polls, not timer ticks; Connect resets it to 0.
                Loop_Poll++;
                bwPoll.RunWorkerAsync();
            }
        }

    }
}
