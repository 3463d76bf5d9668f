/*
 * Declares reading lines in order through a byte pointer, with no line index, beside Size and
 * PixelDesc.
 */
namespace GarroDex {
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Runtime.CompilerServices;

    public interface IMSequentialLineReadable
    {
        unsafe void ReadLine(byte* p);

        Size Size { get; }

        FileImageReader.PixelDescription PixelDesc { get; }
    }
}
