/*
 * Keeps a process-wide registry of scaled, region-readable image pyramids, persists it to disk,
 * and provides the HIT container with two ways to copy itself. Pyramids are stored in a static
 * dictionary keyed by string, and every access goes through the static _busyStatic lock.
 * SavePyramid and SaveAllPyramids write one binary-formatted file per key into a directory.
 * LoadAllPyramids reads each file back, deleting those that fail to load or carry no register IDs.
 * A pyramid must be added with AddPyramide before it can be saved, since saving only walks keys
 * already in the dictionary.
 */
using System.Collections.Generic;
using LanmeNia;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using GarroDex;
using System;
using MPixelDesc = GarroDex.FileImageReader.PixelDescription;
using System.Runtime.Serialization;

namespace Hit
{
    /// <summary>
    /// HIT adds copying and pass-through constructors to MRepeatContainer. Its serialization hooks
    /// are empty, so binary serialization stores only the fields the base types declare.
    /// </summary>
    [Serializable]
    public sealed class HIT : MRepeatContainer, ICloneable
    {
        [OnSerializing]
        internal void OnSerializingMethod(StreamingContext context)
        {
        }
        [OnDeserialized]
        internal void OnDeserializedMethod(StreamingContext context)
        {
        }
        /// <summary>
        /// Builds a fresh HIT that takes this one's settings, extra values and array fields but
        /// none of its manipulators. It then gives the copy a new identifier and registers it under
        /// that identifier.
        /// </summary>
        public override object CloneUnChild()
        {
            HIT view;
            // Every field is read while holding this instance's monitor, so other code locking the
            // same object cannot change it partway through the copy.
            lock (this)
            {
                // The copy gets the same pixel description, size and resolution but starts at the
                // origin with no parent. _parent is assigned directly further down.
                view = new HIT(_data.PxDesc, _data.Size, _dataResolution, new PointF(0.0f, 0.0f), null);
                // A GUID string has 36 characters; removing the first 10 leaves a 26-character
                // identifier.
                view._guid = Guid.NewGuid().ToString().Remove(0, 10);
                // string.Clone returns the same instance, so this only shares the reference.
                // _dataKey, _name and _description must not be null, or these calls throw
                // NullReferenceException.
                view._dataKey = (string)_dataKey.Clone();
                view._fixWHRatio = _fixWHRatio;
                view._dataScale = _dataScale;
                view._description = _description;
                view._pysicalLocationINCH = _pysicalLocationINCH;
                view._name = (string)_name.Clone();
                view._description = (string)_description.Clone();
                view._parent = _parent;
                view._repeadFactor = _repeadFactor;
                view._repeat = _repeat;
                view._repeatVertical = _repeatVertical;
                view._reverseHorizontal = _reverseHorizontal;
                view._reverseVertical = _reverseVertical;
                view._rotChanged = _rotChanged;
                view._vertical = _vertical;
                view._repeat = _repeat;
                view._repeatVertical = _repeatVertical;
                view._repeadFactor = _repeadFactor;
                // The copy always starts with its repeat state flagged as not valid, whatever the
                // source held.
                view._repeatValid = false;
                view._visible = _visible;
                // Each extra key/value pair goes through SetExtra, so the copy fills its own
                // collection instead of sharing the source's.
                foreach (KeyValuePair<string, object> pair in _extra)
                    view.SetExtra(pair.Key, pair.Value);
                // Each array is copied into a new array of the same length, so replacing an
                // element in one object does not affect the other; a null array stays null.
                view._extNamedColorrefs = null;
                if(_extNamedColorrefs != null)
                {
                    var bcount = _extNamedColorrefs.Length;
                    var barr = new FileImageReader.NamedColorref[bcount];
                    _extNamedColorrefs.CopyTo(barr, 0);
                    view._extNamedColorrefs = barr;
                }
                view._extDescriptions = null;
                if (_extDescriptions != null)
                {
                    var bcount = _extDescriptions.Length;
                    var barr = new string[bcount];
                    _extDescriptions.CopyTo(barr, 0);
                    view._extDescriptions = barr;
                }
                // The header is not carried over, but the header anchor is.
                view._mnpHeader = null;
                view._headerAnchor = _headerAnchor;
                // Registration happens last, after the new GUID and all other fields are set.
                view.RegisterFor(view.GUID);
            }
            return view;
        }

