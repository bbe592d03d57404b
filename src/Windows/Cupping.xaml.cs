/*
 * A cupping form built in code: each SCA attribute in the table gets a row with a label, a
 * snapping slider and a value in grdScores. Any slider move recomputes the final score as the sum
 * of all attributes minus Defects. Saving writes one CSV per session into the Cupping folder under
 * the user's documents and reloads the history from every CSV there, newest name first. Picking a
 * history entry loads its values back into the form. currentPath links these steps, since it names
 * the session that Export opens.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace DORVOLOR
{
    // Cupping Note: satu sesi cupping (form SCA), disimpan sebagai CSV; riwayatnya dibaca kembali dari folder Cupping
    public partial class Cupping : Window
    {
        /// <summary>
        /// SpecialFolder.Personal is the user's Documents folder on Windows.
        /// </summary>
        private static readonly string CuppingFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.Personal), "DORVOLOR Ai+", "Cupping");

        // Atribut form cupping SCA: nama, min, max, langkah, nilai awal. Defects dikurangkan dari total.
        private static readonly (string Name, double Min, double Max, double Step, double Start)[] Attributes =
        {
            ("Fragrance/Aroma", 6, 10, 0.25, 7.5), ("Flavor", 6, 10, 0.25, 7.5), ("Aftertaste", 6, 10, 0.25, 7.5),
            ("Acidity", 6, 10, 0.25, 7.5), ("Body", 6, 10, 0.25, 7.5), ("Balance", 6, 10, 0.25, 7.5),
            ("Uniformity", 0, 10, 2, 10), ("Clean Cup", 0, 10, 2, 10), ("Sweetness", 0, 10, 2, 10),
            ("Overall", 6, 10, 0.25, 7.5), ("Defects", 0, 20, 2, 0)
        };
        /// <summary>
        /// Key shared by the table, the slider dictionary and FinalScore; it must match the Defects
        /// entry's name, or FinalScore throws KeyNotFoundException.
        /// </summary>
        private const string Defects = "Defects";

        private readonly Dictionary<string, Slider> sliders = new Dictionary<string, Slider>();
        /// <summary>
        /// Stays empty until a session is saved or picked from the history, and Export refuses to
        /// open before then.
        /// </summary>
        private string currentPath = "";

        public Cupping()
        {
            InitializeComponent();
            dpDate.SelectedDate = DateTime.Today;

            foreach (var a in Attributes)
            {
                // Each attribute appends a new row, so the grid follows the table's order.
                int row = grdScores.RowDefinitions.Count;
                grdScores.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                var value = new TextBlock { VerticalAlignment = VerticalAlignment.Center, TextAlignment = TextAlignment.Right };
                var slider = new Slider
                {
                    Minimum = a.Min, Maximum = a.Max, TickFrequency = a.Step, IsSnapToTickEnabled = true,
                    Value = a.Start, Margin = new Thickness(8, 4, 8, 4)
                };
                // The initial Value is set before this handler is attached, so the next line fills
                // in the text once by hand.
                slider.ValueChanged += (_, __) => { value.Text = slider.Value.ToString("0.00"); UpdateFinalScore(); };
                value.Text = slider.Value.ToString("0.00");
                sliders[a.Name] = slider;
                var label = new TextBlock { Text = a.Name, VerticalAlignment = VerticalAlignment.Center };
                foreach (var (element, col) in new (UIElement, int)[] { (label, 0), (slider, 1), (value, 2) })
                {
                    Grid.SetRow(element, row);
                    Grid.SetColumn(element, col);
                    grdScores.Children.Add(element);
                }
            }
            UpdateFinalScore();
            LoadHistory();
        }

        /// <summary>
        /// With the starting values, seven attributes at 7.5 plus three at 10, minus 0 defects,
        /// give 52.5 + 30 = 82.50.
        /// </summary>
        private double FinalScore() =>
            sliders.Where(s => s.Key != Defects).Sum(s => s.Value.Value) - sliders[Defects].Value;

        private void UpdateFinalScore()
        {
            // Scores only once every attribute has its slider, since FinalScore looks up the
            // Defects entry directly.
            if (sliders.Count == Attributes.Length) txtFinalScore.Text = FinalScore().ToString("0.00");
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            string panelist = Clean(txtPanelist.Text), origin = Clean(txtOrigin.Text);
            // Both fields are checked after Clean, so input made only of spaces counts as empty.
            if (panelist == "" || origin == "")
            {
                MessageBox.Show("Fill in the panelist and the origin of the sample.", "Cupping", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            try
            {
                Directory.CreateDirectory(CuppingFolder);
                // Format CSV cupping (dibaca lagi oleh history dan oleh CuppingExport / exportcupping.html):
                //   baris 1: Date=yyyy-MM-dd$Panelist=...$Origin=...$FinalScore=84.50$   (seperti baris 1 roast log)
                //   lalu satu baris Atribut;Skor per atribut SCA, terakhir Defects;Skor (titik desimal)
                var inv = CultureInfo.InvariantCulture;
                var sb = new StringBuilder();
                sb.Append("Date=" + (dpDate.SelectedDate ?? DateTime.Today).ToString("yyyy-MM-dd") + "$Panelist=" + panelist +
                          "$Origin=" + origin + "$FinalScore=" + FinalScore().ToString("0.00", inv) + "$\r\n");
                foreach (var a in Attributes)
                    sb.Append(a.Name + ";" + sliders[a.Name].Value.ToString("0.00", inv) + "\r\n");

                // Characters not allowed in file names are dropped from the origin. The leading
                // timestamp makes names sort by save time, which LoadHistory's descending order
                // relies on.
                string fileOrigin = new string(origin.Where(c => !Path.GetInvalidFileNameChars().Contains(c)).ToArray());
                string path = Path.Combine(CuppingFolder, "cupping_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + "_" + fileOrigin + ".csv");
                File.WriteAllText(path, sb.ToString(), Encoding.UTF8);
                currentPath = path;
                LoadHistory();
                MessageBox.Show("Cupping session saved to:\n" + path, "Saved", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Failed to save the cupping session: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        // $ dan ; memisahkan field di CSV
        private static string Clean(string s) => (s ?? "").Replace("$", "").Replace(";", ",").Replace("\r", " ").Replace("\n", " ").Trim();

        private void LoadHistory()
        {
            var items = new List<CuppingHistoryItem>();
            if (Directory.Exists(CuppingFolder))
            {
                // A file that fails in ReadSession is left out, so other CSVs in the folder do not
                // break the list.
                foreach (var file in new DirectoryInfo(CuppingFolder).GetFiles("*.csv").OrderByDescending(f => f.Name))
                {
                    try { items.Add(ReadSession(file.FullName)); }
                    catch { } // bukan file cupping
                }
            }
            lstHistory.ItemsSource = items;
        }

        private static CuppingHistoryItem ReadSession(string path)
        {
            var lines = File.ReadAllLines(path);
            var item = new CuppingHistoryItem { FilePath = path };
            // Only the four known keys are read; splitting with a limit of 2 keeps any further '='
            // inside the value.
            foreach (var part in lines[0].Split('$'))
            {
                var kv = part.Split(new[] { '=' }, 2);
                if (kv.Length < 2) continue;
                if (kv[0] == "Date") item.SessionDate = kv[1];
                else if (kv[0] == "Panelist") item.Panelist = kv[1];
                else if (kv[0] == "Origin") item.Origin = kv[1];
                else if (kv[0] == "FinalScore") item.FinalScore = double.Parse(kv[1], CultureInfo.InvariantCulture);
            }
            foreach (var line in lines.Skip(1))
            {
                var v = line.Split(';');
                // Lines without exactly one semicolon are ignored; Data maps each attribute name
                // to its score text as saved.
                if (v.Length == 2) item.Data[v[0]] = v[1];
            }
            return item;
        }

        private void lstHistory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!(lstHistory.SelectedItem is CuppingHistoryItem item)) return;
            // A date that does not parse clears the picker instead of keeping the previous date.
            dpDate.SelectedDate = DateTime.TryParse(item.SessionDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : (DateTime?)null;
            txtPanelist.Text = item.Panelist;
            txtOrigin.Text = item.Origin;
            // Only names with a slider and a numeric score are applied, and each change updates
            // the final score through ValueChanged. Attributes absent from the file keep their
            // current values.
            foreach (var kv in item.Data)
                if (sliders.TryGetValue(kv.Key, out var slider) && double.TryParse(kv.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var v))
                    slider.Value = v;
            currentPath = item.FilePath;
        }

        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            // Exists is checked as well, since the saved file may have been removed after it was
            // chosen.
            if (currentPath == "" || !File.Exists(currentPath))
            {
                MessageBox.Show("Save the session, or choose one from the history, first.", "Cupping", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            try
            {
                new CuppingExport(currentPath) { Owner = this }.Show();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Gagal membuka Cupping Export:\n" + ex.Message, "Cupping", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
