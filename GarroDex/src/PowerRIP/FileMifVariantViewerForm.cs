/*
 * Shows the colorway thumbnails of a MIF file in a large-icon list and returns the user's choice.
 * Thumbnails come either from the numbered JPEG previews in a folder (LoadVariants) or directly
 * from a MIF handle (LoadColorwayThumbnails); in both cases list position i holds image i. The
 * static ViewAndGetVariants creates, fills and shows the form modally, and SelectedIndices turns
 * the selection into position-to-name pairs. OK stays enabled only while something is selected,
 * and double-clicking a selection accepts the dialog.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using LanmeNia;
using GarroDex;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace PowerRIP
{
    public partial class FileMifVariantViewerForm : Form
    {
        public FileMifVariantViewerForm()
        {
            InitializeComponent();
            this.CenterToParent();           
            // Stays disabled until listView1_SelectedIndexChanged sees a selection.
            this.buttonOK.Enabled = false;

        }

        public string _LabelText
        {
            set
            {
                this.label1.Text = value;
            }
        }

        /// <summary>
        /// Keys are list positions and values are the item text; the result is null when nothing is
        /// selected. With previews named and sorted as FileMifReader.Open writes them, files
        /// "000_", "001_" and so on land at positions 0, 1 and so on, so the position equals the
        /// colorway index.
        /// </summary>
        public Dictionary<int, string> SelectedIndices
        {
            get
            {
                ListView.SelectedIndexCollection col = listView1.SelectedIndices;
                if (col == null)
                    return null;
                if (col.Count < 1)
                    return null;
                Dictionary<int, string> d = new Dictionary<int, string>();
                for (int i = 0; i < col.Count; i++)
                    d.Add(col[i], listView1.Items[col[i]].Text);
                return d;
            }
        }

        /// <summary>
        /// The colorway picker FileMifReader asks through its ViewAndGetVariants hook: the chosen
        /// colorway indices with their names, or null when cancelled.
        /// </summary>
        public static Dictionary<int, string> ViewAndGetVariants(string dirPath, string jobName)
        {
            using (FileMifVariantViewerForm form = new FileMifVariantViewerForm())
            {
                form.LoadVariants(dirPath, jobName);
                // SelectedIndices is read before the using block disposes the form; Cancel or
                // closing the window returns null.
                return form.ShowDialog() == DialogResult.OK ? form.SelectedIndices : null;
            }
        }

        public void LoadVariants(string dirPath, string jobName)
        {
            this.label1.Text = jobName;
            //Create imageList           
            ImageList il = new ImageList();
            il.ImageSize = new Size(150, 150);
            il.ColorDepth = ColorDepth.Depth32Bit;
            //Load images from dir
            string[] files = Directory.GetFiles(dirPath, "*.jpg");
            if (files == null)
                return;
            // An ordinal sort keeps the zero-padded previews in index order, so image i and item i
            // always describe the same file.
            Array.Sort(files, StringComparer.Ordinal);
            foreach (string file in files)
            {
                // Each source image is disposed once its thumbnail has been made, releasing the
                // file that Image.FromFile keeps open.
                using (Image img = Image.FromFile(file))
                    il.Images.Add(getThumbnaiImage(il.ImageSize.Width, img));
            }

            //Fill the listView1
            string picname;
            for (int i = 0; i < files.Length; i++)
            {
                picname = files[i];
                picname = Path.GetFileNameWithoutExtension(picname);
                // Drops everything up to and including the first '_', e.g. "003_Blue" is shown as
                // "Blue".
                if (picname.Contains("_"))
                    picname = picname.Substring(picname.IndexOf("_") + 1);
                listView1.Items.Add(picname);
                listView1.Items[i].ImageIndex = i;
            }
            //Set the list
            listView1.View = View.LargeIcon;
            listView1.LargeImageList = il;
        }
     

        /// <summary>
        /// Loads its own handle for path and fills the thumbnails. It returns that handle when
        /// closeMifFinish is false, or -1 once the handle has been removed. A failed load throws,
        /// but a failure while filling thumbnails returns -1 instead.
        /// </summary>
        public int LoadColorwayThumbnails(string path, bool closeMifFinish)
        {
            this.label1.Text = Path.GetFileNameWithoutExtension(path);
            int mif=MifWrapper.mfLoadMIF(path);
            if (mif<0)
            throw new MiracleException("Internal error!", 
                "MifLoad false dondü!");
            try
            {
                LoadColorwayThumbnails(mif);

                if (closeMifFinish)
                {
                    MifWrapper.mfRemoveMIF(mif);
                    mif = -1;
                }
            }
            catch (Exception)
            {
                try
                {
                    if (closeMifFinish)
                        MifWrapper.mfRemoveMIF(mif);
                    mif = -1;
                }
                catch { }
            } 
            return mif;
        }

        public unsafe void LoadColorwayThumbnails(int mif)
        {
            if (mif < 0)
                throw new MiracleException("Internal error!", "mif handle ı geçersiz!");
            //Create imageList           
            ImageList il = new ImageList();
            il.ImageSize = new Size(150, 150);
            il.ColorDepth = ColorDepth.Depth32Bit;
            //LoadThumbnails
            Rectangle targetRect = Rectangle.Empty;
            targetRect.Width = MifWrapper.mfGetWidth(mif);
            targetRect.Height = MifWrapper.mfGetHeight(mif);
            // Limits the sampled source area to at most 2:1 in either direction, starting at the
            // top-left, e.g. a 1000×3000 image samples 1000×2000.
            if (targetRect.Height > 2 * targetRect.Width)
               targetRect.Height = targetRect.Width * 2;
            if (targetRect.Width > 2 * targetRect.Height)
                 targetRect.Width=targetRect.Height*2;
            Rectangle srcRect = targetRect;
            Size thumbnailSize = MiracleUtility.ComputeThumbnailSize(srcRect.Size, il.ImageSize.Width);
            Rectangle thumbnailArea = new Rectangle(Point.Empty, thumbnailSize);

            bool lockTaken = false;
            try
            {
                // The lock spans the whole loop because each iteration switches the active
                // colorway on the handle before reading from it.
                System.Threading.Monitor.Enter(MifWrapper.lockObject, ref lockTaken);
                int count = MifWrapper.mfGetColorwayCount(mif);
                for (int i = 0; i < count; i++)
                {
                    MifWrapper.mfSetActiveColorway(mif, i);
                    listView1.Items.Add(Marshal.PtrToStringAnsi(MifWrapper.mfGetColorwayName(mif)));
                    // Item i gets image i, so list position matches the colorway index.
                    listView1.Items[i].ImageIndex = i;
                    Bitmap bmp = new Bitmap(thumbnailArea.Width, thumbnailArea.Height, PixelFormat.Format32bppRgb);
                    BitmapData data = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height),
                        ImageLockMode.ReadWrite, PixelFormat.Format32bppRgb);
                    byte* dest = (byte*)((IntPtr)data.Scan0).ToPointer();
                    // Fills the locked 32bpp bitmap with srcRect rendered into thumbnailArea.
                    MifWrapper.mfReadRGBRegion(mif, dest, thumbnailArea, srcRect, 0);
                    bmp.UnlockBits(data);
                    il.Images.Add(bmp);
                }
            }
            finally
            {
                if (lockTaken)
                    System.Threading.Monitor.Exit(MifWrapper.lockObject);
            }
            //Set the list
            listView1.View = View.LargeIcon;
            listView1.LargeImageList = il;
        }

    

        /// <summary>
        /// Returns a width×width image: smaller images are centered unscaled, and larger ones are
        /// scaled to fit with their aspect ratio kept and then centered. For example, 300×600 at
        /// width 150 becomes 75×150 placed at left 37. A green 1-pixel frame is drawn in every
        /// case.
        /// </summary>
        private Image getThumbnaiImage(int width, Image img)
        {
            Image thimg = new Bitmap(width,width);
            Image img2 = null;
            if (img.Width < width && img.Height < width)
            {
                using (Graphics g = Graphics.FromImage(thimg))
                {
                    int x = (width - img.Width) / 2;
                    int y = (width - img.Height) / 2;
                    g.DrawImage(img, x, y, img.Width, img.Height);
                }
            }
            else
            {
                Image.GetThumbnailImageAbort callback =
                    new Image.GetThumbnailImageAbort(ThumbnailCallback);

                if (img.Width == img.Height)
                    thimg = (img.GetThumbnailImage(width, width, callback, IntPtr.Zero));
                else
                {
                    int height = 0, left = 0, top = 0;
                    if (img.Width < img.Height)
                    {
                        height = width * img.Width / img.Height;
                        img2 = (img.GetThumbnailImage(height, width, callback, IntPtr.Zero));
                        left = (width - height) / 2;
                    }
                    if (img.Width > img.Height)
                    {
                        height = width * img.Height / img.Width;
                        img2 = (img.GetThumbnailImage(width, height, callback, IntPtr.Zero));
                        top = (width - height) / 2;
                    }
                    using (Graphics g = Graphics.FromImage(thimg))
                    {
                        g.DrawImage(img2, left, top, img2.Width, img2.Height);
                    }
                }
            }
            using (Graphics g = Graphics.FromImage(thimg))
            {
                g.DrawRectangle(Pens.Green, 0, 0, thimg.Width-1, thimg.Height-1);
            }
            return thimg;
        }

        public bool ThumbnailCallback()
        {
            return true;
        }
            
    



        private void buttonOK_Click(object sender, EventArgs e)
        {

        }


        /// <summary>
        /// Keeps OK enabled exactly while at least one item is selected.
        /// </summary>
        private void listView1_SelectedIndexChanged(object sender, EventArgs e)
        {

            if (this.listView1.SelectedIndices != null)
                this.buttonOK.Enabled = listView1.SelectedIndices.Count > 0;
            else
                this.buttonOK.Enabled = false;
        }


        /// <summary>
        /// A double-click accepts the dialog only while a selection exists.
        /// </summary>
        private void listView1_DoubleClick(object sender, EventArgs e)
        {
            if (this.listView1.SelectedIndices != null)
                if (listView1.SelectedIndices.Count > 0)
                    this.DialogResult = DialogResult.OK;
        }
    }
}
