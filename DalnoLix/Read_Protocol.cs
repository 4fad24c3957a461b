/*
 * Decodes input reports from a touch controller, taken from the shared
 * Global_Variable.gabReadBuffer, into shared global state. Read_Cmd checks the report ID in byte
 * 0, then branches on the main command in byte 1 and the sub-command in byte 2. For a ReadAllNode
 * reply it picks a reader by the current bCDC_DataState and by whether the device PID marks the
 * I2C path. Each reader takes its start position from bytes 4 and 5, unpacks payload values from
 * byte 6 onward into raw, self-capacitance or DAC arrays, and raises gbolHaveGetOneFrame once the
 * last node arrives. The flags gbolProcessedData, gbolHaveGetOnePackage and gbolHaveGetOneFrame
 * are the signals for polling code, and this code only ever sets them to true.
 */
using System.Windows.Forms;
using USBDevice;
using Global;
using LanneZo;
namespace DalnoLix
{
    /// <summary>
    /// Keeps no per-frame state of its own: the progress of a multi-report frame lives in each
    /// report's header bytes and in the global bolSC_SelX flag, so each received report must be
    /// passed through Read_Cmd in arrival order.
    /// </summary>
    public class Read_Protocol
    {
        /// <summary>
        /// Entry point for one received report. stScanCh is passed by ref, but only its
        /// u16SensingNb and u16DrivingNb are read, as the grid size for open-raw frames; every
        /// other grid reader sizes the grid from the _SYS_OTHERS channel counts, which a
        /// GET_RX_TX_MUX reply fills in.
        /// </summary>
        public void Read_Cmd(ref Global.ParameterStruct.Scan_Channel stScanCh)
        {

            // A report whose first byte differs from gu8ReportID is ignored entirely, so no flag
            // is set for it, not even gbolProcessedData.
            if (Global_Variable.gabReadBuffer[0] != Global_Variable.gu8ReportID)
            {
                return; //Filled Data  is wrong
            }
            // Byte layout: 0 is the report ID, 1 the main command, 2 the sub-command, 3 a further
            // qualifier that only GET_MC_PW reads, and 4 onward the payload.
            byte u8MainCMD = Global_Variable.gabReadBuffer[1];
            byte u8SubCMD = Global_Variable.gabReadBuffer[2];
            byte u8SubSubCMD = Global_Variable.gabReadBuffer[3];
            switch (u8MainCMD)
            {
                // An I2C error reply only clears SendCommandResult; it does not set
                // gbolProcessedData.
                case CommandHeader.I2CError:
                    Global_Variable.SendCommandResult = false; //For I2C
                    break;
                // Any main command other than I2CError and CDC_INIT matches no case and leaves all
                // state unchanged.
                case (byte)CDC_DATA.CDC_INIT:
                    {
                        switch (u8SubCMD)
                        {
                            case (byte)CDC_INIT.GET_RX_TX_MUX:
                                // Resolutions are little-endian 16-bit values: byte 4 = 0x20 and
                                // byte 5 = 0x03 give 0x0320 = 800. The shift binds tighter than |,
                                // so the high byte is moved before the OR.
                                Global_Variable.gu16Resolution_X=(ushort)(Global_Variable.gabReadBuffer[4] | Global_Variable.gabReadBuffer[5] << 8);
                                Global_Variable.gu16Resolution_Y = (ushort)(Global_Variable.gabReadBuffer[6] | Global_Variable.gabReadBuffer[7] << 8);
                                // These two counts set the row length and row count that the MC,
                                // SC and DAC readers below compare against to find the end of a
                                // frame.
                                Global._SYS_OTHERS.gu8Sense_Ch_NUM=Global_Variable.gabReadBuffer[8];
                                Global._SYS_OTHERS.gu8Drive_Ch_NUM=Global_Variable.gabReadBuffer[9];
                                break;
                            case (byte)CDC_INIT.GET_FW_VER:
                                // Unlike the little-endian fields, the firmware version is
                                // big-endian over bytes 4-7: 0x01, 0x02, 0x03, 0x04 give
                                // 0x01020304.
                                Global_Variable.gu32Core_Version = ((uint)Global_Variable.gabReadBuffer[4] << 24) + ((uint)Global_Variable.gabReadBuffer[5] << 16) + ((uint)Global_Variable.gabReadBuffer[6] << 8) + (uint)Global_Variable.gabReadBuffer[7];
                                break;
                            case (byte)CDC_INIT.GET_PTL_VER:
                                // The protocol version packs three big-endian bytes 4-6 into the
                                // low 24 bits: 0x01, 0x05, 0x00 give 0x010500.
                                Global_Variable.gu32Protocol_Version = ((uint)Global_Variable.gabReadBuffer[4] << 16) + ((uint)Global_Variable.gabReadBuffer[5] << 8) + (uint)Global_Variable.gabReadBuffer[6];
                                break;
                            case (byte)CDC_INIT.GET_SPECIAL_DATA:
                                Get_Panel_DataState();
                                break;
                            // This case value comes from TPCommandCode rather than CDC_INIT but is
                            // matched against the same sub-command byte; the kernel version is
                            // little-endian in bytes 4-5.
                            case TPCommandCode.MCU_Kernel_Ver:
                                Global_Variable.gu16MCU_Version = (ushort)(Global_Variable.gabReadBuffer[4] | Global_Variable.gabReadBuffer[5] << 8);
                                break;
                            // The reply carries no tag for its data kind; its meaning comes from
                            // bCDC_DataState, so that state must already match the request when
                            // the reply arrives. A state matching none of the branches drops the
                            // payload, but gbolProcessedData is still set.
                            case TPCommandCode.ReadAllNode:
                                {
                                    if (Global_Variable.bCDC_DataState == TP_Data_State.MC_OPEN_RAW)
                                    {
                                        // A device PID equal to IXBENIX_I2C_PID selects the
                                        // I2C layout with its smaller packets; any other PID uses
                                        // the USB layout.
                                        if (Global_Variable.gs16UsbDevicePID == IXBENIX_USB_Parameters.IXBENIX_I2C_PID)
                                        {
                                            // Open-raw frames take their dimensions from stScanCh
                                            // instead of the _SYS_OTHERS counts.
                                            Read_MC_OpenRaw_I2C(stScanCh.u16SensingNb, stScanCh.u16DrivingNb);
                                        }
                                        else
                                        {
                                            Read_MC_OpenRaw_USB(stScanCh.u16SensingNb, stScanCh.u16DrivingNb);
                                        }

                                    }
                                    else if (Global_Variable.bCDC_DataState == TP_Data_State.MC_AD_RAW)
                                    {
                                        if (Global_Variable.gs16UsbDevicePID == IXBENIX_USB_Parameters.IXBENIX_I2C_PID)
                                        {
                                            Read_X_All_Point_I2C();
                                        }
                                        else
                                        {
                                            Read_X_All_Point_USB();
                                        }
                                    }
                                    else if (Global_Variable.bCDC_DataState == TP_Data_State.SC_AD_RAW)
                                    {
                                        if (Global_Variable.gs16UsbDevicePID == IXBENIX_USB_Parameters.IXBENIX_I2C_PID)
                                        {
                                            Read_SC_All_Point_I2C();
                                        }
                                        else
                                        {
                                            Read_SC_All_Point_USB();
                                        }

                                    }
                                    else if (Global_Variable.bCDC_DataState == TP_Data_State.MC_PDAC)
                                    {
                                        if (Global_Variable.gs16UsbDevicePID == IXBENIX_USB_Parameters.IXBENIX_I2C_PID)
                                        {
                                            // One reader serves both polarities; its mode argument
                                            // picks gas8MC_DAC_P or gas8MC_DAC_N.
                                            Read_MC_DAC_I2C(TP_Data_State.MC_PDAC);
                                        }
                                        else
                                        {
                                            Read_MC_DAC_USB(TP_Data_State.MC_PDAC);
                                        }

                                    }
                                    else if (Global_Variable.bCDC_DataState == TP_Data_State.MC_NDAC)
                                    {
                                        if (Global_Variable.gs16UsbDevicePID == IXBENIX_USB_Parameters.IXBENIX_I2C_PID)
                                        {
                                            Read_MC_DAC_I2C(TP_Data_State.MC_NDAC);
                                        }
                                        else
                                        {
                                            Read_MC_DAC_USB(TP_Data_State.MC_NDAC);
                                        }
                                    }
                                    else if (Global_Variable.bCDC_DataState == TP_Data_State.SC_PDAC)
                                    {
                                        if (Global_Variable.gs16UsbDevicePID == IXBENIX_USB_Parameters.IXBENIX_I2C_PID)
                                        {
                                            Read_SC_DACP_I2C();
                                        }
                                        else
                                        {
                                            // On USB one reader handles both SC DAC polarities and
                                            // chooses the target array from bCDC_DataState itself,
                                            // while the I2C path has separate P and N readers.
                                            Read_SC_DAC_USB();
                                        }
                                    }
                                    else if (Global_Variable.bCDC_DataState == TP_Data_State.SC_NDAC)
                                    {
                                        if (Global_Variable.gs16UsbDevicePID == IXBENIX_USB_Parameters.IXBENIX_I2C_PID)
                                        {
                                            Read_SC_DACN_I2C();
                                        }
                                        else
                                        {
                                            Read_SC_DAC_USB();
                                        }
                                    }
                                    else if (Global_Variable.bCDC_DataState == TP_Data_State.Far_Near_Nodes)
                                    {
                                        // Two little-endian 16-bit peak values sit in bytes 4-7;
                                        // the whole result fits in one report, so the frame is
                                        // marked complete at once.
                                        Global_Variable.gai32PeakRaw[0] = Global_Variable.gabReadBuffer[4] + (Global_Variable.gabReadBuffer[5] << 8);
                                        Global_Variable.gai32PeakRaw[1] = Global_Variable.gabReadBuffer[6] + (Global_Variable.gabReadBuffer[7] << 8);
                                        Global_Variable.gbolHaveGetOneFrame = true;
                                    }
                                    else if (Global_Variable.bCDC_DataState == TP_Data_State.Min_DeltaC)
                                    {
                                        // Each smallest delta-C is a single unsigned byte (0-255),
                                        // not a 16-bit value.
                                        Global_Variable.gi32MC_SmallestDeltaC = Global_Variable.gabReadBuffer[4];
                                        Global_Variable.gi32SCX_SmallestDeltaC = Global_Variable.gabReadBuffer[5];
                                        Global_Variable.gi32SCY_SmallestDeltaC = Global_Variable.gabReadBuffer[6];
                                        Global_Variable.gbolHaveGetOneFrame = true;
                                    }
                                    break;
                                }
                            case (byte)CDC_INIT.CHECK_BUSY:
                                // Byte 4 is stored raw; its meaning is left to the code that polls
                                // gbSystemBusyCheck.
                                Global_Variable.gbSystemBusyCheck = Global_Variable.gabReadBuffer[4];
                                break;
                            case (byte)CDC_INIT.GET_MC_PW:
                                // The parameter block is copied only when byte 3 is non-zero; a
                                // zero leaves every INITIAL_PARAMETER field at its previous value.
                                if (u8SubSubCMD > 0)
                                {
                                    // Byte map: 4-5 u16MC_TXPW and 6-7 u16SC_TXPW, both
                                    // little-endian; 8-17 one byte each for the NODP, gain and BK
                                    // count fields; 18-21 two little-endian 16-bit values; 22-25
                                    // the TX and RX start and end channels.
                                    Global.INITIAL_PARAMETER.u16MC_TXPW = (ushort)(Global_Variable.gabReadBuffer[4] | Global_Variable.gabReadBuffer[5] << 8);
                                    Global.INITIAL_PARAMETER.u16SC_TXPW = (ushort)(Global_Variable.gabReadBuffer[6] | Global_Variable.gabReadBuffer[7] << 8);
                                    Global.INITIAL_PARAMETER.u16NODP = Global_Variable.gabReadBuffer[8];
                                    Global.INITIAL_PARAMETER.u16MC_Gain_RF = Global_Variable.gabReadBuffer[9];
                                    Global.INITIAL_PARAMETER.u16MC_Gain_RINT = Global_Variable.gabReadBuffer[10];
                                    Global.INITIAL_PARAMETER.u16SC_X_Gain_RF = Global_Variable.gabReadBuffer[11];
                                    Global.INITIAL_PARAMETER.u16SC_X_Gain_RINT = Global_Variable.gabReadBuffer[12];
                                    Global.INITIAL_PARAMETER.u16SC_Y_Gain_RF = Global_Variable.gabReadBuffer[13];
                                    Global.INITIAL_PARAMETER.u16SC_Y_Gain_RINT = Global_Variable.gabReadBuffer[14];
                                    Global.INITIAL_PARAMETER.u16MC_BK_Cnt = Global_Variable.gabReadBuffer[15];
                                    Global.INITIAL_PARAMETER.u16SC_X_BK_Cnt = Global_Variable.gabReadBuffer[16];
                                    Global.INITIAL_PARAMETER.u16SC_Y_BK_Cnt = Global_Variable.gabReadBuffer[17];
                                    Global.INITIAL_PARAMETER.u16MC_TDF_TDB = (ushort)(Global_Variable.gabReadBuffer[18] | Global_Variable.gabReadBuffer[19] << 8);
                                    Global.INITIAL_PARAMETER.u16SC_TDF = (ushort)(Global_Variable.gabReadBuffer[20] | Global_Variable.gabReadBuffer[21] << 8);
                                    Global.INITIAL_PARAMETER.u16TX_StartCh = Global_Variable.gabReadBuffer[22];
                                    Global.INITIAL_PARAMETER.u16TX_EndCh = Global_Variable.gabReadBuffer[23];
                                    Global.INITIAL_PARAMETER.u16RX_StartCh = Global_Variable.gabReadBuffer[24];
                                    Global.INITIAL_PARAMETER.u16RX_EndCh = Global_Variable.gabReadBuffer[25];
                                }
                                break;
                            default:
                                break;
                        }
                        // Set for every CDC_INIT reply, including unknown sub-commands and dropped
                        // ReadAllNode payloads, and only after that reply's data has been stored.
                        Global_Variable.gbolProcessedData = true;
                        break;
                    }
            }
        }
        #region I2C
        /// <summary>
        /// Writes 16-bit open-raw values into gai32RawData[row, column] from the header's start
        /// position, row by row: the column runs up to u32SensingNumber, then the row advances,
        /// until u32DrivingNumber rows are filled.
        /// </summary>
        private void Read_MC_OpenRaw_I2C(uint u32SensingNumber, uint u32DrivingNumber)
        {
            int i = 0;
            // Header byte 5 is the starting column and byte 4 the starting row, so a frame split
            // over several reports resumes where the previous report stopped.
            byte gu8MC_X = Global_Variable.gabReadBuffer[5];
            byte gu8MC_Y = Global_Variable.gabReadBuffer[4];
            // A start position above gu16MaxSupportChannel drops the report without setting
            // gbolHaveGetOnePackage or any other flag.
            if ((gu8MC_X > Global_Variable.gu16MaxSupportChannel) || (gu8MC_Y > Global_Variable.gu16MaxSupportChannel))
            {
                return; //Protection
            }
            while (true)
            {
                // Each value is two little-endian bytes from payload offset 6 upward, giving 0 to
                // 65535.
                Global_Variable.gai32RawData[gu8MC_Y, gu8MC_X] = Global_Variable.gabReadBuffer[i + 6] | Global_Variable.gabReadBuffer[i + 7] << 8;
                gu8MC_X++;
                i += 2;
                if (gu8MC_X == u32SensingNumber)
                {
                    gu8MC_Y++;
                    gu8MC_X = 0;
                    // Reaching the last row ends the frame even in the middle of a report; any
                    // later payload bytes are not read.
                    if (gu8MC_Y == u32DrivingNumber)
                    {
                        Global_Variable.gbolHaveGetOneFrame = true;
                        break;
                    }
                }
                // An I2C report carries at most 15 values (bytes 6-35). With 10 columns, 8 rows
                // and a header at column 5, row 2: five values fill row 2 columns 5-9, ten fill
                // row 3, the row moves to 4 at column 0, and i reaches 30, so the next report must
                // start at row 4, column 0.
                if (i >= 30)
                {
                    break;
                }
            }
            // Set after the loop ends by either break, signalling that one I2C report has been
            // consumed.
            Global_Variable.gbolHaveGetOnePackage = true;
        }
        /// <summary>
        /// Same decoding as Read_MC_OpenRaw_I2C, except that the grid size comes from the
        /// _SYS_OTHERS sense and drive counts.
        /// </summary>
        private void Read_X_All_Point_I2C()
        {
            int i = 0;
            byte gu8MC_X = Global_Variable.gabReadBuffer[5];
            byte gu8MC_Y = Global_Variable.gabReadBuffer[4];
            if ((gu8MC_X > Global_Variable.gu16MaxSupportChannel) || (gu8MC_Y > Global_Variable.gu16MaxSupportChannel))
            {
                return; //Protection
            }
            while (true)
            {
                Global_Variable.gai32RawData[gu8MC_Y, gu8MC_X] = Global_Variable.gabReadBuffer[i + 6] | Global_Variable.gabReadBuffer[i + 7] << 8;
                gu8MC_X++;
                i += 2;
                if (gu8MC_X == Global._SYS_OTHERS.gu8Sense_Ch_NUM)
                {
                    gu8MC_Y++;
                    gu8MC_X = 0;
                    if (gu8MC_Y == Global._SYS_OTHERS.gu8Drive_Ch_NUM)
                    {
                        Global_Variable.gbolHaveGetOneFrame = true;
                        break;
                    }
                }
                if (i >= 30)
                {
                    break;
                }
            }
            Global_Variable.gbolHaveGetOnePackage = true;
        }
        #endregion
        #region USB
        /// <summary>
        /// USB form of the open-raw reader: the layout is identical, but a report holds up to 29
        /// values (bytes 6-63) and gbolHaveGetOnePackage is not set.
        /// </summary>
        private void Read_MC_OpenRaw_USB(uint u32SensingNumber, uint u32DrivingNumber)
        {
            int i = 0;
            byte gu8MC_X = Global_Variable.gabReadBuffer[5];
            byte gu8MC_Y = Global_Variable.gabReadBuffer[4];
            if ((gu8MC_X > Global_Variable.gu16MaxSupportChannel) || (gu8MC_Y > Global_Variable.gu16MaxSupportChannel))
            {
                return; //Protection
            }
            while (true)
            {
                Global_Variable.gai32RawData[gu8MC_Y, gu8MC_X] = Global_Variable.gabReadBuffer[i + 6] | Global_Variable.gabReadBuffer[i + 7] << 8;
                gu8MC_X++;
                i += 2;
                if (gu8MC_X == u32SensingNumber)
                {
                    gu8MC_Y++;
                    gu8MC_X = 0;
                    if (gu8MC_Y == u32DrivingNumber)
                    {
                        Global_Variable.gbolHaveGetOneFrame = true;
                        break;
                    }
                }
                // The limit of 58 bytes means 29 values; with 10 columns starting at column 0, one
                // report fills two full rows and 9 values of a third.
                if (i >= 58)
                {
                    break;
                }
            }
        }
        /// <summary>
        /// USB form of Read_X_All_Point_I2C, with the 29-value report limit.
        /// </summary>
        private void Read_X_All_Point_USB()
        {
            int i = 0;
            byte gu8MC_X = Global_Variable.gabReadBuffer[5];
            byte gu8MC_Y = Global_Variable.gabReadBuffer[4];
            if ((gu8MC_X > Global_Variable.gu16MaxSupportChannel) || (gu8MC_Y > Global_Variable.gu16MaxSupportChannel))
            {
                return; //Protection
            }
            while (true)
            {
                Global_Variable.gai32RawData[gu8MC_Y, gu8MC_X] = Global_Variable.gabReadBuffer[i + 6] | Global_Variable.gabReadBuffer[i + 7] << 8;
                gu8MC_X++;
                i += 2;
                if (gu8MC_X == Global._SYS_OTHERS.gu8Sense_Ch_NUM)
                {
                    gu8MC_Y++;
                    gu8MC_X = 0;
                    if (gu8MC_Y == Global._SYS_OTHERS.gu8Drive_Ch_NUM)
                    {
                        Global_Variable.gbolHaveGetOneFrame = true;
                        break;
                    }
                }
                if (i >= 58)
                {
                    break;
                }
            }
        }
        /// <summary>
        /// Unpacks a self-capacitance frame into the one-dimensional gai32SC_XY: X values go to
        /// indexes 0 to Sense-1 and Y values follow from index Sense. With Sense 12 and Drive 8, X
        /// fills 0-11 and Y fills 12-19. Only header byte 5 positions the values, and within the Y
        /// part it counts Y channels from 0.
        /// </summary>
        private void Read_SC_All_Point_USB()
        {
            int i = 0;
            byte gu8MC_X = Global_Variable.gabReadBuffer[5];
            byte gu8MC_Y = Global_Variable.gabReadBuffer[4];
            if ((gu8MC_X > Global_Variable.gu16MaxSupportChannel) || (gu8MC_Y > Global_Variable.gu16MaxSupportChannel))
            {
                return; //Protection
            }
            while (true)
            {
                // bolSC_SelX is global state that persists across reports: while it is true,
                // values belong to the X part, so it has to be true at the start of a frame for X
                // values to land at the front.
                if (Global_Variable.bolSC_SelX)
                {
                    Global_Variable.gai32SC_XY[gu8MC_X] = (Global_Variable.gabReadBuffer[i + 6] | Global_Variable.gabReadBuffer[i + 7] << 8);
                }
                else
                {
                    Global_Variable.gai32SC_XY[Global._SYS_OTHERS.gu8Sense_Ch_NUM+ gu8MC_X] = (Global_Variable.gabReadBuffer[i + 6] | Global_Variable.gabReadBuffer[i + 7] << 8);
                }
                gu8MC_X++;
                i += 2;
                // After the last X channel the column resets and the flag flips, so the next
                // value, in this report or a later one, is stored as Y channel 0.
                if ((gu8MC_X == Global._SYS_OTHERS.gu8Sense_Ch_NUM) && Global_Variable.bolSC_SelX)
                {
                    gu8MC_X = 0;
                    Global_Variable.bolSC_SelX = false;
                }
                else if ((gu8MC_X == Global._SYS_OTHERS.gu8Drive_Ch_NUM) && (Global_Variable.bolSC_SelX == false))
                {
                    Global_Variable.gbolHaveGetOneFrame = true;
                    gu8MC_X = 0;
                    break;
                }
                // At most 29 values per USB report, as in the other 16-bit USB readers.
                if (i >= 58)
                {
                    break;
                }
            }
        } 
        #endregion
        #region I2C
        /// <summary>
        /// I2C form of Read_SC_All_Point_USB, with the 15-value report limit; unlike the USB form
        /// it also sets gbolHaveGetOnePackage.
        /// </summary>
        private void Read_SC_All_Point_I2C()
        {
            int i = 0;
            byte gu8MC_X = Global_Variable.gabReadBuffer[5];
            byte gu8MC_Y = Global_Variable.gabReadBuffer[4];
            if ((gu8MC_X > Global_Variable.gu16MaxSupportChannel) || (gu8MC_Y > Global_Variable.gu16MaxSupportChannel))
            {
                return; //Protection
            }
            while (true)
            {
                if (Global_Variable.bolSC_SelX)
                {
                    Global_Variable.gai32SC_XY[gu8MC_X] = (Global_Variable.gabReadBuffer[i + 6] | Global_Variable.gabReadBuffer[i + 7] << 8);
                }
                else
                {
                    Global_Variable.gai32SC_XY[Global._SYS_OTHERS.gu8Sense_Ch_NUM + gu8MC_X] = (Global_Variable.gabReadBuffer[i + 6] | Global_Variable.gabReadBuffer[i + 7] << 8);
                }
                gu8MC_X++;
                i += 2;
                if ((gu8MC_X == Global._SYS_OTHERS.gu8Sense_Ch_NUM) && Global_Variable.bolSC_SelX)
                {
                    gu8MC_X = 0;
                    Global_Variable.bolSC_SelX = false;
                }
                else if ((gu8MC_X == Global._SYS_OTHERS.gu8Drive_Ch_NUM) && (Global_Variable.bolSC_SelX == false))
                {
                    Global_Variable.gbolHaveGetOneFrame = true;
                    gu8MC_X = 0;
                    break;
                }
                if (i >= 30)
                {
                    break;
                }
            }
            Global_Variable.gbolHaveGetOnePackage = true;
        }

