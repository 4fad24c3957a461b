/*
 * Picks the two nodes with the largest background-minus-touch deltas from the global raw frame,
 * then screens a table of settings for each of three channel groups (mutual, SCX and SCY), marking
 * rejected settings with Candidate = 0. Find_Peak_Nodes works only on the global arrays and writes
 * Global.PeakPoint. The three settle routines work only through SQLite tables and follow the same
 * pipeline. For each candidate they test the far-near gap, then the SNR from TDF_Satisfy_SNR, then
 * the ratio of its average peak delta to the best peak in its GAIN_RF/GAIN_RINT/BK_CNT group,
 * writing each measure beside the verdict. A second pass keeps one candidate per GAIN_RF/GAIN_RINT
 * pair; first-pass writes go through SQLDB5 in one transaction and the pruning pass writes through
 * SQLDB3 in its own.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Data.SQLite;


namespace SOP
{
    public partial class FormMain : Form
    {

        public bool Find_Peak_Nodes()
        {
            // Half the sense channel count, rounded up, marks the split between the two sense
            // quadrants. For example, 15 channels give (byte)(7.5 + 0.5) = 8, so sense indexes 0
            // to 7 fall in quadrant 0 and 8 to 14 in quadrant 1; 16 channels also give 8.
            byte SenseHalf = (byte)(1.0 * Global._SYS_OTHERS.gu8Sense_Ch_NUM / 2 + 0.5);
            // The same rounding for drive channels cuts the panel into a 2 by 2 grid of quadrants,
            // indexed [drive quadrant, sense quadrant] in the arrays below.
            byte DriveHalf = (byte)(1.0 * Global._SYS_OTHERS.gu8Drive_Ch_NUM / 2 + 0.5);

            // Search the peak nodes
            Point PeakQuadrant = new Point(0, 0);
            int PeakDelta;
            // Each quadrant's maximum starts at 0, so only strictly positive deltas are ever
            // recorded. A quadrant with none keeps 0, and its entry in PeakNodePoint stays at (0,
            // 0).
            int[,] Max_Array = { { 0, 0 }, { 0, 0 } };
            // PeakNodePoint[d, s] holds the node of the maximum in that quadrant. X is the sense
            // index and Y the drive index, matching the [Y, X] order of the global arrays.
            Point[,] PeakNodePoint = { { new Point(0, 0), new Point(0, 0) }, { new Point(0, 0), new Point(0, 0) } };

            string DeltaLine;
            int X, Y;
            byte SenseQuadrant, DriveQuadrant;

            for (X = 0; X < Global._SYS_OTHERS.gu8Sense_Ch_NUM; X++)
            {
                // Each console line starts with the sense index and then lists that sense
                // channel's delta at every drive index, so the printed grid is transposed against
                // the [drive, sense] arrays.
                DeltaLine = String.Format("\t{0},", X);

                for (Y = 0; Y < Global._SYS_OTHERS.gu8Drive_Ch_NUM; Y++)
                {
                    // The quadrant index is always 0 or 1. For example, drive index 9 with DriveHalf 8
                    // gives 1, and index 7 gives 0.
                    DriveQuadrant = (byte)(Y / DriveHalf);
                    SenseQuadrant = (byte)(X / SenseHalf);

                    // Background minus touch, so a node whose touch reading is below its
                    // background gives a positive delta. The result is stored back into the global
                    // DeltaC array, which the Peak2 check below reads again.
                    Global.Global_Variable.gai32RawData_DeltaC[Y, X] = Global.Global_Variable.gai32RawData_BG[Y, X] - Global.Global_Variable.gai32RawData_Touch[Y, X];

                    // Strict greater-than keeps the first node reached on a tie. The scan runs
                    // sense index in the outer loop and drive index in the inner loop.
                    if (Global.Global_Variable.gai32RawData_DeltaC[Y, X] > Max_Array[DriveQuadrant, SenseQuadrant])
                    {
                        PeakNodePoint[DriveQuadrant, SenseQuadrant].X = X;
                        PeakNodePoint[DriveQuadrant, SenseQuadrant].Y = Y;
                        Max_Array[DriveQuadrant, SenseQuadrant] = Global.Global_Variable.gai32RawData_DeltaC[Y, X];
                    }

                    DeltaLine += String.Format("\t{0},", Global.Global_Variable.gai32RawData_DeltaC[Y, X]);
                }

                Console.WriteLine(DeltaLine);
            }

            // Picks the quadrant with the largest maximum. On a tie between [0,0] and [0,1] the
            // else branch picks [0,1], and later ties keep the earlier pick. Example: maxima 300,
            // 500, 450, 200 for [0,0], [0,1], [1,0], [1,1] give quadrant [0,1] with PeakDelta 500.
            // PeakQuadrant.X holds the drive-quadrant index and .Y the sense one.
            if (Max_Array[0, 0] > Max_Array[0, 1])
            {
                PeakQuadrant.X = 0;
                PeakQuadrant.Y = 0;
                PeakDelta = Max_Array[0, 0];
            }
            else
            {
                PeakQuadrant.X = 0;
                PeakQuadrant.Y = 1;
                PeakDelta = Max_Array[0, 1];
            }

            if (Max_Array[1, 0] > PeakDelta)
            {
                PeakQuadrant.X = 1;
                PeakQuadrant.Y = 0;
                PeakDelta = Max_Array[1, 0];
            }

            if (Max_Array[1, 1] > PeakDelta)
            {
                PeakQuadrant.X = 1;
                PeakQuadrant.Y = 1;
                PeakDelta = Max_Array[1, 1];
            }


            // If even the strongest quadrant is under the threshold, the method reports no touch
            // and leaves Global.PeakPoint unchanged.
            if (PeakDelta < Global.Criterion.FIND_PEAK_DELTA_C)
            {
                return false;
            }

            // Peak1 is the strongest node overall. Its X is a sense index and its Y a drive index.
            Global.PeakPoint.Peak1.X = PeakNodePoint[PeakQuadrant.X, PeakQuadrant.Y].X;
            Global.PeakPoint.Peak1.Y = PeakNodePoint[PeakQuadrant.X, PeakQuadrant.Y].Y;

            // Peak2 comes from the diagonally opposite quadrant, found by flipping both indexes.
            // With the peak in [0,1], Peak2 comes from [1,0]. A second touch in a side-adjacent
            // quadrant is never chosen as Peak2.
            Global.PeakPoint.Peak2.X = PeakNodePoint[PeakQuadrant.X == 1 ? 0 : 1, PeakQuadrant.Y == 1 ? 0 : 1].X;
            Global.PeakPoint.Peak2.Y = PeakNodePoint[PeakQuadrant.X == 1 ? 0 : 1, PeakQuadrant.Y == 1 ? 0 : 1].Y;


            // Both peaks are stored before this check, so a false return here still leaves the new
            // points in Global.PeakPoint. The delta is read back at Peak2's node, indexed [drive,
            // sense].
            if (Global.Global_Variable.gai32RawData_DeltaC[Global.PeakPoint.Peak2.Y, Global.PeakPoint.Peak2.X] < Global.Criterion.FIND_PEAK_DELTA_C)
            {
                return false;
            }

            // True means both stored nodes reached FIND_PEAK_DELTA_C.
            return true;
        }


        /// <summary>
        /// Screens every setting in FindMaxTouchMutualTable against its rows in MutualPeakTable.
        /// Rows already at Candidate 0 are skipped. A row that fails a stage gets Candidate = 0 and
        /// skips the later stages, and each measure it reached is saved in its own column.
        /// </summary>
        public void Find_Mutual_Settle_TDF()
        {
            double SNR;
            string script;
            double AvgFarNear;
            double DeltaC75 = 0;
            double MaxPeakDeltaC = 0;
            int StartNumber;
            int EndNumber = 0;

            //=====================================
            // (1) Far - Near method
            //=====================================
            SQLDB5.BeginTransaction();

            // The outer reader stays open on SQLDB1 for the whole first pass. Lookups run on
            // SQLDB2, SQLDB3 and SQLDB4, each with its own reader, and all updates go through
            // SQLDB5.
            SQLiteDataReader sqR = SQLDB1.ExecuteSQLCommandWithQuery("SELECT Number, Candidate FROM FindMaxTouchMutualTable;");
            while (sqR.Read())
            {
                // Candidate is read as text and parsed, so a NULL or non-integer value makes
                // int.Parse throw.
                if (int.Parse(sqR["Candidate"].ToString()) == 1)
                {
                    // Gap between the average Peak1 and Peak2 deltas over all rows of this Number;
                    // a gap at or above MC_NEAR_FAR_DELTA_C drops the setting. Example: averages
                    // 520 and 480 give 40.
                    AvgFarNear = TDF_Satisfy_FarNear(int.Parse(sqR["Number"].ToString()), "MutualPeakTable");

                    if (AvgFarNear >= Global.Criterion.MC_NEAR_FAR_DELTA_C)
                    {
                        // The invariant culture keeps the decimal point as '.' in the SQL text
                        // whatever the machine's locale. A comma separator would split the value
                        // inside the statement.
                        script = String.Format(CultureInfo.InvariantCulture, "UPDATE FindMaxTouchMutualTable SET Candidate = 0, FarMinusNear = {0} WHERE Number = {1};",
                                               AvgFarNear, int.Parse(sqR["Number"].ToString()));

                        SQLDB5.ExecuteSQLCommandNonQuery(script);
                    }
                    else
                    {
                        // A passing row keeps Candidate = 1 but still records its gap before it
                        // moves on to the SNR test.
                        script = String.Format(CultureInfo.InvariantCulture, "UPDATE FindMaxTouchMutualTable SET FarMinusNear = {0} WHERE Number = {1};",
                                               AvgFarNear, int.Parse(sqR["Number"].ToString()));

                        SQLDB5.ExecuteSQLCommandNonQuery(script);

                        //=====================================
                        // (2) SNR Criterion  Near - Far method
                        //=====================================
                        SNR = TDF_Satisfy_SNR(int.Parse(sqR["Number"].ToString()), "MutualPeakTable");

                        // An SNR at or below SNR_CRITERION rejects the row. A non-finite SNR comes
                        // back as 0 dB, so it is judged like a real 0 dB value.
                        if (SNR <= Global.Criterion.SNR_CRITERION)
                        {
                            script = String.Format(CultureInfo.InvariantCulture, "UPDATE FindMaxTouchMutualTable SET Candidate = 0, SNR = {0} WHERE Number = {1};",
                                                   SNR, int.Parse(sqR["Number"].ToString()));

                            SQLDB5.ExecuteSQLCommandNonQuery(script);
                        }
                        else
                        {
                            script = String.Format(CultureInfo.InvariantCulture, "UPDATE FindMaxTouchMutualTable SET SNR = {0} WHERE Number = {1};",
                                                   SNR, int.Parse(sqR["Number"].ToString()));
                            SQLDB5.ExecuteSQLCommandNonQuery(script);

                            //=====================================
                            // (3) Select unique touch setting
                            //=====================================
                            script = String.Format("SELECT GAIN_RF, GAIN_RINT, BK_CNT FROM FindMaxTouchMutualTable WHERE Number = {0};", int.Parse(sqR["Number"].ToString()));

                            // Reads the current row's GAIN_RF, GAIN_RINT and BK_CNT. Together
                            // these three values define the group that the ratio test compares
                            // against.
                            SQLiteDataReader sqRInterleave_AFE_Dynamic = SQLDB2.ExecuteSQLCommandWithQuery(script);

                            if (sqRInterleave_AFE_Dynamic.Read())
                            {
                                // -1 means no Number has been read yet. MaxPeakDeltaC is reset so
                                // that each row compares only against its own group.
                                StartNumber = -1;
                                MaxPeakDeltaC = 0;

                                // Search Start Number
                                script = String.Format("SELECT Number FROM FindMaxTouchMutualTable WHERE GAIN_RF = {0} AND GAIN_RINT = {1} AND BK_CNT = {2};",
                                                       sqRInterleave_AFE_Dynamic["GAIN_RF"].ToString(),
                                                       sqRInterleave_AFE_Dynamic["GAIN_RINT"].ToString(),
                                                       sqRInterleave_AFE_Dynamic["BK_CNT"].ToString());

                                // Start and end come from the first and last rows this query
                                // returns; the query has no ORDER BY.
                                SQLiteDataReader sqR_Series_Found_Candidate1_3 = SQLDB3.ExecuteSQLCommandWithQuery(script);
                                while (sqR_Series_Found_Candidate1_3.Read())
                                {
                                    if (StartNumber == -1)
                                    {
                                        StartNumber = int.Parse(sqR_Series_Found_Candidate1_3["Number"].ToString());
                                    }
                                    EndNumber = int.Parse(sqR_Series_Found_Candidate1_3["Number"].ToString());
                                }
                                sqR_Series_Found_Candidate1_3.Close();

                                // Search the maximum delta value in the same series setting
                                for (int u = StartNumber; u <= EndNumber; u++)
                                {
                                    // Every Number from StartNumber to EndNumber is visited,
                                    // whatever its settings, and only those still at Candidate 1
                                    // add to the maximum. Example: if 10 and 11 are candidates
                                    // with MAX(Peak1DeltaC) 800 and 950 and MAX(Peak2DeltaC) 900
                                    // and 700, and 12 is not, the result is 950.
                                    script = String.Format("SELECT Candidate FROM FindMaxTouchMutualTable WHERE Number = {0};", u);
                                    if (SQLDB3.ExecuteSQLCommandWithQueryScalarINT(script) == 1)
                                    {
                                        script = String.Format("SELECT MAX(Peak1DeltaC) FROM MutualPeakTable WHERE Number = {0};", u);
                                        // Because Math.Max starts from 0, a group whose peaks are
                                        // all negative leaves MaxPeakDeltaC at 0.
                                        MaxPeakDeltaC = Math.Max(MaxPeakDeltaC, SQLDB3.ExecuteSQLCommandWithQueryScalarDOU(script));

                                        script = String.Format("SELECT MAX(Peak2DeltaC) FROM MutualPeakTable WHERE Number = {0};", u);
                                        MaxPeakDeltaC = Math.Max(MaxPeakDeltaC, SQLDB3.ExecuteSQLCommandWithQueryScalarDOU(script));
                                    }
                                }

                                // Search the delta value with 75% MaxPeakDeltaC
                                script = String.Format("SELECT Number FROM FindMaxTouchMutualTable WHERE Candidate = 1 AND GAIN_RF = {0} AND GAIN_RINT = {1} AND BK_CNT = {2};",
                                                       sqRInterleave_AFE_Dynamic["GAIN_RF"].ToString(),
                                                       sqRInterleave_AFE_Dynamic["GAIN_RINT"].ToString(),
                                                       sqRInterleave_AFE_Dynamic["BK_CNT"].ToString());

                                SQLiteDataReader sqR_Series_Found_Candidate1 = SQLDB3.ExecuteSQLCommandWithQuery(script);
                                // For the outer row among the group's remaining candidates, this
                                // takes the larger of its two average peak deltas.
                                while (sqR_Series_Found_Candidate1.Read())
                                {
                                    if (sqR_Series_Found_Candidate1["Number"].ToString() != sqR["Number"].ToString())
                                        continue;

                                    // For Peak1
                                    script = String.Format("SELECT AVG(Peak1DeltaC) FROM MutualPeakTable WHERE Number = {0};",
                                                            sqR_Series_Found_Candidate1["Number"].ToString());
                                    // Uses the average, not the maximum, of this Number's Peak1
                                    // deltas; the Peak2 average replaces it only if larger.
                                    // Example: averages 720 and 760 give DeltaC75 760.
                                    DeltaC75 = SQLDB4.ExecuteSQLCommandWithQueryScalarDOU(script);

                                    // For Peak2
                                    script = String.Format("SELECT AVG(Peak2DeltaC) FROM MutualPeakTable WHERE Number = {0};",
                                                            sqR_Series_Found_Candidate1["Number"].ToString());
                                    DeltaC75 = Math.Max(DeltaC75, SQLDB4.ExecuteSQLCommandWithQueryScalarDOU(script));
                                }
                                sqR_Series_Found_Candidate1.Close();

                                // Ratio of this setting's average peak to the group's best single
                                // peak. Example: 760 / 950 = 0.8.
                                Double DeltaCRatio = DeltaC75 / MaxPeakDeltaC;
                                // A zero MaxPeakDeltaC makes the ratio NaN (0/0) or infinite.
                                // Either is replaced by 0, which then fails the 0.75 test below.
                                if (Double.IsInfinity(DeltaCRatio) || Double.IsNaN(DeltaCRatio) || Double.IsNegativeInfinity(DeltaCRatio) || Double.IsPositiveInfinity(DeltaCRatio))
                                {
                                    DeltaCRatio = 0;
                                }

                                // Rejects the setting if its average is 75% of the peak or less,
                                // or if the average itself is 4000 or more. With 760 and 950, the
                                // ratio 0.8 passes; 700 / 950 ≈ 0.74 fails.
                                if ((DeltaCRatio <= 0.75) || (DeltaC75 >= 4000))
                                {
                                    // The DeltaC75 column receives the ratio, not the average
                                    // delta.
                                    script = String.Format(CultureInfo.InvariantCulture, "UPDATE FindMaxTouchMutualTable SET Candidate = 0, DeltaC75 = {0} WHERE Number = {1};",
                                                            DeltaCRatio, int.Parse(sqR["Number"].ToString()));

                                    SQLDB5.ExecuteSQLCommandNonQuery(script);
                                }
                                else
                                {
                                    script = String.Format(CultureInfo.InvariantCulture, "UPDATE FindMaxTouchMutualTable SET DeltaC75 = {0} WHERE Number = {1};",
                                                            DeltaCRatio, int.Parse(sqR["Number"].ToString()));

                                    SQLDB5.ExecuteSQLCommandNonQuery(script);
                                }
                            }
                            sqRInterleave_AFE_Dynamic.Close();
                        }
                    }
                }

            }
            sqR.Close();

            // Ends the first-pass transaction, so the pruning pass below starts from the committed
            // Candidate values.
            SQLDB5.CommitTransaction();

            //=====================================
            // Search the minimum delta value in the same setting, but different Ph
            //=====================================
            SQLDB3.BeginTransaction();

            // The pruning runs once for every row, including repeats of the same settings, and
            // filters on that row's GAIN_RF and Gain_RINT. BK_CNT is selected here but is not part
            // of the filter.
            sqR = SQLDB1.ExecuteSQLCommandWithQuery("SELECT GAIN_RF, Gain_RINT, BK_CNT FROM FindMaxTouchMutualTable;");
            while (sqR.Read())
            {
                // Candidates that share GAIN_RF and Gain_RINT are sorted by TXPW and then BK_CNT,
                // both ascending, and all but the first are rejected. Example: candidates (TXPW 2,
                // BK_CNT 5), (1, 8) and (1, 3) keep only (1, 3).
                script = String.Format("SELECT Number FROM FindMaxTouchMutualTable WHERE GAIN_RF = {0} AND Gain_RINT = {1} AND Candidate = 1 ORDER BY TXPW, BK_CNT ASC;",
                                        int.Parse(sqR["GAIN_RF"].ToString()),
                                        int.Parse(sqR["Gain_RINT"].ToString()));

                SQLiteDataReader sqRInterleave_AFE_Dynamic = SQLDB2.ExecuteSQLCommandWithQuery(script);

                // The flag records that the first row, which is kept, has already been read.
                bool flag = false;
                while (sqRInterleave_AFE_Dynamic.Read())
                {
                    if (flag == false)
                    {
                        flag = true;
                        continue;
                    }

                    script = String.Format("UPDATE FindMaxTouchMutualTable SET Candidate = 0 WHERE Number = {0};",
                                            int.Parse(sqRInterleave_AFE_Dynamic["Number"].ToString()));

                    SQLDB3.ExecuteSQLCommandNonQuery(script);
                }
                sqRInterleave_AFE_Dynamic.Close();
            }
            sqR.Close();

            SQLDB3.CommitTransaction();

            // ISCE TDF Spec is | Peak1 - Peak2 | < 120 , but IXBENIX2315 and IXBENIX2312 can't satisify it
            if ((TPLProcess.TPLCatagory == "IXBENIX2315") || (TPLProcess.TPLCatagory == "IXBENIX2312"))
            {
                // For IXBENIX2315 and IXBENIX2312, any Number with at least one peak-table row whose
                // Peak1DeltaC or Peak2DeltaC is above 120 is rejected, whether or not it is still
                // a candidate. The reader is opened before the transaction begins.
                sqR = SQLDB1.ExecuteSQLCommandWithQuery("SELECT number FROM MutualPeakTable WHERE Peak1DeltaC > 120 OR Peak2DeltaC > 120;");
                SQLDB3.BeginTransaction();

                // A Number with several matching peak rows is updated once per row; the repeats
                // change nothing further.
                while (sqR.Read())
                {
                    script = String.Format("UPDATE FindMaxTouchMutualTable SET Candidate = 0 WHERE Number = {0};",
                                            int.Parse(sqR["Number"].ToString()));

                    SQLDB3.ExecuteSQLCommandNonQuery(script);
                }
                sqR.Close();

                SQLDB3.CommitTransaction();
            }

        }


        /// <summary>
        /// Returns |AVG(Peak1DeltaC) - AVG(Peak2DeltaC)| over all rows of one Number. The table
        /// name goes into the SQL text as given, and the callers here pass MutualPeakTable,
        /// SCXPeakTable or SCYPeakTable. Example: averages 500 and 430 return 70.
        /// </summary>
        public double TDF_Satisfy_FarNear(int Number, string PeakTableName)
        {
            string script = String.Format("SELECT ABS(AVG(Peak1DeltaC)-AVG(Peak2DeltaC)) FROM {0} WHERE Number = {1};", PeakTableName, Number);
            return double.Parse(SQLDB2.ExecuteSQLCommandWithQueryScalarDOU(script).ToString());
        }


        /// <summary>
        /// Computes an SNR in decibels for one Number from its Peak1Touch and Peak1UnTouch columns;
        /// Peak2 columns are not used. The signal is the gap between the two means, and the noise
        /// is the larger of the two deviations.
        /// </summary>
        public double TDF_Satisfy_SNR(int Number, string PeakTableName)
        {
            string script;

            double Peak1TouchStd = 0;
            double Peak1UnTouchStd = 0;
            double NoiseMAX = 0;

            double Signal = 0;

            double Peak1Touch = 0, Peak1UnTouch = 0;
            SQLiteDataReader sqR;

            // Both means come from SQL AVG over every row of this Number and serve as the centers
            // of the deviation sums below.
            script = String.Format("SELECT AVG(Peak1Touch) FROM {0} WHERE Number = {1};", PeakTableName, Number);
            Peak1Touch = SQLDB2.ExecuteSQLCommandWithQueryScalarDOU(script);

            script = String.Format("SELECT AVG(Peak1UnTouch) FROM {0} WHERE Number = {1};", PeakTableName, Number);
            Peak1UnTouch = SQLDB2.ExecuteSQLCommandWithQueryScalarDOU(script);

            // The same SELECT * is run twice, once for each column, with a fresh reader each time.
            script = String.Format("SELECT * FROM {0} WHERE Number = {1};", PeakTableName, Number);

            // Noise of the touched frames
            sqR = SQLDB2.ExecuteSQLCommandWithQuery(script);
            while (sqR.Read())
            {
                Peak1TouchStd += Math.Pow(double.Parse(sqR["Peak1Touch"].ToString()) - Peak1Touch, 2);
            }
            sqR.Close();

            // The squared sum is divided by u16SNR_FRAME_CNT, not by the number of rows read, so
            // it equals a population deviation only when the table holds exactly that many frames.
            // Example: deviations -2, 0 and 2 with a frame count of 3 give sqrt(8/3) ≈ 1.63.
            Peak1TouchStd /= Global.Global_Struct.ParameterBuffer.u16SNR_FRAME_CNT; Peak1TouchStd = Math.Sqrt(Peak1TouchStd);

            // Noise of the untouched frames
            sqR = SQLDB2.ExecuteSQLCommandWithQuery(script);
            while (sqR.Read())
            {
                Peak1UnTouchStd += Math.Pow(double.Parse(sqR["Peak1UnTouch"].ToString()) - Peak1UnTouch, 2);
            }
            sqR.Close();

            Peak1UnTouchStd /= Global.Global_Struct.ParameterBuffer.u16SNR_FRAME_CNT; Peak1UnTouchStd = Math.Sqrt(Peak1UnTouchStd);

            // Find the maximum noise value for all Estimated Touch condition
            NoiseMAX = Math.Max(Peak1TouchStd, Peak1UnTouchStd);

            // Example: means of 1200 touched and 900 untouched give a Signal of 300.
            Signal = Math.Abs(Peak1Touch - Peak1UnTouch);



            // Example: a Signal of 300 and a NoiseMAX of 3 give a ratio of 100, so 20 * 2 = 40 dB.
            double SNR_dB = 20 * Math.Log10(Signal / NoiseMAX);
            // Zero noise gives infinity, zero signal gives log10(0) = negative infinity, and 0/0
            // gives NaN. All three are reported as 0 dB.
            if (Double.IsNaN(SNR_dB) || Double.IsInfinity(SNR_dB) || Double.IsNegativeInfinity(SNR_dB) || Double.IsPositiveInfinity(SNR_dB))
            {
                SNR_dB = 0;
            }

            return SNR_dB;
        }




        /// <summary>
        /// Runs the same three-stage screen and pruning pass as the mutual routine over
        /// FindMaxTouchSCXTable and SCXPeakTable, with SC_NEAR_FAR_DELTA_C as the far-near limit.
        /// Unlike the mutual routine, it has no model-specific rejection step.
        /// </summary>
        public void Find_SCX_Settle_TDF()
        {
            double SNR;
            string script;
            double AvgFarNear;
            double DeltaC75 = 0;
            double MaxPeakDeltaC = 0;
            int StartNumber;
            int EndNumber = 0;

            //=====================================
            // (1) Far - Near method
            //=====================================
            SQLDB5.BeginTransaction();

            SQLiteDataReader sqR = SQLDB1.ExecuteSQLCommandWithQuery("SELECT Number, Candidate FROM FindMaxTouchSCXTable;");
            while (sqR.Read())
            {
                if (int.Parse(sqR["Candidate"].ToString()) == 1)
                {
                    AvgFarNear = TDF_Satisfy_FarNear(int.Parse(sqR["Number"].ToString()), "SCXPeakTable");

                    // SC_NEAR_FAR_DELTA_C is also the limit for the SCY routine, while the mutual
                    // routine uses MC_NEAR_FAR_DELTA_C.
                    if (AvgFarNear >= Global.Criterion.SC_NEAR_FAR_DELTA_C)
                    {
                        script = String.Format(CultureInfo.InvariantCulture, "UPDATE FindMaxTouchSCXTable SET Candidate = 0, FarMinusNear = {0} WHERE Number = {1};",
                                               AvgFarNear, int.Parse(sqR["Number"].ToString()));

                        SQLDB5.ExecuteSQLCommandNonQuery(script);
                    }
                    else
                    {
                        script = String.Format(CultureInfo.InvariantCulture, "UPDATE FindMaxTouchSCXTable SET FarMinusNear = {0} WHERE Number = {1};",
                                               AvgFarNear, int.Parse(sqR["Number"].ToString()));

                        SQLDB5.ExecuteSQLCommandNonQuery(script);

                        //=====================================
                        // (2) SNR Criterion  Near - Far method
                        //=====================================
                        SNR = TDF_Satisfy_SNR(int.Parse(sqR["Number"].ToString()), "SCXPeakTable");

                        if (SNR <= Global.Criterion.SNR_CRITERION)
                        {
                            script = String.Format(CultureInfo.InvariantCulture, "UPDATE FindMaxTouchSCXTable SET Candidate = 0, SNR = {0} WHERE Number = {1};",
                                                   SNR, int.Parse(sqR["Number"].ToString()));

                            SQLDB5.ExecuteSQLCommandNonQuery(script);
                        }
                        else
                        {
                            script = String.Format(CultureInfo.InvariantCulture, "UPDATE FindMaxTouchSCXTable SET SNR = {0} WHERE Number = {1};",
                                                   SNR, int.Parse(sqR["Number"].ToString()));
                            SQLDB5.ExecuteSQLCommandNonQuery(script);

                            //=====================================
                            // (3) Select unique touch setting
                            //=====================================
                            script = String.Format("SELECT GAIN_RF, GAIN_RINT, BK_CNT FROM FindMaxTouchSCXTable WHERE Number = {0};", int.Parse(sqR["Number"].ToString()));

                            SQLiteDataReader sqRInterleave_AFE_Dynamic = SQLDB2.ExecuteSQLCommandWithQuery(script);

                            // If this lookup returns no row, the group test is skipped and the row
                            // stays a candidate with its SNR saved.
                            if (sqRInterleave_AFE_Dynamic.Read())
                            {
                                StartNumber = -1;
                                MaxPeakDeltaC = 0;

                                // Search Start Number
                                script = String.Format("SELECT Number FROM FindMaxTouchSCXTable WHERE GAIN_RF = {0} AND GAIN_RINT = {1} AND BK_CNT = {2};",
                                                       sqRInterleave_AFE_Dynamic["GAIN_RF"].ToString(),
                                                       sqRInterleave_AFE_Dynamic["GAIN_RINT"].ToString(),
                                                       sqRInterleave_AFE_Dynamic["BK_CNT"].ToString());

                                SQLiteDataReader sqR_Series_Found_Candidate1_3 = SQLDB3.ExecuteSQLCommandWithQuery(script);
                                // When the group holds a single Number, Start and End are equal
                                // and the range loop below runs once.
                                while (sqR_Series_Found_Candidate1_3.Read())
                                {
                                    if (StartNumber == -1)
                                    {
                                        StartNumber = int.Parse(sqR_Series_Found_Candidate1_3["Number"].ToString());
                                    }
                                    EndNumber = int.Parse(sqR_Series_Found_Candidate1_3["Number"].ToString());
                                }
                                sqR_Series_Found_Candidate1_3.Close();

                                // Search the maximum delta value in the same series setting
                                for (int u = StartNumber; u <= EndNumber; u++)
                                {
                                    script = String.Format("SELECT Candidate FROM FindMaxTouchSCXTable WHERE Number = {0};", u);
                                    if (SQLDB3.ExecuteSQLCommandWithQueryScalarINT(script) == 1)
                                    {
                                        script = String.Format("SELECT MAX(Peak1DeltaC) FROM SCXPeakTable WHERE Number = {0};", u);
                                        MaxPeakDeltaC = Math.Max(MaxPeakDeltaC, SQLDB3.ExecuteSQLCommandWithQueryScalarDOU(script));

                                        script = String.Format("SELECT MAX(Peak2DeltaC) FROM SCXPeakTable WHERE Number = {0};", u);
                                        MaxPeakDeltaC = Math.Max(MaxPeakDeltaC, SQLDB3.ExecuteSQLCommandWithQueryScalarDOU(script));
                                    }
                                }

                                // Search the delta value with 75% MaxPeakDeltaC
                                script = String.Format("SELECT Number FROM FindMaxTouchSCXTable WHERE Candidate = 1 AND GAIN_RF = {0} AND GAIN_RINT = {1} AND BK_CNT = {2};",
                                                       sqRInterleave_AFE_Dynamic["GAIN_RF"].ToString(),
                                                       sqRInterleave_AFE_Dynamic["GAIN_RINT"].ToString(),
                                                       sqRInterleave_AFE_Dynamic["BK_CNT"].ToString());

                                SQLiteDataReader sqR_Series_Found_Candidate1 = SQLDB3.ExecuteSQLCommandWithQuery(script);
                                while (sqR_Series_Found_Candidate1.Read())
                                {
                                    if (sqR_Series_Found_Candidate1["Number"].ToString() != sqR["Number"].ToString())
                                        continue;

                                    // For Peak1
                                    script = String.Format("SELECT AVG(Peak1DeltaC) FROM SCXPeakTable WHERE Number = {0};",
                                                            sqR_Series_Found_Candidate1["Number"].ToString());
                                    DeltaC75 = SQLDB4.ExecuteSQLCommandWithQueryScalarDOU(script);

                                    // For Peak2
                                    script = String.Format("SELECT AVG(Peak2DeltaC) FROM SCXPeakTable WHERE Number = {0};",
                                                            sqR_Series_Found_Candidate1["Number"].ToString());
                                    DeltaC75 = Math.Max(DeltaC75, SQLDB4.ExecuteSQLCommandWithQueryScalarDOU(script));
                                }
                                sqR_Series_Found_Candidate1.Close();

                                // Example: a DeltaC75 of 0 over a MaxPeakDeltaC of 0 gives NaN,
                                // which becomes 0 and so fails the test below.
                                Double DeltaCRatio = DeltaC75 / MaxPeakDeltaC;
                                if (Double.IsInfinity(DeltaCRatio) || Double.IsNaN(DeltaCRatio) || Double.IsNegativeInfinity(DeltaCRatio) || Double.IsPositiveInfinity(DeltaCRatio))
                                {
                                    DeltaCRatio = 0;
                                }

                                // A setting whose average delta reaches 4000 is dropped even when
                                // its ratio is high, for example 4100 over 4200 ≈ 0.98.
                                if ((DeltaCRatio <= 0.75) || (DeltaC75 >= 4000))
                                {
                                    script = String.Format(CultureInfo.InvariantCulture, "UPDATE FindMaxTouchSCXTable SET Candidate = 0, DeltaC75 = {0} WHERE Number = {1};",
                                                            DeltaCRatio, int.Parse(sqR["Number"].ToString()));

                                    SQLDB5.ExecuteSQLCommandNonQuery(script);
                                }
                                else
                                {
                                    script = String.Format(CultureInfo.InvariantCulture, "UPDATE FindMaxTouchSCXTable SET DeltaC75 = {0} WHERE Number = {1};",
                                                            DeltaCRatio, int.Parse(sqR["Number"].ToString()));

                                    SQLDB5.ExecuteSQLCommandNonQuery(script);
                                }
                            }
                            sqRInterleave_AFE_Dynamic.Close();
                        }
                    }
                }
            }
            sqR.Close();

            SQLDB5.CommitTransaction();

            //=====================================
            // Search the minimum delta value in the same setting, but different Ph
            //=====================================
            SQLDB3.BeginTransaction();
            // The SCX table is read again from the start. Rows rejected earlier still trigger
            // queries, but they are never kept, since the filter requires Candidate = 1.
            sqR = SQLDB1.ExecuteSQLCommandWithQuery("SELECT GAIN_RF, Gain_RINT, BK_CNT FROM FindMaxTouchSCXTable;");
            while (sqR.Read())
            {
                script = String.Format("SELECT Number FROM FindMaxTouchSCXTable WHERE GAIN_RF = {0} AND Gain_RINT = {1} AND Candidate = 1 ORDER BY TXPW, BK_CNT ASC;",
                                        int.Parse(sqR["GAIN_RF"].ToString()),
                                        int.Parse(sqR["Gain_RINT"].ToString()));

                SQLiteDataReader sqRInterleave_AFE_Dynamic = SQLDB2.ExecuteSQLCommandWithQuery(script);

                bool flag = false;
                while (sqRInterleave_AFE_Dynamic.Read())
                {
                    if (flag == false)
                    {
                        flag = true;
                        continue;
                    }

                    script = String.Format("UPDATE FindMaxTouchSCXTable SET Candidate = 0 WHERE Number = {0};",
                                            int.Parse(sqRInterleave_AFE_Dynamic["Number"].ToString()));

                    SQLDB3.ExecuteSQLCommandNonQuery(script);
                }
                sqRInterleave_AFE_Dynamic.Close();
            }
            sqR.Close();
            // Unlike the mutual routine, nothing runs after this commit.
            SQLDB3.CommitTransaction();
        }

        /// <summary>
        /// Runs the same flow again for FindMaxTouchSCYTable and SCYPeakTable, also limited by
        /// SC_NEAR_FAR_DELTA_C.
        /// </summary>
        public void Find_SCY_Settle_TDF()
        {
            double SNR;
            string script;
            double AvgFarNear;
            double DeltaC75 = 0;
            double MaxPeakDeltaC = 0;
            int StartNumber;
            int EndNumber = 0;

            //=====================================
            // (1) Far - Near method
            //=====================================
            SQLDB5.BeginTransaction();

            SQLiteDataReader sqR = SQLDB1.ExecuteSQLCommandWithQuery("SELECT Number, Candidate FROM FindMaxTouchSCYTable;");
            while (sqR.Read())
            {
                // Only rows still marked 1 are scored; rows already at 0 keep whatever measures
                // they already hold.
                if (int.Parse(sqR["Candidate"].ToString()) == 1)
                {
                    AvgFarNear = TDF_Satisfy_FarNear(int.Parse(sqR["Number"].ToString()), "SCYPeakTable");

                    if (AvgFarNear >= Global.Criterion.SC_NEAR_FAR_DELTA_C)
                    {
                        script = String.Format(CultureInfo.InvariantCulture, "UPDATE FindMaxTouchSCYTable SET Candidate = 0, FarMinusNear = {0} WHERE Number = {1};",
                                               AvgFarNear, int.Parse(sqR["Number"].ToString()));

                        SQLDB5.ExecuteSQLCommandNonQuery(script);
                    }
                    else
                    {
                        script = String.Format(CultureInfo.InvariantCulture, "UPDATE FindMaxTouchSCYTable SET FarMinusNear = {0} WHERE Number = {1};",
                                               AvgFarNear, int.Parse(sqR["Number"].ToString()));

                        SQLDB5.ExecuteSQLCommandNonQuery(script);

                        //=====================================
                        // (2) SNR Criterion  Near - Far method
                        //=====================================
                        SNR = TDF_Satisfy_SNR(int.Parse(sqR["Number"].ToString()), "SCYPeakTable");

                        // Example: with a criterion of 30, an SNR of 40 dB passes on to the group
                        // test, while exactly 30 is rejected.
                        if (SNR <= Global.Criterion.SNR_CRITERION)
                        {
                            script = String.Format(CultureInfo.InvariantCulture, "UPDATE FindMaxTouchSCYTable SET Candidate = 0, SNR = {0} WHERE Number = {1};",
                                                   SNR, int.Parse(sqR["Number"].ToString()));

                            SQLDB5.ExecuteSQLCommandNonQuery(script);
                        }
                        else
                        {
                            script = String.Format(CultureInfo.InvariantCulture, "UPDATE FindMaxTouchSCYTable SET SNR = {0} WHERE Number = {1};",
                                                   SNR, int.Parse(sqR["Number"].ToString()));
                            SQLDB5.ExecuteSQLCommandNonQuery(script);

                            //=====================================
                            // (3) Select unique touch setting
                            //=====================================
                            script = String.Format("SELECT GAIN_RF, GAIN_RINT, BK_CNT FROM FindMaxTouchSCYTable WHERE Number = {0};", int.Parse(sqR["Number"].ToString()));

                            SQLiteDataReader sqRInterleave_AFE_Dynamic = SQLDB2.ExecuteSQLCommandWithQuery(script);

                            if (sqRInterleave_AFE_Dynamic.Read())
                            {
                                StartNumber = -1;
                                // Reset for each row so that one group's peak never carries into
                                // the next.
                                MaxPeakDeltaC = 0;

                                // Search Start Number
                                script = String.Format("SELECT Number FROM FindMaxTouchSCYTable WHERE GAIN_RF = {0} AND GAIN_RINT = {1} AND BK_CNT = {2};",
                                                       sqRInterleave_AFE_Dynamic["GAIN_RF"].ToString(),
                                                       sqRInterleave_AFE_Dynamic["GAIN_RINT"].ToString(),
                                                       sqRInterleave_AFE_Dynamic["BK_CNT"].ToString());

                                SQLiteDataReader sqR_Series_Found_Candidate1_3 = SQLDB3.ExecuteSQLCommandWithQuery(script);
                                while (sqR_Series_Found_Candidate1_3.Read())
                                {
                                    if (StartNumber == -1)
                                    {
                                        StartNumber = int.Parse(sqR_Series_Found_Candidate1_3["Number"].ToString());
                                    }
                                    EndNumber = int.Parse(sqR_Series_Found_Candidate1_3["Number"].ToString());
                                }
                                sqR_Series_Found_Candidate1_3.Close();

                                // Search the maximum delta value in the same series setting
                                for (int u = StartNumber; u <= EndNumber; u++)
                                {
                                    script = String.Format("SELECT Candidate FROM FindMaxTouchSCYTable WHERE Number = {0};", u);
                                    if (SQLDB3.ExecuteSQLCommandWithQueryScalarINT(script) == 1)
                                    {
                                        script = String.Format("SELECT MAX(Peak1DeltaC) FROM SCYPeakTable WHERE Number = {0};", u);
                                        MaxPeakDeltaC = Math.Max(MaxPeakDeltaC, SQLDB3.ExecuteSQLCommandWithQueryScalarDOU(script));

                                        script = String.Format("SELECT MAX(Peak2DeltaC) FROM SCYPeakTable WHERE Number = {0};", u);
                                        MaxPeakDeltaC = Math.Max(MaxPeakDeltaC, SQLDB3.ExecuteSQLCommandWithQueryScalarDOU(script));
                                    }
                                }

                                // Search the delta value with 75% MaxPeakDeltaC
                                script = String.Format("SELECT Number FROM FindMaxTouchSCYTable WHERE Candidate = 1 AND GAIN_RF = {0} AND GAIN_RINT = {1} AND BK_CNT = {2};",
                                                       sqRInterleave_AFE_Dynamic["GAIN_RF"].ToString(),
                                                       sqRInterleave_AFE_Dynamic["GAIN_RINT"].ToString(),
                                                       sqRInterleave_AFE_Dynamic["BK_CNT"].ToString());

                                SQLiteDataReader sqR_Series_Found_Candidate1 = SQLDB3.ExecuteSQLCommandWithQuery(script);
                                while (sqR_Series_Found_Candidate1.Read())
                                {
                                    // The averaging runs only if the outer row appears among the
                                    // group's current candidates with these settings.
                                    if (sqR_Series_Found_Candidate1["Number"].ToString() != sqR["Number"].ToString())
                                        continue;

                                    // For Peak1
                                    script = String.Format("SELECT AVG(Peak1DeltaC) FROM SCYPeakTable WHERE Number = {0};",
                                                            sqR_Series_Found_Candidate1["Number"].ToString());
                                    DeltaC75 = SQLDB4.ExecuteSQLCommandWithQueryScalarDOU(script);

                                    // For Peak2
                                    script = String.Format("SELECT AVG(Peak2DeltaC) FROM SCYPeakTable WHERE Number = {0};",
                                                            sqR_Series_Found_Candidate1["Number"].ToString());
                                    DeltaC75 = Math.Max(DeltaC75, SQLDB4.ExecuteSQLCommandWithQueryScalarDOU(script));
                                }
                                sqR_Series_Found_Candidate1.Close();

                                Double DeltaCRatio = DeltaC75 / MaxPeakDeltaC;
                                if (Double.IsInfinity(DeltaCRatio) || Double.IsNaN(DeltaCRatio) || Double.IsNegativeInfinity(DeltaCRatio) || Double.IsPositiveInfinity(DeltaCRatio))
                                {
                                    DeltaCRatio = 0;
                                }

                                // The 0.75 ratio and the 4000 ceiling are fixed in the code and
                                // are the same for mutual, SCX and SCY.
                                if ((DeltaCRatio <= 0.75) || (DeltaC75 >= 4000))
                                {
                                    script = String.Format(CultureInfo.InvariantCulture, "UPDATE FindMaxTouchSCYTable SET Candidate = 0, DeltaC75 = {0} WHERE Number = {1};",
                                                            DeltaCRatio, int.Parse(sqR["Number"].ToString()));

                                    SQLDB5.ExecuteSQLCommandNonQuery(script);
                                }
                                else
                                {
                                    script = String.Format(CultureInfo.InvariantCulture, "UPDATE FindMaxTouchSCYTable SET DeltaC75 = {0} WHERE Number = {1};",
                                                            DeltaCRatio, int.Parse(sqR["Number"].ToString()));

                                    SQLDB5.ExecuteSQLCommandNonQuery(script);
                                }
                            }
                            sqRInterleave_AFE_Dynamic.Close();
                        }
                    }
                }
            }
            sqR.Close();

            SQLDB5.CommitTransaction();

            //=====================================
            // Search the minimum delta value in the same setting, but different Ph
            //=====================================
            SQLDB3.BeginTransaction();
            sqR = SQLDB1.ExecuteSQLCommandWithQuery("SELECT GAIN_RF, Gain_RINT, BK_CNT FROM FindMaxTouchSCYTable;");
            while (sqR.Read())
            {
                // GAIN_RF and Gain_RINT name columns in different letter case; SQLite matches
                // column names without regard to case.
                script = String.Format("SELECT Number FROM FindMaxTouchSCYTable WHERE GAIN_RF = {0} AND Gain_RINT = {1} AND Candidate = 1 ORDER BY TXPW, BK_CNT ASC;",
                                        int.Parse(sqR["GAIN_RF"].ToString()),
                                        int.Parse(sqR["Gain_RINT"].ToString()));

                SQLiteDataReader sqRInterleave_AFE_Dynamic = SQLDB2.ExecuteSQLCommandWithQuery(script);

                bool flag = false;
                while (sqRInterleave_AFE_Dynamic.Read())
                {
                    if (flag == false)
                    {
                        flag = true;
                        continue;
                    }

                    script = String.Format("UPDATE FindMaxTouchSCYTable SET Candidate = 0 WHERE Number = {0};",
                                            int.Parse(sqRInterleave_AFE_Dynamic["Number"].ToString()));

                    SQLDB3.ExecuteSQLCommandNonQuery(script);
                }
                sqRInterleave_AFE_Dynamic.Close();
            }
            sqR.Close();
            SQLDB3.CommitTransaction();
        }


    }
}
