/*
 * Drives an external RIP through the native OldRipWrapper calls. Print holds a lock on the
 * instance, opens the RIP and reads the selected profile's resolutions and type. It then builds an
 * 8-bit RGB device context, works out the output pixel size and hands off to PrintData, which
 * reads the job line by line, stretches each line to the output width and sends it as a 24-bit RGB
 * row. Afterwards the RIP handle is closed and, when the profile asks for a header, a scaled
 * header strip of the same job goes out through a nested Print call. Profile names come from the
 * RIP and are picked through a property grid.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Text;
using System.Drawing.Drawing2D;
using System.Threading;
using System.Windows.Forms;
using System.Runtime.InteropServices;

using PropertyGridEx;

using Hit;
using Hit.LCMS;

using BaseUtility;
using LanmeNia;
using GarroDex;

namespace Devices
{
	[Serializable]
    public class OldRipDevice : Device
    {
        #region ---- MEMBERS --------------------------------------------------------------------------
		/// <summary>
		/// Shared by every instance so that OpenDPSStatic runs the RIP's global init one caller at
		/// a time.
		/// </summary>
		[NonSerialized]
		private static object _lockObStatic = new object();
		
        [NonSerialized]
        protected IntPtr _thumbBuf = IntPtr.Zero;
        [NonSerialized]
        protected int _thumbBufWB = 0;
        #endregion

        //---- NDATA-SENT CONTROL ---------------------------------------------------------------
        #region ---- NDATA - SENT CONTROL ------------
        //---- BLOCK -
        [NonSerialized]
        private uint _w, _h;
        /// <summary>
        /// Rows per band for ReadRegion100 and WriteRegion100; the ring buffer at _p holds two
        /// bands, so band offsets cycle through 0 and _block.
        /// </summary>
        [NonSerialized]
        private static uint _block = 500;
        [NonSerialized]
        private uint _hh = 0;
        /// <summary>
        /// Bytes per buffered row, the multiplier ReadRegion100 and WriteRegion100 use to turn a
        /// row offset into a byte offset from _p.
        /// </summary>
        [NonSerialized]
        private uint _inByteCount;

        [NonSerialized]
        private Hit.MDataManipulator _mnp;
        /// <summary>
        /// Set while the header strip is being printed so the nested Print call does not start
        /// another header.
        /// </summary>
        [NonSerialized]
        private bool _printingHeader;
        #endregion
        // ------ PROFILE TABLE SEÇİM ------------------
        protected string _profileName = "Default";

        //---- Profile properties ------------------
        private const uint PT_RESOLUTION_X = 0;
        /// <summary>
        /// Index values passed to mirGetProfileProperties to pick which profile setting it returns.
        /// </summary>
        private const uint PT_RESOLUTION_Y = 1;
        private const uint PT_CHANNEL_COUNT = 3;
        private const uint PT_PROFILE_TYPE = 6;

        //---- DPS ------------------------
        [NonSerialized]
        protected IntPtr _dpsOpened = IntPtr.Zero;
        /// <summary>
        /// Base of the ring buffer that ReadRegion100 and WriteRegion100 index as 2 * _block rows
        /// of _inByteCount bytes each.
        /// </summary>
        [NonSerialized]
        private unsafe byte* _p = null;
        
        #region ---- CONSTRUCTOR ------------------------------------------------
        /// <summary>
        /// Only sets the display name and description; the RIP is not touched until a profile is
        /// read or a print starts.
        /// </summary>
        unsafe public OldRipDevice() : base()
        {
            Name = "OldRIPDevice";
            Description = "Harici RIP";
        }
        #endregion

        #region ----- FUNCTIONS ------------
        /// <summary>
        /// Disposes any existing context and builds a new one with an sRGB source profile and id 0.
        /// Print later replaces _dc again with one built from the profile's resolution.
        /// </summary>
        protected override void SetOutProfilePath(string path)
        {
            uint id = 0;
            IntPtr lcmsSrc = LcmsWrapper.cmsCreate_sRGBProfile();
			_outProfilePath = path;
			if (_dc != null) _dc.Dispose();
            _dc = new DeviceContext(new SizeF(1.0f, 1.0f), new SizeF(72, 72), id, lcmsSrc, this.IsBitCount16, IsPcsLab);       //---- 72 değeri -> Lcms renderda boş çıkıyor (boolean propertiyi devredışı bırakmak için)            
        }
        #endregion

        #region ---- PROPERTIES ---------------------
        /// <summary>
        /// Setter asks the RIP for the current profile list on every assignment and rejects names
        /// not in it, so it fails when the RIP cannot be opened. Duplicate names in the list are
        /// harmless because only presence is checked.
        /// </summary>
        public string _ProfileName
        {
            get { return _profileName; }
            set
            {
                string[] profiles = this.Profiles;
                if(profiles == null) throw (new Exception(this.ToString() + " profiles == null!"));

                bool flag = false;
                for (int i = 0; i < profiles.Length; i++)
                {
                    if (profiles[i] == value) flag = true;
                }

                if (flag == false) throw new MiracleException(this.ToString() + " ProfileName invalid!");
                _profileName = value;
            }
        }
        /// <summary>
        /// Each read runs the RIP's global init and queries it. It returns null when the RIP
        /// reports no profiles or when any call fails, and failures are logged instead of thrown.
        /// </summary>
        public string[] Profiles
        {
            get
            {
                try
                {
                    OpenDPSStatic();
                    int c = OldRipWrapper.mirGetProfileCount();
                    if (c == 0) return null;

                    string[] csTable = new string[c];
                    IntPtr ptr;
                    for (int i = 0; i < c; i++)
                    {
                        ptr = OldRipWrapper.mirGetProfileName(i);
                        // A null name pointer aborts the whole list instead of leaving a hole, so
                        // the caller gets null.
                        if (ptr == IntPtr.Zero) throw new Exception("null döndü!");
                        csTable[i] = Marshal.PtrToStringAnsi(ptr);
                    }
                    CloseDPSStatic();
                    return csTable;
                }
                catch (Exception ex)
                {
                    MiracleObject.AddLog(ex.Message);
                    MiracleObject.AddLog("MirRipManager kapatılamadı!");
                }

                return null;
            }
        }
        #endregion

        #region ---- DPS --------------------------------------
        /// <summary>
        /// Stores the per-thread RIP handle once, so repeated calls, such as MaxColorantCount
        /// during a print, reuse it. A zero handle from the RIP is treated as a protection failure.
        /// </summary>
        protected void OpenDPS()
        {
            if (_dpsOpened != IntPtr.Zero) return;
            IntPtr dpsOpened = OldRipWrapper.mir_MT_DPSInit();
            if (dpsOpened == IntPtr.Zero) throw new MiracleException("Protection hatası!(MirRipManager)");
            _dpsOpened = dpsOpened;
        }
        /// <summary>
        /// Releases the handle first and then the RIP's global state. The handle is cleared on
        /// success and on exception, so any later call returns at the first check.
        /// </summary>
        public void CloseDPS()
        {
            try
            {
                if (_dpsOpened == IntPtr.Zero) return;

                OldRipWrapper.mir_MT_DPSExit(_dpsOpened);
                _dpsOpened = IntPtr.Zero;

                int n = OldRipWrapper.mirDPSExit();
                if (n == 0) MiracleObject.AddLog("MirRipManager kapatılamadı!");
            }
            catch 
            {
                MiracleObject.AddLog("MirRipManager kapatılamadı!");
                _dpsOpened = IntPtr.Zero;
            }
        }
        /// <summary>
        /// Passes the application folder to the RIP's global init; only a negative result counts as
        /// failure.
        /// </summary>
        protected static void OpenDPSStatic()
        {
            lock (_lockObStatic)
            {
                int n = OldRipWrapper.mirDPSInit(Application.StartupPath, 0, 1);
                if (n < 0) throw new MiracleException("Protection hatası!(MirRipManager)");
            }
        }
        public static void CloseDPSStatic()
        {
            ;
        }
        #endregion

        #region ---- Connect - Close ------------------------------------------
        protected override void ConnectToDevice()
        {
            OpenDPS();
        }
        /// <summary>
        /// The second CloseDPS finds the handle already cleared by the first and returns without
        /// calling the RIP.
        /// </summary>
        protected override void CloseDevice()
        {
            _mnpPrinting = null;
            try
            {
                CloseDPS();
            }
            catch
            {
                MiracleObject.AddLog(this.ToString() + " PrintEnd() de hata oluştu!");
            }

            CloseDPS();
        }
        #endregion

        #region ---- Print Process - Common -----------------------------------
        /// <summary>
        /// Sends nothing for this RIP; Print still calls it just before PrintData.
        /// </summary>
        protected override void PrintHeader(Hit.MDataManipulator mnp)
        {            
        }

        protected override void PrintFooter()
        {
        }

        /// <summary>
        /// Forwards to base; Print assigns it from the profile's X and Y resolution before building
        /// the context.
        /// </summary>
        public override SizeF DitherResolution
        {
            get
            {
                return base.DitherResolution;
            }
            set
            {
                base.DitherResolution = value;
            }
        }
        /// <summary>
        /// Reads the channel count of the selected profile from the RIP and falls back to 8 on any
        /// failure, including a negative count. The handle opened here stays open until a CloseDPS.
        /// </summary>
        public override int MaxColorantCount
        {
            get
            {
                int channelCount = 0x8;
                try
                {
                    OpenDPS();

                    channelCount = OldRipWrapper.mirGetProfileProperties(_ProfileName, PT_CHANNEL_COUNT);
                    if (channelCount < 0) throw new MiracleException("getprofileprprt() hata döndü!");					
					
					return channelCount;
                }
                catch
                {
                    MiracleObject.AddLog("MaxClrCount okunamadı!");
                    return 0x8;
                }
            }
        }
        #endregion

        #region ---- PRINT ROUTINE ---------------------------------
        /// <summary>
        /// Fills the next band of the ring with white, then reads _block rows starting at row _hh
        /// into it and advances _hh. With _block 500 and _hh 1500, w3 is 1500 % 1000 = 500, so the
        /// band goes into the second half.
        /// </summary>
        private unsafe void ReadRegion100()
        {
            MiracleObject.AddLog("->R1 = " + _hh.ToString());

            uint w3 = _hh % (2 * _block);        //--- Toplam bekleyen bandın başlangıç noktası

            byte* p = _p + _inByteCount * w3;
            MiracleUtility.MemSet(p, 255, (int)(_inByteCount * _block));

            _mnp.ReadRegion(p, _w, new Rectangle(0, (int)_hh, (int)_w, (int)_block), _dc);
            _hh += _block;
            MiracleObject.AddLog("->R2 = " + _hh.ToString());        
        }
        unsafe private void WriteRegion100()
        {
            // dbg is the first row of the band ReadRegion100 last read, since that call advanced
            // _hh by _block.
            uint dbg = _hh - _block;
            MiracleObject.AddLog("---->w1 = " + dbg.ToString());

            // With _block 500 and dbg 1500, w1 is 500 and w2 is 1000, the ring rows of that band.
            uint w1 = dbg % (2 * _block);
            uint w2 = w1 + _block;
            if (dbg + _block > _h) w2 = dbg + _block - _h;            

            byte* ps = _p + _inByteCount * w1;
            for (int i = (int)w1; i < w2; i++)
            {                
                if (OldRipWrapper.mirSendRGBLine(ps, (int)_w, (int)dbg, 24, false) == 0)
                {
                    throw new MiracleException("RIPManager.SendRGBLine() hata döndü!");
                }
                dbg++;
            }
            MiracleObject.AddLog("---->w2 = " + dbg.ToString());
        }
        /// <summary>
        /// Nearest-neighbour stretch of a 3-byte-per-pixel line. scale is output width over source
        /// width, so dWidth2 is about the source width, truncated. Example: dWidth 1000 and scale 2
        /// give dWidth2 500; output pixel 3 takes source pixel 3*500/1000 = 1, so each source pixel
        /// is repeated twice.
        /// </summary>
        public static unsafe void ScaleLine(byte* pd, byte* ps, int dWidth, float scale)
        {
            int dWidth2 = (int)((float)dWidth / scale);

            byte* pSrc = ps;
            byte* pDst = pd;
            int index;
            for (int i = 0; i < dWidth; i++)
            {
                index = (i * dWidth2) / dWidth;            

                pSrc = ps + (index * 3);
                *pDst++ = *pSrc++;
                *pDst++ = *pSrc++;
                *pDst++ = *pSrc++;
            }
        }
        /// <summary>
        /// Same index mapping as the byte version, but it copies one ushort per output element with
        /// no 3-channel step.
        /// </summary>
        public static unsafe void ScaleLine(ushort* pd, ushort* ps, int dWidth, float scale)
        {
            int dWidth2 = (int)((float)dWidth / scale);

            ushort* pDst = pd;
            for (int i = 0; i < dWidth; i++)
            {
                *pDst = ps[(i * dWidth2) / dWidth];
                pDst++;            
            }
        }
        protected override unsafe void PrintData(MDataManipulator mnp, BackgroundWorker worker, DoWorkEventArgs e)
        {
            // Set before the size and line reads below so that they use this intent type.
            mnp._IntendType = DeviceContext.IntendType.Logo;            
            // Source size at the current print resolution, before the dither-to-print scaling
            // Print applied to _szOut; the ratio of the two widths is the stretch factor.
            SizeF dbgDim = mnp.GetDimensionPX((DeviceContextBase)this.DeviceContext);

            Size szMnp = new Size((int)dbgDim.Width, (int)dbgDim.Height);
            
            _outChannelStride = MiracleUtility.WidthBytes((int)(_szOut.Width * DitherBitCount));
            int w = _szOut.Width;
            int h = _szOut.Height;
            int c = _dc.ChannelCount;
			int stride = _dc.PixelStride * szMnp.Width;			
			// p1 receives one source line of PixelStride bytes per source pixel, and p2 one output
			// line of 3 bytes per pixel. Both are allocated well above one line.
			byte[] b1 = new byte[stride * 50 + 1000];
			byte[] b2 = new byte[8 * w * 25 + 1000];            
            
			// Opens the RIP job with the profile and output size; a zero result means the job did
			// not start and no lines are sent.
			if (OldRipWrapper.mirPrintStart(this._profileName, w, h, false) == 0)
            {                                    
                throw new MiracleException("MirRIPManager.Print() başlatılamadı!");
            }

            int progress = 0;
            int progressLast = 0;
            fixed (byte* p1 = b1, p2 = b2)
            {
                int sLast = 0;
                int hSrc = _szOut.Height;
                int lineLast = -1;
                int lineSrc, lineY, widthSrc;
                int rc;
                    
                lineSrc = szMnp.Height;
                widthSrc = szMnp.Width;

                for (int iOut = 0; iOut < hSrc; iOut++)
                {
                    // Maps each output row to a source row in long arithmetic so iOut * lineSrc
                    // cannot overflow int. With hSrc 2000 and lineSrc 1000, output rows 0 and 1
                    // both use source row 0.
                    lineY = (int)((long)iOut * (long)lineSrc / hSrc);
                    if (lineY != lineLast)                          //---- Byrand atlama (Bir önceki satırı tekrar readline yapmaya gerek yok!)
                    {
                        MiracleUtility.MemSet(p1, 255, stride);      //---- Arkaplan rengi hep beyaz, alınan hatalı satırların üzerine binmesin diye...

                        rc = mnp.ReadLine(p1, (uint)lineY, 0, (uint)widthSrc, _dc);
                        if (rc == 0) throw new MiracleException("Read Line 0 döndü");
                        ScaleLine(p2, p1, w, (float)w / (float)widthSrc);                        
                        lineLast = lineY;
                    }

                    // Row iOut goes out as 24 bits per pixel, matching the 3 bytes per pixel
                    // ScaleLine writes. A repeated source row is sent again from the unchanged p2.
                    if (OldRipWrapper.mirSendRGBLine(p2, w, iOut, 24, false) == 0)
                    {
                        throw new MiracleException("RIPManager.SendRGBLine() hata döndü!");
                    }

                    // Cancellation is checked once more than hSrc/500 rows have passed since the
                    // last report, and a report is made after hSrc/50 rows. With hSrc 10000,
                    // checks start 21 rows after a report and a report comes every 201 rows; sLast
                    // only moves on a report.
                    if (iOut - sLast > hSrc / 500 && worker != null)
                    {
                        if (worker.CancellationPending == true)
                        {
                            e.Cancel = true;
                            break;
                        }

                        if (iOut - sLast > hSrc / 50)
                        {
                            sLast = iOut;
                            progress = ((int)(((float)iOut / (float)hSrc) * 100.0f));
                            // Integer percentages can repeat between reports, so only a rise is
                            // reported.
                            if (progress > progressLast)
                            {
                                progressLast = progress;
                                worker.ReportProgress(progress);
                                Thread.Sleep(5);
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region ----- COSTESTIMATE ---------------------
        /// <summary>
        /// Runs a full Print with _costEstimate set and clears the flag on both return and
        /// exception. Locking the instance makes it wait for, and exclude, other prints on this
        /// device.
        /// </summary>
        public override object CostEstimate(object mnpOb, BackgroundWorker worker, DoWorkEventArgs e)
        {
            {
                try
                {
                    lock (this)
                    {
                        _costEstimate = true;
                        object o = Print(mnpOb, worker, e);
                        _costEstimate = false;
                        return o;
                    }
                }
                catch (Exception v)
                {
                    lock (this)
                    {
                        _costEstimate = false;
                    }
                    throw v;
                }
            }
        }
        #endregion

        #region ---- Print ---------------------------------------
        /// <summary>
        /// Base info plus the profile name, plus the RIP's device description when it returns a
        /// non-null string.
        /// </summary>
        public override string InfoProperties
        {
            get
            {
                string info = base.InfoProperties +" / "+ _ProfileName;

                IntPtr ptr = OldRipWrapper.mirGetPrintDevicePropertiesStr(_profileName);
                if (ptr != IntPtr.Zero) info = info +" / "+ Marshal.PtrToStringAnsi(ptr);
                return info;
            }
        }
        public virtual IntPtr RGBProfile
        {
            get
            {
                // Default 8-bit RGB profile from the shared profile set, chosen by IsPcsLab; Print
                // uses it as the context's profile.
                return ProfileApplicator.MDefaultProfiles.GetDefaultProfile(LcmsWrapper.TYPE_RGB_8, false, !IsPcsLab);
            }
        }

        unsafe public override object Print(object mnpOb, System.ComponentModel.BackgroundWorker worker, System.ComponentModel.DoWorkEventArgs e)
        {
            if (mnpOb == null) throw new MiracleException("Internal error!", this.ToString() +".Print manipulator is null!");

            MDataManipulator mnp = (MDataManipulator)mnpOb;

            // The job is mirrored in place for the print and mirrored back after it (after its
            // header print too), so a re-print of the same job is mirrored too.
            bool mirrored = false;
            lock (this)
            {
                try
                {
                    // The global RIP init runs before the per-thread handle is opened by
                    // ConnectToDevice.
                    OpenDPSStatic();
                    _isBusy = true;
                    _mnpPrinting = mnp;
                    
                    ConnectToDevice();

                    //--- Resolution ---
                    int resX = OldRipWrapper.mirGetProfileProperties(_profileName, PT_RESOLUTION_X);
                    if (resX < 1) throw new MiracleException("Can not read profile settings. Check ProfileName property or Profile Settings!");
                    int resY = OldRipWrapper.mirGetProfileProperties(_profileName, PT_RESOLUTION_Y);
                    if (resY < 1) throw new MiracleException("Can not read profile settings. Check ProfileName property or Profile Settings!");

                    //--- Dither Resolution ----
                    DitherResolution = new SizeF(resX, resY);
                    _dc = new DeviceContext(new SizeF(1.0f, 1.0f), DitherResolution, LcmsWrapper.TYPE_RGB_8, RGBProfile, false, this.IsPcsLab);

                    //---- Print Resolution --------------------                                                        
                    _dc.PrintResolution = mnp.MaxResolution; SizeF dpi = DeviceContext.PrintResolution;
                    if (dpi.Width > DitherResolution.Width) dpi.Width = DitherResolution.Width;
                    if (dpi.Height > DitherResolution.Height) dpi.Height = DitherResolution.Height;
                    int b = OldRipWrapper.mirGetProfileProperties(_profileName, PT_PROFILE_TYPE);
                    if (b < 0) throw new MiracleException("MiracleRipManager dan parametre okunamadı (hi-res)!");
                    if (b == 0)
                    {
                        if (dpi.Width > 360) dpi.Width = DitherResolution.Width / 2;
                        if (dpi.Height > 360) dpi.Height = DitherResolution.Height / 2;
                    }
                    //---- OK -------------
                    _dc.PrintResolution = dpi;            
                    SizeF sz1 = mnp.GetDimensionPX((DeviceContextBase)this.DeviceContext);
                    Size szMnp = new Size((int)sz1.Width, (int)sz1.Height);
                    // Pixel size at the print resolution is scaled up to the dither resolution;
                    // 1000 px at 360 dpi becomes 2000 px at a 720 dither.
                    sz1 = new SizeF(sz1.Width * DitherResolution.Width / DeviceContext.PrintResolution.Width, sz1.Height * DitherResolution.Height / DeviceContext.PrintResolution.Height);
                    szMnp = new Size((int)sz1.Width, (int)sz1.Height);

                    szMnp = DeviceSizeSpecific(szMnp);

                    _szOut = szMnp;

                    AddPrintInfo(mnp, InfoProperties, Mirror);
                    mirrored = Mirror;

                    PrintHeader(mnp);
                    PrintData(mnp, worker, e);

                    // The RIP handle is closed before the footer and CloseDevice, so CloseDevice's
                    // own close calls find it cleared.
                    CloseDPS();
                    try
                    {
                        PrintFooter();
                    }
                    catch
                    {
                    }

                    try
                    {
                        CloseDevice();
                    }
                    catch
                    {
                    }

                    try
                    {
                        // The header check runs after the main job has been closed; the nested
                        // Print reopens the RIP and prints the strip as a separate job.
                        bool isHeader = OldRipWrapper.mirGetIsHeader(_profileName);
                        if (isHeader && !_printingHeader)
                        {
                            _printingHeader = true;
                            PrintReggianiHeader(mnp);
                        }
                        _printingHeader = false;
                    }
                    catch
                    {
                        _printingHeader = false;
                    }
                    if (mirrored)
                        MirrorMnp(mnp);

                    _mnpPrinting = null;
                    _isBusy = false;
                }
                catch (Exception v)
                {
                    // Cleanup failures are swallowed so the original exception is the one
                    // rethrown.
                    try { PrintFooter(); }
                    catch { }
                    try { CloseDevice(); }
                    catch { }
                    if (mirrored)
                        MirrorMnp(mnp);

                    _mnpPrinting = null;
                    _isBusy = false;

                    throw v;
                }
            }
            return true;
        }
        
        /// <summary>
        /// Prints the header strip only when the profile has a header and the job is a container
        /// holding exactly one child container. The job's size is set to the child's headered
        /// height minus its own height and scaled so that height becomes 10 cm. It is printed
        /// without a worker and restored in the finally block.
        /// </summary>
        private void PrintReggianiHeader(Hit.MDataManipulator mnp)
        {
            if (mnp == null) throw new Exception("Print Reggiani Header param invalid!");
            bool hdr = OldRipWrapper.mirGetIsHeader(this._profileName);
            if (hdr == false) return;
            if (!(mnp is MContainer)) return;
            Hit.MDataManipulator[] childs = ((mnp as MContainer)).Childs;
            if (childs == null) return;
            if (childs.Length != 1) return;
            if (!(childs[0] is MContainer)) return;
            ((childs[0] as MContainer)).HeaderAnchor = MContainer.HeaderAnchorOrientation.Top;

            SizeF oldDim = mnp.PysicalDimensionsINCH;
            SizeF oldScale = mnp.Scale;
            string oldName = mnp.Name;
            try
            {
            mnp.PysicalDimensionsINCH = new SizeF(childs[0].HeaderedDimensionINCH.Width, childs[0].HeaderedDimensionINCH.Height - childs[0].PysicalDimensionsINCH.Height);
            // Strips under 0.1 inch are skipped; the finally block still restores size, scale and
            // name.
            SizeF height = mnp.PysicalDimensionsINCH; if (height.Height < 0.1) return;
            // Example: a 2.5 cm strip gives ratio 4, so both scale axes grow fourfold and the
            // strip prints 10 cm tall.
            float ratio = 10f / mnp.PysicalDimensionsCM.Height; //--- 10 cm
            mnp.Scale = new SizeF(mnp.Scale.Width * ratio, mnp.Scale.Height * ratio);
            // Width is then capped at 70 cm without touching the height.
            if (mnp.PysicalDimensionsCM.Width > 70)
                mnp.PysicalDimensionsCM = new SizeF(70.0f, mnp.PysicalDimensionsCM.Height);            

            mnp.Name = "HeaderXXX";
            // The nested Print re-enters the lock this thread already holds, and because
            // _printingHeader is set it does not print another header.
            this.Print(mnp, null, null);        
            }
            finally
            {
                mnp.Scale = oldScale;
                mnp.PysicalDimensionsINCH = oldDim;
                mnp.Name = oldName;
            }
        }
        #endregion

        #region ---- PropertyGrid -------------------------------
        /// <summary>
        /// Reports OK without showing a dialog; the grid loaders below hold the editable settings.
        /// </summary>
        public override DialogResult ShowPropertyDialog(Device.PropertyGridLoadType loadType)
        {
            return DialogResult.OK;
        }
        public override void IsParamsOK(Device.PropertyGridLoadType loadType)
        {

        }
        /// <summary>
        /// Returns the size unchanged, so Print's output size is exactly the dither-scaled job
        /// size.
        /// </summary>
        public override Size DeviceSizeSpecific(Size sz)
        {
            return sz;
        }
        /// <summary>
        /// Opens the RIP's own debug settings and returns a fixed placeholder as the grid value.
        /// </summary>
        protected object MirDebug_OnClick(object sender, EventArgs e)
        {
            PropertyGridEx.CustomProperty c = ((PropertyGridEx.CustomProperty.CustomPropertyDescriptor)sender).CustomProperty;
            OldRipWrapper.mirDebugSettings();
            return "***";
        }

        /// <summary>
        /// Shows only the profile; the click handler is appended to any existing OnClick handler on
        /// the item just added, which is the last in the list.
        /// </summary>
        protected override void LoadPropertiesForSendJob(PropertyGridEx.PropertyGridEx pgEx, bool readOnly)
        {           
            pgEx.ShowCustomProperties = true;
            pgEx.Item.Clear();         
            object obj = this;
            pgEx.Item.Add("Profile", ref obj, "_ProfileName", readOnly, "General", "Profile seçer", true);
            CustomProperty item = pgEx.Item[pgEx.Item.Count - 1];
            item.OnClick = (PropertyGridEx.UICustomEventEditor.OnClick)Delegate.Combine(item.OnClick, new PropertyGridEx.UICustomEventEditor.OnClick(this.CustomEventItem_OnClick));
        }
        /// <summary>
        /// Adds the debug button first, then the profile, name, description and mirror items, each
        /// bound by property name to this device.
        /// </summary>
        protected override void LoadPropertiesForPysicalDevice(PropertyGridEx.PropertyGridEx pgEx, bool readOnly)
        {
            pgEx.ShowCustomProperties = true;
            pgEx.Item.Clear();
            object obj = this;

            pgEx.Item.Add("CustomSetup", "DebugSettings", false, "DebugSettings", "DebugSettings", true);
            CustomProperty item = pgEx.Item[pgEx.Item.Count - 1];
            item.OnClick = (PropertyGridEx.UICustomEventEditor.OnClick)Delegate.Combine(item.OnClick, new PropertyGridEx.UICustomEventEditor.OnClick(this.MirDebug_OnClick));


            pgEx.Item.Add("Profile", ref obj, "_ProfileName", readOnly, "General", "Profile seçer", true);
            item = pgEx.Item[pgEx.Item.Count - 1];
            item.OnClick = (PropertyGridEx.UICustomEventEditor.OnClick)Delegate.Combine(item.OnClick, new PropertyGridEx.UICustomEventEditor.OnClick(this.CustomEventItem_OnClick));
            
            pgEx.Item.Add("Name", ref obj, "Name", readOnly, "General", "Device name.", true);
            pgEx.Item.Add("Description", ref obj, "Description", readOnly, "General", "Device Description.", true);
            pgEx.Item.Add("Mirror", ref obj, "Mirror", readOnly, "Extra", "Flip Horizontal.", true);
            
        }
        #region ---- CustomEventItem Function -------------------
        private void LoadProfileTable()
        {
            ;
        }
        /// <summary>
        /// Asks the RIP to let the user pick a profile, starting from the current one, and returns
        /// the chosen name to the grid. On any failure or null result the current name is returned,
        /// so a failed pick leaves the selection as it was.
        /// </summary>
        private object CustomEventItem_OnClick(object sender, EventArgs e)
        {
            string[] cs = Profiles;
            string cs1 = _profileName;
            try
            {
                OpenDPSStatic();
                IntPtr jobName = OldRipWrapper.mirSelectProfile(cs1);
                if (jobName == IntPtr.Zero) throw new Exception("null döndü!");
                cs1 = Marshal.PtrToStringAnsi(jobName);
            }
            catch (Exception v)
            {
                cs1 = _profileName;
                MiracleObject.AddLog(this.ToString() + "->  " + v.Message);
            }
            if (cs1 == null) cs1 = _ProfileName;

            MiracleObject.AddLog(cs1);
            return cs1;
        }        
        #endregion
        #endregion
    }
}
