using System;
using System.Linq;
using System.Text;

namespace Nokia.RallaLia.Gadget.Business
{
    /// <summary>
    /// Domain object to keep information about location and meta data.
    /// </summary>
    public class Location
    {
        private double latitude;
        private double longitude;
        private int status;

        private double accuracy;
        private DateTime time;

        /// <summary>
        /// Latitude
        /// </summary>
        public double Latitude
        {
            get { return latitude; }
            set { latitude = value; }
        }
        /// <summary>
        /// Longitude
        /// </summary>
        public double Longitude
        {
            get { return longitude; }
            set { longitude = value; }
        }

        /// <summary>
        /// The accuracy is not determined by GPS chip, it is the HDOP calculated by GPS tool.
        /// </summary>
        public double Accuracy
        {
            get { return accuracy; }
            set { accuracy = value; }
        }
        /// <summary>
        /// Holds the StatusType value cast to int, so callers compare against (int)StatusType
        /// members.
        /// </summary>
        public int Status
        {
            get { return status; }
            set { status = value; }
        }
        /// <summary>
        /// The time represents the local time when data was received.
        /// </summary>
        public DateTime Time
        {
            // Local time, not UTC, so comparisons across time zone or daylight changes shift by
            // the offset.
            get { return time; }
            set { time = value; }
        }
        /// <summary>
        /// Constructor with initialization parameters for all available fields.
        /// </summary>
        public Location(double latitude, double longitude, double accuracy, StatusType status, DateTime time)
        {
            this.latitude = latitude;
            this.longitude = longitude;
            this.accuracy = accuracy;
            this.status = (int)status;
            this.time = time;
        }

        /// <summary>Represent an unable to use/reference instance</summary>
        /// <returns>New <see cref="Location"/> with data but <see cref="StatusType.InvalidData"/></returns>
        public static Location InvalidLocation()
        {
            // Coordinates 0,0 are a real place, so callers must check Status rather than the
            // coordinates to detect this instance.
            return new Location(0, 0, 0, StatusType.InvalidData, DateTime.Now);
        }

        /// <summary>
        /// Numbers and time are formatted with the current culture, so the decimal separator and
        /// date layout vary by machine; meant for logging, not parsing.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("lat=");
            sb.Append(latitude);
            sb.Append(", long=");
            sb.Append(longitude);
            sb.Append(", acc=");
            sb.Append(accuracy);
            sb.Append(", time=");
            sb.Append(time);
            sb.Append(", status=");
            sb.Append(status);
            return sb.ToString();
        }
    }
}
