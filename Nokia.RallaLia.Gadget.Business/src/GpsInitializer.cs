/*
 * Starts and supervises a GPS engine through AT commands on a control serial port. Initialize
 * opens the port, sends a fixed setup sequence that ends with an engine start, and subscribes to
 * the broadband listener. DataReceived reads incoming port text and records whether the last SUPL
 * report was a success, and when an OGPSEVT 5 event and an OK were last seen. When the broadband
 * connection succeeds without a SUPL success and the reader has no valid fix, a background thread
 * stops, clears and restarts the engine. Between those commands it waits by polling the times
 * DataReceived stored.
 */
using System;
using System.Globalization;
using System.Threading;
using log4net;
using Nokia.RallaLia.Gadget.Business.Properties;

namespace Nokia.RallaLia.Gadget.Business
{
    public class GpsInitializer : IDisposable
    {
        /// <summary>
        /// Timeouts in milliseconds, read from settings when the object is built; they are
        /// internal, so they can be changed on an instance before a reset runs.
        /// </summary>
        internal double OGPSEVT5_TIMEOUT = Settings.Default.OGPSEVT5_timeout;
        internal double OK_TIMEOUT = Settings.Default.OK_timeout;
        private readonly ISerialPort controlPort;
        private readonly MobileBroadbandListener mbListener;
        private readonly IGPSReader gpsReader;
        private readonly object initLockObj = new object();
        private readonly object handlingConnectionCompleteLockObj = new object();
        private static readonly ILog log = LogManager.GetLogger(typeof(GpsInitializer));
        /// <summary>
        /// Set only after a fully successful Initialize and cleared by Dispose; it decides whether
        /// Initialize first disposes the old port and whether Dispose sends anything.
        /// </summary>
        private bool initialized;

        /// <summary>
        /// These are written by DataReceived on the port's event thread and read by ConnectComplete
        /// and the wait loop on other threads, with no lock around them.
        /// </summary>
        internal bool SuplConnectionSucceeded { private get; set; }
        internal DateTime GpsModuleConnectionClosedTime { private get; set; }
        internal DateTime OKReceivedTime { private get; set; }
        internal bool AlreadyHandlingConnectionComplete { private get; set; }

        private enum ActionThatHappened { OK, EVT5 };

        public GpsInitializer(ISerialPort controlSerialPort, MobileBroadbandListener mbListener, IGPSReader gpsReader)
        {
            controlPort = controlSerialPort;
            this.mbListener = mbListener;
            this.gpsReader = gpsReader;
        }

        /// <summary>
        /// Calls are serialized by initLockObj. A repeated call disposes the old port and sets it
        /// up again on the given name. Failures are logged, not thrown.
        /// </summary>
        public virtual void Initialize(string controlPortName)
        {
            log.Debug("Initializing GPS...");
            lock (initLockObj)
            {
                try
                {
                    if (initialized)
                    {
                        controlPort.Dispose();
                    }

                    controlPort.Initialize(controlPortName);
                    // Subscribed before Open so that replies to the first commands are not missed.
                    // Removed first, so a handler left by an earlier or failed initialization is
                    // not added twice.
                    controlPort.DataReceived -= DataReceived;
                    controlPort.DataReceived += DataReceived;
                    controlPort.Open();

                    // Sent after Open and after DataReceived is attached, so the OK replies to
                    // these commands update OKReceivedTime.
                    SendInitializationSequence(controlPort);

                    // The handler is removed and then added, so repeated initialization keeps a
                    // single ConnectComplete handler.
                    mbListener.OnConnectComplete -= ConnectComplete;
                    mbListener.OnConnectComplete += ConnectComplete;
                    mbListener.StartListening();
                    initialized = true;

                    log.Debug("Initialization completed");

                }
                catch (Exception e)
                {
                    log.Error("unable to initialize GPS, " + e.Message);
                    // initialized stays false, so Dispose would release nothing: a failed start
                    // keeps no handlers and closes the port here.
                    controlPort.DataReceived -= DataReceived;
                    mbListener.OnConnectComplete -= ConnectComplete;
                    controlPort.Close();
                }
            }
        }

