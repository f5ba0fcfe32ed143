using System.Drawing;
using System.Drawing.Imaging;

namespace ImagesConverter
{
    /// <summary>
    /// The options every image of a batch is converted with. The defaults change nothing but the
    /// format: the size is kept, there is no watermark, rotation or flip.
    /// </summary>
    public class ConversionSettings
    {
        /// <summary>
        /// imageType is the output format, or null to keep each source's format.
        /// </summary>
        public ConversionSettings(ImageFormat imageType)
        {
            ImageType = imageType;
            JpegSettings = 90;
            FileNameFormat = string.Empty;
            ImageResizingWay = eResizingWay.KeepOriginalSize;
            PercentValue = 100;
            Rotate = eRatate.Nothing;
            Flip = eFlip.Nothing;
            FlipBeforeRotate = false;
            WatermarkText = string.Empty;
            WatermarkTextFont = new Font("Tahoma", 20);
            WatermarkTextColor = Color.White;
            WatermarkTextVerticalAlignment = WatermarkImageVerticalAlignment = eVerticalAlignment.Bottom;
            WatermarkTextHorizontalAlignment = WatermarkImageHorizontalAlignment = eHorizontalAlignment.Right;
            WaterMarkTextMargin = new WaterMarkMargin();
            WaterMarkImageMargin = new WaterMarkMargin();
        }

        public ImageFormat ImageType { get; set; }

        /// <summary>
        /// JPEG quality, 0 to 100.
        /// </summary>
        public int JpegSettings { get; set; }

        /// <summary>
        /// Output name pattern read by ConversionTools.RenameImage; empty keeps the source name.
        /// </summary>
        public string FileNameFormat { get; set; }

        public eResizingWay ImageResizingWay { get; set; }
        public int PercentValue { get; set; }
        public Size CustomImageSize { get; set; }

        public bool BlackAndWhite { get; set; }
        public eRatate Rotate { get; set; }
        public eFlip Flip { get; set; }
        public bool? FlipBeforeRotate { get; set; }

        public string WatermarkText { get; set; }
        public Font WatermarkTextFont { get; set; }
        public Color WatermarkTextColor { get; set; }
        public eVerticalAlignment WatermarkTextVerticalAlignment { get; set; }
        public eHorizontalAlignment WatermarkTextHorizontalAlignment { get; set; }
        public WaterMarkMargin WaterMarkTextMargin { get; set; }

        /// <summary>
        /// null draws no image.
        /// </summary>
        public Image WatermarkImage { get; set; }
        public Size WatermarkImageSize { get; set; }
        public eVerticalAlignment WatermarkImageVerticalAlignment { get; set; }
        public eHorizontalAlignment WatermarkImageHorizontalAlignment { get; set; }
        public WaterMarkMargin WaterMarkImageMargin { get; set; }
    }
}
