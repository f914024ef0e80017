using System;

namespace Nokia.RallaLia.Gadget.Business {
    /// <summary>
    /// GPSService class
    /// </summary>
    public class GPSService : IGPSService, IDisposable {
        readonly IGPSReader reader;
        readonly GpsInitializer initializer;
        bool previouslyInitialized = false;

        public GPSService(IGPSReader reader, GpsInitializer initializer) {
            this.reader = reader;
            this.initializer = initializer;
        }
        
        /// <see cref="IGPSService.Initialize"/>
        public virtual void Initialize(string controlPort, string dataPort) {
            // On the first call the data port is tried alone, and the GPS is started over the
            // control port only when no valid NMEA stream arrives.
            if (!previouslyInitialized) {//try data port before initializing gps all together
                InitGPSReader(dataPort);
                if (!reader.IsValidNMEAStream()) {
                    initializer.Initialize(controlPort);
                }
                previouslyInitialized = true;
            }
            else {
                // On later calls the GPS is always started before the reader opens the data port.
                initializer.Initialize(controlPort);
                InitGPSReader(dataPort);
            }
        }

        private void InitGPSReader(string dataPort) {
            reader.Initialize(dataPort);
            reader.StartListening();
        }

        /// <see cref="IGPSService.IsValidNMEAStream"/>
        public virtual bool IsValidNMEAStream() {
            return reader.IsValidNMEAStream();
        }

        /// <see cref="IGPSService.GetLocation"/>
        public Location GetLocation() {
            return reader.GetLocation();
        }

        /// <see cref="IDisposable.Dispose"/>
        public virtual void Dispose() {
            // Stops the GPS over the control port before the reader stops listening.
            initializer.Dispose();
            reader.StopListening();
        }
    }
}
