/*
 * Loads a key=value settings text file into the main window's shared state and controls, and
 * switches the view to an inventory window. LoadSettings chooses which file to read, preferring
 * the copy under C:\Dorvolor and creating it from the application-folder copy when it is missing.
 * It then hides the optional panels and empties the record collections SetInputs, SetExtraInputs,
 * SetAnaWrites, SetDigWrites and SetButtons. Next it parses each line into those collections and
 * into SetModbus, SetHttp, SetRoastPref and the Set_ flags, showing and filling panels, sliders
 * and labels as matching lines arrive, so line order in the file decides which slot a record
 * takes. btnOpenFile_Click reuses or creates an InventoryWindow and hides this window behind it.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;

namespace DORVOLOR
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Reads one settings file line by line and applies each known key right away, so the UI is
        /// updated while parsing rather than afterwards. Every parse error not wrapped in its own
        /// try reaches the outer catch. That ends the whole load at the failing line: later lines,
        /// the marker buttons and the logo step are then skipped.
        /// </summary>
        public void LoadSettings()
        {
            try
            {
                // Ends true only when the C:\Dorvolor copy already existed or was just copied
                // there; otherwise the application-folder file is read.
                bool usingProgramData = false;
                string programDataPath = @"C:\Dorvolor\Settings.txt";
                string programDataDir = @"C:\Dorvolor";

                string appDataPath = AppDomain.CurrentDomain.BaseDirectory + "\\Settings.txt";

                // The application-folder copy must exist even when the C:\Dorvolor copy does. If
                // it is missing, the method returns before any panel or collection is reset, so
                // the window keeps whatever the previous load set.
                if (File.Exists(appDataPath) == false)
                    return;

                // Cek apakah ProgramData\Settings.txt ada
                if (File.Exists(programDataPath))
                {
                    // An existing C:\Dorvolor copy is used as is. The application-folder file is
                    // neither compared with it nor copied again, so once that copy exists, edits
                    // to the application-folder file are not read.
                    usingProgramData = true;
                }
                else
                {
                    try
                    {
                        // Copy otomatis ke ProgramData
                        if (!Directory.Exists(programDataDir))
                        {
                            Directory.CreateDirectory(programDataDir);
                        }

                        // File.Copy without the overwrite flag throws if the target exists; the
                        // File.Exists check above keeps this to the case where it was missing. Any
                        // failure leaves usingProgramData false and falls back to the
                        // application-folder file.
                        File.Copy(appDataPath, programDataPath);
                        usingProgramData = true;
                    }
                    catch (Exception ex)
                    {
                        // Jika copy gagal (misalnya permission), pakai file lama
                        ex.ToString();
                    }
                }

                // Tentukan file mana yang dibaca (File Baru / File Lama)
                string settingsFile = appDataPath;
                if (usingProgramData == true)
                {
                    settingsFile = programDataPath;
                }

                // Optional panels are reset before parsing, so after a reload only those whose
                // lines are present become visible again. The analog panels use Hidden rather than
                // Collapsed, which keeps their layout space.
                panExtraInput1.Visibility = Visibility.Collapsed;
                panExtraInput2.Visibility = Visibility.Collapsed;
                panExtraInput3.Visibility = Visibility.Collapsed;
                panExtraInput4.Visibility = Visibility.Collapsed;

                pnlAna1.Visibility = Visibility.Hidden;
                pnlAna2.Visibility = Visibility.Hidden;
                pnlAna3.Visibility = Visibility.Hidden;
                pnlAna4.Visibility = Visibility.Hidden;

                pnlBtnBurner.Visibility = Visibility.Collapsed;
                pnlBtnCooling.Visibility = Visibility.Collapsed;
                pnlBtnAgitator.Visibility = Visibility.Collapsed;
                pnlBtnLamp.Visibility = Visibility.Collapsed;
                pnlBtnHopper.Visibility = Visibility.Collapsed;
                pnlBtnDrum.Visibility = Visibility.Collapsed;
                pnlBtnFlap.Visibility = Visibility.Collapsed;

                // Emptying the lists stops a reload from duplicating records, and the slot
                // numbering below relies on each Count starting at zero.
                SetInputs.Clear();
                SetExtraInputs.Clear();
                SetAnaWrites.Clear();
                SetDigWrites.Clear();
                SetButtons.Clear();

                // Only these three flags fall back to false when their key is absent. SetMachine,
                // SetModbus, SetHttp, SetRoastPref, Set_Buzzer and Set_Warning are not reset, so a
                // missing key keeps the value from the previous load or the initial value.
                Set_AiPredict = false;
                Set_BlinkBtn = false;
                Set_PredCursor = false;

                using (StreamReader sr = File.OpenText(settingsFile))
                {
                    string s = String.Empty;
                    while ((s = sr.ReadLine()) != null)
                    {
                        string[] temp = s.Split('=');

                        // Lines with no '=' are skipped, blank lines among them.
                        if (temp.Length <= 1)
                            continue;

                        // Rebuilds the full value when it contains further '=' signs:
                        // "HttpPass=a=b" splits into three parts, and removing "HttpPass=" yields
                        // "a=b". Replace removes every occurrence of the key plus '=', so the same
                        // text inside the value is removed too.
                        temp[1] = s.Replace(temp[0] + "=", "");
                        // Keys are matched exactly, with case and surrounding spaces significant,
                        // and unknown keys are ignored. A repeated scalar key ends with the last
                        // value, while each repeated record key appends another record.
                        switch (temp[0])
                        {
                            case "Machine":
                                SetMachine = temp[1];
                                txtMachine.Text = SetMachine;
                                break;

                            case "ModType":
                                SetModbus.ModType = temp[1];
                                break;

                            case "ComPort":
                                SetModbus.ComPort = temp[1];
                                break;

                            case "Timeout":
                                SetModbus.Timeout = temp[1];
                                break;

                            case "Input":
                                string[] tempInput = temp[1].Split('#');
                                // In C# a continue inside the switch moves to the next file line,
                                // so a record with too few '#' fields is dropped without any
                                // message. Input needs at least six fields.
                                if (tempInput.Length <= 5)
                                    continue;

                                // For "a#b#c#d#e#f" the six fields fill Slave through Decode and
                                // Command is left unset; a seventh field becomes Command, and any
                                // further fields are ignored.
                                clsSetInput inputx = new clsSetInput();
                                inputx.Slave = tempInput[0];
                                inputx.Register = tempInput[1];
                                inputx.Function = tempInput[2];
                                inputx.Divider = tempInput[3];
                                inputx.Mode = tempInput[4];
                                inputx.Decode = tempInput[5];

                                if (tempInput.Length > 6)
                                    inputx.Command = tempInput[6];

                                SetInputs.Add(inputx);
                                break;

                            case "Digital":
                                string[] tempDigW = temp[1].Split('#');
                                // Digital needs at least seven fields; any beyond the seventh are
                                // ignored.
                                if (tempDigW.Length <= 6)
                                    continue;

                                clsSetDigWrite digwx = new clsSetDigWrite();
                                // bool.Parse accepts only "True" or "False", ignoring case and
                                // surrounding spaces. Any other text throws, which ends the whole
                                // load through the outer catch.
                                digwx.Enable = bool.Parse(tempDigW[0]);
                                digwx.Label = tempDigW[1];
                                digwx.CommandOn = tempDigW[2];
                                digwx.CommandOff = tempDigW[3];
                                digwx.Status = tempDigW[4];
                                digwx.ValOn = tempDigW[5];
                                digwx.ValOff = tempDigW[6];

                                getCmdListDig(digwx);
                                SetDigWrites.Add(digwx);
                                // Labels must match exactly in upper case. A record with any other
                                // label is still stored but shows no button panel, and two records
                                // with the same label show the same panel.
                                if (digwx.Label == "BURNER")
                                {
                                    pnlBtnBurner.Visibility = Visibility.Visible;
                                }
                                else if (digwx.Label == "COOLING")
                                {
                                    pnlBtnCooling.Visibility = Visibility.Visible;
                                }
                                else if (digwx.Label == "AGITATOR")
                                {
                                    pnlBtnAgitator.Visibility = Visibility.Visible;
                                }
                                else if (digwx.Label == "LAMP")
                                {
                                    pnlBtnLamp.Visibility = Visibility.Visible;
                                }
                                else if (digwx.Label == "FLAP HOPPER")
                                {
                                    pnlBtnHopper.Visibility = Visibility.Visible;
                                }
                                else if (digwx.Label == "DRUM DOOR")
                                {
                                    pnlBtnDrum.Visibility = Visibility.Visible;
                                }
                                else if (digwx.Label == "FLAP COOLER")
                                {
                                    pnlBtnFlap.Visibility = Visibility.Visible;
                                }
                                break;

                            case "Analog":
                                string[] tempAnaW = temp[1].Split('#');
                                // Analog needs at least ten fields.
                                if (tempAnaW.Length <= 9)
                                    continue;

                                clsSetAnaWrite anawx = new clsSetAnaWrite();
                                anawx.Enable = bool.Parse(tempAnaW[0]);
                                anawx.Label = tempAnaW[1];
                                anawx.Action = tempAnaW[2];
                                anawx.Scala = tempAnaW[3];
                                anawx.Command = tempAnaW[4];
                                anawx.Status = tempAnaW[5];
                                anawx.Offset = tempAnaW[6];
                                anawx.Factor = tempAnaW[7];
                                anawx.Min = tempAnaW[8];
                                anawx.Max = tempAnaW[9];

                                getCmdListAna(anawx);
                                SetAnaWrites.Add(anawx);
                                // The slot is SetAnaWrites.Count after the Add, which counts
                                // disabled records too. With a disabled first line and an enabled
                                // second line, panel 1 stays hidden and the second line fills slot
                                // 2. A fifth or later record is stored but gets no slider.
                                if (anawx.Enable == true)
                                {
                                    if (SetAnaWrites.Count == 1)
                                    {
                                        // int.Parse on Min, Max and Scala throws on decimals or
                                        // empty text and ends the load. The slider starts at Min,
                                        // and the text box shows the raw Min string.
                                        sldAna1.Minimum = int.Parse(anawx.Min);
                                        sldAna1.Maximum = int.Parse(anawx.Max);
                                        sldAna1.SmallChange = int.Parse(anawx.Scala);
                                        sldAna1.Value = int.Parse(anawx.Min);
                                        txtAna1.Text = anawx.Min;
                                        lblAna1.Text = anawx.Label;
                                        pnlAna1.Visibility = Visibility.Visible;
                                    }
                                    else if (SetAnaWrites.Count == 2)
                                    {
                                        sldAna2.Minimum = int.Parse(anawx.Min);
                                        sldAna2.Maximum = int.Parse(anawx.Max);
                                        sldAna2.SmallChange = int.Parse(anawx.Scala);
                                        sldAna2.Value = int.Parse(anawx.Min);
                                        txtAna2.Text = anawx.Min;
                                        lblAna2.Text = anawx.Label;
                                        pnlAna2.Visibility = Visibility.Visible;
                                    }
                                    else if (SetAnaWrites.Count == 3)
                                    {
                                        sldAna3.Minimum = int.Parse(anawx.Min);
                                        sldAna3.Maximum = int.Parse(anawx.Max);
                                        sldAna3.SmallChange = int.Parse(anawx.Scala);
                                        sldAna3.Value = int.Parse(anawx.Min);
                                        txtAna3.Text = anawx.Min;
                                        lblAna3.Text = anawx.Label;
                                        pnlAna3.Visibility = Visibility.Visible;
                                    }
                                    else if (SetAnaWrites.Count == 4)
                                    {
                                        if (anawx.Enable)
                                        {
                                            sldAna4.Minimum = int.Parse(anawx.Min);
                                            sldAna4.Maximum = int.Parse(anawx.Max);
                                            sldAna4.SmallChange = int.Parse(anawx.Scala);
                                            sldAna4.Value = int.Parse(anawx.Min);
                                            txtAna4.Text = anawx.Min;
                                            lblAna4.Text = anawx.Label;
                                            pnlAna4.Visibility = Visibility.Visible;
                                        }
                                    }


                                    // SetMachine holds whatever the Machine line set before this
                                    // Analog line was read. A Machine line placed later in the
                                    // file, or absent, leaves the value from a previous load or
                                    // the initial value in use.
                                    if (SetMachine.Contains("C Series"))
                                    {
                                        // For DRUM or AIRFLOW both step sizes become 10,
                                        // overriding Scala: a Scala of 5 first sets SmallChange to
                                        // 5 and is then replaced by 10.
                                        if (anawx.Label == "DRUM" || anawx.Label == "AIRFLOW")
                                        {
                                            if (SetAnaWrites.Count == 1)
                                            {
                                                sldAna1.LargeChange = 10;
                                                sldAna1.SmallChange = 10;
                                            }
                                            else if (SetAnaWrites.Count == 2)
                                            {
                                                sldAna2.LargeChange = 10;
                                                sldAna2.SmallChange = 10;
                                            }
                                            else if (SetAnaWrites.Count == 3)
                                            {
                                                sldAna3.LargeChange = 10;
                                                sldAna3.SmallChange = 10;
                                            }
                                            else if (SetAnaWrites.Count == 4)
                                            {
                                                sldAna4.LargeChange = 10;
                                                sldAna4.SmallChange = 10;
                                            }
                                        }

                                    }
                                }
                                break;

                            case "Button":
                                string[] tempBtn = temp[1].Split('#');
                                // Button needs at least three fields: enable flag, label and
                                // command; any further fields are ignored.
                                if (tempBtn.Length <= 2)
                                    continue;

                                clsSetButton btnx = new clsSetButton();
                                btnx.Enable = bool.Parse(tempBtn[0]);
                                btnx.Label = tempBtn[1];
                                btnx.Command = tempBtn[2];

                                getCmdListBtn(btnx);
                                SetButtons.Add(btnx);
                                break;

                            case "RORTime":
                                // Unlike the Pref keys below, this parse has no try, so a bad
                                // value ends the load.
                                SetRoastPref.ROR_Time = int.Parse(temp[1]);
                                break;

                            case "RORDeltaSpanSec":
                                SetRoastPref.ROR_DeltaSpanSec = String2Double(temp[1]);
                                break;

                            case "RORSmoothSec":
                                SetRoastPref.ROR_SmoothSec = String2Double(temp[1]);
                                break;

                            case "RORSlewPerSec":
                                SetRoastPref.ROR_SlewPerSec = String2Double(temp[1]);
                                break;

                            case "RORDelta":
                                // double.Parse reads the decimal separator from the current thread
                                // culture.
                                SetRoastPref.ROR_Delta = double.Parse(temp[1]);
                                break;

                            case "PrefDryend":
                                // Each Pref value has its own try, so bad text leaves the previous
                                // value in place and parsing moves on to the next line.
                                try
                                {
                                    SetRoastPref.PrefDryend = int.Parse(temp[1]);
                                }
                                catch { }
                                break;

                            case "PrefCrack1":
                                try
                                {
                                    SetRoastPref.PrefCrack1 = int.Parse(temp[1]);
                                }
                                catch { }
                                break;

                            case "PrefCrack2":
                                try
                                {
                                    SetRoastPref.PrefCrack2 = int.Parse(temp[1]);
                                }
                                catch { }
                                break;

                            case "PrefCoolend":
                                try
                                {
                                    SetRoastPref.PrefCoolend = int.Parse(temp[1]);
                                }
                                catch { }
                                break;

                            case "PrefInitCoolend":
                                try
                                {
                                    SetRoastPref.PrefInitCoolend = int.Parse(temp[1]);
                                }
                                catch { }
                                break;

                            case "PrefDecCharge":
                                try
                                {
                                    // String2Float is wrapped the same way, so a failing
                                    // conversion keeps the previous PrefDecCharge.
                                    SetRoastPref.PrefDecCharge = String2Float(temp[1]);
                                }
                                catch { }
                                break;

                            case "PrefDecChargeTime":
                                try
                                {
                                    SetRoastPref.PrefDecChargeTime = int.Parse(temp[1]);
                                }
                                catch { }
                                break;

                            case "PrefDecDrop":
                                try
                                {
                                    SetRoastPref.PrefDecDrop = String2Float(temp[1]);
                                }
                                catch { }
                                break;

                            case "PrefDecDropTime":
                                try
                                {
                                    SetRoastPref.PrefDecDropTime = int.Parse(temp[1]);
                                }
                                catch { }
                                break;

                            case "MarkCharge":
                                // The Mark flags use bool.Parse without a try, so anything other
                                // than True or False ends the load.
                                SetRoastPref.MarkCharge = bool.Parse(temp[1]);
                                break;

                            case "MarkDryend":
                                SetRoastPref.MarkDryend = bool.Parse(temp[1]);
                                break;

                            case "MarkCrack1":
                                SetRoastPref.MarkCrack1 = bool.Parse(temp[1]);
                                break;

                            case "MarkCrack2":
                                SetRoastPref.MarkCrack2 = bool.Parse(temp[1]);
                                break;

                            case "MarkCoolend":
                                SetRoastPref.MarkCoolend = bool.Parse(temp[1]);
                                break;

                            case "MarkDrop":
                                SetRoastPref.MarkDrop = bool.Parse(temp[1]);
                                break;

                            case "BlinkBtn":
                                Set_BlinkBtn = bool.Parse(temp[1]);
                                // The timer is touched only when this key is present. Set_BlinkBtn
                                // was reset to false above, but if the key is missing a timer that
                                // was already running keeps running.
                                if (Set_BlinkBtn) // Start Timer when BlinkBtn Seetting is True
                                {
                                    if (TimerBlink.IsEnabled == false)
                                        TimerBlink.Start();
                                }
                                else
                                {
                                    if (TimerBlink.IsEnabled == true)
                                        TimerBlink.Stop();
                                }
                                break;

                            case "AiPredict":
                                Set_AiPredict = bool.Parse(temp[1]);
                                break;

                            case "PredCursor":
                                Set_PredCursor = bool.Parse(temp[1]);
                                break;

                            case "Buzzer":
                                Set_Buzzer = bool.Parse(temp[1]);
                                // The buzzer panel, like the warning panel below, changes only
                                // when its key is present; otherwise it keeps its earlier
                                // visibility.
                                if (Set_Buzzer)
                                    pnlBuzzer.Visibility = Visibility.Visible;
                                else
                                    pnlBuzzer.Visibility = Visibility.Collapsed;
                                break;

                            case "Warning":
                                Set_Warning = bool.Parse(temp[1]);
                                if (Set_Warning)
                                    pnlWarning.Visibility = Visibility.Visible;
                                else
                                    pnlWarning.Visibility = Visibility.Collapsed;
                                break;

                            case "BuzzerStatus":
                                // The status values are stored as raw strings without checking.
                                Set_Buzz_Status = temp[1];
                                break;
                            case "WarningStatus":
                                Set_Warn_Status = temp[1];
                                break;

                            case "ModTcpIp":
                                // Modbus connection values are kept as strings here; none of them
                                // is parsed or checked in this method.
                                SetModbus.TcpIP = temp[1];
                                break;

                            case "ModTcpPort":
                                SetModbus.TcpPort = temp[1];
                                break;

                            case "Baudrate":
                                SetModbus.Baudrate = temp[1];
                                break;

                            case "Databits":
                                SetModbus.Databits = temp[1];
                                break;

                            case "Stopbits":
                                SetModbus.Stopbits = temp[1];
                                break;

                            case "Parity":
                                SetModbus.Parity = temp[1];
                                break;

                            case "HttpIp":
                                SetHttp.IP = temp[1];
                                break;

                            case "HttpUser":
                                SetHttp.User = temp[1];
                                break;

                            case "HttpPass":
                                // The password is kept exactly as read from the file, including
                                // any '=' restored above.
                                SetHttp.Pass = temp[1];
                                break;

                            case "ExtraInput":
                                {
                                    // The braces give temp2 and extra their own scope within the
                                    // switch. ExtraInput needs at least five fields, with an
                                    // optional sixth field as Command.
                                    var temp2 = temp[1].Split('#');
                                    if (temp2.Length <= 4)
                                        continue;

                                    var extra = new clsSetExtraInput();

                                    extra.Enable = bool.Parse(temp2[0]);
                                    extra.Label = temp2[1];
                                    extra.Slave = temp2[2];
                                    extra.Register = temp2[3];
                                    extra.Divider = temp2[4];

                                    if (temp2.Length > 5)
                                        extra.Command = temp2[5];

                                    SetExtraInputs.Add(extra);

                                    if (extra.Enable)
                                    {
                                        // As with the analog sliders, the slot comes from the
                                        // count including disabled records, and a fifth or later
                                        // record gets no panel.
                                        if (SetExtraInputs.Count == 1)
                                        {
                                            lblExtraInput1.Text = extra.Label;
                                            panExtraInput1.Visibility = Visibility.Visible;
                                        }
                                        else if (SetExtraInputs.Count == 2)
                                        {
                                            lblExtraInput2.Text = extra.Label;
                                            panExtraInput2.Visibility = Visibility.Visible;
                                        }
                                        else if (SetExtraInputs.Count == 3)
                                        {
                                            lblExtraInput3.Text = extra.Label;
                                            panExtraInput3.Visibility = Visibility.Visible;
                                        }
                                        else if (SetExtraInputs.Count == 4)
                                        {
                                            lblExtraInput4.Text = extra.Label;
                                            panExtraInput4.Visibility = Visibility.Visible;
                                        }
                                    }
                                }
                                break;

                        }
                    }
                }

                // The marker buttons are shown only after the whole file parsed without an
                // uncaught error.
                btnCharge.Visibility = Visibility.Visible;
                btnDryEnd.Visibility = Visibility.Visible;
                btnCrack1.Visibility = Visibility.Visible;
                btnCrack2.Visibility = Visibility.Visible;
                btnDrop.Visibility = Visibility.Visible;

                // These show whatever SetRoastPref holds after parsing, which is the previous or
                // initial value when the key was missing or failed to parse, followed by a literal
                // "C".
                txtPrefDryend.Text = SetRoastPref.PrefDryend.ToString() + "C";
                txtPrefCrack1.Text = SetRoastPref.PrefCrack1.ToString() + "C";

                // fileLogo decides between the custom logo and the placeholder grid.
                if (File.Exists(fileLogo))
                {
                    grdYourLogo.Visibility = Visibility.Collapsed;
                    ShowLogo(fileLogo);
                }
                else
                {
                    // Without a logo file the image and the show, hide and reset menu items are
                    // hidden, leaving only the placeholder.
                    imgLogo.Visibility = Visibility.Collapsed;
                    grdYourLogo.Visibility = Visibility.Visible;

                    mnuShowLogo.Visibility = Visibility.Collapsed;
                    mnuHideLogo.Visibility = Visibility.Collapsed;
                    mnuResetLogo.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                // An error here leaves the controls and collections as they were up to the failing
                // line; nothing is rolled back.
                MessageBox.Show("Error Load file! " + ex.Message);
            }
        }


        /// <summary>
        /// Only one InventoryWindow is reused from the application's open windows: an existing one
        /// is shown again, and otherwise a new one is created. The main window is then hidden so
        /// the inventory view takes its place.
        /// </summary>
        private void btnOpenFile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Cari instance InventoryWindow yang sudah ada
                var iw = Application.Current.Windows
                    .OfType<InventoryWindow>()
                    .FirstOrDefault();

                // Kalau belum ada, buat baru dengan Owner ini (MainWindow)
                if (iw == null)
                {
                    // Owner is set only for a newly created window; a reused one keeps the owner
                    // it already had.
                    iw = new InventoryWindow { Owner = this };
                }

                // Tampilkan & fokuskan
                iw.Show();
                iw.Activate();
                // Hide runs last, so if Show or Activate throws, the main window stays visible and
                // the error box below appears.
                this.Hide();
            }
            catch (Exception ex)
            {
                // The failure is reported in a modal error box, and the main window stays in its
                // current state.
                System.Windows.MessageBox.Show(
                    "Gagal membuka halaman Inventory:\n" + ex.Message,
                    "Inventory",
                    System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Error);
            }
        }
    }
}
