/*
 * Lets a group of child manipulators act as one image. The container's own data is a placeholder
 * that holds only a size and a pixel description. Pixel reads in ReadLine and ReadRegion go to
 * each child in list order, after mapping the requested coordinates into that child's space. An
 * optional header bitmap, built from a logo, the name, the descriptions and the channel colours,
 * can sit above the content. The header changes every "headered" location and dimension, and it is
 * rebuilt whenever text feeding it changes. Layout helpers (Flatten, FlattenHeight,
 * FlattenBottomRight, AutoFurnish) move children and resize the placeholder. Registration calls
 * pass down to the header and to every child.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using LanmeNia;
using GarroDex;
using ColorBase;

namespace Hit
{
	/// <summary>
	/// A manipulator that owns an ordered list of child manipulators. Its base data is a
	/// VirtualClassForScaledLineReadable, so its size comes only from that placeholder's Size,
	/// which the layout and crop methods rewrite.
	/// </summary>
	[Serializable()]
	public class MContainer : MDataManipulator, IMScaledRegionReadable, IMScaledLineReadable, IMRegionReadable, IMLineReadable, System.ICloneable
	{
		/// <summary>
		/// Placeholder data source. It stores only a size and a pixel description. Its register
		/// methods do nothing, and its line and region read methods throw, so a container's pixels
		/// always come from its children.
		/// </summary>
		[Serializable()]
		public class VirtualClassForScaledLineReadable : IMScaledRegionReadable, IMScaledLineReadable, IMRegionReadable, IMLineReadable, System.ICloneable
		{
			private Size _size;
			private FileImageReader.PixelDescription _pxDesc;
			/// <summary>
			/// Both values are stored as given. Clone builds a new placeholder from the same size
			/// and pixel description.
			/// </summary>
			public VirtualClassForScaledLineReadable(Size sz, global::GarroDex.FileImageReader.PixelDescription pxDesc)
			{
				_size = sz;
				_pxDesc = pxDesc;
			}
			/// <summary>
			/// オブジェクトの完全なコピーを作成します。
			/// </summary>
			/// <returns>
			/// このインスタンスの完全なコピー。
			/// </returns>
			public virtual object Clone()
			{
				return new VirtualClassForScaledLineReadable(_size, _pxDesc);
			}
			#region ICloneableオブジェクトを作成して、このインスタンスと同じ値をもつ別のインスタンスを返します。
			/// <summary>
			/// The registration members below do nothing or return empty values (null IDs, count
			/// 0). The container overrides them to forward calls to its children.
			/// </summary>
			public virtual void RegisterFor(string sID)
			{}
			public virtual void DeletePerminentlyFor(string sID)
			{}
			public virtual void ActivateFor(string sID)
			{}
			public virtual void DisposeFor(string sID)
			{}
			public string[] GetRegisterIDs
			{
				get
				{
					return null;
				}
			}

			public virtual int RegisterCount
			{
				get
				{
					return 0;
				}
			}
			#endregion

			#region IMLineReadable メンバ


			public unsafe int ReadScaledLine(IntPtr ptr, uint line, uint x1, uint x2, bool vert, SizeF scale)
			{
				throw new Exception("The method or operation is not implemented.");
			}

			public unsafe int ReadScaledLine(byte* p, uint line, uint x1, uint x2, bool vert, SizeF scale)
			{
				throw new Exception("The method or operation is not implemented.");
			}

			public SizeF GetScaledSizePX(SizeF scale)
			{
				throw new Exception("The method or operation is not implemented.");
			}

			/// <summary>
			/// The placeholder always reports the origin. The container's placement comes from the
			/// manipulator base, not from this data.
			/// </summary>
			public PointF GetScaledLocationPX(SizeF scale)
			{
				return new PointF(0, 0);
			}
			public FileImageReader.PixelDescription PxDesc
			{
				get
				{
					return _pxDesc;
				}
			}
			public int ReadLine(IntPtr ptr, uint line, uint x1, uint x2, bool vert)
			{
				throw new Exception("The method or operation is not implemented.");
			}
			public unsafe int ReadLine(byte* p, uint line, uint x1, uint x2, bool vert)
			{
				throw new Exception("The method or operation is not implemented.");
			}

			/// <summary>
			/// Settable so the container can resize its placeholder in DimensionsPX, Flatten,
			/// FlattenHeight and FlattenBottomRight.
			/// </summary>
			public Size Size
			{
				get
				{
					return _size;
				}
				set
				{
					_size = value;
				}
			}

			public void SetScaledLocationPX(PointF pt, SizeF scale)
			{
				throw new Exception("The method or operation is not implemented.");
			}

			public Size ReadRegion(IntPtr ptr, uint dStride, Rectangle rc, bool vert)
			{
				throw new NotSupportedException();
			}

			public unsafe Size ReadRegion(byte* p, uint dStride, Rectangle rc, bool vert)
			{
				throw new NotSupportedException();
			}

			public unsafe Size ReadScaledRegion(byte* p, int dStride, Size szD, Rectangle rcS, bool vert)
			{
				throw new NotSupportedException();
			}

			#endregion

			}
		/// <summary>
		/// The interface overloads without a DeviceContext throw NotSupportedException. Container
		/// pixels are read through the DeviceContext overloads of ReadLine and ReadRegion further
		/// down.
		/// </summary>
		Size IMRegionReadable.ReadRegion(IntPtr ptr, uint dStride, Rectangle rc, bool vert)
		{
			throw new NotSupportedException();
		}
		unsafe Size IMRegionReadable.ReadRegion(byte* p, uint dStride, Rectangle rc, bool vert)
		{
			throw new NotSupportedException();
		}
		public unsafe Size ReadScaledRegion(byte* p, int dStride, Size szD, Rectangle rcS, bool vert)
		{
			throw new NotSupportedException();
		}
		/// <summary>
		/// Holds the placeholder data while the object is serialized. OnSerializingMethod fills it,
		/// and OnDeserializedMethod copies it back into _data.
		/// </summary>
		protected Object _dataSerialize;
		#region シリアライズ、デシリアライズ
		/// <summary>
		/// Copies the current placeholder into _dataSerialize just before serialization starts.
		/// </summary>
		[System.Runtime.Serialization.OnSerializing()]
		internal void OnSerializingMethod(System.Runtime.Serialization.StreamingContext context)
		{
			_dataSerialize = _data;
		}
		/// <summary>
		/// Restores _data by casting _dataSerialize, so the stored object must be a
		/// VirtualClassForScaledLineReadable or the cast throws. Afterwards Parent is reset only on
		/// the direct children; SetChildParents does the recursive version.
		/// </summary>
		[System.Runtime.Serialization.OnDeserialized()]
		internal void OnDeserializedMethod(System.Runtime.Serialization.StreamingContext context)
		{
			_data = (VirtualClassForScaledLineReadable)_dataSerialize;
			foreach(MDataManipulator mnp in _listManipulator)
			{
				mnp.Parent = this;
			}
		}
		#endregion
		/// <summary>
		/// Walks the whole tree: each direct child gets this container as Parent and then repeats
		/// the step for its own children. A null list stops the walk at this level.
		/// </summary>
		public override void SetChildParents()
		{
			base.SetChildParents();
			if(_listManipulator == null)
				return;
			foreach(MDataManipulator mnp in _listManipulator)
			{
				mnp.Parent = this;
				mnp.SetChildParents();
			}
		}
		/// <summary>
		/// Children are read in list order in ReadLine and ReadRegion. Moving a child to the end
		/// makes it write last into the shared buffer. A child that is not in the list is ignored.
		/// </summary>
		public override void BringToFront(MDataManipulator mnp)
		{
			if(_listManipulator.Contains(mnp))
			{
				_listManipulator.Remove(mnp);
				_listManipulator.AddLast(mnp);
			}
		}
		/// <summary>
		/// Moving a child to the front makes it the first to write into the shared buffer during
		/// reads.
		/// </summary>
		public override void SendToBack(MDataManipulator mnp)
		{
			if(_listManipulator.Contains(mnp))
			{
				_listManipulator.Remove(mnp);
				_listManipulator.AddFirst(mnp);
			}
		}
		/// <summary>
		/// Unlike SendToBack, this only removes the child and does not insert it again, so the
		/// child leaves the container's list.
		/// </summary>
		public void SendToBackCEM(MDataManipulator mnp)
		{
			if(_listManipulator.Contains(mnp))
			{
				_listManipulator.Remove(mnp);
			}
		}
		/// <summary>
		/// Setting the value pushes it to every direct child before storing it on the container.
		/// Each child's own override can pass it further down.
		/// </summary>
		public override DeviceContext.IntendType _IntendType
		{
			get
			{
				return base._IntendType;
			}
			set
			{
				foreach(MDataManipulator mnp in _listManipulator)
				{
					mnp._IntendType = value;
				}
				base._IntendType = value;
			}
		}
		/// <summary>
		/// <para>下位MDataManipulatorを含めずにコピーする。</para>
		/// <para>ただし
		/// GUIDは異なる。
		/// </para>
		/// </summary>
		/// <returns></returns>
		public override object CloneUnChild()
		{
			// Builds a new container from the placeholder's pixel description and size, at
			// location 0,0, with a null parent passed to the constructor. _parent is then copied
			// from this instance.
			MContainer mContainer = null;
			lock(this)
			{
                mContainer = new MContainer(((IMLineReadable)_data).PxDesc, ((IMLineReadable)_data).Size, _dataResolution, new PointF(0, 0), null);
				// The clone gets a fresh identifier: a new GUID string with its first 10
				// characters removed.
				mContainer._guid = System.Guid.NewGuid().ToString().Remove(0, 10);
				mContainer._dataKey = (string)_dataKey.Clone();
				mContainer._fixWHRatio = _fixWHRatio;
				mContainer._dataScale = _dataScale;
				mContainer._description = _description;
				mContainer._pysicalLocationINCH = this._pysicalLocationINCH;
				mContainer._name = (string)_name.Clone();
				mContainer._description = (string)_description.Clone();
				mContainer._parent = _parent;
				mContainer._repeadFactor = _repeadFactor;
				mContainer._repeat = _repeat;
				mContainer._repeatVertical = _repeatVertical;
				mContainer._reverseHorizontal = _reverseHorizontal;
				mContainer._reverseVertical = _reverseVertical;
				mContainer._rotChanged = _rotChanged;
				mContainer._vertical = _vertical;
				mContainer._visible = _visible;
				// Extra entries are copied one at a time through SetExtra into the clone's own
				// table.
				foreach(KeyValuePair<string, object> kvp in _extra)
				{
					mContainer.SetExtra(kvp.Key, kvp.Value);
				}

				// ExtNamedColorrefs
                mContainer._extNamedColorrefs = null;
                if (_extNamedColorrefs != null)
                {
                    // New arrays are allocated, so replacing an element in the clone's array does
                    // not change this instance's array.
                    FileImageReader.NamedColorref[] extNamedColorrefs = new FileImageReader.NamedColorref[_extNamedColorrefs.Length];
                    _extNamedColorrefs.CopyTo(extNamedColorrefs, 0);
                    mContainer._extNamedColorrefs = extNamedColorrefs;
                }
				// ExtDescriptions
                mContainer._extDescriptions = null;
                if (_extDescriptions != null)
                {
                    string[] extDescriptions = new string[_extDescriptions.Length];
                    _extDescriptions.CopyTo(extDescriptions, 0);
                    mContainer._extDescriptions = extDescriptions;
                }
				// The clone starts without a header. AccordHeader builds one lazily under the
				// clone's GUID on the first headered query.
				mContainer._mnpHeader = null;
				mContainer._headerAnchor = _headerAnchor;
				// Registers the clone under its own GUID. Because no children were added, only the
				// container and its header (if any) are affected.
				mContainer.RegisterFor(mContainer.GUID);
			}
			return mContainer;
		}
		/// <summary>
		/// <para>下位MDataManipulatorをコピーする。ネストし、関連するすべてのオブジェクトをクローンする。</para>
		/// <para>ただし
		/// GUIDは異なる。
		/// </para>
		/// </summary>
		/// <returns></returns>
		public override object Clone()
		{
			MContainer mContainer = null;
			lock(this)
			{
                // Same field-by-field copy as CloneUnChild. The difference is the loop below that
                // clones the children.
                mContainer = new MContainer(((IMLineReadable)_data).PxDesc, ((IMLineReadable)_data).Size, _dataResolution, new PointF(0, 0), null);
				mContainer._guid = System.Guid.NewGuid().ToString().Remove(0, 10);
				mContainer._dataKey = (string)_dataKey.Clone();
				mContainer._fixWHRatio = _fixWHRatio;
				mContainer._dataScale = _dataScale;
				mContainer._description = _description;
				mContainer._pysicalLocationINCH = this._pysicalLocationINCH;
				mContainer._name = (string)_name.Clone();
				mContainer._description = (string)_description.Clone();
				mContainer._parent = _parent;
				mContainer._repeadFactor = _repeadFactor;
				mContainer._repeat = _repeat;
				mContainer._repeatVertical = _repeatVertical;
				mContainer._reverseHorizontal = _reverseHorizontal;
				mContainer._reverseVertical = _reverseVertical;
				mContainer._rotChanged = _rotChanged;
				mContainer._vertical = _vertical;
				mContainer._visible = _visible;
				foreach(KeyValuePair<string, object> kvp in _extra)
				{
					mContainer.SetExtra(kvp.Key, kvp.Value);
				}

				// Each child is cloned recursively and re-parented by AddManipulator. Its physical
				// location is copied explicitly onto the child clone after cloning.
				foreach(MDataManipulator mnp in _listManipulator)
				{
					MDataManipulator clone = mnp.Clone() as MDataManipulator;
					clone.PysicalLocationINCH = mnp.PysicalLocationINCH;
					mContainer.AddManipulator(clone);
				}
				// ExtNamedColorrefs
                mContainer._extNamedColorrefs = null;
                if (_extNamedColorrefs != null)
                {
                    FileImageReader.NamedColorref[] extNamedColorrefs = new FileImageReader.NamedColorref[_extNamedColorrefs.Length];
                    _extNamedColorrefs.CopyTo(extNamedColorrefs, 0);
                    mContainer._extNamedColorrefs = extNamedColorrefs;
                }
				// ExtDescriptions
                mContainer._extDescriptions = null;
                if (_extDescriptions != null)
                {
                    string[] extDescriptions = new string[_extDescriptions.Length];
                    _extDescriptions.CopyTo(extDescriptions, 0);
                    mContainer._extDescriptions = extDescriptions;
                }
				mContainer._mnpHeader = null;
				mContainer._headerAnchor = _headerAnchor;
				// Registration runs after the children are attached, so RegisterFor passes the
				// clone's GUID down to every cloned child.
				mContainer.RegisterFor(mContainer.GUID);
			}
			return mContainer;
		}
		/// <summary>
		/// Recursion depth counter for AutoLocalizer. AutoFurnish resets it to 0 before each
		/// top-level pass. It is not serialized.
		/// </summary>
		[NonSerialized()] int _callLevel = 0;
		/// <summary>
		/// Children in list order. The order decides which child writes last during ReadLine and
		/// ReadRegion, and the order in which AutoLocalizer scans them.
		/// </summary>
		protected LinkedList<MDataManipulator> _listManipulator = new LinkedList<MDataManipulator>();
		/// <summary>
		/// The generated header manipulator. It is not serialized, so after loading it is null
		/// until AccordHeader or the HeaderAnchor setter rebuilds it.
		/// </summary>
		[NonSerialized()] protected MDataManipulator _mnpHeader = null;
		/// <summary>
		/// Extra text passed to the header generator. AddExtraInfoToHeader sets it.
		/// </summary>
		[NonSerialized()] string _headerExtraInfo = "";
		[NonSerialized()] private static System.Drawing.Size _szPXHeader = new Size(2304, 144);
		/// <summary>
		/// Header height in centimetres used by CreateHeader. Dividing by 2.54 turns it into
		/// inches.
		/// </summary>
		[NonSerialized()] private static Size _szCMHeader = new Size(64, 4);
		/// <summary>
		/// Resolution given to the header manipulator, and the pixels-per-unit divisor CreateHeader
		/// uses to turn the bitmap width into a physical width.
		/// </summary>
		private static Size _szResoHeader = new Size(36, 36);
		/// <summary>
		/// Where the header sits relative to the content. Only Top and TopSmall lead CreateHeader
		/// to build a header; TopSmall shrinks it by 2.5 in each direction.
		/// </summary>
		public enum HeaderAnchorOrientation
		{
			None,
			Top,
			TopSmall,
			Bottom,
		}
		protected HeaderAnchorOrientation _headerAnchor = HeaderAnchorOrientation.None;
		/// <summary>
		/// A null list throws MiracleException. The container adds nothing itself and only asks
		/// each child to add its own entries.
		/// </summary>
		public override void AddReelManipulatorList(LinkedList<MDataManipulator> list)
		{
			if(list == null)
				throw new MiracleException("Internal error!", ToString() + ".AddReelManipulatorList() param == null");
			foreach(MDataManipulator mnp in _listManipulator)
			{
				mnp.AddReelManipulatorList(list);
			}
		}
		/// <summary>
		/// The first two constructors use a layered pixel description built with 3 and 8. The
		/// others take the description from the caller.
		/// </summary>
		public MContainer(Size sz, SizeF reso, PointF location, MDataManipulator parent)
			: base((IMScaledRegionReadable)new VirtualClassForScaledLineReadable(sz, new FileImageReader.PixelDescription(FileImageReader.PixelDescription.MirPixelFormat.Layered, 3, 8)), reso, location, parent)
		{}
		public MContainer(MDataManipulator[] manipulators, Size sz, SizeF reso, PointF location, MDataManipulator parent)
			: base((IMScaledRegionReadable)new VirtualClassForScaledLineReadable(sz, new FileImageReader.PixelDescription(FileImageReader.PixelDescription.MirPixelFormat.Layered, 3, 8)), reso, location, parent)
		{
			foreach(MDataManipulator mnp in manipulators)
			{
				AddManipulator(mnp);
			}
		}
		public MContainer(MDataManipulator[] manipulators, FileImageReader.PixelDescription pxDesc, Size sz, SizeF reso, PointF location, MDataManipulator parent)
			: base((IMScaledRegionReadable)new VirtualClassForScaledLineReadable(sz, pxDesc), reso, location, parent)
		{
			foreach(MDataManipulator mnp in manipulators)
			{
				AddManipulator(mnp);
			}
		}
		public MContainer(MDataManipulator manipulator, FileImageReader.PixelDescription pxDesc, Size sz, SizeF reso, PointF location, MDataManipulator parent)
			: base((IMScaledRegionReadable)new VirtualClassForScaledLineReadable(sz, pxDesc), reso, location, parent)
		{
			AddManipulator(manipulator);
		}
		/// <summary>
		/// Ensures the child list exists even when the constructor adds no children.
		/// </summary>
		public MContainer(FileImageReader.PixelDescription pxDesc, Size sz, SizeF reso, PointF location, MDataManipulator parent)
			: base((IMScaledRegionReadable)new VirtualClassForScaledLineReadable(sz, pxDesc), reso, location, parent)
		{
			if(_listManipulator == null)
				_listManipulator = new LinkedList<MDataManipulator>();
		}
		public MContainer(string path, FileImageReader.PixelDescription pxDesc, Size sz, SizeF reso, PointF location, MDataManipulator parent)
			: base((IMScaledRegionReadable)new VirtualClassForScaledLineReadable(sz, pxDesc), reso, location, parent)
		{
			AddManipulator(path);
		}
		/// <summary>
		/// Wraps the file at path in a new manipulator at 0,0, parented to this container, and
		/// appends it as the last child.
		/// </summary>
		public virtual void AddManipulator(string path)
		{
			if(_listManipulator == null)
				_listManipulator = new LinkedList<MDataManipulator>();
			_listManipulator.AddLast(new MDataManipulator(path, new PointF(0, 0), this));
			SetResolutionFromMaxChildResolution();
		}
		/// <summary>
		/// Sets the child's Parent before appending it, so a child always points back to the
		/// container that holds it.
		/// </summary>
		public virtual void AddManipulator(MDataManipulator data)
		{
			if(_listManipulator == null)
				_listManipulator = new LinkedList<MDataManipulator>();
			data.Parent = this;
			_listManipulator.AddLast(data);
			SetResolutionFromMaxChildResolution();
		}
		/// <summary>
		/// A child that is not in the list is ignored.
		/// </summary>
		public virtual void RemoveManipulator(MDataManipulator mnp)
		{
			if(_listManipulator.Contains(mnp))
			{
				_listManipulator.Remove(mnp);
			}
			SetResolutionFromMaxChildResolution();
		}
		public override string Name
		{
			get
			{
				return base.Name;
			}
			// Reassigning HeaderAnchor to itself runs its setter, which rebuilds the header so it
			// shows the new name.
			set
			{
				base.Name = value;
				HeaderAnchor = HeaderAnchor;
			}
		}
		public override string Description
		{
			get
			{
				return base.Description;
			}
			// Same self-assignment trick as Name, so the header text picks up the new description.
			set
			{
				base.Description = value;
				HeaderAnchor = HeaderAnchor;
			}
		}
		public override SizeF Resolution
		{
			get
			{
				return base.Resolution;
			}
			set
			{
				base.Resolution = value;
			}
		}
		/// <summary>
		/// Takes the largest child ScaledResolution on each axis, never below 1, and divides it by
		/// the container's own scale. Example: children at widths 300 and 600 with Scale.Width 0.5
		/// give 600 / 0.5 = 1200. With no children the result is 1 / Scale.
		/// </summary>
		public override SizeF ScaledResolution
		{
			get
			{
				SizeF reso = new SizeF(1, 1);
				foreach(MDataManipulator mnp in _listManipulator)
				{
					reso.Width = mnp.ScaledResolution.Width > reso.Width ? mnp.ScaledResolution.Width : reso.Width;
					reso.Height = mnp.ScaledResolution.Height > reso.Height ? mnp.ScaledResolution.Height : reso.Height;
				}
				return new SizeF(reso.Width / Scale.Width, reso.Height / Scale.Height);
			}
		}
		/// <summary>
		/// Largest child MaxResolution on each axis, never below 1. It is divided by the container
		/// scale only when that scale is below 1, so enlarging never lowers it. Example: child 720
		/// and Scale 0.5 give 1440; Scale 2 leaves 720.
		/// </summary>
		public override SizeF MaxResolution
		{
			get
			{
				SizeF reso = new SizeF(1, 1);
				foreach(MDataManipulator mnp in _listManipulator)
				{
					reso.Width = mnp.MaxResolution.Width > reso.Width ? mnp.MaxResolution.Width : reso.Width;
					reso.Height = mnp.MaxResolution.Height > reso.Height ? mnp.MaxResolution.Height : reso.Height;
				}
				if(Scale.Width < 1)
					reso.Width = reso.Width / Scale.Width;
				if(Scale.Height < 1)
					reso.Height = reso.Height / Scale.Height;
				return new SizeF(reso.Width, reso.Height);
			}
		}
		protected void SetResolutionFromMaxChildResolution()
		{
		}
		/// <summary>
		/// Pushes the container's orientation and scale into each child, then resets the container
		/// to identity: scale 1, no flips, not vertical. A second call therefore changes nothing
		/// more. The flags map to child operations as follows. Vertical with both reverses gives
		/// flip-horizontal then 90 cw. Vertical with reverse vertical only gives 90 cw. Vertical
		/// with reverse horizontal only gives 90 ccw. Vertical with neither gives flip-horizontal
		/// then 90 ccw. Horizontal with both gives 180. Horizontal with reverse vertical only gives
		/// a vertical flip. Horizontal with reverse horizontal only gives a horizontal flip.
		/// </summary>
		public virtual void PenetrateToChilds()
		{
			foreach(MDataManipulator mnp in _listManipulator)
			{
				if(_vertical)
				{
					if(_reverseVertical)
					{
						if(_reverseHorizontal)
						{
							mnp.FlipHorizontalAdd();
							mnp.RotateAdd90cw();
						}
						else
							mnp.RotateAdd90cw();
					}
					else
					{
						if(_reverseHorizontal)
							mnp.RotateAdd90ccw();
						else
						{
							mnp.FlipHorizontalAdd();
							mnp.RotateAdd90ccw();
						}
					}
				}
				else
				{
					if(_reverseVertical)
					{
						if(_reverseHorizontal)
						{
							mnp.RotateAdd180();
						}
						else
						{
							mnp.FlipVerticalAdd();
						}
					}
					else
					{
						if(_reverseHorizontal)
						{
							mnp.FlipHorizontalAdd();
						}
					}
				}
				// The child's scale and physical location are multiplied by the container scale,
				// so its rendered size and position match what the container scale gave before the
				// reset.
				mnp.Scale = new SizeF(Scale.Width * mnp.Scale.Width, Scale.Height * mnp.Scale.Height);
				mnp.PysicalLocationINCH = new PointF(mnp.PysicalLocationINCH.X * Scale.Width, mnp.PysicalLocationINCH.Y * Scale.Height);
			}
			Scale = new SizeF(1, 1);
			_reverseHorizontal = false;
			_reverseVertical = false;
			_vertical = false;
		}

		#region Width, Height 等依存プロパティ
		/// <summary>
		/// The setter stores an unscaled size in the placeholder and swaps axes when the container
		/// is vertical. Example: value 400x100 with Scale 2x1 gives 200x100. When vertical it gives
		/// (100 / 1, 400 / 2) = 100x200.
		/// </summary>
		protected override SizeF DimensionsPX
		{
			get
			{
				return base.DimensionsPX;
			}
			set
			{
				((VirtualClassForScaledLineReadable)_data).Size = !IsVertical ?
					new Size((int)(value.Width / Scale.Width), (int)(value.Height / Scale.Height)) :
					new Size((int)(value.Height / Scale.Height), (int)(value.Width / Scale.Width));
			}
		}
		public override SizeF DimensionPXForScale
		{
			get
			{
				return base.DimensionPXForScale;
			}
			// Writes through the base class's DimensionsPX, which bypasses the
			// placeholder-resizing override above.
			set
			{
				base.DimensionsPX = value;
			}
		}
		public override void SetDimensionPXForScale(SizeF value, DeviceContextBase dc)
		{
			base.SetDimensionPXForScale (value, dc);
		}
		#endregion
		#region IMAuroraData メンバ
		/// <summary>
		/// The header is registered under the container's GUID, while children receive the caller's
		/// ID. The base registration runs last.
		/// </summary>
		public override void RegisterFor(string sID)
		{
			lock(this)
			{
				if(_mnpHeader != null)
					_mnpHeader.RegisterFor(GUID);
			}
			foreach(MDataManipulator mnp in _listManipulator)
			{
				mnp.RegisterFor(sID);
			}
			base.RegisterFor(sID);
		}
		/// <summary>
		/// Removes the header permanently and clears it. AccordHeader will create a new one on the
		/// next headered query.
		/// </summary>
		public override void DeletePerminentlyFor(string sID)
		{
			lock(this)
			{
				if(_mnpHeader != null)
				{
					_mnpHeader.DeletePerminentlyFor(GUID);
					_mnpHeader = null;
				}
			}
			foreach(MDataManipulator mnp in _listManipulator)
			{
				mnp.DeletePerminentlyFor(sID);
			}
			base.DeletePerminentlyFor(sID);
		}
		/// <summary>
		/// The null check lets this run on a container whose child list was never created.
		/// </summary>
		public override void DisposeFor(string sID)
		{
			lock(this)
			{
				if(_mnpHeader != null)				
					_mnpHeader.DisposeFor(GUID);				
			}
			if(_listManipulator != null)
			{
				foreach(MDataManipulator mnp in _listManipulator)
				{
					mnp.DisposeFor(sID);
				}
			}
			base.DisposeFor(sID);
		}
		public override void ActivateFor(string sID)
		{
			lock(this)
			{
				if(_mnpHeader != null)
					_mnpHeader.ActivateFor(GUID);
			}
			foreach(MDataManipulator mnp in _listManipulator)
			{
				mnp.ActivateFor(sID);
			}
			base.ActivateFor(sID);
		}
		#endregion
		#region IMAuroraData メンバ
		/// <summary>
		/// Joins the children's data lists in list order and skips children that return null.
		/// Returns null only when there are no children; children that all return null give an
		/// empty list.
		/// </summary>
		public override List<IMScaledLineReadable> ReelDatum
		{
			get
			{
				lock(this)
				{
					if(_listManipulator.Count < 1)
						return null;
					List<IMScaledLineReadable> listAll = new List<IMScaledLineReadable>();
					foreach(MDataManipulator mnp in _listManipulator)
					{
						List<IMScaledLineReadable> list;
						if((list = mnp.ReelDatum) != null)
							listAll.AddRange(list);
					}
					return listAll;
				}
			}
		}
		/// <summary>
		/// Follows the same rules as ReelDatum, for the data keys.
		/// </summary>
		public override List<string> ReelDataKeys
		{
			get
			{
				lock(this)
				{
					if(_listManipulator.Count < 1)
						return null;
					List<string> listAll = new List<string>();
					foreach(MDataManipulator mnp in _listManipulator)
					{
						List<string> list;
						if((list = mnp.ReelDataKeys) != null)
							listAll.AddRange(list);
					}
					return listAll;
				}
			}
		}
		/// <summary>
		/// Each child saves its own data into the same directory; the container has nothing of its
		/// own to save.
		/// </summary>
		public override void SaveReelDatums(string dirPath)
		{
			foreach(MDataManipulator mnp in _listManipulator)
				mnp.SaveReelDatums(dirPath);
		}
		#endregion
		#region IMAuroraData メンバ
		/// <summary>
		/// 登録IDを取得する。
		/// </summary>
		public override string[] GetRegisterIDs
		{
			// Collects only the children's IDs, not the container's own. Returns null when that
			// collection is empty.
			get
			{
				List<string> list = new List<string>();
				foreach(MDataManipulator mnp in _listManipulator)
				{
					string[] ss;
					if((ss = mnp.GetRegisterIDs) != null)
						list.AddRange(ss);
				}
				if(list.Count < 1)
					return null;
				string[] sID = new string[list.Count];
				{
					int i = 0;
					foreach(string s in list)
					{
						sID[i] = s;
						i++;
					}
					return sID;
				}
			}
		}
		/// <summary>
		/// 自身の登録IDを取得する。
		/// </summary>
		public override string[] GetSelfRegisterIDs
		{
			get
			{
				List<string> list = new List<string>();
				foreach(MDataManipulator mnp in _listManipulator)
				{
					string[] ss;
					if((ss = mnp.GetSelfRegisterIDs) != null)
						list.AddRange(ss);
				}
				if(list.Count < 1)
					return null;
				string[] sID = new string[list.Count];
				{
					int i = 0;
					foreach(string s in list)
					{
						sID[i] = s;
						i++;
					}
					return sID;
				}
			}
		}

		/// <summary>
		/// Concatenates every child's ID list in list order. An empty container yields an empty
		/// list, not null.
		/// </summary>
		public override List<string> GetMnpIDs
		{
			get
			{
				List<string> idList = new List<string>();
				foreach(MDataManipulator mnp in _listManipulator)
				{
					idList.AddRange(mnp.GetMnpIDs);
				}
				return idList;
			}
		}

		/// <summary>
		/// The smallest RegisterCount among the children, for example 3, 1 and 2 give 1. With no
		/// children it is 0.
		/// </summary>
		public override int RegisterCount
		{
			get
			{
				if(_listManipulator == null)
					return 0;
				if(_listManipulator.Count < 1)
					return 0;
				int ct = int.MaxValue;
				foreach(MDataManipulator mnp in _listManipulator)
				{
					if(ct > mnp.RegisterCount)
						ct = mnp.RegisterCount;
				}
				return ct;
			}
		}
		#endregion

		/// <summary>
		/// Grows or shrinks the placeholder so its bottom-right corner reaches the furthest
		/// headered child edge, measured at scale 1 and the data resolution. Children are not moved
		/// and the origin stays at 0,0. Example: a child at (10,20) sized 100x50 gives right 109
		/// and bottom 69, so the size becomes 110x70. Because right and bottom start at 0, the size
		/// is never below 1x1.
		/// </summary>
		public override Size FlattenBottomRight()
		{
			DeviceContextBase dcBase = new DeviceContextBase(new SizeF(1f, 1f), _dataResolution);
			// 最後の座標を獲得
			float left = 0f, top = 0f, right = 0f, bottom = 0f;
			RectangleF rcC = new RectangleF(left, top, ((IMLineReadable)_data).Size.Width, ((IMLineReadable)_data).Size.Height);
			right = 0;
			bottom = 0;
			foreach(MDataManipulator mnp in _listManipulator)
			{
				RectangleF rc = new RectangleF(mnp.GetLocationPX(dcBase), mnp.GetHeaderedDimensionPX(dcBase));
				right = Math.Max(right, rc.Right - 1);
				bottom = Math.Max(bottom, rc.Bottom - 1);
			}
			// スケールブして整数値を獲得
			((VirtualClassForScaledLineReadable)_data).Size = new Size((int)(right + 1), (int)(bottom + 1));
			return new Size(0, 0);
		}
		/// <summary>
		/// Moves every child vertically by the same amount so the highest headered top lands at 0,
		/// then sets the placeholder height to cover the lowest bottom. Width and horizontal
		/// positions are kept.
		/// </summary>
		public override Size FlattenHeight()
		{
			DeviceContextBase dcBase = new DeviceContextBase(new SizeF(1f, 1f), _dataResolution);
			// 最後の座標を獲得
			float left = 0f, top = 0f, right = 0f, bottom = 0f;
			RectangleF rcC = new RectangleF(left, top, ((IMLineReadable)_data).Size.Width, ((IMLineReadable)_data).Size.Height);
			right = 0;
			// The first pass starts top at 0, so only children above the origin move here. They
			// are shifted further up by that amount, and the second pass brings all of them back
			// down so the minimum becomes 0.
			top = bottom = 0;
			foreach(MDataManipulator mnp in _listManipulator)
			{
				RectangleF rc = new RectangleF(mnp.GetHeaderedLocationPX(dcBase), mnp.GetHeaderedDimensionPX(dcBase));
				top = Math.Min(top, rc.Top);
				bottom = Math.Max(bottom, rc.Bottom - 1);
			}
			PointF ptTopShift;
			{
				// 上のズレを直す
				ptTopShift = new PointF(0, top);
				foreach(MDataManipulator mnp in _listManipulator)
				{
					PointF pt = mnp.GetHeaderedLocationPX(dcBase);
					pt = new PointF(ptTopShift.X + pt.X, ptTopShift.Y + pt.Y);
					mnp.SetHeaderedLocationPX(pt, dcBase);
				}
			}
			// 上のズレを直して最後の座標を全部を獲得しなおす
			top = 2147483647;
			bottom = 0;
			foreach(MDataManipulator mnp in _listManipulator)
			{
				RectangleF rc = new RectangleF(mnp.GetHeaderedLocationPX(dcBase), mnp.GetHeaderedDimensionPX(dcBase));
				top = Math.Min(top, rc.Top);
				bottom = Math.Max(bottom, rc.Bottom - 1);
			}
			// 下にズレを開ける
			{
				ptTopShift = new PointF(0, -top);
				foreach(MDataManipulator mnp in _listManipulator)
				{
					PointF pt = mnp.GetHeaderedLocationPX(dcBase);
					pt = new PointF(ptTopShift.X + pt.X, ptTopShift.Y + pt.Y);
					mnp.SetHeaderedLocationPX(pt, dcBase);
				}
			}
			((VirtualClassForScaledLineReadable)_data).Size = new Size(((IMLineReadable)_data).Size.Width, (int)(ptTopShift.Y + bottom + 1));
			return new Size(0, 0);
		}
		/// <summary>
		/// Normalises children in both axes using plain (non-headered) bounds, so the top-left of
		/// the union moves to 0,0 and the placeholder size becomes the union's size. Relative child
		/// positions are kept.
		/// </summary>
		public override Size Flatten()
		{
			// With no children there are no bounds, and the container keeps its size.
			if(_listManipulator.Count == 0)
				return new Size(0, 0);
			DeviceContextBase dcBase = new DeviceContextBase(new SizeF(1f, 1f), _dataResolution);
			// 最後の座標を獲得
			float left = 0f, top = 0f, right = 0f, bottom = 0f;
			RectangleF rcC = new RectangleF(left, top, ((IMLineReadable)_data).Size.Width, ((IMLineReadable)_data).Size.Height);
			// The two passes work like FlattenHeight on both axes. Example: children at (-10,5)
			// sized 20x10 and at (30,40) sized 10x10. The first shift of (-10,0) gives (-20,5) and
			// (20,40). The second pass finds left -20, top 5, right 29, bottom 49. Shifting by
			// (20,-5) gives (0,0) and (40,35), and the size becomes 50x45.
			left = top = right = bottom = 0;
			foreach(MDataManipulator mnp in _listManipulator)
			{
				RectangleF rc = new RectangleF(mnp.GetLocationPX(dcBase), mnp.GetDimensionPX(dcBase));
				top = Math.Min(top, rc.Top);
				bottom = Math.Max(bottom, rc.Bottom - 1);
				left = Math.Min(left, rc.Left);
				right = Math.Max(right, rc.Right - 1);
			}
			PointF ptTopShift;
			{
				// 上のズレを直す
				ptTopShift = new PointF(left, top);
				foreach(MDataManipulator mnp in _listManipulator)
				{
					PointF pt = mnp.GetLocationPX(dcBase);
					pt = new PointF(ptTopShift.X + pt.X, ptTopShift.Y + pt.Y);
					mnp.SetLocationPX(pt, dcBase);
				}
			}
			// 上のズレを直して最後の座標を全部を獲得しなおす
			left = top = 2147483647;
			right = bottom = 0;
			foreach(MDataManipulator mnp in _listManipulator)
			{
				RectangleF rc = new RectangleF(mnp.GetLocationPX(dcBase), mnp.GetDimensionPX(dcBase));
				top = Math.Min(top, rc.Top);
				bottom = Math.Max(bottom, rc.Bottom - 1);
				left = Math.Min(left, rc.Left);
				right = Math.Max(right, rc.Right - 1);
			}
			// 左上にズレを開ける
			{
				ptTopShift = new PointF(-left, -top);
				foreach(MDataManipulator mnp in _listManipulator)
				{
					PointF pt = mnp.GetLocationPX(dcBase);
					pt = new PointF(ptTopShift.X + pt.X, ptTopShift.Y + pt.Y);
					mnp.SetLocationPX(pt, dcBase);
				}
			}
			((VirtualClassForScaledLineReadable)_data).Size = new Size((int)(ptTopShift.X + right + 1), (int)(ptTopShift.Y + bottom + 1));
			return new Size(0, 0);
		}

		/// <summary>
		/// AutoLocalize()した後に、その配置が指定した領域内に入るか
		/// </summary>
		/// <param name="spaceCM">AutoLocalize()で適用する余白</param>
		/// <returns></returns>
		public override bool AutoFurnish(SizeF spaceCM)
		{
			// Packs the children into the container's current width and returns true only when
			// every child was placed. The container is first made 50000 inches tall so height
			// never limits placement. Any child wider than the width minus one horizontal margin
			// ends the call early with the old size restored and false.
			SizeF szOld = PysicalDimensionsINCH;
			SizeF sz = szOld;
			PysicalDimensionsINCH = new SizeF(sz.Width, 50000);	// 適当な大きさ(5メートルとか?)
			RectangleF rc = new RectangleF(new PointF(0, 0), PysicalDimensionsINCH);
			Dictionary<MDataManipulator, bool> dicSize = new Dictionary<MDataManipulator, bool>();
			// MDataManipulatorの大きさのチェック
			foreach(MDataManipulator mnp in _listManipulator)
			{
				if(rc.Width < mnp.PysicalDimensionsINCH.Width + spaceCM.Width / 2.54f)
					{ PysicalDimensionsINCH = szOld; return false; }	// a job too wide leaves the layout as it was
				dicSize.Add(mnp, false);
			}
			// Margins arrive in centimetres and are converted to inches, the unit AutoLocalizer
			// and HeaderedDimensionINCH use.
			SizeF szSpace = new SizeF(spaceCM.Width / 2.54f, spaceCM.Height / 2.54f);	// インチに変換して使用。
			// MDataManipulatorを上から迷っていく
			RectangleF rcMain = rc;
			// Each pass continues in the region AutoLocalizer returned, which lies below what
			// earlier passes placed. There are at most as many passes as there are children.
			for(int i = 0; i < _listManipulator.Count; i++)
			{
				_callLevel = 0;
				rcMain = AutoLocalizer(dicSize, rcMain, szSpace, _dataDC);
				// trueなら成功
				bool bFinished = true;
				// フレアするか
				foreach(KeyValuePair<MDataManipulator, bool> kvp in dicSize)
				{
					if(!kvp.Value)
						bFinished = false;
				}
				// FlattenHeight pulls the placed children to the top and fits the height. Then 30
				// is added to the resulting height, which is never set below the height the
				// container had on entry.
				if(bFinished)
				{
					// 一つもはみ出る部分がない
					FlattenHeight();
					SizeF szOrg = PysicalDimensionsINCH;
					szOrg = new SizeF(szOrg.Width, szOrg.Height + 30);
					if(szOrg.Height < szOld.Height)
						PysicalDimensionsINCH = szOld;
					else
						PysicalDimensionsINCH = szOrg;
					return true;
				}
			}
			// When some child could not be placed, the same height adjustment runs and false is
			// returned.
			FlattenHeight();
			SizeF szFinal = PysicalDimensionsINCH;
			szFinal = new SizeF(szFinal.Width, szFinal.Height + 30);
			if(szFinal.Height < szOld.Height)
				PysicalDimensionsINCH = szOld;
			else
				PysicalDimensionsINCH = szFinal;
			return false;
		}

		/// <summary>
		/// 余白付きの自動配置を行う。
		/// </summary>
		/// <param name="dic">Image</param>
		/// <param name="rcMain">全体座標</param>
		/// <param name="space">余白</param>
		/// <returns>枠の残りの部分</returns>
		protected RectangleF AutoLocalizer(Dictionary<MDataManipulator, bool> dic, RectangleF rcMain, SizeF space, DeviceContextBase dc)
		{
			_callLevel++;
			SizeF szMain = rcMain.Size;
			// 余白対策
			szMain.Width -= space.Width * 2;
			szMain.Height -= space.Height * 1;
            MDataManipulator mnpUnprintedHeightest = null;
            mnpUnprintedHeightest = GetUnprintedHeightestKeyFor(dic, szMain, dc);
			if(mnpUnprintedHeightest != null)
			{
				dic[mnpUnprintedHeightest] = true;
				mnpUnprintedHeightest.HeaderedLocationINCH = new PointF(rcMain.Left + space.Width, rcMain.Top + space.Height);
				// Example: rcMain 40 wide at x 0, margin 0.5, and a placed child 10x8. The right
				// strip starts at x 10.5, is 29.5 wide and 8.5 tall. The bottom region starts 8.5
				// below rcMain's top, spans the full width and is 8.5 shorter.
				RectangleF rcRight = new RectangleF(rcMain.Left + space.Width + mnpUnprintedHeightest.HeaderedDimensionINCH.Width,
					rcMain.Top,
					rcMain.Width - space.Width - mnpUnprintedHeightest.HeaderedDimensionINCH.Width,
					mnpUnprintedHeightest.HeaderedDimensionINCH.Height + space.Height); // 非印刷オブジェクトの右側領域
				RectangleF rcBottom = new RectangleF(rcMain.Left, rcMain.Top + mnpUnprintedHeightest.HeaderedDimensionINCH.Height + space.Height,
					rcMain.Width,
					rcMain.Height - space.Height - mnpUnprintedHeightest.HeaderedDimensionINCH.Height); // 非印刷オブジェクトの下側領域


				// 残りの領域を右としてみて
				RectangleF rcRightRemain = AutoLocalizer(dic, rcRight, space, dc);
				// サイズが変わらなくなるまで繰り返す
				RectangleF rcTemp = rcRightRemain;
                // Keeps filling the right strip until a pass returns a region the same size as the
                // one it was given, meaning nothing more fitted. The loop body runs at most five
                // times the child count plus two times; for 2 children that is 12.
                int count = _listManipulator.Count * 5;
				do
				{
					rcRightRemain = rcTemp;
					rcTemp = AutoLocalizer(dic, rcRightRemain, space, dc);
				}while(count-- >= 0 && (rcRightRemain.Width != rcTemp.Width || rcRightRemain.Height != rcTemp.Height));
				_callLevel--;
				return rcBottom;
			}
			else
			{
				return rcMain;
			}
		}
		/// <summary>
		/// Among unplaced children whose headered size fits within szMain, picks the one with the
		/// greatest height. Ties keep the first one met, and a height of 0 never qualifies. Returns
		/// null when none fits.
		/// </summary>
		private MDataManipulator GetUnprintedHeightestKeyFor(Dictionary<MDataManipulator, bool> dic, SizeF szMain, DeviceContextBase dc)
		{
			SizeF szKeeped = SizeF.Empty;
			MDataManipulator mnp = null;
			foreach(KeyValuePair<MDataManipulator, bool> kvp in dic)
			{
				if(!kvp.Value)	// 印刷されていない
				{
					SizeF sz = kvp.Key.HeaderedDimensionINCH;
					if(sz.Width <= szMain.Width && sz.Height <= szMain.Height && sz.Height > szKeeped.Height)
					{
						mnp = kvp.Key;
						szKeeped = sz;
					}
				}
			}
			return mnp;
		}
		#region 切り抜き
		/// <summary>
		/// An empty crop rectangle throws MiracleException. When vertical, the crop's axes are
		/// swapped before the new size is taken from it.
		/// </summary>
		public override void SetCropAddPX(RectangleF value, DeviceContextBase dc)
		{
			RectangleF rc = new RectangleF(PointF.Empty, GetDimensionPX(dc));
			RectangleF cropRect = value;
			if(cropRect.IsEmpty)
				throw new MiracleException("Invalid cropRectangle", this.ToString() + "SetCropAddPX() param err!");
			RectangleF rcf = cropRect;
			if(!IsVertical)
			{
				if(IsReverseHorizontal)
					rcf.X = rc.Width - cropRect.X - cropRect.Width;
				if(IsReverseVertical)
					rcf.Y = rc.Height - cropRect.Y - cropRect.Height;
			}
			else
			{
				cropRect = new RectangleF(cropRect.Top, cropRect.Left, cropRect.Height, cropRect.Width);
				rcf = cropRect;
				if(IsReverseHorizontal)
					rcf.X = rc.Height - cropRect.Right;
				if(IsReverseVertical)
					rcf.Y = rc.Width - cropRect.Bottom;
			}
			// Children are moved by -value.X and -value.Y in a context that includes the container
			// scale. The new size is the crop's size.
			DeviceContextBase dcBase = new DeviceContextBase(new SizeF(dc._viewScale.Width * Scale.Width, dc._viewScale.Height * Scale.Height), dc._printResolution);
			// Each child is moved by the negated crop origin in a context scaled by the
			// container's scale. Example: a crop of (100,50,300,200) on a horizontal container
			// moves every child 100 left and 50 up and sets the size to 300x200.
			foreach(MDataManipulator mnp in _listManipulator)
			{
				PointF pt = mnp.GetLocationPX(dcBase);
				mnp.SetLocationPX(new PointF(pt.X - value.X, pt.Y - value.Y), dcBase);
			}
			SetDimensionPX(cropRect.Size, dc);
		}
		public override RectangleF GetCropAddPX(DeviceContextBase dc)
		{
			return base.GetCropAddPX(dc);
		}
		#endregion
		#region 親/子の派生メソッド
		public override bool Childable
		{
			get
			{
				return true;
			}
		}

		public override bool ChildHaveAnyChild
		{
			get
			{
				return _listManipulator.Count > 0;
			}
		}

		/// <summary>
		/// Returns a snapshot array in list order, or null for a null or empty list. Changing the
		/// array does not reorder the children.
		/// </summary>
		public override MDataManipulator[] Childs
		{
			get
			{
				if(_listManipulator == null)
					return null;
				if(_listManipulator.Count < 1)
					return null;
				MDataManipulator[] childs = new MDataManipulator[_listManipulator.Count];
				int i = 0;
				foreach(MDataManipulator mnp in _listManipulator)
				{
					childs[i++] = mnp;
				}
				return childs;
			}
		}
		/// <summary>
		/// Names in the same order as Childs; null when there are no children.
		/// </summary>
		public virtual string[] ChildNames
		{
			get
			{
				MDataManipulator[] childs = Childs;
				if(childs == null)
					return null;
				string[] childNames = new string[childs.Length];
				for(int i = 0; i < childNames.Length; i++)
				{
					childNames[i] = childs[i].Name;
				}
				return childNames;
			}
		}
		public override string[] ChildIDs
		{
			get
			{
				if(_listManipulator == null)
					return null;
				if(_listManipulator.Count < 1)
					return null;
				string[] childIDs = new string[_listManipulator.Count];
				int i = 0;
				foreach(MDataManipulator mnp in _listManipulator)
				{
					childIDs[i++] = mnp.GUID;
				}
				return childIDs;
			}
		}

		/// <summary>
		/// The largest of the base value and every child's value.
		/// </summary>
		public override int MaxRealDataChannelCount
		{
			get
			{
				int max = base.MaxRealDataChannelCount;
				if(_listManipulator == null)
					return max;
				if(_listManipulator.Count < 1)
					return max;
				foreach(MDataManipulator mnp in _listManipulator)
				{
					if(mnp.MaxRealDataChannelCount > max)
						max = mnp.MaxRealDataChannelCount;
				}
				return max;
			}
		}
		#endregion
		#region IMNamedColorrefs メンバ

		public override FileImageReader.NamedColorref[] _ExtNamedColorrefs
		{
			get
			{
				return _extNamedColorrefs;
			}
			// Stores the colours, then rebuilds the header through the HeaderAnchor setter so the
			// channel list in the header matches.
			set
			{
				_extNamedColorrefs = value;
				HeaderAnchor = _headerAnchor;
			}
		}

		public override string[] _ExtDescriptions
		{
			get
			{
				return _extDescriptions;
			}
			// Storing descriptions also rebuilds the header, because they form the header text and
			// decide whether channels are shown.
			set
			{
				_extDescriptions = value;
				HeaderAnchor = _headerAnchor;
			}
		}
		#endregion

		#region ***************ヘッダ***************
		/// <summary>
		/// Returns the stored static image when one is set. Otherwise it loads logo.tif from the
		/// application's startup folder, or returns null when that file does not exist.
		/// </summary>
		protected static Image _Logo
		{
			get
			{
				if(_logo != null)
					return _logo;
				if(!File.Exists(Application.StartupPath + "\\logo.tif"))
					return null;
				return Image.FromFile(Application.StartupPath + "\\logo.tif");
			}
		}
		protected static Image _LogoThin
		{
			get
			{
				if(_logoThin != null)
					return _logoThin;
				if(!File.Exists(Application.StartupPath + "\\logoThin.tif"))
					return null;
				return Image.FromFile(Application.StartupPath + "\\logoThin.tif");
			}
		}
		public HeaderAnchorOrientation HeaderAnchor
		{
			get
			{
				return _headerAnchor;
			}
			// Rebuilds the header for the new anchor. When the anchor actually changes, the
			// previous headered location is reapplied, so the top of header plus content stays
			// where it was and the content moves. Example: switching from None to Top moves the
			// content down by the header height. When the anchor is unchanged, the content stays
			// put even if the rebuilt header has a different height.
			set
			{
                HeaderAnchorOrientation haoOld;
				PointF ptHeaderdOld;
				lock(this)
				{
					// 2.ヘッダの場所を保存しておく
					haoOld = _headerAnchor;
					ptHeaderdOld = this.HeaderedLocationINCH;
					// 3.既存ヘッダ削除
					if(_mnpHeader != null)
					{
						_mnpHeader.DeletePerminentlyFor(GUID);
						_mnpHeader = null;
					}
					// 4.新規ヘッダ作成
					CreateHeader(value);
					// 1.値を変更しておく
					_headerAnchor = value;
					// 3.ヘッダの場所をもとに戻す
					if(haoOld != value)
						this.HeaderedLocationINCH = ptHeaderdOld;
				}
			}
		}
		/// <summary>
		/// Null is ignored. Otherwise the text is stored and the header rebuilt directly, without
		/// the location restore that the HeaderAnchor setter does.
		/// </summary>
		public override void AddExtraInfoToHeader(string s)
		{
			if(s == null)
				return;
			_headerExtraInfo = s;
			CreateHeader(_headerAnchor);
		}
		/// <summary>
		/// Mirrors this container's header image in place and asks every child to mirror its own
		/// header, so headers in the whole subtree are mirrored. The header's first data item must
		/// be an MSImage.
		/// </summary>
		public override void MirrorHeader()
		{
			lock(this)
			{
				if(_mnpHeader != null)
				{
					lock(_mnpHeader)
						(_mnpHeader.ReelDatum[0] as GarroDex.MSImage).Mirror();
				}
				if(_listManipulator == null)
					return;
				foreach(MDataManipulator mnp in _listManipulator)
				{
					mnp.MirrorHeader();
				}
			}
		}
		/// <summary>
		/// Mirrors the header image, adds a horizontal flip to the container itself, and has each
		/// direct child mirror its header. A null child list returns before the flip is added.
		/// </summary>
		public override void MirrorWithHeader()
		{
			lock(this)
			{
				if(_mnpHeader != null)
				{
					(_mnpHeader.ReelDatum[0] as GarroDex.MSImage).Mirror();
				}
				if(_listManipulator == null)
					return;
				FlipHorizontalAdd();
				foreach(MDataManipulator mnp in _listManipulator)
				{
					if(mnp != null)
						mnp.MirrorHeader();
				}
			}
		}
		private static Image _logo = null;
		private static Image _logoThin = null;
		/// <summary>
		/// When false, CreateHeader leaves the press, opacity and tramset fields of each header
		/// channel empty.
		/// </summary>
		public static bool VisibleChannelInfo
		{
			get
			{
				return _visibleChannelInfo;
			}
			set
			{
				_visibleChannelInfo = value;
			}
		}
		private static bool _visibleChannelInfo = true;
		/// <summary>
		/// Size factor of the printed header; the settings loader keeps it within 0.1 to 9.
		/// </summary>
		public static double HeaderScale
		{
			get
			{
				return _headerScale;
			}
			set
			{
				_headerScale = value;
			}
		}
		private static double _headerScale = 1.0;
		/// <summary>
		/// Replaces any existing header. None and Bottom leave no header. For Top and TopSmall it
		/// renders a header bitmap and wraps it as a manipulator at the header resolution. The
		/// physical size comes from the bitmap width and the fixed centimetre height.
		/// </summary>
		private void CreateHeader(HeaderAnchorOrientation hao)
		{
			lock(this)
			{
				if(_mnpHeader != null)
				{
					_mnpHeader.DeletePerminentlyFor(GUID);
					_mnpHeader = null;
				}
				if(hao == HeaderAnchorOrientation.None)
					return;
				if(hao == HeaderAnchorOrientation.Top || hao == HeaderAnchorOrientation.TopSmall)
				{
					Image MarkL = null;
					// Any exception while loading the logo is swallowed, and the header is built
					// without it.
					try
					{
						MarkL = _Logo;
					}catch{}
					string[] _strs = null;
					if(_ExtDescriptions != null)
					{
						// The text is the extra descriptions followed by Description, each
						// followed by two spaces. Example: {"A","B"} with description "C" gives "A
						// B  C  ".
						_strs = new string[_ExtDescriptions.Length + 1];
						_ExtDescriptions.CopyTo(_strs, 0);
					}
					else
						_strs = new string[1];
					_strs[_strs.Length - 1] = Description;
					string TT = string.Empty;
					for(int i = 0; i < _strs.Length; i++)
						TT += _strs[i] + "  ";
					Bitmap dhs = null;
					
					// Channel entries are built only when both extra descriptions and named
					// colours exist. Negative press or opacity values become empty strings.
					if(_ExtDescriptions != null)
					{
						ForHeader.RipHeader.Channels[] chs = null;
						if(_ExtNamedColorrefs != null)
						{
							chs = new ForHeader.RipHeader.Channels[_ExtNamedColorrefs.Length];
							for(int i = 0; i < chs.Length; i++)
							{
								chs[i].name = _ExtNamedColorrefs[i]._name;
								chs[i].RGB = Color.FromArgb((int)_ExtNamedColorrefs[i]._colorref);
								if(VisibleChannelInfo)
								{
									chs[i].Press = _ExtNamedColorrefs[i]._press >= 0 ? _ExtNamedColorrefs[i]._press.ToString() : "";
									chs[i].Opacity = _ExtNamedColorrefs[i]._opacity >= 0 ? _ExtNamedColorrefs[i]._opacity.ToString() : "";
									chs[i].Tramset = _ExtNamedColorrefs[i]._tramset;
								}
								else
								{
									chs[i].Press = "";
									chs[i].Opacity = "";
									chs[i].Tramset = "";
								}
							}
						}
						dhs = ForHeader.RipHeader.CreateHeader(MarkL, Name, TT, _headerExtraInfo, chs);
					}
					else
						dhs = ForHeader.RipHeader.CreateHeader(MarkL, Name, TT, _headerExtraInfo, null);
					MarkL = dhs;
					if(MarkL != null)
					{
						// The rendered bitmap is locked as 24-bit RGB and passed to SwapRedBlue in
						// place before the MSImage wraps it.
						System.Drawing.Imaging.BitmapData bdX1 = (MarkL as Bitmap).LockBits(new Rectangle(0, 0, MarkL.Width, MarkL.Height),
							System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
						unsafe
						{
							byte* bpsrc = (byte*)bdX1.Scan0;
							GarroDex.MiracleUtility.SwapRedBlue(bpsrc, bdX1.Stride, bdX1.Width, bdX1.Height);
						}
						(MarkL as Bitmap).UnlockBits(bdX1);
					}
					GarroDex.MSImage msi = new GarroDex.MSImage(MarkL);
					MDataManipulator mnpHeader = new MDataManipulator(msi, _szResoHeader, PointF.Empty);
					// Width in inches is bitmap pixels / (36 x factor x 2.54), and height is 4 /
					// (factor x 2.54). The factor is 1 for Top and 2.5 for TopSmall. Example: a
					// 2286-pixel bitmap gives 25 x 1.57 inches for Top and 10 x 0.63 for TopSmall.
					if(_ExtDescriptions != null)
					{
						SizeF Koushin = new SizeF(1f, 1f);
						if(hao == HeaderAnchorOrientation.TopSmall)
							Koushin = new SizeF(2.5f, 2.5f);
						mnpHeader.PysicalDimensionsINCH = new SizeF((float)dhs.Width / (_szResoHeader.Width * Koushin.Width * 2.54f),
							(float)_szCMHeader.Height / (Koushin.Height * 2.54f));
					}
					else
						mnpHeader.PysicalDimensionsINCH = new SizeF((float)dhs.Width / (_szResoHeader.Width * 2 * 2.54f),
							(float)_szCMHeader.Height / (5.08f));
					mnpHeader.PysicalDimensionsINCH = new SizeF(mnpHeader.PysicalDimensionsINCH.Width * (float)HeaderScale,
						mnpHeader.PysicalDimensionsINCH.Height * (float)HeaderScale);
					_mnpHeader = mnpHeader;
					return;
				}
			}
		}
		/// <summary>
		/// Lazily builds and activates a header when none exists, for example after deserialization
		/// or a clone. Any exception is logged, not thrown, so headered queries can run without a
		/// header.
		/// </summary>
		protected void AccordHeader()
		{
            try
            {
                lock (this)
                {
                    if (_mnpHeader == null)
                    {
                        CreateHeader(_headerAnchor);
                        if (_mnpHeader != null)
                        {
                            _mnpHeader.ActivateFor(GUID);
                        }
                    }
                }
            }
            catch(Exception e)
            {
                MiracleObject.AddLog("AccordHeader()->  " + e.Message);
            }
		}
		/// <summary>
		/// For Top and TopSmall, the headered location lies above the content by the header's pixel
		/// height at the context's print resolution and view scale. Example: a 0.5-inch header at
		/// 300 dpi and view scale 1 moves it up 150 px. Other anchors return the plain location.
		/// </summary>
		public override PointF GetHeaderedLocationPX( DeviceContextBase dc)
		{
			lock(this)
			{
				AccordHeader();
				PointF val = GetLocationPX(dc);
				if(_headerAnchor == HeaderAnchorOrientation.None)
                    return val;
				if(_headerAnchor == HeaderAnchorOrientation.Top || _headerAnchor == HeaderAnchorOrientation.TopSmall)
                    val.Y -= _mnpHeader.PysicalDimensionsINCH.Height * dc.PrintResolution.Height * dc._viewScale.Height;
				return val;
			}
		}
		/// <summary>
		/// Inverse of GetHeaderedLocationPX: it adds the header height back before setting the
		/// content location.
		/// </summary>
		public override void SetHeaderedLocationPX(PointF val, DeviceContextBase dc)
		{
			lock(this)
			{
				AccordHeader();
				PointF pt = GetLocationPX(dc);
				if( _headerAnchor == HeaderAnchorOrientation.None)
				{
					SetLocationPX(val, dc);
					return;
				}
				if(_headerAnchor == HeaderAnchorOrientation.Top || _headerAnchor == HeaderAnchorOrientation.TopSmall)
					val.Y += _mnpHeader.PysicalDimensionsINCH.Height * dc.PrintResolution.Height * dc._viewScale.Height;
				SetLocationPX(val, dc);
			}
		}
		/// <summary>
		/// Adds the header's pixel height, computed as in GetHeaderedLocationPX, to the content
		/// height for Top and TopSmall.
		/// </summary>
		public override SizeF GetHeaderedDimensionPX(DeviceContextBase dc)
		{
			lock(this)
			{
				AccordHeader();
				SizeF sz = GetDimensionPX(dc);
                if (_headerAnchor == HeaderAnchorOrientation.None)
                    return sz;
				if(_headerAnchor == HeaderAnchorOrientation.Top || _headerAnchor == HeaderAnchorOrientation.TopSmall)
					sz.Height += _mnpHeader.PysicalDimensionsINCH.Height * dc.PrintResolution.Height * dc._viewScale.Height;
				return sz;
			}
		}
		/// <summary>
		/// Same rule in inches: content height plus header height for Top and TopSmall.
		/// </summary>
		public override SizeF HeaderedDimensionINCH
		{
			get
			{
				lock(this)
				{
					AccordHeader();
					if(_headerAnchor == HeaderAnchorOrientation.None)
						return PysicalDimensionsINCH;
					if(_headerAnchor == HeaderAnchorOrientation.Top || _headerAnchor == HeaderAnchorOrientation.TopSmall)
						return new SizeF(PysicalDimensionsINCH.Width, PysicalDimensionsINCH.Height + _mnpHeader.PysicalDimensionsINCH.Height);
					return PysicalDimensionsINCH;
				}
			}
		}

		public override PointF HeaderedLocationINCH
		{
			get
			{
				lock(this)
				{
					AccordHeader();
					PointF pt = PysicalLocationINCH;
                    if (_headerAnchor == HeaderAnchorOrientation.None)
                        return pt;
					if(_headerAnchor == HeaderAnchorOrientation.Top || _headerAnchor == HeaderAnchorOrientation.TopSmall)
						pt.Y -= _mnpHeader.PysicalDimensionsINCH.Height;
					return pt;
				}
			}
			// Stores the content location one header height below the requested value for Top and
			// TopSmall, so reading the property back returns the same point.
			set
			{
				lock(this)
				{				
					AccordHeader();
					PysicalLocationINCH = value;
					if(_headerAnchor == HeaderAnchorOrientation.Top || _headerAnchor == HeaderAnchorOrientation.TopSmall)
					{
						PysicalLocationINCH = new PointF(value.X, value.Y + _mnpHeader.PysicalDimensionsINCH.Height);
					}
				}
			}
		}

		/// <summary>
		/// rcをpのデータにあてはめる際の座標の修正のためのメソッド。
		/// 印刷するときだけ使用が原則
		/// </summary>
		/// <param name="p">適用するデータ</param>
		/// <param name="stride">適用するデータのストライド</param>
		/// <param name="rc">対象とする範囲(PX単位。開始時のPX単位)</param>
		/// <param name="dcm">デバイスコンテキスト</param>
		/// <returns>読み込んだ行数</returns>
		protected unsafe int HeaderReadRegion(byte* p, uint stride, Rectangle rc, DeviceContext dcm)
		{
			// The Bottom anchor shifts the request up by the container height. The header is read
			// only when the request intersects it. The header height is returned either way, and 0
			// when there is no anchor or no header.
			lock(this)
			{
				if(HeaderAnchor == HeaderAnchorOrientation.None)
					// ヘッダがない
					return 0;
				if(_mnpHeader == null)
					// まだヘッダができていない
					return 0;
				MDataManipulator mnp = _mnpHeader;
				System.Drawing.RectangleF rcfHeader = new RectangleF(mnp.GetLocationPX(dcm), mnp.GetHeaderedDimensionPX(dcm));	// ヘッダ(下にも下駄がある可能性がある) の実PX座標
				Rectangle rcHeader = new Rectangle((int)rcfHeader.X, (int)rcfHeader.Y, (int)rcfHeader.Width, (int)rcfHeader.Height);
				if(_headerAnchor == HeaderAnchorOrientation.Bottom)
					rc.Y = (int)(rc.Y - GetDimensionPX(dcm).Height);
				{
					if(Rectangle.Intersect(rc, rcHeader).IsEmpty)
						return rcHeader.Height;
					else
					{
						// ヘッダ部分が該当
						_mnpHeader.ReadRegion(p, stride, rc, dcm);
						return rcHeader.Height;
					}
				}
			}
		}
		/// <summary>
		/// headerAnchorがTopの場合
		///     line-=headerの高さ
		///     x,count
		/// </summary>
		/// <param name="p"></param>
		/// <param name="line"></param>
		/// <param name="x"></param>
		/// <param name="count"></param>
		/// <param name="dcm"></param>
        /// <returns>読み込みに成功した行数(バイト表示)</returns>
		protected unsafe int HeaderReadLine(byte* p, uint line, uint x, uint count, DeviceContext dcm)
		{
			// Reads one header line without any range test and returns the header pixel height for
			// Top and TopSmall, otherwise 1. With no anchor or no header it returns 0.
			lock(this)
			{
				if(HeaderAnchor == HeaderAnchorOrientation.None)
					// ヘッダがない
					return 0;
				if(_mnpHeader == null)
					// まだヘッダができていない
					return 0;
				MDataManipulator mnp = _mnpHeader;
				System.Drawing.RectangleF rcfHeader = new RectangleF(mnp.GetLocationPX(dcm), mnp.GetHeaderedDimensionPX(dcm));	// ヘッダ(下にも下駄がある可能性がある) の実PX座標
				Rectangle rcHeader = new Rectangle((int)rcfHeader.X, (int)rcfHeader.Y, (int)rcfHeader.Width, (int)rcfHeader.Height);
				int ll = (int)line;
				if(_headerAnchor == HeaderAnchorOrientation.Bottom)
					ll = (int)(line - GetDimensionPX(dcm).Height);
				_mnpHeader.ReadLine(p, (uint)ll, x, count, dcm);
				int ret = 1;
				if(_headerAnchor == HeaderAnchorOrientation.Top || _headerAnchor == HeaderAnchorOrientation.TopSmall)
					ret = (int)rcHeader.Height;
				return ret;
			}
		}

        /// <summary>
        /// Reads one output line. The header line is read first, then each child that crosses the
        /// line writes its part at its own byte offset in p. The result is the byte width of the
        /// requested span from x to count inclusive, not a child's result. Example: x 10, count 109
        /// and a 3-byte pixel stride give 300. An invisible container, or a line ManipulateParams
        /// rejects, returns 0.
        /// </summary>
        public override unsafe int ReadLine(byte* p, uint line, uint x, uint count, DeviceContext dcm)
		{
			lock(this)
			{
				if(!_visible)
					// 見えない
					return 0;

				// Header があれば Header部分を印刷する
				if(_headerAnchor == HeaderAnchorOrientation.Top || _headerAnchor == HeaderAnchorOrientation.TopSmall)
				{
					int int1 = HeaderReadLine(p, line, x, count, dcm);
					line = (uint)((long)line - int1 - 1);
				}


				DeviceContextBase dcb = dcm.DCBase;
				if(!ManipulateParams(dcb, ref line, ref x, ref count))
					return 0;
				dcb = dcm.DCBase;
				// The context is scaled by the container's scale. dbc keeps that scaled context
				// unswapped and is handed to each child through dcm. The axis-swapped copy is used
				// only to work out child rectangles when the container is vertical.
				dcb._viewScale.Width *= Scale.Width;
				dcb._viewScale.Height *= Scale.Height;
				DeviceContextBase dbc = (DeviceContextBase)dcb.Clone();
				dcb._viewScale = IsVertical? new SizeF(dcb._viewScale.Height, dcb._viewScale.Width) : dcb._viewScale;
				dcb.PrintResolution = IsVertical? new SizeF(dcb.PrintResolution.Height, dcb.PrintResolution.Width) : dcb.PrintResolution;
				int ret = 0;
				int pxStrideInByte = dcm.PixelStride;
				int ti = 0;
				foreach(MDataManipulator mnp in _listManipulator)
				{

					// MDataManipulatorごとのライン表示
					RectangleF rcMnpF = RectangleF.Empty;
					rcMnpF = new RectangleF(mnp.GetHeaderedLocationPX(dcb), mnp.GetHeaderedDimensionPX(dcb));	// 自身のエリア (HeaderはすでにContainer。これ大丈夫か)
					Rectangle rcMnp = new Rectangle((int)rcMnpF.X, (int)rcMnpF.Y, (int)rcMnpF.Width, (int)rcMnpF.Height);
					float linet, xt, countt;
					if(!IsVertical)
					{
						{
							// A child is skipped when the line misses its rows or the span lies
							// fully outside its columns. xt and countt are then clamped into the
							// child's width.
							linet = line - rcMnp.Top;
							if(linet < 0 || linet >= rcMnp.Height)
								continue;
							xt = (int)x - rcMnp.Left;
							countt = (int)count - rcMnp.Left;
							if(IsReverseHorizontal)
							{
								if(countt < 0)
									continue;
								if(xt >= rcMnp.Width)
									continue;
							}
							else
							{
								if(countt < 0 || xt >= rcMnp.Width)
									continue;
							}
							if(xt < 0)
								xt = 0;
							if(xt >= rcMnp.Width)
								xt = rcMnp.Width - 1;
							if(countt < 0)
								countt = 0;
							if(countt > rcMnp.Width)
								countt = rcMnp.Width;
							// ti is the byte offset in p where the child's pixels start, never
							// negative. Example, not reversed: child left 50, crop left 0, x 10
							// and stride 3 give (50 - 0 - 10) x 3 = 120.
							if(!IsReverseHorizontal)
								ti = Math.Max(0, (int)(rcMnp.Left - (int)GetCropAddPX(dcb).Left - x)* pxStrideInByte);
							else
								ti = Math.Max(0, (int)((x + 1) - rcMnp.Width - rcMnp.Left) * pxStrideInByte);
						}
					}
					else
					{
						{
							// Vertical case: the line is tested against the child's columns and
							// the span against its rows, with the same skip and clamp steps.
							linet = (int)line - rcMnp.Left;
							if(linet < 0 || linet >= rcMnp.Width)
								continue;
							xt = (int)x - rcMnp.Top;
							countt = (int)count - rcMnp.Top;
							if(IsReverseVertical)
							{
								if(xt > rcMnp.Height)
									continue;
								if(countt < 0)
									continue;
							}
							else
							{
								if(countt < 0 || xt >= rcMnp.Height)
									continue;
							}
							if(xt < 0)
								xt = 0;
							if(xt >= rcMnp.Height)
								xt = rcMnp.Height - 1;
							if(countt < 0)
								countt = 0;
							if(countt >= rcMnp.Height)
								countt = rcMnp.Height - 1;
							if(!IsReverseVertical)
								ti = Math.Max(0, (int)((rcMnp.Top - x) - 1)* pxStrideInByte);
							else
								ti = Math.Max(0, (int)((x + 1) - rcMnp.Height - rcMnp.Top) * pxStrideInByte);
						}
					}
					// The unswapped scaled context is installed on dcm only for the child's read,
					// then the previous one is put back.
					DeviceContextBase dcBK = dcm.DCBase;
					dcm.DCBase = dbc;
					ti = mnp.ReadLine(p + ti, (uint)linet, (uint)xt, (uint)countt, IsVertical, dcm);
					dcm.DCBase = dcBK;
				}
				ti = ((int)(Math.Max(x, count) - Math.Min(x, count)) + 1) * pxStrideInByte;
				return ti;
			}
		}

        /// <summary>
        /// Reads a rectangle into p. Each child gets its intersection with the request, shifted
        /// into child coordinates, and writes where that intersection lies in the request:
        /// top*stride + left*pixelStride, both measured from the request's top-left.
        /// </summary>
        public override unsafe Size ReadRegion(byte* p, uint stride, RectangleF rcF, DeviceContext dcm)
		{
			// An empty request or an invisible container returns Size.Empty. Each child is read
			// only for the part of the request it overlaps. The result is the request size with
			// the width converted to bytes; for example, 100x40 with a 3-byte stride gives 300x40.
			lock(this)
			{
				if(RectangleF.Empty == rcF)
					return Size.Empty;
				if(!_visible)
					// 見えない
                    return Size.Empty;

				// Header があれば Header部分を印刷する
				if(_headerAnchor == HeaderAnchorOrientation.Top || _headerAnchor == HeaderAnchorOrientation.TopSmall)
				{
					// Reads the header part first and moves the request's top by the returned
					// header height before the children are read.
					int int1 = HeaderReadRegion(p, stride, GarroDex.RectangleUtility.RCFToRC(rcF), dcm);
					rcF.Y = rcF.Y + int1;
				}

				DeviceContextBase dcb = dcm.DCBase;
				// ManipulateRectangle may change the request or empty it, and an empty result ends
				// the read.
				rcF = ManipulateRectangle(dcb, rcF);
				if(RectangleF.Empty == rcF)
                    return Size.Empty;

				int pxStrideInByte = dcm.PixelStride;
				Size szReadTotal = Size.Empty;
				foreach(MDataManipulator mnp in _listManipulator)
				{
					// MDataManipulatorごとのライン表示
					RectangleF rcMnpF = RectangleF.Empty;
                    rcMnpF = new RectangleF(mnp.GetHeaderedLocationPX(dcb), mnp.GetHeaderedDimensionPX(dcb));	// 自身のエリア (HeaderはすでにContainer。これ大丈夫か)
					RectangleF rcReadRegion = RectangleF.Intersect(rcF, rcMnpF);
					if(!rcReadRegion.IsEmpty)
					{
						rcReadRegion.Offset(-rcMnpF.Left, -rcMnpF.Top);
						if(!rcReadRegion.IsEmpty)
						{
                            // Example: a request at (100,50) and a child whose intersection starts
                            // at (120,60) write from row 10 and byte 20 x pixel stride of p.
                            szReadTotal = mnp.ReadRegion((byte*)(p + (int)(rcMnpF.Top + rcReadRegion.Top - rcF.Top) * stride + (int)(rcMnpF.Left + rcReadRegion.Left - rcF.Left) * pxStrideInByte), stride,
                                rcReadRegion, dcm, _vertical);
						}
					}
				}
				Rectangle rcRead = RectangleUtility.RCFToRC(rcF);
                szReadTotal = rcRead.Size;
                szReadTotal.Width *= pxStrideInByte;
				return szReadTotal;
			}
		}
		#endregion

		/// <summary>
		/// Searches only the direct children and returns the first name match, or null.
		/// </summary>
		public MDataManipulator GetManipulatorFromName(string name)
		{
			foreach(MDataManipulator mnp in _listManipulator)
			{
				if(mnp.Name == name)
					return mnp;
			}
			return null;
		}
		/// <summary>
		/// Also requires the child's "Path" extra to be a string equal to path, so children with
		/// the same name can be told apart.
		/// </summary>
		public MDataManipulator GetManipulatorFromName(string name, string path)
		{
			foreach(MDataManipulator mnp in _listManipulator)
			{
				if(mnp.Name == name)
				{
					object ob = mnp.GetExtra("Path");
					if(ob != null && ob as string == path)
						return mnp;
				}
			}
			return null;
		}
	}
}
