using System;
using System.Text;
using Hit;
using System.ComponentModel;
using Hit.LCMS;

using System.Drawing;
using PropertyGridEx;
using LanmeNia;
using System.IO;
using System.Drawing.Design;
using GarroDex;
using System.Drawing.Imaging;
using System.Threading;
using System.Windows.Forms;
using System.Runtime.Serialization;


namespace Devices
{
	[Serializable]
	public class Device
	{

		// Members
		private Size _scale = new Size(1, 1);
		private bool _mirror;

		[NonSerialized]
		protected bool _costEstimate;

		[NonSerialized]
		protected StringBuilder _sbCost = new StringBuilder();
#if DEBUG
		protected string _ditherTablePath = Application.StartupPath +
			"\\Settings\\Tables\\hd-table2.tif";
#else
		protected string _ditherTablePath = System.Windows.Forms.Application.StartupPath +
			"\\Settings\\Tables\\hd-table2.tif";
#endif
		// Device Properties
		protected string _name = "Dummy Device";
		protected string _description = "It is virtual device";
		protected SizeF _ditherResolution = new SizeF(360, 360);
		private bool _isPcsLab = true;
		protected string _outProfilePath = String.Empty;
		protected int _inkLimit = 500;
		protected byte _lightColorPower = 20;
		protected byte _lightColorMaxUsage = 20;
		protected ushort _cmyCBalance = 100;
		protected ushort _cmyMBalance = 100;
		protected ushort _cmyYBalance = 100;
		protected int _cmyMIndexs = 1;
		protected int _cmyYIndexs = 2;
		protected int _cmyKIndexs = 3;
		private string _guid;

		protected MDataManipulator _mnpPrinting;
		protected int _outChannelStride;
		protected Size _szOut;
		protected DeviceContext _dc;
		private bool _isBitCount16;
		protected bool _useCMYForK;
		protected int _cmyCIndexs;
		public Device()
		{
			_guid = Guid.NewGuid().ToString();
		}

		#region Properties
		public virtual Size Scale { get { return _scale; } set { _scale = value; } }

		public MDataManipulator MnpPrinting
		{
			get { return _mnpPrinting; }
		}

		public string DitherTablePath
		{
			get { return _ditherTablePath; }
			set { _ditherTablePath = value; }
		}

		public virtual bool Mirror { get { return _mirror; } set { _mirror = value; } }

		public string CostEstimateStr
		{
			get { return _sbCost.ToString(); }
		}

		protected static void MirrorMnp(MDataManipulator mnp)
		{
			if (!(mnp is Hit.HIT))
			{
				return;
			}
			MDataManipulator[] childs = mnp.Childs;
			if (childs == null)
			{
				return;
			}
			foreach (MDataManipulator child in childs)
			{
				child.MirrorWithHeader();
			}
		}

		protected static void AddPrintInfo(MDataManipulator mnp, string s, bool mirror)
		{
			if (!(mnp is Hit.HIT))
			{
				return;
			}
			MDataManipulator[] childs = mnp.Childs;
			if (childs == null)
			{
				return;
			}
			foreach (MDataManipulator child in childs)
			{
				child.AddExtraInfoToHeader(s);
			}
			if (mirror)
			{
				MirrorMnp(mnp);
			}
		}

		public virtual string InfoProperties
		{
			get
			{
				string info = DateTime.Now.ToString();
				info = info + " / " + System.Windows.Forms.Application.ProductVersion;
				info = info + " / " + Name;
				return info;
			}
		}

		public virtual void PrintTestPage(BackgroundWorker worker, DoWorkEventArgs e)
		{
			throw new Exception("PrintTestPage() hazır değil!");
		}

		public virtual string GUID
		{
			get { return _guid; }
		}

		public virtual string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		public virtual string Description
		{
			get { return _description; }
			set { _description = value; }
		}
		public virtual uint DitherBitCount
		{
			get { return 1; }
		}
		public virtual SizeF DitherResolution
		{
			get { return _ditherResolution; }
			set { _ditherResolution = value; }
		}

		public virtual DeviceContext DeviceContext
		{
			get { return _dc; }
			set { _dc = value; }
		}
		[OnDeserialized]
		internal void OnDeserializedMethod(StreamingContext context)
		{
			_sbCost = new StringBuilder();
			if (_outProfilePath != null)
			{
				if (!File.Exists(_outProfilePath))
				{
					_outProfilePath = "";
					return;
				}
				SetOutProfilePath(_outProfilePath);
			}
		}

		public bool IsBitCount16
		{
			get
			{
				if (_dc != null)
				{
					_dc.IsBitCount16 = _isBitCount16;
				}
				return _isBitCount16;
			}
			set
			{
				_isBitCount16 = value;
				if (_dc != null)
				{
					_dc.IsBitCount16 = value;
				}
			}
		}

		protected virtual void SetOutProfilePath(string path)
		{
			uint oub;
			IntPtr i = LcmsWrapper.LoadProfile(path, out oub, IsBitCount16);
			_outProfilePath = path;
			if (_dc != null)
			{
				_dc.Dispose();
			}
			_dc = new DeviceContext(new SizeF(1, 1), new SizeF(72, 72), oub, i, _isBitCount16, IsPcsLab);
		}

		public virtual bool IsPcsLab
		{
			get { return _isPcsLab; }
			set { _isPcsLab = true; }
		}
		public virtual string OutProfilePath
		{
			get
			{
				return _outProfilePath;
			}
			set
			{
				if (value == String.Empty)
				{
					_outProfilePath = String.Empty;
					if (_dc != null)
					{
						_dc.Dispose();
						_dc = null;
					}
				}
				else
				{
					ColorantIndicesTable it = new ColorantIndicesTable();
					it.Create(value, MaxColorantCount);
					MiracleObject.AddLog("İndisTableDlg Create çağrıldı.");
					if (it.ShowDialog() == DialogResult.OK)
					{
						_table = it._Table16Bit;
						_tableDarkLight = it._TableDarkLight16Bit;
						_cartidges = it._Cartidges;
						EffectTokenMain = it._EffectTokenMain;
						EffectTokenDarkLight = it._EffectTokenDarkLight;

						_outProfilePath = value;
						if (_dc != null)
						{
							_dc.Dispose();
						}
						_dc = new DeviceContext(new SizeF(1, 1), new SizeF(72, 72), it._CmsPxType, it._Profile, _isBitCount16, IsPcsLab);
					}
				}

			}
		}

