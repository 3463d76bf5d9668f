/*
 * Presents one stored pixel line as an image that returns the same line on every read. Open
 * records the size, resolution and pixel layout, then copies width times PixelsStride bytes of
 * dataLine into a buffer. ReadLine must follow Open; each call counts the read and copies that
 * many bytes out.
 */
using static GarroDex.FileImageReader;
using System.Drawing;
using LanmeNia;

namespace GarroDex
{
	public class DumyOneLineReader : FileImageReader, IMSequentialLineReadable
	{
		public DumyOneLineReader()
			: base()
		{

		}

		~DumyOneLineReader()
		{
			Dispose();
		}

		public override void Close()
		{
			this.Dispose();
		}

		public virtual unsafe void Open(Size sz, PixelDescription pxDesc, SizeF res, byte[] dataLine)
		{
			_opened = true;

			_width = (uint)sz.Width;
			_height = (uint)sz.Height;
			_resolution = res;
			_pixelDescription = pxDesc;
			_minIsWhite = false;
			int lineBytes = 8 * MiracleUtility.WidthBytes(_pixelDescription.PixelsStride * (int)_width);
			_lineBuffer = new byte[lineBytes];

			int size = (int)_width * pxDesc.PixelsStride;

			fixed (byte* pd = _lineBuffer)
			fixed (byte* ps = dataLine)
				MiracleUtility.MemCpy(pd, ps, size);
		}


        public override unsafe void ReadLine(byte* p)
        {
            _lastLineNo += 1;

            fixed (byte* ps = _lineBuffer)
                MiracleUtility.MemCpy(p, ps, (int)_width * _pixelDescription.PixelsStride);
        }
	}
}