        /// <summary>
        /// Reads one signed byte per node into gas8MC_DAC_P or gas8MC_DAC_N, chosen by
        /// u8McDAC_Mode; any mode other than MC_PDAC writes the N array.
        /// </summary>
        private void Read_MC_DAC_I2C(byte u8McDAC_Mode)
        {
            int i = 0;
            byte gu8MC_X = Global_Variable.gabReadBuffer[5];
            byte gu8MC_Y = Global_Variable.gabReadBuffer[4];
            if ((gu8MC_X > Global_Variable.gu16MaxSupportChannel) || (gu8MC_Y > Global_Variable.gu16MaxSupportChannel))
            {
                return; //Protection
            }
            while (true)
            {
                if (u8McDAC_Mode == TP_Data_State.MC_PDAC)
                {
                    // unchecked reads the raw byte as two's complement: 0x7F stays 127, 0x80
                    // becomes -128 and 0xFF becomes -1.
                    Global_Variable.gas8MC_DAC_P[gu8MC_Y, gu8MC_X] = unchecked((sbyte)(Global_Variable.gabReadBuffer[i + 6]));
                }
                else
                {
                    Global_Variable.gas8MC_DAC_N[gu8MC_Y, gu8MC_X] = unchecked((sbyte)(Global_Variable.gabReadBuffer[i + 6]));
                }
                gu8MC_X++;
                // Each value is one byte, so an I2C report holds up to 30 DAC values (bytes 6-35),
                // against 15 raw values.
                i += 1;
                if (gu8MC_X == Global._SYS_OTHERS.gu8Sense_Ch_NUM)
                {
                    gu8MC_Y++;
                    gu8MC_X = 0;
                    if (gu8MC_Y == Global._SYS_OTHERS.gu8Drive_Ch_NUM)
                    {

                        Global_Variable.gbolHaveGetOneFrame = true;
                        break;
                    }
                }
                if (i >= 30)
                {
                    break;
                }
            }
            Global_Variable.gbolHaveGetOnePackage = true;
        }

