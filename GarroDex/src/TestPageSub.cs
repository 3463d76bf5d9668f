/*
 * Builds a multi-channel calibration test page. GetTestPage allocates a paper-sized bitmap, then,
 * channel by channel, has SetTempBm redraw the shared grayscale scratch bitmap _bmTemp and hands
 * it to MiracleUtility.CombineChannel with that channel index. Each channel gets its own
 * horizontal white band and a column of ten gray patches from 10 to 100 percent. The first four
 * channels also carry percentage labels and a framed footer panel with text fields, the current
 * date and an optional logo.
 */
namespace GarroDex {
    using LanmeNia;
    using System;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Drawing.Imaging;
    using System.Drawing.Text;
    using System.Runtime.CompilerServices;
    using System.Windows.Forms;

    public static class TestPageSub
    {
        private static object lockOb = new object();
        /// <summary>
        /// Patch coverages in percent, top to bottom; their count of ten also sets each patch
        /// height to a tenth of the column.
        /// </summary>
        private static int[] _samples = new int[] { 10, 20, 30, 40, 50, 60, 70, 80, 90, 100 };
        private static Bitmap _bmTemp = null;
        private static int _whiteSpace = 6;
        /// <summary>
        /// Page is 792 by 1123 pixels; _rcDraw starts 22 pixels in, and _szMaxVals.Height of 549 is
        /// split evenly among the channel bands.
        /// </summary>
        private static Size _szPaper = new Size(0x318, 0x463);
        private static Rectangle _rcDraw = new Rectangle(0x16, 0x16, 750, 0x44a);
        private static Size _szMaxVals = new Size(750, 0x225);
        private static Size _szGrad = new Size(500, 500);

        public static Bitmap GetTestPage(bool isChCount8)
        {
            // Four channels use a 32-bit ARGB page and eight a 64-bit one.
            int chCount = isChCount8 ? 8 : 4;
            Bitmap bmTPage = null;
            if (chCount == 4)
            {
                bmTPage = new Bitmap(_szPaper.Width, _szPaper.Height, PixelFormat.Format32bppArgb);
            }
            else
            {
                bmTPage = new Bitmap(_szPaper.Width, _szPaper.Height, PixelFormat.Format64bppArgb);
            }
            MiracleUtility.SetIntBitmap(bmTPage, -16777216);
            // SetTempBm must run before each CombineChannel, since every channel overwrites the
            // same _bmTemp.
            for (int i = 0; i < chCount; i++)
            {
                SetTempBm(i, chCount);
                MiracleUtility.CombineChannel(bmTPage, (Bitmap) _bmTemp, i, 2);
            }
            return bmTPage;
        }

        /// <summary>
        /// Loads the logo from the settings icons folder under the startup path; on any exception
        /// it logs a message and returns null, and SetTempBm then skips drawing it.
        /// </summary>
        private static Bitmap Logo
        {
            get
            {
                try
                {
                    string path = Application.StartupPath + @"\settings\icons\aitlogo.jpg";
                    return (Bitmap) Image.FromFile(path);
                }
                catch (Exception)
                {
                    MiracleObject.AddLog("Logo dosyası yüklenemedi!");
                    return null;
                }
            }
        }