		public virtual string ChannelOrder
		{
			get
			{
				return "***";
			}
			set
			{
				ColorantIndicesTable it = new ColorantIndicesTable();
				it.Create(_dc.CMSPeinterPXType, _cartidges, MaxColorantCount);
				MiracleObject.AddLog("İndisTableDlg Create çağrıldı.");
				it._EffectTokenDarkLight = EffectTokenDarkLight;
				it._EffectTokenMain = EffectTokenMain;
				if (it.ShowDialog() == DialogResult.OK)
				{
					_table = it._Table16Bit;
					_tableDarkLight = it._TableDarkLight16Bit;
					_cartidges = it._Cartidges;
					EffectTokenMain = it._EffectTokenMain;
					EffectTokenDarkLight = it._EffectTokenDarkLight;
				}
			}
		}
		protected ushort[][] _table;
		protected ushort[][] _tableDarkLight;

		protected MirPaint.Effects.EffectConfigToken _effectTokenMain;
		protected MirPaint.Effects.EffectConfigToken _effectTokenDarkLight;

		protected MirPaint.Effects.EffectConfigToken EffectTokenMain
		{
			get { return _effectTokenMain; }
			set
			{
				_effectTokenMain = value;
			}
		}
		public MirPaint.Effects.EffectConfigToken EffectTokenDarkLight
		{
			get { return _effectTokenDarkLight; }
			set
			{
				_effectTokenDarkLight = value;
			}
		}

		protected ColorantIndicesTable.CartidgeArray _cartidges;
		public ColorantIndicesTable.CartidgeArray Cartidges
		{
			get { return _cartidges; }
			set { _cartidges = value; }
		}

		[NonSerialized]
		private static Size _brightnessEffect = Size.Empty;

		[NonSerialized]
		protected static byte[] _tableBrightEffect = null;
		public static Size BrightnessEffect
		{
			get
			{
				return _brightnessEffect;
			}
			set
			{
				if (value.Width < 0) value.Width = 0;
				if (value.Height < 0) value.Height = 0;
				if (value.Width > 100) value.Width = 100;
				if (value.Height > 100) value.Height = 100;

				_brightnessEffect = value;
				if (value.Height == 0)
				{
					_tableBrightEffect = null;
					return;
				}
				int m = (value.Width * 255) / 100;
				int dt = 255 - m;
				double gama = (value.Height / 100.0) + 1.0;
				_tableBrightEffect = new byte[256];
				for (int i = 0; i < m; i++)
				{
					_tableBrightEffect[i] = (byte)(m * Math.Pow(i, gama) / Math.Pow(m, gama));
				}

				for (int i = m; i <= 255; i++)
				{
					_tableBrightEffect[i] = (byte)(255 - (byte)(dt * Math.Pow(255 - i, gama) / Math.Pow(dt, gama)));
				}
			}
		}



		#endregion

		#region Printing Functions
		protected virtual unsafe void LinePowerer(byte* psd, int[] powers, int chCount, int width)
		{
			fixed (int* pp = powers)
			{
				LinePowerer(psd, pp, chCount, width);
			}
		}

		protected virtual unsafe void LinePowerer(byte* psd, int* powers, int chCount, int width)
		{
			byte* ps = psd;
			for (int i = 0; i < chCount; i++)
			{
				ps = psd;
				for (int p = 0; p < width; p++)
				{
					ps[i] = (byte)((ps[i] * powers[i]) / 100);
					ps += chCount;
				}
			}
		}

		protected virtual unsafe void LinePowerer(ushort* psd, int[] powers, int chCount, int width)
		{
			fixed (int* pp = powers)
			{
				LinePowerer(psd, pp, chCount, width);
			}
		}

		protected virtual unsafe void LinePowerer(ushort* psd, int* powers, int chCount, int width)
		{
			ushort* ps = psd;
			for (int i = 0; i < chCount; i++)
			{
				ps = psd;
				for (int p = 0; p < width; p++)
				{
					ps[i] = (ushort)((ps[i] * powers[i]) / 100);
					ps += chCount;
				}
			}
		}


		protected virtual unsafe void LineTabeler(ushort* pd, byte* ps, int byteCount)
		{
			throw new Exception("boş fonk");
		}

		protected virtual unsafe void LineDarkLightTabler(
			ushort* pd, ushort* ps, int prfChCount, int chCount, int subChNo, int w)
		{
			throw new Exception("boş fonk");
		}

		protected virtual unsafe void LineMux(
			ushort* pd, ushort* ps, int prfChCount, int chCount, int subChNo, int w)
		{
			for (int x = 0; x < w; x++)
			{
				for (int j = 0; j < prfChCount; j++)
				{
					pd[x * chCount + j] = ps[x * prfChCount + j];
				}
			}

			for (int x = 0; x < w; x++)
			{
				ushort val = (ushort)(ps[x * prfChCount + subChNo] >> 2);
				pd[x * chCount + subChNo] = (ushort)(((x & 1) * val));
				pd[x * chCount + prfChCount + subChNo] = (ushort)((((x + 1) & 1) * val));
			}
		}
		protected virtual unsafe void LineForce(
			ushort* pd, ushort* ps, int prfChCount, int chCount, int subChNo, int w)
		{
			for (int x = 0; x < w; x++)
			{
				for (int j = 0; j < prfChCount; j++)
				{
					pd[x * chCount + j] = ps[x * prfChCount + j];
				}
			}

			for (int x = 0; x < w; x++)
			{
				ushort val = (ushort)(ps[x * prfChCount + subChNo] >> 2);
				pd[x * chCount + subChNo] = ((ushort)(val));
				pd[x * chCount + prfChCount + subChNo] = (ushort)((val));
			}
		}


		protected virtual unsafe void LineInkLimiter(
			byte* p, int channelCount, int width)
		{
			for (int x = 0; x < width; x++)
			{
				int val = 1; // sıfıra bölmemek için
				for (int i = 0; i < channelCount; i++)
				{
					val += p[i];
				}

				if (val > _inkLimit)
				{
					for (int i = 0; i < channelCount; i++)
					{
						p[i] = (byte)((p[i] * _inkLimit) / val);
					}
				}
				p += channelCount;
			}
		}
		#endregion

