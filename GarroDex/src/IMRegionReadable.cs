/*
 * Adds reading a Rectangle region into memory with stride dStride, through IntPtr or byte pointer,
 * returning a Size.
 */
namespace GarroDex {
    using System;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Runtime.CompilerServices;

    public interface IMRegionReadable : IMLineReadable
    {
        Size ReadRegion(IntPtr ptr, uint dStride, Rectangle rc, bool vert);
        unsafe Size ReadRegion(byte* p, uint dStride, Rectangle rc, bool vert);
    }
}
