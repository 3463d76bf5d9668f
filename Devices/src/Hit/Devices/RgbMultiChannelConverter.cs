using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.IO;
using Devcorp.Controls.Design;
using LanmeNia;
using Devices;

namespace Hit.Devices
{
	/// <summary>
	/// Maps a color given as RGB or HSB onto ink channels, each of which has its own hue. Each
	/// color is split between the two channels whose hues bracket its hue, and one separate channel
	/// receives the darkness of the color.
	/// </summary>
	public class RgbMultiChannelConverter
	{
		/// <summary>
		/// Output channel that receives 1 minus brightness. The constructor accepts values from 0
		/// to 16, and the value is added directly to the per-pixel output offset.
		/// </summary>
		private int _absorbicIndice = -1;
		/// <summary>
		/// Output channel numbers, parallel to _hues. Entry k is the slot that the color at hue k
		/// is written to.
		/// </summary>
		private int[] _sourceIndices;
		/// <summary>
		/// Hues stored as fractions of a full turn, so 0..360 degrees becomes 0..1, which is the
		/// same scale as HSB48.Hue.
		/// </summary>
		private double[] _hues;
		private int[] _sortedIndices; // this._hues ın _sortedIndices indekslerine göre sıralaması
		/// <summary>
		/// Exponent used in mirTransformHSBData12 to bend saturation before it scales the two hue
		/// weights.
		/// </summary>
		private double _gammaSatForBri = 1.0;
		private ushort[] _ushortBuffer = new ushort[256];
		private ushort[] _buffer=new ushort[256];

		/// <summary>
		/// Number of output slots that Forward clears before a transform and expands to 16 bits
		/// after it.
		/// </summary>
		private int _chCount = 8;

		private double[] _extHues;
		private int[] _extSourceIndices;
		private ushort _extPower=0x7fff;

		/// <summary>
		/// Rejects null arrays, fewer than 3 or more than 12 hues, or mismatched lengths with a
		/// plain Exception. The chCount argument is not stored.
		/// </summary>
		public RgbMultiChannelConverter(int chCount, ushort[] hues, int[] indices, int absorbicIndice, double gammaSatForBri)
		{
			if (hues == null || indices == null ||
				absorbicIndice < 0 || absorbicIndice > 16)
			{
				throw new Exception("RGBMultiChConverter param error!");
			}

			if (hues.Length < 3 || hues.Length > 12 || indices.Length != hues.Length)
			{
				throw new Exception("RGBMultiChConverter param error!");
			}

			this._gammaSatForBri = gammaSatForBri;

			this._hues = new double[hues.Length];
			for (int i = 0; i < hues.Length; i++)
			{
				this._hues[i] = hues[i] / 360.0;
			}
			this._sourceIndices = indices;
			this._absorbicIndice = absorbicIndice;

			// İç sıralaması yap
			this._sortedIndices = new int[hues.Length];
			// Starts with the identity order, then bubble-sorts by raw degree value so that
			// _sortedIndices walks the hues in ascending order.
			for (int i = 0; i < this._sortedIndices.Length; i++)
			{
				this._sortedIndices[i] = i;
			}

			for (int i = 0; i < hues.Length; i++)
			{
				for (int j = 0; j < hues.Length-1; j++)
				{
					if (hues[this._sortedIndices[j]] > hues[this._sortedIndices[j + 1]])
					{
						int temp = this._sortedIndices[j + 1];
						this._sortedIndices[j + 1] = this._sortedIndices[j];
						this._sortedIndices[j] = temp;
					}
				}
			}

		}

