using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using WpfCustomRGBHisto;

namespace WearDesign
{
    /// <summary>
    /// The garment window: a garment folder (base image and one mask per part, see Wear) is shown with
    /// its parts painted; designs dragged from the image list onto a part print on it, and the menus
    /// set a plain colour, the angle and 3D effect of a part, and the glossy levels of its fabric.
    /// </summary>
    public partial class MainWindow : Window
    {
        static readonly System.Drawing.Size PaintSize = new System.Drawing.Size(1000, 1000);
        Wear _wear;
        int _part = -1;
        Point _lastMouse;

        /// <summary>
        /// args[0], if given, is the garment folder to open. archiveDirPath is the ImageServer's
        /// archive of loaded designs; null keeps its default beside the program.
        /// </summary>
        public MainWindow(string[] args, string archiveDirPath)
        {
            InitializeComponent();
            ApplyTexts();

            Mask._imgServer = new ImageServer(archiveDirPath);
            imageList.ImageListProvider = Mask._imgServer;
            imageList._reporter = Mask._imgServer;
            imageList.miRaport.Click += new RoutedEventHandler(miRaport_Click);
            if (args != null && args.Length > 0)
                OpenWear(args[0]);
        }

        void ApplyTexts()
        {
            mnFile.Header = Properties.lang.mnFile;
            mnOpen.Header = Properties.lang.mnOpen;
            mnSave.Header = Properties.lang.mnSave;
            mnExit.Header = Properties.lang.mnExit;
            mnEdit.Header = Properties.lang.mnEdit;
            mnSetColor.Header = Properties.lang.mnSetColor;
            mnCustom.Header = Properties.lang.mnCustom;
            mnExtrusion.Header = Properties.lang.mnExtrusion;
            mnFabric.Header = Properties.lang.mnFabric;
            mnAddFabric.Header = Properties.lang.mnAddFabric;
            mnSellectFabric.Header = Properties.lang.mnSellectFabric;
            mnRemoveFabric.Header = Properties.lang.mnRemoveFabric;
            mnGlossy.Header = Properties.lang.mnGlossy;
            mnLanguage.Header = Properties.lang.mnLanguage;
            mnTr.Header = Properties.lang.mnTr;
            mnEng.Header = Properties.lang.mnEng;
            grpParts.Header = Properties.lang.maskParts;
        }

        void OpenWear(string dir)
        {
            try
            {
                _wear = new Wear(dir, PaintSize);
                Mask._imgServer.SelectOrCreateLayout(_wear.Name);
                // A saved design goes from the archive into the garment's layout again (ChangeMaskImage),
                // then each part loads it (or its colour) when its process type is set.
                for (int i = 0; i < _wear.MaskCount; i++)
                {
                    _wear.SetParameters(i, _wear.GetParameters(i)[0]);
                    _wear.SetProcessType(i, _wear.GetProcessType(i));
                }
                imageList._reporter = _wear;
                Title = "WearDesign - " + _wear.Name;
                _part = -1;
                RefreshWear();
            }
            catch (Exception ex)
            {
                _wear = null;
                MessageBox.Show(ex.Message);
            }
        }

        void RefreshWear()
        {
            if (_wear == null)
                return;
            int sel = _part;
            List<string> parts = new List<string>();
            for (int i = 0; i < _wear.MaskCount; i++)
                parts.Add(_wear.GetDescriptionString(i));
            listParts.ItemsSource = parts;
            listParts.SelectedIndex = sel;
            // BitmapImageFromBitmap disposes what it is given, and RenderedImage is the wear's own buffer.
            imgWear.Source = Util.BitmapImageFromBitmap(new System.Drawing.Bitmap(_wear.RenderedImage(-1)));
        }

        System.Drawing.Point ToProcess(Point p)
        {
            System.Drawing.Size sz = _wear.ProcessSize;
            return new System.Drawing.Point((int)(p.X * sz.Width / imgWear.ActualWidth), (int)(p.Y * sz.Height / imgWear.ActualHeight));
        }

