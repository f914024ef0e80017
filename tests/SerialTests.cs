using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using GpsToolsNET;
using Microsoft.CSharp;
using Xunit;

namespace GpsTools.Tests
{
    /// <summary>
    /// NmeaParser reading the GPS receiver stand-in over a serial port. Tests past the licence set
    /// the engine's cached licence result through reflection, as no key passes the check.
    /// </summary>
    public class SerialTests
    {
        static NmeaParser Parser(short port, int baud = 4800, bool noEvents = true)
        {
            var parser = new NmeaParser { ComPort = port, BaudRate = baud, NoEvents = noEvents, GpsDatum = Datum.WGS_84 };
            return GpsReceiver.Licensed(parser);
        }

        [Fact]
        public void GetGpsFix_GivesThePlayedFix_AndNullWithoutOne()
        {
            using (new GpsReceiver(21))
            using (var parser = Parser(21))
            {
                parser.PortEnabled = true;
                GpsFix fix = parser.GetGpsFix(5000, 3);
                Assert.NotNull(fix);
                Assert.Equal(3, fix.FixType);
                Assert.InRange(fix.Position.Latitude, 60.1687, 60.1691);   // 6010.123..6010.132 N
                Assert.InRange(fix.Position.Longitude, 24.9409, 24.9416);  // 02456.456..02456.474 E
                Assert.Equal(new TimeSpan(12, 35, 0), fix.UTC.TimeOfDay - TimeSpan.FromSeconds(fix.UTC.Second));
                // GGA carries no date: a fix has the date once an RMC has been read.
                Assert.Equal(new DateTime(2025, 3, 14), parser.GetGpsFix(3000, 3).UTC.Date);
            }
            using (new GpsReceiver(22, "nofix.nmea"))
            using (var parser = Parser(22))
            {
                parser.PortEnabled = true;
                Assert.Null(parser.GetGpsFix(3000, 2));
                Assert.True(parser.GetComStatus().ValidNmea);
            }
        }

        [Fact]
        public void GetComStatus_FollowsTheStream()
        {
            using (var parser = Parser(23))
            {
                using (new GpsReceiver(23))
                {
                    parser.PortEnabled = true;
                    GpsReceiver.WaitFor(() => parser.GetComStatus().ValidNmea && parser.GetComStatus().ValidFix);
                }
                GpsReceiver.WaitFor(() => !parser.GetComStatus().ValidNmea && !parser.GetComStatus().ValidFix);
            }
        }

        [Fact]
        public void BaudRate0_FindsTheReceiversBaudRate()
        {
            using (new GpsReceiver(24, baud: 9600))
            using (var parser = Parser(24, baud: 0))
            {
                parser.PortEnabled = true;
                GpsReceiver.WaitFor(() => parser.GetComStatus().ValidNmea, 20000);
                Assert.Equal(9600, parser.GetComStatus().BaudRate);
                Assert.Equal(24, parser.GetComStatus().ComPort);
                Assert.NotNull(parser.GetGpsFix(3000, 2));
            }
        }

        [Fact]
        public void Events_RunOnTheParentFormsThread()
        {
            var form = new Form();
            var shown = new ManualResetEvent(false);
            form.Shown += (s, e) => shown.Set();
            var ui = new Thread(() => Application.Run(form));
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            Assert.True(shown.WaitOne(10000));

            var seen = new Dictionary<string, int>();
            Action<string> record = name => { lock (seen) seen[name] = Thread.CurrentThread.ManagedThreadId; };
            using (new GpsReceiver(25))
            using (var parser = Parser(25, noEvents: false))
            {
                parser.Parent = form;
                parser.OnGpsFix += f => { if (f.FixType == 3) record("fix"); };
                parser.OnComStatus += s => { if (s.ValidNmea) record("status"); };
                parser.Generic += s => { if (s.Command != null) record("generic"); };
                parser.GGA += g => { if (g.Valid) record("gga"); };
                parser.PortEnabled = true;
                for (int t = 0; t < 10000 && seen.Count < 4; t += 100) Thread.Sleep(100);
                lock (seen) Assert.Equal("fix generic gga status", string.Join(" ", seen.Keys.OrderBy(k => k, StringComparer.Ordinal)));
                parser.PortEnabled = false;
            }
            form.Invoke(new Action(form.Close));
            ui.Join();
            Assert.All(seen.Values, id => Assert.Equal(ui.ManagedThreadId, id));
        }

