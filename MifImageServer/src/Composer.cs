/*
 * Splits an image size into a pyramid of layers and maps tile indexes to pixel rectangles in each
 * layer. Derived classes supply the pixel rendering, colorways and thumbnails. Create must run
 * before any member that reads _layerSizes, and the parameterless constructor skips it, so a
 * derived constructor has to call it. Layers run from smallest at index 0 to full size at the last
 * index. Each tile rectangle carries a one-pixel border clipped to its layer.
 */
using System;
using System.Collections.Generic;

using System.Drawing;

namespace MifImageServer
{
    // this  object  create  base for  images composition
    abstract class Composer : IComposeDescriptor
    {
        public static readonly int MaxDimension = 1000000;
        protected List<Size> _layerSizes;
        protected List<SizeF> _scales;
        /// <summary>
        /// Edge length in pixels of a tile without its border; Create accepts values from 50 to
        /// 5000.
        /// </summary>
        protected int _tileDimensions = 256;
        public Composer()
        {
        }
        public Composer(Size szMain, int tileDimensions)
        {
            Create(szMain, tileDimensions);
        }
        protected virtual void Create(Size szMain, int tileDimensions)
        {
            if (szMain.Width < 1 || szMain.Height < 1)
            {
                throw new Exception("Composer param invalid size!");
            }
            if(szMain.Width>MaxDimension || szMain.Height > MaxDimension)
            {
                throw new Exception("Composer param invalid size!");
            }
            if (tileDimensions < 50 || tileDimensions > 5000)
            {
                throw new Exception("Composer tilesize  param invalid!");
            }
            _tileDimensions = tileDimensions;
            List<Size> lszLayerSizes = new List<Size>();
            Size crntSize = szMain;
            // Halves each side, rounding up, and stops once a side is below 2; for 5x3 this builds
            // 2x1, 3x2, 5x3 in that order.
            do
            {
                lszLayerSizes.Insert(0, crntSize);
                if (crntSize.Width < 2 || crntSize.Height < 2)
                {
                    break;
                }
                crntSize.Width = (crntSize.Width + 1) / 2;
                crntSize.Height = (crntSize.Height + 1) / 2;
            } while (crntSize.Width >= 1 && crntSize.Height >= 1);
            if (lszLayerSizes.Count < 1)
            {
                throw new Exception("Composer error!");
            }
            _layerSizes = lszLayerSizes;
        }
        #region IComposeDescriptor Members
        public Size Size
        {
            get { return _layerSizes[_layerSizes.Count - 1]; }
        }
        public int LayerCount
        {
            get { return _layerSizes.Count; }
        }
        public Size this[int layerIndex]
        {
            get
            {
                if (layerIndex < 0 || layerIndex >= _layerSizes.Count)
                {
                    throw new Exception("Composer: invalid layer index!");
                }
                return _layerSizes[layerIndex];
            }
        }
        public Rectangle this[int layerIndex, Point tileIndex]
        {
            get
            {
                // For tile (1,0) at 256 this gives origin (255,-1) sized 258x258; on a 300x200
                // layer the clip leaves (255,0) sized 45x200, and a tile past the layer edge ends
                // up empty.
                Rectangle res = new Rectangle(new Point(tileIndex.X * _tileDimensions - 1, tileIndex.Y * _tileDimensions - 1),
                    new Size(_tileDimensions + 2, (_tileDimensions + 2)));
                res.Intersect(new Rectangle(Point.Empty, this[layerIndex]));

                return res;
            }
        }

        public abstract int ColorwayCount
        {
            get;
        }
        public abstract Image GetThumb(int clwIndex, Size szPreview);

        public abstract Image this[int clwIndex, int layerIndex, Point tileIndex]
        {
            get;
        }

        #endregion
    }
}
