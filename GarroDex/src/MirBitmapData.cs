/*
 * Holds a bitmap's pixels in unmanaged memory as contiguous rows of Stride bytes and copies them
 * to and from streams, caller buffers and rectangular regions. MBitmapData moves rows at the
 * stream's current position, and its Read parses a small header first. FixedBitmapData instead
 * seeks to a fixed byte offset before each load or save, so many tiles can share one file. The
 * buffer exists only between Create or LoadData and UnloadData, Dispose or the finalizer. The read
 * methods lock the instance and turn any failure into an empty result.
 */
using System;
using LanmeNia;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

namespace GarroDex
{
    [Serializable]
    public class MBitmapData : IDisposable, IMLineWritable, IMRegionReadable, IMLineReadable
    {
        /// <summary>
        /// Format version; Read accepts only 1.
        /// </summary>
        protected byte _version; // 1
        protected byte _pxStride;
        protected int _width;
        protected int _height;

        /// <summary>
        /// Start of the unmanaged pixel buffer, or IntPtr.Zero when nothing is loaded. It is not
        /// serialized, so a deserialized instance starts with no pixel data.
        /// </summary>
        [NonSerialized]
        protected IntPtr _ptr;

        [OnDeserialized()]
        internal void OnDeserializedMethod(StreamingContext context)
        {
        }

        public int PixelStride { get { return (int)_pxStride; } }
        /// <summary>
        /// Bytes per row. Rows are packed with no padding, so row r starts r*Stride bytes into the
        /// buffer.
        /// </summary>
        public int Stride { get { return PixelStride * _width; } }
        public virtual int Width
        {
            get { return _width; }
        }

        public virtual int Height
        {
            get { return _height; }
        }

        /// <summary>
        /// Only records the layout; no memory is allocated until Create or LoadData.
        /// </summary>
        public MBitmapData(byte pxstride, int w, int h)
        {
            _version = 1;
            _pxStride = pxstride;

            _width = w;
            _height = h;

            _ptr = IntPtr.Zero;
        }

        /// <summary>
        /// Frees the unmanaged buffer if the object was never disposed.
        /// </summary>
        ~MBitmapData()
        {
            Dispose();
        }

        public virtual void Dispose()
        {
            UnloadData();
        }

        public virtual void Read(string path)
        {
            if (!File.Exists(path))
                throw new MiracleException("Invalid param. ->(" + ToString() + "Create)");
            Stream st = File.OpenRead(path);
            Read(st);
        }

        /// <summary>
        /// Reads a header of version, pixel stride, width and height. It rejects any version other
        /// than 1, a negative height, or a buffer larger than int.MaxValue bytes. It then calls
        /// LoadData for the pixel rows, and FixedBitmapData's override seeks to its own offset
        /// first.
        /// </summary>
        public virtual void Read(Stream stream)
        {
            if (_ptr != IntPtr.Zero)
                MiracleObject.AddLog("MirBitmapData dispose yapılmadan yaratıldı");
            // Any earlier buffer is freed here, after being logged, so LoadData below does not
            // skip the load.
            Dispose();

            BinaryReader br = new BinaryReader(stream);
            _version = br.ReadByte();
            if (_version != 1)
                throw new MiracleException("MirBitmapData versiyon geçersiz.");

            _pxStride = br.ReadByte();
            _width = br.ReadByte();
            _height = br.ReadInt32();
            if (_height < 0 || (long)Stride * _height > int.MaxValue)
                throw new MiracleException("MirBitmapData boyut geçersiz.");

            LoadData(stream);
        }

        /// <summary>
        /// Frees any existing buffer, then allocates Stride*height bytes whose contents are not
        /// initialized. checked makes an overflowing size throw instead of wrapping.
        /// </summary>
        public virtual void Create()
        {
            if (_ptr != IntPtr.Zero)
                MiracleObject.AddLog("MirBitmapData dispose yapılmadan yaratıldı");
            Dispose();

            _ptr = Marshal.AllocHGlobal(checked(Stride * _height));
        }

        /// <summary>
        /// Opens the file, loads rows from its start and closes it; there is no header parsing,
        /// unlike Read.
        /// </summary>
        public virtual void LoadData(string path)
        {
            if (!File.Exists(path))
                throw new MiracleException(ToString() + "LoadData-> Dosyaya erişilemiyor");
            Stream st = File.OpenRead(path);
            LoadData(st);
            st.Close();
        }

