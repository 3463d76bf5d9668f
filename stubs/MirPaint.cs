// Stands in for the Paint.NET-derived pieces the program uses (its files name them MirPaint,
// ValneviaPaint, PaintNet and PaintDotNet; here they are one set of types under MirPaint):
// the scale factor, the ruler control, the UI-scaling hook, and the curves effect (config token,
// dialog and the per-channel curve data the devices read as 16-bit lookup tables). Only the members
// the program calls.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace MirPaint
{
	public enum MeasurementUnit { Centimeter }

	/// <summary>A zoom ratio: ScaleScalar maps document units to screen units, UnscaleScalar back.</summary>
	[Serializable]
	public struct ScaleFactor
	{
		private readonly double _ratio;
		private ScaleFactor(double ratio) { _ratio = ratio; }
		public static ScaleFactor FromDouble(double ratio) { return new ScaleFactor(ratio); }
		public double Ratio { get { return _ratio == 0 ? 1 : _ratio; } }
		public int ScaleScalar(int x) { return (int)Math.Round(x * Ratio); }
		public float ScaleScalar(float x) { return (float)(x * Ratio); }
		public double ScaleScalar(double x) { return x * Ratio; }
		public int UnscaleScalar(int x) { return (int)Math.Round(x / Ratio); }
		public float UnscaleScalar(float x) { return (float)(x / Ratio); }
		public double UnscaleScalar(double x) { return x / Ratio; }
	}

	/// <summary>
	/// Ruler along the top or left of a view. Numbers stand at the smallest step of 0.1, 0.2, 0.5, 1,
	/// 2, 5, 10, ... units whose labels keep clear of each other, so they stay readable at every zoom;
	/// the step is split by ticks into tenths (longer at the half) where those stay 4 px apart, else
	/// into halves. Dpu is document pixels per unit, Offset the document pixel at the ruler's start,
	/// ScaleFactor the view zoom. The unit, Value and the highlight settings are kept but not drawn:
	/// the program only ever switches the highlight off.
	/// </summary>
	public class Ruler : UserControl
	{
		private Orientation _orientation = Orientation.Horizontal;
		private double _dpu = 96;
		private ScaleFactor _scale = ScaleFactor.FromDouble(1);
		private float _offset;

		public Ruler()
		{
			SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.ResizeRedraw, true);
		}

		public Orientation Orientation { get { return _orientation; } set { _orientation = value; Invalidate(); } }
		public MeasurementUnit MeasurementUnit { get; set; }
		public double Dpu { get { return _dpu; } set { _dpu = value; Invalidate(); } }
		public ScaleFactor ScaleFactor { get { return _scale; } set { _scale = value; Invalidate(); } }
		public float Offset { get { return _offset; } set { _offset = value; Invalidate(); } }
		public float Value { get; set; }
		public bool HighlightEnabled { get; set; }
		public float HighlightStart { get; set; }
		public float HighlightLength { get; set; }

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			// The whole control is the ruler's frame; a partial repaint is clipped by e.Graphics.
			MirPaint(new PaintEventArgs(e.Graphics, ClientRectangle));
		}

		/// <summary>Draws the ruler onto e.Graphics, taking e.ClipRectangle as its whole frame.</summary>
		public void MirPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			Rectangle rc = e.ClipRectangle;
			bool horz = _orientation == Orientation.Horizontal;
			int length = horz ? rc.Width : rc.Height;
			int depth = horz ? rc.Height : rc.Width;
			using (Brush back = new SolidBrush(BackColor)) g.FillRectangle(back, rc);
			double ppu = _scale.ScaleScalar(_dpu);
			if (!(ppu > 0)) return;
			double start = _offset / _dpu, end = (_offset + length / _scale.Ratio) / _dpu;
			using (Font font = new Font(FontFamily.GenericSansSerif, Math.Max(5f, depth / 2.5f), GraphicsUnit.Pixel))
			{
				double major;
				for (int k = 0; ; k++)
				{
					major = new double[] { 1, 2, 5 }[k % 3] * Math.Pow(10, k / 3 - 1);
					// A number takes its width along a top ruler, its height along a left one.
					float need = horz ? Math.Max(g.MeasureString(Label(Math.Floor(start / major) * major, major), font).Width,
						g.MeasureString(Label(Math.Ceiling(end / major) * major, major), font).Width) : font.Height;
					if (major * ppu >= need + 6) break;
				}
				int sub = major * ppu / 10 >= 4 ? 10 : 2;
				double step = major / sub;
				for (long i = (long)Math.Floor(start / step); ; i++)
				{
					float pos = (float)_scale.ScaleScalar(i * step * _dpu - _offset);
					if (pos > length) break;
					if (pos < 0) continue;
					int tick = i % sub == 0 ? depth : (sub == 10 && i % 5 == 0 ? depth / 2 : depth / 4);
					if (horz) g.DrawLine(Pens.Black, rc.Left + pos, rc.Bottom - tick, rc.Left + pos, rc.Bottom);
					else g.DrawLine(Pens.Black, rc.Right - tick, rc.Top + pos, rc.Right, rc.Top + pos);
					if (i % sub == 0)
					{
						string s = Label(i * step, major);
						if (horz) g.DrawString(s, font, Brushes.Black, rc.Left + pos + 1, rc.Top);
						else g.DrawString(s, font, Brushes.Black, rc.Left, rc.Top + pos + 1);
					}
				}
			}
		}

		/// <summary>A value in units: one decimal for steps under a unit, else whole.</summary>
		private static string Label(double value, double major)
		{
			return Math.Round(value, 1).ToString(major < 1 ? "0.#" : "0", CultureInfo.InvariantCulture);
		}
	}

	/// <summary>Base of the curve operations; the program reads their tables, it never applies them.</summary>
	[Serializable]
	public abstract class UnaryPixelOp
	{
	}
}

