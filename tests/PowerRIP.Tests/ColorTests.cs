using System;
using System.Globalization;
using System.IO;
using Hit;
using Hit.LCMS;
using RipStr;
using Xunit;

namespace PowerRIP.Tests
{
	public class ColorTests
	{
		[Fact]
		public unsafe void LabToRgb_ThroughProfileApplicator_WithShippedOutputProfile()
		{
			// The applicator's Lab input is the built-in profile; the output is the shipped default RGB file.
			string outPath = ProfileApplicator.MDefaultProfiles.GetDefaultProfilePath(LcmsWrapper.TYPE_RGB_8, false, false);
			Assert.True(File.Exists(outPath), outPath);
			var applicator = new ProfileApplicator();
			applicator.Create("t", "", outPath);

			// Lab8: L 0..255 = 0..100, a/b offset 128. White, black, then sRGB red (L 54, a 81, b 70).
			byte[] lab = { 255, 128, 128, 0, 128, 128, 138, 209, 198 };
			byte[] bgr = new byte[9];
			fixed (byte* ps = lab, pd = bgr)
				applicator.ApplyProfile(pd, ps, 3);

			for (int i = 0; i < 3; i++)
			{
				Assert.InRange(bgr[i], 250, 255);
				Assert.InRange(bgr[3 + i], 0, 5);
			}
			Assert.InRange(bgr[6], 0, 40);
			Assert.InRange(bgr[7], 0, 40);
			Assert.InRange(bgr[8], 230, 255);
		}

		[Fact]
		public unsafe void RgbToCmyk_ThroughDefaultProfiles()
		{
			IntPtr rgb = ProfileApplicator.MDefaultProfiles.GetDefaultProfile(LcmsWrapper.TYPE_RGB_8, true, false);
			IntPtr cmyk = ProfileApplicator.MDefaultProfiles.GetDefaultProfile(LcmsWrapper.TYPE_CMYK_8, false, false);
			Assert.NotEqual(IntPtr.Zero, rgb);
			Assert.NotEqual(IntPtr.Zero, cmyk);
			IntPtr t = LcmsWrapper.cmsCreateTransform(rgb, LcmsWrapper.TYPE_RGB_8, cmyk, LcmsWrapper.TYPE_CMYK_8, ProfileApplicator.MDefaultProfiles.IntendType, 0);
			Assert.NotEqual(IntPtr.Zero, t);

			byte[] src = { 255, 255, 255, 0, 0, 0, 255, 0, 0 };
			byte[] dst = new byte[12];
			fixed (byte* ps = src, pd = dst)
				LcmsWrapper.cmsDoTransform(t, ps, pd, 3);
			LcmsWrapper.cmsDeleteTransform(t);

			for (int i = 0; i < 4; i++)
				Assert.InRange(dst[i], 0, 5);
			Assert.InRange(dst[7], 200, 255);
			Assert.InRange(dst[8], 0, 40);
			Assert.InRange(dst[9], 200, 255);
			Assert.InRange(dst[10], 200, 255);
		}

		[Fact]
		public void MStrings_MenuKeysAreDistinct_UnderEnglishAndTurkish()
		{
			CultureInfo old = MStrings.Culture;
			try
			{
				foreach (string name in new[] { "en-US", "tr-TR" })
				{
					MStrings.Culture = new CultureInfo(name);
					Assert.False(string.IsNullOrEmpty(MStrings.Print));
					Assert.False(string.IsNullOrEmpty(MStrings.JallaLor_Print));
					Assert.NotEqual(MStrings.Print, MStrings.JallaLor_Print);
				}
			}
			finally
			{
				MStrings.Culture = old;
			}
		}
	}
}
