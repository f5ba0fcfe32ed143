/*
 * Batch image operations on GDI+ bitmaps: watermarking, resizing, renaming, grayscale conversion,
 * flipping, rotating, JPEG saving, format lookup and reading a date property. Every method is
 * static and keeps no state. Most operations return a new bitmap and leave the input untouched.
 * AddWatermark is the exception: it draws onto the bitmap it is given and returns that same
 * object. RotateImage relies on BoundingBox to size its output, and CreateNewImage chains
 * GetDecodeSize, ResizeImage and Save. GetNoImageAvailbleBitmap turns a GDI+ bitmap into a WPF
 * BitmapSource for display.
 */
using System;
using System.Linq;
using System.Text;
using System.Drawing;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

namespace ImagesConverter
{
    public static class ConversionTools
    {
        /// <summary>
        /// Overlays text and an image on top of an existing bitmap 
        /// </summary>
        /// <param name="original">An initialized bitmap object</param>
        /// <param name="watermarkText">Text to overlay on the image</param>
        /// <param name="font">Text font to use for the watermarkText</param>
        /// <param name="color">The color of the watermark text</param>
        /// <param name="textVerticalAlignment">The vertical alignment of the text to the parent image</param>
        /// <param name="textHorizontalAlignment">The horizontal alignment of the text to the parent image</param>
        /// <param name="watermarkImage">An initialized image object</param>
        /// <param name="imageVerticalAlignment">The vertical alignment of the image to the parent image</param>
        /// <param name="imageHorizontalAlignment">The horizontal alignment of the image to the parent image</param>
        /// <param name="imageMargin">The left and right margin values for the image</param>
        /// <param name="imageSize">The size of the overlay image</param>
        /// <returns>A new bitmap with the text and image overlayed on it</returns>
        public static System.Drawing.Bitmap AddWatermark(System.Drawing.Bitmap original,
                               string watermarkText,
                               System.Drawing.Font font, Color color,
                               eVerticalAlignment textVerticalAlignment,
                               eHorizontalAlignment textHorizontalAlignment,
                               WaterMarkMargin textMargin,
                               WaterMarkMargin imageMargin,
                               Image watermarkImage, eVerticalAlignment imageVerticalAlignment,
                               eHorizontalAlignment imageHorizontalAlignment, Size imageSize)
        {
            //This object will allow drawing on the image
            System.Drawing.Graphics grap = System.Drawing.Graphics.FromImage(original);
            // Text and image are placed independently, each with its own alignment and margins. An
            // empty string skips the text, and a null image skips the picture. Any alignment that
            // is not Left, Center, Top or Center falls to the default branch, which anchors to the
            // right or bottom edge.
            if (watermarkText != string.Empty)
            {
                float x = 0;
                float y = 0;

                //Measure the size required for the text
                SizeF stringSize = grap.MeasureString(watermarkText, font, original.Size);
                // Half the bitmap width uses integer division, so an odd width of 801 gives 400.
                // Example: width 800, text width 200, left margin 10, right margin 0, centered
                // gives x = 400 - 100 + 10 - 0 = 310.
                switch (textHorizontalAlignment)
                {
                    case eHorizontalAlignment.Left:
                        x = textMargin.Left;
                        break;
                    case eHorizontalAlignment.Center:
                        x = (original.Width / 2) - (stringSize.Width / 2) + textMargin.Left - textMargin.Right;
                        break;
                    default:
                        // Right alignment puts the text's right edge one right margin in from the
                        // bitmap edge. With width 800, margin 20 and text width 200, x = 580.
                        x = original.Width - textMargin.Right - stringSize.Width;
                        break;
                }

                switch (textVerticalAlignment)
                {
                    case eVerticalAlignment.Top:
                        y = textMargin.Top;
                        break;
                    case eVerticalAlignment.Center:
                        y = (original.Height / 2) - (stringSize.Height / 2) +
                                  textMargin.Top - textMargin.Bottom;
                        break;
                    default:
                        // Bottom alignment works the same way vertically. With height 600, bottom
                        // margin 10 and text height 30, y = 560.
                        y = original.Height - textMargin.Bottom - stringSize.Height;
                        break;
                }

                //Draw the text
                using (SolidBrush brush = new SolidBrush(color))
                    grap.DrawString(watermarkText, font, brush,
                                    new System.Drawing.RectangleF(new PointF(x, y), stringSize));
            }

            if (watermarkImage != null)
            {
                //set some default values
                float imageX = 0;
                float imageY = 0;

                //calculate the horizontal starting position
                switch (imageHorizontalAlignment)
                {
                    case eHorizontalAlignment.Left:
                        imageX = imageMargin.Left;
                        break;
                    case eHorizontalAlignment.Center:
                        // As for the text, the left margin is added and the right margin
                        // subtracted. Example: width 800, image width 100, left 10, right 0 gives 400 -
                        // 50 + 10 - 0 = 360.
                        imageX = (original.Width / 2) - (imageSize.Width / 2) + imageMargin.Left - imageMargin.Right;
                        break;
                    default:
                        imageX = original.Width - imageMargin.Right - imageSize.Width;
                        break;
                }

                //calculate the vertical starting position
                switch (imageVerticalAlignment)
                {
                    case eVerticalAlignment.Top:
                        imageY = imageMargin.Top;
                        break;
                    case eVerticalAlignment.Center:
                        imageY = (original.Height / 2) - (imageSize.Height / 2) +
                                  imageMargin.Top - imageMargin.Bottom;
                        break;
                    default:
                        imageY = original.Height - imageMargin.Bottom - imageSize.Height;
                        break;
                }

                //Draw the image
                grap.DrawImage(watermarkImage, imageX, imageY, imageSize.Width, imageSize.Height);
            }

            //release any resources held by the GDI+ object
            grap.Dispose();
            // The same bitmap that was passed in comes back, now modified in place.
            return original;
        }

