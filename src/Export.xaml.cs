/*
 * Hosts a local HTML export page inside WebView2 and connects it to the other windows. On load it
 * creates a WebView2 environment with its own data folder, wires message and navigation handlers,
 * finds the page by probing several folders, maps that folder to a virtual host and navigates to
 * it. A CSV handed over from inventory is sent to the page in a deferred way. LoadCsvFromInventory
 * stores the path and pushes it at once only if a navigation has already completed; otherwise the
 * NavigationCompleted handler pushes it later. The three fields coordinate this handoff. Messages
 * from the page of type "nav" switch to the Home or Inventory window and close this one.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Web.WebView2.Core;
using System.Text.Json;

namespace DORVOLOR
{
    public partial class ExportWindow : Window
    {
        /// <summary>
        /// CSV path waiting to be sent to the page; it is set to null only after a push succeeds,
        /// so a failed push is retried on the next NavigationCompleted.
        /// </summary>
        private string? _pendingCsvPath;
        /// <summary>
        /// Set by the first NavigationCompleted and never reset; later CSV requests are then pushed
        /// immediately instead of waiting.
        /// </summary>
        private bool _webViewReady;
        /// <summary>
        /// Stops NavigationCompleted from sending the same CSV again, for example after the page's
        /// localStorage fallback reloads itself.
        /// </summary>
        private bool _inventoryCsvPushed;

        public ExportWindow()
        {
            InitializeComponent();
            // WebView2 setup is asynchronous and needs the control to exist, so it runs on Loaded
            // rather than in the constructor.
            Loaded += OnLoaded;
        }

        private async void OnLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (LoadingOverlay != null) LoadingOverlay.Visibility = Visibility.Visible;

                var userDataFolder = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "DORVOLOR Ai+", "WebView2");
                Directory.CreateDirectory(userDataFolder);
                // Passing null as the browser folder uses the installed WebView2 runtime; the user
                // data folder lives under LocalApplicationData.
                var env = await CoreWebView2Environment.CreateAsync(null, userDataFolder);
                await Web.EnsureCoreWebView2Async(env);

                // Only a JSON object like {"type":"nav","to":"home"} or "inventory" causes action;
                // other or malformed messages are ignored by the empty catch.
                Web.CoreWebView2.WebMessageReceived += (s, args) =>
                {
                    try
                    {
                        string json = args.WebMessageAsJson;
                        using var doc = JsonDocument.Parse(json);
                        var root = doc.RootElement;
                        if (root.TryGetProperty("type", out var t) && t.GetString() == "nav")
                        {
                            var dest = root.TryGetProperty("to", out var to) ? to.GetString() : null;
                            switch (dest)
                            {
                                case "home": NavigateToHome(); break;
                                case "inventory": NavigateToInventory(); break;
                                default: break;
                            }
                        }
                    }
                    catch { }
                };

                void HideLoading()
                {
                    Dispatcher.Invoke(() =>
                    {
                        if (LoadingOverlay != null) LoadingOverlay.Visibility = Visibility.Collapsed;
                    });
                }

                Web.CoreWebView2.DOMContentLoaded += (_, __) => HideLoading();
                // Shows the overlay again on every navigation, including the reload done by the
                // CSV fallback script.
                Web.CoreWebView2.NavigationStarting += (_, __) =>
                {
                    Dispatcher.Invoke(() =>
                    {
                        if (LoadingOverlay != null) LoadingOverlay.Visibility = Visibility.Visible;
                    });
                };

                // Also fires when a navigation fails; either way it marks the view ready and
                // flushes any CSV queued before the page had loaded.
                Web.CoreWebView2.NavigationCompleted += async (_, args) =>
                {
                    await Dispatcher.InvokeAsync(async () =>
                    {
                        if (LoadingOverlay != null) LoadingOverlay.Visibility = Visibility.Collapsed;
                        _webViewReady = true;
                        if (!_inventoryCsvPushed && !string.IsNullOrWhiteSpace(_pendingCsvPath))
                            await PushCsvToWebViewAsync();
                    });
                };

                // FindExportHtml returns a default path even when nothing exists, which is why
                // existence is checked again here.
                string? htmlPath = FindExportHtml();
                if (string.IsNullOrEmpty(htmlPath) || !File.Exists(htmlPath))
                {
                    MessageBox.Show("export.html / exportcupping.html tidak ditemukan.\nPastikan file ada di folder aplikasi.",
                        "Export", MessageBoxButton.OK, MessageBoxImage.Warning);
                    Close();
                    return;
                }

                var baseDir = AppDomain.CurrentDomain.BaseDirectory;
                if (!htmlPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase)) baseDir = Path.GetDirectoryName(htmlPath); // halaman di folder induk: petakan foldernya
                Web.CoreWebView2.SetVirtualHostNameToFolderMapping(
                    "appassets", baseDir, CoreWebView2HostResourceAccessKind.Allow);
                // A second NavigationStarting handler, added after the overlay one, intercepts
                // links to home.html.
                Web.CoreWebView2.NavigationStarting += HandleBackToHome;
                string relativeUrl = MakeRelativeUrl(baseDir, htmlPath);
                Web.CoreWebView2.Navigate($"https://appassets/{relativeUrl}");
            }
            catch (Exception ex)
            {
                MessageBox.Show("Gagal membuka halaman Export:\n" + ex.Message,
                    "Export", MessageBoxButton.OK, MessageBoxImage.Error);
                Close();
            }
            finally
            {
                if (LoadingOverlay != null) LoadingOverlay.Visibility = Visibility.Collapsed;
            }
        }

        private void HandleBackToHome(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            try
            {
                // Lower-casing makes the home.html match case-insensitive.
                var uri = (e.Uri ?? "").ToLowerInvariant();
                if (uri.EndsWith("home.html") || uri.Contains("/home.html"))
                {
                    // Cancels the page navigation and switches to the native Home window instead.
                    e.Cancel = true;
                    var home = Application.Current.Windows.OfType<Home>().FirstOrDefault();
                    if (home != null)
                    {
                        if (home.WindowState == WindowState.Minimized) home.WindowState = WindowState.Normal;
                        home.Show();
                        home.Activate();
                        // Setting and clearing Topmost forces the window to the front without
                        // leaving it pinned there.
                        home.Topmost = true;
                        home.Topmost = false;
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
                MessageBox.Show("Navigasi ke Home gagal: " + ex.Message, "Export",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Search order: the base folder and its Assets and Pages subfolders, export.html before
        /// exportcupping.html, then the same six names under the base folder and up to three parent
        /// folders.
        /// </summary>
        private string FindExportHtml()
        {
            string TryParent(string t)
            {
                // A missing parent or a bad path yields an empty string, which the root loop
                // skips.
                try { return Directory.GetParent(t)?.FullName ?? ""; }
                catch { return ""; }
            }
            var baseDir = AppDomain.CurrentDomain.BaseDirectory;
            string[] direct =
            {
                Path.Combine(baseDir, "export.html"),
                Path.Combine(baseDir, "exportcupping.html"),
                Path.Combine(baseDir, "Assets", "export.html"),
                Path.Combine(baseDir, "Assets", "exportcupping.html"),
                Path.Combine(baseDir, "Pages", "export.html"),
                Path.Combine(baseDir, "Pages", "exportcupping.html"),
            };
            foreach (var p in direct) if (File.Exists(p)) return p;

            var roots = new[] { baseDir, TryParent(baseDir), TryParent(TryParent(baseDir)), TryParent(TryParent(TryParent(baseDir))) };
            foreach (var root in roots)
            {
                if (string.IsNullOrEmpty(root)) continue;
                string[] cands =
                {
                    Path.Combine(root, "export.html"),
                    Path.Combine(root, "exportcupping.html"),
                    Path.Combine(root, "Assets", "export.html"),
                    Path.Combine(root, "Assets", "exportcupping.html"),
                    Path.Combine(root, "Pages", "export.html"),
                    Path.Combine(root, "Pages", "exportcupping.html"),
                };
                foreach (var c in cands) if (File.Exists(c)) return c;
            }
            // Nonexistent fallback; the caller reports it as not found.
            return Path.Combine(baseDir, "export.html");
        }

        private static string MakeRelativeUrl(string baseDir, string fullPath)
        {
            // With either argument empty only the file name is used, so an empty fullPath yields
            // an empty URL path.
            if (string.IsNullOrEmpty(baseDir) || string.IsNullOrEmpty(fullPath))
                return Path.GetFileName(fullPath ?? string.Empty).Replace("\\", "/");

            try
            {
                if (fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                {
                    // Strips the base prefix and any leading separators; backslashes then become
                    // URL slashes.
                    var rel = fullPath.Substring(baseDir.Length)
                                      .TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                    return rel.Replace("\\", "/");
                }
            }
            catch { }
            return Path.GetFileName(fullPath).Replace("\\", "/");
        }

        public void LoadCsvFromInventory(string path)
        {
            // A missing file is reported and leaves any earlier pending path untouched.
            if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
            {
                MessageBox.Show("File CSV tidak ditemukan:\n" + (path ?? "(null)"),
                    "Export", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            _pendingCsvPath = path;
            _inventoryCsvPushed = false;
            // Before the first completed navigation the push is left to the NavigationCompleted
            // handler.
            if (_webViewReady && Web?.CoreWebView2 != null)
                _ = PushCsvToWebViewAsync();
        }

        private static string JsString(string s)
        {
            // JSON string serialization yields a quoted, escaped literal that can be embedded
            // directly in the script, so quotes and newlines in the CSV cannot break it.
            return JsonSerializer.Serialize(s ?? string.Empty);
        }

        private async Task PushCsvToWebViewAsync()
        {
            try
            {
                if (string.IsNullOrWhiteSpace(_pendingCsvPath) || Web?.CoreWebView2 == null) return;

                var fileName = Path.GetFileName(_pendingCsvPath);
                var csvText = File.ReadAllText(_pendingCsvPath);

                // Uses the page's __N_EXPORT_LOAD function when present; otherwise it stores the
                // file name and text in localStorage and reloads, leaving the page to pick them
                // up.
                var script = $@"
                (function(){{
                    try {{
                        var fileName = {JsString(fileName)};
                        var csvText = {JsString(csvText)};

                        if (window.__N_EXPORT_LOAD) {{
                            // jalur cache: load CSV langsung tanpa reload
                            window.__N_EXPORT_LOAD(csvText, fileName);
                        }} else {{
                            // fallback lama: simpan ke localStorage lalu reload
                            localStorage.setItem('openCsvFromInventory', fileName);
                            localStorage.setItem('csv_' + fileName, csvText);
                            window.location.reload();
                        }}
                    }} catch(e) {{
                        console.error('Inventory→Export failed', e);
                    }}
                }})();";

                await Web.CoreWebView2.ExecuteScriptAsync(script);

                // Reached only if ExecuteScriptAsync did not throw; errors inside the script are
                // caught in JavaScript and logged to the console, not reported here.
                _inventoryCsvPushed = true;
                _pendingCsvPath = null;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Gagal mengirim CSV ke export.html:\n" + ex.Message,
                    "Export", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void NavigateToHome()
        {
            // Reuses an already open Home window or creates one, then closes this window.
            var home = Application.Current.Windows.OfType<Home>().FirstOrDefault() ?? new Home();
            home.Show();
            home.Activate();
            Close();
        }

        private void NavigateToInventory()
        {
            // Same reuse-or-create rule as for Home, applied to the inventory window.
            var inv = Application.Current.Windows.OfType<InventoryWindow>().FirstOrDefault();
            if (inv == null) inv = new InventoryWindow();
            inv.Show();
            inv.Activate();
            Close();
        }
    }
}
