/*
 * Shows forward and reflected RF power and VSWR read from a meter device over a serial port, on
 * one of three faces: needle (meterType 0), bar (1) or full digital (any other value). A
 * background thread loops over ReadPower, which reads one fixed-column text line, parses power,
 * scale indices and device settings, redraws the face when needed, and draws everything through
 * meterFace into bmpLive. At the end of each line it replaces bmpLast with a copy of bmpLive under
 * _BmpLastLock. On the UI thread, timer1_Tick copies bmpLast into the picture box and writes
 * changed settings back to the device as one command line. Mouse clicks send short commands and
 * change no local state; the new values take effect only when a later line reports them.
 * Settings.Default is shared by both threads and is the channel through which the settings dialog,
 * the worker and the timer see each other's changes.
 */
using System;
using System.Threading;
using System.IO.Ports;
using System.Text;
using System.Diagnostics;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using SWR_Power_Meter.Properties;

namespace SWR_Power_Meter
{
    public partial class SWRmeter : Form
    {
        /// <summary>
        /// Needle pivot point. It lies below the visible white face, so only the outer part of each
        /// needle line and of the scale arc shows.
        /// </summary>
        int mtr_orig_x = 233;
        int mtr_orig_y = 285;
        /// <summary>
        /// Radius in pixels of the scale arc. Ticks and the cyan band sit outside it, labels about
        /// 30 px further out, and the needle tip 2 px inside it.
        /// </summary>
        int mtr_radius = 240;
        /// <summary>
        /// Needles start this many pixels above the pivot, at y = 180, the bottom edge of the white
        /// face. The region below that holds the digital panes.
        /// </summary>
        int needleStartOffset = 105;
        /// <summary>
        /// Last needle position in scale units, which are also degrees of sweep. Starting at -1
        /// makes the first plot step from just left of zero.
        /// </summary>
        int old_analog = -1;
        /// <summary>
        /// Lets only the first open failure show a dialog. reloadSettings sets it again when the
        /// port name changes.
        /// </summary>
        bool ShowComPortError = true;
        /// <summary>
        /// Set after a successful open so that ReadPower drops the first line received, which may
        /// be only partly buffered.
        /// </summary>
        bool SkipFirstLine = false;
        /// <summary>
        /// Port name last used to open the port. reloadSettings compares the setting against it to
        /// decide whether to reopen.
        /// </summary>
        string CurrentComPort = Settings.Default["strComPort"].ToString();
        /// <summary>
        /// Needle-face title, indexed by pwrIndex: 0 for forward, 1 for reflected.
        /// </summary>
        String[] meterText = { "Forward Power (Watts)", "Reflected Power (Watts)" };
        /// <summary>
        /// Watts per scale unit, indexed [meterPwrScales, scale index]. The needle and the bars
        /// span 0 to 100 units. For example, row 0, index 1 gives 150 W / 2.0 = 75 units, which
        /// matches the "150" label at the 75 mark.
        /// </summary>
        float[,] pwrDivider = { { 0.2f, 2.0f, 20.0f }, { 0.1f, 1.0f, 10.0f } };
        /// <summary>
        /// Number format per scale index. The lowest range shows one decimal, for example 12.3; the
        /// two higher ranges show whole watts.
        /// </summary>
        string[] digitalPrecision = { "F1", "F0", "F0" };
        /// <summary>
        /// Copies of device and settings values. timer1_Tick compares each against
        /// Settings.Default, and any mismatch is sent to the device.
        /// </summary>
        public int meterType = (int)Settings.Default["meterType"];
        public int peakHoldType = (int)Settings.Default["peakHoldType"];
        public int peakHoldTime = (int)Settings.Default["peakHoldTime"];
        public int ssTimeout = (int)Settings.Default["ssTimeout"];
        public int meterPwrScales = (int)Settings.Default["meterPwrScales"];
        /// <summary>
        /// When true, ReadPower redraws the whole face before plotting, then clears the flag.
        /// </summary>
        public bool newMeterFace = true;

        /// <summary>
        /// Fonts named by size, from 10 pt up to 60 pt. The 60 pt font is used for the digital face
        /// readouts.
        /// </summary>
        Font fnt1 = new Font("Arial", 10);
        Font fnt1_5 = new Font("Arial", 12);
        Font fnt2 = new Font("Arial", 14);
        Font fnt2_5 = new Font("Arial", 18);
        Font fnt2_7 = new Font("Arial", 22);
        Font fnt3 = new Font("Arial", 30);
        Font fnt4 = new Font("Arial", 60);
        /// <summary>
        /// Text anchors: the first letter is vertical (Top, Bottom, Centre) and the second is
        /// horizontal (Left, Centre, Right), as the constructor sets them.
        /// </summary>
        StringFormat TC_StringFormat = new StringFormat();
        StringFormat TL_StringFormat = new StringFormat();
        StringFormat TR_StringFormat = new StringFormat();
        StringFormat BR_StringFormat = new StringFormat();
        StringFormat BC_StringFormat = new StringFormat();
        StringFormat CC_StringFormat = new StringFormat();
        StringFormat CR_StringFormat = new StringFormat();
        /// <summary>
        /// Opened by InitalComPortOpening. The worker reads from it, while the timer and mouse
        /// clicks write to it from the UI thread.
        /// </summary>
        SerialPort com;
        /// <summary>
        /// Taken around each ReadPower call by the worker thread; in this class it is used nowhere
        /// else.
        /// </summary>
        object _ReadPwrLock = new object();
        Thread pollPower;
        object _SendLock = new object();
        /// <summary>
        /// Drawing target for the worker thread, reached through meterFace; it persists between
        /// lines, so each line only redraws what changed.
        /// </summary>
        static Bitmap bmpLive;
        /// <summary>
        /// Snapshot of bmpLive made after each complete line. It is the only bitmap the UI thread
        /// reads.
        /// </summary>
        static Bitmap bmpLast;
        /// <summary>
        /// Guards swapping and copying bmpLast between the worker thread and timer1_Tick.
        /// </summary>
        static object _BmpLastLock = new object();
        /// <summary>
        /// Scale range for forward and reflected power, 0 to 2, as reported by the device. It
        /// indexes pwrDivider columns, digitalPrecision and the legend tables.
        /// </summary>
        int scaleIndexF, scaleIndexR, pwrIndex;
        /// <summary>
        /// Bar lengths in pixels from the previous PlotBars call. They tell it how much of a
        /// shrinking bar must be painted back to grey.
        /// </summary>
        int oldFwdBarLen, oldReflBarLen;
        /// <summary>
        /// 0 shows the "normal" legend; any other value shows "peak hold".
        /// </summary>
        int pwrTypeIndex;
        /// <summary>
        /// Latest forward and reflected power in watts, parsed from the device line.
        /// </summary>
        float fwdPwr, reflPwr;

        /// <summary>
        /// Graphics over bmpLive. Every drawing method in this class draws through it, so they must
        /// run on the worker thread or before it starts.
        /// </summary>
        public Graphics meterFace;

