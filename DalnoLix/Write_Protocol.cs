/*
 * Builds 64-byte output reports for a device reached through KK_USB.USBHID and sends each one with
 * WriteDevice. Every public method clears the shared static OutBuffer, puts the report ID at index
 * 0 and a header or direct code at index 1, then adds command bytes, so each call overwrites the
 * frame of the one before. Most frames use the TP_Command header: byte 2 counts the bytes from
 * index 4 on, and index 4 holds the command code. The getters, Read_Data_State and the read form
 * of Set_HW_SOP_Initial then call WaitforRightReturn, which polls the caller's read buffer for a
 * reply echoing that code; the other methods return as soon as the write reports. Parameter and
 * peak values come from global state under Global, not from arguments.
 */
using System;
using System.Windows.Forms;

namespace DalnoLix
{
    public class Write_Protocol
    {
        /// <summary>
        /// Because the field is static, every instance shares one buffer. The initial 64-byte array
        /// lasts only until the first constructor call replaces it. Every command clears and
        /// refills this same array, so a frame lives only until the next command call.
        /// </summary>
        static byte[] OutBuffer = new byte[64];
        /// <summary>
        /// Reply buffer that WaitforRightReturn reads and this class never writes. It sees replies
        /// only because it refers to the same array the caller passed in, which other code fills.
        /// </summary>
        private byte[] InBuffer;

        /// <summary>
        /// Both arguments are stored as array references, not copies. This class writes into the
        /// caller's WriteBuffer and reads whatever lands in the caller's ReadBuffer. The write
        /// buffer must hold at least 64 bytes, because every command clears indexes 0 to 63 and
        /// Array.Clear throws on a shorter array.
        /// </summary>
        public Write_Protocol(ref byte[] WriteBuffer, ref byte[] ReadBuffer)
        {   
            // Since OutBuffer is static, constructing a second instance points every instance at
            // the newer write buffer.
            OutBuffer = WriteBuffer;
            InBuffer = ReadBuffer;
        }

        /**
         * MCU Kernel version
         */
        public bool Get_MCU_Kernel_Version(ref KK_USB.USBHID UsbHid)
        {
            bool bRet = true;

            // Clearing all 64 bytes first keeps bytes from the previous frame out of the unused
            // tail of this one.
            Array.Clear(OutBuffer, 0, 64);
            OutBuffer[0] = Global.Global_Variable.gu8ReportID;
            OutBuffer[1] = CommandHeader.TP_Command;
            // Byte 2 counts the frame bytes from index 4 on, and here that is only the command
            // code. The same count holds throughout the file; for example, the 0x16 in
            // Set_Mutual_DAC covers indexes 4 to 25, which is 22 bytes.
            OutBuffer[2] = 0x01;
            // Byte 3 varies between getters (0x03 here, 0x07 for the core version, 0x01 for
            // status, 0x06 for panel information). Read_X_AllPoint_I2C fills this slot from its
            // ReturnLength argument.
            OutBuffer[3] = 0x03;
            OutBuffer[4] = TPCommandCode.MCU_Kernel_Ver;

            bRet = UsbHid.WriteDevice(ref OutBuffer);

            if (bRet == false)
                return (bRet);

            // The wait compares the reply's byte 2 with OutBuffer[4], so nothing may rewrite the
            // shared OutBuffer until the wait returns. The method gives true only when both the
            // write and the wait succeed.
            if (WaitforRightReturn() == false)
                return (false);

            return (bRet);
        }

        /**
         * Firmware Protocol version
         */
        public bool Get_Protocol_Version(ref KK_USB.USBHID UsbHid)
        {
            bool bRet = true;

            Array.Clear(OutBuffer, 0, 64);
            OutBuffer[0] = Global.Global_Variable.gu8ReportID;
            OutBuffer[1] = CommandHeader.TP_Command;
            OutBuffer[2] = 0x01;
            OutBuffer[3] = 0x03;
            // This frame matches Get_MCU_Kernel_Version except for the command code, so the two
            // replies are told apart only by that echoed byte.
            OutBuffer[4] = TPCommandCode.ProtocolVersion;

            bRet = UsbHid.WriteDevice(ref OutBuffer);

            if (bRet == false)
                return (bRet);

            if (WaitforRightReturn() == false)
                return (false);

            return (bRet);
        }

        /**
         * Core version
         */
        public bool Get_Core_Version(ref KK_USB.USBHID UsbHid)
        {
            bool bRet = true;

            Array.Clear(OutBuffer, 0, 64);
            OutBuffer[0] = Global.Global_Variable.gu8ReportID;
            OutBuffer[1] = CommandHeader.TP_Command;
            OutBuffer[2] = 0x01;
            OutBuffer[3] = 0x07;
            OutBuffer[4] = TPCommandCode.CoreVersion;

            bRet = UsbHid.WriteDevice(ref OutBuffer);

            if (bRet == false)
                return (bRet);

            // A failed write returns before any waiting, so a false result doesn't tell the caller
            // whether the write or the reply failed.
            if (WaitforRightReturn() == false)
                return (false);

            return (bRet);
        }

