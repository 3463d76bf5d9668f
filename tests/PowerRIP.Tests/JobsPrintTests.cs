using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Windows.Forms;
using DockSample;
using Devices;
using Hit;
using Hit.LCMS;
using JallaLor;
using LanmeNia;
using RipStr;
using Xunit;
using static PowerRIP.Tests.Helpers;
using MTreeNode = JallaLor.MTreeViewCC.MTreeNode;
using MDeviceNode = JallaLor.MTreeViewCC.MDeviceNode;

namespace PowerRIP.Tests
{
	public class JobsPrintTests
	{
		// A layout holding the red and blue image, and a Windows printer on the CUPS PDF printer.
		static MTreeNode LayoutAndPrinter(MTreeViewCC tree, bool mirror)
		{
			MTreeNode layout = NewLayout(tree, new Size(50, 40), "WinJob", RedBluePng());
			tree.DeviceNodes.Add(new MDeviceNode(new WinPrintDevice { Mirror = mirror }));
			return layout;
		}

		// Runs the program's message loop (and its print pump) until done, with any box it shows accepted.
		static void Pump(Func<bool> done)
		{
			DateTime end = DateTime.Now.AddSeconds(30);
			Accepting(() => { while (!done() && DateTime.Now < end) { Application.DoEvents(); Thread.Sleep(50); } });
		}

		// How many of the PDFs show the layout's image at its size (1 x 0.5 inch), red on the left
		// or, mirrored, blue on the left (PDFs others print meanwhile don't count).
		static int Pages(string[] pdfs, bool mirrored)
		{
			int count = 0;
			foreach (string pdf in pdfs)
			{
				Rectangle[] found = { Rectangle.Empty, Rectangle.Empty };
				using (Bitmap page = PdfPage(pdf))
					for (int y = 0; y < page.Height; y += 2)
						for (int x = 0; x < page.Width; x++)
						{
							Color c = page.GetPixel(x, y);
							int i = c.R > 200 && c.G < 80 && c.B < 80 ? 0 : c.B > 200 && c.R < 80 && c.G < 80 ? 1 : -1;
							if (i >= 0) found[i] = found[i].IsEmpty ? new Rectangle(x, y, 1, 1) : Rectangle.Union(found[i], new Rectangle(x, y, 1, 1));
						}
				Rectangle all = Rectangle.Union(found[0], found[1]);
				if (all.Width >= 95 && all.Width <= 105 && all.Height >= 45 && all.Height <= 53 && found[0].X < found[1].X != mirrored) count++;
			}
			return count;
		}

		[Fact]
		public void PrintQueue_WindowsPrinterJobsInARow_EachGivesAPdfOfTheLayoutAtItsSize()
		{
			try
			{
				MTreeViewCC tree = NewTree();
				// The Properties panel as RipMainForm makes it: as the pump starts a print, it loads
				// the device with the installed printers.
				using (new RipPropertiesForm())
				{
					MTreeNode layout = LayoutAndPrinter(tree, false);
					string[] before = Pdfs();
					MiracleObject.ClearErrors();
					for (int i = 0; i < 5; i++)
					{
						MTreeNode job = SendPrint(tree, layout);
						Pump(() => job.Parent == tree.Nodes[0].Nodes[3]);
						Assert.Equal(MTreeNode.PrintStatus.Complated, job._PrintStatus);
					}
					Assert.DoesNotContain("Not implamented", MiracleObject.StrLog);
					Assert.Equal(5, Pages(NewPdfs(before), false));
				}
			}
			finally { ClearArchive(); }
		}

		[Fact]
		public void PrintQueue_MirrorDevicePrintsTheSameJobTwice_BothPagesMirrored()
		{
			try
			{
				MTreeViewCC tree = NewTree();
				MTreeNode layout = LayoutAndPrinter(tree, true);
				string[] before = Pdfs();
				MTreeNode job = null;
				int prints = 0;
				// The job's Print item, as the first print ends (before the pump moves it to the
				// Jobs archive), queues it again.
				tree.RunWorkerCompletedEventHandler = (s, e) => { if (++prints == 1) Click(tree, job, MStrings.JallaLor_Print); };
				job = SendPrint(tree, layout);
				Pump(() => job.Parent == tree.Nodes[0].Nodes[3]);
				Assert.Equal(2, prints);
				Assert.Equal(2, Pages(NewPdfs(before), true));
			}
			finally { ClearArchive(); }
		}

		// A device whose end of page fails after its data was sent.
		class FooterFailingDevice : Device
		{
			public override int MaxColorantCount { get { return 3; } }
			protected override void ConnectToDevice() { }
			protected override void PrintHeader(MDataManipulator mnp) { }
			protected override void PrintData(MDataManipulator mnp, BackgroundWorker worker, DoWorkEventArgs e) { }
			protected override void PrintFooter() { throw new MiracleException("Footer failed"); }
			protected override void CloseDevice() { }
		}

		[Fact]
		public void Device_FooterFailureFailsThePrint_EmptyProfileDropsItsContext_SavedDeviceReadsItsCost()
		{
			FooterFailingDevice device = new FooterFailingDevice();
			device.DeviceContext = new DeviceContext(new SizeF(1f, 1f), new SizeF(96f, 96f), LcmsWrapper.TYPE_RGB_8, false, false);
			Exception ex = Assert.ThrowsAny<Exception>(() => device.Print(RedLayout(new Size(20, 20), new Rectangle(5, 5, 10, 10)), null, null));
			Assert.Contains("Footer failed", ex.Message);
			Assert.False(device.IsBusy);

			device.OutProfilePath = "";
			Assert.Null(device.DeviceContext);

			// As the Devices archive saves a device and reads it at the next start.
			MemoryStream saved = new MemoryStream();
			new BinaryFormatter().Serialize(saved, new WinPrintDevice());
			saved.Position = 0;
			Assert.Equal("", ((Device)new BinaryFormatter().Deserialize(saved)).CostEstimateStr);
		}

		[Fact]
		public void QueuedJob_Delete_TakesItOffTheDevice()
		{
			try
			{
				MTreeViewCC tree = NewTree();
				MTreeNode job = SendPrint(tree, LayoutAndPrinter(tree, false));

				Click(tree, job, MStrings.JallaLor_Delete);

				Assert.Empty(tree.DeviceNodes[0].Nodes);
				Assert.False(tree.HavePrintingOrWaiting);
			}
			finally { ClearArchive(); }
		}
	}
}
