/*
 * Builds multi-channel ink test charts as grids of cells and wraps them, as ColorChart does, in
 * tiled data, a temp-directory pyramid and an MDataManipulator. The density chart has one row per
 * ink channel and one column per value, each cell made by Data with padding of a 25th of the cell
 * width. The ink-limit chart is a single row with one cell per row of the input table, each drawn
 * by InkLimitData. Both take their pixel format from LcmsWrapper, based on the channel count, with
 * 8 bits per channel.
 */
using System;
using System.ComponentModel;
using LanmeNia;
using GarroDex;
using ColorBase;
using Hit;
using MirUtility;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Hit.LCMS;

namespace PowerRIP.UtilityBase
{
    [Serializable]
	public partial class DensityMnp
	{
        public static MDataManipulator DensityChartMnp(SizeF reso, byte chCount, byte[] values, byte blackIndex, Size cellSizePx, BackgroundWorker worker, DoWorkEventArgs e)
        {
            return new MDataManipulator(DensityChartPyramid(chCount, values, blackIndex, cellSizePx, worker, e), reso, new PointF(), null);
        }
        private static IMScaledRegionReadable DensityChartPyramid(byte chCount, byte[] values, byte blackIndex, Size cellSizePx, BackgroundWorker worker, DoWorkEventArgs e)
        {
            MDataPyramid dp = new MDataPyramid();
            string tempDir = MDataPyramid._tempDirPath;
            if (!Directory.Exists(tempDir)) Directory.CreateDirectory(tempDir);
            dp.Create(DensityChartTiledData(tempDir, chCount, values, blackIndex, cellSizePx, worker, e), true);
            return dp;
        }

        private static MTiledData DensityChartTiledData(string path, byte chCount, byte[] values, byte blackIndex, Size cellSizePx, BackgroundWorker worker, DoWorkEventArgs e)
        {
            MTiledData td = new MTiledData();
            // The pixel format is derived by LcmsWrapper from chCount, and each pixel holds
            // chCount bytes.
            td.Create(path, new FileImageReader.PixelDescription(FileImageReader.PixelDescription.FromLcmsType(LcmsWrapper.CmyChannelCountToLcmsType((uint)chCount, false)), chCount, 8, null), DensityChartData(chCount, values, blackIndex, cellSizePx, worker, e));
            return td;
        }
        /// <summary>
        /// The result is indexed [channel, value]: 4 channels and values {0,128,255} give 4×3
        /// cells, and a 100-pixel-wide cell gets pad 4.
        /// </summary>
        private static MBitmapData[,] DensityChartData(byte chCount, byte[] values, byte blackIndex, Size cellSizePx, BackgroundWorker worker, DoWorkEventArgs e)
        {
            if (values == null) throw new MiracleException("DensityChart values yok!");
            MBitmapData[,] datas = null;
            datas = new MBitmapData[chCount, values.Length];
            for (int ch = 0; ch < chCount; ch++)
                for (int val = 0; val < values.Length; val++)
                    datas[ch, val] = Data(chCount, values[val], (byte)ch, blackIndex, cellSizePx, cellSizePx.Width / 25);
            return datas;
        }

        public static MDataManipulator InkLimitChartMnp(SizeF reso, byte[,] values, Size cellSizePx)
        {
            return new MDataManipulator(InkLimitPyramid(values, cellSizePx), reso, new PointF(), null);
        }
        private static IMScaledRegionReadable InkLimitPyramid(byte[,] values, Size cellSizePx)
        {
            MDataPyramid dp = new MDataPyramid();
            string tempDir = MDataPyramid._tempDirPath;
            if (!Directory.Exists(tempDir)) Directory.CreateDirectory(tempDir);
            dp.Create(InkLimitTiledData(tempDir, values, cellSizePx), true);
            return dp;
        }