		#region Configure device
		public enum PropertyGridLoadType
		{
			SendPrint,
			PhsicalDevice,
			CreateProfile,
		}

		public enum Direction
		{
			UniDirection,
			BiDirection,
		}

		public virtual void LoadPropertyGrid(
			PropertyGridEx.PropertyGridEx pgEx
			, PropertyGridLoadType loadType
			, bool readOnly)
		{
			if (pgEx == null)
			{
				throw new MiracleException("Internal err!", "Device.LoadProp() pgEx == null!");
			}
			switch (loadType)
			{
				case PropertyGridLoadType.SendPrint:
					LoadPropertiesForSendJob(pgEx, readOnly);
					break;
				case PropertyGridLoadType.PhsicalDevice:
					LoadPropertiesForPysicalDevice(pgEx, readOnly);
					break;
				case PropertyGridLoadType.CreateProfile:
					break;
				default:
					break;
			}
		}

		protected virtual void LoadPropertiesForSendJob(
			PropertyGridEx.PropertyGridEx pgEx, bool readOnly)
		{ }
		protected virtual void LoadPropertiesForPysicalDevice(
			PropertyGridEx.PropertyGridEx pgEx, bool readOnly)
		{ }

		public virtual DialogResult ShowPropertyDialog(PropertyGridLoadType loadType)
		{
			throw new MiracleException("Internal err!", "Device.ShowPropertyDialog() sanal!");
		}

		public virtual void IsParamsOK(PropertyGridLoadType loadType)
		{
			throw new MiracleException("Internal err!", "Device.IsParamOK() sanal!");
		}

		#endregion

		#region print funcs
		[NonSerialized]
		protected int _lastPrintedLine;
		public virtual int LastPrintedLine
		{
			get { return _lastPrintedLine; }
		}

		protected virtual void CloseDevice()
		{
			throw new MiracleException("Not implamented function");
		}

		protected virtual void ConnectToDevice()
		{
			throw new MiracleException("Not implamented function");
		}

		protected virtual void PrintHeader(MDataManipulator mnp)
		{
			throw new MiracleException("Not implamented function");
		}

		protected virtual void PrintFooter()
		{
			throw new MiracleException("Not implamented function");
		}

		public enum DitherMode
		{
			Table,
			Composite
		}
		protected DitherMode _ditherMode;
		public DitherMode _DitherMode
		{
			get { return _ditherMode; }
			set
			{
				if (value == DitherMode.Table)
				{
#if DEBUG
					_ditherTablePath = Application.StartupPath
							+ "\\Settings\\Tables\\"
							+ "hd-table2.tif";
#else
					_ditherTablePath = Application.StartupPath
							+ "\\Settings\\Tables\\"
							+ "hd-table2.tif";
#endif
				}
				else
				{
#if DEBUG
					_ditherTablePath = Application.StartupPath
							+ "\\Settings\\Tables\\"
							+ "hd-table2.tif";
#else
					_ditherTablePath = System.Windows.Forms.Application.StartupPath
							+ "\\Settings\\Tables\\"
							+ "hd-table2.tif";
#endif
				}
				_ditherMode = value;
			}
		}

		protected virtual unsafe void PrintData(MDataManipulator mnp
			, BackgroundWorker worker
			, DoWorkEventArgs e)
		{
			mnp._IntendType = DeviceContext.IntendType.Picture;
			SizeF szf = mnp.GetDimensionPX(DeviceContext);
			Size cmSzPx = new Size((int)szf.Width, (int)szf.Height);
			_outChannelStride = MiracleUtility.WidthBytes((int)(_szOut.Width * DitherBitCount));

			int pwCM = cmSzPx.Width;
			int dcCount = _dc.ChannelCount;
			int lineStride = _dc.PixelStride * pwCM;
			byte[] buffer = new byte[lineStride * 2 + 1000];
			ushort[] buffer16 = new ushort[lineStride * 2 + 1000];
			ushort[] buffer16PowInk = new ushort[lineStride * 2 + 1000];
			int percent = 0, oldPercent = 0;
			fixed (byte* p3 = buffer)
			{
				fixed (ushort* p4 = buffer16, p5 = buffer16PowInk)
				{
					int lastCheckedLine = 0;
					int ch = cmSzPx.Height;

					for (int y = 0; y < ch; y++)
					{
						// clear it
						MiracleUtility.MemSet(p3, 0, lineStride);
						// read it
						mnp.ReadLine(p3, (uint)y, 0, (uint)pwCM, _dc);
						LineInkLimiter(p3, _dc.ChannelCount, cmSzPx.Width);
						LineTabeler(p4, p3, lineStride);
						MiracleUtility.MemCpy((byte*)p5, (byte*)p4, dcCount * cmSzPx.Width * sizeof(ushort));

						for (byte kk = 0; kk < MaxColorantCount; kk++)
						{
						}
						// check it
						if (y - lastCheckedLine > ch / 200)
						{
							lastCheckedLine = y;
							if (worker != null)
							{
								if (worker.CancellationPending)
								{
									e.Cancel = true;
									break;
								}
								percent = (int)(((float)y / ch) * 100);
								if (percent > oldPercent)
								{
									oldPercent = percent;
									worker.ReportProgress(percent);
									Thread.Sleep(10);
								}
							}
						}
					}
				}
			}
		}


		public virtual Size DeviceSizeSpecific(Size sz)
		{
			return sz;
		}


		public virtual object CostEstimate(object mnpOb, BackgroundWorker worker, DoWorkEventArgs e)
		{
			throw new MiracleException("Bu device CostEstimate i desteklemez.");
		}


		protected byte[] _buffer;

		protected bool _isBusy = false;

		public bool IsBusy
		{
			get { return _isBusy; }
		}

