/*
 * Renders a data manipulator's image into a folder pyramid of JPEG tiles, with one subfolder per
 * zoom layer, each holding tiles named column_row. Compose measures the full pixel size through a
 * generic device context and derives the layer count from how many halvings reach 1x1. It then
 * renders layers from full size downward, halving the context's view scale after each one. Each
 * tile rectangle goes through RegionToFile, which fills a 24-bit bitmap through GetRegionBitmap
 * and saves it as JPEG. That bitmap is a static instance reused between tiles, so tiles are
 * produced one at a time.
 */
using System;
using System.Text;
using Hit;
using System.Drawing.Imaging;
using System.Drawing;
using System.Xml.Serialization;
using System.Windows.Forms;

namespace JallaLor
{
    using System.Drawing.Printing;
    using System.IO;
    using System.Runtime.InteropServices;

    /// <summary>
    /// All composing goes through static members, which share the cached bitmap in _bm.
    /// </summary>
    public class SeaDragonComposer
    {
        // some statics:
        static Bitmap _bm = null;

        // Some Private methods:
        static int LenFromNo(int n, int len) // given tile no and datamanip length returns size of the tile 
        {
            // Tile 0 starts at pixel 0 and is capped at 257, so a length of 200 returns 200 and a
            // length of 600 returns 257.
            if (n == 0) // first one
            {
                if (len < 258) return len; else return 257;
            }

            // Tile n starts at pixel 256*n, and a remainder under 258 means this is the final
            // tile, e.g. len 600 and n 2 give 88.
            if (len - 256 * n < 258) return len - 256 * n;

            // Tile count is (len + 255) / 256, so 600 pixels gives 3 tiles. Tile 0 is 257 pixels and
            // middle tiles are 258.
            int lastxTile = (len + 255) / 256;

            // With len 600 and n 1 the remainder is 344 and tile 1 is not tile 2, so 258 is
            // returned, covering pixels 256 to 513.
            if (n != lastxTile - 1) return 258;
            else return len - 256 * n;
        }

        /// <summary>
        /// The result depends only on ptTile: 257 along row or column 0 and 258 elsewhere, matching
        /// LenFromNo for tiles that are not last.
        /// </summary>
        Size GetTileSizeFromTileNo(Point ptTile, Size sz) // given tile no and datamanip size returns size of the tile to be composed to a file
        {
            Size sRet = new Size(258, 258);

            if (ptTile.X < 1) sRet.Width = 257;
            if (ptTile.Y < 1) sRet.Height = 257;

            return sRet;
        }

        /// <summary>
        /// Returns the same 258 by 258 rectangle at the origin whatever the inputs.
        /// </summary>
        Rectangle GetRectFromTileNo(Point ptTile, Size sz)
        {
            Rectangle rcRet = new Rectangle(0, 0, 258, 258);
            return rcRet;
        }

        // Some static methods

        // Compose acts same way with CNativeMDataManipulator2d->Compose(...) 
        public static void Compose(MDataManipulator mnp, string pathDir)
        {
            // Both arguments are required, while a missing output folder is created rather than
            // treated as an error.
            if (mnp == null || pathDir == null)
                throw new Exception("Composer param == null!");

            if (!Directory.Exists(pathDir))
                Directory.CreateDirectory(pathDir);

            // A 1x1 context at the manipulator's resolution; its view scale is what later passes
            // change to pick each layer's pixel size.
            DeviceContext dcGeneric = new DeviceContext(new SizeF(1, 1), mnp.Resolution, Hit.LCMS.LcmsWrapper.TYPE_BGR_8, false, false);
            SizeF szMax = mnp.GetDimensionPX(dcGeneric);

            // Adding 0.99 before truncating rounds up fractions of 0.01 or more, so 599.5 becomes
            // 600 while 600.005 stays 600.
            Size szFull = new Size((int)(szMax.Width + 0.99), (int)(szMax.Height + 0.99));
            int pyramidCount = GetPyramidLayerCount(szFull);

            // Zero layers means the full size had a zero width or height.
            if (pyramidCount < 1)
                throw new Exception("Composer mnp de ebat problemi var!");

            // Layers count down, so the first pass renders full size into folder pyramidCount-1
            // and the last pass renders the smallest layer into folder 0.
            for (; pyramidCount > 0; pyramidCount--)
            {
                // Measured again on each pass because the view scale was halved at the end of the
                // previous pass.
                szMax = mnp.GetDimensionPX(dcGeneric); // this is callen to load dpx file first time

                SizeF szOld = szMax;

                // Stops once both sides fall below one pixel; a single thin side is clamped to 1
                // instead.
                if (szMax.Width < 1 && szMax.Height < 1) break;
                if (szMax.Width < 1) szMax.Width = 1;
                if (szMax.Height < 1) szMax.Height = 1;

                // The view scale is then stretched by the rounded-to-original ratio, e.g.
                // 600/599.5, so rendering fills the whole rounded pixel size.
                szMax.Width = (int)(szMax.Width + 0.99);
                szMax.Height = (int)(szMax.Height + 0.99);

                // aa...maybe dc.ViewScale modifies when resolution is higher (not 24bit)
                dcGeneric._viewScale = new SizeF(dcGeneric._viewScale.Width * szMax.Width / szOld.Width, dcGeneric._viewScale.Height * szMax.Height / szOld.Height);

                // now create 
                int xTiles = ((int)szMax.Width + 255) / 256;
                // Tile origins step by 256 while LenFromNo gives widths of up to 258, so
                // neighbouring tiles share pixels at their edges.
                int yTiles = ((int)szMax.Height + 255) / 256;
                Point ptDest = Point.Empty;
                Size szReadSize = new Size(257, 257);
                string pathPyramid = pathDir + "\\" + (pyramidCount - 1).ToString();
                if (!Directory.Exists(pathPyramid))
                    Directory.CreateDirectory(pathPyramid);

                for (int j = 0; j < yTiles; j++)
                {
                    szReadSize.Height = LenFromNo(j, (int)szMax.Height);
                    ptDest.X = 0;
                    for (int i = 0; i < xTiles; i++)
                    {
                        szReadSize.Width = LenFromNo(i, (int)szMax.Width);

                        if (szReadSize.IsEmpty)
                            throw new Exception("Size is empty!");
                        // Files are named column_row, with i as the column and j as the row.
                        string pathFile = pathPyramid + "\\" + i.ToString() + "_" + j.ToString() + ".jpeg";

                        Rectangle rcSrc = new Rectangle(ptDest, szReadSize);
                        RegionToFile(mnp, dcGeneric, rcSrc, pathFile);
                        ptDest.X += 256;
                    }
                    ptDest.Y += 256;
                }

                // dpx was composed buraya kadar ... sonraki pyramid layer daha uzak gösterilecek.(yarýsýnýn yarýsýnda)
                dcGeneric._viewScale = new SizeF(dcGeneric._viewScale.Width / 2.0F, dcGeneric._viewScale.Height / 2.0F);
            }
        }

