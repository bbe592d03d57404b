/*
 * Home menu: each button brings up one tool window through ShowWindow. ShowWindow reuses an open
 * window of that type or creates one, restores it if minimized and activates it. An error while
 * creating or showing the window appears in a message box titled with the tool's name instead of
 * propagating.
 */
using System;
using System.Linq;
using System.Windows;

namespace DORVOLOR
{
    public partial class Home : Window
    {
        public Home()
        {
            InitializeComponent();
        }

        // Pakai instance yang sudah terbuka, kalau belum ada buat baru
        private static void ShowWindow<T>(string title) where T : Window, new()
        {
            try
            {
                // Application.Current.Windows holds only windows still open, so a closed one is
                // replaced by a new instance; the new() constraint requires every window type here
                // to have a public parameterless constructor.
                var win = Application.Current.Windows.OfType<T>().FirstOrDefault() ?? new T();
                win.Show();
                if (win.WindowState == WindowState.Minimized) win.WindowState = WindowState.Normal;
                win.Activate();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Gagal membuka " + title + ":\n" + ex.Message,
                                title,
                                MessageBoxButton.OK,
                                MessageBoxImage.Error);
            }
        }

        private void btnRoastLog_Click(object sender, RoutedEventArgs e) => ShowWindow<MainWindow>("Roast Log");
        private void btnInventory_Click(object sender, RoutedEventArgs e) => ShowWindow<InventoryWindow>("Inventory");
        private void btnComparator_Click(object sender, RoutedEventArgs e) => ShowWindow<comparatorWindow>("Comparator");
        private void btnExport_Click(object sender, RoutedEventArgs e) => ShowWindow<ExportWindow>("Export");
        private void btnCupping_Click(object sender, RoutedEventArgs e) => ShowWindow<Cupping>("Cupping Note");
        private void btnFlavorWheel_Click(object sender, RoutedEventArgs e) => ShowWindow<CoffeeFlavorWheel>("Coffee Flavor Wheel");
        private void btnConvert_Click(object sender, RoutedEventArgs e) => ShowWindow<ConvertWindow>("Convert");
        private void btnPricelist_Click(object sender, RoutedEventArgs e) => ShowWindow<Pricelist>("Pricelist");
        private void btnFirmware_Click(object sender, RoutedEventArgs e) => ShowWindow<Firmware>("Update Firmware");
        private void btnLicenses_Click(object sender, RoutedEventArgs e) => ShowWindow<OpenSourceLicensesWindow>("Open Source Licenses");
    }
}
