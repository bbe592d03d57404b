/*
 * Hosts a local comparator page in a WebView2 control, served through the virtual https host
 * "appassets", and links it to the app's other windows. OnLoaded creates the WebView2 environment
 * in a per-user data folder, wires the message, overlay and navigation handlers, locates the page
 * with FindComparatorHtml, maps its folder and navigates. A "nav" web message, or a navigation to
 * home.html, switches to the Home or Inventory window and closes this one. LoadCsvFromInventory
 * records a CSV path, and PushCsvToWebViewAsync sends its contents as a script, either at once
 * when the page is ready or after the next NavigationCompleted.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Windows;
using Microsoft.Web.WebView2.Core;   // WebView2 core

namespace DORVOLOR
{
    public partial class comparatorWindow : Window
    {
        /// <summary>
        /// Path of the CSV waiting to be sent to the page; it is set to null once a push succeeds.
        /// </summary>
        private string? _pendingCsvPath;
        /// <summary>
        /// Set by the first NavigationCompleted, so later LoadCsvFromInventory calls can push
        /// immediately instead of waiting.
        /// </summary>
        private bool _webViewReady = false;
        /// <summary>
        /// Reset by every LoadCsvFromInventory call and set after a successful push, so
        /// NavigationCompleted only pushes a file not yet sent.
        /// </summary>
        private bool _inventoryCsvPushed = false;

        public comparatorWindow()
        {
            InitializeComponent();
            Loaded += OnLoaded;
        }

        /// <summary>
        /// An async void event handler, so every failure is caught below, shown in a message box,
        /// and the window closes.
        /// </summary>
        private async void OnLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Tampilkan overlay saat inisialisasi
                if (LoadingOverlay != null) LoadingOverlay.Visibility = Visibility.Visible;

                // siapkan environment & user data folder yang tulis-allowed
                var userData = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "DORVOLOR Ai+", "WebView2");
                // CreateDirectory does nothing if the folder exists; WebView2 needs a writable
                // user data folder.
                Directory.CreateDirectory(userData);

                // A null browser folder makes WebView2 use the installed runtime.
                var env = await CoreWebView2Environment.CreateAsync(null, userData);
                // After this await, Web.CoreWebView2 is non-null, so the handlers below can
                // attach.
                await Web.EnsureCoreWebView2Async(env);

                // listener pesan dari JS  {"type":"nav","to":"home|inventory"}
                Web.CoreWebView2.WebMessageReceived += (s, args) =>
                {
                    try
                    {
                        // A message posted as a plain string arrives as a JSON string literal, on
                        // which TryGetProperty throws and the catch swallows it, so only object
                        // messages navigate.
                        string jsonString = args.WebMessageAsJson;
                        
                        // Parse JSON string ke JsonElement
                        var root = JsonDocument.Parse(jsonString).RootElement;

                        // Example: {"type":"nav","to":"inventory"} opens InventoryWindow, while
                        // any other "to" value does nothing.
                        if (root.TryGetProperty("type", out var tEl) && tEl.GetString() == "nav" &&
                            root.TryGetProperty("to", out var toEl))
                        {
                            switch (toEl.GetString())
                            {
                                case "home": NavigateToHome(); break;
                                case "inventory": NavigateToInventory(); break;
                            }
                        }
                    }
                    catch { /* ignore malformed */ }
                };

                // Sembunyikan overlay saat DOMContentLoaded
                Web.CoreWebView2.DOMContentLoaded += (_, __) =>
                {
                    // Dispatcher.Invoke runs the visibility change on the window's UI thread.
                    Dispatcher.Invoke(() =>
                    {
                        if (LoadingOverlay != null) LoadingOverlay.Visibility = Visibility.Collapsed;
                    });
                };

                // Tambahkan handler eksplisit untuk overlay di navigasi internal
                Web.CoreWebView2.NavigationStarting += (_, __) =>
                {
                    Dispatcher.Invoke(() =>
                    {
                        if (LoadingOverlay != null) LoadingOverlay.Visibility = Visibility.Visible;
                    });
                };

                // Fires for every completed navigation, including reloads triggered by the
                // localStorage fallback in the pushed script.
                Web.CoreWebView2.NavigationCompleted += async (_, args) =>
                {
                    await Dispatcher.InvokeAsync(async () =>
                    {
                        if (LoadingOverlay != null) LoadingOverlay.Visibility = Visibility.Collapsed;
                        
                        // The page is treated as ready from the first completed navigation on.
                        _webViewReady = true;

                        // Jika ada CSV pending yang belum dipush, push sekarang
                        if (!_inventoryCsvPushed && !string.IsNullOrWhiteSpace(_pendingCsvPath))
                            await PushCsvToWebViewAsync();
                    });
                };

                // Navigasi ke comparator.html melalui virtual host
                var htmlPath = FindComparatorHtml();
                // FindComparatorHtml falls back to a path that may not exist, so the page's
                // existence is checked here.
                if (string.IsNullOrEmpty(htmlPath) || !File.Exists(htmlPath))
                {
                    MessageBox.Show("comparator.html tidak ditemukan. Pastikan file ada di folder aplikasi.",
                        "Comparator", MessageBoxButton.OK, MessageBoxImage.Warning);
                    Close();
                    return;
                }

                var baseDir = AppDomain.CurrentDomain.BaseDirectory;
                if (!htmlPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase)) baseDir = Path.GetDirectoryName(htmlPath); // halaman di folder induk: petakan foldernya

                // Petakan folder aplikasi (atau folder halaman) ke virtual host "appassets"
                Web.CoreWebView2.SetVirtualHostNameToFolderMapping(
                    "appassets", baseDir, CoreWebView2HostResourceAccessKind.Allow);

                // Tangani klik/navigasi ke Home (file path)
                Web.CoreWebView2.NavigationStarting += HandleBackToHome;

                // Navigasi via virtual host (bukan file://)
                var relativePath = MakeRelativeUrl(baseDir, htmlPath);
                Web.CoreWebView2.Navigate($"https://appassets/{relativePath}");
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Gagal membuka halaman comparator:\n{ex.Message}",
                    "Comparator", MessageBoxButton.OK, MessageBoxImage.Error);
                Close();
            }
            finally
            {
                 // Runs as soon as Navigate has been issued or after an error; from then on, the
                 // navigation handlers above drive the overlay.
                 if (LoadingOverlay != null) LoadingOverlay.Visibility = Visibility.Collapsed;
            }
        }

        private void HandleBackToHome(object? sender, CoreWebView2NavigationStartingEventArgs e)
        {
            try
            {
                // Lowercasing makes the match case-insensitive, and a null Uri is treated as
                // empty.
                var uri = (e.Uri ?? string.Empty).ToLowerInvariant();

                // Jika target adalah home.html, jangan navigate; aktifkan Home
                if (uri.EndsWith("home.html") || uri.Contains("/home.html"))
                {
                    // Cancelling keeps the WebView from loading home.html, because this window is
                    // about to close anyway.
                    e.Cancel = true;
                    var home = Application.Current.Windows.OfType<Home>().FirstOrDefault();
                    if (home is not null)
                    {
                        if (home.WindowState == WindowState.Minimized) home.WindowState = WindowState.Normal;
                        home.Show(); home.Activate();
                        // Toggling Topmost brings Home to the front without leaving it always on
                        // top.
                        home.Topmost = true; home.Topmost = false;
                    }
                    else
                    {
                        home = new Home();
                        home.Show();
                    }
                    Close();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Navigasi ke Home gagal: {ex.Message}",
                    "Comparator", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private string FindComparatorHtml()
        {
            string TryParent(string p)
            {
                // Returns "" for a root folder or an invalid path; the search loop skips empty
                // entries.
                try { return Directory.GetParent(p)?.FullName ?? ""; } catch { return ""; }
            }

            var baseDir = AppDomain.CurrentDomain.BaseDirectory;

            // 1) Prioritas kandidat langsung
            var direct = new[]
            {
                Path.Combine(baseDir, "comparator.html"),
                Path.Combine(baseDir, "Assets", "comparator.html"),
                Path.Combine(baseDir, "Pages", "comparator.html")
            };
            // The first hit wins, in the order base folder, Assets, Pages.
            foreach (var p in direct) if (File.Exists(p)) return p;

            // 2) Naik ke atas sampai 3 level dari output folder
            var roots = new[]
            {
                baseDir,
                TryParent(baseDir),
                TryParent(TryParent(baseDir)),
                TryParent(TryParent(TryParent(baseDir)))
            };
            // Ancestors are searched nearest first, up to three levels; the first entry repeats
            // the base folder checks.
            foreach (var r in roots)
            {
                if (string.IsNullOrEmpty(r)) continue;
                var c1 = Path.Combine(r, "comparator.html");
                var c2 = Path.Combine(r, "Assets", "comparator.html");
                var c3 = Path.Combine(r, "Pages", "comparator.html");
                if (File.Exists(c1)) return c1;
                if (File.Exists(c2)) return c2;
                if (File.Exists(c3)) return c3;
            }

            // This path may not exist, and OnLoaded checks it before navigating.
            return Path.Combine(baseDir, "comparator.html");
        }

        private static string MakeRelativeUrl(string baseDir, string fullPath)
        {
            // With an empty input, only the file name is used.
            if (string.IsNullOrEmpty(baseDir) || string.IsNullOrEmpty(fullPath))
                return Path.GetFileName(fullPath ?? string.Empty).Replace("\\", "/");

            try
            {
                // Example: base "app\" and full path "app\Pages\comparator.html" give
                // "Pages/comparator.html".
                if (fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                {
                    var rel = fullPath.Substring(baseDir.Length)
                                      .TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                    return rel.Replace("\\", "/");
                }
            }
            catch { /* ignore */ }

            // Outside the base dir, only the file name is returned, which matches OnLoaded mapping
            // the page's own folder.
            return Path.GetFileName(fullPath).Replace("\\", "/");
        }

        /// <summary>Buka comparator dan kirim CSV dari Inventory — push script sehabis NavigationCompleted atau langsung jika WebView sudah siap</summary>
        public void LoadCsvFromInventory(string path)
        {
            // An invalid path leaves any earlier pending CSV untouched.
            if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
            {
                MessageBox.Show($"File CSV tidak ditemukan:\n{path ?? "(null)"}",
                    "Comparator", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Replaces any earlier pending path, so only the latest CSV is sent.
            _pendingCsvPath = path;
            _inventoryCsvPushed = false;

            // Jika WebView sudah siap, push langsung
            // Jika belum, akan di-push di NavigationCompleted event
            if (_webViewReady && Web?.CoreWebView2 != null)
            {
                // Not awaited; failures are reported by PushCsvToWebViewAsync's own catch.
                _ = PushCsvToWebViewAsync();
            }
        }

        // Helper: serialize string ke JS literal yang aman
        private static string JsString(string s) => JsonSerializer.Serialize(s ?? string.Empty);

        private async System.Threading.Tasks.Task PushCsvToWebViewAsync()
        {
            try
            {
                // Returns with nothing to send, or before the WebView core exists.
                if (string.IsNullOrWhiteSpace(_pendingCsvPath) || Web?.CoreWebView2 == null) return;

                var fileName = Path.GetFileName(_pendingCsvPath);
                // Reads the whole file synchronously; if the read fails, the path stays pending
                // and the error is shown.
                var csvText = File.ReadAllText(_pendingCsvPath);

                // 1) Jika fungsi __N_EXPORT_LOAD ada di halaman, langsung panggil dengan csvText.
                // 2) Jika tidak, simpan ke localStorage lalu reload halaman.
                var js = $@"
                (function(){{
                    try {{
                        var fileName = {JsString(fileName)};
                        var csvText  = {JsString(csvText)};

                        if (window.__N_EXPORT_LOAD) {{
                            // jalur cache: load CSV langsung
                            window.__N_EXPORT_LOAD(csvText, fileName);
                        }} else {{
                            // fallback: simpan ke localStorage lalu reload
                            localStorage.setItem('openCsvFromInventory', fileName);
                            localStorage.setItem('csv_' + fileName, csvText);
                            window.location.reload();
                        }}
                    }} catch(e) {{
                        console.error('Inventory→Comparator failed', e);
                    }}
                }})();";

                // The script catches page-side errors itself and logs them to the console, so
                // those do not reach the catch below.
                await Web.CoreWebView2.ExecuteScriptAsync(js);
                _inventoryCsvPushed = true;
                // Clearing the path makes the NavigationCompleted after a fallback reload skip a
                // second push; the reloaded page reads the CSV from localStorage.
                _pendingCsvPath = null; // clear setelah berhasil push
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Gagal mengirim CSV ke comparator.html:\n{ex.Message}",
                    "Comparator", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void NavigateToHome()
        {
            // Reuses an open Home window if one exists, so no second instance is created.
            var home = Application.Current.Windows.OfType<Home>().FirstOrDefault();
            if (home is null)
            {
                home = new Home();
            }
            home.Show();
            home.Activate();
            // Closes the comparator after the target window is shown.
            Close();
        }

        private void NavigateToInventory()
        {
            // Same reuse-or-create step as NavigateToHome, for the inventory window.
            var inv = Application.Current.Windows.OfType<InventoryWindow>().FirstOrDefault();
            if (inv is null)
            {
                inv = new InventoryWindow();
            }
            inv.Show();
            inv.Activate();
            Close();
        }
    }
}
