using System;
using System.Drawing;

namespace JallaLor
{
	/// <summary>
	/// Snaps a dragged child. On each axis the child's near or far edge is pulled onto the
	/// parent's edges or onto an edge of another child when it lies within snap pixels; the
	/// closest such edge wins, otherwise the wanted position is kept.
	/// </summary>
	public static class ReLocalizer
	{
		public static float reqLocXfloat(SizeF parentPx, RectangleF[] childRects, int selIdx, int snap, PointF wanted)
		{
			return Snap(wanted.X, parentPx.Width, childRects, selIdx, snap, true);
		}

		public static float reqLocYfloat(SizeF parentPx, RectangleF[] childRects, int selIdx, int snap, PointF wanted)
		{
			return Snap(wanted.Y, parentPx.Height, childRects, selIdx, snap, false);
		}

		private static float Snap(float pos, float parentLen, RectangleF[] childRects, int selIdx, int snap, bool horizontal)
		{
			bool hasSel = childRects != null && selIdx >= 0 && selIdx < childRects.Length;
			float len = hasSel ? (horizontal ? childRects[selIdx].Width : childRects[selIdx].Height) : 0f;
			float best = pos;
			float bestDist = snap + 1;
			Edge(0f, len, pos, snap, ref best, ref bestDist);
			Edge(parentLen, len, pos, snap, ref best, ref bestDist);
			if (childRects != null)
			{
				for (int i = 0; i < childRects.Length; i++)
				{
					if (i == selIdx) continue;
					Edge(horizontal ? childRects[i].Left : childRects[i].Top, len, pos, snap, ref best, ref bestDist);
					Edge(horizontal ? childRects[i].Right : childRects[i].Bottom, len, pos, snap, ref best, ref bestDist);
				}
			}
			return best;
		}

		/// <summary>
		/// Tries the near edge onto e, then the far edge onto e; one within snap pixels of pos and
		/// closer than the best so far becomes the best.
		/// </summary>
		private static void Edge(float e, float len, float pos, int snap, ref float best, ref float bestDist)
		{
			float[] cands = { e, e - len };
			foreach (float c in cands)
			{
				float d = Math.Abs(c - pos);
				if (d <= snap && d < bestDist)
				{
					bestDist = d;
					best = c;
				}
			}
		}
	}
}