        /// <summary>
        /// Does the same as CloneUnChild, without resetting _repeatValid, and also clones every
        /// manipulator and adds the clones to the copy.
        /// </summary>
        public override object Clone()
        {
            HIT view;
            lock (this)
            {
                view = new HIT(_data.PxDesc, _data.Size, _dataResolution,
                    new PointF(0.0f, 0.0f), null);
                view._guid = Guid.NewGuid().ToString().Remove(0, 10);
                view._dataKey = (string)_dataKey.Clone();
                view._fixWHRatio = _fixWHRatio;
                view._dataScale = _dataScale;
                view._description = _description;
                view._pysicalLocationINCH = _pysicalLocationINCH;
                view._name = (string)_name.Clone();
                view._description = (string)_description.Clone();
                view._parent = _parent;
                view._reverseHorizontal = _reverseHorizontal;
                view._reverseVertical = _reverseVertical;
                view._rotChanged = _rotChanged;
                view._vertical = _vertical;
                view._repeadFactor = _repeadFactor;
                view._repeatVertical = _repeatVertical;
                view._visible = _visible;
                foreach (KeyValuePair<string, object> pair in _extra)
                    view.SetExtra(pair.Key, pair.Value);
                // Repeat is switched off on the source before the manipulators are copied, and
                // afterwards both objects are set to the saved value. The copy is given _repeat
                // after the source's Repeat has been set to false, so its value during the loop
                // depends on that property's setter.
                var currentRepeat = _repeat;
                this.Repeat = false;
                view.Repeat = _repeat;
                // Each clone is cast with "as" and used at once, so a Clone that does not return
                // an MDataManipulator causes a NullReferenceException here. The physical location
                // is copied explicitly onto each clone before it is added.
                foreach (MDataManipulator manipulator in _listManipulator)
                {
                    MDataManipulator newManipulator =
                        (manipulator.Clone()) as MDataManipulator;
                    newManipulator.PysicalLocationINCH = manipulator.PysicalLocationINCH;
                    view.AddManipulator(newManipulator);
                }
                this.Repeat = currentRepeat;
                view.Repeat = currentRepeat;
                view._extNamedColorrefs = null;
                if (_extNamedColorrefs != null)
                {
                    var bcount = _extNamedColorrefs.Length;
                    var barr = new FileImageReader.NamedColorref[bcount];
                    _extNamedColorrefs.CopyTo(barr, 0);
                    view._extNamedColorrefs = barr;
                }
                view._extDescriptions = null;
                if (_extDescriptions != null)
                {
                    var bcount = _extDescriptions.Length;
                    var barr = new string[bcount];
                    _extDescriptions.CopyTo(barr, 0);
                    view._extDescriptions = barr;
                }
                view._mnpHeader = null;
                view._headerAnchor = _headerAnchor;
                view.RegisterFor(view.GUID);
            }
            return view;
        }
        /// <summary>
        /// All constructors pass their arguments unchanged to the matching base constructor; the
        /// overloads without pixel description or manipulators rely on whatever defaults the base
        /// applies.
        /// </summary>
        public HIT(Size sz, SizeF reso, PointF location,
            MDataManipulator parent)
            : base(sz, reso, location, parent)
        { }
        public HIT(Size sz, SizeF reso, PointF location)
            : this(sz, reso, location, null)
        { }
        public HIT(FileImageReader.PixelDescription pxDesc, Size sz, SizeF reso, PointF location, MDataManipulator parent)
            : base(pxDesc, sz, reso, location, parent)
        { }

        public HIT(MDataManipulator[] manipulators, Size sz, SizeF reso,
            PointF location, MDataManipulator parent)
            : base(manipulators, sz, reso, location, parent)
        { }
        public HIT(MDataManipulator[] manipulators, FileImageReader.PixelDescription pxDesc, Size sz, SizeF reso, PointF location, MDataManipulator parent, bool repeat, bool repeatVert, float repeatFactor)
            : base(manipulators, pxDesc, sz, reso, location, parent, repeat, repeatVert, repeatFactor)
        { }
        public HIT(MDataManipulator manipulator,
            FileImageReader.PixelDescription pxDesc, Size sz, SizeF reso, PointF location, MDataManipulator parent, bool repeat, bool repeatVert, float repeatFactor)
            : base(manipulator, pxDesc, sz, reso, location, parent, repeat, repeatVert, repeatFactor)
        { }
        public HIT(string path,
            FileImageReader.PixelDescription pxDesc, Size sz, SizeF reso, PointF location, MDataManipulator parent, bool repeat, bool repeatVert, float repeatFactor)
            : base(path,
                  pxDesc, sz, reso, location, parent, repeat, repeatVert, repeatFactor)
        { }
    }