        static int GetPyramidLayerCount(Size sz)
        {
            // Counts the halvings with rounding up needed to reach 1x1, plus one, so 600x400 gives
            // 11 layers; the loop is capped at 150.
            if (sz.Width < 1 || sz.Height < 1) return 0;

            int pyramidCount = 1;

            for (; pyramidCount < 150; pyramidCount++)
            {
                if (sz.Width == 1 && sz.Height == 1) break;

                sz.Width = (sz.Width + 1) / 2;
                sz.Height = (sz.Height + 1) / 2;

                if (sz.Width < 1 || sz.Height < 1) break;
            }

            return pyramidCount;
        }

        static Bitmap GetEmptyBm(Size sz)
        {
            // A bitmap is created only on first use or when the size changes; otherwise the same
            // instance is returned and its old pixels are overwritten.
            if (sz.IsEmpty) return null;

            if (_bm == null) // bitmap hiç yaratýlmamýþ
            {
                _bm = new Bitmap(sz.Width, sz.Height, PixelFormat.Format24bppRgb);
            }
            else if (_bm.Width != sz.Width || _bm.Height != sz.Height) // bm yaratýlmýþ ama size farklý - yeniden yarat
            {
                _bm.Dispose();
                _bm = new Bitmap(sz.Width, sz.Height, PixelFormat.Format24bppRgb);
            }

            // The resolution is reset to 96 DPI on every call, whether the bitmap is new or
            // reused.
            _bm.SetResolution(96, 96);
            return _bm;
        }

        static unsafe Bitmap GetRegionBitmap(MDataManipulator mnp, DeviceContext dc, Rectangle rcSrc)
        {
            if (mnp == null || dc == null || rcSrc.IsEmpty)
                throw new Exception("Composer RegionToFile() param == null");

            Bitmap bm = GetEmptyBm(rcSrc.Size);
            if (bm == null)
                throw new Exception("GetEmptyBm() returned null!");
            BitmapData bmd = null;
            byte* pcSrc;
            try
            {
                // ReadRegion writes straight into Scan0 row by row using the stride, which GDI+
                // pads to a multiple of four bytes, e.g. 257 pixels times 3 is 771 bytes, padded
                // to 772.
                bmd = bm.LockBits(new Rectangle(Point.Empty, bm.Size), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
                pcSrc = (byte*)bmd.Scan0.ToPointer();

                mnp.ReadRegion(pcSrc, (uint)bmd.Stride, rcSrc, dc);

                bm.UnlockBits(bmd);

                return bm;
            }
            catch (Exception ex)
            {
                // Unlocks only when LockBits had succeeded, then rethrows.
                if (bmd != null) bm.UnlockBits(bmd);

                throw ex;
            }
        }

        static void RegionToFile(MDataManipulator mnp, DeviceContext dc, Rectangle rcSrc, string path)
        {
            Bitmap bm = GetRegionBitmap(mnp, dc, rcSrc);

            if (bm == null)
                throw new Exception("GetRegionBm null döndü!");

            // A single quality parameter set to 100 is passed to the JPEG encoder.
            EncoderParameters ep = new EncoderParameters(1);
            ep.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 100L);
            // The bitmap is not disposed after saving because it is the shared instance held by
            // GetEmptyBm.
            bm.Save(path, GetEncoder(ImageFormat.Jpeg), ep);
        }

        // UTILS 
        public static ImageCodecInfo GetEncoder(ImageFormat format)
        {
            // Searches the decoder list for a codec whose FormatID equals the format's Guid and
            // returns null when none matches.
            ImageCodecInfo[] codecs = ImageCodecInfo.GetImageDecoders();

            foreach (ImageCodecInfo codec in codecs)
            {
                if (codec.FormatID == format.Guid)
                {
                    return codec;
                }
            }
            return null;
        }

    }
}