        /**
         * Get controller status
         */
        public bool Get_System_Status(ref KK_USB.USBHID UsbHid)
        {
            bool bRet = true;

            Array.Clear(OutBuffer, 0, 64);
            OutBuffer[0] = Global.Global_Variable.gu8ReportID;
            OutBuffer[1] = CommandHeader.TP_Command;
            OutBuffer[2] = 0x01;
            OutBuffer[3] = 0x01;
            OutBuffer[4] = TPCommandCode.SystemBusy;

            bRet = UsbHid.WriteDevice(ref OutBuffer);

            if (bRet == false)
                return (bRet);

            // The status reply is only waited for here, not interpreted; the caller reads its
            // contents from the shared read buffer.
            if (WaitforRightReturn() == false)
                return (false);

            return (bRet);
        }

        /**
         * Get panel information
         */
        public bool Get_Panel_Information(ref KK_USB.USBHID UsbHid)
        {
            bool bRet = true;

            Array.Clear(OutBuffer, 0, 64);
            OutBuffer[0] = Global.Global_Variable.gu8ReportID;
            OutBuffer[1] = CommandHeader.TP_Command;
            OutBuffer[2] = 0x01;
            OutBuffer[3] = 0x06;
            OutBuffer[4] = TPCommandCode.PanelInformation;

            bRet = UsbHid.WriteDevice(ref OutBuffer);

            if (bRet == false)
                return (bRet);

            // The panel data itself stays in the caller's read buffer; only the success flag comes
            // back.
            if (WaitforRightReturn() == false)
                return (false);

            return (bRet);
        }

        /**
         * Set engineer mode
         */
        public bool Set_Engineer_Mode(ref KK_USB.USBHID UsbHid, int s32EngineerModeKey)
        {
            Array.Clear(OutBuffer, 0, 64);
            OutBuffer[0] = Global.Global_Variable.gu8ReportID;
            // This frame has no TP_Command header: byte 1 carries the code itself and byte 2 a
            // flag, with no count byte.
            OutBuffer[1] = 0xF1;
            // Any non-zero key sends 1, so keys of 5 or -1 act the same as 1; only 0 sends 0.
            if (s32EngineerModeKey == 0)
                OutBuffer[2] = 0x00;
            else
                OutBuffer[2] = 0x01;

            // No reply wait follows, so the result only says whether the write went through.
            return (UsbHid.WriteDevice(ref OutBuffer));
        }

        /**
         * Set Test mode for combine with UiUsage = 0x04 by USB
         */
        public bool Set_Test_Mode_USB(ref KK_USB.USBHID UsbHid, int s32TestModeKey)
        {
            Array.Clear(OutBuffer, 0, 64);
            OutBuffer[0] = Global.Global_Variable.gu8ReportID;
            // Same two-byte layout and zero/non-zero mapping as Set_Engineer_Mode, with a
            // different code at byte 1.
            OutBuffer[1] = 0xF2;
            if (s32TestModeKey == 0)
                OutBuffer[2] = 0x00;
            else
                OutBuffer[2] = 0x01;

            return (UsbHid.WriteDevice(ref OutBuffer));
        }

        /**
         * Set Test mode for combine with UiUsage = 0x04 by I2C
         */
        public bool Set_Test_Mode_I2C(ref KK_USB.USBHID UsbHid, int s32TestModeKey)
        {
            Array.Clear(OutBuffer, 0, 64);
            OutBuffer[0] = Global.Global_Variable.gu8ReportID;
            // Carries the same 0xF2 code and flag as Set_Test_Mode_USB, wrapped in a TP_Command
            // frame where byte 2 counts the two bytes at indexes 4 and 5.
            OutBuffer[1] = CommandHeader.TP_Command;
            OutBuffer[2] = 0x02;
            OutBuffer[3] = 0x00;
            OutBuffer[4] = 0xF2;
            if (s32TestModeKey == 0)
                OutBuffer[5] = 0x00;
            else
                OutBuffer[5] = 0x01;

            return (UsbHid.WriteDevice(ref OutBuffer));
        }

