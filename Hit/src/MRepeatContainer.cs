/*
 * Tiles the first child manipulator across the container, so that content repeats in rows or
 * columns, and each successive row or column can be shifted by a fraction of the tile (the repeat
 * factor). Shallow copies of the tiled child are kept in a separate non-serialized list and
 * appended to the main child list while repeat is on. The Repeat, RepeatFactor, RepeatVertical,
 * DimensionsPX and AddManipulator paths rebuild these copies. The serialization hooks strip them
 * before writing and rebuild them after reading. ReadLine reapplies the repeat state once after
 * cloning or deserialization. Lines2 then maps each output line onto the source tile with modulo
 * arithmetic and calls the child's ReadLine once per tile crossed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using LanmeNia;
using Rectangle = System.Drawing.Rectangle;
using GarroDex;
using System.Runtime.Serialization;

namespace Hit
{
    /// <summary>
    /// Container whose Repeat flag switches ReadLine between the base container's rendering and the
    /// tiled rendering in Lines2.
    /// </summary>
    [Serializable]
    public class MRepeatContainer : MContainer, ICloneable
    {
        #region ClonemrepeatContainer
        /// <summary>
        /// Copies this container's own settings into a new instance without copying any child
        /// manipulators. The instance is built from the pixel description and size of _data, placed
        /// at the origin, and gets the parent assigned afterwards rather than through the
        /// constructor.
        /// </summary>
        public override object CloneUnChild()
        {
            lock (this)
            {
                // The location passed here is a placeholder; the physical location is copied a few
                // lines below.
                MRepeatContainer ret = new MRepeatContainer(((IMLineReadable)_data).PxDesc, ((IMLineReadable)_data).Size,
                    this._dataResolution, new PointF(0, 0), null);
                // A standard Guid string has 36 characters, so removing the first 10 leaves a
                // 26-character identifier that is new for every copy.
                ret._guid = System.Guid.NewGuid().ToString().Remove(0, 10);
                ret._dataKey = (string)this._dataKey.Clone();
                ret.FixWHRatio = this._fixWHRatio;
                ret._dataScale = this._dataScale;
                ret._description = this._description;
                ret._pysicalLocationINCH = _pysicalLocationINCH;
                ret._name = (string)this._name.Clone();
                ret._description = (string)this._description.Clone();
                // The parent reference is shared with the source, not copied.
                ret._parent = this._parent;
                ret._repeadFactor = _repeadFactor;
                ret._repeat = _repeat;
                ret._repeatVertical = _repeatVertical;
                ret._reverseHorizontal = this._reverseHorizontal;
                ret._reverseVertical = this._reverseVertical;
                ret._rotChanged = this._rotChanged;
                ret._vertical = this._vertical;
                ret._repeat = _repeat;
                ret._repeatVertical = _repeatVertical;
                ret._repeadFactor = _repeadFactor;
                // Marking repeat as invalid makes the first ReadLine on the copy run the Repeat
                // setter, which builds its shallow tiles.
                ret._repeatValid = false;
                ret._visible = this._visible;

                // Each extra entry is re-added through SetExtra, so the copy gets its own
                // dictionary of entries.
                foreach (var kvp in this._extra)
                    ret.SetExtra(kvp.Key, kvp.Value);
                // A new array is allocated, so replacing an element in one container's array does
                // not affect the other container.
                ret._extNamedColorrefs = null;
                if (this._extNamedColorrefs != null)
                {
                    FileImageReader.NamedColorref[] c = new FileImageReader.NamedColorref[this._extNamedColorrefs.Length];
                    this._extNamedColorrefs.CopyTo(c, 0);
                    ret._extNamedColorrefs = c;
                }
                ret._extDescriptions = null;
                if (this._extDescriptions != null)
                {
                    string[] c = new string[this._extDescriptions.Length];
                    this._extDescriptions.CopyTo(c, 0);
                    ret._extDescriptions = c;
                }
                // The header manipulator is not carried over; only the anchor setting is.
                ret._mnpHeader = null;
                ret._headerAnchor = _headerAnchor;

                // The copy is registered under its own new GUID, which is also the key later used
                // by ActivateFor and DeletePerminentlyFor on its shallows.
                ret.RegisterFor(ret.GUID);

                return ret;

            }

        }

        /// <summary>
        /// Full copy, including clones of every real child manipulator. Shallow tiles are not
        /// cloned; they are regenerated on the copy from its first child.
        /// </summary>
        public override object Clone()
        {
            lock (this)
            {
                MRepeatContainer ret = new MRepeatContainer(((IMLineReadable)_data).PxDesc, ((IMLineReadable)_data).Size,
                    this._dataResolution, new PointF(0,0), null);
                ret._guid = System.Guid.NewGuid().ToString().Remove(0, 10);
                ret._dataKey = (string)this._dataKey.Clone();
                ret.FixWHRatio = this._fixWHRatio;
                ret._dataScale = this._dataScale;
                ret._description = this._description;
                ret._pysicalLocationINCH = _pysicalLocationINCH;
                ret._name = (string)this._name.Clone();
                ret._description = (string)this._description.Clone();
                ret._parent = this._parent;
                ret._reverseHorizontal = this._reverseHorizontal;
                ret._reverseVertical = this._reverseVertical;
                ret._rotChanged = this._rotChanged;
                ret._vertical = this._vertical;
                ret._repeadFactor = _repeadFactor;
                ret._repeatVertical = _repeatVertical;
                ret._visible = this._visible;
                foreach (var kvp in this._extra)
                    ret.SetExtra(kvp.Key, kvp.Value);

                // Turning repeat off on the source removes its shallow entries from
                // _listManipulator, so the loop below sees only real children. The saved flag is
                // restored on both containers afterwards.
                bool repeat = _repeat;
                this.Repeat = false;
                // The copy starts with repeat in whatever state _repeat holds now, so
                // AddManipulator below rebuilds shallows only if that flag is set.
                ret.Repeat = _repeat;

                foreach (MDataManipulator m in this._listManipulator)
                {
                    MDataManipulator mnp = m.Clone() as MDataManipulator;
                    // Physical location is assigned explicitly on each child clone after Clone
                    // returns.
                    mnp.PysicalLocationINCH = m.PysicalLocationINCH;

                    ret.AddManipulator(mnp);
                }
                // Restoring the flag through the property rebuilds the source's shallow tiles.
                this.Repeat = repeat;
                // Setting the copy's flag through the property builds its shallow tiles from its
                // first cloned child.
                ret.Repeat = repeat;


                ret._extNamedColorrefs = null;
                if (this._extNamedColorrefs != null)
                {
                    FileImageReader.NamedColorref[] c = new FileImageReader.NamedColorref[this._extNamedColorrefs.Length];
                    this._extNamedColorrefs.CopyTo(c, 0);
                    ret._extNamedColorrefs = c;
                }
                ret._extDescriptions = null;
                if (this._extDescriptions != null)
                {
                    string[] c = new string[this._extDescriptions.Length];
                    this._extDescriptions.CopyTo(c, 0);
                    ret._extDescriptions = c;
                }
                ret._mnpHeader = null;
                ret._headerAnchor = _headerAnchor;

                ret.RegisterFor(ret.GUID);

                return ret;
            }
        }
        #endregion ClonemrepeatContainer


        /// <summary>
        /// The constructors pass straight to MContainer. The ones taking repeat arguments then
        /// apply them in the order repeat, direction, factor.
        /// </summary>
        public MRepeatContainer(System.Drawing.Size sz, SizeF reso,
                                PointF location, MDataManipulator parent)
            : base(sz, reso, location, parent) 
        {  }

        public MRepeatContainer(FileImageReader.PixelDescription pxDesc, System.Drawing.Size sz, SizeF reso,
                                PointF location, MDataManipulator parent)
            : base(pxDesc, sz, reso, location, parent)
        {  }

        public MRepeatContainer(MDataManipulator[] manipulators, System.Drawing.Size sz, SizeF reso,
                                PointF location, MDataManipulator parent)
            : base(manipulators, sz, reso, location, parent)
        {  }

        public MRepeatContainer(MDataManipulator[] manipulators,  FileImageReader.PixelDescription pxDesc, System.Drawing.Size sz, SizeF reso,
                                PointF location, MDataManipulator parent, bool repeat, bool repeatVert, float repeatFactor)
            : base(manipulators, pxDesc, sz, reso, location, parent)
        {
            // Assigns the field rather than the property, so this constructor does not run the
            // shallow rebuild for the repeat flag itself.
            this._repeat = repeat;
            RepeatVertical = repeatVert;
            RepeatFactor = repeatFactor;
        }

        public MRepeatContainer(MDataManipulator manipulator, FileImageReader.PixelDescription pxDesc, System.Drawing.Size sz, SizeF reso,
                                PointF location, MDataManipulator parent, bool repeat, bool repeatVert, float repeatFactor)
            : base(manipulator, pxDesc, sz, reso, location, parent)
        {
            // Goes through the property, so shallows are rebuilt here. The two setters below
            // rebuild them again if repeat ends up on.
            this.Repeat = repeat;
            this.RepeatVertical = repeatVert;
            this.RepeatFactor = repeatFactor;
        }

        public MRepeatContainer(string path, FileImageReader.PixelDescription pxDesc, System.Drawing.Size sz, SizeF reso,
                                PointF location, MDataManipulator parent, bool repeat, bool repeatVert, float repeatFactor)
            : base(path, pxDesc, sz, reso, location, parent)
        {
            this.Repeat = repeat;
            this.RepeatVertical = repeatVert;
            this.RepeatFactor = repeatFactor;
        }

        /// <summary>
        /// Rebuilds the shallow list from scratch. Only the first entry of _listManipulator is
        /// tiled; the counter skips every later child.
        /// </summary>
        protected void CreateShallows()
        {
            ClearSahallowList();

            int i = 0;

            foreach (MDataManipulator mnp in _listManipulator)
            {
                if (i++ == 0)
                {
                    this.FurnishShallow(mnp, GetTopLeftFirstLocationForRepeat(mnp));
                }
            }
        }
        /// <summary>
        /// Fills _listShallowManipulator with shallow copies of mnp on a grid that starts at
        /// ptFirst. Each row (or column) is offset by RepeatFactor tiles. Generation stops after at
        /// most eight copies.
        /// </summary>
        protected void FurnishShallow(MDataManipulator mnp, PointF ptFirst)
        {
            // The effective repeat axis is RepeatVertical flipped when the container itself is
            // vertical, so a rotated container repeats along the other axis.
            bool vert = !IsVertical ? this.RepeatVertical : !this.RepeatVertical;

            // A device context with a 1x1 view scale at the child's resolution, so both sizes
            // below come out in unscaled pixels.
            DeviceContextBase dcb = new Hit.DeviceContextBase(new SizeF(1f, 1f), mnp.Resolution);
            SizeF mnorigsz = mnp.GetDimensionPX(dcb);

            SizeF origsz = this.GetDimensionPX(dcb);

            // Doubling the container size, together with the extra factor of two and plus one in
            // the loop bounds, makes the grid cover about four times the container extent.
            origsz.Width *= 2;
            origsz.Height *= 2;


            // Because sz equals mnorigsz, the ratio mnorigsz/sz in each loop bound is 1, so the
            // bounds reduce to origsz*2+1.
            SizeF sz = mnorigsz;
            // The check i++ > maxCount fires only after the eighth copy is added (when i was 7),
            // so at most eight shallows are created.
            int maxCount = 6;
            int i = 0;

            if (!vert)
            {
                int iRepeatFactor = 0;

                // Rows step by the tile height truncated to an integer.
                for (float y = ptFirst.Y; y < (origsz.Height *2 +1)* mnorigsz.Height / sz.Height; y += (int)mnorigsz.Height)
                {
                    float y1;
                    y1 = y + mnorigsz.Height;
                    // The second corner is clamped at zero, so tiles that lie fully above the
                    // origin get a zero far edge.
                    if (y1 < 0) y1 = 0;

                    // Horizontal offset for this row: row index times RepeatFactor tiles, plus the
                    // grid start. With a width of 100, a factor of 0.5 and ptFirst.X of -30, row 1
                    // gives 50-30=20.
                    float tx = (float)((float)iRepeatFactor * (float)this.RepeatFactor) * mnorigsz.Width + ptFirst.X;
                    // Wraps the offset into one tile width. The C# remainder keeps the sign, so
                    // -30 stays -30 and 20 stays 20.
                    tx = (float) ((int)tx % (int)((int)mnorigsz.Width));
                    // A positive start is moved one tile left (20 becomes -80), so each row begins
                    // at or before x=0.
                    if (tx > 0)
                    {
                        tx -= mnorigsz.Width;
                    }
                    for (float x = tx; x < (origsz.Width * 2 + 1) * mnorigsz.Width / sz.Width; x += (int)mnorigsz.Width)
                    {
                        float x1;
                        x1 = x + mnorigsz.Width;
                        if (x1 < 0) x1 = 0;

                        // Each shallow gets its pixel position and its far corner expressed in
                        // tile units (x1/width, y1/height).
                        _listShallowManipulator.AddLast(new MShallowDataManipulator(ref mnp,
                            new PointF(x, y),
                            new PointF(x1 / (mnorigsz.Width), y1 / mnorigsz.Height)));

                        if (i++ > maxCount) return;

                    }
                    iRepeatFactor++;
                }
            }
            else
            {
                // Mirror of the branch above, with columns stepping along x and each column
                // shifted vertically by RepeatFactor tiles.
                int iRepeatFactor = 0;

                for (float x = ptFirst.X; x < (origsz.Width * 2 + 1) * mnorigsz.Width / sz.Width; x += (int)mnorigsz.Width)
                {
                    float x1;
                    x1 = x + mnorigsz.Width;
                    if (x1 < 0) x1 = 0;

                    float ty = (float)((float)iRepeatFactor * (float)this.RepeatFactor) * mnorigsz.Height + ptFirst.Y;
                    // Wraps the column's vertical offset into one tile height, keeping the sign of
                    // the remainder.
                    ty = (float)((int)ty % (int)((int)mnorigsz.Height));
                    // A positive start is pulled up by one tile so each column begins at or above
                    // y=0.
                    if (ty > 0)
                    {
                        ty -= mnorigsz.Height;
                    }

                    for (float y = ty; y < (origsz.Height * 2 + 1) * mnorigsz.Height / sz.Height; y += (int)mnorigsz.Height)
                    {
                        float y1;
                        y1 = y + mnorigsz.Height;
                        if (y1 < 0) y1 = 0;

                        _listShallowManipulator.AddLast(new MShallowDataManipulator(ref mnp,
                            new PointF(x, y),
                            new PointF(x1 / (mnorigsz.Width), y1 / mnorigsz.Height)));
                        if (i++ > maxCount) return;
                    }

                    iRepeatFactor++;
                   
                }
            }

        }
        /// <summary>
        /// Computes the pixel origin from which FurnishShallow lays out the grid, measured in the
        /// given device context.
        /// </summary>
        protected PointF GetTopLeftFirstLocationForRepeat(MDataManipulator mnp, DeviceContextBase dcb)
        {
            bool vert = !IsVertical ? this.RepeatVertical : !this.RepeatVertical;

            if (!vert)
            {
                // With a child at left=30, top=250 and a 100x100 tile at factor 0.5, this branch
                // returns (-70,-150).
                RectangleF rect = new System.Drawing.RectangleF(mnp.GetLocationPX(dcb), mnp.GetDimensionPX(dcb));

                // Counts how many tile rows fit above the child (ceil of 250/100 gives 3) and
                // negates it, giving -3.
                int verticalIndex = -1 * (int)System.Math.Ceiling(rect.Top / rect.Height);

                // Shifts left by that many row offsets: 30 + (-3)(0.5)(100) = -120.
                double leftd = (rect.Left + verticalIndex * this.RepeatFactor * rect.Width);
                leftd /= rect.Width;
                // Dropping the integer part of -1.2 truncates toward zero, leaving the fraction
                // -0.2, so left becomes -20.
                leftd -= (int)leftd;
                float left = (float)(leftd * rect.Width);

                double topd = (rect.Top) / rect.Height;
                topd -= (int)topd;
                // The vertical fraction 0.5 is forced non-positive as -0.5, so top becomes -50.
                if (topd > 0) topd--;
                float top = (float)(topd * rect.Height);

                // Steps back one more row offset and one more row height, so the grid starts a
                // full period above and left of the visible area: (-20-50, -50-100).
                left -= rect.Width * RepeatFactor;
                top -= rect.Height;

                return new PointF(left, top);
            }
            else
            {
                // Same computation with the axes exchanged: columns are counted to the left of the
                // child, and the vertical offset is wrapped instead.
                RectangleF rect = new System.Drawing.RectangleF(mnp.GetLocationPX(dcb), mnp.GetDimensionPX(dcb));

                int horizontalIndex = -1 * (int)System.Math.Ceiling(rect.Left / rect.Width);

                double topd = (rect.Top + horizontalIndex * RepeatFactor * rect.Height);
                topd /= rect.Height;
                topd -= (int)topd;
                float top = (float)(topd * rect.Height);


                double leftd = (rect.Left / rect.Width);
                leftd -= (int)leftd;
                if (leftd > 0) leftd--;
                float left = (float)(leftd * rect.Width);

                left -= rect.Width;
                top -= rect.Height * RepeatFactor;

                return new PointF(left, top);
            }


        }
        /// <summary>
        /// Identical to the overload above, except that positions and sizes are measured with this
        /// container's _dataDC.
        /// </summary>
        protected PointF GetTopLeftFirstLocationForRepeat(MDataManipulator mnp)
        {
            bool vert = !IsVertical ? this.RepeatVertical : !this.RepeatVertical;

            if (!vert)
            {
                RectangleF rect = new System.Drawing.RectangleF(mnp.GetLocationPX(this._dataDC),
                    mnp.GetDimensionPX(this._dataDC));

                int verticalIndex = -1 * (int)System.Math.Ceiling(rect.Top / rect.Height);

                double leftd = (rect.Left + verticalIndex * this.RepeatFactor * rect.Width);
                leftd /= rect.Width;
                leftd -= (int)leftd;
                float left = (float)(leftd * rect.Width);

                double topd = (rect.Top) / rect.Height;
                topd -= (int)topd;
                if (topd > 0) topd--;
                float top = (float)(topd * rect.Height);

                left -= rect.Width * RepeatFactor;
                top -= rect.Height;

                return new PointF(left, top);
            }
            else
            {
                RectangleF rect = new System.Drawing.RectangleF(mnp.GetLocationPX(this._dataDC),
                    mnp.GetDimensionPX(this._dataDC));

                int horizontalIndex = -1 * (int)System.Math.Ceiling(rect.Left / rect.Width);

                double topd = (rect.Top + horizontalIndex * RepeatFactor * rect.Height);
                topd /= rect.Height;
                topd -= (int)topd;
                float top = (float)(topd * rect.Height);


                double leftd = (rect.Left / rect.Width);
                leftd -= (int)leftd;
                if (leftd > 0) leftd--;
                float left = (float)(leftd * rect.Width);

                left -= rect.Width;
                top -= rect.Height * RepeatFactor;

                return new PointF(left, top);
            }


        }


        /// <summary>
        /// Removes every MShallowDataManipulator from the main child list. Matches are gathered
        /// first because a LinkedList cannot be modified while it is being enumerated.
        /// </summary>
        protected void RemoveShallowsFromMainList()
        {
            List<MDataManipulator> lst = new List<MDataManipulator>();

            foreach (MDataManipulator mnp in _listManipulator)
            {
                if (mnp is MShallowDataManipulator)
                    lst.Add(mnp);
            }

            foreach (MDataManipulator mnp in lst)
                _listManipulator.Remove(mnp);
        }
        /// <summary>
        /// Calls DeletePerminentlyFor on each shallow with this container's GUID, then empties the
        /// shallow list. It does not touch _listManipulator.
        /// </summary>
        protected void ClearSahallowList()
        {
            // After binary deserialization the non-serialized field is null, because field
            // initializers do not run then.
            if (_listShallowManipulator == null)
                return;
            foreach (var shlw in _listShallowManipulator)
            {
                if(shlw!=null)
                    shlw.DeletePerminentlyFor(this._guid);
            }

            _listShallowManipulator.Clear();
        }
        /// <summary>
        /// Appends every shallow in the shallow list to the main child list and activates each one
        /// for this container's GUID. Does nothing when there are no real children.
        /// </summary>
        protected void InsertShallowsToMainList()
        {
            if (_listManipulator == null)
                return;

            if (_listManipulator.Count < 1)
                return;

            if (_listShallowManipulator == null)
                _listShallowManipulator = new LinkedList<MShallowDataManipulator>();
            foreach (MDataManipulator shlw in _listShallowManipulator)
            {
                _listManipulator.AddLast(shlw);
                shlw.ActivateFor(this._guid);
            }
        }

        /// <summary>
        /// False until ReadLine has reapplied the repeat state. Cloning, serialization and
        /// deserialization all reset it.
        /// </summary>
        [NonSerialized]
        protected bool _repeatValid;


        /// <summary>
        /// Strips shallow tiles from both lists before writing, so only real children are
        /// serialized.
        /// </summary>
        [OnSerializing]
        internal void OnSerializingMethod(StreamingContext context)
        {
            RemoveShallowsFromMainList();
            ClearSahallowList();
            _repeatValid = false;
        }

        /// <summary>
        /// Recreates the shallow list, which is not serialized, and rebuilds the tiles if repeat
        /// was on when the object was saved.
        /// </summary>
        [OnDeserialized]
        internal void OnDeserializedMethod(StreamingContext context)
        {
            if (_listShallowManipulator == null)
                _listShallowManipulator = new LinkedList<MShallowDataManipulator>();

            if (this._repeat)
            {
                this.CreateShallows();
                this.InsertShallowsToMainList();
            }

            _repeatValid = false;
        }
        /// <summary>
        /// The base IDs, plus the IDs reported by every entry still held in the shallow list.
        /// </summary>
        public override List<string> GetMnpIDs
        {
            get
            {
                List<string> lst = base.GetMnpIDs;
                if (this._listShallowManipulator != null)
                {
                    foreach (MDataManipulator mnp in this._listShallowManipulator)
                    {
                        lst.AddRange(mnp.GetMnpIDs);
                    }
                }

                return lst;
            }
        }

        #region IMContainer Members

        /// <summary>
        /// Holds generated tile copies between CreateShallows and ClearSahallowList. Excluded from
        /// serialization.
        /// </summary>
        [NonSerialized]
        LinkedList<MShallowDataManipulator> _listShallowManipulator = new LinkedList<MShallowDataManipulator>();

        /// <summary>
        /// Setting this removes existing shallows from the main list. When true, it builds and
        /// inserts new ones. It then empties the shallow list and finally stores the flag in the
        /// base.
        /// </summary>
        public override bool Repeat
        {
            get
            {
                return base.Repeat;
            }
            set
            {
                if (_listShallowManipulator == null)
                    _listShallowManipulator = new LinkedList<MShallowDataManipulator>();

                // Removal runs before the rebuild, so repeated setting does not stack duplicate
                // tiles in the main list.
                this.RemoveShallowsFromMainList();

                if (value)
                {
                    this.CreateShallows();
                    this.InsertShallowsToMainList();
                }


                
                // After this call the inserted shallows remain only in _listManipulator; the
                // separate list is left empty.
                this.ClearSahallowList();

                base.Repeat = value;

                
            }
        }

        /// <summary>
        /// Converts RepeatFactor to a pixel shift using the size of the first child's first
        /// ReelDatum entry, along the repeat axis. This requires at least one child, because First
        /// is null on an empty LinkedList.
        /// </summary>
        public override int RepeatFactorPX
        {
            get
            {
                MDataManipulator mnp = _listManipulator.First.Value;
                System.Drawing.Size sz = ((IMLineReadable)mnp.ReelDatum[0]).Size;

                if (RepeatVertical)
                    return (int)(RepeatFactor * sz.Height + 0.499f);

                return (int)(RepeatFactor * sz.Width + 0.499f);
            }
            set
            {
                float factor = 0f;
                MDataManipulator mnp = _listManipulator.First.Value;
                System.Drawing.Size sz = ((IMLineReadable)mnp.ReelDatum[0]).Size;

                if (RepeatVertical)
                    factor = (float)value / (float)sz.Height;
                else
                    factor = (float)value / (float)sz.Width;

                // Only the fractional part is kept, so a shift of one tile or more wraps. On a
                // 400-pixel width, 500 px gives 1.25, stored as 0.25.
                factor -= (int)factor;
                RepeatFactor = factor;
            }
        }

        /// <summary>
        /// Same conversion as RepeatFactorPX, but in centimetres, based on the first child's
        /// physical dimensions. No rounding is applied.
        /// </summary>
        public override float RepeatFactorCM
        {
            get
            {
                MDataManipulator mnp = _listManipulator.First.Value;
                SizeF dim = mnp.PysicalDimensionsCM;

                if (RepeatVertical)
                    return RepeatFactor * dim.Height;

                return RepeatFactor * dim.Width;
            }
            set
            {
                float factor = 0f;
                MDataManipulator mnp = _listManipulator.First.Value;

                if (RepeatVertical)
                    factor = value / mnp.PysicalDimensionsCM.Height;
                else
                    factor = value / mnp.PysicalDimensionsCM.Width;

                // On a 20 cm wide tile, a value of 25 gives 1.25, so 0.25 is stored and the shift
                // wraps within one tile.
                factor -= (int)factor;
                RepeatFactor = factor;
            }
        }

        /// <summary>
        /// Stores the new factor, then rebuilds the shallow tiles when repeat is on, or only
        /// removes them when it is off.
        /// </summary>
        public override float RepeatFactor
        {
            get
            {
                return base.RepeatFactor;
            }
            set
            {
                if (_listShallowManipulator == null)
                    _listShallowManipulator = new LinkedList<MShallowDataManipulator>();

                base.RepeatFactor = value;
                this.ClearSahallowList();

                if (_repeat)
                {
                    RemoveShallowsFromMainList();
                    this.CreateShallows();
                    this.InsertShallowsToMainList();
                }
                else
                    RemoveShallowsFromMainList();
                
            }
        }

        /// <summary>
        /// Same rebuild sequence as RepeatFactor, because switching the axis changes the tile
        /// layout.
        /// </summary>
        public override bool RepeatVertical
        {
            get
            {
                return base.RepeatVertical;
            }
            set
            {
                if (_listShallowManipulator == null)
                    _listShallowManipulator = new LinkedList<MShallowDataManipulator>();

                base.RepeatVertical = value;
                this.ClearSahallowList();

                if (_repeat)
                {
                    RemoveShallowsFromMainList();
                    this.CreateShallows();
                    this.InsertShallowsToMainList();
                }
                else
                    RemoveShallowsFromMainList();
            }
        }
        #endregion

        #region IDataManipulatable Members

        /// <summary>
        /// Entry point for rendering one output line into p. Returns 0 when the container is
        /// hidden. Otherwise the call is routed to the tiled or the plain path.
        /// </summary>
        public override unsafe int ReadLine(byte* p, uint line, uint x, uint count, DeviceContext dcm)
        {

            lock (this)
            {
                if (!_visible)
                    return 0;

                // Activates the container if a read arrives before activation, logging the event.
                if (!_active)
                {
                    LanmeNia.MiracleObject.AddLog(this, "RepeatContainer active edilmeden ReadLine istendi");
                    ActivateFor(this._guid);
                }

                // Reapplies repeat once through the property setter, so a cloned or deserialized
                // container gets its tiles before the first tiled read.
                if (!_repeatValid)
                {
                    this.Repeat = this._repeat;
                    _repeatValid = true;

                }

                if (this.Repeat)
                    return this.Lines2(p, line, x, count, dcm);
                else
                    return base.ReadLine(p, line, x, count, dcm);
            }
        }

        #endregion

        #region IMContainer Members

        /// <summary>
        /// After adding a child, the repeat state is reapplied so the shallows reflect the updated
        /// child list.
        /// </summary>
        public override void AddManipulator(MDataManipulator data)
        {
            base.AddManipulator(data);

            if (this._repeat)
                this.Repeat = this._repeat;
        }

        public override void AddManipulator(string path)
        {
            base.AddManipulator(path);

            if (this._repeat)
                this.Repeat = this._repeat;
        }

        #endregion

        #region IMContainer Members

        /// <summary>
        /// Shallows are removed before asking the base, so the returned array contains only real
        /// children. They are then re-added from the shallow list if repeat is on.
        /// </summary>
        public override MDataManipulator[] Childs
        {
            get
            {
                this.RemoveShallowsFromMainList();

                MDataManipulator[] ret = base.Childs;

                if (this._repeat)
                    this.InsertShallowsToMainList();

                return ret;
            }
        }

        #endregion

        #region IMContainer Members

        /// <summary>
        /// Repeat is switched off before flattening, which takes the shallow tiles out of the child
        /// list first.
        /// </summary>
        public override System.Drawing.Size Flatten()
        {
            this.Repeat = false;
            return base.Flatten();
        }

        #endregion

        #region IMContainer Members

        /// <summary>
        /// Toggling Repeat off and back on after a size change rebuilds the tiles for the new
        /// dimensions, and leaves the flag as it was.
        /// </summary>
        protected override SizeF DimensionsPX
        {
            get
            {
                return base.DimensionsPX;
            }
            set
            {
                base.DimensionsPX = value;

                bool rep = this.Repeat;
                this.Repeat = false;
                this.Repeat = rep;
            }
        }

        #endregion

        public override void PenetrateToChilds()
        {
            base.PenetrateToChilds();
        }

        /// <summary>
        /// Sets mnpCount to zero and leaves the reference parameters unchanged.
        /// </summary>
        void ManipulateRepeat(Rectangle rcMnp, int shiftPXPerMnp, ref int line, ref int x1, ref int x2, out int mnpCount)
        {
            mnpCount = 0;
        }

        /// <summary>
        /// Exposes the first child's position, which acts as the tile offset, in container
        /// coordinates. Returns PointF.Empty when there is no child.
        /// </summary>
        public override PointF PysicalInlineLocationINCH
        {
            get
            {
                if (_listManipulator == null)
                    return PointF.Empty;

                if (_listManipulator.Count < 1)
                    return PointF.Empty;

                MDataManipulator mnp = _listManipulator.First.Value;
                if (mnp == null)
                    return PointF.Empty;

                SizeF cntsz = PysicalDimensionsINCH;
                RectangleF rect = new RectangleF(mnp.PysicalLocationINCH, mnp.PysicalDimensionsINCH);
                // Scales location and size by _dataScale before the orientation mapping.
                rect = new RectangleF(rect.X * _dataScale.Width, rect.Y * _dataScale.Height, rect.Width * _dataScale.Width, rect.Height * _dataScale.Height);


                PointF ret = rect.Location;

                if (!_vertical)
                {
                    if (_reverseHorizontal)
                        ret.X *= -1;

                    if (_reverseVertical)
                        ret.Y *= -1;
                }
                else
                {
                    // For vertical containers the axes are swapped. Afterwards, reverseHorizontal
                    // negates Y and reverseVertical negates X.
                    float fx = ret.X;
                    ret.X = ret.Y;
                    ret.Y = fx;

                    if (_reverseHorizontal)
                        ret.Y *= -1;

                    if (_reverseVertical)
                        ret.X *= -1;
                }


                return ret;
            }
            set
            {
                if (_listManipulator == null)
                    return;

                if (_listManipulator.Count < 1)
                    return;

                MDataManipulator mnp = _listManipulator.First.Value;
                if (mnp == null)
                    return;

                // The incoming value is divided by Scale, then mapped back through the flip and
                // swap rules before being written to the first child.
                PointF scl = new PointF(value.X / Scale.Width, value.Y / Scale.Height);

                SizeF cntsz = PysicalDimensionsINCH;
                RectangleF rect = new RectangleF(mnp.PysicalLocationINCH, mnp.PysicalDimensionsINCH);

                if (!_vertical)
                {
                    if (_reverseHorizontal)
                        scl.X *= -1;

                    if (_reverseVertical)
                        scl.Y *= -1;
                }
                else
                {
                    // In this branch, after the swap, reverseHorizontal negates X and
                    // reverseVertical negates Y.
                    float fx = scl.X;
                    scl.X = scl.Y;
                    scl.Y = fx;



                    if (_reverseHorizontal)
                        scl.X *= -1;

                    if (_reverseVertical)
                        scl.Y *= -1;
                }


                mnp.PysicalInlineLocationINCH = scl;
                // Any non-zero offset switches repeat on; a zero offset leaves the current repeat
                // state unchanged.
                if (scl.X != 0 || scl.Y != 0)
                    this.Repeat = true;
            }


        }

        /// <summary>
        /// Returns the tile grid origin used by Lines2. It uses the _repeatVertical field directly,
        /// without flipping it for IsVertical, and truncates to whole pixels. Unlike the ForRepeat
        /// variant, it does not step back an extra period.
        /// </summary>
        protected PointF GetTopLeftFirstLocation(MDataManipulator mnp, DeviceContextBase dcb)
        {
            // Measures in a clone, so the caller's device context is not passed into the child's
            // measuring calls.
            DeviceContextBase _dcb = (DeviceContextBase)dcb.Clone();

            bool repeatVert = _repeatVertical;

            if (!repeatVert)
            {
                RectangleF rect = new System.Drawing.RectangleF(mnp.GetLocationPX(_dcb), mnp.GetDimensionPX(_dcb));

                int verticalIndex = -1 * (int)System.Math.Ceiling(rect.Top / rect.Height);

                double leftd = (rect.Left + verticalIndex * RepeatFactor * rect.Width);
                leftd /= rect.Width;
                leftd -= (int)leftd;
                float left = (int)(leftd * (int)rect.Width);

                double topd = (rect.Top) / rect.Height;
                topd -= (int)topd;
                if (topd > 0) topd--;
                float top = (int)(topd * (int)rect.Height);

                return new PointF(left, top);
            }
            else
            {
                RectangleF rect = new System.Drawing.RectangleF(mnp.GetLocationPX(_dcb), mnp.GetDimensionPX(_dcb));

                int horizontalIndex = -1 * (int)System.Math.Ceiling(rect.Left / rect.Width);

                double topd = (rect.Top + horizontalIndex * RepeatFactor * rect.Height);
                topd /= rect.Height;
                topd -= (int)topd;
                float top = (int)(topd * (int)rect.Height);


                double leftd = (rect.Left) / rect.Width;
                leftd -= (int)leftd;
                if (leftd > 0) leftd--;
                float left = (int)(leftd * (int)rect.Width);

                return new PointF(left, top);
            }
        }

        /// <summary>
        /// Renders one output line by repeatedly reading the first child. Each tile crossed by the
        /// span from x to count produces one child ReadLine call, and the bytes returned are added
        /// up to advance the output pointer.
        /// </summary>
        public unsafe int Lines2(byte* p, uint line, uint x, uint count, DeviceContext dcm)
        {

            lock (this)
            {
                // A top header is rendered first, and the line index is reduced past it, so the
                // remaining arithmetic counts lines from the top of the tiled content.
                if (this._headerAnchor == HeaderAnchorOrientation.Top || this._headerAnchor == HeaderAnchorOrientation.TopSmall)
                {
                    long readCount = this.HeaderReadLine(p, line, x, count, dcm);
                    line -= (uint)(readCount + 1);
                }

                DeviceContextBase dcb = dcm.DCBase;
                // ManipulateParams may rewrite line, x and count. A false result means nothing is
                // drawn for this line.
                if (!ManipulateParams(dcb, ref line, ref x, ref count))
                    return 0;

                dcb = dcm.DCBase;

                // Applies the container's own scale on top of the view scale.
                dcb._viewScale.Width *= Scale.Width;
                dcb._viewScale.Height *= Scale.Height;
                // Children are later read with this context, built before the orientation swap, so
                // they see unrotated scale and resolution.
                DeviceContextBase tmpDcb = new DeviceContextBase(dcb._viewScale, dcb._printResolution);

                // For vertical containers, scale and resolution are swapped, so the sizes below
                // are measured in the rotated frame.
                dcb._viewScale = IsVertical ? new SizeF(dcb._viewScale.Height, dcb._viewScale.Width) : dcb._viewScale;
                dcb.PrintResolution = IsVertical ? new SizeF(dcb.PrintResolution.Height, dcb.PrintResolution.Width) : dcb.PrintResolution;

                int pixelStride = dcm.PixelStride;

                int totCount = 0;
                if (_listManipulator.Count < 1)
                    return 0;

                SizeF sz = GetDimensionPX(dcb);

                Size szf = new Size((int)sz.Width, (int)sz.Height);

                MDataManipulator mnp = _listManipulator.First.Value;

                SizeF repsz = mnp.GetDimensionPX(dcb);

                Size szRep = new Size((int)repsz.Width, (int)repsz.Height);
                // The tile size is clamped to at least 1 pixel, so the divisions and modulos below
                // never divide by zero.
                if (szRep.Width < 1) szRep.Width = 1;
                if (szRep.Height < 1) szRep.Height = 1;



                PointF pfTopLeft = GetTopLeftFirstLocation(mnp, dcb);
                Point ptTopLeft = new Point((int)pfTopLeft.X, (int)pfTopLeft.Y);

                // Adding 10000 tiles makes the value non-negative before %, which holds while the
                // origin lies within 10000 tiles of zero. An X of -130 on a 100-wide tile gives
                // 999870 % 100 = 70.
                ptTopLeft.X = (ptTopLeft.X + 10000 * szRep.Width) % szRep.Width;
                ptTopLeft.Y = (ptTopLeft.Y + 10000 * szRep.Height) % szRep.Height;

                // A positive remainder is moved back by one tile (70 becomes -30), so both origin
                // coordinates lie in (-tile, 0].
                if (ptTopLeft.X > 0)
                    ptTopLeft.X -= szRep.Width;

                if (ptTopLeft.Y > 0)
                    ptTopLeft.Y -= szRep.Height;



                int Line = (int)line;

                if (!IsVertical)
                {
                    // Horizontal container with row repeat: each tile row is shifted sideways by
                    // fipar pixels relative to the one above.
                    if (!_repeatVertical)
                    {
                        // Pixel shift per row: a 100-wide tile with factor 0.25 gives 25.
                        int fipar = (int)(mnp.GetDimensionPX(dcb).Width * _repeadFactor);
                        // quotient is the tile row containing this line, and modd is the line
                        // inside that tile.
                        int quotient = (int)(Line - ptTopLeft.Y) / szRep.Height;
                        int modd = (int)(Line - ptTopLeft.Y) % szRep.Height;

                        // Start and end columns inside the tile, after removing the grid origin
                        // and this row's accumulated shift, wrapped into [0, width).
                        int stp = ((int)x - ptTopLeft.X - fipar * quotient + 10000 * szRep.Width) % szRep.Width;
                        int enp = ((int)count - ptTopLeft.X - fipar * quotient + 10000 * szRep.Width) % szRep.Width;

                        if (!_reverseHorizontal)
                        {
                            // Number of tiles the span touches. With width 100, x=30, count=250
                            // and no shift: stp=30, enp=50, and (220+30)/100+1 = 3 reads covering
                            // 30..99, 0..99 and 0..50.
                            int totRepeat = ((int)(count - x) + stp) / szRep.Width + 1;
                            DeviceContextBase dcbOrj = dcm.DCBase;
                            // The child is read with the unrotated scaled context. The caller's
                            // context is restored after the loop.
                            dcm.DCBase = tmpDcb;

                            // Every tile except the last is read to its final column (width-1);
                            // the last one stops at enp.
                            int mxw = szRep.Width - 1;
                            int lne;
                            for (int i = 0; i < totRepeat; i++)
                            {
                                if (i == totRepeat - 1)
                                    mxw = enp;

                                // The returned count is used as a byte offset into p, so each
                                // tile's output is appended after the previous one.
                                lne = mnp.ReadLine(p + totCount, (uint)(modd), (uint)(stp), (uint)(mxw), false, dcm);
                                totCount += lne;
                                // Every tile after the first is read from column 0.
                                stp = 0;
                            }

                            dcm.DCBase = dcbOrj;
                        }
                        else
                        {
                            // Reversed reading runs from x down to count. With width 100, x=250,
                            // count=30: stp=50, enp=30, and (220+99-50)/100+1 = 3 reads covering
                            // 50..0, 99..0 and 99..30.
                            int totRepeat = ((int)(x - count) + szRep.Width - 1 - stp) / szRep.Width + 1;
                            DeviceContextBase dcbOrj = dcm.DCBase;
                            dcm.DCBase = tmpDcb;

                            int mxw = 0;
                            int lne;

                            // The index only counts down, so the final read, where i is 0, stops
                            // at enp instead of 0.
                            for (int i = totRepeat - 1; i >= 0; i--)
                            {
                                if (i == 0)
                                    mxw = enp;

                                lne = mnp.ReadLine(p + totCount, (uint)(modd), (uint)(stp), (uint)(mxw), false, dcm);
                                totCount += lne;
                                // Every later tile starts from its last column and runs toward 0.
                                stp = szRep.Width - 1;
                            }



                            dcm.DCBase = dcbOrj;
                        }

                    }
                    else
                    {
                        // Horizontal container with column repeat: each tile column is shifted
                        // vertically by fipar pixels relative to the one on its left.
                        int fipar = (int)(mnp.GetDimensionPX(dcb).Height * _repeadFactor);

                        // x minus the non-positive origin is never negative, so no wrap offset is
                        // added before these divisions.
                        int quotient = (int)((int)x - ptTopLeft.X) / szRep.Width;
                        int stp = (int)((int)x - ptTopLeft.X) % szRep.Width;
                        int enp = (int)((int)count - ptTopLeft.X) % szRep.Width;

                        // The line inside the tile for the first column, after removing that
                        // column's accumulated vertical shift and wrapping.
                        int modd = (int)(Line - ptTopLeft.Y - fipar * quotient + 10000 * szRep.Height) % szRep.Height;

                        if (!_reverseHorizontal)
                        {
                            int totRepeat = ((int)(count - x) + stp) / szRep.Width + 1;
                            DeviceContextBase dcbOrj = dcm.DCBase;
                            dcm.DCBase = tmpDcb;

                            int mxw = szRep.Width - 1;
                            int lne;

                            for (int i = 0; i < totRepeat; i++)
                            {
                                if (i == totRepeat - 1)
                                    mxw = enp;

                                lne = mnp.ReadLine(p + totCount, (uint)(modd), (uint)(stp), (uint)(mxw), false, dcm);

                                totCount += lne;
                                // Moving one column right adds one more shift, so the tile line
                                // moves up by fipar, wrapped by adding a height before %.
                                modd = (modd - fipar + szRep.Height) % szRep.Height;
                                stp = 0;
                            }

                            dcm.DCBase = dcbOrj;
                        }
                        else
                        {
                            int totRepeat = ((int)(x - count) + szRep.Width - 1 - stp) / szRep.Width + 1;
                            DeviceContextBase dcbOrj = dcm.DCBase;
                            dcm.DCBase = tmpDcb;

                            int mxw = 0;
                            int lne;
                            for (int i = totRepeat - 1; i >= 0; i--)
                            {
                                if (i == 0)
                                    mxw = enp;

                                lne = mnp.ReadLine(p + totCount, (uint)(modd), (uint)(stp), (uint)(mxw), false, dcm);
                                totCount += lne;
                                // Moving one column left removes one shift, so the tile line moves
                                // down by fipar.
                                modd = (modd + fipar) % szRep.Height;
                                stp = szRep.Width - 1;
                            }

                            dcm.DCBase = dcbOrj;
                        }
                    }
                }
                else
                {
                    // Vertical container: x runs along the tile height and the line index runs
                    // along the tile width. The child is read with true as the fifth argument
                    // instead of false.
                    if (!_repeatVertical)
                    {

                        // Row repeat in a rotated container: the shift is measured along the tile
                        // width and accumulates per tile step along x.
                        int fipar = (int)(mnp.GetDimensionPX(dcb).Width * _repeadFactor);

                        int quotient = (int)((int)x - ptTopLeft.Y) / szRep.Height;
                        int stp = (int)((int)x - ptTopLeft.Y) % szRep.Height;
                        int enp = (int)((int)count - ptTopLeft.Y) % szRep.Height;

                        // Selects the tile column this output line falls on, after that step's
                        // shift, wrapped into [0, width).
                        int modd = (int)(Line - ptTopLeft.X - fipar * quotient + 10000 * szRep.Width) % szRep.Width;

                        if (!_reverseVertical)
                        {
                            // Same tile count formula as the horizontal case, but along the tile
                            // height.
                            int totRepeat = ((int)(count - x) + stp) / szRep.Height + 1;
                            DeviceContextBase dcbOrj = dcm.DCBase;
                            dcm.DCBase = tmpDcb;

                            int mxw = szRep.Height - 1;
                            int lne;

                            for (int i = 0; i < totRepeat; i++)
                            {
                                if (i == totRepeat - 1)
                                    mxw = enp;

                                lne = mnp.ReadLine(p + totCount, (uint)(modd), (uint)(stp), (uint)(mxw), true, dcm);
                                totCount += lne;
                                // Each further tile along x advances one shift step, so the column
                                // index moves back by fipar.
                                modd = (modd - fipar + szRep.Width) % szRep.Width;
                                stp = 0;
                            }

                            dcm.DCBase = dcbOrj;
                        }
                        else
                        {
                            // Reversed traversal from x down to count along the height, with the
                            // same tile count formula as the horizontal reversed case.
                            int totRepeat = ((int)(x - count) + szRep.Height - 1 - stp) / szRep.Height + 1;
                            DeviceContextBase dcbOrj = dcm.DCBase;
                            dcm.DCBase = tmpDcb;

                            int mxw = 0;
                            int lne;

                            for (int i = totRepeat - 1; i >= 0; i--)
                            {
                                if (i == 0)
                                    mxw = enp;

                                lne = mnp.ReadLine(p + totCount, (uint)(modd), (uint)(stp), (uint)(mxw), true, dcm);
                                totCount += lne;
                                // Going back one tile undoes one shift step.
                                modd = (modd + fipar) % szRep.Width;
                                stp = szRep.Height - 1;
                            }

                            dcm.DCBase = dcbOrj;
                        }


                    }
                    else
                    {
                        // Column repeat in a rotated container: the shift is measured along the
                        // tile height and accumulates with the tile index of the line.
                        int fipar = (int)(mnp.GetDimensionPX(dcb).Height * _repeadFactor);

                        // quotient and modd locate this line's tile and its column inside it along
                        // the width.
                        int quotient = ((int)Line - ptTopLeft.X) / szRep.Width;
                        int modd = ((int)Line - ptTopLeft.X) % szRep.Width;

                        // Start and end positions along the height, after removing the origin and
                        // this tile's accumulated shift, wrapped with the 10000-tile offset.
                        int stp = ((int)x - ptTopLeft.Y - fipar * quotient + 10000 * szRep.Height) % szRep.Height;
                        int enp = ((int)count - ptTopLeft.Y - fipar * quotient + 10000 * szRep.Height) % szRep.Height;


                        if (!_reverseVertical)
                        {

                            // The shift is fixed for the whole line here, so modd stays the same
                            // across all reads.
                            int totRepeat = ((int)(count - x) + stp) / szRep.Height + 1;
                            DeviceContextBase dcbOrj = dcm.DCBase;
                            dcm.DCBase = tmpDcb;

                            int mxw = szRep.Height - 1;
                            int lne;

                            for (int i = 0; i < totRepeat; i++)
                            {
                                if (i == totRepeat - 1)
                                    mxw = enp;

                                lne = mnp.ReadLine(p + totCount, (uint)(modd), (uint)(stp), (uint)(mxw), true, dcm);
                                totCount += lne;
                                stp = 0;
                            }
                            dcm.DCBase = dcbOrj;
                        }
                        else
                        {
                            // Reversed traversal along the height, from stp down to 0, then from
                            // height-1 down to 0, ending at enp.
                            int totRepeat = ((int)(x - count) + szRep.Height - 1 - stp) / szRep.Height + 1;
                            DeviceContextBase dcbOrj = dcm.DCBase;
                            dcm.DCBase = tmpDcb;

                            int mxw = 0;
                            int lne;

                            for (int i = totRepeat - 1; i >= 0; i--)
                            {
                                if (i == 0)
                                    mxw = enp;

                                lne = mnp.ReadLine(p + totCount, (uint)(modd), (uint)(stp), (uint)(mxw), true, dcm);
                                totCount += lne;
                                stp = szRep.Height - 1;
                            }

                            dcm.DCBase = dcbOrj;
                        }

                    }
                }



                // Total bytes written by all child reads, including nothing from the header part.
                return totCount;
            }
        }

        #region IMContainer Members


        /// <summary>
        /// GUIDs of the real children only; shallow entries are skipped. The array is sized to the
        /// whole list, so trailing slots stay null when shallows are present. Returns null when
        /// there are no children.
        /// </summary>
        public override string[] ChildIDs
        {
            get
            {
                if (_listManipulator == null) return null;
                if (_listManipulator.Count < 1) return null;

                string[] lst = new string[ _listManipulator.Count];
                int i=0;

                foreach (MDataManipulator mnp in _listManipulator)
                {
                    if (mnp is MShallowDataManipulator) continue;

                    lst[i++] = mnp.GUID;

                }

                return lst;
            }
        }

        #endregion

        /// <summary>
        /// Same tiled traversal as Lines2, but the grid is anchored at the container origin: no
        /// GetTopLeftFirstLocation offset is subtracted from line or x.
        /// </summary>
        public unsafe int Lines(byte* p, uint line, uint x, uint count, DeviceContext dcm)
        {

            lock (this)
            {
                if (this._headerAnchor == HeaderAnchorOrientation.Top || this._headerAnchor == HeaderAnchorOrientation.TopSmall)
                {
                    long readCount = this.HeaderReadLine(p, line, x, count, dcm);
                    line -= (uint)(readCount + 1);
                }

                DeviceContextBase dcb = dcm.DCBase;
                if (!ManipulateParams(dcb, ref line, ref x, ref count))
                    return 0;

                dcb = dcm.DCBase;

                // Scales and swaps the contexts exactly as Lines2 does; the child is read with the
                // unrotated tmpDcb.
                dcb._viewScale.Width *= Scale.Width;
                dcb._viewScale.Height *= Scale.Height;
                DeviceContextBase tmpDcb = new DeviceContextBase(dcb._viewScale, dcb._printResolution);

                dcb._viewScale = IsVertical ? new SizeF(dcb._viewScale.Height, dcb._viewScale.Width) : dcb._viewScale;
                dcb.PrintResolution = IsVertical ? new SizeF(dcb.PrintResolution.Height, dcb.PrintResolution.Width) : dcb.PrintResolution;

                int pixelStride = dcm.PixelStride;

                int totCount = 0;
                if (_listManipulator.Count < 1)
                    return 0;

                SizeF sz = GetDimensionPX(dcb);

                Size szf = new Size((int)sz.Width, (int)sz.Height);

                MDataManipulator mnp = _listManipulator.First.Value;

                SizeF repsz = mnp.GetDimensionPX(dcb);

                Size szRep = new Size((int)repsz.Width, (int)repsz.Height);
                if (szRep.Width < 1) szRep.Width = 1;
                if (szRep.Height < 1) szRep.Height = 1;

                int Line = (int)line;

                if (!IsVertical)
                {
                    if (!_repeatVertical)
                    {
                        int fipar = (int)(mnp.GetDimensionPX(dcb).Width * _repeadFactor);
                        // Without an origin offset, the tile row is simply the line divided by the
                        // tile height.
                        int quotient = (int)(Line) / szRep.Height;
                        int modd = (int)(Line) % szRep.Height;

                        // Only the per-row shift is removed. The 10000-tile term keeps the value
                        // non-negative before %.
                        int stp = ((int)x - fipar * quotient + 10000 * szRep.Width) % szRep.Width;
                        int enp = ((int)count - fipar * quotient + 10000 * szRep.Width) % szRep.Width;

                        if (!_reverseHorizontal)
                        {
                            // Same tile count and per-tile start and end rule as the forward
                            // branch in Lines2.
                            int totRepeat = ((int)(count - x) + stp) / szRep.Width + 1;
                            DeviceContextBase dcbOrj = dcm.DCBase;
                            dcm.DCBase = tmpDcb;

                            int mxw = szRep.Width - 1;
                            int lne;
                            for (int i = 0; i < totRepeat; i++)
                            {
                                if (i == totRepeat - 1)
                                    mxw = enp;

                                lne = mnp.ReadLine(p + totCount, (uint)(modd), (uint)(stp), (uint)(mxw), false, dcm);
                                totCount += lne;
                                stp = 0;
                            }

                            dcm.DCBase = dcbOrj;
                        }
                        else
                        {
                            // Reversed traversal, with the same count and column rule as in
                            // Lines2.
                            int totRepeat = ((int)(x - count) + szRep.Width - 1 - stp) / szRep.Width + 1;
                            DeviceContextBase dcbOrj = dcm.DCBase;
                            dcm.DCBase = tmpDcb;

                            int mxw = 0;
                            int lne;

                            for (int i = totRepeat - 1; i >= 0; i--)
                            {
                                if (i == 0)
                                    mxw = enp;

                                lne = mnp.ReadLine(p + totCount, (uint)(modd), (uint)(stp), (uint)(mxw), false, dcm);
                                totCount += lne;
                                stp = szRep.Width - 1;
                            }



                            dcm.DCBase = dcbOrj;
                        }

                    }
                    else
                    {
                        int fipar = (int)(mnp.GetDimensionPX(dcb).Height * _repeadFactor);

                        // Column index and in-tile start come straight from x; the end column from
                        // count, also with no origin.
                        int quotient = (int)((int)x) / szRep.Width;
                        int stp = (int)((int)x) % szRep.Width;
                        int enp = (int)((int)count) % szRep.Width;

                        // The line inside the tile for the first column, shifted by that column's
                        // accumulated offset.
                        int modd = (int)(Line - fipar * quotient + 10000 * szRep.Height) % szRep.Height;

                        if (!_reverseHorizontal)
                        {
                            int totRepeat = ((int)(count - x) + stp) / szRep.Width + 1;
                            DeviceContextBase dcbOrj = dcm.DCBase;
                            dcm.DCBase = tmpDcb;

                            int mxw = szRep.Width - 1;
                            int lne;

                            for (int i = 0; i < totRepeat; i++)
                            {
                                if (i == totRepeat - 1)
                                    mxw = enp;

                                lne = mnp.ReadLine(p + totCount, (uint)(modd), (uint)(stp), (uint)(mxw), false, dcm);

                                totCount += lne;
                                // Moving one column right moves the tile line up by one shift.
                                modd = (modd - fipar + szRep.Height) % szRep.Height;
                                stp = 0;
                            }

                            dcm.DCBase = dcbOrj;
                        }
                        else
                        {
                            int totRepeat = ((int)(x - count) + szRep.Width - 1 - stp) / szRep.Width + 1;
                            DeviceContextBase dcbOrj = dcm.DCBase;
                            dcm.DCBase = tmpDcb;

                            int mxw = 0;
                            int lne;
                            for (int i = totRepeat - 1; i >= 0; i--)
                            {
                                if (i == 0)
                                    mxw = enp;

                                lne = mnp.ReadLine(p + totCount, (uint)(modd), (uint)(stp), (uint)(mxw), false, dcm);
                                totCount += lne;
                                // Moving one column left moves the tile line down by one shift.
                                modd = (modd + fipar) % szRep.Height;
                                stp = szRep.Width - 1;
                            }

                            dcm.DCBase = dcbOrj;
                        }
                    }
                }
                else
                {
                    if (!_repeatVertical)
                    {

                        int fipar = (int)(mnp.GetDimensionPX(dcb).Width * _repeadFactor);

                        // In the rotated frame, x is divided by the tile height to find the tile
                        // index along the height.
                        int quotient = (int)((int)x) / szRep.Height;
                        int stp = (int)((int)x) % szRep.Height;
                        int enp = (int)((int)count) % szRep.Height;

                        // Column inside the tile for this line, after the shift accumulated for
                        // x's tile.
                        int modd = (int)(Line - fipar * quotient + 10000 * szRep.Width) % szRep.Width;

                        if (!_reverseVertical)
                        {
                            int totRepeat = ((int)(count - x) + stp) / szRep.Height + 1;
                            DeviceContextBase dcbOrj = dcm.DCBase;
                            dcm.DCBase = tmpDcb;

                            int mxw = szRep.Height - 1;
                            int lne;

                            for (int i = 0; i < totRepeat; i++)
                            {
                                if (i == totRepeat - 1)
                                    mxw = enp;

                                lne = mnp.ReadLine(p + totCount, (uint)(modd), (uint)(stp), (uint)(mxw), true, dcm);
                                totCount += lne;
                                // Each further tile along x shifts the column back by fipar,
                                // wrapped by adding a width.
                                modd = (modd - fipar + szRep.Width) % szRep.Width;
                                stp = 0;
                            }

                            dcm.DCBase = dcbOrj;
                        }
                        else
                        {
                            int totRepeat = ((int)(x - count) + szRep.Height - 1 - stp) / szRep.Height + 1;
                            DeviceContextBase dcbOrj = dcm.DCBase;
                            dcm.DCBase = tmpDcb;

                            int mxw = 0;
                            int lne;

                            for (int i = totRepeat - 1; i >= 0; i--)
                            {
                                if (i == 0)
                                    mxw = enp;

                                lne = mnp.ReadLine(p + totCount, (uint)(modd), (uint)(stp), (uint)(mxw), true, dcm);
                                totCount += lne;
                                // Reversed traversal reverses the column shift.
                                modd = (modd + fipar) % szRep.Width;
                                stp = szRep.Height - 1;
                            }

                            dcm.DCBase = dcbOrj;
                        }


                    }
                    else
                    {
                        int fipar = (int)(mnp.GetDimensionPX(dcb).Height * _repeadFactor);

                        // The line's tile index and its column inside the tile, along the width.
                        int quotient = ((int)Line) / szRep.Width;
                        int modd = ((int)Line) % szRep.Width;

                        // Start and end along the height, after removing this tile's accumulated
                        // shift.
                        int stp = ((int)x - fipar * quotient + 10000 * szRep.Height) % szRep.Height;
                        int enp = ((int)count - fipar * quotient + 10000 * szRep.Height) % szRep.Height;


                        if (!_reverseVertical)
                        {

                            int totRepeat = ((int)(count - x) + stp) / szRep.Height + 1;
                            DeviceContextBase dcbOrj = dcm.DCBase;
                            dcm.DCBase = tmpDcb;

                            int mxw = szRep.Height - 1;
                            int lne;

                            for (int i = 0; i < totRepeat; i++)
                            {
                                if (i == totRepeat - 1)
                                    mxw = enp;

                                // Forward read along the height. The column stays fixed for the
                                // whole line.
                                lne = mnp.ReadLine(p + totCount, (uint)(modd), (uint)(stp), (uint)(mxw), true, dcm);
                                totCount += lne;
                                stp = 0;
                            }
                            dcm.DCBase = dcbOrj;
                        }
                        else
                        {
                            int totRepeat = ((int)(x - count) + szRep.Height - 1 - stp) / szRep.Height + 1;
                            DeviceContextBase dcbOrj = dcm.DCBase;
                            dcm.DCBase = tmpDcb;

                            int mxw = 0;
                            int lne;

                            for (int i = totRepeat - 1; i >= 0; i--)
                            {
                                if (i == 0)
                                    mxw = enp;

                                // Reversed read along the height, ending at enp on the last call.
                                lne = mnp.ReadLine(p + totCount, (uint)(modd), (uint)(stp), (uint)(mxw), true, dcm);
                                totCount += lne;
                                stp = szRep.Height - 1;
                            }

                            dcm.DCBase = dcbOrj;
                        }

                    }
                }



                // Sum of the child return values, which is the byte count written to p.
                return totCount;
            }
        }
    }
}
