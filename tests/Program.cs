/*
 * Runs the public instance methods of MeterTests either one per process or as a driver over all of
 * them. With one argument, it invokes the named test and ends with status 0, or prints the inner
 * exception and ends with 1. With no argument, it starts mono on its own assembly once per test,
 * collects each child's output and exit status, and tallies the results. Assert reports failure by
 * throwing, which reflection wraps in TargetInvocationException.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace SWR_Power_Meter.Tests
{
    /// <summary>
    /// Runs each test of MeterTests in a process of its own, with settings of its own: every
    /// SWRmeter keeps a reader thread that only the end of its process stops.
    /// </summary>
    static class Program
    {
        // Mono's Environment.Exit waits on threads blocked in reads of the port; this does not.
        [DllImport("libc")] static extern void _exit(int status);

        [STAThread]
        static int Main(string[] args)
        {
            MethodInfo[] tests = typeof(MeterTests).GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
            if (args.Length == 1)
            {
                try
                {
                    tests.Single(test => test.Name == args[0]).Invoke(new MeterTests(), null);
                    _exit(0);
                }
                catch (TargetInvocationException e)
                {
                    Console.WriteLine(e.InnerException);
                    _exit(1);
                }
            }

            int passed = 0, failed = 0;
            foreach (MethodInfo test in tests)
            {
                ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Assembly.GetEntryAssembly().Location + "\" " + test.Name);
                start.UseShellExecute = false;
                start.RedirectStandardOutput = true;
                // Each child gets a new, unique data directory under the temp path, so no test
                // reads settings another test wrote.
                start.EnvironmentVariables["XDG_DATA_HOME"] = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
                Process process = Process.Start(start);
                // Reading the output before waiting keeps a child that fills the pipe from
                // stalling until the timeout.
                var output = process.StandardOutput.ReadToEndAsync();
                // A child that runs past 60 seconds counts as failed.
                bool ok = process.WaitForExit(60000) && process.ExitCode == 0;
                if (!process.HasExited) process.Kill();
                Console.WriteLine((ok ? "PASS " : "FAIL ") + test.Name + (ok ? "" : Environment.NewLine + output.Result));
                if (ok) passed++; else failed++;
            }
            Console.WriteLine(passed + " passed, " + failed + " failed");
            // The exit status is 1 if even one test failed.
            return failed == 0 ? 0 : 1;
        }
    }

    static class Assert
    {
        public static void True(bool condition, string what = "condition")
        {
            if (!condition) throw new Exception("Failed: " + what);
        }

        public static void Equal<T>(T expected, T actual)
        {
            // The static object.Equals returns true when both values are null and never throws on
            // a null.
            if (!Equals(expected, actual)) throw new Exception("Expected " + expected + ", got " + actual);
        }
    }
}
