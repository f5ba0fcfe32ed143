/*
 * Runs a batch image conversion as a dialog: the user picks an output folder, and pressing start
 * hands every image in the shared list to a background worker that, one at a time, decodes it,
 * applies resize, black-and-white, watermark, rotate and flip from the ConversionSettings, and
 * saves it to that folder. Progress reaches the labels, the preview, the two progress bars and the
 * owner's taskbar entry only through Dispatcher callbacks. The visibility of the open-folder
 * button marks a finished run: it turns the start button into a close button and lets
 * Window_Closing apply the delete, clear and exit options. Closing also sets conversionCanceled,
 * which stops the loop before its next image.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Windows.Media.Imaging;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading;
using System.Windows.Media.Animation;
using System.Resources;
using System.Globalization;
using System.ComponentModel;
using ImagesConverter.Properties;
using System.Windows.Media;
using System.Windows.Shell;
using System.Windows.Threading;
using System.Collections.ObjectModel;

namespace ImagesConverter
{
    /// <summary>
    /// Interaction logic for ConversionWindow.xaml
    /// </summary>
    public partial class ConversionWindow : Window
    {
        /// <summary>
        /// Settings applied to every image in the run.
        /// </summary>
        private ConversionSettings _conversionSettings;
        /// <summary>
        /// The caller's list, shared with the owner: the worker reads entries by index, and entries
        /// are removed or cleared when the dialog closes.
        /// </summary>
        private ObservableCollection<Photo> _imagesCollection;
        /// <summary>
        /// The images of the batch that were saved; only their source files are deleted.
        /// </summary>
        private Collection<Photo> _convertedImages = new Collection<Photo>();
        /// <summary>
        /// Copied from the text box when a run starts, so every path built in ConvertImage uses the
        /// folder chosen at that moment.
        /// </summary>
        private string destinationFolder;
        private CultureInfo culture;
        /// <summary>
        /// Set by the error prompt's Cancel or by closing the window; the worker loop checks it
        /// before each image, so the image in progress still finishes.
        /// </summary>
        private bool conversionCanceled = false;
        /// <summary>
        /// Created in AdjustCulture and read for every user-visible string, including those built
        /// on the worker thread.
        /// </summary>
        private ResourceManager rm;

        public ConversionWindow(ConversionSettings conversionSettings, ObservableCollection<Photo> imagesCollection)
        {
            InitializeComponent();
            // AdjustCulture must come after InitializeComponent, as it writes to the named
            // controls. Setting the text box below raises TextChanged, which enables the start
            // button only for a rooted path.
            AdjustCulture();
            _conversionSettings = conversionSettings;
            _imagesCollection = imagesCollection;
            folderPathTextBox.Focus();
            // With no saved default, the output goes to an "Exported images" folder next to the
            // executable, and that folder is created right away. A folder that cannot be made now
            // is made, or its error shown, when the conversion starts.
            if (Settings.Default.defaultOutpuFolder == string.Empty)
                folderPathTextBox.Text = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\Exported images";
            else
                folderPathTextBox.Text = Settings.Default.defaultOutpuFolder;

            try
            {
                Directory.CreateDirectory(folderPathTextBox.Text);
            }
            catch (Exception)
            {
            }
        }

        private void browseButton_Click(object sender, RoutedEventArgs e)
        {
            // The using disposes the Windows Forms dialog; it opens at the current path and only
            // an OK result replaces it, so Cancel keeps the typed text.
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                dialog.SelectedPath = folderPathTextBox.Text;
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    folderPathTextBox.Text = dialog.SelectedPath;
            }
        }

        private void folderPathTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // A rooted path such as C:\Out enables start, while a bare name such as Out or an
            // empty box does not.
            startConversionButton.IsEnabled = System.IO.Path.IsPathRooted(folderPathTextBox.Text);
        }

        private void startConvertionButton_Click(object sender, RoutedEventArgs e)
        {
            // One button has two roles: while the open-folder button is hidden no run has finished
            // and it starts one; once completion shows that button, it closes the dialog with
            // DialogResult true.
            if (opendirectoryButton.Visibility == System.Windows.Visibility.Hidden)
            {
                destinationFolder = folderPathTextBox.Text;
                // A folder that cannot be created shows its error and returns before any control
                // is disabled, so the user can pick another.
                try
                {
                    if (!Directory.Exists(destinationFolder))
                        Directory.CreateDirectory(destinationFolder);
                }
                catch (Exception err)
                {
                    MessageBox.Show(err.Message);
                    return;
                }

                // The chained assignment minimises both the owner and this dialog.
                if (Settings.Default.minimiseAppWhileConverting)
                    Owner.WindowState = WindowState = WindowState.Minimized;

                // Disabling the inputs keeps a second run from starting and the folder from
                // changing mid-run.
                startConversionButton.IsEnabled = browseButton.IsEnabled = folderPathTextBox.IsEnabled = selectDestinationDirectoryLabel.IsEnabled = false;
                // Each saved image adds one to this bar, so with 10 images it reaches 10 only if
                // all of them succeed.
                allFilesProgressBar.Maximum = _imagesCollection.Count;
                Owner.TaskbarItemInfo.ProgressState = TaskbarItemProgressState.Normal;
                // ConvertImages only builds and starts a BackgroundWorker and returns. Because the
                // worker is created on this new thread, which has no UI synchronization context,
                // its ProgressChanged and RunWorkerCompleted events are not raised on the UI
                // thread, so those handlers post their UI work through the Dispatcher.
                new Thread(() => ConvertImages()).Start();
            }
            else
                DialogResult = true;
        }

        #region Helpers
        /// <summary>
        /// Stops at the first file that fails to delete, so later files are kept and only one
        /// message is shown. Each deleted file leaves the images list.
        /// </summary>
        private void DeleteAllSourceFiles(Collection<Photo> images)
        {
            try
            {
                // Removal happens in _imagesCollection, not in images, so i keeps walking the
                // converted list without skipping entries.
                for (int i = 0; i < images.Count; i++)
                {
                    File.Delete(images[i].PhotoPath);
                    _imagesCollection.Remove(images[i]);
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
                return;
            }

        }
        #endregion

        #region BackgroundWorker Events
        /// <summary>
        /// Runs after the loop ends normally, breaks on the flag, or stops after a canceled error
        /// prompt. Its UI work is queued to the Dispatcher, while the beep plays at once on the
        /// calling thread.
        /// </summary>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, (SendOrPostCallback)delegate(object state)
            {
                // Images that failed or were never reached leave the bar short; it is animated the
                // rest of the way at 250 ms per missing step, e.g. from 7 to 10 over 750 ms.
                if (allFilesProgressBar.Value != allFilesProgressBar.Maximum)
                    allFilesProgressBar.BeginAnimation(ProgressBar.ValueProperty, new DoubleAnimation(allFilesProgressBar.Value, allFilesProgressBar.Maximum, new Duration(TimeSpan.FromMilliseconds(250 * (allFilesProgressBar.Maximum - allFilesProgressBar.Value)))));
                startConversionButton.SetValue(Button.IsEnabledProperty, true);
                startConversionButton.SetValue(Button.ContentProperty, rm.GetString("closeButton", culture));
                convertionProgressLabel.SetValue(Label.ContentProperty, rm.GetString("convertionProgressLabel1", culture));
                // Showing this button marks the run as finished for startConvertionButton_Click
                // and Window_Closing.
                opendirectoryButton.SetValue(Button.VisibilityProperty, Visibility.Visible);
                Owner.TaskbarItemInfo.ProgressValue = 1;
            }, null);
            System.Media.SystemSounds.Beep.Play();
        }

        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, (SendOrPostCallback)delegate(object state)
            {
                // Maps the worker's 0 to 100 percentage onto the taskbar's 0 to 1 range, e.g. 50
                // becomes 0.5.
                Owner.TaskbarItemInfo.ProgressValue = e.ProgressPercentage / 100.0;
            }, null);
        }
        #endregion

        private void opendirectoryButton_Click(object sender, RoutedEventArgs e)
        {
            // The text box is disabled from the start of a run, so this is the same folder as
            // destinationFolder.
            System.Diagnostics.Process.Start(folderPathTextBox.Text);
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            rm.ReleaseAllResources();
            // Closing during a run sets the flag so the worker stops before its next image; only a
            // finished run goes on to the options below.
            conversionCanceled = true;
            if (opendirectoryButton.Visibility == Visibility.Visible)   //Convertion process finished
            {
                // Only the images that were converted lose their source files, and those leave the
                // list; a cancel or a skipped image keeps the rest.
                if (Settings.Default.deleteSourceFilesAfterConvertion)
                    DeleteAllSourceFiles(_convertedImages);

                // Deletion comes first, so it has already run before Shutdown is requested or the
                // list is cleared.
                if (Settings.Default.closeAppAfterConvertion)
                    Application.Current.Shutdown();

                if (Settings.Default.clearImagesListAfterConverting)
                    _imagesCollection.Clear();

                // Resets the owner's taskbar progress that the run set, then closes with
                // DialogResult true.
                Owner.TaskbarItemInfo.ProgressState = TaskbarItemProgressState.None;
                Owner.TaskbarItemInfo.ProgressValue = 0;
                DialogResult = true;
            }
        }

        private void AdjustCulture()
        {
            // CreateSpecificCulture turns a neutral name into a specific culture, e.g. fr gives
            // fr-FR.
            culture = CultureInfo.CreateSpecificCulture(Settings.Default.appculture);

            //Adjust Resourses
            rm = new ResourceManager("ImagesConverter.Resources.strings", typeof(MainWindow).Assembly);
            // Each caption comes from the strings resources in the culture above; the preview
            // starts with a placeholder bitmap until the first image is shown.
            selectDestinationDirectoryLabel.Content = rm.GetString("selectDestinationDirectoryLabel", culture);
            browseButton.Content = rm.GetString("browseButton", culture);
            conversionProgressGroupBox.Header = rm.GetString("conversionProgressGroupBox", culture);
            opendirectoryButton.Content = rm.GetString("opendirectoryButton", culture);
            startConversionButton.Content = rm.GetString("startConversionButton", culture);
            previewImage.Source = ConversionTools.GetNoImageAvailbleBitmap(rm.GetString("noImageAvailble", culture));
        }

        private void ConvertImages()
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (s, ev) =>
            {
                // Each image is worth 100 / Count percent, e.g. 25 for 4 images. With an empty
                // list the loop never runs, so the division's result goes unused.
                float percent = 100F / _imagesCollection.Count;
                for (int i = 0; i < _imagesCollection.Count; i++)
                {
                    // Once the flag is set, the loop breaks and the worker completes.
                    if (conversionCanceled == false)
                    {
                        // The queued callback takes its own copy of the number, as the loop moves
                        // on before it runs.
                        int imageNumber = i + 1;
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                            (SendOrPostCallback)delegate(object state)
                            {
                                convertionProgressLabel.SetValue(Label.ContentProperty, string.Format(rm.GetString("convertionProgressLabel2", culture), imageNumber, _imagesCollection.Count));
                            }, null);
                        ConvertImage(_imagesCollection[i].PhotoPath, i + 1);
                        // Progress uses the zero-based index, so 4 images report 0, 25, 50 and 75;
                        // the completion handler then sets the taskbar to full.
                        worker.ReportProgress((int)(i * percent));
                    }
                    else
                        break;
                }
            };
            worker.ProgressChanged += new ProgressChangedEventHandler(worker_ProgressChanged);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
            worker.WorkerReportsProgress = true;
            // WorkerReportsProgress has to be true before ReportProgress is called, or that call
            // throws.
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Handles one image from read to save; imageIndex is one-based and is used for renaming
        /// and to find the entry in the list again. Any failure is caught below, so a failed image
        /// is neither counted on the bar nor recorded as converted.
        /// </summary>
        private void ConvertImage(string sourcePath, int imageIndex)
        {
            MemoryStream ms = null;
            Bitmap bitmap = null;
            try
            {
                // Reading into memory keeps GDI+ from holding the file open, leaving it free to
                // delete later; a Bitmap built on a stream needs that stream open for its
                // lifetime, so ms is disposed only at the end.
                byte[] bytes = File.ReadAllBytes(sourcePath);
                ms = new MemoryStream(bytes);
                bitmap = new Bitmap(ms);

                int previewHeight = bitmap.Height;
                int previewWidth = bitmap.Width;
                // The same bytes feed the preview, which builds its own stream on the UI thread.
                // The size is copied first because bitmap is replaced and disposed on this thread.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Background, (SendOrPostCallback)delegate(object state)
                    {
                        MemoryStream _ms = new MemoryStream(bytes);
                        BitmapImage _bitmapImage = new BitmapImage();
                        _bitmapImage.BeginInit();
                        _bitmapImage.StreamSource = _ms;
                        // Decoding is scaled down only when both sides exceed the limits 178 and
                        // 137, and GetDecodeSize rewrites both values through ref. An image 100
                        // high and 2000 wide keeps its full size, since its height is within the
                        // limit.
                        if (previewHeight > 178 && previewWidth > 137)
                        {
                            ConversionTools.GetDecodeSize(ref previewHeight, ref previewWidth, 178, 137);
                            _bitmapImage.DecodePixelHeight = previewHeight;
                            _bitmapImage.DecodePixelWidth = previewWidth;
                        }
                        _bitmapImage.EndInit();
                        previewImage.SetValue(System.Windows.Controls.Image.SourceProperty, _bitmapImage);
                        fileProgressBar.BeginAnimation(ProgressBar.ValueProperty, new DoubleAnimation(100, new Duration(TimeSpan.FromMilliseconds(250))));
                    }, null);

                //Resize
                if (_conversionSettings.ImageResizingWay == eResizingWay.Custom)
                    bitmap = ConversionTools.ResizeImage(bitmap, _conversionSettings.CustomImageSize);
                else if (_conversionSettings.ImageResizingWay == eResizingWay.Percent)
                    bitmap = ConversionTools.ResizeImage(bitmap, _conversionSettings.PercentValue);

                //Black&White
                if (_conversionSettings.BlackAndWhite)
                    bitmap = ConversionTools.ConvertBlackAndWhite(bitmap);

                //Watermark
                bitmap = ConversionTools.AddWatermark(bitmap, _conversionSettings.WatermarkText, _conversionSettings.WatermarkTextFont, _conversionSettings.WatermarkTextColor, _conversionSettings.WatermarkTextVerticalAlignment, _conversionSettings.WatermarkTextHorizontalAlignment, _conversionSettings.WaterMarkTextMargin, _conversionSettings.WaterMarkImageMargin, _conversionSettings.WatermarkImage, _conversionSettings.WatermarkImageVerticalAlignment, _conversionSettings.WatermarkImageHorizontalAlignment, _conversionSettings.WatermarkImageSize);

                //Rotate and Flip
                if (_conversionSettings.FlipBeforeRotate != null && (bool)_conversionSettings.FlipBeforeRotate)
                {
                    // With FlipBeforeRotate true the flip comes first; null or false rotates
                    // first. Order matters: rotating 90 degrees then flipping horizontally gives a
                    // different image than flipping then rotating.
                    bitmap = FlipImage(bitmap, _conversionSettings.Flip);
                    bitmap = RotateImage(bitmap, _conversionSettings.Rotate);
                }
                else
                {
                    bitmap = RotateImage(bitmap, _conversionSettings.Rotate);
                    bitmap = FlipImage(bitmap, _conversionSettings.Flip);
                }

                // Stays null when ImageType is set; otherwise it holds the format inferred from
                // the lowercased source extension, so the output keeps the source format.
                ImageFormat sourceFormat = null;

                //Save
                if (_conversionSettings.ImageType == null)
                    sourceFormat = ConversionTools.GetImageFormatFromExtension(Path.GetExtension(sourcePath).ToLower());

                // The extension comes from the format's name, e.g. ImageType Png, source
                // C:\in\Cat.jpg and no name format give destinationFolder\Cat.png; a non-empty
                // FileNameFormat passes name, extension and one-based index to RenameImage
                // instead.
                string destinationPath;
                if (_conversionSettings.FileNameFormat != string.Empty)
                    destinationPath = String.Format("{0}{1}", destinationFolder + "\\", ConversionTools.RenameImage(_conversionSettings.FileNameFormat, Path.GetFileNameWithoutExtension(sourcePath), _conversionSettings.ImageType != null ? "." + _conversionSettings.ImageType.ToString().ToLower() : "." + sourceFormat.ToString().ToLower(), imageIndex));
                else
                    destinationPath = (destinationFolder + "\\" + Path.GetFileNameWithoutExtension(sourcePath) + "." + (_conversionSettings.ImageType != null ? _conversionSettings.ImageType.ToString().ToLower() : sourceFormat.ToString().ToLower()));


                // JPEG goes through SaveImageWithJpegSetting so that JpegSettings apply; every
                // other format uses Bitmap.Save.
                if (_conversionSettings.ImageType != null)
                {
                    if (_conversionSettings.ImageType != ImageFormat.Jpeg)
                        bitmap.Save(destinationPath, _conversionSettings.ImageType);
                    else
                        ConversionTools.SaveImageWithJpegSetting(bitmap, destinationPath, _conversionSettings.JpegSettings);
                }
                else
                {
                    if (sourceFormat != ImageFormat.Jpeg)
                        bitmap.Save(destinationPath, sourceFormat);
                    else
                        ConversionTools.SaveImageWithJpegSetting(bitmap, destinationPath, _conversionSettings.JpegSettings);
                }
                // Reached only after a successful save, so the list used for deleting sources
                // holds saved images only; imageIndex - 1 maps back to the list position.
                _convertedImages.Add(_imagesCollection[imageIndex - 1]);

                this.Dispatcher.BeginInvoke(DispatcherPriority.Background, (SendOrPostCallback)delegate(object state)
                {
                    allFilesProgressBar.BeginAnimation(ProgressBar.ValueProperty, new DoubleAnimation(allFilesProgressBar.Value, allFilesProgressBar.Value + 1, new Duration(TimeSpan.FromMilliseconds(250))));
                }, null);

                // The pause gives the 250 ms bar animations time to run before the next image
                // starts.
                Thread.Sleep(250);

                // The file bar is reset for the next image, except after the last, so it stays
                // full at the end.
                if (imageIndex != _imagesCollection.Count)
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Background, (SendOrPostCallback)delegate(object state)
                    {
                        fileProgressBar.BeginAnimation(ProgressBar.ValueProperty, new DoubleAnimation(0, new Duration(TimeSpan.FromMilliseconds(0))));
                    }, null);

                ms.Dispose();
                bitmap.Dispose();
            }
            catch (Exception)
            {
                // Either may still be null, depending on where the failure happened.
                ms?.Dispose();
                bitmap?.Dispose();
                // The failed image is left out of _convertedImages and the overall bar does not
                // advance for it; the bars and the taskbar show the error state.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Background, (SendOrPostCallback)delegate(object state)
                 {
                     allFilesProgressBar.SetValue(ProgressBar.ForegroundProperty, System.Windows.Media.Brushes.Red);
                     fileProgressBar.SetValue(ProgressBar.ForegroundProperty, System.Windows.Media.Brushes.Red);
                     Owner.TaskbarItemInfo.ProgressState = TaskbarItemProgressState.Error;
                 }, null);

                // The prompt blocks the worker: Cancel sets the flag so the loop stops, while OK
                // restores the bar brush and the Normal taskbar state and the next image goes
                // ahead.
                if (MessageBox.Show(String.Format(rm.GetString("conversionerror", culture), Path.GetFileNameWithoutExtension(sourcePath)), rm.GetString("error", culture), MessageBoxButton.OKCancel, MessageBoxImage.Error) == MessageBoxResult.Cancel)
                    conversionCanceled = true;
                else
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Background, (SendOrPostCallback)delegate(object state)
                     {
                         System.Windows.Media.Brush brush = (System.Windows.Media.Brush)new BrushConverter().ConvertFrom("#FF01D328");
                         allFilesProgressBar.SetValue(ProgressBar.ForegroundProperty, brush);
                         fileProgressBar.SetValue(ProgressBar.ForegroundProperty, brush);
                         Owner.TaskbarItemInfo.ProgressState = TaskbarItemProgressState.Normal;
                     }, null);
            }
        }

        /// <summary>
        /// Maps the setting to an angle, with counter-clockwise as -90; any other value returns the
        /// same bitmap unchanged.
        /// </summary>
        private System.Drawing.Bitmap RotateImage(System.Drawing.Bitmap bitmap, eRatate rotate)
        {
            switch (rotate)
            {
                case eRatate.Rotate90DegreeCounterClockwise:
                    return ConversionTools.RotateImage(bitmap, -90);
                case eRatate.Rotate90DegreeClockwise:
                    return ConversionTools.RotateImage(bitmap, 90);
                case eRatate.Rotate180Degree:
                    return ConversionTools.RotateImage(bitmap, 180);
                default:
                    return bitmap;
            }
        }

        /// <summary>
        /// Passes the horizontal and vertical flags in that order; any other value returns the same
        /// bitmap unchanged.
        /// </summary>
        private System.Drawing.Bitmap FlipImage(System.Drawing.Bitmap bitmap, eFlip flip)
        {
            switch (flip)
            {
                case eFlip.FlipHorizantally:
                    return ConversionTools.FlipImage(bitmap, true, false);
                case eFlip.FlipVertically:
                    return ConversionTools.FlipImage(bitmap, false, true);
                case eFlip.FlipHorizantallyAndVertically:
                    return ConversionTools.FlipImage(bitmap, true, true);
                default:
                    return bitmap;
            }
        }
    }
}