        /// <summary>
        /// Returns at once if data is already resident, so a second call does not re-read.
        /// Otherwise it reads height rows of Stride bytes from the current position through one
        /// managed row buffer.
        /// </summary>
        public unsafe virtual void LoadData(Stream stream)
        {
            if (_ptr != IntPtr.Zero)
                return;

            _ptr = Marshal.AllocHGlobal(checked(Stride * _height));
            byte* p = (byte*)_ptr.ToPointer();
            byte[] buf = new byte[Stride];
            IntPtr ptrbuf;
            for (int p01 = 0; p01 < _height; p01++)
            {
                ReadRow(stream, buf);
                ptrbuf = new IntPtr(p);
                Marshal.Copy(buf, 0, ptrbuf, Stride);
                p += Stride;
            }
        }

        /// <summary>
        /// Stream.Read is allowed to return fewer bytes than asked for, so reading repeats until
        /// the row is full; a stream that ends first frees the data and throws.
        /// </summary>
        protected void ReadRow(Stream stream, byte[] buf)
        {
            int got = 0;
            while (got < Stride)
            {
                int n = stream.Read(buf, got, Stride - got);
                if (n <= 0)
                {
                    UnloadData();
                    throw new MiracleException(ToString() + "LoadData-> Dosya beklenenden kısa");
                }
                got += n;
            }
        }

        /// <summary>
        /// Can be called any number of times; resetting the pointer makes later reads and SaveData
        /// treat the data as absent.
        /// </summary>
        public virtual void UnloadData()
        {
            if (_ptr != IntPtr.Zero)
                Marshal.FreeHGlobal(_ptr);
            _ptr = IntPtr.Zero;
        }

        /// <summary>
        /// File.Create overwrites an existing file.
        /// </summary>
        public virtual void SaveData(string path)
        {
            if (_ptr == IntPtr.Zero)
                throw new MiracleException(ToString() + " yaratılmamış durumda (SaveData())");

            Stream st = File.Create(path);
            SaveData(st);
            st.Close();
        }

        /// <summary>
        /// Writes height rows of Stride bytes at the current position with no header, so LoadData
        /// can read the output back but Read cannot.
        /// </summary>
        public unsafe virtual void SaveData(Stream stream)
        {
            if (_ptr == IntPtr.Zero)
                throw new MiracleException(ToString() + " yaratılmamış durumda (SaveData())");

            byte* p = (byte*)_ptr.ToPointer();
            byte[] buf = new byte[Stride];
            for (int p01 = 0; p01 < _height; p01++)
            {
                Marshal.Copy(new IntPtr(p), buf, 0, Stride);
                stream.Write(buf, 0, Stride);
                p += Stride;
            }
        }

        /// <summary>
        /// fixed pins the array so its address holds during the copy; the array must have at least
        /// Stride bytes.
        /// </summary>
        public unsafe void WriteLine(byte[] buf, uint line)
        {
            fixed (byte* p = buf)
            {
                WriteLine(p, line);
            }
        }

        public unsafe void WriteLine(IntPtr ptr, uint line)
        {
            WriteLine((byte*)ptr.ToPointer(), line);
        }

        /// <summary>
        /// Replaces one whole row with Stride bytes from p. The row offset is computed in long so
        /// large images do not overflow before it is added to the pointer.
        /// </summary>
        public unsafe void WriteLine(byte* p, uint line)
        {
            if (_ptr == IntPtr.Zero)
                throw new MiracleException(ToString() + " yaratılmamış durumda (WriteLine())");
            // line is unsigned, so only the upper bound needs checking.
            if (line >= _height)
                throw new MiracleException(ToString() + " geçersiz line(" + line.ToString() + ") (WriteLine())");

            byte* ws = p;
            byte* el = (byte*)_ptr.ToPointer() + Stride * ((long)line);
            int len = Stride;
            MiracleUtility.MemCpy(el, ws, len);
        }

        public virtual System.Drawing.Size Size { get { return new System.Drawing.Size(_width, _height); } }

        #region MirLineReadable Members
        public unsafe virtual int ReadLine(IntPtr ptr, uint line, uint x1, uint x2, bool vert)
        {
            return ReadLine((byte*)ptr.ToPointer(), line, x1, x2, vert);
        }

