using System;
using System.IO;
using System.Windows.Forms;
using Global;
using WELROVIK;
using Xunit;

namespace Auto_Tuning.Tests
{
    /// <summary>
    /// J5: the tuning state machine against the stand-in panel; the operator answers every prompt
    /// and puts the rods on (file panel-touched) while the touch steps ask for them.
    /// </summary>
    public class AutoTuneTests : WindowTestBase
    {
        private readonly string TouchFile = Path.Combine(ProgramFolder, "panel-touched");

        public AutoTuneTests()
        {
            File.Delete(Path.Combine(ProgramFolder, "no-device"));
            Call(Form, "ThreadFunc_UsbConnect");
            // The panel's pin range, as an accepted channel scan leaves it
            foreach (string Name in new[] { "RX_START_CH", "RX_END_CH", "TX_START_CH", "TX_END_CH" })
            {
                Call(Form, "SetTuningDataToTPLProcess", Name, (ushort)new[] { 4, 23, 3, 17 }[Array.IndexOf(new[] { "RX_START_CH", "RX_END_CH", "TX_START_CH", "TX_END_CH" }, Name)]);
            }
        }

        private void Operator(object sender, EventArgs e)
        {
            string State = Field<object>(Form, "genumAICoreStatus").ToString();
            if (State == "FIND_PEAK_TOUCH_NOTIFY" || State == "FIND_MINIMUM_TOUCH")
            {
                File.WriteAllText(TouchFile, "");
            }
            else if (State.EndsWith("_NOTIFY"))
            {
                File.Delete(TouchFile);
            }
        }

        [Fact]
        public void AutoTune_ReachesASuggestionAndWritesTheRun()
        {
            Global_Struct.ScanChannelResult = new _SCAN_CHANNEL_RESULT();
            using (Timer Touching = new Timer() { Interval = 20 })
            {
                Touching.Tick += Operator;
                Touching.Start();
                RunWorker(() => Call(Form, "btnRecord_Click", Form, EventArgs.Empty), "thdStartTest", DialogResult.Yes);
            }
            File.Delete(TouchFile);

            Assert.Equal("FINISH", Field<object>(Form, "genumAICoreStatus").ToString());
            Assert.True(Global_Struct.SugesstionParameter.MC.bFindParameter);
            Assert.Equal((int)Global_Struct.SugesstionParameter.MC.u16GAIN_RF, Convert.ToInt32(AdcRow("MC_GAIN_RF").Cells[1].Value));
            Assert.True(File.Exists(SignalFile));
            ILI_SQLDatabase Database = new ILI_SQLDatabase();
            Database.OpenDataBase();
            Assert.Equal(18, Database.ExecuteSQLCommandWithQueryScalarINT("SELECT COUNT(*) FROM FindMaxTouchMutualTable;"));
            Assert.True(Database.ExecuteSQLCommandWithQueryScalarINT("SELECT COUNT(*) FROM MutualPeakTable WHERE Peak1DeltaC > 200;") > 0);
            Assert.True(Database.ExecuteSQLCommandWithQueryScalarINT("SELECT COUNT(*) FROM FindMaxTouchSCXTable WHERE Candidate = 1 AND MinimumTouch > 20;") > 0);
            Database.CloseDataBase();
        }
    }
}
