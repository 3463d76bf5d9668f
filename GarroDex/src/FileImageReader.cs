/*
 * Defines the abstract base for image file readers, which keeps an image's size, resolution, named
 * colour table and pixel layout for derived readers to fill in. The nested NamedColorref struct
 * holds a named colour packed into a uint and paints labelled swatches with GDI+. The nested
 * PixelDescription struct checks that a pixel format, channel count and channel depth agree. It
 * also maps formats to and from LCMS and System.Drawing pixel formats. Open, Close and both
 * ReadLine overloads throw in this base class, so a derived reader must override them. Dispose
 * only drops the two managed buffers, and the finalizer calls it.
 */
using System;
using System.IO;
using BitMiracle.LibTiff.Classic;
using System.Drawing;
using System.Drawing.Imaging;
using LanmeNia;
using ControlBase;
using ColorBase;
using Hit.LCMS;

namespace GarroDex
{
    /// <summary>
    /// イメージファイルリーダー抽象クラス
    /// </summary>
    public abstract class FileImageReader : IDisposable, IMSequentialLineReadable
    {
        #region フィールド/プロパティ

        /// <summary>
        /// 各色名の定義を表すクラス
        /// </summary>
        [Serializable]
        public struct NamedColorref
        {
            public string _name;
            /// <summary>
            /// Packed colour whose bits 16-23, 8-15 and 0-7 are read as the three components by
            /// RGBStr, Paint and PaintThin; drawing ORs in 0xff000000, so the top byte never
            /// changes the alpha, which is always opaque.
            /// </summary>
            public uint _colorref;
            public bool _visible;
            public int _opacity;
            public int _press;
            public string _tramset;

            public NamedColorref(string name, uint colorref, bool visible, int opacity, int press, string tramset)
            {
                _name = name;
                _colorref = colorref;
                _visible = visible;
                _opacity = opacity;
                _press = press;
                _tramset = tramset;
            }

            /// <summary>
            /// Each component is masked and shifted down to a value of 0-255, then the three are
            /// joined with " / "; for example 0x00FF8000 gives "255 / 128 / 0".
            /// </summary>
            public string RGBStr
            {
                get
                {
                    return ((_colorref & 0x00ff0000u) >> 16).ToString() + @" / " +
                           ((_colorref & 0x0000ff00u) >> 8).ToString() + @" / " +
                           (_colorref & 0x000000ffu).ToString();
                }
            }

            public void Paint(Graphics g, Rectangle rc)
            {
                // The font size is an eighth of the rectangle width, done in integer division, so
                // a width below 8 gives a size of 0, which the Font constructor rejects.
                Font font = new Font(@"Arial", rc.Width / 8);
                Color col = Color.FromArgb((int)((_colorref) | 0xff000000));
                SizeF szf = g.MeasureString(_name, font);
                // The name row sits one pixel above the bottom edge and is then widened to the
                // full rectangle width, so its white background covers the whole strip.
                Rectangle prc = new Rectangle(rc.Left, rc.Bottom - (int)szf.Height - 1,
                    (int)szf.Width, (int)szf.Height);
                prc.Width = rc.Width;

                Rectangle col_rc = rc;
                // Shrinks the swatch by 2.1 text heights to leave room for the two text rows below
                // it: the colour label and the name.
                col_rc.Height -= (int)(szf.Height * 2.1f);
                g.FillRectangle(new SolidBrush(col), col_rc);
                g.FillRectangle(Brushes.White, prc);
                g.DrawString(_name, font, Brushes.Black, prc);

                // This label prints the bytes in the same order as RGBStr, from bits 16-23 down to
                // bits 0-7. A _colorref of 0x00112233 gives "17/34/51".
                string colstr =
               ((_colorref & 0x00ff0000u) >> 16).ToString() + @"/" +
               ((_colorref & 0x0000ff00u) >> 8).ToString() + @"/" +
               (_colorref & 0x000000ffu).ToString();

                szf = g.MeasureString(colstr, font);
                // The colour label's rectangle starts two text heights above the bottom, so it
                // sits directly above the name row.
                prc = new Rectangle(rc.Left, rc.Bottom - (int)(szf.Height * 2),
                    (int)szf.Width + 1, (int)szf.Height + 1);
                // Only the numeric label depends on _visible; the swatch and the name are drawn
                // either way.
                if (_visible)
                {
                    g.FillRectangle(Brushes.White, prc);
                    g.DrawString(colstr, font, Brushes.Black, prc);
                }
            }

