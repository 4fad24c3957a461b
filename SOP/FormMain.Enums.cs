/*
 * Declares the enums FormMain uses for its state machines, messages, grid columns, UI choices and
 * analysis logging, plus a small struct that holds column bounds. Every enum member has an
 * explicit number, so each name keeps a fixed byte or int value even if members are reordered.
 */
using System;
using System.Windows.Forms;
using Global;

using System.Data.SQLite;
namespace SOP
{
    public partial class FormMain : Form
    {
        #region Declare Enum For Searching State
        /// <summary>
        /// The core and process enums share names but not numbers:
        /// GET_INFORMATION_AND_SET_PARAMETER is 2 here and 1 in enumAIProcessState, so converting
        /// between them must go by name, not by casting.
        /// </summary>
        enum enumAICoreState : byte
        {
            INITIAL = 0,
            FIND_PEAK_REMOVE_ANY_TOUCH_NOTIFY = 1,
            GET_INFORMATION_AND_SET_PARAMETER = 2,
            FIND_PEAK_LOCATION_GET_BACKGROUND = 3,
            FIND_PEAK_TOUCH_NOTIFY = 4,
            FIND_PEAK_LOCATION_GET_TOUCH_DATA = 5,
            FIND_PEAK_NODES = 6,
            START_SWEEP_TOUCH_PARAMETER = 7,
            SWEEP_PARAMETER_REMOVE_ANY_TOUCH_NOTIFY = 8,
            START_SWEEP_UNTOUCH_PARAMETER = 9,
            FIND_SETTLE_TDF = 10,
            FIND_MINIMUM_TOUCH = 11,
            SET_INITIAL = 12,
            USER_STOP = 13,
            FINISH = 14,
            ERROR = 15,
        }

        private enum enumAIProcessState : byte
        {
            INITIAL = 0,
            GET_INFORMATION_AND_SET_PARAMETER = 1,
            FIND_PEAK_LOCATION_GET_BACKGROUND = 2,
            FIND_PEAK_LOCATION_GET_TOUCH_DATA = 3,
            START_SWEEP_TOUCH_PARAMETER = 4,
            START_SWEEP_UNTOUCH_PARAMETER = 5,
            FIND_MINIMUM_TOUCH = 6,
            CHECK_PEAK = 7,
            DAC = 8,
            TOUCH = 9,
            NOTOUCH = 10,
            SET_INITIAL = 11,
            FINISH = 12,
        }

        /// <summary>
        /// FINISH is 7 here and 6 in enumScanChProcessState; only this enum has USER_STOP and
        /// ERROR.
        /// </summary>
        enum enumScanChAICoreState : byte
        {
            INITIAL = 0,
            GET_IC_INFORMATION = 1,
            SCAN_RXCH = 2,
            SCAN_TXCH = 3,
            ANALYSIS = 4,
            SET_INITIAL = 5,
            USER_STOP = 6,
            FINISH = 7,
            ERROR = 8
        }

        enum enumScanChProcessState : byte
        {
            INITIAL = 0,
            GET_IC_INFORMATION = 1,
            SCAN_RXCH = 2,
            SCAN_TXCH = 3,
            ANALYSIS = 4,
            SET_INITIAL = 5,
            FINISH = 6
        }

        /// <summary>
        /// Based on int, unlike the byte-based state enums; the values run from StartBackGround, 0,
        /// to Nothing, 12.
        /// </summary>
        enum enumMessageState : int
        {
            StartBackGround = 0,
            ScanChannel = 1,
            DoNoTouch = 2,
            TouchCopperPillars = 3,
            CopperPillarsDataCollecting = 4,
            RemoveCopperPillars = 5,
            BGDataCollecting = 6,
            ProcessingData = 7,
            TouchWithMinimum = 8,
            ShowResult = 9,
            Error = 10,
            UserStop = 11,
            Nothing = 12
        }
        #endregion

        #region Enum For Init DataGridView Row Count Number
        /// <summary>
        /// Column indexes 0 to 5 for the parameter grid, in this order.
        /// </summary>
        private enum enumDataGridViewColumn : byte
        {
            _NAME_ = 0,
            _VALUE_ = 1,
            _MAX_ = 2,
            _MIN_ = 3,
            _PAGEINDEX_ = 4,
            _ITEMINDEX_ = 5,
        }
        #endregion

        #region Enum For 2 RichBox State
        private enum enumRichBoxState : byte
        {
            AI_State = 0,
            Parameter_Setting = 1
        }
        #endregion

        #region Enum For 2 TabControl State
        private enum enumTabControlState : byte
        {
            RawData = 0,
            Diagram = 1
        }
        #endregion

        #region Enum For 2 UI State
        private enum enumShowUI : byte
        {
            Main = 0,
            SOP = 1
        }
        #endregion

        #region Enum For Diagram State
        /// <summary>
        /// Public, unlike the others. Each ANALYSIS_ member is its plain counterpart plus 3; for
        /// example, ANALYSIS_SCX is 4.
        /// </summary>
        public enum enumDiagramState : byte
        {
            MC = 0,
            SCX = 1,
            SCY = 2,
            ANALYSIS_MC = 3,
            ANALYSIS_SCX = 4,
            ANALYSIS_SCY = 5
        }
        #endregion

        #region Enum For Analysis
        private enum _LOG_ANALYSIS_PEAK_
        {
            Peak1 = 0,
            Peak2 = 1
        }

        private enum _LOG_ANALYSIS_METHOD_
        {
            MC = 0,
            SCX = 1,
            SCY = 2
        }
        #endregion

        /// <summary>
        /// A plain value type with independent fields, so setting Start or End does not update
        /// Length.
        /// </summary>
        private struct ColumnCheck
        {
            public int Length;
            public int Start;
            public int End;
        }
    }
}