		public virtual object Print(object mnpOb
			, BackgroundWorker worker
			, DoWorkEventArgs e)
		{
			if (mnpOb == null)
			{
				throw new MiracleException("Internal error!", ToString() + ".Print manipulator is null!");
			}
			if (_dc == null)
			{
				throw new MiracleException("Internal error!", ToString() + ".Print() dc is null!");
			}

			MDataManipulator mnp = (MDataManipulator)mnpOb;

			Size sz;
			// The job is mirrored in place for the print and mirrored back after it, so a re-print
			// of the same job is mirrored too. A footer or close that fails after the data was sent
			// fails the print.
			bool mirrored = false;
			Exception endError = null;
			lock (this)
			{
				try
				{
					if (IsBusy)
					{
						throw new MiracleException("Device is busy");
					}
					_isBusy = true;
					_mnpPrinting = mnp;
					_dc.PrintResolution = mnp.ScaledResolution;

					SizeF dcRes = DeviceContext.PrintResolution;
					if (dcRes.Width > DitherResolution.Width) dcRes.Width = DitherResolution.Width;
					if (dcRes.Height > DitherResolution.Height) dcRes.Height = DitherResolution.Height;
					_dc.PrintResolution = dcRes;

					SizeF szf = mnp.GetDimensionPX(DeviceContext);
					Size cmSzPx = new Size((int)szf.Width, (int)szf.Height);

					SizeF szF = new SizeF(
						((float)cmSzPx.Width * DitherResolution.Width) / DeviceContext.PrintResolution.Width,
						((float)cmSzPx.Height * DitherResolution.Height) / DeviceContext.PrintResolution.Height);

					sz = new Size((int)szF.Width, (int)szF.Height);
					sz = DeviceSizeSpecific(sz);
					_szOut = sz;
					AddPrintInfo(mnp, InfoProperties, Mirror);
					mirrored = Mirror;
					_outChannelStride = MiracleUtility.WidthBytes((int)(sz.Width * DitherBitCount));
					_buffer = new byte[_outChannelStride * MaxColorantCount * 2];

					ConnectToDevice();
					PrintHeader(mnp);
					PrintData(mnp
						, worker
						, e);
				}
				catch (Exception ex)
				{
					try
					{
						this.PrintFooter();
					}
					catch { }
					try
					{
						this.CloseDevice();
					}
					catch { }

					_mnpPrinting = null;
					_isBusy = false;
					throw ex;

				}
				finally
				{
					try
					{
						this.PrintFooter();
					}
					catch (Exception ex) { endError = ex; }
					try
					{
						this.CloseDevice();
					}
					catch (Exception ex) { if (endError == null) endError = ex; }
					if (mirrored)
						MirrorMnp(mnp);


					_mnpPrinting = null;
					_isBusy = false;
				}
			}
			if (endError != null)
				throw endError;

			return true;
		}

		protected virtual void WriteDitheredLine(
			byte[] p
		 )
		{
			throw new MiracleException("Not implamented function!");
		}

		protected virtual void WriteDitheredLineNatural(
			byte[] p
		 )
		{
			throw new MiracleException("Not implamented function!");
		}

		public virtual int MaxColorantCount
		{
			get
			{
				throw new MiracleException("Internal Error!", "MaxColorantCount() direct sanal Device dan Çağrıldı!");

			}
		}

		protected virtual void PrintDataCartidge(
			MDataManipulator mnp)
		{
			throw new Exception("Koda Bak!!!!!!");
		}
		protected virtual void PrintDataGrayNatural(MDataManipulator mnp,
			float[] usages)
		{
			throw new Exception("Koda Bak!!!!!!");
		}


		public virtual void PrintCartidge(
			MDataManipulator mnp)
		{
			if (mnp == null)
			{
				throw new MiracleException("Internal error!", ToString() + ".Print manipulator is null!");
			}
			DeviceContext = new DeviceContext(new SizeF(1, 1)
				, mnp.ScaledResolution
				, LcmsWrapper.CmyChannelCountToLcmsType((uint)MaxColorantCount, _isBitCount16)
				, IntPtr.Zero
				, false, IsPcsLab);

			lock (this)
			{
				try
				{
					_isBusy = true;
					_mnpPrinting = mnp;

					SizeF szf = mnp.GetDimensionPX(DeviceContext);
					Size cmSzPx = new Size((int)szf.Width, (int)szf.Height);
					SizeF szF = new SizeF(
						((float)cmSzPx.Width * DitherResolution.Width) / DeviceContext.PrintResolution.Width,
						((float)cmSzPx.Height * DitherResolution.Height) / DeviceContext.PrintResolution.Height);

					Size sz = new Size((int)szF.Width, (int)szF.Height);

					_szOut = sz;
					_outChannelStride = MiracleUtility.WidthBytes((int)(sz.Width * DitherBitCount));
					_buffer = new byte[_outChannelStride * _dc.PixelStride * 2];

					ConnectToDevice();
					PrintHeader(mnp);
					PrintDataCartidge(mnp);
					PrintFooter();
					CloseDevice();

				}
				finally { _isBusy = false; }
			}
		}

		public virtual void PrintNatural(MDataManipulator mnp, float[] useInts)
		{
			if (mnp == null || useInts == null)
			{
				throw new MiracleException("Internal error!", ToString() + ".PrintNatural manipulator or uses is null!");
			}
			if (_dc == null)
			{
				throw new MiracleException("Internal error!", ToString() + ".Print() dc is null!");
			}

			lock (this)
			{
				try
				{
					_isBusy = true;
					_mnpPrinting = mnp;

					DeviceContext = new DeviceContext(new SizeF(1, 1)
						, mnp.ScaledResolution
						, LcmsWrapper.CmyChannelCountToLcmsType((uint)MaxColorantCount, _isBitCount16)
						, IntPtr.Zero
						, _isBitCount16
						, IsPcsLab);
					Size sz;

					SizeF szf = mnp.GetDimensionPX(DeviceContext);
					Size cmSzPx = new Size((int)szf.Width, (int)szf.Height);
					SizeF szF = new SizeF(
						((float)cmSzPx.Width * DitherResolution.Width) / DeviceContext.PrintResolution.Width,
						((float)cmSzPx.Height * DitherResolution.Height) / DeviceContext.PrintResolution.Height);

					sz = new Size((int)szF.Width, (int)szF.Height);


					_szOut = sz;
					_outChannelStride = MiracleUtility.WidthBytes((int)(sz.Width * DitherBitCount));
					_buffer = new byte[_outChannelStride * useInts.Length * 2];

					ConnectToDevice();
					PrintHeader(mnp);
					PrintDataGrayNatural(mnp, useInts);
					PrintFooter();
					CloseDevice();
				}
				finally { _isBusy = false; }
			}
		}


