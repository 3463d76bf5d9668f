/*
 * Adds a resolution, a physical position and a physical dimension, all as float values.
 */
namespace GarroDex {
    using System.Drawing;

    public interface IMPysicalLineReadable : IMScaledLineReadable, IMLineReadable
    {
        SizeF Resolution { get; }

        PointF PysicalPosition { get; }

        SizeF PysicalDimension { get; }
    }
}
