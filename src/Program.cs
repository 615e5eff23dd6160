using System;
using System.Windows.Forms;

namespace SWR_Power_Meter
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new SWRmeter());
            // Closing the port on exit makes the reader thread open its error box; Mono does not
            // end a background thread that is inside a form, so the process is ended here.
            Environment.Exit(0);
        }
    }
}