		/// <summary>
		/// Reads width pixels of packed 12-bit RGB triples. Each pixel writes into its own block of
		/// 8 ushorts, and only three slots are touched: the two bracketing hue channels and
		/// _absorbicIndice.
		/// </summary>
		public unsafe int mirTransformRGBData12(ushort* rgbdata12, ushort* output, int width, int depth, bool isBGR)
		{
			for (int i = 0; i < width; i++)
			{
				// Shifting each 12-bit sample left by 4 puts it in the 16-bit range that
				// RGB48toHSB48 takes.
				HSB48 hsb48 = ColorSpaceHelper.RGB48toHSB48(rgbdata12[3*i]<<4, rgbdata12[3*i+1]<<4, rgbdata12[3*i+2]<<4);
				if (hsb48.Hue > 0.5 && hsb48.Hue < 0.7 &&
					hsb48.Saturation > 0.95 && hsb48.Brightness > 0.95)
				{
					hsb48.Brightness = hsb48.Brightness;
				}

				// Finds the highest sorted hue lying below the pixel hue. If none lies below, mind
				// stays on the last hue, so the bracket wraps across 0 from the largest hue to the
				// smallest.
				int mind = _hues.Length - 1;
				int mink = 0;
				for (int j = _hues.Length - 1; j >= 0; j--)
				{
					if (hsb48.Hue > _hues[_sortedIndices[j]])
					{
						mind = j;
						break;
					}
				}
				mink = (mind + 1) % _hues.Length;

				double Sd;
				double Sk;
				// Ordinary bracket, for example hues 0.0 and 0.2 with a pixel at 0.05. Here ark is
				// 0.2, and 0.05 is less than 0.1, so Sk is 1 and Sd is 0.05*2/0.2 = 0.5. In the
				// first half of the arc the lower channel is full and the upper one ramps in. Past
				// the midpoint the roles swap.
				if (_hues[_sortedIndices[mind]] < _hues[_sortedIndices[mink]])
				{
					double ark = _hues[_sortedIndices[mink]] - _hues[_sortedIndices[mind]];
					// Neighbouring hues more than half a turn apart are rejected. The exception
					// escapes the method.
					if (ark > 0.5)
					{
						throw new MiracleException("İki hue arası 180 den büyük!");
					}

					if (hsb48.Hue - _hues[_sortedIndices[mind]] < ark / 2.0)
					{
						Sk = 1.0;
						Sd = (hsb48.Hue - _hues[_sortedIndices[mind]]) *2.0/ ark;
						if (Sd > 1.0)
						{
							Sd = 1.0;
						}
					}
					else
					{
						Sd = 1.0;
						Sk = (_hues[_sortedIndices[mink]] - hsb48.Hue)*2.0 / ark;
						if (Sk > 1.0)
						{
							Sk = 1.0;
						}
					}
				}
				else // _hues[_sortedIndices[mind] > _hues[_sortedIndices[mink]] dır.
				{
					// Wrapped bracket, for example mind at 0.9 and mink at 0.1. Shifting mind down
					// by one turn gives -0.1, so ark is 0.2.
					double ark = _hues[_sortedIndices[mink]] - (_hues[_sortedIndices[mind]] - 1.0);
					if (ark > 0.5)
					{
						throw new MiracleException("İki hue arası 180 den büyük!");
					}
					// A pixel hue below 0.5 sits after the wrap, so it is measured from mind minus
					// 1. A higher hue sits before the wrap, so it is measured from mind directly,
					// and mink is compared against the hue minus 1.
					if (hsb48.Hue<0.5)
					{
						if (hsb48.Hue - (_hues[_sortedIndices[mind]] - 1.0) < ark / 2.0)
						{
							Sk = 1.0;
							Sd = (hsb48.Hue - (_hues[_sortedIndices[mind]] - 1.0))*2.0 / ark;
							if (Sd > 1.0)
							{
							    Sd = 1.0;
							}
						}
						else
						{
							Sd = 1.0;
							Sk = (_hues[_sortedIndices[mink]] - hsb48.Hue)*2.0 / ark;
							if (Sk > 1.0)
							{
								Sk = 1.0;
							}
						}
					}
					else
					{
						if (hsb48.Hue - _hues[_sortedIndices[mind]] < ark / 2.0)
						{
							Sk = 1.0;
							Sd = (hsb48.Hue - _hues[_sortedIndices[mind]])*2.0 / ark;
							if (Sd > 1.0)
							{
								Sd = 1.0;
							}
						}
						else
						{
							Sd = 1.0;
							Sk = (_hues[_sortedIndices[mink]] - (hsb48.Hue - 1.0))*2.0 / ark;
							if (Sk > 1.0)
							{
								Sk = 1.0;
							}
						}
					}
				}
				// The weights are multiplied by saturation here and again in the output
				// expressions, so a channel value follows Sk times saturation squared. The ushort
				// result of the full scale is shifted right by 4, which leaves a 12-bit value.
				Sk *= hsb48.Saturation;
				Sd *= hsb48.Saturation;
				*(output+i*8+_sourceIndices[_sortedIndices[mind]]) = (ushort)((ushort)(Sk*hsb48.Saturation * 65535.0)>>4);
				*(output + i * 8 + _sourceIndices[_sortedIndices[mink]]) = (ushort)((ushort)(Sd * hsb48.Saturation * 65535.0) >> 4);
				*(output + i * 8 + _absorbicIndice) = (ushort)((ushort)((1.0 - hsb48.Brightness) * 65535.0) >> 4);
			}
			return 1;
		}

