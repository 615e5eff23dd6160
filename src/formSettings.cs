using System;
using System.IO.Ports;
using System.Windows.Forms;
using SWR_Power_Meter.Properties;

namespace SWR_Power_Meter
{
    public partial class formSettings : Form
    {
        public formSettings()
        {
            InitializeComponent();

            // The port list stays editable: port names differ between systems.
            cmbComPort.Items.AddRange(SerialPort.GetPortNames());
            cmbComPort.Text = Settings.Default["strComPort"].ToString();
            cmbMeterType.SelectedIndex = (int)Settings.Default["meterType"];
            nudPeakHoldType.Value = (int)Settings.Default["peakHoldType"];
            nudPeakHoldTime.Value = (int)Settings.Default["peakHoldTime"];
            nudSsTimeout.Value = (int)Settings.Default["ssTimeout"];
            chkFaceSync.Checked = (bool)Settings.Default["doFaceSync"];
        }

        // SWRmeter picks the new values up itself: timer1_Tick sends changed ones to the device
        // and reloadSettings reopens the port when its name changed.
        private void btnOK_Click(object sender, EventArgs e)
        {
            Settings.Default["strComPort"] = cmbComPort.Text;
            Settings.Default["meterType"] = cmbMeterType.SelectedIndex;
            Settings.Default["peakHoldType"] = (int)nudPeakHoldType.Value;
            Settings.Default["peakHoldTime"] = (int)nudPeakHoldTime.Value;
            Settings.Default["ssTimeout"] = (int)nudSsTimeout.Value;
            Settings.Default["doFaceSync"] = chkFaceSync.Checked;
            Settings.Default.Save();
            this.Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
