/*
 * Builds a layout's header bitmap at a fixed 2304×144 pixels. It turns each channel entry into a
 * NamedColorref and passes these, with the logo, name and description lines, to
 * MiracleUtility.CreateHeaderBitmap.
 */
using System;
using System.Drawing;
using GarroDex;

namespace ForHeader
{
    /// <summary>
    /// Header strip printed above a layout: logo, name, description text and one swatch per channel.
    /// </summary>
    public static class RipHeader
    {
        public struct Channels
        {
            public string name;
            public Color RGB;
            public string Press;
            public string Opacity;
            public string Tramset;
        }

        static readonly Size _szHeaderPX = new Size(2304, 144);

        public static Bitmap CreateHeader(Image logo, string name, string text, string extra, Channels[] chs)
        {
            // The extra line is added only when it is non-empty.
            string[] descriptions = string.IsNullOrEmpty(extra) ? new string[] { text } : new string[] { text, extra };
            FileImageReader.NamedColorref[] refs = null;
            // With null channels, null refs are passed on.
            if (chs != null)
            {
                refs = new FileImageReader.NamedColorref[chs.Length];
                for (int i = 0; i < chs.Length; i++)
                {
                    int press, opacity;
                    // Press or opacity text that doesn't parse as an integer becomes -1.
                    if (!int.TryParse(chs[i].Press, out press)) press = -1;
                    if (!int.TryParse(chs[i].Opacity, out opacity)) opacity = -1;
                    // Masking drops alpha and keeps 24-bit RGB: opaque red 0xFFFF0000 becomes
                    // 0x00FF0000.
                    refs[i] = new FileImageReader.NamedColorref(chs[i].name, (uint)chs[i].RGB.ToArgb() & 0x00ffffffu, true, opacity, press, chs[i].Tramset);
                }
            }
            return MiracleUtility.CreateHeaderBitmap(logo, _szHeaderPX, name, descriptions, refs);
        }
    }
}