		public virtual void PrintCombinedPage(
			Size szCM, int[] is1, int[] is2, byte[] maxs1, byte[] maxs2)
		{
			if (szCM.IsEmpty || szCM.Width < 1 || szCM.Height < 1)
			{
				throw new MiracleException("Internal error!", ToString() + ".PrintCombinedPage(), szCM param geçersiz!");
			}
			if (is1 == null || is2 == null || maxs1 == null || maxs2 == null ||
				is1.Length != is2.Length || is1.Length != maxs1.Length || is1.Length != maxs2.Length)
			{
				throw new MiracleException("Internal error!", ToString() + ".PrintCombinedPage(), param geçersiz!");
			}

			MDataManipulator mnpInk = GetCombinedMnp(
				szCM,
				SizeF.Empty,
				new SizeF(72, 72),
				is1, is2, maxs1, maxs2);
			if (mnpInk == null)
			{
				throw new MiracleException("Internal error!", "InkMnp yaratılamadı!");
			}
			mnpInk.RegisterFor("");

			PrintCartidge(mnpInk);
			mnpInk.DeletePerminentlyFor("");

		}

		protected unsafe MDataManipulator GetCombinedMnp(
			SizeF partSzCM,
			SizeF spaceSzCM,
			SizeF reso,
			int[] is1, int[] is2, byte[] maxs1, byte[] maxs2)
		{
			if (partSzCM.IsEmpty || partSzCM.Width < 1 || partSzCM.Height < 1)
			{
				throw new MiracleException("Internal error!", ToString() + ".GetCombinedMnp(), szCM param geçersiz!");
			}
			if (is1 == null || is2 == null || maxs1 == null || maxs2 == null ||
				is1.Length != is2.Length || is1.Length != maxs1.Length || is1.Length != maxs2.Length)
			{
				throw new MiracleException("Internal error!", ToString() + ".GetCombinedMnp(), param geçersiz!");
			}

			Size partSz = new Size((int)(partSzCM.Width * reso.Width / 2.54f), (int)(partSzCM.Height * reso.Height / 2.54));
			Size spaceSz = new Size((int)(spaceSzCM.Width * reso.Width / 2.54f), (int)(spaceSzCM.Height * reso.Height / 2.54));
			byte[] baLine = new byte[(partSz.Width + spaceSz.Width) * is1.Length * MaxColorantCount];
			fixed (byte* pbaLine = baLine)
			{
				for (int j = 0; j < is1.Length; j++)
				{
					for (int i = 0; i < partSz.Width; i++)
					{
						pbaLine[j * (partSz.Width + spaceSz.Width) * MaxColorantCount + (i) * MaxColorantCount + is1[j]] = maxs1[j];
						pbaLine[j * (partSz.Width + spaceSz.Width) * MaxColorantCount + (i) * MaxColorantCount + is2[j]] = maxs2[j];
					}
				}
			}

			DumyOneLineReader mnpReader = new DumyOneLineReader();
			try
			{

				mnpReader.Open(
					new Size(baLine.Length / MaxColorantCount, partSz.Height)
					, new FileImageReader.PixelDescription(
						FileImageReader.PixelDescription.FromLcmsType(
							LcmsWrapper.CmyChannelCountToLcmsType((uint)MaxColorantCount, _dc.IsBitCount16))
						, (byte)MaxColorantCount, (byte)8)
					, reso, baLine);
				MDataManipulator mnp = MDataManipulator.Fabric(mnpReader);
				if (mnp == null)
				{
					throw new MiracleException("Internal error!", "GetMaxInkMnp() mnp yaratılamadı!");
				}

				mnp.Resolution = reso;


				return mnp;

			}
			finally
			{
				try
				{ mnpReader.Close(); }
				catch { }
			}
		}


		protected int GetUsedCount(bool[] usages)
		{
			int usedCount = 0;
			foreach (bool b in usages)
			{
				if (b)
				{
					usedCount++;
				}
			}
			return usedCount;
		}

		protected int[] GetTwoUsedIndexs(bool[] usages)
		{
			int usedCount = GetUsedCount(usages);
			if (usedCount > 2)
				usedCount = 2;
			int[] res = new int[usedCount];

			int ix = 0;
			int j = 0;
			foreach (bool b in usages)
			{
				if (b)
				{
					res[j++] = ix;
					if (j >= usedCount)
					{
						return res;
					}
				}
				ix++;
			}
			return null;
		}

		public virtual void PrintDensityPageWithTable(
			byte[] tables,
			Size szCM,
			bool[] usages, int stepCount)
		{
			if (usages == null || usages.Length != 8)
			{
				throw new MiracleException("Caetidge count invalid!", ToString() + ".PrintMaxInk(), usage len != 8...!");
			}

			if (szCM.IsEmpty || szCM.Width < 1 || szCM.Height < 1)
			{
				throw new MiracleException("Internal error!", ToString() + ".PrintMaxInk(), szCM param geçersiz!");
			}

			int usedCount = GetUsedCount(usages);

			if (usedCount < 1)
			{
				throw new MiracleException("Internal error!", ToString() + ".PrintMaxInk(), usedCount < 1 geçersiz!");
			}

			SizeF szPX = new SizeF(
				szCM.Width * 72 / 2.54f,
				szCM.Height * 72 / 2.54f);

			MDataManipulator mnp = null;

			int[] indexs = GetTwoUsedIndexs(usages);
			int[] us = new int[8];

			int ixx;
			for (ixx = 0; ixx < indexs.Length; ixx++)
			{
				us[indexs[ixx]] = 1;
			}

			float[] useInts = new float[usages.Length];
			for (int i = 0; i < usages.Length; i++)
			{
				useInts[i] = usages[i] ? 1 : 0;
			}

			for (int i = 0; i < usages.Length; i++)
			{
				for (int x = 0; x < usages.Length; x++)
				{
					useInts[x] = x == i ? 1 : 0;
				}
				mnp = GetMaxInkMnpWithTable(tables, i * 256, new Size((int)szPX.Width, (int)szPX.Height), new SizeF(72, 72), stepCount, usedCount,
					 0, 255);
				if (mnp == null)
				{
					throw new MiracleException("Internal error!", "PrintMaxInk yaratılamadı!");
				}
				mnp.RegisterFor("");
				PrintNatural(mnp, useInts);
				mnp.DeletePerminentlyFor("");
			}
		}