            /// <summary>
            /// Lays the swatch out horizontally, with the colour filling the left part and a white
            /// text column on the right holding the name and then the three component values, one
            /// per row.
            /// </summary>
            public void PaintThin(Graphics g, Rectangle rc)
            {
                // The font is a tenth of the rectangle height in integer division, so a height
                // below 10 gives a size of 0, which Font rejects.
                Font font = new Font(@"Arial", rc.Height / 10);
                Color col = Color.FromArgb((int)((_colorref) | 0xff000000));

                // r is taken from bits 16-23 and b from bits 0-7, the same way
                // Color.FromArgb reads the value on the line above.
                byte r = (byte)((_colorref & 0x00ff0000) >> 16);
                byte gv = (byte)((_colorref & 0x0000ff00) >> 8);
                byte b = (byte)(_colorref & 0x000000ff);

                // The text column takes the width of the widest of the name and the three
                // component strings, but no more than half the rectangle width.
                int color_width = (int)g.MeasureString(_name, font).Width;
                if (g.MeasureString(r.ToString(), font).Width > color_width)
                    color_width = (int)g.MeasureString(r.ToString(), font).Width;
                if (g.MeasureString(gv.ToString(), font).Width > color_width)
                    color_width = (int)g.MeasureString(gv.ToString(), font).Width;
                if (g.MeasureString(b.ToString(), font).Width > color_width)
                    color_width = (int)g.MeasureString(b.ToString(), font).Width;
                if (color_width > rc.Width / 2) color_width = rc.Width / 2;

                Rectangle tr = new Rectangle(rc.Left, rc.Top, color_width, rc.Height);
                Rectangle rc2 = rc;
                rc2.Width -= color_width;

                // The swatch rectangle is narrowed by the column width, and the text column is
                // then moved to start where the swatch ends, so the two together fill rc.
                tr.X = rc2.Right;
                g.FillRectangle(new SolidBrush(col), rc2);
                g.FillRectangle(Brushes.White, tr);
                g.DrawString(_name, font, Brushes.Black, tr);

                int textheight = (int)g.MeasureString(_name, font).Height;
                // Each component row is pushed down by roughly one text height; with a text height
                // of 20 the three offsets are 25, 21 and 19 pixels.
                tr.Offset(0, textheight + textheight / 5 + 1);
                g.DrawString(r.ToString(), font, Brushes.Black, tr);
                tr.Offset(0, textheight - textheight / 92 + 1);
                g.DrawString(gv.ToString(), font, Brushes.Black, tr);
                tr.Offset(0, textheight - textheight / 9 + 1);
                g.DrawString(b.ToString(), font, Brushes.Black, tr);
            }
        }
        protected NamedColorref[] _extNamedColorrefs;    //テキスト等による各色名定義    
                                                         //色数はユーザに見せる分

        protected string[] _extDescriptions;

        /// <summary>
        /// 色名の定義テーブル
        /// </summary>
        public NamedColorref[] ExtNamedColorrefs
        {
            get
            {
                // Returns the array itself and not a copy, so changes made by callers are seen by
                // this reader.
                return _extNamedColorrefs;
            }
        }

        public string[] ExtDescriptions
        {
            get
            {
                return _extDescriptions;
            }
        }

        /// <summary>
        /// When set, PixelDesc reports 8-bit single-channel grayscale in place of
        /// _pixelDescription, while PixelFormat, ChannelCount and ChannelDepth still read the
        /// stored description.
        /// </summary>
        protected bool _isSourceBitmap;
        protected bool _minIsWhite;
        /// <summary>
        /// Kept as uint but cast to int by Size, so values above int.MaxValue come out negative
        /// there.
        /// </summary>
        protected uint _width, _height;
        protected SizeF _resolution;
        protected string _path;
        protected string _fileExtension;

