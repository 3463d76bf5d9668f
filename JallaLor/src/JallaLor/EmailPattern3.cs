/*
 * A form that shows a HIT layout in hitBox, lets the user resize and move its parts through
 * propertyGrid1, and then prints it, saves it as a JPEG or emails it. The host must set _Hit, and
 * usually _saveFunc and _newPrintFunc, before the form loads, because EmailPattern_Loaded reads
 * _Hit.Childs. The property-grid wrapper classes write changes into the manipulator and call
 * RefreshMnp, which keeps the grid and hitBox in step. Named layouts are kept in Masks\<selected
 * item>\LocationConfig.xml and are applied from either combo box. Mail uses sender records from
 * mailSettings.ini, and each sent mail is appended to sentMails.ini.
 */
namespace JallaLor {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Drawing;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Net;
    using System.Net.Mail;
    using System.Net.Mime;
    using System.Text;
    using System.Windows.Forms;
    using System.Xml;
    using Hit;
    using iWPFControlLib;
    using LanmeNia;
    using System.Diagnostics;

    public partial class EmailPattern3 : Form, IRefresh {
        /// <summary>
        /// Delegate types the host fills in; this form only calls them and never builds a renderer
        /// or printer itself.
        /// </summary>
        public delegate void PrintDelegate(object sender, System.Windows.RoutedEventArgs e);
        /// <summary>
        /// Renders hitRcs into the given stream in the given image format; both the save-to-file
        /// button and the mail button use it.
        /// </summary>
        public delegate void SaveDelegate(System.IO.Stream path, System.Drawing.Imaging.ImageFormat imF, HIT hitRcs);
        public delegate void newPrintDelegate(HIT hit);
        /// <summary>
        /// When null, btnSendMail logs and shows an error, and btnSaveImage writes nothing.
        /// </summary>
        public SaveDelegate _saveFunc = null;
        public PrintDelegate _printFunc = null;
        /// <summary>
        /// PrintDirect calls this with a clone of the shown HIT; when it is null, the print button
        /// does nothing.
        /// </summary>
        public newPrintDelegate _newPrintFunc = null;
        /// <summary>
        /// Set by the _Hit setter to the first child, or to the root when there are no children.
        /// </summary>
        private MDataManipulator _defaultHit = null;
        private MDataManipulator[] _defaultChilds = null;
        /// <summary>
        /// Folder of the running executable; every config, mask and image path below is built from
        /// it with backslash separators.
        /// </summary>
        private string _appStartPath = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
        /// <summary>
        /// Name read from the LastPosition element; while it is empty, SelectLastPosition does
        /// nothing.
        /// </summary>
        private string _lastPositionName = "";
        /// <summary>
        /// Name of the subfolder under Masks that holds this form's LocationConfig.xml.
        /// </summary>
        private string _SelectedItem;
        private bool _isLogoAdded = false;
        /// <summary>
        /// Index of the child named FirmLOGO, set on load; if several children have that name, the
        /// last one wins.
        /// </summary>
        private int _logoChildID = 0;
        private List<myDimensions> _myDim = new List<myDimensions>();
        private List<myDimensions> _logoDim = new List<myDimensions>();

        /// <summary>
        /// Both lists are filled before the host can assign _Hit, so they depend only on the files
        /// and on selectedItem; fillMailList needs mailSettings.ini to exist, or the StreamReader
        /// throws.
        /// </summary>
        public EmailPattern3(string selectedItem) {
            this.InitializeComponent();
            this.hitBox._parent = this;
            // Replaces the size the designer set, so the form opens at 1200 by 600.
            this.Size = new System.Drawing.Size(1200, 600);
            this._SelectedItem = selectedItem;
            this.fillPositionList();
            this.fillMailList();
        }

        /// <summary>
        /// The getter and setter share storage with hitBox. The setter also chooses what the
        /// property grid edits: the first child when there is one, otherwise the root.
        /// </summary>
        public HIT _Hit {
            get { return this.hitBox._Hit; }
            set {
                this.hitBox._Hit = value;
                MDataManipulator hit = this.hitBox._Hit;
                MDataManipulator[] childs = hit.Childs;
                this._defaultHit = hit;
                this._defaultChilds = childs;
                // With children present, the first child is edited at first instead of the whole
                // layout.
                if (childs != null && childs.Length > 0) {
                    hit = childs[0];
                    this._defaultHit = this._defaultChilds[0];
                }
                // Containers get a ContainerInterface with the aspect lock on. Other manipulators
                // get a ManipulatorInterface, with the lock on only when the name is exactly
                // "Base".
                object selobj = null;
                if (null == hit)
                    selobj = null;
                else if (hit is MContainer)
                    selobj = new ContainerInterface(hit, this, true);
                else
                    selobj = new ManipulatorInterface(hit, this, hit.Name == "Base");
                // The PropertyGrid lists the public properties of the wrapper object, not of the
                // manipulator itself.
                this.propertyGrid1.SelectedObject = selobj;
            }
        }

        /// <summary>
        /// Base of the objects shown in the PropertyGrid; Name is read-only and is empty when no
        /// manipulator is wrapped.
        /// </summary>
        class BaseInterface {
            protected IRefresh _refresher;
            public MDataManipulator _mnp;
            public BaseInterface(MDataManipulator mnp, IRefresh refresher) {
                this._mnp = mnp;
                this._refresher = refresher;
            }
            public string Name { get { return null == this._mnp ? "" : this._mnp.Name; } }
        }

        /// <summary>
        /// Exposes orientation, size in millimetres and the aspect-ratio lock for editing in the
        /// grid.
        /// </summary>
        class ContainerInterface : BaseInterface {
            protected bool _fixScaleWH;

