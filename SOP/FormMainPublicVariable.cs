/*
 * Declares the form's shared fields: a TPL_Processor whose TPLCatagory selects model-specific
 * rules, and five database handles the settle routines use side by side.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.Xml.Serialization;

using WELROVIK;


namespace SOP
{
    public partial class FormMain : Form
    {
        private PictureBox PBox_Notification;

        private TPL_Processor TPLProcess = new TPL_Processor();

        private ILI_SQLDatabase SQLDB1 = new ILI_SQLDatabase();
        private ILI_SQLDatabase SQLDB2 = new ILI_SQLDatabase();
        private ILI_SQLDatabase SQLDB3 = new ILI_SQLDatabase();
        private ILI_SQLDatabase SQLDB4 = new ILI_SQLDatabase();
        private ILI_SQLDatabase SQLDB5 = new ILI_SQLDatabase();



        private void FormMain_Resize(object sender, EventArgs e)
        {
            // A 500 by 300 box places the label at left 100, top 60.
            lbl_Result.Top = PBox_Notification.Height / 5;
            lbl_Result.Left = PBox_Notification.Width / 5;
        }


        // this is for thread using
        public DialogResult ShowMessage(string Text, string Caption, MessageBoxButtons Button, MessageBoxIcon Icon)
        {
            DialogResult DR = DialogResult.None;
            // Invoke runs the dialog on the form's UI thread and waits until it closes, so DR
            // holds the choice before it is returned.
            this.Invoke(new MethodInvoker(delegate ()
            {
                DR = MessageBox.Show(this, Text, Caption, Button, Icon);
            }));

            return DR;
        }


    }
}
