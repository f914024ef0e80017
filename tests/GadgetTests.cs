using System;
using GpsToolsNET;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using log4net;
using log4net.Appender;
using log4net.Repository.Hierarchy;
using MbnApi;
using Microsoft.Win32;
using Nokia.RallaLia.Gadget.Business;
using Xunit;

namespace GpsTools.Tests
{
    // The gadget component on its stand-ins: WMI reads a devices file, the registry is Mono's, the
    // GPS control port is stubs/gps-control.sh and the receiver stubs/gps-receiver.sh, both ptys
    // linked as COMn in the working directory. Opening a pty needs the test run started with
    // LD_PRELOAD=$(stubs/gps-receiver.sh --shim); the component's waits are shortened per graph.
    public class GadgetTests : IDisposable
    {
        // A fresh component graph per test; the shared singleton is left to the Close test.
        class Fresh : DependencyManagement { }

        /// <summary>
        /// The file name includes the process id, so two test runs on one machine never read each
        /// other's device list.
        /// </summary>
        static readonly string Wmi = Path.Combine(Path.GetTempPath(), "gadget-wmi-" + Process.GetCurrentProcess().Id + ".txt");
        const string Bios = @"HKEY_LOCAL_MACHINE\HARDWARE\DESCRIPTION\System\BIOS";
        readonly ArrayList stopAtEnd = new ArrayList();

        /// <summary>
        /// The stub's DeviceList reads this variable on every read, so setting it per test instance
        /// is enough.
        /// </summary>
        public GadgetTests() { Environment.SetEnvironmentVariable("WMI_DEVICES_FILE", Wmi); }

        public void Dispose()
        {
            var dms = stopAtEnd.OfType<DependencyManagement>().ToList();
            dms.ForEach(dm => dm.UnRegister(Guid.Empty));
            if (dms.Count > 0) Thread.Sleep(3200); // until their device watchers have stopped
            foreach (Process p in stopAtEnd.OfType<Process>()) { if (!p.HasExited) p.Kill(); p.WaitForExit(); }
        }

        static string Stub(string name)
        {
            for (var d = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); d != null; d = d.Parent)
                if (File.Exists(Path.Combine(d.FullName, "stubs", name))) return Path.Combine(d.FullName, "stubs", name);
            throw new FileNotFoundException(name);
        }

        // Starts a stand-in that links a pty as port, and waits for the link.
        void StandIn(string script, string port, string arg)
        {
            File.Delete(port);
            stopAtEnd.Add(Process.Start(new ProcessStartInfo("bash", $"\"{Stub(script)}\" {port} {arg}") { UseShellExecute = false }));
            Until(() => File.Exists(port), 5000);
        }

        // Device list for WMI, replaced atomically as the stand-in asks.
        static void Devices(int data, int control)
        {
            // A data port of 0 writes an empty list, which the stub's watcher reports as a
            // removal.
            File.WriteAllLines(Wmi + ".new", data == 0 ? new string[0] : new[] {
                $"Nokia GPS Data Interface (COM{data})", $"Nokia GPS Control Interface (COM{control})", "USB Serial Port (COM1)" });
            // The list is written to ".new" first and swapped in, so the stub never reads a
            // half-written list. File.Replace needs an existing target, so the first write moves
            // instead.
            if (File.Exists(Wmi)) File.Replace(Wmi + ".new", Wmi, null); else File.Move(Wmi + ".new", Wmi);
        }

        static bool Until(Func<bool> ok, int ms)
        {
            for (var end = DateTime.Now.AddMilliseconds(ms); !ok(); Thread.Sleep(100))
                if (DateTime.Now > end) return false;
            return true;
        }

        /// <summary>
        /// A control port with no log yet counts as no commands, so the counts below start at zero.
        /// </summary>
        static string[] Commands(int port) => File.Exists($"COM{port}.log") ? File.ReadAllLines($"COM{port}.log") : new string[0];

        // A facade over a fresh graph, initialized on the given ports; Close at the end of the test.
        ComponentFacade Gadget(int data, int control, out DependencyManagement dm)
        {
            // The detector test shows a manufacturer of "Other Inc." gives ValidHardware false, so
            // this value keeps the hardware valid.
            Registry.SetValue(Bios, "SystemManufacturer", "NOKIA");
            Devices(data, control);
            dm = new Fresh();
            stopAtEnd.Add(dm);
            // Shorter waits than the settings give (Mono takes no userSettings from the test's app.config).
            Set(dm.ApplicationInitializer, "sleepTimeOnReinitialize", 200);
            Set(dm.ApplicationInitializer, "sleepTimeBeforeCheckingNMEA", 200);
            Set(dm.GpsInitializer, "OK_TIMEOUT", 3000.0);
            Set(dm.GpsInitializer, "OGPSEVT5_TIMEOUT", 3000.0);
            var gadget = new ComponentFacade(dm.ApplicationInitializer, dm.HardwareDetector, dm.LocationService, dm);
            gadget.Initialize(false);
            return gadget;
        }

