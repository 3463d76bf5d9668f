/*
 * Stores a named colour with a comment and a ColourConverter that keeps one colour in the space it
 * was last set in (RGB, HSV, CMYK or Lab) and derives the other spaces only when they are read.
 * Each setter or typed constructor writes that space's fields, records it in _native and calls the
 * matching Changed method, which leaves only that space's cache flag set. Each getter tests its
 * space's flag and, when it is clear, calls a Calc method that converts from the native fields
 * through the public static converters and then sets the flag. Conversions among HSV, Lab and CMYK
 * all go through integer RGB, so they carry its rounding. A pointer routine rewrites a row of CMYK
 * pixels into 24-bit blue-green-red pixels in place.
 */
using System;

namespace ColorBase
{
    /// <summary>
    /// The two-argument constructor turns null arguments into empty strings and a Gray converter,
    /// but the property setters store whatever they are given, null included.
    /// </summary>
    [Serializable]
    public class Colour
    {
        public Colour()
        {
            _name = "";
            _comment = "";
            _cConverter = ColourConverter.Gray;
        }
        public Colour(string nm, string cm, ColourConverter cc)
        {
            _name = (nm != null) ? nm : "";
            _comment = (cm != null) ? cm : "";
            // Gray builds a new instance on each read, so Colours created this way each own a
            // separate converter and changing one does not affect another.
            _cConverter = (cc != null) ? cc : ColourConverter.Gray;
        }

        protected ColourConverter _cConverter;
        protected string _name = "";
        protected string _comment = "";

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        public string Comment
        {
            get { return _comment; }
            set { _comment = value; }
        }
        public ColourConverter CConvert
        {
            get { return _cConverter; }
            set { _cConverter = value; }
        }
    }

    /// <summary>
    /// After a Set call or a typed constructor, only the native space's flag is true; reading
    /// another space fills its fields and sets its flag, and that cached result holds until the
    /// next Set call clears it.
    /// </summary>
    [Serializable]
    public class ColourConverter
    {
        // Three types of Properties:
        // 1] Casting Properties
        public System.Drawing.Color Color
        {
            // Color.FromArgb throws when any channel is outside 0-255. The paths that can produce
            // out-of-range values are CMYK input with negative ink and RGB set directly with
            // out-of-range numbers.
            get { return System.Drawing.Color.FromArgb(R, G, B); }
            // Only R, G and B are kept, so alpha is dropped and the getter rebuilds an opaque
            // colour.
            set
            {
                _R = value.R;
                _G = value.G;
                _B = value.B;
                _native = COLOR_SPACE.cs_RGB;
                RgbChanged();
            }
        }

        // 2] Initialisation Properties
        public static ColourConverter White { get { return new ColourConverter(255, 255, 255, 0, COLOR_SPACE.cs_RGB); } }
        public static ColourConverter Black { get { return new ColourConverter(0, 0, 0, 0, COLOR_SPACE.cs_RGB); } }
        /// <summary>
        /// Colour falls back to this 160,160,164 gray when no converter is supplied.
        /// </summary>
        public static ColourConverter Gray { get { return new ColourConverter(160, 160, 164, 0, COLOR_SPACE.cs_RGB); } }
        public static ColourConverter LightGray { get { return new ColourConverter(192, 192, 192, 0, COLOR_SPACE.cs_RGB); } }
        public static ColourConverter DarkGray { get { return new ColourConverter(128, 128, 128, 0, COLOR_SPACE.cs_RGB); } }
        public static ColourConverter Red { get { return new ColourConverter(255, 0, 0, 0, COLOR_SPACE.cs_RGB); } }
        public static ColourConverter DarkRed { get { return new ColourConverter(128, 0, 0, 0, COLOR_SPACE.cs_RGB); } }
        public static ColourConverter Green { get { return new ColourConverter(0, 255, 0, 0, COLOR_SPACE.cs_RGB); } }
        public static ColourConverter DarkGreen { get { return new ColourConverter(0, 128, 0, 0, COLOR_SPACE.cs_RGB); } }
        public static ColourConverter Blue { get { return new ColourConverter(0, 0, 255, 0, COLOR_SPACE.cs_RGB); } }
        public static ColourConverter DarkBlue { get { return new ColourConverter(0, 0, 128, 0, COLOR_SPACE.cs_RGB); } }
        public static ColourConverter Cyan { get { return new ColourConverter(0, 255, 255, 0, COLOR_SPACE.cs_RGB); } }
        public static ColourConverter DarkCyan { get { return new ColourConverter(0, 128, 128, 0, COLOR_SPACE.cs_RGB); } }
        public static ColourConverter Magenta { get { return new ColourConverter(255, 0, 255, 0, COLOR_SPACE.cs_RGB); } }
        public static ColourConverter DarkMagenta { get { return new ColourConverter(128, 0, 128, 0, COLOR_SPACE.cs_RGB); } }
        public static ColourConverter Yellow { get { return new ColourConverter(255, 255, 0, 0, COLOR_SPACE.cs_RGB); } }
        public static ColourConverter DarkYellow { get { return new ColourConverter(128, 128, 0, 0, COLOR_SPACE.cs_RGB); } }

