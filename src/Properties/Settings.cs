namespace SWR_Power_Meter.Properties
{
    internal sealed partial class Settings
    {
        public Settings()
        {
            // Mono writes a string setting that still holds its default as an empty value, and
            // an empty port name stops the next start; storing it back keeps it across Save.
            this.SettingsSaving += (sender, e) => this["strComPort"] = this["strComPort"];
        }
    }
}
