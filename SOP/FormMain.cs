/*
 * Builds the main tuning window and brings it to a usable state before any device traffic starts.
 * The constructor reads the device VID list and report ID from an INI file into global variables,
 * then sets up the progress bar and the notification label. It loads the TPL into the grids and
 * reads its parameters, then checks that the ADC tuning entries needed for the current IC category
 * exist, ending the process if any check fails. Only after this does it set up the charts and hook
 * the Shown event to start a USB connect thread. The fields hold worker threads, protocol helpers
 * tied to the global buffers, SQLite helpers, and state enums and flags used across the form.
 */
using System;
using System.Windows.Forms;
using LanneZo;
using System.Threading;
using WELROVIK;
using Global;
using DalnoLix;
using System.Text;
using System.Data;
using System.Data.SQLite;
using Steema.TeeChart;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;

namespace SOP
{
    public partial class FormMain : Form
    {
        #region --Variable--
        #region // Global variable
        /// <summary>
        /// Worker thread handles; they stay null until a thread is assigned to them.
        /// </summary>
        private Thread thdScanChannel = null;
        private Thread thdUsbRead = null;
        private Thread thdStartTest = null;
        private Boolean ExitUsbRead = false;
        Global.ParameterStruct.Scan_Channel gstScanCh = new Global.ParameterStruct.Scan_Channel();
        Global.ParameterStruct.Analysis_Parameters stAnaParameters = new Global.ParameterStruct.Analysis_Parameters(28, 300, 0u);
        private LanneZo.Standard_Deviation STDEV = new LanneZo.Standard_Deviation();
        private LanneZo.Math_Common MathCommon = new LanneZo.Math_Common();
        private LanneZo.Math_LinearRegression MathRegression = new LanneZo.Math_LinearRegression();
        private LanneZo.Math_Sorting MathSorting = new LanneZo.Math_Sorting();
        /// <summary>
        /// Kept readonly so every lock on it uses the same object for the life of the form.
        /// </summary>
        readonly object thisLock = new object();

        private DalnoLix.Read_Protocol ReadProtocol = new DalnoLix.Read_Protocol();
        /// <summary>
        /// Receives the global write and read buffers by ref. Arrays are reference types, so this
        /// helper can work on the same buffer objects the rest of the program reaches through
        /// Global_Variable.
        /// </summary>
        private DalnoLix.Write_Protocol WriteProtocol = new DalnoLix.Write_Protocol(ref Global.Global_Variable.gabWriteBuffer, ref Global.Global_Variable.gabReadBuffer);
        private DalnoLix.CDC_Protocol CDCProtocol = new DalnoLix.CDC_Protocol();
        private ushort gus16RecordStatus = RecordStatus.RECORD_FINISH;
        private KK_USB.USBHID UsbHid = new KK_USB.USBHID();
        private DataTable dtScanTime_Pre = new DataTable("ScanTime_Pre");

        private enumScanChAICoreState genumScanChAICoreStatus;
        private enumScanChAICoreState genumPreScanChAICoreStatus;
        private enumScanChProcessState genumScanChProcessStatus;
        /// <summary>
        /// Sized by the number of enum names, so each member of the enum gets one flag slot and the
        /// array grows when a member is added.
        /// </summary>
        private bool[] AICoreState = new bool[Enum.GetNames(typeof(enumAICoreState)).Length];
        /// <summary>
        /// Follows the same rule as AICoreState, but sized from the scan-channel core state enum.
        /// </summary>
        private bool[] AICoreState_ScanCh = new bool[Enum.GetNames(typeof(enumScanChAICoreState)).Length];

        private enumAICoreState genumAICoreStatus;

        private enumAICoreState genumPreAIState;
        private enumAIProcessState genumAIProcessStatus;

        #region Variable for SQLite
        private List<DataGridView> ValueDataGridView = new List<DataGridView>();
        /// <summary>
        /// Three separate helper instances, so three databases can be open at the same time without
        /// sharing one connection object.
        /// </summary>
        private WELROVIK.ILI_SQLDatabase AnalysisSQLDB1 = new WELROVIK.ILI_SQLDatabase();
        private WELROVIK.ILI_SQLDatabase AnalysisSQLDB2 = new WELROVIK.ILI_SQLDatabase();
        private WELROVIK.ILI_SQLDatabase AnalysisSQLDB3 = new WELROVIK.ILI_SQLDatabase();
        #endregion

        private System.Windows.Forms.Label lbl_Result = new System.Windows.Forms.Label();
        private Auto_Tuning.Global.InfoProgressBar InfoProgressBar = new Auto_Tuning.Global.InfoProgressBar();

