/*
 * Splits an image size into a given grid of tiles whose boundaries are spread proportionally, so
 * tile sizes differ by at most one pixel. It also maps between pixel positions, tile indices and
 * row-major integer indices.
 */
using System.Drawing;

namespace GarroDex
{
	public struct FlexTileUtility
	{
		private Size _sz;
		private Size _tileCount; // Yatay,Düşey Tile miktarı

		public Size Size
		{ get{ return _sz; } }
		public Size TileCount
		{ get{ return _tileCount; } }

		public FlexTileUtility(Size sz, Size tileCount)
		{
			_sz = sz;
			_tileCount = tileCount;
		}

		/// <summary>
		/// The left edge is floor(W*i/n). Splitting W=10 into 3 gives 0, 3 and 6, so the widths are
		/// 3, 3 and 4, and the last tile takes what remains.
		/// </summary>
		public int TileLeft(int hIndex)
		{
			return (_sz.Width* hIndex) / _tileCount.Width;
		}

		public int TileTop(int vIndex)
		{
			return (_sz.Height* vIndex) / _tileCount.Height;
		}

		public Point TileTopLeft(Point ptIndex)
		{
			return new Point(TileLeft(ptIndex.X),TileTop(ptIndex.Y));
		}

		public int TileWidth(int hIndex)
		{
			if(hIndex != _tileCount.Width-1)
				return TileLeft(hIndex+1)-TileLeft(hIndex);
			else
				return _sz.Width - TileLeft(hIndex);

		}

		public int TileHeight(int vIndex)
		{
			if(vIndex != _tileCount.Height-1)
				return TileTop(vIndex+1)-TileTop(vIndex);
			else
				return _sz.Height - TileTop(vIndex);
		}

		public Size TileSize(Point ptIndex)
		{
			return new Size(TileWidth(ptIndex.X),TileHeight(ptIndex.Y));
		}

		public Rectangle TileRectangle(Point ptIndex)
		{
			return new Rectangle(TileTopLeft(ptIndex),TileSize(ptIndex));
		}

		public int PointToIntIndex(Point ptIndex)
		{
			return ptIndex.Y*_tileCount.Width+ptIndex.X;
		}

		public Point IntToPointIndex(int index)
		{
			return new Point(index%_tileCount.Width,index/_tileCount.Width);
		}

		/// <summary>
		/// Steps one tile sideways, or one grid row by adding or subtracting the grid width; there
		/// is no bounds check, so results can fall outside the grid.
		/// </summary>
		public int IterateValIndex(int index, bool vert, bool rew)
		{
			if(!vert)
			{
				if(rew)
					return index-1;
				else
					return index+1;
			}
			else
			{
				if(rew)
					return index-_tileCount.Width;
				else
					return index+_tileCount.Width;
			}
		}

		public Point IterateValIndex(Point pt, bool vert, bool rew)
		{
			if(!vert)
			{
				if(rew)
					return new Point(pt.X-1,pt.Y);
				else
					return new Point(pt.X+1,pt.Y);
			}
			else
			{
				if(rew)
					return new Point(pt.X,pt.Y-1);
				else
					return new Point(pt.X,pt.Y+1);
			}
		}

		/// <summary>
		/// Clamps the point into the image, then finds the tile as ((x+1)*n-1)/W, the inverse of
		/// TileLeft. With W=10 and n=3, x=2 gives 8/10=0, x=3 gives 11/10=1 and x=6 gives 20/10=2,
		/// which matches the lefts 0, 3 and 6. The in-tile offset is x minus that left edge.
		/// </summary>
		public void PointToTilePoint(Point ptRequest, out Point ptTileIndex, out Point ptInTile)
		{
			if(ptRequest.X<0)
				ptRequest.X=0;
			if(ptRequest.X>=_sz.Width)
				ptRequest.X=_sz.Width-1;
			if(ptRequest.Y<0)
				ptRequest.Y=0;
			if(ptRequest.Y>=_sz.Height)
				ptRequest.Y=_sz.Height-1;

			ptTileIndex = ptInTile = Point.Empty;
			ptTileIndex = new Point(((ptRequest.X+1)*_tileCount.Width-1)/_sz.Width,((ptRequest.Y+1)*_tileCount.Height-1)/_sz.Height);
			ptInTile = new Point(ptRequest.X-TileLeft(ptTileIndex.X),ptRequest.Y-TileTop(ptTileIndex.Y));
		}
	}
}