        private void SendInitializationSequence(ISerialPort port)
        {
            port.WriteATCommand("AT_OGPSP=7,2");
            port.WriteATCommand("AT_OGCLK=\"" + GetFormattedTime(DateTime.Now) + "\""); //Datetime
            port.WriteATCommand("AT_OGPSEVT=1");
            StartEngine();
        }

        /// <summary>
        /// Converts to UTC before formatting, giving a two-digit year and a 24-hour clock in the
        /// form yy/MM/dd,HH:mm:ss, and then appends the offset.
        /// </summary>
        internal static string GetFormattedTime(DateTime time)
        {
            // The invariant culture keeps "/" and ":" as written, whatever the machine's date and
            // time separators. "+00" matches the UTC conversion.
            return time.ToUniversalTime().ToString("yy/MM/dd,HH:mm:ss", CultureInfo.InvariantCulture) + "+00";
        }

        private void ConnectComplete(int status)
        {
            log.Debug("ConnectionComplete event received, status=" + status + ", SuplConnectionSucceeded=" + SuplConnectionSucceeded);
            // Only a successful connect without a SUPL success triggers a reset. It runs on its own thread
            // because the reset sleeps for seconds and would block the event source.
            if (status == MobileBroadbandListener.CONNECTION_SUCCEEDED && !SuplConnectionSucceeded)
            {
                var resetThread = new Thread(HandleConnectionComplete);
                resetThread.Start();
            }
        }

        /// <summary>
        /// The flag is tested and set under the lock, but the reset runs outside it. A second
        /// thread that arrives meanwhile returns at once instead of queuing a second reset.
        /// </summary>
        internal void HandleConnectionComplete()
        {
            lock (handlingConnectionCompleteLockObj)
            {
                if (AlreadyHandlingConnectionComplete)
                {
                    log.Debug("another thread is already handling the gps module resetting, no action taken");
                    return;
                }
                AlreadyHandlingConnectionComplete = true;
            }

            ReinitializeAfterEstablishedConnection();

            lock (handlingConnectionCompleteLockObj)
            {
                AlreadyHandlingConnectionComplete = false;
            }
            log.Debug("HandleConnectionComplete finished");
        }

        /// <summary>
        /// Does nothing when the reader has a valid fix. Otherwise each command waits for its
        /// acknowledgement, but a wait that times out does not stop the sequence. Any exception is
        /// logged as a warning and swallowed, so HandleConnectionComplete goes on to clear
        /// AlreadyHandlingConnectionComplete.
        /// </summary>
        internal virtual void ReinitializeAfterEstablishedConnection()
        {
            log.Debug("ReinitializeAfterEstablishedConnection started");
            try
            {
                if (IsNoFixAvailable())
                {
                    log.Debug("resetting gps module");
                    StopEngine();
                    WaitFor_OGPSEVT5(OGPSEVT5_TIMEOUT);
                    ResetEngine();
                    WaitFor_OK(OK_TIMEOUT);
                    StartEngine();
                }
            }
            catch (Exception ex)
            {
                log.Warn("unable to reset gps module, " + ex.Message);
            }
            finally
            {
                log.Debug("ReinitializeAfterEstablishedConnection finished");
            }
        }

        internal bool IsNoFixAvailable()
        {
            return !IsFixAvailable();
        }

        internal bool IsFixAvailable()
        {
            bool fixAvailable = false;
            Location location = gpsReader.GetLocation();
            // Only a valid fix counts. A null location means no fix.
            if (location != null
                && location.Status == (int)StatusType.ValidData)
            {
                fixAvailable = true;
            }
            log.Debug("IsFixAvailable=" + fixAvailable);
            return fixAvailable;
        }

        internal void WaitFor_OGPSEVT5(double timeout)
        {
            WaitForData(timeout, "OGPSEVT: 5", 1100, ActionThatHappened.EVT5);
        }

        internal void WaitFor_OK(double timeout)
        {
            WaitForData(timeout, "OK", 300, ActionThatHappened.OK);
        }

