using System;
using System.Linq;

using System.Management;
using System.Threading;

using log4net;

namespace Nokia.RallaLia.Gadget.Business
{
    /// <summary>
    /// Watches WMI Win32_DeviceChangeEvent on a background thread. It raises DeviceChanged when a
    /// device arrival follows a removal within 3 s, and at most once every 20 s.
    /// </summary>
    public class Win32_DeviceChangeWatcher : IDisposable
    {

        private static readonly ILog log = LogManager.GetLogger(typeof(Win32_DeviceChangeWatcher));

        private readonly Object deviceEventTimeLock = new object();

        // http://msdn.microsoft.com/en-us/library/aa394364(v=VS.85).aspx
        internal enum EventType : ushort
        {
            /// <summary>
            /// Numbered 1 to 4 to match the EventType values of Win32_DeviceChangeEvent. Only
            /// DeviceArrival (2) and DeviceRemoval (3) are handled.
            /// </summary>
            ConfigurationChanged = 1,
            DeviceArrival,
            DeviceRemoval,
            Docking

        }

        // polling interval and timeout used by the watcher when checking for new events
        private const int TIMEOUT_IN_SECONDS = 3;

        /// <summary>
        /// TIME_CREATED counts 100-nanosecond intervals, so 1 s is 10,000,000. The 3 s window is
        /// 30,000,000 and the 20 s gap is 200,000,000.
        /// </summary>
        internal const uint TIMES_TO_100_NANOSECONDS = 10000000;

        /// <summary>
        /// this is the time to wait between the arrival of a removal event
        /// and a arrival event in order for the device insertion event to be fired
        /// i.e. for the USB port to be ready
        /// </summary>
        internal const uint REMOVAL_ARRIVAL_EVENTS_CLOSE_ENOUGH_IN_SECONDS = 3;

        /// <summary>
        /// this is the time to wait before sending the device inserted event
        /// to make sure application does not receive 2 sequential device changed event
        /// for only a single USB insertion operation
        /// </summary>
        internal const uint DEVICE_CHANGED_AND_ARRIVAL_EVENTS_TOO_CLOSE_IN_SECONDS = 20;

        /// <summary>
        /// Zero means no such event has been seen yet.
        /// </summary>
        private UInt64 deviceArrivalEventTime = 0;
        private UInt64 deviceRemovalEventTime = 0;
        private UInt64 deviceChangeEventSentTime = 0;

        /// <summary>
        /// WMI watcher for device change events
        /// </summary>
        private ManagementEventWatcher m_watcher;
        /// <summary>
        /// Volatile because StopWatching sets it on another thread while the listening loop reads
        /// it.
        /// </summary>
        private volatile bool m_WatcherShouldStop = false;


        public delegate void DeviceInsertedEventHandler(EventArgs e);

