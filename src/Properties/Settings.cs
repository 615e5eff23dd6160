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

        // SWRmeter saves from its reader thread and from the UI thread; Mono's Save does not lock
        // a synchronized instance, and two saves at once fail with a sharing violation.
        public override void Save()
        {
            lock (this)
            {
                base.Save();
            }
        }
    }
}
