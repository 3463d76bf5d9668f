using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using Devices;
using GarroDex;
using Hit;
using LanmeNia;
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

		// A 1 x 0.5 inch layout at 96 dpi, all one red image.
		static HIT RedLayout()
		{
			return Helpers.RedLayout(new Size(96, 48), new Rectangle(0, 0, 96, 48));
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
			// The engine devices' own grids: RGBDevice's, and MTDevice's over OldRipDevice's
			// (the ICC and calibration devices inherit these two).
			Device d = null;
			foreach (Device each in new Device[] { new RGBDevice(), new MTDevice() })
			{
				d = each;
				SetItem(LoadGrid(d), "Name", "Engine");
				Assert.Equal("Engine", d.Name);
			}
			d.IsParamsOK(Device.PropertyGridLoadType.PhsicalDevice);

			// Every engine device prints through OldRipDevice.Print and its protection check.
			MiracleException ex = Assert.Throws<MiracleException>(() => d.Print(RedLayout(), null, null));
			Assert.Contains("Protection", ex.Message);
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
	}
}
