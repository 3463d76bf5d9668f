/*
 * Adds ReadLineLab, taking ReadLine's pointer arguments, and SetInputProfile, which takes a path
 * string.
 */
namespace GarroDex {
    using System.Runtime.CompilerServices;

    public interface IMLabLineReadable : IMLineReadable
    {
        unsafe int ReadLineLab(byte* p, uint line, uint x1, uint x2, bool vert);
        void SetInputProfile(string path);
    }
}
