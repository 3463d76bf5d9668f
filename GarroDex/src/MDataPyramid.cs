/*
 * Keeps a chain of tiled image levels on disk, with level 0 at full size and each later level at
 * half the width and height of the one before it. A Create overload builds the levels, and
 * full-size rows then arrive through WriteLine. Each row goes to level 0 and to a creator built
 * over level 1. When the last row arrives, levels 2 and up are built, each one from the level
 * above it. Scaled reads pick the level nearest the requested scale and resample it by nearest
 * neighbour. A register of string IDs with active flags sets each level's MaxAdapt and decides
 * when the files are deleted.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using LanmeNia;
using System.IO;
using System.Runtime.InteropServices;
using ColorBase;

namespace GarroDex
{
    /// <summary>
    /// Represent series of <c>MTiledData</c> varying in scales, together sharing a same coordiate representing a image data
    /// structure. 
    /// </summary>
    [System.SerializableAttribute]
    public class MDataPyramid : IMLineWritable, IMScaledRegionReadable, IMScaledLineReadable, IMRegionReadable, IMLineReadable, IDisposable
    {
        /// <summary>
        /// Base folder used by InitDirPaths when the path is the empty string; each such pyramid
        /// gets a random 10-character subfolder here. The field is static and writable, so changing
        /// it affects every later Create.
        /// </summary>
        public static string _tempDirPath = Path.Combine(Path.GetTempPath(), "tempDir2");

        #region ISerializable members

        /// <summary>
        /// Nothing is restored here. _pyramidDesigner is NonSerialized, so after deserialization it
        /// is null and WriteLine then writes only level 0.
        /// </summary>
        [System.Runtime.Serialization.OnDeserialized]
        internal void OnDeserializedMethod(System.Runtime.Serialization.StreamingContext context)
        {
        }

        #endregion // ISerializable members

        #region constuction

        /// <summary>
        /// Only the ID is set here. _datums stays null until a Create overload runs, so Size,
        /// ReadLine and the scaled reads throw NullReferenceException before that.
        /// </summary>
        public MDataPyramid()
        {
            _guid = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Runs Dispose from the finalizer. Dispose checks _datums for null, so it does nothing if
        /// Dispose was already called.
        /// </summary>
        ~MDataPyramid()
        {
            Dispose();
        }

        /// <summary>
        /// Builds the levels through the path overload, then copies every row from the reader
        /// through WriteLine. Writing row h-1 makes WriteLine build levels 2 and up. This overload
        /// rejects 16-bit channels, although the path overload would accept them.
        /// </summary>
        public  virtual void Create(IMSequentialLineReadable reader, string dirPath, bool createPyramide)
        {
            lock (this)
            {
                if (reader == null)
                {
                    throw new MiracleException("Internal error!", ToString() + ".Create() param null");
                }
                if (reader.Size.Width < 1 || reader.Size.Height < 1)
                {
                    throw new MiracleException("", ToString() + ".Create() size param invalid");
                }
                if (reader.PixelDesc.ChannelCount < 1 || reader.PixelDesc.ChannelDepth != 8)
                {
                    throw new MiracleException("", ToString() + ".Create() pxdesc param invalid");
                }
                // An empty dirPath sends the data to a temp subfolder. createPyramide false leaves
                // a single level.
                Create(dirPath, reader.Size, reader.PixelDesc, createPyramide);
                int w = reader.Size.Width;
                int h = reader.Size.Height;

                // The buffer holds one full-width row of width × PixelsStride bytes, for example
                // 1000 × 3 = 3000 bytes. reader.ReadLine(p) is given no length, so it must not
                // write past one row.
                byte[] buff = MemoryLocker.Lock(_datums[0].Size.Width * _pxDescription.PixelsStride);
                
                unsafe
                {
                    try
                    {
                        fixed (byte* p = buff)
                        {
                            // Rows go out in order 0..h-1, so the final WriteLine call is for row
                            // h-1, which is the one that starts building the smaller levels.
                            for (int y = 0; y < h; y++)
                            {
                                reader.ReadLine(p);
                                WriteLine(p, (uint)y);
                            }
                        }
                        // The locked buffer is released on success and again in the catch before
                        // rethrowing, so it is unlocked on both paths.
                        MemoryLocker.Unlock(buff);
                    }
                    catch (Exception ex)
                    {
                        MemoryLocker.Unlock(buff);
                        throw ex;
                    }
                }
            }
        }

        /// <summary>
        /// Works like the path overload but uses plain MTiledData. Each level is created under a
        /// path that appends the GUIDs of all earlier levels: level 0 goes under "\", level 1 under
        /// "\guid0\", level 2 under "\guid0\guid1\". _relativeDataDirNames[i] records that prefix
        /// extended by level i's own GUID.
        /// </summary>
        public virtual void CreateForMTiledData(string path, System.Drawing.Size sz, FileImageReader.PixelDescription pxDescription, bool createPyramide)
        {
            lock (this)
            {
                if (sz.Width < 1 || sz.Height < 1)
                {
                    throw new MiracleException("", ToString() + ".Create() size param invalid");
                }
                if (pxDescription.ChannelCount < 1 || pxDescription.ChannelDepth != 8)
                {
                    throw new MiracleException("", ToString() + ".Create() pxdesc param invalid");
                }
                // There is one slot for level 0 plus n reduced levels. The slot count comes from
                // ComputePyramideCount; the actual number filled depends on the halving check
                // below.
                int n = MDataPyramideCreator.ComputePyramideCount(sz);
                if (!createPyramide)
                {
                    n = 0;
                }
                _pxDescription = pxDescription;
                _relativeDataDirNames = new string[n + 1];
                _datums = new MTiledData[n + 1];
                Size szD = sz;
                InitDirPaths(path, n);

                string delimiter = "\\";
                for (int i = 0; i < _datums.Length; i++)
                {
                    // The loop stops when halving would reach zero, and the level at that step is
                    // not created either. For 5×3, level 0 is created and the next size 2×1 fails
                    // 1/2 < 1, so slot 1 stays null. For a width or height of 1, even slot 0 stays
                    // null.
                    if (szD.Width / 2 < 1 || szD.Height / 2 < 1)
                    {
                        break;
                    }
                    _datums[i] = new MTiledData();
                    _datums[i].Create(_dirMainPath + delimiter, szD, pxDescription);
                    szD.Width /= 2;
                    szD.Height /= 2;
                    // The delimiter grows by this level's GUID, so the next level is created one
                    // folder deeper.
                    delimiter += _datums[i].GUID + "\\";
                    _relativeDataDirNames[i] = delimiter;
                }
                if (n > 0)
                {
                    try
                    {
                        // The creator is built over level 1 and sized from level 0, so WriteLine
                        // can fill level 1 from full-size rows. If construction throws, the
                        // assignment does not happen, and every level from 1 up is disposed and
                        // nulled, leaving only level 0.
                        _pyramidDesigner = new MDataPyramideCreator(_datums[1], pxDescription, _datums[0].Size);
                    }
                    catch
                    {
                        MiracleObject.AddLog("MPyramideSectionDesigner[" + 0.ToString() + "]() thrown");
                        for (int i = 1; i < _datums.Length; i++)
                        {
                            if (_datums[i] != null)
                            {
                                _datums[i].Dispose();
                                _datums[i] = null;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds FixedTiledData levels that all live in the same folder, _dirMainPath\guid\, and
        /// accepts 8- or 16-bit channels. Level 0 takes guid as its id and the others take fresh
        /// GUIDs. Every _relativeDataDirNames entry is set to "".
        /// </summary>
        public virtual void Create(string path, Size sz, FileImageReader.PixelDescription pxDescription, bool createPyramide)
        {
            lock (this)
            {
                if (sz.Width < 1 || sz.Height < 1)
                {
                    throw new MiracleException("", ToString() + ".Create() size param invalid");
                }
                if (pxDescription.ChannelCount < 1 || (pxDescription.ChannelDepth != 8 && pxDescription.ChannelDepth != 16))
                {
                    throw new MiracleException("", ToString() + ".Create() pxdesc param invalid");
                }
                int n = MDataPyramideCreator.ComputePyramideCount(sz);
                if (!createPyramide)
                {
                    n = 0;
                }
                _pxDescription = pxDescription;
                _relativeDataDirNames = new string[n + 1];
                _datums = new MTiledData[n + 1];
                Size szD = sz;
                InitDirPaths(path, n);
                // The same string names the shared folder and serves as level 0's id.
                // DeletePerminentlyFor later removes the folder named by level 0's GUID.
                string guid = Guid.NewGuid().ToString();
                for (int i = 0; i < _datums.Length; i++)
                {
                    // This uses the same stop rule as the other overloads: a level is made only if
                    // its half size is still at least 1×1.
                    if (szD.Width / 2 < 1 || szD.Height / 2 < 1)
                    {
                        break;
                    }
                    _datums[i] = new FixedTiledData();
                    string id;
                    if (i == 0)
                        id = guid;
                    else
                        id = Guid.NewGuid().ToString();

                    (_datums[i] as FixedTiledData).Create(_dirMainPath
                        + "\\" + guid + "\\", id , szD, pxDescription);
                    szD.Width /= 2;
                    szD.Height /= 2;
                    _relativeDataDirNames[i] = "";
                }
                if (n > 0)
                {
                    try
                    {
                        _pyramidDesigner = new MDataPyramideCreator(_datums[1], pxDescription, _datums[0].Size);
                    }
                    catch
                    {
                        MiracleObject.AddLog("MPyramideSectionDesigner[" + 0.ToString() + "]() thrown");
                        for (int i = 1; i < _datums.Length; i++)
                        {
                            if (_datums[i] != null)
                            {
                                _datums[i].Dispose();
                                _datums[i] = null;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adopts the given tiledData itself as level 0 and takes its directory as the main path.
        /// It then builds smaller plain MTiledData levels, replays every row of level 0 into the
        /// level-1 creator, and finishes with CreateAllPyramidSections. Unlike the other overloads,
        /// it does not check size or channel depth.
        /// </summary>
        public unsafe void Create(MTiledData tiledData, bool createPyramide)
        {
            lock (this)
            {
                int n = MDataPyramideCreator.ComputePyramideCount(tiledData.Size);
                if (!createPyramide)
                {
                    n = 0;
                }
                _pxDescription = tiledData.PxDesc;
                _relativeDataDirNames = new string[n + 1];
                _datums = new MTiledData[n + 1];
                // Level 1 starts at half size. For 10×6, level 1 is 5×3; the next size 2×1 fails
                // 1/2 < 1, so the loop breaks at i = 2.
                Size szD = new Size(tiledData.Size.Width / 2, tiledData.Size.Height / 2);
                InitDirPaths(tiledData.DirPath, n);
                // The delimiter starts without level 0's GUID, so level 1 is created directly
                // under _dirMainPath. _relativeDataDirNames[0] stays null here.
                string delimiter = "\\";
                _datums[0] = tiledData;
                for (int i = 1; i < _datums.Length; i++)
                {
                    if (szD.Width / 2 < 1 || szD.Height / 2 < 1)
                    {
                        break;
                    }
                    _datums[i] = new MTiledData();
                    _datums[i].Create(_dirMainPath + delimiter, szD, tiledData.PxDesc);
                    szD.Width /= 2;
                    szD.Height /= 2;
                    delimiter += _datums[i].GUID + "\\";
                    _relativeDataDirNames[i] = delimiter;
                }
                if (n > 0)
                {
                    try
                    {
                        _pyramidDesigner = new MDataPyramideCreator(_datums[1], tiledData.PxDesc, _datums[0].Size);
                    }
                    catch
                    {
                        MiracleObject.AddLog("MPyramideSectionDesigner[" + 0.ToString() + "]() thrown");
                        for (int i = 1; i < _datums.Length; i++)
                        {
                            if (_datums[i] != null)
                            {
                                _datums[i].Dispose();
                                _datums[i] = null;
                            }
                        }
                    }
                }
                uint h = (uint)_datums[0].Size.Height;
                uint w = (uint)_datums[0].Size.Width;

                // One row buffer sized from level 0's width, the same as in the reader overload.
                byte[] buff = MemoryLocker.Lock(_datums[0].Size.Width * _pxDescription.PixelsStride);
                unsafe
                {
                    try
                    {
                        fixed (byte* p = buff)
                        {
                            for (int y = 0; y < (long)h; y++)
                            {
                                // Each row of level 0 is read back and handed to the creator. When
                                // the creator is null because there is no pyramid or it failed,
                                // the rows are read and discarded.
                                _datums[0].ReadLine(p, (uint)y, 0, w, false);
                                if (_pyramidDesigner != null)
                                {
                                    _pyramidDesigner.WriteLine(p, (uint)y);
                                }
                            }
                        }
                        MemoryLocker.Unlock(buff);
                    }
                    catch (Exception ex)
                    {
                        MemoryLocker.Unlock(buff);
                        throw ex;
                    }
                }

                // Runs even when there is no creator; CreateAllPyramidSections then finds no
                // levels from 2 up to build.
                CreateAllPyramidSections();
            }

        }

        #endregion // constuction

        #region core interface

        /// <summary>
        /// Overwrites slot i with the first 10 characters of a new GUID string, which are eight hex
        /// digits, a hyphen and one hex digit.
        /// </summary>
        private void CreateDirPath(int i)
        {
            _relativeDataDirNames[i] = System.Guid.NewGuid().ToString().Substring(0, 10);
        }

        /// <summary>
        /// Chooses and creates the root folder. Only the exact empty string is replaced by a temp
        /// subfolder; n does not affect the result.
        /// </summary>
        private void InitDirPaths(string path, int n)
        {
            lock (this)
            {
                if (path == "")
                {
                    path = _tempDirPath + "\\" + System.Guid.NewGuid().ToString().Substring(0, 10);
                }
                // Directory.Exists returns false for null, and CreateDirectory then throws, so a
                // null path fails here.
                if (!System.IO.Directory.Exists(path))
                {
                    System.IO.Directory.CreateDirectory(path);
                }
                _dirMainPath = path;
            }
        }

        /// <summary>
        /// Converts the pointer and delegates. Monitor locks are re-entrant, so taking the lock
        /// again in the inner overload does not block.
        /// </summary>
        public unsafe void WriteLine(System.IntPtr ptr, uint line)
        {
            lock(this)
                WriteLine((byte*)ptr.ToPointer(), line);
        }

        /// <summary>
        /// Writes the row to level 0 and, when a creator exists, to level 1. When line equals level
        /// 0's last row index, levels 2 and up are built from whatever level 1 holds at that
        /// moment, so all other rows should already be written.
        /// </summary>
        public unsafe void WriteLine(byte* p, uint line)
        {
            lock (this)
            {
                _datums[0].WriteLine(p, line);
                if (_pyramidDesigner != null)
                {
                    _pyramidDesigner.WriteLine(p, line);
                    if (line == _datums[0].Size.Height - 1)
                    {
                        CreateAllPyramidSections();
                    }
                }
            }
        }

        /// <summary>
        /// For each level i ≥ 2, streams every row of level i-1 into a new creator that targets
        /// level i. The levels must be built in ascending order, because each one reads the level
        /// just built.
        /// </summary>
        unsafe private void CreateAllPyramidSections()
        {
            lock (this)
            {
                MiracleObject.AddLog("AllPyramideSection dayız");
                MiracleObject.AddLog("sectionCount = " + _datums.Length.ToString());

                IntPtr ptr = IntPtr.Zero;
                try
                {
                    // Sized for a level-0 row plus 100 spare bytes. Every later level is narrower,
                    // so one buffer serves all of them, and finally frees it.
                    ptr = Marshal.AllocHGlobal(_datums[0].Size.Width * _pxDescription.PixelsStride + 100);
                    byte* p = (byte*)ptr.ToPointer();
                    // The loop starts at 2 because level 1 is filled by _pyramidDesigner during
                    // WriteLine.
                    for (int i = 2; i < _datums.Length; i++)
                    {
                        MiracleObject.AddLog("Section = " + i.ToString());
                        // Levels missing from the halving cut-off or from earlier failures are
                        // skipped, along with any level whose source is missing.
                        if (_datums[i - 1] == null || _datums[i] == null)
                        {
                            continue;
                        }
                        try
                        {
                            MDataPyramideCreator creator =
                                new MDataPyramideCreator(_datums[i], _pxDescription, _datums[i - 1].Size);
                            int w = _datums[i - 1].Size.Width;
                            for (int j = 0; j < _datums[i - 1].Size.Height; j++)
                            {
                                _datums[i - 1].ReadLine(p, (uint)j, 0, (uint)w, false);
                                creator.WriteLine(p, (uint)j);
                            }
                        }
                        catch (Exception exp)
                        {
                            MiracleObject.AddErr(exp.Message, exp.ToString());
                            // The loop body breaks after its first pass, so only level i is
                            // disposed and nulled. Level i+1 is then skipped by the null check
                            // because its source is gone.
                            for (int m = i; m < _datums.Length; m++)
                            {
                                if (_datums[m] == null)
                                {
                                    break;
                                }
                                _datums[m].Dispose();
                                _datums[m] = null;
                                break;
                            }
                        }
                    }
                }
                catch
                {
                }
                finally
                {
                    if (ptr != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(ptr);
                    }
                }
            }
        }

        /// <summary>
        /// Unscaled reads always come from level 0. The line, the x1..x2 range and vert are passed
        /// through unchanged, and level 0's return value is returned.
        /// </summary>
        public virtual int ReadLine(IntPtr ptr, uint line, uint x1, uint x2, bool vert)
        {
            int n;
            lock (this)
                n = _datums[0].ReadLine(ptr, line, x1, x2, vert);
            return n;
        }

        public virtual unsafe int ReadLine(byte* p, uint line, uint x1, uint x2, bool vert)
        {
            int n;
            lock (this)
                n = _datums[0].ReadLine(p, line, x1, x2, vert);
            return n;
        }

        #endregion // core interface

        #region properties

        /// <summary>
        /// Level 0's size, which is the full image size. It throws NullReferenceException before
        /// Create or after Dispose.
        /// </summary>
        public virtual Size Size
        {
            get
            {
                Size sz;
                lock (this)
                    sz = _datums[0].Size;
                return sz;
            }
        }

        /// <summary>
        /// Computes the full-image size at the requested scale. A scale of 1 or more on either axis
        /// selects level 0. Otherwise the scan runs from the smallest level upward and returns the
        /// first level whose side on the deciding axis is at least the target. With level widths
        /// 1000, 500, 250, 125 and scale 0.3, the target is 300, so 125 and 250 fail and level 1
        /// (500) is returned.
        /// </summary>
        private int GetPyramidSectionNumber(SizeF scale)
        {
            lock (this)
            {
                SizeF sz = GetScaledSizePX(scale);
                if (_datums[0].Size.Width <= sz.Width || _datums[0].Size.Height <= sz.Height)
                {
                    return 0;
                }
                int i;
                // The axis with the larger scale factor decides. Past the early return, level 0 is
                // strictly larger than the target, so the scan always stops at level 0 at the
                // latest.
                if (scale.Width >= scale.Height)
                {
                    for (i = _datums.Length - 1; i >= 0; i--)
                    {
                        if (_datums[i] != null)
                        {
                            if (_datums[i].Size.Width >= sz.Width)
                            {
                                return i;
                            }
                        }
                    }
                    return i;
                }
                else
                {
                    for (i = _datums.Length - 1; i >= 0; i--)
                    {
                        if (_datums[i] != null)
                        {
                            if (_datums[i].Size.Height >= sz.Height)
                            {
                                return i;
                            }
                        }
                    }
                    return i;
                }
            }
        }

        /// <summary>
        /// Nearest-neighbour copy in which destination pixel j takes source pixel (int)(j × scale)
        /// of chCount bytes. sourceOffset is overwritten with 0, so the passed value has no effect.
        /// With scale 2.5, j = 3 takes source pixel 7.
        /// </summary>
        public unsafe static void ScaleLine(byte* pd, byte* ps, int dWidth, float sourceOffset, int chCount, float scale)
        {
            sourceOffset = (0);
            for (int j = 0; j < dWidth; j++)
            {
                for (int k = 0; k < chCount; k++)
                {
                    *pd = *(byte*)(ps + (int)(j * scale + sourceOffset) * chCount + k);
                    pd++;
                }
            }
        }

        /// <summary>
        /// Destination pixel j copies the pxStride bytes of source pixel (int)(j × scale). With
        /// scale 0.5, destination pixels 0 and 1 both take source pixel 0. ps must hold at least
        /// (int)((dWidth-1) × scale) + 1 pixels.
        /// </summary>
        public unsafe static void ScaleLine(byte* pd, byte* ps, int dWidth, int pxStride, float scale)
        {
            for (int j = 0; j < dWidth; j++)
            {
                byte* pSR = ps + (int)(j * scale) * pxStride;
                for (int k = 0; k < pxStride; k++)
                {
                    *pd = *(pSR + k);
                    pd++;
                }
            }
        }

        public virtual unsafe int ReadScaledLine(System.IntPtr ptr, uint line, uint x1, uint x2, bool vert, System.Drawing.SizeF scale)
        {
            return ReadScaledLine((byte*)ptr.ToPointer(), line, x1, x2, vert, scale);
        }

        /// <summary>
        /// line and x1..x2 are in output pixels at the given scale. scaleWidth is level pixels per
        /// output pixel: for a full width of 1000, a level width of 250 and a scale of 0.2, the
        /// output is 200 wide and scaleWidth is 250/200 = 1.25.
        /// </summary>
        public virtual unsafe int ReadScaledLine(byte* p, uint line, uint x1, uint x2, bool vert, System.Drawing.SizeF scale)
        {
            try
            {
                lock (this)
                {
                    int z = GetPyramidSectionNumber(scale);
                    if (_datums[z] == null)
                    {
                        return 0;
                    }
                    float scaleWidth = (_datums[z].Size.Width) / (_datums[0].Size.Width * scale.Width);
                    float scaleHeight = (_datums[z].Size.Height) / (_datums[0].Size.Height * scale.Height);
                    float mag;
                    int LastLine = _datums[z].Size.Height - 1;
                    // A vertical read walks columns, so the factors swap and the clamp limit
                    // becomes the level's last column.
                    if (vert)
                    {
                        mag = scaleWidth;
                        scaleWidth = scaleHeight;
                        scaleHeight = mag;
                        LastLine = _datums[z].Size.Width - 1;
                    }
                    int l = (int)((line + 1) * scaleHeight - 0.02f);
                    int sx1;
                    int sx2;
                    // A reversed range (x1 > x2) applies the far-edge formula to x1 instead of x2,
                    // so the larger endpoint always gets the far edge.
                    if (x1 < x2)
                    {
                        sx1 = (int)(x1 * scaleWidth);
                        sx2 = (int)((x2 + 1) * scaleWidth - 0.02f);
                    }
                    else
                    {
                        sx1 = (int)((x1 + 1) * scaleWidth - 0.02f);
                        sx2 = (int)(x2 * scaleWidth);
                    }
                    if (l < 0)
                    {
                        l = 0;
                    }
                    // The row is clamped to [0, LastLine]. The columns are clamped only at 0, and
                    // their upper bound is left to the level's ReadLine.
                    if (l > LastLine)
                    {
                        l = LastLine;
                    }
                    if (sx1 < 0)
                    {
                        sx1 = 0;
                    }
                    if (sx2 < 0)
                    {
                        sx2 = 0;
                    }

                    // The buffer is sized for the level's longer side, so it fits a row or a
                    // column.
                    byte[] buff = MemoryLocker.Lock(Math.Max(_datums[z].Size.Width, _datums[z].Size.Height) * _pxDescription.PixelsStride);
                    try
                    {
                        fixed (byte* pBuff = buff)
                        {
                            _datums[z].ReadLine(pBuff, (uint)l, (uint)sx1, (uint)sx2, vert);
                            // With uint arithmetic a reversed range wraps, and the int cast plus
                            // Abs recover the length: x1 = 5 and x2 = 2 give 2−5 → −3, so 4
                            // pixels. The return value is bytes, for example 4 × 3 = 12.
                            int count = Math.Abs((int)(x2 - x1)) + 1;
                            ScaleLine(p, pBuff, count, (int)_pxDescription.PixelsStride, scaleWidth);
                            MemoryLocker.Unlock(buff);
                            return count * _pxDescription.PixelsStride;
                        }
                    }
                    catch (Exception ex)
                    {
                        MemoryLocker.Unlock(buff);
                        throw ex;
                    }
                }
            }
            catch
            {
                // Any exception, including failure inside the level's read, gives 0 bytes, the
                // same result as an empty read.
                return 0;
            }
        }

        /// <summary>
        /// Nearest-neighbour resample: destination (x,y) takes source (x*sW/dW, y*sH/dH). Each
        /// row goes through ScaleLine, so the widths count pixels of PixelsStride bytes. Empty
        /// sizes or null pointers return without writing.
        /// </summary>
        protected unsafe void ScaleRegion(byte* pd, int dStrise, byte* ps, int sStride, System.Drawing.Size szD,
            System.Drawing.Size szS)
        {
            if (szD.IsEmpty || szS.IsEmpty)
            {
                return;
            }
            if ((IntPtr)pd == IntPtr.Zero || (IntPtr)ps == IntPtr.Zero)
            {
                return;
            }
            int dW = szD.Width;
            int dH = szD.Height;
            int sW = szS.Width;
            int sH = szS.Height;

            byte* pD0 = pd;
            byte* pS0 = ps;
            for (int y = 0; y < dH; y++)
            {
                pD0 = pd + dStrise * y;
                // The source row uses integer division: with dH = 100 and sH = 250, y = 3 maps to
                // source row 7. Strides are in bytes and widths in pixels.
                pS0 = ps + sStride * (y * sH / dH);
                ScaleLine(pD0, pS0, dW, _pxDescription.PixelsStride, (float)sW / dW);
            }
        }

        /// <summary>
        /// rcS is in full-image pixels, szD is the output size in pixels and dStride is output
        /// bytes per row. The region is clipped, mapped onto the chosen level, read into a packed
        /// buffer and then resampled into p.
        /// </summary>
        public virtual unsafe Size ReadScaledRegion(byte* p, int dStride, Size szD, Rectangle rcS, bool vert)
        {
            if (rcS.IsEmpty || szD.IsEmpty)
            {
                return Size.Empty;
            }
            //Adjust for out of image
            rcS = MBitmapData.Intersect(rcS, new Rectangle(Point.Empty, _datums[0].Size));
            try
            {
                lock (this)
                {
                    if (!vert)
                    {
                        // The scale is output size over source size, so 400 source pixels drawn
                        // into 100 gives 0.25.
                        SizeF scale = new SizeF((float)szD.Width / (float)rcS.Width, (float)szD.Height / (float)rcS.Height);
                        int z = GetPyramidSectionNumber(scale);
                        if (_datums[z] == null)
                        {
                            return Size.Empty;
                        }
                        // Maps into level coordinates by integer ratio. On a 1000×800 image with a
                        // 250×200 level, (100,40,400,200) becomes (25,10,100,50).
                        rcS.X = rcS.X * _datums[z].Size.Width / _datums[0].Size.Width;
                        rcS.Y = rcS.Y * _datums[z].Size.Height / _datums[0].Size.Height;
                        rcS.Width = rcS.Width * _datums[z].Size.Width / _datums[0].Size.Width;
                        rcS.Height = rcS.Height * _datums[z].Size.Height / _datums[0].Size.Height;
                        rcS = MBitmapData.Intersect(rcS, new Rectangle(Point.Empty, _datums[z].Size));
                        byte[] buff = null;
                        try
                        {
                            // The buffer is packed with no padding: each row is rcS.Width ×
                            // PixelsStride bytes, and that is the stride passed to ReadRegion and
                            // ScaleRegion.
                            buff = MemoryLocker.Lock(rcS.Size.Width * rcS.Size.Height * _pxDescription.PixelsStride);
                            if (buff == null)
                            {
                                return Size.Empty;
                            }
                            Size szS = Size.Empty;
                            fixed (byte* ptrBuff = buff)
                            {
                                szS = _datums[z].ReadRegion(ptrBuff,
                                (uint)(Math.Abs(rcS.Width) * _pxDescription.PixelsStride), rcS, vert);
                                ScaleRegion(p, dStride, ptrBuff, Math.Abs(rcS.Width) * _pxDescription.PixelsStride, szD, rcS.Size);
                            }
                            MemoryLocker.Unlock(buff);
                            // The width comes from ReadRegion's result, but the second value is
                            // the buffer's row length in bytes, not a height.
                            return new Size(szS.Width, Math.Abs(rcS.Width) * _pxDescription.PixelsStride);
                        }
                        catch (Exception ex)
                        {
                            MemoryLocker.Unlock(buff);
                            throw ex;
                        }
                    }
                    else
                    {
                        // In vertical mode the output width pairs with the source height and the
                        // output height with the source width.
                        SizeF scale = new SizeF((float)szD.Width / (float)rcS.Height, (float)szD.Height / (float)rcS.Width);
                        int z = GetPyramidSectionNumber(scale);
                        if (_datums[z] == null)
                        {
                            return Size.Empty;
                        }
                        rcS.X = rcS.X * _datums[z].Size.Width / _datums[0].Size.Width;
                        rcS.Y = rcS.Y * _datums[z].Size.Height / _datums[0].Size.Height;
                        rcS.Width = rcS.Width * _datums[z].Size.Width / _datums[0].Size.Width;
                        rcS.Height = rcS.Height * _datums[z].Size.Height / _datums[0].Size.Height;
                        rcS = MBitmapData.Intersect(rcS, new Rectangle(Point.Empty, _datums[z].Size));
                        byte[] buff = null;
                        try
                        {
                            buff = MemoryLocker.Lock(rcS.Size.Width * rcS.Size.Height * _pxDescription.PixelsStride);
                            if (buff == null)
                            {
                                return Size.Empty;
                            }
                            Size szS = Size.Empty;
                            unsafe
                            {
                                fixed (byte* ptrBuff = buff)
                                {
                                    szS = _datums[z].ReadRegion(ptrBuff,
                                (uint)(Math.Abs(rcS.Height) * _pxDescription.PixelsStride), rcS, vert);
                                    // The buffer is treated as the region transposed: rcS.Width
                                    // rows, each rcS.Height pixels long.
                                    ScaleRegion(p, dStride, ptrBuff, Math.Abs(rcS.Height) * _pxDescription.PixelsStride, szD, new Size(rcS.Height, rcS.Width));
                                }
                            }
                            MemoryLocker.Unlock(buff);
                            return szS;
                        }
                        catch (Exception ex)
                        {
                            MemoryLocker.Unlock(buff);
                            throw ex;
                        }
                    }
                }
            }
            catch
            {
                // Failures anywhere inside the lock give Size.Empty, the same as an empty request.
                return Size.Empty;
            }
        }

        /// <summary>
        /// Full image size times scale; 1000×800 at 0.25 gives 250×200. GetPyramidSectionNumber
        /// uses this as its target.
        /// </summary>
        public virtual System.Drawing.SizeF GetScaledSizePX(System.Drawing.SizeF scale)
        {
            SizeF sz;
            lock (this)
                sz = new SizeF(_datums[0].Size.Width * scale.Width, _datums[0].Size.Height * scale.Height);
            return sz;
        }

        public virtual System.Drawing.PointF GetScaledLocationPX(System.Drawing.SizeF scale)
        {
            return new PointF(0, 0);
        }

        public void SetScaledLocationPX(System.Drawing.PointF pt, System.Drawing.SizeF scale)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// The description stored by the last Create. PixelsStride from it sizes every buffer in
        /// this class.
        /// </summary>
        public virtual FileImageReader.PixelDescription PxDesc
        {
            get
            {
                FileImageReader.PixelDescription pd;
                lock (this)
                    pd = _pxDescription;
                return pd;
            }
        }

        #endregion // properties

        #region register

        /// <summary>
        /// Counts only registered IDs whose flag is true; inactive registrations are not counted.
        /// </summary>
        protected uint ActiveCount
        {
            get
            {
                lock (this)
                {
                    uint n = 0;
                    foreach (KeyValuePair<string, bool> pair in _listRegisters)
                    {
                        if (pair.Value)
                        {
                            n++;
                        }
                    }
                    return n;
                }
            }
        }

        /// <summary>
        /// Registers an ID as inactive. A duplicate ID is ignored and its flag is left as it was.
        /// </summary>
        public void RegisterFor(string sID)
        {
            lock (this)
            {
                if (!_listRegisters.ContainsKey(sID))
                {
                    _listRegisters.Add(sID, false);
                }
            }
        }

        /// <summary>
        /// Deactivates and removes the ID. Once no IDs remain, each level deletes its data from the
        /// smallest up, and then the folder named by level 0's GUID is removed, with errors
        /// ignored. An unknown ID also triggers deletion when the register is empty. _datums is
        /// left in place afterward.
        /// </summary>
        public virtual void DeletePerminentlyFor(string sID)
        {
            lock (this)
            {
                if (_datums != null)
                {
                    DisposeFor(sID);
                    if (_listRegisters.ContainsKey(sID))
                    {
                        _listRegisters.Remove(sID);
                    }
                    if (_listRegisters.Count < 1)
                    {
                        if (_datums != null)
                        {
                            for (int i = _datums.Length - 1; i >= 0; i--)
                            {
                                if (_datums[i] != null)
                                {
                                    _datums[i].DeletePerminently();
                                }
                            }
                        }
                        try
                        {
                            Directory.Delete(_dirMainPath + "\\" + _datums[0].GUID, true);
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Marks a registered ID active and pushes the new active count into every level's
        /// MaxAdapt. Unknown IDs change nothing.
        /// </summary>
        public virtual void ActivateFor(string sID)
        {
            lock (this)
            {
                if (_datums != null)
                {
                    if (_listRegisters.ContainsKey(sID))
                    {
                        _listRegisters[sID] = true;
                        uint n = ActiveCount;
                        foreach (MTiledData td in _datums)
                        {
                            if (td != null)
                            {
                                td.MaxAdapt = n;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Acts only if the ID is registered and at least one ID is active. It clears the flag and
        /// updates MaxAdapt on every level, and the level data stays alive.
        /// </summary>
        public virtual void DisposeFor(string sID)
        {
            lock (this)
            {
                if (_datums != null)
                {
                    if (_listRegisters.ContainsKey(sID) && ActiveCount > 0)
                    {
                        _listRegisters[sID] = false;
                        uint n = ActiveCount;
                        foreach (MTiledData td in _datums)
                        {
                            if (td != null)
                            {
                                td.MaxAdapt = n;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns null, not an empty array, when nothing is registered. Keys come in the
        /// dictionary's enumeration order.
        /// </summary>
        public string[] GetRegisterIDs
        {
            get
            {
                lock (this)
                {
                    int n = _listRegisters.Count;
                    if (n < 1)
                    {
                        return null;
                    }
                    string[] arr = new string[n];
                    int p = 0;
                    foreach (string id in _listRegisters.Keys)
                    {
                        arr[p] = id;
                        p++;
                    }
                    return arr;
                }
            }
        }

        /// <summary>
        /// Counts all registered IDs, active or not.
        /// </summary>
        public virtual int RegisterCount
        {
            get
            {
                int n;
                lock (this)
                    n = _listRegisters.Count;
                return n;
            }
        }

        #endregion // register

        #region IDisposable Members

        /// <summary>
        /// Disposes and nulls every level, then drops the array. Any member that touches _datums[0]
        /// then throws NullReferenceException. A second call finds _datums null and does nothing.
        /// </summary>
        public void Dispose()
        {
            lock (this)
            {
                if (_datums != null)
                {
                    for (int i = 0; i < _datums.Length; i++)
                    {
                        if (_datums[i] != null)
                        {
                            _datums[i].Dispose();
                        }
                        _datums[i] = null;
                    }
                }
                _datums = null;
            }
        }

        #endregion

        #region variables

        /// <summary>
        /// Set once by the constructor, separate from the GUIDs the levels carry.
        /// </summary>
        private string _guid;

        /// <summary>
        /// Index 0 is full size, and each index i is half of i-1 using integer division. Slots may
        /// be null where halving stopped or a build failed.
        /// </summary>
        private MTiledData[] _datums;   // data_0 .. _1 .. _2...

        /// <summary>
        /// Feeds level 1 during WriteLine. It is null when there is a single level or after
        /// deserialization.
        /// </summary>
        [NonSerialized]
        private MDataPyramideCreator _pyramidDesigner;

        protected internal FileImageReader.PixelDescription _pxDescription;

        /// <summary>
        /// Maps each registered ID to whether it is active. ActiveCount feeds MaxAdapt on every
        /// level.
        /// </summary>
        protected Dictionary<string, bool> _listRegisters = new Dictionary<string, bool>();

        #endregion // variables

        #region public IMLineReadable Members

        /// <summary>
        /// Every unscaled region read throws NotSupportedException, including the explicit
        /// interface versions below.
        /// </summary>
        public int ReadRegion(IntPtr ptr, uint dStride, Rectangle rc, bool vert)
        {
            throw new NotSupportedException();
        }

        public unsafe int ReadRegion(byte* p, uint dStride, Rectangle rc, bool vert)
        {
            throw new NotSupportedException();
        }

        Size IMRegionReadable.ReadRegion(IntPtr ptr, uint dStride, Rectangle rc, bool vert)
        {
            throw new NotSupportedException();
        }

        unsafe Size IMRegionReadable.ReadRegion(byte* p, uint dStride, Rectangle rc, bool vert)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Root folder chosen by InitDirPaths; the folder named by level 0's GUID under it is
        /// deleted by DeletePerminentlyFor.
        /// </summary>
        private string _dirMainPath;
        /// <summary>
        /// Per-level path prefixes, filled only by the MTiledData overloads. The FixedTiledData
        /// overload stores "" in each slot.
        /// </summary>
        private string[] _relativeDataDirNames;

        #endregion
    }
}
