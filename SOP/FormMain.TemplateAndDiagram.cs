/*
 * Part of the main form that turns a decoded tuning template into editable grids and draws
 * log-analysis charts from a SQLite database. LoadTPLtoDataGridView decodes tmp.tpl into
 * TPLProcess.XMLContent and builds one tab and grid per group that has visible parameters. Each
 * row stores its group and item index, so the validation handler and SetTuningDataToTPLProcess can
 * map a row back to its template entry. Each committed cell change rewrites an empty marker file.
 * LoadDataBase runs three nested queries on three handles to the same database file, adding one
 * line per candidate to each of the touch, untouch and DeltaC charts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SQLite;
using System.Linq;
using System.Windows.Forms;
using WELROVIK;
using System.CodeDom.Compiler;
using System.IO;
using Steema.TeeChart;
using Microsoft.Win32;

namespace SOP
{
    public partial class FormMain : Form
    {
        #region TPL File load setting & Create tmp.tpl for Tuning Tool
        /// <summary>
        /// Builds the tuning tabs from tmp.tpl in the application directory. The process exits if
        /// the file is missing or fails to decode. With EngineerMode true the per-parameter hide
        /// and read-only flags are ignored and every shown parameter is editable.
        /// </summary>
        private void LoadTPLtoDataGridView(bool EngineerMode)
        {
            if (!File.Exists(AppDomain.CurrentDomain.BaseDirectory + "tmp.tpl"))
            {
                ShowMessage("Please don't execute \"Auto Tuning Tool\" directly!!",
                            this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Environment.Exit ends the process here, so the return after it is never reached
                // in practice.
                Environment.Exit(-1);
                return;
            }
            try
            {
                // DecodeTPL fills TPLProcess.XMLContent, which the whole method and every later
                // lookup in this class read from.
                TPLProcess.DecodeTPL(AppDomain.CurrentDomain.BaseDirectory + "tmp.tpl");
            }
            catch (Exception ex)
            {
                ShowMessage("Decode TPL Error : " + ex.Message, 
                            this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                Environment.Exit(-1);
                return;
            }
            
            // Clearing both the tab control and the grid list first means a repeated load replaces
            // the previous tabs instead of appending to them.
            tabTuningParameter.Controls.Clear();
            ValueDataGridView.Clear();
            bool isCreateTab;
            for (int i = 0; i < TPLProcess.XMLContent.Count; i++)
            {
                // A tab is created lazily, on the first parameter with inShowUI == 1, so a group
                // with no shown parameters gets no tab. For that reason the position of a grid in
                // ValueDataGridView can differ from its group index in XMLContent.
                isCreateTab = false;                
                for (int j = 0; j < TPLProcess.XMLContent[i].lsTuningVar.Count; j++)
                {
                    if (TPLProcess.XMLContent[i].lsTuningVar[j].inShowUI == 1)
                    {
                        if (!isCreateTab)
                        {
                            //Create Tab in Main Form
                            TabPage newTab = new TabPage(TPLProcess.XMLContent[i].strTypeName);
                            tabTuningParameter.TabPages.Add(newTab);
                            //Create DataGridView have Tuning Parameter Value
                            DataGridView newDataGridView = new DataGridView();
                            newDataGridView.CellValueChanged += new DataGridViewCellEventHandler(NewDataGridView_CellValueChanged);
                            newDataGridView.Name = TPLProcess.XMLContent[i].strTypeName;

                            ValueDataGridView.Add(newDataGridView);
                            // Setting Parent places the grid inside the new tab. Without it the
                            // grid belongs to no control and is never displayed. SetDataGridView
                            // is called only after the grid is parented.
                            ValueDataGridView[ValueDataGridView.Count - 1].Parent = newTab; // MUST
                            SetDataGridView(ValueDataGridView[ValueDataGridView.Count - 1]);
                            isCreateTab = true;
                        }
                        // The newest grid is always the one for the current group, because a
                        // group's tab is created before any of its rows are added.
                        int DataGridViewCountTmp = ValueDataGridView.Count - 1;
                        // The group index i and item index j stored in the last two cells are what
                        // DGV_CellValidating and SetTuningDataToTPLProcess use to find the
                        // template entry. Sorting or reordering rows therefore never breaks that
                        // mapping.
                        ValueDataGridView[DataGridViewCountTmp].Rows.Add(
                            //[0]Tuning Parameter Name
                            TPLProcess.XMLContent[i].lsTuningVar[j].strName,
                            //[1]Tuning Parameter Value
                            TPLProcess.XMLContent[i].lsTuningVar[j].alValue[0],
                            //[2]Tuning Parameter Max
                            TPLProcess.XMLContent[i].lsTuningVar[j].inMax,
                            //[3]Tuning Parameter Min
                            TPLProcess.XMLContent[i].lsTuningVar[j].inMin,
                            //[4]Tuning Parameter GroupSN For XMLContent[]
                            i,
                            //[5]Tuning Parameter SN For lsTuningVar[]
                            j);
                                                
                        if (EngineerMode == false)
                        {
                            //TuningVar.inHide = 1(Hide), 2(ReadOnly)
                            if (TPLProcess.XMLContent[i].lsTuningVar[j].inHide == 2)
                            {
                                ValueDataGridView[DataGridViewCountTmp].Rows[ValueDataGridView[DataGridViewCountTmp].Rows.Count - 1].ReadOnly = true;
                            }
                            else if (TPLProcess.XMLContent[i].lsTuningVar[j].inHide == 1)
                            {
                                ValueDataGridView[DataGridViewCountTmp].Rows[ValueDataGridView[DataGridViewCountTmp].Rows.Count - 1].Visible = false;
                            }
                        }
                        // With inShowType 0 the value cell becomes a drop-down. alValue[0] is the
                        // current value and alValue[1..] are the choices. For example, alValue [5,
                        // 1, 3, 5] shows 5 selected, with the items 1, 3 and 5.
                        if (TPLProcess.XMLContent[i].lsTuningVar[j].inShowType == 0)
                        {
                            DataGridViewComboBoxCell comboBoxCell = new DataGridViewComboBoxCell();
                            comboBoxCell.ValueType = typeof(Int32);
                            for (int x = 1; x < TPLProcess.XMLContent[i].lsTuningVar[j].alValue.Count; x++)
                            {
                                comboBoxCell.Items.Add(TPLProcess.XMLContent[i].lsTuningVar[j].alValue[x]);
                            }
                            comboBoxCell.Value = TPLProcess.XMLContent[i].lsTuningVar[j].alValue[0];
                            ValueDataGridView[DataGridViewCountTmp].Rows[ValueDataGridView[DataGridViewCountTmp].Rows.Count - 1].Cells[1] = comboBoxCell;
                        }
                        // The hint is set on the first two cells only, the name and the value, and
                        // not on the max, min or index cells.
                        for (int b = 0; b < 2; b++ )
                        {
                            ValueDataGridView[DataGridViewCountTmp].Rows[ValueDataGridView[DataGridViewCountTmp].Rows.Count - 1].Cells[b].ToolTipText = TPLProcess.XMLContent[i].lsTuningVar[j].strHint;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs for every committed cell change in any of the tuning grids, because each grid is
        /// given this handler when it is created.
        /// </summary>
        void NewDataGridView_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            CreateFileforTuningTool();
        }

        /// <summary>
        /// File.CreateText creates the file or truncates an existing one, so its content is always
        /// empty. Only its existence and last-write time change on each edit. The file sits in the
        /// application base directory.
        /// </summary>
        public void CreateFileforTuningTool()
        {
            StreamWriter SW_Tmp = File.CreateText(AppDomain.CurrentDomain.BaseDirectory + @"{B2938260-3B06-45E0-9F94-CD460C7F210B}");
            SW_Tmp.Write("");
            SW_Tmp.Close();
        }

        /// <summary>
        /// Index of the parameter Name in the template group TypeName, -1 when either is absent.
        /// </summary>
        private int GetTuningDataExists(string TypeName, string Name)
        {
            // FindIndex returns the first match, so with duplicate group names only the first
            // group is ever searched.
            int i32Group = TPLProcess.XMLContent.FindIndex(x => x.strTypeName == TypeName);
            if (i32Group == -1)
            {
                return -1;
            }
            // The result indexes that group's lsTuningVar and not a global list. A duplicate
            // parameter name again resolves to its first occurrence.
            return TPLProcess.XMLContent[i32Group].lsTuningVar.FindIndex(x => x.strName == Name);
        }

        /// <summary>
        /// Current value (Value[0]) of the parameter Name in the group TypeName, -1 when absent.
        /// </summary>
        private int GetTuningDataFromTPLProcess(string TypeName, string Name)
        {
            // A -1 from the lookup means the group or the parameter is absent. The same -1 is
            // returned to the caller in that case.
            int i32Item = GetTuningDataExists(TypeName, Name);
            if (i32Item == -1)
            {
                return -1;
            }
            // Find resolves to the same first matching group that GetTuningDataExists searched, so
            // the item index is valid for it.
            return TPLProcess.XMLContent.Find(x => x.strTypeName == TypeName).lsTuningVar[i32Item].alValue[0];
        }

        /// <summary>
        /// Writes Value into Value[0] of the "ADC" parameter Name and into its grid cell.
        /// </summary>
        private void SetTuningDataToTPLProcess(string Name, ushort Value)
        {
            // The group index is needed separately because the grid rows are matched on the group
            // index and item index, not on names.
            int i32Group = TPLProcess.XMLContent.FindIndex(x => x.strTypeName == "ADC");
            int i32Item = GetTuningDataExists("ADC", Name);
            if (i32Item == -1)
            {
                return;
            }
            // The template is updated before the grid, so a reader of XMLContent sees the new
            // value even while the UI update is pending.
            TPLProcess.XMLContent[i32Group].lsTuningVar[i32Item].alValue[0] = Value;
            // Invoke runs the grid update on the UI thread and blocks until it finishes, so this
            // method can be called from a worker thread.
            this.Invoke(new MethodInvoker(delegate ()
            {
                // Every row of every grid is scanned. Whichever row carries this group and item
                // pair receives the value.
                foreach (DataGridView TmpDataGridView in ValueDataGridView)
                {
                    foreach (DataGridViewRow Row in TmpDataGridView.Rows)
                    {
                        if (Convert.ToInt32(Row.Cells[(int)enumDataGridViewColumn._PAGEINDEX_].Value) == i32Group
                            && Convert.ToInt32(Row.Cells[(int)enumDataGridViewColumn._ITEMINDEX_].Value) == i32Item)
                        {
                            Row.Cells[(int)enumDataGridViewColumn._VALUE_].Value = (int)Value;
                        }
                    }
                }
            }));
        }

        /// <summary>
        /// Refuses a value outside the row's Min..Max; a valid value goes into the template.
        /// </summary>
        private void DGV_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
        {
            // Only the value column is range-checked. Edits to any other column pass through
            // unchanged.
            if (e.ColumnIndex != (int)enumDataGridViewColumn._VALUE_)
            {
                return;
            }
            DataGridViewRow Row = ((DataGridView)sender).Rows[e.RowIndex];
            // The limits are read from the row's own max and min cells, which
            // LoadTPLtoDataGridView filled from inMax and inMin.
            int i32Max = Convert.ToInt32(Row.Cells[(int)enumDataGridViewColumn._MAX_].Value);
            int i32Min = Convert.ToInt32(Row.Cells[(int)enumDataGridViewColumn._MIN_].Value);
            int i32Value;
            // For example, with Min 0 and Max 255 an entry of "300" or "abc" is refused and shows
            // "Please enter a value from 0 to 255!!". An entry of "128" is accepted.
            if (!Int32.TryParse(Convert.ToString(e.FormattedValue), out i32Value) || i32Value > i32Max || i32Value < i32Min)
            {
                // The edit stays open until the value is corrected or the edit is cancelled.
                Row.Cells[e.ColumnIndex].ErrorText = string.Format("Please enter a value from {0} to {1}!!", i32Min, i32Max);
                e.Cancel = true;
                return;
            }
            Row.Cells[e.ColumnIndex].ErrorText = "";
            // The accepted value goes into alValue[0] through the row's stored indices during
            // validation, before the cell commits and CellValueChanged rewrites the marker file.
            TPLProcess.XMLContent[Convert.ToInt32(Row.Cells[(int)enumDataGridViewColumn._PAGEINDEX_].Value)]
                .lsTuningVar[Convert.ToInt32(Row.Cells[(int)enumDataGridViewColumn._ITEMINDEX_].Value)].alValue[0] = i32Value;
        }
        #endregion

        #region Log Analysis Core Function

        /// <summary>
        /// Opens and immediately closes the first analysis database handle; no query is run.
        /// </summary>
        private void btnRunAnalysis_Click(object sender, EventArgs e)
        {
            this.AnalysisSQLDB1.OpenDataBase();
            this.AnalysisSQLDB1.CloseDataBase();
        }
        #endregion

        /// <summary>
        /// Draws one line per candidate row on each of the three charts. The radio buttons choose
        /// the source tables and the Peak1 or Peak2 column prefix. The Method argument selects only
        /// which warning text is shown when no candidate exists.
        /// </summary>
        private void LoadDataBase(string FileName, _LOG_ANALYSIS_METHOD_ Method, _LOG_ANALYSIS_PEAK_ Peak)
        {
            //Set Command Flag
            string QueryOptimalTable = "";
            string TargetTable = "";
            string TargetCol = "";

            //--
            //Select Part1 log analysis from Determine option
            //--
            if (radioOptimumMC.Checked == true)
            {
                QueryOptimalTable = "FindMaxTouchMutualTable";
                TargetTable = "MutualPeakTable";
            }
            else if (radioOptimumSCX.Checked == true)
            {
                QueryOptimalTable = "FindMaxTouchSCXTable";
                TargetTable = "SCXPeakTable";
            }
            else if (radioOptimumSCY.Checked == true)
            {
                QueryOptimalTable = "FindMaxTouchSCYTable";
                TargetTable = "SCYPeakTable";
            }
            //--
            //Select Part2 log analysis from Determine option
            //--
            if (radioOptimumPeak1.Checked == true)
            {
                TargetCol = "Peak1";
            }
            else if (radioOptimumPeak2.Checked == true)
            {
                TargetCol = "Peak2";
            }
            //--
            //Read data from Database           
            //--
            AnalysisSQLDB1.OpenDataBase(FileName);
            // Each nesting level reads through its own handle on the same file: candidates on DB1,
            // TXPW rows on DB2 and per-Number samples on DB3. This keeps the outer readers open
            // while the inner queries run.
            AnalysisSQLDB2.OpenDataBase(FileName);
            AnalysisSQLDB3.OpenDataBase(FileName);

            

            //Clear Data which in TChart
            tChartTouch.Series.RemoveAllSeries();
            tChartUntouch.Series.RemoveAllSeries();
            tChartDeltaC.Series.RemoveAllSeries();

            // Legend check boxes let the user toggle individual candidate lines on and off.
            tChartTouch.Legend.CheckBoxes = true;
            tChartUntouch.Legend.CheckBoxes = true;
            tChartDeltaC.Legend.CheckBoxes = true;

            //--
            //[Candidate]
            //Read Candidate Data(Ex: RF GAIN, RINT GAIN, Background)
            //and create three line charts.
            //--            
            string strSQLCommand = string.Format("SELECT COUNT(*) FROM " + QueryOptimalTable + " WHERE Candidate = 1");

            // With no candidates a message is shown but execution continues. The following SELECT
            // then returns no rows, so the charts are left empty.
            if (AnalysisSQLDB1.ExecuteSQLCommandWithQueryScalarINT(strSQLCommand) == 0)
            {
                if (Method == _LOG_ANALYSIS_METHOD_.MC)
                {
                    ShowMessage("MC Cannot find Candidate!!", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                } 
                else if (Method == _LOG_ANALYSIS_METHOD_.SCX)
                {
                    ShowMessage("SCX Cannot find Candidate!!", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else if (Method == _LOG_ANALYSIS_METHOD_.SCY)
                {
                    ShowMessage("SCY Cannot find Candidate!!", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

            }
            strSQLCommand = string.Format("SELECT * FROM " + QueryOptimalTable + " WHERE Candidate = 1");
            SQLiteDataReader sqliteDataReaderCandidate = AnalysisSQLDB1.ExecuteSQLCommandWithQuery(strSQLCommand);

            while (sqliteDataReaderCandidate.Read())
            {
                //Step1: Create Line
                Steema.TeeChart.Styles.Line LineForTouch = new Steema.TeeChart.Styles.Line();
                Steema.TeeChart.Styles.Line LineForUntouch = new Steema.TeeChart.Styles.Line();
                Steema.TeeChart.Styles.Line LineForDeltaC = new Steema.TeeChart.Styles.Line();
                // All three lines of a candidate share the same title, built from its GAIN_RF,
                // GAIN_RINT and BK_CNT values, so the legends line up across the charts.
                LineForTouch.Title = string.Format(
                            "RF={0},RINT={1},BK={2}",
                            sqliteDataReaderCandidate["GAIN_RF"].ToString(),
                            sqliteDataReaderCandidate["GAIN_RINT"].ToString(),
                            sqliteDataReaderCandidate["BK_CNT"].ToString());
                LineForUntouch.Title = string.Format(
                            "RF={0},RINT={1},BK={2}",
                            sqliteDataReaderCandidate["GAIN_RF"].ToString(),
                            sqliteDataReaderCandidate["GAIN_RINT"].ToString(),
                            sqliteDataReaderCandidate["BK_CNT"].ToString());
                LineForDeltaC.Title = string.Format(
                            "RF={0},RINT={1},BK={2}",
                            sqliteDataReaderCandidate["GAIN_RF"].ToString(),
                            sqliteDataReaderCandidate["GAIN_RINT"].ToString(),
                            sqliteDataReaderCandidate["BK_CNT"].ToString());

                // Series are added before any points, so each chart lists candidates in the order
                // the candidate query returns them.
                tChartTouch.Series.Add(LineForTouch);
                tChartUntouch.Series.Add(LineForUntouch);
                tChartDeltaC.Series.Add(LineForDeltaC);

                //Step2: TxPW Get and Sort
                strSQLCommand = string.Format("SELECT Number, TXPW FROM " + QueryOptimalTable + " " +
                                "WHERE GAIN_RF = {0} AND GAIN_RINT = {1} AND BK_CNT = {2} " +
                                "ORDER BY TXPW ASC;",
                                sqliteDataReaderCandidate["GAIN_RF"].ToString(),
                                sqliteDataReaderCandidate["GAIN_RINT"].ToString(),
                                sqliteDataReaderCandidate["BK_CNT"].ToString()
                                );
                // Rows with the same gain and background settings are read in ascending TXPW
                // order, which makes each line advance left to right.
                SQLiteDataReader sqliteDataReaderTxPW = AnalysisSQLDB2.ExecuteSQLCommandWithQuery(strSQLCommand);
                while (sqliteDataReaderTxPW.Read())
                {
                    //Step3: Touch UnTouch DeltaC Get Data
                        strSQLCommand = string.Format("SELECT {0}Touch,{0}UnTouch,{0}DeltaC FROM {1} WHERE Number = {2};",
                                    TargetCol, TargetTable,
                                    sqliteDataReaderTxPW["Number"].ToString()
                                    );
                    SQLiteDataReader sqliteDataReaderTouchUntouch = AnalysisSQLDB3.ExecuteSQLCommandWithQuery(strSQLCommand);
                    List<int> ListColTouch = new List<int>();
                    List<int> ListColUntouch = new List<int>();
                    List<int> ListColDeltaC = new List<int>();
                    // Each Number can yield several sample rows. The three lists stay
                    // index-aligned because one row fills all three at once.
                    while (sqliteDataReaderTouchUntouch.Read())
                    {
                        ListColTouch.Add(Convert.ToInt32(sqliteDataReaderTouchUntouch[TargetCol + "Touch"]));
                        ListColUntouch.Add(Convert.ToInt32(sqliteDataReaderTouchUntouch[TargetCol + "UnTouch"]));
                        ListColDeltaC.Add(Convert.ToInt32(sqliteDataReaderTouchUntouch[TargetCol + "DeltaC"]));
                    }
                    //Step3.5: Line Add Data
                    if (ListColTouch.Count > 0)
                    {
                        //Step4.1: Line Add Average
                        LineForTouch.Add(Convert.ToInt32(sqliteDataReaderTxPW["TXPW"]), ListColTouch.Average());
                        LineForUntouch.Add(Convert.ToInt32(sqliteDataReaderTxPW["TXPW"]), ListColUntouch.Average());
                        LineForDeltaC.Add(Convert.ToInt32(sqliteDataReaderTxPW["TXPW"]), ListColDeltaC.Average());
                        //Step4.2:Line Add Data
                        for (int i = 0; i < ListColTouch.Count; i++)
                        {
                            LineForTouch.Add(Convert.ToInt32(sqliteDataReaderTxPW["TXPW"]), ListColTouch[i]);
                            LineForUntouch.Add(Convert.ToInt32(sqliteDataReaderTxPW["TXPW"]), ListColUntouch[i]);
                            LineForDeltaC.Add(Convert.ToInt32(sqliteDataReaderTxPW["TXPW"]), ListColDeltaC[i]);
                        }
                        //Step4.3:Line Add Average
                        LineForTouch.Add(Convert.ToInt32(sqliteDataReaderTxPW["TXPW"]), ListColTouch.Average());
                        LineForUntouch.Add(Convert.ToInt32(sqliteDataReaderTxPW["TXPW"]), ListColUntouch.Average());
                        LineForDeltaC.Add(Convert.ToInt32(sqliteDataReaderTxPW["TXPW"]), ListColDeltaC.Average());
                    }                    

                    // Each inner reader is closed before the next TXPW row is read, so at most one
                    // DB3 reader is open at a time.
                    sqliteDataReaderTouchUntouch.Close();
                }//End while Step2
                sqliteDataReaderTxPW.Close();

            }//End while Step1

            sqliteDataReaderCandidate.Close();

            
            //Close Database
            AnalysisSQLDB3.CloseDataBase();
            AnalysisSQLDB2.CloseDataBase();
            AnalysisSQLDB1.CloseDataBase();

            
        }

        /// <summary>
        /// Double-clicking any chart wired to this handler shows or hides its legend.
        /// </summary>
        private void tChart_DoubleClick(object sender, EventArgs e)
        {
            TChart TargetTChart = (TChart)sender;
            TargetTChart.Legend.Visible = !TargetTChart.Legend.Visible;
        }

        //Choose Database to Output Log Analysis
        private void button2_Click(object sender, EventArgs e)
        {
            string strSQLCommand;
            // Create an instance of the Open File Dialog box.
            OpenFileDialog openFileDialog1 = new OpenFileDialog();

            // Set filter options and filter index.
            openFileDialog1.Filter = "Database Files|*.db";
            openFileDialog1.Title = "Select a Database File";

            // Call the ShowDialog method to show the dialog box.
            if( openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                // The path is kept in textBox1, which radioOptimum_Click later passes to
                // LoadDataBase.
                textBox1.Text = openFileDialog1.FileName;
                radioOptimumPeak1.Checked = true;
                radioOptimumMC.Checked = true;
                // PerformClick raises the MC button's Click event, so any attached handler runs
                // with MC and Peak1 already selected. The SCX and SCY buttons are enabled or
                // disabled only afterwards.
                radioOptimumMC.PerformClick();

                AnalysisSQLDB1.OpenDataBase(openFileDialog1.FileName);

                // sqlite_master lists the database's tables. A count of zero means the SCX result
                // table is absent, so its button is disabled.
                strSQLCommand = "SELECT count(*) FROM sqlite_master WHERE TYPE = 'table' AND name = 'FindMaxTouchSCXTable';";
                if (AnalysisSQLDB1.ExecuteSQLCommandWithQueryScalarINT(strSQLCommand) == 0)
                {
                    radioOptimumSCX.Enabled = false;
                }
                else
                {
                    radioOptimumSCX.Enabled = true;
                }

                strSQLCommand = "SELECT count(*) FROM sqlite_master WHERE TYPE = 'table' AND name = 'FindMaxTouchSCYTable';";
                if (AnalysisSQLDB1.ExecuteSQLCommandWithQueryScalarINT(strSQLCommand) == 0)
                {
                    radioOptimumSCY.Enabled = false;
                }
                else
                {
                    radioOptimumSCY.Enabled = true;
                }

                AnalysisSQLDB1.CloseDataBase();
            }

        }

        /// <summary>
        /// Maps the checked radio buttons to a method and a peak, with MC and Peak1 when none is
        /// checked. It then redraws the charts and reports any failure in a message box instead of
        /// letting it propagate.
        /// </summary>
        private void radioOptimum_Click(object sender, EventArgs e)
        {
            _LOG_ANALYSIS_METHOD_ Method = _LOG_ANALYSIS_METHOD_.MC;
            _LOG_ANALYSIS_PEAK_ Peak = _LOG_ANALYSIS_PEAK_.Peak1;

            if (radioOptimumMC.Checked == true)
            {
                Method = _LOG_ANALYSIS_METHOD_.MC;
            }
            else if (radioOptimumSCX.Checked == true)
            {
                Method = _LOG_ANALYSIS_METHOD_.SCX;
            }
            else if (radioOptimumSCY.Checked == true)
            {
                Method = _LOG_ANALYSIS_METHOD_.SCY;
            }

            if (radioOptimumPeak1.Checked == true)
            {
                Peak = _LOG_ANALYSIS_PEAK_.Peak1;
            }
            else if (radioOptimumPeak2.Checked == true)
            {
                Peak = _LOG_ANALYSIS_PEAK_.Peak2;
            }

            try
            {
                LoadDataBase(textBox1.Text, Method, Peak);
            }
            catch (Exception Err)
            {
                ShowMessage(Err.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // LoadDataBase closes them itself unless a query throws.
                AnalysisSQLDB3.CloseDataBase();
                AnalysisSQLDB2.CloseDataBase();
                AnalysisSQLDB1.CloseDataBase();
            }
        }

        private void RadioButton_CheckedChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // components holds designer-created components and is disposed only on an explicit
            // Dispose, not during finalization.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
