/*
 * Measures untouched readings for each candidate setting flagged by an earlier touched sweep, and
 * stores them with the resulting deltas. AI_Process_Sweep_UnTouch_Data counts the rows flagged
 * Candidate = 1 and sizes the progress bar to that total. It then runs the mutual pass and, when
 * gbolSelf_Support is set, the SCX and SCY passes in that order. Each pass reads its FindMaxTouch
 * table through SQLDB1, loads one candidate's settings into ControlVariable and PeakPoint, and
 * reinitialises and programs the device. For each frame it looks up the touched row through SQLDB2
 * and writes the untouched value and delta through SQLDB3; Global_Variable.SendCommandResult
 * carries the outcome, and any failed device command ends the whole sweep.
 */
using System.Windows.Forms;
using System.Data.SQLite;
using KK_USB;
using Auto_Tuning.Global;
using Global;
using WELROVIK;
using DalnoLix;

namespace SOP
{
	public partial class FormMain : Form
	{
		/// <summary>
        /// Acccording to these parameters to check all data is candidate or not
        /// </summary>
        private bool AI_Process_Sweep_UnTouch_Data()
        {
            int Count = 0;

            // The progress total is the number of Candidate = 1 rows, and each pass advances the
            // bar once per candidate it completes. With 3 mutual, 2 SCX and 4 SCY candidates the
            // bar runs from 0 to 9.
            Count = SQLDB1.ExecuteSQLCommandWithQueryScalarINT("SELECT COUNT(*) FROM FindMaxTouchMutualTable WHERE Candidate = 1;");

            // SCX and SCY candidates are counted only when gbolSelf_Support is set, which matches
            // the passes that run below.
            if (Global_Variable.gbolSelf_Support == true)
            {
                Count = Count + SQLDB1.ExecuteSQLCommandWithQueryScalarINT("SELECT COUNT(*) FROM FindMaxTouchSCXTable WHERE Candidate = 1;");
                Count = Count + SQLDB1.ExecuteSQLCommandWithQueryScalarINT("SELECT COUNT(*) FROM FindMaxTouchSCYTable WHERE Candidate = 1;");
            }

            // InitProgressBar, with Count as its wParam, sets the range before SetPosProgressBar
            // moves the bar to 0. Application.DoEvents then lets the window handle pending
            // messages before the long device loop starts.
            MessageDefine.SendMessage(Global_Variable.gs32pHandle, (int)MessageDefine.WM_User.InitProgressBar, Count, 0);
            MessageDefine.SendMessage(Global_Variable.gs32pHandle, (int)MessageDefine.WM_User.SetPosProgressBar, 0, 0);
            Application.DoEvents();

            // The pass's return value is not used; this method reads the same result from
            // Global_Variable.SendCommandResult, which every pass sets. A user stop leaves that
            // value true, so a stopped pass does not end this method; each later pass returns at
            // its first candidate if IsUserStopTest is still set.
            Find_Candidate_Mutual_DAC_UnTouch();
            if (Global_Variable.SendCommandResult == false)
            {
                // A failed mutual pass returns false here, so the SCX and SCY passes never start.
                return Global_Variable.SendCommandResult;
            }

            // The self passes run only when gbolSelf_Support is set, in the order SCX then SCY,
            // each ending the sweep on failure.
            if (Global_Variable.gbolSelf_Support == true)
            {
                Find_Candidate_SCX_DAC_UnTouch();
                if (Global_Variable.SendCommandResult == false)
                {
                    return Global_Variable.SendCommandResult;
                }

                Find_Candidate_SCY_DAC_UnTouch();
                if (Global_Variable.SendCommandResult == false)
                {
                    return Global_Variable.SendCommandResult;
                }
            }

            // This line is reached only when every pass that ran left SendCommandResult true, so
            // it always returns true.
            return Global_Variable.SendCommandResult;
        }