		protected Hit.MDataManipulator GetMaxInkMnpWithTable(byte[] table, int tableIndex, Size szPX, SizeF res, int stepCount, int usedCount,
			byte valMin, byte valMax)
		{
			if (usedCount < 1 || szPX.Width < 1 || szPX.Height < 1 || res.Width < 1 || res.Height < 1)
			{
				throw new MiracleException("Internal error!", "GetMaxInkMnp() param err!");
			}
			int ps = (int)(res.Width / 25.4f);
			int pw = (szPX.Width / (stepCount) - ps);
			byte[] bm = GetMaxInkLineWithTable(
				table, tableIndex, stepCount, pw, ps, valMin, valMax);

			DumyOneLineReader mnpReader = new DumyOneLineReader();
			MDataManipulator mnp = null;
			try
			{
				try
				{
					mnpReader.Open(
					szPX
					, new FileImageReader.PixelDescription(
						FileImageReader.PixelDescription.MirPixelFormat.GrayScale,
						1, 8)
					, res, bm);
					mnp = MDataManipulator.Fabric(mnpReader);
					if (mnp == null)
					{
						throw new MiracleException("Internal error!", "GetMaxInkMnp() mnp yaratılamadı!");
					}

					mnp.Resolution = res;
				}
				catch (System.Exception acex)
				{
					throw acex;
				}
			}
			finally
			{
				try
				{
					mnpReader.Close();
				}
				catch { }
			}

			return mnp;
		}

		protected unsafe byte[] GetMaxInkLineWithTable(
			byte[] table, int tableIndex,
			int partCount, int partSize, int partSpaceSize, byte valMin, byte valMax)
		{
			if (partCount < 1 || partSize < 1 ||
				(partCount * partSize * partSpaceSize) > 1000000)
			{
				throw new MiracleException("Internal error!", "GetMaxInkLine() param err!");
			}

			byte[] res = new byte[partCount * (partSize + partSpaceSize)];
			byte val = valMin;
			fixed (byte* pr = res)
			{
				byte* p = pr;
				for (int i = 0; i < partCount; i++)
				{
					val = table[tableIndex +
						(byte)Math.Min(valMax, (valMin + ((i + 1) * (valMax - valMin + 1) / (partCount))))];
					for (int j = 0; j < partSize; j++)
					{
						*p = val;
						p++;
					}
					MiracleUtility.MemSet(p, 0, partSpaceSize);
					p += partSpaceSize;
				}
			}
			return res;
		}

		public virtual void PrintDensityPage(Size szCM,
				bool[] usages, int stepCount)
		{
			if (usages == null || usages.Length != 8)
			{
				throw new MiracleException("Caetidge count invalid!", ToString() + ".PrintMaxInk(), usage len != 8...!");
			}

			if (szCM.IsEmpty || szCM.Width < 1 || szCM.Height < 1)
			{
				throw new MiracleException("Internal error!", ToString() + ".PrintMaxInk(), szCM param geçersiz!");
			}

			int usedCount = GetUsedCount(usages);

			if (usedCount < 1)
			{
				throw new MiracleException("Internal error!", ToString() + ".PrintMaxInk(), usedCount < 1 geçersiz!");
			}

			SizeF szPX = new SizeF(
				szCM.Width * 72 / 2.54f,
				szCM.Height * 72 / 2.54f);

			MDataManipulator mnp = GetMaxInkMnp(new Size((int)szPX.Width, (int)szPX.Height), new SizeF(72, 72), stepCount, usedCount,
				 0, 255);
			if (mnp == null)
			{
				throw new MiracleException("Internal error!", "PrintMaxInk yaratılamadı!");
			}
			mnp.RegisterFor("");
			int[] indexs = GetTwoUsedIndexs(usages);
			int[] us = new int[8];

			int ixx;
			for (ixx = 0; ixx < indexs.Length; ixx++)
			{
				us[indexs[ixx]] = 1;
			}

			float[] useInts = new float[usages.Length];
			for (int i = 0; i < usages.Length; i++)
			{
				useInts[i] = usages[i] ? 1 : 0;
			}

			for (int i = 0; i < usages.Length; i++)
			{
				for (int x = 0; x < usages.Length; x++)
				{
					useInts[x] = x == i ? 1 : 0;
				}
				PrintNatural(mnp, useInts);
			}
			mnp.DeletePerminentlyFor("");
		}

		public virtual void PrintMaxInkPage(Size szCM,
				bool[] usages, byte from, byte to, int stepCount)
		{
			if (usages == null || usages.Length != 8)
			{
				throw new MiracleException("Caetidge count invalid!", ToString() + ".PrintMaxInk(), usage len != 8...!");
			}
			if (from < 0 || to < 0 || stepCount < 1)
			{
				throw new MiracleException("Internal error!", ToString() + ".PrintMaxInk(), param geçersiz!");
			}

			if (szCM.IsEmpty || szCM.Width < 1 || szCM.Height < 1)
			{
				throw new MiracleException("Internal error!", ToString() + ".PrintMaxInk(), szCM param geçersiz!");
			}

			int usedCount = GetUsedCount(usages);

			if (usedCount < 1)
			{
				throw new MiracleException("Internal error!", ToString() + ".PrintMaxInk(), usedCount < 1 geçersiz!");
			}

			SizeF szPX = new SizeF(
				szCM.Width * 72 / 2.54f,
				3 * 72 / 2.54f);

			MDataManipulator mnpRuler = GetRulerMnp(new Size((int)szPX.Width, (int)szPX.Height), new SizeF(72, 72));
			if (mnpRuler == null)
			{
				throw new MiracleException("Internal error!", "PrintRulerMnp yaratılamadı!");
			}

			MDataManipulator mnp = GetMaxInkMnp(new Size((int)szPX.Width, (int)szPX.Height), new SizeF(72, 72), stepCount, usedCount,
				 from, to);
			if (mnp == null)
			{
				throw new MiracleException("Internal error!", "PrintRulerMnp yaratılamadı!");
			}

			mnpRuler.RegisterFor("");
			mnp.RegisterFor("");

			int[] indexs = GetTwoUsedIndexs(usages);
			int[] us = new int[8];

			int ixx;
			for (ixx = 0; ixx < indexs.Length; ixx++)
			{
				us[indexs[ixx]] = 1;
			}

			float[] useInts = new float[usages.Length];
			for (int i = 0; i < usages.Length; i++)
			{
				useInts[i] = usages[i] ? 1 : 0;
			}

			PrintNatural(mnp, useInts);
			mnpRuler.DeletePerminentlyFor("");
			mnp.DeletePerminentlyFor("");
		}


