using System;

namespace GarroDex
{
    /// <summary>
    /// Holds a work buffer taken from MemoryLocker; converts to and from its byte[] so it can be
    /// handed back with MemoryLocker.Unlock.
    /// </summary>
    public class OperationBuffer
    {
        public byte[] m_Buffer;

        public OperationBuffer(byte[] buffer)
        {
            m_Buffer = buffer;
        }

        public static implicit operator OperationBuffer(byte[] buffer)
        {
            return buffer == null ? null : new OperationBuffer(buffer);
        }

        public static implicit operator byte[](OperationBuffer opb)
        {
            return opb == null ? null : opb.m_Buffer;
        }
    }
}
