/*
 * Reads GPS positions from a serial port through the GpsToolsNET NmeaParser. Initialize must run
 * first: it disposes any earlier parser and builds a new one for the named port. StartListening
 * and StopListening switch the port on and off under listeningLockObj. GetLocation polls the
 * parser for a fix, copies valid fixes into lastKnownLocation, and otherwise reports a status
 * derived from the parser's ComStatus. IsValidNMEAStream turns listening on for a short check when
 * needed and restores the earlier state afterwards.
 */
using System;
using System.Linq;

using GpsToolsNET;

using log4net;

using Nokia.RallaLia.Gadget.Business.Properties;

using System.Threading;

namespace Nokia.RallaLia.Gadget.Business
{
    public class GpsToolsReader : IGPSReader, IDisposable
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(GpsToolsReader));
        /// <summary>
        /// Static, so it is read from settings once for the class, before any instance is built.
        /// </summary>
        private static readonly string licenceKey = Settings.Default.licenceKey;
        /// <summary>
        /// Passed to GetGpsFix as its wait limit. The settings default is 3000.
        /// </summary>
        private readonly Int32 fixTimeout = Settings.Default.fixTimeout;

        /// <summary>
        /// Starts invalid until GetLocation gets a valid fix. Later fixes overwrite its fields in
        /// place rather than replacing the object.
        /// </summary>
        private Location lastKnownLocation = Location.InvalidLocation();
        private NmeaParser objParser;

        /// <summary>
        /// Written under listeningLockObj and cleared by Dispose. It is volatile so that reads
        /// without the lock see the latest value.
        /// </summary>
        internal volatile bool isListening = false;
        /// <summary>
        /// Monitor locks are re-entrant. This lets IsValidNMEAStream call StartListening and
        /// StopListening while it already holds this lock.
        /// </summary>
        private readonly object listeningLockObj = new object();
        private bool disposed = false;

        public GpsToolsReader()
        {
            // The licence key is assigned before Initialize creates any NmeaParser.
            License license = new License();
            license.LicenseKey = licenceKey;
        }

        /// <summary>
        /// Initializes the nmeaParser based on the dataPortName provided.</summary>
        /// <param name="dataPortName"></param>
        public void Initialize(String dataPortName)
        {
            lock (listeningLockObj)
            {
                log.Debug("initializing gpsToolsReader, portName=" + dataPortName);

                // Dispose the eventually existing nmeaParser
                this.Dispose(true);

                // create and setup the GpsToolsNET.NmeaParser
                this.objParser = new NmeaParser();
                this.objParser.Parent = null;
                //Setup for WGS84 readings
                this.objParser.GpsDatum = Datum.WGS_84;
                this.objParser.BaudRate = 0;
                this.objParser.ComPort = SerialUtil.ParseComPort(dataPortName);
                // Parser events are switched off; this class reads data only by calling GetGpsFix
                // and GetComStatus.
                this.objParser.NoEvents = true;
                // Dispose(true) above sets disposed to true, so it is reset here. The next
                // Initialize or Dispose then releases this new parser instead of returning early.
                disposed = false;
            }
        }

        public void StartListening()
        {
            // Every exception is logged as a warning and swallowed, including the "not
            // initialized" one, so callers never see a failure. isListening then stays false.
            try
            {
                lock (listeningLockObj)
                {
                    if (objParser == null)
                    {
                        throw new ApplicationException("objParser not set. Try calling Initialize() first");
                    }
                    else if (isListening)
                    {
                        log.Debug("GpsTools is already listening");
                    }
                    else
                    {
                        // The port is enabled before the flag is set, so if enabling throws,
                        // isListening stays false.
                        objParser.PortEnabled = true;
                        isListening = true;
                        log.Debug("GpsTools started listening");
                    }
                }
            }
            catch (Exception ex)
            {
                log.Warn("unable to start listening, " + ex.Message);
            }
        }

        public void StopListening()
        {
            lock (listeningLockObj)
            {
                // Before Initialize there is nothing to stop, so the call is a no-op.
                if (objParser == null)
                {
                    // stay silent. No initialize executed yet
                    return;
                }
                    
                try
                {
                    if (isListening)
                    {
                        objParser.PortEnabled = false;
                        isListening = false;
                        log.Debug("GpsTools stopped listening");
                    }
                    else
                    {
                        log.Debug("GpsTools is already stopped");
                    }
                }
                catch (Exception ex)
                {
                    log.Warn("unable to stop listening, " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Retrieves a Gps.Location by asking first a GpsFix and then timeouting.</summary>
        public Location GetLocation()
        {
            lock (lastKnownLocation)
            {
               
                //by default the not-location is initialized to InvalidData
                Location location = GetLocationFromGpsFix();

                // Only a valid fix updates the cache. Its fields are copied one by one, so the
                // returned location and the cache stay separate objects.
                if (location.Status == (int)StatusType.ValidData)
                {
                    this.lastKnownLocation.Latitude = location.Latitude;
                    this.lastKnownLocation.Longitude = location.Longitude;
                    this.lastKnownLocation.Status = location.Status;
                    this.lastKnownLocation.Time = location.Time;
                    log.Debug("Fix received: " + location.Latitude + ", " + location.Longitude);
                }
                else
                {
                    // Example: with no fix but a valid NMEA stream, the status becomes
                    // UnavailableData; if the stream is not valid, it stays InvalidData.
                    location.Status = (int)GetStatus();

                    log.Debug("returning invalid location=" + location);
                }
                return location;
            }
        }


        /// <summary>
        /// Internal method to retrieve data from device</summary>
        internal virtual Location GetLocationFromGpsFix()
        {
            Location location = Location.InvalidLocation();
            // Blocks until a fix arrives or fixTimeout expires. A null result means no fix, and
            // the invalid default is returned.
            GpsFix gpsFix = objParser.GetGpsFix(fixTimeout, 2); // 2: 2D fix - 3: 3D fix
            if (gpsFix != null)
            {
                Position position = gpsFix.Position;
                location = Location.InvalidLocation();
                location.Latitude = position.Latitude;
                location.Longitude = position.Longitude;
                location.Status = (int)StatusType.ValidData;
                // The timestamp comes from the local clock when the fix is received, not from the
                // GPS data.
                location.Time = DateTime.Now;
            }
            return location;
        }
        
        /// <summary>
        ///  Queries the GPS receiver for a GpsToolsNET.ComStatus that retrieves status in a non-blocking way
        /// </summary>
        internal virtual StatusType GetStatus()
        {
            // Becomes UnavailableData only when a ComStatus exists and reports valid NMEA. A null
            // status counts as invalid.
            StatusType status = StatusType.InvalidData;
            ComStatus cStatus = objParser.GetComStatus();
            if (cStatus != null && cStatus.ValidNmea)
            {
                status = StatusType.UnavailableData;
            }
            return status;
        }


        /// <summary>
        /// this method access GetComStatus
        /// </summary>
        /// <returns>the validity of NMEA stream</returns>
        internal virtual bool IsValidNmeaStreamImmediateReturn()
        {
            return objParser.GetComStatus().ValidNmea;
        }

        /// <summary>
        /// The lock is held for the whole check, including the one-second retry, so other listening
        /// changes wait for it. The finally block restores the listening state that existed before
        /// the call.
        /// </summary>
        public bool IsValidNMEAStream()
        {
            lock (listeningLockObj)
            {
                bool previouslyListening = isListening;
                try
                {
                    // need to listen in order to get the status
                    if (!previouslyListening)
                    {
                        this.StartListening();
                    }

                    bool isValid = IsValidNmeaStreamImmediateReturn();
                    if (!isValid)
                    {
                        // If the first read is invalid, it is retried once after one second, so a
                        // stream that has only just been enabled gets time to deliver data.
                        Thread.Sleep(1000);
                        isValid = IsValidNmeaStreamImmediateReturn();
                    }

                    log.Debug("IsValidNMEAStream=" + isValid);

                    return isValid;
                }
                finally
                {
                    if (!previouslyListening)
                    {
                        this.StopListening();
                    }
                }
            }
        }

        /// <summary>
        /// return a copy of the last known location.
        /// </summary>
        public Location LastKnownLocation
        {
            get
            {
                // Returns a new Location each time, so callers cannot change the cached fields.
                return new Location(this.lastKnownLocation.Latitude,
                        this.lastKnownLocation.Longitude,
                        this.lastKnownLocation.Accuracy,
                        (StatusType)this.lastKnownLocation.Status,
                        this.lastKnownLocation.Time
                );
            }

            internal set
            {
                // Replaces the cached object itself, whereas GetLocation only updates its fields.
                this.lastKnownLocation = value;
            }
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

        /// <summary>
        /// Repeated calls return early with a warning. A failure to dispose the parser is logged,
        /// and the reader is still marked disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            log.Debug("calling Dispose");
            if (disposed)
            {
                // already disposed
                log.Warn("gpsTools is already disposed");
                return;
            }

            if (objParser != null)
            {
                log.Debug("disposing nmeaParser");
                try
                {
                    log.Debug("calling dispose nmeaParser");
                    objParser.Dispose();
                    log.Debug("dispose nmeaParser succeeded");
                }
                catch (Exception e)
                {
                    log.Warn("unable to dispose, " + e.Message);
                }
            }

            log.Debug("finished dispose nmeaParser");

            disposed = true;
            // Cleared so that, after a new Initialize, StartListening enables the port again
            // instead of treating it as already listening.
            isListening = false;
        }

        /// <summary>
        /// Calls Dispose(false), which goes through the same release path as an explicit Dispose.
        /// </summary>
        ~GpsToolsReader()
        {
            this.Dispose(false);
        }
        #endregion

    }
    
}
