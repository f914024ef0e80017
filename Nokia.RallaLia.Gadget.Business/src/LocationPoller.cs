using System;
using System.Threading;
using log4net;

namespace Nokia.RallaLia.Gadget.Business {
    /// <summary>
    /// Polls the GPS device for a Location
    /// </summary>
    public class LocationPoller : IDisposable {
        static readonly ILog log = LogManager.GetLogger(typeof(LocationPoller));

        bool isLocationPollingRunning = false;
        // The latest polling thread; one that a later StartPolling replaced stops at its next check.
        Thread pollingThread;
        internal bool IsListening { get; private set; }

        readonly IGPSService gpsService;
        public event NewLocatioHandler NewLocation;

        Location currentLocation = Location.InvalidLocation();
        
        internal LocationPoller(IGPSService gpsService) {
            this.gpsService = gpsService;
        }

        /// <summary>
        /// starts polling for a new location
        /// </summary>
        public virtual void StartPolling() {
            log.Debug("start polling");
            // The flag is not synchronized, so two threads calling at once could both start a
            // polling thread.
            if (isLocationPollingRunning) {
                log.Debug("polling already running");
                return;
            }
            //initialize polling thread with STA
            isLocationPollingRunning = true;
            Thread computationThread = 
                new Thread(new ThreadStart(RunLocationPolling));
            pollingThread = computationThread;
            // The polling thread is single-threaded apartment, matching the COM-hosted widget.
            computationThread.SetApartmentState(ApartmentState.STA);
            //kick off the polling thread
            computationThread.Start();
        }

        /// <summary>
        /// stops polling for a new location
        /// </summary>
        public void StopPolling() {
            log.Debug("stopping polling");
            // Only clears the flag; the thread stops after its current read or after the sleep of
            // up to 7.5 seconds.
            isLocationPollingRunning = false;
        }
        
        private void RunLocationPolling() {
            while (isLocationPollingRunning && pollingThread == Thread.CurrentThread) {
                ListenToLocation();
                if (isLocationPollingRunning) {
                    log.Debug("sleeping 7500");
                    Thread.Sleep(7500);
                }
            }
            log.Debug("polling stopped");
        }

        private void ListenToLocation() {
            try {
                IsListening = true;
                // With no subscriber the GPS is not queried at all and currentLocation stays
                // unchanged.
                if (NewLocation != null) {
                    currentLocation = gpsService.GetLocation();
                    NewLocation(currentLocation);
                }
            }
            catch (Exception e) {
                // A failed read is logged and the loop keeps polling.
                log.Error("unable to listen to location, " + e.Message);
            }
            finally {
                IsListening = false;
            }
        }

        /// <summary>
        /// Gets the current Location
        /// </summary>
        public Location CurrentLocation {
            get { return currentLocation; }
        }

        public void Dispose() {
            StopPolling();
        }
    }
}
