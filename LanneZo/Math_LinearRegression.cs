/*
 * Fits a straight line for each gain row, relating log10 of the sample position to the measured
 * values, and uses slope and SNR tables to choose a stable TXPW per setting and then one overall
 * value. The fitting steps share results through caller-owned arrays and must run in data order:
 * CheckAndFind_BigDrop can trim each row first, the Sigma methods produce sums and means,
 * Formula_B needs those sums, Formula_A needs B, and Formula_Result needs both. Methods ending in
 * _SC take a length per row to match trimmed rows. StableTXPW_Optimum reduces the per-setting
 * results to one value.
 */
using System;
using System.Windows.Forms;

namespace LanneZo
{
    class Math_LinearRegression
    {
        /// <summary>
        /// This field is used only for Sub_ABS_Value_Uint32 in CheckAndFind_BigDrop.
        /// </summary>
        Math_Common MathCommon = new Math_Common();

        // 用來計算數據擷取所需要的時間, numberOFpoint(test point個數), numbers of N-Drive, time(us) for TXPW
        // bitTime是用來計算unit想能算出從Drive0依序下來要多久
        // f/w mp版本參數
        // N3018 mp 111f => mp 11E0 : ND2A,  mp 4000: 72, mp 2000: 48  
        // N3018 mp 111f => mp 11E8 : ND2A,  mp 4000: 96, mp 2000: 64 
        public Int32 ScanTime_us(Int32 s32NODP, Int32 s32DrivingNumber, Int32 s32TXPW)
        {
            // The result depends on the global MCU version: two versions divide the product by 72,
            // two others divide it by 96, and any other version leaves the result at 0. For
            // example, 10 drives, TXPW 36 and 2 points on version 0x2315 give 10·36·2·2/72 = 20,
            // truncated by integer division.
            Int32 s32ScanTimeOfAllPoint = 0;


            if ((Global.Global_Variable.gu16MCU_Version == 0x2315) || (Global.Global_Variable.gu16MCU_Version == 0x2312))
            {
                s32ScanTimeOfAllPoint = (s32DrivingNumber * s32TXPW * 2 * s32NODP) / 72;

            }
            else if ((Global.Global_Variable.gu16MCU_Version == 0x2510) || (Global.Global_Variable.gu16MCU_Version == 0x2511))
            {
                s32ScanTimeOfAllPoint = (s32DrivingNumber * s32TXPW * 2 * s32NODP) / 96;

            }

            return s32ScanTimeOfAllPoint;


        }

        /// <summary>
        /// For each gain row, adjacent pairs are compared from the end toward the start, and the
        /// scan stops at the first pair whose values differ by more than 20. The later index of
        /// that pair is the break index. Samples from the break to the end move to the front, and
        /// the row length becomes N − break. For example, N = 6 with a jump between indices 2 and 3
        /// gives break 3, length 3, and entries 3..5 copied to 0..2. Without a jump, the length
        /// stays N.
        /// </summary>
        public void CheckAndFind_BigDrop(ref int[] s32DataLength, ref uint[,] u32Data, Int32 s32GainNumber, Int32 s32DataNumber)
        {
            int s32GainCount = 0;
            int s32DataCount = 0;
            bool[] bolOverThr = new bool[s32GainNumber];
            int[] s32BreakIndex = new int[s32GainNumber];

            for (s32GainCount = 0; s32GainCount < s32GainNumber; s32GainCount++)
            {
                bolOverThr[s32GainCount] = false;
                s32BreakIndex[s32GainCount] = 0;
                for (s32DataCount = s32DataNumber; s32DataCount > 1; s32DataCount--)
                {
                    if (MathCommon.Sub_ABS_Value_Uint32(u32Data[s32GainCount, s32DataCount - 1],
                                                        u32Data[s32GainCount, s32DataCount - 2]) > 20)
                    {
                        bolOverThr[s32GainCount] = true; 
                        s32BreakIndex[s32GainCount] = s32DataCount - 1;
                        break;
                    }
                }
            }

            for (s32GainCount = 0; s32GainCount < s32GainNumber; s32GainCount++)
            {
                s32DataLength[s32GainCount] = s32DataNumber - s32BreakIndex[s32GainCount];
                if (bolOverThr[s32GainCount])
                {
                    // Entries past the new length keep their old values, so only the first
                    // s32DataLength[g] entries of a row are meaningful.
                    for (s32DataCount = s32BreakIndex[s32GainCount]; s32DataCount < s32DataNumber; s32DataCount++)
                    {
                        u32Data[s32GainCount, s32DataCount - s32BreakIndex[s32GainCount]] = u32Data[s32GainCount, s32DataCount];
                    }
                }
            }
        }



