/*
 * Declares a readable and settable Bitmap thumbnail for an image source.
 */
namespace GarroDex {
    using System.Drawing;

    public interface IMThumbnailProvider
    {
        Bitmap Thumbnail { get; set; }
    }
}