        /**
         * Set All Node Initial
         */
        public bool Set_AllNode_Initial(ref KK_USB.USBHID UsbHid, byte bDataState)
        {
            Array.Clear(OutBuffer, 0, 64);
            OutBuffer[0] = Global.Global_Variable.gu8ReportID;
            OutBuffer[1] = CommandHeader.TP_Command;
            // Four counted bytes at indexes 4 to 7: CDCInitial, the data state, a zero, and
            // ReadAllNode.
            OutBuffer[2] = 0x04;
            OutBuffer[3] = 0x00;
            OutBuffer[4] = TPCommandCode.CDCInitial;
            OutBuffer[5] = bDataState;
            OutBuffer[6] = 0x00;
            OutBuffer[7] = TPCommandCode.ReadAllNode;

            return (UsbHid.WriteDevice(ref OutBuffer));
        }

        /**
         * Set All Node Initial
         */
        public bool Set_AllNode_Initial_Parameter(ref KK_USB.USBHID UsbHid, byte bDataState, byte Parameter)
        {
            Array.Clear(OutBuffer, 0, 64);
            OutBuffer[0] = Global.Global_Variable.gu8ReportID;
            OutBuffer[1] = CommandHeader.TP_Command;
            // Same frame as Set_AllNode_Initial plus one byte, so the count grows from 4 to 5 to
            // cover Parameter at index 8.
            OutBuffer[2] = 0x05;
            OutBuffer[3] = 0x00;
            OutBuffer[4] = TPCommandCode.CDCInitial;
            OutBuffer[5] = bDataState;
            OutBuffer[6] = 0x00;
            OutBuffer[7] = TPCommandCode.ReadAllNode;
            OutBuffer[8] = Parameter;

            return (UsbHid.WriteDevice(ref OutBuffer));
        }
        /**
         * Set Far-Near Node Initial
         */
        public bool Set_FarNearNode_Initial(ref KK_USB.USBHID UsbHid)
        {
            Array.Clear(OutBuffer, 0, 64);
            OutBuffer[0] = Global.Global_Variable.gu8ReportID;
            OutBuffer[1] = CommandHeader.TP_Command;
            // Eight counted bytes: the four-byte CDCInitial prefix used by Set_AllNode_Initial,
            // then X and Y of both peaks.
            OutBuffer[2] = 0x08;
            OutBuffer[3] = 0x00;
            OutBuffer[4] = TPCommandCode.CDCInitial;
            OutBuffer[5] = TP_Data_State.Far_Near_Nodes;
            OutBuffer[6] = 0x00;
            OutBuffer[7] = TPCommandCode.ReadAllNode;
            // Each coordinate is cast to byte, so only its low eight bits go out; a coordinate of
            // 260 would be sent as 4.
            OutBuffer[8] = (byte)Global.PeakPoint.Peak1.X;
            OutBuffer[9] = (byte)Global.PeakPoint.Peak1.Y;
            OutBuffer[10] = (byte)Global.PeakPoint.Peak2.X;
            OutBuffer[11] = (byte)Global.PeakPoint.Peak2.Y;

            return (UsbHid.WriteDevice(ref OutBuffer));
        }

        /**
         * Set Delat-C Node Initial
         */
        public bool Set_Smallest_DeltaC_Initial(ref KK_USB.USBHID UsbHid, int FrameCount)
        {
            Array.Clear(OutBuffer, 0, 64);
            OutBuffer[0] = Global.Global_Variable.gu8ReportID;
            OutBuffer[1] = CommandHeader.TP_Command;
            OutBuffer[2] = 0x06;
            OutBuffer[3] = 0x00;
            OutBuffer[4] = TPCommandCode.CDCInitial;
            OutBuffer[5] = TP_Data_State.Min_DeltaC;
            OutBuffer[6] = 0x00;
            OutBuffer[7] = TPCommandCode.ReadAllNode;
            // FrameCount goes out as 16 bits, low byte first: 300 (0x012C) sends 0x2C, then 0x01.
            // Bits above 16 are dropped, so 70000 (0x11170) arrives as 0x1170, which is 4464.
            OutBuffer[8] = (byte)(FrameCount & 0xFF);
            OutBuffer[9] = (byte)((FrameCount >> 8) & 0xFF);

            return (UsbHid.WriteDevice(ref OutBuffer));
        }

        /**
         * Read all point X
         */
        public bool Read_X_AllPoint_USB(ref KK_USB.USBHID UsbHid)
        {
            // The read requests in this group only send the request. No wait happens here, so the
            // node data must be collected by whatever reads the device afterwards.
            Array.Clear(OutBuffer, 0, 64);
            OutBuffer[0] = Global.Global_Variable.gu8ReportID;
            OutBuffer[1] = CommandHeader.TP_Command;
            OutBuffer[2] = 0x01;
            OutBuffer[3] = 0x3C;
            OutBuffer[4] = TPCommandCode.ReadAllNode;

            return (UsbHid.WriteDevice(ref OutBuffer));
        }

