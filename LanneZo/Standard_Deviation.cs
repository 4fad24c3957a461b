/*
 * Computes a population standard deviation over an index range of an Int32 array, rounded to a
 * whole number, using the truncated mean from Math_Common.AVG_Array_Int32. It also computes a
 * per-row sample deviation of a 2-D double array and returns that deviation added to the row mean.
 */
using System;
using System.Windows.Forms;

namespace LanneZo
{
    class Standard_Deviation
    {
        Math_Common MathCommon = new Math_Common();

        //
        // STDEV Calc 
        //

        // 輸入一個陣列，  目前支援 Int32
        public uint STDEV_Sigma(Int32[] u32SourceData, ushort u16StartIndex, ushort u16EndIndex)
        {
            // Indices below the start stay 0 and are never read, because the mean uses the same
            // range.
            Int32[] s32Data = new Int32[u16EndIndex+1];
            Int32 s32Avg = 0;               
            UInt32 u32RetValue = 0;

            Double dVar = 0;
            Double dStdDev = 0;
            Double dTemp = 0;

            for (int i = u16StartIndex ; i <= u16EndIndex; i++)
            {
                s32Data[i] = u32SourceData[i];
            }

            s32Avg =  MathCommon.AVG_Array_Int32<Int32>(s32Data, u16StartIndex, u16EndIndex);


            for (int i = u16StartIndex ; i <= u16EndIndex; i++)
            {
                dTemp = Math.Pow(Convert.ToDouble(s32Avg - u32SourceData[i]), 2);
                dVar += dTemp;
            }

            dVar /= (u16EndIndex - u16StartIndex + 1); 
            


            dStdDev = Math.Sqrt(dVar);

            // Rounds to the nearest integer with ties to even. For example, 2, 4, 4, 4, 5, 5, 7, 9
            // give mean 5, variance 4 and result 2.
            u32RetValue = Convert.ToUInt32(dStdDev); 
           

            return u32RetValue;
        }

        //
        // 2維陣列的STDEV
        // 
        public double[] STDEV_Array_Sigma(double[,] adSourceData, double[] adAvg, uint u32SettingNumber, uint u32DataNumber)
        {
            double[] adRetValue = new double[u32SettingNumber];
            double dSum = 0;

            for (int i=0; i < u32SettingNumber; i++)
            {
                dSum = 0;
                
                for (int j = 0; j<u32DataNumber; j++)
                {
                    dSum += Math.Pow(adAvg[i] - adSourceData[i,j], 2);
                }
                
                // Dividing by n − 1 gives the sample variance.
                dSum = dSum / (u32DataNumber-1);
                adRetValue[i] = Math.Sqrt(dSum);

                // Returns the mean plus the deviation, so a mean of 10 with values 8 and 12 gives
                // 12.83.
                adRetValue[i] = adAvg[i] + adRetValue[i];
            }
            return adRetValue;
        }
    }
}