        /// <summary>
        /// GetField gives null for an unknown name, so a renamed field fails here with a
        /// NullReferenceException.
        /// </summary>
        static void Set(object o, string field, object value) =>
            o.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(o, value);

        // The reader's parser, with the engine's cached licence check set to passed.
        static void GrantLicence(DependencyManagement dm)
        {
            var reader = (GpsToolsReader)dm.IGPSReader;
            GpsReceiver.Licensed((NmeaParser)typeof(GpsToolsReader).GetField("objParser", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(reader));
            reader.StartListening();
        }

        [Fact]
        public void HardwareDetectionReadsPortsFromWmiAndValidityFromRegistry()
        {
            Devices(41, 42);
            Registry.SetValue(Bios, "SystemManufacturer", "Nokia Corporation");
            var detector = new HardwareDetector();
            detector.Initialize();
            Assert.Equal("COM41", detector.GPSDataSerialPortName);
            Assert.Equal("COM42", detector.GPSControlSerialPortName);
            Assert.True(detector.ValidHardware);

            Registry.SetValue(Bios, "SystemManufacturer", "Other Inc.");
            detector.Initialize();
            Assert.False(detector.ValidHardware);
            detector.Dispose();
        }

        [Fact]
        public void InitializeStartsGpsAndKeepsTheFirstFixAcrossProcesses()
        {
            StandIn("gps-receiver.sh", "COM43", "");
            StandIn("gps-control.sh", "COM44", "1");
            new FileSystemLocationPersister().DeleteLocation();
            var gadget = Gadget(43, 44, out var dm);

            // No NMEA while the licence refuses, so the GPS is started over the control port.
            Assert.True(Until(() => Commands(44).Length == 4, 5000));
            // The clock command holds the current time, so it is left out of the comparison. The 4
            // commands awaited above are these 3 plus that one.
            Assert.Equal(new[] { "AT_OGPSP=7,2", "AT_OGPSEVT=1", "AT_OGPS=2" }, Commands(44).Where(c => !c.StartsWith("AT_OGCLK=\"")));
            Assert.False(gadget.IsPreviousLocationAvailable());

            GrantLicence(dm);
            Assert.True(Until(() => gadget.CurrentLocation.Status == (int)StatusType.ValidData, 15000));
            Location first = gadget.CurrentLocation;
            Assert.Equal(60.1687, first.Latitude, 2);
            Assert.Equal(24.9409, first.Longitude, 2);
            Assert.True(gadget.IsPreviousLocationAvailable());
            string kept = File.ReadAllText(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "rallaliagadget.txt"));
            Assert.True(Until(() => gadget.CurrentLocation.Time != first.Time, 12000));
            Assert.Equal(kept, File.ReadAllText(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "rallaliagadget.txt")));

            // A new host (here a second AppDomain) finds the kept location.
            AppDomain other = AppDomain.CreateDomain("host2", null, AppDomain.CurrentDomain.SetupInformation);
            other.DoCallBack(SecondHost);
            // GetData returns the bool boxed as object; it is false when the second host finds no
            // kept location.
            Assert.Equal(true, other.GetData("previous"));
            AppDomain.Unload(other);

