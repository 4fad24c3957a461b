using System;
using System.IO;
using System.Windows.Forms;
using Global;
using Xunit;

namespace Auto_Tuning.Tests
{
    /// <summary>
    /// J4 and J6: the scan-channel state machine against the stand-in panel (RX pins 4..23, TX
    /// pins 3..17 of the template's 40 x 30).
    /// </summary>
    public class ScanChannelTests : WindowTestBase
    {
        private ushort ScanCh(string Name)
        {
            object stScanCh = Field<ParameterStruct.Scan_Channel>(Form, "gstScanCh");
            return (ushort)stScanCh.GetType().GetField(Name).GetValue(stScanCh);
        }

        [Fact]
        public void ScanChannel_FindsThePanelPinsAndWritesThemOnYes()
        {
            File.Delete(Path.Combine(ProgramFolder, "no-device"));
            Call(Form, "ThreadFunc_UsbConnect");
            RunWorker(() => Click("btnScanChStart_Click", "thdScanChannel"), DialogResult.Yes);

            Assert.Equal(new ushort[] { 4, 23, 3, 17 }, new[] { ScanCh("u16RX_StartCh"), ScanCh("u16RX_EndCh"), ScanCh("u16TX_StartCh"), ScanCh("u16TX_EndCh") });
            Assert.Equal("FINISH", Field<object>(Form, "genumScanChAICoreStatus").ToString());
            Assert.Equal(4, Convert.ToInt32(AdcRow("RX_START_CH").Cells[1].Value));
            Assert.Equal(17, DecodedValue("ADC", "TX_END_CH"));
            Assert.True(File.Exists(SignalFile));
            Assert.True(Field<Button>(Form, "btnScanChStart").Enabled);
        }

        [Fact]
        public void StopDuringScan_EndsInUserStop()
        {
            File.Delete(Path.Combine(ProgramFolder, "no-device"));
            Call(Form, "ThreadFunc_UsbConnect");
            RunWorker(() =>
            {
                Call(Form, "btnScanChStart_Click", Form, EventArgs.Empty);
                return Click("btnStopRecord_Click", "thdScanChannel");
            }, DialogResult.Yes);

            Assert.Equal("USER_STOP", Field<object>(Form, "genumScanChAICoreStatus").ToString());
            Assert.Equal(29, DecodedValue("ADC", "TX_END_CH"));
            Assert.True(Field<Button>(Form, "btnScanChStart").Enabled);
        }

        [Fact]
        public void Analysis_TakesAPanelAtTheFirstAndLastPin()
        {
            int[] ai32RX = new int[128];
            int[] ai32TX = new int[128];
            for (int i = 0; i < 40; i++)
            {
                ai32RX[i] = i < 6 ? 560 : 28;
            }
            for (int i = 0; i < 30; i++)
            {
                ai32TX[i] = 560;
            }
            SetField(Form, "gai32ScanChRX", ai32RX);
            SetField(Form, "gai32ScanChTX", ai32TX);
            SetField(Form, "genumScanChProcessStatus", Enum.Parse(Field<object>(Form, "genumScanChProcessStatus").GetType(), "ANALYSIS"));
            Assert.True((bool)Call(Form, "ScanCh_AIProcess"));

            Assert.Equal(new ushort[] { 0, 5, 0, 29 }, new[] { ScanCh("u16RX_StartCh"), ScanCh("u16RX_EndCh"), ScanCh("u16TX_StartCh"), ScanCh("u16TX_EndCh") });
        }
    }
}
