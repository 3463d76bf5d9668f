/*
 * Shows one HIT page in a zoomable, scrollable picture box with centimetre rulers, and lets the
 * user select, move, resize and flip its child manipulators, pan the page, and zoom with tools,
 * the wheel or Space. Assigning _MTreeNode or _Hit zooms out until the page fits, lays out the
 * scroll bars, picture box and rulers, and repaints. Paint asks the HIT for just the visible
 * region as BGR pixels and draws the selection frame over it. Every coordinate conversion goes
 * through _imageRect, the page's rectangle in picture-box pixels, and through ScroolImageRect, the
 * same rectangle widened by three quarters of the box on each side, which the scroll bars and
 * panning move. A press picks a MouseCaptureMode, moves act on it, and the release ends it and
 * reports the HIT and its selected child to _parent and _myFD; the mode is a static field, so
 * every instance shares it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;
using MDataManipulator = Hit.MDataManipulator;

namespace JallaLor
{
	public partial class ScrollablePictureBoxUC : UserControl, IRefresh, NodeHandlerNotifier.INodeEventHandler
	{
		protected Bitmap _bm;
		private bool[] _fixWHScales;

		/// <summary>
		/// Setting the HIT refits the zoom (FixHitToWnd only zooms out, and returns at once for
		/// null), then lays out the scroll bars, picture box and rulers and repaints the whole
		/// control, children included.
		/// </summary>
		protected Hit.HIT _hit; public Hit.HIT _Hit { set { _hit = value; FixHitToWnd(); SetPanelPositions(); Invalidate(true); } get { return _hit; } }

		/// <summary>
		/// The selected child, measured in page pixels through _dc; null means no child is
		/// selected. The SelectedChildMnp setter turns the HIT itself into null and redoes the
		/// layout, while several paths here write this field directly with no layout.
		/// </summary>
		private MDataManipulator _selectedChildMnp;
		/// <summary>
		/// Gets RefreshMnp after each mouse release, with the selected child or, if there is none,
		/// the whole HIT.
		/// </summary>
		public IRefresh _parent;
		/// <summary>
		/// Backing field of ToNodeSelectionChangedEvent, changed only by that event's lock-free add
		/// and remove.
		/// </summary>
		private NodeHandlerNotifier.NodeSelectionChangedEventDelegate event_NodeSelectionChanged;
		/// <summary>
		/// Optional callback run after each mouse release with the HIT and the selected child,
		/// which may be null.
		/// </summary>
		public MyFDelegate _myFD = null;

		// cursors;
		private Cursor _cursorOpenHand;
		/// <summary>
		/// Custom cursors, read from the Cursors folder in Load and null until then or when that
		/// load is skipped; the Ctrl resize modes and the pan and zoom tools use them.
		/// </summary>
		private Cursor _cursorClosedHand;
		private Cursor _cursorZoomIn;
		private Cursor _cursorZoomOut;
		private Cursor _cursorWE;
		private Cursor _cursorLNS;
		private Cursor _cursorLNSW;
		private Cursor _cursorLNWSE;

		// frame helper
		private MTreeViewCC.MTreeNode _selectionCombinedNode;

		/// <summary>
		/// The job node the view shows: setting it draws the node's HIT, null empties the view.
		/// </summary>
		private MTreeViewCC.MTreeNode _mTreeNode;
		public MTreeViewCC.MTreeNode _MTreeNode
		{
			get { return _mTreeNode; }
			// The as cast gives null for a manipulator that is not a Hit.HIT, so such a node shows
			// an empty view just as a null node does.
			set { _mTreeNode = value; _Hit = value == null ? null : value.Manipulator as Hit.HIT; }
		}

		// positions
		private RectangleF[] _rcfsChildsMouseDown;

		/// <summary>
		/// The page's rectangle in picture-box client pixels: Location is where page pixel (0,0) is
		/// drawn, and Size is the page at the current view scale. The 20x20 start is replaced by
		/// the first fit.
		/// </summary>
		protected Rectangle _imageRect = new Rectangle(0, 0, 20, 20);
		private Color _backColor = Color.DarkGray; // после картинки до окна

		/// <summary>
		/// View scale 1 and 96 dpi to start; Load builds it again, and Paint replaces
		/// _printResolution with the real screen DPI, so page pixels follow the display.
		/// </summary>
		protected Hit.DeviceContext _dc = new Hit.DeviceContext(
			new SizeF(1.0f, 1.0f), new SizeF(96f, 96f),
			Hit.LCMS.LcmsWrapper.TYPE_BGR_8,
			Hit.ProfileApplicator.MDefaultProfiles.GetDefaultProfile(
				Hit.LCMS.LcmsWrapper.TYPE_BGR_8, false, false),
			false, true);

		/// <summary>
		/// Page-pixel region drawn by the last paint.
		/// </summary>
		private Rectangle _rcLastBm = new Rectangle();
		private Rectangle _rcLastDraw = Rectangle.Empty;
		/// <summary>
		/// Cleared by every mouse release and set again by the first move of any resize, Move or
		/// MoveInline drag.
		/// </summary>
		private bool _undoRedoHandled = true;
		/// <summary>
		/// Index of the selected child inside _rcfsChildsMouseDown, passed to the snapping calls
		/// during a Move drag.
		/// </summary>
		private int _selectedChildIndexMouseDown = -1;
		/// <summary>
		/// Press point in picture-box client pixels; resize drags move it to the current point each
		/// time the dragged edge crosses the opposite one.
		/// </summary>
		private Point _ptMouseDown = Point.Empty;
		/// <summary>
		/// The child's inline location at the press, in inches; MoveInline adds the drag distance
		/// to it after converting that distance to inches.
		/// </summary>
		private PointF _ptfLastInlineLocationINCH = PointF.Empty;
		/// <summary>
		/// The selected child's rectangle in page pixels at the press, the base that resize drags
		/// add the pointer delta to; it is rebased when a drag flips the child.
		/// </summary>
		private Point _ptLastSelectedNodeLocation = Point.Empty;
		private Size _szLastSelectedNodeDimension = Size.Empty;
		/// <summary>
		/// The same child's headered rectangle at the press, the base for Move drags.
		/// </summary>
		private Point _ptLastSelectedNodeHeaderedLocation = Point.Empty;
		private Size _szLastSelectedNodeHeaderedDimension = Size.Empty;
		/// <summary>
		/// Width over height of the child's physical size, taken when a press misses the child's
		/// body.
		/// </summary>
		private float _whRatio = 1.0f;
		/// <summary>
		/// Last corner of the rubber band; (-1,-1), set on every release, means no band has been
		/// drawn yet.
		/// </summary>
		private Point _ptLastDraw = Point.Empty;
		private Point _ptPanStart = Point.Empty;
		/// <summary>
		/// Area around the press point, in scroll-rectangle coordinates, stored by BeginPan.
		/// </summary>
		private Rectangle _rcPanRequest = Rectangle.Empty;
		/// <summary>
		/// How far the last Pan call moved the scroll rectangle, old position minus new.
		/// </summary>
		private Point _ptPanOffset = Point.Empty;
		/// <summary>
		/// Space while it holds the pan tool; Keys.None once Space is released.
		/// </summary>
		private Keys _capturedKey;

		// MouseCaptureMode
		public enum MouseCaptureMode
		{
			/// <summary>
			/// The eight resize handles, in the order GetSelectionControlRects returns them:
			/// top-left, then clockwise round to left. The R variants are chosen with Ctrl held,
			/// resize through SelectedNodeRectangle and set the child's Repeat flag.
			/// </summary>
			tlR,
			tR,
			trR,
			rR,
			brR,
			bR,
			blR,
			lR,
			/// <summary>
			/// Plain resize handles in the same order, applied through
			/// SelectedNodeRectangleForScale and its WithoutWHRatio twin.
			/// </summary>
			tl,
			t,
			tr,
			r,
			br,
			b,
			bl,
			l,
			/// <summary>
			/// Move drags the headered location with snapping; MoveInline shifts the inline
			/// location in inches.
			/// </summary>
			Move,
			MoveInline,
			/// <summary>
			/// Empty is the idle selection tool; Select is a press that hit no child and draws a
			/// rubber band.
			/// </summary>
			Empty,
			Select,
			/// <summary>
			/// Pan is a drag in progress, and PanEmpty is the idle pan tool.
			/// </summary>
			Pan,
			PanEmpty,
			/// <summary>
			/// The zoom tools act on release: ZoomIn doubles the view scale and ZoomOut halves it,
			/// around the release point.
			/// </summary>
			ZoomIn,
			ZoomOut,
			// The main window's names for the pan and selection tools, as the context menu sets them.
			Hand = PanEmpty,
			Selection = Empty,
		};

		/// <summary>
		/// Static, so every ScrollablePictureBoxUC shares one mode, while the property setter
		/// changes the cursor only of the instance it is called on.
		/// </summary>
		public static MouseCaptureMode _mouseCaptureMode = MouseCaptureMode.Empty;

		/// <summary>
		/// Registering with the notifier is what brings calls to FromNodeSelectionChanged; Dispose
		/// and Closing unregister again.
		/// </summary>
		public ScrollablePictureBoxUC()
		{
			this.InitializeComponent();
			MirPaint.SystemLayer.UI.InitScaling(this);
			// Goes through the setter, so the shared mode resets to Empty and this box shows the
			// arrow cursor.
			_MouseCaptureMode = MouseCaptureMode.Empty;
			if (RipMnpRegisters._nodeHandlerNotifier != null) RipMnpRegisters._nodeHandlerNotifier.RegisterHandler(this);
		}

		/// <summary>
		/// Rebuilds the device context at scale 1 and refits the page, then loads the custom cursor
		/// files.
		/// </summary>
		private void UserControlScrollablePictureBox_Load(object sender, EventArgs e)
		{
			_dc = new Hit.DeviceContext(
				new SizeF(1.0f, 1.0f), new SizeF(96f, 96f),
				Hit.LCMS.LcmsWrapper.TYPE_BGR_8,
				Hit.ProfileApplicator.MDefaultProfiles.GetDefaultProfile(
					Hit.LCMS.LcmsWrapper.TYPE_BGR_8, false, false),
				false, true);

			// The self-assignment reruns the _Hit setter, fitting the page at scale 1 to the size
			// the control has now.
			_Hit = _hit;
			// A docked view gets its real size after Load: fit again from scale 1 once it has.
			BeginInvoke((MethodInvoker)delegate { _dc._viewScale = new SizeF(1f, 1f); _Hit = _hit; });
			// Activates the HIT with a fixed tag; Closing releases it through DisposeFor with the
			// same tag.
			if (_hit != null)
			{
				_hit.ActivateFor("----");
			}
			string startupPath = Application.StartupPath;
			// The cursor files are read only when the startup path does not contain "Visual";
			// otherwise the custom cursor fields stay null.
			if (!startupPath.Contains("Visual"))
			{
				_cursorZoomIn = new Cursor(System.IO.Path.Combine(startupPath, "Cursors", "zoomIn.cur"));
				_cursorZoomOut = new Cursor(System.IO.Path.Combine(startupPath, "Cursors", "zoomOut.cur"));
				_cursorClosedHand = new Cursor(System.IO.Path.Combine(startupPath, "Cursors", "closedhand.cur"));
				_cursorOpenHand = new Cursor(System.IO.Path.Combine(startupPath, "Cursors", "openHand.cur"));
				_cursorWE = new Cursor(System.IO.Path.Combine(startupPath, "Cursors", "lwe.cur"));
				_cursorLNS = new Cursor(System.IO.Path.Combine(startupPath, "Cursors", "lns.cur"));
				_cursorLNSW = new Cursor(System.IO.Path.Combine(startupPath, "Cursors", "lnesw.cur"));
				_cursorLNWSE = new Cursor(System.IO.Path.Combine(startupPath, "Cursors", "lnwse.cur"));
				// Sets the current mode again, so its cursor now comes from the loaded files.
				_MouseCaptureMode = _MouseCaptureMode;
			}


			// Fits once more; the BeginInvoke above is still queued at this point and refits again
			// from scale 1 once it runs.
			FixHitToWnd();
		}

		/// <summary>
		/// Zooms out in wheel steps until the page is smaller than the picture box's client area in
		/// both directions, then puts the page at the box's top-left corner. Each step passes delta
		/// -100, which MyMouseWheel turns into coefficient 2 and a division of the scale by 1.5, so
		/// each step leaves two thirds of the size. It never zooms in, and the 1/63 floor in
		/// SetViewScale can stop the shrinking before the loop ends.
		/// </summary>
		private void FixHitToWnd()
		{
			if (_hit == null) return;
			SizeF sizePX = _hit.GetDimensionPX(_dc);
			Size clientSize = pictureBox1.ClientSize;
			int i = 0;
			for (; ; )
			{
				// i is checked before it grows, so the body runs for i = 0 to 11: twelve zoom
				// steps at most.
				if (i++ > 11) break;
				sizePX = _hit.GetDimensionPX(_dc);
				if (sizePX.Width < clientSize.Width && sizePX.Height < clientSize.Height) break;
				MyMouseWheel(new MouseEventArgs(MouseButtons.None, 0, 0, 0, -100));
			}
			// The zoom steps anchor at the control's corner, so they leave the page wherever the
			// rectangle stood before (three quarters in, when it was fitted to the designer size):
			// the fitted page is put at the picture box's top-left corner.
			sizePX = _hit.GetDimensionPX(_dc);
			_imageRect.Location = Point.Empty;
			// With the location at zero, page point (0,0) maps to device (0,0), so X and Y stay 0
			// unless the 3/4 and 1/4 limits in SetImageRectSize move them.
			SetImageRectSize(new Size((int)sizePX.Width, (int)sizePX.Height), Point.Empty, false);
			// Scroll bars are not updated here; the _Hit setter calls SetPanelPositions right
			// after.
			UpdateRulers();
			pictureBox1.Invalidate(true);
		}

		/// <summary>
		/// Picture-box client pixels to page pixels: with the page drawn at (40,30), point (50,50)
		/// is page pixel (10,20). IpToDp is the inverse.
		/// </summary>
		protected Point DpToIp(Point p)
		{
			return new Point(p.X - _imageRect.X, p.Y - _imageRect.Y);
		}

		protected Point IpToDp(Point p)
		{
			return new Point(p.X + _imageRect.X, p.Y + _imageRect.Y);
		}

		/// <summary>
		/// Page-pixel rectangle lined up with the control's client rectangle: its location is the
		/// page pixel at the picture box's top-left, (-_imageRect.X, -_imageRect.Y), and its size
		/// is the control's client size. Zoom and layout pass its location so that this page point
		/// stays in the corner.
		/// </summary>
		protected Rectangle GetImageRectVisible()
		{
			Rectangle rc = this.ClientRectangle;
			rc.X -= _imageRect.X;
			rc.Y -= _imageRect.Y;
			return rc;
		}

		/// <summary>
		/// Gives the page a new pixel size sz while keeping page point ip, taken at the old size,
		/// at the same device position, then limits the result. Example: page at X 100 and width
		/// 200, ip.X 50 sits at device 150; for width 400, X = 150 - 50*400/200 = 50, so that
		/// point, now page pixel 100, is still drawn at 150. The long cast keeps ip times width
		/// from overflowing int. An empty size leaves the rectangle as it is.
		/// </summary>
		protected void SetImageRectSize(Size sz, Point ip, bool center)
		{
			if (sz.IsEmpty) return;
			Rectangle _rc = new Rectangle(0, 0, sz.Width, sz.Height);

			Point dp = IpToDp(ip);
			_rc.X = dp.X - (int)((long)(ip.X) * sz.Width / _imageRect.Width);
			// Limits: the left edge may not pass three quarters of the box width, and the right
			// edge must reach past a quarter of it. For a 400-pixel box, X is at most 300 and
			// Right at least 101. The same holds vertically, so part of the page always stays in
			// view and ScroolImageRect's left and top stay at or below 0.
			if (_rc.Left > pictureBox1.Width * 3 / 4)
				_rc.X = pictureBox1.Width * 3 / 4;
			if (_rc.Right < pictureBox1.Width / 4 + 1)
				_rc.X += pictureBox1.Width / 4 + 1 - _rc.Right;

			_rc.Y = IpToDp(ip).Y - (int)((long)(ip.Y) * sz.Height / _imageRect.Height);
			if (_rc.Top > pictureBox1.Height * 3 / 4)
				_rc.Y = pictureBox1.Height * 3 / 4;
			if (_rc.Bottom < pictureBox1.Height / 4 + 1)
				_rc.Y += pictureBox1.Height / 4 + 1 - _rc.Bottom;

			_imageRect = _rc;
		}


		/// <summary>
		/// When the Graphics DPI differs from _printResolution, this paint adopts the real DPI,
		/// resizes the page with its top-left page point kept, redoes the layout and invalidates,
		/// but draws nothing; the next paint draws at the new DPI.
		/// </summary>
		private void pictureBox1_Paint(object sender, PaintEventArgs e)
		{
			if (_hit == null) return;
			if (e.Graphics.DpiX != _dc._printResolution.Width || e.Graphics.DpiY != _dc._printResolution.Height)
			{
				_dc._printResolution = new SizeF(e.Graphics.DpiX, e.Graphics.DpiY);
				SizeF sizePX = _Hit.GetDimensionPX(new Hit.DeviceContextBase(_dc._viewScale, _dc._printResolution));
				// The page point at the box's top-left stays put while the size changes with the
				// DPI.
				SetImageRectSize(new Size((int)sizePX.Width, (int)sizePX.Height), GetImageRectVisible().Location, false);
				SetPanelPositions();
				this.Invalidate(true);
				return;
			}
			Rectangle _igRect = e.ClipRectangle;
			Point p1 = DpToIp(e.ClipRectangle.Location);
			Point p2 = DpToIp(new Point(e.ClipRectangle.Right, e.ClipRectangle.Bottom));
			_igRect = new Rectangle(p1, new Size(p2.X - p1.X, p2.Y - p1.Y));
			// The part of the clip that the page covers, in device pixels: its location is where
			// the bitmap is drawn, and shifted by the page origin it becomes the page-pixel region
			// to read.
			Rectangle interSectedRect = Rectangle.Intersect(e.ClipRectangle, _imageRect);
			Point locationInDevice = interSectedRect.Location;
			interSectedRect.Offset(-_imageRect.X, -_imageRect.Y);
			Rectangle rcEvMask = interSectedRect;
			// Four fills paint the dark gray backdrop to the left of, above, below and to the
			// right of the page part.
			e.Graphics.FillRectangle(
				Brushes.DarkGray, e.ClipRectangle.X, e.ClipRectangle.Y, locationInDevice.X, e.ClipRectangle.Height);
			e.Graphics.FillRectangle(
				Brushes.DarkGray, locationInDevice.X, 0, locationInDevice.X + interSectedRect.Width,
				locationInDevice.Y);
			e.Graphics.FillRectangle(
				Brushes.DarkGray, locationInDevice.X, locationInDevice.Y + interSectedRect.Height,
				locationInDevice.X + interSectedRect.Width, e.ClipRectangle.Bottom);
			e.Graphics.FillRectangle(
				Brushes.DarkGray, locationInDevice.X + interSectedRect.Width, 0,
				e.ClipRectangle.Right, e.ClipRectangle.Bottom);

			Size bmSize = rcEvMask.Size;
			int hmHeight = bmSize.Height;
			// With no page pixels in the clip, only the backdrop is drawn and the selection frame
			// is skipped as well.
			if (bmSize.Width < 1 || hmHeight < 1) return;
			if (_bm != null)
				_bm.Dispose();
			// A fresh bitmap the size of the visible page part on each paint; the previous one is
			// disposed first.
			_bm = new Bitmap(bmSize.Width, bmSize.Height, PixelFormat.Format24bppRgb);
			BitmapData bmd = _bm.LockBits(new Rectangle(0, 0, _bm.Width, _bm.Height),
				ImageLockMode.WriteOnly, _bm.PixelFormat);

			int stride = bmd.Stride;
			unsafe
			{
				byte* start = (byte*)bmd.Scan0.ToPointer();
				// White fill first, so pixels that ReadRegion leaves untouched come out white.
				GarroDex.MiracleUtility.MemSet(start, 255, bmd.Height * bmd.Stride);
				// The HIT renders only the page-pixel region rcEvMask, at the dc's scale and
				// resolution, into the locked rows using the bitmap's stride.
				_hit.ReadRegion(start, (uint)bmd.Stride, rcEvMask, _dc);
				// ReadRegion writes the dc's TYPE_BGR_8, which is already GDI's 24-bit order (as in
				// MDataManipulator.GetImage): no channel swap.
				_bm.UnlockBits(bmd);
				// The frames go on after the page, so the handles lie on top.
				e.Graphics.DrawImage(_bm, locationInDevice);
				DrawFrames(e);
				_rcLastBm = rcEvMask;
			}
		}

		/// <summary>
		/// Draws the selected child's outline and its eight handles with GDI32 over the painted
		/// page. The child's page-pixel rectangle is shifted by _imageRect's location into device
		/// pixels. The Graphics compositing mode is put back at the end, and nothing is drawn
		/// without a selection.
		/// </summary>
		public void DrawFrames(PaintEventArgs e)
		{
			if (_selectedChildMnp == null) return;
			CompositingMode oldCM = e.Graphics.CompositingMode;
			e.Graphics.CompositingMode = CompositingMode.SourceCopy;
			RectangleF rcChildPX = RectangleF.Empty;
			rcChildPX.Location = _selectedChildMnp.GetLocationPX(_dc);
			rcChildPX.Size = _selectedChildMnp.GetDimensionPX(_dc);
			Rectangle rcSelection = new Rectangle((int)rcChildPX.Left, (int)rcChildPX.Top, (int)rcChildPX.Width, (int)rcChildPX.Height);
			rcSelection.Offset(_imageRect.Location);
			Rectangle[] rcsSelection = GetSelectionControlRects(rcSelection);
			int n = rcsSelection.Length;

			e.Graphics.CompositingMode = CompositingMode.SourceOver;
			GDI32.GDI32 gdi32 = new GDI32.GDI32();
			for (int i = 0; i < n; i++)
			{
				gdi32.DrawRectangle(e.Graphics, rcsSelection[i].Location, new Point(rcsSelection[i].Right, rcsSelection[i].Bottom));
			}
			gdi32.DrawRectangle(e.Graphics, rcSelection.Location, new Point(rcSelection.Right, rcSelection.Bottom));
			e.Graphics.CompositingMode = oldCM;
		}

		/// <summary>
		/// Eight 8-pixel squares just outside rcSelection, index 0 at top-left and then clockwise:
		/// top, top-right, right, bottom-right, bottom, bottom-left, left. For (100,100,50,40) they
		/// sit at (92,92), (121,92), (150,92), (150,116), (150,140), (121,140), (92,140), (92,116).
		/// Returns null without a selected child; MouseDown and MouseMove map the indexes to modes.
		/// </summary>
		protected Rectangle[] GetSelectionControlRects(Rectangle rcSelection)
		{
			if (_selectedChildMnp == null)
				return null;
			int side = 8;
			Rectangle[] rcsSelection = new Rectangle[]{
				new Rectangle(rcSelection.Left - side, rcSelection.Top - side, side, side),
				new Rectangle((rcSelection.Left + rcSelection.Right - side) / 2, rcSelection.Top - side, side, side),
				new Rectangle(rcSelection.Right, rcSelection.Top - side, side, side),
				new Rectangle(rcSelection.Right, (rcSelection.Top + rcSelection.Bottom - side) / 2, side, side),
				new Rectangle(rcSelection.Right, rcSelection.Bottom, side, side),
				new Rectangle((rcSelection.Left + rcSelection.Right - side) / 2, rcSelection.Bottom, side, side),
				new Rectangle(rcSelection.Left - side, rcSelection.Bottom, side, side),
				new Rectangle(rcSelection.Left - side, (rcSelection.Top + rcSelection.Bottom - side) / 2, side, side),
			};
			return rcsSelection;
		}

		/// <summary>
		/// Maps the rectangle's corners to screen pixels and orders them so X and Y are the smaller
		/// coordinates and width and height are not negative, whichever way round the corners came.
		/// </summary>
		private void DrawReversibleRectangle(Rectangle rc)
		{
			Point p1 = pictureBox1.PointToScreen(rc.Location);
			Point p2 = pictureBox1.PointToScreen(new Point(rc.Right, rc.Bottom));
			if (p1.X < p2.X)
			{
				rc.X = p1.X;
				rc.Width = p2.X - p1.X;
			}
			else
			{
				rc.X = p2.X;
				rc.Width = p1.X - p2.X;
			}

			if (p1.Y < p2.Y)
			{
				rc.Y = p1.Y;
				rc.Height = p2.Y - p1.Y;
			}
			else
			{
				rc.Y = p2.Y;
				rc.Height = p1.Y - p2.Y;
			}
		}

		/// <summary>
		/// The two-point form: the same screen mapping and ordering, built from two corners.
		/// </summary>
		private void DrawReversibleRectangle(Point p1, Point p2)
		{
			Rectangle rc;
			rc = new Rectangle();
			p1 = pictureBox1.PointToScreen(p1);
			p2 = pictureBox1.PointToScreen(p2);
			if (p1.X < p2.X)
			{
				rc.X = p1.X;
				rc.Width = p2.X - p1.X;
			}
			else
			{
				rc.X = p2.X;
				rc.Width = p1.X - p2.X;
			}

			if (p1.Y < p2.Y)
			{
				rc.Y = p1.Y;
				rc.Height = p2.Y - p1.Y;
			}
			else
			{
				rc.Y = p2.Y;
				rc.Height = p1.Y - p2.Y;
			}
		}

		/// <summary>
		/// Device pixels to coordinates inside ScroolImageRect, used to place the scroll bar
		/// values.
		/// </summary>
		protected Point DpToSroolIp(Point p)
		{
			return new Point(p.X - ScroolImageRect.X, p.Y - ScroolImageRect.Y);
		}

		/// <summary>
		/// The page rectangle widened by three quarters of the picture box on every side, so the
		/// page can scroll until only a quarter of the box still shows it. For a 400x300 box and a
		/// page at (10,20) sized 800x600 this is (-290,-205) sized 1400x1050. The setter takes the
		/// same margins off again and writes _imageRect; with the box size unchanged, the two undo
		/// each other exactly.
		/// </summary>
		private Rectangle ScroolImageRect
		{
			get
			{
				Rectangle r = _imageRect;
				r.Width += pictureBox1.Width * 3 / 2;
				r.Height += pictureBox1.Height * 3 / 2;
				r.X -= pictureBox1.Width * 3 / 4;
				r.Y -= pictureBox1.Height * 3 / 4;
				return r;
			}
			set
			{
				Rectangle r = value;
				r.Width -= pictureBox1.Width * 3 / 2;
				r.Height -= pictureBox1.Height * 3 / 2;
				r.X += pictureBox1.Width * 3 / 4;
				r.Y += pictureBox1.Height * 3 / 4;
				_imageRect = r;
			}
		}

		// SCROLL
		private void UserControlScrollablePictureBox_Resize(object sender, EventArgs e)
		{
			// Any size change redoes the layout of scroll bars, picture box and rulers and
			// repaints.
			SetPanelPositions();
		}

		/// <summary>
		/// Sets both rulers to centimetres at the current DPI and zoom and moves their zero to the
		/// page's top-left. Dpu is dots per centimetre, about 37.8 at 96 dpi. The top ruler spans
		/// the whole control width, so its offset also subtracts the picture box's X, which is the
		/// left ruler's width; the left ruler starts at the box's top, so it needs only the page's
		/// Y.
		/// </summary>
		private void UpdateRulers()
		{
			leftRuler.MeasurementUnit = MirPaint.MeasurementUnit.Centimeter;
			topRuler.MeasurementUnit = MirPaint.MeasurementUnit.Centimeter;

			leftRuler.Dpu = _dc._printResolution.Height / 2.54;
			topRuler.Dpu = _dc._printResolution.Width / 2.54;

			topRuler.ScaleFactor = MirPaint.ScaleFactor.FromDouble(_dc._viewScale.Width);
			leftRuler.ScaleFactor = MirPaint.ScaleFactor.FromDouble(_dc._viewScale.Height);

			topRuler.Offset = (float)topRuler.ScaleFactor.UnscaleScalar(-pictureBox1.Location.X - _imageRect.Left);
			leftRuler.Offset = (float)leftRuler.ScaleFactor.UnscaleScalar(-_imageRect.Top);

			topRuler.Update();
			leftRuler.Update();
		}


		/// <summary>
		/// The order matters: scroll bar visibility must be known before bar sizes, the picture box
		/// size depends on which bars show, the scroll values use the new box client size and the
		/// page rectangle limited to it, and the ruler offsets use the box's new location.
		/// </summary>
		private void SetPanelPositions()
		{
			SetScrollBarLocations();
			DisplayScrollBars();
			SetScrolBarSizes();
			SetPictureBoxSize();
			SetScrollBarValues();
			UpdateRulers();
			this.Invalidate(true);
		}

		private void SetPictureBoxSize()
		{
			// Resize the PictureBox to be the entire UC, minus the scrollbars and rulers (if 
			// visible).
			pictureBox1.Width = this.Width;
			pictureBox1.Height = this.Height;
			pictureBox1.Width -= leftRuler.Visible ? leftRuler.Width : 0;
			pictureBox1.Height -= topRuler.Visible ? topRuler.Height : 0;
			int pbl = leftRuler.Visible ? leftRuler.Width : 0;
			int pbt = topRuler.Visible ? topRuler.Height : 0;
			pictureBox1.Location = new Point(pbl, pbt);
			pictureBox1.Width -= vScrollBar1.Visible ? vScrollBar1.Width : 0;
			pictureBox1.Height -= hScrollBar1.Visible ? hScrollBar1.Height : 0;
			pictureBox1.Width = Math.Max(pictureBox1.Width, 0);
			pictureBox1.Height = Math.Max(pictureBox1.Height, 0);

			// Passing the page's own size and location keeps it where it is (dp = 2L, so X = 2L -
			// L = L), so only the limits for the new box size can move it.
			SetImageRectSize(_imageRect.Size, _imageRect.Location, false);
		}

		private void SetScrollBarLocations()
		{
			// Set the vertical scrollbar to be at the far right of the UC, beneath the 
			// vertical ruler. 
			vScrollBar1.Location = new Point(this.Width - vScrollBar1.Width, topRuler.Visible ? topRuler.Height : 0);
			// Set the horizontal scrollbar to be at the bottom of the UC.
			hScrollBar1.Location = new Point(leftRuler.Visible ? leftRuler.Width : 0, this.Height - hScrollBar1.Height);
		}

		private void SetScrolBarSizes()
		{
			vScrollBar1.Height = topRuler.Visible ? this.Height - topRuler.Height : this.Height;
			hScrollBar1.Width = leftRuler.Visible ? this.Width - leftRuler.Width : this.Width;

			// If the hscrollbar is visible, reduce the height of the vscrollbar
			// to accomodate that.
			if (hScrollBar1.Visible)
				vScrollBar1.Height -= hScrollBar1.Height;
			// If the vscrollbar is visible, reduce the width of the hscrollbar
			// to accomodate that.
			if (vScrollBar1.Visible)
				hScrollBar1.Width -= vScrollBar1.Width;
		}

		/// <summary>
		/// First shows each bar when the scroll rectangle is wider or taller than the whole
		/// control, then checks each axis again against the control minus its ruler and the other
		/// bar. The scroll rectangle carries one and a half box widths besides the page, so with a
		/// 400-pixel box and a 200-pixel page it is 800 wide and the horizontal bar shows. It is
		/// measured with the box size from the previous layout.
		/// </summary>
		private void DisplayScrollBars()
		{
			if (ScroolImageRect.Width > this.Width)
				hScrollBar1.Visible = true;
			else
				hScrollBar1.Visible = false;

			if (ScroolImageRect.Height > this.Height)
				vScrollBar1.Visible = true;
			else
				vScrollBar1.Visible = false;

			int workingWidth = leftRuler.Visible ? this.Width - leftRuler.Width : this.Width;
			int workingHeight = topRuler.Visible ? this.Height - topRuler.Height : this.Height;

			// Display the scrollbars if at any point the image gets larger than the UC.
			if (hScrollBar1.Visible)
				if (ScroolImageRect.Height > (workingHeight - hScrollBar1.Height))
					vScrollBar1.Visible = true;
				else
					vScrollBar1.Visible = false;

			if (vScrollBar1.Visible)
				if (ScroolImageRect.Width > (workingWidth - vScrollBar1.Width))
					hScrollBar1.Visible = true;
				else
					hScrollBar1.Visible = false;
		}

		/// <summary>
		/// Puts each bar's range on the scroll rectangle's edges in device pixels and its value at
		/// 0: DpToSroolIp((0,0)).X is -Minimum, so the value is Minimum - Minimum. With a 400-pixel
		/// box and a scroll rectangle from -290 to 1110, the range is -290 to 1110, with value 0,
		/// large step 400 and small step 100. The limits in SetImageRectSize keep the minimum at or
		/// below 0.
		/// </summary>
		public void SetScrollBarValues()
		{
			hScrollBar1.Minimum = ScroolImageRect.Left;
			hScrollBar1.Maximum = ScroolImageRect.Right;
			hScrollBar1.LargeChange = pictureBox1.ClientSize.Width;
			hScrollBar1.SmallChange = pictureBox1.ClientSize.Width / 4;
			hScrollBar1.Value = hScrollBar1.Minimum + DpToSroolIp(new Point(0, 0)).X;

			vScrollBar1.Minimum = ScroolImageRect.Top;
			vScrollBar1.Maximum = ScroolImageRect.Bottom;
			vScrollBar1.LargeChange = pictureBox1.ClientSize.Height;
			vScrollBar1.SmallChange = pictureBox1.ClientSize.Height / 4;
			vScrollBar1.Value = vScrollBar1.Minimum + DpToSroolIp(new Point(0, 0)).Y;
		}

		/// <summary>
		/// Shared by both scroll bars, which are told apart by sender. Moving the value by d shifts
		/// the image by -d, and the rectangle is then re-clamped. SetScrollBarValues puts the
		/// minimum at the scroll rectangle's edge and the value at 0, so a value v puts the edge at
		/// minimum - v (Mono's OldValue is always -1, and it repeats each move in EndScroll).
		/// </summary>
		private void vScrollBar1_Scroll(object sender, ScrollEventArgs e)
		{
			Rectangle _rc = ScroolImageRect;
			if (sender == vScrollBar1)
				ScroolImageRect = new Rectangle(_rc.X, vScrollBar1.Minimum - e.NewValue, _rc.Width, _rc.Height);
			else if (sender == hScrollBar1)
				ScroolImageRect = new Rectangle(hScrollBar1.Minimum - e.NewValue, _rc.Y, _rc.Width, _rc.Height);
			SetImageRectSize(_imageRect.Size, _imageRect.Location, false);
			UpdateRulers();
			pictureBox1.Invalidate(true);
		} // SCROLL

		private void Selection_Changed(object sender, EventArgs e)
		{
			UpdateRulerSelectionTinting();
		}

		public void UpdateRulerSelectionTinting()
		{
		}

		private MDataManipulator SelectedChildMnp
		{
			get
			{
				return _selectedChildMnp;
			}
			// Assigning the HIT itself clears the selection. The setter then resizes the page at
			// the current scale, keeping the top-left page point, and redoes the layout; it reads
			// _hit, so a HIT must be set.
			set
			{
				_selectedChildMnp = value == _hit ? null : value;
				SetImageRectSize(
					new Size((int)_hit.GetDimensionPX(_dc).Width, (int)_hit.GetDimensionPX(_dc).Height),
					GetImageRectVisible().Location, false);
				SetPanelPositions();
			}
		}

		private void UngropSelectionNode()
		{
		}

		/// <summary>
		/// Reports the selection after a mouse release: _parent gets the selected child or, without
		/// one, the HIT, and _myFD gets both, the child possibly null.
		/// </summary>
		private void OnNotifyNodeEvent()
		{
			if (_parent != null)
			{
				_parent.RefreshMnp(this, _selectedChildMnp == null ? _hit : _selectedChildMnp);
			}
			if (_myFD != null)
				_myFD(_hit, _selectedChildMnp);
		}

		/// <summary>
		/// A change the tree made to this view's layout is drawn at once at the current zoom; after
		/// Undo or Redo the layout holds another HIT, so it is read again from the node and fitted.
		/// </summary>
		public void /* IRefresh Members */ FromNodeSelectionChanged(NodeHandlerNotifier.NodeEventArgs nodeEventArg)
		{
			// Only events whose main node is this view's node are handled.
			if (_mTreeNode == null || nodeEventArg._main != _mTreeNode) return;
			// After Undo or Redo the node holds a different manipulator, so the selection is
			// dropped and assigning the node again refits the new HIT.
			if (_hit != _mTreeNode.Manipulator) { _selectedChildMnp = null; _MTreeNode = _mTreeNode; return; }
			// Assigning the scale again reruns its setter: the page is resized at the same zoom
			// and the layout is redone.
			ViewScale = ViewScale;
		}

		public void RefreshMnp(IRefresh from, MDataManipulator mnp)
		{
			// The self-assignments rerun both setters: the HIT is refitted, which can zoom out,
			// and the selection's layout runs again; then the control repaints at once.
			_Hit = _hit;
			SelectedChildMnp = SelectedChildMnp;
			this.Refresh();
		}

		/// <summary>
		/// Lock-free add and remove: each reads the field, builds the combined or reduced delegate,
		/// and swaps it in only if the field still holds what was read, retrying otherwise, so
		/// concurrent subscribers keep each other's handlers.
		/// </summary>
		public event NodeHandlerNotifier.NodeSelectionChangedEventDelegate ToNodeSelectionChangedEvent
		{
			add
			{
				NodeHandlerNotifier.NodeSelectionChangedEventDelegate ncd2, ncd1;
				do
				{
					ncd1 = event_NodeSelectionChanged;
					ncd2 = (NodeHandlerNotifier.NodeSelectionChangedEventDelegate)System.Delegate.Combine(ncd1, value);
				}
				while (System.Threading.Interlocked.CompareExchange(ref event_NodeSelectionChanged, ncd2, ncd1) != ncd1);
			}
			remove
			{
				NodeHandlerNotifier.NodeSelectionChangedEventDelegate ncd2, ncd1;
				do
				{
					ncd1 = event_NodeSelectionChanged;
					ncd2 = (NodeHandlerNotifier.NodeSelectionChangedEventDelegate)System.Delegate.Remove(ncd1, value);
				}
				while (System.Threading.Interlocked.CompareExchange(ref event_NodeSelectionChanged, ncd2, ncd1) != ncd1);
			}
		}




		public MouseCaptureMode _MouseCaptureMode
		{
			get { return _mouseCaptureMode; }
			// Sets this box's cursor first, then stores the mode in the shared static field.
			// Opposite handles share a cursor; plain handles use system sizing cursors and Ctrl
			// handles the loaded ones. Select has no case and keeps the current cursor, and Hand
			// and Selection land in the PanEmpty and Empty cases because they share those values.
			set
			{
				switch (value)
				{
					case MouseCaptureMode.PanEmpty:
						pictureBox1.Cursor = _cursorOpenHand;
						break;

					case MouseCaptureMode.Pan:
						pictureBox1.Cursor = _cursorClosedHand;
						break;

					case MouseCaptureMode.Empty:
						pictureBox1.Cursor = Cursors.Arrow;
						break;

					case MouseCaptureMode.Move:
						pictureBox1.Cursor = Cursors.SizeAll;
						break;

					case MouseCaptureMode.MoveInline:
						pictureBox1.Cursor = Cursors.NoMove2D;
						break;

					case MouseCaptureMode.l:
						pictureBox1.Cursor = Cursors.SizeWE;
						break;

					case MouseCaptureMode.r:
						pictureBox1.Cursor = Cursors.SizeWE;
						break;

					case MouseCaptureMode.t:
						pictureBox1.Cursor = Cursors.SizeNS;
						break;

					case MouseCaptureMode.b:
						pictureBox1.Cursor = Cursors.SizeNS;
						break;

					case MouseCaptureMode.tl:
						pictureBox1.Cursor = Cursors.SizeNWSE;
						break;

					case MouseCaptureMode.br:
						pictureBox1.Cursor = Cursors.SizeNWSE;
						break;

					case MouseCaptureMode.bl:
						pictureBox1.Cursor = Cursors.SizeNESW;
						break;

					case MouseCaptureMode.tr:
						pictureBox1.Cursor = Cursors.SizeNESW;
						break;

					case MouseCaptureMode.lR:
						pictureBox1.Cursor = _cursorWE;
						break;

					case MouseCaptureMode.rR:
						pictureBox1.Cursor = _cursorWE;
						break;

					case MouseCaptureMode.tR:
						pictureBox1.Cursor = _cursorLNS;
						break;

					case MouseCaptureMode.bR:
						pictureBox1.Cursor = _cursorLNS;
						break;

					case MouseCaptureMode.tlR:
						pictureBox1.Cursor = _cursorLNWSE;
						break;

					case MouseCaptureMode.brR:
						pictureBox1.Cursor = _cursorLNWSE;
						break;

					case MouseCaptureMode.blR:
						pictureBox1.Cursor = _cursorLNSW;
						break;

					case MouseCaptureMode.trR:
						pictureBox1.Cursor = _cursorLNSW;
						break;

					case MouseCaptureMode.ZoomIn:
						pictureBox1.Cursor = _cursorZoomIn;
						break;

					case MouseCaptureMode.ZoomOut:
						pictureBox1.Cursor = _cursorZoomOut;
						break;
				}
				_mouseCaptureMode = value;
			}
		}

		/// <summary>
		/// Reorders the selected child within the HIT; without a selection nothing happens, and
		/// nothing here repaints.
		/// </summary>
		public void BringToFrontCEM()
		{
			if (_selectedChildMnp == null) return;
			_Hit.BringToFront(_selectedChildMnp);
		}

		public void SendToBackCEM()
		{
			if (_selectedChildMnp == null) return;
			_Hit.SendToBack(_selectedChildMnp);
		}

		/// <summary>
		/// Sets one view scale for both axes from the larger of the box-to-page width and height
		/// ratios, measured at the current scale, so the page covers the box in both directions. A
		/// 400x300 box and an 800x300 page give 0.5 and 1.0, so the scale becomes 1.0 and the page
		/// overflows sideways.
		/// </summary>
		public void FixViewToWindow()
		{
			if (_hit == null) return;
			SizeF sizePX = _hit.GetDimensionPX(_dc);
			Size wndSizePX = new Size((int)sizePX.Width, (int)sizePX.Height);
			float viewSizeRatio = pictureBox1.Width / sizePX.Width;
			if (viewSizeRatio < pictureBox1.Height / sizePX.Height)
			{
				viewSizeRatio = pictureBox1.Height / sizePX.Height;
			}
			this.ViewScale = new SizeF(viewSizeRatio, viewSizeRatio);
		}

		public SizeF ViewScale
		{
			// Clamps each axis to the range 1/63 to 63 and stores it even without a HIT; with one,
			// the page is resized keeping its top-left page point, and the layout is redone.
			set
			{
				SizeF v = value;
				if (v.Width < 1.0f / 63) v.Width = 1.0f / 63;
				if (v.Height < 1.0f / 63) v.Height = 1.0f / 63;
				if (v.Width > 63.0f) v.Width = 63.0f;
				if (v.Height > 63.0f) v.Height = 63.0f;
				_dc._viewScale = v;
				if (_hit == null) return;
				SetImageRectSize(new Size((int)_hit.GetDimensionPX(_dc).Width, (int)_hit.GetDimensionPX(_dc).Height), GetImageRectVisible().Location, false);
				SetPanelPositions();
				this.Invalidate(true);
			}
			get
			{
				return _dc._viewScale;
			}
		}

		/// <summary>
		/// Zooms to scale, clamped as in ViewScale, keeping the page point under pt (in picture-box
		/// pixels) in place. A page at (0,0) sized 200 and pt (100,100), doubling to 400: X = 100 -
		/// 100*400/200 = -100, so page pixel 200, the old 100, is drawn at 100 again. The box
		/// limits may still shift it, and without a HIT nothing happens.
		/// </summary>
		private void SetViewScale(SizeF scale, Point pt)
		{
			if (_hit == null) return;
			SizeF v = scale;
			if (v.Width < 1.0f / 63) v.Width = 1.0f / 63;
			if (v.Height < 1.0f / 63) v.Height = 1.0f / 63;
			if (v.Width > 63.0f) v.Width = 63.0f;
			if (v.Height > 63.0f) v.Height = 63.0f;
			SizeF old = _dc._viewScale;
			_dc._viewScale = v;
			Size sz = pictureBox1.ClientSize;
			Point pt2 = new Point(sz.Width / 2, pictureBox1.ClientSize.Height / 2);
			SetImageRectSize(new Size((int)_hit.GetDimensionPX(_dc).Width, (int)_hit.GetDimensionPX(_dc).Height), DpToIp(pt), false);
			SetPanelPositions();
			this.Invalidate(true);
			return;
		}

		/// <summary>
		/// Tear-down in order: leave the node events, undo a combined selection node, clear the
		/// selection, notify as a mouse release does when the HIT has a Parent, then release the
		/// HIT with the tag used by ActivateFor in Load.
		/// </summary>
		public void Closing()
		{
			if (RipMnpRegisters._nodeHandlerNotifier != null) RipMnpRegisters._nodeHandlerNotifier.UnRegisterHandler(this);
			if (_selectionCombinedNode != null)
			{
				(_selectionCombinedNode.Parent as MTreeViewCC.MTreeNode).UnCombine(_selectionCombinedNode);
				_selectionCombinedNode = null;
			}
			SelectedChildMnp = _Hit;
			if (_hit.Parent != null)
				OnNotifyNodeEvent();
			if (_Hit != null)
				_Hit.DisposeFor("----");
		}

		/// <summary>
		/// A left press picks the drag mode. With the selection or idle tool and a child selected,
		/// a press inside the child gives Move, on a handle its resize mode, and elsewhere Select.
		/// The pan tool starts a pan, and the zoom tools wait for the release. A Select press then
		/// hit-tests the children at once and may turn into Move. A right press always pans.
		/// </summary>
		private void pictureBox1_MouseDown(object sender, MouseEventArgs e)
		{
			// MyPictureBox is made selectable, so it can take focus here.
			pictureBox1.Focus();
			if (e.Button == MouseButtons.Left)
			{
				_ptMouseDown = e.Location;	// picturebox client coordinates
				if (_MouseCaptureMode != MouseCaptureMode.Pan &&
					_MouseCaptureMode != MouseCaptureMode.PanEmpty &&
					_mouseCaptureMode != MouseCaptureMode.ZoomIn &&
					_mouseCaptureMode != MouseCaptureMode.ZoomOut)
				{
					if (_selectedChildMnp != null)
					{
						// The inline location at the press is the base that MoveInline adds its
						// offset to.
						_ptfLastInlineLocationINCH = _selectedChildMnp.PysicalInlineLocationINCH;
						_selectedChildMnp.PysicalInlineLocationINCH = _selectedChildMnp.PysicalInlineLocationINCH;
						_ptfLastInlineLocationINCH = _selectedChildMnp.PysicalInlineLocationINCH;

						RectangleF rc;
						// id rc
						rc = new RectangleF(
							_selectedChildMnp.GetHeaderedLocationPX(_dc),
							_selectedChildMnp.GetHeaderedDimensionPX(_dc));
						// Headered rectangle, the base for Move.
						_ptLastSelectedNodeHeaderedLocation = new Point((int)rc.Left, (int)rc.Top);
						_szLastSelectedNodeHeaderedDimension = new Size((int)rc.Width, (int)rc.Height);
						// actual rc
						rc = new RectangleF(
							_selectedChildMnp.GetLocationPX(_dc),
							_selectedChildMnp.GetDimensionPX(_dc));
						// Plain rectangle, the base for resize drags; it is then shifted into
						// device pixels for hit testing.
						_ptLastSelectedNodeLocation = new Point((int)rc.Left, (int)rc.Top);
						_szLastSelectedNodeDimension = new Size((int)rc.Width, (int)rc.Height);
						rc.Offset(_imageRect.Location);
						Rectangle r = new Rectangle((int)rc.Left, (int)rc.Top, (int)rc.Width, (int)rc.Height);

						if (rc.Contains(_ptMouseDown.X, _ptMouseDown.Y))
						{
							// Ctrl alone picks the inline or R variant; with no modifier, or with
							// Ctrl plus another key, the plain mode is taken, both here and for
							// the handles.
							if (ModifierKeys == Keys.Control)
								_MouseCaptureMode = MouseCaptureMode.MoveInline;
							else
								_MouseCaptureMode = MouseCaptureMode.Move;
						}
						else
						{
							_whRatio = _selectedChildMnp.PysicalDimensionsMM.Width / _selectedChildMnp.PysicalDimensionsMM.Height;
							// Handle indexes run top-left then clockwise, as in
							// GetSelectionControlRects.
							Rectangle[] rcsSelection = GetSelectionControlRects(r);
							if (rcsSelection[0].Contains(_ptMouseDown.X, _ptMouseDown.Y))
							{	// top-left
								if (ModifierKeys != Keys.Control)
									_MouseCaptureMode = MouseCaptureMode.tl;
								else
									_MouseCaptureMode = MouseCaptureMode.tlR;
							}
							else if (rcsSelection[1].Contains(_ptMouseDown.X, _ptMouseDown.Y))
							{
								if (ModifierKeys != Keys.Control)
									_MouseCaptureMode = MouseCaptureMode.t;
								else
									_MouseCaptureMode = MouseCaptureMode.tR;
							}
							else if (rcsSelection[2].Contains(_ptMouseDown.X, _ptMouseDown.Y))
							{
								if (ModifierKeys != Keys.Control)
									_MouseCaptureMode = MouseCaptureMode.tr;
								else
									_MouseCaptureMode = MouseCaptureMode.trR;
							}
							else if (rcsSelection[3].Contains(_ptMouseDown.X, _ptMouseDown.Y))
							{
								if (ModifierKeys != Keys.Control)
									_MouseCaptureMode = MouseCaptureMode.r;
								else
									_MouseCaptureMode = MouseCaptureMode.rR;
							}
							else if (rcsSelection[4].Contains(_ptMouseDown.X, _ptMouseDown.Y))
							{
								if (ModifierKeys != Keys.Control)
									_MouseCaptureMode = MouseCaptureMode.br;
								else
									_MouseCaptureMode = MouseCaptureMode.brR;
							}
							else if (rcsSelection[5].Contains(_ptMouseDown.X, _ptMouseDown.Y))
							{
								if (ModifierKeys != Keys.Control)
									_MouseCaptureMode = MouseCaptureMode.b;
								else
									_MouseCaptureMode = MouseCaptureMode.bR;
							}
							else if (rcsSelection[6].Contains(_ptMouseDown.X, _ptMouseDown.Y))
							{
								if (ModifierKeys != Keys.Control)
									_MouseCaptureMode = MouseCaptureMode.bl;
								else
									_MouseCaptureMode = MouseCaptureMode.blR;
							}
							else if (rcsSelection[7].Contains(_ptMouseDown.X, _ptMouseDown.Y))
							{
								if (ModifierKeys != Keys.Control)
									_MouseCaptureMode = MouseCaptureMode.l;
								else
									_MouseCaptureMode = MouseCaptureMode.lR;
							}
							else
							{
								UngropSelectionNode();
								_MouseCaptureMode = MouseCaptureMode.Select;
							}
						}
					}
					else
					{
						_MouseCaptureMode = MouseCaptureMode.Select;
					}
				}
				else
				{
					// With the pan tool, idle or mid-drag, the press point is kept and the mode
					// becomes an active pan.
					if (_MouseCaptureMode != MouseCaptureMode.ZoomIn && _MouseCaptureMode != MouseCaptureMode.ZoomOut)
					{
						BeginPan(e.Location);
						_MouseCaptureMode = MouseCaptureMode.Pan;
						return;
					}
					// The zoom tools do nothing on a press; the release zooms around the release
					// point.
					if (_MouseCaptureMode == MouseCaptureMode.ZoomIn)
					{
						_MouseCaptureMode = MouseCaptureMode.ZoomIn;
						return;
					}
					if (_MouseCaptureMode == MouseCaptureMode.ZoomOut)
					{
						_MouseCaptureMode = MouseCaptureMode.ZoomOut;
						return;
					}
				}
				// e is the press point, so rc has zero size, and IntersectsWith then needs the
				// point strictly inside a child's rectangle. The loop runs from the end of the
				// child list, so later children win where they overlap.
				if (_MouseCaptureMode == MouseCaptureMode.Select)
				{
					Rectangle rc = new Rectangle(_ptMouseDown, new Size(e.X - _ptMouseDown.X, e.Y - _ptMouseDown.Y));
					MDataManipulator[] childs = _Hit == null ? null : _Hit.Childs;
					if (childs == null) return;
					MDataManipulator hitmnp = null;
					for (int i = childs.Length - 1; i >= 0; i--)
					{
						MDataManipulator mnp = childs[i];
						RectangleF rcChildPX = new RectangleF(
							mnp.GetLocationPX(_dc),
							mnp.GetDimensionPX(_dc));
						rcChildPX.Offset(_imageRect.Location);
						Rectangle rcSelection = new Rectangle((int)rcChildPX.Left, (int)rcChildPX.Top, (int)rcChildPX.Width, (int)rcChildPX.Height);
						if (rcSelection.IntersectsWith(rc))
						{
							hitmnp = mnp;
							break;
						}
					}
					// A miss clears the selection and keeps Select, which MouseMove turns into a
					// rubber band.
					SelectedChildMnp = hitmnp;
					if (hitmnp == null)
					{
						_MouseCaptureMode = MouseCaptureMode.Select;
						return;
					}
					// A hit is snapshotted as in the handle path and dragged at once, with Move or
					// MoveInline.
					_ptfLastInlineLocationINCH = _selectedChildMnp.PysicalInlineLocationINCH;
					_selectedChildMnp.PysicalInlineLocationINCH = _selectedChildMnp.PysicalInlineLocationINCH;
					_ptfLastInlineLocationINCH = _selectedChildMnp.PysicalInlineLocationINCH;
					RectangleF rcL;
					// id rc
					rcL = new RectangleF(
						_selectedChildMnp.GetHeaderedLocationPX(_dc),
						_selectedChildMnp.GetHeaderedDimensionPX(_dc));
					_ptLastSelectedNodeHeaderedLocation = new Point((int)rcL.Left, (int)rcL.Top);
					_szLastSelectedNodeHeaderedDimension = new Size((int)rcL.Width, (int)rcL.Height);
					// actual rc
					rcL = new RectangleF(
						_selectedChildMnp.GetLocationPX(_dc),
						_selectedChildMnp.GetDimensionPX(_dc));

					_ptLastSelectedNodeLocation = new Point((int)rcL.Left, (int)rcL.Top);
					_szLastSelectedNodeDimension = new Size((int)rcL.Width, (int)rcL.Height);
					if (ModifierKeys == Keys.Control)
						_MouseCaptureMode = MouseCaptureMode.MoveInline;
					else
						_MouseCaptureMode = MouseCaptureMode.Move;
				}
				// For Move, stores every child's headered rectangle at the press and the selected
				// child's index; the snapping in MouseMove measures against these fixed
				// rectangles, not against the moving ones.
				if (_mouseCaptureMode == MouseCaptureMode.Move)
				{
					if (_Hit == null || _Hit == null || _selectedChildMnp == null) return;
					_rcfsChildsMouseDown = null;
					MDataManipulator[] childs = _Hit.Childs;
					if (childs != null)
					{
						_rcfsChildsMouseDown = new RectangleF[childs.Length];
						for (int i = childs.Length - 1; i >= 0; i--)
						{
							MDataManipulator mnp = childs[i];
							_rcfsChildsMouseDown[i] = new RectangleF(
								mnp.GetHeaderedLocationPX(_dc),
								mnp.GetHeaderedDimensionPX(_dc));
							if (mnp == _selectedChildMnp)
								_selectedChildIndexMouseDown = i;
						}
						return;
					}
				}
			}
			else if (e.Button == MouseButtons.Right)
			{
				// A right press pans at once, whatever the tool; _bMouseRightMoved records whether
				// it moved, so a still click can open the menu.
				_ptMouseDown = e.Location;
				BeginPan(e.Location);
				_MouseCaptureMode = MouseCaptureMode.Pan;
				_bMouseRightMoved = false;
			}
		}

		private void pictureBox1_MouseUp(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{
				// Rubber-band release: the band from press to release selects the first child in
				// list order that intersects it. The loop stops at that child, so a band over
				// several children selects just one, and a band that meets none clears the
				// selection.
				if (_MouseCaptureMode == MouseCaptureMode.Select)
				{
					Rectangle rc = new Rectangle(_ptMouseDown, new Size(e.X - _ptMouseDown.X, e.Y - _ptMouseDown.Y));
					rc = GarroDex.MiracleUtility.UnZeroRectangle(rc);
					MDataManipulator[] childs = _Hit == null ? null : _Hit.Childs;
					if (childs == null) return;
					List<MDataManipulator> hitmnps = new List<MDataManipulator>();
					foreach (MDataManipulator mnp in childs)
					{
						RectangleF rcChildPX = new RectangleF(
							mnp.GetLocationPX(_dc),
							mnp.GetDimensionPX(_dc));
						rcChildPX.Offset(_imageRect.Location);
						Rectangle rcSelection = new Rectangle((int)rcChildPX.Left, (int)rcChildPX.Top, (int)rcChildPX.Width, (int)rcChildPX.Height);
						if (rcSelection.IntersectsWith(rc))
						{
							hitmnps.Add(mnp);
							break;
						}
					}
					if (hitmnps.Count <= 1)
					{
						if (hitmnps.Count == 1)
							SelectedChildMnp = hitmnps[0];
						else
							SelectedChildMnp = null;
					}
				}
				// A left-button pan ends on the idle pan tool; the zoom tools zoom at the release
				// point and stay active, setting the mode again to refresh the cursor; any other
				// left release returns to the idle selection tool.
				if (_MouseCaptureMode == MouseCaptureMode.Pan)
				{
					_MouseCaptureMode = MouseCaptureMode.PanEmpty;
					EndPan();
				}
				else if (_MouseCaptureMode == MouseCaptureMode.ZoomIn)
				{
					SetViewScale(new SizeF(_dc._viewScale.Width * 2.0f, _dc._viewScale.Height * 2.0f), e.Location);
					_MouseCaptureMode = _MouseCaptureMode;
				}
				else if (_MouseCaptureMode == MouseCaptureMode.ZoomOut)
				{
					SetViewScale(new SizeF(_dc._viewScale.Width / 2.0f, _dc._viewScale.Height / 2.0f), e.Location);
					_MouseCaptureMode = _MouseCaptureMode;
				}
				else
					_MouseCaptureMode = MouseCaptureMode.Empty;
			}
			else if (e.Button == MouseButtons.Right)
			{
				// A right-button pan returns to the selection tool, even when the pan tool was
				// active before.
				_MouseCaptureMode = MouseCaptureMode.Empty;
				EndPan();
			}
			// After every release: the undo flag is cleared, no rubber-band corner counts as
			// drawn, parent and callback are told, and the control repaints.
			_undoRedoHandled = false;
			_ptLastDraw = new Point(-1, -1);
			OnNotifyNodeEvent();
			this.Invalidate(true);
		}

		/// <summary>
		/// Without a button, only updates the cursor over the selection's handles; with one, acts
		/// on the mode chosen at the press. Nothing happens, panning included, while the HIT is
		/// null or has no child array.
		/// </summary>
		private void pictureBox1_MouseMove(object sender, MouseEventArgs e)
		{
			if (_hit == null) return;
			MDataManipulator[] childs = _Hit.Childs;
			if (childs == null) return;
			if (e.Button == MouseButtons.None)
			{
				if (_MouseCaptureMode != MouseCaptureMode.Pan &&
					_MouseCaptureMode != MouseCaptureMode.PanEmpty &&
					_MouseCaptureMode != MouseCaptureMode.ZoomIn &&
					_MouseCaptureMode != MouseCaptureMode.ZoomOut &&
					_selectedChildMnp != null)
				{
					Point pt = e.Location;
					RectangleF rc = new RectangleF(
						_selectedChildMnp.GetLocationPX(_dc),
						_selectedChildMnp.GetDimensionPX(_dc));
					rc.Offset(_imageRect.Location);
					Rectangle r = new Rectangle((int)rc.Left, (int)rc.Top, (int)rc.Width, (int)rc.Height);
					Rectangle[] rcsSelection = GetSelectionControlRects(r);
					if (rcsSelection == null) return;
					// Opposite handles share a cursor: 0 and 4 diagonal NW-SE, 1 and 5 vertical, 2
					// and 6 NE-SW, 3 and 7 horizontal; Ctrl picks the loaded cursors.
					if (
						rcsSelection[0].Contains(pt.X, pt.Y) ||
						rcsSelection[4].Contains(pt.X, pt.Y)
						)
					{	// top-left
						if (ModifierKeys != Keys.Control)
							pictureBox1.Cursor = Cursors.SizeNWSE;
						else
							pictureBox1.Cursor = _cursorLNWSE;
					}
					else if (
						rcsSelection[1].Contains(pt.X, pt.Y) ||
						rcsSelection[5].Contains(pt.X, pt.Y)
						)
					{
						if (ModifierKeys != Keys.Control)
							pictureBox1.Cursor = Cursors.SizeNS;
						else
							pictureBox1.Cursor = _cursorLNS;
					}
					else if (
						rcsSelection[2].Contains(pt.X, pt.Y) ||
						rcsSelection[6].Contains(pt.X, pt.Y)
						)
					{
						if (ModifierKeys != Keys.Control)
							pictureBox1.Cursor = Cursors.SizeNESW;
						else
							pictureBox1.Cursor = _cursorLNSW;
					}
					else if (
						rcsSelection[3].Contains(pt.X, pt.Y) ||
						rcsSelection[7].Contains(pt.X, pt.Y)
						)
					{
						if (ModifierKeys != Keys.Control)
							pictureBox1.Cursor = Cursors.SizeWE;
						else
							pictureBox1.Cursor = _cursorWE;
					}
					else
						pictureBox1.Cursor = Cursors.Arrow;
				}
				return;
			}
			bool shouldRedraw = false;
			SizeF mmSize = SizeF.Empty;
			SizeF pxSize = SizeF.Empty;
			switch (_MouseCaptureMode)
			{
				// The resize drags share one pattern. mmSize, in page pixels, is the press size
				// plus the pointer delta, added for right and bottom edges and subtracted for left
				// and top ones. Top and left drags also move the location by the delta, so the
				// opposite edge stays put: (100,100) sized 50x40, dragged by tlR from (100,100) to
				// (90,95), becomes (90,95) sized 60x45 with its bottom-right still at (150,140).
				case MouseCaptureMode.tlR:
					if (_undoRedoHandled == false)
					{
						_undoRedoHandled = true;
					}
					mmSize = new SizeF(_szLastSelectedNodeDimension.Width + (_ptMouseDown.X - e.X), _szLastSelectedNodeDimension.Height + (_ptMouseDown.Y - e.Y));
					// A size below 1 pixel means the dragged edge has crossed the opposite one.
					// The mode switches to the mirrored handle and the negative size is applied,
					// which flips the child. The press point and snapshots are rebased to the
					// current state, so the drag goes on from the new edge.
					if (mmSize.Width < 1 && mmSize.Height < 1)
					{
						_MouseCaptureMode = MouseCaptureMode.brR;
						SelectedNodeRectangle = new Rectangle(new Point(_ptLastSelectedNodeLocation.X + (e.X - _ptMouseDown.X), _ptLastSelectedNodeLocation.Y + (e.Y - _ptMouseDown.Y)), GarroDex.MiracleUtility.SzFToSz(mmSize));
						_ptMouseDown = e.Location;
						_ptLastSelectedNodeLocation = SelectedNodeRectangle.Location;
						_szLastSelectedNodeDimension = SelectedNodeRectangle.Size;
						shouldRedraw = true;
					}
					else if (mmSize.Width < 1)
					{
						_MouseCaptureMode = MouseCaptureMode.trR;
						SelectedNodeRectangle = new Rectangle(new Point(_ptLastSelectedNodeLocation.X + (e.X - _ptMouseDown.X), _ptLastSelectedNodeLocation.Y + (e.Y - _ptMouseDown.Y)), GarroDex.MiracleUtility.SzFToSz(mmSize));
						_ptMouseDown = e.Location;
						_ptLastSelectedNodeLocation = SelectedNodeRectangle.Location;
						_szLastSelectedNodeDimension = SelectedNodeRectangle.Size;
						shouldRedraw = true;
					}
					else if (mmSize.Height < 1)
					{
						_MouseCaptureMode = MouseCaptureMode.blR;
						SelectedNodeRectangle = new Rectangle(new Point(_ptLastSelectedNodeLocation.X + (e.X - _ptMouseDown.X), _ptLastSelectedNodeLocation.Y + (e.Y - _ptMouseDown.Y)), GarroDex.MiracleUtility.SzFToSz(mmSize));
						_ptMouseDown = e.Location;
						_ptLastSelectedNodeLocation = SelectedNodeRectangle.Location;
						_szLastSelectedNodeDimension = SelectedNodeRectangle.Size;
						shouldRedraw = true;
					}
					else
					{
						SelectedNodeRectangle = new Rectangle(new Point(_ptLastSelectedNodeLocation.X + (e.X - _ptMouseDown.X), _ptLastSelectedNodeLocation.Y + (e.Y - _ptMouseDown.Y)), GarroDex.MiracleUtility.SzFToSz(mmSize));
						// Ordinary Ctrl drags set the child's Repeat flag; plain drags do not.
						_selectedChildMnp.Repeat = true;
						shouldRedraw = true;
					}
					break;

				case MouseCaptureMode.tR:
					if (_undoRedoHandled == false)
					{
						_undoRedoHandled = true;
					}
					mmSize = new SizeF(_szLastSelectedNodeDimension.Width, _szLastSelectedNodeDimension.Height + (_ptMouseDown.Y - e.Y));
					if (mmSize.Height < 1)
					{
						_MouseCaptureMode = MouseCaptureMode.bR;
						SelectedNodeRectangle = new Rectangle(new Point(_ptLastSelectedNodeLocation.X, _ptLastSelectedNodeLocation.Y + (e.Y - _ptMouseDown.Y)), GarroDex.MiracleUtility.SzFToSz(mmSize));
						_ptMouseDown.Y = e.Y;
						_ptLastSelectedNodeLocation = SelectedNodeRectangle.Location;
						_szLastSelectedNodeDimension = SelectedNodeRectangle.Size;
						shouldRedraw = true;
						break;
					}
					SelectedNodeRectangle = new Rectangle(new Point(_ptLastSelectedNodeLocation.X, _ptLastSelectedNodeLocation.Y + (e.Y - _ptMouseDown.Y)), GarroDex.MiracleUtility.SzFToSz(mmSize));
					_selectedChildMnp.Repeat = true;
					shouldRedraw = true;
					break;

				case MouseCaptureMode.trR:
					if (_undoRedoHandled == false)
					{
						_undoRedoHandled = true;
					}
					mmSize = new SizeF(_szLastSelectedNodeDimension.Width + (e.X - _ptMouseDown.X), _szLastSelectedNodeDimension.Height + (_ptMouseDown.Y - e.Y));
					if (mmSize.Width < 1 && mmSize.Height < 1)
					{
						_MouseCaptureMode = MouseCaptureMode.blR;
						SelectedNodeRectangle = new Rectangle(new Point(_ptLastSelectedNodeLocation.X, _ptLastSelectedNodeLocation.Y + (e.Y - _ptMouseDown.Y)), GarroDex.MiracleUtility.SzFToSz(mmSize));
						_ptMouseDown = e.Location;
						_ptLastSelectedNodeLocation = SelectedNodeRectangle.Location;
						_szLastSelectedNodeDimension = SelectedNodeRectangle.Size;
						shouldRedraw = true;
					}
					else if (mmSize.Width < 1)
					{
						_MouseCaptureMode = MouseCaptureMode.tlR;
						SelectedNodeRectangle = new Rectangle(new Point(_ptLastSelectedNodeLocation.X, _ptLastSelectedNodeLocation.Y + (e.Y - _ptMouseDown.Y)), GarroDex.MiracleUtility.SzFToSz(mmSize));
						_ptMouseDown = e.Location;
						_ptLastSelectedNodeLocation = SelectedNodeRectangle.Location;
						_szLastSelectedNodeDimension = SelectedNodeRectangle.Size;
						shouldRedraw = true;
					}
					else if (mmSize.Height < 1)
					{
						_MouseCaptureMode = MouseCaptureMode.brR;
						SelectedNodeRectangle = new Rectangle(new Point(_ptLastSelectedNodeLocation.X, _ptLastSelectedNodeLocation.Y + (e.Y - _ptMouseDown.Y)), GarroDex.MiracleUtility.SzFToSz(mmSize));
						_ptMouseDown = e.Location;
						_ptLastSelectedNodeLocation = SelectedNodeRectangle.Location;
						_szLastSelectedNodeDimension = SelectedNodeRectangle.Size;
						shouldRedraw = true;
					}
					else
					{
						SelectedNodeRectangle = new Rectangle(new Point(_ptLastSelectedNodeLocation.X, _ptLastSelectedNodeLocation.Y + (e.Y - _ptMouseDown.Y)), GarroDex.MiracleUtility.SzFToSz(mmSize));
						_selectedChildMnp.Repeat = true;
						shouldRedraw = true;
					}
					break;

				case MouseCaptureMode.rR:
					if (_undoRedoHandled == false)
					{
						_undoRedoHandled = true;
					}
					mmSize = new SizeF(_szLastSelectedNodeDimension.Width + (e.X - _ptMouseDown.X), _szLastSelectedNodeDimension.Height);
					// Width 50, pressed at x 200 and dragged to x 140, gives width -10: the mode
					// becomes lR with press x 140, and the setter flips the child and stores width
					// 10 with X moved 10 left. Further drags to the left then widen it from there.
					if (mmSize.Width < 1)
					{
						_MouseCaptureMode = MouseCaptureMode.lR;
						_ptMouseDown.X = e.X;
						SelectedNodeRectangle = new Rectangle(_ptLastSelectedNodeLocation, GarroDex.MiracleUtility.SzFToSz(mmSize));
						_ptLastSelectedNodeLocation = SelectedNodeRectangle.Location;
						_szLastSelectedNodeDimension = SelectedNodeRectangle.Size;
						shouldRedraw = true;
					}
					else
					{
						SelectedNodeRectangle = new Rectangle(_ptLastSelectedNodeLocation, GarroDex.MiracleUtility.SzFToSz(mmSize));
						_selectedChildMnp.Repeat = true;
						shouldRedraw = true;
					}
					break;

				case MouseCaptureMode.brR:
					if (_undoRedoHandled == false)
					{
						_undoRedoHandled = true;
					}
					mmSize = new SizeF(_szLastSelectedNodeDimension.Width + (e.X - _ptMouseDown.X), _szLastSelectedNodeDimension.Height + (e.Y - _ptMouseDown.Y));
					if (mmSize.Width < 1 && mmSize.Height < 1)
					{
						_MouseCaptureMode = MouseCaptureMode.tlR;
						SelectedNodeRectangle = new Rectangle(_ptLastSelectedNodeLocation, GarroDex.MiracleUtility.SzFToSz(mmSize));
						_ptMouseDown = e.Location;
						_ptLastSelectedNodeLocation = SelectedNodeRectangle.Location;
						_szLastSelectedNodeDimension = SelectedNodeRectangle.Size;
						shouldRedraw = true;
					}
					else if (mmSize.Width < 1)
					{
						_MouseCaptureMode = MouseCaptureMode.blR;
						SelectedNodeRectangle = new Rectangle(_ptLastSelectedNodeLocation, GarroDex.MiracleUtility.SzFToSz(mmSize));
						_ptMouseDown = e.Location;
						_ptLastSelectedNodeLocation = SelectedNodeRectangle.Location;
						_szLastSelectedNodeDimension = SelectedNodeRectangle.Size;
						shouldRedraw = true;
					}
					else if (mmSize.Height < 1)
					{
						_MouseCaptureMode = MouseCaptureMode.trR;
						SelectedNodeRectangle = new Rectangle(_ptLastSelectedNodeLocation, GarroDex.MiracleUtility.SzFToSz(mmSize));
						_ptMouseDown = e.Location;
						_ptLastSelectedNodeLocation = SelectedNodeRectangle.Location;
						_szLastSelectedNodeDimension = SelectedNodeRectangle.Size;
						shouldRedraw = true;
					}
					else
					{
						SelectedNodeRectangle = new Rectangle(_ptLastSelectedNodeLocation, GarroDex.MiracleUtility.SzFToSz(mmSize));
						_selectedChildMnp.Repeat = true;
						shouldRedraw = true;
					}
					break;

				case MouseCaptureMode.bR:
					if (_undoRedoHandled == false)
					{
						_undoRedoHandled = true;
					}
					mmSize = new SizeF(_szLastSelectedNodeDimension.Width, _szLastSelectedNodeDimension.Height + (e.Y - _ptMouseDown.Y));
					if (mmSize.Height < 1)
					{
						_MouseCaptureMode = MouseCaptureMode.tR;
						_ptMouseDown.Y = e.Y;
						SelectedNodeRectangle = new Rectangle(_ptLastSelectedNodeLocation, GarroDex.MiracleUtility.SzFToSz(mmSize));
						_ptLastSelectedNodeLocation = SelectedNodeRectangle.Location;
						_szLastSelectedNodeDimension = SelectedNodeRectangle.Size;
						shouldRedraw = true;
					}
					else
					{
						SelectedNodeRectangle = new Rectangle(_ptLastSelectedNodeLocation, GarroDex.MiracleUtility.SzFToSz(mmSize));
						_selectedChildMnp.Repeat = true;
						shouldRedraw = true;
					}
					break;

				case MouseCaptureMode.blR:
					if (_undoRedoHandled == false)
					{
						_undoRedoHandled = true;
					}
					mmSize = new SizeF(_szLastSelectedNodeDimension.Width + (_ptMouseDown.X - e.X), _szLastSelectedNodeDimension.Height + (e.Y - _ptMouseDown.Y));
					if (mmSize.Width < 1 && mmSize.Height < 1)
					{
						_MouseCaptureMode = MouseCaptureMode.trR;
						SelectedNodeRectangle = new Rectangle(new Point(_ptLastSelectedNodeLocation.X + (e.X - _ptMouseDown.X), _ptLastSelectedNodeLocation.Y), GarroDex.MiracleUtility.SzFToSz(mmSize));
						_ptMouseDown = e.Location;
						_ptLastSelectedNodeLocation = SelectedNodeRectangle.Location;
						_szLastSelectedNodeDimension = SelectedNodeRectangle.Size;
						shouldRedraw = true;
					}
					else if (mmSize.Width < 1)
					{
						_MouseCaptureMode = MouseCaptureMode.brR;
						SelectedNodeRectangle = new Rectangle(new Point(_ptLastSelectedNodeLocation.X + (e.X - _ptMouseDown.X), _ptLastSelectedNodeLocation.Y), GarroDex.MiracleUtility.SzFToSz(mmSize));
						_ptMouseDown = e.Location;
						_ptLastSelectedNodeLocation = SelectedNodeRectangle.Location;
						_szLastSelectedNodeDimension = SelectedNodeRectangle.Size;
						shouldRedraw = true;
					}
					else if (mmSize.Height < 1)
					{
						_MouseCaptureMode = MouseCaptureMode.tlR;
						SelectedNodeRectangle = new Rectangle(new Point(_ptLastSelectedNodeLocation.X + (e.X - _ptMouseDown.X), _ptLastSelectedNodeLocation.Y), GarroDex.MiracleUtility.SzFToSz(mmSize));
						_ptMouseDown = e.Location;
						_ptLastSelectedNodeLocation = SelectedNodeRectangle.Location;
						_szLastSelectedNodeDimension = SelectedNodeRectangle.Size;
						shouldRedraw = true;
					}
					else
					{
						SelectedNodeRectangle = new Rectangle(new Point(_ptLastSelectedNodeLocation.X + (e.X - _ptMouseDown.X), _ptLastSelectedNodeLocation.Y), GarroDex.MiracleUtility.SzFToSz(mmSize));
						_selectedChildMnp.Repeat = true;
						shouldRedraw = true;
					}
					break;

				case MouseCaptureMode.lR:
					if (_undoRedoHandled == false)
					{
						_undoRedoHandled = true;
					}
					mmSize = new SizeF(_szLastSelectedNodeDimension.Width + (_ptMouseDown.X - e.X), _szLastSelectedNodeDimension.Height);
					if (mmSize.Width < 1)
					{
						_MouseCaptureMode = MouseCaptureMode.rR;
						SelectedNodeRectangle = new Rectangle(new Point(_ptLastSelectedNodeLocation.X + (e.X - _ptMouseDown.X), _ptLastSelectedNodeLocation.Y), GarroDex.MiracleUtility.SzFToSz(mmSize));
						_ptMouseDown.X = e.X;
						_ptLastSelectedNodeLocation = SelectedNodeRectangle.Location;
						_szLastSelectedNodeDimension = SelectedNodeRectangle.Size;
						shouldRedraw = true;
					}
					else
					{
						SelectedNodeRectangle = new Rectangle(new Point(_ptLastSelectedNodeLocation.X + (e.X - _ptMouseDown.X), _ptLastSelectedNodeLocation.Y), GarroDex.MiracleUtility.SzFToSz(mmSize));
						_selectedChildMnp.Repeat = true;
						shouldRedraw = true;
					}
					break;

				case MouseCaptureMode.tl:
					if (_undoRedoHandled == false)
					{
						_undoRedoHandled = true;
					}
					mmSize = new SizeF(_szLastSelectedNodeDimension.Width + (_ptMouseDown.X - e.X), _szLastSelectedNodeDimension.Height + (_ptMouseDown.Y - e.Y));
					if (mmSize.Width < 1 && mmSize.Height < 1)
					{
						_MouseCaptureMode = MouseCaptureMode.br;
						// Plain handles go through the ForScale properties, which call
						// SetDimensionPXForScale before setting the rectangle.
						SelectedNodeRectangleForScale = new Rectangle(new Point(_ptLastSelectedNodeLocation.X + (e.X - _ptMouseDown.X), _ptLastSelectedNodeLocation.Y + (e.Y - _ptMouseDown.Y)), GarroDex.MiracleUtility.SzFToSz(mmSize));
						_ptMouseDown = e.Location;
						_ptLastSelectedNodeLocation = SelectedNodeRectangleForScale.Location;
						_szLastSelectedNodeDimension = SelectedNodeRectangleForScale.Size;
						shouldRedraw = true;
					}
					else if (mmSize.Width < 1)
					{
						_MouseCaptureMode = MouseCaptureMode.tr;
						SelectedNodeRectangleForScale = new Rectangle(new Point(_ptLastSelectedNodeLocation.X + (e.X - _ptMouseDown.X), _ptLastSelectedNodeLocation.Y + (e.Y - _ptMouseDown.Y)), GarroDex.MiracleUtility.SzFToSz(mmSize));
						_ptMouseDown = e.Location;
						_ptLastSelectedNodeLocation = SelectedNodeRectangleForScale.Location;
						_szLastSelectedNodeDimension = SelectedNodeRectangleForScale.Size;
						shouldRedraw = true;
					}
					else if (mmSize.Height < 1)
					{
						_MouseCaptureMode = MouseCaptureMode.bl;
						SelectedNodeRectangleForScale = new Rectangle(new Point(_ptLastSelectedNodeLocation.X + (e.X - _ptMouseDown.X), _ptLastSelectedNodeLocation.Y + (e.Y - _ptMouseDown.Y)), GarroDex.MiracleUtility.SzFToSz(mmSize));
						_ptMouseDown = e.Location;
						_ptLastSelectedNodeLocation = SelectedNodeRectangleForScale.Location;
						_szLastSelectedNodeDimension = SelectedNodeRectangleForScale.Size;
						shouldRedraw = true;
					}
					else
					{
						SelectedNodeRectangleForScale = new Rectangle(new Point(_ptLastSelectedNodeLocation.X + (e.X - _ptMouseDown.X), _ptLastSelectedNodeLocation.Y + (e.Y - _ptMouseDown.Y)), GarroDex.MiracleUtility.SzFToSz(mmSize));
						shouldRedraw = true;
					}
					break;

				case MouseCaptureMode.t:
					if (_undoRedoHandled == false)
					{
						_undoRedoHandled = true;
					}
					mmSize = new SizeF(_szLastSelectedNodeDimension.Width, _szLastSelectedNodeDimension.Height + (_ptMouseDown.Y - e.Y));
					if (mmSize.Height < 1)
					{
						_MouseCaptureMode = MouseCaptureMode.b;
						SelectedNodeRectangleForScale = new Rectangle(new Point(_ptLastSelectedNodeLocation.X, _ptLastSelectedNodeLocation.Y + (e.Y - _ptMouseDown.Y)), GarroDex.MiracleUtility.SzFToSz(mmSize));
						_ptMouseDown.Y = e.Y;
						_ptLastSelectedNodeLocation = SelectedNodeRectangleForScale.Location;
						_szLastSelectedNodeDimension = SelectedNodeRectangleForScale.Size;
						shouldRedraw = true;
					}
					else
					{
						// Edge handles use the WithoutWHRatio property directly; the ForScale
						// setter forwards to it, so corner and edge drags apply the size the same
						// way.
						SelectedNodeRectangleForScaleWithoutWHRatio = new Rectangle(new Point(_ptLastSelectedNodeLocation.X, _ptLastSelectedNodeLocation.Y + (e.Y - _ptMouseDown.Y)), GarroDex.MiracleUtility.SzFToSz(mmSize));
						shouldRedraw = true;
					}
					break;

				case MouseCaptureMode.tr:
					if (_undoRedoHandled == false)
					{
						_undoRedoHandled = true;
					}
					mmSize = new SizeF(_szLastSelectedNodeDimension.Width + (e.X - _ptMouseDown.X), _szLastSelectedNodeDimension.Height + (_ptMouseDown.Y - e.Y));
					if (mmSize.Width < 1 && mmSize.Height < 1)
					{
						_MouseCaptureMode = MouseCaptureMode.bl;
						SelectedNodeRectangleForScale = new Rectangle(new Point(_ptLastSelectedNodeLocation.X, _ptLastSelectedNodeLocation.Y + (e.Y - _ptMouseDown.Y)), GarroDex.MiracleUtility.SzFToSz(mmSize));
						_ptMouseDown = e.Location;
						_ptLastSelectedNodeLocation = SelectedNodeRectangleForScale.Location;
						_szLastSelectedNodeDimension = SelectedNodeRectangleForScale.Size;
						shouldRedraw = true;
					}
					else if (mmSize.Width < 1)
					{
						_MouseCaptureMode = MouseCaptureMode.tl;
						SelectedNodeRectangleForScale = new Rectangle(new Point(_ptLastSelectedNodeLocation.X, _ptLastSelectedNodeLocation.Y + (e.Y - _ptMouseDown.Y)), GarroDex.MiracleUtility.SzFToSz(mmSize));
						_ptMouseDown = e.Location;
						_ptLastSelectedNodeLocation = SelectedNodeRectangleForScale.Location;
						_szLastSelectedNodeDimension = SelectedNodeRectangleForScale.Size;
						shouldRedraw = true;
					}
					else if (mmSize.Height < 1)
					{
						_MouseCaptureMode = MouseCaptureMode.br;
						SelectedNodeRectangleForScale = new Rectangle(new Point(_ptLastSelectedNodeLocation.X, _ptLastSelectedNodeLocation.Y + (e.Y - _ptMouseDown.Y)), GarroDex.MiracleUtility.SzFToSz(mmSize));
						_ptMouseDown = e.Location;
						_ptLastSelectedNodeLocation = SelectedNodeRectangleForScale.Location;
						_szLastSelectedNodeDimension = SelectedNodeRectangleForScale.Size;
						shouldRedraw = true;
					}
					else
					{
						SelectedNodeRectangleForScale = new Rectangle(new Point(_ptLastSelectedNodeLocation.X, _ptLastSelectedNodeLocation.Y + (e.Y - _ptMouseDown.Y)), GarroDex.MiracleUtility.SzFToSz(mmSize));
						shouldRedraw = true;
					}
					break;

				case MouseCaptureMode.r:
					if (_undoRedoHandled == false)
					{
						_undoRedoHandled = true;
					}
					mmSize = new SizeF(_szLastSelectedNodeDimension.Width + (e.X - _ptMouseDown.X), _szLastSelectedNodeDimension.Height);
					if (mmSize.Width < 1)
					{
						_MouseCaptureMode = MouseCaptureMode.l;
						_ptMouseDown.X = e.X;
						SelectedNodeRectangleForScale = new Rectangle(_ptLastSelectedNodeLocation, GarroDex.MiracleUtility.SzFToSz(mmSize));
						_ptLastSelectedNodeLocation = SelectedNodeRectangleForScale.Location;
						_szLastSelectedNodeDimension = SelectedNodeRectangleForScale.Size;
						shouldRedraw = true;
					}
					else
					{
						SelectedNodeRectangleForScaleWithoutWHRatio = new Rectangle(_ptLastSelectedNodeLocation, GarroDex.MiracleUtility.SzFToSz(mmSize));
						shouldRedraw = true;
					}
					break;

				case MouseCaptureMode.br:
					if (_undoRedoHandled == false)
					{
						_undoRedoHandled = true;
					}
					mmSize = new SizeF(_szLastSelectedNodeDimension.Width + (e.X - _ptMouseDown.X), _szLastSelectedNodeDimension.Height + (e.Y - _ptMouseDown.Y));
					if (mmSize.Width < 1 && mmSize.Height < 1)
					{
						_MouseCaptureMode = MouseCaptureMode.tl;
						SelectedNodeRectangleForScale = new Rectangle(_ptLastSelectedNodeLocation, GarroDex.MiracleUtility.SzFToSz(mmSize));
						_ptMouseDown = e.Location;
						_ptLastSelectedNodeLocation = SelectedNodeRectangleForScale.Location;
						_szLastSelectedNodeDimension = SelectedNodeRectangleForScale.Size;
						shouldRedraw = true;
					}
					else if (mmSize.Width < 1)
					{
						_MouseCaptureMode = MouseCaptureMode.bl;
						SelectedNodeRectangleForScale = new Rectangle(_ptLastSelectedNodeLocation, GarroDex.MiracleUtility.SzFToSz(mmSize));
						_ptMouseDown = e.Location;
						_ptLastSelectedNodeLocation = SelectedNodeRectangleForScale.Location;
						_szLastSelectedNodeDimension = SelectedNodeRectangleForScale.Size;
						shouldRedraw = true;
					}
					else if (mmSize.Height < 1)
					{
						_MouseCaptureMode = MouseCaptureMode.tr;
						SelectedNodeRectangleForScale = new Rectangle(_ptLastSelectedNodeLocation, GarroDex.MiracleUtility.SzFToSz(mmSize));
						_ptMouseDown = e.Location;
						_ptLastSelectedNodeLocation = SelectedNodeRectangleForScale.Location;
						_szLastSelectedNodeDimension = SelectedNodeRectangleForScale.Size;
						shouldRedraw = true;
					}
					else
					{
						SelectedNodeRectangleForScale = new Rectangle(_ptLastSelectedNodeLocation, GarroDex.MiracleUtility.SzFToSz(mmSize));
						shouldRedraw = true;
					}
					break;

				case MouseCaptureMode.b:
					if (_undoRedoHandled == false)
					{
						_undoRedoHandled = true;
					}
					mmSize = new SizeF(_szLastSelectedNodeDimension.Width, _szLastSelectedNodeDimension.Height + (e.Y - _ptMouseDown.Y));
					if (mmSize.Height < 1)
					{
						_MouseCaptureMode = MouseCaptureMode.t;
						_ptMouseDown.Y = e.Y;
						SelectedNodeRectangleForScale = new Rectangle(_ptLastSelectedNodeLocation, GarroDex.MiracleUtility.SzFToSz(mmSize));
						_ptLastSelectedNodeLocation = SelectedNodeRectangleForScale.Location;
						_szLastSelectedNodeDimension = SelectedNodeRectangleForScale.Size;
						shouldRedraw = true;
					}
					else
					{
						SelectedNodeRectangleForScaleWithoutWHRatio = new Rectangle(_ptLastSelectedNodeLocation, GarroDex.MiracleUtility.SzFToSz(mmSize));
						shouldRedraw = true;
					}
					break;

				case MouseCaptureMode.bl:
					if (_undoRedoHandled == false)
					{
						_undoRedoHandled = true;
					}
					mmSize = new SizeF(_szLastSelectedNodeDimension.Width + (_ptMouseDown.X - e.X), _szLastSelectedNodeDimension.Height + (e.Y - _ptMouseDown.Y));
					if (mmSize.Width < 1 && mmSize.Height < 1)
					{
						_MouseCaptureMode = MouseCaptureMode.tr;
						SelectedNodeRectangleForScale = new Rectangle(new Point(_ptLastSelectedNodeLocation.X + (e.X - _ptMouseDown.X), _ptLastSelectedNodeLocation.Y), GarroDex.MiracleUtility.SzFToSz(mmSize));
						_ptMouseDown = e.Location;
						_ptLastSelectedNodeLocation = SelectedNodeRectangleForScale.Location;
						_szLastSelectedNodeDimension = SelectedNodeRectangleForScale.Size;
						shouldRedraw = true;
					}
					else if (mmSize.Width < 1)
					{
						_MouseCaptureMode = MouseCaptureMode.br;
						SelectedNodeRectangleForScale = new Rectangle(new Point(_ptLastSelectedNodeLocation.X + (e.X - _ptMouseDown.X), _ptLastSelectedNodeLocation.Y), GarroDex.MiracleUtility.SzFToSz(mmSize));
						_ptMouseDown = e.Location;
						_ptLastSelectedNodeLocation = SelectedNodeRectangleForScale.Location;
						_szLastSelectedNodeDimension = SelectedNodeRectangleForScale.Size;
						shouldRedraw = true;
					}
					else if (mmSize.Height < 1)
					{
						_MouseCaptureMode = MouseCaptureMode.tl;
						SelectedNodeRectangleForScale = new Rectangle(new Point(_ptLastSelectedNodeLocation.X + (e.X - _ptMouseDown.X), _ptLastSelectedNodeLocation.Y), GarroDex.MiracleUtility.SzFToSz(mmSize));
						_ptMouseDown = e.Location;
						_ptLastSelectedNodeLocation = SelectedNodeRectangleForScale.Location;
						_szLastSelectedNodeDimension = SelectedNodeRectangleForScale.Size;
						shouldRedraw = true;
					}
					else
					{
						SelectedNodeRectangleForScale = new Rectangle(new Point(_ptLastSelectedNodeLocation.X + (e.X - _ptMouseDown.X), _ptLastSelectedNodeLocation.Y), GarroDex.MiracleUtility.SzFToSz(mmSize));
						shouldRedraw = true;
					}
					break;

				case MouseCaptureMode.l:
					if (_undoRedoHandled == false)
					{
						_undoRedoHandled = true;
					}
					mmSize = new SizeF(_szLastSelectedNodeDimension.Width + (_ptMouseDown.X - e.X), _szLastSelectedNodeDimension.Height);
					if (mmSize.Width < 1)
					{
						_MouseCaptureMode = MouseCaptureMode.r;
						SelectedNodeRectangleForScale = new Rectangle(new Point(_ptLastSelectedNodeLocation.X + (e.X - _ptMouseDown.X), _ptLastSelectedNodeLocation.Y), GarroDex.MiracleUtility.SzFToSz(mmSize));
						_ptMouseDown.X = e.X;
						_ptLastSelectedNodeLocation = SelectedNodeRectangleForScale.Location;
						_szLastSelectedNodeDimension = SelectedNodeRectangleForScale.Size;
						shouldRedraw = true;
					}
					else
					{
						SelectedNodeRectangleForScaleWithoutWHRatio = new Rectangle(new Point(_ptLastSelectedNodeLocation.X + (e.X - _ptMouseDown.X), _ptLastSelectedNodeLocation.Y), GarroDex.MiracleUtility.SzFToSz(mmSize));
						shouldRedraw = true;
					}
					break;

				case MouseCaptureMode.Move:
					if (_undoRedoHandled == false)
					{
						_undoRedoHandled = true;
					}
					if (_selectedChildMnp != null)
					{
						PointF pos = new PointF(
							_ptLastSelectedNodeHeaderedLocation.X + (e.X - _ptMouseDown.X),
							_ptLastSelectedNodeHeaderedLocation.Y + (e.Y - _ptMouseDown.Y)
							);

						PointF prePos = _selectedChildMnp.GetHeaderedLocationPX(_dc);
						// The dragged headered location, the press position plus the pointer
						// delta, goes through ReLocalizer with 10 as the snapping distance,
						// together with the HIT's size and the children's press-time rectangles.
						float x = ReLocalizer.reqLocXfloat(
							_hit.GetHeaderedDimensionPX(_dc),
							_rcfsChildsMouseDown,
							_selectedChildIndexMouseDown,
							10,	// snapping
							new PointF(
								(float)(_ptLastSelectedNodeHeaderedLocation.X + (e.X - _ptMouseDown.X)),
								(float)(_ptLastSelectedNodeHeaderedLocation.Y + (e.Y - _ptMouseDown.Y))
							)
						);
						float y = ReLocalizer.reqLocYfloat(
							_hit.GetDimensionPX(_dc),
							_rcfsChildsMouseDown,
							_selectedChildIndexMouseDown,
							10,	// snapping
							new PointF(
								(float)(_ptLastSelectedNodeHeaderedLocation.X + (e.X - _ptMouseDown.X)),
								(float)(_ptLastSelectedNodeHeaderedLocation.Y + (e.Y - _ptMouseDown.Y))
							)
						);

						_selectedChildMnp.SetHeaderedLocationPX(new PointF(x, y), _dc);
						shouldRedraw = true;

					}
					break;

				case MouseCaptureMode.MoveInline:
					if (_undoRedoHandled == false)
					{
						_undoRedoHandled = true;
					}
					if (_selectedChildMnp != null)
					{
						// Drag pixels divided by scale times DPI give inches: at scale 1 and 96
						// dpi a 48-pixel drag moves the inline location by 0.5 inch, and at scale
						// 2 by 0.25 inch.
						_selectedChildMnp.PysicalInlineLocationINCH = new PointF(
							_ptfLastInlineLocationINCH.X +
								((e.X - _ptMouseDown.X) / (_dc._viewScale.Width * _dc._printResolution.Width)),
							_ptfLastInlineLocationINCH.Y +
								((e.Y - _ptMouseDown.Y) / (_dc._viewScale.Height * _dc._printResolution.Height))
							);
						shouldRedraw = true;
					}
					break;

				case MouseCaptureMode.Pan:
					Pan(e.Location);
					// Marks a right-button pan as moved, so its click does not open the menu.
					if (e.Button == MouseButtons.Right)
						_bMouseRightMoved = true;
					break;

				case MouseCaptureMode.Select:
					// The rubber band is drawn straight onto the picture box with a dash-dot-dot
					// pen: the band to the last corner is drawn again before the band to the
					// current point, and the current point is kept for the next move.
					GDI32.GDI32 gdi = new GDI32.GDI32();
					gdi.PenStyle = GDI32.PenStyles.PS_DASHDOTDOT;
					if (_ptLastDraw.X != -1 && _ptLastDraw.Y != -1)
					{
						gdi.DrawRectangle(pictureBox1.CreateGraphics(), _ptMouseDown, _ptLastDraw);
					}
					gdi.DrawRectangle(pictureBox1.CreateGraphics(), _ptMouseDown, e.Location);
					_ptLastDraw = e.Location;
					break;
			}
			//================================[ switch ]
			if (shouldRedraw)
				this.Invalidate(true);
		}

		/// <summary>
		/// The child's rectangle in page pixels, truncated to integers, or Rectangle.Empty without
		/// a selection; the setter forwards to SelectedNodeRectangleForScaleWithoutWHRatio.
		/// </summary>
		private Rectangle SelectedNodeRectangleForScale
		{
			get
			{
				if (_selectedChildMnp == null)
					return Rectangle.Empty;
				RectangleF rc = _selectedChildMnp.GetRectanglePX(_dc);
				return new Rectangle((int)rc.X, (int)rc.Y, (int)rc.Width, (int)rc.Height);
			}
			set
			{
				SelectedNodeRectangleForScaleWithoutWHRatio = value;
			}
		}

		private Rectangle SelectedNodeRectangleForScaleWithoutWHRatio
		{
			get
			{
				if (_selectedChildMnp == null)
					return Rectangle.Empty;
				RectangleF rc = _selectedChildMnp.GetRectanglePX(_dc);
				return new Rectangle((int)rc.X, (int)rc.Y, (int)rc.Width, (int)rc.Height);
			}
			// Applies a dragged rectangle that may have a negative size. A zero side becomes -1,
			// so it counts as crossed; a negative side flips the child on that axis and is made
			// positive with the origin moved back by it, so the rectangle covers the same span:
			// width -10 at X 150 becomes width 10 at X 140. The size then goes through
			// SetDimensionPXForScale and the rectangle through SetRectanglePX.
			set
			{
				if (_selectedChildMnp == null)
					return;
				_selectedChildMnp.GetRectanglePX(_dc);

				bool bFlipHorizontal = false;
				bool bFlipVertical = false;
				if (value.Width == 0) value.Width = -1;
				if (value.Height == 0) value.Height = -1;
				if (value.Width < 0)
				{
					bFlipHorizontal = true;
					value.Width *= -1;
					value.X -= value.Width;
				}
				if (value.Height < 0)
				{
					bFlipVertical = true;
					value.Height *= -1;
					value.Y -= value.Height;
				}
				if (bFlipHorizontal) _selectedChildMnp.FlipHorizontalAdd();
				if (bFlipVertical) _selectedChildMnp.FlipVerticalAdd();
				_selectedChildMnp.SetDimensionPXForScale(value.Size, _dc);
				_selectedChildMnp.SetRectanglePX(value, _dc);
			}
		}

		private Rectangle SelectedNodeRectangle
		{
			get
			{
				if (_selectedChildMnp == null)
					return Rectangle.Empty;
				RectangleF rc = _selectedChildMnp.GetRectanglePX(_dc);
				return new Rectangle((int)rc.X, (int)rc.Y, (int)rc.Width, (int)rc.Height);
			}
			// Same flip and making positive as the ForScale setter, but only SetRectanglePX is
			// called; the Ctrl resize modes use this path.
			set
			{
				if (_selectedChildMnp == null)
					return;
				_selectedChildMnp.GetRectanglePX(_dc);

				bool bFlipHorizontal = false;
				bool bFlipVertical = false;
				if (value.Width == 0) value.Width = -1;
				if (value.Height == 0) value.Height = -1;
				if (value.Width < 0)
				{
					bFlipHorizontal = true;
					value.Width *= -1;
					value.X -= value.Width;
				}
				if (value.Height < 0)
				{
					bFlipVertical = true;
					value.Height *= -1;
					value.Y -= value.Height;
				}
				if (bFlipHorizontal) _selectedChildMnp.FlipHorizontalAdd();
				if (bFlipVertical) _selectedChildMnp.FlipVerticalAdd();
				_selectedChildMnp.SetRectanglePX(value, _dc);
			}
		}

		/// <summary>
		/// False at each right press, true once a right-button pan moves.
		/// </summary>
		private bool _bMouseRightMoved = false;

		private void pictureBox1_MouseClick(object sender, MouseEventArgs e)
		{
			// A right click shows the context menu only when the pointer did not move between
			// press and release.
			if (e.Button == MouseButtons.Right)
			{
				if (!_bMouseRightMoved)
				{
					ShowContexMenu(e.Location);
				}
			}
		}

		private void ShowContexMenu(Point location)
		{
		}

		/// <summary>
		/// Hides the menu and switches tool by the clicked item's exact text; any other text
		/// changes nothing.
		/// </summary>
		private void cm_EditChild_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
		{
			((ContextMenuStrip)sender).Visible = false;
			switch (e.ClickedItem.Text)
			{
				case "Pan Tool":
					_MouseCaptureMode = MouseCaptureMode.PanEmpty;
					break;
				case "ZoomIn Tool":
					_MouseCaptureMode = MouseCaptureMode.ZoomIn;
					break;
				case "ZoomOut Tool":
					_MouseCaptureMode = MouseCaptureMode.ZoomOut;
					break;
				case "Selection Tool":
					_MouseCaptureMode = MouseCaptureMode.Empty;
					break;
			}
		}


		/// <summary>
		/// Public entry, so a host can pass wheel events on to this control.
		/// </summary>
		public void MouseWheel(MouseEventArgs e)
		{
			OnMouseWheel(e);
		}

		/// <summary>
		/// Zooms around the wheel point, turned from control pixels into picture-box pixels by
		/// subtracting the box's location. The factor is (|Delta|/100 + 1) * 3/4, multiplied in for
		/// positive deltas and divided out for negative ones: Delta 120 gives coefficient 2 and
		/// factor 1.5, 240 gives 3 and 2.25, and -120 divides by 1.5. Delta 0 takes the positive
		/// branch with coefficient 1, so the scale shrinks by 0.75.
		/// </summary>
		protected override void OnMouseWheel(MouseEventArgs e)
		{
			base.OnMouseWheel(e);

			Point cursorPoint = new Point(e.X, e.Y);
			cursorPoint.X = cursorPoint.X - pictureBox1.Location.X;
			cursorPoint.Y = cursorPoint.Y - pictureBox1.Location.Y;

			int coefficient = 0;
			if (e.Delta < 0)
			{
				coefficient = -e.Delta / 100 + 1;
				SetViewScale(new SizeF(ViewScale.Width / (coefficient * 3.0f / 4.0f), ViewScale.Height / (coefficient * 3.0f / 4.0f)), cursorPoint);
			}
			else
			{
				coefficient = e.Delta / 100 + 1;
				SetViewScale(new SizeF(ViewScale.Width * (coefficient * 3.0f / 4.0f), ViewScale.Height * (coefficient * 3.0f / 4.0f)), cursorPoint);
			}
			UpdateRulers();
			pictureBox1.Invalidate(true);
		}

		/// <summary>
		/// The same zoom step as OnMouseWheel, without the base wheel handling; FixHitToWnd calls
		/// it with Delta -100, which also gives coefficient 2.
		/// </summary>
		protected void MyMouseWheel(MouseEventArgs e)
		{
			Point cursorPoint = new Point(e.X, e.Y);
			cursorPoint.X = cursorPoint.X - pictureBox1.Location.X;
			cursorPoint.Y = cursorPoint.Y - pictureBox1.Location.Y;

			int coefficient = 0;
			if (e.Delta < 0)
			{
				coefficient = -e.Delta / 100 + 1;
				SetViewScale(new SizeF(ViewScale.Width / (coefficient * 3.0f / 4.0f), ViewScale.Height / (coefficient * 3.0f / 4.0f)), cursorPoint);
			}
			else
			{
				coefficient = e.Delta / 100 + 1;
				SetViewScale(new SizeF(ViewScale.Width * (coefficient * 3.0f / 4.0f), ViewScale.Height * (coefficient * 3.0f / 4.0f)), cursorPoint);
			}
			UpdateRulers();
			pictureBox1.Invalidate(true);
		}

		/// <summary>
		/// Prepares a pan starting at pt, in picture-box pixels. The area one box size around pt on
		/// each side, clipped to the scroll rectangle, is kept in scroll-rectangle coordinates as
		/// _rcPanRequest. The offsets by -pt2 and by pt2 cancel each other, and the selection field
		/// ends on the same child, so the lasting changes are the limits applied to the page and
		/// the scroll rectangle stored as the base that Pan measures from.
		/// </summary>
		private void BeginPan(Point pt)
		{
			Size sz = pictureBox1.Size;
			Rectangle rcViewClip = new Rectangle(pt.X - sz.Width, pt.Y - sz.Height, sz.Width * 2, sz.Height * 2);
			rcViewClip.Intersect(ScroolImageRect);
			Point pt2 = rcViewClip.Location;
			rcViewClip.Offset(-ScroolImageRect.X, -ScroolImageRect.Y);
			Rectangle rc = ScroolImageRect;
			rc.Offset(new Point(-pt2.X, -pt2.Y));
			ScroolImageRect = rc;

			MDataManipulator mnp = _selectedChildMnp;
			_selectedChildMnp = null;
			_selectedChildMnp = mnp;

			rc = ScroolImageRect;
			rc.Offset(pt2);
			ScroolImageRect = rc;
			SetImageRectSize(_imageRect.Size, _imageRect.Location, false);
			_rcOldImageRectForPan = ScroolImageRect;
			_rcPanRequest = rcViewClip;
		}

		private void EndPan()
		{
		}

		/// <summary>
		/// Scroll rectangle at the start of a pan; each Pan call offsets this fixed base by the
		/// whole drag so far, not by the last step.
		/// </summary>
		private Rectangle _rcOldImageRectForPan = new Rectangle();
		/// <summary>
		/// Moves the scroll rectangle by the pointer's distance from the press point, with the
		/// pointer first held inside the box, so dragging outside stops the pan at the edge. Base X
		/// -290, press x 100, pointer x 160: the new X is -230, and the page follows the pointer 60
		/// pixels to the right. Then the limits are applied, the step is kept in _ptPanOffset, and
		/// scroll bars and rulers follow; scroll bar visibility is not redone.
		/// </summary>
		private void Pan(Point e)
		{
			if (e.X < 0) e.X = 0;
			if (e.Y < 0) e.Y = 0;
			if (e.X > pictureBox1.Width) e.X = pictureBox1.Width;
			if (e.Y > pictureBox1.Height) e.Y = pictureBox1.Height;
			Rectangle rc = ScroolImageRect;
			Point pt0 = rc.Location;
			rc = ScroolImageRect;
			rc.Y = _rcOldImageRectForPan.Y - _ptMouseDown.Y + e.Y;
			rc.X = _rcOldImageRectForPan.X - _ptMouseDown.X + e.X;
			ScroolImageRect = rc;
			SetImageRectSize(_imageRect.Size, _imageRect.Location, false);
			_ptPanOffset = new Point(pt0.X - ScroolImageRect.X, pt0.Y - ScroolImageRect.Y);
			pictureBox1.Invalidate(true);
			SetScrollBarValues();
			UpdateRulers();
		}

		/// <summary>
		/// Signature of _myFD: the HIT and its selected child, which may be null.
		/// </summary>
		public delegate void MyFDelegate(Hit.HIT hit, Hit.MDataManipulator mnp);

		// DRAG-N-DROP
		private void ScrollablePictureBoxUC_DragEnter(object sender, DragEventArgs e)
		{
			// File drops are accepted as copies; other data keeps the default effect, which
			// refuses the drop.
			if (e.Data.GetDataPresent(DataFormats.FileDrop))
			{
				e.Effect = DragDropEffects.Copy;
			}
		}

		private void ScrollablePictureBoxUC_DragDrop(object sender, DragEventArgs e)
		{
		}

		public void ScrollablePictureBoxUC_KeyDown(object sender, KeyEventArgs e)
		{
			// Space in the idle selection tool switches to the pan tool and saves the old mode for
			// KeyUp; in other modes Space does nothing here, and repeated key-down events while
			// held find the mode already at PanEmpty.
			switch (_mouseCaptureMode)
			{
				case MouseCaptureMode.Empty:
					if (_capturedKey == 0)
					{
						if (e.KeyCode == Keys.Space)
						{
							_capturedKey = Keys.Space;
							_oldMouseCapture = _MouseCaptureMode;
							_MouseCaptureMode = MouseCaptureMode.PanEmpty;
						}
					}
					break;
			}

		}

		private MouseCaptureMode _oldMouseCapture = MouseCaptureMode.Empty;

		public void ScrollablePictureBoxUC_KeyUp(object sender, KeyEventArgs e)
		{
			// Releasing Space always restores the saved mode, even when the press did not switch;
			// in that case the mode saved last, Empty at first, comes back.
			if (e.KeyCode == Keys.Space)
			{
				_capturedKey = Keys.None;
				_MouseCaptureMode = _oldMouseCapture;
			}
		}

		private void HitBox_Enter(object sender, EventArgs e)
		{
			// Moves focus to the control itself when it is entered.
			this.Focus();
		}

		/// <summary>
		/// A picture box that can take focus, so a click on it brings key events to the view. It
		/// paints without the picture box's double buffer: under Mono a double-buffered box shows
		/// nothing of a paint whose bitmap covers it whole, as the view's does once the page corner
		/// is scrolled off.
		/// </summary>
		public class MyPictureBox : PictureBox
		{
			public MyPictureBox()
			{
				SetStyle(ControlStyles.Selectable, true);
				SetStyle(ControlStyles.OptimizedDoubleBuffer, false);
			}
		}
	}
}
