/*
 * Static helpers for raster image code. They fit sizes to boxes and thumbnails, clean up
 * rectangles, map GDI+ pixel formats to bit depths and compute row byte widths. They also encode
 * scanlines PackBits-style (with pointer and stream decoders), downscale a line in 16.16 fixed
 * point, repack bits between packed, byte-aligned, planar and interleaved layouts, and quantize
 * int lines with error diffusion or a threshold table. Most pointer routines check at most for
 * null and write exactly where the caller's counts send them, so sizing buffers is the caller's
 * duty. Byte fills and copies go through the C runtime's memset and memcpy by P/Invoke, and the
 * GDI+ helpers draw header and text bitmaps, build gray palettes and copy one channel between
 * locked bitmaps. No method keeps state between calls, so they can be called in any order.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Microsoft.VisualBasic;
using System.Drawing.Imaging;
using System.Diagnostics;
using LanmeNia;
using System.Security;
using System.Runtime.InteropServices;
using System.Text;
using System.Security.AccessControl;
using System.IO;
using static GarroDex.FileImageReader;

namespace GarroDex {
    /// <summary>
    /// Declared unsafe so every member can take pointer parameters without its own unsafe block;
    /// being static, it holds no instance state.
    /// </summary>
    public unsafe static class MiracleUtility {

        /// <summary>
        /// Library file name shared by the two native imports below; it is resolved by the
        /// platform's normal DLL search when either import is first called.
        /// </summary>
        public const string _startupDirPathMifDll = @"MiracleLib.dll";

        /// <summary>
        /// Native entry points with the same parameter shapes as CompressData and DecompressData;
        /// CharSet has no effect here because no parameter is a string.
        /// </summary>
        [DllImport(_startupDirPathMifDll, EntryPoint = "packbitcompress", CharSet = CharSet.Ansi)]
        public static extern int packbitcompress(byte* dest, int dwidth, byte* source, int width);

        [DllImport(_startupDirPathMifDll, EntryPoint = "packbitdecompress", CharSet = CharSet.Ansi)]
        public static extern void packbitdecompress(byte* dest, int swidth, byte* source, int sourcewidth);

        /// <summary>
        /// Standard C memset; it returns its dest argument, which MemSet compares against to detect
        /// a failed call.
        /// </summary>
        [DllImport("msvcrt.dll", EntryPoint = "memset", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr memset(IntPtr dest, int c, int count);

        /// <summary>
        /// Standard C memcpy, declared with byte pointers so callers can pass pinned or unmanaged
        /// buffers directly.
        /// </summary>
        [DllImport("msvcrt.dll", EntryPoint = "memcpy", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr memcpy(byte* dest, byte* src, int count);

        /// <summary>
        /// Delegate shape of a memset-style fill (buffer, value, count) that returns the buffer
        /// pointer.
        /// </summary>
        public unsafe delegate void* MemSetDelegate(void* buffer, int value, int count);

        /// <summary>
        /// Encoder states for CompressData: BASE means no literal packet is open, LITERAL means a
        /// literal packet is open with frptr on its header, RUN means the last packet written was a
        /// repeat, and LITERAL_RUN means a repeat packet directly follows an open literal and may
        /// still be folded back into it.
        /// </summary>
        private enum CompEnums : int {
            BASE = 0,
            LITERAL = 1,
            RUN = 2,
            LITERAL_RUN = 3,
        }

        /// <summary>
        /// Returns the installed physical memory in bytes, as reported by the Visual Basic
        /// ComputerInfo class.
        /// </summary>
        public static ulong GetTotalMemoryInBytes() {
	        Microsoft.VisualBasic.Devices.ComputerInfo ci = new Microsoft.VisualBasic.Devices.ComputerInfo();
            ulong temp;
            temp = ci.TotalPhysicalMemory;
		return temp;
        }

        /// <summary>
        /// Writes to the console how much the GC heap and the process private bytes change across
        /// one 20000-byte allocation, plus the ending totals.
        /// </summary>
        public static void MemorySize() {
            //Create an object that has a big memory size
            long startMemoryGC, endMemoryGC, startMemoryProcess, endMemoryProcess;
            byte[] bigBuffer;
            Process proc = Process.GetCurrentProcess();
            // Passing true makes GetTotalMemory collect first, so both readings exclude garbage
            // already waiting to be freed.
            startMemoryGC = GC.GetTotalMemory(true);
            startMemoryProcess = proc.PrivateMemorySize64;
            bigBuffer = new byte[20000];
            endMemoryGC = GC.GetTotalMemory(true);
            endMemoryProcess = proc.PrivateMemorySize64;
            // Touching the buffer after the second reading keeps it reachable until then, so the
            // collection inside GetTotalMemory(true) cannot free it before it is counted.
            bigBuffer[1] = (byte)20;
            //Print the memory size
            Console.WriteLine("Memory Use reported by GC: {0}", endMemoryGC - startMemoryGC);
            Console.WriteLine("Memory Use reported by Process: {0}", endMemoryProcess - startMemoryProcess);
            Console.WriteLine("Memory allocated by the Garbage collector: {0} bytes", endMemoryGC);
            Console.WriteLine("Memory allocated by the process: {0} bytes", endMemoryProcess);
        }

        /// <summary>
        /// Fits maskSize inside max while keeping its aspect ratio, so one side equals the box's
        /// side and the other is scaled by integer arithmetic and truncated; both inputs need
        /// non-zero sides.
        /// </summary>
        public static Size ComputeSize(System.Drawing.Size max, Size maskSize) {
            Size result = Size.Empty;

            // The side that touches the box is chosen by comparing aspect ratios: max 200x100
            // (ratio 2) with mask 400x100 (ratio 4) takes the first branch and gives 200 x
            // (100*200/400) = 200x50.
            if (((float)maskSize.Width / (float)maskSize.Height) >
                (max.Width / (float)max.Height)) {
                result = new Size(max.Width, maskSize.Height * max.Width / maskSize.Width);
            }
            else {
                result = new Size(maskSize.Width * max.Height / maskSize.Height, max.Height );
            }

            // Truncation can make a very thin result 0 pixels wide or high, so each side is raised
            // to at least 1.
            if (result.Width < 1)
                result.Width = 1;
            if (result.Height < 1)
                result.Height = 1;
            return result;
        }
        /// <summary>
        /// Draws s in gray Arial onto a new 24bpp bitmap of size sz at offset (1,1); the caller
        /// owns and disposes the returned bitmap.
        /// </summary>
        public static Bitmap GetStringBitmap(string s, Size sz) {
            Bitmap bm = new Bitmap(sz.Width, sz.Height, PixelFormat.Format24bppRgb);
            Graphics gr = Graphics.FromImage(bm);
            Brush brBk = Brushes.Gray;
            // The first try uses a pixel height of two thirds of the bitmap height, e.g. 20 px for
            // a 30 px high bitmap.
            Font font = new Font("Arial", sz.Height * 2 / 3, GraphicsUnit.Pixel);
            SizeF szTest = gr.MeasureString(s, font);
            // When the measured text is wider than the bitmap, the size is scaled by
            // width/measured width from height-2: sz 100x30 and a measured width of 150 give
            // 28*100/150, about 18.7 px.
            if (szTest.Width > sz.Width) {
                font.Dispose();
                font = new Font("Arial", (sz.Height - 2) * sz.Width / szTest.Width, GraphicsUnit.Pixel);
            }

            gr.DrawString(s, font, brBk, new PointF(1, 1));
            font.Dispose();
            gr.Dispose();
            return bm;
        }

        /// <summary>
        /// Adds an allow or deny rule for Account to the directory's ACL; the constructor used sets
        /// no inheritance flags, so the rule covers the directory itself and not its children.
        /// </summary>
        public static void AddDirectorySecurity(string FileName, string Account, FileSystemRights Rights, AccessControlType ControlType) {
            // Create a new DirectoryInfo object. 
            DirectoryInfo dInfo = new DirectoryInfo(FileName);

            // Get a DirectorySecurity object that represents the 
            // current security settings.
            DirectorySecurity dSecurity = dInfo.GetAccessControl();

            // Add the FileSystemAccessRule to the security settings. 
            dSecurity.AddAccessRule(new FileSystemAccessRule(Account,
                                                            Rights,
                                                            ControlType));
            // Set the new access settings.
            dInfo.SetAccessControl(dSecurity);
        }
        /// <summary>
        /// Counterpart of AddDirectorySecurity: reads the directory ACL, takes the given rule out,
        /// and writes the ACL back.
        /// </summary>
        public static void RemoveDirectorySecurity(string FileName, string Account, FileSystemRights Rights, AccessControlType ControlType) {
            DirectoryInfo dInfo = new DirectoryInfo(FileName);
            DirectorySecurity dSecurity = dInfo.GetAccessControl();
            // RemoveAccessRule strips the given rights from matching rules for that account and
            // control type; its bool result is not checked, so a missing rule is silently ignored.
            dSecurity.RemoveAccessRule(new FileSystemAccessRule(Account, Rights, ControlType));
            dInfo.SetAccessControl(dSecurity);
        }

        /// <summary>
        /// Caps the longer edge at maxEdgeLength and scales the other edge to match, without ever
        /// upscaling: 400x300 with a limit of 100 gives 100x75, and 50x30 stays 50x30.
        /// </summary>
        public static Size ComputeThumbnailSize(Size originalSize, int maxEdgeLength) {
            Size thumbSize;
            if (originalSize.Width > originalSize.Height) {
                int w = Math.Min(originalSize.Width, maxEdgeLength);
                thumbSize = new Size(w, Math.Max(1, originalSize.Height * w / originalSize.Width ));
            }
            else if (originalSize.Height > originalSize.Width) {
                int h = Math.Min(originalSize.Height, maxEdgeLength);
                thumbSize = new Size(Math.Max(1, originalSize.Width * h / originalSize.Height ), h);
            }
            else {
                // A square stays square, so only the edge length is capped; unlike the other
                // branches, no minimum of 1 is applied here.
                int l = Math.Min(originalSize.Width, maxEdgeLength);
                thumbSize = new Size(l, l);
            }
            return thumbSize;
        }
        /// <summary>
        /// Boyutu küçültülmüş bitmap boyutları hesaplanırken öncelik en boy orantısında.
        /// </summary>
        /// <param name="d"></param>
        /// <param name="s"></param>
        /// <returns></returns>
        public static Size ComputeThumbnailSize(Size d, Size s) {
            // Fits s inside d keeping aspect ratio, scaling up as well as down; the float result
            // is truncated and then clamped to at least 1x1.
            Size result = Size.Empty;
            // Size.IsEmpty is true only when both sides are zero, so this check rejects 0x0; the
            // next check rejects negative sides.
            if (d.IsEmpty || s.IsEmpty)
                throw new MiracleException("Internal err!", "Computethumbsize() param hatalı!");
            if(d.Width < 0 || d.Height < 0 || s.Width < 0 || s.Height < 0)
                throw new MiracleException("Internal err!", "Computethumbsize() param hatalı!");
            // The smaller of the two scale factors wins: d 100x100 and s 400x200 give wrt 0.25 and
            // hrt 0.5, so the result is 100 x (200*0.25) = 100x50.
            float wrt = (float)d.Width / (float)s.Width;
            float hrt = (float)d.Height / (float)s.Height;
            if (wrt < hrt) {
                result.Width = d.Width;
                result.Height = (int)(s.Height * wrt);
            }
            else {
                result.Height = d.Height;
                result.Width = (int)(s.Width * hrt);
            }
            if (result.Width < 1)
                result.Width = 1;
            if (result.Height < 1)
                result.Height = 1;
            return result;
        }

        /// <summary>
        /// Boyutu küçültülmüş bitmap boyutları hesaplanırken öncelik tam alanı
        /// doldurmak. Crop TRUE olursa fazla olan boşluk crop edilebilir.
        /// </summary>
        /// <param name="d"></param>
        /// <param name="s"></param>
        /// <returns></returns>
        public static Size ComputeThumbnailSize(Size d, Size s, bool crop) {
            // Same fit as the two-size overload, but with crop set, a result whose short side is
            // under a third of its long side gets that short side raised to half the long side.
            Size result = Size.Empty;
            if (d.IsEmpty || s.IsEmpty)
                throw new MiracleException("Internal err!", "Computethumbsize() param hatalı!");
            if (d.Width < 0 || d.Height < 0 || s.Width < 0 || s.Height < 0)
                throw new MiracleException("Internal err!", "Computethumbsize() param hatalı!");
            float wrt = (float)d.Width / (float)s.Width;
            float hrt = (float)d.Height / (float)s.Height;
            if (wrt < hrt) {
                result.Width = d.Width;
                result.Height = (int)(s.Height * wrt);
                // Example with crop: d 300x300 and s 1000x100 fit to 300x30; 30 is below 300/3 =
                // 100, so the height becomes 150.
                if (crop)
                    if (result.Height < result.Width / (int)3)
                        result.Height = result.Width / 2;
            }
            else {
                result.Height = d.Height;
                result.Width = (int)(s.Width * hrt);
                if(crop)
                    if (result.Width < result.Height / ( int ) 3 )
                        result.Width = result.Height / 2;
            }
            if (result.Width < 1)
                result.Width = 1;
            if (result.Height < 1)
                result.Height = 1;
            return result;
        }

        /// <summary>
        /// Turns a rectangle with a negative width or height into the same area with positive
        /// sides: X 10, Width -4 becomes X 6, Width 4, and Y/Height are handled the same way.
        /// </summary>
        public static Rectangle NormalizeRectangle( Rectangle rc ) {
            Rectangle ret = rc;
            if (rc.Width < 0) {
                ret.X += ret.Width;
                ret.Width = Math.Abs(ret.Width);
            }
            if (rc.Height < 0) {
                ret.Y += ret.Height;
                ret.Height = Math.Abs(ret.Height);
            }
            return ret;
        }

        /// <summary>
        /// Normalizes first so that negative sides become positive rather than being forced to 1,
        /// then makes each side at least 1 so the rectangle is never zero-sized.
        /// </summary>
        public static Rectangle UnZeroRectangle( Rectangle rc ) {
            Rectangle rcN = NormalizeRectangle(rc);
            if (rcN.Width < 1)
                rcN.Width = 1;
            if (rcN.Height < 1)
                rcN.Height = 1;
            return rcN;
        }

        /// <summary>
        /// Converts location and size separately by casting, which truncates toward zero: (1.9,
        /// -0.5, 3.7, 2.2) becomes (1, 0, 3, 2).
        /// </summary>
        public static Rectangle RcFToRc(RectangleF rcF) {
            return new Rectangle(PtFToPt(rcF.Location), SzFToSz(rcF.Size));
        }
        public static Point PtFToPt(PointF ptF) {
            return new Point((int)ptF.X, (int)ptF.Y);
        }
        public static Size SzFToSz(SizeF szF) {
            return new Size((int)szF.Width, (int)szF.Height);
        }

        ///************** PIXELFORMAT **************/

        public static int GetPixelDepth(PixelFormat pf) {
            // Maps a GDI+ PixelFormat to its bits per pixel; Undefined maps to 2, and any format
            // not listed falls through to 8.
            if (pf == PixelFormat.Format1bppIndexed)
                return 1;
            if (pf == PixelFormat.Undefined)
                return 2;
            if (pf == PixelFormat.Format4bppIndexed)
                return 4;
            if (pf == PixelFormat.Format8bppIndexed)
                return 8;
            if (pf == PixelFormat.Format16bppArgb1555 ||
                pf == PixelFormat.Format16bppGrayScale ||
                pf == PixelFormat.Format16bppRgb555 ||
                pf == PixelFormat.Format16bppRgb565)
                return 16;
            if (pf == PixelFormat.Format24bppRgb)
                return 24;
            if (pf == PixelFormat.Format48bppRgb)
                return 48;
            if (pf == PixelFormat.Format64bppArgb ||
                pf == PixelFormat.Format64bppPArgb)
                return 64;
            if (pf == PixelFormat.Alpha ||
                pf == PixelFormat.Canonical ||
                pf == PixelFormat.Format32bppArgb ||
                pf == PixelFormat.Format32bppPArgb ||
                pf == PixelFormat.Format32bppRgb ||
                pf == PixelFormat.PAlpha)
                return 32;
            return 8;
        }

        ///************** DATA COMPRESSION **************/

        public static int WidthBytes(int w, int depth) {
            // Rounds w*depth bits up to a whole byte: w 10 at depth 1 gives (10+7)&~7 = 16 bits,
            // so 2 bytes; w 3 at depth 12 gives 40 bits, so 5 bytes.
            return ((w * depth + 7) & ~7) >> 3;
        }

        /// <summary>
        /// bitcount : width * pixeldepth
        /// 8'in katı degil ise bile ona tamamlanacak
        /// </summary>
        public static int WidthBytes(int bitcount) {
            // Same byte rounding applied to a bit count the caller has already multiplied, e.g. 13
            // bits give 2 bytes.
            return ((bitcount + 7) & ~7) >> 3;
        }

        /// <summary>
        /// Rounds the bit count up to a multiple of 32 but returns bytes, giving a 4-byte-aligned
        /// row length: w 10 at depth 24 gives (240+31)&amp;~31 = 256 bits, so 32 bytes.
        /// </summary>
        public static int WidthInts(int w, int depth) {
            return ((w * depth + 31) & ~31) >> 3;
        }

        /// <summary>
        /// bitcount : width * pixeldepth
        /// </summary>
        public static int WidthInts(int bitcount) {
            // Same 32-bit rounding for a bit count the caller has already multiplied, returning
            // bytes; e.g. 33 bits give 8.
            return ((bitcount + 31) & ~31) >> 3;
        }


        /// <summary>
        /// Bit offset of a bit index within its byte, counted from the byte's start: bit 13 is bit
        /// 5 of byte 1.
        /// </summary>
        public static int BitInByte(int bitcount) {
            //bitin bulunduğu byte icindeki sayı
            return bitcount % 8;
        }

        /// <summary>
        /// Packs cc source bytes into PackBits-style packets: a header n from 0 to 127 is followed
        /// by n+1 literal bytes, and a header from -1 to -127 is followed by one byte repeated 1-n
        /// times. Runs of equal bytes are gathered first, and then a state machine decides how each
        /// run is written.
        /// </summary>
        public static int CompressData(
            byte* source,         //SRC'DE -127 -1 .. -128 e kadar olanların olmaması gerekli
            long cc,
            sbyte* dest,
            long dwidth
        ) {
            // Bytes are read as signed so that the values written as literal data and compared as
            // headers share one type.
            sbyte* src = (sbyte*)source;
            sbyte* pcd = (sbyte*)dest;
            // de marks the end of the dwidth-byte destination window; the check inside the loop
            // keeps at least three bytes free before anything is written.
            sbyte* de = (sbyte*)((long)pcd + dwidth);

            // Counts the bytes dropped each time the destination window is rewound; the return
            // value does not include it.
            int compressdatalen = 0;
            
            CompEnums state = CompEnums.BASE;   //state = başlanmamış durumda
            // frptr points to the header byte of the open literal packet, whose count is raised in
            // place as literal bytes are added.
            sbyte* frptr = (sbyte*)0;

            // Each pass consumes one run: data is the first byte, and the inner while counts how
            // many identical bytes follow, so run is at least 1.
            while (cc > 0) {
                int data = (int)*(src++);       // data = çalışılacak pixel
                cc--;
                int run = 1;
                while (cc > 0 && data == *src) {
                    cc--;
                    src = src + 1;
                    run++;
                }
                // This loop runs again only through continue, which happens when a run is longer
                // than 128 and the rest must still be written, or when LITERAL_RUN has changed
                // state and the same run must be handled again.
                for (; ; ) {
                    // dest buffer
                    if (pcd + 2 >= de) {
                        // When the window is nearly full, an open literal packet is moved to the
                        // start of dest so it can keep growing, and everything before it is
                        // counted as dropped; otherwise the whole window is counted and writing
                        // restarts at dest.
                        if (state == CompEnums.LITERAL || state == CompEnums.LITERAL_RUN) {
                            int l = (int)(pcd - frptr);
                            compressdatalen += (int)(frptr - (sbyte*)dest);
                            pcd = (sbyte*)dest;
                            while ((l--) > 0)
                                *(pcd++) = *(frptr++);
                            frptr = (sbyte*)dest;
                        }
                        else {
                            compressdatalen += (int)(pcd - (sbyte*)dest);
                            pcd = (sbyte*)dest;
                        }
                    }
                    // src buffer

                    switch (state) {
                        // From BASE, a repeated byte starts a run packet and a single byte opens a
                        // new literal packet with header 0.
                        case CompEnums.BASE:
                            if (run > 1) {
                                state = CompEnums.RUN;
                                // A run longer than 128 is split: -127 encodes 128 copies, run
                                // drops by 128, and the loop repeats with the remainder, so 300
                                // copies become 128, 128 and then a packet of 44 (header -43).
                                if (run > 128) {
                                    *(pcd++) = -127;
                                    *(pcd++) = (sbyte)data;
                                    run = run - 128;
                                    continue;
                                }
                                else {
                                    *(pcd++) = (sbyte)(-(run - 1));
                                    *(pcd++) = (sbyte)data;
                                }
                            } else {
                                // frptr is saved before the header is written so later single
                                // bytes can raise the count in place.
                                frptr = pcd;
                                *(pcd++) = (sbyte)0;
                                *(pcd++) = (sbyte)data;
                                state = CompEnums.LITERAL;
                            }
                            break;
                        // In LITERAL, a repeat ends the literal with a run packet but remembers it
                        // in LITERAL_RUN, and a single byte is added to the open literal.
                        case CompEnums.LITERAL:
                            if (run > 1) {
                                state = CompEnums.LITERAL_RUN;
                                if (run > 128) {
                                    *(pcd++) = -127;
                                    *(pcd++) = (sbyte)data;
                                    run = run - 128;
                                    continue;
                                } else {
                                    *(pcd++) = (sbyte)(-(run - 1));
                                    *(pcd++) = (sbyte)data;
                                }
                            } else {
                                // Once the header reaches 127 the packet holds 128 bytes, its
                                // maximum, so the state returns to BASE and the next byte opens a
                                // new packet.
                                if ((*frptr = (sbyte)(*frptr + 1)) == 127)
                                    state = CompEnums.BASE;
                                *(pcd++) = (sbyte)data;
                            }
                            break;
                        // After a run packet, another run is written as its own packet, and a
                        // single byte opens a new literal.
                        case CompEnums.RUN:
                            if (run > 1) {
                                if (run > 128) {
                                    *(pcd++) = -127;
                                    *(pcd++) = (sbyte)data;
                                    run = run - 128;
                                    continue;
                                } else {
                                    *(pcd++) = (sbyte)(-(run - 1));
                                    *(pcd++) = (sbyte)data;
                                }
                            } else {
                                frptr = pcd;
                                *(pcd++) = (sbyte)0;
                                *(pcd++) = (sbyte)data;
                                state = CompEnums.LITERAL;
                            }
                            break;
                        // A run of exactly two (header -1) that sits between literals is folded
                        // back into the literal: for input A B B C, the bytes [0 A][-1 B] become
                        // [2 A B B], and the continue then appends C, giving [3 A B B C]. The fold
                        // needs room for two more bytes, so it requires a header below 126.
                        case CompEnums.LITERAL_RUN:
                            if (run == 1 && *(pcd - 2) == -1 && *frptr < 126) {
                                state = (*frptr = (sbyte)(*frptr + 2)) == 127 ? CompEnums.BASE : CompEnums.LITERAL;
                                *(pcd - 2) = *(pcd - 1);
                            } else {
                                // The run cannot be folded, so it stays a separate packet, and the
                                // current byte is handled again from the RUN state.
                                state = CompEnums.RUN;
                            }
                            // for loop devam
                            continue;
                    }

                    // Reached once the current run has been fully written; leaves the inner loop
                    // so the next run can be read.
                    break;
                }
            }
            // Offset of the write pointer from dest, which equals the full encoded length when the
            // window was never rewound.
            return (int)(pcd - dest);
        }

        /// <summary>
        /// Expands PackBits-style packets from source into dest. A negative header n repeats the
        /// next byte 1-n times, and a header from 0 to 127 copies the next n+1 bytes. Writes are
        /// clipped to swidth, and literal copies are also clipped to the source bytes that remain.
        /// </summary>
        public static void DecompressData(
            byte* dest,
            int swidth,
            byte* source,
            int sourcewidth
            ) {
            int i = 0;
            short data;
            int j = 0;

            while (i < sourcewidth) {
                // The header is sign-extended into a short, so a byte of 0xFD becomes -3, meaning
                // 4 copies.
                data = (sbyte)source[i++];
                if (data < 0) {
                    // A header of -128 is not skipped here: it is negated and incremented into a
                    // run of 129.
                    data = (short)-data;
                    data++;
                    // A repeat header that is the last source byte has no value to repeat, so
                    // decoding stops.
                    if (i >= sourcewidth)
                        break;
                    int runCount = Math.Min((int)data, swidth - j);
                    if (runCount > 0)
                        MemSet(dest + j, source[i], runCount);
                    i++;
                    // j advances by the full packet count even when the write was clipped, so once
                    // dest is full, later packets write nothing.
                    j += data;
                    continue;
                } else {
                    // A literal header n is followed by n+1 raw bytes, and i skips past them even
                    // when fewer were copied.
                    data++;
                    int copyCount = Math.Min((int)data, Math.Min(swidth - j, sourcewidth - i));
                    if (copyCount > 0)
                        MemCpy(dest + j, source + i, copyCount);
                    j += data;
                    i += data;
                }
            }
        }

        /// <summary>
        /// Stream variant of DecompressData that reads header bytes unsigned (0 to 255) and writes
        /// into dest starting at bufOffset, clipping every write to the room left after that
        /// offset. sourcewidth counts the encoded bytes consumed.
        /// </summary>
        public static void DecompressData(
            byte[] dest,
            int bufOffset,
            int swidth,
            Stream source,
            int sourcewidth
            ) {
            int i = 0;
            short data;
            int j = 0;

            // An offset equal to dest.Length is allowed and leaves limit at 0, so packets are read
            // but nothing is written.
            if (bufOffset < 0 || bufOffset > dest.Length)
                throw new ArgumentOutOfRangeException("bufOffset");
            int limit = dest.Length - bufOffset;

            // The array is pinned because run fills use the pointer-based MemSet, while literal
            // bytes are read straight into the managed array.
            fixed (byte* pd = dest) {
                byte* ppd = pd + bufOffset;
                while (i < sourcewidth) {
                    // ReadByte yields -1 at end of stream, which takes the literal branch with a
                    // count of 0, so each such pass advances i by 1 and the loop still ends.
                    data = (short)source.ReadByte();
                    // A 128 byte is consumed without adding to i, so it does not count toward
                    // sourcewidth.
                    if (data == 128) // 10000000 -127 durumunda destte data degeri olmayacak!
                        continue;
                    else if (data < 128) {
                        // Literal packet: header n (0 to 127) means n+1 bytes follow.
                        data++;
                        int copyCount = Math.Min((int)data, limit - j);
                        if (copyCount > 0)
                            source.Read(dest, j + bufOffset, copyCount);
                        // Literal bytes that did not fit are still read and dropped so the stream
                        // stays aligned on the next header.
                        for (int k = Math.Max(copyCount, 0); k < data; k++)
                            source.ReadByte();
                        j += data;
                        // Adds the header byte plus the literal bytes to the consumed count.
                        i += data + 1;
                        continue;
                    } else {
                        // Repeat packet: a header byte b above 128 means 257-b copies, so 0xFD
                        // (253) gives 4 copies of the next byte.
                        data = (short)(256 - data);
                        data++;
                        byte rdata = (byte)source.ReadByte();
                        int runCount = Math.Min((int)data, limit - j);
                        if (runCount > 0)
                            MemSet(ppd + j, (byte)rdata, runCount);
                        j += data;
                        // A repeat packet consumes exactly two encoded bytes: the header and the
                        // value.
                        i += 2;
                        continue;
                    }
                }
            }
        }

        /// <summary>
        /// HATIRLATMA DİKKAT. outbufferdaki degerler = 0 olmak zorunda.
        /// </summary>
        public static void CalcLine(
            byte* c_inbuffer,
            int* l_outbuffer,
            uint fix_inwidth,
            int outwidth,
            int ymul,
            uint ratio) {
            // Downscales one line of bytes by area averaging in 16.16 fixed point and adds each
            // output pixel times ymul into l_outbuffer. fix_inwidth is the input width shifted
            // left 16, and ratio is the number of input pixels per output pixel, also in 16.16.
            // Output is capped at outwidth entries.
            uint ins, frac, idx;
            int remain;
            sbyte fracLast = 0;
            // Each output pixel sums its input pixels weighted in 8.8 (256 = one whole pixel), so
            // dividing by ratio>>8 turns the sum into an average.
            uint divisor = ratio >> 8;
            uint i_outIdx = 0;

            // ins is the read position in 16.16 and frac is the part of the current output pixel's
            // span that is not yet covered.
            for (ins = idx = 0, frac = ratio; ins < fix_inwidth; ) {
                // More than one whole input pixel is still needed: the rest of the current input
                // pixel is added, either a fraction of it or all of it.
                if (frac > 0xffff) {
                    if ((ins & 0xffff) != 0) {
                        // ins is inside an input pixel, so only the part up to the next pixel
                        // boundary is weighted by remain>>8; the low 8 bits of remain are carried
                        // in fracLast into the next partial weight.
                        remain = 0x10000 - ((int)ins & 0xffff);
                        fracLast = (sbyte)(remain & 0xff);
                        idx += (uint)((remain >> 8) * c_inbuffer[ins >> 16]);
                        frac -= (uint)remain;
                        ins += (uint)remain;
                    } else {
                        // A whole input pixel gets weight 256: with ratio 0x20000 (2:1) and
                        // divisor 512, pixels p0 and p1 add (p0+p1)*256, which is emitted as
                        // ymul*(p0+p1)/2.
                        idx += (uint)(c_inbuffer[ins >> 16] << 8);
                        ins += 0x10000;
                        frac -= 0x10000;
                    }
                    // The line ended before the span was covered, so the partial sum is emitted,
                    // still divided by the full divisor.
                    if (ins >= fix_inwidth) {
                        if (i_outIdx < outwidth) {
                            l_outbuffer[i_outIdx++] += (int)(ymul * (long)idx / divisor);
                        }
                    }
                } else {
                    // The span ends inside this input pixel, so only frac of it (plus the carried
                    // fraction) is weighted in; the output is emitted and the accumulator restarts
                    // with a full span of ratio.
                    idx += (uint)((((long)frac + fracLast) >> 8) * c_inbuffer[ins >> 16]);
                    ins += frac;
                    frac = ratio;
                    fracLast = 0;
                    if (i_outIdx < outwidth) {
                        l_outbuffer[i_outIdx++] += (int)(ymul * (long)idx / divisor);
                    }
                    idx = 0;
                }
            }
        }

        /// <summary>
        /// Copies count ints from ps into pd in reverse order: ps [1,2,3] gives pd [3,2,1]. Reading
        /// and writing overlapping ranges would read values already overwritten.
        /// </summary>
        public static void IntArrayReverse(int* pd, int* ps, int count) {
            ps += count - 1;
            for (int i = 0; i < count; i ++ ) {
                *pd = *ps;
                pd = pd + 1;
                ps = ps - 1;
            }
        }

        /// <summary>
        /// Add each byte to each dint
        /// </summary>
        /// <param name="pTotal"></param>
        /// <param name="pVals"></param>
        /// <param name="count"></param>
        public static void MemSum(int* pTotal, ushort* pVals, int count) {
            // Adds count 16-bit values element by element into the int totals, e.g. as an
            // accumulator for row sums.
            for (int i = 0; i < count; i++) {
                *pTotal += *pVals;
                pTotal ++;
                pVals ++;
            }
        }

        /// <summary>
        /// Pins the array and fills its first count bytes with value; count is not checked against
        /// the array length.
        /// </summary>
        public static void MemSet(byte[] buf, byte value, int count) {
            fixed (byte* pBuf = buf) {
                MemSet(pBuf, value, count);
            }
        }

        /// <summary>
        /// Fills count bytes at buffer with value through the C runtime memset.
        /// </summary>
        public static void MemSet(byte* buffer, byte value, int count) {
            try {
                IntPtr IntPtrBuffer = new IntPtr(buffer);
                int intValue = value;
                // memset returns its dest pointer, so any other result raises MiracleException,
                // but the empty catch below absorbs that and any marshalling error, so no failure
                // reaches the caller.
                if (IntPtrBuffer != memset(
                    IntPtrBuffer,
                    intValue,
                    count)) {
                    throw new MiracleException("Memset err!");
                }
            }
            catch {}
        }

        /// <summary>
        /// Pins both arrays and copies count bytes from bufS at offset s to bufD at offset d; the
        /// offsets and count are not checked against the array lengths.
        /// </summary>
        public static void MemCpy(byte[] bufD, int d, byte[] bufS, int s, int count) {
            fixed (byte* pD = bufD, pS = bufS) {
                MemCpy(pD + d, pS + s, count);
            }
        }

        /// <summary>
        /// Throws on null pointers before calling memcpy; errors inside the call are swallowed.
        /// Under memcpy's contract, the two regions must not overlap.
        /// </summary>
        public static void MemCpy(byte* pd, byte* ps, int count) {
            if (pd == null || ps == null) {
                throw new MiracleException("", "null param. (MemCpy())");
            }
            try {
                memcpy(pd, ps, count);
            }
            catch { }
        }

        /// <summary>
        /// Managed copy that moves 4-byte ints first and then the leftover bytes: a count of 10
        /// copies 2 ints and then 2 single bytes.
        /// </summary>
        public static void MemCpyNew(byte* pd, byte* ps, int count) {
            if (pd == null || ps == null) {
                throw new MiracleException("", "null param. (MemCpy())");
            }

            int intCount = count / sizeof(int);
            for (int i = 0; i < intCount; i++) {
                *(int*)pd = *(int*)ps;
                pd += sizeof(int);
                ps += sizeof(int);
            }
            for (int i = 0; i < count % sizeof(int); i++) {
                *pd = *ps;
                pd += sizeof(byte);
                ps += sizeof(byte);
            }
        }


        /// <summary>
        /// Builds a grayscale palette of nColors entries that runs from black to white, optionally
        /// with the first entry fully transparent. nColors must be at least 2 and no more than the
        /// chosen format's entry count.
        /// </summary>
        public static ColorPalette GetColorPalette(uint nColors, bool fTransparent)
        {
            // Create a throwaway 1-pixel bitmap and return its palette.
            PixelFormat pixfmt = PixelFormat.Format1bppIndexed;

            // The palette size follows the smallest indexed format that can hold nColors: up to 2
            // uses 1bpp, up to 16 uses 4bpp, and more uses 8bpp.
            if (nColors > 2)
                pixfmt = PixelFormat.Format4bppIndexed;

            if (nColors > 16)
                pixfmt = PixelFormat.Format8bppIndexed;

            ColorPalette plt;
            {
                // ColorPalette has no public constructor, so the palette is taken from a throwaway
                // bitmap; the Palette getter returns a copy that stays valid after the bitmap is
                // disposed.
                using (Bitmap bm = new Bitmap(1, 1, pixfmt)) {
                    plt = bm.Palette;
                }
            }

            // Initialize a grayscale ramp.
            
            for (uint i=0; i < nColors; i ++ )
            {
                // The first gray level is black, and remaining levels are
                // evenly spaced out between 0 and 255.

                uint alpha = 0xff;    // nominal: fully opaque
                // Levels are evenly spaced from 0 to 255: 16 colors give steps of 17 (0, 17, ...,
                // 255), while 1 color would divide by zero.
                uint level = (i * 0xff) / (nColors - 1);

                // Special hack for the first color
                if (i == 0)
                {
                    if (fTransparent)
                        alpha = 0x0; // fully transparent
                }

                // Entries beyond the palette's length throw, e.g. more than 256 colors, since 8bpp
                // is the largest format chosen.
                plt.Entries[i] = System.Drawing.Color.FromArgb((int)alpha, (int)level, (int)level, (int)level);
            }

            return plt;
        }

        /// <summary>
        /// Returns the bitmap's size in inches, found by dividing pixel counts by the DPI on each
        /// axis; a null bitmap gives SizeF.Empty.
        /// </summary>
        public static System.Drawing.SizeF GetBmpPhsicalDimention(Bitmap bm) {
            if (bm == null)
                return SizeF.Empty;
            else
                return new SizeF( bm.Width / bm.HorizontalResolution, bm.Height / bm.VerticalResolution );
        }

        /// <summary>
        /// call when source pixeldata created with byte alignment and 1bit leds tek cıkartılacak.
        /// bir pixelin bir kanalı bit degerinde ve 8 bitten kucuk. dest hesabi alt satır ile ayni olmak zorunda.
        /// pxloop
        ///     chloop
        ///         wbloop
        ///     endloop
        /// endloop
        /// </summary>
        /// <param name="pd"></param>
        /// <param name="ps"></param>
        /// <param name="pxdepth"></param>
        /// <param name="chdepth"></param>
        /// <param name="width"></param>
        public static void DeleteChannelFromPixalAlign(
            byte* pd,
            byte* ps,
            byte pxdepth,
            byte chdepth,
            byte chno,
            uint width
            ) {

            // Spreads each pxdepth-bit pixel of a bit-packed row into its own slot of
            // WidthBytes(pxdepth) bytes in pd, with the pixel's first bit moved to the top bit of
            // the slot. Only the first byte of each slot is assigned; later bytes are combined
            // with |=, so they must start at zero.
            if (pd == null || ps == null)
                throw new MiracleException("Dahili hata", "null param - pxtobytealign()");
            // Slot size in bytes, e.g. 2 for a 12-bit pixel.
            int depth = WidthBytes(pxdepth);

            int scIndex, scIndexE, innerPosition;

            for (int i = 0; i < width; i++) {
                // scIndex and scIndexE are the first and last source bytes the pixel touches, and
                // innerPosition is its bit offset in the first: for pixel 1 at 12 bits these are
                // 1, 2 and 4.
                scIndex = (i * pxdepth) / 8;
                scIndexE = (((i + 1) * pxdepth + 7) & ~7) / 8 - 1;
                innerPosition = (i * pxdepth) - scIndex * 8;


                *(pd + (depth * i)) = (byte)(*(ps + scIndex) << innerPosition);

                // For a pixel that spans several source bytes, each later byte is split: its high
                // bits finish the current slot byte and its low bits start the next. With 12 bits,
                // pd[2] = (ps[1]<<4)|(ps[2]>>4) and pd[3] = ps[2]<<4.
                if (scIndex != scIndexE) {
                    int cl = scIndexE - scIndex;
                    for (int j = 0; j < cl; j++) {
                        *(pd + (i * depth + j)) |= (byte)(*(ps + (scIndex + j + 1)) >> (8 - innerPosition));
                        *(pd + (i * depth + j + 1)) |= (byte)(*(ps + (scIndex + j + 1)) << innerPosition);
                    }
                }
            }
        }

        /// <summary>
        /// Expands a 1-bit row, most significant bit first, into one byte per pixel; a set bit
        /// becomes 0 and a clear bit becomes 255.
        /// </summary>
        public static void ConverttoGray(byte* outbuffer, byte* inbuffer, long width) {
            byte[] bits = {(byte) 0x80, (byte) 0x40, (byte) 0x20, (byte) 0x10,
            (byte) 0x8, (byte) 0x4, (byte) 0x2, (byte) 0x1};

            for (int i = 0; i < width; i++) {
                // i>>3 picks the byte and bits[i&7] the mask: 0xA0 gives pixels 0 and 2 as 0 and
                // the other six as 255.
                if ((inbuffer[i >> 3] & bits[i & 7]) != 0)
                    outbuffer[i] = (byte)0;
                else
                    outbuffer[i] = (byte)255;
            }
        }

        /// <summary>
        /// outbufferi MIRACLE kendisi sıfırla
        /// </summary>
        /// <param name="pd"></param>
        /// <param name="pch"></param>
        /// <param name="chno"></param>
        /// <param name="chdepth"></param>
        /// <param name="width"></param>
        public static void AddChannelToByteAlign(
            byte* pd,
            byte* pch,
            UInt16 pxstride,
            UInt16 chno,
            UInt16 chdepth,
            uint width
            ) {
            // Writes channel chno, stored as chdepth-bit samples packed in pch, into every pixel
            // of pd, which holds pxstride bytes per pixel. Each pixel's first target byte is
            // assigned and its spill bytes are combined with |=.
            if (pd == null || pch == null)
                throw new MiracleException("", "null param - pxtobytealign()");

            int smallIndex;
            int smallRemain;
            // smallIndex and smallRemain are the byte and bit offsets of the channel inside a
            // pixel: chno 2 at 8 bits gives byte 2, bit 0.
            smallIndex = (chno * chdepth) / 8;
            smallRemain = ((chno * chdepth) - smallIndex * 8);
            {
                int bigIndex, bigIndexE;
                int bigRemain;
                for (int i = 0; i < width; i++) {
                    // bigIndex, bigIndexE and bigRemain locate sample i in the packed channel row,
                    // in the same way as in PixelAlignToByteAlign.
                    bigIndex = (i * chdepth / 8);
                    bigIndexE = (((i + 1) * chdepth + 7) & ~7) / 8 - 1;
                    bigRemain = (i * chdepth - bigIndex * 8);
                    // The sample is shifted right when it must sit further into the byte than it
                    // does in the source, and left otherwise. With chdepth 8, chno 2 and pxstride
                    // 3, each pd[3i+2] receives pch[i] unshifted.
                    if (smallRemain > bigRemain) {
                        pd[i * pxstride + smallIndex] = (byte)(pch[bigIndex] >> (smallRemain - bigRemain));
                        if (bigIndex != bigIndexE) {
                            int smin = bigIndexE - bigIndex;
                            for (int j = 0; j < smin; j++) {
                                pd[((i * pxstride) + smallIndex) + j] |= (byte)(pch[(bigIndex + j) + 1] >> (8 - (smallRemain - bigRemain)));
                                pd[(((i * pxstride) + smallIndex) + j) + 1] |= (byte)(pch[(bigIndex + j) + 1] << (smallRemain - bigRemain));
                            }
                        }
                    }
                    else {
                        pd[i * pxstride + smallIndex] = (byte)(pch[bigIndex] << (bigRemain - smallRemain));
                        if (bigIndex != bigIndexE) {
                            int smin = bigIndexE - bigIndex;
                            for (int j = 0; j < smin; j++) {
                                pd[((i * pxstride) + smallIndex) + j] |= (byte)(pch[(bigIndex + j) + 1] >> (8 - (bigRemain - smallRemain)));
                                pd[(((i * pxstride) + smallIndex) + j) + 1] |= (byte)(pch[(bigIndex + j) + 1] << (bigRemain - smallRemain));
                            }
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Unpacks a bit-packed row into one left-aligned slot of WidthBytes(pxdepth) bytes per
        /// pixel. Bytes after the first in each slot are combined with |= and must start at zero:
        /// 8-bit pixels are copied as they are, and 16-bit pixels land in two bytes in source
        /// order.
        /// </summary>
        public static void PixelAlignToByteAlign(byte* pd, byte* ps, int pxdepth, uint width) {
            if (pd == null || ps == null)
                throw new MiracleException("Dahili hata", "null param - pxtobytealign()");

            // Bytes per output slot; pxdepth is a bit count, so 24 gives 3.
            int depth = WidthBytes(pxdepth);

            int scIndex, scIndexE, innerPosition;

            for (int i = 0; i < width; i++) {
                scIndex = (i * pxdepth) / 8;
                scIndexE = (((i + 1) * pxdepth + 7) & ~7) / 8 - 1;
                innerPosition = (i * pxdepth) - scIndex * 8;


                *(pd + (depth * i)) = (byte)(*(ps + scIndex) << innerPosition);

                if (scIndex != scIndexE) {
                    int cl = scIndexE - scIndex;
                    for (int j = 0; j < cl; j++) {
                        *(pd + (i * depth + j)) |= (byte)(*(ps + (scIndex + j + 1)) >> (8 - innerPosition));
                        *(pd + (i * depth + j + 1)) |= (byte)(*(ps + (scIndex + j + 1)) << innerPosition);
                    }
                }
            }
        }


        /// <summary>
        /// <para>PARAM ps er degerinin intize edilme örnegi hesabına konacak.</para>
        /// 
        /// </summary>
        /// <param name="pd"></param>
        /// <param name="ps"></param>
        /// <param name="chCount"></param>
        /// <param name="width"></param>
        public static void PixelAlignToIntChannelAlign(int* pd, byte* ps, int chCount, uint width) {
            // Converts interleaved bytes into planar ints: channel j of pixel i goes to pd[i +
            // width*j], so pd must hold width*chCount ints.
            if (pd == null || ps == null)
                throw new MiracleException("Dahili hata", "null param - pxtobytealign()");

            // For 3 channels and a width of 4, pixel 1's channel 2 moves from ps[5] to pd[9].
            for (int i = 0; i < width; i++) {
                for (int j = 0; j < chCount; j++) {
                    *(pd + i + width * j) = ps[i * chCount + j];
                }
            }
        }

        /// <summary>
        /// Same interleaved-to-planar conversion for 16-bit samples, each widened to int.
        /// </summary>
        public static void PixelAlignToIntChannelAlign(int* pd, ushort* ps, int chCount, uint width) {
            if (pd == null || ps == null)
                throw new MiracleException("Dahili hata", "null param - pxtobytealign()");

            for (int i = 0; i < width; i++) {
                for (int j = 0; j < chCount; j++) {
                    *(pd + i + width * j) = ps[i * chCount + j];
                }
            }
        }

        /// <summary>
        /// pxstride sadece 1 | 2 | 4 | 8
        /// </summary>
        /// <param name="pd"></param>
        /// <param name="ps"></param>
        /// <param name="chCount"></param>
        /// <param name="width"></param>
        public static void ChannelAlignToPixelAlign(byte* pd, byte* ps, int pxStride, int chCount, uint width) {
            // Converts planar channel data into interleaved pixels of pxStride bytes, reversing
            // the byte order inside each sample.
            if (pd == null || ps == null)
                throw new MiracleException("Dahili hata", "null param - pxtobytealign()");
            
            // Bytes per sample, using integer division: pxStride 6 with 3 channels gives 2, and
            // pxStride 4 with 3 channels gives 1.
            var chdepth = pxStride / chCount;

            // With 2-byte samples, byte k of channel j of pixel i is read from ps[(i + width*j)*2
            // + 1 - k].
            for (int i = 0; i < width; i++)
                for (int j = 0; j < chCount; j++)
                    for (int k = 0; k < chdepth; k++) {
                            pd[i * pxStride + j * chdepth + k] = ps[(i + width * j) * chdepth + chdepth - 1 - k]; // planar big-endian in, host order out
                    }

        }

        /// <summary>
        /// Nearest-neighbour resize of a byte line by taking source index i*sLength/dLength,
        /// rounded down: 10 to 4 picks indices 0, 2, 5 and 7.
        /// </summary>
        public static void ScaleLine(byte* pd, byte* ps, int dLength, int sLength) {
            for (int i = 0; i < dLength; i++) {
                *pd = ps[i * sLength / dLength];
                pd ++;
            }
        }

        /// <summary>
        /// Same nearest-neighbour resize for int lines.
        /// </summary>
        public static void ScaleLineInt(int* pd, int* ps, int dLength, int sLength) {
            for (int i = 0; i < dLength; i++) {
                *pd = ps[i * sLength / dLength];
                pd ++;
            }
        }


        /// <summary>
        /// DIKKAT : qFactor max 8 bittir.
        /// </summary>
        /// <param name="pLine"></param>
        /// <param name="qFactor"></param>
        /// <param name="len"></param>
        public static void QuantizeWithTable(
            int* pLine,
            int* pTable, byte qFactor, int len, int tableLen) {
            // Adds a threshold from pTable, cycled every tableLen entries and shifted right by
            // 8-qFactor, then divides by segment+1 and shifts the quotient left by qFactor. No
            // clamping or error spread is applied.
            if (qFactor >= 8) {
                throw new MiracleException("Internal error!",
                    "QuantizeFloyd Bit sayısı hatalı girildi!");
            }
            // segment follows from qFactor: qFactor 2 gives 1024/(1023>>2) = 1024/255 = 4, so
            // values are divided by 5.
            int segment = 1024 / ( 1023 >> (int)qFactor);
            int segmentHalf = (segment + 1) / 2;
            int tableShift = ( 8 - qFactor);
            // Decrementing len together with starting at 1 leaves the first and last elements
            // unchanged.
            len--;

            for (int i = 1; i < len; i++) {
                // With qFactor 2, a value of 1000 and a table entry of 128: 128>>6 = 2, 1002/5 =
                // 200, and 200<<2 = 800.
                pLine[i] = ((pLine[i] + (pTable[i % tableLen] >> tableShift)) / (segment + 1)) << qFactor;
            }
        }

        public static void QuantizeComposite(
            int* pCurrent, 
            int* pAfter,
            int* pTable, byte qFactor, int len, int tableLen) {
            // Table threshold quantizer like QuantizeWithTable that also clamps each result to
            // 0..1023 and spreads the error by Floyd-Steinberg weights into the next element and
            // into pAfter, the following line.
            if (qFactor >= 8) {
                throw new MiracleException("Internal error!",
                    "QuantizeFloyd Bit sayısı hatalı girildi!");
            }
            int segment = 1024 / ( 1023 >> (int)qFactor);
            int segmentHalf = (segment + 1) / 2;
            // The table is shifted one bit further than in QuantizeWithTable, so its added offset
            // is half as large.
            int tableShift = (8 - qFactor - 1);

            int current = 0, error = 127;
            len--;

            // Elements 0 and len-1 are skipped, so the neighbours at i-1 and i+1 are always inside
            // both lines.
            for (int i = 1; i < len; i++) {
                current = pCurrent[i];
                pCurrent[i] = ((current + (pTable[i % tableLen] >> tableShift)) / (segment + 1)) << qFactor;
                // The clamp keeps results within 0..1023, the range used by every quantizer here.
                if (pCurrent[i] < 0) {
                    pCurrent[i] = 0;
                }
                else if (pCurrent[i] > 1023) {
                    pCurrent[i] = 1023;
                }
                error = current - pCurrent[i];

                // The error is spread 7/16 to the right and 3/16, 5/16 and 1/16 to the lower-left,
                // lower and lower-right; >>4 on a negative error rounds toward minus infinity.
                pCurrent[i + 1] += (error * 7) >> 4;
                pAfter[i - 1] += (error * 3) >> 4;
                pAfter[i] += (error * 5) >> 4;
                pAfter[i + 1] += (error * 1) >> 4;
            }
        }

        public static void QuantizeFloyd2(
            int* pCurrent,
            int* pAfter, byte qFactor, int len) {
            // Rounds each value to a level set by qFactor, then clamps it and diffuses the error
            // with Floyd-Steinberg weights into the rest of the line and pAfter; qFactor may go up
            // to 9.
            if (qFactor >= 10) {
                throw new MiracleException("Internal error!",
                    "QuantizeFloyd Bit sayısı hatalı girildi!");
            }
            int segment = 1024 / (1023 >> (int)qFactor);
            int segmentHalf = (segment + 1) / 2;
            int current = 0, error = 127;

            for (int i = 1; i < len - 1; i++) {
                current = pCurrent[i];
                // segmentHalf rounds instead of truncating: with qFactor 2 (segment 4, half 2),
                // 1000 gives 1002/5 = 200 and then 800; with qFactor 9, results are only 0 or 512.
                pCurrent[i] = ((current + segmentHalf) / (segment + 1)) << qFactor;
                if (pCurrent[i] < 0) {
                    pCurrent[i] = 0;
                }
                else if (pCurrent[i] > 1023) {
                    pCurrent[i] = 1023;
                }
                error = current - pCurrent[i];

                pCurrent[i + 1] += (error * 7) >> 4;
                pAfter[i - 1] += (error * 3) >> 4;
                pAfter[i] += (error * 5) >> 4;
                pAfter[i + 1] += (error * 1) >> 4;
            }
        }

        public static void QuantizeFloyd(
            int* pCurrent, 
            int* pAfter,
            byte qFactor, int len) {
            // Masks off the low qFactor bits, so qFactor 3 gives lut 7 and maps 1003 to 1000.
            int lut = (int)Math.Pow(2, qFactor) - 1;
            int luti = ~lut;
            int current = 0, error = 127;

            for (int i = 1; i < len - 1; i++) {
                current = pCurrent[i];
                pCurrent[i] = current & luti;
                if (pCurrent[i] < 0) {
                    pCurrent[i] = 0;
                }
                else if (pCurrent[i] > 1023) {
                    pCurrent[i] = 1023;
                }
                // Continuing the example, an error of 3 adds 3*7>>4 = 1 to the next element, while
                // 9>>4, 15>>4 and 3>>4 give 0 to the line below.
                error = current - pCurrent[i];

                pCurrent[i + 1] += (error * 7) >> 4;
                pAfter[i - 1] += (error * 3) >> 4;
                pAfter[i] += (error * 5) >> 4;
                pAfter[i + 1] += (error * 1) >> 4;
            }
        }

        public static void QuantizeFloyd(
            int* pCurrent,
            int* pAfter,
            int* pTable, int tableLen, int len) {
            // Dithers by adding an offset from pTable, cycled every tableLen entries, and then
            // diffuses the difference so that the running average of the line holds.
            int current = 0, error = 127;

            for (int i = 1; i < len - 1; i++) {
                current = pCurrent[i];
                // The offset is table*2 - 256, so a table entry of 200 adds 144 and one of 50
                // subtracts 156.
                pCurrent[i] = current + ( (pTable[i % tableLen] << 1) - 256 );
                if (pCurrent[i] < 0) {
                    pCurrent[i] = 0;
                }
                else if (pCurrent[i] > 1023) {
                    pCurrent[i] = 1023;
                }
                error = current - pCurrent[i];

                pCurrent[i + 1] += (error * 7) >> 4;
                pAfter[i - 1] += (error * 3) >> 4;
                pAfter[i] += (error * 5) >> 4;
                pAfter[i + 1] += (error * 1) >> 4;
            }
        }

        /// <summary>
        /// Encodes with ASCII, so every character outside 7-bit ASCII becomes '?' and each
        /// character yields exactly one byte.
        /// </summary>
        public static byte[] StringToByteArray(string s) {
            ASCIIEncoding ascii = new ASCIIEncoding();
            return ascii.GetBytes(s);
        }

        /// <summary>
        /// Writes the ASCII bytes of s into bb from index on; running past the end of bb throws
        /// IndexOutOfRangeException after a partial write.
        /// </summary>
        public static void StringToByteArray(byte[] bb, int index, string s) {
            byte[] src = StringToByteArray(s);
            for (int i = 0; i < src.Length; i++)
                bb[index + i] = src[i];
        }

        /// <summary>
        /// Takes the middle byte of each 3-byte pixel as the gray value, in place; the write index
        /// i never passes the read index 3i+1, so no source byte is overwritten before it is read.
        /// </summary>
        public static void RgbToGray(byte* p, int widthPx) {
            for (int i = 0; i < widthPx; i++) {
                p[i] = p[3 * i + 1]; // grey <- green; 
            }
        }

        /// <summary>
        /// Same middle-byte extraction, writing one byte per pixel into a separate buffer.
        /// </summary>
        public static void RgbToGray(byte* pd, byte* ps, int widthPx) {
            for (int i = 0; i < widthPx; i++) {
                pd[i] = ps[3 * i + 1];
            }
        }

        /// <summary>
        /// Returns a green-channel gray copy in 8bpp indexed format with a gray-ramp palette.
        /// </summary>
        public static Bitmap RgbBmToGrayBm(Bitmap bm24) {
            // Only 24bpp input is accepted, since RgbToGray steps through exactly 3 bytes per
            // pixel.
            if (bm24.PixelFormat != PixelFormat.Format24bppRgb)
                throw new MiracleException("Internal Error!", "RgbToGrayBm() pxform != 24");
            BitmapData data = bm24.LockBits(
                new Rectangle(0, 0, bm24.Width, bm24.Height),
                ImageLockMode.ReadOnly,
                bm24.PixelFormat);

            Bitmap bmDest = new Bitmap(bm24.Width, bm24.Height, PixelFormat.Format8bppIndexed);
            // With 256 colors, the ramp gives palette index i the gray level i, so the copied byte
            // values are used as gray levels without remapping.
            bmDest.Palette = GetColorPalette(256, false);
            BitmapData destData = bmDest.LockBits(
            new Rectangle(0, 0, bm24.Width, bm24.Height),
                ImageLockMode.WriteOnly,
                PixelFormat.Format8bppIndexed);

            int h = bmDest.Height;
            int w = bmDest.Width;

            byte* pd, pds;

            pds = (byte*)data.Scan0.ToPointer();
            pd = (byte*)destData.Scan0.ToPointer();

            // Rows are addressed through each bitmap's own Stride because row padding differs
            // between 24bpp and 8bpp rows of the same width.
            for (int i = 0; i < h; i++) {
                RgbToGray(
                    (byte*)(pd + i * destData.Stride),
                    (byte*)(pds + i * data.Stride),
                    w);
            }
            bmDest.UnlockBits(destData);
            bm24.UnlockBits(data);

            return bmDest;
        }


        /// <summary>
        /// Swaps bytes 0 and 2 of every 3-byte pixel, row by row, which turns BGR into RGB and
        /// back.
        /// </summary>
        public static void SwapRedBlue(byte* p, int stride, int width, int height) {
            for(int i = 0; i < height; i++) {
                for (int j = 0; j < width; j++) {
                    byte b = *(p + (j * 3 + 2));
                    *(p + (j * 3 + 2)) = *(p + j * 3);
                    *(p + (j * 3)) = b;
                }
                p += stride;
            }
        }


        /// <summary>
        /// Swaps the bytes at offsets n1 and n2 inside each of width pixels of pxStride bytes.
        /// </summary>
        public static void SwapChannels(byte* p, int pxStride, int n1, int n2, int width) {
            for (int i = 0; i < width; i++) {
                byte b = p[pxStride * i + n1];
                p[pxStride * i + n1] = p[pxStride * i + n2];
                p[pxStride * i + n2] = b;
            }
        }

        /// <summary>
        /// Replaces each byte v with 255-v, e.g. 10 becomes 245.
        /// </summary>
        public static void Invert255(byte* p, int count) {
            for (int i = 0; i < count; i++) {
                *p = (byte)(255 - *p);
                p ++;
            }
        }

        /// <summary>
        /// Replaces each 16-bit value v with 65535-v.
        /// </summary>
        public static void InvertUshort(ushort* p, int count) {
            for (int i = 0; i < count; i++) {
                *p = (ushort)(65535 - *p);
                p ++;
            }
        }

        /// <summary>
        /// Writes the triple 255, 127, 127 into each of countPX 3-byte pixels, so p must hold
        /// 3*countPX bytes.
        /// </summary>
        internal static void MemSetLabWhite(byte* p, uint countPX) {
            for (int i = 0; i < countPX; i++) {
                *p++ = 255;
                *p++ = 127; // 0 den 255 e acı 127 ortalamasını alıyorum.
                *p++ = 127;
            }
        }

        /// <summary>
        /// Draws the logo on a white 24bpp canvas, keeps only the logo's width when that is
        /// narrower than ten elevenths of the canvas, and returns the image rotated 90 degrees
        /// clockwise.
        /// </summary>
        public static Bitmap CreateThinHeaderBitmap(Image logo,
            System.Drawing.Size sz,
            string name,
            string[] descriptions,
            NamedColorref[] colorrefs) {
            Bitmap bm = new Bitmap(sz.Width, sz.Height, PixelFormat.Format24bppRgb);
            int totalW = 0;

            Graphics g = Graphics.FromImage(bm);
            g.FillRectangle(Brushes.White, 0, 0, sz.Width, sz.Height);
            int wls = 0;
            if (logo != null) {
                // The logo width is scaled to the canvas height: a 200x100 logo on a canvas 100
                // high is 200 wide.
                wls = (logo.Width * sz.Height) / logo.Height;
                g.DrawImage(logo, new Rectangle(2, 2, wls + 2, sz.Height - 4));
            }
            totalW += wls;
            g.Dispose();
            // For a 1100x100 canvas and a logo width of 200: 200 is below 1000, so a 200x100 copy
            // is made and rotated to 100x200.
            if (totalW > 0 && totalW < ((bm.Size.Width * 10) / 11)) {
                Bitmap bmr = new Bitmap(totalW, sz.Height, PixelFormat.Format24bppRgb);
                Graphics gMulti = Graphics.FromImage(bmr);
                gMulti.DrawImage(bm, 0, 0);
                // The source bitmap is disposed only on this path; otherwise it is rotated and
                // returned itself.
                bmr.RotateFlip(RotateFlipType.Rotate90FlipNone);
                bm.Dispose();
                gMulti.Dispose();
                return bmr;
            }
            bm.RotateFlip(RotateFlipType.Rotate90FlipNone);

            return bm;
        }

        /// <summary>
        /// Builds a header strip on a white 24bpp canvas: the logo, then the quoted name, then the
        /// descriptions. totalW tracks the used width, and the canvas is cropped to it when it is
        /// narrow enough.
        /// </summary>
        public static Bitmap CreateHeaderBitmap(Image logo,
            System.Drawing.Size sz,
            string name,
            string[] descriptions) {
            Bitmap bm = new Bitmap(sz.Width, sz.Height, PixelFormat.Format24bppRgb);
            int totalW = 0;

            Graphics g = Graphics.FromImage(bm);
            g.FillRectangle(Brushes.White, 0, 0, sz.Width, sz.Height);
            int wls = 0;
            if (logo != null) {
                // The caller's logo is rotated in place, so each call turns the same Image a
                // further 90 degrees.
                logo.RotateFlip(RotateFlipType.Rotate90FlipNone);
                // The logo slot is fixed at twice the canvas height plus 4, whatever the logo's
                // own proportions.
                wls = (sz.Height * 2) + 4;
                g.DrawImage(logo, new Rectangle(2, 2, wls + 2, sz.Height - 4));
            }
            totalW += wls;
            // The name is wrapped in quote marks with a space on each side before it is drawn and
            // measured.
            name = "\" " + name + " \"";            
            Font nameFont = new Font("Arial", sz.Height / 3, FontStyle.Bold);
            g.DrawString(name, nameFont, Brushes.Black, new PointF(wls + 50, 4));
            SizeF szFName = g.MeasureString(name, nameFont);
            // The used width adds the name's width and height plus a 50 px margin; the name itself
            // is drawn 50 px right of the logo slot.
            totalW += (int)szFName.Width + 1;
            totalW += (int)szFName.Height + 1;     // dikkat 1.5 aralık falan ayarı yapaak isterseniz stratejiyi degitirin burada.
            totalW += 50;

            Rectangle szLast = Rectangle.Empty;
            if (descriptions != null) {
                StringBuilder descSB = new StringBuilder();
                for (int i = 0; i < descriptions.Length; i++) {
                    // Every description, including the last, is followed by a spaced slash, and
                    // all are drawn as one line at totalW.
                    descSB.Append(descriptions[i] + "  /  ");
                }
                g.DrawString(descSB.ToString(), new Font("Arial", (int)(sz.Height / 4)), Brushes.Black, new PointF((int)totalW, 4));
                totalW += (int)g.MeasureString(descSB.ToString(), new Font("Arial", (int)(sz.Height / 4))).Width + 1;

            }
            g.Dispose();
            nameFont.Dispose();
            // Under ten elevenths of the canvas width, only the left totalW columns are copied
            // into a new bitmap; otherwise the full canvas is returned.
            if (totalW < ((bm.Size.Width * 10) / 11)) {

            Bitmap bmr = new Bitmap(totalW, bm.Size.Height, bm.PixelFormat);
            Graphics gMulti = Graphics.FromImage(bmr);
            gMulti.DrawImage(bm, 0, 0);
            bm.Dispose();
            gMulti.Dispose();
            return bmr;
            } else {
                return bm;
            }
        }


        /// <summary>
        /// Variant of CreateHeaderBitmap with smaller text that leaves the logo unrotated and draws
        /// a row of color swatches under the name. The swatches can widen the cropped result.
        /// </summary>
        public static Bitmap CreateHeaderBitmap(Image logo,
            System.Drawing.Size sz,
            string name,
            string[] descriptions,
            NamedColorref[] colorrefs) {
            Bitmap bm = new Bitmap(sz.Width, sz.Height, PixelFormat.Format24bppRgb);
            int totalW = 0;

            Graphics g = Graphics.FromImage(bm);
            g.FillRectangle(Brushes.White, 0, 0, sz.Width, sz.Height);
            int wls = 0;
            if (logo != null) {
                // Here the logo slot is half the canvas height plus 4.
                wls = sz.Height / 2 + 4;
                g.DrawImage(logo, new Rectangle(2, 2, wls + 2, sz.Height - 4));
            }
            totalW += wls;
            name = "\" " + name + " \"";            

            // The name font is an eighth of the canvas height, in points.
            Font nameFont = new Font("Arial", (int)(sz.Height / 8), FontStyle.Bold);
            g.DrawString(name, nameFont, Brushes.Black, new PointF(wls + 50, 4));
            SizeF szFName = g.MeasureString(name, nameFont);
            totalW += (int)szFName.Width + 1;
            totalW += (int)szFName.Height + 1;     // dikkat 1.5 aralık falan ayarı yapaak isterseniz stratejiyi degitirin burada.
            totalW += 50;

            Rectangle szLast = Rectangle.Empty;
            if (descriptions != null) {
                StringBuilder descSB = new StringBuilder();
                for (int i = 0; i < descriptions.Length; i++) {
                    descSB.Append(descriptions[i] + "  /  ");
                }
                g.DrawString(descSB.ToString(), new Font("Arial", (int)(sz.Height / 9)), Brushes.Black, new PointF(totalW, 4));
                // The width is measured with a height/6 font while the text is drawn at height/9,
                // so the width reserved is larger than the text drawn.
                totalW += (int)g.MeasureString(descSB.ToString(), new Font("Arial", (int)(sz.Height / 6))).Width + 1;

            }
            // Swatches are three quarters of the canvas height high and start just below the name:
            // for a height of 120 they are 90 high, 55 wide and step 60, leaving 5 px gaps.
            int headerColorSzH = (int)((sz.Height * 3) / 4);
            if (colorrefs != null) {
                szLast = new Rectangle(wls + 4, (int)szFName.Height + 8, headerColorSzH * 2 / 3 - 5, headerColorSzH);
                for (int i = 0; i < colorrefs.Length; i++) {
                    // Each entry draws itself into the current rectangle, which is then moved
                    // right by one step.
                    colorrefs[i].Paint(g, szLast);
                    szLast.Offset(headerColorSzH * 2 / 3,0);
                }
                // After the loop, szLast.X is the left edge just past the last swatch, and the
                // crop width is raised to reach it.
                if (totalW < szLast.X)
                    totalW = szLast.X;
            }
            g.Dispose();
            nameFont.Dispose();
            // Same crop rule as the four-argument overload.
            if (totalW < ((bm.Size.Width * 10) / 11)) {

            Bitmap bmr = new Bitmap(totalW, bm.Size.Height, bm.PixelFormat);
            Graphics gMulti = Graphics.FromImage(bmr);
            gMulti.DrawImage(bm, 0, 0);
            gMulti.Dispose();
            bm.Dispose();
            return bmr;
            } else {
                return bm;
            }
        }

        /// <summary>
        /// Fills rc with the entry's color and writes its name in black on a white box sized to the
        /// text.
        /// </summary>
        public static void PaintColorref(Graphics g, Rectangle rc, NamedColorref clr) {
            Font fontCaption = new Font("Arial", 18);
            // The int is read as ARGB, so its top byte is alpha, and a value below 0x01000000
            // paints nothing under normal blending.
            Color clrD = Color.FromArgb((int)clr._colorref);
            SizeF szFontClr = g.MeasureString(clr._name, fontCaption);
            // The caption box lies along the bottom of rc, from its left edge.
            Rectangle szFontRc = new Rectangle(rc.X, rc.Bottom - (int)szFontClr.Height - 1, (int)szFontClr.Width, (int)szFontClr.Height);

            // The color goes first and the caption box second, so the caption covers the swatch's
            // lower-left corner.
            g.FillRectangle(new SolidBrush(clrD), rc);
            g.FillRectangle(Brushes.White, szFontRc);
            g.DrawString(clr._name, fontCaption, Brushes.Black, szFontRc);
        }


        /// <summary>
        /// GRAPH. 
        /// </summary>
        /// <param name="bmDest"></param>
        /// <param name="bmSrc"></param>
        public static void CombineChannel(Bitmap bmDest, Bitmap bmSrc, int di, int si) {
            // Copies one byte channel between two bitmaps of equal size: byte offset si of each
            // source pixel goes to byte offset di of the matching destination pixel. The pixel
            // strides come from each bitmap's format.
            if (bmDest == null || bmSrc == null)
                throw new Exception("CombineCh() bitmap param == null");
            if (bmSrc.Width != bmDest.Width || bmDest.Height != bmSrc .Height)
                throw new Exception("CombineCh() bmSize1 != bmSize2.");
            if (di < 0 || si < 0)
                throw new Exception("CombineCh() param invalid!");

            Rectangle rc = new Rectangle(Point.Empty, bmDest.Size);
            // The rectangle sits at the origin, so IsEmpty is true only for a 0x0 bitmap.
            if (rc.IsEmpty)
                return;
            BitmapData bmDestData = null;
            BitmapData bmSrcData = null;
            try {

                // The destination is locked read-write so that the other channels of each pixel
                // are kept while one byte is overwritten.
                bmDestData = bmDest.LockBits(rc, ImageLockMode.ReadWrite, bmDest.PixelFormat);
                bmSrcData = bmSrc.LockBits(rc, ImageLockMode.ReadOnly, bmSrc.PixelFormat);

                CombineChannel(bmDestData, bmSrcData, di, si);

                if(bmDestData != null)
                    bmDest.UnlockBits(bmDestData);
                bmDestData = null;
                if (bmSrcData != null)
                   bmSrc.UnlockBits(bmSrcData);
                bmSrcData = null;
            } catch  (Exception ee) {
                // On failure, each lock still held is released, and any error from releasing it is
                // ignored so the original exception is the one rethrown.
                try {
                    if (bmDestData != null)
                        bmDest.UnlockBits(bmDestData);
                }
                catch { }
                try{
                if (bmSrcData != null)
                    bmSrc.UnlockBits(bmSrcData);
                }
                catch{}

                // The failure is recorded through MiracleObject.AddErr before it is rethrown, so
                // callers both see the exception and find it in the error log.
                MiracleObject.AddErr("CombineCh() içinde hata oluştu!", ee.Message);
                throw ee;
            }
        }

        /// <summary>
        /// GRAPH.
        /// </summary>
        /// <param name="bmDest"></param>
        /// <param name="bmSrc"></param>
        /// <param name="di"></param>
        /// <param name="si"></param>
        public static void CombineChannel(BitmapData bmDest, BitmapData bmSrc, int di, int si) {
            // Works on bitmaps that are already locked, so callers can combine several channels
            // under one lock; the caller keeps ownership of both locks.
            if (bmDest == null || bmSrc == null)
                throw new Exception("CombineCh() bitmap param == null");
            if (bmSrc.Width != bmDest.Width || bmDest.Height != bmSrc.Height)
                throw new Exception("CombineCh() bmSize1 != bmSize2.");
            if (di < 0 || si < 0)
                throw new Exception("CombineCh() param invalid!");

            byte* pDest = (byte*)bmDest.Scan0.ToPointer();
            byte* pSrc = (byte*)bmSrc.Scan0.ToPointer();

            // The per-pixel byte step of each side comes from its own format, so a 24bpp source
            // (3) can feed a 32bpp destination (4).
            CombineChannel(
                    pDest,
                    pSrc,
                    di,
                    si,
                    (int)PixelDescription.FromMSType(bmDest.PixelFormat).PixelsStride,
                    (int)PixelDescription.FromMSType(bmSrc.PixelFormat).PixelsStride,
                    bmDest.Stride,
                    bmSrc.Stride,
                    bmDest.Width,
                    bmDest.Height);
        }

        /// <summary>
        /// Copies one byte per pixel, for w pixels in each of h rows. di must be below dwbPx and si
        /// below swbPx, or bytes of the neighbouring pixel are touched: copying source offset 1 of
        /// 3-byte pixels to offset 3 of 4-byte pixels fills the fourth byte from the middle one.
        /// </summary>
        public static void CombineChannel(byte* pDest, byte* pSrc, int di, int si, int dwbPx, int swbPx, int dStride, int sStride, int w, int h) {
            if (pDest == null || pSrc == null)
                throw new Exception("CombineCh() bitmap param == null");
            if (di < 0 || si < 0)
                throw new Exception("CombineCh() param invalid!");

            byte* pd = pDest;
            byte* ps = pSrc;
            for (int i = 0; i < h; i++) {
                // Each row restarts from its stride-based address, so row padding is skipped on
                // both sides.
                pd = pDest + (i * dStride) + di;
                ps = pSrc + (i * sStride) + si;
                for (int j = 0; j < w; j++) {
                    *pd = *ps;
                    pd += dwbPx;
                    ps += swbPx;
                }
            }
        }

        /// <summary>
        /// Fills the whole bitmap with Color.FromArgb(val), whose top byte is alpha. Under the
        /// default SourceOver compositing, a value with alpha 0 leaves the pixels unchanged, and
        /// Graphics.FromImage throws for indexed pixel formats.
        /// </summary>
        public static void SetIntBitmap( System.Drawing.Bitmap bm, int val ) {
            if ( bm == null )
                throw new Exception("SetUintBitmap32() param == null");
            Graphics gfx = Graphics.FromImage(bm);
            gfx.FillRectangle(new SolidBrush(Color.FromArgb(val)), new Rectangle(System.Drawing.Point.Empty, bm.Size));
            gfx.Dispose();
        }
    }
}
