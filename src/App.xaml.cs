/*
 * Starts the program by showing a splash window and yielding once so it can render, then opening
 * Home and closing the splash; closing Home shuts the application down. SetTheme recolours every
 * open MainWindow with the two brushes, swapping them between background and foreground for dark
 * and light.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using MaterialDesignThemes.Wpf;

namespace DORVOLOR
{
    public partial class App : Application
    {
        // Sama dengan bDark / bLight di MainWindow
        private readonly SolidColorBrush bLight = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFFAFAFA");
        private readonly SolidColorBrush bDark = (SolidColorBrush)new BrushConverter().ConvertFrom("#FF303030");

        protected override async void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            var splash = new SplashScreenWindow();
            splash.Show();
            splash.SetStatus("Opening Home...");
            await Dispatcher.Yield(DispatcherPriority.Background); // biar splash sempat tampil

            var home = new Home();
            // Shutdown ends the application, so any other tool windows still open are closed along
            // with Home.
            home.Closed += (_, __) => Shutdown(); // menutup Home = keluar program
            home.Show();
            splash.Close();
        }

        public void SetTheme(BaseTheme theme)
        {
            var back = theme == BaseTheme.Dark ? bDark : bLight;
            var fore = theme == BaseTheme.Dark ? bLight : bDark;
            foreach (Window win in Windows)
            {
                if (!(win is MainWindow)) continue; // hanya Roast Log yang mengikuti tema; jendela lain tetap terang
                win.Background = back;
                win.Foreground = fore;
            }
        }
    }
}