        protected short _readChannel;
        protected short _compression;

        protected uint _readedLine;
        protected string[] _channelNames;
        /// <summary>
        /// Sized to 64 entries by the constructor, matching the channel count limit that
        /// PixelDescription enforces.
        /// </summary>
        protected ulong[] _imageDataPositions;

        /// <summary>
        /// The default value of this struct skips constructor validation: it has a channel count of
        /// 0, a depth of 0 and the Bitmap format, which is 0.
        /// </summary>
        [Serializable]
        public struct PixelDescription
        {
            #region フィールド/プロパティ

            /// <summary>
            /// ピクセル形式定義用列挙型
            /// </summary>
            [Serializable]
            public enum MirPixelFormat : byte
            {
                Bitmap = 0,
                GrayScale = 1,
                Indexed = 2,
                Rgb = 3,
                Cmyk = 4,
                MultiChannel = 7,
                Duetone = 8,
                Lab = 9,
                Cmyk10 = 10,
                Cmyk11 = 11,
                Cmyk12 = 12,
                Cmyk5 = 13,
                Cmyk6 = 14,
                Cmyk7 = 15,
                Cmyk8 = 16,
                Cmyk9 = 17,
                BGR = 18,
                Layered = 19,
            }

            private byte _channelCount;
            private byte _channelDepth;
            private MirPixelFormat _mirPxFormat;
            /// <summary>
            /// May be null, since the three-argument constructor passes null; GetChannelName checks
            /// for this.
            /// </summary>
            private Colour[] _colours;

            public MirPixelFormat MirPxFormat
            {
                get
                {
                    return _mirPxFormat;
                }
            }

            /// <summary>
            /// どのイメージタイプであれ、0.0mono-1.0mono-234.cmyk-5...ch5 の様になっている。
            /// そこで変換LUTが必要。
            /// 変換LUTは外側から与える。
            /// ※スポットカラーでは値を調整してやる
            /// </summary>
            public Colour[] Colours
            {
                get
                {
                    return _colours;
                }
            }

            public byte ChannelCount
            {
                get
                {
                    return _channelCount;
                }
            }

            public byte ChannelDepth
            {
                get
                {
                    return _channelDepth;
                }
            }

            public byte PixelsStride
            {
                get
                {
                    // Passes the bits per pixel (depth times count) to MiracleUtility.WidthBytes
                    // and narrows the result to byte; 4 channels of 16 bits give an input of 64
                    // bits.
                    return (byte)(MiracleUtility.WidthBytes(ChannelDepth * ChannelCount));
                }
            }

            #endregion

            /// <summary>
            /// チャンネルに名前をつける
            /// </summary>
            public string GetChannelName(byte index)
            {
                // If _colours is shorter than the channel count, an index that passes this check
                // still throws IndexOutOfRangeException, so the array needs at least ChannelCount
                // entries.
                if ((index >= _channelCount) || (_colours == null)) return @"";

                return _colours[index].Name;
            }