        // 3] Value Access Properties
        public int R { get { if (!_RGBvalid) CalcRGB(); return _R; } }
        public int G { get { if (!_RGBvalid) CalcRGB(); return _G; } }
        public int B { get { if (!_RGBvalid) CalcRGB(); return _B; } }
        /// <summary>
        /// When derived from RGB, Hue is in degrees from 0 to 360, or -1 when saturation is 0, and
        /// Saturation and Value use a 0-255 scale.
        /// </summary>
        public int Hue { get { if (!_HSVvalid) CalcHSV(); return _H; } }
        public int Saturation { get { if (!_HSVvalid) CalcHSV(); return _S; } }
        public int Value { get { if (!_HSVvalid) CalcHSV(); return _V; } }
        /// <summary>
        /// Lab values are rounded integers; for in-range RGB, Lightness runs from 0 for black to
        /// 100 for white.
        /// </summary>
        public int Lightness { get { if (!_LABvalid) CalcLAB(); return _L; } }
        public int GreenRedAxis { get { if (!_LABvalid) CalcLAB(); return _a; } }
        public int BlueYellowAxis { get { if (!_LABvalid) CalcLAB(); return _b; } }
        /// <summary>
        /// Inks use a 0-255 scale where 255 is full ink, so black RGB gives K=255 with C, M and Y
        /// at 0.
        /// </summary>
        public int CyanInk { get { if (!_CMYKvalid) CalcCMYK(); return _C; } }
        public int MagentaInk { get { if (!_CMYKvalid) CalcCMYK(); return _M; } }
        public int YellowInk { get { if (!_CMYKvalid) CalcCMYK(); return _Y; } }
        public int BlackInk { get { if (!_CMYKvalid) CalcCMYK(); return _K; } }

        /// <summary>
        /// Only the field groups whose flag is true hold current values; the others may be stale
        /// from an earlier colour.
        /// </summary>
        private int _R, _G, _B;
        private int _C, _M, _Y, _K;
        private int _H, _S, _V;
        private int _L, _a, _b;
        private bool _RGBvalid;
        private bool _HSVvalid;
        private bool _CMYKvalid;
        private bool _LABvalid;
        [Serializable]
        public enum COLOR_SPACE { cs_RGB, cs_HSV, cs_CMYK, cs_Lab };
        /// <summary>
        /// Picks which field group the Calc methods convert from.
        /// </summary>
        private COLOR_SPACE _native;

        public ColourConverter(System.Drawing.Color c)
        {
            _R = c.R;
            _G = c.G;
            _B = c.B;
            _native = COLOR_SPACE.cs_RGB;
            RgbChanged();
        }

