/*
 * Opens colour profiles through Little CMS, turns a profile's colour space into a pixel format
 * word, and decodes such words into channel counts, bit depth, byte stride and a bitmap format. A
 * caller gets profile handles from LoadProfile or a create function and builds a transform from
 * two handles and two format words. It then runs cmsDoTransform over pixel buffers, deletes the
 * transform and closes the profiles. Every handle is a raw IntPtr that the caller owns and must
 * release, because nothing here tracks or frees it.
 */
using LanmeNia;
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace Hit.LCMS
{
	/// <summary>
	/// P/Invoke over Little CMS 2 (liblcms2.so.2). The TYPE_* values are lcms2's pixel format
	/// words: COLORSPACE(PT_*) &lt;&lt; 16 | SWAPFIRST &lt;&lt; 14 | FLAVOR &lt;&lt; 13 | PLANAR &lt;&lt; 12 |
	/// ENDIAN16 &lt;&lt; 11 | DOSWAP &lt;&lt; 10 | EXTRA &lt;&lt; 7 | CHANNELS &lt;&lt; 3 | BYTES.
	/// TYPE_CMYKcm_* are the old names of lcms2's TYPE_CMYK6_*.
	/// </summary>
	public static class LcmsWrapper
	{
		/// <summary>
		/// Every import in the class binds to this one shared-object name, so the library must load
		/// under it at run time.
		/// </summary>
		private const string Lib = "liblcms2.so.2";

		public enum UsedDirectionType
		{
			LCMS_USED_AS_INPUT = 0,
			LCMS_USED_AS_OUTPUT = 1,
		}

		/// <summary>
		/// Rendering intents passed to cmsCreateTransform and cmsIsIntentSupported.
		/// </summary>
		public const int INTENT_PERCEPTUAL = 0;
		public const int INTENT_RELATIVE_COLORIMETRIC = 1;
		public const int INTENT_SATURATION = 2;
		public const int INTENT_ABSOLUTE_COLORIMETRIC = 3;

		public const uint cmsFLAGS_NULLTRANSFORM = 0x0200;
		public const uint cmsFLAGS_BLACKPOINTCOMPENSATION = 0x2000;

		public const uint TYPE_ABGR_16 = 0x4049a;
		public const uint TYPE_ABGR_8 = 0x40499;
		public const uint TYPE_ARGB_16 = 0x4409a;
		public const uint TYPE_ARGB_8 = 0x44099;
		public const uint TYPE_BGRA_16 = 0x4449a;
		public const uint TYPE_BGRA_8 = 0x44499;
		public const uint TYPE_BGR_16 = 0x4041a;
		public const uint TYPE_BGR_8 = 0x40419;
		public const uint TYPE_CMYK10_16 = 0x180052;
		public const uint TYPE_CMYK10_8 = 0x180051;
		public const uint TYPE_CMYK11_16 = 0x19005a;
		public const uint TYPE_CMYK11_8 = 0x190059;
		public const uint TYPE_CMYK12_16 = 0x1a0062;
		public const uint TYPE_CMYK12_8 = 0x1a0061;
		public const uint TYPE_CMYK5_16 = 0x13002a;
		public const uint TYPE_CMYK5_8 = 0x130029;
		public const uint TYPE_CMYK7_16 = 0x15003a;
		public const uint TYPE_CMYK7_8 = 0x150039;
		public const uint TYPE_CMYK8_16 = 0x160042;
		public const uint TYPE_CMYK8_8 = 0x160041;
		public const uint TYPE_CMYK9_16 = 0x17004a;
		public const uint TYPE_CMYK9_8 = 0x170049;
		public const uint TYPE_CMYK_16 = 0x60022;
		public const uint TYPE_CMYK_16_PLANAR = 0x61022;
		public const uint TYPE_CMYK_8 = 0x60021;
		public const uint TYPE_CMYK_8_PLANAR = 0x61021;
		public const uint TYPE_CMYKcm_16 = 0x140032;
		public const uint TYPE_CMYKcm_16_PLANAR = 0x141032;
		public const uint TYPE_CMYKcm_8 = 0x140031;
		public const uint TYPE_CMYKcm_8_PLANAR = 0x141031;
		public const uint TYPE_CMY_16 = 0x5001a;
		public const uint TYPE_CMY_16_PLANAR = 0x5101a;
		public const uint TYPE_CMY_8 = 0x50019;
		public const uint TYPE_CMY_8_PLANAR = 0x51019;
		public const uint TYPE_GRAY_16 = 0x3000a;
		public const uint TYPE_GRAY_8 = 0x30009;
		public const uint TYPE_Lab_16 = 0xa001a;
		public const uint TYPE_Lab_8 = 0xa0019;
		public const uint TYPE_RGBA_16 = 0x4009a;
		public const uint TYPE_RGBA_16_PLANAR = 0x4109a;
		/// <summary>
		/// The layout above decoded: 0x40099 has 4 in the colour space field, and its low byte 0x99
		/// = 153 gives extra 153&gt;&gt;7 = 1, channels (153&gt;&gt;3)&amp;15 = 3 and bytes
		/// 153&amp;7 = 1, so alpha counts as an extra channel.
		/// </summary>
		public const uint TYPE_RGBA_8 = 0x40099;
		public const uint TYPE_RGBA_8_PLANAR = 0x41099;
		public const uint TYPE_RGB_16 = 0x4001a;
		public const uint TYPE_RGB_16_PLANAR = 0x4101a;
		public const uint TYPE_RGB_8 = 0x40019;
		public const uint TYPE_RGB_8_PLANAR = 0x41019;
		public const uint TYPE_YCbCr_16 = 0x7001a;
		public const uint TYPE_YCbCr_8 = 0x70019;
		public const uint TYPE_YUV_16 = 0x8001a;
		public const uint TYPE_YUV_8 = 0x80019;

		// lcms2 colour space signatures (cmsGetColorSpace) used by LoadProfile.
		private const uint cmsSigGrayData = 0x47524159;
		private const uint cmsSigRgbData = 0x52474220;
		private const uint cmsSigLabData = 0x4C616220;
		private const uint cmsSigCmyData = 0x434D5920;

		[DllImport(Lib, EntryPoint = "cmsOpenProfileFromFile", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr OpenProfileFromFile(string fileName, string access);

		/// <summary>The code writes Windows paths ("\\Settings\\..."); the native open gets them with this system's separator.</summary>
		public static IntPtr cmsOpenProfileFromFile(string fileName, string access)
		{
			// Backslashes are rewritten only on hosts whose separator differs, so
			// "\\Settings\\a.icc" becomes "/Settings/a.icc" there. A null name goes to the native
			// call unchanged.
			if (fileName != null && Path.DirectorySeparatorChar != '\\')
				fileName = fileName.Replace('\\', Path.DirectorySeparatorChar);
			// A failed open comes back as IntPtr.Zero rather than an exception, and LoadProfile
			// turns that into one.
			return OpenProfileFromFile(fileName, access);
		}

		[DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
		public static extern bool cmsCloseProfile(IntPtr hProfile);

		/// <summary>Lab (D50 when whitePoint is zero) profile made in memory.</summary>
		[DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
		public static extern IntPtr cmsCreateLab2Profile(IntPtr whitePoint);

		/// <summary>Same, with the white point given as x, y, Y (null for D50).</summary>
		[DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
		public static extern IntPtr cmsCreateLab2Profile(double[] whitePoint_xyY);

		[DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
		public static extern IntPtr cmsCreate_sRGBProfile();

		/// <summary>
		/// The result is a handle to free with cmsDeleteTransform, or IntPtr.Zero when lcms2 can't
		/// build the transform from these profiles and formats.
		/// </summary>
		[DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
		public static extern IntPtr cmsCreateTransform(IntPtr input, uint inputFormat, IntPtr output, uint outputFormat, int intent, uint flags);

		[DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
		public static extern void cmsDeleteTransform(IntPtr hTransform);

		/// <summary>
		/// size counts pixels, not bytes. Both buffers must hold that many pixels in the formats
		/// the transform was created with, so one RGB_16 pixel takes three ushorts.
		/// </summary>
		[DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe void cmsDoTransform(IntPtr transform, byte* inputBuffer, byte* outputBuffer, uint size);

		[DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe void cmsDoTransform(IntPtr transform, ushort* inputBuffer, ushort* outputBuffer, uint size);

		/// <summary>
		/// Passing ref arr[0] hands the native side the address of the array's first element, like
		/// the pointer overload but without an unsafe block.
		/// </summary>
		[DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
		public static extern void cmsDoTransform(IntPtr transform, ref ushort inputBuffer, ref ushort outputBuffer, uint size);

		[DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
		public static extern int cmsIsIntentSupported(IntPtr hProfile, int intent, UsedDirectionType usedDirection);

		[DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
		private static extern uint cmsGetColorSpace(IntPtr hProfile);

		[DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
		private static extern uint cmsChannelsOf(uint colorSpace);

		/// <summary>
		/// Opens a profile file and gives the pixel type of its device side (8 or 16 bit).
		/// Throws MiracleException when the file can not be opened as a profile.
		/// </summary>
		public static IntPtr LoadProfile(string path, out uint pxType, bool is16)
		{
			// The handle returned from this method belongs to the caller, who must close it with
			// cmsCloseProfile.
			IntPtr hProfile = cmsOpenProfileFromFile(path, "r");
			if (hProfile == IntPtr.Zero)
				throw new MiracleException("Profile can not be opened!", "cmsOpenProfileFromFile(" + path + ") failed!");
			uint colorSpace = cmsGetColorSpace(hProfile);
			// Only the four named colour spaces get fixed types. Everything else, four-ink CMYK
			// and multi-ink spaces included, falls to the channel count below.
			if (colorSpace == cmsSigRgbData)
				pxType = is16 ? TYPE_RGB_16 : TYPE_RGB_8;
			else if (colorSpace == cmsSigLabData)
				pxType = is16 ? TYPE_Lab_16 : TYPE_Lab_8;
			else if (colorSpace == cmsSigCmyData)
				pxType = is16 ? TYPE_CMY_16 : TYPE_CMY_8;
			else if (colorSpace == cmsSigGrayData)
				pxType = is16 ? TYPE_GRAY_16 : TYPE_GRAY_8;
			else
			{
				// When the count maps to no type, the profile is closed before the exception is
				// rethrown, so a failed load leaves no open handle.
				try
				{
					pxType = CmyChannelCountToLcmsType(cmsChannelsOf(colorSpace), is16);
				}
				catch
				{
					cmsCloseProfile(hProfile);
					throw;
				}
			}
			return hProfile;
		}

		/// <summary>Ink count to the GRAY/CMYK/CMYK5..12 pixel type; other counts throw.</summary>
		public static uint CmyChannelCountToLcmsType(uint channels, bool is16)
		{
			// Counts 2, 3 and 13 or more have no case and throw. A count of 6 gives the
			// TYPE_CMYKcm_* words.
			switch (channels)
			{
				case 1: return is16 ? TYPE_GRAY_16 : TYPE_GRAY_8;
				case 4: return is16 ? TYPE_CMYK_16 : TYPE_CMYK_8;
				case 5: return is16 ? TYPE_CMYK5_16 : TYPE_CMYK5_8;
				case 6: return is16 ? TYPE_CMYKcm_16 : TYPE_CMYKcm_8;
				case 7: return is16 ? TYPE_CMYK7_16 : TYPE_CMYK7_8;
				case 8: return is16 ? TYPE_CMYK8_16 : TYPE_CMYK8_8;
				case 9: return is16 ? TYPE_CMYK9_16 : TYPE_CMYK9_8;
				case 10: return is16 ? TYPE_CMYK10_16 : TYPE_CMYK10_8;
				case 11: return is16 ? TYPE_CMYK11_16 : TYPE_CMYK11_8;
				case 12: return is16 ? TYPE_CMYK12_16 : TYPE_CMYK12_8;
				default: throw new MiracleException("Unsupported channel count!", "CmyChannelCountToLcmsType(" + channels + ")");
			}
		}

		public static uint CmyChannelCountToLcmsType16(uint channels)
		{
			return CmyChannelCountToLcmsType(channels, true);
		}

		/// <summary>Colour channels of a pixel type (extra/alpha channels not counted).</summary>
		public static int GetChannelCount(uint lcmsType)
		{
			// Reads the 4-bit CHANNELS field at bit 3: for TYPE_CMYK8_8, the low byte 0x41 = 65
			// gives 65>>3 = 8 channels.
			return (int)((lcmsType >> 3) & 15);
		}

		/// <summary>Bits per channel; a BYTES field of 0 means double.</summary>
		public static byte GetChDepthFromLcmsType(uint lcmsType)
		{
			// The low three bits are the BYTES field. TYPE_RGB_16 has 2 there and gives 16 bits,
			// while a 0 is read as 8 bytes and gives 64.
			uint bytes = lcmsType & 7;
			return (byte)((bytes == 0 ? 8 : bytes) * 8);
		}

		/// <summary>Bytes per pixel, extra channels included.</summary>
		public static int PxStride(uint lcmsType)
		{
			// Adds the 3-bit EXTRA field at bit 7 to the colour channels, then multiplies by bytes
			// per channel, so TYPE_CMYK_16 gives (4+0)*2 = 8.
			return (GetChannelCount(lcmsType) + (int)((lcmsType >> 7) & 7)) * (GetChDepthFromLcmsType(lcmsType) / 8);
		}

		/// <summary>
		/// The bitmap format that holds one pixel of an 8-bit type, as FileImageReader.PixelDescription.FromMSType
		/// reads them back; other types throw.
		/// </summary>
		public static PixelFormat ToMSPxFormat(uint lcmsType)
		{
			// Only exact matches are accepted, so 16-bit, planar and alpha-carrying types all
			// reach the throw. Each format is as wide as one pixel of its type: one byte for gray,
			// three for RGB or BGR, four for CMYK and eight for eight-ink CMYK.
			if (lcmsType == TYPE_GRAY_8) return PixelFormat.Format8bppIndexed;
			if (lcmsType == TYPE_RGB_8 || lcmsType == TYPE_BGR_8) return PixelFormat.Format24bppRgb;
			if (lcmsType == TYPE_CMYK_8) return PixelFormat.Format32bppArgb;
			if (lcmsType == TYPE_CMYK8_8) return PixelFormat.Format64bppArgb;
			throw new MiracleException("Unsapported pixelformat");
		}
	}
}