namespace MirPaint.SystemLayer
{
	public static class UI
	{
		/// <summary>
		/// Would give a form or user control with no scaling of its own (AutoScaleMode.None) DPI scaling.
		/// Both callers (RipMainForm, the view's HitBox) set AutoScaleMode.Font in InitializeComponent
		/// first, so Windows Forms already scales them and there is nothing left to do.
		/// </summary>
		public static void InitScaling(Control control) { }
	}
}

namespace MirPaint.UnaryPixelOps
{
	/// <summary>Eight independent 16-bit lookup curves, one per ink channel.</summary>
	[Serializable]
	public class MultiChannel8Curve : UnaryPixelOp
	{
		private readonly ushort[][] _curves;
		public MultiChannel8Curve(ushort[][] curves) { _curves = curves; }
		public ushort[] _CurveUshort0 { get { return _curves[0]; } }
		public ushort[] _CurveUshort1 { get { return _curves[1]; } }
		public ushort[] _CurveUshort2 { get { return _curves[2]; } }
		public ushort[] _CurveUshort3 { get { return _curves[3]; } }
		public ushort[] _CurveUshort4 { get { return _curves[4]; } }
		public ushort[] _CurveUshort5 { get { return _curves[5]; } }
		public ushort[] _CurveUshort6 { get { return _curves[6]; } }
		public ushort[] _CurveUshort7 { get { return _curves[7]; } }
	}

	/// <summary>Two 16-bit lookup curves: channel 0 for the CMY inks, channel 1 for K.</summary>
	[Serializable]
	public class Cmy_KCurve : UnaryPixelOp
	{
		private readonly ushort[][] _curves;
		public Cmy_KCurve(ushort[][] curves) { _curves = curves; }
		public ushort[] _CurveUshortCMY { get { return _curves[0]; } }
		public ushort[] _CurveUshortK { get { return _curves[1]; } }
	}
}

namespace MirPaint.Effects
{
	using MirPaint.UnaryPixelOps;

	public enum ColorTransferMode
	{
		LinearTransfer,
		HCmy_StarKOnly,
	}

	[Serializable]
	public abstract class EffectConfigToken : ICloneable
	{
		public abstract object Clone();
	}

	/// <summary>
	/// Curves settings: per channel a list of control points (input, output on 0..255, sorted by input)
	/// joined by straight lines. LinearTransfer has eight ink channels, HCmy_StarKOnly two (CMY and K).
	/// </summary>
	[Serializable]
	public class CurvesEffectConfigToken : EffectConfigToken
	{
		private ColorTransferMode _mode;
		private List<Point>[] _points;
		[NonSerialized]
		private UnaryPixelOp _uop;

		public CurvesEffectConfigToken() : this(ColorTransferMode.LinearTransfer) { }

		public CurvesEffectConfigToken(ColorTransferMode mode)
		{
			ColorTransferMode = mode;
		}

		public ColorTransferMode ColorTransferMode
		{
			get { return _mode; }
			set
			{
				_mode = value;
				_points = new List<Point>[value == ColorTransferMode.HCmy_StarKOnly ? 2 : 8];
				for (int i = 0; i < _points.Length; i++)
					_points[i] = new List<Point>(new Point[] { new Point(0, 0), new Point(255, 255) });
				_uop = null;
			}
		}

