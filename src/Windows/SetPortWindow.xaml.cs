/*
 * Lets the user pick a serial port from those the system reports. It preselects the port already
 * in MainWindow's Modbus settings when that port is present, otherwise the first in sorted order.
 * OK writes the choice into SetModbus, saves the full settings set built from MainWindow's current
 * sections through SaveSettings, and closes.
 */
using System;
using System.IO.Ports;
using System.Windows;

namespace DORVOLOR
{
    // Dipanggil btnConnect_Click bila COM port di settings tidak ada
    public partial class SetPortWindow : Window
    {
        public SetPortWindow()
        {
            InitializeComponent();
            string[] ports = SerialPort.GetPortNames();
            Array.Sort(ports);
            lstPorts.ItemsSource = ports;
            if (ports.Length == 0)
            {
                txtInfo.Text = "No COM port found. Connect the roaster's cable and try again.";
                // With no ports, OK stays disabled, so the only way out is Cancel.
                btnOk.IsEnabled = false;
            }
            else
            {
                // Without a MainWindow the null-conditional gives null, IndexOf returns -1 and
                // ports[0] is chosen, so the second AppWindow access runs only when the window
                // exists.
                lstPorts.SelectedItem = Array.IndexOf(ports, MainWindow.AppWindow?.SetModbus.ComPort) >= 0 ? MainWindow.AppWindow.SetModbus.ComPort : ports[0];
            }
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            var app = MainWindow.AppWindow;
            // Nothing happens without a selected port or an open MainWindow.
            if (!(lstPorts.SelectedItem is string port) || app == null) return;

            app.SetModbus.ComPort = port;
            app.SaveSettings(new MainWindow.clsSetAll
            {
                SetMachine = app.SetMachine,
                SetModbus = app.SetModbus,
                SetHttp = app.SetHttp,
                SetInputs = app.SetInputs,
                SetExtraInputs = app.SetExtraInputs,
                SetButtons = app.SetButtons,
                SetAnaWrites = app.SetAnaWrites,
                SetDigWrites = app.SetDigWrites,
                SetRoastPref = app.SetRoastPref,
                Set_AiPredict = app.Set_AiPredict,
                Set_BlinkBtn = app.Set_BlinkBtn,
                Set_PredCursor = app.Set_PredCursor,
                Set_Buzzer = app.Set_Buzzer,
                Set_Warning = app.Set_Warning,
                Set_Buzz_Status = app.Set_Buzz_Status,
                Set_Warn_Status = app.Set_Warn_Status
            });
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
