/*
 * Finds which RX and TX pins of the controller are connected to the panel. ScanCh_AICore walks
 * genumScanChAICoreStatus from INITIAL through the step states, and SET_INITIAL leads to FINISH.
 * It passes each step, by name, to ScanCh_AIProcess through genumScanChProcessStatus and
 * gus16RecordStatus. The two scan steps each read one open frame over a widened channel range and
 * keep per-pin maxima in gai32ScanChRX and gai32ScanChTX. ANALYSIS then turns those maxima into
 * absolute start and end channels in gstScanCh. A stop, finish or error tears down the USB reader
 * and CDC session.
 */
using System;
using System.Windows.Forms;
using Global;

namespace SOP
{
    public partial class FormMain : Form
    {
        #region Scan channel state machine
        /// <summary>
        /// Largest open value of each RX pin (SCAN_RXCH) and of each TX pin (SCAN_TXCH), indexed
        /// from the start of the scanned range.
        /// </summary>
        private int[] gai32ScanChRX = new int[Global_Variable.gu16MaxSupportChannel];
        /// <summary>
        /// Sized to the largest supported channel count; SCAN_TXCH writes only the first
        /// u16DrivingNb entries, and SCAN_RXCH writes the first u16SensingNb of the RX array.
        /// </summary>
        private int[] gai32ScanChTX = new int[Global_Variable.gu16MaxSupportChannel];

        /// <summary>
        /// One call per loop of ThreadFunc_ScanChannel. A step state not yet run hands its step to
        /// ScanCh_AIProcess (status 1) and is marked in AICoreState_ScanCh; once run, the core moves
        /// to the next state (status 2). The end states stop the reader and free the buttons.
        /// </summary>
        private void ScanCh_AICore()
        {
            // A stop request replaces any state ordered before USER_STOP, so a run in INITIAL or a
            // step state goes straight to teardown. States already at or past USER_STOP keep their
            // value, so an end state is not overwritten.
            if (IsUserStopTest && genumScanChAICoreStatus < enumScanChAICoreState.USER_STOP)
            {
                genumScanChAICoreStatus = enumScanChAICoreState.USER_STOP;
            }

            switch (genumScanChAICoreStatus)
            {
                case enumScanChAICoreState.INITIAL:
                    {
                        // INITIAL resets the control variables, hides the touch prompt and sends
                        // message 1026 to the window. It then moves on after a single call.
                        ControlVariable.Clear();
                        MessageDefine.SendMessage(Global_Variable.gs32pHandle, MessageDefine.WM_SHOWINSTRUCTION, (int)ParameterDefine.ChannelTouch.Hide, 0);
                        MessageDefine.SendMessage(Global_Variable.gs32pHandle, 1026, 0, 0);
                        genumScanChAICoreStatus = enumScanChAICoreState.GET_IC_INFORMATION;
                        break;
                    }
                case enumScanChAICoreState.GET_IC_INFORMATION:
                case enumScanChAICoreState.SCAN_RXCH:
                case enumScanChAICoreState.SCAN_TXCH:
                case enumScanChAICoreState.ANALYSIS:
                case enumScanChAICoreState.SET_INITIAL:
                    {
                        // First visit marks the state done and requests its step. The process
                        // state is looked up by the core state's name, so both enums must share
                        // these five names, or Enum.Parse throws.
                        if (!AICoreState_ScanCh[(int)genumScanChAICoreStatus])
                        {
                            AICoreState_ScanCh[(int)genumScanChAICoreStatus] = true;
                            genumScanChProcessStatus = (enumScanChProcessState)Enum.Parse(typeof(enumScanChProcessState), genumScanChAICoreStatus.ToString());
                            gus16RecordStatus = RecordStatus.RECORD_GETDATA;
                        }
                        else
                        {
                            // Second visit, after the step has run: advance by enum value, with
                            // SET_INITIAL going to FINISH rather than to the next value. Data
                            // requests are suspended meanwhile.
                            genumScanChAICoreStatus = (genumScanChAICoreStatus == enumScanChAICoreState.SET_INITIAL) ? enumScanChAICoreState.FINISH : genumScanChAICoreStatus + 1;
                            gus16RecordStatus = RecordStatus.RECORD_SUSPENDING;
                        }
                        break;
                    }
                case enumScanChAICoreState.USER_STOP:
                case enumScanChAICoreState.FINISH:
                case enumScanChAICoreState.ERROR:
                    {
                        // The three end states share one teardown and differ only in the prompt
                        // shown; FINISH shows none.
                        if (genumScanChAICoreStatus == enumScanChAICoreState.USER_STOP)
                        {
                            MessageDefine.SendMessage(Global_Variable.gs32pHandle, MessageDefine.WM_SHOWINSTRUCTION, (int)ParameterDefine.ChannelTouch.HideALL, 0);
                        }
                        else if (genumScanChAICoreStatus == enumScanChAICoreState.ERROR)
                        {
                            MessageDefine.SendMessage(Global_Variable.gs32pHandle, MessageDefine.WM_SHOWINSTRUCTION, (int)ParameterDefine.ChannelTouch.Busy, 0);
                        }
                        // Teardown order: the reader thread is aborted, the CDC session is
                        // finished, then the record status and stop flag are set and message 1026
                        // is sent. AI_Core uses the same sequence.
                        Thread_Setting(ThreadStatus.THREAD_ABORT, ref thdUsbRead, ThreadFunc_UsbRead);
                        CDCProtocol.CDC_Finish(ref UsbHid);
                        gus16RecordStatus = RecordStatus.RECORD_FINISH;
                        IsStopTest = true;
                        MessageDefine.SendMessage(Global_Variable.gs32pHandle, 1026, 0, 0);
                        break;
                    }
            }
        }

