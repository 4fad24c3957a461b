using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Global;
using WELROVIK;
using Xunit;

namespace Auto_Tuning.Tests
{
    /// <summary>
    /// The rules the tuning run rests on, each through the program's own code: gain ranks, peak
    /// finding, and candidate selection in the settle and minimum-touch passes.
    /// </summary>
    public class TuningRulesTests : WindowTestBase
    {
        [Fact]
        public void GainRank_MapsBothWaysAndRefusesOutOfRange()
        {
            ushort u16RF = 0, u16RINT = 0;
            for (int i32Rank = Global_Function.GainRankMin; i32Rank <= Global_Function.GainRankMax; i32Rank++)
            {
                Global_Function.GetActualGainValue(i32Rank, ref u16RF, ref u16RINT);
                Assert.Equal(i32Rank, Global_Function.GetGainWeight(u16RF, u16RINT));
            }
            Global_Function.GetActualGainValue(20, ref u16RF, ref u16RINT);
            Assert.Equal(new ushort[] { 7, 5 }, new[] { u16RF, u16RINT });
            Assert.Throws<CustomException.GainOutOfRangeException>(() => Global_Function.GetActualGainValue(36, ref u16RF, ref u16RINT));
            Assert.Throws<CustomException.GainOutOfRangeException>(() => Global_Function.GetGainWeight(8, 3));
        }

        [Fact]
        public void FindPeakNodes_TakesTheLargestDeltaAndItsOppositeQuadrant()
        {
            _SYS_OTHERS.gu8Sense_Ch_NUM = 20;
            _SYS_OTHERS.gu8Drive_Ch_NUM = 15;
            Criterion.FIND_PEAK_DELTA_C = 200;
            for (int y = 0; y < 15; y++)
            {
                for (int x = 0; x < 20; x++)
                {
                    Global_Variable.gai32RawData_BG[y, x] = 2500;
                    Global_Variable.gai32RawData_Touch[y, x] = 2500;
                }
            }
            Global_Variable.gai32RawData_Touch[11, 15] = 2050;
            Global_Variable.gai32RawData_Touch[3, 5] = 2100;
            Global_Variable.gai32RawData_Touch[2, 16] = 1900;
            Assert.False(Form.Find_Peak_Nodes());

            Global_Variable.gai32RawData_Touch[2, 16] = 2500;
            Assert.True(Form.Find_Peak_Nodes());
            Assert.Equal(new System.Drawing.Point(15, 11), PeakPoint.Peak1);
            Assert.Equal(new System.Drawing.Point(5, 3), PeakPoint.Peak2);
        }

        [Fact]
        public void SweepLevel_TakesTheLargestPulseNumberForAnUnboundedScanTime()
        {
            // An empty report rate leaves the scan time at 1000 / 0.
            Global_Struct.ParameterBuffer.dScanTime = 1000.0 / 0;
            Call(Form, "AI_Sweep_Level", true, 20);
            Assert.NotEqual(0, Global_Struct.ParameterBuffer.u16NODP_Max);
            Assert.Equal(Global_Struct.ParameterBuffer.u16NODP_Max, ControlVariable.u16NODP);
        }

