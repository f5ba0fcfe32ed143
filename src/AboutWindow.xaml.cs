using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Windows;
using ImagesConverter.Properties;

namespace ImagesConverter
{
    /// <summary>
    /// Interaction logic for AboutWindow.xaml: the product name and the assembly's version.
    /// </summary>
    public partial class AboutWindow : Window
    {
        private CultureInfo culture;

        public AboutWindow()
        {
            InitializeComponent();
            AdjustCulture();
        }

        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void AdjustCulture()
        {
            culture = CultureInfo.CreateSpecificCulture(Settings.Default.appculture);
            ResourceManager rm = new ResourceManager("ImagesConverter.Resources.strings", typeof(AboutWindow).Assembly);

            Assembly assembly = typeof(AboutWindow).Assembly;
            Title = rm.GetString("aboutMenuButton", culture);
            productNameLabel.Content = ((AssemblyProductAttribute)assembly.GetCustomAttributes(typeof(AssemblyProductAttribute), false)[0]).Product;
            versionLabel.Content = string.Format(rm.GetString("versionLabel", culture), assembly.GetName().Version);
            closeButton.Content = rm.GetString("closeButton", culture);
            rm.ReleaseAllResources();
        }
    }
}