        /// <summary>
        /// Copies an inclusive run of pixels from one row (vert false) or one column (vert true,
        /// where line is the column and x1, x2 are rows) into p. It returns the number of bytes
        /// written. If x1 is not below x2, the copy walks backward from x1. For example, x1=5 and
        /// x2=2 copy pixels 5, 4, 3 and 2, which is 4*PixelStride bytes, and x1==x2 yields one
        /// pixel. A missing buffer or any exception inside gives 0.
        /// </summary>
        public unsafe virtual int ReadLine(byte* p, uint line, uint x1, uint x2, bool vert)
        {
            lock (this)
            {
                try
                {
                    if (_ptr == IntPtr.Zero)
                        throw new MiracleException(ToString() + " yaratılmamış durumda (ReadLine())");

                    int ps = PixelStride, len;
                    if (!vert)
                    {
                        // Both ends are clamped to valid columns before the direction is chosen.
                        x1 = (uint)Math.Min(Math.Max(0, x1), _width - 1);
                        x2 = (uint)Math.Min(Math.Max(0, x2), _width - 1);

                        if (x1 < x2)
                        {
                            byte* cp = p;
                            byte* pp = ((byte*)_ptr.ToPointer()) + Stride * ((long)line) + (((long)x1) * PixelStride);
                            // Forward run: one block copy of x2-x1+1 pixels.
                            len = (int)((x2 - x1 + 1) * (long)PixelStride);
                            MiracleUtility.MemCpy(cp, pp, len);
                            return len;
                        }
                        else
                        {
                            byte* cp = p;
                            byte* pp = ((byte*)_ptr.ToPointer()) + Stride * ((long)line) + (((long)x1) * PixelStride);
                            len = (int)(x1 - x2) + 1;
                            // Reverse run: pixels are copied one at a time while the source
                            // pointer steps left.
                            for (int l = 0; l < len; l++)
                            {
                                for (int pl = 0; pl < ps; pl++)
                                    cp[pl] = pp[pl];

                                pp = pp - ps;
                                cp = cp + ps;
                            }
                            return (len) * ps;
                        }
                    }
                    else
                    {
                        // In column mode the ends are clamped to valid rows instead.
                        x1 = (uint)Math.Min(Math.Max(0, x1), _height - 1);
                        x2 = (uint)Math.Min(Math.Max(0, x2), _height - 1);
                        if (x1 < x2)
                        {
                            byte* cp = p;
                            // Starts at row x1, column line; each step below adds a full Stride to
                            // move down one row.
                            byte* pp = (byte*)_ptr.ToPointer() + Stride * x1 + PixelStride * line;
                            len = (int)(x2 - x1) + 1;
                            int stride = Stride;
                            for (int l = 0; l < len; l++)
                            {
                                for (int pl = 0; pl < ps; pl++)
                                    cp[pl] = pp[pl];

                                pp = pp + stride;
                                cp = cp + ps;
                            }
                            return len * ps;
                        }
                        else
                        {
                            byte* cp = p;
                            byte* pp = (byte*)_ptr.ToPointer() + Stride * x1 + PixelStride * line;
                            len = (int)(x1 - x2) + 1;
                            int stride = Stride;
                            for (int l = 0; l < len; l++)
                            {
                                for (int pl = 0; pl < ps; pl++)
                                    cp[pl] = pp[pl];

                                // Reverse column run: the source climbs one row per pixel.
                                pp = pp - stride;
                                cp = cp + ps;
                            }
                            return len * ps;
                        }
                    }
                }
                catch
                {
                    return 0;
                }
            }
        }

        public FileImageReader.PixelDescription PxDesc
        {
            get
            {
                throw new Exception("The method or operation is not implemented.");
            }
        }
        #endregion
        #region MirRegionReadable Members

        public unsafe virtual System.Drawing.Size ReadRegion(IntPtr ptr, uint dStide, System.Drawing.Rectangle rc, bool vert)
        {
            return ReadRegion((byte*)ptr.ToPointer(), dStide, rc, vert);
        }

        /// <summary>
        /// Clips rc to the bitmap bounds.
        /// </summary>
        private System.Drawing.Rectangle Intersect(System.Drawing.Rectangle rc)
        {
            return Intersect(rc, new System.Drawing.Rectangle(System.Drawing.Point.Empty, this.Size));
        }

        /// <summary>
        /// Rectangle.Intersect returns Rectangle.Empty when the two rectangles do not overlap.
        /// </summary>
        public static System.Drawing.Rectangle Intersect(System.Drawing.Rectangle rc1, System.Drawing.Rectangle rc2)
        {
            return System.Drawing.Rectangle.Intersect(rc1, rc2);
        }

        /// <summary>
        /// Turns a negative width or height positive by moving the origin, so X=10, Width=-4
        /// becomes X=6, Width=4.
        /// </summary>
        public static System.Drawing.Rectangle Normalise(System.Drawing.Rectangle rc)
        {
            System.Drawing.Rectangle rcResult = rc;

            if (rcResult.Width < 0)
            {
                rcResult.X += rcResult.Width;
                rcResult.Width *= -1;
            }

            if (rcResult.Height < 0)
            {
                rcResult.Y += rcResult.Height;
                rcResult.Height *= -1;
            }

            return rcResult;

        }

