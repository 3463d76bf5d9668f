/*
 * Stores a large image as a grid of tiles backed by one data file, keeping only a bounded number
 * of tiles in memory. Create sizes the grid, gives each tile a fixed slot in the file, creates the
 * file and sets the cache bound through MaxAdapt. QueueAddFirst makes a tile resident, reading it
 * back if it was written before, and evicts the least recently used tile once the bound is passed.
 * Eviction and a full flush write a tile only while it is not yet marked saved. All these paths
 * share one lazily opened stream, which SaveAllParts closes and reopens read-only.
 */
using System;
using System.Collections.Generic;
using LanmeNia;
using System.Drawing;
using System.IO;
using BitMiracle.LibTiff;

namespace GarroDex
{
	[Serializable()]
	public class FixedTiledData:MTiledData,IMLineWritable, IMRegionReadable,IMLineReadable,IMThumbnailProvider
	{
		/// <summary>
		/// Edge of a full tile in pixels; file slots are sized from it, not from the actual tile
		/// sizes.
		/// </summary>
		[NonSerialized]
		private static int _tileSectorDimensions=128;

		/// <summary>
		/// Not serialized; OpenFileForRead or CreateFileForWrite reopens it on demand.
		/// </summary>
		[NonSerialized()]
		System.IO.FileStream _fileStream;
		/// <summary>
		/// Uses one tile unless both sides exceed three edges, then does a ceiling division per
		/// axis. With 128, a 1000x500 image gives (1000+127)/128=8 by (500+127)/128=4. A 300x1000
		/// image stays 1x1 because 300 is not above 384.
		/// </summary>
		protected override void SetTileCounts(Size sz, int chcount, int chdepth)
		{
			_tileCount = new System.Drawing.Size(1,1);
			if(sz.Width<(_tileSectorDimensions*2) || sz.Height<(_tileSectorDimensions*2))
				return;
			if(sz.Width>(_tileSectorDimensions*3) && sz.Height>(_tileSectorDimensions*3))
			{
				_tileCount.Width = (sz.Width + _tileSectorDimensions - 1)/ _tileSectorDimensions;
				_tileCount.Height = (sz.Height + _tileSectorDimensions - 1)/ _tileSectorDimensions;
			}
		}

