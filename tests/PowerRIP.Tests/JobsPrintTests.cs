using System;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Devices;
using JallaLor;
using LanmeNia;
using Xunit;
using MTreeNode = JallaLor.MTreeViewCC.MTreeNode;
using MDeviceNode = JallaLor.MTreeViewCC.MDeviceNode;

namespace PowerRIP.Tests
{
	public class JobsPrintTests
	{
		static string Data(string name)
		{
			return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", name);
		}

		[Fact]
		public void PrintQueue_WindowsPrinterJob_PrintsAndGoesToJobsWithNoErrorLogged()
		{
			GarroDex.MDataPyramid._tempDirPath = Path.Combine(Path.GetTempPath(), "powerrip-jobsprint");
			RipMnpRegisters._nodeHandlerNotifier = new NodeHandlerNotifier();
			MTreeViewCC tree = new MTreeViewCC();
			tree.InitMainNodes();
			MTreeNode layout = tree.AddNewMainManipulator(new Size(50, 40), "WinJob", "test");
			tree.Import(layout, new[] { Data("rgb4x3.png") });

			// The device and the queued copy as CreateNewDevice and SendPrint leave them.
			PreviewPrintController printer = new PreviewPrintController();
			WinPrintDevice d = new WinPrintDevice();
			d.PrintController = printer;
			tree.DeviceNodes.Add(new MDeviceNode(d));
			MTreeNode job = (MTreeNode)layout.Clone();
			job.ActivateFor();
			job.FlattenBottomRight();
			job.ActivateFor();
			tree.DeviceNodes[0].Nodes.Add(job);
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
	}
}