        public event DeviceInsertedEventHandler DeviceChanged
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                deviceChanged += value;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                deviceChanged -= value;
            }
        }

        private event DeviceInsertedEventHandler deviceChanged;

        /// <summary>
        /// Starts watching the device change events
        /// </summary>
        public virtual void StartWatching()
        {
            // Once stopped, an instance never starts again.
            if (m_WatcherShouldStop)
            {
                return;
            }
            m_WatcherShouldStop = false;
            // WITHIN 3 makes WMI poll every 3 s. The 3 s timeout makes WaitForNextEvent throw
            // ManagementException, so the loop checks the stop flag at least that often. A block
            // size of 1 delivers events one at a time.
            EventQuery query = new EventQuery("select * from Win32_DeviceChangeEvent within " + TIMEOUT_IN_SECONDS);
            this.m_watcher = new ManagementEventWatcher(query);
            this.m_watcher.Options = new EventWatcherOptions(null, new TimeSpan(0, 0, TIMEOUT_IN_SECONDS), 1);

            // activate the watcher in a new thread
            new Thread(new ThreadStart(StartListeningToEvents)).Start();

        }


        private void StartListeningToEvents()
        {
            try
            {
                while (!m_WatcherShouldStop)
                {
                    try
                    {

                        ManagementBaseObject watch = this.m_watcher.WaitForNextEvent();
                        if (watch != null)
                        {
                            lock (deviceEventTimeLock)
                            {
                                PropertyData eventTypeObj = watch.Properties["EventType"];
                                // EventType is a uint16 in WMI, which matches the enum's ushort
                                // base, so the unboxing cast succeeds.
                                EventType eventType = (EventType)eventTypeObj.Value;
                                UInt64 timeCreated = UInt64.Parse(watch.Properties["TIME_CREATED"].Value.ToString());
                                log.Debug("event received. " + "EventType=" + eventType + ", timeCreated=" + timeCreated);
                                // Events with a zero time are skipped, because zero marks an event
                                // as not received.
                                if (timeCreated > 0)
                                {
                                    handleEvent(eventType, timeCreated);
                                }
                            }
                        }
                    }
                    catch (ManagementException)
                    {
                        // normal flow in order to do timeout
                    }
                    catch (Exception e)
                    {
                        log.Warn("unable to process EventArrived " + e + ", " + e.Message);
                    }
                }
            }
            finally
            {
                try
                {
                    log.Debug("stopping the watcher");
                    // Runs on the watcher thread once the loop notices the flag. That can be up to
                    // one timeout after StopWatching.
                    this.m_watcher.Stop();
                }
                catch (Exception e)
                {
                    // it may have not been connected yet in case the program starts and stops quickly
                    // without client side connection
                    log.Error("unable to stop ManagementEventWatcher, " + e.Message);
                }
            }
        }
        
        internal void handleEvent(EventType eventType, UInt64 timeCreated)
        {
            // Other event types are ignored. A removal only records its time.
            switch (eventType)
            {
                case EventType.DeviceRemoval:
                    this.deviceRemovalEventTime = timeCreated;
                    break;

                case EventType.DeviceArrival:
                    this.deviceArrivalEventTime = timeCreated;
                    // Example: a removal at T and an arrival at T + 2 s differ by 20,000,000,
                    // which is under 30,000,000, so the event fires. Another such pair within 20 s
                    // of that firing is suppressed.
                    if (IsRemovalEventReceived() &&
                            IsArrivalEventCloseEnoughToRemoval() &&
                            !IsDeviceChangedEventTooClose())
                    {
                        this.deviceChangeEventSentTime = timeCreated;
                        log.Debug("firing DeviceChanged event at " + this.deviceChangeEventSentTime);
                        // invoke event into a separate thread to
                        // send the signal to the subscribers before delay
                        new Thread(new ThreadStart(FireDeviceChangeEvent)).Start();
                    }
                    break;
            }
        }

        internal void FireDeviceChangeEvent()
        {
             
            // Runs on its own thread, outside deviceEventTimeLock, so slow subscribers do not
            // delay event processing.
            // Read once, so a subscriber leaving on another thread cannot null it before the call.
            DeviceInsertedEventHandler subscribers = this.deviceChanged;
            if (subscribers != null)
            {
                subscribers(new EventArgs());
            }
        }


        private bool IsRemovalEventReceived()
        {
            return (this.deviceRemovalEventTime != 0);
        }

        private bool IsArrivalEventCloseEnoughToRemoval()
        {
            // The subtraction is unsigned and happens before conversion. An arrival older than the
            // removal wraps to a huge value and fails the upper bound. The >= 0 test alone never
            // rejects it.
            double diffIn100Nanoseconds = this.deviceArrivalEventTime - this.deviceRemovalEventTime;
            return diffIn100Nanoseconds >= 0 && diffIn100Nanoseconds < (REMOVAL_ARRIVAL_EVENTS_CLOSE_ENOUGH_IN_SECONDS * TIMES_TO_100_NANOSECONDS);
        }

        private bool IsDeviceChangedEventTooClose()
        {
            // The first qualifying arrival is never suppressed.
            if (this.deviceChangeEventSentTime == 0)
            {
                return false;
            }

            double diffIn100Nanoseconds = this.deviceArrivalEventTime - this.deviceChangeEventSentTime;
            return diffIn100Nanoseconds < (DEVICE_CHANGED_AND_ARRIVAL_EVENTS_TOO_CLOSE_IN_SECONDS * TIMES_TO_100_NANOSECONDS);
        }


        public void StopWatching()
        {
            log.Debug("StopWatching called");
            // Only sets the flag. The loop exits and stops the watcher within one 3 s timeout.
            m_WatcherShouldStop = true;
        }

        #region IDisposable methods

        /// <summary>
        /// IDisposable pattern
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            log.Debug("calling Dispose");
            try
            {
                // if watcher != null then it's running and must be stopped
                if (m_watcher != null)
                {
                    this.StopWatching();
                }
            }
            catch (Exception e)
            {
                // it may have not been connected yet in case the program starts and stops quickly
                // without client side connection
                log.Error("unable to dispose, " + e.Message);
            }

        }

        ~Win32_DeviceChangeWatcher()
        {
            this.Dispose(false);
        }

        #endregion

    }
}