            public bool FixWHRatio { get { return this._fixScaleWH; } set { this._fixScaleWH = value; } }

            public ContainerInterface(MDataManipulator mnp, IRefresh refresher, bool fixWHScale)
                : base(mnp, refresher) {
                this._fixScaleWH = fixWHScale;
            }
            /// <summary>
            /// True only when width is less than height, so a square counts as not vertical.
            /// Setting the value swaps width and height only when the current orientation differs.
            /// </summary>
            public virtual bool Vertical {
                get { return this._mnp.PysicalDimensionsINCH.Width < this._mnp.PysicalDimensionsINCH.Height; }
                set {
                    if (value) {
                        if (this._mnp.PysicalDimensionsINCH.Width > this._mnp.PysicalDimensionsINCH.Height) this._mnp.PysicalDimensionsINCH = new SizeF(this._mnp.PysicalDimensionsINCH.Height, this._mnp.PysicalDimensionsINCH.Width);
                    } else {
                        if (this._mnp.PysicalDimensionsINCH.Width < this._mnp.PysicalDimensionsINCH.Height) this._mnp.PysicalDimensionsINCH = new SizeF(this._mnp.PysicalDimensionsINCH.Height, this._mnp.PysicalDimensionsINCH.Width);
                    }
                }
            }

            /// <summary>
            /// The getter cuts the millimetre values to whole numbers, so the grid shows and
            /// returns integers.
            /// </summary>
            public Size? DimentionsMM {
                get { return null == this._mnp ? (Size?)null : new Size((int)this._mnp.PysicalDimensionsMM.Width, (int)this._mnp.PysicalDimensionsMM.Height); }
                set {
                    if (value == null) return;
                    SizeF size = (SizeF)value;
                    // Each side is kept between 0.01 and 300000 mm before being written.
                    if (size.Width <= 0) size.Width = 0.01f;
                    if (size.Height <= 0) size.Height = 0.01f;
                    if (size.Width > 300000) size.Width = 300000f;
                    if (size.Height > 300000) size.Height = 300000f;
                    // The inch size is taken before and after the millimetre write, so the aspect
                    // lock can tell which side the user changed.
                    SizeF old = this._mnp.PysicalDimensionsINCH;
                    this._mnp.PysicalDimensionsMM = size;
                    SizeF newD = this._mnp.PysicalDimensionsINCH;
                    // The side that changed more in inches drives the other. A change under 1% of
                    // the old value counts as rounding noise, so the other side drives instead.
                    // Example: old 4x2 in, new 5x2 gives width 5 and height 2*5/4=2.5. Old 4x2,
                    // new 4.03x2.01: width change .03 is under .04, so height drives, giving width
                    // 4*2.01/2=4.02.
                    if (this._fixScaleWH) {
                        if (Math.Abs(newD.Width - old.Width) > Math.Abs(newD.Height - old.Height)) {
                            if (Math.Abs(newD.Width - old.Width) < old.Width / 100f) {
                                //yükseklik olarak kullanıcı önemli miktarda değiştirdiysse onu tercih et, aksi takdirde genişliği değiştirrdiysse yüksekliği ona göre kodla
                                this._mnp.PysicalDimensionsINCH = new SizeF(old.Width * newD.Height / old.Height, newD.Height);
                            } else {
                                this._mnp.PysicalDimensionsINCH = new SizeF(newD.Width, old.Height * newD.Width / old.Width);
                            }
                        } else {
                            // Same rule with the sides swapped: a height change under 1% of the
                            // old height hands control to the width.
                            if (Math.Abs(newD.Height - old.Height) < old.Height / 100f) {
                                //yükseklik olarak kullanıcı önemli miktarda değiştirdiysse onu tercih et, aksi takdirde genişliği değiştirrdiysse yüksekliği ona göre kodla
                                this._mnp.PysicalDimensionsINCH = new SizeF(newD.Width, old.Height * newD.Width / old.Width);
                            } else {
                                this._mnp.PysicalDimensionsINCH = new SizeF(old.Width * newD.Height / old.Height, newD.Height);
                            }
                        }
                    }
                    // Passes the form as the source, so RefreshMnp keeps the current grid object
                    // and only forwards the change to hitBox.
                    if (this._refresher != null) this._refresher.RefreshMnp(this._refresher, this._mnp);
                }
            }
        }

        /// <summary>
        /// Same as a container, but orientation cannot be set and the position can be edited.
        /// </summary>
        class ManipulatorInterface : ContainerInterface {
            public ManipulatorInterface(MDataManipulator mnp, IRefresh refresher, bool fixWHScale)
                : base(mnp, refresher, fixWHScale) {
            }
            /// <summary>
            /// The setter ignores the value, so the grid cannot flip a plain manipulator.
            /// </summary>
            public override bool Vertical { get { return base.Vertical; } set { } }

            /// <summary>
            /// The getter cuts the position to whole millimetres. The setter keeps each coordinate
            /// between 0.01 and 300000 with no aspect logic, then notifies the refresher.
            /// </summary>
            public Point? LocationsMM {
                get { return null == this._mnp ? (Point?)null : new Point((int)this._mnp.PysicalLocationMM.X, (int)this._mnp.PysicalLocationMM.Y); }
                set {
                    if (value == null) return;
                    PointF loc = (PointF)value;
                    if (loc.X <= 0) loc.X = 0.01f;
                    if (loc.Y <= 0) loc.Y = 0.01f;
                    if (loc.X > 300000) loc.X = 300000f;
                    if (loc.Y > 300000) loc.Y = 300000f;
                    this._mnp.PysicalLocationMM = loc;
                    if (this._refresher != null) this._refresher.RefreshMnp(this._refresher, this._mnp);
                }
            }
        }

