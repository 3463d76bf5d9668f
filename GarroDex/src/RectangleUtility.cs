/*
 * Static helpers that mirror rectangles by negating their width or height, mirror them within a
 * containing size, swap their axes, and truncate float rectangles to integers.
 */
using System.Drawing;

namespace GarroDex
{
	public static class RectangleUtility
	{
		/// <summary>
		/// Empty input is returned unchanged. Example: X 10, Width 5 becomes X 15, Width -5, then X
		/// 14, so the negated rectangle starts from the opposite edge of pixels 10 to 14.
		/// </summary>
		public static Rectangle InversHorizontal(Rectangle rc)
		{
			if (rc.IsEmpty)
				return rc;

			rc.X += rc.Width;
			rc.Width *= -1;
			if (rc.Width > 0)
				rc.X += 1;
			else
				rc.X -= 1;
			return rc;
		}

		public static Rectangle InversVertical(Rectangle rc)
		{
			if (rc.IsEmpty)
				return rc;

			rc.Y += rc.Height;
			rc.Height *= -1;
			if (rc.Height > 0)
				rc.Y += 1;
			else
				rc.Y -= 1;
			return rc;
		}

		public static RectangleF InversHorizontal(RectangleF rc)
		{
			if (rc.IsEmpty)
				return rc;

			rc.X += rc.Width;
			rc.Width *= -1;
			if (rc.Width > 0)
				rc.X += 1;
			else
				rc.X -= 1;
			return rc;
		}

		public static RectangleF InversVertical(RectangleF rc)
		{
			if (rc.IsEmpty)
				return rc;

			rc.Y += rc.Height;
			rc.Height *= -1;
			if (rc.Height > 0)
				rc.Y += 1;
			else
				rc.Y -= 1;
			return rc;
		}

		/// <summary>
		/// Negates the chosen axis, then measures the start from the far side of sz. Example: width
		/// 100 and X 10, Width 5 becomes X 14, Width -5, then X 86.
		/// </summary>
		public static Rectangle InversForSize(Rectangle rc, Size sz, bool h, bool v)
		{
			if (rc.IsEmpty)
				return rc;
			if (h)
			{
				rc = InversHorizontal(rc);
				rc.X = sz.Width - rc.X;
			}
			if (v)
			{
				rc = InversVertical(rc);
				rc.Y = sz.Height - rc.Y;
			}
			return rc;
		}

		public static RectangleF InversForSize(RectangleF rc, SizeF sz, bool h, bool v)
		{
			if (rc.IsEmpty)
				return rc;
			if (h)
			{
				rc = InversHorizontal(rc);
				rc.X = sz.Width - rc.X;
			}
			if (v)
			{
				rc = InversVertical(rc);
				rc.Y = sz.Height - rc.Y;
			}
			return rc;
		}


		/// <summary>
		/// Swaps X with Y and Width with Height, transposing the rectangle across the diagonal.
		/// </summary>
		public static Rectangle Vertical(Rectangle rc)
		{
			Rectangle rcNew = rc;
			rcNew.X = rc.Y;
			rcNew.Y = rc.X;
			rcNew.Width = rc.Height;
			rcNew.Height = rc.Width;

			return rcNew;
		}

		public static RectangleF Vertical(RectangleF rc)
		{
			RectangleF rcNew = rc;
			rcNew.X = rc.Y;
			rcNew.Y = rc.X;
			rcNew.Width = rc.Height;
			rcNew.Height = rc.Width;

			return rcNew;
		}

		/// <summary>
		/// Each cast truncates toward zero, so 2.7 becomes 2 and -1.5 becomes -1.
		/// </summary>
		public static Rectangle RCFToRC(RectangleF rcF)
		{
			return new Rectangle((int)rcF.X, (int)rcF.Y, (int)rcF.Width, (int)rcF.Height);
		}
    }
}
