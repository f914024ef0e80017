using System;

namespace Nokia.RallaLia.Gadget.Business {
    /// <summary>
    /// Stub for Unit tests of business layer.
    /// </summary>
    internal class HardwareDetectorBusinessStub : IHardwareDetector, IDisposable {

        /// <see cref="IHardwareDetector.Initialize"/>
        public void Initialize() {
        }

        private DeviceChangedHandler eventHandler;
        public event DeviceChangedHandler DeviceChanged {
            // Wrapping in a new delegate keeps removal working, since delegates compare by target
            // and method.
            add { eventHandler += new DeviceChangedHandler(value); }
            remove { eventHandler -= new DeviceChangedHandler(value); }
        }
        /// <see cref="IHardwareDetector.StartDeviceChangeWatcher"/>
        public void StartDeviceChangeWatcher() {
        }

        /// <see cref="IHardwareDetector.ValidHardware"/>
        public bool ValidHardware {
            // Always reports valid hardware so tests can run without a GPS module.
            get { return true; }
        }

        /// <see cref="IHardwareDetector.GPSDataSerialPortName"/>
        public string GPSDataSerialPortName {
            // Empty port names; the services receiving them must cope with this in test mode.
            get { return ""; }
        }

        /// <see cref="IHardwareDetector.GPSControlSerialPortName"/>
        public string GPSControlSerialPortName {
            get { return ""; }
        }

        /// <see cref="IHardwareDetector.GPSControlSerialPort"/>
        public ISerialPort GPSControlSerialPort {
            get { return null; }
        }

        /// <see cref="IDisposable.Dispose"/>
        public void Dispose() {
        }
    }
}
