/*
 * A WPF user control that shows a list of loaded files (listMifs) with an "Add..." placeholder
 * kept at index 0, and a second list (listViewClw) with the images for the selected file. An
 * IImageListProvider does the file work: it supplies the initial items, turns a path into a list
 * item through ActivateBase, and returns the image list for a path. The provider must be set
 * before files are added, because AddMifs and the browse handler only log and return while it is
 * null. Picking the placeholder opens a file dialog, and the chosen paths go through AddMifs.
 * Dragging a selected image starts a drag-and-drop, and the report menu edits report settings
 * through IReport.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using LanmeNia;
using ColorPicker;
using System.Drawing ;

namespace WearDesign
{
    /// <summary>
    /// Interaction logic for ImageListUC.xaml
    /// </summary>
    public partial class ImageListUC : System.Windows.Controls.UserControl
    {
        string _id;
        /// <summary>
        /// Evaluated on every read, so each check sees the current free physical memory in bytes.
        /// </summary>
        private ulong EmptyMemorySize { get { Microsoft.VisualBasic.Devices.ComputerInfo CI = new Microsoft.VisualBasic.Devices.ComputerInfo(); return CI.AvailablePhysicalMemory; } }
        public IReport _reporter;
        protected IImageListProvider _imagelistProvider;
        /// <summary>
        /// Write-only. Assigning it replaces the file list with the provider's initial items and
        /// makes sure the placeholder is present.
        /// </summary>
        public IImageListProvider ImageListProvider
        {
            set
            {
                // A null assignment is ignored, so the previous provider and list stay in place.
                if (value == null) return;

                this._imagelistProvider = value;

                List<Util.ListItem> li = (List<Util.ListItem>)listMifs.ItemsSource;
                // ItemsSource is nulled before it is reassigned, so WPF rebinds even when the same
                // list instance comes back.
                listMifs.ItemsSource = null;

                li = _imagelistProvider.InitialItems;
                if (li == null)
                {
                    li = new List<Util.ListItem>();
                    // The placeholder has a blank 20x20 bitmap; its Path "Add..." is the marker
                    // that every method here tests at index 0.
                    li.Insert(0, new Util.ListItem("Add...", null, 0, Util.BitmapImageFromBitmap(new System.Drawing.Bitmap(20, 20))));
                }
                else if (li.Count < 1 || li[0].Path != "Add...")
                {
                    li.Insert(0, new Util.ListItem("Add...", null, 0, Util.BitmapImageFromBitmap(new System.Drawing.Bitmap(20, 20))));
                }

                listMifs.ItemsSource = li;
            }
        }

        /// <summary>
        /// Returns null on success or when no provider is set. Otherwise it returns a message
        /// naming the files skipped for size; files that fail to load are only logged through
        /// AddErr.
        /// </summary>
        public string AddMifs(string[] paths)
        {
            if (paths == null) throw new Exception(Properties.lang.InvalidPath);
            if (paths.Length < 1) throw new Exception(Properties.lang.InvalidPath);

            // Two collect-and-finalize passes run before free memory is measured, so the size
            // check below sees memory that was just released.
            GC.Collect();//En son kalan zibile gidiyor! (Bellek İçin)
            GC.WaitForPendingFinalizers();
            GC.Collect();//En son kalan zibile gidiyor! (Bellek İçin)
            GC.WaitForPendingFinalizers();

            if (_imagelistProvider == null)
            {
                MiracleObject.AddLog("IImageListProvider == null");
                return null;
            }

            // The bound list is taken back, extended in place, and rebound at the end.
            List<Util.ListItem> li = (List<Util.ListItem>)listMifs.ItemsSource;
            listMifs.ItemsSource = null;
            if (li == null) li = new List<Util.ListItem>();

            List<string> errList = new List<string>();
            for (int i = 0; i < paths.Length; i++)
            {
                try
                {
                    long fileSize = new FileInfo(paths[i]).Length;

                    // A file is rejected when it exceeds two thirds of free memory: with 3 GB free
                    // the limit is 2 GB, so a 2.5 GB file is added to errList and skipped.
                    if (EmptyMemorySize * 2 / 3 < Convert.ToUInt64(fileSize))
                    {
                        errList.Add(System.IO.Path.GetFileNameWithoutExtension(paths[i]));
                        continue;
                    }
                    Util.ListItem l = _imagelistProvider.ActivateBase(paths[i]);

                    // Util.Contains keeps an item that is already listed from being added twice.
                    if (!Util.Contains(li, l)) li.Add(l);
                }
                catch (Exception ex)
                {
                    MiracleObject.AddErr("Dosya yüklenemedi!", ex.Message);
                }
            }

            if (li[0].Path != "Add...") li.Insert(0, new Util.ListItem("Add...", null, 0, Util.BitmapImageFromBitmap(new System.Drawing.Bitmap(20, 20))));

            listMifs.ItemsSource = li;
            if (li.Count > 0)
            {
                // Count > 1 means at least one real file besides the placeholder. Setting
                // SelectedIndex to the last entry raises listMifs_SelectionChanged, and the
                // following line loads that item's images explicitly as well.
                if (listMifs.Items.Count > 1) listMifs.SelectedIndex = li.Count - 1;
                if (listMifs.SelectedItem != null) LoadColorwayList((Util.ListItem)listMifs.SelectedItem);
            }

            if (errList.Count > 0)
            {
                System.Text.StringBuilder ret = new System.Text.StringBuilder();
                ret.Append("Aşağıda listelenen dosyalar yüklenemedi!\n");
                foreach (string item in errList)
                {
                    ret.Append(item + "\n");
                }
                return ret.ToString();
            }

            return null;
        }

        /// <summary>
        /// Called from the constructor to make sure the list starts with the placeholder. It
        /// selects the last entry if any real items exist.
        /// </summary>
        private void LoadAddButton()
        {
            List<Util.ListItem> li = (List<Util.ListItem>)listMifs.ItemsSource;
            listMifs.ItemsSource = null;
            if (li == null) li = new List<Util.ListItem>();

            if (li.Count < 1) li.Insert(0, new Util.ListItem("Add...", null, 0, Util.BitmapImageFromBitmap(new System.Drawing.Bitmap(20, 20))));
            else if (li[0].Path != "Add...") li.Insert(0, new Util.ListItem("Add...", null, 0, Util.BitmapImageFromBitmap(new System.Drawing.Bitmap(20, 20))));

            listMifs.ItemsSource = li;
            if (li.Count > 1) listMifs.SelectedIndex = li.Count - 1;
        }

        /// <summary>
        /// Only one file can be picked. Any exception from the dialog or from AddMifs is reported
        /// as an invalid path and logged.
        /// </summary>
        private void btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                GC.Collect();//En son kalan zibile gidiyor! (Bellek İçin)
                GC.WaitForPendingFinalizers();
                GC.Collect();//En son kalan zibile gidiyor! (Bellek İçin)
                GC.WaitForPendingFinalizers();

                if (_imagelistProvider == null)
                {
                    MiracleObject.AddLog("IImageListProvider == null");
                    return;
                }

                System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog();
                ofd.Multiselect = false;
                if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    string ex = AddMifs(ofd.FileNames);
                    if (ex != null) System.Windows.MessageBox.Show(ex);
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(Properties.lang.InvalidPath);
                MiracleObject.AddLog(ex.Message);
            }
        }

        /// <summary>
        /// Lets outside code open the same file dialog without a routed event.
        /// </summary>
        public void Browse()
        {
            btnBrowse_Click(null, null);
        }

        public ImageListUC()
        {
            InitializeComponent();
            // _id is a fresh GUID string for each control instance.
            _id = System.Guid.NewGuid().ToString();
            
            try
            {
                LoadAddButton();
            }
            catch { }

        }

        /// <summary>
        /// Without a provider, _ItemList stays null and the image list is cleared.
        /// </summary>
        private void LoadColorwayList(Util.ListItem li)
        {
            List<Util.ListItem> _ItemList = null;
            if (_imagelistProvider != null)
            {
                _ItemList = _imagelistProvider.ImageList(li.Path);
            }

            listViewClw.ItemsSource = null;
            listViewClw.ItemsSource = _ItemList;
        }

        /// <summary>
        /// Selecting index 0 means the placeholder was clicked, which opens the file dialog.
        /// </summary>
        private void listMifs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (listMifs.SelectedIndex == 0)
                {
                    Browse();
                    // The selection is moved off the placeholder, either to the last real item or
                    // to none, so clicking the placeholder again reopens the dialog. This
                    // assignment re-enters the handler with a nonzero index.
                    if (listMifs.Items.Count > 1) listMifs.SelectedIndex = listMifs.Items.Count - 1;
                    else listMifs.SelectedIndex = -1;
                    return;
                }

                if (listMifs.SelectedIndex >= 0)
                {
                    LoadColorwayList((Util.ListItem)listMifs.SelectedItem);
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        private void colorPicker_CurrentColorChanged(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// A drag begins only while the left button is held over a selected image.
        /// </summary>
        private void listViewClw_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                System.Windows.Point p = e.GetPosition(listViewClw);
                // Presses within 20 pixels of the right edge of listViewClw do not start a drag.
                if (p.X > listViewClw.Width - 20) return;

                object li = listViewClw.SelectedItem;
                if (li == null) return;
                Util.ListItem item = (Util.ListItem)li;
                // The drag data carries the item under the Serializable format and this control
                // under the "Object" key, so a drop target can see which control it came from.
                DataObject dataObject = new DataObject();
                dataObject.SetData(System.Windows.DataFormats.Serializable, item);
                dataObject.SetData("Object", this);
                System.Windows.DragDrop.DoDragDrop(this, dataObject, System.Windows.DragDropEffects.Copy | System.Windows.DragDropEffects.Move);
            }
        }

        /// <summary>
        /// CurrentColor and LastColor both pass straight through to clrPicker.
        /// </summary>
        public System.Windows.Media.Color CurrentColor
        {
            get
            {
                return clrPicker.IsCurrentColor;
            }
            set
            {
                this.clrPicker.IsCurrentColor = value;
            }
        }

        public System.Windows.Media.Color LastColor
        {
            set
            {
                this.clrPicker.IsLastColor = value;
            }
            get
            {
                return this.clrPicker.IsLastColor;
            }
        }

        /// <summary>
        /// Does nothing without a reporter or without a selected file.
        /// </summary>
        private void miRaport_Click(object sender, RoutedEventArgs e)
        {
            if (_reporter == null) return;
            try
            {
                if (listMifs.SelectedIndex < 0) return;

                if (listViewClw.SelectedIndex < 0)
                {
                    Util.ListItem li = (Util.ListItem)listViewClw.Items[0];
                    if (li.ColorwayIndex < 0) return;
                    if (listViewClw.SelectedItem == null) return;
                    Util.ListItem fi = (Util.ListItem)listViewClw.SelectedItem;
                    string fileName = fi.Path;
                    float p = 0;
                    // The current report value and vertical flag are saved before RaportWnd opens.
                    // Unless the dialog returns true, they are written back, undoing any change
                    // made in the window.
                    p = this._reporter.GetReport(fileName);
                    this._reporter.GetScale(fileName);
                    bool val = this._reporter.IsReportVertical(fileName);
                    RaportWnd r = new RaportWnd(fileName, this._reporter);
                    bool? d = r.ShowDialog();
                    if (d != null)
                        if (d == true) return;

                    this._reporter.SetReportVertical(fileName, val);
                    this._reporter.SetReport(fileName, p);
                    return;
                }
                else
                {
                    if (listViewClw.SelectedItem == null) return;
                    string fileName = ((Util.ListItem)listViewClw.SelectedItem).Path;
                    float p = 0;

                    // Same save-and-restore sequence as above, this time for the selected image's
                    // path.
                    p = this._reporter.GetReport(fileName);
                    this._reporter.GetScale(fileName);
                    bool val = this._reporter.IsReportVertical(fileName);
                    RaportWnd r = new RaportWnd(fileName, this._reporter);
                    bool? d = r.ShowDialog();
                    if (d != null)
                        if (d == true) return;

                    this._reporter.SetReportVertical(fileName, val);
                    this._reporter.SetReport(fileName, p);
                    return;
                }
            }
            catch
            {
                // Any failure in the report flow shows only this generic message.
                System.Windows.MessageBox.Show("Raport problem!");
            }
        }
    }
}
