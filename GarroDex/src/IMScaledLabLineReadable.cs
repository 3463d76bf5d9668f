/*
 * Joins the Lab and scaled contracts and adds ReadScaledLineLab, which takes ReadLineLab's
 * arguments plus a SizeF scale.
 */
namespace GarroDex {
    using System.Drawing;
    using System.Runtime.CompilerServices;

    public interface IMScaledLabLineReadable : IMLabLineReadable, IMScaledLineReadable, IMLineReadable
    {
        unsafe int ReadScaledLineLab(byte* p, uint line, uint x1, uint x2, bool vert, SizeF scale);
    }
}