            /// <summary>
            /// コンストラクタ
            /// </summary>
            public PixelDescription(MirPixelFormat pxformat, byte chcount, byte chdepth, Colour[] colours)
            {
                // A depth of 0 passes this check; only the format switch below rejects it, and
                // only for formats that need a specific depth.
                if (chdepth > 64) throw new MiracleException(@"Invalid channeldepth");
                if (chcount > 64 || chcount < 1) throw new MiracleException(@"Invalid channelcount");

                // Bitmap needs a depth of 1 and Grayscale a depth of 8, at any count. Cmyk needs
                // at least 4 channels at any depth. Rgb, BGR, Layered and Lab need at least 3
                // channels of 8 or 16 bits, and each CmykN needs exactly N channels of 8 or 16
                // bits; for example (Cmyk7, 7, 16) passes and (Cmyk7, 8, 8) throws.
                switch (pxformat)
                {
                    case MirPixelFormat.Bitmap:
                        if (chdepth != 1) throw new MiracleException(@"Invalid pixelformat");
                        break;
                    case MirPixelFormat.GrayScale:
                        if (chdepth != 8) throw new MiracleException(@"Invalid pixelformat");
                        break;
                    case MirPixelFormat.Cmyk:
                        if (chcount < 4) throw new MiracleException(@"Invalid pixelformat");
                        break;
                    case MirPixelFormat.Rgb:
                    case MirPixelFormat.BGR:
                    case MirPixelFormat.Layered:
                        if (!(chcount >= 3 && (chdepth == 8 || chdepth == 16))) throw new MiracleException(@"Invalid pixelformat");
                        break;
                    case MirPixelFormat.Lab:
                        if (!(chcount >= 3 && (chdepth == 8 || chdepth == 16))) throw new MiracleException(@"Invalid pixelformat");
                        break;
                    case MirPixelFormat.Cmyk5:
                        if (!(chcount == 5 && (chdepth == 8 || chdepth == 16))) throw new MiracleException(@"Invalid pixelformat");
                        break;
                    case MirPixelFormat.Cmyk6:
                        if (!(chcount == 6 && (chdepth == 8 || chdepth == 16))) throw new MiracleException(@"Invalid pixelformat");
                        break;
                    case MirPixelFormat.Cmyk7:
                        if (!(chcount == 7 && (chdepth == 8 || chdepth == 16))) throw new MiracleException(@"Invalid pixelformat");
                        break;
                    case MirPixelFormat.Cmyk8:
                        if (!(chcount == 8 && (chdepth == 8 || chdepth == 16))) throw new MiracleException(@"Invalid pixelformat");
                        break;
                    case MirPixelFormat.Cmyk9:
                        if (!(chcount == 9 && (chdepth == 8 || chdepth == 16))) throw new MiracleException(@"Invalid pixelformat");
                        break;
                    case MirPixelFormat.Cmyk10:
                        if (!(chcount == 10 && (chdepth == 8 || chdepth == 16))) throw new MiracleException(@"Invalid pixelformat");
                        break;
                    case MirPixelFormat.Cmyk11:
                        if (!(chcount == 11 && (chdepth == 8 || chdepth == 16))) throw new MiracleException(@"Invalid pixelformat");
                        break;
                    case MirPixelFormat.Cmyk12:
                        if (!(chcount == 12 && (chdepth == 8 || chdepth == 16))) throw new MiracleException(@"Invalid pixelformat");
                        break;
                    // Indexed, MultiChannel and Duetone reach this branch, so no PixelDescription
                    // can be built with them.
                    default:
                        throw new MiracleException(@"Unsapported pixelformat");
                }


                // Fields are assigned only after validation, so a constructed instance always
                // satisfies the rules in the switch.
                _channelCount = chcount;
                _channelDepth = chdepth;
                _mirPxFormat = pxformat;
                _colours = colours;
            }

            public PixelDescription(MirPixelFormat pxformat, byte chcount, byte chdepth)
                : this(pxformat, chcount, chdepth, null) { }

            /// <summary>
            /// 動作未定義
            /// </summary>
            public bool HaveProfile { get { throw new MiracleException(@"Not implamented function!(HaveProfile)"); } }

            public bool HaveAlpha
            {
                get
                {
                    // Treats any channels beyond the colour components as alpha: more than 1 for
                    // Bitmap and Grayscale, more than 4 for Cmyk and more than 3 for Rgb; Rgb with
                    // 4 channels gives true. Every other format throws, including BGR, Lab and the
                    // CmykN formats.
                    switch (_mirPxFormat)
                    {
                        case MirPixelFormat.Bitmap: return (_channelCount > 1);
                        case MirPixelFormat.GrayScale: return (_channelCount > 1);
                        case MirPixelFormat.Cmyk: return (_channelCount > 4);
                        case MirPixelFormat.Rgb: return (_channelCount > 3);
                        default: throw new MiracleException(@"Unsapported pixelformat!");
                    }
                }
            }

