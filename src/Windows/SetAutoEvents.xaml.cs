using System.Windows;

namespace DORVOLOR
{
    // Dipanggil btnAutoEvents_Click: apa yang mengikuti log background (nilai SelAutoEvent di TimerTime_Tick)
    public partial class SetAutoEvents : Window
    {
        private bool bStarted;

        public SetAutoEvents()
        {
            InitializeComponent();
            Closed += (_, __) =>
            {
                if (bStarted || MainWindow.AppWindow == null) return;
                // batal: btnAutoEvents_Click sudah set bAutoEvent = true sebelum dialog tampil
                MainWindow.AppWindow.SelAutoEvent = -1;
                MainWindow.AppWindow.bAutoEvent = false;
            };
        }

        private void btnStart_Click(object sender, RoutedEventArgs e)
        {
            // 1 = BT (PID-BT), 2 = burner + damper, 3 = semua (BT, burner, damper, drum)
            int choice = rbAll.IsChecked == true ? 3 : rbBurnerDamper.IsChecked == true ? 2 : 1;
            bStarted = true;
            MainWindow.AppWindow?.StartAutoEventFromDialog(choice);
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