        /// <summary>
        /// No flag is set here, so the first read of any space recomputes; with _native at RGB,
        /// CalcRGB's default branch yields 0,0,0 and the HSV preset is replaced by RGBtoHSV's
        /// result for black.
        /// </summary>
        public ColourConverter()
        {
            _native = COLOR_SPACE.cs_RGB;
            _R = _G = _B = 0; // Black
            _H = _V = 0; _S = 100;
            _C = _Y = _M = _K = 0;
            _L = _a = _b = 0;
        }
        /// <summary>
        /// a, b and c are the first three components of the chosen space; d is read only for CMYK,
        /// as K.
        /// </summary>
        public ColourConverter(int a, int b, int c, int d, COLOR_SPACE m)
        {
            COLOR_SPACE cs = m;
            switch (cs)
            {
                case COLOR_SPACE.cs_RGB:
                    _R = a; _G = b; _B = c;
                    _native = COLOR_SPACE.cs_RGB;
                    RgbChanged();
                    break;
                case COLOR_SPACE.cs_HSV:
                    _H = a; _S = b; _V = c;
                    _native = COLOR_SPACE.cs_HSV;
                    HsvChanged();
                    break;
                case COLOR_SPACE.cs_Lab:
                    _L = a; _a = b; _b = c;
                    _native = COLOR_SPACE.cs_Lab;
                    LabChanged();
                    break;
                case COLOR_SPACE.cs_CMYK:
                    _C = a; _M = b; _Y = c; _K = d;
                    _native = COLOR_SPACE.cs_CMYK;
                    CmykChanged();
                    break;
                // Reached only by an integer cast to COLOR_SPACE outside the four named values;
                // the result is black.
                default:
                    _R = _G = _B = 0;
                    _native = COLOR_SPACE.cs_RGB;
                    RgbChanged();
                    break;
            }
        }

        ~ColourConverter() { }

        /// <summary>
        /// Each of the four Changed methods sets exactly one flag and clears the other three.
        /// </summary>
        protected void RgbChanged()
        {
            _RGBvalid = true;
            _HSVvalid = false;
            _CMYKvalid = false;
            _LABvalid = false;
        }
        protected void HsvChanged()
        {
            _RGBvalid = false;
            _HSVvalid = true;
            _CMYKvalid = false;
            _LABvalid = false;
        }
        protected void CmykChanged()
        {
            _RGBvalid = false;
            _HSVvalid = false;
            _CMYKvalid = true;
            _LABvalid = false;
        }
        protected void LabChanged()
        {
            _RGBvalid = false;
            _HSVvalid = false;
            _CMYKvalid = false;
            _LABvalid = true;
        }

        /// <summary>
        /// Values are stored without range checks; out-of-range numbers pass unchanged into later
        /// conversions.
        /// </summary>
        public void SetRGB(int R, int G, int B)
        {
            _R = R; _G = G; _B = B;
            _native = COLOR_SPACE.cs_RGB;
            RgbChanged();
        }
        public void SetHSV(int H, int S, int V)
        {
            _H = H; _S = S; _V = V;
            _native = COLOR_SPACE.cs_HSV;
            HsvChanged();
        }
        public void SetLAB(int L, int a, int b)
        {
            _L = L; _a = a; _b = b;
            _native = COLOR_SPACE.cs_Lab;
            LabChanged();
        }
        public void SetCMYK(int C, int M, int Y, int K)
        {
            _C = C; _M = M; _Y = Y; _K = K;
            _native = COLOR_SPACE.cs_CMYK;
            CmykChanged();
        }

        /// <summary>
        /// Out-parameter form of the R, G and B properties, filling the cache first when needed.
        /// </summary>
        public void Rgb(out int R, out int G, out int B)
        {
            if (!_RGBvalid)
                CalcRGB();
            R = _R;
            G = _G;
            B = _B;
        }
        public void Hsv(out int H, out int S, out int V)
        {
            if (!_HSVvalid)
                CalcHSV();
            H = _H;
            S = _S;
            V = _V;
        }
        public void Lab(out int L, out int a, out int b)
        {
            if (!_LABvalid)
                CalcLAB();
            L = _L;
            a = _a;
            b = _b;
        }
        public void Cmyk(out int C, out int M, out int Y, out int K)
        {
            if (!_CMYKvalid)
                CalcCMYK();
            C = _C;
            M = _M;
            Y = _Y;
            K = _K;
        }