        /**
         * Read far-near Node
         */
        public bool Read_FarNear_Node(ref KK_USB.USBHID UsbHid)
        {
            Array.Clear(OutBuffer, 0, 64);
            OutBuffer[0] = Global.Global_Variable.gu8ReportID;
            OutBuffer[1] = CommandHeader.TP_Command;
            OutBuffer[2] = 0x01;
            OutBuffer[3] = 0x04;
            OutBuffer[4] = TPCommandCode.ReadAllNode;

            return (UsbHid.WriteDevice(ref OutBuffer));
        }

        /**
         * Read Min Delta-C
         */
        public bool Read_MinDeltaC(ref KK_USB.USBHID UsbHid)
        {
            Array.Clear(OutBuffer, 0, 64);
            OutBuffer[0] = Global.Global_Variable.gu8ReportID;
            OutBuffer[1] = CommandHeader.TP_Command;
            OutBuffer[2] = 0x01;
            // Read_X_AllPoint_USB, Read_FarNear_Node, Read_MinDeltaC and Read_X_AllPoint_SC send
            // the same frame except for byte 3 (0x3C, 0x04, 0x03 and 0x00).
            OutBuffer[3] = 0x03;
            OutBuffer[4] = TPCommandCode.ReadAllNode;

            return (UsbHid.WriteDevice(ref OutBuffer));
        }

        /// <summary>
        /// Request for node data in which the caller sets byte 3 (default 0x20, i.e. 32) and
        /// chooses whether byte 2 counts the ReadAllNode code.
        /// </summary>
        public bool Read_X_AllPoint_I2C(ref KK_USB.USBHID UsbHid, bool bolFirstData, Byte ReturnLength = 0x20)
        {
            Array.Clear(OutBuffer, 0, 64);
            OutBuffer[0] = Global.Global_Variable.gu8ReportID;
            OutBuffer[1] = CommandHeader.TP_Command;
            // With bolFirstData false, byte 2 is 0, so the count covers no bytes even though index
            // 4 still holds ReadAllNode.
            if (bolFirstData == true)
                OutBuffer[2] = 0x01;
            else
                OutBuffer[2] = 0x00;
            OutBuffer[3] = ReturnLength;
            OutBuffer[4] = TPCommandCode.ReadAllNode;

            return (UsbHid.WriteDevice(ref OutBuffer));
        }

        /**
         * Read Short Circuit x-Axis Data and y-Axis Data
         */
        public bool Read_X_AllPoint_SC(ref KK_USB.USBHID UsbHid)
        {
            Array.Clear(OutBuffer, 0, 64);
            OutBuffer[0] = Global.Global_Variable.gu8ReportID;
            OutBuffer[1] = CommandHeader.TP_Command;
            OutBuffer[2] = 0x01;
            OutBuffer[3] = 0x00;
            OutBuffer[4] = TPCommandCode.ReadAllNode;

            return (UsbHid.WriteDevice(ref OutBuffer));
        }

        /**
         * Read State of Node Data Type
         */
        public bool Read_Data_State(ref KK_USB.USBHID UsbHid)
        {
            // Read_Data_State is the only node-data request in the file that waits for its reply;
            // it follows the same write-then-wait pattern as the getters.
            bool bRet = true;

            Array.Clear(OutBuffer, 0, 64);
            OutBuffer[0] = Global.Global_Variable.gu8ReportID;
            OutBuffer[1] = CommandHeader.TP_Command;
            OutBuffer[2] = 0x01;
            OutBuffer[3] = 0x04;
            OutBuffer[4] = TPCommandCode.DataInfo;

            bRet = UsbHid.WriteDevice(ref OutBuffer);

            if (bRet == false)
                return (bRet);

            if (WaitforRightReturn() == false)
                return (false);

            return (bRet);
        }