        //Supported resize method with this specific size
        public static System.Drawing.Bitmap ResizeImage(System.Drawing.Bitmap original, System.Drawing.Size newSize)
        {
            // The new bitmap is stretched to exactly newSize, so the aspect ratio is kept only if
            // the caller passes a proportional size.
            System.Drawing.Bitmap image = new System.Drawing.Bitmap(original, newSize);
            return image;
        }
        //Supported resize method with percent size
        public static System.Drawing.Bitmap ResizeImage(System.Drawing.Bitmap original, int percent)
        {
            // Multiplication happens before the integer division. At 50 percent, 1024 * 50 / 100
            // gives 512, and 333 * 50 / 100 truncates to 166. A result of zero width or height is
            // rejected by the Bitmap constructor.
            System.Drawing.Bitmap image = new System.Drawing.Bitmap(original,
                   new System.Drawing.Size(original.Width * percent / 100, original.Height * percent / 100));
            return image;
        }

        //The function converts the old name to a new one acording to user format
        //with two atributes/seats , first for the index and second for the original name
        public static string RenameImage(string format, string imageName, string extension, int index)
        {
            //check where are located the name format and the number
            if (format.LastIndexOf("{i}") < format.LastIndexOf("{fn}"))
            {
                // Placeholders are numbered by their order in the pattern. Example:
                // "photo_{i}_{fn}" with name "beach", index 3 and ".jpg" becomes "photo_{0}_{1}"
                // and then "photo_3_beach.jpg". Literal braces elsewhere in the pattern make
                // string.Format throw.
                format = format.Replace("{i}", "{0}");
                format = format.Replace("{fn}", "{1}");
                return string.Format(format, index, imageName) + extension;
            }
            else
            {
                // This branch runs when "{fn}" comes after "{i}" or is absent. If neither
                // placeholder exists, both LastIndexOf calls return -1 and the pattern is used as
                // it stands.
                format = format.Replace("{fn}", "{0}");
                format = format.Replace("{i}", "{1}");
                return string.Format(format, imageName, index) + extension;
            }
        }

        /// <summary>
        /// The function converts a picture to black and white using matrix transformation.
        /// </summary>
        /// <param name="original">Input: A Bitmap</param>
        /// <returns>Output: Bitmap in black and white</returns>
        public static Bitmap ConvertBlackAndWhite(Bitmap original)
        {
            //create new image
            Bitmap bmp = new Bitmap(original.Width, original.Height);

            ////create graphics
            Graphics g = Graphics.FromImage(bmp);

            //create the grayscale ColorMatrix
            ColorMatrix colorMatrix = new ColorMatrix(new float[][]
                {
                    new float[] {.3f, .3f, .3f, 0, 0},
                    new float[] {.59f, .59f, .59f, 0, 0},
                    new float[] {.11f, .11f, .11f, 0, 0},
                    new float[] {0, 0, 0, 1, 0},
                    new float[] {0, 0, 0, 0, 1}
                });

            //create some image attributes
            ImageAttributes attributes = new ImageAttributes();

            //set the color matrix attribute
            attributes.SetColorMatrix(colorMatrix);
            // Each output channel is 0.3R + 0.59G + 0.11B and alpha is kept. Example: pixel (100,
            // 200, 50) gives 30 + 118 + 5.5 = 153.5 in all three channels, which produces a gray.
            g.DrawImage(original, new Rectangle(0, 0, original.Width, original.Height),
                        0, 0, original.Width, original.Height, GraphicsUnit.Pixel, attributes);

            //dispose the Graphics object
            g.Dispose();
            attributes.Dispose();
            // The output is a new bitmap of the same size, and the original is not changed.
            return bmp;

        }