        /// <summary>
        /// Uses x = log10(i) for i = 1..N, so adLogX[0] is 0. For example, N = 10 gives ΣX =
        /// log10(10!) ≈ 6.56 and a mean of about 0.656, while N = 0 makes the mean NaN.
        /// </summary>
        public void SigmaX_AvgX_LogX (ref double[] adLogX, ref double dSigmaX, ref double dAvgX, Int32 s32DataNumber)
        {
            Double dLogX = 0;

            dSigmaX = 0;
            for (int i = 1; i <= s32DataNumber; i++)
            {
                            
                dLogX = Math.Log10(i);               
                dSigmaX = dSigmaX + dLogX;
                adLogX[i-1] = dLogX;
                
            }
            dAvgX = dSigmaX / s32DataNumber;

        }

        /// <summary>
        /// The kept samples of row j are the last as32DataNumber[j] of N, so their x values
        /// continue from the offset N − L as log10(offset + i + 1). For example, N = 6 and L = 3
        /// give log10 4, log10 5 and log10 6, which are the positions those samples had before
        /// trimming.
        /// </summary>
        public void SigmaX_AvgX_LogX_SC(ref double[,] adLogX, ref double[] adSigmaX, ref double[] adAvgX, Int32 s32GainNumber, Int32 s32DataNumber, Int32[] as32DataNumber)
        {
            Double dLogX = 0;
            int s32DataCnt = 0;

            for (int j = 0; j < s32GainNumber; j++)
            {
                adSigmaX[j] = 0;
                s32DataCnt = s32DataNumber - as32DataNumber[j];
                for (int i = 0; i < as32DataNumber[j]; i++)
                {

                    dLogX = Math.Log10((i+1+ s32DataCnt));
                    adLogX[j,i] = dLogX;
                    adSigmaX[j] = adSigmaX[j] + dLogX;

                }
                adAvgX[j] = adSigmaX[j] / as32DataNumber[j];
            }

        }
        /// <summary>
        /// Each row is summed in uint and its mean is truncated, so 5, 6, 6 gives a sum of 17 and a
        /// mean of 5.
        /// </summary>
        public void SigmaY_AvgY(ref uint[] au32SigmaY, ref uint[] u32AvgY, uint[,] u32Y, Int32 s32GainNumber, Int32 s32DataNumber)
        {
            for (int j = 0; j < s32GainNumber; j++)
            {
                au32SigmaY[j] = 0;

                for (int i = 0; i < s32DataNumber; i++)
                {
                    au32SigmaY[j] = au32SigmaY[j] + u32Y[j, i];
                }
                u32AvgY[j] = ((uint)(au32SigmaY[j] / s32DataNumber));
            }


        }
        /// <summary>
        /// This is the per-row-count form of SigmaY_AvgY, and a row count of 0 throws
        /// DivideByZeroException.
        /// </summary>
        public void SigmaY_AvgY_SC(ref uint[] au32SigmaY, ref uint[] u32AvgY, uint[,] u32Y, Int32 s32GainNumber, Int32[] as32DataNumber)
        {
            for (int j = 0; j < s32GainNumber; j++)
            {
                au32SigmaY[j] = 0;

                for (int i = 0; i < as32DataNumber[j]; i++)
                {
                    au32SigmaY[j] = au32SigmaY[j] + u32Y[j, i];
                }
                u32AvgY[j] = ((uint)(au32SigmaY[j] / as32DataNumber[j]));
            }


        }

