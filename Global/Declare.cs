/*
 * Holds the program's shared definitions: Win32 imports for high-resolution timing, window lookup,
 * INI reading and window messaging; helpers that map a gain RF/RINT pair to a 1..35 rank and back,
 * compute NODP and TXPW for four IC names, and pick the most frequent large reading; and the
 * static structs and classes that carry tuning ranges, results, raw-data buffers and flags. Almost
 * all state sits in static fields, so every caller reads and writes one process-wide copy, and
 * nothing here locks it. NODP relies on Global_Struct.ParameterBuffer already holding its minimum
 * and maximum. Both gain helpers report bad input by throwing GainOutOfRangeException.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Windows.Forms;

namespace Global
{
    #region Function For Global Using
    /// <summary>
    /// Static helpers only. The private bounds and table below are read by GetGainWeight and
    /// GetActualGainValue, which undo each other over the table.
    /// </summary>
    class Global_Function
    {
        #region Define For Searching
        /// <summary>
        /// Inclusive bounds: RF 1..7 picks a table row as RF - 1, and RINT 2..6 picks a column as
        /// RINT - 2, which gives the table its 7 by 5 shape. Changing a bound without resizing the
        /// table shifts or overruns the lookup.
        /// </summary>
        static private UInt16 Gain_RF_Start = 1, Gain_RF_End = 7;
        static private UInt16 Gain_RINT_Start = 2, Gain_RINT_End = 6;
            
        /// <summary>
        /// Each rank from 1 to 35 appears exactly once, so a rank maps back to a single RF/RINT
        /// pair. Within a row, ranks grow with RINT; within a column, they grow as RF falls. RF 7
        /// with RINT 2 is rank 1, and RF 1 with RINT 6 is rank 35.
        /// </summary>
        static private Int32[,] ai32GainSortTable = new Int32[,]
        {   
                                { 11,  19,  25,  32,  35},
                                {  8,  15,  22,  29,  34},
                                {  5,  12,  18,  26,  33},
                                {  4,  10,  17,  24,  31}, 
                                {  3,  9,   16,  23,  30},
                                {  2,  7,   14,  21,  28},
                                {  1,  6,   13,  20,  27}
        };

        /// <summary>
        /// Rank range checked by GetActualGainValue. It equals the smallest and largest table
        /// entries; editing only one side lets valid ranks be rejected, or lets invalid ones pass
        /// the check and then match nothing.
        /// </summary>
        static public int GainRankMin = 1;
        static public int GainRankMax = 35;
        
        #endregion

        #region Define For Computer Speed
        // Calcute Processer Speed
        [DllImport("kernel32.dll")]
        public static extern short QueryPerformanceCounter(ref long lpPerformanceCount);

        /// <summary>
        /// The frequency is performance-counter ticks per second; Delay_us reads it on every call
        /// to turn microseconds into ticks.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern short QueryPerformanceFrequency(ref long lpFrequency);
        #endregion

        #region Define For FindWindow
        /// <summary>
        /// Returns IntPtr.Zero when no top-level window matches; a null class name or title matches
        /// any value for that field.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        #endregion

        #region Define For GetWindow
        //具有98的效果，查找已“开窗”窗口的句柄
        [DllImport("User32.dll")]
        public static extern IntPtr GetWindow(IntPtr hWnd, uint wCmd);
        #endregion

        #region Define For GetWindowText
        //具有98的效果，查找窗口的句柄
        [DllImport("user32.dll")]
        public extern static int GetWindowText(IntPtr hWnd, StringBuilder title, int maxBufSize);
        #endregion

        #region Define For IsWindowVisible
        //查找窗口是否可见
        [DllImport("user32.dll")]
        public static extern bool IsWindowVisible(IntPtr hWnd);
        #endregion

        #region Go IDLE - Declare link to kernel32.dll file Private for Use By Other C# Class
        // Declare function "GetPrivateProfileString"
        [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern int GetPrivateProfileString(
            string sectionName,
            string keyName,
            string defaultReturnString,
            StringBuilder returnString,
            int returnStringLength,
            string filePath
        );
        #endregion

        #region Allocate Global Memory
        /// <summary>
        /// Copies a value into newly allocated unmanaged global memory and returns the pointer. The
        /// caller owns the block and must release it with IntPtrFree. T needs a layout that Marshal
        /// can size and copy.
        /// </summary>
        public static IntPtr IntPtrAlloc<T>(T param)
        {
            IntPtr retval = Marshal.AllocHGlobal(Marshal.SizeOf(param));
            // false because the fresh block holds no earlier structure whose contents would need
            // releasing first.
            Marshal.StructureToPtr(param, retval, false);
            return retval;
        }

        /// <summary>
        /// Frees a block from IntPtrAlloc and zeroes the caller's variable through ref, so a second
        /// call on the same variable throws NullReferenceException instead of freeing the block
        /// twice.
        /// </summary>
        public static void IntPtrFree(ref IntPtr preAllocated)
        {
            if (IntPtr.Zero == preAllocated) {
                throw new System.NullReferenceException("Go Home");
            }
            Marshal.FreeHGlobal(preAllocated);
            preAllocated = IntPtr.Zero;
        }
        #endregion

        #region Calcute Number For Define GPIO Delay Time In Signal State
        /// <summary>
        /// Busy-waits delay_Time microseconds on the performance counter. For example, at
        /// 10,000,000 ticks per second a delay of 50 gives 500 ticks. delay_Time * s64Frequency must fit in
        /// a long. A delay of zero or less still reads the counter once before returning.
        /// </summary>
        public static void Delay_us(long delay_Time)
        {
            long s64CounterNow = 0;
            long s64CounterStart = 0;
            long s64Frequency = 0;
            long s64ElapsedTicks = 0;

            QueryPerformanceFrequency(ref s64Frequency);
            // Multiplies before dividing so short delays keep their precision in integer math;
            // dividing first would truncate, since 50 / 1000000 is 0.
            long s64DelayTicks = delay_Time * s64Frequency / 1000000;
            QueryPerformanceCounter(ref s64CounterStart);

            do
            {
                QueryPerformanceCounter(ref s64CounterNow);
                s64ElapsedTicks = s64CounterNow - s64CounterStart;
                // Sleep(0) gives the rest of the time slice to any ready thread of equal priority,
                // but the loop keeps spinning, so this thread stays busy for the whole delay.
                System.Threading.Thread.Sleep(0);
            } while (s64ElapsedTicks < s64DelayTicks);
        }
        #endregion

        #region GetGainWeight
        /// <summary>
        /// Returns the gain rank for an RF/RINT pair and throws GainOutOfRangeException for values
        /// outside 1..7 or 2..6. For example, RF 4 with RINT 3 reads row 3, column 1, which is 10.
        /// </summary>
        public static int GetGainWeight(UInt16 Gain_RF, UInt16 Gain_RINT)
        {
            // The parameters are unsigned, so no negative value reaches this check; RF 0 or 8 and
            // RINT 1 or 7 are the nearest inputs it rejects.
            if ((Gain_RF > Gain_RF_End) || (Gain_RF < Gain_RF_Start) || (Gain_RINT > Gain_RINT_End) || (Gain_RINT < Gain_RINT_Start))
            {
                throw new CustomException.GainOutOfRangeException(); 
            }

            // The offsets turn the 1-based RF and the 2-based RINT into zero-based indexes.
            return ai32GainSortTable[Gain_RF - Gain_RF_Start, Gain_RINT - Gain_RINT_Start];
        }

        /// <summary>
        /// Reverses GetGainWeight: scans the whole table for Gain_Weight and writes the row and
        /// column back as RF and RINT. For example, rank 20 sits at row 6, column 3, giving RF 7
        /// and RINT 5. A rank outside 1..35 throws before either output is touched.
        /// </summary>
        public static void GetActualGainValue(Int32 Gain_Weight, ref UInt16 Gain_RF, ref UInt16 Gain_RINT)
        {
            if ((Gain_Weight > GainRankMax) || (Gain_Weight < GainRankMin))
            {
                throw new CustomException.GainOutOfRangeException();
            }

            // There is no early exit: every cell is visited even after the match. That costs
            // nothing here because each rank occurs once; if the table held duplicates, the last
            // match in row-major order would win.
            for (UInt16 i = 0; i <= (Gain_RF_End - Gain_RF_Start); ++i)
            {
                for (UInt16 j = 0; j <= (Gain_RINT_End - Gain_RINT_Start); ++j)
                {
                    if (ai32GainSortTable[i, j] == Gain_Weight)
                    {
                        Gain_RF = (UInt16)(i + Gain_RF_Start);
                        Gain_RINT = (UInt16)(j + Gain_RINT_Start);
                    }
                }
            }
        }
        #endregion

        #region NODP
        /// <summary>
        /// Computes a count from the scan time, drive lines and TX pulse width, then clamps it to
        /// ParameterBuffer's NODP range. For example, IXBENIX2315 with ScanTime 1000, DrivingNumber 10
        /// and TXPW 200 gives 72000 / (12 * 200 * 2) = 15. An unknown ICName leaves 0, which is
        /// then raised to the minimum.
        /// </summary>
        public static Int32 NODP(string ICName, Double ScanTime, Int32 DrivingNumber, Int32 TXPW)
        {
            Int32 Value = 0;

            if (ICName == "IXBENIX2315" || ICName == "IXBENIX2312")
            {
                // Convert.ToInt32 rounds the double to the nearest integer, ties to even, rather
                // than truncating. With DrivingNumber -2 or TXPW 0 the divisor is 0.0, the
                // quotient is infinite or NaN, and the conversion throws OverflowException.
                Value = Convert.ToInt32(ScanTime * 72 / (Convert.ToDouble((DrivingNumber + 2) * TXPW * 2)));
            }
            else if (ICName == "IXBENIX2510" || ICName == "IXBENIX2511")
            {
                Value = Convert.ToInt32(ScanTime * 96 / (Convert.ToDouble((DrivingNumber + 2) * TXPW * 2)));
            }

            // The maximum is applied before the minimum, so if ParameterBuffer ever holds
            // u16NODP_Min above u16NODP_Max, the result is the minimum.
            if (Value > Global_Struct.ParameterBuffer.u16NODP_Max)
            {
                Value = Global_Struct.ParameterBuffer.u16NODP_Max;
            }

            if (Value < Global_Struct.ParameterBuffer.u16NODP_Min)
            {
                Value = Global_Struct.ParameterBuffer.u16NODP_Min;
            }

            return Value;
        }
        #endregion

        #region TXPW
        /// <summary>
        /// Pulse width is TDF plus an offset that depends on the IC family: TDF 20 gives 200 on
        /// IXBENIX2315/IXBENIX2312 and 73 on IXBENIX2510/IXBENIX2511. Any other name returns 0.
        /// </summary>
        public static int TXPW(string ICName, int TDF)
        {
            // Names are compared exactly and case-sensitively; NODP recognizes the same four
            // names.
            if (ICName == "IXBENIX2315" || ICName == "IXBENIX2312")
            {
                return TDF + 180;
            }
            else if (ICName == "IXBENIX2510" || ICName == "IXBENIX2511")
            {
                return TDF + 53;
            }
            return 0;
        }
        #endregion

        #region Get Mode Number
        /// <summary>
        /// Returns the most frequent value among entries of 200 or more and ignores smaller ones. A
        /// tie goes to the value that appeared first in the list. For example, {250, 300, 300, 250,
        /// 100} gives a count of 2 for both 250 and 300, so 250 is returned. An empty list, or one
        /// with nothing at or above 200, returns 0.
        /// </summary>
        public static int GetModeNum(List<int> listValue)
        {
            List<int> listDistinct = new List<int>();
            List<int> listCount = new List<int>();
            int i32DistinctCount = 0;
            int count;
            foreach (int value in listValue)
            {
                if (value >= 200)
                {
                    count = 0;
                    // Each new value is counted once with a full pass over the list, so
                    // listDistinct and listCount stay index-aligned. The work grows with the
                    // square of the list length.
                    if (!listDistinct.Contains(value))
                    {
                        foreach (int value1 in listValue)
                        {
                            if (value == value1)
                            {
                                count++;
                            }
                        }
                        listDistinct.Add(value);
                        listCount.Add(count);
                        i32DistinctCount++;
                    }
                }
            }
            int i32MaxCount = 0;
            int i = 0;
            for (int j = 0; j < i32DistinctCount; j++)
            {
                i32MaxCount = i32MaxCount > listCount[j] ? i32MaxCount : listCount[j];
            }
            // Takes the first index that holds the maximum count; scanning from 0 is what makes
            // the earliest-seen value win a tie.
            for (int j = 0; j < i32DistinctCount; j++)
            {
                if (i32MaxCount == listCount[j])
                {
                    i = j;
                    break;
                }
            }
            // Guards the case with no counted values, where i stays 0 and indexing listDistinct
            // would throw.
            if (listDistinct.Count != 0)
            {
                return listDistinct[i];
            }
            else return 0;
        }
        #endregion
    }
    #endregion

    #region Define Value =====> Msg.ProcessState
    /// <summary>
    /// Custom window message numbers built on WM_USER, two enums that alias some of them, and the
    /// user32 SendMessage and PostMessage imports that deliver them.
    /// </summary>
    class MessageDefine
    {
        #region Message Type
        // Follow default of Window Message
        public const int WM_COPYDATA = 0x004A;
        /// <summary>
        /// WM_USER is 1024, so the custom messages below run from 1026 to 1033; for example,
        /// WM_SHOWINSTRUCTION is 1029. A receiver's switch must use these same offsets.
        /// </summary>
        public const int WM_USER = 0x0400;
        // Follow default of custom message
        public const int WM_GETRAWDATA_MYWINCONTROL = WM_USER + 2;
        public const int WM_MESSAGE = WM_USER + 3;
        public const int WM_TABCONTROL = WM_USER + 4;
        public const int WM_SHOWINSTRUCTION = WM_USER + 5;
        public const int WM_DAC = WM_USER + 6;
        public const int WM_MESSAGE_PARAMETER = WM_USER + 7;
        public const int WM_PROGRESSBARMAX = WM_USER + 8;
        public const int WM_PROGRESSBARVALUE = WM_USER + 9;
        // Numbers handled by FormMain.WndProc
        public enum WM_User
        {
            /// <summary>
            /// InitProgressBar is 1032 and SetPosProgressBar is 1033, the same numbers as the
            /// progress members of WNDMSG, so either enum can be cast to the int Msg.
            /// </summary>
            InitProgressBar = WM_PROGRESSBARMAX,
            SetPosProgressBar = WM_PROGRESSBARVALUE,
        }
        /// <summary>
        /// WM_LOGDISPLAY equals WM_SHOWINSTRUCTION, 1029.
        /// </summary>
        public enum WNDMSG
        {
            WM_LOGDISPLAY = WM_SHOWINSTRUCTION,
            WM_PROGRESS_SETMAX = WM_PROGRESSBARMAX,
            WM_PROGRESS_SETPOS = WM_PROGRESSBARVALUE,
        }
        public enum MessageType
        {
            MT_SHOW_ERROR = 9,
        }
        // Define calling convention...
        [DllImport("user32.dll")]
        public static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam);

        /// <summary>
        /// String overload: the runtime marshals lParam as a native string pointer that is valid
        /// only for the duration of this blocking call.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, string lParam);

        /// <summary>
        /// PostMessage queues the message and returns at once, without waiting for the window to
        /// handle it, unlike SendMessage.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int PostMessage(IntPtr hWnd, int Msg, int wParam, int lParam);
        #endregion
    }
    #endregion

    #region Declare Struct

    /// <summary>
    /// Has only static properties, so all callers share one set of channel counts and resolution;
    /// an instance of the struct carries no data of its own.
    /// </summary>
    public struct _SYS_OTHERS
    {
        static public byte gu8Sense_Ch_NUM{get;set;}
        static public byte gu8Drive_Ch_NUM{get;set;}
        static public UInt16 gu16ResolutionX{get;set;}
        static public UInt16 gu16ResolutionY{get;set;}
    }

    /// <summary>
    /// One search result. Clear zeroes every number and resets bFindParameter to false.
    /// </summary>
    public struct _OPTIMUM_PARAMETER
    {
        public bool bFindParameter;
        public UInt16 u16GAIN_RF;
        public UInt16 u16GAIN_RINT;
        public UInt16 u16BK_CNT;
        public UInt16 u16TDF_TDB;
        public UInt16 u16TXPW;
        public UInt16 u16NODP;
        public Double SNR;
        public void Clear()
        {
            bFindParameter = false;
            u16GAIN_RF = 0;
            u16GAIN_RINT = 0;
            u16BK_CNT = 0;
            u16TDF_TDB = 0;
            u16TXPW = 0;
            u16NODP = 0;
            SNR = 0;
        }
    }
    /// <summary>
    /// Holds three _OPTIMUM_PARAMETER results by value. Because they are fields, MC.Clear() and the
    /// others reset this struct's own copies in place. Calling Clear on a copy, rather than on
    /// Global_Struct.SugesstionParameter itself, leaves the stored value unchanged.
    /// </summary>
    public struct _SUGESSTION_PARAMETER
    {
        public _OPTIMUM_PARAMETER MC;
        public _OPTIMUM_PARAMETER SCX;
        public _OPTIMUM_PARAMETER SCY;

        public void Clear()
        {
            MC.Clear();
            SCX.Clear();
            SCY.Clear();
        }
    }
    /// <summary>
    /// Tuning ranges and current settings read from the template. Sequential, so it can be copied
    /// to unmanaged memory for WM_COPYDATA.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct _PARA_RANGE
    {
        /// <summary>
        /// Field order defines the sequential byte layout: fifty-eight UInt16 values, then an Int32
        /// and a Double. Adding, removing or reordering a field changes the offsets that any reader
        /// of the copied bytes depends on.
        /// </summary>
        public UInt16 u16ReceivedFrom;
        public UInt16 u16TX_MaxCh;
        public UInt16 u16RX_MaxCh;
        public UInt16 u16RX_StartCH_RXMaxRange;
        public UInt16 u16RX_EndCH_RXMaxRange;
        public UInt16 u16TX_StartCH_RXMaxRange;
        public UInt16 u16TX_EndCH_RXMaxRange;
        public UInt16 u16RX_StartCH_TXMaxRange;
        public UInt16 u16RX_EndCH_TXMaxRange;
        public UInt16 u16TX_StartCH_TXMaxRange;
        public UInt16 u16TX_EndCH_TXMaxRange;
        public UInt16 u16TX_StartCH;
        public UInt16 u16TX_EndCH;
        public UInt16 u16RX_StartCH;
        public UInt16 u16RX_EndCH;
        public UInt16 u16SetChannel_Enable;
        public UInt16 u16NODP;
        public UInt16 u16NODP_Max;
        public UInt16 u16NODP_Min;
        public UInt16 u16MC_TXPW;
        public UInt16 u16MC_TXPW_Start;
        public UInt16 u16MC_TXPW_End;
        public UInt16 u16SC_TXPW;
        public UInt16 u16SC_TXPW_Start;
        public UInt16 u16SC_TXPW_End;
        public UInt16 u16TXPW_STEP;
        public UInt16 u16TDB;
        public UInt16 u16MC_Gain_RF;
        public UInt16 u16MC_Gain_RINT;
        public UInt16 u16MC_Gain_RF_Initial;
        public UInt16 u16MC_Gain_RINT_Initial;
        public UInt16 u16SC_Gain_RF_Initial;
        public UInt16 u16SC_Gain_RINT_Initial;
        public UInt16 u16SC_X_Gain_RF;
        public UInt16 u16SC_X_Gain_RINT;
        public UInt16 u16SC_Y_Gain_RF;
        public UInt16 u16SC_Y_Gain_RINT;
        public UInt16 u16MC_GAIN_RANK_START;
        public UInt16 u16MC_GAIN_RANK_END;
        public UInt16 u16SC_GAIN_RANK_START;
        public UInt16 u16SC_GAIN_RANK_END;
        public UInt16 u16BK_Enable;
        public UInt16 u16MC_BK_Cnt;
        public UInt16 u16MC_BK_CNT_Start;
        public UInt16 u16MC_BK_CNT_End;
        public UInt16 u16SC_X_BK_Cnt;
        public UInt16 u16SC_X_BK_CNT_Start;
        public UInt16 u16SC_X_BK_CNT_End;
        public UInt16 u16SC_Y_BK_Cnt;
        public UInt16 u16SC_Y_BK_CNT_Start;
        public UInt16 u16SC_Y_BK_CNT_End;
        public UInt16 u16MC_TDF_TDB;
        public UInt16 u16SC_TDF;
        public UInt16 u16TDF_TDB_Start;
        public UInt16 u16TDF_TDB_End;
        public UInt16 u16TDF_TDB_Step;
        public UInt16 u16Min_DeltaC_Frame_CNT;
        public UInt16 u16SNR_FRAME_CNT;
        public Int32 i32AlgoTime;
        public Double dScanTime;
    }

    /// <summary>
    /// Start and end channels of the RX and TX lines; the shared copy lives in
    /// Global_Struct.ScanChannelResult.
    /// </summary>
    public struct _SCAN_CHANNEL_RESULT
    {
        public UInt16 u16RX_StartCH;
        public UInt16 u16RX_EndCH;
        public UInt16 u16TX_StartCH;
        public UInt16 u16TX_EndCH;
    }

    public class ParameterStruct
    {
        public struct Scan_Channel
        {
            public UInt16 u16TX_MaxChannelNb;
            public UInt16 u16RX_MaxChannelNb;
            public UInt16 u16RX_StartCh;
            public UInt16 u16RX_EndCh;
            public UInt16 u16TX_StartCh;
            public UInt16 u16TX_EndCh;
            public UInt16 u16SensingNb;
            public UInt16 u16DrivingNb;
        }

        public struct Analysis_Parameters
        {
            // FormMain builds one with (28, 300, 0u); nothing reads it back.
            public Analysis_Parameters(int i32Value1, int i32Value2, uint u32Value3)
            {
            }
        }
    }

    /// <summary>
    /// Mirrors the Win32 COPYDATASTRUCT sent with WM_COPYDATA: dwData is a pointer-sized tag,
    /// cbData the byte count and lpData the pointer to the bytes, which IntPtrAlloc can supply for
    /// a struct. The field order and types must stay as they are for the receiving window to read
    /// it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct COPYDATASTRUCT
    {
        public IntPtr dwData;
        public int cbData;
        public IntPtr lpData;
    }

    /// <summary>
    /// One static flag shared by the whole process; the struct has no instance state.
    /// </summary>
    public struct _PARA_CONTROL
    {
       static public bool gbolTChartMark_Enable;
    }
    #endregion

    #region Declare for Global Struct
    /// <summary>
    /// Process-wide copies of the range buffer, scan result and suggestions. As static struct
    /// fields, they change in place only when accessed through Global_Struct directly. Assigning
    /// one to a local variable makes a copy whose edits are seen nowhere else.
    /// </summary>
    public class Global_Struct
    {
        public static _PARA_RANGE ParameterBuffer;
        public static _SCAN_CHANNEL_RESULT ScanChannelResult;
        public static _SUGESSTION_PARAMETER SugesstionParameter;
    }
    #endregion

    #region Declare Control Flag
    public class Control_Flag
    {
        public static bool MessageClicked;
        public static bool SweepFinished;

        /// <summary>
        /// Resets both flags to false together.
        /// </summary>
        public static void Clear()
        {
            MessageClicked = false;
            SweepFinished = false;
        } 
    }
    #endregion

    #region Declare Variable For Connect
    /// <summary>
    /// Device versions, USB buffers, raw-data arrays and status flags, kept in static fields so all
    /// parts of the program share them.
    /// </summary>
    class Global_Variable
    {
        #region gu16MCU_Version Declaration
        public static UInt16 gu16MCU_Version;
        #endregion
        #region gu32Core_Version Declaration
        public static UInt32 gu32Core_Version;
        #endregion        
        #region gu32Protocol_Version Declaration
        public static UInt32 gu32Protocol_Version;
        #endregion
        #region gu16MaxSupportChannel Declaration
        /// <summary>
        /// Static initializers run in textual order, so this value of 128 is set before the arrays
        /// below use it. Each square buffer gets 128 by 128 entries and each SC buffer gets 256.
        /// Assigning a new value later does not resize arrays that already exist.
        /// </summary>
        public static UInt16 gu16MaxSupportChannel = 128;    /* change when IC has difference maximum sensor cahnnel.*/
        #endregion
        #region gau32VID Declaration
        public static UInt32[] gau32VID = new UInt32[5];
        #endregion
        #region gabReadBuffer Declaration
        /// <summary>
        /// Fixed 64-byte arrays allocated once; any code that holds a reference shares the same
        /// array.
        /// </summary>
        public static byte[] gabReadBuffer = new byte[64];
        #endregion
        #region gabWriteBuffer Declaration
        public static byte[] gabWriteBuffer = new byte[64];
        #endregion
        #region bool gbolProcessedData Declaration
        public static bool gbolProcessedData;    /* Check IC output raw data or not (processed data?)*/
        #endregion        
        #region Report ID Declaration
        public static byte gu8CustomerReportID;      /*Is start and stop report id in customer version.                 */
        public static byte gu8ReportID;              /*Is start and stop report id in tuning version and debug version. */
        #endregion
        #region HWND Declaration
        public static IntPtr gs32pHandle;
        #endregion
        #region USB VID and PID of Device in Product Mode
        public static Int16 gs16UsbDeviceVID;
        public static Int16 gs16UsbDevicePID;
        #endregion
        /// <summary>
        ///  USB Receive/Send data complete...
        /// </summary>
        #region bool gbolUsbReadState Declaration
        public static bool gbolUsbReadState = true;
        #endregion
        #region abolAllGainUsefulMark Declaration
        /// <summary>
        /// /* use for check is any channel peak same with before for gain useful or not. */
        /// </summary>
        public static bool[,] abolAllGainUsefulMark = new bool[7, 4];
        public static bool[,] abolMcGainUsefulMark = new bool[7, 4];
        public static bool[,] abolScXGainUsefulMark = new bool[7, 4];
        public static bool[,] abolScYGainUsefulMark = new bool[7, 4];

        public static bool[,] abolMcGainUsefulMarkCheck = new bool[7, 4];
        public static bool[,] abolScXGainUsefulMarkCheck = new bool[7, 4];
        public static bool[,] abolScYGainUsefulMarkCheck = new bool[7, 4];
        #endregion

        #region Raw data define for analysis
        /// <summary>
        /// ＝＝＝＝＝＝＝＝＝＝＝＝＝＝
        ///////////////////////////////
        ///       Analysis pool       ///
        ///////////////////////////////
        // MC Raw Data
        public static UInt32[,] gaus32RawData_BG = new UInt32[gu16MaxSupportChannel, gu16MaxSupportChannel];
        public static UInt32[,] gaus32RawData_Touch = new UInt32[gu16MaxSupportChannel, gu16MaxSupportChannel];
        public static int[,] gai32RawData = new int[gu16MaxSupportChannel, gu16MaxSupportChannel];
        public static int[,] gai32RawData1 = new int[gu16MaxSupportChannel, gu16MaxSupportChannel];
        public static int[,] gai32RawData2 = new int[gu16MaxSupportChannel, gu16MaxSupportChannel];
        /// <summary>
        /// #############      MC     ##############
        /// </summary>

        /// <summary>
        /// Point for peak delta c.
        /// Line vector for Dac calculate.
        /// </summary>
        public static int[] gi32RawData_Peak = new int[999];

        /// <summary>
        ///  Dac search area.
        /// </summary>
        public static sbyte[,] gas8MC_DAC_P = new sbyte[gu16MaxSupportChannel, gu16MaxSupportChannel];
        public static sbyte[,] gas8MC_DAC_N = new sbyte[gu16MaxSupportChannel, gu16MaxSupportChannel];

        /// <summary>
        /// #############      SCX    ##############
        /// </summary>

        /// <summary>
        /// Point for peak delta c.
        /// Line vector for Dac calculate.
        /// </summary>
        public static int[] gi32RawDataX_Peak = new int[999];

        /// <summary>
        /// #############      SCY    ##############
        /// </summary>

        /// <summary>
        /// Point for peak delta c.
        /// Line vector for Dac calculate.
        /// </summary>
        public static int[] gi32RawDataY_Peak = new int[999];

        /// <summary>
        /// 【SC Prototye and Relative definition】
        /// 【1】SC does not have difference between X-axis or Y-axis,
        ///     so I can get X-axis Peak or Y-axis Peak based on max_condition_line_mark.
        ///    i32SC_Delta_C_Max=gi32RawData_DeltaC[max_condition_line_mark][max_condition_array_mark]
        ///    i32SC_Peak_X=max_condition_array_mark
        ///    i32SC_Peak_Y=max_condition_line_mark
        ///
        /// 【2】SC output with different line_mark and different array_mark( max_condition_line_mark and max_condition_array_mark )
        ///    between X-axi and Y-axi, we collect SC output into gi32RawData_DeltaC[X+Y][max_condition_array_mark]
        ///    ⇒Push X-axis data into 1~N, Push Y-axis data into XEND~YEND(XNED+ N =转YEND)
        ///    
        /// 【3】We dont care that which task, CX_RX or RX_CY. We only need to know the Delta_C index first like this: 
        ///    i32SC_Delta_C_Max=gi32RawData_DeltaC[max_condition_line_mark][max_condition_array_mark], then we can distinguish X or Y or X & Y max
        ///    and can get Peak_X = max_condition_array_mark and Peak_Y = max_condition_line_mark . Surely, we still can calculate Search Area by
        ///    the 337~349 lines code like this :if (get_max_condition_line_mark = max_condition_line_mark) Then >Peak_Y if(max_condition_line_mark > = 128 ) Then Peak_X = max_condition_array_mark
        ///      
        ///
        /// gas8SC_DAC_P[499], gas8SC_DAC_N[499]//////
        ///＝＝＝＝＝＝＝ ＝＝＝＝＝＝＝＝＝＝＝＝＝＝
        /// </summary>
        public static sbyte[] gas8SC_DAC_P = new sbyte[gu16MaxSupportChannel + gu16MaxSupportChannel];
        /// <summary>
        /// Sized 2 × gu16MaxSupportChannel, which is 256, so X and Y lines fit in one array.
        /// </summary>
        public static sbyte[] gas8SC_DAC_N = new sbyte[gu16MaxSupportChannel + gu16MaxSupportChannel];
        public static bool bolSC_SelX;
        public static int[] gai32SC_XY = new int[gu16MaxSupportChannel + gu16MaxSupportChannel];
        #endregion

        #region Raw data define for analysis
        public static int[] gai32PeakRaw = new int[2];
        public static int[,] gai32RawData_AVG = new int[gu16MaxSupportChannel, gu16MaxSupportChannel];
        public static int[,] gai32RawData_BG = new int[gu16MaxSupportChannel, gu16MaxSupportChannel];
        public static int[,] gai32RawData_Touch = new int[gu16MaxSupportChannel, gu16MaxSupportChannel];
        public static int[,] gai32RawData_DeltaC = new int[gu16MaxSupportChannel, gu16MaxSupportChannel];

        public static int gi32MC_SmallestDeltaC;
        public static int gi32SCX_SmallestDeltaC;
        public static int gi32SCY_SmallestDeltaC;
        #endregion

        #region Declare For Come Back to IDLEMode 
        public static bool gbolHaveGetOneFrame;
        public static bool gbolHaveGetOnePackage;
        public static bool SendCommandResult = true;
        public static int ReadTimeOut = 3000;
        public static int SystemBusyTimeOut = 10000;
        public static byte gbSystemBusyCheck = 0;
        #endregion

        #region Declare For Touch Mode, CDC MC Datatype of Data Transmission
        public static byte bCDC_DataState = 0x00;
        #endregion

        #region Declare For Touch Tuning
        public static bool gbolTuning_Support = false;
        #endregion

        #region Declare For Self Tuning
        public static bool gbolSelf_Support = false;
        #endregion

        #region For Resolution X,Y From IC
        public static UInt16 gu16Resolution_X = 0;
        public static UInt16 gu16Resolution_Y = 0;
        #endregion

        #region MaxFrameCount Declaration
        private const UInt32 MaxFrameCount = 999;
        #endregion

        #region Declare DLL For Get Window HWND, Title and Others Information
        /// <summary>
        /// Standard GetWindow commands. GW_HWNDFIRST (0) returns the first window at the same
        /// z-order level, and GW_HWNDNEXT (2) returns the next window below. Repeating GetWindow
        /// with GW_HWNDNEXT walks the list until it returns IntPtr.Zero.
        /// </summary>
        public static readonly uint GW_HWNDFIRST = 0;
        //GetWindow() Constant
        public static readonly uint GW_HWNDNEXT = 2;
        #endregion
    }

    /// <summary>
    /// Two peak positions and their DAC values, all static, so the process has one shared set.
    /// </summary>
    class PeakPoint
    {
        #region Peak1
        /// <summary>
        /// Find peak
        /// </summary>
        public static Point Peak1;

        /// <summary>
        /// Use for Dac tuning area -; +;-;+ order
        /// </summary>
        public static Point Peak1DACStart;
        public static SByte Peak1_1PDAC;
        public static SByte Peak1_1NDAC;
        public static SByte Peak1_2PDAC;
        public static SByte Peak1_2NDAC;
        public static SByte Peak1_3PDAC;
        public static SByte Peak1_3NDAC;
        public static SByte Peak1_4PDAC;
        public static SByte Peak1_4NDAC;
        #endregion

        #region Peak2
        /// <summary>
        /// Find peak
        /// </summary>
        public static Point Peak2;

        /// <summary>
        /// Use for Dac tuning area -; +;-;+ order and Dac start
        /// </summary>
        public static Point Peak2DACStart;
        public static SByte Peak2_1PDAC;
        public static SByte Peak2_1NDAC;
        public static SByte Peak2_2PDAC;
        public static SByte Peak2_2NDAC;
        public static SByte Peak2_3PDAC;
        public static SByte Peak2_3NDAC;
        public static SByte Peak2_4PDAC;
        public static SByte Peak2_4NDAC;
        #endregion
    }

    /// <summary>
    /// The device's own settings, filled from its 0xFA reply (Read_Protocol).
    /// </summary>
    class INITIAL_PARAMETER
    {
        public static UInt16 u16MC_TXPW;
        public static UInt16 u16SC_TXPW;
        public static UInt16 u16NODP;
        public static UInt16 u16MC_Gain_RF;
        public static UInt16 u16MC_Gain_RINT;
        public static UInt16 u16SC_X_Gain_RF;
        public static UInt16 u16SC_X_Gain_RINT;
        public static UInt16 u16SC_Y_Gain_RF;
        public static UInt16 u16SC_Y_Gain_RINT;
        public static UInt16 u16MC_BK_Cnt;
        public static UInt16 u16SC_X_BK_Cnt;
        public static UInt16 u16SC_Y_BK_Cnt;
        public static UInt16 u16MC_TDF_TDB;
        public static UInt16 u16SC_TDF;
        public static UInt16 u16TX_StartCh;
        public static UInt16 u16TX_EndCh;
        public static UInt16 u16RX_StartCh;
        public static UInt16 u16RX_EndCh;
    }

    class ParameterDefine
    {
        /// <summary>
        /// WParam of message 1029: which prompt or picture FormMain.WndProc shows.
        /// </summary>
        public enum ChannelTouch
        {
            Hide = 1,
            TouchInstruction = 2,
            Copper_Rod_Enabled = 3,
            Copper_Rod_Disabled = 4,
            Copper_Rod_Removed_EnableTouch = 5,
            Copper_Rod_Removed_DisableTouch = 6,
            NoCopperRod_Analyzing = 7,
            NoCopperRod = 8,
            Result = 9,
            Busy = 10,
            HideALL = 11,
        }
    }

    /// <summary>
    /// Status codes 1 to 5 as UInt16; a zero value matches none of them.
    /// </summary>
    class RecordStatus
    {
        public const UInt16 RECORD_GETDATA = 0x01;
        public const UInt16 RECORD_SUSPENDING = 0x02;
        public const UInt16 RECORD_FINISH = 0x03;
        public const UInt16 USER_STOP = 0x04;
        public const UInt16 NON = 0x05;
    }

    /// <summary>
    /// A zero value matches neither state.
    /// </summary>
    class ThreadStatus
    {
        public const Byte THREAD_RUN = 0x01;
        public const Byte THREAD_ABORT = 0x02;
    }

    /// <summary>
    /// The int form of on and off, 1 and 0; BKSwitch below gives the same pair as bool.
    /// </summary>
    class SwitchDefine
    {
        public const int Enabled = 1;
        public const int Disabled = 0;
    }

    class BKSwitch
    {
        public const bool Enabled = true;
        public const bool Disabled = false;
    }

    /// <summary>
    /// All thresholds are static and stay 0 until something assigns them.
    /// </summary>
    class Criterion
    {
        public static Int32 FIND_PEAK_DELTA_C;
        public static Int32 DAC_THRESHOLD;
        public static Int32 MC_NEAR_FAR_DELTA_C;
        public static Int32 SC_NEAR_FAR_DELTA_C;
        public static Int32 SNR_CRITERION;
        public static Int32 MC_MIN_TOUCH;
        public static Int32 SCX_MIN_TOUCH;
        public static Int32 SCY_MIN_TOUCH;
    }

    class ControlVariable
    {
        public static UInt16 u16MC_TXPW;
        public static UInt16 u16SC_TXPW;
        public static UInt16 u16NODP;
        public static UInt16 u16MC_Gain_RF;
        public static UInt16 u16MC_Gain_RINT;
        public static UInt16 u16SCX_Gain_RF;
        public static UInt16 u16SCX_Gain_RINT;
        public static UInt16 u16SCY_Gain_RF;
        public static UInt16 u16SCY_Gain_RINT;
        public static UInt16 u16MC_BK_Cnt;
        public static UInt16 u16SCX_BK_Cnt;
        public static UInt16 u16SCY_BK_Cnt;
        public static UInt16 u16MC_TDF_TDB;
        public static UInt16 u16SC_TDF;

        /// <summary>
        /// The private constructor stops outside code from creating instances. The fields are
        /// static and default to 0, so the static Clear is what resets them after use.
        /// </summary>
        private ControlVariable() 
        {
            Clear();
        }

        public static void Clear()
        {
            u16MC_TXPW = 0;
            u16SC_TXPW = 0;
            u16NODP = 0;
            u16MC_Gain_RF = 0;
            u16MC_Gain_RINT = 0;
            u16SCX_Gain_RF = 0;
            u16SCX_Gain_RINT = 0;
            u16SCY_Gain_RF = 0;
            u16SCY_Gain_RINT = 0;
            u16MC_BK_Cnt = 0;
            u16SCX_BK_Cnt = 0;
            u16SCY_BK_Cnt = 0;
            u16MC_TDF_TDB = 0;
            u16SC_TDF = 0;
        }
    }
    #endregion
}

namespace CustomException
{
    /// <summary>
    /// Carries no message or data; GetGainWeight and GetActualGainValue throw it for any
    /// out-of-range input.
    /// </summary>
    public class GainOutOfRangeException : Exception
    {
    }
}
