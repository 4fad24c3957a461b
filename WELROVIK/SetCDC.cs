/*
 * Reads one frame of CDC data from the device through the write protocol over a USB HID handle,
 * either as one USB transfer or as a series of I2C packet requests. Each Get_One_Frame method
 * follows the same order. It translates the data state with Transfer_DataState into a global,
 * initialises all nodes with it, and waits in CheckBusy for the ready status. It then clears the
 * frame flag, requests data, and waits on the global package and frame flags. This class only
 * clears those flags, so other code must set them when data arrives, and every step returns false
 * on a failed call or a timeout.
 */
using System;
using System.Windows.Forms;
using System.Data.SQLite;


namespace WELROVIK
{
    class SetCDC
    {

        /// <summary>
        /// Transfer_DataState converts each value into the byte sent to the device.
        /// </summary>
        public enum enumCDC_DataState : byte
        {
            MC_OPEN = (byte)0x00,
            MC_RAW = (byte)0x01,
            MC_BG = (byte)0x02,
            MC_SUB_BG_RAW = (byte)0x03,
            SC_RAW = (byte)0x04,
            SC_BG = (byte)0x05,
            SC_SUB_BG_RAW = (byte)0x06,
            MC_PDAC = (byte)0x07,
            MC_NDAC = (byte)0x08,
            SC_PDAC = (byte)0x09,
            SC_NDAC = (byte)0x0A,
        };

        DalnoLix.Write_Protocol WriteProtocol = new DalnoLix.Write_Protocol(ref Global.Global_Variable.gabWriteBuffer, ref Global.Global_Variable.gabReadBuffer);               //半導體通訊協定
        DalnoLix.CDC_Protocol CDCProtocol = new DalnoLix.CDC_Protocol();             //客戶端通訊協定
        KK_USB.USBHID UsbHid = new KK_USB.USBHID();

    
        /// <summary>
        /// Polls the device status until the global busy-check byte reads 0x50 or
        /// Global_Variable.ReadTimeOut milliseconds pass, measured with Environment.TickCount.
        /// Returns false on a failed status read or a timeout.
        /// </summary>
        public bool CheckBusy(ref KK_USB.USBHID UsbHid)
        {
            bool bolRetVlue = true;
            int s32StartTick = 0;
            Global.Global_Function.Delay_us(2 * 1000); //需有兩個buaider, 若是太快會有問題
            s32StartTick = System.Environment.TickCount;
            
            do
            {
                // Clearing the byte before each poll keeps a value left from an earlier reply from
                // being taken as the ready status.
                Global.Global_Variable.gbSystemBusyCheck = 0x00;
                bolRetVlue = WriteProtocol.Get_System_Status(ref UsbHid);
                if (bolRetVlue == false) { break; }

                // The 5 ms pause happens only when the device is not yet ready, so a ready reply
                // ends the loop at once.
                if (Global.Global_Variable.gbSystemBusyCheck != 0x50)
                { Global.Global_Function.Delay_us(5 * 1000); }
            } while ((Global.Global_Variable.gbSystemBusyCheck != 0x50) && (System.Environment.TickCount - s32StartTick < Global.Global_Variable.ReadTimeOut));

            if (Global.Global_Variable.gbSystemBusyCheck != 0x50)
            {
                bolRetVlue = false; 
            }

            return bolRetVlue;
        }

        /// <summary>
        /// The flag is a global field passed by ref, so each pass reads its current value and an
        /// update made by other code ends the wait. The flag is returned as it stands, so false
        /// means the timeout passed.
        /// </summary>
        private bool WaitforSpecifiedFlag(ref Boolean flag)
        {
            int s32StartTick = System.Environment.TickCount;
            do
            {
                Global.Global_Function.Delay_us(10);
            } while ((flag == false) && (System.Environment.TickCount - s32StartTick < Global.Global_Variable.ReadTimeOut));

            return flag;
        }  