        /// <summary>
        /// Paints one channel's content into _bmTemp, created on first use at paper size and
        /// cleared to black on every call, so nothing from the previous channel remains.
        /// </summary>
        private static void SetTempBm(int chNo, int chCount)
        {
            // With 4 channels each band gets 137 pixels, 131 after the 6-pixel gap; with 8
            // channels 68, so 62.
            int ySpace = _szMaxVals.Height / chCount;
            Rectangle rc = new Rectangle(_rcDraw.Left + 30, _rcDraw.Top + (chNo * ySpace), _szMaxVals.Width - 20, ySpace - _whiteSpace);
            if (_bmTemp == null)
            {
                _bmTemp = new Bitmap(_szPaper.Width, _szPaper.Height, PixelFormat.Format32bppRgb);
            }
            Graphics g = Graphics.FromImage(_bmTemp);
            g.FillRectangle(Brushes.Black, new Rectangle(Point.Empty, _szPaper));
            g.FillRectangle(Brushes.White, rc);
            // For 8 channels, columns start at 52 plus chNo times 460 divided by 8 (channel 1 at
            // 109) and are 52 wide, spanning 500 pixels from y 598.
            Rectangle rcGrad = new Rectangle(_rcDraw.Left + 30 + (chNo * (_szGrad.Width - 40)) / chCount, _rcDraw.Height - _szGrad.Height, ((_szGrad.Width - 30) / chCount) - _whiteSpace, _szGrad.Height);
            if (chCount == 4)
            {
                // Four channels divide by 7 instead, leaving room for three more columns: channel
                // 1 starts at 107 and widths are 61.
                rcGrad = new Rectangle(_rcDraw.Left + 20 + (chNo * (_szGrad.Width - 40)) / (chCount + 3), _rcDraw.Height - _szGrad.Height, ((_szGrad.Width - 30) / (chCount + 3)) - _whiteSpace, _szGrad.Height);
            }
            Rectangle rcGradPart = new Rectangle(rcGrad.Left, rcGrad.Top, rcGrad.Width, rcGrad.Height / _samples.Length);
            int iVal = 30;
            SolidBrush brFont = new SolidBrush(Color.FromArgb(0xff, iVal, iVal, iVal));
            for (int i = 0; i < _samples.Length; i++)
            {
                // Rounds percent to 0 to 255: 10 gives 26, 50 gives 128, 100 gives 255.
                int szc = ((_samples[i] * 0xff) + 50) / 100;
                SolidBrush sb = new SolidBrush(Color.FromArgb(szc, szc, szc));
                g.FillRectangle(sb, rcGradPart);
                // Labels are drawn only for channels 0 to 3, so on an 8-channel page channels 4 to
                // 7 carry bands and patches only.
                if (chNo < 4)
                {
                    g.DrawString(_samples[i].ToString(), new Font("Arial", (float) (rcGradPart.Height / 5)), brFont, new Point(_rcDraw.Left - 5, rcGradPart.Y + (rcGradPart.Height / 3)));
                }
                rcGradPart.Offset(0, rcGradPart.Height);
            }
            // In 4-channel mode channels 0 to 2 add two columns beside the main ones, starting at
            // x 314 and 67 pixels apart.
            if ((chCount == 4) && (chNo < 3))
            {
                for (int j = 0; j < 2; j++)
                {
                    rcGradPart = new Rectangle(_rcDraw.Left + 30 + (chCount * (_szGrad.Width - 40)) / (chCount + 3), rcGrad.Top, rcGrad.Width, rcGrad.Height / _samples.Length);
                    // Index (chNo + 2j) mod 3 gives channel 0 columns 0 and 2, channel 1 columns 1
                    // and 0, channel 2 columns 2 and 1, so each extra column carries exactly two
                    // of these channels.
                    rcGradPart.Offset((rcGradPart.Width + _whiteSpace) * ((chNo + (j * 2)) % 3), 0);
                    for (int i = 0; i < _samples.Length; i++)
                    {
                        int szc = ((_samples[i] * 0xff) + 50) / 100;
                        SolidBrush sb = new SolidBrush(Color.FromArgb(0xff, szc, szc, szc));
                        g.FillRectangle(sb, rcGradPart);
                        rcGradPart.Offset(0, rcGradPart.Height);
                    }
                }
            }
            if (chNo < 4)
            {
                // Footer panel: x 524, width 220, y 644, height 107, so the text font is 10 and
                // each text line steps down 71 pixels.
                rcGradPart.X = _szGrad.Width + (4 * _whiteSpace);
                rcGradPart.Width = (_rcDraw.Width - rcGradPart.X) - _whiteSpace;
                rcGradPart.Y = (_rcDraw.Bottom - _szGrad.Height) + (4 * _whiteSpace);
                rcGradPart.Height = ((_rcDraw.Height - rcGradPart.Y) / 4) - _whiteSpace;
                SolidBrush brBlack = new SolidBrush(Color.FromArgb(0xff, iVal, iVal, iVal));
                Font fntFinal = new Font("Arial", (float) (rcGradPart.Height / 10));
                g.DrawString("BOYA Firması - Türü : ", fntFinal, brBlack, (PointF) rcGradPart.Location);
                rcGradPart.Offset(0, (rcGradPart.Height * 2) / 3);
                g.DrawString("KAĞIT Firması - Türü : ", fntFinal, brBlack, (PointF) rcGradPart.Location);
                rcGradPart.Offset(0, (rcGradPart.Height * 2) / 3);
                g.DrawString("Kumaş Firması - Türü : ", fntFinal, brBlack, (PointF) rcGradPart.Location);
                rcGradPart.Offset(0, (rcGradPart.Height * 2) / 3);
                g.DrawString("Açıklamalar : ", fntFinal, brBlack, (PointF) rcGradPart.Location);
                // Date line sits near the foot at y 1079 in font size 8; the logo box at x 544, y
                // 962 reuses the 220 by 107 panel size.
                rcGradPart.Location = new Point(rcGradPart.X, (_rcDraw.Height - (rcGradPart.Height / 8)) - _whiteSpace);
                fntFinal = new Font("Arial", (float) (rcGradPart.Height / 13));
                g.DrawString("      www.vendor.example     (" + DateTime.Now.ToShortDateString() + ")", fntFinal, brBlack, (PointF) rcGradPart.Location);
                Bitmap bm = Logo;
                if (bm != null)
                {
                    g.DrawImage(bm, new Rectangle(new Point(rcGradPart.X + 20, (_rcDraw.Height - 130) - _whiteSpace), new Size(rcGradPart.Width, rcGradPart.Height)));
                }
                Pen pn = new Pen(brBlack);
                // A border inset 2 pixels, then two lines from (518, 599) to the right and bottom
                // edges, box off the footer area.
                g.DrawRectangle(pn, new Rectangle(2, 2, _szPaper.Width - 4, _szPaper.Height - 4));
                Point pt1 = new Point(_szGrad.Width + (3 * _whiteSpace), (_szPaper.Height - 0x18) - _szGrad.Height);
                Point pt2 = new Point(_szPaper.Width - 2, pt1.Y);
                g.DrawLine(pn, pt1, pt2);
                pt2 = new Point(pt1.X, _szPaper.Height - 2);
                g.DrawLine(pn, pt1, pt2);
            }
            g.Dispose();
        }
    }
}
