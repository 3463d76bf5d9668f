/*
 * Models one garment design built from a directory: a base image file named _base, mask parts
 * loaded from the other files, and a config.xml holding print layout rectangles, per-part settings
 * and named fabric level values. The constructor loads everything through LoadMasks, which reads
 * the XML first so that each part can find its saved node and fabric levels. Callers then address
 * parts by list index through paired getters and setters, render them onto a cached copy of the
 * base, lay out print rectangles, and write the state back with SaveToXml. The base bitmap is also
 * the glossy source handed to every part, so setting the process size re-applies fabric levels
 * after reloading it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Imaging;
using System.Drawing;
using GarroDex;
using System.Xml;
using System.IO;
using WpfCustomRGBHisto;
using LanmeNia;
namespace WearDesign
{
    public class Wear:IImageListProvider, IReport
    {
        /// <summary>
        /// Directory that the masks, base image and config.xml are read from; SaveToXml writes
        /// config.xml back into it.
        /// </summary>
        string _maskDir = null;
        public string MaskDir
        {
            get { return _maskDir; }
        }
        /// <summary>
        /// Base image scaled for processing; BmpRender copies it, every mask receives it as the
        /// glossy bitmap, and setting ProcessSize replaces it.
        /// </summary>
        System.Drawing.Bitmap _bm00 = null;

        /// <summary>
        /// Full path of the _base file; it stays null when the directory has none, which makes Name
        /// return temp.
        /// </summary>
        string _bm00Path = null;
        /// <summary>
        /// Divides the original pixel size by the original resolution, which gives inches when the
        /// resolution is in dots per inch; for example, 1920x960 pixels at 96 gives 20x10.
        /// </summary>
        public SizeF PhysicalDimensions { get { return new SizeF(_szOrg.Width / _resOrg.Width, _szOrg.Height / _resOrg.Height); } }
        System.Drawing.Size _maxPaintSize = new System.Drawing.Size(100, 100);
        List<Mask> _listMask = new List<Mask>();
        /// <summary>
        /// Pixel size and resolution of the _base file as stored on disk, filled by
        /// Mask.LoadBitmap; the resolution stays 96 by 96 if no base is loaded.
        /// </summary>
        System.Drawing.Size _szOrg = Size.Empty;
        SizeF _resOrg = new Size(96, 96);
        /// <summary>
        /// Print layout rectangles in the same units as PhysicalDimensions: the whole printed
        /// container, the design within it, and the logo band. They stay empty until config.xml or
        /// PrintRectReset fills them.
        /// </summary>
        RectangleF _printDescRectCont = RectangleF.Empty;
        RectangleF _printDescRect = RectangleF.Empty;
        RectangleF _printLogoRect = RectangleF.Empty;

        /// <summary>
        /// Maps fabric names to level values; masks refer to an entry by name, and GetFabricLevels
        /// and SelectFabric add a default entry for any unknown name, which SaveToXml then writes
        /// out.
        /// </summary>
        Dictionary<string, LevelValues> _dicFabricLevels = new Dictionary<string, LevelValues>();
        
        /// <summary>
        /// Throws before loading on a null or missing directory, or on a size outside 1 to 10000 in
        /// either dimension; it also throws after loading when no file produced a part.
        /// </summary>
        public Wear(string maskDir, System.Drawing.Size maxPaintSize)
        {
            if(maskDir==null)
                throw new Exception("Wear() : " + WearDesign.Properties.lang.maskDirNull);
            if (!Directory.Exists(maskDir))
                throw new Exception("Wear() : " + WearDesign.Properties.lang.maskDirNotExist);
            if(maxPaintSize.Width<1 || maxPaintSize.Width>10000 || maxPaintSize.Height<1 || maxPaintSize.Height>10000)
                throw new Exception("Wear() : " + WearDesign.Properties.lang.paintSizeInvalid);
            _maskDir = maskDir;
            _maxPaintSize = maxPaintSize;
            _listMask = LoadMasks(maskDir, maxPaintSize);
            if(_listMask==null)
                throw new Exception("Wear() : " + WearDesign.Properties.lang.listMaskNull);
            if (_listMask.Count < 1)
                throw new Exception("Wear() : " + WearDesign.Properties.lang.listMaskEmpty);
        }

        public BitmapImage _Preview
        {
            // Builds a new WPF image on each read from a resized copy of the base, sized by
            // MiracleUtility.ComputeSize from a 200 by 200 box and the base size.
            get { return Util.BitmapImageFromBitmap(new Bitmap(_bm00, MiracleUtility.ComputeSize(new Size(200, 200), _bm00.Size))); }
        }
        public string Name
        {
            get { 
                // Appending a dummy extension before stripping it keeps the folder name whole even
                // when it contains dots: a base in C:\designs\shirt.v2 gives shirt.v2.
                if(_bm00Path==null)
                    return "temp";
                return Path.GetFileNameWithoutExtension(Path.GetDirectoryName(_bm00Path)+".zzz");
            }
        }
        /// <summary>
        /// Reads config.xml before scanning files so that the layout rectangles and fabric table
        /// are set and each part can find its MaskPart node by file name. Any failure in the XML
        /// step discards the MaskPart list, so parts load without saved settings; values parsed
        /// before the failure remain, and the fabric table stays empty if LoadFabrics was not
        /// reached.
        /// </summary>
        List<Mask> LoadMasks(string path, System.Drawing.Size maxSize)
        {
            DirectoryInfo dinfo = new DirectoryInfo(path);
            FileInfo[] files = dinfo.GetFiles();
            System.Drawing.Size paintSize = new System.Drawing.Size(100, 100);
            System.Drawing.Size bmBase = System.Drawing.Size.Empty;
            List<Mask> ret = new List<Mask>();
            XmlDocument xdoc = null;
            XmlNode settingsNode = null;
            XmlNodeList masksNode = null;
            XmlNode fabricsNodes = null;
            try
            {
                xdoc = new XmlDocument();
                // A null resolver stops the loader from resolving external entities or DTDs that
                // the file references.
                xdoc.XmlResolver = null;
                xdoc.Load(path + "\\config.xml");
                // Each attribute is optional: a missing one leaves that coordinate at its current
                // value, while a value float.Parse cannot read aborts the rest of the XML step.
                settingsNode = xdoc.SelectSingleNode("Settings");
                if(settingsNode.Attributes["_printDescRectContX"]!=null)
                    _printDescRectCont.X = float.Parse(settingsNode.Attributes["_printDescRectContX"].Value);
                if(settingsNode.Attributes["_printDescRectContY"]!=null)
                    _printDescRectCont.Y = float.Parse(settingsNode.Attributes["_printDescRectContY"].Value);
                if(settingsNode.Attributes["_printDescRectContW"]!=null)
                    _printDescRectCont.Width = float.Parse(settingsNode.Attributes["_printDescRectContW"].Value);
                if(settingsNode.Attributes["_printDescRectContH"]!=null)
                _printDescRectCont.Height = float.Parse(settingsNode.Attributes["_printDescRectContH"].Value);
                if(settingsNode.Attributes["_printDescRectX"]!=null)
                    _printDescRect.X = float.Parse(settingsNode.Attributes["_printDescRectX"].Value); 
                if(settingsNode.Attributes["_printDescRectY"]!=null)
                    _printDescRect.Y = float.Parse(settingsNode.Attributes["_printDescRectY"].Value);
                if(settingsNode.Attributes["_printDescRectW"]!=null)
                    _printDescRect.Width = float.Parse(settingsNode.Attributes["_printDescRectW"].Value);
                if(settingsNode.Attributes["_printDescRectH"]!=null)
                    _printDescRect.Height = float.Parse(settingsNode.Attributes["_printDescRectH"].Value);
                if(settingsNode.Attributes["_printLogoRectX"]!=null)
                    _printLogoRect.X = float.Parse(settingsNode.Attributes["_printLogoRectX"].Value);
                if(settingsNode.Attributes["_printLogoRectY"]!=null)
                    _printLogoRect.Y = float.Parse(settingsNode.Attributes["_printLogoRectY"].Value);
                if(settingsNode.Attributes["_printLogoRectW"]!=null)
                    _printLogoRect.Width = float.Parse(settingsNode.Attributes["_printLogoRectW"].Value);
                if(settingsNode.Attributes["_printLogoRectH"]!=null)
                    _printLogoRect.Height = float.Parse(settingsNode.Attributes["_printLogoRectH"].Value);
                masksNode = settingsNode.SelectNodes("MaskPart");
                fabricsNodes = settingsNode.SelectSingleNode("Fabrics");
                LoadFabrics(fabricsNodes);
            }
            catch
            {
                masksNode = null;
            }
            // Every file in the directory goes through one of the two branches; a failure on one
            // file is logged and the loop moves on.
            foreach (FileInfo f in files)
            {
                try
                {
                    string fileNameOnly = Path.GetFileNameWithoutExtension(f.FullName);
                    // The base is matched by name alone, ignoring case and extension, so _Base.jpg
                    // qualifies; if several files match, the last one enumerated wins.
                    if (fileNameOnly.ToLower() == "_base")
                    {
                        _bm00 = Mask.LoadBitmap(f, maxSize, out _szOrg, out _resOrg);
                        _bm00Path = f.FullName;
                    }
                    else
                    {                        
                        // Each part receives the original size of the previous accepted part
                        // (empty for the first), a 100 by 100 paint size, light gray, and its
                        // saved MaskPart node looked up by file name.
                        Mask m = Mask.Fabric(f, maxSize, bmBase, paintSize, Color.LightGray, "logo.mif", Util.FindNode(masksNode, fileNameOnly));
                        // A null part means the file was not taken as a mask, so it is skipped
                        // without changing bmBase.
                        if (m == null)
                            continue;
                        bmBase = m.OriginalSize;

                        ret.Add(m);
                    }
                }
                catch(Exception exx)
                {
                    LanmeNia.MiracleObject.AddLog(exx.Message);
                }
            }
            // The saved fabric levels go on the masks once the base is loaded, whatever the file order.
            for (int i = 0; i < ret.Count; i++)
                ret[i].SetGlossyLevels(ret[i].FabricName, GetFabricLevels(ret[i].FabricName), BitmapGlossy);
            return ret;
        }
        /// <summary>
        /// Fills the fabric table from Fabric children. With no Fabrics node or no children it adds
        /// a single Default entry instead, so Default exists only in that case or when a child is
        /// named Default.
        /// </summary>
        void LoadFabrics(XmlNode node)
        {
            if (node == null)
            {
                _dicFabricLevels.Add("Default", new LevelValues(new double[] { 120, 127, 255, 0, 127 }));
                return;
            }
            XmlNodeList childs = node.SelectNodes("Fabric");
            if (childs == null || childs.Count < 1)
            {
                _dicFabricLevels.Add("Default", new LevelValues(new double[] { 120, 127, 255, 0, 127 }));
                return;
            }
            else
            {
                foreach (XmlNode child in childs)
                {
                    try
                    {
                        // Values are stored in the order inputBlack, inputGray, inputWhite,
                        // outputBlack, outputWhite. A missing attribute, an unparsable number or a
                        // name already in the table throws; that child is logged and skipped, and
                        // earlier ones are kept.
                        double[] d = new double[5];
                        string name = child.Attributes["Name"].Value;
                        d[0] = double.Parse(child.Attributes["inputBlack"].Value);
                        d[1] = double.Parse(child.Attributes["inputGray"].Value);
                        d[2] = double.Parse(child.Attributes["inputWhite"].Value);
                        d[3] = double.Parse(child.Attributes["outputBlack"].Value);
                        d[4] = double.Parse(child.Attributes["outputWhite"].Value);
                        _dicFabricLevels.Add(name, new LevelValues(d));
                    }
                    catch
                    {
                        LanmeNia.MiracleObject.AddLog("Fabric xml den okunamadı!");
                    }
                }
            }
        }
        /// <summary>
        /// Most index-based accessors below share one pattern: an index outside the list makes a
        /// setter do nothing and a getter return a fixed default.
        /// </summary>
        public void SetColorwayProcessStartPoint(int index, Point pt)
        {
            if (_listMask.Count < 0)
                return;
            if (index < 0 || index >= _listMask.Count)
                return;
            Mask m = _listMask[index];
            m.ColorwayProcessStartPoint = pt;
        }

        public void SetColor(int index, System.Drawing.Color clr)
        {
            if (_listMask.Count < 0)
                return;
            if (index < 0 || index >= _listMask.Count)
                return;
            Mask m = _listMask[index];
            m.Color = clr;
        }

        /// <summary>
        /// An out-of-range index gives light gray, the same colour LoadMasks passes to Mask.Fabric.
        /// </summary>
        public System.Drawing.Color GetColor(int index)
        {
            if (_listMask.Count < 0)
                return Color.LightGray;
            if (index < 0 || index >= _listMask.Count)
                return Color.LightGray;
            Mask m = _listMask[index];
            return m.Color;
        }

        public double GetAngle(int index)
        {
            if (_listMask.Count < 0)
                return 0;
            if (index < 0 || index >= _listMask.Count)
                return 0;
            Mask m = _listMask[index];
            return m.Angle;
        }

        public void SetAngle(int index, double val)
        {
            if (_listMask.Count < 0)
                return;
            if (index < 0 || index >= _listMask.Count)
                return;
            Mask m = _listMask[index];
            // The angle is truncated to a whole number, so 45.9 becomes 45 and -10.5 becomes -10.
            m.Angle = (int)val;
        }
        public void SetProcessType(int index, Util.ListItem.ProcessType t)
        {
            if (_listMask.Count < 0)
                return;
            if (index < 0 || index >= _listMask.Count)
                return;
            _listMask[index]._ProcessType = t;
        }
        public Util.ListItem.ProcessType GetProcessType(int index)
        {
            if (_listMask.Count < 0)
                return Util.ListItem.ProcessType.Color;
            if (index < 0 || index >= _listMask.Count)
                return Util.ListItem.ProcessType.Color;
            return _listMask[index]._ProcessType;
        }
        /// <summary>
        /// A negative index applies the item to every part; an index at or past the end is ignored.
        /// </summary>
        public void SetParameters(int mIndex, Util.ListItem li)
        {
            if (_listMask.Count < 0)
                return;
            if(mIndex>=_listMask.Count)
                return;
            if (mIndex>=0)
                _listMask[mIndex].SetParamters(li, true);
            else
            for (int i = 0; i < _listMask.Count; i++)
                _listMask[i].SetParamters(li, true);
        }
        /// <summary>
        /// Mirrors SetParameters: a negative index returns one item per part in list order, a valid
        /// index returns a one-element array, and an index past the end returns null.
        /// </summary>
        public Util.ListItem[] GetParameters(int mIndex)
        {
            if (_listMask.Count < 0 || mIndex>=_listMask.Count)
                return null;
            if (mIndex<0)
            {
                Util.ListItem[] ret = new Util.ListItem[_listMask.Count];
                for (int i = 0; i < _listMask.Count; i++)
                    ret[i] = _listMask[i].Parameters;
                return ret;
            }
            return new Util.ListItem[1] { _listMask[mIndex].Parameters };
        }
        public void SetThreeDEffect(int index, SizeF sz)
        {
            if (_listMask.Count == 0)
                return;
            if (index < 0 || index >= _listMask.Count)
                return;
            Mask m = _listMask[index];
            m.ThreeDEffect = sz;
        }

        public SizeF GetThreeDEffect(int index)
        {
            if (index < 0)
                return SizeF.Empty;
            return _listMask[index].ThreeDEffect;
        }

        /// <summary>
        /// Builds a fresh list on each read, with one item per part carrying the part's file ID and
        /// preview image.
        /// </summary>
        public List<Util.ListItem> PreviewList 
        {
            get 
            {
                List<Util.ListItem> ret = new List<Util.ListItem>();
                for (int i = 0; i < _listMask.Count; i++)
                    ret.Add(new Util.ListItem(_listMask[i].FileID, null, 0, _listMask[i]._previewImg));
                return ret;
            }
        }
        /// <summary>
        /// Repeat settings are stored per part; RepeatRatePxOrg and RepeatRatePxProcess are
        /// separate values set by the caller and are not derived from each other here.
        /// </summary>
        public double GetRepeatRate(int index)
        {
            if (index < 0 || index >= _listMask.Count)
                return 0;
            return _listMask[index].RepeatRate;
        }
        public void SetRepeatRate(int index, double val)
        {
            if (index < 0 || index >= _listMask.Count)
                return;
            _listMask[index].RepeatRate = val;
        }
        public int GetRepeatRatePxOrg(int index)
        {
            if (index < 0 || index >= _listMask.Count)
                return 0;
            return _listMask[index].RepeatRatePxOrg;
        }
        public void SetRepeatRatePxOrg(int index, int val)
        {
            if (index < 0 || index >= _listMask.Count)
                return;
            _listMask[index].RepeatRatePxOrg = val;
        }
        public int GetRepeatRatePxProcess(int index)
        {
            if (index < 0 || index >= _listMask.Count)
                return 0;
            return _listMask[index].RepeatRatePxProcess;
        }
        public void SetRepeatRatePxProcess(int index, int val)
        {
            if (index < 0 || index >= _listMask.Count)
                return;
            _listMask[index].RepeatRatePxProcess = val;
        }

        public bool GetRepeatDirectionHorizontal(int index)
        {
            if (index < 0 || index >= _listMask.Count)
                return false;
            return _listMask[index].RepeatHorizontal;
        }
        public void SetRepeatDirectionHorizontal(int index, bool val)
        {
            if (index < 0 || index >= _listMask.Count)
                return;
            _listMask[index].RepeatHorizontal = val;
        }
        /// <summary>
        /// Searches from the last part down because RenderedImage draws parts in list order, so a
        /// later part lies on top; returns -1 when no part contains the point.
        /// </summary>
        public int GetClickedPartIndex(Point p)
        {
            for (int i = (_listMask.Count - 1); i >= 0; i--)
                if (_listMask[i].IsPointInMask(p))
                    return i;
            return -1;
        }
        /// <summary>
        /// Working copy of the base that parts are drawn onto; this class owns and reuses it, and
        /// BmpRender disposes it whenever it replaces it.
        /// </summary>
        Bitmap _bmRender = null;
        /// <summary>
        /// Returns the cached copy, replacing it with a fresh copy of the base when none exists,
        /// when its size no longer matches the base after a ProcessSize change, or when reset asks
        /// for a clean start.
        /// </summary>
        Bitmap BmpRender(bool reset)
        {
            if (_bmRender == null)
                _bmRender = new Bitmap(_bm00);
            else if(_bmRender.Width!=_bm00.Width || _bm00.Height!=_bmRender.Height)
            {
                _bmRender.Dispose();
                _bmRender = new Bitmap(_bm00);
            }
            else if (reset)
            {
                _bmRender.Dispose();
                _bmRender = new Bitmap(_bm00);
            }
            return _bmRender;
        }
        /// <summary>
        /// A valid index draws only that part on a clean copy. Any other index, such as -1, draws
        /// all parts in order, resetting only before the first so the rest are layered on it. The
        /// returned bitmap is the shared cache, so a later call may dispose it.
        /// </summary>
        public Bitmap RenderedImage(int maskIndex)
        {
            if (maskIndex < 0 || maskIndex >= _listMask.Count)
            {
                for (int i = 0; i < _listMask.Count; i++)
                    _listMask[i].Render(BmpRender(i == 0), _bm00);
            }
            else
                _listMask[maskIndex].Render(BmpRender(true), _bm00);
            return _bmRender;
        }
        /// <summary>
        /// The array holds the container, design and logo rectangles, then one rectangle per part
        /// in list order, so its length is MaskCount plus 3.
        /// </summary>
        public RectangleF[] PrintDescRectsSelfAndMasks
        {
            get
            {
                RectangleF[] ret = new RectangleF[_listMask.Count + 3];
                // A design or container rectangle that is empty or under 1 in width or height
                // makes the getter rebuild the default layout, discarding all current rectangles
                // including the parts'.
                if (_printDescRect.IsEmpty || _printDescRect.Width<1 || _printDescRect.Height<1 ||
                    _printDescRectCont.IsEmpty || _printDescRectCont.Width<1 || _printDescRectCont.Height<1)
                    PrintRectReset();
                ret[0] = _printDescRectCont;
                ret[1] = _printDescRect;
                ret[2] = _printLogoRect;
                for (int i = 0; i < _listMask.Count; i++)
                    ret[i + 3] = _listMask[i].PrintDescRectInch;
                return ret;
            }
            set
            {
                if (value == null)
                    throw new Exception("PrintDescRects set param == null");
                // The array must match the layout exactly. Only the design rectangle is raised to
                // at least 1 in width and height, and that change is written into the caller's
                // array too.
                if (value.Length - 3 != _listMask.Count)
                    throw new Exception("PrintDescRects set param.Len invalid!");
                if (value[1].Width <= 0) value[1].Width = 1;
                if (value[1].Height <= 0) value[1].Height = 1;
                _printDescRectCont = value[0];
                _printDescRect = value[1];
                _printLogoRect = value[2];
                for (int i = 0; i < _listMask.Count; i++)
                    _listMask[i].PrintDescRectInch = value[i + 3];
            }
        }
        /// <summary>
        /// Places the design at full physical size, extends the container by one row for part
        /// rectangles, makes the logo band as wide as the container and an eighth as tall, and
        /// lines the parts up in that row. With a 10 by 5 design and 4 parts: container 10 by 6.25,
        /// logo 10 by 1.25, parts 2.5 by 1.25 at y 5 and x 0, 2.5, 5, 7.5.
        /// </summary>
        public void PrintRectReset()
        {
            _printDescRect = new RectangleF(PointF.Empty, PhysicalDimensions);
            _printDescRectCont = _printDescRect;
            _printDescRectCont.Height += PhysicalDimensions.Height / _listMask.Count;
            _printLogoRect = new RectangleF(PointF.Empty, new SizeF( _printDescRectCont.Width, _printDescRectCont.Width/8));
            RectangleF rezyme = new RectangleF(PointF.Empty, PhysicalDimensions);
            rezyme.Width = PhysicalDimensions.Width / _listMask.Count;
            rezyme.Height = PhysicalDimensions.Height / _listMask.Count;
            rezyme.Y = PhysicalDimensions.Height;
            for (int i = 0; i < _listMask.Count; i++)
            {
                _listMask[i].PrintDescRectInch = rezyme;
                rezyme.Offset(rezyme.Width, 0);
            }
        }

        public bool VisibleFirmLogo { get; set; }
        /// <summary>
        /// The getter copies each part's flag; the setter ignores null and updates only as many
        /// parts as the shorter of the two lengths covers.
        /// </summary>
        public bool[] VisiblePrintRects
        {
            get
            {
                bool[] ret = new bool[_listMask.Count];
                for (int i = 0; i < _listMask.Count; i++)
                    ret[i] = _listMask[i]._visibleDescRect;
                return ret;
            }
            set
            {
                if (value == null)
                    return;
                for (int i = 0; i < value.Length && i < _listMask.Count; i++)
                    _listMask[i]._visibleDescRect = value[i];
            }
        }
        /// <summary>
        /// Writes the attribute names LoadMasks reads, one MaskPart per part in list order, and a
        /// Fabrics node nested under Settings where LoadFabrics looks for it, then overwrites
        /// config.xml in the mask directory.
        /// </summary>
        public void SaveToXml()
        {
            XmlDocument doc = new XmlDocument();
            XmlDeclaration xmldecl;
            xmldecl = doc.CreateXmlDeclaration("1.0", "utf-8", "yes");
            doc.AppendChild(xmldecl);
            XmlNode settingsNode = doc.CreateNode(XmlNodeType.Element, "Settings", null);

            XmlAttribute attr;
            attr = doc.CreateAttribute("_printDescRectContX");
            attr.Value = _printDescRectCont.X.ToString();
            settingsNode.Attributes.Append(attr);
            attr = doc.CreateAttribute("_printDescRectContY");
            attr.Value = _printDescRectCont.Y.ToString();
            settingsNode.Attributes.Append(attr);
            attr = doc.CreateAttribute("_printDescRectContW");
            attr.Value = _printDescRectCont.Width.ToString();
            settingsNode.Attributes.Append(attr);
            attr = doc.CreateAttribute("_printDescRectContH");
            attr.Value = _printDescRectCont.Height.ToString();
            settingsNode.Attributes.Append(attr);

            attr = doc.CreateAttribute("_printDescRectX");
            attr.Value = _printDescRect.X.ToString();
            settingsNode.Attributes.Append(attr);
            attr = doc.CreateAttribute("_printDescRectY");
            attr.Value = _printDescRect.Y.ToString();
            settingsNode.Attributes.Append(attr);
            attr = doc.CreateAttribute("_printDescRectW");
            attr.Value = _printDescRect.Width.ToString();
            settingsNode.Attributes.Append(attr);
            attr = doc.CreateAttribute("_printDescRectH");
            attr.Value = _printDescRect.Height.ToString();
            settingsNode.Attributes.Append(attr);

            attr = doc.CreateAttribute("_printLogoRectX");
            attr.Value = _printLogoRect.X.ToString();
            settingsNode.Attributes.Append(attr);
            attr = doc.CreateAttribute("_printLogoRectY");
            attr.Value = _printLogoRect.Y.ToString();
            settingsNode.Attributes.Append(attr);
            attr = doc.CreateAttribute("_printLogoRectW");
            attr.Value = _printLogoRect.Width.ToString();
            settingsNode.Attributes.Append(attr);
            attr = doc.CreateAttribute("_printLogoRectH");
            attr.Value = _printLogoRect.Height.ToString();
            settingsNode.Attributes.Append(attr);

            for (int i = 0; i < _listMask.Count; i++)
            {
                Mask m = _listMask[i];
                XmlNode maskNode = doc.CreateNode(XmlNodeType.Element, "MaskPart", null);
                m.PropertiesToNode(doc, maskNode);
                settingsNode.AppendChild(maskNode);
            }
            doc.AppendChild(settingsNode);

            XmlNode fabricsNode = doc.CreateNode(XmlNodeType.Element, "Fabrics", null);
            // Every fabric in the table is written, including entries GetFabricLevels or
            // SelectFabric added only because an unknown name was asked for.
            foreach (KeyValuePair<string, LevelValues> pair in _dicFabricLevels)
            {
                XmlNode childNode = doc.CreateNode(XmlNodeType.Element, "Fabric", null);
                attr = doc.CreateAttribute("Name");
                attr.Value = pair.Key;
                childNode.Attributes.Append(attr);
                attr = doc.CreateAttribute("inputBlack");
                attr.Value = pair.Value.InputBlack.ToString();
                childNode.Attributes.Append(attr);
                attr = doc.CreateAttribute("inputGray");
                attr.Value = pair.Value.InputGray.ToString();
                childNode.Attributes.Append(attr);
                attr = doc.CreateAttribute("inputWhite");
                attr.Value = pair.Value.InputWhite.ToString();
                childNode.Attributes.Append(attr);
                attr = doc.CreateAttribute("outputBlack");
                attr.Value = pair.Value.OutputBlack.ToString();
                childNode.Attributes.Append(attr);
                attr = doc.CreateAttribute("outputWhite");
                attr.Value = pair.Value.OutputWhite.ToString();
                childNode.Attributes.Append(attr);
                fabricsNode.AppendChild(childNode);
            }
            settingsNode.AppendChild(fabricsNode);
            doc.Save(_maskDir + "\\config.xml");
        }

        public System.Drawing.Size ProcessSize 
        {
            get{ return _bm00.Size; }
            // Rejects sizes outside 1 to 10000 in either dimension, passes the size to every part,
            // and reloads the base from its file at that size. Only then does it re-apply each
            // part's fabric levels, because BitmapGlossy is the base bitmap and must be the new
            // one.
            set
            {
                System.Drawing.Size sz = value;
                if(sz.Width<1 || sz.Width>10000 || sz.Height<1 || sz.Height>10000)
                    throw new Exception("ProcessSize : " + WearDesign.Properties.lang.paintSizeInvalid);
                if (_listMask == null)
                    throw new Exception("ProcessSize : " + WearDesign.Properties.lang.listMaskNull);
                sz = GarroDex.MiracleUtility.ComputeSize(value, sz);
                for (int i = 0; i < _listMask.Count; i++)
                    _listMask[i].ProcessSize = sz;
                _bm00 = Mask.LoadBitmap(new FileInfo(_bm00Path), sz);
                for (int i = 0; i < _listMask.Count; i++)
                    _listMask[i].SetGlossyLevels(_listMask[i].FabricName, GetFabricLevels(_listMask[i].FabricName), BitmapGlossy);
                
            }
        }
        /// <summary>
        /// Returns the stored values, creating a default entry for an unknown name just as
        /// GetFabricLevels does.
        /// </summary>
        public double[] GetFabricLevelsArray(string fabricName)
        {
            LevelValues lv = GetFabricLevels(fabricName);
            return lv.Values;
        }
        /// <summary>
        /// Lists table names in dictionary order; Default is returned only as a fallback when the
        /// table is empty, and it is not added to the table.
        /// </summary>
        public string[] FabricNames
        {
            get
            {
                List<string> r = new List<string>();
                foreach (string s in _dicFabricLevels.Keys)
                    r.Add(s);
                if (r.Count < 1)
                    r.Add("Default");
                return r.ToArray();
            }
        }
        /// <summary>
        /// A name not in the table gets default level values added first; a negative index applies
        /// the fabric to every part.
        /// </summary>
        public void SelectFabric(int index, string fabricName)
        {
            if (fabricName == null)
            {
                LanmeNia.MiracleObject.AddLog(ToString() + "SelectFabric param null!");
                return;
            }
            if (!_dicFabricLevels.ContainsKey(fabricName))
                _dicFabricLevels.Add(fabricName, new LevelValues());
            if (index >= 0)
                _listMask[index].SetGlossyLevels(fabricName, _dicFabricLevels[fabricName], BitmapGlossy);
            else
                for (int i = 0; i < _listMask.Count; i++)
                    _listMask[i].SetGlossyLevels(fabricName, _dicFabricLevels[fabricName], BitmapGlossy);
        }
        /// <summary>
        /// A null name returns a new default object that is not stored. An unknown name is added
        /// with default values, so reading has the side effect of growing the table.
        /// </summary>
        public LevelValues GetFabricLevels(string fabricName)
        {
            if (fabricName == null)
                return new LevelValues();
            if (!_dicFabricLevels.ContainsKey(fabricName))
                _dicFabricLevels.Add(fabricName, new LevelValues());
            return _dicFabricLevels[fabricName];
        }
        /// <summary>
        /// The levels object is stored by reference, replacing any earlier one, and only parts
        /// currently set to that fabric are updated.
        /// </summary>
        public void ChangeLevels(string fabricName, LevelValues levels)
        {
            if (fabricName == null || levels == null)
                return;
            if (!_dicFabricLevels.ContainsKey(fabricName))
                _dicFabricLevels.Add(fabricName, levels);
            else
                _dicFabricLevels[fabricName] = levels;
            for (int i = 0; i < _listMask.Count; i++)
            {
                if (_listMask[i].FabricName == fabricName)
                    _listMask[i].SetGlossyLevels(fabricName, _dicFabricLevels[fabricName], BitmapGlossy);
            }
        }
        
        /// <summary>
        /// Moves the same levels object to the new key and renames matching parts without
        /// re-applying levels, since the values are unchanged. Nothing happens for an unknown or
        /// unchanged old name; a new name already in the table makes Add throw before anything is
        /// removed.
        /// </summary>
        public void ChangeFabricName(string oldName, string newName)
        {
            if (_dicFabricLevels.ContainsKey(oldName))
            {
                if (oldName == newName)
                    return;
                _dicFabricLevels.Add(newName, _dicFabricLevels[oldName]);
                _dicFabricLevels.Remove(oldName);
                for (int i = 0; i < _listMask.Count; i++)
                    if (_listMask[i].FabricName == oldName)
                        _listMask[i].FabricName = newName;
            }
        }
        /// <summary>
        /// Default cannot be removed. Parts using the removed fabric switch to Default, which
        /// GetFabricLevels creates if the table lacks it; an unknown name changes nothing.
        /// </summary>
        public void RemoveFabric(string name)
        {
            if (name == "Default")
                return;
            if (_dicFabricLevels.ContainsKey(name))
            {
                _dicFabricLevels.Remove(name);
                for (int i = 0; i < _listMask.Count; i++)
                    if (_listMask[i].FabricName == name)
                        _listMask[i].SetGlossyLevels("Default", GetFabricLevels("Default"), BitmapGlossy);
            }
        }
        /// <summary>
        /// A negative index asks for the name shared by all parts: with fabrics A, A, A it returns
        /// A, and with A, A, B it returns null.
        /// </summary>
        public string GetFabricName(int index)
        {
            if (index >= 0)
                return _listMask[index].FabricName;
            for (int i = 1; i < _listMask.Count; i++)
                if (_listMask[i].FabricName != _listMask[0].FabricName)
                    return null;
            return _listMask[0].FabricName;
        }
        /// <summary>
        /// The base bitmap itself, not a copy, is the glossy source every part receives through
        /// SetGlossyLevels.
        /// </summary>
        private Bitmap BitmapGlossy {
            get { return _bm00; }
        }

        /// <summary>
        /// File dialog filter written as description|pattern pairs, three pairs in all.
        /// </summary>
        public string Extentions { get { return "Image Files(*.tif;tiff;*.BMP;*.JPG;*.GIF;*.PNG)|*.tif;*.tiff;*.BMP;*.JPG;*.GIF;*.PNG|Dtp70 Color File(*.txt)|*.txt;|All files (*.*)|*.*"; } }

        /// <summary>
        /// Makes a 50 by 50 thumbnail of the base, stretched to that size whatever its proportions,
        /// and tags it with the base file path.
        /// </summary>
        public Util.ListItem ActivateBase(string path)
        {
            Bitmap bm = new Bitmap(_bm00, new System.Drawing.Size(50, 50));
            return new Util.ListItem(_bm00Path, null, 0, Util.BitmapImageFromBitmap(bm));
        }

        /// <summary>
        /// A single-item list holding the base thumbnail, rebuilt on each read.
        /// </summary>
        public List<Util.ListItem> InitialItems
        {
            get { return new List<Util.ListItem> { ActivateBase(_bm00Path) }; }
        }

        public List<Util.ListItem> ImageList(string path)
        {
            List<Util.ListItem> ret = null;
            ret = new List<Util.ListItem>();
            for (int i=0; i<_listMask.Count; i++)
                ret.Add(new Util.ListItem(_listMask[i].FileID, null, 0, _listMask[i]._previewImg));
            return ret;
        }

        public int MaskCount { get { return _listMask.Count; } }
        /// <summary>
        /// Prefixes the part's description with its index and two spaces, so part 3 reads "3  "
        /// followed by its text; an out-of-range index gives an empty string.
        /// </summary>
        public string GetDescriptionString(int index)
        {
            if (index < 0 || index >= _listMask.Count)
                return "";
            return (index.ToString() + "  " + _listMask[index].DescriptionString);
        }
        /// <summary>
        /// Refreshes only parts whose parameters point at the given path, so a change to one source
        /// image reaches every part using it and no other.
        /// </summary>
        public void SoterRefresh(string path)
        {
            if (_listMask == null)
                return;
            for (int i = 0; i < _listMask.Count; i++)
                if (_listMask[i].Parameters.Path == path)
                    _listMask[i].SoterRefresh();
        }
        /// <summary>
        /// Report and scale values live in the static image server on Mask, shared by all parts and
        /// keyed by path; each setter here refreshes the affected parts afterwards.
        /// </summary>
        public float GetReport(string path)
        {
            return Mask._imgServer.GetReport(path);
        }
        public void SetReport(string path, float val)
        {
            Mask._imgServer.SetReport(path, val);
            SoterRefresh(path);
        }
        /// <summary>
        /// Every part's process type is set again to its current value before the parts using this
        /// path are refreshed.
        /// </summary>
        public void SetScale(string path, float val)
        {
            Mask._imgServer.SetScale(path, val);
            for (int i = 0; i < _listMask.Count; i++)
                SetProcessType(i, GetProcessType(i));
            SoterRefresh(path);
        }
        public float GetScale(string path)
        {
            return Mask._imgServer.GetScale(path);
        }
        public bool IsReportVertical(string path)
        {
            return Mask._imgServer.IsReportVertical(path);
        }
        public void SetReportVertical(string path, bool vert)
        {
            Mask._imgServer.SetReportVertical(path, vert);
            SoterRefresh(path);
        }
        /// <summary>
        /// An out-of-range index gives null rather than an empty array.
        /// </summary>
        public GarroDex.FileImageReader.NamedColorref[] GetNamedColors(int index)
        {
            if (index < 0 || index >= _listMask.Count)
                return null;
            return _listMask[index].GetNamedColors();
        }


        /// <summary>
        /// Element 0 is a 24-bit RGB copy of the base at the base's resolution, so it has no alpha
        /// channel. Elements 1 onwards are the parts' process bitmaps in list order, making the
        /// length MaskCount plus 1.
        /// </summary>
        public Bitmap[] ProcessBitmaps
        {
            get
            {
                Bitmap[] ret = new Bitmap[_listMask.Count + 1];
                Bitmap bm00 = new Bitmap(_bm00.Width, _bm00.Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                bm00.SetResolution(_bm00.HorizontalResolution, _bm00.VerticalResolution);
                Graphics g = Graphics.FromImage(bm00);
                g.DrawImage(_bm00, Point.Empty);
                g.Dispose();
                ret[0] = bm00;
                int i = 1;
                foreach (Mask m in _listMask)
                {
                    ret[i++] = m.ProcessBitmap;
                }
                return ret;
            }
        }
        
        
        
    }
}
