/*
 * Mask combines a grayscale mask image with a fill source, either a solid color or a colorway
 * bitmap fetched through the static _imgServer, and blends that fill into a garment picture inside
 * the mask's active rectangle. Loading reads the image file, scales it to the process size, crops
 * it to the box of pixels darker than 250 (or reuses a stored box when the file's write time still
 * matches), and restores settings from XML attributes that PropertiesToNode writes back. Geometry
 * runs as a chain: ThreeDEffectRefresh builds per-pixel offsets with FindPoints, RotateRefresh
 * rotates them, ProjectionRefresh passes them on, and SoterRefresh produces _soteredPts, which
 * Render uses to pick a fill pixel for every mask pixel. Each refresh step calls the step before
 * it when that step's array is still null, and the chain cannot start until both _imgProcess and
 * _imgProcessColorway exist.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Xml;
using System.Runtime.InteropServices;
using LanmeNia;
using GarroDex;
using System.Windows.Media.Imaging;
using WpfCustomRGBHisto;
namespace WearDesign
{
    public partial class Mask
    {
        /// <summary>
        /// Backing field for the print description box, in inches. Its default is a 1x1 box at the
        /// origin. The XML readers assign this field directly, so a stored width or height of 0
        /// stays here until the property getter corrects it.
        /// </summary>
        System.Drawing.RectangleF _printDescRectInch = new System.Drawing.RectangleF(0, 0, 1, 1);
        public RectangleF PrintDescRectInch
        {
            get
            {
                // The getter repairs the field itself rather than a copy, so after the first read
                // the stored rectangle also holds the corrected size.
                if (_printDescRectInch.Width <= 0)
                    _printDescRectInch.Width = 1;
                if (_printDescRectInch.Height <= 0)
                    _printDescRectInch.Height = 1;
                return _printDescRectInch;
            }
            set
            {
                // value is a struct copy, so changing it here only affects what gets stored. For
                // example, (2, 3, 0, -1) is stored as (2, 3, 1, 1).
                if (value.Width <= 0)
                    value.Width = 1;
                if (value.Height <= 0)
                    value.Height = 1;
                _printDescRectInch = value;
            }
        }
        /// <summary>
        /// Saved and restored through the _printDescRectVisible attribute.
        /// </summary>
        public bool _visibleDescRect = true;

        /// <summary>
        /// Built during loading from the processed bitmap, scaled to the preview size.
        /// </summary>
        public System.Windows.Media.Imaging.BitmapImage _previewImg { get; set; }
        /// <summary>
        /// The current fill source. It is either the cached solid-color bitmap or the reusable
        /// colorway buffer, so callers must not dispose it. Render samples it with wrap-around.
        /// </summary>
        public Bitmap ProcessColorway
        {
            get { return _imgProcessColorway; }
        }
        /// <summary>
        /// Pixel size of the image file before any scaling. The fields suffixed Original/Org are
        /// stored in this coordinate space and converted to process space on demand.
        /// </summary>
        public Size OriginalSize
        {
            get { return _szOriginal; }
        }
        Size _szOriginal = Size.Empty;
        /// <summary>
        /// Writing this public field directly skips the rebuild that the property performs. In
        /// FindPoints, Width scales the horizontal offsets taken from the red channel and Height
        /// scales the vertical offsets taken from the green channel.
        /// </summary>
        public SizeF _threeDEffect = new SizeF(1, 1);
        public SizeF ThreeDEffect
        {
            get { return _threeDEffect; }
            // Rebuilds the whole offset chain. It throws while the process bitmap or the fill
            // bitmap is still missing.
            set
            {
                _threeDEffect = value;
                ThreeDEffectRefresh();
            }
        }
        int _angle;
        public int Angle
        {
            get { return _angle; }
            // Reruns rotation and every step after it. The same angle also rotates the drag deltas
            // given to ColorwayProcessStartPoint.
            set
            {
                _angle = value;
                RotateRefresh();
            }
        }
        /// <summary>
        /// The (5,5) default only matters before loading, because both XML readers overwrite it.
        /// </summary>
        SizeF _projection = new SizeF(5, 5);
        public SizeF Projection
        {
            get { return _projection; }
            set
            {
                // An out-of-range axis is reset to 1 rather than clamped, and the attempt is
                // logged. For example, (12, 3) becomes (1, 3) and (0.05, 0.5) becomes (1, 0.5).
                // Each axis is checked on its own.
                if (value.Width < 0.1 || value.Width > 10)
                {
                    MiracleObject.AddLog("Projection <- " + value.ToString() + " yapılmak istendi!");
                    value.Width = 1;
                }
                if (value.Height < 0.1 || value.Height > 10)
                {
                    MiracleObject.AddLog("Projection <- " + value.ToString() + " yapılmak istendi!");
                    value.Height = 1;
                }
                _projection = value;
                ProjectionRefresh();
            }
        }

        /// <summary>
        /// Stages of the offset pipeline. Each holds two arrays indexed [x, y] over the process
        /// mask: [0] holds x offsets and [1] holds y offsets. Each stage is produced from the one
        /// before it, and Render reads only _soteredPts.
        /// </summary>
        int[][,] _effectedPts;
        int[][,] _rotatedPts;
        int[][,] _projectedPts;
        int[][,] _soteredPts;
        /// <summary>
        /// Colorway origin in original-image pixels. The XML constructor keeps X and Y between
        /// -15000 and -5000.
        /// </summary>
        public Point _colorwayStartPtOriginal = new Point(-15000, -15000);
        /// <summary>
        /// Reference colorway size used as the divisor when converting repeat values between rates
        /// and pixels.
        /// </summary>
        public Size _colorwaySizeOriginal = new Size(100, 100);

        /// <summary>
        /// Holds the process type, color, file path and colorway index. SetParamters replaces it,
        /// and so does the _parameters child node in XML.
        /// </summary>
        Util.ListItem _params = new Util.ListItem(System.Drawing.Color.Gray);
        /// <summary>
        /// Shared by every Mask. It must be assigned before any non-color process type is used or
        /// any repeat property is read, because those paths call it without a null check.
        /// </summary>
        public static ImageServer _imgServer;
        /// <summary>
        /// _bmColor is created once at 200x200 and repainted on each color switch. _bmCw is the
        /// reusable colorway buffer. _imgProcessColorway always points at one of these two, so
        /// disposing it would also dispose the cache.
        /// </summary>
        Bitmap _bmColor = null;
        Bitmap _bmCw = null;
        Bitmap _imgProcessColorway = null;

        /// <summary>
        /// The processed mask, cropped to the active rectangle, so its size is that rectangle's
        /// size rather than _processSize.
        /// </summary>
        Bitmap _imgProcess = null;
        Size _processSize = Size.Empty;


        /// <summary>
        /// When XML supplies no id, loading assigns the first 10 characters of a new GUID.
        /// </summary>
        string _id = "";
        public string ID
        {
            get { return _id; }
        }

        /// <summary>
        /// _activeRectOrg is the box of dark mask pixels in original coordinates. _activeRectDT is
        /// the file write time at which that box was computed; loading compares the two to decide
        /// whether the box can be reused.
        /// </summary>
        Rectangle _activeRectOrg = Rectangle.Empty;
        DateTime _activeRectDT = DateTime.Now;

        private Rectangle ActiveRectProcess
        {
            // Scales each component by ProcessSize/OriginalSize, multiplying before the integer
            // division. For example, org (100, 50, 400, 200) with original 2000x1000 and process
            // 1000x500 gives (50, 25, 200, 100). OriginalSize must be non-zero.
            get { return new Rectangle(_activeRectOrg.X * this.ProcessSize.Width / OriginalSize.Width, _activeRectOrg.Y * this.ProcessSize.Height / this.OriginalSize.Height, _activeRectOrg.Width * this.ProcessSize.Width / OriginalSize.Width, _activeRectOrg.Height * this.ProcessSize.Height / this.OriginalSize.Height); }
            set
            {
                // Converts a process-space rectangle back to original space and then clips it to
                // the original image, so the stored box never extends past the file's pixels.
                _activeRectOrg = new Rectangle(value.X * OriginalSize.Width / this.ProcessSize.Width, value.Y * this.OriginalSize.Width / ProcessSize.Width, value.Width * OriginalSize.Width / ProcessSize.Width, value.Height * OriginalSize.Width / ProcessSize.Width);
                _activeRectOrg.Intersect(new Rectangle(Point.Empty, OriginalSize));
            }
        }

        /// <summary>
        /// Set at the end of loading. Name, FileID and the ProcessSize setter dereference it, so
        /// they fail before a file has been loaded.
        /// </summary>
        FileInfo _fileInfo;

        public string FileID
        {
            get
            {
                // Written to XML as _fileId. The readers in this class do not read it back.
                return Path.GetFileNameWithoutExtension(_fileInfo.Name);
            }
        }

        /// <summary>
        /// Per-mask buffer holding the remapped shading. Render reads its green byte to lighten the
        /// fill.
        /// </summary>
        Bitmap _bmGlossy = null;


        string _fabricName = "Default";
        public string FabricName
        {
            get
            {
                return _fabricName;
            }
            set
            {
                _fabricName = value;
            }
        }
        /// <summary>
        /// Replaced on every SetGlossyLevels call.
        /// </summary>
        HistoRemap _histoRemap = new HistoRemap();

        Bitmap BitmapGlossy
        {
            get
            {
                // Allocated lazily with the same size as _imgProcess. When the process size
                // changes, a new buffer is allocated and the old contents are not carried over, so
                // SetGlossyLevels has to run again to refill it.
                if (_bmGlossy == null)
                    _bmGlossy = new Bitmap(_imgProcess.Width, _imgProcess.Height, PixelFormat.Format32bppRgb);
                else if (_bmGlossy.Width != _imgProcess.Width || _imgProcess.Height != _bmGlossy.Height)
                {
                    _bmGlossy.Dispose();

                    _bmGlossy = new Bitmap(_imgProcess.Width, _imgProcess.Height, PixelFormat.Format32bppRgb);
                }
                return _bmGlossy;
            }
        }

        /// <summary>
        /// bm00 is read at ActiveRectProcess, so it must be a process-size image that contains that
        /// rectangle. The remapped pixels land at the origin of the glossy buffer, which lines them
        /// up with the cropped _imgProcess.
        /// </summary>
        public void SetGlossyLevels(string fabricName, LevelValues fabricGlossyValues, Bitmap bm00)
        {
            _fabricName = fabricName;
            LevelValues lv = fabricGlossyValues;
            _histoRemap = new HistoRemap();
            _histoRemap.RemapAll(lv.InputBlack, lv.InputGray, lv.InputWhite, lv.OutputBlack, lv.OutputWhite);
            RemapBitmap(BitmapGlossy, bm00, ActiveRectProcess, _histoRemap);
        }

        /// <summary>
        /// Locks the rcMask area of bm00 and an area of the same size at the destination's origin,
        /// then hands the remap the destination's pixel count. rcMask must lie inside bm00 and fit
        /// inside bmDest, otherwise LockBits throws before anything is written.
        /// </summary>
        public static unsafe void RemapBitmap(Bitmap bmDest, Bitmap bm00, Rectangle rcMask, HistoRemap histoRemap)
        {
            if (bmDest == null || bm00 == null || histoRemap == null)
            {
                MiracleObject.AddLog("RemapBitmap param == null");
                return;
            }
            Rectangle rcValid = rcMask;
            rcValid.Intersect(new Rectangle(0, 0, bmDest.Width, bmDest.Height));
            BitmapData bmdMask00 = bm00.LockBits(rcMask, ImageLockMode.ReadOnly, PixelFormat.Format32bppRgb);
            BitmapData bmdDest = bmDest.LockBits(new Rectangle(Point.Empty, rcMask.Size), ImageLockMode.WriteOnly, PixelFormat.Format32bppRgb);
            histoRemap.RemapImageArray((byte*)bmdMask00.Scan0.ToPointer(), (byte*)bmdDest.Scan0.ToPointer(), bmdDest.Width * bmdDest.Height);
            bm00.UnlockBits(bmdMask00);
            bmDest.UnlockBits(bmdDest);
        }



        /// <summary>
        /// Every attribute is parsed inside one try block. A missing _id or a malformed number
        /// stops parsing at that point, logs the failure and keeps the fields read so far. For
        /// example, with no _id attribute, _id stays empty and both the active rectangle and
        /// _params keep their defaults, so LoadMask later creates a new id and recomputes the box.
        /// </summary>
        protected Mask(System.Xml.XmlNode nodeParams)
        {
            try
            {
                _colorwayStartPtOriginal = new Point(-15000, -15000);
                if (nodeParams.Attributes["_colorwayStartPtOriginalX"] != null)
                {
                    _colorwayStartPtOriginal.X = int.Parse(nodeParams.Attributes["_colorwayStartPtOriginalX"].Value);
                    // Keeps X in [-15000, -5000]: -3000 becomes -15000, -20000 becomes -10000 and
                    // -8000 is kept. The same rule applies to Y.
                    if (_colorwayStartPtOriginal.X > -5000) _colorwayStartPtOriginal.X = -15000;
                    if (_colorwayStartPtOriginal.X < -15000) _colorwayStartPtOriginal.X = -10000;
                }
                else _colorwayStartPtOriginal.X = -15000;
                if (nodeParams.Attributes["_colorwayStartPtOriginalY"] != null)
                {
                    _colorwayStartPtOriginal.Y = int.Parse(nodeParams.Attributes["_colorwayStartPtOriginalY"].Value);
                    if (_colorwayStartPtOriginal.Y > -5000) _colorwayStartPtOriginal.Y = -15000;
                    if (_colorwayStartPtOriginal.Y < -15000) _colorwayStartPtOriginal.Y = -10000;
                }
                else _colorwayStartPtOriginal.Y = -15000;
                _threeDEffect = new SizeF(1, 1);
                // A missing attribute gives 0 rather than the initial 1. With 0, FindPoints adds
                // exactly 1 per pixel, so the offsets reduce to plain distances from the centre.
                if (nodeParams.Attributes["_threeDEffectW"] != null)
                    _threeDEffect.Width = float.Parse(nodeParams.Attributes["_threeDEffectW"].Value);
                else
                    _threeDEffect.Width = 0;
                if (nodeParams.Attributes["_threeDEffectH"] != null)
                    _threeDEffect.Height = float.Parse(nodeParams.Attributes["_threeDEffectH"].Value);
                else
                    _threeDEffect.Height = 0;
                _angle = 0;
                if (nodeParams.Attributes["_angle"] != null)
                    _angle = int.Parse(nodeParams.Attributes["_angle"].Value);
                else
                    _angle = 0;
                // The projection attributes are parsed as floats, matching how they are saved.
                _projection = new SizeF(1, 1);
                // The field is assigned directly, so a missing attribute leaves 0, below the 0.1
                // floor that the Projection setter enforces.
                if (nodeParams.Attributes["_projectionW"] != null)
                    _projection.Width = float.Parse(nodeParams.Attributes["_projectionW"].Value);
                else
                    _projection.Width = 0;
                if (nodeParams.Attributes["_projectionH"] != null)
                    _projection.Height = float.Parse(nodeParams.Attributes["_projectionH"].Value);
                else
                    _projection.Height = 0;
                // Wrapped in its own try, so a failure is logged here and parsing of the remaining
                // attributes continues.
                try
                {
                    if (nodeParams.Attributes["_fabricName"] != null)
                        this.FabricName = nodeParams.Attributes["_fabricName"].Value;
                }
                catch { MiracleObject.AddLog("Kumaş verileri okunamadı!"); }
                if(nodeParams.Attributes["_printDescRectX"]!=null)
                    _printDescRectInch.X = float.Parse(nodeParams.Attributes["_printDescRectX"].Value);
                if(nodeParams.Attributes["_printDescRectY"]!=null)
                    _printDescRectInch.Y = float.Parse(nodeParams.Attributes["_printDescRectY"].Value);
                if(nodeParams.Attributes["_printDescRectW"]!=null)
                    _printDescRectInch.Width = float.Parse(nodeParams.Attributes["_printDescRectW"].Value);
                if(nodeParams.Attributes["_printDescRectH"]!=null)
                    _printDescRectInch.Height = float.Parse(nodeParams.Attributes["_printDescRectH"].Value);
                if (nodeParams.Attributes["_printDescRectVisible"] != null)
                    _visibleDescRect = bool.Parse(nodeParams.Attributes["_printDescRectVisible"].Value);
                // Required attribute: when it is missing, the exception skips the active rectangle
                // and the _parameters node.
                _id = nodeParams.Attributes["_id"].Value;
                Rectangle rect = Rectangle.Empty;
                // The box is read only when its timestamp is present. Otherwise it stays empty,
                // which forces LoadMask to find it again from the pixels.
                if (nodeParams.Attributes["_activeRectDT"] != null)
                {
                    _activeRectDT = DateTime.Parse(nodeParams.Attributes["_activeRectDT"].Value);
                    if (nodeParams.Attributes["_activeRectOrgX"] != null)
                        rect.X = int.Parse(nodeParams.Attributes["_activeRectOrgX"].Value);
                    if (nodeParams.Attributes["_activeRectOrgY"] != null)
                        rect.Y = int.Parse(nodeParams.Attributes["_activeRectOrgY"].Value);
                    if (nodeParams.Attributes["_activeRectOrgW"] != null)
                        rect.Width = int.Parse(nodeParams.Attributes["_activeRectOrgW"].Value);
                    if (nodeParams.Attributes["_activeRectOrgH"] != null)
                        rect.Height = int.Parse(nodeParams.Attributes["_activeRectOrgH"].Value);
                }
                _activeRectOrg = rect;

                // The fill parameters are stored as a child element rather than as attributes.
                XmlNode ndParams = nodeParams.SelectSingleNode("_parameters");
                if (ndParams != null)
                    _params = new Util.ListItem(ndParams);

            }
            catch { MiracleObject.AddLog("Mask Xml parametreleri okunamadı!"); }
        }

        /// <summary>
        /// Reads the same attributes as the XML constructor but without any try, so failures
        /// propagate to the caller. It also skips the colorway-start range check, and when an
        /// attribute is missing it uses 0 instead of -15000.
        /// </summary>
        private static void LoadParamsFromXml(Mask m, System.Xml.XmlNode nodeParams)
        {

            m._colorwayStartPtOriginal = Point.Empty;
            if (nodeParams.Attributes["_colorwayStartPtOriginalX"] != null)
                m._colorwayStartPtOriginal.X = int.Parse(nodeParams.Attributes["_colorwayStartPtOriginalX"].Value);
            else
                m._colorwayStartPtOriginal.X = 0;
            if (nodeParams.Attributes["_colorwayStartPtOriginalY"] != null)
                m._colorwayStartPtOriginal.Y = int.Parse(nodeParams.Attributes["_colorwayStartPtOriginalY"].Value);
            else
                m._colorwayStartPtOriginal.Y = 0;
            m._threeDEffect = new SizeF(1, 1);
            if (nodeParams.Attributes["_threeDEffectW"] != null)
                m._threeDEffect.Width = float.Parse(nodeParams.Attributes["_threeDEffectW"].Value);
            else
                m._threeDEffect.Width = 0;
            if (nodeParams.Attributes["_threeDEffectH"] != null)
                m._threeDEffect.Height = float.Parse(nodeParams.Attributes["_threeDEffectH"].Value);
            else
                m._threeDEffect.Height = 0;
            m._angle = 0;
            if (nodeParams.Attributes["_angle"] != null)
                m._angle = int.Parse(nodeParams.Attributes["_angle"].Value);
            else
                m._angle = 0;
            m._projection = new SizeF(1, 1);
            if (nodeParams.Attributes["_projectionW"] != null)
                m._projection.Width = float.Parse(nodeParams.Attributes["_projectionW"].Value);
            else
                m._projection.Width = 0;
            if (nodeParams.Attributes["_projectionH"] != null)
                m._projection.Height = float.Parse(nodeParams.Attributes["_projectionH"].Value);
            else
                m._projection.Height = 0;
            if (nodeParams.Attributes["_fabricName"] != null)
                m.FabricName = nodeParams.Attributes["_fabricName"].Value;
            if (nodeParams.Attributes["_printDescRectX"] != null)
                m._printDescRectInch.X = float.Parse(nodeParams.Attributes["_printDescRectX"].Value);
            if (nodeParams.Attributes["_printDescRectY"] != null)
                m._printDescRectInch.Y = float.Parse(nodeParams.Attributes["_printDescRectY"].Value);
            if (nodeParams.Attributes["_printDescRectW"] != null)
                m._printDescRectInch.Width = float.Parse(nodeParams.Attributes["_printDescRectW"].Value);
            if (nodeParams.Attributes["_printDescRectH"] != null)
                m._printDescRectInch.Height = float.Parse(nodeParams.Attributes["_printDescRectH"].Value);
            if (nodeParams.Attributes["_printDescRectVisible"] != null)
                m._visibleDescRect = bool.Parse(nodeParams.Attributes["_printDescRectVisible"].Value);
            m._id = nodeParams.Attributes["_id"].Value;
            Rectangle rect = Rectangle.Empty;
            if (nodeParams.Attributes["_activeRectDT"] != null)
            {
                m._activeRectDT = DateTime.Parse(nodeParams.Attributes["_activeRectDT"].Value);
                if (nodeParams.Attributes["_activeRectOrgX"] != null)
                    rect.X = int.Parse(nodeParams.Attributes["_activeRectOrgX"].Value);
                if (nodeParams.Attributes["_activeRectOrgY"] != null)
                    rect.Y = int.Parse(nodeParams.Attributes["_activeRectOrgY"].Value);
                if (nodeParams.Attributes["_activeRectOrgW"] != null)
                    rect.Width = int.Parse(nodeParams.Attributes["_activeRectOrgW"].Value);
                if (nodeParams.Attributes["_activeRectOrgH"] != null)
                    rect.Height = int.Parse(nodeParams.Attributes["_activeRectOrgH"].Value);
            }
            m._activeRectOrg = rect;

            XmlNode ndParams = nodeParams.SelectSingleNode("_parameters");
            if (ndParams != null)
                m._params = new Util.ListItem(ndParams);
        }

        /// <summary>
        /// Factory that returns null for an exact ".xml" extension and also when LoadMask throws.
        /// The XML constructor catches its own errors, so a bad attribute still yields a mask. The
        /// result has no fill yet, so a process type must be set before any geometry property.
        /// </summary>
        public static Mask Fabric(System.IO.FileInfo fi, Size szProcess, Size szOrginal, Size szPreview, Color clr, string mifPath, System.Xml.XmlNode nodeParams)
        {

            if (fi.Extension == ".xml")
            {
                return null;
            }
            Mask m = null;
             try
                {
                    m = new Mask(nodeParams);
                    LoadMask(m, fi, szProcess, szOrginal, szPreview, clr, mifPath);
                }
                catch
                {
                    m = null;
                }
            return m;
        }
        private static void LoadMask(Mask m, FileInfo fi, Size szProcess, Size szOrginal, Size szPreview, Color clr, string mifPath)
        {

            // The extension check is case-insensitive and covers seven raster formats.
            if (fi.Extension.ToLower() != ".jpg" && fi.Extension.ToLower() != ".bmp" && fi.Extension.ToLower() != ".jpeg"
                && fi.Extension.ToLower() != ".tif" && fi.Extension.ToLower() != ".tiff" && fi.Extension.ToLower() != ".gif" && fi.Extension.ToLower() != ".png")
            {
                throw new Exception("Invalid file format!");
            }
            Bitmap bm = new Bitmap(fi.FullName);
            // A non-empty szOrginal requires the file to have exactly that pixel size.
            if (szOrginal != Size.Empty && bm.Size != szOrginal)
            {
                bm.Dispose();
                throw new Exception("Invalid size!");
            }
            m._szOriginal = bm.Size;
            if (szProcess.IsEmpty)
                szProcess = m._szOriginal;
            szProcess = MiracleUtility.ComputeSize(szProcess, bm.Size);
            if (szPreview == Size.Empty)
                szPreview = MiracleUtility.ComputeSize(szPreview, bm.Size);
            Bitmap bmResized = new Bitmap(bm, szProcess);
            // Scales the resolution along with the pixels, so the physical size in inches stays
            // the same. For example, a 3000 px wide, 300 dpi image resized to 1000 px gets 100
            // dpi.
            SizeF res = new SizeF((float)bm.HorizontalResolution * bmResized.Size.Width / bm.Width, (float)bm.VerticalResolution * bmResized.Size.Height / bm.Height);
            m._processSize = bmResized.Size;
            bm.Dispose();
            Point ptStart;
            // Both sides are compared as ToString text, matching how the timestamp is saved and
            // parsed. Any file edit after the box was stored therefore changes the text and
            // triggers a rescan.
            if (m._activeRectOrg.IsEmpty || File.GetLastWriteTime(fi.FullName).ToString() != m._activeRectDT.ToString())
            {
                // A null result means no pixel is darker than the threshold. Loading then throws,
                // and Fabric returns null.
                Bitmap bm3 = RealBitmap(bmResized, out ptStart);
                if (bm3 == null)
                    throw new Exception("Anlamsız mask!");
                // The box is found in process space, and the setter stores it in original space.
                m.ActiveRectProcess = new Rectangle(ptStart, bm3.Size);
                m._activeRectDT = File.GetLastWriteTime(fi.FullName);
                bmResized.Dispose();
                bmResized = bm3;
            }
            else
            {
                // Crops with the stored box. If the box lies outside the resized image,
                // BitmapRegion returns null, the SetResolution call below throws, and Fabric
                // returns null.
                Bitmap bm4 = Mask.BitmapRegion(bmResized, m.ActiveRectProcess);
                bmResized.Dispose();
                bmResized = bm4;
            }

            m._imgProcess = bmResized;
            m._imgProcess.SetResolution(res.Width, res.Height);
            szPreview = MiracleUtility.ComputeSize(szPreview, bmResized.Size);
            m._previewImg = Util.BitmapImageFromBitmap(new Bitmap(bmResized, new Size(szPreview.Width, szPreview.Height)));
            // do not change!
            if (m._id == "")
            {
                m._id = System.Guid.NewGuid().ToString().Substring(0, 10);
            }
            // Stored last, because Name and FileID are only valid once this assignment has run.
            m._fileInfo = fi;
        }

        /// <summary>
        /// Writes each setting as an attribute using current-culture ToString. The readers use
        /// current-culture Parse, so values round-trip as long as the culture does not change
        /// between saving and loading.
        /// </summary>
        public void PropertiesToNode(System.Xml.XmlDocument doc, System.Xml.XmlNode node)
        {
            XmlAttribute attr = doc.CreateAttribute("_id");
            attr.Value = _id;
            node.Attributes.Append(attr);
            attr = doc.CreateAttribute("_fileId");
            attr.Value = this.FileID;
            node.Attributes.Append(attr);
            attr = doc.CreateAttribute("_colorwayStartPtOriginalX");
            attr.Value = _colorwayStartPtOriginal.X.ToString();
            node.Attributes.Append(attr);
            attr = doc.CreateAttribute("_colorwayStartPtOriginalY");
            attr.Value = _colorwayStartPtOriginal.Y.ToString();
            node.Attributes.Append(attr);
            attr = doc.CreateAttribute("_threeDEffectW");
            attr.Value = _threeDEffect.Width.ToString();
            node.Attributes.Append(attr);
            attr = doc.CreateAttribute("_threeDEffectH");
            attr.Value = _threeDEffect.Height.ToString();
            node.Attributes.Append(attr);
            attr = doc.CreateAttribute("_angle");
            attr.Value = _angle.ToString();
            node.Attributes.Append(attr);
            attr = doc.CreateAttribute("_projectionW");
            attr.Value = this._projection.Width.ToString();
            node.Attributes.Append(attr);
            attr = doc.CreateAttribute("_projectionH");
            attr.Value = this._projection.Height.ToString();
            node.Attributes.Append(attr);
            attr = doc.CreateAttribute("_fabricName");
            attr.Value = _fabricName;
            node.Attributes.Append(attr);
            attr = doc.CreateAttribute("_activeRectDT");
            attr.Value = _activeRectDT.ToString();
            node.Attributes.Append(attr);
            attr = doc.CreateAttribute("_activeRectOrgX");
            attr.Value = _activeRectOrg.X.ToString();
            node.Attributes.Append(attr);
            attr = doc.CreateAttribute("_activeRectOrgY");
            attr.Value = _activeRectOrg.Y.ToString();
            node.Attributes.Append(attr);
            attr = doc.CreateAttribute("_activeRectOrgW");
            attr.Value = _activeRectOrg.Width.ToString();
            node.Attributes.Append(attr);
            attr = doc.CreateAttribute("_activeRectOrgH");
            attr.Value = _activeRectOrg.Height.ToString();
            node.Attributes.Append(attr);
            attr = doc.CreateAttribute("_printDescRectX");
            attr.Value = _printDescRectInch.X.ToString();
            node.Attributes.Append(attr);
            attr = doc.CreateAttribute("_printDescRectY");
            attr.Value = _printDescRectInch.Y.ToString();
            node.Attributes.Append(attr);
            attr = doc.CreateAttribute("_printDescRectW");
            attr.Value = _printDescRectInch.Width.ToString();
            node.Attributes.Append(attr);
            attr = doc.CreateAttribute("_printDescRectH");
            attr.Value = _printDescRectInch.Height.ToString();
            node.Attributes.Append(attr);
            attr = doc.CreateAttribute("_printDescRectVisible");
            attr.Value = _visibleDescRect.ToString();
            node.Attributes.Append(attr);


            // The fill parameters are written into their own _parameters child, which both readers
            // select by name.
            System.Xml.XmlNode ndParams = doc.CreateNode(XmlNodeType.Element, "_parameters", null);
            _params.PropertiesToNode(doc, ndParams);
            node.AppendChild(ndParams);
        }

        /// <summary>
        /// Assigns the fields directly to skip the setter refreshes, then rebuilds once.
        /// ThreeDEffectRefresh throws unless _imgProcessColorway has already been set, so the
        /// process type is applied first.
        /// </summary>
        public Mask(System.IO.FileInfo fi, Size szProcess, Size szOrginal, Size szPreview, Util.ListItem prms, bool isActive, SizeF threeDEffect, int angle, SizeF projection, Point _colorwayStartPtOriginal)
            : this(fi, szProcess, szOrginal, szPreview)
        {
            _threeDEffect = threeDEffect;
            _angle = angle;
            _projection = projection;
            // _params must be set before SetProcessType, because the colorway path and index are
            // read from it.
            _params = prms;
            SetProcessType(_params._ProcessType, false);
            ThreeDEffectRefresh();
        }

        /// <summary>
        /// Returns a resized copy with its resolution scaled to match and disposes the loaded
        /// original. szOrg and res report the file's own pixel size and dpi.
        /// </summary>
        public static Bitmap LoadBitmap(System.IO.FileInfo fi, Size szMax, out Size szOrg, out SizeF res)
        {
            Bitmap bm = new Bitmap(fi.FullName);
            szOrg = bm.Size;
            res = new SizeF(bm.HorizontalResolution, bm.VerticalResolution);
            szMax = MiracleUtility.ComputeSize(szMax, bm.Size);
            Bitmap bmResized = new Bitmap(bm, szMax);
            bmResized.SetResolution((float)bm.HorizontalResolution * bmResized.Size.Width / bm.Width, (float)bm.VerticalResolution * bmResized.Size.Height / bm.Height);
            bm.Dispose();
            return bmResized;
        }

        public static Bitmap LoadBitmap(System.IO.FileInfo fi, Size szMax)
        {
            Size szOrg;
            SizeF res;
            return LoadBitmap(fi, szMax, out szOrg, out res);
        }

        /// <summary>
        /// Loads and scales the file like LoadMask but does not crop it or compute an active
        /// rectangle. It always assigns a fresh id.
        /// </summary>
        private Mask(System.IO.FileInfo fi, Size szProcess, Size szOrginal, Size szPreview)
        {
            if (fi.Extension.ToLower() != ".jpg" && fi.Extension.ToLower() != ".bmp" && fi.Extension.ToLower() != ".jpeg"
                && fi.Extension.ToLower() != ".tif" && fi.Extension.ToLower() != ".tiff" && fi.Extension.ToLower() != ".gif" && fi.Extension.ToLower() != ".png")
            {
                throw new Exception("Invalid file format!");
            }
            Bitmap bm = new Bitmap(fi.FullName);
            if (szOrginal != Size.Empty && bm.Size != szOrginal)
            {
                bm.Dispose();
                throw new Exception("Invalid size!");
            }
            _szOriginal = bm.Size;
            if (szProcess.IsEmpty)
                szProcess = _szOriginal;
            szProcess = MiracleUtility.ComputeSize(szProcess, bm.Size);
            if (szPreview == Size.Empty)
                szPreview = MiracleUtility.ComputeSize(szPreview, bm.Size);
            Bitmap bmResized = new Bitmap(bm, szProcess);
            bmResized.SetResolution((float)bm.HorizontalResolution * bmResized.Size.Width / bm.Width, (float)bm.VerticalResolution * bmResized.Size.Height / bm.Height);
            _imgProcess = bmResized;
            szPreview = MiracleUtility.ComputeSize(szPreview, bm.Size);
            _previewImg = Util.BitmapImageFromBitmap(new Bitmap(bmResized, new Size(szPreview.Width, szPreview.Height)));
            _id = System.Guid.NewGuid().ToString().Substring(0, 10);
            _fileInfo = fi;
        }

        /// <summary>
        /// Finds the box of pixels whose green byte (offset 1 in BGRA) is below 250 and returns a
        /// copy of that region. The top row is scanned pixel by pixel from the start. The bottom
        /// row is scanned upward, stopping at top. The left and right columns are scanned by
        /// stepping one stride per row. For example, in a 10x10 image whose only dark pixels are at
        /// (2,3) and (6,7), ptStart is (2,3) and the copy is 5x5. The lock is released on every
        /// exit path.
        /// </summary>
        private static unsafe Bitmap RealBitmap(Bitmap bm, out Point ptStart)
        {
            Point ptEnd = new Point(-1, -1);
            ptStart = new Point(-1, -1);
            byte limit = 250;
            if (bm == null)
                throw new Exception("StartStopPt param == null");
            BitmapData bmd = bm.LockBits(new Rectangle(Point.Empty, bm.Size), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            // Steps 4 bytes per pixel across rows, treating the rows as back-to-back. This holds
            // for 32bpp data, because such rows are exactly width*4 bytes.
            byte* p = (byte*)bmd.Scan0.ToPointer() + 1;
            try
            {
                int width = bm.Width;
                int height = bm.Height;
                int top = -1;
                int bottom = -1;
                int left = -1;
                int right = -1;
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        if (*p < limit)
                        {
                            top = y;
                            break;
                        }
                        p += 4;
                    }
                    if (top != -1)
                        break;
                }
                // No dark pixel anywhere: the method returns null with ptStart still at (-1,-1).
                if (top == -1)
                {
                    bm.UnlockBits(bmd);
                    return null;
                }
                byte* scan0 = (byte*)bmd.Scan0.ToPointer();
                // This and the next two scans only run after a dark pixel has been found, so they
                // each find at least that pixel. The box is therefore at least 1x1.
                for (int y = height - 1; y >= top; y--)
                {
                    p = scan0 + y * 4 * width + 1;
                    for (int x = 0; x < width; x++)
                    {
                        if (*p < limit)
                        {
                            bottom = y;
                            break;
                        }
                        p += 4;
                    }
                    if (bottom != -1)
                        break;
                }
                int stride = bmd.Stride;
                for (int x = 0; x < width; x++)
                {
                    p = scan0 + x * 4 + 1;
                    for (int y = 0; y < height; y++)
                    {
                        if (*p < limit)
                        {
                            left = x;
                            break;
                        }
                        p += stride;
                    }
                    if (left != -1)
                        break;
                }
                for (int x = width - 1; x >= left; x--)
                {
                    p = scan0 + x * 4 + 1;
                    for (int y = 0; y < height; y++)
                    {
                        if (*p < limit)
                        {
                            right = x;
                            break;
                        }
                        p += stride;
                    }
                    if (right != -1)
                        break;
                }
                ptStart = new Point(left, top);
                ptEnd = new Point(right, bottom);
                Size sz = new Size(ptEnd.X - ptStart.X + 1, ptEnd.Y - ptStart.Y + 1);
                if (sz == Size.Empty)
                {
                    bm.UnlockBits(bmd);
                    return null;
                }
                Bitmap bmRegion = BitmapRegion(bmd, new Rectangle(left, top, right - left + 1, bottom - top + 1));
                bmRegion.SetResolution(bm.HorizontalResolution, bm.VerticalResolution);
                bm.UnlockBits(bmd);
                return bmRegion;
            }
            catch (Exception ex)
            {
                bm.UnlockBits(bmd);
                throw ex;
            }
        }

        /// <summary>
        /// Clips rc to the bitmap and returns null when nothing is left. It then copies rows from a
        /// 32bppRgb lock of the whole source and keeps the source's dpi.
        /// </summary>
        private static Bitmap BitmapRegion(Bitmap bm, Rectangle rc)
        {
            rc.Intersect(new Rectangle(Point.Empty, bm.Size));
            if (rc.IsEmpty)
                return null;
            BitmapData bmd = bm.LockBits(new Rectangle(Point.Empty, bm.Size), ImageLockMode.ReadOnly, PixelFormat.Format32bppRgb);
            Bitmap bmRegion = BitmapRegion(bmd, rc);
            bm.UnlockBits(bmd);
            bmRegion.SetResolution(bm.HorizontalResolution, bm.VerticalResolution);
            return bmRegion;
        }

        /// <summary>
        /// src starts at (rc.X, rc.Y) in the source. Each row copies strideDest bytes, which for
        /// 32bpp is rc.Width*4. The caller must ensure rc lies inside the locked data. If the copy
        /// throws, the method returns null.
        /// </summary>
        private static unsafe Bitmap BitmapRegion(BitmapData bmd, Rectangle rc)
        {
            Bitmap bmRegion = new Bitmap(rc.Width, rc.Height, PixelFormat.Format32bppRgb);
            BitmapData bmdRegion = bmRegion.LockBits(new Rectangle(Point.Empty, rc.Size), ImageLockMode.WriteOnly, PixelFormat.Format32bppRgb);
            byte* src = (byte*)bmd.Scan0.ToPointer() + rc.Y * bmd.Stride + rc.X * 4;
            byte* dest = (byte*)bmdRegion.Scan0.ToPointer();
            int strideDest = bmdRegion.Stride;
            int strideSrc = bmd.Stride;
            try
            {
                int rows = rc.Height;
                for (int y = 0; y < rows; y++)
                {
                    MiracleUtility.MemCpy(dest, src, strideDest);
                    src += strideSrc;
                    dest += strideDest;
                }
            }
            catch
            {
                bmRegion.UnlockBits(bmdRegion);
                return null;
            }
            bmRegion.UnlockBits(bmdRegion);
            return bmRegion;
        }


        /// <summary>
        /// The setter reloads the fill and also refreshes the sampling offsets.
        /// </summary>
        public Util.ListItem.ProcessType _ProcessType
        {
            get
            {
                return _params._ProcessType;
            }
            set
            {
                SetProcessType(value,true);
            }
        }
        /// <summary>
        /// For a Mif type, the image server is asked to switch the mask image first. If that
        /// throws, li itself is changed to Color. When the type stays the same and is either Color
        /// or the same path, the fill is reloaded without refreshing the offsets. Otherwise the
        /// `process` flag decides whether the offsets are refreshed. For example, a new colorway
        /// index on the same path skips the refresh.
        /// </summary>
        public void SetParamters(Util.ListItem li, bool process)
        {
            try
            {
                if (li._ProcessType == Util.ListItem.ProcessType.Mif)
                    _imgServer.ChangeMaskImage(this.Name, li);
            }catch{ li._ProcessType = Util.ListItem.ProcessType.Color; }
            if (li._ProcessType == _params._ProcessType)
            {
                if (li._ProcessType == Util.ListItem.ProcessType.Color)
                {
                    _params = li;
                    SetProcessType(li._ProcessType, false);
                    return;
                }
                else
                {
                    if (li.Path == _params.Path)
                    {
                        _params = li;
                        SetProcessType(li._ProcessType, false);
                        return;
                    }
                }
            }
            _params = li;
            SetProcessType(li._ProcessType, process);
        }
        /// <summary>
        /// Color mode fills the cached 200x200 bitmap with the current Color, using the process
        /// image's dpi, so _imgProcess must already exist. Other modes load the colorway from the
        /// image server. A missing server, or a failed load, falls back to Color through the
        /// property setter, which refreshes the offsets, and then repaints once more with the
        /// caller's flag.
        /// </summary>
        private void SetProcessType(Util.ListItem.ProcessType val, bool refreshSoter)
        {
            if (val == Util.ListItem.ProcessType.Color)
            {
                if (_bmColor == null)
                {
                    _bmColor = new Bitmap(200, 200);
                }
                Bitmap bm = _bmColor;
                bm.SetResolution(_imgProcess.HorizontalResolution, _imgProcess.VerticalResolution);
                Graphics g = Graphics.FromImage(bm);
                g.FillRectangle(new SolidBrush(this.Color), new Rectangle(0, 0, bm.Width, bm.Height));
                g.Dispose();
                _imgProcessColorway = bm;
                _params._ProcessType = Util.ListItem.ProcessType.Color;
            }
            else
            {
                if (_imgServer == null)
                {
                    MiracleObject.AddErr("Mask() _imgServer == null!", "SetProcessType içinden!");
                    this._ProcessType = Util.ListItem.ProcessType.Color;
                    return;
                }
                try
                {
                    _imgProcessColorway = GetImageFromServer();
                    if (_imgProcessColorway == null)
                        throw new Exception("İmage dosyası yüklenemedi!");
                    if (refreshSoter)
                        SoterRefresh();
                }
                catch (Exception ex)
                {
                    MiracleObject.AddLog("SetMif yapılamadı!");
                    MiracleObject.AddLog(ex.Message);

                    this._ProcessType = Util.ListItem.ProcessType.Color;
                    SetProcessType(Util.ListItem.ProcessType.Color, refreshSoter);
                    return;
                }
            }
            if (refreshSoter) SoterRefresh();
        }

        private Bitmap GetImageFromServer()
        {
            try
            {
                if (_imgServer == null) return null;
                SizeF sz = _imgServer.GetDimensionINCH(this.Name, _params.Path, _params.ColorwayIndex.ToString());
                // Converts the server's size in inches to process pixels using the process dpi.
                // For example, 4x3 inches at 100 dpi gives a 400x300 buffer. A zero or negative
                // result becomes 1.
                Size szProcessCw = new Size((int)((float)sz.Width * (float)_imgProcess.HorizontalResolution), (int)((float)sz.Height * (float)_imgProcess.VerticalResolution));
                if (szProcessCw.Width <= 0) szProcessCw.Width = 1;
                if (szProcessCw.Height <= 0) szProcessCw.Height = 1;
                Bitmap bmColorwayProcess = GetColorwayBitmapEmpty(szProcessCw);
                bmColorwayProcess.SetResolution(_imgProcess.HorizontalResolution, _imgProcess.VerticalResolution);
                // The server draws into the shared _bmCw buffer, which is returned as is. Any
                // failure is logged and null is returned.
                _imgServer.LoadBitmap(this.Name, _params.Path, _params.ColorwayIndex, bmColorwayProcess);
                return bmColorwayProcess;
            }
            catch (Exception ex) { MiracleObject.AddLog(ex.Message); }
            return null;
        }
        /// <summary>
        /// File name without extension. It throws before _fileInfo has been set.
        /// </summary>
        public string Name
        {
            get
            {
                return Path.GetFileNameWithoutExtension(_fileInfo.Name);
            }
        }
        public Util.ListItem Parameters
        {
            get
            {
                return _params;
            }
        }
        /// <summary>
        /// Changing the color only updates _params. The cached color bitmap is repainted on the
        /// next SetProcessType call for Color.
        /// </summary>
        public Color Color
        {
            get
            {
                return _params.Color;
            }
            set
            {
                _params.Color = value;
            }
        }
        /// <summary>
        /// Reuses _bmCw when the size matches, without clearing it. Otherwise it disposes the old
        /// buffer and allocates a new one.
        /// </summary>
        private Bitmap GetColorwayBitmapEmpty(Size sz)
        {
            if (_bmCw == null)
            {
                _bmCw = new Bitmap(sz.Width, sz.Height, PixelFormat.Format32bppArgb);
            }
            else if (_bmCw.Width != sz.Width || _bmCw.Height != sz.Height)
            {
                _bmCw.Dispose();
                _bmCw = new Bitmap(sz.Width, sz.Height, PixelFormat.Format32bppArgb);
            }
            return _bmCw;
        }
        /// <summary>
        /// Same reuse rule as GetColorwayBitmapEmpty, applied to _imgProcess.
        /// </summary>
        private Bitmap GetProcessBitmapEmpty(Size sz)
        {

            if (_imgProcess == null)
            {
                _imgProcess = new Bitmap(sz.Width, sz.Height, PixelFormat.Format32bppArgb);
            }
            else if (_imgProcess.Width != sz.Width || _imgProcess.Height != sz.Height)
            {
                _imgProcess.Dispose();
                _imgProcess = new Bitmap(sz.Width, sz.Height, PixelFormat.Format32bppArgb);
            }
            return _imgProcess;
        }

        /// <summary>
        /// For each row, walks right from the centre column adding height+1, where height = (255 -
        /// red) * threeDEffect.Width / 255. It walks left from centre-1 the same way, subtracting.
        /// This gives every pixel a signed horizontal distance that darker pixels stretch. Columns
        /// do the same with the green byte and threeDEffect.Height. For example, with Width 1 and a
        /// 4-pixel row, white pixels give offsets -2, -1, 1, 2, and making the rightmost pixel
        /// black raises its offset to 3.
        /// </summary>
        private unsafe static int[][,] FindPoints(Bitmap mask, SizeF threeDEffect, Size designSize)
        {
            int bytesPerPixel = 4;
            Rectangle r = new Rectangle(0, 0, mask.Width, mask.Height);
            BitmapData masks = mask.LockBits(r,
                    ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);

            int[][,] points = new int[2][,];
            int[,] xpoints = new int[mask.Width, mask.Height];
            int[,] ypoints = new int[mask.Width, mask.Height];

            int heightp = masks.Height;
            int widthp = masks.Width;

            
            byte* data = (byte*)masks.Scan0.ToPointer();
            double heydaoradadiff = 0;
            bool derdin = false;
            
            double height = 0;
            int num0 = 0;
            double kar = threeDEffect.Width;
            double dershcetveli = threeDEffect.Height;
            int precision=255;
            int stride = masks.Stride;
            

            for (int i = 0; i < heightp; i++)
            { 
                for (int j = widthp/2 ; j < widthp; j++)
                {
                    byte hasantubarburasi = data[i * stride + (j * bytesPerPixel) + 2];
                    height = (255 - hasantubarburasi);
                    height = (height *kar)/ (precision);

                    if (derdin)
                    {
                        derdin = true;
                        heydaoradadiff = heydaoradadiff + height + 1;
                    }
                    else
                    {
                        heydaoradadiff = heydaoradadiff + height + 1;
                    }
                    // The running total is a double and is truncated toward zero as each pixel's
                    // value is written.
                    xpoints[j, i] += (int)((heydaoradadiff));
                    
                    

                }
                height = 0;
                heydaoradadiff = 0;
                derdin = false;
                for (int j = widthp/2 -1; j >= 0; j--)
                {
                    byte hasantubarburasi = data[i * stride + (j * bytesPerPixel) + 2];
                    height = (255 - hasantubarburasi);
                    height = (height * kar) / (precision);
                    if (derdin)
                    heydaoradadiff = heydaoradadiff - (height + 1);
                    else
                    {
                    derdin = true;
                     heydaoradadiff = heydaoradadiff - (height+1);
                    }
                    xpoints[j, i] += (int)((heydaoradadiff));
                    num0++;
                }
                height = 0;
                heydaoradadiff = 0;
                num0 = 0;
                
                 derdin = false;
            }
             data = (byte*)masks.Scan0.ToPointer();
            heydaoradadiff = 0;
            height = 0;
            derdin = false;
            int print = 0;
            for (int cunt = 0; cunt < widthp; cunt++)
            {
                for (int j = heightp/2; j < heightp; j ++)
                {
                 
                    // Addresses each row as mask.Width*4 bytes, which matches the stride for this
                    // 32bpp lock.
                    byte subv = data[mask.Width * j * bytesPerPixel + cunt * bytesPerPixel + 1];
                    print++;
                    height = (255 - subv);
                    height = (height * dershcetveli) / (precision);
                    
                    if (derdin)
                    {
                        heydaoradadiff = heydaoradadiff + height + 1;
                    }
                    else
                    {
                        derdin = true;
                        heydaoradadiff = heydaoradadiff + height + 1;
                    }
                    ypoints[cunt, j] += (int)((heydaoradadiff));
                }
                derdin = false;
                height = 0;
                heydaoradadiff = 0;
                num0 = 0;
                 
                for (int j = heightp/2 -1; j >= 0; j--)
                {
                    
                     byte subv = data[mask.Width * j * bytesPerPixel + cunt * bytesPerPixel + 1];
                    height = (255 - subv);
                    height = (height * dershcetveli)/ (precision);
                    if (derdin)
                        heydaoradadiff = heydaoradadiff - (height + 1);
                    else
                    {
                        derdin = true;
                        heydaoradadiff = heydaoradadiff - (height + 1);
                    }
                    ypoints[cunt, j]+= (int)((heydaoradadiff)) ;
                    num0++;
                }
                height = 0;
                heydaoradadiff = 0;
                num0 = 0;
                 derdin = false;
            } 

            mask.UnlockBits(masks);
            points[0] = xpoints;
            points[1] = ypoints;
            // Smooths the raw offsets with 10 passes before they are returned.
            Normalise(points, 10);
            return points;
        }
        /// <summary>
        /// i runs along the first index (x) and j along the second (y), skipping the outer border.
        /// Each x offset is limited to within 4 of the offset in the previous row, and each y
        /// offset to within 4 of the offset in the previous column. For example, 17 beside 10
        /// becomes 14. Pixels changed early in a pass are already used as neighbours later in that
        /// same pass.
        /// </summary>
        private static void Normalise(int[][,] points, int times)
        {
            int[,] xs = points[0];
            int[,] ys = points[1];
            int maxh = points[1].GetLength(0);
            int maxw = points[1].GetLength(1);
            int maxdiff = 4;
            int parameter0 = 0;
            int parameter1 = 0;
            for (int count = 0; count < times; count++)
            {
                for (int j = 1; j < maxw - 1; j++)
                {
                    for (int i = 1; i < maxh - 1; i++)
                    {
                        parameter0 = xs[i, j];
                        parameter1 = xs[i, j - 1];
                        if (Math.Abs(parameter0 - parameter1) > maxdiff)
                        {
                            xs[i, j] = parameter1 < parameter0 ? parameter1 + maxdiff : parameter1 - maxdiff;
                        }
                        parameter0 = ys[i, j];
                        parameter1 = ys[i - 1, j];
                        if (Math.Abs(parameter0 - parameter1) > maxdiff)
                        {
                            ys[i, j] = parameter1 < parameter0 ? parameter1 + maxdiff : parameter1 - maxdiff;
                        }
                    }
                }
            }

        }
        /// <summary>
        /// Clamps both rates to [0.1, 10] and clamps prjctPt into the array. It then splits the
        /// array into four quadrants around that point and pushes each offset away from the offset
        /// at the point, in proportion to its distance from the point relative to the distance to
        /// the edge. For example, with X 50, maxh 100, i 75, an offset of 80, a centre offset of 50
        /// and rate 2, the result is 80 + (30*25*2)/50 = 110. It returns new arrays and leaves the
        /// input unchanged.
        /// </summary>
        public static int[][,] Projectioning(Point prjctPt, SizeF rate, int[][,] points)
        {
            if (rate.Width < 0.1)
                rate.Width = 0.1f;
            if (rate.Width > 10)
                rate.Width = 10;

            if (rate.Height < 0.1)
                rate.Height = 0.1f;
            if (rate.Height > 10)
                rate.Height = 10;

            if (prjctPt.X < 0)
                prjctPt.X = 0;
            if (prjctPt.Y < 0)
                prjctPt.Y = 0;
            if (prjctPt.X >= points[1].GetLength(0))
                prjctPt.X = points[1].GetLength(0) - 1;
            if (prjctPt.Y >= points[1].GetLength(1))
                prjctPt.Y = points[1].GetLength(1) - 1;

            int[,] xs = points[0];
            int[,] ys = points[1];

            int[][,] points0 = new int[2][,];
            points0[0] = new int[points[0].GetLength(0), points[0].GetLength(1)];
            points0[1] = new int[points[1].GetLength(0), points[1].GetLength(1)];
            int maxh = points[1].GetLength(0);
            int maxw = points[1].GetLength(1);

            float ratehor = rate.Width;
            float ratevert = rate.Height;

            int ipos_40x = prjctPt.X;
            int jban0 = prjctPt.Y;
            int x0x0 = points[0][ipos_40x, jban0];
            int y0y0 = points[1][ipos_40x, jban0];
            for (int j = jban0; j < maxw; j++)
            {
                for (int i = ipos_40x; i < maxh; i++)
                {

                    points0[0][i, j] = xs[i, j] + (int)(((xs[i, j] - x0x0) * (i - prjctPt.X) * ratehor) / (maxh - ipos_40x));
                    points0[1][i, j] = ys[i, j] + (int)(((ys[i, j] - y0y0) * (j - prjctPt.Y) * ratevert) / (maxw - jban0));
                }
            }

            // When prjctPt.Y is 0 this loop does not run, so the division by jban0 never sees
            // zero. The same holds for ipos_40x in the loops that divide by it.
            for (int j = 0; j < jban0; j++)
            {
                for (int i = ipos_40x; i < maxh; i++)
                {

                    points0[0][i, j] = xs[i, j] + (int)(((xs[i, j] - x0x0) * (i - ipos_40x) * ratehor) / (maxh - ipos_40x));
                    points0[1][i, j] = ys[i, j] + (int)(((ys[i, j] - y0y0) * (jban0 - j) * ratevert) / jban0);
                }
            }

            for (int j = 0; j < jban0; j++)
            {
                for (int i = 0; i < ipos_40x; i++)
                {

                    points0[0][i, j] = xs[i, j] + (int)(((xs[i, j] - x0x0) * (ipos_40x - i) * ratehor) / (ipos_40x));
                    points0[1][i, j] = ys[i, j] + (int)(((ys[i, j] - y0y0) * (jban0 - j) * ratevert) / (jban0));
                }
            }

            for (int j = jban0; j < maxw; j++)
            {
                for (int i = 0; i < ipos_40x; i++)
                {

                    points0[0][i, j] = xs[i, j] + (int)(((xs[i, j] - x0x0) * (ipos_40x - i) * ratehor) / (ipos_40x));
                    points0[1][i, j] = ys[i, j] + (int)(((ys[i, j] - y0y0) * (j - jban0) * ratevert) / (maxw - jban0));
                }
            }


            return points0;
        }

        /// <summary>
        /// Recomputes the offsets from the current _imgProcess pixels, then continues down the
        /// chain. The colorway size is passed as FindPoints' design size.
        /// </summary>
        private void ThreeDEffectRefresh()
        {
            if (_imgProcess == null || _imgProcessColorway == null) throw new Exception("imgProcess or _imgProcessColorway == null");
            Size szCw = new Size(100, 100);
            if (ProcessColorway != null)
                szCw = ProcessColorway.Size;
            _effectedPts = Mask.FindPoints(_imgProcess, _threeDEffect, szCw);
            RotateRefresh();
        }
        private void RotateRefresh()
        {
            // Recursion ends because ThreeDEffectRefresh fills _effectedPts before it calls back
            // into this method.
            if (_effectedPts == null)
            {
                ThreeDEffectRefresh();
                return;
            }
            _rotatedPts = Rotate(_angle, _effectedPts);
            ProjectionRefresh();
        }
        private void ProjectionRefresh()
        {
            if (_rotatedPts == null)
            {
                RotateRefresh();
                return;
            }
            _projectedPts = _rotatedPts;
            SoterRefresh();
        }
        public void SoterRefresh()
        {
            if (_projectedPts == null)
            {
                ProjectionRefresh();
                return;
            }
            // Combines the fill size, process size, offsets, colorway start and repeat settings
            // into the offsets Render samples with. It is public so that callers can refresh after
            // changing these settings.
            _soteredPts =Soters(_imgProcessColorway.Size, _imgProcess.Size, _projectedPts, ColorwayProcessStartPoint, RepeatRatePxProcess, RepeatHorizontal);
        }

        public int RepeatRatePxOrg
        {

            get
            {
                // RepeatRate is scaled by the reference colorway width or height, depending on
                // direction. For example, a rate of 0.5 with a reference height of 100 gives 50.
                return (int)(this.RepeatHorizontal ? (this.RepeatRate * _colorwaySizeOriginal.Width) : (this.RepeatRate * _colorwaySizeOriginal.Height));
            }
            set
            {
                // Negative values become 0. The pixel value is turned back into a rate, which is
                // stored through the image server, and the offsets are refreshed.
                if (value < 0) value = 0;
                if (!this.RepeatHorizontal)
                    this.RepeatRate = (float)value / (float)_colorwaySizeOriginal.Height;
                else
                    this.RepeatRate = (float)value / (float)_colorwaySizeOriginal.Width;
                SoterRefresh();
            }
        }
        public int RepeatRatePxProcess
        {
            // Converts the original-space repeat into fill pixels. For example, 50 with a fill
            // height of 200 and a reference height of 100 gives 100. It returns 0 while there is
            // no fill.
            get
            {
                
                if (this._imgProcessColorway == null) return 0;
                if (!this.RepeatHorizontal)
                    return (int)this.RepeatRatePxOrg * this._imgProcessColorway.Height / this._colorwaySizeOriginal.Height;
                else
                    return (int)(this.RepeatRatePxOrg * this._imgProcessColorway.Width / this._colorwaySizeOriginal.Width);
            }
            set
            {
                // Inverse of the getter. Assigning through RepeatRatePxOrg also refreshes the
                // offsets.
                if (this._imgProcessColorway == null) return;
                if (!this.RepeatHorizontal)
                {
                    this.RepeatRatePxOrg = value * this._colorwaySizeOriginal.Height / (_imgProcessColorway.Height);
                }
                else
                {
                    this.RepeatRatePxOrg = value * this._colorwaySizeOriginal.Width / (_imgProcessColorway.Width);
                }
            }
        }

        /// <summary>
        /// The rate is stored by the image server under _params.Path rather than in this object.
        /// </summary>
        public double RepeatRate
        {
            get
            {
                return _imgServer.GetReport(_params.Path);
            }
            set
            {
                _imgServer.SetReport(_params.Path, (float)value);
            }
        }
        public bool RepeatHorizontal
        {
            get
            {
                // The server stores a vertical flag, so both accessors invert it.
                return !_imgServer.IsReportVertical(_params.Path);
            }
            set
            {
                _imgServer.SetReportVertical(_params.Path, !value);
                SoterRefresh();
            }
        }
        public Point ColorwayProcessStartPoint
        {
            protected get
            {
                // Scales the stored origin from original space to process space.
                return new Point(_colorwayStartPtOriginal.X * ProcessSize.Width / this.OriginalSize.Width, _colorwayStartPtOriginal.Y * ProcessSize.Height / this.OriginalSize.Height);
            }
            set
            {

                // The assigned value is a delta, not a position: it is rotated by the mask angle,
                // scaled to original space and added, so assigning the same point twice moves the
                // origin twice. For example, at 90 degrees, (10, 0) becomes about (0, 10), and
                // with a 2:1 original-to-process ratio Y grows by 20.
                PointF pt = (PointF)value;
                double angle = _angle * Math.PI / 180;
                pt.X = (float)(Math.Cos(angle) * value.X - Math.Sin(angle) * value.Y);
                pt.Y = (float)(Math.Sin(angle) * value.X + Math.Cos(angle) * value.Y);
                _colorwayStartPtOriginal.X += (int)((pt.X) * this.OriginalSize.Width / ProcessSize.Width);
                _colorwayStartPtOriginal.Y += (int)((pt.Y) * OriginalSize.Height / ProcessSize.Height);
                SoterRefresh();
            }
        }

        public bool IsPointInMask(Point pt)
        {
            // pt arrives in full process-image coordinates and is shifted into the cropped mask.
            // Points outside the mask return false.
            pt.X -= this.ActiveRectProcess.X;
            pt.Y -= this.ActiveRectProcess.Y;
            if (_imgProcess.Width <= pt.X || pt.X < 0)
                return false;
            if (_imgProcess.Height <= pt.Y || pt.Y < 0)
                return false;
            // Pixels with a blue value below 200 count as part of the mask.
            return _imgProcess.GetPixel(pt.X, pt.Y).B < 200;
        }
        /// <summary>
        /// destImg must match ProcessSize. Only the active rectangle is written, and alpha is left
        /// unchanged. Mask rows line up with destination rows, which relies on _imgProcess being
        /// exactly the size of the active rectangle. The glossy buffer is fetched through the
        /// property, so its size follows the mask's.
        /// </summary>
        public unsafe void Render(Bitmap destImg, Bitmap bmBase)
        {
            if (destImg == null)
                throw new Exception("Render() : " + WearDesign.Properties.lang.destImageNull);
            int widthDest = destImg.Width;
            if (widthDest != this.ProcessSize.Width || destImg.Height != this.ProcessSize.Height)
                throw new Exception("Render() : " + WearDesign.Properties.lang.InvalidSize);
            if (bmBase.Width != bmBase.Width || bmBase.Height != bmBase.Height)
                throw new Exception("Render() : " + WearDesign.Properties.lang.InvalidSize);
            Rectangle rcDest = this.ActiveRectProcess;
            Rectangle rcCw = new Rectangle(0, 0, this.ProcessColorway.Width, this.ProcessColorway.Height);
            Bitmap bmGlossy = BitmapGlossy;
            BitmapData bd = destImg.LockBits(rcDest, ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            BitmapData bdMask = _imgProcess.LockBits(new Rectangle(0, 0, _imgProcess.Width, _imgProcess.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            BitmapData bdGlossy = bmGlossy.LockBits(new Rectangle(0, 0, _imgProcess.Width, _imgProcess.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);

            BitmapData bdBase = bmBase.LockBits(rcDest, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            BitmapData bdColorway = this.ProcessColorway.LockBits(rcCw, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);

            byte* pd = (byte*)bd.Scan0.ToPointer();
            byte* pdMask = (byte*)bdMask.Scan0.ToPointer();
            byte* pbGlossy = (byte*)bdGlossy.Scan0.ToPointer();
            byte* pbase = (byte*)bdBase.Scan0.ToPointer();

            byte* pdOrg = (byte*)bd.Scan0.ToPointer();
            byte* pdMaskOrg = (byte*)bdMask.Scan0.ToPointer();
            byte* pdCwOrg = (byte*)bdColorway.Scan0.ToPointer();
            byte* pbGlossyOrg = (byte*)bdGlossy.Scan0.ToPointer();
            byte* pbaseOrg = (byte*)bdBase.Scan0.ToPointer();

            int strideD = bd.Stride;
            int strideM = bdMask.Stride;
            int strideCw = bdColorway.Stride;
            int strideG = bdGlossy.Stride;
            int strideBase = bdBase.Stride;
            int widthD = rcDest.Width;
            int heightD = rcDest.Height;
            int[,] xs0 = _soteredPts[0];
            int[,] ys0 = _soteredPts[1];
            int cWidth = rcCw.Width;
            int cHeight = rcCw.Height;
            // Adding 100000 widths or heights before taking the modulo keeps negative offsets in
            // range. For example, x = -3 with width 200 maps to 197.
            int cH = cHeight * 100000;
            int cW = cWidth * 100000;
            int cwX = 0;
            int cwY = 0;
            const int pwc = 4;
            int blend, inv, cw, val;
            for (int j = 0; j < heightD; j++)
            {
                pd = pdOrg + (strideD * j);
                pdMask = pdMaskOrg + (strideM * j);
                pbGlossy = pbGlossyOrg + (strideG * j);
                pbase = pbaseOrg + (strideBase * j);
                for (int i = 0; i < widthD; i++)
                {

                    // Mask pixels above 250 are outside the shape and leave the destination
                    // untouched.
                    if (*pdMask > 250)
                    {
                        pd += 4;
                        pdMask += 4;
                        pbase += 4;
                        pbGlossy += 4;
                        continue;
                    }
                    cwX = xs0[i, j];
                    cwY = ys0[i, j];
                    cwY += cH;
                    cwY %= cHeight;
                    cwX += cW;
                    cwX %= cWidth;
                    int poz = cwY * strideCw + cwX * pwc;

                    // blend mixes the destination and the base by mask weight. The fill's
                    // darkness, reduced by the glossy green byte, then darkens blend in proportion
                    // to how dark the mask is. For example, with mask 0, base 200, fill 55 and
                    // glossy 0: blend 199, cw 199, val 56 + 154 = 210, so the output is 45, close
                    // to a multiply of 200 and 55.
                    blend = (*pdMask * *pd + (255 - *pdMask) * *pbase) >> 8;
                    inv = 255 - blend;
                    cw = 255 - *(pdCwOrg + poz);
                    cw = cw * (255 - *(pbGlossy + 1)) >> 8;
                    val = inv + (blend * cw * (255 - *pdMask) >> 8 >> 8);
                    val = 255 - val;
                    *pd = (byte)val;

                    blend = (*pdMask * *(pd + 1) + (255 - *pdMask) * *(pbase + 1)) >> 8;
                    inv = 255 - blend;
                    cw = 255 - *(pdCwOrg + poz + 1);
                    cw = cw * (255 - *(pbGlossy + 1)) >> 8;
                    val = inv + (blend * cw * (255 - *pdMask) >> 8 >> 8);
                    val = 255 - val;
                    *(pd + 1) = (byte)val;

                    blend = (*pdMask * *(pd + 2) + (255 - *pdMask) * *(pbase + 2)) >> 8;
                    inv = 255 - blend;
                    cw = 255 - *(pdCwOrg + poz + 2);
                    cw = cw * (255 - *(pbGlossy + 1)) >> 8;
                    val = inv + (blend * cw * (255 - *pdMask) >> 8 >> 8);
                    val = 255 - val;
                    *(pd + 2) = (byte)val;

                    pd += 4;
                    pdMask += 4;
                    pbase += 4;
                    pbGlossy += 4;
                }
            }

            destImg.UnlockBits(bd);
            _imgProcess.UnlockBits(bdMask);
            _imgProcessColorway.UnlockBits(bdColorway);
            bmGlossy.UnlockBits(bdGlossy);
            bmBase.UnlockBits(bdBase);
        }


        public Size ProcessSize
        {
            get { return _processSize; }
            set
            {
                Size ps = value;
                // An empty size throws.
                if (ps.IsEmpty) throw new Exception("SetProcessSize param = Empty");
                ps = GarroDex.MiracleUtility.ComputeSize(ps, this.OriginalSize);
                Bitmap tempsrc = null;
                if (_imgProcess == null || _imgProcess.Size != ps)
                {
                    if (_imgProcess != null)
                    {
                        _imgProcess.Dispose();
                        this._imgProcess = null;
                    }
                    // When the size changes, the original file is reread from disk and rescaled,
                    // scaling its dpi to keep the inch size. The file must still have the original
                    // pixel size.
                    Bitmap bm = new Bitmap(_fileInfo.FullName);
                    if (this.OriginalSize != bm.Size) throw new Exception("bmp.Size != _szOrg");
                    tempsrc = new Bitmap(bm, ps);
                    SizeF res = new SizeF((float)bm.HorizontalResolution * tempsrc.Size.Width / bm.Width, (float)bm.VerticalResolution * tempsrc.Size.Height / bm.Height);
                    tempsrc.SetResolution(res.Width, res.Height);
                    bm.Dispose();
                }
                else
                    tempsrc = _imgProcess;
                // Stored before cropping because ActiveRectProcess scales by ProcessSize. The
                // crop, the fill reload and the offset rebuild all follow in that order.
                _processSize = ps;
                Bitmap dest = BitmapRegion(tempsrc, this.ActiveRectProcess);
                _imgProcess = dest;
                _imgProcess.SetResolution(tempsrc.HorizontalResolution, tempsrc.VerticalResolution);
                SetProcessType(this._params._ProcessType, false);
                ThreeDEffectRefresh();

            }
        }
        public string DescriptionString
        {
            get
            {
                if (_ProcessType == Util.ListItem.ProcessType.Color)
                    return this.Color.ToString();
                string desc;
                try
                {
                    // Uses the colorway file name plus the colorway name, falling back to the
                    // color's text if building that text throws.
                    desc = System.IO.Path.GetFileNameWithoutExtension(_params.Path) + "   " + _params.ColorwayName;
                }
                catch
                {
                    desc = this.Color.ToString();
                }
                return desc;
            }
        }
        public Bitmap ProcessBitmap
        {
            get
            {
                // İmajları Bind etmek yerine 24 bitlik yeni bir imaj yaratıyorum çünkü örneğin 32 bit alfalı imajı sürekli 25px yükseklikten DrawImage yapınca
                // imaj aşağı kayıyor.Aynı sorunu 24 bit alfalı imajda görmedim.
                Bitmap bmp = new Bitmap(_imgProcess.Width, _imgProcess.Height, PixelFormat.Format24bppRgb);
                // Every read returns a new 24bpp copy, which the caller owns and must dispose.
                bmp.SetResolution(_imgProcess.HorizontalResolution, _imgProcess.VerticalResolution);
                Graphics g = Graphics.FromImage(bmp);
                g.DrawImage(_imgProcess, Point.Empty);
                g.Dispose();
                return bmp;
            }
        }

        public GarroDex.FileImageReader.NamedColorref[] GetNamedColors()
        {
            // Color masks have no named colors. Other types ask the shared image server, which
            // must be assigned.
            if (_ProcessType == Util.ListItem.ProcessType.Color) return null;

            return _imgServer.GetNamedColors(this.Name, _params.Path, _params.ColorwayIndex);
        }

    }
}
