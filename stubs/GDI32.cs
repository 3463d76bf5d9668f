// Stands in for the GDI32 helper library (a wrapper over Windows gdi32.dll that drew XOR rubber-band
// rectangles through SetROP2). gdi32 is Windows-only; this draws the same dashed frame with
// System.Drawing: a white line under a dashed black one, so it shows on any picture. Unlike XOR,
// drawing a frame again does not erase it; the view's next repaint does.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace GDI32
{
	/// <summary>Win32 pen styles, with the values of System.Drawing's DashStyle.</summary>
	public enum PenStyles
	{
		PS_DOT = 2,
		PS_DASHDOTDOT = 4,
	}

	public class GDI32
	{
		public PenStyles PenStyle { get; set; } = PenStyles.PS_DOT;

		/// <summary>Frames the rectangle spanned by two corner points given in any order.</summary>
		public void DrawRectangle(Graphics g, Point p1, Point p2)
		{
			Rectangle rc = Rectangle.FromLTRB(Math.Min(p1.X, p2.X), Math.Min(p1.Y, p2.Y), Math.Max(p1.X, p2.X), Math.Max(p1.Y, p2.Y));
			using (Pen under = new Pen(Color.White))
			using (Pen over = new Pen(Color.Black))
			{
				over.DashStyle = (DashStyle)PenStyle;
				g.DrawRectangle(under, rc);
				g.DrawRectangle(over, rc);
			}
		}
	}
}
