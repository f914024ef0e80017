using Nokia.RallaLia.Gadget.Business;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using log4net;
using log4net.Appender;

namespace Nokia.RallaLia.Gadget.Business {
    /// <summary>
    /// Dependency Management class.
    /// 
    /// there can be only 1 instance of this class running.
    /// </summary>
    public class DependencyManagement {
        ///all dependency names
        internal readonly OrderedDictionary dependencies = new OrderedDictionary();

        readonly IList<Guid> runningGadgets = new List<Guid>();
        
        protected DependencyManagement() {
            //create components
            var gpsReader = new GpsToolsReader();
            // Insertion order is the construction order, and Dispose walks it backwards, so each
            // component is disposed before the ones it was built from.
            dependencies.Add("gpsReader", gpsReader);

            var hardwareDetector = new HardwareDetector();
            dependencies.Add("hardwareDetector", hardwareDetector);

            var mbListener = new MobileBroadbandListener();
            dependencies.Add("mbListener", mbListener);

            var ciPort = new SerialNETSerialPort();
            dependencies.Add("ciPort", ciPort);

            // The initializer shares the same port, listener and reader instances registered
            // above, so anything fetched through the getters talks to the same hardware objects.
            var gpsInitializer = new GpsInitializer(ciPort, mbListener, gpsReader);
            dependencies.Add("gpsInitializer", gpsInitializer);

            var gpsService = new GPSService(gpsReader, gpsInitializer);
            dependencies.Add("gpsService", gpsService);

            var locationPoller = new LocationPoller(gpsService);
            dependencies.Add("locationPoller", locationPoller);

            var locationPersister = new FileSystemLocationPersister();
            var locationService = new LocationService(locationPoller, locationPersister);
            dependencies.Add("locationService", locationService);

            var applicationInit = new ApplicationInitializer(hardwareDetector, locationService, gpsService);
            dependencies.Add("appInitializer", applicationInit);
            // A second initializer over a stub detector that always reports valid hardware with
            // empty port names, but sharing the real location and GPS services.
            var applicationInitTest = new ApplicationInitializer(new HardwareDetectorBusinessStub(), locationService, gpsService);
            dependencies.Add("appInitializerTest", applicationInitTest);
        }

        /// <summary>
        /// get instance of singleton class
        /// 
        /// make sure to call UnRegister to remove references after use.
        /// </summary>
        public static DependencyManagement Instance {
            // Built once by the static initializer below; every ComponentFacade created through
            // its default constructor shares this one instance.
            get { return instance; }
        }
        
        /// <summary>
        /// Register's dependencies
        /// </summary>
        /// <param name="guid"></param>
        public void Register(Guid guid) {
            // Registering the same id twice is ignored, so the count reflects distinct gadgets.
            if (!runningGadgets.Contains(guid)) {
                runningGadgets.Add(guid);
                log.Debug("registering " + guid + " count now at " + runningGadgets.Count);
            }
        }

        /// <summary>
        /// Removes dependencies
        /// </summary>
        public virtual void UnRegister(Guid guid) {
            // Unregistering an unknown id is harmless, but it still reaches the count check below.
            if (runningGadgets.Contains(guid)) {
                runningGadgets.Remove(guid);
                log.Debug("unregistering " + guid + " count now at " + runningGadgets.Count);
            }

            // When the last gadget leaves, every component is disposed, while the singleton and
            // its dictionary stay in place for the life of the process.
            if (runningGadgets.Count == 0) {
                Dispose();
            }
        }
        
        /// <summary>
        /// Dispose dependencies.
        /// 
        /// call when no references are left in dependency management needed.
        /// </summary>
        internal void Dispose() {
            OrderedDictionary reverseDependencies = GetReverseOrder();
            foreach (DictionaryEntry entry in reverseDependencies) {
                log.Debug("Disposing " + entry.Key);
                // The cast throws if a registered value does not implement IDisposable; that
                // exception is outside the try below and ends the loop early.
                var toBeDisposed = (IDisposable)entry.Value;
                if (toBeDisposed != null) {
                    // A failing Dispose is only logged, so one component cannot stop the rest from
                    // being disposed.
                    try {
                        toBeDisposed.Dispose();
                        log.Debug(entry.Key + " disposed ");
                    }
                    catch (Exception e) {
                        log.Warn("unable to dispose " + entry.Key + ", " + e.Message);
                    }

                }
            }
        }

        /// <summary>
        /// OrderedDictionary has no reverse enumeration, so the entries are copied into a list,
        /// reversed and re-added.
        /// </summary>
        private OrderedDictionary GetReverseOrder() {
            List<DictionaryEntry> list = new List<DictionaryEntry>();
            foreach (DictionaryEntry entry in dependencies) {
                list.Add(entry);
            }
            list.Reverse();
            //now create a new OrderedDictionary
            OrderedDictionary reverse = new OrderedDictionary();
            foreach (DictionaryEntry entry in list) {
                reverse.Add(entry.Key, entry.Value);
            }
            return reverse;
        }


        #region GetDependency methods

        /// <summary>
        /// Gets IGPSReader 
        /// </summary>
        public IGPSReader IGPSReader {
            get { return (IGPSReader)dependencies["gpsReader"]; }
        }

        /// <summary>
        /// Gets IHardwareDetector
        /// </summary>
        public IHardwareDetector HardwareDetector {
            get { return (IHardwareDetector)dependencies["hardwareDetector"]; }
            internal set {
                // Remove then Add moves the key to the end, so a replaced detector is disposed
                // first rather than in its original slot.
                dependencies.Remove("hardwareDetector");
                dependencies.Add("hardwareDetector", value);
            }
        }

        /// <summary>
        /// Gets LocationPoller
        /// </summary>
        public LocationPoller LocationPoller {
            get { return (LocationPoller)dependencies["locationPoller"]; }
        }

        /// <summary>
        /// Gets GpsInitializer
        /// </summary>
        public GpsInitializer GpsInitializer {
            get { return (GpsInitializer)dependencies["gpsInitializer"]; }
        }

        /// <summary>
        /// Gets ApplicationInitializer
        /// </summary>
        public ApplicationInitializer ApplicationInitializer {
            get { return (ApplicationInitializer)dependencies["appInitializer"]; }
        }

        /// <summary>
        /// Gets ApplicationInitializer in test mode
        /// </summary>
        public ApplicationInitializer ApplicationInitializerTest {
            get { return (ApplicationInitializer)dependencies["appInitializerTest"]; }
        }

        /// <summary>
        /// Gets MobileBroadbandListener
        /// </summary>
        public MobileBroadbandListener MobileBroadbandListener {
            get { return (MobileBroadbandListener)dependencies["mbListener"]; }
        }

        /// <summary>
        /// Gets LocationService
        /// </summary>
        public ILocationService LocationService {
            get { return (ILocationService)dependencies["locationService"]; }
        }

        /// <summary>
        /// Gets GPSService
        /// </summary>
        public IGPSService GPSService {
            get { return (IGPSService)dependencies["gpsService"]; }
        }

        #endregion

        static readonly ILog log = LogManager.GetLogger(typeof(DependencyManagement));

        /// <summary>
        /// Declared after log, so log is already set when the constructor runs.
        /// </summary>
        static readonly DependencyManagement instance = new DependencyManagement();
    }
}