        protected override void OnMouseWheel(MouseEventArgs e) {
            base.OnMouseWheel(e);
        }

        /// <summary>
        /// This and the mouse handlers below give keyboard focus back to hitBox after validation, a
        /// mouse press, or the pointer entering it.
        /// </summary>
        private void HitViewer_Validated(object sender, EventArgs e) {
            this.hitBox.Focus();
        }

        private void hitBox_MouseEnter(object sender, EventArgs e) {
            this.hitBox.Focus();
        }

        private void hitBox_MouseDown(object sender, MouseEventArgs e) {
            this.hitBox.Focus();
        }

        private void HitViewer_MouseDown(object sender, MouseEventArgs e) {
            this.hitBox.Focus();
        }

        private void propertyGrid1_MouseCaptureChanged(object sender, EventArgs e) {
            this.hitBox.Focus();
        }

        /// <summary>
        /// The from argument stops change messages from looping. The grid object is rebuilt only
        /// when the change came from somewhere other than this form. The change is passed on to
        /// hitBox only when hitBox did not send it.
        /// </summary>
        public void RefreshMnp(IRefresh from, MDataManipulator mnp) {
            if (from != this) {
                object selobj = null;
                if (null == mnp)
                    selobj = null;
                else if (mnp is MContainer)
                    selobj = new ContainerInterface(mnp, this, true);
                else
                    selobj = new ManipulatorInterface(mnp, this, mnp.Name == "Base");
                this.propertyGrid1.SelectedObject = selobj;
            }
            if (from != this.hitBox) {
                this.hitBox.RefreshMnp(from, mnp);
            }
        }

        private void cbox1Change(object sender, EventArgs e) {
        }

        /// <summary>
        /// Selects the stored layout in both combos at the same index, which relies on
        /// fillPositionList adding names to both in the same order. Each index change fires
        /// applyLocationList, so the layout may be applied and the file saved twice.
        /// </summary>
        private void SelectLastPosition() {
            if (_lastPositionName.Length == 0)
                return;

            // Matching is exact; a stored name that differs only by spaces or letter case is not
            // selected.
            if (comboBox2.Items.Contains(_lastPositionName)) {
                int index = comboBox2.Items.IndexOf(_lastPositionName);
                if (index >= 0) {
                    comboBox2.SelectedIndex = index;
                    comboBox3.SelectedIndex = index;
                }
            }
        }

        /// <summary>
        /// Reads LocationConfig.xml: a Settings root with one LastPosition element (name attribute)
        /// and one MaskLocations element per saved layout (_locationName attribute). Both combos
        /// are cleared first, so a missing file leaves them empty.
        /// </summary>
        private void fillPositionList() {
            this.comboBox2.Items.Clear();
            this.comboBox3.Items.Clear();
            XmlDocument doc = null;
            doc = new XmlDocument();
            string positionConfigPath = this._appStartPath + "\\Masks\\" + this._SelectedItem + "\\LocationConfig.xml";
            if (!File.Exists(positionConfigPath))
                return;

            doc.Load(positionConfigPath);

            XmlNode node = doc.SelectSingleNode("Settings");
            XmlNodeList nodeList = node.SelectNodes("MaskLocations");
            XmlNode lastPosNode = node.SelectSingleNode("LastPosition");
            // The file must contain a LastPosition element with a name attribute; otherwise this
            // line throws out of the constructor.
            _lastPositionName = lastPosNode.Attributes["name"].Value.Trim();
            for (int i = 0; i < nodeList.Count; i++) {
                this.comboBox2.Items.Add(nodeList.Item(i).Attributes["_locationName"].Value);
                this.comboBox3.Items.Add(nodeList.Item(i).Attributes["_locationName"].Value);
            }
        }