        private void mnOpen_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog fbd = new System.Windows.Forms.FolderBrowserDialog();
            if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                OpenWear(fbd.SelectedPath);
        }

        private void mnSave_Click(object sender, RoutedEventArgs e)
        {
            if (_wear == null)
                return;
            try
            {
                _wear.SaveToXml();
                // Designs that no part uses and the image list no longer offers are dropped from the archive.
                List<string> used = new List<string>();
                foreach (Util.ListItem li in _wear.GetParameters(-1))
                    if (li._ProcessType == Util.ListItem.ProcessType.Mif)
                        used.Add(li.Path);
                Mask._imgServer.SaveSolution(used);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void mnExit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// The colour of the image list's picker goes on the selected part, or on every part when none is selected.
        /// </summary>
        private void mnSetColor_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Media.Color c = imageList.CurrentColor;
            SetPartColor(System.Drawing.Color.FromArgb(c.R, c.G, c.B));
        }

        private void mnCustom_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.ColorDialog cd = new System.Windows.Forms.ColorDialog();
            if (_wear != null && cd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                SetPartColor(cd.Color);
        }

        void SetPartColor(System.Drawing.Color c)
        {
            if (_wear == null)
                return;
            _wear.SetParameters(_part, new Util.ListItem(c));
            RefreshWear();
        }

        /// <summary>
        /// Angle and 3D effect of the selected part change live; Cancel puts the old values back.
        /// </summary>
        private void mnExtrusion_Click(object sender, RoutedEventArgs e)
        {
            if (_wear == null || _part < 0)
                return;
            int part = _part;
            double oldAngle = _wear.GetAngle(part);
            System.Drawing.SizeF old3D = _wear.GetThreeDEffect(part);
            WindowPropertySettings w = new WindowPropertySettings();
            w.Owner = this;
            w._Angle = oldAngle;
            w._3DEffect = old3D;
            w._AngleChanged = new PropertySettigsUC.SliderValueChangedDelegate(AngleChanged);
            w._3DEffectXYChanged = new PropertySettigsUC.SliderSizeValueChangedDelegate(ThreeDEffectChanged);
            if (w.ShowDialog() != true)
            {
                _wear.SetAngle(part, oldAngle);
                _wear.SetThreeDEffect(part, old3D);
                RefreshWear();
            }
        }

        // The dialogs are modal, so _part is still the part they edit.
        void AngleChanged(double val)
        {
            _wear.SetAngle(_part, val);
            RefreshWear();
        }

        void ThreeDEffectChanged(System.Drawing.SizeF val)
        {
            _wear.SetThreeDEffect(_part, val);
            RefreshWear();
        }

        /// <summary>
        /// Edits the levels of the fabric of the selected part (or of all parts, when they share one).
        /// OK keeps the levels and a new fabric name; Cancel puts the old levels back.
        /// </summary>
        private void mnGlossy_Click(object sender, RoutedEventArgs e)
        {
            string fabric = _wear == null ? null : _wear.GetFabricName(_part);
            if (fabric == null)
                return;
            double[] old = _wear.GetFabricLevelsArray(fabric);
            GlossyWindow g = new GlossyWindow();
            g.Owner = this;
            g._FabricName = fabric;
            g.Levels = old;
            g._levelsChangedMessenger += new GlossyWindow.LevelsChangedDelegate(GlossyLevelsChanged);
            if (g.ShowDialog() == true)
            {
                if (!string.IsNullOrEmpty(g._FabricName) && g._FabricName != fabric && Array.IndexOf(_wear.FabricNames, g._FabricName) < 0)
                    _wear.ChangeFabricName(fabric, g._FabricName);
            }
            else
                _wear.ChangeLevels(fabric, new LevelValues(old));
            RefreshWear();
        }

        void GlossyLevelsChanged(LevelValues levels)
        {
            _wear.ChangeLevels(_wear.GetFabricName(_part), levels);
            RefreshWear();
        }

        /// <summary>
        /// A new fabric gets the levels and name given in the glossy window and goes on the selected part (or all parts).
        /// </summary>
        private void mnAddFabric_Click(object sender, RoutedEventArgs e)
        {
            if (_wear == null)
                return;
            GlossyWindow g = new GlossyWindow();
            g.Owner = this;
            g.Levels = new LevelValues().Values;
            if (g.ShowDialog() != true || string.IsNullOrEmpty(g._FabricName) || Array.IndexOf(_wear.FabricNames, g._FabricName) >= 0)
                return;
            _wear.ChangeLevels(g._FabricName, new LevelValues(g.Levels));
            _wear.SelectFabric(_part, g._FabricName);
            RefreshWear();
        }

        private void mnRemoveFabric_Click(object sender, RoutedEventArgs e)
        {
            string fabric = _wear == null ? null : _wear.GetFabricName(_part);
            if (fabric == null)
                return;
            _wear.RemoveFabric(fabric);
            RefreshWear();
        }

        /// <summary>
        /// Select Fabric lists the wear's fabrics each time the Fabric menu opens.
        /// </summary>
        private void mnFabric_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            // Select Fabric's own submenu opening bubbles up here too; its items stay as they are.
            if (e.OriginalSource != mnFabric)
                return;
            mnSellectFabric.Items.Clear();
            if (_wear == null)
                return;
            string current = _wear.GetFabricName(_part);
            foreach (string name in _wear.FabricNames)
            {
                System.Windows.Controls.MenuItem mi = new System.Windows.Controls.MenuItem { Header = name, IsChecked = name == current };
                mi.Click += new RoutedEventHandler(mnFabricItem_Click);
                mnSellectFabric.Items.Add(mi);
            }
        }