        /// <summary>
        /// An event stamped up to acceptedTimeBeforeThisCall ms before the call still counts, so a
        /// reply that came in just before the wait began is accepted. For OK (300), a call at
        /// 12:00:00.000 counts an OK stamped 11:59:59.750 but not one stamped 11:59:59.600. It
        /// checks once at the start, then once a second until maxTo has passed, so the real wait
        /// can exceed timeout by up to one sleep. On timeout it simply returns.
        /// </summary>
        private void WaitForData(double timeout, string data, int acceptedTimeBeforeThisCall, ActionThatHappened actionThatHappened)
        {
            log.Debug("Waiting max " + timeout + "ms for '" + data + "'");

            DateTime startTime = DateTime.Now;
            DateTime maxTo = startTime.AddMilliseconds(timeout);
            DateTime acceptedTimeForData = startTime.AddMilliseconds(-acceptedTimeBeforeThisCall);

            if (HasHappenedSince(actionThatHappened, acceptedTimeForData))
            {
                return;
            }

            while (maxTo >= DateTime.Now)
            {
                Thread.Sleep(1000);

                if (HasHappenedSince(actionThatHappened, acceptedTimeForData))
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Compares the stored time with the limit. Both stored times start as the default DateTime
        /// minimum, so nothing counts as having happened before the first matching data arrives.
        /// </summary>
        private bool HasHappenedSince(ActionThatHappened actionThatHappened, DateTime acceptedTimeForData)
        {
            switch (actionThatHappened)
            {
                case ActionThatHappened.OK:
                    if (this.OKReceivedTime >= acceptedTimeForData)
                    {
                        return true;
                    }
                    break;
                case ActionThatHappened.EVT5:
                    if (this.GpsModuleConnectionClosedTime >= acceptedTimeForData)
                    {
                        return true;
                    }
                    break;
            }
            return false;
        }

        internal void StartEngine()
        {
            controlPort.WriteATCommand("AT_OGPS=2"); //start engine
        }

        internal void StopEngine()
        {
            controlPort.WriteATCommand("AT_OGPS=0"); //stop engine
        }

        internal void ResetEngine()
        {
            controlPort.WriteATCommand("AT_OGPSCLEAR=\"COLD\",1");
        }

        /// <summary>
        /// Each test is a substring match on one received chunk, and the tests are independent, so
        /// one chunk can update several values. If a chunk holds both _OGPSEVT: 2 and _OGPSEVT: 1,
        /// the later test wins and SuplConnectionSucceeded ends true. Any text containing OK, even
        /// inside a longer reply, updates OKReceivedTime.
        /// </summary>
        internal void DataReceived(string data)
        {
            if (data.Contains("_OGPSEVT: 2"))
            {
                SuplConnectionSucceeded = false;
            }
            if (data.Contains("_OGPSEVT: 1"))
            {
                SuplConnectionSucceeded = true;
            }

            if (data.Contains("_OGPSEVT: 5"))
            {
                GpsModuleConnectionClosedTime = DateTime.Now;
            }

            if (data.Contains("OK"))
            {
                OKReceivedTime = DateTime.Now;
            }
        }

        #region IDisposable Members
        public void Dispose()
        {
            log.Debug("calling Dispose");
            Dispose(true);
            GC.SuppressFinalize(this);
            log.Debug("end Disposing");
        }

        /// <summary>
        /// Called with true from Dispose and with false from the finalizer; only the true path
        /// touches the port and listener, and only after a successful Initialize. The finally
        /// clears initialized, so a second Dispose does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            try
            {
                if (disposing && initialized)
                {
                    // The handlers go first, so a stop command that cannot be written leaves none.
                    controlPort.DataReceived -= DataReceived;
                    mbListener.OnConnectComplete -= ConnectComplete;
                    StopEngine();
                }
            }
            catch (Exception e)
            {
                log.Error("unable to dispose, " + e.Message);
            }
            finally
            {
                initialized = false;
            }
        }

        ~GpsInitializer()
        {
            Dispose(false);
        }
        #endregion
    }
}
