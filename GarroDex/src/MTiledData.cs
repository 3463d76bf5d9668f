/*
 * Stores a large image as a grid of MBitmapData tiles, each saved as its own file in a
 * per-instance directory, and keeps only a bounded number of them loaded. A linked list orders
 * loaded tiles by last use: QueueAddFirst loads or creates a tile on access, and when over the
 * limit set through MaxAdapt it saves the least recently used tile if written, then unloads it.
 * WriteLine and ReadLine map an image line to a tile row or column and walk its tiles in either
 * direction. ReadRegion splits a rectangle into per-tile rectangles ordered for the reading
 * direction. A Create overload or deserialization must set up the state before any access.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using LanmeNia;
using static GarroDex.FileImageReader;
using System.IO;
using System.Runtime.InteropServices;

namespace GarroDex
{
    [Serializable]
    public class MTiledData : IMLineWritable, IMRegionReadable, IMLineReadable, IMThumbnailProvider, IDisposable
    {
        /// <summary>
        /// Target tile edge in pixels used by SetTileCounts; being static, it is shared by every
        /// instance.
        /// </summary>
        [NonSerialized]
        static int _tilePxDimension=64;

        /// <summary>
        /// Width is the number of tile columns and Height the number of tile rows.
        /// </summary>
        protected Size _tileCount;
        /// <summary>
        /// Pixel width of each tile column and pixel height of each tile row; each array sums to
        /// the matching side of _sz.
        /// </summary>
        protected int[] _tileWidths;
        protected int[] _tileHeights;

        protected Size _sz;
        protected PixelDescription _pxDescription;
        /// <summary>
        /// Indexed [row, column], while file names and Points use the other order, X as column and
        /// Y as row.
        /// </summary>
        protected MBitmapData[,] _tileBitmapDatas;
        /// <summary>
        /// Same indexing as the tiles; true once SaveData has written the tile's file and no
        /// WriteLine has touched the tile since, so eviction can skip saving it.
        /// </summary>
        protected bool[,] _tileSaveds;

        /// <summary>
        /// Grid positions of loaded tiles, most recently used first; QueueAddFirst and the MaxAdapt
        /// setter keep its length at or below _llMaxCount.
        /// </summary>
        protected LinkedList<Point> _lListReferences;
        protected int _llMaxCount;

        protected string _dirPath;
        protected string _guid;

        public string DirPath
        {
            get { return _dirPath; }
        }

        public string GUID
        {
            get { return _guid; }
        }

        protected Bitmap _bm;

        public virtual void Create(string path, string guid, Size newsize, PixelDescription pxdescription)
        {
            throw new Exception("tiledData -> olmayan fonk!");
        }

        /// <summary>
        /// Builds an empty tiled image: after validation it makes the tile directory, picks the
        /// grid, constructs the tiles and sets the cache limit. The id is the first 10 characters
        /// of the GUID's default string form and is appended to path as given, so path supplies any
        /// trailing separator.
        /// </summary>
        public virtual void Create(string path, Size newsize, PixelDescription pxdescription)
        {
            //1-param control
            if (newsize.Width < 1 || newsize.Height < 1)
                throw new MiracleException(ToString() + ".Create() size param geçersiz");
            if (pxdescription.ChannelCount < 1 || pxdescription.ChannelDepth < 1)
                throw new MiracleException(ToString() + ".Create() param geçersiz");

            //2-create directory
            _guid = Guid.NewGuid().ToString().Substring(0, 10);
            path = path + _guid;
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
            _dirPath = path;

            //3-initialise
            _pxDescription = pxdescription;
            _sz = newsize;
            // The grid must be chosen before InitTiles, which sizes its arrays from _tileCount.
            SetTileCounts(newsize, pxdescription.ChannelCount, pxdescription.ChannelDepth);

            InitTiles(newsize);

            //9
            _lListReferences = new LinkedList<Point>();
            // Needs the list created just above, because the setter trims it.
            MaxAdapt = 1;
        }

        /// <summary>
        /// Adopts an existing [row, column] tile array: column widths come from the first row, row
        /// heights from the first column, and the image size is their sum, so every tile in one
        /// column must share a width and every tile in one row a height. Each tile is written to
        /// the new directory as m_column_row.mdf and marked saved.
        /// </summary>
        public virtual void Create(string path, PixelDescription pxdescription, MBitmapData[,] tiles)
        {
            if (tiles == null)
                throw new MiracleException(ToString() + ".Create() param geçersiz!");
            if (pxdescription.ChannelCount < 1 || pxdescription.ChannelDepth < 1)
                throw new MiracleException(ToString() + ".Create() param geçersiz");

            //2-create directory
            _guid = Guid.NewGuid().ToString().Substring(0, 10);
            // In this overload a backslash separates path and id.
            path = path + "\\" + GUID;
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
            _dirPath = path;

            //3-initialise
            _pxDescription = pxdescription;
            _tileWidths = new int[tiles.GetLength(1)];
            _tileHeights = new int[tiles.GetLength(0)];
            _tileSaveds = new bool[tiles.GetLength(0), tiles.GetLength(1)];
            _sz.Width = 0;
            for (int i = 0; i < tiles.GetLength(1); i++)
            {
                _tileWidths[i] = tiles[0, i].Width;
                _sz.Width += tiles[0, i].Width;
            }
            _sz.Height = 0;
            for (int i = 0; i < tiles.GetLength(0); i++)
            {
                _tileHeights[i] = tiles[i, 0].Height;
                _sz.Height += tiles[i, 0].Height;
            }

            // The caller's array itself is kept, so later changes to it reach this object.
            _tileBitmapDatas = tiles;
            _tileCount = new Size(tiles.GetLength(1), tiles.GetLength(0));

            //4-save each tile
            for (int i = 0; i < tiles.GetLength(0); i++)
            {
                for (int j = 0; j < tiles.GetLength(1); j++)
                {
                    _tileBitmapDatas[i, j].SaveData(_dirPath + "\\m_" + j.ToString() + "_" + i.ToString() + ".mdf");
                    _tileSaveds[i, j] = true;
                }
            }

            //9
            _lListReferences = new LinkedList<Point>();
            // Set only after _tileCount is known, since the setter reads it.
            MaxAdapt = 1;
            // Clears the usage list; the list is still empty here, so nothing is unloaded.
            SaveAllParts();
        }

        /// <summary>
        /// Sets how many tiles may stay loaded: the larger of the column and row counts times
        /// value, capped at the total tile count, so value 1 keeps one whole tile row or column,
        /// which is what a single WriteLine or ReadLine touches. Example: a 31 by 15 grid with
        /// value 2 gives min(62, 465) = 62. Value 0 is raised to 1 only for images under 10,000
        /// pixels. Tiles over the new limit are evicted from the least recently used end, saving
        /// written ones first.
        /// </summary>
        public virtual uint MaxAdapt
        { 
            set 
            {
                if (value < 1 && _sz.Width * _sz.Height < 10000)//small size
                    value = 1;
                uint huchar = (uint)Math.Max(_tileCount.Width, _tileCount.Height);
                huchar *= value;
                _llMaxCount = (int)Math.Min(huchar, _tileCount.Width * _tileCount.Height);

                while (_lListReferences.Count > _llMaxCount)
                {
                    if (!_tileSaveds[_lListReferences.Last.Value.Y, _lListReferences.Last.Value.X])
                    {
                        _tileBitmapDatas[_lListReferences.Last.Value.Y, _lListReferences.Last.Value.X]
                            .SaveData(_dirPath + "\\m_" + _lListReferences.Last.Value.X.ToString() + "_" +
                            _lListReferences.Last.Value.Y.ToString() + ".mdf");
                        _tileSaveds[_lListReferences.Last.Value.Y, _lListReferences.Last.Value.X] = true;
                    }
                    _tileBitmapDatas[_lListReferences.Last.Value.Y, _lListReferences.Last.Value.X].UnloadData();
                    _lListReferences.RemoveLast();
                }
            } 
        }

        /// <summary>
        /// Every tile except those in the last column and row gets size divided by count, and the
        /// last column and row take the remainder. Example: width 2000 over 31 columns gives 30
        /// columns of 64 pixels (1920) and a last one of 80. With a 1 by 1 grid both loops are
        /// skipped and the single tile covers the whole size. Tile content is created or loaded
        /// later, in QueueAddFirst.
        /// </summary>
        protected virtual void InitTiles(Size sz)
        {
            //2-tiles
            _tileSaveds = new bool[_tileCount.Height, _tileCount.Width];

            _tileWidths = new int[_tileCount.Width];
            _tileHeights = new int[_tileCount.Height];
            this._tileBitmapDatas = new MBitmapData[_tileCount.Height, _tileCount.Width];
            int _refw;
            int _refh;
            _refw = sz.Width / _tileCount.Width;
            _refh = sz.Height / _tileCount.Height;

            int crw = 0;
            int crh = 0;
            int i,j;
            // The loop stops one row short, so i ends on the last row index for the bottom-row
            // pass; row heights are recorded here, column widths only in that pass.
            for (i = 0; i < _tileCount.Height - 1; i++)
            {
                crw = 0;
                for (j = 0; j < _tileCount.Width - 1; j++)
                {
                    _tileBitmapDatas[i, j] = new MBitmapData(_pxDescription.PixelsStride, _refw, _refh);
                    crw += _refw;
                }
                _tileBitmapDatas[i, j] = new MBitmapData(_pxDescription.PixelsStride, sz.Width - crw, _refh);
                _tileHeights[i] = _refh;
                crh += _refh;
            }
            crw = 0;
            for (j = 0; j < _tileCount.Width - 1; j++)
            {
                _tileBitmapDatas[i, j] = new MBitmapData(_pxDescription.PixelsStride, _refw, sz.Height - crh);
                _tileWidths[j] = _refw;
                crw += _refw;
            }
            _tileBitmapDatas[i, j] = new MBitmapData(_pxDescription.PixelsStride, sz.Width - crw, sz.Height - crh);
            _tileWidths[j] = sz.Width - crw;
            _tileHeights[i] = sz.Height - crh;
        }

        /// <summary>
        /// Images under 1,000,000 pixels stay a single tile. Otherwise each side longer than three
        /// tile edges (192 pixels) is cut into 64-pixel tiles, and any side left below 3 tiles is
        /// raised to 3. Example: 2000 by 1000 gives 31 by 15 tiles; 10000 by 150 gives 156 by 3.
        /// </summary>
        protected virtual void SetTileCounts(Size sz, int chcount, int chdepth)
        {
            _tileCount = new Size(1, 1);

            //single tile if size is small
            if((long)sz.Width*sz.Height<1000000)
                return;

            //tiled access
            if (sz.Width > _tilePxDimension * 3)
                _tileCount.Width = sz.Width / _tilePxDimension;
            if (sz.Height > _tilePxDimension * 3)
                _tileCount.Height = sz.Height / _tilePxDimension;

            if (_tileCount.Width < 3) _tileCount.Width = 3;
            if (_tileCount.Height < 3) _tileCount.Height = 3;
        }

        /// <summary>
        /// Flushes through QueueSaveAll; any later access loads tiles again from their files.
        /// </summary>
        public virtual void SaveAllParts()
        {
            QueueSaveAll();
        }

        /// <summary>
        /// After deserialization the usage list starts empty and the limit is recomputed, so each
        /// tile counts as unloaded and is read from its file, or created if never saved, on first
        /// access.
        /// </summary>
        [System.Runtime.Serialization.OnDeserialized]
        internal void OnDeserializedMethod(System.Runtime.Serialization.StreamingContext context)
        {
            _lListReferences = new LinkedList<Point>();
            MaxAdapt = 1;
        }

        /// <summary>
        /// Makes the tile at pt loaded and most recently used. A listed tile just moves to the
        /// front; otherwise it is loaded from its file if saved, or created if it has never been
        /// saved, then added. At most one tile, the least recently used, is evicted per call, after
        /// saving it if written since its last save. The readers and writers call this before
        /// touching a tile's data.
        /// </summary>
        protected virtual void QueueAddFirst(Point pt)
        {
            // Contains and Remove scan the list, so each call costs time in proportion to the list
            // length.
            if (_lListReferences.Contains(pt))
            {
                _lListReferences.Remove(pt);
                _lListReferences.AddFirst(pt);
                return;
            }
            //tilebitmap data
            if (_tileSaveds[pt.Y, pt.X])
            {
                _tileBitmapDatas[pt.Y, pt.X].LoadData(_dirPath + "\\m_" + pt.X.ToString() + "_" + pt.Y.ToString() + ".mdf");
            }
            else
                _tileBitmapDatas[pt.Y, pt.X].Create();
            _lListReferences.AddFirst(pt);

            if (_lListReferences.Count > _llMaxCount)
            {
                if (!_tileSaveds[_lListReferences.Last.Value.Y, _lListReferences.Last.Value.X])
                {
                    _tileBitmapDatas[_lListReferences.Last.Value.Y, _lListReferences.Last.Value.X]
                        .SaveData(_dirPath + "\\m_" + _lListReferences.Last.Value.X.ToString() + "_" + 
                        _lListReferences.Last.Value.Y.ToString() + ".mdf");
                    _tileSaveds[_lListReferences.Last.Value.Y, _lListReferences.Last.Value.X] = true;
                }
                _tileBitmapDatas[_lListReferences.Last.Value.Y, _lListReferences.Last.Value.X].UnloadData();
                _lListReferences.RemoveLast();
            }
        }

        /// <summary>
        /// Saves every loaded tile that has no file yet, unloads every listed tile and clears the
        /// list.
        /// </summary>
        protected virtual void QueueSaveAll()
        {
            foreach (Point pt in _lListReferences)
            {
                if (!_tileSaveds[pt.Y, pt.X])
                {
                    _tileBitmapDatas[pt.Y, pt.X].SaveData(_dirPath + "\\m_" + pt.X.ToString() + "_" + pt.Y.ToString() + ".mdf");
                    _tileSaveds[pt.Y, pt.X] = true;
                }
                _tileBitmapDatas[pt.Y, pt.X].UnloadData();
            }
            _lListReferences.Clear();
        }

        /// <summary>
        /// Unloads the listed tiles and clears the list; unlike QueueSaveAll it does not save
        /// written tiles first.
        /// </summary>
        protected virtual void QueueUnloadAll()
        {
            foreach (Point pt in _lListReferences)
            {
                _tileBitmapDatas[pt.Y, pt.X].UnloadData();
            }
            _lListReferences.Clear();
        }

        /// <summary>
        /// tiledata does not mean the normal mmip data, it's not including
        /// the thumbnails path attributes
        /// that's why it passes to serialization
        /// </summary>
        public virtual void DeletePerminently()
        {
            // Disposes every tile, nulls the arrays and removes the directory, so the object
            // cannot be read or written afterwards.
            if (_tileBitmapDatas != null)
            {
                foreach (MBitmapData bitdata in _tileBitmapDatas)
                    bitdata.Dispose();
            }
            _tileBitmapDatas = null;
            _lListReferences.Clear();
            _tileWidths=_tileHeights=null;
            _tileSaveds = null;

            try
            {
                // The recursive delete also removes the .mdf tile files; any exception it throws
                // is ignored.
                Directory.Delete(_dirPath, true);
            }
            catch {} 
        }

        /// <summary>
        /// Saves written tiles and unloads the listed ones; unlike DeletePerminently it leaves the
        /// files and directory in place.
        /// </summary>
        public virtual void Dispose()
        {
            QueueSaveAll();
            QueueUnloadAll();
        }

        #region IWritables, IReadables

        public void WriteLine(IntPtr ptr, uint line)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public unsafe void WriteLine(byte* p, uint line)
        {
            if (p == null)
                throw new MiracleException(MiracleException.Exx.Stop, ToString() + "->WriteLine param == null error");

            uint huccal = line;
            int rowno = GetTileRowNoFromLineNo(ref huccal, false);
            if (rowno < 0)
                return;
            byte* cp = p;
            for (int j = 0; j < _tileCount.Width; j++)
            {
                // Loading before writing keeps the other lines of a saved tile; marking it unsaved
                // afterwards makes eviction write it back.
                QueueAddFirst(new Point(j, rowno));
                this._tileBitmapDatas[rowno, j].WriteLine(cp, huccal);
                _tileSaveds[rowno, j] = false;
                cp += (this._tileBitmapDatas[rowno, j].PixelStride * this._tileBitmapDatas[rowno, j].Width);
            }

            // Writing the last image line flushes every loaded tile, so a top-to-bottom write ends
            // with all tiles on disk.
            if (line == this._sz.Height - 1)
                QueueSaveAll();
        }

        //rowno - tiledatadaki row
        unsafe int ReadLineLR(byte* p, int rowno, uint l, uint x1, uint x2)
        {
            // Copies pixels x1 through x2 of local line l across tile row rowno, left to right.
            // sccnt is the image x where tile i starts: tiles ending at or before x1 are skipped,
            // the walk stops at a tile starting after x2, and each tile gets local bounds clipped
            // to it. Example: widths 64, 64, 80 with x1 = 70, x2 = 150 read columns 6 to 63 of
            // tile 1, then 0 to 22 of tile 2. The tile ReadLine results both advance the pointer
            // and sum to the return value.
            if (rowno < 0 || rowno >= _tileCount.Height)
                throw new MiracleException(ToString() + ".ReadLineLR param error(rowno)");
            if (x1 > x2)//:)
                throw new MiracleException(ToString() + ".ReadLineLR param error(x1>x2)");

            int total = 0;
            uint lx1 = 0;
            uint lx2 = 0;
            uint sccnt = 0;
            byte* cp = p;
            for (int i = 0; i < _tileCount.Width; i++)
            {
                if (sccnt + _tileWidths[i] <= x1)
                    sccnt += (uint)_tileWidths[i];
                else
                {
                    if (sccnt > x2)
                        break;
                    if (sccnt < x1 && sccnt + _tileWidths[i] > x1)
                        lx1 = x1 - sccnt;
                    else
                        lx1 = 0;
                    if (sccnt <= x2 && sccnt + _tileWidths[i] > x2)
                        lx2 = x2 - sccnt;
                    else
                        lx2 = (uint)(_tileWidths[i] - 1);

                    //parametreleri ayarla ve oku
                    QueueAddFirst(new Point(i, rowno));
                    int read = this._tileBitmapDatas[rowno, i].ReadLine(cp, l, lx1, lx2, false);
                    cp += read;
                    total += read;
                    sccnt += (uint)_tileWidths[i];
                }
            }
            return total;
        }

        /// <summary>
        /// Right-to-left counterpart for x1 &gt; x2: tiles are walked from the last column and
        /// sccnt is the image x just past tile i. Tiles starting after x1 are skipped, the walk
        /// stops at a tile ending at or before x2, and local bounds run from lx1 down to lx2.
        /// Example: widths 64, 64, 80 with x1 = 150, x2 = 70 read 22 down to 0 of tile 2, then 63
        /// down to 6 of tile 1.
        /// </summary>
        unsafe int ReadLineRL(byte* p, int rowno, uint l, uint x1, uint x2)
        {
            if (rowno < 0 || rowno >= _tileCount.Height)
                throw new MiracleException(ToString() + ".ReadLineLR param error(rowno)");
            if (x1 < x2)//:)
                throw new MiracleException(ToString() + ".ReadLineRL param error(x1<x2)");

            int total = 0;
            uint lx1 = 0;
            uint lx2 = 0;
            long sccnt = (long)_sz.Width;
            byte* cp = p;
            for (int i = _tileCount.Width - 1; i >= 0; i--)
            {
                if (sccnt - _tileWidths[i] > x1)
                    sccnt -= _tileWidths[i];
                else
                {
                    if (sccnt <= x2)
                        break;
                    if (sccnt - 1 > x1 && sccnt - _tileWidths[i] <= x1)
                        lx1 = (uint)(_tileWidths[i] - (sccnt - x1));
                    else
                        lx1 = (uint)(_tileWidths[i] - 1);
                    if (sccnt > x2 && sccnt - _tileWidths[i] < x2)
                        lx2 = (uint)(_tileWidths[i] - (sccnt - x2));
                    else
                        lx2 = 0;

                    //parametreleri ayarla ve oku
                    QueueAddFirst(new Point(i, rowno));
                    int read = this._tileBitmapDatas[rowno, i].ReadLine(cp, l, lx1, lx2, false);
                    cp += read;
                    total += read;
                    sccnt -= _tileWidths[i];
                }
            }
            return total;
        }

        //rowno - tiledatadaki row
        unsafe int ReadLineTB(byte* p, int rowno, uint l, uint x1, uint x2)
        {
            // Vertical counterpart of ReadLineLR: rowno is a tile column and l a local column
            // within it, x1 and x2 are image y bounds walked down the tile rows, and tiles are
            // read with vert true, so the Point gets rowno as X.
            if (rowno < 0 || rowno >= _tileCount.Width)
                throw new MiracleException(ToString() + ".ReadLineLR param error(rowno)");
            if (x1 > x2)//:)
                throw new MiracleException(ToString() + ".ReadLineLR param error(x1>x2)");

            int total = 0;
            uint lx1 = 0;
            uint lx2 = 0;
            uint sccnt = 0;
            byte* cp = p;
            for (int i = 0; i < _tileCount.Height; i++)
            {
                if (sccnt + _tileHeights[i] <= x1)
                    sccnt += (uint)_tileHeights[i];
                else
                {
                    if (sccnt > x2)
                        break;
                    if (sccnt < x1 && sccnt + _tileHeights[i] > x1)
                        lx1 = x1 - sccnt;
                    else
                        lx1 = 0;
                    if (sccnt <= x2 && sccnt + _tileHeights[i] > x2)
                        lx2 = x2 - sccnt;
                    else
                        lx2 = (uint)(_tileHeights[i] - 1);

                    //parametreleri ayarla ve oku
                    QueueAddFirst(new Point(rowno, i));
                    int read = this._tileBitmapDatas[i, rowno].ReadLine(cp, l, lx1, lx2, true);
                    cp += read;
                    total += read;
                    sccnt += (uint)_tileHeights[i];
                }
            }
            return total;
        }

        /// <summary>
        /// Bottom-to-top counterpart of ReadLineRL, walking tile rows upward within tile column
        /// rowno for x1 &gt; x2.
        /// </summary>
        unsafe int ReadLineBT(byte* p, int rowno, uint l, uint x1, uint x2)
        {
            if (rowno < 0 || rowno >= _tileCount.Width)
                throw new MiracleException(ToString() + ".ReadLineLR param error(rowno)");
            if (x1 < x2)//:)
                throw new MiracleException(ToString() + ".ReadLineRL param error(x1<x2)");

            int total = 0;
            uint lx1 = 0;
            uint lx2 = 0;
            long sccnt = (long)_sz.Height;
            byte* cp = p;
            for (int i = _tileCount.Height - 1; i >= 0; i--)
            {
                if (sccnt - _tileHeights[i] > x1)
                    sccnt -= _tileHeights[i];
                else
                {
                    if (sccnt <= x2)
                        break;
                    if (sccnt > x1 && sccnt - _tileHeights[i] <= x1)
                        lx1 = (uint)(_tileHeights[i] - (sccnt - x1));
                    else
                        lx1 = (uint)(_tileHeights[i] - 1);
                    if (sccnt > x2 && sccnt - _tileHeights[i] < x2)
                        lx2 = (uint)(_tileHeights[i] - (sccnt - x2));
                    else
                        lx2 = 0;

                    //parametreleri ayarla ve oku
                    QueueAddFirst(new Point(rowno, i));
                    int read = this._tileBitmapDatas[i, rowno].ReadLine(cp, l, lx1, lx2, true);
                    cp += read;
                    total += read;
                    sccnt -= _tileHeights[i];
                }
            }
            return total;
        }

        /// <summary>
        /// Finds the tile row, or the tile column when vert is true, holding image line lineno, and
        /// rewrites lineno as the line within that tile by subtracting the sizes of the tiles
        /// before it. Returns -1 and leaves lineno unchanged when the line lies past the image.
        /// </summary>
        int GetTileRowNoFromLineNo(ref uint lineno, bool vert)
        {
            int totals = 0;
            int calcu = 0;
            if (!vert)
            {
                for (int i = 0; i < _tileCount.Height; i++)
                {
                    totals += _tileHeights[i];
                    if (lineno < totals)
                    {
                        lineno -= (uint)calcu;
                        return i;
                    }
                    calcu = totals;
                }
            }
            else
            {
                for (int i = 0; i < _tileCount.Width; i++)
                {
                    totals += _tileWidths[i];
                    if (lineno < totals)
                    {
                        lineno -= (uint)calcu;
                        return i;
                    }
                    calcu = totals;
                }
            }
            return -1;
        }

        public unsafe int ReadLine(IntPtr ptr, uint line, uint x1, uint x2, bool vert)
        {
            return ReadLine((byte*)ptr.ToPointer(), line, x1, x2, vert);
        }

        /// <summary>
        /// Reads part of an image row, or an image column with vert, from x1 to x2, in reverse when
        /// x1 &gt; x2. Returns 0 for a line outside the image, otherwise the summed tile read
        /// results.
        /// </summary>
        public unsafe int ReadLine(byte* p, uint line, uint x1, uint x2, bool vert)
        {
            uint huccal = line;
            int rowno = GetTileRowNoFromLineNo(ref huccal, vert);
            if (rowno < 0)
                return 0;
            if (!vert)
            {
                if (x1 <= x2)
                    return this.ReadLineLR(p, rowno, huccal, x1, x2);
                else if (x2 < x1)
                    return this.ReadLineRL(p, rowno, huccal, x1, x2);
            }
            else
            {
                if (x1 <= x2)
                    return this.ReadLineTB(p, rowno, huccal, x1, x2);
                else if (x2 < x1)
                    return this.ReadLineBT(p, rowno, huccal, x1, x2);
            }

            return 0;
        }

        /// <summary>
        /// Sum of the column widths by sum of the row heights.
        /// </summary>
        public Size Size { get { return this._sz; } }

        /// <summary>
        /// Pairs a tile's grid position (X column, Y row) with the tile-local rectangle to read
        /// from it.
        /// </summary>
        struct IndexAndRect
        {
            public Point pt;
            public Rectangle rc;

            public IndexAndRect(Point pt, Rectangle rc)
            {
                this.pt = pt;
                this.rc = rc;
            }

            /// <summary>
            /// Describes the rectangle from its opposite edge with a negative extent: X = 6, Width
            /// = 58 becomes X = 64, Width = -58, and the height flips the same way.
            /// </summary>
            public void RotateRect(bool rw, bool rh)
            {
                if (rw == true)
                {
                    rc.X += rc.Width;
                    rc.Width *= -1;
                }
                if (rh == true)
                {
                    rc.Y += rc.Height;
                    rc.Height *= -1;
                }
            }
        }

        /// <summary>
        /// Lists the tiles overlapped by rc with each overlap in tile-local coordinates, indexed
        /// [column, row] from the first overlapped tile. The first and last tiles are found by
        /// summing widths and heights, right and bottom edges being exclusive, so rc must lie
        /// inside the image for each search to stop on a tile. Example: sizes 64, 64, 80 on both
        /// axes and rc = (70, 10, 80, 100) give columns 1 to 2 and rows 0 to 1; tile (1, 0) gets
        /// (6, 10, 58, 54) and tile (2, 0) gets (0, 10, 22, 54).
        /// </summary>
        IndexAndRect[,] GetRelationTilesWithoutDirection(Rectangle rc)
        {
            rc = MBitmapData.Normalise(rc);

            int ntc = _tileCount.Width;
            int nrc = _tileCount.Height;
            int rcL = rc.Left;
            int rcT = rc.Top;
            int rcR = rc.Right;
            int rcB = rc.Bottom;
            int ltCalc = 0;
            int rtCalc = 0;
            int tpCalc = 0;
            int btCalc = 0;
            int tlm = 0;
            int trm = 0;
            int i, j, k, l;
            for (i = 0; i < ntc; i++)
            {
                ltCalc += _tileWidths[i];
                if (rcL < ltCalc)
                {
                    rcL = ltCalc - _tileWidths[i];
                    // From here ltCalc holds the column index instead of a pixel sum, and rcL
                    // holds that column's starting x.
                    ltCalc = i;
                    break;
                }
            }
            for (j = 0; j < ntc; j++)
            {
                rtCalc += _tileWidths[j];
                if (rcR <= rtCalc)
                {
                    rcR = rtCalc - _tileWidths[j];
                    rtCalc = j;
                    break;
                }
            }
            for (k = 0; k < nrc; k++)
            {
                tpCalc += _tileHeights[k];
                if (rcT < tpCalc)
                {
                    rcT = tpCalc - _tileHeights[k];
                    tpCalc = k;
                    break;
                }
            }
            for (l = 0; l < nrc; l++)
            {
                btCalc += _tileHeights[l];
                if (rcB <= btCalc)
                {
                    rcB = btCalc - _tileHeights[l];
                    btCalc = l;
                    break;
                }
            }
            ntc = rtCalc - ltCalc + 1;
            nrc = btCalc - tpCalc + 1;
            //düzenle
            IndexAndRect[,] intrect = new IndexAndRect[ntc, nrc];

            // tlm and trm hold the image position of the current tile, so each intersection can be
            // shifted into tile-local coordinates.
            tlm = rcT;
            for (l = tpCalc; l <= btCalc; l++)
            {
                trm = rcL;
                for (k = ltCalc; k <= rtCalc; k++)
                {
                    Rectangle rctemp = Rectangle.Intersect(rc, new Rectangle(trm, tlm, this._tileWidths[k], this._tileHeights[l]));
                    rctemp.Offset(-trm, -tlm);
                    trm += _tileWidths[k];

                    intrect[k - ltCalc, l - tpCalc] = new IndexAndRect(new Point(k, l), rctemp);
                }
                tlm += _tileHeights[l];
            }
            return intrect;
        }

        /// <summary>
        /// Orders the overlapped tiles for the reading direction. When the caller's rect has a
        /// negative width or height, each tile rect is flipped with RotateRect and the tile order
        /// along that axis is reversed, so the first tile is where reading starts. Without vert the
        /// result keeps [column, row] indexing; with vert it is transposed to [row, column], so
        /// ReadRegion's outer loop runs over tile columns.
        /// </summary>
        IndexAndRect[,] GetRelationTiles(Rectangle rc, bool vert)
        {
            IndexAndRect[,] ret = GetRelationTilesWithoutDirection(rc);
            // tn counts tile rows and rn tile columns in ret.
            int tn = ret.GetLength(1);
            int rn = ret.GetLength(0);
            for (int i = 0; i < tn; i++)
                for (int j = 0; j < rn; j++)
                    ret[j, i].RotateRect(rc.Width < 0, rc.Height < 0);

            if (!vert)
            {
                int ij = 0;
                int io = 1;
                int ji = 0;
                int jo = 1;
                IndexAndRect[,] tb = new IndexAndRect[rn, tn];
                if (rc.Height > 0)
                {
                    if (rc.Width > 0)
                        return ret;
                    ij = rn - 1;
                    io = -1;
                }
                else
                {
                    if (rc.Width > 0)
                    {
                        ji = tn - 1;
                        jo = -1;
                    }
                    else
                    {
                        ij = rn - 1;
                        io = -1;
                        ji = tn - 1;
                        jo = -1;
                    }
                }
                for (int ji2 = 0; ji2 < tn; ji2++)
                    for (int ij2 = 0; ij2 < rn; ij2++)
                        tb[ij2, ji2] = ret[ij2 * io + ij, ji2 * jo + ji];
                return tb;
            }
            else
            {
                int ij = 0;
                int io = 1;
                int ji = 0;
                int jo = 1;
                IndexAndRect[,] tb = new IndexAndRect[tn, rn];
                if (rc.Height > 0)
                {
                    if (rc.Width <= 0)
                    {
                        ij = rn - 1;
                        io = -1;
                    }
                }
                else
                {
                    if (rc.Width > 0)
                    {
                        ji = tn - 1;
                        jo = -1;
                    }
                    else
                    {
                        ij = rn - 1;
                        io = -1;
                        ji = tn - 1;
                        jo = -1;
                    }
                }
                for (int ji2 = 0; ji2 < rn; ji2++)
                    for (int ij2 = 0; ij2 < tn; ij2++)
                        tb[ij2, ji2] = ret[ji2 * io + ij, ij2 * jo + ji];
                return tb;
            }
        }

        public virtual unsafe Size ReadRegion(IntPtr ptr, uint dStride, Rectangle rc, bool vert)
        {
            return ReadRegion((byte*)ptr.ToPointer(), dStride, rc, vert);
        }

        /// <summary>
        /// Copies rcS, clipped to the image, into p with row pitch dStride. Without vert each tile
        /// row is copied across tile by tile, p2 moving by the Width each tile read returns. With
        /// vert the loops run over tile columns and p moves by each column's overlap width, so
        /// image columns land as destination rows. Both paths end by returning Size.Empty, not the
        /// copied extent.
        /// </summary>
        public virtual unsafe Size ReadRegion(byte* p, uint dStride, Rectangle rcS, bool vert)
        {
            if (rcS.IsEmpty)
                return Size.Empty;

            rcS = MBitmapData.Intersect(rcS, new Rectangle(Point.Empty, this.Size));

            IndexAndRect[,] rects = this.GetRelationTiles(rcS, vert);
            Size tsz = Size.Empty;
            byte* p2 = p;

            if (!vert)
            {
                int rn = rects.GetLength(0);
                int tn = rects.GetLength(1);
                for (int i = 0; i < tn; i++)
                {
                    for (int j = 0; j < rn; j++)
                    {
                        Point pt = rects[j, i].pt;
                        QueueAddFirst(pt);
                        tsz = this._tileBitmapDatas[pt.Y, pt.X].ReadRegion(p2, dStride, rects[j, i].rc, false);
                        p2 += tsz.Width;
                    }
                    // After each tile row the destination moves down by dStride times that tile
                    // row's height.
                    p += (long)dStride * Math.Abs(rects[0, i].rc.Height);
                    p2 = p;
                }
            }
            else
            {
                int rn = rects.GetLength(0);
                int tn = rects.GetLength(1);
                for (int i = 0; i < tn; i++)
                {
                    for (int j = 0; j < rn; j++)
                    {
                        Point pt = rects[j, i].pt;
                        QueueAddFirst(pt);
                        tsz = this._tileBitmapDatas[pt.Y, pt.X].ReadRegion(p2, dStride, rects[j, i].rc, vert);
                        p2 += tsz.Width;
                    }
                    // The step uses the overlap width because in the transposed layout each tile
                    // column fills that many destination rows.
                    p += (long)dStride * Math.Abs(rects[0, i].rc.Width);
                    p2 = p;
                }
            }
            return Size.Empty;
        }
        #endregion

        /// <summary>
        /// takes the thumbnail bitmap
        /// </summary>
        public Bitmap Thumbnail
        {
            // Holds whatever Bitmap a caller assigns; nothing in these classes creates it.
            get { return this._bm; }
            set { this._bm = value; }
        }

        public PixelDescription PxDesc
        {
            get { return _pxDescription; }
        }
    }
}
