using System;
using Hit.LCMS;

namespace Devices
{
	public partial class PrfManipulator
	{
		/// <summary>
		/// Forward path through the print engine: Lab is taken to RGB with labToRgb, cut to 12 bits,
		/// turned into the engine's eight 12-bit ink values, and those (without emptyIndex) are
		/// widened to 16 bits into Out's chCount channels. buffer is the caller's scratch space.
		/// </summary>
		unsafe private static int EngineForward(ushort* In, ushort* Out, IntPtr labToRgb, ushort[] buffer, int emptyIndex, int chCount)
		{
			fixed (ushort* buf = buffer)
			{
				LcmsWrapper.cmsDoTransform(labToRgb, In, buf, 1);
				for (int i = 0; i < 3; i++)
					buf[i] = (ushort)(buf[i] >> 4);
				short* inks = (short*)(buf + 8);
				for (int i = 0; i < 8; i++)
					inks[i] = 0;
				if (OldRipWrapper.mirTransformRGBData12((byte*)buf, inks, 1, 24, false) == 0)
					return 0;
				for (int i = 0, j = 0; i < 8 && j < chCount; i++)
				{
					if (i == emptyIndex)
						continue;
					ushort v = (ushort)inks[i];
					Out[j++] = (ushort)((v << 4) | (v >> 8));
				}
			}
			return 1;
		}

		public static partial class cmykrbo
		{
			unsafe private static int Forward2(ushort* In, ushort* Out, ref object g)
			{
				Tutak tutak = (Tutak)g;
				tutak._counter++;
				return EngineForward(In, Out, tutak._trnsfrmLabTosRGBPerceptual, tutak._buffer, tutak._emptyIndex, 7);
			}
		}

		public static partial class cmyk
		{
			unsafe private static int Forward2(ushort* In, ushort* Out, ref object g)
			{
				Tutak tutak = (Tutak)g;
				tutak._counter++;
				return EngineForward(In, Out, tutak._trnsfrmLabTosRGBPerceptual, tutak._buffer, tutak._emptyIndex, 4);
			}
		}

		public static partial class MultiCMYKkRBO
		{
			unsafe private static int Forward2(ushort* In, ushort* Out, ref object g)
			{
				Tutak tutak = (Tutak)g;
				tutak._counter++;
				return EngineForward(In, Out, tutak._trnsfrmLabTosRGBPerceptual, tutak._buffer, -1, 8);
			}
		}
	}
}