        /// <summary>
        /// Returns true, after showing an error box, when a saved layout already has exactly this
        /// name; the match is case-sensitive. Creates the skeleton file first when it is missing.
        /// </summary>
        private bool locationExists(string name) {
            if (name == null || name.Length == 0) {
                throw new Exception("LocationExists 'name' null veya length 0");
            }
            try {
                XmlDocument doc = null;
                doc = new XmlDocument();
                string positionConfigPath = this._appStartPath + "\\Masks\\" + this._SelectedItem + "\\LocationConfig.xml";
                // Creation is attempted only when the file is absent; if it fails, the exception
                // below is thrown.
                if (!File.Exists(positionConfigPath))
                    if (!this.CreateXMLForLocations())
                        throw new Exception("XML Dosyası oluşturulamadı");
                doc.Load(positionConfigPath);
                XmlNode node = doc.SelectSingleNode("Settings");
                XmlNodeList nodeList = node.SelectNodes("MaskLocations");
                for (int i = 0; i < nodeList.Count; i++) {
                    if (nodeList.Item(i).Attributes["_locationName"].Value == name) {
                        MessageBox.Show("Yerleşim daha önce eklendiğinden tekrar ekleyemezsiniz.", "HATA!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return true;
                    }
                }
                return false;
            } catch (Exception err) {
                // Any failure is thrown again as a plain Exception that carries only the original
                // message.
                throw new Exception(err.Message);
            }
        }

        /// <summary>
        /// Writes a skeleton file with a Settings root, a LastPosition named "Default" and no
        /// layouts. Returns false on any failure, for example when the Masks subfolder does not
        /// exist, since XmlDocument.Save does not create folders.
        /// </summary>
        private bool CreateXMLForLocations() {
            try {
                XmlDocument doc = null;
                string positionConfigPath = _appStartPath + "\\Masks\\" + this._SelectedItem + "\\LocationConfig.xml";
                doc = new XmlDocument();
                XmlDeclaration xmldecl = doc.CreateXmlDeclaration("1.0", "utf-8", "yes");
                doc.AppendChild(xmldecl);
                XmlNode root = doc.CreateNode(XmlNodeType.Element, "Settings", null);
                doc.AppendChild(root);
                root = doc.SelectSingleNode("Settings");
                XmlNode attrNode;
                // default position öğeleri yaratılıyor
                attrNode = doc.CreateNode(XmlNodeType.Element, "LastPosition", null);
                XmlAttribute atr = doc.CreateAttribute("name");
                atr.Value = "Default";
                attrNode.Attributes.Append(atr);
                root.AppendChild(attrNode);
                doc.Save(positionConfigPath);
                return true;
            } catch (Exception ex) {
                return false;
            }
        }

        /// <summary>
        /// With the new-name box blank, this overwrites the layout chosen in comboBox2 through
        /// modifyLocations. With text in it, a new layout is added under that name.
        /// </summary>
        private void saveMaskPositions(object sender, EventArgs e) {

            // varolan pozisyonu modifiye et
            if (this.yeniYerlesimAdi.Text == null || this.yeniYerlesimAdi.Text.Trim().Length <= 0) {
                if (this.comboBox2.Text != null && this.comboBox2.Text.Trim().Length > 0)
                    this.modifyLocations(this, null);
                return;
            }
            //yeni pozisyon ekle
            if (this.yeniYerlesimAdi.Text != null && this.yeniYerlesimAdi.Text.Trim().Length > 0) {
                //varolan poziyonu sorgula aynı isimde varsa false değilse eklemeye devam et
                if (this.locationExists(this.yeniYerlesimAdi.Text.Trim()))
                    return;
                // A new layout is one MaskLocations element holding _locationName and an empty
                // _showPattern. Inside it is one child element for the root, then one for each
                // child in Childs order, each with name, visibility, and position and size in
                // inches.
                XmlDocument doc = null;
                XmlNode node = null;
                XmlNode attrNode = null;
                doc = new XmlDocument();
                string positionConfigPath = this._appStartPath + "\\Masks\\" + this._SelectedItem + "\\LocationConfig.xml";
                if (!File.Exists(positionConfigPath))
                    this.CreateXMLForLocations();
                doc.Load(positionConfigPath);
                node = doc.SelectSingleNode("Settings");
                attrNode = doc.CreateNode(XmlNodeType.Element, "MaskLocations", null);
                XmlAttribute atr = doc.CreateAttribute("_locationName");
                // The untrimmed text is stored, while the duplicate check and the later selection
                // use the trimmed text.
                atr.Value = this.yeniYerlesimAdi.Text;
                attrNode.Attributes.Append(atr);
                attrNode.Attributes.Append(atr);
                atr = doc.CreateAttribute("_showPattern");
                atr.Value = "";
                attrNode.Attributes.Append(atr);

                XmlNode attrNode2;
                // base position öğeleri yaratılıyor
                attrNode2 = doc.CreateNode(XmlNodeType.Element, "MaskLocations", null);
                atr = doc.CreateAttribute("_name");
                atr.Value = this.hitBox._Hit.Name;
                attrNode2.Attributes.Append(atr);
                atr = doc.CreateAttribute("_visible");
                atr.Value = this.hitBox._Hit.Visible.ToString();
                attrNode2.Attributes.Append(atr);
                atr = doc.CreateAttribute("_PosX");
                // Numbers are written with ToString, so they use the current culture's decimal
                // separator.
                atr.Value = this.hitBox._Hit.PysicalLocationINCH.X.ToString();
                attrNode2.Attributes.Append(atr);
                atr = doc.CreateAttribute("_PosY");
                atr.Value = this.hitBox._Hit.PysicalLocationINCH.Y.ToString();
                attrNode2.Attributes.Append(atr);
                atr = doc.CreateAttribute("_Width");
                atr.Value = this.hitBox._Hit.PysicalDimensionsINCH.Width.ToString();
                attrNode2.Attributes.Append(atr);
                atr = doc.CreateAttribute("_Height");
                atr.Value = this.hitBox._Hit.PysicalDimensionsINCH.Height.ToString();
                attrNode2.Attributes.Append(atr);
                attrNode.AppendChild(attrNode2);
                //icinde ki öğeler yaratılıyor
                for (int i = 0; i < this.hitBox._Hit.Childs.Count(); i++) {
                    attrNode2 = doc.CreateNode(XmlNodeType.Element, "MaskLocations", null);
                    atr = doc.CreateAttribute("_name");
                    atr.Value = this.hitBox._Hit.Childs[i].Name;
                    attrNode2.Attributes.Append(atr);
                    atr = doc.CreateAttribute("_visible");
                    atr.Value = this.hitBox._Hit.Childs[i].Visible.ToString();
                    attrNode2.Attributes.Append(atr);
                    atr = doc.CreateAttribute("_PosX");
                    atr.Value = this.hitBox._Hit.Childs[i].PysicalLocationINCH.X.ToString();
                    attrNode2.Attributes.Append(atr);
                    atr = doc.CreateAttribute("_PosY");
                    atr.Value = this.hitBox._Hit.Childs[i].PysicalLocationINCH.Y.ToString();
                    attrNode2.Attributes.Append(atr);
                    atr = doc.CreateAttribute("_Width");
                    atr.Value = this.hitBox._Hit.Childs[i].PysicalDimensionsINCH.Width.ToString();
                    attrNode2.Attributes.Append(atr);
                    atr = doc.CreateAttribute("_Height");
                    atr.Value = this.hitBox._Hit.Childs[i].PysicalDimensionsINCH.Height.ToString();
                    attrNode2.Attributes.Append(atr);
                    attrNode.AppendChild(attrNode2);
                }
                node.AppendChild(attrNode);
                // The document is saved only when the file is present.
                if (File.Exists(positionConfigPath))
                    doc.Save(positionConfigPath);
                MessageBox.Show(this.yeniYerlesimAdi.Text + " başarıyla listeye eklendi.");
                // Reloads both lists and selects the new name in both. That fires
                // applyLocationList, which applies the values just saved and makes them the
                // LastPosition.
                this.fillPositionList();
                if (comboBox2.Items.Contains(this.yeniYerlesimAdi.Text.Trim())) {
                    int index = comboBox2.Items.IndexOf(this.yeniYerlesimAdi.Text.Trim());
                    if (index >= 0) {
                        comboBox2.SelectedIndex = index;
                        comboBox3.SelectedIndex = index;
                    }
                }
                this.yeniYerlesimAdi.Text = "";
                return;
            }
        }

        /// <summary>
        /// Shared by both combos. Records the chosen name as LastPosition, finds the layout with
        /// exactly that name and applies its stored entries to the shown HIT. Then it saves the
        /// file, even when no layout matched. Any failure shows one error box and leaves the
        /// changes made so far in place.
        /// </summary>
        private void applyLocationList(object sender, EventArgs e) {
            try {
                string name = (string)(sender as ComboBox).SelectedItem;
                if (name == null || name.Length == 0)
                    return;
                XmlDocument doc = null;
                doc = new XmlDocument();
                string positionConfigPath = this._appStartPath + "\\Masks\\" + this._SelectedItem + "\\LocationConfig.xml";
                doc.Load(positionConfigPath);
                XmlNode node = doc.SelectSingleNode("Settings");
                XmlNodeList nodeList = node.SelectNodes("MaskLocations");
                XmlNode lastPosNode = node.SelectSingleNode("LastPosition");
                lastPosNode.Attributes["name"].Value = name;
                for (int i = 0; i < nodeList.Count; i++) {
                    if (nodeList.Item(i).Attributes["_locationName"].Value == name) {
                        XmlNodeList locationsList = nodeList.Item(i).ChildNodes;
                        string heading = "";
                        bool visible = false;
                        float posX;
                        float posY;
                        float width;
                        float height;
                        string tempWidth;
                        string tempHeight;
                        // Reads Childs.Length + 1 stored entries (root plus children), using the
                        // current child count. If the layout holds fewer entries, Item returns
                        // null, this throws, and the catch below reports the failure.
                        for (int j = 0; j < this.hitBox._Hit.Childs.Length + 1; j++) {
                            heading = locationsList.Item(j).Attributes["_name"].Value;
                            visible = bool.Parse(locationsList.Item(j).Attributes["_visible"].Value);
                            // Position values are parsed with the current culture. Width and
                            // height below are read with commas changed to dots and then parsed
                            // with the invariant culture, so "2,5" and "2.5" both give 2.5.
                            posX = float.Parse(locationsList.Item(j).Attributes["_PosX"].Value);
                            posY = float.Parse(locationsList.Item(j).Attributes["_PosY"].Value);
                            tempWidth = locationsList.Item(j).Attributes["_Width"].Value.Replace(",", ".");
                            width = float.Parse(tempWidth, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                            tempHeight = locationsList.Item(j).Attributes["_Height"].Value.Replace(",", ".");
                            height = float.Parse(tempHeight, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                            // An entry whose name contains "Layout" sets only the root's size. Any
                            // other entry is matched by exact name to a child, and entries with no
                            // matching child are skipped.
                            if (heading.Contains("Layout")) {
                                this.hitBox._Hit.PysicalDimensionsINCH = new SizeF(width, height);
                            } else {
                                for (int k = 0; k < this.hitBox._Hit.Childs.Length; k++) {
                                    if (this.hitBox._Hit.Childs[k].Name == heading) {
                                        this.hitBox._Hit.Childs[k].Visible = visible;
                                        this.hitBox._Hit.Childs[k].PysicalLocationINCH = new PointF(posX, posY);
                                        this.hitBox._Hit.Childs[k].PysicalDimensionsINCH = new SizeF(width, height);
                                        this.hitBox._Hit.Childs[k].Visible = visible;
                                        break;
                                    }
                                }
                            }
                        }
                        this.hitBox.Refresh();
                    }
                    // Runs for every stored layout in the loop, matched or not, so the new-name
                    // box always ends up empty.
                    this.yeniYerlesimAdi.Text = "";
                }
                // Saving here writes the updated LastPosition name to the file.
                doc.Save(positionConfigPath);
            } catch (Exception) {
                MessageBox.Show("Yerleşim listesi yüklenemedi", "HATA", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Overwrites the stored layout named in comboBox2 with the current values. Entry 0 gets
        /// the root and entry j+1 gets Childs[j], by position. The loop runs by the number of
        /// stored entries, so a stored layout with more entries than the HIT has children throws,
        /// and the error is raised again.
        /// </summary>
        private bool modifyLocations(object sender, EventArgs e) {
            try {
                string name = this.comboBox2.Text.Trim();
                if (name == null || name == "")
                    return false;
                XmlDocument doc = null;
                doc = new XmlDocument();
                string positionConfigPath = this._appStartPath + "\\Masks\\" + this._SelectedItem + "\\LocationConfig.xml";
                doc.Load(positionConfigPath);
                XmlNode node = doc.SelectSingleNode("Settings");
                XmlNodeList nodeList = node.SelectNodes("MaskLocations");
                for (int i = 0; i < nodeList.Count; i++) {
                    if (nodeList.Item(i).Attributes["_locationName"].Value == name) {
                        XmlNodeList locationsList = nodeList.Item(i).ChildNodes;
                        locationsList.Item(0).Attributes["_visible"].Value = this.hitBox._Hit.Visible.ToString();
                        locationsList.Item(0).Attributes["_PosX"].Value = this.hitBox._Hit.PysicalLocationINCH.X.ToString();
                        locationsList.Item(0).Attributes["_PosY"].Value = this.hitBox._Hit.PysicalLocationINCH.Y.ToString();
                        locationsList.Item(0).Attributes["_Width"].Value = this.hitBox._Hit.PysicalDimensionsINCH.Width.ToString();
                        locationsList.Item(0).Attributes["_Height"].Value = this.hitBox._Hit.PysicalDimensionsINCH.Height.ToString();
                        for (int j = 0; j < locationsList.Count - 1; j++) {
                            locationsList.Item(j + 1).Attributes["_visible"].Value = this.hitBox._Hit.Childs[j].Visible.ToString();
                            locationsList.Item(j + 1).Attributes["_PosX"].Value = this.hitBox._Hit.Childs[j].PysicalLocationINCH.X.ToString();
                            locationsList.Item(j + 1).Attributes["_PosY"].Value = this.hitBox._Hit.Childs[j].PysicalLocationINCH.Y.ToString();
                            locationsList.Item(j + 1).Attributes["_Width"].Value = this.hitBox._Hit.Childs[j].PysicalDimensionsINCH.Width.ToString();
                            locationsList.Item(j + 1).Attributes["_Height"].Value = this.hitBox._Hit.Childs[j].PysicalDimensionsINCH.Height.ToString();
                        }
                        doc.Save(positionConfigPath);
                        System.Windows.Forms.MessageBox.Show("Yerleşim bilgileri başarıyla düzenlendi.", "BİLGİ", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                        return true;
                    }
                }
                return false;
            } catch (System.Exception err) {
                throw new Exception(err.Message);
            }
        }

        /// <summary>
        /// Passes the host's print callback a Clone of the shown HIT instead of the shown object;
        /// errors are shown as a message box.
        /// </summary>
        private void PrintDirect(object sender, EventArgs e) {
            try {
                if (this._newPrintFunc != null)
                    this._newPrintFunc((HIT)this.hitBox._Hit.Clone());
            } catch (Exception err) {
                MessageBox.Show(err.Message);
            }
        }

        /// <summary>
        /// Opens the mail settings window modally; when it closes, the sender list is read again
        /// from mailSettings.ini.
        /// </summary>
        private void openMailSettignsWindow(object sender, EventArgs e) {
            EmailSettingsWindow mailsettWindow = new EmailSettingsWindow();
            mailsettWindow.Closing += new System.ComponentModel.CancelEventHandler(this.setWindow_Closing);
            mailsettWindow.ShowDialog();
        }

        private void setWindow_Closing(object sender, CancelEventArgs e) {
            this.fillMailList();
        }
        /// <summary>
        /// Mail ayar penceresinden kaydedilen mail adreslerini getirir
        /// </summary>
        private void fillMailList() {
            // Each line is split on '|', and field 1 is Base64-decoded and shown as a sender. A
            // line with fewer than two fields throws. Clearing first removes the designer's
            // placeholder item.
            this.comboBox1.Items.Clear();
            string line;
            System.IO.StreamReader file = new System.IO.StreamReader(this._appStartPath + "\\mailSettings.ini");
            while ((line = file.ReadLine()) != null) {

                string[] values = line.Split(new char[] { '|' });
                this.comboBox1.Items.Add(this.Base64Decode(values[1]));
            }
            file.Close();
            file.Dispose();
        }

        /// <summary>
        /// Disables the action buttons and checks the inputs, then looks up the chosen sender's
        /// SMTP record and renders the layout. It then sends the JPEG as an attachment, appends a
        /// record to sentMails.ini and enables the buttons again, both on failure and on success.
        /// </summary>
        private void btnSendMail(object sender, EventArgs e) {
            this.sendMail.Enabled = false;
            this.btnMailHistory.Enabled = false;
            this.btnSaveFile.Enabled = false;
            this.btnPrint.Enabled = false;
            this.btnSaveLocation.Enabled = false;
            //alınanlar
            string alici = this.txtAlici.Text.Trim();
            string baslik = this.txtBaslik.Text.Trim();
            string body = this.txtBody.Text.Trim();
            string gonderen = this.comboBox1.Text.Trim();
            // The layout name is only checked for being non-empty; it is not used to build the
            // mail.
            string positionName = this.comboBox2.Text;
            // bozuklara bak
            string errorstr = "";
            // All missing inputs are gathered into one message, shown once, before anything is
            // read from disk.
            if (gonderen == null || gonderen.Length == 0) {
                errorstr += "Gönderen adresini seçmeniz gerekmektedir\n";
            }
            if (baslik.Length == 0) {
                errorstr += "Mail başlığı girmeniz gerekmektedir\n";
            }
            if (body.Length == 0) {
                errorstr += "Mail içeriğini girmeniz gerekmektedir\n";
            }
            if (positionName.Length == 0) {
                errorstr += "Yerleşim ayarı seçmeniz gerekmektedir";
            }

            if (errorstr.Length > 0) {
                MessageBox.Show(errorstr, "HATA", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                this.sendMail.Enabled = true;
                this.btnMailHistory.Enabled = true;
                this.btnSaveFile.Enabled = true;
                this.btnPrint.Enabled = true;
                this.btnSaveLocation.Enabled = true;
                return;
            }


            //seçilenler
            MailAddress FromMail = null;
            //doldurmaca
            string line, username = null, pass = null, smtp = null;
            int port = 0;
            bool ssl = true;
            // The record whose decoded field 1 equals the chosen sender supplies the values.
            // Fields 1 to 4 and 6 are Base64 (user name, password, host, port, from address), and
            // field 5 is a plain bool. If several lines match, the last one wins; if none match,
            // the values keep their defaults.
            System.IO.StreamReader file = new System.IO.StreamReader(this._appStartPath + "\\mailSettings.ini");
            while ((line = file.ReadLine()) != null) {

                string[] values = line.Split(new char[] { '|' });
                if (gonderen.ToString() == this.Base64Decode(values[1])) {
                    username = this.Base64Decode(values[1]);
                    pass = this.Base64Decode(values[2]);
                    smtp = this.Base64Decode(values[3]);
                    port = int.Parse(this.Base64Decode(values[4]));
                    ssl = bool.Parse(values[5]);
                    FromMail = new MailAddress(this.Base64Decode(values[6]));
                }
            }
            file.Close();
            file.Dispose();
            //doldurmaca end
            try {
                if (this._saveFunc == null) {
                    MiracleObject.AddLog("Email gönderimi _saveFunc null döndü.");
                    throw new Exception("Dahili bir hata nedeniyle mailiniz gönderilemiyor!");
                }
                // The layout is rendered twice from fresh clones: into memory for the attachment,
                // and into a file under AITSavedImages whose path goes into the history record.
                System.IO.MemoryStream ms = new MemoryStream();
                System.Drawing.Imaging.ImageFormat imF = System.Drawing.Imaging.ImageFormat.Jpeg;
                this._saveFunc(ms, imF, (HIT)this.hitBox._Hit.Clone());
                Random rNumberFirst = new Random();
                // Gives names like "12345678-4321". FileMode.CreateNew throws if that file already
                // exists or the folder is missing, and the send is then abandoned.
                string rNumber = rNumberFirst.Next(100000000).ToString() + "-" + rNumberFirst.Next(999999).ToString();
                FileStream fs = new FileStream(_appStartPath + "\\AITSavedImages\\" + rNumber + ".jpg", FileMode.CreateNew);
                this._saveFunc(fs, imF, (HIT)this.hitBox._Hit.Clone());
                fs.Close();
                fs.Dispose();
                ms.Flush();
                // Rewinds the memory stream so the attachment is read from its first byte.
                ms.Position = 0;
                SmtpClient Client = new SmtpClient(smtp, port) {
                    Credentials = new NetworkCredential(username, pass),
                    EnableSsl = ssl
                };

                MailMessage Message = new MailMessage();
                // iso-8859-9 is the Latin-5 (Turkish) code page; the history file below is written
                // with the same encoding.
                Message.SubjectEncoding = Encoding.GetEncoding("iso-8859-9");
                Message.BodyEncoding = Encoding.GetEncoding("iso-8859-9");
                Message.IsBodyHtml = true;
                // The body is sent as HTML: line breaks become <br> and the text is wrapped in a
                // Tahoma font tag.
                Message.Body = "<font face=\"Tahoma\" size=\"2\">" + body.Replace("\r\n", "<br>") + "</font>";
                // An address MailAddress cannot parse throws here, and the catch below reports it.
                Message.To.Add(alici);
                Message.From = FromMail;
                Message.Subject = baslik;
                ContentType ct = new ContentType("image/jpeg");
                Message.Attachments.Add(new Attachment(ms, "Ek Dosyası.jpeg", ct.ToString()));

                Client.Send(Message);
                ms.Close();
                MessageBox.Show("Mail gönderimi başarılı.", "Mail Gönderimi", MessageBoxButtons.OK, MessageBoxIcon.Information);
                // The new history index is the first field of the last line plus one; for example,
                // a last line starting "7|" gives 8. A missing or empty file, or an unreadable
                // index, gives 0.
                int index = 0;
                string lastMail;
                string[] sLastMail;
                try {
                    lastMail = System.IO.File.ReadLines(_appStartPath + "\\sentMails.ini").Last();
                    sLastMail = lastMail.Split(new char[] { '|' });
                    index = int.Parse(sLastMail[0]) + 1;
                } catch (Exception ee) {
                    index = 0;
                }
                using (FileStream filze = new FileStream(_appStartPath + "\\sentMails.ini", FileMode.Append, FileAccess.Write))
                using (StreamWriter writerFile = new StreamWriter(filze, Encoding.GetEncoding("iso-8859-9"))) {
                    string time;
                    time = DateTime.Now.ToString();
                    // One record per line: index|recipient|local time|subject|body|image path.
                    // Line breaks in the body are turned into <br> so the record stays on one
                    // line.
                    writerFile.WriteLine(index + "|" + alici + "|" + time + "|" + baslik + "|" + body.Replace(Environment.NewLine, "<br>") + "|" + this._appStartPath + "\\AITSavedImages\\" + rNumber + ".jpg");
                }
            } catch (Exception ex) {
                // Shows the full exception text, including the stack trace.
                MessageBox.Show("Mail gönderilemedi!\n" + ex.ToString(), "HATA", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            this.sendMail.Enabled = true;
            this.btnMailHistory.Enabled = true;
            this.btnSaveFile.Enabled = true;
            this.btnPrint.Enabled = true;
            this.btnSaveLocation.Enabled = true;
        }

        /// <summary>
        /// Decodes Base64 to UTF-8 text; input that is not valid Base64 throws FormatException.
        /// </summary>
        string Base64Decode(string text) {
            var base64bytes = Convert.FromBase64String(text);
            return Encoding.UTF8.GetString(base64bytes);
        }

        /// <summary>
        /// The reverse of Base64Decode: UTF-8 bytes encoded as Base64.
        /// </summary>
        public static string Base64Encode(string text) {
            var plainTextBytes = Encoding.UTF8.GetBytes(text);
            return Convert.ToBase64String(plainTextBytes);
        }

        private void hitBox_Load(object sender, EventArgs e) {
        }

        /// <summary>
        /// Asks for a .jpg path, deletes any existing file there, then writes a new one through the
        /// host's renderer. Any failure is shown and logged through MiracleObject.AddErr.
        /// </summary>
        private void btnSaveImage(object sender, EventArgs e) {

            sendMail.Enabled = false;
            btnMailHistory.Enabled = false;
            btnSaveFile.Enabled = false;
            btnPrint.Enabled = false;
            btnSaveLocation.Enabled = false;
            try {
                var saveFileDialog = new SaveFileDialog {
                    Filter = "JPG, JPEG |*.jpg;*.jpeg",
                    FileName = "Basliksiz",
                    Title = "Kaydet"
                };
                if (saveFileDialog.ShowDialog() == DialogResult.OK) {
                    string path = saveFileDialog.FileName;
                    if (this._saveFunc == null) return;
                    if (path == null) return;
                    // The old file is deleted first because FileMode.CreateNew refuses to open an
                    // existing file.
                    if (System.IO.File.Exists(path))
                        System.IO.File.Delete(path);
                    System.IO.FileStream fs = new System.IO.FileStream(path, System.IO.FileMode.CreateNew);
                    System.Drawing.Imaging.ImageFormat imF = System.Drawing.Imaging.ImageFormat.Jpeg;
                    this._saveFunc(fs, imF, (HIT)this.hitBox._Hit.Clone());
                    fs.Close();
                    fs.Dispose();
                    MessageBox.Show("Dosya başarıyla kayıt edildi!", "Bilgi", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            } catch (Exception err) {
                MessageBox.Show("Dosya kayıt işlemi sırasında bir hata ile karşılaşıldı.", "HATA", MessageBoxButtons.OK, MessageBoxIcon.Error); ;
                MiracleObject.AddErr("Mail dosya save fonksiyonunda bir hata ile karşılaşıldı.", err.Message);
            }
            sendMail.Enabled = true;
            btnMailHistory.Enabled = true;
            btnSaveFile.Enabled = true;
            btnPrint.Enabled = true;
            btnSaveLocation.Enabled = true;
        }


        /// <summary>
        /// Applies the checkbox to the visibility of the manipulator selected in hitBox. Nothing
        /// happens when nothing is selected or the name contains lowercase "base". Repainting
        /// happens only when visibility actually changes, so when mySelectionChanged sets Checked
        /// to the current value, nothing is redrawn.
        /// </summary>
        private void chkHeaderChange(object sender, EventArgs e) {
            if (this._mnp == null)
                return;
            if (this._mnp == this._hit)
                return;
            if (this._mnp.Name.Contains("base"))
                return;
            if (this._mnp.Visible != this.checkHeader.Checked) {
                this._mnp.Visible = this.checkHeader.Checked;
                this.hitBox.Refresh();
            }
        }

        private void openMailHistory(object sender, EventArgs e) {
            // Opens the sent-mail history window maximized and modal, without a taskbar entry.
            MailHistory sendedMails = new MailHistory() { WindowState = System.Windows.WindowState.Maximized, ShowInTaskbar = false };
            sendedMails.ShowDialog();
        }

        /// <summary>
        /// Finds the FirmLOGO child, hooks up the selection callback, then restores the last saved
        /// layout. _Hit must already be set, or this throws.
        /// </summary>
        private void EmailPattern_Loaded(object sender, EventArgs e) {
            for (int i = 0; i < this._Hit.Childs.Count(); i++) {
                if (this._Hit.Childs[i].Name == "FirmLOGO") {
                    this._isLogoAdded = true;
                    this._logoChildID = i;
                }
            }
            // Registers mySelectionChanged as hitBox's _myFD callback; it keeps _mnp, _hit, the
            // label and the checkbox current.
            this.hitBox._myFD = this.mySelectionChanged;
            // Runs after the lists are filled and the HIT is present, so the applied layout has
            // items to match.
            this.SelectLastPosition();
        }



        /// <summary>
        /// Written by mySelectionChanged and read by chkHeaderChange.
        /// </summary>
        MDataManipulator _mnp; HIT _hit;
        /// <summary>
        /// Shows the selected name and sets up the visibility checkbox. Names containing "base",
        /// "Layout" or "LOGO" (case-sensitive) disable the checkbox and leave its state as it was.
        /// Any other name enables it and shows the item's visibility.
        /// </summary>
        void mySelectionChanged(HIT hit, MDataManipulator mnp) {
            this._mnp = mnp;
            this._hit = hit;
            if (mnp == null) {
                this.lblSelectedItem.Text = "";
                return;
            }
            this.lblSelectedItem.Text = mnp.Name;
            if (mnp.Name.Contains("base") || mnp.Name.Contains("Layout") || mnp.Name.Contains("LOGO")) {
                this.checkHeader.Enabled = false;
                return;
            }
            this.checkHeader.Checked = mnp.Visible;
            this.checkHeader.Enabled = true;
        }

        private void btnBringToFront_Click(object sender, EventArgs e) {
            this.hitBox.BringToFrontCEM();
            this.hitBox.Refresh();
        }

        private void btnSendToBack_Click(object sender, EventArgs e) {
            this.hitBox.SendToBackCEM();
            this.hitBox.Refresh();
        }
    }
}
