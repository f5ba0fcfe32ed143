using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Resources;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using WinForms = System.Windows.Forms;
using System.Xml;

#pragma warning disable 1591
namespace ImagesConverter
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The icon shown in the notification area
        /// </summary>
        private WinForms.NotifyIcon notifyIcon = new WinForms.NotifyIcon();
        private ConversionSettings conversionSettings;

        private ObservableCollection<Photo> _imagesCollection;
        public ObservableCollection<Photo> ImagesCollection
        {
            get { return _imagesCollection; }
        }

        /// <summary>
        /// Culture used to get current language
        /// </summary>
        private CultureInfo culture;

        /// <summary>
        /// This bitmap is used when thumbnail photo is not available
        /// </summary>
        private System.Windows.Media.Imaging.BitmapSource noImageAvailble;

        private WindowState previousWindowsState;

        /// <summary>
        /// Used to localize the application
        /// </summary>
        private ResourceManager rm;

        private ContextMenu imagesListBoxContextMenu;


        /// <summary>
        /// Initialize MainWindow.
        /// </summary>
        public MainWindow()
        {
            // Clears the per-user "Images Converter" folder under ApplicationData left from an
            // earlier run. It runs again in Window_Closing.
            DeleteTemporaryFolder();

            //load user usable skin
            SetApplicationSkin(Properties.Settings.Default.skinPath);

            InitializeComponent();

            // The shared context menu is fetched once so its items can be localized and enabled or
            // disabled by index later.
            imagesListBoxContextMenu = (ContextMenu)Resources["ItemContextMenu"];

            //monitor Window statechanged
            previousWindowsState = WindowState;

            _imagesCollection = new ObservableCollection<Photo>();
            imagesListBox.ItemsSource = _imagesCollection;

            // Must follow InitializeComponent and the context-menu lookup, because it writes to
            // named controls and to imagesListBoxContextMenu.
            AdjustCulture();

            // ShowNotifyIcon uses the culture set by AdjustCulture, so the call must come after
            // it.
            if (Properties.Settings.Default.showNotificationIcon)
            {
                ShowNotifyIcon();
            }

            // The zoom slider drives thumbnail width, height and caption width through bindings in
            // the item template. Its range is 50 to 300.
            zoomSlider.Value = Properties.Settings.Default.zoomValue;
        }

        /// <summary>
        /// Check if there is new application version exit.
        /// </summary>
        private void CheckForNewUpdates()
        {
            Version latestVersion = GetLatestVersion();
            Version currentVersion = GetCurrentVersion();

            //The latest publish application version is greater than current application version
            if (currentVersion.CompareTo(latestVersion) < 0)
            {
                // This runs on the background thread started in Window_Loaded. The message box
                // must be marshalled to the UI thread through the Dispatcher.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.SendOrPostCallback(
                    delegate(object e)
                    {
                        if (MessageBox.Show(rm.GetString("newVersionavailableMessage", culture),
                        rm.GetString("newVersionavailableMessageCaption", culture),
                        MessageBoxButton.OKCancel,
                        MessageBoxImage.Question) == MessageBoxResult.OK)
                        {
                            Process.Start("http://www.imagesconverter.example");
                        }
                    }), null);
            }
        }

        /// <summary>
        /// Get current application version.
        /// </summary>
        /// <returns>current application version</returns>
        private Version GetCurrentVersion()
        {
            return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
        }

        /// <summary>
        /// Get latest application version
        /// </summary>
        /// <returns>latest publish application version</returns>
        private Version GetLatestVersion()
        {
            XmlTextReader reader = null;
            try
            {
                string strLoc = "http://updates.imagesconverter.example/Application Version.xml";

                reader = new XmlTextReader(strLoc);
                // Prohibiting DTDs means a document containing a DOCTYPE throws here. That lands
                // in the catch, and the method returns null.
                reader.DtdProcessing = DtdProcessing.Prohibit;

                reader.MoveToContent();
                string elementName = "";
                // Only a document whose root element is "ImagesConverter" is read. The first text
                // node directly under an element named "Version" is parsed, and any other shape
                // returns null.
                if ((reader.NodeType == XmlNodeType.Element) &&
                    (reader.Name == "ImagesConverter"))
                {
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                            elementName = reader.Name;
                        else
                        {
                            if ((reader.NodeType == XmlNodeType.Text) && (reader.HasValue) && elementName == "Version")
                            {
                                // A malformed version string throws here. It is swallowed by the
                                // catch below, so the update check quietly does nothing.
                                Version latestVersion = new Version(reader.Value);
                                reader.Close();
                                return latestVersion;
                            }
                        }

                    }
                }
            }
            catch (Exception)
            {

            }
            finally
            {
                // Closes the reader and its stream on every path, not only after a version is read.
                reader?.Close();
            }
            return null;
        }

        /// <summary>
        /// Event handler for System.Windows.FrameworkElement.Loaded event of the System.Windows.Window.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //check if application run on Windows Vista or higher
            if (Environment.OSVersion.Version.Major >= 6)
            {
                mainMenu.Background = System.Windows.Media.Brushes.Transparent;
                //load aero on MainWindow with thickness (0, 23, 0, 0)
                AeroForms.ApplyAero(this, new Thickness(0, 23, 0, 0));
            }

            if (Properties.Settings.Default.checkForUpdate)
            {
                //check if there is updates in other thread
                ThreadStart checkForNewUpdatesStart = new ThreadStart(delegate { CheckForNewUpdates(); });
                // Runs off the UI thread so a slow or unreachable network does not block startup.
                new Thread(checkForNewUpdatesStart).Start();
            }
        }

        /// <summary>
        /// used to add images.
        /// </summary>
        private void addButton_Click(object sender, RoutedEventArgs e)
        {
            AddImages();
        }

        /// <summary>
        /// This handler is used to select one image or more to be converted.
        /// </summary>
        private void AddImages()
        {
            using (WinForms.OpenFileDialog dialog = new WinForms.OpenFileDialog())
            {
                dialog.Filter = rm.GetString("openFileDialogFilter", culture);
                dialog.FilterIndex = 1;
                dialog.Multiselect = true;

                if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;

                //Start Images adder
                Addimages add = new Addimages(dialog.FileNames, _imagesCollection)
                {
                    Title = "",
                    Icon = Icon,
                    Owner = this,
                };

                //if some images have been added correctly
                if (add.ShowDialog() == true && (bool)add.DialogResult)
                {
                    //images added correctly
                    for (int i = 0; i < add.ImagesToAdd.Count; i++)
                        _imagesCollection.Add(add.ImagesToAdd[i]);
                    // Selects the first image, not the newly added ones, so the details panel
                    // always shows a valid item. When it was already selected no SelectionChanged
                    // comes, so Down and Bottom are set here for the longer list.
                    imagesListBox.SelectedIndex = 0;
                    SetUpDownButtonsEnability(imagesListBox.SelectedIndex);
                }
                // Runs whether or not the dialog succeeded, so buttons match the list even after a
                // cancel.
                SetButtonsEnabilty(imagesListBox.Items.Count > 0);
            }

        }

        /// <summary>
        /// Event handler for System.Windows.Controls.Button.Click event of the add directory button.
        /// </summary>
        private void adddirectoryToolbarButton_Click(object sender, RoutedEventArgs e)
        {
            AddDirectoryImages();
        }

        /// <summary>
        /// Add directory images into images list
        /// </summary>
        private void AddDirectoryImages()
        {
            using (System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                dialog.RootFolder = Environment.SpecialFolder.Desktop;

                if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;

                // Only the top folder is scanned, not subfolders. Files that
                // ConversionTools.IsSupportedFile rejects are left out.
                string[] directoryImages = GetDirectoryImages(dialog.SelectedPath);
                //Start Images adder
                Addimages add = new Addimages(directoryImages, _imagesCollection)
                {
                    Title = "",
                    Icon = Icon,
                    Owner = this,
                };

                //if some images have been added correctly
                if (add.ShowDialog() == true && (bool)add.DialogResult)
                {
                    //images added correctly
                    for (int i = 0; i < add.ImagesToAdd.Count; i++)
                        _imagesCollection.Add(add.ImagesToAdd[i]);
                    imagesListBox.SelectedIndex = 0;
                    SetUpDownButtonsEnability(imagesListBox.SelectedIndex);
                }
                SetButtonsEnabilty(imagesListBox.Items.Count > 0);
            }
        }

        /// <summary>
        /// Get Images file name from directory path.
        /// </summary>
        /// <param name="directoryPath">Directory path.</param>
        /// <returns>Images file name.</returns>
        private string[] GetDirectoryImages(string directoryPath)
        {
            string[] files = Directory.GetFiles(directoryPath);

            string[] images = GetImages(files);

            return images;
        }

        /// <summary>
        /// Get images file name from string array.
        /// </summary>
        /// <param name="files">Files names</param>
        /// <returns>Images file name.</returns>
        private string[] GetImages(string[] files)
        {
            Collection<string> collection = new Collection<string>();
            foreach (string file in files)
            {
                if (ConversionTools.IsSupportedFile(file))
                {
                    collection.Add(file);
                }
            }

            string[] array = new string[collection.Count];
            collection.CopyTo(array, 0);
            return array;
        }

        /// <summary>
        /// used to close the application
        /// </summary>
        private void exitButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// used to delete all images
        /// </summary>
        private void deleteAllButton_Click(object sender, RoutedEventArgs e)
        {
            _imagesCollection.Clear();
            SetButtonsEnabilty(false);
        }

        /// <summary>
        /// used to delete selected image.
        /// </summary>
        private void deleteButton_Click(object sender, RoutedEventArgs e)
        {
            // The index is captured before removal because RemoveAt changes SelectedIndex. With
            // nothing selected, RemoveAt(-1) throws, so callers rely on Remove being enabled only
            // while an item exists.
            int selected = imagesListBox.SelectedIndex;
            _imagesCollection.RemoveAt(imagesListBox.SelectedIndex);
            if (selected > 0)
            {
                // After removal the previous item is selected. When the first item was removed,
                // the new first item takes index 0, and on an empty list SelectedIndex stays -1.
                imagesListBox.SelectedIndex = selected - 1;
            }
            else
            {
                imagesListBox.SelectedIndex = selected;

            }

            //no more images so disabled convert, delete and delete all buttons.
            if (imagesListBox.SelectedIndex < 0)
            {
                SetButtonsEnabilty(false);
            }
        }

        /// <summary>
        /// This handler is used to start the converting.
        /// </summary>
        private void convertButton_Click(object sender, RoutedEventArgs e)
        {
            ConversionWindow window;
            // With no advanced settings chosen, fresh settings are built from the combo box's
            // current format on each conversion.
            if (conversionSettings == null)
            {
                window = new ConversionWindow(new ConversionSettings(GetOutputFormat()), _imagesCollection)
                {
                    Icon = Icon,
                    Title = convertButton.Content.ToString(),
                    Owner = this,
                };
            }
            else
            {
                window = new ConversionWindow(conversionSettings, _imagesCollection)
                {
                    Icon = Icon,
                    Title = convertButton.Content.ToString(),
                    Owner = this,
                };
            }
            //start converting
            window.ShowDialog();

        }

        private void imagesListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            OpenSelectedFile();
        }

        /// <summary>
        /// This handler is used to show the MainWindow options.
        /// </summary>
        private void optionMenuItem_Click(object sender, RoutedEventArgs e)
        {
            //Save selcted index
            var selected = imagesListBox.SelectedIndex;
            //Start option window
            SettingsWindow option = new SettingsWindow();
            //Check if the language or the notification icon have been changed
            if (option.ShowDialog() == true && (bool)option.DialogResult)
            {
                AdjustCulture();
                if (Properties.Settings.Default.showNotificationIcon)
                {
                    ShowNotifyIcon();
                }
                else
                {
                    notifyIcon.Visible = false;
                }

            }
            //set Selected images again
            imagesListBox.SelectedIndex = selected;
            // The handler is called directly with nulls. AdjustCulture may have changed label
            // text, and re-selecting the same index would not raise SelectionChanged.
            imagesListBox_SelectionChanged(null, null);

        }

        /// <summary>
        /// This handler is used to the about message.
        /// </summary>
        private void aboutMenuItem_Click(object sender, RoutedEventArgs e)
        {
            //Start about window
            AboutWindow about = new AboutWindow();
            about.ShowDialog();

        }

        /// <summary>
        /// This handler is used to open the folder of the selected image.
        /// </summary>
        private void openFolderToolbarButton_Click(object sender, RoutedEventArgs e)
        {
            if (imagesListBox.SelectedIndex != -1)
                if (File.Exists(ImagesCollection[imagesListBox.SelectedIndex].PhotoPath))
                    Process.Start("explorer.exe", @"/select, " + ImagesCollection[imagesListBox.SelectedIndex].PhotoPath);
        }

        /// <summary>
        /// This handler is used to open selected image.
        /// </summary>
        private void openMenuItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            OpenSelectedFile();
        }

        /// <summary>
        /// This handler is used to open folder of selected image.
        /// </summary>
        private void openFolderMenuItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Menu handlers reuse the toolbar handlers with null arguments, so those handlers must
            // not touch sender or e.
            openFolderToolbarButton_Click(null, null);
        }

        /// <summary>
        /// This handler is used to preview converted images.
        /// </summary>
        private void previewConvertedImages_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            previewToolbarButton_Click(null, null);
        }

        /// <summary>
        /// This handler is used to move selected image up.
        /// </summary>
        private void upMenuItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            upToolbarButton_Click(null, null);
        }

        /// <summary>
        /// This handler is used to move selected image down.
        /// </summary>
        private void downMenuItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            downToolbarButton_Click(null, null);
        }

        /// <summary>
        /// This handler is used to set selected image to the top of the images list.
        /// </summary>
        private void totheTopMenuItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            topToolbarButton_Click(null, null);
            // Focus returns to the list after a context-menu action so keyboard navigation
            // continues from the moved item.
            imagesListBox.Focus();
        }

        /// <summary>
        /// This handler is used to set selected images to the bottom of the images list.
        /// </summary>
        private void toTheDownMenuItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            bottomToolbarButton_Click(null, null);
            imagesListBox.Focus();
        }

        /// <summary>
        /// This handler is used to remove selected image.
        /// </summary>
        private void removeMenuItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            deleteButton_Click(null, null);
            imagesListBox.Focus();
        }

        /// <summary>
        /// This handler is used to preview converted images.
        /// </summary>
        private void previewToolbarButton_Click(object sender, RoutedEventArgs e)
        {
            PreviewImagesWindow preview;
            if (conversionSettings == null)
            {
                preview = new PreviewImagesWindow(new ConversionSettings(GetOutputFormat()), _imagesCollection, imagesListBox.SelectedIndex)
                {
                    Icon = Icon,
                    Title = previewToolbarButton.ToolTip.ToString(),
                };
            }
            else
            {
                preview = new PreviewImagesWindow(conversionSettings, _imagesCollection, imagesListBox.SelectedIndex)
                {
                    Icon = Icon,
                    Title = previewToolbarButton.ToolTip.ToString(),
                };
            }

            preview.ShowDialog();
        }

        /// <summary>
        /// This handler is used to refresh images Details when index of selected images has been changed.
        /// </summary>
        private void imagesListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (imagesListBox.SelectedIndex > -1)
            {
                try
                {
                    // Failures here, such as a missing thumbnail file, are ignored. The labels may
                    // already hold the new item's partial values.
                    GetImageDetails(imagesListBox.SelectedIndex);
                }
                catch (Exception)
                {

                }
            }
            else
            {
                // Details are cleared only when the list is empty. A momentary -1 during
                // reordering keeps the previous details.
                if (imagesListBox.Items.Count == 0)
                {
                    ClearDetails();
                }
            }

            SetUpDownButtonsEnability(imagesListBox.SelectedIndex);
        }

        /// <summary>
        /// Set Up and Down menu items Enability.
        /// </summary>
        /// <param name="index"></param>
        private void SetUpDownButtonsEnability(int index)
        {
            //if images index is zero then disabled the up menu item
            bool enabled = index > 0;
            // Context-menu indexes count separators: 0 open, 1 open folder, 3 preview, 5 up, 6
            // down, 8 top, 9 bottom, 11 remove. Adding or removing an entry in ItemContextMenu
            // shifts these, and the cast in GetMenuItem then throws on a Separator.
            MenuItem item = GetMenuItem(imagesListBoxContextMenu, 5);
            item.IsEnabled = enabled;

            item = GetMenuItem(imagesListBoxContextMenu, 8);
            item.IsEnabled = enabled;

            topToolbarButton.IsEnabled = upToolbarButton.IsEnabled = enabled;


            //if images index is at the end of images list then disabled the dowm menu item
            enabled = index + 1 < _imagesCollection.Count;
            item = GetMenuItem(imagesListBoxContextMenu, 6);
            item.IsEnabled = enabled;

            item = GetMenuItem(imagesListBoxContextMenu, 9);
            item.IsEnabled = enabled;

            bottomToolbarButton.IsEnabled = downToolbarButton.IsEnabled = enabled;


        }

        /// <summary>
        /// This handler is used to set Advanced Options to options rather than default options
        /// </summary>
        private void advancedOptionsButton_Click(object sender, RoutedEventArgs e)
        {
            AdvancedOptionsWindow window;
            // Index 5 is the extra "advanced options" entry appended after the five fixed formats,
            // BMP through TIFF. It exists only while custom settings are active, so an existing
            // conversionSettings is passed back in for editing.
            if (imageFormatComboBox.SelectedIndex == 5)
            {
                window = new AdvancedOptionsWindow(conversionSettings, _imagesCollection);
            }
            else
                window = new AdvancedOptionsWindow(_imagesCollection);

            window.Icon = Icon;

            if (window.ShowDialog() == true && (bool)window.DialogResult)
            {
                // The returned settings replace the format-based defaults. convertButton_Click and
                // previewToolbarButton_Click use them whenever conversionSettings is not null.
                conversionSettings = window.ConversionSettings;

                //advanced option has not been shown before so select advanced options in output format list box
                if (imageFormatComboBox.SelectedIndex != 5)
                {
                    ComboBoxItem item = new ComboBoxItem { Content = advancedOptionsButton.Content };
                    imageFormatComboBox.Items.Add(item);
                    // Selecting index 5 raises imageFormatComboBox_SelectionChanged. The entry
                    // survives because the handler removes it only when index 5 is not selected.
                    imageFormatComboBox.SelectedIndex = 5;
                }
            }
        }

        /// <summary>
        /// This handler is used to restore Advanced Options to default options
        /// </summary>
        private void imageFormatComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //If advanced option has been selected before and now user change mind
            //so restore advanced option to default options
            if (imageFormatComboBox.Items.Count == 6 && imageFormatComboBox.SelectedIndex != 5)
            {
                imageFormatComboBox.Items.RemoveAt(5);
                conversionSettings = null;
            }
        }

        /// <summary>
        /// This handler is used to send feedback through default E-mail program.
        /// </summary>
        private void sendFeedbackMenuItem_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("mailto:feedback@imagesconverter.example?subject=Images Converter Feedback");
        }

        /// <summary>
        /// This handler is used to launch home page of the application.
        /// </summary>
        private void homePageMenuItem_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("http://www.imagesconverter.example/");
        }

        /// <summary>
        /// This handler cleans up the notify icon and temporary folder and saves the settings when the application closes.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            DeleteTemporaryFolder();

            // The slider range 50 to 300 keeps the value non-negative, so the uint cast is safe
            // from wraparound. Fractions are truncated, for example 120.7 is stored as 120.
            Properties.Settings.Default.zoomValue = (uint)zoomSlider.Value;

            notifyIcon.Visible = false;
            // The tray icon is hidden and disposed explicitly. Otherwise a NotifyIcon can linger
            // in the tray after the process exits.
            notifyIcon.Dispose();
            notifyIcon = null;
            rm.ReleaseAllResources();

            // Save comes last so the zoom value written above is persisted.
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// This handler is used to close the applcation.
        /// </summary>
        private void miClose_Click(object sender, EventArgs e)
        {
            System.Windows.Application.Current.Shutdown();
        }

        /// <summary>
        /// This handler is used to add images.
        /// </summary>
        private void miOpen_Click(object sender, EventArgs e)
        {
            AddImages();
        }

        /// <summary>
        /// This handler is used to show Images Converter MainWindow.
        /// </summary>
        private void notifyIcon_Click(object sender, EventArgs e)
        {
            WindowState = previousWindowsState;
        }

        /// <summary>
        /// Event indicate state of the MainWindow has been changed.
        /// </summary>
        private void Window_StateChanged(object sender, EventArgs e)
        {
            if (WindowState != WindowState.Minimized)
            {
                // A minimized state is never recorded, so a tray click restores the last normal or
                // maximized state.
                previousWindowsState = WindowState;
            }

            // The taskbar button is hidden only while minimized with the tray icon enabled. The
            // window is then reachable through the tray icon, whose click restores
            // previousWindowsState.
            ShowInTaskbar = !(WindowState == WindowState.Minimized) || !Properties.Settings.Default.showNotificationIcon;
        }

        /// <summary>
        /// Event handler used to move selected image up
        /// </summary>
        private void upToolbarButton_Click(object sender, RoutedEventArgs e)
        {
            int index = imagesListBox.SelectedIndex;
            var photo = _imagesCollection[index];
            _imagesCollection.RemoveAt(index);
            // The item is removed and reinserted one place earlier. Callers must ensure the index
            // is above 0, which SetUpDownButtonsEnability does by disabling Up at the top.
            _imagesCollection.Insert(index -= 1, photo);
            imagesListBox.SelectedIndex = index;
        }

        /// <summary>
        /// Event handler used to move selected image down
        /// </summary>
        private void downToolbarButton_Click(object sender, RoutedEventArgs e)
        {
            int index = imagesListBox.SelectedIndex;
            var photo = _imagesCollection[index];
            _imagesCollection.RemoveAt(index);
            // Valid only when another item follows the selection. Down is disabled at the last
            // item by SetUpDownButtonsEnability.
            _imagesCollection.Insert(index += 1, photo);
            imagesListBox.SelectedIndex = index;
        }

        /// <summary>
        /// Event handler used to move selected image to the top of the image list.
        /// </summary>
        private void topToolbarButton_Click(object sender, RoutedEventArgs e)
        {
            // The item is read before RemoveAt. After removal, SelectedIndex no longer refers to
            // it.
            var select = _imagesCollection[imagesListBox.SelectedIndex];
            _imagesCollection.RemoveAt(imagesListBox.SelectedIndex);
            _imagesCollection.Insert(0, select);
            imagesListBox.SelectedIndex = 0;
        }

        /// <summary>
        /// Event handler used to move selected image to the bottom of the image list. 
        /// </summary>
        private void bottomToolbarButton_Click(object sender, RoutedEventArgs e)
        {
            var select = _imagesCollection[imagesListBox.SelectedIndex];
            _imagesCollection.RemoveAt(imagesListBox.SelectedIndex);
            _imagesCollection.Add(select);
            imagesListBox.SelectedIndex = _imagesCollection.Count - 1;
        }

        /// <summary>
        /// Open selected file in default editor.
        /// </summary>
        private void OpenSelectedFile()
        {
            if (imagesListBox.SelectedIndex != -1)
                if (File.Exists(_imagesCollection[imagesListBox.SelectedIndex].PhotoPath))
                    Process.Start(_imagesCollection[imagesListBox.SelectedIndex].PhotoPath);
        }

        /// <summary>
        /// Adjust application Language.
        /// </summary>
        private void AdjustCulture()
        {
            // The culture always comes from the saved appculture setting. CreateSpecificCulture
            // maps a neutral name to a specific culture.
            culture = CultureInfo.CreateSpecificCulture(Properties.Settings.Default.appculture);

            rm = new ResourceManager("ImagesConverter.Resources.strings", typeof(MainWindow).Assembly);

            var item = GetMenuItem(imagesListBoxContextMenu, 0);
            item.Header = rm.GetString("openFile", culture);

            item = GetMenuItem(imagesListBoxContextMenu, 3);
            item.Header = rm.GetString("previewConvertedImages", culture);

            exitToolbarButton.ToolTip = exitMenuItem.Header = exitButton.Content = rm.GetString("exitButton", culture);

            detailsGroupBox.Header = rm.GetString("detailsGroupBox", culture);

            item = GetMenuItem(imagesListBoxContextMenu, 11);
            item.Header = removeToolbarButton.ToolTip = deleteMenuItem.Header = rm.GetString("deleteButton", culture);

            deleteAllToolbarButton.ToolTip = deleteAllMenuItem.Header = rm.GetString("deleteAllButton", culture);

            addToolbarButton.ToolTip = addMenuItem.Header = rm.GetString("addButton", culture);

            advancedOptionsButton.Content = rm.GetString("advancedOptionsButton", culture);
            convertButton.Content = rm.GetString("convertButton", culture);

            convertLabel.Content = rm.GetString("convertLabel", culture);

            fileMenuItem.Header = rm.GetString("fileMenuButton", culture);
            toolsMenuItem.Header = rm.GetString("toolsMenuButton", culture);

            optionsToolbarButton.ToolTip = optionMenuItem.Header = rm.GetString("optionMenuButton", culture);

            previewToolbarButton.ToolTip = rm.GetString("previewButton", culture);

            item = GetMenuItem(imagesListBoxContextMenu, 1);
            item.Header = openFolderToolbarButton.ToolTip = rm.GetString("openFolderButton", culture);

            helpMenuItem.Header = rm.GetString("helpMenuButton", culture);
            homePageMenuItem.Header = rm.GetString("homePageMenuItem", culture);
            aboutToolbarButton.ToolTip = aboutMenuItem.Header = rm.GetString("aboutMenuButton", culture);


            item = GetMenuItem(imagesListBoxContextMenu, 8);
            item.Header = topToolbarButton.ToolTip = rm.GetString("topofList", culture);

            item = GetMenuItem(imagesListBoxContextMenu, 9);
            item.Header = bottomToolbarButton.ToolTip = rm.GetString("bottomofList", culture);

            adddirectoryToolbarButton.ToolTip = rm.GetString("addFolder", culture);
            sendFeedbackMenuItem.Header = rm.GetString("sendFeedbackMenuItem", culture);
            imageTakenDateLabel.Content = rm.GetString("imageTakenDateLabel", culture);
            imageHeightLabel.Content = rm.GetString("heightLabel", culture);
            imageWidthLabel.Content = rm.GetString("widthLabel", culture);
            item = GetMenuItem(imagesListBoxContextMenu, 5);
            item.Header = upToolbarButton.ToolTip = rm.GetString("upToolbarButton", culture);
            item = GetMenuItem(imagesListBoxContextMenu, 6);
            item.Header = downToolbarButton.ToolTip = rm.GetString("downToolbarButton", culture);

            // The placeholder bitmap is rebuilt on every language change, so its caption matches
            // the current culture.
            noImageAvailble = ConversionTools.GetNoImageAvailbleBitmap(rm.GetString("noImageAvailble", culture));
            thumbnailImage.Source = noImageAvailble;

            ContentControl label = (ContentControl)FindResource("createdDateLabel");
            label.Content = rm.GetString("createdDateLabel", culture);

            label = (ContentControl)FindResource("modifiedDateLabel");
            label.Content = rm.GetString("modifiedDateLabel", culture);
            imageSizeLabel.Content = rm.GetString("sizeLabel", culture);
            imageNameLabel.Content = rm.GetString("nameLabel", culture);
            imageSourceLabel.Content = rm.GetString("imagePath", culture);
            imageFormatLabel.Content = rm.GetString("imageFormat", culture);
        }

        /// <summary>
        /// Get MenuItem from ContextMenu using index.
        /// </summary>
        /// <param name="cm">Context menu.</param>
        /// <param name="i">Index.</param>
        /// <returns>MenuItem</returns>
        private MenuItem GetMenuItem(ContextMenu cm, byte i)
        {
            // The cast throws InvalidCastException if the index lands on a Separator, so callers
            // must pass only the menu-item positions listed in SetUpDownButtonsEnability.
            return (MenuItem)cm.Items[i];
        }

        /// <summary>
        /// Delete Images Converter folder in the application data.
        /// </summary>
        private void DeleteTemporaryFolder()
        {
            string folder = string.Format("{0}\\Images Converter\\", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));

            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
        }

        /// <summary>
        /// Clear details when image list become empty
        /// </summary>
        private void ClearDetails()
        {
            imageSourceValueLabel.Content = imageSizeValueLabel.Content = imageTakenDateValueLabel.Content = imageNameValueLabel.Content = imageFormatValueLabel.Content = imageWidthValueLabel.Content = imageHeightValueLabel.Content = "none";
            thumbnailImage.Source = noImageAvailble;
            detailsGroupBox.IsEnabled = false;
        }

        /// <summary>
        /// Get Images details and set it.
        /// </summary>
        /// <param name="imageIndex">Selected Image Index.</param>
        private void GetImageDetails(int imageIndex)
        {
            detailsGroupBox.IsEnabled = true;
            imageSourceValueLabel.Content = _imagesCollection[imageIndex].PhotoPath;
            imageNameValueLabel.Content = _imagesCollection[imageIndex].PhotoName;
            imageFormatValueLabel.Content = _imagesCollection[imageIndex].PhotoFormat;
            imageHeightValueLabel.Content = _imagesCollection[imageIndex].PhotoHeight;
            imageSizeValueLabel.Content = _imagesCollection[imageIndex].PhotoSize;
            imageWidthValueLabel.Content = _imagesCollection[imageIndex].PhotoWidth;
            imageTakenDateValueLabel.Content = _imagesCollection[imageIndex].PhotoTakenDateTime;
            // "none" is the marker for a missing taken date. That row is then greyed out.
            imageTakenDateLabel.IsEnabled = imageTakenDateValueLabel.IsEnabled = _imagesCollection[imageIndex].PhotoTakenDateTime != "none";

            // The thumbnail is read into memory so the file is not held open by the decoder.
            byte[] buffer = File.ReadAllBytes(_imagesCollection[imageIndex].ThumbnailPhotoPath);

            MemoryStream stream = new MemoryStream(buffer);

            BitmapImage image = new BitmapImage();

            image.BeginInit();
            image.StreamSource = stream;
            image.EndInit();
            thumbnailImage.Source = image;
        }

        /// <summary>
        /// Set buttons enability.
        /// </summary>
        /// <param name="enable">True or false</param>
        private void SetButtonsEnabilty(bool enable)
        {
            deleteMenuItem.IsEnabled = deleteAllMenuItem.IsEnabled = convertButton.IsEnabled = previewToolbarButton.IsEnabled = openFolderToolbarButton.IsEnabled = removeToolbarButton.IsEnabled = deleteAllToolbarButton.IsEnabled = enable;
        }

        /// <summary>
        /// Show notification icon.
        /// </summary>
        private void ShowNotifyIcon()
        {
            // The ResourceManager is recreated here because this can be called from the settings
            // dialog after a language change.
            rm = new ResourceManager("ImagesConverter.Resources.strings", typeof(MainWindow).Assembly);

            notifyIcon.BalloonTipText = Title;
            notifyIcon.Text = Title;
            // The icon is loaded from a path relative to the current working directory, not the
            // executable's folder.
            notifyIcon.Icon = new System.Drawing.Icon("images.ico");
            notifyIcon.Visible = true;
            // Each call adds another Click handler and a new context menu to the same NotifyIcon,
            // so toggling the option repeatedly attaches notifyIcon_Click more than once.
            notifyIcon.Click += new EventHandler(notifyIcon_Click);

            WinForms.ContextMenu cm = new WinForms.ContextMenu();

            WinForms.MenuItem add = new WinForms.MenuItem(rm.GetString("addButton", culture));
            add.Click += new EventHandler(miOpen_Click);
            cm.MenuItems.Add(add);

            WinForms.MenuItem close = new WinForms.MenuItem(rm.GetString("exitButton", culture));
            close.Click += new EventHandler(miClose_Click);
            cm.MenuItems.Add(close);

            notifyIcon.ContextMenu = cm;
        }

        /// <summary>
        /// Get images output format based on image format
        /// </summary>
        /// <returns>output format</returns>
        private ImageFormat GetOutputFormat()
        {
            ImageFormat imageFormat;
            switch (imageFormatComboBox.SelectedIndex)
            {
                case 0:
                    {
                        imageFormat = ImageFormat.Bmp;
                        break;
                    }
                case 1:
                    {
                        imageFormat = ImageFormat.Gif;
                        break;
                    }
                case 2:
                    {
                        imageFormat = ImageFormat.Jpeg;
                        break;
                    }
                case 3:
                    {
                        imageFormat = ImageFormat.Png;
                        break;

                    }
                // Index 4 (TIFF) lands here, and so does index 5 (advanced). That case is
                // harmless, because conversionSettings is set whenever index 5 is selected and
                // GetOutputFormat is then not consulted.
                default:
                    imageFormat = ImageFormat.Tiff;
                    break;
            }

            return imageFormat;
        }

        /// <summary>
        /// This handler is used to change the skin of application
        /// </summary>
        /// <param name="skinPath">file of the skin</param>
        public static void SetApplicationSkin(string skinPath)
        {
            ResourceDictionary resourceDictionary = null;
            using (FileStream dictFile = new FileStream(skinPath, FileMode.Open, FileAccess.Read))
            {
                resourceDictionary = (ResourceDictionary)System.Windows.Markup.XamlReader.Load(dictFile);
            }
            // This replaces the whole application resource dictionary rather than merging into it.
            // Resources defined elsewhere at application level are dropped.
            Application.Current.Resources = resourceDictionary;
        }


    }
}
#pragma warning restore 1591
