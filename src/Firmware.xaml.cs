/*
 * Opens a window that, on its first load, shows firmware.html from the application folder in a
 * WebView2 control. It uses the same per-user WebView2 data folder as the export window, navigates
 * by a plain file URI, and reports a missing file or a setup failure in a message box.
 */
using System;
using System.IO;
using System.Windows;
using Microsoft.Web.WebView2.Core;

namespace DORVOLOR
{
    public partial class Firmware : Window
    {
        /// <summary>
        /// Set on the first Loaded, because Loaded can fire again and must not repeat the WebView2
        /// setup.
        /// </summary>
        private bool _initialized;

        public Firmware()
        {
            InitializeComponent();
            this.Loaded += Firmware_Loaded;
        }

        private async void Firmware_Loaded(object sender, RoutedEventArgs e)
        {
            if (_initialized) return;
            _initialized = true;

            try
            {
                // Folder of this exe or application
                string baseDir = AppDomain.CurrentDomain.BaseDirectory;
                string htmlPath = Path.Combine(baseDir, "firmware.html");

                // A missing page is reported with the full path that was checked, and WebView2 is
                // never initialized.
                if (!File.Exists(htmlPath))
                {
                    MessageBox.Show(
                        "File firmware.html tidak ditemukan:\n" + htmlPath,
                        "Update Firmware",
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning);
                    return;
                }

                // User data dir for WebView2
                var userData = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "DORVOLOR Ai+", "WebView2");
                Directory.CreateDirectory(userData);

                // A null browser folder selects the installed WebView2 runtime.
                var env = await CoreWebView2Environment.CreateAsync(null, userData, null);
                await FirmwareWeb.EnsureCoreWebView2Async(env);

                // Uri turns the local path into a file URI; no virtual host mapping is used here.
                var fileUri = new Uri(htmlPath);
                FirmwareWeb.CoreWebView2.Navigate(fileUri.AbsoluteUri);
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "Gagal membuka firmware.html:\n" + ex.Message,
                    "Update Firmware",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }
    }
}
