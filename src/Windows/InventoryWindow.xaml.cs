/*
 * Lists roast-log CSV files recorded in a recents file as rows in a searchable grid. For each file
 * it reads key=value pairs from the first line for date, batch, beans, weight and color/profile,
 * and takes the first column of the last data line as the duration. The row collection is rebuilt
 * from the recents file when the window loads and each time it is shown again after being hidden.
 * A default collection view filters the rows by the search box. Adding files writes to both the
 * rows and the recents file, deleting removes from both, and clearing empties both. Clicking a row
 * stores it and shows an action overlay whose buttons hand its path to other windows, while a
 * slide-in drawer and header buttons switch to other windows.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Collections.ObjectModel;
using MessageBox = System.Windows.MessageBox;

namespace DORVOLOR
{
    public partial class InventoryWindow : Window
    {
        /// <summary>
        /// Read by the loader, appended to by AppendToRecentsFile and rewritten by
        /// RemoveFromRecentsFile. Lines written here have the form "name#path", and reading splits
        /// them with MainWindow.SplitRecentLine, taking part 0 as the name and part 1 as the path.
        /// Its directory is created on the first append if missing.
        /// </summary>
        private const string RecentsFilePath = @"C:\Dorvolor\Recents.txt";

        // ========================
        // INVENTORY MODEL
        // ========================
        private sealed class InventoryRow
        {
            /// <summary>
            /// Every displayed field is a string, and "-" marks a value that could not be read.
            /// Beans falls back to the display name rather than "-".
            /// </summary>
            public string Date { get; set; }
            public string Batch { get; set; }
            public string Beans { get; set; }
            public string Duration { get; set; }
            public string ColorProfile { get; set; }
            public string Kg { get; set; }

            /// <summary>
            /// The path is what identifies a row. Adding skips paths already present, compared
            /// case-insensitively, and deleting removes every recents line whose path part matches
            /// it.
            /// </summary>
            public string FilePath { get; set; }
            public string DisplayName { get; set; }
            /// <summary>
            /// False when the file was missing at load time or reading it threw. True for a file
            /// that exists, including an empty one.
            /// </summary>
            public bool Exists { get; set; }

            /// <summary>
            /// Returns the file name part of the path when there is one, otherwise the display
            /// name, otherwise an empty string. It is never null.
            /// </summary>
            public string FileName
            {
                get
                {
                    if (!string.IsNullOrWhiteSpace(FilePath))
                        return Path.GetFileName(FilePath);
                    return DisplayName ?? "";
                }
            }
        }

        /// <summary>
        /// Backs the grid through _view. LoadFromRecentsFile clears and refills it, so a row only
        /// survives a reload if its line is in the recents file.
        /// </summary>
        private readonly ObservableCollection<InventoryRow> _rows =
            new ObservableCollection<InventoryRow>();

        /// <summary>
        /// Null until the first load completes. Handlers use ?. so a refresh before then does
        /// nothing.
        /// </summary>
        private ICollectionView _view;
        /// <summary>
        /// Set when a grid row is clicked and read by each action button. Only a successful delete
        /// sets it back to null.
        /// </summary>
        private InventoryRow _selectedRow;

        public InventoryWindow()
        {
            // The IsLoaded check in the visibility handler leaves the first load to the Loaded
            // handler. Later shows, after Hide, re-read the recents file so changes made elsewhere
            // appear.
            InitializeComponent();
            Loaded += InventoryWindow_Loaded;
            // Inventory yang disembunyikan (Hide) lalu ditampilkan lagi: baca ulang Recents.txt
            IsVisibleChanged += (s, e) => { if (IsLoaded && IsVisible) LoadFromRecentsFile(); };
        }

        private void InventoryWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Rows are loaded before the drawer is built. Each call replaces the grid contents.
            LoadFromRecentsFile();
            BuildDrawerMenu();
        }

        // ========================
        // DRAWER MENU
        // ========================
        private sealed class DrawerItem
        {
            public string Icon { get; set; }
            public string Title { get; set; }
        }

        private void BuildDrawerMenu()
        {
            // Order matters: lsvMenu_SelectionChanged dispatches on positions 0 to 6. Inserting or
            // reordering items changes which action each title triggers.
            var items = new[]
            {
                new DrawerItem { Title = "ROST LOG" },
                new DrawerItem { Title = "CUPPING NOTE" },
                new DrawerItem { Title = "COFFEE FLAVOR WHEEL" },
                new DrawerItem { Title = "PRIVACY POLICY" },
                new DrawerItem { Title = "HELP" },
                new DrawerItem { Title = "CHECK UPDATE" },
                new DrawerItem { Title = "PRICELIST" },
            };

            if (lsvMenu != null)
                lsvMenu.ItemsSource = items;
        }

        /// <summary>
        /// UseShellExecute lets the shell open a link in its default handler instead of treating it
        /// as a program to run. Any exception from the launch is discarded, so a failure shows
        /// nothing.
        /// </summary>
        private static void TryOpenExternal(string url)
        {
            try
            {
                Process.Start(new ProcessStartInfo
                {
                    FileName = url,
                    UseShellExecute = true
                });
            }
            catch { }
        }

        // ========================
        // LOAD INVENTORY (Recents.txt)
        // ========================
        private void LoadFromRecentsFile()
        {
            // Clearing first makes a reload replace rows rather than duplicate them. If the
            // recents file does not exist, the grid ends up empty.
            _rows.Clear();

            try
            {
                if (File.Exists(RecentsFilePath))
                {
                    var lines = File.ReadAllLines(RecentsFilePath);

                    foreach (var raw in lines)
                    {
                        // Blank lines in the recents file are skipped.
                        if (string.IsNullOrWhiteSpace(raw))
                            continue;

                        // Lines that split into fewer than two parts carry no path and are
                        // dropped.
                        var parts = MainWindow.SplitRecentLine(raw);
                        if (parts.Length < 2)
                            continue;

                        var displayName = (parts[0] ?? "").Trim();
                        var path = (parts[1] ?? "").Trim();
                        // An entry with an empty path is dropped even if it has a name.
                        if (string.IsNullOrWhiteSpace(path))
                            continue;

                        // The name falls back to the file name without extension, for example
                        // "C:\Logs\Batch7.csv" gives "Batch7".
                        if (string.IsNullOrWhiteSpace(displayName))
                            displayName = Path.GetFileNameWithoutExtension(path) ?? path;

                        // Every path shown in BuildRowFromCsv returns a row, so each valid recents
                        // entry appears. Missing or unreadable files appear as "-" placeholder
                        // rows.
                        var row = BuildRowFromCsv(path, displayName);
                        if (row != null)
                            _rows.Add(row);
                    }
                }

                // GetDefaultView returns the same view for the same collection, so reassigning the
                // filter and ItemsSource on each load keeps a single filtered view.
                _view = CollectionViewSource.GetDefaultView(_rows);
                if (_view != null)
                {
                    _view.Filter = FilterRow;
                    dgInventory.ItemsSource = _view;
                }
            }
            catch (Exception ex)
            {
                // An exception stops the loop, so rows added before it remain and later lines are
                // not read.
                MessageBox.Show(
                    "Gagal memuat Inventory dari Recent:\n" + ex.Message,
                    "Inventory",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }

        // ========================
        // HEADER PARSING
        // ========================
        private static InventoryRow BuildRowFromCsv(string path, string displayName)
        {
            // Returns one of three shapes: a placeholder with Exists false for a missing file or
            // any exception, a placeholder with Exists true for an empty file, or a row parsed
            // from the header and last data line.
            try
            {
                // The file is not opened in this case. Only the stored path and display name are
                // kept.
                if (!File.Exists(path))
                {
                    return new InventoryRow
                    {
                        Date = "-",
                        Batch = "-",
                        Beans = displayName,
                        Duration = "-",
                        ColorProfile = "-",  // C Prof.
                        Kg = "-",
                        FilePath = path,
                        DisplayName = displayName,
                        Exists = false
                    };
                }

                // The whole file is read into memory because the duration comes from the last
                // lines.
                var lines = File.ReadAllLines(path);
                if (lines.Length == 0)
                {
                    return new InventoryRow
                    {
                        Date = "-",
                        Batch = "-",
                        Beans = displayName,
                        Duration = "-",
                        ColorProfile = "-",
                        Kg = "-",
                        FilePath = path,
                        DisplayName = displayName,
                        Exists = true
                    };
                }

                // ---------------- HEADER ----------------
                string header = lines[0] ?? "";
                // Defaults are kept for any key that is absent or blank in the header.
                string date = "-";
                string batch = "-";
                string beans = displayName;

                // Duration
                string dur = "-";

                // Color/Profile -> to fill C Prof.
                string colorProfile = "-";

                // Weight -> Kg
                string weight = "-";

                // A blank first line leaves all header-derived fields at their defaults, but the
                // duration is still searched for.
                if (!string.IsNullOrWhiteSpace(header))
                {
                    // Segments are separated by '$'. For example, "Batch=7$Beans=Gayo$Weight=1.2"
                    // gives three key=value segments.
                    var metaParts = header.Split('$');

                    // Returns the trimmed value of the first segment that starts with key followed
                    // by "=", ignoring case, or "" if none does. For example, " Beans= Gayo "
                    // gives "Gayo". The key must be immediately followed by "=", so "Beans =x"
                    // does not match.
                    string Get(string key)
                    {
                        foreach (var p in metaParts)
                        {
                            var kv = (p ?? "").Trim();
                            // Because "=" must follow the key directly, "Color" does not match a
                            // "Color/Profile=" segment, so the legacy and combined keys cannot be
                            // confused.
                            if (kv.StartsWith(key + "=", StringComparison.OrdinalIgnoreCase))
                            {
                                // A segment that is exactly "Key=" yields an empty value, which
                                // the callers treat as absent.
                                int prefixLen = key.Length + 1;
                                string rest = kv.Length > prefixLen
                                    ? kv.Substring(prefixLen)
                                    : string.Empty;
                                return rest.Trim();
                            }
                        }
                        return "";
                    }

                    // Each field is replaced only by a non-blank header value.
                    var d = Get("Date");
                    if (!string.IsNullOrWhiteSpace(d)) date = d;

                    var b = Get("Batch");
                    if (!string.IsNullOrWhiteSpace(b)) batch = b;

                    var be = Get("Beans");
                    if (!string.IsNullOrWhiteSpace(be)) beans = be;

                    // The weight text is copied to Kg as is, with no unit conversion or number
                    // parsing.
                    var w = Get("Weight");
                    if (!string.IsNullOrWhiteSpace(w)) weight = w;

                    // C Prof. (Color/Profile):
                    // - Support new style: "Color/Profile=..."
                    // - Support old style: "Color=...; Profile=..."
                    var cp = Get("Color/Profile");
                    // The legacy keys are read in every case but only used when the combined key
                    // is blank.
                    var cLegacy = Get("Color");
                    var pLegacy = Get("Profile");

                    // The combined key wins. Otherwise the legacy parts are joined: Color=Medium
                    // with Profile=Fruity gives "Medium / Fruity", and a single legacy part is
                    // used alone.
                    if (!string.IsNullOrWhiteSpace(cp))
                    {
                        colorProfile = cp;
                    }
                    else if (!string.IsNullOrWhiteSpace(cLegacy) ||
                             !string.IsNullOrWhiteSpace(pLegacy))
                    {
                        if (!string.IsNullOrWhiteSpace(cLegacy) && !string.IsNullOrWhiteSpace(pLegacy))
                            colorProfile = cLegacy + " / " + pLegacy;
                        else if (!string.IsNullOrWhiteSpace(cLegacy))
                            colorProfile = cLegacy;
                        else
                            colorProfile = pLegacy;
                    }
                }

                // ---------------- DUR ----------------
                // Logic:
                // - Ambil hanya kolom pertama (Time) sebagai "Dur.".
                if (lines.Length > 1)
                {
                    for (int i = lines.Length - 1; i >= 1; i--)
                    {
                        var rawLine = lines[i];
                        if (string.IsNullOrWhiteSpace(rawLine))
                            continue;

                        // A line containing both "Date=" and "Batch=" is treated as a repeated
                        // header and skipped.
                        var line = rawLine.Trim();

                        // Skip header tambahan atau baris yang bukan data
                        if (line.Contains("Date=") && line.Contains("Batch="))
                            continue;

                        // The column-title line, starting with "Time" followed by either
                        // delimiter, is not a data line.
                        if (line.StartsWith("Time;", StringComparison.OrdinalIgnoreCase) ||
                            line.StartsWith("Time,", StringComparison.OrdinalIgnoreCase))
                            continue;

                        // Splitting on both ';' and ',' accepts either delimiter. Only column 0 is
                        // used, so a decimal comma in later columns does not affect the result.
                        var cols = line.Split(new[] { ';', ',' });
                        if (cols.Length == 0)
                            continue;

                        // For example, the last data line "12:34;205.1;180.0" gives a duration of
                        // "12:34". Text is copied without parsing.
                        var t0 = cols[0].Trim();
                        if (string.IsNullOrEmpty(t0))
                            continue;

                        // Durasi terakhir ("Time" di akhir ronde)
                        dur = t0;
                        // Stops at the first qualifying line from the end, so earlier time values
                        // are ignored.
                        break;
                    }
                }

                return new InventoryRow
                {
                    Date = date,
                    Batch = batch,
                    Beans = beans,
                    Duration = dur,
                    ColorProfile = colorProfile,
                    Kg = weight,          // Kg
                    FilePath = path,
                    DisplayName = displayName,
                    Exists = true
                };
            }
            catch
            {
                // Any exception, such as a locked or unreadable file, produces a placeholder row
                // marked as not existing instead of propagating.
                return new InventoryRow
                {
                    Date = "-",
                    Batch = "-",
                    Beans = displayName,
                    Duration = "-",
                    ColorProfile = "-",
                    Kg = "-",
                    FilePath = path,
                    DisplayName = displayName,
                    Exists = false
                };
            }
        }

        // ========================
        // SEARCH FILTER
        // ========================
        private bool FilterRow(object obj)
        {
            // The view calls this for each item on every Refresh. Returning true keeps the row
            // visible.
            var row = obj as InventoryRow;
            if (row == null) return false;

            // Read live on every call. Null if the text box is not available, which shows all
            // rows.
            var keyword = txtSearch?.Text;

            // Helper kecil
            bool Contains(string value)
            {
                // Blank fields never match. The captured keyword has already been trimmed by the
                // time this runs.
                if (string.IsNullOrWhiteSpace(value))
                    return false;

                return value.IndexOf(keyword, StringComparison.OrdinalIgnoreCase) >= 0;
            }

            // An empty or whitespace search shows every row.
            if (string.IsNullOrWhiteSpace(keyword))
                return true;

            // Duration and ColorProfile are not searched. Matching is case-insensitive substring
            // search over the remaining fields.
            keyword = keyword.Trim();

            // Cari di Date, Batch, Beans, Kg, DisplayName, FileName, FilePath
            return Contains(row.Date) ||
                   Contains(row.Batch) ||
                   Contains(row.Beans) ||
                   Contains(row.Kg) ||
                   Contains(row.DisplayName) ||
                   Contains(row.FileName) ||
                   Contains(row.FilePath);
        }


        /// <summary>
        /// Each keystroke re-runs FilterRow over all rows.
        /// </summary>
        private void TxtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            _view?.Refresh();
        }

        // ========================
        // ADD CSV TO INVENTORY + Recents.txt
        // ========================
        private void BtnAddCsv_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Several files can be picked at once, and each is handled separately below.
                var dlg = new OpenFileDialog
                {
                    Title = "Add CSV to Inventory",
                    Filter = "Roast Log CSV (*.csv)|*.csv|All files (*.*)|*.*",
                    Multiselect = true
                };

                // ShowDialog returns a nullable bool, so cancel and close both count as not true.
                if (dlg.ShowDialog(this) != true)
                    return;

                // Paths are compared ignoring case, so "C:\a.csv" and "c:\A.CSV" count as the
                // same. Other spellings of the same file are treated as different paths.
                var existingPaths = new HashSet<string>(
                    _rows.Select(r => r.FilePath ?? string.Empty),
                    StringComparer.OrdinalIgnoreCase);

                foreach (var path in dlg.FileNames)
                {
                    if (string.IsNullOrWhiteSpace(path))
                        continue;

                    // A file already listed is not added again to the grid or the recents file.
                    if (existingPaths.Contains(path))
                        continue;

                    // New entries are always named by file name without extension.
                    var displayName = Path.GetFileNameWithoutExtension(path);
                    var row = BuildRowFromCsv(path, displayName);
                    if (row != null)
                    {
                        _rows.Add(row);
                        // Recording the path here also skips duplicates within the same selection.
                        existingPaths.Add(path);
                        // Written to the recents file one file at a time. A write failure shows
                        // its own message and does not stop the remaining files.
                        AppendToRecentsFile(row.DisplayName, path);
                    }
                }

                // Re-applies the current search text to the updated rows.
                _view?.Refresh();
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "Gagal menambahkan CSV ke Inventory:\n" + ex.Message,
                    "Add CSV",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Errors are reported here and not rethrown, so callers continue after a failed write.
        /// </summary>
        private static void AppendToRecentsFile(string displayName, string path)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(path))
                    return;

                if (string.IsNullOrWhiteSpace(displayName))
                    displayName = Path.GetFileNameWithoutExtension(path) ?? path;

                // Creates the recents folder the first time anything is saved.
                var dir = Path.GetDirectoryName(RecentsFilePath);
                if (!string.IsNullOrWhiteSpace(dir) && !Directory.Exists(dir))
                    Directory.CreateDirectory(dir);

                // For example, "Batch7" with "C:\Logs\Batch7.csv" gives
                // "Batch7#C:\Logs\Batch7.csv".
                var line = displayName + "#" + path;

                if (File.Exists(RecentsFilePath))
                {
                    var existing = File.ReadAllLines(RecentsFilePath);
                    // Whole lines are compared ignoring case and surrounding spaces. The same path
                    // saved under a different name is appended as another line.
                    if (existing.Any(l => string.Equals(l.Trim(), line.Trim(), StringComparison.OrdinalIgnoreCase)))
                        return;
                }

                // Append mode creates the file if it does not exist.
                using (var sw = new StreamWriter(RecentsFilePath, append: true))
                    sw.WriteLine(line);
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "Gagal menyimpan ke Recent:\n" + ex.Message,
                    "Add CSV",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }

        private void BtnClearRecent_Click(object sender, RoutedEventArgs e)
        {
            // Nothing changes unless the user confirms.
            var result = MessageBox.Show(
                "Bersihkan semua daftar file di Inventory?",
                "Clear Recent File",
                MessageBoxButton.YesNo,
                MessageBoxImage.Question);

            if (result != MessageBoxResult.Yes)
                return;

            try
            {
                // Memory is cleared before the file is deleted. If the delete throws, the grid is
                // empty but the file remains and the next reload restores the rows.
                _rows.Clear();
                _view?.Refresh();

                if (File.Exists(RecentsFilePath))
                    File.Delete(RecentsFilePath);
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "Gagal membersihkan daftar Recent:\n" + ex.Message,
                    "Clear Recent File",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }

        // ========================
        // ROW ACTION POPUP (block clicks)
        // ========================
        private void DataGridRow_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Only a DataGridRow bound to an InventoryRow opens the overlay. Any other sender or
            // item is ignored.
            var row = sender as DataGridRow;
            if (row != null)
            {
                var data = row.Item as InventoryRow;
                if (data != null)
                {
                    // The clicked row stays the target of every action button until another row is
                    // clicked or it is deleted.
                    _selectedRow = data;
                    txtSelectedFileName.Text = _selectedRow.FileName ?? _selectedRow.DisplayName ?? "(unknown)";
                    // The overlay stays visible until an action succeeds, Cancel is pressed, or
                    // the selection is missing.
                    RowActionOverlay.Visibility = Visibility.Visible;
                }
            }
        }

        private void BtnActionCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes only the overlay. The selected row stays stored.
            HideRowActionPopup();
        }

        private void HideRowActionPopup()
        {
            RowActionOverlay.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Hands the path to MainWindow.AppWindow, or to a new MainWindow when none is recorded.
        /// When bringToFront is set, it then restores and raises this window.
        /// </summary>
        public void OpenRoastlogFromInventory(string path, bool bringToFront = true)
        {
            if (string.IsNullOrWhiteSpace(path))
                return;

            // A blank path returns before anything is shown or changed.
            try
            {
                (MainWindow.AppWindow ?? new MainWindow()).OpenRoastlogFromInventory(path, bringToFront);

                if (bringToFront)
                {
                    // Restoring first ensures Activate acts on a window that is on screen.
                    if (WindowState == WindowState.Minimized)
                        WindowState = WindowState.Normal;

                    Show();
                    Activate();
                    // Setting Topmost and then clearing it raises the window above others without
                    // leaving it pinned on top.
                    Topmost = true;
                    Topmost = false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "Gagal membuka file dari Inventory/Export:\n" + ex.Message,
                    "Open Roast Log",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }

        private void BtnActionOpen_Click(object sender, RoutedEventArgs e)
        {
            // With no stored row the overlay is simply closed.
            if (_selectedRow == null)
            {
                HideRowActionPopup();
                return;
            }

            try
            {
                // No existence check is made here, unlike Export and Compare. The path is passed
                // on as stored.
                string path = _selectedRow.FilePath;
                if (string.IsNullOrWhiteSpace(path))
                {
                    MessageBox.Show(
                        "Path file tidak valid.",
                        "Open",
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning);
                    return;
                }

                // Looks up the first MainWindow among the application's open windows, rather than
                // MainWindow.AppWindow.
                var mw = Application.Current.Windows
                                  .OfType<MainWindow>()
                                  .FirstOrDefault();

                // A missing or not-yet-loaded window is replaced by a new one, which also becomes
                // the application's main window before it is shown.
                if (mw == null || !mw.IsLoaded)
                {
                    mw = new MainWindow();
                    Application.Current.MainWindow = mw;
                    mw.Show();
                }
                else if (!mw.IsVisible)
                {
                    mw.Show();
                }

                // Called after Show so the target window is visible when the file is loaded.
                mw.OpenRoastlogFromInventory(path, bringToFront: true);

                HideRowActionPopup();
                // Hide keeps this instance alive. When it is shown again, the visibility handler
                // reloads the recents file.
                Hide();   // tutup Inventory biar gak numpuk
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "Gagal membuka file di Roast Log:\n" + ex.Message,
                    "Open",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }

        private void BtnActionExport_Click(object sender, RoutedEventArgs e)
        {
            if (_selectedRow == null)
            {
                HideRowActionPopup();
                return;
            }

            try
            {
                string path = _selectedRow.FilePath;
                if (string.IsNullOrWhiteSpace(path))
                {
                    MessageBox.Show(
                        "Path file tidak valid.",
                        "Export",
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning);
                    return;
                }

                // The file must exist on disk before an export window is involved.
                if (!File.Exists(path))
                {
                    MessageBox.Show(
                        "File tidak ditemukan di disk (mungkin sudah dipindah/hapus).",
                        "Export",
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning);
                    return;
                }

                // Pakai instance ExportWindow yg sama (biar satu popup aja)
                var exportWin = Application.Current.Windows
                                   .OfType<ExportWindow>()
                                   .FirstOrDefault();

                // The first open ExportWindow is reused so only one exists. A new one created here
                // has no owner.
                if (exportWin == null)
                    exportWin = new ExportWindow();

                // The file is loaded before the window is shown or activated.
                exportWin.LoadCsvFromInventory(path);

                exportWin.Show();
                exportWin.Activate();

                HideRowActionPopup();
                // This window is hidden rather than closed, so its state and handlers remain.
                Hide(); // tutup Inventory biar gak ketutup export 
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "Gagal menjalankan Export:\n" + ex.Message,
                    "Export",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }

        private void BtnActionCompare_Click(object sender, RoutedEventArgs e)
        {
            if (_selectedRow == null)
            {
                HideRowActionPopup();
                return;
            }

            try
            {
                string path = _selectedRow.FilePath;
                // A blank or missing path gives the same not-found warning.
                if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
                {
                    MessageBox.Show(
                        "File tidak ditemukan di disk (mungkin sudah dipindah/hapus).",
                        "Compare",
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning);
                    return;
                }

                // Pakai instance comparatorWindow yg sama, seperti Export
                var compareWin = Application.Current.Windows
                                    .OfType<comparatorWindow>()
                                    .FirstOrDefault();

                // Reuses the first open comparator window, in the same way as Export.
                if (compareWin == null)
                    compareWin = new comparatorWindow();

                // The path is loaded first, then the window is shown and brought forward.
                compareWin.LoadCsvFromInventory(path);

                compareWin.Show();
                compareWin.Activate();

                HideRowActionPopup();
                Hide(); // tutup Inventory biar gak ketutup comparator
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "Gagal menjalankan Compare:\n" + ex.Message,
                    "Compare",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }

        private void BtnActionOpenFolder_Click(object sender, RoutedEventArgs e)
        {
            if (_selectedRow == null)
            {
                HideRowActionPopup();
                return;
            }

            try
            {
                string path = _selectedRow.FilePath;
                if (string.IsNullOrWhiteSpace(path))
                {
                    MessageBox.Show(
                        "Path file tidak valid.",
                        "Open in Folder",
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning);
                    return;
                }

                if (!File.Exists(path))
                {
                    MessageBox.Show(
                        "File tidak ditemukan di disk (mungkin sudah dipindah/hapus).",
                        "Open in Folder",
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning);
                    return;
                }

                // For example, C:\Logs\a b.csv gives /select,"C:\Logs\a b.csv". The quotes keep
                // paths with spaces intact, and the switch makes Explorer open the folder with the
                // file selected.
                string args = "/select,\"" + path + "\"";
                Process.Start(new ProcessStartInfo
                {
                    FileName = "explorer.exe",
                    Arguments = args,
                    UseShellExecute = true
                });

                // Reached only on success. After the warnings above, the overlay stays open.
                HideRowActionPopup();
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "Gagal membuka folder:\n" + ex.Message,
                    "Open in Folder",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }

        private void BtnActionDelete_Click(object sender, RoutedEventArgs e)
        {
            if (_selectedRow == null)
            {
                HideRowActionPopup();
                return;
            }

            // FileName is never null, so the confirmation normally names the file.
            string name = _selectedRow.FileName ?? _selectedRow.DisplayName ?? "(unknown)";
            var result = MessageBox.Show(
                $"Hapus \"{name}\" dari daftar Recent?",
                "Delete from Recent",
                MessageBoxButton.YesNo,
                MessageBoxImage.Question);

            if (result != MessageBoxResult.Yes)
                return;

            try
            {
                // The recents file is rewritten before the row is removed. If that write throws,
                // the row stays in the grid and the selection is kept.
                RemoveFromRecentsFile(_selectedRow.FilePath);
                // Removing from the observable collection updates the grid without a refresh.
                _rows.Remove(_selectedRow);
                _selectedRow = null;
                HideRowActionPopup();
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "Gagal menghapus dari Recent:\n" + ex.Message,
                    "Delete from Recent",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Exceptions from reading or writing are not caught here. BtnActionDelete_Click catches
        /// and reports them.
        /// </summary>
        private static void RemoveFromRecentsFile(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
                return;

            if (!File.Exists(RecentsFilePath))
                return;

            // The whole recents file is loaded into a list so matching lines can be removed before
            // the file is written back.
            var all = File.ReadAllLines(RecentsFilePath).ToList();
            bool changed = false;

            // Iterating from the end lets RemoveAt run without shifting lines not yet checked.
            // Every matching line is removed, not just the first.
            for (int i = all.Count - 1; i >= 0; i--)
            {
                var raw = all[i];
                if (string.IsNullOrWhiteSpace(raw))
                    continue;

                var parts = MainWindow.SplitRecentLine(raw);
                if (parts.Length < 2)
                    continue;

                // Only the path part is compared, ignoring case, so entries with any display name
                // are removed.
                var p = (parts[1] ?? "").Trim();
                if (string.Equals(p, path, StringComparison.OrdinalIgnoreCase))
                {
                    all.RemoveAt(i);
                    changed = true;
                }
            }

            // The file is rewritten only when a line was actually removed.
            if (changed)
                File.WriteAllLines(RecentsFilePath, all);
        }

        // ===== HEADER BUTTONS =====
        private void BtnExportHeader_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Reuses the first open ExportWindow. Only a window created here gets this window
                // as its owner.
                var exportWin = Application.Current.Windows.OfType<ExportWindow>().FirstOrDefault();
                if (exportWin == null)
                {
                    exportWin = new ExportWindow { Owner = this };
                }
                exportWin.Show();
                exportWin.Activate();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Gagal membuka halaman Export:\n" + ex.Message,
                                "Export",
                                MessageBoxButton.OK,
                                MessageBoxImage.Error);
            }
        }

        private void BtnComparatorHeader_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Same reuse rule as Export: an existing comparator window keeps whatever owner it
                // already had.
                var compWin = Application.Current.Windows.OfType<comparatorWindow>().FirstOrDefault();
                if (compWin == null)
                {
                    compWin = new comparatorWindow { Owner = this };
                }
                compWin.Show();
                compWin.Activate();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Gagal membuka Comparator:\n" + ex.Message,
                                "Comparator",
                                MessageBoxButton.OK,
                                MessageBoxImage.Error);
            }
        }

        private void BtnHomeHeader_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Reuses an open Home window, or creates one.
                var home = Application.Current.Windows.OfType<Home>().FirstOrDefault();
                if (home == null)
                {
                    home = new Home();
                }
                home.Show();
                home.Activate();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Gagal membuka Home:\n" + ex.Message,
                                "Home",
                                MessageBoxButton.OK,
                                MessageBoxImage.Error);
            }

            // This window closes whether or not showing Home succeeded.
            this.Close();
        }

        private void BtnRoastLogHeader_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Selalu pakai instance tunggal MainWindow
                var win = MainWindow.AppWindow;
                // A recorded window that has not loaded is replaced. The new one is stored both as
                // MainWindow.AppWindow and as the application's main window.
                if (win == null || !win.IsLoaded)
                {
                    win = new MainWindow();
                    MainWindow.AppWindow = win;
                    Application.Current.MainWindow = win;
                }

                // Kalau belum kelihatan → tampilkan
                if (!win.IsVisible)
                    win.Show();

                // Kalau sedang di-minimize → kembalikan ke layar
                if (win.WindowState == WindowState.Minimized)
                    win.WindowState = WindowState.Normal;

                // Aktifkan ke depan
                win.Activate();
                // Toggling Topmost raises the window above others without keeping it pinned.
                win.Topmost = true;
                win.Topmost = false;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Gagal membuka Roast Log:\n" + ex.Message,
                                "Roast Log",
                                MessageBoxButton.OK,
                                MessageBoxImage.Error);
            }

            // Closing runs after the try block, so it happens even when the roast log window
            // failed to open.
            this.Close();
        }

        private void BtnBack_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Same steps as the Home header button: reuse or create Home, then close this
                // window.
                var home = Application.Current.Windows.OfType<Home>().FirstOrDefault();
                if (home == null)
                {
                    home = new Home();
                }
                home.Show();
                home.Activate();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Gagal membuka Home:\n" + ex.Message,
                                "Home",
                                MessageBoxButton.OK,
                                MessageBoxImage.Error);
            }

            this.Close();
        }

        // ====== DRAWER EVENT HANDLERS ======

        private void OpenDrawer_Click(object sender, RoutedEventArgs e)
        {
            // The drawer needs both the menu grid and the overlay. The panel offset is reset to
            // -340 before each opening.
            if (grdMenu == null || DrawerOverlay == null) return;

            // Posisi awal: panel di luar kiri
            if (DrawerPanelTransform != null)
                DrawerPanelTransform.X = -340;

            // The overlay becomes visible and clickable at opacity 0. Any change to its opacity or
            // the panel position is left to the storyboard looked up below.
            DrawerOverlay.Opacity = 0;
            DrawerOverlay.Visibility = Visibility.Visible;
            DrawerOverlay.IsHitTestVisible = true;

            grdMenu.Visibility = Visibility.Visible;

            // TryFindResource returns null when the resource is missing. In that case the drawer
            // is shown without starting an animation.
            var sb = TryFindResource("DrawerOpenStoryboard") as System.Windows.Media.Animation.Storyboard;
            sb?.Begin(this);
        }

        /// <summary>
        /// Marking the click handled keeps it from reaching the overlay's close handlers.
        /// </summary>
        private void Drawer_ConsumeMouse(object sender, MouseButtonEventArgs e)
        {
            // Supaya klik di panel tidak bocor ke overlay / window di belakang
            e.Handled = true;
        }

        /// <summary>
        /// Also called by the overlay and background clicks and after every menu choice.
        /// </summary>
        private void BtnMenuHide_Click(object sender, RoutedEventArgs e)
        {
            if (grdMenu == null || DrawerOverlay == null)
                return;

            // Hit-testing is turned off at once so clicks during the closing animation do not
            // trigger another close.
            DrawerOverlay.IsHitTestVisible = false;

            var sb = TryFindResource("DrawerCloseStoryboard") as System.Windows.Media.Animation.Storyboard;
            if (sb != null)
            {
                // Kalau sebelumnya sudah terlanjur subscribe, lepas dulu
                sb.Completed -= DrawerCloseStoryboard_Completed;
                // Removing the handler before adding it keeps exactly one subscription, however
                // many times the drawer is closed.
                sb.Completed += DrawerCloseStoryboard_Completed;
                sb.Begin(this);
            }
            else
            {
                // Without the storyboard, the drawer is collapsed immediately.
                grdMenu.Visibility = Visibility.Collapsed;
                DrawerOverlay.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Runs when the close storyboard finishes, and only then are the drawer and overlay
        /// collapsed.
        /// </summary>
        private void DrawerCloseStoryboard_Completed(object sender, EventArgs e)
        {
            if (grdMenu != null)
                grdMenu.Visibility = Visibility.Collapsed;

            if (DrawerOverlay != null)
            {
                DrawerOverlay.Visibility = Visibility.Collapsed;
                DrawerOverlay.IsHitTestVisible = false;
            }
        }

        private void DrawerOverlay_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Klik area gelap -> tutup menu
            BtnMenuHide_Click(sender, e);
        }

        private void DrawerBackground_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Klik area di sebelah kanan panel -> tutup menu
            BtnMenuHide_Click(sender, e);
        }

        private void lsvMenu_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (lsvMenu == null) return;

            // Setting SelectedIndex to -1 in the finally block raises this event again. The
            // negative check below makes that second call do nothing.
            int idx = lsvMenu.SelectedIndex;
            if (idx < 0) return; // cegah loop / nyasar

            // Whatever the item does, including throwing, the finally block closes the drawer and
            // clears the selection.
            try
            {
                switch (idx)
                {
                    case 0: // ROST LOG
                        // This item calls the roast log header handler, which closes this window.
                        BtnRoastLogHeader_Click(this, new RoutedEventArgs());
                        break;

                    case 1: // CUPPING NOTE
                        try
                        {
                            // This window hides while Cupping is open. The Closed handler shows
                            // and activates it again when Cupping closes.
                            var win = new Cupping { Owner = this };
                            this.Hide();
                            win.Closed += (_, __) =>
                            {
                                this.Show();
                                this.Activate();
                            };
                            win.Show();
                        }
                        catch (Exception exCup)
                        {
                            MessageBox.Show("Gagal membuka Cupping Note:\n" + exCup.Message,
                                            "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                        break;

                    case 2: // COFFEE FLAVOR WHEEL
                        try
                        {
                            // Same hide-and-restore pattern as Cupping, for the flavor wheel
                            // window.
                            var win = new CoffeeFlavorWheel { Owner = this };
                            this.Hide();
                            win.Closed += (_, __) =>
                            {
                                this.Show();
                                this.Activate();
                            };
                            win.Show();
                        }
                        catch (Exception exWheel)
                        {
                            MessageBox.Show("Gagal membuka Coffee Flavor Wheel:\n" + exWheel.Message,
                                            "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                        break;

                    case 3: // PRIVACY POLICY
                        // Items 3 to 5 open external links through the shell. Failures are
                        // discarded by TryOpenExternal.
                        TryOpenExternal("https://vendor.example/kebijakan-privasi/");
                        break;

                    case 4: // HELP
                        TryOpenExternal("https://api.whatsapp.com/send?phone=620000000000&text=Halo%20Vendor");
                        break;

                    case 5: // CHECK UPDATE
                        TryOpenExternal("https://vendor.example/tutorial/");
                        break;

                    case 6: // PRICELIST
                        try
                        {
                            // If creating or showing the price list window throws, an external
                            // link is opened instead.
                            var pl = new Pricelist { Owner = this };
                            pl.Show();
                        }
                        catch
                        {
                            TryOpenExternal("https://vendor.example/");
                        }
                        break;
                }
            }
            catch (Exception exMenu)
            {
                MessageBox.Show("Menu error:\n" + exMenu.Message,
                                "Menu", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // Tutup drawer pakai storyboard DrawerClose biar halus
                BtnMenuHide_Click(this, new RoutedEventArgs());

                // Reset selection agar klik item sama lagi tetap event-nya kepanggil
                lsvMenu.SelectedIndex = -1;
            }
        }

        private void BtnCupping_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A new Cupping window is created on each click, owned by this window, and this
                // window stays visible.
                var win = new Cupping
                {
                    Owner = this
                };

                win.Show();
                win.Activate();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Gagal membuka Cupping:\n" + ex.Message,
                                "Cupping",
                                MessageBoxButton.OK,
                                MessageBoxImage.Error);
            }
        }

        private void BtnCoffeeFlavorWheel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A new flavor wheel window is created on each click, and this window stays
                // visible.
                var win = new CoffeeFlavorWheel
                {
                    Owner = this
                };

                win.Show();
                win.Activate();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Gagal membuka Coffee Flavor Wheel:\n" + ex.Message,
                                "Coffee Flavor Wheel",
                                MessageBoxButton.OK,
                                MessageBoxImage.Error);
            }
        }

        private void BtnConvertHeader_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Reuses the first open ConvertWindow. Only a new one gets this window as its
                // owner.
                var convertWin = Application.Current.Windows
                                     .OfType<ConvertWindow>()
                                     .FirstOrDefault();

                if (convertWin == null)
                {
                    convertWin = new ConvertWindow
                    {
                        Owner = this
                    };
                }

                convertWin.Show();
                convertWin.Activate();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Gagal membuka halaman Convert:\n" + ex.Message,
                                "Convert",
                                MessageBoxButton.OK,
                                MessageBoxImage.Error);
            }
        }

        private void btnPricelist_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A new price list window is created on each click. Any failure opens an external
                // link instead of showing an error.
                var pricelistWin = new Pricelist { Owner = this };
                pricelistWin.Show();
                pricelistWin.Activate();
            }
            catch (Exception)
            {
                TryOpenExternal("https://vendor.example/");
            }
        }
    }
}
