/*
 * Connects to a touch panel over USB HID, configures it, and drives the form's buttons,
 * notification picture, result label and progress bar through window messages.
 * ThreadFunc_UsbConnect runs a fixed command sequence with the USB read thread active, then posts
 * message 1026 so WndProc re-evaluates which buttons are enabled from IsUsbOpen and the worker
 * threads' state. Workers ask the UI to show prompts or pictures through WM_SHOWINSTRUCTION, which
 * OnShowTouchInstruction turns into a picture swap and, for some states, an operator prompt it
 * waits on. Thread_Setting owns starting, restarting and stopping the worker threads. The
 * remaining routines fill Global_Struct.ParameterBuffer with defaults or per-MCU values, persist
 * scanned pin ranges to tmp.tpl, and hand the buffer to another top-level window through
 * WM_COPYDATA.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using WELROVIK;
using DalnoLix;
using KK_USB;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Threading;
using System.Reflection;
using Global;
using Properties = Auto_Tuning.Properties;

namespace SOP
{
    public partial class FormMain : Form
    {
        /// <summary>
        /// Runs the connect sequence and leaves the outcome in IsUsbOpen and
        /// Global_Variable.SendCommandResult, then posts message 1026 so the UI re-enables
        /// controls. If no device is found it reports the error and returns without changing
        /// IsUsbOpen, stopping any thread or finishing the CDC session.
        /// </summary>
        public void ThreadFunc_UsbConnect()
        {
            // Reset before the sequence so a false left by an earlier attempt can't leak into this
            // one; every step below overwrites it.
            Global_Variable.SendCommandResult = true;

            if(!UsbHid.FindTheHid(Global_Variable.gs32pHandle))
            {
                ShowMessage("Can't find any valid device!!", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                MessageDefine.SendMessage(Global_Variable.gs32pHandle, 1026, 0, 0);
                return;
            }
            // The USB read thread is started before any command is written and stays up until
            // every step has run or one has failed.
            Thread_Setting(ThreadStatus.THREAD_RUN, ref thdUsbRead, ThreadFunc_UsbRead);

            // The do/while(false) block is a single pass: any failing step breaks straight to the
            // shared cleanup below, so the read thread is always stopped and CDC_Finish always
            // runs once the device was found.
            do
            {
                // Only a device whose PID equals 3 gets the six bridge steps; any other PID goes
                // straight to reading panel information.
                if (Global_Variable.gs16UsbDevicePID == 3)
                {
                    Global_Variable.SendCommandResult = WriteProtocol.Set_Bridge_Slave_Enabled(ref UsbHid);
                    if (!Global_Variable.SendCommandResult)
                    {
                        break;
                    }
                    Global_Variable.SendCommandResult = WriteProtocol.Set_Bridge_Initial_2(ref UsbHid);
                    if (!Global_Variable.SendCommandResult)
                    {
                        break;
                    }
                    Global_Variable.SendCommandResult = WriteProtocol.Set_Bridge_Initial_3(ref UsbHid);
                    if (!Global_Variable.SendCommandResult)
                    {
                        break;
                    }
                    Global_Variable.SendCommandResult = WriteProtocol.Set_Bridge_Initial_4(ref UsbHid);
                    if (!Global_Variable.SendCommandResult)
                    {
                        break;
                    }
                    // A 250 ms pause sits between bridge steps 4 and 5; it is the only wait in the
                    // sequence.
                    Thread.Sleep(250);
                    Global_Variable.SendCommandResult = WriteProtocol.Set_Bridge_Initial_5(ref UsbHid);
                    if (!Global_Variable.SendCommandResult)
                    {
                        break;
                    }
                    Global_Variable.SendCommandResult = WriteProtocol.Set_Bridge_Initial_6(ref UsbHid);
                    if (!Global_Variable.SendCommandResult)
                    {
                        break;
                    }
                }
                Global_Variable.SendCommandResult = WriteProtocol.Get_Panel_Information(ref UsbHid);
                if (!Global_Variable.SendCommandResult)
                {
                    break;
                }
                // Engineer mode is written as 0 and then 1, and test mode likewise below; the
                // pairs run in this order and a failure in either write ends the sequence.
                Global_Variable.SendCommandResult = WriteProtocol.Set_Engineer_Mode(ref UsbHid, 0);
                if (!Global_Variable.SendCommandResult)
                {
                    break;
                }
                Global_Variable.SendCommandResult = WriteProtocol.Set_Engineer_Mode(ref UsbHid, 1);
                if (!Global_Variable.SendCommandResult)
                {
                    break;
                }
                Global_Variable.SendCommandResult = WriteProtocol.Set_Test_Mode_USB(ref UsbHid, 0);
                if (!Global_Variable.SendCommandResult)
                {
                    break;
                }
                Global_Variable.SendCommandResult = WriteProtocol.Set_Test_Mode_USB(ref UsbHid, 1);
                if (!Global_Variable.SendCommandResult)
                {
                    break;
                }
                // The busy check is the last step, so its result alone decides success when every
                // earlier step passed.
                Global_Variable.SendCommandResult = CDCProtocol.CheckBusy(ref UsbHid);
            } while (false);

            // Stopping the read thread goes through the THREAD_ABORT path, which sets ExitUsbRead
            // and sends a dummy command rather than aborting it.
            Thread_Setting(ThreadStatus.THREAD_ABORT, ref thdUsbRead, ThreadFunc_UsbRead);

            CDCProtocol.CDC_Finish(ref UsbHid);

            // IsUsbOpen must be set before message 1026 goes out, because
            // WindowsControlsEnableChanges reads it to enable Start and Scan.
            if (Global_Variable.SendCommandResult == false)
            {
                IsUsbOpen = false;
                ShowMessage("Connect TP failed!!", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else
            {
                IsUsbOpen = true;
            }            
            MessageDefine.SendMessage(Global_Variable.gs32pHandle, 1026, 0, 0);//Tell UI thread update USB connection Status    
        }
        /// <summary>
        /// WParam picks a ParameterDefine.ChannelTouch state and each state swaps the picture in
        /// PBox_Notification. The prompting states show a message box on a separate thread and keep
        /// the UI thread in a DoEvents loop until MessageBoxClicked becomes OK, so this handler
        /// does not return until the operator confirms. Unknown WParam values do nothing.
        /// </summary>
        private void OnShowTouchInstruction(ref Message m)
        {
            Thread instructionThread;

            // Every case first sets the Image to null and then assigns the new resource.
            switch ((int)m.WParam)
            {
                case ((int)ParameterDefine.ChannelTouch.Hide):
                    {
                        lbl_Result.Visible = false;

                        PBox_Notification.Image = null;//clear from previous
                    
                        PBox_Notification.Image=Properties.Resources.ScanChannel;

                        PBox_Notification.Visible = true;
                        break;
                    }
                case ((int)ParameterDefine.ChannelTouch.TouchInstruction):
                    {
                        lbl_Result.Visible = false;
                        // MessageBoxClicked is reset to None before the prompt starts, so an OK
                        // left by an earlier prompt can't end the wait loop below at once.
                        MessageBoxClicked = DialogResult.None;

                        // The prompt runs on its own thread so this UI thread is free to show the
                        // picture and keep pumping messages while the box is open.
                        instructionThread = new Thread(
                            new ThreadStart(() =>
                            {
                                MessageBoxClicked = ShowMessage("Please do not touch." , this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                            }));

                        instructionThread.Start();

                        PBox_Notification.Image = null;

                        PBox_Notification.Image = Properties.Resources.DontTouchTP;
                        // Refresh paints the picture immediately, because the loop below keeps
                        // this thread busy until the operator answers.
                        PBox_Notification.Refresh();

                        // Polls every 100 ms (100 * 1000 µs) and calls DoEvents each turn so the
                        // form stays responsive; the loop exits only when the prompt thread stores
                        // OK.
                        while (MessageBoxClicked != DialogResult.OK)
                        {
                            Application.DoEvents();
                            Global_Function.Delay_us(100 * 1000);   //Operator doesn't need to click button immediately
                        }
                        break;
                    }
                case ((int)ParameterDefine.ChannelTouch.Copper_Rod_Enabled):
                    {
                        // Same prompt-and-wait pattern as TouchInstruction, except that lbl_Result
                        // keeps its current visibility here.
                        MessageBoxClicked = DialogResult.None;

                        instructionThread = new Thread(
                            new ThreadStart(() =>
                            {
                                MessageBoxClicked = ShowMessage("Put two 20Ø GND-connected copper rods on two orange circles.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                            }));

                        instructionThread.Start();

                        PBox_Notification.Image = null;

                        PBox_Notification.Image=Properties.Resources.TouchSweep;
                        PBox_Notification.Refresh();
                        while (MessageBoxClicked != DialogResult.OK)
                        {
                            Application.DoEvents();
                            Global_Function.Delay_us(100 * 1000);   //Operator doesn't need to click button immediately
                        }
                        break;
                    }
                // Non-prompting states such as this one only change the picture and return at
                // once, without a Refresh.
                case ((int)ParameterDefine.ChannelTouch.Copper_Rod_Disabled):
                    {
                        PBox_Notification.Image = null;
                    
                        PBox_Notification.Image=Properties.Resources.DataCollectingWithTouch;
                        break;
                    }
                case((int)ParameterDefine.ChannelTouch.Copper_Rod_Removed_EnableTouch):
                    {
                        // Same prompt-and-wait pattern, asking the operator to take the rods away
                        // before the untouched sweep picture is shown.
                        MessageBoxClicked = DialogResult.None;

                        instructionThread = new Thread(
                            new ThreadStart(() =>
                            {
                                MessageBoxClicked = ShowMessage("Please Remove two 20Ø GND-connected copper rods.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                            }));

                        instructionThread.Start();

                        PBox_Notification.Image = null;
                        PBox_Notification.Image=Properties.Resources.UnTouchSweep;
                        PBox_Notification.Refresh();
                        while (MessageBoxClicked != DialogResult.OK)
                        {
                            Application.DoEvents();
                            Global_Function.Delay_us(100 * 1000);   //Operator doesn't need to click button immediately
                        }
                        break;
                    }
                case ((int)ParameterDefine.ChannelTouch.Copper_Rod_Removed_DisableTouch):
                    {
                        PBox_Notification.Image = null;
            
                        PBox_Notification.Image=Properties.Resources.DataCollectingWithoutTouch;
                        break;
                    }
                // Same prompt-and-wait pattern; the loop below ends only after the operator
                // confirms the minimum-touch instruction.
                case ((int)ParameterDefine.ChannelTouch.NoCopperRod):
                    {
                        MessageBoxClicked = DialogResult.None;

                        instructionThread = new Thread(
                            new ThreadStart(() =>
                            {
                                MessageBoxClicked = ShowMessage("Continuously draw circles by \"Minimum Touch\".", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                            }));

                        instructionThread.Start();

                        PBox_Notification.Image = null;
                    
                        PBox_Notification.Image=Properties.Resources.MinimumTouch;
                        
                        PBox_Notification.Refresh();
                        while (MessageBoxClicked != DialogResult.OK)
                        {
                            Application.DoEvents();
                            Global_Function.Delay_us(100 * 1000);   //Operator doesn't need to click button immediately
                        }
                        break;
                    }
                // Shows the processing picture and returns at once; the Refresh paints it before
                // control goes back to the caller.
                case ((int)ParameterDefine.ChannelTouch.NoCopperRod_Analyzing):
                    {
                        PBox_Notification.Image = null;
                        
                        PBox_Notification.Image=Properties.Resources.ProcessingData;
                        PBox_Notification.Refresh();
                        break;
                    }
                // LParam must point to an ANSI string that stays valid while this case runs;
                // ScanCh_AIProcess_SetInitial sends this state with its pin-range text.
                case ((int)ParameterDefine.ChannelTouch.Result):  //顯示ScanChannel 結果
                    {
                        PBox_Notification.Image = null;
                
                        PBox_Notification.Image = Properties.Resources.Blank;
            
                        // Runs the form's resize handler directly so the layout is redone before
                        // the label is sized.
                        FormMain_Resize(null, new EventArgs());

                        lbl_Result.AutoSize = true;
                        lbl_Result.Text = Marshal.PtrToStringAnsi(m.LParam);
                        lbl_Result.BackColor = Color.White;
                
                        // The label is sized to the measured text, rounded to the nearest pixel: a
                        // measured width of 123.6 gives (int)124.1 = 124, while 123.4 gives
                        // (int)123.9 = 123.
                        using (Graphics grResult = lbl_Result.CreateGraphics())
                        {
                            lbl_Result.Width = (int)(grResult.MeasureString(lbl_Result.Text, lbl_Result.Font).Width + 0.5);
                            lbl_Result.Height = (int)(grResult.MeasureString(lbl_Result.Text, lbl_Result.Font).Height + 0.5);
                        }
                        lbl_Result.Visible = true;
                        break;
                    }
                // The user-stop picture replaces whatever state was shown and the result label is
                // hidden.
                case ((int)ParameterDefine.ChannelTouch.HideALL):
                    {
                        lbl_Result.Visible = false;

                        PBox_Notification.Image = null;

                        PBox_Notification.Image = Properties.Resources.UserStop;
                        break;
                    }
                // btnScanChStart_Click sends this state when the device can't be found.
                case ((int)ParameterDefine.ChannelTouch.Busy):
                    {
                        lbl_Result.Visible = false;
                        PBox_Notification.Image = null;

                        PBox_Notification.Image = Properties.Resources.ConnectionFail;
                        break;
                    }
                default:
                    {
                        break;
                    }                                
            }
        }
        /// <summary>
        /// WParam becomes the new Maximum; a later OnSetProgressBarValue above this maximum would
        /// make the ProgressBar throw ArgumentOutOfRangeException, so the maximum has to be sent
        /// first.
        /// </summary>
        private void OnSetProgressBarMax(ref Message m)
        {
            InfoProgressBar.Maximum = (int)m.WParam;
            InfoProgressBar.Refresh();
        }
        /// <summary>
        /// WParam must lie between the bar's Minimum and Maximum, or setting Value throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private void OnSetProgressBarValue(ref Message m)
        {
            InfoProgressBar.Value = (int)m.WParam;
            InfoProgressBar.Refresh();
        }
        /// <summary>
        /// Thread Setting
        /// </summary>
        /// <param name="ThreadState">Always Create/Needn't Close -> 0 ; Create or kill if needed -> 1 ; Normal Close -> 2 </param>
        /// <param name="Thread"></param>
        /// <param name="ThreadStart"></param>
        //---------------------------------------------------------------------
        private void Thread_Setting(byte ThreadState, ref Thread Thread, ThreadStart ThreadStart)
        {
            // THREAD_RUN always leaves a freshly started thread in the caller's field: if the old
            // one is still alive it is aborted and joined first, so a second run request restarts
            // the work instead of adding a parallel thread.
            if (ThreadState == ThreadStatus.THREAD_RUN)
            {
                // For the read thread the exit flag is cleared before starting, so a flag left
                // true by an earlier stop doesn't end the new loop at once.
                if (Thread == thdUsbRead)
                {
                    ExitUsbRead = false;
                }
                if (Thread == null || Thread.IsAlive == false)
                {
                    Thread = new Thread(ThreadStart);
                    // The culture is fixed to en-US before Start, so number and text formatting on
                    // every worker ignores the machine's regional settings.
                    Thread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
                    Thread.Start();
                }
                else
                { //Kill thread and create new thread
                    // Join blocks the caller until the aborted thread has ended, so the new thread
                    // never overlaps the old one.
                    Thread.Abort();
                    Thread.Join();

                    Thread = new Thread(ThreadStart);
                    Thread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
                    Thread.Start();
                }
            }
            else if (ThreadState == ThreadStatus.THREAD_ABORT)
            {
                // The read thread is never aborted: it gets the exit flag and a dummy command, and
                // the field is nulled so the Abort block below is skipped for it.
                if (Thread == thdUsbRead)
                {
                    ExitUsbRead = true;
                    WriteProtocol.Get_DummyCommand(ref UsbHid);
                    Thread = null;
                }
                // Because the parameter is passed by ref, setting it to null here clears the
                // caller's field, which later Thread_Setting calls and
                // WindowsControlsEnableChanges treat as no thread.
                if (Thread != null)    //Thread is null -> No thread need to kill
                {
                    Thread.Abort();
                    Thread.Join();
                    Thread = null;
                }            
            }
        }

       //***************************************
        //***************************************
        //Scan Ch Part
        private void ScanCh_AISetting_Initial()
        {
            // Resets the scan-channel state machine to its first state and zeroes its per-state
            // array; btnScanChStart_Click calls it before the scan thread starts.
            genumScanChAICoreStatus = enumScanChAICoreState.INITIAL;
            genumScanChProcessStatus = enumScanChProcessState.GET_IC_INFORMATION;

            Array.Clear(AICoreState_ScanCh, 0, AICoreState_ScanCh.Length);
        }
      
        /// <summary>
        /// Resets the tuning state machine to INITIAL with the DAC process step and zeroes its
        /// per-state array.
        /// </summary>
        private void AI_Setting_Initial()
        {
            genumAICoreStatus = enumAICoreState.INITIAL;
            genumAIProcessStatus = enumAIProcessState.DAC;

            Array.Clear(AICoreState, 0, AICoreState.Length);
        }
        /// <summary>
        /// Applies the same header and legend font sizes to all three charts.
        /// </summary>
        private void Diagram_Setting_Initial()
        {
            tChartUntouch.Header.Font.Size = 15;
            tChartUntouch.Legend.Font.Size = 12;
            tChartDeltaC.Header.Font.Size = 15;
            tChartDeltaC.Legend.Font.Size = 12;
            tChartTouch.Header.Font.Size = 15;
            tChartTouch.Legend.Font.Size = 12;
        }
        
        /// <summary>
        /// ShowMessage calls in this form take this.Text as their caption, so the version string
        /// appears on every prompt.
        /// </summary>
        private void Version_Setting()
        {
            this.Text = "Auto Tuning Tool V" + Application.ProductVersion;
        }

        /// <summary>
        /// Message 1026: the buttons follow the connection and whether a scan or tuning runs.
        /// </summary>
        private void WindowsControlsEnableChanges()
        {
            // Work counts as running only while no stop was requested and either the tuning or the
            // scan thread is alive. Example: USB open, scan thread alive, IsStopTest false gives
            // Start and Scan disabled and Stop enabled; once IsStopTest turns true, all three
            // follow as if nothing ran, even before the thread has ended.
            bool bolRunning = !IsStopTest && ((thdStartTest != null && thdStartTest.IsAlive) || (thdScanChannel != null && thdScanChannel.IsAlive));
            btnStart.Enabled = IsUsbOpen && !bolRunning;
            btnScanChStart.Enabled = IsUsbOpen && !bolRunning;
            btnStopRecord.Enabled = IsUsbOpen && bolRunning;
        }

        /// <summary>
        /// Routes the custom messages to their handlers and then passes every message, handled or
        /// not, on to base.WndProc.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            switch (m.Msg)
            {
                case 1026:
                    {
                        WindowsControlsEnableChanges();
                        break;
                    }
                case MessageDefine.WM_SHOWINSTRUCTION:
                    {
                        OnShowTouchInstruction(ref m);
                        break;
                    }
                case MessageDefine.WM_PROGRESSBARMAX:
                    {
                        OnSetProgressBarMax(ref m);
                        break;
                    }
                case MessageDefine.WM_PROGRESSBARVALUE:
                    {
                        OnSetProgressBarValue(ref m);
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
            // Runs for every message, so the custom ones also get default processing after their
            // handler returns.
            base.WndProc(ref m);
        }
        /// <summary>
        /// Change TableControl Index
        /// </summary>
        /// <param name="enumState"></param>
        private void TabControl_Set_SelectIndex(enumTabControlState enumState)
        {
            // Maps a tab state to a fixed tab position; any other value leaves the current
            // selection as it is.
            switch (enumState)
            {
                    #region //RawData
                case enumTabControlState.RawData:
                    {
                        tabControlMain.SelectedIndex = 0;  //Raw data page is first tab
                        break;
                    }
                    #endregion
                    #region  diagram
                case enumTabControlState.Diagram:
                    {
                        tabControlMain.SelectedIndex = 1;  //Diagram page is second tab
                        break;
                    }
                    #endregion default
                default: break;
            }
        }

        /// <summary>
        /// Enables BK (u16BK_Enable = 1) and copies every tuning default from INITIAL_PARAMETER
        /// into the shared parameter buffer.
        /// </summary>
        private void Parameters_Global_Initial()
        {
            //Initial
            Global_Struct.ParameterBuffer.u16BK_Enable = 1;
            Global_Struct.ParameterBuffer.u16MC_TXPW = INITIAL_PARAMETER.u16MC_TXPW;
            Global_Struct.ParameterBuffer.u16SC_TXPW = INITIAL_PARAMETER.u16SC_TXPW;
            Global_Struct.ParameterBuffer.u16NODP = INITIAL_PARAMETER.u16NODP;
            Global_Struct.ParameterBuffer.u16MC_Gain_RF = INITIAL_PARAMETER.u16MC_Gain_RF;
            Global_Struct.ParameterBuffer.u16MC_Gain_RINT = INITIAL_PARAMETER.u16MC_Gain_RINT;
            Global_Struct.ParameterBuffer.u16MC_BK_Cnt = INITIAL_PARAMETER.u16MC_BK_Cnt;
            Global_Struct.ParameterBuffer.u16SC_X_Gain_RF = INITIAL_PARAMETER.u16SC_X_Gain_RF;
            Global_Struct.ParameterBuffer.u16SC_X_Gain_RINT = INITIAL_PARAMETER.u16SC_X_Gain_RINT;
            Global_Struct.ParameterBuffer.u16SC_Y_Gain_RF = INITIAL_PARAMETER.u16SC_Y_Gain_RF;
            Global_Struct.ParameterBuffer.u16SC_Y_Gain_RINT = INITIAL_PARAMETER.u16SC_Y_Gain_RINT;
            Global_Struct.ParameterBuffer.u16SC_X_BK_Cnt = INITIAL_PARAMETER.u16SC_X_BK_Cnt;
            Global_Struct.ParameterBuffer.u16SC_Y_BK_Cnt = INITIAL_PARAMETER.u16SC_Y_BK_Cnt;
            Global_Struct.ParameterBuffer.u16MC_TDF_TDB = INITIAL_PARAMETER.u16MC_TDF_TDB;
            Global_Struct.ParameterBuffer.u16SC_TDF = INITIAL_PARAMETER.u16SC_TDF;
        }
        /// <summary>
        /// Overwrites the shared buffer according to the MCU version; any version other than the
        /// four checked leaves the buffer untouched.
        /// </summary>
        private static void Parameters_Set_Global()
        {
            // For these two versions the SC X/Y RF gains are fixed at 1 and RINT at 6, instead of
            // taking the defaults.
            if (Global_Variable.gu16MCU_Version == 8981 || Global_Variable.gu16MCU_Version == 8978)
            {
                Global_Struct.ParameterBuffer.u16MC_Gain_RF = INITIAL_PARAMETER.u16MC_Gain_RF;
                Global_Struct.ParameterBuffer.u16MC_Gain_RINT = INITIAL_PARAMETER.u16MC_Gain_RINT;
                Global_Struct.ParameterBuffer.u16SC_X_Gain_RF = 1;
                Global_Struct.ParameterBuffer.u16SC_Y_Gain_RF = 1;
                Global_Struct.ParameterBuffer.u16SC_X_Gain_RINT = 6;
                Global_Struct.ParameterBuffer.u16SC_Y_Gain_RINT = 6;
                Global_Struct.ParameterBuffer.u16MC_TXPW = INITIAL_PARAMETER.u16MC_TXPW;
                Global_Struct.ParameterBuffer.u16SC_TXPW = INITIAL_PARAMETER.u16SC_TXPW;
                Global_Struct.ParameterBuffer.u16NODP = INITIAL_PARAMETER.u16NODP;
                Global_Struct.ParameterBuffer.u16MC_BK_Cnt = INITIAL_PARAMETER.u16MC_BK_Cnt;
                // Here the SC X and Y BK counts take the MC BK default rather than their own SC
                // defaults.
                Global_Struct.ParameterBuffer.u16SC_X_BK_Cnt = INITIAL_PARAMETER.u16MC_BK_Cnt;
                Global_Struct.ParameterBuffer.u16SC_Y_BK_Cnt = INITIAL_PARAMETER.u16MC_BK_Cnt;
                Global_Struct.ParameterBuffer.u16MC_TDF_TDB = INITIAL_PARAMETER.u16MC_TDF_TDB;
                Global_Struct.ParameterBuffer.u16SC_TDF = INITIAL_PARAMETER.u16SC_TDF;
            }
            else if (Global_Variable.gu16MCU_Version == 9488 || Global_Variable.gu16MCU_Version == 9489)
            {
                // For these two versions the SC RF gains keep their defaults; only the SC RINT
                // values are fixed at 6.
                Global_Struct.ParameterBuffer.u16MC_Gain_RF = INITIAL_PARAMETER.u16MC_Gain_RF;
                Global_Struct.ParameterBuffer.u16MC_Gain_RINT = INITIAL_PARAMETER.u16MC_Gain_RINT;
                Global_Struct.ParameterBuffer.u16SC_X_Gain_RF = INITIAL_PARAMETER.u16SC_X_Gain_RF;
                Global_Struct.ParameterBuffer.u16SC_Y_Gain_RF = INITIAL_PARAMETER.u16SC_Y_Gain_RF;
                Global_Struct.ParameterBuffer.u16SC_X_Gain_RINT = 6;
                Global_Struct.ParameterBuffer.u16SC_Y_Gain_RINT = 6;
                Global_Struct.ParameterBuffer.u16MC_TXPW = INITIAL_PARAMETER.u16MC_TXPW;
                Global_Struct.ParameterBuffer.u16SC_TXPW = INITIAL_PARAMETER.u16SC_TXPW;
                Global_Struct.ParameterBuffer.u16NODP = INITIAL_PARAMETER.u16NODP;
                Global_Struct.ParameterBuffer.u16MC_BK_Cnt = INITIAL_PARAMETER.u16MC_BK_Cnt;
                Global_Struct.ParameterBuffer.u16SC_X_BK_Cnt = INITIAL_PARAMETER.u16SC_X_BK_Cnt;
                Global_Struct.ParameterBuffer.u16SC_Y_BK_Cnt = INITIAL_PARAMETER.u16SC_Y_BK_Cnt;
                Global_Struct.ParameterBuffer.u16MC_TDF_TDB = INITIAL_PARAMETER.u16MC_TDF_TDB;
                Global_Struct.ParameterBuffer.u16SC_TDF = INITIAL_PARAMETER.u16SC_TDF;
            }
        }

        /// <summary>
        /// Walks the top-level windows starting from the first one and sends the parameter buffer
        /// to the first visible window whose title contains the tuning tool's name; returns true
        /// after that single send and false when the walk ends without a match.
        /// </summary>
        private bool Send_Parameter_To_Tuning_Tool()
        {
            System.Text.StringBuilder WindowTitle = new System.Text.StringBuilder(255);
            IntPtr hCurrentWindow = IntPtr.Zero;
            // The starting handle is read through Invoke so this.Handle is used on the UI thread
            // even when this method runs on a worker.
            this.Invoke(new MethodInvoker(() =>
            {
                hCurrentWindow = Global_Function.GetWindow(this.Handle, Global_Variable.GW_HWNDFIRST);
            }));
            // GW_HWNDNEXT yields a zero handle after the last window, which ends the walk.
            while (hCurrentWindow.ToInt64() != 0)
            {
                if (Global_Function.GetWindowText(hCurrentWindow, WindowTitle, 255) > 0)
                {
                    // IndexOf is case-sensitive, so only titles that contain the name with exactly
                    // this casing match; windows with an empty title are skipped.
                    if (Global_Function.IsWindowVisible(hCurrentWindow) && WindowTitle.ToString().IndexOf("WelroVik Tuning Tool") != -1)
                    {
                        // The buffer is copied into unmanaged memory and wrapped in a
                        // COPYDATASTRUCT whose cbData is the marshalled size of the buffer.
                        IntPtr ptrParameters = Global_Function.IntPtrAlloc<_PARA_RANGE>(Global_Struct.ParameterBuffer);
                        COPYDATASTRUCT copyinformation = new COPYDATASTRUCT() { dwData = (IntPtr)0, lpData = ptrParameters, cbData = Marshal.SizeOf(Global_Struct.ParameterBuffer) };
                        IntPtr pCopyinformation = Global_Function.IntPtrAlloc<COPYDATASTRUCT>(copyinformation);
                        // With WM_COPYDATA the receiver gets a system copy that is valid only
                        // while it handles the message, so both blocks are freed as soon as the
                        // send returns.
                        MessageDefine.SendMessage(hCurrentWindow, MessageDefine.WM_COPYDATA, 0, (int)pCopyinformation);
                        Global_Function.IntPtrFree(ref pCopyinformation);
                        Global_Function.IntPtrFree(ref ptrParameters);
                        return true;
                    }
                }
                hCurrentWindow = Global_Function.GetWindow(hCurrentWindow, Global_Variable.GW_HWNDNEXT);
            }
            return false;
        }
        #region windows Form
        /// <summary>
        /// Sets the stop flags and waits 100 ms so running loops can see them, then stops the
        /// tuning and read threads, leaves engineer mode and writes the current TPL data to tmp.tpl
        /// in the application folder.
        /// </summary>
        private void FormMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            IsStopTest = true;
            gus16RecordStatus = RecordStatus.RECORD_FINISH;

            Global_Function.Delay_us(100 * 1000);

            Thread_Setting(ThreadStatus.THREAD_ABORT, ref thdStartTest, ThreadFunc_StartTest);
            Thread_Setting(ThreadStatus.THREAD_ABORT, ref thdUsbRead, ThreadFunc_UsbRead);
            // Engineer mode 0 is written after the read thread has been stopped.
            WriteProtocol.Set_Engineer_Mode(ref UsbHid, 0);
            TPLProcess.EncodeTPL(AppDomain.CurrentDomain.BaseDirectory + "tmp.tpl");

            GC.SuppressFinalize(this);
        }
        #endregion

        /// <summary>
        /// Starts a channel scan: the parameters must have come from the tuning tool, the device
        /// must be found, and only then are the state machine and stop flags reset and the read
        /// thread started ahead of the scan thread.
        /// </summary>
        private void btnScanChStart_Click(object sender, EventArgs e)
        {
            // Get Setting Value, as Start does, so the scan uses the max ranges edited since.
            LoadParametersFromTPL();
            // u16ReceivedFrom must equal 1 after the reload; any other value closes the
            // application.
            if (Global_Struct.ParameterBuffer.u16ReceivedFrom != 1)
            {
                ShowMessage("Application didn't accept correct parameters from Tuning Tool!!\nPlease re-open Auto Tuning Tool.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Application.Exit does not stop this handler by itself, so the return keeps the
                // scan from starting.
                Application.Exit();
                return;
            }
            //Check TP is enable first
            if (!UsbHid.FindTheHid(Global_Variable.gs32pHandle))
            {
                // Only the Busy picture is shown here; whether the scan starts is decided by
                // MyDeviceDetected below.
                MessageDefine.SendMessage(Global_Variable.gs32pHandle, MessageDefine.WM_SHOWINSTRUCTION, (int)ParameterDefine.ChannelTouch.Busy, 0); //Panel is busy
            }
            // The button is disabled before the threads start so a second click can't start a
            // second scan.
            if (UsbHid.MyDeviceDetected)
            {
                btnScanChStart.Enabled = false;
                ScanCh_AISetting_Initial();
                IsStopTest = false;
                IsUserStopTest = false;

                // The read thread is started before the scan thread so it is running before the
                // scan's first command.
                Thread_Setting(ThreadStatus.THREAD_RUN, ref thdUsbRead, ThreadFunc_UsbRead);
                Thread_Setting(ThreadStatus.THREAD_RUN, ref thdScanChannel, ThreadFunc_ScanChannel);

                TabControl_Set_SelectIndex(enumTabControlState.RawData);
            }
        }
        /// <summary>
        /// Get IC TX and RX Max channel
        /// </summary>
        /// <param name="u16MCU_Version"></param>
        private void Get_TxRx_MaxChannel(ushort u16MCU_Version, ref ParameterStruct.Scan_Channel stIcChannels)
        {
            // Copies the TX and RX maximum channel counts from the parameter buffer into the
            // caller's struct; the MCU version is only printed to the console and doesn't change
            // the result.
            stIcChannels.u16TX_MaxChannelNb = Global_Struct.ParameterBuffer.u16TX_MaxCh;
            stIcChannels.u16RX_MaxChannelNb = Global_Struct.ParameterBuffer.u16RX_MaxCh;
            Console.WriteLine("{0}", u16MCU_Version);
        }
        /// <summary>
        /// 前置作業 將所有參數先初始化 
        /// </summary>
        /// <returns></returns>
        private bool ScanCh_AIProcess_SetInitial()
        {
            // Loads default tuning values, shows the scanned pin ranges and asks whether to store
            // them, then checks the panel and starts the CDC session. Returns false at the first
            // failing step and true when both succeed.
            bool RetVal = true;

            // u16SetChannel_Enable is set to 1 before the defaults are copied into the buffer.
            Global_Struct.ParameterBuffer.u16SetChannel_Enable = 1;
            Global_Struct.ParameterBuffer.u16MC_TXPW = INITIAL_PARAMETER.u16MC_TXPW;
            Global_Struct.ParameterBuffer.u16SC_TXPW = INITIAL_PARAMETER.u16SC_TXPW;
            Global_Struct.ParameterBuffer.u16NODP = INITIAL_PARAMETER.u16NODP;
            Global_Struct.ParameterBuffer.u16MC_Gain_RF = INITIAL_PARAMETER.u16MC_Gain_RF;
            Global_Struct.ParameterBuffer.u16MC_Gain_RINT = INITIAL_PARAMETER.u16MC_Gain_RINT;
            Global_Struct.ParameterBuffer.u16SC_X_Gain_RF = INITIAL_PARAMETER.u16SC_X_Gain_RF;
            Global_Struct.ParameterBuffer.u16SC_X_Gain_RINT = INITIAL_PARAMETER.u16SC_X_Gain_RINT;
            Global_Struct.ParameterBuffer.u16SC_Y_Gain_RF = INITIAL_PARAMETER.u16SC_Y_Gain_RF;
            Global_Struct.ParameterBuffer.u16SC_Y_Gain_RINT = INITIAL_PARAMETER.u16SC_Y_Gain_RINT;
            Global_Struct.ParameterBuffer.u16MC_BK_Cnt = INITIAL_PARAMETER.u16MC_BK_Cnt;
            Global_Struct.ParameterBuffer.u16SC_X_BK_Cnt = INITIAL_PARAMETER.u16SC_X_BK_Cnt;
            Global_Struct.ParameterBuffer.u16SC_Y_BK_Cnt = INITIAL_PARAMETER.u16SC_Y_BK_Cnt;
            Global_Struct.ParameterBuffer.u16MC_TDF_TDB = INITIAL_PARAMETER.u16MC_TDF_TDB;
            Global_Struct.ParameterBuffer.u16SC_TDF = INITIAL_PARAMETER.u16SC_TDF;

            // Example: a scan of RX 0 to 31 and TX 0 to 17 reads "RX0 to RX31" and "TX0 to TX17"
            // in the message.
            string Msg = string.Format("Define the pin range:\nRX Pin Range = RX{0} to RX{1}\nTX Pin Range = TX{2} to TX{3}", gstScanCh.u16RX_StartCh, gstScanCh.u16RX_EndCh, gstScanCh.u16TX_StartCh, gstScanCh.u16TX_EndCh);

            // The same text is shown in the result label first, so the ranges stay visible while
            // the Yes/No question is open.
            MessageDefine.SendMessage(Global_Variable.gs32pHandle, MessageDefine.WM_SHOWINSTRUCTION, (int)ParameterDefine.ChannelTouch.Result, Msg);

            Msg = Msg + "\nOverwrite above settings into table \"ADC\"?";
            // Yes stores the scanned ranges; No zeroes ScanChannelResult and writes the initial
            // ranges instead. Either way the four TPL keys are rewritten and tmp.tpl is
            // re-encoded.
            if (ShowMessage(Msg, this.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Information) == DialogResult.Yes)
            {
                Global_Struct.ScanChannelResult.u16RX_StartCH = gstScanCh.u16RX_StartCh;
                Global_Struct.ScanChannelResult.u16RX_EndCH = gstScanCh.u16RX_EndCh;
                Global_Struct.ScanChannelResult.u16TX_StartCH = gstScanCh.u16TX_StartCh;
                Global_Struct.ScanChannelResult.u16TX_EndCH = gstScanCh.u16TX_EndCh;
                Global_Struct.ParameterBuffer.u16RX_StartCH = gstScanCh.u16RX_StartCh;
                Global_Struct.ParameterBuffer.u16RX_EndCH = gstScanCh.u16RX_EndCh;
                Global_Struct.ParameterBuffer.u16TX_StartCH = gstScanCh.u16TX_StartCh;
                Global_Struct.ParameterBuffer.u16TX_EndCH = gstScanCh.u16TX_EndCh;

                SetTuningDataToTPLProcess("RX_START_CH", Global_Struct.ParameterBuffer.u16RX_StartCH);
                SetTuningDataToTPLProcess("RX_END_CH", Global_Struct.ParameterBuffer.u16RX_EndCH);
                SetTuningDataToTPLProcess("TX_START_CH", Global_Struct.ParameterBuffer.u16TX_StartCH);
                SetTuningDataToTPLProcess("TX_END_CH", Global_Struct.ParameterBuffer.u16TX_EndCH);
                TPLProcess.EncodeTPL(AppDomain.CurrentDomain.BaseDirectory + "tmp.tpl");

                // Only the Yes branch creates the file for the tuning tool.
                CreateFileforTuningTool();
            }
            else
            {
                // ScanChannelResult is zeroed here, so a 0..0 range in it means the operator
                // declined the scanned values.
                Global_Struct.ScanChannelResult.u16RX_StartCH = 0;
                Global_Struct.ScanChannelResult.u16RX_EndCH = 0;
                Global_Struct.ScanChannelResult.u16TX_StartCH = 0;
                Global_Struct.ScanChannelResult.u16TX_EndCH = 0;
                Global_Struct.ParameterBuffer.u16RX_StartCH = INITIAL_PARAMETER.u16RX_StartCh;
                Global_Struct.ParameterBuffer.u16RX_EndCH = INITIAL_PARAMETER.u16RX_EndCh;
                Global_Struct.ParameterBuffer.u16TX_StartCH = INITIAL_PARAMETER.u16TX_StartCh;
                Global_Struct.ParameterBuffer.u16TX_EndCH = INITIAL_PARAMETER.u16TX_EndCh;

                SetTuningDataToTPLProcess("RX_START_CH", Global_Struct.ParameterBuffer.u16RX_StartCH);
                SetTuningDataToTPLProcess("RX_END_CH", Global_Struct.ParameterBuffer.u16RX_EndCH);
                SetTuningDataToTPLProcess("TX_START_CH", Global_Struct.ParameterBuffer.u16TX_StartCH);
                SetTuningDataToTPLProcess("TX_END_CH", Global_Struct.ParameterBuffer.u16TX_EndCH);
                TPLProcess.EncodeTPL(AppDomain.CurrentDomain.BaseDirectory + "tmp.tpl");
            }

            // On both branches the buffer's pin ranges end back at the initial values, so the
            // scanned ranges survive only in ScanChannelResult and the TPL data.
            Global_Struct.ParameterBuffer.u16RX_StartCH = INITIAL_PARAMETER.u16RX_StartCh;
            Global_Struct.ParameterBuffer.u16RX_EndCH = INITIAL_PARAMETER.u16RX_EndCh;
            Global_Struct.ParameterBuffer.u16TX_StartCH = INITIAL_PARAMETER.u16TX_StartCh;
            Global_Struct.ParameterBuffer.u16TX_EndCH = INITIAL_PARAMETER.u16TX_EndCh;

            // The panel must not be busy before the CDC session starts; a busy panel returns false
            // without initializing it.
            RetVal = CDCProtocol.CheckBusy(ref UsbHid);
            if (!RetVal)
            {
                return RetVal;
            }
            // The CDC session is started with the TPL category and true as its flag; its result
            // becomes the method's result.
            RetVal = CDCProtocol.CDC_Initial(ref UsbHid, TPLProcess.TPLCatagory, true);
            if (!RetVal)
            {
                return RetVal;
            }

            return RetVal;
        }
    }
}
