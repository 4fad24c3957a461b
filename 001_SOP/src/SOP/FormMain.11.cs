using System;
using System.Windows.Forms;

namespace SOP
{
    public partial class FormMain : Form
    {
        #region Tuning state machine
        // Filled by the issue "Auto-tune (J5) and stop it (J6)"
        private void AI_Core()
        {
        }

        // Filled by the issue "Auto-tune (J5) and stop it (J6)"
        private bool AI_Process()
        {
            return false;
        }

        // Filled by the issue "Auto-tune (J5) and stop it (J6)"
        private bool Find_Candidate_Mutual_DAC_Touch()
        {
            return false;
        }

        // Filled by the issue "Auto-tune (J5) and stop it (J6)"
        private bool Find_Candidate_SCX_DAC_Touch()
        {
            return false;
        }

        // Filled by the issue "Auto-tune (J5) and stop it (J6)"
        private bool Find_Candidate_SCY_DAC_Touch()
        {
            return false;
        }
        #endregion
    }
}
