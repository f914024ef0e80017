using System;

namespace GpsToolsNET
{
    /// <summary>
    /// Parameters of a user-defined grid: algorithm, origin (radians), scale factor, false easting
    /// and northing, standard parallels (radians), and the datum (an index or a custom datum).
    /// </summary>
    internal class gtCustomGrid : gtObject
    {
        /// <summary>
        /// Defaults are the WGS_84 datum, transverse Mercator and a scale factor of 1.0; every
        /// other field starts at 0.
        /// </summary>
        private short m_datum_inx = (short)Datum.WGS_84;
        private gtCustomDatum m_custom_datum;
        private int m_algorithm = (int)Algorithm.TRANSVERSE_MERCATOR;
        private double m_false_easting;
        private double m_false_northing;
        private double m_lon_origin;
        private double m_lat_origin;
        private double m_scale_factor = 1.0;
        private double m_lat_sp1;
        private double m_lat_sp2;

        /// <summary>
        /// Compares every field with exact double equality, so values that differ only by rounding
        /// are unequal. A null g sets error 1 and returns false. Custom datums compare by their own
        /// Compare, and two nulls are equal.
        /// </summary>
        public bool Compare(gtCustomGrid g)
        {
            if (m_err_num != 0) m_clear_err();
            if (g == null)
            {
                m_set_err(1, "No grid to compare with");
                return false;
            }
            return m_datum_inx == g.m_datum_inx && m_algorithm == g.m_algorithm &&
                m_false_easting == g.m_false_easting && m_false_northing == g.m_false_northing &&
                m_lon_origin == g.m_lon_origin && m_lat_origin == g.m_lat_origin &&
                m_scale_factor == g.m_scale_factor && m_lat_sp1 == g.m_lat_sp1 && m_lat_sp2 == g.m_lat_sp2 &&
                (m_custom_datum == null ? g.m_custom_datum == null : m_custom_datum.Compare(g.m_custom_datum));
        }

        public short GetDatumInx() { return m_datum_inx; }
        /// <summary>
        /// Only 1 to 29 (WGS_84 to JTSK_DATUM) is accepted. Anything else sets error 1 and keeps
        /// the old index.
        /// </summary>
        public void SetDatumInx(short v)
        {
            if (m_err_num != 0) m_clear_err();
            if (v < (short)Datum.WGS_84 || v > (short)Datum.JTSK_DATUM)
                m_set_err(1, "Unknown datum");
            else
                m_datum_inx = v;
        }

        public gtCustomDatum GetCustomDatum() { return m_custom_datum; }
        /// <summary>
        /// A non-null datum also switches the index to CUSTOM_DATUM (28). Setting null keeps the
        /// current index, which may still be 28.
        /// </summary>
        public void SetCustomDatum(gtCustomDatum v)
        {
            m_custom_datum = v;
            if (v != null) m_datum_inx = (short)Datum.CUSTOM_DATUM;
        }

        public int GetAlgorithm() { return m_algorithm; }
        /// <summary>
        /// Enum.IsDefined rejects the gaps in Algorithm, such as 4 or 6, with error 1 and keeps the
        /// old algorithm.
        /// </summary>
        public void SetAlgorithm(int v)
        {
            if (m_err_num != 0) m_clear_err();
            if (!Enum.IsDefined(typeof(Algorithm), v))
                m_set_err(1, "Unknown algorithm");
            else
                m_algorithm = v;
        }

        public double GetFalseEasting() { return m_false_easting; }
        public void SetFalseEasting(double v) { m_false_easting = v; }
        public double GetFalseNorthing() { return m_false_northing; }
        public void SetFalseNorthing(double v) { m_false_northing = v; }
        public double GetLongitudeOfOriginRads() { return m_lon_origin; }
        public void SetLongitudeOfOriginRads(double v) { m_lon_origin = v; }
        public double GetLatitudeOfOriginRads() { return m_lat_origin; }
        public void SetLatitudeOfOriginRads(double v) { m_lat_origin = v; }
        public double GetScaleFactor() { return m_scale_factor; }
        public void SetScaleFactor(double v) { m_scale_factor = v; }
        public double GetLatitudeSP1Rads() { return m_lat_sp1; }
        public void SetLatitudeSP1Rads(double v) { m_lat_sp1 = v; }
        public double GetLatitudeSP2Rads() { return m_lat_sp2; }
        public void SetLatitudeSP2Rads(double v) { m_lat_sp2 = v; }
    }
}