        /// <summary>
        /// Runs the step of genumScanChProcessStatus; false when a command to the panel failed.
        /// </summary>
        private bool ScanCh_AIProcess()
        {
            // re stays true for ANALYSIS, which sends nothing to the panel, and for any state not
            // listed.
            bool re = true;
            switch (genumScanChProcessStatus)
            {
                case enumScanChProcessState.GET_IC_INFORMATION:
                    {
                        // Each failure returns at once, so Parameters_Global_Initial and the
                        // channel limits are only taken after both device commands succeed.
                        re = Device_Initial(true);
                        if (!re)
                        {
                            return re;
                        }
                        // The device's own settings, so the open frames are read with them.
                        re = WriteProtocol.Set_HW_SOP_Initial(ref UsbHid, TPLProcess.TPLCatagory, false, true);
                        if (!re)
                        {
                            return re;
                        }
                        Parameters_Global_Initial();
                        // Fills gstScanCh's channel limits from the MCU version; the scan windows
                        // used below come from ParameterBuffer instead.
                        Get_TxRx_MaxChannel(Global_Variable.gu16MCU_Version, ref gstScanCh);
                        break;
                    }
                case enumScanChProcessState.SCAN_RXCH:
                    {
                        // The RX scan reads with its own RX and TX window; the sensing and driving
                        // counts it sets bound the reduction loop that follows.
                        re = ScanCh_Get_Open_Frame(Global_Struct.ParameterBuffer.u16RX_StartCH_RXMaxRange, Global_Struct.ParameterBuffer.u16RX_EndCH_RXMaxRange,
                                                   Global_Struct.ParameterBuffer.u16TX_StartCH_RXMaxRange, Global_Struct.ParameterBuffer.u16TX_EndCH_RXMaxRange);
                        // Each sense column keeps its largest value over all drive rows. Example:
                        // column 3 holding 120, 900 and 450 across three rows gives
                        // gai32ScanChRX[3] = 900.
                        for (int x = 0; x < gstScanCh.u16SensingNb; x++)
                        {
                            gai32ScanChRX[x] = 0;
                            for (int y = 0; y < gstScanCh.u16DrivingNb; y++)
                            {
                                gai32ScanChRX[x] = Math.Max(gai32ScanChRX[x], Global_Variable.gai32RawData[y, x]);
                            }
                        }
                        break;
                    }
                case enumScanChProcessState.SCAN_TXCH:
                    {
                        re = ScanCh_Get_Open_Frame(Global_Struct.ParameterBuffer.u16RX_StartCH_TXMaxRange, Global_Struct.ParameterBuffer.u16RX_EndCH_TXMaxRange,
                                                   Global_Struct.ParameterBuffer.u16TX_StartCH_TXMaxRange, Global_Struct.ParameterBuffer.u16TX_EndCH_TXMaxRange);
                        // Transpose of the RX reduction: each drive row keeps its largest value
                        // across the sense columns of the TX window's frame.
                        for (int y = 0; y < gstScanCh.u16DrivingNb; y++)
                        {
                            gai32ScanChTX[y] = 0;
                            for (int x = 0; x < gstScanCh.u16SensingNb; x++)
                            {
                                gai32ScanChTX[y] = Math.Max(gai32ScanChTX[y], Global_Variable.gai32RawData[y, x]);
                            }
                        }
                        break;
                    }
                case enumScanChProcessState.ANALYSIS:
                    {
                        int i32Start, i32End;
                        // The count is the width of the RX window, which equals the sensing count
                        // set when SCAN_RXCH read its frame. The returned offsets are added back
                        // to the window start to give absolute channels. Example: a start of 4
                        // with offsets 2..17 gives RX 6..21.
                        ScanCh_Find_Panel_Pins(gai32ScanChRX, Global_Struct.ParameterBuffer.u16RX_EndCH_RXMaxRange - Global_Struct.ParameterBuffer.u16RX_StartCH_RXMaxRange + 1, out i32Start, out i32End);
                        gstScanCh.u16RX_StartCh = (ushort)(Global_Struct.ParameterBuffer.u16RX_StartCH_RXMaxRange + i32Start);
                        gstScanCh.u16RX_EndCh = (ushort)(Global_Struct.ParameterBuffer.u16RX_StartCH_RXMaxRange + i32End);
                        // For TX, the count is the width of the TX scan's TX window, which equals
                        // the driving count SCAN_TXCH used.
                        ScanCh_Find_Panel_Pins(gai32ScanChTX, Global_Struct.ParameterBuffer.u16TX_EndCH_TXMaxRange - Global_Struct.ParameterBuffer.u16TX_StartCH_TXMaxRange + 1, out i32Start, out i32End);
                        gstScanCh.u16TX_StartCh = (ushort)(Global_Struct.ParameterBuffer.u16TX_StartCH_TXMaxRange + i32Start);
                        gstScanCh.u16TX_EndCh = (ushort)(Global_Struct.ParameterBuffer.u16TX_StartCH_TXMaxRange + i32End);
                        break;
                    }
                case enumScanChProcessState.SET_INITIAL:
                    {
                        re = ScanCh_AIProcess_SetInitial();
                        break;
                    }
            }
            return re;
        }