        /// <summary>
        /// Opens the window's databases on a fresh TuningData.db holding the mutual tables and
        /// the given candidate rows (Number, GAIN_RANK, GAIN_RF, GAIN_RINT, TXPW) with frames
        /// made by Frame(number, frame) = { Peak1Touch, Peak2Touch, Peak1UnTouch, Peak2UnTouch }.
        /// </summary>
        private void MutualRun(int[][] Rows, Func<int, int, int[]> Frame)
        {
            File.Delete(ProgramFolder + "TuningData.db");
            foreach (string Name in new[] { "SQLDB1", "SQLDB2", "SQLDB3", "SQLDB4", "SQLDB5" })
            {
                Field<ILI_SQLDatabase>(Form, Name).OpenDataBase();
            }
            ILI_SQLDatabase Database = Field<ILI_SQLDatabase>(Form, "SQLDB1");
            Database.ExecuteSQLCommandNonQuery("CREATE TABLE FindMaxTouchMutualTable (Number INTEGER, GAIN_RANK INTEGER, GAIN_RF INTEGER, GAIN_RINT INTEGER, BK_CNT INTEGER, TDF INTEGER, TXPW INTEGER, NODP INTEGER, Candidate INTEGER, FarMinusNear REAL, SNR REAL, DeltaC75 REAL, MinimumTouch INTEGER);");
            Database.ExecuteSQLCommandNonQuery("CREATE TABLE MutualPeakTable (Number INTEGER, DataCount INTEGER, Peak1Touch INTEGER, Peak2Touch INTEGER, Peak1UnTouch INTEGER, Peak2UnTouch INTEGER, Peak1DeltaC INTEGER, Peak2DeltaC INTEGER);");
            foreach (int[] Row in Rows)
            {
                Database.ExecuteSQLCommandNonQuery("INSERT INTO FindMaxTouchMutualTable VALUES (@p0, @p1, @p2, @p3, 2, 20, @p4, 4, 1, 0, 0, 0, 0);", Row[0], Row[1], Row[2], Row[3], Row[4]);
                for (int i = 0; i < Global_Struct.ParameterBuffer.u16SNR_FRAME_CNT; i++)
                {
                    int[] Peaks = Frame(Row[0], i);
                    Database.ExecuteSQLCommandNonQuery("INSERT INTO MutualPeakTable VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7);",
                                                       Row[0], i, Peaks[0], Peaks[1], Peaks[2], Peaks[3], Peaks[2] - Peaks[0], Peaks[3] - Peaks[1]);
                }
            }
        }

        /// <summary>
        /// The column Name of every candidate row, in Number order.
        /// </summary>
        private List<string> Column(string Name)
        {
            List<string> Values = new List<string>();
            SQLiteDataReader Reader = Field<ILI_SQLDatabase>(Form, "SQLDB1").ExecuteSQLCommandWithQuery("SELECT " + Name + " FROM FindMaxTouchMutualTable ORDER BY Number;");
            while (Reader.Read())
            {
                Values.Add(Reader[0].ToString());
            }
            Reader.Close();
            return Values;
        }

        [Fact]
        public void SettleTDF_RejectsFarNearSnrAndKeepsTheShortestPulsePerGain()
        {
            // 1: the peaks differ by 100 (criterion 30); 2: touched noise as large as the delta;
            // 3 to 5: good, one gain, pulse widths 93, 83, 73, where 3 touches half as deep as
            // the others; 6: good, another gain.
            MutualRun(new[] { new[] { 1, 12, 3, 3, 93 }, new[] { 2, 12, 3, 3, 83 }, new[] { 3, 11, 1, 2, 93 }, new[] { 4, 11, 1, 2, 83 }, new[] { 5, 11, 1, 2, 73 }, new[] { 6, 10, 4, 3, 73 } },
                      (Number, Frame) => new[] { Number == 2 ? 2000 + ((Frame % 2 == 0) ? 600 : -600) : 2000 + Frame % 3, 2000 + Frame % 2, Number == 3 ? 2300 : 2600, Number == 1 ? 2500 : Number == 3 ? 2295 : 2595 });
            Form.Find_Mutual_Settle_TDF();

            Assert.Equal(new[] { "0", "0", "0", "0", "1", "1" }, Column("Candidate"));
            // Each row of a gain is judged on its own average delta against the gain's largest.
            Assert.True(double.Parse(Column("DeltaC75")[2]) <= 0.75);
            Assert.True(double.Parse(Column("DeltaC75")[3]) > 0.75);
            Assert.True(double.Parse(Column("FarMinusNear")[0]) >= Criterion.MC_NEAR_FAR_DELTA_C);
            Assert.True(double.Parse(Column("SNR")[1]) <= Criterion.SNR_CRITERION);
            Assert.True(double.Parse(Column("SNR")[4]) > Criterion.SNR_CRITERION);
        }

        [Fact]
        public void Passes_EndTheirTransactionOnAStopOrAFailedCommand()
        {
            MutualRun(new[] { new[] { 1, 1, 7, 2, 73 } }, (Number, Frame) => new[] { 2000, 2000, 2600, 2600 });
            SetField(Form, "IsUserStopTest", true);
            Call(Form, "Find_Candidate_Mutual_DAC_UnTouch");
            Writable();
            SetField(Form, "IsUserStopTest", false);
            Field<KK_USB.USBHID>(Form, "UsbHid").MyDeviceDetected = false;
            Assert.False((bool)Call(Form, "Find_Candidate_Mutual_DAC_UnTouch"));
            Writable();
            Assert.False((bool)Call(Form, "Find_MC_Minimum_Touch"));
            Writable();
        }

