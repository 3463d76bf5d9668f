using System;
using System.Drawing;
using LanmeNia;
using GarroDex;

namespace PowerRIP.UtilityBase
{
	public partial class DensityMnp
	{
		/// <summary>
		/// One density patch of chCount ink channels: the padded area holds val in channel ch, and
		/// the label strip under it (one sixth of the padded height) gives val as a percent, drawn
		/// in the black channel. Everything else is 0 (no ink).
		/// </summary>
		public static MBitmapData Data(byte chCount, byte val, byte ch, byte black, Size sz, int pad)
		{
			if (chCount < 1 || ch >= chCount || black >= chCount) throw new MiracleException("DensityChart param err!");
			if (sz.Width < 1 || sz.Height < 1) sz = new Size(1, 1);
			if (pad > sz.Width / 4) pad = sz.Width / 4;
			if (pad > sz.Height / 4) pad = sz.Height / 4;
			MBitmapData bmd = new MBitmapData(chCount, sz.Width, sz.Height);
			bmd.Create();

			Rectangle rClr = new Rectangle(pad, pad, sz.Width - 2 * pad, sz.Height - 2 * pad);
			int hTxt = rClr.Height / 6;
			Rectangle rTxt = new Rectangle(rClr.X, rClr.Bottom - hTxt, rClr.Width, hTxt);
			rClr.Height -= hTxt;

			byte[] line = new byte[bmd.Stride];
			for (int y = 0; y < sz.Height; y++)
				bmd.WriteLine(line, (uint)y);
			for (int x = rClr.Left; x < rClr.Right; x++)
				line[x * chCount + ch] = val;
			for (int y = rClr.Top; y < rClr.Bottom; y++)
				bmd.WriteLine(line, (uint)y);

			if (rTxt.Width < 1 || rTxt.Height < 1)
				return bmd;
			Bitmap bt = MiracleUtility.GetStringBitmap((val * 100 / 255).ToString() + "%", rTxt.Size);
			for (int y = 0; y < bt.Height && rTxt.Y + y < sz.Height; y++)
			{
				Array.Clear(line, 0, line.Length);
				for (int x = 0; x < bt.Width && rTxt.X + x < sz.Width; x++)
					if (bt.GetPixel(x, y).G != 0)
						line[(rTxt.X + x) * chCount + black] = 255;
				bmd.WriteLine(line, (uint)(rTxt.Y + y));
			}
			bt.Dispose();
			return bmd;
		}
	}
}