        /// <summary>
        /// Sets the channel range on the panel and reads one open frame of it into gai32RawData
        /// (drive rows, sense columns).
        /// </summary>
        private bool ScanCh_Get_Open_Frame(ushort u16RX_Start, ushort u16RX_End, ushort u16TX_Start, ushort u16TX_End)
        {
            // The channel window is enabled and written into ParameterBuffer before CDC_Initial
            // runs. The counts set below also bound the reduction loops in ScanCh_AIProcess.
            Global_Struct.ParameterBuffer.u16SetChannel_Enable = 1;
            Global_Struct.ParameterBuffer.u16RX_StartCH = u16RX_Start;
            Global_Struct.ParameterBuffer.u16RX_EndCH = u16RX_End;
            Global_Struct.ParameterBuffer.u16TX_StartCH = u16TX_Start;
            Global_Struct.ParameterBuffer.u16TX_EndCH = u16TX_End;
            // Ranges are inclusive: start 0 and end 31 give 32 channels. End must not be below
            // Start, because the difference is cast to ushort.
            gstScanCh.u16SensingNb = (ushort)(u16RX_End - u16RX_Start + 1);
            gstScanCh.u16DrivingNb = (ushort)(u16TX_End - u16TX_Start + 1);

            if (!CDCProtocol.CDC_Initial(ref UsbHid, TPLProcess.TPLCatagory, true))
            {
                return false;
            }
            // PID 3 selects the I2C frame read; any other PID uses the USB read.
            if (Global_Variable.gs16UsbDevicePID == 3)
            {
                return CDCProtocol.Get_One_Frame_OpenMC_I2C(ref UsbHid);
            }
            return CDCProtocol.Get_One_Frame_OpenMC_USB(ref UsbHid);
        }

        /// <summary>
        /// A pin is on the panel when its open value is at least half the largest one; the first
        /// and last such pins of the i32Count scanned give the range.
        /// </summary>
        private static void ScanCh_Find_Panel_Pins(int[] ai32Pin, int i32Count, out int i32Start, out int i32End)
        {
            // i32Max starts at 0, so all-zero data keeps every pin and returns the full range. An
            // i32Count of zero returns start 0 and end -1.
            int i32Max = 0;
            for (int i = 0; i < i32Count; i++)
            {
                i32Max = Math.Max(i32Max, ai32Pin[i]);
            }
            i32Start = 0;
            i32End = i32Count - 1;
            // Weak pins are trimmed from both ends only; weak pins inside the range are kept, and
            // the loops stop when the ends meet. Example: 10, 40, 100, 90, 30 with a maximum of
            // 100 keeps values of at least 50, giving start 2 and end 3.
            while (i32Start < i32End && ai32Pin[i32Start] * 2 < i32Max)
            {
                i32Start++;
            }
            while (i32End > i32Start && ai32Pin[i32End] * 2 < i32Max)
            {
                i32End--;
            }
        }
        #endregion
    }
}