        /// <summary>
        /// Fills gas8SC_DAC_P using the same split as the SC raw readers, X first and then Y, one
        /// signed byte per channel. Only header byte 5 positions the data, so only that byte is
        /// checked against gu16MaxSupportChannel.
        /// </summary>
        private void Read_SC_DACP_I2C()
        {
            int i = 0;
            byte gu8MC_X = Global_Variable.gabReadBuffer[5];
            if (gu8MC_X > Global_Variable.gu16MaxSupportChannel)
            {
                return; //Protection
            }
            while (true)
            {
                if (Global_Variable.bolSC_SelX)
                {
                    Global_Variable.gas8SC_DAC_P[gu8MC_X] = unchecked((sbyte)(Global_Variable.gabReadBuffer[i + 6]));
                }
                else
                {
                    Global_Variable.gas8SC_DAC_P[Global._SYS_OTHERS.gu8Sense_Ch_NUM + gu8MC_X] = unchecked((sbyte)(Global_Variable.gabReadBuffer[i + 6]));
                }
                gu8MC_X++;
                i += 1;
                // When the X part completes, the package flag is raised at that point as well as
                // after the loop.
                if ((gu8MC_X == Global._SYS_OTHERS.gu8Sense_Ch_NUM) && Global_Variable.bolSC_SelX)
                {
                    gu8MC_X = 0;
                    Global_Variable.bolSC_SelX = false;
                    Global_Variable.gbolHaveGetOnePackage = true; //Fix or Crash
                }
                else if ((gu8MC_X == Global._SYS_OTHERS.gu8Drive_Ch_NUM) && (Global_Variable.bolSC_SelX == false))
                {
                    Global_Variable.gbolHaveGetOnePackage = true;
                    Global_Variable.gbolHaveGetOneFrame = true;
                    gu8MC_X = 0;
                    break;
                }
                if (i >= 30)
                {
                    break;
                }
            }
            Global_Variable.gbolHaveGetOnePackage = true;
        }

