/*
 * Adds ReadScaledRegion, which reads the source rectangle rcS into a destination of size szD and
 * stride dStride.
 */
namespace GarroDex {
    using System.Drawing;
    using System.Runtime.CompilerServices;

    public interface IMScaledRegionReadable : IMScaledLineReadable, IMRegionReadable, IMLineReadable
    {
        unsafe Size ReadScaledRegion(byte* p, int dStride, Size szD, Rectangle rcS, bool vert);
    }
}
