/*
 * Reads a GDI+ bitmap line by line for the FileImageReader pipeline, from a path or from a Bitmap
 * passed in. Open records size, resolution and pixel description and decides whether values are
 * inverted. The property overrides report a bitonal image as 8-bit grayscale and RGB as three
 * 8-bit channels. ReadLine locks one bitmap row, copies it to the caller, reorders channels and
 * inverts where needed; the sequential overload first advances the shared line counter. Close and
 * the finalizer both go through Dispose, which releases the bitmap before the base class.
 */
using System;
using LanmeNia;
using System.Drawing.Imaging;
using System.IO;
using System.Drawing;

namespace GarroDex
{
	public class MSImageReader : FileImageReader, IMSequentialLineReadable
	{
		/// <summary>
		/// Owned by this reader and disposed in Dispose.
		/// </summary>
		private Bitmap _bm;
        

		public MSImageReader()
			: base()
		{

		}

		public override void Open(string path)
		{
			if (_opened)
				throw new MiracleException("Dosya halihazırde açık", this.ToString() + ".Open()");

			MiracleObject.AddLog(this, "Opening file - path = " + path);

			_path = path;
			if (!System.IO.File.Exists(path))
				throw new MiracleException("Dosya yolu geçersiz.", "Invalid path = " + path);

            // Runs finalizers before loading, which can release images still held by earlier
            // readers.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            GC.WaitForPendingFinalizers();

            // False turns off embedded colour management; the cast throws if the file loads as a
            // non-bitmap image.
            Bitmap bm = (Bitmap)Image.FromFile(path, false);

			Open(bm);
		}

		public virtual void Open(Bitmap bm)
		{
			// Takes ownership of bm; Dispose will dispose it.
			_bm = bm;
			_width = (uint)_bm.Width;
			_height = (uint)_bm.Height;
            _resolution = new SizeF(_bm.HorizontalResolution, _bm.VerticalResolution);
            // A resolution below 1, such as 0 from a file with no resolution data, falls back to
            // 72 on that axis.
            if (_bm.HorizontalResolution < 1)
                _resolution.Width = 72;
            if (_bm.VerticalResolution < 1)
                _resolution.Height = 72;
			_pixelDescription = PixelDescription.FromMSType(_bm.PixelFormat);
			// CMYK and grayscale are inverted on read, so 0 is white in the output.
			_minIsWhite = (_pixelDescription.MirPxFormat == PixelDescription.MirPixelFormat.Cmyk || _pixelDescription.MirPxFormat == PixelDescription.MirPixelFormat.GrayScale);

			_lineBuffer = new byte[MiracleUtility.WidthBytes(_pixelDescription.PixelsStride * (int)_width)];
		}

		~MSImageReader()
		{
			Dispose();
		}

		public override void Close()
		{
			this.Dispose();
		}

		/// <summary>
		/// Clearing _bm lets Dispose run again from Close and then the finalizer without disposing
		/// the bitmap twice.
		/// </summary>
		public override void Dispose()
		{
			if (_bm != null)
			{
				_bm.Dispose();
				_bm = null;
			}

			base.Dispose();
		}

		/// <summary>
		/// creates grayscale from bitonal
		/// </summary>
		public override PixelDescription.MirPixelFormat PixelFormat
		{
			get
			{
				switch (_pixelDescription.MirPxFormat)
				{
				case PixelDescription.MirPixelFormat.Bitmap:
					return PixelDescription.MirPixelFormat.GrayScale;
				default:
					return base.PixelFormat;
				}
			}
		}

		public override ushort ChannelCount
		{
			get
			{
				switch (_pixelDescription.MirPxFormat)
				{
				case PixelDescription.MirPixelFormat.Rgb:
                    return 3;
				default:
					return base.ChannelCount;
				}
			}
		}

		public override ushort ChannelDepth
		{
			get
			{
				switch (_pixelDescription.MirPxFormat)
				{
				case PixelDescription.MirPixelFormat.Bitmap:
					return 8;
				default:
					return base.ChannelDepth;
				}
			}
		}

		/// <summary>
		/// creates grayscale from bitonal
		/// </summary>
		public override PixelDescription PixelDesc
		{
			get
			{
				// Builds a new description on each call for bitonal and RGB sources.
				switch (_pixelDescription.MirPxFormat)
				{
				case PixelDescription.MirPixelFormat.Bitmap:
					return new PixelDescription(PixelDescription.MirPixelFormat.GrayScale, 1, 8, null);

				case PixelDescription.MirPixelFormat.Rgb:
					return new PixelDescription(PixelDescription.MirPixelFormat.Rgb, 3, 8, null);
				default:
					return base.PixelDesc;
				}
			}
		}

		public override unsafe void ReadLine(byte* p)
		{
            // Sequential reads advance the line counter before reading, so it must start one
            // before the first line.
            ReadLine(p, _lastLineNo += 1);
		}

        public override unsafe void ReadLine(byte* p, uint lineno)
        {
            // Locks one full-width row; lineno must be inside the bitmap.
            BitmapData bmData = _bm.LockBits(new Rectangle(0, (int)lineno, _bm.Size.Width, 1), ImageLockMode.ReadOnly, _bm.PixelFormat);
            byte* ps = (byte*)bmData.Scan0.ToPointer();
            
            // Only lines whose channel count and depth already match PixelDesc are copied; other
            // layouts throw except RGB.
            if (_pixelDescription.ChannelCount == PixelDesc.ChannelCount)
            {
                if (_pixelDescription.ChannelDepth == PixelDesc.ChannelDepth)
                {
                    // Copies width times PixelsStride bytes straight from the locked row.
                    MiracleUtility.MemCpy(p, ps, _pixelDescription.PixelsStride * _bm.Width);
                    if (PixelDesc.MirPxFormat == PixelDescription.MirPixelFormat.Rgb)
                    {
                        // GDI+ stores pixels as BGR; swapping gives RGB order.
                        MiracleUtility.SwapRedBlue(p, _bm.Width * 3, _bm.Width, 1);
                    }
                    else if (PixelDesc.MirPxFormat == PixelDescription.MirPixelFormat.Cmyk)
                    {
                        // Swaps channels 0 and 2 of every pixel, the same reordering as the RGB
                        // case.
                        MiracleUtility.SwapChannels(p, _pixelDescription.PixelsStride, 0, 2, _bm.Width);
                    }


                    // Inversion runs after reordering, over every byte of the line; e.g. 0 becomes
                    // 255.
                    if(_minIsWhite)
                        MiracleUtility.Invert255(p, _bm.Width * PixelDesc.PixelsStride);

                    
                    
                }
                else
                {
                    throw new MiracleException("Henüz hazır değil");
                }
            }
            else
            {
                if (_pixelDescription.MirPxFormat == PixelDescription.MirPixelFormat.Rgb)
                {
                    // For RGB sources with more channels than reported, each pixel is repacked to
                    // 3 channels.
                    MiracleUtility.DeleteChannelFromPixalAlign(p, ps, _pixelDescription.PixelsStride, _pixelDescription.ChannelDepth, 3, (uint)_bm.Width);
                }
                else if (_pixelDescription.MirPxFormat == PixelDescription.MirPixelFormat.Bitmap)
                {
                    throw new MiracleException("Henüz hazır değil");
                }
                else
                {
                    throw new MiracleException("Henüz hazır değil");
                }
            }

            _bm.UnlockBits(bmData);
        }
	}
}
