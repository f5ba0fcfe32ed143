/*
 * Holds the data for one image in the list: text fields for name, format, size and dates, pixel
 * height and width, and a thumbnail path and image. In the conversion dialog, PhotoPath is the
 * field read to load each image and to delete its source, and it is also the object's text form.
 */
using System.Windows.Media;


namespace ImagesConverter
{
    public class Photo
    {
        public string PhotoName
        {
            get;
            set;
        }

        public string PhotoFormat
        {
            get;
            set;
        }

        public string PhotoPath
        {
            get;
            set;
        }

        public string PhotoSize
        {
            get;
            set;
        }

        public string DateModified
        {
            get;
            set;
        }

        public string DateCreated
        {
            get;
            set;
        }

        public int PhotoHeight
        {
            get;
            set;
        }

        public int PhotoWidth
        {
            get;
            set;
        }

        public string PhotoTakenDateTime
        {
            get;
            set;
        }

        public string ThumbnailPhotoPath
        {
            get;
            set;
        }

        public ImageSource ThumbnailImage
        {
            get;
            set;
        }

        /// <summary>
        /// Returns PhotoPath, which is null until it is set.
        /// </summary>
        public override string ToString()
        {
            return PhotoPath;
        }
    }
}
