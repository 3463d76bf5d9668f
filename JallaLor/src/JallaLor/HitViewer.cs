/*
 * Shows a hit in a scrollable picture box next to a property grid where the selected element's
 * size and position can be edited. Setting _Hit hands the object to the picture box and wraps it,
 * or its first child, in a grid adapter. Grid edits write through to the manipulator and then call
 * RefreshMnp, which rebuilds the grid object unless the change came from this form and forwards it
 * to the picture box unless it came from there. Several mouse and focus events return keyboard
 * focus to the picture box. OK and Cancel both close the form with the matching DialogResult.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Text;

namespace JallaLor
{
    public partial class HitViewer : Form , IRefresh
    {
        public HitViewer()
        {
            InitializeComponent();
            // Set after InitializeComponent, because hitBox only exists once that has run.
            hitBox._parent = this;


            // Replaces the designer's 778x482 client size with a larger outer window size.
            Size = new Size(1200, 600);
        }

        public Hit.HIT _Hit
        {
            // Read straight from the picture box, so the form keeps no copy of its own.
            get { return hitBox._Hit; }
            set
            {
                hitBox._Hit = value;

                Hit.MDataManipulator m = hitBox._Hit;
                // When the hit has children, the first child is shown in the grid instead of the
                // hit itself; with null or empty children the hit is shown.
                var c = m == null ? null : m.Childs;
                if (c != null && c.Length > 0)
                    m = c[0];

                // Containers get the aspect lock on; other manipulators get it on only when named
                // "Base". RefreshMnp makes the same choice.
                propertyGrid1.SelectedObject = m == null ? null :
                   m is Hit.MContainer ? 
                   (object)new ContainerInterface(m, this, true) :
                   (object)new ManipulatorInterface(m, this, m.Name=="Base");
            }
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);

            // Forwards the wheel only when the pointer is right of and below Panel2's top-left
            // corner, shifting coordinates into Panel2's space; with Panel2.Left at 180, a wheel
            // at X=300 reaches the box as X=120.
            if (e.Location.X >= splitContainer1.Panel2.Left && e.Location.Y >= splitContainer1.Panel2.Top)
                hitBox.MouseWheel(new MouseEventArgs(e.Button, e.Clicks, e.X - splitContainer1.Panel2.Left, e.Y - splitContainer1.Panel2.Top, e.Delta));
        }


        /// <summary>
        /// Adapter shown by the PropertyGrid; it holds the manipulator being edited and the
        /// IRefresh to notify after a change. _mnp is public so the grid's change handler can read
        /// it back.
        /// </summary>
        class BaseInterface
        {
            protected IRefresh _refresher;
            public Hit.MDataManipulator _mnp;


            public BaseInterface(Hit.MDataManipulator mnp, IRefresh refresher)
            {
                _mnp = mnp;
                _refresher = refresher;
            }

            [ReadOnly(true), DisplayName("名稱")]
            public string Name { get { return _mnp == null? "" : _mnp.Name; } }

        }

        class ContainerInterface : BaseInterface
        {
            /// <summary>
            /// When true, a size edit restores the width-to-height ratio the manipulator had before
            /// the edit.
            /// </summary>
            protected bool _fixScaleWH;

            [DisplayName("固定長寬縮放比"), ReadOnly(false)]
            public bool FixWHRatio { get { return _fixScaleWH; } set { _fixScaleWH = value; } }

            public ContainerInterface(Hit.MDataManipulator mnp, IRefresh refresher, bool fixWHScale) : base(mnp, refresher)
            {
                this._fixScaleWH = fixWHScale;
            }

            /// <summary>
            /// Read-only in the grid, so the setter is reached only from code. True when width is
            /// less than height, so a square counts as horizontal; the setter swaps width and
            /// height when the orientation differs.
            /// </summary>
            [ReadOnly(true), DisplayName("配置方式")]
            public virtual bool Vertical
            {
                get 
                {
                    var vt = _mnp.PysicalDimensionsINCH;
                    return vt.Width < _mnp.PysicalDimensionsINCH.Height;
                }
                set
                {
                    if (value)
                    {
                        var vt = _mnp.PysicalDimensionsINCH;
                        if (vt.Width > _mnp.PysicalDimensionsINCH.Height)
                            _mnp.PysicalDimensionsINCH = new SizeF(_mnp.PysicalDimensionsINCH.Height, _mnp.PysicalDimensionsINCH.Width);
                    }
                    else
                    {
                        var vt = _mnp.PysicalDimensionsINCH;
                        if (vt.Width < _mnp.PysicalDimensionsINCH.Height)
                            _mnp.PysicalDimensionsINCH = new SizeF(_mnp.PysicalDimensionsINCH.Height, _mnp.PysicalDimensionsINCH.Width);
                    }
                }
            }


            [DisplayName("尺寸 (1/10 mm)")]
            public Size? DimentionsMM
            {
                get
                {
                    // The int casts drop any fractional part of the stored size.
                    if (_mnp == null)
                        return null;
                    return new Size(
                        (int)_mnp.PysicalDimensionsMM.Width,
                        (int)_mnp.PysicalDimensionsMM.Height
                        );
                }
                set
                {
                    if (!value.HasValue)
                        return;

                    var mmSize = (SizeF)value.Value;

                    // Each side is clamped to 0.01 to 300000 before being stored.
                    if (mmSize.Width <= 0) mmSize.Width = 0.01f;
                    if (mmSize.Height <= 0) mmSize.Height = 0.01f;

                    if (mmSize.Width > 300000) mmSize.Width = 300000f;
                    if (mmSize.Height > 300000) mmSize.Height = 300000f;

                    // The size before the edit is kept so the ratio can be restored below.
                    var orgSize = _mnp.PysicalDimensionsINCH;

                    _mnp.PysicalDimensionsMM = mmSize;

                    var tmp = _mnp.PysicalDimensionsINCH;
                    // The axis that changed more is compared to 1% of its old value: below that,
                    // the other axis drives the ratio; otherwise the changed axis does. Old 4x2,
                    // new 6x2: width changed by 2, over 0.04, so height becomes 2*6/4=3, giving
                    // 6x3.
                    if (_fixScaleWH)
                    {
                        if (Math.Abs(tmp.Width - orgSize.Width) > Math.Abs(tmp.Height - orgSize.Height))
                        {
                            if (Math.Abs(tmp.Width - orgSize.Width) < (orgSize.Width / 100f))
                                _mnp.PysicalDimensionsINCH = new SizeF(orgSize.Width * tmp.Height / orgSize.Height, tmp.Height);
                            else
                                _mnp.PysicalDimensionsINCH = new SizeF(tmp.Width, orgSize.Height * tmp.Width / orgSize.Width);
                        }
                        else
                        {
                            if (Math.Abs(tmp.Height - orgSize.Height) < (orgSize.Height / 100f))
                                _mnp.PysicalDimensionsINCH = new SizeF(tmp.Width, orgSize.Height * tmp.Width / orgSize.Width);
                            else
                                _mnp.PysicalDimensionsINCH = new SizeF(orgSize.Width * tmp.Height / orgSize.Height, tmp.Height);
                        }
                    }

                    // The refresher passes itself as the source, so the form skips rebuilding the
                    // grid object and only forwards the change to the picture box.
                    if(_refresher != null)
                        _refresher.RefreshMnp(_refresher, _mnp);
                }
            }
        }

        class ManipulatorInterface : ContainerInterface
        {
            public ManipulatorInterface(Hit.MDataManipulator mnp, IRefresh refresher, bool fixWHScale)
                : base(mnp, refresher, fixWHScale)
            {
            }

            /// <summary>
            /// The empty setter means orientation of a non-container can only be shown, never
            /// changed.
            /// </summary>
            [ReadOnly(true), DisplayName("配置方式")]
            public override bool Vertical
            {
                get
                {
                    return base.Vertical;
                }
                set { }
            }


            [DisplayName("位置 (1/10 mm)")]
            public Point? LocationsMM
            {
                get 
                {
                    if(_mnp == null)
                        return null;
                    return new Point(
                        (int)_mnp.PysicalLocationMM.X,
                        (int)_mnp.PysicalLocationMM.Y
                        );
                }
                set
                {

                    if (!value.HasValue)
                        return;

                    var mmLoc = (PointF)value.Value;

                    // Same clamp as the size: zero or negative values become 0.01, values over
                    // 300000 become 300000.
                    if (mmLoc.X <= 0) mmLoc.X = 0.01f;
                    if (mmLoc.Y <= 0) mmLoc.Y = 0.01f;

                    if (mmLoc.X > 300000) mmLoc.X = 300000f;
                    if (mmLoc.Y > 300000) mmLoc.Y = 300000f;

                    _mnp.PysicalLocationMM = mmLoc;

                    if (_refresher != null)
                        _refresher.RefreshMnp(_refresher, _mnp);
                }
            }

        }


        /// <summary>
        /// Each of these focus handlers returns keyboard focus to the picture box.
        /// </summary>
        private void HitViewer_Validated(object sender, EventArgs e)
        {
            hitBox.Focus();
        }

        private void hitBox_MouseEnter(object sender, EventArgs e)
        {
            hitBox.Focus();
        }

        private void hitBox_MouseDown(object sender, MouseEventArgs e)
        {
            hitBox.Focus();
        }

        private void HitViewer_MouseDown(object sender, MouseEventArgs e)
        {
            hitBox.Focus();
        }

        private void propertyGrid1_MouseCaptureChanged(object sender, EventArgs e)
        {
            hitBox.Focus();
        }

        /// <summary>
        /// The grid is rebuilt only when the change did not start in this form, and the picture box
        /// is told only when it is not the source, so an update is not echoed back to its origin.
        /// </summary>
        public void RefreshMnp(IRefresh from, Hit.MDataManipulator mnp)
        {
            if (from != this)
            {
                propertyGrid1.SelectedObject = mnp == null ? null :
                   mnp is Hit.MContainer ? 
                   (object)new ContainerInterface(mnp, this, true) :
                   (object)new ManipulatorInterface(mnp, this, mnp.Name == "Base");

            }

            if (from != hitBox)
                hitBox.RefreshMnp(from, mnp);
        }




        private void propertyGrid1_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
        {
            // The cast expects the grid to hold one of the adapters above; passing this as the
            // source updates only the picture box.
            RefreshMnp(this, ((BaseInterface)propertyGrid1.SelectedObject)._mnp);
        }


        /// <summary>
        /// Shared by both buttons; the sender decides which DialogResult is set before the form
        /// closes.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            if (sender == btnOK)
                DialogResult = System.Windows.Forms.DialogResult.OK;
            else
                DialogResult = System.Windows.Forms.DialogResult.Cancel;
            Close();
        }
    }
}
