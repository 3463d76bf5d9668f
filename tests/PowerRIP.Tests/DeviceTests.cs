using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using Devcorp.Controls.Design;
using Devices;
using GarroDex;
using Hit;
using LanmeNia;
using MirPaint.Effects;
using MirPaint.UnaryPixelOps;
using PowerRIP.UtilityBase;
using Xunit;

namespace PowerRIP.Tests
{
	public class DeviceTests
	{
		public DeviceTests()
		{
			// The program takes its pyramid folder from its settings (RipMainForm); here a temp one.
			MDataPyramid._tempDirPath = Path.Combine(Path.GetTempPath(), "powerrip-devices");
		}

		// A 1 x 0.5 inch layout at 96 dpi holding one red image.
		static HIT RedLayout()
		{
			string png = Path.Combine(Path.GetTempPath(), "devicetests-red.png");
			using (Bitmap bm = new Bitmap(96, 48))
			{
				using (Graphics g = Graphics.FromImage(bm)) g.Clear(Color.Red);
				bm.Save(png, System.Drawing.Imaging.ImageFormat.Png);
			}
			MDataManipulator child = MDataManipulator.Fabric(png, null, null);
			child.PysicalDimensionsINCH = new SizeF(1f, 0.5f);
			HIT hit = new HIT(new Size(96, 48), new SizeF(96, 96), PointF.Empty, null);
			hit.AddManipulator(child);
			return hit;
		}

		// Device properties as the device's property dialog loads them (MTreeViewCC.CreateNewDevice).
		static PropertyGridEx.PropertyGridEx LoadGrid(Device d)
		{
			PropertyGridEx.PropertyGridEx pg = new PropertyGridEx.PropertyGridEx();
			d.LoadPropertyGrid(pg, Device.PropertyGridLoadType.PhsicalDevice, false);
			return pg;
		}

		static void SetItem(PropertyGridEx.PropertyGridEx pg, string name, object value)
		{
			foreach (PropertyGridEx.CustomProperty cp in pg.Item)
				if (cp.Name == name) { cp.Value = value; return; }
			throw new KeyNotFoundException(name);
		}

		[Fact]
		public void EngineDevices_NewDeviceThenPrint_StopAtProtectionError()
		{
			foreach (Device d in new Device[] { new MTDevice(), new ModulerDevice(), new CalibratedDevice(), new RGBDevice() })
			{
				SetItem(LoadGrid(d), "Name", "Engine " + d.GetType().Name);
				Assert.Equal("Engine " + d.GetType().Name, d.Name);
				d.IsParamsOK(Device.PropertyGridLoadType.PhsicalDevice);

				MiracleException ex = Assert.Throws<MiracleException>(() => d.Print(RedLayout(), null, null));
				Assert.Contains("Protection", ex.Message);
				Assert.False(d.IsBusy);
			}
			// The test page path: a conventional device printed as an ICC device.
			ModulerDevice md = new ModulerDevice(new MTDevice());
			MiracleException chart = Assert.Throws<MiracleException>(() => md.PrintChart(RedLayout(), new[] { 0, 1, 2, 3 }, null, null));
			Assert.Contains("Protection", chart.Message);
		}

		[Fact]
		public void ModulerDevice_PrintChart_RejectsRepeatedChannel()
		{
			MiracleException ex = Assert.Throws<MiracleException>(() => new ModulerDevice().PrintChart(RedLayout(), new[] { 0, 1, 1 }, null, null));
			Assert.Contains("Invalid channel", ex.Message);
		}

		// Stands for the printer: hands out a 100 dpi page bitmap and keeps it.
		class RecordingPrintController : PrintController
		{
			public readonly List<Bitmap> Pages = new List<Bitmap>();
			Graphics _g;

			public override Graphics OnStartPage(PrintDocument document, PrintPageEventArgs e)
			{
				Bitmap page = new Bitmap(850, 1100);
				page.SetResolution(100, 100);
				Pages.Add(page);
				_g = Graphics.FromImage(page);
				_g.Clear(Color.White);
				// Display units on a 100 dpi page are hundredths of an inch, as on a printer.
				_g.PageUnit = GraphicsUnit.Display;
				return _g;
			}

			public override void OnEndPage(PrintDocument document, PrintPageEventArgs e)
			{
				_g.Dispose();
			}
		}