        private static MTiledData InkLimitTiledData(string path, byte[,] values, Size cellSizePx)
        {
            MTiledData td = new MTiledData();
            // The table's second dimension is the channel count, used both for the LCMS-derived
            // format and as bytes per pixel.
            td.Create(path, new FileImageReader.PixelDescription(FileImageReader.PixelDescription.FromLcmsType(LcmsWrapper.CmyChannelCountToLcmsType((uint)values.GetLength(1), false)), (byte)values.GetLength(1), 8, null), InkLimitDatas(values, cellSizePx));
            return td;
        }
        /// <summary>
        /// Each row v of values is one cell, and its columns are per-channel ink amounts; the
        /// result is one row of cells. The buffer f is reused across rows because InkLimitData
        /// writes the values into its bitmap before returning.
        /// </summary>
        private static MBitmapData[,] InkLimitDatas(byte[,] values, Size cellSizePx)
        {
            if (values == null) throw new MiracleException("InkLimit values yok!");
            MBitmapData[,] datas = null;
            int fChCount = values.GetLength(1);
            int fSz = values.GetLength(0);
            datas = new MBitmapData[1, fSz];
            byte[] f = new byte[fChCount];
            for (int v = 0; v < fSz; v++)
            {
                for (int k = 0; k < fChCount; k++)
                {
                    f[k] = values[v, k];
                }
                datas[0, v] = InkLimitData(f, cellSizePx, cellSizePx.Width / 25);
            }
            return datas;
        }

        /// <summary>
        /// Draws one ink-limit cell with 1 to 64 channels: a cleared image, a mirrored wedge of the
        /// given ink values, and below it the total ink as a percentage. For 100×100 with pad 4,
        /// the graph area is (4,4,92,67), leaving the bottom quarter plus pad for text.
        /// </summary>
        public static MBitmapData InkLimitData(byte[] values, Size sz, int pad) {
            if (values == null) throw new MiracleException("inklimitdata values invalid!");
            if (values.Length > 64 || values.Length < 1) throw new MiracleException("inklimitdata values invalid!");
            if (sz.IsEmpty) sz = new Size(1, 1);
            if (pad > sz.Width / 4) pad = sz.Width / 4;
            if (pad > sz.Height / 4) pad = sz.Height / 4;
            MBitmapData bmd = new MBitmapData((byte)values.Length, sz.Width, sz.Height);

            Rectangle rGraph = new Rectangle(pad, pad, sz.Width - 2 * pad, sz.Height - 2 * pad - sz.Height / 4);
            bmd.Create();
            // One zeroed row buffer first clears every line; afterwards it accumulates the wedge,
            // since fills from earlier rows stay in it.
            byte[] line = new byte[bmd.Stride];
            for (int kk = 0; kk < bmd.Height; kk++)
                bmd.WriteLine(line, (uint)kk);

            // Row i fills the first k pixels and their mirror about pixel 2w-2, with k = (i+2)*w/h
            // growing toward w. For w 46 and h 54, row 0 fills 1 pixel per side and row 53 fills
            // 46, closing the gap. The graph's bottom fifth repeats the last row.
            int w = rGraph.Width / 2;
            int h = rGraph.Height - rGraph.Height / 5;
            int j = 0;
            for (int i = 0; i < h; i++) {
                int k = (i + 2) * w / h;
                for (int u = j; u < k; u++) 
                    for (int m = 0; m < values.Length; m++) {
                        line[u * values.Length + m] = values[m];
                        line[(2 * w - u - 2) * values.Length + m] = values[m];
                    }
                bmd.WriteLine(line, (uint)(rGraph.Top + i));
                k = j;
            }
            for (int i = h; i < rGraph.Height; i++)
                bmd.WriteLine(line, (uint)(rGraph.Top + i));

            // Channel values are summed and scaled so 255 counts as 100: {255,255,128,0} gives
            // 638*100/255 = 250.
            int sum = 0;
            for (int i = 0; i < values.Length; i++) sum += values[i];
            sum = sum * 100 / 255;
            // The text strip starts two rows under the graph; in the example above it begins at
            // row 73 and is 24 rows tall.
            Rectangle rText = new Rectangle(pad, rGraph.Bottom + 2, rGraph.Width, sz.Height - rGraph.Bottom - pad - 1);
            Bitmap bt = MiracleUtility.GetStringBitmap(sum.ToString(), rText.Size);
            // Each text row starts cleared, and pixels with nonzero green in the rendered string
            // get 256/values.Length in every channel, e.g. 64 each for four channels.
            for (int y = 0; y < bt.Height; y++) {
                MiracleUtility.MemSet(line, (byte)0, line.Length);
                for (int x = 0; x < bt.Width; x++)
                    if (bt.GetPixel(x, y).G != 0)
                        for (int k = 0; k < values.Length; k++)
                            line[(rText.X + x) * values.Length + k] = (byte)(256 / values.Length);
                bmd.WriteLine(line, (uint)(rText.Y + y));
            }
            bt.Dispose();

            return bmd;
        }
	}
}