        public SWRmeter()
        {
            InitializeComponent();

            // Setup the alignment used for the different meter bar face text.
            TC_StringFormat.Alignment = StringAlignment.Center;
            TC_StringFormat.LineAlignment = StringAlignment.Near;
            TL_StringFormat.Alignment = StringAlignment.Near;
            TL_StringFormat.LineAlignment = StringAlignment.Near;
            TR_StringFormat.Alignment = StringAlignment.Far;
            TR_StringFormat.LineAlignment = StringAlignment.Near;
            BR_StringFormat.Alignment = StringAlignment.Far;
            BR_StringFormat.LineAlignment = StringAlignment.Far;
            BC_StringFormat.Alignment = StringAlignment.Center;
            BC_StringFormat.LineAlignment = StringAlignment.Far;
            CC_StringFormat.Alignment = StringAlignment.Center;
            CC_StringFormat.LineAlignment = StringAlignment.Center;
            CR_StringFormat.Alignment = StringAlignment.Far;
            CR_StringFormat.LineAlignment = StringAlignment.Center;


            // used to set meter position where the last one as ben closed
            int X = (int)Settings.Default["StartLocationX"];
            int Y = (int)Settings.Default["StartLocationY"];

            // Manual start position makes the saved Location take effect instead of the system
            // default.
            this.StartPosition = FormStartPosition.Manual;
            this.Location = new Point(X, Y);

            // Sized to the picture box (460 x 278), so face coordinates are picture-box pixels.
            // mouseClick relies on this for its hit areas.
            bmpLive = new Bitmap(pictureBox2.Width, pictureBox2.Height);
            // bmpLast needs an image before the first tick. The blank copy is shown until the
            // worker finishes its first line.
            bmpLast = (Bitmap)bmpLive.Clone();
            meterFace = Graphics.FromImage(bmpLive);

            // The first face is drawn with scale indices at 0, so it shows the lowest range until
            // the first device line reports the real ones.
            if (meterType == 0)
            {
                DrawNeedleMeter();
                UpdateNeedleMeterScale();
                DrawDigitalMeterPanes();
            }
            else if (meterType == 1)
            {
                DrawBarMeter();
                UpdateBarMeterScale();
                DrawDigitalMeterPanes();
            }
            else
            {
                DrawDigiMeter();
                UpdateDigiMeterScale();
            }

            // The port is opened before the worker starts, so that thread's first ReadLine finds
            // it configured.
            com = new SerialPort();
            InitalComPortOpening();

            // Marked as a background thread, so it does not keep the process alive after
            // Application.Exit.
            pollPower = new Thread(delegate () { PowerReadThread(); });
            pollPower.IsBackground = true;
            pollPower.Start();


        }
          
        /// <summary>
        /// Shared exit path for the Exit menu item and the user closing the window. It closes the
        /// port and saves the window position for the next start.
        /// </summary>
        private void mnuExit_Click(object sender, EventArgs e)
        {
            com.Close();
            Settings.Default["StartLocationX"] = this.Location.X;
            Settings.Default["StartLocationY"] = this.Location.Y;
            Settings.Default.Save();

            // Application.Exit raises FormClosing with reason ApplicationExitCall, so exitSWRmeter
            // does not call back into this method.
            Application.Exit();
        }

        /// <summary>
        /// Only a user close goes through the save-and-exit path. Closes for other reasons fall
        /// through to the default handling.
        /// </summary>
        private void exitSWRmeter(object sender, FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing)
            {
                mnuExit_Click(sender, e);
            }
        }

        /// <summary>
        /// Runs on the UI thread. It displays the latest finished frame, then sends the device any
        /// setting that differs from the local copy.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            // Locked with the same object as the worker's swap, so the clone never sees a disposed
            // bitmap; the old image is disposed to avoid leaking one bitmap per tick.
            lock (_BmpLastLock)
            {
                pictureBox2.Image?.Dispose();
                pictureBox2.Image = (Bitmap)bmpLast.Clone();
            }

            // Collects one two-letter code plus value for each changed setting, so several changes
            // go out in a single line, for example "HP1HT05".
            string command = "";

            // With face sync on, the field wins: the setting's previous value is sent as "MT" +
            // value and the field is written into the setting. For example, field 0 and setting 2
            // give the command "MT2" and leave the setting at 0.
            if (meterType != (int)Settings.Default["meterType"] && (bool)Settings.Default["doFaceSync"])
            {
                int oldValue = (int)Settings.Default["meterType"];
                Settings.Default["meterType"] = meterType;
                Settings.Default.Save();
                command = command + "MT" + oldValue;
            }
            else if (meterType != (int)Settings.Default["meterType"])
            {
                // Without face sync, the face changes locally and the device is not told.
                meterType = (int)Settings.Default["meterType"];
            }

            // Set on every tick, so the worker redraws the whole face on the next line it reads.
            newMeterFace = true;


            // Same pattern as the face: the setting's old value is sent, and the field overwrites
            // the setting. Because ReadPower writes device values into both, values read from the
            // device are not echoed back.
            if (peakHoldType != (int)Settings.Default["peakHoldType"])
            {
                int oldValue = (int)Settings.Default["peakHoldType"];
                Settings.Default["peakHoldType"] = peakHoldType;
                Settings.Default.Save();
                command = command + "HP" + oldValue;
            }

            if (peakHoldTime != (int)Settings.Default["peakHoldTime"])
            {
                int oldValue = (int)Settings.Default["peakHoldTime"];
                Settings.Default["peakHoldTime"] = peakHoldTime;
                Settings.Default.Save();
                // Two-digit fields are zero-padded, for example 5 becomes "HT05", matching the
                // two-character columns ReadPower parses.
                command = command + "HT" + oldValue.ToString("00");
            }

            if (ssTimeout != (int)Settings.Default["ssTimeout"])
            {
                int oldValue = (int)Settings.Default["ssTimeout"];
                Settings.Default["ssTimeout"] = ssTimeout;
                Settings.Default.Save();
                command = command + "SS" + oldValue.ToString("00");
            }


