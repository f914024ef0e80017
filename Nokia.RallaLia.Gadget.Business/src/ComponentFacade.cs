using System;
using System.Runtime.InteropServices;
using System.Diagnostics;
using log4net;

namespace Nokia.RallaLia.Gadget.Business {
    /// <summary>
    /// Facade for the COM Interop.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("Nokia.RallaLiaGadget.ComponentFacade")]
    [Guid("9c66b338-df5d-4cd9-81c7-bb5305d3b538")]
    [ComVisible(true)]
    public class ComponentFacade {
        static readonly ILog log = LogManager.GetLogger(typeof(ComponentFacade));
        readonly Guid instanceId = Guid.NewGuid();
        readonly DependencyManagement dm;
        readonly ApplicationInitializer appInitializer;
        readonly IHardwareDetector hardwareDetector;
        readonly ILocationService locationService;

        /// <summary>
        /// Runs once before any facade exists, so logging is set up before the dependency singleton
        /// writes its first log line.
        /// </summary>
        static ComponentFacade() {
            //load logging
            Log4NetUtil.InitLog4Net();
            Log4NetUtil.LogAssemblyVersion();
        }

        /// <summary>
        /// constructor
        /// </summary>
        public ComponentFacade() : 
            this(DependencyManagement.Instance.ApplicationInitializer, DependencyManagement.Instance.HardwareDetector, DependencyManagement.Instance.LocationService, DependencyManagement.Instance) {   
            log.Debug("new ComponentFacade instance created, guid=" + instanceId);
            // Only this constructor registers, so facades made through the test constructor never
            // count toward disposal.
            dm.Register(instanceId);
        }

        /// <summary>
        /// Test constructor
        /// </summary>
        public ComponentFacade(ApplicationInitializer appInitializer, IHardwareDetector hardwareDetector, 
                               ILocationService locationService, DependencyManagement dm) {
            this.appInitializer = appInitializer;
            this.hardwareDetector = hardwareDetector;
            this.locationService = locationService;
            this.dm = dm;
        }
        
        /// <summary>
        /// Initializes the business logic
        /// </summary>
        /// <param name="testMode">Flag set to true when in test_mode</param>
        public void Initialize(Boolean testMode) {
            log.Debug("Initialize called for guid=" + instanceId);
            if (testMode) {
                // Test mode runs the dependency manager's test initializer, over a stub detector
                // with valid hardware and empty port names, instead of the real one.
                dm.ApplicationInitializerTest.Initialize();
                return;
            }
            appInitializer.Initialize();
        }

        /// <summary>
        /// Indicates whether the current hardware is valid
        /// </summary>
        public Boolean ValidHardware {
            get {
                bool validHardware = hardwareDetector.ValidHardware;
                log.Debug("check for Valid Hardware returned " + validHardware);
                return validHardware;
            }
        }

        /// <summary>
        /// Retrieves the current Location
        /// </summary>
        public Location CurrentLocation { 
            get { return locationService.CurrentLocation; }
        }

        /// <summary>
        /// Indicates whether a previously found location is available
        /// </summary>
        public Boolean IsPreviousLocationAvailable() {
            return locationService.IsPreviousLocationAvailable();
        }

        public void Close() {
            // Closing the last registered facade disposes every shared component, even if other
            // unregistered facades still hold them.
            dm.UnRegister(instanceId);
        }
    }
}
