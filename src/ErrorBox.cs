/*
 * Shows a message with Retry and Close buttons and records in retry which of the two closed the
 * dialog.
 */
using System;
using System.Windows.Forms;

namespace SWR_Power_Meter
{
    public partial class ErrorBox : Form
    {
        // Read by the caller after ShowDialog: true only when Retry closed the box.
        public bool retry = false;

        public ErrorBox()
        {
            InitializeComponent();
        }

        public string ErrorMessage
        {
            get { return lbl_ErrorMessage.Text; }
            // Reads and writes the label itself, so no separate copy of the message is kept.
            set { lbl_ErrorMessage.Text = value; }
        }

        private void btn_Retry_Click(object sender, EventArgs e)
        {
            retry = true;
            this.Close();
        }

        private void btn_Close_Click(object sender, EventArgs e)
        {
            retry = false;
            this.Close();
        }
    }
}