           // An empty command means nothing changed, so nothing is written to the port this tick;
           // nor is it while the port is not open.
           if (command != "" && com.IsOpen)
            {
                com.WriteLine(command);
            }

        }


        /// <summary>
        /// Draws the static needle face: a frame, the white face, a cyan band and the ticks of a
        /// 100-unit arc, one degree per unit, in steps of 5 units.
        /// </summary>
        private void DrawNeedleMeter()
        {
            // Draw outside meter frame
            Pen aPen = new Pen(Brushes.Gray);
            aPen.Width = 3;
            meterFace.DrawRectangle(aPen, new Rectangle(2, 2, 456, 274));
            // Draw white meter face for needle meter.
            meterFace.FillRectangle(Brushes.White, new Rectangle(4, 4, 452, 180));

            // Draw Meter Scale
            for (int i = 0; i < 101; i += 5)
            {
                // Scale unit i maps to angle i + 40, then -180 places the arc above the pivot.
                // Unit 0 is at -140 degrees (left) and unit 100 at -40 degrees (right). For
                // example, i = 0 gives an inner point of about (49, 130).
                int angle = i + 40;
                int linelen = 20;
                // 0.0174532925 is pi/180, which converts degrees to radians for Math.Cos and
                // Math.Sin.
                float cosa = (float)Math.Cos((angle - 180) * 0.0174532925);
                float sine = (float)Math.Sin((angle - 180) * 0.0174532925);
                short x1 = (short)(cosa * (mtr_radius + linelen) + mtr_orig_x);
                short y1 = (short)(sine * (mtr_radius + linelen) + mtr_orig_y);
                short x2 = (short)(cosa * mtr_radius + mtr_orig_x);
                short y2 = (short)(sine * mtr_radius + mtr_orig_y);

                float cosb = (float)Math.Cos((angle + 5 - 180) * 0.0174532925);
                float sinb = (float)Math.Sin((angle + 5 - 180) * 0.0174532925);
                short x3 = (short)(cosb * (mtr_radius + linelen) + mtr_orig_x);
                short y3 = (short)(sinb * (mtr_radius + linelen) + mtr_orig_y);
                short x4 = (short)(cosb * mtr_radius + mtr_orig_x);
                short y4 = (short)(sinb * mtr_radius + mtr_orig_y);

                // Two triangles per 5-unit step fill the band between the radius and radius + 20.
                // There are 20 steps, so the last value, i = 100, adds no segment past the end.
                if (i < 100)
                {
                    Point point3 = new Point(x1, y1);
                    Point point4 = new Point(x2, y2);
                    Point point5 = new Point(x3, y3);
                    Point point6 = new Point(x4, y4);
                    Point[] curvePoints1 = {
                        point3,
                        point4,
                        point5,
                     };
                    Point[] curvePoints2 = {
                        point4,
                        point5,
                        point6,
                     };
                    meterFace.FillPolygon(Brushes.Cyan, curvePoints1);
                    meterFace.FillPolygon(Brushes.Cyan, curvePoints2);
                }

                // Ticks every 25 units (0, 25, 50, 75, 100) stay 20 px long and line up with the
                // labels. The others are cut to 8 px.
                if ((i % 25) != 0)
                {
                    linelen = 8;
                }

                // Recomputed because linelen may have just changed to 8.
                x1 = (short)(cosa * (mtr_radius + linelen) + mtr_orig_x);
                y1 = (short)(sine * (mtr_radius + linelen) + mtr_orig_y);
                x2 = (short)(cosa * mtr_radius + mtr_orig_x);
                y2 = (short)(sine * mtr_radius + mtr_orig_y);

                Point point1 = new Point(x1, y1);
                Point point2 = new Point(x2, y2);
                meterFace.DrawLine(Pens.Black, point1, point2);

                // Joins this tick's base to the next one's, building the inner arc from short
                // chords. The last tick has no next point.
                cosa = (float)Math.Cos((angle + 5 - 180) * 0.0174532925);
                sine = (float)Math.Sin((angle + 5 - 180) * 0.0174532925);
                x1 = (short)(cosa * mtr_radius + mtr_orig_x);
                y1 = (short)(sine * mtr_radius + mtr_orig_y);
                if (i < 99)
                {
                    meterFace.DrawLine(Pens.Black, new Point(x1, y1), point2);
                }
            }
   

            // This is the legend for the digital bars
            DisplayPowerType();
        }

        /// <summary>
        /// Draws the static bar face: two grey bar panes, 20 segment dividers each and their
        /// captions. Face values are drawn later by UpdateBarMeterScale and PlotBars.
        /// </summary>
        private void DrawBarMeter()
        {
            // Draw outside meter frame
            Pen aPen = new Pen(Brushes.Gray);
            aPen.Width = 3;
            meterFace.DrawRectangle(aPen, new Rectangle(2, 2, 456, 274));
            aPen.Dispose();
            // Draw white meter face for bar meter.
            meterFace.FillRectangle(Brushes.White, new Rectangle(4, 4, 452, 180));


            // draw the bar meter panes
            meterFace.FillRectangle(Brushes.DarkGray, new Rectangle(29, 30, 406, 30));
            // The reflected pane sits 90 px below the forward one. PlotBars and mouseClick use the
            // same y ranges, 30 to 60 and 120 to 150.
            meterFace.FillRectangle(Brushes.DarkGray, new Rectangle(29, 120, 406, 30));
            meterFace.DrawRectangle(Pens.White, new Rectangle(31, 32, 402, 26));
            meterFace.DrawRectangle(Pens.White, new Rectangle(31, 122, 402, 26));
 
            // draws the bar meter segments
            for (int i = 1; i < 20; i++)
            {
                // Dividers every 20 px from x = 32 give 20 segments across 400 px. At 4 px per
                // unit in PlotBars, each segment is 5 units.
                meterFace.DrawLine(Pens.White, new Point(32 + (i * 20), 32), new Point(32 + (i * 20), 58));
                meterFace.DrawLine(Pens.White, new Point(32 + (i * 20), 122), new Point(32 + (i * 20), 148));
            }

            // this is the legend for the bar meter pane
            meterFace.DrawString(meterText[0], fnt1_5, Brushes.Black, new Point(39, 60), TL_StringFormat);
            meterFace.DrawString(meterText[1], fnt1_5, Brushes.Black, new Point(39, 150), TL_StringFormat);

            // This is the legend for the output power type
            DisplayPowerType();

        }

        // draw the initial reusable meter face
        private void DrawDigiMeter()
        {
            // Three 90 px rows (forward, reflected, VSWR), each with a caption cell left of x =
            // 160 and a white value window. The last row's window is narrower, leaving a cell at x
            // 368 or more for the power-type legend.
            Pen aPen = new Pen(Brushes.Gray);
            aPen.Width = 3;
            meterFace.DrawRectangle(aPen, new Rectangle(2, 2, 456, 274));

            SolidBrush aBrush = new SolidBrush(ColorTranslator.FromHtml("#5c7890"));
            meterFace.FillRectangle(aBrush, new Rectangle(4, 4, 453, 270));
            meterFace.DrawRectangle(Pens.White, new Rectangle(4, 4, 453, 270));

            meterFace.DrawLine(Pens.White, new Point(160, 4), new Point(160, 273));
            meterFace.DrawLine(Pens.White, new Point(4, 94), new Point(456, 94));
            meterFace.DrawLine(Pens.White, new Point(4, 184), new Point(456, 184));
            meterFace.DrawLine(Pens.White, new Point(368, 184), new Point(368, 273));


            meterFace.FillRectangle(Brushes.White, new Rectangle(166, 10, 286, 78));
            meterFace.FillRectangle(Brushes.White, new Rectangle(166, 100, 286, 78));
            meterFace.FillRectangle(Brushes.White, new Rectangle(166, 190, 197, 78));

            // Short diagonals join the corners of each value window to the row border lines.
            meterFace.DrawLine(Pens.White, new Point(161, 5), new Point(165, 9));
            meterFace.DrawLine(Pens.White, new Point(161, 93), new Point(165, 88));
            meterFace.DrawLine(Pens.White, new Point(452, 9), new Point(456, 5));
            meterFace.DrawLine(Pens.White, new Point(452, 88), new Point(456, 93));

            meterFace.DrawLine(Pens.White, new Point(161, 95), new Point(165, 99));
            meterFace.DrawLine(Pens.White, new Point(161, 183), new Point(165, 178));
            meterFace.DrawLine(Pens.White, new Point(452, 99), new Point(456, 95));
            meterFace.DrawLine(Pens.White, new Point(452, 178), new Point(456, 183));

            meterFace.DrawLine(Pens.White, new Point(161, 185), new Point(165, 189));
            meterFace.DrawLine(Pens.White, new Point(161, 273), new Point(165, 268));
            meterFace.DrawLine(Pens.White, new Point(363, 189), new Point(367, 185));
            meterFace.DrawLine(Pens.White, new Point(363, 268), new Point(367, 273));

            // This is the legend for the digital square
            meterFace.DrawString("Forward:", fnt2_7, Brushes.White, new Point(155, 56), CR_StringFormat);
            meterFace.DrawString("Reflected:", fnt2_7, Brushes.White, new Point(155, 146), CR_StringFormat);
            meterFace.DrawString("VSWR:", fnt2_7, Brushes.White, new Point(155, 236), CR_StringFormat);

            // This is the legend for the output power type
            DisplayPowerType();

        }

        /// <summary>
        /// Fills the strip below the white face (y 185 to 275) used by the needle and bar faces.
        /// The left side holds forward and reflected values; the right box holds VSWR.
        /// DisplayDigitalValues writes into these boxes.
        /// </summary>
        private void DrawDigitalMeterPanes()
        {
            SolidBrush aBrush = new SolidBrush(ColorTranslator.FromHtml("#5c7890"));
            // Uses the same background colour as the digital face and the value boxes repainted in
            // DisplayDigitalValues.
            meterFace.FillRectangle(aBrush, new Rectangle(4, 185, 453, 90));
            aBrush.Dispose();
            meterFace.DrawRectangle(Pens.White, new Rectangle(5, 187, 450, 86));
            meterFace.DrawLine(Pens.White, new Point(5, 231), new Point(335, 231));
            meterFace.DrawLine(Pens.White, new Point(335, 188), new Point(335, 272));

            meterFace.DrawString("Fwd Power", fnt2, Brushes.White, new Point(10, 198), TL_StringFormat);
            meterFace.DrawString("Refl Power", fnt2, Brushes.White, new Point(10, 242), TL_StringFormat);
            meterFace.DrawString("VSWR :", fnt2, Brushes.White, new Point(400, 195), TC_StringFormat);

            meterFace.DrawString(":", fnt2, Brushes.White, new Point(120, 198), TL_StringFormat);
            meterFace.DrawString(":", fnt2, Brushes.White, new Point(120, 244), TL_StringFormat);
        }

        /// <summary>
        /// Writes the five labels for the range of whichever quantity the needle shows (pwrIndex).
        /// It paints over the old labels first, so it can be called whenever a range changes.
        /// </summary>
        private void UpdateNeedleMeterScale()
        {
            int index = 0;
            // Each row holds three ranges of five labels, and a label is found at [meterPwrScales,
            // scale index * 5 + i / 25]. For example, row 1, index 2, i = 50 gives 2 + 10 = 12,
            // which is "500".
            string[,] legendText =
          {{ "0", "5", "10", "15","20",  "0","50","100","150","200",     "0", "500","1K", "1.5K","2K"},
        { "0", "2.5", "5", "7.5","10",  "0","25", "50","75","100",      "0", "250", "500", "750","1K"}};

            // Per-label shifts that move each text's top-left anchor so the text sits around its
            // tick.
            int[,] x_offset =
            {{2,8,13,12,9,     2,8,13,12,9,    2,10,10,13,10},
        { 2,8,13,12,9,     2,8,13,12,9,    2,10,10,13,10}};
            int[,] y_offset =
            {{9,8,7,9,12,      9,8,7,9,12,     9,8,8,9,10},
        { 9,8,7,9,12,      9,8,7,9,12,     9,8,8,9,10}};

            // Walks the same 5-unit steps as DrawNeedleMeter. It clears the label band on each
            // step and draws a label every 25 units.
            for (int i = 0; i < 101; i += 5)
            {
                int angle = i + 40;
                int linelen = 20;
                float cosa = (float)Math.Cos((angle - 180) * 0.0174532925);
                float sine = (float)Math.Sin((angle - 180) * 0.0174532925);
                // Label anchor at radius 270. The white band cleared below runs from radius 261 to
                // 282.
                short x1 = (short)(cosa * (mtr_radius + linelen + 10) + mtr_orig_x);
                short y1 = (short)(sine * (mtr_radius + linelen + 10) + mtr_orig_y);
                short x2 = (short)(cosa * (mtr_radius + linelen + 22) + mtr_orig_x);
                short y2 = (short)(sine * (mtr_radius + linelen + 22) + mtr_orig_y);
                short x3 = (short)(cosa * (mtr_radius + linelen + 1) + mtr_orig_x);
                short y3 = (short)(sine * (mtr_radius + linelen + 1) + mtr_orig_y);

                float cosb = (float)Math.Cos((angle + 5 - 180) * 0.0174532925);
                float sinb = (float)Math.Sin((angle + 5 - 180) * 0.0174532925);
                short x4 = (short)(cosb * (mtr_radius + linelen + 22) + mtr_orig_x);
                short y4 = (short)(sinb * (mtr_radius + linelen + 22) + mtr_orig_y);
                short x5 = (short)(cosb * (mtr_radius + linelen + 1) + mtr_orig_x);
                short y5 = (short)(sinb * (mtr_radius + linelen + 1) + mtr_orig_y);

                // Two white triangles per step erase the old label band, in the same way the cyan
                // band is built.
                if (i < 100)
                {
                    Point point6 = new Point(x2, y2);
                    Point point7 = new Point(x3, y3);
                    Point point8 = new Point(x4, y4);
                    Point point9 = new Point(x5, y5);
                    Point[] curvePoints1 = {
                        point6,
                        point7,
                        point8,
                     };
                    Point[] curvePoints2 = {
                        point7,
                        point8,
                        point9,
                     };
                    meterFace.FillPolygon(Brushes.White, curvePoints1);
                    meterFace.FillPolygon(Brushes.White, curvePoints2);
                }

                // Covers the spot where the rightmost label is drawn, near (430, 100) for i = 100,
                // which the curved band may not fully cover.
                meterFace.FillRectangle(Brushes.White, new Rectangle(430, 100, 25, 18));

                // Only multiples of 25 carry labels, so i / 25 runs from 0 to 4 within the
                // selected range.
                if ((i % 25) == 0)
                {
                    if (pwrIndex == 0)
                    {
                        index = (i / 25) + (scaleIndexF * 5);
                    }
                    else
                    {
                        index = (i / 25) + (scaleIndexR * 5);
                    }
                    meterFace.DrawString(legendText[meterPwrScales, index], fnt1, Brushes.Black, new Point(x1 - x_offset[meterPwrScales, index], y1 - y_offset[meterPwrScales, index]), TL_StringFormat);
                }
            } 
        }

        /// <summary>
        /// Writes five labels above each bar for that bar's own range. Both rows are repainted
        /// whenever either index or meterPwrScales changes.
        /// </summary>
        private void UpdateBarMeterScale()
        {
            string[,] legendText =
        {{ "0", "5", "10", "15","20",  "0","50","100","150","200", "0", "500","1K", "1.5K","2K"},
        { "0", "2.5", "5", "7.5","10",  "0","25", "50","75","100",  "0", "250", "500", "750","1K"}};
       
            // Clears the label strips just above each bar, where the bottom-anchored labels are
            // drawn.
            meterFace.FillRectangle(Brushes.White, new Rectangle(25, 14, 430, 15));
            meterFace.FillRectangle(Brushes.White, new Rectangle(25, 106, 430, 15));

            // Labels every 100 px from x = 32 sit on bar lengths 0, 100, 200, 300 and 400 px,
            // which are 0, 25, 50, 75 and 100 units.
            for (int i = 0; i < 5; i++)
            {
                int index = i + (scaleIndexF * 5);
                meterFace.DrawString(legendText[meterPwrScales, index], fnt1, Brushes.Black, new Point(32 + (i * 100), 30), BC_StringFormat);
                index = i + (scaleIndexR * 5);
                meterFace.DrawString(legendText[meterPwrScales, index], fnt1, Brushes.Black, new Point(32 + (i * 100), 120), BC_StringFormat);
            }
        }

        /// <summary>
        /// Writes the range caption under the "Forward:" and "Reflected:" captions of the digital
        /// face.
        /// </summary>
        private void UpdateDigiMeterScale()
        {

            string[,] legendText =
                {{"0w - 20w", "0w - 200w", "0w - 2kW" },
                    {"0w - 10w", "0w - 100w", "0w - 1kW" }};

            SolidBrush aBrush = new SolidBrush(ColorTranslator.FromHtml("#5c7890"));
            // Paints the caption areas with the face background so a shorter new caption leaves no
            // old text behind.
            meterFace.FillRectangle(aBrush, new Rectangle(60, 73, 96, 16));
            meterFace.FillRectangle(aBrush, new Rectangle(60, 163, 96, 16));

            // Bottom-right anchored at x = 155, just left of the row divider at x = 160.
            meterFace.DrawString(legendText[meterPwrScales, scaleIndexF], fnt2, Brushes.White, new Point(155, 93), BR_StringFormat);
            meterFace.DrawString(legendText[meterPwrScales, scaleIndexR], fnt2, Brushes.White, new Point(155, 183), BR_StringFormat);
        }

        /// <summary>
        /// Moves the needle one unit at a time from old_analog to value, erasing each previous
        /// needle in white and drawing the new one in red. Only the final position reaches bmpLast,
        /// because ReadPower copies the frame once per line.
        /// </summary>
        private void plotNeedle(int value, bool immediate)
        {
            // Clamps to -10 to 105 units, so readings off either end of the scale park the needle
            // just beyond the arc.
            if (value < -10)
            {
                value = -10;
            }

            if (value > 105)
            {
                value = 105;
            }

            // When value already equals old_analog, immediate forces one pass. The else branch
            // steps one unit down, and the loop then steps back up, redrawing the needle in place
            // over a freshly drawn face.
            while (value != old_analog | immediate)
            {
                immediate = false;
                // Angle of the needle being erased. Here +40 is used without the -180 shift, and x
                // and y are subtracted from the pivot below, which gives the same direction as the
                // scale arc.
                double cosa = Math.Cos((old_analog + 40) * 0.0174532925);
                double sine = Math.Sin((old_analog + 40) * 0.0174532925);
                double tana = Math.Tan((old_analog + 40) * 0.0174532925);

                if (old_analog < value)
                {
                    old_analog += 1;
                }
                else
                {
                    old_analog -= 1;
                }

                double cosb = Math.Cos((old_analog + 40) * 0.0174532925);
                double sinb = Math.Sin((old_analog + 40) * 0.0174532925);
                double tanb = Math.Tan((old_analog + 40) * 0.0174532925);

                // Horizontal offset where the needle line crosses y = pivot - 105, so the needle
                // starts at the bottom edge of the face on the line through the pivot. At unit 50
                // (90 degrees) the tangent is very large and the offset is about 0.
                int xoffa = (int)(needleStartOffset / tana);
                int xoffb = (int)(needleStartOffset / tanb);

                // Needle tip sits 2 px inside the scale radius. For example, unit 0 gives a tip of
                // about (51, 132).
                int x1a = (int)(cosa * (mtr_radius - 2));
                int y1a = (int)(sine * (mtr_radius - 2));
                int x1b = (int)(cosb * (mtr_radius - 2));
                int y1b = (int)(sinb * (mtr_radius - 2));

                meterFace.DrawLine(Pens.White, new Point(mtr_orig_x - xoffa - 1, mtr_orig_y - needleStartOffset), new Point(mtr_orig_x - x1a - 1, mtr_orig_y - y1a));
                meterFace.DrawLine(Pens.White, new Point(mtr_orig_x - xoffa, mtr_orig_y - needleStartOffset), new Point(mtr_orig_x - x1a, mtr_orig_y - y1a));
                meterFace.DrawLine(Pens.White, new Point(mtr_orig_x - xoffa + 1, mtr_orig_y - needleStartOffset), new Point(mtr_orig_x - x1a + 1, mtr_orig_y - y1a));


                // The title is redrawn after each erase, because the white erase lines can cut
                // through it.
                meterFace.FillRectangle(Brushes.White, new Rectangle(135, 80, 210, 40));
                meterFace.DrawString(meterText[pwrIndex], fnt2, Brushes.Black, new Point(240, 85), TC_StringFormat);

                meterFace.DrawLine(Pens.Red, new Point(mtr_orig_x - xoffb - 1, mtr_orig_y - needleStartOffset), new Point(mtr_orig_x - x1b - 1, mtr_orig_y - y1b));
                meterFace.DrawLine(Pens.Red, new Point(mtr_orig_x - xoffb, mtr_orig_y - needleStartOffset), new Point(mtr_orig_x - x1b, mtr_orig_y - y1b));
                meterFace.DrawLine(Pens.Red, new Point(mtr_orig_x - xoffb + 1, mtr_orig_y - needleStartOffset), new Point(mtr_orig_x - x1b + 1, mtr_orig_y - y1b));
            }

        }

        /// <summary>
        /// Draws both bars at 4 px per unit, up to 400 px. Each bar is drawn green, or red when its
        /// reading exceeds the scale.
        /// </summary>
        private void PlotBars(int fwdValue, int reflValue)
        {
            // For example, 60 units gives 240 px, and 120 units would be 480 px, which is clipped
            // to 400 px and turns the bar red.
            int fwdBarLen = fwdValue * 4;
            int reflBarLen = reflValue * 4;

            SolidBrush fwdBarBrush = new SolidBrush(Color.LawnGreen);
            SolidBrush reflBarBrush = new SolidBrush(Color.LawnGreen);

            if (fwdBarLen > 400)
            {
                fwdBarLen = 400;
                fwdBarBrush.Color = Color.Red;
            }
            if (reflBarLen > 400)
            {
                reflBarLen = 400;
                reflBarBrush.Color = Color.Red;
            }

            // A shorter bar leaves old green to the right. That area is repainted grey and its
            // dividers redrawn. For example, old 300 and new 130 repaint x 162 to 332, and
            // dividers resume at index 130 / 20 + 1 = 7 (x = 172).
            if (fwdBarLen < oldFwdBarLen)
            {
                meterFace.FillRectangle(Brushes.DarkGray, new Rectangle(32 + fwdBarLen, 33, (oldFwdBarLen - fwdBarLen), 25));
                for (int i = (fwdBarLen / 20) + 1; i < 20; i++)
                {
                    meterFace.DrawLine(Pens.White, new Point(32 + (i * 20), 33), new Point(32 + (i * 20), 58));
                }
            }
            if (reflBarLen < oldReflBarLen)
            {
                meterFace.FillRectangle(Brushes.DarkGray, new Rectangle(32 + reflBarLen, 123, (oldReflBarLen - reflBarLen), 25));
                for (int i = (reflBarLen / 20) + 1; i < 20; i++)
                {
                    meterFace.DrawLine(Pens.White, new Point(32 + (i * 20), 123), new Point(32 + (i * 20), 148));
                }
            }

            // Saved before drawing, so the next call knows how much to erase.
            oldFwdBarLen = fwdBarLen;
            oldReflBarLen = reflBarLen;

            // The bar is drawn solid over the dividers it covers. Only the grey part keeps visible
            // segment lines.
            meterFace.FillRectangle(fwdBarBrush, new Rectangle(32, 33, fwdBarLen, 25));
            meterFace.FillRectangle(reflBarBrush, new Rectangle(32, 123, reflBarLen, 25));
            fwdBarBrush.Dispose();
            reflBarBrush.Dispose();
        }

        /// <summary>
        /// Fills the digital panes under the needle and bar faces with forward and reflected watts
        /// and the VSWR computed from them.
        /// </summary>
        private void DisplayDigitalValues(float fwdValue, float reflValue)
        {
            float vswr = 1;

            // Decimal places follow each quantity's own range, through digitalPrecision.
            string strFwdPower = fwdValue.ToString(digitalPrecision[scaleIndexF]);

            string strReflPower = reflValue.ToString(digitalPrecision[scaleIndexR]);

            // VSWR is computed only when there is more than 0.5 W forward, reflected is below
            // forward, and both are under 9999.9.
            if ((fwdValue) > 0.5 && (reflValue) >= 0 &&
                 (reflValue) < (fwdValue) &&
                 (fwdValue) < 9999.9 && (reflValue) < 9999.9)
            {
                // Reflection coefficient from the power ratio. For example, 100 W forward and 4 W
                // reflected give sqrt(0.04) = 0.2, and (1.2) / (0.8) = 1.5, shown as "1.5:1".
                double Kw = Math.Sqrt(reflValue / fwdValue);
                vswr = (float)((1 + Kw) / (1 - Kw));
            }
            else if ((reflValue) == 0.0 || (fwdValue) <= 0.5)
            {
                // With no reflected power, or too little forward power to compute from, 1:1 is
                // shown.
                vswr = 1.0F;
            }
            else
            {
                // Remaining cases (reflected at or above forward, or values out of range) are
                // marked with 0, which is shown as "N/A".
                vswr = 0.0F;
            }

            string strVSWR;
            // Values above 9.9 are shown as ">10:1" rather than with one decimal.
            if (vswr > 9.9F)
                strVSWR = ">10:1";
            else if (vswr == 0)
                strVSWR = "N/A";
            else
                strVSWR = vswr.ToString("F1") + ":1";


            // Each value box is repainted with the pane background before new text is drawn, so
            // shorter values do not leave digits behind.
            SolidBrush BoxColor = new SolidBrush(ColorTranslator.FromHtml("#5c7890"));
            meterFace.FillRectangle(BoxColor, new Rectangle(169, 188, 165, 43));
            // Readings above 9999 W are replaced by an "Over Range" warning in a smaller orange
            // font.
            if (fwdValue > 9999)
            {
                meterFace.DrawString("Over Range", fnt2_5, Brushes.OrangeRed, new Point(320, 200), TR_StringFormat);
            }
            else
            {
                meterFace.DrawString(strFwdPower, fnt3, Brushes.White, new Point(320, 188), TR_StringFormat);
            }


            meterFace.FillRectangle(BoxColor, new Rectangle(169, 232, 165, 41));
            if (reflValue > 9999)
            {
                meterFace.DrawString("Over Range", fnt2_5, Brushes.OrangeRed, new Point(320, 244), TR_StringFormat);
            }
            else
            {
                meterFace.DrawString(strReflPower, fnt3, Brushes.White, new Point(320, 232), TR_StringFormat);
            }


            // The VSWR box is centre-aligned, at the centre of the right-hand pane below its "VSWR
            // :" caption.
            meterFace.FillRectangle(BoxColor, new Rectangle(336, 224, 119, 48));
            meterFace.DrawString(strVSWR, fnt3, Brushes.White, new Point(398, 248), CC_StringFormat);
            BoxColor.Dispose();


         }

        /// <summary>
        /// Same VSWR rules as DisplayDigitalValues, drawn in the 60 pt font into the three white
        /// windows of the digital face.
        /// </summary>
        private void DisplayDigiFaceValues(float fwdValue, float reflValue)
        {
            float vswr = 1;

            string strFwdPower = fwdValue.ToString(digitalPrecision[scaleIndexF]);

            string strReflPower = reflValue.ToString(digitalPrecision[scaleIndexR]);

            // For example, 50 W forward and 50 W reflected fail the reflected < forward test, and
            // the result is "N/A".
            if ((fwdValue) > 0.5 && (reflValue) >= 0 &&
                 (reflValue) < (fwdValue) &&
                 (fwdValue) < 9999.9 && (reflValue) < 9999.9)
            {
                double Kw = Math.Sqrt(reflValue / fwdValue);
                vswr = (float)((1 + Kw) / (1 - Kw));
            }
            else if ((reflValue) == 0.0 || (fwdValue) <= 0.5)
            {
                vswr = 1.0F;
            }
            else
            {
                vswr = 0.0F;
            }

            string strVSWR;
            if (vswr > 9.9F)
                strVSWR = ">10:1";
            else if (vswr == 0)
                strVSWR = "N/A";
            else
                strVSWR = vswr.ToString("F1") + ":1";

            // Each window is cleared to white before its text is centred in it.
            meterFace.FillRectangle(Brushes.White, new Rectangle(166, 10, 286, 78));
            if (fwdValue > 9999)
            {
                meterFace.DrawString("Over Range", fnt3, Brushes.Red, new Point(310, 56), CC_StringFormat);
            }
            else
            {
                meterFace.DrawString(strFwdPower, fnt4, Brushes.Black, new Point(310, 56), CC_StringFormat);
            }

            meterFace.FillRectangle(Brushes.White, new Rectangle(166, 100, 286, 78));
            if (reflValue > 9999)
            {
                meterFace.DrawString("Over Range", fnt3, Brushes.Red, new Point(310, 146), CC_StringFormat);
            }
            else
            {
                meterFace.DrawString(strReflPower, fnt4, Brushes.Black, new Point(310, 146), CC_StringFormat);
            }


            meterFace.FillRectangle(Brushes.White, new Rectangle(166, 190, 197, 78));
            meterFace.DrawString(strVSWR, fnt4, Brushes.Black, new Point(270, 236), CC_StringFormat);


        }


            /// <summary>
            /// Draws the "normal" or "peak hold" legend in a box whose position depends on the
            /// face. mouseClick uses the same position for its toggle hit area.
            /// </summary>
            private void DisplayPowerType()
        {
            int XPosition;
            int YPosition;
            SolidBrush fillBrush;
            Brush textBrush;


            Color labelBackgroundColor = ColorTranslator.FromHtml("#5c7890");

            // Needle and bar faces put it at the lower right of the white face (x 390 to 454, y
            // 164 to 181). The digital face puts it in the cell beside the VSWR window.
            if (meterType <= 1)
            {
                XPosition = 455;
                YPosition = 165;
                fillBrush = new SolidBrush(Color.White);
                textBrush = new SolidBrush(Color.Black);

            }
            else
            {
                XPosition = 445;
                YPosition = 250;
                fillBrush = new SolidBrush(labelBackgroundColor);
                textBrush = new SolidBrush(Color.White);
            }

            // The box is cleared first, so switching from "peak hold" to the shorter "normal"
            // leaves no letters behind.
            meterFace.FillRectangle(fillBrush, new Rectangle(XPosition - 65, YPosition - 1, 64, 18));
            if (pwrTypeIndex == 0)
            {
                meterFace.DrawString("normal", fnt1, textBrush, new Point(XPosition, YPosition), TR_StringFormat);
            }
            else
            {
                meterFace.DrawString("peak hold", fnt1, textBrush, new Point(XPosition, YPosition), TR_StringFormat);
            }
            fillBrush.Dispose();
            textBrush.Dispose();

        }



        /// <summary>
        /// Closes any open port and reopens it under the name from the settings. It is called at
        /// start, after a port name change, and after a read error when Retry is chosen.
        /// </summary>
        public void InitalComPortOpening()
        { 
            string comPort = Settings.Default["strComPort"].ToString();
            if (com.IsOpen)
            {
                com.Close();
            }
            // Line settings: 115200 baud, 8 data bits, no parity, 1 stop bit, XON/XOFF flow
            // control, ASCII text.
            com.PortName = comPort;
            com.BaudRate = 115200;
            com.Handshake = Handshake.XOnXOff;
            com.Parity = Parity.None;
            com.DataBits = 8;
            com.StopBits = StopBits.One;
            com.ReadBufferSize = 1024;
            com.WriteBufferSize = 1024;
            // A 2 s read timeout makes ReadLine throw when no full line arrives in time, which
            // sends ReadPower to its error dialog.
            com.ReadTimeout = 2000;
            com.WriteTimeout = 2000;
            com.Encoding = Encoding.ASCII;

            try
            {
                if (!com.IsOpen)
                {
                    com.Open();
                }
            }
            catch (Exception ex)
            {
                // An open failure leaves the port closed. The dialog appears once, until
                // reloadSettings sees a new port name.
                if (ShowComPortError)
                {
                    DisplayError("Serial Port Fatal Exception -> " + ex.Message + "  Please choose a different ComPort.", false);
                    ShowComPortError = false;
                }
            }

            if (com.IsOpen)
            {
                // Clears bytes buffered before opening; as the device may be mid-line, the first
                // line read after it is dropped so parsing starts on a whole line.
                com.DiscardInBuffer();
                SkipFirstLine = true;
                // DTR is raised only after a successful open.
                com.DtrEnable = true;
            }
        }

        /// <summary>
        /// Shows the ErrorBox modally next to this form and returns the box's retry flag. The Retry
        /// button is hidden and disabled unless AllowRetry is set.
        /// </summary>
        private bool DisplayError(string msg, bool AllowRetry)
        {
            ErrorBox errorForm = new ErrorBox();

            // Placed at a fixed offset from this form's top-left corner.
            Point formPosition = this.Location;
            formPosition.X += 160;
            formPosition.Y += 20;
            errorForm.Location = formPosition;

            errorForm.ErrorMessage = msg;

            // The Retry button is found by its control name.
            foreach (Control control in errorForm.Controls)
            {
                if (control.Name == "btn_Retry")
                {
                    control.Visible = AllowRetry;
                    control.Enabled = AllowRetry;
                }
            }

            // When ReadPower calls this, the dialog blocks the worker thread, and so all further
            // reads, until it closes.
            errorForm.ShowDialog();

            return errorForm.retry;
        }

        /// <summary>
        /// Worker loop: waits 500 ms after start, then calls ReadPower repeatedly for the life of
        /// the process.
        /// </summary>
        private void PowerReadThread()
        {

            Thread.Sleep(500);
            while (true)
            {
                // Each pass reads and handles exactly one device line.
                lock (_ReadPwrLock)
                {
                    ReadPower();
                }
            }
        }

        /// <summary>
        /// Reads one line, updates state and face from its fixed columns, publishes the frame to
        /// bmpLast, then waits out the rest of a 10 ms frame.
        /// </summary>
        private void ReadPower()
        {
            // DelayTime works out to 10 ms, the minimum time per pass.
            double FrameTime = 1000.0;
            double DelayTime = (1000.0 * 10.0) / FrameTime;
            string DataString = "";


            // Started before ReadLine, so time spent waiting for the line counts toward the 10 ms.
            Stopwatch timer = Stopwatch.StartNew();


            try
            {
                // If the port is closed or no line arrives within the timeout, ReadLine throws and
                // the catch below shows the error dialog.
                DataString = com.ReadLine();
            }
            catch (Exception ex)
            {
                // Retry reopens the port. Either way this pass ends with no drawing, and the loop
                // calls ReadPower again.
                if (DisplayError("Serial Port Fatal Exception -> " + ex.Message, true))
                {
                    InitalComPortOpening();
                }
                return;
            }

            // Drops the first line after an open, which may have started before the buffer was
            // cleared.
            if (SkipFirstLine)
            {
                SkipFirstLine = false;
                return;
            }

            // Every line must hold at least 45 characters, with digits at the positions parsed
            // below. Forward power is built from characters 2 to 5 and character 7, in tenths of a
            // watt; character 6 is skipped. For example, "0123" and "4" give 1234 / 10 = 123.4 W.
            fwdPwr = float.Parse(DataString.Substring(2, 4) + DataString.Substring(7, 1)) / 10;
            // Reflected power uses the same layout at characters 10 to 13 and 15.
            reflPwr = float.Parse(DataString.Substring(10, 4) + DataString.Substring(15, 1)) / 10;

            // Character 18 holds the device's face type. With face sync on, it replaces the local
            // face and is stored in the setting, so timer1_Tick sees no difference.
            if (int.Parse(DataString.Substring(18, 1)) != meterType && (bool)Settings.Default["doFaceSync"])
            {
                meterType = int.Parse(DataString.Substring(18, 1));
                Settings.Default["meterType"] = meterType;
                newMeterFace = true;
            }
            
            // Full redraw of the face and its scale, set by a face change here or by every timer
            // tick.
            if (newMeterFace)
            {
                if (meterType == 0)
                {
                    DrawNeedleMeter();
                    UpdateNeedleMeterScale();
                    DrawDigitalMeterPanes();
                }
                else if (meterType == 1)
                {
                    DrawBarMeter();
                    UpdateBarMeterScale();
                    DrawDigitalMeterPanes();
                }
                else
                {
                    DrawDigiMeter();
                    UpdateDigiMeterScale();
                }
                newMeterFace = false;
            }

            // Character 21 is the forward range index and character 24 the reflected one; each
            // must be 0 to 2. A change redraws the scale labels of the current face.
            if (int.Parse(DataString.Substring(21, 1)) != scaleIndexF)
            {
                scaleIndexF = int.Parse(DataString.Substring(21, 1));
                if (meterType == 0)
                {
                    UpdateNeedleMeterScale();
                }
                else if (meterType == 1)
                {
                    UpdateBarMeterScale();
                }
                else
                {
                    UpdateDigiMeterScale();
                }
            }

            if (int.Parse(DataString.Substring(24, 1)) != scaleIndexR)
            {
                scaleIndexR = int.Parse(DataString.Substring(24, 1));
                if (meterType == 0)
                {
                    UpdateNeedleMeterScale();
                }
                else if (meterType == 1)
                {
                    UpdateBarMeterScale();
                }
                else
                {
                    UpdateDigiMeterScale();
                }

            }
            // Character 27 selects which quantity the needle shows. On the needle face, the title
            // and the labels are redrawn for the newly selected range.
            if (int.Parse(DataString.Substring(27, 1)) != pwrIndex)
            {
                pwrIndex = int.Parse(DataString.Substring(27, 1));
                if (meterType == 0)
                {
                    meterFace.FillRectangle(Brushes.White, new Rectangle(135, 80, 210, 40));
                    meterFace.DrawString(meterText[pwrIndex], fnt2, Brushes.Black, new Point(240, 85), TC_StringFormat);
                    UpdateNeedleMeterScale();
                }
            }

            // Character 30 selects the normal or peak hold legend.
            if (int.Parse(DataString.Substring(30, 1)) != pwrTypeIndex)
            {
                pwrTypeIndex = int.Parse(DataString.Substring(30, 1));

               DisplayPowerType();
            }

            // Characters 33, 36 to 37, and 40 to 41 carry device settings. Each goes into both the
            // field and the setting, so the timer does not send it back.
            if (int.Parse(DataString.Substring(33, 1)) != peakHoldType)
            {
                peakHoldType = int.Parse(DataString.Substring(33, 1));
                Settings.Default["peakHoldType"] = peakHoldType;
            }

            if (int.Parse(DataString.Substring(36, 2)) != peakHoldTime)
            {
                peakHoldTime = int.Parse(DataString.Substring(36, 2));
                Settings.Default["peakHoldTime"] = peakHoldTime;
            }

            if (int.Parse(DataString.Substring(40, 2)) != ssTimeout)
            {
                ssTimeout = int.Parse(DataString.Substring(40, 2));
                Settings.Default["ssTimeout"] = ssTimeout;
            }

            // Character 44 selects the label row (0 or 1) and the divider row. A change redraws
            // the current scale.
            if (int.Parse(DataString.Substring(44, 1)) != meterPwrScales)
            {
                meterPwrScales = int.Parse(DataString.Substring(44, 1));
                Settings.Default["meterPwrScales"] = meterPwrScales;

                if (meterType == 0)
                {
                    UpdateNeedleMeterScale();
                }
                else if (meterType == 1)
                {
                    UpdateBarMeterScale();
                }
                else
                {
                    UpdateDigiMeterScale();
                }


            }

            // The needle shows one quantity, chosen by pwrIndex, and is scaled by that quantity's
            // own range divisor.
            if (meterType == 0)
            {
                if (pwrIndex == 1)
                {
                    plotNeedle((int)(reflPwr / pwrDivider[meterPwrScales, scaleIndexR]), true);
                }
                else
                {
                    plotNeedle((int)(fwdPwr / pwrDivider[meterPwrScales, scaleIndexF]), true);
                }
            }
            else if (meterType == 1)
            {
                // Each bar is scaled by its own range. For example, 150 W on row 0, index 1 is 150
                // / 2.0 = 75 units, which is 300 px.
                PlotBars((int)(fwdPwr /pwrDivider[meterPwrScales, scaleIndexF]), (int)(reflPwr / pwrDivider[meterPwrScales, scaleIndexR]));
            }
            else
            {
                 // The digital face has no needle or bars, only the large numeric readouts.
                 DisplayDigiFaceValues(fwdPwr, reflPwr);
            }

           
            // Writes any settings changed in this pass to storage on every line read.
            Settings.Default.Save();

            // Only the needle and bar faces have the lower digital panes.
            if (meterType <= 1)
            {
                DisplayDigitalValues(fwdPwr, reflPwr);
            }

            // Swapped under the same lock as timer1_Tick's copy, so the UI never clones a disposed
            // bitmap.
            lock (_BmpLastLock)
            {
                bmpLast.Dispose();
                bmpLast = (Bitmap)bmpLive.Clone();
            }

            // Sleeps only for the part of 10 ms not already used. A pass that took 10 ms or more
            // starts the next read at once.
            double PauseTime = DelayTime - timer.ElapsedMilliseconds;

            if (PauseTime > 0)
            {
                Thread.Sleep((int)(PauseTime));
            }
            // Restarted, but the next call creates its own stopwatch, so pacing is measured per
            // call.
            timer.Restart();
        }

        /// <summary>
        /// Maps click positions on the picture box to device commands. Hit areas follow the same
        /// coordinates the faces are drawn with.
        /// </summary>
        private void mouseClick(object sender, MouseEventArgs e)
        {
            int XPosition;
            int YPosition;

            string inputFlag;

            // Each click only writes to the device, which a port that failed to open cannot take.
            if (!com.IsOpen)
            {
                return;
            }

            // Same legend positions as DisplayPowerType, so the toggle area matches the drawn box.
            if (meterType <= 1)
            {
                XPosition = 455;
                YPosition = 165;

            }
            else
            {
                XPosition = 445;
                YPosition = 250;
            }

            // Clicking the legend sends "PT1" while it shows normal and "PT0" otherwise.
            if ((e.X > XPosition - 65 && e.X < XPosition + 2) &&
                (e.Y > YPosition - 1 && e.Y < YPosition + 18))
            {
                if (pwrTypeIndex == 0)
                {
                    inputFlag = "1";
                }
                else
                {
                    inputFlag = "0";
                }
                com.WriteLine("PT" + inputFlag);
            }

            // Each range index cycles 0 to 1 to 2 and back to 0. For example, scaleIndexF = 2
            // sends "SF0". The local index changes only when a later device line reports it.
            if ((e.X > 29 && e.X < 435) && (e.Y > 30 && e.Y < 60) && (meterType == 1)) // forword bar clicked to cycle scaling index
            {
                if (scaleIndexF == 2)
                {
                    inputFlag = "0";
                }
                else
                {
                    inputFlag = (scaleIndexF + 1).ToString();
                }
                com.WriteLine("SF" + inputFlag);
            }

            if ((e.X > 29 && e.X < 435) && (e.Y > 120 && e.Y < 150) && (meterType == 1)) // reflected bar clicked to cycle scaling index
            {
                if (scaleIndexR == 2)
                {
                    inputFlag = "0";
                }
                else
                {
                    inputFlag = (scaleIndexR + 1).ToString();
                }
                com.WriteLine("SR" + inputFlag);
            }

            // On the digital face, clicks in the forward row (y 4 to 94) and the reflected row (y
            // 94 to 184) cycle those ranges.
            if ((e.X > 4 && e.X < 467) && (e.Y > 4 && e.Y < 94) && (meterType == 2)) // forword display clicked to cycle scaling index
            {
                if (scaleIndexF == 2)
                {
                    inputFlag = "0";
                }
                else
                {
                    inputFlag = (scaleIndexF + 1).ToString();
                }
                com.WriteLine("SF" + inputFlag);
            }

            if ((e.X > 4 && e.X < 467) && (e.Y > 94 && e.Y < 184) && (meterType == 2)) // reflected display clicked to cycle scaling index
            {
                if (scaleIndexR == 2)
                {
                    inputFlag = "0";
                }
                else
                {
                    inputFlag = (scaleIndexR + 1).ToString();
                }
                com.WriteLine("SR" + inputFlag);
            }

            // On the needle face, clicking the forward pane while reflected is shown sends "PI0".
            // Clicking the reflected pane while forward is shown sends "PI1".
            if ((e.X > 4 && e.X < 335) && (e.Y > 187 && e.Y < 232) && (pwrIndex == 1) &&(meterType == 0))
            {
                com.WriteLine("PI0");
            }

            if ((e.X > 4 && e.X < 335) && (e.Y > 232 && e.Y < 274) && (pwrIndex == 0) && (meterType == 0))
            {
                com.WriteLine("PI1");
            }

            // Clicks on the white face cycle the range of whichever quantity the needle shows.
            // Only the needle face acts on these clicks.
            if ((e.X > 4 && e.X < 450) && (e.Y > 4 && e.Y < 180))  // pwr scale set takes up to 3 clicks to move the needle scaling index.
            {
                // The power-type legend sits inside this area; its clicks are left to the toggle
                // handled above.
                if ((e.X > 380 && e.X < 452) && (e.Y > 165 && e.Y < 183))
                {
                    // do nothing
                }
                else
                {
                    if (meterType == 0)
                    {
                        if (pwrIndex == 0)
                        {
                            if (scaleIndexF == 2)
                            {
                                inputFlag = "0";
                            }
                            else
                            {
                                inputFlag = (scaleIndexF + 1).ToString();
                            }

                            com.WriteLine("SF" + inputFlag);
                        }
                        else
                        {
                            if (scaleIndexR == 2)
                            {
                                inputFlag = "0";
                            }
                            else
                            {
                                inputFlag = (scaleIndexR + 1).ToString();
                            }


                            com.WriteLine("SR" + inputFlag);
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Opens the settings dialog modally, offset from this form, then applies any port change.
        /// </summary>
        private void mnuSettings_Click(object sender, EventArgs e)
        {

            formSettings childForm = new formSettings();

            Point formPosition = this.Location;
            formPosition.X += 20;
            formPosition.Y -= 20;
            childForm.Location = formPosition;

            // The dialog presumably writes Settings.Default. The timer and reloadSettings then
            // pick up the changed values.
            childForm.ShowDialog();
            // Mono raises no Activated when a dialog closes, so the new settings are applied here.
            reloadSettings(sender, e);

        }

        /// <summary>
        /// Shows the about box without blocking this form.
        /// </summary>
        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            AboutBox1 childForm = new AboutBox1();

            Point formPosition = this.Location;
            formPosition.X += 20;
            formPosition.Y -= 20;
            childForm.Location = formPosition;


            childForm.Show();
        }

        /// <summary>
        /// Runs whenever the form is activated and after the settings dialog closes, and reopens
        /// the port only if its name changed.
        /// </summary>
        private void reloadSettings(object sender, EventArgs e)
        {
            string comPort = Settings.Default["strComPort"].ToString();

            // CurrentComPort is updated even when the open fails, so the same bad name is not
            // retried on each activation. ShowComPortError is reset so a failure on the new name
            // is reported.
            if (comPort != CurrentComPort) { 
                ShowComPortError = true;
                InitalComPortOpening();
                CurrentComPort = comPort;
            }
        }
    }
}
