// Stands in for the Devcorp.Controls.Design colour-space library (RGB, HSB, CMYK structures and the
// ColorSpaceHelper conversions), together with the 48-bit forms (RGB48, HSB48) the program added to it.
// Hue is in degrees (0..360) in HSB and a fraction (0..1) in HSB48; saturation, brightness and CMYK
// values are fractions (0..1); RGB channels are 0..255, RGB48 channels 0..65535.
using System;
using System.Drawing;

namespace Devcorp.Controls.Design
{
	public struct RGB
	{
		/// <summary>
		/// Plain fields with no range check in this stub, unlike the library's RGB, whose Red,
		/// Green and Blue properties clamp a set value to 0..255.
		/// </summary>
		public int Red, Green, Blue;
		public RGB(int red, int green, int blue) { Red = red; Green = green; Blue = blue; }
	}

	public struct RGB48
	{
		public int Red, Green, Blue;
		public RGB48(int red, int green, int blue) { Red = red; Green = green; Blue = blue; }
	}

	public struct HSB
	{
		/// <summary>
		/// Also unchecked here, while the library's HSB clamps hue to 0..360 and saturation and
		/// brightness to 0..1 when they are set.
		/// </summary>
		public double Hue, Saturation, Brightness;
		public HSB(double hue, double saturation, double brightness) { Hue = hue; Saturation = saturation; Brightness = brightness; }
	}

	public struct HSB48
	{
		public double Hue, Saturation, Brightness;
		public HSB48(double hue, double saturation, double brightness) { Hue = hue; Saturation = saturation; Brightness = brightness; }
	}

	public struct CMYK
	{
		/// <summary>
		/// The library's CMYK clamps each value to 0..1 when set; this stub stores any value as
		/// given.
		/// </summary>
		public double Cyan, Magenta, Yellow, Black;
		public CMYK(double c, double m, double y, double k) { Cyan = c; Magenta = m; Yellow = y; Black = k; }
	}

	public static class ColorSpaceHelper
	{
		// HSB (hue in degrees) to r, g, b fractions.
		static void ToRgb(double h, double s, double v, out double r, out double g, out double b)
		{
			r = g = b = v;
			if (s <= 0) return;
			h = ((h % 360) + 360) % 360 / 60.0;
			int sector = (int)Math.Floor(h);
			double f = h - sector, p = v * (1 - s), q = v * (1 - s * f), t = v * (1 - s * (1 - f));
			switch (sector)
			{
				case 0: r = v; g = t; b = p; break;
				case 1: r = q; g = v; b = p; break;
				case 2: r = p; g = v; b = t; break;
				case 3: r = p; g = q; b = v; break;
				case 4: r = t; g = p; b = v; break;
				default: r = v; g = p; b = q; break;
			}
		}

		// r, g, b fractions to HSB (hue in degrees).
		static HSB FromRgb(double r, double g, double b)
		{
			double max = Math.Max(r, Math.Max(g, b)), min = Math.Min(r, Math.Min(g, b)), d = max - min;
			double h = 0;
			if (d > 0)
			{
				if (max == r) h = 60 * ((g - b) / d);
				else if (max == g) h = 60 * ((b - r) / d + 2);
				else h = 60 * ((r - g) / d + 4);
				if (h < 0) h += 360;
			}
			return new HSB(h, max == 0 ? 0 : d / max, max);
		}

		public static RGB HSBtoRGB(double h, double s, double b)
		{
			double r, g, bl;
			ToRgb(h, s, b, out r, out g, out bl);
			return new RGB((int)Math.Round(r * 255), (int)Math.Round(g * 255), (int)Math.Round(bl * 255));
		}
		public static RGB HSBtoRGB(HSB hsb) { return HSBtoRGB(hsb.Hue, hsb.Saturation, hsb.Brightness); }

		public static HSB RGBtoHSB(int red, int green, int blue) { return FromRgb(red / 255.0, green / 255.0, blue / 255.0); }
		public static HSB RGBtoHSB(RGB rgb) { return RGBtoHSB(rgb.Red, rgb.Green, rgb.Blue); }
		public static HSB RGBtoHSB(Color c) { return RGBtoHSB(c.R, c.G, c.B); }

		public static RGB48 HSBtoRGB48(HSB hsb)
		{
			double r, g, b;
			ToRgb(hsb.Hue, hsb.Saturation, hsb.Brightness, out r, out g, out b);
			return new RGB48((int)Math.Round(r * 65535), (int)Math.Round(g * 65535), (int)Math.Round(b * 65535));
		}

		public static HSB RGB48toHSB(int red, int green, int blue) { return FromRgb(red / 65535.0, green / 65535.0, blue / 65535.0); }

		public static HSB48 RGB48toHSB48(int red, int green, int blue)
		{
			HSB hsb = RGB48toHSB(red, green, blue);
			return new HSB48(hsb.Hue / 360.0, hsb.Saturation, hsb.Brightness);
		}

		public static CMYK HSBtoCMYK(double h, double s, double b)
		{
			double r, g, bl;
			ToRgb(h, s, b, out r, out g, out bl);
			double k = 1 - Math.Max(r, Math.Max(g, bl));
			if (k >= 1) return new CMYK(0, 0, 0, 1);
			return new CMYK((1 - r - k) / (1 - k), (1 - g - k) / (1 - k), (1 - bl - k) / (1 - k), k);
		}

		public static HSB CMYKtoHSB(double c, double m, double y, double k)
		{
			return FromRgb((1 - c) * (1 - k), (1 - m) * (1 - k), (1 - y) * (1 - k));
		}
	}
}
