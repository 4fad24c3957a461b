/*
 * Loads tuning parameters from the TPL process into shared global state, and sets up the editable
 * parameter grids of the main form. LoadParametersFromTPL asks GetTuningDataFromTPLProcess for one
 * value per section and key, narrows each value to UInt16 and writes it into
 * Global_Struct.ParameterBuffer or Global.Criterion. It stops at the first -1.
 * TPLProcess.TPLCatagory decides which keys fill the BK count, TDF, gain and TXPW fields.
 * SetDataGridView builds a six-column Name/Value grid and hooks DGV_CellEnter and
 * DGV_CellValidating, so any grid set up through it opens its cell editor as soon as a cell is
 * entered.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Data.SQLite;

using Global;
using WELROVIK;

namespace SOP
{
    public partial class FormMain : Form
    {
        /// <summary>
        /// 取得來自TPLProcess參數.
        /// </summary>
        /// <returns>回傳-1：無法解譯，否則為最後讀取的參數值.</returns>
        private Int32 LoadParametersFromTPL()
        {
            // Every read uses the same steps: fetch the value, return -1 on failure, otherwise
            // narrow it to UInt16 and store it. Fields are written one at a time, so an early
            // return leaves the buffer partly updated. Fields read before the failing key hold new
            // data, and later ones keep whatever they held before the call.
            Int32 Result = GetTuningDataFromTPLProcess("Setting", "TX_MAX_CH");
            // -1 is the only failure value checked. Any other value outside 0..65535 passes this
            // test and then makes Convert.ToUInt16 throw OverflowException. For example, Result =
            // -5 or Result = 70000 throws an exception rather than returning.
            if (Result == -1)
            {
                return Result;
            }
            // ParameterBuffer is global, so each stored value can be seen by other readers at
            // once, before the rest of the list has loaded.
            Global_Struct.ParameterBuffer.u16TX_MaxCh = Convert.ToUInt16(Result);

            Result = GetTuningDataFromTPLProcess("Setting", "RX_MAX_CH");
            if (Result == -1)
            {
                return Result;
            }
            Global_Struct.ParameterBuffer.u16RX_MaxCh = Convert.ToUInt16(Result);

            Result = GetTuningDataFromTPLProcess("Setting", "RX_START_CH_RXMAXRANGE");
            if (Result == -1)
            {
                return Result;
            }
            // The RX and TX Start/End pairs for both range modes are read start before end.
            // Nothing here checks that start <= end, or that the values lie within the max channel
            // counts read just above.
            Global_Struct.ParameterBuffer.u16RX_StartCH_RXMaxRange = Convert.ToUInt16(Result);

            Result = GetTuningDataFromTPLProcess("Setting", "RX_END_CH_RXMAXRANGE");
            if (Result == -1)
            {
                return Result;
            }
            Global_Struct.ParameterBuffer.u16RX_EndCH_RXMaxRange = Convert.ToUInt16(Result);

            Result = GetTuningDataFromTPLProcess("Setting", "TX_START_CH_RXMAXRANGE");
            if (Result == -1)
            {
                return Result;
            }
            Global_Struct.ParameterBuffer.u16TX_StartCH_RXMaxRange = Convert.ToUInt16(Result);

            Result = GetTuningDataFromTPLProcess("Setting", "TX_END_CH_RXMAXRANGE");
            if (Result == -1)
            {
                return Result;
            }
            Global_Struct.ParameterBuffer.u16TX_EndCH_RXMaxRange = Convert.ToUInt16(Result);

            Result = GetTuningDataFromTPLProcess("Setting", "RX_START_CH_TXMAXRANGE");
            if (Result == -1)
            {
                return Result;
            }
            Global_Struct.ParameterBuffer.u16RX_StartCH_TXMaxRange = Convert.ToUInt16(Result);

            Result = GetTuningDataFromTPLProcess("Setting", "RX_END_CH_TXMAXRANGE");
            if (Result == -1)
            {
                return Result;
            }
            Global_Struct.ParameterBuffer.u16RX_EndCH_TXMaxRange = Convert.ToUInt16(Result);

            Result = GetTuningDataFromTPLProcess("Setting", "TX_START_CH_TXMAXRANGE");
            if (Result == -1)
            {
                return Result;
            }
            Global_Struct.ParameterBuffer.u16TX_StartCH_TXMaxRange = Convert.ToUInt16(Result);

            Result = GetTuningDataFromTPLProcess("Setting", "TX_END_CH_TXMAXRANGE");
            if (Result == -1)
            {
                return Result;
            }
            Global_Struct.ParameterBuffer.u16TX_EndCH_TXMaxRange = Convert.ToUInt16(Result);

            // The first argument selects the section. From here the channel range, pulse and gain
            // values come from the ADC section rather than Setting.
            Result = GetTuningDataFromTPLProcess("ADC", "TX_START_CH");
            if (Result == -1)
            {
                return Result;
            }
            Global_Struct.ParameterBuffer.u16TX_StartCH = Convert.ToUInt16(Result);

            Result = GetTuningDataFromTPLProcess("ADC", "TX_END_CH");
            if (Result == -1)
            {
                return Result;
            }
            Global_Struct.ParameterBuffer.u16TX_EndCH = Convert.ToUInt16(Result);

            Result = GetTuningDataFromTPLProcess("ADC", "RX_START_CH");
            if (Result == -1)
            {
                return Result;
            }
            Global_Struct.ParameterBuffer.u16RX_StartCH = Convert.ToUInt16(Result);

            Result = GetTuningDataFromTPLProcess("ADC", "RX_END_CH");
            if (Result == -1)
            {
                return Result;
            }
            Global_Struct.ParameterBuffer.u16RX_EndCH = Convert.ToUInt16(Result);

            // Key and field names differ here: PULSE_NUMBER goes into u16NODP, and TX_PULSE_WIDTH
            // below goes into u16MC_TXPW. Searching by key name will not find the field name.
            Result = GetTuningDataFromTPLProcess("ADC", "PULSE_NUMBER");
            if (Result == -1)
            {
                return Result;
            }
            Global_Struct.ParameterBuffer.u16NODP = Convert.ToUInt16(Result);

            Result = GetTuningDataFromTPLProcess("ADC", "TX_PULSE_WIDTH");
            if (Result == -1)
            {
                return Result;
            }
            Global_Struct.ParameterBuffer.u16MC_TXPW = Convert.ToUInt16(Result);

            Result = GetTuningDataFromTPLProcess("ADC", "SC_TXPW");
            if (Result == -1)
            {
                return Result;
            }
            Global_Struct.ParameterBuffer.u16SC_TXPW = Convert.ToUInt16(Result);

            Result = GetTuningDataFromTPLProcess("ADC", "MC_GAIN_RF");
            if (Result == -1)
            {
                return Result;
            }
            Global_Struct.ParameterBuffer.u16MC_Gain_RF = Convert.ToUInt16(Result);

            Result = GetTuningDataFromTPLProcess("ADC", "MC_GAIN_RINT");
            if (Result == -1)
            {
                return Result;
            }
            Global_Struct.ParameterBuffer.u16MC_Gain_RINT = Convert.ToUInt16(Result);

            // The initial gains come from the Setting section and are stored apart from the ADC MC
            // gains read just above, so both sets are kept.
            Result = GetTuningDataFromTPLProcess("Setting", "MC_GAIN_RF_INITIAL");
            if (Result == -1)
            {
                return Result;
            }
            Global_Struct.ParameterBuffer.u16MC_Gain_RF_Initial = Convert.ToUInt16(Result);

            Result = GetTuningDataFromTPLProcess("Setting", "MC_GAIN_RINT_INITIAL");
            if (Result == -1)
            {
                return Result;
            }
            Global_Struct.ParameterBuffer.u16MC_Gain_RINT_Initial = Convert.ToUInt16(Result);

            Result = GetTuningDataFromTPLProcess("Setting", "SC_GAIN_RF_INITIAL");
            if (Result == -1)
            {
                return Result;
            }
            Global_Struct.ParameterBuffer.u16SC_Gain_RF_Initial = Convert.ToUInt16(Result);

            Result = GetTuningDataFromTPLProcess("Setting", "SC_GAIN_RINT_INITIAL");
            if (Result == -1)
            {
                return Result;
            }
            Global_Struct.ParameterBuffer.u16SC_Gain_RINT_Initial = Convert.ToUInt16(Result);

            Result = GetTuningDataFromTPLProcess("Setting", "FRAME_CNT_MIN_DELTAC");
            if (Result == -1)
            {
                return Result;
            }
            Global_Struct.ParameterBuffer.u16Min_DeltaC_Frame_CNT = Convert.ToUInt16(Result);

            // Several values from here on go into Global.Criterion instead of ParameterBuffer.
            // They are part of the same early-return chain, so a failure later in the list still
            // leaves these criteria updated. TOUCH_LEVEL_FAR_NEAR_NODE is stored as
            // FIND_PEAK_DELTA_C.
            Result = GetTuningDataFromTPLProcess("Setting", "TOUCH_LEVEL_FAR_NEAR_NODE");
            if (Result == -1)
            {
                return Result;
            }
            Global.Criterion.FIND_PEAK_DELTA_C = Convert.ToUInt16(Result);

            Result = GetTuningDataFromTPLProcess("Setting", "SNR_CRITERION");
            if (Result == -1)
            {
                return Result;
            }
            Global.Criterion.SNR_CRITERION = Convert.ToUInt16(Result);

            Result = GetTuningDataFromTPLProcess("Setting", "DAC_TH");
            if (Result == -1)
            {
                return Result;
            }
            Global.Criterion.DAC_THRESHOLD = Convert.ToUInt16(Result);

            Result = GetTuningDataFromTPLProcess("Setting", "MC_FAR_NEAR_DIFF_CRITERION");
            if (Result == -1)
            {
                return Result;
            }
            Global.Criterion.MC_NEAR_FAR_DELTA_C = Convert.ToUInt16(Result);

            Result = GetTuningDataFromTPLProcess("Setting", "SC_FAR_NEAR_DIFF_CRITERION");
            if (Result == -1)
            {
                return Result;
            }
            Global.Criterion.SC_NEAR_FAR_DELTA_C = Convert.ToUInt16(Result);

            // NODP_MAX is read before NODP_MIN. Neither this pair nor the rank pairs below are
            // checked against each other here.
            Result = GetTuningDataFromTPLProcess("Setting", "NODP_MAX");
            if (Result == -1)
            {
                return Result;
            }
            Global_Struct.ParameterBuffer.u16NODP_Max = Convert.ToUInt16(Result);

            Result = GetTuningDataFromTPLProcess("Setting", "NODP_MIN");
            if (Result == -1)
            {
                return Result;
            }
            Global_Struct.ParameterBuffer.u16NODP_Min = Convert.ToUInt16(Result);

            Result = GetTuningDataFromTPLProcess("Setting", "MC_MIN_TOUCH_CRITERION");
            if (Result == -1)
            {
                return Result;
            }
            Global.Criterion.MC_MIN_TOUCH = Convert.ToUInt16(Result);

            Result = GetTuningDataFromTPLProcess("Setting", "SCX_MIN_TOUCH_CRITERION");
            if (Result == -1)
            {
                return Result;
            }
            Global.Criterion.SCX_MIN_TOUCH = Convert.ToUInt16(Result);

            Result = GetTuningDataFromTPLProcess("Setting", "SCY_MIN_TOUCH_CRITERION");
            if (Result == -1)
            {
                return Result;
            }
            Global.Criterion.SCY_MIN_TOUCH = Convert.ToUInt16(Result);

            Result = GetTuningDataFromTPLProcess("Setting", "SNR_FRAME_CNT");
            if (Result == -1)
            {
                return Result;
            }
            Global_Struct.ParameterBuffer.u16SNR_FRAME_CNT = Convert.ToUInt16(Result);

            // This value still passes through Convert.ToUInt16, so ALGO_TIME_ESTIMATION must lie
            // in 0..65535 like every other key.
            Result = GetTuningDataFromTPLProcess("Setting", "ALGO_TIME_ESTIMATION");
            if (Result == -1)
            {
                return Result;
            }
            Global_Struct.ParameterBuffer.i32AlgoTime = Convert.ToUInt16(Result);

            Result = GetTuningDataFromTPLProcess("Setting", "MC_GAIN_RANK_START");
            if (Result == -1)
            {
                return Result;
            }
            Global_Struct.ParameterBuffer.u16MC_GAIN_RANK_START = Convert.ToUInt16(Result);

            Result = GetTuningDataFromTPLProcess("Setting", "MC_GAIN_RANK_END");
            if (Result == -1)
            {
                return Result;
            }
            Global_Struct.ParameterBuffer.u16MC_GAIN_RANK_END = Convert.ToUInt16(Result);

            Result = GetTuningDataFromTPLProcess("Setting", "SC_GAIN_RANK_START");
            if (Result == -1)
            {
                return Result;
            }
            Global_Struct.ParameterBuffer.u16SC_GAIN_RANK_START = Convert.ToUInt16(Result);

            Result = GetTuningDataFromTPLProcess("Setting", "SC_GAIN_RANK_END");
            if (Result == -1)
            {
                return Result;
            }
            Global_Struct.ParameterBuffer.u16SC_GAIN_RANK_END = Convert.ToUInt16(Result);

            // The comparison is exact and case-sensitive, so only these two category strings take
            // the first branch. Any other value, null included, takes the else branch. The two
            // branches fill many of the same fields from different keys.
            if (TPLProcess.TPLCatagory == "IXBENIX2312" || TPLProcess.TPLCatagory == "IXBENIX2315")
            {
                // In this branch one key feeds several fields. BK_INTERNAL_STEP_START is looked up
                // three times, once each for the MC, SC X and SC Y start fields. If it reads 5,
                // all three start fields become 5. BK_INTERNAL_STEP_END works the same way for the
                // end fields.
                Result = GetTuningDataFromTPLProcess("Setting", "BK_INTERNAL_STEP_START");
                if (Result == -1)
                {
                    return Result;
                }
                Global_Struct.ParameterBuffer.u16MC_BK_CNT_Start = Convert.ToUInt16(Result);

                Result = GetTuningDataFromTPLProcess("Setting", "BK_INTERNAL_STEP_END");
                if (Result == -1)
                {
                    return Result;
                }
                Global_Struct.ParameterBuffer.u16MC_BK_CNT_End = Convert.ToUInt16(Result);

                Result = GetTuningDataFromTPLProcess("Setting", "BK_INTERNAL_STEP_START");
                if (Result == -1)
                {
                    return Result;
                }
                Global_Struct.ParameterBuffer.u16SC_X_BK_CNT_Start = Convert.ToUInt16(Result);

                Result = GetTuningDataFromTPLProcess("Setting", "BK_INTERNAL_STEP_END");
                if (Result == -1)
                {
                    return Result;
                }
                Global_Struct.ParameterBuffer.u16SC_X_BK_CNT_End = Convert.ToUInt16(Result);

                Result = GetTuningDataFromTPLProcess("Setting", "BK_INTERNAL_STEP_START");
                if (Result == -1)
                {
                    return Result;
                }
                Global_Struct.ParameterBuffer.u16SC_Y_BK_CNT_Start = Convert.ToUInt16(Result);

                Result = GetTuningDataFromTPLProcess("Setting", "BK_INTERNAL_STEP_END");
                if (Result == -1)
                {
                    return Result;
                }
                Global_Struct.ParameterBuffer.u16SC_Y_BK_CNT_End = Convert.ToUInt16(Result);

                // The ADC BK_INTERNAL_STEP value is read three times in the same way and written
                // to the MC, SC X and SC Y count fields, so all three hold one number.
                Result = GetTuningDataFromTPLProcess("ADC", "BK_INTERNAL_STEP");
                if (Result == -1)
                {
                    return Result;
                }
                Global_Struct.ParameterBuffer.u16MC_BK_Cnt = Convert.ToUInt16(Result);

                Result = GetTuningDataFromTPLProcess("ADC", "BK_INTERNAL_STEP");
                if (Result == -1)
                {
                    return Result;
                }
                Global_Struct.ParameterBuffer.u16SC_X_BK_Cnt = Convert.ToUInt16(Result);

                Result = GetTuningDataFromTPLProcess("ADC", "BK_INTERNAL_STEP");
                if (Result == -1)
                {
                    return Result;
                }
                Global_Struct.ParameterBuffer.u16SC_Y_BK_Cnt = Convert.ToUInt16(Result);

                // ADC QSH_TDB fills both u16MC_TDF_TDB and u16SC_TDF. Setting QSH_TDB, read at the
                // end of this branch, fills u16TDB. The key name is the same, but the section
                // differs.
                Result = GetTuningDataFromTPLProcess("ADC", "QSH_TDB");
                if (Result == -1)
                {
                    return Result;
                }
                Global_Struct.ParameterBuffer.u16MC_TDF_TDB = Convert.ToUInt16(Result);

                Result = GetTuningDataFromTPLProcess("ADC", "QSH_TDB");
                if (Result == -1)
                {
                    return Result;
                }
                Global_Struct.ParameterBuffer.u16SC_TDF = Convert.ToUInt16(Result);

                // SC_GAIN_RF and SC_GAIN_RINT serve both the X and Y fields, so in this branch the
                // X and Y gains are always equal.
                Result = GetTuningDataFromTPLProcess("ADC", "SC_GAIN_RF");
                if (Result == -1)
                {
                    return Result;
                }
                Global_Struct.ParameterBuffer.u16SC_X_Gain_RF = Convert.ToUInt16(Result);

                Result = GetTuningDataFromTPLProcess("ADC", "SC_GAIN_RINT");
                if (Result == -1)
                {
                    return Result;
                }
                Global_Struct.ParameterBuffer.u16SC_X_Gain_RINT = Convert.ToUInt16(Result);

                Result = GetTuningDataFromTPLProcess("ADC", "SC_GAIN_RF");
                if (Result == -1)
                {
                    return Result;
                }
                Global_Struct.ParameterBuffer.u16SC_Y_Gain_RF = Convert.ToUInt16(Result);

                Result = GetTuningDataFromTPLProcess("ADC", "SC_GAIN_RINT");
                if (Result == -1)
                {
                    return Result;
                }
                Global_Struct.ParameterBuffer.u16SC_Y_Gain_RINT = Convert.ToUInt16(Result);

                // This branch is the only place here that loads the TXPW start, end and step. The
                // else branch leaves these fields as they were, just as this branch leaves the
                // TDF_TDB start, end and step untouched.
                Result = GetTuningDataFromTPLProcess("Setting", "MC_TXPW_START");
                if (Result == -1)
                {
                    return Result;
                }
                Global_Struct.ParameterBuffer.u16MC_TXPW_Start = Convert.ToUInt16(Result);

                Result = GetTuningDataFromTPLProcess("Setting", "MC_TXPW_END");
                if (Result == -1)
                {
                    return Result;
                }
                Global_Struct.ParameterBuffer.u16MC_TXPW_End = Convert.ToUInt16(Result);

                Result = GetTuningDataFromTPLProcess("Setting", "SC_TXPW_START");
                if (Result == -1)
                {
                    return Result;
                }
                Global_Struct.ParameterBuffer.u16SC_TXPW_Start = Convert.ToUInt16(Result);

                Result = GetTuningDataFromTPLProcess("Setting", "SC_TXPW_END");
                if (Result == -1)
                {
                    return Result;
                }
                Global_Struct.ParameterBuffer.u16SC_TXPW_End = Convert.ToUInt16(Result);

                Result = GetTuningDataFromTPLProcess("Setting", "TXPW_STEP");
                if (Result == -1)
                {
                    return Result;
                }
                Global_Struct.ParameterBuffer.u16TXPW_STEP = Convert.ToUInt16(Result);

                Result = GetTuningDataFromTPLProcess("Setting", "QSH_TDB");
                if (Result == -1)
                {
                    return Result;
                }
                Global_Struct.ParameterBuffer.u16TDB = Convert.ToUInt16(Result);
            }
            else
            {
                // For other categories each axis has its own key, and each key is read once. This
                // fills the same BK start/end and count fields as the branch above.
                Result = GetTuningDataFromTPLProcess("Setting", "MC_BK_CNT_START");
                if (Result == -1)
                {
                    return Result;
                }
                Global_Struct.ParameterBuffer.u16MC_BK_CNT_Start = Convert.ToUInt16(Result);

                Result = GetTuningDataFromTPLProcess("Setting", "MC_BK_CNT_END");
                if (Result == -1)
                {
                    return Result;
                }
                Global_Struct.ParameterBuffer.u16MC_BK_CNT_End = Convert.ToUInt16(Result);

                Result = GetTuningDataFromTPLProcess("Setting", "SCX_BK_CNT_START");
                if (Result == -1)
                {
                    return Result;
                }
                Global_Struct.ParameterBuffer.u16SC_X_BK_CNT_Start = Convert.ToUInt16(Result);

                Result = GetTuningDataFromTPLProcess("Setting", "SCX_BK_CNT_END");
                if (Result == -1)
                {
                    return Result;
                }
                Global_Struct.ParameterBuffer.u16SC_X_BK_CNT_End = Convert.ToUInt16(Result);

                Result = GetTuningDataFromTPLProcess("Setting", "SCY_BK_CNT_START");
                if (Result == -1)
                {
                    return Result;
                }
                Global_Struct.ParameterBuffer.u16SC_Y_BK_CNT_Start = Convert.ToUInt16(Result);

                Result = GetTuningDataFromTPLProcess("Setting", "SCY_BK_CNT_END");
                if (Result == -1)
                {
                    return Result;
                }
                Global_Struct.ParameterBuffer.u16SC_Y_BK_CNT_End = Convert.ToUInt16(Result);

                Result = GetTuningDataFromTPLProcess("ADC", "MC_BK_CNT");
                if (Result == -1)
                {
                    return Result;
                }
                Global_Struct.ParameterBuffer.u16MC_BK_Cnt = Convert.ToUInt16(Result);

                Result = GetTuningDataFromTPLProcess("ADC", "SC_X_BK_CNT");
                if (Result == -1)
                {
                    return Result;
                }
                Global_Struct.ParameterBuffer.u16SC_X_BK_Cnt = Convert.ToUInt16(Result);

                Result = GetTuningDataFromTPLProcess("ADC", "SC_Y_BK_CNT");
                if (Result == -1)
                {
                    return Result;
                }
                Global_Struct.ParameterBuffer.u16SC_Y_BK_Cnt = Convert.ToUInt16(Result);

                // ADC MC_TDF fills u16MC_TDF_TDB. This branch does not assign u16SC_TDF or u16TDB,
                // so those keep earlier values.
                Result = GetTuningDataFromTPLProcess("ADC", "MC_TDF");
                if (Result == -1)
                {
                    return Result;
                }
                Global_Struct.ParameterBuffer.u16MC_TDF_TDB = Convert.ToUInt16(Result);

                // The TDF range and step size come only from this branch. Nothing here checks them
                // against each other.
                Result = GetTuningDataFromTPLProcess("Setting", "TDF_START");
                if (Result == -1)
                {
                    return Result;
                }
                Global_Struct.ParameterBuffer.u16TDF_TDB_Start = Convert.ToUInt16(Result);

                Result = GetTuningDataFromTPLProcess("Setting", "TDF_END");
                if (Result == -1)
                {
                    return Result;
                }
                Global_Struct.ParameterBuffer.u16TDF_TDB_End = Convert.ToUInt16(Result);

                Result = GetTuningDataFromTPLProcess("Setting", "TDF_STEP_SIZE");
                if (Result == -1)
                {
                    return Result;
                }
                Global_Struct.ParameterBuffer.u16TDF_TDB_Step = Convert.ToUInt16(Result);

                Result = GetTuningDataFromTPLProcess("ADC", "SC_X_GAIN_RF");
                if (Result == -1)
                {
                    return Result;
                }
                Global_Struct.ParameterBuffer.u16SC_X_Gain_RF = Convert.ToUInt16(Result);

                Result = GetTuningDataFromTPLProcess("ADC", "SC_X_GAIN_RINT");
                if (Result == -1)
                {
                    return Result;
                }
                Global_Struct.ParameterBuffer.u16SC_X_Gain_RINT = Convert.ToUInt16(Result);

                Result = GetTuningDataFromTPLProcess("ADC", "SC_Y_GAIN_RF");
                if (Result == -1)
                {
                    return Result;
                }
                Global_Struct.ParameterBuffer.u16SC_Y_Gain_RF = Convert.ToUInt16(Result);

                Result = GetTuningDataFromTPLProcess("ADC", "SC_Y_GAIN_RINT");
                if (Result == -1)
                {
                    return Result;
                }
                Global_Struct.ParameterBuffer.u16SC_Y_Gain_RINT = Convert.ToUInt16(Result);
            }

            // Reached only when every read in the active branch succeeded, because each failure
            // returns before this line. The field is not cleared on an early return, so a 1 left
            // by an earlier full load survives a later failed one.
            Global_Struct.ParameterBuffer.u16ReceivedFrom = 1;

            // On success this returns the last value read, not a status code. For IXBENIX2312/IXBENIX2315
            // that is the Setting QSH_TDB value; for any other category it is SC_Y_GAIN_RINT. If
            // SC_Y_GAIN_RINT is 3, the method returns 3. Callers can only treat -1 as failure; 0
            // and other values mean success.
            return Result;
        }

        /// <summary>
        /// 一系列set DataGridView的動作.
        /// </summary>
        /// <param name="TmpDataGridView">DataGridView物件.</param>
        private void SetDataGridView(DataGridView TmpDataGridView)
        {
            // Six text columns are built. They are added in this order, so on an empty grid Name,
            // Value, Max, Min, Page Index and Item Index land at indexes 0 to 5.
            DataGridViewTextBoxColumn Column1 = new DataGridViewTextBoxColumn();
            DataGridViewTextBoxColumn Column2 = new DataGridViewTextBoxColumn();
            DataGridViewTextBoxColumn Column3 = new DataGridViewTextBoxColumn();
            DataGridViewTextBoxColumn Column4 = new DataGridViewTextBoxColumn();
            DataGridViewTextBoxColumn Column5 = new DataGridViewTextBoxColumn();
            DataGridViewTextBoxColumn Column6 = new DataGridViewTextBoxColumn();

            Column1.HeaderText = "Name";
            Column1.Name = "Column1";
            Column1.ReadOnly = true;
            Column1.SortMode = DataGridViewColumnSortMode.NotSortable;
            Column1.Visible = true;

            // Value is the only column left editable. DGV_CellEnter then puts the user straight
            // into editing when they enter one of its cells.
            Column2.HeaderText = "Value";
            Column2.Name = "Column2";
            Column2.ReadOnly = false;
            Column2.SortMode = DataGridViewColumnSortMode.NotSortable;
            Column2.Visible = true;

            // Max, Min, Page Index and Item Index are hidden and read-only. Rows can carry these
            // values without showing them or letting the user change them.
            Column3.HeaderText = "Max";
            Column3.Name = "Column3";
            Column3.ReadOnly = true;
            Column3.SortMode = DataGridViewColumnSortMode.NotSortable;
            Column3.Visible = false;

            Column4.HeaderText = "Min";
            Column4.Name = "Column4";
            Column4.ReadOnly = true;
            Column4.SortMode = DataGridViewColumnSortMode.NotSortable;
            Column4.Visible = false;

            Column5.HeaderText = "Page Index";
            Column5.Name = "Column5";
            Column5.ReadOnly = true;
            Column5.SortMode = DataGridViewColumnSortMode.NotSortable;
            Column5.Visible = false;

            Column6.HeaderText = "Item Index";
            Column6.Name = "Column6";
            Column6.ReadOnly = true;
            Column6.SortMode = DataGridViewColumnSortMode.NotSortable;
            Column6.Visible = false;

            TmpDataGridView.Dock = DockStyle.Fill;
            TmpDataGridView.AllowDrop = false;
            TmpDataGridView.AllowUserToAddRows = false;
            TmpDataGridView.AllowUserToDeleteRows = false;
            TmpDataGridView.AllowUserToResizeColumns = false;
            TmpDataGridView.AllowUserToResizeRows = false;
            // With Fill mode and resizing turned off, the visible columns share the whole grid
            // width. Hidden columns take no space, so Name and Value split it.
            TmpDataGridView.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            TmpDataGridView.Columns.Add(Column1);
            TmpDataGridView.Columns.Add(Column2);
            TmpDataGridView.Columns.Add(Column3);
            TmpDataGridView.Columns.Add(Column4);
            TmpDataGridView.Columns.Add(Column5);
            TmpDataGridView.Columns.Add(Column6);
            TmpDataGridView.MultiSelect = false;
            TmpDataGridView.RowHeadersVisible = false;
            TmpDataGridView.RowTemplate.Height = 24;
            // Resizing must be disabled for the fixed header height of 32 to take effect. Under an
            // AutoSize mode the grid computes the height itself.
            TmpDataGridView.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            TmpDataGridView.ColumnHeadersHeight = 32;
            // Rows size to their content, so the template height of 24 is only the starting
            // height.
            TmpDataGridView.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCellsExceptHeaders;
            TmpDataGridView.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            TmpDataGridView.Size = new Size(387, 234);
            // The handlers and columns are added on every call. Calling this twice on one grid
            // would give twelve columns and run each handler twice per event.
            TmpDataGridView.CellEnter += new DataGridViewCellEventHandler(DGV_CellEnter);
            TmpDataGridView.CellValidating += new DataGridViewCellValidatingEventHandler(DGV_CellValidating);
        }

        /// <summary>
        /// Cell進入時的動作.
        /// </summary>
        /// <param name="sender">DataGridView物件.</param>
        /// <param name="e">參數.</param>
        private void DGV_CellEnter(Object sender, DataGridViewCellEventArgs e)
        {
            // Header cells report -1 for the row or column. This flag gates BeginEdit so that
            // editing starts only for body cells.
            bool bolCellIndexValid = ((e.RowIndex != -1) && (e.ColumnIndex != -1));
            DataGridView TmpDataGridView = sender as DataGridView;
            // The cell type decides the behavior: combo cells open their list, text cells enter
            // editing, and any other cell type is left alone.
            if (TmpDataGridView.Rows[e.RowIndex].Cells[e.ColumnIndex] is DataGridViewComboBoxCell)
            {
                if (bolCellIndexValid)
                {
                    // BeginEdit(true) selects the cell's content. The cast works because the combo
                    // editing control derives from ComboBox. Setting DroppedDown opens the list,
                    // so a single entry into the cell shows the choices.
                    TmpDataGridView.BeginEdit(true);
                    ((ComboBox)TmpDataGridView.EditingControl).DroppedDown = true;
                }
            }
            else if (TmpDataGridView.Rows[e.RowIndex].Cells[e.ColumnIndex] is DataGridViewTextBoxCell)
            {
                if (bolCellIndexValid)
                {
                    // All text is selected, so typing replaces the value. On read-only cells, such
                    // as those in the Name column, BeginEdit returns false and no editor opens.
                    TmpDataGridView.BeginEdit(true);
                }
            }
        }
    }
}
