/*
 * Runs auto-tuning as two cooperating state machines over shared form state. AI_Core advances
 * genumAICoreStatus, posts prompts from gai32AICoreNotification, and maps each step state by name
 * onto genumAIProcessStatus and gus16RecordStatus. AI_Process then runs that step against the
 * panel and returns false when a command fails. The Find_Candidate_*_DAC_Touch sweeps walk gain
 * rank, BK count and TDF or pulse width downward, read positive and negative DAC frames at the two
 * peaks, and log each setting and the candidates' touched samples through SQLDB1. INITIAL drops
 * the six sweep tables, and the end states close all five databases.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Global;

namespace SOP
{
    public partial class FormMain : Form
    {
        #region Tuning state machine
        /// <summary>
        /// 1029 WParam sent when each core state starts, by enumAICoreState value: the prompt of a
        /// notify state (it blocks until the operator answers) or the picture of a step; 0 sends
        /// nothing.
        /// </summary>
        private static readonly int[] gai32AICoreNotification = { 0, 2, 0, 6, 3, 4, 7, 4, 5, 6, 7, 0, 0, 11, 0, 10 };

        /// <summary>
        /// One call per loop of ThreadFunc_StartTest. A notify state shows its prompt and moves on.
        /// A step state not yet run hands its step to AI_Process (status 1) and is marked in
        /// AICoreState; once run, the core moves to the next state (status 2). A step that clears
        /// its mark (AI_Process_Find_Minimum_Touch) runs again. The end states stop the reader and free the buttons.
        /// </summary>
        private void AI_Core()
        {
            // As in ScanCh_AICore, a stop replaces any state before USER_STOP. The end state then
            // runs with its own table entry.
            if (IsUserStopTest && genumAICoreStatus < enumAICoreState.USER_STOP)
            {
                genumAICoreStatus = enumAICoreState.USER_STOP;
            }

            // The table is indexed by the state's value, so every enumAICoreState value reaching
            // this line needs one of its 16 entries, or the index throws. Zero entries send
            // nothing.
            int i32Notification = gai32AICoreNotification[(int)genumAICoreStatus];
            switch (genumAICoreStatus)
            {
                case enumAICoreState.FIND_PEAK_REMOVE_ANY_TOUCH_NOTIFY:
                case enumAICoreState.FIND_PEAK_TOUCH_NOTIFY:
                case enumAICoreState.SWEEP_PARAMETER_REMOVE_ANY_TOUCH_NOTIFY:
                    {
                        MessageDefine.SendMessage(Global_Variable.gs32pHandle, MessageDefine.WM_SHOWINSTRUCTION, i32Notification, 0);
                        // The next state is reached by enum value, so the state that follows each
                        // prompt must be declared right after its notify state. No mark in
                        // AICoreState is set for notify states.
                        genumAICoreStatus++;
                        gus16RecordStatus = RecordStatus.RECORD_SUSPENDING;
                        break;
                    }
                case enumAICoreState.USER_STOP:
                case enumAICoreState.FINISH:
                case enumAICoreState.ERROR:
                    {
                        // Each end state sends its own table entry if it is non-zero, so FINISH,
                        // USER_STOP and ERROR can show different pictures.
                        if (i32Notification != 0)
                        {
                            MessageDefine.SendMessage(Global_Variable.gs32pHandle, MessageDefine.WM_SHOWINSTRUCTION, i32Notification, 0);
                        }
                        // Same teardown as ScanCh_AICore, plus closing the five databases that
                        // AI_Process INITIAL opened.
                        Thread_Setting(ThreadStatus.THREAD_ABORT, ref thdUsbRead, ThreadFunc_UsbRead);
                        CDCProtocol.CDC_Finish(ref UsbHid);
                        SQLDB1.CloseDataBase();
                        SQLDB2.CloseDataBase();
                        SQLDB3.CloseDataBase();
                        SQLDB4.CloseDataBase();
                        SQLDB5.CloseDataBase();
                        gus16RecordStatus = RecordStatus.RECORD_FINISH;
                        IsStopTest = true;
                        // Only a finished run reveals the diagram. Invoke runs the control updates
                        // on the thread that owns the form.
                        if (genumAICoreStatus == enumAICoreState.FINISH)
                        {
                            // The diagram tab, detached by the constructor, shows the run.
                            this.Invoke(new MethodInvoker(delegate ()
                            {
                                // Re-attaching the page makes the diagram tab exist in the control
                                // again before it is selected.
                                DiagramOptimum.Parent = tabControlMain;
                                TabControl_Set_SelectIndex(enumTabControlState.Diagram);
                                textBox1.Text = AppDomain.CurrentDomain.BaseDirectory + "TuningData.db";
                                radioOptimumPeak1.Checked = true;
                                radioOptimumMC.Checked = true;
                                // Setting Checked in code does not raise Click, so the handler is
                                // called directly to draw the MC, Peak1 view.
                                radioOptimum_Click(radioOptimumMC, EventArgs.Empty);
                            }));
                        }
                        // Message 1026 is sent last, after teardown and any diagram update.
                        MessageDefine.SendMessage(Global_Variable.gs32pHandle, 1026, 0, 0);
                        break;
                    }
                default:
                    {
                        if (!AICoreState[(int)genumAICoreStatus])
                        {
                            AICoreState[(int)genumAICoreStatus] = true;
                            if (i32Notification != 0)
                            {
                                MessageDefine.SendMessage(Global_Variable.gs32pHandle, MessageDefine.WM_SHOWINSTRUCTION, i32Notification, 0);
                            }
                            // The two enums are mapped by name; the peak-node and settle steps are
                            // the process's CHECK_PEAK and NOTOUCH (the untouched data is judged).
                            string strProcess = genumAICoreStatus.ToString();
                            if (genumAICoreStatus == enumAICoreState.FIND_PEAK_NODES)
                            {
                                strProcess = enumAIProcessState.CHECK_PEAK.ToString();
                            }
                            else if (genumAICoreStatus == enumAICoreState.FIND_SETTLE_TDF)
                            {
                                strProcess = enumAIProcessState.NOTOUCH.ToString();
                            }
                            // Enum.Parse throws if enumAIProcessState has no member of that name.
                            // A core state added to the default branch needs a process state of
                            // the same name, or an entry in the remap above.
                            genumAIProcessStatus = (enumAIProcessState)Enum.Parse(typeof(enumAIProcessState), strProcess);
                            gus16RecordStatus = RecordStatus.RECORD_GETDATA;
                        }
                        else
                        {
                            // Advance by enum value; SET_INITIAL goes to FINISH rather than to the
                            // next value.
                            genumAICoreStatus = (genumAICoreStatus == enumAICoreState.SET_INITIAL) ? enumAICoreState.FINISH : genumAICoreStatus + 1;
                            gus16RecordStatus = RecordStatus.RECORD_SUSPENDING;
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Runs the step of genumAIProcessStatus; false when a command to the panel failed.
        /// </summary>
        private bool AI_Process()
        {
            // re stays true for INITIAL and NOTOUCH, which report no failure.
            bool re = true;
            switch (genumAIProcessStatus)
            {
                case enumAIProcessState.INITIAL:
                    {
                        // The run's tables start empty in TuningData.db; each sweep creates its own.
                        ControlVariable.Clear();
                        Global_Struct.SugesstionParameter.Clear();
                        // All five databases are opened, but only SQLDB1 drops tables here. DROP
                        // ... IF EXISTS lets a first run on a fresh file succeed.
                        SQLDB1.OpenDataBase();
                        SQLDB2.OpenDataBase();
                        SQLDB3.OpenDataBase();
                        SQLDB4.OpenDataBase();
                        SQLDB5.OpenDataBase();
                        // These six names are exactly the tables the mutual, SCX and SCY touch
                        // sweeps create without IF NOT EXISTS, so each sweep depends on this drop.
                        foreach (string strTable in new[] { "FindMaxTouchMutualTable", "MutualPeakTable", "FindMaxTouchSCXTable", "SCXPeakTable", "FindMaxTouchSCYTable", "SCYPeakTable" })
                        {
                            SQLDB1.ExecuteSQLCommandNonQuery("DROP TABLE IF EXISTS " + strTable + ";");
                        }
                        MessageDefine.SendMessage(Global_Variable.gs32pHandle, 1026, 0, 0);
                        break;
                    }
                case enumAIProcessState.GET_INFORMATION_AND_SET_PARAMETER:
                    {
                        // Called with false here and with true by the channel scan's
                        // GET_IC_INFORMATION step.
                        re = Device_Initial(false);
                        if (!re)
                        {
                            return re;
                        }
                        AI_Process_GetInformation_SetMaxTDF();
                        Parameters_Set_Global();
                        // The step's result is taken from SendCommandResult as it stands after
                        // Parameters_Set_Global.
                        re = Global_Variable.SendCommandResult;
                        break;
                    }
                case enumAIProcessState.FIND_PEAK_LOCATION_GET_BACKGROUND:
                    {
                        re = AI_Process_Find_Peak_Get_RawData(false);
                        break;
                    }
                case enumAIProcessState.FIND_PEAK_LOCATION_GET_TOUCH_DATA:
                    {
                        re = AI_Process_Find_Peak_Get_RawData(true);
                        break;
                    }
                case enumAIProcessState.CHECK_PEAK:
                    {
                        // A failure shows an error box and returns false, as a failed command
                        // does.
                        re = Find_Peak_Nodes();
                        if (!re)
                        {
                            ShowMessage("Can not find two touched peaks.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        break;
                    }
                case enumAIProcessState.START_SWEEP_TOUCH_PARAMETER:
                    {
                        re = AI_Process_Sweep_Touch_Data();
                        break;
                    }
                case enumAIProcessState.START_SWEEP_UNTOUCH_PARAMETER:
                    {
                        re = AI_Process_Sweep_UnTouch_Data();
                        break;
                    }
                case enumAIProcessState.NOTOUCH:
                    {
                        // The mutual settle TDF is always searched; the SCX and SCY ones only when
                        // the IC supports self sensing.
                        Find_Mutual_Settle_TDF();
                        if (Global_Variable.gbolSelf_Support)
                        {
                            Find_SCX_Settle_TDF();
                            Find_SCY_Settle_TDF();
                        }
                        break;
                    }
                case enumAIProcessState.FIND_MINIMUM_TOUCH:
                    {
                        re = AI_Process_Find_Minimum_Touch();
                        break;
                    }
                case enumAIProcessState.SET_INITIAL:
                    {
                        re = AI_Process_SetInitial();
                        break;
                    }
            }
            return re;
        }

        /// <summary>
        /// The sweep's last loop runs over TDF on IXBENIX2510/2511 (pulse width follows it) and over
        /// pulse width on the others (TDF stays QSH_TDB), from End down to Start.
        /// </summary>
        private bool AI_Sweep_Range(bool IsMutual, out int Start, out int End, out int Step)
        {
            // The controller is picked by an exact, case-sensitive match on the template category
            // string.
            bool bolTDF = TPLProcess.TPLCatagory == "IXBENIX2510" || TPLProcess.TPLCatagory == "IXBENIX2511";
            Start = bolTDF ? Global_Struct.ParameterBuffer.u16TDF_TDB_Start : (IsMutual ? Global_Struct.ParameterBuffer.u16MC_TXPW_Start : Global_Struct.ParameterBuffer.u16SC_TXPW_Start);
            End = bolTDF ? Global_Struct.ParameterBuffer.u16TDF_TDB_End : (IsMutual ? Global_Struct.ParameterBuffer.u16MC_TXPW_End : Global_Struct.ParameterBuffer.u16SC_TXPW_End);
            Step = bolTDF ? Global_Struct.ParameterBuffer.u16TDF_TDB_Step : Global_Struct.ParameterBuffer.u16TXPW_STEP;
            // The returned flag tells AI_Sweep_Level whether Level is a TDF or a pulse width, so
            // both must come from the same call. Example: on IXBENIX2511 mutual and self both use
            // the TDF_TDB start, end and step.
            return bolTDF;
        }

        /// <summary>
        /// Sets the TDF, pulse widths and pulse number (from the scan time) of one sweep level. An
        /// unbounded scan time (an empty report rate) takes the largest pulse number, NODP_MAX.
        /// </summary>
        private void AI_Sweep_Level(bool IsTDF, int Level)
        {
            // In TDF mode the pulse width is derived from Level; otherwise Level is the pulse
            // width and TDF is held at u16TDB. Mutual and self always receive the same pair.
            ushort u16TDF = (ushort)(IsTDF ? Level : Global_Struct.ParameterBuffer.u16TDB);
            ushort u16TXPW = (ushort)(IsTDF ? Global_Function.TXPW(TPLProcess.TPLCatagory, Level) : Level);
            ControlVariable.u16MC_TDF_TDB = u16TDF;
            ControlVariable.u16SC_TDF = u16TDF;
            ControlVariable.u16MC_TXPW = u16TXPW;
            ControlVariable.u16SC_TXPW = u16TXPW;
            // NODP is computed from the pulse width just chosen and the drive channel count.
            ControlVariable.u16NODP = double.IsPositiveInfinity(Global_Struct.ParameterBuffer.dScanTime) ? Global_Struct.ParameterBuffer.u16NODP_Max : (ushort)Global_Function.NODP(TPLProcess.TPLCatagory, Global_Struct.ParameterBuffer.dScanTime, _SYS_OTHERS.gu8Drive_Ch_NUM, u16TXPW);
        }

        /// <summary>
        /// Touch twin of Find_Candidate_Mutual_DAC_UnTouch: with the rods on the panel, sweeps gain
        /// rank, BK count and TDF or pulse width; a setting whose peak DACs (a 2 x 2 block of nodes
        /// from each peak) all stay within DAC_TH is a candidate, and its touched peaks are kept
        /// for SNR_FRAME_CNT frames.
        /// </summary>
        private bool Find_Candidate_Mutual_DAC_Touch()
        {
            // Starts true, so a stop before the first read returns success.
            Global_Variable.SendCommandResult = true;
            // Builds the 16 DAC column names: x 0..7 is Peak1 and 8..15 is Peak2, x % 8 / 2 + 1 is
            // the node 1..4, and even x is P while odd x is N. Example: x = 11 gives Peak2_2NDAC.
            string strDACColumns = string.Join(", ", Enumerable.Range(0, 16).Select(x => string.Format("Peak{0}_{1}{2}DAC", x / 8 + 1, x % 8 / 2 + 1, (x % 2 == 0) ? "P" : "N")));
            // Replace turns each comma into a type suffix, and the last column takes INTEGER from
            // the closing literal. CREATE has no IF NOT EXISTS, so it relies on INITIAL having
            // dropped the table.
            SQLDB1.ExecuteSQLCommandNonQuery("CREATE TABLE FindMaxTouchMutualTable (Number INTEGER PRIMARY KEY, GAIN_RANK INTEGER, GAIN_RF INTEGER, GAIN_RINT INTEGER, BK_CNT INTEGER, TDF INTEGER, TXPW INTEGER, NODP INTEGER, Candidate INTEGER, FarMinusNear REAL DEFAULT 0, SNR REAL DEFAULT 0, DeltaC75 REAL DEFAULT 0, MinimumTouch INTEGER DEFAULT 0, "
                                             + strDACColumns.Replace(",", " INTEGER,") + " INTEGER);");
            SQLDB1.ExecuteSQLCommandNonQuery("CREATE TABLE MutualPeakTable (Number INTEGER, DataCount INTEGER, Peak1Touch INTEGER, Peak2Touch INTEGER, Peak1UnTouch INTEGER DEFAULT 0, Peak2UnTouch INTEGER DEFAULT 0, Peak1DeltaC INTEGER DEFAULT 0, Peak2DeltaC INTEGER DEFAULT 0);");

            // Each peak's DAC block starts at the peak, moved in so that it lies on the panel.
            PeakPoint.Peak1DACStart = new System.Drawing.Point(Math.Min(PeakPoint.Peak1.X, _SYS_OTHERS.gu8Sense_Ch_NUM - 2), Math.Min(PeakPoint.Peak1.Y, _SYS_OTHERS.gu8Drive_Ch_NUM - 2));
            // The same clamp applies to both peaks. Example: with 20 sense channels and Peak1.X =
            // 19, the block starts at X 18 and covers X 18 and 19.
            PeakPoint.Peak2DACStart = new System.Drawing.Point(Math.Min(PeakPoint.Peak2.X, _SYS_OTHERS.gu8Sense_Ch_NUM - 2), Math.Min(PeakPoint.Peak2.Y, _SYS_OTHERS.gu8Drive_Ch_NUM - 2));

            // i32Number counts settings from 1 in sweep order and is the key that links both
            // tables.
            int i32Number = 0, i32Start, i32End, i32Step;
            ushort u16Gain_RF = 0, u16Gain_RINT = 0;
            // One transaction covers the whole sweep. Every return path commits first, so rows
            // written before a stop or failure are kept.
            SQLDB1.BeginTransaction();
            // All three loops run downward: highest gain rank, then highest BK count, then highest
            // level. A range whose end is below its start skips that loop.
            for (int i32Rank = Global_Struct.ParameterBuffer.u16MC_GAIN_RANK_END; i32Rank >= Global_Struct.ParameterBuffer.u16MC_GAIN_RANK_START; i32Rank--)
            {
                Global_Function.GetActualGainValue(i32Rank, ref u16Gain_RF, ref u16Gain_RINT);
                for (int i32BK = Global_Struct.ParameterBuffer.u16MC_BK_CNT_End; i32BK >= Global_Struct.ParameterBuffer.u16MC_BK_CNT_Start; i32BK--)
                {
                    bool bolTDF = AI_Sweep_Range(true, out i32Start, out i32End, out i32Step);
                    // Example: start 10, end 30, step 5 visits 30, 25, 20, 15, 10. With end 32 it
                    // visits 32, 27, 22, 17, 12, and Start itself is not reached.
                    for (int i32Level = i32End; i32Level >= i32Start; i32Level -= i32Step)
                    {
                        // The stop check comes before any panel command, so a stop ends the sweep
                        // between settings with SendCommandResult unchanged.
                        if (IsUserStopTest)
                        {
                            SQLDB1.CommitTransaction();
                            return Global_Variable.SendCommandResult;
                        }
                        i32Number++;
                        AI_Sweep_Level(bolTDF, i32Level);
                        ControlVariable.u16MC_Gain_RF = u16Gain_RF;
                        ControlVariable.u16MC_Gain_RINT = u16Gain_RINT;
                        // The BK count is set for mutual only, unless the controller check below
                        // copies it to self.
                        ControlVariable.u16MC_BK_Cnt = (ushort)i32BK;
                        if ((TPLProcess.TPLCatagory == "IXBENIX2315") || (TPLProcess.TPLCatagory == "IXBENIX2312"))
                        {
                            // One BK count and gain serve mutual and self on these controllers.
                            ControlVariable.u16SCX_BK_Cnt = ControlVariable.u16SCY_BK_Cnt = ControlVariable.u16MC_BK_Cnt;
                            ControlVariable.u16SCX_Gain_RF = ControlVariable.u16SCY_Gain_RF = u16Gain_RF;
                            ControlVariable.u16SCX_Gain_RINT = ControlVariable.u16SCY_Gain_RINT = u16Gain_RINT;
                        }

                        // The frames are read with the control variables just set. A read failure
                        // commits and returns false at once, without logging this setting.
                        Global_Variable.SendCommandResult = AI_Get_DAC_Frames(true);
                        if (!Global_Variable.SendCommandResult)
                        {
                            SQLDB1.CommitTransaction();
                            return Global_Variable.SendCommandResult;
                        }

                        // Peak p, node k (1..4 over the 2 x 2 block), positive then negative DAC.
                        object[] aobjDAC = Enumerable.Range(0, 16).Select(x =>
                        {
                            System.Drawing.Point ptStart = (x < 8) ? PeakPoint.Peak1DACStart : PeakPoint.Peak2DACStart;
                            int i32Node = x % 8 / 2;
                            sbyte[,] as8DAC = (x % 2 == 0) ? Global_Variable.gas8MC_DAC_P : Global_Variable.gas8MC_DAC_N;
                            // Node k lies at row start.Y + k / 2 and column start.X + k % 2, so
                            // nodes 1 and 2 share a drive row. Example: x = 5 is Peak1 node 3
                            // negative, at (Y + 1, X).
                            return (object)(int)as8DAC[ptStart.Y + i32Node / 2, ptStart.X + i32Node % 2];
                        }).ToArray();
                        // A setting is a candidate only when all 16 DACs have magnitude at most
                        // DAC_THRESHOLD. A rejected setting is still logged with Candidate 0.
                        int i32Candidate = aobjDAC.All(x => Math.Abs((int)x) <= Criterion.DAC_THRESHOLD) ? 1 : 0;

                        // 25 parameters: nine setting values, then the 16 DACs in column order,
                        // matching @p0 to @p24.
                        SQLDB1.ExecuteSQLCommandNonQuery("INSERT INTO FindMaxTouchMutualTable (Number, GAIN_RANK, GAIN_RF, GAIN_RINT, BK_CNT, TDF, TXPW, NODP, Candidate, " + strDACColumns + ") VALUES ("
                                                         + string.Join(", ", Enumerable.Range(0, 25).Select(x => "@p" + x)) + ");",
                                                         new object[] { i32Number, i32Rank, u16Gain_RF, u16Gain_RINT, i32BK, ControlVariable.u16MC_TDF_TDB, ControlVariable.u16MC_TXPW, ControlVariable.u16NODP, i32Candidate }.Concat(aobjDAC).ToArray());

                        if (i32Candidate == 1)
                        {
                            // The candidate's DACs are loaded into PeakPoint before Set_Mutual_DAC
                            // and the busy check run.
                            PeakPoint.Peak1_1PDAC = (sbyte)(int)aobjDAC[0];
                            PeakPoint.Peak1_1NDAC = (sbyte)(int)aobjDAC[1];
                            PeakPoint.Peak1_2PDAC = (sbyte)(int)aobjDAC[2];
                            PeakPoint.Peak1_2NDAC = (sbyte)(int)aobjDAC[3];
                            PeakPoint.Peak1_3PDAC = (sbyte)(int)aobjDAC[4];
                            PeakPoint.Peak1_3NDAC = (sbyte)(int)aobjDAC[5];
                            PeakPoint.Peak1_4PDAC = (sbyte)(int)aobjDAC[6];
                            PeakPoint.Peak1_4NDAC = (sbyte)(int)aobjDAC[7];
                            PeakPoint.Peak2_1PDAC = (sbyte)(int)aobjDAC[8];
                            PeakPoint.Peak2_1NDAC = (sbyte)(int)aobjDAC[9];
                            PeakPoint.Peak2_2PDAC = (sbyte)(int)aobjDAC[10];
                            PeakPoint.Peak2_2NDAC = (sbyte)(int)aobjDAC[11];
                            PeakPoint.Peak2_3PDAC = (sbyte)(int)aobjDAC[12];
                            PeakPoint.Peak2_3NDAC = (sbyte)(int)aobjDAC[13];
                            PeakPoint.Peak2_4PDAC = (sbyte)(int)aobjDAC[14];
                            PeakPoint.Peak2_4NDAC = (sbyte)(int)aobjDAC[15];
                            Global_Variable.SendCommandResult = WriteProtocol.Set_Mutual_DAC(ref UsbHid) && CDCProtocol.CheckBusy(ref UsbHid);
                            // Collects up to SNR_FRAME_CNT touched samples, with DataCount the
                            // frame index from 0. The loop ends early on a failed read or a stop
                            // request. Each row stores gai32PeakRaw[0] and [1].
                            for (int i = 0; Global_Variable.SendCommandResult && i < Global_Struct.ParameterBuffer.u16SNR_FRAME_CNT && !IsUserStopTest; i++)
                            {
                                Global_Variable.SendCommandResult = CDCProtocol.Get_FarNear_Node(ref UsbHid);
                                SQLDB1.ExecuteSQLCommandNonQuery("INSERT INTO MutualPeakTable (Number, DataCount, Peak1Touch, Peak2Touch) VALUES (@p0, @p1, @p2, @p3);",
                                                                 i32Number, i, Global_Variable.gai32PeakRaw[0], Global_Variable.gai32PeakRaw[1]);
                            }
                            // A stop inside the sample loop does not return here; the check at the
                            // top of the next setting catches it.
                            if (!Global_Variable.SendCommandResult)
                            {
                                SQLDB1.CommitTransaction();
                                return Global_Variable.SendCommandResult;
                            }
                        }
                        // Progress rises by one per logged setting, candidate or not, based on the
                        // bar's current value.
                        MessageDefine.SendMessage(Global_Variable.gs32pHandle, (int)MessageDefine.WM_User.SetPosProgressBar, InfoProgressBar.Value + 1, 0);
                    }
                }
            }
            SQLDB1.CommitTransaction();
            return Global_Variable.SendCommandResult;
        }

        /// <summary>
        /// Sends the control variables (CDC_Initial), then reads the positive and the negative
        /// mutual or self DAC frame.
        /// </summary>
        private bool AI_Get_DAC_Frames(bool IsMutual)
        {
            // Once re is false, both frame reads are skipped, so a failed CDC_Initial returns
            // false without reading.
            bool re = CDCProtocol.CDC_Initial(ref UsbHid, TPLProcess.TPLCatagory, true);
            // The positive frame is read first, then the negative; PID 3 picks the I2C reader, as
            // in ScanCh_Get_Open_Frame.
            foreach (byte u8Mode in IsMutual ? new[] { DalnoLix.TP_Data_State.MC_PDAC, DalnoLix.TP_Data_State.MC_NDAC } : new[] { DalnoLix.TP_Data_State.SC_PDAC, DalnoLix.TP_Data_State.SC_NDAC })
            {
                if (re && IsMutual)
                {
                    re = (Global_Variable.gs16UsbDevicePID == 3) ? CDCProtocol.Get_One_Frame_MC_DAC_I2C(ref UsbHid, u8Mode) : CDCProtocol.Get_One_Frame_MC_DAC_USB(ref UsbHid, u8Mode);
                }
                else if (re)
                {
                    re = (Global_Variable.gs16UsbDevicePID == 3) ? CDCProtocol.Get_One_Frame_SC_DAC_I2C(ref UsbHid, u8Mode) : CDCProtocol.Get_One_Frame_SC_DAC_USB(ref UsbHid, u8Mode);
                }
            }
            return re;
        }

        private bool Find_Candidate_SCX_DAC_Touch()
        {
            return Find_Candidate_Self_DAC_Touch("SCX");
        }

        /// <summary>
        /// The SCY pass runs the same sweep on the drive axis and writes FindMaxTouchSCYTable and
        /// SCYPeakTable.
        /// </summary>
        private bool Find_Candidate_SCY_DAC_Touch()
        {
            return Find_Candidate_Self_DAC_Touch("SCY");
        }

        /// <summary>
        /// Touch twin of Find_Candidate_SCX/SCY_DAC_UnTouch, as the mutual sweep: the self DACs at
        /// each peak's X (sense) and Y (drive) channel decide the candidate, and the self raw data
        /// at the peak gives the touched samples.
        /// </summary>
        private bool Find_Candidate_Self_DAC_Touch(string Axis)
        {
            Global_Variable.SendCommandResult = true;
            // Axis also forms the table names, so only SCX and SCY match tables that INITIAL
            // drops.
            bool bolX = (Axis == "SCX");
            string strDACColumns = "Peak1_XPDAC, Peak1_XNDAC, Peak1_YPDAC, Peak1_YNDAC, Peak2_XPDAC, Peak2_XNDAC, Peak2_YPDAC, Peak2_YNDAC";
            SQLDB1.ExecuteSQLCommandNonQuery("CREATE TABLE FindMaxTouch" + Axis + "Table (Number INTEGER PRIMARY KEY, GAIN_RANK INTEGER, GAIN_RF INTEGER, GAIN_RINT INTEGER, BK_CNT INTEGER, TDF INTEGER, TXPW INTEGER, NODP INTEGER, Candidate INTEGER, FarMinusNear REAL DEFAULT 0, SNR REAL DEFAULT 0, DeltaC75 REAL DEFAULT 0, MinimumTouch INTEGER DEFAULT 0, "
                                             + strDACColumns.Replace(",", " INTEGER,") + " INTEGER);");
            SQLDB1.ExecuteSQLCommandNonQuery("CREATE TABLE " + Axis + "PeakTable (Number INTEGER, DataCount INTEGER, Peak1Touch INTEGER, Peak2Touch INTEGER, Peak1UnTouch INTEGER DEFAULT 0, Peak2UnTouch INTEGER DEFAULT 0, Peak1DeltaC INTEGER DEFAULT 0, Peak2DeltaC INTEGER DEFAULT 0);");

            // Self raw data holds X then Y; the peak's channel on this axis, as the UnTouch pass reads it.
            int i32Peak1 = bolX ? PeakPoint.Peak1.X : Global_Struct.ParameterBuffer.u16RX_EndCH - Global_Struct.ParameterBuffer.u16RX_StartCH + 1 + PeakPoint.Peak1.Y;
            // For SCY the index skips the RX channels. Example: RX 0..19 and Peak1.Y = 3 give
            // index 23. The DAC lookup below offsets by gu8Sense_Ch_NUM instead.
            int i32Peak2 = bolX ? PeakPoint.Peak2.X : Global_Struct.ParameterBuffer.u16RX_EndCH - Global_Struct.ParameterBuffer.u16RX_StartCH + 1 + PeakPoint.Peak2.Y;
            // The BK range comes from the swept axis, while gain ranks use the shared SC range.
            int i32BK_Start = bolX ? Global_Struct.ParameterBuffer.u16SC_X_BK_CNT_Start : Global_Struct.ParameterBuffer.u16SC_Y_BK_CNT_Start;
            int i32BK_End = bolX ? Global_Struct.ParameterBuffer.u16SC_X_BK_CNT_End : Global_Struct.ParameterBuffer.u16SC_Y_BK_CNT_End;
            int i32Number = 0, i32Start, i32End, i32Step;
            ushort u16Gain_RF = 0, u16Gain_RINT = 0;
            SQLDB1.BeginTransaction();
            // Same downward order and stop, failure and commit handling as the mutual sweep.
            for (int i32Rank = Global_Struct.ParameterBuffer.u16SC_GAIN_RANK_END; i32Rank >= Global_Struct.ParameterBuffer.u16SC_GAIN_RANK_START; i32Rank--)
            {
                Global_Function.GetActualGainValue(i32Rank, ref u16Gain_RF, ref u16Gain_RINT);
                for (int i32BK = i32BK_End; i32BK >= i32BK_Start; i32BK--)
                {
                    bool bolTDF = AI_Sweep_Range(false, out i32Start, out i32End, out i32Step);
                    for (int i32Level = i32End; i32Level >= i32Start; i32Level -= i32Step)
                    {
                        if (IsUserStopTest)
                        {
                            SQLDB1.CommitTransaction();
                            return Global_Variable.SendCommandResult;
                        }
                        i32Number++;
                        AI_Sweep_Level(bolTDF, i32Level);
                        // These controllers share one BK count and gain across mutual and both
                        // self axes; the others set only the swept axis.
                        if ((TPLProcess.TPLCatagory == "IXBENIX2315") || (TPLProcess.TPLCatagory == "IXBENIX2312"))
                        {
                            ControlVariable.u16MC_BK_Cnt = ControlVariable.u16SCX_BK_Cnt = ControlVariable.u16SCY_BK_Cnt = (ushort)i32BK;
                            ControlVariable.u16MC_Gain_RF = ControlVariable.u16SCX_Gain_RF = ControlVariable.u16SCY_Gain_RF = u16Gain_RF;
                            ControlVariable.u16MC_Gain_RINT = ControlVariable.u16SCX_Gain_RINT = ControlVariable.u16SCY_Gain_RINT = u16Gain_RINT;
                        }
                        else if (bolX)
                        {
                            ControlVariable.u16SCX_BK_Cnt = (ushort)i32BK;
                            ControlVariable.u16SCX_Gain_RF = u16Gain_RF;
                            ControlVariable.u16SCX_Gain_RINT = u16Gain_RINT;
                        }
                        else
                        {
                            ControlVariable.u16SCY_BK_Cnt = (ushort)i32BK;
                            ControlVariable.u16SCY_Gain_RF = u16Gain_RF;
                            ControlVariable.u16SCY_Gain_RINT = u16Gain_RINT;
                        }

                        // Self frames follow the same CDC_Initial-then-read path as the mutual
                        // sweep.
                        Global_Variable.SendCommandResult = AI_Get_DAC_Frames(false);
                        if (!Global_Variable.SendCommandResult)
                        {
                            SQLDB1.CommitTransaction();
                            return Global_Variable.SendCommandResult;
                        }

                        // Peak p: X positive, X negative, Y positive, Y negative (Y after the X channels).
                        object[] aobjDAC = Enumerable.Range(0, 8).Select(x =>
                        {
                            System.Drawing.Point ptPeak = (x < 4) ? PeakPoint.Peak1 : PeakPoint.Peak2;
                            sbyte[] as8DAC = (x % 2 == 0) ? Global_Variable.gas8SC_DAC_P : Global_Variable.gas8SC_DAC_N;
                            // When x % 4 is below 2 the peak's X channel is read; otherwise its Y
                            // channel after the sense channels is read. Example: x = 6 is Peak2 Y
                            // positive, at gu8Sense_Ch_NUM + Peak2.Y.
                            return (object)(int)as8DAC[(x % 4 < 2) ? ptPeak.X : _SYS_OTHERS.gu8Sense_Ch_NUM + ptPeak.Y];
                        }).ToArray();
                        int i32Candidate = aobjDAC.All(x => Math.Abs((int)x) <= Criterion.DAC_THRESHOLD) ? 1 : 0;

                        // 17 parameters: nine setting values and the eight DACs, matching @p0 to
                        // @p16.
                        SQLDB1.ExecuteSQLCommandNonQuery("INSERT INTO FindMaxTouch" + Axis + "Table (Number, GAIN_RANK, GAIN_RF, GAIN_RINT, BK_CNT, TDF, TXPW, NODP, Candidate, " + strDACColumns + ") VALUES ("
                                                         + string.Join(", ", Enumerable.Range(0, 17).Select(x => "@p" + x)) + ");",
                                                         new object[] { i32Number, i32Rank, u16Gain_RF, u16Gain_RINT, i32BK, ControlVariable.u16SC_TDF, ControlVariable.u16SC_TXPW, ControlVariable.u16NODP, i32Candidate }.Concat(aobjDAC).ToArray());

                        if (i32Candidate == 1)
                        {
                            // Only node slots 1 and 2 of each peak are loaded here: slot 1 holds
                            // the X pair and slot 2 the Y pair.
                            PeakPoint.Peak1_1PDAC = (sbyte)(int)aobjDAC[0];
                            PeakPoint.Peak1_1NDAC = (sbyte)(int)aobjDAC[1];
                            PeakPoint.Peak1_2PDAC = (sbyte)(int)aobjDAC[2];
                            PeakPoint.Peak1_2NDAC = (sbyte)(int)aobjDAC[3];
                            PeakPoint.Peak2_1PDAC = (sbyte)(int)aobjDAC[4];
                            PeakPoint.Peak2_1NDAC = (sbyte)(int)aobjDAC[5];
                            PeakPoint.Peak2_2PDAC = (sbyte)(int)aobjDAC[6];
                            PeakPoint.Peak2_2NDAC = (sbyte)(int)aobjDAC[7];
                            if ((TPLProcess.TPLCatagory == "IXBENIX2315") || (TPLProcess.TPLCatagory == "IXBENIX2312"))
                            {
                                Global_Variable.SendCommandResult = WriteProtocol.Set_Self_DAC(ref UsbHid);
                            }
                            else
                            {
                                // As the UnTouch pass: each peak's Y is sent mirrored, then put back.
                                System.Drawing.Point ptPeak1 = PeakPoint.Peak1, ptPeak2 = PeakPoint.Peak2;
                                // Y is mirrored within the TX range. Example: TX 0..15 and Y = 3
                                // send 12.
                                PeakPoint.Peak1.Y = Global_Struct.ParameterBuffer.u16TX_EndCH - Global_Struct.ParameterBuffer.u16TX_StartCH - ptPeak1.Y;
                                PeakPoint.Peak2.Y = Global_Struct.ParameterBuffer.u16TX_EndCH - Global_Struct.ParameterBuffer.u16TX_StartCH - ptPeak2.Y;
                                Global_Variable.SendCommandResult = WriteProtocol.Set_Self_DAC(ref UsbHid);
                                PeakPoint.Peak1 = ptPeak1;
                                PeakPoint.Peak2 = ptPeak2;
                            }
                            // The busy check runs only if the DAC write succeeded.
                            Global_Variable.SendCommandResult = Global_Variable.SendCommandResult && CDCProtocol.CheckBusy(ref UsbHid);
                            for (int i = 0; Global_Variable.SendCommandResult && i < Global_Struct.ParameterBuffer.u16SNR_FRAME_CNT && !IsUserStopTest; i++)
                            {
                                // Each sample re-reads the self raw data and logs the values at
                                // both peak indices computed before the sweep.
                                Global_Variable.SendCommandResult = Record_SC_RawData();
                                SQLDB1.ExecuteSQLCommandNonQuery("INSERT INTO " + Axis + "PeakTable (Number, DataCount, Peak1Touch, Peak2Touch) VALUES (@p0, @p1, @p2, @p3);",
                                                                 i32Number, i, Global_Variable.gai32SC_XY[i32Peak1], Global_Variable.gai32SC_XY[i32Peak2]);
                            }
                            if (!Global_Variable.SendCommandResult)
                            {
                                SQLDB1.CommitTransaction();
                                return Global_Variable.SendCommandResult;
                            }
                        }
                        // As in the mutual sweep, progress rises by one per logged setting.
                        MessageDefine.SendMessage(Global_Variable.gs32pHandle, (int)MessageDefine.WM_User.SetPosProgressBar, InfoProgressBar.Value + 1, 0);
                    }
                }
            }
            // A normal end commits the whole sweep and returns the last command result.
            SQLDB1.CommitTransaction();
            return Global_Variable.SendCommandResult;
        }
        #endregion
    }
}