        /**
         * Set HW and SOP parameters for MP Test
         */
        public bool Set_HW_SOP_Initial(ref KK_USB.USBHID UsbHid, string TPLCatagory, bool bolBKEnable, bool bolReadEnable)
        {
            // Packs the tuning parameters into one HWTuning frame. Whether the device is then
            // waited on depends on bolReadEnable.
            bool bRet = true;
            Array.Clear(OutBuffer, 0, 64);
            OutBuffer[0] = Global.Global_Variable.gu8ReportID;
            OutBuffer[1] = CommandHeader.TP_Command;
            OutBuffer[4] = TPCommandCode.HWTuning;
            // With reading on, byte 2 counts only indexes 4 and 5, and byte 5 is 1. With reading
            // off, 0x1A (26) counts indexes 4 to 29, the whole parameter block. Bytes from index 6
            // on are filled in both cases.
            if(bolReadEnable == true)
            {
                OutBuffer[2] = 0x02;
                OutBuffer[3] = 0x16;
                OutBuffer[5] = 0x01;
            }
            else
            {
                OutBuffer[2] = 0x1A;
                OutBuffer[3] = 0x00;
                OutBuffer[5] = 0x00;
            }
            if (bolBKEnable == true)
                OutBuffer[6] = 0x01;
            else
                OutBuffer[6] = 0x00;
            // Only the low byte of u16SetChannel_Enable is sent. The channel block further down is
            // written only when the full value equals 1.
            OutBuffer[7] = (byte)Global.Global_Struct.ParameterBuffer.u16SetChannel_Enable;

            // Each parameter takes the ControlVariable value when it is non-zero and otherwise
            // falls back to ParameterBuffer. So a zero in ControlVariable means the stored value
            // is used, and a zero cannot be sent through that path.
            OutBuffer[8] = (Global.ControlVariable.u16MC_TXPW != 0) ? (byte)Global.ControlVariable.u16MC_TXPW : (byte)Global.Global_Struct.ParameterBuffer.u16MC_TXPW;
            // Two-byte values go low byte first: 0x0123 gives 0x23, then 0x01. Both halves test
            // the same ControlVariable field, so they always come from the same source.
            OutBuffer[9] = (Global.ControlVariable.u16MC_TXPW != 0) ? (byte)(Global.ControlVariable.u16MC_TXPW >> 8) : (byte)(Global.Global_Struct.ParameterBuffer.u16MC_TXPW >> 8);
            OutBuffer[10] = (Global.ControlVariable.u16SC_TXPW != 0) ? (byte)Global.ControlVariable.u16SC_TXPW : (byte)Global.Global_Struct.ParameterBuffer.u16SC_TXPW;
            OutBuffer[11] = (Global.ControlVariable.u16SC_TXPW != 0) ? (byte)(Global.ControlVariable.u16SC_TXPW >> 8) : (byte)(Global.Global_Struct.ParameterBuffer.u16SC_TXPW >> 8);
            OutBuffer[12] = (Global.ControlVariable.u16NODP != 0) ? (byte)Global.ControlVariable.u16NODP : (byte)Global.Global_Struct.ParameterBuffer.u16NODP;

            // The gain and count fields are single bytes, so only the low eight bits of each
            // 16-bit value are sent; 0x0105 would go out as 0x05.
            OutBuffer[13] = (Global.ControlVariable.u16MC_Gain_RF != 0) ? (byte)Global.ControlVariable.u16MC_Gain_RF : (byte)Global.Global_Struct.ParameterBuffer.u16MC_Gain_RF;
            OutBuffer[14] = (Global.ControlVariable.u16MC_Gain_RINT != 0) ? (byte)Global.ControlVariable.u16MC_Gain_RINT : (byte)Global.Global_Struct.ParameterBuffer.u16MC_Gain_RINT;
            OutBuffer[15] = (Global.ControlVariable.u16SCX_Gain_RF != 0) ? (byte)Global.ControlVariable.u16SCX_Gain_RF : (byte)Global.Global_Struct.ParameterBuffer.u16SC_X_Gain_RF;
            OutBuffer[16] = (Global.ControlVariable.u16SCX_Gain_RINT != 0) ? (byte)Global.ControlVariable.u16SCX_Gain_RINT : (byte)Global.Global_Struct.ParameterBuffer.u16SC_X_Gain_RINT;
            OutBuffer[17] = (Global.ControlVariable.u16SCY_Gain_RF != 0) ? (byte)Global.ControlVariable.u16SCY_Gain_RF : (byte)Global.Global_Struct.ParameterBuffer.u16SC_Y_Gain_RF;
            OutBuffer[18] = (Global.ControlVariable.u16SCY_Gain_RINT != 0) ? (byte)Global.ControlVariable.u16SCY_Gain_RINT : (byte)Global.Global_Struct.ParameterBuffer.u16SC_Y_Gain_RINT;

            OutBuffer[19] = (Global.ControlVariable.u16MC_BK_Cnt != 0) ? (byte)Global.ControlVariable.u16MC_BK_Cnt : (byte)Global.Global_Struct.ParameterBuffer.u16MC_BK_Cnt;
            OutBuffer[20] = (Global.ControlVariable.u16SCX_BK_Cnt != 0) ? (byte)Global.ControlVariable.u16SCX_BK_Cnt : (byte)Global.Global_Struct.ParameterBuffer.u16SC_X_BK_Cnt;
            OutBuffer[21] = (Global.ControlVariable.u16SCY_BK_Cnt != 0) ? (byte)Global.ControlVariable.u16SCY_BK_Cnt : (byte)Global.Global_Struct.ParameterBuffer.u16SC_Y_BK_Cnt;
            // The TDF values are two-byte fields, low byte first, chosen as a pair in the same way
            // as the TXPW fields.
            OutBuffer[22] = (Global.ControlVariable.u16MC_TDF_TDB != 0) ? (byte)Global.ControlVariable.u16MC_TDF_TDB : (byte)Global.Global_Struct.ParameterBuffer.u16MC_TDF_TDB;
            OutBuffer[23] = (Global.ControlVariable.u16MC_TDF_TDB != 0) ? (byte)(Global.ControlVariable.u16MC_TDF_TDB >> 8) : (byte)(Global.Global_Struct.ParameterBuffer.u16MC_TDF_TDB >> 8);
            OutBuffer[24] = (Global.ControlVariable.u16SC_TDF != 0) ? (byte)Global.ControlVariable.u16SC_TDF : (byte)Global.Global_Struct.ParameterBuffer.u16SC_TDF;
            OutBuffer[25] = (Global.ControlVariable.u16SC_TDF != 0) ? (byte)(Global.ControlVariable.u16SC_TDF >> 8) : (byte)(Global.Global_Struct.ParameterBuffer.u16SC_TDF >> 8);

            // When the value isn't 1, bytes 26 to 29 stay zero from the clear at the top.
            if (Global.Global_Struct.ParameterBuffer.u16SetChannel_Enable == 1)
            {
                OutBuffer[26] = (byte)Global.Global_Struct.ParameterBuffer.u16TX_StartCH;
                OutBuffer[27] = (byte)(Global.Global_Struct.ParameterBuffer.u16TX_EndCH);
                OutBuffer[28] = (byte)Global.Global_Struct.ParameterBuffer.u16RX_StartCH;
                OutBuffer[29] = (byte)(Global.Global_Struct.ParameterBuffer.u16RX_EndCH);
            }

            // Only the read form waits for the echo. The write-only form returns as soon as
            // WriteDevice reports.
            if (bolReadEnable == true)
            {
                bRet = UsbHid.WriteDevice(ref OutBuffer);

                if (bRet == false)
                    return (bRet);

                if (WaitforRightReturn() == false)
                    return (false);
            }
            else
                bRet = UsbHid.WriteDevice(ref OutBuffer);

            return (bRet);
        }