        /// <summary>
        /// Reads an SC frame over I2C. The value count is sense plus drive channels, requested in
        /// packets of 30. The first request passes true, and later requests ask for 32 while more
        /// than 30 values remain, or otherwise the remaining count + 2. For example, 50 channels
        /// give a first request and then one for 22, while 60 give two requests of 32.
        /// </summary>
        public bool Get_One_Frame_SC_DAC_I2C(ref KK_USB.USBHID UsbHid, enumCDC_DataState enDataState)
        {
            bool bolRetVlue = true;

            Global.Global_Variable.bolSC_SelX = true;
            Global.Global_Variable.bCDC_DataState = Transfer_DataState(enDataState);

            bolRetVlue = WriteProtocol.Set_AllNode_Initial(ref UsbHid, Global.Global_Variable.bCDC_DataState);
            if (bolRetVlue == false) { return bolRetVlue; }

            bolRetVlue = CheckBusy(ref UsbHid);
            if (bolRetVlue == false) { return bolRetVlue; }

            Global.Global_Variable.gbolHaveGetOneFrame = false;
            for (int i = Global._SYS_OTHERS.gu8Sense_Ch_NUM + Global._SYS_OTHERS.gu8Drive_Ch_NUM; i > 0; i = i - 30)
            {
                Global.Global_Variable.gbolHaveGetOnePackage = false;
                if (i == (Global._SYS_OTHERS.gu8Sense_Ch_NUM + Global._SYS_OTHERS.gu8Drive_Ch_NUM))
                {
                    bolRetVlue = WriteProtocol.Read_X_AllPoint_I2C(ref UsbHid, true, 32);
                    if (bolRetVlue == false) { return bolRetVlue; }
                }
                else
                {
                    if (i > 30)
                        bolRetVlue = WriteProtocol.Read_X_AllPoint_I2C(ref UsbHid, false, 32);
                    else
                        bolRetVlue = WriteProtocol.Read_X_AllPoint_I2C(ref UsbHid, false, ((byte)(i + 2)));
                    if (bolRetVlue == false) { return bolRetVlue; }
                }
                // Each packet must be flagged as received before the next one is requested, and
                // the flag is cleared at the top of each pass.
                bolRetVlue = WaitforSpecifiedFlag(ref Global.Global_Variable.gbolHaveGetOnePackage);
                if (bolRetVlue == false) { return bolRetVlue; }
            }
            

            bolRetVlue = WaitforSpecifiedFlag(ref Global.Global_Variable.gbolHaveGetOneFrame);
            if (bolRetVlue == false) { return bolRetVlue; }

            return bolRetVlue;
        }

        /// <summary>
        /// The USB variant sends one read request and then waits for the whole frame.
        /// </summary>
        public bool Get_One_Frame_SC_DAC_USB(ref KK_USB.USBHID UsbHid, enumCDC_DataState enDataState)
        {
            bool bolRetVlue = true;

            Global.Global_Variable.bolSC_SelX = true;
            Global.Global_Variable.bCDC_DataState = Transfer_DataState(enDataState);

            bolRetVlue = WriteProtocol.Set_AllNode_Initial(ref UsbHid, Global.Global_Variable.bCDC_DataState);
            if (bolRetVlue == false) { return bolRetVlue; }

            bolRetVlue = CheckBusy(ref UsbHid);
            if (bolRetVlue == false) { return bolRetVlue; }

            Global.Global_Variable.gbolHaveGetOneFrame = false;
            bolRetVlue = WriteProtocol.Read_X_AllPoint_USB(ref UsbHid);
            if (bolRetVlue == false) { return bolRetVlue; }

            bolRetVlue = WaitforSpecifiedFlag(ref Global.Global_Variable.gbolHaveGetOneFrame);
            if (bolRetVlue == false) { return bolRetVlue; }

            return bolRetVlue;
        }

