/*
 * Collects a roast's details from this window's named controls and writes them as a
 * semicolon-separated log file in a Roastlog folder under the user's documents. Each saved row
 * comes from the main window's recorded events in MainWindow.AppWindow.MyEvents. The save handler
 * builds one '$'-delimited Key=Value header line, then a column header, then one row per event.
 * Controls are looked up by name at save time, so a missing control reads as empty text. After
 * writing, the path goes to the top of a ten-entry recents file, the main window is reset, and the
 * inventory window is shown before this window closes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Path = System.IO.Path;
using TextBox = System.Windows.Controls.TextBox;

namespace DORVOLOR
{
    public partial class SaveWindow : Window
    {


        /// <summary>
        /// Personal resolves to the user's Documents folder, so logs land in Documents\DORVOLOR
        /// Ai+\Roastlog.
        /// </summary>
        private static readonly string DocsFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        private static readonly string DorvolorRoot = System.IO.Path.Combine(DocsFolder, "DORVOLOR Ai+");
        internal static readonly string RoastlogFolder = System.IO.Path.Combine(DorvolorRoot, "Roastlog");
       
        /// <summary>
        /// Keeps a most-recent-first list of at most ten name#path records in a fixed file. Adding
        /// a path that is already listed moves it to the top instead of duplicating it.
        /// </summary>
        internal static void AddToRecents(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath)) return;

            // Any I/O failure here is swallowed, so a save never fails just because the recents
            // list could not be updated.
            try
            {
                string recentFolder = @"C:\Dorvolor";
                string recentPath = Path.Combine(recentFolder, "Recents.txt");

                if (!Directory.Exists(recentFolder))
                    Directory.CreateDirectory(recentFolder);

                var lines = new List<string>();

                if (File.Exists(recentPath))
                    lines.AddRange(File.ReadAllLines(recentPath));

                // === HAPUS DUPLIKAT berdasarkan path yang sama ===
                for (int i = lines.Count - 1; i >= 0; i--)
                {
                    // Walking backwards lets RemoveAt drop entries without shifting indices that
                    // are still to be visited. Lines whose split yields fewer than two parts are
                    // left in place.
                    var parts = MainWindow.SplitRecentLine(lines[i]);
                    if (parts.Length >= 2)
                    {
                        string existingPath = parts[1]?.Trim() ?? "";
                        // Paths are compared case-insensitively, so "C:\Logs\a.csv" and
                        // "c:\logs\A.csv" count as the same file.
                        if (string.Equals(existingPath, filePath, StringComparison.OrdinalIgnoreCase))
                            lines.RemoveAt(i);
                    }
                }

                // Tambahkan record baru di paling atas
                string fileName = Path.GetFileNameWithoutExtension(filePath);
                // A path with no file-name part would give an empty display name, so the full path
                // is shown instead.
                if (string.IsNullOrEmpty(fileName))
                    fileName = filePath;

                // The record uses '#' as the name/path separator; it is read back through
                // SplitRecentLine, whose second part is the path.
                lines.Insert(0, fileName + "#" + filePath);

                // Batasi sampai 10 data terakhir
                if (lines.Count > 10)
                    lines = lines.GetRange(0, 10);

                // The file is rewritten whole, so with eleven entries after the insert only the
                // newest ten survive.
                File.WriteAllLines(recentPath, lines.ToArray());
            }
            catch
            {
                // Tidak perlu menampilkan pesan error di log
            }
        }

        public SaveWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Builds the whole file in memory and writes it in one call. Any exception up to and
        /// including the inventory hand-off shows an error box and leaves this window open.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            TrySaveSetupMachine();
            // Folder creation errors are ignored here; if the folder is still missing,
            // WriteAllText throws and the outer catch reports it.
            EnsureDefaultFolders();

            try
            {
                string header = "";
                header += "Date=" + GetDateString();
                header += "$Batch=" + SafeText(FindByName<ComboBox>("cboBatch"));
                header += "$Beans=" + SafeText(FindByName<TextBox>("txtBeans"));
                header += "$Crop=" + SafeText(FindByName<ComboBox>("cboCrop"));
                header += "$Weight=" + SafeText(FindByName<TextBox>("txtWeight"));
                header += "$Volume=" + SafeText(FindByName<TextBox>("txtVolume"));
                header += "$Density=" + SafeText(FindByName<TextBox>("txtDensity"));
                header += "$Moisture=" + SafeText(FindByName<TextBox>("txtMoisture"));
                header += "$Color=" + SafeText(FindByName<ComboBox>("cboColor"));

                header += "$Organization=" + ReadDynamic("organization");
                header += "$Operator=" + ReadDynamic("operator");

                header += "$Machine=" + ReadFromControlOrFind("cboMachine", "txtMachine", "machine");
                header += "$Model=" + ReadFromControlOrFind("cboModel", "txtModel", "model");
                header += "$Heating=" + ReadFromControlOrFind("cboHeating", "txtHeating", "heating");
                header += "$Pressure=" + ReadFromControlOrFind("cboPressure", "txtPressure", "pressure");
                header += "$Speed=" + ReadFromControlOrFind("cboDrumSpeed", "txtDrumSpeed", "drumspeed");

                var txtNote = FindByName<TextBox>("txtNote");
                // Line breaks in the note are replaced with {r} and {n} so the header stays on a
                // single line.
                header += "$Note=" + (txtNote?.Text ?? "").Replace("\r", "{r}").Replace("\n", "{n}");
                // The header ends with a trailing '$' before the line break, so every field,
                // including the last, is followed by the separator.
                header += "$\r\n";

                bool hasDrum = false;
                // Column titles follow the main window's analog labels, falling back to A4/A3 when
                // there is no main window.
                string ana4 = MainWindow.AppWindow?.lblAna4?.Text ?? "A4";
                string ana3 = MainWindow.AppWindow?.lblAna3?.Text ?? "A3";
                string ana1 = MainWindow.AppWindow?.lblAna1?.Text ?? "";

                string csv = "TIME;NILAI BT;NILAI ET;NILAI SLIDER " + ana4 + ";NILAI SLIDER " + ana3 + ";";
                // The drum column exists only when the first label reads exactly "DRUM". The
                // hasDrum flag makes each row emit Val_Drum under the same rule, keeping row and
                // header column counts equal.
                if (ana1 == "DRUM")
                {
                    csv += "NILAI SLIDER DRUM;";
                    hasDrum = true;
                }
                csv += "EVENT CHARGE;EVENT TP;EVENT DRY END;EVENT 1ST CRACK;EVENT 2ND CRACK;EVENT DROP;EVENT COOL END\r\n";


                var sb = new System.Text.StringBuilder();
                sb.Append(header);
                sb.Append(csv);

                var events = MainWindow.AppWindow?.MyEvents;
                if (events != null)
                {
                    foreach (var x in events)
                    {
                        sb.Append(x.Time).Append(';');
                        sb.Append(x.Val_BT).Append(';');
                        sb.Append(x.Val_ET).Append(';');
                        sb.Append(x.Val_Burner).Append(';');
                        sb.Append(x.Val_Damper).Append(';');
                        if (hasDrum) sb.Append(x.Val_Drum).Append(';');

                        sb.Append(x.Ev_Charge).Append(';');
                        sb.Append(x.Ev_TP).Append(';');
                        sb.Append(x.Ev_DryEnd).Append(';');
                        sb.Append(x.Ev_Crack1).Append(';');
                        sb.Append(x.Ev_Crack2).Append(';');
                        sb.Append(x.Ev_Drop).Append(';');
                        sb.Append(x.Ev_CoolEnd).Append("\r\n");
                    }
                }

                // The timestamp has one-second resolution. A second save in the same second with
                // the same beans, batch and machine gets the same name, and WriteAllText replaces
                // that file.
                string finalPath = BuildDefaultRoastlogPath();
                System.IO.File.WriteAllText(finalPath, sb.ToString(), Encoding.UTF8);
                AddToRecents(finalPath);
                MessageBox.Show("Roast log are automatically saved to:\n" + finalPath,
                                "Saved", MessageBoxButton.OK, MessageBoxImage.Information);

                // The main-window reset runs only after the file is written, and its errors are
                // ignored so the inventory window still opens.
                try
                {
                    if (MainWindow.AppWindow != null)
                    {
                        MainWindow.AppWindow.btnReset_Click(null, null);
                    }
                }
                catch { }

                OpenInventoryAndCloseMe();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Failed to save CSV: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MainWindow.AppWindow != null)
                {
                    MainWindow.AppWindow.btnReset_Click(null, null);
                }
            }
            catch { }

            this.Close();
        }

        /// <summary>
        /// Reuses an already open InventoryWindow if there is one. Otherwise it creates one owned
        /// by the main window. If anything throws, a plain unowned window is shown instead. This
        /// window closes in every case.
        /// </summary>
        private void OpenInventoryAndCloseMe()
        {
            try
            {
                InventoryWindow? inv = System.Windows.Application.Current.Windows.OfType<InventoryWindow>().FirstOrDefault();
                if (inv != null)
                {
                    inv.Show();
                    inv.Activate();
                }
                else
                {
                    Window? owner = null;
                    try { owner = MainWindow.AppWindow; } catch { }
                    var newInv = new InventoryWindow();
                    if (owner != null) newInv.Owner = owner;
                    newInv.Show();
                    newInv.Activate();
                }
            }
            catch
            {
                var newInv = new InventoryWindow();
                newInv.Show();
            }
            this.Close();
        }


        private void TrySaveSetupMachine()
        {
        }

        private void EnsureDefaultFolders()
        {
            try
            {
                if (!Directory.Exists(RoastlogFolder))
                    Directory.CreateDirectory(RoastlogFolder);
            }
            catch { }

        }

        private string GetDateString()
        {
            return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"); // gunakan format standar jika ingin parseable
        }

        /// <summary>
        /// Removes characters the OS forbids in file names and trims the rest. A result that would
        /// be empty becomes "_", so callers always get a usable name part.
        /// </summary>
        internal static string SanitizeForFile(string s)
        {
            var invalid = Path.GetInvalidFileNameChars();
            var clean = new string((s ?? "").Where(c => !invalid.Contains(c)).ToArray()).Trim();
            if (string.IsNullOrEmpty(clean)) clean = "_";
            return clean;
        }

        /// <summary>
        /// Trims, substitutes the fallback when blank, then truncates. For example, with maxLen 24,
        /// "Colombia Huila Supremo Excelso" becomes "Colombia Huila Supremo E".
        /// </summary>
        internal static string Shorten(string s, int maxLen, string fallback = "")
        {
            s = (s ?? "").Trim();
            if (string.IsNullOrWhiteSpace(s)) s = fallback;
            if (s.Length > maxLen) s = s.Substring(0, maxLen);
            return s;
        }

        private string BuildDefaultRoastlogPath()
        {
            string ts = DateTime.Now.ToString("yyyyMMdd_HHmmss");
            string beans = SafeText(FindByName<TextBox>("txtBeans"));
            string batch = SafeText(FindByName<ComboBox>("cboBatch"));
            string machine = ReadFromControlOrFind("cboMachine", "txtMachine", "machine");

            // Sanitizing runs first, so an empty batch arrives at Shorten as "_" and the file name
            // gets "_" rather than the "B" fallback.
            beans = Shorten(SanitizeForFile(beans), 24, "Beans");
            batch = Shorten(SanitizeForFile(batch), 12, "B");
            machine = Shorten(SanitizeForFile(machine), 18, "M");

            // The result looks like roast_log_<yyyyMMdd_HHmmss>_EthiopiaGuji___M.csv, with each
            // part capped at 24, 12 and 18 characters.
            string fileName = $"roast_log_{ts}_{beans}_{batch}_{machine}.csv";
            return System.IO.Path.Combine(RoastlogFolder, fileName);
        }

        private string SafeText(TextBox? tb)
        {
            return (tb?.Text ?? "").Trim();
        }

        /// <summary>
        /// A selected ComboBoxItem contributes its Content. Otherwise the combo's Text is used,
        /// which covers typed-in values and items that are not ComboBoxItem instances.
        /// </summary>
        private string SafeText(ComboBox? cb)
        {
            if (cb == null) return "";
            if (cb.SelectedItem is ComboBoxItem it) return (it.Content?.ToString() ?? "").Trim();
            return (cb.Text ?? "").Trim();
        }

        /// <summary>
        /// A name that does not exist, or that belongs to a control of another type, yields null
        /// rather than throwing.
        /// </summary>
        private T? FindByName<T>(string name) where T : class
        {
            try { return this.FindName(name) as T; } catch { return null; }
        }

        private string ReadDynamic(string key)
        {
            // The text box wins when it has non-blank text; otherwise the same-named combo is
            // read. Keys other than organization and operator return an empty string.
            switch ((key ?? "").ToLowerInvariant())
            {
                case "organization":
                    return SafeText(FindByName<TextBox>("txtOrganization"))
                           is var t1 && t1 != "" ? t1 : SafeText(FindByName<ComboBox>("cboOrganization"));
                case "operator":
                    return SafeText(FindByName<TextBox>("txtOperator"))
                           is var t2 && t2 != "" ? t2 : SafeText(FindByName<ComboBox>("cboOperator"));
                default:
                    return "";
            }
        }

        /// <summary>
        /// Order of preference is text box, then combo, then ReadDynamic. For the machine, model,
        /// heating, pressure and drumspeed keys passed here, ReadDynamic's switch yields "", so a
        /// blank text box and combo give an empty value.
        /// </summary>
        private string ReadFromControlOrFind(string comboName, string textName, string fallbackKey)
        {
            var tb = FindByName<TextBox>(textName);
            var cb = FindByName<ComboBox>(comboName);

            string val = SafeText(tb);
            if (!string.IsNullOrEmpty(val)) return val;

            val = SafeText(cb);
            if (!string.IsNullOrEmpty(val)) return val;

            val = ReadDynamic(fallbackKey);
            return val;
        }
    }
}
