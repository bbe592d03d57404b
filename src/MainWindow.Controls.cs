/*
 * Links the main window's roaster controls to the device and the roast chart. Incoming status
 * strings are written into the digital, analog and extra-input setting lists. Floats are converted
 * to and from pairs of 16-bit Modbus registers. Button clicks and slider moves become write
 * requests: clicks mostly set an entry's ReqWrite flag and value rather than sending anything.
 * CmdDigWrite, CmdAnaWrite and CmdBtnWrite do the actual sends, posting through RestSharp when
 * ModType is "HTTP" and otherwise writing single Modbus registers while counting ltx/lrx. Charge
 * enables Dry End, which enables the crack and Drop buttons; each event marks BT and elapsed time
 * on the chart, and Stop tears down all roast state and opens the save window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Diagnostics;
using LiveCharts;
using RestSharp;
using System.Windows.Input;
using LiveCharts.Defaults;

namespace DORVOLOR
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Applies a digital status reading to the matching SetDigWrites entry. Only "0" and "1"
        /// change the status, to "OFF" and "ON"; any other value, or a key with no match, leaves
        /// everything untouched.
        /// </summary>
        private void CekDigStatus(string skey, string sval)
        {
            // The key is upper-cased before the comparison but the stored Label is not, so labels
            // only match if they are stored in upper case.
            int id = SetDigWrites.FindIndex(a => a.Label == skey.ToUpper());
            if (id >= 0)
            {
                if (sval == "0") SetDigWrites[id].ValStatus = "OFF";
                else if (sval == "1") SetDigWrites[id].ValStatus = "ON";
            }
        }

        /// <summary>
        /// Stores an analog reading as an integer string and flags StatusChanged only when that
        /// string actually differs from the stored one, so repeated identical readings raise no new
        /// change.
        /// </summary>
        private void CekAnaStatus(string skey, string sval)
        {
            int id = SetAnaWrites.FindIndex(a => a.Label == skey.ToUpper());
            if (id >= 0)
            {
                // double.Parse throws on text that is not a number and uses the current culture's
                // decimal separator, so the caller must pass well-formed numeric text.
                double num = double.Parse(sval);
                // The cast truncates toward zero rather than rounding: "12.7" becomes "12" and
                // "-3.9" becomes "-3".
                sval = ((int)num).ToString();
                if (SetAnaWrites[id].ValStatus != sval)
                {
                    SetAnaWrites[id].ValStatus = sval;
                    SetAnaWrites[id].StatusChanged = true;
                }
            }
        }

        /// <summary>
        /// Copies the raw string into the matching extra input without parsing it; an unknown key
        /// is ignored.
        /// </summary>
        private void CekExtraInput(string skey, string sval)
        {
            int id = SetExtraInputs.FindIndex(a => a.Label == skey.ToUpper());
            if (id >= 0)
            {
                SetExtraInputs[id].Value = sval;
            }
        }

        /// <summary>
        /// Joins two 16-bit registers into a float with int1 as the low word and int2 as the high
        /// word (on a little-endian host). Example: int1 = 0x0000 and int2 = 0x3F80 give the bytes
        /// 00 00 80 3F, which read as 1.0.
        /// </summary>
        private double ConvertDW2Float(short int1, short int2) //divided word 
        {
            byte[] intBytes1 = BitConverter.GetBytes(int1);
            // After the reverse each array holds {high byte, low byte}, so index 1 is the low byte
            // used first below.
            if (BitConverter.IsLittleEndian)
                Array.Reverse(intBytes1);

            byte[] intBytes2 = BitConverter.GetBytes(int2);
            if (BitConverter.IsLittleEndian)
                Array.Reverse(intBytes2);

            // The order is low1, high1, low2, high2, which ToSingle reads little-endian, putting
            // int2 in the upper half of the float.
            byte[] bytes = new byte[] { intBytes1[1], intBytes1[0], intBytes2[1], intBytes2[0] };
            float fVal = BitConverter.ToSingle(bytes, 0);
            // The result is rounded to three decimals, so 1.23456 comes back as 1.235.
            return Math.Round(fVal, 3);
        }

        /// <summary>
        /// Same as ConvertDW2Float but with the word order swapped: int1 is the high word. Example:
        /// int1 = 0x3F80 and int2 = 0x0000 give 1.0.
        /// </summary>
        private double ConvertDW2FloatSwap(short int1, short int2) //divided word 
        {
            byte[] intBytes1 = BitConverter.GetBytes(int1);
            if (BitConverter.IsLittleEndian)
                Array.Reverse(intBytes1);

            byte[] intBytes2 = BitConverter.GetBytes(int2);
            if (BitConverter.IsLittleEndian)
                Array.Reverse(intBytes2);

            byte[] bytes = new byte[] { intBytes2[1], intBytes2[0], intBytes1[1], intBytes1[0] };
            float fVal = BitConverter.ToSingle(bytes, 0);
            return Math.Round(fVal, 3);
        }

        /// <summary>
        /// Splits a float into {low word, high word}, the inverse of ConvertDW2Float. Example: 1.0f
        /// gives big-endian bytes 3F 80 00 00, so Val1 = 0x3F80 (high) and Val2 = 0 (low), and the
        /// method returns {0, 16256}.
        /// </summary>
        private short[] ConvertFloat2DW(float fVal) //convert ke divided word 
        {
            byte[] fBytes = BitConverter.GetBytes(fVal);
            if (BitConverter.IsLittleEndian)
                Array.Reverse(fBytes);
            // The two bytes are put back in little-endian order so that ToInt16 rebuilds the high
            // word from the first two big-endian bytes.
            byte[] result = new byte[] { fBytes[1], fBytes[0] };

            // Words whose top bit is set come out negative as a short; for example -1.0f has a
            // high word of 0xBF80, which becomes -16512.
            short Val1 = BitConverter.ToInt16(result, 0);


            byte[] result2 = new byte[] { fBytes[3], fBytes[2] };

            short Val2 = BitConverter.ToInt16(result2, 0);

            // Low word first, so passing the pair back through ConvertDW2Float restores the value.
            return new short[] { Val2, Val1 };
        }

        /// <summary>
        /// Like ConvertFloat2DW but returns {high word, low word}, the inverse of
        /// ConvertDW2FloatSwap: 1.0f gives {16256, 0}.
        /// </summary>
        private short[] ConvertFloat2DWSwap(float fVal) //convert ke divided word 
        {
            byte[] fBytes = BitConverter.GetBytes(fVal);
            if (BitConverter.IsLittleEndian)
                Array.Reverse(fBytes);
            byte[] result = new byte[] { fBytes[1], fBytes[0] };

            short Val1 = BitConverter.ToInt16(result, 0);


            byte[] result2 = new byte[] { fBytes[3], fBytes[2] };

            short Val2 = BitConverter.ToInt16(result2, 0);

            return new short[] { Val1, Val2 };
        }

        /// <summary>
        /// Toggles a digital output from its icon. The image currently shown is the state being
        /// read: an on icon switches the entry to "OFF" and the off icon, any other icon otherwise
        /// to "ON". The label must match exactly, and with no match neither the entry nor the image
        /// changes.
        /// </summary>
        private void SetDigLogo(string str, System.Windows.Controls.Image img)
        {
            int id = SetDigWrites.FindIndex(a => a.Label == str);
            if (id >= 0)
            {
                var logo = new BitmapImage();
                // BitmapImage only accepts UriSource between BeginInit and EndInit; EndInit is
                // where the image is loaded.
                logo.BeginInit();
                
                if (img.Source.ToString().Contains("icon/tog_on.png"))
                {
                    SetDigWrites[id].ValWrite = "OFF";
                    logo.UriSource = new Uri("pack://application:,,,/icon/tog_off.png");
                }
                else
                {
                    SetDigWrites[id].ValWrite = "ON";
                    logo.UriSource = new Uri("pack://application:,,,/icon/tog_on.png");
                }
                logo.EndInit();
                img.Source = logo;
                // The write is only requested here; Value mirrors ValWrite at once, so the stored
                // value reflects the click before any reply from the device.
                SetDigWrites[id].ReqWrite = true;
                SetDigWrites[id].Value = SetDigWrites[id].ValWrite;
            }
        }

        /// <summary>
        /// Each toggle button passes its fixed label and image to SetDigLogo; the label must match
        /// a SetDigWrites Label character for character.
        /// </summary>
        private void btnBurner_Click(object sender, RoutedEventArgs e)
        {
            SetDigLogo("BURNER", imgBurner);
        }

        private void btnCooling_Click(object sender, RoutedEventArgs e)
        {
            SetDigLogo("COOLING", imgCooling);
        }

        private void btnAgitator_Click(object sender, RoutedEventArgs e)
        {
            SetDigLogo("AGITATOR", imgAgitator);
        }

        private void btnLamp_Click(object sender, RoutedEventArgs e)
        {
            SetDigLogo("LAMP", imgLamp);
        }

        private void btnHopper_Click(object sender, RoutedEventArgs e)
        {
            SetDigLogo("FLAP HOPPER", imgHopper);
        }

        private void btnDrum_Click(object sender, RoutedEventArgs e)
        {
            SetDigLogo("DRUM DOOR", imgDrum);
        }

        private void btnFlap_Click(object sender, RoutedEventArgs e)
        {
            SetDigLogo("FLAP COOLER", imgFlap);
        }

        /// <summary>
        /// Sends an ON or OFF command for the digital output at index id, and does nothing when id
        /// is negative (a FindIndex miss). cmd is compared case-insensitively.
        /// </summary>
        private void CmdDigWrite(int id, string cmd)
        {
            if(id>=0)
            {
                var dig = SetDigWrites[id];
                // In HTTP mode the stored CommandOn or CommandOff text is posted as the request
                // resource on the shared restClient.
                if(SetModbus.ModType == "HTTP")
                {
                    string s = "";
                    if (cmd.ToUpper() == "ON")
                    {
                        s = dig.CommandOn;
                    }
                    else if (cmd.ToUpper() == "OFF")
                    {
                        s = dig.CommandOff;
                    }
                    var requestPost = new RestRequest(s, Method.Post);
                    restClient.Execute(requestPost);
                }
                else
                {
                    if (cmd.ToUpper() == "ON")
                    {
                        // In Modbus mode lstOnReg, lstOnUid and lstOnVal are parallel lists read
                        // at the same index, so the uid and value lists need at least as many
                        // entries as the register list. Each register is written after switching
                        // the unit identifier.
                        for (int i = 0; i < dig.lstOnReg.Count; i++)
                        {
                            // ltx counts the write before it is sent and lrx only after
                            // WriteSingleRegister returns, so a write that throws leaves ltx one
                            // ahead of lrx.
                            ltx++;
                            MyModbus.UnitIdentifier = dig.lstOnUid[i];
                            MyModbus.WriteSingleRegister(dig.lstOnReg[i], dig.lstOnVal[i]);
                            lrx++;
                        }
                    }
                    else if (cmd.ToUpper() == "OFF")
                    {
                        for (int i = 0; i < dig.lstOffReg.Count; i++)
                        {
                            ltx++;
                            MyModbus.UnitIdentifier = dig.lstOffUid[i];
                            MyModbus.WriteSingleRegister(dig.lstOffReg[i], dig.lstOffVal[i]);
                            lrx++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes an integer setpoint for the analog output at index id. An empty Command skips the
        /// write in both modes, not only in HTTP mode.
        /// </summary>
        private void CmdAnaWrite(int id, int val)
        {
            if (id >=0 )
            {
                var ana = SetAnaWrites[id];
                string s = ana.Command;
                if(s!="")
                {
                    if (SetModbus.ModType == "HTTP")
                    {
                        string vals = val.ToString();
                        // The value is appended directly to the command text: a command "X" and
                        // val 75 post "X75".
                        string cmds = ana.Command + vals;

                        var requestPost = new RestRequest(cmds, Method.Post);
                        restClient.Execute(requestPost);
                    }
                    else
                    {
                        // Only the first uid and register are used, and the cast to ushort wraps
                        // negative values, so -1 is written as 65535.
                        if (ana.lstCmdUid.Count > 0 && ana.lstCmdReg.Count>0)
                        {
                            ltx++;
                            MyModbus.UnitIdentifier = ana.lstCmdUid[0];
                            MyModbus.WriteSingleRegister(ana.lstCmdReg[0], (ushort)val);
                            lrx++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sends the command of a configured button. As with the analog write, an empty Command
        /// disables it in both modes; in Modbus mode every register in lstCmdReg is written with
        /// its parallel uid and value.
        /// </summary>
        private void CmdBtnWrite(int id)
        {
            if(id >= 0)
            {
                var btn = SetButtons[id];
                string s = btn.Command;
                if (s != "")
                {
                    if(SetModbus.ModType == "HTTP")
                    {
                            string cmds = btn.Command;
                            var requestPost = new RestRequest(cmds, Method.Post);
                            restClient.Execute(requestPost);
                    }
                    else
                    {
                        for (int i = 0; i < btn.lstCmdReg.Count; i++)
                        {
                            ltx++;
                            MyModbus.UnitIdentifier = btn.lstCmdUid[i];
                            MyModbus.WriteSingleRegister(btn.lstCmdReg[i], btn.lstCmdVal[i]);
                            lrx++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resets the session display. The RESET output is flagged for an ON write only while
        /// connected, but its icon is still synced from CommandOn whenever an enabled RESET entry
        /// exists. After that the graphs, the ltx/lrx counters and the batch text fields are
        /// cleared.
        /// </summary>
        public void btnReset_Click(object sender, RoutedEventArgs e)
        {
            int id = SetDigWrites.FindIndex(a => a.Label == "RESET" && a.Enable);

            if (bConnected && id >= 0)
            {
                SetDigWrites[id].ValWrite = "ON";
                SetDigWrites[id].ReqWrite = true;
            }

            if (id >= 0)
            {
                SetToggleButton(SetDigWrites[id].CommandOn);
            }

            ResetGraphics();
            ResetGraphicsB();
            lrx = 0;
            ltx = 0;
            txtSingleorigin.Text = "-";
            txtCap.Text = "-";
            txtChargeTemp.Text = "-";
            txtDropTemp.Text = "-";
            txtDuration.Text = "-";
            txtDevelop.Text = "-";
            txtOperator.Text = "-";
            txtType.Text = "-";
        }

        /// <summary>
        /// Starts the roast at charge. It records the charge time and clears the turning-point
        /// time, flags the enabled CHARGE button for writing, and switches from preheating to
        /// roasting. It then empties every chart series and every sample buffer, so the new curve
        /// starts fresh at t = 0.
        /// </summary>
        private void btnCharge_Click(object sender, RoutedEventArgs e)
        {
            _chargeAt = DateTime.Now; _tpAt = null; int id = SetButtons.FindIndex(a => a.Label == "CHARGE" && a.Enable);
            if (id >= 0)
            {
                SetButtons[id].ReqWrite = true;
            }
            Ev_Charge = true;
            bPreheating = false;
            bRoasting = true;
            bCharge = true;
            dtStart = System.DateTime.Now;

            // The clock is zeroed here, before the marker below, so visCharge.X always comes out
            // as 0 + 0/60 = 0.
            TimeAll = "00:00";
            TimeMin = 0;
            TimeSec = 0;

            // Series are created only when missing, then cleared through the non-generic IList so
            // that all six are handled the same way.
            if (SerBT.Values == null) SerBT.Values = new ChartValues<ObservablePoint>();
            if (SerET.Values == null) SerET.Values = new ChartValues<ObservablePoint>();
            if (SerDamper.Values == null) SerDamper.Values = new ChartValues<ObservablePoint>();
            if (SerBurner.Values == null) SerBurner.Values = new ChartValues<ObservablePoint>();
            if (SerROR.Values == null) SerROR.Values = new ChartValues<ObservablePoint>();
            if (SerDrum.Values == null) SerDrum.Values = new ChartValues<ObservablePoint>();
            (SerBT.Values as System.Collections.IList).Clear();
            (SerET.Values as System.Collections.IList).Clear();
            (SerDamper.Values as System.Collections.IList).Clear();
            (SerBurner.Values as System.Collections.IList).Clear();
            (SerROR.Values as System.Collections.IList).Clear();
            (SerDrum.Values as System.Collections.IList).Clear();
            lstBTtemp.Clear();
            lstETtemp.Clear();
            lstDTtemp.Clear();
            lstTStemp.Clear();
            lstBTs.Clear();
            lstETs.Clear();
            lstRORs.Clear();
            lstBTdec.Clear();
            // NaN marks "no previous sample", so the live ROR smoothing and the last rate-of-rise
            // time start again from the next reading.
            _rorEmaLive = double.NaN;
            _lastRoTimeMin = double.NaN;

            // Auto-plot BT/ET saat Charge: titik pertama di t=0 dengan suhu terkini.
            ROR_lastBT = 0; lastBT = 0; lastET = 0;
            try
            {
                double charT = 0;
                // A BT or ET point is seeded at t = 0 only when the displayed value parses to a
                // positive number. ROR_lastBT takes the charge BT, so the first rate-of-rise is
                // measured from the charge temperature rather than from 0.
                double btNow = String2Double(txtBT.Text);
                double etNow = String2Double(txtET.Text);
                bool btRow = !double.IsNaN(btNow) && btNow > 0;
                bool etRow = !double.IsNaN(etNow) && etNow > 0;
                if (btRow && SerBT.Values != null)
                { (SerBT.Values as System.Collections.IList).Add(new ObservablePoint(charT, btNow)); lastBT = btNow; ROR_lastBT = btNow; }
                if (etRow && SerET.Values != null)
                { (SerET.Values as System.Collections.IList).Add(new ObservablePoint(charT, etNow)); lastET = etNow; }
            }
            catch { lastBT = 0; lastET = 0; ROR_lastBT = 0; }

            // Prediction curves from the previous roast are hidden, and the event list is cleared,
            // so no earlier events carry over.
            serPredBt.Visibility = Visibility.Hidden;
            serPredEt.Visibility = Visibility.Hidden;
            serPredRor.Visibility = Visibility.Hidden;

            SerProg.Visibility = Visibility.Visible;
            secProg.Value = 0;
            MyEvents.Clear();

            var btnVal = txtBT.Text;
            txtChargeVal.Text = btnVal + "°";
            txtChargeTime.Text = TimeAll;
            visCharge.X = TimeMin + ((double)TimeSec / 60);
            // The charge marker's Y uses the same BT text that is shown in txtChargeVal.
            visCharge.Y = String2Double(btnVal);

            pnlCharge.Visibility = Visibility.Visible;

            btnCharge.Opacity = 0.3;
            btnCharge.IsEnabled = false;
            // Charge can only be pressed once per roast; Dry End becomes the next available event.
            btnDryEnd.IsEnabled = true;

            // The auto-event sequence index restarts from its first event.
            if (bAutoEvent) { idAutoEvent = 0; }
            dtEvent = System.DateTime.Now;
            if (id >= 0)
            {
                SetToggleButton(SetButtons[id].Command);
            }
            // The notification step is set for this phase, and TimerScroll_Tick is called directly
            // so the display updates without waiting for the next timer tick.
            Notif_Step = 3;
            Notif_No = 0;
            TimerScroll_Tick(null, null);
        }

        /// <summary>
        /// Ends roasting at drop. Auto events are turned off, the state moves to cooling, and the
        /// DROP button is flagged for writing. The current BT and elapsed time are recorded as the
        /// drop marker, and both Drop and 2nd Crack are disabled.
        /// </summary>
        private void btnDrop_Click(object sender, RoutedEventArgs e)
        {
            bAutoEvent = false;
            bRoasting = false;
            bDevelop = false;
            bCooling = true;
            Ev_Drop = true;
            bDrop = true;

            int id = SetButtons.FindIndex(a => a.Label == "DROP" && a.Enable);
            if (id >= 0)
            {
                SetButtons[id].ReqWrite = true;
            }

            var btnVal = txtBT.Text;
            txtDropVal.Text = btnVal + "°";
            txtDropTime.Text = TimeAll;
            // Minutes plus seconds as a fraction of a minute: 9:30 gives 9 + 30/60 = 9.5 on the
            // chart's time axis.
            visDrop.X = TimeMin + ((double)TimeSec / 60);
            visDrop.Y = String2Double(btnVal);

            pnlDrop.Visibility = Visibility.Visible;

            btnDrop.IsEnabled = false;
            btnCrack2.IsEnabled = false;

            btnDrop.Opacity = 0.3;
            btnCrack2.Opacity = 0.3;

            dtEvent = System.DateTime.Now; dtDrop = dtEvent;
            if (id >= 0)
            {
                SetToggleButton(SetButtons[id].Command);
            }
            Notif_Step = 7;
            Notif_No = 0;
            TimerScroll_Tick(null, null);
            // When a cool-end time is set, the timer is stopped before its interval is changed so
            // that it counts PrefCoolend minutes from this drop. Any error here is swallowed so
            // the drop itself still completes.
            try { if (SetRoastPref.PrefCoolend > 0) { TimerCoolend.Stop(); TimerCoolend.Interval = TimeSpan.FromMinutes(SetRoastPref.PrefCoolend); TimerCoolend.Start(); } } catch { }
            serPredBt.Visibility = Visibility.Hidden; serPredEt.Visibility = Visibility.Hidden; serPredRor.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Syncs the toggle icons with a command string. Every digital output whose CommandOn or
        /// CommandOff text occurs inside cmd gets the matching icon. The two checks are
        /// independent, so when both occur the off icon, set second, remains. Labels outside the
        /// seven listed get no image.
        /// </summary>
        private void SetToggleButton(string cmd)
        {
            foreach (var dgw in SetDigWrites)
            {
                if (cmd.Contains(dgw.CommandOn))
                {
                    var logo = new BitmapImage();
                    logo.BeginInit();
                    logo.UriSource = new Uri("pack://application:,,,/icon/tog_on.png");
                    if (dgw.Label == "BURNER")
                    {
                        imgBurner.Source = logo;
                    }
                    else if (dgw.Label == "COOLING")
                    {
                        imgCooling.Source = logo;
                    }
                    else if (dgw.Label == "AGITATOR")
                    {
                        imgAgitator.Source = logo;
                    }
                    else if (dgw.Label == "LAMP")
                    {
                        imgLamp.Source = logo;
                    }
                    else if (dgw.Label == "FLAP HOPPER")
                    {
                        imgHopper.Source = logo;
                    }
                    else if (dgw.Label == "DRUM DOOR")
                    {
                        imgDrum.Source = logo;
                    }
                    else if (dgw.Label == "FLAP COOLER")
                    {
                        imgFlap.Source = logo;
                    }
                    logo.EndInit();
                }
                if (cmd.Contains(dgw.CommandOff))
                {
                    var logo = new BitmapImage();
                    logo.BeginInit();
                    logo.UriSource = new Uri("pack://application:,,,/icon/tog_off.png");
                    if (dgw.Label == "BURNER")
                    {
                        imgBurner.Source = logo;
                    }
                    else if (dgw.Label == "COOLING")
                    {
                        imgCooling.Source = logo;
                    }
                    else if (dgw.Label == "AGITATOR")
                    {
                        imgAgitator.Source = logo;
                    }
                    else if (dgw.Label == "LAMP")
                    {
                        imgLamp.Source = logo;
                    }
                    else if (dgw.Label == "FLAP HOPPER")
                    {
                        imgHopper.Source = logo;
                    }
                    else if (dgw.Label == "DRUM DOOR")
                    {
                        imgDrum.Source = logo;
                    }
                    else if (dgw.Label == "FLAP COOLER")
                    {
                        imgFlap.Source = logo;
                    }
                    logo.EndInit();
                }
            }
        }

        /// <summary>
        /// Turns a slider move into an analog write request. Changes are ignored until the slider
        /// has been pressed (bClicked comes from PreviewMouseDown). The slider value is truncated,
        /// then scaled as value × Factor + Offset, with empty Factor and Offset meaning 1 and 0.
        /// </summary>
        private void sldAna_ValueChanged(clsSetAnaWrite ana, double e, TextBlock txt)
        {
            if (!ana.bClicked)
                return;

            var dval = (int)e;

            string fctr = ana.Factor;
            string offs = ana.Offset;

            if (fctr == "")
                fctr = "1";

            if (offs == "")
                offs = "0";

            // Example: slider 50, Factor "2", Offset "10" give 50 × 2 + 10 = 110, rounded to an
            // int.
            double opval_ = (dval * String2Float(fctr)) + String2Float(offs);
            int opval = (int)Math.Round(opval_, 0);

            try
            {
                // Values that are not a multiple of Scala are dropped without a write: with Scala
                // "5", 110 passes but 112 returns here. A non-numeric or zero Scala throws inside
                // the try, so the check is skipped and the value goes through.
                var step = opval % int.Parse(ana.Scala);
                if (step > 0)
                    return;
            }
            catch { }

            // ValWrite holds the scaled device value, while ValSlide and the text show the raw
            // slider position.
            ana.ValWrite = opval.ToString();
            ana.ValSlide = dval;
            txt.Text = dval.ToString();

            // Whatever the label, a write is requested only when Action is "Modbus Command" or
            // "HTTP".
            if (ana.Label == "BURNER")
            {
                if (ana.Action == "Modbus Command" || ana.Action == "HTTP")
                {
                    ana.ReqWrite = true;
                }
            }
            else
            {
                if (ana.Action == "Modbus Command" || ana.Action == "HTTP")
                {
                    ana.ReqWrite = true;
                }
            }
        }

        /// <summary>
        /// Slider N drives SetAnaWrites[N-1] and its own text block, so the list needs at least
        /// four entries.
        /// </summary>
        private void sldAna1_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            sldAna_ValueChanged(SetAnaWrites[0], e.NewValue, txtAna1);
        }

        private void sldAna2_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            sldAna_ValueChanged(SetAnaWrites[1], e.NewValue, txtAna2);
        }

        private void sldAna3_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            sldAna_ValueChanged(SetAnaWrites[2], e.NewValue, txtAna3);
        }

        private void sldAna4_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            sldAna_ValueChanged(SetAnaWrites[3], e.NewValue, txtAna4);
        }

        /// <summary>
        /// The preview event runs before the slider handles the press, so the flag is already set
        /// when the ValueChanged caused by that click arrives.
        /// </summary>
        private void sldAna1_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            SetAnaWrites[0].bClicked = true;
            SetAnaWrites[0].bMouseDown = true;
        }

        private void sldAna2_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            SetAnaWrites[1].bClicked = true;
            SetAnaWrites[1].bMouseDown = true;
        }

        private void sldAna3_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            SetAnaWrites[2].bClicked = true;
            SetAnaWrites[2].bMouseDown = true;
        }

        private void sldAna4_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            SetAnaWrites[3].bClicked = true;
            SetAnaWrites[3].bMouseDown = true;
        }

        /// <summary>
        /// Opens the hyperlink's target through the shell.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            Process.Start(e.Uri.ToString());
        }

        /// <summary>
        /// Marks dry end by hand. It first removes any predicted-event marker, moving it off the
        /// plot to (-10, -10) and collapsing it. It then records BT and elapsed time as the dry-end
        /// marker, and enables 1st Crack, 2nd Crack and Drop.
        /// </summary>
        private void btnDryEnd_Click(object sender, RoutedEventArgs e)
        {
            // MANUAL DRY END — clear prediksi.
            visPred_.X = -10; visPred_.Y = -10; txtVisPred.Text = ""; visPred.Visibility = System.Windows.Visibility.Collapsed;
            int id = SetButtons.FindIndex(a => a.Label == "DRY END" && a.Enable);

            if (id >= 0)
            {
                SetButtons[id].ReqWrite = true;
            }

            Ev_DryEnd = true;
            // bDryending is cleared together with setting bDryend, so the pending dry-end state
            // does not outlast the event.
            bDryend = true; bDryending = false;

            var btnVal = txtBT.Text;
            txtDryEndVal.Text = btnVal + "°";
            txtDryEndTime.Text = TimeAll;
            visDryEnd.X = TimeMin + ((double)TimeSec / 60);
            visDryEnd.Y = String2Double(btnVal);

            pnlDryEnd.Visibility = Visibility.Visible;

            btnDryEnd.Opacity = 0.3;
            btnDryEnd.IsEnabled = false;
            btnCrack1.IsEnabled = true;
            btnCrack2.IsEnabled = true;
            btnDrop.IsEnabled = true;

            if (id >= 0)
            {
                SetToggleButton(SetButtons[id].Command);
            }
            Notif_Step = 4;
            Notif_No = 0;
            TimerScroll_Tick(null, null);
        }

        /// <summary>
        /// Marks first crack by hand. It clears the prediction, records the marker and disables
        /// only this button.
        /// </summary>
        private void btnCrack1_Click(object sender, RoutedEventArgs e)
        {
            // MANUAL 1ST CRACK — clear prediksi.
            visPred_.X = -10; visPred_.Y = -10; txtVisPred.Text = ""; visPred.Visibility = System.Windows.Visibility.Collapsed;
            int id = SetButtons.FindIndex(a => a.Label == "1ST CRACK" && a.Enable);

            if (id >= 0)
            {
                SetButtons[id].ReqWrite = true;
            }

            Ev_Crack1 = true;
            bCrack1 = true; bCracking1 = false;
            var btnVal = txtBT.Text;
            txtCrack1Val.Text = btnVal + "°";
            txtCrack1Time.Text = TimeAll;
            visCrack1.X = TimeMin + ((double)TimeSec / 60);
            visCrack1.Y = String2Double(btnVal);

            pnlCrack1.Visibility = Visibility.Visible;

            btnCrack1.Opacity = 0.3;
            btnCrack1.IsEnabled = false;

            // The development clock starts at this moment, and bDevelop switches the roast into
            // its development phase.
            dtDev = System.DateTime.Now; dtCrack1At = dtDev;
            bDevelop = true;
            if (id >= 0)
            {
                SetToggleButton(SetButtons[id].Command);
            }
            Notif_Step = 5;
            Notif_No = 0;
            TimerScroll_Tick(null, null);
        }

        /// <summary>
        /// Marks second crack by hand. It clears the prediction and records the marker; unlike
        /// first crack, it does not touch the development timing.
        /// </summary>
        private void btnCrack2_Click(object sender, RoutedEventArgs e)
        {
            // MANUAL 2ND CRACK — clear prediksi.
            visPred_.X = -10; visPred_.Y = -10; txtVisPred.Text = ""; visPred.Visibility = System.Windows.Visibility.Collapsed;
            int id = SetButtons.FindIndex(a => a.Label == "2ND CRACK" && a.Enable);

            if (id >= 0)
            {
                SetButtons[id].ReqWrite = true;
            }

            Ev_Crack2 = true;
            bCrack2 = true;
            var btnVal = txtBT.Text;
            txtCrack2Val.Text = btnVal + "°";
            txtCrack2Time.Text = TimeAll;
            visCrack2.X = TimeMin + ((double)TimeSec / 60);
            visCrack2.Y = String2Double(btnVal);

            pnlCrack2.Visibility = Visibility.Visible;

            btnCrack2.Opacity = 0.3;
            btnCrack2.IsEnabled = false;

            if (id >= 0)
            {
                SetToggleButton(SetButtons[id].Command);
            }
            Notif_Step = 6;
            Notif_No = 0;
            TimerScroll_Tick(null, null);
        }

        /// <summary>
        /// Flags the enabled COOL END button for writing and marks cool end. sender and e are not
        /// used, which lets btnStop_Click call it with nulls.
        /// </summary>
        private void btnCoolEnd_Click(object sender, RoutedEventArgs e)
        {
            int id = SetButtons.FindIndex(a => a.Label == "COOL END" && a.Enable);
            if (id >= 0)
            {
                SetButtons[id].ReqWrite = true;
            }
            Ev_CoolEnd = true;
            bCoolend = true;
            if (id >= 0)
            {
                SetToggleButton(SetButtons[id].Command);
            }
        }

        /// <summary>
        /// Each link button opens a fixed web page through the shell.
        /// </summary>
        private void btnLinkHome_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("https://roaster-vendor.example/");
        }

        private void btnLinkCek_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("https://roaster-vendor.example/tutorial-app/");
        }

        private void btnLinkHelp_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("https://roaster-vendor.example/tutorial-app");
        }

        /// <summary>
        /// Hard stop: ends all roast timing and state whatever phase the roast is in.
        /// </summary>
        private void btnStop_Click(object sender, RoutedEventArgs e)
        {
            // Stop = hard stop — semua timer/state roasting berhenti.
            _chargeAt = null; _tpAt = null;
            TimerCoolend.Stop();
            // Cool end runs before the flags are reset, so its write request and icon sync take
            // effect, but Ev_CoolEnd and bCoolend end up false again just below.
            btnCoolEnd_Click(null, null);
            Ev_Charge = false; Ev_DryEnd = false; Ev_Crack1 = false; Ev_Crack2 = false; Ev_Drop = false; Ev_CoolEnd = false;
            bPreheating = false; bRoasting = false; bDevelop = false; bCooling = false; bStarted = false;
            bCharge = false; bTP = false; bDryend = false; bCrack1 = false; bCrack2 = false; bDrop = false; bCoolend = false;
            bDryending = false; bCracking1 = false;
            TimerTime.Stop();
            // lepas handler tick timer
            TimerTime.Tick -= TimerTime_Tick;
            Notif_Step = 1; Notif_No = 0;

            // CLEAR PREDIKSI saat STOP: kembalikan visPred ke (-10,-10) supaya tidak nongol lagi.
            visPred_.X = -10; visPred_.Y = -10; txtVisPred.Text = "";
            visPred.Visibility = System.Windows.Visibility.Collapsed;

            btnStart.Visibility = Visibility.Visible;
            btnStop.Visibility = Visibility.Collapsed;

            btnDisconnect.IsEnabled = true;
            // All event buttons are dimmed and disabled until a new start; auto events are
            // switched off and shown in their idle state.
            btnCharge.Opacity = 0.3; btnDryEnd.Opacity = 0.3; btnCrack1.Opacity = 0.3; btnCrack2.Opacity = 0.3; btnDrop.Opacity = 0.3;
            btnCharge.IsEnabled = false; btnDryEnd.IsEnabled = false; btnCrack1.IsEnabled = false; btnCrack2.IsEnabled = false; btnDrop.IsEnabled = false;
            btnAutoEvents.IsEnabled = false; bAutoEvent = false;
            btnAutoEventsRun.Visibility = System.Windows.Visibility.Collapsed;
            btnAutoEvents.Visibility = System.Windows.Visibility.Visible;

            try
            {
                // Navigation is given back after the roast; any error here is ignored so the stop
                // still completes.
                btnHome.IsEnabled = true; btnHome.Opacity = 1.0;
                btnInventory.IsEnabled = true; btnInventory.Opacity = 1.0;
            }
            catch { }

            // Kembalikan setting Mark Charge ke nilai awal.
            SetRoastPref.MarkCharge = _origMarkChargeSetting;
            // Mode Charge reset ke Hybrid setelah roast selesai (next roast default Hybrid).
            _chargeMode = ChargeMode.Hybrid;

            // Buka Save Window.
            try
            {
                // The save window opens modelessly and is owned by this window. A failure is
                // reported in a message box instead of aborting the stop.
                var saveWin = new SaveWindow();
                saveWin.Owner = this;
                saveWin.Show();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Gagal membuka Save Window:\n" + ex.Message, "Save", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            // A final refresh so the display shows the stopped state at once.
            TimerScroll_Tick(null, null);
        }
    }
}