        /// <summary>
        /// Computes Σ(y·x) per row, with one x array shared by all rows.
        /// </summary>
        public void SigmaXY(ref double[] adSigmaXY, uint[,] au32Y, double[] adX, Int32 s32GainNumber, Int32 s32DataNumber)
        {
            for (int j = 0; j < s32GainNumber; j++)
            {
                adSigmaXY[j] = 0;
                for (int i = 0; i < s32DataNumber; i++)
                {
                    adSigmaXY[j] = adSigmaXY[j] + (au32Y[j, i] * adX[i]);
                }
            }

        }
        /// <summary>
        /// Reads the per-row x values from SigmaX_AvgX_LogX_SC, so the x for sample i depends on
        /// row j.
        /// </summary>
        public void SigmaXY_SC(ref double[] adSigmaXY, uint[,] au32Y, double[,] adX, Int32 s32GainNumber, Int32[] as32DataNumber)
        {
            for (int j = 0; j < s32GainNumber; j++)
            {
                adSigmaXY[j] = 0;
                for (int i = 0; i < as32DataNumber[j]; i++)
                {
                    adSigmaXY[j] = adSigmaXY[j] + (au32Y[j, i] * adX[j, i]);
                }
            }

        }

        /// <summary>
        /// Casting one operand to UInt64 before multiplying keeps each square of a uint exact.
        /// </summary>
        public void SigmaYSquare(ref UInt64[] au64SigmaYSquare, uint[,] au32Y, Int32 s32GainNumber, Int32 s32DataNumber)
        {
            UInt64 u32Result = 0;

            for (int j = 0; j < s32GainNumber; j++)
            {
                au64SigmaYSquare[j] = 0;
                for (int i = 0; i < s32DataNumber; i++)
                {
                    u32Result = (UInt64)au32Y[j, i] * au32Y[j, i];
                    au64SigmaYSquare[j] = au64SigmaYSquare[j] + u32Result;
                }

            }
        }

        public void SigmaYSquare_SC(ref UInt64[] au64SigmaYSquare, uint[,] au32Y, Int32 s32GainNumber, Int32[] as32DataNumber)
        {
            UInt64 u32Result = 0;

            for (int j = 0; j < s32GainNumber; j++)
            {
                au64SigmaYSquare[j] = 0;
                for (int i = 0; i < as32DataNumber[j]; i++)
                {
                    u32Result = (UInt64)au32Y[j, i] * au32Y[j, i];
                    au64SigmaYSquare[j] = au64SigmaYSquare[j] + u32Result;
                }

            }
        }


        /// <summary>
        /// Computes B = (nΣxy − ΣxΣy) / (nΣy² − (Σy)²), the least-squares slope of x regressed on
        /// y. The denominator is evaluated in UInt64. Since nΣy² ≥ (Σy)², it is never negative, but
        /// it is 0 when every y in the row is equal, which makes B infinite or NaN.
        /// </summary>
        public void Formula_B(ref double[] dFormula_B, uint[] au32SigmaY, double dSigmaX, double[] adSigmaXY, UInt64[] au64SigmaYSquare, Int32 s32GainNumber, Int32 s32DataNumber)
        {

            UInt64 u64SigmaYPow2 = 0;
            UInt64 u32Temp = 0;

            for (int j = 0; j < s32GainNumber; j++)
            {
                u32Temp = au32SigmaY[j];
                u64SigmaYPow2 = u32Temp * u32Temp;
                dFormula_B[j] = ((s32DataNumber * adSigmaXY[j] - dSigmaX * (double)au32SigmaY[j]) / ((UInt64)s32DataNumber * au64SigmaYSquare[j] - u64SigmaYPow2));
            }
        }


        /// <summary>
        /// Uses the same formula as Formula_B, with a per-row n and a per-row Σx.
        /// </summary>
        public void Formula_B_SC(ref double[] dFormula_B, uint[] au32SigmaY, double[] adSigmaX, double[] adSigmaXY, UInt64[] au64SigmaYSquare, Int32 s32GainNumber, Int32[] as32DataNumber)
        {
            UInt64 u64SigmaYPow2 = 0;
            UInt64 u32Temp = 0;

            for (int j = 0; j < s32GainNumber; j++)
            {
                u32Temp = au32SigmaY[j];
                u64SigmaYPow2 = u32Temp * u32Temp;
                dFormula_B[j] = ((as32DataNumber[j] * adSigmaXY[j] - adSigmaX[j] * (double)au32SigmaY[j]) / ((UInt64)as32DataNumber[j] * au64SigmaYSquare[j] - u64SigmaYPow2));
            }
        }

        /// <summary>
        /// Computes the intercept of that regression as A = mean(x) − B·mean(y), using the
        /// truncated integer mean of y.
        /// </summary>
        public void Formula_A(ref double[] dFormula_A, double[] dFormula_B, double dAvgX, uint[] u32AvgY, Int32 s32GainNumber)
        {
            for (int j = 0; j < s32GainNumber; j++)
            {
                dFormula_A[j] = dAvgX - (dFormula_B[j] * u32AvgY[j]);
            }
        }

