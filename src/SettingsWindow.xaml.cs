/*
 * Lets the user view and edit connection, input, output, event-button and roast-preference
 * settings, then save them to the main window or to a file. Window_Loaded takes the main window's
 * current values into setAll, and PlotSettings writes setAll into the form controls. btnSave_Click
 * reads the form back into setAll and hands it to MainWindow.AppWindow.SaveSettings. setAll is the
 * one working object used by profile loads, file loads, Save As and Save. A mouse pick or the
 * reset button sets isMouseDown, so the next profile selection change starts a 500 ms one-shot
 * timer that loads that profile into setAll and replots the form.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using SaveFileDialog = Microsoft.Win32.SaveFileDialog;
using OpenFileDialog = Microsoft.Win32.OpenFileDialog;


namespace DORVOLOR
{
    public partial class SettingsWindow : Window
    {
        /// <summary>
        /// One-shot delay for profile loading. cboProfiles_SelectionChanged starts it, and
        /// TimerLoad_Tick stops it before loading, so each start gives exactly one load.
        /// </summary>
        private readonly System.Windows.Threading.DispatcherTimer timerLoad = new System.Windows.Threading.DispatcherTimer();

        /// <summary>
        /// Working settings for this window. Window_Loaded fills it, profile and file loads write
        /// into it, and btnSave_Click writes the form into it. Save As and Save both pass this
        /// object on.
        /// </summary>
        private MainWindow.clsSetAll setAll = new MainWindow.clsSetAll();
        /// <summary>
        /// Save dialog kept for the window's lifetime. Sd_FileOk reads FileName from this field, so
        /// it must be the same instance that was shown.
        /// </summary>
        private readonly SaveFileDialog sd = new SaveFileDialog();
        /// <summary>
        /// Gate for profile loading. It is set by a left mouse press on cboProfiles or by
        /// btnReset_Click, and consumed by the next cboProfiles selection change. Selection changes
        /// made by code, such as PlotSettings setting cboProfiles.Text, start no load unless the
        /// flag is already set.
        /// </summary>
        private bool isMouseDown;

        /// <summary>
        /// Fallbacks for the three RoR Advanced combos. PlotSettings uses them when reading the
        /// stored value throws, and btnSave_Click uses them when a combo has no parseable
        /// selection.
        /// </summary>
        private const double ROR_SMOOTH_SEC_DEFAULT = 12d;
        private const double ROR_SLEW_PER_SEC_DEFAULT = 0.6;
        private const double ROR_DELTA_SPAN_BASE_DEFAULT = 10d;
        
        /// <summary>
        /// Fixes the thread culture to en-US after InitializeComponent. Numbers formatted by
        /// ToString in PlotSettings therefore use a dot, and the CurrentCulture retry in the parse
        /// helpers is en-US too. The mode and RoR delta combos are hooked in code, and the timer is
        /// configured but not started.
        /// </summary>
        public SettingsWindow()
        {
            InitializeComponent();
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");

            // Subscribing after InitializeComponent means selections applied while the XAML loads
            // do not reach these handlers. The null checks skip any combo that does not exist.
            if (cboModType != null) cboModType.SelectionChanged += cboModType_SelectionChanged;
            if (cboRorDelta != null) cboRorDelta.SelectionChanged += cboRorDelta_SelectionChanged;

            // 500 ms pass between the profile selection change and the load. DispatcherTimer
            // raises Tick on the UI thread, so TimerLoad_Tick can touch controls directly.
            timerLoad.Interval = TimeSpan.FromMilliseconds(500);
            timerLoad.Tick += TimerLoad_Tick;
        }

        // ---- Numeric helpers: Invariant first, then CurrentCulture (comma or dot as decimal) ----
        private static bool TryParseInt(string s, out int v)
        {
            // Tries the invariant culture first, then the current culture (en-US once the
            // constructor has run). NumberStyles.Integer allows surrounding whitespace and a
            // leading sign but no separators. So "12,5" or "1,000" fail, and callers keep their
            // previous value. Null or empty input returns false with v = 0.
            return int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out v)
                   || int.TryParse(s, NumberStyles.Integer, CultureInfo.CurrentCulture, out v);
        }

        private static bool TryParseDouble(string s, out double v)
        {
            // Turns every comma into a dot before parsing, so "0,6" and "0.6" both give 0.6. A
            // string holding both, such as "1,234.5", becomes "1.234.5" and fails both attempts,
            // because NumberStyles.Float accepts no thousands separator.
            if (!string.IsNullOrWhiteSpace(s)) s = s.Replace(',', '.');
            return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out v)
                   || double.TryParse(s, NumberStyles.Float, CultureInfo.CurrentCulture, out v);
        }

        private static bool TryParseFloat(string s, out float v)
        {
            // Same comma-to-dot rule as TryParseDouble, but yields a float. The adjust buttons
            // below write comma decimals, and this reads them back, so "2,5" parses as 2.5.
            if (!string.IsNullOrWhiteSpace(s)) s = s.Replace(',', '.');
            return float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out v)
                   || float.TryParse(s, NumberStyles.Float, CultureInfo.CurrentCulture, out v);
        }

        private string GetFloatString(string stxt)
        {
            // Replaces commas with dots only when the thread's decimal separator is a dot, as it
            // is under the en-US culture set in the constructor. Otherwise the text is returned
            // unchanged.
            var sep = System.Convert.ToChar(Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator);
            var rtxt = stxt;

            if (sep == '.') rtxt = rtxt.Replace(',', '.');

            return rtxt;
        }

        // Parse angka selalu pakai titik sebagai desimal (Invariant), toleran KOMA juga
        private static bool TryParseInvariant(string s, out double v)
        {
            // Unlike TryParseDouble, there is no current-culture retry. Null or blank input
            // returns false at once, and the comma-normalised text must parse invariantly. Used
            // for combo Tag and Content values.
            v = 0d;
            if (string.IsNullOrWhiteSpace(s)) return false;
            s = s.Replace(',', '.');
            return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out v);
        }

        // Baca nilai dari ComboBoxItem.Tag (fallback Content). Jika gagal, pakai fallback numerik.
        private static double ReadComboTag(ComboBox combo, double fallback)
        {
            // Prefers a string Tag and falls back to the item's Content text; for example, Tag
            // "0,6" reads as 0.6. A null combo, no selection, a selected item that is not a
            // ComboBoxItem, or unparseable text all return fallback.
            var item = combo?.SelectedItem as ComboBoxItem;
            if (item != null)
            {
                var raw = (item.Tag as string) ?? item.Content?.ToString();
                if (TryParseInvariant(raw, out var v)) return v;
            }
            return fallback;
        }

        // Pilih item ComboBox yang Tag-nya setara numerik 'value'.
        // Jika tidak ketemu dan belum ada pilihan, pilih item pertama.
        private static void SelectComboByTag(ComboBox combo, double value)
        {
            // Walks the items in order and selects the first whose Tag (or Content when Tag is not
            // a string) parses within 1e-9 of value. So 12 matches "12", "12.0" or "12,0". Items
            // that are not ComboBoxItem are skipped, and a null combo is ignored.
            if (combo == null) return;

            for (int i = 0; i < combo.Items.Count; i++)
            {
                var item = combo.Items[i] as ComboBoxItem;
                if (item == null) continue;

                var raw = (item.Tag as string) ?? item.Content?.ToString();
                if (TryParseInvariant(raw, out var v) && Math.Abs(v - value) < 1e-9)
                {
                    combo.SelectedItem = item;
                    return;
                }
            }

            // With no match, an existing selection is left as it was. Only an empty selection
            // falls back to the first item.
            if (combo.Items.Count > 0 && combo.SelectedItem == null)
                combo.SelectedIndex = 0;
        }

        /// <summary>
        /// Fills the port, profile and cool-end lists, then takes every settings group from
        /// MainWindow.AppWindow into setAll and plots it. The form therefore opens showing the main
        /// window's current values rather than a stored profile.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // When no serial port is found, the combo keeps whatever items it already had. Only a
            // non-empty port list replaces them.
            var ports = SerialPort.GetPortNames();
            if (ports.Length > 0 && cboComPort != null)
            {
                cboComPort.Items.Clear();
                foreach (var p in ports) cboComPort.Items.Add(p);
            }

            if (cboProfiles != null)
            {
                cboProfiles.Items.Clear();
                // Index 0 is a "-" placeholder, followed by one entry per profile name in
                // MyProfiles, in list order. Selecting index 0 here starts no load unless
                // isMouseDown is already set.
                cboProfiles.Items.Add("-");
                foreach (var item in MainWindow.AppWindow.MyProfiles) cboProfiles.Items.Add(item.Name);
                cboProfiles.SelectedIndex = 0;
            }

            // default preferensi coolend
            if (cboPrefInitCoolend != null)
            {
                cboPrefInitCoolend.Items.Clear();
                // Offers the 21 whole values from 205 to 225, with 205 preselected. PlotSettings
                // later overwrites the text with the stored PrefInitCoolend, which need not be in
                // this range.
                for (int i = 205; i <= 225; i++) cboPrefInitCoolend.Items.Add(i);
                cboPrefInitCoolend.Text = "205";
            }

            // PlotSettings reads the members of SetModbus, SetHttp and the five lists without null
            // checks. So these groups must be non-null by the time it runs; only the SetRoastPref
            // reads are wrapped in try blocks.
            setAll.SetMachine = MainWindow.AppWindow.SetMachine;
            setAll.SetModbus = MainWindow.AppWindow.SetModbus;
            setAll.SetHttp = MainWindow.AppWindow.SetHttp;
            setAll.SetInputs = MainWindow.AppWindow.SetInputs;
            setAll.SetExtraInputs = MainWindow.AppWindow.SetExtraInputs;
            setAll.SetButtons = MainWindow.AppWindow.SetButtons;
            setAll.SetAnaWrites = MainWindow.AppWindow.SetAnaWrites;
            setAll.SetDigWrites = MainWindow.AppWindow.SetDigWrites;
            setAll.SetRoastPref = MainWindow.AppWindow.SetRoastPref;

            // The flags and status strings for the Others section come from the same main window.
            setAll.Set_AiPredict = MainWindow.AppWindow.Set_AiPredict;
            setAll.Set_BlinkBtn = MainWindow.AppWindow.Set_BlinkBtn;
            setAll.Set_PredCursor = MainWindow.AppWindow.Set_PredCursor;
            setAll.Set_Buzzer = MainWindow.AppWindow.Set_Buzzer;
            setAll.Set_Warning = MainWindow.AppWindow.Set_Warning;
            setAll.Set_Buzz_Status = MainWindow.AppWindow.Set_Buzz_Status;
            setAll.Set_Warn_Status = MainWindow.AppWindow.Set_Warn_Status;

            PlotSettings(setAll);
        }

        private void TimerLoad_Tick(object sender, EventArgs e)
        {
            // Stopping first makes the timer one-shot. The profile named by cboProfiles.Text at
            // tick time is loaded with setAll as the target, then the form is replotted from it.
            // "-" or an unknown name is passed through as is.
            timerLoad.Stop();
            MainWindow.AppWindow.LoadProfile(cboProfiles?.Text, setAll);
            PlotSettings(setAll);
        }

        /// <summary>
        /// Writes every field of the given settings into the form, section by section. List-driven
        /// sections are cleared with ResetGrid first, so rows absent from the data show empty.
        /// Scalar fields are simply overwritten. Called from Window_Loaded, TimerLoad_Tick and
        /// Od_FileOk.
        /// </summary>
        private void PlotSettings(MainWindow.clsSetAll setAll)
        {
            // Shows the machine name in the profile combo. If the name matches an item the
            // selection may change, but no load follows unless isMouseDown is set.
            if (cboProfiles != null) cboProfiles.Text = setAll.SetMachine;

            var setModbus = setAll.SetModbus;
            var setHttp = setAll.SetHttp;
            var setInputs = setAll.SetInputs;
            var setExtraInputs = setAll.SetExtraInputs;
            var setAnaWrites = setAll.SetAnaWrites;
            var setDigWrites = setAll.SetDigWrites;
            var setCmdButtons = setAll.SetButtons;

            // Model
            if (setModbus.ModType is null or "" or "RTU" or "Modbus RTU")
            {
                // Maps the stored mode text to a combo index: null, "", "RTU" or "Modbus RTU" give
                // 0, "TCP" or "Modbus TCP" give 1, and "HTTP" gives 2. Any other text leaves the
                // current selection. A changed index fires cboModType_SelectionChanged, which
                // shows the matching panels. btnSave_Click writes back only "RTU", "TCP", "HTTP"
                // or "".
                if (cboModType != null) cboModType.SelectedIndex = 0;
            }
            else if (setModbus.ModType is "TCP" or "Modbus TCP")
            {
                if (cboModType != null) cboModType.SelectedIndex = 1;
            }
            else if (setModbus.ModType == "HTTP")
            {
                if (cboModType != null) cboModType.SelectedIndex = 2;
            }

            // Serial fields are restored whatever the mode, so switching modes later still shows
            // the stored values.
            if (cboComPort != null) cboComPort.Text = setModbus.ComPort;
            if (cboBaudrate != null) cboBaudrate.Text = setModbus.Baudrate;
            if (cboParity != null) cboParity.Text = setModbus.Parity;
            if (cboDatabits != null) cboDatabits.Text = setModbus.Databits;
            if (cboStopbits != null) cboStopbits.Text = setModbus.Stopbits;

            // TCP address, port and timeout are kept as strings and shown verbatim; nothing is
            // parsed here.
            if (txtModTcpIp != null) txtModTcpIp.Text = setModbus.TcpIP;
            if (txtModTcpPort != null) txtModTcpPort.Text = setModbus.TcpPort;
            if (txtTimeout != null) txtTimeout.Text = setModbus.Timeout;

            if (txtHttpIp != null) txtHttpIp.Text = setHttp.IP;
            if (txtHttpUser != null) txtHttpUser.Text = setHttp.User;
            // The HTTP password goes into a PasswordBox through its Password property rather than
            // Text.
            if (txtHttpPass != null) txtHttpPass.Password = setHttp.Pass;

            // Basic Input
            if (setInputs.Count > 1)
            {
                // Both basic rows are filled only when at least two entries exist. With zero or
                // one entry, this section keeps whatever the form already held, because it is
                // never reset. btnSave_Click always writes exactly two entries.
                if (txtSlave1 != null) txtSlave1.Text = setInputs[0].Slave;
                if (txtReg1 != null) txtReg1.Text = setInputs[0].Register;
                if (cboFunction1 != null) cboFunction1.Text = setInputs[0].Function;
                if (cboDivider1 != null) cboDivider1.Text = setInputs[0].Divider;
                if (cboMode1 != null) cboMode1.Text = setInputs[0].Mode;
                if (cboDecode1 != null) cboDecode1.Text = setInputs[0].Decode;
                if (txtInputCmd1 != null) txtInputCmd1.Text = setInputs[0].Command;

                if (txtSlave2 != null) txtSlave2.Text = setInputs[1].Slave;
                if (txtReg2 != null) txtReg2.Text = setInputs[1].Register;
                if (cboFunction2 != null) cboFunction2.Text = setInputs[1].Function;
                if (cboDivider2 != null) cboDivider2.Text = setInputs[1].Divider;
                if (cboMode2 != null) cboMode2.Text = setInputs[1].Mode;
                if (cboDecode2 != null) cboDecode2.Text = setInputs[1].Decode;
                if (txtInputCmd2 != null) txtInputCmd2.Text = setInputs[1].Command;

            }

            // Extra Input
            ResetGrid(grdExtra);
            // The grid was cleared just above, so rows beyond the list's length stay blank.
            // Entries are placed by position, and btnSave_Click stores only checked rows, so rows
            // pack upward. For example, if only row 3 was checked when saved, it comes back as row
            // 1.
            if (setExtraInputs.Count > 0)
            {
                chkInput1.IsChecked = setExtraInputs[0].Enable;
                txtInput1.Text = setExtraInputs[0].Label;
                txtSlaveInput1.Text = setExtraInputs[0].Slave;
                txtRegInput1.Text = setExtraInputs[0].Register;
                cboDivInput1.Text = setExtraInputs[0].Divider;
                txtExCmd1.Text = setExtraInputs[0].Command;
            }
            if (setExtraInputs.Count > 1)
            {
                chkInput2.IsChecked = setExtraInputs[1].Enable;
                txtInput2.Text = setExtraInputs[1].Label;
                txtSlaveInput2.Text = setExtraInputs[1].Slave;
                txtRegInput2.Text = setExtraInputs[1].Register;
                cboDivInput2.Text = setExtraInputs[1].Divider;
                txtExCmd2.Text = setExtraInputs[1].Command;
            }
            if (setExtraInputs.Count > 2)
            {
                chkInput3.IsChecked = setExtraInputs[2].Enable;
                txtInput3.Text = setExtraInputs[2].Label;
                txtSlaveInput3.Text = setExtraInputs[2].Slave;
                txtRegInput3.Text = setExtraInputs[2].Register;
                cboDivInput3.Text = setExtraInputs[2].Divider;
                txtExCmd3.Text = setExtraInputs[2].Command;
            }
            if (setExtraInputs.Count > 3)
            {
                chkInput4.IsChecked = setExtraInputs[3].Enable;
                txtInput4.Text = setExtraInputs[3].Label;
                txtSlaveInput4.Text = setExtraInputs[3].Slave;
                txtRegInput4.Text = setExtraInputs[3].Register;
                cboDivInput4.Text = setExtraInputs[3].Divider;
                txtExCmd4.Text = setExtraInputs[3].Command;
            }

            // Write Analog
            ResetGrid(grdAnalog);
            // Default labels are written after ResetGrid blanks the boxes and before the data is
            // applied. A missing or empty stored label therefore shows the default instead of an
            // empty box.
            txtSlider1.Text = "SV ET"; 
            txtSlider2.Text = "PID-BT"; 
            txtSlider3.Text = "DAMPER" ;
            txtSlider4.Text = "BURNER";

            // Each of up to four entries maps by position to one analog row. btnSave_Click always
            // stores four, so positions stay stable across save and load.
            if (setAnaWrites.Count > 0)
            {
                chkSlider1.IsChecked = setAnaWrites[0].Enable;
                txtSlider1.Text = string.IsNullOrEmpty(setAnaWrites[0].Label) ? "SV ET" : setAnaWrites[0].Label;
                cboSliderAction1.Text = setAnaWrites[0].Action;
                txtSliderScala1.Text = setAnaWrites[0].Scala;
                txtSliderCommand1.Text = setAnaWrites[0].Command;
                txtSliderStatus1.Text = setAnaWrites[0].Status;
                txtOffset1.Text = setAnaWrites[0].Offset;
                txtFactor1.Text = setAnaWrites[0].Factor;
                txtMin1.Text = setAnaWrites[0].Min;
                txtMax1.Text = setAnaWrites[0].Max;
            }
            if (setAnaWrites.Count > 1)
            {
                chkSlider2.IsChecked = setAnaWrites[1].Enable;
                txtSlider2.Text = string.IsNullOrEmpty(setAnaWrites[1].Label) ? "PID-BT" : setAnaWrites[1].Label;
                cboSliderAction2.Text = setAnaWrites[1].Action;
                txtSliderScala2.Text = setAnaWrites[1].Scala;
                txtSliderCommand2.Text = setAnaWrites[1].Command;
                txtSliderStatus2.Text = setAnaWrites[1].Status;
                txtOffset2.Text = setAnaWrites[1].Offset;
                txtFactor2.Text = setAnaWrites[1].Factor;
                txtMin2.Text = setAnaWrites[1].Min;
                txtMax2.Text = setAnaWrites[1].Max;
            }
            if (setAnaWrites.Count > 2)
            {
                chkSlider3.IsChecked = setAnaWrites[2].Enable;
                txtSlider3.Text = string.IsNullOrEmpty(setAnaWrites[2].Label) ? "DAMPER" : setAnaWrites[2].Label;
                cboSliderAction3.Text = setAnaWrites[2].Action;
                txtSliderScala3.Text = setAnaWrites[2].Scala;
                txtSliderCommand3.Text = setAnaWrites[2].Command;
                txtSliderStatus3.Text = setAnaWrites[2].Status;
                txtOffset3.Text = setAnaWrites[2].Offset;
                txtFactor3.Text = setAnaWrites[2].Factor;
                txtMin3.Text = setAnaWrites[2].Min;
                txtMax3.Text = setAnaWrites[2].Max;
            }
            if (setAnaWrites.Count > 3)
            {
                chkSlider4.IsChecked = setAnaWrites[3].Enable;
                txtSlider4.Text = string.IsNullOrEmpty(setAnaWrites[3].Label) ? "BURNER" : setAnaWrites[3].Label;
                cboSliderAction4.Text = setAnaWrites[3].Action;
                txtSliderScala4.Text = setAnaWrites[3].Scala;
                txtSliderCommand4.Text = setAnaWrites[3].Command;
                txtSliderStatus4.Text = setAnaWrites[3].Status;
                txtOffset4.Text = setAnaWrites[3].Offset;
                txtFactor4.Text = setAnaWrites[3].Factor;
                txtMin4.Text = setAnaWrites[3].Min;
                txtMax4.Text = setAnaWrites[3].Max;
            }

            // Write Digital
            ResetGrid(grdDigital);
            // Digital rows are matched by Label, not position, so list order does not matter.
            // Labels with no row here, such as the BUZZER entry preserved by btnSave_Click, are
            // ignored. If two entries share a label, the later one wins.
            foreach (var item in setDigWrites)
            {
                if (item.Label=="BURNER")
                {
                    chkDigBurner.IsChecked = item.Enable;
                    txtDigBurnerCmdOn.Text = item.CommandOn;
                    txtDigBurnerCmdOff.Text = item.CommandOff;
                    txtDigBurnerStat.Text = item.Status;
                    txtDigBurnerValOn.Text = item.ValOn;
                    txtDigBurnerValOff.Text = item.ValOff;
                }
                else if (item.Label== "COOLING")
                {
                    chkDigCooling.IsChecked = item.Enable;
                    txtDigCoolCmdOn.Text = item.CommandOn;
                    txtDigCoolCmdOff.Text = item.CommandOff;
                    txtDigCoolStat.Text = item.Status;
                    txtDigCoolValOn.Text = item.ValOn;
                    txtDigCoolValOff.Text = item.ValOff;
                }
                else if (item.Label == "AGITATOR")
                {
                    chkDigAgitator.IsChecked = item.Enable;
                    txtDigAgitCmdOn.Text = item.CommandOn;
                    txtDigAgitCmdOff.Text = item.CommandOff;
                    txtDigAgitStat.Text = item.Status;
                    txtDigAgitValOn.Text = item.ValOn;
                    txtDigAgitValOff.Text = item.ValOff;
                }
                else if (item.Label== "LAMP")
                {
                    chkDigLamp.IsChecked = item.Enable;
                    txtDigLampCmdOn.Text = item.CommandOn;
                    txtDigLampCmdOff.Text = item.CommandOff;
                    txtDigLampStat.Text = item.Status;
                    txtDigLampValOn.Text = item.ValOn;
                    txtDigLampValOff.Text = item.ValOff;
                }
                else if (item.Label == "FLAP HOPPER")
                {
                    chkDigFlapHopper.IsChecked = item.Enable;
                    txtDigFlapHopCmdOn.Text = item.CommandOn;
                    txtDigFlapHopCmdOff.Text = item.CommandOff;
                    txtDigFlapHopStat.Text = item.Status;
                    txtDigFlapHopValOn.Text = item.ValOn;
                    txtDigFlapHopValOff.Text = item.ValOff;
                }
                else if (item.Label == "DRUM DOOR")
                {
                    chkDigDrum.IsChecked = item.Enable;
                    txtDigDrumCmdOn.Text = item.CommandOn;
                    txtDigDrumCmdOff.Text = item.CommandOff;
                    txtDigDrumStat.Text = item.Status;
                    txtDigDrumValOn.Text = item.ValOn;
                    txtDigDrumValOff.Text = item.ValOff;
                }
                else if (item.Label == "FLAP COOLER")
                {
                    chkDigFlapCooler.IsChecked = item.Enable;
                    txtDigFlapCoolCmdOn.Text = item.CommandOn;
                    txtDigFlapCoolCmdOff.Text = item.CommandOff;
                    txtDigFlapCoolStat.Text = item.Status;
                    txtDigFlapCoolValOn.Text = item.ValOn;
                    txtDigFlapCoolValOff.Text = item.ValOff;
                }
                else if (item.Label == "RESET")
                {
                    chkDigReset.IsChecked = item.Enable;
                    txtDigResetCmdOn.Text = item.CommandOn;
                    txtDigResetCmdOff.Text = item.CommandOff;
                    txtDigResetStat.Text = item.Status;
                    txtDigResetValOn.Text = item.ValOn;
                    txtDigResetValOff.Text = item.ValOff;
                }
            }

            // Event Button
            ResetGrid(grdEvent);
            // baris per Label, sama dengan Label yang ditulis SAVE (Button=...)
            var eventRows = new System.Collections.Generic.Dictionary<string, (CheckBox chk, TextBox txt)>
            {
                // Keys must equal the Label strings btnSave_Click writes for each event. A stored
                // label not found here, or a null label, is skipped.
                ["START"] = (chkBtnStart, txtCmdStart),
                ["CHARGE"] = (chkBtnCharge, txtCmdCharge),
                ["TURNING POINT (TP)"] = (chkBtnTp, txtCmdTp),
                ["DRY END"] = (chkBtnDryend, txtCmdDryend),
                ["1ST CRACK"] = (chkBtnCrack1, txtCmdCrack1),
                ["2ND CRACK"] = (chkBtnCrack2, txtCmdCrack2),
                ["DROP"] = (chkBtnDrop, txtCmdDrop),
                ["COOL END"] = (chkBtnCoolend, txtCmdCoolend),
            };
            // Rows are matched by Label. Events missing from the list leave their row cleared by
            // ResetGrid.
            foreach (var item in setCmdButtons)
            {
                if (item.Label != null && eventRows.TryGetValue(item.Label, out var row))
                {
                    row.chk.IsChecked = item.Enable;
                    row.txt.Text = item.Command;
                }
            }

            // Parameter ROR & preferensi
            try { txtPrefDryend.Text = setAll.SetRoastPref.PrefDryend.ToString(); } catch { }
            // Each preference has its own try, so a failure on one field, such as a null
            // SetRoastPref, skips only that field. Numbers are formatted under the en-US culture
            // set in the constructor.
            try { txtPrefCrack1.Text = setAll.SetRoastPref.PrefCrack1.ToString(); } catch { }
            try { txtPrefCrack2.Text = setAll.SetRoastPref.PrefCrack2.ToString(); } catch { }
            try { cboPrefInitCoolend.Text = setAll.SetRoastPref.PrefInitCoolend.ToString(); } catch { }

            try { txtPrefCoolend.Text = setAll.SetRoastPref.PrefCoolend.ToString(); } catch { }
            try { txtPrefDecCharge.Text = setAll.SetRoastPref.PrefDecCharge.ToString(); } catch { }
            try { txtPrefDecChargeTime.Text = setAll.SetRoastPref.PrefDecChargeTime.ToString(); } catch { }
            try { txtPrefDecDrop.Text = setAll.SetRoastPref.PrefDecDrop.ToString(); } catch { }
            try { txtPrefDecDropTime.Text = setAll.SetRoastPref.PrefDecDropTime.ToString(); } catch { }
            // Order matters here. If setting this Text changes the selection,
            // cboRorDelta_SelectionChanged overwrites txtRorTime with 15, 30 or 60. The stored
            // ROR_Time is therefore written on the next line, so it wins.
            try { cboRorDelta.Text = setAll.SetRoastPref.ROR_Delta.ToString(); } catch { }
            try { txtRorTime.Text = setAll.SetRoastPref.ROR_Time.ToString(); } catch { }

            // ---- RoR Advanced ----
            try
            {
                // Starts from the defaults and replaces each with the stored value only if reading
                // it does not throw.
                double sSec = ROR_SMOOTH_SEC_DEFAULT, sSlew = ROR_SLEW_PER_SEC_DEFAULT, sSpan = ROR_DELTA_SPAN_BASE_DEFAULT;
                try { sSec = setAll.SetRoastPref.ROR_SmoothSec; } catch { }
                try { sSlew = setAll.SetRoastPref.ROR_SlewPerSec; } catch { }
                try { sSpan = setAll.SetRoastPref.ROR_DeltaSpanSec; } catch { }

                // pilih berdasarkan Tag numerik, bukan Text
                SelectComboByTag(cboRorSmoothSec,     sSec);
                // Matching on the numeric Tag lets a stored 12 find its item however the item text
                // is worded. With no match, SelectComboByTag keeps the current or first item.
                SelectComboByTag(cboRorSlewPerSec,    sSlew);
                SelectComboByTag(cboRorDeltaSpanBase, sSpan);
            }
            catch { }

            // Others Settings
            togBlinkBtn.IsChecked = setAll.Set_BlinkBtn;
            // These toggles and status texts are assigned without null checks, unlike the guarded
            // fields above.
            togAiPred.IsChecked = setAll.Set_AiPredict;
            togPredCursor.IsChecked = setAll.Set_PredCursor;
            togBuzzer.IsChecked = setAll.Set_Buzzer;
            togWarning.IsChecked = setAll.Set_Warning;
            txtBuzzStatus.Text = setAll.Set_Buzz_Status;
            txtWarnStatus.Text = setAll.Set_Warn_Status;
            
            // Grouped Events Markers defaults
            try { if (togMarkCharge != null) togMarkCharge.IsChecked = setAll.SetRoastPref.MarkCharge; } catch { }
            // Event marker toggles, each guarded separately as with the preferences.
            try { if (togMarkDryend != null) togMarkDryend.IsChecked = setAll.SetRoastPref.MarkDryend; } catch { }
            try { if (togMarkCrack1 != null) togMarkCrack1.IsChecked = setAll.SetRoastPref.MarkCrack1; } catch { }
            try { if (togMarkCrack2 != null) togMarkCrack2.IsChecked = setAll.SetRoastPref.MarkCrack2; } catch { }
            try { if (togMarkDrop != null) togMarkDrop.IsChecked = setAll.SetRoastPref.MarkDrop; } catch { }
        }

        /// <summary>
        /// Clears a grid's direct children by looking for the type name in each child's ToString
        /// text. TextBox and ComboBox text becomes empty, and CheckBox is unchecked. DockPanel
        /// children are cleared one level deeper through ResetDock; other nested panels are left
        /// untouched. A null grid is ignored.
        /// </summary>
        private void ResetGrid(Grid grd)
        {
            if (grd == null) return;
            foreach (var item in grd.Children)
            {
                // The TextBox test comes first, so the order of these tests decides which cast is
                // used for a child.
                var stxt = item.ToString() ?? "";
                if (stxt.Contains("TextBox"))
                    (item as TextBox).Text = "";
                else if (stxt.Contains("ComboBox"))
                    (item as ComboBox).Text = "";
                else if (stxt.Contains("CheckBox"))
                    (item as CheckBox).IsChecked = false;
                else if (stxt.Contains("DockPanel"))
                    ResetDock(item as DockPanel);
            }
        }

        /// <summary>
        /// Same name-based clearing as ResetGrid, applied to a dock panel's direct children,
        /// without going any deeper.
        /// </summary>
        private void ResetDock(DockPanel dck)
        {
            if (dck == null) return;
            foreach (var item in dck.Children)
            {
                string stxt = item.ToString() ?? "";
                if (stxt.Contains("TextBox"))
                    (item as TextBox).Text = "";
                else if (stxt.Contains("ComboBox"))
                    (item as ComboBox).Text = "";
                else if (stxt.Contains("CheckBox"))
                    (item as CheckBox).IsChecked = false;
            }
        }

        /// <summary>
        /// Copies the form into setAll, persists it through MainWindow.AppWindow.SaveSettings,
        /// calls LoadSettings and closes the window. Saving is refused while the main window
        /// reports a connection.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // --- Baca toggles dari UI ke setAll (pastikan nilai terbaru)
            if (togMarkCharge != null) setAll.SetRoastPref.MarkCharge = togMarkCharge.IsChecked == true;
            // These run before the connection check, so a refused save still leaves the marker
            // toggles in setAll. They are read again further down, just before saving.
            if (togMarkDryend != null) setAll.SetRoastPref.MarkDryend = togMarkDryend.IsChecked == true;
            if (togMarkCrack1 != null) setAll.SetRoastPref.MarkCrack1 = togMarkCrack1.IsChecked == true;
            if (togMarkCrack2 != null) setAll.SetRoastPref.MarkCrack2 = togMarkCrack2.IsChecked == true;
            if (togMarkDrop != null) setAll.SetRoastPref.MarkDrop = togMarkDrop.IsChecked == true;
            
            // Nothing else is read or saved while connected, and the window stays open.
            if (MainWindow.AppWindow.bConnected)
            {
                MessageBox.Show("Can not save while connected ! ");
                return;
            }

            // --- Casting numeric input: parser robust + safe
            setAll.SetMachine = cboProfiles?.Text;

            // Indexes 0, 1 and 2 map to "RTU", "TCP" and "HTTP". No selection gives "", which
            // PlotSettings reads back as RTU.
            string smod = "";
            if (cboModType?.SelectedIndex == 0) smod = "RTU";
            else if (cboModType?.SelectedIndex == 1) smod = "TCP";
            else if (cboModType?.SelectedIndex == 2) smod = "HTTP";
            setAll.SetModbus.ModType = smod;

            // Strings are stored as typed. A missing control gives null through the ?. operator.
            setAll.SetModbus.ComPort = cboComPort?.Text;
            setAll.SetModbus.Baudrate = cboBaudrate?.Text;
            setAll.SetModbus.Parity = cboParity?.Text;
            setAll.SetModbus.Databits = cboDatabits?.Text;
            setAll.SetModbus.Stopbits = cboStopbits?.Text;

            setAll.SetModbus.TcpIP = txtModTcpIp?.Text;
            setAll.SetModbus.TcpPort = txtModTcpPort?.Text;
            setAll.SetModbus.Timeout = txtTimeout?.Text;

            setAll.SetHttp.IP = txtHttpIp?.Text;
            setAll.SetHttp.User = txtHttpUser?.Text;
            if (txtHttpPass != null) setAll.SetHttp.Pass = txtHttpPass.Password;

            // The basic inputs are rebuilt as exactly two entries on every save, in row order.
            setAll.SetInputs.Clear();
            var input1 = new MainWindow.clsSetInput
            {
                Slave = txtSlave1?.Text,
                Register = txtReg1?.Text,
                Function = cboFunction1?.Text,
                Divider = cboDivider1?.Text,
                Mode = cboMode1?.Text,
                Decode = cboDecode1?.Text,
                Command = txtInputCmd1?.Text
            };
            setAll.SetInputs.Add(input1);

            var input2 = new MainWindow.clsSetInput
            {
                Slave = txtSlave2?.Text,
                Register = txtReg2?.Text,
                Function = cboFunction2?.Text,
                Divider = cboDivider2?.Text,
                Mode = cboMode2?.Text,
                Decode = cboDecode2?.Text,
                Command = txtInputCmd2?.Text
            };
            setAll.SetInputs.Add(input2);

            // Only checked extra rows are stored, in row order, each with Enable true. Unchecked
            // rows therefore lose their values on save, and later rows move up on the next load.
            setAll.SetExtraInputs.Clear();
            if (chkInput1?.IsChecked == true)
                setAll.SetExtraInputs.Add(new MainWindow.clsSetExtraInput
                {
                    Enable = true,
                    Label = txtInput1?.Text,
                    Slave = txtSlaveInput1?.Text,
                    Register = txtRegInput1?.Text,
                    Divider = cboDivInput1?.Text,
                    Command = txtExCmd1?.Text
                });
            if (chkInput2?.IsChecked == true)
                setAll.SetExtraInputs.Add(new MainWindow.clsSetExtraInput
                {
                    Enable = true,
                    Label = txtInput2?.Text,
                    Slave = txtSlaveInput2?.Text,
                    Register = txtRegInput2?.Text,
                    Divider = cboDivInput2?.Text,
                    Command = txtExCmd2?.Text
                });
            if (chkInput3?.IsChecked == true)
                setAll.SetExtraInputs.Add(new MainWindow.clsSetExtraInput
                {
                    Enable = true,
                    Label = txtInput3?.Text,
                    Slave = txtSlaveInput3?.Text,
                    Register = txtRegInput3?.Text,
                    Divider = cboDivInput3?.Text,
                    Command = txtExCmd3?.Text
                });
            if (chkInput4?.IsChecked == true)
                setAll.SetExtraInputs.Add(new MainWindow.clsSetExtraInput
                {
                    Enable = true,
                    Label = txtInput4?.Text,
                    Slave = txtSlaveInput4?.Text,
                    Register = txtRegInput4?.Text,
                    Divider = cboDivInput4?.Text,
                    Command = txtExCmd4?.Text
                });

            // All four analog rows are stored whether checked or not, with Enable taken from the
            // checkbox. So list position i always corresponds to row i+1.
            setAll.SetAnaWrites.Clear();
            var sliderParam1 = new MainWindow.clsSetAnaWrite
            {
                Enable = chkSlider1?.IsChecked == true,
                Label = txtSlider1?.Text,
                Action = cboSliderAction1?.Text,
                Scala = txtSliderScala1?.Text,
                Command = txtSliderCommand1?.Text,
                Status = txtSliderStatus1?.Text,
                Offset = txtOffset1?.Text,
                Factor = txtFactor1?.Text,
                Min = txtMin1?.Text,
                Max = txtMax1?.Text
            };
            // Each analog entry goes through MainWindow.AppWindow.getCmdListAna before it is added
            // to the list.
            MainWindow.AppWindow.getCmdListAna(sliderParam1);
            setAll.SetAnaWrites.Add(sliderParam1);
            var sliderParam2 = new MainWindow.clsSetAnaWrite
            {
                Enable = chkSlider2?.IsChecked == true,
                Label = txtSlider2?.Text,
                Action = cboSliderAction2?.Text,
                Scala = txtSliderScala2?.Text,
                Command = txtSliderCommand2?.Text,
                Status = txtSliderStatus2?.Text,
                Offset = txtOffset2?.Text,
                Factor = txtFactor2?.Text,
                Min = txtMin2?.Text,
                Max = txtMax2?.Text
            };
            MainWindow.AppWindow.getCmdListAna(sliderParam2);
            setAll.SetAnaWrites.Add(sliderParam2);
            var sliderParam3 = new MainWindow.clsSetAnaWrite
            {
                Enable = chkSlider3?.IsChecked == true,
                Label = txtSlider3?.Text,
                Action = cboSliderAction3?.Text,
                Scala = txtSliderScala3?.Text,
                Command = txtSliderCommand3?.Text,
                Status = txtSliderStatus3?.Text,
                Offset = txtOffset3?.Text,
                Factor = txtFactor3?.Text,
                Min = txtMin3?.Text,
                Max = txtMax3?.Text
            };
            MainWindow.AppWindow.getCmdListAna(sliderParam3);
            setAll.SetAnaWrites.Add(sliderParam3);
            var sliderParam4 = new MainWindow.clsSetAnaWrite
            {
                Enable = chkSlider4?.IsChecked == true,
                Label = txtSlider4?.Text,
                Action = cboSliderAction4?.Text,
                Scala = txtSliderScala4?.Text,
                Command = txtSliderCommand4?.Text,
                Status = txtSliderStatus4?.Text,
                Offset = txtOffset4?.Text,
                Factor = txtFactor4?.Text,
                Min = txtMin4?.Text,
                Max = txtMax4?.Text
            };
            MainWindow.AppWindow.getCmdListAna(sliderParam4);
            setAll.SetAnaWrites.Add(sliderParam4);

            var digBuzzer = setAll.SetDigWrites.Find(a => a.Label == "BUZZER"); // form tidak punya baris BUZZER: simpan apa adanya
            // Clearing must come after the Find above, or the BUZZER entry would be lost. Only
            // checked rows are added back, each under its fixed label.
            setAll.SetDigWrites.Clear();
            if (chkDigBurner?.IsChecked == true)
            {
                var param = new MainWindow.clsSetDigWrite
                {
                    Enable = true,
                    Label = "BURNER",
                    CommandOn = txtDigBurnerCmdOn?.Text,
                    CommandOff= txtDigBurnerCmdOff?.Text,
                    Status = txtDigBurnerStat?.Text,
                    ValOn = txtDigBurnerValOn?.Text,
                    ValOff = txtDigBurnerValOff?.Text
                };
                // Each digital entry goes through getCmdListDig before it is stored, in the same
                // way as the analog entries.
                MainWindow.AppWindow.getCmdListDig(param);
                setAll.SetDigWrites.Add(param);
            }
            if (chkDigCooling?.IsChecked == true)
            {
                var param = new MainWindow.clsSetDigWrite
                {
                    Enable = true,
                    Label = "COOLING",
                    CommandOn = txtDigCoolCmdOn?.Text,
                    CommandOff = txtDigCoolCmdOff?.Text,
                    Status = txtDigCoolStat?.Text,
                    ValOn = txtDigCoolValOn?.Text,
                    ValOff = txtDigCoolValOff?.Text
                };
                MainWindow.AppWindow.getCmdListDig(param);
                setAll.SetDigWrites.Add(param);
            }
            if (chkDigAgitator?.IsChecked == true)
            {
                var param = new MainWindow.clsSetDigWrite
                {
                    Enable = true,
                    Label = "AGITATOR",
                    CommandOn = txtDigAgitCmdOn?.Text,
                    CommandOff = txtDigAgitCmdOff?.Text,
                    Status = txtDigAgitStat?.Text,
                    ValOn = txtDigAgitValOn?.Text,
                    ValOff = txtDigAgitValOff?.Text
                };
                MainWindow.AppWindow.getCmdListDig(param);
                setAll.SetDigWrites.Add(param);
            }
            if (chkDigLamp?.IsChecked == true)
            {
                var param = new MainWindow.clsSetDigWrite
                {
                    Enable = true,
                    Label = "LAMP",
                    CommandOn = txtDigLampCmdOn?.Text,
                    CommandOff = txtDigLampCmdOff?.Text,
                    Status = txtDigLampStat?.Text,
                    ValOn = txtDigLampValOn?.Text,
                    ValOff = txtDigLampValOff?.Text
                };
                MainWindow.AppWindow.getCmdListDig(param);
                setAll.SetDigWrites.Add(param);
            }
            if (chkDigFlapHopper?.IsChecked == true)
            {
                var param = new MainWindow.clsSetDigWrite
                {
                    Enable = true,
                    Label = "FLAP HOPPER",
                    CommandOn = txtDigFlapHopCmdOn?.Text,
                    CommandOff = txtDigFlapHopCmdOff?.Text,
                    Status = txtDigFlapHopStat?.Text,
                    ValOn = txtDigFlapHopValOn?.Text,
                    ValOff = txtDigFlapHopValOff?.Text
                };
                MainWindow.AppWindow.getCmdListDig(param);
                setAll.SetDigWrites.Add(param);
            }
            if (chkDigDrum?.IsChecked == true)
            {
                var param = new MainWindow.clsSetDigWrite
                {
                    Enable = true,
                    Label = "DRUM DOOR",
                    CommandOn = txtDigDrumCmdOn?.Text,
                    CommandOff = txtDigDrumCmdOff?.Text,
                    Status = txtDigDrumStat?.Text,
                    ValOn = txtDigDrumValOn?.Text,
                    ValOff = txtDigDrumValOff?.Text
                };
                MainWindow.AppWindow.getCmdListDig(param);
                setAll.SetDigWrites.Add(param);
            }
            if (chkDigFlapCooler?.IsChecked == true)
            {
                var param = new MainWindow.clsSetDigWrite
                {
                    Enable = true,
                    Label = "FLAP COOLER",
                    CommandOn = txtDigFlapCoolCmdOn?.Text,
                    CommandOff = txtDigFlapCoolCmdOff?.Text,
                    Status = txtDigFlapCoolStat?.Text,
                    ValOn = txtDigFlapCoolValOn?.Text,
                    ValOff = txtDigFlapCoolValOff?.Text
                };
                MainWindow.AppWindow.getCmdListDig(param);
                setAll.SetDigWrites.Add(param);
            }
            if (chkDigReset?.IsChecked == true)
            {
                var param = new MainWindow.clsSetDigWrite
                {
                    Enable = true,
                    Label = "RESET",
                    CommandOn = txtDigResetCmdOn?.Text,
                    CommandOff = txtDigResetCmdOff?.Text,
                    Status = txtDigResetStat?.Text,
                    ValOn = txtDigResetValOn?.Text,
                    ValOff = txtDigResetValOff?.Text
                };
                MainWindow.AppWindow.getCmdListDig(param);
                setAll.SetDigWrites.Add(param);
            }
            // Appended after the form's rows. If there was no BUZZER entry before saving, there is
            // none after.
            if (digBuzzer != null) setAll.SetDigWrites.Add(digBuzzer);

            // Only checked event buttons are stored, each under the Label string that the
            // eventRows dictionary in PlotSettings looks up.
            setAll.SetButtons.Clear();
            if (chkBtnStart?.IsChecked == true)
            {
                var param = new MainWindow.clsSetButton
                {
                    Enable = true,
                    Label = "START",
                    Command = txtCmdStart?.Text
                };
                // Each button entry goes through getCmdListBtn before it is stored.
                MainWindow.AppWindow.getCmdListBtn(param);
                setAll.SetButtons.Add(param);
            }
            if (chkBtnCharge?.IsChecked == true)
            {
                var param = new MainWindow.clsSetButton
                {
                    Enable = true,
                    Label = "CHARGE",
                    Command = txtCmdCharge?.Text
                };
                MainWindow.AppWindow.getCmdListBtn(param);
                setAll.SetButtons.Add(param);
            }
            if (chkBtnTp?.IsChecked == true)
            {
                var param = new MainWindow.clsSetButton
                {
                    Enable = true,
                    Label = "TURNING POINT (TP)",
                    Command = txtCmdTp?.Text
                };
                MainWindow.AppWindow.getCmdListBtn(param);
                setAll.SetButtons.Add(param);
            }
            if (chkBtnDryend?.IsChecked == true)
            {
                var param = new MainWindow.clsSetButton
                {
                    Enable = true,
                    Label = "DRY END",
                    Command = txtCmdDryend?.Text
                };
                MainWindow.AppWindow.getCmdListBtn(param);
                setAll.SetButtons.Add(param);
            }
            if (chkBtnCrack1?.IsChecked == true)
            {
                var param = new MainWindow.clsSetButton
                {
                    Enable = true,
                    Label = "1ST CRACK",
                    Command = txtCmdCrack1?.Text
                };
                MainWindow.AppWindow.getCmdListBtn(param);
                setAll.SetButtons.Add(param);
            }
            if (chkBtnCrack2?.IsChecked == true)
            {
                var param = new MainWindow.clsSetButton
                {
                    Enable = true,
                    Label = "2ND CRACK",
                    Command = txtCmdCrack2?.Text
                };
                MainWindow.AppWindow.getCmdListBtn(param);
                setAll.SetButtons.Add(param);
            }
            if (chkBtnDrop?.IsChecked == true)
            {
                var param = new MainWindow.clsSetButton
                {
                    Enable = true,
                    Label = "DROP",
                    Command = txtCmdDrop?.Text
                };
                MainWindow.AppWindow.getCmdListBtn(param);
                setAll.SetButtons.Add(param);
            }
            if (chkBtnCoolend?.IsChecked == true)
            {
                var param = new MainWindow.clsSetButton
                {
                    Enable = true,
                    Label = "COOL END",
                    Command = txtCmdCoolend?.Text
                };
                MainWindow.AppWindow.getCmdListBtn(param);
                setAll.SetButtons.Add(param);
            }

            // --- Hanya nilai yang bisa diparse yang disimpan
            if (TryParseInt(txtPrefDryend?.Text, out var v1)) setAll.SetRoastPref.PrefDryend = v1;
            // A field that fails to parse leaves the earlier value in setAll. For example, "12,5"
            // in an integer field keeps the previous number.
            if (TryParseInt(txtPrefCrack1?.Text, out var v2)) setAll.SetRoastPref.PrefCrack1 = v2;
            if (TryParseInt(txtPrefCrack2?.Text, out var v3)) setAll.SetRoastPref.PrefCrack2 = v3;
            if (TryParseInt(cboPrefInitCoolend?.Text, out var v4)) setAll.SetRoastPref.PrefInitCoolend = v4;

            if (TryParseInt(txtPrefCoolend?.Text, out var v5)) setAll.SetRoastPref.PrefCoolend = v5;
            // The deceleration values are floats, so "1,5" and "1.5" both store 1.5.
            if (TryParseFloat(txtPrefDecCharge?.Text, out var v6)) setAll.SetRoastPref.PrefDecCharge = v6;
            if (TryParseFloat(txtPrefDecDrop?.Text, out var v7)) setAll.SetRoastPref.PrefDecDrop = v7;

            if (TryParseInt(txtPrefDecChargeTime?.Text, out var v8)) setAll.SetRoastPref.PrefDecChargeTime = v8;
            if (TryParseInt(txtPrefDecDropTime?.Text, out var v9)) setAll.SetRoastPref.PrefDecDropTime = v9;

            // ---- Baca toggle grouped-events sebelum disimpan ----
            setAll.SetRoastPref.MarkCharge   = (togMarkCharge?.IsChecked == true);
            // Same values as read at the top of the method. A missing toggle stores false.
            setAll.SetRoastPref.MarkDryend   = (togMarkDryend?.IsChecked == true);
            setAll.SetRoastPref.MarkCrack1   = (togMarkCrack1?.IsChecked == true);
            setAll.SetRoastPref.MarkCrack2   = (togMarkCrack2?.IsChecked == true);
            setAll.SetRoastPref.MarkDrop     = (togMarkDrop?.IsChecked == true);

            // Delta dan waktu RoR dari UI
            if (TryParseDouble(cboRorDelta?.Text, out var v10)) setAll.SetRoastPref.ROR_Delta = v10;
            // ROR_Delta accepts decimals written with a comma or a dot. ROR_Time must be a whole
            // number.
            if (TryParseInt(txtRorTime?.Text, out var v11))   setAll.SetRoastPref.ROR_Time  = v11;

            // Others Settings
            setAll.Set_Buzzer               = (togBuzzer?.IsChecked == true);
            // Buzzer and warning settings are written only into setAll here, unlike the three
            // toggles below.
            setAll.Set_Warning              = (togWarning?.IsChecked == true);
            setAll.Set_Buzz_Status          = txtBuzzStatus?.Text;
            setAll.Set_Warn_Status          = txtWarnStatus?.Text;
            
            // Assign ke instance aktif agar toggle langsung efektif
            setAll.Set_BlinkBtn   = MainWindow.AppWindow.Set_BlinkBtn   = togBlinkBtn?.IsChecked == true;
            // In this chained assignment, the checkbox value is written to the main window first
            // and then to setAll. These toggles therefore reach the main window even before
            // SaveSettings runs.
            setAll.Set_AiPredict  = MainWindow.AppWindow.Set_AiPredict  = togAiPred?.IsChecked == true;
            setAll.Set_PredCursor = MainWindow.AppWindow.Set_PredCursor = togPredCursor?.IsChecked == true;

            // ---- RoR Advanced (dibaca dari Tag combo ke setAll) ----
            var sSec = ReadComboTag(cboRorSmoothSec,     ROR_SMOOTH_SEC_DEFAULT);
            // Read from the selected item's numeric Tag, falling back to the defaults when nothing
            // parseable is selected.
            var sSlew= ReadComboTag(cboRorSlewPerSec,    ROR_SLEW_PER_SEC_DEFAULT);
            var sSpan= ReadComboTag(cboRorDeltaSpanBase, ROR_DELTA_SPAN_BASE_DEFAULT);

            // Each assignment is guarded separately, mirroring the guarded reads in PlotSettings.
            try { setAll.SetRoastPref.ROR_SmoothSec     = sSec;   } catch { }
            try { setAll.SetRoastPref.ROR_SlewPerSec    = sSlew;  } catch { }
            try { setAll.SetRoastPref.ROR_DeltaSpanSec = sSpan;  } catch { }

            // LoadSettings is called only after SaveSettings has written setAll, and the window
            // closes last.
            MainWindow.AppWindow.SaveSettings(setAll);
            MainWindow.AppWindow.LoadSettings();

            Close();
        }

        /// <summary>
        /// Marks the next profile selection as user-made and selects the profile named "Settings
        /// Default - HTTP". If that name is in the list, the selection change starts timerLoad and
        /// loads it. If not, no selection change occurs, and the flag stays set until the next one.
        /// </summary>
        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
            isMouseDown = true;
            if (cboProfiles != null) cboProfiles.Text = "Settings Default - HTTP";
        }

        private void btnLoad_Click(object sender, RoutedEventArgs e)
        {
            // A new open dialog is created on each click. The chosen file is handled in Od_FileOk,
            // which runs when the user confirms it.
            var od = new OpenFileDialog { Filter = "Text file | *.txt" };
            od.FileOk += Od_FileOk;
            od.ShowDialog();
        }

        private void Od_FileOk(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The dialog is recovered from sender. A missing file name, or a file that does not
            // exist, does nothing.
            var od = sender as OpenFileDialog;
            var fileName = od?.FileName;
    
            try
            {
                if (!string.IsNullOrEmpty(fileName) && File.Exists(fileName))
                {
                    // load ke setAll (bukan ke runtime) – tidak overwrite mesin aktif
                    MainWindow.AppWindow.LoadProfileFile(fileName, setAll);
                    // setAll is the load target and is then replotted. Exceptions from either the
                    // load or the replot are caught below, so a bad file may leave the form partly
                    // replotted before the error box appears.
                    PlotSettings(setAll);
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine("Load settings failed: " + ex.Message);
                MessageBox.Show("Gagal memuat file pengaturan:" + Environment.NewLine + ex.Message,
                    "Load Settings", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnSaveAs_Click(object sender, RoutedEventArgs e)
        {
            // Reuses the sd field; the chosen path is written in Sd_FileOk.
            sd.Filter = "Text file | *.txt";
            sd.FileOk += Sd_FileOk;
            sd.ShowDialog();
        }

        private void Sd_FileOk(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Writes setAll as it currently stands. Form edits reach setAll only through
            // btnSave_Click, so changes made in the form since the last load are not in this file.
            string pathFile = sd.FileName;
            MainWindow.AppWindow.SaveSettingsFile(setAll, pathFile);
        }

        private void cboProfiles_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only a selection change preceded by a mouse press or btnReset_Click starts the
            // timer. The flag is cleared here, so later changes made by code do not load again.
            if (isMouseDown)
            {
                isMouseDown = false;
                timerLoad.Start();
            }
        }

        private void cboProfiles_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The preview event runs before the combo handles the press, so the flag is set before
            // any selection change it causes.
            isMouseDown = true;
        }

        private void cboModType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Does nothing until every panel and column it touches exists.
            if (cboModType == null || grdModbus == null || grdHttp == null ||
                grdModRtu == null || grdModTcp == null || grdInputModbus == null ||
                grdInputHttp == null || colExSlave == null || colExReg == null ||
                colExDiv == null || colExCmd == null)
                return;

            var idx = cboModType.SelectedIndex;
            // No selection (-1) is treated as RTU.
            if (idx < 0) idx = 0;

            switch (idx)
            {
                // RTU and TCP differ only in which of grdModRtu or grdModTcp is shown. Both show
                // the Modbus panels and the slave, register and divider columns at 100, 200 and
                // 100, and hide the command column with width 0.
                case 0: // ---------- RTU ----------
                    grdModTcp.Visibility    = Visibility.Collapsed;
                    grdModRtu.Visibility    = Visibility.Visible;
                    grdModbus.Visibility    = Visibility.Visible;
                    grdHttp.Visibility      = Visibility.Collapsed;
                    grdInputModbus.Visibility = Visibility.Visible;
                    grdInputHttp.Visibility   = Visibility.Collapsed;
                    colExSlave.Width = new GridLength(100);
                    colExReg.Width   = new GridLength(200);
                    colExDiv.Width   = new GridLength(100);
                    colExCmd.Width   = new GridLength(0);
                    break;

                case 1: // ---------- TCP ----------
                    grdModRtu.Visibility    = Visibility.Collapsed;
                    grdModTcp.Visibility    = Visibility.Visible;
                    grdModbus.Visibility    = Visibility.Visible;
                    grdHttp.Visibility      = Visibility.Collapsed;
                    grdInputModbus.Visibility = Visibility.Visible;
                    grdInputHttp.Visibility   = Visibility.Collapsed;
                    colExSlave.Width = new GridLength(100);
                    colExReg.Width   = new GridLength(200);
                    colExDiv.Width   = new GridLength(100);
                    colExCmd.Width   = new GridLength(0);
                    break;

                // Index 2 and any higher index show the HTTP panels and hide all Modbus panels.
                // The extra-input grid then shows only the command column, at 200.
                default: // ---------- HTTP ----------
                    grdModTcp.Visibility      = Visibility.Collapsed;
                    grdModRtu.Visibility      = Visibility.Collapsed;
                    grdModbus.Visibility      = Visibility.Collapsed;
                    grdHttp.Visibility        = Visibility.Visible;
                    grdInputModbus.Visibility = Visibility.Collapsed;
                    grdInputHttp.Visibility   = Visibility.Visible;
                    colExSlave.Width = new GridLength(0);
                    colExReg.Width   = new GridLength(0);
                    colExDiv.Width   = new GridLength(0);
                    colExCmd.Width   = new GridLength(200);
                    break;
            }
        }

        private void cboRorDelta_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Maps the delta choice to a RoR time: index 0 gives 15, index 2 gives 60, and any
            // other index, including 1 and no selection, gives 30. This overwrites whatever was
            // typed in txtRorTime.
            if (cboRorDelta == null || txtRorTime == null) return;
            int t = 30;
            if (cboRorDelta.SelectedIndex == 0) t = 15;
            else if (cboRorDelta.SelectedIndex == 2) t = 60;
            txtRorTime.Text = t.ToString();
        }

        // ---------------- Manual adjust buttons ----------------
        private TextBox GetTextbox(string sbtn)
        {
            // Finds the text box for an adjust button by substring in the lowercased button name.
            // It tests offsets, then factors, mins and maxes, and the first match wins. For
            // example, "btnAddOffset2" becomes "btnaddoffset2", which contains "offset2" and
            // returns txtOffset2. No match returns null.
            if (string.IsNullOrEmpty(sbtn)) return null;

            if (sbtn.Contains("offset1")) return txtOffset1;
            if (sbtn.Contains("offset2")) return txtOffset2;
            if (sbtn.Contains("offset3")) return txtOffset3;
            if (sbtn.Contains("offset4")) return txtOffset4;
            if (sbtn.Contains("factor1"))  return txtFactor1;
            if (sbtn.Contains("factor2"))  return txtFactor2;
            if (sbtn.Contains("factor3"))  return txtFactor3;
            if (sbtn.Contains("factor4"))  return txtFactor4;
            if (sbtn.Contains("min1"))      return txtMin1;
            if (sbtn.Contains("min2"))      return txtMin2;
            if (sbtn.Contains("min3"))      return txtMin3;
            if (sbtn.Contains("min4"))      return txtMin4;
            if (sbtn.Contains("max1"))      return txtMax1;
            if (sbtn.Contains("max2"))      return txtMax2;
            if (sbtn.Contains("max3"))      return txtMax3;
            if (sbtn.Contains("max4"))      return txtMax4;
            return null;
        }

        private void AddTextInt(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            // A sender that is not a named Button gives an empty string, and therefore no target.
            var tbx = GetTextbox(btn?.Name?.ToLower() ?? string.Empty);
            if (tbx == null) return;
            // Adds one only when the text parses as an integer; otherwise the box is left as is.
            // For example, "7" becomes "8".
            if (TryParseInt(tbx.Text, out var n)) tbx.Text = (n + 1).ToString();
        }

        private void SubTextInt(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            var tbx = GetTextbox(btn?.Name?.ToLower() ?? string.Empty);
            if (tbx == null) return;
            // Same as AddTextInt but subtracts one, so "0" becomes "-1".
            if (TryParseInt(tbx.Text, out var n)) tbx.Text = (n - 1).ToString();
        }

        private void AddTextFloat1(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            var tbx = GetTextbox(btn?.Name?.ToLower() ?? string.Empty);
            if (tbx == null) return;
            // Adds 1.0 and writes one decimal with a comma. For example, "2,5" parses as 2.5,
            // becomes 3.5, is formatted "3.5" invariantly and shown as "3,5". TryParseFloat reads
            // that comma back.
            if (TryParseFloat(tbx.Text, out var n))
                tbx.Text = (n + 1).ToString("0.0", CultureInfo.InvariantCulture).Replace('.', ',');
        }

        private void SubTextFloat1(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            var tbx = GetTextbox(btn?.Name?.ToLower() ?? string.Empty);
            if (tbx == null) return;
            // Subtracts 1.0 with the same one-decimal comma format, so "0,5" becomes "-0,5".
            if (TryParseFloat(tbx.Text, out var n))
                tbx.Text = (n - 1).ToString("0.0", CultureInfo.InvariantCulture).Replace('.', ',');
        }

        private void AddTextFloat3(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            var tbx = GetTextbox(btn?.Name?.ToLower() ?? string.Empty);
            if (tbx == null) return;
            // Same as AddTextFloat1 but with three decimals, so "0,125" becomes 1.125 and is shown
            // as "1,125".
            if (TryParseFloat(tbx.Text, out var n))
                tbx.Text = (n + 1).ToString("0.000", CultureInfo.InvariantCulture).Replace('.', ',');
        }

        private void SubTextFloat3(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            var tbx = GetTextbox(btn?.Name?.ToLower() ?? string.Empty);
            if (tbx == null) return;
            // Subtracts 1.0 keeping three decimals, so "2" becomes "1,000".
            if (TryParseFloat(tbx.Text, out var n))
                tbx.Text = (n - 1).ToString("0.000", CultureInfo.InvariantCulture).Replace('.', ',');
        }
    }
}
