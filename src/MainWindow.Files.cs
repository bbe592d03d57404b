/*
 * Keeps a most-recent-first list of opened files in a Name#Path text file and mirrors it into the
 * lsvRecent list view. It copies bundled profile and sample files from the application folder into
 * a fixed data folder and lists them. It works out phase durations, temperature differences and
 * percentages between charge, dry-end, first-crack and drop events, and places section bands,
 * marker lines and labels on the chart from them. It also loads a key=value profile file into a
 * clsSetAll, and wires up keyboard shortcuts, the licence panel and a few layout handlers.
 * MyRecents and lsvRecent are kept in the same order, so a list index can be used directly as an
 * index into MyRecents.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Path = System.IO.Path;

namespace DORVOLOR
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Moves or adds sfile to the top of the recent list, keeps at most 10 entries, rewrites
        /// the text file and rebuilds lsvRecent. For example, adding a path that is already at
        /// index 3 removes it there and reinserts it at index 0, so each path appears once.
        /// </summary>
        void AddRecentFiles(string sfile)
        {
            try
            {
                ListFileRecents(); // baca ulang Recents.txt: SaveWindow dan Inventory juga menulisnya
                // A path with no file-name part (for example one ending in a separator) gives an
                // empty baseName, so the whole path becomes the display name.
                string baseName = Path.GetFileNameWithoutExtension(sfile) ?? "";
                var item = new clsFiles
                {
                    Name = string.IsNullOrWhiteSpace(baseName) ? sfile : baseName,
                    File = sfile
                };

                // hapus kalau sudah ada (case-insensitive)
                int exist = MyRecents.FindIndex(x => string.Equals(x.File, sfile, StringComparison.OrdinalIgnoreCase));
                // The match ignores case, so "C:\A.csv" and "c:\a.csv" count as the same entry and
                // only the newest spelling is kept.
                if (exist >= 0) MyRecents.RemoveAt(exist);

                // tambah paling atas
                MyRecents.Insert(0, item);

                // batasi 10
                if (MyRecents.Count > 10) MyRecents.RemoveAt(10);

                // simpan ke file teks
                string recentFile = @"C:\Dorvolor\Recents.txt";
                // CreateDirectory does nothing when the folder already exists; it is needed so
                // WriteAllLines can create the file on the first run.
                Directory.CreateDirectory(@"C:\Dorvolor");

                // Each entry is written as name#path, the format SplitRecentLine reads back, which
                // tolerates '#' inside both parts.
                var linesToSave = new List<string>();
                foreach (var it in MyRecents)
                {
                    // Here an empty name falls back to "" when the path has no file name, while
                    // the list-view loop below falls back to the full path instead.
                    string name = !string.IsNullOrWhiteSpace(it.Name)
                                    ? it.Name
                                    : (Path.GetFileNameWithoutExtension(it.File) ?? "");
                    linesToSave.Add($"{name}#{it.File}");
                }
                // WriteAllLines replaces the whole file, so after this the file holds exactly the
                // entries of MyRecents in the same order.
                File.WriteAllLines(recentFile, linesToSave);

                // refresh sisi kanan (kalau mau selalu rapi setelah add)
                lsvRecent.Items.Clear();
                // The list view is rebuilt in MyRecents order so that lsvRecent.SelectedIndex maps
                // straight onto MyRecents in lsvRecent_SelectionChanged.
                foreach (var it in MyRecents)
                {
                    string name = !string.IsNullOrWhiteSpace(it.Name)
                                    ? it.Name
                                    : (Path.GetFileNameWithoutExtension(it.File) ?? it.File);

                    var tb = new TextBlock
                    {
                        Text = "• " + name,                          // <-- hanya nama
                        Foreground = System.Windows.Media.Brushes.White,
                        FontWeight = FontWeights.Light,
                        Margin = new Thickness(30, 0, 0, 0)
                    };
                    lsvRecent.Items.Add(tb);
                }
            }
            catch (Exception ex)
            {
                // Any exception is caught and discarded; MyRecents may already have been changed
                // even though the file or the list view was not updated.
                ex.ToString();
            }
        }

        /// <summary>
        /// Opens the clicked recent file, or warns and drops the entry when the path no longer
        /// exists, then hides the menu and clears the selection.
        /// </summary>
        private void lsvRecent_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int idx = lsvRecent.SelectedIndex;
            // The index is checked against MyRecents because the selection index is used directly
            // as an index into it.
            if (idx >= 0 && MyRecents.Count > idx)
            {
                string target = MyRecents[idx].File;
                if (File.Exists(target))
                {
                    OpenFileLog(target);
                }
                else
                {
                    // The message tells the user the file was moved or deleted and will be taken
                    // off the Recent list.
                    System.Windows.MessageBox.Show("File ini sudah dipindah/terhapus.\nAkan dihapus dari daftar Recent.",
                                                   "File tidak ditemukan",
                                                   MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    RemoveRecentAndRefresh(target);
                }
            }
            // Runs on every selection change, including the one with idx -1, so the menu is hidden
            // whether or not a file was opened.
            btnMenuHide_Click(null, null);
            // Clearing the selection lets the same entry be clicked again; it raises this handler
            // once more with -1, which passes the guard and only hides the menu again.
            lsvRecent.SelectedIndex = -1;
        }

        // Recents.txt: Name#FullPath. '#' bisa ada di nama dan di path; path mulai sesudah '#' pertama yang diikuti path lengkap (C:\..., \\server\...)
        internal static string[] SplitRecentLine(string raw)
        {
            // Starts at the first '#' and moves to the next one until the trimmed text after it is
            // a rooted path. For "Roast #5#C:\a#b.csv" the first '#' leaves "5#C:\a#b.csv", which
            // is not rooted, so the second one is used, giving "Roast #5" and "C:\a#b.csv".
            int cut = raw.IndexOf('#');
            while (cut >= 0 && !Path.IsPathRooted(raw.Substring(cut + 1).Trim())) cut = raw.IndexOf('#', cut + 1);
            // When no '#' is followed by a rooted path, the line is split at its first '#'; a line
            // without any '#' comes back as a single part, which the caller skips.
            return cut < 0 ? raw.Split(new[] { '#' }, 2) : new[] { raw.Substring(0, cut), raw.Substring(cut + 1) };
        }

        /// <summary>
        /// Rebuilds MyRecents and lsvRecent from the text file, one entry per valid line, keeping
        /// both in file order.
        /// </summary>
        void ListFileRecents()
        {
            try
            {
                // Pastikan path sesuai yang kamu pakai di AddRecentFiles
                string recentFile = @"C:\Dorvolor\Recents.txt";

                // Reset container & UI
                MyRecents.Clear();
                // Both collections are cleared together so their indexes stay aligned even when
                // the file is missing or reading fails partway.
                lsvRecent.Items.Clear();

                // With no file yet, both the list and the view stay empty.
                if (!File.Exists(recentFile))
                    return;

                foreach (var raw in File.ReadAllLines(recentFile))
                {
                    // Blank lines are skipped, so they neither shift indexes nor create empty
                    // entries.
                    if (string.IsNullOrWhiteSpace(raw)) continue;

                    // format: Name#FullPath
                    var parts = SplitRecentLine(raw);
                    // Fewer than two parts only happens for a line with no '#' at all.
                    if (parts.Length < 2) continue; // skip baris rusak

                    // Both parts are trimmed, which also strips any spaces around the separator,
                    // such as in "Name # C:\x.csv".
                    string name = parts[0]?.Trim() ?? "";
                    string full = parts[1]?.Trim() ?? "";

                    // kalau name kosong (mis. file lama), fallback: nama file tanpa ekstensi
                    if (string.IsNullOrWhiteSpace(name))
                        name = System.IO.Path.GetFileNameWithoutExtension(full) ?? full;

                    // Tambah ke container untuk lookup saat diklik
                    var item = new clsFiles
                    {
                        Name = name,
                        File = full    // full path untuk dibuka
                    };
                    // Adding to MyRecents and to the view in the same step keeps the index mapping
                    // used by the selection handler.
                    MyRecents.Add(item);

                    // Tambah ke UI: tampilkan HANYA name
                    var tb = new TextBlock
                    {
                        Text = "• " + name,                 // <-- hanya nama
                        Foreground = System.Windows.Media.Brushes.White,
                        FontWeight = System.Windows.FontWeights.Light,
                        Margin = new Thickness(30, 0, 0, 0)
                    };
                    lsvRecent.Items.Add(tb);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are discarded, so after a read failure the lists hold only the lines
                // read up to that point.
                ex.ToString();
            }
        }

        /// <summary>
        /// Copies each *.txt file from the Profiles folder under the application directory into the
        /// data Profiles folder when no copy exists there yet, then lists the data-folder copies in
        /// MyProfiles.
        /// </summary>
        void ListFileProfiles()
        {
            try
            {
                // Existing files in this folder are never overwritten, so edits made to them
                // survive later calls.
                string structpath = @"C:\Dorvolor\Profiles";
                // Profiles are listed from this folder, so a file that exists only in the data
                // folder does not appear in MyProfiles.
                string filespath = AppDomain.CurrentDomain.BaseDirectory + "Profiles";

                // --- Pastikan folder target ada ---
                if (!Directory.Exists(structpath))
                    Directory.CreateDirectory(structpath);

                // Kalau folder sumber belum ada, keluar lagi
                if (!Directory.Exists(filespath)) return;

                var info = new DirectoryInfo(filespath);
                // MyProfiles is cleared only after the source folder is found; if that folder is
                // missing, the previous contents stay.
                MyProfiles.Clear();

                var fileInfo = info.GetFiles("*.txt");
                foreach (var file in fileInfo)
                {
                    string structfile = structpath + @"\" + file.Name;

                    // --- Copy file kalau belum ada di tujuan ---
                    if (!File.Exists(structfile))
                        File.Copy(file.FullName, structfile);

                    var item = new clsFiles();
                    // Replace removes every ".txt", not just the extension, so "a.txt.txt" becomes
                    // "a".
                    item.Name = file.Name.Replace(".txt", "");
                    // The entry points at the data-folder copy, so later loads read that copy
                    // rather than the bundled original.
                    item.File = structfile; // <-- arahkan ke file di C:\Dorvolor\Profiles
                    MyProfiles.Add(item);
                }
            }
            catch (Exception ex)
            {
                ex.ToString();
            }
        }


        /// <summary>
        /// Same copy-if-missing scheme as ListFileProfiles for *.csv files, with the names also
        /// shown in lsvSampleLog in MySamples order.
        /// </summary>
        void ListFileSamples()
        {
            try
            {
                string structpath = @"C:\Dorvolor\Samples";
                string filespath = AppDomain.CurrentDomain.BaseDirectory + "Samples";

                // --- Pastikan folder target ada ---
                if (!Directory.Exists(structpath))
                    Directory.CreateDirectory(structpath);

                // Kalau folder sumber belum ada, keluar lagi
                if (!Directory.Exists(filespath)) return;

                var info = new DirectoryInfo(filespath);
                MySamples.Clear();
                // Cleared together with MySamples so a view index matches a MySamples index.
                lsvSampleLog.Items.Clear();

                var fileInfo = info.GetFiles("*.csv");
                foreach (var file in fileInfo)
                {
                    string structfile = structpath + @"\" + file.Name;

                    // --- Copy file kalau belum ada di tujuan ---
                    if (!File.Exists(structfile))
                        File.Copy(file.FullName, structfile);

                    var item = new clsFiles();
                    // As with profiles, every ".csv" in the name is removed.
                    item.Name = file.Name.Replace(".csv", "");
                    item.File = structfile; // <-- arahkan ke file di C:\Dorvolor\Samples
                    MySamples.Add(item);

                    var tblock = new TextBlock();
                    tblock.Text = "• " + item.Name;
                    tblock.Foreground = System.Windows.Media.Brushes.White;
                    tblock.FontWeight = FontWeights.Light;
                    tblock.Margin = new Thickness(30, 0, 0, 0);
                    lsvSampleLog.Items.Add(tblock);
                }
            }
            catch (Exception ex)
            {
                // A failure stops the loop, and files already copied and listed stay in place.
                ex.ToString();
            }
        }

        /// <summary>
        /// Least-squares straight-line fit of y over x, evaluated at forecastPoint. The slope is
        /// the sum of (x-x̄)(y-ȳ) divided by the sum of (x-x̄)². For x {1,2,3} and y {2,4,6}: x̄=2,
        /// ȳ=4, top=4, bottom=2, slope=2, so forecastPoint 4 returns 8.
        /// </summary>
        private static double Forecast(double[] xValues, double[] yValues, double forecastPoint)
        {
            // Average throws InvalidOperationException on an empty array.
            var xAverage = xValues.Average();
            var yAverage = yValues.Average();

            // Indexes come from yValues, so xValues needs at least as many items as yValues; x̄ is
            // still taken over all of xValues.
            var pair = yValues.Select((y, i) => new { Y = y, Index = i });
            var numOrdDenom = pair.Aggregate(new { TopSum = 0.0, BottomSum = 0.0 }, (acc, cur) => new {
                TopSum = acc.TopSum + (xValues[cur.Index] - xAverage) * (yValues[cur.Index] - yAverage),
                BottomSum = acc.BottomSum + Math.Pow((xValues[cur.Index] - xAverage), 2)
            });
            // When all x values are equal, BottomSum is 0 and the double division gives a
            // non-finite slope.
            var slope = numOrdDenom.TopSum / numOrdDenom.BottomSum;

            // This is intercept (ȳ - slope·x̄) plus slope·forecastPoint.
            return (yAverage - (slope * xAverage) + (slope * forecastPoint));
        }

        void ShowRatio()
        {
        }

        /// <summary>
        /// Parks the section bands, label and marker positions at negative X values with zero
        /// width, and resets the phase text fields to zero placeholders.
        /// </summary>
        void HideRatio()
        {
            visProg1.X = -2.0; visProg2.X = -2.0; visProg3.X = -2.0;
            secProg1.Value = -1; secProg1.Width = 0; secProg1.Visibility = Visibility.Collapsed;
            secProg2.Value = -1; secProg2.Width = 0; secProg2.Visibility = Visibility.Collapsed;
            secProg3.Value = -1; secProg3.Width = 0; secProg3.Visibility = Visibility.Collapsed;

            txtProg1.X = -2.0; txtProg2.X = -2.0; txtProg3.X = -2.0;
            visDeg1.X = -2; visDeg2.X = -2; visDeg3.X = -2;

            visLineDryend.X = -1.0;
            visLineCrack1.X = -1.0;
            visLineDrop.X = -1.0;

            txtMin1.Text = "00:00";
            txtMin2.Text = "00:00";
            txtMin3.Text = "00:00";
            txtPer1.Text = "00.00";
            txtPer2.Text = "00.00";
            txtPer3.Text = "00.00";
            txtRor1.Text = "0";
            txtRor2.Text = "0";
            txtRor3.Text = "0";
            txtDeg1.Text = "0";
            txtDeg2.Text = "0";
            txtDeg3.Text = "0";
        }

        /// <summary>
        /// Fills the three phase read-outs from one set of event fields: the main set, or the
        /// fields ending in "b" when back is true. Phase 1 runs from charge to dry end, phase 2
        /// from dry end to first crack, and phase 3 from first crack to drop.
        /// </summary>
        void CalcRatio(bool back)
        {
            string charge_time, dryend_time, crack1_time, drop_time;
            string tp_val, dryend_val, crack1_val, drop_val;

            if (!back)
            {
                charge_time = txtChargeTime.Text;
                dryend_time = txtDryEndTime.Text;
                crack1_time = txtCrack1Time.Text;
                drop_time = txtDropTime.Text;
                tp_val = txtTPVal.Text;
                dryend_val = txtDryEndVal.Text;
                crack1_val = txtCrack1Val.Text;
                drop_val = txtDropVal.Text;
            }
            else
            {
                charge_time = txtChargeTimeb.Text;
                dryend_time = txtDryEndTimeb.Text;
                crack1_time = txtCrack1Timeb.Text;
                drop_time = txtDropTimeb.Text;
                tp_val = txtTPValb.Text;
                dryend_val = txtDryEndValb.Text;
                crack1_val = txtCrack1Valb.Text;
                drop_val = txtDropValb.Text;
            }

            // txtMin1.Text must be set before the next line, which reads it back to work out the
            // percentage.
            txtMin1.Text = SubTime(dryend_time, charge_time);
            txtDeg1.Text = SubDeg(dryend_val, tp_val);
            // The percentage divides by the drop time itself, not by the time from charge to drop.
            // Charge 0:00, dry end 4:30 and drop 10:00 give "4:30" and 270/600·100 = 45.
            txtPer1.Text = GetRatio(txtMin1.Text, drop_time);

            // GetDoubleFromTime turns "m:ss" into fractional minutes, for example "4:30" into 4.5,
            // which is the X unit used for all the chart positions below.
            double dbl_dryend_time = GetDoubleFromTime(dryend_time);
            // Section 1, the dry-end marker line and the phase-1 label positions are only moved
            // for the "b" fields.
            if (back)
            {
                secProg1.Value = 0;
                secProg1.SectionWidth = dbl_dryend_time;
                secProg1.Visibility = Visibility.Visible;
                visLineDryend.X = dbl_dryend_time;
                // The degree sign is removed before conversion because the value text may carry
                // it.
                visLineDryend.Y = String2Double(dryend_val.Replace("°", ""));
                visProg1.X = (dbl_dryend_time) / 2.0;
                visDeg1.X = (dbl_dryend_time) / 2.0;
            }

            // Phases 2 and 3 are computed only when the first-crack panel of the chosen set is
            // visible.
            if ((!back && pnlCrack1.Visibility == Visibility.Visible) || (back && pnlCrack1b.Visibility == Visibility.Visible))
            {
                txtMin2.Text = SubTime(crack1_time, dryend_time);
                txtMin3.Text = SubTime(drop_time, crack1_time);

                txtDeg2.Text = SubDeg(crack1_val, dryend_val);
                txtDeg3.Text = SubDeg(drop_val, crack1_val);

                txtPer2.Text = GetRatio(txtMin2.Text, drop_time);
                txtPer3.Text = GetRatio(txtMin3.Text, drop_time);

                double dbl_crack1_time = GetDoubleFromTime(crack1_time);
                double dbl_drop_time = GetDoubleFromTime(drop_time);

                // Band 2 starts at dry end and band 3 at first crack, with widths reaching the
                // next event, so the three bands sit end to end.
                secProg2.Value = dbl_dryend_time;
                secProg2.SectionWidth = dbl_crack1_time - dbl_dryend_time;
                secProg2.Visibility = Visibility.Visible;
                secProg3.Value = dbl_crack1_time;
                secProg3.SectionWidth = dbl_drop_time - dbl_crack1_time;
                secProg3.Visibility = Visibility.Visible;

                visLineCrack1.X = dbl_crack1_time;
                visLineCrack1.Y = String2Double(crack1_val.Replace("°", ""));
                visLineDrop.X = dbl_drop_time;
                visLineDrop.Y = String2Double(drop_val.Replace("°", ""));

                // Labels sit at the middle of their section; dry end 4.5 and first crack 8.0 put
                // visProg2 at 3.5/2 + 4.5 = 6.25.
                visProg2.X = (dbl_crack1_time - dbl_dryend_time) / 2.0 + dbl_dryend_time;
                visProg3.X = (dbl_drop_time - dbl_crack1_time) / 2.0 + dbl_crack1_time;
                visDeg2.X = (dbl_crack1_time - dbl_dryend_time) / 2.0 + dbl_dryend_time;
                visDeg3.X = (dbl_drop_time - dbl_crack1_time) / 2.0 + dbl_crack1_time;
                // The txtProg labels follow the visProg positions only in this branch; the else
                // branch leaves them where they were.
                txtProg1.X = visProg1.X;
                txtProg2.X = visProg2.X;
                txtProg3.X = visProg3.X;
            }
            else
            {
                // Without a first crack, phases 2 and 3 show "NaN" text instead of numbers.
                txtMin2.Text = "NaN";
                txtMin3.Text = "NaN";
                txtDeg2.Text = "NaN";
                txtDeg3.Text = "NaN";
                txtPer2.Text = "NaN";
                txtPer3.Text = "NaN";

                // Bands 2 and 3 collapse to zero width at dry end, the first-crack line is put at
                // dry end with Y 0, and the phase-3 label is centred between dry end and drop.
                double dbl_drop_time = GetDoubleFromTime(drop_time);
                secProg2.Value = dbl_dryend_time;
                secProg2.SectionWidth = 0;
                secProg3.Value = dbl_dryend_time;
                secProg3.SectionWidth = 0;

                visLineCrack1.X = dbl_dryend_time;
                visLineCrack1.Y = 0;
                visLineDrop.X = dbl_drop_time;
                visLineDrop.Y = String2Double(drop_val.Replace("°", ""));
                visProg2.X = dbl_dryend_time;
                visProg3.X = ((dbl_drop_time - dbl_dryend_time) / 2.0) + dbl_dryend_time;
                visDeg2.X = dbl_dryend_time;
                visDeg3.X = (dbl_drop_time - dbl_dryend_time) / 2.0 + dbl_dryend_time;
            }
        }

        /// <summary>
        /// Subtracts two "m:ss" times and formats the result as minutes and two-digit seconds.
        /// "8:05" minus "4:30" is 485 - 270 = 215 seconds, which gives "3:35".
        /// </summary>
        string SubTime(string time1, string time2)
        {
            string sres = "";
            try
            {
                int t1 = 0; int t2 = 0; int tres = 0;

                // Each input needs at least two ':' parts; a missing part or non-numeric text
                // throws, which is caught and leaves the result as "".
                string[] str1 = time1.Split(':');
                string[] str2 = time2.Split(':');

                t1 = int.Parse(str1[0]) * 60 + int.Parse(str1[1]);
                t2 = int.Parse(str2[0]) * 60 + int.Parse(str2[1]);
                tres = t1 - t2;
                sres = (tres / 60).ToString() + ":" + (tres % 60).ToString("00");
            }
            catch (Exception ex)
            {
                ex.ToString();
            }

            return sres;
        }

        /// <summary>
        /// Strips the degree sign from both values, subtracts them after String2Double conversion
        /// and formats the difference with one decimal using the current culture's "N1" format.
        /// </summary>
        string SubDeg(string deg1, string deg2)
        {
            string sres = "";
            try
            {
                double d1 = 0, d2 = 0;
                string str1 = deg1.Replace("°", "");
                string str2 = deg2.Replace("°", "");
                d1 = String2Double(str1);
                d2 = String2Double(str2);
                sres = (d1 - d2).ToString("N1");
            }
            catch (Exception ex)
            {
                // On any conversion failure the result stays "".
                ex.ToString();
            }

            return sres;
        }

        /// <summary>
        /// Expresses time1 as a percentage of time2, with both given as "m:ss" and the result
        /// rounded to two decimals; "4:30" over "10:00" is 270/600·100 = 45.
        /// </summary>
        string GetRatio(string time1, string time2)
        {
            string sres = "";
            try
            {
                int t1 = 0, t2 = 0; double dres = 0;
                string[] str1 = time1.Split(':');
                string[] str2 = time2.Split(':');

                t1 = int.Parse(str1[0]) * 60 + int.Parse(str1[1]);
                t2 = int.Parse(str2[0]) * 60 + int.Parse(str2[1]);
                // Both sides are doubles, so a time2 of "0:00" gives a non-finite value instead of
                // throwing.
                dres = ((t1 * 1.0) / (t2 * 1.0)) * 100.0;
                sres = Math.Round(dres, 2).ToString();
            }
            catch (Exception ex)
            {
                ex.ToString();
            }

            return sres;
        }

        /// <summary>
        /// Converts "m:ss" to minutes as a double; "8:15" is 495 seconds, which gives 8.25, and
        /// unparsable text gives 0.
        /// </summary>
        double GetDoubleFromTime(string time)
        {
            double res = 0;
            try
            {
                double t1 = 0;
                string[] str1 = time.Split(':');

                t1 = int.Parse(str1[0]) * 60 + int.Parse(str1[1]);

                // t1 is a double, so this division keeps the fraction instead of truncating to
                // whole minutes.
                t1 /= 60;

                res = t1;
            }
            catch (Exception ex)
            {
                ex.ToString();
            }

            return res;
        }

        /// <summary>
        /// Binds Ctrl+N, Ctrl+O and Ctrl+S to new routed commands on this window, so they work
        /// while focus is anywhere inside it.
        /// </summary>
        void AddHotKeys()
        {
            try
            {
                RoutedCommand ctrlN = new RoutedCommand();
                ctrlN.InputGestures.Add(new KeyGesture(Key.N, ModifierKeys.Control));
                this.CommandBindings.Add(new CommandBinding(ctrlN, Ctrl_N_handler));

                RoutedCommand ctrlO = new RoutedCommand();
                ctrlO.InputGestures.Add(new KeyGesture(Key.O, ModifierKeys.Control));
                this.CommandBindings.Add(new CommandBinding(ctrlO, Ctrl_O_handler));

                RoutedCommand ctrlS = new RoutedCommand();
                ctrlS.InputGestures.Add(new KeyGesture(Key.S, ModifierKeys.Control));
                this.CommandBindings.Add(new CommandBinding(ctrlS, Ctrl_S_handler));
            }
            catch (Exception ex)
            {
                ex.ToString();
            }
        }

        /// <summary>
        /// Each shortcut only changes lsvMenu.SelectedIndex (0, 1 or 2); the action itself comes
        /// from whatever handles that menu selection.
        /// </summary>
        private void Ctrl_N_handler(object sender, RoutedEventArgs e)
        {
            lsvMenu.SelectedIndex = 0;
        }

        private void Ctrl_O_handler(object sender, RoutedEventArgs e)
        {
            lsvMenu.SelectedIndex = 1;
        }

        private void Ctrl_S_handler(object sender, RoutedEventArgs e)
        {
            lsvMenu.SelectedIndex = 2;
        }

        /// <summary>
        /// When bStarted is true, clears the phase read-outs, re-enables btnAutoEvents, dims the
        /// "b" event panels to half opacity and recolours the "b" chart series with background or
        /// translucent brushes.
        /// </summary>
        void SetChart2Back()
        {
            if (bStarted)
            {
                HideRatio();

                btnAutoEvents.IsEnabled = true;

                pnlChargeb.Opacity = 0.5;
                pnlTPb.Opacity = 0.5;
                pnlDryEndb.Opacity = 0.5;
                pnlCrack1b.Opacity = 0.5;
                pnlCrack2b.Opacity = 0.5;
                pnlDropb.Opacity = 0.5;
                pnlEndCoolb.Opacity = 0.5;

                // The translucent colours are given as ARGB hex strings; ConvertFrom returns
                // object, hence the cast, and each brush is shared by all three properties of its
                // series.
                BrushConverter bc = new BrushConverter();
                var col_Burner_red = (SolidColorBrush)bc.ConvertFrom("#33FF0000");
                var col_Damper_green = (SolidColorBrush)bc.ConvertFrom("#4C008000");

                // The BT, ET and ROR series reuse the BT_BG_STROKE, ET_BG_STROKE and ROR_BG_STROKE
                // brushes defined elsewhere in the class.
                SerBTb.Stroke = BT_BG_STROKE;
                SerETb.Stroke = ET_BG_STROKE;
                SerRORb.Stroke = ROR_BG_STROKE;
                SerBurnerb.Stroke = col_Burner_red;
                SerBurnerb.AlternativeStroke = col_Burner_red;
                SerBurnerb.PointForeground = col_Burner_red;
                SerDamperb.Stroke = col_Damper_green;
                SerDamperb.AlternativeStroke = col_Damper_green;
                SerDamperb.PointForeground = col_Damper_green;
                SerDrumb.Stroke = col_Damper_green;
                SerDrumb.AlternativeStroke = col_Damper_green;
                SerDrumb.PointForeground = col_Damper_green;
            }
        }

        private void btnOkEula_Click(object sender, RoutedEventArgs e)
        {
            this.grdEula.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// These two handlers keep btnOkEula's enabled state in step with chkAgree, and clicking OK
        /// hides grdEula.
        /// </summary>
        private void chkAgree_Unchecked(object sender, RoutedEventArgs e)
        {
            btnOkEula.IsEnabled = false;
        }

        private void chkAgree_Checked(object sender, RoutedEventArgs e)
        {
            btnOkEula.IsEnabled = true;
        }

        private void lblBurner_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Keeps each value-label border the same height as its matching label border whenever
            // that label is resized.
            borLblSvBt.Height = this.borLblBurner.ActualHeight;
        }

        private void lblDamper_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            borLblSvEt.Height = this.borLblDamper.ActualHeight;
        }


        /// <summary>
        /// Looks for sprofile + ".txt" in the data Profiles folder first, then in the Profiles
        /// folder under the application directory; if neither exists, setAll is left unchanged.
        /// </summary>
        public void LoadProfile(string sprofile, clsSetAll setAll)
        {
            string sfile = @"C:\Dorvolor\Profiles\" + sprofile + ".txt";
            if (File.Exists(sfile))
                LoadProfileFile(sfile, setAll);
            else
            {
                // Replacing the data-folder prefix with BaseDirectory points at the same bundled
                // folder that ListFileProfiles copies from.
                string sfileTmp = sfile.Replace(@"C:\Dorvolor\", AppDomain.CurrentDomain.BaseDirectory);
                if (File.Exists(sfileTmp))
                    LoadProfileFile(sfileTmp, setAll);
            }
        }

        /// <summary>
        /// Resets the main parts of setAll and then fills them from key=value lines. SetMachine,
        /// Set_Buzzer, Set_Warning, Set_Buzz_Status and Set_Warn_Status are not reset, so they keep
        /// earlier values when the file lacks those keys.
        /// </summary>
        public void LoadProfileFile(string sfile, clsSetAll setAll)
        {
            try
            {
                setAll.SetModbus = new clsSetModbus();
                setAll.SetHttp = new clsSetHttp();
                setAll.SetInputs = new List<clsSetInput>();
                setAll.SetExtraInputs = new List<clsSetExtraInput>();
                setAll.SetAnaWrites = new List<clsSetAnaWrite>();
                setAll.SetDigWrites = new List<clsSetDigWrite>();
                setAll.SetButtons = new List<clsSetButton>();
                setAll.SetRoastPref = new clsSetRoastPref();
                setAll.Set_AiPredict = false;
                setAll.Set_BlinkBtn = false;
                setAll.Set_PredCursor = false;

                // The reader is closed by using, even when a parse error jumps to the catch below.
                using (StreamReader sr = File.OpenText(sfile))
                {
                    string s = String.Empty;
                    while ((s = sr.ReadLine()) != null)
                    {
                        string[] arr = s.Split('=');
                        // A line needs at least one '='; lines without one are skipped.
                        if (arr.Length > 1)
                        {
                            string l = arr[0];
                            // Replace removes every occurrence of "key=", so "HttpPass=ab=c"
                            // yields "ab=c", with later '=' signs kept.
                            string scontent = s.Replace(l + "=", "");
                            // Keys match exactly and are case-sensitive; unknown keys are ignored.
                            switch (l)
                            {
                                case "Machine":
                                    setAll.SetMachine = scontent;
                                    break;
                                case "ModType":
                                    setAll.SetModbus.ModType = scontent;
                                    break;
                                case "ComPort":
                                    setAll.SetModbus.ComPort = scontent;
                                    break;
                                case "Baudrate":
                                    setAll.SetModbus.Baudrate = scontent;
                                    break;
                                case "Parity":
                                    setAll.SetModbus.Parity = scontent;
                                    break;
                                case "Databits":
                                    setAll.SetModbus.Databits = scontent;
                                    break;
                                case "Stopbits":
                                    setAll.SetModbus.Stopbits = scontent;
                                    break;
                                case "ModTcpIp":
                                    setAll.SetModbus.TcpIP = scontent;
                                    break;
                                case "ModTcpPort":
                                    setAll.SetModbus.TcpPort = scontent;
                                    break;
                                case "Timeout":
                                    setAll.SetModbus.Timeout = scontent;
                                    break;

                                case "HttpIp":
                                    setAll.SetHttp.IP = scontent;
                                    break;
                                case "HttpUser":
                                    setAll.SetHttp.User = scontent;
                                    break;
                                case "HttpPass":
                                    setAll.SetHttp.Pass = scontent;
                                    break;

                                // Input values are '#'-separated with at least six fields (slave,
                                // register, function, divider, mode, decode) plus an optional
                                // seventh command; shorter values are skipped.
                                case "Input":
                                    string[] arrIn = scontent.Split('#');
                                    if (arrIn.Length > 5)
                                    {
                                        clsSetInput item = new clsSetInput();
                                        item.Slave = arrIn[0];
                                        item.Register = arrIn[1];
                                        item.Function = arrIn[2];
                                        item.Divider = arrIn[3];
                                        item.Mode = arrIn[4];
                                        item.Decode = arrIn[5];
                                        if (arrIn.Length > 6)
                                            item.Command = arrIn[6];
                                        setAll.SetInputs.Add(item);
                                    }
                                    break;
                                case "ExtraInput":
                                    string[] arrExtraIn = scontent.Split('#');
                                    if (arrExtraIn.Length > 4)
                                    {
                                        clsSetExtraInput item = new clsSetExtraInput();
                                        // bool.Parse accepts only true or false, ignoring case;
                                        // anything else throws, which ends parsing of the rest of
                                        // the file through the outer catch.
                                        item.Enable = bool.Parse(arrExtraIn[0]);
                                        item.Label = arrExtraIn[1];
                                        item.Slave = arrExtraIn[2];
                                        item.Register = arrExtraIn[3];
                                        item.Divider = arrExtraIn[4];
                                        if (arrExtraIn.Length > 5)
                                            item.Command = arrExtraIn[5];
                                        setAll.SetExtraInputs.Add(item);
                                    }
                                    break;
                                case "Analog":
                                    string[] arrAna = scontent.Split('#');
                                    if (arrAna.Length > 9)
                                    {
                                        clsSetAnaWrite item = new clsSetAnaWrite();
                                        item.Enable = bool.Parse(arrAna[0]);
                                        item.Label = arrAna[1];
                                        item.Action = arrAna[2];
                                        item.Scala = arrAna[3];
                                        item.Command = arrAna[4];
                                        item.Status = arrAna[5];
                                        item.Offset = arrAna[6];
                                        item.Factor = arrAna[7];
                                        item.Min = arrAna[8];
                                        item.Max = arrAna[9];
                                        // Each analog item needs at least ten fields and is passed
                                        // to AppWindow.getCmdListAna before it is added.
                                        AppWindow.getCmdListAna(item);
                                        setAll.SetAnaWrites.Add(item);
                                    }
                                    break;
                                case "Digital":
                                    string[] arrDig = scontent.Split('#');
                                    if (arrDig.Length > 6)
                                    {
                                        clsSetDigWrite item = new clsSetDigWrite();
                                        item.Enable = bool.Parse(arrDig[0]);
                                        item.Label = arrDig[1];
                                        item.CommandOn = arrDig[2];
                                        item.CommandOff = arrDig[3];
                                        item.Status = arrDig[4];
                                        item.ValOn = arrDig[5];
                                        item.ValOff = arrDig[6];
                                        // Digital items need at least seven fields and go through
                                        // AppWindow.getCmdListDig before they are added.
                                        AppWindow.getCmdListDig(item);
                                        setAll.SetDigWrites.Add(item);
                                    }
                                    break;
                                case "Button":
                                    string[] arrButton = scontent.Split('#');
                                    if (arrButton.Length > 2)
                                    {
                                        clsSetButton item = new clsSetButton();
                                        item.Enable = bool.Parse(arrButton[0]);
                                        item.Label = arrButton[1];
                                        item.Command = arrButton[2];
                                        // Button items need three fields and go through
                                        // AppWindow.getCmdListBtn before they are added.
                                        AppWindow.getCmdListBtn(item);
                                        setAll.SetButtons.Add(item);
                                    }
                                    break;

                                case "PrefDryend":
                                    // Each preference value has its own try, so a bad number
                                    // leaves that field unchanged and parsing carries on with the
                                    // next line.
                                    try { setAll.SetRoastPref.PrefDryend = int.Parse(scontent); } catch { }
                                    break;
                                case "PrefCrack1":
                                    try { setAll.SetRoastPref.PrefCrack1 = int.Parse(scontent); } catch { }
                                    break;
                                case "PrefCrack2":
                                    try { setAll.SetRoastPref.PrefCrack2 = int.Parse(scontent); } catch { }
                                    break;
                                case "PrefInitCoolend":
                                    try { setAll.SetRoastPref.PrefInitCoolend = int.Parse(scontent); } catch { }
                                    break;
                                case "PrefCoolend":
                                    try { setAll.SetRoastPref.PrefCoolend = int.Parse(scontent); } catch { }
                                    break;

                                case "PrefDecCharge":
                                    try { setAll.SetRoastPref.PrefDecCharge = String2Float(scontent); } catch { }
                                    break;
                                case "PrefDecChargeTime":
                                    try { setAll.SetRoastPref.PrefDecChargeTime = int.Parse(scontent); } catch { }
                                    break;
                                case "PrefDecDrop":
                                    try { setAll.SetRoastPref.PrefDecDrop = String2Float(scontent); } catch { }
                                    break;
                                case "PrefDecDropTime":
                                    try { setAll.SetRoastPref.PrefDecDropTime = int.Parse(scontent); } catch { }
                                    break;



                                // Unlike the preference values above, these flags and the ROR
                                // values have no local try, so one bad value stops the whole load.
                                case "MarkCharge":
                                    setAll.SetRoastPref.MarkCharge = bool.Parse(scontent);
                                    break;
                                case "MarkDryend":
                                    setAll.SetRoastPref.MarkDryend = bool.Parse(scontent);
                                    break;
                                case "MarkCrack1":
                                    setAll.SetRoastPref.MarkCrack1 = bool.Parse(scontent);
                                    break;
                                case "MarkCrack2":
                                    setAll.SetRoastPref.MarkCrack2 = bool.Parse(scontent);
                                    break;
                                case "MarkDrop":
                                    setAll.SetRoastPref.MarkDrop = bool.Parse(scontent);
                                    break;
                                case "MarkCoolend":
                                    setAll.SetRoastPref.MarkCoolend = bool.Parse(scontent);
                                    break;

                                case "RORDelta":
                                    // RORDelta uses double.Parse with the current culture, while
                                    // the other ROR values go through String2Double.
                                    setAll.SetRoastPref.ROR_Delta = double.Parse(scontent);
                                    break;

                                case "RORTime":
                                    setAll.SetRoastPref.ROR_Time = int.Parse(scontent);
                                    break;

                                case "RORSmoothSec":
                                    setAll.SetRoastPref.ROR_SmoothSec = String2Double(scontent);
                                    break;

                                case "RORSlewPerSec":
                                    setAll.SetRoastPref.ROR_SlewPerSec = String2Double(scontent);
                                    break;

                                case "RORDeltaSpanSec":
                                    setAll.SetRoastPref.ROR_DeltaSpanSec = String2Double(scontent);
                                    break;

                                case "BlinkBtn":
                                    setAll.Set_BlinkBtn = bool.Parse(scontent);
                                    break;

                                case "AiPredict":
                                    setAll.Set_AiPredict = bool.Parse(scontent);
                                    break;

                                case "PredCursor":
                                    setAll.Set_PredCursor = bool.Parse(scontent);
                                    break;
                                case "Buzzer":
                                    setAll.Set_Buzzer = bool.Parse(scontent);
                                    break;
                                case "Warning":
                                    setAll.Set_Warning = bool.Parse(scontent);
                                    break;
                                case "BuzzerStatus":
                                    setAll.Set_Buzz_Status = scontent;
                                    break;
                                case "WarningStatus":
                                    setAll.Set_Warn_Status = scontent;
                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Shows the exception message; whatever was parsed before the failure stays in
                // setAll.
                MessageBox.Show("Error Load file! " + ex.Message);
            }
        }
    }
}