        private void mnFabricItem_Click(object sender, RoutedEventArgs e)
        {
            _wear.SelectFabric(_part, (string)((System.Windows.Controls.MenuItem)sender).Header);
            RefreshWear();
        }

        private void mnTr_Click(object sender, RoutedEventArgs e)
        {
            Util._langCulture = "tr";
            Util.SetLanguage();
            ApplyTexts();
        }

        private void mnEng_Click(object sender, RoutedEventArgs e)
        {
            Util._langCulture = "en";
            Util.SetLanguage();
            ApplyTexts();
        }

        /// <summary>
        /// Runs after the image list's own handler, whose Raport dialog is modal, so repeat and scale
        /// edits show on the garment once it closes.
        /// </summary>
        private void miRaport_Click(object sender, RoutedEventArgs e)
        {
            RefreshWear();
        }

        private void listParts_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            _part = listParts.SelectedIndex;
        }

        /// <summary>
        /// A design dragged from the image list prints on the part under the drop point.
        /// </summary>
        private void imgWear_Drop(object sender, DragEventArgs e)
        {
            if (_wear == null || !e.Data.GetDataPresent(DataFormats.Serializable))
                return;
            try
            {
                Util.ListItem li = (Util.ListItem)e.Data.GetData(DataFormats.Serializable);
                int part = _wear.GetClickedPartIndex(ToProcess(e.GetPosition(imgWear)));
                if (part < 0)
                    return;
                _wear.SetParameters(part, li);
                _part = part;
                RefreshWear();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void imgWear_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_wear == null)
                return;
            _lastMouse = e.GetPosition(imgWear);
            _part = _wear.GetClickedPartIndex(ToProcess(_lastMouse));
            listParts.SelectedIndex = _part;
        }

        /// <summary>
        /// Dragging on a selected part moves its design.
        /// </summary>
        private void imgWear_MouseMove(object sender, MouseEventArgs e)
        {
            if (_wear == null || _part < 0 || e.LeftButton != MouseButtonState.Pressed)
                return;
            Point p = e.GetPosition(imgWear);
            System.Drawing.Point a = ToProcess(_lastMouse), b = ToProcess(p);
            if (a == b)
                return;
            _wear.SetColorwayProcessStartPoint(_part, new System.Drawing.Point(b.X - a.X, b.Y - a.Y));
            _lastMouse = p;
            RefreshWear();
        }
    }
}
