/*
 * Shows one photo from a shared collection beside a preview of how it comes out with the given
 * conversion settings, together with the names and sizes of both. The constructor localizes the
 * captions and loads the photo at the selected index, and the next and previous buttons move that
 * index and load again. Each load runs on a new background thread. ConvertImage writes the fully
 * converted image to a temp file, and UpdateImageControls shrinks that file into a second preview
 * file and reads both images into memory streams. Two dispatcher callbacks then fill the labels
 * and images on the UI thread. The buttons stay disabled from the start of a load until its last
 * callback.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Reflection;
using System.Drawing;
using System.IO.IsolatedStorage;
using System.Xml.Serialization;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Threading;
using ImagesConverter.Properties;
using System.Resources;
using System.Globalization;
namespace ImagesConverter
{
    /// <summary>
    /// Interaction logic for PreviewImagesWindow.xaml
    /// </summary>
    public partial class PreviewImagesWindow : Window
    {
        #region parameters
        /// <summary>
        /// Holds the bytes of the shrunken converted preview. It is replaced on every load, used as
        /// the converted image source, and disposed when the window closes.
        /// </summary>
        MemoryStream convertedMemoryStream;
        MemoryStream originalMemoryStream;
        /// <summary>
        /// File named "tmp" beside the executable. ConvertImage deletes and rewrites it with the
        /// fully converted photo on every load.
        /// </summary>
        string _tmpImagePath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\tmp";
        /// <summary>
        /// Folder under the user's application data. The shrunken preview is written there as
        /// "converted".
        /// </summary>
        string tmpFolderPath = string.Format("{0}\\Images Converter\\", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
        ConversionSettings _conversionSettings;
        ObservableCollection<Photo> _imagesCollection;
        /// <summary>
        /// Position in _imagesCollection of the photo shown. It is changed on the UI thread before
        /// a load starts and read again later by the worker thread and the dispatcher callbacks.
        /// </summary>
        int _imageIndex;
       CultureInfo culture;

        #endregion


        /// <summary>
        /// selectedIndex must be a valid position in images, because the first load reads that
        /// entry directly without checking.
        /// </summary>
        public PreviewImagesWindow(ConversionSettings conversionSettings, ObservableCollection<Photo> images, int selectedIndex)
        {
            this.InitializeComponent();
            AdjustCulture();
            this.Height = 650;
            this.Width = 975;
            _imagesCollection = images;
            _conversionSettings = conversionSettings;
            _imageIndex = selectedIndex;
            this.SetImages();
        }

        private void nextImageButton_Click(object sender, RoutedEventArgs e)
        {
            this.SetImages(true);
        }

        private void previousImageButton_Click(object sender, RoutedEventArgs e)
        {
            this.SetImages(false);
        }

        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// Loads every caption from the "strings" resources for the culture named in the appculture
        /// setting. The name, height and width captions are shared by the original and converted
        /// detail panels.
        /// </summary>
        private void AdjustCulture()
        {
            culture = CultureInfo.CreateSpecificCulture(Properties.Settings.Default.appculture);
            ResourceManager r = new ResourceManager("ImagesConverter.Resources.strings", typeof(MainWindow).Assembly);           
            originalImageDetailGroupBox.Header = r.GetString("originalImageDetailGroupBox", culture);
            convertedImageDetailGroupBox.Header = r.GetString("convertedImageDetailGroupBox", culture);


            convertedNameLabel.Content = originalNameLabel.Content = r.GetString("nameLabel", culture);
            convertedHeightLabel.Content = originalHeightLabel.Content = r.GetString("heightLabel", culture);
            convertedWidthLabel.Content = originalWidthLabel.Content = r.GetString("widthLabel", culture);

            this.originalImageLabel.Content = r.GetString("originalImageLabel", culture);
            this.convertedImageLabel.Content = r.GetString("convertedImageLabel", culture);
            this.nextImageButton.Content =r.GetString("nextStepButton", culture);
            this.previousImageButton.Content = r.GetString("previousStepButton", culture);
            this.closeButton.Content = r.GetString("closeButton", culture);
            r.ReleaseAllResources();
}
        /// <summary>
        /// next true moves to the next photo, false to the previous one. There is no bounds check
        /// here; the buttons are only enabled when the move stays in range.
        /// </summary>
        void SetImages(bool next)
        {
            // Both buttons stay disabled until the last dispatcher callback of
            // UpdateImageControls re-enables them, so only one load is in flight at a time.
            nextImageButton.IsEnabled = false;
            previousImageButton.IsEnabled = false;
            if (next)
            {
                _imageIndex++;
            }
            else
            {
                _imageIndex--;
            }
            // File reading and conversion run off the UI thread, so the window stays responsive
            // while a large photo is processed.
            Thread th = new Thread(() =>
                {
                    this.UpdateImageControls();
                });
            th.Start();
        }
        void SetImages()
        {
            nextImageButton.IsEnabled = false;
            previousImageButton.IsEnabled = false;
            Thread th = new Thread(() =>
                {
                    this.UpdateImageControls();
                });
            th.Start();
        }

        /// <summary>
        /// Runs on the worker thread and touches controls only through the Dispatcher. It reads
        /// fresh files on every call, and each call replaces both stream fields.
        /// </summary>
        void UpdateImageControls()
        {
            // A photo or thumbnail that is missing, locked or cannot be read shows its error and
            // gives the buttons back, instead of ending the program from this thread.
            try
            {
                // The original side shows the photo's thumbnail file, while the converted side is
                // built from the full PhotoPath.
                byte[] data = File.ReadAllBytes(_imagesCollection[_imageIndex].ThumbnailPhotoPath);
                this.originalMemoryStream = new MemoryStream(data);
                int convertedHeight = 0;
                int convertedWidth = 0;
                // Writes the converted photo to _tmpImagePath and returns its height and width as they
                // were after resizing.
                this.ConvertImage(this._imagesCollection[_imageIndex].PhotoPath, ref convertedHeight, ref convertedWidth);

                string filename = tmpFolderPath + "converted";
                byte[] convertedPreviewImageBytes = File.ReadAllBytes(_tmpImagePath);

                this.convertedMemoryStream = new MemoryStream(convertedPreviewImageBytes);
                // The full converted image is passed with 300, 300 into "converted", which is then
                // read back as the displayed preview. The first stream is disposed once that file
                // exists.
                using (Bitmap convertedBitmap = new Bitmap(convertedMemoryStream))
                    ConversionTools.CreateNewImage(convertedBitmap, filename, 300, 300);
                convertedMemoryStream.Dispose();

                convertedPreviewImageBytes = File.ReadAllBytes(filename);
                convertedMemoryStream = new MemoryStream(convertedPreviewImageBytes);


                // Both callbacks are queued at Background priority and read _imageIndex when they run
                // on the UI thread. The first one fills the size and name labels.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new System.Threading.SendOrPostCallback(delegate
                {
                    originalHeightValueLabel.SetValue(ContentControl.ContentProperty, _imagesCollection[_imageIndex].PhotoHeight);
                    originalWidthValueLabel.SetValue(ContentControl.ContentProperty, _imagesCollection[_imageIndex].PhotoWidth);
                    convertedHeightValueLabel.SetValue(ContentControl.ContentProperty, convertedHeight);
                    convertedWidthValueLabel.SetValue(ContentControl.ContentProperty, convertedWidth);
                    originalNameValueLabel.SetValue(ContentControl.ContentProperty, Path.GetFileName(_imagesCollection[_imageIndex].PhotoPath));
                    // With no file-name format, the converted name is the original base name plus the
                    // lower-cased target type, or the original extension when no type is set. For
                    // example, "IMG_1.JPG" with ImageType Png gives "IMG_1.png", and with no type it
                    // gives "IMG_1.jpg".
                    if (_conversionSettings.FileNameFormat == string.Empty)
                    {
                        convertedNameValueLabel.SetValue(ContentControl.ContentProperty, string.Format("{0}.{1}", Path.GetFileNameWithoutExtension(originalNameValueLabel.Content.ToString()),
                            (_conversionSettings.ImageType == null ? Path.GetExtension(_imagesCollection[_imageIndex].PhotoPath).TrimStart('.') : _conversionSettings.ImageType.ToString()).ToLower()));
                    }
                    else
                    {
                        // RenameImage receives the format, the original name without its extension, a
                        // lower-cased extension and the 1-based position of the photo in the collection.
                        convertedNameValueLabel.SetValue(ContentControl.ContentProperty, ConversionTools.RenameImage(
                            _conversionSettings.FileNameFormat,
                            Path.GetFileNameWithoutExtension(originalNameValueLabel.Content.ToString()),
                            "." + (_conversionSettings.ImageType == null ? Path.GetExtension(_imagesCollection[_imageIndex].PhotoPath).TrimStart('.') : _conversionSettings.ImageType.ToString()).ToLower(),
                            _imageIndex + 1));

                    }
                }), null);


                // Builds both bitmaps on the UI thread from the streams prepared above. Next is
                // enabled only if another photo follows, and previous only if the index is above 0.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new System.Threading.SendOrPostCallback(delegate
                {
                    BitmapImage original = new BitmapImage();
                    original.BeginInit();
                    original.StreamSource = this.originalMemoryStream;
                    original.EndInit();
                    originalImage.SetValue(System.Windows.Controls.Image.SourceProperty, original);

                    nextImageButton.SetValue(IsEnabledProperty, _imageIndex + 1 < _imagesCollection.Count);
                    previousImageButton.SetValue(IsEnabledProperty, _imageIndex > 0);

                    BitmapImage converted = new BitmapImage();
                    converted.BeginInit();
                    converted.StreamSource = this.convertedMemoryStream;
                    converted.EndInit();

                    convertedImage.SetValue(System.Windows.Controls.Image.SourceProperty, converted);
                }), null);
            }
            catch (Exception err)
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new System.Threading.SendOrPostCallback(delegate
                {
                    nextImageButton.SetValue(IsEnabledProperty, _imageIndex + 1 < _imagesCollection.Count);
                    previousImageButton.SetValue(IsEnabledProperty, _imageIndex > 0);
                    MessageBox.Show(err.Message);
                }), null);
            }
        }

        /// <summary>
        /// Applies the settings in a fixed order: black and white, then resize, then the text and
        /// image watermarks, then save to _tmpImagePath. The size reported back is taken after
        /// resizing and before the watermarks.
        /// </summary>
        private void ConvertImage(string sourcePath, ref int convertedHeight, ref int convertedWidth)
        {
            byte[] originalPreviewImageBytes = File.ReadAllBytes(sourcePath);
            MemoryStream previewimageStream = new MemoryStream(originalPreviewImageBytes);
            // The Bitmap is built from an in-memory copy of the file, so the source file is not
            // held open. The stream is kept until the Bitmap is no longer needed.
            System.Drawing.Bitmap TmpImage = new System.Drawing.Bitmap(previewimageStream);

            if (_conversionSettings.BlackAndWhite)
            {
                TmpImage = ConversionTools.ConvertBlackAndWhite(TmpImage);
            }
            // Any resizing way other than Custom or Percent leaves the size unchanged.
            if (_conversionSettings.ImageResizingWay == eResizingWay.Custom)
            {
                TmpImage = ConversionTools.ResizeImage(TmpImage, _conversionSettings.CustomImageSize);
            }
            else if (_conversionSettings.ImageResizingWay == eResizingWay.Percent)
            {
                TmpImage = ConversionTools.ResizeImage(TmpImage, _conversionSettings.PercentValue);
            }
            convertedHeight = TmpImage.Height;
            convertedWidth = TmpImage.Width;
            TmpImage = ConversionTools.AddWatermark(TmpImage, _conversionSettings.WatermarkText, _conversionSettings.WatermarkTextFont,
                 _conversionSettings.WatermarkTextColor, _conversionSettings.WatermarkTextVerticalAlignment,
                 _conversionSettings.WatermarkTextHorizontalAlignment, _conversionSettings.WaterMarkTextMargin, _conversionSettings.WaterMarkImageMargin, _conversionSettings.WatermarkImage,
                 _conversionSettings.WatermarkImageVerticalAlignment, _conversionSettings.WatermarkImageHorizontalAlignment,
                 _conversionSettings.WatermarkImageSize);

            // The previous temp result is removed before the new one is saved.
            if (File.Exists(_tmpImagePath))
            {
                File.Delete(_tmpImagePath);
            }
            // A chosen non-JPEG type is saved directly, and JPEG goes through the JPEG settings.
            // With no type set, the format is inferred from the source extension, and a JPEG
            // source again uses the JPEG settings.
            if (_conversionSettings.ImageType != System.Drawing.Imaging.ImageFormat.Jpeg
                && _conversionSettings.ImageType != null)
            {
                TmpImage.Save(_tmpImagePath, _conversionSettings.ImageType);
            }
            else if (_conversionSettings.ImageType == System.Drawing.Imaging.ImageFormat.Jpeg)
            {
                ConversionTools.SaveImageWithJpegSetting(TmpImage, _tmpImagePath, _conversionSettings.JpegSettings);
            }
            else
            {
                System.Drawing.Imaging.ImageFormat originalImageFormat = ConversionTools.GetImageFormatFromExtension(
                    Path.GetExtension(sourcePath).ToLower());
                if (originalImageFormat == System.Drawing.Imaging.ImageFormat.Jpeg)
                {
                    ConversionTools.SaveImageWithJpegSetting(TmpImage, _tmpImagePath, _conversionSettings.JpegSettings);
                }
                else
                {
                    TmpImage.Save(_tmpImagePath, originalImageFormat);
                }
            }
            // Disposed only after saving, because the Bitmap was created from this stream.
            previewimageStream.Dispose();
            TmpImage.Dispose();
        }

        /// <summary>
        /// Releases the two image streams that were kept for the image controls.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Either stream is still null when the window closes before the first load has set it.
            convertedMemoryStream?.Dispose();
            originalMemoryStream?.Dispose();
        }
    }
}