        /// <summary>
        /// Mutual pass: for each Candidate = 1 row of FindMaxTouchMutualTable, applies the row's
        /// gains, BK_CNT, TDF, TXPW, NODP and eight DAC pairs, then reads the untouched peaks once
        /// per frame. Returns true when all candidates finish or on a user stop, and false as soon
        /// as a device command fails.
        /// </summary>
        private bool Find_Candidate_Mutual_DAC_UnTouch()
        {
            // Reset to true so that a pass with no candidates, or one stopped before any command,
            // reports success. Every failure path returns straight away, so a stop always returns
            // true.
            Global_Variable.SendCommandResult = true;

            // All UPDATEs go through SQLDB3 inside one transaction, while reader1 and reader2 stay
            // open on SQLDB1 and SQLDB2. The transaction is committed once, after every candidate
            // has been processed or when a stop or a failed command ends the pass early.
            SQLDB3.BeginTransaction();

            // reader1 stays open for the whole pass, and its Number column keys every per-frame
            // lookup and update.
            SQLiteDataReader reader1 = SQLDB1.ExecuteSQLCommandWithQuery("SELECT * FROM FindMaxTouchMutualTable;");

            while (true == reader1.Read())
            {
                // Rows with any other Candidate value are skipped and do not move the progress
                // bar. int.Parse throws FormatException on empty or non-numeric text.
                if (int.Parse(reader1["Candidate"].ToString()) == 1)
                {
                    // A user stop is checked once per candidate and once per frame. The current
                    // result is returned after closing reader1 and committing the updates so far.
                    if (IsUserStopTest == true)
                    {
                        reader1.Close();
                        SQLDB3.CommitTransaction();
                        return Global_Variable.SendCommandResult;
                    }

                    // ushort.Parse accepts only 0 to 65535 and throws OverflowException for a
                    // value outside that range.
                    ControlVariable.u16MC_Gain_RF = ushort.Parse(reader1["GAIN_RF"].ToString());
                    ControlVariable.u16MC_Gain_RINT = ushort.Parse(reader1["GAIN_RINT"].ToString());

                    if ((TPLProcess.TPLCatagory == "IXBENIX2315") || (TPLProcess.TPLCatagory == "IXBENIX2312"))
                    {
                        // On IXBENIX2315 and IXBENIX2312 one BK_CNT, GAIN_RF and GAIN_RINT is shared by
                        // the mutual, SCX and SCY groups. The mutual values are therefore copied
                        // into both self groups.
                        ControlVariable.u16MC_BK_Cnt = ushort.Parse(reader1["BK_CNT"].ToString());

                        ControlVariable.u16SCX_BK_Cnt = ControlVariable.u16MC_BK_Cnt;
                        ControlVariable.u16SCY_BK_Cnt = ControlVariable.u16MC_BK_Cnt;
                        ControlVariable.u16SCX_Gain_RF = ControlVariable.u16MC_Gain_RF;
                        ControlVariable.u16SCY_Gain_RF = ControlVariable.u16MC_Gain_RF;
                        ControlVariable.u16SCX_Gain_RINT = ControlVariable.u16MC_Gain_RINT;
                        ControlVariable.u16SCY_Gain_RINT = ControlVariable.u16MC_Gain_RINT;
                    }
                    else
                    {
                        // On other controllers only the mutual BK_CNT comes from this row. The SCX
                        // and SCY gains and counts keep whatever values they already held.
                        ControlVariable.u16MC_BK_Cnt = ushort.Parse(reader1["BK_CNT"].ToString());
                    }

                    // TDF, TXPW and NODP are taken from the row the same way on both controller
                    // families.
                    ControlVariable.u16MC_TDF_TDB = ushort.Parse(reader1["TDF"].ToString());
                    ControlVariable.u16MC_TXPW = ushort.Parse(reader1["TXPW"].ToString());
                    ControlVariable.u16NODP = ushort.Parse(reader1["NODP"].ToString());

                    // CDC_Initial runs after ControlVariable holds this candidate's settings and
                    // before the DAC values are written. On failure the pass commits the updates
                    // made so far and returns false.
                    Global_Variable.SendCommandResult = CDCProtocol.CDC_Initial(ref UsbHid, TPLProcess.TPLCatagory, true);
                    if (Global_Variable.SendCommandResult == false)
                    {
                        reader1.Close();
                        SQLDB3.CommitTransaction();
                        return Global_Variable.SendCommandResult;
                    }

                    // sbyte.Parse limits each DAC value to -128 through 127 and throws
                    // OverflowException outside that range. The mutual pass loads four P/N pairs
                    // per peak, while the self passes load two.
                    PeakPoint.Peak1_1PDAC = sbyte.Parse(reader1["Peak1_1PDAC"].ToString());
                    PeakPoint.Peak1_1NDAC = sbyte.Parse(reader1["Peak1_1NDAC"].ToString());
                    PeakPoint.Peak1_2PDAC = sbyte.Parse(reader1["Peak1_2PDAC"].ToString());
                    PeakPoint.Peak1_2NDAC = sbyte.Parse(reader1["Peak1_2NDAC"].ToString());
                    PeakPoint.Peak1_3PDAC = sbyte.Parse(reader1["Peak1_3PDAC"].ToString());
                    PeakPoint.Peak1_3NDAC = sbyte.Parse(reader1["Peak1_3NDAC"].ToString());
                    PeakPoint.Peak1_4PDAC = sbyte.Parse(reader1["Peak1_4PDAC"].ToString());
                    PeakPoint.Peak1_4NDAC = sbyte.Parse(reader1["Peak1_4NDAC"].ToString());

                    PeakPoint.Peak2_1PDAC = sbyte.Parse(reader1["Peak2_1PDAC"].ToString());
                    PeakPoint.Peak2_1NDAC = sbyte.Parse(reader1["Peak2_1NDAC"].ToString());
                    PeakPoint.Peak2_2PDAC = sbyte.Parse(reader1["Peak2_2PDAC"].ToString());
                    PeakPoint.Peak2_2NDAC = sbyte.Parse(reader1["Peak2_2NDAC"].ToString());
                    PeakPoint.Peak2_3PDAC = sbyte.Parse(reader1["Peak2_3PDAC"].ToString());
                    PeakPoint.Peak2_3NDAC = sbyte.Parse(reader1["Peak2_3NDAC"].ToString());
                    PeakPoint.Peak2_4PDAC = sbyte.Parse(reader1["Peak2_4PDAC"].ToString());
                    PeakPoint.Peak2_4NDAC = sbyte.Parse(reader1["Peak2_4NDAC"].ToString());

                    // Set_Mutual_DAC is called only after all sixteen DAC fields of this candidate
                    // have been loaded into PeakPoint.
                    Global_Variable.SendCommandResult = WriteProtocol.Set_Mutual_DAC(ref UsbHid);
                    if (Global_Variable.SendCommandResult == false)
                    {
                        reader1.Close();
                        SQLDB3.CommitTransaction();
                        return Global_Variable.SendCommandResult;
                    }

                    // CheckBusy sits between the DAC write and the first frame read. A false
                    // result ends the pass like any other failed command.
                    Global_Variable.SendCommandResult = CDCProtocol.CheckBusy(ref UsbHid);
                    if (Global_Variable.SendCommandResult == false)
                    {
                        reader1.Close();
                        SQLDB3.CommitTransaction();
                        return Global_Variable.SendCommandResult;
                    }

                    // The same string holds first the per-frame SELECT and then the UPDATE built
                    // from its row.
                    string szSQLComand = "";

                    // Each frame index from 0 to u16SNR_FRAME_CNT - 1 gets one lookup and at most
                    // one device read. With a frame count of 0 no rows change, but the candidate
                    // still advances the progress bar.
                    for (int i = 0; i < Global_Struct.ParameterBuffer.u16SNR_FRAME_CNT; i++)
                    {
                        // The per-frame stop check commits the updates from earlier frames of this
                        // candidate along with earlier candidates.
                        if (IsUserStopTest == true)
                        {
                            reader1.Close();
                            SQLDB3.CommitTransaction();
                            return Global_Variable.SendCommandResult;
                        }

                        // Number and DataCount select the touched row recorded for this candidate
                        // and frame; both values go into the SQL text as they are.
                        szSQLComand = string.Format("SELECT * FROM MutualPeakTable WHERE Number = {0} AND DataCount = {1};", reader1["Number"].ToString(), i);

                        SQLiteDataReader reader2 = SQLDB2.ExecuteSQLCommandWithQuery(szSQLComand);

                        // If no touched row exists for this frame, the device is not read and
                        // nothing is written for it.
                        if (true == reader2.Read())
                        {
                            // After Get_FarNear_Node succeeds, gai32PeakRaw[0] and gai32PeakRaw[1]
                            // are read as the untouched values of peak 1 and peak 2.
                            Global_Variable.SendCommandResult = CDCProtocol.Get_FarNear_Node(ref UsbHid);
                            if (Global_Variable.SendCommandResult == false)
                            {
                                reader2.Close();
                                reader1.Close();
                                SQLDB3.CommitTransaction();
                                return Global_Variable.SendCommandResult;
                            }

                            // Mutual DeltaC is untouched minus touched. With an untouched peak 1
                            // of 1200 and a Peak1Touch of 1000, Peak1DeltaC is stored as 200.
                            szSQLComand = string.Format("UPDATE MutualPeakTable SET Peak1UnTouch = {0}, Peak2UnTouch = {1}, Peak1DeltaC = {2}, Peak2DeltaC = {3} WHERE Number = {4} AND DataCount = {5};",
                                Global_Variable.gai32PeakRaw[0], Global_Variable.gai32PeakRaw[1],
                                Global_Variable.gai32PeakRaw[0] - int.Parse(reader2["Peak1Touch"].ToString()),
                                Global_Variable.gai32PeakRaw[1] - int.Parse(reader2["Peak2Touch"].ToString()),
                                reader1["Number"].ToString(), i);

                            // The UPDATE runs on SQLDB3, so it joins the pass's open transaction
                            // while reader1 and reader2 stay open on the other connections.
                            SQLDB3.ExecuteSQLCommandNonQuery(szSQLComand);
                        }

                        // reader2 is closed after every frame, whether or not it returned a row.
                        reader2.Close();
                    }

                    // SetPosProgressBar with InfoProgressBar.Value + 1 moves the bar one step per
                    // completed candidate. A candidate ended by a stop or a failure does not
                    // advance it.
                    MessageDefine.SendMessage(Global_Variable.gs32pHandle, (int)MessageDefine.WM_User.SetPosProgressBar, InfoProgressBar.Value + 1, 0);
                }
            }

            // On a normal end, reader1 is closed before the pass's single commit.
            reader1.Close();

            SQLDB3.CommitTransaction();

            return Global_Variable.SendCommandResult;
        }

