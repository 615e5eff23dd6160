using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace SWR_Power_Meter.Tests
{
    /// <summary>
    /// The test's end of a pseudo-terminal, acting as the meter device: it sends State every 50 ms
    /// (nothing while State is null) and collects what the program writes.
    /// </summary>
    class Device
    {
        [DllImport("libc", SetLastError = true)] static extern int posix_openpt(int flags);
        [DllImport("libc")] static extern int grantpt(int fd);
        [DllImport("libc")] static extern int unlockpt(int fd);
        [DllImport("libc")] static extern IntPtr ptsname(int fd);
        [DllImport("libc")] static extern int read(int fd, byte[] buffer, int count);
        [DllImport("libc")] static extern int write(int fd, byte[] buffer, int count);
        [DllImport("libc")] static extern int poll(short[] fds, int count, int timeout);
        [DllImport("libc")] static extern int close(int fd);
        [DllImport("libc")] static extern int symlink(string target, string link);

        volatile int master;
        readonly string link;
        readonly StringBuilder received = new StringBuilder();
        public string Port;
        public volatile string State;

        /// <summary>With a link, Port is that path, and it follows the device when it is started again.</summary>
        public Device(string link = null)
        {
            this.link = link;
            Start();
            new Thread(() =>
            {
                while (true)
                {
                    string line = State;
                    if (line != null)
                    {
                        write(master, Encoding.ASCII.GetBytes(line + "\r\n"), line.Length + 2);
                    }
                    Thread.Sleep(50);
                }
            }) { IsBackground = true }.Start();
            new Thread(() =>
            {
                byte[] buffer = new byte[256];
                while (true)
                {
                    int count = read(master, buffer, buffer.Length);
                    if (count > 0)
                    {
                        lock (received) received.Append(Encoding.ASCII.GetString(buffer, 0, count));
                    }
                    else
                    {
                        Thread.Sleep(20); // no program has the port open
                    }
                }
            }) { IsBackground = true }.Start();
        }

        public void Start()
        {
            master = posix_openpt(2 | 0x100); // O_RDWR | O_NOCTTY
            grantpt(master);
            unlockpt(master);
            Port = Marshal.PtrToStringAnsi(ptsname(master));
            if (link != null)
            {
                File.Delete(link);
                symlink(Port, link);
                Port = link;
            }
        }

        /// <summary>Writes text once, ahead of the lines of State.</summary>
        public void Send(string text)
        {
            write(master, Encoding.ASCII.GetBytes(text), text.Length);
        }

        /// <summary>Switches the device off: the program's end of the port fails.</summary>
        public void Stop()
        {
            close(master);
        }

        /// <summary>A line in the device's fixed columns.</summary>
        public static string Line(double fwd, double refl, int mt = 0, int sf = 1, int sr = 1, int pi = 0, int pt = 0,
            int hp = 0, int ht = 5, int ss = 10, int ps = 0)
        {
            return string.Format(CultureInfo.InvariantCulture, "FW{0:0000.0}RF{1:0000.0}MT{2}SF{3}SR{4}PI{5}PT{6}HP{7}HT{8:00}SS{9:00}PS{10}",
                fwd, refl, mt, sf, sr, pi, pt, hp, ht, ss, ps);
        }

        /// <summary>What the program wrote since the last call.</summary>
        public string Take()
        {
            lock (received)
            {
                string text = received.ToString();
                received.Clear();
                return text;
            }
        }

        /// <summary>True once no program holds the port open.</summary>
        public bool HungUp()
        {
            short[] fds = { (short)master, 0, 0, 0 }; // struct pollfd { int fd; short events, revents; }
            poll(fds, 1, 0);
            return (fds[3] & 0x10) != 0; // POLLHUP
        }
    }
}