		/// <summary>
		/// Same bracketing as mirTransformRGBData12, but it starts from one HSB value and writes
		/// the identical result into each of width pixel blocks.
		/// </summary>
		public unsafe int mirTransformHSBData12(HSB48 hsbIn, ushort* output, int width, int depth, bool isBGR)
		{
			for (int i = 0; i < width; i++)
			{
				HSB48 hsb48 = hsbIn;
				int mind = _hues.Length - 1;
				int mink = 0;
				for (int j = _hues.Length - 1; j >= 0; j--)
				{
					if (hsb48.Hue > _hues[_sortedIndices[j]])
					{
						mind = j;
						break;
					}
				}
				mink = (mind + 1) % _hues.Length;

				double Sd;
				double Sk;
				double ark;
				if (_hues[_sortedIndices[mind]] < _hues[_sortedIndices[mink]])
				{
					ark = _hues[_sortedIndices[mink]] - _hues[_sortedIndices[mind]];
					if (ark > 0.5)
					{
						throw new MiracleException("İki hue arası 180 den büyük!");
					}

					if (hsb48.Hue - _hues[_sortedIndices[mind]] < ark / 2.0)
					{
						Sk = 1.0;
						Sd = (hsb48.Hue - _hues[_sortedIndices[mind]]) * 2.0 / ark;
						if (Sd > 1.0)
						{
							Sd = 1.0;
						}
					}
					else
					{
						Sd = 1.0;
						Sk = (_hues[_sortedIndices[mink]] - hsb48.Hue) * 2.0 / ark;
						if (Sk > 1.0)
						{
							Sk = 1.0;
						}
					}
				}
				else // _hues[_sortedIndices[mind] > _hues[_sortedIndices[mink]] dır.
				{
					ark = _hues[_sortedIndices[mink]] - (_hues[_sortedIndices[mind]] - 1.0);
					if (ark > 0.5)
					{
						throw new MiracleException("İki hue arası 180 den büyük!");
					}

					if (hsb48.Hue < 0.5)
					{
						if (hsb48.Hue - (_hues[_sortedIndices[mind]] - 1.0) < ark / 2.0)
						{
							Sk = 1.0;
							Sd = (hsb48.Hue - (_hues[_sortedIndices[mind]] - 1.0)) * 2.0 / ark;
							if (Sd > 1.0)
							{
								Sd = 1.0;
							}
						}
						else
						{
							Sd = 1.0;
							Sk = (_hues[_sortedIndices[mink]] - hsb48.Hue) * 2.0 / ark;
							if (Sk > 1.0)
							{
								Sk = 1.0;
							}
						}
					}
					else
					{
						if (hsb48.Hue - _hues[_sortedIndices[mind]] < ark / 2.0)
						{
							Sk = 1.0;
							Sd = (hsb48.Hue - _hues[_sortedIndices[mind]]) * 2.0 / ark;
							if (Sd > 1.0)
							{
								Sd = 1.0;
							}
						}
						else
						{
							Sd = 1.0;
							Sk = (_hues[_sortedIndices[mink]] - (hsb48.Hue - 1.0)) * 2.0 / ark;
							if (Sk > 1.0)
							{
								Sk = 1.0;
							}
						}
					}
				}
				// Bu period blueyi ayırmamış olsa parlaklık 0.85 olsa parametre 2 iken seçime bakılmaksızın 1 alınmakta idi.
				// bu sorunu düzeltemk için biraz yumuşlatamk altında yapıyoruz daha yumuşak geçsin diye sadece. Parlaklık 0.85 pasttaa ise sadece parametre oluyor

				double satParam = this._gammaSatForBri;
				// Above 0.85 brightness, the exponent is eased linearly toward 1. With gamma 2 and
				// brightness 0.925 it becomes 1 + 1*0.075/0.15 = 1.5, and at brightness 1 it
				// reaches 1.
				if (hsb48.Brightness > 0.85)
				{
					satParam = 1.0 + (satParam - 1.0) * (1.0-hsb48.Brightness) / 0.15;
				}
				// Raising saturation to the power 1/satParam lifts weak saturations. With satParam
				// 2, saturation 0.25 gives 0.5.
				satParam = Math.Pow(hsb48.Saturation, 1.0 / satParam);
				Sk *= satParam;
				Sd *= satParam;
				// Bu period blueyi ayırmamış olsa parlaklık 0.85 olsa parametre 2 iken seçime bakılmaksızın 1 alınmakta idi.
				// bu sorunu düzeltemk için biraz yumuşlatamk üstte yapıyoruz daha yumuşak geçsin diye sadece. Parlaklık 0.85 pasttaa ise sadece parametre oluyor

				*(output + i * 8 + _sourceIndices[_sortedIndices[mind]]) = (ushort)((ushort)(Sk * hsb48.Saturation * 65535.0) >> 4);
				*(output + i * 8 + _sourceIndices[_sortedIndices[mink]]) = (ushort)((ushort)(Sd * hsb48.Saturation * 65535.0) >> 4);
				*(output + i * 8 + _absorbicIndice) = (ushort)((ushort)((1.0 - hsb48.Brightness) * 65535.0) >> 4);

			}
			return 1;
		}

