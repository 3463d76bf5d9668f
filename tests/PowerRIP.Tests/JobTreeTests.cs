/*
 * Drives the job tree end to end. Each test builds a tree through the Helpers, runs commands by
 * clicking context-menu items, and saves to and loads from the Archieve folder beside the program.
 * It then checks node counts against the layout manipulator's children, along with print status,
 * modified times and pixels. Tests that save clear the archive first and again in finally, so one
 * test's solution is never loaded by another. Static settings a test changes, such as
 * _MaxLayoutCount or the synchronization context, are put back in finally.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Windows.Forms;
using DockSample;
using Devices;
using Hit;
using Hit.LCMS;
using JallaLor;
using RipStr;
using Xunit;
using static PowerRIP.Tests.Helpers;
using MTreeNode = JallaLor.MTreeViewCC.MTreeNode;
using MDeviceNode = JallaLor.MTreeViewCC.MDeviceNode;

namespace PowerRIP.Tests
{
	public class JobTreeTests
	{
		// A device as CreateNewDevice leaves it once its property dialog is accepted.
		static MDeviceNode NewDevice(MTreeViewCC tree, string name)
		{
			Device d = new MTDevice();
			d.Name = name;
			d.IsParamsOK(Device.PropertyGridLoadType.PhsicalDevice);
			MDeviceNode node = new MDeviceNode(d);
			// SendPrint in the Helpers sends to DeviceNodes[0], so the first device added here is
			// the one that receives the job.
			tree.DeviceNodes.Add(node);
			return node;
		}

		[Fact]
		public void EditMenu_RotateDeleteUndoRedo_OnImportedLayout()
		{
			MTreeViewCC tree = NewTree();
			// Two imported files give two child nodes and two manipulator children; the test keeps
			// checking that these two counts stay equal.
			MTreeNode layout = NewLayout(tree, new Size(50, 40), "Edit1", Data("rgb4x3.png"), Data("rgb4x3.tif"));
			Assert.Equal(2, layout.Nodes.Count);
			Assert.Equal(2, layout.Manipulator.Childs.Length);
			Assert.Equal("rgb4x3.png", layout.Nodes[0].Text);

			MTreeNode job = (MTreeNode)layout.Nodes[0];
			SizeF before = job.PysicalDimensionsCM;
			Click(tree, job, MStrings.JallaLor_Rotate90cw);
			// A 90° turn swaps the sides, so the new width must equal the old height, within 3
			// decimals.
			Assert.Equal(before.Height, job.PysicalDimensionsCM.Width, 3);

			tree.Copy(job);
			tree.Paste(layout);
			// Paste adds a third child to the manipulator; only the manipulator count is checked
			// here.
			Assert.Equal(3, layout.Manipulator.Childs.Length);

			Click(tree, (MTreeNode)layout.Nodes[1], MStrings.JallaLor_Delete);
			Assert.Equal(2, layout.Nodes.Count);
			Assert.Equal(2, layout.Manipulator.Childs.Length);

			// Undo puts back the deleted job; the tree is rebuilt from the restored manipulator.
			Click(tree, layout, MStrings.JallaLor_Undo);
			Assert.Equal(3, layout.Nodes.Count);
			Assert.Equal(3, layout.Manipulator.Childs.Length);
			Click(tree, layout, MStrings.JallaLor_Redo);
			Assert.Equal(2, layout.Nodes.Count);
			// Undo stack trace: rotation and delete are the undo points, and Redo has just
			// reapplied the delete. The first Undo restores the deleted job (3 nodes). The second
			// goes back before the rotation, where the layout had 2 nodes.
			Click(tree, layout, MStrings.JallaLor_Undo);
			Click(tree, layout, MStrings.JallaLor_Undo);
			// Back before the rotation (the paste made no undo point).
			Assert.Equal(2, layout.Nodes.Count);
			// The job is found by its text, and its width is back to the width before the
			// rotation.
			Assert.Equal(before.Width, ((MTreeNode)layout.Nodes["rgb4x3.png"]).PysicalDimensionsCM.Width, 3);
		}

		[Fact]
		public void SaveSolution_KeepsNewestLayoutsAndDeviceQueue_LoadSolutionFindsThem()
		{
			ClearArchive();
			// _MaxLayoutCount is static and so shared by every tree; the finally block restores
			// it.
			UInt16 max = MTreeViewCC._MaxLayoutCount;
			try
			{
				MTreeViewCC tree = NewTree();
				MTreeNode old = NewLayout(tree, new Size(50, 40), "Old", Data("rgb4x3.png"), Data("rgb4x3.tif"));
				// Dated a day back so that, with the limit set to 1 below, Old is the layout that
				// is dropped and Kept is the one saved.
				old._LastModifiedTime = DateTime.Now.AddDays(-1);
				MTreeNode kept = NewLayout(tree, new Size(50, 40), "Kept", Data("rgb4x3.png"), Data("rgb4x3.tif"));
				NewDevice(tree, "Dev1");
				// The queued copy is marked stopped before saving; the load below must keep that
				// status.
				SendPrint(tree, kept)._PrintStatus = MTreeNode.PrintStatus.Stoped;
				MTreeViewCC._MaxLayoutCount = 1;
				tree.SaveSolution();

				// A bare tree that gets everything from LoadSolution, so whatever it shows came
				// from the archive.
				MTreeViewCC loaded = new MTreeViewCC();
				loaded.LoadSolution();
				TreeNodeCollection edit = loaded.Nodes["Project"].Nodes["Edit"].Nodes;
				Assert.Single(edit.Cast<TreeNode>());
				MTreeNode layout = (MTreeNode)edit["Kept"];
				// The same GUID shows this is the saved layout itself, not a new one with the same
				// name.
				Assert.Equal(kept.GUID, layout.GUID);
				Assert.Equal(new[] { "rgb4x3.png", "rgb4x3.tif" }, layout.Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray());
				Assert.Equal(2, layout.Manipulator.Childs.Length);
				MDeviceNode dev = (MDeviceNode)loaded.DeviceNodes["Dev1"];
				MTreeNode queued = (MTreeNode)dev.Nodes[0];
				Assert.Equal("Kept", queued.Text);
				Assert.Equal(2, queued.Manipulator.Childs.Length);
				// A stopped job stays stopped: it does not print again at the next start.
				Assert.Equal(MTreeNode.PrintStatus.Stoped, queued._PrintStatus);
				// The only queued job is stopped, so nothing counts as printing or waiting.
				Assert.False(loaded.HavePrintingOrWaiting);
			}
			finally
			{
				MTreeViewCC._MaxLayoutCount = max;
				ClearArchive();
			}
		}

		[Fact]
		public void SaveSolution_LayoutWithImage_OpensAgainWithItsPixelsFromTheArchive()
		{
			ClearArchive();
			try
			{
				MTreeViewCC tree = NewTree();
				NewLayout(tree, new Size(50, 40), "Saved", Data("rgb4x3.png"), Data("rgb4x3.tif"));
				tree.SaveSolution();
				// As at a new start: the image data is only in the archive.
				typeof(MDataPyramidCollection).GetField("_dicPyramid", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
				MTreeViewCC loaded = new MTreeViewCC();
				loaded.LoadSolution();
				MTreeNode job = (MTreeNode)loaded.Nodes["Project"].Nodes["Edit"].Nodes["Saved"].Nodes["rgb4x3.png"];
				// The colour is checked within a range, so that thumbnail resampling can move each
				// channel a few levels.
				using (Bitmap bm = (Bitmap)job.Manipulator.GetThumbnail(new Size(40, 30)))
				{
					Color c = bm.GetPixel(15, 25);
					Assert.InRange(c.R, 190, 210);
					Assert.InRange(c.G, 90, 110);
					Assert.InRange(c.B, 40, 60);
				}
			}
			finally { ClearArchive(); }
		}

		// File > Layouts reads each saved layout again to list it; the copies it drops must not
		// switch off the open layout's image.
		[Fact]
		public void SavedLayout_ReadAgainForTheLayoutsList_KeepsItsImageReadable()
		{
			ClearArchive();
			try
			{
				string png = Path.Combine(Path.GetTempPath(), "powerrip-redtop.png");
				using (Bitmap bm = new Bitmap(200, 100))
				{
					// Top half red, bottom half blue, so a line read from each half must differ.
					using (Graphics g = Graphics.FromImage(bm)) { g.Clear(Color.Blue); g.FillRectangle(Brushes.Red, 0, 0, 200, 50); }
					bm.Save(png, ImageFormat.Png);
				}
				MTreeViewCC tree = NewTree();
				NewLayout(tree, new Size(50, 40), "Saved", png);
				tree.SaveSolution();
				typeof(MDataPyramidCollection).GetField("_dicPyramid", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
				MTreeViewCC loaded = new MTreeViewCC();
				loaded.LoadSolution();
				MDataManipulator image = (MDataManipulator)((MTreeNode)loaded.Nodes["Project"].Nodes["Edit"].Nodes["Saved"].Nodes["powerrip-redtop.png"]).Manipulator;
				DeviceContext dc = new DeviceContext(new SizeF(1f, 1f), image.Resolution, LcmsWrapper.TYPE_RGB_8, false, false);
				byte[] red = ReadLine(image, 100, image.Size.Width, dc);
				Assert.NotEqual(red, ReadLine(image, 900, image.Size.Width, dc));

				foreach (string mit in Directory.GetFiles(Path.Combine(Application.StartupPath, "Archieve", "Layouts"), "*.mit"))
					using (FileStream fs = File.OpenRead(mit)) new BinaryFormatter().Deserialize(fs);
				GC.Collect();
				// Forces any finalizers of those dropped copies to run before the image is read
				// again.
				GC.WaitForPendingFinalizers();

				Assert.Equal(red, ReadLine(image, 100, image.Size.Width, dc));
			}
			finally { ClearArchive(); }
		}

		// Completions come back on the pool, so the engine's error box there does not stop the test.
		class PoolContext : SynchronizationContext { }

		[Fact]
		public void PrintQueue_TimerStartsWaitingJob_EndsCanceledAtProtectionError()
		{
			// Kept so that the finally block can reinstall the test thread's own context.
			SynchronizationContext saved = SynchronizationContext.Current;
			try
			{
				MTreeViewCC tree = NewTree();
				MTreeNode layout = NewLayout(tree, new Size(50, 40), "Print1", Data("rgb4x3.png"), Data("rgb4x3.tif"));
				NewDevice(tree, "Dev2");
				MTreeNode job = SendPrint(tree, layout);
				// The job is waiting right after it is sent, before any timer tick.
				Assert.True(tree.HavePrintingOrWaiting);
				// Set after the controls are made, as making one installs the UI context.
				SynchronizationContext.SetSynchronizationContext(new PoolContext());

				// Waits at most 20 s, pumping messages with DoEvents so the queue's timer can tick
				// and start the waiting job.
				DateTime end = DateTime.Now.AddSeconds(20);
				while (tree.HavePrintingOrWaiting && DateTime.Now < end)
				{
					Application.DoEvents();
					Thread.Sleep(50);
				}
				Assert.False(tree.HavePrintingOrWaiting);
				Assert.Equal(MTreeNode.PrintStatus.Canceled, job._PrintStatus);
				// The canceled job stays under its device node instead of being moved elsewhere.
				Assert.IsType<MDeviceNode>(job.Parent);
			}
			finally
			{
				SynchronizationContext.SetSynchronizationContext(saved);
				ClearArchive();
			}
		}

		[Fact]
		public void OpenLayouts_SavedLayoutKeepsItsLastModifiedTime()
		{
			ClearArchive();
			// This test builds its tree through the explorer form, not NewTree, so it installs the
			// notifier itself.
			RipMnpRegisters._nodeHandlerNotifier = new NodeHandlerNotifier();
			try
			{
				using (RipSolutionExplorerForm explorer = new RipSolutionExplorerForm())
				{
					explorer.InitMainNodes();
					MTreeNode layout = explorer.Tree.AddNewMainManipulator(new Size(10, 10), "Dated", "");
					// A fixed date with seconds, so a load that reset the time or rounded it would
					// fail the check.
					DateTime modified = new DateTime(2020, 1, 2, 3, 4, 5);
					layout._LastModifiedTime = modified;
					explorer.SaveSolution();
					// Removed from the tree, so OpenLayouts must bring the layout back from the
					// archive.
					layout.Remove();

					Accepting(explorer.OpenLayouts);
					Assert.Equal(modified, ((MTreeNode)explorer.Tree.Nodes[0].Nodes[0].FirstNode)._LastModifiedTime);
				}
			}
			finally { ClearArchive(); }
		}
	}
}