        [Fact]
        public void Events_ToAFormWithoutAWindowHandle_AreDroppedAndTheLockReleased()
        {
            var sync = new gtFormSync();
            sync.Open();
            sync.SetSyncControl(new Control());
            sync.Post(new gtObject(), new gtObject(), null);
            Assert.True(Task.Run(() => sync.Close()).Wait(5000));
        }

        [Fact]
        public void Events_WithMultiThreading_AndAnInterval()
        {
            var utcs = new List<DateTime>();
            using (new GpsReceiver(26))
            using (var parser = Parser(26, noEvents: false))
            {
                parser.MultiThreading = true;
                parser.GpsFixInterval = 3000;
                parser.OnGpsFix += f => { lock (utcs) utcs.Add(f.UTC); };
                parser.PortEnabled = true;
                Thread.Sleep(6500);
                parser.PortEnabled = false;
            }
            // Three fix sentences a second without the interval; one every 3 s of receiver time
            // with it (the played file loops, so its time may jump back once).
            Assert.InRange(utcs.Count, 2, 4);
            for (int i = 1; i < utcs.Count; i++)
                Assert.True(utcs[i] - utcs[i - 1] >= TimeSpan.FromSeconds(3) || utcs[i] < utcs[i - 1]);
        }

        [Fact]
        public async Task EventFetchMode_QueuesTheEvents()
        {
            using (new GpsReceiver(27))
            using (var parser = Parser(27, noEvents: false))
            {
                parser.MultiThreading = true;
                parser.SetEventFetchMode(true);
                parser.PortEnabled = true;
                var types = new HashSet<int>();
                Task fetch = Task.Run(() =>
                {
                    while (!(types.Contains(1) && types.Contains(5) && types.Contains(9)))
                    {
                        int type;
                        object data = parser.GetEventData(out type);
                        if (type == 5) Assert.IsType<GpsFix>(data);
                        if (type == 9) Assert.IsType<ComStatus>(data);
                        types.Add(type);
                    }
                });
                Assert.Same(fetch, await Task.WhenAny(fetch, Task.Delay(10000)));
                await fetch;
                parser.PortEnabled = false;
            }
        }

        [Fact]
        public void PortEnabled_IsRefusedAtTheLicence()
        {
            using (var parser = new NmeaParser { ComPort = 28, BaudRate = 4800, NoEvents = true })
            {
                Exception e = Assert.Throws<Exception>(() => parser.PortEnabled = true);
                Assert.Equal("License key not valid", e.Message);
                Assert.False(parser.PortEnabled);
            }

            // The example, built from its source here, prints that error and exits with 1.
            string dir = AppDomain.CurrentDomain.BaseDirectory, exe = Path.Combine(dir, "GpsFixForm.exe");
            var options = new CompilerParameters(new[] { "System.dll", "System.Windows.Forms.dll", Path.Combine(dir, "GpsToolsNET.dll") }, exe)
                { GenerateExecutable = true };
            CompilerResults built = new CSharpCodeProvider().CompileAssemblyFromFile(options,
                Path.Combine(GpsReceiver.Root(), "examples", "GpsFixForm", "Program.cs"));
            Assert.Empty(built.Errors);
            using (new GpsReceiver(29))
            using (Process example = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" 29") { UseShellExecute = false, RedirectStandardError = true }))
            {
                // Mono's X11 layer may warn about the machine's locale first; the example's line comes last.
                Assert.Equal("GpsFixForm: License key not valid", example.StandardError.ReadToEnd().Trim().Split('\n').Last());
                Assert.True(example.WaitForExit(20000));
                Assert.Equal(1, example.ExitCode);
            }
        }
    }
}
