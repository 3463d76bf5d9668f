/*
 * Declares writing a numbered line from either an IntPtr or a byte pointer.
 */
namespace GarroDex {
    using System;
    using System.Runtime.CompilerServices;

    public interface IMLineWritable
    {
        void WriteLine(IntPtr ptr, uint line);
        unsafe void WriteLine(byte* p, uint line);
    }
}
