/*
 * Runs two steps of the automatic parameter search on a touch controller over USB HID: reading
 * panel and firmware information to settle start-up TDF and TXPW values, then sweeping touch data
 * to find candidate DAC settings. Both steps share static state in Global_Struct.ParameterBuffer,
 * ControlVariable and Global_Variable instead of passing values around. In the information step,
 * every device command is followed by CheckBusy before the next one is sent. Device failures are
 * reported through Global_Variable.SendCommandResult, and the sweep sets the AI core state to
 * FINISH when a candidate table has no row with Candidate = 1.
 */
using System.Windows.Forms;
using Global;
using DalnoLix;
using WELROVIK;
using KK_USB;

namespace SOP
{
	public partial class FormMain : Form
	{
		private bool AI_Process_GetInformation_SetMaxTDF()
		{
			// result is never reassigned, so this method returns true on every path; callers must
			// read Global_Variable.SendCommandResult to learn whether the device commands
			// succeeded.
			bool result = true;
			if (this.IsUserStopTest)
			{
				return result;
			}
			// A zero end channel on either axis means there is no scan result to apply, so the
			// channel range in ParameterBuffer is left unchanged and the panel-information block
			// is skipped.
			if (Global_Struct.ScanChannelResult.u16RX_EndCH != 0 && Global_Struct.ScanChannelResult.u16TX_EndCH != 0)
			{
				Global_Struct.ParameterBuffer.u16SetChannel_Enable = 1;
				Global_Struct.ParameterBuffer.u16RX_StartCH = Global_Struct.ScanChannelResult.u16RX_StartCH;
				Global_Struct.ParameterBuffer.u16RX_EndCH = Global_Struct.ScanChannelResult.u16RX_EndCH;
				Global_Struct.ParameterBuffer.u16TX_StartCH = Global_Struct.ScanChannelResult.u16TX_StartCH;
				Global_Struct.ParameterBuffer.u16TX_EndCH = Global_Struct.ScanChannelResult.u16TX_EndCH;
				Global_Variable.SendCommandResult = this.WriteProtocol.Set_HW_SOP_Initial(ref this.UsbHid, this.TPLProcess.TPLCatagory, false, false);
				// Each command and CheckBusy pair stops at the first false result and returns with
				// SendCommandResult still false.
				if (!Global_Variable.SendCommandResult)
				{
					return result;
				}
				Global_Variable.SendCommandResult = this.CDCProtocol.CheckBusy(ref this.UsbHid);
				if (!Global_Variable.SendCommandResult)
				{
					return result;
				}
				Global_Variable.SendCommandResult = this.WriteProtocol.Get_Panel_Information(ref this.UsbHid);
				if (!Global_Variable.SendCommandResult)
				{
					return result;
				}
			}
			// This runs whether or not the scan block ran. Its flag pair (false, true) differs
			// from the earlier (false, false) call and the closing (true, false) call.
			Global_Variable.SendCommandResult = this.WriteProtocol.Set_HW_SOP_Initial(ref this.UsbHid, this.TPLProcess.TPLCatagory, false, true);
			if (Global_Variable.SendCommandResult)
			{
				Global_Variable.SendCommandResult = this.CDCProtocol.CheckBusy(ref this.UsbHid);
				if (Global_Variable.SendCommandResult)
				{
					Global_Variable.SendCommandResult = this.WriteProtocol.Get_MCU_Kernel_Version(ref this.UsbHid);
					if (Global_Variable.SendCommandResult)
					{
						Global_Variable.SendCommandResult = this.CDCProtocol.CheckBusy(ref this.UsbHid);
						if (Global_Variable.SendCommandResult)
						{
							// Parameters_Global_Initial runs before the assignments below, so the
							// values written to ControlVariable here are the ones that remain. TDF
							// starts at the end of its sweep range.
							this.Parameters_Global_Initial();
							ControlVariable.u16MC_TDF_TDB = Global_Struct.ParameterBuffer.u16TDF_TDB_End;
							ControlVariable.u16SC_TDF = Global_Struct.ParameterBuffer.u16TDF_TDB_End;
							// These two categories take both TXPW values directly from their
							// configured range ends. Every other category derives both values from
							// the mutual TDF through Global_Function.TXPW, so mutual and self TXPW
							// end up equal.
							if (this.TPLProcess.TPLCatagory == "IXBENIX2312" || this.TPLProcess.TPLCatagory == "IXBENIX2315")
							{
								ControlVariable.u16MC_TXPW = Global_Struct.ParameterBuffer.u16MC_TXPW_End;
								ControlVariable.u16SC_TXPW = Global_Struct.ParameterBuffer.u16SC_TXPW_End;
							}
							else
							{
								ControlVariable.u16MC_TXPW = (ushort)Global_Function.TXPW(this.TPLProcess.TPLCatagory, ControlVariable.u16MC_TDF_TDB);
								ControlVariable.u16SC_TXPW = (ushort)Global_Function.TXPW(this.TPLProcess.TPLCatagory, ControlVariable.u16MC_TDF_TDB);
							}
							// The closing initial command is sent only after ControlVariable is
							// filled. The result of its CheckBusy is the value SendCommandResult
							// holds when the method returns.
							Global_Variable.SendCommandResult = this.WriteProtocol.Set_HW_SOP_Initial(ref this.UsbHid, this.TPLProcess.TPLCatagory, true, false);
							if (Global_Variable.SendCommandResult)
							{
								Global_Variable.SendCommandResult = this.CDCProtocol.CheckBusy(ref this.UsbHid);
							}
						}
					}
				}
			}
			return result;
		}

