namespace SWR_Power_Meter
{
    partial class ErrorBox
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.lbl_ErrorMessage = new System.Windows.Forms.Label();
            this.btn_Retry = new System.Windows.Forms.Button();
            this.btn_Close = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lbl_ErrorMessage
            // 
            this.lbl_ErrorMessage.Location = new System.Drawing.Point(12, 12);
            this.lbl_ErrorMessage.Name = "lbl_ErrorMessage";
            this.lbl_ErrorMessage.Size = new System.Drawing.Size(296, 96);
            this.lbl_ErrorMessage.TabIndex = 0;
            // 
            // btn_Retry
            // 
            this.btn_Retry.Location = new System.Drawing.Point(152, 116);
            this.btn_Retry.Name = "btn_Retry";
            this.btn_Retry.Size = new System.Drawing.Size(75, 23);
            this.btn_Retry.TabIndex = 1;
            this.btn_Retry.Text = "Retry";
            this.btn_Retry.UseVisualStyleBackColor = true;
            this.btn_Retry.Click += new System.EventHandler(this.btn_Retry_Click);
            // 
            // btn_Close
            // 
            this.btn_Close.Location = new System.Drawing.Point(233, 116);
            this.btn_Close.Name = "btn_Close";
            this.btn_Close.Size = new System.Drawing.Size(75, 23);
            this.btn_Close.TabIndex = 2;
            this.btn_Close.Text = "Close";
            this.btn_Close.UseVisualStyleBackColor = true;
            this.btn_Close.Click += new System.EventHandler(this.btn_Close_Click);
            // 
            // ErrorBox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(320, 151);
            this.Controls.Add(this.lbl_ErrorMessage);
            this.Controls.Add(this.btn_Retry);
            this.Controls.Add(this.btn_Close);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ErrorBox";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Error";
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.Label lbl_ErrorMessage;
        private System.Windows.Forms.Button btn_Retry;
        private System.Windows.Forms.Button btn_Close;
    }
}
