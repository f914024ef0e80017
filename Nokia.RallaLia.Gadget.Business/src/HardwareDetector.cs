/*
 * Finds the GPS data and control serial port names and a hardware validity flag, and passes device
 * change notifications on to its own subscribers. Initialize reads the port names from the WMI
 * persister and the validity flag from the registry persister once. The properties return those
 * stored values and are null or false until Initialize has run. StartDeviceChangeWatcher connects
 * the watcher to OnDeviceChanged, which raises DeviceChanged with no arguments.
 */
using System;
using log4net;

namespace Nokia.RallaLia.Gadget.Business
{
    public class HardwareDetector : IHardwareDetector, IDisposable
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(HardwareDetector));

        public event DeviceChangedHandler DeviceChanged;
        private readonly WMIPersister wmiPersister;
        private readonly RegistryPersister registryPersister;
        private readonly Win32_DeviceChangeWatcher deviceChangeWatcher;
        private string dataInterfacePortDetected;
        private string controlInterfacePortDetected;
        private bool validHardware = false;

        /// <summary>
        /// The public constructor builds the default persisters and watcher; the internal one takes
        /// them from the caller.
        /// </summary>
        public HardwareDetector()
            : this(new RegistryPersister(),
            new WMIPersister(),
            new Win32_DeviceChangeWatcher())
        {
        }

        internal HardwareDetector(RegistryPersister registryPersister,
                                    WMIPersister wmiPersister,
                                    Win32_DeviceChangeWatcher deviceChangeWatcher)
        {
            this.registryPersister = registryPersister;
            this.wmiPersister = wmiPersister;
            this.deviceChangeWatcher = deviceChangeWatcher;
        }

        public virtual void Initialize()
        {
            log.Debug("Initializing wmiPersister");
            // wmiPersister is initialized before its port name properties are read.
            wmiPersister.Initialize();

            log.Debug("Detecting GPS data port ...");
            this.dataInterfacePortDetected = wmiPersister.DataInterfacePortName;
            log.Debug("GPS data port: " + dataInterfacePortDetected);

            log.Debug("Detecting GPS control port ...");
            this.controlInterfacePortDetected = wmiPersister.ControlInterfacePortName;
            log.Debug("GPS control port: " + controlInterfacePortDetected);

            log.Debug("Detecting Valid Hardware ...");
            this.validHardware = registryPersister.IsValidHardware();
            log.Debug("ValidHardware=" + this.validHardware);
        }

        public void StartDeviceChangeWatcher()
        {
            log.Debug("Start watching device card change events ...");
            // Each call attaches another OnDeviceChanged handler before starting the watcher.
            deviceChangeWatcher.DeviceChanged += OnDeviceChanged;
            deviceChangeWatcher.StartWatching();
        }

        private void OnDeviceChanged(EventArgs e)
        {
            log.Debug("OnDeviceChanged called");
            // The watcher's EventArgs are dropped, so subscribers must query the ports again.
            // Read once, so a subscriber leaving on another thread cannot null it before the call.
            DeviceChangedHandler subscribers = DeviceChanged;
            if (subscribers != null)
            {
                subscribers();
            }
        }

        public bool ValidHardware { get { return this.validHardware; } }
        public string GPSDataSerialPortName { get { return this.dataInterfacePortDetected; } }
        public string GPSControlSerialPortName { get { return this.controlInterfacePortDetected; } }

        #region IDisposable Members
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the watcher whatever the value of disposing. An exception from it is logged and
        /// not rethrown.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            log.Debug("calling Dispose");
            try
            {
                this.deviceChangeWatcher.Dispose();
            }
            catch (Exception e)
            {
                log.Error("unable to dispose, " + e.Message);
            }
        }

        ~HardwareDetector()
        {
            Dispose(false);
        }
        #endregion
    }
}