        protected void CalcRGB()
        {
            if (_RGBvalid)
                return;

            switch (_native)
            {
                case COLOR_SPACE.cs_HSV:
                    HSVtoRGB(_H, _S, _V, out _R, out _G, out _B);
                    break;
                case COLOR_SPACE.cs_Lab:
                    LABtoRGB(_L, _a, _b, out _R, out _G, out _B);
                    break;
                case COLOR_SPACE.cs_CMYK:
                    CMYKtoRGB(_C, _M, _Y, _K, out _R, out _G, out _B);
                    break;
                // Runs only when _native is RGB but its flag is clear, which the default
                // constructor leaves behind; it yields black.
                default:
                    _R = _G = _B = 0;
                    break;
            }
            _RGBvalid = true;
        }
        protected void CalcHSV()
        {
            if (_HSVvalid)
                return;

            switch (_native)
            {
                case COLOR_SPACE.cs_RGB:
                    RGBtoHSV(_R, _G, _B, out _H, out _S, out _V);
                    break;
                case COLOR_SPACE.cs_Lab:
                    LABtoHSV(_L, _a, _b, out _H, out _S, out _V);
                    break;
                case COLOR_SPACE.cs_CMYK:
                    CMYKtoHSV(_C, _M, _Y, _K, out _H, out _S, out _V);
                    break;
                // Covers _native being HSV with its flag clear, a state the Set methods and typed
                // constructor do not produce.
                default:
                    _H = _S = 0; _V = 100;
                    break;
            }
            _HSVvalid = true;
        }
        protected void CalcLAB()
        {
            if (_LABvalid)
                return;

            switch (_native)
            {
                case COLOR_SPACE.cs_RGB:
                    RGBtoLAB(_R, _G, _B, out _L, out _a, out _b);
                    break;
                case COLOR_SPACE.cs_HSV:
                    HSVtoLAB(_H, _S, _V, out _L, out _a, out _b);
                    break;
                case COLOR_SPACE.cs_CMYK:
                    CMYKtoLAB(_C, _M, _Y, _K, out _L, out _a, out _b);
                    break;
                default:
                    _L = 100; _a = _b = 0;
                    break;
            }
            _LABvalid = true;
        }
        protected void CalcCMYK()
        {
            if (_CMYKvalid)
                return;

            switch (_native)
            {
                case COLOR_SPACE.cs_RGB:
                    RGBtoCMYK(_R, _G, _B, out _C, out _M, out _Y, out _K);
                    break;
                case COLOR_SPACE.cs_Lab:
                    LABtoCMYK(_L, _a, _b, out _C, out _M, out _Y, out _K);
                    break;
                case COLOR_SPACE.cs_HSV:
                    HSVtoCMYK(_H, _S, _V, out _C, out _M, out _Y, out _K);
                    break;
                default:
                    _C = _M = _Y = _K = 0;
                    break;
            }
            _CMYKvalid = true;
        }