            /// <summary>
            /// System.Drawing.Imaging.PixelFormat 値に相当する PixelDescription を返す<para></para>
            /// 無い形式ならLanmeNia.MiracleException
            /// </summary>
            public static PixelDescription FromMSType(PixelFormat pxf)
            {
                // Each supported GDI+ format maps to a fixed format, count and depth;
                // Format8bppIndexed is reported as 8-bit grayscale, and any format not listed
                // throws.
                switch (pxf)
                {
                    case System.Drawing.Imaging.PixelFormat.Format24bppRgb:
                        return new PixelDescription(MirPixelFormat.Rgb, 3, 8, null);
                    case System.Drawing.Imaging.PixelFormat.Format32bppArgb:
                        return new PixelDescription(MirPixelFormat.Cmyk, 4, 8, null);
                    case System.Drawing.Imaging.PixelFormat.Format32bppPArgb:
                        return new PixelDescription(MirPixelFormat.Rgb, 4, 8, null);
                    case System.Drawing.Imaging.PixelFormat.Format32bppRgb:
                        return new PixelDescription(MirPixelFormat.Rgb, 4, 8, null);
                    case System.Drawing.Imaging.PixelFormat.Format8bppIndexed:
                        return new PixelDescription(MirPixelFormat.GrayScale, 1, 8, null);
                    case System.Drawing.Imaging.PixelFormat.Format1bppIndexed:
                        return new PixelDescription(MirPixelFormat.Bitmap, 1, 1, null);
                    case System.Drawing.Imaging.PixelFormat.Format64bppArgb:
                        return new PixelDescription(MirPixelFormat.Cmyk8, 8, 8, null);
                    default:
                        throw new MiracleException(@"Unsapported pixelformat!");
                }
            }

            /// <summary>
            /// MirPixelFormat値に相当するLCMSのピクセルフォーマット値を返す。
            /// </summary>
            public static uint GetLcmsType(MirPixelFormat pf, bool is16)
            {
                // is16 picks the 16-bit LCMS constant and otherwise the 8-bit one, whatever the
                // actual depth. Rgb and Layered share the RGB types, and Cmyk6 maps to the CMYKcm
                // types. Bitmap, Indexed, MultiChannel and Duetone throw.
                switch (pf)
                {
                    case MirPixelFormat.Bitmap: throw new MiracleException("Invalid px format!", "GetLcmsType() err!");
                    case MirPixelFormat.GrayScale: return is16 ? LcmsWrapper.TYPE_GRAY_16 : LcmsWrapper.TYPE_GRAY_8;
                    case MirPixelFormat.Cmyk: return is16 ? LcmsWrapper.TYPE_CMYK_16 : LcmsWrapper.TYPE_CMYK_8;
                    case MirPixelFormat.Rgb:
                    case MirPixelFormat.Layered: return is16 ? LcmsWrapper.TYPE_RGB_16 : LcmsWrapper.TYPE_RGB_8;
                    case MirPixelFormat.BGR: return is16 ? LcmsWrapper.TYPE_BGR_16 : LcmsWrapper.TYPE_BGR_8;

                    case MirPixelFormat.Cmyk10: return is16 ? LcmsWrapper.TYPE_CMYK10_16 : LcmsWrapper.TYPE_CMYK10_8;
                    case MirPixelFormat.Cmyk11: return is16 ? LcmsWrapper.TYPE_CMYK11_16 : LcmsWrapper.TYPE_CMYK11_8;
                    case MirPixelFormat.Cmyk12: return is16 ? LcmsWrapper.TYPE_CMYK12_16 : LcmsWrapper.TYPE_CMYK12_8;
                    case MirPixelFormat.Cmyk5: return is16 ? LcmsWrapper.TYPE_CMYK5_16 : LcmsWrapper.TYPE_CMYK5_8;
                    case MirPixelFormat.Cmyk6: return is16 ? LcmsWrapper.TYPE_CMYKcm_16 : LcmsWrapper.TYPE_CMYKcm_8;
                    case MirPixelFormat.Cmyk7: return is16 ? LcmsWrapper.TYPE_CMYK7_16 : LcmsWrapper.TYPE_CMYK7_8;
                    case MirPixelFormat.Cmyk8: return is16 ? LcmsWrapper.TYPE_CMYK8_16 : LcmsWrapper.TYPE_CMYK8_8;
                    case MirPixelFormat.Cmyk9: return is16 ? LcmsWrapper.TYPE_CMYK9_16 : LcmsWrapper.TYPE_CMYK9_8;
                    case MirPixelFormat.Lab: return is16 ? LcmsWrapper.TYPE_Lab_16 : LcmsWrapper.TYPE_Lab_8;
                    default: throw new MiracleException(@"Unsapported pixelformat");
                }
            }

