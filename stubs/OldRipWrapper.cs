// Stands in for the native RIP engine (print manager, protection and activation) that OldRipWrapper wraps.
// The engine can't be had, so this managed stand-in keeps only the calls the program makes.
// Its licence side always refuses: activation fails, the status reads as an error, and the
// session calls (mirDPSInit, mir_MT_DPSInit) report the protection failure, so no print session
// is ever open and every call that needs one fails, the profile list and selection included.
using System;

namespace Devices
{
	public static unsafe class OldRipWrapper
	{
		const int ProtectionError = -1;
		const int ActivationError = 1;

		// ---- session / protection ----
		public static int mirDPSInit(string appPath, int a, int b) { return ProtectionError; }
		public static int mirDPSExit() { return 1; }
		public static IntPtr mir_MT_DPSInit() { return IntPtr.Zero; }
		public static void mir_MT_DPSExit(IntPtr dps) { }

		// ---- profiles: the engine's profiles live in its session, which protection never grants ----
		public static int mirGetProfileCount() { return 0; }
		public static IntPtr mirGetProfileName(int index) { return IntPtr.Zero; }
		public static IntPtr mirSelectProfile(string current) { return IntPtr.Zero; }

		// Profile settings (resolution, channel count, type) live in the engine's session.
		public static int mirGetProfileProperties(string profile, uint property) { return -1; }
		public static IntPtr mirGetPrintDevicePropertiesStr(string profile) { return IntPtr.Zero; }
		public static bool mirGetIsHeader(string profile) { return false; }
		public static int mirDebugSettings() { return 0; }

		// ---- printing: needs an open session, which protection never grants ----
		public static int mirPrintStart(string profile, int width, int height, bool transformOnly) { return 0; }
		public static int mirPrintEnd() { return 0; }
		public static int mirSendRGBLine(byte* line, int width, int y, int depth, bool isBGR) { return 0; }
		public static int mirTransformRGBData12(byte* rgb, short* output, int width, int depth, bool isBGR) { return 0; }

		// ---- activation: always refused ----
		public static int mirActivateProduct() { return ActivationError; }
		public static int mirGetActivationStatus() { return ActivationError; }
		public static bool mirDeActivateProduct() { return false; }
		public static int mirRefreshProductActivation() { return 0; }
	}
}
