/*
 * Lets the user edit the stored application settings and saves them to Properties.Settings only
 * when OK is pressed. AdjustCulture builds the language and theme lists from semicolon-separated
 * settings strings and translates every label through a ResourceManager. InitializeSettings then
 * copies the stored values into the controls and selects list entries by matching item Tags.
 * Picking a theme applies it at once through MainWindow.SetApplicationSkin. Closing without OK
 * reapplies the skin path captured when the window opened.
 */
using System;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Windows.Documents;
using System.Diagnostics;
using System.Globalization;

namespace ImagesConverter {
    /// <summary>
    /// Interaction logic for SettingsWindow.xaml
    /// </summary>
    public partial class SettingsWindow : Window {

        /// <summary>
        /// Skin path read when the window opens, reapplied by Window_Closing so that an unconfirmed
        /// theme preview is undone.
        /// </summary>
        private string currentSkinPath = string.Empty;
        /// <summary>
        /// Set in AdjustCulture before any string lookup, including those in AddLanguage and
        /// AddTheme.
        /// </summary>
        private CultureInfo culture;

        /// <summary>
        /// AdjustCulture must run first because it fills the list boxes that InitializeSettings
        /// selects from. In the other order both lookups would find no items and return -1.
        /// </summary>
        public SettingsWindow() {
            this.InitializeComponent();
            this.AdjustCulture();
            this.InitializeSettings();

            this.languagesListBox.Focus();
        }

        /// <summary>
        /// Saves before setting DialogResult, because setting it closes the window and
        /// Window_Closing then sees true and keeps the previewed skin.
        /// </summary>
        private void okButton_Click(object sender, RoutedEventArgs e) {
            this.SaveSetting();
            this.DialogResult = true;
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e) {
            this.DialogResult = false;
        }

        private void skinListBox_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            // Each item's Tag is the skin path set by AddTheme, so the selected theme is shown as
            // a live preview.
            DockPanel panel = (DockPanel)this.themesListBox.SelectedItem;
            MainWindow.SetApplicationSkin(panel.Tag.ToString());
        }

        private void browseButton_Click(object sender, RoutedEventArgs e) {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog()) {
                // The folder dialog opens at the folder already in the text box.
                dialog.SelectedPath = this.defaultOutputFolderTextBox.Text;
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    this.defaultOutputFolderTextBox.Text = dialog.SelectedPath;
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            // DialogResult is null when the window is closed by its title bar, so that case also
            // restores the starting skin.
            if (this.DialogResult == false || this.DialogResult == null) {
                MainWindow.SetApplicationSkin(this.currentSkinPath);
            }
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e) {
            Process.Start("mailto:translations@mail.example?subject=Images Converter language not available");
        }

