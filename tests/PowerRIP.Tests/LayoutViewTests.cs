/*
 * Checks two windows by showing them and reading back what they display. One test renders a layout
 * node in a RipDoc at double scale, captures its picture box to a bitmap and measures the red and
 * white areas with Bounds. The other starts a cost estimate for a plain device and waits until the
 * result box reports it. The constructor points the pyramid temp folder at a temp path before each
 * test.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DockSample;
using Hit;
using JallaLor;
using PowerRIP.GalroFen;
using Xunit;
using MTreeNode = JallaLor.MTreeViewCC.MTreeNode;

namespace PowerRIP.Tests
{
	public class LayoutViewTests
	{
		public LayoutViewTests()
		{
			// The program takes its pyramid folder from its settings (RipMainForm); here a temp one.
			GarroDex.MDataPyramid._tempDirPath = Path.Combine(Path.GetTempPath(), "powerrip-layoutview");
		}

		[Fact]
		public void RipDocDrawsTheNodesChildScaled()
		{
			using (RipDoc doc = new RipDoc())
			{
				doc.Size = new Size(500, 400);
				// 60x60 px with a red 20x20 px child 10 px in from its top-left corner.
				doc.MTreeNode = new MTreeNode(Helpers.RedLayout(new Size(60, 60), new Rectangle(10, 10, 20, 20)));
				doc.Show();
				Application.DoEvents();
				// At scale 2 the 60x60 page becomes 120x120 of white and the 20x20 child becomes
				// 40x40, offset 10 * 2 = 20 px from the page corner, as the asserts check.
				doc.ViewScale = new SizeF(2, 2);

				ScrollablePictureBoxUC view = doc.Controls.OfType<ScrollablePictureBoxUC>().Single();
				PictureBox pb = view.Controls.OfType<ScrollablePictureBoxUC.MyPictureBox>().Single();
				using (Bitmap shot = new Bitmap(pb.Width, pb.Height))
				{
					pb.DrawToBitmap(shot, new Rectangle(Point.Empty, pb.Size));
					Rectangle red = Bounds(shot, c => c.R > 200 && c.G < 100 && c.B < 100);
					Rectangle white = Bounds(shot, c => c.R > 240 && c.G > 240 && c.B > 240);
					Assert.Equal(new Size(40, 40), red.Size);
					Assert.Equal(new Size(120, 120), white.Size);
					Assert.Equal(new Point(white.X + 20, white.Y + 20), red.Location);
				}
			}
		}

		/// <summary>
		/// Returns the smallest rectangle holding every matching pixel; r stays -1 when none
		/// matches, giving Rectangle.Empty. For example, matches at (3,4) and (5,7) give
		/// FromLTRB(3, 4, 6, 8), which is 3 wide and 4 high.
		/// </summary>
		static Rectangle Bounds(Bitmap bm, Func<Color, bool> match)
		{
			int l = int.MaxValue, t = int.MaxValue, r = -1, b = -1;
			for (int y = 0; y < bm.Height; y++)
				for (int x = 0; x < bm.Width; x++)
					if (match(bm.GetPixel(x, y)))
					{
						l = Math.Min(l, x); t = Math.Min(t, y); r = Math.Max(r, x); b = Math.Max(b, y);
					}
			return r < 0 ? Rectangle.Empty : Rectangle.FromLTRB(l, t, r + 1, b + 1);
		}

		[Fact]
		public void CostEstimatorShowsTheMessageOfADeviceWithoutEstimate()
		{
			using (CostEstimatorForm form = new CostEstimatorForm())
			{
				form.Show();
				form._Create(new Devices.Device(), new HIT(new Size(10, 10), new SizeF(96, 96), PointF.Empty, null));
				Control result = form.Controls.Find("txtResult", true).Single();
				DateTime end = DateTime.Now.AddSeconds(20);
				// Polls the message loop for up to 20 seconds until the text mentions
				// CostEstimate, so the assert does not run before the result is shown.
				while (!result.Text.Contains("CostEstimate") && DateTime.Now < end)
				{
					Application.DoEvents();
					System.Threading.Thread.Sleep(10);
				}
				Assert.Equal("Bu device CostEstimate i desteklemez.", result.Text);
			}
		}
	}
}