		public virtual void PrintMaxInkPageNP255(Size szCM,
				bool[] usages, int stepCount)
		{
			if (usages == null || usages.Length != 8)
			{
				throw new MiracleException("Caetidge count invalid!", ToString() + ".PrintMaxInk(), usage len != 8...!");
			}


			if (szCM.IsEmpty || szCM.Width < 1 || szCM.Height < 1)
			{
				throw new MiracleException("Internal error!", ToString() + ".PrintMaxInk(), szCM param geçersiz!");
			}

			int usedCount = GetUsedCount(usages);

			if (usedCount < 1)
			{
				throw new MiracleException("Internal error!", ToString() + ".PrintMaxInk(), usedCount < 1 geçersiz!");
			}

			SizeF szPX = new SizeF(
				szCM.Width * 72 / 2.54f,
				3 * 72 / 2.54f);

			MDataManipulator mnpRuler = GetRulerMnp(new Size((int)szPX.Width, (int)szPX.Height), new SizeF(72, 72));
			if (mnpRuler == null)
			{
				throw new MiracleException("Internal error!", "PrintRulerMnp yaratılamadı!");
			}

			MDataManipulator mnp = GetMaxInkMnpNP255(new Size((int)szPX.Width, (int)szPX.Height), new SizeF(72, 72), stepCount, usedCount);
			if (mnp == null)
			{
				throw new MiracleException("Internal error!", "PrintRulerMnp yaratılamadı!");
			}

			mnpRuler.RegisterFor("");
			mnp.RegisterFor("");

			int[] indexs = GetTwoUsedIndexs(usages);
			int[] us = new int[8];

			int ixx;
			for (ixx = 0; ixx < indexs.Length; ixx++)
			{
				us[indexs[ixx]] = 1;
			}

			float[] useInts = new float[usages.Length];
			for (int i = 0; i < usages.Length; i++)
			{
				useInts[i] = usages[i] ? 1 : 0;
			}

			PrintNatural(mnp, useInts);
			mnpRuler.DeletePerminentlyFor("");
			mnp.DeletePerminentlyFor("");
		}

		protected Hit.MDataManipulator GetMaxInkMnpNP255(Size szPX, SizeF res, int stepCount, int usedCount)
		{
			if (usedCount < 1 || szPX.Width < 1 || szPX.Height < 1 || res.Width < 1 || res.Height < 1)
			{
				throw new MiracleException("Internal error!", "GetMaxInkMnp() param err!");
			}
			int ps = (int)(res.Width / 25.4f);
			int pw = (szPX.Width / (stepCount) - ps);
			byte[] bm = GetMaxInkLineNP255(
				stepCount, pw, ps);

			DumyOneLineReader mnpReader = new DumyOneLineReader();
			MDataManipulator mnp = null;
			try
			{
				try
				{
					mnpReader.Open(
					szPX
					, new FileImageReader.PixelDescription(
						FileImageReader.PixelDescription.MirPixelFormat.GrayScale,
						1, 8)
					, res, bm);
					mnp = MDataManipulator.Fabric(mnpReader);
					if (mnp == null)
					{
						throw new MiracleException("Internal error!", "GetMaxInkMnp() mnp yaratılamadı!");
					}

					mnp.Resolution = res;
				}
				catch (System.Exception acex)
				{
					throw acex;
				}
			}
			finally
			{
				try
				{
					mnpReader.Close();
				}
				catch { }
			}

			return mnp;
		}

		protected unsafe byte[] GetMaxInkLineNP255(
		int partCount, int partSize, int partSpaceSize
		)
		{
			if ((partCount != 9 && partCount != 17) ||
				(partCount * partSize * partSpaceSize) > 1000000)
			{
				throw new MiracleException("Internal error!", "GetMaxInkLineNP255() param err!");
			}

			byte[] res = new byte[partCount * (partSize + partSpaceSize)];
			byte val = 0;
			double baz;
			if (partCount == 9)
				baz = 2;
			else
				baz = Math.Sqrt(2);
			fixed (byte* pr = res)
			{
				byte* p = pr;
				for (int i = 1; i < partCount; i++)
				{
					val = (byte)(Math.Min(256, Math.Pow(baz, i)) - 1);
					for (int j = 0; j < partSize; j++)
					{
						*p = val;
						p++;
					}
					MiracleUtility.MemSet(p, 0, partSpaceSize);
					p += partSpaceSize;
				}
			}
			return res;
		}



		protected Hit.MDataManipulator GetMaxInkMnp(Size szPX, SizeF res, int stepCount, int usedCount,
			byte valMin, byte valMax)
		{
			if (usedCount < 1 || szPX.Width < 1 || szPX.Height < 1 || res.Width < 1 || res.Height < 1)
			{
				throw new MiracleException("Internal error!", "GetMaxInkMnp() param err!");
			}
			int ps = (int)(res.Width / 25.4f);
			int pw = (szPX.Width / (stepCount) - ps);
			byte[] bm = GetMaxInkLine(
				stepCount, pw, ps, valMin, valMax);

			DumyOneLineReader mnpReader = new DumyOneLineReader();
			MDataManipulator mnp = null;
			try
			{
				try
				{
					mnpReader.Open(
					szPX
					, new FileImageReader.PixelDescription(
						FileImageReader.PixelDescription.MirPixelFormat.GrayScale,
						1, 8)
					, res, bm);
					mnp = MDataManipulator.Fabric(mnpReader);
					if (mnp == null)
					{
						throw new MiracleException("Internal error!", "GetMaxInkMnp() mnp yaratılamadı!");
					}

					mnp.Resolution = res;
				}
				catch (System.Exception acex)
				{
					throw acex;
				}
			}
			finally
			{
				try
				{
					mnpReader.Close();
				}
				catch { }
			}

			return mnp;
		}