        /// <summary>
        /// SCX pass: follows the mutual pass's flow over FindMaxTouchSCXTable and SCXPeakTable. It
        /// writes self DACs through Set_Self_DAC and takes the untouched values from gai32SC_XY at
        /// each peak's X index.
        /// </summary>
        private bool Find_Candidate_SCX_DAC_UnTouch()
        {
            // Reset to true so that an empty or immediately stopped pass reports success. A stop
            // therefore returns true, as in the mutual pass.
            Global_Variable.SendCommandResult = true;

            // This pass opens its own SQLDB3 transaction, separate from the one the mutual pass
            // committed.
            SQLDB3.BeginTransaction();

            // Only rows with Candidate = 1 below are processed and counted toward the progress
            // bar.
            SQLiteDataReader reader1 = SQLDB1.ExecuteSQLCommandWithQuery("SELECT * FROM FindMaxTouchSCXTable;");
            while (true == reader1.Read())
            {
                if (int.Parse(reader1["Candidate"].ToString()) == 1)
                {
                    if (IsUserStopTest == true)
                    {
                        reader1.Close();
                        SQLDB3.CommitTransaction();
                        return Global_Variable.SendCommandResult;
                    }

                    // Both gains are taken from the SCX row before the controller check, which
                    // then decides which other groups receive them.
                    ControlVariable.u16SCX_Gain_RF = ushort.Parse(reader1["GAIN_RF"].ToString());
                    ControlVariable.u16SCX_Gain_RINT = ushort.Parse(reader1["GAIN_RINT"].ToString());
                   
                    // On IXBENIX2315 and IXBENIX2312 the SCX BK_CNT and gains are copied into the
                    // mutual and SCY fields, in the same way the mutual pass shares its values.
                    // TDF and TXPW go only to the self fields here.
                    if ((TPLProcess.TPLCatagory == "IXBENIX2315") || (TPLProcess.TPLCatagory == "IXBENIX2312"))
                    {
                        ControlVariable.u16SCX_BK_Cnt = ushort.Parse(reader1["BK_CNT"].ToString());

                        ControlVariable.u16MC_BK_Cnt = ControlVariable.u16SCX_BK_Cnt;
                        ControlVariable.u16SCY_BK_Cnt = ControlVariable.u16SCX_BK_Cnt;
                        ControlVariable.u16MC_Gain_RF = ControlVariable.u16SCX_Gain_RF;
                        ControlVariable.u16SCY_Gain_RF = ControlVariable.u16SCX_Gain_RF;
                        ControlVariable.u16MC_Gain_RINT = ControlVariable.u16SCX_Gain_RINT;
                        ControlVariable.u16SCY_Gain_RINT = ControlVariable.u16SCX_Gain_RINT;

                        ControlVariable.u16SC_TDF = ushort.Parse(reader1["TDF"].ToString());
                        ControlVariable.u16SC_TXPW = ushort.Parse(reader1["TXPW"].ToString());
                    }
                    else
                    {
                        // On other controllers BK_CNT goes only to SCX, while TDF and TXPW are
                        // written to both the mutual and the self fields.
                        ControlVariable.u16SCX_BK_Cnt = ushort.Parse(reader1["BK_CNT"].ToString());
                        ControlVariable.u16MC_TDF_TDB = ushort.Parse(reader1["TDF"].ToString());
                        ControlVariable.u16SC_TDF = ushort.Parse(reader1["TDF"].ToString());
                        ControlVariable.u16MC_TXPW = ushort.Parse(reader1["TXPW"].ToString());
                        ControlVariable.u16SC_TXPW = ushort.Parse(reader1["TXPW"].ToString());
                    }

                    // NODP is loaded from the self row on both controller families.
                    ControlVariable.u16NODP = ushort.Parse(reader1["NODP"].ToString());

                    // As in the mutual pass, device initialisation follows the settings and comes
                    // before the DAC write.
                    Global_Variable.SendCommandResult = CDCProtocol.CDC_Initial(ref UsbHid, TPLProcess.TPLCatagory, true);
                    if (Global_Variable.SendCommandResult == false)
                    {
                        reader1.Close();
                        SQLDB3.CommitTransaction();
                        return Global_Variable.SendCommandResult;
                    }
                    // The self tables supply two DAC pairs per peak. The X pair goes into the _1
                    // fields and the Y pair into the _2 fields.
                    PeakPoint.Peak1_1PDAC = sbyte.Parse(reader1["Peak1_XPDAC"].ToString());
                    PeakPoint.Peak1_1NDAC = sbyte.Parse(reader1["Peak1_XNDAC"].ToString());
                    PeakPoint.Peak1_2PDAC = sbyte.Parse(reader1["Peak1_YPDAC"].ToString());
                    PeakPoint.Peak1_2NDAC = sbyte.Parse(reader1["Peak1_YNDAC"].ToString());
                    PeakPoint.Peak2_1PDAC = sbyte.Parse(reader1["Peak2_XPDAC"].ToString());
                    PeakPoint.Peak2_1NDAC = sbyte.Parse(reader1["Peak2_XNDAC"].ToString());
                    PeakPoint.Peak2_2PDAC = sbyte.Parse(reader1["Peak2_YPDAC"].ToString());
                    PeakPoint.Peak2_2NDAC = sbyte.Parse(reader1["Peak2_YNDAC"].ToString());

                    if ((TPLProcess.TPLCatagory == "IXBENIX2315") || (TPLProcess.TPLCatagory == "IXBENIX2312"))
                    {
                        // IXBENIX2315 and IXBENIX2312 receive the peak Y coordinates unchanged.
                        Global_Variable.SendCommandResult = WriteProtocol.Set_Self_DAC(ref UsbHid);
                    }
                    else
                    {
                        int SavedPeak1Y, SavedPeak2Y;
                        SavedPeak1Y = PeakPoint.Peak1.Y;
                        SavedPeak2Y = PeakPoint.Peak2.Y;
                        // On controllers other than IXBENIX2315 and IXBENIX2312, each peak's Y is mirrored
                        // across the TX range before Set_Self_DAC. With TX_StartCH 0, TX_EndCH 19
                        // and Y 5, the value written is 19 - 0 - 5 = 14.
                        PeakPoint.Peak1.Y = Global_Struct.ParameterBuffer.u16TX_EndCH - Global_Struct.ParameterBuffer.u16TX_StartCH - SavedPeak1Y;
                        PeakPoint.Peak2.Y = Global_Struct.ParameterBuffer.u16TX_EndCH - Global_Struct.ParameterBuffer.u16TX_StartCH - SavedPeak2Y;
                        Global_Variable.SendCommandResult = WriteProtocol.Set_Self_DAC(ref UsbHid);
                        // The saved Y values are restored right after the call, so the mirrored
                        // values are seen only by Set_Self_DAC.
                        PeakPoint.Peak1.Y = SavedPeak1Y;
                        PeakPoint.Peak2.Y = SavedPeak2Y;
                    }
                    // This single check covers the Set_Self_DAC result from both branches above.
                    if (Global_Variable.SendCommandResult == false)
                    {
                        reader1.Close();
                        SQLDB3.CommitTransaction();
                        return Global_Variable.SendCommandResult;
                    }

                    // CheckBusy must succeed before any frame is read, just as in the mutual pass.
                    Global_Variable.SendCommandResult = CDCProtocol.CheckBusy(ref UsbHid);
                    if (Global_Variable.SendCommandResult == false)
                    {
                        reader1.Close();
                        SQLDB3.CommitTransaction();
                        return Global_Variable.SendCommandResult;
                    }

                    string szSQLComand = "";

                    // The frame loop matches the mutual pass, but each frame reads SCXPeakTable
                    // and records raw self data instead.
                    for (int i = 0; i < Global_Struct.ParameterBuffer.u16SNR_FRAME_CNT; i++)
                    {
                        // On a stop, the updates from earlier frames are committed and true is
                        // returned.
                        if (IsUserStopTest == true)
                        {
                            reader1.Close();
                            SQLDB3.CommitTransaction();
                            return Global_Variable.SendCommandResult;
                        }

                        // Number and DataCount select the touched SCX row for this candidate and
                        // frame.
                        szSQLComand = string.Format("SELECT * FROM SCXPeakTable WHERE Number = {0} AND DataCount = {1};", reader1["Number"].ToString(), i);

                        SQLiteDataReader reader2 = SQLDB2.ExecuteSQLCommandWithQuery(szSQLComand);

                        // Frames with no touched row are skipped without a device read.
                        if (true == reader2.Read())
                        {
                            // After Record_SC_RawData succeeds, the untouched self values are read
                            // from gai32SC_XY. In this pass the index is each peak's X.
                            Global_Variable.SendCommandResult = Record_SC_RawData();
                            if (Global_Variable.SendCommandResult == false)
                            {
                                reader2.Close();
                                reader1.Close();
                                SQLDB3.CommitTransaction();
                                return Global_Variable.SendCommandResult;
                            }

                            if ((TPLProcess.TPLCatagory == "IXBENIX2315") || (TPLProcess.TPLCatagory == "IXBENIX2312"))
                            {
                                // On IXBENIX2315 and IXBENIX2312 the self delta is stored as touched minus
                                // untouched. The else branch stores untouched minus touched, so
                                // the two families have opposite signs in Peak1DeltaC and
                                // Peak2DeltaC.
                                szSQLComand = string.Format("UPDATE SCXPeakTable SET Peak1UnTouch = {0}, Peak2UnTouch = {1}, Peak1DeltaC = {2}, Peak2DeltaC = {3} WHERE Number = {4} AND DataCount = {5};",
                                                            Global_Variable.gai32SC_XY[PeakPoint.Peak1.X],
                                                            Global_Variable.gai32SC_XY[PeakPoint.Peak2.X],
                                                            int.Parse(reader2["Peak1Touch"].ToString()) - Global_Variable.gai32SC_XY[PeakPoint.Peak1.X],
                                                            int.Parse(reader2["Peak2Touch"].ToString()) - Global_Variable.gai32SC_XY[PeakPoint.Peak2.X],
                                                            reader1["Number"].ToString(), i);
                                SQLDB3.ExecuteSQLCommandNonQuery(szSQLComand);
                            }
                            else
                            {
                                // With an untouched value of 800 and a Peak1Touch of 950, this
                                // branch stores -150, where the IXBENIX2315/IXBENIX2312 branch
                                // would store 150.
                                szSQLComand = string.Format("UPDATE SCXPeakTable SET Peak1UnTouch = {0}, Peak2UnTouch = {1}, Peak1DeltaC = {2}, Peak2DeltaC = {3} WHERE Number = {4} AND DataCount = {5};",
                                                            Global_Variable.gai32SC_XY[PeakPoint.Peak1.X],
                                                            Global_Variable.gai32SC_XY[PeakPoint.Peak2.X],
                                                            Global_Variable.gai32SC_XY[PeakPoint.Peak1.X] - int.Parse(reader2["Peak1Touch"].ToString()),
                                                            Global_Variable.gai32SC_XY[PeakPoint.Peak2.X] - int.Parse(reader2["Peak2Touch"].ToString()),
                                                            reader1["Number"].ToString(), i);
                                SQLDB3.ExecuteSQLCommandNonQuery(szSQLComand);
                            }
                        }

                        // reader2 is closed after every frame, whether or not it held a row.
                        reader2.Close();
                    }

                    // The bar advances one step only after every frame of this candidate has been
                    // processed.
                    MessageDefine.SendMessage(Global_Variable.gs32pHandle, (int)MessageDefine.WM_User.SetPosProgressBar, InfoProgressBar.Value + 1, 0);
                }
            }

            // On a normal end, reader1 is closed before the commit.
            reader1.Close();

            // One commit covers every SCX update of this pass.
            SQLDB3.CommitTransaction();

            return Global_Variable.SendCommandResult;
        }

