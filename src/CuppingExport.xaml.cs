/*
 * Hosts a fixed-size window whose WebView2 control shows a local cupping export page and acts as
 * the native side of that page's message protocol. On load it prepares WebView2 in a per-user data
 * folder and, when a CSV path was passed in, seeds the page's localStorage with that file's text.
 * It then wires the message handler, maps a virtual host to the folder where the HTML page was
 * found, and navigates only after all hooks are in place. Each message from the page is a JSON
 * object with a "type" field that selects a roastlog scan, a file dialog, a delete, an Explorer
 * launch or a handoff to MainWindow or Home; replies go back as JSON messages. Navigation to
 * home.html is cancelled and replaced by showing the native Home window.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Windows;
using Microsoft.Web.WebView2.Core;
using Microsoft.Win32;

namespace DORVOLOR
{
    public partial class CuppingExport : Window
    {
        // path string from C#
        private readonly string _csvPath;

        /// <summary>
        /// The parameterless constructor leaves _csvPath null, so OnLoaded skips CSV seeding and
        /// the autoload query.
        /// </summary>
        public CuppingExport()
        {
            InitializeComponent();

            // fixed size Window
            this.Width = 600;
            this.Height = 850;

            // make position window not resizeable
            this.MinWidth = this.MaxWidth = 600;
            this.MinHeight = this.MaxHeight = 850;
            ResizeMode = ResizeMode.NoResize;
            WindowStyle = WindowStyle.SingleBorderWindow;
            WindowState = WindowState.Normal;

            // Keep the window at normal state; do not maximize
            this.StateChanged += (_, __) =>
            {
                // Undoes any maximize, for example from a title-bar double-click, by putting the
                // window straight back to Normal.
                if (this.WindowState == WindowState.Maximized)
                    this.WindowState = WindowState.Normal;
            };

            // All WebView2 setup waits for Loaded, because the Web control and LoadingOverlay come
            // from InitializeComponent and the control has to be in the visual tree.
            Loaded += OnLoaded;
        }

        // optional: open the webview with CSV string given
        public CuppingExport(string cuppingCsvPath) : this()
        {
            // Only stored here; OnLoaded checks it with IsNullOrEmpty, so an empty string behaves
            // like the parameterless constructor.
            _csvPath = cuppingCsvPath; // "store" only; we'll send to JS after load
        }

        // run on window load
        private async void OnLoaded(object sender, RoutedEventArgs e)
        {
            // OnLoaded is async void, so this catch is the only thing that stops a setup failure
            // from escaping the event handler.
            try
            {
                // The overlay blocks input while loading; it is hidden after each handled web
                // message or when setup fails.
                if (LoadingOverlay != null)
                {
                    LoadingOverlay.Visibility = Visibility.Visible;
                    LoadingOverlay.IsHitTestVisible = true;
                }

                // WebView2 runtime
                var userData = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "DORVOLOR Ai+", "WebView2");
                // CreateDirectory does nothing when the folder already exists; the Firmware window
                // uses the same user data folder.
                Directory.CreateDirectory(userData);
                // A null browser folder makes WebView2 use the installed runtime, with cookies and
                // localStorage kept under userData.
                var env = await CoreWebView2Environment.CreateAsync(null, userData, null);
                // After this await Web.CoreWebView2 is non-null, and every later step in this
                // method depends on it.
                await Web.EnsureCoreWebView2Async(env);

                // save csv path if any
                if (!string.IsNullOrEmpty(_csvPath) && File.Exists(_csvPath))
                {
                    try
                    {
                        // read & transport text (not JSON object), since exportcupping.html accept CSV as text
                        var fileContent = File.ReadAllText(_csvPath);
                        // Serializing the string gives a quoted and escaped JavaScript literal, so
                        // a CSV line such as a"b becomes "a\"b" and cannot end the script early.
                        var safeJson = JsonSerializer.Serialize(fileContent);
                        var script = $@"
                          try {{
                            localStorage.setItem('cupping_selected_csv', {safeJson});
                          }} catch(e) {{ console.error(e); }}";
                        // A document-created script runs in every new document before the page's
                        // own scripts, so the page finds the key already set, and it runs again
                        // after reloads.
                        await Web.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync(script);
                    }
                    catch (Exception ex)
                    {
                        // simple feedback
                        ShowError("Gagal menyiapkan data CSV: " + ex.Message);
                    }
                }

                // web -> C# messaging
                Web.CoreWebView2.WebMessageReceived += async (_, ev) =>
                {
                    // This try covers the whole dispatch; its finally hides the overlay after
                    // every message, including unknown or ignored types.
                    try
                    {
                        // If the page posts a bare string instead of an object, TryGetProperty
                        // throws on the non-object root and the outer catch shows the error.
                        using var doc = JsonDocument.Parse(ev.WebMessageAsJson);
                        var root = doc.RootElement;

                        // A message without a type is dropped with no reply.
                        if (!root.TryGetProperty("type", out var typeProp)) return;
                        var msgType = typeProp.GetString();

                        // Replies with roastlogList, built from a fixed Roastlog folder under the
                        // user's Documents.
                        if (msgType == "scanRoastlog")
                        {
                            // read roastlog folder from the user's Documents
                            var folder = Path.Combine(
                                Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                                "DORVOLOR Ai+", "Roastlog");
                            // Anonymous objects keep their property names as written (name, path,
                            // date, beans, weight, raw) when serialized for the page.
                            var list = new List<object>();

                            if (Directory.Exists(folder))
                            {
                                // Only CSV files directly in the folder are listed, because
                                // EnumerateFiles without a search option does not recurse.
                                foreach (var fileName in Directory.EnumerateFiles(folder, "*.csv"))
                                {
                                    string txt;
                                    // A file that cannot be read, for example because it is
                                    // locked, is skipped and not reported.
                                    try { txt = File.ReadAllText(fileName); } catch { continue; }

                                    // sample header: Date=...$Beans=...$Weight=...$...
                                    var firstLine = (txt.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None).FirstOrDefault() ?? "");
                                    // Only the first line is parsed; GetValue returns "-" for a
                                    // key that is missing there.
                                    string date = GetValue("Date", firstLine);
                                    string beans = GetValue("Beans", firstLine);
                                    string weight = GetValue("Weight", firstLine);

                                    // The full text is sent as raw so the page can use the file
                                    // without another round trip.
                                    list.Add(new
                                    {
                                        name = Path.GetFileName(fileName),   // name file
                                        path = fileName,                     // full path
                                        date = date,                     // maybe "-"
                                        beans = beans,                    // maybe "-"
                                        weight = weight,                   // maybe "-"
                                        raw = txt                           // raw CSV content
                                    });
                                }
                            }

                            // The reply is sent even when the folder is missing, in which case
                            // items is an empty array.
                            var outMsg = JsonSerializer.Serialize(new
                            {
                                type = "roastlogList",
                                items = list
                            });
                            Web.CoreWebView2.PostWebMessageAsJson(outMsg);
                        }
                        else if (msgType == "openDialog")
                        {
                            // use one dialog file openDialog
                            var dlg = new OpenFileDialog
                            {
                                Filter = "CSV Files (*.csv)|*.csv|All Files (*.*)|*.*",
                                Title = "Pilih file Roastlog / Cupping CSV"
                            };

                            // The dialog is modal; if the user cancels, no reply is posted and the
                            // page gets nothing back.
                            bool? ok = dlg.ShowDialog();
                            if (ok == true)
                            {
                                var path = dlg.FileName;
                                string content;
                                try
                                {
                                    content = File.ReadAllText(path);
                                }
                                catch (Exception ex)
                                {
                                    // A read failure is shown to the user, and the return stops
                                    // the selectedFile reply from being sent.
                                    ShowError("Tidak dapat membaca file:\n" + ex.Message);
                                    return;
                                }

                                // The path variable becomes a property named path in the JSON,
                                // next to raw.
                                var outMsg = JsonSerializer.Serialize(new
                                {
                                    type = "selectedFile",
                                    path,
                                    raw = content
                                });
                                Web.CoreWebView2.PostWebMessageAsJson(outMsg);
                            }
                        }
                        else if (msgType == "openFileOrFolder")
                        {
                            // open file/folder in the explorer
                            if (!root.TryGetProperty("path", out var pathProp)) return;
                            // GetString gives null for a JSON null, which is mapped to empty and
                            // then rejected; a non-string value throws and lands in the outer
                            // catch.
                            string path = pathProp.GetString() ?? "";
                            if (string.IsNullOrWhiteSpace(path)) return;

                            // optional mode 'openInMain'
                            if (root.TryGetProperty("mode", out var modeProp) && modeProp.GetString() == "openInMain")
                            {
                                // MainWindow is reused when one is open, so an openInMain request
                                // never creates a second MainWindow.
                                try
                                {
                                    var main = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
                                    if (main == null)
                                    {
                                        main = new MainWindow();
                                        // Shown before loading, so OpenRoastlogFromInventory runs
                                        // on a visible window.
                                        main.Show();
                                    }
                                    if (main.WindowState == WindowState.Minimized)
                                        main.WindowState = WindowState.Normal;

                                    // delegate load to MainWindow
                                    main.OpenRoastlogFromInventory(path, true);

                                    // Returning here skips the Explorer launch below.
                                    return;
                                }
                                catch (Exception ex)
                                {
                                    ShowError("Tidak dapat membuka file di MainWindow:\n" + ex.Message);
                                    return;
                                }
                            }

                            // An existing file opens its containing folder, and any other path is
                            // treated as a folder; a root path gives a null directory that the
                            // check below catches.
                            string folder = File.Exists(path)
                                ? Path.GetDirectoryName(path)!
                                : path;

                            // This exception goes to the outer catch, which shows it in the
                            // generic message-error box.
                            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
                                throw new Exception("Folder not found.");

                            // UseShellExecute must be true for a folder path to open in Explorer,
                            // because without the shell it would be started as an executable.
                            Process.Start(new ProcessStartInfo
                            {
                                FileName = folder,
                                UseShellExecute = true
                            });
                        }
                        else if (msgType == "cuppingCsvSelected")
                        {
                            // receive CSV text from roastlog / cupping by inventory
                            if (!root.TryGetProperty("raw", out var rawProp)) return;
                            // A missing or null raw is stored as an empty string, not skipped.
                            string rawCsv = rawProp.GetString() ?? "";

                            try
                            {
                                // save to localStorage for same cross window / reload
                                var safeJson = JsonSerializer.Serialize(rawCsv);
                                var script = $@"
                                  try {{
                                    localStorage.setItem('cupping_selected_csv', {safeJson});
                                  }} catch(e) {{ console.error(e); }}";
                                // Unlike the document-created script in OnLoaded,
                                // ExecuteScriptAsync runs once in the current document only.
                                await Web.CoreWebView2.ExecuteScriptAsync(script);
                            }
                            catch (Exception ex)
                            {
                                ShowError("Gagal menyimpan cupping CSV: " + ex.Message);
                            }
                        }
                        else if (msgType == "deleteRoastlog")
                        {
                            if (!root.TryGetProperty("path", out var pathProp)) return;
                            string path = pathProp.GetString() ?? "";
                            if (string.IsNullOrWhiteSpace(path)) return;

                            bool success = false;
                            string err = "";

                            try
                            {
                                var roastlogFolder = Path.Combine(
                                    Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                                    "DORVOLOR Ai+", "Roastlog");

                                // GetFullPath resolves any ".." segments before the prefix test,
                                // so a path that climbs out of Roastlog is refused.
                                if (!IsInsideFolder(path, roastlogFolder))
                                {
                                    err = "File is not in the Roastlog folder.";
                                }
                                else if (File.Exists(path))
                                {
                                    // The delete is permanent; no recycle-bin API is used.
                                    File.Delete(path);
                                    success = true;
                                }
                                else
                                {
                                    err = "File not found.";
                                }
                            }
                            catch (Exception ex)
                            {
                                err = ex.Message;
                            }

                            // Send result back to JS
                            var resultMsg = JsonSerializer.Serialize(new
                            {
                                type = "deleteResult",
                                success = success,
                                path = path,
                                message = err
                            });
                            // A deleteResult is always posted; message is empty on success and
                            // holds the reason otherwise.
                            Web.CoreWebView2.PostWebMessageAsJson(resultMsg);

                            // trigger a rescan so list refreshes
                            var scanMsg = JsonSerializer.Serialize(new { type = "scanRoastlog" });
                            // This posts a scanRoastlog message to the page; the C# scan above
                            // runs only if the page sends scanRoastlog back.
                            Web.CoreWebView2.PostWebMessageAsJson(scanMsg);
                        }
                        else if (msgType == "cupsessionSelected")
                        {
                            // open roastlog folder in explorer
                            if (!root.TryGetProperty("path", out var pathProp)) return;
                            string path = pathProp.GetString() ?? "";
                            if (string.IsNullOrWhiteSpace(path)) return;

                            try
                            {
                                // Resolves the folder the same way as openFileOrFolder, but
                                // handles failures here with its own message.
                                string folder = File.Exists(path)
                                    ? Path.GetDirectoryName(path)!
                                    : path;

                                if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
                                    throw new Exception("Folder not found.");

                                Process.Start(new ProcessStartInfo
                                {
                                    FileName = folder,
                                    UseShellExecute = true
                                });
                            }
                            catch (Exception ex)
                            {
                                ShowError("Tidak dapat membuka folder:\n" + ex.Message);
                            }
                        }
                        else if (msgType == "openFromInventory")
                        {
                            // same concept as "openFileOrFolder" but no need to check 'mode'
                            if (!root.TryGetProperty("path", out var pathProp)) return;
                            string path = pathProp.GetString() ?? "";
                            if (string.IsNullOrWhiteSpace(path)) return;

                            try
                            {
                                // The same MainWindow lookup and handoff as openFileOrFolder with
                                // mode openInMain.
                                var main = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
                                if (main == null)
                                {
                                    main = new MainWindow();
                                    main.Show();
                                }
                                if (main.WindowState == WindowState.Minimized)
                                    main.WindowState = WindowState.Normal;

                                main.OpenRoastlogFromInventory(path, true);
                            }
                            catch (Exception ex)
                            {
                                ShowError("Tidak dapat membuka file di MainWindow:\n" + ex.Message);
                            }
                        }
                        else if (msgType == "goHome")
                        {
                            // handle back to Home (if JS call explicitly)
                            this.Dispatcher.Invoke(() =>
                            {
                                try
                                {
                                    // A new Home is always created here, whereas
                                    // HandleHomeNavigation reuses an open Home.
                                    var homeWin = new Home();
                                    homeWin.Show();
                                    // Closing this window also closes its WebView2 control.
                                    this.Close();
                                }
                                catch (Exception ex)
                                {
                                    ShowError($"Tidak dapat kembali ke Home.xaml: {ex.Message}");
                                }
                            });
                        }
                    }
                    catch (Exception ex)
                    {
                        // Covers any type branch without its own handler, including JSON parse
                        // errors and the Folder not found exception.
                        ShowError("Terjadi kesalahan saat memproses pesan dari halaman:\n" + ex.Message);
                    }
                    finally
                    {
                        // The message handler already runs on the UI thread, so Invoke runs this
                        // immediately.
                        this.Dispatcher.Invoke(() =>
                        {
                            if (LoadingOverlay != null)
                            {
                                LoadingOverlay.Visibility = Visibility.Collapsed;
                                LoadingOverlay.IsHitTestVisible = false;
                            }
                        });
                    }
                };

                // An empty string means no candidate folder held the page.
                var srcHtml = FindExportCuppingHtml();

                if (string.IsNullOrEmpty(srcHtml) || !File.Exists(srcHtml))
                {
                    ShowError("exportcupping.html tidak ditemukan. Pastikan file ada di folder proyek.");
                    // The overlay has to be hidden by hand here, because no web message will ever
                    // arrive to hide it.
                    if (LoadingOverlay != null) { LoadingOverlay.Visibility = Visibility.Collapsed; LoadingOverlay.IsHitTestVisible = false; }
                    return;
                }

                // The virtual host appassets serves files from this folder, so the page and its
                // relative assets load over https instead of file URIs.
                var assetsDir = Path.GetDirectoryName(srcHtml) ?? AppContext.BaseDirectory;

                // https://appassets/... map to file:/// system
                Web.CoreWebView2.SetVirtualHostNameToFolderMapping(
                    "appassets",
                    assetsDir,
                    CoreWebView2HostResourceAccessKind.Allow);

                // shim data before load kb_loader.js (or tolerant error)
                var shim = @"
                  (function(){
                    try{
                      if (!window.KB_SOURCES) {
                        window.KB_SOURCES = {
                          remoteJs: 'https://kb-server.example/coffee/kb_coffee_server.js?v=20250816',
                          remoteJson: 'https://kb-server.example/coffee/kb_coffee_server.json?v=20250816'
                        };
                      }
                      window.__DORVOLOR_FALLBACK_KB__ = [
                        { summary: 'Selamat datang di DORVOLOR Ai+', detail: 'Gunakan fitur export ini untuk membuat PDF / PNG berkualitas tinggi dari Cupping Note Anda.' }
                      ];
                    }catch(_){}
                  })();";
                // Registered before navigation, so the shim runs before the page's scripts;
                // KB_SOURCES is set only when the page has not defined it, while the fallback list
                // is always overwritten.
                await Web.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync(shim);
                // intercept requests to https://appassets/kb_loader.js and serve local file ./aichat/kb_loader.js
                Web.CoreWebView2.AddWebResourceRequestedFilter(
                    "https://appassets/kb_loader.js",
                    CoreWebView2WebResourceContext.Script);

                // Fires only for requests that match the filter above, which is the exact
                // kb_loader.js script URL.
                Web.CoreWebView2.WebResourceRequested += (s, e2) =>
                {
                    try
                    {
                        // If neither local copy exists, Response stays unset and the request goes
                        // on to the normal folder mapping.
                        var uri = new Uri(e2.Request.Uri);
                        // match https://appassets/kb_loader.js
                        if (uri.Host.Equals("appassets", StringComparison.OrdinalIgnoreCase) &&
                            uri.AbsolutePath.TrimStart('/').Equals("kb_loader.js", StringComparison.OrdinalIgnoreCase))
                        {
                            // search kb_loader.js in assetsDir
                            var localPath = Path.Combine(assetsDir, "kb_loader.js");

                            // fallback if aichat is nested in assets
                            if (!File.Exists(localPath))
                                localPath = Path.Combine(assetsDir, "aichat", "kb_loader.js");

                            if (File.Exists(localPath))
                            {
                                // The open stream is handed to WebView2 as the response body.
                                var fs = File.OpenRead(localPath);
                                var response = Web.CoreWebView2.Environment.CreateWebResourceResponse(
                                    fs, 200, "OK", "Content-Type: application/javascript");
                                e2.Response = response;
                            }
                        }
                    }
                    catch { /* ignore error CORS */ }
                };

                // intercept navigation back to Home.html from JS
                Web.CoreWebView2.NavigationStarting -= HandleHomeNavigation;
                // Removing the handler before adding it keeps a single subscription if Loaded
                // fires more than once.
                Web.CoreWebView2.NavigationStarting += HandleHomeNavigation;

                var fileName = Path.GetFileName(srcHtml);
                // The page's real file name is kept, so an exportcupping.htm match loads as such.
                string sourceUrl = $"https://appassets/{fileName}";

                if (!string.IsNullOrEmpty(_csvPath))
                {
                    // The query depends only on a non-empty path, so a constructor path whose file
                    // is missing still adds autoload=1 even though nothing was seeded.
                    sourceUrl += "?autoload=1";
                }

                // Setting Source starts navigation, so the mapping, shim, filters and handlers
                // above must already be registered.
                Web.Source = new Uri(sourceUrl);
            }
            catch (Exception ex)
            {
                ShowError("Gagal memuat Cupping Export: " + ex.Message);
                // Hides the overlay so the window is not left blocked after a setup failure.
                if (LoadingOverlay != null) { LoadingOverlay.Visibility = Visibility.Collapsed; LoadingOverlay.IsHitTestVisible = false; }
            }
        }

        // handling back to Home from JS
        private void HandleHomeNavigation(object? sender, CoreWebView2NavigationStartingEventArgs e)
        {
            try
            {
                // A null Uri is treated as empty, so it never matches.
                var uriStr = (e.Uri ?? string.Empty).ToLowerInvariant();

                // if webview want to navigate to Home.html then handle via C#
                if (uriStr.EndsWith("home.html") || uriStr.Contains("/home.html"))
                {
                    // Matching is case-insensitive after lowering, so .../Home.html and
                    // .../sub/home.html?x=1 both match; cancelling keeps the WebView on its
                    // current page.
                    e.Cancel = true;

                    this.Dispatcher.Invoke(() =>
                    {
                        try
                        {
                            // An open Home window is restored and activated rather than
                            // duplicated.
                            var homeWin = Application.Current.Windows
                                .OfType<Home>()
                                .FirstOrDefault();

                            if (homeWin == null)
                            {
                                homeWin = new Home();
                            }

                            if (homeWin.WindowState == WindowState.Minimized)
                                homeWin.WindowState = WindowState.Normal;

                            homeWin.Show();
                            homeWin.Activate();

                            // This export window closes only after Home is shown, so the
                            // application always has a visible window.
                            this.Close();
                        }
                        catch (Exception ex)
                        {
                            ShowError($"Navigasi ke Home gagal: {ex.Message}");
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                ShowError($"Terjadi kesalahan di HandleHomeNavigation:\n{ex.Message}");
            }
        }

        // helper method to find exportcupping.html
        private string FindExportCuppingHtml()
        {
            // Candidates start at the executable folder and walk upward through parent folders.
            string BaseDir = AppContext.BaseDirectory;

            // help to find file exportcupping.html
            string TryParent(string p)
            {
                // GetParent returns null at a drive root, so p is returned unchanged and the upper
                // levels repeat the root.
                try { return Directory.GetParent(p)?.FullName ?? p; }
                catch { return p; }
            }

            // Repeated root levels are removed by Distinct below, so each folder is probed at most
            // once.
            var p0 = BaseDir;
            var p1 = TryParent(p0);
            var p2 = TryParent(p1);
            var p3 = TryParent(p2);
            var p4 = TryParent(p3);

            // kandidat folder
            var dirs = new[]
            {
                // folder exe
                p0, Path.Combine(p0, "assets"), Path.Combine(p0, "export"), Path.Combine(p0, "html"),
                // folder induknya, naik sampai empat tingkat
                p1, Path.Combine(p1, "assets"), Path.Combine(p1, "export"), Path.Combine(p1, "html"),
                p2, Path.Combine(p2, "assets"), Path.Combine(p2, "export"), Path.Combine(p2, "html"),
                p4, Path.Combine(p4, "assets"), Path.Combine(p4, "export"), Path.Combine(p4, "html"),
                // for solution generic
                Path.Combine(p4, "XCoffee")
            }.Where(d => !string.IsNullOrEmpty(d)).Distinct().ToArray();

            // kedua nama diterima
            var names = new[] { "exportcupping.html", "exportcupping.htm" };

            // The first hit in candidate order wins, and within one folder the .html name is tried
            // before .htm.
            foreach (var d in dirs)
                foreach (var n in names)
                {
                    var cand = Path.Combine(d, n);
                    if (File.Exists(cand)) return cand;
                }

            // The caller treats this empty result as page not found.
            return string.Empty;
        }

        /// <summary>
        /// Appending a separator to the base folder stops a sibling such as Roastlog2\a.csv from
        /// passing as inside Roastlog; the folder path itself also fails the test.
        /// </summary>
        private static bool IsInsideFolder(string path, string folder)
        {
            var fullPath = Path.GetFullPath(path);
            var baseDir = Path.GetFullPath(folder)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // Case is ignored, matching how Windows compares paths.
            return fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The capture runs up to the next $ or the end of the line and is then trimmed: with
        /// "Beans=Arabica $Weight=250", key Beans gives "Arabica", and an absent key gives "-".
        /// </summary>
        private static string GetValue(string key, string first)
        {
            var m = Regex.Match(first, key + @"=([^$]+)");
            return m.Success ? m.Groups[1].Value.Trim() : "-";
        }
		
        /// <summary>
        /// MessageBox.Show is modal and blocks the calling handler until the user closes it.
        /// </summary>
        private void ShowError(string message)
        {
            MessageBox.Show(message, "Cupping Export",
                MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
