/*
 * Wraps a multi-colorway image file, read through a native handle, as an image item that can be
 * scaled, colour-transformed and serialized. The constructor opens the file through the nested
 * MifOpener, which keeps one native handle per path and a list of ids using it; the handle is
 * released when the last id is removed. It then reads each channel's colour data into
 * _extNamedColorrefs and builds a thumbnail at one sixteenth of the size. ReadLine serves pixel
 * rows to a DeviceContext, drawing from the thumbnail while the item is inactive and zoomed out
 * far enough, and otherwise from the native handle. Every read that selects a colorway on a handle
 * first locks MifWrapper.lockObject, so reads from different threads cannot swap its colorway
 * between the select and the read.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;
using System.IO;

namespace Hit
{
    using Hit.LCMS;
    using LanmeNia;
    using GarroDex;
    using BaseUtility;
    using ColorBase;
    
    #region MifManipulator
    [Serializable()]
    public partial class MifManipulator : MDataManipulator, IDisposable, ICloneable
    {
        /// <summary>
        /// Colorway index used by every read; kept when the object is serialized.
        /// </summary>
        private Int32 _colorway = 0;
        /// <summary>
        /// Not serialized, so a deserialized object starts inactive and has to go through
        /// ActivateFor, or the activation in ReadLine, before it reads from the native handle.
        /// </summary>
        [NonSerialized()]
        private bool _isActive = false;

        /// <summary>
        /// Thumbnail at one sixteenth of the data size; ReadLine draws from it while the item is
        /// inactive. It is serialized with the object and shared with clones.
        /// </summary>
        private Image _thumb = null;

        /// <summary>
        /// Native handle from MifOpener; not serialized and obtained again on activation.
        /// </summary>
        [NonSerialized()]
        private Int32 _mif = -1;

        /// <summary>
        /// Data size kept through serialization so OnDeserializedMethod can rebuild the
        /// DummyMifData that holds it.
        /// </summary>
        private Size _szDataForSerialization = Size.Empty;
        protected MifManipulator() : base() { }

        #region MifManipulator Properties
        /// <summary>
        /// Index of the colorway used for channel info and line reads.
        /// </summary>
        public int Colorway 
        {
            get
            {
                return _colorway;
            }
            set
            {
                // A negative value is ignored without error and the old colorway stays.
                if (value < 0)
                    return;
                _colorway = value;

            }
        }

        /// <summary>
        /// Asks the native handle directly and takes no lock, so it needs a valid _mif.
        /// </summary>
        public int ColorwayCount
        {
            get
            {
                return MifWrapper.mfGetColorwayCount(_mif);
            }
        }
        #endregion

        #region MifManipulator Methods

        /// <summary>
        /// Renders one colorway into a new bitmap of the size ComputeSize returns for szPreview and
        /// the data size. It leaves the handle on colorway clw afterwards; ReadLine and the
        /// channel-info getter each select their own colorway before reading, so they are not
        /// affected.
        /// </summary>
        public unsafe Bitmap GetColorwayThumb(Int32 clw, Size szPreview)
        {
            // The colorway select and the pixel read have to run as one step on the shared handle.
            lock (MifWrapper.lockObject)
            {
            if (MifWrapper.mfSetActiveColorway(_mif, clw) == 0)
                throw new Exception("LoadListBoxColorwaysFromHandle() :  mif yüklenemedi!");


            // Width and height are taken after the colorway select, from the same handle.
            Int32 w = MifWrapper.mfGetWidth(_mif);
            Int32 h = MifWrapper.mfGetHeight(_mif);

            Size sz = MiracleUtility.ComputeSize(szPreview, new Size(w, h));

            Rectangle rcDest = new Rectangle(0, 0, sz.Width, sz.Height);
            Rectangle rcSrc = new Rectangle(0, 0, w, h);

            Bitmap bmp = new Bitmap(sz.Width, sz.Height, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
            System.Drawing.Imaging.BitmapData data = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format32bppRgb);

            // The native call writes straight into the locked bitmap bits; Format32bppRgb keeps
            // four bytes per pixel.
            byte* p = (byte*)data.Scan0;
            MifWrapper.mfReadRGBRegion(_mif, p, rcDest, rcSrc, 0);
            bmp.UnlockBits(data);

            return bmp;
            }
        }

        /// <summary>
        /// Clones mS and moves the copy to another colorway. If the colorway is unchanged, the
        /// clone keeps the shared thumbnail and channel info. Otherwise both are cleared, so the
        /// thumbnail is rebuilt on first use and the channel info is read again through
        /// _ExtNamedColorrefs.
        /// </summary>
        public static MifManipulator Factorty(MifManipulator mS, int colorway)
        {
            if (mS == null)
                throw new MiracleException("MifMnp.Factory() param == null");
            MifManipulator mif = (MifManipulator)mS.Clone();
            if (colorway == mif._colorway)
                return mif;
            mif._colorway = colorway;
            mif._thumb = null;
            mif._extNamedColorrefs = null;
            return mif;
        }

        /// <summary>
        /// Builds a thumbnail for every colorway of this item's handle.
        /// </summary>
        public Dictionary<string, Image> GetThumbnails(Size sz)
        {
            return ColorwaysImagesFromHandle(_mif, sz);
        }

        #region Statik Methodlar
        /// <summary>
        /// Returns one bitmap per colorway, keyed by the colorway name followed by its index as
        /// three digits. For example, colorway 2 named "Red" gives "Red002", so two colorways with
        /// the same name still get distinct keys. If the handle has no colorways the dictionary is
        /// empty, and a negative handle throws before any work.
        /// </summary>
        public unsafe static Dictionary<string, Image> ColorwaysImagesFromHandle(int mifHandle, Size szPreview)
        {
            Dictionary<string, Image> list = new Dictionary<string, Image>();

            if (mifHandle < 0)
                throw new Exception("LoadListBoxColorwaysFromHandle() :  mifHandle is invalid!");

            // The count is read before the lock; the lock then covers the whole loop, so no other
            // locked reader can change the colorway until every bitmap is done.
            Int32 count = MifWrapper.mfGetColorwayCount(mifHandle);

            lock (MifWrapper.lockObject)
            for (int clw = 0; clw < count; clw++)
            {
                // A zero result from the colorway select is treated as failure and stops the whole
                // enumeration.
                if (MifWrapper.mfSetActiveColorway(mifHandle, clw) == 0)
                    throw new Exception("LoadListBoxColorwaysFromHandle() :  mif yüklenemedi!");

                string colorwayName = Marshal.PtrToStringAnsi(MifWrapper.mfGetColorwayName(mifHandle));
                colorwayName += clw.ToString("000");
                int w = MifWrapper.mfGetWidth(mifHandle);
                int h = MifWrapper.mfGetHeight(mifHandle);

                Size sz = MiracleUtility.ComputeSize(szPreview, new Size(w, h));

                Rectangle rcDest = new Rectangle(0, 0, sz.Width, sz.Height);
                Rectangle rcSrc = new Rectangle(0, 0, w, h);


                Bitmap bmp = new Bitmap(sz.Width, sz.Height, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
                System.Drawing.Imaging.BitmapData data = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format32bppRgb);

                byte* p = (byte*)data.Scan0;
                MifWrapper.mfReadRGBRegion(mifHandle, p, rcDest, rcSrc, 0);
                bmp.UnlockBits(data);

                list.Add(colorwayName, bmp);

            }
            return list;
        }
        #endregion

        /// <summary>
        /// Mif manipulator in okuduğu dosyanın olduğu path.
        /// </summary>
        public string Path
        {
            // Path of the source file, set once by the constructor and used as the MifOpener key.
            get { return _path; }
        }

        #region Überschrieben
        /// <summary>
        /// Channel colour list for the current colorway. Each get reads it again from the native
        /// handle. The result has one entry per channel plus a final background entry.
        /// </summary>
        public override FileImageReader.NamedColorref[] _ExtNamedColorrefs
        {
            get
            {
                // Locks this object first and then the wrapper lock, the same order ReadLine uses.
                lock (this)
                lock (MifWrapper.lockObject)
                {
                    // Records whether the item was already active; if not, the handle is opened
                    // only for this read and released afterwards.
                    bool temp_notDisposed = _isActive;
                    // A fresh GUID id keeps this temporary use apart from the object's own _guid
                    // registration, so releasing it cannot drop the item's lasting registration.
                    string enumval = Guid.NewGuid().ToString();

                    try
                    {
                        // aktivasyon gerekli fiilen
                        if (!temp_notDisposed)
                            _mif = MifOpener.ActivateFor(enumval, _path);

                        // The colorway must be selected before the per-channel queries, because
                        // they read the handle's current colorway.
                        MifWrapper.mfSetActiveColorway(_mif, _colorway);

                        // One extra slot for the background. For example, 3 channels give 4
                        // entries: indices 0 to 2 are channels and index 3 is the background.
                        Int32 chCount = 1 + MifWrapper.mfGetChannelCount(_mif);

                        _extNamedColorrefs = new FileImageReader.NamedColorref[chCount];

                        for (int idx = 0; idx < chCount; idx++)
                        {
                            Int32 opacity = -1;
                            Int32 press = -1;
                            String ss = "";
                            // Default white; every branch below overwrites it.
                            UInt32 rgb = 0xffffff;

                            if (idx == chCount - 1)
                            {
                                // Back color
                                rgb = MifWrapper.mfGetBackgroundColor(_mif);
                            }
                            else
                            {
                                opacity = MifWrapper.mfGetChannelOpacity(_mif, idx);
                                press = MifWrapper.mfGetChannelPress(_mif, idx);

                                // The pointer from mfGetChannelTramSet is read only when
                                // mfIsSimulationEnable reports a positive value; a zero pointer
                                // leaves the string empty.
                                if (MifWrapper.mfIsSimulationEnable(_mif) > 0)
                                {
                                    IntPtr ptr = MifWrapper.mfGetChannelTramSet(_mif, idx);
                                    if (ptr == (IntPtr)0)
                                    {
                                        ss = "";
                                    }
                                    else
                                    {
                                        ss = Marshal.PtrToStringAnsi(ptr);

                                    }

                                }
                                rgb = MifWrapper.mfGetChannelColorRGB(_mif, idx);
                                
                            }

                            // A non-zero top byte in the native value marks the colour as not RGB.
                            bool isRGB = true;
                            if ((rgb & 0xff000000) != 0)
                                isRGB = false;

                            // Swaps the low and high colour bytes and forces the top byte to 0xff.
                            // For example, 0x00112233 becomes 0xff332211, and 0x01112233 becomes
                            // the same value but with isRGB false.
                            rgb = 0xff000000 | ((rgb & 0x00ff0000) >> 16) | ((rgb & 0x000000ff) << 16) | ((rgb & 0x0000ff00));

                            string chName = "BackGround";
                            if (idx != chCount - 1)
                            {
                                // A failed name lookup is only logged, and the channel keeps the
                                // default name "BackGround". Names that are read get a " \ "
                                // suffix.
                                try
                                {
                                    IntPtr ptrChName = MifWrapper.mfGetChannelName(_mif, idx);

                                    if (ptrChName == (IntPtr)0)
                                        throw new Exception("null döndü!");
                                    chName = Marshal.PtrToStringAnsi(ptrChName) + " \\ ";
                                }
                                catch
                                {
                                    MiracleObject.AddLog("Ex !!!!!!!!!!11");
                                }
                                if (chName == null)
                                    MiracleObject.AddLog("ChName null döndü!");

                            }
                            _extNamedColorrefs[idx] = new FileImageReader.NamedColorref(chName, rgb, isRGB, opacity, press, ss);
                        }
                        // A temporary activation is released with the same id it was opened with.
                        if (!temp_notDisposed)
                        {
                            MifOpener.DisposeFor(enumval, _path);
                        }
                    }
                    catch (Exception ex)
                    {
                        MiracleObject.AddErr("_extNamedColorrefs == null'dı. Tekrar oluşturmak (okumak) isterken hata oldu!", ex.Message);
                        if (!temp_notDisposed)
                        {
                            MifOpener.DisposeFor(enumval, _path);
                        }
                    }
                    return _extNamedColorrefs;
                }
            }

            set
            {
                // The setter stores the value, but the getter rebuilds the array on every read, so
                // a stored value is overwritten on the next get.
                _extNamedColorrefs = value;
            }

        }

        #endregion

        /// <summary>
        /// Opens the file with handle -1 and colorway 0.
        /// </summary>
        public MifManipulator(string pathMif, PointF pysicalLocation, MDataManipulator parent) : this(-1, 0, pathMif, pysicalLocation, parent) { }

        private DateTime _mifModifiedTime = DateTime.MinValue;    //SERIALIZABLE
        private string _path = "";                                //SERIALIZABLE

        /// <summary>
        /// Checks the path, opens a shared handle through MifOpener under _guid, and sets size,
        /// resolution, default profiles and name from the handle. It then reads the channel info
        /// and the thumbnail. The handle is obtained from MifOpener directly rather than through
        /// ActivateFor, so _isActive stays false and ReadLine can still take its thumbnail path.
        /// </summary>
        public unsafe MifManipulator(Int32 mif, Int32 colorway, string pathMif, PointF pysicalLocation, MDataManipulator parent)
        {

            // Checked before anything else, so a missing file throws before any handle is opened.
            if (!File.Exists(pathMif))
                throw new MiracleException("Dosya yolu geçersiz", " invalid path" + pathMif.ToString());

            base.Parent = parent;

            _pysicalLocationINCH = pysicalLocation;

            string extension = System.IO.Path.GetExtension(pathMif);
            // The test is case-sensitive and only the two spellings shown pass.
            if (!extension.Contains(".mif") && !extension.Contains(".MIF"))
                throw new MiracleException("MifManipulator pathext != mif");

            if (_mifModifiedTime != System.IO.File.GetLastWriteTime(pathMif))
                _mifModifiedTime = System.IO.File.GetLastWriteTime(pathMif);

            _path = pathMif;

            // Registration comes before activation, both under this object's _guid.
            MifOpener.RegisterFor(_guid, pathMif);
            _mif = MifOpener.ActivateFor(_guid, pathMif);

            // A negative handle means the load failed.
            if (_mif < 0)
                throw new MiracleException("Mif dosyası yüklenemedi!", " Loadmif hata döndü!");

                       

            this._colorway = colorway;
            // A negative colorway is clamped to the first one.
            if (_colorway < 0)
                _colorway = 0;


            // DummyMifData rejects a size below 1 in either direction, so an empty image throws
            // here.
            this._data = new DummyMifData(new Size(MifWrapper.mfGetWidth(_mif), MifWrapper.mfGetHeight(_mif)));
            _szDataForSerialization = _data.Size;


            int dpi = MifWrapper.mfGetDPI(_mif);
            // A DPI below 1 falls back to 72, used for both axes.
            if (dpi < 1)
                dpi = 72;

            _dataResolution = new SizeF(dpi, dpi);
            _dataScale = new SizeF(1, 1);

            // A failed profile lookup is ignored and leaves the profile handles as they were.
            try
            {
                _hInProfileIcc = ProfileApplicator.MDefaultProfiles.GetDefaultProfile(FileImageReader.PixelDescription.GetLcmsType(_data.PxDesc.MirPxFormat, false), true, false);
                _hInProfileMcm = ProfileApplicator.MDefaultProfiles.GetDefaultProfile(FileImageReader.PixelDescription.GetLcmsType(_data.PxDesc.MirPxFormat, false), true, true);
            }
            catch
            {
            }
            

            IntPtr ptrColorwayName = MifWrapper.mfGetColorwayName(_mif);


            if (ptrColorwayName == IntPtr.Zero)
                throw new Exception("null döndü!");
           
            string colorwayName = Marshal.PtrToStringAnsi(ptrColorwayName);


            // For example, "fabric.mif" with colorway "Blue" gives the name "fabric -> Blue".
            this._name = System.IO.Path.GetFileNameWithoutExtension(pathMif) + " -> " + colorwayName;

            //////////////////////////////////////////////////////////
            /// EXTENDED INFO
            {
                // Same channel walk as the _ExtNamedColorrefs getter; see there for slot layout
                // and colour packing.
                lock (MifWrapper.lockObject)
                {
                    MifWrapper.mfSetActiveColorway(_mif, _colorway);
                    Int32 chCount = 1 + MifWrapper.mfGetChannelCount(_mif);
                    
                    _extNamedColorrefs = new FileImageReader.NamedColorref[chCount];

                    for (int idx = 0; idx < chCount; idx++)
                    {
                        Int32 opacity = -1;
                        Int32 press = -1;
                        String ss = "";
                        UInt32 rgb = 0xffffff;

                        if (idx == chCount - 1)
                        {
                            // Back color
                            rgb = MifWrapper.mfGetBackgroundColor(_mif);
                        }
                        else
                        {
                            opacity = MifWrapper.mfGetChannelOpacity(_mif, idx);
                            press = MifWrapper.mfGetChannelPress(_mif, idx);

                            if (MifWrapper.mfIsSimulationEnable(_mif) > 0)
                            {
                                IntPtr ptr = MifWrapper.mfGetChannelTramSet(_mif, idx);
                                if (ptr == (IntPtr)0)
                                {
                                    ss = "";
                                }
                                else
                                {
                                    ss = Marshal.PtrToStringAnsi(ptr);

                                }

                            }
                            rgb = MifWrapper.mfGetChannelColorRGB(_mif, idx);
                            
                        }

                        bool isRGB = true;
                        if ((rgb & 0xff000000) != 0)
                            isRGB = false;

                        rgb = 0xff000000 | ((rgb & 0x00ff0000) >> 16) | ((rgb & 0x000000ff) << 16) | ((rgb & 0x0000ff00));

                        string chName = "BackGround";
                        if (idx != chCount - 1)
                        {
                            try
                            {
                                IntPtr ptrChName = MifWrapper.mfGetChannelName(_mif, idx);

                                if (ptrChName == (IntPtr)0)
                                    throw new Exception("null döndü!");

                                chName = Marshal.PtrToStringAnsi(ptrChName) + " \\ ";
                            }
                            catch
                            {
                                MiracleObject.AddLog("Ex !!!!!!!!!!11");
                            }

                            if (chName == null)
                                MiracleObject.AddLog("ChName null döndü!");
                        }
                        this._extNamedColorrefs[idx] = new FileImageReader.NamedColorref(chName, rgb, isRGB, opacity, press, ss);
                    }

                    /// refresh thumb
                    Rectangle rcThumbDest = new Rectangle(0, 0, _data.Size.Width / 16, _data.Size.Height / 16);
                    // Integer division can give 0 for an edge under 16 pixels; each edge is raised
                    // to at least 1. For example, a 1000x50 image gives a 62x3 thumbnail and 10x10
                    // gives 1x1.
                    if (rcThumbDest.Width < 1) rcThumbDest.Width = 1;
                    if (rcThumbDest.Height < 1) rcThumbDest.Height = 1;


                    Rectangle rcThumbSrc = new Rectangle(0, 0, _data.Size.Width, _data.Size.Height);
                    if (rcThumbDest.Width >= 1 && rcThumbDest.Height >= 1)
                    {
                        this._thumb = new Bitmap(rcThumbDest.Width, rcThumbDest.Height, System.Drawing.Imaging.PixelFormat.Format32bppRgb);


                        BitmapData data = (this._thumb as Bitmap).LockBits(rcThumbDest,
                                                                             ImageLockMode.WriteOnly,
                                                                             System.Drawing.Imaging.PixelFormat.Format32bppRgb);

                        byte* p = (byte*)data.Scan0.ToPointer();

                        // Bu _mif ile çalıştığı için lock içerisinde
                        if (MifWrapper.mfReadRGBRegion(_mif, p, rcThumbDest, rcThumbSrc, 0, 0) == 0)
                        {
                            // A zero result from the read leaves _thumb null, and the Thumb
                            // property will try again later.
                            MiracleObject.AddLog(_path + "  den thumb yaratılamadı! ReadRegion 0 döndü!");

                            (this._thumb as Bitmap).UnlockBits(data);
                            this._thumb.Dispose();
                            this._thumb = null;
                        }
                        else
                        {
                            (this._thumb as Bitmap).UnlockBits(data);
                        }

                    }
                }
            }

            // Item's extra properties

            SetExtra("ColorwayName", colorwayName);
            // The extras are stored after the rest of the setup succeeds; Clone copies them into
            // each clone.
            SetExtra("CreatedPath", _path.ToString());
            SetExtra("CreatedDateTime", System.DateTime.Now);
            
        }

        /// <summary>
        /// Builds the thumbnail on first use, with the same sizing as the constructor, and keeps
        /// it. It stays null while the read keeps failing, so callers must check for null.
        /// </summary>
        private unsafe Image Thumb
        {
            get 
            {
                if (_thumb == null)
                { 
                    // Thumbnail edges are one sixteenth of the data size, with at least one pixel
                    // per edge.
                    Rectangle rcThumbDest = new Rectangle(0, 0, _data.Size.Width / 16, _data.Size.Height / 16);
                    if (rcThumbDest.Width < 1) rcThumbDest.Width = 1;
                    if (rcThumbDest.Height < 1) rcThumbDest.Height = 1;


                    Rectangle rcThumbSrc = new Rectangle(0, 0, _data.Size.Width, _data.Size.Height);
                    if (rcThumbDest.Width >= 1 && rcThumbDest.Height >= 1)
                    {
                        this._thumb = new Bitmap(rcThumbDest.Width, rcThumbDest.Height, System.Drawing.Imaging.PixelFormat.Format32bppRgb);


                        BitmapData data = (this._thumb as Bitmap).LockBits(rcThumbDest,
                                                                             ImageLockMode.WriteOnly,
                                                                             System.Drawing.Imaging.PixelFormat.Format32bppRgb);

                        byte* p = (byte*)data.Scan0.ToPointer();

                        // The read uses _mif as it stands. The caller, ReadLine, reaches it while
                        // holding this object's lock but not the wrapper lock.
                        if (MifWrapper.mfReadRGBRegion(_mif, p, rcThumbDest, rcThumbSrc, 0, 0) == 0)
                        {
                            MiracleObject.AddLog(_path + "  den thumb yaratılamadı! ReadRegion 0 döndü!");

                            (this._thumb as Bitmap).UnlockBits(data);
                            this._thumb.Dispose();
                            this._thumb = null;
                        }
                        else
                        {
                            (this._thumb as Bitmap).UnlockBits(data);
                        }

                    }
                }

                return _thumb;
            
            }


        }

        /// <summary>
        /// The finalizer goes through the same Dispose, which forwards to the base.
        /// </summary>
        ~MifManipulator()
        {
            Dispose();
        }
        void Dispose()
        {
            base.Dispose();

        }
        /// <summary>
        /// Gives readlines from current mif by colorway.
        /// </summary>
        /// <param name="p">Satır yazılacak pointer</param>
        /// <param name="line">Satırın sorulduğu X veya Y</param>
        /// <param name="x">Satırın başlangıçı</param>
        /// <param name="count">Satırın bitişi</param>
        /// <returns>Pixel count</returns>
        public override unsafe Int32 ReadLine(byte* p, uint line, uint x, uint count, DeviceContext dcm)
        {
            // Serializes reads on one item and matches the lock order of the channel-info getter.
            lock (this)
            {
                DeviceContextBase dcb = dcm.DCBase;

                // ManipulateParams can adjust line, x and count by reference, or veto the read, in
                // which case 0 pixels are returned.
                if (!ManipulateParams(dcb, ref line, ref x, ref count))
                    return 0;

                // Mif Aktive olmamışsa line okumak istendi!
                if (!_active)
                {
                    MiracleObject.AddLog(this, "Manipulator active edilmeden ReadLine istendi");
                    ActivateFor(_guid);
                }
                Int32 writeLen = 0;

                Int32 resizeFactor = 1;

                /// Source rİgion
                Rectangle rcSrc = Rectangle.Empty;

                /// Destination Region
                Rectangle rcDest = Rectangle.Empty;


                
                // x and count are both positions along the row, and count may be less than x for a
                // right-to-left read. In the horizontal case the source is one row of |count - x|
                // + 1 pixels. For example, x = 10 and count = 19 give a width of 10 and writeLen
                // 40. With a view scale of 0.5, rcDest starts at 20 with width 20, so resizeFactor
                // is 2.
                if (!IsVertical)
                {

                    if (x <= count)
                    {
                        rcSrc = new Rectangle(0, 0, (Int32)count + 1 - (Int32)x, 1);

                        rcDest = new Rectangle((Int32)((float)x / dcb._viewScale.Width),
                                               (Int32)((float)line / dcb._viewScale.Height),
                                               (Int32)(rcSrc.Width / dcb._viewScale.Width),
                                               (Int32)(rcSrc.Height / dcb._viewScale.Height));
                        if (rcDest.Height < 1)
                            rcDest.Height = 1;

                        if (rcDest.Width < 1)
                            rcDest.Width = 1;

                    }
                    else
                    {
                        // For a reversed read the span starts at count, the lower position, and is
                        // flipped after the read.
                        rcSrc = new Rectangle(0, 0, (Int32)x + 1 - (Int32)count, 1);

                        rcDest = new Rectangle((Int32)((float)count / dcb._viewScale.Width),
                                               (Int32)((float)line / dcb._viewScale.Height),
                                               (Int32)(rcSrc.Width / dcb._viewScale.Width),
                                               (Int32)(rcSrc.Height / dcb._viewScale.Height));
                        if (rcDest.Height < 1)
                            rcDest.Height = 1;

                        if (rcDest.Width < 1)
                            rcDest.Width = 1;
                    }

                    writeLen = rcSrc.Width * 4;
                    // Integer ratio of destination to source length; at 16 or more the thumbnail
                    // has enough detail to serve the row.
                    resizeFactor = rcDest.Width / rcSrc.Width;
                }

                else
                {
                    // The vertical case works the same way, with the span along the column and
                    // line as the fixed coordinate.
                    if (x <= count)
                    {
                        rcSrc = new Rectangle(0, 0, 1, (Int32)count + 1 - (Int32)x);
                        rcDest = new Rectangle((Int32)((float)line / dcb._viewScale.Height),
                                               (Int32)((float)x / dcb._viewScale.Width),
                                               (Int32)(rcSrc.Width / dcb._viewScale.Width),
                                               (Int32)(rcSrc.Height / dcb._viewScale.Height));
                        if (rcDest.Height < 1)
                            rcDest.Height = 1;

                        if (rcDest.Width < 1)
                            rcDest.Width = 1;
                    }
                    else  // mif vert read
                    {
                        rcSrc = new Rectangle(0, 0, 1, (Int32)x + 1 - (Int32)count);
                        rcDest = new Rectangle((Int32)((float)line / dcb._viewScale.Width),
                                               (Int32)((float)count / dcb._viewScale.Height),
                                               (Int32)(rcSrc.Width / dcb._viewScale.Width),
                                               (Int32)(rcSrc.Height / dcb._viewScale.Height));
                        if (rcDest.Height < 1)
                            rcDest.Height = 1;

                        if (rcDest.Width < 1)
                            rcDest.Width = 1;
                    }
                    writeLen = rcSrc.Height * 4;
                    resizeFactor = rcDest.Height / rcSrc.Height;
                }

                OperationBuffer opbF = null;
                OperationBuffer opbV = null;

                try
                {
                    // Both buffers hold the whole span at 4 bytes per pixel. The second one
                    // receives reversed reads before they are flipped into the first.
                    opbF = MemoryLocker.Lock(rcSrc.Size.Width * rcSrc.Size.Height * 4);
                    opbV = MemoryLocker.Lock(rcSrc.Size.Width * rcSrc.Size.Height * 4);


                    // fixed pins both managed buffers so the native read and the reversal can use
                    // raw pointers.
                    fixed (byte* ptrFreshRead = opbF.m_Buffer, ptrVertRead = opbV.m_Buffer)
                    {
                        byte* pRead = ptrFreshRead;
                        // Reversed spans are read into the second buffer, so the flipped result
                        // can be written into the first.
                        if (x > count)
                            pRead = ptrVertRead;
                       
                       

                        
                        //  Mif deactive ise, ..................................... (System.Drawing.Image) cover kullan.
                        if (!_isActive)
                        {
                            /// Thumb read
                            /// 
                            /// Bu girerse normal readlineI yazar ve çıkar
                            if (this.Thumb != null && resizeFactor >= 16)
                            {
                                // rcDest is in full-data pixels, so dividing by 16 maps it onto
                                // the thumbnail, which is one sixteenth of the size.
                                Rectangle rcThumbSource = new Rectangle(rcDest.X / 16, rcDest.Y / 16, rcDest.Width / 16, rcDest.Height / 16);

                                // A temporary bitmap of the span's size receives the scaled
                                // thumbnail region, giving the same BGRX layout a native read
                                // would produce.
                                Bitmap btemp = new Bitmap(rcSrc.Width, rcSrc.Height, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
                                Graphics gtemp = Graphics.FromImage(btemp);
                                gtemp.DrawImage(_thumb, rcSrc, rcThumbSource, GraphicsUnit.Pixel);


                                System.Drawing.Imaging.BitmapData dTemp = btemp.LockBits(
                                    rcSrc,
                                    ImageLockMode.ReadOnly,
                                    System.Drawing.Imaging.PixelFormat.Format32bppRgb);


                                byte* pPreview = (byte*)dTemp.Scan0.ToPointer();

                                if (x > count)
                                {
                                    // For a reversed span, the pixels are written in reverse order
                                    // into the first buffer, and the transform then reads from
                                    // there.
                                    MiracleUtility.IntArrayReverse((int*)ptrFreshRead, (int*)pPreview, writeLen / 4);
                                    pPreview = ptrFreshRead;
                                }


                                // dcm.IsPcsLab chooses the ICC profile; otherwise the Mcm profile
                                // is used.
                                IntPtr hI = dcm.IsPcsLab ? _hInProfileIcc : _hInProfileMcm;

                                dcm.DoTransform(pPreview, p, (uint)writeLen / _data.PxDesc.PixelsStride, "0", hI, LcmsWrapper.TYPE_BGRA_8, _intendType);

                                btemp.UnlockBits(dTemp);


                                gtemp.Dispose();
                                btemp.Dispose();

                                MemoryLocker.Unlock(opbF);
                                MemoryLocker.Unlock(opbV);
                                int addDataPixel = dcm.PixelStride;

                                // The pixel count is writeLen divided by the data's PixelsStride,
                                // multiplied by the device context's PixelStride. Both exits
                                // return it the same way.
                                return ((Int32)writeLen / _data.PxDesc.PixelsStride) * addDataPixel;


                            }


                            /// If the thumb is null which means we are unable to get thumb activate
                            _mif = MifOpener.ActivateFor(_guid, _path);
                            _isActive = true;
                        }


                        lock (MifWrapper.lockObject)
                        {
                            // The colorway must be selected again inside the lock, because other
                            // readers of the same shared handle may have switched it.
                            MifWrapper.mfSetActiveColorway(_mif, _colorway);


                            /// DÜŞEY YATAY OLAYI mif TARAFTAN HALLEDİLDİ---------------------
                            if (MifWrapper.mfReadRGBRegion(_mif, pRead, rcSrc, rcDest, 0, 0) == 0)
                            {
                                MemoryLocker.Unlock(opbF);
                                MemoryLocker.Unlock(opbV);

                                // Both buffers are released before returning 0 when the native
                                // read fails.
                                return 0;
                            }
                        }

                        if (x > count)
                        {
                            // Flips the reversed span from the second buffer into the first, so
                            // both directions reach the transform from the same buffer.
                            MiracleUtility.IntArrayReverse((int*)ptrFreshRead, (int*)ptrVertRead, writeLen / 4);

                        }
                        

                        IntPtr hInProfile = dcm.IsPcsLab ? _hInProfileIcc : _hInProfileMcm;

                        // Format32bppRgb stores bytes as blue, green, red and one spare, which is
                        // why the input type passed is TYPE_BGRA_8.
                        dcm.DoTransform(ptrFreshRead, p, (uint)writeLen / _data.PxDesc.PixelsStride, "0", hInProfile, LcmsWrapper.TYPE_BGRA_8, _intendType);

                        MemoryLocker.Unlock(opbF);
                        MemoryLocker.Unlock(opbV);
                        int addDataPixelF = dcm.PixelStride;
                        return ((Int32)writeLen / _data.PxDesc.PixelsStride ) * addDataPixelF;
                    }

                }
                catch (Exception ex)
                {
                    // Buffers are released before the exception is thrown again, so a failed read
                    // does not keep them locked.
                    MemoryLocker.Unlock(opbF);
                    MemoryLocker.Unlock(opbV);
                    throw ex;
                }
            }
        }
        #endregion

        #region De-Serialization Proccess
        /// <summary>
        /// Builds a shallow copy that shares the data descriptor, thumbnail, profile handles,
        /// native handle and parent. Only the guid is new, made from a fresh GUID string with its
        /// first 10 characters removed, and the clone starts inactive. Extras are copied entry by
        /// entry through SetExtra. Finally the clone is registered under a fixed id.
        /// </summary>
        public override Object Clone()
        {

            MifManipulator mif = new MifManipulator();

            mif._data = this._data;
            mif._szDataForSerialization = this._szDataForSerialization;

            mif._guid = Guid.NewGuid().ToString().Remove(0, 10);
            mif._isActive = false;

            mif._dataResolution = _dataResolution;
            mif._fixWHRatio = _fixWHRatio;
            mif._dataScale = _dataScale;
            mif._description = _description;

            mif._pysicalLocationINCH = _pysicalLocationINCH;

            // Name and description are cloned as strings; all other fields are plain assignments.
            mif._name = (string)this._name.Clone();

            mif._description = (string)this._description.Clone();
            // PARENT BURDA REFERANSLANDI!!!
            mif._parent = _parent;

            mif._repeadFactor = _repeadFactor;
            mif._repeat = _repeat;
            mif._repeatVertical = _repeatVertical;
            mif._reverseHorizontal = _reverseHorizontal;
            mif._reverseVertical = _reverseVertical;
            mif._rotChanged = _rotChanged;
            mif._vertical = _vertical;
            mif._visible = _visible;

            foreach (KeyValuePair<string, object> item in _extra)
                mif.SetExtra(item.Key, item.Value);

            mif._hInProfileIcc = _hInProfileIcc;
            mif._hInProfileMcm = _hInProfileMcm;

            mif._mif = this._mif;
            mif._colorway = this._colorway;
            mif._mifModifiedTime = this._mifModifiedTime;
            mif._path = this._path;

            mif._thumb = this._thumb;
            mif.RegisterFor("----");
            return mif;
        }

        /// <summary>
        /// After deserialization the non-serialized state is rebuilt. A DummyMifData of the saved
        /// size is created; if the size is invalid, the exception is swallowed. Profile handles are
        /// looked up only while they are still zero.
        /// </summary>
        [OnDeserialized()]
        protected internal void OnDeserializedMethod(StreamingContext context)
        {
            try
            {
                _data = new DummyMifData(_szDataForSerialization);
            }
            catch
            {

            }
            ////////////////////////////////////////////
            
            if (_data != null)
            {
                // Unlike the constructor, this lookup passes whether the channel depth is 16 bits.
                if (_hInProfileIcc == IntPtr.Zero)
                    _hInProfileIcc = ProfileApplicator.MDefaultProfiles.GetDefaultProfile(FileImageReader.PixelDescription.GetLcmsType(_data.PxDesc.MirPxFormat, _data.PxDesc.ChannelDepth == 16), true, false);

                if (_hInProfileMcm == IntPtr.Zero)
                    _hInProfileMcm = ProfileApplicator.MDefaultProfiles.GetDefaultProfile(FileImageReader.PixelDescription.GetLcmsType(_data.PxDesc.MirPxFormat, _data.PxDesc.ChannelDepth == 16), true, true);

            }
        }
        #endregion

        #region Serialization Proccess

        #endregion



        /// <summary>
        /// dictionary olayı
        /// </summary>
        public override void RegisterFor(string sID)
        {
            // The base is registered with the caller's sID. The opener is always keyed by this
            // object's _guid and _path, whatever sID is.
            base.RegisterFor(sID);

            lock (this)
            {
                MifOpener.RegisterFor(_guid, _path);
            }
        }

        /// <summary>
        /// Removes this object's _guid from the path's id list; when the list is empty, MifOpener
        /// frees the native handle.
        /// </summary>
        public override void DeletePerminentlyFor(string sID)
        {
            base.DeletePerminentlyFor(sID);

            lock (this)
            {
                MifOpener.DisposeFor(_guid, _path);
            }
            this._isActive = false;

        }

        /// <summary>
        /// Does the same work as DeletePerminentlyFor on this side; the two differ only in the base
        /// call.
        /// </summary>
        public override void DisposeFor(string sID)
        {
            base.DisposeFor(sID);

            lock (this)
            {
                MifOpener.DisposeFor(_guid, _path);
            }
            this._isActive = false;
        }

        /// <summary>
        /// Mif Handle alır burda
        /// </summary>

        public override void ActivateFor(string sID)
        {
            // Gets the shared handle for the path and marks the item active, so ReadLine stops
            // using the thumbnail.
            base.ActivateFor(sID);

            lock (this)
            {
                _mif = MifOpener.ActivateFor(_guid, _path);
            }
            this._isActive = true;
        }

        /// <summary>
        /// The ids are per path, so they include every manipulator that has the same file open, not
        /// only this one.
        /// </summary>
        public override string[] GetRegisterIDs
        {
            get
            {
                string[] str;
                lock (this)
                {
                    str = MifOpener.GetRegisterIDs(_path);
                }
                return str;
            }
        }

        /// <summary>
        /// The count is per path, taken from the same list as GetRegisterIDs.
        /// </summary>
        public override int RegisterCount
        {
            get
            {
                int i;
                lock (this)
                {
                    i = MifOpener.RegisterCount(this._path);
                }
                return i;
            }
        }
        /// <summary>
        /// Calls the method in the class til override.
        /// </summary>
        public unsafe int ReadScaledLine(byte* p, uint line, uint x1, uint x2, bool vert, SizeF scale)
        {
            // Forwards to the base with no change.
            return base.ReadScaledLine(p, line, x1, x2, vert, scale);
        }
        /// <summary>
        /// Calls the method in the clas til override.
        /// </summary>
        public override SizeF GetScaledSizePX(SizeF scale)
        {
            // Forwards to the base with no change.
            return base.GetScaledSizePX(scale);
        }
    }

    #endregion

    public partial class MifManipulator
    {
        #region Mif Opener Methods
        /// <summary>
        /// Shares one native handle per file path among callers identified by string ids. Every
        /// method that touches the table locks lockOb.
        /// </summary>
        public static class MifOpener
        { 
            public static void RegisterFor(string id, string path)
            {


            }

            public static void UnregisterFor(string id, string path)
            {


            }

            /// <summary>
            /// Returns the shared handle and adds sID to the users of that path.
            /// </summary>
            public static Int32 ActivateFor(string sID, string path)
            {
                // Will automaticly make requests as index
                return LoadMifFor(sID, path);
            }

            /// <summary>
            /// Takes id off the path's user list and frees the handle when no user remains.
            /// </summary>
            public static void DisposeFor(string id, string path)
            {
                RemoveMifFor(id, path);
            }

            /// <summary>
            /// Returns a copy of the ids using the path. It returns null, not an empty array, when
            /// the path is unknown or has no ids.
            /// </summary>
            public static string[] GetRegisterIDs(string path)
            {
                string[] s;
                lock (lockOb)
                {
                    if (_listMifRefs == null)
                        _listMifRefs = new List<NamedList>();

                    // The probe holds only the path and is used with IndexOf to find that path's
                    // entry in the list.
                    NamedList o = new NamedList(path, 0);

                    Int32 n = _listMifRefs.IndexOf(o);

                    if (n != -1)
                    {
                        int s1 = _listMifRefs[n].Count;
                        
                        if (s1 < 1)
                        {
                            s = null;
                        }
                        else
                        {
                            s = new string[s1];
                            for (int i = 0; i < s1; i++)
                                s[i] = _listMifRefs[n][i];
                        }
                    }
                    else
                        s = null;
                }
                return s;
            }

            /// <summary>
            /// Number of ids using the path, or 0 for an unknown path.
            /// </summary>
            public static int RegisterCount(string path)
            {
                int s; 

                lock (lockOb)
                {
                    if (_listMifRefs == null)
                        _listMifRefs = new List<NamedList>();

                    NamedList o = new NamedList(path, 0);

                    Int32 n = _listMifRefs.IndexOf(o);

                    if (n != -1)
                        s = _listMifRefs[n].Count;
                    else
                        s = 0;
                }
                return s;
            }

            /// <summary>
            /// Root folder for each file's working directory. A new value is accepted only if the
            /// folder exists or can be created; otherwise the old value is put back and an
            /// exception is thrown.
            /// </summary>
            public static string TempDirPath
            {
                get { return _tempDirPath; }
                set
                {
                    if (value == null)
                        throw new Exception("SetTempDir param == null");

                    string previous = _tempDirPath;
                    _tempDirPath = value;

                    if (!CheckTempDirPath(null))
                    {
                        _tempDirPath = previous;
                        throw new Exception("TempDirPath invalid!");
                    }

                }
            }
            /// <summary>
            /// Makes sure the root folder exists and, if mifName is given, a subfolder named by its
            /// encoded form. Any failure is logged and returns false rather than throwing.
            /// </summary>
            public static bool CheckTempDirPath(string mifName)
            {
                try
                {
                    if (_tempDirPath == null)
                        throw new Exception("temppath == null");

                    if (!Directory.Exists(_tempDirPath))
                        Directory.CreateDirectory(_tempDirPath);

                    if (mifName == null)
                        return true;

                    // The name is encoded so any file name becomes a usable folder name.
                    string tmp = _tempDirPath + "\\" + GetEncodedName(mifName);

                    if (!Directory.Exists(tmp))
                        Directory.CreateDirectory(tmp);


                    return true;
                }
                catch (Exception ex)
                {
                    MiracleObject.AddErr("tempDirPath is invalid!", ex.Message);
                    return false;
                }

            }

            /// <summary>
            /// Copies the UTF-16 code units as raw bytes, two bytes per character; for example,
            /// "ab" gives 4 bytes.
            /// </summary>
            private static byte[] GetBytes(string str)
            {
                byte[] bytes = new byte[str.Length * sizeof(char)];
                Buffer.BlockCopy(str.ToCharArray(), 0, bytes, 0, bytes.Length);
                return bytes;
            }

            private static string GetString(byte[] bytes)
            {
                // Reverses GetBytes; an odd trailing byte has no room in the char array.
                char[] chars = new char[bytes.Length / sizeof(char)];
                Buffer.BlockCopy(bytes, 0, chars, 0, bytes.Length);
                return new string(chars);
            }

            private static string GetEncodedName(string name)
            {
                System.Text.ZBase32Encoder ec = new System.Text.ZBase32Encoder();
                // '=' is replaced by '_' in the folder name, and GetDecodedName swaps it back
                // before decoding.
                return ec.Encode(GetBytes(name)).Replace('=', '_');
            }

            private static string GetDecodedName(string code)
            {
                System.Text.ZBase32Encoder ec = new System.Text.ZBase32Encoder();
                return GetString(ec.Decode(code.Replace('_', '=')));

            }
            /// <summary>
            /// Deletes the file's working folder, including its contents. A null name is ignored,
            /// and errors are logged without being thrown.
            /// </summary>
            public static void DeleteFromTemp(string fileName)
            {
                if (fileName == null)
                    return;
                try
                {
                    if (!CheckTempDirPath(null))
                        return;

                    string mifTmp = GetMifFileTempPath(fileName);

                    if (Directory.Exists(mifTmp))
                        Directory.Delete(mifTmp, true);

                }
                catch (Exception ex)
                {
                    MiracleObject.AddErr("tempDirPath is invalid!", ex.Message);
                }

            }

            /// <summary>
            /// Uses only the file name without its extension, the same name CheckTempDirPath gets
            /// from LoadMifFor, so the folder created there is the one passed to the loader.
            /// </summary>
            private static string GetMifFileTempPath(string mifPathOrName)
            {

                string name = System.IO.Path.GetFileNameWithoutExtension(mifPathOrName);

                name = _tempDirPath + "\\" + GetEncodedName(name); 
                
                return name;
            }
            /// <summary>
            /// Loads a file the first time its path is requested and stores the handle in that
            /// path's entry. Later calls return the stored handle. Each id is added once, so
            /// repeated activation with the same id does not raise the user count.
            /// </summary>
            private static int LoadMifFor(string id, string path)
            {
                int mif;

                lock (lockOb)
                {
                    if (_listMifRefs == null)
                        _listMifRefs = new List<NamedList>();
                    
                    NamedList o = new NamedList(path, 0);
                    mif = -1;
                    
                    if (!_listMifRefs.Contains(o))
                    {
                        // The working folder must exist before the native load, which receives it
                        // together with the source path.
                        if (!CheckTempDirPath(System.IO.Path.GetFileNameWithoutExtension(path)))
                            throw new Exception("TempDirPath is invalid!");

                        mif = MifWrapper.mfLoadMIF(GetMifFileTempPath(path), path, 3);


                        if (mif < 0)
                            throw new Exception("Mif dosyası yüklenemedi!");

                        // A new entry carries the path and the native handle, which is read back
                        // from _Ob below.
                        o = new NamedList(o._Name, mif);
                        _listMifRefs.Add(o);
                    }

                    // Reloads the stored entry, because the probe object is not the instance that
                    // holds the ids.
                    o = _listMifRefs[_listMifRefs.IndexOf(o)];

                    if (!o.Contains(id))
                        o.Add(id);

                    mif = (Int32)o._Ob;
                }
                return mif;
            }

            /// <summary>
            /// Removes id if present. When the path's list becomes empty, the entry is dropped and
            /// the native handle is freed with mfRemoveMIF. An unknown path or id changes nothing.
            /// </summary>
            public static void RemoveMifFor(string id, string path)
            {
                lock (lockOb)
                {
                    if (_listMifRefs == null)
                        _listMifRefs = new List<NamedList>();

                    NamedList o = new NamedList(path, 0);

                    Int32 n = _listMifRefs.IndexOf(o);
                    int mif = 0;
                    int rc = n;
                    if (n >= 0)
                    {
                        mif = (int)_listMifRefs[n]._Ob;

                        // id listeden silinir varsa
                        Int32 rmif = _listMifRefs[n].IndexOf(id);
                        if (rmif != -1)
                            _listMifRefs[n].RemoveAt(rmif);

                        // giriş gitmişse listeden mif kaldırılır
                        if (_listMifRefs[n].Count < 1)
                        {
                            rc = -1;
                            _listMifRefs.RemoveAt(n);
                          MifWrapper.mfRemoveMIF(mif);
                        }
                    }
                    if (rc != -1)
                        rc = _listMifRefs[n].Count;

                }
            }

            /// <summary>
            /// A boxed value gives one object that all MifOpener methods lock on.
            /// </summary>
            private static object lockOb = (object)1;
            /// <summary>
            /// Created on first use by whichever method runs first.
            /// </summary>
            private static List<NamedList> _listMifRefs = null;
            /// <summary>
            /// Default working folder root until TempDirPath is set.
            /// </summary>
            private static string _tempDirPath = @"c:\TempDir\mmm";
        }

        /// <summary>
        /// Holds only a size and a fixed pixel description, so the base class can see dimensions
        /// and format. All pixel reads throw NotSupportedException, and MifManipulator serves
        /// pixels itself.
        /// </summary>
        [Serializable()]
        protected class DummyMifData : IMScaledRegionReadable, IMScaledLineReadable, IMRegionReadable, IMLineReadable
        {
            /// <summary>
            /// Both sides must be at least 1; serialization relies on this when it rebuilds from a
            /// saved size.
            /// </summary>
            public DummyMifData(Size sz)
            {
                if (sz.Width < 1 || sz.Height < 1)
                    throw new MiracleException("Internal error!", "DummyMifData(Size) param hatalı-> sz = " + sz.ToString());
                _sz = sz;

            }

            private Size _sz = new Size(1, 1);

            /// <summary>
            /// A single static description shared by every instance, built with the Cmyk format and
            /// the arguments 4 and 8.
            /// </summary>
            private static FileImageReader.PixelDescription _pxDesc = new FileImageReader.PixelDescription(FileImageReader.PixelDescription.MirPixelFormat.Cmyk, 4, 8, null);

            #region IMDataAliase Members
            public void RegisterFor(string sID)
            {

            }

            public void DeletePerminentlyFor(string sID)
            {

            }

            public void DisposeFor(string sID)
            {

            }

            public void ActivateFor(string sID)
            {

            }

            public string[] GetRegisterIDs
            {
                // Reports no registrations.
                get { return null; }
            }

            public int RegisterCount
            {
                get { return 0; }
            }
            #endregion

            #region IMScaledLineReadable Members

            public unsafe int ReadScaledLine(byte* p, uint line, uint x1, uint x2, bool vert, SizeF scale)
            {

                throw new NotSupportedException();

            }

            /// <summary>
            /// Multiplies each side by its scale; for example, 100x50 at 0.5 gives 50x25.
            /// </summary>
            public SizeF GetScaledSizePX(SizeF scale)
            {
                return new SizeF(_sz.Width * scale.Width, _sz.Height * scale.Height);
            }
            #endregion

            #region IMLineReadable Members

            public int ReadLine(IntPtr ptr, uint line, uint x1, uint x2, bool vert)
            {
                throw new NotSupportedException();

            }

            public unsafe int ReadLine(byte* p, uint line, uint x1, uint x2, bool vert)
            {
                throw new NotSupportedException();

            }

            public Size Size
            {
                get { return _sz; }
            }

            public FileImageReader.PixelDescription PxDesc
            {
                get { return _pxDesc; }
            }

            #endregion

            #region IMScaledRegionReadable Members

            public unsafe Size ReadScaledRegion(byte* p, Int32 dStride, Size szD, Rectangle rcS, bool vert)
            {
                throw new NotSupportedException();

            }

            #endregion

            #region IMRegionReadable Members

            public Size ReadRegion(IntPtr ptr, uint dStride, Rectangle rc, bool vert)
            {
                throw new NotSupportedException();

            }

            public unsafe Size ReadRegion(byte* p, uint dStride, Rectangle rc, bool vert)
            {
                throw new NotSupportedException();
            }
            #endregion
        }
        #endregion
    }
}