		/// <summary>
		/// Per-color callback handed to PrfManipulator. AppData carries the converter, and In holds
		/// 16-bit hue, saturation and brightness.
		/// </summary>
		private static unsafe int Forward(ushort* In, ushort* Out, ref object AppData)
		{
			try
			{
				RgbMultiChannelConverter rgbMultiConverter = (RgbMultiChannelConverter)AppData;
				ushort[] buffer = rgbMultiConverter._buffer;
				ushort[] ushortBuffer = rgbMultiConverter._ushortBuffer;

				HSB48 hsb48 = new HSB48();
				hsb48.Hue = *In / 65535.0;
				hsb48.Saturation = *(In+1) /65535.0;
				hsb48.Brightness = *(In+2) / 65535.0;

				// Clearing is needed because the transform writes only three of the slots.
				for (int j = 0; j < rgbMultiConverter._chCount; j++)
				{
					Out[j] = 0;
				}

				if (rgbMultiConverter.mirTransformHSBData12(hsb48, Out, 1,
					24, false) == 0)
				{
					MessageBox.Show("mirTransformRGBData() false döndü");
					return 0;
				}

				for (int j = 0; j < rgbMultiConverter._chCount; j++)
				{
					// Widens the 12-bit result to 16 bits by repeating its top bits, so 0xFFF
					// becomes 0xFFF0 | 0xF = 0xFFFF and 0 stays 0.
					Out[j] = (ushort)((Out[j] << 4) | (Out[j] >> 8));
				}
			}
			catch
			{
				// Any exception, including a hue gap wider than half a turn, is reported to the
				// caller as -1.
				return -1;
			}
			return 1;
		}

		/// <summary>
		/// Builds a fresh converter from the arguments rather than using this instance's state. It
		/// ensures the directory exists, then has PrfManipulator write outDirPath\mirPrfName.mcm
		/// with Forward as the per-color function and the converter as its AppData.
		/// </summary>
		public unsafe IntPtr CreateCalibratedOldRipProfile(string outDirPath, DateTime dt, int chCount, string mirPrfName,
		ushort[] cartidgeHues, int[] cartidgeIndices, int cartidgeAbsorbicIndice, double gammaSatForBri)
		{

			RgbMultiChannelConverter rgbMultiConverter = null;
			rgbMultiConverter = new RgbMultiChannelConverter(chCount, cartidgeHues,
				cartidgeIndices, cartidgeAbsorbicIndice, (double)gammaSatForBri);

			PrfManipulator.FORWARD ForwardUshortFunc;

			int cartidgeType = 65;

			object o = rgbMultiConverter;

			ForwardUshortFunc = new PrfManipulator.FORWARD(Forward);

			string path = outDirPath;
			if (!Directory.Exists(path))
			{
				Directory.CreateDirectory(path);
			}
			path = outDirPath + "\\" + mirPrfName + ".mcm";
			PrfManipulator.CreateProfile(path, chCount, cartidgeType,
				ForwardUshortFunc, null, ref o);

			// The result is always IntPtr.Zero, so success can only be judged from the profile
			// file that was written.
			return IntPtr.Zero;
		}

	}

}
