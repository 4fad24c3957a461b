/*
 * Builds a suggested set of ADC tuning parameters from candidate rows stored in SQLite tables for
 * the mutual channel and, when Global_Variable.gbolSelf_Support is set, for the self X and self Y
 * channels. First it counts rows with Candidate = 1. If a needed table has none, it runs follow-up
 * queries to explain why and ends the run. Otherwise it calls Find_MC_Minimum_Touch,
 * Find_SCX_Minimum_Touch and Find_SCY_Minimum_Touch in that order, updating a progress bar and
 * honouring IsUserStopTest between stages. It then picks values by SNR from
 * Global_Struct.SugesstionParameter, shows them, and writes them through SetTuningDataToTPLProcess
 * and CreateFileforTuningTool only if the user confirms.
 */
using System.Windows.Forms;
using System.Data.SQLite;
using System.Globalization;

namespace SOP
{
    public partial class FormMain : Form
    {
        #region //AI START
        /// <summary>
        /// Every exit returns Global_Variable.SendCommandResult, so the bool result does not report
        /// whether parameters were found. The outcome shows through genumAICoreStatus, AICoreState
        /// and the dialogs instead. On the retry path it resets the FIND_MINIMUM_TOUCH state so
        /// that stage can run again.
        /// </summary>
        private bool AI_Process_Find_Minimum_Touch()
        {
            // Per-table counts of rows with Candidate = 1. They gate the run and size the progress
            // bar, and AIData_TOTAL is their sum, or the mutual count alone without self support.
            int AIData_MC = 0;
            int AIData_SCX = 0;
            int AIData_SCY = 0;
            int AIData_TOTAL = 0;
            DialogResult rtn;
            // Cleared when any search fails and the user declines a retry. It then decides whether
            // the top-ranked candidate rows are read back from the tables.
            bool AIResult = true;

            string strQuery;
            SQLiteDataReader sqlReader;
            // These start at 0 and keep that value unless a later branch assigns them. That
            // happens, for example, when every SNR comparison below is false, as with a NaN SNR.
            ushort TXPW = 0;
            ushort NODP = 0;
            ushort TDF_TDB = 0;
            ushort BK_CNT = 0;
            ushort SC_BEST_GR_RF = 0;
            ushort SC_BEST_GR_RINT = 0;
            // The suggestion struct is reset before the searches run, so values from an earlier
            // run are not carried into this one.
            Global.Global_Struct.SugesstionParameter.Clear();
            if (Global.Global_Variable.gbolSelf_Support == true)
            {
                //查Candidate數量
                AIData_MC = SQLDB1.ExecuteSQLCommandWithQueryScalarINT("SELECT COUNT(*) FROM FindMaxTouchMutualTable WHERE Candidate = 1;");
                AIData_SCX = SQLDB1.ExecuteSQLCommandWithQueryScalarINT("SELECT COUNT(*) FROM FindMaxTouchSCXTable WHERE Candidate = 1;");
                AIData_SCY = SQLDB1.ExecuteSQLCommandWithQueryScalarINT("SELECT COUNT(*) FROM FindMaxTouchSCYTable WHERE Candidate = 1;");
                // The run cannot continue if any one of the three tables has no candidate. All
                // empty tables are diagnosed before the single message is shown.
                if (AIData_MC == 0 || AIData_SCX == 0 || AIData_SCY == 0)
                {
                    // For each empty table the checks run in order and stop at the first one that
                    // matches no row. Only one reason is given per table. Each check counts over
                    // the whole table on its own, not over the rows that passed the previous
                    // check.
                    string ErrorMessage = "";
                    if(AIData_MC == 0)
                    {
                        ErrorMessage += "[Mutual can not find candidate]\n";
                        // A count of 0 means no row has FarMinusNear below MC_NEAR_FAR_DELTA_C, so
                        // every compared row failed this limit. The SNR check is then skipped.
                        strQuery = string.Format("SELECT COUNT(*) FROM FindMaxTouchMutualTable WHERE FarMinusNear < {0};", Global.Criterion.MC_NEAR_FAR_DELTA_C);
                        if (SQLDB1.ExecuteSQLCommandWithQueryScalarINT(strQuery) == 0)
                            ErrorMessage += "(Far side - Near side) is greater than criterion.\n";
                        else
                        {
                            strQuery = string.Format("SELECT COUNT(*) FROM FindMaxTouchMutualTable WHERE SNR > {0};", Global.Criterion.SNR_CRITERION);
                            if (SQLDB1.ExecuteSQLCommandWithQueryScalarINT(strQuery) == 0)
                                ErrorMessage += "SNR value is lower than criterion.\n";
                            else
                            {
                                // InvariantCulture makes 0.75 format as "0.75" in the SQL text on
                                // any locale. A culture with a decimal comma would otherwise
                                // produce invalid SQL.
                                strQuery = string.Format(CultureInfo.InvariantCulture, "SELECT COUNT(*) FROM FindMaxTouchMutualTable WHERE DeltaC75 > {0};", 0.75);
                                if (SQLDB1.ExecuteSQLCommandWithQueryScalarINT(strQuery) == 0)
                                    ErrorMessage += "Delta C value is lower than criterion.\n";
                            }
                        }
                    }
                    // This runs the same three-step diagnosis for the self X table, but the
                    // near/far check uses SC_NEAR_FAR_DELTA_C instead of the mutual limit.
                    if (AIData_SCX == 0)
                    {
                        ErrorMessage += "[Self X can not find candidate]\n";
                        strQuery = string.Format("SELECT COUNT(*) FROM FindMaxTouchSCXTable WHERE FarMinusNear < {0};", Global.Criterion.SC_NEAR_FAR_DELTA_C);
                        if (SQLDB1.ExecuteSQLCommandWithQueryScalarINT(strQuery) == 0)
                            ErrorMessage += "(Far side - Near side) is greater than criterion.\n";
                        else
                        {
                            strQuery = string.Format("SELECT COUNT(*) FROM FindMaxTouchSCXTable WHERE SNR > {0};", Global.Criterion.SNR_CRITERION);
                            if (SQLDB1.ExecuteSQLCommandWithQueryScalarINT(strQuery) == 0)
                                ErrorMessage += "SNR value is lower than criterion.\n";
                            else
                            {
                                strQuery = string.Format(CultureInfo.InvariantCulture, "SELECT COUNT(*) FROM FindMaxTouchSCXTable WHERE DeltaC75 > {0};", 0.75);
                                if (SQLDB1.ExecuteSQLCommandWithQueryScalarINT(strQuery) == 0)
                                    ErrorMessage += "Delta C value is lower than criterion.\n";
                            }
                        }
                    }
                    // This runs the same diagnosis for the self Y table, sharing
                    // SC_NEAR_FAR_DELTA_C with self X.
                    if (AIData_SCY == 0)
                    {
                        ErrorMessage += "[Self Y can not find candidate]\n";
                        strQuery = string.Format("SELECT COUNT(*) FROM FindMaxTouchSCYTable WHERE FarMinusNear < {0};", Global.Criterion.SC_NEAR_FAR_DELTA_C);
                        if (SQLDB1.ExecuteSQLCommandWithQueryScalarINT(strQuery) == 0)
                            ErrorMessage += "(Far side - Near side) is greater than criterion.\n";
                        else
                        {
                            strQuery = string.Format("SELECT COUNT(*) FROM FindMaxTouchSCYTable WHERE SNR > {0};", Global.Criterion.SNR_CRITERION);
                            if (SQLDB1.ExecuteSQLCommandWithQueryScalarINT(strQuery) == 0)
                                ErrorMessage += "SNR value is lower than criterion.\n";
                            else
                            {
                                strQuery = string.Format(CultureInfo.InvariantCulture, "SELECT COUNT(*) FROM FindMaxTouchSCYTable WHERE DeltaC75 > {0};", 0.75);
                                if (SQLDB1.ExecuteSQLCommandWithQueryScalarINT(strQuery) == 0)
                                    ErrorMessage += "Delta C value is lower than criterion.\n";
                            }
                        }
                    }
                    // The header line is prepended after all table sections are built, so the log
                    // shows the summary first and the per-table reasons under it.
                    ErrorMessage = "Can not find useful parameters.\n" + ErrorMessage;
                    // The full diagnosis goes to the log window. The dialog only shows the short
                    // summary.
                    Global.MessageDefine.SendMessage(Global.Global_Variable.gs32pHandle, (int)Global.MessageDefine.WNDMSG.WM_LOGDISPLAY, (int)Global.MessageDefine.MessageType.MT_SHOW_ERROR, ErrorMessage);
                    ShowMessage("Can not find useful parameters. ", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Question);
                    // FINISH is set before returning, so the state machine ends the process here
                    // and does not retry.
                    this.genumAICoreStatus = enumAICoreState.FINISH;
                    return Global.Global_Variable.SendCommandResult;
                }
                // Example: 4 mutual, 3 self X and 2 self Y candidates give a total of 9 for the
                // progress bar.
                AIData_TOTAL = AIData_MC + AIData_SCX + AIData_SCY;
            }
            else
            {
                // Without self support only the mutual table is checked. The diagnosis below is
                // the same mutual chain as above.
                AIData_MC = SQLDB1.ExecuteSQLCommandWithQueryScalarINT("SELECT COUNT(*) FROM FindMaxTouchMutualTable WHERE Candidate = 1;");
                if (AIData_MC == 0)
                {
                    string ErrorMessage = "";
                    // This test is always true here because the enclosing if already required
                    // AIData_MC == 0.
                    if (AIData_MC == 0)
                    {
                        ErrorMessage += "[Mutual can not find candidate]\n";
                        strQuery = string.Format("SELECT COUNT(*) FROM FindMaxTouchMutualTable WHERE FarMinusNear < {0};", Global.Criterion.MC_NEAR_FAR_DELTA_C);
                        if (SQLDB1.ExecuteSQLCommandWithQueryScalarINT(strQuery) == 0)
                            ErrorMessage += "(Far side - Near side) is greater than criterion.\n";
                        else
                        {
                            strQuery = string.Format("SELECT COUNT(*) FROM FindMaxTouchMutualTable WHERE SNR > {0};", Global.Criterion.SNR_CRITERION);
                            if (SQLDB1.ExecuteSQLCommandWithQueryScalarINT(strQuery) == 0)
                                ErrorMessage += "SNR value is lower than criterion.\n";
                            else
                            {
                                strQuery = string.Format(CultureInfo.InvariantCulture, "SELECT COUNT(*) FROM FindMaxTouchMutualTable WHERE DeltaC75 > {0};", 0.75);
                                if (SQLDB1.ExecuteSQLCommandWithQueryScalarINT(strQuery) == 0)
                                    ErrorMessage += "Delta C value is lower than criterion.\n";
                            }
                        }
                    }
                    ErrorMessage = "Can not find useful parameters.\n" + ErrorMessage;
                    Global.MessageDefine.SendMessage(Global.Global_Variable.gs32pHandle, (int)Global.MessageDefine.WNDMSG.WM_LOGDISPLAY, (int)Global.MessageDefine.MessageType.MT_SHOW_ERROR, ErrorMessage);
                    ShowMessage("Can not find useful parameters.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Question);
                    this.genumAICoreStatus = enumAICoreState.FINISH;
                    return Global.Global_Variable.SendCommandResult;
                }
                // Only mutual candidates count toward progress when self channels are not
                // supported.
                AIData_TOTAL = AIData_MC;
            }
            // The bar's maximum is the total candidate count and each finished stage moves it
            // forward by that stage's count. With 4/3/2 candidates it goes 0, 4, 7, 9.
            Global.MessageDefine.SendMessage(Global.Global_Variable.gs32pHandle, (int)Global.MessageDefine.WNDMSG.WM_PROGRESS_SETMAX, AIData_TOTAL, 0);
            Global.MessageDefine.SendMessage(Global.Global_Variable.gs32pHandle, (int)Global.MessageDefine.WNDMSG.WM_PROGRESS_SETPOS, 0, 0);
            // DoEvents lets the form process the progress messages and repaint before the blocking
            // searches start.
            Application.DoEvents();

            // The mutual search always runs first. If it fails, the self X and self Y searches are
            // not attempted in this call.
            if (Find_MC_Minimum_Touch() == false)
            {
                // On failure the bar jumps to the maximum, so it reads as complete whether or not
                // the user retries.
                Global.MessageDefine.SendMessage(Global.Global_Variable.gs32pHandle, (int)Global.MessageDefine.WNDMSG.WM_PROGRESS_SETPOS, AIData_TOTAL, 0);
                Global.MessageDefine.SendMessage(Global.Global_Variable.gs32pHandle, (int)Global.MessageDefine.WNDMSG.WM_LOGDISPLAY, (int)Global.MessageDefine.MessageType.MT_SHOW_ERROR, "Mutual data can not find appropriate parameters.");
                rtn = ShowMessage("Can not find appropriate parameters.\nRetry with bigger touch?", this.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                AIResult = false;
                // Yes clears the FIND_MINIMUM_TOUCH completion flag and returns, so that stage
                // runs again. No falls through with AIResult false to the fallback below.
                if (rtn == DialogResult.Yes)
                {
                    genumAICoreStatus = enumAICoreState.FIND_MINIMUM_TOUCH;
                    AICoreState[(int)enumAICoreState.FIND_MINIMUM_TOUCH] = false;
                    return Global.Global_Variable.SendCommandResult;
                }
            }
            else
            {
                // The position after the mutual stage is the mutual candidate count, matching how
                // the maximum was summed.
                Global.MessageDefine.SendMessage(Global.Global_Variable.gs32pHandle, (int)Global.MessageDefine.WNDMSG.WM_PROGRESS_SETPOS, AIData_MC, 0);
                // A user stop between stages returns without suggesting anything. Nothing has been
                // written to the ADC table at this point.
                if (IsUserStopTest == true)
                    return Global.Global_Variable.SendCommandResult;
                if (Global.Global_Variable.gbolSelf_Support == true)
                {
                    // The self X search runs only after a successful mutual search. Its failure is
                    // handled the same way, with its own log text.
                    if (Find_SCX_Minimum_Touch() == false)
                    {
                        Global.MessageDefine.SendMessage(Global.Global_Variable.gs32pHandle, (int)Global.MessageDefine.WNDMSG.WM_PROGRESS_SETPOS, AIData_TOTAL, 0);
                        Global.MessageDefine.SendMessage(Global.Global_Variable.gs32pHandle, (int)Global.MessageDefine.WNDMSG.WM_LOGDISPLAY, (int)Global.MessageDefine.MessageType.MT_SHOW_ERROR, "Self X data can not find appropriate parameters.");
                        rtn = ShowMessage("Can not find appropriate parameters.\nRetry with bigger touch?", this.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                        AIResult = false;
                        if (rtn == DialogResult.Yes)
                        {
                            genumAICoreStatus = enumAICoreState.FIND_MINIMUM_TOUCH;
                            AICoreState[(int)enumAICoreState.FIND_MINIMUM_TOUCH] = false;
                            return Global.Global_Variable.SendCommandResult;
                        }
                    }
                    else
                    {
                        // The position after self X is the mutual plus self X counts.
                        Global.MessageDefine.SendMessage(Global.Global_Variable.gs32pHandle, (int)Global.MessageDefine.WNDMSG.WM_PROGRESS_SETPOS, AIData_MC + AIData_SCX, 0);
                        if (IsUserStopTest == true)
                            return Global.Global_Variable.SendCommandResult;
                        // The self Y search runs only after both earlier searches succeeded.
                        if (Find_SCY_Minimum_Touch() == false)
                        {
                            Global.MessageDefine.SendMessage(Global.Global_Variable.gs32pHandle, (int)Global.MessageDefine.WNDMSG.WM_PROGRESS_SETPOS, AIData_TOTAL, 0);
                            Global.MessageDefine.SendMessage(Global.Global_Variable.gs32pHandle, (int)Global.MessageDefine.WNDMSG.WM_LOGDISPLAY, (int)Global.MessageDefine.MessageType.MT_SHOW_ERROR, "Self Y data can not find appropriate parameters.");
                            rtn = ShowMessage("Can not find appropriate parameters.\nRetry with bigger touch?", this.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                            AIResult = false;
                            if (rtn == DialogResult.Yes)
                            {
                                genumAICoreStatus = enumAICoreState.FIND_MINIMUM_TOUCH;
                                AICoreState[(int)enumAICoreState.FIND_MINIMUM_TOUCH] = false;
                                return Global.Global_Variable.SendCommandResult;
                            }
                        }
                        else
                        {
                            // Reaching here means all three searches succeeded and the bar is at
                            // its maximum.
                            Global.MessageDefine.SendMessage(Global.Global_Variable.gs32pHandle, (int)Global.MessageDefine.WNDMSG.WM_PROGRESS_SETPOS, AIData_MC + AIData_SCX + AIData_SCY, 0);
                            if (IsUserStopTest == true)
                                return Global.Global_Variable.SendCommandResult;
                        }
                    }
                }
            }

            // This final stop check also covers the paths where a search failed and the user
            // answered No.
            if (IsUserStopTest == true)
                return Global.Global_Variable.SendCommandResult;

            // This fallback runs only when a search failed and no retry was chosen. When all
            // searches succeeded, the values used below are whatever SugesstionParameter holds
            // after the Find_*_Minimum_Touch calls.
            if (AIResult == false)
            {
                if (Global.Global_Variable.gbolSelf_Support == true)
                {
                    // The counts are read again because the searches ran since the first check.
                    // With any table empty this returns without setting FINISH, unlike the early
                    // abort.
                    AIData_MC = SQLDB1.ExecuteSQLCommandWithQueryScalarINT("SELECT COUNT(*) FROM FindMaxTouchMutualTable WHERE Candidate = 1;");
                    AIData_SCX = SQLDB1.ExecuteSQLCommandWithQueryScalarINT("SELECT COUNT(*) FROM FindMaxTouchSCXTable WHERE Candidate = 1;");
                    AIData_SCY = SQLDB1.ExecuteSQLCommandWithQueryScalarINT("SELECT COUNT(*) FROM FindMaxTouchSCYTable WHERE Candidate = 1;");
                    if (AIData_MC == 0 || AIData_SCX == 0 || AIData_SCY == 0)
                    {
                        Global.MessageDefine.SendMessage(Global.Global_Variable.gs32pHandle, (int)Global.MessageDefine.WNDMSG.WM_LOGDISPLAY, (int)Global.MessageDefine.MessageType.MT_SHOW_ERROR, "Can not find useful parameters.");
                        ShowMessage("Can not find useful parameters.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Question);
                        return Global.Global_Variable.SendCommandResult;
                    }
                }
                else
                {
                    AIData_MC = SQLDB1.ExecuteSQLCommandWithQueryScalarINT("SELECT COUNT(*) FROM FindMaxTouchMutualTable WHERE Candidate = 1;");
                    if (AIData_MC == 0)
                    {
                        Global.MessageDefine.SendMessage(Global.Global_Variable.gs32pHandle, (int)Global.MessageDefine.WNDMSG.WM_LOGDISPLAY, (int)Global.MessageDefine.MessageType.MT_SHOW_ERROR, "Can not find useful parameters.");
                        ShowMessage("Can not find useful parameters.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Question);
                        return Global.Global_Variable.SendCommandResult;
                    }
                }
                // Rows are sorted by GAIN_RANK, highest first, and only the first row is read. The
                // count check just above ensures Read finds a row. The TDF column fills
                // u16TDF_TDB. ushort.Parse throws if a stored value is not an integer in 0..65535.
                strQuery = string.Format("SELECT * FROM FindMaxTouchMutualTable WHERE Candidate = 1 ORDER BY GAIN_RANK DESC");
                sqlReader = SQLDB1.ExecuteSQLCommandWithQuery(strQuery);
                sqlReader.Read();
                Global.Global_Struct.SugesstionParameter.MC.u16GAIN_RF = ushort.Parse(sqlReader["GAIN_RF"].ToString());
                Global.Global_Struct.SugesstionParameter.MC.u16GAIN_RINT = ushort.Parse(sqlReader["GAIN_RINT"].ToString());
                Global.Global_Struct.SugesstionParameter.MC.u16BK_CNT = ushort.Parse(sqlReader["BK_CNT"].ToString());
                Global.Global_Struct.SugesstionParameter.MC.u16TDF_TDB = ushort.Parse(sqlReader["TDF"].ToString());
                Global.Global_Struct.SugesstionParameter.MC.u16TXPW = ushort.Parse(sqlReader["TXPW"].ToString());
                Global.Global_Struct.SugesstionParameter.MC.u16NODP = ushort.Parse(sqlReader["NODP"].ToString());
                Global.Global_Struct.SugesstionParameter.MC.SNR = double.Parse(sqlReader["SNR"].ToString());
                // The reader is closed before sqlReader is reused for the next table's query.
                sqlReader.Close();
                if (Global.Global_Variable.gbolSelf_Support == true)
                {
                    // The self X and self Y rows are loaded the same way, only when self support
                    // is on, so their fields stay as the Clear left them otherwise.
                    strQuery = string.Format("SELECT * FROM FindMaxTouchSCXTable WHERE Candidate = 1 ORDER BY GAIN_RANK DESC");
                    sqlReader = SQLDB1.ExecuteSQLCommandWithQuery(strQuery);
                    sqlReader.Read();
                    Global.Global_Struct.SugesstionParameter.SCX.u16GAIN_RF = ushort.Parse(sqlReader["GAIN_RF"].ToString());
                    Global.Global_Struct.SugesstionParameter.SCX.u16GAIN_RINT = ushort.Parse(sqlReader["GAIN_RINT"].ToString());
                    Global.Global_Struct.SugesstionParameter.SCX.u16BK_CNT = ushort.Parse(sqlReader["BK_CNT"].ToString());
                    Global.Global_Struct.SugesstionParameter.SCX.u16TDF_TDB = ushort.Parse(sqlReader["TDF"].ToString());
                    Global.Global_Struct.SugesstionParameter.SCX.u16TXPW = ushort.Parse(sqlReader["TXPW"].ToString());
                    Global.Global_Struct.SugesstionParameter.SCX.u16NODP = ushort.Parse(sqlReader["NODP"].ToString());
                    Global.Global_Struct.SugesstionParameter.SCX.SNR = double.Parse(sqlReader["SNR"].ToString());
                    sqlReader.Close();
                    strQuery = string.Format("SELECT * FROM FindMaxTouchSCYTable WHERE Candidate = 1 ORDER BY GAIN_RANK DESC");
                    sqlReader = SQLDB1.ExecuteSQLCommandWithQuery(strQuery);
                    sqlReader.Read();
                    Global.Global_Struct.SugesstionParameter.SCY.u16GAIN_RF = ushort.Parse(sqlReader["GAIN_RF"].ToString());
                    Global.Global_Struct.SugesstionParameter.SCY.u16GAIN_RINT = ushort.Parse(sqlReader["GAIN_RINT"].ToString());
                    Global.Global_Struct.SugesstionParameter.SCY.u16BK_CNT = ushort.Parse(sqlReader["BK_CNT"].ToString());
                    Global.Global_Struct.SugesstionParameter.SCY.u16TDF_TDB = ushort.Parse(sqlReader["TDF"].ToString());
                    Global.Global_Struct.SugesstionParameter.SCY.u16TXPW = ushort.Parse(sqlReader["TXPW"].ToString());
                    Global.Global_Struct.SugesstionParameter.SCY.u16NODP = ushort.Parse(sqlReader["NODP"].ToString());
                    Global.Global_Struct.SugesstionParameter.SCY.SNR = double.Parse(sqlReader["SNR"].ToString());
                    sqlReader.Close();
                    
                }
                
            }
            // These two categories write shared BK_INTERNAL_STEP, TX_PULSE_WIDTH and PULSE_NUMBER
            // entries. Every other category takes the else branch, which writes per-channel
            // entries.
            if (TPLProcess.TPLCatagory == "IXBENIX2312" || TPLProcess.TPLCatagory == "IXBENIX2315")
            {
                // Without self channels every value comes from the mutual result. TDF_TDB is read
                // here but neither shown nor written in this branch.
                if (Global.Global_Variable.gbolSelf_Support == false)
                {
                    TXPW = Global.Global_Struct.SugesstionParameter.MC.u16TXPW;
                    NODP = Global.Global_Struct.SugesstionParameter.MC.u16NODP;
                    BK_CNT = Global.Global_Struct.SugesstionParameter.MC.u16BK_CNT;
                    TDF_TDB = Global.Global_Struct.SugesstionParameter.MC.u16TDF_TDB;
                    // The same text is logged and then shown with the overwrite question appended,
                    // so the log keeps a record even if the user declines.
                    string temp = string.Format("Suggestion parameters:\n MC_GAIN_RF = {0}\n MC_GAIN_RINT = {1}\n BK_INTERNAL_STEP = {2}\n TX_PULSE_WIDTH = {3}\n PULSE_NUMBER = {4}",
                    Global.Global_Struct.SugesstionParameter.MC.u16GAIN_RF,
                    Global.Global_Struct.SugesstionParameter.MC.u16GAIN_RINT,
                    BK_CNT,
                    TXPW,
                    NODP);
                    Global.MessageDefine.SendMessage(Global.Global_Variable.gs32pHandle, (int)Global.MessageDefine.WNDMSG.WM_LOGDISPLAY, (int)Global.MessageDefine.MessageType.MT_SHOW_ERROR, temp);
                    temp += "\nOverwrite above settings into the table \"ADC\"?";
                    DialogResult rtnResult = ShowMessage(temp, this.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk);
                    // Only a Yes writes anything. A No leaves the ADC table and the tuning-tool
                    // file untouched.
                    if (rtnResult == System.Windows.Forms.DialogResult.Yes)
                    {
                        SetTuningDataToTPLProcess("MC_GAIN_RF", Global.Global_Struct.SugesstionParameter.MC.u16GAIN_RF);
                        SetTuningDataToTPLProcess("MC_GAIN_RINT", Global.Global_Struct.SugesstionParameter.MC.u16GAIN_RINT);
                        SetTuningDataToTPLProcess("BK_INTERNAL_STEP", BK_CNT);
                        SetTuningDataToTPLProcess("TX_PULSE_WIDTH", TXPW);
                        SetTuningDataToTPLProcess("PULSE_NUMBER", NODP);
                        // CreateFileforTuningTool runs after all the SetTuningDataToTPLProcess
                        // calls, so the file reflects the full set of new values.
                        CreateFileforTuningTool();
                    }
                }
                else
                {
                    // The operating values come from whichever channel has the highest SNR. With
                    // SNR MC = 30, SCX = 25 and SCY = 25, MC wins. A tie for the top goes to MC,
                    // then SCX: MC = 30, SCX = 30 and SCY = 10 take MC's values.
                    if (Global.Global_Struct.SugesstionParameter.MC.SNR >= Global.Global_Struct.SugesstionParameter.SCX.SNR &&
                        Global.Global_Struct.SugesstionParameter.MC.SNR >= Global.Global_Struct.SugesstionParameter.SCY.SNR)
                    {
                        TXPW = Global.Global_Struct.SugesstionParameter.MC.u16TXPW;
                        NODP = Global.Global_Struct.SugesstionParameter.MC.u16NODP;
                        BK_CNT = Global.Global_Struct.SugesstionParameter.MC.u16BK_CNT;
                        TDF_TDB = Global.Global_Struct.SugesstionParameter.MC.u16TDF_TDB;
                    }
                    else if (Global.Global_Struct.SugesstionParameter.SCX.SNR > Global.Global_Struct.SugesstionParameter.MC.SNR &&
                            Global.Global_Struct.SugesstionParameter.SCX.SNR >= Global.Global_Struct.SugesstionParameter.SCY.SNR)
                    {
                        TXPW = Global.Global_Struct.SugesstionParameter.SCX.u16TXPW;
                        NODP = Global.Global_Struct.SugesstionParameter.SCX.u16NODP;
                        BK_CNT = Global.Global_Struct.SugesstionParameter.SCX.u16BK_CNT;
                        TDF_TDB = Global.Global_Struct.SugesstionParameter.SCX.u16TDF_TDB;
                    }
                    else if (Global.Global_Struct.SugesstionParameter.SCY.SNR > Global.Global_Struct.SugesstionParameter.SCX.SNR &&
                        Global.Global_Struct.SugesstionParameter.SCY.SNR > Global.Global_Struct.SugesstionParameter.MC.SNR)
                    {
                        TXPW = Global.Global_Struct.SugesstionParameter.SCY.u16TXPW;
                        NODP = Global.Global_Struct.SugesstionParameter.SCY.u16NODP;
                        BK_CNT = Global.Global_Struct.SugesstionParameter.SCY.u16BK_CNT;
                        TDF_TDB = Global.Global_Struct.SugesstionParameter.SCY.u16TDF_TDB;
                    }
                    // The shared SC gain comes from self X only when its SNR is strictly higher.
                    // With SCX = 20 and SCY = 20, self Y's gains are used.
                    if (Global.Global_Struct.SugesstionParameter.SCX.SNR > Global.Global_Struct.SugesstionParameter.SCY.SNR)
                    {
                        SC_BEST_GR_RF = Global.Global_Struct.SugesstionParameter.SCX.u16GAIN_RF;
                        SC_BEST_GR_RINT = Global.Global_Struct.SugesstionParameter.SCX.u16GAIN_RINT;
                    }
                    else
                    {
                        SC_BEST_GR_RF = Global.Global_Struct.SugesstionParameter.SCY.u16GAIN_RF;
                        SC_BEST_GR_RINT = Global.Global_Struct.SugesstionParameter.SCY.u16GAIN_RINT;
                    }
                    // Mutual gains are always shown as-is. The SC gains and the shared timing
                    // values come from the SNR choices made just above.
                    string temp = string.Format("Suggestion parameters:\n MC_GAIN_RF = {0}\n MC_GAIN_RINT = {1}\n SC_GAIN_RF = {2}\n SC_GAIN_RINT = {3}\n BK_INTERNAL_STEP = {4}\n TX_PULSE_WIDTH = {5}\n PULSE_NUMBER = {6}",
                    Global.Global_Struct.SugesstionParameter.MC.u16GAIN_RF,
                    Global.Global_Struct.SugesstionParameter.MC.u16GAIN_RINT,
                    SC_BEST_GR_RF,
                    SC_BEST_GR_RINT,
                    BK_CNT,
                    TXPW,
                    NODP);
                    Global.MessageDefine.SendMessage(Global.Global_Variable.gs32pHandle, (int)Global.MessageDefine.WNDMSG.WM_LOGDISPLAY, (int)Global.MessageDefine.MessageType.MT_SHOW_ERROR, temp);
                    temp += "\nOverwrite above settings into the table \"ADC\"?";
                    DialogResult rtnResult = ShowMessage(temp, this.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk);
                    if (rtnResult == System.Windows.Forms.DialogResult.Yes)
                    {
                        // The keys written here match the labels in the message, one
                        // SetTuningDataToTPLProcess call per shown value.
                        SetTuningDataToTPLProcess("MC_GAIN_RF", Global.Global_Struct.SugesstionParameter.MC.u16GAIN_RF);
                        SetTuningDataToTPLProcess("MC_GAIN_RINT", Global.Global_Struct.SugesstionParameter.MC.u16GAIN_RINT);
                        SetTuningDataToTPLProcess("SC_GAIN_RF", SC_BEST_GR_RF);
                        SetTuningDataToTPLProcess("SC_GAIN_RINT", SC_BEST_GR_RINT);
                        SetTuningDataToTPLProcess("BK_INTERNAL_STEP", BK_CNT);
                        SetTuningDataToTPLProcess("TX_PULSE_WIDTH", TXPW);
                        SetTuningDataToTPLProcess("PULSE_NUMBER", NODP);
                        CreateFileforTuningTool();
                    }
                }
            }
            else
            {
                // This uses the same highest-SNR choice as above, ties included. BK_CNT is not
                // chosen here; each channel's own count is written separately below.
                if (Global.Global_Struct.SugesstionParameter.MC.SNR >= Global.Global_Struct.SugesstionParameter.SCX.SNR &&
                    Global.Global_Struct.SugesstionParameter.MC.SNR >= Global.Global_Struct.SugesstionParameter.SCY.SNR)
                {
                    NODP = Global.Global_Struct.SugesstionParameter.MC.u16NODP;
                    TDF_TDB = Global.Global_Struct.SugesstionParameter.MC.u16TDF_TDB;
                    TXPW = Global.Global_Struct.SugesstionParameter.MC.u16TXPW;
                }
                else if (Global.Global_Struct.SugesstionParameter.SCX.SNR > Global.Global_Struct.SugesstionParameter.MC.SNR &&
                        Global.Global_Struct.SugesstionParameter.SCX.SNR >= Global.Global_Struct.SugesstionParameter.SCY.SNR)
                {
                    NODP = Global.Global_Struct.SugesstionParameter.SCX.u16NODP;
                    TDF_TDB = Global.Global_Struct.SugesstionParameter.SCX.u16TDF_TDB;
                    TXPW = Global.Global_Struct.SugesstionParameter.SCX.u16TXPW;
                }
                else if (Global.Global_Struct.SugesstionParameter.SCY.SNR > Global.Global_Struct.SugesstionParameter.SCX.SNR &&
                            Global.Global_Struct.SugesstionParameter.SCY.SNR > Global.Global_Struct.SugesstionParameter.MC.SNR)
                {
                    NODP = Global.Global_Struct.SugesstionParameter.SCY.u16NODP;
                    TDF_TDB = Global.Global_Struct.SugesstionParameter.SCY.u16TDF_TDB;
                    TXPW = Global.Global_Struct.SugesstionParameter.SCY.u16TXPW;
                }
                // Gains and BK counts are listed per channel from SugesstionParameter. Only TDF,
                // pulse width and pulse number come from the highest-SNR channel chosen above.
                // Self support is not checked in this branch.
                string temp = string.Format("Suggestion parameters:\n MC_GAIN_RF = {0}\n MC_GAIN_RINT = {1}\n SC_X_GAIN_RF = {2}\n SC_X_GAIN_RINT = {3}\n SC_Y_GAIN_RF = {4}\n SC_Y_GAIN_RINT = {5}\n MC_BK_CNT = {6}\n SC_X_BK_CNT = {7}\n SC_Y_BK_CNT = {8}\n MC_TDF= {9}\n TX_PULSE_WIDTH = {10}\n PULSE_NUMBER = {11}",
                Global.Global_Struct.SugesstionParameter.MC.u16GAIN_RF,
                Global.Global_Struct.SugesstionParameter.MC.u16GAIN_RINT,
                Global.Global_Struct.SugesstionParameter.SCX.u16GAIN_RF,
                Global.Global_Struct.SugesstionParameter.SCX.u16GAIN_RINT,
                Global.Global_Struct.SugesstionParameter.SCY.u16GAIN_RF,
                Global.Global_Struct.SugesstionParameter.SCY.u16GAIN_RINT,
                Global.Global_Struct.SugesstionParameter.MC.u16BK_CNT,
                Global.Global_Struct.SugesstionParameter.SCX.u16BK_CNT,
                Global.Global_Struct.SugesstionParameter.SCY.u16BK_CNT,
                TDF_TDB,
                TXPW,
                NODP);
                // As in the other branches, the full suggestion is logged before the user is asked
                // to confirm.
                Global.MessageDefine.SendMessage(Global.Global_Variable.gs32pHandle, (int)Global.MessageDefine.WNDMSG.WM_LOGDISPLAY, (int)Global.MessageDefine.MessageType.MT_SHOW_ERROR, temp);
                temp += "\nOverwrite above settings into the table \"ADC\"?";
                DialogResult rtnResult = ShowMessage(temp, this.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk);
                if (rtnResult == System.Windows.Forms.DialogResult.Yes)
                {
                    SetTuningDataToTPLProcess("MC_GAIN_RF", Global.Global_Struct.SugesstionParameter.MC.u16GAIN_RF);
                    SetTuningDataToTPLProcess("MC_GAIN_RINT", Global.Global_Struct.SugesstionParameter.MC.u16GAIN_RINT);
                    SetTuningDataToTPLProcess("SC_X_GAIN_RF", Global.Global_Struct.SugesstionParameter.SCX.u16GAIN_RF);
                    SetTuningDataToTPLProcess("SC_X_GAIN_RINT", Global.Global_Struct.SugesstionParameter.SCX.u16GAIN_RINT);
                    SetTuningDataToTPLProcess("SC_Y_GAIN_RF", Global.Global_Struct.SugesstionParameter.SCY.u16GAIN_RF);
                    SetTuningDataToTPLProcess("SC_Y_GAIN_RINT", Global.Global_Struct.SugesstionParameter.SCY.u16GAIN_RINT);
                    SetTuningDataToTPLProcess("MC_BK_CNT", Global.Global_Struct.SugesstionParameter.MC.u16BK_CNT);
                    SetTuningDataToTPLProcess("SC_X_BK_CNT", Global.Global_Struct.SugesstionParameter.SCX.u16BK_CNT);
                    SetTuningDataToTPLProcess("SC_Y_BK_CNT", Global.Global_Struct.SugesstionParameter.SCY.u16BK_CNT);
                    // MC_TDF receives TDF_TDB from the highest-SNR channel, which can be self X or
                    // self Y rather than mutual.
                    SetTuningDataToTPLProcess("MC_TDF", TDF_TDB);
                    SetTuningDataToTPLProcess("TX_PULSE_WIDTH", TXPW);
                    SetTuningDataToTPLProcess("PULSE_NUMBER", NODP);
                    // Twelve entries are written before the tuning-tool file is created from them.
                    CreateFileforTuningTool();
                }
            }
            // This is reached after the user confirms or declines, and returns the same shared
            // value as every earlier exit.
            return Global.Global_Variable.SendCommandResult;
        }
        #endregion //AI END
    }
}
