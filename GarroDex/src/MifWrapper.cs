/*
 * Declares the native imports of MIFInterface.dll, which load design files by handle and expose
 * their size, colorways, channels, RGB pixel data and registration state, plus a few managed
 * helpers around them. The static constructor calls Init, which picks an application id from the
 * current process name and passes it to the native mfInit before any file is loaded. Most
 * string-returning exports come back as raw IntPtr. Only mfGetDesignName and MfGetRegistrationCode
 * convert them, treating a null pointer as null. The Rectangle overloads of mfReadRGBRegion just
 * unpack both rectangles into the flat native call.
 */
using System;
using System.Runtime.InteropServices;
using System.Reflection.Emit;
using System.Drawing;

namespace GarroDex
{
    /// <summary>
    /// MIFInterface.DLL wrapper
    /// </summary>
    public class MifWrapper
    {
        /// <summary>
        /// Values passed to the native mfInit as the application id; Init only ever selects
        /// APP_POWERRIP or APP_WEARDESIGN.
        /// </summary>
        public enum AppID
        {
            APP_COLORWAY = 0
        ,
            APP_POWERRIP = 1
        ,
            APP_MIRACLEADMIN = 2
        ,
            APP_WEARDESIGN = 3
        ,
            APP_VIEWER = 4
        }

        /// <summary>
        /// Bare file name, so the loader searches for the library through the standard DLL search
        /// order on the first call to any import.
        /// </summary>
        public const string _startupDirPathMifDll = "MIFInterface.dll";

        /// <summary>
        /// Set only after mfInit succeeds, so a failed attempt leaves it false and a later Init
        /// call tries again.
        /// </summary>
        static bool _inited = false;
        /// <summary>
        /// A boxed integer shared as a lock target; code must lock on this field itself, since
        /// boxing 1 again would yield a different object.
        /// </summary>
        public static object lockObject = 1;
        #region Interface
        /// <summary>
        /// Private, so outside code reaches initialization only through Init, which supplies the
        /// application id.
        /// </summary>
        [DllImport(_startupDirPathMifDll, CharSet = CharSet.Ansi)]
        private static extern int mfInit(int nAppID, uint idLang);

        [DllImport(_startupDirPathMifDll)]
        public static extern int mfLoadMIF(String lpszPath);
        [DllImport(_startupDirPathMifDll)]
        public static extern int mfLoadMIF(String tempPath, String lpszPath);
        /// <summary>
        /// Three overloads: the first two bind to the export named mfLoadMIF, and this one binds to
        /// mfLoadMIF2 through EntryPoint.
        /// </summary>
        [DllImport(_startupDirPathMifDll, EntryPoint = "mfLoadMIF2")]
        public static extern int mfLoadMIF(String tempPath, String lpszPath, int loadDataType);

        [DllImport(_startupDirPathMifDll)]
        public static extern int mfRemoveMIF(int handle);
        [DllImport(_startupDirPathMifDll)]
        public static extern void mfRemoveAll();

        /// <summary>
        /// Imported under a different managed name so the public mfGetDesignName below can wrap it.
        /// </summary>
        [DllImport(_startupDirPathMifDll, EntryPoint = "mfGetDesignName")]
        private static extern IntPtr mfGetDesignNamePtr(int handle);
        /// <summary>
        /// Returns null for a null native pointer; otherwise it copies the zero-terminated ANSI
        /// string at that address into a new managed string and leaves the native memory alone.
        /// </summary>
        public static string mfGetDesignName(int handle)
        {
            IntPtr pRet = mfGetDesignNamePtr(handle);
            if (pRet == IntPtr.Zero)
                return null;
            return Marshal.PtrToStringAnsi(pRet);
        }
        /// <summary>
        /// Returns the raw pointer; unlike mfGetDesignName, the caller must check it for
        /// IntPtr.Zero and convert it, for example with Marshal.PtrToStringAnsi.
        /// </summary>
        [DllImport(_startupDirPathMifDll)]
        public static extern System.IntPtr mfGetColorwayName(int handle);
        [DllImport(_startupDirPathMifDll)]
        public static extern int mfGetColorwayCount(int handle);
        [DllImport(_startupDirPathMifDll)]
        public static extern int mfGetActiveColorwayIndex(int handle);
        [DllImport(_startupDirPathMifDll)]
        public static extern int mfSetActiveColorway(int handle, int index);

        [DllImport(_startupDirPathMifDll)]
        public static extern int mfGetWidth(int handle);
        [DllImport(_startupDirPathMifDll)]
        public static extern int mfGetHeight(int handle);
        [DllImport(_startupDirPathMifDll)]
        public static extern int mfGetDPI(int handle);

        [DllImport(_startupDirPathMifDll)]
        public static extern int mfGetChannelCount(int handle);
        [DllImport(_startupDirPathMifDll)]
        public static extern uint mfGetBackgroundColor(int handle);
        [DllImport(_startupDirPathMifDll)]
        public static extern uint mfGetChannelColorRGB(int handle, int channel);
        [DllImport(_startupDirPathMifDll)]
        public static extern System.IntPtr mfGetChannelName(int handle, int channel);
        [DllImport(_startupDirPathMifDll)]
        public static extern System.IntPtr mfGetChannelColorName(int handle, int channel);
        [DllImport(_startupDirPathMifDll)]
        public static extern System.IntPtr mfGetChannelColorDesc(int handle, int channel);
        [DllImport(_startupDirPathMifDll)]
        public static extern int mfGetChannelOpacity(int handle, int channel);
        [DllImport(_startupDirPathMifDll)]
        public static extern int mfGetChannelPress(int handle, int channel);
        [DllImport(_startupDirPathMifDll)]
        public static extern System.IntPtr mfGetChannelTramSet(int handle, int channel);