        /// <summary>
        /// Another of the window's connections can write the run's database: no pass left a
        /// reader or a transaction open.
        /// </summary>
        private void Writable()
        {
            Field<ILI_SQLDatabase>(Form, "SQLDB4").ExecuteSQLCommandNonQuery("UPDATE FindMaxTouchMutualTable SET SNR = 0;");
        }

        /// <summary>
        /// Runs the window's method Name on a worker thread with the device connected, its reader
        /// running and the panel touched, answering Yes; gives its result.
        /// </summary>
        private object TouchedRun(string Name)
        {
            File.WriteAllText(Path.Combine(ProgramFolder, "panel-touched"), "");
            object[] Reader = { (byte)1, null, new ThreadStart(Form.ThreadFunc_UsbRead) };
            Call(Form, "Thread_Setting", Reader);
            object Result = null;
            RunWorker(() =>
            {
                Thread Worker = new Thread(() => Result = Call(Form, Name));
                Worker.Start();
                return Worker;
            }, DialogResult.Yes);
            Reader[0] = (byte)2;
            Call(Form, "Thread_Setting", Reader);
            File.Delete(Path.Combine(ProgramFolder, "panel-touched"));
            return Result;
        }

        [Fact]
        public void MinimumTouch_TakesTheHighestRankWhoseSmallestDeltaPasses()
        {
            File.Delete(Path.Combine(ProgramFolder, "no-device"));
            Call(Form, "ThreadFunc_UsbConnect");
            // Rank 35 (RF 1, RINT 6) touches the panel too weakly for the criterion; rank 1 does not.
            MutualRun(new[] { new[] { 1, 1, 7, 2, 73 }, new[] { 2, 35, 1, 6, 73 } }, (Number, Frame) => new[] { 2000, 2000, 2600, 2600 });
            Criterion.MC_MIN_TOUCH = 50;
            bool bolFound = (bool)TouchedRun("Find_MC_Minimum_Touch");

            Assert.True(bolFound);
            Assert.Equal(new ushort[] { 7, 2 }, new[] { Global_Struct.SugesstionParameter.MC.u16GAIN_RF, Global_Struct.SugesstionParameter.MC.u16GAIN_RINT });
            List<string> MinimumTouch = Column("MinimumTouch");
            Assert.True(int.Parse(MinimumTouch[0]) > 50 && int.Parse(MinimumTouch[1]) < 50);
        }

        [Fact]
        public void Suggestion_OnAnSnrTieTakesTheMutualTiming()
        {
            File.Delete(Path.Combine(ProgramFolder, "no-device"));
            Call(Form, "ThreadFunc_UsbConnect");
            Global_Variable.gbolSelf_Support = true;
            // One candidate in each table, all with SNR 0.
            MutualRun(new[] { new[] { 1, 1, 7, 2, 73 } }, (Number, Frame) => new[] { 2000, 2000, 2600, 2600 });
            Field<ILI_SQLDatabase>(Form, "SQLDB1").ExecuteSQLCommandNonQuery("CREATE TABLE FindMaxTouchSCXTable AS SELECT * FROM FindMaxTouchMutualTable;");
            Field<ILI_SQLDatabase>(Form, "SQLDB1").ExecuteSQLCommandNonQuery("CREATE TABLE FindMaxTouchSCYTable AS SELECT * FROM FindMaxTouchMutualTable;");
            Criterion.MC_MIN_TOUCH = Criterion.SCX_MIN_TOUCH = Criterion.SCY_MIN_TOUCH = 10;
            TouchedRun("AI_Process_Find_Minimum_Touch");

            Assert.True(Global_Struct.SugesstionParameter.SCY.bFindParameter);
            Assert.Equal(73, Convert.ToInt32(AdcRow("TX_PULSE_WIDTH").Cells[1].Value));
            Assert.Equal(4, Convert.ToInt32(AdcRow("PULSE_NUMBER").Cells[1].Value));
        }
    }
}
