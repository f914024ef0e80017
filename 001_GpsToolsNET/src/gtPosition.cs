using System;
using System.Globalization;

namespace GpsToolsNET
{
    /// <summary>
    /// A position: latitude and longitude in radians on its datum, altitude in metres, and the
    /// grid that Northing, Easting and Zone are read in.
    /// </summary>
    internal partial class gtPosition : gtObject
    {
        private const string NOT_DONE = "Not available in this build";
        private double m_lat;
        private double m_lon;
        private double m_alt;
        private short m_datum_inx = (short)Datum.WGS_84;
        private short m_grid_inx = (short)Grid.NO_GRID;
        private gtString m_zone;
        private gtCustomDatum m_custom_datum;
        private gtCustomGrid m_custom_grid;
        private int m_modified_count;

        public gtPosition(bool unused)
        {
        }

        /// <summary>
        /// From NMEA fields: latitude ddmm.mmmm and longitude dddmm.mmmm with their hemispheres
        /// (S and W are negative), altitude with its unit (M metres, F feet), on the given datum.
        /// Missing fields read as zero.
        /// </summary>
        public gtPosition(gtString lat, gtString lon, gtString lat_hemi, gtString lon_hemi, gtString alt, gtString alt_unit, short datum_inx)
        {
            m_lat = m_nmea_angle(lat, lat_hemi, 'S');
            m_lon = m_nmea_angle(lon, lon_hemi, 'W');
            m_alt = m_nmea_number(alt);
            if (alt_unit != null && alt_unit.NETGetString() == "F") m_alt *= 0.3048;
            m_datum_inx = datum_inx;
        }

        private static double m_nmea_number(gtString s)
        {
            double d;
            if (s == null || !double.TryParse(s.NETGetString(), NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return 0;
            return d;
        }

        private static double m_nmea_angle(gtString v, gtString hemi, char negative)
        {
            double d = m_nmea_number(v);
            double deg = Math.Floor(d / 100);
            double a = (deg + (d - deg * 100) / 60) * Math.PI / 180;
            string h = hemi != null ? hemi.NETGetString() : null;
            return (!string.IsNullOrEmpty(h) && char.ToUpperInvariant(h[0]) == negative) ? -a : a;
        }

        public gtPosition Copy()
        {
            if (m_err_num != 0) m_clear_err0();
            gtPosition p = (gtPosition)MemberwiseClone();
            p.m_clear_err0();
            return p;
        }

        public double GetLatitudeRads() { if (m_err_num != 0) m_clear_err0(); return m_lat; }
        public void SetLatitudeRads(double v) { if (m_err_num != 0) m_clear_err0(); m_lat = v; m_modified_count++; }
        public double GetLongitudeRads() { if (m_err_num != 0) m_clear_err0(); return m_lon; }
        public void SetLongitudeRads(double v) { if (m_err_num != 0) m_clear_err0(); m_lon = v; m_modified_count++; }
        public short GetDatum() { if (m_err_num != 0) m_clear_err0(); return m_datum_inx; }
        public short GetGrid() { if (m_err_num != 0) m_clear_err0(); return m_grid_inx; }
        public int GetModifiedCount() { return m_modified_count; }

        /// <summary>
        /// Altitude in metres; frm 1 gives feet.
        /// </summary>
        public double GetAltitude(short frm) { if (m_err_num != 0) m_clear_err0(); return m_alt; }
        public void SetAltitude(double v, short frm) { if (m_err_num != 0) m_clear_err0(); m_alt = v; m_modified_count++; }

        public void GetLatitudeDMS(out short d, out short m, out double s, out gtString h) { d = 0; m = 0; s = 0; h = new gtString(""); m_set_err(1, NOT_DONE); }
        public void GetLongitudeDMS(out short d, out short m, out double s, out gtString h) { d = 0; m = 0; s = 0; h = new gtString(""); m_set_err(1, NOT_DONE); }
        public gtString GetLatitudeString(short frm) { m_set_err(1, NOT_DONE); return null; }
        public gtString GetLongitudeString(short frm) { m_set_err(1, NOT_DONE); return null; }
        public void SetLatitudeDMS(double d, double m, double s, gtString h) { m_set_err(1, NOT_DONE); }
        public void SetLongitudeDMS(double d, double m, double s, gtString h) { m_set_err(1, NOT_DONE); }
        public double GetNorthing() { m_set_err(1, NOT_DONE); return 0; }
        public void SetNorthing(double v) { m_set_err(1, NOT_DONE); }
        public double GetEasting() { m_set_err(1, NOT_DONE); return 0; }
        public void SetEasting(double v) { m_set_err(1, NOT_DONE); }
        public gtString GetZoneStr() { m_set_err(1, NOT_DONE); return null; }
        public void SetZoneStr(gtString v) { m_set_err(1, NOT_DONE); }
        public void SetDatum(short v) { m_set_err(1, NOT_DONE); }
        public void SetGrid(short v) { m_set_err(1, NOT_DONE); }
        public double Distance(gtPosition p, int method) { m_set_err(1, NOT_DONE); return 0; }
        public double BearingDeg(gtPosition p, int method) { m_set_err(1, NOT_DONE); return 0; }
        public void MoveDeg(double dist, double bearing, int method) { m_set_err(1, NOT_DONE); }
        public bool IsSameGrid(gtPosition p) { m_set_err(1, NOT_DONE); return false; }
        public bool IsSameDatum(gtPosition p) { m_set_err(1, NOT_DONE); return false; }
        public void MakeSameGrid(gtPosition p) { m_set_err(1, NOT_DONE); }
        public void MakeSameDatum(gtPosition p) { m_set_err(1, NOT_DONE); }
        public gtCustomDatum GetCustomDatum() { return m_custom_datum; }
        public void SetCustomDatum(gtCustomDatum v) { m_custom_datum = v; }
        public gtCustomGrid GetCustomGrid() { return m_custom_grid; }
        public void SetCustomGrid(gtCustomGrid v) { m_custom_grid = v; }

        public void mn()
        {
            System.GC.SuppressFinalize(this);
            Finalize();
        }
    }
}
