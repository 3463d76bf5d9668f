using System;
using System.Drawing;

namespace GarroDex
{
    public partial class Dtp70Pyramid
    {
        /// <summary>
        /// Writes count pixels of patch index (its 8-bit channel values) and returns the bytes
        /// written. With firstBlack the first pixel is a black separator; an index past the
        /// patches gives empty (zero) pixels.
        /// </summary>
        private unsafe int FillPixel(byte* pd, int index, int count, bool firstBlack, SizeF scale)
        {
            if (count < 1)
                return 0;
            int stride = _pxDescription.PixelsStride;
            int chCount = Math.Min(stride, _values.GetLength(1));
            bool valid = index >= 0 && index < _values.GetLength(0);
            byte black = (byte)(_pxDescription.MirPxFormat == FileImageReader.PixelDescription.MirPixelFormat.Rgb ? 0 : 255);
            for (int i = 0; i < count; i++, pd += stride)
            {
                for (int ch = 0; ch < stride; ch++)
                {
                    if (firstBlack && i == 0)
                        pd[ch] = black;
                    else
                        pd[ch] = (valid && ch < chCount) ? _values[index, ch] : (byte)0;
                }
            }
            return count * stride;
        }
    }
}
