/*
 * Converts roast logs whose first line is a $-separated list without keys into the keyed form,
 * writing each result into SaveWindow's roast log folder. btnChoose_Click runs ConvertFile on each
 * chosen file and lists the one-line outcome it returns. ConvertFile locates the column row and
 * finds the known columns by name, using MainWindow's lists for burner, damper and drum. It keeps
 * only rows whose first cell looks like minutes:seconds.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using Microsoft.Win32;

namespace DORVOLOR
{
    // Roast log bentuk lama (baris 1 Beans$Weight$Moisture$Density$Date$Batch$Model$Speed$[Pressure$]Operator)
    // menjadi bentuk sekarang yang ditulis SaveWindow, supaya Inventory, Cupping Export dan halaman export bisa membacanya
    public partial class ConvertWindow : Window
    {
        /// <summary>
        /// The order sets both the EVENT columns written and the position of each event flag in
        /// every data row.
        /// </summary>
        private static readonly string[] Events = { "CHARGE", "TP", "DRY END", "1ST CRACK", "2ND CRACK", "DROP", "COOL END" };

        public ConvertWindow()
        {
            InitializeComponent();
        }

        private void btnChoose_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new OpenFileDialog
            {
                Filter = "CSV Files (*.csv)|*.csv|All Files (*.*)|*.*",
                Multiselect = true,
                Title = "Pilih roast log bentuk lama"
            };
            if (dlg.ShowDialog(this) != true) return;

            foreach (var file in dlg.FileNames)
                lstResults.Items.Add(Path.GetFileName(file) + ": " + ConvertFile(file));
        }

        // Returns what happened to the file: converted (and where to) or why it was skipped.
        internal static string ConvertFile(string sourcePath)
        {
            string[] lines;
            try { lines = File.ReadAllLines(sourcePath); }
            catch (Exception ex) { return "skipped, it can't be read: " + ex.Message; }

            if (lines.Length == 0) return "skipped, the file is empty";
            // The keyed form has '=' in its first line and the old form does not, so such files
            // are left alone.
            if (lines[0].Contains("=")) return "skipped, it is already in the current form";
            var meta = lines[0].Split('$');
            if (meta.Length <= 8) return "skipped, its first line is not Beans$Weight$Moisture$Density$Date$Batch$Model$Speed$Operator";
            // Nine fields mean no pressure, with the operator at index 8; ten or more put pressure
            // at 8 and the operator at 9.
            string pressure = meta.Length > 9 ? meta[8] : "";
            string op = meta.Length > 9 ? meta[9] : meta[8];

            // The first row whose first cell reads "time" in any letter case is the column row;
            // lines above it are ignored.
            int headerAt = Array.FindIndex(lines, l => SplitRow(l)[0].Trim().ToLower() == "time");
            if (headerAt < 0) return "skipped, it has no column row beginning with Time";
            var cols = SplitRow(lines[headerAt]).Select(c => c.Trim().Trim('"').ToUpper()).ToArray();
            // A missing column gives -1, which Col turns into an empty cell, so a log without ET
            // still converts with that column blank.
            int cBT = Array.IndexOf(cols, "NILAI BT"), cET = Array.IndexOf(cols, "NILAI ET");
            int cBurner = MainWindow.FindCol(cols, MainWindow.BurnerCols);
            int cDamper = MainWindow.FindCol(cols, MainWindow.DamperCols);
            int cDrum = MainWindow.FindCol(cols, MainWindow.DrumCols);
            var cEvents = Events.Select(ev => Array.IndexOf(cols, "EVENT " + ev)).ToArray();

            // the header keys and columns as SaveWindow.btnSave_Click writes them; values the older form lacks stay empty
            var sb = new StringBuilder();
            sb.Append("Date=" + meta[4] + "$Batch=" + meta[5] + "$Beans=" + meta[0] + "$Crop=$Weight=" + meta[1] + "$Volume=$Density=" + meta[3] +
                      "$Moisture=" + meta[2] + "$Color=$Organization=$Operator=" + op + "$Machine=$Model=" + meta[6] + "$Heating=$Pressure=" + pressure +
                      "$Speed=" + meta[7] + "$Note=$\r\n");
            // The drum column is written only when the source has one, so the header and every row
            // keep the same number of cells.
            sb.Append("TIME;NILAI BT;NILAI ET;NILAI SLIDER BURNER;NILAI SLIDER DAMPER;" + (cDrum >= 0 ? "NILAI SLIDER DRUM;" : "") +
                      string.Join(";", Events.Select(ev => "EVENT " + ev)) + "\r\n");
            int rows = 0;
            foreach (var line in lines.Skip(headerAt + 1))
            {
                var v = SplitRow(line);
                string Col(int c) => c >= 0 && c < v.Length ? v[c].Trim().Trim('"') : "";
                // Only rows whose time looks like 3:05 are kept, which drops blank lines and any
                // text after the data.
                if (!Regex.IsMatch(Col(0), @"^\d+:\d{2}$")) continue;
                var row = new List<string> { Col(0), Col(cBT), Col(cET), Col(cBurner), Col(cDamper) };
                if (cDrum >= 0) row.Add(Col(cDrum));
                // An event cell becomes "1" only when the source cell is exactly 1; anything else
                // is written empty.
                row.AddRange(cEvents.Select(c => Col(c) == "1" ? "1" : ""));
                sb.Append(string.Join(";", row) + "\r\n");
                rows++;
            }
            if (rows == 0) return "skipped, it has no rows of data";

            // SaveWindow's file name: roast_log_<yyyyMMdd_HHmmss>_<beans>_<batch>_<machine>.csv, dated by the log itself
            var date = DateTime.TryParse(meta[4], CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : DateTime.Now;
            string fileName = "roast_log_" + date.ToString("yyyyMMdd_HHmmss") + "_" + SaveWindow.Shorten(SaveWindow.SanitizeForFile(meta[0]), 24, "Beans") +
                              "_" + SaveWindow.Shorten(SaveWindow.SanitizeForFile(meta[5]), 12, "B") + "_M.csv";
            string target = Path.Combine(SaveWindow.RoastlogFolder, fileName);
            // An existing target is never overwritten.
            if (File.Exists(target)) return "skipped, it was converted before: " + target;

            try
            {
                Directory.CreateDirectory(SaveWindow.RoastlogFolder);
                File.WriteAllText(target, sb.ToString(), Encoding.UTF8);
            }
            catch (Exception ex) { return "failed: " + ex.Message; }
            SaveWindow.AddToRecents(target);
            return "converted, " + rows + " rows, to " + target;
        }

        // rows separated by ; or by , (commas inside quotes kept), as OpenFileLog reads them
        private static string[] SplitRow(string line) =>
            line.Contains(";") ? line.Split(';') : Regex.Split(line, ",(?=(?:[^\"]*\"[^\"]*\")*(?![^\"]*\"))");
    }
}
