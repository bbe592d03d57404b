/*
 * Dialog that turns the checked radio button into a ChargeMode: Auto or Hybrid when that button is
 * checked, otherwise Manual. Manual is also the value read if the dialog closes without OK.
 */
using System.Windows;

namespace DORVOLOR
{
    // Dipanggil btnStart_Click: pilih cara CHARGE ditandai untuk roast ini
    public partial class AutoChargeWindow : Window
    {
        public MainWindow.ChargeMode SelectedMode { get; private set; } = MainWindow.ChargeMode.Manual;

        public AutoChargeWindow()
        {
            InitializeComponent();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (rbAuto.IsChecked == true) SelectedMode = MainWindow.ChargeMode.Auto;
            else if (rbHybrid.IsChecked == true) SelectedMode = MainWindow.ChargeMode.Hybrid;
            else SelectedMode = MainWindow.ChargeMode.Manual;
            // Setting DialogResult closes a dialog shown with ShowDialog and makes that call
            // return true.
            DialogResult = true;
        }
    }
}