        /**
         * Get Dummy command
         */
        public bool Get_DummyCommand(ref KK_USB.USBHID UsbHid)
        {
            Array.Clear(OutBuffer, 0, 64);
            OutBuffer[0] = Global.Global_Variable.gu8ReportID;
            OutBuffer[1] = CommandHeader.TP_Command;
            OutBuffer[2] = 0x01;
            OutBuffer[3] = 0x04;
            // The command code here is a literal, not a TPCommandCode member, and no wait follows.
            OutBuffer[4] = 0x40;

            return (UsbHid.WriteDevice(ref OutBuffer));
        }

        /**
         * Set DAC parameter for Mutual
         */
        public bool Set_Mutual_DAC(ref KK_USB.USBHID UsbHid)
        {
            Array.Clear(OutBuffer, 0, 64);
            OutBuffer[0] = Global.Global_Variable.gu8ReportID;
            OutBuffer[1] = CommandHeader.TP_Command;
            OutBuffer[2] = 0x16;
            OutBuffer[3] = 0x00;
            OutBuffer[4] = TPCommandCode.Set_DAC;

            // Selector 3 leads 22 counted bytes: for each peak, a start X and Y followed by four
            // P/N pairs.
            OutBuffer[5] = 0x03;
            OutBuffer[6] = (byte)Global.PeakPoint.Peak1DACStart.X;
            OutBuffer[7] = (byte)Global.PeakPoint.Peak1DACStart.Y;
            // Each value is cast to byte, so only its low eight bits are sent.
            OutBuffer[8] = (byte)Global.PeakPoint.Peak1_1PDAC;
            OutBuffer[9] = (byte)Global.PeakPoint.Peak1_1NDAC;
            OutBuffer[10] = (byte)Global.PeakPoint.Peak1_2PDAC;
            OutBuffer[11] = (byte)Global.PeakPoint.Peak1_2NDAC;
            OutBuffer[12] = (byte)Global.PeakPoint.Peak1_3PDAC;
            OutBuffer[13] = (byte)Global.PeakPoint.Peak1_3NDAC;
            OutBuffer[14] = (byte)Global.PeakPoint.Peak1_4PDAC;
            OutBuffer[15] = (byte)Global.PeakPoint.Peak1_4NDAC;

            OutBuffer[16] = (byte)Global.PeakPoint.Peak2DACStart.X;
            OutBuffer[17] = (byte)Global.PeakPoint.Peak2DACStart.Y;
            OutBuffer[18] = (byte)Global.PeakPoint.Peak2_1PDAC;
            OutBuffer[19] = (byte)Global.PeakPoint.Peak2_1NDAC;
            OutBuffer[20] = (byte)Global.PeakPoint.Peak2_2PDAC;
            OutBuffer[21] = (byte)Global.PeakPoint.Peak2_2NDAC;
            OutBuffer[22] = (byte)Global.PeakPoint.Peak2_3PDAC;
            OutBuffer[23] = (byte)Global.PeakPoint.Peak2_3NDAC;
            OutBuffer[24] = (byte)Global.PeakPoint.Peak2_4PDAC;
            OutBuffer[25] = (byte)Global.PeakPoint.Peak2_4NDAC;

            return (UsbHid.WriteDevice(ref OutBuffer));
        }

