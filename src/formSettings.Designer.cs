namespace SWR_Power_Meter
{
    partial class formSettings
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
            this.lblComPort = new System.Windows.Forms.Label();
            this.cmbComPort = new System.Windows.Forms.ComboBox();
            this.lblMeterType = new System.Windows.Forms.Label();
            this.cmbMeterType = new System.Windows.Forms.ComboBox();
            this.lblPeakHoldType = new System.Windows.Forms.Label();
            this.nudPeakHoldType = new System.Windows.Forms.NumericUpDown();
            this.lblPeakHoldTime = new System.Windows.Forms.Label();
            this.nudPeakHoldTime = new System.Windows.Forms.NumericUpDown();
            this.lblSsTimeout = new System.Windows.Forms.Label();
            this.nudSsTimeout = new System.Windows.Forms.NumericUpDown();
            this.chkFaceSync = new System.Windows.Forms.CheckBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblComPort
            // 
            this.lblComPort.AutoSize = true;
            this.lblComPort.Location = new System.Drawing.Point(12, 18);
            this.lblComPort.Name = "lblComPort";
            this.lblComPort.TabIndex = 0;
            this.lblComPort.Text = "Com Port:";
            // 
            // cmbComPort
            // 
            this.cmbComPort.Location = new System.Drawing.Point(140, 15);
            this.cmbComPort.Name = "cmbComPort";
            this.cmbComPort.Size = new System.Drawing.Size(120, 21);
            this.cmbComPort.TabIndex = 1;
            // 
            // lblMeterType
            // 
            this.lblMeterType.AutoSize = true;
            this.lblMeterType.Location = new System.Drawing.Point(12, 48);
            this.lblMeterType.Name = "lblMeterType";
            this.lblMeterType.TabIndex = 2;
            this.lblMeterType.Text = "Meter face:";
            // 
            // cmbMeterType
            // 
            this.cmbMeterType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbMeterType.Items.AddRange(new object[] {
            "Needle",
            "Bar",
            "Digital"});
            this.cmbMeterType.Location = new System.Drawing.Point(140, 45);
            this.cmbMeterType.Name = "cmbMeterType";
            this.cmbMeterType.Size = new System.Drawing.Size(120, 21);
            this.cmbMeterType.TabIndex = 3;
            // 
            // lblPeakHoldType
            // 
            this.lblPeakHoldType.AutoSize = true;
            this.lblPeakHoldType.Location = new System.Drawing.Point(12, 78);
            this.lblPeakHoldType.Name = "lblPeakHoldType";
            this.lblPeakHoldType.TabIndex = 4;
            this.lblPeakHoldType.Text = "Peak hold type:";
            // 
            // nudPeakHoldType
            // 
            this.nudPeakHoldType.Maximum = new decimal(new int[] {
            9,
            0,
            0,
            0});
            this.nudPeakHoldType.Location = new System.Drawing.Point(140, 75);
            this.nudPeakHoldType.Name = "nudPeakHoldType";
            this.nudPeakHoldType.Size = new System.Drawing.Size(120, 21);
            this.nudPeakHoldType.TabIndex = 5;
            // 
            // lblPeakHoldTime
            // 
            this.lblPeakHoldTime.AutoSize = true;
            this.lblPeakHoldTime.Location = new System.Drawing.Point(12, 108);
            this.lblPeakHoldTime.Name = "lblPeakHoldTime";
            this.lblPeakHoldTime.TabIndex = 6;
            this.lblPeakHoldTime.Text = "Peak hold time:";
            // 
            // nudPeakHoldTime
            // 
            this.nudPeakHoldTime.Maximum = new decimal(new int[] {
            99,
            0,
            0,
            0});
            this.nudPeakHoldTime.Location = new System.Drawing.Point(140, 105);
            this.nudPeakHoldTime.Name = "nudPeakHoldTime";
            this.nudPeakHoldTime.Size = new System.Drawing.Size(120, 21);
            this.nudPeakHoldTime.TabIndex = 7;
            // 
            // lblSsTimeout
            // 
            this.lblSsTimeout.AutoSize = true;
            this.lblSsTimeout.Location = new System.Drawing.Point(12, 138);
            this.lblSsTimeout.Name = "lblSsTimeout";
            this.lblSsTimeout.TabIndex = 8;
            this.lblSsTimeout.Text = "Screen saver timeout:";
            // 
            // nudSsTimeout
            // 
            this.nudSsTimeout.Maximum = new decimal(new int[] {
            99,
            0,
            0,
            0});
            this.nudSsTimeout.Location = new System.Drawing.Point(140, 135);
            this.nudSsTimeout.Name = "nudSsTimeout";
            this.nudSsTimeout.Size = new System.Drawing.Size(120, 21);
            this.nudSsTimeout.TabIndex = 9;
            // 
            // chkFaceSync
            // 
            this.chkFaceSync.AutoSize = true;
            this.chkFaceSync.Location = new System.Drawing.Point(140, 167);
            this.chkFaceSync.Name = "chkFaceSync";
            this.chkFaceSync.TabIndex = 10;
            this.chkFaceSync.Text = "Sync face with device";
            this.chkFaceSync.UseVisualStyleBackColor = true;
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(104, 200);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 11;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(185, 200);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 12;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // formSettings
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(272, 235);
            this.Controls.Add(this.lblComPort);
            this.Controls.Add(this.cmbComPort);
            this.Controls.Add(this.lblMeterType);
            this.Controls.Add(this.cmbMeterType);
            this.Controls.Add(this.lblPeakHoldType);
            this.Controls.Add(this.nudPeakHoldType);
            this.Controls.Add(this.lblPeakHoldTime);
            this.Controls.Add(this.nudPeakHoldTime);
            this.Controls.Add(this.lblSsTimeout);
            this.Controls.Add(this.nudSsTimeout);
            this.Controls.Add(this.chkFaceSync);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "formSettings";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Settings";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.Label lblComPort;
        private System.Windows.Forms.ComboBox cmbComPort;
        private System.Windows.Forms.Label lblMeterType;
        private System.Windows.Forms.ComboBox cmbMeterType;
        private System.Windows.Forms.Label lblPeakHoldType;
        private System.Windows.Forms.NumericUpDown nudPeakHoldType;
        private System.Windows.Forms.Label lblPeakHoldTime;
        private System.Windows.Forms.NumericUpDown nudPeakHoldTime;
        private System.Windows.Forms.Label lblSsTimeout;
        private System.Windows.Forms.NumericUpDown nudSsTimeout;
        private System.Windows.Forms.CheckBox chkFaceSync;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
    }
}
