using System;
using System.IO;
using System.Threading;
using DalnoLix;
using Global;
using KK_USB;
using Xunit;

namespace Auto_Tuning.Tests
{
    /// <summary>
    /// J2: the steps of FormMain.ThreadFunc_UsbConnect, through the program's own protocol code,
    /// against the stand-in controller.
    /// </summary>
    public class DeviceTests
    {
        [Fact]
        public void ConnectReadsPanelInformationAndPassesBusyCheck()
        {
            File.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "no-device"));
            USBHID UsbHid = new USBHID();
            Write_Protocol WriteProtocol = new Write_Protocol(ref Global_Variable.gabWriteBuffer, ref Global_Variable.gabReadBuffer);
            CDC_Protocol CDCProtocol = new CDC_Protocol();
            Read_Protocol ReadProtocol = new Read_Protocol();
            ParameterStruct.Scan_Channel stScanCh = new ParameterStruct.Scan_Channel();
            bool bolExitRead = false;
            bool bolBusyChecked = false;

            Assert.True(UsbHid.FindTheHid(IntPtr.Zero));
            Assert.Equal(0x03, Global_Variable.gu8ReportID);
            // The reader thread, as ThreadFunc_UsbRead
            Thread thdRead = new Thread(() =>
            {
                while (!bolExitRead)
                {
                    Global_Variable.gs32UsbReadState = UsbHid.ReadDevice();
                    ReadProtocol.Read_Cmd(ref stScanCh);
                }
            });
            thdRead.Start();
            try
            {
                Assert.True(WriteProtocol.Get_Panel_Information(ref UsbHid));
                Assert.True(WriteProtocol.Set_Engineer_Mode(ref UsbHid, 0));
                Assert.True(WriteProtocol.Set_Engineer_Mode(ref UsbHid, 1));
                Assert.True(WriteProtocol.Set_Test_Mode_USB(ref UsbHid, 0));
                Assert.True(WriteProtocol.Set_Test_Mode_USB(ref UsbHid, 1));
                bolBusyChecked = CDCProtocol.CheckBusy(ref UsbHid);
            }
            finally
            {
                // Thread_Setting(2): the exit flag, then the dummy command wakes the reader
                bolExitRead = true;
                WriteProtocol.Get_DummyCommand(ref UsbHid);
                Assert.True(thdRead.Join(3000));
            }
            Assert.True(CDCProtocol.CDC_Finish(ref UsbHid));

            Assert.True(bolBusyChecked);
            Assert.Equal(0x50, Global_Variable.gbSystemBusyCheck);
            Assert.Equal(20, _SYS_OTHERS.gu8Sense_Ch_NUM);
            Assert.Equal(15, _SYS_OTHERS.gu8Drive_Ch_NUM);
            Assert.Equal(1920, Global_Variable.gu16Resolution_X);
            Assert.Equal(1080, Global_Variable.gu16Resolution_Y);
        }
    }
}
