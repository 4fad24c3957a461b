/*
 * Declares a progress-bar subclass with no members of its own, and a one-line text prompt.
 * InputBox.Show builds a fixed-size form on each call, makes OK and Cancel its accept and cancel
 * buttons, and blocks in ShowDialog. It then returns the closing DialogResult with the text box's
 * content in an InputBoxResult.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Auto_Tuning.Global
{
    #region InfoProgressBar
    /// <summary>
    /// The progress bar under the notification picture.
    /// </summary>
    public class InfoProgressBar : ProgressBar
    {
    }
    #endregion

    #region InputBox
    /// <summary>
    /// Value returned by InputBox.Show. A default instance has ReturnCode None, which is zero, and
    /// a null Text.
    /// </summary>
    public struct InputBoxResult
    {
        public DialogResult ReturnCode;
        public string Text;
    }

    /// <summary>
    /// A modal dialog that asks for one line of text.
    /// </summary>
    public class InputBox
    {
        public static InputBoxResult Show(string Prompt, string Title, string DefaultResponse)
        {
            InputBoxResult stResult = new InputBoxResult();
            using (Form frmInput = new Form())
            {
                Label lblPrompt = new Label() { Text = Prompt, Left = 10, Top = 10, Width = 360 };
                TextBox txtInput = new TextBox() { Text = DefaultResponse, Left = 10, Top = 40, Width = 360 };
                Button btnOK = new Button() { Text = "OK", Left = 210, Top = 75, DialogResult = DialogResult.OK };
                Button btnCancel = new Button() { Text = "Cancel", Left = 295, Top = 75, DialogResult = DialogResult.Cancel };
                frmInput.Text = Title;
                frmInput.ClientSize = new Size(380, 110);
                frmInput.FormBorderStyle = FormBorderStyle.FixedDialog;
                frmInput.StartPosition = FormStartPosition.CenterParent;
                frmInput.MinimizeBox = false;
                frmInput.MaximizeBox = false;
                frmInput.Controls.AddRange(new Control[] { lblPrompt, txtInput, btnOK, btnCancel });
                frmInput.AcceptButton = btnOK;
                frmInput.CancelButton = btnCancel;
                // Enter triggers OK and Esc triggers Cancel through AcceptButton and CancelButton.
                // Closing the window with its close box also yields Cancel.
                stResult.ReturnCode = frmInput.ShowDialog();
                // The text is read before the using block disposes the form. It is returned on
                // Cancel as well, so callers must test ReturnCode before trusting Text.
                stResult.Text = txtInput.Text;
            }
            return stResult;
        }
    }
    #endregion
}
