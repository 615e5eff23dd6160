/*
 * Runs the SWRmeter form on the test's own thread against a Device pseudo-terminal that plays the
 * meter, then checks what the form paints, what it stores in Settings.Default and what it writes
 * back to the port. Start points the port setting at the device and shows the form. Pump runs the
 * message loop while it polls a condition, so the form's handlers and timers only run inside it.
 * Face, Shows and NeedleAt read the painted frame pixel by pixel. Click, Sent, Watch, UseDialog
 * and Choose act as a user would and collect the device traffic or dialog state that results.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using SWR_Power_Meter.Properties;

namespace SWR_Power_Meter.Tests
{
    public class MeterTests
    {
        /// <summary>
        /// Built from raw RGB values so that its ToArgb compares equal with a pixel read back from
        /// a bitmap.
        /// </summary>
        static readonly Color DarkGray = Color.FromArgb(169, 169, 169);
        /// <summary>
        /// Background of the panels behind values and legends, as the Shows checks expect it.
        /// </summary>
        static readonly Color Slate = ColorTranslator.FromHtml("#5c7890");

        // ---- helpers: the program as a user starts it, on a port the test drives ----

        static SWRmeter Start(Device device)
        {
            // The form opens the port named by this setting while it is being constructed, so the
            // setting has to be in place first.
            Settings.Default["strComPort"] = device.Port;
            SWRmeter form = new SWRmeter();
            // Show, not ShowDialog, keeps control here; the form reads and paints only while Pump
            // runs the message loop.
            form.Show();
            return form;
        }

        /// <summary>
        /// Processes pending messages and sleeps 10 ms between checks, so the default 4000 ms
        /// allows about 400 polls; it returns the condition's value, not whether time ran out.
        /// </summary>
        static bool Pump(Func<bool> until, int milliseconds = 4000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!until() && watch.ElapsedMilliseconds < milliseconds)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            // Checked once more after the loop, so a condition that turns true right at the
            // deadline still counts.
            return until();
        }

        static void Wait(int milliseconds)
        {
            // The condition is never met, so the loop always runs the full time while handlers and
            // timers keep working.
            Pump(() => false, milliseconds);
        }

        /// <summary>The frame the meter shows now.</summary>
        static Bitmap Face(SWRmeter form)
        {
            // Single throws unless the form holds exactly one PictureBox.
            PictureBox picture = form.Controls.OfType<PictureBox>().Single();
            // The image stays null until the first frame is drawn; this waits up to 4 s for one.
            Pump(() => picture.Image != null);
            // Clone copies the frame, so pixel reads are not affected when the form puts a new
            // image in place.
            return (Bitmap)picture.Image.Clone();
        }

        /// <summary>
        /// True when box holds exactly text drawn on back at the given point, size and alignment,
        /// as the meter paints its values and legends.
        /// </summary>
        static bool Shows(SWRmeter form, string text, float size, Rectangle box, Color back, Color fore,
            int x, int y, StringAlignment across, StringAlignment down)
        {
            // Draws the expected text into a blank bitmap of the same size and compares every
            // pixel of box with the frame; pixels outside box are ignored. The match has to be
            // exact down to antialiasing, so font, size, anchor point and alignment must be the
            // ones the form uses: "150" at 30 pt with Far and Near ends at x 320 with its top at y
            // 188.
            Bitmap face = Face(form);
            Bitmap expected = new Bitmap(face.Width, face.Height);
            using (Graphics g = Graphics.FromImage(expected))
            using (StringFormat format = new StringFormat { Alignment = across, LineAlignment = down })
            {
                // Only the box is filled, so anything the form draws around it plays no part in
                // the check.
                g.FillRectangle(new SolidBrush(back), box);
                g.DrawString(text, new Font("Arial", size), new SolidBrush(fore), new Point(x, y), format);
            }
            // The bounds are half-open: columns Left to Right-1 and rows Top to Bottom-1.
            for (int i = box.Left; i < box.Right; i++)
                for (int j = box.Top; j < box.Bottom; j++)
                    if (face.GetPixel(i, j).ToArgb() != expected.GetPixel(i, j).ToArgb())
                        return false;
            return true;
        }

        static bool Red(Color c)
        {
            // Loose bounds accept the blended edge pixels of an antialiased red line; pure red
            // 255,0,0 passes, while white and the slate background fail.
            return c.R > 200 && c.G < 80 && c.B < 80;
        }

        /// <summary>True when the needle's red line crosses the row y=140 where a deflection puts it.</summary>
        static bool NeedleAt(SWRmeter form, int deflection)
        {
            // The needle's angle from horizontal is deflection + 40 degrees about the centre (233,
            // 285) with length 238; startX is where that line crosses y 180, 105 above the centre.
            // For deflection 75 the angle is 115°, startX is about 281.96 and the tip is about
            // (333.58, 69.3); interpolating to y 140 gives 281.96 + 51.62 × 40 / 110.7, about
            // 300.6, so x is 300. Deflection 0 gives an x of about 60.
            double angle = (deflection + 40) * Math.PI / 180;
            double startX = 233 - 105 / Math.Tan(angle), tipX = 233 - Math.Cos(angle) * 238, tipY = 285 - Math.Sin(angle) * 238;
            int x = (int)(startX + (tipX - startX) * (180 - 140) / (180 - tipY));
            Bitmap face = Face(form);
            // A five-pixel window, x-2 to x+2, allows for the int truncation and for the width of
            // the drawn line.
            return Enumerable.Range(x - 2, 5).Any(i => Red(face.GetPixel(i, 140)));
        }

        static void Click(SWRmeter form, int x, int y)
        {
            PictureBox picture = form.Controls.OfType<PictureBox>().Single();
            // OnMouseClick is protected, so it is invoked through reflection; the form's click
            // handling runs as for a real click at (x, y) without moving the mouse.
            typeof(Control).GetMethod("OnMouseClick", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(picture, new object[] { new MouseEventArgs(MouseButtons.Left, 1, x, y, 0) });
        }

        /// <summary>What the program writes after a click, once it has arrived.</summary>
        static string Sent(Device device, Action act)
        {
            // Discards earlier traffic so that only output caused by act is returned.
            device.Take();
            act();
            string text = "";
            // Waits up to 1 s for the first bytes, adding each chunk that Take returns to text.
            Pump(() => (text += device.Take()).Length > 0, 1000);
            // A further 150 ms collects output that arrives in later reads.
            Wait(150);
            // CR is dropped and LF becomes a space before trimming, so "SF2\r\n" yields "SF2"; an
            // empty result means nothing arrived within both waits.
            return (text + device.Take()).Replace("\r", "").Replace("\n", " ").Trim();
        }

        // ---- the three faces ----

        public void NeedleFaceShowsChosenPowerOnItsScale()
        {
            Device device = new Device();
            SWRmeter form = Start(device);
            // Substring(20) skips the first 20 characters, "FW0150.0RF0004.0MT0S", so the form
            // first receives the tail of a line and has to cope with it before the full lines from
            // State arrive.
            device.Send(Device.Line(150, 4).Substring(20) + "\r\n"); // the port opened mid-line
            device.State = Device.Line(150, 4, mt: 0, sf: 1, sr: 1, pi: 0);

            // Deflection runs 0 to 100 across the chosen scale: 150 W of 200 W is 75, and 4 W of
            // 20 W below is 20.
            Assert.True(Pump(() => NeedleAt(form, 75)), "150 W on the 200 W scale puts the needle at 150");
            Assert.True(Shows(form, "150", 30, new Rectangle(169, 188, 165, 43), Slate, Color.White, 320, 188, StringAlignment.Far, StringAlignment.Near));
            Assert.True(Shows(form, "4", 30, new Rectangle(169, 232, 165, 41), Slate, Color.White, 320, 232, StringAlignment.Far, StringAlignment.Near));
            // With 150 W forward and 4 W reflected the reflection is √(4/150), about 0.163, so
            // VSWR is 1.163 / 0.837, about 1.39, shown as "1.4:1".
            Assert.True(Shows(form, "1.4:1", 30, new Rectangle(336, 224, 119, 48), Slate, Color.White, 398, 248, StringAlignment.Center, StringAlignment.Center));

            // pi 1 moves the needle to reflected power and sr 0 selects the 20 W scale; on this
            // scale the reflected value is expected with one decimal, "4.0", where sr 1 above gave
            // "4".
            device.State = Device.Line(150, 4, mt: 0, sf: 1, sr: 0, pi: 1);
            Assert.True(Pump(() => NeedleAt(form, 20)), "4 W on the 20 W scale puts the needle at 4");
            Assert.True(Shows(form, "Reflected Power (Watts)", 14, new Rectangle(160, 80, 185, 40), Color.White, Color.Black, 240, 85, StringAlignment.Center, StringAlignment.Near));
            Assert.True(Shows(form, "4.0", 30, new Rectangle(169, 232, 165, 41), Slate, Color.White, 320, 232, StringAlignment.Far, StringAlignment.Near));
        }

        public void BarFaceDrawsFourPixelsAUnitAndRedPastFullScale()
        {
            Device device = new Device();
            device.State = Device.Line(150, 250, mt: 1, sf: 1, sr: 1);
            SWRmeter form = Start(device);

            // The bar starts at x 32 and is 400 pixels long, four per percent of full scale: 150 W
            // of 200 W is 75 %, 300 pixels, so the last green pixel is at 32 + 299.
            Assert.True(Pump(() => Face(form).GetPixel(32 + 299, 45).ToArgb() == Color.LawnGreen.ToArgb()), "150 W of 200 W fills 300 pixels green");
            Bitmap face = Face(form);
            Assert.Equal(DarkGray.ToArgb(), face.GetPixel(32 + 305, 45).ToArgb());
            // Reflected 250 W is past its full scale, so the whole lower bar, up to 32 + 399, is
            // red and stops there.
            Assert.Equal(Color.Red.ToArgb(), face.GetPixel(32 + 399, 135).ToArgb());
            Assert.Equal(Color.White.ToArgb(), face.GetPixel(32 + 401, 135).ToArgb());
        }

        public void DigitalFaceShowsValuesLegendsAndOverRange()
        {
            Device device = new Device();
            device.State = Device.Line(150, 4, mt: 2, sf: 1, sr: 0);
            SWRmeter form = Start(device);
            Rectangle fwdBox = new Rectangle(166, 10, 286, 78), reflBox = new Rectangle(166, 100, 286, 78);
            Rectangle vswrBox = new Rectangle(166, 190, 197, 78);

            Assert.True(Pump(() => Shows(form, "150", 60, fwdBox, Color.White, Color.Black, 310, 56, StringAlignment.Center, StringAlignment.Center)));
            Assert.True(Shows(form, "4.0", 60, reflBox, Color.White, Color.Black, 310, 146, StringAlignment.Center, StringAlignment.Center));
            Assert.True(Shows(form, "1.4:1", 60, vswrBox, Color.White, Color.Black, 270, 236, StringAlignment.Center, StringAlignment.Center));
            // Legends name each scale: sf 1 is expected as "0w - 200w" and sr 0 as "0w - 20w".
            Assert.True(Shows(form, "0w - 200w", 14, new Rectangle(60, 73, 96, 16), Slate, Color.White, 155, 93, StringAlignment.Far, StringAlignment.Far));
            Assert.True(Shows(form, "0w - 20w", 14, new Rectangle(60, 163, 96, 16), Slate, Color.White, 155, 183, StringAlignment.Far, StringAlignment.Far));

            // 9999.9 is the largest value the FW and RF columns can hold.
            device.State = Device.Line(9999.9, 9999.9, mt: 2, sf: 1, sr: 0);
            Assert.True(Pump(() => Shows(form, "Over Range", 30, fwdBox, Color.White, Color.Red, 310, 56, StringAlignment.Center, StringAlignment.Center)));
            // Reflected equal to forward makes the reflection 1, and 1 - 1 in the VSWR denominator
            // leaves no value to show.
            Assert.True(Shows(form, "N/A", 60, vswrBox, Color.White, Color.Black, 270, 236, StringAlignment.Center, StringAlignment.Center), "reflected at forward has no VSWR");
        }

        // ---- the device's state ----

        public void DeviceStateIsAdopted()
        {
            Device device = new Device();
            device.State = Device.Line(150, 4, mt: 2, sf: 1, sr: 1);
            SWRmeter form = Start(device);
            // pt 0 is expected to show "normal" in the corner; pt 1 below shows "peak hold".
            Assert.True(Pump(() => Shows(form, "normal", 10, new Rectangle(380, 249, 64, 18), Slate, Color.White, 445, 250, StringAlignment.Far, StringAlignment.Near)));

            device.State = Device.Line(150, 4, mt: 2, sf: 2, sr: 0, pt: 1, hp: 3, ht: 7, ss: 30, ps: 1);
            // ps 1 is taken over both in the form's field and in the saved setting.
            Assert.True(Pump(() => form.meterPwrScales == 1 && (int)Settings.Default["meterPwrScales"] == 1));
            Assert.True(Pump(() => Shows(form, "0w - 1kW", 14, new Rectangle(60, 73, 96, 16), Slate, Color.White, 155, 93, StringAlignment.Far, StringAlignment.Far)));
            Assert.True(Shows(form, "0w - 10w", 14, new Rectangle(60, 163, 96, 16), Slate, Color.White, 155, 183, StringAlignment.Far, StringAlignment.Far));
            Assert.True(Shows(form, "peak hold", 10, new Rectangle(380, 249, 64, 18), Slate, Color.White, 445, 250, StringAlignment.Far, StringAlignment.Near));
            Assert.Equal(3, form.peakHoldType);
            Assert.Equal(7, form.peakHoldTime);
            Assert.Equal(30, form.ssTimeout);
            Assert.Equal(7, (int)Settings.Default["peakHoldTime"]);
            Assert.Equal(30, (int)Settings.Default["ssTimeout"]);
            Assert.Equal(3, (int)Settings.Default["peakHoldType"]);

            // Only mt changes; the face follows because face sync is on at this point.
            device.State = Device.Line(150, 4, mt: 1);
            Assert.True(Pump(() => form.meterType == 1 && (int)Settings.Default["meterType"] == 1), "face sync takes the device's face");
            Assert.True(Pump(() => Face(form).GetPixel(32 + 299, 45).ToArgb() == Color.LawnGreen.ToArgb()), "and draws it");

            // With face sync off, about ten lines with mt 0 arrive during the 500 ms wait, and the
            // face must not change.
            Settings.Default["doFaceSync"] = false;
            device.State = Device.Line(150, 4, mt: 0);
            Wait(500);
            Assert.Equal(1, form.meterType);
        }

        // ---- what the user does ----

        public void ClicksOnTheFaceSendCommands()
        {
            Device device = new Device();
            device.State = Device.Line(150, 4, mt: 0, sf: 1, sr: 2, pi: 0, pt: 0);
            SWRmeter form = Start(device);
            Assert.True(Pump(() => NeedleAt(form, 75)));

            // In the needle face with pi 0, a click at (200, 100) steps the forward scale from 1
            // to 2; with pi 1 the same spot steps the reflected scale, and sr 2 wraps to "SR0".
            Assert.Equal("SF2", Sent(device, () => Click(form, 200, 100)));
            Assert.Equal("PT1", Sent(device, () => Click(form, 420, 172)));
            Assert.Equal("PI1", Sent(device, () => Click(form, 100, 250)));
            // This point sends nothing while pi is 0, yet "PI0" once pi is 1, so what it does
            // depends on the state.
            Assert.Equal("", Sent(device, () => Click(form, 100, 200)));

            device.State = Device.Line(150, 4, mt: 0, sf: 1, sr: 2, pi: 1, pt: 1);
            Assert.True(Pump(() => NeedleAt(form, 0)));
            Assert.Equal("SR0", Sent(device, () => Click(form, 200, 100)));
            Assert.Equal("PT0", Sent(device, () => Click(form, 420, 172)));
            Assert.Equal("PI0", Sent(device, () => Click(form, 100, 200)));

            device.State = Device.Line(150, 4, mt: 1, sf: 2, sr: 0);
            Assert.True(Pump(() => form.meterType == 1));
            // The extra wait lets further lines arrive after the face changes, before any click is
            // sent.
            Wait(200);
            // In the bar face the upper bar steps sf from 2, wrapping to 0, and the lower bar
            // steps sr from 0 to 1.
            Assert.Equal("SF0", Sent(device, () => Click(form, 100, 45)));
            Assert.Equal("SR1", Sent(device, () => Click(form, 100, 135)));

            device.State = Device.Line(150, 4, mt: 2, sf: 0, sr: 1);
            Assert.True(Pump(() => form.meterType == 2));
            Wait(200);
            Assert.Equal("SF1", Sent(device, () => Click(form, 300, 50)));
            Assert.Equal("SR2", Sent(device, () => Click(form, 300, 140)));
            // In the digital face, the area around the mode legend toggles pt.
            Assert.Equal("PT1", Sent(device, () => Click(form, 420, 255)));
        }

        /// <summary>Runs use on the first form of type T that this thread shows, once it is up.</summary>
        static System.Windows.Forms.Timer Watch<T>(Action<T> use) where T : Form
        {
            // A WinForms timer ticks on this thread, including inside the message loop of a modal
            // dialog opened here.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (sender, e) =>
            {
                // InvokeRequired is true for forms created on another thread, such as a box the
                // form's reader thread shows, so only this thread's forms are taken.
                T dialog = Application.OpenForms.OfType<T>().FirstOrDefault(shown => !shown.InvokeRequired);
                if (dialog != null && dialog.Visible)
                {
                    // Stopped before use runs, so use runs once; Enabled turning false is also
                    // what UseDialog waits for.
                    timer.Stop();
                    use(dialog);
                }
            };
            timer.Start();
            return timer;
        }

        /// <summary>Clicks the menu item and, once its dialog is up, runs use on it.</summary>
        static void UseDialog<T>(SWRmeter form, string menu, Action<T> use) where T : Form
        {
            System.Windows.Forms.Timer timer = Watch(use);
            // When the menu opens its dialog modally, PerformClick returns only after use has
            // closed it and Pump returns at once; otherwise Pump waits up to 4 s for the timer to
            // fire.
            form.MainMenuStrip.Items.OfType<ToolStripMenuItem>().Single(item => item.Text == menu).PerformClick();
            Pump(() => !timer.Enabled);
        }

        static void Choose(formSettings dialog, string port, int face, int holdType, int holdTime, int timeout, bool sync, string button)
        {
            // Controls are looked up by the Name values the designer gives them; face index 0, 1
            // and 2 are Needle, Bar and Digital.
            dialog.Controls["cmbComPort"].Text = port;
            ((ComboBox)dialog.Controls["cmbMeterType"]).SelectedIndex = face;
            ((NumericUpDown)dialog.Controls["nudPeakHoldType"]).Value = holdType;
            ((NumericUpDown)dialog.Controls["nudPeakHoldTime"]).Value = holdTime;
            ((NumericUpDown)dialog.Controls["nudSsTimeout"]).Value = timeout;
            ((CheckBox)dialog.Controls["chkFaceSync"]).Checked = sync;
            ((Button)dialog.Controls[button]).PerformClick();
        }

        public void AboutShowsTheAssemblysAttributes()
        {
            Device device = new Device();
            device.State = Device.Line(150, 4);
            SWRmeter form = Start(device);

            form.MainMenuStrip.Items.OfType<ToolStripMenuItem>().Single(item => item.Text == "About").PerformClick();
            // The box is looked up right after the click, so About has to open without blocking
            // this thread.
            AboutBox1 about = Application.OpenForms.OfType<AboutBox1>().Single();
            Assert.Equal("SWR / Power Meter", about.Controls["labelProductName"].Text);
            Assert.Equal("Version " + typeof(SWRmeter).Assembly.GetName().Version, about.Controls["labelVersion"].Text);
            Assert.True(about.Controls["textBoxDescription"].Text.Contains("VSWR"));
            ((Button)about.Controls["okButton"]).PerformClick();
            Assert.True(Pump(() => !Application.OpenForms.OfType<AboutBox1>().Any()), "OK closes it");
        }

        public void SettingsDialogShowsAndStoresValues()
        {
            Device device = new Device();
            device.State = Device.Line(150, 4, hp: 2, ht: 15, ss: 40);
            SWRmeter form = Start(device);
            // The settings dialog is opened only after the device's ss 40 has been adopted.
            Assert.True(Pump(() => form.ssTimeout == 40));

            string shown = null;
            UseDialog<formSettings>(form, "Settings", dialog =>
            {
                shown = string.Join(" ", dialog.Controls["cmbComPort"].Text, dialog.Controls["cmbMeterType"].Text,
                    dialog.Controls["nudPeakHoldType"].Text, dialog.Controls["nudPeakHoldTime"].Text,
                    dialog.Controls["nudSsTimeout"].Text, ((CheckBox)dialog.Controls["chkFaceSync"]).Checked);
                Choose(dialog, "COM9", 2, 5, 9, 11, false, "btnCancel");
            });
            // The dialog shows what the form took over from the device: hold type 2, time 15,
            // timeout 40.
            Assert.Equal(device.Port + " Needle 2 15 40 True", shown);
            // Cancel leaves every setting as it was.
            Assert.Equal(device.Port, Settings.Default["strComPort"]);
            Assert.Equal(0, (int)Settings.Default["meterType"]);
            Assert.Equal(2, (int)Settings.Default["peakHoldType"]);
            Assert.Equal(true, Settings.Default["doFaceSync"]);

            UseDialog<formSettings>(form, "Settings", dialog => Choose(dialog, device.Port, 1, 2, 15, 40, false, "btnOK"));
            Assert.Equal(1, (int)Settings.Default["meterType"]);
            Assert.Equal(false, Settings.Default["doFaceSync"]);
            // Reload reads the stored values again, so false surviving it shows that OK saved the
            // change.
            Settings.Default.Reload();
            Assert.Equal(false, Settings.Default["doFaceSync"]);
        }

        public void SettingsChangesAreSentToTheDevice()
        {
            Device device = new Device();
            device.State = Device.Line(150, 4, mt: 0, hp: 0, ht: 5, ss: 10);
            SWRmeter form = Start(device);
            Assert.True(Pump(() => NeedleAt(form, 75)));

            // Only the changed values are sent: hold type 0 becomes 1 and time 5 becomes 7, padded
            // to two digits as "HT07"; the unchanged timeout is not sent.
            Assert.Equal("HP1HT07", Sent(device, () => UseDialog<formSettings>(form, "Settings",
                dialog => Choose(dialog, device.Port, 0, 1, 7, 10, true, "btnOK"))));
            device.State = Device.Line(150, 4, mt: 0, hp: 1, ht: 7, ss: 10);
            Assert.True(Pump(() => form.peakHoldTime == 7));
            // Once the device reports the new values, nothing more is sent.
            Wait(300);
            Assert.Equal("", device.Take());

            Assert.Equal("MT2SS30", Sent(device, () => UseDialog<formSettings>(form, "Settings",
                dialog => Choose(dialog, device.Port, 2, 1, 7, 30, true, "btnOK"))));
            device.State = Device.Line(150, 4, mt: 2, hp: 1, ht: 7, ss: 30);
            Assert.True(Pump(() => form.meterType == 2 && form.ssTimeout == 30));

            // With face sync off, a new face is not sent and changes only on screen.
            Assert.Equal("", Sent(device, () => UseDialog<formSettings>(form, "Settings",
                dialog => Choose(dialog, device.Port, 1, 1, 7, 30, false, "btnOK"))));
            Assert.True(Pump(() => form.meterType == 1 && Face(form).GetPixel(32 + 299, 45).ToArgb() == Color.LawnGreen.ToArgb()), "the face changes locally");
        }

        public void ChoosingAnotherPortReadsFromIt()
        {
            Device first = new Device(), second = new Device();
            first.State = Device.Line(150, 4, ps: 0);
            second.State = Device.Line(150, 4, ps: 1);
            SWRmeter form = Start(first);
            Assert.True(Pump(() => form.meterPwrScales == 0));

            UseDialog<formSettings>(form, "Settings", dialog => Choose(dialog, second.Port, 0, 0, 5, 10, true, "btnOK"));
            Assert.True(Pump(() => form.meterPwrScales == 1), "reads the second port");
            // HungUp turns true once the form has released the first pseudo-terminal.
            Assert.True(Pump(() => first.HungUp()), "the first port is closed");

            // Through the dialog the reader's box, which the closed port brings up, disables this
            // one under Mono; a start on that port takes the same path with no reader yet.
            string message = null;
            // Starts true so the later check fails if the box never appears.
            bool retry = true;
            // Registered before the form is built: the box opens while the constructor runs, and
            // the timer fires inside its modal loop, so message is already set on the next line.
            Watch<ErrorBox>(box =>
            {
                message = box.ErrorMessage;
                retry = box.Controls["btn_Retry"].Visible;
                ((Button)box.Controls["btn_Close"]).PerformClick();
            });
            Settings.Default["strComPort"] = "/nonexistent/port";
            SWRmeter unopened = new SWRmeter();
            Assert.True(message != null && message.Contains("Please choose a different ComPort"), "an unusable port shows the error box");
            Assert.True(!retry, "without Retry");
            Click(unopened, 200, 100); // a click there writes to no port, and throws nothing
            Settings.Default["ssTimeout"] = 30; // nor does a changed setting on the next tick
            // timer1_Tick is private, so reflection calls it with a null sender.
            typeof(SWRmeter).GetMethod("timer1_Tick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(unopened, new object[] { null, EventArgs.Empty });
        }

        public void ReadErrorOffersRetryThatReopensThePort()
        {
            // A symlink under the temp folder with a unique name keeps Port the same when the
            // device is started again.
            Device device = new Device(Path.Combine(Path.GetTempPath(), "meter-" + Guid.NewGuid()));
            device.State = Device.Line(150, 4, ps: 0);
            SWRmeter form = Start(device);
            Assert.True(Pump(() => form.meterPwrScales == 0));

            device.State = null;
            ErrorBox box = null;
            // With State null no lines arrive; the form is expected to show the box after 2 s, and
            // 5 s allows for delay.
            Assert.True(Pump(() => (box = Application.OpenForms.OfType<ErrorBox>().FirstOrDefault()) != null, 5000), "no line for 2 s shows the error box");
            Assert.True(box.Controls["btn_Retry"].Visible);

            device.Stop();
            // Opens a new pseudo-terminal and points the link at it.
            device.Start();
            device.State = Device.Line(150, 4, ps: 1);
            // The box belongs to the reader thread, so the click is sent to that thread through
            // Invoke.
            box.Invoke((Action)(() => ((Button)box.Controls["btn_Retry"]).PerformClick()));
            // Only the restarted device sends ps 1, so the value reaching 1 shows that reading
            // resumed.
            Assert.True(Pump(() => form.meterPwrScales == 1), "Retry reopens the port and reading goes on");
        }

        public void ExitClosesThePortAndStoresThePosition()
        {
            Device device = new Device();
            device.State = Device.Line(150, 4);
            SWRmeter form = Start(device);
            Assert.True(Pump(() => NeedleAt(form, 75)));
            form.Location = new Point(123, 77);
            Wait(200);

            ((ToolStripMenuItem)form.MainMenuStrip.Items[0]).DropDownItems[0].PerformClick();
            // The first item of the first menu is the one expected to exit and close the port.
            Assert.True(Pump(() => device.HungUp()), "the port is closed");
            Settings.Default.Reload();
            Assert.Equal(123, (int)Settings.Default["StartLocationX"]);
            Assert.Equal(77, (int)Settings.Default["StartLocationY"]);
            // A new form starts at the stored location.
            Assert.Equal(new Point(123, 77), new SWRmeter().Location);
        }
    }
}
