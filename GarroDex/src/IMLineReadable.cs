/*
 * Random-access line reading: ReadLine takes a line index, an x1 to x2 span and a vert flag,
 * through IntPtr or byte-pointer overloads, beside Size and PxDesc.
 */
namespace GarroDex {
    using System;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Runtime.CompilerServices;

    public interface IMLineReadable
    {
        int ReadLine(IntPtr ptr, uint line, uint x1, uint x2, bool vert);
        unsafe int ReadLine(byte* p, uint line, uint x1, uint x2, bool vert);

        Size Size { get; }

        FileImageReader.PixelDescription PxDesc { get; }
    }
}
