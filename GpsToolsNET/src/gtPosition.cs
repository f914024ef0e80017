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
        private double m_lat;
        private double m_lon;
        private double m_alt;
        private short m_datum_inx = (short)Datum.WGS_84;
        private short m_grid_inx = (short)Grid.NO_GRID;
        private string m_zone;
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
            if (m_err_num != 0) m_clear_err();
            gtPosition p = (gtPosition)MemberwiseClone();
            p.m_clear_err();
            return p;
        }

        private const double D2R = Math.PI / 180;
        private const double FOOT = 0.3048;

        /// <summary>Earth radius (metres) of the great-circle and flat methods: the mean radius of WGS 84.</summary>
        public const double EARTH_RADIUS = 6371008.8;

        public double GetLatitudeRads() { if (m_err_num != 0) m_clear_err(); return m_lat; }
        public void SetLatitudeRads(double v) { if (m_err_num != 0) m_clear_err(); m_lat = v; m_modified_count++; }
        public double GetLongitudeRads() { if (m_err_num != 0) m_clear_err(); return m_lon; }
        public void SetLongitudeRads(double v) { if (m_err_num != 0) m_clear_err(); m_lon = v; m_modified_count++; }
        public short GetDatum() { if (m_err_num != 0) m_clear_err(); return m_datum_inx; }
        public short GetGrid() { if (m_err_num != 0) m_clear_err(); return m_grid_inx; }

        /// <summary>How many times the position, altitude, datum, grid or zone has been changed.</summary>
        public int GetModifiedCount() { return m_modified_count; }

        /// <summary>
        /// Altitude in the unit frm selects: 0 metres, 1 feet. Datum conversions carry it as the
        /// ellipsoidal height.
        /// </summary>
        public double GetAltitude(short frm)
        {
            if (m_err_num != 0) m_clear_err();
            if (frm == 0) return m_alt;
            if (frm == 1) return m_alt / FOOT;
            m_set_err(1, "Unknown altitude format");
            return 0;
        }

        public void SetAltitude(double v, short frm)
        {
            if (m_err_num != 0) m_clear_err();
            if (frm != 0 && frm != 1) { m_set_err(1, "Unknown altitude format"); return; }
            m_alt = frm == 1 ? v * FOOT : v;
            m_modified_count++;
        }

        private static void m_dms(double v, string pos, string neg, out short d, out short m, out double s, out gtString h)
        {
            double a = Math.Abs(v) / D2R;
            d = (short)Math.Floor(a);
            double mm = (a - d) * 60;
            m = (short)Math.Floor(mm);
            s = (mm - m) * 60;
            h = new gtString(v < 0 ? neg : pos);
        }

        /// <summary>Degrees, minutes, seconds (all positive) and hemisphere N or S.</summary>
        public void GetLatitudeDMS(out short d, out short m, out double s, out gtString h)
        {
            if (m_err_num != 0) m_clear_err();
            m_dms(m_lat, "N", "S", out d, out m, out s, out h);
        }

        /// <summary>Degrees, minutes, seconds (all positive) and hemisphere E or W.</summary>
        public void GetLongitudeDMS(out short d, out short m, out double s, out gtString h)
        {
            if (m_err_num != 0) m_clear_err();
            m_dms(m_lon, "E", "W", out d, out m, out s, out h);
        }

        /// <summary>
        /// The angle as text; frm 0: signed decimal degrees ("-33.868800"); 1: degrees and decimal
        /// minutes with the hemisphere ("33°52.1280'S"); 2: degrees, minutes and seconds with the
        /// hemisphere ("33°52'07.68"S").
        /// </summary>
        private gtString m_angle_string(double v, short frm, string pos, string neg)
        {
            double a = Math.Abs(v) / D2R;
            string h = v < 0 ? neg : pos;
            CultureInfo ci = CultureInfo.InvariantCulture;
            switch (frm)
            {
                case 0: return new gtString((v / D2R).ToString("0.000000", ci));
                case 1:
                    {
                        double t = Math.Round(a * 60, 4), d = Math.Floor(t / 60);
                        return new gtString(d.ToString("0", ci) + "°" + (t - d * 60).ToString("00.0000", ci) + "'" + h);
                    }
                case 2:
                    {
                        double t = Math.Round(a * 3600, 2), d = Math.Floor(t / 3600), m = Math.Floor((t - d * 3600) / 60);
                        return new gtString(d.ToString("0", ci) + "°" + m.ToString("00", ci) + "'" + (t - d * 3600 - m * 60).ToString("00.00", ci) + "\"" + h);
                    }
            }
            m_set_err(1, "Unknown string format");
            return null;
        }

        /// <summary>Latitude as text in format frm (0 decimal degrees, 1 degrees and minutes, 2 DMS).</summary>
        public gtString GetLatitudeString(short frm)
        {
            if (m_err_num != 0) m_clear_err();
            return m_angle_string(m_lat, frm, "N", "S");
        }

        /// <summary>Longitude as text in format frm (0 decimal degrees, 1 degrees and minutes, 2 DMS).</summary>
        public gtString GetLongitudeString(short frm)
        {
            if (m_err_num != 0) m_clear_err();
            return m_angle_string(m_lon, frm, "E", "W");
        }

        /// <summary>
        /// Radians from degrees, minutes and seconds; negative for hemisphere neg or negative
        /// degrees. NaN with the error set on wrong input.
        /// </summary>
        private double m_from_dms(double d, double m, double s, gtString h, string pos, string neg, double max)
        {
            string hs = h == null || h.NETGetString() == null ? "" : h.NETGetString().Trim().ToUpperInvariant();
            double v = Math.Abs(d) + m / 60 + s / 3600;
            if (hs != "" && hs != pos && hs != neg) m_set_err(1, "Unknown hemisphere");
            else if (m < 0 || m >= 60 || s < 0 || s >= 60) m_set_err(1, "Minutes and seconds must be from 0 to 60");
            else if (!(v <= max)) m_set_err(1, "Angle out of range");
            else return (hs == neg || d < 0 ? -v : v) * D2R;
            return double.NaN;
        }

        /// <summary>Sets the latitude from degrees, minutes, seconds and hemisphere (N, S or empty).</summary>
        public void SetLatitudeDMS(double d, double m, double s, gtString h)
        {
            if (m_err_num != 0) m_clear_err();
            double v = m_from_dms(d, m, s, h, "N", "S", 90);
            if (m_err_num == 0) { m_lat = v; m_modified_count++; }
        }

        /// <summary>Sets the longitude from degrees, minutes, seconds and hemisphere (E, W or empty).</summary>
        public void SetLongitudeDMS(double d, double m, double s, gtString h)
        {
            if (m_err_num != 0) m_clear_err();
            double v = m_from_dms(d, m, s, h, "E", "W", 180);
            if (m_err_num == 0) { m_lon = v; m_modified_count++; }
        }

        // ---- Datums ----

        private gtDatumDef m_datum_def(short inx, gtCustomDatum cd)
        {
            gtDatumDef d = gtDatumDef.Get(inx, cd);
            if (d == null) m_set_err(1, inx == (short)Datum.CUSTOM_DATUM ? "No custom datum set" : "Unknown datum");
            return d;
        }

        /// <summary>Converts the held position to datum inx (cd for CUSTOM_DATUM); false on error.</summary>
        private bool m_convert(short inx, gtCustomDatum cd)
        {
            gtDatumDef from = m_datum_def(m_datum_inx, m_custom_datum);
            gtDatumDef to = from == null ? null : m_datum_def(inx, cd);
            if (to == null) return false;
            from.Convert(to, ref m_lat, ref m_lon, ref m_alt);
            m_datum_inx = inx;
            if (inx == (short)Datum.CUSTOM_DATUM) m_custom_datum = cd;
            m_modified_count++;
            if (m_grid_inx != (short)Grid.NO_GRID)
            {
                short gd; gtCustomDatum gcd; string src;
                if (gtGridDef.Info(m_grid_inx, m_custom_grid, out gd, out gcd, out src) != null || gd != inx || (gcd != null && gcd != cd))
                {
                    m_grid_inx = (short)Grid.NO_GRID;
                    m_zone = null;
                }
            }
            return true;
        }

        /// <summary>
        /// Converts the position to datum v (CUSTOM_DATUM: the position's CustomDatum) through WGS 84,
        /// the altitude taken as ellipsoidal height. A grid on another datum is dropped.
        /// </summary>
        public void SetDatum(short v)
        {
            if (m_err_num != 0) m_clear_err();
            m_convert(v, m_custom_datum);
        }

        private bool m_same_datum(gtPosition p)
        {
            return m_datum_inx == p.m_datum_inx && (m_datum_inx != (short)Datum.CUSTOM_DATUM || m_custom_datum == p.m_custom_datum ||
                (m_custom_datum != null && m_custom_datum.Compare(p.m_custom_datum)));
        }

        private bool m_no_position(gtPosition p)
        {
            if (p == null) m_set_err(1, "No position given");
            return p == null;
        }

        public bool IsSameDatum(gtPosition p)
        {
            if (m_err_num != 0) m_clear_err();
            return !m_no_position(p) && m_same_datum(p);
        }

        /// <summary>Converts this position to the datum (and custom datum) of p.</summary>
        public void MakeSameDatum(gtPosition p)
        {
            if (m_err_num != 0) m_clear_err();
            if (!m_no_position(p) && !m_same_datum(p)) m_convert(p.m_datum_inx, p.m_custom_datum);
        }

        public gtCustomDatum GetCustomDatum() { return m_custom_datum; }

        /// <summary>Sets the datum that CUSTOM_DATUM names; the held coordinates are not converted.</summary>
        public void SetCustomDatum(gtCustomDatum v) { if (m_err_num != 0) m_clear_err(); m_custom_datum = v; m_modified_count++; }

        public gtCustomGrid GetCustomGrid() { return m_custom_grid; }

        /// <summary>Sets the grid that CUSTOM_GRID names; set Grid afterwards to convert into its datum.</summary>
        public void SetCustomGrid(gtCustomGrid v) { if (m_err_num != 0) m_clear_err(); m_custom_grid = v; m_modified_count++; }

        // ---- Grids ----

        /// <summary>
        /// Selects grid v (a Grid member; CUSTOM_GRID uses the position's CustomGrid) and converts the
        /// position into the grid's datum. The zone becomes automatic (state plane: unset).
        /// </summary>
        public void SetGrid(short v)
        {
            if (m_err_num != 0) m_clear_err();
            if (v != (short)Grid.NO_GRID)
            {
                short gd; gtCustomDatum gcd; string src;
                string err = gtGridDef.Info(v, m_custom_grid, out gd, out gcd, out src);
                if (err != null) { m_set_err(1, err); return; }
                if (gd != m_datum_inx || (gd == (short)Datum.CUSTOM_DATUM && gcd != m_custom_datum))
                {
                    m_grid_inx = (short)Grid.NO_GRID;
                    if (!m_convert(gd, gcd)) return;
                }
            }
            m_grid_inx = v;
            m_zone = null;
            m_modified_count++;
        }

        private gtGridDef m_grid(out gtDatumDef d)
        {
            d = null;
            string err;
            if (m_grid_inx == (short)Grid.NO_GRID) { m_set_err(1, "No grid set"); return null; }
            gtGridDef g = gtGridDef.Get(m_grid_inx, m_custom_grid, m_zone, m_lon, out err);
            if (g == null) m_set_err(1, err);
            else d = m_datum_def(m_datum_inx, m_custom_datum);
            return d == null ? null : g;
        }

        /// <summary>Grid coordinates of the position; false with the error set (g stays set if found).</summary>
        private bool m_grid_xy(out double n, out double e, out gtGridDef g, out gtDatumDef d)
        {
            n = e = double.NaN;
            g = m_grid(out d);
            if (g == null) return false;
            g.Forward(d, m_lat, m_lon, out n, out e);
            if (double.IsNaN(n + e) || double.IsInfinity(n + e)) { m_set_err(1, "Position outside the grid"); return false; }
            return true;
        }

        private bool m_set_ne(gtGridDef g, gtDatumDef d, double n, double e)
        {
            double lat, lon, n2, e2;
            g.Inverse(d, n, e, out lat, out lon);
            g.Forward(d, lat, lon, out n2, out e2);
            if (!(Math.Abs(n2 - n) + Math.Abs(e2 - e) < 1e-3) || Math.Abs(lat) > Math.PI / 2) { m_set_err(1, "Grid coordinates out of range"); return false; }
            m_lat = lat;
            m_lon = Math.Atan2(Math.Sin(lon), Math.Cos(lon));
            m_zone = g.m_zone;
            m_modified_count++;
            return true;
        }

        /// <summary>
        /// Northing in the grid's unit (metres; US survey feet for SPCS_27). JTSK_GRID gives the
        /// southing X and Easting the westing Y, both positive (EPSG:5513).
        /// </summary>
        public double GetNorthing()
        {
            if (m_err_num != 0) m_clear_err();
            double n, e; gtGridDef g; gtDatumDef d;
            return m_grid_xy(out n, out e, out g, out d) ? n : 0;
        }

        public double GetEasting()
        {
            if (m_err_num != 0) m_clear_err();
            double n, e; gtGridDef g; gtDatumDef d;
            return m_grid_xy(out n, out e, out g, out d) ? e : 0;
        }

        /// <summary>Moves the position to grid coordinate v, keeping the other; this fixes the zone.</summary>
        private void m_set_grid_xy(double v, bool north)
        {
            if (m_err_num != 0) m_clear_err();
            double n, e; gtGridDef g; gtDatumDef d;
            if (!m_grid_xy(out n, out e, out g, out d))
            {
                if (g == null) return;
                m_clear_err();
                if (double.IsNaN(n + e) || double.IsInfinity(n + e)) { n = g.m_y0 / g.m_unit; e = g.m_x0 / g.m_unit; }
            }
            if (north) n = v; else e = v;
            if (m_set_ne(g, d, n, e)) return;
            // The other coordinate, taken from a position far off the grid, may have no inverse:
            // retry with the false origin's.
            m_clear_err();
            if (north) e = g.m_x0 / g.m_unit; else n = g.m_y0 / g.m_unit;
            m_set_ne(g, d, n, e);
        }

        public void SetNorthing(double v) { m_set_grid_xy(v, true); }
        public void SetEasting(double v) { m_set_grid_xy(v, false); }

        private string m_zone_now()
        {
            string err;
            gtGridDef g = m_grid_inx == (short)Grid.NO_GRID ? null : gtGridDef.Get(m_grid_inx, m_custom_grid, m_zone, m_lon, out err);
            return g == null ? null : g.m_zone;
        }

        /// <summary>
        /// The zone Northing and Easting are in: UTM zone number, DHDN zone (2 to 5), state plane
        /// FIPS code; null for grids without zones (or a state plane grid with none set).
        /// </summary>
        public gtString GetZoneStr()
        {
            if (m_err_num != 0) m_clear_err();
            string z = m_zone_now();
            return z == null ? null : new gtString(z);
        }

        /// <summary>Fixes the zone (UTM zone, DHDN zone, state plane FIPS code); empty makes it automatic.</summary>
        public void SetZoneStr(gtString v)
        {
            if (m_err_num != 0) m_clear_err();
            short gd; gtCustomDatum gcd; string src, err;
            string z = v == null ? null : v.NETGetString();
            if (gtGridDef.Info(m_grid_inx, m_custom_grid, out gd, out gcd, out src) != null || !src.StartsWith("zone") && !src.StartsWith("spcs"))
            {
                m_set_err(1, "The grid has no zones");
                return;
            }
            if (string.IsNullOrEmpty(z)) { m_zone = null; m_modified_count++; return; }
            gtGridDef g = gtGridDef.Get(m_grid_inx, m_custom_grid, z, m_lon, out err);
            if (g == null) { m_set_err(1, err); return; }
            m_zone = g.m_zone;
            m_modified_count++;
        }

        public bool IsSameGrid(gtPosition p)
        {
            if (m_err_num != 0) m_clear_err();
            if (m_no_position(p)) return false;
            return m_grid_inx == p.m_grid_inx && m_zone_now() == p.m_zone_now() && (m_grid_inx != (short)Grid.CUSTOM_GRID ||
                m_custom_grid == p.m_custom_grid || (m_custom_grid != null && m_custom_grid.Compare(p.m_custom_grid)));
        }

        /// <summary>Converts this position into the grid (custom grid, zone) of p.</summary>
        public void MakeSameGrid(gtPosition p)
        {
            if (m_err_num != 0) m_clear_err();
            if (m_no_position(p)) return;
            if (p.m_grid_inx == (short)Grid.CUSTOM_GRID) m_custom_grid = p.m_custom_grid;
            SetGrid(p.m_grid_inx);
            if (m_err_num == 0) m_zone = p.m_zone_now();
        }

        // ---- Distance, bearing and move ----

        /// <summary>A copy of p on this position's datum (and, when this has a grid, its grid and zone).</summary>
        private gtPosition m_other(gtPosition p)
        {
            if (m_no_position(p)) return null;
            gtPosition q = p.Copy();
            if (!m_same_datum(q)) q.m_convert(m_datum_inx, m_custom_datum);
            q.m_grid_inx = m_grid_inx;
            q.m_custom_grid = m_custom_grid;
            q.m_zone = m_zone_now();
            return m_copy_err(q) == 0 ? q : null;
        }

        /// <summary>Central angle (radians) to q, by the haversine formula.</summary>
        private double m_central(gtPosition q)
        {
            double a = Math.Sin((q.m_lat - m_lat) / 2), b = Math.Sin((q.m_lon - m_lon) / 2);
            return 2 * Math.Asin(Math.Min(1, Math.Sqrt(a * a + Math.Cos(m_lat) * Math.Cos(q.m_lat) * b * b)));
        }

        /// <summary>
        /// Northing and easting differences to q: on the grid when one is set (grid units), else on
        /// a flat (equirectangular) approximation of the sphere at the mean latitude (metres).
        /// </summary>
        private bool m_flat(gtPosition q, out double dn, out double de)
        {
            dn = de = 0;
            if (m_grid_inx == (short)Grid.NO_GRID)
            {
                double dl = Math.Atan2(Math.Sin(q.m_lon - m_lon), Math.Cos(q.m_lon - m_lon));
                dn = EARTH_RADIUS * (q.m_lat - m_lat);
                de = EARTH_RADIUS * Math.Cos((q.m_lat + m_lat) / 2) * dl;
                return true;
            }
            double n1, e1, n2, e2; gtGridDef g; gtDatumDef d;
            if (!m_grid_xy(out n1, out e1, out g, out d) || !q.m_grid_xy(out n2, out e2, out g, out d)) { m_copy_err(q); return false; }
            dn = n2 - n1; de = e2 - e1;
            return true;
        }

        /// <summary>
        /// Distance to p (converted to this datum): GREAT_CIRCLE_DISTANCE metres on a sphere of
        /// EARTH_RADIUS, GREAT_CIRCLE_DISTANCE_RADIANS the central angle, PYTHAGORAS the straight
        /// line on this position's grid (grid units) or, without a grid, on a flat approximation (metres).
        /// </summary>
        public double Distance(gtPosition p, int method)
        {
            if (m_err_num != 0) m_clear_err();
            gtPosition q = m_other(p);
            if (q == null) return 0;
            double dn, de;
            switch ((DistanceMethod)method)
            {
                case DistanceMethod.GREAT_CIRCLE_DISTANCE: return m_central(q) * EARTH_RADIUS;
                case DistanceMethod.GREAT_CIRCLE_DISTANCE_RADIANS: return m_central(q);
                case DistanceMethod.PYTHAGORAS: return m_flat(q, out dn, out de) ? Math.Sqrt(dn * dn + de * de) : 0;
            }
            m_set_err(1, "Unknown distance method");
            return 0;
        }

        /// <summary>
        /// Bearing to p in degrees from north, 0 to 360: the initial great-circle bearing for both
        /// great-circle methods; for PYTHAGORAS the grid bearing (or the flat approximation's).
        /// </summary>
        public double BearingDeg(gtPosition p, int method)
        {
            if (m_err_num != 0) m_clear_err();
            gtPosition q = m_other(p);
            if (q == null) return 0;
            double b, dn, de;
            switch ((DistanceMethod)method)
            {
                case DistanceMethod.GREAT_CIRCLE_DISTANCE:
                case DistanceMethod.GREAT_CIRCLE_DISTANCE_RADIANS:
                    double dl = q.m_lon - m_lon;
                    b = Math.Atan2(Math.Sin(dl) * Math.Cos(q.m_lat), Math.Cos(m_lat) * Math.Sin(q.m_lat) - Math.Sin(m_lat) * Math.Cos(q.m_lat) * Math.Cos(dl));
                    break;
                case DistanceMethod.PYTHAGORAS:
                    if (!m_flat(q, out dn, out de)) return 0;
                    b = Math.Atan2(de, dn);
                    break;
                default:
                    m_set_err(1, "Unknown distance method");
                    return 0;
            }
            b /= D2R;
            return b < 0 ? b + 360 : b;
        }

        /// <summary>
        /// Moves the position dist along bearing (degrees): great circle (dist in metres, or radians
        /// for GREAT_CIRCLE_DISTANCE_RADIANS), or PYTHAGORAS on the grid (grid units) or flat (metres).
        /// </summary>
        public void MoveDeg(double dist, double bearing, int method)
        {
            if (m_err_num != 0) m_clear_err();
            double t = bearing * D2R, dd = dist;
            switch ((DistanceMethod)method)
            {
                case DistanceMethod.GREAT_CIRCLE_DISTANCE:
                case DistanceMethod.GREAT_CIRCLE_DISTANCE_RADIANS:
                    if (method == (int)DistanceMethod.GREAT_CIRCLE_DISTANCE) dd /= EARTH_RADIUS;
                    double lat = Math.Asin(Math.Sin(m_lat) * Math.Cos(dd) + Math.Cos(m_lat) * Math.Sin(dd) * Math.Cos(t));
                    m_lon += Math.Atan2(Math.Sin(t) * Math.Sin(dd) * Math.Cos(m_lat), Math.Cos(dd) - Math.Sin(m_lat) * Math.Sin(lat));
                    m_lat = lat;
                    break;
                case DistanceMethod.PYTHAGORAS:
                    if (m_grid_inx == (short)Grid.NO_GRID)
                    {
                        double lat2 = m_lat + dist * Math.Cos(t) / EARTH_RADIUS;
                        m_lon += dist * Math.Sin(t) / (EARTH_RADIUS * Math.Cos((m_lat + lat2) / 2));
                        m_lat = lat2;
                        break;
                    }
                    double n, e; gtGridDef g; gtDatumDef d;
                    string z = m_zone;
                    if (m_grid_xy(out n, out e, out g, out d) && m_set_ne(g, d, n + dist * Math.Cos(t), e + dist * Math.Sin(t))) m_zone = z;
                    return;
                default:
                    m_set_err(1, "Unknown distance method");
                    return;
            }
            m_lon = Math.Atan2(Math.Sin(m_lon), Math.Cos(m_lon));
            m_modified_count++;
        }

        public void Destroy()
        {
            System.GC.SuppressFinalize(this);
            Finalize();
        }
    }
}