		private bool AI_Process_Find_Peak_Get_RawData(bool IsTouchData)
		{
			return this.Record_MC_RawData(IsTouchData);
		}

		private bool AI_Process_Sweep_Touch_Data()
		{
			int totalSteps = 0;
			int mutualCandidateCount = 0;
			int selfXCandidateCount = 0;
			int selfYCandidateCount = 0;
			ushort startValue;
			ushort endValue;
			ushort stepValue;
			// For these two categories the swept level is TDF_TDB. For all others it is TXPW,
			// using one step value shared by the mutual and self ranges.
			if (this.TPLProcess.TPLCatagory == "IXBENIX2510" || this.TPLProcess.TPLCatagory == "IXBENIX2511")
			{
				startValue = Global_Struct.ParameterBuffer.u16TDF_TDB_Start;
				endValue = Global_Struct.ParameterBuffer.u16TDF_TDB_End;
				stepValue = Global_Struct.ParameterBuffer.u16TDF_TDB_Step;
			}
			else
			{
				startValue = Global_Struct.ParameterBuffer.u16MC_TXPW_Start;
				endValue = Global_Struct.ParameterBuffer.u16MC_TXPW_End;
				stepValue = Global_Struct.ParameterBuffer.u16TXPW_STEP;
			}
			// Counts progress-bar steps as gain ranks × back counts × levels. Example: gain rank
			// 0..1, back count 3..5, end 10, start 4, step 3 gives levels 10, 7, 4, so 2 × 3 × 3 =
			// 18.
			for (int i = Global_Struct.ParameterBuffer.u16MC_GAIN_RANK_END; i >= Global_Struct.ParameterBuffer.u16MC_GAIN_RANK_START; i--)
			{
				for (int j = Global_Struct.ParameterBuffer.u16MC_BK_CNT_End; j >= Global_Struct.ParameterBuffer.u16MC_BK_CNT_Start; j--)
				{
					// k is an int, so stepping below start ends the loop rather than wrapping as a
					// ushort would. An end below start adds nothing to the count.
					int k = endValue;
					while (k >= startValue)
					{
						totalSteps++;
						k -= stepValue;
					}
				}
			}
			// With self support, an X pass and a Y pass are added. Both use the self gain-rank
			// range, but each has its own back-count range.
			if (Global_Variable.gbolSelf_Support)
			{
				if (this.TPLProcess.TPLCatagory == "IXBENIX2510" || this.TPLProcess.TPLCatagory == "IXBENIX2511")
				{
					startValue = Global_Struct.ParameterBuffer.u16TDF_TDB_Start;
					endValue = Global_Struct.ParameterBuffer.u16TDF_TDB_End;
					stepValue = Global_Struct.ParameterBuffer.u16TDF_TDB_Step;
				}
				else
				{
					startValue = Global_Struct.ParameterBuffer.u16SC_TXPW_Start;
					endValue = Global_Struct.ParameterBuffer.u16SC_TXPW_End;
					stepValue = Global_Struct.ParameterBuffer.u16TXPW_STEP;
				}
				for (int l = Global_Struct.ParameterBuffer.u16SC_GAIN_RANK_END; l >= Global_Struct.ParameterBuffer.u16SC_GAIN_RANK_START; l--)
				{
					for (int m = Global_Struct.ParameterBuffer.u16SC_X_BK_CNT_End; m >= Global_Struct.ParameterBuffer.u16SC_X_BK_CNT_Start; m--)
					{
						int n = endValue;
						while (n >= startValue)
						{
							totalSteps++;
							n -= stepValue;
						}
					}
				}
				// The range is reloaded with the same values before the Y pass.
				if (this.TPLProcess.TPLCatagory == "IXBENIX2510" || this.TPLProcess.TPLCatagory == "IXBENIX2511")
				{
					startValue = Global_Struct.ParameterBuffer.u16TDF_TDB_Start;
					endValue = Global_Struct.ParameterBuffer.u16TDF_TDB_End;
					stepValue = Global_Struct.ParameterBuffer.u16TDF_TDB_Step;
				}
				else
				{
					startValue = Global_Struct.ParameterBuffer.u16SC_TXPW_Start;
					endValue = Global_Struct.ParameterBuffer.u16SC_TXPW_End;
					stepValue = Global_Struct.ParameterBuffer.u16TXPW_STEP;
				}
				for (int gainRank = Global_Struct.ParameterBuffer.u16SC_GAIN_RANK_END; gainRank >= Global_Struct.ParameterBuffer.u16SC_GAIN_RANK_START; gainRank--)
				{
					for (int backCount = Global_Struct.ParameterBuffer.u16SC_Y_BK_CNT_End; backCount >= Global_Struct.ParameterBuffer.u16SC_Y_BK_CNT_Start; backCount--)
					{
						int level = endValue;
						while (level >= startValue)
						{
							totalSteps++;
							level -= stepValue;
						}
					}
				}
			}
			// The progress bar is sized and reset before any candidate search begins. DoEvents
			// lets the form repaint before the long sweep.
			MessageDefine.SendMessage(Global_Variable.gs32pHandle, MessageDefine.WM_PROGRESSBARMAX, totalSteps, 0);
			MessageDefine.SendMessage(Global_Variable.gs32pHandle, MessageDefine.WM_PROGRESSBARVALUE, 0, 0);
			Application.DoEvents();
			// The outcome of each candidate finder is checked through SendCommandResult, and the
			// first failure returns at once. The X and Y finders run only when self mode is
			// supported.
			this.Find_Candidate_Mutual_DAC_Touch();
			if (!Global_Variable.SendCommandResult)
			{
				return Global_Variable.SendCommandResult;
			}
			if (Global_Variable.gbolSelf_Support)
			{
				this.Find_Candidate_SCX_DAC_Touch();
				if (!Global_Variable.SendCommandResult)
				{
					return Global_Variable.SendCommandResult;
				}
				this.Find_Candidate_SCY_DAC_Touch();
				if (!Global_Variable.SendCommandResult)
				{
					return Global_Variable.SendCommandResult;
				}
			}
			// A user stop after the sweeps skips the candidate check and returns the last command
			// result.
			if (this.IsUserStopTest)
			{
				return Global_Variable.SendCommandResult;
			}
			if (Global_Variable.gbolSelf_Support)
			{
				// The candidate finders are expected to have marked usable rows with Candidate = 1
				// in these tables.
				mutualCandidateCount = this.SQLDB1.ExecuteSQLCommandWithQueryScalarINT("SELECT COUNT(*) FROM FindMaxTouchMutualTable WHERE Candidate = 1;");
				selfXCandidateCount = this.SQLDB1.ExecuteSQLCommandWithQueryScalarINT("SELECT COUNT(*) FROM FindMaxTouchSCXTable WHERE Candidate = 1;");
				selfYCandidateCount = this.SQLDB1.ExecuteSQLCommandWithQueryScalarINT("SELECT COUNT(*) FROM FindMaxTouchSCYTable WHERE Candidate = 1;");
				// Any table with no candidate ends the run. The message lists one line per empty
				// table under a fixed header, so an empty X table alone adds only the Self X line.
				// The core state then moves to FINISH.
				if (mutualCandidateCount == 0 || selfXCandidateCount == 0 || selfYCandidateCount == 0)
				{
					string message = "";
					if (mutualCandidateCount == 0)
					{
						message += "Mutual DAC is greater than criterion.\n";
					}
					if (selfXCandidateCount == 0)
					{
						message += "Self X DAC is greater than criterion.\n";
					}
					if (selfYCandidateCount == 0)
					{
						message += "Self Y DAC is greater than criterion.\n";
					}
					message = "Can not find useful parameters.\n[UnTouch step parameter check]\n" + message;
					MessageDefine.SendMessage(Global_Variable.gs32pHandle, MessageDefine.WM_SHOWINSTRUCTION, (int)ParameterDefine.ChannelTouch.Result, message);
					this.ShowMessage("Can not find useful parameters. ", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Question);
					this.genumAICoreStatus = FormMain.enumAICoreState.FINISH;
					// The return value is still SendCommandResult, so it can be true even though
					// the run has been finished.
					return Global_Variable.SendCommandResult;
				}
			}
			else
			{
				// Without self support, only the mutual table decides whether the run continues.
				mutualCandidateCount = this.SQLDB1.ExecuteSQLCommandWithQueryScalarINT("SELECT COUNT(*) FROM FindMaxTouchMutualTable WHERE Candidate = 1;");
				if (mutualCandidateCount == 0)
				{
					string message2 = "Can not find useful parameters.\nMutual DAC is greater than criterion.\n";
					MessageDefine.SendMessage(Global_Variable.gs32pHandle, MessageDefine.WM_SHOWINSTRUCTION, (int)ParameterDefine.ChannelTouch.Result, message2);
					this.ShowMessage("Can not find useful parameters.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Question);
					this.genumAICoreStatus = FormMain.enumAICoreState.FINISH;
					return Global_Variable.SendCommandResult;
				}
			}
			return Global_Variable.SendCommandResult;
		}
	}
}
