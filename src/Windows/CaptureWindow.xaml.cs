/*
 * Shows the last frame of MainWindow.png and lets the user save it as a PNG named with the current
 * timestamp. The frame is taken once in the constructor, so a later screenshot changes neither
 * what this window shows nor what it saves.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using Microsoft.Win32;

namespace DORVOLOR
{
    // Dipanggil btnCapture_Click: tampilkan screenshot terakhir (frame terakhir MainWindow.png) dan simpan sebagai .png
    public partial class CaptureWindow : Window
    {
        private readonly BitmapFrame frame;

        public CaptureWindow()
        {
            InitializeComponent();
            frame = MainWindow.png?.Frames.LastOrDefault();
            imgCapture.Source = frame;
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Before any screenshot exists the image is empty and Save does nothing.
            if (frame == null) return;
            var dlg = new SaveFileDialog
            {
                Filter = "PNG Image (*.png)|*.png",
                FileName = "DORVOLOR_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".png"
            };
            if (dlg.ShowDialog(this) != true) return;

            try
            {
                // encoder hanya bisa Save sekali: pakai encoder baru dengan frame ini
                var encoder = new PngBitmapEncoder();
                encoder.Frames.Add(frame);
                // File.Create replaces an existing file of the chosen name.
                using (var fs = File.Create(dlg.FileName)) encoder.Save(fs);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Gagal menyimpan gambar:\n" + ex.Message, "Capture", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
