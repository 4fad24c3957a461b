/*
 * Provides helpers for arrays and arithmetic: maxima, element-wise sums and averages, slopes from
 * adjacent differences, RMS and dB signal-to-noise, row-major copying between 1-D and 2-D buffers,
 * absolute differences, hex parsing and bit testing. The class has no fields. Callers pass sizes
 * explicitly, so each method walks only the rows, columns or index range it is given, not the
 * array lengths. Several methods write into caller-owned arrays passed by ref. The slope methods
 * use Sub_ABS_Value_Double. Sum_Array can be followed by AVG_Array_2_Dim to turn accumulated
 * frames into per-node means.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace LanneZo
{
    class Math_Common
    {
        

       //   
       //  回傳陣列的最大值
       //
       public uint Max_Array(uint[,] au32SourceData, ushort u16Row, ushort u16Col)
       {
           // The running maximum starts at 0, and that is also the result when either size is 0.
           // Because the values are uint, no element can fall below this start.
           uint u32RetValue = 0;

           for (int i = 0; i < u16Row; i++)
           {
               for (int j = 0; j < u16Col; j++)
               {
                   if(au32SourceData[i, j] >= u32RetValue)
                   {
                       u32RetValue = au32SourceData[i, j];
                   }
               }
           }

           return u32RetValue;
       }


        //
        //  2維陣列累加
        //

        public void Sum_Array(ref UInt64[,] gau64Array_Des, ref uint[,] gau32Array_Source, Int32 s32RowMax, Int32 s32ColMax)
        {
            // Adds each source value into the matching 64-bit destination cell without clearing it
            // first, so repeated calls accumulate. The destination must be zeroed before the first
            // frame.
            for (int Row = 0; Row < s32RowMax; Row++)
            {
                for (int Col = 0; Col < s32ColMax; Col++)
                {
                    gau64Array_Des[Row, Col] += gau32Array_Source[Row, Col];
                }
            }
        }

        /// <summary>
        /// Column j of each row receives |x[j] − x[j+1]|, so a row of N values gives N−1 slopes and
        /// column N−1 of adSlope is not written. For example, 5, 9, 7 gives 4, 2.
        /// </summary>
        public void Slope(ref double[,] adSlope, double[,] adSourceData, int s32DataRow, int s32DataCol)
        {
            for (int i = 0; i < s32DataRow; i++)
            {
                for (int j = 0; j < (s32DataCol - 1); j++)
                {                
                    adSlope[i,j] = Sub_ABS_Value_Double(adSourceData[i, j], adSourceData[i, (j + 1)]);
                }
            }
        }

        /// <summary>
        /// Works like Slope, but row i uses its own length as32DataCol[i]. A length of 0 or 1
        /// writes nothing for that row.
        /// </summary>
        public void Slope_SC(ref double[,] adSlope, double[,] adSourceData, int s32DataRow, int[] as32DataCol)
        {
            for (int i = 0; i < s32DataRow; i++)
            {
                for (int j = 0; j < (as32DataCol[i] - 1); j++)
                {
                    adSlope[i, j] = Sub_ABS_Value_Double(adSourceData[i, j], adSourceData[i,(j+1)]);
                }
            }

        }


        public uint SNR_NoiseRMS()
        {
            uint u32Result = 0;

            return u32Result;
        }

        /// <summary>
        /// Returns the root-mean-square deviation of the first u16FrameNumber samples from the
        /// given average. For example, samples 10 and 14 with average 12 give deviations −2 and 2,
        /// a squared sum of 8, a mean of 4 and a result of 2.
        /// </summary>
        public double SNR_RMS(uint[] u32ArrayData, uint u32AVG, ushort u16FrameNumber)
        {
            double u32Result = 0;
            int s32TempValue = 0;
            int s32TempValue2 = 0;

            for (ushort i = 0; i < u16FrameNumber; i++)
            {
                // The subtraction is done in uint and then cast to int, which under the default
                // unchecked context yields the signed deviation, so 10 − 12 becomes −2.
                s32TempValue = (int)(u32ArrayData[i] - u32AVG);
                s32TempValue2 += (int)(Math.Pow(s32TempValue, 2));
             }

            // With zero frames this is 0/0 in double, so the result is NaN.
            u32Result += Math.Sqrt((double)s32TempValue2 / u16FrameNumber);

            return u32Result;
        }

        /// <summary>
        /// Signal-to-noise in dB, truncated toward zero by the int cast, so a strength below the
        /// noise gives a negative value. Example: strength 1000 with noise 10 gives
        /// 20·log10(100) = 40.
        /// </summary>
        public double SNR(uint u32TouchStrength, double d16Noise_RMS)
        {
            double u32Result = 0;

            u32Result = 20 * (Math.Log10((u32TouchStrength / d16Noise_RMS)));

            return (int)u32Result;
        }


        //
        //  2維陣列double取平均,取得各區段平均
        //
        public double[ ] AVG_Array_double(double[,] adSourceData, uint u32ItemNumber, uint u32DataNumber)
        {
            double[] adRetValue = new double[u32ItemNumber];
            double dSum = 0;

            for (int i = 0; i < u32ItemNumber; i++)
            {
                dSum = 0;
                for (int j = 0; j < u32DataNumber; j++)
                {
                    dSum += adSourceData[i, j];
                }
                // A column count of 0 divides 0 by 0 in double, which makes that row's mean NaN.
                adRetValue[i] = dSum / u32DataNumber; 
            }
            return adRetValue;
        }  

       //  1 維 陣列平均
        public void AVG_Array_1_Dim(ref uint u32Array_AVG, uint[] au64Array_Source, ushort u32Cnt)
        {

            // Because u32Cnt is a ushort, a UInt64 total of up to 65535 uint values cannot
            // overflow. The mean is truncated, so 3, 4, 4 gives 11/3 = 3, and a count of 0 throws
            // DivideByZeroException.
            UInt64 u32Temp = 0;

            for (int i = 0; i < u32Cnt; i++)
            {
                u32Temp += au64Array_Source[i];
            }

            u32Array_AVG = (uint)(u32Temp / u32Cnt);

        }

        /// <summary>
        /// Averages the inclusive range from u16StartIndex to u16EndIndex of any list by parsing
        /// each element's ToString text as Int64, so every element in the range must print as a
        /// plain integer. For example, indices 2 to 4 holding 3, 4 and 6 give 13/3 = 4.
        /// </summary>
        public Int32 AVG_Array_Int32<T>(System.Collections.Generic.IList<T> as64Array_Source, ushort u16StartIndex, ushort u16EndIndex)
        {
            Int32 s32RetValue = 0;
            Int64 s32Temp = 0;

            for (int i = u16StartIndex; i <= u16EndIndex; i++)
            {
                s32Temp += Int64.Parse(as64Array_Source[i].ToString());
            }

            // The count is end − start + 1, and integer division truncates toward zero, so −7 over
            // 2 values gives −3.
            s32RetValue = (Int32)(s32Temp / (u16EndIndex - u16StartIndex + 1));

            return s32RetValue;
        }


       //  2 維 陣列平均

       public void AVG_Array_2_Dim(ref UInt64[,] gau64Array_AVG, ref UInt64[,] gau64Array_Sum, Int32 s32RowMax, Int32 s32ColMax, uint u32Cnt)
       {
           // Uses unsigned integer division, which truncates each mean, and a count of 0 throws.
           for (int Row = 0; Row < s32RowMax; Row++)
           {
               for (int Col = 0; Col < s32ColMax; Col++)
               {
                   gau64Array_AVG[Row, Col] = gau64Array_Sum[Row, Col] / u32Cnt;
               }
           }
       }

       /// <summary>
       /// When bolOne2Two is true, the 2-D [drive, sense] array is filled from the row-major 1-D
       /// buffer; when false, the copy runs the other way. The flat index is j·u8SensingCh + i, so
       /// with 3 sensing channels, cell [1, 2] maps to index 5.
       /// </summary>
       public void Transmit_ArrayData(bool bolOne2Two, ref uint[] ArrayOneDim, ref uint[,] ArrayTwoDim, byte u8DrivingCh, byte u8SensingCh)
       {
           int s32Count = 0;

           for (byte j = 0; j < u8DrivingCh; j++)
           {
               for (byte i = 0; i < u8SensingCh; i++)
               {
                   if (bolOne2Two == true)
                       ArrayTwoDim[j, i] = ArrayOneDim[s32Count];
                   else
                       ArrayOneDim[s32Count] = ArrayTwoDim[j, i];

                   s32Count++;
               }
           }
       }

       /// <summary>
       /// The larger operand is always the minuend, so the uint result never wraps; (3, 8) gives 5.
       /// </summary>
       public uint Sub_ABS(uint A, uint B)
       {
           if (A >= B)
           {
               return A - B;
           }
           else
           {
               return B - A;
           }
       }

       /// <summary>
       /// Widening to Int16 lets the largest gap, 127 − (−128) = 255, fit in the result.
       /// </summary>
       public Int16 Sub_ABS_Value_Byte(sbyte s8A, sbyte s8B)
       {
           if (s8A >= s8B)
           {
               return (Int16)(s8A - s8B);
           }
           else
           {
               return (Int16)(s8B - s8A);
           }
       }    

       public Int16 Sub_ABS_Value_Int16(Int16 s16A, Int16 s16B)
       {
           if (s16A >= s16B)
           {
               return (Int16)(s16A - s16B);
           }
           else
           {
               return (Int16)(s16B - s16A);
           }
       }

       public Int32 Sub_ABS_Value_Int(Int32 s32A, Int32 s32B)
       {
           if (s32A >= s32B)
           {
               return s32A - s32B;
           }
           else
           {
               return s32B - s32A;
           }
       }

       public double Sub_ABS_Value_Double(double dA, double dB)
       {
           if (dA >= dB)
           {
               return dA - dB;
           }
           else
           {
               return dB - dA;
           }
       }
       
       /// <summary>
       /// The difference is taken in uint with the larger value first and then widened to double.
       /// </summary>
       public double Sub_ABS_Value_Uint32(uint u32A, uint u32B)
       {
           if (u32A >= u32B)
           {
               return u32A - u32B;
           }
           else
           {
               return u32B - u32A;
           }
       }

       /// <summary>
       /// Only a lowercase "0x" prefix is removed. HexNumber fills the 16 bits directly, so "FFFF"
       /// gives −1 and "7FFF" gives 32767.
       /// </summary>
       public Int16 Transform_HexStringToShort(string strValue)
       {
           if (strValue.StartsWith("0x"))
           {
               strValue = strValue.Substring(2);
           }

           return Int16.Parse(strValue, System.Globalization.NumberStyles.HexNumber);
       }

       /// <summary>
       /// bCheckBit acts as a mask, and the result is true when any of its bits is set in
       /// bCheckData. Data 0x05 gives true with mask 0x04 and false with mask 0x0A.
       /// </summary>
       public bool Check_Bit(byte bCheckData, byte bCheckBit)
       {
           bool bRetValue = false;

           if ((bCheckData & bCheckBit) != 0x00)
           { bRetValue = true; }
           else { bRetValue = false; }

           return bRetValue;
       }

    }
}
