/*
 * Static helpers for the app's image and list handling: choosing an image format, turning GDI+
 * bitmaps into WPF BitmapImage previews, finding XML nodes, and building preview lists from mask
 * folders and from MIF colorways. LoadListBoxMasks and LoadColorwayList each return a
 * List<ListItem>, with every preview produced by BitmapImageFromBitmap. LoadColorwayList opens a
 * MIF handle, passes it to LoadListBoxColorwaysFromHandle and then releases it with the same key
 * and path. The serializable ListItem struct describes either a plain color or a MIF path plus
 * colorway, and it supports an XML round trip and value equality. Most loaders catch their errors,
 * show a message box and return null; _langCulture must be set before SetLanguage is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Imaging;



using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Xml;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Globalization;
using LanmeNia;

namespace WearDesign
{
    public static class Util
    {
        /// <summary>
        /// Static flag that the ListItem XML constructor sets to false.
        /// </summary>
        private static bool _mifInited;
        /// <summary>
        /// Culture name read by SetLanguage; the CultureInfo constructor throws if it is still null
        /// or is not a known culture name.
        /// </summary>
        public static string _langCulture { get; set; }
        public static void SetLanguage()
        {
            // Switches the culture of the lang resource class, so every later Properties.lang
            // string is looked up in this language.
            WearDesign.Properties.lang.Culture = new System.Globalization.CultureInfo(_langCulture);
        }

        /// <summary>
        /// Paints the whole bitmap white in place; only the Graphics is disposed here, and the
        /// caller keeps ownership of the bitmap.
        /// </summary>
        public static void SetWhite(Bitmap bm)
        {
            Graphics g = Graphics.FromImage(bm);
            g.FillRectangle(Brushes.White, new Rectangle(Point.Empty, bm.Size));
            g.Dispose();
        }
        /// <summary>
        /// The whole string is compared against extension names without a dot, so "png" gives Png,
        /// while "a.png" or ".png" falls to the Jpeg default, as does null.
        /// </summary>
        public static ImageFormat GetImageFormat(string path)
        {
            if (path == null)
                return ImageFormat.Jpeg;

            // A fixed en-US culture is used so that "tif" becomes "TIF"; under a Turkish culture
            // it would become "TİF" and miss its case.
            path = path.ToUpper(CultureInfo.GetCultureInfo("En-US"));
            switch (path)
            {
                case "TIF": return ImageFormat.Tiff;
                case "TIFF": return ImageFormat.Tiff;
                case "JPEG": return ImageFormat.Jpeg;
                case "JPG": return ImageFormat.Jpeg;
                case "PNG": return ImageFormat.Png;
                case "GIF": return ImageFormat.Gif;
                case "BMP": return ImageFormat.Bmp;
                default: return ImageFormat.Jpeg;
            }
        }
        /// <summary>
        /// Encodes the bitmap as PNG into a memory stream, and the BitmapImage then decodes from
        /// that stream. On success the input bitmap is disposed, so the caller must not use it
        /// afterwards. The stream is not closed here and stays referenced as StreamSource. On
        /// failure a message box is shown and the BitmapImage that was created is returned without
        /// a source.
        /// </summary>
        public static BitmapImage BitmapImageFromBitmap(Bitmap bmp)
        {
            BitmapImage ret = new BitmapImage();
            try
            {
                // ImageSource'a dönüstürmek için
                System.IO.MemoryStream stream = new System.IO.MemoryStream();
                bmp.Save(stream, ImageFormat.Png);
                ret.BeginInit();
                ret.StreamSource = stream;
                ret.EndInit(); 
                bmp.Dispose();
            }
            catch (System.Exception e)
            {
                System.Windows.Forms.MessageBox.Show("BitmapImageFromBitmap() = " + e.ToString());
            }
            return ret;
        }
        /// <summary>
        /// Linear scan that returns the first node whose "_fileId" attribute equals id, or null if
        /// there is none. A node without that attribute makes the lookup throw, and the exception
        /// is logged and null is returned, so nodes after it are never checked.
        /// </summary>
        public static XmlNode FindNode(XmlNodeList list, string id)
        {
            if (list == null)
                return null;

            try
            {
                for (int i = 0; i < list.Count; i++)
                {

                    if (list[i].Attributes["_fileId"].Value == id)
                    {
                        return list[i];
                    }
                }
                return null;
            }
            catch (Exception e)
            {
                MiracleObject.AddLog(e.Message);
                return null;
            }
        }


        /// <summary>
        /// Each subfolder of path is scanned for image files whose name contains "00". Each match
        /// is scaled into a new bitmap and added as a ListItem, with the folder's path as Path.
        /// Because that path is non-null, the item gets ProcessType.Mif, and its Name becomes the
        /// folder name. Files that sit directly in path are ignored.
        /// </summary>
        public static List<ListItem> LoadListBoxMasks(string path, Size szPreview)
        {
            try
            {
                List<ListItem> list = new List<ListItem>();
                // An empty path is reported through the outer catch, which shows a message and
                // returns null.
                if (path == null || path == "")
                    throw new Exception("path null!");
                DirectoryInfo diMaskHeads = new DirectoryInfo(path);
                
                DirectoryInfo[] diArr = diMaskHeads.GetDirectories();
                int itemCount = 0;
                foreach (DirectoryInfo dri in diArr)
                {
                    FileInfo[] fileList = dri.GetFiles();
                    // This try covers one folder only: a bad file skips the rest of that folder,
                    // but the loop goes on with the next folder.
                    try
                    {
                        foreach (FileInfo fi in fileList)
                            if (fi.Extension.ToLower() == ".jpg" || fi.Extension.ToLower() == ".bmp" || fi.Extension.ToLower() == ".tif" ||
                                fi.Extension.ToLower() == ".tiff" || fi.Extension.ToLower() == ".gif" || fi.Extension.ToLower() == ".png")
                                if (fi.Name.Contains("00"))
                                {
                                    Bitmap bmOrg = new Bitmap(fi.FullName);
                                    // The empty-list check below relies on this counter rather
                                    // than on list.Count.
                                    itemCount++;
                                    Bitmap bmScaled = new Bitmap(bmOrg, GarroDex.MiracleUtility.ComputeSize(szPreview, bmOrg.Size));
                                    list.Add(new ListItem(
                                        fi.DirectoryName,
                                        null,
                                        0,
                                        BitmapImageFromBitmap(bmScaled)));

                                    bmOrg.Dispose();
                                    bmScaled.Dispose();
                                }
                    }
                    catch { /* giden lemlerde takılıyoruz şimdilik ignore ediliyor */ }
                }

                // If no subfolder yields a matching image, the localized listMaskEmpty message is
                // thrown, and the caller gets null rather than an empty list.
                if (itemCount <= 0)
                    throw new Exception(Properties.lang.listMaskEmpty);

                return list;
            }
            catch (Exception ex)
            {
                MessageBox.Show("LoadListBoxMasks() = " + ex.ToString());
                return null;
            }
        }

        /// <summary>
        /// Accepts only the exact extensions ".mif" or ".MIF", so a mixed-case ".Mif" is rejected.
        /// The file must exist before its colorways are read through a native handle.
        /// </summary>
        public static List<ListItem> LoadColorwayList(string mifPath, System.Drawing.Size szPreview)
        {
            try
            {
                string ext = Path.GetExtension(mifPath);
                if (ext != ".mif" && ext != ".MIF")
                    throw new Exception("LoadColorwayList() : " + WearDesign.Properties.lang.InvalidExtension);

                if (!File.Exists(mifPath))
                    throw new Exception(Properties.lang.InvalidPath);

                int handle = 0;
                // A negative handle means the file could not be opened. DisposeFor below is called
                // with the same key and path to release it.
                handle = Hit.MifManipulator.MifOpener.ActivateFor("----", mifPath);
                if (handle < 0)
                    throw new Exception("LoadColorwayList() : " + Properties.lang.MIFDllNotLoadFile);

                List<ListItem> toret = LoadListBoxColorwaysFromHandle(handle, szPreview);

                Hit.MifManipulator.MifOpener.DisposeFor("----", mifPath);
                return toret;
            }
            catch (Exception ex)
            {
                MessageBox.Show("LoadListBoxColorwaysFromPath() = " + ex.ToString());
                return null;
            }
        }

       
        /// <summary>
        /// Each colorway index is made active in turn, and its name and size are read. A scaled RGB
        /// preview is then rendered straight into a locked bitmap's memory. This method has no
        /// catch, so its exceptions reach the caller; LoadColorwayList catches them. The method
        /// needs unsafe code to be enabled.
        /// </summary>
        public static List<ListItem> LoadListBoxColorwaysFromHandle(int mifHandle, Size szPreview)
        {
            unsafe
            {
                List<ListItem> list = new List<ListItem>();

                if (mifHandle < 0)
                    throw new Exception("LoadListBoxColorwaysFromHandle() : " + Properties.lang.mifHandleLessThanZero);

                int colorwayCount = GarroDex.MifWrapper.mfGetColorwayCount(mifHandle);
                for (int mi = 0; mi < colorwayCount; mi++)
                {
                    // A return of zero is treated as failure to switch colorways, and the whole
                    // load is aborted.
                    if (GarroDex.MifWrapper.mfSetActiveColorway(mifHandle, mi) == 0)
                        throw new Exception("LoadListBoxColorwaysFromHandle() : " + Properties.lang.mfSetActiveColorwayNotChange);

                    // The native call returns a pointer to an ANSI string, which is copied into a
                    // managed string.
                    string name = Marshal.PtrToStringAnsi(GarroDex.MifWrapper.mfGetColorwayName(mifHandle));
                    int clwIndex = mi;

                    // Width and height are read again after each activation rather than once
                    // before the loop.
                    int pw = GarroDex.MifWrapper.mfGetWidth(mifHandle);
                    int ph = GarroDex.MifWrapper.mfGetHeight(mifHandle);

                    Size szPreviewScaled = GarroDex.MiracleUtility.ComputeSize(szPreview, new Size(pw, ph));

                    Rectangle rectOut = new Rectangle(0, 0, szPreviewScaled.Width, szPreviewScaled.Height);
                    Rectangle rectIn = new Rectangle(0, 0, pw, ph);

                    // At 32 bits per pixel each row takes exactly Width*4 bytes, so the locked
                    // memory is a run of whole rows; a width of 120 gives 480-byte rows.
                    Bitmap bm = new Bitmap(szPreviewScaled.Width, szPreviewScaled.Height, PixelFormat.Format32bppRgb);

                    BitmapData targetdata = bm.LockBits(new Rectangle(0, 0, bm.Width, bm.Height), ImageLockMode.ReadWrite, PixelFormat.Format32bppRgb);
                    byte* target = (byte*)targetdata.Scan0;

                    // rectOut is the scaled preview size and rectIn the full source size, so the
                    // native reader writes the whole image at preview size into target.
                    GarroDex.MifWrapper.mfReadRGBRegion(mifHandle, target, rectOut, rectIn, 0);
                    // The bits must be unlocked before the bitmap is encoded;
                    // BitmapImageFromBitmap then disposes bm.
                    bm.UnlockBits(targetdata);
                    // Path is null here, so the four-argument constructor marks the item
                    // ProcessType.Color and keeps its name and index.
                    list.Add(new ListItem(
                        null,
                        name,
                        clwIndex,
                        
                        BitmapImageFromBitmap(bm)));


                }
                return list;
            }
        }

        /// <summary>
        /// The check uses the overloaded ==, so a match follows ListItem.Equals and not
        /// field-for-field identity.
        /// </summary>
        public static bool Contains(List<ListItem> list, ListItem sample)
        {
            if (list == null)
                return false;
            foreach (ListItem item in list)
                if (item == sample)
                    return true;
            return false;
        }

        /// <summary>
        /// The preview is left out of binary serialization and comes back null after deserializing.
        /// </summary>
        [Serializable]
        public struct ListItem
        {
            [NonSerialized]
            private BitmapImage _preview;
            private ProcessType _processType;
            private Color _color;
            private int _clwIndex;
            private string _clwName;
            private string _path;
           
            
            /// <summary>
            /// Sets the equality rule: Color items are matched by Color, and Mif items by Path and
            /// colorway index.
            /// </summary>
            public enum ProcessType
            {
                Mif = 0,
                Color = 1
            }

            /// <summary>
            /// Writes every field except the preview as a string attribute, which the XML
            /// constructor reads back. If _path is null, its ToString throws. The catch then logs
            /// the error, and the attributes already appended stay on the node, but _clwIndex and
            /// _clwName are not written.
            /// </summary>
            public void PropertiesToNode(XmlDocument doc, XmlNode node)
            {
                try
                {
                    XmlAttribute attr;
                    attr = doc.CreateAttribute("_processType");
                    attr.Value = _processType.ToString();
                    node.Attributes.Append(attr);

                    attr = doc.CreateAttribute("_colorR");
                    attr.Value = _color.R.ToString();
                    node.Attributes.Append(attr);

                    attr = doc.CreateAttribute("_colorG");
                    attr.Value = _color.G.ToString();
                    node.Attributes.Append(attr);

                    attr = doc.CreateAttribute("_colorB");
                    attr.Value = _color.B.ToString();
                    node.Attributes.Append(attr);

                    attr = doc.CreateAttribute("_path");
                    attr.Value = _path.ToString();
                    node.Attributes.Append(attr);

                    attr = doc.CreateAttribute("_clwIndex");
                    attr.Value = _clwIndex.ToString();
                    node.Attributes.Append(attr);

                    attr = doc.CreateAttribute("_clwName");
                    attr.Value = _clwName;
                    node.Attributes.Append(attr);
                }
                catch
                {
                    MiracleObject.AddLog("ListItem xml den okunamadı!");
                }
            }
            /// <summary>
            /// Reads the attributes that PropertiesToNode writes, and a missing attribute keeps its
            /// default. Those defaults are gray 111,111,111, an empty path and name, index -1 and
            /// ProcessType Color. Parse errors are not caught here and propagate to the caller.
            /// </summary>
            public ListItem(XmlNode nodeParams)
            {
                if (nodeParams == null)
                    throw new Exception("ListItem(xml) param == null");

                Util._mifInited = false;
                _preview = null;
                _path = "";
                _clwName = "";
                _clwIndex = -1;
                _color = Color.FromArgb(111, 111, 111);
                _processType = ProcessType.Color;

                int clrR = 111;
                int clrG = 111;
                int clrB = 111;

                if (nodeParams.Attributes["_colorR"] != null)
                    clrR = int.Parse(nodeParams.Attributes["_colorR"].Value);
                if (nodeParams.Attributes["_colorG"] != null)
                    clrG = int.Parse(nodeParams.Attributes["_colorG"].Value);
                if (nodeParams.Attributes["_colorB"] != null)
                    clrB = int.Parse(nodeParams.Attributes["_colorB"].Value);
                // Color.FromArgb throws ArgumentException if any component is outside 0 to 255.
                _color = Color.FromArgb(clrR, clrG, clrB);

                if (nodeParams.Attributes["_path"] != null)
                    _path = nodeParams.Attributes["_path"].Value;

                if (nodeParams.Attributes["_clwIndex"] != null)
                    _clwIndex = int.Parse(nodeParams.Attributes["_clwIndex"].Value);

                if (nodeParams.Attributes["_clwName"] != null)
                    _clwName = nodeParams.Attributes["_clwName"].Value;

                if (nodeParams.Attributes["_processType"] != null)
                    _processType = (ProcessType)Enum.Parse(typeof(ProcessType), nodeParams.Attributes["_processType"].Value);
            
                
            }


            /// <summary>
            /// Color items compare only Color. Mif items compare Path with ordinal string equality
            /// and ColorwayIndex, while ColorwayName and the preview are ignored.
            /// System.Drawing.Color equality also compares the known-color name, so Color.Gray and
            /// FromArgb(128,128,128) are not equal.
            /// </summary>
            public override bool Equals(Object Obj)
            {
                if (Obj == null)
                    return false;
                if (!(Obj is ListItem))
                    return false;

                ListItem p2 = (ListItem)Obj;
                if (this._processType != p2._processType)
                    return false;

                if (this._processType == ProcessType.Color)
                    return this.Color == p2.Color;
                else
                    return (this.Path == p2.Path) && (this.ColorwayIndex == p2.ColorwayIndex);
            }

            /// <summary>
            /// Both operators delegate to Equals, which boxes the struct passed as its argument.
            /// </summary>
            public static bool operator !=(ListItem prms1, ListItem prms2)
            {
                return !prms1.Equals(prms2);
            }
            public static bool operator ==(ListItem prms1, ListItem prms2)
            {
                return prms1.Equals(prms2);
            }

            public Util.ListItem.ProcessType _ProcessType
            {
                get { return _processType; }
                set { _processType = value; }
            }

            // prosesType color ise bu olmak zorunda !
            public System.Drawing.Color Color
            {
                get { return _color; }
                set { _color = value; }
            }

            // prosesType mif ise 3 parametre de bunlar olmak zorunda !
            public int ColorwayIndex
            {
                get { return _clwIndex; }
                set { _clwIndex = value; }
            }

            public string ColorwayName
            {
                get { return _clwName; }
                set { _clwName = value; }
            }

            public string Path
            {
                get { return _path; }
                set { _path = value; }
            }
            public BitmapImage Preview
            {
                get { return _preview; }
                set { _preview = value; }
            }
            /// <summary>
            /// With a path, "C:\m\shirt.mif" gives "shirt", and a mask folder "C:\masks\Head01"
            /// gives "Head01"; without a path the colorway name is returned.
            /// </summary>
            public string Name
            {
                get
                {
                    if (Path != null)
                        return System.IO.Path.GetFileNameWithoutExtension( Path);
                    else
                        return ColorwayName;
                }
            }

            /// <summary>
            /// Plain color item; since Path is null, Name falls back to the null ColorwayName.
            /// </summary>
            public ListItem(Color clr)
            {
                _color = clr;
                _processType = ProcessType.Color;
                _preview = null;
                _path = null;
                _clwName = null;
                _clwIndex = -1;
            }
            
            
            /// <summary>
            /// Runs the four-argument constructor first and then replaces its Gray default with
            /// clr.
            /// </summary>
            public ListItem(Color clr, string path, string colorwayName, int colorwayIndex, BitmapImage bitmapImage)
                : this(path, colorwayName, colorwayIndex, bitmapImage)
            {
                _color = clr;
            }


            /// <summary>
            /// ProcessType comes only from path: non-null gives Mif, and null gives Color.
            /// </summary>
            public ListItem(string path, string colorwayName, int colorwayIndex, BitmapImage bitmapImage)
            {
                _path = path;
                _clwName = colorwayName;
                _clwIndex = colorwayIndex;
                _preview = bitmapImage;
                _processType = path != null ? ProcessType.Mif : ProcessType.Color;
                _color = System.Drawing.Color.Gray;
            }
            /// <summary>
            /// Splits a trailing three-digit index from the combined string, so "Blue002" becomes
            /// name "Blue" and index 2. If the last three characters do not parse, the whole string
            /// is kept as the name and the index is 0. A null path gives a Color item.
            /// </summary>
            public ListItem(string path, string colorwayNameAnddIndexStr, BitmapImage bitmapImage)
            {
                _path = path;
                if (path != null)
                {
                    if (colorwayNameAnddIndexStr != null)
                    {
                        string str = colorwayNameAnddIndexStr;
                        int clw;
                        if (!TryGetPathAndColorway(ref str, out clw))
                            clw = 0;
                        _clwName = str;
                        _clwIndex = clw;
                    }
                    else
                    {
                        _clwIndex = -1;
                        _clwName = null;
                    }

                    _processType = ProcessType.Mif;
                }
                else
                {
                    _clwName = null;
                    _clwIndex = -1;
                    _processType = ProcessType.Color;
                }
                _color = System.Drawing.Color.Gray;
                _preview = bitmapImage;
            }
            /// <summary>
            /// For example, path "a\shirt.mif", name "Blue" and index 2 give "shirt -&gt;
            /// Blue-&gt;2", while a plain color item gives "".
            /// </summary>
            public override string ToString()
            {
                string ret = "";
                if (Path != null)
                    ret += this.Name;
                if (ColorwayName != null)
                    ret += ( " -> " + ColorwayName + "->" + ColorwayIndex);
                return ret;
            }
            /// <summary>
            /// Color items show Color.ToString, such as "Color [Red]". Mif items show Name, and
            /// also append the colorway name when the extension contains a lowercase "mif", which
            /// ".MIF" does not.
            /// </summary>
            public string Descriptioner
            {
                get
                {
                    if (_processType == ProcessType.Color)
                        return _color.ToString();
                    string ret;
                    ret = Name;
                    string extenson = System.IO.Path.GetExtension(Path);
                    if (extenson.Contains("mif"))
                        ret += ("  " + _clwName);
                    return ret;
                }
            }

            /// <summary>
            /// Parses the last three characters, so "Red012" gives 12 and true, and anything
            /// shorter than three characters gives false. int.TryParse allows a sign, so "x-12"
            /// gives -12.
            /// </summary>
            public static bool TryGetColorway(string s, out int clw)
            {
                clw = 0;
                try
                {
                    if (s == null)
                        return false;
                    if (s.Length < 3)
                        return false;
                    s = s.Substring(s.Length - 3);
                    return int.TryParse(s, out clw);
                }
                catch
                {
                    return false;
                }
            }
            /// <summary>
            /// Works like TryGetColorway, but on success it also cuts the three digits off s; on
            /// failure s is left unchanged.
            /// </summary>
            public static bool TryGetPathAndColorway(ref string s, out int clw)
            {
                clw = 0;
                try
                {
                    if (s == null)
                        return false;
                    if (s.Length < 3)
                        return false;
                    string colStr = s.Substring(s.Length - 3);
                    if (!int.TryParse(colStr, out clw))
                        return false;
                    s = s.Substring(0, s.Length - 3);
                    return true;
                }
                catch
                {
                    return false;
                }
            }
        }
    }
}