		public int ChannelCount { get { return _points.Length; } }

		public Point[] GetControlPoints(int channel) { return _points[channel].ToArray(); }

		/// <summary>Replaces a channel's points; values are clipped to 0..255 and one point is kept per input.</summary>
		public void SetControlPoints(int channel, Point[] points)
		{
			SortedList<int, int> sl = new SortedList<int, int>();
			foreach (Point p in points)
				sl[Math.Max(0, Math.Min(255, p.X))] = Math.Max(0, Math.Min(255, p.Y));
			List<Point> li = new List<Point>();
			foreach (KeyValuePair<int, int> kv in sl) li.Add(new Point(kv.Key, kv.Value));
			_points[channel] = li;
			_uop = null;
		}

		/// <summary>The curve of a channel as a 65536-entry table.</summary>
		public ushort[] GetTable(int channel)
		{
			List<Point> pts = _points[channel];
			ushort[] t = new ushort[65536];
			int k = 0;
			for (int i = 0; i < t.Length; i++)
			{
				double x = i / 257.0, y;
				while (k < pts.Count - 1 && pts[k + 1].X < x) k++;
				if (pts.Count == 1 || x <= pts[0].X) y = pts[0].Y;
				else if (k >= pts.Count - 1) y = pts[pts.Count - 1].Y;
				else y = pts[k].Y + (pts[k + 1].Y - pts[k].Y) * (x - pts[k].X) / (pts[k + 1].X - pts[k].X);
				t[i] = (ushort)Math.Round(y * 257.0);
			}
			return t;
		}

		public UnaryPixelOp Uop
		{
			get
			{
				if (_uop == null)
				{
					ushort[][] tables = new ushort[_points.Length][];
					for (int i = 0; i < tables.Length; i++) tables[i] = GetTable(i);
					_uop = _mode == ColorTransferMode.HCmy_StarKOnly ? (UnaryPixelOp)new Cmy_KCurve(tables) : new MultiChannel8Curve(tables);
				}
				return _uop;
			}
		}

		public override object Clone()
		{
			CurvesEffectConfigToken t = new CurvesEffectConfigToken(_mode);
			for (int i = 0; i < _points.Length; i++) t._points[i] = new List<Point>(_points[i]);
			return t;
		}
	}

	public class EffectConfigDialog : Form
	{
		private EffectConfigToken _token;

		public virtual EffectConfigToken EffectToken
		{
			get { return _token; }
			set { _token = value; }
		}
	}

	public abstract class Effect
	{
		public abstract EffectConfigDialog CreateConfigDialog();
	}

	public class CurvesEffect : Effect
	{
		public override EffectConfigDialog CreateConfigDialog() { return new CurvesEffectConfigDialog(); }
	}

	/// <summary>
	/// Curves editor: pick the transfer mode and a channel; a left click sets a point of that channel's
	/// curve (or moves the point at that input), a right click removes the nearest inner point.
	/// </summary>
	public class CurvesEffectConfigDialog : EffectConfigDialog
	{
		private readonly ComboBox _comboMode = new ComboBox();
		private readonly ComboBox _comboChannel = new ComboBox();
		private readonly Panel _panel = new Panel();
		private readonly Button _buttonOK = new Button();
		private readonly Button _buttonCancel = new Button();
		private const int Pad = 8, Side = 256;

