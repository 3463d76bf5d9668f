/*
 * Supplies the dock panel with all of the chrome it draws. The constructor hands one Factories
 * object to all eleven extender factory slots, and each factory method builds one of the nested
 * controls. Those controls share the static painting helpers and read their colours from
 * DockPanel.Theme.Skin at paint time, so a changed Skin needs only a repaint. Tab strips lay their
 * tabs out again on every paint, hit test and bounds request instead of caching positions, so the
 * layout follows the current size and tab text. Drag feedback comes from Outline, a translucent
 * form placed over the target, and from the two indicator controls, which answer hit tests given
 * in screen coordinates.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace DockSample
{
	/// <summary>
	/// The main window's docking theme. DockPanelSuite 3 shows no pane until its theme supplies
	/// the pane captions, tab strips, auto-hide strip, splitters and drag indicators; this one
	/// draws them plainly in the colours of the Skin that InitializeComponent hands it.
	/// </summary>
	public class RipDockTheme : ThemeBase
	{
		public RipDockTheme(DockPanelSkin skin)
		{
			// The Skin is stored before any control exists, because every nested control looks it
			// up through the panel's theme each time it paints.
			Skin = skin;
			// Factories has no fields, so one instance can serve every slot.
			Factories f = new Factories();
			Extender.DockPaneCaptionFactory = f;
			Extender.DockPaneStripFactory = f;
			Extender.AutoHideStripFactory = f;
			Extender.AutoHideWindowFactory = f;
			Extender.DockWindowFactory = f;
			Extender.DockPaneSplitterControlFactory = f;
			Extender.WindowSplitterControlFactory = f;
			Extender.DockOutlineFactory = f;
			Extender.DockIndicatorFactory = f;
			Extender.PaneIndicatorFactory = f;
			Extender.PanelIndicatorFactory = f;
		}

		/// <summary>
		/// Fills r with the gradient's two colours in its direction. Empty rectangles, such as a
		/// collapsed strip or an unplaced tab, return early because a gradient brush needs a
		/// rectangle with area.
		/// </summary>
		internal static void Fill(Graphics g, Rectangle r, DockPanelGradient gradient)
		{
			if (r.Width <= 0 || r.Height <= 0) return;
			using (LinearGradientBrush b = new LinearGradientBrush(r, gradient.StartColor, gradient.EndColor, gradient.LinearGradientMode))
				g.FillRectangle(b, r);
		}

		/// <summary>
		/// Draws one line, centred vertically, with an ellipsis where it overflows. Null text is
		/// drawn as empty. vertical turns the text for tabs on the left and right auto-hide strips.
		/// </summary>
		internal static void DrawText(Graphics g, string text, Font font, Rectangle r, Color color, bool vertical)
		{
			using (StringFormat sf = new StringFormat(StringFormatFlags.NoWrap))
			using (SolidBrush b = new SolidBrush(color))
			{
				sf.LineAlignment = StringAlignment.Center;
				sf.Trimming = StringTrimming.EllipsisCharacter;
				if (vertical) sf.FormatFlags |= StringFormatFlags.DirectionVertical;
				g.DrawString(text ?? "", font, b, r, sf);
			}
		}

		/// <summary>
		/// The close button: a cross inside r.
		/// </summary>
		internal static void DrawClose(Graphics g, Rectangle r, Color color)
		{
			using (Pen p = new Pen(color, 2))
			{
				// r is a copy of the caller's struct, so shrinking it here leaves the caller's
				// rectangle alone; a 15 × 15 button gets its cross in the inner 9 × 9.
				r.Inflate(-3, -3);
				g.DrawLine(p, r.Left, r.Top, r.Right, r.Bottom);
				g.DrawLine(p, r.Left, r.Bottom, r.Right, r.Top);
			}
		}

		/// <summary>
		/// A left click on the close button at r of a caption or tab strip closes the pane's
		/// active content.
		/// </summary>
		internal static bool CloseClicked(DockPane pane, Rectangle r, bool visible, MouseEventArgs e)
		{
			// Returns false, and so leaves the event to the caller's base handler, for any other
			// button, a hidden close button or a click outside r.
			if (e.Button != MouseButtons.Left || !visible || !r.Contains(e.Location)) return false;
			pane.CloseActiveContent();
			return true;
		}

		/// <summary>
		/// Draws one drop target: highlighted when hot, with a dark block inside a 6 px margin. For
		/// an edge style the block keeps only the third next to that edge. For a 32 × 32 cell the
		/// inner square is 20 × 20; Bottom moves it down by 20 × 2 / 3 = 13 and makes it 6 high.
		/// Fill and any other style keep the whole inner square.
		/// </summary>
		internal static void PaintIndicator(Graphics g, Rectangle r, DockStyle dock, bool hot)
		{
			g.FillRectangle(hot ? SystemBrushes.Highlight : SystemBrushes.Window, r);
			g.DrawRectangle(SystemPens.ControlDarkDark, r.X, r.Y, r.Width - 1, r.Height - 1);
			Rectangle inner = Rectangle.Inflate(r, -6, -6);
			switch (dock)
			{
				case DockStyle.Top: inner.Height /= 3; break;
				case DockStyle.Bottom: inner.Y += inner.Height * 2 / 3; inner.Height /= 3; break;
				case DockStyle.Left: inner.Width /= 3; break;
				case DockStyle.Right: inner.X += inner.Width * 2 / 3; inner.Width /= 3; break;
			}
			g.FillRectangle(SystemBrushes.ControlDark, inner);
		}

		private class Factories : DockPanelExtender.IDockPaneCaptionFactory, DockPanelExtender.IDockPaneStripFactory,
			DockPanelExtender.IAutoHideStripFactory, DockPanelExtender.IAutoHideWindowFactory, DockPanelExtender.IDockWindowFactory,
			DockPanelExtender.IDockPaneSplitterControlFactory, DockPanelExtender.IWindowSplitterControlFactory,
			DockPanelExtender.IDockOutlineFactory, DockPanelExtender.IDockIndicatorFactory,
			DockPanelExtender.IPaneIndicatorFactory, DockPanelExtender.IPanelIndicatorFactory
		{
			public DockPaneCaptionBase CreateDockPaneCaption(DockPane pane) { return new PaneCaption(pane); }
			public DockPaneStripBase CreateDockPaneStrip(DockPane pane) { return new PaneStrip(pane); }
			public AutoHideStripBase CreateAutoHideStrip(DockPanel panel) { return new AutoHideStrip(panel); }
			public DockPanel.AutoHideWindowControl CreateAutoHideWindow(DockPanel panel) { return new AutoHideWindow(panel); }
			public DockWindow CreateDockWindow(DockPanel dockPanel, DockState dockState) { return new DockWin(dockPanel, dockState); }
			/// <summary>
			/// Pane splitters use the library's base class unchanged.
			/// </summary>
			public DockPane.SplitterControlBase CreateSplitterControl(DockPane pane) { return new DockPane.SplitterControlBase(pane); }
			public SplitterBase CreateSplitterControl(ISplitterHost host) { return new WindowSplitter(host); }
			public DockOutlineBase CreateDockOutline() { return new Outline(); }
			/// <summary>
			/// The dock indicator is the library's own; only its pane and panel parts come from
			/// this theme.
			/// </summary>
			public DockPanel.DockDragHandler.DockIndicator CreateDockIndicator(DockPanel.DockDragHandler dockDragHandler) { return new DockPanel.DockDragHandler.DockIndicator(dockDragHandler); }
			public DockPanel.IPaneIndicator CreatePaneIndicator(ThemeBase theme) { return new PaneIndicator(); }
			public DockPanel.IPanelIndicator CreatePanelIndicator(DockStyle style, ThemeBase theme) { return new PanelIndicator(style); }
		}

		/// <summary>
		/// Tool window caption: the pane's caption text and, when the active content may be
		/// closed, a close button at the right.
		/// </summary>
		private class PaneCaption : DockPaneCaptionBase
		{
			/// <summary>
			/// ResizeRedraw is needed because the close button's position depends on the width.
			/// </summary>
			public PaneCaption(DockPane pane) : base(pane)
			{
				SetStyle(ControlStyles.ResizeRedraw | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
			}

			/// <summary>
			/// A square whose side is the height less 4, 2 px in from the top and right; at height
			/// 19 it is 15 × 15 at x = width − 17.
			/// </summary>
			private Rectangle CloseRect
			{
				get { int s = Height - 4; return new Rectangle(ClientSize.Width - s - 2, 2, s, s); }
			}

			/// <summary>
			/// The button needs active content that both allows closing and shows its close button.
			/// </summary>
			private bool CloseVisible
			{
				get
				{
					IDockContent c = DockPane.ActiveContent;
					return c != null && c.DockHandler.CloseButton && c.DockHandler.CloseButtonVisible;
				}
			}

			/// <summary>
			/// Text height plus 3 px above and below; a 13 px font gives a 19 px caption.
			/// </summary>
			protected override int MeasureHeight()
			{
				return Font.Height + 6;
			}

			protected override void OnPaint(PaintEventArgs e)
			{
				DockPaneStripToolWindowGradient skin = DockPane.DockPanel.Theme.Skin.DockPaneStripSkin.ToolWindowGradient;
				TabGradient gradient = DockPane.IsActivated ? skin.ActiveCaptionGradient : skin.InactiveCaptionGradient;
				Fill(e.Graphics, ClientRectangle, gradient);
				// With the button shown, the text box runs from x = 4 to 2 px left of the button;
				// without it, the text runs to the right edge.
				Rectangle text = new Rectangle(4, 0, ClientSize.Width - (CloseVisible ? CloseRect.Width + 8 : 4), ClientSize.Height);
				DrawText(e.Graphics, DockPane.CaptionText, Font, text, gradient.TextColor, false);
				if (CloseVisible) DrawClose(e.Graphics, CloseRect, gradient.TextColor);
			}

			protected override void OnMouseDown(MouseEventArgs e)
			{
				// A press on the close button is kept from the base handler. The close happens on
				// release in OnMouseUp.
				if (CloseVisible && CloseRect.Contains(e.Location)) return;
				base.OnMouseDown(e);
			}

			protected override void OnMouseUp(MouseEventArgs e)
			{
				// A release on the close button closes the active content; any other release goes
				// to the base handler.
				if (!CloseClicked(DockPane, CloseRect, CloseVisible, e)) base.OnMouseUp(e);
			}

			/// <summary>
			/// Caption text and close state are read while painting, so a repaint is enough.
			/// </summary>
			protected override void OnRefreshChanges()
			{
				Invalidate();
			}
		}

		/// <summary>
		/// Tab strip of a pane: document tabs on top with a close button for the active document;
		/// tool window tabs at the bottom, shown only when the pane holds more than one window.
		/// Tabs shrink to fit, so there is nothing to scroll.
		/// </summary>
		private class PaneStrip : DockPaneStripBase
		{
			public PaneStrip(DockPane pane) : base(pane)
			{
				SetStyle(ControlStyles.ResizeRedraw | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
			}

			private bool IsDocument
			{
				get { return Appearance == DockPane.AppearanceStyle.Document; }
			}

			/// <summary>
			/// Side is the height less 6, 3 px in from the top and right.
			/// </summary>
			private Rectangle CloseRect
			{
				get { int s = Height - 6; return new Rectangle(ClientSize.Width - s - 3, 3, s, s); }
			}

			private bool CloseVisible
			{
				get
				{
					IDockContent c = DockPane.ActiveContent;
					return IsDocument && c != null && c.DockHandler.CloseButton && c.DockHandler.CloseButtonVisible;
				}
			}

			private DockPaneStripGradient Gradient
			{
				get
				{
					DockPaneStripSkin skin = DockPane.DockPanel.Theme.Skin.DockPaneStripSkin;
					return IsDocument ? skin.DocumentGradient : skin.ToolWindowGradient;
				}
			}

			/// <summary>
			/// A tool window strip with a single window measures 0, which hides it.
			/// </summary>
			protected override int MeasureHeight()
			{
				if (IsDocument) return Font.Height + 8;
				return Tabs.Count > 1 ? Font.Height + 6 : 0;
			}

			/// <summary>
			/// Each tab wants its text width plus 12. When the total is more than the room left of
			/// right, every width is scaled by the same factor, with at least 1 px each. Example:
			/// right = 202 gives 200 px of room, and three tabs of 100 total 300, so f = 2/3 and
			/// each tab is 66 wide at x = 2, 68 and 134.
			/// </summary>
			private void LayoutTabs()
			{
				int count = Tabs.Count;
				if (count == 0) return;
				// For documents the tabs stop 2 px left of the close button's square, even while
				// it is hidden.
				int right = (IsDocument ? CloseRect.Left : ClientSize.Width) - 2;
				int[] widths = new int[count];
				int total = 0;
				for (int i = 0; i < count; i++)
				{
					widths[i] = TextRenderer.MeasureText(Tabs[i].Content.DockHandler.TabText ?? "", Font).Width + 12;
					total += widths[i];
				}
				float f = (total > right - 2 && total > 0) ? (float)(right - 2) / total : 1f;
				int x = 2;
				for (int i = 0; i < count; i++)
				{
					int w = Math.Max(1, (int)(widths[i] * f));
					// Document tabs leave 2 px above them; tool window tabs start at the top of a
					// strip that sits under the pane.
					Tabs[i].Rectangle = IsDocument ? new Rectangle(x, 2, w, ClientSize.Height - 2) : new Rectangle(x, 0, w, ClientSize.Height - 2);
					x += w;
				}
			}

			protected override void OnPaint(PaintEventArgs e)
			{
				DockPaneStripGradient gradient = Gradient;
				Fill(e.Graphics, ClientRectangle, gradient.DockStripGradient);
				// Layout runs before drawing so the rectangles match the current size.
				LayoutTabs();
				for (int i = 0; i < Tabs.Count; i++)
				{
					// Tab.Rectangle is nullable; a tab with no rectangle gets an empty one, which
					// Fill skips.
					Rectangle r = Tabs[i].Rectangle ?? Rectangle.Empty;
					TabGradient tg = Tabs[i].Content == DockPane.ActiveContent ? gradient.ActiveTabGradient : gradient.InactiveTabGradient;
					Fill(e.Graphics, r, tg);
					e.Graphics.DrawRectangle(SystemPens.ControlDark, r.X, r.Y, r.Width - 1, r.Height - 1);
					DrawText(e.Graphics, Tabs[i].Content.DockHandler.TabText, Font, Rectangle.Inflate(r, -5, 0), tg.TextColor, false);
				}
				// The close button is drawn only for documents (see CloseVisible).
				if (CloseVisible) DrawClose(e.Graphics, CloseRect, SystemColors.ControlText);
			}

			/// <summary>
			/// Returns the index of the tab under point, or −1 when point is over no tab.
			/// </summary>
			protected override int HitTest(Point point)
			{
				LayoutTabs();
				for (int i = 0; i < Tabs.Count; i++)
				{
					if (Tabs[i].Rectangle.HasValue && Tabs[i].Rectangle.Value.Contains(point)) return i;
				}
				return -1;
			}

			protected override Rectangle GetTabBounds(Tab tab)
			{
				LayoutTabs();
				return tab.Rectangle ?? Rectangle.Empty;
			}

			/// <summary>
			/// Tabs shrink to fit, so every tab is already in view and a repaint is all that is
			/// needed.
			/// </summary>
			protected override void EnsureTabVisible(IDockContent content)
			{
				Invalidate();
			}

			/// <summary>
			/// Screen-coordinate path of the tab at index plus the pane's content area. An index
			/// with no tab adds only the content area.
			/// </summary>
			public override GraphicsPath GetOutline(int index)
			{
				GraphicsPath path = new GraphicsPath();
				LayoutTabs();
				if (index >= 0 && index < Tabs.Count && Tabs[index].Rectangle.HasValue)
					path.AddRectangle(RectangleToScreen(Tabs[index].Rectangle.Value));
				path.AddRectangle(DockPane.RectangleToScreen(DockPane.DisplayingRectangle));
				return path;
			}

			/// <summary>
			/// Same close handling as the caption's; CloseVisible is already false for tool window
			/// strips.
			/// </summary>
			protected override void OnMouseUp(MouseEventArgs e)
			{
				if (!CloseClicked(DockPane, CloseRect, CloseVisible, e)) base.OnMouseUp(e);
			}

			protected override void OnRefreshChanges()
			{
				Invalidate();
			}
		}

		/// <summary>
		/// The strips along the panel's edges holding one tab per auto-hidden window (the output
		/// window at the bottom); the base class shows a window when its tab is hovered or clicked.
		/// </summary>
		private class AutoHideStrip : AutoHideStripBase
		{
			/// <summary>
			/// Tab rectangles by content, rebuilt from scratch by LayoutTabs before each paint, hit
			/// test or bounds request.
			/// </summary>
			private readonly Dictionary<IDockContent, Rectangle> _tabRects = new Dictionary<IDockContent, Rectangle>();

			public AutoHideStrip(DockPanel panel) : base(panel)
			{
				SetStyle(ControlStyles.ResizeRedraw | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
			}

			protected override int MeasureHeight()
			{
				return Font.Height + 8;
			}

			/// <summary>A tab's text is read when painting, so a changed TabText needs a repaint.</summary>
			protected override void OnRefreshChanges() { Invalidate(); }

			/// <summary>
			/// The strip spans the whole panel and relies on a window region to let the dock windows
			/// show through; where regions are not honoured (Mono) it must lie behind them.
			/// </summary>
			protected override void OnLayout(LayoutEventArgs levent)
			{
				base.OnLayout(levent);
				// In WinForms the last index in Controls is the back of the z-order. The check
				// calls SendToBack only when the strip is not already there.
				if (Parent != null && Parent.Controls.GetChildIndex(this) != Parent.Controls.Count - 1) SendToBack();
			}

			private void LayoutTabs()
			{
				// Cleared so content that is no longer auto-hidden keeps no stale rectangle.
				_tabRects.Clear();
				LayoutSide(DockState.DockTopAutoHide, PanesTop);
				LayoutSide(DockState.DockBottomAutoHide, PanesBottom);
				LayoutSide(DockState.DockLeftAutoHide, PanesLeft);
				LayoutSide(DockState.DockRightAutoHide, PanesRight);
			}

			/// <summary>
			/// Places each tab of the side's panes one after another from the strip's start, with a
			/// 4 px gap between tabs. Each tab is its text width plus 12 long and spans the strip's
			/// thickness. Example: on the bottom strip starting at x = 0, texts 40 and 60 wide give
			/// tabs at x = 0 (52 wide) and x = 56 (72 wide).
			/// </summary>
			private void LayoutSide(DockState state, PaneCollection panes)
			{
				Rectangle strip = GetTabStripRectangle(state);
				bool vertical = state == DockState.DockLeftAutoHide || state == DockState.DockRightAutoHide;
				int pos = vertical ? strip.Top : strip.Left;
				foreach (Pane pane in panes)
				{
					foreach (Tab tab in pane.AutoHideTabs)
					{
						int len = TextRenderer.MeasureText(tab.Content.DockHandler.TabText ?? "", Font).Width + 12;
						_tabRects[tab.Content] = vertical ? new Rectangle(strip.Left, pos, strip.Width, len) : new Rectangle(pos, strip.Top, len, strip.Height);
						pos += len + 4;
					}
				}
			}

			protected override void OnPaint(PaintEventArgs e)
			{
				AutoHideStripSkin skin = DockPanel.Theme.Skin.AutoHideStripSkin;
				Fill(e.Graphics, ClientRectangle, skin.DockStripGradient);
				LayoutTabs();
				foreach (KeyValuePair<IDockContent, Rectangle> t in _tabRects)
				{
					Fill(e.Graphics, t.Value, skin.TabGradient);
					e.Graphics.DrawRectangle(SystemPens.ControlDark, t.Value.X, t.Value.Y, t.Value.Width - 1, t.Value.Height - 1);
					// Orientation is read from the rectangle's shape: a tab taller than it is wide
					// belongs to a left or right strip.
					bool vertical = t.Value.Height > t.Value.Width;
					DrawText(e.Graphics, t.Key.DockHandler.TabText, Font, Rectangle.Inflate(t.Value, vertical ? 0 : -5, vertical ? -5 : 0), skin.TabGradient.TextColor, vertical);
				}
			}

			/// <summary>
			/// Returns the content whose tab contains point, or null.
			/// </summary>
			protected override IDockContent HitTest(Point point)
			{
				LayoutTabs();
				foreach (KeyValuePair<IDockContent, Rectangle> t in _tabRects)
				{
					if (t.Value.Contains(point)) return t.Key;
				}
				return null;
			}

			/// <summary>
			/// Content with no tab in any strip gets Rectangle.Empty.
			/// </summary>
			protected override Rectangle GetTabBounds(Tab tab)
			{
				LayoutTabs();
				Rectangle r;
				return _tabRects.TryGetValue(tab.Content, out r) ? r : Rectangle.Empty;
			}
		}

		/// <summary>
		/// The window an auto-hidden panel slides out in: the splitter on the edge facing the
		/// document area, the active pane filling the rest.
		/// </summary>
		private class AutoHideWindow : DockPanel.AutoHideWindowControl
		{
			public AutoHideWindow(DockPanel panel) : base(panel) { }

			/// <summary>
			/// Puts the splitter on the edge that faces the document area and gives the rest to the
			/// active pane. Example: a 600 × 200 bottom window with a 4 px splitter has the
			/// splitter on top and the pane at y = 4, 196 high. Any other pane is moved left by its
			/// own width, out of view. The base layout runs last, so it places the splitter with
			/// the Dock just set.
			/// </summary>
			protected override void OnLayout(LayoutEventArgs levent)
			{
				int s = DockPanel.Theme.Measures.AutoHideSplitterSize;
				Rectangle r = ClientRectangle;
				switch (DockState)
				{
					case DockState.DockLeftAutoHide: m_splitter.Dock = DockStyle.Right; r.Width -= s; break;
					case DockState.DockRightAutoHide: m_splitter.Dock = DockStyle.Left; r.X += s; r.Width -= s; break;
					case DockState.DockTopAutoHide: m_splitter.Dock = DockStyle.Bottom; r.Height -= s; break;
					case DockState.DockBottomAutoHide: m_splitter.Dock = DockStyle.Top; r.Y += s; r.Height -= s; break;
				}
				foreach (Control c in Controls)
				{
					DockPane pane = c as DockPane;
					if (pane != null) pane.Bounds = pane == ActivePane ? r : new Rectangle(-r.Width, r.Y, r.Width, r.Height);
				}
				base.OnLayout(levent);
			}
		}

		private class DockWin : DockWindow
		{
			/// <summary>
			/// Adds nothing to DockWindow; the factory slot needs a DockWindow.
			/// </summary>
			public DockWin(DockPanel dockPanel, DockState dockState) : base(dockPanel, dockState) { }
		}

		/// <summary>
		/// Splitter between the dock windows and the document area; dragging is left to the panel.
		/// </summary>
		private class WindowSplitter : SplitterBase
		{
			private readonly ISplitterHost _host;

			public WindowSplitter(ISplitterHost host)
			{
				_host = host;
			}

			protected override int SplitterSize
			{
				// Splitters between docked windows use SplitterSize; the one in an auto-hide
				// window uses AutoHideSplitterSize.
				get { return _host.IsDockWindow ? _host.DockPanel.Theme.Measures.SplitterSize : _host.DockPanel.Theme.Measures.AutoHideSplitterSize; }
			}

			protected override void StartDrag()
			{
				// Bounds are in DragControl's client coordinates and are turned into screen
				// coordinates for the panel.
				_host.DockPanel.BeginDrag(_host, _host.DragControl.RectangleToScreen(Bounds));
			}
		}

		/// <summary>
		/// While a window is dragged, a translucent box shows where it would dock.
		/// </summary>
		private class Outline : DockOutlineBase
		{
			private DragForm _form;

			/// <summary>
			/// The target rectangle is half of a pane's content area or half of the panel's dock
			/// area, split by Dock; a floating target uses FloatWindowBounds. The form is made on
			/// the first show and reused until OnClose.
			/// </summary>
			protected override void OnShow()
			{
				Rectangle r;
				if (DockTo is DockPane)
				{
					DockPane pane = (DockPane)DockTo;
					r = Part(pane.RectangleToScreen(pane.DisplayingRectangle), Dock);
				}
				else if (DockTo is DockPanel)
				{
					DockPanel panel = (DockPanel)DockTo;
					r = Part(panel.RectangleToScreen(panel.DockArea), Dock);
				}
				else
				{
					r = FloatWindowBounds;
				}
				if (_form == null)
				{
					_form = new DragForm();
					_form.BackColor = SystemColors.Highlight;
					_form.Opacity = 0.4;
				}
				_form.Bounds = r;
				_form.Show(false);
			}

			protected override void OnClose()
			{
				// Clearing the field makes the next show create a new form.
				if (_form == null) return;
				_form.Close();
				_form = null;
			}

			/// <summary>
			/// Keeps the half of r on the dock side; Fill and any other style keep all of r.
			/// Example: (0, 0, 400, 300) with Right gives (200, 0, 200, 300).
			/// </summary>
			private static Rectangle Part(Rectangle r, DockStyle dock)
			{
				switch (dock)
				{
					case DockStyle.Top: return new Rectangle(r.X, r.Y, r.Width, r.Height / 2);
					case DockStyle.Bottom: return new Rectangle(r.X, r.Y + r.Height / 2, r.Width, r.Height / 2);
					case DockStyle.Left: return new Rectangle(r.X, r.Y, r.Width / 2, r.Height);
					case DockStyle.Right: return new Rectangle(r.X + r.Width / 2, r.Y, r.Width / 2, r.Height);
				}
				return r;
			}
		}

		/// <summary>
		/// One of the four panel-edge drop targets shown while dragging.
		/// </summary>
		private class PanelIndicator : Control, DockPanel.IPanelIndicator
		{
			/// <summary>
			/// _dock is the fixed edge this target stands for; _status is the style currently
			/// hovered, which the panel sets while dragging.
			/// </summary>
			private readonly DockStyle _dock;
			private DockStyle _status = DockStyle.None;

			public PanelIndicator(DockStyle dock)
			{
				_dock = dock;
				Size = new Size(32, 32);
			}

			public DockStyle Status
			{
				get { return _status; }
				// Invalidate makes the highlight follow each change of status.
				set { _status = value; Invalidate(); }
			}

			public DockStyle HitTest(Point pt)
			{
				// pt is a screen point; a hidden indicator, or a point outside it, gives None.
				return Visible && ClientRectangle.Contains(PointToClient(pt)) ? _dock : DockStyle.None;
			}

			protected override void OnPaint(PaintEventArgs e)
			{
				// Hot only while the hovered style is this indicator's own edge.
				PaintIndicator(e.Graphics, ClientRectangle, _dock, _status == _dock);
			}
		}

		/// <summary>
		/// The cross of five drop targets (top, left, fill, right, bottom) shown over a pane.
		/// </summary>
		private class PaneIndicator : Control, DockPanel.IPaneIndicator
		{
			/// <summary>
			/// Cell order for hit testing and painting; the cells do not overlap.
			/// </summary>
			private static readonly DockStyle[] _styles = { DockStyle.Top, DockStyle.Left, DockStyle.Fill, DockStyle.Right, DockStyle.Bottom };
			private DockStyle _status = DockStyle.None;

			public PaneIndicator()
			{
				// A 3 × 3 grid of 32 px cells.
				Size = new Size(96, 96);
			}

			/// <summary>
			/// Edge styles take the middle cell of their side; Fill, and any other style, takes the
			/// centre.
			/// </summary>
			private static Rectangle Cell(DockStyle dock)
			{
				switch (dock)
				{
					case DockStyle.Top: return new Rectangle(32, 0, 32, 32);
					case DockStyle.Left: return new Rectangle(0, 32, 32, 32);
					case DockStyle.Right: return new Rectangle(64, 32, 32, 32);
					case DockStyle.Bottom: return new Rectangle(32, 64, 32, 32);
				}
				return new Rectangle(32, 32, 32, 32);
			}

			public DockStyle Status
			{
				get { return _status; }
				set { _status = value; Invalidate(); }
			}

			/// <summary>
			/// The five cells form a cross; the four corner cells are left out.
			/// </summary>
			public GraphicsPath DisplayingGraphicsPath
			{
				get
				{
					GraphicsPath path = new GraphicsPath();
					foreach (DockStyle d in _styles) path.AddRectangle(Cell(d));
					return path;
				}
			}

			public DockStyle HitTest(Point pt)
			{
				// pt is a screen point and is turned into client coordinates; a hidden indicator
				// matches nothing.
				if (!Visible) return DockStyle.None;
				Point p = PointToClient(pt);
				foreach (DockStyle d in _styles)
				{
					if (Cell(d).Contains(p)) return d;
				}
				return DockStyle.None;
			}

			protected override void OnPaint(PaintEventArgs e)
			{
				// Each cell is painted with its own style, so the centre Fill cell gets a full
				// inner block.
				foreach (DockStyle d in _styles) PaintIndicator(e.Graphics, Cell(d), d, _status == d);
			}
		}
	}
}