        [DllImport(_startupDirPathMifDll)]
        public static extern int mfIsSimulationEnable(int handle);

        /// <summary>
        /// The native code writes into buffer, so it must point to pinned or unmanaged memory that
        /// stays valid for the whole call.
        /// </summary>
        [DllImport(_startupDirPathMifDll)]
        public static unsafe extern int mfReadRGBLine(int handle, int line, byte* buffer);
        /// <summary>
        /// Destination coordinates come first (dx, dy, dwidth, dheight), then source (sx, sy,
        /// swidth, sheight); bRepeat and bIs24Bit are int flags, not bool.
        /// </summary>
        [DllImport(_startupDirPathMifDll)]
        public static unsafe extern int mfReadRGBRegion(int handle, byte* buffer, int dx, int dy, int dwidth, int dheight, int sx, int sy, int swidth, int sheight, int bRepeat, int bIs24Bit);

        /// <summary>
        /// Returns the name and description through the two pointer arguments, which the caller
        /// supplies as addresses of IntPtr locals.
        /// </summary>
        [DllImport(_startupDirPathMifDll)]
        public static unsafe extern int mfGetColorFromCatalog(int clr, IntPtr* pname, IntPtr* pdesc);

        [DllImport(_startupDirPathMifDll)]
        public static extern int mfSavePreview(int handle, String lpszPath);

        [DllImport(_startupDirPathMifDll)]
        public static extern int mfGetRepeatDirection(int handle);
        [DllImport(_startupDirPathMifDll)]
        public static extern int mfGetRepeatOffset(int handle);

        [DllImport(_startupDirPathMifDll)]
        public static extern int mfisRegistered();
        /// <summary>
        /// bool results use the default 4-byte Win32 BOOL marshaling, where any nonzero value reads
        /// as true.
        /// </summary>
        [DllImport(_startupDirPathMifDll)]
        public static extern bool mfisActivated();
        [DllImport(_startupDirPathMifDll)]
        public static extern bool mfActivate();
        [DllImport(_startupDirPathMifDll)]
        public static extern void mfDeActivate();

        /// <summary>
        /// Private; the public MfGetRegistrationCode converts its pointer result.
        /// </summary>
        [DllImport(_startupDirPathMifDll)]
        private static extern IntPtr mfGetRegistrationCode(int appID, int nMajor, int nMinor);
        [DllImport(_startupDirPathMifDll)]
        public static extern int mfSetRegistrationCode(string strRegister);

        #endregion

        /// <summary>
        /// 파일을 적재하기전에 반드시 한번 호출해야 한다.
        /// </summary>
        static MifWrapper()
        {
            // Catching here keeps the type initializer from failing, so the class stays usable
            // even when Init throws, and Init can be called again later.
            try
            {
                Init();
            }
            catch (Exception)
            {
                //강제로 로그를 쓴다.
                LanmeNia.MiracleObject.AddLog("MifWrapperInit Error!");
            }
        }

        public static void Init()
        {
            // Returns at once after a successful initialization, so both the static constructor
            // and explicit callers may call it.
            if (_inited)
                return;

            // The application id is chosen by substring match on the process name; a process
            // matching neither name throws before the native library is touched.
            string appName = System.Diagnostics.Process.GetCurrentProcess().ProcessName;
            int protectionMethod = -1;
            if (appName.Contains("PowerRIP"))
                protectionMethod = (int)AppID.APP_POWERRIP;
            else if (appName.Contains("WearDesign"))
                protectionMethod = (int)AppID.APP_WEARDESIGN;
            else
                throw new Exception("application Name initilization error.");

            // idLang is always the fixed constant 0x001F; a result of 0 means the native
            // initialization failed.
            int rstInit = mfInit(protectionMethod, 0x001F);
            if (rstInit == 0)
                throw new Exception("MifInterface.DLL initilization error.");

            _inited = true;
        }

        /// <summary>
        /// Unpacks the rectangles in destination-then-source order: for rcDest (0,0,100,50) and
        /// rcSrc (10,20,100,50), the native call receives 0,0,100,50,10,20,100,50.
        /// </summary>
        public static unsafe int mfReadRGBRegion(int handle, byte* buffer, Rectangle rcDest, Rectangle rcSrc, int bRepeat, int bIs24Bit)
        {
            return mfReadRGBRegion(handle, buffer, rcDest.X, rcDest.Y, rcDest.Width, rcDest.Height, rcSrc.X, rcSrc.Y, rcSrc.Width, rcSrc.Height, bRepeat, bIs24Bit);
        }

        /// <summary>
        /// Same as the overload above, with bIs24Bit fixed at 0.
        /// </summary>
        public static unsafe int mfReadRGBRegion(int handle, byte* buffer, Rectangle rcDest, Rectangle rcSrc, int bRepeat)
        {
            return mfReadRGBRegion(handle, buffer, rcDest.X, rcDest.Y, rcDest.Width, rcDest.Height, rcSrc.X, rcSrc.Y, rcSrc.Width, rcSrc.Height, bRepeat, 0);
        }

        /// <summary>
        /// Applies the same null check and ANSI conversion as mfGetDesignName to the private
        /// registration-code import.
        /// </summary>
        public static string MfGetRegistrationCode(int appID, int nMajor, int nMinor)
        {
            IntPtr pRet = mfGetRegistrationCode(appID, nMajor, nMinor);

            if (pRet == IntPtr.Zero)
                return null;

            return Marshal.PtrToStringAnsi(pRet);
        }
    }
}