    /// <summary>
    /// A static registry, so all callers in the process share one set of pyramids.
    /// </summary>
    public class MDataPyramidCollection
    {
        /// <summary>
        /// Guards every read and write of _dicPyramid.
        /// </summary>
        [NonSerialized]
        private static Object _busyStatic = new Object();
        [NonSerialized]
        private static Dictionary<string, IMScaledRegionReadable>
            _dicPyramid = new Dictionary<string, IMScaledRegionReadable>();
        /// <summary>
        /// The dictionary is recreated if it is null. The two excluded wrapper types are ignored
        /// silently. A duplicate key is logged and the existing entry is kept.
        /// </summary>
        public static void AddPyramide(string key,
            IMScaledRegionReadable value)
        {
            lock (_busyStatic)
            {
                if (_dicPyramid == null)
                    _dicPyramid = new Dictionary<string,
                        IMScaledRegionReadable>();
                if (value is MContainer.VirtualClassForScaledLineReadable)
                    return;
                if (value is GarroDex.MSImage)
                    return;
                if (_dicPyramid.ContainsKey(key))
                {
                    MiracleObject.AddLog("pyramide listede zaten var!");
                    return;
                }
                _dicPyramid.Add(key, value);
            }
        }

        /// <summary>
        /// Removing a key that is absent only writes a log message; a null dictionary returns
        /// without logging.
        /// </summary>
        public static void RemovePyramide(string key)
        {
            lock (_busyStatic)
            {
                if (_dicPyramid == null)
                    return;
                if (_dicPyramid.ContainsKey(key))
                {
                    _dicPyramid.Remove(key);
                    return;
                }
                MiracleObject.AddLog("pyramide listede yokken silinmek istendi!");
            }
        }

        /// <summary>
        /// Checking for a null key first returns null instead of letting the dictionary throw
        /// ArgumentNullException.
        /// </summary>
        public static IMScaledRegionReadable GetPyramid(string key)
        {
            lock (_busyStatic)
            {
                if (key == null)
                    return null;
                if (_dicPyramid == null)
                    return null;
                return (!_dicPyramid.ContainsKey(key)) ? null : _dicPyramid[key];
            }
        }

        /// <summary>
        /// Takes the dictionary's own monitor and then _busyStatic, the same order SaveAllPyramids
        /// uses, while the other methods take only _busyStatic. The file name is the key with no
        /// extension added: dirPath "C:\p" and key "a1" give "C:\p\a1". A missing or null key
        /// writes nothing.
        /// </summary>
        public static void SavePyramid(string dirPath, string key)
        {
            lock (_dicPyramid)
            {
                lock (_busyStatic)
                {
                    if (key == null)
                        return;
                    if (_dicPyramid == null)
                        return;
                    if (!_dicPyramid.ContainsKey(key))
                        return;
                    FileStream fs = null;
                    BinaryFormatter formatter =
                        new BinaryFormatter();
                    try
                    {
                        if (!Directory.Exists(dirPath))
                            Directory.CreateDirectory(dirPath);
                        fs = new FileStream(dirPath + "\\" + key, FileMode.Create);
                        formatter.Serialize(fs, _dicPyramid[key]);
                        // With no finally block, the stream is closed separately on the success
                        // path and in the catch. Any error is logged and swallowed, not rethrown.
                        try { if (fs != null) fs.Close(); }
                        catch { }
                    }
                    catch (Exception e)
                    {
                        MiracleObject.AddLog("bir prmt kaydedilemedi!" +
                            e.ToString());
                        try { if (fs != null) fs.Close(); }
                        catch { }
                    }
                }
            }
        }

