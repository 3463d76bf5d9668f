using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using JallaLor;
using RipStr;
using Xunit;
using MTreeNode = JallaLor.MTreeViewCC.MTreeNode;
using MyTreeNode = JallaLor.MTreeViewCC.MyTreeNode;
using MyContextMenuStrip = JallaLor.MTreeViewCC.MyContextMenuStrip;
using NodeEventArgs = JallaLor.NodeHandlerNotifier.NodeEventArgs;

namespace PowerRIP.Tests
{
	public class JobsEditTests
	{
		// The tree as RipMainForm builds it, with a layout holding one imported job.
		static MTreeNode NewLayout(out MTreeViewCC tree, Size szCM)
		{
			GarroDex.MDataPyramid._tempDirPath = Path.Combine(Path.GetTempPath(), "powerrip-jobsedit");
			RipMnpRegisters._nodeHandlerNotifier = new NodeHandlerNotifier();
			tree = new MTreeViewCC();
			tree.InitMainNodes();
			MTreeNode layout = tree.AddNewMainManipulator(szCM, "L", "");
			tree.Import(layout, new[] { Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "rgb4x3.png") });
			return layout;
		}

		// The node's menu item clicked, as the toolbar copied from it does.
		static void Click(MTreeViewCC tree, MyTreeNode node, string text)
		{
			tree.FromNodeSelectionChanged(new NodeEventArgs(null, node, NodeEventArgs.Hapened.SelectNode));
			MyContextMenuStrip cm = (MyContextMenuStrip)node.ContextMenuStrip;
			cm._ItemClickedFunction(cm, new ToolStripItemClickedEventArgs(cm.Items.Cast<ToolStripItem>().First(i => i.Text == text)));
		}

		// As Click, with each dialog and message the command shows accepted as offered.
		static void ClickAccepting(MTreeViewCC tree, MyTreeNode node, string text)
		{
			Timer accept = new Timer { Interval = 50 };
			accept.Tick += (s, e) => { foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToArray()) f.DialogResult = DialogResult.OK; };
			accept.Start();
			try { Click(tree, node, text); }
			finally { accept.Dispose(); }
		}

		[Fact]
		public void LayoutDocument_ShowsTheLayoutUndoPutsBack()
		{
			MTreeViewCC tree;
			MTreeNode layout = NewLayout(out tree, new Size(50, 40));
			using (ScrollablePictureBoxUC view = new ScrollablePictureBoxUC())
			{
				view._MTreeNode = layout;
				Click(tree, (MTreeNode)layout.Nodes[0], MStrings.JallaLor_Rotate180);
				Click(tree, layout, MStrings.JallaLor_Undo);
				Assert.Same(layout.Manipulator, view._Hit);
			}
		}

		[Fact]
		public void AutoTile_CutsWideJobToLayoutWidth_UndoMakesItWhole()
		{
			MTreeViewCC tree;
			MTreeNode layout = NewLayout(out tree, new Size(2, 2));
			MTreeNode job = (MTreeNode)layout.Nodes[0];
			job.PysicalDimensionsCM = new SizeF(5, 1);
			// The overlap box is accepted with its offered 1 cm.
			ClickAccepting(tree, job, MStrings.JallaLor_AutoTile);

			// Tiles a layout wide, the last one what is left.
			float[] widths = layout.Nodes.Cast<MTreeNode>().Select(n => n.PysicalDimensionsCM.Width).ToArray();
			Assert.True(widths.Length > 4);
			Assert.Equal(layout.PysicalDimensionsCM.Width, widths.Max(), 1);
			Assert.True(widths.Last() < widths.Max());
			Click(tree, layout, MStrings.JallaLor_Undo);
			Assert.Equal(5, ((MTreeNode)layout.Nodes.Cast<MTreeNode>().Single()).PysicalDimensionsCM.Width, 1);
		}

		[Fact]
		public void AutoPlace_JobWiderThanLayout_LeavesLayoutSize()
		{
			MTreeViewCC tree;
			MTreeNode layout = NewLayout(out tree, new Size(2, 2));
			((MTreeNode)layout.Nodes[0]).PysicalDimensionsCM = new SizeF(5, 1);
			SizeF before = layout.PysicalDimensionsCM;
			ClickAccepting(tree, layout, MStrings.JallaLor_AutoPlace);
			Assert.Equal(before.Height, layout.PysicalDimensionsCM.Height, 2);
		}
	}
}