            /// <summary>
            /// LCMSのピクセルフォーマット値に相当するMirPixelFormat値を返す
            /// </summary>
            public static MirPixelFormat FromLcmsType(uint pf)
            {
                // Not an exact inverse of GetLcmsType: BGR types fall through to the exception and
                // Layered is never returned. For example, GetLcmsType(Layered, false) gives
                // TYPE_RGB_8, which this method turns into Rgb.
                if (pf == LcmsWrapper.TYPE_GRAY_8 ||
                    pf == LcmsWrapper.TYPE_GRAY_16) return MirPixelFormat.GrayScale;

                if (pf == LcmsWrapper.TYPE_CMYK_8 ||
                    pf == LcmsWrapper.TYPE_CMYK_16) return MirPixelFormat.Cmyk;

                if (pf == LcmsWrapper.TYPE_RGB_8 ||
                    pf == LcmsWrapper.TYPE_RGB_16) return MirPixelFormat.Rgb;


                if (pf == LcmsWrapper.TYPE_CMYK10_8 ||
                    pf == LcmsWrapper.TYPE_CMYK10_16) return MirPixelFormat.Cmyk10;

                if (pf == LcmsWrapper.TYPE_CMYK11_8 ||
                    pf == LcmsWrapper.TYPE_CMYK11_16) return MirPixelFormat.Cmyk11;

                if (pf == LcmsWrapper.TYPE_CMYK12_8 ||
                    pf == LcmsWrapper.TYPE_CMYK12_16) return MirPixelFormat.Cmyk12;

                if (pf == LcmsWrapper.TYPE_CMYK5_8 ||
                    pf == LcmsWrapper.TYPE_CMYK5_16) return MirPixelFormat.Cmyk5;

                if (pf == LcmsWrapper.TYPE_CMYKcm_8 ||
                    pf == LcmsWrapper.TYPE_CMYKcm_16) return MirPixelFormat.Cmyk6;

                if (pf == LcmsWrapper.TYPE_CMYK7_8 ||
                    pf == LcmsWrapper.TYPE_CMYK7_16) return MirPixelFormat.Cmyk7;

                if (pf == LcmsWrapper.TYPE_CMYK8_8 ||
                    pf == LcmsWrapper.TYPE_CMYK8_16) return MirPixelFormat.Cmyk8;

                if (pf == LcmsWrapper.TYPE_CMYK9_8 ||
                    pf == LcmsWrapper.TYPE_CMYK9_16) return MirPixelFormat.Cmyk9;


                if (pf == LcmsWrapper.TYPE_GRAY_16) return MirPixelFormat.GrayScale;
                if (pf == LcmsWrapper.TYPE_CMYK_16) return MirPixelFormat.Cmyk;
                if (pf == LcmsWrapper.TYPE_RGB_16) return MirPixelFormat.Rgb;

                if (pf == LcmsWrapper.TYPE_CMYK10_16) return MirPixelFormat.Cmyk10;
                if (pf == LcmsWrapper.TYPE_CMYK11_16) return MirPixelFormat.Cmyk11;
                if (pf == LcmsWrapper.TYPE_CMYK12_16) return MirPixelFormat.Cmyk12;
                if (pf == LcmsWrapper.TYPE_CMYK5_16) return MirPixelFormat.Cmyk5;
                if (pf == LcmsWrapper.TYPE_CMYKcm_16) return MirPixelFormat.Cmyk6;
                if (pf == LcmsWrapper.TYPE_CMYK7_16) return MirPixelFormat.Cmyk7;
                if (pf == LcmsWrapper.TYPE_CMYK8_16) return MirPixelFormat.Cmyk8;
                if (pf == LcmsWrapper.TYPE_CMYK9_16) return MirPixelFormat.Cmyk9;

                // Lab types are tested last; any value matched by none of the checks throws.
                if (pf == LcmsWrapper.TYPE_Lab_8) return MirPixelFormat.Lab;
                if (pf == LcmsWrapper.TYPE_Lab_16) return MirPixelFormat.Lab;

                throw new MiracleException(@"Unsapported pixelformat");
            }