        private System.Windows.Forms.DialogResult MessageBoxClicked;
        private Boolean IsStopTest = false;
        private Boolean IsUserStopTest = false;
        private Boolean IsUsbOpen = false;
        #endregion

        #region // Form controls
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelControl;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelBasic;
        private System.Windows.Forms.TabControl tabControlMain;
        private System.Windows.Forms.TabPage Notification;
        private System.Windows.Forms.GroupBox gupOptimum;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        private System.Windows.Forms.TabPage DiagramOptimum;
        private System.Windows.Forms.GroupBox gupScanChannelRange;
        private System.Windows.Forms.Button btnScanChStart;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel3;
        private System.Windows.Forms.Button btnStart;
        private System.Windows.Forms.Button btnStopRecord;
        private System.Windows.Forms.TabControl tabTuningParameter;
        private System.Windows.Forms.Label Lbl_ICName;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelMC;
        private Steema.TeeChart.TChart tChartDeltaC;
        private Steema.TeeChart.TChart tChartTouch;
        private Steema.TeeChart.TChart tChartUntouch;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.RadioButton radioOptimumSCY;
        private System.Windows.Forms.RadioButton radioOptimumSCX;
        private System.Windows.Forms.RadioButton radioOptimumMC;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.RadioButton radioOptimumPeak2;
        private System.Windows.Forms.RadioButton radioOptimumPeak1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel4;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.TextBox textBox1;
        private Steema.TeeChart.Tools.LegendScrollBar legendScrollBar3;
        private Steema.TeeChart.Tools.LegendScrollBar legendScrollBar2;
        private Steema.TeeChart.Tools.LegendScrollBar legendScrollBar1;
        #endregion
        #endregion