        /// <summary>
        /// Saves a Bitmap object to specified path with specified JPEG settings
        /// </summary>
        /// <param name="bitmap">The Bitmap object to be saved</param>
        /// <param name="destinationPath">where to save the image including the image name and jpeg extension</param>
        /// <param name="jpegSettings">value representing the desired jpeg quality setting (0-100, 100 beeing the best quality)</param>
        public static void SaveImageWithJpegSetting(Bitmap bitmap, string destinationPath, int jpegSettings)
        {
            //find the jpeg encoder
            ImageCodecInfo[] codecs = ImageCodecInfo.GetImageEncoders();
            // If several encoders report the JPEG MIME type, the loop keeps the last one.
            ImageCodecInfo encoder = null;
            foreach (ImageCodecInfo codec in codecs)
            {
                if (codec.MimeType == "image/jpeg")
                {
                    encoder = codec;
                }
            }

            //create the encoder settings and set the quality parameter
            EncoderParameters encoderParameters = new EncoderParameters();
            // A parameterless EncoderParameters holds exactly one slot, so the quality setting is
            // the only parameter passed to the encoder.
            encoderParameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, jpegSettings);

            //save the image using the selected settings
            bitmap.Save(destinationPath, encoder, encoderParameters);
            encoderParameters.Dispose();
        }