        /// <summary>
        /// V is the largest channel and S is 255*(max-min)/max rounded, both 0-255 for in-range
        /// input; for example, 200,200,200 gives V=200, S=0, H=-1.
        /// </summary>
        public static void RGBtoHSV(int R, int G, int B, out int H, out int S, out int V)
        {
            uint max = (uint)R;
            uint min = (uint)R;
            byte cmax = 0;
            // The comparisons are strict, so on a tie red wins over green and green over blue as
            // the maximum channel.
            if (G > max) { max = (uint)G; cmax = 1; }
            if (B > max) { max = (uint)B; cmax = 2; }

            if (G < min) min = (uint)G;
            if (B < min) min = (uint)B;
            // Despite its name, difx2 is simply max minus min.
            int difx2 = (int)(max - min);

            // Calc Value
            V = (int)max; // range 0-255
            // Calc Saturation
            S = (max != 0) ? (int)((((510 * difx2) + max) / (2 * max))) : 0; // range 0-255
            // Calc Hue
            H = 0;
            // For in-range input, S is at least 1 whenever difx2 is at least 1, so this early
            // return also keeps the hue divisions below from dividing by zero.
            if (S == 0)
            {
                H = -1; // hue undefined
                return;
            }

            // Each branch computes 60*difference/difx2, rounded by adding difx2 before dividing by
            // 2*difx2; when the difference would be negative, difx2 is added to the numerator and
            // 60 taken from the base so integer division sees a non-negative value.
            // R=255,G=0,B=128 gives (15240+255)/510=30, plus 300, so 330; R=255,G=0,B=1 rounds up
            // to 360.
            switch (cmax)
            {
                case 0: // i.e. Red
                    if (G >= B)
                        H = ((120 * (G - B)) + difx2) / (2 * difx2);
                    else
                        H = ((120 * (G - B + difx2)) + difx2) / (2 * difx2) + 300;
                    break;
                case 1: // i.e. Green
                    if (B > R)
                        H = 120 + ((120 * (B - R)) + difx2) / (2 * difx2);
                    else
                        H = 60 + ((120 * (B - R + difx2)) + difx2) / (2 * difx2);
                    break;
                case 2: // i.e. Blue
                    if (R > G)
                        H = 240 + ((120 * (R - G)) + difx2) / (2 * difx2);
                    else
                        H = 180 + ((120 * (R - G + difx2)) + difx2) / (2 * difx2);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The 0-255 channels enter the XYZ matrix directly, with no gamma step, so the result
        /// differs from a gamma-aware Lab conversion.
        /// </summary>
        public static void RGBtoLAB(int R, int G, int B, out int L, out int a, out int b)
        {
            double x, y, z;

            x = 0.412453 * R + 0.35758 * G + 0.180423 * B;
            y = 0.212671 * R + 0.71516 * G + 0.072169 * B;
            z = 0.019334 * R + 0.119193 * G + 0.950227 * B;

            // Each divisor is its matrix row sum times 255, so white 255,255,255 maps to x=y=z=1
            // and then to L=100, a=0, b=0; black maps to L=0, a=0, b=0.
            x /= 242.366280;
            y /= 255.0;
            z /= 277.632270;

            double ft;
            double fx;

            // Below 0.008856 the cube root is replaced by its linear segment, and L switches to
            // 903.3*y.
            if (y > 0.008856)
            {
                ft = Math.Pow(y, 1.0 / 3);
                L = (int)(116.0 * ft - 16.0 + 0.5);
            }
            else
            {
                ft = 7.787 * y + 16.0 / 116.0;
                L = (int)(903.3 * y + 0.5);
            }

            if (x > 0.008856)
                fx = Math.Pow(x, 1.0 / 3);
            else
                fx = 7.787 * x + 16.0 / 116.0;

            double fz;

            if (z > 0.008856)
                fz = Math.Pow(z, 1.0 / 3);
            else
                fz = 7.787 * z + 16.0 / 116.0;

            // Rounding is done by adding 0.5 and casting, which truncates toward zero.
            a = (int)(500.0 * (fx - ft) + 0.5);
            b = (int)(200.0 * (ft - fz) + 0.5);
        }
        /// <summary>
        /// K is 255 minus the largest channel and each ink is that largest channel minus its own
        /// channel; 255,128,0 gives C=0, M=127, Y=255, K=0, and CMYKtoRGB returns exactly the
        /// input.
        /// </summary>
        public static void RGBtoCMYK(int R, int G, int B, out int C, out int M, out int Y, out int K)
        {
            int MAX = (R > G) ? R : G;
            K = 255 - ((MAX > B) ? MAX : B);

            C = 255 - (R + K);
            M = 255 - (G + K);
            Y = 255 - (B + K);
        }

        /// <summary>
        /// Expects H in degrees (or -1) with S and V on the 0-255 scale produced by RGBtoHSV.
        /// </summary>
        public static void HSVtoRGB(int H, int S, int V, out int R, out int G, out int B)
        {
            R = G = B = V; // default setting

            if ((S != 0) && (H != -1)) // if sat==0, then is grayscale i.e. (v,v,v)
            {
                // A hue of 360, which RGBtoHSV can produce by rounding, is treated as 0 here.
                if (H >= 360) H %= 360;

                // i is the offset within a 60-degree sector and H becomes the sector number, 0 to
                // 5, whose parity picks the falling or rising channel formula.
                uint i = (uint)(H % 60);
                H /= 60;
                // f is the lowest channel, V*(255-S)/255 rounded.
                uint f = (uint)((2 * V * (255 - S) + 255) / 510);
                uint g, h;

                if ((H & 1) != 0)
                {
                    // g is the falling channel V*(1-S*i/15300), where 15300 is 60*255; H=330,
                    // S=255, V=255 gives sector 5, i=30, g=128, so 255,0,128.
                    g = (uint)((2 * V * (15300 - S * (long)i) + 15300) / 30600);
                    switch (H)
                    {
                        case 1:
                            R = (int)g;
                            G = V;
                            B = (int)f;
                            break;
                        case 3:
                            R = (int)f;
                            G = (int)g;
                            B = V;
                            break;
                        case 5:
                            R = V;
                            G = (int)f;
                            B = (int)g;
                            break;
                    }
                }
                else
                {
                    // h is the rising channel, using the distance 60-i to the end of the sector in
                    // place of i.
                    h = (uint)((2 * V * (15300 - S * (long)(60 - i)) + 15300) / 30600);
                    switch (H)
                    {
                        case 0:
                            R = V;
                            G = (int)h;
                            B = (int)f;
                            break;
                        case 2:
                            R = (int)f;
                            G = V;
                            B = (int)h;
                            break;
                        case 4:
                            R = (int)h;
                            G = (int)f;
                            B = V;
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// Goes through integer RGB, so the result carries HSVtoRGB's rounding.
        /// </summary>
        public static void HSVtoLAB(int H, int S, int V, out int L, out int a, out int b)
        {
            int R, G, B;
            HSVtoRGB(H, S, V, out R, out G, out B);
            RGBtoLAB(R, G, B, out L, out a, out b);
        }
        public static void HSVtoCMYK(int H, int S, int V, out int C, out int M, out int Y, out int K)
        {
            int R, G, B;
            HSVtoRGB(H, S, V, out R, out G, out B);
            RGBtoCMYK(R, G, B, out C, out M, out Y, out K);
        }

        /// <summary>
        /// Reverses RGBtoLAB step by step: the f values are rebuilt from L, a and b, undone to X, Y
        /// and Z, scaled back by the white point and passed through the inverse matrix.
        /// </summary>
        public static void LABtoRGB(int L, int a, int b, out int R, out int G, out int B)
        {
            double X, Y, Z;
            double tmpD;
            double fL = Math.Pow((((double)L) + 16.0) / 116.0, 3);
            // For small L the cube gives a Y below the threshold, so Y is taken from the linear
            // form L/903.3 instead.
            if (fL < 0.008856) fL = ((double)L) / 903.3;
            Y = fL;
            if (fL > 0.008856)
                fL = Math.Pow(fL, 1.0 / 3.0);
            else
                fL = 7.787 * fL + 16.0 / 116.0;
            tmpD = ((double)a) / 500.0 + fL;
            // 0.206893 is the cube root of 0.008856, the point where the forward conversion
            // switches between cube root and linear segment.
            if (tmpD > 0.206893)
                X = Math.Pow(tmpD, 3);
            else
                X = (tmpD - 16.0 / 116.0) / 7.787;
            tmpD = fL - ((double)b) / 200.0;
            if (tmpD > 0.206893)
                Z = Math.Pow(tmpD, 3);
            else
                Z = (tmpD - 16.0 / 116.0) / 7.787;

            // Undoes the white-point division in RGBtoLAB, using the same constants.
            X *= 242.36628;
            Y *= 255.0;
            Z *= 277.63227;

            int tmpR = (int)(3.240479 * X - 1.53715 * Y - 0.498535 * Z + 0.5);    //<- use 0.5 to compensate for loosing accuracy in the algorithm 
            int tmpG = (int)(-0.969256 * X + 1.875992 * Y + 0.041556 * Z + 0.5);   //<- use 0.5 to compensate for loosing accuracy in the algorithm
            int tmpB = (int)(0.055648 * X - 0.204043 * Y + 1.057311 * Z + 0.5);    //<- use 0.5 to compensate for loosing accuracy in the algorithm

            // Out-of-gamut Lab values are clamped to 0-255; L=100, a=b=0 lands at 255 on every
            // channel.
            R = tmpR < 0 ? 0 : tmpR > 255 ? 255 : tmpR;
            G = tmpG < 0 ? 0 : tmpG > 255 ? 255 : tmpG;
            B = tmpB < 0 ? 0 : tmpB > 255 ? 255 : tmpB;
        }
        /// <summary>
        /// Goes through clamped integer RGB, so out-of-gamut Lab maps to the nearest in-range RGB
        /// before conversion.
        /// </summary>
        public static void LABtoHSV(int L, int a, int b, out int H, out int S, out int V)
        {
            int R, G, B;
            LABtoRGB(L, a, b, out R, out G, out B);
            RGBtoHSV(R, G, B, out H, out S, out V);
        }
        public static void LABtoCMYK(int L, int a, int b, out int C, out int M, out int Y, out int K)
        {
            int R, G, B;
            LABtoRGB(L, a, b, out R, out G, out B);
            RGBtoCMYK(R, G, B, out C, out M, out Y, out K);
        }

        /// <summary>
        /// Ink plus black is capped at 255, as in the row converter, so the RGB values are never
        /// negative when they reach RGBtoHSV or RGBtoLAB through the derived conversions.
        /// </summary>
        public static void CMYKtoRGB(int C, int M, int Y, int K, out int R, out int G, out int B)
        {
            // With C=200 and K=100 the sum 300 is capped at 255, so R is 0.
            R = 255 - Math.Min(255, C + K);
            G = 255 - Math.Min(255, M + K);
            B = 255 - Math.Min(255, Y + K);
        }
        public static void CMYKtoHSV(int C, int M, int Y, int K, out int H, out int S, out int V)
        {
            int R, G, B;
            CMYKtoRGB(C, M, Y, K, out R, out G, out B);
            RGBtoHSV(R, G, B, out H, out S, out V);
        }
        public static void CMYKtoLAB(int C, int M, int Y, int K, out int L, out int a, out int b)
        {
            int R, G, B;
            CMYKtoRGB(C, M, Y, K, out R, out G, out B);
            RGBtoLAB(R, G, B, out L, out a, out b);
        }

        /// <summary>
        /// Converts width pixels of four bytes (C, M, Y, K) into three-byte pixels ordered blue,
        /// green, red, written over the start of the same buffer; the buffer must hold at least
        /// 4*width bytes, and the bytes after the first 3*width are left as they were.
        /// </summary>
        public static unsafe void LineCmykToRgb24(byte* ps, int width)
        {
            byte R, G, B;
            byte* k = ps;

            // The write pointer k moves 3 bytes per pixel and ps moves 4, so each write lands
            // behind bytes still to be read and every pixel is read into locals before its bytes
            // are overwritten.
            for (int j = 0; j < width; j++, ps += 4)
            {
                // The byte sums are computed as int before Math.Min, so 200+100 caps at 255
                // instead of wrapping.
                R = (byte)(255 - Math.Min(255, ps[0] + ps[3]));
                G = (byte)(255 - Math.Min(255, ps[1] + ps[3]));
                B = (byte)(255 - Math.Min(255, ps[2] + ps[3]));
                *(k + 0) = B;
                *(k + 1) = G;
                *(k + 2) = R;
                k += 3;
            }
        }

    }
}
