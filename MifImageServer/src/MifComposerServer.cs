/*
 * Renders tiles of a file opened through a manipulator. The constructor opens and activates the
 * manipulator, builds a device context at the file's resolution, and sizes the layer pyramid from
 * the file. The tile indexer takes the bordered rectangle from the base class and scales the
 * device context to the layer. It then reads the region for the requested colorway directly into a
 * locked 24-bit bitmap. Dispose, called directly or by the finalizer, removes the activation and
 * frees the cached tile bitmap.
 */
using System;
using System.Drawing;
using Hit;
using Hit.LCMS;
using System.Drawing.Imaging;

namespace MifImageServer
{
    //the  can  get  fragment of data  composite  mif objects   
    class MifComposerServer : Composer, IComposeDescriptor
    {
        private static object _lockOb = new object();
        DeviceContext _dc;
        /// <summary>
        /// Each instance owns the manipulator for its own file.
        /// </summary>
        private object _mnp = null;
        private Bitmap _tileBitmap;
        public MifComposerServer(string path, int tileDim)
        {
            if (path == null)
            {
                throw new Exception("path == null");
            }
            _mnp = new MifManipulator(path, PointF.Empty, (MDataManipulator)null);
            (_mnp as MDataManipulator).ActivateFor("----");
            _dc = new DeviceContext(new SizeF(1.0f, 1.0f), (_mnp as MDataManipulator).Resolution, LcmsWrapper.TYPE_BGR_8, false, false);
            Create((_mnp as MDataManipulator).Size, tileDim);

        }
        ~MifComposerServer()
        {
            Dispose();
        }
        public void Dispose()
        {
            if (_mnp != null)
            {
                (_mnp as MDataManipulator).DeletePerminentlyFor("----");
                _mnp = null;
            }
            if (_tileBitmap != null)
            {
                _tileBitmap.Dispose();
                _tileBitmap = null;
            }
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Full-size tiles reuse one cached bitmap, so every call for a full bordered tile returns
        /// the same instance with its pixels overwritten; smaller edge tiles get a new bitmap.
        /// </summary>
        private Bitmap GetEmptyBitmap(Size sz)
        {
            if (sz.Width == _tileDimensions + 2 && sz.Height == _tileDimensions + 2)
            {
                if (_tileBitmap == null)
                {
                    _tileBitmap = new Bitmap(_tileDimensions + 2, _tileDimensions + 2, PixelFormat.Format24bppRgb);
                }
                return _tileBitmap;
            }
            else
            {
                return new Bitmap(sz.Width, sz.Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            }
        }
        public override Image this[int clwIndex, int layerIndex, Point tileIndex]
        {
            get
            {
                // The lock is static and guards the manipulator and the colorway switch.
                lock (_lockOb)
                {
                    Rectangle request = this[layerIndex, tileIndex];

                    // Tiles lying wholly outside the layer clip to an empty rectangle and are
                    // rejected here.
                    if (request.Width < 1 || request.Height < 1)
                    {
                        throw new Exception("Composer:RequestRect is invalid!");
                    }

                    // The bitmap matches the clipped request; the view scale set next is layer
                    // size over full size, so a 128-wide layer of a 256-wide image reads at 0.5.
                    Bitmap layer = GetEmptyBitmap(request.Size);
                    (_dc as DeviceContextBase).ViewScale = new SizeF(((float)_layerSizes[layerIndex].Width) / ((float)_layerSizes[_layerSizes.Count - 1].Width),
                        ((float)_layerSizes[layerIndex].Height) / ((float)_layerSizes[_layerSizes.Count - 1].Height));
                    BitmapData data = null;
                    // Saves the current colorway so that both the success and failure paths can
                    // restore it after reading with clwIndex.
                    int tempColorway = (_mnp as MifManipulator).Colorway;
                    try
                    {
                        data = layer.LockBits(new Rectangle(Point.Empty, layer.Size), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);

                        unsafe
                        {
                            // ReadRegion writes rows at the bitmap's stride, starting from the
                            // first scan line, to fill the request rectangle.
                            byte* start = (byte*)(data.Scan0.ToPointer());
                            (_mnp as MifManipulator).Colorway = clwIndex;

                            (_mnp as MDataManipulator).ReadRegion(start, (uint)(data.Stride), request, _dc);
                            (_mnp as MifManipulator).Colorway = tempColorway;
                            layer.UnlockBits(data);
                            return layer;
                        }
                    }
                    catch (Exception ex)
                    {
                        // data is set only after LockBits succeeds, so the bitmap is unlocked here
                        // only if it was actually locked.
                        if (data != null)
                        {
                            layer.UnlockBits(data);
                        }
                        (_mnp as MifManipulator).Colorway = tempColorway;

                        throw ex;
                    }
                }

            }
        }

        public override int ColorwayCount
        {
            get { return (_mnp as MifManipulator).ColorwayCount; }
        }
        public override Image GetThumb(int clwIndex, Size szPreview)
        {
            return (_mnp as MifManipulator).GetColorwayThumb(clwIndex, szPreview);
        }
    }
}