            gadget.Close();
            Assert.Equal("AT_OGPS=0", Commands(44).Last());
        }

        static void SecondHost()
        {
            var gadget = new ComponentFacade();
            AppDomain.CurrentDomain.SetData("previous", gadget.IsPreviousLocationAvailable());
            gadget.Close();
        }

        [Fact]
        public void ColdResetAfterBroadbandConnectOnlyWithoutSuplSuccess()
        {
            StandIn("gps-control.sh", "COM45", "2,1"); // SUPL fails at the first engine start only
            Gadget(46, 45, out _);
            // The first 4 commands are the engine start: 3 setup commands plus the clock.
            Assert.True(Until(() => Commands(45).Length == 4, 5000));
            Thread.Sleep(300); // the SUPL event follows the engine start

            Assert.True(MbnConnectionManagerClass.RaiseConnectComplete(0) >= 1);
            // The connect adds 3 commands (stop, cold clear, start), giving 7.
            Assert.True(Until(() => Commands(45).Length == 7, 10000));
            Assert.Equal(new[] { "AT_OGPS=0", "AT_OGPSCLEAR=\"COLD\",1", "AT_OGPS=2" }, Commands(45).Skip(4));
            Thread.Sleep(300);
            // After a successful SUPL, a second connect must add nothing, so the count stays at 7
            // below.
            MbnConnectionManagerClass.RaiseConnectComplete(0);
            Thread.Sleep(4000);
            Assert.Equal(7, Commands(45).Length);
        }

        [Fact]
        public void DeviceRemovalAndArrivalReinitializesOncePer20Seconds()
        {
            StandIn("gps-control.sh", "COM49", "1");
            Gadget(50, 49, out _);
            Func<int> starts = () => Commands(49).Count(c => c == "AT_OGPSP=7,2");
            Assert.True(Until(() => starts() == 1, 5000));
            Thread.Sleep(1000); // the watcher is running

            // The 500 ms gap is longer than the stub's 200 ms poll, so both the removal and the
            // arrival are seen.
            Devices(0, 0); Thread.Sleep(500); Devices(50, 49);
            Assert.True(Until(() => starts() == 2, 10000));
            // This second removal and arrival comes within 20 seconds of the first, so it must not
            // start the GPS again.
            Devices(0, 0); Thread.Sleep(500); Devices(50, 49);
            Thread.Sleep(5000);
            Assert.Equal(2, starts());
        }

        [Fact]
        public void ClockCommandKeepsItsSeparatorsInAnyCulture()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("fi-FI"); // "." for both date and time
            MethodInfo format = typeof(GpsInitializer).GetMethod("GetFormattedTime", BindingFlags.NonPublic | BindingFlags.Static);
            // 14 March 2025 12:35 UTC is expected as "25/03/14,12:35:00+00", with "/" and ":" kept
            // although fi-FI uses ".".
            try { Assert.Equal("25/03/14,12:35:00+00", format.Invoke(null, new object[] { new DateTime(2025, 3, 14, 12, 35, 0, DateTimeKind.Utc) })); }
            finally { Thread.CurrentThread.CurrentCulture = culture; }
        }

        class CountingGps : IGPSService
        {
            public int Reads;
            public void Initialize(string controlPort, string dataPort) { }
            public bool IsValidNMEAStream() => false;
            public Location GetLocation() { Interlocked.Increment(ref Reads); return Location.InvalidLocation(); }
            public void Dispose() { }
        }

        [Fact]
        public void PollingStoppedAndStartedWithinItsSleepPollsOnOneThread()
        {
            var gps = new CountingGps();
            // LocationPoller's constructor is not public, so it is created through reflection.
            var poller = (LocationPoller)Activator.CreateInstance(typeof(LocationPoller), BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { gps }, null);
            poller.NewLocation += location => { };
            poller.StartPolling();
            Assert.True(Until(() => gps.Reads == 1, 2000));
            Thread.Sleep(2000);
            poller.StopPolling();
            poller.StartPolling();
            Assert.True(Until(() => gps.Reads == 2, 2000));
            Thread.Sleep(6000); // past the first thread's 7.5 s sleep, short of the second's
            Assert.Equal(2, gps.Reads);
            poller.StopPolling();
        }

        [Fact]
        public void LocationStaysInvalidWhileTheLicenceRefuses()
        {
            StandIn("gps-receiver.sh", "COM51", "");
            StandIn("gps-control.sh", "COM52", "1");
            var gadget = Gadget(51, 52, out var dm);
            Thread.Sleep(3000);
            Assert.Equal((int)StatusType.InvalidData, gadget.CurrentLocation.Status);
            Assert.False(dm.GPSService.IsValidNMEAStream());
        }

        [Fact]
        public void TestModeAndCloseOfTheLastFacadeLoggedToTheConfiguredFile()
        {
            string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RallaLiaGadget/gadget.log");
            // Only log lines written after this length are checked, since the file is kept across
            // runs.
            long before = File.Exists(file) ? new FileInfo(file).Length : 0;
            Devices(53, 54);
            var first = new ComponentFacade();
            var second = new ComponentFacade();
            var memory = new MemoryAppender();
            var root = ((Hierarchy)LogManager.GetRepository()).Root;
            root.AddAppender(memory);
            try
            {
                // Test mode: the stub detector's initializer runs; the real detector never reads WMI.
                first.Initialize(true);
                // In test mode the control port stays null, as the real detector's WMI read is
                // skipped.
                Assert.Null(DependencyManagement.Instance.HardwareDetector.GPSControlSerialPortName);
                Assert.Contains(memory.GetEvents(), e => e.RenderedMessage == "initializing gpsToolsReader, portName=");

                first.Close();
                // The second facade is still open, so closing the first must dispose nothing.
                Assert.DoesNotContain(memory.GetEvents(), e => e.RenderedMessage.StartsWith("Disposing "));
                second.Close();
                // Substring(10) strips "Disposing " (10 characters), leaving the component name.
                var disposed = memory.GetEvents().Select(e => e.RenderedMessage).Where(m => m.StartsWith("Disposing ")).Select(m => m.Substring(10));
                Assert.Equal(new[] { "appInitializerTest", "appInitializer", "locationService", "locationPoller", "gpsService",
                    "gpsInitializer", "ciPort", "mbListener", "hardwareDetector", "gpsReader" }, disposed);
            }
            finally { root.RemoveAppender(memory); }

            // The log appender may still hold the file open for writing, so the file is opened
            // with ReadWrite sharing.
            using (var log = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                log.Position = before;
                Assert.Contains("Disposing gpsReader", new StreamReader(log).ReadToEnd());
            }
        }
    }
}
