using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace GpsToolsNET
{
    /// <summary>
    /// A tab-separated table embedded in the library (data/*.tsv as resource GpsToolsNET.name):
    /// lines starting with # are notes, the first other line names the columns.
    /// </summary>
    internal class gtTable
    {
        private static readonly Dictionary<string, gtTable> s_cache = new Dictionary<string, gtTable>();
        private string[] m_head;
        private readonly List<string[]> m_rows = new List<string[]>();

        /// <summary>The table, or null when the resource is missing.</summary>
        public static gtTable Load(string name)
        {
            lock (s_cache)
            {
                gtTable t;
                if (s_cache.TryGetValue(name, out t)) return t;
                Stream s = typeof(gtTable).Assembly.GetManifestResourceStream("GpsToolsNET." + name);
                if (s != null)
                {
                    t = new gtTable();
                    using (StreamReader r = new StreamReader(s))
                    {
                        string line;
                        while ((line = r.ReadLine()) != null)
                        {
                            if (line.Length == 0 || line[0] == '#') continue;
                            if (t.m_head == null) t.m_head = line.Split('\t');
                            else t.m_rows.Add(line.Split('\t'));
                        }
                    }
                }
                s_cache[name] = t;
                return t;
            }
        }

        /// <summary>The first row whose column col holds val, or null.</summary>
        public string[] Find(string col, string val)
        {
            int c = Array.IndexOf(m_head, col);
            foreach (string[] r in m_rows)
                if (c >= 0 && c < r.Length && r[c] == val) return r;
            return null;
        }

        /// <summary>The text in column col of row r ("" when the row is shorter).</summary>
        public string Str(string[] r, string col)
        {
            int c = Array.IndexOf(m_head, col);
            return (c >= 0 && c < r.Length) ? r[c].Trim() : "";
        }

        /// <summary>The number in column col of row r, or def when the cell is empty.</summary>
        public double Num(string[] r, string col, double def)
        {
            double d;
            return double.TryParse(Str(r, col), NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : def;
        }
    }

    /// <summary>
    /// A geodetic datum: its ellipsoid and its seven-parameter Helmert shift to WGS 84, held in the
    /// position-vector convention (rotations in radians, scale as a fraction). Coordinate-frame
    /// rotations are negated on reading.
    /// </summary>
    internal class gtDatumDef
    {
        public double m_a, m_f, m_e2;
        public double m_tx, m_ty, m_tz, m_rx, m_ry, m_rz, m_s;
        private const double SEC = Math.PI / (180 * 3600);

        public gtDatumDef(double a, double inv_f, double tx, double ty, double tz, double rx, double ry, double rz, double ds, bool coordinate_frame)
        {
            double sg = coordinate_frame ? -SEC : SEC;
            m_a = a; m_f = inv_f == 0 ? 0 : 1 / inv_f; m_e2 = m_f * (2 - m_f);
            m_tx = tx; m_ty = ty; m_tz = tz; m_rx = rx * sg; m_ry = ry * sg; m_rz = rz * sg; m_s = ds * 1e-6;
        }

        /// <summary>
        /// The definition of a Datum member from datums.tsv; CUSTOM_DATUM takes custom (position
        /// vector rotations). Null when unknown.
        /// </summary>
        public static gtDatumDef Get(short inx, gtCustomDatum custom)
        {
            if (inx == (short)Datum.CUSTOM_DATUM)
                return custom == null ? null : new gtDatumDef(custom.m_a, custom.m_inv_f, custom.m_dx, custom.m_dy, custom.m_dz, custom.m_rx, custom.m_ry, custom.m_rz, custom.m_ds, false);
            gtTable t = gtTable.Load("datums.tsv");
            string[] r = t == null ? null : t.Find("value", inx.ToString(CultureInfo.InvariantCulture));
            if (r == null || t.Num(r, "a", 0) <= 0) return null;
            return new gtDatumDef(t.Num(r, "a", 0), t.Num(r, "inv_f", 0), t.Num(r, "tx", 0), t.Num(r, "ty", 0), t.Num(r, "tz", 0),
                t.Num(r, "rx", 0), t.Num(r, "ry", 0), t.Num(r, "rz", 0), t.Num(r, "ds", 0), t.Str(r, "convention") == "coordinate_frame");
        }

        public bool IsSame(gtDatumDef d)
        {
            return d.m_a == m_a && d.m_f == m_f && d.m_tx == m_tx && d.m_ty == m_ty && d.m_tz == m_tz &&
                d.m_rx == m_rx && d.m_ry == m_ry && d.m_rz == m_rz && d.m_s == m_s;
        }

        public void ToEcef(double lat, double lon, double h, out double x, out double y, out double z)
        {
            double sl = Math.Sin(lat), n = m_a / Math.Sqrt(1 - m_e2 * sl * sl);
            x = (n + h) * Math.Cos(lat) * Math.Cos(lon);
            y = (n + h) * Math.Cos(lat) * Math.Sin(lon);
            z = (n * (1 - m_e2) + h) * sl;
        }

        public void FromEcef(double x, double y, double z, out double lat, out double lon, out double h)
        {
            double p = Math.Sqrt(x * x + y * y);
            lon = Math.Atan2(y, x);
            lat = Math.Atan2(z, p * (1 - m_e2));
            h = 0;
            for (int i = 0; i < 10; i++)
            {
                double sl = Math.Sin(lat), cl = Math.Cos(lat), n = m_a / Math.Sqrt(1 - m_e2 * sl * sl);
                h = Math.Abs(cl) > 1e-3 ? p / cl - n : z / sl - n * (1 - m_e2);
                lat = Math.Atan2(z, p * (1 - m_e2 * n / (n + h)));
            }
        }

        /// <summary>
        /// Moves lat, lon (radians) and h (metres) from this datum to datum to: geodetic to ECEF,
        /// this datum's Helmert shift to WGS 84, the inverse (transposed) shift of to, back to geodetic.
        /// </summary>
        public void Convert(gtDatumDef to, ref double lat, ref double lon, ref double h)
        {
            if (IsSame(to)) return;
            double x, y, z;
            ToEcef(lat, lon, h, out x, out y, out z);
            double k = 1 + m_s;
            double x1 = m_tx + k * (x - m_rz * y + m_ry * z);
            double y1 = m_ty + k * (m_rz * x + y - m_rx * z);
            double z1 = m_tz + k * (-m_ry * x + m_rx * y + z);
            k = 1 + to.m_s;
            x1 = (x1 - to.m_tx) / k; y1 = (y1 - to.m_ty) / k; z1 = (z1 - to.m_tz) / k;
            x = x1 + to.m_rz * y1 - to.m_ry * z1;
            y = -to.m_rz * x1 + y1 + to.m_rx * z1;
            z = to.m_ry * x1 - to.m_rx * y1 + z1;
            to.FromEcef(x, y, z, out lat, out lon, out h);
        }
    }
}