        /// <summary>
        /// Returns a new bitmap of the same size drawn through a mirror transform.
        /// </summary>
        public static Bitmap FlipImage(Bitmap orgBit, bool flipHorizontally, bool flipVertically)
        {
            Bitmap bmp = new Bitmap(orgBit.Width, orgBit.Height);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                System.Drawing.Drawing2D.Matrix mtrx = null;

                // Both flags set negates both axes, and the appended translation moves the result
                // back into view. In a 100x80 bitmap, point (10, 20) maps to (-10, -20) and then
                // to (90, 60).
                if (flipVertically && flipHorizontally == true)
                {
                    mtrx = new System.Drawing.Drawing2D.Matrix(-1, 0, 0, -1, 0, 0);
                    mtrx.Translate(bmp.Width, bmp.Height, MatrixOrder.Append);
                }
                else if (flipVertically)
                {
                    // Only y is negated and shifted by the height, so in an 80-high bitmap row 20
                    // lands on row 60.
                    mtrx = new System.Drawing.Drawing2D.Matrix(1, 0, 0, -1, 0, 0);
                    mtrx.Translate(0, bmp.Height, MatrixOrder.Append);
                }
                else if (flipHorizontally)
                {
                    // Only x is negated and shifted by the width, so in a 100-wide bitmap column
                    // 10 lands on column 90.
                    mtrx = new System.Drawing.Drawing2D.Matrix(-1, 0, 0, 1, 0, 0);
                    mtrx.Translate(bmp.Width, 0, MatrixOrder.Append);
                }

                // With neither flag set there is no matrix, and the image is copied as it is.
                if (mtrx != null)
                    g.Transform = mtrx;
                // The size is given in pixels, so a source whose resolution is not the new
                // bitmap's is not drawn larger or smaller.
                g.DrawImage(orgBit, 0, 0, orgBit.Width, orgBit.Height);
                // The matrix is disposed after drawing, while the using block disposes the
                // Graphics and keeps bmp alive for the caller.
                mtrx?.Dispose();
            }
            return bmp;
        }

        /// <summary>
        /// The rotation is in degrees around the image centre. The result grows to the axis-aligned
        /// box that holds the rotated image, so 100x50 rotated by 90 comes out 50x100.
        /// </summary>
        public static Bitmap RotateImage(Bitmap bmpSrc, float theta)
        {
            Matrix mtxSrc = new Matrix();
            // Moving the centre to the origin first makes the following rotation turn around the
            // image centre. The halves use integer division.
            mtxSrc.Translate(-bmpSrc.Width / 2, -bmpSrc.Height / 2, MatrixOrder.Append);
            mtxSrc.RotateAt(theta, new Point(0, 0), MatrixOrder.Append);

            using (GraphicsPath pth = new GraphicsPath())
            {
                // The three points are the top-left, top-right and bottom-left corners, which is
                // the parallelogram DrawImage expects. The fourth corner is implied.
                pth.AddPolygon(new Point[] { 
                            new Point(0,0),
                            new Point(bmpSrc.Width, 0),
                            new Point(0, bmpSrc.Height)});
                pth.Transform(mtxSrc);
                PointF[] pts = pth.PathPoints;
                // The same matrix is applied to all four corners there, so the destination is
                // exactly large enough for the rotated image.
                Rectangle rct = BoundingBox(bmpSrc, mtxSrc);
                mtxSrc.Dispose();
                Bitmap bmpDest = new Bitmap(rct.Width, rct.Height);
                using (Graphics grp = Graphics.FromImage(bmpDest))
                {
                    Matrix mtxOffset = new Matrix();
                    
                    // The transformed points are centred on (0, 0), and this shift moves them to
                    // the middle of the destination bitmap.
                    mtxOffset.Translate(bmpDest.Width / 2, bmpDest.Height / 2, MatrixOrder.Append);
                    grp.Transform = mtxOffset;
                    grp.DrawImage(bmpSrc, pts);
                    mtxOffset.Dispose();
                    // The bitmap is returned from inside both using blocks, which dispose the
                    // Graphics and the path but not the bitmap.
                    return bmpDest;
                }
            }
        }

        /// <summary>
        /// Returns the rounded axis-aligned bounds of the image rectangle after the matrix is
        /// applied. A 100x100 image rotated 45 degrees gives a box of about 141x141.
        /// </summary>
        private static Rectangle BoundingBox(System.Drawing.Image img, Matrix matrix)
        {
            GraphicsUnit gu = new GraphicsUnit();
            // For a bitmap, GetBounds starts at (0, 0) and spans the pixel width and height, and
            // the unit argument receives the unit of that rectangle.
            Rectangle rImg = Rectangle.Round(img.GetBounds(ref gu));

            // Transform the four points of the image, to get the resized bounding box.  
            Point topLeft = new Point(rImg.Left, rImg.Top);
            Point topRight = new Point(rImg.Right, rImg.Top);
            Point bottomRight = new Point(rImg.Right, rImg.Bottom);
            Point bottomLeft = new Point(rImg.Left, rImg.Bottom);
            Point[] points = new Point[] { topLeft, topRight, bottomRight, bottomLeft };
            // The four corners are joined with line segments, so the transformed path bounds cover
            // every rotated corner.
            using (GraphicsPath boundsPath = new GraphicsPath(points,
                                                      new byte[] {(byte) PathPointType.Start,
                                                                   (byte) PathPointType.Line,
                                                                   (byte) PathPointType.Line,
                                                                   (byte) PathPointType.Line}))
            {
                boundsPath.Transform(matrix);
                return Rectangle.Round(boundsPath.GetBounds());
            }
        }

        /// <summary>
        /// Returns the noimage avilable bitmap source to be used as the display image, when there are no images to display
        /// </summary>
        public static BitmapSource GetNoImageAvailbleBitmap(string msg)
        {
            // A fixed 200x200 white tile with a gray border and the message centred. The result is
            // returned as a WPF BitmapSource.
            Bitmap img = new Bitmap(200, 200);
            Graphics g = Graphics.FromImage(img);
            // The rectangle is 199 wide and high because DrawRectangle covers one pixel more than
            // its size. This keeps the right and bottom border lines inside the 200-pixel bitmap.
            Rectangle rec = new Rectangle(0, 0, 199, 199);
            g.FillRectangle(Brushes.White, rec);
            Pen pen = new Pen(Brushes.Gray, 1);
            g.DrawRectangle(pen, rec);
            StringFormat sf = new StringFormat();
            sf.Alignment = StringAlignment.Center;
            sf.LineAlignment = StringAlignment.Center;
            Font font = new Font("Tahoma", 20);
            g.DrawString(msg, font, Brushes.Gray, rec, sf);
            font.Dispose();
            sf.Dispose();
            pen.Dispose();
            g.Dispose();
            // The GDI+ bitmap goes to WPF through an HBITMAP handle, with no source rectangle and
            // default size options. WPF copies the pixels, so the handle is deleted afterwards.
            IntPtr hBitmap = img.GetHbitmap();
            BitmapSource source = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            DeleteObject(hBitmap);
            img.Dispose();
            return source;
        }

        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// Gets the decoded image sizes with consideration to new hight and width factors
        /// </summary>
        public static void GetDecodeSize(ref int originalHeight, ref int originalWidth, int newHeight, int newWidth)
        {
            //calcute new size
            float scalePercent;

            //if width is longer than height
            if (originalWidth > originalHeight)
            {
                // The shorter side over the longer side gives the ratio. Example: 400x300 with
                // newWidth 200 gives scale 0.75, width 200 and height round(150) = 150.
                scalePercent = (float)originalHeight / (float)originalWidth;
                originalWidth = newWidth;
                originalHeight = (int)Math.Round(originalWidth * scalePercent);
            }
            else
            {
                // Square images take this branch with scale 1, so both sides become newHeight.
                scalePercent = ((float)originalWidth / (float)originalHeight);
                originalHeight = newHeight;
                originalWidth = (int)Math.Round(originalHeight * scalePercent);
            }
        }

        /// <summary>
        /// Matches a file extension to a specific image format
        /// </summary>
        /// <returns>ImageFormat - extension</returns>
        public static ImageFormat GetImageFormatFromExtension(string extension)
        {
            // Matching is exact and case-sensitive and includes the dot. ".JPG" or ".tif" returns
            // null, so callers should lower-case first and handle null.
            switch (extension)
            {
                case (".bmp"):
                    return ImageFormat.Bmp;
                case (".gif"):
                    return ImageFormat.Gif;
                case (".jpg"):
                case (".jpeg"):
                    return ImageFormat.Jpeg;
                case (".png"):
                    return ImageFormat.Png;
                case (".tiff"):
                    return ImageFormat.Tiff;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Resizes the image
        /// </summary>
        public static string CreateNewImage(Bitmap image, string imagePath, int height, int width)
        {
            // The image is resized only when it exceeds both limits. If it is larger in just one
            // dimension, it is saved at its current size.
            Bitmap original = image;
            if (image.Height > height && image.Width > width)
            {
                int orgHeight = image.Height;
                int orgWidth = image.Width;
                GetDecodeSize(ref orgHeight, ref orgWidth, height, width);
                image = ResizeImage(image, new Size(orgWidth, orgHeight));
            }
            // Whether or not it was resized, the bitmap is written to imagePath in the format of
            // the bitmap passed in, and the same path is returned to the caller. The resized copy
            // is disposed; the caller's bitmap is left to the caller.
            image.Save(imagePath, original.RawFormat);
            if (image != original)
                image.Dispose();
            return imagePath;
        }

        public static bool IsSupportedFile(string path)
        {
            // Lower-casing means ".JPG" is accepted. A path with no extension yields an empty
            // string and returns false.
            string fileFormat = System.IO.Path.GetExtension(path).ToLower();
            return (fileFormat == ".bmp" || fileFormat == ".jpeg" || fileFormat == ".jpg"
                    || fileFormat == ".png" || fileFormat == ".tiff" || fileFormat == ".gif");
        }

        /// <summary>
        /// Gets the date the the image was taken
        /// </summary>
        public static string GetImageTakenDate(Bitmap image)
        {
            //no exif data
            foreach (System.Drawing.Imaging.PropertyItem item in image.PropertyItems)
            {
                // Only the first property with this id is used, and its bytes are decoded as
                // ASCII. The string "none" is returned when the image has no such property.
                if (item.Id == 0x9003)
                {
                    return GetDate(new ASCIIEncoding().GetString(item.Value));
                }
            }
            return "none";
        }

        /// <summary>
        /// Parses a string to ahorter name format
        /// </summary>
        private static string GetDate(string date)
        {

            // The value must contain a space. Colons before the first space become slashes, and
            // the final character of the value is dropped. Example: "1:2:3 x!" becomes "1/2/3 x".
            int remain = date.IndexOf(' ');
            return date.Substring(0, remain).Replace(':', '/') + date.Substring(remain, date.Length - remain - 1);
        }
    }
}
