using System;
using System.Drawing;
using System.Windows.Forms;

namespace SOP
{
    public partial class FormMain
    {
        #region Windows Form Designer generated code
        /// <summary>
        /// Creates the controls declared in FormMain.cs, lays them out and wires their handlers.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.tableLayoutPanelBasic = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanelControl = new System.Windows.Forms.TableLayoutPanel();
            this.Lbl_ICName = new System.Windows.Forms.Label();
            this.tabTuningParameter = new System.Windows.Forms.TabControl();
            this.gupScanChannelRange = new System.Windows.Forms.GroupBox();
            this.btnScanChStart = new System.Windows.Forms.Button();
            this.gupOptimum = new System.Windows.Forms.GroupBox();
            this.tableLayoutPanel3 = new System.Windows.Forms.TableLayoutPanel();
            this.btnStart = new System.Windows.Forms.Button();
            this.btnStopRecord = new System.Windows.Forms.Button();
            this.tabControlMain = new System.Windows.Forms.TabControl();
            this.Notification = new System.Windows.Forms.TabPage();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.PBox_Notification = new System.Windows.Forms.PictureBox();
            this.DiagramOptimum = new System.Windows.Forms.TabPage();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.radioOptimumMC = new System.Windows.Forms.RadioButton();
            this.radioOptimumSCX = new System.Windows.Forms.RadioButton();
            this.radioOptimumSCY = new System.Windows.Forms.RadioButton();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.radioOptimumPeak1 = new System.Windows.Forms.RadioButton();
            this.radioOptimumPeak2 = new System.Windows.Forms.RadioButton();
            this.tableLayoutPanel4 = new System.Windows.Forms.TableLayoutPanel();
            this.button2 = new System.Windows.Forms.Button();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.tableLayoutPanelMC = new System.Windows.Forms.TableLayoutPanel();
            this.tChartTouch = new Steema.TeeChart.TChart();
            this.tChartUntouch = new Steema.TeeChart.TChart();
            this.tChartDeltaC = new Steema.TeeChart.TChart();
            this.SuspendLayout();
            // 
            // tableLayoutPanelBasic: parameters and buttons on the left, notification and diagram on the right
            // 
            this.tableLayoutPanelBasic.ColumnCount = 2;
            this.tableLayoutPanelBasic.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 40F));
            this.tableLayoutPanelBasic.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 60F));
            this.tableLayoutPanelBasic.Controls.Add(this.tableLayoutPanelControl, 0, 0);
            this.tableLayoutPanelBasic.Controls.Add(this.tabControlMain, 1, 0);
            this.tableLayoutPanelBasic.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanelBasic.RowCount = 1;
            this.tableLayoutPanelBasic.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            // 
            // tableLayoutPanelControl
            // 
            this.tableLayoutPanelControl.ColumnCount = 1;
            this.tableLayoutPanelControl.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelControl.Controls.Add(this.Lbl_ICName, 0, 0);
            this.tableLayoutPanelControl.Controls.Add(this.tabTuningParameter, 0, 1);
            this.tableLayoutPanelControl.Controls.Add(this.gupScanChannelRange, 0, 2);
            this.tableLayoutPanelControl.Controls.Add(this.gupOptimum, 0, 3);
            this.tableLayoutPanelControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanelControl.RowCount = 4;
            this.tableLayoutPanelControl.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tableLayoutPanelControl.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelControl.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 70F));
            this.tableLayoutPanelControl.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 70F));
            // 
            // Lbl_ICName
            // 
            this.Lbl_ICName.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Lbl_ICName.Font = new System.Drawing.Font("Calibri", 12F, System.Drawing.FontStyle.Bold);
            this.Lbl_ICName.Text = "IC Name : ";
            this.Lbl_ICName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // tabTuningParameter: one tab per template group, filled by LoadTPLtoDataGridView
            // 
            this.tabTuningParameter.Dock = System.Windows.Forms.DockStyle.Fill;
            // 
            // gupScanChannelRange
            // 
            this.gupScanChannelRange.Controls.Add(this.btnScanChStart);
            this.gupScanChannelRange.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gupScanChannelRange.Text = "Scan Channel Range";
            this.btnScanChStart.Dock = System.Windows.Forms.DockStyle.Fill;
            this.btnScanChStart.Enabled = false;
            this.btnScanChStart.Text = "Scan Channel";
            this.btnScanChStart.Click += new System.EventHandler(this.btnScanChStart_Click);
            // 
            // gupOptimum
            // 
            this.gupOptimum.Controls.Add(this.tableLayoutPanel3);
            this.gupOptimum.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gupOptimum.Text = "Auto Tuning";
            this.tableLayoutPanel3.ColumnCount = 2;
            this.tableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel3.Controls.Add(this.btnStart, 0, 0);
            this.tableLayoutPanel3.Controls.Add(this.btnStopRecord, 1, 0);
            this.tableLayoutPanel3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel3.RowCount = 1;
            this.tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.btnStart.Dock = System.Windows.Forms.DockStyle.Fill;
            this.btnStart.Enabled = false;
            this.btnStart.Text = "Start";
            this.btnStart.Click += new System.EventHandler(this.btnRecord_Click);
            this.btnStopRecord.Dock = System.Windows.Forms.DockStyle.Fill;
            this.btnStopRecord.Enabled = false;
            this.btnStopRecord.Text = "Stop";
            this.btnStopRecord.Click += new System.EventHandler(this.btnStopRecord_Click);
            // 
            // tabControlMain: the notification page first, the diagram page second
            // 
            this.tabControlMain.Controls.Add(this.Notification);
            this.tabControlMain.Controls.Add(this.DiagramOptimum);
            this.tabControlMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Notification.Controls.Add(this.tableLayoutPanel2);
            this.Notification.Text = "Notification";
            this.tableLayoutPanel2.ColumnCount = 1;
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel2.Controls.Add(this.PBox_Notification, 0, 0);
            this.tableLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel2.RowCount = 2;
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.PBox_Notification.Dock = System.Windows.Forms.DockStyle.Fill;
            this.PBox_Notification.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            // 
            // DiagramOptimum
            // 
            this.DiagramOptimum.Controls.Add(this.tableLayoutPanel1);
            this.DiagramOptimum.Text = "Diagram";
            this.tableLayoutPanel1.ColumnCount = 3;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 220F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 160F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.groupBox1, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.groupBox2, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel4, 2, 0);
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanelMC, 0, 1);
            this.tableLayoutPanel1.SetColumnSpan(this.tableLayoutPanelMC, 3);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 50F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.groupBox1.Controls.Add(this.radioOptimumMC);
            this.groupBox1.Controls.Add(this.radioOptimumSCX);
            this.groupBox1.Controls.Add(this.radioOptimumSCY);
            this.groupBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.radioOptimumMC.Location = new System.Drawing.Point(6, 18);
            this.radioOptimumMC.Size = new System.Drawing.Size(60, 22);
            this.radioOptimumMC.Text = "MC";
            this.radioOptimumMC.Click += new System.EventHandler(this.radioOptimum_Click);
            this.radioOptimumSCX.Location = new System.Drawing.Point(76, 18);
            this.radioOptimumSCX.Size = new System.Drawing.Size(60, 22);
            this.radioOptimumSCX.Text = "SCX";
            this.radioOptimumSCX.Click += new System.EventHandler(this.radioOptimum_Click);
            this.radioOptimumSCY.Location = new System.Drawing.Point(146, 18);
            this.radioOptimumSCY.Size = new System.Drawing.Size(60, 22);
            this.radioOptimumSCY.Text = "SCY";
            this.radioOptimumSCY.Click += new System.EventHandler(this.radioOptimum_Click);
            this.groupBox2.Controls.Add(this.radioOptimumPeak1);
            this.groupBox2.Controls.Add(this.radioOptimumPeak2);
            this.groupBox2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.radioOptimumPeak1.Location = new System.Drawing.Point(6, 18);
            this.radioOptimumPeak1.Size = new System.Drawing.Size(70, 22);
            this.radioOptimumPeak1.Text = "Peak1";
            this.radioOptimumPeak1.Click += new System.EventHandler(this.radioOptimum_Click);
            this.radioOptimumPeak2.Location = new System.Drawing.Point(80, 18);
            this.radioOptimumPeak2.Size = new System.Drawing.Size(70, 22);
            this.radioOptimumPeak2.Text = "Peak2";
            this.radioOptimumPeak2.Click += new System.EventHandler(this.radioOptimum_Click);
            this.tableLayoutPanel4.ColumnCount = 2;
            this.tableLayoutPanel4.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 80F));
            this.tableLayoutPanel4.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel4.Controls.Add(this.button2, 0, 0);
            this.tableLayoutPanel4.Controls.Add(this.textBox1, 1, 0);
            this.tableLayoutPanel4.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel4.RowCount = 1;
            this.tableLayoutPanel4.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.button2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.button2.Text = "Browse";
            this.button2.Click += new System.EventHandler(this.button2_Click);
            this.textBox1.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.textBox1.ReadOnly = true;
            // 
            // tableLayoutPanelMC: the Touch, Untouch and DeltaC charts
            // 
            this.tableLayoutPanelMC.ColumnCount = 1;
            this.tableLayoutPanelMC.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelMC.Controls.Add(this.tChartTouch, 0, 0);
            this.tableLayoutPanelMC.Controls.Add(this.tChartUntouch, 0, 1);
            this.tableLayoutPanelMC.Controls.Add(this.tChartDeltaC, 0, 2);
            this.tableLayoutPanelMC.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanelMC.RowCount = 3;
            this.tableLayoutPanelMC.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 33.3F));
            this.tableLayoutPanelMC.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 33.3F));
            this.tableLayoutPanelMC.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 33.3F));
            this.tChartTouch.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tChartTouch.Header.Text = "Touch";
            this.tChartTouch.DoubleClick += new System.EventHandler(this.tChart_DoubleClick);
            this.tChartUntouch.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tChartUntouch.Header.Text = "Untouch";
            this.tChartUntouch.DoubleClick += new System.EventHandler(this.tChart_DoubleClick);
            this.tChartDeltaC.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tChartDeltaC.Header.Text = "DeltaC";
            this.tChartDeltaC.DoubleClick += new System.EventHandler(this.tChart_DoubleClick);
            // 
            // FormMain
            // 
            this.ClientSize = new System.Drawing.Size(1100, 700);
            this.Controls.Add(this.tableLayoutPanelBasic);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Resize += new System.EventHandler(this.FormMain_Resize);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormMain_FormClosing);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