		[Fact]
		public void WinPrintDevice_PrintsTheLayoutAtItsSizeOnOnePage()
		{
			WinPrintDevice d = new WinPrintDevice();
			SetItem(LoadGrid(d), "Resolution", new SizeF(96, 96));
			RecordingPrintController printer = new RecordingPrintController();
			d.PrintController = printer;

			Assert.Equal(true, d.Print(RedLayout(), null, null));

			Assert.Single(printer.Pages);
			Bitmap page = printer.Pages[0];
			int red = 0, minX = int.MaxValue, maxX = -1;
			for (int y = 0; y < page.Height; y += 2)
				for (int x = 0; x < page.Width; x++)
				{
					Color c = page.GetPixel(x, y);
					if (c.R > 200 && c.G < 80 && c.B < 80)
					{
						red++;
						minX = Math.Min(minX, x);
						maxX = Math.Max(maxX, x);
					}
				}
			Assert.True(red > 0);
			// 1 inch wide at 100 dpi.
			Assert.InRange(maxX - minX + 1, 95, 105);
		}

		[Fact]
		public void CurvesToken_MapsValuesAlongItsControlPoints()
		{
			Effect eff = (Effect)Activator.CreateInstance(typeof(CurvesEffect));
			CurvesEffectConfigToken token;
			using (CurvesEffectConfigDialog dialog = eff.CreateConfigDialog() as CurvesEffectConfigDialog)
			{
				dialog.ComboBoxSelectedItem = ColorTransferMode.LinearTransfer.ToString();
				token = (CurvesEffectConfigToken)dialog.EffectToken;
			}
			token.SetControlPoints(0, new[] { new Point(0, 0), new Point(128, 64), new Point(255, 255) });
			MultiChannel8Curve curve = (MultiChannel8Curve)((CurvesEffectConfigToken)token.Clone()).Uop;

			Assert.Equal(0, curve._CurveUshort0[0]);
			Assert.Equal(64 * 257, curve._CurveUshort0[128 * 257]);
			Assert.InRange(curve._CurveUshort0[192 * 257], 160 * 257, 161 * 257);
			Assert.Equal(65535, curve._CurveUshort0[65535]);
			Assert.Equal(1000, curve._CurveUshort1[1000]);
		}

		[Fact]
		public void ColorSpaceHelper_ConvertsKnownHsbRgbPairs()
		{
			RGB red = ColorSpaceHelper.HSBtoRGB(new HSB(0, 1, 1));
			Assert.Equal(new[] { 255, 0, 0 }, new[] { red.Red, red.Green, red.Blue });
			RGB navy = ColorSpaceHelper.HSBtoRGB(240, 1, 0.5);
			Assert.Equal(new[] { 0, 0, 128 }, new[] { navy.Red, navy.Green, navy.Blue });

			HSB yellow = ColorSpaceHelper.RGBtoHSB(new RGB(255, 255, 0));
			Assert.Equal(60, yellow.Hue, 6);
			Assert.Equal(1, yellow.Saturation, 6);
			Assert.Equal(1, yellow.Brightness, 6);

			HSB48 cyan = ColorSpaceHelper.RGB48toHSB48(0, 65535, 65535);
			Assert.Equal(0.5, cyan.Hue, 6);
			CMYK c = ColorSpaceHelper.HSBtoCMYK(120, 1, 1);
			Assert.Equal(new[] { 1.0, 0, 1, 0 }, new[] { c.Cyan, c.Magenta, c.Yellow, c.Black });
		}

		[Fact]
		public unsafe void DensityPatch_HoldsValueInItsChannelAndLabelInBlack()
		{
			using (MBitmapData bmd = DensityMnp.Data(4, 200, 1, 3, new Size(60, 60), 2))
			{
				byte[] line = new byte[bmd.Stride];
				fixed (byte* p = line) bmd.ReadLine(p, 20, 0, 59, false);
				Assert.Equal(new byte[] { 0, 200, 0, 0 }, new[] { line[40], line[41], line[42], line[43] });

				bool black = false;
				for (uint y = 49; y < 58; y++)
				{
					fixed (byte* p = line) bmd.ReadLine(p, y, 0, 59, false);
					for (int x = 0; x < 60; x++)
					{
						Assert.Equal(0, line[x * 4 + 1]);
						black |= line[x * 4 + 3] == 255;
					}
				}
				Assert.True(black);
			}
		}
	}
}
