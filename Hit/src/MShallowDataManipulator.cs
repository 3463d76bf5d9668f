using System;
using System.Collections.Generic;
using System.Drawing;
using GarroDex;
using LanmeNia;

namespace Hit
{
    /// <summary>
    /// A repeat copy of a child: it stands at its own location in the container and reads the
    /// source's pixels, size and resolution; it owns no data. farCorner is the copy's far corner in
    /// tile units, zero when the copy lies wholly before the origin, so such a copy shows nothing.
    /// </summary>
    public class MShallowDataManipulator : MDataManipulator
    {
        private MDataManipulator _src;

        public MShallowDataManipulator(ref MDataManipulator src, PointF locPX, PointF farCorner)
        {
            if (src == null)
                throw new MiracleException("Internal error!", ToString() + " src param is null.");
            _src = src;
            _parent = src.Parent;
            _name = src.Name;
            _visible = farCorner.X > 0 && farCorner.Y > 0;
            SizeF res = src.Resolution;
            PysicalLocationINCH = new PointF(locPX.X / res.Width, locPX.Y / res.Height);
        }

        public override SizeF Resolution
        {
            get { return _src.Resolution; }
        }

        public override SizeF Scale
        {
            get { return _src.Scale; }
        }

        protected override SizeF DimensionsPX
        {
            get { return _src.GetDimensionPX(new DeviceContextBase(new SizeF(1f, 1f), _src.Resolution)); }
        }

        public override Size Size { get { return _src.Size; } }

        public override FileImageReader.PixelDescription PxDesc { get { return _src.PxDesc; } }

        public override int MaxRealDataChannelCount { get { return _src.MaxRealDataChannelCount; } }

        public override unsafe int ReadLine(byte* p, uint line, uint x, uint count, DeviceContext dcm)
        {
            return _visible ? _src.ReadLine(p, line, x, count, dcm) : 0;
        }

        public override unsafe int ReadLine(byte* p, uint line, uint x1, uint x2, bool vert, DeviceContext dc)
        {
            return _visible ? _src.ReadLine(p, line, x1, x2, vert, dc) : 0;
        }

        public override unsafe Size ReadRegion(byte* p, uint stride, RectangleF rcF, DeviceContext dc, bool vert)
        {
            return _visible ? _src.ReadRegion(p, stride, rcF, dc, vert) : Size.Empty;
        }

        public override unsafe Size ReadRegion(byte* p, uint stride, Rectangle rc, DeviceContext dc, bool vert)
        {
            return _visible ? _src.ReadRegion(p, stride, rc, dc, vert) : Size.Empty;
        }

        // The source registers and keeps its own data; a copy only follows its active state.
        public override void RegisterFor(string sID) { }

        public override void ActivateFor(string sID)
        {
            _active = true;
        }

        public override void DisposeFor(string sID)
        {
            _active = false;
        }

        public override void DeletePerminentlyFor(string sID)
        {
            DisposeFor(sID);
        }

        public override List<IMScaledLineReadable> ReelDatum { get { return null; } }

        public override List<string> ReelDataKeys { get { return null; } }

        public override void SaveReelDatums(string dirPath) { }
    }
}
