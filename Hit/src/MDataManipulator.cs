/*
 * Wraps one image data source with its placement and orientation, and serves it as
 * color-transformed scan lines for rendering. The path-based factory and constructor pick a reader
 * by file extension, copy it line by line into an MDataPyramid, and publish that pyramid in
 * MDataPyramidCollection under a data key; that key lets deserialization find the shared pyramid
 * again. Location, resolution, scale and the flip and rotate flags are turned back into data
 * coordinates by ManipulateParams. ReadLine then reads a scaled line from the data and passes it
 * through DoTransform into the caller's buffer. Each instance registers, activates and releases
 * its guid on the shared data, and the Child* members answer a parent-child tree API for a node
 * without children.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.ComponentModel;

using GarroDex;
using LanmeNia;

namespace Hit
{
    /// <summary>
    /// Binary-serializable. The fields marked NonSerialized are the data source, the two native
    /// profile handles and the activation flag; OnDeserializedMethod rebuilds them or they stay
    /// reset, and _dataKey carries the link back to the data.
    /// </summary>
    [Serializable]
    public class MDataManipulator : IDisposable, ICloneable
    {
        /// <summary>
        /// Named color entries and their descriptions are only stored here and handed out through
        /// the _Ext properties; no other member of this class reads them.
        /// </summary>
        protected FileImageReader.NamedColorref[] _extNamedColorrefs;
        protected string[] _extDescriptions;

        /// <summary>
        /// Identity of this instance toward the shared data; every RegisterFor, ActivateFor and
        /// DisposeFor call passes it. Each constructor replaces the 10-character prefix set here,
        /// and the public ones replace it with a full GUID string.
        /// </summary>
        protected string _guid = Guid.NewGuid().ToString().Substring(0, 10);
        /// <summary>
        /// Free-form metadata keyed by name. Fabric stores CreatedPath and CreatedDateTime here,
        /// and Clone copies the entries into the clone's own dictionary while the stored objects
        /// stay shared references.
        /// </summary>
        protected Dictionary<String, Object> _extra = new Dictionary<String, Object>();
        protected string _name = "";
        protected string _description = "";
        /// <summary>
        /// Position of the element in inches; the MM, CM and pixel location members all convert to
        /// and from this single value.
        /// </summary>
        protected PointF _pysicalLocationINCH = PointF.Empty;
        /// <summary>
        /// Native color profile handles matched to the data's pixel format. ReadLine uses the Icc
        /// one when the target context works in a Lab connection space and the Mcm one otherwise.
        /// Being NonSerialized, they come back as zero after deserialization, and
        /// OnDeserializedMethod fetches defaults again.
        /// </summary>
        [NonSerialized]
        protected IntPtr _hInProfileIcc = IntPtr.Zero;
        [NonSerialized]
        protected IntPtr _hInProfileMcm = IntPtr.Zero;
        /// <summary>
        /// Rendering intent, passed unchanged to DoTransform for every line.
        /// </summary>
        protected DeviceContext.IntendType _intendType = DeviceContext.IntendType.Picture;

        /// <summary>
        /// Containing node. GetParentCombineFlip and GetParentCombineVert walk up through it to
        /// find the orientation the ancestors already apply; Clone copies the reference, not the
        /// parent object.
        /// </summary>
        protected MDataManipulator _parent;

        /// <summary>
        /// Source of pixel lines, possibly shared by several manipulators. It is NonSerialized, and
        /// _dataKey is the name under which MDataPyramidCollection holds it, so the link survives
        /// serialization.
        /// </summary>
        [NonSerialized]
        protected IMScaledRegionReadable _data;
        protected string _dataKey;
        /// <summary>
        /// Repeat settings. RepeatFactor keeps only the fractional part, and Fabric fills it from a
        /// MIF reader's repeat offset.
        /// </summary>
        protected bool _repeat = false;
        protected bool _repeatVertical = true;
        protected float _repeadFactor = 0f;
        /// <summary>
        /// Pixels per inch of the data and its scale, both stored in data orientation. The public
        /// Resolution and Scale properties swap width and height while the element is turned a
        /// quarter.
        /// </summary>
        protected SizeF _dataResolution = new SizeF(96.0f, 96.0f);
        protected SizeF _dataScale = new SizeF(1.0f, 1.0f);

        /// <summary>
        /// When set, the two scale components are kept equal at the smaller of them.
        /// </summary>
        protected bool _fixWHRatio;

        /// <summary>
        /// Orientation state. _vertical means the data is transposed, and the two reverse flags
        /// mirror data axes. _rotChanged records the parity of flips applied, which decides how a
        /// quarter turn maps onto the flags.
        /// </summary>
        protected bool _rotChanged;
        protected bool _vertical;
        protected bool _reverseHorizontal;
        protected bool _reverseVertical;
        /// <summary>
        /// ActivateFor sets it and DisposeFor clears it. While it is false, ReadLine activates on
        /// demand, and the finalizer releases only when it is true.
        /// </summary>
        [NonSerialized]
        protected bool _active;
        /// <summary>
        /// OptionalField lets streams written without this field still deserialize.
        /// </summary>
        [OptionalField]
        protected bool _visible = true;

        /// <summary>
        /// Appends this node to the caller's flat list; a null list is rejected with an exception.
        /// </summary>
        public virtual void AddReelManipulatorList(LinkedList<MDataManipulator> list)
        {
            if (list == null)
                throw new MiracleException("Internal error!", this.ToString() + ".AddReelManipulatorList() param == null");

            list.AddLast(this);
        }
        /// <summary>
        /// Parameterless constructor used by Clone. It leaves _data unset, so data must be assigned
        /// before any read.
        /// </summary>
        protected MDataManipulator()
        {
            _guid = Guid.NewGuid().ToString().Remove(0, 10);
        }
        /// <summary>
        /// Copy without children; with no children in this class it is the same as Clone.
        /// </summary>
        public virtual object CloneUnChild()
        {
            return this.Clone();
        }

        /// <summary>
        /// Makes a new manipulator over the same data object and data key, so both read one
        /// pyramid, but registers a fresh guid on that data so each copy is tracked on its own.
        /// Placement, orientation, repeat and profile handle values are copied, and the parent is
        /// copied by reference. _active stays false, so the clone activates on its first ReadLine.
        /// _data, _name and _description must be non-null, since members are called on each.
        /// </summary>
        public virtual object Clone()
        {
            MDataManipulator o = new MDataManipulator();

            o._data = _data; //mdprmt readonly shared
            if (_dataKey == null)
                o._dataKey = null;
            else
                o._dataKey = (String)_dataKey.Clone(); //data keyi aynı prmt in paylaşması gerekiyor
            o._guid = Guid.NewGuid().ToString().Remove(0, 10); //farklı
            (o._data as IMScaledLineReadable).RegisterFor(o._guid); //registerfor readonly shared
            o.RegisterFor(o.GUID);

            o._dataResolution = _dataResolution;
            o._dataScale = _dataScale;
            o._description = _description;
            o._pysicalLocationINCH = _pysicalLocationINCH;

            //değişebilirler

            o._name = (String)_name.Clone();
            o._description = (String)_description.Clone();
            
            o._parent = _parent; //ebeveyn duruma göre clone ederken klonlamadan kopyalanır
                                 //klonlamadan önce parenta bakılmalıdır!

            o._repeadFactor = _repeadFactor;
            o._repeat = _repeat;
            o._repeatVertical = _repeatVertical;
            o._reverseHorizontal = _reverseHorizontal;
            o._reverseVertical = _reverseVertical;
            o._rotChanged = _rotChanged;
            o._vertical = _vertical;
            o._visible = _visible;
            o._intendType = _intendType;
            o._fixWHRatio = _fixWHRatio;
            // Fills the clone's own dictionary; the stored objects are shared, not copied.
            foreach (KeyValuePair<string, Object> pr in _extra)
                o.SetExtra(pr.Key, pr.Value);

            // The native profile handles are shared between original and clone, not duplicated.
            o._hInProfileIcc = _hInProfileIcc;
            o._hInProfileMcm = _hInProfileMcm;
            return o;
        }

        /// <summary>
        /// Returns null both for a missing key and for a null name, so a stored null value can't be
        /// told apart from an absent one.
        /// </summary>
        public Object GetExtra(string extraName)
        {
            if (extraName == null)
                return null;
            if (!_extra.ContainsKey(extraName))
                return null;

            return _extra[extraName];
        }
        /// <summary>
        /// A null name is silently ignored; an existing key is overwritten instead of throwing.
        /// </summary>
        public void SetExtra(string extraName, Object ob)
        {
            if (extraName == null)
                return;

            if (_extra.ContainsKey(extraName))
            {
                _extra[extraName] = ob;
                return;
            }
            _extra.Add(extraName, ob);
        }
        public virtual FileImageReader.NamedColorref[] _ExtNamedColorrefs
        {
            get
            {
                return _extNamedColorrefs;
            }
            set
            {
                _extNamedColorrefs = value;
            }
        }
        public virtual String[] _ExtDescriptions
        {
            get
            {
                return _extDescriptions;
            }
            set
            {
                _extDescriptions = value;
            }
        }
        public String GUID { get { return _guid; } }

        public virtual String Name { get { return _name; } set { _name = value; } }
        public virtual string Description { get { return _description; } set { _description = value; } }

        /// <summary>
        /// Converts the inch location to output pixels by multiplying by view scale and print
        /// resolution per axis. For example, 1.5 inch at view scale 1 and print resolution 300
        /// gives 450.
        /// </summary>
        public virtual PointF GetLocationPX(DeviceContextBase dc)
        {
            PointF location = this.PysicalLocationINCH;
            return new PointF(location.X * dc._viewScale.Width * dc._printResolution.Width,
                PysicalLocationINCH.Y * dc._viewScale.Height * dc._printResolution.Height);
        }
        /// <summary>
        /// Inverse of GetLocationPX: 450 pixels at view scale 1 and resolution 300 stores 1.5 inch.
        /// </summary>
        public virtual void SetLocationPX(PointF value, DeviceContextBase dc)
        {
            this.PysicalLocationINCH = new PointF(value.X / (dc._viewScale.Width * dc._printResolution.Width),
                value.Y / (dc._viewScale.Height * dc._printResolution.Height));
        }
        /// <summary>
        /// In this class the inline location is the same value as PysicalLocationINCH.
        /// </summary>
        public virtual PointF PysicalInlineLocationINCH
        {
            set { this.PysicalLocationINCH = value; }
            get { return this.PysicalLocationINCH; }
        }
        public virtual PointF PysicalLocationINCH
        {
            set { _pysicalLocationINCH = value; }
            get { return _pysicalLocationINCH; }
        }
        /// <summary>
        /// Millimetres are inches times 25.4: 2 inch reads as 50.8, and setting 50.8 stores 2.
        /// </summary>
        public virtual PointF PysicalLocationMM
        {
            set
            {
                this.PysicalLocationINCH = new PointF(value.X / 25.4f, value.Y / 25.4f);
            }
            get
            {
                PointF f = this.PysicalLocationINCH;
                return new PointF(f.X * 25.4f, this.PysicalLocationINCH.Y * 25.4f);
            }
        }
        /// <summary>
        /// Same conversion with 2.54 per inch: 2 inch reads as 5.08 centimetres.
        /// </summary>
        public virtual PointF PysicalLocationCM
        {
            set
            {
                this.PysicalLocationINCH = new PointF(value.X / 2.54f, value.Y / 2.54f);
            }
            get
            {
                PointF f = this.PysicalLocationINCH;
                return new PointF(f.X * 2.54f, this.PysicalLocationINCH.Y * 2.54f);
            }
        }
        /// <summary>
        /// Rounds centimetres to whole numbers by adding 0.5 and truncating, which rounds halves up
        /// for non-negative values: 5.08 gives 5 and 5.5 gives 6.
        /// </summary>
        public virtual Size SZPysicalLocationCM
        {
            set
            {
                this.PysicalLocationCM = new PointF((int)(value.Width + 0.5f), (int)(value.Height + 0.5f));
            }
            get
            {
                PointF f = this.PysicalLocationCM;
                return new Size((int)(f.X + 0.5f), (int)(this.PysicalLocationCM.Y + 0.5f));
            }
        }

        /// <summary>
        /// Does nothing; DisposeFor calls it, so the profile handles are not released here.
        /// </summary>
        void DisposeInputProfile()
        {
            return;
        }

        public virtual DeviceContext.IntendType _IntendType { get { return _intendType; } set { _intendType = value; } }

        public virtual MDataManipulator Parent { get { return _parent; } set { _parent = value; } }
        public virtual void SetChildParents() { ; }
        [OnSerializing]
        internal void OnSerializingMethod(StreamingContext context)
        {
        }

        /// <summary>
        /// Runs after binary deserialization. It reconnects _data through MDataPyramidCollection
        /// using the serialized _dataKey and ignores lookup errors, so a missing pyramid leaves
        /// _data null. When data was found, it fetches default profiles for its pixel format again,
        /// because the handles were not serialized.
        /// </summary>
        [OnDeserialized]
        protected internal void OnDeserializedMethod(StreamingContext context)
        {
            try
            {
                _data = MDataPyramidCollection.GetPyramid(_dataKey);
            }
            catch { ;}
            if (_data != null)
            {
                if (_hInProfileIcc == IntPtr.Zero)
                    _hInProfileIcc = ProfileApplicator.MDefaultProfiles.GetDefaultProfile(
                        FileImageReader.PixelDescription.GetLcmsType(_data.PxDesc.MirPxFormat, (_data.PxDesc.ChannelDepth == 16)), true, false);
                if (_hInProfileMcm == IntPtr.Zero)
                    _hInProfileMcm = ProfileApplicator.MDefaultProfiles.GetDefaultProfile(
                        FileImageReader.PixelDescription.GetLcmsType(_data.PxDesc.MirPxFormat, (_data.PxDesc.ChannelDepth == 16)), true, true);
            }
        }
        public string DataKey { get { return _dataKey; } }

        /// <summary>
        /// Leaf node: there are no children, so this returns null rather than an empty array.
        /// </summary>
        public virtual MDataManipulator[] Childs { get { return null; } }

        /// <summary>
        /// Copies a sequential reader into a new pyramid one line at a time, in order: ReadLine
        /// fills the pinned buffer and WriteLine stores it as row i. The buffer holds one line of
        /// pixels plus 100 spare bytes. createAllLayers is passed to Create, which sets up storage
        /// under MDataPyramid._tempDirPath.
        /// </summary>
        public static unsafe MDataPyramid CreatePyramid(IMSequentialLineReadable fir, bool createAllLayers)
        {
            if (fir == null)
                throw new MiracleException(" invalid param", "MDataManipulator param = null!");
            MDataPyramid dataPyramid;


            SizeF dataScale = fir.Size;
            int width = (int)dataScale.Width;
            dataScale = fir.Size;
            uint height = (uint)dataScale.Height;

            dataPyramid = new MDataPyramid();
            dataPyramid.Create(MDataPyramid._tempDirPath, fir.Size, fir.PixelDesc, createAllLayers);

            byte[] ba = new byte[fir.PixelDesc.PixelsStride * fir.Size.Width + 100];
            fixed (byte* p = ba)
            {
                for (uint i = 0; i < height; ++i)
                {
                    fir.ReadLine(p);
                    dataPyramid.WriteLine(p, i);
                }
            }

            return dataPyramid;
        }

        /// <summary>
        /// Same copy with BackgroundWorker support. After each line it checks for cancellation and
        /// reports whole-percent progress. On cancel it sets e.Cancel, deletes the partly written
        /// pyramid and returns null. With a null worker there is no cancel or progress handling,
        /// and e is never touched.
        /// </summary>
        public static unsafe MDataPyramid CreatePyramid(IMSequentialLineReadable fir, bool createAllLayers, BackgroundWorker worker, DoWorkEventArgs e)
        {
            if (fir == null)
                throw new MiracleException(" invalid param", "MDataManipulator param = null!");

                
            SizeF dataScale = fir.Size;
            int width = (int)dataScale.Width;
            dataScale = fir.Size;
            int height = (int)dataScale.Height;

            MDataPyramid dataPyramid = new MDataPyramid();
            dataPyramid.Create(MDataPyramid._tempDirPath, fir.Size, fir.PixelDesc, createAllLayers);
            
            byte[] ba = new byte[fir.PixelDesc.PixelsStride * fir.Size.Width + 1000];
            fixed (byte* p = ba)
            {
                int progress = 0;
                int progressOld = 0;
                bool iptal = false;
                for (uint i = 0; i < height; ++i)
                {
                    fir.ReadLine(p);
                    dataPyramid.WriteLine(p, i);
                    if (worker != null)
                    {
                        if (worker.CancellationPending)
                        {
                            e.Cancel = true;
                            iptal = true;
                            break;
                        }
                        else
                        {
                            progress = (int)(i / (float)fir.Size.Height * 100);
                            // Reporting only when the percentage rises limits ReportProgress to
                            // about one call per percent; the 15 ms pause follows each report.
                            if (progress > progressOld)
                            {
                                progressOld = progress;
                                worker.ReportProgress(progress);
                                Thread.Sleep(15);
                            }
                        }
                    }
                }
                // A cancelled copy has its stored data deleted and null is returned, which the
                // Fabric overloads treat as no result.
                if (iptal)
                {
                    if (dataPyramid != null)
                    {
                        dataPyramid.DeletePerminentlyFor("");
                    }
                    dataPyramid = null;
                }
            }
            return dataPyramid;
        }

        /// <summary>
        /// Picks a reader by file extension and returns it already opened. The test uses Contains,
        /// so .tiff also takes the TIFF branch, and any extension not listed goes to MSImageReader.
        /// </summary>
        public static FileImageReader Open(string obpath)
        {
            if (obpath == null)
                throw new MiracleException(" invalid path", "MDataManipulator param = null!");
            if (obpath == null)
                throw new MiracleException(" invalid path", "MDataManipulator path = " + obpath.ToString());
            string s = obpath;
            // A missing file is rejected before any reader is created.
            if (!System.IO.File.Exists(s))
                throw new MiracleException("Dosya yolu geçersiz", " invalid path" + s.ToString());

            FileImageReader fir = null;
            string s2 = Path.GetExtension(s);
            if (s2.Contains(".tif") || s2.Contains(".TIF"))
            {
                fir = new FileTiffReader();
            }
            else if (s2.Contains(".mif") || s2.Contains(".MIF"))
            {
                fir = new FileMifReader();
            }
            else if (s2.Contains(".PSD") || s2.Contains(".psd") || s2.Contains(".Psd"))
            {
                fir = new FilePsdReader();
            }
            else
            {
                fir = new MSImageReader(); //msreader
            }
            MiracleObject.AddLog("fir ataniyor");
            MiracleObject.AddLog("fir =" + fir.ToString());
            MiracleObject.AddLog("fir Open çağrılacak");
            fir.Open(s);
            return fir;
        }
        /// <summary>
        /// Builds a manipulator from an already opened reader, with all pyramid layers and progress
        /// reporting, and returns null when the copy was cancelled. The reader is left open. MIF
        /// sources also carry their repeat direction and offset over.
        /// </summary>
        public static MDataManipulator Fabric(FileImageReader fir, BackgroundWorker worker, DoWorkEventArgs e)
        {
            MiracleObject.AddLog("----Prmt yaratılıyor!");
            MDataPyramid dataPyramid = CreatePyramid(fir, true, worker, e);
            MiracleObject.AddLog("----Prmt yaratıldı!");
            MDataManipulator k = null;
            if (dataPyramid != null)
            {
                k = new MDataManipulator(dataPyramid, fir.Resolution, new PointF(0, 0), null);
                if (fir is FileMifReader)
                {
                    k.RepeatVertical = (fir as FileMifReader).RepeatDirectionIsVertical();
                    int cs = k.RepeatVertical ? dataPyramid.Size.Height : dataPyramid.Size.Width;
                    // The repeat factor is the share of the repeat length outside the offset: with
                    // 1000 rows and offset 250 it is 750 / 1000 = 0.75. An offset of 0 gives 1.0,
                    // which the setter reduces to 0.
                    k.RepeatFactor = (cs - (fir as FileMifReader).GetRepeatOffset()) / (float)cs;
                }
                k._data.RegisterFor(k._guid);
            }
            if (k != null)
                k.RegisterFor(k.GUID);
            return k;
        }

        public static MDataManipulator Fabric(object obpath, BackgroundWorker worker, DoWorkEventArgs e)
        {
            return Fabric(obpath, true, worker, e);
        }
        
        /// <summary>
        /// Path-based factory. It checks that obpath is a string naming an existing file, opens a
        /// reader chosen by extension and copies it into a pyramid. It then names the result after
        /// the file and records the path and creation time in the extras. The reader is closed
        /// after the copy, with close errors ignored, and null comes back when the worker
        /// cancelled.
        /// </summary>
        public static MDataManipulator Fabric(object obpath, bool createAllLayers, BackgroundWorker worker, DoWorkEventArgs e)
        {
            if (obpath == null)
                throw new MiracleException(" invalid path", "MDataManipulator param = null!");
            if (!(obpath is string))
                throw new MiracleException(" invalid path", "MDataManipulator path = " + obpath.ToString());
            string s = (string)obpath;
            if (!System.IO.File.Exists(s))
                throw new MiracleException("Dosya yolu geçersiz", " invalid path" + s.ToString());

            FileImageReader fir = null;
            string s2 = Path.GetExtension(s);
            if (s2.Contains(".tif") || s2.Contains(".TIF"))
            {
                fir = new FileTiffReader();
            }
            else if (s2.Contains(".mif") || s2.Contains(".MIF"))
            {
                fir = new FileMifReader();
            }
            else if (s2.Contains(".PSD") || s2.Contains(".psd") || s2.Contains(".Psd"))
            {
                fir = new FilePsdReader();
            }
            else
            {
                fir = new MSImageReader(); //msreader
            }
            fir.Open(s);


            MDataPyramid dataPyramid = CreatePyramid(fir, createAllLayers, worker, e);
            MDataManipulator k = null;
            if (dataPyramid != null)
            {
                k = new MDataManipulator(dataPyramid, fir.Resolution, new PointF(0, 0), null);
                k.Name = System.IO.Path.GetFileName(s);

                k.SetExtra("CreatedPath", s);
                k.SetExtra("CreatedDateTime", DateTime.Now);
            }
            try
            {
                fir.Close();
            }
            catch { }
            if (k != null)
                k.RegisterFor(k.GUID);
            return k;
        }
        public static MDataManipulator Fabric(IMSequentialLineReadable fir)
        {
            return Fabric(fir, true);
        }
        /// <summary>
        /// Builds without progress from any sequential source; resolution is fixed at 96 by 96 and
        /// the location at the origin.
        /// </summary>
        public static MDataManipulator Fabric(IMSequentialLineReadable fir, bool createAllLayers)
        {
            if (fir == null)
                throw new MiracleException(" invalid param", "MDataManipulator param = null!");
            MDataPyramid dataPyramid = CreatePyramid(fir, createAllLayers);
            MDataManipulator k = null;
            k = new MDataManipulator(dataPyramid, new SizeF(96.0f, 96.0f), new PointF(0, 0), null);

            k.RegisterFor(k.GUID);
            return k;
        }
        /// <summary>
        /// Opens the file and builds a full pyramid synchronously, then publishes it under a new
        /// data key in MDataPyramidCollection so deserialized copies can find it through
        /// OnDeserializedMethod. Profile lookup failures are swallowed, leaving the handles at
        /// zero, and close errors are ignored. The guid is assigned only after the data exists,
        /// right before it is registered.
        /// </summary>
        public MDataManipulator(string path, PointF pysicalLocation, MDataManipulator parent)
        {
            if (!System.IO.File.Exists(path))
                throw new MiracleException("Dosya yolu geçersiz", " invalid path" + path.ToString());
            this.Parent = parent;
            this._pysicalLocationINCH = pysicalLocation;

            FileImageReader fir = null;
            string s2 = Path.GetExtension(path);
            if (s2.Contains(".tif") || s2.Contains(".TIF"))
            {
                fir = new FileTiffReader();
            }
            else if (s2.Contains(".mif") || s2.Contains(".MIF"))
            {
                fir = new FileMifReader();
            }
            else if (s2.Contains(".PSD") || s2.Contains(".psd") || s2.Contains(".Psd"))
            {
                fir = new FilePsdReader();
            }
            else
            {
                fir = new MSImageReader(); //msreader
            }
            fir.Open(path);

            MDataPyramid dataPyramid = CreatePyramid(fir, true);
            if (dataPyramid == null)
                throw new MiracleException("Internal Error!", "Pyramid yaratılamadı");
            this._data = dataPyramid;
            _dataKey = Guid.NewGuid().ToString();
            MDataPyramidCollection.AddPyramide(_dataKey, _data);

            this._dataResolution = fir.Resolution;
            this._dataScale = new SizeF(1.0f, 1.0f);
            try
            {
                _hInProfileIcc = ProfileApplicator.MDefaultProfiles.GetDefaultProfile(
                    FileImageReader.PixelDescription.GetLcmsType(fir.PixelFormat, (fir.ChannelDepth == 16)), true, false);
                _hInProfileMcm = ProfileApplicator.MDefaultProfiles.GetDefaultProfile(
                    FileImageReader.PixelDescription.GetLcmsType(fir.PixelFormat, (fir.ChannelDepth == 16)), true, true);
            }
            catch { ;}
            try
            {
                fir.Close();
            }
            catch { }

            this.Name = System.IO.Path.GetFileName(path);
            _guid = Guid.NewGuid().ToString();
            _data.RegisterFor(_guid);
        }
        /// <summary>
        /// Wraps existing data, which must be non-null and also implement IMLineReadable; otherwise
        /// an exception is thrown. Input profiles come from the data's pixel format, treated as
        /// 16-bit when ChannelDepth is 16. Each call stores the data under a new data key, so the
        /// same data wrapped twice is listed under two keys.
        /// </summary>
        public MDataManipulator(IMScaledRegionReadable data, SizeF resolution, PointF pysicalLocation, MDataManipulator parent)
        {
            if (data == null)
                throw new MiracleException("", this.ToString() + " data param is null.");
            if (!(data is IMLineReadable))
                throw new MiracleException("", this.ToString() + " data param is not a IMLineReadable.");
            this.Parent = parent;
            _data = data;
            this.PysicalLocationINCH = pysicalLocation;
            this._dataResolution = resolution;
            _hInProfileIcc = ProfileApplicator.MDefaultProfiles.GetDefaultProfile(
                FileImageReader.PixelDescription.GetLcmsType(_data.PxDesc.MirPxFormat, (_data.PxDesc.ChannelDepth == 16)), true, false);
            _hInProfileMcm = ProfileApplicator.MDefaultProfiles.GetDefaultProfile(
                FileImageReader.PixelDescription.GetLcmsType(_data.PxDesc.MirPxFormat, (_data.PxDesc.ChannelDepth == 16)), true, true);
            this._guid = Guid.NewGuid().ToString();
            // The default name is the first 10 characters of the guid.
            this.Name = _guid.Substring(0, 10);
            _dataKey = Guid.NewGuid().ToString();
            MDataPyramidCollection.AddPyramide(_dataKey, _data);
            _data.RegisterFor(_guid);
        }

        public MDataManipulator(IMScaledRegionReadable data, SizeF resolution, PointF pysicalLocation)
            : this(data, resolution, pysicalLocation, null) { }

        //flat
        public virtual Size Flatten()
        {
            // With no children to merge, every Flatten variant returns the data size in data
            // orientation.
            return this.Size;
        }
        public virtual Size FlattenBottomRight()
        {
            return this.Size;
        }
        public virtual Size FlattenHeight()
        {
            return this.Size;
        }

        /// <summary>
        /// Calling this on this class always throws.
        /// </summary>
        public virtual bool AutoFurnish(SizeF spaceCM)
        {
            
            throw new MiracleException(this.ToString() + " AutoFurnish() call is invalid!");
        }

        /// <summary>
        /// With no children there are no references to find, so both outputs are null whatever the
        /// id.
        /// </summary>
        public virtual void ChildAndParentReferances(String id, out MDataManipulator parent, out MDataManipulator self)
        {
            parent = null;
            self = null;
        }

        public virtual bool Childable
        {
            get
            {
                return false;
            }
        }
        public virtual bool ChildHaveAnyChild
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// A leaf contains only itself, so the id is matched against its own guid.
        /// </summary>
        public virtual bool ChildContainsID(String id)
        {
            return (id == _guid);
        }
        public virtual String[] ChildIDs
        {
            get
            {
                String[] ids = new String[1];
                ids[0] = "";
                return null;
            }
        }
        /// <summary>
        /// Returns null for any id other than this instance's guid.
        /// </summary>
        public virtual String ChildGetName(String id)
        {
            if (id != _guid)
                return null;
            return this.Name;
        }
        /// <summary>
        /// An unknown id is ignored here, while the Child accessors below throw for it.
        /// </summary>
        public virtual void ChildSetName(String id, String name)
        {
            if (id == _guid)
                this.Name = name;
        }
        /// <summary>
        /// Each Child accessor from here on applies to this node only when id equals GUID. It
        /// throws a MiracleException for any other id, then forwards to the matching property or
        /// operation.
        /// </summary>
        public virtual void ChildSetRepeat(String id, bool val)
        {
            if (id != this.GUID)
            {
                throw new MiracleException("", this.ToString() + ".GetElement...- id not include.");
            }
            this.Repeat = val;
        }

        public virtual bool ChildGetRepeat(String id)
        {
            if (id != this.GUID)
                throw new MiracleException("", this.ToString() + ".GetElement...- id not include.");
            return this.Repeat;
        }

        public virtual void ChildSetRepeatVertical(String id, bool val)
        {
            if (id != this.GUID)
                throw new MiracleException("", this.ToString() + ".GetElement...- id not include.");
            this.RepeatVertical = val;
        }

        public virtual bool ChildGetVertical(String id)
        {
            if (id != this.GUID)
                throw new MiracleException("", this.ToString() + ".GetElement...- id not include.");
            return RepeatVertical;
        }

        public virtual void ChildSetRepeatFactor(String id, float val)
        {
            if (id != this.GUID)
                throw new MiracleException("", this.ToString() + ".GetElement...- id not include.");
            this.RepeatFactor = val;
        }

        public virtual float ChildGetRepeatFactor(String id)
        {
            if (id != this.GUID)
                throw new MiracleException("", this.ToString() + ".GetElement...- id not include.");
            return this.RepeatFactor;
        }

        public virtual void ChildSetResolution(String id, SizeF val)
        {
            if (id != this.GUID)
                throw new MiracleException("", this.ToString() + ".GetElement...- id not include.");
            this.Resolution = val;
        }

        public virtual SizeF ChildGetResolution(String id)
        {
            if (id != this.GUID)
                throw new MiracleException("", this.ToString() + ".GetElement...- id not include.");
            return this.Resolution;
        }

        public virtual void ChildSetScale(String id, SizeF val)
        {
            if (id != this.GUID)
                throw new MiracleException("", this.ToString() + ".GetElement...- id not include.");
            this.Scale = val;
        }
        public virtual SizeF ChildGetScale(String id)
        {
            if (id != this.GUID)
                throw new MiracleException("", this.ToString() + ".GetElement...- id not include.");
            return this.Scale;
        }

        public virtual void ChildSetDimensions(String id, SizeF val)
        {
            if (id != this.GUID)
                throw new MiracleException("", this.ToString() + ".GetElement...- id not include.");
            // Forwards to the protected DimensionsPX, which changes Scale to reach the requested
            // pixel size.
            this.DimensionsPX = val;
        }
        public virtual SizeF ChildGetDimensions(String id)
        {
            if (id != this.GUID)
                throw new MiracleException("", this.ToString() + ".GetElement...- id not include.");
            return this.DimensionsPX;
        }
        public virtual void ChildSetPysicalDimensionsINCH(String id, SizeF val)
        {
            if (id != this.GUID)
                throw new MiracleException("", this.ToString() + ".GetElement...- id not include.");
            this.PysicalDimensionsINCH = val;
        }

        public virtual SizeF ChildGetPysicalDimensionsINCH(String id)
        {
            if (id != this.GUID)
                throw new MiracleException("", this.ToString() + ".GetElement...- id not include.");
            return this.PysicalDimensionsINCH;
        }

        public virtual void ChildSetPysicalDimensionsMM(String id, SizeF val)
        {
            if (id != this.GUID)
                throw new MiracleException("", this.ToString() + ".GetElement...- id not include.");
            this.PysicalDimensionsMM = val;
        }

        public virtual SizeF ChildGetPysicalDimensionsMM(String id)
        {
            if (id != this.GUID)
                throw new MiracleException("", this.ToString() + ".GetElement...- id not include.");
            return this.PysicalDimensionsMM;
        }

        public virtual void ChildSetPysicalDimensionsCM(String id, SizeF val)
        {
            if (id != this.GUID)
                throw new MiracleException("", this.ToString() + ".GetElement...- id not include.");
            this.PysicalDimensionsCM = val;
        }
        public virtual SizeF ChildGetPysicalDimensionsCM(String id)
        {
            if (id != this.GUID)
                throw new MiracleException("", this.ToString() + ".GetElement...- id not include.");
            return this.PysicalDimensionsCM;
        }
        public virtual void ChildFlipVerticalAdd(String id)
        {
            if (id != this.GUID)
                throw new MiracleException("", this.ToString() + ".GetElement...- id not include.");
            this.FlipVerticalAdd();
        }
        public virtual void ChildFlipHorizontalAdd(String id)
        {
            if (id != this.GUID)
                throw new MiracleException("", this.ToString() + ".GetElement...- id not include.");
            this.FlipHorizontalAdd();
        }

        public virtual void ChildRotateAdd180(String id)
        {
            if (id != this.GUID)
                throw new MiracleException("", this.ToString() + ".GetElement...- id not include.");
            this.RotateAdd180();
        }

        public virtual void ChildRotateAdd90cw(String id)
        {
            if (id != this.GUID)
                throw new MiracleException("", this.ToString() + ".GetElement...- id not include.");
            this.RotateAdd90cw();
        }

        public virtual void ChildRotateAdd90ccw(String id)
        {
            if (id != this.GUID)
                throw new MiracleException("", this.ToString() + ".GetElement...- id not include.");
            this.RotateAdd90ccw();
        }
        public virtual bool Repeat
        {
            set { _repeat = value; }
            get { return _repeat; }
        }
        public virtual bool RepeatVertical
        {
            set { _repeatVertical = value; }
            get { return _repeatVertical; }
        }
        /// <summary>
        /// Keeps only the fractional part by subtracting the truncated integer: 1.25 stores 0.25,
        /// 3.0 stores 0, and -1.25 stores -0.25 because the cast truncates toward zero.
        /// </summary>
        public virtual float RepeatFactor
        {
            set { _repeadFactor = value - (int)value; }
            get { return _repeadFactor; }
        }
        /// <summary>
        /// Uses the same field and the same fractional rule as RepeatFactor; no centimetre
        /// conversion takes place.
        /// </summary>
        public virtual float RepeatFactorCM
        {
            set { _repeadFactor = value - (int)value; }
            get { return _repeadFactor; }
        }
        /// <summary>
        /// Also uses _repeadFactor, but stores the integer unchanged and reads it back truncated.
        /// Setting 40 here makes RepeatFactor read 40 until a fractional setter writes again.
        /// </summary>
        public virtual int RepeatFactorPX
        {
            set { _repeadFactor = value; }
            get { return (int)_repeadFactor; }
        }
        /// <summary>
        /// The public value is in displayed orientation. While IsVertical, width and height are
        /// swapped in both directions, so data stored as (300, 150) reads as (150, 300).
        /// </summary>
        public virtual SizeF Resolution
        {
            set
            {
                _dataResolution = !IsVertical ? value : new SizeF(value.Height, value.Width);
            }
            get
            {
                return !IsVertical ? _dataResolution : new SizeF(_dataResolution.Height, _dataResolution.Width);
            }
        }
        /// <summary>
        /// Turning this on immediately lowers the larger scale component to the smaller, so (2, 3)
        /// becomes (2, 2). Turning it off leaves the scale as it is.
        /// </summary>
        public bool FixWHRatio
        {
            get
            {
                return _fixWHRatio;
            }
            set
            {
                _fixWHRatio = value;
                if (value)
                {
                    if (_dataScale.Width < _dataScale.Height)
                        _dataScale.Height = _dataScale.Width;
                    else
                        _dataScale.Width = _dataScale.Height;
                }
            }
        }
        /// <summary>
        /// The value is taken in displayed orientation and stored in data orientation. With
        /// FixWHRatio on, the equalising step runs again after each set, so setting (1, 0.5) stores
        /// (0.5, 0.5).
        /// </summary>
        public virtual SizeF Scale
        {
            set
            {
                _dataScale = !IsVertical ? value : new SizeF(value.Height, value.Width);
                if (_fixWHRatio)
                    this.FixWHRatio = true;
            }
            get
            {
                return !IsVertical ? _dataScale : new SizeF(_dataScale.Height, _dataScale.Width);
            }
        }
        /// <summary>
        /// Scaled pixel size in displayed orientation: 1000 by 500 data at scale (0.5, 2) gives 500
        /// by 1000, and 1000 by 500 once turned vertical.
        /// </summary>
        protected virtual SizeF DimensionsPX
        {
            get
            {
                SizeF dim = (SizeF)this._data.Size;
                dim.Width *= _dataScale.Width;
                dim.Height *= _dataScale.Height;
                return !IsVertical ? dim : new SizeF(dim.Height, dim.Width);
            }
            // Reaches a requested size by multiplying each Scale component by target over current.
            // At 500 wide and scale 0.5, asking for 250 sets scale 0.25. The current size must be
            // non-zero on both axes.
            set
            {
                this.Scale = new SizeF((Scale.Width * value.Width) / DimensionsPX.Width, (Scale.Height * value.Height) / DimensionsPX.Height);
            }
        }

        /// <summary>
        /// Displayed output size: scaled data pixels are turned into inches by Resolution, then
        /// into output pixels by view scale and print resolution. 600 pixels at 300 per inch,
        /// printed at 150 with view scale 1, gives 300.
        /// </summary>
        public virtual SizeF GetDimensionPX(DeviceContextBase dc)
        {
            SizeF d = DimensionsPX;
            return new SizeF(d.Width * dc._viewScale.Width * dc._printResolution.Width / Resolution.Width,
            DimensionsPX.Height * dc._viewScale.Height * dc._printResolution.Height / Resolution.Height);
        }
        /// <summary>
        /// Inverse of GetDimensionPX, routed through DimensionsPX so that only Scale changes.
        /// </summary>
        public virtual void SetDimensionPX(SizeF value, DeviceContextBase dc)
        {
            DimensionsPX = new SizeF(value.Width * Resolution.Width / (dc._viewScale.Width * dc._printResolution.Width),
                value.Height * Resolution.Height / (dc._viewScale.Height * dc._printResolution.Height));
        }
        /// <summary>
        /// Same conversion, but through the virtual DimensionPXForScale, which in this class
        /// forwards to DimensionsPX.
        /// </summary>
        public virtual void SetDimensionPXForScale(SizeF value, DeviceContextBase dc)
        {
            DimensionPXForScale = new SizeF(value.Width * Resolution.Width / (dc._viewScale.Width * dc._printResolution.Width),
                value.Height * Resolution.Height / (dc._viewScale.Height * dc._printResolution.Height));
        }
        public virtual SizeF DimensionPXForScale
        {
            get { return DimensionsPX; }
            set { DimensionsPX = value; }
        }
            

        public virtual RectangleF GetRectanglePX(DeviceContextBase dc)
        {
            return new RectangleF(GetLocationPX(dc), GetDimensionPX(dc));
        }
        /// <summary>
        /// Sets the size before the location; in this class the two steps write independent fields.
        /// </summary>
        public virtual void SetRectanglePX(RectangleF rcF, DeviceContextBase dc)
        {
            SetDimensionPX(rcF.Size, dc);
            SetLocationPX(rcF.Location, dc);
        }
        /// <summary>
        /// Header members: this class has no header, so these hooks do nothing, mirroring reduces
        /// to a horizontal flip, and the headered location and size equal the plain ones.
        /// </summary>
        public virtual void AddExtraInfoToHeader(String s)
        {
        }
        public virtual void MirrorHeader()
        {
        }
        public virtual void MirrorWithHeader()
        {
            this.FlipHorizontalAdd();
        }

        public virtual PointF GetHeaderedLocationPX(DeviceContextBase dc)
        {
            return GetLocationPX(dc);
        }
        public virtual void SetHeaderedLocationPX(PointF val, DeviceContextBase dc)
        {
            SetLocationPX(val, dc);
        }
        public virtual SizeF GetHeaderedDimensionPX(DeviceContextBase dc)
        {
            return GetDimensionPX(dc);
        }
        public virtual SizeF HeaderedDimensionINCH
        {
            get
            {
                return PysicalDimensionsINCH;
            }
        }
        public virtual PointF HeaderedLocationINCH
        {
            get
            {
                return PysicalLocationINCH;
            }
            set
            {
                PysicalLocationINCH = value;
            }
        }
        
        /// <summary>
        /// Physical size in inches is scaled pixels over resolution per axis, so 600 pixels at 300
        /// per inch is 2 inches. Setting 2 inches at 300 asks DimensionsPX for 600, which adjusts
        /// Scale.
        /// </summary>
        public virtual SizeF PysicalDimensionsINCH
        {
            get
            {
                SizeF f = this.DimensionsPX;
                return new SizeF(f.Width / (this.Resolution.Width), DimensionsPX.Height / (this.Resolution.Height));
            }
            set
            {
                DimensionsPX = new SizeF(value.Width * (this.Resolution.Width), value.Height * (this.Resolution.Height));
            }
        }
        /// <summary>
        /// Millimetre and centimetre sizes go through the inch size at 25.4 and 2.54 per inch, so 2
        /// inches reads as 50.8 mm or 5.08 cm.
        /// </summary>
        public virtual SizeF PysicalDimensionsMM
        {
            get
            {
                SizeF f = this.PysicalDimensionsINCH;
                return new SizeF(f.Width * 25.4f, this.PysicalDimensionsINCH.Height * 25.4f);
            }
            set
            {
                this.PysicalDimensionsINCH = new SizeF(value.Width / 25.4f, value.Height / 25.4f);
            }
        }
        public virtual SizeF PysicalDimensionsCM
        {
            get
            {
                SizeF f = this.PysicalDimensionsINCH;
                return new SizeF(f.Width * 2.54f, this.PysicalDimensionsINCH.Height * 2.54f);
            }
            set
            {
                this.PysicalDimensionsINCH = new SizeF(value.Width / 2.54f, value.Height / 2.54f);
            }
        }

        /// <summary>
        /// The ForScale variants read the same values as the plain ones, but their setters go
        /// through the virtual DimensionPXForScale instead of DimensionsPX; in this class both end
        /// in the same Scale change.
        /// </summary>
        public virtual SizeF PysicalDimensionsINCHForScale
        {
            get
            {
                SizeF f = this.DimensionsPX;
                return new SizeF(f.Width / (this.Resolution.Width), DimensionsPX.Height / (this.Resolution.Height));
            }
            set
            {
                this.DimensionPXForScale = new SizeF(value.Width * (this.Resolution.Width), value.Height * (this.Resolution.Height));
            }
        }
        public virtual SizeF PysicalDimensionsMMForScale
        {
            get
            {
                SizeF f = this.PysicalDimensionsINCH;
                return new SizeF(f.Width * 25.4f, this.PysicalDimensionsINCH.Height * 25.4f);
            }
            set
            {
                this.PysicalDimensionsINCHForScale = new SizeF(value.Width / 25.4f, value.Height / 25.4f);
            }
        }
        public virtual SizeF PysicalDimensionsCMForScale
        {
            get
            {
                SizeF f = this.PysicalDimensionsINCH;
                return new SizeF(f.Width * 2.54f, this.PysicalDimensionsINCH.Height * 2.54f);
            }
            set
            {
                this.PysicalDimensionsINCHForScale = new SizeF(value.Width / 2.54f, value.Height / 2.54f);
            }
        }

        public virtual void SetCropAddPX(RectangleF value, DeviceContextBase dc)
        {
            throw new MiracleException("Kullanılmayan fonk");
        }
        /// <summary>
        /// With no cropping, the crop rectangle is the whole displayed area at the origin.
        /// </summary>
        public virtual RectangleF GetCropAddPX(DeviceContextBase dc)
        {
            return new RectangleF(0, 0, this.GetDimensionPX(dc).Width, this.GetDimensionPX(dc).Height);
        }

        /// <summary>
        /// With no children to reorder, both calls do nothing.
        /// </summary>
        public virtual void BringToFront(MDataManipulator mnp)
        {

        }
        public virtual void SendToBack(MDataManipulator mnp)
        {

        }
        protected bool IsRotChanged { get { return _rotChanged; } }
        public bool IsVertical { get { return _vertical; } }
        protected bool IsReverseHorizontal { get { return _reverseHorizontal; } }
        protected bool IsReverseVertical { get { return _reverseVertical; } }

        /// <summary>
        /// Flips in displayed terms: once the element is turned vertical, the displayed vertical
        /// axis is the data's horizontal one, so the other reverse flag toggles. Every flip also
        /// toggles _rotChanged, the flip parity that the quarter-turn methods consult.
        /// </summary>
        public virtual void FlipVerticalAdd()
        {
            if (_vertical)
                _reverseHorizontal = !_reverseHorizontal;
            else
                _reverseVertical = !_reverseVertical;

            _rotChanged = !_rotChanged;
        }
        public virtual void FlipHorizontalAdd()
        {
            if (_vertical)
                _reverseVertical = !_reverseVertical;
            else
                _reverseHorizontal = !_reverseHorizontal;

            _rotChanged = !_rotChanged;
        }

        /// <summary>
        /// A half turn mirrors both axes and changes neither the transpose flag nor the flip
        /// parity.
        /// </summary>
        public virtual void RotateAdd180()
        {
            _reverseHorizontal = !_reverseHorizontal;
            _reverseVertical = !_reverseVertical;
        }
        /// <summary>
        /// A quarter turn swaps the reverse flags, negating one of them, and toggles the transpose
        /// flag. Which flag is negated depends on flip parity, because a mirrored image turns the
        /// opposite way on screen. From the plain state (all false, even parity) it ends with
        /// _reverseVertical and _vertical true.
        /// </summary>
        public virtual void RotateAdd90cw()
        {
            if (_rotChanged)
            {
                bool t;
                t = _reverseVertical;
                _reverseVertical = _reverseHorizontal;
                _reverseHorizontal = !t;
                _vertical = !_vertical;
                return;
            }
            bool t2;
            t2 = _reverseHorizontal;
            _reverseHorizontal = _reverseVertical;
            _reverseVertical = !t2;
            _vertical = !_vertical;
            return;
        }
        /// <summary>
        /// At even parity this takes the branch that RotateAdd90cw uses at odd parity, so the two
        /// undo each other. From H false, V true and vertical, which is what cw leaves from plain,
        /// it sets V to false, H to false and _vertical to false.
        /// </summary>
        public virtual void RotateAdd90ccw()
        {
            if (!_rotChanged)
            {
                bool t;
                t = _reverseVertical;
                _reverseVertical = _reverseHorizontal;
                _reverseHorizontal = !t;
                _vertical = !_vertical;
                return;
            }
            bool t2;
            t2 = _reverseHorizontal;
            _reverseHorizontal = _reverseVertical;
            _reverseVertical = !t2;
            _vertical = !_vertical;
            return;
        }

        /// <summary>
        /// XOR of _rotChanged over this node and every ancestor: true when the total number of
        /// flips along the parent chain is odd.
        /// </summary>
        protected bool GetParentCombineFlip()
        {
            bool last = false;
            if (this.Parent != null)
                last = this.Parent.GetParentCombineFlip();
            if (!_rotChanged)
                return last;
            return !last;
        }
        /// <summary>
        /// Same accumulation for _vertical: true when an odd number of the nodes up the chain are
        /// transposed.
        /// </summary>
        protected bool GetParentCombineVert()
        {
            bool last = false;
            if (this.Parent != null)
                last = this.Parent.GetParentCombineVert();
            if (!_vertical)
                return last;
            return !last;
        }

        /// <summary>
        /// Rotates as seen on screen. When the ancestors together carry an odd flip count, the
        /// local step must be counter-clockwise to look clockwise.
        /// </summary>
        public void RotateCombine90cw()
        {
            if (this.Parent == null)
            {
                this.RotateAdd90cw();
                return;
            }
            if (this.Parent.GetParentCombineFlip())
                this.RotateAdd90ccw();
            else
                this.RotateAdd90cw();
            return;
        }
        public void RotateCombine90ccw()
        {
            if (this.Parent == null)
            {
                this.RotateAdd90ccw();
                return;
            }
            if (this.Parent.GetParentCombineFlip())
                this.RotateAdd90cw();
            else
                this.RotateAdd90ccw();
            return;
        }

        /// <summary>
        /// When the ancestors together are turned a quarter, the displayed vertical axis is this
        /// node's horizontal one, so the two flips are swapped.
        /// </summary>
        public void FlipCombineVertical()
        {
            if (this.Parent == null)
            {
                this.FlipVerticalAdd();
                return;
            }
            if (this.Parent.GetParentCombineVert())
                this.FlipHorizontalAdd();
            else
                this.FlipVerticalAdd();
            return;
        }
        public void FlipCombineHorizontal()
        {
            if (this.Parent == null)
            {
                this.FlipHorizontalAdd();
                return;
            }
            if (this.Parent.GetParentCombineVert())
                this.FlipVerticalAdd();
            else
                this.FlipHorizontalAdd();
            return;
        }

        /// <summary>
        /// Turns a request for an output line, start x and pixel count into scaled data
        /// coordinates, and returns false when the line or range lies wholly outside the element.
        /// It first writes the element's effective scale into dc._viewScale: data scale times view
        /// scale times print resolution over data resolution, in data orientation. On success,
        /// count is replaced by an inclusive end index, which is below the start when that axis is
        /// mirrored.
        /// </summary>
        protected virtual bool ManipulateParams(DeviceContextBase dc, ref uint line, ref uint xX1, ref uint countX2)
        {
            // While transposed, output width and height run along the data's other axis, so the
            // context values are swapped before use.
            SizeF viewScale = !IsVertical ? dc._viewScale : new SizeF(dc._viewScale.Height, dc._viewScale.Width);
            SizeF printResolution = !IsVertical ? dc._printResolution : new SizeF(dc._printResolution.Height, dc._printResolution.Width);


            int iLine = (int)line;
            int iXX1 = (int)xX1;
            int iCountX2 = (int)countX2;

            dc._viewScale = new SizeF(_dataScale.Width * viewScale.Width * printResolution.Width / _dataResolution.Width,
                _dataScale.Height * viewScale.Height * printResolution.Height / _dataResolution.Height);
            // Bounds of the data after scaling to output pixels, truncated to whole pixels; X and
            // Y start at 0, so Left and Top are 0.
            RectangleF rcF = new RectangleF(0, 0, this._data.Size.Width, this._data.Size.Height);
            rcF.X = (int)(rcF.X * _dataScale.Width * viewScale.Width * printResolution.Width / _dataResolution.Width);
            rcF.Width = (int)(rcF.Width * _dataScale.Width * viewScale.Width * printResolution.Width / _dataResolution.Width);
            rcF.Y = (int)(rcF.Y * _dataScale.Height * viewScale.Height * printResolution.Height / _dataResolution.Height);
            rcF.Height = (int)(rcF.Height * _dataScale.Height * viewScale.Height * printResolution.Height / _dataResolution.Height);

            if (!IsVertical)
            {
                if (!IsReverseVertical)
                    iLine += (int)rcF.Top;
                else
                    iLine = (int)(rcF.Bottom - 1 - iLine);
                if (iLine < rcF.Top)
                    return false;
                if (iLine >= rcF.Bottom)
                    return false;

                // The count becomes an inclusive end, so x 20 with count 100 gives 20 to 119. Both
                // ends are then clamped to the scaled width, and an empty overlap returns false.
                if (!IsReverseHorizontal)
                {
                    iXX1 += (int)rcF.Left;
                    iCountX2 = iXX1 + iCountX2 - 1;
                    if (iXX1 < rcF.Left)
                        iXX1 = (int)rcF.Left;
                    if (iCountX2 > rcF.Right - 1)
                        iCountX2 = (int)(rcF.Right - 1);
                    if (iXX1 >= rcF.Left + rcF.Width || iCountX2 < rcF.Left)
                        return false;
                }
                else
                {
                    // Mirrored ranges run from right to left: with scaled width 400, x 0 and count
                    // 100 give start 399 and end 300.
                    iXX1 = (int)(rcF.Right - 1 - iXX1);
                    iCountX2 = iXX1 - iCountX2 + 1;
                    if (iXX1 > rcF.Right - 1)
                        iXX1 = (int)(rcF.Right - 1);
                    if (iCountX2 < rcF.Left)
                        iCountX2 = (int)rcF.Left;
                    if (iCountX2 >= rcF.Left + rcF.Width || iXX1 < rcF.Left)
                        return false;
                }
            }
            else
            {
                // Transposed data: the output line selects a data column using the horizontal
                // reverse flag, and the x range runs down that column using the vertical one. The
                // arithmetic matches the branch above with the axes exchanged.
                if (!IsReverseHorizontal)
                    iLine += (int)rcF.Left;
                else
                    iLine = (int)(rcF.Right - 1 - iLine);
                if (iLine < rcF.Left)
                    return false;
                if (iLine >= rcF.Right)
                    return false;

                if (!IsReverseVertical)
                {
                    iXX1 += (int)rcF.Top;
                    iCountX2 = iXX1 + iCountX2 - 1;
                    if (iXX1 < rcF.Top)
                        iXX1 = (int)rcF.Top;
                    if (iCountX2 > rcF.Bottom - 1)
                        iCountX2 = (int)(rcF.Bottom - 1);
                    if (iXX1 >= rcF.Top + rcF.Height || iCountX2 < rcF.Top)
                        return false;
                }
                else
                {
                    iXX1 = (int)(rcF.Bottom - 1 - iXX1);
                    iCountX2 = iXX1 - iCountX2 + 1;
                    if (iXX1 > rcF.Bottom - 1)
                        iXX1 = (int)(rcF.Bottom - 1);
                    if (iCountX2 < rcF.Top)
                        iCountX2 = (int)rcF.Top;
                    if (iCountX2 >= rcF.Top + rcF.Height || iXX1 < rcF.Top)
                        return false;
                }
            }
            // Clamping at 0 keeps a negative value from wrapping when cast to uint.
            line = (uint)Math.Max(0, iLine);
            xX1 = (uint)Math.Max(0, iXX1);
            countX2 = (uint)Math.Max(0, iCountX2);
            return true;
        }
        /// <summary>
        /// Renders rc, given in output pixel coordinates, into a new bitmap in dc's pixel format
        /// with the 16-bit flag off. Every byte is preset to 255 before reading, so pixels that no
        /// line writes, such as areas outside the element, keep that value.
        /// </summary>
        public virtual unsafe System.Drawing.Image GetImage(Rectangle rc, DeviceContext dc)
        {
            PixelFormat pxFormat = LCMS.LcmsWrapper.ToMSPxFormat(FileImageReader.PixelDescription.GetLcmsType(dc.PxDesc.MirPxFormat, false));
            Size size = rc.Size;
            Bitmap image = new Bitmap(size.Width, size.Height, pxFormat);

            BitmapData bitmapData = image.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.WriteOnly, image.PixelFormat);
            int OutStride = bitmapData.Stride;
            IntPtr Scan0 = bitmapData.Scan0;
            MiracleUtility.MemSet((byte*)Scan0.ToPointer(), (byte)255, (bitmapData.Height * bitmapData.Stride));
            // Rows are stepped by the bitmap's own stride, which GDI+ may pad beyond width times
            // pixel size.
            ReadRegion((byte*)bitmapData.Scan0, (uint)bitmapData.Stride, rc, dc);
            image.UnlockBits(bitmapData);
            return image;
        }
        /// <summary>
        /// Fits the element into szBound while keeping its aspect. It measures the element on a
        /// fixed 8-bit BGR context, takes the smaller of the two bound-to-size ratios as a uniform
        /// view scale, and renders at the resulting size. If it measures 800 by 400 and the bound
        /// is 200 by 200, the scale is 0.25 and the image 200 by 100.
        /// </summary>
        public virtual System.Drawing.Image GetThumbnail(Size szBound)
        {
            DeviceContext dc = new DeviceContext(new SizeF(1f, 1f), new SizeF(96, 96), LCMS.LcmsWrapper.TYPE_BGR_8, false, true);

            SizeF dim = GetDimensionPX(dc);
            // Sizes below one pixel are raised to 1, so the ratios stay finite and the bitmap is
            // never empty.
            if (dim.Width < 1.0f)
                dim.Width = 1.0f;
            if (dim.Height < 1.0f)
                dim.Height = 1.0f;

            SizeF scale = new SizeF(szBound.Width / dim.Width, szBound.Height / dim.Height);
            if (scale.Width < scale.Height)
                scale.Height = scale.Width;
            if (scale.Height < scale.Width)
                scale.Width = scale.Height;

            dc._viewScale = scale;

            dim = GetDimensionPX(dc);
            if (dim.Width < 1.0f)
                dim.Width = 1.0f;
            if (dim.Height < 1.0f)
                dim.Height = 1.0f;

            return GetImage(new Rectangle(0, 0, (int)dim.Width, (int)dim.Height), dc);
        }
        public virtual bool HeaderVisible { get { return false; } set { ; } }
        public bool Visible { get { return _visible; } set { _visible = value; } }
        /// <summary>
        /// Main read path for one output line. Under the instance lock it returns 0 for hidden
        /// elements or lines outside the element, activates the data registration if needed, reads
        /// the scaled line into a MemoryLocker buffer and color-transforms it into p. The result is
        /// bytes written: 300 source bytes at 3 per pixel are 100 pixels, which at a destination
        /// stride of 4 gives 400.
        /// </summary>
        public virtual unsafe int ReadLine(byte* p, uint line, uint x, uint count, DeviceContext dcm)
        {
            lock (this)
            {
                if (!_visible)
                    return 0;
                DeviceContextBase dc = dcm.DCBase;
                if (this.ManipulateParams(dc, ref line, ref x, ref count) == false)
                    return 0;

                SizeF viewScale = !IsVertical ? dc._viewScale : new SizeF(dc._viewScale.Height, dc._viewScale.Width);
                SizeF printResolution = !IsVertical ? dc._printResolution : new SizeF(dc._printResolution.Height, dc._printResolution.Width);

                // Reading before ActivateFor is tolerated: the request is logged and activation
                // happens here.
                if (!_active)
                {
                    LanmeNia.MiracleObject.AddLog(this, "Manipulator active edilmeden ReadLine istendi");
                    ActivateFor(_guid);
                }
                int BytesRead = 0;
                byte[] ba = null;
                try
                {
                    ba = MemoryLocker.Lock(2000000); //******buffer keyfi allocation
                    fixed (byte* p1 = ba)
                    {
                        BytesRead = this._data.ReadScaledLine(p1, line, x, count, _vertical, dc._viewScale);
                        
                        // Lab-based contexts use the Icc input profile and others the Mcm one;
                        // both were fetched for the data's pixel format.
                        IntPtr hInProfile = dcm.IsPcsLab ? _hInProfileIcc : _hInProfileMcm;
                        dcm.DoTransform((byte*)p1, p, (uint)BytesRead / this._data.PxDesc.PixelsStride, GUID, hInProfile,
                            FileImageReader.PixelDescription.GetLcmsType(_data.PxDesc.MirPxFormat, (_data.PxDesc.ChannelDepth == 16)),
                            _intendType);
                    }
                    MemoryLocker.Unlock(ba); ;

                    int destStride = dcm.PixelStride;
                    int ret = (BytesRead / this._data.PxDesc.PixelsStride * destStride);
                    return ret;
                }
                catch (Exception ex)
                {
                    // The buffer goes back to MemoryLocker on failure too, then the exception is
                    // rethrown.
                    MemoryLocker.Unlock(ba); ;
                    throw ex;
                }
            }
        }
        /// <summary>
        /// Maps a requested output rectangle back into data pixels. It transposes the rectangle and
        /// the context when vertical, divides the location by the effective scale, and mirrors it
        /// inside the data size when a reverse flag is set. With view scale 1, data scale 1, print
        /// resolution 150 and data resolution 300, the scale is 0.5, so X 100 becomes 200.
        /// </summary>
        protected virtual RectangleF ManipulateRectangle(DeviceContextBase dc, RectangleF rcReq)
        {
            if (rcReq.IsEmpty)
                return RectangleF.Empty;
            RectangleF rc = new RectangleF(rcReq.Location, rcReq.Size);
            SizeF viewScale = (SizeF)Size.Empty;
            if (_vertical)
            {
                rc = RectangleUtility.Vertical(rc);
                dc = dc.Vertical;
            }
            viewScale.Width = dc._viewScale.Width * _dataScale.Width * dc._printResolution.Width / _dataResolution.Width;
            viewScale.Height = dc._viewScale.Height * _dataScale.Height * dc._printResolution.Height / _dataResolution.Height;
            rc.X /= viewScale.Width;
            rc.Y /= viewScale.Height;
            if (_reverseHorizontal || _reverseVertical)
                rc = RectangleUtility.InversForSize(rc, new SizeF(_data.Size.Width, _data.Size.Height), _reverseHorizontal, _reverseVertical);
            return rc;
        }
        /// <summary>
        /// Integer form of the method above; the divided location is truncated to whole pixels.
        /// </summary>
        protected virtual Rectangle ManipulateRectangle(DeviceContextBase dc, Rectangle rcReq)
        {
            if (rcReq.IsEmpty)
                return Rectangle.Empty;
            Rectangle rc = new Rectangle(rcReq.Location, rcReq.Size);
            SizeF viewScale = (SizeF)Size.Empty;
            if (_vertical)
            {
                rc = RectangleUtility.Vertical(rc);
                dc = dc.Vertical;
            }
            viewScale.Width = dc._viewScale.Width * _dataScale.Width * dc._printResolution.Width / _dataResolution.Width;
            viewScale.Height = dc._viewScale.Height * _dataScale.Height * dc._printResolution.Height / _dataResolution.Height;
            rc.X = (int)(rc.X / viewScale.Width);
            rc.Y = (int)(rc.Y / viewScale.Height);
            if (_reverseHorizontal || _reverseVertical)
                rc = RectangleUtility.InversForSize(rc, new Size(_data.Size.Width, _data.Size.Height), _reverseHorizontal, _reverseVertical);
            return rc;
        }

        public virtual unsafe Size ReadRegion(byte* p, uint stride, RectangleF rcF, DeviceContext dc)
        {
            return this.ReadRegion(p, stride, new Rectangle((int)rcF.X, (int)rcF.Y, (int)rcF.Width, (int)rcF.Height), dc);
        }
        /// <summary>
        /// Reads rc.Height consecutive output lines starting at rc.Y, each written stride bytes
        /// after the previous one in p, and all from column rc.X for rc.Width pixels. A negative X
        /// or Y is raised to 0. The returned size is one row's byte width by 1.
        /// </summary>
        public virtual unsafe Size ReadRegion(byte* p, uint stride, Rectangle rc, DeviceContext dc)
        {
            lock (this)
            {
                if (!_visible)
                    return Size.Empty;
                int PixelStride = dc.PixelStride;

                int sy = (int)rc.Height;
                uint x = (uint)Math.Max(0, rc.X);
                uint y = (uint)Math.Max(0, rc.Y);
                uint cx = (uint)rc.Width;
                for (uint i = y; i < y + sy; i++)
                {
                    ReadLine(p + (i - y) * (int)stride, i, x, cx, dc);
                }
                return new Size(rc.Width * PixelStride, 1);
            }
        }
        /// <summary>
        /// Reads with the transpose toggled for this call only: _vertical is XORed with vert and
        /// the rectangle is transposed. The flag is restored on return or on an exception, and
        /// holding the lock keeps other locked reads from seeing the temporary value.
        /// </summary>
        public virtual unsafe Size ReadRegion(byte* p, uint stride, RectangleF rcF, DeviceContext dc, bool vert)
        {
            if (rcF.IsEmpty)
                return Size.Empty;

            lock (this)
            {
                if (!_visible)
                    return Size.Empty;
                Size size;
                bool tV = this._vertical;
                try
                {
                    this._vertical ^= vert;
                    if (vert)
                        rcF = RectangleUtility.Vertical(rcF);
                    size = this.ReadRegion(p, stride, rcF, dc);
                    this._vertical = tV;

                    return size;
                }
                catch (Exception ex)
                {
                    this._vertical = tV;
                    throw ex;
                }
            }
        }
        //vert added
        public virtual unsafe Size ReadRegion(byte* p, uint stride, Rectangle rc, DeviceContext dc, bool vert)
        {
            // Integer-rectangle form of the method above, with the same temporary toggle and
            // restore.
            if (rc.IsEmpty)
                return Size.Empty;
            lock (this)
            {
                if (!_visible)
                    return Size.Empty;
                Size size;
                bool tV = this._vertical;
                try
                {
                    this._vertical ^= vert;
                    if (vert)
                        rc = RectangleUtility.Vertical(rc);
                    size = this.ReadRegion(p, stride, rc, dc);
                    this._vertical = tV;
                    return size;
                }
                catch (Exception ex)
                {
                    this._vertical = tV;
                    throw ex;
                }
            }
        }
        //vert added
        public virtual unsafe int ReadLine(byte* p, uint line, uint x1, uint x2, bool vert, DeviceContext dc)
        {
            // Reads the inclusive range x1..x2 of one line, where x1 greater than x2 asks for the
            // pixels from right to left. A reversed pair is mirrored about the displayed extent,
            // so with extent 400 the pair 399, 300 becomes 0, 99, and the matching reverse flag is
            // toggled together with _vertical XOR vert. The flags are restored in the finally
            // block, and the count passed on is |x2 - x1| + 1, here 100.
            lock (this)
            {
                if (!_visible)
                    return 0;
                bool tV = false;
                bool tVR = false;
                bool tHR = false;
                DeviceContextBase dcb = dc.DCBase;
                tV = vert;
                if (!tV)
                {
                    tHR = x1 > x2;
                    if (tHR)
                    {
                        dcb = dc.DCBase;
                        dcb._viewScale.Width *= this._dataScale.Width;
                        dcb._viewScale.Height *= this._dataScale.Height;
                        SizeF dim = this.GetDimensionPX(dcb);
                        Size dim2 = new Size((int)dim.Width, (int)dim.Height);
                        int ix = dim2.Width - 1 - (int)x1;
                        // Results below 0 are clamped to 0 rather than wrapping when stored as
                        // uint.
                        if (ix < 0)
                            ix = 0;
                        x1 = (uint)ix;

                        ix = dim2.Width - 1 - (int)x2;
                        if (ix < 0)
                            ix = 0;
                        x2 = (uint)ix;
                    }
                }
                else
                {
                    tVR = x1 > x2;
                    if (tVR)
                    {
                        dcb = dc.DCBase;
                        dcb._viewScale.Width *= this._dataScale.Width;
                        dcb._viewScale.Height *= this._dataScale.Height;

                        // In the transposed case the context's axes are swapped, so that the
                        // measured Height is the extent along the range being read.
                        float tf = dcb._viewScale.Width;
                        dcb._viewScale.Width = dcb._viewScale.Height;
                        dcb._viewScale.Height = tf;
                        tf = dcb._printResolution.Width;
                        dcb._printResolution.Width = dcb._printResolution.Height;
                        dcb._printResolution.Height = tf;

                        SizeF dim = this.GetDimensionPX(dcb);
                        Size dim2 = new Size((int)dim.Width, (int)dim.Height);
                        int ix = dim2.Height - 1 - (int)x1;
                        if (ix < 0)
                            ix = 0;
                        x1 = (uint)ix;

                        ix = dim2.Height - 1 - (int)x2;
                        if (ix < 0)
                            ix = 0;
                        x2 = (uint)ix;
                    }
                }

                tV ^= this._vertical;
                tVR ^= this._reverseVertical;
                tHR ^= this._reverseHorizontal;

                bool tV2 = this._vertical;
                bool tVR2 = this._reverseVertical;
                bool tHR2 = this._reverseHorizontal;

                this._vertical = tV;
                this._reverseVertical = tVR;
                this._reverseHorizontal = tHR;

                int ret;
                try
                {
                    ret = ReadLine(p, line, x1, (Math.Max(x2, x1) - Math.Min(x2, x1)) + 1, dc);
                }
                finally
                {
                    this._vertical = tV2;
                    this._reverseVertical = tVR2;
                    this._reverseHorizontal = tHR2;
                }

                return ret;
            }
        }

        /// <summary>
        /// Displayed scaled size multiplied per axis by an extra scale factor.
        /// </summary>
        public virtual SizeF GetScaledSizePX(SizeF scale)
        {
            SizeF sz = DimensionsPX;
            return new SizeF(sz.Width * scale.Width, DimensionsPX.Height * scale.Height);
        }

        public virtual GarroDex.FileImageReader.PixelDescription PxDesc
        {
            get
            {
                return _data.PxDesc;
            }
        }

        public virtual int MaxRealDataChannelCount
        {
            get
            {
                return _data.PxDesc.ChannelCount;
            }
        }

        /// <summary>
        /// A context built from the element's own scale and resolution.
        /// </summary>
        protected DeviceContextBase _dataDC { get { return new DeviceContextBase(this._dataScale, this._dataResolution); } }

        /// <summary>
        /// Resolution lowered by any upscaling: at resolution 300 and scale 2 it is 150, while
        /// scales of 1 or below leave it at 300.
        /// </summary>
        public virtual SizeF ScaledResolution
        {
            get 
            {
                SizeF f = SizeF.Empty;
                f.Width = Scale.Width > 1.0f ? this.Resolution.Width / Scale.Width : Resolution.Width;
                f.Height = Scale.Height > 1.0f ? Resolution.Height / Scale.Height : Resolution.Height;
                return f;
            }
        }
        /// <summary>
        /// Resolution raised by any downscaling: at resolution 300 and scale 0.5 it is 600, while
        /// scales of 1 or above leave it at 300.
        /// </summary>
        public virtual SizeF MaxResolution
        {
            get
            {
                SizeF f = SizeF.Empty;
                f.Width = Scale.Width < 1.0f ? this.Resolution.Width / Scale.Width : Resolution.Width;
                f.Height = Scale.Height < 1.0f ? Resolution.Height / Scale.Height : Resolution.Height;
                return f;
            }
        }

        public IMScaledLineReadable Data { get { return _data; } }

        /// <summary>
        /// The finalizer releases this guid's registration on the shared data in case Dispose was
        /// never called. Only an instance that activated it releases it: a second copy read from
        /// the same file has the same guid, and its finalizer must not deactivate the open one.
        /// </summary>
        ~MDataManipulator()
        {
            if (_active)
                DisposeFor(_guid);
        }
        /// <summary>
        /// Register, activate, dispose and delete all pass this instance's own _guid to the shared
        /// data, whatever sID holds, so several manipulators over one pyramid are told apart by
        /// their guids.
        /// </summary>
        public virtual void RegisterFor(String sID)
        {
            _data.RegisterFor(_guid);
        }
        /// <summary>
        /// Releases the registration first, then asks the data to delete its stored content for
        /// this guid.
        /// </summary>
        public virtual void DeletePerminentlyFor(String sID)
        {
            DisposeFor(sID);
            if (_data != null)
                _data.DeletePerminentlyFor(_guid);
        }
        public virtual void ActivateFor(String sID)
        {
            _active = true;
            _data.ActivateFor(_guid);
        }

        /// <summary>
        /// Clears _active before releasing, so the finalizer skips a second release after Dispose;
        /// with null _data only the flag is cleared.
        /// </summary>
        public virtual void DisposeFor(String sID)
        {
            _active = false;
            DisposeInputProfile();
            if (_data != null)
                _data.DisposeFor(_guid);
        }

        /// <summary>
        /// Forwarded from the shared data and null when there is no data, whereas
        /// GetSelfRegisterIDs holds only this instance's guid.
        /// </summary>
        public virtual String[] GetRegisterIDs
        {
            get
            {
                if (_data == null)
                    return null;
                return _data.GetRegisterIDs;
            }
        }

        public virtual String[] GetSelfRegisterIDs
        {
            get
            {
                String[] ids = new String[1];
                ids[0] = GUID;
                return ids;
            }
        }

        public virtual List<string> GetMnpIDs
        {
            get
            {
                List<string> ids = new List<string>();
                ids.Add(GUID);
                return ids;
            }
        }

        public virtual int RegisterCount
        {
            get
            {
                if (_data == null)
                    return 0;
                return _data.RegisterCount;
            }
        }

        /// <summary>
        /// Leaf forms of the reel queries: a one-element list with this element's data or data key,
        /// built under the instance lock.
        /// </summary>
        public virtual List<IMScaledLineReadable> ReelDatum
        {
            get
            {
                lock (this)
                {
                    List<IMScaledLineReadable> list = new List<IMScaledLineReadable>();
                    list.Add(_data);
                    return list;
                }
            }
        }
        public virtual List<String> ReelDataKeys
        {
            get
            {
                lock (this)
                {
                    List<String> list = new List<String>();
                    list.Add(_dataKey);
                    return list;
                }
            }
        }
        /// <summary>
        /// Creates dirPath when missing, then creates or truncates a file named after the data key
        /// with a .prmt extension; failures are logged, not thrown.
        /// </summary>
        public virtual void SaveReelDatums(String dirPath)
        {
            FileStream stream=null;
            try
			{
                if (!Directory.Exists(dirPath))
                    Directory.CreateDirectory(dirPath);
                stream = new FileStream(dirPath + "\\" + _dataKey + ".prmt", FileMode.Create);
                stream.Close();
			}
			catch(Exception ex)
			{
				MiracleObject.AddLog("bir prmt kaydedilemedi!" + ex.ToString());
                try { if (stream != null) stream.Close(); }
                catch { }
			}
        }
        /// <summary>
        /// Writes the data object with BinaryFormatter while holding both this instance's lock and
        /// the data's lock, so reads through the locked paths wait. A null or unwritable stream, or
        /// missing data, returns silently, and serialization errors are logged rather than thrown.
        /// </summary>
        public virtual void SaveReelDatums(System.IO.Stream stream)
        {
            lock (this)
            {
                if (stream == null)
                    return;
                if (!stream.CanWrite)
                    return;
                if (_data == null)
                    return;
                lock (_data)
                {
                    try
                    {
                        BinaryFormatter binaryFormatter = new BinaryFormatter();
                        binaryFormatter.Serialize(stream, _data);
                    }
                    catch (Exception ex)
                    {
                        MiracleObject.AddLog("data kaydedilemedi" + ex.ToString());
                    }
                }
            }
        }

        #region IRM___________________________________________________________
        public virtual unsafe int ReadLine(IntPtr ptr, uint line, uint x1, uint x2, bool vert)
        {
            throw new Exception("The method or operation is not implemented.");
        }
        public virtual unsafe int ReadLine(byte* p, uint line, uint x1, uint x2, bool vert)
        {
            throw new Exception("The method or operation is not implemented.");
        }
        /// <summary>
        /// Unscaled data size in data orientation; empty when there is no data.
        /// </summary>
        public virtual Size Size { get { return (this._data != null) ? ((IMLineReadable)_data).Size : Size.Empty; } }
        /// <summary>
        /// Same release as DisposeFor, for this instance's guid.
        /// </summary>
        public void Dispose()
        {
            DisposeFor(_guid);
        }
        public unsafe int ReadLineLab(byte* p, uint line, uint x1, uint x2, bool vert)
        {
            throw new Exception("The method or operation is not implemented.");
        }
        public unsafe int ReadRegion(byte* p, uint stride, Rectangle rc)
        {
            throw new Exception("The method or operation is not implemented.");
        }
        public unsafe int ReadRegionLab(byte* p, uint stride, Rectangle rc)
        {
            throw new Exception("The method or operation is not implemented.");
        }
        public unsafe int ReadRegion(byte* p, uint stride, Rectangle rc, SizeF printResolution, SizeF viewScale)
        {
            throw new Exception("The method or operation is not implemented.");
        }
        public unsafe int ReadRegionLab(byte* p, uint stride, Rectangle rc, SizeF printResolution, SizeF viewScale)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public unsafe int ReadScaledLine(byte* p, uint line, uint x1, uint x2, bool vert, SizeF scale)
        {
            throw new Exception("The method or operation is not implemented.");
        }
        #endregion
    }
}