        public void Formula_A_SC(ref double[] dFormula_A, double[] dFormula_B, double[] adAvgX, uint[] u32AvgY, Int32 s32GainNumber)
        {
            for (int j = 0; j < s32GainNumber; j++)
            {
                dFormula_A[j] = adAvgX[j] - (dFormula_B[j] * u32AvgY[j]);
            }
        }


        /// <summary>
        /// Inverts x = A + B·y to get the fitted y = (x − A)/B at each position. For example, A =
        /// −1, B = 0.01 and x = log10 10 = 1 give (1 + 1)/0.01 = 200.
        /// </summary>
        public void Formula_Result(ref double[,] adFormula_Result, double[] dFormula_A, double[] dFormula_B, double[] adLogX, Int32 s32GainNumber, Int32 s32DataNumber)
        {
            for (int j = 0; j < s32GainNumber; j++)
            {
                for (int i = 0; i < s32DataNumber; i++)
                {

                    adFormula_Result[j, i] = ((adLogX[i] - dFormula_A[j]) / dFormula_B[j]);

                }
            }
        }
        /// <summary>
        /// Evaluates each row with its own x values and only over its own length.
        /// </summary>
        public void Formula_Result_SC(ref double[,] adFormula_Result, double[] dFormula_A, double[] dFormula_B, double[,] adLogX, Int32 s32GainNumber, Int32[] as32DataNumber)
        {
            for (int j = 0; j < s32GainNumber; j++)
            {
                for (int i = 0; i < as32DataNumber[j]; i++)
                {

                    adFormula_Result[j, i] = ((adLogX[j, i] - dFormula_A[j]) / dFormula_B[j]);

                }
            }
        }


