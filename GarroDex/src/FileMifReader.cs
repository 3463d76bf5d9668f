/*
 * Opens a MIF file through the native MifWrapper handle and exposes one colorway at a time as RGB
 * scan lines for the FileImageReader pipeline. Open copies colorway settings and loads the handle.
 * It then writes a JPEG preview of every colorway into a temp folder and lets the static
 * ViewAndGetVariants hook, or a file dialog, choose which colorways to process. Finally it
 * activates the first choice and builds the per-channel color table. IterateVariant later
 * activates the next queued colorway, rebuilds that table and restarts line numbering, while
 * ReadLine pulls successive lines from the active colorway. The handle in _mif is shared by all of
 * these calls and is released by Dispose or Close.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using LanmeNia;

namespace GarroDex {
    //Bu class IMages!GarroDex.FIleImageReader classından türüyor.
    public class FileMifReader : FileImageReader, IDisposable,IMSequentialLineReadable
    {

        /// <summary>
        /// Supplies the folder whose Press.dat and Patterns files CopyColorwaySettings copies next
        /// to the executable.
        /// </summary>
        public delegate string GetColorwayPathDelegate();
        /// <summary>
        /// Picker signature: given the preview folder and the job name, it returns the chosen
        /// colorway indices mapped to display names, or null.
        /// </summary>
        public delegate Dictionary<int, String> ViewAndGetVariants(string path, string jobName);

        /// <summary>
        /// Static, so one hook serves every reader; when it is unset, Open falls back to an
        /// OpenFileDialog over the preview folder.
        /// </summary>
        private static ViewAndGetVariants _viewAndGetVariants;

        public static ViewAndGetVariants _ViewAndGetVariants
        {
            set { _viewAndGetVariants = value; }
        }

        /// <summary>
        /// Colorway indices queued for processing, walked by IterateVariant through
        /// _variantArrayIndice; when it is null or exhausted, IterateVariant returns false.
        /// </summary>
        private int[] _variants;

        /// <summary>
        /// Native MIF handle, where -1 means none is loaded; every MifWrapper call in this class
        /// needs a valid one, so Open must succeed first.
        /// </summary>
        private int _mif = -1;

        /// <summary>
        /// True only when the native repeat direction code is 0; any other value is reported as not
        /// vertical.
        /// </summary>
        public bool RepeatDirectionIsVertical()
        {
            if (MifWrapper.mfGetRepeatDirection(_mif) == 0)
                return true;
            else
                return false;
        }

        public int GetRepeatOffset()
        {
            return MifWrapper.mfGetRepeatOffset(_mif);
        }

        public override void Open(string path)
        {
            MiracleObject.AddLog("Dosya açılıyorFileMifReader.Open()");
            // A second Open on an already opened reader does nothing: the new path is ignored and
            // the loaded handle is kept.
            if (_opened)
            {
                MiracleObject.AddLog("Dosya halihazırde açık. FileMifReader.Open()");
                return;
            }
            MiracleObject.AddLog("mifOpen giriş copy colorwaysettings");
            // Runs before any validation, so settings are copied even when the path later turns
            // out to be invalid; copy failures are only logged.
            CopyColorwaySettings();
            MiracleObject.AddLog("Opening file - path = " + path);
            _path = path;
            string ext = Path.GetExtension(path);
            // Only the exact extensions .mif and .MIF pass, so .Mif is rejected. These checks come
            // before mfLoadMIF, which means failing them leaves _mif untouched.
            if (ext != ".mif" && ext != ".MIF")
                throw new MiracleException("Geçersiz Dosya Uzantısı.", this.ToString() + ".path.ext != tif (path=" + path + ")");
            if (!File.Exists(path))
                throw new MiracleException("Dosya yolu geçersiz.", "Invalid path = " + path);
            MiracleObject.AddLog(Application.ExecutablePath);

            MiracleObject.AddLog("->LoadMif");
            _mif = MifWrapper.mfLoadMIF(path);
            MiracleObject.AddLog("LoadMif->");
            // This throw happens before the try below, so no release is attempted on the negative
            // handle.
            if (_mif < 0)
                throw new MiracleException("MIFDll Dosyayı yükleyemedi!.", "mfLoadMIF!("
                    + path + ")  NULL döndü!");

            // Stays 3 only until the real channel count is read; after that it also sizes the line
            // buffers further down.
            int mifChannelCountWithBG = 3;
            try
            {
                this._width = (uint)MifWrapper.mfGetWidth(_mif);
                this._height = (uint)MifWrapper.mfGetHeight(_mif);
                if (_width < 1 || this._height < 1)
                    throw new MiracleException("Image does not define its width or height");
                int dpi = MifWrapper.mfGetDPI(_mif);
                // A resolution outside 1..2147483 dpi falls back to 72×72. For example, a reported
                // 0 gives 72×72 and 300 gives 300×300.
                if (dpi > 2147483f || dpi < 1f)
                    _resolution = new SizeF(72f, 72f);
                else
                    _resolution = new SizeF((float)dpi, (float)dpi);

                // The description is fixed at three 8-bit channels: whatever inks the file has,
                // lines are read back as composite RGB.
                byte numMifChannels = 3;
                byte mifChannelDepth = 8;

                //Get Colorways and extract the images in directories inside Program directory
                try
                {
                    // Previews go into a temp folder next to the executable, and every file
                    // already in it is deleted first so the picker sees only this file's
                    // colorways.
                    string dir = Application.StartupPath + "\\temp";
                    Directory.CreateDirectory(dir);
                    string[] files = Directory.GetFiles(dir);
                    if (files != null)
                    {
                        for (int i = 0; i < files.Length; i++)
                        {
                            File.Delete(files[i]);
                        }
                    }
                    MiracleObject.AddLog("->colorwayCount");
                    int count = MifWrapper.mfGetColorwayCount(_mif);
                    for (int i = 0; i < count; i++)
                    {
                        MiracleObject.AddLog("mfSetactiveColorvay");
                        if (MifWrapper.mfSetActiveColorway(_mif, i) == 0)
                            throw new Exception("mfSetActiveColorway başarısız oldu!");
                        // Zero-pads the colorway index to three digits, e.g. 7 becomes "007" and
                        // 42 becomes "042". Both the dialog path below and the viewer form rely on
                        // this prefix to sort previews and map them back to indices.
                        string file = (i + "");
                        if (file.Length < 2)      file = "0" + file;
                        if (file.Length < 3)      file = "0" + file;
                        MiracleObject.AddLog("->mfGetColorwayName");
                        MiracleObject.AddLog("mif->" + _mif.ToString());
                        // Falls back to "0" when the name can't be read, giving e.g. "007_0.jpg";
                        // the failure is only logged.
                        string name = "0";
                        try
                        {
                            IntPtr ptr = MifWrapper.mfGetColorwayName(_mif);
                            if (ptr == IntPtr.Zero) throw new Exception("null döndü!");
                            name = Marshal.PtrToStringAnsi(ptr);
                        } catch (Exception ex)
                        {
                            MiracleObject.AddLog(ex.ToString());
                        }

                        MiracleObject.AddLog("mfGetColorwayName->");
                        char[] invalids = Path.GetInvalidFileNameChars();
                        // Joining a single string returns it unchanged, so the name is
                        // index_colorwayname.jpg; characters that are invalid in file names are
                        // then replaced with '-'.
                        String newFilename = string.Join(" ", file + "_" + name + ".jpg");
                        foreach (char invalidChar in invalids)
                            newFilename = newFilename.Replace(invalidChar, '-');
                        invalids = Path.GetInvalidPathChars();
                        string newDir = dir;
                        foreach (char invalidChar in invalids)
                            newDir = newDir.Replace(invalidChar, '-');
                        MiracleObject.AddLog("->SavePrewAt--> " + newDir + "\\" + newFilename);
                        // Each colorway is activated just before this call, so each preview shows
                        // that colorway.
                        if (MifWrapper.mfSavePreview(_mif, newDir + "\\" + newFilename) == 0)
                            throw new Exception("mfSavePreview başarısız oldu!");
                    }
                    Dictionary<int, String> data = null;
                    // Without a hook, an OpenFileDialog in the preview folder picks colorways: the
                    // first selected file becomes the active colorway and any further files fill
                    // _variants. Cancelling sets no colorway and leaves data null.
                    if (FileMifReader._viewAndGetVariants == null)
                    {
                        OpenFileDialog ofd = new OpenFileDialog();
                        ofd.RestoreDirectory = false;
                        ofd.Multiselect = true;
                        string currentDir = Environment.CurrentDirectory;
                        ofd.InitialDirectory = dir;
                        if (ofd.ShowDialog() == DialogResult.OK)
                        {
                            if (ofd.FileNames.Length > 1)
                            {
                                this._variants = new int[ofd.FileNames.Length - 1];
                                _variantArrayIndice = 0;
                                for (int i = 1; i < ofd.FileNames.Length; i++)
                                {
                                    // Parses the three-digit prefix by stripping up to two leading
                                    // zeros: "007_Red" becomes "007", then "07", then "7", giving
                                    // 7, while "120_x" stays "120".
                                    dir = Path.GetFileNameWithoutExtension(ofd.FileNames[i]);
                                    dir = dir.Substring(0, 3);
                                    if (dir[0] == '0')
                                        dir = dir.Substring(1, 2);
                                    if (dir[0] == '0')
                                        dir = dir.Substring(1, 1);
                                    _variants[i - 1] = int.Parse(dir);
                                }
                            }

                            dir = Path.GetFileNameWithoutExtension(ofd.FileNames[0]);
                            dir = dir.Substring(0, 3);
                            if (dir[0] == '0')
                                dir = dir.Substring(1, 2);
                            if (dir[0] == '0')
                                dir = dir.Substring(1, 1);
                            if (MifWrapper.mfSetActiveColorway(_mif, int.Parse(dir)) == 0)
                                throw new Exception("mfSetActiveColorway başarısız oldu!");
                            // Restores the working directory that the dialog may have changed.
                            ofd.InitialDirectory = currentDir;
                            Environment.CurrentDirectory = currentDir;
                        }
                    }
                    else if (FileMifReader._viewAndGetVariants != null)
                    {
                        // The hook gets the preview folder and the MIF name without extension. Its
                        // keys become _variants in dictionary enumeration order, and _variants[0]
                        // is activated here, so the first IterateVariant moves on to index 1.
                        data = FileMifReader._viewAndGetVariants(dir,
                            Path.GetFileNameWithoutExtension(path));
                        // A null result (cancelled) and an empty selection both abort Open.
                        if (data == null)
                            throw new MiracleException("Not selected any variant!");
                        if (data.Count < 1)
                            throw new MiracleException("Not selected any variant!");
                        this._variants = new int[data.Count];
                        _variantArrayIndice = 0;
                        int us = 0;
                        foreach (int e in data.Keys)
                        {
                            _variants[us] = e;
                            us++;
                        }
                        if (MifWrapper.mfSetActiveColorway(_mif, _variants[0]) == 0)
                            throw new Exception("mfSetActiveColorway başarısız oldu!");
                    }

                    // One slot per ink channel plus a final background slot; e.g. 4 channels give
                    // 5 entries, with index 4 holding the background.
                    mifChannelCountWithBG = 1 + MifWrapper.mfGetChannelCount(_mif);
                    _extNamedColorrefs = new NamedColorref[mifChannelCountWithBG];
                    for (int i = 0; i < mifChannelCountWithBG; i++)
                    {
                        // The background slot keeps opacity and press at -1 and an empty tram set
                        // name; only its color comes from the file.
                        uint colorref = 0x00ffffff;
                        int opcCode = -1, pressCode = -1;
                        string tramSetName = "";
                        if (i == mifChannelCountWithBG - 1)
                            colorref = MifWrapper.mfGetBackgroundColor(_mif);
                        else
                        {
                            opcCode = MifWrapper.mfGetChannelOpacity(_mif, i);
                            pressCode = MifWrapper.mfGetChannelPress(_mif, i);
                            // Tram set names are read only while simulation is enabled; otherwise,
                            // or when the pointer is null, they stay empty.
                            if (MifWrapper.mfIsSimulationEnable(_mif) > 0)
                            {
                                IntPtr strPtr = MifWrapper.mfGetChannelTramSet(_mif, i);
                                if (strPtr == IntPtr.Zero)
                                    tramSetName = "";
                                else
                                    tramSetName = Marshal.PtrToStringAnsi(strPtr);
                            }
                            colorref = MifWrapper.mfGetChannelColorRGB(_mif, i);
                        }
                        bool enableBleed = true;
                        // Any non-zero top byte in the native value turns bleed off for that
                        // channel; this test must run before the top byte is overwritten below.
                        if ((colorref & 0xff000000) != 0)
                            enableBleed = false;
                        // Swaps the lowest and third bytes and forces the top byte to 0xff, e.g.
                        // 0x00123456 becomes 0xff563412.
                        colorref = 0xff000000 |
                            ((colorref & 0x00ff0000) >> 16) |
                            ((colorref & 0x000000ff) << 16) |
                            (colorref & 0x0000ff00);
                        // Ink channels get the native name followed by " \ ". If reading it fails,
                        // the name stays "BackGround" and the error is only logged.
                        string channelName = "BackGround";
                        if (i != mifChannelCountWithBG - 1)
                        {
                            MiracleObject.AddLog("->ChName=" + i.ToString());
                            try
                            {
                                IntPtr namePtr = MifWrapper.mfGetChannelName(_mif, i);
                                if (namePtr == IntPtr.Zero)
                                    throw new Exception("null döndü!");
                                else
                                    channelName = Marshal.PtrToStringAnsi(namePtr) + " \\ ";
                            }
                            catch 
                            {
                                MiracleObject.AddLog("Ex !!!!!!!!!!11");
                            }
                            if (channelName == null)
                                MiracleObject.AddLog("ChName null döndü!");
                            else
                                MiracleObject.AddLog("ChName-> = " + channelName);
                        }
                        _extNamedColorrefs[i] = new NamedColorref(
                            channelName,
                            colorref, enableBleed,
                            opcCode, pressCode, tramSetName);
                    }
                    // A single description: the picked variant's display name from the hook, or
                    // the file name without extension on the dialog path.
                    _extDescriptions = new string[1];
                    _extDescriptions[0] = data != null ? data[_variants[0]] : Path.GetFileNameWithoutExtension(path);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                _minIsWhite = true;
                PixelDescription.MirPixelFormat pixelFormat = PixelDescription.MirPixelFormat.Rgb;
                {
                    // Buffers assume at least 4 channels even for plain RGB and get 10000 spare
                    // bytes. channelDepth is 8 on both branches, so width 1000 with 5 slots passes
                    // 5*8*1000 to WidthBytes.
                    int max= mifChannelCountWithBG < 4 ? 4 : mifChannelCountWithBG;
                    byte channelDepth = _isSourceBitmap ? (byte)8 : mifChannelDepth;
                    _lineBuffer = new byte[MiracleUtility.WidthBytes((int)(max*channelDepth*(long) _width)) + 10000];
                    _tempBuf = new byte[MiracleUtility.WidthBytes((int)(max*channelDepth *(long) this._width)) + 10000];
                    _pixelDescription = new PixelDescription(pixelFormat,
                          numMifChannels, mifChannelDepth
                          , null);
                    AlertLog();
                    // Set last, so _opened is true only when every step above has succeeded.
                    _opened = true;
                }
            }
            catch (Exception ex)
            {
                // Any failure after mfLoadMIF releases the native handle before rethrowing, and
                // _opened stays false. _mif is reset so a later Dispose does not release it again.
                try
                {
                    MifWrapper.mfRemoveMIF(_mif);
                }
                catch { }
                _mif = -1;
                throw ex;
            }
        }

        /// <summary>
        /// Starts at -1. Open resets it to 0 after choosing variants, and each IterateVariant call
        /// increments it before use.
        /// </summary>
        private int _variantArrayIndice = -1;
        public override bool IterateVariant()
        {
            if (_variants == null)
                return false;
            // Incremented before the bounds check, so past the end it keeps growing and every
            // later call returns false.
            _variantArrayIndice++;
            if (_variantArrayIndice < 0 || _variantArrayIndice >= _variants.Length)
                return false;

            // Checked after the increment, so a call on a closed reader still consumes one queued
            // entry.
            if (!_opened)
                return false;
            this._lastLineNo = uint.MaxValue;
            if (MifWrapper.mfSetActiveColorway(_mif, _variants[_variantArrayIndice]) == 0)
                throw new Exception("mfSetActiveColorway başarısız oldu!");

            // Rebuilds the channel table the same way Open does, reading every value from the
            // newly activated colorway.
            int mifChannelCountWithBG = 1 + MifWrapper.mfGetChannelCount(_mif);
            this._extNamedColorrefs = new NamedColorref[mifChannelCountWithBG];
            for (int i = 0; i < mifChannelCountWithBG; i++)
            {
                uint colorref = 0x00ffffff;
                int opcCode = -1, pressCode = -1;
                string tramSetName = "";
                if (i == mifChannelCountWithBG - 1)
                    colorref = MifWrapper.mfGetBackgroundColor(_mif);
                else
                {
                    opcCode = MifWrapper.mfGetChannelOpacity(_mif, i);
                    pressCode = MifWrapper.mfGetChannelPress(_mif, i);
                    if (MifWrapper.mfIsSimulationEnable(_mif) > 0)
                    {
                        IntPtr strPtr = MifWrapper.mfGetChannelTramSet(_mif, i);
                        if (strPtr == IntPtr.Zero)
                            tramSetName = "";
                        else
                            tramSetName = Marshal.PtrToStringAnsi(strPtr);
                    }
                    colorref = MifWrapper.mfGetChannelColorRGB(_mif, i);
                }
                bool enableBleed = true;
                if ((colorref & 0xff000000) != 0)
                    enableBleed = false;
                colorref = 0xff000000 |
                    ((colorref & 0x00ff0000) >> 16) |
                    ((colorref & 0x000000ff) << 16) |
                    (colorref & 0x0000ff00);
                string channelName = "BackGround";
                if (i != mifChannelCountWithBG - 1)
                {
                    MiracleObject.AddLog("->ChName=" + i.ToString());
                    try
                    {
                        IntPtr namePtr = MifWrapper.mfGetChannelName(_mif, i);
                        if (namePtr == IntPtr.Zero)
                            throw new Exception("null döndü!");
                        else
                            channelName = Marshal.PtrToStringAnsi(namePtr) + " \\ ";
                    }
                    catch
                    {
                        MiracleObject.AddLog("Ex !!!!!!!!!!11");
                    }
                    if (channelName == null)
                        MiracleObject.AddLog("ChName null döndü!");
                    else
                        MiracleObject.AddLog("ChName-> = " + channelName);
                }
                _extNamedColorrefs[i] = new NamedColorref(
                    channelName,
                    colorref, enableBleed, opcCode, pressCode, tramSetName);
            }
            _extDescriptions = new string[1];
            // Unlike Open, the description here is the native colorway name passed through
            // Path.GetFileName, or empty when the pointer is null.
            IntPtr strp = MifWrapper.mfGetColorwayName(_mif);
            if (strp == IntPtr.Zero)
                _extDescriptions[0] = string.Empty;
            else
            {
                string name = Marshal.PtrToStringAnsi(strp);
                _extDescriptions[0] = Path.GetFileName(name);
            }
            
            return true;
        }

        /// <summary>
        /// Close and Dispose do the same thing; a closed reader needs a new Open before any read.
        /// </summary>
        public override void Close()
        {
            Dispose();
        }

        public override void Dispose()
        {
            //BASE DISPOSE ÜZERİNE YAZILDI!!!!!!!!!!!!!!
            try
            {
                try
                {
                    // Releases only a valid handle and then marks it -1, so repeated Dispose or
                    // Close calls never release it twice.
                    if (_mif >= 0)
                        MifWrapper.mfRemoveMIF(_mif);
                    _mif = -1;
                }
                catch
                {
                    MiracleObject.AddLog(this, "MIFDispose() error.");
                }
            }
            finally
            {
                // Because this is in finally, the reader is marked closed and the base class is
                // disposed even if releasing the handle throws.
                this._opened = false;
                base.Dispose();
            }
        }



        private static GetColorwayPathDelegate _getColorwayPath;

        public static GetColorwayPathDelegate GetColorwayPath
        {
            set
            {
                _getColorwayPath = value;
            }
        }
        public static bool _mifInited = false;

        #region UTIL
        /// <summary>
        /// Copies Press.dat and every file in Patterns from the hook-supplied folder into the
        /// executable's folder, overwriting existing copies. It does nothing when no hook is set,
        /// and any failure is only logged so that Open can continue.
        /// </summary>
        private void CopyColorwaySettings()
        {
            String colorway_path = string.Empty;
            if (_getColorwayPath == null)
            {
                MiracleObject.AddLog("GetColorwayPath == null");
                return;
            }
            colorway_path = _getColorwayPath();
            try
            {
                try
                {
                    if (Directory.Exists(colorway_path))
                    {
                        File.Copy(colorway_path + @"\Press.dat", Application.StartupPath+@"\Press.dat",true);
                    }
                }
                catch
                {
                    MiracleObject.AddLog("Colorway Press.dat kopyalanamadı!");  
                }
                //---------------PATTERNS---------------
                colorway_path += @"\Patterns";
                if (Directory.Exists(colorway_path))
                {
                    string[] files = Directory.GetFiles(colorway_path);
                    colorway_path = Application.StartupPath + @"\Patterns";
                    if (Directory.Exists(colorway_path) == false)
                        Directory.CreateDirectory(colorway_path);
                    if (files != null)
                    {
                        for (int f = 0; f < files.Length; f++)
                            File.Copy(files[f], colorway_path +@"\"+Path.GetFileName(files[f]), true);
                    }
                }
            }
            catch (Exception ex)
            {
                MiracleObject.AddLog("Ayarlar kopyalanamadı!");
                MiracleObject.AddLog(ex.Message);
            }

        }
        #endregion

        #region For multiple line read
        /// <summary>
        /// Reads line number line of the active colorway as RGB into _lineBuffer, then applies
        /// SwapRedBlue over width*3 bytes for width pixels; it requires an opened reader.
        /// </summary>
        private unsafe void ReadLineComposite(uint line)
        {
            if (!_opened)
                throw new MiracleException("Dosya okunamıyor", "ReadLinde() _opened = false.");
            if (_lineBuffer == null)
                throw new MiracleException("Dosya okunamıyor", "ReadLinde() _opened = false.");
            if (line > this._height)
                throw new MiracleException("Dosya okunamıyor.", "ReadLine()- lineno > _height. (lineno="
                    + line.ToString() + "_height=" + _height.ToString());
            // Recreated only when missing, since Open normally allocates it already.
            if(_tempBuf==null)
                this._tempBuf = new byte[MiracleUtility.WidthBytes((int)(PixelDesc.ChannelCount*PixelDesc.ChannelDepth*(long)_width))];
            fixed (byte* plb = _lineBuffer)
            fixed (byte* tpb = _tempBuf)
            {
                var pd = this.PixelDesc;
                int learningwidth = MiracleUtility.WidthBytes(pd.ChannelDepth * pd.ChannelCount);
                if (MifWrapper.mfReadRGBLine(_mif, (int)line, plb) == 0)
                    throw new Exception("mfSetActiveColorway başarısız oldu!");
                MiracleUtility.SwapRedBlue(plb, (int)_width * 3, (int)_width, 1);
            }
        }
        public override unsafe void ReadLine(byte* p)
        {
            this.ReadLineComposite(++_lastLineNo);
            int bytesperline;
            fixed (byte* plb = _lineBuffer)
            {
                var pd = PixelDesc;
                bytesperline = MiracleUtility.WidthBytes((int)(pd.ChannelCount*pd.ChannelDepth*(long) _width));
                MiracleUtility.MemCpy(p, plb, bytesperline);
            }
        }
        #endregion
    }
}