        /// <summary>
        /// Each key is saved through its own call, so the locks are released between keys and other
        /// threads can run in between.
        /// </summary>
        public static void SavePyramid(string dirPath, List<string> keys)
        {
            foreach (var key in keys)
                SavePyramid(dirPath, key);
        }
        /// <summary>
        /// Creates the directory if needed; Directory.CreateDirectory does nothing when it already
        /// exists.
        /// </summary>
        public static void SaveAllPyramids(string dirPath)
        {
            lock (_dicPyramid)
            {
                lock (_busyStatic)
                {
                    Directory.CreateDirectory(dirPath);
                    FileStream fs = null;
                    BinaryFormatter formatter = new BinaryFormatter();
                    try
                    {
                        // The per-key try means a failed entry is logged and the loop moves on.
                        // That includes an entry that cannot be cast to IMScaledLineReadable. The
                        // outer catch only logs errors from the enumeration itself.
                        foreach (string key in _dicPyramid.Keys)
                        {
                            try
                            {
                                // An entry with no register IDs is not written, and any older file
                                // for its key is deleted.
                                if (((IMScaledLineReadable)_dicPyramid[key]).GetRegisterIDs == null)
                                {
                                    if (System.IO.File.Exists(dirPath + "\\" + key))
                                        System.IO.File.Delete(dirPath + "\\" + key);
                                    continue;
                                }
                                fs = new FileStream(dirPath + "\\" + key, FileMode.Create);
                                formatter.Serialize(fs, _dicPyramid[key]);
                                try { if (fs != null) fs.Close(); }
                                catch { }
                            }
                            catch (Exception e)
                            {
                                MiracleObject.AddLog("bir prmt kaydedilemedi!" + e.ToString());
                                try { if (fs != null) fs.Close(); }
                                catch { }
                            }
                        }
                    }
                    catch (Exception e) { MiracleObject.AddLog(e.ToString()); }
                }
            }
        }

        /// <summary>
        /// Takes only _busyStatic. Each file's name without extension becomes its key, so a key
        /// saved as "a.b" comes back as "a".
        /// </summary>
        public static void LoadAllPyramids(string dirPath)
        {
            lock (_busyStatic)
            {
                FileStream fs = null;
                BinaryFormatter formatter = new BinaryFormatter();
                if (_dicPyramid == null)
                    _dicPyramid = new Dictionary<string,
                        IMScaledRegionReadable>();
                try
                {
                    try
                    {
                        // Directory.GetFiles throws if the directory is missing. The catch below
                        // only closes the stream, so nothing is loaded and nothing is logged.
                        var files = Directory.GetFiles(dirPath);
                        foreach (var file in files)
                        {
                            try
                            {
                                fs = new FileStream(file, FileMode.Open);
                                string[] regIds = null;
                                IMScaledRegionReadable temp = null;
                                try
                                {
                                    // A file that cannot be deserialized, or whose content is not
                                    // the expected interface, is closed and deleted.
                                    temp = (IMScaledRegionReadable)
                                        formatter.Deserialize(fs);
                                }
                                catch
                                {
                                    try { if (fs != null) fs.Close(); }
                                    catch { }
                                    File.Delete(file);
                                    continue;
                                }
                                try { if (fs != null) fs.Close(); }
                                catch { }
                                // Only MDataPyramid instances have their register IDs read. For
                                // any other type regIds stays null, and that file is deleted
                                // below.
                                if (temp is MDataPyramid)
                                {
                                    try
                                    {
                                        regIds =
                                            (temp as MDataPyramid).GetRegisterIDs;
                                    }
                                    catch
                                    {
                                        try { if (fs != null) fs.Close(); }
                                        catch { }
                                        File.Delete(file);
                                        continue;
                                    }
                                }
                                // If the key is already in the dictionary, Add throws
                                // ArgumentException. The per-file catch logs it, and that file is
                                // kept on disk.
                                if (regIds != null)
                                    _dicPyramid.Add(
                                        Path.GetFileNameWithoutExtension(file), temp);
                                else File.Delete(file);
                            }
                            catch (Exception e)
                            {
                                try { if (fs != null) fs.Close(); }
                                catch { }
                                MiracleObject.AddLog(e.Message);
                            }
                        }
                    }
                    catch
                    {
                        try { if (fs != null) fs.Close(); }
                        catch { }
                    }
                }
                catch (Exception e)
                {
                    try { if (fs != null) fs.Close(); }
                    catch { }
                    MiracleObject.AddLog(e.ToString());
                }
            }
        }
    }
}
