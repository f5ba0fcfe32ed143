using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace ImagesConverter.Tests
{
    public class ConversionToolsTests
    {
        private static Bitmap Filled(int width, int height, Color color)
        {
            Bitmap bitmap = new Bitmap(width, height);
            using (Graphics g = Graphics.FromImage(bitmap))
                g.Clear(color);
            return bitmap;
        }

        private static bool IsRed(Color c)
        {
            return c.R > 200 && c.G < 60 && c.B < 60;
        }

        [Fact]
        public void DefaultSettingsLeaveThePictureUnchanged()
        {
            // The watermark step runs for every image; fresh settings must draw nothing.
            Bitmap original = Filled(60, 40, Color.White);
            original.SetPixel(3, 4, Color.Red);
            ConversionSettings s = new ConversionSettings(ImageFormat.Png);

            Bitmap result = ConversionTools.AddWatermark(original, s.WatermarkText, s.WatermarkTextFont, s.WatermarkTextColor,
                s.WatermarkTextVerticalAlignment, s.WatermarkTextHorizontalAlignment, s.WaterMarkTextMargin, s.WaterMarkImageMargin,
                s.WatermarkImage, s.WatermarkImageVerticalAlignment, s.WatermarkImageHorizontalAlignment, s.WatermarkImageSize);

            Assert.Equal(Color.Red.ToArgb(), result.GetPixel(3, 4).ToArgb());
            Assert.Equal(Color.White.ToArgb(), result.GetPixel(30, 20).ToArgb());
        }

        [Fact]
        public void ResizeImageByPercentAndToCustomSize()
        {
            Bitmap original = new Bitmap(333, 200);

            Assert.Equal(new Size(166, 100), ConversionTools.ResizeImage(original, 50).Size);
            Assert.Equal(new Size(40, 70), ConversionTools.ResizeImage(original, new Size(40, 70)).Size);
        }

        [Fact]
        public void ConvertBlackAndWhiteWeighsTheChannels()
        {
            Bitmap original = Filled(4, 4, Color.FromArgb(100, 200, 50));

            Color grey = ConversionTools.ConvertBlackAndWhite(original).GetPixel(1, 1);

            Assert.Equal(grey.R, grey.G);
            Assert.Equal(grey.G, grey.B);
            Assert.InRange(grey.R, 152, 155);
            Assert.Equal(Color.FromArgb(100, 200, 50).ToArgb(), original.GetPixel(1, 1).ToArgb());
        }

        [Theory]
        [InlineData(true, false, 89, 20)]
        [InlineData(false, true, 10, 59)]
        [InlineData(true, true, 89, 59)]
        [InlineData(false, false, 10, 20)]
        public void FlipImageMovesAMarkedPixel(bool horizontally, bool vertically, int x, int y)
        {
            Bitmap original = Filled(100, 80, Color.White);
            original.SetPixel(10, 20, Color.Red);

            Bitmap flipped = ConversionTools.FlipImage(original, horizontally, vertically);

            Assert.True(IsRed(flipped.GetPixel(x, y)));
            Assert.Equal(x == 10 && y == 20, IsRed(flipped.GetPixel(10, 20)));
        }

        [Fact]
        public void RotateImageSwapsSidesForAQuarterTurn()
        {
            Bitmap original = new Bitmap(100, 50);

            Assert.Equal(new Size(50, 100), ConversionTools.RotateImage(original, 90).Size);
            Assert.Equal(new Size(50, 100), ConversionTools.RotateImage(original, -90).Size);
            Assert.Equal(new Size(100, 50), ConversionTools.RotateImage(original, 180).Size);
        }

        [Theory]
        [InlineData(eVerticalAlignment.Top, eHorizontalAlignment.Left, 5, 7, 0, 0, 5, 7)]
        [InlineData(eVerticalAlignment.Bottom, eHorizontalAlignment.Right, 0, 0, 3, 2, 87, 68)]
        [InlineData(eVerticalAlignment.Center, eHorizontalAlignment.Center, 10, 4, 0, 0, 55, 39)]
        public void WatermarkImageLandsByAlignmentAndMargins(eVerticalAlignment vertical, eHorizontalAlignment horizontal,
            int left, int top, int right, int bottom, int x, int y)
        {
            WaterMarkMargin margin = new WaterMarkMargin { Left = left, Top = top, Right = right, Bottom = bottom };

            Bitmap result = ConversionTools.AddWatermark(Filled(100, 80, Color.White), string.Empty, SystemFonts.DefaultFont, Color.Black,
                eVerticalAlignment.Top, eHorizontalAlignment.Left, new WaterMarkMargin(), margin,
                Filled(10, 10, Color.Red), vertical, horizontal, new Size(10, 10));

            // The 10x10 mark covers x to x + 9 and y to y + 9.
            Assert.True(IsRed(result.GetPixel(x + 1, y + 1)));
            Assert.True(IsRed(result.GetPixel(x + 8, y + 8)));
            Assert.False(IsRed(result.GetPixel(x - 2, y - 2)));
            Assert.False(IsRed(result.GetPixel(x + 11, y + 11)));
        }

        private static bool HasDarkPixel(Bitmap bitmap, Rectangle area)
        {
            for (int x = area.Left; x < area.Right; x++)
                for (int y = area.Top; y < area.Bottom; y++)
                    if (bitmap.GetPixel(x, y).R < 128)
                        return true;
            return false;
        }

        [Theory]
        [InlineData(eVerticalAlignment.Top, eHorizontalAlignment.Left, 0, 0)]
        [InlineData(eVerticalAlignment.Bottom, eHorizontalAlignment.Right, 200, 100)]
        public void WatermarkTextLandsInTheAlignedCorner(eVerticalAlignment vertical, eHorizontalAlignment horizontal, int markedLeft, int markedTop)
        {
            Font font = new Font(FontFamily.GenericSansSerif, 24);
            WaterMarkMargin margin = new WaterMarkMargin { Left = 4, Top = 4, Right = 4, Bottom = 4 };

            Bitmap result = ConversionTools.AddWatermark(Filled(400, 200, Color.White), "WW", font, Color.Black,
                vertical, horizontal, margin, new WaterMarkMargin(), null, eVerticalAlignment.Top, eHorizontalAlignment.Left, Size.Empty);

            Assert.True(HasDarkPixel(result, new Rectangle(markedLeft, markedTop, 200, 100)));
            Assert.False(HasDarkPixel(result, new Rectangle(200 - markedLeft, 100 - markedTop, 200, 100)));
        }

        [Fact]
        public void SaveImageWithJpegSettingTradesSizeForQuality()
        {
            Bitmap bitmap = new Bitmap(120, 90);
            for (int x = 0; x < 120; x++)
                for (int y = 0; y < 90; y++)
                    bitmap.SetPixel(x, y, Color.FromArgb((x * 7) % 256, (y * 13) % 256, (x * y) % 256));
            string low = Path.GetTempFileName();
            string high = Path.GetTempFileName();

            ConversionTools.SaveImageWithJpegSetting(bitmap, low, 10);
            ConversionTools.SaveImageWithJpegSetting(bitmap, high, 90);

            Assert.True(new FileInfo(low).Length < new FileInfo(high).Length);
            using (Image saved = Image.FromFile(high))
                Assert.Equal(ImageFormat.Jpeg.Guid, saved.RawFormat.Guid);
            File.Delete(low);
            File.Delete(high);
        }

        [Fact]
        public void RenameImageFillsTheNumberAndNameInEitherOrder()
        {
            Assert.Equal("photo_3_beach.jpg", ConversionTools.RenameImage("photo_{i}_{fn}", "beach", ".jpg", 3));
            Assert.Equal("beach-7.png", ConversionTools.RenameImage("{fn}-{i}", "beach", ".png", 7));
        }

        [Theory]
        [InlineData(400, 300)]
        [InlineData(300, 400)]
        public void GetDecodeSizeKeepsTheShapeInsideTheBox(int width, int height)
        {
            int newHeight = height, newWidth = width;

            ConversionTools.GetDecodeSize(ref newHeight, ref newWidth, 200, 200);

            Assert.InRange(newWidth, 1, 200);
            Assert.InRange(newHeight, 1, 200);
            Assert.Equal(200, System.Math.Max(newWidth, newHeight));
            Assert.Equal(width > height, newWidth > newHeight);
            Assert.InRange((double)newWidth / newHeight, (double)width / height * 0.95, (double)width / height * 1.05);
        }

        [Fact]
        public void CreateNewImageShrinksOnlyWhenBothSidesExceed()
        {
            string wide = Path.GetTempFileName();
            string large = Path.GetTempFileName();

            MemoryStream jpeg = new MemoryStream();
            new Bitmap(600, 450).Save(jpeg, ImageFormat.Jpeg);

            ConversionTools.CreateNewImage(new Bitmap(500, 100), wide, 300, 300);
            ConversionTools.CreateNewImage(new Bitmap(jpeg), large, 300, 300);

            using (Image image = Image.FromFile(wide))
                Assert.Equal(new Size(500, 100), image.Size);
            // The resized copy keeps the JPEG format of the bitmap it was made from.
            using (Image image = Image.FromFile(large))
            {
                Assert.Equal(new Size(300, 225), image.Size);
                Assert.Equal(ImageFormat.Jpeg.Guid, image.RawFormat.Guid);
            }
            File.Delete(wide);
            File.Delete(large);
        }

        [Fact]
        public void SupportedFilesHaveAnOutputFormat()
        {
            Assert.True(ConversionTools.IsSupportedFile(@"C:\photos\Beach.JPG"));
            Assert.False(ConversionTools.IsSupportedFile("notes.txt"));
            Assert.False(ConversionTools.IsSupportedFile("README"));
            foreach (string extension in new[] { ".bmp", ".gif", ".jpg", ".jpeg", ".png", ".tiff" })
            {
                Assert.True(ConversionTools.IsSupportedFile("a" + extension));
                Assert.NotNull(ConversionTools.GetImageFormatFromExtension(extension));
            }
            Assert.Equal(ImageFormat.Jpeg, ConversionTools.GetImageFormatFromExtension(".jpeg"));
            Assert.Null(ConversionTools.GetImageFormatFromExtension(".txt"));
        }

        [Fact]
        public void GetImageTakenDateReadsTheExifDate()
        {
            MemoryStream stream = new MemoryStream();
            new Bitmap(40, 30).Save(stream, ImageFormat.Jpeg);
            byte[] jpeg = stream.ToArray();
            // An Exif APP1 segment: IFD0 points to an Exif IFD at offset 26 whose one entry is the
            // original date, tag 0x9003, ASCII, 20 bytes at offset 44.
            byte[] tiff = new byte[] { 0x49, 0x49, 0x2A, 0, 8, 0, 0, 0, 1, 0, 0x69, 0x87, 4, 0, 1, 0, 0, 0, 26, 0, 0, 0, 0, 0, 0, 0,
                                       1, 0, 0x03, 0x90, 2, 0, 20, 0, 0, 0, 44, 0, 0, 0, 0, 0, 0, 0 }
                .Concat(Encoding.ASCII.GetBytes("2020:01:02 03:04:05\0")).ToArray();
            byte[] payload = Encoding.ASCII.GetBytes("Exif\0\0").Concat(tiff).ToArray();
            byte[] app1 = new byte[] { 0xFF, 0xE1, 0, (byte)(payload.Length + 2) }.Concat(payload).ToArray();
            string withDate = Path.GetTempFileName();
            string withoutDate = Path.GetTempFileName();
            File.WriteAllBytes(withDate, jpeg.Take(2).Concat(app1).Concat(jpeg.Skip(2)).ToArray());
            File.WriteAllBytes(withoutDate, jpeg);

            using (Bitmap image = new Bitmap(withDate))
                Assert.Equal("2020/01/02 03:04:05", ConversionTools.GetImageTakenDate(image));
            using (Bitmap image = new Bitmap(withoutDate))
                Assert.Equal("none", ConversionTools.GetImageTakenDate(image));
            File.Delete(withDate);
            File.Delete(withoutDate);
        }
    }
}