        /**
         * Set DAC parameter for Self
         */
        public bool Set_Self_DAC(ref KK_USB.USBHID UsbHid)
        {
            Array.Clear(OutBuffer, 0, 64);
            OutBuffer[0] = Global.Global_Variable.gu8ReportID;
            OutBuffer[1] = CommandHeader.TP_Command;
            OutBuffer[2] = 0x0E;
            OutBuffer[3] = 0x00;
            OutBuffer[4] = TPCommandCode.Set_DAC;

            // Selector 2 leads 14 counted bytes.
            OutBuffer[5] = 0x02;
            // The X coordinates of both peaks go first, each followed by its _1 pair. The Y
            // coordinates follow, each with its _2 pair.
            OutBuffer[6] = (byte)Global.PeakPoint.Peak1.X;
            OutBuffer[7] = (byte)Global.PeakPoint.Peak1_1PDAC;
            OutBuffer[8] = (byte)Global.PeakPoint.Peak1_1NDAC;
            OutBuffer[9] = (byte)Global.PeakPoint.Peak2.X;
            OutBuffer[10] = (byte)Global.PeakPoint.Peak2_1PDAC;
            OutBuffer[11] = (byte)Global.PeakPoint.Peak2_1NDAC;
            OutBuffer[12] = (byte)Global.PeakPoint.Peak1.Y;
            OutBuffer[13] = (byte)Global.PeakPoint.Peak1_2PDAC;
            OutBuffer[14] = (byte)Global.PeakPoint.Peak1_2NDAC;
            OutBuffer[15] = (byte)Global.PeakPoint.Peak2.Y;
            OutBuffer[16] = (byte)Global.PeakPoint.Peak2_2PDAC;
            OutBuffer[17] = (byte)Global.PeakPoint.Peak2_2NDAC;

            return (UsbHid.WriteDevice(ref OutBuffer));
        }


        /**
         * Send the I2C bridge enable
         */
        public bool Set_Bridge_Slave_Enabled(ref KK_USB.USBHID UsbHid)
        {
            Array.Clear(OutBuffer, 0, 64);
            OutBuffer[0] = Global.Global_Variable.gu8ReportID;
            // The bridge frames put 0xA1 at byte 1 instead of the TP_Command header and a sub-code
            // at byte 2; none of them waits for a reply.
            OutBuffer[1] = 0xA1;
            OutBuffer[2] = 0x0B;
            OutBuffer[3] = 0x00;
            OutBuffer[4] = 0x00;
            OutBuffer[5] = 0x00;

            return (UsbHid.WriteDevice(ref OutBuffer));
        }

        /**
         * Set device exit bootloader
         */
        public bool Set_Bridge_Initial_2(ref KK_USB.USBHID UsbHid)
        {
            Array.Clear(OutBuffer, 0, 64);
            OutBuffer[0] = Global.Global_Variable.gu8ReportID;
            // Byte for byte, this is the frame Set_Engineer_Mode sends for key 0;
            // Set_Bridge_Initial_3 matches it for a non-zero key.
            OutBuffer[1] = 0xF1;
            OutBuffer[2] = 0x00;
            OutBuffer[3] = 0x00;
            OutBuffer[4] = 0x00;
            OutBuffer[5] = 0x00;

            return (UsbHid.WriteDevice(ref OutBuffer));
        }

        /**
         * Set device exit bootloader
         */
        public bool Set_Bridge_Initial_3(ref KK_USB.USBHID UsbHid)
        {
            Array.Clear(OutBuffer, 0, 64);
            OutBuffer[0] = Global.Global_Variable.gu8ReportID;
            OutBuffer[1] = 0xF1;
            OutBuffer[2] = 0x01;
            OutBuffer[3] = 0x00;
            OutBuffer[4] = 0x00;
            OutBuffer[5] = 0x00;

            return (UsbHid.WriteDevice(ref OutBuffer));
        }

