/*
 * Splash window that shows the assembly version and lets startup code update a status line through
 * SetStatus while loading proceeds.
 */
using System.Windows;

namespace DORVOLOR
{
    public partial class SplashScreenWindow : Window
    {
        public SplashScreenWindow()
        {
            InitializeComponent();
            VersionTextBlock.Text = "Version " + GetAppVersion();
        }

        private static string GetAppVersion()
        {
            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            var version = assembly.GetName().Version;
            // Falls back to a fixed version string when the assembly reports none.
            return version != null ? version.ToString() : "10.0.0";
        }

        public void SetStatus(string message)
        {
            StatusTextBlock.Text = message;
        }
    }
}
