/*
 * Finds touch-tuning parameters for three sensing channels, MC, SCX and SCY. Each channel has a
 * SQLite table of candidate rows, and each candidate is tried in turn: it is loaded into
 * Global.ControlVariable, sent to the controller with CDC_Initial, and measured with
 * Get_Smallest_DeltaC, stopping at the first whose smallest delta beats that channel's criterion.
 * Rows are read through SQLDB1 while the measured MinimumTouch values are written through one
 * SQLDB2 transaction, and every exit path closes the reader before committing. The file also
 * resets parameters to their initial values, reads one raw frame over I2C or USB chosen by device
 * PID, and runs the device start-up and version checks. The Record button starts the USB-read and
 * test worker threads, and the Stop button sets the IsUserStopTest flag that the candidate loops
 * check at the top of each row.
 */
using System;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.Threading;
using System.Data.SQLite;
using System.Resources;
using Auto_Tuning.Global;
using KK_USB;
using DalnoLix;
using WELROVIK;

using Steema.TeeChart;
using Steema.TeeChart.Drawing;
using Steema.TeeChart.Tools;
using Steema.TeeChart.Styles;

namespace SOP
{
    public partial class FormMain : System.Windows.Forms.Form
    {
        #region AI Core for Searching All Parameter 
        #region AI Search Minimum Touch
        /// <summary>
        /// Tries the MC candidates one row at a time and copies the first passing row into
        /// SugesstionParameter.MC. The final return is MC.bFindParameter, which this method only
        /// sets and never clears, so after a full pass with no passing row it returns whatever the
        /// flag already held. An early exit (user stop or device failure) returns SendCommandResult
        /// instead.
        /// </summary>
        private bool Find_MC_Minimum_Touch()
        {
            //清空之前觸控資訊
            Global.ControlVariable.Clear();

            // Only rows flagged Candidate = 1 are tried, highest GAIN_RANK first, so a pass on an
            // early row stops the lower-ranked rows from being measured at all. string.Format has
            // no arguments here and yields the literal text. ControlVariable was cleared just
            // above; on the non-IXBENIX branch only the MC fields plus TDF, TXPW and NODP are
            // loaded, so the remaining fields keep what Clear left.
            string SqlCommand = string.Format("SELECT * FROM FindMaxTouchMutualTable WHERE Candidate = 1 ORDER BY GAIN_RANK DESC");  //GAIN_RANK DESC
            // A failing candidate is followed by the next-step prompt only while rows remain.
            int Count = SQLDB1.ExecuteSQLCommandWithQueryScalarINT("SELECT COUNT(*) FROM FindMaxTouchMutualTable WHERE Candidate = 1;");
            // The reader stays open on SQLDB1 for the whole loop while the UPDATEs go through
            // SQLDB2, so the reads and writes use different connections.
            SQLiteDataReader sqlDataReader = SQLDB1.ExecuteSQLCommandWithQuery(SqlCommand);

            // Every MinimumTouch UPDATE made in the loop belongs to this one transaction. Each of
            // the four exits below closes the reader and then commits, so rows measured before a
            // failure or a stop are still saved.
            SQLDB2.BeginTransaction();
            while (sqlDataReader.Read())
            {
                //判斷是否中斷執行
                if (IsUserStopTest)
                {
                    // On a user stop, the UPDATEs made so far are committed, once the reader that
                    // would block the commit is closed. The value returned is the last device
                    // command result, not whether a suggestion was found, so true here does not
                    // mean bFindParameter is set.
                    sqlDataReader.Close();
                    SQLDB2.CommitTransaction();
                    return Global.Global_Variable.SendCommandResult;
                }

                // For IXBENIX2315 and IXBENIX2312, one row's BK_CNT, GAIN_RF and GAIN_RINT are
                // written to the MC, SCX and SCY fields alike. UInt16.Parse throws on a null,
                // empty or non-numeric column or on a value outside 0 to 65535, and nothing in
                // this method catches it.
                if (TPLProcess.TPLCatagory == "IXBENIX2315" || TPLProcess.TPLCatagory == "IXBENIX2312")
                {
                    Global.ControlVariable.u16MC_BK_Cnt = UInt16.Parse(sqlDataReader["BK_CNT"].ToString());
                    Global.ControlVariable.u16SCX_BK_Cnt = UInt16.Parse(sqlDataReader["BK_CNT"].ToString());
                    Global.ControlVariable.u16SCY_BK_Cnt = UInt16.Parse(sqlDataReader["BK_CNT"].ToString());
                    Global.ControlVariable.u16MC_Gain_RF = UInt16.Parse(sqlDataReader["GAIN_RF"].ToString());
                    Global.ControlVariable.u16SCX_Gain_RF = UInt16.Parse(sqlDataReader["GAIN_RF"].ToString());
                    Global.ControlVariable.u16SCY_Gain_RF = UInt16.Parse(sqlDataReader["GAIN_RF"].ToString());
                    Global.ControlVariable.u16MC_Gain_RINT = UInt16.Parse(sqlDataReader["GAIN_RINT"].ToString());
                    Global.ControlVariable.u16SCX_Gain_RINT = UInt16.Parse(sqlDataReader["GAIN_RINT"].ToString());
                    Global.ControlVariable.u16SCY_Gain_RINT = UInt16.Parse(sqlDataReader["GAIN_RINT"].ToString());
                }
                else
                {
                    Global.ControlVariable.u16MC_BK_Cnt = UInt16.Parse(sqlDataReader["BK_CNT"].ToString());
                    Global.ControlVariable.u16MC_Gain_RF = UInt16.Parse(sqlDataReader["GAIN_RF"].ToString());
                    Global.ControlVariable.u16MC_Gain_RINT = UInt16.Parse(sqlDataReader["GAIN_RINT"].ToString());
                }

                // In this MC search, TDF and TXPW always go into the MC fields, whichever category
                // branch ran above.
                Global.ControlVariable.u16MC_TDF_TDB = UInt16.Parse(sqlDataReader["TDF"].ToString());
                Global.ControlVariable.u16MC_TXPW = UInt16.Parse(sqlDataReader["TXPW"].ToString());
                Global.ControlVariable.u16NODP = UInt16.Parse(sqlDataReader["NODP"].ToString());

                // Runs once per candidate, after the row's values are in ControlVariable. A
                // failure commits the updates so far and returns false.
                Global.Global_Variable.SendCommandResult = CDCProtocol.CDC_Initial(ref UsbHid, TPLProcess.TPLCatagory, true);
                if (!Global.Global_Variable.SendCommandResult)
                {
                    sqlDataReader.Close();
                    SQLDB2.CommitTransaction();
                    return Global.Global_Variable.SendCommandResult;
                }

                // The NoCopperRod instruction is posted after the device accepts the candidate and
                // before the measurement starts.
                Global.MessageDefine.SendMessage(Global.Global_Variable.gs32pHandle, Global.MessageDefine.WM_SHOWINSTRUCTION, (int)Global.ParameterDefine.ChannelTouch.NoCopperRod, 0);

                //Calulation Parameter               
                Global.Global_Variable.SendCommandResult = CDCProtocol.Get_Smallest_DeltaC(ref UsbHid, Global.Global_Struct.ParameterBuffer.u16Min_DeltaC_Frame_CNT);
                // On success, the measured value is read from gi32MC_SmallestDeltaC, both for the
                // UPDATE and for the pass test. u16Min_DeltaC_Frame_CNT is passed as the frame
                // count for the measurement.
                if (!Global.Global_Variable.SendCommandResult)
                {
                    sqlDataReader.Close();
                    SQLDB2.CommitTransaction();
                    return Global.Global_Variable.SendCommandResult;
                }

                // The measurement is stored before the pass/fail test, so both failing rows and
                // the passing row get their MinimumTouch. The value and the row Number are
                // formatted straight into the SQL text.
                SqlCommand = string.Format("UPDATE FindMaxTouchMutualTable SET MinimumTouch = {0} WHERE Number = {1};", Global.Global_Variable.gi32MC_SmallestDeltaC, sqlDataReader["Number"].ToString());
                SQLDB2.ExecuteSQLCommandNonQuery(SqlCommand);

                // The progress bar advances by one for each candidate actually measured, not for
                // each row in the table.
                Global.MessageDefine.SendMessage(Global.Global_Variable.gs32pHandle, Global.MessageDefine.WM_PROGRESSBARVALUE, InfoProgressBar.Value + 1, 0);

                // The comparison is strict. With MC_MIN_TOUCH at 100, a delta of 100 fails and
                // moves on to the next row, while 101 passes.
                if (Global.Global_Variable.gi32MC_SmallestDeltaC > Global.Criterion.MC_MIN_TOUCH)
                {
                    {
                        // The suggestion is taken from the MC fields of ControlVariable as loaded
                        // for this row. SNR comes from the row itself and is parsed with
                        // double.Parse under the current culture.
                        Global.Global_Struct.SugesstionParameter.MC.bFindParameter = true;
                        Global.Global_Struct.SugesstionParameter.MC.u16BK_CNT = Global.ControlVariable.u16MC_BK_Cnt;
                        Global.Global_Struct.SugesstionParameter.MC.u16GAIN_RF = Global.ControlVariable.u16MC_Gain_RF;
                        Global.Global_Struct.SugesstionParameter.MC.u16GAIN_RINT = Global.ControlVariable.u16MC_Gain_RINT;
                        Global.Global_Struct.SugesstionParameter.MC.u16TDF_TDB = Global.ControlVariable.u16MC_TDF_TDB;
                        Global.Global_Struct.SugesstionParameter.MC.u16TXPW = Global.ControlVariable.u16MC_TXPW;
                        Global.Global_Struct.SugesstionParameter.MC.u16NODP = Global.ControlVariable.u16NODP;
                        Global.Global_Struct.SugesstionParameter.MC.SNR = double.Parse(sqlDataReader["SNR"].ToString());

                        // Leaving the loop with break sends control to the shared close-and-commit
                        // code below, so the returned flag is the one just set.
                        break;
                    }
                }
                else
                {
                    // StepCount is the number of rows this reader has read so far. With Count = 3,
                    // failures on rows 1 and 2 each post the touch prompt, but a failure on row 3
                    // does not, and the loop then ends.
                    if (sqlDataReader.StepCount != Count)
                    {
                        //Next Step
                        Global.MessageDefine.SendMessage(Global.Global_Variable.gs32pHandle, Global.MessageDefine.WM_SHOWINSTRUCTION, (int)Global.ParameterDefine.ChannelTouch.TouchInstruction, 0);
                    }
                }
            }
            // 關閉 datareader and commit transaction!
            sqlDataReader.Close();
            // This commit covers a normal end: either a break on a passing row or running out of
            // rows.
            SQLDB2.CommitTransaction();
            return Global.Global_Struct.SugesstionParameter.MC.bFindParameter;
        }
        /// <summary>
        /// Same search as the MC version, but for SCX. There are three differences: the touch
        /// prompt is also posted before the first row; TDF and TXPW go into the SC fields; and the
        /// result is judged by gi32SCX_SmallestDeltaC against SCX_MIN_TOUCH.
        /// </summary>
        private bool Find_SCX_Minimum_Touch()
        {
            //清空之前觸控資訊
            Global.ControlVariable.Clear();

            // Rows are ordered by GAIN_RANK descending, exactly as in the MC search, but come from
            // the SCX table.
            string SqlCommand = string.Format("SELECT * FROM FindMaxTouchSCXTable WHERE Candidate = 1 ORDER BY GAIN_RANK DESC");  //GAIN_RANK DESC
            int Count = SQLDB1.ExecuteSQLCommandWithQueryScalarINT("SELECT COUNT(*) FROM FindMaxTouchSCXTable WHERE Candidate = 1;");
            SQLiteDataReader sqlDataReader = SQLDB1.ExecuteSQLCommandWithQuery(SqlCommand);

            // One transaction covers all SCX updates, and the reader is always closed before each
            // commit below.
            SQLDB2.BeginTransaction();
            while (sqlDataReader.Read())
            {
                //判斷是否中斷執行
                if (IsUserStopTest)
                {
                    // On a user stop the partial updates are committed, and the last device
                    // command result is returned, not the SCX flag.
                    sqlDataReader.Close();
                    SQLDB2.CommitTransaction();
                    return Global.Global_Variable.SendCommandResult;
                }
                else
                {
                    // The touch prompt is posted before loading only on the first row read. Later
                    // rows get it from the else branch at the bottom after a failing candidate, so
                    // each row is preceded by exactly one prompt.
                    if (sqlDataReader.StepCount == 1)
                    {
                        Global.MessageDefine.SendMessage(Global.Global_Variable.gs32pHandle, Global.MessageDefine.WM_SHOWINSTRUCTION, (int)Global.ParameterDefine.ChannelTouch.TouchInstruction, 0);
                    }
                }

                // For IXBENIX2315 and IXBENIX2312, all three channels' BK_CNT and gains are set
                // from this row, and TDF and TXPW fill only the SC fields. The MC TDF and TXPW
                // fields keep what Clear left.
                if (TPLProcess.TPLCatagory == "IXBENIX2315" || TPLProcess.TPLCatagory == "IXBENIX2312")
                {
                    Global.ControlVariable.u16MC_BK_Cnt = UInt16.Parse(sqlDataReader["BK_CNT"].ToString());
                    Global.ControlVariable.u16SCX_BK_Cnt = UInt16.Parse(sqlDataReader["BK_CNT"].ToString());
                    Global.ControlVariable.u16SCY_BK_Cnt = UInt16.Parse(sqlDataReader["BK_CNT"].ToString());
                    Global.ControlVariable.u16MC_Gain_RF = UInt16.Parse(sqlDataReader["GAIN_RF"].ToString());
                    Global.ControlVariable.u16SCX_Gain_RF = UInt16.Parse(sqlDataReader["GAIN_RF"].ToString());
                    Global.ControlVariable.u16SCY_Gain_RF = UInt16.Parse(sqlDataReader["GAIN_RF"].ToString());
                    Global.ControlVariable.u16MC_Gain_RINT = UInt16.Parse(sqlDataReader["GAIN_RINT"].ToString());
                    Global.ControlVariable.u16SCX_Gain_RINT = UInt16.Parse(sqlDataReader["GAIN_RINT"].ToString());
                    Global.ControlVariable.u16SCY_Gain_RINT = UInt16.Parse(sqlDataReader["GAIN_RINT"].ToString());
                    Global.ControlVariable.u16SC_TDF = UInt16.Parse(sqlDataReader["TDF"].ToString());
                    Global.ControlVariable.u16SC_TXPW = UInt16.Parse(sqlDataReader["TXPW"].ToString());
                }
                else
                {
                    // For other categories, only the SCX gains and count are loaded, but TDF and
                    // TXPW are written to both the MC and SC fields.
                    Global.ControlVariable.u16SCX_BK_Cnt = UInt16.Parse(sqlDataReader["BK_CNT"].ToString());
                    Global.ControlVariable.u16SCX_Gain_RF = UInt16.Parse(sqlDataReader["GAIN_RF"].ToString());
                    Global.ControlVariable.u16SCX_Gain_RINT = UInt16.Parse(sqlDataReader["GAIN_RINT"].ToString());
                    Global.ControlVariable.u16MC_TDF_TDB = UInt16.Parse(sqlDataReader["TDF"].ToString());
                    Global.ControlVariable.u16SC_TDF = UInt16.Parse(sqlDataReader["TDF"].ToString());
                    Global.ControlVariable.u16MC_TXPW = UInt16.Parse(sqlDataReader["TXPW"].ToString());
                    Global.ControlVariable.u16SC_TXPW = UInt16.Parse(sqlDataReader["TXPW"].ToString());
                }

                // NODP is shared by both branches and loaded last, before the candidate is sent to
                // the device.
                Global.ControlVariable.u16NODP = UInt16.Parse(sqlDataReader["NODP"].ToString());

                // If the device rejects the candidate, the search stops and returns false after
                // committing the rows measured so far.
                Global.Global_Variable.SendCommandResult = CDCProtocol.CDC_Initial(ref UsbHid, TPLProcess.TPLCatagory, true);
                if (!Global.Global_Variable.SendCommandResult)
                {
                    sqlDataReader.Close();
                    SQLDB2.CommitTransaction();
                    return Global.Global_Variable.SendCommandResult;
                }

                // The NoCopperRod instruction is posted between programming the device and
                // measuring the delta.
                Global.MessageDefine.SendMessage(Global.Global_Variable.gs32pHandle, Global.MessageDefine.WM_SHOWINSTRUCTION, (int)Global.ParameterDefine.ChannelTouch.NoCopperRod, 0);

                //Calulation Parameter              
                Global.Global_Variable.SendCommandResult = CDCProtocol.Get_Smallest_DeltaC(ref UsbHid, Global.Global_Struct.ParameterBuffer.u16Min_DeltaC_Frame_CNT);
                // A failed measurement ends the search, and this row's MinimumTouch is not
                // written.
                if (!Global.Global_Variable.SendCommandResult)
                {
                    sqlDataReader.Close();
                    SQLDB2.CommitTransaction();
                    return Global.Global_Variable.SendCommandResult;
                }

                // The SCX measurement is read from gi32SCX_SmallestDeltaC and stored against this
                // row's Number.
                SqlCommand = string.Format("UPDATE FindMaxTouchSCXTable SET MinimumTouch = {0} WHERE Number = {1};", Global.Global_Variable.gi32SCX_SmallestDeltaC, sqlDataReader["Number"].ToString());
                SQLDB2.ExecuteSQLCommandNonQuery(SqlCommand);

                // The progress bar advances once for each SCX candidate measured.
                Global.MessageDefine.SendMessage(Global.Global_Variable.gs32pHandle, Global.MessageDefine.WM_PROGRESSBARVALUE, InfoProgressBar.Value + 1, 0);

                // The pass test is strict, so a delta equal to SCX_MIN_TOUCH counts as a failure.
                if (Global.Global_Variable.gi32SCX_SmallestDeltaC > Global.Criterion.SCX_MIN_TOUCH)
                {
                    {
                        Global.Global_Struct.SugesstionParameter.SCX.bFindParameter = true;
                        Global.Global_Struct.SugesstionParameter.SCX.u16BK_CNT = Global.ControlVariable.u16SCX_BK_Cnt;
                        Global.Global_Struct.SugesstionParameter.SCX.u16GAIN_RF = Global.ControlVariable.u16SCX_Gain_RF;
                        Global.Global_Struct.SugesstionParameter.SCX.u16GAIN_RINT = Global.ControlVariable.u16SCX_Gain_RINT;
                        // The suggested TDF_TDB comes from u16SC_TDF, which both branches above
                        // fill from the row's TDF column.
                        Global.Global_Struct.SugesstionParameter.SCX.u16TDF_TDB = Global.ControlVariable.u16SC_TDF;
                        Global.Global_Struct.SugesstionParameter.SCX.u16TXPW = Global.ControlVariable.u16SC_TXPW;
                        Global.Global_Struct.SugesstionParameter.SCX.u16NODP = Global.ControlVariable.u16NODP;
                        // The SNR column is parsed with double.Parse, which throws if the column
                        // is empty or not a number.
                        Global.Global_Struct.SugesstionParameter.SCX.SNR = double.Parse(sqlDataReader["SNR"].ToString());
                        break;
                    }
                }
                else
                {
                    // The touch prompt is posted before the next row only while rows remain. With
                    // Count = 2, a failure on row 2 ends the loop without a prompt.
                    if (sqlDataReader.StepCount != Count)
                    {
                        //Next Step
                        Global.MessageDefine.SendMessage(Global.Global_Variable.gs32pHandle, Global.MessageDefine.WM_SHOWINSTRUCTION, (int)Global.ParameterDefine.ChannelTouch.TouchInstruction, 0);
                    }
                }
            }
            // 關閉 datareader and commit transaction!
            sqlDataReader.Close();
            SQLDB2.CommitTransaction();
            // The flag is only ever set to true here, so a pass with no success returns its
            // earlier value.
            return Global.Global_Struct.SugesstionParameter.SCX.bFindParameter;
        }
        /// <summary>
        /// Mirror of the SCX search for the SCY table. It uses the SCY gain fields,
        /// gi32SCY_SmallestDeltaC and SCY_MIN_TOUCH, and fills SugesstionParameter.SCY, with the
        /// same early exits and the same commit-before-return order.
        /// </summary>
        private bool Find_SCY_Minimum_Touch()
        {
            //清空之前觸控資訊
            Global.ControlVariable.Clear();

            // SCY candidates are tried highest GAIN_RANK first, and Count is taken from the same
            // Candidate = 1 filter so that the last-row test works.
            string SqlCommand = string.Format("SELECT * FROM FindMaxTouchSCYTable WHERE Candidate = 1 ORDER BY GAIN_RANK DESC");  //GAIN_RANK DESC
            int Count = SQLDB1.ExecuteSQLCommandWithQueryScalarINT("SELECT COUNT(*) FROM FindMaxTouchSCYTable WHERE Candidate = 1;");
            SQLiteDataReader sqlDataReader = SQLDB1.ExecuteSQLCommandWithQuery(SqlCommand);

            SQLDB2.BeginTransaction();
            while (sqlDataReader.Read())
            {
                //判斷是否中斷執行
                if (IsUserStopTest)
                {
                    sqlDataReader.Close();
                    SQLDB2.CommitTransaction();
                    return Global.Global_Variable.SendCommandResult;
                }
                else
                {
                    if (sqlDataReader.StepCount == 1)
                    {
                        Global.MessageDefine.SendMessage(Global.Global_Variable.gs32pHandle, Global.MessageDefine.WM_SHOWINSTRUCTION, (int)Global.ParameterDefine.ChannelTouch.TouchInstruction, 0);
                    }
                }

                // The shared branch sets all three channels from this row. TDF and TXPW go only to
                // the SC fields.
                if (TPLProcess.TPLCatagory == "IXBENIX2315" || TPLProcess.TPLCatagory == "IXBENIX2312")
                {
                    Global.ControlVariable.u16MC_BK_Cnt = UInt16.Parse(sqlDataReader["BK_CNT"].ToString());
                    Global.ControlVariable.u16SCX_BK_Cnt = UInt16.Parse(sqlDataReader["BK_CNT"].ToString());
                    Global.ControlVariable.u16SCY_BK_Cnt = UInt16.Parse(sqlDataReader["BK_CNT"].ToString());
                    Global.ControlVariable.u16MC_Gain_RF = UInt16.Parse(sqlDataReader["GAIN_RF"].ToString());
                    Global.ControlVariable.u16SCX_Gain_RF = UInt16.Parse(sqlDataReader["GAIN_RF"].ToString());
                    Global.ControlVariable.u16SCY_Gain_RF = UInt16.Parse(sqlDataReader["GAIN_RF"].ToString());
                    Global.ControlVariable.u16MC_Gain_RINT = UInt16.Parse(sqlDataReader["GAIN_RINT"].ToString());
                    Global.ControlVariable.u16SCX_Gain_RINT = UInt16.Parse(sqlDataReader["GAIN_RINT"].ToString());
                    Global.ControlVariable.u16SCY_Gain_RINT = UInt16.Parse(sqlDataReader["GAIN_RINT"].ToString());
                    Global.ControlVariable.u16SC_TDF = UInt16.Parse(sqlDataReader["TDF"].ToString());
                    Global.ControlVariable.u16SC_TXPW = UInt16.Parse(sqlDataReader["TXPW"].ToString());
                }
                else
                {
                    // For other categories, the SCY count and gains are loaded, and TDF and TXPW
                    // are written to both the MC and SC fields.
                    Global.ControlVariable.u16SCY_BK_Cnt = UInt16.Parse(sqlDataReader["BK_CNT"].ToString());
                    Global.ControlVariable.u16SCY_Gain_RF = UInt16.Parse(sqlDataReader["GAIN_RF"].ToString());
                    Global.ControlVariable.u16SCY_Gain_RINT = UInt16.Parse(sqlDataReader["GAIN_RINT"].ToString());
                    Global.ControlVariable.u16MC_TDF_TDB = UInt16.Parse(sqlDataReader["TDF"].ToString());
                    Global.ControlVariable.u16SC_TDF = UInt16.Parse(sqlDataReader["TDF"].ToString());
                    Global.ControlVariable.u16MC_TXPW = UInt16.Parse(sqlDataReader["TXPW"].ToString());
                    Global.ControlVariable.u16SC_TXPW = UInt16.Parse(sqlDataReader["TXPW"].ToString());
                }

                Global.ControlVariable.u16NODP = UInt16.Parse(sqlDataReader["NODP"].ToString());

                Global.Global_Variable.SendCommandResult = CDCProtocol.CDC_Initial(ref UsbHid, TPLProcess.TPLCatagory, true);
                if (!Global.Global_Variable.SendCommandResult)
                {
                    sqlDataReader.Close();
                    SQLDB2.CommitTransaction();
                    return Global.Global_Variable.SendCommandResult;
                }

                Global.MessageDefine.SendMessage(Global.Global_Variable.gs32pHandle, Global.MessageDefine.WM_SHOWINSTRUCTION, (int)Global.ParameterDefine.ChannelTouch.NoCopperRod, 0);

                //Calulation Parameter              
                Global.Global_Variable.SendCommandResult = CDCProtocol.Get_Smallest_DeltaC(ref UsbHid, Global.Global_Struct.ParameterBuffer.u16Min_DeltaC_Frame_CNT);
                if (!Global.Global_Variable.SendCommandResult)
                {
                    sqlDataReader.Close();
                    SQLDB2.CommitTransaction();
                    return Global.Global_Variable.SendCommandResult;
                }

                // The SCY measurement is written for this row even when it fails the criterion
                // below.
                SqlCommand = string.Format("UPDATE FindMaxTouchSCYTable SET MinimumTouch = {0} WHERE Number = {1};", Global.Global_Variable.gi32SCY_SmallestDeltaC, sqlDataReader["Number"].ToString());
                SQLDB2.ExecuteSQLCommandNonQuery(SqlCommand);

                Global.MessageDefine.SendMessage(Global.Global_Variable.gs32pHandle, Global.MessageDefine.WM_PROGRESSBARVALUE, InfoProgressBar.Value + 1, 0);

                // This is a strict greater-than, as in the other two channels.
                if (Global.Global_Variable.gi32SCY_SmallestDeltaC > Global.Criterion.SCY_MIN_TOUCH)
                {
                    {
                        Global.Global_Struct.SugesstionParameter.SCY.bFindParameter = true;
                        Global.Global_Struct.SugesstionParameter.SCY.u16BK_CNT = Global.ControlVariable.u16SCY_BK_Cnt;
                        Global.Global_Struct.SugesstionParameter.SCY.u16GAIN_RF = Global.ControlVariable.u16SCY_Gain_RF;
                        Global.Global_Struct.SugesstionParameter.SCY.u16GAIN_RINT = Global.ControlVariable.u16SCY_Gain_RINT;
                        // The suggested TDF_TDB comes from u16SC_TDF, not from u16MC_TDF_TDB.
                        Global.Global_Struct.SugesstionParameter.SCY.u16TDF_TDB = Global.ControlVariable.u16SC_TDF;
                        Global.Global_Struct.SugesstionParameter.SCY.u16TXPW = Global.ControlVariable.u16SC_TXPW;
                        Global.Global_Struct.SugesstionParameter.SCY.u16NODP = Global.ControlVariable.u16NODP;
                        Global.Global_Struct.SugesstionParameter.SCY.SNR = double.Parse(sqlDataReader["SNR"].ToString());
                        break;
                    }
                }
                else
                {
                    // No prompt is posted after the last row, because StepCount then equals Count.
                    if (sqlDataReader.StepCount != Count)
                    {
                        //Next Step
                        Global.MessageDefine.SendMessage(Global.Global_Variable.gs32pHandle, Global.MessageDefine.WM_SHOWINSTRUCTION, (int)Global.ParameterDefine.ChannelTouch.TouchInstruction, 0);
                    }
                }
            }
            // 關閉 datareader and commit transaction!
            sqlDataReader.Close();
            SQLDB2.CommitTransaction();
            // The result is whatever the SCY flag holds after the loop, as in the other two
            // searches.
            return Global.Global_Struct.SugesstionParameter.SCY.bFindParameter;
        }
        #endregion

