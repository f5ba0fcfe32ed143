using System;
using System.Collections.ObjectModel;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using ImagesConverter.Properties;
using WinForms = System.Windows.Forms;

namespace ImagesConverter
{
    /// <summary>
    /// Interaction logic for AdvancedOptionsWindow.xaml: every ConversionSettings member gets a
    /// control, filled from the settings it opens on; OK builds ConversionSettings from the controls.
    /// </summary>
    public partial class AdvancedOptionsWindow : Window
    {
        /// <summary>
        /// Output formats in the order of outputFormatComboBox; null keeps each source's format.
        /// The static instances are used because the converters compare ImageType by reference.
        /// </summary>
        private static readonly ImageFormat[] formats = { null, ImageFormat.Bmp, ImageFormat.Gif, ImageFormat.Jpeg, ImageFormat.Png, ImageFormat.Tiff };

        private ObservableCollection<Photo> _imagesCollection;
        private System.Drawing.Font watermarkTextFont;
        private System.Drawing.Image watermarkImage;
        private CultureInfo culture;
        private ResourceManager rm;

        /// <summary>
        /// The settings built from the controls when OK closed the window.
        /// </summary>
        public ConversionSettings ConversionSettings;

        public AdvancedOptionsWindow(ObservableCollection<Photo> images)
            : this(new ConversionSettings(null), images)
        {
        }

