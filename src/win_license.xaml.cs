/*
 * Shows the open-source licenses window with the executing assembly's version appended to a
 * product label, and opens hyperlinks from its content in the default browser.
 */
using System;
using System.Windows;
using System.Windows.Navigation;
using System.Diagnostics;
using System.Reflection;

namespace DORVOLOR
{
    public partial class OpenSourceLicensesWindow : Window
    {
        public OpenSourceLicensesWindow()
        {
            InitializeComponent();
            VersionText.Text = "DORVOLOR Ai+ " + GetVersionText();
        }

        private static string GetVersionText()
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            Version v = assembly.GetName().Version;
            // A null version gives an empty suffix, which leaves the label with a trailing space.
            if (v == null) return string.Empty;
            return $"v{v}";
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                // Open the URL in the default browser
                Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            }
            catch { }
            // The event is marked handled even when launching fails, because the catch swallows
            // the error, so the window does not try to navigate by itself.
            e.Handled = true;
        }
    }
}