        #region AI Set Initial
        /// <summary>
        /// Copies every INITIAL_PARAMETER field into ParameterBuffer, then waits on CheckBusy and
        /// sends CDC_Initial. It returns false at the first failing command, and true only if both
        /// commands succeed.
        /// </summary>
        private bool AI_Process_SetInitial()
        {
            Global.Global_Variable.SendCommandResult = true;

            // The channel-enable value is cleared before the initial parameters are copied in.
            Global.Global_Struct.ParameterBuffer.u16SetChannel_Enable = 0;  // For report rate auto tuning

            // Each ParameterBuffer field is set from the INITIAL_PARAMETER field of the matching
            // name. The SC X and SC Y gains and counts are kept separately, while TXPW and TDF
            // each have one shared SC value.
            Global.Global_Struct.ParameterBuffer.u16MC_TXPW = Global.INITIAL_PARAMETER.u16MC_TXPW;
            Global.Global_Struct.ParameterBuffer.u16SC_TXPW = Global.INITIAL_PARAMETER.u16SC_TXPW;
            Global.Global_Struct.ParameterBuffer.u16NODP = Global.INITIAL_PARAMETER.u16NODP;

            Global.Global_Struct.ParameterBuffer.u16MC_Gain_RF = Global.INITIAL_PARAMETER.u16MC_Gain_RF;
            Global.Global_Struct.ParameterBuffer.u16MC_Gain_RINT = Global.INITIAL_PARAMETER.u16MC_Gain_RINT;
            Global.Global_Struct.ParameterBuffer.u16SC_X_Gain_RF = Global.INITIAL_PARAMETER.u16SC_X_Gain_RF;
            Global.Global_Struct.ParameterBuffer.u16SC_X_Gain_RINT = Global.INITIAL_PARAMETER.u16SC_X_Gain_RINT;
            Global.Global_Struct.ParameterBuffer.u16SC_Y_Gain_RF = Global.INITIAL_PARAMETER.u16SC_Y_Gain_RF;
            Global.Global_Struct.ParameterBuffer.u16SC_Y_Gain_RINT = Global.INITIAL_PARAMETER.u16SC_Y_Gain_RINT;

            Global.Global_Struct.ParameterBuffer.u16MC_BK_Cnt = Global.INITIAL_PARAMETER.u16MC_BK_Cnt;
            Global.Global_Struct.ParameterBuffer.u16SC_X_BK_Cnt = Global.INITIAL_PARAMETER.u16SC_X_BK_Cnt;
            Global.Global_Struct.ParameterBuffer.u16SC_Y_BK_Cnt = Global.INITIAL_PARAMETER.u16SC_Y_BK_Cnt;

            Global.Global_Struct.ParameterBuffer.u16MC_TDF_TDB = Global.INITIAL_PARAMETER.u16MC_TDF_TDB;
            Global.Global_Struct.ParameterBuffer.u16SC_TDF = Global.INITIAL_PARAMETER.u16SC_TDF;

            // CDC_Initial is only attempted once CheckBusy has succeeded.
            Global.Global_Variable.SendCommandResult = CDCProtocol.CheckBusy(ref UsbHid);
            if (!Global.Global_Variable.SendCommandResult)
            {
                return Global.Global_Variable.SendCommandResult;
            }

            // The category passed here is the same TPLCatagory used by the candidate searches.
            Global.Global_Variable.SendCommandResult = CDCProtocol.CDC_Initial(ref UsbHid, TPLProcess.TPLCatagory, true);
            if (!Global.Global_Variable.SendCommandResult)
            {
                return Global.Global_Variable.SendCommandResult;
            }

            return Global.Global_Variable.SendCommandResult;
        }
        #endregion
        #endregion

