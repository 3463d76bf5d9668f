using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Threading;
using System.Windows.Forms;
using Devices;
using JallaLor;
using LanmeNia;
using Xunit;
using static PowerRIP.Tests.Helpers;
using MTreeNode = JallaLor.MTreeViewCC.MTreeNode;
using MDeviceNode = JallaLor.MTreeViewCC.MDeviceNode;

namespace PowerRIP.Tests
{
	public class JobsPrintTests
	{
		[Fact]
		public void PrintQueue_WindowsPrinterJob_PrintsAndGoesToJobsWithNoErrorLogged()
		{
			try
			{
				MTreeViewCC tree = NewTree();
				MTreeNode layout = tree.AddNewMainManipulator(new Size(50, 40), "WinJob", "test");
				tree.Import(layout, new[] { Data("rgb4x3.png") });

				// The device as CreateNewDevice leaves it, then the layout sent to it.
				PreviewPrintController printer = new PreviewPrintController();
				WinPrintDevice d = new WinPrintDevice();
				d.PrintController = printer;
				tree.DeviceNodes.Add(new MDeviceNode(d));
				MTreeNode job = SendPrint(tree, layout);
				MiracleObject.ClearErrors();

				DateTime end = DateTime.Now.AddSeconds(20);
				while (job.Parent != tree.Nodes[0].Nodes[3] && DateTime.Now < end)
				{
					Application.DoEvents();
					Thread.Sleep(50);
				}
				Assert.Equal(MTreeNode.PrintStatus.Complated, job._PrintStatus);
				Assert.Same(tree.Nodes[0].Nodes[3], job.Parent);
				Assert.Single(printer.GetPreviewPageInfo());
				Assert.DoesNotContain("Not implamented", MiracleObject.StrLog);
			}
			finally { ClearArchive(); }
		}
	}
}
