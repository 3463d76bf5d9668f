/*
 * Adds reads at a SizeF scale: ReadScaledLine reads a line at that scale, GetScaledSizePX gives
 * the pixel size for it, and string IDs can be registered, activated, disposed or deleted, with
 * their list and count exposed.
 */
namespace GarroDex {
    using System.Drawing;
    using System.Runtime.CompilerServices;

    public interface IMScaledLineReadable : IMLineReadable
    {
        void RegisterFor(string sID);
        void DeletePerminentlyFor(string sID);
        void DisposeFor(string sID);
        void ActivateFor(string sID);
        SizeF GetScaledSizePX(SizeF scale);
        unsafe int ReadScaledLine(byte* p, uint line, uint x1, uint x2, bool vert, SizeF scale);

        string[] GetRegisterIDs { get; }

        int RegisterCount { get; }
    }
}
