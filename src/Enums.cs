/*
 * Holds the choices for flipping, rotating, resizing and aligning an image and for placing it
 * against text. Each member has an explicit value counting up from 0.
 */
namespace ImagesConverter {

    public enum eFlip {
        FlipHorizantally = 0,
        FlipVertically = 1,
        FlipHorizantallyAndVertically = 2,
        /// <summary>
        /// Nothing is 3, not 0, so a field of this type left at its default value means a
        /// horizontal flip, not no change.
        /// </summary>
        Nothing = 3,
    }

    public enum eHorizontalAlignment {
        Left = 0,
        Center = 1,
        Right = 2,
    }

    public enum eImageTextRelation {
        Overlay = 0,
        ImageBeforeText = 1,
        TextBeforeImage = 2,
        ImageAboveText = 3,
        TextAboveImage = 4,
    }

    public enum eRatate {
        Rotate90DegreeCounterClockwise = 0,
        Rotate90DegreeClockwise = 1,
        Rotate180Degree = 2,
        Nothing = 3,
    }

    public enum eResizingWay {
        KeepOriginalSize = 0,
        Percent = 1,
        Custom = 2,
    }

    public enum eVerticalAlignment {
        Top = 0,
        Center = 1,
        Bottom = 2,
    }
}