        /// <summary>
        /// Same as Read_SC_DACP_I2C, but writes to gas8SC_DAC_N.
        /// </summary>
        private void Read_SC_DACN_I2C()
        {
            int i = 0;
            byte gu8MC_X = Global_Variable.gabReadBuffer[5];
            if (gu8MC_X > Global_Variable.gu16MaxSupportChannel)
            {
                return; //Protection
            }
            while (true)
            {
                if (Global_Variable.bolSC_SelX)
                {
                    Global_Variable.gas8SC_DAC_N[gu8MC_X] = unchecked((sbyte)(Global_Variable.gabReadBuffer[i + 6]));
                }
                else
                {
                    Global_Variable.gas8SC_DAC_N[Global._SYS_OTHERS.gu8Sense_Ch_NUM + gu8MC_X] = unchecked((sbyte)(Global_Variable.gabReadBuffer[i + 6]));
                }
                gu8MC_X++;
                i += 1;
                if ((gu8MC_X == Global._SYS_OTHERS.gu8Sense_Ch_NUM) && Global_Variable.bolSC_SelX)
                {
                    gu8MC_X = 0;
                    Global_Variable.bolSC_SelX = false;
                    Global_Variable.gbolHaveGetOnePackage = true; //Fix or Crash
                }
                else if ((gu8MC_X == Global._SYS_OTHERS.gu8Drive_Ch_NUM) && (Global_Variable.bolSC_SelX == false))
                {
                    Global_Variable.gbolHaveGetOnePackage = true;
                    Global_Variable.gbolHaveGetOneFrame = true;
                    gu8MC_X = 0;
                    break;
                }
                if (i >= 30)
                {
                    break;
                }
            }
            Global_Variable.gbolHaveGetOnePackage = true;
        }
        #endregion
        #region USB
        /// <summary>
        /// USB MC DAC reader: it works like Read_MC_DAC_I2C but takes up to 58 one-byte values per
        /// report (bytes 6-63) and does not set gbolHaveGetOnePackage.
        /// </summary>
        private void Read_MC_DAC_USB(byte u8McDAC_Mode)
        {
            int i = 0;
            byte gu8MC_X = Global_Variable.gabReadBuffer[5];
            byte gu8MC_Y = Global_Variable.gabReadBuffer[4];
            if ((gu8MC_X > Global_Variable.gu16MaxSupportChannel) || (gu8MC_Y > Global_Variable.gu16MaxSupportChannel))
            {
                return; //Protection
            }
            while (true)
            {
                if (u8McDAC_Mode == TP_Data_State.MC_PDAC)
                {
                    Global_Variable.gas8MC_DAC_P[gu8MC_Y, gu8MC_X] = unchecked((sbyte)(Global_Variable.gabReadBuffer[i + 6]));
                }
                else
                {
                    Global_Variable.gas8MC_DAC_N[gu8MC_Y, gu8MC_X] = unchecked((sbyte)(Global_Variable.gabReadBuffer[i + 6]));
                }
                gu8MC_X++;
                i += 1;
                if (gu8MC_X == Global._SYS_OTHERS.gu8Sense_Ch_NUM)
                {
                    gu8MC_Y++;
                    gu8MC_X = 0;
                    if (gu8MC_Y == Global._SYS_OTHERS.gu8Drive_Ch_NUM)
                    {
                        Global_Variable.gbolHaveGetOneFrame = true;
                        break;
                    }
                }
                if (i >= 58)
                {
                    break;
                }
            }
        }
        /// <summary>
        /// Handles both SC DAC polarities on USB, checking bCDC_DataState for each value to pick
        /// gas8SC_DAC_P or gas8SC_DAC_N; in any other state the value is skipped, though the
        /// counters still advance.
        /// </summary>
        private void Read_SC_DAC_USB()
        {
            int i = 0;
            byte gu8MC_X = Global_Variable.gabReadBuffer[5];
            byte gu8MC_Y = Global_Variable.gabReadBuffer[4];
            if ((gu8MC_X > Global_Variable.gu16MaxSupportChannel) || (gu8MC_Y > Global_Variable.gu16MaxSupportChannel))
            {
                return; //Protection
            }
            while (true)
            {
                if (Global_Variable.bCDC_DataState == TP_Data_State.SC_PDAC)
                {
                    if (Global_Variable.bolSC_SelX)
                    {
                        Global_Variable.gas8SC_DAC_P[gu8MC_X] = unchecked((sbyte)(Global_Variable.gabReadBuffer[i + 6]));
                    }
                    else
                    {
                        Global_Variable.gas8SC_DAC_P[gu8MC_X + Global._SYS_OTHERS.gu8Sense_Ch_NUM] = unchecked((sbyte)(Global_Variable.gabReadBuffer[i + 6]));
                    }
                }
                else if (Global_Variable.bCDC_DataState == TP_Data_State.SC_NDAC)
                {
                    if (Global_Variable.bolSC_SelX)
                    {
                        Global_Variable.gas8SC_DAC_N[gu8MC_X] = unchecked((sbyte)(Global_Variable.gabReadBuffer[i + 6]));
                    }
                    else
                    {
                        Global_Variable.gas8SC_DAC_N[gu8MC_X + Global._SYS_OTHERS.gu8Sense_Ch_NUM] = unchecked((sbyte)(Global_Variable.gabReadBuffer[i + 6]));
                    }
                }
                gu8MC_X++;
                i += 1;
                // The X-then-Y switch and frame end follow the same bolSC_SelX rules as
                // Read_SC_All_Point_USB.
                if ((gu8MC_X == Global._SYS_OTHERS.gu8Sense_Ch_NUM) && Global_Variable.bolSC_SelX)
                {
                    gu8MC_X = 0;
                    Global_Variable.bolSC_SelX = false;
                }
                else if ((gu8MC_X == Global._SYS_OTHERS.gu8Drive_Ch_NUM) && (Global_Variable.bolSC_SelX == false))
                {
                    Global_Variable.gbolHaveGetOneFrame = true;
                    gu8MC_X = 0;
                    break;
                }
                // A USB report holds up to 58 one-byte DAC values.
                if (i >= 58)
                {
                    break;
                }
            }
        }
        #endregion
        /// <summary>
        /// Used only for the bit tests in Get_Panel_DataState.
        /// </summary>
        private LanneZo.Math_Common MathCommon = new LanneZo.Math_Common();
        /// <summary>
        /// Decodes the GET_SPECIAL_DATA reply: byte 4 is tested for the AUTO_TUNING bit and byte 7
        /// for the SELF_TUNING bit, setting the two support flags; bytes 5 and 6 are not read here.
        /// </summary>
        private void Get_Panel_DataState()
        {
            byte _u8DataFlag = Global_Variable.gabReadBuffer[4];
            byte _u8Self_ByPass0 = Global_Variable.gabReadBuffer[7];

            Global_Variable.gbolTuning_Support = MathCommon.Check_Bit(_u8DataFlag, (byte)SPECIAL_DATA.AUTO_TUNING);
            Global_Variable.gbolSelf_Support = MathCommon.Check_Bit(_u8Self_ByPass0, (byte)SPECIAL_DATA.SELF_TUNING);
        }
    }
}
