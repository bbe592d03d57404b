/*
 * Shows a searchable, sortable price list that is fetched as a JSON array from a web endpoint, and
 * opens a product's web page after the user confirms. LoadDataAsync fills the bound
 * ObservableCollection and also a static cache shared by every Pricelist window.
 * ApplyFilterAndSort then rebuilds the filter and sort on that collection's default view, which is
 * what the grid displays. Single clicks and double clicks on a row both go through a confirmation
 * dialog and an http/https check before the link is passed to the shell. PriceItem raises change
 * notifications, and CategoryToBrushConverter turns a Series name into a row brush.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Newtonsoft.Json.Linq;

namespace DORVOLOR
{
    public partial class Pricelist : Window
    {
        /// <summary>
        /// This list is static, so a Pricelist opened within CacheDuration of a fetch reuses these
        /// rows without a request. The same PriceItem objects sit in both this list and _items.
        /// </summary>
        private static List<PriceItem> _cachedItems = new List<PriceItem>();
        /// <summary>
        /// Starts at MinValue, so the age check fails until the first fetch completes.
        /// </summary>
        private static DateTime _lastCacheTime = DateTime.MinValue;
        private static readonly TimeSpan CacheDuration = TimeSpan.FromMinutes(10); // Cache valid 10 menit

        // Klik baris: debounce, lalu konfirmasi dan buka link
        private bool _dialogOpen = false;
        /// <summary>
        /// Together with _lastClickAt, this remembers the last click that passed the debounce.
        /// _dialogOpen separately blocks a second confirmation while one is showing.
        /// </summary>
        private object _lastClickItem = null;
        private DateTime _lastClickAt = DateTime.MinValue;
        private const int SingleClickDebounceMs = 350;
        private const string ApiUrl = "https://script.google.com/macros/s/YOUR_SCRIPT_ID/exec?sheet=pricelistmesin";

        private void Row_LeftClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var row = sender as DataGridRow; if (row == null) return;
                var it = row.Item as PriceItem; if (it == null) return;
                if (string.IsNullOrWhiteSpace(it.Link)) return;

                // Spam-proofing
                var now = DateTime.Now;
                // A repeat click on the same item within 350 ms is dropped. With clicks at 0 ms
                // and 200 ms, only one dialog opens, while a click at 400 ms passes. Dropped
                // clicks do not move _lastClickAt, so the window is measured from the last
                // accepted click.
                if (_lastClickItem == it && (now - _lastClickAt).TotalMilliseconds < SingleClickDebounceMs)
                    return;
                _lastClickItem = it; _lastClickAt = now;

                // Exceptions thrown while starting the browser inside OpenProductConfirm propagate
                // here and are shown in the error box.
                OpenProductConfirm(it);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Tidak bisa membuka link:\n" + ex.Message, "Error",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        // Dialog + Open-in-default-browser
        private void OpenProductConfirm(PriceItem it)
        {
            // ShowDialog runs a nested message loop, so more clicks can arrive while the dialog is
            // up. The finally block clears this flag on every exit, including the early returns.
            if (_dialogOpen) return;
            _dialogOpen = true;
            try
            {
                var dlg = new ConfirmDialog("Open this product detail page?", "OK", "Cancel")
                {
                    Owner = this,
                    WindowStartupLocation = WindowStartupLocation.Manual,
                    ShowInTaskbar = false,
                    Topmost = true
                };
                // ukur dialog = ukur jendela ini
                dlg.Left = this.Left; dlg.Top = this.Top;
                // The dialog takes this window's position and size, so it covers the window
                // exactly.
                dlg.Width = this.ActualWidth; dlg.Height = this.ActualHeight;

                // Both a true dialog result and the dialog's own IsConfirmed flag are required.
                var confirmed = dlg.ShowDialog() == true && dlg.IsConfirmed;
                if (!confirmed) return;
                // The link is checked only after confirmation, so a non-web link does nothing
                // after OK.
                if (!IsWebLink(it.Link)) return;

                // default browser
                Process.Start(new ProcessStartInfo(it.Link) { UseShellExecute = true });
            }
            finally { _dialogOpen = false; }
        }

        /// <summary>
        /// Accepts only absolute URIs whose scheme is http or https. A bare host name without a
        /// scheme fails TryCreate with UriKind.Absolute, and schemes such as file or mailto are
        /// rejected.
        /// </summary>
        private static bool IsWebLink(string link)
        {
            return Uri.TryCreate(link, UriKind.Absolute, out var uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        private readonly ObservableCollection<PriceItem> _items = new ObservableCollection<PriceItem>();
        private readonly ICollectionView _view;

        public Pricelist()
        {
            InitializeComponent();
            GridData.ItemsSource = _items;
            // _view is the default view of _items, the same view the grid uses. Filter and sort
            // set on it change what the grid shows without altering _items.
            _view = CollectionViewSource.GetDefaultView(GridData.ItemsSource);

            Loaded += Pricelist_Loaded;
            // Search and sort are re-applied on every keystroke and on every sort selection
            // change.
            SearchBox.TextChanged += (_, __) => ApplyFilterAndSort();
            SortBox.SelectionChanged += (_, __) => ApplyFilterAndSort();
        }

        private void SortBox_SelectionChanged(object sender, SelectionChangedEventArgs e) => ApplyFilterAndSort();
        private void SearchBox_TextChanged(object sender, TextChangedEventArgs e) => ApplyFilterAndSort();

        /// <summary>
        /// The first load allows the cache, so reopening within ten minutes of a fetch skips the
        /// network.
        /// </summary>
        private async void Pricelist_Loaded(object sender, RoutedEventArgs e) => await LoadDataAsync(useCache: true);

        /// <summary>
        /// This skips the cache age check, but the fresh result still replaces the static cache.
        /// </summary>
        private async void Refresh_Click(object sender, RoutedEventArgs e)
        {
            // Force refresh dari API
            await LoadDataAsync(useCache: false);
        }

        private void WhatsApp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A fixed chat link with a prefilled greeting. If it fails to start, the error is
                // shown in a message box.
                string url = "https://api.whatsapp.com/send?phone=620000000000&text=Hallo%20Sales%20Admin";
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                MessageBox.Show("Tidak bisa membuka WhatsApp:\n" + ex.Message, "Error",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Network, timeout and JSON failures are all caught here and shown in ErrorBar instead of
        /// being thrown. The finally block hides the overlay on every path, including the early
        /// return from the cache.
        /// </summary>
        private async Task LoadDataAsync(bool useCache = true)
        {
            try
            {
                // show overlay
                if (LoadingOverlay != null) LoadingOverlay.Visibility = Visibility.Visible;
                // Any earlier error is hidden before each attempt.
                if (ErrorBar != null) ErrorBar.Visibility = Visibility.Collapsed;

                // Check cache
                if (useCache && _cachedItems.Count > 0 && (DateTime.Now - _lastCacheTime) < CacheDuration)
                {
                    // Cached path: the view collection is refilled from the static cache with the
                    // same PriceItem objects.
                    _items.Clear();
                    foreach (var it in _cachedItems)
                        _items.Add(it);
                    ApplyFilterAndSort();
                    return;
                }

                // TLS modern
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                // A new client is created for each load, with a 20-second timeout whose expiry
                // surfaces as an exception caught below. The URL comes from the PricelistUrl
                // appSetting when present, otherwise from ApiUrl. The SecurityProtocol setting
                // just above is process-wide.
                using (var http = new HttpClient { Timeout = TimeSpan.FromSeconds(20) })
                {
                    // alamat pricelist: appSettings PricelistUrl (DORVOLOR.exe.config), kalau tidak ada pakai ApiUrl
                    var json = await http.GetStringAsync(ConfigurationManager.AppSettings["PricelistUrl"] ?? ApiUrl);
                    // Parsing happens before either list is cleared. A failed request, malformed
                    // JSON or a root that is not an array therefore leaves the previous rows and
                    // cache in place.
                    var root = JArray.Parse(json);

                    // Both lists are rebuilt together. Only array elements that are JSON objects
                    // become rows, and other tokens are skipped.
                    _items.Clear();
                    _cachedItems.Clear();
                    foreach (var token in root)
                    {
                        if (token is JObject jo)
                        {
                            // Fields are read by fixed keys: data2 is the product, data3 the price
                            // text, data5 the series, data6 the status and data7 the link. Missing
                            // text becomes "-", and a missing link becomes empty, which disables
                            // opening for that row.
                            var item = new PriceItem
                            {
                                Product = jo.Value<string>("data2") ?? "-",
                                Price = ParseDecimal(jo.Value<string>("data3")),
                                Series = jo.Value<string>("data5") ?? "-",
                                Status = jo.Value<string>("data6") ?? "-",
                                Link = jo.Value<string>("data7") ?? "" // opsional bila API punya
                            };
                            _items.Add(item);
                            _cachedItems.Add(item);
                        }
                    }
                    // The time is stamped after the loop completes, so the ten-minute window
                    // counts from the end of the fetch.
                    _lastCacheTime = DateTime.Now;

                    ApplyFilterAndSort();
                }
            }
            catch (Exception ex)
            {
                if (ErrorText != null) ErrorText.Text = "Failed to load data: " + ex.Message;
                if (ErrorBar != null) ErrorBar.Visibility = Visibility.Visible;
            }
            finally
            {
                if (LoadingOverlay != null) LoadingOverlay.Visibility = Visibility.Collapsed;
            }
        }

        // "Rp 1.500.000" -> 1500000
        private static decimal ParseDecimal(string s)
        {
            // Every non-digit character is removed and the remaining digits are parsed as a whole
            // number, so "Rp 1.500.000" becomes 1500000. Empty input, text with no digits, or more
            // digits than a decimal can hold all give 0, which PriceFormatted shows as "-".
            if (string.IsNullOrWhiteSpace(s)) return 0m;
            var digits = Regex.Replace(s, @"[^\d]", "");
            if (decimal.TryParse(digits, out var val)) return val;
            return 0m;
        }

        private void ApplyFilterAndSort()
        {
            // The query is trimmed and lowercased once here and captured by the filter. An empty
            // query lets every row through.
            var q = (SearchBox.Text ?? "").Trim().ToLowerInvariant();
            // The sort key is the Tag string of the selected ComboBoxItem. No selection or an
            // unknown tag adds no sort, so rows keep their load order.
            var tag = (SortBox.SelectedItem as ComboBoxItem)?.Tag as string ?? "";

            _view.Filter = o =>
            {
                var it = (PriceItem)o;
                if (!string.IsNullOrEmpty(q))
                {
                    // This is a case-insensitive substring match on Product, Series or Status, so
                    // "prime" matches the Series "Prime Series". Price and Link are not searched.
                    if (!((it.Product ?? "").ToLowerInvariant().Contains(q)) &&
                        !((it.Series ?? "").ToLowerInvariant().Contains(q)) &&
                        !((it.Status ?? "").ToLowerInvariant().Contains(q)))
                        return false;
                }
                return true;
            };

            // Clearing first ensures that at most one sort is active.
            _view.SortDescriptions.Clear();
            switch (tag)
            {
                case "category-asc":
                    _view.SortDescriptions.Add(new SortDescription(nameof(PriceItem.Series), ListSortDirection.Ascending));
                    break;
                case "category-desc":
                    _view.SortDescriptions.Add(new SortDescription(nameof(PriceItem.Series), ListSortDirection.Descending));
                    break;
                case "price-asc":
                    _view.SortDescriptions.Add(new SortDescription(nameof(PriceItem.Price), ListSortDirection.Ascending));
                    break;
                case "price-desc":
                    _view.SortDescriptions.Add(new SortDescription(nameof(PriceItem.Price), ListSortDirection.Descending));
                    break;
            }

            // Makes the view re-evaluate the filter and sort against the current items.
            _view.Refresh();
        }

        /// <summary>
        /// Unlike the single-click path, this path has no debounce and no _dialogOpen guard.
        /// </summary>
        private void GridData_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-click row → Confirm → buka link di browser
            var item = GridData.SelectedItem as PriceItem;
            // When nothing is selected, the code walks up the visual tree from the clicked element
            // to its DataGridRow. A click outside any row ends with src set to null, and item
            // stays null.
            if (item == null)
            {
                // fallback: cari row dan ambil item-nya
                var src = e.OriginalSource as DependencyObject;
                while (src != null && !(src is DataGridRow))
                    src = VisualTreeHelper.GetParent(src);
                if (src is DataGridRow row)
                    item = row.Item as PriceItem;
            }
            if (item == null || string.IsNullOrWhiteSpace(item.Link)) return;

            bool proceed = false;
            try
            {
                var dlg = new ConfirmDialog("Open this product detail page?", "OK", "Cancel") { Owner = this };
                proceed = (dlg.ShowDialog() == true && dlg.IsConfirmed);
            }
            catch
            {
                // Any exception from ConfirmDialog falls back to a Yes/No message box that asks
                // the same question.
                var result = MessageBox.Show("Open this product detail page?", "Open Link", MessageBoxButton.YesNo, MessageBoxImage.Question);
                proceed = (result == MessageBoxResult.Yes);
            }
            if (!proceed) return;
            // The same http/https check as the single-click path, applied after confirmation.
            if (!IsWebLink(item.Link)) return;

            try
            {
                Process.Start(new ProcessStartInfo(item.Link) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                MessageBox.Show("Tidak bisa membuka link:\n" + ex.Message, "Error",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void GridData_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void GridData_SelectionChanged_1(object sender, SelectionChangedEventArgs e)
        {

        }
    }


    // Item
    public class PriceItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Each setter raises PropertyChanged without comparing the old and new values.
        /// </summary>
        private string _product, _series, _status, _link;
        private decimal _price;

        public string Product { get => _product; set { _product = value; OnChanged(nameof(Product)); } }
        /// <summary>
        /// Price also signals PriceFormatted, because that property is computed from Price and has
        /// no setter to raise its own notification.
        /// </summary>
        public decimal Price { get => _price; set { _price = value; OnChanged(nameof(Price)); OnChanged(nameof(PriceFormatted)); } }
        public string Series { get => _series; set { _series = value; OnChanged(nameof(Series)); } }
        public string Status { get => _status; set { _status = value; OnChanged(nameof(Status)); } }
        public string Link { get => _link; set { _link = value; OnChanged(nameof(Link)); } }

        /// <summary>
        /// Formats with the current culture's group separator and no decimals, so 1500000 becomes
        /// "1,500,000" under en-US. Zero, which ParseDecimal returns for unreadable prices, is
        /// shown as "-".
        /// </summary>
        public string PriceFormatted => Price > 0 ? string.Format("{0:N0}", Price) : "-";

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnChanged(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }

    /// <summary>
    /// Maps a Series value to a background brush. The key is trimmed and lowercased, so " NSeries "
    /// matches "nseries", and empty text, "-" and any series not listed all get white.
    /// </summary>
    public class CategoryToBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Nilai kolom Series dari sheet
            var key = (value as string ?? "").Trim().ToLowerInvariant();

            // Map 1:1 → Hex
            string hex;
            switch (key)
            {
                case "nseries": hex = "#e6f5fb"; break;                     // light blue
                case "aseries": hex = "#eaf8f1"; break;                     // light green
                case "prime series": hex = "#fbf9e6"; break;                // light yellow
                case "curve series": hex = "#fef6f8"; break;                // light pink
                case "temprs485": hex = "#f7f2fb"; break;                   // light purple
                case "moisture": hex = "#f9f6fb"; break;                    // light violet
                case "trier": hex = "#f2faf6"; break;                       // light mint
                case "premix gas": hex = "#fef7f2"; break;                  // light peach
                case "destoner": hex = "#fef9f2"; break;                    // light cream
                case "grinder": hex = "#f2faf9"; break;                     // light cyan
                case "grader": hex = "#f0f2f5"; break;                      // light gray
                case "pulper": hex = "#fbf4fb"; break;                      // light magenta
                case "huller": hex = "#f2f9fb"; break;                      // light sky blue
                case "washer": hex = "#f7f2fb"; break;                      // light lavender
                case "dryer": hex = "#fef4ed"; break;                       // light apricot
                case "ducting": hex = "#f2f7fb"; break;                     // light seafoam
                case "mejaroasting": hex = "#fef6f8"; break;                // light blush
                case "meja konveyor": hex = "#f7fae6"; break;               // light lime
                case "-":
                case "": hex = "#ffffff"; break;
                default: hex = "#ffffff"; break;
            }

            // BrushConverter parses the hex text into a brush, and a new brush is created on every
            // call.
            return new BrushConverter().ConvertFromString(hex);
        }

        /// <summary>
        /// Returning Binding.DoNothing means a two-way binding leaves its source unchanged.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => Binding.DoNothing;
    }
}
