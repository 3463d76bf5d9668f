/*
 * Pools byte arrays by size tier so a caller can borrow one with Lock and hand it back with
 * Unlock. Each tier holds buffers of its tier times 1000 bytes, each with a locked flag, and every
 * pool access goes through one static lock. Buffers are never removed from the pool.
 */
using System;
using System.Collections.Generic;
using System.Threading;


namespace GarroDex
{
    /// <summary>
    /// Memory Bufferları lock et unlock et
    /// </summary> 
    public static class MemoryLocker
    {

        static object obLock = new object();
        class BufferLockStuation
        {
            public bool _locked;
            public byte[] _buffer;

            public BufferLockStuation(bool locked,byte[] buf) { _locked = locked; _buffer = buf; }
        }
        static Dictionary<int, List<BufferLockStuation>> dic = new Dictionary<int, List<BufferLockStuation>>(16);


        static int[] lenghtsKB = new int[] { 1, 10, 100, 200, 500, 1000, 3000, 5000, 10000, 25000, 50000 };

        /// <summary>
        /// Maps a byte length to its tier, e.g. 1500 gives 10; above 50000 it rounds up to whole
        /// thousands, e.g. 50000001 gives 50001. A pooled buffer's own length maps back to its
        /// tier, and Unlock relies on this.
        /// </summary>
        private static int GetCapacityKB(int lenB)
        {
            if (lenB < 1) return 0;
            for (int i = 0; i < lenghtsKB.Length; i++)
                if (lenB <= lenghtsKB[i] * 1000) return lenghtsKB[i];
            return lenB / 1000 + (lenB % 1000 == 0 ? 0 : 1);
        }

        public static byte[] Lock(int len)
        {
            lock (obLock)
            {
                if (len <= 0) return null;
                int capacity = GetCapacityKB(len);
                if (capacity <= 0) return null;
                if (!dic.ContainsKey(capacity)) dic.Add(capacity, new List<BufferLockStuation>());//yoksa  yarat

                List<BufferLockStuation> list = dic[capacity];
                foreach (BufferLockStuation item in list)
                    if (!item._locked)
                    {
                        item._locked = true;
                        return item._buffer;
                    }
                //musait değil uygun in uygun capacity ye sahip yer bulamadık yarat ve dön
                list.Add(new BufferLockStuation(false, new byte[capacity * 1000]));
                // The lock is re-entrant on the same thread, so the second pass takes the buffer
                // just added; the buffer may be larger than len, and a reused one keeps its
                // earlier contents.
                return Lock(len);//recursive
            }
        }

        public static void Unlock(byte[] buf)
        {
            if (buf == null) return;
            int len = buf.Length;
            lock (obLock)
            {
                int capacity = GetCapacityKB(len);
                if (capacity <= 0) return;
                if (!dic.ContainsKey(capacity)) return;

                // Buffers are matched by reference, so one that did not come from the pool is
                // ignored.
                List<BufferLockStuation> list = dic[capacity];
                foreach (BufferLockStuation item in list)
                    if (item._buffer == buf) { item._locked = false; return; }
            }
        }


    }
}