        /// <summary>
        /// Follows the same sequence as the SC USB read but does not set bolSC_SelX, which keeps
        /// its previous value.
        /// </summary>
        public bool Get_One_Frame_MC_DAC_USB(ref KK_USB.USBHID UsbHid, enumCDC_DataState enDataState)
        {
            bool bolRetVlue = true;

            Global.Global_Variable.bCDC_DataState = Transfer_DataState(enDataState);

            bolRetVlue = WriteProtocol.Set_AllNode_Initial(ref UsbHid, Global.Global_Variable.bCDC_DataState);
            if (bolRetVlue == false) { return bolRetVlue; }

            bolRetVlue = CheckBusy(ref UsbHid);
            if (bolRetVlue == false) { return bolRetVlue; }

            Global.Global_Variable.gbolHaveGetOneFrame = false;
            bolRetVlue = WriteProtocol.Read_X_AllPoint_USB(ref UsbHid);
            if (bolRetVlue == false) { return bolRetVlue; }

            bolRetVlue = WaitforSpecifiedFlag(ref Global.Global_Variable.gbolHaveGetOneFrame);
            if (bolRetVlue == false) { return bolRetVlue; }

            return bolRetVlue;
        }
        /// <summary>
        /// Reads an MC frame over I2C. The value count is sense × drive, read 30 per packet with
        /// the same request sizes as the SC I2C read. For example, 10 × 12 = 120 values give passes
        /// at 120, 90, 60 and 30, each requesting 32.
        /// </summary>
        public bool Get_One_Frame_MC_DAC_I2C(ref KK_USB.USBHID UsbHid, enumCDC_DataState enDataState)
        {
            bool bolRetVlue = true;

            Global.Global_Variable.bCDC_DataState = Transfer_DataState(enDataState);

            bolRetVlue = WriteProtocol.Set_AllNode_Initial(ref UsbHid, Global.Global_Variable.bCDC_DataState);
            if (bolRetVlue == false) { return false; }

            bolRetVlue = CheckBusy(ref UsbHid);
            if (bolRetVlue == false) { return false; }

            Global.Global_Variable.gbolHaveGetOneFrame = false;
            for (int i = Global._SYS_OTHERS.gu8Sense_Ch_NUM * Global._SYS_OTHERS.gu8Drive_Ch_NUM; i > 0; i=i- 30)
            {
                Global.Global_Variable.gbolHaveGetOnePackage = false;
                if (i == (Global._SYS_OTHERS.gu8Sense_Ch_NUM * Global._SYS_OTHERS.gu8Drive_Ch_NUM))
                {
                    bolRetVlue = WriteProtocol.Read_X_AllPoint_I2C(ref UsbHid, true, 32);
                    if (bolRetVlue == false) { return false; }
                }
                else
                {
                    if (i > 30)
                        bolRetVlue = WriteProtocol.Read_X_AllPoint_I2C(ref UsbHid, false, 32);
                    else
                        bolRetVlue = WriteProtocol.Read_X_AllPoint_I2C(ref UsbHid, false, ((byte)(i+2)));
                    if (bolRetVlue == false) { return false; }
                    
                }
                bolRetVlue = WaitforSpecifiedFlag(ref Global.Global_Variable.gbolHaveGetOnePackage);
                if (bolRetVlue == false) { return bolRetVlue; }
            }
            

            bolRetVlue = WaitforSpecifiedFlag(ref Global.Global_Variable.gbolHaveGetOneFrame);
            if (bolRetVlue == false) { return bolRetVlue; }

            return bolRetVlue;
        }

        /// <summary>
        /// The OPEN and DAC states take their bytes from DalnoLix.TP_Data_State, and the others use
        /// literal bytes equal to their enum values. An unlisted value returns 0x00.
        /// </summary>
        public Byte Transfer_DataState(enumCDC_DataState enDataState)
        {
            byte bResult = 0x00;
            switch (enDataState)
            {
                case enumCDC_DataState.MC_OPEN:
                    bResult = DalnoLix.TP_Data_State.MC_OPEN;
                    break;
                case enumCDC_DataState.MC_RAW:
                    bResult = 0x01;
                    break;
                case enumCDC_DataState.MC_BG:
                    bResult = 0x02;
                    break;
                case enumCDC_DataState.MC_SUB_BG_RAW:
                    bResult = 0x03;
                    break;
                case enumCDC_DataState.SC_RAW:
                    bResult = 0x04;
                    break;
                case enumCDC_DataState.SC_BG:
                    bResult = 0x05;
                    break;
                case enumCDC_DataState.SC_SUB_BG_RAW:
                    bResult = 0x06;
                    break;
                case enumCDC_DataState.MC_PDAC:
                    bResult = DalnoLix.TP_Data_State.MC_PDAC;
                    break;
                case enumCDC_DataState.MC_NDAC:
                    bResult = DalnoLix.TP_Data_State.MC_NDAC;
                    break;
                case enumCDC_DataState.SC_PDAC:
                    bResult = DalnoLix.TP_Data_State.SC_PDAC;
                    break;
                case enumCDC_DataState.SC_NDAC:
                    bResult = DalnoLix.TP_Data_State.SC_NDAC;
                    break;
            }

            return bResult;
        }             



    }
}
