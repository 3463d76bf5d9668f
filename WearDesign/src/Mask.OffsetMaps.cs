using System;
using System.Drawing;

namespace WearDesign
{
    public partial class Mask
    {
        /// <summary>
        /// Turns every colorway coordinate of the offset maps by angle degrees, with the same turn
        /// ColorwayProcessStartPoint gives a drag, so the pattern turns on the garment.
        /// </summary>
        public static int[][,] Rotate(int angle, int[][,] points)
        {
            double a = angle * Math.PI / 180;
            double cos = Math.Cos(a), sin = Math.Sin(a);
            int w = points[0].GetLength(0), h = points[0].GetLength(1);
            int[][,] ret = new int[2][,] { new int[w, h], new int[w, h] };
            for (int i = 0; i < w; i++)
                for (int j = 0; j < h; j++)
                {
                    int x = points[0][i, j], y = points[1][i, j];
                    ret[0][i, j] = (int)Math.Round(cos * x - sin * y);
                    ret[1][i, j] = (int)Math.Round(sin * x + cos * y);
                }
            return ret;
        }

        /// <summary>
        /// Moves the colorway coordinates by the start point and lays the repeat ("soter"): each next
        /// colorway column is dropped by repeatPx along y, or with a horizontal repeat each next row is
        /// shifted by repeatPx along x. A repeatPx of 0 is a plain 1/1 tiling. Render wraps the result
        /// into the colorway.
        /// </summary>
        public static int[][,] Soters(Size cwSize, Size processSize, int[][,] points, Point startPt, int repeatPx, bool repeatHorizontal)
        {
            int w = points[0].GetLength(0), h = points[0].GetLength(1);
            int cw = Math.Max(1, cwSize.Width), ch = Math.Max(1, cwSize.Height);
            int[][,] ret = new int[2][,] { new int[w, h], new int[w, h] };
            for (int i = 0; i < w; i++)
                for (int j = 0; j < h; j++)
                {
                    int x = points[0][i, j] - startPt.X;
                    int y = points[1][i, j] - startPt.Y;
                    if (repeatHorizontal)
                        x += FloorDiv(y, ch) * repeatPx;
                    else
                        y += FloorDiv(x, cw) * repeatPx;
                    ret[0][i, j] = x;
                    ret[1][i, j] = y;
                }
            return ret;
        }

        static int FloorDiv(int a, int b)
        {
            return a >= 0 ? a / b : -((-a + b - 1) / b);
        }
    }
}