		public CurvesEffectConfigDialog()
		{
			Text = "Curves";
			_comboMode.DropDownStyle = ComboBoxStyle.DropDownList;
			_comboMode.Items.AddRange(Enum.GetNames(typeof(ColorTransferMode)));
			_comboMode.SetBounds(Pad, Pad, 150, 21);
			_comboChannel.DropDownStyle = ComboBoxStyle.DropDownList;
			_comboChannel.SetBounds(Pad + 160, Pad, 110, 21);
			_panel.SetBounds(Pad, Pad + 30, Side + 2 * Pad, Side + 2 * Pad);
			_panel.BackColor = Color.White;
			_panel.Paint += panel_Paint;
			_panel.MouseClick += panel_MouseClick;
			_buttonOK.Text = "OK";
			_buttonOK.DialogResult = DialogResult.OK;
			_buttonOK.SetBounds(Side - 150 + 2 * Pad, Side + 3 * Pad + 40, 75, 23);
			_buttonCancel.Text = "Cancel";
			_buttonCancel.DialogResult = DialogResult.Cancel;
			_buttonCancel.SetBounds(Side - 70 + 2 * Pad, Side + 3 * Pad + 40, 75, 23);
			ClientSize = new Size(Side + 4 * Pad, Side + 4 * Pad + 70);
			Controls.AddRange(new Control[] { _comboMode, _comboChannel, _panel, _buttonOK, _buttonCancel });
			AcceptButton = _buttonOK;
			CancelButton = _buttonCancel;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = MinimizeBox = false;
			StartPosition = FormStartPosition.CenterParent;

			base.EffectToken = new CurvesEffectConfigToken();
			_comboMode.SelectedIndex = 0;
			FillChannels();
			_comboMode.SelectedIndexChanged += delegate
			{
				ColorTransferMode mode = (ColorTransferMode)Enum.Parse(typeof(ColorTransferMode), (string)_comboMode.SelectedItem);
				if (Token.ColorTransferMode != mode) Token.ColorTransferMode = mode;
				FillChannels();
			};
			_comboChannel.SelectedIndexChanged += delegate { _panel.Invalidate(); };
		}

		private CurvesEffectConfigToken Token { get { return (CurvesEffectConfigToken)base.EffectToken; } }

		public override EffectConfigToken EffectToken
		{
			get { return base.EffectToken; }
			set
			{
				base.EffectToken = value;
				_comboMode.SelectedItem = Token.ColorTransferMode.ToString();
				FillChannels();
			}
		}

		public string ComboBoxSelectedItem
		{
			get { return (string)_comboMode.SelectedItem; }
			set { _comboMode.SelectedItem = value; }
		}

		public bool ComboBoxEnable
		{
			get { return _comboMode.Enabled; }
			set { _comboMode.Enabled = value; }
		}

		/// <summary>Channel colours; kept, not drawn: the one dialog given them is never shown.</summary>
		public Color[] _VisualColors { get; set; }

		private void FillChannels()
		{
			_comboChannel.Items.Clear();
			if (Token.ChannelCount == 2)
				_comboChannel.Items.AddRange(new object[] { "CMY", "K" });
			else
				for (int i = 0; i < Token.ChannelCount; i++) _comboChannel.Items.Add("Channel " + (i + 1));
			_comboChannel.SelectedIndex = 0;
			_panel.Invalidate();
		}

		private void panel_Paint(object sender, PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			g.DrawRectangle(Pens.Gray, Pad, Pad, Side - 1, Side - 1);
			for (int ch = 0; ch < Token.ChannelCount; ch++)
			{
				Point[] pts = Token.GetControlPoints(ch);
				bool sel = ch == _comboChannel.SelectedIndex;
				using (Pen pen = new Pen(Color.Black, sel ? 2 : 1))
				{
					PointF[] line = new PointF[pts.Length + 2];
					line[0] = ToPanel(new Point(0, pts[0].Y));
					for (int i = 0; i < pts.Length; i++) line[i + 1] = ToPanel(pts[i]);
					line[line.Length - 1] = ToPanel(new Point(255, pts[pts.Length - 1].Y));
					g.DrawLines(pen, line);
					if (sel)
						foreach (Point p in pts) { PointF q = ToPanel(p); g.FillRectangle(Brushes.Black, q.X - 2, q.Y - 2, 5, 5); }
				}
			}
		}

		private static PointF ToPanel(Point p) { return new PointF(Pad + p.X, Pad + 255 - p.Y); }

		private void panel_MouseClick(object sender, MouseEventArgs e)
		{
			int ch = _comboChannel.SelectedIndex;
			if (ch < 0) return;
			Point v = new Point(e.X - Pad, 255 - (e.Y - Pad));
			List<Point> pts = new List<Point>(Token.GetControlPoints(ch));
			if (e.Button == MouseButtons.Left)
			{
				pts.RemoveAll(p => p.X == Math.Max(0, Math.Min(255, v.X)));
				pts.Add(v);
			}
			else if (e.Button == MouseButtons.Right && pts.Count > 2)
			{
				int best = -1;
				for (int i = 1; i < pts.Count - 1; i++)
					if (best < 0 || Math.Abs(pts[i].X - v.X) < Math.Abs(pts[best].X - v.X)) best = i;
				if (best > 0) pts.RemoveAt(best);
			}
			Token.SetControlPoints(ch, pts.ToArray());
			_panel.Invalidate();
		}
	}
}