        private int GetApplicationSkin() {
            // Linear search for the theme whose Tag equals the stored skin path. A result of -1
            // leaves the list with no selection.
            for (int i = 0; i < this.themesListBox.Items.Count; i++) {
                DockPanel panel = (DockPanel)this.themesListBox.Items[i];
                if (panel.Tag.ToString() == Properties.Settings.Default.skinPath)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Same search for the language whose Tag equals the stored culture name.
        /// </summary>
        private int GetApplicationCulture() {
            for (int i = 0; i < this.languagesListBox.Items.Count; i++) {
                ListBoxItem item = (ListBoxItem)this.languagesListBox.Items[i];
                if (item.Tag.ToString() == Properties.Settings.Default.appculture)
                    return i;
            }
            return -1;
        }

        //---------------------------------------------------
        #region Set languages and themes

        private void InitializeSettings() {
            // Captured before any selection change, so it still holds the skin in use when the
            // window opened.
            this.currentSkinPath = Properties.Settings.Default.skinPath;
            this.closeAppCheckBox.IsChecked = Properties.Settings.Default.closeAppAfterConvertion;
            this.deleteSourceCheckBox.IsChecked = Properties.Settings.Default.deleteSourceFilesAfterConvertion;
            this.showNotifyCheckBox.IsChecked = Properties.Settings.Default.showNotificationIcon;
            this.minimiseAppChekBox.IsChecked = Properties.Settings.Default.minimiseAppWhileConverting;
            this.clearListChekBox.IsChecked = Properties.Settings.Default.clearImagesListAfterConverting;
            this.checkForUpdatesChekBox.IsChecked = Properties.Settings.Default.checkForUpdate;

            // An empty stored folder is shown as an "Exported images" folder beside the
            // executable.
            if (Properties.Settings.Default.defaultOutpuFolder == string.Empty)
                this.defaultOutputFolderTextBox.Text = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Exported images";
            else
                this.defaultOutputFolderTextBox.Text = Properties.Settings.Default.defaultOutpuFolder;

            this.languagesListBox.SelectedIndex = this.GetApplicationCulture();
            this.themesListBox.SelectedIndex = this.GetApplicationSkin();
        }

        private void SaveSetting() {
            Properties.Settings.Default.checkForUpdate = (bool)this.checkForUpdatesChekBox.IsChecked;
            Properties.Settings.Default.showNotificationIcon = (bool)this.showNotifyCheckBox.IsChecked;
            Properties.Settings.Default.deleteSourceFilesAfterConvertion = (bool)this.deleteSourceCheckBox.IsChecked;
            Properties.Settings.Default.closeAppAfterConvertion = (bool)this.closeAppCheckBox.IsChecked;
            Properties.Settings.Default.minimiseAppWhileConverting = (bool)this.minimiseAppChekBox.IsChecked;
            Properties.Settings.Default.clearImagesListAfterConverting = (bool)this.clearListChekBox.IsChecked;

            // A path is stored only if it is rooted and has no extension. For example, "C:\Out" is
            // saved, while "Out" or "C:\Out\a.jpg" keeps the previous value. A folder whose last
            // segment contains a dot also counts as having an extension.
            if (!System.IO.Path.HasExtension(this.defaultOutputFolderTextBox.Text) && System.IO.Path.IsPathRooted(this.defaultOutputFolderTextBox.Text)) {
                Properties.Settings.Default.defaultOutpuFolder = this.defaultOutputFolderTextBox.Text;
            }

            // SelectedIndex is -1 when the stored value matched no entry. In that case the stored
            // value stays unchanged.
            if (this.themesListBox.SelectedIndex > -1) {
                DockPanel panel = (DockPanel)this.themesListBox.SelectedItem;
                Properties.Settings.Default.skinPath = panel.Tag.ToString();
            }

            if (this.languagesListBox.SelectedIndex >-1) {
                ListBoxItem item = (ListBoxItem)this.languagesListBox.SelectedItem;
                Properties.Settings.Default.appculture = item.Tag.ToString();
            }

            // Without Save the changes would last only for the current run.
            Properties.Settings.Default.Save();
        }

        private void AdjustCulture() {

            // A saved culture name that CreateSpecificCulture does not accept throws here.
            this.culture = System.Globalization.CultureInfo.CreateSpecificCulture(Properties.Settings.Default.appculture);
            // Strings are looked up for the chosen culture. ResourceManager falls back to the
            // neutral resources for any string missing there.
            ResourceManager rm = new ResourceManager("ImagesConverter.Resources.strings", typeof(SettingsWindow).Assembly);

            this.Title = rm.GetString("optionMenuButton", culture);

            this.languageTabItem.Header = rm.GetString("languageTabItem", culture);

            //Languages
            string[] languages = Properties.Settings.Default.availableLanguages.Split(';');
            // An entry without a space gives index 0, and Substring(0, -1) then throws
            // ArgumentOutOfRangeException.
            for (int i = 0; i < languages.Length; i++) {
                // The culture tag ends before the space and the name resource starts after it, e.g.
                // "fr-FR strFrench" gives "fr-FR" and "strFrench". The cast to byte wraps if the
                // space lies past position 254.
                byte index = (byte)(languages[i].IndexOf(' ') + 1);
                AddLanguage(this.languagesListBox, rm, languages[i].Substring(0, index - 1), languages[i].Substring(index));
            }
            // The label reuses the translated tab header.
            this.languageLabel.Content = this.languageTabItem.Header + " : ";

            this.appSkinTabItem.Header = rm.GetString("appSkinTabItem", culture);
            this.appSkinLabel.Content = this.appSkinTabItem.Header + " :";

            //Themes
            string[] skins = Properties.Settings.Default.availableThemes.Split(';');
            BrushConverter converter = new BrushConverter();
            for (int i = 0; i < skins.Length; i++) {
                // Each entry splits on single spaces into the skin path (t[0]), a resource name
                // (t[1]) and a brush string (t[2]) such as "#FF336699" or "Red". Fewer than three
                // parts throws IndexOutOfRangeException, and a path containing a space shifts the
                // fields.
                string[] t = skins[i].Split(' ');
                AddTheme(this.themesListBox, rm, t[1], t[0], (Brush)converter.ConvertFromString(t[2]));
            }

            
            this.checkForUpdatesChekBox.Content = rm.GetString("checkForUpdates", culture);
            this.browseButton.Content = rm.GetString("browseButton", culture);           

            this.settingsTabItem.Header = rm.GetString("settingsTabItem", culture);
            this.okButton.Content = rm.GetString("okButton", culture);
            this.cancelButton.Content = rm.GetString("cancelButton", culture);

            this.closeAppCheckBox.Content = rm.GetString("closeAppCheckBox", culture);
            this.showNotifyCheckBox.Content = rm.GetString("showNotifyCheckBox", culture);
            this.deleteSourceCheckBox.Content = rm.GetString("deleteSourceCheckBox", culture);
            this.defaultOutputFolderLabel.Content = rm.GetString("defaultOutputFolderLabel", culture);
            this.minimiseAppChekBox.Content = rm.GetString("minimiseAppChekBox", culture);
            this.clearListChekBox.Content = rm.GetString("clearListChekBox", culture);


            // Builds a translated hyperlink in code so its Click can go to Hyperlink_Click, which
            // opens the default mail client through a mailto URI.
            Run run = new Run(rm.GetString("sendYourLanguageTB", culture));
            Hyperlink hyperlink = new Hyperlink(run);
            hyperlink.Click += new RoutedEventHandler(Hyperlink_Click);
            this.sendYourLanguageTB.Inlines.Add(hyperlink);

            // Runs after every lookup in this method, including those in AddLanguage and AddTheme,
            // which happen earlier in the method.
            rm.ReleaseAllResources();
        }

        /// <summary>
        /// The culture name in Tag is what GetApplicationCulture compares and SaveSetting stores.
        /// Content is only the translated display name.
        /// </summary>
        private void AddLanguage(ListBox listBox, ResourceManager rm, string cult, string lang) {
            ListBoxItem item = new ListBoxItem();
            item.Content = rm.GetString(lang, culture);
            item.Tag = cult;
            listBox.Items.Add(item);
        }

        private void AddTheme(ListBox listBox, ResourceManager rm, string name, string path, Brush b) {
            DockPanel dp = new DockPanel();
            // The Tag is read by the selection handler, GetApplicationSkin and SaveSetting.
            dp.Tag = path;

            Rectangle rectangle = new Rectangle();
            // FindResource throws if no "rectangleStyle" resource is found in the window or
            // application resources.
            rectangle.Style = (Style)this.FindResource("rectangleStyle");
            rectangle.Fill = b;

            Thickness m = new Thickness();
            m.Left = 5;
            m.Bottom = 5;
            TextBlock textBlock = new TextBlock();
            textBlock.Margin = m;
            textBlock.Text = rm.GetString(name, culture);

            // With DockPanel's default left docking and LastChildFill, the colour swatch sits at
            // the left and the text fills the rest.
            dp.Children.Add(rectangle);
            dp.Children.Add(textBlock);
            listBox.Items.Add(dp);
        }


        #endregion

    }
}
