/*
 * Drives the main window's scan-channel flow through reflection and checks the channel range it
 * settles on. Two tests connect the device and run the scan through the window's own button
 * handlers. One lets the scan finish and answers Yes, and the other stops it partway. The third
 * test fills the raw RX and TX arrays itself and calls only the analysis step. ScanCh reads the
 * resulting start and end pins from the window's gstScanCh struct.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Global;
using Xunit;

namespace Auto_Tuning.Tests
{
    /// <summary>
    /// The scan-channel state machine against the stand-in panel (RX pins 4..23, TX
    /// pins 3..17 of the template's 40 x 30).
    /// </summary>
    public class ScanChannelTests : WindowTestBase
    {
        /// <summary>
        /// Boxes gstScanCh once and reads the named field from that box. Type.GetField(string)
        /// finds only public fields, so an unknown name makes GetValue throw on null, and a field
        /// that is not a ushort fails the cast.
        /// </summary>
        private ushort ScanCh(string Name)
        {
            object stScanCh = Field<ParameterStruct.Scan_Channel>(Form, "gstScanCh");
            return (ushort)stScanCh.GetType().GetField(Name).GetValue(stScanCh);
        }

        [Fact]
        public void ScanChannel_FindsThePanelPinsAndWritesThemOnYes()
        {
            // The no-device file is removed before connecting, because the scan below needs a
            // connected device.
            File.Delete(Path.Combine(ProgramFolder, "no-device"));
            Call(Form, "ThreadFunc_UsbConnect");
            // The max ranges edited in "Setting" since the window opened bound the scan.
            DataGridView Setting = Field<System.Collections.Generic.List<DataGridView>>(Form, "ValueDataGridView").Single(x => x.Name == "Setting");
            // Each pair is a Setting row name and its new value. Validate must accept the text
            // before the cell is set, as a real edit would require.
            foreach (string[] Edit in new[] { new[] { "RX_START_CH_RXMAXRANGE", "6" }, new[] { "TX_END_CH_TXMAXRANGE", "12" } })
            {
                DataGridViewRow Row = Setting.Rows.Cast<DataGridViewRow>().Single(x => (string)x.Cells[0].Value == Edit[0]);
                Assert.True(Validate(Row, Edit[1]));
                Row.Cells[1].Value = Convert.ToInt32(Edit[1]);
            }
            RunWorker(() => Click("btnScanChStart_Click", "thdScanChannel"), DialogResult.Yes);

            // The RX start rises from panel pin 4 to the edited maximum 6, and the RX end stays at
            // 23. The TX start stays at 3, and the TX end drops from 17 to the edited 12.
            Assert.Equal(new ushort[] { 6, 23, 3, 12 }, new[] { ScanCh("u16RX_StartCh"), ScanCh("u16RX_EndCh"), ScanCh("u16TX_StartCh"), ScanCh("u16TX_EndCh") });
            Assert.Equal("FINISH", Field<object>(Form, "genumScanChAICoreStatus").ToString());
            // Answering Yes writes the found range into the ADC group, as both the grid row and
            // the decoded value.
            Assert.Equal(6, Convert.ToInt32(AdcRow("RX_START_CH").Cells[1].Value));
            Assert.Equal(12, DecodedValue("ADC", "TX_END_CH"));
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
                // The start handler is called directly so the stop can be clicked while
                // thdScanChannel is still running.
                Call(Form, "btnScanChStart_Click", Form, EventArgs.Empty);
                return Click("btnStopRecord_Click", "thdScanChannel");
            }, DialogResult.Yes);

            Assert.Equal("USER_STOP", Field<object>(Form, "genumScanChAICoreStatus").ToString());
            // After a stop, TX_END_CH keeps the template's last TX pin: 30 pins, numbered 0 to 29.
            Assert.Equal(29, DecodedValue("ADC", "TX_END_CH"));
            Assert.True(Field<Button>(Form, "btnScanChStart").Enabled);
        }

        [Fact]
        public void Analysis_TakesAPanelAtTheFirstAndLastPin()
        {
            // Only the first 40 RX and 30 TX entries are filled. RX pins 0 to 5 read high and the
            // rest read low, while every TX pin reads high.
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
            // The status enum type is reached only through reflection, so the name ANALYSIS is
            // parsed against the field's own type.
            SetField(Form, "genumScanChProcessStatus", Enum.Parse(Field<object>(Form, "genumScanChProcessStatus").GetType(), "ANALYSIS"));
            Assert.True((bool)Call(Form, "ScanCh_AIProcess"));

            // The panel edges fall on RX pins 0 to 5 and TX pins 0 to 29, covering both the first
            // pin and the last TX pin.
            Assert.Equal(new ushort[] { 0, 5, 0, 29 }, new[] { ScanCh("u16RX_StartCh"), ScanCh("u16RX_EndCh"), ScanCh("u16TX_StartCh"), ScanCh("u16TX_EndCh") });
        }
    }
}
