/*
 * Runs the window's automatic tuning to its end and checks the result. Tune starts the record
 * worker while a 20 ms window timer calls Operator, which plays the operator: it creates or
 * deletes the touch file as the state asks, and it presses stop once the state reaches StopFrom.
 * Count reads results back from the tuning database with one scalar query.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Global;
using Steema.TeeChart;
using WELROVIK;
using Xunit;

namespace Auto_Tuning.Tests
{
    /// <summary>
    /// The tuning state machine against the stand-in panel. The operator answers
    /// every prompt and puts the rods on (file panel-touched) while the touch steps ask for them.
    /// </summary>
    public class AutoTuneTests : WindowTestBase
    {
        /// <summary>
        /// Operator creates this file in the two touch states and deletes it on every other notify
        /// state.
        /// </summary>
        private static readonly string TouchFile = Path.Combine(ProgramFolder, "panel-touched");
        /// <summary>
        /// The numeric state from which Operator presses stop; the default is never reached.
        /// </summary>
        private int StopFrom = int.MaxValue;

        public AutoTuneTests()
        {
            // Removed before the connect, the same order DeviceTests uses before asserting that
            // the device opened.
            File.Delete(Path.Combine(ProgramFolder, "no-device"));
            Call(Form, "ThreadFunc_UsbConnect");
            Global_Struct.ScanChannelResult = new _SCAN_CHANNEL_RESULT();
            // The panel's pin range, as an accepted channel scan leaves it
            string[] astrName = { "RX_START_CH", "RX_END_CH", "TX_START_CH", "TX_END_CH" };
            ushort[] au16Pin = { 4, 23, 3, 17 };
            for (int i = 0; i < astrName.Length; i++)
            {
                Call(Form, "SetTuningDataToTPLProcess", astrName[i], au16Pin[i]);
            }
        }

        private void Operator(object sender, EventArgs e)
        {
            // Runs on the window's thread, since a Windows Forms timer ticks only while RunWorker
            // pumps messages.
            object CoreState = Field<object>(Form, "genumAICoreStatus");
            string State = CoreState.ToString();
            if (State == "FIND_PEAK_TOUCH_NOTIFY" || State == "FIND_MINIMUM_TOUCH")
            {
                File.WriteAllText(TouchFile, "");
            }
            else if (State.EndsWith("_NOTIFY"))
            {
                File.Delete(TouchFile);
            }
            // The state is compared by its numeric value, so with StopFrom 7 every state numbered
            // 7 or more presses stop again on each tick.
            if (Convert.ToInt32(CoreState) >= StopFrom)
            {
                Call(Form, "btnStopRecord_Click", Form, EventArgs.Empty);
            }
        }

        private void Tune()
        {
            // Started before the run so that RunWorker's loop pumps its ticks; RunWorker answers
            // Yes to each prompt that offers Yes.
            using (Timer Touching = new Timer() { Interval = 20 })
            {
                Touching.Tick += Operator;
                Touching.Start();
                RunWorker(() => Click("btnRecord_Click", "thdStartTest"), DialogResult.Yes);
            }
            File.Delete(TouchFile);
        }

        private int Count(string Query)
        {
            ILI_SQLDatabase Database = new ILI_SQLDatabase();
            Database.OpenDataBase();
            int i32Count = Database.ExecuteSQLCommandWithQueryScalarINT(Query);
            Database.CloseDataBase();
            return i32Count;
        }

        [Fact]
        public void AutoTune_ReachesASuggestionAndWritesTheRun()
        {
            Tune();

            // A full run must reach FINISH with a suggestion whose MC gain appears in the ADC
            // grid. It must also write the signal file, which the base constructor deleted.
            Assert.Equal("FINISH", Field<object>(Form, "genumAICoreStatus").ToString());
            Assert.True(Global_Struct.SugesstionParameter.MC.bFindParameter);
            Assert.Equal((int)Global_Struct.SugesstionParameter.MC.u16GAIN_RF, Convert.ToInt32(AdcRow("MC_GAIN_RF").Cells[1].Value));
            Assert.True(File.Exists(SignalFile));
            Assert.Equal(18, Count("SELECT COUNT(*) FROM FindMaxTouchMutualTable;"));
            Assert.True(Count("SELECT COUNT(*) FROM MutualPeakTable WHERE Peak1DeltaC > 200;") > 0);
            Assert.True(Count("SELECT COUNT(*) FROM FindMaxTouchSCXTable WHERE Candidate = 1 AND MinimumTouch > 20;") > 0);
            Assert.True(Field<Button>(Form, "btnStart").Enabled);
        }

        [Fact]
        public void StopDuringTheSweep_EndsInUserStop()
        {
            // From START_SWEEP_TOUCH_PARAMETER on; a sweep too quick to catch stops at the next prompt
            StopFrom = 7;
            // Operator checks every 20 ms, so stop lands on the first tick at or after state 7; no
            // suggestion is found and the start button is enabled again.
            Tune();

            Assert.Equal("USER_STOP", Field<object>(Form, "genumAICoreStatus").ToString());
            Assert.False(Global_Struct.SugesstionParameter.MC.bFindParameter);
            Assert.True(Field<Button>(Form, "btnStart").Enabled);
        }

        [Fact]
        public void Diagram_PlotsEachCandidateOfTheRun_AndReportsANonTuningDatabase()
        {
            Tune();
            // The finished run's diagram: one series a candidate, on each of the three charts
            Field<RadioButton>(Form, "radioOptimumSCX").Checked = true;
            Field<RadioButton>(Form, "radioOptimumPeak2").Checked = true;
            Call(Form, "radioOptimum_Click", Form, EventArgs.Empty);
            TChart Chart = Field<TChart>(Form, "tChartDeltaC");
            int i32Candidates = Count("SELECT COUNT(*) FROM FindMaxTouchSCXTable WHERE Candidate = 1;");
            Assert.Equal(i32Candidates, Chart.Series.Count);
            Assert.All(Chart.Series, x => Assert.StartsWith("RF=", x.Title));
            // Each pulse width of a candidate's gain and BK: its average, its frames, its average again
            Assert.Equal(i32Candidates, Field<TChart>(Form, "tChartTouch").Series.Count);
            // For example, a frame count of 10 gives 3 × 12 = 36 points per candidate, so 2
            // candidates sum to 72.
            Assert.Equal(3 * (Global_Struct.ParameterBuffer.u16SNR_FRAME_CNT + 2) * i32Candidates, Chart.Series.Sum(x => x.Points.Count));

            // A database without the tuning tables: the program's message, nothing plotted
            string EmptyFile = Path.Combine(ProgramFolder, "empty.db");
            // Deleted so that the path names no existing file.
            File.Delete(EmptyFile);
            Field<TextBox>(Form, "textBox1").Text = EmptyFile;
            // The click runs here and returns null, so the wait ends at once. The answering timer
            // closes the program's message box with OK while the box runs its own loop.
            RunWorker(() =>
            {
                Call(Form, "radioOptimum_Click", Form, EventArgs.Empty);
                return null;
            }, DialogResult.OK);
            Assert.Empty(Chart.Series);
        }
    }
}
