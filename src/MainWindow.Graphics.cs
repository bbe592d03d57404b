/*
 * Manages the main window's chart state and several small UI features. ResetGraphics clears the
 * live chart for a new roast. ResetGraphicsB clears the "b" background layer, and SetGraphicBack
 * copies the live curves and visible event markers onto that layer so an earlier roast can be
 * shown behind a new one. Three parsers turn semicolon-separated WRITE(...) and READ(...) command
 * text into parallel unit-id, register and value lists stored on the settings objects. The
 * remaining handlers run the notification ticker, the logo stored at fileLogo, the slide-out menu
 * and the sample-log list, sharing fields such as SetAnaWrites, bAutoEvent, MyEvents, MyAutoEvents
 * and bConnected.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using LiveCharts;
using LiveCharts.Defaults;
using System.Diagnostics;
using System.IO;
using System;
using System.Collections.Generic;

namespace DORVOLOR
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Puts the live chart back to its start state: empty series, hidden event markers, zeroed
        /// time and rate readouts, hidden prediction series and progress sections, default axis
        /// ranges, and cleared analog-write entries.
        /// </summary>
        void ResetGraphics()
        {
            // Each live series gets a new empty collection. SetGraphicBack reads these same
            // properties, so it has to run before this reset if the finished roast is to be kept
            // on the background layer.
            SerET.Values = new ChartValues<ObservablePoint>();
            SerBT.Values = new ChartValues<ObservablePoint>();
            SerBurner.Values = new ChartValues<ObservablePoint>();
            SerDamper.Values = new ChartValues<ObservablePoint>();
            SerROR.Values = new ChartValues<ObservablePoint>();
            SerDrum.Values = new ChartValues<ObservablePoint>();
            pnlCharge.Visibility = Visibility.Collapsed;
            pnlTP.Visibility = Visibility.Collapsed;
            pnlDryEnd.Visibility = Visibility.Collapsed;
            pnlCrack1.Visibility = Visibility.Collapsed;
            pnlCrack2.Visibility = Visibility.Collapsed;
            pnlDrop.Visibility = Visibility.Collapsed;
            pnlEndCool.Visibility = Visibility.Collapsed;
            // When bAutoEvent is true the event list survives the reset; otherwise it is emptied
            // here.
            if (!bAutoEvent)
            {
                MyEvents.Clear();
            }
            txtTime1.Text = "00:00";
            txtTime2.Text = "00:00";
            txtTimeDev.Text = "00:00";
            txtTimeCool.Text = "00:00";
            txtTimeDryend.Text = "00:00";
            txtTimeCrack1.Text = "00:00";
            txtROR.Text = "0";
            // NaN marks these two cached values as having no earlier sample, so the first reading
            // after a reset starts fresh instead of carrying over values from the previous roast.
            _rorEmaLive = double.NaN;
            _lastRoTimeMin = double.NaN;
            // The section value is moved to -1 before the progress sections are hidden further
            // down.
            secProg.Value = -1;
            serPredBt.Visibility = Visibility.Collapsed;
            serPredEt.Visibility = Visibility.Collapsed;
            serPredRor.Visibility = Visibility.Collapsed;
            // A slider maximum above 25 puts the series on Y axis 0, anything else on axis 1. For
            // example, a damper slider with Maximum 100 plots on axis 0, and one with Maximum 10
            // plots on axis 1.
            if (sldAna3.Maximum > 25)
            {
                SerDamper.ScalesYAt = 0;
            }
            else
            {
                SerDamper.ScalesYAt = 1;
            }
            if (sldAna4.Maximum > 25)
            {
                SerBurner.ScalesYAt = 0;
            }
            else
            {
                SerBurner.ScalesYAt = 1;
            }
            // Default view after a reset: X axis up to 17 and Y axis up to 250.
            axisX.MaxValue = 17;
            axisY.MaxValue = 250;
            // Each section and each series fill is cleared inside its own try, so a failure on one
            // item does not stop the later items from being reset.
            try
            {
                secProg.Visibility = Visibility.Collapsed;
            }
            catch { }
            try
            {
                secProg1.Visibility = Visibility.Collapsed;
                secProg1.SectionWidth = 0;
            }
            catch { }
            try
            {
                secProg2.Visibility = Visibility.Collapsed;
                secProg2.SectionWidth = 0;
            }
            catch { }
            try
            {
                secProg3.Visibility = Visibility.Collapsed;
                secProg3.SectionWidth = 0;
            }
            catch { }
            try
            {
                SerBT.Fill = null;
            }
            catch { }
            try
            {
                SerET.Fill = null;
            }
            catch { }
            try
            {
                SerROR.Fill = null;
            }
            catch { }
            try
            {
                SerBurner.Fill = null;
            }
            catch { }
            try
            {
                SerDamper.Fill = null;
            }
            catch { }
            try
            {
                SerDrum.Fill = null;
            }
            catch { }
            // Clears per-roast state on every analog output setting: pending write and status
            // values become null, the slider value becomes 0, and both status flags become false,
            // so nothing carries into the next roast.
            foreach (var s in SetAnaWrites)
            {
                s.ValWrite = null;
                s.ValStatus = null;
                s.ValSlide = 0;
                s.StatusChanged = false;
                s.SkipStatus = false;
            }
        }

        /// <summary>
        /// Clears the background layer that SetGraphicBack fills: its six series, its event marker
        /// panels, the properties panel with its toggle button, the auto-event list, and the ratio
        /// display through HideRatio. It leaves the live timers, axis ranges and prediction series
        /// alone, but it still hides the shared progress sections and clears the SetAnaWrites
        /// state.
        /// </summary>
        void ResetGraphicsB()
        {
            SerETb.Values = new ChartValues<ObservablePoint>();
            SerBTb.Values = new ChartValues<ObservablePoint>();
            SerBurnerb.Values = new ChartValues<ObservablePoint>();
            SerDamperb.Values = new ChartValues<ObservablePoint>();
            SerRORb.Values = new ChartValues<ObservablePoint>();
            SerDrumb.Values = new ChartValues<ObservablePoint>();
            pnlChargeb.Visibility = Visibility.Collapsed;
            pnlTPb.Visibility = Visibility.Collapsed;
            pnlDryEndb.Visibility = Visibility.Collapsed;
            pnlCrack1b.Visibility = Visibility.Collapsed;
            pnlCrack2b.Visibility = Visibility.Collapsed;
            pnlDropb.Visibility = Visibility.Collapsed;
            pnlEndCoolb.Visibility = Visibility.Collapsed;
            pnlPropb.Visibility = Visibility.Collapsed;
            btnShowProp.Visibility = Visibility.Collapsed;
            // The auto-event list is always emptied here, and its button stays disabled until
            // other code enables it again.
            MyAutoEvents.Clear();
            btnAutoEvents.IsEnabled = false;
            HideRatio();
            // Uses the same axis choice as ResetGraphics for the background damper and burner
            // series. It is keyed on the live sliders' maxima, so both layers use the same axis.
            if (sldAna3.Maximum > 25)
            {
                SerDamperb.ScalesYAt = 0;
            }
            else
            {
                SerDamperb.ScalesYAt = 1;
            }
            if (sldAna4.Maximum > 25)
            {
                SerBurnerb.ScalesYAt = 0;
            }
            else
            {
                SerBurnerb.ScalesYAt = 1;
            }
            try
            {
                secProg.Visibility = Visibility.Collapsed;
            }
            catch { }
            try
            {
                secProg1.Visibility = Visibility.Collapsed;
                secProg1.SectionWidth = 0;
            }
            catch { }
            try
            {
                secProg2.Visibility = Visibility.Collapsed;
                secProg2.SectionWidth = 0;
            }
            catch { }
            try
            {
                secProg3.Visibility = Visibility.Collapsed;
                secProg3.SectionWidth = 0;
            }
            catch { }
            try
            {
                SerBTb.Fill = null;
            }
            catch { }
            try
            {
                SerETb.Fill = null;
            }
            catch { }
            try
            {
                SerRORb.Fill = null;
            }
            catch { }
            try
            {
                SerBurnerb.Fill = null;
            }
            catch { }
            try
            {
                SerDamperb.Fill = null;
            }
            catch { }
            try
            {
                SerDrumb.Fill = null;
            }
            catch { }
            foreach (var s in SetAnaWrites)
            {
                s.ValWrite = null;
                s.ValStatus = null;
                s.ValSlide = 0;
                s.StatusChanged = false;
                s.SkipStatus = false;
            }
        }

        /// <summary>
        /// Copies the live roast onto the background layer. Each b series gets a new collection
        /// filled point by point, in order, from its live counterpart. Then every event marker
        /// visible on the live chart has its position and labels copied and its b panel shown. A
        /// marker hidden on the live chart is skipped, so a b marker left visible by an earlier
        /// copy stays visible unless ResetGraphicsB runs first.
        /// </summary>
        void SetGraphicBack()
        {
            SerBTb.Values = new ChartValues<ObservablePoint>();
            // Points are added in the live order, so the background curve matches the live curve
            // exactly as it stood when the copy was made.
            foreach (var o in SerBT.Values)
            {
                SerBTb.Values.Add(o);
            }
            SerETb.Values = new ChartValues<ObservablePoint>();
            foreach (var o in SerET.Values)
            {
                SerETb.Values.Add(o);
            }
            SerBurnerb.Values = new ChartValues<ObservablePoint>();
            foreach (var o in SerBurner.Values)
            {
                SerBurnerb.Values.Add(o);
            }
            SerDamperb.Values = new ChartValues<ObservablePoint>();
            foreach (var o in SerDamper.Values)
            {
                SerDamperb.Values.Add(o);
            }
            SerRORb.Values = new ChartValues<ObservablePoint>();
            foreach (var o in SerROR.Values)
            {
                SerRORb.Values.Add(o);
            }
            SerDrumb.Values = new ChartValues<ObservablePoint>();
            foreach (var o in SerDrum.Values)
            {
                SerDrumb.Values.Add(o);
            }
            // Only markers currently shown on the live chart carry over. Their position comes from
            // the X and Y of the visual element, and the value and time labels are copied as text.
            if (pnlCharge.Visibility == Visibility.Visible)
            {
                visChargeb.X = visCharge.X;
                visChargeb.Y = visCharge.Y;
                txtChargeValb.Text = txtChargeVal.Text;
                txtChargeTimeb.Text = txtChargeTime.Text;
                pnlChargeb.Visibility = Visibility.Visible;
            }
            if (pnlTP.Visibility == Visibility.Visible)
            {
                visTPb.X = visTP.X;
                visTPb.Y = visTP.Y;
                txtTPValb.Text = txtTPVal.Text;
                txtTPTimeb.Text = txtTPTime.Text;
                pnlTPb.Visibility = Visibility.Visible;
            }
            if (pnlDryEnd.Visibility == Visibility.Visible)
            {
                visDryEndb.X = visDryEnd.X;
                visDryEndb.Y = visDryEnd.Y;
                txtDryEndValb.Text = txtDryEndVal.Text;
                txtDryEndTimeb.Text = txtDryEndTime.Text;
                pnlDryEndb.Visibility = Visibility.Visible;
            }
            if (pnlCrack1.Visibility == Visibility.Visible)
            {
                visCrack1b.X = visCrack1.X;
                visCrack1b.Y = visCrack1.Y;
                txtCrack1Valb.Text = txtCrack1Val.Text;
                txtCrack1Timeb.Text = txtCrack1Time.Text;
                pnlCrack1b.Visibility = Visibility.Visible;
            }
            if (pnlCrack2.Visibility == Visibility.Visible)
            {
                visCrack2b.X = visCrack2.X;
                visCrack2b.Y = visCrack2.Y;
                txtCrack2Valb.Text = txtCrack2Val.Text;
                txtCrack2Timeb.Text = txtCrack2Time.Text;
                pnlCrack2b.Visibility = Visibility.Visible;
            }
            if (pnlDrop.Visibility == Visibility.Visible)
            {
                visDropb.X = visDrop.X;
                visDropb.Y = visDrop.Y;
                txtDropValb.Text = txtDropVal.Text;
                txtDropTimeb.Text = txtDropTime.Text;
                pnlDropb.Visibility = Visibility.Visible;
            }
            if (pnlEndCool.Visibility == Visibility.Visible)
            {
                visEndCoolb.X = visEndCool.X;
                visEndCoolb.Y = visEndCool.Y;
                txtEndCoolValb.Text = txtEndCoolVal.Text;
                txtEndCoolTimeb.Text = txtEndCoolTime.Text;
                pnlEndCoolb.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Runs one cycle of the notification ticker in txtNotif. The text first drops from Top 30
        /// to Top 7 over 300 ms. If it is then wider than canMain, Left is held at 0 for 500 ms,
        /// and the text slides from Left 0 to minus its own width over 10 seconds. At that point
        /// TimerScroll is restarted and the text is put back at Top 30 and Left 0. Example: a
        /// 900-pixel message in a 600-pixel canvas slides to Left -900, so it leaves view
        /// completely. Text that fits only restarts TimerScroll after the drop.
        /// </summary>
        void Scroll()
        {
            DoubleAnimation da = new DoubleAnimation();
            da.From = 30;
            da.To = 7;
            da.Duration = new Duration(TimeSpan.FromMilliseconds(300));
            da.Completed += (object sender, EventArgs e) =>
            {
                if (txtNotif.ActualWidth > canMain.ActualWidth)
                {
                    DoubleAnimation da2 = new DoubleAnimation();
                    da2.Completed += (object sender2, EventArgs e2) =>
                    {
                        DoubleAnimation daL2 = new DoubleAnimation();
                        daL2.Completed += (object sender3, EventArgs e3) =>
                        {
                            // TimerScroll is restarted only when a cycle ends, on either path, so
                            // the next ticker cycle cannot begin while this one is still moving.
                            TimerScroll.Start();
                            DoubleAnimation daL3 = new DoubleAnimation();
                            daL3.From = 30;
                            daL3.To = 30;
                            daL3.Duration = new Duration(TimeSpan.FromMilliseconds(100));
                            txtNotif.BeginAnimation(Canvas.TopProperty, daL3);
                            daL3.From = 0;
                            daL3.To = 0;
                            txtNotif.BeginAnimation(Canvas.LeftProperty, daL3);
                        };
                        daL2.From = 0;
                        // The width is read when this callback runs, after the pause, so the
                        // scroll distance matches the text as it is laid out at that moment.
                        daL2.To = 0 - txtNotif.ActualWidth;
                        daL2.Duration = new Duration(TimeSpan.FromSeconds(10));
                        txtNotif.BeginAnimation(Canvas.LeftProperty, daL2);
                    };
                    da2.From = 0;
                    da2.To = 0;
                    da2.Duration = new Duration(TimeSpan.FromMilliseconds(500));
                    txtNotif.BeginAnimation(Canvas.LeftProperty, da2);
                }
                else
                {
                    TimerScroll.Start();
                }
            };
            txtNotif.BeginAnimation(Canvas.TopProperty, da);
        }

        private void btnLinkNor_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("https://roaster.example/");
        }

        /// <summary>
        /// Fills the on and off lists and the status address of a digital output from its text
        /// settings. CommandOn and CommandOff are split on ';'. Each part containing WRITE is
        /// upper-cased and stripped of WRITE, parentheses and spaces, then split on commas into a
        /// byte unit id and ushort register and value. Example: "write(1, 40, 255);write(2,41,0)"
        /// gives lstOnUid [1,2], lstOnReg [40,41] and lstOnVal [255,0]. Non-numeric or out-of-range
        /// fields make Parse throw.
        /// </summary>
        public void getCmdListDig(clsSetDigWrite dig)
        {
            // All six lists are recreated on every call, so earlier entries are dropped. The three
            // lists of each kind grow together and are matched by index.
            dig.lstOnUid = new List<byte>();
            dig.lstOnReg = new List<ushort>();
            dig.lstOnVal = new List<ushort>();
            dig.lstOffUid = new List<byte>();
            dig.lstOffReg = new List<ushort>();
            dig.lstOffVal = new List<ushort>();
            var cmd = dig.CommandOn;
            if (cmd != null && cmd != "")
            {
                var cmds = cmd.Split(';');
                if (cmds.Length > 0)
                {
                    byte uID;
                    ushort reg;
                    ushort val;
                    foreach (var wraw in cmds)
                    {
                        if (wraw.ToUpper().Contains("WRITE"))
                        {
                            var w = wraw.ToUpper().Replace("WRITE", "").Replace("(", "").Replace(")", "").Replace(" ", "");
                            var wsplit = w.Split(',');
                            // A part needs at least three fields. Extra fields after the value are
                            // ignored, and shorter parts are skipped without error.
                            if (wsplit.Length > 2)
                            {
                                uID = byte.Parse(wsplit[0]);
                                reg = ushort.Parse(wsplit[1]);
                                val = ushort.Parse(wsplit[2]);
                                dig.lstOnUid.Add(uID);
                                dig.lstOnReg.Add(reg);
                                dig.lstOnVal.Add(val);
                            }
                        }
                    }
                }
            }
            cmd = dig.CommandOff;
            if (cmd != null && cmd != "")
            {
                var cmds = cmd.Split(';');
                if (cmds.Length > 0)
                {
                    byte uID;
                    ushort reg;
                    ushort val;
                    foreach (var wraw in cmds)
                    {
                        if (wraw.ToUpper().Contains("WRITE"))
                        {
                            var w = wraw.ToUpper().Replace("WRITE", "").Replace("(", "").Replace(")", "").Replace(" ", "");
                            var wsplit = w.Split(',');
                            if (wsplit.Length > 2)
                            {
                                uID = byte.Parse(wsplit[0]);
                                reg = ushort.Parse(wsplit[1]);
                                val = ushort.Parse(wsplit[2]);
                                dig.lstOffUid.Add(uID);
                                dig.lstOffReg.Add(reg);
                                dig.lstOffVal.Add(val);
                            }
                        }
                    }
                }
            }
            // Status is scanned for READ parts that hold at least a unit id and a register. Only
            // the first valid part is kept, because the loop breaks there. If no valid part is
            // found, stsUid and stsReg keep their earlier values.
            var cmdr = dig.Status;
            if (cmdr != null && cmdr != "")
            {
                var cmds = cmdr.Split(';');
                if (cmds.Length > 0)
                {
                    byte uID;
                    ushort reg;
                    foreach (var rraw in cmds)
                    {
                        if (rraw.ToUpper().Contains("READ"))
                        {
                            var r = rraw.ToUpper().Replace("READ", "").Replace("(", "").Replace(")", "").Replace(" ", "");
                            var rsplit = r.Split(',');
                            if (rsplit.Length > 1)
                            {
                                uID = byte.Parse(rsplit[0]);
                                reg = ushort.Parse(rsplit[1]);
                                dig.stsUid = uID;
                                dig.stsReg = reg;
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the address list of an analog output. WRITE parts of Command and READ parts of
        /// Status are parsed the same way, with square brackets also stripped. Each needs only a
        /// unit id and a register, and any later field is ignored. Both kinds go into the same
        /// lstCmdUid and lstCmdReg pair, write addresses first. For example, Command
        /// "write(1,[40])" and Status "read(1,[41])" give registers [40,41] for unit 1.
        /// </summary>
        public void getCmdListAna(clsSetAnaWrite ana)
        {
            // Recreating both lists here drops earlier entries, so each call gives only the
            // addresses of the current settings.
            ana.lstCmdUid = new List<byte>();
            ana.lstCmdReg = new List<ushort>();
            var cmd = ana.Command;
            if (cmd != "")
            {
                var cmds = cmd.Split(';');
                if (cmds.Length > 0)
                {
                    byte uID;
                    ushort reg;
                    foreach (var wraw in cmds)
                    {
                        if (wraw.ToUpper().Contains("WRITE"))
                        {
                            var w = wraw.ToUpper().Replace("WRITE", "").Replace("(", "").Replace(")", "").Replace("[", "").Replace("]", "").Replace(" ", "");
                            var wsplit = w.Split(',');
                            if (wsplit.Length > 1)
                            {
                                uID = byte.Parse(wsplit[0]);
                                reg = ushort.Parse(wsplit[1]);
                                ana.lstCmdUid.Add(uID);
                                ana.lstCmdReg.Add(reg);
                            }
                        }
                    }
                }
            }
            cmd = ana.Status;
            if (cmd != "")
            {
                var cmds = cmd.Split(';');
                if (cmds.Length > 0)
                {
                    byte uID;
                    ushort reg;
                    foreach (var rraw in cmds)
                    {
                        if (rraw.ToUpper().Contains("READ"))
                        {
                            var r = rraw.ToUpper().Replace("READ", "").Replace("(", "").Replace(")", "").Replace("[", "").Replace("]", "").Replace(" ", "");
                            var rsplit = r.Split(',');
                            if (rsplit.Length > 1)
                            {
                                uID = byte.Parse(rsplit[0]);
                                reg = ushort.Parse(rsplit[1]);
                                ana.lstCmdUid.Add(uID);
                                ana.lstCmdReg.Add(reg);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Parses a button's Command like the digital on-command: WRITE parts with a unit id,
        /// register and value go into three parallel lists that are recreated on each call. An
        /// empty Command returns early and leaves the lists empty.
        /// </summary>
        public void getCmdListBtn(clsSetButton btn)
        {
            btn.lstCmdUid = new List<byte>();
            btn.lstCmdReg = new List<ushort>();
            btn.lstCmdVal = new List<ushort>();
            var cmd = btn.Command;
            if (cmd == "")
            {
                return;
            }
            var cmds = cmd.Split(';');
            if (cmds.Length == 0)
            {
                return;
            }
            byte uID;
            ushort reg;
            ushort val;
            foreach (var wraw in cmds)
            {
                if (wraw.ToUpper().Contains("WRITE"))
                {
                    var w = wraw.ToUpper().Replace("WRITE", "").Replace("(", "").Replace(")", "").Replace(" ", "");
                    var wsplit = w.Split(',');
                    if (wsplit.Length > 2)
                    {
                        uID = byte.Parse(wsplit[0]);
                        reg = ushort.Parse(wsplit[1]);
                        val = ushort.Parse(wsplit[2]);
                        btn.lstCmdUid.Add(uID);
                        btn.lstCmdReg.Add(reg);
                        btn.lstCmdVal.Add(val);
                    }
                }
            }
        }

        /// <summary>
        /// Lets the user pick a JPEG or PNG, copies it over fileLogo (replacing any earlier logo),
        /// then shows it from the picked path. Any failure in copying or loading is caught, and the
        /// previous image stays in place.
        /// </summary>
        private void mnuChangeLogo_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new Microsoft.Win32.OpenFileDialog
            {
                Title = "Select a picture",
                Filter = "All supported graphics|*.jpg;*.jpeg;*.png|" + "JPEG (*.jpg;*.jpeg)|*.jpg;*.jpeg|Portable Network Graphic (*.png)|*.png"
            };
            if (dlg.ShowDialog() == true)
            {
                try
                {
                    File.Copy(dlg.FileName, fileLogo, true);
                    ShowLogo(dlg.FileName);
                }
                catch (Exception ex) { ex.ToString(); }
            }
        }

        /// <summary>
        /// Hides the logo without deleting it; Hidden keeps its layout space. The menu then offers
        /// only Show, and the toggle arrow turns to 90 degrees. mnuShowLogo_Click reverses each of
        /// these steps.
        /// </summary>
        private void mnuHideLogo_Click(object sender, RoutedEventArgs e)
        {
            imgLogo.Visibility = Visibility.Hidden;
            mnuShowLogo.Visibility = Visibility.Visible;
            mnuHideLogo.Visibility = Visibility.Collapsed;
            mnuResetLogo.Visibility = Visibility.Collapsed;
            angleBtnLogo.Angle = 90;
        }

        private void mnuShowLogo_Click(object sender, RoutedEventArgs e)
        {
            imgLogo.Visibility = Visibility.Visible;
            mnuShowLogo.Visibility = Visibility.Collapsed;
            mnuHideLogo.Visibility = Visibility.Visible;
            mnuResetLogo.Visibility = Visibility.Visible;
            angleBtnLogo.Angle = -90;
        }

        /// <summary>
        /// A missing file changes nothing. OnLoad caching reads the whole image during EndInit, so
        /// the file is not held open afterwards. A loaded logo replaces the placeholder grid and
        /// offers the Hide and Reset menu items.
        /// </summary>
        void ShowLogo(string flog)
        {
            if (File.Exists(flog) == true)
            {
                BitmapImage bm = new BitmapImage();
                bm.BeginInit();
                bm.CacheOption = BitmapCacheOption.OnLoad;
                bm.UriSource = new Uri(flog);
                bm.EndInit();
                imgLogo.Source = bm;
                imgLogo.Visibility = Visibility.Visible;
                grdYourLogo.Visibility = Visibility.Collapsed;
                mnuShowLogo.Visibility = Visibility.Collapsed;
                mnuHideLogo.Visibility = Visibility.Visible;
                mnuResetLogo.Visibility = Visibility.Visible;
            }
        }

        private void btnImgLogo_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Deletes the stored logo file and goes back to the placeholder, hiding all three logo
        /// menu items. If the delete throws, the exception is caught and the visibility changes
        /// after it are skipped.
        /// </summary>
        private void mnuResetLogo_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (File.Exists(fileLogo))
                {
                    File.Delete(fileLogo);
                }
                imgLogo.Visibility = Visibility.Collapsed;
                grdYourLogo.Visibility = Visibility.Visible;
                mnuShowLogo.Visibility = Visibility.Collapsed;
                mnuHideLogo.Visibility = Visibility.Collapsed;
                mnuResetLogo.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                ex.ToString();
            }
        }

        /// <summary>
        /// Toggles the background properties panel and flips the arrow angle. A panel in the Hidden
        /// state matches neither branch and stays as it is.
        /// </summary>
        private void btnShowProp_Click(object sender, RoutedEventArgs e)
        {
            if (pnlPropb.Visibility == Visibility.Visible)
            {
                pnlPropb.Visibility = Visibility.Collapsed;
                angleBtnProp.Angle = -90;
            }
            else if (pnlPropb.Visibility == Visibility.Collapsed)
            {
                pnlPropb.Visibility = Visibility.Visible;
                angleBtnProp.Angle = 90;
            }
        }

        private void btnMenuShow_Click(object sender, RoutedEventArgs e)
        {
            grdMenu.Visibility = Visibility.Visible;
        }

        private void btnMenuHide_Click(object sender, RoutedEventArgs e)
        {
            grdMenu.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Runs the menu entry at the selected index, then closes the menu and clears the selection
        /// so the same entry can be picked again. Setting SelectedIndex to -1 raises this handler
        /// again, and the index check turns that second call into a no-op.
        /// </summary>
        private void lsvMenu_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var index = lsvMenu.SelectedIndex;
            if (index >= 0)
            {
                // Entry 3 opens settings, and it is refused while bConnected is true. The menu is
                // closed and the selection cleared before returning.
                if (index == 3 && bConnected)
                {
                    System.Windows.MessageBox.Show("Settings are disabled while connected.\nPlease disconnect first.", "Settings Locked", MessageBoxButton.OK, MessageBoxImage.Information);
                    btnMenuHide_Click(null, null);
                    lsvMenu.SelectedIndex = -1;
                    return;
                }

                switch (index)
                {
                    // Mapping: 0 resets, 1 opens a file, 2 opens a save window, 3 opens the
                    // configuration, 4 opens a chat link, 5 and 6 open the same tutorial page, and
                    // 7 opens a pricelist window owned by this one. Any other index only closes
                    // the menu.
                    case 0:
                        btnReset_Click(null, null);
                        break;
                    case 1:
                        btnOpenFile_Click(null, null);
                        break;
                    case 2:
                        var w = new SaveWindow();
                        w.Show();
                        break;
                    case 3:
                        btnOpenConfig_Click(null, null);
                        break;
                    case 4:
                        Process.Start("https://api.whatsapp.com/send?phone=0000000000&text=Halo%20Support");
                        break;
                    case 5:
                        Process.Start("https://roaster.example/tutorial/");
                        break;
                    case 6:
                        Process.Start("https://roaster.example/tutorial/");
                        break;
                    case 7:
                        var w2 = new Pricelist() { Owner = this };
                        w2.Show();
                        break;
                    default:
                        break;
                }
                btnMenuHide_Click(null, null);
                lsvMenu.SelectedIndex = -1;
            }
        }

        /// <summary>
        /// Opens the chosen sample log. If the stored path does not exist, a fixed folder prefix is
        /// swapped for the application's base directory and the path is tried again. If neither
        /// file exists nothing opens. An index past the end of MySamples is ignored. Resetting the
        /// selection to -1 raises this handler again, and that call only hides the menu.
        /// </summary>
        private void lsvSampleLog_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var index = lsvSampleLog.SelectedIndex;
            if (index >= 0 && MySamples.Count > index)
            {
                if (File.Exists(MySamples[index].File) == true)
                {
                    OpenFileLog(MySamples[index].File);
                }
                else
                {
                    var p = MySamples[index].File;
                    p = p.Replace(@"C:\Dorvolor\", AppDomain.CurrentDomain.BaseDirectory);
                    if (File.Exists(p) == true)
                    {
                        OpenFileLog(p);
                    }
                }
            }
            btnMenuHide_Click(null, null);
            lsvSampleLog.SelectedIndex = -1;
        }

        private void btnAppstore_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("https://apps.apple.com/id/app/roaster-ai/id0000000000?l=id");
        }

        private void btnGplay_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("https://play.google.com/store/apps/details?id=com.example.roasterai");
        }

        /// <summary>
        /// Each click moves the logo area to its next state. A visible placeholder becomes hidden,
        /// a visible logo is hidden, and a hidden logo is shown. In any other case the placeholder
        /// is shown again. An angle of 90 means hidden and -90 means shown, matching the menu
        /// handlers.
        /// </summary>
        private void btnShowLogo_Click(object sender, RoutedEventArgs e)
        {
            if (grdYourLogo.Visibility == Visibility.Visible)
            {
                grdYourLogo.Visibility = Visibility.Hidden;
                angleBtnLogo.Angle = 90;
            }
            else if (imgLogo.Visibility == Visibility.Visible)
            {
                mnuHideLogo_Click(null, null);
            }
            else if (imgLogo.Visibility == Visibility.Hidden)
            {
                mnuShowLogo_Click(null, null);
            }
            else
            {
                grdYourLogo.Visibility = Visibility.Visible;
                angleBtnLogo.Angle = -90;
            }
        }

        /// <summary>
        /// Any mouse press on the side menu panel closes the menu.
        /// </summary>
        private void pnlSideMenu_MouseDown(object sender, MouseButtonEventArgs e)
        {
            btnMenuHide_Click(null, null);
        }
    }
}
