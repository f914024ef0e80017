using System;
using log4net;

namespace Nokia.RallaLia.Gadget.Business
{
    /// <summary>
    /// Service to retrieve location information. 
    /// This class trigger the location polling in initialization 
    /// and provide access to the <see cref="CurrentLocation"/> based on GPS.
    /// </summary>
    public class LocationService : ILocationService, IDisposable
    {
        private readonly LocationPoller locationPoller;
        private readonly ILocationPersister locationPersister;
        private NewLocatioHandler newLocationHandler;
        private bool previouslyInitialized;

        //For log
        static private readonly ILog log = LogManager.GetLogger(typeof(LocationService));

        public LocationService(LocationPoller locationPoller, ILocationPersister locationPersister)
        {
            this.locationPoller = locationPoller;
            this.locationPersister = locationPersister;
        }

        public Location CurrentLocation
        {
            get 
            {
                // delegate the request to the locationPoller
                return locationPoller.CurrentLocation;
            }
        }

        public bool IsPreviousLocationAvailable()
        {
            return locationPersister.IsLocationAvailable();
        }

        public void Initialize()
        {
            // delegate the initialization to the locationPoller
            InitLocationPoller();
            
        }

        private void InitLocationPoller()
        {
            // The flag keeps repeated Initialize calls from subscribing the handler more than
            // once, so the first fix is persisted once per subscription; polling is restarted on
            // every call.
            if (!previouslyInitialized)
            {
                newLocationHandler = PersistVeryFirstLocation;
                locationPoller.NewLocation += newLocationHandler;
                previouslyInitialized = true;
            }
            locationPoller.StartPolling();
        }

        /// <summary>
        /// Only a fix with ValidData status is stored, and only while the persister holds no
        /// location, so the first valid fix is kept and later ones never overwrite it.
        /// </summary>
        private void PersistVeryFirstLocation(Location location)
        {
            if (location.Status == (int)StatusType.ValidData)
            {
                if (!locationPersister.IsLocationAvailable())
                {
                    locationPersister.UpdateLocation(location);
                }
            }
        }

        /// <summary>
        /// Errors are logged, not rethrown, so Dispose does not throw; the finally block resets the
        /// flag even when stopping fails, letting a later Initialize subscribe again.
        /// </summary>
        public virtual void Dispose()
        {
            try
            {
                locationPoller.StopPolling();
                if (newLocationHandler != null)
                {
                    log.Debug("unregistering newLocationHandler");
                    // Unsubscribing needs the same delegate instance that was added, which is why
                    // the handler is kept in a field.
                    locationPoller.NewLocation -= newLocationHandler;
                }
            }
            catch (Exception ex)
            {
                log.Error("unable to dispose, " + ex.Message);
            }
            finally
            {
                previouslyInitialized = false;
            }
        }
    }
}