		protected unsafe byte[] GetMaxInkLine(
			int partCount, int partSize, int partSpaceSize, byte valMin, byte valMax)
		{
			if (partCount < 1 || partSize < 1 ||
				(partCount * partSize * partSpaceSize) > 1000000)
			{
				throw new MiracleException("Internal error!", "GetMaxInkLine() param err!");
			}

			byte[] res = new byte[partCount * (partSize + partSpaceSize)];
			byte val = valMin;
			fixed (byte* pr = res)
			{
				byte* p = pr;
				for (int i = 0; i < partCount; i++)
				{
					val = (byte)Math.Min(valMax, (valMin + i * (valMax - valMin + 1) / (partCount)));
					for (int j = 0; j < partSize; j++)
					{
						*p = val;
						p++;
					}
					MiracleUtility.MemSet(p, 0, partSpaceSize);
					p += partSpaceSize;
				}
			}
			return res;
		}

		protected Hit.MDataManipulator GetRulerMnp(Size szPX, SizeF res)
		{
			MirPaint.Ruler topRuler = new MirPaint.Ruler();

			topRuler.BackColor = System.Drawing.Color.White;
			topRuler.Dock = System.Windows.Forms.DockStyle.Top;
			topRuler.HighlightEnabled = false;
			topRuler.HighlightLength = 0F;
			topRuler.HighlightStart = 0F;
			topRuler.Location = new System.Drawing.Point(0, 0);
			topRuler.MeasurementUnit = MirPaint.MeasurementUnit.Centimeter;
			topRuler.Name = "topRuler";
			topRuler.Offset = 0F;
			topRuler.Size = szPX;
			topRuler.Value = 0F;
			topRuler.Dpu = 72.0;
			topRuler.ScaleFactor = MirPaint.ScaleFactor.FromDouble(1.0);

			Bitmap bm = new Bitmap(szPX.Width, szPX.Height, PixelFormat.Format24bppRgb);
			bm.SetResolution(res.Width, res.Height);

			System.Drawing.Graphics gc = Graphics.FromImage(bm);
			PaintEventArgs e = new PaintEventArgs(gc, new Rectangle(0, 0, bm.Width, bm.Height));
			topRuler.MirPaint(e);

			bm = MiracleUtility.RgbBmToGrayBm(bm);

			MSImageReader mnpReader = new MSImageReader();
			mnpReader.Open(bm);
			MDataManipulator mnp = MDataManipulator.Fabric(mnpReader);

			mnp.Resolution = res;
			bm.Dispose();

			return mnp;


		}

		public virtual void PrintMaxInkPageP255(Size szCM,
				bool[] usages)
		{
			if (usages == null || usages.Length != 8)
			{
				throw new MiracleException("Caetidge count invalid!", ToString() + ".PrintMaxInk(), usage len != 8...!");
			}

			if (szCM.IsEmpty || szCM.Width < 1 || szCM.Height < 1)
			{
				throw new MiracleException("Internal error!", ToString() + ".PrintMaxInk(), szCM param geçersiz!");
			}

			int usedCount = GetUsedCount(usages);

			if (usedCount < 1)
			{
				throw new MiracleException("Internal error!", ToString() + ".PrintMaxInk(), usedCount < 1 geçersiz!");
			}

			SizeF szPX = new SizeF(
				szCM.Width * 72 / 2.54f,
				3 * 72 / 2.54f);

			MDataManipulator mnpRuler = GetRulerMnp(new Size((int)szPX.Width, (int)szPX.Height), new SizeF(72, 72));
			if (mnpRuler == null)
			{
				throw new MiracleException("Internal error!", "PrintRulerMnp yaratılamadı!");
			}

			MDataManipulator mnp = GetMaxInkMnpP255(new Size((int)szPX.Width, (int)szPX.Height), new SizeF(72, 72), usedCount);
			if (mnp == null)
			{
				throw new MiracleException("Internal error!", "PrintRulerMnp yaratılamadı!");
			}

			mnpRuler.RegisterFor("");
			mnp.RegisterFor("");

			int[] indexs = GetTwoUsedIndexs(usages);
			int[] us = new int[8];

			int ixx;
			for (ixx = 0; ixx < indexs.Length; ixx++)
			{
				us[indexs[ixx]] = 1;
			}

			float[] useInts = new float[usages.Length];
			for (int i = 0; i < usages.Length; i++)
			{
				useInts[i] = usages[i] ? 1 : 0;
			}

			Print(mnp, null, null);
			mnpRuler.DeletePerminentlyFor("");
			mnp.DeletePerminentlyFor("");
		}

		protected Hit.MDataManipulator GetMaxInkMnpP255(Size szPX, SizeF res, int usedCount)
		{
			if (usedCount < 1 || szPX.Width < 1 || szPX.Height < 1 || res.Width < 1 || res.Height < 1)
			{
				throw new MiracleException("Internal error!", "GetMaxInkMnp() param err!");
			}
			int ps = (int)(res.Width / 25.4f);
			int pw = (szPX.Width / 17 - ps);
			byte[] bm = GetMaxInkLineP255(pw, ps);

			DumyOneLineReader mnpReader = new DumyOneLineReader();
			MDataManipulator mnp = null;
			try
			{
				try
				{
					mnpReader.Open(
					szPX
					, new FileImageReader.PixelDescription(
						FileImageReader.PixelDescription.MirPixelFormat.GrayScale,
						1, 8)
					, res, bm);
					mnp = MDataManipulator.Fabric(mnpReader);
					if (mnp == null)
					{
						throw new MiracleException("Internal error!", "GetMaxInkMnp() mnp yaratılamadı!");
					}

					mnp.Resolution = res;
				}
				catch (System.Exception acex)
				{
					throw acex;
				}
			}
			finally
			{
				try
				{
					mnpReader.Close();
				}
				catch { }
			}

			return mnp;
		}

		protected unsafe byte[] GetMaxInkLineP255(int partSize, int partSpaceSize)
		{
			int partCount = 17;
			if ((partCount * partSize * partSpaceSize) > 1000000)
			{
				throw new MiracleException("Internal error!", "GetMaxInkLineNP255() param err!");
			}

			byte[] res = new byte[partCount * (partSize + partSpaceSize)];
			byte val = 0;
			fixed (byte* pr = res)
			{
				byte* p = pr;
				for (int i = 0; i < partCount; i++)
				{
					val = (byte)Math.Max(0, Math.Min(256, i * i - 1));
					for (int j = 0; j < partSize; j++)
					{
						*p = val;
						p++;
					}
					MiracleUtility.MemSet(p, 0, partSpaceSize);
					p += partSpaceSize;
				}
			}
			return res;
		}


		#endregion



	}
}
