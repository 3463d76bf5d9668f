/*
 * Builds a downscaled 24-bit thumbnail from source lines written top to bottom. The constructor
 * creates the thumbnail, a strip bitmap holding the source lines of one thumbnail row, and a
 * scratch buffer, then locks the strip. Each WriteLine maps its line to a row. When the row
 * changes, the strip is unlocked, drawn scaled into that row and locked again. Lines go through
 * the scratch buffer, which drops alpha and converts CMYK, before being copied into the strip. The
 * current row only advances by one at a time, so lines must arrive in ascending order.
 */
using System;
using LanmeNia;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using ColorBase;

using static GarroDex.FileImageReader;

namespace GarroDex
{
    public class MirThumbnailCreator : ILineWritable
    {
        
        PixelDescription _pxDescriptor;
        Bitmap _bm;
        Bitmap _bmLine;
        BitmapData _bmData;
        uint _dataLineNo;
        SizeF _scaleF;
        Size _szOrginal;

		IntPtr _ptrTemp;
		IntPtr _ptrTemp2;


        public Bitmap GetThumbnail
        {
            get { return _bm; }
        }

        ~MirThumbnailCreator()
        {
            if (_ptrTemp2 != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(_ptrTemp2);
                _ptrTemp2 = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Scales sz in place so its longer side becomes max, keeping the aspect ratio by integer
        /// division, and clamps each side to at least 1. Sizes already within max are left
        /// unchanged. Example: 4000x3000 with max 200 gives Height 3000*200/4000 = 150 and Width
        /// 200.
        /// </summary>
        public static void ComputeThumbSize(ref Size sz, uint max)
        {
            if (max > 200000)
                throw new MiracleException("Dahili hata", "thumbsize=" + max);

            if (sz.Width <= max && sz.Height <= max)
                return;

            if (sz.Width > sz.Height)
            {
                sz.Height = (int)((sz.Height * max) / sz.Width);
                sz.Width = (int)max;
            }
            else
            {
                sz.Width = (int)((sz.Width * max) / sz.Height);
                sz.Height = (int)max;
            }

            if (sz.Width < 1)
                sz.Width = 1;
            if (sz.Height < 1)
                sz.Height = 1;
        }

		/// <summary>
		/// Thumbnail row being filled; the constructor resets it to 0 before locking the first
		/// strip.
		/// </summary>
		uint _currentThumbLineNo = 0xFFFFFFFF;
		public MirThumbnailCreator(PixelDescription pxdescription, Size szorginal, Size sznew)
		{
			if (szorginal.IsEmpty || sznew.IsEmpty)
				throw new MiracleException("Öncül görünüm yaratılamadı.", this.ToString() + "(szorginal or sznew is empty.)");

			_pxDescriptor = pxdescription;
			_szOrginal = szorginal;
			_bm = new Bitmap(sznew.Width, sznew.Height, PixelFormat.Format24bppRgb);
			// Source lines per thumbnail row, e.g. 1000 / 400 = 2.5.
			_scaleF.Height = (float)szorginal.Height / sznew.Height;
			

			// Integer ratio plus two spare lines, so a row whose span starts and ends partway
			// through source lines still fits; e.g. 1000 to 400 gives 4.
			int lineheight = szorginal.Height / sznew.Height + 2;
			PixelFormat linePxFormat = ThumbnailLinePixelFormatFromPixelDescription(pxdescription);
			_bmLine = new Bitmap(szorginal.Width, lineheight, linePxFormat);
			if (linePxFormat == PixelFormat.Format8bppIndexed)
			{
				_bmLine.Palette = MiracleUtility.GetColorPalette(256, false);
			}

			// Scratch buffer that AddLine uses to hold each converted line before copying it into
			// the strip.
			_ptrTemp2 = Marshal.AllocHGlobal(szorginal.Width * _pxDescriptor.ChannelCount * 2);

			_currentThumbLineNo = 0;
			CreateThumbLine();
		}

        /// <summary>
        /// Grayscale with 8-bit channels maps to 8bpp indexed, which the constructor gives a
        /// 256-entry palette. RGB with at least three 8-bit channels and CMYK with at least four
        /// channels map to 24bpp RGB. Anything else throws.
        /// </summary>
        public static PixelFormat ThumbnailLinePixelFormatFromPixelDescription(PixelDescription pxdescription)
        {
            if (pxdescription.ChannelDepth > 64)
                throw new MiracleException("Invalid channeldepth");
            if (pxdescription.ChannelCount > 64 || pxdescription.ChannelCount < 1)
                throw new MiracleException("Invalid channelcount");

            switch (pxdescription.MirPxFormat)
            {
            case PixelDescription.MirPixelFormat.GrayScale:
                if (pxdescription.ChannelDepth != 8)
                    throw new MiracleException("Invalid pixelformat");
                return PixelFormat.Format8bppIndexed;

            case PixelDescription.MirPixelFormat.Cmyk:
                if (pxdescription.ChannelCount < 4)
                    throw new MiracleException("Invalid pixelformat");
            
                return PixelFormat.Format24bppRgb;

            case PixelDescription.MirPixelFormat.Rgb:
                if (pxdescription.ChannelCount < 3 || pxdescription.ChannelDepth != 8)
                    throw new MiracleException("Invalid pixelformat");
            
                return PixelFormat.Format24bppRgb;

            default:
                throw new MiracleException("Unsapported pixelformat");
            }
        }

		public unsafe void WriteLine(byte* p, uint lineno)
        {
            if (lineno >= _szOrginal.Height)
                throw new MiracleException("Geçersiz parametre", "lineno = " + lineno + " >= " + _szOrginal.Height);

			uint newLineNo = lineno;
			float interpolate = 1f;
			LineNoToThumbLineNo(ref newLineNo, ref interpolate);
            
			if (_currentThumbLineNo != newLineNo)
			{
				InterpolateToLine();
				CreateThumbLine();

				_currentThumbLineNo += 1;
			}
            else if (interpolate < 1 && interpolate > 0)
            {
                AddLine(p);
				InterpolateToLine();
				CreateThumbLine();
				_currentThumbLineNo += 1;
            }
            
            AddLine(p);

            // The last source line draws the final row, leaving the strip unlocked.
            if (lineno == _szOrginal.Height - 1)
            {
                InterpolateToLine();
            }

			
		}

		private void LineNoToThumbLineNo(ref uint lineno, ref float f)
		{
            f = 1;
			uint newLine = (uint)(lineno / _scaleF.Height);
			if (newLine != (uint)((lineno + 1) / _scaleF.Height))
			{
				f = ((lineno + 1) / _scaleF.Height) - (int)((lineno + 1) / _scaleF.Height);
			}
			lineno = newLine;
		}

		private void CreateThumbLine()
        {
			 _bmData = _bmLine.LockBits(new Rectangle(0, 0, _bmLine.Width, _bmLine.Height), ImageLockMode.WriteOnly, ThumbnailLinePixelFormatFromPixelDescription(_pxDescriptor));
			 _ptrTemp = _bmData.Scan0;
			_dataLineNo = 0;
		}

		private void InterpolateToLine()
		{
			float top = 1 - ((_currentThumbLineNo * _scaleF.Height) - (int)(_currentThumbLineNo * _scaleF.Height));
            if (top == 1)
                top = 0;
			float scaleY = _scaleF.Height;

			_bmLine.UnlockBits(_bmData);
            
			Graphics g = Graphics.FromImage(_bm);
			// GDI+ scales a source band scaleY lines tall, starting at top, into a one-pixel-high
			// row the full width of the thumbnail.
			g.DrawImage(_bmLine, new RectangleF(0, _currentThumbLineNo, _bm.Width, 1), new RectangleF(0, top, _bmLine.Width, scaleY), GraphicsUnit.Pixel);
			g.Dispose();
		}

		private unsafe void AddLine(byte* p)
		{
			byte* ps = (byte*)_ptrTemp2.ToPointer();
			MiracleUtility.MemCpy(ps, p, MiracleUtility.WidthBytes(_szOrginal.Width * _pxDescriptor.ChannelCount * _pxDescriptor.ChannelDepth));

			if (_pxDescriptor.HaveAlpha)
			{
                PixelDescription.DeleteAlphaChannelsFromLine(ps, p, _szOrginal.Width, _pxDescriptor);
			}
			if (_pxDescriptor.MirPxFormat == PixelDescription.MirPixelFormat.Cmyk)
			{
				ColourConverter.LineCmykToRgb24(ps, _szOrginal.Width);
			}

			// Destination is strip line _dataLineNo; exactly one strip stride is copied, so the
			// converted line must already match the strip's pixel format.
			byte* pd = (byte*)_ptrTemp.ToPointer() + _dataLineNo * _bmData.Stride;
			int stride = _bmData.Stride;

			for (int i = 0; i < stride; i++)
			{
				*pd = *ps;
				pd++;
				ps++;
			}

			_dataLineNo++;
		}
    }
}