        /// <summary>
        /// Copies rc, clipped to the bitmap, into p, where dStride is the byte distance between
        /// destination rows. With vert false the region keeps its orientation and the result is
        /// (bytes per row, rows). With vert true it is transposed, each source column becoming a
        /// destination row, and the result is (bytes per destination row, columns). A null p or an
        /// all-zero rc returns empty at once, and a missing buffer or any exception returns
        /// Size.Empty.
        /// </summary>
        public unsafe virtual System.Drawing.Size ReadRegion(byte* p, uint dStride, System.Drawing.Rectangle rc, bool vert)
        {
            if (p == (byte*)0) return System.Drawing.Size.Empty;
            if (rc.IsEmpty) return System.Drawing.Size.Empty;

            lock (this)
            {
                try
                {
                    if (_ptr == IntPtr.Zero)
                        throw new MiracleException(ToString() + " yaratılmamış durumda (ReadLine())");

                    System.Drawing.Rectangle rcImg = new System.Drawing.Rectangle(System.Drawing.Point.Empty, this.Size);
                    // A rectangle with no overlap clips to zero size, so nothing is copied.
                    rc = Intersect(rc);

                    int ps = PixelStride;
                    int stride = Stride;
                    int x = rc.X;
                    int y = rc.Y;
                    int w = rc.Width;
                    int h = rc.Height;

                    int p01, p02;

                    if (!vert)
                    {
                        int len = w * ps;

                        if (w > 0)
                        {
                            if (h > 0)
                            {
                                // Each source row is one block copy of w*ps bytes. The destination
                                // advances by dStride, which must be at least that to keep rows
                                // apart.
                                byte* cp = p;
                                byte* pp = (byte*)_ptr.ToPointer() + stride * y + x * ps;
                                for (p01 = 0; p01 < h; p01++)
                                {
                                    MiracleUtility.MemCpy(cp, pp, len);

                                    cp = (byte*)cp + (int)dStride;
                                    pp = pp + stride;
                                }
                            }
                            else
                            {
                                byte* cp = (byte*)p + stride * h;
                                byte* pp = (byte*)_ptr.ToPointer() + stride * y + x * ps;

                                for (p01 = h; p01 < 0; p01++)
                                {
                                    cp = (byte*)cp - (int)dStride;
                                    MiracleUtility.MemCpy(cp, pp, len);

                                    pp = pp - stride;
                                }
                            }
                        }
                        else
                        {
                            if (h > 0)
                            {
                                byte* cp = p;
                                byte* pp = (byte*)_ptr.ToPointer() + stride * y + x * ps;
                                for (p01 = 0; p01 < h; p01++)
                                {
                                    for (p02 = w; p02 < 0; p02++)
                                    {
                                        for (int pl = 0; pl < ps; pl++)
                                            *(byte*)((byte*)cp + pl) = *(byte*)((byte*)pp + pl);

                                        pp = pp - PixelStride;
                                        cp = (byte*)cp + ps;
                                    }
                                }
                            }
                        }
                        return new System.Drawing.Size(len, rc.Height);
                    }
                    else
                    {
                        int len = h * ps;
                        byte* ps2 = (byte*)_ptr.ToPointer();
                        if (h > 0)
                        {
                            if (w > 0)
                            {
                                // Source column x+p01 is read top to bottom into destination row
                                // p01. For example, a region 3 wide and 2 high fills 3 destination
                                // rows of 2 pixels and returns (2*ps, 3).
                                for (p01 = 0; p01 < w; p01++)
                                {
                                    byte* cp = (byte*)p + (p01 * (long)dStride);
                                    byte* pp = ps2 + y * stride + ps * (x + p01);
                                    for (int p03 = 0; p03 < h; p03++)
                                    {
                                        for (int pl = 0; pl < ps; pl++)
                                            *(byte*)((byte*)cp + pl) = *(byte*)((byte*)pp + pl);

                                        pp = pp + stride;
                                        cp = cp + ps;
                                    }
                                }
                            }
                            else
                            {
                                for (p01 = w; p01 < 0; p01++)
                                {
                                    byte* cp = (byte*)p + ((p01 - w) * (long)dStride);
                                    byte* pp = ps2 + y * stride + ps * (x + p01 - w);
                                    for (int p03 = 0; p03 < h; p03++)
                                    {
                                        for (int pl = 0; pl < ps; pl++)
                                            *(byte*)((byte*)cp + pl) = *(byte*)((byte*)pp + pl);

                                        pp = pp + stride;
                                        cp = cp + ps;
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (w > 0)
                            {
                                for (p01 = 0; p01 < w; p01++)
                                {
                                    byte* cp = (byte*)p + (p01 * (long)dStride);
                                    byte* pp = ps2 + y * stride + ps * (x + p01);
                                    for (int p03 = h; p03 < 0; p03++)
                                    {
                                        for (int pl = 0; pl < ps; pl++)
                                            *(byte*)((byte*)cp + pl) = *(byte*)((byte*)pp + pl);

                                        pp = pp - stride;
                                        cp = cp + ps;
                                    }
                                }
                            }
                            else
                            {
                                for (p01 = w; p01 < 0; p01++)
                                {
                                    byte* cp = (byte*)p + ((p01 - w) * (long)dStride);
                                    byte* pp = ps2 + y * stride + ps * (x + p01 - w);
                                    for (int p03 = 0; p03 < h; p03++)
                                    {
                                        for (int pl = 0; pl < ps; pl++)
                                            *(byte*)((byte*)cp + pl) = *(byte*)((byte*)pp + pl);

                                        pp = pp - stride;
                                        cp = cp + ps;
                                    }
                                }
                            }
                        }

                        return new System.Drawing.Size(len, rc.Width);
                    }
                }

                catch
                {
                    return System.Drawing.Size.Empty;
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// A tile with a fixed place in a shared file: loading and saving seek to the same byte offset,
    /// then move rows as the base class does.
    /// </summary>
    [Serializable]
	public class FixedBitmapData : MBitmapData
	{
		/// <summary>
		/// Byte offset of this tile's rows in the file.
		/// </summary>
		protected long _streamSeek;

		public FixedBitmapData(byte pxstride,int w, int h,long streamSeek)
			: base(pxstride,w,h)
		{
			_version = 1;
			_pxStride = pxstride;

			_width  = w;
			_height = h;

			// The argument counts pixels, and multiplying by the pixel stride gives bytes. For
			// example, a slot starting 128*128=16384 pixels in, at 3 bytes per pixel, begins at
			// byte 49152.
			_streamSeek = streamSeek * PixelStride;
			_ptr = IntPtr.Zero;
		}

		~FixedBitmapData()
		{
			Dispose();
		}

		public override void Dispose()
		{
			UnloadData();
		}

		/// <summary>
		/// Returns early if already resident. Seeking first lets tiles be loaded in any order from
		/// one stream.
		/// </summary>
		public override unsafe void LoadData(Stream stream)
		{
			if(_ptr != IntPtr.Zero)
				return;

			_ptr = Marshal.AllocHGlobal(checked(Stride*_height));
			byte* p = (byte*)_ptr.ToPointer();
			byte[] buf = new byte[Stride];
			IntPtr ptrbuf;

			stream.Seek(_streamSeek,SeekOrigin.Begin);
			for(int p01=0;p01<_height;p01++)
			{
				ReadRow(stream,buf);
				ptrbuf = new IntPtr(p);
				Marshal.Copy(buf,0,ptrbuf,Stride);
				p += Stride;
			}
		}

		public override void UnloadData()
		{
			if(_ptr != IntPtr.Zero)
				Marshal.FreeHGlobal(_ptr);
			_ptr = IntPtr.Zero;
		}

		/// <summary>
		/// Logs and frees any existing buffer, then allocates a new, uninitialized one.
		/// </summary>
		public override void Create()
		{
			if(_ptr != IntPtr.Zero)
				MiracleObject.AddLog("FixedBitmapData dispose yapılmadan yaratıldı");
			Dispose();

			_ptr = Marshal.AllocHGlobal(checked(Stride*_height));
		}

		/// <summary>
		/// Seeks to the tile's offset and writes its rows there. On a FileStream, writing beyond
		/// the current end extends the file, so tiles can be saved in any order.
		/// </summary>
		public override unsafe void SaveData(Stream stream)
		{
			if(_ptr == IntPtr.Zero)
				throw new MiracleException(ToString()+" yaratılmamış durumda (SaveData())");

			byte* p = (byte*)_ptr.ToPointer();
			byte[] buf = new byte[Stride];

			stream.Seek(_streamSeek,SeekOrigin.Begin);
			for(int p01=0;p01<_height;p01++)
			{
				Marshal.Copy(new IntPtr(p),buf,0,Stride);
				stream.Write(buf,0,Stride);
				p += Stride;
			}
		}
	}
}