        /// <summary>
        /// SCY pass: same flow as the SCX pass over FindMaxTouchSCYTable and SCYPeakTable. The
        /// untouched values are read from gai32SC_XY at an offset past the SCX entries, using each
        /// peak's Y.
        /// </summary>
        private bool Find_Candidate_SCY_DAC_UnTouch()
        {
            // Reset to true so that an empty or stopped pass reports success.
            Global_Variable.SendCommandResult = true;

            // This pass has its own SQLDB3 transaction, committed on every exit path below.
            SQLDB3.BeginTransaction();

            SQLiteDataReader reader1 = SQLDB1.ExecuteSQLCommandWithQuery("SELECT * FROM FindMaxTouchSCYTable;");

            while (true == reader1.Read())
            {
                // Rows without Candidate = 1 are skipped and not counted in progress.
                if (int.Parse(reader1["Candidate"].ToString()) == 1)
                {
                    if (IsUserStopTest == true)
                    {
                        reader1.Close();
                        SQLDB3.CommitTransaction();
                        return Global_Variable.SendCommandResult;
                    }

                    ControlVariable.u16SCY_Gain_RF = ushort.Parse(reader1["GAIN_RF"].ToString());
                    ControlVariable.u16SCY_Gain_RINT = ushort.Parse(reader1["GAIN_RINT"].ToString());

                    if ((TPLProcess.TPLCatagory == "IXBENIX2315") || (TPLProcess.TPLCatagory == "IXBENIX2312"))
                    {
                        // On IXBENIX2315 and IXBENIX2312 the SCY BK_CNT and gains are copied into
                        // the mutual and SCX fields, and TDF and TXPW go only to the self fields.
                        ControlVariable.u16SCY_BK_Cnt = ushort.Parse(reader1["BK_CNT"].ToString());

                        ControlVariable.u16MC_BK_Cnt = ControlVariable.u16SCY_BK_Cnt;
                        ControlVariable.u16SCX_BK_Cnt = ControlVariable.u16SCY_BK_Cnt;
                        ControlVariable.u16MC_Gain_RF = ControlVariable.u16SCY_Gain_RF;
                        ControlVariable.u16SCX_Gain_RF = ControlVariable.u16SCY_Gain_RF;
                        ControlVariable.u16MC_Gain_RINT = ControlVariable.u16SCY_Gain_RINT;
                        ControlVariable.u16SCX_Gain_RINT = ControlVariable.u16SCY_Gain_RINT;

                        ControlVariable.u16SC_TDF = ushort.Parse(reader1["TDF"].ToString());
                        ControlVariable.u16SC_TXPW = ushort.Parse(reader1["TXPW"].ToString());
                    }
                    else
                    {
                        // On other controllers BK_CNT goes only to SCY, while TDF and TXPW fill
                        // both the mutual and the self fields.
                        ControlVariable.u16SCY_BK_Cnt = ushort.Parse(reader1["BK_CNT"].ToString());
                        ControlVariable.u16MC_TDF_TDB = ushort.Parse(reader1["TDF"].ToString());
                        ControlVariable.u16SC_TDF = ushort.Parse(reader1["TDF"].ToString());
                        ControlVariable.u16MC_TXPW = ushort.Parse(reader1["TXPW"].ToString());
                        ControlVariable.u16SC_TXPW = ushort.Parse(reader1["TXPW"].ToString());
                    }

                    // NODP is taken from the SCY row on both families.
                    ControlVariable.u16NODP = ushort.Parse(reader1["NODP"].ToString());

                    // Initialisation runs after all ControlVariable fields are set and before
                    // Set_Self_DAC.
                    Global_Variable.SendCommandResult = CDCProtocol.CDC_Initial(ref UsbHid, TPLProcess.TPLCatagory, true);
                    if (Global_Variable.SendCommandResult == false)
                    {
                        reader1.Close();
                        SQLDB3.CommitTransaction();
                        return Global_Variable.SendCommandResult;
                    }
                    // The same X-to-_1 and Y-to-_2 DAC mapping as in the SCX pass, limited to the
                    // sbyte range.
                    PeakPoint.Peak1_1PDAC = sbyte.Parse(reader1["Peak1_XPDAC"].ToString());
                    PeakPoint.Peak1_1NDAC = sbyte.Parse(reader1["Peak1_XNDAC"].ToString());
                    PeakPoint.Peak1_2PDAC = sbyte.Parse(reader1["Peak1_YPDAC"].ToString());
                    PeakPoint.Peak1_2NDAC = sbyte.Parse(reader1["Peak1_YNDAC"].ToString());
                    PeakPoint.Peak2_1PDAC = sbyte.Parse(reader1["Peak2_XPDAC"].ToString());
                    PeakPoint.Peak2_1NDAC = sbyte.Parse(reader1["Peak2_XNDAC"].ToString());
                    PeakPoint.Peak2_2PDAC = sbyte.Parse(reader1["Peak2_YPDAC"].ToString());
                    PeakPoint.Peak2_2NDAC = sbyte.Parse(reader1["Peak2_YNDAC"].ToString());

                    // IXBENIX2315 and IXBENIX2312 receive the peak Y values unchanged.
                    if ((TPLProcess.TPLCatagory == "IXBENIX2315") || (TPLProcess.TPLCatagory == "IXBENIX2312"))
                    {
                        Global_Variable.SendCommandResult = WriteProtocol.Set_Self_DAC(ref UsbHid);
                    }
                    else
                    {
                        int SavedPeak1Y, SavedPeak2Y;
                        SavedPeak1Y = PeakPoint.Peak1.Y;
                        SavedPeak2Y = PeakPoint.Peak2.Y;
                        // The Y values are mirrored across the TX range exactly as in the SCX
                        // pass. They are restored right after Set_Self_DAC, before the frame loop,
                        // whose gai32SC_XY index uses the restored Y.
                        PeakPoint.Peak1.Y = Global_Struct.ParameterBuffer.u16TX_EndCH - Global_Struct.ParameterBuffer.u16TX_StartCH - SavedPeak1Y;
                        PeakPoint.Peak2.Y = Global_Struct.ParameterBuffer.u16TX_EndCH - Global_Struct.ParameterBuffer.u16TX_StartCH - SavedPeak2Y;
                        Global_Variable.SendCommandResult = WriteProtocol.Set_Self_DAC(ref UsbHid);
                        PeakPoint.Peak1.Y = SavedPeak1Y;
                        PeakPoint.Peak2.Y = SavedPeak2Y;
                    }
                    // This check covers Set_Self_DAC from both branches.
                    if (Global_Variable.SendCommandResult == false)
                    {
                        reader1.Close();
                        SQLDB3.CommitTransaction();
                        return Global_Variable.SendCommandResult;
                    }

                    // The busy check must pass before any SCY frame is read.
                    Global_Variable.SendCommandResult = CDCProtocol.CheckBusy(ref UsbHid);
                    if (Global_Variable.SendCommandResult == false)
                    {
                        reader1.Close();
                        SQLDB3.CommitTransaction();
                        return Global_Variable.SendCommandResult;
                    }

                    string szSQLComand = "";

                    // The frame loop matches the SCX pass, but looks up rows in SCYPeakTable.
                    for (int i = 0; i < Global_Struct.ParameterBuffer.u16SNR_FRAME_CNT; i++)
                    {
                        // On a stop, updates made so far are committed and true is returned.
                        if (IsUserStopTest == true)
                        {
                            reader1.Close();
                            SQLDB3.CommitTransaction();
                            return Global_Variable.SendCommandResult;
                        }

                        // Number and DataCount select the touched SCY row for this candidate and
                        // frame.
                        szSQLComand = string.Format("SELECT * FROM SCYPeakTable WHERE Number = {0} AND DataCount = {1};", reader1["Number"].ToString(), i);

                        SQLiteDataReader reader2 = SQLDB2.ExecuteSQLCommandWithQuery(szSQLComand);

                        // A frame with no touched row gets no device read and no update.
                        if (true == reader2.Read())
                        {
                            // The untouched values are read from gai32SC_XY after
                            // Record_SC_RawData succeeds; a failure closes both readers and
                            // commits.
                            Global_Variable.SendCommandResult = Record_SC_RawData();
                            if (Global_Variable.SendCommandResult == false)
                            {
                                reader2.Close();
                                reader1.Close();
                                SQLDB3.CommitTransaction();
                                return Global_Variable.SendCommandResult;
                            }

                            // The Y values are read at RX_EndCH - RX_StartCH + 1 + Y, which places
                            // SCY entries after the SCX entries. With RX channels 0 to 29 there
                            // are 30 SCX entries, so a Y of 5 reads index 35.
                            if ((TPLProcess.TPLCatagory == "IXBENIX2315") || (TPLProcess.TPLCatagory == "IXBENIX2312"))
                            {
                                // The sign convention matches the SCX pass: touched minus
                                // untouched on IXBENIX2315 and IXBENIX2312, untouched minus touched on
                                // other controllers.
                                szSQLComand = string.Format("UPDATE SCYPeakTable SET Peak1UnTouch = {0}, Peak2UnTouch = {1}, Peak1DeltaC = {2}, Peak2DeltaC = {3} WHERE Number = {4} AND DataCount = {5};",
                                                            Global_Variable.gai32SC_XY[Global_Struct.ParameterBuffer.u16RX_EndCH - Global_Struct.ParameterBuffer.u16RX_StartCH + 1 + PeakPoint.Peak1.Y],
                                                            Global_Variable.gai32SC_XY[Global_Struct.ParameterBuffer.u16RX_EndCH - Global_Struct.ParameterBuffer.u16RX_StartCH + 1 + PeakPoint.Peak2.Y],
                                                            int.Parse(reader2["Peak1Touch"].ToString()) - Global_Variable.gai32SC_XY[Global_Struct.ParameterBuffer.u16RX_EndCH - Global_Struct.ParameterBuffer.u16RX_StartCH + 1 + PeakPoint.Peak1.Y],
                                                            int.Parse(reader2["Peak2Touch"].ToString()) - Global_Variable.gai32SC_XY[Global_Struct.ParameterBuffer.u16RX_EndCH - Global_Struct.ParameterBuffer.u16RX_StartCH + 1 + PeakPoint.Peak2.Y],
                                                            reader1["Number"].ToString(), i);
                            }
                            else
                            {
                                szSQLComand = string.Format("UPDATE SCYPeakTable SET Peak1UnTouch = {0}, Peak2UnTouch = {1}, Peak1DeltaC = {2}, Peak2DeltaC = {3} WHERE Number = {4} AND DataCount = {5};",
                                                            Global_Variable.gai32SC_XY[Global_Struct.ParameterBuffer.u16RX_EndCH - Global_Struct.ParameterBuffer.u16RX_StartCH + 1 + PeakPoint.Peak1.Y],
                                                            Global_Variable.gai32SC_XY[Global_Struct.ParameterBuffer.u16RX_EndCH - Global_Struct.ParameterBuffer.u16RX_StartCH + 1 + PeakPoint.Peak2.Y],
                                                            Global_Variable.gai32SC_XY[Global_Struct.ParameterBuffer.u16RX_EndCH - Global_Struct.ParameterBuffer.u16RX_StartCH + 1 + PeakPoint.Peak1.Y] - int.Parse(reader2["Peak1Touch"].ToString()),
                                                            Global_Variable.gai32SC_XY[Global_Struct.ParameterBuffer.u16RX_EndCH - Global_Struct.ParameterBuffer.u16RX_StartCH + 1 + PeakPoint.Peak2.Y] - int.Parse(reader2["Peak2Touch"].ToString()),
                                                            reader1["Number"].ToString(), i);
                            }

                            // Unlike the SCX pass, both branches only build the text, and the
                            // UPDATE runs once here.
                            SQLDB3.ExecuteSQLCommandNonQuery(szSQLComand);
                        }

                        // reader2 is closed after every frame.
                        reader2.Close();
                    }

                    // The bar advances one step per completed SCY candidate.
                    MessageDefine.SendMessage(Global_Variable.gs32pHandle, (int)MessageDefine.WM_User.SetPosProgressBar, InfoProgressBar.Value + 1, 0);
                }
            }

            // On a normal end, reader1 is closed before the single commit.
            reader1.Close();

            // This commit covers every SCY update of the pass.
            SQLDB3.CommitTransaction();

            // True here unless a failure path has already returned false.
            return Global_Variable.SendCommandResult;
        }
    }
}
