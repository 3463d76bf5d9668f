/*
 * Wraps a System.Drawing image as a source of lines and regions, read at full size or scaled, with
 * a pixel description chosen from the GDI+ pixel format. Callers register string IDs, and the
 * image is released once the last ID is deleted. All access to the image is serialized by locking
 * the instance. Region reads are built from line reads: ReadRegion goes through ReadLine, which
 * calls ReadScaledLine at unit scale, and ReadScaledRegion calls ReadScaledLine directly.
 * ReadScaledLine locks a strip of the bitmap and samples it nearest-neighbour through ScaleLine;
 * with vert set, source columns become output lines.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using LanmeNia;
using ColorBase;

using System.Drawing;
using static GarroDex.FileImageReader;

namespace GarroDex
{
	[Serializable]
	public class MSImage : IMScaledRegionReadable, IMScaledLineReadable
	{
		/// <summary>
		/// Set to null by DeletePerminentlyFor once no IDs remain; ReadScaledLine checks for that
		/// and returns 0.
		/// </summary>
		Image _img;
		PixelDescription _pxDesc;
		/// <summary>
		/// Only the keys matter; every value stored is false.
		/// </summary>
		Dictionary<string, bool> _listRegisters = new Dictionary<string, bool>();
		IntPtr _buffer = IntPtr.Zero;

		/// <summary>
		/// Only 24bpp RGB, 32bpp ARGB and 64bpp ARGB files are accepted; 32bpp is read as
		/// four-channel CMYK and 64bpp as eight channels.
		/// </summary>
		public MSImage(string path)
		{
			// GDI+ keeps the file open until the image is disposed.
			_img = Image.FromFile(path);

			if (_img.PixelFormat == PixelFormat.Format24bppRgb)
			{
				// Arguments are format, channel count, bits per channel and a null last argument;
				// ReadScaledLine uses the channel count as bytes per pixel.
				_pxDesc = new PixelDescription(PixelDescription.MirPixelFormat.Rgb, 3, 8, null);
			}
			else if (_img.PixelFormat == PixelFormat.Format32bppArgb)
			{
				_pxDesc = new PixelDescription(PixelDescription.MirPixelFormat.Cmyk, 4, 8, null);
			}
			else if (_img.PixelFormat == PixelFormat.Format64bppArgb)
			{
				_pxDesc = new PixelDescription(PixelDescription.MirPixelFormat.Cmyk8, 8, 8, null);
			}
			else
			{
				throw new Exception("MSIMage() imagePath invalid!");
			}
		}

		/// <summary>
		/// The image is held by reference and is disposed by this object in DeletePerminentlyFor or
		/// Dispose.
		/// </summary>
		public MSImage(Image img)
		{
			if (img == null)
				throw new Exception("MSImage() param == null.");
			_img = img;

			if (img.PixelFormat == PixelFormat.Format24bppRgb)
			{
				_pxDesc = new PixelDescription(PixelDescription.MirPixelFormat.Rgb, 3, 8, null);
			}
			else if (img.PixelFormat == PixelFormat.Format32bppArgb)
			{
				_pxDesc = new PixelDescription(PixelDescription.MirPixelFormat.Cmyk, 4, 8, null);
			}
			else if (img.PixelFormat == PixelFormat.Format64bppArgb)
			{
				_pxDesc = new PixelDescription(PixelDescription.MirPixelFormat.Cmyk8, 8, 8, null);
			}
			else
			{
				throw new Exception("MSIMage() imageFormat == " + img.PixelFormat + " invalid!");
			}
		}

		/// <summary>
		/// Each ID is counted once; duplicates are ignored.
		/// </summary>
		public void RegisterFor(string sID)
		{
            // Shares the instance lock with every read, so registration never interleaves with a
            // line copy.
            lock (this)
            {
                if (!_listRegisters.ContainsKey(sID))
                {
                    _listRegisters.Add(sID, false);
                }
            }
		}

		/// <summary>
		/// The image is disposed when the last registered ID is removed, after which reads return
		/// 0.
		/// </summary>
		public void DeletePerminentlyFor(string sID)
		{
            lock (this)
            {
                DisposeFor(sID);
                if (_listRegisters.ContainsKey(sID))
                {
                    _listRegisters.Remove(sID);
                }

                // Also runs when the ID was never registered, as long as the list is empty.
                if (_listRegisters.Count < 1 && _img != null)
                {
                    _img.Dispose();
                    _img = null;
                }
            }
		}

		public void ActivateFor(string sID)
		{
		}

		public void DisposeFor(string sID)
		{
		}

		public virtual int RegisterCount
		{
            get
            {
                lock (this)
                {
                    return _listRegisters.Count;
                }
            }
		}

        /// <summary>
        /// Flips the image horizontally in place, so every later read sees the mirrored pixels;
        /// _img must be a Bitmap.
        /// </summary>
        public void Mirror() {
            lock (this)
            {
                (_img as Bitmap).RotateFlip(RotateFlipType.RotateNoneFlipX);
            }
        }

        public string[] GetRegisterIDs
        {
            get
            {
                lock(this)
                {
                    int iCount = _listRegisters.Count;
                    // Returns null, not an empty array, when nothing is registered.
                    if (iCount < 1)
                        return null;

                    string[] Names = new string[iCount];
                    int i = 0;
                    // IDs come out in the dictionary's enumeration order.
                    foreach (string s in _listRegisters.Keys)
                    {
                        Names[i] = s;
                        i++;
                    }
                    return Names;
                }
            }
        }
		
		/// <summary>
		/// Nearest-neighbour copy of dWidth pixels, source pixel i * scale. The offset argument is
		/// overwritten to zero, so callers' values have no effect.
		/// </summary>
		public static unsafe void ScaleLine(byte* pd, byte* ps, int dWidth, float sourceOffset, int chCount, float scale)
		{
            sourceOffset = 0;
			for (int i = 0; i < dWidth; i++)
			{
				for (int j = 0; j < chCount; j++)
				{
                    *pd = *(ps + (int)(i * scale + sourceOffset) * chCount + j);
					pd++;
				}
			}
		}

        /// <summary>
        /// Writes one scaled line to p and returns its byte count; vert swaps the axes for
        /// transposed display. Returns 0 once the image is disposed.
        /// </summary>
        public unsafe int ReadScaledLine(byte* p, uint line, uint x1, uint x2, bool vert, SizeF scale)
        {
            lock (this)
            {

                if (_img == null)
                    return 0;

                // Equals 1 / scale.Width; the image size cancels out.
                float scaleX = _img.Size.Width / (_img.Size.Width * scale.Width);
                float scaleY = _img.Size.Height / (_img.Size.Height * scale.Height);

                // In vertical mode the output line runs along a source column, so the two factors
                // change roles.
                if (vert)
                {
                    float temp = scaleX;
                    scaleX = scaleY;
                    scaleY = temp;
                }

                int lineno = (int)Math.Ceiling(line * scaleY);
                int iX1 = (int)(x1 * scaleX);
                int iX2 = (int)(x2 * scaleX);

                // Negative results from the int conversions are clamped to zero.
                if (lineno < 0)
                    lineno = 0;
                if (iX1 < 0)
                    iX1 = 0;
                if (iX2 < 0)
                    iX2 = 0;

                float xoffset;
                if (x1 < x2)
                    xoffset = x1 * scaleX;
                else
                    xoffset = 1 - (x1 * scaleX - (int)(x1 * scaleX));

                Rectangle rc;
                // The lock rectangle is one pixel thick, clamped to the last row (or column) and
                // spanning the source range inclusively; e.g. x1 = 10, x2 = 19 at unit scale gives
                // width 10.
                if (vert)
                    rc = new Rectangle(Math.Min(lineno, _img.Width - 1), Math.Min(iX1, iX2), 1, Math.Abs(iX2 - iX1) + 1);
                else
                    rc = new Rectangle(Math.Min(iX1, iX2), Math.Min(lineno, _img.Height - 1), Math.Abs(iX2 - iX1) + 1, 1);


                // Locks with the image's own format, so bytes keep the GDI+ layout (BGR order for
                // 24bpp); no channel swap is done here.
                BitmapData bmData = (_img as Bitmap).LockBits(rc, ImageLockMode.ReadOnly, _img.PixelFormat);
                // Output pixel count comes from the requested x range. E.g. scale.Width 0.5
                // (scaleX 2), x1 = 0, x2 = 9: iW = 10, the locked span is source pixels 0 to 18,
                // and ScaleLine reads pixels 0, 2, ..., 18.
                int iW = Math.Abs((int)(x2 - x1)) + 1;
                IntPtr ptr = bmData.Scan0;
                byte* ps = (byte*)ptr.ToPointer();
                int ch = _pxDesc.ChannelCount;
                // A locked column keeps the bitmap's row stride, so its pixels are gathered into one run.
                byte[] column = vert ? new byte[rc.Height * ch] : null;
                // Index i / ch is the row inside the locked column and i % ch the channel.
                for (int i = 0; vert && i < column.Length; i++)
                    column[i] = ps[(i / ch) * bmData.Stride + i % ch];
                // When vert is false, column is null, so pc is a null pointer and ps is passed
                // instead.
                fixed (byte* pc = column)
                    ScaleLine(p, vert ? pc : ps, iW, xoffset, ch, scaleX);

                (_img as Bitmap).UnlockBits(bmData);


                // Byte count is output pixels times PixelsStride.
                return iW * _pxDesc.PixelsStride; 
            
            }
        }

        public Size Size
        {
            get
            {
                lock (this)
                {
                    return _img.Size;
                }
            }
        }

        public PixelDescription PxDesc
        {
            get
            {
                lock (this)
                {
                    return _pxDesc;
                }
            }
        }

        /// <summary>
        /// E.g. a 1000x800 image at scale 0.5 gives 500x400.
        /// </summary>
        public SizeF GetScaledSizePX(SizeF scale)
        {
            Size sz = Size;
            return new SizeF(sz.Width * scale.Width, sz.Height * scale.Height);
        }

        public unsafe int ReadLine(IntPtr ptr, uint line, uint x1, uint x2, bool vert)
        {
            return ReadLine((byte*)ptr.ToPointer(), line, x1, x2, vert);
        }

        /// <summary>
        /// Unit scale makes ReadScaledLine copy pixels x1 to x2 of the line unchanged.
        /// </summary>
        public unsafe int ReadLine(byte* p, uint line, uint x1, uint x2, bool vert)
        {
            return ReadScaledLine(p, line, x1, x2, vert, new SizeF(1f, 1f));
        }

        public unsafe Size ReadRegion(IntPtr ptr, uint dStride, Rectangle rc, bool vert)
        {
            return ReadRegion((byte*)ptr.ToPointer(), dStride, rc, vert);
        }

        /// <summary>
        /// Copies rc (clipped to the image) line by line, rows dStride bytes apart; with vert each
        /// source column becomes one row. Returns the bytes per row and the row count.
        /// </summary>
        public unsafe Size ReadRegion(byte* p, uint dStride, Rectangle rc, bool vert)
        {
            // Clips to the image; e.g. rc (-5, 0, 20, 10) on a 100x100 image becomes (0, 0, 15,
            // 10).
            rc = Rectangle.Intersect(rc, new Rectangle(Point.Empty, Size));
            if (rc.IsEmpty)
                return Size.Empty;
            int rows = vert ? rc.Width : rc.Height;
            int len = 0;
            // The long cast keeps i * dStride from overflowing int for large buffers.
            for (int i = 0; i < rows; i++)
            {
                if (vert)
                    len = ReadLine(p + i * (long)dStride, (uint)(rc.X + i), (uint)rc.Top, (uint)(rc.Bottom - 1), true);
                else
                    len = ReadLine(p + i * (long)dStride, (uint)(rc.Y + i), (uint)rc.Left, (uint)(rc.Right - 1), false);
            }
            // len comes from the last ReadLine; every row covers the same range, so it is the byte
            // count of each row.
            return new Size(len, rows);
        }

        /// <summary>
        /// Reads rcS (clipped to the image) scaled to szD, szD.Height rows dStride bytes apart.
        /// </summary>
        public unsafe Size ReadScaledRegion(byte* p, int dStride, Size szD, Rectangle rcS, bool vert)
        {
            rcS = Rectangle.Intersect(rcS, new Rectangle(Point.Empty, Size));
            if (rcS.IsEmpty || szD.Width < 1 || szD.Height < 1)
                return Size.Empty;
            // In vertical mode the output width runs along source rows; e.g. rcS 200x100 into szD
            // 100x50 gives scale 0.5 on both axes.
            SizeF scale = vert
                ? new SizeF((float)szD.Height / rcS.Width, (float)szD.Width / rcS.Height)
                : new SizeF((float)szD.Width / rcS.Width, (float)szD.Height / rcS.Height);
            // Start coordinates are converted into scaled space because ReadScaledLine divides by
            // scale; e.g. rcS.Y = 40 at scale 0.5 gives line0 = 20, which maps back to ceil(20 *
            // 2) = 40.
            uint line0 = (uint)(vert ? rcS.X * scale.Width : rcS.Y * scale.Height);
            uint x1 = (uint)(vert ? rcS.Y * scale.Height : rcS.X * scale.Width);
            for (int i = 0; i < szD.Height; i++)
                ReadScaledLine(p + i * (long)dStride, line0 + (uint)i, x1, x1 + (uint)szD.Width - 1, vert, scale);
            return szD;
        }

        /// <summary>
        /// Unlike DeletePerminentlyFor, leaves _img and the registered IDs in place.
        /// </summary>
        public void Dispose()
        {
            lock (this)
            {
                if (_img != null)
                    _img.Dispose();
            }



        }
	}
}
