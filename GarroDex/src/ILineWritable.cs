/*
 * Declares writing one numbered line from a raw byte pointer into a target.
 */
namespace GarroDex {
    using System.Runtime.CompilerServices;

    public interface ILineWritable
    {
        unsafe void WriteLine(byte* p, uint lineno);
    }
}
