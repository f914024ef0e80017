using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using GpsToolsNET;
using Xunit;

namespace GpsTools.Tests
{
    /// <summary>
    /// Runs the GPS receiver stand-in (stubs/gps-receiver.sh) on COM{port} in the test's working
    /// directory, and stops it on Dispose. The test process must run with
    /// LD_PRELOAD=$(stubs/gps-receiver.sh --shim) for Mono's SerialPort to open the pty.
    /// </summary>
    sealed class GpsReceiver : IDisposable
    {
        readonly Process m_process;

        public GpsReceiver(short port, string nmea = "sample.nmea", int baud = 4800)
        {
            string stubs = Path.Combine(Root(), "stubs");
            string preload = Environment.GetEnvironmentVariable("LD_PRELOAD") ?? "";
            if (!preload.Contains("ptyshim"))
                throw new InvalidOperationException("run the tests with LD_PRELOAD=$(stubs/gps-receiver.sh --shim)");
            string link = Path.Combine(Environment.CurrentDirectory, "COM" + port);
            File.Delete(link);
            m_process = Process.Start(new ProcessStartInfo("bash",
                $"\"{stubs}/gps-receiver.sh\" COM{port} \"{stubs}/nmea/{nmea}\" {baud}") { UseShellExecute = false });
            for (int i = 0; i < 100 && !File.Exists(link); i++) Thread.Sleep(50);
            if (!File.Exists(link)) throw new InvalidOperationException("the GPS receiver stand-in did not start");
        }

        /// <summary>
        /// Tests begin behind the licence check: the engine's cached result is set to valid.
        /// </summary>
        public static NmeaParser Licensed(NmeaParser parser)
        {
            object engine = typeof(NmeaParser).GetField("m_pEngine", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(parser);
            engine.GetType().GetField("m_license_valid", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(engine, true);
            return parser;
        }

        public static void WaitFor(Func<bool> condition, int ms = 10000)
        {
            for (int t = 0; t < ms && !condition(); t += 100) Thread.Sleep(100);
            Assert.True(condition());
        }

        public static string Root()
        {
            for (var d = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); d != null; d = d.Parent)
                if (File.Exists(Path.Combine(d.FullName, "stubs", "gps-receiver.sh"))) return d.FullName;
            throw new FileNotFoundException("stubs/gps-receiver.sh");
        }

        /// <summary>
        /// Stops the receiver with SIGTERM, so socat ends its player and removes the link.
        /// </summary>
        public void Dispose()
        {
            if (m_process.HasExited) return;
            Process.Start("kill", m_process.Id.ToString()).WaitForExit();
            m_process.WaitForExit(5000);
        }
    }
}
