using System.Drawing;
using System.IO;
using ColorBase;
using Devices;
using Hit;
using Hit.LCMS;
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
		public unsafe void RgbLayout_ReadForACmykDevice_ThroughDefaultProfiles()
		{
			// Line 20 of a white 60 px layout with red from x 10 to 29, read as a CMYK device does.
			HIT layout = Helpers.RedLayout(new Size(60, 60), new Rectangle(10, 10, 20, 20));
			DeviceContext dc = new DeviceContext(new SizeF(1f, 1f), new SizeF(96f, 96f), LcmsWrapper.TYPE_CMYK_8, false, false);
			byte[] cmyk = new byte[60 * 4];
			fixed (byte* p = cmyk)
				layout.ReadLine(p, 20, 0, 60, dc);

			for (int i = 0; i < 4; i++)
				Assert.InRange(cmyk[i], 0, 5);
			Assert.InRange(cmyk[80], 0, 40);
			Assert.InRange(cmyk[81], 200, 255);
			Assert.InRange(cmyk[82], 200, 255);
		}

		[Fact]
		public void Colour_CmykWithInkAndBlackOver255_GivesClampedRgb()
		{
			// C 200 + K 100 is more than full ink: red is 0, not negative.
			Assert.Equal(Color.FromArgb(0, 155, 155), new ColourConverter(200, 0, 0, 100, ColourConverter.COLOR_SPACE.cs_CMYK).Color);
		}

		[Fact]
		public void Cartridges_UpAndDownOnEmptySlots_LeaveTheMappingAsIs()
		{
			// Two cartridges on slots 0 and 1 of 8; slots 4 to 6 are empty.
			var a = new ColorantIndicesTable.CartidgeArray(new[] { Color.Cyan, Color.Magenta }, new byte[] { 100, 100 }, 8);
			a.DestUp(5);
			a.DestDown(5);

			Assert.Equal(new[] { 0, 1, -1, -1, -1, -1, -1, -1 }, a.DestSrcIndexs);
		}
	}
}
