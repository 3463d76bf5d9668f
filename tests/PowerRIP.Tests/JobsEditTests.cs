/*
 * Checks editing commands on a layout and what their undo puts back. After Undo, a view bound to
 * the layout must show the layout's current manipulator. Auto Tile must cut a job wider than the
 * layout into layout-wide strips, and Undo must make it one job again. Auto Place, run with a job
 * wider than the layout, must not change the layout's height.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using JallaLor;
using RipStr;
using Xunit;
using static PowerRIP.Tests.Helpers;
using MTreeNode = JallaLor.MTreeViewCC.MTreeNode;

namespace PowerRIP.Tests
{
	public class JobsEditTests
	{
		[Fact]
		public void LayoutDocument_ShowsTheLayoutUndoPutsBack()
		{
			MTreeViewCC tree = NewTree();
			MTreeNode layout = NewLayout(tree, new Size(50, 40), "L", Data("rgb4x3.png"));
			using (ScrollablePictureBoxUC view = new ScrollablePictureBoxUC())
			{
				view._MTreeNode = layout;
				Click(tree, (MTreeNode)layout.Nodes[0], MStrings.JallaLor_Rotate180);
				Click(tree, layout, MStrings.JallaLor_Undo);
				// Undo replaces the layout's manipulator, and the view must follow to that same
				// object.
				Assert.Same(layout.Manipulator, view._Hit);
			}
		}

		[Fact]
		public void AutoTile_CutsWideJobToLayoutWidth_UndoMakesItWhole()
		{
			MTreeViewCC tree = NewTree();
			MTreeNode layout = NewLayout(tree, new Size(2, 2), "L", Data("rgb4x3.png"));
			MTreeNode job = (MTreeNode)layout.Nodes[0];
			// 5 cm wide on a 2 cm layout, so the job cannot fit across it.
			job.PysicalDimensionsCM = new SizeF(5, 1);
			// The overlap box is accepted with its offered 1 cm.
			Accepting(() => Click(tree, job, MStrings.JallaLor_AutoTile));

			// Tiles a layout wide, the last one what is left.
			float[] widths = layout.Nodes.Cast<MTreeNode>().Select(n => n.PysicalDimensionsCM.Width).ToArray();
			Assert.True(widths.Length > 4);
			Assert.Equal(layout.PysicalDimensionsCM.Width, widths.Max(), 1);
			// The widest tile matches the layout width, and the last tile is narrower because it
			// holds what is left.
			Assert.True(widths.Last() < widths.Max());
			Click(tree, layout, MStrings.JallaLor_Undo);
			Assert.Equal(5, layout.Nodes.Cast<MTreeNode>().Single().PysicalDimensionsCM.Width, 1);
		}

		[Fact]
		public void AutoPlace_JobWiderThanLayout_LeavesLayoutSize()
		{
			MTreeViewCC tree = NewTree();
			MTreeNode layout = NewLayout(tree, new Size(2, 2), "L", Data("rgb4x3.png"));
			((MTreeNode)layout.Nodes[0]).PysicalDimensionsCM = new SizeF(5, 1);
			SizeF before = layout.PysicalDimensionsCM;
			Accepting(() => Click(tree, layout, MStrings.JallaLor_AutoPlace));
			Assert.Equal(before.Height, layout.PysicalDimensionsCM.Height, 2);
		}
	}
}