            /// <summary>
            /// カラーチャンネルだけ指定のピクセルをコピーする
            /// </summary>
            public static unsafe int DeleteAlphaChannelsFromLine(byte* pd, byte* ps, int width, PixelDescription pxdesc)
            {
                // The bytes copied per pixel come from the thumbnail line format chosen for
                // pxdesc, while the source stride comes from the full channel depth times channel
                // count.
                int pixeldepth = MiracleUtility.GetPixelDepth(MirThumbnailCreator.ThumbnailLinePixelFormatFromPixelDescription(pxdesc));
                int pixeldepth_bytes = MiracleUtility.WidthBytes(pixeldepth);

                int src_pixeldepth_bytes = MiracleUtility.WidthBytes(pxdesc.ChannelDepth * (int)pxdesc.ChannelCount);

                // For each pixel, the leading destination-width bytes are copied and the rest of
                // the source pixel is skipped. If WidthBytes gives 4 bytes for the source and 3
                // for the destination, 3 bytes are copied and 1 skipped, and the method returns
                // width times 3.
                for (int x = 0; x < width; x++)
                {
                    for (int color = 0; color < pixeldepth_bytes; color++) //色の数だけバイトを転送する
                    {
                        *pd++ = *ps++;
                    }
                    // The skip assumes the destination pixel is no wider than the source pixel;
                    // otherwise the step is negative and source bytes are read again.
                    ps += (src_pixeldepth_bytes - pixeldepth_bytes);
                }

                // Returns the number of bytes written, so pd must have room for width times the
                // destination bytes per pixel.
                return width * pixeldepth_bytes;
            }
        }

        /// <summary>
        /// Filled in by derived readers when a file is opened; until then it holds the unvalidated
        /// default struct.
        /// </summary>
        protected PixelDescription _pixelDescription;

        protected byte[] _tempBuf = null;
        /// <summary>
        /// Both buffers are only released by Dispose, which sets them to null.
        /// </summary>
        protected byte[] _lineBuffer = null;  //readline で1行分のデータを用意しておくとき

        protected uint _lastLineNo = UInt32.MaxValue;



        protected bool _opened;
        public bool IsOpen
        {
            get
            {
                // Locks on the reader instance itself, so any other code that locks the same
                // object contends with this getter.
                lock (this)
                {
                    return (_opened);
                }
            }
        }

        protected MirThumbnailCreator _thumbCreator;
        public Bitmap Thumbnail
        {
            get
            {
                // _thumbCreator is not set in this class, so reading this before a derived reader
                // assigns it throws NullReferenceException.
                return _thumbCreator.GetThumbnail;
            }
        }

        public Size Size
        {
            get
            {
                return (new Size((int)_width, (int)_height));
            }
        }

        public SizeF Resolution
        {
            get
            {
                return (_resolution);
            }
        }

        public virtual PixelDescription PixelDesc
        {
            get
            {
                // A new grayscale description is built on every call when the source is a bitmap;
                // otherwise the stored description is returned by value.
                if (_isSourceBitmap)
                    return new PixelDescription(PixelDescription.MirPixelFormat.GrayScale, 1, 8, null);
                return _pixelDescription;
            }
        }

