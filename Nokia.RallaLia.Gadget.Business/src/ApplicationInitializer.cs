using System;
using log4net;
using Nokia.RallaLia.Gadget.Business.Properties;

namespace Nokia.RallaLia.Gadget.Business {
    /// <summary>
    /// Application Initializer.
    /// </summary>
    public class ApplicationInitializer : IDisposable {
        bool initialized = false;
        static readonly ILog log = LogManager.GetLogger(typeof(ApplicationInitializer));

        readonly IHardwareDetector hardwareDetector;
        readonly ILocationService locationService;
        readonly IGPSService gpsService;

        bool initializing = false;

        public IHardwareDetector HardwareDetector {
            get { return hardwareDetector; }
        }

        int sleepTimeOnReinitialize = Settings.Default.sleepTimeOnReinitialize; 
        int sleepTimeBeforeCheckingNMEA = Settings.Default.sleepTimeBeforeCheckingNMEA;
        readonly object initializeLockObj = new object();

        internal ApplicationInitializer(IHardwareDetector hardwareDetector, ILocationService locationService, IGPSService gpsService) {
            this.locationService = locationService;
            this.hardwareDetector = hardwareDetector;
            this.gpsService = gpsService;
        }

        internal virtual void Initialize() {
            lock (initializeLockObj) {
                log.Debug("start initializing");
                // Later calls return at once, even if the first attempt failed.
                if (initialized) {
                    log.Debug("initialized already, returning");
                    return;
                }
                initializing = true;
                try {
                    // The handler is attached before ports are read, and the watcher starts only
                    // after GPS setup, so no device event can arrive mid-setup.
                    InitHardwareDetector(new DeviceChangedHandler(ReinitializeOnDeviceChange));
                    gpsService.Initialize(hardwareDetector.GPSControlSerialPortName, hardwareDetector.GPSDataSerialPortName);
                    InitDeviceChangeWatcher();
                    locationService.Initialize();
                    log.Debug("end initializing");
                }
                catch (Exception e) {
                    log.Error("initialization error, " + e.Message);
                }
                finally {
                    initializing = false;
                    // Set in finally, so a failed initialization is still marked done and is not
                    // retried by Initialize.
                    initialized = true;
                }
            }
        }

        internal virtual bool IsInitializing() {
            return initializing;
        }

        private void InitHardwareDetector(DeviceChangedHandler eventHandlers) {
            InitHardwareDetector(); //initialize hardware
            hardwareDetector.DeviceChanged += eventHandlers;
        }

        private void InitHardwareDetector() {
            hardwareDetector.Initialize();
        }

        private void InitDeviceChangeWatcher() {
            hardwareDetector.StartDeviceChangeWatcher();
        }

        /// <summary>
        /// Reinitialize the wmi and hardware detector, called on hardware events.
        /// </summary>
        internal void ReinitializeOnDeviceChange() {
            // Shares the lock with Initialize, so a device event waits until the initial setup
            // completes.
            lock (initializeLockObj) {
                log.Debug("start reinitializing on device change event");
                initializing = true;
                try {
                    log.Debug("waiting " + sleepTimeBeforeCheckingNMEA + "ms before checking the nmea stream");
                    // Give the device time to settle before checking whether the existing NMEA
                    // stream survived the change.
                    System.Threading.Thread.Sleep(sleepTimeBeforeCheckingNMEA);
                    if (gpsService.IsValidNMEAStream()) {
                        log.Debug("NMEA stream available, no need to reinitialize");
                    }
                    else {
                        // Location service is stopped before the GPS it reads from.
                        locationService.Dispose();
                        gpsService.Dispose();

                        log.Debug("waiting " + sleepTimeOnReinitialize + "ms before initializing wmi");
                        System.Threading.Thread.Sleep(sleepTimeOnReinitialize);

                        // Only the detector is reinitialized here; the DeviceChanged handler is
                        // not added again, so it is not attached twice.
                        InitHardwareDetector();
                        gpsService.Initialize(hardwareDetector.GPSControlSerialPortName, hardwareDetector.GPSDataSerialPortName);
                        locationService.Initialize();
                    }
                    log.Debug("end handling device change event");
                }
                catch (Exception e) {
                    log.Warn("ReinitializeOnDeviceChange failed, " + e.Message);
                }
                finally {
                    initializing = false;
                }
            }
        }

        public virtual void Dispose() {
            // Clears the flag so a later Initialize runs again, and removes the DeviceChanged
            // handler that Initialize attaches again.
            hardwareDetector.DeviceChanged -= new DeviceChangedHandler(ReinitializeOnDeviceChange);
            initialized = false;
        }


        #region Test helpers

        internal int SleepTimeOnReinitialize {
            set { this.sleepTimeOnReinitialize = value; }
        }

        internal int SleepTimeBeforeCheckingNMEA {
            set { this.sleepTimeBeforeCheckingNMEA = value; }
        }
        #endregion
    }
}