        #region  Form public function
        /// <summary>
        /// The designer controls must exist before the lines below use them, which is why
        /// InitializeComponent runs first.
        /// </summary>
        public FormMain()
        {
            InitializeComponent();
            #region // Load VID/PID/Report ID //
            // One builder with a buffer size of 256 is reused for both INI reads.
            StringBuilder sbVIDPIDReportID = new StringBuilder();
            // Reads the VID key from the Device_Info section. If the key is missing, the given
            // default of a single VID is used.
            Global.Global_Function.GetPrivateProfileString("Device_Info", "VID", "0x222A", sbVIDPIDReportID, 256, @"C:\WelroVik.ini");
            // The VID entry may hold several comma-separated values. For "0x222A, 0x1234" the
            // split gives two entries, and Trim removes the space before the second.
            string[] astrVIDs = sbVIDPIDReportID.ToString().Split(',');
            // Stops at five entries or at the end of the list, whichever comes first. Extra
            // entries are ignored, and with fewer entries the remaining gau32VID slots keep their
            // old values.
            for (int t = 0; ((t < 5) && (t < astrVIDs.Length)); t++)
            {
                // Parsed as base 16, which also accepts a leading "0x". Text that is not hex
                // throws FormatException, and a value too large for UInt32 throws
                // OverflowException.
                Global.Global_Variable.gau32VID[t] = Convert.ToUInt32(astrVIDs[t].Trim(), 16);
            }

            // Cleared so the VID text read above does not get mixed into the ReportID value.
            sbVIDPIDReportID.Clear();
            Global.Global_Function.GetPrivateProfileString("Device_Info", "ReportID", "0x03" , sbVIDPIDReportID, 256, @"C:\WelroVik.ini");
            // Must fit in one byte. For example, "0x03" gives 3, while anything above 0xFF throws
            // OverflowException.
            Global.Global_Variable.gu8CustomerReportID = Convert.ToByte(sbVIDPIDReportID.ToString().Trim(), 16);
            #endregion
            // Places the progress bar in the tableLayoutPanel2 cell and lets it fill that cell.
            InfoProgressBar.Parent = tableLayoutPanel2;
            InfoProgressBar.Dock = DockStyle.Fill;
            InfoProgressBar.ForeColor = System.Drawing.Color.Black;
            // Setting the page's parent to null takes it out of its tab control, so the diagram
            // tab is not shown at start.
            DiagramOptimum.Parent = null;
            Version_Setting();
            // Reading Handle forces the window handle to be created. It is stored globally so
            // other code can refer to this window.
            Global.Global_Variable.gs32pHandle = this.Handle;
            // The result label sits on the notification picture box, and its transparent
            // background lets the image show through.
            lbl_Result.Parent = PBox_Notification;
            lbl_Result.Font = new System.Drawing.Font("Calibri", 20, FontStyle.Bold);
            lbl_Result.BackColor = System.Drawing.Color.Transparent;
            PBox_Notification.Image = Auto_Tuning.Properties.Resources.WelroVikSOPTuning;
            PBox_Notification.Visible = true;
            // Maximum and Value of zero leave the bar empty until work sets a real range.
            InfoProgressBar.Maximum = 0;
            InfoProgressBar.Value = 0;

            LoadTPLtoDataGridView(false);
            // A return of -1 means a required TPL parameter was not found. The process then exits
            // with code -1 before any further setup.
            int Result = LoadParametersFromTPL();
            if (Result == -1)
            {
                ShowMessage("TPL Can't find the necessary parameter!!", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                Environment.Exit(-1); // Close the form
                return;
            }
            // Shows the IC category taken from the TPL.
            Lbl_ICName.Text = "IC Name : " + TPLProcess.TPLCatagory;
            // These two categories check a shorter list with single SC gain entries. Every other
            // category takes the else branch, which checks separate SC X and Y entries plus
            // background count and TDF entries.
            if (TPLProcess.TPLCatagory == "IXBENIX2312" || TPLProcess.TPLCatagory == "IXBENIX2315")
            {
                #region --Parameter Check for 2312--
                // TSVD New SQLite
                Result = GetTuningDataExists("ADC", "MC_GAIN_RF");
                // Each check runs only when the one before it did not return -1. Result therefore
                // holds -1 from the first missing entry, or the PULSE_NUMBER check's result when
                // all entries are found.
                if (Result != -1)
                {
                    Result = GetTuningDataExists("ADC", "MC_GAIN_RINT");
                    if (Result != -1)
                    {
                        Result = GetTuningDataExists("ADC", "SC_GAIN_RF");
                        if (Result != -1)
                        {
                            Result = GetTuningDataExists("ADC", "SC_GAIN_RINT");
                            if (Result != -1)
                            {
                                Result = GetTuningDataExists("ADC", "BK_INTERNAL_STEP");
                                if (Result != -1)
                                {
                                    Result = GetTuningDataExists("ADC", "TX_PULSE_WIDTH");
                                    if (Result != -1)
                                    {
                                        Result = GetTuningDataExists("ADC", "PULSE_NUMBER");
                                    }
                                }
                            }
                        }
                    }
                }
                #endregion
            }
            else
            {
                #region --Parameter Check for 2310--
                // TSVD New SQLite
                Result = GetTuningDataExists("ADC", "MC_GAIN_RF");
                // Uses the same short-circuit chain as the other branch, with twelve entries. For
                // example, a missing SC_X_GAIN_RF leaves Result at -1, and none of the later
                // entries are checked.
                if (Result != -1)
                {
                    Result = GetTuningDataExists("ADC", "MC_GAIN_RINT");
                    if (Result != -1)
                    {
                        Result = GetTuningDataExists("ADC", "SC_X_GAIN_RF");
                        if (Result != -1)
                        {
                            Result = GetTuningDataExists("ADC", "SC_X_GAIN_RINT");
                            if (Result != -1)
                            {
                                Result = GetTuningDataExists("ADC", "SC_Y_GAIN_RF");
                                if (Result != -1)
                                {
                                    Result = GetTuningDataExists("ADC", "SC_Y_GAIN_RINT");
                                    if (Result != -1)
                                    {
                                        Result = GetTuningDataExists("ADC", "MC_BK_CNT");
                                        if (Result != -1)
                                        {
                                            Result = GetTuningDataExists("ADC", "SC_X_BK_CNT");
                                            if (Result != -1)
                                            {
                                                Result = GetTuningDataExists("ADC", "SC_Y_BK_CNT");
                                                if (Result != -1)
                                                {
                                                    Result = GetTuningDataExists("ADC", "MC_TDF");
                                                    if (Result != -1)
                                                    {
                                                        Result = GetTuningDataExists("ADC", "TX_PULSE_WIDTH");
                                                        if (Result != -1)
                                                        {
                                                            Result = GetTuningDataExists("ADC", "PULSE_NUMBER");
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                #endregion
            }
            // Shared by both branches. Any missing entry ends the process here with exit code -1.
            if (Result == -1)
            {
                MessageBox.Show("TPL Can't find the necessary parameter!!", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                Environment.Exit(-1); // Close the form
            }
            // Runs only after all parameter checks pass, so the chart setup sees a complete TPL.
            Diagram_Setting_Initial();
            // Connect to the panel once the window is shown.
            this.Shown += delegate { new Thread(ThreadFunc_UsbConnect).Start(); };
        }
        #endregion
    }
}