        /// <summary>
        /// 元ファイルのピクセル形式
        /// </summary>
        public virtual PixelDescription.MirPixelFormat PixelFormat
        { get { return (_pixelDescription.MirPxFormat); } }

        /// <summary>
        /// 元ファイルのチャンネル数
        /// </summary>
        public virtual ushort ChannelCount
        { get { return (_pixelDescription.ChannelCount); } }

        /// <summary>
        /// 元ファイルのビット深度
        /// </summary>
        public virtual ushort ChannelDepth
        { get { return (_pixelDescription.ChannelDepth); } }

        #endregion

        #region コンストラクタ

        /// <summary>
        /// コンストラクタ。インスタンス生成には具象クラスが必要。
        /// </summary>
        public FileImageReader()
        {
            // 64 slots each, one per possible channel, since PixelDescription allows at most 64
            // channels.
            _imageDataPositions = new ulong[64];
            _channelNames = new string[64];
        }

        /// <summary>
        /// デストラクタ
        /// </summary>
        ~FileImageReader()
        {
            // Dispose is virtual, so an override in the derived reader also runs from the
            // finalizer.
            Dispose();
        }

        #endregion

        #region パブリック関数

        /// <summary>
        /// 指定ファイルをオープンする
        /// 派生型が実装すべき
        /// </summary>
        public virtual void Open(string path)
        {
            // The message includes ToString(), which gives the type name unless overridden, to
            // show which reader is missing the override.
            throw new MiracleException(@"The method is not implemented. (" + ToString() + ")");
        }

        /// <summary>
        /// 開いているファイルをクローズする。
        /// 派生型が実装すべき
        /// </summary>
        public virtual void Close()
        {
            throw new MiracleException(@"The method is not implemented. (" + ToString() + ")");
        }

        public virtual bool IterateVariant()
        {
            return false;
        }

        /// <summary>
        /// ログを残す
        /// </summary>
        protected void AlertLog()
        {
            MiracleObject.AddLog(this, "File Opened\n");
            MiracleObject.AddLog(@" Path=" + _path.ToString() + "\n");
            MiracleObject.AddLog(@" PixelFormat=" + _pixelDescription.ToString() + "\n");
            MiracleObject.AddLog(@" ChannelCount=" + _pixelDescription.ChannelCount.ToString() + "\n");
            MiracleObject.AddLog(@" ChannelDepth=" + _pixelDescription.ChannelDepth.ToString() + "\n");
            MiracleObject.AddLog(@" MinIsWhite=" + _minIsWhite.ToString() + "\n");
            MiracleObject.AddLog(@" Size=" + new Size((int)_width, (int)_height) + "\n");
            MiracleObject.AddLog(@" Resolution=" + _resolution.ToString() + "\n");
        }

        /// <summary>
        /// Always passes this reader as the log source.
        /// </summary>
        protected void AddLog(string s)
        {
            MiracleObject.AddLog(this, s);
        }
        #endregion

        #region 仮想関数

        /// <summary>
        /// 元ファイルの特定の行をロードする。このとき、ビット深度は元ファイルのまま。
        /// 派生型が実装すべき
        /// </summary>
        public virtual unsafe void ReadLine(byte* p, uint lineno)
        {
            // Derived readers must override this; the base throws for any line number.
            throw new MiracleException(@"The method is not implemented. (" + ToString() + ")");
        }

        #endregion

        #region IMSequentialLineReadable メンバ

        /// <summary>
        /// Only drops references to the managed buffers and does not close the file, which derived
        /// overrides must handle. Setting the buffers to null can be repeated, so calling it more
        /// than once does no harm here.
        /// </summary>
        public virtual void Dispose()
        {
            _lineBuffer = null;
            _tempBuf = null;
        }

        public virtual unsafe void ReadLine(byte* p)
        {
            // Throws a plain Exception rather than MiracleException, so callers that only catch
            // MiracleException will not catch this.
            throw new Exception(@"The method or operation is not implemented.");
        }

        #endregion
    }
}
