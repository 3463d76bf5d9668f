/*
 * Opens a mif file through MifOpener under a per-instance key and turns it into list items for
 * display. ImageList builds items from the file's colorways at 120x120, and ActivateBase renders
 * colorway 0 as a 50x50 thumbnail. On failure both log the path and the error, then try to release
 * the opened handle; ImageList returns null and ActivateBase rethrows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GarroDex;
using System.Drawing.Imaging;
using System.Drawing;
using WearDesign;

namespace WearDesign
{
    public class MifImageProvider
    {
        /// <summary>
        /// Passed with every path to ActivateFor and DisposeFor, so handles opened by this instance
        /// are keyed apart from those of other instances.
        /// </summary>
        private string _id = Guid.NewGuid().ToString();

        /// <summary>
        /// File dialog filter made of alternating description and pattern pairs separated by bars.
        /// </summary>
        public string Extentions { get { return "Miracle Image File(*.mif)|*.mif|All files (*.*)|*.*"; } }

        public List<Util.ListItem> ImageList(string path)
        {
            try
            {
                int hf =  Hit.MifManipulator.MifOpener.ActivateFor(_id, path);
                // A negative handle means the open failed; throwing sends it to the shared logging
                // and cleanup below.
                if (hf < 0 ) throw new Exception(Properties.lang.InvalidPath );

                Size itemSize = new Size(120, 120);
                
                var images = Util.LoadListBoxColorwaysFromHandle(hf, itemSize);
                return images;
            }
            catch (Exception ex)
            {
                LanmeNia.MiracleObject.AddLog(path + " -> yüklenemedi!");
                LanmeNia.MiracleObject.AddLog(ex.Message);
                try
                {
                    // Errors during cleanup are swallowed so that the original failure is the one
                    // logged and reported.
                    Hit.MifManipulator.MifOpener.DisposeFor(_id, path);
                }
                catch
                {
                }

                return null;
            }
        }


        public Util.ListItem ActivateBase(string path)
        {
            try
            {
                int hf = Hit.MifManipulator.MifOpener.ActivateFor(_id, path);
                if (hf < 0 ) throw new Exception(Properties.lang.InvalidPath ); 
                // Colorway 0 is made active before any read, so the thumbnail shows that colorway.
                MifWrapper.mfSetActiveColorway(hf, 0);

                var base_size = new Size(MifWrapper.mfGetWidth(hf), MifWrapper.mfGetHeight(hf));
                var size = new Size(50,50);

                var bitmap = new Bitmap(size.Width, size.Height, PixelFormat.Format32bppRgb);
                var data = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadWrite, PixelFormat.Format32bppRgb);
                unsafe
                {
                    byte* scan0 = (byte*)data.Scan0;
                    // Passes the full image rectangle as the source and the 50x50 rectangle as the
                    // target, writing straight into the locked pixel buffer.
                    MifWrapper.mfReadRGBRegion(hf, scan0, new Rectangle(Point.Empty, size), new Rectangle(Point.Empty, base_size), 0);
                    bitmap.UnlockBits(data);
                }

                Util.ListItem newImage = new Util.ListItem(path, null, 0, Util.BitmapImageFromBitmap(bitmap));

                return newImage;
            }
            catch (Exception ex)
            {
                LanmeNia.MiracleObject.AddLog(path + " -> yüklenemedi!");
                LanmeNia.MiracleObject.AddLog(ex.Message);

                try
                {
                    Hit.MifManipulator.MifOpener.DisposeFor(_id, path);
                }
                catch
                {
                }

                throw ex;
            }
        }
    }
}
