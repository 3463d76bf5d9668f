// Stands in for the native RIP engine (print manager, protection and activation) that OldRipWrapper wraps.
// The engine can't be had, so this managed stand-in keeps only the calls the program makes.
// Its licence side always refuses: activation fails, the status reads as an error, and the
// session calls (mirDPSInit, mir_MT_DPSInit) report the protection failure, so no print session
// is ever open and every call that needs one fails. The profile list answers from the
// Settings/DefaultProfiles folder shipped beside the program (its .mcm/.icm/.icc files).
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace Devices
{
	public static unsafe class OldRipWrapper
	{
		const int ProtectionError = -1;
		const int ActivationError = 1;
		static readonly Dictionary<string, IntPtr> _ansi = new Dictionary<string, IntPtr>();

		static string[] ProfileNames()
		{
			string dir = Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Settings"), "DefaultProfiles");
			if (!Directory.Exists(dir)) return new string[0];
			List<string> names = new List<string>();
			foreach (string f in Directory.GetFiles(dir))
			{
				string ext = Path.GetExtension(f).ToLowerInvariant();
				string name = Path.GetFileNameWithoutExtension(f);
				if ((ext == ".mcm" || ext == ".icm" || ext == ".icc") && !names.Contains(name)) names.Add(name);
			}
			names.Sort(StringComparer.Ordinal);
			return names.ToArray();
		}

		// The engine hands out ANSI strings it owns; one copy per text is kept for the process.
		static IntPtr Ansi(string s)
		{
			lock (_ansi)
			{
				IntPtr p;
				if (!_ansi.TryGetValue(s, out p)) _ansi[s] = p = Marshal.StringToHGlobalAnsi(s);
				return p;
			}
		}

		// ---- session / protection ----
		public static int mirDPSInit(string appPath, int a, int b) { return ProtectionError; }
		public static int mirDPSExit() { return 1; }
		public static IntPtr mir_MT_DPSInit() { return IntPtr.Zero; }
		public static void mir_MT_DPSExit(IntPtr dps) { }

		// ---- profiles ----
		public static int mirGetProfileCount() { return ProfileNames().Length; }

		public static IntPtr mirGetProfileName(int index)
		{
			string[] names = ProfileNames();
			return index < 0 || index >= names.Length ? IntPtr.Zero : Ansi(names[index]);
		}

		public static IntPtr mirSelectProfile(string current)
		{
			string[] names = ProfileNames();
			if (names.Length == 0) return IntPtr.Zero;
			return Ansi(Array.IndexOf(names, current) >= 0 ? current : names[0]);
		}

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
