/*
 * Reads PSD and TIFF image files one pixel row at a time into caller-supplied buffers. It builds
 * on the FileImageReader base, and both readers fill in its shared fields (_width, _height,
 * _lineBuffer, _tempBuf, _pixelDescription, _opened, _minIsWhite). Open must come first: it checks
 * the extension and header, maps the file's colour mode to a MirPixelFormat, sizes the row buffers
 * and, for PSD, works out where each channel's data begins. ReadLine then returns one row per
 * call, turning planar channel data into interleaved pixels through MiracleUtility helpers. The
 * PSD reader parses the big-endian file itself, while the TIFF reader delegates to LibTiff.Net,
 * and Close and the finalizers route to Dispose, which releases the stream or Tiff handle.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using LanmeNia;
using System.Windows.Forms;
using System.Reflection;
using System.Security;
using System.IO;

using System.Security.Permissions;
using Microsoft.VisualBasic;

namespace GarroDex
{
    /// <summary>
    /// Parses the PSD header and the composite image data directly from a FileStream and serves the
    /// rows strictly in order, from top to bottom.
    /// </summary>
    public class FilePsdReader : FileImageReader, IDisposable, IMSequentialLineReadable
    {
        /// <summary>
        /// Stream opened by Open and held until Dispose; ReadLine seeks it back and forth between
        /// the per-channel positions.
        /// </summary>
        private Stream _sr;

        /// <summary>
        /// Offset just past the compression field, where either the row-size table (compressed
        /// data) or the first channel plane (raw data) starts.
        /// </summary>
        private long _dataPosition;
        /// <summary>
        /// Compressed byte count of each row, indexed [channel, row]; filled only for compressed
        /// data, and it tells DecompressData how many bytes to consume for each row.
        /// </summary>
        private ushort[,] _rowSizes;

        /// <summary>
        /// Current read offset of each channel; Open sets it to the start of each channel's data,
        /// and ReadLine moves it forward after every row so the next row continues from there.
        /// </summary>
        private long[] _chPoss;

        /// <summary>
        /// Index of the last row returned; -1 means no row has been read yet, so the first ReadLine
        /// reads row 0.
        /// </summary>
        private int _lastReadedLineNo = -1;

        public FilePsdReader()
        {
        
        }

        /// <summary>
        /// The finalizer funnels into Close, and Dispose returns at once when no file is open, so
        /// this does nothing after an explicit Close.
        /// </summary>
        ~FilePsdReader()
        {
            Close();
        }

        #region  IFileImageReader metotları
        public override void Close()
        {
            this.Dispose();
        }

        /// <summary>
        /// Releases the stream only while a file is open; the early return makes repeated calls,
        /// including the finalizer's, do nothing.
        /// </summary>
        public override void Dispose()
        {
                // Locking on the instance keeps two threads from closing the same stream at the
                // same time.
                lock (this)
                {
                    if (!this._opened)
                    {
                        return;
                    }
                    try
                    {
                        try
                        {
                            if (_sr != null)
                                this._sr.Close();


                        }
                        catch
                        {
                            // A close failure is only logged; if logging also throws, the reader
                            // is marked closed and the base disposed before the exception is
                            // rethrown.
                            try
                            {
                                this.AddLog("TIFFClose() error.");
                            }
                            catch
                            {
                                this._opened = false;
                                base.Dispose();
                                throw;
                            }
                        }
                    }
                    finally
                    {
                        // Runs whether or not closing succeeded, so the reader ends up closed and
                        // Open can be called again.
                        this._opened = false;
                        base.Dispose();
                    }
                }
        }

        /// <summary>
        /// Reads and validates the PSD header section by section in file order, because each length
        /// field must be read before the section it describes can be skipped; any failed check
        /// throws MiracleException and leaves _opened false.
        /// </summary>
        public override void Open(String path)
        {
                if (this._opened)
                {
                    throw new MiracleException("Dosya halihazırde açık", this.ToString() + ".Open()");
                }

                this.AddLog("Opening file - path = " + path);
                this._path = path;

                String ext = Path.GetExtension(path);
                // Only these three spellings are accepted; ".pSd", for example, is rejected.
                if (ext != ".PSD" && ext != ".psd" && ext != ".Psd")
                {
                    throw new MiracleException("Geçersiz Dosya Uzantısı.", this.ToString() + ".path.ext != tif (path=" + path+")");
                }


                if (!File.Exists(path))
                {
                    throw new MiracleException("Dosya yolu geçersiz.", "Invalid path = " + path);
                }

                // The stream is kept in _sr for ReadLine; the local alias only shortens the header
                // parsing.
                _sr = new FileStream(path, FileMode.Open, FileAccess.Read);
                Stream sr = _sr;

                // All header integers are big-endian and are read through Read16 and Read32.
                UInt32 Signature = Read32(sr);
                if (Signature != 0x38425053)
                {

                    throw new MiracleException("Not .PSD format");
                }

                if (Read16(sr) != 1)
                {
                    throw new MiracleException("Invalid version!");
                }

                // Skips the six bytes that follow the version; their values are not used.
                Read32(sr);
                Read16(sr);
                // The 16-bit channel count is narrowed to a byte before the 1 to 64 range check.
                Byte channelCount = (Byte)Read16(sr);


                if (channelCount < 1 || channelCount > 64)
                {
                    throw new MiracleException("Invalid channel count! (" + channelCount.ToString() + ")");
                }

                // Height comes before width in this header.
                _height = Read32(sr);
                _width = Read32(sr);

                if (_width < 1 || _width > 200000 || _height < 1 || _height > 200000)
                {
                    throw new MiracleException("Image does not define its width or height");
                }

                // Bits per channel; a value of 1 marks a one-bit source for the bitmap and
                // grayscale modes below.
                Byte bpp = (Byte)Read16(sr);

                if (bpp < 1 || bpp > 64)
                {
                    throw new MiracleException("ChannelDepth > " + (ushort)64 + ".");
                }

                Int32 intPhotometric = Read16(sr);
                FileImageReader.PixelDescription.MirPixelFormat photometric;
                _minIsWhite = false;
                // Maps the colour-mode code to a MirPixelFormat and decides whether sample values
                // must be inverted on read; RGB accepts exactly three channels.
                switch (intPhotometric)
                {
                    case 0:
                        photometric = FileImageReader.PixelDescription.MirPixelFormat.Bitmap;
                        _isSourceBitmap = (bpp == 1) ? true : false;
                        _minIsWhite = true;
                        break;
                    case 1:
                        photometric = FileImageReader.PixelDescription.MirPixelFormat.GrayScale;
                        _isSourceBitmap = (bpp == 1) ? true : false;
                        _minIsWhite = false;
                        break;
                    case 3:

                        photometric = FileImageReader.PixelDescription.MirPixelFormat.Rgb;
                        if (channelCount != 3)
                        {
                            throw new MiracleException("Unsapported Pixel Format! (Alpha channels)", "PixelFormat = " + intPhotometric.ToString());
                        }
                        break;
                    case 2:
                        photometric = FileImageReader.PixelDescription.MirPixelFormat.Indexed;
                        break;
                    case 9:
                        photometric = FileImageReader.PixelDescription.MirPixelFormat.Lab;
                        break;
                    case 4:
                    case 7:

                        // _minIsWhite was set false above, so this makes it true and ReadLine
                        // inverts CMYK samples. The channel count then picks the Cmyk variant: 5
                        // channels gives Cmyk5, and any count outside 4 to 12 is rejected.
                        _minIsWhite = !_minIsWhite;

                        switch (channelCount)
                        {
                            case 4:
                                photometric = FileImageReader.PixelDescription.MirPixelFormat.Cmyk;
                                break;

                            case 5:
                                photometric = FileImageReader.PixelDescription.MirPixelFormat.Cmyk5;
                                break;
                            case 6:
                                photometric = FileImageReader.PixelDescription.MirPixelFormat.Cmyk6;
                                break;
                            case 7:
                                photometric = FileImageReader.PixelDescription.MirPixelFormat.Cmyk7;
                                break;
                            case 8:
                                photometric = FileImageReader.PixelDescription.MirPixelFormat.Cmyk8;
                                break;
                            case 9:
                                photometric = FileImageReader.PixelDescription.MirPixelFormat.Cmyk9;
                                break;
                            case 10:
                                photometric = FileImageReader.PixelDescription.MirPixelFormat.Cmyk10;
                                break;
                            case 11:
                                photometric = FileImageReader.PixelDescription.MirPixelFormat.Cmyk11;
                                break;
                            case 12:
                                photometric = FileImageReader.PixelDescription.MirPixelFormat.Cmyk12;
                                break;
                            default:
                                throw new MiracleException("Unsapported Pixel Format! (Alpha channels)", "PixelFormat = " + intPhotometric.ToString());

                        }
                        break;

                    default:
                        throw new MiracleException("Unsapported Pixel Format", "PixelFormat = " + intPhotometric.ToString());
                }




                // Skips a length-prefixed section whose content is not used; a zero length means
                // there is nothing to skip.
                UInt32 ciehResourceLength = Read32(sr);
                if (ciehResourceLength != 0)
                {
                    sr.Seek(ciehResourceLength, SeekOrigin.Current);
                }

                // The resources are scanned for resolution, then the stream is repositioned from
                // the section start, so the next field is found even when ScanForResolution
                // returns before reaching the end of the section.
                Int32 imageResourcesLength = (Int32)Read32(sr);
                if (imageResourcesLength != 0)
                {
                    long resourcesStart = sr.Position;
                    _resolution = ScanForResolution(sr, imageResourcesLength);
                    sr.Seek(resourcesStart + imageResourcesLength, SeekOrigin.Begin);
                }

                // Another length-prefixed section that is skipped whole.
                UInt32 miscellaneousStuffLength = Read32(sr);
                if (miscellaneousStuffLength != 0)
                {

                    sr.Seek(miscellaneousStuffLength, SeekOrigin.Current);
                }

                // 0 means raw planar data and 1 means compressed rows; any larger code throws.
                Int32 compression = Read16(sr);
                if (compression > 1)
                {
                    throw new MiracleException("Unknown compression type.");
                }
                if (compression == 1)
                {
                    _compression = 1;
                }

                _dataPosition = sr.Position;


                // One-bit sources are sized as if they had 8 bits per channel.
                Byte chDepth = (_isSourceBitmap) ? (Byte)8 : bpp;




                // Both row buffers get channelCount * chDepth * width bytes; 3 channels of 8 bits
                // at width 1000 gives 24000 bytes each.
                _lineBuffer = new Byte[channelCount * chDepth * _width];
                _tempBuf = new Byte[channelCount * chDepth * _width];
                // The pixel description keeps the original bpp even when chDepth was raised to 8.
                this._pixelDescription = new PixelDescription(photometric, channelCount, bpp, null);
                Size frameSize = new Size((int)_width, (int)_height);




                // Nothing has been read since the compression field, so this is the same offset
                // that was stored above.
                _dataPosition = sr.Position;

                this._chPoss = new long[channelCount];
                if (_compression == 1)
                {
                    // For compressed data the row-size table comes first, with one 16-bit count
                    // per row of each channel in channel-major order, and the channel data follows
                    // it back to back.
                    long totalRowSizesByteCount = 0;
                    _rowSizes = new ushort[PixelDesc.ChannelCount, _height];
                    for (int i = 0; i < PixelDesc.ChannelCount; i++)
                    {
                        for (int j = 0; j < (int)_height; j++)
                        {
                            _rowSizes[i, j] = (ushort)Read16(sr);
                        }
                    }

                    // Channel 0 begins right after the table, which is ChannelCount * height * 2
                    // bytes long. Each later channel begins after the sum of the previous
                    // channel's row sizes: with 3 channels and height 2 the table is 12 bytes, and
                    // if channel 0's rows are 10 and 12 bytes, channel 1 starts at _dataPosition +
                    // 12 + 22.
                    long prevChPos = _dataPosition + PixelDesc.ChannelCount * _height * 2;

                    _chPoss[0] = prevChPos;
                    // The last channel's total is never needed, so the loop stops one channel
                    // short.
                    for (int i = 0; i < PixelDesc.ChannelCount - 1; i++)
                    {
                        totalRowSizesByteCount = 0;
                        for (int j = 0; j < _height; j++)
                        {
                            int chCompDataLen = _rowSizes[i, j];

                            totalRowSizesByteCount += chCompDataLen;
                        }
                        prevChPos += totalRowSizesByteCount;
                        _chPoss[i + 1] = prevChPos;

                    }

                }
                else
                {
                    // Raw planes are equal-sized: width * height * bytes per sample, where bytes
                    // per sample is PixelsStride / ChannelCount. With width 100, height 50 and one
                    // byte per sample, channel 2 starts at _dataPosition + 10000.
                    for (int i = 0; i < PixelDesc.ChannelCount; i++)
                    {
                        _chPoss[i] = _dataPosition + i * (_width) * (_height) * (PixelDesc.PixelsStride / PixelDesc.ChannelCount);
                    }
                }
                AlertLog();

                // Set last, so a throw anywhere above leaves the reader unopened and ReadLine
                // refuses to run.
                this._opened = true;

        }
        #endregion
        #region private met

        /// <summary>
        /// Reads a big-endian 16-bit value: the bytes 0x01 and 0x02 give 0x0102, which is 258.
        /// </summary>
        private int Read16(Stream sr)
        {

            int ret;

            ret = sr.ReadByte();
            int b = sr.ReadByte();
            ret = b + (ret << 8);

            return ret;
        }

        /// <summary>
        /// Reads a big-endian 32-bit value by shifting in one byte at a time, most significant byte
        /// first.
        /// </summary>
        private uint Read32(Stream sr)
        {

            uint ret;

            ret = (uint)sr.ReadByte();
            uint b;
            b = (uint)sr.ReadByte();
            ret = b + (ret << 8);

            b = (uint)sr.ReadByte();
            ret = b + (ret << 8);

            b = (uint)sr.ReadByte();
            ret = b + (ret << 8);

            return ret;
        }

        /// <summary>
        /// Walks the image-resource blocks, covering at most byteCount bytes, and returns the
        /// resolution from the block with id 0x3ED, or 72 by 72 when no such block is found.
        /// </summary>
        private SizeF ScanForResolution(Stream sr, int byteCount)
        {
            SizeF Resolution = new SizeF(72.0f, 72.0f);



            while (byteCount != 0)
            {
                // Every block must start with the same 4-byte signature, or the file is rejected.
                uint Type = Read32(sr);
                if (Type != 0x3842494d)
                {
                    throw new MiracleException("PSDRead: image resource block has unknown signature.");
                }

                int Id = Read16(sr);

                // ORing the name length with 1 makes it odd, so the length byte plus the name
                // always spans an even number of bytes: a length of 0 skips 1 byte, and a length
                // of 4 skips 5.
                int NameStringLength = sr.ReadByte() | 0x1;
                sr.Seek(NameStringLength, SeekOrigin.Current);

                // Data lengths are rounded up to even in the same way, so 13 becomes 14.
                uint DataLength = Read32(sr);
                if ((DataLength & 0x1) == 0x1)
                {
                    DataLength++;
                }
                // 11 counts the signature (4), the id (2), the length byte (1) and the data-length
                // field (4); the skipped name bytes are added on top.
                byteCount -= 11 + NameStringLength;
                if (Id == 0x3ED)
                {

                    // The block's data is read as a 32-bit value, two 16-bit fields, another
                    // 32-bit value and two more 16-bit fields, 16 bytes in all; only the two
                    // 32-bit values are kept.
                    uint ResUnit = Read32(sr);



                    Read16(sr);
                    Read16(sr);
                    uint DummyUnit = Read32(sr);
                    Read16(sr);
                    Read16(sr);
                    byteCount -= (int)DataLength;
                    // Any data left after those 16 bytes is skipped, so the stream ends at the end
                    // of the block.
                    DataLength -= 16;
                    if (DataLength > 0)
                    {
                        sr.Seek(DataLength, SeekOrigin.Current);

                    }

                    // The kept values are divided by 65536, so a raw 0x00480000 yields 72.0.
                    Resolution.Width = ResUnit / 65536f;
                    Resolution.Height = DummyUnit / 65536f;
                    // Returns on the first match; Open seeks past the whole section afterwards, so
                    // the blocks left unread do not matter.
                    return Resolution;
                }
                else
                {
                    // Every other block is skipped whole, data included.
                    sr.Seek(DataLength, SeekOrigin.Current);
                    byteCount -= (int)DataLength;
                }
            }
            return Resolution;
        }
        #endregion
        /// <summary>
        /// Returns the next row in order, converting that row's planar channel data into
        /// interleaved pixels at p; a row cannot be picked, and asking for one past the last row
        /// throws.
        /// </summary>
        unsafe public override void ReadLine(byte* p)
        {


            if (!this._opened)
            {
                throw new MiracleException("Dosya okunamıyor", "ReadLinde() _opened = false.");
            }
            if (_lineBuffer == null)
            {
                throw new MiracleException("Dosya okunamıyor", "ReadLinde() _opened = false.");
            }

            // The counter advances before the range check, so the call after the last row throws,
            // and so does every call after that.
            _lastReadedLineNo++;

            if (_lastReadedLineNo >= _height)
            {
                throw new MiracleException("Internal error!", "ReadLine istenen line, height tan büyük!");
            }

            // Recreated only if the buffer was released, since Open normally allocates it.
            if (_tempBuf == null)
            {
                _tempBuf = new byte[PixelDesc.ChannelCount * PixelDesc.ChannelDepth * _width];
            }
            int bcBytesPerCh = MiracleUtility.WidthBytes(PixelDesc.ChannelDepth * PixelDesc.ChannelCount);

            uint bcBytesTotal = PixelDesc.PixelsStride * _width ;

            if (_compression == 0)
            {

                // Raw data is planar: each channel's row is read from that channel's own plane.
                int rowBytes = (int)bcBytesTotal / PixelDesc.ChannelCount;
                for (int i = 0; i < PixelDesc.ChannelCount; i++)
                {
                    _sr.Seek(_chPoss[i], SeekOrigin.Begin);
                    // Reads this channel's row into its own slice of _tempBuf, then saves the new
                    // position so the next call resumes there for the same channel.
                    int readbyteCount = _sr.Read(_tempBuf, i * rowBytes, rowBytes);
                    _chPoss[i] = _sr.Position;
                    if (readbyteCount != rowBytes)
                        throw new MiracleException("Read error!", "Okunan byte sayısı beklenen değerde değil!");
                }
                // Inversion runs on the planar data for all channels at once, before
                // ChannelAlignToPixelAlign interleaves them into p.
                fixed (byte* pTemp = _tempBuf)
                {
                    if (_minIsWhite == true)
                        MiracleUtility.Invert255(pTemp, (int)bcBytesTotal);
                    MiracleUtility.ChannelAlignToPixelAlign(p, pTemp, (ushort)bcBytesPerCh, PixelDesc.ChannelCount, _width);

                }
                return;
            }

            // Compressed path: for each channel, seek to that channel's cursor, decompress one row
            // of width samples from the byte count recorded in _rowSizes for this row, and write
            // it into the channel's slice of _tempBuf.
            for (int i = 0; i < PixelDesc.ChannelCount; i++)
            {
                // Checks that the seek landed exactly on the stored offset.
                if (_sr.Seek(_chPoss[i], SeekOrigin.Begin) != _chPoss[i])
                {
                    throw new MiracleException("Internal error!", "sr chPos a seek edilemedi!");
                }


                MiracleUtility.DecompressData(_tempBuf, (int)_width * i * (PixelDesc.PixelsStride / PixelDesc.ChannelCount),
                    (int)_width, _sr, _rowSizes[i, _lastReadedLineNo]);


                // Saving the position after decompression lets channels be read together row by
                // row, even though each channel's data lies after the previous one in the file.
                _chPoss[i] = _sr.Position;

            }

            // Same inversion and interleaving as the raw path; here the inverted length is width *
            // PixelsStride.
            fixed (byte* pTemp = _tempBuf)
            {
                if (_minIsWhite == true)
                {
                    MiracleUtility.Invert255(pTemp, (int)_width * PixelDesc.PixelsStride);
                }
                MiracleUtility.ChannelAlignToPixelAlign(p, pTemp, (ushort)bcBytesPerCh, PixelDesc.ChannelCount, _width);
            }
        }
    }


    /// <summary>
    /// Declares the same base class and interfaces as the PSD reader but adds nothing except an
    /// empty constructor, so all of its behaviour is FileImageReader's.
    /// </summary>
    class FilePSDReaderCCC : FileImageReader, IDisposable, IMSequentialLineReadable
    {
        public FilePSDReaderCCC()
        {
        }



    }

    /// <summary>
    /// Reads TIFF files through LibTiff.Net, maps the tags it reads to a PixelDescription, and
    /// returns rows either in sequence or by row number.
    /// </summary>
    public class FileTiffReader : FileImageReader, IDisposable, IMSequentialLineReadable
    {
        /// <summary>
        /// Handle opened by Open and closed by Dispose; null while no file is open.
        /// </summary>
        private BitMiracle.LibTiff.Classic.Tiff _tiff;
        /// <summary>
        /// Planar configuration read from the file; it decides whether a row is read as one
        /// interleaved scanline or as one scanline per channel.
        /// </summary>
        private BitMiracle.LibTiff.Classic.PlanarConfig _ttSaperated;

        #region Constructor/Destructor
        public FileTiffReader()
        {

        }

        /// <summary>
        /// The finalizer reaches Dispose through Close, which returns at once if no file is open.
        /// </summary>
        ~FileTiffReader()
        {
            this.Close();
        }
        #endregion

        #region  IFileImageReader metotları




        /// <summary>
        /// Validates the file and reads its tags in order; everything after the handle is opened
        /// runs inside a try, so any failure closes the handle again before rethrowing.
        /// </summary>
        public override void Open(String path)
        {
                if (this._opened)
                {
                    throw new MiracleException("Dosya halihazırde açık", this.ToString() + ".Open()");
                }

                this.AddLog("Opening file - path = " + path);
                this._path = path;

                String ext = Path.GetExtension(path);
                // Only these four spellings are accepted; ".Tif", for example, is rejected.
                if (ext != ".tiff" && ext != ".tif" && ext != ".TIF" && ext != ".TIFF")
                {
                    throw new MiracleException("Geçersiz Dosya Uzantısı.", this.ToString() + ".path.ext != tif (path=" + path + ")");
                }


                if (!File.Exists(path))
                {
                    throw new MiracleException("Dosya yolu geçersiz.", "Invalid path = " + path);
                }


                // Tiff.Open returns null instead of throwing when it cannot open the file, which
                // is why the check below is needed.
                _tiff = BitMiracle.LibTiff.Classic.Tiff.Open(path, "r");

                if (_tiff == null)
                {
                    throw new MiracleException("Dosya okunamıyor.", this.ToString() + " .TIFFOpen() returned NULL");
                }
                #region Try
                try
                {

                    BitMiracle.LibTiff.Classic.FieldValue[] val;

                    val = _tiff.GetField(BitMiracle.LibTiff.Classic.TiffTag.IMAGEWIDTH);
                    _width = val[0].ToUInt();

                    val = _tiff.GetField(BitMiracle.LibTiff.Classic.TiffTag.IMAGELENGTH);
                    _height = val[0].ToUInt();

                    if (_width < 1 || _width > 200000 || _height < 1 || _height > 200000)
                    {
                        throw new MiracleException("Image does not define its width or height");
                    }


                    // 72 is used for any axis whose resolution tag is missing.
                    this._resolution = new SizeF(72, 72);

                    val = _tiff.GetField(BitMiracle.LibTiff.Classic.TiffTag.XRESOLUTION);
                    if (val != null)
                        this._resolution.Width = val[0].ToFloat();


                    val = _tiff.GetField(BitMiracle.LibTiff.Classic.TiffTag.YRESOLUTION);
                    if (val != null)
                        this._resolution.Height = val[0].ToFloat();

                    // The unit defaults to inches, and a failure reading it is only logged.
                    BitMiracle.LibTiff.Classic.ResUnit ru = BitMiracle.LibTiff.Classic.ResUnit.INCH;
                    try
                    {
                        val = _tiff.GetField(BitMiracle.LibTiff.Classic.TiffTag.RESOLUTIONUNIT);
                        if (val != null)
                            ru = (BitMiracle.LibTiff.Classic.ResUnit)val[0].ToInt();
                    }
                    catch
                    {
                        MiracleObject.AddLog("ResolutionUnit değeri alınamadı!");
                    }

                    // Converts a per-centimetre resolution to per-inch: 100 per cm becomes 254.
                    if (ru == BitMiracle.LibTiff.Classic.ResUnit.CENTIMETER)
                    {
                        _resolution = new SizeF((float)(this._resolution.Width * 2.54), (float)(this._resolution.Height * 2.54));
                    }

                    val = _tiff.GetField(BitMiracle.LibTiff.Classic.TiffTag.SAMPLESPERPIXEL);
                    Byte channelCount = val[0].ToByte();
                    if (channelCount < 1 || channelCount > 64)
                    {
                        throw new MiracleException("ChannelCount > " + (ushort)64 + ".");
                    }
                    val = _tiff.GetField(BitMiracle.LibTiff.Classic.TiffTag.BITSPERSAMPLE);
                    Byte channelDepth = val[0].ToByte();
                    if (channelDepth < 1 || channelDepth > 64)
                    {
                        throw new MiracleException("ChannelDepth > " + (ushort)64 + ".");
                    }

                    try
                    {
                        // The names stay null when the INKNAMES tag is missing, and any error
                        // while reading them is ignored so it cannot stop Open.
                        _channelNames = new string[channelCount];
                        val = _tiff.GetField(BitMiracle.LibTiff.Classic.TiffTag.INKNAMES);
                        if (val != null)
                        {
                            for (int i = 0; i < channelCount; i++)
                            {
                                _channelNames[i] = val[i].ToString();
                            }
                        }
                    }
                    catch (Exception)
                    {

                    }
                    // Set true here; only the grayscale case turns it off, so every other accepted
                    // mode leaves it true.
                    _minIsWhite = true;
                    val = _tiff.GetField(BitMiracle.LibTiff.Classic.TiffTag.PHOTOMETRIC);
                   
                    int intPhotometric = val[0].ToInt();
                    FileImageReader.PixelDescription.MirPixelFormat photometric;
                    // Switches on the standard TIFF photometric codes: 0 and 1 are the two
                    // grayscale polarities, 2 is RGB, 3 is palette, 5 is separated and 8 is
                    // CIELab. For separated data the channel count picks the Cmyk variant, as in
                    // the PSD reader.
                    switch (intPhotometric)
                    {
                        case 0:
                            photometric = FileImageReader.PixelDescription.MirPixelFormat.Bitmap;
                            _isSourceBitmap = (channelDepth == 1) ? true : false;
                            _minIsWhite = true;
                            break;
                        case 1:
                            photometric = FileImageReader.PixelDescription.MirPixelFormat.GrayScale;
                            _isSourceBitmap = (channelDepth == 1) ? true : false;
                            _minIsWhite = false;
                            break;
                        case 2:

                            photometric = FileImageReader.PixelDescription.MirPixelFormat.Rgb;
                            if (channelCount != 3)
                            {
                                throw new MiracleException("Unsapported Pixel Format! (Alpha channels)", "PixelFormat = " + intPhotometric.ToString());
                            }
                            break;
                        case 3:
                            photometric = FileImageReader.PixelDescription.MirPixelFormat.Indexed;
                            break;
                        case 8:
                            photometric = FileImageReader.PixelDescription.MirPixelFormat.Lab;
                            break;
                        case 5:

                            switch (channelCount)
                            {
                                case 4:
                                    photometric = FileImageReader.PixelDescription.MirPixelFormat.Cmyk;
                                    break;

                                case 5:
                                    photometric = FileImageReader.PixelDescription.MirPixelFormat.Cmyk5;
                                    break;
                                case 6:
                                    photometric = FileImageReader.PixelDescription.MirPixelFormat.Cmyk6;
                                    break;
                                case 7:
                                    photometric = FileImageReader.PixelDescription.MirPixelFormat.Cmyk7;
                                    break;
                                case 8:
                                    photometric = FileImageReader.PixelDescription.MirPixelFormat.Cmyk8;
                                    break;
                                case 9:
                                    photometric = FileImageReader.PixelDescription.MirPixelFormat.Cmyk9;
                                    break;
                                case 10:
                                    photometric = FileImageReader.PixelDescription.MirPixelFormat.Cmyk10;
                                    break;
                                case 11:
                                    photometric = FileImageReader.PixelDescription.MirPixelFormat.Cmyk11;
                                    break;
                                case 12:
                                    photometric = FileImageReader.PixelDescription.MirPixelFormat.Cmyk12;
                                    break;
                                default:
                                    throw new MiracleException("Unsapported Pixel Format! (Alpha channels)", "PixelFormat = " + intPhotometric.ToString());

                            }
                            break;
                        
                        default:
                            throw new MiracleException("Unsapported Pixel Format", "PixelFormat = " + intPhotometric.ToString());
                    }

                    // Lab, like RGB, must have exactly three channels.
                    if (photometric == FileImageReader.PixelDescription.MirPixelFormat.Rgb || 
                        photometric == FileImageReader.PixelDescription.MirPixelFormat.Lab)
                    {
                        if (channelCount != 3)
                        {
                            throw new MiracleException("Does not support alpha channels!");
                        }
                    }

                    val = _tiff.GetField(BitMiracle.LibTiff.Classic.TiffTag.PLANARCONFIG);
                    _ttSaperated = (BitMiracle.LibTiff.Classic.PlanarConfig)val[0].ToInt();

                    #endregion
                    // Same buffer sizing as the PSD reader: one-bit sources count as 8 bits.
                    Byte chDepth = (_isSourceBitmap) ? (Byte)8 : channelDepth;




                    _lineBuffer = new Byte[channelCount * chDepth * _width];
                    _tempBuf = new Byte[channelCount * chDepth * _width];
                    this._pixelDescription = new PixelDescription(photometric, channelCount, channelDepth, null);
                    Size frameSize = new Size((int)_width, (int)_height);


                    AlertLog();

                    // The reader is marked open only after every tag has been read and the buffers
                    // allocated.
                    this._opened = true;
                }
                catch (Exception ex)
                {
                    // Close errors are ignored so that the original exception is the one rethrown,
                    // and the handle is nulled.
                    try
                    {
                        _tiff.Close();

                    }
                    catch
                    {

                    }
                    _tiff = null;
                    throw ex;
                }

        }

        public override void Close()
        {
            this.Dispose();
        }

        /// <summary>
        /// Closes the Tiff handle only while a file is open; errors from Tiff.Close are swallowed
        /// inside, and the finally block resets _opened and disposes the base.
        /// </summary>
        public override void Dispose()
        {
                lock (this)
                {
                    if (!this._opened)
                    {
                        return;
                    }
                    try
                    {
                        try
                        {
                            if (_tiff != null)
                            {
                                this._tiff.Close();
                            }
                        }
                        catch { }
                        _tiff = null;
                    }
                    catch
                    {
                        try
                        {
                            this.AddLog("TIFFClose() error.");
                        }
                        catch (Exception)
                        {
                            this._opened = false;
                            base.Dispose();
                            throw;
                        }
                    }
                    finally
                    {
                        this._opened = false;
                        base.Dispose();
                    }
                }
        }
        #endregion
        #region Private/protected met

        /// <summary>
        /// Swaps the first and third byte of each pixel, treating a pixel as ChannelCount bytes, so
        /// B,G,R becomes R,G,B; it throws unless the format is RGB.
        /// </summary>
        unsafe private void SwapRedBlue(byte* p)
        {

            if (this._pixelDescription.MirPxFormat != FileImageReader.PixelDescription.MirPixelFormat.Rgb)
            {
                throw new MiracleException("Geçersiz işlem", "SwapRedBlue() pxformat != rgb");
            }
            for (int i = 0; i < _width; i++)
            {
                byte r = *(p + PixelDesc.ChannelCount * i + 2);
                *(p + PixelDesc.ChannelCount * i + 2) = *(p + PixelDesc.ChannelCount * i + 0);
                *(p + PixelDesc.ChannelCount * i + 0) = r;
            }
        }

        unsafe private void SwapCMYK(byte* p)
        {
            if (this._pixelDescription.MirPxFormat != FileImageReader.PixelDescription.MirPixelFormat.Cmyk)
            {
                throw new MiracleException("Geçersiz işlem", "SwapCMYK() pxformat != cmyk");
            }
            for (int i = 0; i < _width; i++)
            {

            }
        }

        /// <summary>
        /// Subtracts 128 from the second and third byte of every three-byte group (the a and b
        /// samples) and leaves the first (L) unchanged. Byte arithmetic wraps, so 200 becomes 72
        /// and 100 becomes 228.
        /// </summary>
        unsafe private void Lab_A_B_128(byte* p, int len)
        {

            for (int i = 0; i < len; i++)
            {
                if (i % 3 != 0)
                {
                    *p -= 128;
                }
                p++;
            }


        }
        #endregion

        /// <summary>
        /// Fills _lineBuffer with the given row in byte-aligned layout, reading either one
        /// interleaved scanline or one scanline per channel depending on _ttSaperated; it does not
        /// write to the caller's buffer.
        /// </summary>
        unsafe private void ReadLineComposite(uint line)
        {
            if (!this._opened)
            {
                throw new MiracleException("Dosya okunamıyor", "ReadLinde() _opened = false.");
            }
            if (_lineBuffer == null)
            {
                throw new MiracleException("Dosya okunamıyor", "ReadLinde() _opened = false.");
            }

            // Row numbers greater than _height throw; otherwise line is passed unchanged to
            // ReadScanline.
            if (line > this._height)
            {
                throw new MiracleException("Dosya okunamıyor." , "ReadLine()- lineno > _height. (lineno=" + line.ToString() +  
                    "_height=" + _height.ToString());
            }


            if (_tempBuf == null)
            {
                _tempBuf = new byte[PixelDesc.ChannelCount * PixelDesc.ChannelDepth * _width];
            }

            // The value WidthBytes returns for the bits of one pixel, passed on to the alignment
            // helpers.
            int bcBytesPerCh = MiracleUtility.WidthBytes(PixelDesc.ChannelDepth *PixelDesc.ChannelCount);


            fixed (byte* p = _lineBuffer, pTemp = _tempBuf)
            {

                // Contiguous layout: a single ReadScanline call with sample plane 0 returns all
                // channels of the row.
                if (_ttSaperated != BitMiracle.LibTiff.Classic.PlanarConfig.SEPARATE)
                {
                    // One-bit rows are read into _lineBuffer and expanded by ConverttoGray into
                    // _tempBuf, so both branches leave the row in _tempBuf.
                    if (this._isSourceBitmap)
                    {
                        _tiff.ReadScanline(_lineBuffer, (int)line, (short)0);

                        MiracleUtility.ConverttoGray(pTemp, p, (uint)_width);
                    }
                    else
                    {
                        _tiff.ReadScanline(_tempBuf, (int)line, (short)0);
                    }

                    // _lineBuffer is cleared and then refilled from _tempBuf by
                    // PixelAlignToByteAlign, which is why the bitmap branch can use it as scratch
                    // space.
                    MiracleUtility.MemSet(p, (byte)0, (int)(_width * bcBytesPerCh));
                    MiracleUtility.PixelAlignToByteAlign(p, pTemp, PixelDesc.ChannelCount * PixelDesc.ChannelDepth, (uint)_width);
                }
                else
                {
                    // Separate layout: each channel is its own sample plane, read with plane index
                    // i and merged into _lineBuffer at channel slot i by AddChannelToByteAlign.
                    // Any exception in this loop is caught and dropped, and the method returns
                    // with _lineBuffer filled as far as the loop got.
                    try
                    {
                        for (int i = 0; i < _pixelDescription.ChannelCount; i++)
                        {
                            if (this._isSourceBitmap)
                            {
                                _tiff.ReadScanline(_lineBuffer, (int)line, (short)i);
                                MiracleUtility.ConverttoGray(pTemp, p, (uint)_width);
                                MiracleUtility.AddChannelToByteAlign(p, pTemp, (ushort)bcBytesPerCh, (ushort)i, PixelDesc.ChannelDepth, _width);
                            }
                            else
                            {
                                _tiff.ReadScanline(_tempBuf, (int)line, (short)i);
                                MiracleUtility.AddChannelToByteAlign(p, pTemp, (ushort)bcBytesPerCh, (ushort)i, PixelDesc.ChannelDepth, _width);
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Reads the row after _lastLineNo, which is pre-incremented, then copies its bytes from
        /// _lineBuffer to p; for Lab data the a and b bytes are shifted by 128 in the caller's copy
        /// only.
        /// </summary>
        public override unsafe void ReadLine(byte* p)
        {
            ReadLineComposite(++_lastLineNo);

            int eqBCByteCount;


            // The byte count is WidthBytes of the whole row's bits, ChannelCount * ChannelDepth *
            // width, and it bounds both the copy and the Lab shift.
            eqBCByteCount = MiracleUtility.WidthBytes((int)(_pixelDescription.ChannelCount * PixelDesc.ChannelDepth * _width));


            fixed (byte* pLine = _lineBuffer)
            {
                MiracleUtility.MemCpy(p, pLine, eqBCByteCount);
            }
            if (_pixelDescription.MirPxFormat == FileImageReader.PixelDescription.MirPixelFormat.Lab)
            {
                Lab_A_B_128(p, eqBCByteCount);
            }
        }

        /// <summary>
        /// Works like the sequential ReadLine, but for the row the caller names, and it leaves
        /// _lastLineNo unchanged, so mixing it with sequential reads does not change where they
        /// continue.
        /// </summary>
        public override unsafe void ReadLine(byte* p, uint lineno)
        {
            ReadLineComposite(lineno);

            int eqBCByteCount;


            eqBCByteCount = MiracleUtility.WidthBytes((int)(_pixelDescription.ChannelCount * PixelDesc.ChannelDepth * _width));


            fixed (byte* pLine = _lineBuffer)
            {
                MiracleUtility.MemCpy(p, pLine, eqBCByteCount);
            }

            if (_pixelDescription.MirPxFormat == FileImageReader.PixelDescription.MirPixelFormat.Lab)
            {
                Lab_A_B_128(p, eqBCByteCount);
            }
        }
    }
}
