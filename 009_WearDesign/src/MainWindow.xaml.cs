using System;
using System.Collections.Generic;
using System.Linq;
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
                // Each part loads its saved design (or colour) only when its process type is set.
                for (int i = 0; i < _wear.MaskCount; i++)
                    _wear.SetProcessType(i, _wear.GetProcessType(i));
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
            listParts.ItemsSource = Enumerable.Range(0, _wear.MaskCount).Select(_wear.GetDescriptionString).ToList();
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
                // Designs no part uses any more are dropped from the archive.
                List<string> used = _wear.GetParameters(-1).Where(li => li._ProcessType == Util.ListItem.ProcessType.Mif).Select(li => li.Path).ToList();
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
            w._AngleChanged = v => { _wear.SetAngle(part, v); RefreshWear(); };
            w._3DEffectXYChanged = v => { _wear.SetThreeDEffect(part, v); RefreshWear(); };
            if (w.ShowDialog() != true)
            {
                _wear.SetAngle(part, oldAngle);
                _wear.SetThreeDEffect(part, old3D);
                RefreshWear();
            }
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
            g._levelsChangedMessenger += lv => { _wear.ChangeLevels(fabric, lv); RefreshWear(); };
            if (g.ShowDialog() == true)
            {
                if (!string.IsNullOrEmpty(g._FabricName) && g._FabricName != fabric && !_wear.FabricNames.Contains(g._FabricName))
                    _wear.ChangeFabricName(fabric, g._FabricName);
            }
            else
                _wear.ChangeLevels(fabric, new LevelValues(old));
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
            if (g.ShowDialog() != true || string.IsNullOrEmpty(g._FabricName) || _wear.FabricNames.Contains(g._FabricName))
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
                mi.Click += (s, a) => { _wear.SelectFabric(_part, name); RefreshWear(); };
                mnSellectFabric.Items.Add(mi);
            }
        }

        private void mnTr_Click(object sender, RoutedEventArgs e)
        {
            Properties.lang.Culture = new System.Globalization.CultureInfo("tr");
            ApplyTexts();
        }

        private void mnEng_Click(object sender, RoutedEventArgs e)
        {
            Properties.lang.Culture = new System.Globalization.CultureInfo("en");
            ApplyTexts();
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
            _part = _wear.GetClickedPartIndex(ToProcess(e.GetPosition(imgWear)));
            listParts.SelectedIndex = _part;
        }
    }
}
