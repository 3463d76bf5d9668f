/*
 * Downsamples an image that arrives one row at a time into the smaller MTiledData given at
 * construction, averaging each output pixel over the fractional block of input pixels it covers.
 * WriteLine adds each input row, weighted, into a float accumulator, and splits a row between two
 * output rows when a boundary falls inside it. When an output row is complete, InterpolateToLine
 * averages it across columns and writes it, and CreateThumbLine clears the accumulator. Rows must
 * arrive in order, since the output row only ever advances.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using static GarroDex.FileImageReader;
using LanmeNia;

namespace GarroDex
{
    ///<summary>
    ///MTiledData ya da diğer smallest(en küçük boyutlu) bir MDataPyramid yi alır kendine saklar pyramid level lerini bunlardan oluşturur.
    ///biz defalık writer olduğundan dolayı threadsafe değildir.
    ///</summary>
    public class MDataPyramideCreator
    {
        private PixelDescription _pxDescriptor;
        private MTiledData _bm;
        /// <summary>
        /// Original size divided by smallest size on each axis, e.g. 1000×500 over 400×200 gives
        /// 2.5 both ways, so one output row or column spans 2.5 input ones.
        /// </summary>
        private SizeF _scaleF;
        private float _powerF = 0;

        private IntPtr _ptrTemp;
        private IntPtr _ptrTemp2;
        private IntPtr _ptrPower;

        private Size _szOrginal;


        /// <summary>
        /// Counts how many times the shorter side can be halved before it reaches zero, e.g. 1000
        /// gives 500, 250, 125, 62, 31, 15, 7, 3, 1, 0 and returns 10; a side of zero or less
        /// returns 0.
        /// </summary>
        public static int ComputePyramideCount(Size sz)
        {
            int count = 0;
            int min = Math.Min(sz.Width, sz.Height);

            while (min > 0)
            {
                min /= 2;
                count++;
            }
            return count;
        }



        public MDataPyramideCreator(MTiledData smallest, PixelDescription pxdescription, Size szorginal)
        {
            if (smallest == null)
                throw new MiracleException("ImagePyramid görünüm yaratılamadı.", this.ToString() + "( or smallest is null.)");
            if (szorginal.IsEmpty || smallest.Size.IsEmpty)
                throw new MiracleException("ImagePyramid görünüm yaratılamadı.", this.ToString() + "(szorginal or sznew is empty.)");
            if (szorginal.Width < smallest.Size.Width || szorginal.Height < smallest.Size.Height)
                throw new MiracleException("pyramid görünüm yaratılamadı.", this.ToString() + "(szorginal < sznew )");

            _pxDescriptor = pxdescription;

            _szOrginal = szorginal;
            _bm = smallest;
            _scaleF.Height = (float)szorginal.Height / (float)smallest.Size.Height;
            _scaleF.Width = (float)szorginal.Width / (float)smallest.Size.Width;

            // Each buffer spans the full original width times the channel stride, for the whole
            // part of the row scale plus three rows; the accumulator uses four bytes per value
            // because it holds floats.
            _ptrTemp = Marshal.AllocHGlobal(szorginal.Width * _pxDescriptor.PixelsStride * ((int)_scaleF.Height + 3));
            _ptrTemp2 = Marshal.AllocHGlobal(szorginal.Width * _pxDescriptor.PixelsStride * ((int)_scaleF.Height + 3));
            _ptrPower = Marshal.AllocHGlobal(4 * szorginal.Width * _pxDescriptor.PixelsStride * ((int)_scaleF.Height + 3));

            // Output starts at row 0, replacing the field's initial uint.MaxValue.
            _currentThumbLineNo = 0;
            CreateThumbLine();

        }
        uint _currentThumbLineNo = uint.MaxValue;

        /// <summary>
        /// The unmanaged buffers are freed only when the object is collected.
        /// </summary>
        ~MDataPyramideCreator()
        {
            if (_ptrTemp != IntPtr.Zero) Marshal.FreeHGlobal(_ptrTemp);
            _ptrTemp = IntPtr.Zero;

            if (_ptrTemp2 != IntPtr.Zero) Marshal.FreeHGlobal(_ptrTemp2);
            _ptrTemp2 = IntPtr.Zero;

            if (_ptrPower != IntPtr.Zero) Marshal.FreeHGlobal(_ptrPower);
            _ptrPower = IntPtr.Zero;

        }

        public unsafe void WriteLine(byte* p, uint lineno)
        {
            if (lineno >= _szOrginal.Height)
                MiracleObject.AddLog(this.ToString() + "WriteLine() lineno = " + lineno.ToString() + " >= " + _szOrginal.Height.ToString());


            //distance yi bul
            uint thumblin = lineno;
            // distance is how many input rows are left before the current output row ends; the
            // example below uses a row scale of 2.5.
            float distance = 1.0f;
            LineNoToThumbLineNo(ref thumblin, ref distance);

            //pixelleri thumb line a distancea göre dağıt:
            if (distance < 1f && distance > 0)
            {
                // The boundary is inside this row, e.g. row 2 gives 0.5, so half the row finishes
                // output row 0 and the other half starts output row 1.
                AddLine(p, distance);
                InterpolateToLine();
                CreateThumbLine();
                AddLine(p, 1 - distance);
            }
            else if (distance == 0)
            {
                // The boundary falls exactly before this row, e.g. row 5 gives 0, so the finished
                // output row is written first and the whole row starts the next one.
                InterpolateToLine();
                CreateThumbLine();
                AddLine(p, 1.0f);
            }
            else
                AddLine(p, 1.0f);

            // The last input row writes out the output row still held in the accumulator.
            if (lineno == _szOrginal.Height - 1)
            {
                InterpolateToLine();
                MiracleObject.AddLog("pyramid section created" + Environment.NewLine + "sizeOrginal=" + _szOrginal.ToString());

            }
        }

        private void LineNoToThumbLineNo(ref uint lineno, ref float f)
        {
            // The end of the current output row, in input rows, minus the row number; lineno
            // itself is left unchanged.
            float fpos1 = (float)(_currentThumbLineNo + 1) * _scaleF.Height;
            f = fpos1 - lineno;
        }


        private unsafe void CreateThumbLine()
        {
            byte* powerline = (byte*)_ptrPower.ToPointer();
            MiracleUtility.MemSet(powerline, 0, 4 * _szOrginal.Width * _pxDescriptor.PixelsStride * ((int)_scaleF.Height + 3));

        }

        private unsafe void InterpolateToLine()
        {
            byte* pTmp = (byte*)_ptrTemp.ToPointer();
            float* pPowerLine = (float*)_ptrPower.ToPointer();
            float* pTmpFloat = (float*)_ptrTemp2.ToPointer();
            int channel = _pxDescriptor.PixelsStride;

            int thumbwidth = _bm.Size.Width;
            float psachthumb = _scaleF.Width * _scaleF.Height;
            float scaleWidth = _scaleF.Width;

            MiracleUtility.MemSet((byte*)pTmpFloat, 0, 4 * _bm.Size.Width * _pxDescriptor.PixelsStride);
            MiracleUtility.MemSet(pTmp, 0, 4 * _bm.Size.Width * _pxDescriptor.PixelsStride);
            for (int i = 0; i < thumbwidth; i++)
            {
                // Output column i covers input columns i*scale to (i+1)*scale, e.g. scale 2.5 and
                // i=1 spans 2.5 to 5, which takes half of column 2 (distpos1 is 0.5), all of
                // columns 3 and 4, and none of column 5 (distpos2 is 0).
                int pos1 = (int)((float)i * scaleWidth);
                int pos2 = (int)((float)(i + 1) * scaleWidth);
                float distpos1 = Math.Min(1.0f,(float)(pos1 + 1) - (float)i * scaleWidth); //ilk pixelin çarpana ekleyeceği sayi
                float distpos2 = ((float)(i + 1) * scaleWidth) - pos2;

                for (int cha = 0; cha < channel; cha++)
                {
                    *(pTmpFloat + i * channel + cha) += (distpos1 * (*(pPowerLine + pos1 * channel + cha)) + distpos2 * (*(pPowerLine + pos2 * channel + cha)));
                }
                for (int j = pos1 + 1; j < pos2; j++)
                    for (int cha = 0; cha < channel; cha++)
                        *(pTmpFloat + i * channel + cha) += *(pPowerLine + j * channel + cha);

                // Dividing by the block area, scale width times scale height, turns the weighted
                // sum into an average; it is capped at 255 before the byte cast.
                for (int cha = 0; cha < channel; cha++)
                {
                    *(pTmp + i * channel + cha) = (byte)Math.Min(255, (*(pTmpFloat + i * channel + cha)) / (psachthumb));
                }
            }

            _bm.WriteLine(pTmp, _currentThumbLineNo);
            _currentThumbLineNo++;
        }

        private unsafe void AddLine(byte* p, float f)
        {
            // Adds the row, scaled by f, into the accumulator one value at a time across width
            // times stride.
            int toplamPixel = _pxDescriptor.PixelsStride * _szOrginal.Width;
            float* toplam = (float*)_ptrPower.ToPointer();
            for (int i = 0; i < toplamPixel; i++)
            {
                *toplam += f * *(p);
                toplam++;
                p++;
            }
            _powerF += f;
        }
    }


}