		/// <summary>
		/// Returns if any stream is already open, whatever its access; FileMode.CreateNew makes the
		/// open throw if the file already exists.
		/// </summary>
		private void CreateFileForWrite()
		{
			if(_fileStream!=null)return;
			try
			{
				_fileStream = new FileStream(_dirPath,FileMode.CreateNew,FileAccess.ReadWrite);
			}
			catch(Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Throws if the file is missing; does nothing when a stream of either kind is already
		/// open.
		/// </summary>
		private void OpenFileForRead()
		{
			if(_fileStream!=null)
				return;
			_fileStream = new FileStream(_dirPath,FileMode.Open,FileAccess.Read);
		}

		private void CloseFile()
		{
			if(_fileStream==null)
				return;
			try
			{
				_fileStream.Dispose();
			}catch
			{}
			try
			{
				_fileStream.Close();
			}
			catch
			{}
			_fileStream = null;
		}

		/// <summary>
		/// Once the base class has saved, the stream is closed and reopened read-only so later tile
		/// loads read the flushed file.
		/// </summary>
		public override void SaveAllParts()
		{
			base.SaveAllParts();
			CloseFile();
			OpenFileForRead();
		}

		/// <summary>
		/// Writes each unsaved resident tile to its slot and marks it saved, then frees every
		/// resident tile, leaving the cache empty and the file closed.
		/// </summary>
		protected override void QueueSaveAll()
		{
			foreach(Point pt in _lListReferences)
			{
				if(_tileSaveds[pt.Y,pt.X] == false)
				{
					CreateFileForWrite();
					_tileBitmapDatas[pt.Y,pt.X].SaveData(_fileStream);
					_tileSaveds[pt.Y,pt.X] = true;
				}
				_tileBitmapDatas[pt.Y,pt.X].UnloadData();
			}
			_lListReferences.Clear();

			CloseFile();
		}

		/// <summary>
		/// The list is ordered newest first, so a tile that is already resident is only moved to
		/// the front.
		/// </summary>
		protected override void QueueAddFirst(Point pt)
		{
			OpenFileForRead();

			if(_lListReferences.Contains(pt))
			{
				_lListReferences.Remove(pt);
				_lListReferences.AddFirst(pt);
				return;
			}

			// A tile that was never written has nothing in the file, so it gets fresh,
			// uninitialized memory instead of a read.
			if(_tileSaveds[pt.Y,pt.X] == true)
				_tileBitmapDatas[pt.Y,pt.X].LoadData(_fileStream); // Dosyadan oku.
			else
			{
				CreateFileForWrite();
				_tileBitmapDatas[pt.Y,pt.X].Create();
			}

			_lListReferences.AddFirst(pt);

			// Over the bound, the tail tile is written if unsaved, then freed and dropped, so at
			// most one tile leaves per call.
			if(_lListReferences.Count>_llMaxCount)
			{
				if(_tileSaveds[_lListReferences.Last.Value.Y,_lListReferences.Last.Value.X] == false)
				{
					CreateFileForWrite();
					_tileBitmapDatas[_lListReferences.Last.Value.Y,_lListReferences.Last.Value.X].SaveData(_fileStream); // Dosyaya kaydet
					_tileSaveds[_lListReferences.Last.Value.Y,_lListReferences.Last.Value.X] = true;
				}
				_tileBitmapDatas[_lListReferences.Last.Value.Y,_lListReferences.Last.Value.X].UnloadData();
				_lListReferences.RemoveLast();
			} 
		}

		/// <summary>
		/// The bound is the longer grid side times the factor, capped at the tile count. For 8x4
		/// tiles, 1 gives 8, 3 gives 24 and 5 gives min(40,32)=32. A factor of 0 gives a bound of
		/// 0, which evicts every tile and closes the file, except that images under 10000 pixels
		/// are raised to 1.
		/// </summary>
		public override uint MaxAdapt
		{
			set 
			{
				if(value < 1 && _sz.Width*_sz.Height < 10000)
					value = 1;
				OpenFileForRead();

				uint i = (uint)Math.Max( _tileCount.Width,_tileCount.Height)*value;
				_llMaxCount = (int)Math.Min(i, _tileCount.Width*_tileCount.Height);
				
				while(_lListReferences.Count>_llMaxCount)
				{
					if(_tileSaveds[_lListReferences.Last.Value.Y,_lListReferences.Last.Value.X] == false)
					{
						CreateFileForWrite();
						_tileBitmapDatas[_lListReferences.Last.Value.Y,_lListReferences.Last.Value.X].SaveData(_fileStream); // Dosyaya kaydet
						_tileSaveds[_lListReferences.Last.Value.Y,_lListReferences.Last.Value.X] = true;
					}
					_tileBitmapDatas[_lListReferences.Last.Value.Y,_lListReferences.Last.Value.X].UnloadData();
					_lListReferences.RemoveLast();
				} 
				if(value < 1)
					CloseFile();
			}
		}

		/// <summary>
		/// path is joined to guid + ".dat" with no separator added, so it must end with one for the
		/// file to sit inside the directory.
		/// </summary>
		public override void Create(string path, string guid, System.Drawing.Size newsize, FileImageReader.PixelDescription pxdescription)
		{
			if(newsize.Width<1 || newsize.Height<1)
				throw new MiracleException(ToString()+".Create() size param geçersiz");
			if(pxdescription.ChannelCount<1 || pxdescription.ChannelDepth<1)
				throw new MiracleException(ToString()+".Create() param geçersiz");

			_guid = guid;
			if(!Directory.Exists(path))
				Directory.CreateDirectory(path);

			_dirPath = path;
			_dirPath += guid+".dat";

			_pxDescription = pxdescription;
			_sz = newsize;
			SetTileCounts(newsize,pxdescription.ChannelCount, pxdescription.ChannelDepth);
			InitTiles(newsize);

			CreateFileForWrite();
			_lListReferences = new LinkedList<Point>();
			
			// Set last because the setter reads the tile counts and the reference list built
			// above.
			MaxAdapt = 1;
		}

		/// <summary>
		/// Interior tiles are full squares, and the last column and row take the remainder. For
		/// 1000x500 the last width is 1000-7*128=104 and the last height is 500-3*128=116. A tile's
		/// pixel offset is its row-major index times 128*128, so each tile owns a full-size slot. A
		/// 1x1 grid skips both loops.
		/// </summary>
		protected sealed override void InitTiles(Size sz)
		{
			_tileSaveds = new bool[_tileCount.Height,_tileCount.Width];
			_tileWidths = new int[_tileCount.Width];
			_tileHeights = new int[_tileCount.Height];

			_tileBitmapDatas = new FixedBitmapData[_tileCount.Height,_tileCount.Width];

			int width =  _tileSectorDimensions;
			int height = _tileSectorDimensions;

			int any = 0;
			int yatay = 0;
			int y = 0;
			int thex = 0;
			for(y=0;y<_tileCount.Height-1;y++)
			{
				any = 0;
				thex = 0;
				for(;thex<_tileCount.Width-1;thex++)
				{
					_tileBitmapDatas[y,thex] = new FixedBitmapData(_pxDescription.PixelsStride,
						width,
						height,
						((long)y)*_tileCount.Width*_tileSectorDimensions*_tileSectorDimensions+
						thex*_tileSectorDimensions*_tileSectorDimensions);
					any += width;
				}
				_tileBitmapDatas[y,_tileCount.Width-1] = new FixedBitmapData(_pxDescription.PixelsStride,sz.Width-any,height,
					((long)y)*_tileCount.Width*_tileSectorDimensions*_tileSectorDimensions+
					(_tileCount.Width-1)*_tileSectorDimensions*_tileSectorDimensions);

				// Widths are left for the last-row loop, which fills them for every column.
				_tileHeights[y] = height;
				yatay += height;
			}

			any=0;
			thex=0;
			for(;thex<_tileCount.Width-1;thex++)
			{
				_tileBitmapDatas[_tileCount.Height-1,thex] = new FixedBitmapData(_pxDescription.PixelsStride,
					width,
					sz.Height-yatay,
					((long)(_tileCount.Height-1))*_tileCount.Width*_tileSectorDimensions*_tileSectorDimensions+
					thex*_tileSectorDimensions*_tileSectorDimensions);
				_tileWidths[thex] = width;
				any += width;
			}
			_tileBitmapDatas[_tileCount.Height-1,_tileCount.Width-1] = new FixedBitmapData(_pxDescription.PixelsStride,
				sz.Width-any,
				sz.Height-yatay,
				((long)(_tileCount.Height-1))*_tileCount.Width*_tileSectorDimensions*_tileSectorDimensions+
				(_tileCount.Width-1)*_tileSectorDimensions*_tileSectorDimensions);
			_tileWidths[_tileCount.Width-1] = sz.Width-any;
			_tileHeights[_tileCount.Height-1] = sz.Height-yatay;
		}

		~FixedTiledData()
		{
			Dispose();
		}

		/// <summary>
		/// Errors from closing and deleting are swallowed. The list is cleared rather than nulled,
		/// so a later Dispose has nothing to save.
		/// </summary>
		public override void DeletePerminently()
		{
			if(_tileBitmapDatas!=null)
			{
				foreach(FixedBitmapData td in _tileBitmapDatas)
				{
					td.Dispose();
				}
			}
			_tileBitmapDatas = null;
			_lListReferences.Clear();
			_tileWidths=_tileHeights=null;
			_tileSaveds = null;
			try
			{
				CloseFile();
			}
			catch
			{}
			try
			{
				File.Delete(_dirPath);
			}
			catch
			{}
		}

		public override void Dispose()
		{
			// A tile set whose Create failed has no tiles to save, and the finalizer must not throw.
			if(_lListReferences != null)
			{
				QueueSaveAll();
				QueueUnloadAll();
			}
			CloseFile();
		}
	}
}