        public AdvancedOptionsWindow(ConversionSettings settings, ObservableCollection<Photo> images)
        {
            InitializeComponent();
            AdjustCulture();
            _imagesCollection = images;
            previewButton.IsEnabled = images.Count > 0;
            colorComboBox.ItemsSource = new SBrushList();
            SetControls(settings);
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            ConversionSettings settings = GetSettings();
            if (settings == null) return;
            ConversionSettings = settings;
            DialogResult = true;
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void previewButton_Click(object sender, RoutedEventArgs e)
        {
            ConversionSettings settings = GetSettings();
            if (settings == null) return;
            new PreviewImagesWindow(settings, _imagesCollection, 0) { Icon = Icon, Title = previewButton.Content.ToString() }.ShowDialog();
        }

        private void fontButton_Click(object sender, RoutedEventArgs e)
        {
            using (WinForms.FontDialog dialog = new WinForms.FontDialog())
            {
                dialog.Font = watermarkTextFont;
                if (dialog.ShowDialog() == WinForms.DialogResult.OK)
                    SetWatermarkTextFont(dialog.Font);
            }
        }

        private void browseImageButton_Click(object sender, RoutedEventArgs e)
        {
            using (WinForms.OpenFileDialog dialog = new WinForms.OpenFileDialog())
            {
                dialog.Filter = rm.GetString("openFileDialogFilter", culture);
                if (dialog.ShowDialog() != WinForms.DialogResult.OK) return;

                try
                {
                    // Read through memory so the file is not kept locked; the path is kept in Tag
                    // to show it again when the window reopens on these settings.
                    System.Drawing.Image image = new System.Drawing.Bitmap(new MemoryStream(File.ReadAllBytes(dialog.FileName)));
                    image.Tag = dialog.FileName;
                    SetWatermarkImage(image);
                    imageWidthTextBox.Text = image.Width.ToString();
                    imageHeightTextBox.Text = image.Height.ToString();
                }
                catch (Exception)
                {
                    MessageBox.Show(String.Format(rm.GetString("watermarkImageError", culture), Path.GetFileName(dialog.FileName)), rm.GetString("error", culture), MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private void removeImageButton_Click(object sender, RoutedEventArgs e)
        {
            SetWatermarkImage(null);
        }

        private void SetWatermarkTextFont(System.Drawing.Font font)
        {
            watermarkTextFont = font;
            fontValueLabel.Content = string.Format("{0}, {1}", font.Name, font.SizeInPoints);
        }

        private void SetWatermarkImage(System.Drawing.Image image)
        {
            watermarkImage = image;
            watermarkImageTextBox.Text = image == null ? string.Empty : (string)image.Tag;
        }

        /// <summary>
        /// Fills every control from the settings.
        /// </summary>
        private void SetControls(ConversionSettings settings)
        {
            outputFormatComboBox.SelectedIndex = Array.IndexOf(formats, settings.ImageType);
            jpegQualitySlider.Value = settings.JpegSettings;
            fileNameFormatTextBox.Text = settings.FileNameFormat;

            keepSizeRadioButton.IsChecked = settings.ImageResizingWay == eResizingWay.KeepOriginalSize;
            percentRadioButton.IsChecked = settings.ImageResizingWay == eResizingWay.Percent;
            customSizeRadioButton.IsChecked = settings.ImageResizingWay == eResizingWay.Custom;
            percentTextBox.Text = settings.PercentValue.ToString();
            widthTextBox.Text = settings.CustomImageSize.Width.ToString();
            heightTextBox.Text = settings.CustomImageSize.Height.ToString();

            blackAndWhiteCheckBox.IsChecked = settings.BlackAndWhite;
            // The combo boxes list the enum members in their numeric order.
            rotateComboBox.SelectedIndex = (int)settings.Rotate;
            flipComboBox.SelectedIndex = (int)settings.Flip;
            flipBeforeRotateCheckBox.IsChecked = settings.FlipBeforeRotate;

            watermarkTextBox.Text = settings.WatermarkText;
            SetWatermarkTextFont(settings.WatermarkTextFont);
            System.Drawing.Color c = settings.WatermarkTextColor;
            string hex = string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", c.A, c.R, c.G, c.B);
            foreach (SBrush brush in colorComboBox.Items)
                if (brush.Hex == hex)
                {
                    colorComboBox.SelectedItem = brush;
                    break;
                }
            textVerticalAlignmentComboBox.SelectedIndex = (int)settings.WatermarkTextVerticalAlignment;
            textHorizontalAlignmentComboBox.SelectedIndex = (int)settings.WatermarkTextHorizontalAlignment;
            SetMargin(settings.WaterMarkTextMargin, textLeftMarginTextBox, textTopMarginTextBox, textRightMarginTextBox, textBottomMarginTextBox);

            SetWatermarkImage(settings.WatermarkImage);
            imageWidthTextBox.Text = settings.WatermarkImageSize.Width.ToString();
            imageHeightTextBox.Text = settings.WatermarkImageSize.Height.ToString();
            imageVerticalAlignmentComboBox.SelectedIndex = (int)settings.WatermarkImageVerticalAlignment;
            imageHorizontalAlignmentComboBox.SelectedIndex = (int)settings.WatermarkImageHorizontalAlignment;
            SetMargin(settings.WaterMarkImageMargin, imageLeftMarginTextBox, imageTopMarginTextBox, imageRightMarginTextBox, imageBottomMarginTextBox);
        }

        private void SetMargin(WaterMarkMargin margin, TextBox left, TextBox top, TextBox right, TextBox bottom)
        {
            left.Text = margin.Left.ToString();
            top.Text = margin.Top.ToString();
            right.Text = margin.Right.ToString();
            bottom.Text = margin.Bottom.ToString();
        }

        /// <summary>
        /// Builds the settings from the controls, or shows why it cannot and returns null.
        /// </summary>
        private ConversionSettings GetSettings()
        {
            TextBox[] numberBoxes = { percentTextBox, widthTextBox, heightTextBox, imageWidthTextBox, imageHeightTextBox,
                                      textLeftMarginTextBox, textTopMarginTextBox, textRightMarginTextBox, textBottomMarginTextBox,
                                      imageLeftMarginTextBox, imageTopMarginTextBox, imageRightMarginTextBox, imageBottomMarginTextBox };
            int[] n = new int[numberBoxes.Length];
            for (int i = 0; i < numberBoxes.Length; i++)
                if (!int.TryParse(numberBoxes[i].Text, out n[i]))
                {
                    MessageBox.Show(rm.GetString("numberError", culture), rm.GetString("error", culture), MessageBoxButton.OK, MessageBoxImage.Warning);
                    numberBoxes[i].Focus();
                    return null;
                }

            ConversionSettings settings = new ConversionSettings(formats[outputFormatComboBox.SelectedIndex])
            {
                JpegSettings = (int)jpegQualitySlider.Value,
                FileNameFormat = fileNameFormatTextBox.Text,
                ImageResizingWay = percentRadioButton.IsChecked == true ? eResizingWay.Percent
                                 : customSizeRadioButton.IsChecked == true ? eResizingWay.Custom
                                 : eResizingWay.KeepOriginalSize,
                PercentValue = n[0],
                CustomImageSize = new System.Drawing.Size(n[1], n[2]),
                BlackAndWhite = blackAndWhiteCheckBox.IsChecked == true,
                Rotate = (eRatate)rotateComboBox.SelectedIndex,
                Flip = (eFlip)flipComboBox.SelectedIndex,
                FlipBeforeRotate = flipBeforeRotateCheckBox.IsChecked,
                WatermarkText = watermarkTextBox.Text,
                WatermarkTextFont = watermarkTextFont,
                WatermarkTextColor = System.Drawing.Color.FromArgb(Convert.ToInt32(((SBrush)colorComboBox.SelectedItem).Hex.Substring(1), 16)),
                WatermarkTextVerticalAlignment = (eVerticalAlignment)textVerticalAlignmentComboBox.SelectedIndex,
                WatermarkTextHorizontalAlignment = (eHorizontalAlignment)textHorizontalAlignmentComboBox.SelectedIndex,
                WaterMarkTextMargin = new WaterMarkMargin { Left = n[5], Top = n[6], Right = n[7], Bottom = n[8] },
                WatermarkImage = watermarkImage,
                WatermarkImageSize = new System.Drawing.Size(n[3], n[4]),
                WatermarkImageVerticalAlignment = (eVerticalAlignment)imageVerticalAlignmentComboBox.SelectedIndex,
                WatermarkImageHorizontalAlignment = (eHorizontalAlignment)imageHorizontalAlignmentComboBox.SelectedIndex,
                WaterMarkImageMargin = new WaterMarkMargin { Left = n[9], Top = n[10], Right = n[11], Bottom = n[12] },
            };

            if ((settings.ImageResizingWay == eResizingWay.Percent && settings.PercentValue == 0)
                || (settings.ImageResizingWay == eResizingWay.Custom && (n[1] == 0 || n[2] == 0))
                || (settings.WatermarkImage != null && (n[3] == 0 || n[4] == 0)))
            {
                MessageBox.Show(rm.GetString("sizeError", culture), rm.GetString("error", culture), MessageBoxButton.OK, MessageBoxImage.Warning);
                return null;
            }
            return settings;
        }

        private void AdjustCulture()
        {
            culture = CultureInfo.CreateSpecificCulture(Settings.Default.appculture);
            rm = new ResourceManager("ImagesConverter.Resources.strings", typeof(AdvancedOptionsWindow).Assembly);

            Title = rm.GetString("advancedOptionsButton", culture);
            generalTabItem.Header = rm.GetString("generalTabItem", culture);
            effectsTabItem.Header = rm.GetString("effectsTabItem", culture);
            textWatermarkTabItem.Header = rm.GetString("textWatermarkTabItem", culture);
            imageWatermarkTabItem.Header = rm.GetString("imageWatermarkTabItem", culture);

            outputFormatLabel.Content = rm.GetString("outputFormatLabel", culture);
            FillComboBox(outputFormatComboBox, rm.GetString("keepFormat", culture), "BMP", "GIF", "JPEG", "PNG", "TIFF");
            jpegQualityLabel.Content = rm.GetString("jpegQualityLabel", culture);
            fileNameFormatLabel.Content = rm.GetString("fileNameFormatLabel", culture);
            fileNameFormatHintTextBlock.Text = rm.GetString("fileNameFormatHint", culture);

            resizeGroupBox.Header = rm.GetString("resizeGroupBox", culture);
            keepSizeRadioButton.Content = rm.GetString("keepSizeRadioButton", culture);
            percentRadioButton.Content = rm.GetString("percentRadioButton", culture);
            customSizeRadioButton.Content = rm.GetString("customSizeRadioButton", culture);
            imageWidthLabel.Content = widthLabel.Content = rm.GetString("widthLabel", culture);
            imageHeightLabel.Content = heightLabel.Content = rm.GetString("heightLabel", culture);
            blackAndWhiteCheckBox.Content = rm.GetString("blackAndWhiteCheckBox", culture);
            rotateLabel.Content = rm.GetString("rotateLabel", culture);
            FillComboBox(rotateComboBox, GetStrings("rotate90CounterClockwise", "rotate90Clockwise", "rotate180", "noRotation"));
            flipLabel.Content = rm.GetString("flipLabel", culture);
            FillComboBox(flipComboBox, GetStrings("flipHorizontally", "flipVertically", "flipBoth", "noFlip"));
            flipBeforeRotateCheckBox.Content = rm.GetString("flipBeforeRotateCheckBox", culture);

            watermarkTextLabel.Content = rm.GetString("watermarkTextLabel", culture);
            fontButton.Content = rm.GetString("fontButton", culture);
            colorLabel.Content = rm.GetString("colorLabel", culture);
            watermarkImageLabel.Content = rm.GetString("watermarkImageLabel", culture);
            browseImageButton.Content = rm.GetString("browseButton", culture);
            removeImageButton.Content = rm.GetString("removeButton", culture);
            imageVerticalAlignmentLabel.Content = textVerticalAlignmentLabel.Content = rm.GetString("verticalAlignmentLabel", culture);
            imageHorizontalAlignmentLabel.Content = textHorizontalAlignmentLabel.Content = rm.GetString("horizontalAlignmentLabel", culture);
            imageMarginsLabel.Content = textMarginsLabel.Content = rm.GetString("marginsLabel", culture);
            // The alignment lists follow the numeric order of eVerticalAlignment and eHorizontalAlignment.
            FillComboBox(textVerticalAlignmentComboBox, GetStrings("top", "center", "bottom"));
            FillComboBox(imageVerticalAlignmentComboBox, GetStrings("top", "center", "bottom"));
            FillComboBox(textHorizontalAlignmentComboBox, GetStrings("left", "center", "right"));
            FillComboBox(imageHorizontalAlignmentComboBox, GetStrings("left", "center", "right"));

            previewButton.Content = rm.GetString("previewButton", culture);
            okButton.Content = rm.GetString("okButton", culture);
            cancelButton.Content = rm.GetString("cancelButton", culture);
        }

        private string[] GetStrings(params string[] names)
        {
            return Array.ConvertAll(names, name => rm.GetString(name, culture));
        }

        private static void FillComboBox(ComboBox comboBox, params string[] captions)
        {
            foreach (string caption in captions)
                comboBox.Items.Add(caption);
        }
    }
}
