using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Hit;
using JallaLor;
using Xunit;
using MTreeNode = JallaLor.MTreeViewCC.MTreeNode;
using MyTreeNode = JallaLor.MTreeViewCC.MyTreeNode;
using MyContextMenuStrip = JallaLor.MTreeViewCC.MyContextMenuStrip;
using NodeEventArgs = JallaLor.NodeHandlerNotifier.NodeEventArgs;

namespace PowerRIP.Tests
{
	static class Helpers
	{
		public static string Data(string name)
		{
			return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", name);
		}

		// The tree as RipMainForm builds it: the notifier first, then the tree with its main nodes.
		public static MTreeViewCC NewTree()
		{
			GarroDex.MDataPyramid._tempDirPath = Path.Combine(Path.GetTempPath(), "powerrip-tests");
			RipMnpRegisters._nodeHandlerNotifier = new NodeHandlerNotifier();
			MTreeViewCC tree = new MTreeViewCC();
			tree.InitMainNodes();
			return tree;
		}

		// A layout of szCM in the tree, holding the files imported as its Import item does.
		public static MTreeNode NewLayout(MTreeViewCC tree, Size szCM, string name, params string[] files)
		{
			MTreeNode layout = tree.AddNewMainManipulator(szCM, name, "");
			tree.Import(layout, files);
			return layout;
		}

		// Another view selects the node, then its context menu item is clicked, as the toolbar
		// copied from that menu does.
		public static void Click(MTreeViewCC tree, MyTreeNode node, string text)
		{
			tree.FromNodeSelectionChanged(new NodeEventArgs(null, node, NodeEventArgs.Hapened.SelectNode));
			MyContextMenuStrip cm = (MyContextMenuStrip)node.ContextMenuStrip;
			ToolStripItem item = cm.Items.Cast<ToolStripItem>().First(i => i.Text == text);
			Assert.True(item.Enabled, text);
			cm._ItemClickedFunction(cm, new ToolStripItemClickedEventArgs(item));
		}

		// Runs the command with each dialog and message it shows accepted as offered (boxes
		// other threads show are theirs).
		public static void Accepting(Action command)
		{
			Timer accept = new Timer { Interval = 50 };
			accept.Tick += (s, e) => { foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal && !f.InvokeRequired).ToArray()) f.DialogResult = DialogResult.OK; };
			accept.Start();
			try { command(); }
			finally { accept.Dispose(); }
		}

		// The layout sent to print on the tree's one device; returns the queued copy.
		public static MTreeNode SendPrint(MTreeViewCC tree, MTreeNode layout)
		{
			Accepting(() => tree.SendPrint(layout));
			return (MTreeNode)tree.DeviceNodes[0].LastNode;
		}

		// Empties the archive the tree saves into beside the program.
		public static string ClearArchive()
		{
			string archive = Path.Combine(Application.StartupPath, "Archieve");
			if (Directory.Exists(archive)) Directory.Delete(archive, true);
			return archive;
		}

		// Line of an RGB read, width px from x 0, through the device context.
		public static unsafe byte[] ReadLine(MDataManipulator mnp, uint line, int width, DeviceContext dc)
		{
			byte[] buf = new byte[width * 3];
			fixed (byte* p = buf)
				mnp.ReadLine(p, line, 0, (uint)width, dc);
			return buf;
		}

		// A layout of size px at 96 dpi holding one red image over the child rectangle (px).
		public static HIT RedLayout(Size size, Rectangle child)
		{
			string png = Path.Combine(Path.GetTempPath(), "powerrip-red.png");
			using (Bitmap bm = new Bitmap(child.Width, child.Height))
			{
				using (Graphics g = Graphics.FromImage(bm)) g.Clear(Color.Red);
				bm.Save(png, System.Drawing.Imaging.ImageFormat.Png);
			}
			MDataManipulator mnp = MDataManipulator.Fabric(png, null, null);
			mnp.PysicalDimensionsINCH = new SizeF(child.Width / 96f, child.Height / 96f);
			mnp.PysicalLocationINCH = new PointF(child.X / 96f, child.Y / 96f);
			HIT hit = new HIT(size, new SizeF(96, 96), PointF.Empty, null);
			hit.AddManipulator(mnp);
			return hit;
		}

		// A 1 x 0.5 inch PNG at 96 dpi: red on its left half, blue on its right.
		public static string RedBluePng()
		{
			string png = Path.Combine(Path.GetTempPath(), "powerrip-redblue.png");
			using (Bitmap bm = new Bitmap(96, 48, PixelFormat.Format24bppRgb))
			{
				using (Graphics g = Graphics.FromImage(bm))
				{
					g.Clear(Color.Blue);
					g.FillRectangle(Brushes.Red, 0, 0, 48, 48);
				}
				bm.SetResolution(96, 96);
				bm.Save(png, ImageFormat.Png);
			}
			return png;
		}

		// The PDFs the CUPS PDF printer "PDF" has written: its folder is cups-pdf.conf's Out.
		public static string[] Pdfs()
		{
			string dir = "/var/spool/cups-pdf/${USER}";
			foreach (string line in File.ReadAllLines("/etc/cups/cups-pdf.conf"))
				if (line.StartsWith("Out ")) dir = line.Substring(4).Trim();
			dir = dir.Replace("${HOME}", Environment.GetEnvironmentVariable("HOME")).Replace("${USER}", Environment.UserName);
			return Directory.Exists(dir) ? Directory.GetFiles(dir, "*.pdf") : new string[0];
		}

		// Once CUPS has no job left for "PDF", the PDFs written since before, oldest first.
		public static string[] NewPdfs(string[] before)
		{
			for (int i = 0; i < 300 && Run("lpstat", "-o PDF") != ""; i++) System.Threading.Thread.Sleep(200);
			return Pdfs().Except(before).OrderBy(File.GetLastWriteTime).ToArray();
		}

		// The PDF's first page drawn at 100 dpi (poppler's pdftoppm).
		public static Bitmap PdfPage(string pdf)
		{
			string png = Path.Combine(Path.GetTempPath(), "powerrip-page");
			Run("pdftoppm", "-r 100 -png -singlefile \"" + pdf + "\" \"" + png + "\"");
			using (Bitmap page = new Bitmap(png + ".png")) return new Bitmap(page);
		}

		static string Run(string file, string args)
		{
			using (Process p = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true }))
			{
				string output = p.StandardOutput.ReadToEnd();
				p.WaitForExit();
				return output.Trim();
			}
		}
	}
}
