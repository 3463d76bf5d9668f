/*
 * Checks ways jobs enter or leave a layout. A colour chart must draw its colour, and a cloned
 * layout must keep its children's order. Deleting an archived job must also remove its file. A
 * 16-bit PSD must read back at full depth, and a view sized after load must fit its layout. Image
 * reads go through a DeviceContext at 96 dpi, or a raw line reader, and are compared byte by byte.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Hit;
using Hit.LCMS;
using JallaLor;
using RipStr;
using Xunit;
using static PowerRIP.Tests.Helpers;
using MTreeNode = JallaLor.MTreeViewCC.MTreeNode;

namespace PowerRIP.Tests
{
	public class JobsImportTests
	{
		[Fact]
		public unsafe void ColorChart_DrawsTheChosenColour()
		{
			MTreeViewCC tree = NewTree();
			MTreeNode layout = tree.AddNewMainManipulator(new Size(10, 10), "CC", "");
			Color red = Color.FromArgb(255, 0, 0);
			// Four cells of the same red at 1 x 1 cm, so whichever cell ends up first gives the
			// same expected colour.
			tree.ImportFromColorChart(layout, new[] { red, red, red, red }, new Size(1, 1), 1);

			// One 1 cm cell: 37 px at the chart's 96 dpi, the colour above its label strip.
			byte[] line = new byte[37 * 3];
			// The 96 dpi context matches the chart's resolution, so the 37 px read covers one
			// cell.
			DeviceContext dc = new DeviceContext(new SizeF(1f, 1f), new SizeF(96f, 96f), LcmsWrapper.TYPE_RGB_8, false, false);
			fixed (byte* p = line)
				((MTreeNode)layout.Nodes[0]).Manipulator.ReadLine(p, 10, 0, 37, dc);
			// Pixel 18 is the middle of the 37 px cell (37 / 2 = 18). Red must be high and blue
			// low, and a failure message prints the three bytes.
			Assert.True(line[18 * 3] > 180 && line[18 * 3 + 2] < 80, line[18 * 3] + "/" + line[18 * 3 + 1] + "/" + line[18 * 3 + 2]);
		}

		[Fact]
		public void Job_CloneOfALayout_KeepsItsStacking()
		{
			MTreeViewCC tree = NewTree();
			MTreeNode layout = NewLayout(tree, new Size(10, 10), "S", Data("rgb4x3.png"), Data("rgb4x3.tif"));
			// The copy the print queue archives and Jobs brings back into a layout.
			MTreeNode job = (MTreeNode)layout.Clone();
			// The child names are compared in order, so a clone that reordered the stack would
			// fail.
			Assert.Equal(layout.Manipulator.Childs.Select(m => m.Name), job.Manipulator.Childs.Select(m => m.Name));
		}

		[Fact]
		public void GarbageJob_Delete_RemovesItAndItsArchiveFile()
		{
			string archive = ClearArchive();
			try
			{
				MTreeViewCC tree = NewTree();
				MTreeNode layout = NewLayout(tree, new Size(10, 10), "J", Data("rgb4x3.png"));
				// A printed job, as the queue moves it into the Jobs archive (Garbage).
				MTreeNode job = (MTreeNode)layout.Clone();
				TreeNode garbage = tree.Nodes["Project"].Nodes["Garbage"];
				garbage.Nodes.Add(job);
				tree.SaveSolution();
				// The archived job's file is named by its GUID in the Jobs folder.
				string file = Path.Combine(archive, "Jobs", job.GUID + ".mit");
				Assert.True(File.Exists(file));

				Click(tree, job, MStrings.JallaLor_Delete);

				Assert.Empty(garbage.Nodes);
				Assert.False(File.Exists(file));
			}
			finally
			{
				ClearArchive();
			}
		}

		[Fact]
		public unsafe void Import_16BitRgbPsd_KeepsAllChannelsInHostByteOrder()
		{
			// Planar big-endian samples R=0xC832, G=0x6417, B=0x32FA.
			MDataManipulator mnp = MDataManipulator.Fabric(Data("rgb16_4x3.psd"), null, null);
			GarroDex.IMScaledLineReadable data = mnp.ReelDatum[0];
			ushort[] line = new ushort[4 * 3];
			fixed (ushort* p = line)
				data.ReadScaledLine((byte*)p, 2, 0, 3, false, new SizeF(1f, 1f));
			// Skip(3).Take(3) is the second pixel's R, G, B. Reading them as ushort values equal
			// to the big-endian samples shows the bytes were swapped into host order.
			Assert.Equal(new ushort[] { 0xC832, 0x6417, 0x32FA }, line.Skip(3).Take(3).ToArray());
		}

		[Fact]
		public void LayoutView_SizedAfterLoad_FitsTheLayoutToItsRealSize()
		{
			MTreeNode layout = NewTree().AddNewMainManipulator(new Size(155, 200), "F", "");
			using (Form form = new Form())
			{
				ScrollablePictureBoxUC view = new ScrollablePictureBoxUC { Size = new Size(231, 81), _MTreeNode = layout };
				form.Controls.Add(view);
				form.Show();
				// As the first document: loaded at 231x81, then docked to its size.
				view.Size = new Size(400, 300);
				// Pumps messages for at most 200 × 10 ms = 2 s, until the view's scale grows past
				// 1/50 after the resize.
				for (int i = 0; i < 200 && view.ViewScale.Width <= 1f / 50; i++) { Application.DoEvents(); System.Threading.Thread.Sleep(10); }
				Assert.True(view.ViewScale.Width > 1f / 50, view.ViewScale.ToString());
			}
		}
	}
}
