using ColorBase;
using ControlBase;
using Devcorp.Controls.Design;
using Hit.LCMS;
using LanmeNia;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace GarroDex
{
    [Serializable]
    public partial class Dtp70Pyramid : MDataPyramid, IMScaledLineReadable, IMLineReadable, IDisposable
    {
        public static char splitterC = '\t';
        public static string splitterS = "\t";
        private Size _szPx = Size.Empty;
        private FileImageReader.PixelDescription _pxDesc;
        public Dtp70Pyramid()
        {
        }
        /// <summary>
        /// Builds a one-column hue strip from a file of 360 hexadecimal RRGGBB lines. Each hue row
        /// is followed by a white row, which gives 720 rows laid out 30 cells per row.
        /// </summary>
        public virtual void CreateRGB(string pathHSV360_RGBs, Size szCellPx)
        {
            String sTempDir = _tempDirPath;
            if (!File.Exists(pathHSV360_RGBs))
            {
                MiracleException exceptionInvalidParam = new MiracleException(string.Concat("Invalid path! (", pathHSV360_RGBs, ")"));
                throw exceptionInvalidParam;
            }
            UInt16 iRowLen = 30;
            List<ForHeader.TreeVal> lstTreeVal = new List<ForHeader.TreeVal>();
            List<ForHeader.TreeVal> chLabs = lstTreeVal;
            // Three reference Labs are placed ahead of the patch data, as for RGB charts in
            // Create, so the channel count matches the three RGB channels.
            chLabs.AddRange(new List<ForHeader.TreeVal>() {
              new ForHeader.TreeVal(50, 70, 60),
              new ForHeader.TreeVal(60, -70, 72),
              new ForHeader.TreeVal(35, 2, -70)
            }
              );
            float fMaxValue = 255;
            int iPxChannelCount = 3;
            int iHeight = 360 * 2;
            float[,] fValues = new float[iHeight, iPxChannelCount];
            FileImageReader.PixelDescription pxDesc = new FileImageReader.PixelDescription(FileImageReader.PixelDescription.MirPixelFormat.Rgb, (byte)iPxChannelCount, 8);
            using (StreamReader sr = new StreamReader(pathHSV360_RGBs))
            {
                string rawData = null;
                int iLineND = 0;
                while ((rawData = sr.ReadLine()) != null)
                {
                    // Blank lines are skipped and do not use up a hue index.
                    if (rawData == "\n" || rawData == "") continue;
                    try
                    {
                        // More than 360 non-blank lines is an error, because the value array has
                        // room for only 360 hue and white row pairs.
                        if (iLineND >= 360) throw new Exception("Hue > 360 !...");
                        // Each line is parsed as a hexadecimal integer; for example, FF8000 gives
                        // R = 255, G = 128, B = 0.
                        int i = int.Parse(rawData, NumberStyles.HexNumber);
                        fValues[iLineND * 2, 0] = (i & 0xff0000) >> 16;
                        fValues[iLineND * 2, 1] = (i & 0x00ff00) >> 8;
                        fValues[iLineND * 2, 2] = (i & 0x0000ff);
                        // The separating row is set to the maximum value 255, which scales to
                        // white in Create.
                        fValues[iLineND * 2 + 1, 0] = 255;
                        fValues[iLineND * 2 + 1, 1] = 255;
                        fValues[iLineND * 2 + 1, 2] = 255;

                        iLineND++;
                    }
                    catch (Exception exc)
                    {
                        MiracleObject.AddLog(exc.Message);
                        throw exc;
                    }
                }
            }
            // Width is 30 cells and height is 720 * cellHeight / 30, which is 24 cell heights.
            Create(lstTreeVal, pxDesc, fValues, (ushort)fMaxValue, iRowLen, new Size(iRowLen * szCellPx.Width, (iHeight * szCellPx.Height / iRowLen)));
        }
        /// <summary>
        /// Converts an array of Lab values to 8-bit sRGB through LittleCMS and returns three bytes
        /// per entry. A null array throws.
        /// </summary>
        public static unsafe byte[] TreeValLabToRGB(ForHeader.TreeVal[] tvs)
        {
            if (tvs == null) throw new Exception("param == null");
            byte[] arLabs = new byte[tvs.Length * 3];
            for (int i = 0; i < tvs.Length; i++)
            {
                // L from 0 to 100 is scaled to 0 to 255; for example, L = 50 gives 127 after
                // truncation. L above 100 or below 0 wraps in the byte cast.
                arLabs[i * 3] = (byte)(tvs[i].x * 2.55f);
                int val = (int)tvs[i].y;
                // The 8-bit Lab encoding holds a and b only from -128 to 127, so out-of-range
                // values are clamped before the offset is added.
                if (val < -128) val = -128;
                if (val > 127) val = 127;
                sbyte sb = (sbyte)val;
                byte b = (byte)sb;
                // Adds 128 to move the signed range into 0 to 255; for example, a = -70 is stored
                // as 58 and b = 72 as 200.
                b = (byte)(sb + 128);
                arLabs[i * 3 + 1] = b;
                val = (int)tvs[i].z;
                if (val < -128) val = -128;
                if (val > 127) val = 127;
                sb = (sbyte)val;
                b = (byte)sb;
                b = (byte)(sb + 128);
                arLabs[i * 3 + 2] = b;

            }
            IntPtr pLab = LcmsWrapper.cmsCreateLab2Profile(IntPtr.Zero);
            IntPtr psRGB = LcmsWrapper.cmsCreate_sRGBProfile();
            // Transform from 8-bit Lab to 8-bit sRGB with perceptual intent. The buffers below are
            // pinned so the native call gets stable pointers.
            IntPtr pcmsTransform = LcmsWrapper.cmsCreateTransform(pLab, LcmsWrapper.TYPE_Lab_8, psRGB, LcmsWrapper.TYPE_RGB_8, LcmsWrapper.INTENT_PERCEPTUAL, 0);

            byte[] outBuff = new byte[arLabs.Length];
            fixed (byte* psLab = arLabs)
            fixed (byte* pdRGB = outBuff)
            {
                // The pixel count is the number of Lab entries, and each entry takes three bytes
                // in and three bytes out.
                LcmsWrapper.cmsDoTransform(pcmsTransform, psLab, pdRGB, (uint)(tvs.Length));
            }

            return outBuff;
        }
        public static ForHeader.TreeVal[] GetLabs(String path)
        {
            using (StreamReader sr = new StreamReader(path))
            {
                return GetLabs(sr);
            }
        }
        /// <summary>
        /// Reads the Lab columns from a tab-separated chart: the column index comes from the data
        /// format line, the count from NUMBER_OF_SETS, and the rows from the data block.
        /// </summary>
        public static ForHeader.TreeVal[] GetLabs(StreamReader sr)
        {
            ForHeader.TreeVal[] chLabs = null;
            int iLab = 0;
            int iLabLen = 0;
            string rawData = null;
            while ((rawData = sr.ReadLine()) != null)
            {
                try
                {
                    if (rawData.Contains("LGOROWLENGTH")) continue;
                    if (rawData.Contains("BEGIN_DATA_FORMAT"))
                    {
                        rawData = sr.ReadLine();
                        if (rawData == null) throw new Exception("DataFormat Okunamadı!");
                        // An empty separator array makes Split break on any whitespace, so the
                        // LAB_L column index is found even if a different separator is used.
                        string[] vars = rawData.Split(new char[] { }, StringSplitOptions.RemoveEmptyEntries);
                        // The file must name LAB_L followed by a tab, otherwise it is rejected as
                        // holding no Lab data.
                        if (!rawData.Contains("LAB_L" + splitterS)) throw new Exception("Dosya Lab data içermiyor!");

                        for (int i = 0; i < vars.Length; i++)
                        {
                            if (vars[i] == "LAB_L")
                            {
                                iLab = i;
                                iLabLen = 3;
                                break;
                            }
                        }
                    }
                    else
                        if (rawData.Contains("NUMBER_OF_SETS"))
                        {
                            // The text after the first tab following the keyword is parsed;
                            // int.Parse accepts the leading tab as whitespace. NUMBER_OF_SETS must
                            // come before the data block, or chLabs is still null when rows are
                            // stored.
                            rawData = rawData.Substring(rawData.IndexOf("NUMBER_OF_SETS" + splitterS));
                            rawData = rawData.Substring(rawData.IndexOf(splitterC));
                            chLabs = new ForHeader.TreeVal[int.Parse(rawData)];
                        }
                        else
                            if (rawData.Contains("BEGIN_DATA"))
                            {
                                int iRow = 0;
                                while ((rawData = sr.ReadLine()) != null)
                                {
                                    if (rawData.Contains("END_DATA")) break;
                                    String[] vars = rawData.Split(new char[] { splitterC }, StringSplitOptions.RemoveEmptyEntries);
                                    // The Lab columns must be the last three columns of each row;
                                    // any other column count is rejected.
                                    if (vars.Length != iLab + iLabLen) throw new System.Exception("Değerlerden biri okunamadı!");

                                    // Dots are changed to commas before parsing, so the numbers
                                    // parse only under a culture that uses a comma as its decimal
                                    // separator.
                                    chLabs[iRow++] = new ForHeader.TreeVal(float.Parse(vars[iLab].Replace('.', ',')),
                                        float.Parse(vars[iLab + 1].Replace('.', ',')), float.Parse(vars[iLab + 2].Replace('.', ',')));
                                }
                            }
                            else continue;
                }
                catch (Exception exc)
                {
                    MiracleObject.AddLog(exc.Message);
                    // Exceptions whose message contains "Tamamdir." are logged and reading
                    // continues; all others are logged and rethrown.
                    if (!exc.Message.Contains("Tamamdir."))
                        throw exc;
                }
            }
            return chLabs;
        }
        /// <summary>
        /// Builds the patch image from a chart whose channel data is RGB, CMYK or CLR_n inks. A
        /// file named H360_RGB is routed to CreateRGB instead.
        /// </summary>
        public virtual void FliterLab(String dtp70path, Size szCellPx)
        {
            String sTempDir = _tempDirPath;
            if (!File.Exists(dtp70path))
            {
                MiracleException exceptionInvalidParam = new MiracleException(string.Concat("Invalid path! (", dtp70path, ")"));
                throw exceptionInvalidParam;
            }
            if (Path.GetFileNameWithoutExtension(dtp70path) == "H360_RGB")
            {
                CreateRGB(dtp70path, szCellPx);
                return;
            }
            UInt16 iRowLen = 0;
            List<ForHeader.TreeVal> lstTreeVal = null;
            float fMaxValue = 0;
            int iLenC = 0;
            int iLenR = 0;
            float[,] fValues = null;
            FileImageReader.PixelDescription pxDesc = new FileImageReader.PixelDescription();

            using (StreamReader sr = new StreamReader(dtp70path))
            {
                string rawData = null;

                int iLab = 0;
                while ((rawData = sr.ReadLine()) != null)
                {
                    try
                    {
                        #region

                        {
                            if (rawData.Contains("LGOROWLENGTH"))
                            {
                                // What is left after removing the keyword, tabs and newlines must
                                // be an unsigned 16-bit row length, otherwise parsing throws.
                                rawData = rawData.Replace("LGOROWLENGTH", "");
                                rawData = rawData.Replace(splitterS, "");
                                rawData = rawData.Replace(splitterS, "");
                                rawData = rawData.Replace("\n", "");
                                iRowLen = UInt16.Parse(rawData);
                            }
                            else
                                if (rawData.Contains("LGOMCCHANNEL"))
                                {
                                    float[] arSpect = new float[36];

                                    rawData = rawData.Replace("LGOMCCHANNEL", "");
                                    // Drops the two characters that follow the keyword before
                                    // looking for the sample data.
                                    rawData = rawData.Substring(2);
                                    if (rawData.Contains("InkSample"))
                                    {
                                        int iSpecInx = rawData.IndexOf("InkSample");
                                        if (iSpecInx >= 0)
                                        {
                                            // InkSample holds a bracketed, comma-separated list
                                            // that must contain exactly 36 spectral values; the
                                            // list is converted to Lab and appended as the colour
                                            // of that ink.
                                            rawData = rawData.Substring(rawData.IndexOf("[") + 1);
                                            rawData = rawData.Substring(0, rawData.IndexOf("]"));
                                            String[] arSpectVals = rawData.Split(',');
                                            if (arSpectVals.Length != 36) throw new System.Exception("Spectral değer sayısı 36 değil!");
                                            for (int iInx = 0; iInx < 36; iInx++)
                                            {
                                                arSpectVals[iInx] = arSpectVals[iInx].Replace('.', ',');
                                                arSpect[iInx] = float.Parse(arSpectVals[iInx]);
                                            }
                                            if (lstTreeVal == null) lstTreeVal = new List<ForHeader.TreeVal>();
                                            lstTreeVal.Add(SpectToLab(arSpect));
                                        }
                                    }
                                    else
                                    {
                                        // Without InkSample, the line must carry LabFullToneColor
                                        // with a quoted, tab-separated L, a, b triple; otherwise
                                        // it throws.
                                        int iInxLab = rawData.IndexOf("LabFullToneColor");
                                        if (iInxLab < 0) throw new MiracleException(" bir satır okuma yapılamadı. Kanal sayısı geçersiz olabişlir!");
                                        rawData = rawData.Substring(iInxLab);
                                        iInxLab = rawData.IndexOf('\'');
                                        rawData = rawData.Substring(iInxLab + 1);
                                        rawData = rawData.Substring(0, rawData.IndexOf('\''));
                                        String[] vars = rawData.Split(new string[] { splitterS }, StringSplitOptions.RemoveEmptyEntries);
                                        ForHeader.TreeVal chLab = new ForHeader.TreeVal();
                                        vars[0] = vars[0].Replace('.', ',');
                                        vars[1] = vars[1].Replace('.', ',');
                                        vars[2] = vars[2].Replace('.', ',');
                                        chLab.x = float.Parse(vars[0]);
                                        chLab.y = float.Parse(vars[1]);
                                        chLab.z = float.Parse(vars[2]);
                                        if (lstTreeVal == null) lstTreeVal = new List<ForHeader.TreeVal>();
                                        lstTreeVal.Add(chLab);
                                    }
                                }
                                else
                                    if (rawData.Contains("BEGIN_DATA_FORMAT"))
                                    {
                                        rawData = sr.ReadLine();
                                        if (rawData == null) throw new Exception("DataFormat Okunamadı!");
                                        string[] vars = rawData.Split(new char[] { splitterC }, StringSplitOptions.RemoveEmptyEntries);
                                        // The largest allowed channel value comes from the format
                                        // line: 100 for CLR_1 or CMYK_C columns and 255 for RGB
                                        // columns. It is 0 if neither is present.
                                        if (rawData.Contains("CLR_1" + splitterS) || rawData.Contains("CMYK_C" + splitterS)) fMaxValue = 100f;
                                        else if (rawData.Contains("RGB_" + splitterS)) fMaxValue = 255f;
                                        int iSUBSTRACT = -1;

                                        for (int i = 0; i < vars.Length; i++)
                                        {
                                            // Where the RGB_R and CMYK_C columns start, their
                                            // fixed channel count is taken and the ink Lab list is
                                            // replaced with fixed reference colours, one for each
                                            // channel.
                                            if (vars[i] == "RGB_R")
                                            {
                                                iLab = i;
                                                iLenC = 3;
                                                iSUBSTRACT = 1;
                                                lstTreeVal = new List<ForHeader.TreeVal>();
                                                lstTreeVal.AddRange(new List<ForHeader.TreeVal>() {
                                                new ForHeader.TreeVal(50, 70, 60),
                                                new ForHeader.TreeVal(60, -70, 72),
                                                new ForHeader.TreeVal(35, 2, -70)
                                                  }
                                                  );
                                                break;
                                            }
                                            else
                                                if (vars[i] == "CMYK_C")
                                                {
                                                    iLab = i;
                                                    iLenC = 4;
                                                    iSUBSTRACT = 2;
                                                    lstTreeVal = new List<ForHeader.TreeVal>();
                                                    lstTreeVal.AddRange(new List<ForHeader.TreeVal>() {
                                                new ForHeader.TreeVal(50, -70, -60),
                                                new ForHeader.TreeVal(40, 70, -2),
                                                new ForHeader.TreeVal(80, -2, 90),
                                                new ForHeader.TreeVal(10, 1, 1)
                                                });
                                                    break;
                                                }
                                                else
                                                    if (vars[i].Contains("CLR_1"))
                                                    {
                                                        // CLR_1 marks the first ink column; each later CLR_
                                                        // column adds one channel.
                                                        iLab = i;
                                                        iLenC = 1;
                                                    }
                                                    else
                                                        if (vars[i].Contains("CLR_"))
                                                        {
                                                            iLenC++;
                                                        }
                                        }

                                        // Each channel needs exactly one display Lab; a mismatch
                                        // between the ink count and the number of Lab entries is
                                        // rejected.
                                        if (iLenC != lstTreeVal.Count) throw new Exception("Kanal sayısı geçersiz!");
                                        switch (iSUBSTRACT)
                                        {
                                            case 1:// RGB
                                                pxDesc = new FileImageReader.PixelDescription(FileImageReader.PixelDescription.MirPixelFormat.Rgb, (byte)iLenC, 8);
                                                break;
                                            case 2:
                                                pxDesc = new FileImageReader.PixelDescription(FileImageReader.PixelDescription.MirPixelFormat.Cmyk, (byte)iLenC, 8);
                                                break;
                                            default:
                                                // Charts with n CLR_ inks get their pixel format
                                                // from the LittleCMS type for that channel count.
                                                uint iInx = LcmsWrapper.CmyChannelCountToLcmsType((uint)iLenC, false);
                                                pxDesc = new FileImageReader.PixelDescription(FileImageReader.PixelDescription.FromLcmsType(iInx), (byte)iLenC, 8);
                                                break;
                                        }
                                    }
                                    else
                                        if (rawData.Contains("NUMBER_OF_SETS"))
                                        {
                                            rawData = rawData.Substring(rawData.IndexOf("NUMBER_OF_SETS" + splitterS));
                                            rawData = rawData.Substring(rawData.IndexOf(splitterC));
                                            iLenR = int.Parse(rawData);
                                            fValues = new float[iLenR, iLenC];
                                        }
                                        else
                                            if (rawData.Contains("BEGIN_DATA"))
                                            {
                                                int iRow = 0;
                                                while ((rawData = sr.ReadLine()) != null)
                                                {
                                                    if (rawData.Contains("END_DATA")) break;
                                                    String[] vars = rawData.Split(new char[] { splitterC }, StringSplitOptions.RemoveEmptyEntries);
                                                    // The channel columns must be the last columns of
                                                    // each row.
                                                    if (vars.Length != iLab + iLenC) throw new System.Exception("Değerlerden biri okunamadı!");
                                                    for (int i = iLab; i < iLab + iLenC; i++)
                                                    {
                                                        fValues[iRow, i - iLab] = float.Parse(vars[i].Replace('.', ','));
                                                        // A value above the largest allowed for the format
                                                        // stops reading and reports the row.
                                                        if (fValues[iRow, i - iLab] > fMaxValue) throw new Exception("Yanlış veri okunuyor! ( satır = " + iRow.ToString());
                                                    }
                                                    iRow++;
                                                }
                                            }
                                            else continue;
                        }
                        #endregion
                    }
                    catch (Exception exc)
                    {
                        MiracleObject.AddLog(exc.Message);
                        throw exc;
                    }

                }
            }
            // The image is iRowLen cells wide and iLenR / iRowLen cells high, using integer
            // division.
            Create(lstTreeVal, pxDesc, fValues, (ushort)fMaxValue, iRowLen, new Size(iRowLen * szCellPx.Width, (iLenR * szCellPx.Height / iRowLen)));
        }

        /// <summary>
        /// Reads L, a, b from each tab-separated line, converts each to RGB and HSV, and then runs
        /// a 360-entry Lab buffer through LittleCMS.
        /// </summary>
        public virtual unsafe void txtLabToRGB(String dtp70path, Size szCellPx)
        {
            String sTempDir = _tempDirPath;
            if (!File.Exists(dtp70path))
            {
                MiracleException exceptionInvalidParam = new MiracleException(string.Concat("Invalid path! (", dtp70path, ")"));
                throw exceptionInvalidParam;
            }
            if (Path.GetFileNameWithoutExtension(dtp70path) == "H360_RGB")
            {
                CreateRGB(dtp70path, szCellPx);
                return;
            }
            UInt16 iRowLen = 0;
            List<ForHeader.TreeVal> lstTreeVal = null;
            float fMaxValue = 0;
            int iLenR = 0;
            float[,] fValues = null;
            FileImageReader.PixelDescription pxDesc = new FileImageReader.PixelDescription();
            byte[] arHsv360 = new byte[360 * 3];
            using (StreamReader sr = new StreamReader(dtp70path))
            {
                string rawData = null;
                int iCurrLineND = 0;
                while ((rawData = sr.ReadLine()) != null)
                {
                    try
                    {
                        // All dots become commas first, so values parse only under a comma-decimal
                        // culture. Each line must have at least three columns.
                        rawData = rawData.Replace(".", ",");
                        string[] vars = rawData.Split(new char[] { splitterC }, StringSplitOptions.RemoveEmptyEntries);
                        double L = double.Parse(vars[0]);
                        double A = double.Parse(vars[1]);
                        double B = double.Parse(vars[2]);
                        Int32 iR = 0, iG = 0, iB = 0;
                        Int32 iH = 0, iS = 0, iV = 0;
                        ColourConverter.LABtoRGB((int)L, (int)A, (int)B, out iR, out iG, out iB);
                        ColourConverter.LABtoHSV((int)L, (int)A, (int)B, out iH, out iS, out iV);
                        iCurrLineND++;
                    }
                    catch (Exception exc)
                    {
                        MiracleObject.AddLog(exc.Message);
                        throw exc;
                    }
                }
                IntPtr pRGB = LcmsWrapper.cmsCreate_sRGBProfile();
                IntPtr pLAB = LcmsWrapper.cmsCreateLab2Profile(IntPtr.Zero);
                IntPtr pcmsTransform = LcmsWrapper.cmsCreateTransform(pLAB, LcmsWrapper.TYPE_Lab_8, pRGB, LcmsWrapper.TYPE_RGB_8, LcmsWrapper.INTENT_PERCEPTUAL, 0);

                byte[] outBuff = new byte[arHsv360.Length];

                fixed (byte* pdRGB = arHsv360)
                fixed (byte* psLab = outBuff)
                {
                    LcmsWrapper.cmsDoTransform(pcmsTransform, pdRGB, psLab, (uint)360);
                }

                for (int i = 0; i < 360; i++)
                {
                    Color oColor = Color.FromArgb(outBuff[i * 3], outBuff[i * 3 + 1], outBuff[i * 3 + 2]);

                    ColorSpaceHelper.RGBtoHSB(oColor);
                }

            }
            Create(lstTreeVal, pxDesc, fValues, (ushort)fMaxValue, iRowLen, new Size(iRowLen * szCellPx.Width, (iLenR * szCellPx.Height / iRowLen)));
        }

        /// <summary>
        /// Returns a table of 36 spectral values per patch, taken from the column named nm380
        /// onward.
        /// </summary>
        public static float[,] GetSpectralValues(String dtp70path)
        {
            float fMaxValue = 0;
            int iLenC = 0, iLenR = 0, iSpectPos = 0;
            float[,] fValues = null;

            using (StreamReader sr = new StreamReader(dtp70path))
            {
                string rawData = null;
                while ((rawData = sr.ReadLine()) != null)
                {
                    try
                    {
                        if (rawData.Contains("LGOROWLENGTH"))
                        {
                            rawData = rawData.Replace("LGOROWLENGTH", "");
                            rawData = rawData.Replace(splitterS, "");
                            rawData = rawData.Replace(splitterS, "");
                            rawData = rawData.Replace("\n", "");
                            UInt16 iRowLen = UInt16.Parse(rawData);
                        }
                        else
                            if (rawData.Contains("LGOMCCHANNEL"))
                            {
                                float[] arSpect = new float[36];

                                rawData = rawData.Replace("LGOMCCHANNEL", "");
                                rawData = rawData.Substring(2);
                                if (rawData.Contains("InkSample"))
                                {
                                    int iSpecInx = rawData.IndexOf("InkSample");
                                    if (iSpecInx >= 0)
                                    {
                                        rawData = rawData.Substring(rawData.IndexOf("[") + 1);
                                        rawData = rawData.Substring(0, rawData.IndexOf("]"));
                                        String[] arSpectVals = rawData.Split(',');
                                        if (arSpectVals.Length != 36) throw new System.Exception("Spectral değer sayısı 36 değil!");
                                        for (int iInx = 0; iInx < 36; iInx++)
                                        {
                                            arSpectVals[iInx] = arSpectVals[iInx].Replace('.', ',');
                                            arSpect[iInx] = float.Parse(arSpectVals[iInx]);
                                        }
                                    }
                                }
                                else
                                {
                                    int iInxLab = rawData.IndexOf("LabFullToneColor");
                                    if (iInxLab < 0) throw new MiracleException(" bir satır okuma yapılamadı. Kanal sayısı geçersiz olabişlir!");
                                    rawData = rawData.Substring(iInxLab);
                                    iInxLab = rawData.IndexOf('\'');
                                    rawData = rawData.Substring(iInxLab + 1);
                                    rawData = rawData.Substring(0, rawData.IndexOf('\''));
                                    String[] vars = rawData.Split(new string[] { splitterS }, StringSplitOptions.RemoveEmptyEntries);
                                    ForHeader.TreeVal chLab = new ForHeader.TreeVal();
                                    vars[0] = vars[0].Replace('.', ',');
                                    vars[1] = vars[1].Replace('.', ',');
                                    vars[2] = vars[2].Replace('.', ',');
                                    chLab.x = float.Parse(vars[0]);
                                    chLab.y = float.Parse(vars[1]);
                                    chLab.z = float.Parse(vars[2]);
                                }
                            }
                            else
                                if (rawData.Contains("BEGIN_DATA_FORMAT"))
                                {
                                    rawData = sr.ReadLine();
                                    if (rawData == null) throw new Exception("DataFormat Okunamadı!");
                                    string[] vars = rawData.Split(new char[] { splitterC }, StringSplitOptions.RemoveEmptyEntries);
                                    // The value limit comes from the format line in the same way
                                    // as in Create. A file with only spectral columns leaves it at
                                    // 0, so any positive value throws.
                                    if (rawData.Contains("CLR_1" + splitterS) || rawData.Contains("CMYK_C" + splitterS)) fMaxValue = 100f;
                                    else if (rawData.Contains("RGB_R" + splitterS)) fMaxValue = 255f;
                                    for (int i = 0; i < vars.Length; i++)
                                    {
                                        if (vars[i] == "RGB_R")
                                        {
                                            iLenC = 3;
                                            break;
                                        }
                                        else
                                            if (vars[i] == "CMYK_C")
                                            {
                                                iLenC = 4;
                                                break;
                                            }
                                            else
                                                if (vars[i].Contains("CLR_1"))
                                                {
                                                    iLenC = 1;
                                                }
                                                else
                                                    if (vars[i].Contains("CLR_"))
                                                    {
                                                        iLenC++;
                                                    }
                                                    else
                                                        if (vars[i].Contains("nm380"))
                                                        {
                                                            iSpectPos = i;
                                                        }
                                    }
                                }
                                else
                                    if (rawData.Contains("NUMBER_OF_SETS"))
                                    {
                                        rawData = rawData.Substring(rawData.IndexOf("NUMBER_OF_SETS" + splitterS));
                                        rawData = rawData.Substring(rawData.IndexOf(splitterC));
                                        iLenR = int.Parse(rawData);
                                        // The table always has 36 columns, whatever the channel
                                        // layout.
                                        fValues = new float[iLenR, 36];
                                    }
                                    else
                                        if (rawData.Contains("BEGIN_DATA"))
                                        {
                                            int iRow = 0;
                                            while ((rawData = sr.ReadLine()) != null)
                                            {
                                                if (rawData.Contains("END_DATA")) break;
                                                String[] vars = rawData.Split(new char[] { splitterC }, StringSplitOptions.RemoveEmptyEntries);
                                                for (int i = iSpectPos; i < iSpectPos + 36; i++)
                                                {
                                                    // Rows beyond NUMBER_OF_SETS are read past and
                                                    // ignored rather than stored.
                                                    if (iRow < fValues.GetLength(0))
                                                    {
                                                        fValues[iRow, i - iSpectPos] = float.Parse(vars[i].Replace('.', ','));
                                                        if (fValues[iRow, i - iSpectPos] > fMaxValue) throw new Exception("Yanlış veri okunuyor! ( satır = " + iRow.ToString());
                                                    }
                                                }
                                                iRow++;
                                            }
                                        }
                                        else continue;
                    }
                    catch (Exception exc)
                    {
                        MiracleObject.AddLog(exc.Message);
                        throw exc;
                    }
                }
            }
            return fValues;
        }

        /// <summary>
        /// Main entry point: parses the chart, asks the user for a row length, and builds the tiled
        /// image.
        /// </summary>
        public virtual void Create(String dtp70path, Size szCellPx)
        {
            String sTempDir = _tempDirPath;
            if (!File.Exists(dtp70path))
            {
                MiracleException exceptionInvalidParam = new MiracleException(string.Concat("Invalid path! (", dtp70path, ")"));
                throw exceptionInvalidParam;
            }
            if (Path.GetFileNameWithoutExtension(dtp70path) == "H360_RGB")
            {
                CreateRGB(dtp70path, szCellPx);
                return;
            }
            UInt16 iRowLen = 0;
            List<ForHeader.TreeVal> lstTreeVal = null;
            float fMaxValue = 0;
            int iLab = 0;
            int iLenC = 0;
            int iLenR = 0;
            float[,] fValues = null;
            FileImageReader.PixelDescription pxDesc = new FileImageReader.PixelDescription();
            using (StreamReader sr = new StreamReader(dtp70path))
            {
                string rawData = null;

                while ((rawData = sr.ReadLine()) != null)
                {
                    try
                    {
                        #region

                        {
                            if (rawData.Contains("LGOROWLENGTH"))
                            {
                                rawData = rawData.Replace("LGOROWLENGTH", "");
                                rawData = rawData.Replace(splitterS, "");
                                rawData = rawData.Replace(splitterS, "");
                                rawData = rawData.Replace("\n", "");
                                iRowLen = UInt16.Parse(rawData);
                            }
                            else
                                if (rawData.Contains("LGOMCCHANNEL"))
                                {
                                    float[] arSpect = new float[36];

                                    rawData = rawData.Replace("LGOMCCHANNEL", "");
                                    rawData = rawData.Substring(2);
                                    if (rawData.Contains("InkSample"))
                                    {
                                        int iSpecInx = rawData.IndexOf("InkSample");
                                        if (iSpecInx >= 0)
                                        {
                                            rawData = rawData.Substring(rawData.IndexOf("[") + 1);
                                            rawData = rawData.Substring(0, rawData.IndexOf("]"));
                                            String[] arSpectVals = rawData.Split(',');
                                            if (arSpectVals.Length != 36) throw new System.Exception("Spectral değer sayısı 36 değil!");
                                            for (int iInx = 0; iInx < 36; iInx++)
                                            {
                                                arSpectVals[iInx] = arSpectVals[iInx].Replace('.', ',');
                                                arSpect[iInx] = float.Parse(arSpectVals[iInx]);
                                            }
                                            if (lstTreeVal == null) lstTreeVal = new List<ForHeader.TreeVal>();
                                            lstTreeVal.Add(SpectToLab(arSpect));
                                        }
                                    }
                                    else
                                    {
                                        int iInxLab = rawData.IndexOf("LabFullToneColor");
                                        if (iInxLab < 0) throw new MiracleException(" bir satır okuma yapılamadı. Kanal sayısı geçersiz olabişlir!");
                                        rawData = rawData.Substring(iInxLab);
                                        iInxLab = rawData.IndexOf('\'');
                                        rawData = rawData.Substring(iInxLab + 1);
                                        rawData = rawData.Substring(0, rawData.IndexOf('\''));
                                        String[] vars = rawData.Split(new string[] { splitterS }, StringSplitOptions.RemoveEmptyEntries);
                                        ForHeader.TreeVal chLab = new ForHeader.TreeVal();
                                        vars[0] = vars[0].Replace('.', ',');
                                        vars[1] = vars[1].Replace('.', ',');
                                        vars[2] = vars[2].Replace('.', ',');
                                        chLab.x = float.Parse(vars[0]);
                                        chLab.y = float.Parse(vars[1]);
                                        chLab.z = float.Parse(vars[2]);
                                        if (lstTreeVal == null) lstTreeVal = new List<ForHeader.TreeVal>();
                                        lstTreeVal.Add(chLab);
                                    }
                                }
                                else
                                    if (rawData.Contains("BEGIN_DATA_FORMAT"))
                                    {
                                        rawData = sr.ReadLine();
                                        if (rawData == null) throw new Exception("DataFormat Okunamadı!");
                                        string[] vars = rawData.Split(new char[] { splitterC }, StringSplitOptions.RemoveEmptyEntries);
                                        if (rawData.Contains("CLR_1" + splitterS) || rawData.Contains("CMYK_C" + splitterS)) fMaxValue = 100f;
                                        else if (rawData.Contains("RGB_R" + splitterS)) fMaxValue = 255f;
                                        int iSUBSTRACT = -1;

                                        for (int i = 0; i < vars.Length; i++)
                                        {
                                            if (vars[i] == "RGB_R")
                                            {
                                                iLab = i;
                                                iLenC = 3;
                                                iSUBSTRACT = 1;
                                                lstTreeVal = new List<ForHeader.TreeVal>();
                                                lstTreeVal.AddRange(new List<ForHeader.TreeVal>() {
                                                new ForHeader.TreeVal(50, 70, 60),
                                                new ForHeader.TreeVal(60, -70, 72),
                                                new ForHeader.TreeVal(35, 2, -70)
                                                  }
                                                  );
                                                break;
                                            }
                                            else
                                                if (vars[i].Contains("CMYK_C"))
                                                {
                                                    iLab = i;
                                                    iLenC = 4;
                                                    iSUBSTRACT = 2;
                                                    lstTreeVal = new List<ForHeader.TreeVal>();
                                                    lstTreeVal.AddRange(new List<ForHeader.TreeVal>() {
                                                new ForHeader.TreeVal(50, -70, -60),
                                                new ForHeader.TreeVal(40, 70, -2),
                                                new ForHeader.TreeVal(80, -2, 90),
                                                new ForHeader.TreeVal(10, 1, 1)
                                                });
                                                    break;
                                                }
                                                else
                                                    if (vars[i].Contains("CLR_1"))
                                                    {
                                                        iLab = i;
                                                        iLenC = 1;
                                                    }
                                                    else
                                                        if (vars[i].Contains("CLR_"))
                                                        {
                                                            iLenC++;
                                                        }
                                        }
                                        // Charts with no RGB or CMYK columns get four base
                                        // reference Labs plus preset colours for ink channels five
                                        // to eight. A chart with more than eight channels fails
                                        // the count check below.
                                        if (lstTreeVal == null)
                                        {
                                            lstTreeVal = new List<ForHeader.TreeVal>();
                                            lstTreeVal.AddRange(new List<ForHeader.TreeVal>() {
                                                new ForHeader.TreeVal(50, -70, -60),
                                                new ForHeader.TreeVal(40, 70, -2),
                                                new ForHeader.TreeVal(80, -2, 90),
                                                new ForHeader.TreeVal(10, 1, 1)
                                                });
                                            for (int iI = 4; iI < iLenC; iI++)
                                            {
                                                if (iI == 4)
                                                {
                                                    lstTreeVal.Add(new ForHeader.TreeVal(70, 20, 60));
                                                }
                                                else if (iI == 5)
                                                {
                                                    lstTreeVal.Add(new ForHeader.TreeVal(60, 0, 0));
                                                }
                                                else if (iI == 6)
                                                {
                                                    lstTreeVal.Add(new ForHeader.TreeVal(50, 60, 60));
                                                }
                                                else if (iI == 7)
                                                {
                                                    lstTreeVal.Add(new ForHeader.TreeVal(30, 0, -50));
                                                }
                                            }

                                        }
                                        if (iLenC != lstTreeVal.Count) throw new Exception("Kanal sayısı geçersiz!");

                                        switch (iSUBSTRACT)
                                        {
                                            case 1:// RGB
                                                pxDesc = new FileImageReader.PixelDescription(FileImageReader.PixelDescription.MirPixelFormat.Rgb, (byte)iLenC, 8);
                                                break;
                                            case 2:
                                                pxDesc = new FileImageReader.PixelDescription(FileImageReader.PixelDescription.MirPixelFormat.Cmyk, (byte)iLenC, 8);
                                                break;
                                            default:
                                                uint iInx = LcmsWrapper.CmyChannelCountToLcmsType((uint)iLenC, false);
                                                pxDesc = new FileImageReader.PixelDescription(FileImageReader.PixelDescription.FromLcmsType(iInx), (byte)iLenC, 8);
                                                break;
                                        }
                                    }
                                    else
                                        if (rawData.Contains("NUMBER_OF_SETS"))
                                        {
                                            // Parses the set count from the first tab after the
                                            // keyword; a line with no tab makes Substring throw.
                                            rawData = rawData.Substring(rawData.IndexOf("NUMBER_OF_SETS"));
                                            int iInx = rawData.IndexOf(splitterC);
                                            if (iInx < 0)
                                            {
                                                iInx = rawData.IndexOf(splitterC);
                                            }
                                            rawData = rawData.Substring(iInx);

                                            iLenR = int.Parse(rawData);
                                            fValues = new float[iLenR, iLenC];
                                        }
                                        else
                                            if (rawData.Contains("BEGIN_DATA"))
                                            {
                                                int iRow = 0;
                                                while ((rawData = sr.ReadLine()) != null)
                                                {
                                                    if (rawData.Contains("END_DATA")) break;
                                                    String[] vars = rawData.Split(new char[] { splitterC }, StringSplitOptions.RemoveEmptyEntries);
                                                    if (vars.Length != iLab + iLenC) throw new System.Exception("Değerlerden biri okunamadı!");
                                                    for (int i = iLab; i < iLab + iLenC; i++)
                                                    {
                                                        // Extra rows beyond the declared set count are
                                                        // ignored.
                                                        if (iRow < fValues.GetLength(0))
                                                        {
                                                            fValues[iRow, i - iLab] = float.Parse(vars[i].Replace('.', ','));
                                                            if (fValues[iRow, i - iLab] > fMaxValue) throw new Exception("Yanlış veri okunuyor! ( satır = " + iRow.ToString());
                                                        }
                                                    }
                                                    iRow++;
                                                }
                                            }
                                            else continue;
                        }
                        #endregion
                    }
                    catch (Exception exc)
                    {
                        MiracleObject.AddLog(exc.Message);
                        throw exc;
                    }
                }
            }

            {
                ControlBase.InBox iBox = new InBox();
                iBox.Text = "Row Lenght?";
                iBox.LabelText = "Row Lenght?";
                iBox.Masked = Mask.UNSIGNED;
                iBox.TextBoxValue = iRowLen.ToString();
                UInt16 iWidth = 15;
                // If the dialog is cancelled the width stays at 15, and a value outside 2 to 50 or
                // one that does not parse also falls back to 15.
                if (iBox.ShowDialog() == DialogResult.OK)
                {
                    UInt16.TryParse(iBox.TextBoxValue, out iWidth);
                    if (iWidth < 2 || iWidth > 50)
                        iWidth = 15;
                }
                iRowLen = iWidth;
                // Rounds the set count up after division by the width; for example, 100 sets with
                // a width of 15 gives 7.
                iRowLen = (UInt16)((iLenR + iRowLen - 1) / iRowLen);
                // Height is iLenR * cellHeight / iRowLen; with 100 sets, a row length of 7 and 20
                // px cells this is 285 px.
                Create(lstTreeVal, pxDesc, fValues, (ushort)fMaxValue, iRowLen, new Size(iRowLen * szCellPx.Width, (iLenR * szCellPx.Height / iRowLen)));

            }
        }

        #region Pyramid
        private int _rowLen;

        public int RowLen
        {
            get { return _rowLen; }
        }

        public Size SizePX
        {
            get { return _szPx; }
        }

        private byte[,] _values; // cmyk dataset

        //Create the image piramid from CMYK data given
        public virtual void Create(List<ForHeader.TreeVal> chLabs, FileImageReader.PixelDescription pxDesc, float[,] values, UInt16 maxValue, int rowLen, Size szPx)
        {
            _rowLen = rowLen;
            _pxDescription = pxDesc;

            // The first dimension is patches and the second is channels, despite the names.
            int iLenC = values.GetLength(0);
            int iLenR = values.GetLength(1);
            _values = new byte[iLenC, iLenR];

            for (int i = 0; i < iLenC; i++)
                for (int j = 0; j < iLenR; j++)
                {
                    if (values[i, j] > maxValue) throw new Exception("Bazı değerler maxValue den büyük!");
                    // Rounds to the nearest byte; for example, a CMYK value of 50 with a maximum
                    // of 100 gives 128.
                    _values[i, j] = (byte)(0.5f + (values[i, j]) * 255 / maxValue);
                }
            _szPx = szPx;
        }

        /// <summary>
        /// Spectrum to Lab via chromaticity-normalised XYZ. Spectral patches from LGOMCCHANNEL
        /// lines go through here to get a display colour.
        /// </summary>
        public ForHeader.TreeVal SpectToLab(float[] spect)
        {
            return XYZToLab(SpectToXYZ(spect));
        }

        /// <summary>
        /// Sums the 36 spectral samples against the CIE colour matching table and returns
        /// chromaticity-normalised XYZ, so x + y + z always equals 1 for any non-zero input.
        /// </summary>
        private static ForHeader.TreeVal SpectToXYZ(float[] spect)
        {

            int i;
            int wavelength = 380;
            float sumX = 0;
            float sumY = 0;
            float sumZ = 0;
            float total = 0;

            i = 0;
            wavelength = 380;
            // The samples are 10 nm apart (380 to 730 nm) while the table is in 5 nm steps, so
            // sample i uses table row i * 2; for example, sample 3 (410 nm) uses row 6, labelled
            // 410 nm.
            while (wavelength < 740)
            {
                // The spectrum must hold at least 36 values; the loop stops when the wavelength
                // reaches 740, after index 35.
                float val = spect[i];
                sumX += val * cieColourMatch[i * 2].x;
                sumY += val * cieColourMatch[i * 2].y;
                sumZ += val * cieColourMatch[i * 2].z;
                i++;
                wavelength += 10;
            }
            // Dividing by the sum throws away absolute luminance, so the Lab derived from this
            // depends only on the shape of the spectrum, not its overall level. An all-zero
            // spectrum gives 0 / 0 and NaN components.
            total = sumX + sumY + sumZ;

            ForHeader.TreeVal xyz = new ForHeader.TreeVal();
            xyz.x = sumX / total;
            xyz.y = sumY / total;
            xyz.z = sumZ / total;

            return xyz;
        }

        /// <summary>
        /// CIE Lab companding: a cube root above 0.008856 and the linear segment 7.787 * t + 16 /
        /// 116 below it, so very dark values do not reach the steep part of the cube root near
        /// zero.
        /// </summary>
        private static double Fxyz(double t)
        {
            return ((t > 0.008856) ? Math.Pow(t, (1.0 / 3.0)) : (7.787 * t + 16.0 / 116.0));
        }

        /// <summary>
        /// Converts XYZ to CIE Lab against the D50 white below, with L in x, a in y and b in z. For
        /// example, XYZ equal to D50 gives L = 100, a = 0, b = 0.
        /// </summary>
        public static ForHeader.TreeVal XYZToLab(ForHeader.TreeVal XYZ)
        {
            ForHeader.TreeVal Lab = new ForHeader.TreeVal();
            Lab.x = (float)(116.0 * Fxyz(XYZ.y / D50XYZ.y) - 16.0);
            Lab.y = (float)(500.0 * (Fxyz(XYZ.x / D50XYZ.x) - Fxyz(XYZ.y / D50XYZ.y)));
            Lab.z = (float)(200.0 * (Fxyz(XYZ.y / D50XYZ.y) - Fxyz(XYZ.z / D50XYZ.z)));

            return Lab;
        }
        private static ForHeader.TreeVal[] cieColourMatch = new ForHeader.TreeVal[]{
    new ForHeader.TreeVal(0.0014, 0.0000, 0.0065), // 380 nm
    new ForHeader.TreeVal(0.0022, 0.0001, 0.0105), // 385 nm
    new ForHeader.TreeVal(0.0042, 0.0001, 0.0201), // 390 nm
    new ForHeader.TreeVal(0.0076, 0.0002, 0.0362), // 395 nm
    new ForHeader.TreeVal(0.0143, 0.0004, 0.0679), // 400 nm
    new ForHeader.TreeVal(0.0232, 0.0006, 0.1102), // 405 nm
    new ForHeader.TreeVal(0.0435, 0.0012, 0.2074), // 410 nm
    new ForHeader.TreeVal(0.0776, 0.0022, 0.3713), // 415 nm
    new ForHeader.TreeVal(0.1344, 0.0040, 0.6456), // 420 nm
    new ForHeader.TreeVal(0.2148, 0.0073, 1.0391), // 425 nm
    new ForHeader.TreeVal(0.2839, 0.0116, 1.3856), // 430 nm
    new ForHeader.TreeVal(0.3285, 0.0168, 1.6230), // 435 nm
    new ForHeader.TreeVal(0.3483, 0.0230, 1.7471), // 440 nm
    new ForHeader.TreeVal(0.3481, 0.0298, 1.7826), // 445 nm
    new ForHeader.TreeVal(0.3362, 0.0380, 1.7721), // 450 nm
    new ForHeader.TreeVal(0.3187, 0.0480, 1.7441), // 455 nm
    new ForHeader.TreeVal(0.2908, 0.0600, 1.6692), // 460 nm
    new ForHeader.TreeVal(0.2511, 0.0739, 1.5281), // 465 nm
    new ForHeader.TreeVal(0.1954, 0.0910, 1.2876), // 470 nm
    new ForHeader.TreeVal(0.1421, 0.1126, 1.0419), // 475 nm
    new ForHeader.TreeVal(0.0956, 0.1390, 0.8130), // 480 nm
    new ForHeader.TreeVal(0.0580, 0.1693, 0.6162), // 485 nm
    new ForHeader.TreeVal(0.0320, 0.2080, 0.4652), // 490 nm
    new ForHeader.TreeVal(0.0147, 0.2586, 0.3533), // 495 nm
    new ForHeader.TreeVal(0.0049, 0.3230, 0.2720), // 500 nm
    new ForHeader.TreeVal(0.0024, 0.4073, 0.2123), // 505 nm
    new ForHeader.TreeVal(0.0093, 0.5030, 0.1582), // 510 nm
    new ForHeader.TreeVal(0.0291, 0.6082, 0.1117), // 515 nm
    new ForHeader.TreeVal(0.0633, 0.7100, 0.0782), // 520 nm
    new ForHeader.TreeVal(0.1096, 0.7932, 0.0573), // 525 nm
    new ForHeader.TreeVal(0.1655, 0.8620, 0.0422), // 530 nm
    new ForHeader.TreeVal(0.2257, 0.9149, 0.0298), // 535 nm
    new ForHeader.TreeVal(0.2904, 0.9540, 0.0203), // 540 nm
    new ForHeader.TreeVal(0.3597, 0.9803, 0.0134), // 545 nm
    new ForHeader.TreeVal(0.4334, 0.9950, 0.0087), // 550 nm
    new ForHeader.TreeVal(0.5121, 1.0000, 0.0057), // 555 nm
    new ForHeader.TreeVal(0.5945, 0.9950, 0.0039), // 560 nm
    new ForHeader.TreeVal(0.6784, 0.9786, 0.0027), // 565 nm
    new ForHeader.TreeVal(0.7621, 0.9520, 0.0021), // 570 nm
    new ForHeader.TreeVal(0.8425, 0.9154, 0.0018), // 575 nm
    new ForHeader.TreeVal(0.9163, 0.8700, 0.0017), // 580 nm
    new ForHeader.TreeVal(0.9786, 0.8163, 0.0014), // 585 nm
    new ForHeader.TreeVal(1.0263, 0.7570, 0.0011), // 590 nm
    new ForHeader.TreeVal(1.0567, 0.6949, 0.0010), // 595 nm
    new ForHeader.TreeVal(1.0622, 0.6310, 0.0008), // 600 nm
    new ForHeader.TreeVal(1.0456, 0.5668, 0.0006), // 605 nm
    new ForHeader.TreeVal(1.0026, 0.5030, 0.0003), // 610 nm
    new ForHeader.TreeVal(0.9384, 0.4412, 0.0002), // 615 nm
    new ForHeader.TreeVal(0.8544, 0.3810, 0.0002), // 620 nm
    new ForHeader.TreeVal(0.7514, 0.3210, 0.0001), // 625 nm
    new ForHeader.TreeVal(0.6424, 0.2650, 0.0000), // 630 nm
    new ForHeader.TreeVal(0.5419, 0.2170, 0.0000), // 635 nm
    new ForHeader.TreeVal(0.4479, 0.1750, 0.0000), // 640 nm
    new ForHeader.TreeVal(0.3608, 0.1382, 0.0000), // 645 nm
    new ForHeader.TreeVal(0.2835, 0.1070, 0.0000), // 650 nm
    new ForHeader.TreeVal(0.2187, 0.0816, 0.0000), // 655 nm
    new ForHeader.TreeVal(0.1649, 0.0610, 0.0000), // 660 nm
    new ForHeader.TreeVal(0.1212, 0.0446, 0.0000), // 665 nm
    new ForHeader.TreeVal(0.0874, 0.0320, 0.0000), // 670 nm
    new ForHeader.TreeVal(0.0636, 0.0232, 0.0000), // 675 nm
    new ForHeader.TreeVal(0.0468, 0.0170, 0.0000), // 680 nm
    new ForHeader.TreeVal(0.0329, 0.0119, 0.0000), // 685 nm
    new ForHeader.TreeVal(0.0227, 0.0082, 0.0000), // 690 nm
    new ForHeader.TreeVal(0.0158, 0.0057, 0.0000), // 695 nm
    new ForHeader.TreeVal(0.0114, 0.0041, 0.0000), // 700 nm
    new ForHeader.TreeVal(0.0081, 0.0029, 0.0000), // 705 nm
    new ForHeader.TreeVal(0.0058, 0.0021, 0.0000), // 710 nm
    new ForHeader.TreeVal(0.0041, 0.0015, 0.0000), // 715 nm
    new ForHeader.TreeVal(0.0029, 0.0010, 0.0000), // 720 nm
    new ForHeader.TreeVal(0.0020, 0.0007, 0.0000), // 725 nm
    new ForHeader.TreeVal(0.0014, 0.0005, 0.0000), // 730 nm
    new ForHeader.TreeVal(0.0010, 0.0004, 0.0000), // 735 nm
    new ForHeader.TreeVal(0.0007, 0.0002, 0.0000), // 740 nm
    new ForHeader.TreeVal(0.0005, 0.0002, 0.0000), // 745 nm
    new ForHeader.TreeVal(0.0003, 0.0001, 0.0000), // 750 nm
    new ForHeader.TreeVal(0.0002, 0.0001, 0.0000), // 755 nm
    new ForHeader.TreeVal(0.0002, 0.0001, 0.0000), // 760 nm
    new ForHeader.TreeVal(0.0001, 0.0000, 0.0000), // 765 nm
    new ForHeader.TreeVal(0.0001, 0.0000, 0.0000), // 770 nm
    new ForHeader.TreeVal(0.0001, 0.0000, 0.0000), // 775 nm
    new ForHeader.TreeVal(0.0000, 0.0000, 0.0000)      //780 nm
    };
        /// <summary>
        /// D50 reference white, used as the divisor for each XYZ component in XYZToLab.
        /// </summary>
        public static ForHeader.TreeVal D50XYZ = new ForHeader.TreeVal(0.99955940f, 1.0000000f, 0.99971250f);
        #endregion
        #region Deletable

        /// <summary>
        /// Releases the registration and then removes the ID; both run under the same lock so no
        /// other thread sees a half-removed ID.
        /// </summary>
        public override void DeletePerminentlyFor(String sID)
        {
            lock (this)
            {
                DisposeFor(sID);
                if (_listRegisters.ContainsKey(sID))
                    _listRegisters.Remove(sID);
            }
        }
        public override void ActivateFor(string sID)
        {
            lock (this)
            {
                if (_listRegisters.ContainsKey(sID))
                {
                    _listRegisters[sID] = true;
                    UInt32 iActiveCount = ActiveCount;
                }
            }
        }

        public override void DisposeFor(string sID)
        {
            lock (this)
            {
                // An ID is marked inactive only when something is still active; unknown IDs are
                // ignored.
                if (_listRegisters.ContainsKey(sID) && ActiveCount != 0)
                {
                    _listRegisters[sID] = false;
                    UInt32 iActiveCount = ActiveCount;
                }
            }
        }

        #endregion
        #region Read Scale Line
        /// <summary>
        /// Fills a scaled row (or column when vert is true) between x1 and x2 and returns the
        /// number of bytes written. Any exception returns 0.
        /// </summary>
        public override unsafe int ReadScaledLine(byte* p, UInt32 line, UInt32 x1, UInt32 x2, bool vert, SizeF scale)
        {
            try
            {
                lock (this)
                {
                    #region Values
                    int iPxCount = _pxDescription.ChannelCount;

                    // The tile grid is rowLen wide and has enough rows to hold every patch; for
                    // example, 100 patches in rows of 7 give 15 rows.
                    FlexTileUtility oFTU = new FlexTileUtility(new Size((int)(_szPx.Width * scale.Width), (int)(_szPx.Height * scale.Height)), new Size((int)_rowLen, (_values.GetLength(0) + _rowLen - 1) / _rowLen));
                    #endregion

                    if (!vert)
                    {
                        // X Axis
                        if (x1 >= oFTU.Size.Width) x1 = (UInt32)oFTU.Size.Width - 1;
                        if (x2 >= oFTU.Size.Width) x2 = (UInt32)oFTU.Size.Width - 1;
                        if (line >= oFTU.Size.Height) line = (UInt32)oFTU.Size.Height - 1;

                        Point ptTStart, ptFirstPxStart, ptTEnd, ptLastPxStart;
                        oFTU.PointToTilePoint(new Point((int)x1, (int)line), out ptTStart, out ptFirstPxStart);
                        oFTU.PointToTilePoint(new Point((int)x2, (int)line), out ptTEnd, out ptLastPxStart);

                        // A span inside a single tile is filled in one call.
                        if (ptTStart.X == ptTEnd.X)
                        {
                            FillPixel(p, ptTStart, (int)(x2 - x1) + 1, true, scale);
                            return (int)(Math.Abs((long)x2 - (int)x1) + 1) * _pxDescription.PixelsStride;
                        }
                        else
                        {
                            int iRead = 0;
                            if (x1 <= x2)
                                iRead += FillPixel(p, ptTStart, oFTU.TileWidth(ptTStart.X) - ptFirstPxStart.X, true, scale);
                            else
                                iRead += FillPixel(p, ptTStart, ptFirstPxStart.X + 1, true, scale);

                            // Steps tile by tile toward the end tile, backward when x2 < x1,
                            // filling full tile widths between the partial first and last tiles.
                            Point ptNext = IterateValIndex(ptTStart, false, x2 < x1);
                            for (int i = Math.Abs(ptTStart.X - ptTEnd.X) - 1; i > 0; i--)
                            {
                                iRead += FillPixel(p + iRead, ptNext, oFTU.TileWidth(ptNext.X), true, scale);
                                ptNext = oFTU.IterateValIndex(ptNext, false, x2 < x1);
                            }
                            if (x1 <= x2)
                                iRead += FillPixel(p + iRead, ptTEnd, ptLastPxStart.X + 1, true, scale);
                            else
                                iRead += FillPixel(p + iRead, ptTEnd, oFTU.TileWidth(ptTEnd.X) - ptLastPxStart.X, true, scale);

                            // When DEBUG_MARKER is defined, writes a marker just before the end of the span: its first half is
                            // set to 0 and its second half to 80, each 4 * scale pixels long.
#if DEBUG_MARKER
                            Byte* pMid = p + (int)((Math.Max(x1, x2) - Math.Min(x1, x2)) * iPxCount - (UInt32)(8 * iPxCount));
                            for (int i = 0; i < 4 * scale.Width; i++)
                                for (int j = 0; j < iPxCount; j++)
                                    pMid[i * iPxCount + j] = 0;
                            for (int i = (int)(4 * scale.Width); i < 8 * scale.Width; i++)
                                for (int j = 0; j < iPxCount; j++)
                                    pMid[i * iPxCount + j] = 80;
#endif
                            return iRead;
                        }
                    }
                    else
                    {
                        // Y Axis
                        if (x1 >= oFTU.Size.Height) x1 = (UInt32)oFTU.Size.Height - 1;
                        if (x2 >= oFTU.Size.Height) x2 = (UInt32)oFTU.Size.Height - 1;
                        if (line >= oFTU.Size.Width) line = (UInt32)oFTU.Size.Width - 1;

                        Point ptTStart, ptFirstPxStart, ptTEnd, ptLastPxStart;
                        oFTU.PointToTilePoint(new Point((int)line, (int)x1), out ptTStart, out ptFirstPxStart);
                        oFTU.PointToTilePoint(new Point((int)line, (int)x2), out ptTEnd, out ptLastPxStart);

                        if (ptTStart.Y == ptTEnd.Y)
                        {
                            FillPixel(p, ptTStart, (int)(x2 - x1) + 1, true, scale);
                            return (int)(Math.Abs((long)x2 - (int)x1) + 1) * _pxDescription.PixelsStride;
                        }
                        else
                        {
                            int iRead = 0;
                            if (x1 <= x2)
                                iRead += FillPixel(p, ptTStart, oFTU.TileHeight(ptTStart.Y) - ptFirstPxStart.Y, true, scale);
                            else
                                iRead += FillPixel(p, ptTStart, ptFirstPxStart.Y + 1, true, scale);

                            Point ptNext = IterateValIndex(ptTStart, true, x2 < x1);
                            for (int i = Math.Abs(ptTStart.Y - ptTEnd.Y) - 1; i > 0; i--)
                            {
                                iRead += FillPixel(p + iRead, ptNext, oFTU.TileHeight(ptNext.Y), true, scale);
                                ptNext = oFTU.IterateValIndex(ptNext, true, x2 < x1);
                            }
                            if (x1 <= x2)
                                iRead += FillPixel(p + iRead, ptTEnd, ptLastPxStart.Y + 1, true, scale);
                            else
                                iRead += FillPixel(p + iRead, ptTEnd, oFTU.TileHeight(ptTEnd.Y) - ptLastPxStart.Y, true, scale);

#if DEBUG_MARKER
                            Byte* pMid = p + (int)((Math.Max(x1, x2) - Math.Min(x1, x2)) * iPxCount - (UInt32)(8 * iPxCount));
                            for (int i = 0; i < 4 * scale.Width; i++)
                                for (int j = 0; j < iPxCount; j++)
                                    pMid[i * iPxCount + j] = 0;
                            for (int i = (int)(4 * scale.Width); i < 8 * scale.Width; i++)
                                for (int j = 0; j < iPxCount; j++)
                                    pMid[i * iPxCount + j] = 80;
#endif
                            return iRead;
                        }
                    }
                }
            }
            catch { }
            return 0;
        }

        private int IterateValIndex(int index, bool vert, bool rew)
        {
            if (!vert)
                if (rew)
                    return index - 1;
                else
                    return index + 1;
            else
                if (rew)
                return index - (int)_rowLen;
            else
                return index + (int)_rowLen;
        }
        private Point IterateValIndex(Point pt, bool vert, bool rew)
        {
            if (!vert)
                if (rew) return new Point(pt.X - 1, pt.Y);
                else return new Point(pt.X + 1, pt.Y);
            else
                if (rew) return new Point(pt.X, pt.Y - 1);
            else return new Point(pt.X, pt.Y + 1);
        }

        private unsafe int FillPixel(byte* pd, Point ptIndex, int count, bool firstBlack, SizeF scale)
        {
            // Turns a tile position into a patch index in row-major order: Y * rowLen + X.
            return FillPixel(pd, (int)ptIndex.Y * _rowLen + ptIndex.X, count, firstBlack, scale);
        }

        protected Size TileCount
        {
            get
            {
                return new Size((int)_rowLen, (_values.GetLength(0) + _rowLen - 1) / _rowLen);
            }
        }

        /// <summary>
        /// Splits an unscaled pixel into a tile index and an offset inside that tile; for example,
        /// a width of 300 with 30 tiles maps x = 47 to tile 4, offset 7.
        /// </summary>
        protected void PointToTileNo(Point pt, out Point ptTileNo, out Point ptInTile)
        {
            ptTileNo = ptInTile = Point.Empty;
            ptTileNo = new Point(pt.X * TileCount.Width / _szPx.Width, pt.Y * TileCount.Height / _szPx.Height);
            ptInTile = new Point(pt.X - (ptTileNo.X * _szPx.Width / TileCount.Width), pt.Y - (ptTileNo.Y * _szPx.Height / TileCount.Height));
        }
        public override SizeF GetScaledSizePX(SizeF scale)
        {
            lock (this)
            {
                return new SizeF(_szPx.Width * scale.Width, _szPx.Height * scale.Height);
            }
        }

        #endregion
        #region Read Line
        public override unsafe int ReadLine(IntPtr ptr, UInt32 line, UInt32 x1, UInt32 x2, bool vert)
        {
            lock (this)
            {
                byte* p = (byte*)ptr.ToPointer();
                return ReadLine(p, line, x1, x2, vert);
            }
        }

        public override unsafe int ReadLine(Byte* p, UInt32 line, UInt32 x1, UInt32 x2, bool vert)
        {
            lock (this)
            {
                // Unscaled reading is scaled reading at a scale of 1.
                return ReadScaledLine(p, line, x1, x2, vert, new SizeF(1, 1));
            }
        }
        #endregion

        public override Size Size { get { return _szPx; } }

    }
}
