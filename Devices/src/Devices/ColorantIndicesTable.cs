/*
 * Implements a modal dialog that maps the colour channels of an output ICC profile onto a device's
 * ink slots and gathers the curve tables, CMY balance and light settings that go with that
 * mapping. Create loads the profile through LcmsWrapper, renders each pure channel to sRGB to get
 * a display colour, and builds a CartidgeArray in which source channel i starts on slot i. The
 * nested CartidgeArray owns one ColorantWithHalper per profile channel, and each one carries a
 * list of slot indexes tagged with a SplitMode; every slot-level view is recomputed from those
 * lists on each call. The list-box handlers reorder, split and delete slots through CartidgeArray
 * and then redraw. buttonOK_Click copies the curve tokens, text boxes and light values into the
 * public fields and table properties before closing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using System.Linq;
using ControlBase;
using Hit;
using Hit.LCMS;
using static Hit.ProfileApplicator;
using MirPaint;
using MirPaint.Effects;
using MirPaint.UnaryPixelOps;
using Sharp3D.Math.Core;
using LanmeNia;

namespace Devices
{
    /// <summary>
    /// Most handlers read _cartidges and the curve tokens without null checks, so one of the Create
    /// overloads has to run before the dialog is shown. The table properties are filled only when
    /// OK is pressed.
    /// </summary>
    public class ColorantIndicesTable : Form
    {
        /// <summary>
        /// Renk Dizeleri
        /// </summary>
        [Serializable]
        public class CartidgeArray : IEnumerable<ColorantWithHalper>
        {
            /// <summary>
            /// One entry per source channel in source order; the array position is the source index
            /// used by SrcName, DestSrcIndexs and SrcIndexFromDestIndex.
            /// </summary>
            private ColorantWithHalper[] _cartidges;
            /// <summary>
            /// Number of device slots, fixed by the constructor; it sizes every Dest* array and
            /// bounds every slot index check.
            /// </summary>
            private int _destCapacity = 8;
            /// <summary>
            /// Throws when colors is null or when there are more colours than slots. Colorant i
            /// starts on slot i with SplitMode.None and powers[i], so powers needs at least
            /// colors.Length entries. Example: four colours with capacity 8 leave slots 0-3 used
            /// and 4-7 empty.
            /// </summary>
            public CartidgeArray(Color[] colors, byte[] powers, int destCapacity)
            {
                if (colors == null)
                    throw new Exception("Param == null");
                if (colors.Length < 0 || destCapacity < colors.Length)
                    throw new Exception(ToString() + " Creator param err!");

                _destCapacity = destCapacity;
                _cartidges = new ColorantWithHalper[colors.Length];
                for (int i = 0; i < colors.Length; i++)
                {
                    MiracleObject.AddLog("clrs[i] = " + colors[i].ToString());
                    _cartidges[i] = new ColorantWithHalper(i, colors[i],
                        ColorantWithHalper.SplitMode.None, powers[i]);
                }
            }
            /// <summary>
            /// The getter returns a new array of each colorant's power. The setter writes value[i]
            /// into colorant i without clamping, so value may be shorter than the source count but
            /// not longer.
            /// </summary>
            public byte[] SrcPowers
            {
                get
                {
                    byte[] vr = new byte[_cartidges.Length];

                    for (int i = 0; i < vr.Length; i++)
                        vr[i] = _cartidges[i]._power;

                    return vr;
                }
                set
                {
                    for (int i = 0; i < value.Length; i++)
                        _cartidges[i]._power = value[i];
                }
            }
            /// <summary>
            /// Same pattern as SrcPowers: the getter builds a new array and the setter overwrites
            /// colours position by position.
            /// </summary>
            public Color[] SrcColors
            {
                get
                {
                    Color[] vr = new Color[_cartidges.Length];
                    for (int i = 0; i < vr.Length; i++)
                        vr[i] = _cartidges[i]._color;
                    return vr;
                }
                set
                {
                    for (int i = 0; i < value.Length; i++)
                        _cartidges[i]._color = value[i];
                }
            }
            /// <summary>
            /// Pads the source colours to the slot count with Transparent. Source colour i stays at
            /// position i whatever slot it is mapped to.
            /// </summary>
            internal Color[] SrcColorsInCapacity
            {
                get
                {
                    Color[] vr = SrcColors;
                    Color[] vrc = new Color[_destCapacity];

                    for (int i = 0; i < vrc.Length; i++)
                        vrc[i] = Color.Transparent;

                    vr.CopyTo(vrc, 0);
                    return vrc;
                }
            }
            /// <summary>
            /// Fixed length 8 for the curve dialog's channel colours; CopyTo throws
            /// ArgumentException when there are more than eight sources.
            /// </summary>
            internal Color[] SrcColorsIn8Ch
            {
                get
                {
                    Color[] vr = SrcColors;
                    Color[] vrc = new Color[8];

                    for (int i = 0; i < vrc.Length; i++)
                        vrc[i] = Color.Transparent;

                    vr.CopyTo(vrc, 0);
                    return vrc;
                }
            }
            /// <summary>
            /// Unused slots are Transparent; a used slot takes its owner's colour passed through
            /// ManiuplateSplitColor. Example: a Light split of colour (0,0,255) shows as
            /// (127,127,255), since 0+(255-0)/2 = 127.
            /// </summary>
            public Color[] DestColors
            {
                get
                {
                    Color[] vr = new Color[_destCapacity];


                    for (int i = 0; i < vr.Length; i++)
                        vr[i] = Color.Transparent;

                    for (int i = 0; i < _cartidges.Length; i++)
                    {
                        List<ColorantWithHalper.IndexWithSplitMode> li =
                            _cartidges[i].DestinationIndexs;
                        for (int j = 0; j < li.Count; j++)
                            vr[li[j]._index] = ColorantWithHalper.ManiuplateSplitColor(_cartidges[i]._color,
                                li[j]._splitmode);
                    }

                    return vr;
                }
            }
            /// <summary>
            /// Counts entries across all lists, which matches the number of used slots while each
            /// slot belongs to one list.
            /// </summary>
            public int DestUsedCount
            {
                get
                {
                    int vr = 0;
                    for (int i = 0; i < _cartidges.Length; i++)
                        vr += _cartidges[i].DestinationIndexs.Count;
                    return vr;
                }
            }
            /// <summary>
            /// True for each slot that appears in some colorant's list.
            /// </summary>
            public bool[] DestUsages
            {
                get
                {
                    bool[] vr = new bool[_destCapacity];

                    for (int i = 0; i < vr.Length; i++)
                        vr[i] = false;

                    for (int i = 0; i < _cartidges.Length; i++)
                    {
                        List<ColorantWithHalper.IndexWithSplitMode> li = _cartidges[i].DestinationIndexs;
                        for (int j = 0; j < li.Count; j++)
                            vr[li[j]._index] = true;
                    }
                    return vr;
                }
            }
            /// <summary>
            /// Slot-to-source table with -1 for unused slots. Example: three sources in identity
            /// order with capacity 5 give {0,1,2,-1,-1}.
            /// </summary>
            public int[] DestSrcIndexs
            {
                get
                {
                    int[] vr = new int[_destCapacity];

                    for (int i = 0; i < _destCapacity; i++)
                        vr[i] = -1;

                    for (int i = 0; i < _cartidges.Length; i++)
                    {
                        List<ColorantWithHalper.IndexWithSplitMode> li = _cartidges[i].DestinationIndexs;
                        for (int j = 0; j < li.Count; j++)
                            vr[li[j]._index] = i;
                    }
                    return vr;
                }
            }
            /// <summary>
            /// Sorts every list in place first, then returns the colorants' own List objects, so
            /// changes made to the returned lists change the mapping itself.
            /// </summary>
            public List<ColorantWithHalper.IndexWithSplitMode>[] SrcDestIndexsWithSplitMode
            {
                get
                {
                    List<ColorantWithHalper.IndexWithSplitMode>[] li = new List<ColorantWithHalper.IndexWithSplitMode>[_cartidges.Length];

                    for (int i = 0; i < _cartidges.Length; i++)
                    {
                        _cartidges[i].SortForProcessPriority();
                        li[i] = _cartidges[i].DestinationIndexs;
                    }
                    return li;
                }
            }
            /// <summary>
            /// Reorders each colorant's entries by split mode; the slot numbers stay the same, and
            /// only the order inside each list changes.
            /// </summary>
            public void SortForProcessPriority()// Sıralama
            {
                for (int i = 0; i < _cartidges.Length; i++)
                    _cartidges[i].SortForProcessPriority();
            }
            /// <summary>
            /// Throws for an index outside 0..capacity-1 and returns -1 for an unused slot.
            /// Otherwise it returns the first colorant, in source order, whose list holds the slot.
            /// </summary>
            public int SrcIndexFromDestIndex(int index)
            {
                if (index < 0 || index >= _destCapacity)
                    throw new Exception("invalid index!");

                bool[] b = DestUsages;
                if (!b[index])
                    return -1;

                for (int i = 0; i < _cartidges.Length; i++)
                {
                    List<ColorantWithHalper.IndexWithSplitMode> li = _cartidges[i].DestinationIndexs;
                    for (int j = 0; j < li.Count; j++)
                    {
                        if (li[j]._index == index)
                            return i;
                    }
                }
                return -1;
            }
            /// <summary>
            /// Only added split entries can be deleted. The None entry for a colorant's own slot
            /// cannot, and an unused slot gives false.
            /// </summary>
            public bool DestIsDeletable(int index)
            {
                if (index < 0 || index >= _destCapacity)
                    throw new Exception("invalid index!");

                bool[] b = DestUsages;
                if (!b[index])
                    return false;

                for (int i = 0; i < _cartidges.Length; i++)
                {
                    List<ColorantWithHalper.IndexWithSplitMode> li = _cartidges[i].DestinationIndexs;
                    for (int j = 0; j < li.Count; j++)
                    {
                        if (li[j]._index == index)
                            return !(li[j]._splitmode == ColorantWithHalper.SplitMode.None);
                    }
                }
                return false;
            }
            /// <summary>
            /// None entries and DeepPlus entries can be split further; Force, Deep and Light
            /// entries cannot. An unused slot gives false.
            /// </summary>
            public bool DestIsSplitable(int index)
            {

                if (index < 0 || index >= _destCapacity)
                    throw new Exception("invalid index!");

                bool[] b = DestUsages;
                if (!b[index])
                    return false;

                for (int i = 0; i < _cartidges.Length; i++)
                {
                    List<ColorantWithHalper.IndexWithSplitMode> li = _cartidges[i].DestinationIndexs;
                    for (int j = 0; j < li.Count; j++)
                    {
                        if (li[j]._index == index)
                        {
                            if (li[j]._splitmode != ColorantWithHalper.SplitMode.None)
                                return li[j]._splitmode == ColorantWithHalper.SplitMode.DeepPlus;
                            return true;
                        }
                    }
                }

                return false;
            }
            /// <summary>
            /// Does nothing when the slot is not deletable. The removal itself goes to the owning
            /// colorant, which also refuses to drop its last entry.
            /// </summary>
            public void DestDelete(int index)
            {
                if (index < 0 || index >= _destCapacity)
                    throw new Exception("invalid index!");

                if (!DestIsDeletable(index))
                    return;

                int d = SrcIndexFromDestIndex(index);
                if (d < 0)
                    return;

                _cartidges[d].DeleteDestIndex(index);
            }
            /// <summary>
            /// Lowest unused slot, or -1 when every slot is taken.
            /// </summary>
            private int DestEmptyIndex
            {
                get
                {
                    bool[] b = DestUsages;
                    for (int i = 0; i < b.Length; i++)
                    {
                        if (b[i] == false)
                            return i;
                    }
                    return -1;
                }
            }
            /// <summary>
            /// Gives the colorant that owns index a new entry with mode sm on the lowest free slot,
            /// not on a slot next to index. Example: with slots 0-3 held by Ch0..Ch3 and capacity
            /// 8, splitting slot 1 as Light adds (Light, 4) to Ch1. None, a slot that cannot be
            /// split, or full capacity leave everything as it was.
            /// </summary>
            public void DestSlit(sbyte index, ColorantWithHalper.SplitMode sm)
            {
                if (index < 0 || index >= _destCapacity)
                    throw new Exception("invalid index!");

                if (!DestIsSplitable(index))
                    return;

                int s = SrcIndexFromDestIndex(index);
                if (s < 0)
                    return;

                if (sm == ColorantWithHalper.SplitMode.None)
                    return;

                // DestEmptyIndex is evaluated twice; nothing changes between the two calls, so
                // both return the same slot.
                if (DestEmptyIndex >= 0)
                    _cartidges[s].AddDestIndex(sm, DestEmptyIndex);
            }

            #region properties
            /// <summary>
            /// Takes an sbyte and throws IndexOutOfRangeException outside 0..SrcLength-1. It
            /// returns the live colorant, not a copy.
            /// </summary>
            public ColorantWithHalper this[sbyte i]
            {
                get
                {
                    if (i < 0 || i >= SrcLength)
                        throw new IndexOutOfRangeException();
                    return _cartidges[i];
                }
            }
            /// <summary>
            /// Exchanges the contents of slot index and slot index-1. When one colorant owns both,
            /// DestSwap is needed, because DestDown followed by DestUp on the same list would find
            /// the entry just moved and move it back. Example: slot 3 held by Ch1 and slot 2 by Ch0
            /// leave Ch0 on 3 and Ch1 on 2. If one slot is empty, only the other entry moves. Index
            /// 0 and out-of-range indexes are ignored.
            /// </summary>
            public void DestUp(sbyte index)
            {
                if (index < 1 || index >= _destCapacity)
                    return;

                int s = SrcIndexFromDestIndex(index);
                int o = SrcIndexFromDestIndex(index - 1);

                if (o == s && s >= 0)
                {
                    _cartidges[o].DestSwap(index, index - 1);
                    return;
                }

                if (o >= 0)
                    _cartidges[o].DestDown(index - 1);
                if (s >= 0)
                    _cartidges[s].DestUp(index);
            }

            /// <summary>
            /// Mirror of DestUp toward higher slots. The last slot and out-of-range indexes are
            /// ignored, and an empty neighbour lets the entry simply move into it.
            /// </summary>
            public void DestDown(sbyte index)
            {
                if (index < 0 || index >= _destCapacity - 1)
                    return;

                int s = SrcIndexFromDestIndex(index);
                int o = SrcIndexFromDestIndex(index + 1);
                
                if (o == s && s >= 0)
                {
                    _cartidges[o].DestSwap(index, index + 1);
                    return;
                }

                if (o >= 0)
                    _cartidges[o].DestUp(index + 1);
                if (s >= 0)
                    _cartidges[s].DestDown(index);
            }
            internal int SrcLength
            {
                get
                {
                    return _cartidges.Length;
                }
            }
            internal int DestLength
            {
                get
                {
                    return _destCapacity;
                }
            }
            /// <summary>
            /// Returns "Ch" followed by the source index, or "Empty" for an index outside the
            /// source range.
            /// </summary>
            internal string SrcName(int index)
            {
                if (index < 0 || index >= _cartidges.Length)
                    return "Empty";
                return "Ch" + index;
            }
            /// <summary>
            /// Owner's SrcName plus a suffix for the split mode; None adds nothing. Example: slot 4
            /// holding a Light split of source 1 gives "Ch1 Light", and an unused slot gives
            /// "Empty". An index outside the capacity throws through SrcIndexFromDestIndex.
            /// </summary>
            internal string DestName(int index)
            {
                int s = SrcIndexFromDestIndex(index);
                if (s < 0 || s >= _cartidges.Length)
                    return "Empty";
                string vr = SrcName(s);

                List<ColorantWithHalper.IndexWithSplitMode> li = _cartidges[s].DestinationIndexs;
                for (int j = 0; j < li.Count; j++)
                {
                    if (li[j]._index == index)
                    {
                        if (li[j]._splitmode == ColorantWithHalper.SplitMode.DeepPlus)
                            vr += " Deep+";
                        else if (li[j]._splitmode == ColorantWithHalper.SplitMode.Force)
                            vr += " Force";
                        else if (li[j]._splitmode == ColorantWithHalper.SplitMode.Deep)
                            vr += " Deep";
                        else if (li[j]._splitmode == ColorantWithHalper.SplitMode.Light)
                            vr += " Light";
                    }
                }
                return vr;
            }
            #endregion


            #region IEnumerable<ColorantWithHalper> Members
            /// <summary>
            /// Yields the colorants in source order; objectListViewPowers.SetObjects uses this to
            /// build one row per colorant.
            /// </summary>
            public IEnumerator<ColorantWithHalper> GetEnumerator()
            {
                foreach (ColorantWithHalper i in _cartidges)
                    yield return i;
            }
            #endregion

            #region IEnumerable Members
            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
            #endregion

        }

        /// <summary>
        /// Printer a LinearCmy_K curve print eden metod bekler
        /// </summary>
        public delegate void PrintDelegate();

        /// <summary>
        /// Printer a LinearCmy_K curve print eden metod bekler
        /// </summary>
        public delegate void PrintDelegateParmetric(object[] prms);

        /// <summary>
        /// One profile channel: its display colour, its power in percent and the list of slots it
        /// prints to, each slot tagged with a SplitMode. It is marked Serializable along with its
        /// nested types.
        /// </summary>
        [Serializable]
        public class ColorantWithHalper
        {
            /// <summary>
            /// Percent value. Both constructors keep it at 5 or more, while SetRate accepts
            /// anything from 0 to 100.
            /// </summary>
            public byte _power = 100;
            public Color _color = System.Drawing.Color.White;
            /// <summary>
            /// Slot entries of this colorant. CartidgeArray gives each colorant a None entry for
            /// its own slot, and split entries added later follow it.
            /// </summary>
            private List<IndexWithSplitMode> _destinationIndexs;

            #region Creater
            /// <summary>
            /// A power below 5 is raised to 5. The colorant starts with a single entry for
            /// destinationIndex in mode sM.
            /// </summary>
            public ColorantWithHalper(int destinationIndex, Color color, SplitMode sM, byte power)
            {
                if (power < 5)
                    power = 5;

                _power = power;
                _color = color;
                _destinationIndexs = new List<IndexWithSplitMode>();
                _destinationIndexs.Add(new IndexWithSplitMode(sM, destinationIndex));
            }
            /// <summary>
            /// Stores the caller's list object itself, so the caller and this colorant share later
            /// changes. The list contents are not checked.
            /// </summary>
            public ColorantWithHalper(List<IndexWithSplitMode> destinationIndexs, Color color, SplitMode sM, byte power)
            {
                if (power < 5)
                    power = 5;

                _power = power;
                _color = color;
                _destinationIndexs = destinationIndexs;
            }
            #endregion
            #region Properties
            /// <summary>
            /// Shown in the list view's Name column through its AspectName.
            /// </summary>
            public string Name
            {
                get
                {
                    return _color.ToString();
                }
            }
            /// <summary>
            /// Exposed as double for the list view's Power column.
            /// </summary>
            public double Power
            {
                get
                {
                    return _power;
                }
            }
            #endregion

            #region Split Mode
            /// <summary>
            /// The declaration order is the order SortForProcessPriority uses: None first, then
            /// Force, DeepPlus, Deep and Light.
            /// </summary>
            [Serializable]
            public enum SplitMode
            {
                /// <summary>
                /// No mode
                /// </summary>
                None,
                Force,
                DeepPlus,
                Deep,
                Light
            }
            #endregion
            #region Index with SplitMode
            /// <summary>
            /// Split mode ile destination index
            /// </summary>
            [Serializable]
            public struct IndexWithSplitMode
            {
                public SplitMode _splitmode;
                public int _index;
                public IndexWithSplitMode(SplitMode sm, int index)
                {
                    _splitmode = sm;
                    _index = index;
                }
                /// <summary>
                /// Example output: "4 ,  Light".
                /// </summary>
                public override string ToString()
                {
                    return _index + " ,  " + _splitmode;
                }
            }
            #endregion
            #region Split Member
            /// <summary>
            /// Returns the live list; CartidgeArray reads and edits the mapping through it.
            /// </summary>
            internal List<IndexWithSplitMode> DestinationIndexs
            {
                get
                {
                    return _destinationIndexs;
                }
                set
                {
                    _destinationIndexs = value;
                }
            }
            /// <summary>
            /// Does nothing while fewer than two entries remain, so a colorant never loses its last
            /// slot. Otherwise it removes the entries whose slot equals index.
            /// </summary>
            internal void DeleteDestIndex(int index)
            {
                if (_destinationIndexs.Count < 2)
                    return;

                for (int i = 0; i < _destinationIndexs.Count; i++)
                {
                    if (_destinationIndexs[i]._index == index)
                        _destinationIndexs.RemoveAt(i);
                }
            }
            private bool SearchDestIndex(int index)
            {
                foreach (IndexWithSplitMode i in _destinationIndexs)
                    if (i._index == index)
                        return true;
                return false;
            }
            /// <summary>
            /// Ignores a slot already present in this list. Other colorants are not checked;
            /// CartidgeArray only passes free slots.
            /// </summary>
            internal void AddDestIndex(SplitMode sm, int index)
            {
                if (SearchDestIndex(index))
                    return;
                _destinationIndexs.Add(new IndexWithSplitMode(sm, index));
            }

            /// <summary>
            /// IndexWithSplitMode is a struct, so a list element cannot be changed in place. A copy
            /// with the slot lowered by one is inserted at i, and the old entry, now at i+1, is
            /// removed, which keeps the list position and split mode. Only the first match moves,
            /// and the new slot number is not range-checked.
            /// </summary>
            internal void DestUp(int index)
            {
                for (int i = 0; i < _destinationIndexs.Count; i++)
                {
                    if (_destinationIndexs[i]._index == index)
                    {
                        _destinationIndexs.Insert(i, new IndexWithSplitMode(_destinationIndexs[i]._splitmode,
                            _destinationIndexs[i]._index - 1));
                        _destinationIndexs.RemoveAt(i + 1);
                        return;
                    }
                }
            }

            /// <summary>
            /// Same replacement technique as DestUp, raising the slot number of the first matching
            /// entry by one.
            /// </summary>
            internal void DestDown(int index)
            {
                for (int i = 0; i < _destinationIndexs.Count; i++)
                {
                    if (_destinationIndexs[i]._index == index)
                    {
                        _destinationIndexs.Insert(i, new IndexWithSplitMode(_destinationIndexs[i]._splitmode,
                            _destinationIndexs[i]._index + 1));
                        _destinationIndexs.RemoveAt(i + 1);
                        return;
                    }
                }
            }

            /// <summary>
            /// Exchanges the slot numbers of two entries in this list; each entry keeps its split
            /// mode and list position. Example: [(None,2),(Light,3)] becomes [(None,3),(Light,2)].
            /// Nothing changes when either slot is missing from this list.
            /// </summary>
            internal void DestSwap(int index1, int index2)
            {
                for (int i = 0; i < _destinationIndexs.Count; i++)
                {
                    if (_destinationIndexs[i]._index == index1)
                    {
                        for (int j = 0; j < _destinationIndexs.Count; j++)
                        {
                            if (_destinationIndexs[j]._index == index2)
                            {
                                IndexWithSplitMode d1 = _destinationIndexs[i];
                                IndexWithSplitMode d2 = _destinationIndexs[j];

                                d1._index = index2;
                                d2._index = index1;

                                // RemoveAt followed by Insert at the same position writes the
                                // changed struct copy back without shifting the other entries.
                                _destinationIndexs.RemoveAt(i);
                                _destinationIndexs.Insert(i, d1);

                                _destinationIndexs.RemoveAt(j);
                                _destinationIndexs.Insert(j, d2);

                                return;
                            }
                        }
                    }
                }

            }
            #endregion
            #region Interface
            /// <summary>
            /// İşlem önceliğine göre sıralar, Nesneyi değiştirir.
            /// </summary>
            public void SortForProcessPriority()
            {
                // Bubble sort by enum value that swaps only when one entry is strictly greater, so
                // entries with the same mode keep their relative order. Example:
                // [(Light,4),(None,1),(Deep,5)] becomes [(None,1),(Deep,5),(Light,4)].
                for (int i = 0; i < _destinationIndexs.Count - 1; i++)
                    for (int j = 0; j < _destinationIndexs.Count - 1; j++)
                    {
                        if (_destinationIndexs[j]._splitmode.CompareTo(_destinationIndexs[j + 1]._splitmode) > 0)
                        {
                            IndexWithSplitMode im = _destinationIndexs[j];
                            _destinationIndexs.RemoveAt(j);
                            _destinationIndexs.Insert(j + 1, im);
                        }
                    }
            }

            /// <summary>
            /// Light moves each channel halfway toward 255 and Deep halves each channel; Force,
            /// DeepPlus and None return the colour unchanged. Example: (200,100,0) gives Light
            /// (227,177,127) and Deep (100,50,0). FromArgb with three arguments sets alpha to 255.
            /// </summary>
            internal static Color ManiuplateSplitColor(Color clr, SplitMode sm)
            {
                if (sm == SplitMode.Light)
                    return Color.FromArgb(clr.R + (255 - clr.R) / 2, clr.G + (255 - clr.G) / 2, clr.B + (255 - clr.B) / 2);
                if (sm == SplitMode.Deep)
                    return Color.FromArgb(clr.R / 2, clr.G / 2, clr.B / 2);
                return clr;
            }

            /// <summary>
            /// Clamps to 0..100 and truncates the fraction, so 57.9 stores 57 and -3 stores 0.
            /// Unlike the constructors, it does not raise values below 5.
            /// </summary>
            public virtual void SetRate(double p)
            {
                if (p < 0)
                    p = 0;
                if (p > 100)
                    p = 100;
                _power = (byte)p;
            }
            #endregion
        }

        /// <summary>
        /// Current source-to-slot mapping; both Create overloads replace it, and the list boxes,
        /// list view and OK handler all read it.
        /// </summary>
        private CartidgeArray _cartidges;

        public CartidgeArray _Cartidges
        {
            get { return _cartidges; }
            set { _cartidges = value; }
        }

        /// <summary>
        /// The Main token carries the eight-channel curve and the DarkLight token carries the CMY/K
        /// curve; buttonOK_Click reads both.
        /// </summary>
        protected EffectConfigToken _effectTokenMain = null;
        protected EffectConfigToken _effectTokenDarkLight = null;
        protected EffectConfigToken _effectTokenProfile = null;
        /// <summary>
        /// Handle of the profile loaded by Create(string, int), exposed through _Profile. It is
        /// reset to zero when loading or checking fails.
        /// </summary>
        private IntPtr _prf = IntPtr.Zero;
        /// <summary>
        /// LCMS pixel format. It is 8-bit CMYK until a Create overload stores the format of the
        /// chosen profile or mapping.
        /// </summary>
        private uint _cmsPxType = LcmsWrapper.TYPE_CMYK_8;
        private PrintDelegateParmetric _printLight = null;
        private PrintDelegate _printDensity = null;
        private int _inkLimit = 500;
        /// <summary>
        /// Starts at 20, matching the designer text of maskedTextBoxLightColorPower; the setter
        /// later limits it to 5..100.
        /// </summary>
        private byte _lightPower = 20;
        /// <summary>
        /// Starts at 20, matching maskedTextBoxLightColorMax; the setter later limits it to 5..50.
        /// </summary>
        private byte _lightUsage = 20;
        private PrintDelegate _printInklimit = null;
        private PrintDelegate _importDensity = null;
        /// <summary>
        /// Starts at 100, but buttonOK_Click stores the balance scaled to 0..65535, so "100/0"
        /// becomes 65535.
        /// </summary>
        public ushort _cmyCBalance = 100;
        public ushort _cmyMBalance = 100;
        public ushort _cmyYBalance = 100;
        /// <summary>
        /// Defaults 0, 1, 2 and 3 match the designer text of the C, M, Y and K boxes, which
        /// buttonOK_Click parses.
        /// </summary>
        public int _cmyCIndexs = 0;
        public int _cmyMIndexs = 1;
        public int _cmyYIndexs = 2;
        public int _cmyKIndexs = 3;
        /// <summary>
        /// Copied from checkBoxUseCMYForK when OK is pressed.
        /// </summary>
        public bool _useCMYForK = false;



        public ColorantIndicesTable()
        {
            InitializeComponent();
        }

        public EffectConfigToken _EffectTokenMain
        {
            get { return _effectTokenMain; }
            set { _effectTokenMain = value; }
        }

        public EffectConfigToken _EffectTokenDarkLight
        {
            get { return _effectTokenDarkLight; }
            set { _effectTokenDarkLight = value; }
        }

        public EffectConfigToken _EffectTokenProfile
        {
            get { return _effectTokenProfile; }
            set { _effectTokenProfile = value; }
        }
        /// <summary>
        /// Holds the handle stored by Create(string, int); zero before that or after a failed load.
        /// </summary>
        public IntPtr _Profile
        {
            get
            {
                return _prf;
            }
        }
        public uint _CmsPxType
        {
            get
            {
                return _cmsPxType;
            }
        }

        /// <summary>
        /// Olması Gereken Parametleri ayarlar, Profilden ve path dosyasından...
        /// </summary>
        /// <param name="path">Gellecek düzgün bir yol ve eksahar varsa gereken döntürücü olacak </param>
        /// 
        public unsafe void Create(string path, int maxColorantCount)
        {
            /* 
             * Burada temel olarak eelde etmeye çalıştığımız aslında var olan Colorant kanal sayısı gibi görünse de,
             * aslında o değil! Önemli olan olay renk geçiş dizilerinin doğru olması ve sırayla bitmesi.
             * Yani önemli olan Çıktı olabilen renk kanallarının sırasının doğruluğudur. 
             **/
            MiracleObject.AddLog("Create içindeyiz");
            // An empty path leaves the mapping, curves and lists unchanged.
            if (path == string.Empty)
                return;

            // Kept in a local so the catch block can close the handle whether or not the later
            // checks passed.
            IntPtr prf = IntPtr.Zero;
            uint pxType;
            int profileColorCount = 0;
            Color[] colors = null;
            try
            {
                MiracleObject.AddLog("LoadProfile(" + path + ", pxtype) ---> şeklinde çağrılıyor.");
                // LoadProfile reports the pixel format through pxType. Both it and the handle are
                // stored before the checks, so after a failure _prf is cleared but _cmsPxType
                // keeps the new format.
                prf = LcmsWrapper.LoadProfile(path, out pxType, false);
                _cmsPxType = pxType;
                _prf = prf;

                // Rejects a profile that cannot act as an output profile for the default intent;
                // the throw lands in the catch below, which closes the handle.
                if (LcmsWrapper.cmsIsIntentSupported(prf, MDefaultProfiles.IntendType,
                    LcmsWrapper.UsedDirectionType.LCMS_USED_AS_OUTPUT) == 0)
                    throw new MiracleException("This profile not an outprofile!",
                        "cmsIsIntentSupported(profile, INTENT_PERCEPTUAL, UsedDirectionType.LCMS_USED_AS_INPUT) returned false!");

                // The channel count comes from the pixel format. A profile with more channels than
                // the device has slots is rejected, for example six channels against four slots.
                profileColorCount = LcmsWrapper.GetChannelCount(pxType);
                if (maxColorantCount < profileColorCount)
                    throw new MiracleException("Profile color count > Device color count! (profileColorCount = " +
                        profileColorCount + "  DeviceColorantCount = " + maxColorantCount + ")");

                // The colours start Transparent, so a failure in the colour lookup below leaves
                // placeholders instead of a null array.
                colors = new Color[profileColorCount];
                for (int i = 0; i < profileColorCount; i++)
                    colors[i] = Color.Transparent;
            }
            catch (Exception e)
            {
                // Closes and clears the handle, then rethrows so the caller sees the load failure.
                if (prf != IntPtr.Zero)
                {
                    LcmsWrapper.cmsCloseProfile(prf);
                    _prf = IntPtr.Zero;
                }

                throw e;
            }

            // Renders each pure device channel to sRGB for display. A failure here is only logged,
            // and the colours keep their Transparent placeholders.
            try
            {
                IntPtr clrsRGBProfile = LcmsWrapper.cmsCreate_sRGBProfile();
                IntPtr profileTransform = LcmsWrapper.cmsCreateTransform(prf, pxType, clrsRGBProfile,
                    LcmsWrapper.TYPE_BGR_8, MDefaultProfiles.IntendType, MDefaultProfiles.UseBPC ? LcmsWrapper.cmsFLAGS_BLACKPOINTCOMPENSATION : 0);

                // profileColorCount pixels of profileColorCount bytes each, assuming one byte per
                // channel. With four channels, bytes 0, 5, 10 and 15 get 0xFF, so pixel i is
                // channel i at full strength and zero elsewhere.
                byte[] clrsDev = new byte[profileColorCount * profileColorCount];
                byte[] clrsProfile = new byte[profileColorCount * 3];

                for (int i = 0; i < profileColorCount; i++)
                    clrsDev[i * profileColorCount + i] = 0xFF;


                // Pins both arrays for the native call. The output is three bytes per pixel in the
                // BGR_8 layout.
                fixed (byte* pClrsDev = clrsDev, pClrsProfile = clrsProfile)
                    LcmsWrapper.cmsDoTransform(profileTransform, pClrsDev, pClrsProfile, (uint)profileColorCount);

                // BGR_8 puts blue in byte 0, green in byte 1 and red in byte 2, so the bytes are
                // read in reverse for FromArgb.
                for (int i = 0; i < profileColorCount; i++)
                    colors[i] = Color.FromArgb(clrsProfile[i * 3 + 2],
                        clrsProfile[i * 3 + 1], clrsProfile[i * 3]);

            }
            catch
            {
                MiracleObject.AddLog("Kanal renkleri eldeedilirken hata oldu!!!!!!!!!!!!!!!!!!!11.");
            }

            // The curves are rebuilt when a token or the mapping is missing, or when the channel
            // count differs from the previous mapping. Only the count change triggers the density
            // message.
            bool isCurveInvalide = false;
            bool isCapMismatch = false;
            if (_effectTokenMain == null || _effectTokenDarkLight == null ||
                _cartidges == null)
            {
                isCurveInvalide = true;
            }
            else
            {
                // Example: a previous 4-channel mapping loaded with a 6-channel profile sets both
                // flags.
                if (profileColorCount != _cartidges.SrcLength)
                {
                    isCurveInvalide = true;
                    isCapMismatch = true;
                }
            }

            // Every power starts at 100.
            byte[] pwrs = new byte[colors.Length];
            for (int i = 0; i < pwrs.Length; i++)
                pwrs[i] = 100;

            //yeni kartuc oluştur
            _cartidges = new CartidgeArray(colors, pwrs, maxColorantCount);

            // The lists are filled after _cartidges is set because both read from it. ChangeUI(-1)
            // disables the selection buttons, since the refreshed list has nothing selected.
            LoadSrcList();
            RefreshList();
            ChangeUI(-1);

            if (isCurveInvalide)
            {
                // CreateCurves runs after the new array exists because it reads SrcColorsIn8Ch.
                CreateCurves();
                if (isCapMismatch)
                {
                    MessageBox.Show("Please check densities! (Load, Import or Edit densities.)", "Information",
                        MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
            }
        }

        /// <summary>
        /// Adopts a mapping and pixel format supplied by the caller, refreshes the lists and always
        /// rebuilds both curve tokens with defaults. No profile is loaded, so _Profile keeps its
        /// previous value.
        /// </summary>
        public void Create(uint pxType, CartidgeArray cartidges, int maxColorantCount)
        {
            MiracleObject.AddLog("Create içindeyiz");
            _cmsPxType = pxType;
            _cartidges = cartidges;

            LoadSrcList();
            RefreshList();
            ChangeUI(-1);

            CreateCurves();
        }

        /// <summary>
        /// Gets default tokens by creating the curves dialog and taking its token without showing
        /// it. The Main token uses linear transfer and the source colours, which limits this to
        /// eight sources; the DarkLight token uses HCmy_StarKOnly. Both previous tokens are
        /// replaced.
        /// </summary>
        private void CreateCurves()
        {
            Type effType = typeof(CurvesEffect);
            Effect eff = (Effect)Activator.CreateInstance(effType);
            using (CurvesEffectConfigDialog dialog = eff.CreateConfigDialog() as CurvesEffectConfigDialog)
            {
                dialog.ComboBoxSelectedItem = ColorTransferMode.LinearTransfer.ToString();//default
                dialog._VisualColors = _cartidges.SrcColorsIn8Ch;
                _EffectTokenMain = dialog.EffectToken;
            }
            using (CurvesEffectConfigDialog dialog = eff.CreateConfigDialog() as CurvesEffectConfigDialog)
            {
                dialog.ComboBoxSelectedItem = ColorTransferMode.HCmy_StarKOnly.ToString();//default
                _EffectTokenDarkLight = dialog.EffectToken;
            }
        }

        /// <summary>
        /// Fills listBox2 with one name per source channel and rebinds the powers list view to the
        /// colorants with default powers.
        /// </summary>
        private void LoadSrcList()
        {
            listBox2.Items.Clear();
            if (_cartidges == null)
                return;

            for (sbyte i = 0; i < _cartidges.SrcLength; i++)
                listBox2.Items.Add(_cartidges.SrcName(i));

            InitDropLW(_cartidges.SrcLength);
        }

        /// <summary>
        /// Adds one row per slot, including unused ones shown as "Empty". Clearing the items also
        /// clears the selection, so callers restore it themselves.
        /// </summary>
        private void RefreshList()
        {
            listBox1.Items.Clear();
            if (_cartidges == null)
                return;

            for (sbyte i = 0; i < _cartidges.DestLength; i++)
                listBox1.Items.Add(_cartidges.DestName(i));
        }

        private void listBox1_DrawItem(object sender, DrawItemEventArgs e)
        {
            e.DrawBackground();

            // DestColors is rebuilt for each item. Unused slots, which are Transparent, are
            // painted white.
            Color clr = _cartidges.DestColors[e.Index];
            if (clr == Color.Transparent)
                clr = Color.White;
            Brush b = new SolidBrush(clr);
            e.Graphics.FillRectangle(b, e.Bounds);
            b.Dispose();

            // The text colour depends on the brightest channel: below 128 it is white, otherwise
            // black. Example: (0,0,200) gets black text and (20,60,90) gets white.
            int r = clr.R;
            if (r < clr.G)
                r = clr.G;
            if (r < clr.B)
                r = clr.B;

            if (r < 128)
                clr = Color.White;
            else
                clr = Color.Black;

            b = new SolidBrush(clr);
            Rectangle rect = e.Bounds;
            // The text is shifted right by the item height to leave a square at the left edge for
            // the selection marker.
            rect.Offset(rect.Height, 2);
            rect.Width -= rect.Height + 1;
            rect.Height -= 2;

            e.Graphics.DrawString(_cartidges.DestName(e.Index),
                e.Font, b, rect, StringFormat.GenericDefault);

            // A selected row shows two nested squares in that left square, and their colours are
            // swapped when the text is black so the marker contrasts with the fill.
            if ((e.State & DrawItemState.Selected) == DrawItemState.Selected)
            {
                Brush outBorderSelect = Brushes.White;
                Brush inBorderSelect = Brushes.Black;

                if (clr == Color.Black)
                {
                    outBorderSelect = Brushes.Black;
                    inBorderSelect = Brushes.White;
                }

                rect = e.Bounds;
                rect.Width = rect.Height;

                rect.Inflate(-2, -2);
                e.Graphics.FillRectangle(outBorderSelect, rect);

                rect.Inflate(-4, -4);
                e.Graphics.FillRectangle(inBorderSelect, rect);
            }

            e.DrawFocusRectangle();
            b.Dispose();
        }

        /// <summary>
        /// Same colouring and contrast rule as listBox1_DrawItem, but for source channels. listBox2
        /// is disabled in InitializeComponent, so it only displays.
        /// </summary>
        private void listBox2_DrawItem(object sender, DrawItemEventArgs e)
        {
            e.DrawBackground();

            Color clr = _cartidges.SrcColors[e.Index];
            if (clr == Color.Transparent)
                clr = Color.White;

            Brush b = new SolidBrush(clr);
            e.Graphics.FillRectangle(b, e.Bounds);
            b.Dispose();

            int r = clr.R;
            if (r < clr.G)
                r = clr.G;
            if (r < clr.B)
                r = clr.B;

            if (r < 128)
                clr = Color.White;
            else
                clr = Color.Black;

            b = new SolidBrush(clr);
            Rectangle rect = e.Bounds;
            rect.Offset(2, 2);
            rect.Width -= 2;
            rect.Height -= 2;
            e.Graphics.DrawString(_cartidges.SrcName(e.Index), e.Font, b, rect, StringFormat.GenericDefault);
            e.DrawFocusRectangle();
            b.Dispose();
        }

        /// <summary>
        /// RefreshList clears the selection, so the saved index is restored one row higher to
        /// follow the moved content. Setting SelectedIndex fires SelectedIndexChanged, which
        /// updates the buttons.
        /// </summary>
        private void buttonUp_Click(object sender, EventArgs e)
        {
            if (listBox1.SelectedIndex < 1)
                return;

            int sld = listBox1.SelectedIndex;
            _cartidges.DestUp((sbyte)listBox1.SelectedIndex);

            RefreshList();
            listBox1.SelectedIndex = sld - 1;
        }

        /// <summary>
        /// Mirror of buttonUp_Click; the last row cannot move down, and the selection follows the
        /// content to the row below.
        /// </summary>
        private void buttonDown_Click(object sender, EventArgs e)
        {
            if (listBox1.SelectedIndex < 0 || listBox1.SelectedIndex >= listBox1.Items.Count - 1)
                return;

            int sld = listBox1.SelectedIndex;
            _cartidges.DestDown((sbyte)listBox1.SelectedIndex);

            RefreshList();
            listBox1.SelectedIndex = sld + 1;
        }

        /// <summary>
        /// SelectedIndex is -1 when nothing is selected; ChangeUI(-1) then disables the buttons.
        /// For a used slot the colour button shows its colour, and an unused slot shows
        /// Transparent.
        /// </summary>
        private void listBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            sbyte i = (sbyte)listBox1.SelectedIndex;
            ChangeUI(i);

            if (i < 0)
                return;

            buttonColor.BackColor = _cartidges.DestColors[i];
        }

        /// <summary>
        /// Up and Down are enabled whenever a row is selected, because CartidgeArray ignores moves
        /// at the ends. Split and Delete follow the slot rules in DestIsSplitable and
        /// DestIsDeletable.
        /// </summary>
        private void ChangeUI(int index)
        {
            bool b = true;

            if (index < 0)
            {
                b = false;
                buttonSplit.Enabled = false;
                buttonDelete.Enabled = false;
            }
            else
            {
                buttonSplit.Enabled = _cartidges.DestIsSplitable(index);
                buttonDelete.Enabled = _cartidges.DestIsDeletable(index);
            }

            buttonDown.Enabled = b;
            buttonUp.Enabled = b;
        }

        /// <summary>
        /// Write-only hooks set by the owner of the dialog. The print buttons call them only when
        /// set.
        /// </summary>
        public PrintDelegateParmetric _PrintLight
        {
            set
            {
                _printLight = value;
            }
        }
        public PrintDelegate _PrintDensity
        {
            set
            {
                _printDensity = value;
            }
        }
        public PrintDelegate _PrintInklimit
        {
            set
            {
                _printInklimit = value;
            }
        }
        public PrintDelegate _ImportDensity
        {
            set
            {
                _importDensity = value;
            }
        }
        /// <summary>
        /// Any exception from the hook is shown as a message box, and the dialog stays open.
        /// </summary>
        private void btnPrintDensity_Click(object sender, EventArgs e)
        {
            try
            {
                if (_printDensity != null)
                    _printDensity();
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); };
        }

        /// <summary>
        /// Calls the light print hook with a null parameter array; exceptions are shown as a
        /// message.
        /// </summary>
        private void buttonPrintLight_Click(object sender, EventArgs e)
        {
            try
            {
                if (_printLight != null)
                    _printLight(null);
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
        }

        Vector3D[] TreeValToVector(ForHeader.TreeVal[] vals, int startIndex, int count)
        {
            if (vals == null)
                throw new Exception("vals == null");

            if (startIndex < 0)
                startIndex = 0;

            if (startIndex >= vals.Length)
                throw new Exception("startIndex geçersiz");

            if (count < 1)
                throw new Exception("count geçersiz");

            if (startIndex + count > vals.Length)
                count = vals.Length - startIndex;

            Vector3D[] vr = new Vector3D[count];
            for (int i = 0, j = startIndex; i < count; i++, j++)
                vr[i] = new Vector3D(vals[j].x, vals[j].y, vals[j].z);

            return vr;
        }

        double[] GetLennghts(Vector3D[] vals, int zeroPoint, int startIndex, int count)
        {
            if (vals == null)
                throw new Exception("vals == null");

            if (startIndex < 0)
                startIndex = 0;

            if (startIndex >= vals.Length)
                throw new Exception("startIndex geçersiz");

            if (count < 1)
                throw new Exception("count geçersiz");

            if (startIndex + count > vals.Length)
                count = vals.Length - startIndex;

            double[] vr = new double[count + 1];
            for (int i = zeroPoint, j = 0, k = startIndex; j < count; i = k, j++, k++)
                vr[j] = (vals[k] - vals[i]).GetLength();

            for (int i = 1, j = startIndex; i < count; i++, j++)
                vr[i] += vr[i - 1];

            for (int i = count - 1; i >= 0; i--)
                vr[i + 1] = vr[i];
            vr[0] = 0;

            return vr;
        }

        void Normalize(ref double[] vals)
        {
            double f = vals[vals.Length - 1];
            for (int i = 0; i < vals.Length; i++)
                vals[i] = vals[i] * 100.0 / f;
        }


        /// <summary>
        /// Edits a clone of the DarkLight token, so Cancel leaves the stored token untouched; the
        /// transfer mode combo is locked. A Create overload must have set the token first, because
        /// Clone is called on it directly.
        /// </summary>
        private void buttonDarkLight_Click(object sender, EventArgs e)
        {
            Type effType = typeof(CurvesEffect);
            Effect eff = (Effect)Activator.CreateInstance(effType);
            using (CurvesEffectConfigDialog dialog = eff.CreateConfigDialog() as CurvesEffectConfigDialog)
            {
                dialog.ComboBoxSelectedItem = ColorTransferMode.HCmy_StarKOnly.ToString();//default
                dialog.ComboBoxEnable = false;
                dialog.EffectToken = _EffectTokenDarkLight.Clone() as EffectConfigToken;
                if (dialog.ShowDialog() == DialogResult.OK)
                    _EffectTokenDarkLight = dialog.EffectToken;
            }
        }

        public int _InkLimit
        {
            get
            {
                return _inkLimit;
            }
        }

        /// <summary>
        /// A new array of the current colorant powers, including edits made in the Power column.
        /// </summary>
        public byte[] _Powers
        {
            get
            {
                return _cartidges.SrcPowers;
            }
        }

        /// <summary>
        /// Binds the colorants to the powers list view. An edit in the Power column goes through
        /// SetRate, which clamps to 0..100 and truncates.
        /// </summary>
        private void InitDropLW(byte[] vals)
        {
            for (int i = 0; i < vals.Length; i++)
                vals[i] = (byte)Math.Max(5, Math.Min(100, (int)vals[i]));

            TypedColumn<ColorantWithHalper> colDropVol = new TypedColumn<ColorantWithHalper>(olvColumnDropVolume);
            colDropVol.AspectPutter = delegate(ColorantWithHalper x, object newValue)
            {
                x.SetRate((double)newValue);
            };
            // A single click on a cell starts editing.
            this.objectListViewPowers.CellEditActivation =
                ObjectListView.CellEditActivateMode.SingleClick;
            this.objectListViewPowers.SetObjects(_cartidges);
        }
        /// <summary>
        /// Builds a default power array with every entry at 100 before binding.
        /// </summary>
        private void InitDropLW(int count)
        {
            byte[] defaultPowers = new byte[count];
            for (int i = 0; i < defaultPowers.Length; i++)
                defaultPowers[i] = 100;

            InitDropLW(defaultPowers);
        }
        /// <summary>
        /// Clamps to 5..100, so 150 becomes 100 and 2 becomes 5. The text box is rewritten only
        /// when its text differs, so typed "050" is normalised to "50".
        /// </summary>
        public byte _LightPower
        {
            get
            {
                return _lightPower;
            }
            set
            {
                _lightPower = (byte)Math.Max(5, Math.Min(100, (int)value));
                if (maskedTextBoxLightColorPower.Text != _lightPower.ToString())
                    maskedTextBoxLightColorPower.Text = _lightPower.ToString();
            }
        }
        /// <summary>
        /// Clamps to 5..50; the text box allows at most two digits.
        /// </summary>
        public byte _LightUsage
        {
            get
            {
                return _lightUsage;
            }
            set
            {
                _lightUsage = (byte)Math.Max(5, Math.Min(50, (int)value));
                if (maskedTextBoxLightColorMax.Text != _lightUsage.ToString())
                    maskedTextBoxLightColorMax.Text = _lightUsage.ToString();
            }
        }

        /// <summary>
        /// Null until OK is pressed. Entry 0 is the CMY curve and entry 1 the K curve.
        /// </summary>
        public ushort[][] _TableDarkLight16Bit
        {
            get
            {
                return _tableDarkLight16Bit;
            }
        }
        /// <summary>
        /// Requires buttonOK_Click to have filled the 16-bit tables; each call builds new 12-bit
        /// arrays.
        /// </summary>
        public ushort[][] _TableDarkLight12Bit
        {
            get
            {
                return new ushort[][] { 
                    Table16To12(_tableDarkLight16Bit[0]),
                    Table16To12(_tableDarkLight16Bit[1]) };
            }
        }
        /// <summary>
        /// Null until OK is pressed; it holds one curve array per channel, eight in all.
        /// </summary>
        public ushort[][] _Table16Bit
        {
            get
            {
                return _table16Bit;
            }
        }
        /// <summary>
        /// Converts all eight 16-bit curves on each call and requires buttonOK_Click to have run
        /// first.
        /// </summary>
        public ushort[][] _Table12Bit
        {
            get
            {
                return new ushort[][] { 
                    Table16To12(_table16Bit[0]),
                    Table16To12(_table16Bit[1]),
                    Table16To12(_table16Bit[2]),
                    Table16To12(_table16Bit[3]),
                    Table16To12(_table16Bit[4]),
                    Table16To12(_table16Bit[5]),
                    Table16To12(_table16Bit[6]),
                    Table16To12(_table16Bit[7]) };
            }
        }

        /// <summary>
        /// Drops the low four bits of each entry, so 65535 becomes 4095 and 0x0ABC becomes 0x00AB.
        /// The input needs at least 65536 entries, and the result is a new array.
        /// </summary>
        private ushort[] Table16To12(ushort[] t)
        {
            ushort[] n = new ushort[65536];
            for (int i = 0; i < 65536; i++)
                n[i] = (ushort)(t[i] >> 4);
            return n;
        }

        ushort[][] _tableDarkLight16Bit = null;
        ushort[][] _table16Bit = null;

        private void buttonOK_Click(object sender, EventArgs e)
        {
            // The casts require the Main token to be a CurvesEffectConfigToken whose Uop is a
            // MultiChannel8Curve; otherwise an InvalidCastException is thrown.
            _table16Bit = new ushort[8][];
            _table16Bit[0] = ((MultiChannel8Curve)((CurvesEffectConfigToken)_EffectTokenMain).Uop)._CurveUshort0;
            _table16Bit[1] = ((MultiChannel8Curve)((CurvesEffectConfigToken)_EffectTokenMain).Uop)._CurveUshort1;
            _table16Bit[2] = ((MultiChannel8Curve)((CurvesEffectConfigToken)_EffectTokenMain).Uop)._CurveUshort2;
            _table16Bit[3] = ((MultiChannel8Curve)((CurvesEffectConfigToken)_EffectTokenMain).Uop)._CurveUshort3;
            _table16Bit[4] = ((MultiChannel8Curve)((CurvesEffectConfigToken)_EffectTokenMain).Uop)._CurveUshort4;
            _table16Bit[5] = ((MultiChannel8Curve)((CurvesEffectConfigToken)_EffectTokenMain).Uop)._CurveUshort5;
            _table16Bit[6] = ((MultiChannel8Curve)((CurvesEffectConfigToken)_EffectTokenMain).Uop)._CurveUshort6;
            _table16Bit[7] = ((MultiChannel8Curve)((CurvesEffectConfigToken)_EffectTokenMain).Uop)._CurveUshort7;

            // Index 0 takes the CMY curve and index 1 the K curve, matching what
            // _TableDarkLight16Bit callers read.
            _tableDarkLight16Bit = new ushort[2][];
            _tableDarkLight16Bit[1] = ((Cmy_KCurve)((CurvesEffectConfigToken)_EffectTokenDarkLight).Uop)._CurveUshortK;
            _tableDarkLight16Bit[0] = ((Cmy_KCurve)((CurvesEffectConfigToken)_EffectTokenDarkLight).Uop)._CurveUshortCMY;


            // Each box holds "balance/index". "100/0" gives 100*65535/100 = 65535 and index 0;
            // "50/2" gives 3276750/100 = 32767 and index 2. A text without a second part throws at
            // strs[1].
            string[] strs;
            string str = maskedTextBoxCI.Text;
            strs = str.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            _cmyCBalance = (ushort)(((int)ushort.Parse(strs[0])) * 65535 / 100);
            _cmyCIndexs = int.Parse(strs[1]);
            str = maskedTextBoxMI.Text;
            strs = str.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            _cmyMBalance = (ushort)(((int)ushort.Parse(strs[0])) * 65535 / 100);
            _cmyMIndexs = int.Parse(strs[1]);
            str = maskedTextBoxYI.Text;
            strs = str.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            _cmyYBalance = (ushort)(((int)ushort.Parse(strs[0])) * 65535 / 100);
            _cmyYIndexs = int.Parse(strs[1]);
            // The K box holds only an index, with no balance part.
            _cmyKIndexs = int.Parse(maskedTextBoxKI.Text);

            _useCMYForK = checkBoxUseCMYForK.Checked;


            // Sorting runs before the light-value checks, so it is applied even when those checks
            // keep the dialog open.
            _cartidges.SortForProcessPriority();

            // byte.Parse fails on empty, non-numeric or above-255 text. The dialog then shows a
            // message and stays open through DialogResult.None. Values in range are clamped by the
            // setter.
            try { _LightPower = byte.Parse(maskedTextBoxLightColorPower.Text); }
            catch
            {
                MessageBox.Show("LightColor power invalid!");
                this.DialogResult = System.Windows.Forms.DialogResult.None;
                return;
            }
            try { _LightUsage = byte.Parse(maskedTextBoxLightColorMax.Text); }
            catch
            {
                MessageBox.Show("LightColor MaxUsage invalid!");
                this.DialogResult = System.Windows.Forms.DialogResult.None;
                return;
            }

            // buttonOK has no DialogResult of its own, so setting it here is what closes the modal
            // dialog.
            DialogResult = System.Windows.Forms.DialogResult.OK;
        }

        /// <summary>
        /// Replaces the DarkLight token with the object read from a .dnsdl file. The field is
        /// assigned only after Deserialize and the cast succeed, so a failed load keeps the old
        /// token and shows the error.
        /// </summary>
        private void buttonLoadDarkLight_Click(object sender, EventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "dnsdl files (*.dnsdl)|*.dnsdl";

            if (ofd.ShowDialog() == DialogResult.OK)
            {
                FileStream fs = null;
                try
                {
                    fs = new FileStream(ofd.FileName, FileMode.Open);
                    BinaryFormatter bf = new BinaryFormatter();
                   _effectTokenDarkLight = (EffectConfigToken)bf.Deserialize(fs);
                    fs.Close();

                }
                catch (Exception ex)
                {
                    // fs is still null when the FileStream constructor failed; the inner try
                    // swallows the exception that Close then raises.
                    try { fs.Close(); }
                    catch { }
                    MessageBox.Show(ex.Message);
                }
            }
        }

        /// <summary>
        /// Writes the current DarkLight token to the chosen file. FileMode.Create overwrites an
        /// existing file, and errors are shown as a message.
        /// </summary>
        private void buttonSaveDarkLight_Click(object sender, EventArgs e)
        {
            SaveFileDialog ofd = new SaveFileDialog();
            ofd.Filter = "dnsdl files (*.dnsdl)|*.dnsdl";

            if (ofd.ShowDialog() == DialogResult.OK)
            {
                FileStream fs = null;
                try
                {
                    fs = new FileStream(ofd.FileName, FileMode.Create);
                    BinaryFormatter bf = new BinaryFormatter();
                    bf.Serialize(fs, _effectTokenDarkLight);
                    fs.Close();

                }
                catch (Exception ex)
                {
                    try { fs.Close(); }
                    catch { }
                    MessageBox.Show(ex.Message);
                }
            }
        }

        /// <summary>
        /// All SplitMode names are offered, including None. None, a slot that cannot be split, or
        /// full capacity make DestSlit change nothing. RefreshList runs even after an error, which
        /// clears the selection.
        /// </summary>
        private void buttonSplit_Click(object sender, EventArgs e)
        {
            if (listBox1.SelectedIndex < 0)
                return;

            try
            {
                ComboBoxForm cfm = new ComboBoxForm();
                cfm.Text = "Select";
                cfm._LabelText = "Select the split mode.";
                cfm._ComboItems = Enum.GetNames(typeof(ColorantWithHalper.SplitMode));
                cfm._ComboSelectedIndex = 0;

                if (cfm.ShowDialog() == DialogResult.OK)
                _cartidges.DestSlit((sbyte)listBox1.SelectedIndex,
                    (ColorantWithHalper.SplitMode)Enum.Parse(typeof(ColorantWithHalper.SplitMode), cfm._ComboSelectedItem));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            RefreshList();
        }

        /// <summary>
        /// Removes the selected split entry when DestIsDeletable allows it; otherwise DestDelete
        /// returns quietly. The list is refreshed afterwards and loses its selection.
        /// </summary>
        private void buttonDelete_Click(object sender, EventArgs e)
        {
            if (listBox1.SelectedIndex < 0 || listBox1.SelectedIndex >= _cartidges.DestLength)
                return;

            int sld = listBox1.SelectedIndex;

            try
            {
                _cartidges.DestDelete(sld);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            RefreshList();
        }

        #region Designer

        private IContainer components = null;

        /// <summary>
        /// Disposes the component container before the base form cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// groupBox5 is hidden, so the C, M, Y and K boxes keep their texts "100/0", "100/1",
        /// "100/2" and "3", which buttonOK_Click parses. Cancel closes through its DialogResult,
        /// while OK closes through its click handler. The list view columns bind to the Name and
        /// Power properties of ColorantWithHalper.
        /// </summary>
        private void InitializeComponent()
        {
            this.buttonUp = new System.Windows.Forms.Button();
            this.buttonDown = new System.Windows.Forms.Button();
            this.listBox1 = new System.Windows.Forms.ListBox();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonColor = new System.Windows.Forms.Button();
            this.buttonSaveDarkLight = new System.Windows.Forms.Button();
            this.buttonLoadDarkLight = new System.Windows.Forms.Button();
            this.buttonDarkLight = new System.Windows.Forms.Button();
            this.buttonSplit = new System.Windows.Forms.Button();
            this.buttonDelete = new System.Windows.Forms.Button();
            this.listBox2 = new System.Windows.Forms.ListBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.objectListViewPowers = new ControlBase.ObjectListView();
            this.olvColumnDropName = new ControlBase.OLVColumn();
            this.olvColumnDropVolume = new ControlBase.OLVColumn();
            this.groupBox5 = new System.Windows.Forms.GroupBox();
            this.checkBoxUseCMYForK = new System.Windows.Forms.CheckBox();
            this.label4 = new System.Windows.Forms.Label();
            this.maskedTextBoxKI = new ControlBase.MaskedTextBox();
            this.label8 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.maskedTextBoxYI = new ControlBase.MaskedTextBox();
            this.maskedTextBoxCI = new ControlBase.MaskedTextBox();
            this.maskedTextBoxMI = new ControlBase.MaskedTextBox();
            this.groupBox6 = new System.Windows.Forms.GroupBox();
            this.buttonPrintLight = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.maskedTextBoxLightColorMax = new ControlBase.MaskedTextBox();
            this.maskedTextBoxLightColorPower = new ControlBase.MaskedTextBox();
            this.groupBox2.SuspendLayout();
            this.groupBox3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.objectListViewPowers)).BeginInit();
            this.groupBox5.SuspendLayout();
            this.groupBox6.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonUp
            // 
            this.buttonUp.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(162)));
            this.buttonUp.Location = new System.Drawing.Point(97, 15);
            this.buttonUp.Name = "buttonUp";
            this.buttonUp.Size = new System.Drawing.Size(46, 23);
            this.buttonUp.TabIndex = 0;
            this.buttonUp.Text = "Up";
            this.buttonUp.UseVisualStyleBackColor = true;
            this.buttonUp.Click += new System.EventHandler(this.buttonUp_Click);
            // 
            // buttonDown
            // 
            this.buttonDown.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(162)));
            this.buttonDown.Location = new System.Drawing.Point(97, 44);
            this.buttonDown.Name = "buttonDown";
            this.buttonDown.Size = new System.Drawing.Size(46, 23);
            this.buttonDown.TabIndex = 1;
            this.buttonDown.Text = "Down";
            this.buttonDown.UseVisualStyleBackColor = true;
            this.buttonDown.Click += new System.EventHandler(this.buttonDown_Click);
            // 
            // listBox1
            // 
            this.listBox1.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.listBox1.FormattingEnabled = true;
            this.listBox1.ItemHeight = 20;
            this.listBox1.Location = new System.Drawing.Point(6, 17);
            this.listBox1.Name = "listBox1";
            this.listBox1.Size = new System.Drawing.Size(85, 164);
            this.listBox1.TabIndex = 2;
            this.listBox1.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.listBox1_DrawItem);
            this.listBox1.SelectedIndexChanged += new System.EventHandler(this.listBox1_SelectedIndexChanged);
            // 
            // buttonOK
            // 
            this.buttonOK.Location = new System.Drawing.Point(404, 185);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(69, 23);
            this.buttonOK.TabIndex = 3;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(404, 156);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(70, 23);
            this.buttonCancel.TabIndex = 4;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // buttonColor
            // 
            this.buttonColor.Location = new System.Drawing.Point(97, 73);
            this.buttonColor.Name = "buttonColor";
            this.buttonColor.Size = new System.Drawing.Size(46, 42);
            this.buttonColor.TabIndex = 5;
            this.buttonColor.UseVisualStyleBackColor = true;
            // 
            // buttonSaveDarkLight
            // 
            this.buttonSaveDarkLight.Location = new System.Drawing.Point(6, 17);
            this.buttonSaveDarkLight.Name = "buttonSaveDarkLight";
            this.buttonSaveDarkLight.Size = new System.Drawing.Size(40, 23);
            this.buttonSaveDarkLight.TabIndex = 13;
            this.buttonSaveDarkLight.Text = "Save Density";
            this.buttonSaveDarkLight.UseVisualStyleBackColor = true;
            this.buttonSaveDarkLight.Click += new System.EventHandler(this.buttonSaveDarkLight_Click);
            // 
            // buttonLoadDarkLight
            // 
            this.buttonLoadDarkLight.Location = new System.Drawing.Point(52, 17);
            this.buttonLoadDarkLight.Name = "buttonLoadDarkLight";
            this.buttonLoadDarkLight.Size = new System.Drawing.Size(40, 23);
            this.buttonLoadDarkLight.TabIndex = 12;
            this.buttonLoadDarkLight.Text = "Load Density";
            this.buttonLoadDarkLight.UseVisualStyleBackColor = true;
            this.buttonLoadDarkLight.Click += new System.EventHandler(this.buttonLoadDarkLight_Click);
            // 
            // buttonDarkLight
            // 
            this.buttonDarkLight.Location = new System.Drawing.Point(98, 17);
            this.buttonDarkLight.Name = "buttonDarkLight";
            this.buttonDarkLight.Size = new System.Drawing.Size(40, 23);
            this.buttonDarkLight.TabIndex = 11;
            this.buttonDarkLight.Text = "Edit";
            this.buttonDarkLight.UseVisualStyleBackColor = true;
            this.buttonDarkLight.Click += new System.EventHandler(this.buttonDarkLight_Click);
            // 
            // buttonSplit
            // 
            this.buttonSplit.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(162)));
            this.buttonSplit.Location = new System.Drawing.Point(97, 131);
            this.buttonSplit.Name = "buttonSplit";
            this.buttonSplit.Size = new System.Drawing.Size(46, 23);
            this.buttonSplit.TabIndex = 14;
            this.buttonSplit.Text = "Split";
            this.buttonSplit.UseVisualStyleBackColor = true;
            this.buttonSplit.Click += new System.EventHandler(this.buttonSplit_Click);
            // 
            // buttonDelete
            // 
            this.buttonDelete.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(162)));
            this.buttonDelete.Location = new System.Drawing.Point(97, 156);
            this.buttonDelete.Name = "buttonDelete";
            this.buttonDelete.Size = new System.Drawing.Size(46, 23);
            this.buttonDelete.TabIndex = 14;
            this.buttonDelete.Text = "Del";
            this.buttonDelete.UseVisualStyleBackColor = true;
            this.buttonDelete.Click += new System.EventHandler(this.buttonDelete_Click);
            // 
            // listBox2
            // 
            this.listBox2.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.listBox2.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.listBox2.Enabled = false;
            this.listBox2.FormattingEnabled = true;
            this.listBox2.ItemHeight = 20;
            this.listBox2.Location = new System.Drawing.Point(6, 17);
            this.listBox2.Name = "listBox2";
            this.listBox2.Size = new System.Drawing.Size(63, 164);
            this.listBox2.TabIndex = 20;
            this.listBox2.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.listBox2_DrawItem);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.listBox1);
            this.groupBox2.Controls.Add(this.buttonUp);
            this.groupBox2.Controls.Add(this.buttonDown);
            this.groupBox2.Controls.Add(this.buttonColor);
            this.groupBox2.Controls.Add(this.buttonSplit);
            this.groupBox2.Controls.Add(this.buttonDelete);
            this.groupBox2.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(162)));
            this.groupBox2.Location = new System.Drawing.Point(180, 12);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(156, 196);
            this.groupBox2.TabIndex = 24;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Device Colors";
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.objectListViewPowers);
            this.groupBox3.Controls.Add(this.listBox2);
            this.groupBox3.Controls.Add(this.groupBox5);
            this.groupBox3.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(162)));
            this.groupBox3.Location = new System.Drawing.Point(12, 12);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(162, 198);
            this.groupBox3.TabIndex = 25;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Profile Colors";
            // 
            // objectListViewPowers
            // 
            this.objectListViewPowers.AllColumns.Add(this.olvColumnDropName);
            this.objectListViewPowers.AllColumns.Add(this.olvColumnDropVolume);
            this.objectListViewPowers.CellEditActivation = ControlBase.ObjectListView.CellEditActivateMode.SingleClick;
            this.objectListViewPowers.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.olvColumnDropName,
            this.olvColumnDropVolume});
            this.objectListViewPowers.Cursor = System.Windows.Forms.Cursors.Default;
            this.objectListViewPowers.FullRowSelect = true;
            this.objectListViewPowers.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.objectListViewPowers.HeaderUsesThemes = false;
            this.objectListViewPowers.HeaderWordWrap = true;
            this.objectListViewPowers.HideSelection = false;
            this.objectListViewPowers.Location = new System.Drawing.Point(75, 17);
            this.objectListViewPowers.MultiSelect = false;
            this.objectListViewPowers.Name = "objectListViewPowers";
            this.objectListViewPowers.RowHeight = 19;
            this.objectListViewPowers.ShowGroups = false;
            this.objectListViewPowers.ShowItemToolTips = true;
            this.objectListViewPowers.Size = new System.Drawing.Size(81, 164);
            this.objectListViewPowers.SortGroupItemsByPrimaryColumn = false;
            this.objectListViewPowers.TabIndex = 29;
            this.objectListViewPowers.UseAlternatingBackColors = true;
            this.objectListViewPowers.UseCompatibleStateImageBehavior = false;
            this.objectListViewPowers.UseFiltering = true;
            this.objectListViewPowers.UseHotItem = true;
            this.objectListViewPowers.View = System.Windows.Forms.View.Details;
            // 
            // olvColumnDropName
            // 
            this.olvColumnDropName.AspectName = "Name";
            this.olvColumnDropName.Width = 30;
            // 
            // olvColumnDropVolume
            // 
            this.olvColumnDropVolume.AspectName = "Power";
            this.olvColumnDropVolume.HeaderTextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.olvColumnDropVolume.Text = "Power (%)";
            this.olvColumnDropVolume.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.olvColumnDropVolume.UseInitialLetterForGroup = true;
            this.olvColumnDropVolume.Width = 47;
            // 
            // groupBox5
            // 
            this.groupBox5.Controls.Add(this.checkBoxUseCMYForK);
            this.groupBox5.Controls.Add(this.label4);
            this.groupBox5.Controls.Add(this.maskedTextBoxKI);
            this.groupBox5.Controls.Add(this.label8);
            this.groupBox5.Controls.Add(this.buttonDarkLight);
            this.groupBox5.Controls.Add(this.label7);
            this.groupBox5.Controls.Add(this.buttonLoadDarkLight);
            this.groupBox5.Controls.Add(this.label6);
            this.groupBox5.Controls.Add(this.buttonSaveDarkLight);
            this.groupBox5.Controls.Add(this.maskedTextBoxYI);
            this.groupBox5.Controls.Add(this.maskedTextBoxCI);
            this.groupBox5.Controls.Add(this.maskedTextBoxMI);
            this.groupBox5.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F);
            this.groupBox5.Location = new System.Drawing.Point(6, 190);
            this.groupBox5.Name = "groupBox5";
            this.groupBox5.Size = new System.Drawing.Size(250, 80);
            this.groupBox5.TabIndex = 27;
            this.groupBox5.TabStop = false;
            this.groupBox5.Text = "CMY For Black";
            this.groupBox5.Visible = false;
            // 
            // checkBoxUseCMYForK
            // 
            this.checkBoxUseCMYForK.AutoSize = true;
            this.checkBoxUseCMYForK.Location = new System.Drawing.Point(160, 21);
            this.checkBoxUseCMYForK.Name = "checkBoxUseCMYForK";
            this.checkBoxUseCMYForK.Size = new System.Drawing.Size(88, 16);
            this.checkBoxUseCMYForK.TabIndex = 28;
            this.checkBoxUseCMYForK.Text = "Use CMY For K";
            this.checkBoxUseCMYForK.UseVisualStyleBackColor = true;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F);
            this.label4.Location = new System.Drawing.Point(192, 54);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(11, 12);
            this.label4.TabIndex = 27;
            this.label4.Text = "K";
            // 
            // maskedTextBoxKI
            // 
            this.maskedTextBoxKI.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F);
            this.maskedTextBoxKI.Location = new System.Drawing.Point(208, 51);
            this.maskedTextBoxKI.Masked = ControlBase.Mask.Decimal;
            this.maskedTextBoxKI.Name = "maskedTextBoxKI";
            this.maskedTextBoxKI.Size = new System.Drawing.Size(36, 18);
            this.maskedTextBoxKI.TabIndex = 26;
            this.maskedTextBoxKI.Text = "3";
            this.maskedTextBoxKI.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F);
            this.label8.Location = new System.Drawing.Point(128, 54);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(10, 12);
            this.label8.TabIndex = 25;
            this.label8.Text = "Y";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F);
            this.label7.Location = new System.Drawing.Point(63, 54);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(14, 12);
            this.label7.TabIndex = 24;
            this.label7.Text = "M";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F);
            this.label6.Location = new System.Drawing.Point(6, 54);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(12, 12);
            this.label6.TabIndex = 23;
            this.label6.Text = "C";
            // 
            // maskedTextBoxYI
            // 
            this.maskedTextBoxYI.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F);
            this.maskedTextBoxYI.Location = new System.Drawing.Point(144, 51);
            this.maskedTextBoxYI.Masked = ControlBase.Mask.Decimal;
            this.maskedTextBoxYI.Name = "maskedTextBoxYI";
            this.maskedTextBoxYI.Size = new System.Drawing.Size(36, 18);
            this.maskedTextBoxYI.TabIndex = 22;
            this.maskedTextBoxYI.Text = "100/2";
            this.maskedTextBoxYI.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // maskedTextBoxCI
            // 
            this.maskedTextBoxCI.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F);
            this.maskedTextBoxCI.Location = new System.Drawing.Point(24, 51);
            this.maskedTextBoxCI.Masked = ControlBase.Mask.Decimal;
            this.maskedTextBoxCI.Name = "maskedTextBoxCI";
            this.maskedTextBoxCI.Size = new System.Drawing.Size(33, 18);
            this.maskedTextBoxCI.TabIndex = 16;
            this.maskedTextBoxCI.Text = "100/0";
            this.maskedTextBoxCI.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // maskedTextBoxMI
            // 
            this.maskedTextBoxMI.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F);
            this.maskedTextBoxMI.Location = new System.Drawing.Point(83, 51);
            this.maskedTextBoxMI.Masked = ControlBase.Mask.Decimal;
            this.maskedTextBoxMI.Name = "maskedTextBoxMI";
            this.maskedTextBoxMI.Size = new System.Drawing.Size(39, 18);
            this.maskedTextBoxMI.TabIndex = 21;
            this.maskedTextBoxMI.Text = "100/1";
            this.maskedTextBoxMI.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // groupBox6
            // 
            this.groupBox6.Controls.Add(this.buttonPrintLight);
            this.groupBox6.Controls.Add(this.label3);
            this.groupBox6.Controls.Add(this.label1);
            this.groupBox6.Controls.Add(this.maskedTextBoxLightColorMax);
            this.groupBox6.Controls.Add(this.maskedTextBoxLightColorPower);
            this.groupBox6.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F);
            this.groupBox6.Location = new System.Drawing.Point(342, 12);
            this.groupBox6.Name = "groupBox6";
            this.groupBox6.Size = new System.Drawing.Size(138, 101);
            this.groupBox6.TabIndex = 28;
            this.groupBox6.TabStop = false;
            this.groupBox6.Text = "Dark - Light Option";
            // 
            // buttonPrintLight
            // 
            this.buttonPrintLight.Location = new System.Drawing.Point(94, 70);
            this.buttonPrintLight.Name = "buttonPrintLight";
            this.buttonPrintLight.Size = new System.Drawing.Size(38, 24);
            this.buttonPrintLight.TabIndex = 20;
            this.buttonPrintLight.Text = "Print";
            this.buttonPrintLight.UseVisualStyleBackColor = true;
            this.buttonPrintLight.Click += new System.EventHandler(this.buttonPrintLight_Click);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F);
            this.label3.Location = new System.Drawing.Point(6, 49);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(71, 12);
            this.label3.TabIndex = 19;
            this.label3.Text = "MaxUse (5 - 50)";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F);
            this.label1.Location = new System.Drawing.Point(6, 20);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(65, 12);
            this.label1.TabIndex = 18;
            this.label1.Text = "Power (5-100) ";
            // 
            // maskedTextBoxLightColorMax
            // 
            this.maskedTextBoxLightColorMax.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F);
            this.maskedTextBoxLightColorMax.Location = new System.Drawing.Point(94, 46);
            this.maskedTextBoxLightColorMax.Masked = ControlBase.Mask.Decimal;
            this.maskedTextBoxLightColorMax.MaxLength = 2;
            this.maskedTextBoxLightColorMax.Name = "maskedTextBoxLightColorMax";
            this.maskedTextBoxLightColorMax.Size = new System.Drawing.Size(38, 18);
            this.maskedTextBoxLightColorMax.TabIndex = 17;
            this.maskedTextBoxLightColorMax.Text = "20";
            this.maskedTextBoxLightColorMax.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // maskedTextBoxLightColorPower
            // 
            this.maskedTextBoxLightColorPower.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F);
            this.maskedTextBoxLightColorPower.Location = new System.Drawing.Point(94, 17);
            this.maskedTextBoxLightColorPower.Masked = ControlBase.Mask.Decimal;
            this.maskedTextBoxLightColorPower.Name = "maskedTextBoxLightColorPower";
            this.maskedTextBoxLightColorPower.Size = new System.Drawing.Size(38, 18);
            this.maskedTextBoxLightColorPower.TabIndex = 16;
            this.maskedTextBoxLightColorPower.Text = "20";
            this.maskedTextBoxLightColorPower.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // ColorantIndicesTable
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(484, 214);
            this.ControlBox = false;
            this.Controls.Add(this.groupBox6);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ColorantIndicesTable";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Colorant Sorter Dialog";
            this.groupBox2.ResumeLayout(false);
            this.groupBox3.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.objectListViewPowers)).EndInit();
            this.groupBox5.ResumeLayout(false);
            this.groupBox5.PerformLayout();
            this.groupBox6.ResumeLayout(false);
            this.groupBox6.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Button buttonUp;
        private System.Windows.Forms.Button buttonDown;
        /// <summary>
        /// Device slots, one row per slot; the up, down, split and delete handlers act on its
        /// selection.
        /// </summary>
        private System.Windows.Forms.ListBox listBox1;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Button buttonColor;
        private System.Windows.Forms.Button buttonSaveDarkLight;
        private System.Windows.Forms.Button buttonLoadDarkLight;
        private System.Windows.Forms.Button buttonDarkLight;
        private System.Windows.Forms.Button buttonSplit;
        private System.Windows.Forms.Button buttonDelete;
        /// <summary>
        /// Profile channels, one row per source, drawn in their display colours.
        /// </summary>
        private System.Windows.Forms.ListBox listBox2;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.GroupBox groupBox5;
        private System.Windows.Forms.GroupBox groupBox6;
        private ControlBase.MaskedTextBox maskedTextBoxLightColorMax;
        private ControlBase.MaskedTextBox maskedTextBoxLightColorPower;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button buttonPrintLight;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label6;
        private ControlBase.MaskedTextBox maskedTextBoxYI;
        private ControlBase.MaskedTextBox maskedTextBoxMI;
        private ControlBase.MaskedTextBox maskedTextBoxCI;
        private System.Windows.Forms.Label label4;
        private ControlBase.MaskedTextBox maskedTextBoxKI;
        private System.Windows.Forms.CheckBox checkBoxUseCMYForK;
        private ControlBase.ObjectListView objectListViewPowers;
        private ControlBase.OLVColumn olvColumnDropName;
        /// <summary>
        /// The column whose edits the powers list view writes back through SetRate.
        /// </summary>
        public ControlBase.OLVColumn olvColumnDropVolume;

        #endregion
    }
}