        #region USB Process Function 
        /// <summary>
        /// Reads one MC frame, over I2C when the device PID is 3 and over USB otherwise. The read
        /// fills gai32RawData, which is then copied whole into either the touch buffer or the
        /// background buffer. A failed read returns false before any copy, so both buffers keep
        /// their previous frame.
        /// </summary>
        private bool Record_MC_RawData(bool IsTouchData)
        {
            bool re = true;

            // Normal Mode Check I2C
            if (Global.Global_Variable.gs16UsbDevicePID == 3)
            {
                // PID 3 selects the I2C bridge path. Every other PID value uses the USB frame read
                // below.
                re = CDCProtocol.Get_One_Frame_MC_I2C(ref UsbHid);

                if (re == false)
                {
                    return re;
                }
            }
            // Normal Mode for USB
            else
            {
                re = CDCProtocol.Get_One_Frame_MC_USB(ref UsbHid);
                if (re == false)
                {
                    return re;
                }
            }

            // Default copy Touch data to Table
            if (IsTouchData)
            {
                // The copy length is taken from the source array, so Array.Copy throws
                // ArgumentException if gai32RawData_Touch is shorter than gai32RawData.
                Array.Copy(Global.Global_Variable.gai32RawData, 0, Global.Global_Variable.gai32RawData_Touch, 0, Global.Global_Variable.gai32RawData.Length);
            }
            // Copy data to selected table
            else
            {
                // The background buffer has the same length requirement as the touch buffer.
                Array.Copy(Global.Global_Variable.gai32RawData, 0, Global.Global_Variable.gai32RawData_BG, 0, Global.Global_Variable.gai32RawData.Length);
            }

            // At this point re is true, since both read failures returned earlier.
            return re;
        }
        /// <summary>
        /// Reads one MC frame without copying it anywhere, so the data stays only in whatever the
        /// read call fills. It selects I2C or USB by the same PID test.
        /// </summary>
        private bool Record_MC_RawData()
        {
            bool re = true;

            // Normal Mode Check I2C
            if (Global.Global_Variable.gs16UsbDevicePID == 3)
            {
                re = CDCProtocol.Get_One_Frame_MC_I2C(ref UsbHid);

                if (re == false)
                {
                    return re;
                }
            }
            // Normal Mode for USB
            else
            {
                re = CDCProtocol.Get_One_Frame_MC_USB(ref UsbHid);
                if (re == false)
                {
                    return re;
                }
            }

            return re;
        }
        /// <summary>
        /// Reads one SC frame over I2C for PID 3, or over USB otherwise. Unlike the MC reads, it
        /// passes the TPL category to the read call.
        /// </summary>
        private bool Record_SC_RawData()
        {
            bool re = true;

            // Normal Mode Check I2C
            if (Global.Global_Variable.gs16UsbDevicePID == 3)
            {
                re = CDCProtocol.Get_One_Frame_SC_I2C(TPLProcess.TPLCatagory, ref UsbHid);

                if (re == false)
                {
                    return re;
                }
            }
            // Normal Mode for USB
            else
            {
                re = CDCProtocol.Get_One_Frame_SC_USB(TPLProcess.TPLCatagory, ref UsbHid);
                if (re == false)
                {
                    return re;
                }
            }

            return re;
        }
        /// <summary>
        /// Prepares the device for tuning as a strict sequence, returning false at the first step
        /// that fails. For PID 3 it first sets up the I2C bridge and test mode. For every device it
        /// then sets engineer and test modes, reads the core, kernel and protocol versions and the
        /// data state, and rejects an IC name mismatch, a protocol below 0x030100, or missing
        /// tuning support. IsChannelScan skips only that last check.
        /// </summary>
        private bool Device_Initial(bool IsChannelScan)
        {
            bool re = true;

            // Checking I2C device
            if (Global.Global_Variable.gs16UsbDevicePID == 3)
            {
                //Step 0
                re = WriteProtocol.Set_Bridge_Slave_Enabled(ref UsbHid);
                // The bridge slave has to be enabled before the other bridge steps below. A
                // failure here stops everything that follows.
                if (!re)
                {
                    return re;
                }

                // Two waits of 300000 each sit between enabling the bridge slave and the rest of
                // the bridge set-up.
                Global.Global_Function.Delay_us(300000);
                Global.Global_Function.Delay_us(300000);

                //Step 1
                re = WriteProtocol.Set_Bridge_Initial_2(ref UsbHid);
                // Bridge initial steps 2 to 6 run in order, and each one is reached only if the
                // previous step succeeded.
                if (!re)
                {
                    return re;
                }

                re = WriteProtocol.Set_Bridge_Initial_3(ref UsbHid);
                if (!re)
                {
                    return re;
                }

                re = WriteProtocol.Set_Bridge_Initial_4(ref UsbHid);
                if (!re)
                {
                    return re;
                }

                re = WriteProtocol.Set_Bridge_Initial_5(ref UsbHid);
                if (!re)
                {
                    return re;
                }

                re = WriteProtocol.Set_Bridge_Initial_6(ref UsbHid);
                if (!re)
                {
                    return re;
                }

                // The protocol mode is set last in the bridge sequence, before the device is
                // polled for busy.
                re = WriteProtocol.Set_WelroVik_Protocol_Mode(ref UsbHid);
                if (!re)
                {
                    return re;
                }

                //Step 2			
                re = CDCProtocol.CheckBusy(ref UsbHid);
                if (!re)
                {
                    return re;
                }

                // I2C test mode is written as 0 and then 1, with a busy check before each write.
                re = WriteProtocol.Set_Test_Mode_I2C(ref UsbHid, 0);
                if (!re)
                {
                    return re;
                }

                re = CDCProtocol.CheckBusy(ref UsbHid);
                if (!re)
                {
                    return re;
                }

                re = WriteProtocol.Set_Test_Mode_I2C(ref UsbHid, 1);
                if (!re)
                {
                    return re;
                }
            }

            // Checking USB device
            re = WriteProtocol.Set_Engineer_Mode(ref UsbHid, 0);
            if (!re)
            {
                return re;
            }

            // Engineer mode is written as 0 and then 1 here, and USB test mode the same way below.
            // This part runs for I2C and USB devices alike, because it sits outside the PID 3
            // block.
            re = WriteProtocol.Set_Engineer_Mode(ref UsbHid, 1);
            if (!re)
            {
                return re;
            }

            re = WriteProtocol.Set_Test_Mode_USB(ref UsbHid, 0);
            if (!re)
            {
                return re;
            }

            re = WriteProtocol.Set_Test_Mode_USB(ref UsbHid, 1);
            if (!re)
            {
                return re;
            }

            //equal to tuningprepare()
            re = CDCProtocol.CheckBusy(ref UsbHid);
            if (!re)
            {
                return re;
            }

            // The core version is read first. Its result matters only for success or failure,
            // since this method does not read it afterwards.
            re = WriteProtocol.Get_Core_Version(ref UsbHid);
            if (!re)
            {
                return re;
            }

            // This call has to come before the category comparison, which reads gu16MCU_Version.
            re = WriteProtocol.Get_MCU_Kernel_Version(ref UsbHid);
            if (!re)
            {
                return re;
            }

            // The MCU version is written in hex after the fixed prefix, so 0x2315 gives
            // "IXBENIX2315" and must equal the selected category exactly. Hex letters come out
            // upper case, so 0x231A gives "IXBENIX231A".
            if (String.Format("IXBENIX{0:X}", Global.Global_Variable.gu16MCU_Version) != TPLProcess.TPLCatagory)
            {
                // On a mismatch, the Busy instruction is posted before the error box, and the
                // method returns false without reading the protocol version.
                Global.MessageDefine.SendMessage(Global.Global_Variable.gs32pHandle, Global.MessageDefine.WM_SHOWINSTRUCTION, (int)Global.ParameterDefine.ChannelTouch.Busy, 0);
                ShowMessage("IC name is not match settings", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                re = false;
                return re;
            }

            re = WriteProtocol.Get_Protocol_Version(ref UsbHid);
            if (!re)
            {
                return re;
            }

            // This is a plain numeric comparison. For example, 0x0300FF is rejected and 0x030100
            // or higher passes.
            if (Global.Global_Variable.gu32Protocol_Version < 0x030100)
            {
                Global.MessageDefine.SendMessage(Global.Global_Variable.gs32pHandle, Global.MessageDefine.WM_SHOWINSTRUCTION, (int)Global.ParameterDefine.ChannelTouch.Busy, 0);
                ShowMessage("FW protocol does not support auto tuning function", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                re = false;
                return re;
            }

            // gbolTuning_Support is tested only after this call has succeeded.
            re = WriteProtocol.Read_Data_State(ref UsbHid);
            if (!re)
            {
                return re;
            }

            // A channel scan skips the tuning-support check. The auto-tuning path needs
            // gbolTuning_Support set.
            if (!IsChannelScan && !Global.Global_Variable.gbolTuning_Support)
            {
                Global.MessageDefine.SendMessage(Global.Global_Variable.gs32pHandle, Global.MessageDefine.WM_SHOWINSTRUCTION, (int)Global.ParameterDefine.ChannelTouch.Busy, 0);
                ShowMessage("FW does not support auto tuning function", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                re = false;
                return re;
            }

            return re;
        }
        #endregion

        #region Click Events
        /// <summary>
        /// Asks for a target report rate, derives the scan time from it, loads the TPL parameters,
        /// and, if the device is found, starts the USB-read and test threads. Cancelling the input
        /// box, typing something that is not a number, or receiving parameters from the wrong
        /// source ends the handler before any thread starts.
        /// </summary>
        private void btnRecord_Click(object sender, EventArgs e)
        {
            #region Report Rate 
            // Report rate input
            string sInput;
            // This stays 0 when the input is left empty, because TryParse runs only for non-empty
            // text.
            int i32TargetReportRate = 0;
            {
                // The input box offers 100 as the default rate.
                InputBoxResult result = Auto_Tuning.Global.InputBox.Show("Please fill in reference report rate. (Unit:Hz)", this.Text, "100");
                if (result.ReturnCode == DialogResult.OK)
                {
                    sInput = result.Text;
                    // A valid rate sets the scan time in the next statement. At 100 Hz it is
                    // 1000.0 / 100 = 10, minus i32AlgoTime. An empty entry or an entry of 0
                    // divides by zero in double arithmetic, which gives positive infinity rather
                    // than an exception.
                    if (sInput.Length > 0 && !Int32.TryParse(sInput, out i32TargetReportRate))
                    {
                        MessageBox.Show("Report rate format invalid!!", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                }
                else
                {
                    // Any result other than OK returns before the scan time or any parameters are
                    // touched.
                    return;
                }
            }
            // Get report Rate time
            Global.Global_Struct.ParameterBuffer.dScanTime = (1000.0 / i32TargetReportRate) - Global.Global_Struct.ParameterBuffer.i32AlgoTime;

            #endregion

            // Get Setting Value
            LoadParametersFromTPL();
            // The loaded parameters are accepted only when u16ReceivedFrom equals 1. Any other
            // value shows the error box and exits the whole application.
            if (Global.Global_Struct.ParameterBuffer.u16ReceivedFrom != 1)
            {
                ShowMessage("Application didn't accept correct parameters from Tuning Tool!!\nPlease re-open Auto Tuning Tool.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                Application.Exit();
                return;
            }

            // A failed search only posts the Busy instruction. Whether tuning starts is decided by
            // the MyDeviceDetected test below.
            if (!UsbHid.FindTheHid(Global.Global_Variable.gs32pHandle))
            {
                Global.MessageDefine.SendMessage(Global.Global_Variable.gs32pHandle, Global.MessageDefine.WM_SHOWINSTRUCTION, (int)Global.ParameterDefine.ChannelTouch.Busy, 0);                
            }

            if (UsbHid.MyDeviceDetected)
            {
                // AI_Setting_Initial runs and both stop flags are cleared before either thread
                // starts. Otherwise the worker loops, which test these flags, could stop at once.
                AI_Setting_Initial();

                // IsStopTest ends the worker loops, while IsUserStopTest only skips processing and
                // ends the candidate searches.
                IsStopTest = false;
                IsUserStopTest = false;

                /******************************/
                // Start Tuning
                /******************************/

                // Start to read USB
                Thread_Setting(Global.ThreadStatus.THREAD_RUN, ref thdUsbRead, new ThreadStart(ThreadFunc_UsbRead));
                // The USB-read thread is started first, then the test thread, which calls AI_Core
                // and AI_Process.
                Thread_Setting(Global.ThreadStatus.THREAD_RUN, ref thdStartTest, new ThreadStart(ThreadFunc_StartTest));

                //Change Display Table
                TabControl_Set_SelectIndex(enumTabControlState.RawData);
            }
        }
        private void btnStopRecord_Click(object sender, EventArgs e)
        {
            // Only the user-stop flag is set. The test thread keeps looping, but it stops calling
            // AI_Process, and a running candidate search returns at its next row.
            IsUserStopTest = true;
        }
        #endregion

        /// <summary>
        /// Worker loop for channel scanning that runs until IsStopTest is set. Each pass calls
        /// ScanCh_AICore and then acts on gus16RecordStatus, with no wait between passes.
        /// </summary>
        public void ThreadFunc_ScanChannel()
        {
            while (!IsStopTest)
            {
                ScanCh_AICore();
                // Data is processed only in the GETDATA state and only when the user has not
                // stopped. A failed ScanCh_AIProcess moves the state to FINISH and marks the scan
                // core as ERROR.
                if (gus16RecordStatus == Global.RecordStatus.RECORD_GETDATA && !IsUserStopTest)
                {
                    if (ScanCh_AIProcess() == false)
                    {
                        gus16RecordStatus = Global.RecordStatus.RECORD_FINISH;
                        genumScanChAICoreStatus = enumScanChAICoreState.ERROR;
                    }
                }
                else if (gus16RecordStatus == Global.RecordStatus.RECORD_SUSPENDING)
                {
                    // A suspending record is finished on the next pass.
                    gus16RecordStatus = Global.RecordStatus.RECORD_FINISH;
                }
                else
                {
                    // Every other state is left unchanged for ScanCh_AICore to handle on the next
                    // pass.
                    ;
                }
            }
        }

        /// <summary>
        /// Worker loop for tuning that runs until IsStopTest is set. Each pass calls AI_Core and
        /// then acts on gus16RecordStatus. A failed AI_Process stops USB reading, sends CDC_Finish
        /// and marks the core as ERROR.
        /// </summary>
        public void ThreadFunc_StartTest()
        {
            while (!IsStopTest)
            {
                AI_Core();
                if (gus16RecordStatus == Global.RecordStatus.RECORD_GETDATA && !IsUserStopTest)
                {
                    if (AI_Process() == false)
                    {
                        // The USB-read thread is aborted before CDC_Finish is sent, so that read
                        // loop is no longer running when the finish command goes out.
                        Thread_Setting(Global.ThreadStatus.THREAD_ABORT, ref thdUsbRead, new ThreadStart(ThreadFunc_UsbRead));
                        CDCProtocol.CDC_Finish(ref UsbHid);
                        gus16RecordStatus = Global.RecordStatus.RECORD_FINISH;
                        genumAICoreStatus = enumAICoreState.ERROR;
                    }
                }
                else if (gus16RecordStatus == Global.RecordStatus.RECORD_SUSPENDING)
                {
                    // SUSPENDING and NON are both turned into FINISH. All other states, including
                    // GETDATA while the user has stopped, are left unchanged.
                    gus16RecordStatus = Global.RecordStatus.RECORD_FINISH;
                }
                else if (gus16RecordStatus == Global.RecordStatus.NON)
                {
                    gus16RecordStatus = Global.RecordStatus.RECORD_FINISH;
                }
            }
        }

        /// <summary>
        /// Loops until ExitUsbRead is set, reading from the device only while it is detected. When
        /// no device is detected, the loop keeps spinning without reading.
        /// </summary>
        public void ThreadFunc_UsbRead()
        {
            while (!ExitUsbRead)
            {
                if (UsbHid.MyDeviceDetected == true)
                {                  
                    // Every read result is kept in gbolUsbReadState before Read_Cmd is called.
                    Global.Global_Variable.gbolUsbReadState = UsbHid.ReadDevice();
                    // Read_Cmd runs after every read, whether or not the read succeeded, and works
                    // on gstScanCh.
                    ReadProtocol.Read_Cmd(ref gstScanCh);
                }
            }
        }
    }
}
