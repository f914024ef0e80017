using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using GpsToolsNET;
using Xunit;

namespace GpsTools.Tests
{
    /// <summary>
    /// ComPort -1 and -2: the library reads NMEA from GpsGate, played by the stand-in
    /// stubs/gpsgate.py on GPSGATE_PORT. Parser tests set the engine's cached licence result.
    /// </summary>
    public class GpsGateTests
    {
        /// <summary>
        /// Resolved once, when the class is first used; if Find throws, every test in the class
        /// fails with a TypeInitializationException.
        /// </summary>
        static readonly string Script = Find();

        static string Find()
        {
            // Walks from the test output directory up to the filesystem root, so the script is
            // found however deep the output folder lies.
            for (var d = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); d != null; d = d.Parent)
                if (File.Exists(Path.Combine(d.FullName, "stubs/gpsgate.py"))) return Path.Combine(d.FullName, "stubs/gpsgate.py");
            throw new FileNotFoundException("stubs/gpsgate.py");
        }

        /// <summary>
        /// Only a SocketException counts as "not yet"; any other exception propagates out of the
        /// wait loop.
        /// </summary>
        static bool Answers(int port)
        {
            try { using (new TcpClient("127.0.0.1", port)) return true; } catch (SocketException) { return false; }
        }

        // Starts the stand-in on port and waits until it answers.
        static Process Gate(int port)
        {
            var psi = new ProcessStartInfo("python3", "\"" + Script + "\"") { UseShellExecute = false };
            psi.EnvironmentVariables["GPSGATE_PORT"] = port.ToString();
            var p = Process.Start(psi);
            // Polls at most 50 × 100 ms, about 5 s. A script that never listens is still returned,
            // and the test then fails at its own asserts.
            for (int i = 0; i < 50 && !Answers(port); i++) Thread.Sleep(100);
            return p;
        }

        static void Stop(Process p)
        {
            // Stop may run twice on one process, in the test body and again in finally; on an
            // exited process it only waits.
            if (!p.HasExited) p.Kill();
            p.WaitForExit();
        }

        static NmeaParser Parser(short port, int gatePort)
        {
            Environment.SetEnvironmentVariable("GPSGATE_PORT", gatePort.ToString());
            var parser = new NmeaParser { ComPort = port, NoEvents = true, GpsDatum = Datum.WGS_84 };
            return GpsReceiver.Licensed(parser);
        }

        static void AssertPlayedFix(NmeaParser parser)
        {
            GpsFix fix = parser.GetGpsFix(5000, 3);
            Assert.NotNull(fix);
            // 5955.000 N is 59 + 55/60 = 59.91667° and 5955.040 is 59.91733°; 01045.000..01045.060
            // E is 10.75000..10.75100°. The bounds add a little margin.
            Assert.InRange(fix.Position.Latitude, 59.9166, 59.9174);   // 5955.000..5955.040 N
            Assert.InRange(fix.Position.Longitude, 10.7499, 10.7511);  // 01045.000..01045.060 E
            ComStatus status = parser.GetComStatus();
            Assert.True(status.ValidNmea);
            // A parser opened with ComPort -2 must also report -1, since the -2 test uses this
            // same check.
            Assert.Equal(-1, status.ComPort);
        }

        [Fact]
        public void GpsGateSimple_ReadsLines_AndSignalsTheLoss()
        {
            // Each test uses its own port, 20181 to 20184, so a gate left running by one test
            // never answers another.
            var gate = Gate(20181);
            var s = new gtSimple();
            try
            {
                s.Open(new gtString("127.0.0.1:20181"));
                Assert.Equal(0, s.GetErrNum());
                Assert.True(s.GetReadEvent().WaitTimeout(5000));
                var line = s.Read().GetString().NETGetString();
                Assert.StartsWith("$GPGGA,120000.00,", line);
                // Read hands back whole lines with their CRLF terminator.
                Assert.EndsWith("\r\n", line);
                s.Write(new gtDataObject(new gtString("$PGRMO,,3*74\r\n")));
                Assert.Equal(0, s.GetErrNum());

                Stop(gate);
                // Losing the gate only signals the error event; Close is still needed before
                // IsOpened turns false.
                Assert.True(s.GetErrorEvent().WaitTimeout(5000));
                s.Close();
                Assert.False(s.IsOpened());

                s.Open(new gtString("127.0.0.1:20181"));
                // A failed Open does not throw here; the reason is only in the char array from
                // GetErrDesc.
                Assert.Contains("GpsGate not reachable at 127.0.0.1:20181", new string(s.GetErrDesc()));
                Assert.False(s.IsOpened());
            }
            finally { Stop(gate); s.Destroy(); }
        }

        [Fact]
        public void GpsGate_ComPortMinus1_GivesThePlayedFix()
        {
            var gate = Gate(20182);
            try
            {
                using (var parser = Parser(-1, 20182))
                {
                    parser.PortEnabled = true;
                    AssertPlayedFix(parser);
                }
            }
            finally { Stop(gate); }
        }

        [Fact]
        public void GpsGate_Gone_ReachesTheCaller()
        {
            using (var parser = Parser(-1, 20183))
            {
                // Through NmeaParser the same failure is thrown as exactly Exception, and
                // PortEnabled stays false.
                var e = Assert.Throws<Exception>(() => parser.PortEnabled = true);
                Assert.Contains("GpsGate not reachable at 127.0.0.1:20183", e.Message);
                Assert.False(parser.PortEnabled);
                Assert.False(parser.GetComStatus().ValidNmea);

                var gate = Gate(20183);
                try
                {
                    parser.PortEnabled = true;
                    GpsReceiver.WaitFor(() => parser.GetComStatus().ValidNmea);
                    Stop(gate);
                    GpsReceiver.WaitFor(() => !parser.GetComStatus().ValidNmea);
                    // With the gate gone, GetGpsFix gives null rather than throwing.
                    Assert.Null(parser.GetGpsFix(1500, 2));
                    gate = Gate(20183);   // the library reconnects
                    GpsReceiver.WaitFor(() => parser.GetComStatus().ValidNmea);
                }
                finally { Stop(gate); }
            }
        }

        [Fact]
        public void GpsGate_ComPortMinus2_StartsGpsGate()
        {
            // GetTempFileName creates the file empty, so if no pid is ever written the finally
            // block skips Stop.
            string pidFile = Path.GetTempFileName();
            Environment.SetEnvironmentVariable("GPSGATE_START", "python3 \"" + Script + "\"");
            Environment.SetEnvironmentVariable("GPSGATE_PIDFILE", pidFile);
            try
            {
                // Nothing may listen on 20184 beforehand, so the fix can only come from the gate
                // the library starts with GPSGATE_START.
                Assert.False(Answers(20184));
                using (var parser = Parser(-2, 20184))
                {
                    parser.PortEnabled = true;
                    AssertPlayedFix(parser);
                }
            }
            finally
            {
                // These variables are process-wide and are cleared first in cleanup.
                Environment.SetEnvironmentVariable("GPSGATE_START", null);
                Environment.SetEnvironmentVariable("GPSGATE_PIDFILE", null);
                string pid = File.ReadAllText(pidFile);
                // The started gate is not a process this test holds; its only handle is the pid
                // read from the file.
                if (pid.Length > 0) Stop(Process.GetProcessById(int.Parse(pid)));
                File.Delete(pidFile);
            }
        }
    }
}
