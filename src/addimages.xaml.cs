/*
 * Dialog that reads a list of image files on a background worker and builds a Photo record with a
 * 300x300 thumbnail for each, collected into ImagesToAdd. When the window loads, a plain thread
 * starts a BackgroundWorker. The worker's loop queues every UI change and thumbnail build on the
 * dispatcher at Background priority. Progress is shown both on the window's bar and on the owner's
 * taskbar button. The cancel button, closing the window, or choosing Cancel on an error prompt all
 * set isCanceled, which the loop checks once per file. On completion the dialog closes with a true
 * result unless cancellation was recorded.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using ImagesConverter.Properties;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Threading;
using Microsoft.Win32;
using System.Windows.Threading;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Text;
using System.Windows.Media.Imaging;
using System.Resources;
using System.Reflection;

namespace ImagesConverter
{
    /// <summary>
    /// Interaction logic for addimages.xaml
    /// </summary>
    public partial class Addimages : Window
    {
        ObservableCollection<Photo> _originalImagesCollection;
        /// <summary>
        /// Filled only on the UI thread by the queued thumbnail callbacks, and returned as-is by
        /// ImagesToAdd.
        /// </summary>
        Collection<Photo> _imagesToAddCollection;
        String[] _fileNames;
        /// <summary>
        /// Written by the UI thread and the worker. Because the loop reads it only at the start of
        /// each file, a file already in progress still has its queued callbacks run.
        /// </summary>
        private bool isCanceled;
        CultureInfo culture;
        String tmpFolderPath = String.Format(@"{0}\Images Converter\", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
        /// <summary>
        /// Takes {0} as the 1-based position of the current file and {1} as the total, e.g. 3 and
        /// 10 for the third of ten files.
        /// </summary>
        string titleTextFormat;
        ResourceManager rm;

        public Addimages(String[] fileNames, ObservableCollection<Photo> imagesCollection )
        {
            // InitializeComponent must come first because AdjustCulture sets cancelButton's
            // content.
            InitializeComponent();
            AdjustCulture();
            _fileNames = fileNames;
            _imagesToAddCollection = new Collection<Photo>();
            _originalImagesCollection = imagesCollection;

            // CreateDirectory does nothing when the folders already exist, so reopening the dialog
            // is harmless.
            Directory.CreateDirectory(tmpFolderPath + "\\Preview Images\\");
            Directory.CreateDirectory(tmpFolderPath + @"\Thumbnail Images\");
            Loaded += new RoutedEventHandler(AddImages_Loaded);
        }

        private void AddImages_Loaded(object sender, RoutedEventArgs e)
        {
            // Owner is dereferenced here and in every progress callback, so the dialog must be
            // given an owner with a TaskbarItemInfo before it is shown.
            Owner.TaskbarItemInfo.ProgressState = System.Windows.Shell.TaskbarItemProgressState.Normal;
            workProgressBar.Maximum = _fileNames.Length;
            new Thread(() => { LoadImagesList(); }).Start();
        }

        void worker_AddingProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Converts the worker's 0–100 percentage to the taskbar's 0–1 range, e.g. 75 becomes
            // 0.75.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new SendOrPostCallback(delegate { Owner.TaskbarItemInfo.ProgressValue = e.ProgressPercentage / 100.0; }), null);
        }

        void worker_AddingRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // These callbacks are queued at the same Background priority as the thumbnail
            // callbacks, so they run after them in order. That means every queued Photo is in the
            // collection before DialogResult is set to true.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new SendOrPostCallback(delegate
            {
                Duration duration = new Duration(TimeSpan.FromMilliseconds(50));
                DoubleAnimation customAnimationDouble = new DoubleAnimation(workProgressBar.Value, workProgressBar.Maximum, duration);
                workProgressBar.BeginAnimation(ProgressBar.ValueProperty, customAnimationDouble);
            }), null);

            Dispatcher.BeginInvoke(DispatcherPriority.Background, new SendOrPostCallback(delegate
            {
                Owner.TaskbarItemInfo.ProgressValue = 1;
                Owner.TaskbarItemInfo.ProgressState = System.Windows.Shell.TaskbarItemProgressState.None;
                Owner.TaskbarItemInfo.ProgressValue = 0.0;
            }), null);

            // When canceled, the result was already set to false elsewhere, so nothing more is
            // queued.
            if (!isCanceled)
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new SendOrPostCallback(delegate { DialogResult = true; }), null);
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            isCanceled = true;
            // Setting DialogResult closes the window; the worker stops at its next file.
            DialogResult = false;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Any close without a true result, such as the title-bar button, counts as
            // cancellation so the loop stops.
            if (DialogResult == false || !DialogResult.HasValue)
            {
                isCanceled = true;
            }

            rm.ReleaseAllResources();
        }

        private void AdjustCulture()
        {
            // The configured application culture sets the language of every string read below.
            culture = CultureInfo.CreateSpecificCulture(Settings.Default.appculture);

            // Both strings below and the error prompt texts come from this resource set.
            rm = new ResourceManager("ImagesConverter.Resources.strings", Assembly.GetExecutingAssembly());
            titleTextFormat = rm.GetString("addImagesTextFormat",culture);
            cancelButton.Content = rm.GetString("cancelButton", culture);
        }
        /// <summary>
        /// The worker was created on a plain thread with no synchronization context, so its
        /// ProgressChanged and RunWorkerCompleted events arrive on pool threads. For that reason,
        /// both handlers marshal through Dispatcher.BeginInvoke.
        /// </summary>
        void LoadImagesList()
        {
            BackgroundWorker bw = new BackgroundWorker();

            bw.DoWork += new DoWorkEventHandler
            (
                delegate(object o, DoWorkEventArgs work)
                {
                    for (int i = 0; i < _fileNames.Length; i++)
                    {
                        if (isCanceled)
                        {
                            return;
                        }

                        // Share of 100 each file represents: with 4 files it is 25, so reported
                        // values are 0, 25, 50 and 75. The completion handler then sets 1.
                        var percent = (100.0F / _fileNames.Length);
                        // The queued callbacks take their own copy of the index, as the loop moves
                        // on before they run.
                        int index = i;

                        Dispatcher.BeginInvoke(DispatcherPriority.Background, new SendOrPostCallback(delegate
                        {
                            Title = string.Format(titleTextFormat, index + 1, _fileNames.Length);
                        }), null);

                        // Declared outside the try so the catch can dispose a bitmap that opened
                        // before a later step failed.
                        Bitmap original = null;
                        try
                        {
                            // Throws for a missing or non-image file, sending it to the error path
                            // below.
                            original = new Bitmap(_fileNames[i]);

                            FileInfo info = new FileInfo(_fileNames[i]);
                            // PhotoFormat keeps the leading dot in lower case, e.g. ".jpg", which
                            // is reused as the thumbnail's extension.
                            Photo image = new Photo
                            {
                                PhotoFormat = Path.GetExtension(_fileNames[i]).ToLower(),
                                PhotoName = Path.GetFileNameWithoutExtension(_fileNames[i]),
                                PhotoSize = GetImageSize(info.Length),
                                PhotoPath = _fileNames[i],
                                DateCreated = info.CreationTime.ToString(),
                                DateModified = info.LastWriteTime.ToString(),
                                PhotoHeight = original.Height,
                                PhotoWidth = original.Width,
                                PhotoTakenDateTime = ConversionTools.GetImageTakenDate(original)
                            };
                            // Keyed only by name and extension, e.g. C:\pics\cat.JPG maps to the
                            // Thumbnail Images folder as cat.jpg.
                            image.ThumbnailPhotoPath = string.Format(@"{0}\Thumbnail Images\{1}{2}",
                                    tmpFolderPath, image.PhotoName, image.PhotoFormat);
                            // The BitmapImage is created on the UI thread, which owns it and the
                            // window's collection. Because the bitmap is disposed inside this
                            // callback, the worker must not touch it after queuing.
                            Dispatcher.BeginInvoke(DispatcherPriority.Background, new SendOrPostCallback(delegate
                            {
                                var localPath = ConversionTools.CreateNewImage(original, image.ThumbnailPhotoPath, 300, 300);
                                // Releases the source file, which the bitmap holds open.
                                original.Dispose();
                                // Decoding from an in-memory copy leaves the BitmapImage holding
                                // no handle on the thumbnail file.
                                var imageInByte = System.IO.File.ReadAllBytes(localPath);
                                BitmapImage finalizedBitmap = new BitmapImage();
                                finalizedBitmap.BeginInit();
                                finalizedBitmap.StreamSource = new MemoryStream(imageInByte);
                                finalizedBitmap.EndInit();
                                image.ThumbnailImage = finalizedBitmap;
                                _imagesToAddCollection.Add(image);
                            }), null);
                        }
                        catch (Exception)
                        {
                            // Null when the Bitmap constructor itself threw.
                            original?.Dispose();
                            Dispatcher.BeginInvoke(DispatcherPriority.Background, new SendOrPostCallback(delegate
                            {
                                workProgressBar.SetValue(ProgressBar.ForegroundProperty, System.Windows.Media.Brushes.Red);
                                Owner.TaskbarItemInfo.ProgressState = System.Windows.Shell.TaskbarItemProgressState.Error;
                            }), null);
                            // The prompt blocks the worker until answered. OK moves on to the next
                            // file; Cancel stops the loop and closes the dialog.
                            if (MessageBox.Show(String.Format(rm.GetString("addfilerror",culture), Path.GetFileName(_fileNames[i])), rm.GetString("error", culture), MessageBoxButton.OKCancel, MessageBoxImage.Error) == MessageBoxResult.OK)
                            {
                                Dispatcher.BeginInvoke(DispatcherPriority.Background, new SendOrPostCallback(delegate
                                {
                                    // Restores the bar's normal foreground after the red error
                                    // colour.
                                    System.Windows.Media.Brush progressBarForegroundBrushDefault = (System.Windows.Media.Brush)new BrushConverter().ConvertFrom("#FF01D328");
                                    workProgressBar.SetValue(ProgressBar.ForegroundProperty, progressBarForegroundBrushDefault);
                                    Owner.TaskbarItemInfo.ProgressState = System.Windows.Shell.TaskbarItemProgressState.Normal;
                                }), null);
                            }
                            else
                            {
                                // Set before queuing the close so the loop exits at the next
                                // check, even before the dialog result is applied.
                                isCanceled = true;
                                Dispatcher.BeginInvoke(DispatcherPriority.Background, new SendOrPostCallback(delegate { DialogResult = false; }), null);
                            }

                        }

                        Dispatcher.BeginInvoke(DispatcherPriority.Background, new SendOrPostCallback(delegate
                        {
                            Duration duration = new Duration(TimeSpan.FromMilliseconds(50));
                            // The animation runs to index, not index + 1, so the bar trails one step
                            // behind until the completed handler takes it to Maximum.
                            DoubleAnimation customAnimationDouble = new DoubleAnimation(index, duration);
                            workProgressBar.BeginAnimation(ProgressBar.ValueProperty, customAnimationDouble);
                        }), null);

                        (o as BackgroundWorker).ReportProgress((int)(i * percent));
                        // The pause matches the 50 ms bar animation, so each step can play before
                        // the next is queued.
                        System.Threading.Thread.Sleep(50);
                    }
                }
            );

            bw.ProgressChanged += new ProgressChangedEventHandler(worker_AddingProgressChanged);
            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_AddingRunWorkerCompleted);
            // Must be true before ReportProgress is called, or the worker throws
            // InvalidOperationException.
            bw.WorkerReportsProgress = true;
            bw.RunWorkerAsync();
        }

        /// <summary>
        /// Divides by 1024 until the value is below 1024, with count recording how many divisions
        /// were made. For example, 2,500,000 becomes 2441.41 and then 2.38, giving "2.38 MB". At
        /// three or more divisions, the bare number is returned with no unit, so 3 GB yields "3".
        /// </summary>
        private string GetImageSize(float length)
        {
            byte count = 0;
            while (length >= 1024)
            {
                length /= 1024F;
                count++;
            }
            switch (count)
            {
                case 0:
                    return String.Format("{0:0.00} bytes", length);
                case 1:
                    return String.Format("{0:0.00} KB", length);
                case 2:
                    return String.Format("{0:0.00} MB", length);
            }
            return length.ToString();
        }

        public Collection<Photo> ImagesToAdd
        {
            // Returns the live collection, which still receives any thumbnail callbacks queued but
            // not yet run.
            get { return _imagesToAddCollection; }
        }
    }
}
