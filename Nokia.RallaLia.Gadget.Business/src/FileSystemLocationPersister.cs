using System;
using System.Linq;
using System.IO;
using System.Globalization;
using log4net;

namespace Nokia.RallaLia.Gadget.Business {
    /// <summary>
    /// Location Persister that uses the File System to persist Locations
    /// </summary>
    public class FileSystemLocationPersister : ILocationPersister {
        static readonly ILog log = LogManager.GetLogger(typeof(FileSystemLocationPersister));
        static readonly String filePath;
        Location locationCache;
        static FileSystemLocationPersister() {
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            // One fixed file in the user's roaming application data folder, shared by all gadget
            // instances.
            filePath = Path.Combine(folder, "rallaliagadget.txt");
        }
        
        /// <summary>
        /// {@inherits ILocationPersister}
        /// </summary>
        public void UpdateLocation(Location location) {
            log.Debug("updating location, location=" + location);
            try {
                // StreamWriter overwrites the file, so only the latest location is kept.
                using (TextWriter writer = new StreamWriter(filePath)) {
                    // Invariant culture keeps the decimal separator a dot, so the file reads back
                    // the same under any user locale.
                    writer.WriteLine(location.Latitude.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    writer.WriteLine(location.Longitude.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    writer.WriteLine(location.Accuracy.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    writer.WriteLine(location.Status);
                    // ToBinary keeps the DateTime kind, which FromBinary restores on read.
                    writer.WriteLine(location.Time.ToBinary());
                    writer.Close();
                }
                //put in cache
                locationCache = location;
            }
            catch (Exception e) {
                log.Debug(String.Format("failed to write location to {0} for Location {1}", filePath, location), e);
            }
        }

        /// <summary>
        /// {@inherits ILocationPersister}
        /// </summary>
        public bool IsLocationAvailable() {
            Location location = GetLocation();
            // A missing or unreadable file yields the invalid location, so this returns false
            // rather than throwing.
            bool result = location.Status == (int)StatusType.ValidData;
            log.Debug("IsPreviousLocationAvailable=" + result);
            return result;
        }

        /// <summary>
        /// {@inherits ILocationPersister}
        /// </summary>
        public Location GetLocation() {
            if (locationCache != null) {
                log.Debug("returning location from cache, location=" + locationCache);
                return locationCache;
            }

            log.Debug("reading file " + filePath);
            Location location = Location.InvalidLocation();
            try {
                // Lines are read in the same order UpdateLocation writes them; changing one side
                // needs the same change on the other.
                using (TextReader reader = new StreamReader(filePath)) {
                    String strLatitude = reader.ReadLine();
                    String strLongitude = reader.ReadLine();
                    String strAccuracy = reader.ReadLine();
                    String strStatus = reader.ReadLine();
                    String strTime = reader.ReadLine();
                    reader.Close();

                    location = new Location(
                        Double.Parse(strLatitude, System.Globalization.CultureInfo.InvariantCulture),
                        Double.Parse(strLongitude, System.Globalization.CultureInfo.InvariantCulture),
                        Double.Parse(strAccuracy, System.Globalization.CultureInfo.InvariantCulture),
                        (StatusType)Enum.Parse(typeof(StatusType), strStatus, true),
                        DateTime.FromBinary(Int64.Parse(strTime)));
                    log.Debug("location read=" + location);
                }
            }
            catch (Exception e) {
                log.Debug(String.Format("failed to read location from Application Data ({0})", filePath), e);
            }
            finally {
                //place in cache
                locationCache = location;
            }
            return location;
        }

        internal void ResetCache() {
            locationCache = null;
        }

        /// <summary>
        /// {@inherits ILocationPersister}
        /// </summary>
        public void DeleteLocation() {
            try {
                FileInfo file = new FileInfo(filePath);
                file.Delete();
            }
            catch (Exception e) {
                log.Debug("unable to delete " + filePath + ", " + e.Message);
            }
            finally {
                //remove from cache
                ResetCache();
            }
        }
    }
}
