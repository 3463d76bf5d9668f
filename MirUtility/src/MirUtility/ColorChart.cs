/*
 * Builds colour-chart images as grids of square cells, each a colour swatch with its "R / G / B"
 * values printed beneath it. Data renders one cell with GDI+ into a 24-bit bitmap and copies its
 * rows into an MBitmapData. A cell's colour comes either from StepColor, which interpolates four
 * corner colours, or straight from a caller's colour per cell. Each chart then passes through the
 * same chain: a cell array, an MTiledData with a BGR 8-bit pixel description, an MDataPyramid
 * built in the shared temp directory, and an MDataManipulator at a given resolution. GetHIT wraps
 * that chain into a HIT for a chart sized in centimetres.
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

namespace MirUtility
{
    [Serializable]
	public class ColorChart {
        /// <summary>
        /// Formats a colour as its three 0–255 channel values separated by slashes, e.g.
        /// (255,128,0) gives "255 / 128 / 0"; alpha is not included.
        /// </summary>
        public static String ColorToRGBStr(Color c) {
            return c.R + " / " + c.G + " / " + c.B;
        }

        /// <summary>
        /// Renders one chart cell of size sz: a white background, a colour rectangle inset by pad
        /// on every side, and a text strip taking the bottom sixth of that inset area, copied row
        /// by row into a three-channel MBitmapData.
        /// </summary>
        public static unsafe MBitmapData Data(Color clr, Size sz, int pad, bool borderVisible, bool swapRedBlue) {
            // An empty size becomes 1×1, and pad is capped at a quarter of each side so the inset
            // area keeps at least half the width and height; e.g. a 20-pixel-wide cell with pad 10
            // gets pad 5.
            if (sz.IsEmpty) sz = new Size(1, 1);
            if (pad > sz.Width / 4) pad = sz.Width / 4;
            if (pad > sz.Height / 4) pad = sz.Height / 4;
            MBitmapData bmd = new MBitmapData(3, sz.Width, sz.Height);

            // For a 100×100 cell with pad 2, the inset area is (2,2,96,96) and hClr is 16. The
            // text strip is then (2,82,96,16), and the colour rectangle shrinks to height 80, so
            // strip and swatch do not overlap.
            Rectangle rClr = new Rectangle(pad, pad, sz.Width - 2 * pad, sz.Height - 2 * pad);
            int hClr = rClr.Height / 6;
            Rectangle rTxt = new Rectangle(rClr.X, rClr.Bottom - hClr, rClr.Width, hClr);
            rClr.Height = rClr.Height - hClr;

            Bitmap bm = null;
            BitmapData bmData = null;
            try {
                bm = new Bitmap(sz.Width, sz.Height, PixelFormat.Format24bppRgb);
                Graphics g = Graphics.FromImage(bm);
                g.FillRectangle(Brushes.White, new Rectangle(Point.Empty, bm.Size));
                g.FillRectangle(new SolidBrush(clr), rClr);

                // The label is measured at two thirds of the strip height. If it fits, it is drawn
                // at three quarters of the height, offset by a seventh of the height from the
                // strip corner; otherwise it is drawn at half height from the bitmap origin. With
                // a 16-pixel strip that is 10 px to measure and 12 px to draw at offset 2.
                SizeF stringSize = g.MeasureString(ColorToRGBStr(clr), new Font("Arial", rTxt.Height * 2 / 3, GraphicsUnit.Pixel), rTxt.Width);
                if (stringSize.Width > rTxt.Width)
                    g.DrawString(ColorToRGBStr(clr), new Font("Arial", rTxt.Height / 2, GraphicsUnit.Pixel), Brushes.Black, new PointF(0, 0));
                else
                    g.DrawString(ColorToRGBStr(clr), new Font("Arial", rTxt.Height * 3 / 4, GraphicsUnit.Pixel), new SolidBrush(Color.Black), new PointF(rTxt.Left + rTxt.Height / 7, rTxt.Top + rTxt.Height / 7));
                g.Dispose();

                // Locking after g.Dispose reads the finished drawing; in memory Format24bppRgb
                // stores each pixel as blue, green, red.
                bmData = bm.LockBits(new Rectangle(0, 0, bm.Width, bm.Height), System.Drawing.Imaging.ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);

                bmd.Create();
                IntPtr safePointer = bmData.Scan0;
                byte* ptr = (byte*)safePointer.ToPointer();
                // Without swapping, the rows keep that blue-green-red order, which matches the BGR
                // description the tiled-data methods attach. Each row starts at Scan0 plus Stride
                // times its index, as Stride may include padding past Width*3 bytes.
                if (swapRedBlue) MiracleUtility.SwapRedBlue(ptr, bmData.Stride, bmData.Width, bmData.Height);
                for (int kk = 0; kk < bmData.Height; kk++)
                    bmd.WriteLine(ptr + bmData.Stride * kk, (uint)kk);
            } catch {
            } finally {
                // Unlocking comes before disposing the bitmap, and both run whether or not the try
                // block completed.
                if (bmData != null) bm.UnlockBits(bmData);
                if (bm != null) bm.Dispose();
            }
            return bmd;
        }

        /// <summary>
        /// Linear interpolation from clr1 to clr2 over 1 to 255 steps. Index 0 and the last index
        /// return the endpoints exactly, which also means a single step never divides by zero.
        /// Other indices add index times the per-step difference, truncated toward zero: from R 0
        /// to 255 over 5 steps, index 2 gives (int)127.5 = 127, and from 255 down to 0, index 1
        /// gives 255 + (int)-63.75 = 192. The result is always opaque.
        /// </summary>
        public static Color StepColor(Color clr1, Color clr2, int stepCount, int index) {
            if (stepCount < 1 || stepCount > 255) throw new MiracleException("StepColor param err!");
            if (index < 0 || index >= stepCount) throw new MiracleException("StepColor param err!");
            if (index == 0) return clr1;
            if (index == stepCount - 1) return clr2;
            float r = clr2.R - clr1.R;
            float g = clr2.G - clr1.G;
            float b = clr2.B - clr1.B;
            r /= stepCount - 1;
            g /= stepCount - 1;
            b /= stepCount - 1;
            return Color.FromArgb(255, clr1.R + (int)(index * r), clr1.G + (int)(index * g), clr1.B + (int)(index * b));
        }

        /// <summary>
        /// Bilinear blend of four corners: clrs[0]→clrs[2] sets the left column top to bottom,
        /// clrs[1]→clrs[3] the right column, then the row blends between them. So (0,0) is clrs[0],
        /// (Width-1,0) clrs[1], (0,Height-1) clrs[2] and the bottom-right cell clrs[3]. The array
        /// needs at least four entries, and each axis allows at most 255 steps.
        /// </summary>
        public static Color StepColor(Color[] clrs, Size szStepCount, Point ptIndex) {
            if (clrs == null) throw new MiracleException("ColorChart renkler yok!");
            if (szStepCount.Width < 1 || szStepCount.Height < 1) throw new MiracleException("ColorChart param err!");
            Color clr1 = StepColor(clrs[0], clrs[2], szStepCount.Height, ptIndex.Y);
            Color clr2 = StepColor(clrs[1], clrs[3], szStepCount.Height, ptIndex.Y);
            return StepColor(clr1, clr2, szStepCount.Width, ptIndex.X);
        }

        /// <summary>
        /// Renders a Height×Width grid of interpolated cells indexed [row, column], each cellSizePx
        /// square with pad cellSizePx/50 (2 for 100 px); sizes under 10 px are rejected.
        /// </summary>
        public static MBitmapData[,] ColorChartData(Color[] clrs, Size szStepCount, int cellSizePx, bool swapRedBlue, BackgroundWorker worker, DoWorkEventArgs e) {
            if (clrs == null) throw new MiracleException("ColorChart renkler yok!");
            MBitmapData[,] datas = null;
            if (szStepCount.Width < 1 || szStepCount.Height < 1 || cellSizePx < 10) throw new MiracleException("ColorChart param err!");
            datas = new MBitmapData[szStepCount.Height, szStepCount.Width];
            for (int y = 0; y < szStepCount.Height; y++)
                for (int x = 0; x < szStepCount.Width; x++) {
                    datas[y, x] = Data(StepColor(clrs, szStepCount, new Point(x, y)), new Size(cellSizePx, cellSizePx), cellSizePx / 50, true, swapRedBlue);
                    if (worker != null) {
                        // Cancellation marks the event args and throws, so no partial grid is
                        // returned and each caller up the chain ends by exception.
                        if (worker.CancellationPending) {
                            e.Cancel = true;
                            throw new MiracleException("User Cancellation pending colorchart = true");
                        }
                        // Progress is the share of cells before the current one: in a 5×4 grid,
                        // cell x 2, y 1 reports (5+2)*100/20 = 35, and the last cell reports 95.
                        int curProgress = (int)((szStepCount.Width * y + x) * 100f / (szStepCount.Height * szStepCount.Width));
                        if (curProgress > 100) curProgress = 100; if (curProgress < 0) curProgress = 0;
                        worker.ReportProgress(curProgress);
                    }
                }
            return datas;
        }

        public static MTiledData ColorChartTiledData(String path, Color[] clrs, Size szStepCount, int cellSizePx, bool swapRedBlue, BackgroundWorker worker, DoWorkEventArgs e) {
            MTiledData td = new MTiledData();
            // The description names BGR, three channels, 8 bits, matching the byte order Data
            // copies when swapRedBlue is false.
            td.Create(path, new FileImageReader.PixelDescription(FileImageReader.PixelDescription.MirPixelFormat.BGR, 3, 8, null), ColorChartData(clrs, szStepCount, cellSizePx, swapRedBlue, worker, e));
            return td;
        }

        public static MDataPyramid ColorChartPyramid(Color[] clrs, Size szStepCount, int cellSizePx, bool swapRedBlue, BackgroundWorker worker, DoWorkEventArgs e) {
            MDataPyramid dp = new MDataPyramid();
            // The pyramid's tiles go under the shared MDataPyramid temp directory, created first
            // if absent.
            string tempDir = MDataPyramid._tempDirPath;
            if (!Directory.Exists(tempDir)) Directory.CreateDirectory(tempDir);
            dp.Create(ColorChartTiledData(tempDir, clrs, szStepCount, cellSizePx, swapRedBlue, worker, e), true);
            return dp;
        }

        public static MDataManipulator ColorChartMnp(SizeF reso, Color[] clrs, Size szStepCount, int cellSizePx, bool swapRedBlue, BackgroundWorker worker, DoWorkEventArgs e) {
            // The manipulator places the pyramid at origin (0,0) with resolution reso.
            return new MDataManipulator(ColorChartPyramid(clrs, szStepCount, cellSizePx, swapRedBlue, worker, e), reso, new PointF(), null);
        }

        /// <summary>
        /// Same as the interpolated overload, but each cell's colour is clrs[row, column]; grid
        /// width is the array's second dimension and height its first.
        /// </summary>
        public static MBitmapData[,] ColorChartData(Color[,] clrs, int cellSizePx, bool swapRedBlue, BackgroundWorker worker, DoWorkEventArgs e) {
            if (clrs == null) throw new MiracleException("ColorChart renkler yok!");
            Size szStepCount = new Size(clrs.GetLength(1), clrs.GetLength(0));
            MBitmapData[,] datas = null;
            if (szStepCount.Width < 1 || szStepCount.Height < 1 || cellSizePx < 10) throw new MiracleException("ColorChart param err!");
            datas = new MBitmapData[szStepCount.Height, szStepCount.Width];
            for (int y = 0; y < szStepCount.Height; y++)
                for (int x = 0; x < szStepCount.Width; x++) {
                    datas[y, x] = Data(clrs[y, x], new Size(cellSizePx, cellSizePx), cellSizePx / 50, true, swapRedBlue);
                    if (worker != null) {
                        if (worker.CancellationPending) {
                            e.Cancel = true;
                            throw new MiracleException("User Cancellation pending colorchart = true");
                        }
                        int curProgress = (int)((szStepCount.Width * y + x) * 100f / (szStepCount.Height * szStepCount.Width));
                        if (curProgress > 100) curProgress = 100; if (curProgress < 0) curProgress = 0;
                        worker.ReportProgress(curProgress);
                    }
                }
            return datas;
        }

        public static MTiledData ColorChartTiledData(String path, Color[,] clrs, int cellSizePx, bool swapRedBlue, BackgroundWorker worker, DoWorkEventArgs e) {
            MTiledData td = new MTiledData();
            td.Create(path, new FileImageReader.PixelDescription(FileImageReader.PixelDescription.MirPixelFormat.BGR, 3, 8, null), ColorChartData(clrs, cellSizePx, swapRedBlue, worker, e));
            return td;
        }

        public static MDataPyramid ColorChartPyramid(Color[,] clrs, int cellSizePx, bool swapRedBlue, BackgroundWorker worker, DoWorkEventArgs e) {
            MDataPyramid dp = new MDataPyramid();
            string tempDir = MDataPyramid._tempDirPath;
            if (!Directory.Exists(tempDir)) Directory.CreateDirectory(tempDir);
            dp.Create(ColorChartTiledData(tempDir, clrs, cellSizePx, swapRedBlue, worker, e), true);
            return dp;
        }

        public static MDataManipulator ColorChartMnp(SizeF reso, Color[,] clrs, int cellSizePx, bool swapRedBlue, BackgroundWorker worker, DoWorkEventArgs e) {
            return new MDataManipulator(ColorChartPyramid(clrs, cellSizePx, swapRedBlue, worker, e), reso, new PointF(), null);
        }

        /// <summary>
        /// Argument bundle for GetHIT: colours indexed [row, column] and the cell edge in
        /// centimetres.
        /// </summary>
        public struct ColorsAndSize
        {
            public Color[,] _clrs; public int _cellSizeCm;
        }

        /// <summary>
        /// Converts the cell edge from centimetres to pixels at 96 dpi, truncating: 1 cm gives
        /// (int)37.8 = 37 px, so sizes below about 0.27 cm fail the 10-pixel minimum. The chart is
        /// built at 96 dpi without red-blue swap, added to a HIT named ColorChart and flattened.
        /// </summary>
        public static HIT GetHIT(ColorsAndSize cs, BackgroundWorker worker, DoWorkEventArgs e) {
            MDataManipulator mnp = ColorChartMnp(new SizeF(96, 96), cs._clrs, (int)(cs._cellSizeCm * 96f / 2.54f), false, worker, e);
            HIT hit = new HIT(new Size(1, 1), new SizeF(960, 960), new Point(0, 0)); hit.Name = "ColorChart";
            hit.AddManipulator(mnp);
            hit.Flatten();
            return hit;
        }

        /// <summary>
        /// Object-typed entry for callers passing the argument as object; anything but a boxed
        /// ColorsAndSize makes the cast throw.
        /// </summary>
        public static HIT _GetHIT(Object obnull, BackgroundWorker worker, DoWorkEventArgs e) {
            return GetHIT((ColorsAndSize)obnull, worker, e);
        }
	}
}
