using System;
using System.IO;
using System.Windows.Forms;
using Global;
using Xunit;

namespace Auto_Tuning.Tests
{
    /// <summary>
    /// The window's own connect sequence against the stand-in controller.
    /// </summary>
    public class DeviceTests : WindowTestBase
    {
        [Fact]
        public void Connect_DecodesPanelInformationAndEnablesButtons()
        {
            File.Delete(Path.Combine(ProgramFolder, "no-device"));
            // Cleared first, so the 0x50 asserted below can only come from the connect.
            Global_Variable.gbSystemBusyCheck = 0;
            Call(Form, "ThreadFunc_UsbConnect");

            Assert.True(Field<bool>(Form, "IsUsbOpen"));
            Assert.Equal(0x50, Global_Variable.gbSystemBusyCheck);
            Assert.Equal(20, _SYS_OTHERS.gu8Sense_Ch_NUM);
            Assert.Equal(15, _SYS_OTHERS.gu8Drive_Ch_NUM);
            Assert.Equal(1920, Global_Variable.gu16Resolution_X);
            Assert.Equal(1080, Global_Variable.gu16Resolution_Y);
            Assert.True(Field<Button>(Form, "btnStart").Enabled);
            Assert.True(Field<Button>(Form, "btnScanChStart").Enabled);
            Assert.False(Field<Button>(Form, "btnStopRecord").Enabled);
        }

        [Fact]
        public void RepeatedCommand_TakesNoOldReply()
        {
            File.Delete(Path.Combine(ProgramFolder, "no-device"));
            KK_USB.USBHID UsbHid = new KK_USB.USBHID();
            Assert.True(UsbHid.FindTheHid(IntPtr.Zero));
            DalnoLix.Write_Protocol WriteProtocol = new DalnoLix.Write_Protocol(ref Global_Variable.gabWriteBuffer, ref Global_Variable.gabReadBuffer);
            int s32ReadTimeOut = Global_Variable.ReadTimeOut;
            // A short timeout makes the second request, which must get no reply, fail quickly. The
            // old value is put back in finally because every test shares this global.
            Global_Variable.ReadTimeOut = 200;
            try
            {
                // A status reply has just been decoded; no reader takes the next one.
                Global_Variable.gabReadBuffer[1] = 0xA3;
                Global_Variable.gabReadBuffer[2] = 0x80;
                Global_Variable.gbolProcessedData = true;
                // The first request succeeds. The second must fail, which shows it does not take
                // the already decoded reply as its own.
                Assert.True(WriteProtocol.Get_System_Status(ref UsbHid));
                Assert.False(WriteProtocol.Get_System_Status(ref UsbHid));
            }
            finally
            {
                Global_Variable.ReadTimeOut = s32ReadTimeOut;
            }
        }
    }
}
