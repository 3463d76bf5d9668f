/*
 * Declares reading one line, numbered lineno, between x1 and x2, into raw memory.
 */
namespace GarroDex {
    using System.Runtime.CompilerServices;

    public interface ILineReadable
    {
        unsafe void ReadLine(byte* p, uint lineno, uint x1, uint x2);
    }
}
