/*
 * Custom entry point that shows splash.jpg, which closes itself once the application has loaded,
 * then initializes and runs the WPF application.
 */
using System;
using System.Windows;

namespace ImagesConverter
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        [STAThread]
        public static void Main()
        {
            var splashScreen = new SplashScreen("splash.jpg");
            splashScreen.Show(true);

            App app = new App();
            app.InitializeComponent();
            app.Run();
        }
    }
}
