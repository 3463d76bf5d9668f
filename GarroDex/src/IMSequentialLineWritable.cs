/*
 * Declares writing lines in order through a byte pointer, with no line index.
 */
namespace GarroDex {
    using System.Runtime.CompilerServices;

    public interface IMSequentialLineWritable
    {
        unsafe void WriteLine(byte* p);
    }
}