        /// <summary>
        /// For each row, the first table entry is stored when the delta spread (max − min) is below
        /// s32DeltaThreshold and every SNR is at least s32SnrThreshold; otherwise the entry is left
        /// unchanged. For example, deltas from 100 to 112 with threshold 20 and every SNR passing
        /// give au32TxpwTable[0].
        /// </summary>
        public void SaturationTXPW(ref uint[] au32StableTXPW, uint[] au32TxpwTable, Int32[,] as32DeltaC, double[,] adSNR, uint s32GainNumber, uint s32DataNumber, Int32 s32DeltaThreshold, Int32 s32SnrThreshold)
        {
            Int32 s32MaxValue = 0;
            Int32 s32MinValue = 0;
            bool bolRetValue = false;

            for (UInt32 j = 0; j < s32GainNumber; j++)
            {
                // The minimum and maximum start at opposite extremes, so the first element sets
                // both.
                s32MaxValue = Int32.MinValue;
                s32MinValue = Int32.MaxValue;
                bolRetValue = true;

                for (UInt32 i = 0; i < s32DataNumber; i++)
                {
                    if (as32DeltaC[j, i] <= s32MinValue)
                    {
                        s32MinValue = as32DeltaC[j, i];
                    }

                    if (as32DeltaC[j, i] >= s32MaxValue)
                    {
                        s32MaxValue = as32DeltaC[j, i];
                    }
                }

                for (UInt32 i = 0; i < s32DataNumber; i++)
                {
                    if (adSNR[j, i] < s32SnrThreshold)
                    {
                        bolRetValue = false;
                        break;
                    }
                }

                if (s32MaxValue - s32MinValue < s32DeltaThreshold)
                {
                    if (bolRetValue == true)
                    {
                        au32StableTXPW[j] = au32TxpwTable[0];

                    }
                }
            }
        }
        /// <summary>
        /// For each row, finds the first point whose slope is below s32SlopeThreshold and whose SNR
        /// is above s32SnrThreshold, then stores the next table entry plus the tolerance. If that
        /// point is the last one, its own entry is used instead. Rows without such a point keep
        /// their previous value. For example, a match at i = 2 with table 100, 120, 140, 160 and
        /// tolerance 10 gives 170.
        /// </summary>
        public void StableTXPW_EachSetting(ref uint[] au32StableTXPW, double[,] adSlope, double[,] adSNR, uint[] au32TxpwTable, Int32 s32SlopeThreshold, Int32 s32SnrThreshold, Int32 s32Tolerance, Int32 s32GainNumber, Int32 s32DataNumber)
        {

            for (int j = 0; j < s32GainNumber; j++)
            {
                for (int i = 0; i < s32DataNumber; i++)
                {
                    if ((adSlope[j, i] < s32SlopeThreshold) && (adSNR[j, i] > s32SnrThreshold))
                    {
                        //careful! if all point is stable
                        if (i < s32DataNumber - 1)
                        {
                            au32StableTXPW[j] = au32TxpwTable[i + 1] + (uint)s32Tolerance;
                        }
                        else
                        {
                            au32StableTXPW[j] = au32TxpwTable[i] + (uint)s32Tolerance;
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Only rows whose result is still 0 are processed, so values already stored, such as those
        /// from SaturationTXPW, are kept. A row is set to 0 when more than half of its points have
        /// SNR below 10, or when its slope spread is not above 1. Otherwise the first-match rule of
        /// StableTXPW_EachSetting applies, with a separate slope threshold for each row.
        /// </summary>
        public void StableTXPW_EachSetting2(ref uint[] au32StableTXPW, double[,]adSlope, double[,] adSNR, uint[] au32TxpwTable, double[] adSlopeThreshold, Int32 s32SnrThreshold, Int32 s32Tolerance, Int32 s32GainNumber, Int32 s32DataNumber)
        {

            bool bolRetValue = true;
            int s32LowSNRCnt = 0;
            double dMaxSlope = 0;
            double dMinSlope = 999;
            double dGap = 0;

            for (int j = 0; j < s32GainNumber; j++)
            {
                if (au32StableTXPW[j] == 0)
                {
                    s32LowSNRCnt = 0;
                    dMaxSlope = 0;
                    dMinSlope = 999;
                    for (int i = 0; i < s32DataNumber; i++)
                    {
                        if (adSNR[j, i] < 10)
                        {
                            s32LowSNRCnt = s32LowSNRCnt + 1;
                        }
                        if (adSlope[j, i] > dMaxSlope)
                        {
                            dMaxSlope = adSlope[j, i];
                        }
                        if (adSlope[j, i] < dMinSlope)
                        {
                            dMinSlope = adSlope[j, i];
                        }
                    }
                    bolRetValue = true;

                    // Halving is done with integer division, so with 5 points N/2 = 2, and 3
                    // low-SNR points reject the row.
                    if (s32LowSNRCnt > (s32DataNumber / 2))
                    {
                        bolRetValue = false;
                    }
                    dGap = dMaxSlope - dMinSlope;
                    // A row that passes these checks but has no point meeting both thresholds
                    // stays 0, because it entered as 0.
                    if ((bolRetValue == true) && (dGap > 1))
                    {
                        for (int i = 0; i < s32DataNumber; i++)
                        {
                            if ((adSlope[j, i] < adSlopeThreshold[j]) && (adSNR[j, i] > s32SnrThreshold))
                            {
                                //careful! if all point is stable
                                if (i < s32DataNumber - 1)
                                {
                                    au32StableTXPW[j] = au32TxpwTable[i + 1] + (uint)s32Tolerance;
                                }
                                else
                                {
                                    au32StableTXPW[j] = au32TxpwTable[i] + (uint)s32Tolerance;
                                }
                                break;

                            }
                        }
                    }
                    else
                    {
                        au32StableTXPW[j] = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Works like StableTXPW_EachSetting2, but each row spans only its trimmed length L, and i
        /// is shifted by N − L to address the full table. The fallback uses the last table entry,
        /// and the low-SNR count is compared with half of N. For example, N = 6, L = 3 and a match
        /// at i = 0 give au32TxpwTable[4] plus the tolerance.
        /// </summary>
        public void StableTXPW_EachSetting_SC2(ref uint[] au32StableTXPW, double[,] adSlope, double[,] adSNR, uint[] au32TxpwTable, double[] adSlopeThreshold, Int32 s32SnrThreshold, Int32 s32Tolerance, Int32 s32GainNumber, Int32 s32DataNumber, Int32[] as32DataLength)
        {

            bool bolRetValue = true;
            int s32LowSNRCnt = 0;
            int s32DataCnt = 0;
            double dMaxSlope = 0;
            double dMinSlope = 999;
            double dGap = 0;

            for (int j = 0; j < s32GainNumber; j++)
            {
                if (au32StableTXPW[j] == 0)
                {
                    s32LowSNRCnt = 0;
                    dMaxSlope = 0;
                    dMinSlope = 999;
                    for (int i = 0; i < as32DataLength[j]; i++)
                    {
                        if (adSNR[j, i] < 10)
                        {
                            s32LowSNRCnt = s32LowSNRCnt + 1;
                        }
                        if (adSlope[j, i] > dMaxSlope)
                        {
                            dMaxSlope = adSlope[j, i];
                        }
                        if (adSlope[j, i] < dMinSlope)
                        {
                            dMinSlope = adSlope[j, i];
                        }
                    }
                    bolRetValue = true;

                    if (s32LowSNRCnt > (s32DataNumber / 2))
                    {
                        bolRetValue = false;
                    }
                    dGap = dMaxSlope - dMinSlope;
                    if ((bolRetValue == true) && (dGap > 1))
                    {
                        s32DataCnt = s32DataNumber - as32DataLength[j];
                        for (int i = 0; i < as32DataLength[j]; i++)
                        {
                            if ((adSlope[j, i] < adSlopeThreshold[j]) && (adSNR[j, i] > s32SnrThreshold))
                            {
                                //careful! if all point is stable
                                if ((i + s32DataCnt) < s32DataNumber - 1)
                                {
                                    au32StableTXPW[j] = au32TxpwTable[(i + 1 + s32DataCnt)] + (uint)s32Tolerance;
                                }
                                else
                                {
                                    au32StableTXPW[j] = au32TxpwTable[s32DataNumber-1] + (uint)s32Tolerance;
                                }
                                break;

                            }
                        }
                    }
                    else
                    {
                        au32StableTXPW[j] = 0;
                    }
                }
            }
        }




        /// <summary>
        /// Applies the first-match rule of StableTXPW_EachSetting over each row's own length,
        /// indexing the table by i + 1 within that row.
        /// </summary>
        public void StableTXPW_EachSetting_SC(ref uint[] au32StableTXPW, double[,] adSlope, double[,] adSNR, uint[] au32TxpwTable, Int32 s32SlopeThreshold, Int32 s32SnrThreshold, Int32 s32Tolerance, Int32 s32GainNumber, Int32[] as32DataNumber)
        {
            for (int j = 0; j < s32GainNumber; j++)
            {
                for (int i = 0; i < as32DataNumber[j]; i++)
                {
                    if ((adSlope[j, i] < s32SlopeThreshold) && (adSNR[j, i] > s32SnrThreshold))
                    {
                        //careful! if all point is stable
                        if (i < as32DataNumber[j] - 1)
                        {
                            au32StableTXPW[j] = au32TxpwTable[i + 1] + (uint)s32Tolerance;
                        }
                        else
                        {
                            au32StableTXPW[j] = au32TxpwTable[i] + (uint)s32Tolerance;
                        }
                        break;
                    }
                }
            }
        }


        /// <summary>
        /// Averages the non-zero entries with integer division, then returns the largest entry that
        /// does not exceed that mean plus 150. For example, 300, 0, 500, 900 give a mean of 1700/3
        /// = 566 and a limit of 716, so 500 is chosen. If every entry is 0, the result is 0.
        /// </summary>
        public void StableTXPW_Optimum(ref uint u32Optimum_TXPW, uint[] au32StableTXPW, Int32 s32SettingNumber)
        {
            uint u32MeanValue = 0;
            uint u32TotalValue = 0;
            uint u32CountValue = 0;

            for (int i = 0; i < s32SettingNumber; i++) 
            {
                if (au32StableTXPW[i] > 0) 
                {
                    u32TotalValue = u32TotalValue + au32StableTXPW[i];
                    u32CountValue++;
                }
            }

            if (u32CountValue > 0) 
            {
                u32MeanValue = u32TotalValue / u32CountValue;
            }                   
            
            u32Optimum_TXPW = 0;
            for (int i = 0; i < s32SettingNumber; i++) 
            {
                // Zero entries also pass this test, but any larger qualifying entry replaces them
                // because the scan keeps the maximum.
                if ((au32StableTXPW[i] >= u32Optimum_TXPW) && (au32StableTXPW[i] <= (u32MeanValue + 150))) 
                {
                    u32Optimum_TXPW = au32StableTXPW[i];
                }
            }
        }


    }
    
}