        /**
         * Set I2C bridge speed
         */
        public bool Set_Bridge_Initial_4(ref KK_USB.USBHID UsbHid)
        {
            Array.Clear(OutBuffer, 0, 64);
            OutBuffer[0] = Global.Global_Variable.gu8ReportID;
            OutBuffer[1] = 0xA1;
            OutBuffer[2] = 0x00;
            OutBuffer[3] = 0x82;
            OutBuffer[4] = 0x01;
            OutBuffer[5] = 0x10;
            // Byte 6 is left zero by the clear; only bytes 7 and 8 are set after the sub-code
            // block.
            OutBuffer[7] = 0x81;
            OutBuffer[8] = 0x82;

            return (UsbHid.WriteDevice(ref OutBuffer));
        }

        /**
         * Set device exit bootloader
         */
        public bool Set_Bridge_Initial_5(ref KK_USB.USBHID UsbHid)
        {
            Array.Clear(OutBuffer, 0, 64);
            OutBuffer[0] = Global.Global_Variable.gu8ReportID;
            OutBuffer[1] = 0xA1;
            OutBuffer[2] = 0x06;
            OutBuffer[3] = 0x00;
            OutBuffer[4] = 0x01;
            OutBuffer[5] = 0x00;

            return (UsbHid.WriteDevice(ref OutBuffer));
        }

        /**
         * Set I2C bridge initial
         */
        public bool Set_Bridge_Initial_6(ref KK_USB.USBHID UsbHid)
        {
            Array.Clear(OutBuffer, 0, 64);
            OutBuffer[0] = Global.Global_Variable.gu8ReportID;
            OutBuffer[1] = 0xA1;
            OutBuffer[2] = 0x03;
            OutBuffer[3] = 0x00;
            OutBuffer[4] = 0x00;
            OutBuffer[5] = 0x00;

            return (UsbHid.WriteDevice(ref OutBuffer));
        }

        /**
         * Send the I2C slave disable
         */
        public bool Set_Bridge_I2C_Slave_Disabled(ref KK_USB.USBHID UsbHid)
        {
            Array.Clear(OutBuffer, 0, 64);
            OutBuffer[0] = Global.Global_Variable.gu8ReportID;
            OutBuffer[1] = 0xA1;
            OutBuffer[2] = 0x05;
            OutBuffer[3] = 0x00;
            OutBuffer[4] = 0x00;
            OutBuffer[5] = 0x00;

            return (UsbHid.WriteDevice(ref OutBuffer));
        }

        /**
         * Set device WelroVik protocol mode
         */
        public bool Set_WelroVik_Protocol_Mode(ref KK_USB.USBHID UsbHid)
        {
            Array.Clear(OutBuffer, 0, 64);
            OutBuffer[0] = Global.Global_Variable.gu8ReportID;
            // Two counted bytes, 0xF4 and 0x51, in a TP_Command frame, sent without a reply wait.
            OutBuffer[1] = CommandHeader.TP_Command;
            OutBuffer[2] = 0x02;
            OutBuffer[3] = 0x00;
            OutBuffer[4] = 0xF4;
            OutBuffer[5] = 0x51;

            return (UsbHid.WriteDevice(ref OutBuffer));
        }

        /// <summary>
        /// Polls the shared read buffer, which this method never fills. It needs another path to
        /// store the device's reply in InBuffer and set gbolProcessedData while the loop runs. A
        /// reply matches when its byte 2 echoes the command byte at OutBuffer[4]. Returns false on
        /// timeout, on a mismatched echo, or when byte 1 is 0xF0; true takes the reply, clearing
        /// gbolProcessedData.
        /// </summary>
        private bool WaitforRightReturn()
        {
            int StartTime;

            // TickCount is in milliseconds, so ReadTimeOut is measured in milliseconds. In the
            // default unchecked context the subtraction stays correct across a TickCount wrap.
            StartTime = Environment.TickCount;
            do
            {
                // Being a do-while, the loop checks the buffer at least once, even when
                // ReadTimeOut is zero or negative.
                Global.Global_Function.Delay_us(10);

                // Add BL busy protocol
                if (InBuffer[1] == CommandHeader.I2CError)
                    break;

                // Both conditions are needed, because InBuffer can still hold an older reply whose
                // byte 2 happens to match.
                if ((OutBuffer[4] == InBuffer[2]) && (Global.Global_Variable.gbolProcessedData == true))
                    break;
            }
            while ((Environment.TickCount - StartTime) < Global.Global_Variable.ReadTimeOut);
            

            // Add BL busy protocol
            if (InBuffer[1] == CommandHeader.I2CError)
                return (false);

            // A reply counts once: the flag is cleared when it is taken, so a repeated command
            // with no new reply times out instead of taking the old one.
            if ((OutBuffer[4] != InBuffer[2]) || (Global.Global_Variable.gbolProcessedData == false))
                return (false);
            else
            {
                Global.Global_Variable.gbolProcessedData = false;
                return (true);
            }
        }
    }
}
