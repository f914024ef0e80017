using System;
using System.Globalization;

namespace GpsToolsNET
{
    /// <summary>
    /// One grid ready for use: projection method, parameters (angles in radians, false easting and
    /// northing in metres), the output unit (metres per unit) and the datum. Formulas follow EPSG
    /// Guidance Note 7-2 (Snyder for the Swiss projection).
    /// Methods: tmerc (Transverse Mercator, Krueger n-series), lcc1/lcc2 (Lambert conic conformal
    /// with one or two standard parallels), somerc (Swiss oblique Mercator), sterea (oblique
    /// stereographic), krovak, omerc (Hotine oblique Mercator, variant A), nzmg.
    /// </summary>
    internal class gtGridDef
    {
        public string m_proj;
        public double m_lat0, m_lon0, m_k = 1, m_x0, m_y0, m_lat1, m_lat2, m_alpha;
        public double m_unit = 1;
        public short m_datum_inx;
        public gtCustomDatum m_custom_datum;
        public string m_zone;
        private const double D2R = Math.PI / 180;
        /// <summary>
        /// This is the US survey foot in metres, 1200/3937 = 0.3048006.
        /// </summary>
        private const double US_FT = 1200.0 / 3937.0;

        /// <summary>
        /// The column holds degrees, and the default is read in degrees too.
        /// </summary>
        private static double Rad(gtTable t, string[] r, string col, double def)
        {
            return t.Num(r, col, def) * D2R;
        }

        /// <summary>
        /// The datum of grid (a Grid member), its custom datum and its source column ("zone", "zone3",
        /// "spcs27.tsv", "custom", an EPSG code); returns the error text, or null.
        /// </summary>
        public static string Info(short grid, gtCustomGrid cg, out short datum, out gtCustomDatum cd, out string src)
        {
            datum = 0; cd = null; src = "";
            if (grid == (short)Grid.CUSTOM_GRID)
            {
                if (cg == null) return "No custom grid set";
                datum = cg.GetDatumInx(); src = "custom";
                // cd is set only for a custom datum and stays null otherwise.
                if (datum == (short)Datum.CUSTOM_DATUM) cd = cg.GetCustomDatum();
                return null;
            }
            gtTable t = gtTable.Load("grids.tsv"), dt = gtTable.Load("datums.tsv");
            // NO_GRID is treated as an unknown grid.
            string[] r = t == null || grid == (short)Grid.NO_GRID ? null : t.Find("value", grid.ToString(CultureInfo.InvariantCulture));
            if (r == null) return "Unknown grid";
            src = t.Str(r, "source");
            string[] dr = dt.Find("datum", t.Str(r, "datum"));
            // An empty source, or a datum name missing from datums.tsv, means the grid cannot be
            // used.
            if (src.Length == 0 || dr == null) return "Grid not defined in this build";
            datum = (short)dt.Num(dr, "value", 0);
            return null;
        }

        /// <summary>
        /// The definition of grid (a Grid member) for zone (null: the zone of lon, radians), or
        /// null with err set.
        /// </summary>
        public static gtGridDef Get(short grid, gtCustomGrid cg, string zone, double lon, out string err)
        {
            err = null;
            gtGridDef g = new gtGridDef();
            if (grid == (short)Grid.CUSTOM_GRID)
            {
                if (cg == null) { err = "No custom grid set"; return null; }
                g.m_datum_inx = cg.GetDatumInx();
                g.m_custom_datum = cg.GetCustomDatum();
                g.m_lat0 = cg.GetLatitudeOfOriginRads(); g.m_lon0 = cg.GetLongitudeOfOriginRads();
                g.m_k = cg.GetScaleFactor(); g.m_x0 = cg.GetFalseEasting(); g.m_y0 = cg.GetFalseNorthing();
                g.m_lat1 = cg.GetLatitudeSP1Rads(); g.m_lat2 = cg.GetLatitudeSP2Rads();
                switch ((Algorithm)cg.GetAlgorithm())
                {
                    case Algorithm.GAUSS:
                    // Gauss is projected the same way as Transverse Mercator.
                    case Algorithm.TRANSVERSE_MERCATOR: g.m_proj = "tmerc"; break;
                    case Algorithm.OBLIQUE_MERCATOR: g.m_proj = "somerc"; break;
                    case Algorithm.LAMBERT_1SP: g.m_proj = "lcc1"; break;
                    case Algorithm.LAMBERT_2SP: g.m_proj = "lcc2"; break;
                    case Algorithm.STEREOGRAPHIC: g.m_proj = "sterea"; break;
                    // The custom Krovak takes a fixed azimuth. Only this custom method sets
                    // m_alpha, and custom grids keep metres as their unit.
                    case Algorithm.JTSK_PROJECTION: g.m_proj = "krovak"; g.m_alpha = 30.2881397527778 * D2R; break;
                    default: err = "Unknown algorithm"; return null;
                }
                return g;
            }
            short datum; gtCustomDatum cd; string src;
            err = Info(grid, cg, out datum, out cd, out src);
            if (err != null) return null;
            g.m_datum_inx = datum;
            gtTable t = gtTable.Load("grids.tsv");
            string[] r = t.Find("value", grid.ToString(CultureInfo.InvariantCulture));
            int z = 0;
            if (src == "zone" || src == "zone3")
            {
                if (zone != null)
                {
                    int i = 0;
                    while (i < zone.Length && char.IsDigit(zone[i])) i++;
                    if (i == 0 || !int.TryParse(zone.Substring(0, i), out z)) { err = "Invalid zone"; return null; }
                }
            }
            if (src == "zone")
            {
                // UTM: zone = floor((lon+180)/6)+1, lon_0 = zone*6-183, k 0.9996, x_0 500000;
                // y_0 10000000 for UTM_SOUTH, UTM_AMG_84 and UTM_MGA_94 (grids.tsv notes).
                if (zone == null) z = Math.Min(60, Math.Max(1, (int)Math.Floor((lon / D2R + 180) / 6) + 1));
                // This catches explicit zones outside 1..60, such as "0" or "61".
                if (z < 1 || z > 60) { err = "Invalid zone"; return null; }
                g.m_proj = "tmerc"; g.m_lon0 = (z * 6 - 183) * D2R; g.m_k = 0.9996; g.m_x0 = 500000;
                if (grid == (short)Grid.UTM_SOUTH || grid == (short)Grid.UTM_AMG_84 || grid == (short)Grid.UTM_MGA_94) g.m_y0 = 10000000;
            }
            else if (src == "zone3")
            {
                // 3-degree Gauss-Krueger: zone = round(lon/3), lon_0 = 3*zone, k 1, x_0 = zone*1000000+500000.
                if (zone == null) z = (int)Math.Round(lon / D2R / 3, MidpointRounding.AwayFromZero);
                // Zone 120 reaches lon_0 = 360 degrees.
                if (z < 0 || z > 120) { err = "Invalid zone"; return null; }
                g.m_proj = "tmerc"; g.m_lon0 = 3 * z * D2R; g.m_x0 = z * 1000000.0 + 500000;
            }
            else if (src.StartsWith("spcs"))
            {
                // State plane: the zone is the FIPS code, looked up in spcs27.tsv or spcs83.tsv.
                if (zone == null) { err = "No state plane zone set"; return null; }
                t = gtTable.Load(src);
                // FIPS codes are matched as four digits, so "401" finds "0401". The stored zone is
                // then taken from the table row.
                r = t == null ? null : t.Find("fips", zone.Trim().PadLeft(4, '0'));
                if (r == null) { err = "Unknown state plane zone"; return null; }
                zone = t.Str(r, "fips");
            }
            // m_proj is still null for every source except "zone" and "zone3". Then t and r are
            // the state plane row, or the grids.tsv row for other sources.
            if (g.m_proj == null)
            {
                g.m_proj = t.Str(r, "proj");
                g.m_lat0 = Rad(t, r, "lat_0", 0); g.m_lon0 = Rad(t, r, "lon_0", 0); g.m_k = t.Num(r, "k", 1);
                g.m_x0 = t.Num(r, "x_0", 0); g.m_y0 = t.Num(r, "y_0", 0); g.m_alpha = Rad(t, r, "alpha", 0);
                g.m_lat1 = Rad(t, r, "lat_1", 0); g.m_lat2 = Rad(t, r, "lat_2", 0);
                // A single "lcc" method is split here: an empty lat_2 column means the
                // one-parallel form.
                if (g.m_proj == "lcc") g.m_proj = t.Str(r, "lat_2").Length == 0 ? "lcc1" : "lcc2";
                if (t.Str(r, "units") == "us-ft") g.m_unit = US_FT;
                g.m_zone = zone;
            }
            else
                g.m_zone = z.ToString(CultureInfo.InvariantCulture);
            return g;
        }

        /// <summary>Grid coordinates (in the grid's unit) of lat, lon (radians) on datum d.</summary>
        public void Forward(gtDatumDef d, double lat, double lon, out double n, out double e)
        {
            double a = d.m_a, e2 = d.m_e2, ec = Math.Sqrt(e2), x, y;
            switch (m_proj)
            {
                case "tmerc": Tm(d, lat, lon, out x, out y); break;
                case "lcc1":
                case "lcc2":
                    {
                        double nn, f, rf;
                        Lcc(d, out nn, out f, out rf);
                        double r = a * f * Math.Pow(LccT(ec, lat), nn), th = nn * (lon - m_lon0);
                        x = r * Math.Sin(th); y = rf - r * Math.Cos(th);
                        break;
                    }
                case "somerc":
                    {
                        double al, b0, kk, rr;
                        Somerc(d, out al, out b0, out kk, out rr);
                        double s = al * Math.Log(Math.Tan(Math.PI / 4 + lat / 2)) - al * ec * Atanh(ec * Math.Sin(lat)) + kk;
                        double b = 2 * (Math.Atan(Math.Exp(s)) - Math.PI / 4), l = al * (lon - m_lon0);
                        double lb = Math.Atan2(Math.Sin(l), Math.Sin(b0) * Math.Tan(b) + Math.Cos(b0) * Math.Cos(l));
                        double bb = Math.Asin(Math.Cos(b0) * Math.Sin(b) - Math.Sin(b0) * Math.Cos(b) * Math.Cos(l));
                        x = m_k * rr * lb; y = m_k * rr * Atanh(Math.Sin(bb));
                        break;
                    }
                case "sterea":
                    {
                        double nn, c, chi0, r2;
                        Sterea(d, out nn, out c, out chi0, out r2);
                        double chi = StereaChi(ec, nn, c, lat), dl = nn * (lon - m_lon0);
                        double b = 1 + Math.Sin(chi) * Math.Sin(chi0) + Math.Cos(chi) * Math.Cos(chi0) * Math.Cos(dl);
                        x = r2 * Math.Cos(chi) * Math.Sin(dl) / b;
                        y = r2 * (Math.Sin(chi) * Math.Cos(chi0) - Math.Cos(chi) * Math.Sin(chi0) * Math.Cos(dl)) / b;
                        break;
                    }
                case "krovak":
                    {
                        double bb, t0, nn, r0, pp;
                        Krovak(d, out bb, out t0, out nn, out r0, out pp);
                        double es = ec * Math.Sin(lat);
                        double u = 2 * (Math.Atan(t0 * Math.Pow(Math.Tan(lat / 2 + Math.PI / 4), bb) / Math.Pow((1 + es) / (1 - es), ec * bb / 2)) - Math.PI / 4);
                        // The longitude difference is taken eastward from lon, which gives the
                        // positive westing that Krovak uses.
                        double v = bb * (m_lon0 - lon);
                        double tt = Math.Asin(Math.Cos(m_alpha) * Math.Sin(u) + Math.Sin(m_alpha) * Math.Cos(u) * Math.Cos(v));
                        double dd = Math.Asin(Math.Cos(u) * Math.Sin(v) / Math.Cos(tt));
                        double r = r0 * Math.Pow(Math.Tan(Math.PI / 4 + pp / 2) / Math.Tan(tt / 2 + Math.PI / 4), nn);
                        // Northing is the southing X and Easting the westing Y, both positive (EPSG:5513).
                        y = r * Math.Cos(nn * dd); x = r * Math.Sin(nn * dd);
                        break;
                    }
                case "omerc": Omerc(d, lat, lon, false, out x, out y); break;
                // gtNzmg works on offsets from the origin and returns northing before easting.
                // That is why y and x are swapped here.
                case "nzmg": gtNzmg.Forward(a, lat - m_lat0, lon - m_lon0, out y, out x); break;
                default: x = y = double.NaN; break;
            }
            // The false origin is added in metres before dividing by m_unit, so a US-foot grid
            // gets x_0 converted too. For example, 500000 m becomes 1640416.67 ft.
            n = (y + m_y0) / m_unit;
            e = (x + m_x0) / m_unit;
        }

        /// <summary>lat, lon (radians) on datum d of grid coordinates n, e.</summary>
        public void Inverse(gtDatumDef d, double n, double e, out double lat, out double lon)
        {
            double a = d.m_a, e2 = d.m_e2, ec = Math.Sqrt(e2);
            // This undoes Forward in reverse order: convert to metres first, then remove the false
            // origin.
            double x = e * m_unit - m_x0, y = n * m_unit - m_y0;
            switch (m_proj)
            {
                case "tmerc": TmInv(d, x, y, out lat, out lon); break;
                case "lcc1":
                case "lcc2":
                    {
                        double nn, f, rf;
                        Lcc(d, out nn, out f, out rf);
                        // A negative n (a southern cone) flips the signs of r and the angle, so
                        // theta keeps the cone's orientation.
                        double sg = Math.Sign(nn), r = sg * Math.Sqrt(x * x + (rf - y) * (rf - y));
                        double th = Math.Atan2(sg * x, sg * (rf - y)), t = Math.Pow(r / (a * f), 1 / nn);
                        lat = Math.PI / 2 - 2 * Math.Atan(t);
                        // This is a fixed 15-step iteration with no convergence test, started from
                        // the spherical value.
                        for (int i = 0; i < 15; i++) lat = Math.PI / 2 - 2 * Math.Atan(t * Math.Pow((1 - ec * Math.Sin(lat)) / (1 + ec * Math.Sin(lat)), ec / 2));
                        lon = th / nn + m_lon0;
                        break;
                    }
                case "somerc":
                    {
                        double al, b0, kk, rr;
                        Somerc(d, out al, out b0, out kk, out rr);
                        double lb = x / m_k / rr, bb = 2 * (Math.Atan(Math.Exp(y / m_k / rr)) - Math.PI / 4);
                        double b = Math.Asin(Math.Cos(b0) * Math.Sin(bb) + Math.Sin(b0) * Math.Cos(bb) * Math.Cos(lb));
                        double l = Math.Atan2(Math.Sin(lb), Math.Cos(b0) * Math.Cos(lb) - Math.Sin(b0) * Math.Tan(bb));
                        lon = m_lon0 + l / al;
                        double s0 = (Math.Log(Math.Tan(Math.PI / 4 + b / 2)) - kk) / al;
                        lat = b;
                        // Fixed-point iteration inverts the ellipsoid-to-sphere latitude map.
                        for (int i = 0; i < 15; i++) lat = 2 * Math.Atan(Math.Exp(s0 + ec * Atanh(ec * Math.Sin(lat)))) - Math.PI / 2;
                        break;
                    }
                case "sterea":
                    {
                        double nn, c, chi0, r2;
                        Sterea(d, out nn, out c, out chi0, out r2);
                        double g = r2 * Math.Tan(Math.PI / 4 - chi0 / 2), h = 2 * r2 * Math.Tan(chi0) + g;
                        double i0 = Math.Atan(x / (h + y)), j = Math.Atan(x / (g - y)) - i0;
                        double chi = chi0 + 2 * Math.Atan((y - x * Math.Tan(j / 2)) / r2);
                        lon = (j + 2 * i0) / nn + m_lon0;
                        double psi = 0.5 * Math.Log((1 + Math.Sin(chi)) / (c * (1 - Math.Sin(chi)))) / nn;
                        lat = 2 * Math.Atan(Math.Exp(psi)) - Math.PI / 2;
                        for (int i = 0; i < 15; i++)
                        {
                            double sl = Math.Sin(lat), psii = Math.Log(Math.Tan(lat / 2 + Math.PI / 4)) - ec * Atanh(ec * sl);
                            // This is a Newton step on isometric latitude. It uses dpsi/dlat =
                            // (1-e^2)/((1-e^2 sin^2) cos).
                            lat -= (psii - psi) * Math.Cos(lat) * (1 - e2 * sl * sl) / (1 - e2);
                        }
                        break;
                    }
                case "krovak":
                    {
                        double bb, t0, nn, r0, pp;
                        Krovak(d, out bb, out t0, out nn, out r0, out pp);
                        double r = Math.Sqrt(x * x + y * y), dd = Math.Atan2(x, y) / nn;
                        double tt = 2 * (Math.Atan(Math.Pow(r0 / r, 1 / nn) * Math.Tan(Math.PI / 4 + pp / 2)) - Math.PI / 4);
                        double u = Math.Asin(Math.Cos(m_alpha) * Math.Sin(tt) - Math.Sin(m_alpha) * Math.Cos(tt) * Math.Cos(dd));
                        double v = Math.Asin(Math.Cos(tt) * Math.Sin(dd) / Math.Cos(u));
                        lon = m_lon0 - v / bb;
                        lat = u;
                        for (int i = 0; i < 15; i++)
                        {
                            double es = ec * Math.Sin(lat);
                            lat = 2 * (Math.Atan(Math.Pow(t0, -1 / bb) * Math.Pow(Math.Tan(u / 2 + Math.PI / 4), 1 / bb) * Math.Pow((1 + es) / (1 - es), ec / 2)) - Math.PI / 4);
                        }
                        break;
                    }
                case "omerc": Omerc(d, x, y, true, out lat, out lon); break;
                case "nzmg": gtNzmg.Inverse(a, y, x, out lat, out lon); lat += m_lat0; lon += m_lon0; break;
                default: lat = lon = double.NaN; break;
            }
        }

        /// <summary>
        /// The argument must lie strictly inside -1..1. At 1 the result is infinite, for instance
        /// in Tm on the equator 90 degrees from the central meridian.
        /// </summary>
        private static double Atanh(double x) { return 0.5 * Math.Log((1 + x) / (1 - x)); }

        private static double Asinh(double x) { return Math.Log(x + Math.Sqrt(x * x + 1)); }

        // Transverse Mercator: Krueger series in n to n^4 (EPSG GN 7-2, "JHS formulas").
        private void TmConst(gtDatumDef d, out double b, out double[] h, out double[] hi, out double m0)
        {
            double f = d.m_f, n = f / (2 - f), n2 = n * n, n3 = n2 * n, n4 = n3 * n;
            // This is the rectifying radius B = a/(1+n)*(1+n^2/4+n^4/64).
            b = d.m_a / (1 + n) * (1 + n2 / 4 + n4 / 64);
            // h holds the forward Krueger coefficients and hi the inverse ones, each to n^4.
            h = new double[] { n / 2 - 2 * n2 / 3 + 5 * n3 / 16 + 41 * n4 / 180, 13 * n2 / 48 - 3 * n3 / 5 + 557 * n4 / 1440, 61 * n3 / 240 - 103 * n4 / 140, 49561 * n4 / 161280 };
            hi = new double[] { n / 2 - 2 * n2 / 3 + 37 * n3 / 96 - n4 / 360, n2 / 48 + n3 / 15 - 437 * n4 / 1440, 17 * n3 / 480 - 37 * n4 / 840, 4397 * n4 / 161280 };
            // m0 is the meridian arc to lat_0, found through its conformal latitude. It is 0 when
            // lat_0 is 0.
            double xo = Conformal(d, m_lat0), s = xo;
            for (int i = 1; i <= 4; i++) s += h[i - 1] * Math.Sin(2 * i * xo);
            m0 = b * s;
        }

        private static double Conformal(gtDatumDef d, double lat)
        {
            double ec = Math.Sqrt(d.m_e2);
            return Math.Atan(Math.Sinh(Asinh(Math.Tan(lat)) - ec * Atanh(ec * Math.Sin(lat))));
        }

        private void Tm(gtDatumDef d, double lat, double lon, out double x, out double y)
        {
            double b, m0; double[] h, hi;
            // The series constants are recomputed on every call.
            TmConst(d, out b, out h, out hi, out m0);
            double beta = Conformal(d, lat);
            double eta0 = Atanh(Math.Cos(beta) * Math.Sin(lon - m_lon0)), xi0 = Math.Asin(Math.Sin(beta) * Math.Cosh(eta0));
            double xi = xi0, eta = eta0;
            for (int i = 1; i <= 4; i++)
            {
                xi += h[i - 1] * Math.Sin(2 * i * xi0) * Math.Cosh(2 * i * eta0);
                eta += h[i - 1] * Math.Cos(2 * i * xi0) * Math.Sinh(2 * i * eta0);
            }
            x = m_k * b * eta;
            y = m_k * (b * xi - m0);
        }

        private void TmInv(gtDatumDef d, double x, double y, out double lat, out double lon)
        {
            double b, m0; double[] h, hi;
            TmConst(d, out b, out h, out hi, out m0);
            double eta = x / (b * m_k), xi = (y + m_k * m0) / (b * m_k), xi0 = xi, eta0 = eta;
            for (int i = 1; i <= 4; i++)
            {
                xi0 -= hi[i - 1] * Math.Sin(2 * i * xi) * Math.Cosh(2 * i * eta);
                eta0 -= hi[i - 1] * Math.Cos(2 * i * xi) * Math.Sinh(2 * i * eta);
            }
            double beta = Math.Asin(Math.Sin(xi0) / Math.Cosh(eta0)), q = Asinh(Math.Tan(beta)), qq = q, ec = Math.Sqrt(d.m_e2);
            // This solves q' = q + e*atanh(e*tanh q') by fixed-point iteration, with q' the
            // isometric latitude.
            for (int i = 0; i < 15; i++) qq = q + ec * Atanh(ec * Math.Tanh(qq));
            lat = Math.Atan(Math.Sinh(qq));
            lon = m_lon0 + Math.Asin(Math.Tanh(eta0) / Math.Cos(beta));
        }

        // Lambert conic conformal (EPSG 9801 with lat_1 = lat_0 and k; 9802 with two parallels).
        private static double LccT(double ec, double lat)
        {
            double es = ec * Math.Sin(lat);
            return Math.Tan(Math.PI / 4 - lat / 2) / Math.Pow((1 - es) / (1 + es), ec / 2);
        }

        private void Lcc(gtDatumDef d, out double n, out double f, out double rf)
        {
            double ec = Math.Sqrt(d.m_e2), p1 = m_proj == "lcc1" ? m_lat0 : m_lat1;
            double m1 = Math.Cos(p1) / Math.Sqrt(1 - d.m_e2 * Math.Sin(p1) * Math.Sin(p1));
            // When the two parallels are equal, the two-parallel formula is 0/0, so n falls back
            // to sin of the parallel.
            if (m_proj == "lcc1" || m_lat1 == m_lat2)
                n = Math.Sin(p1);
            else
            {
                double m2 = Math.Cos(m_lat2) / Math.Sqrt(1 - d.m_e2 * Math.Sin(m_lat2) * Math.Sin(m_lat2));
                n = (Math.Log(m1) - Math.Log(m2)) / (Math.Log(LccT(ec, m_lat1)) - Math.Log(LccT(ec, m_lat2)));
            }
            // k applies only to the one-parallel form. With two parallels the scale comes from the
            // parallels themselves.
            f = m1 / (n * Math.Pow(LccT(ec, p1), n)) * (m_proj == "lcc1" ? m_k : 1);
            // rf is the cone radius at lat_0, the northing origin of the cone.
            rf = d.m_a * f * Math.Pow(LccT(ec, m_lat0), n);
        }

        // Swiss oblique Mercator (conformal sphere, then oblique Mercator on it).
        private void Somerc(gtDatumDef d, out double al, out double b0, out double kk, out double r)
        {
            double e2 = d.m_e2, ec = Math.Sqrt(e2), s0 = Math.Sin(m_lat0), c0 = Math.Cos(m_lat0);
            // This is the radius of the conformal sphere at lat_0.
            r = d.m_a * Math.Sqrt(1 - e2) / (1 - e2 * s0 * s0);
            al = Math.Sqrt(1 + e2 / (1 - e2) * c0 * c0 * c0 * c0);
            b0 = Math.Asin(s0 / al);
            kk = Math.Log(Math.Tan(Math.PI / 4 + b0 / 2)) - al * Math.Log(Math.Tan(Math.PI / 4 + m_lat0 / 2)) + al * ec * Atanh(ec * s0);
        }

        // Oblique stereographic (EPSG 9809): Gauss conformal sphere, then a stereographic projection.
        private void Sterea(gtDatumDef d, out double n, out double c, out double chi0, out double r2)
        {
            double e2 = d.m_e2, ec = Math.Sqrt(e2), s0 = Math.Sin(m_lat0), c0 = Math.Cos(m_lat0), w = 1 - e2 * s0 * s0;
            // This is twice the Gaussian sphere radius sqrt(rho0*nu0), scaled by k.
            r2 = 2 * m_k * Math.Sqrt(d.m_a * (1 - e2) / Math.Pow(w, 1.5) * d.m_a / Math.Sqrt(w));
            n = Math.Sqrt(1 + e2 * c0 * c0 * c0 * c0 / (1 - e2));
            double w1 = Math.Pow((1 + s0) / (1 - s0) * Math.Pow((1 - ec * s0) / (1 + ec * s0), ec), n);
            double sx = (w1 - 1) / (w1 + 1);
            c = (n + s0) * (1 - sx) / ((n - s0) * (1 + sx));
            chi0 = Math.Asin((c * w1 - 1) / (c * w1 + 1));
        }

        private static double StereaChi(double ec, double n, double c, double lat)
        {
            double s = Math.Sin(lat), w = c * Math.Pow((1 + s) / (1 - s) * Math.Pow((1 - ec * s) / (1 + ec * s), ec), n);
            return Math.Asin((w - 1) / (w + 1));
        }

        // Krovak (EPSG 9819): lat_0 the cone's centre latitude, alpha the azimuth, pseudo standard parallel 78.5 degrees.
        private void Krovak(gtDatumDef d, out double b, out double t0, out double n, out double r0, out double pp)
        {
            double e2 = d.m_e2, ec = Math.Sqrt(e2), s0 = Math.Sin(m_lat0), c0 = Math.Cos(m_lat0);
            // This is the pseudo standard parallel, fixed at 78.5 degrees.
            pp = 78.5 * D2R;
            double a = d.m_a * Math.Sqrt(1 - e2) / (1 - e2 * s0 * s0);
            b = Math.Sqrt(1 + e2 * c0 * c0 * c0 * c0 / (1 - e2));
            double g0 = Math.Asin(s0 / b);
            t0 = Math.Tan(Math.PI / 4 + g0 / 2) * Math.Pow((1 + ec * s0) / (1 - ec * s0), ec * b / 2) / Math.Pow(Math.Tan(Math.PI / 4 + m_lat0 / 2), b);
            n = Math.Sin(pp);
            r0 = m_k * a / Math.Tan(pp);
        }

        // Hotine oblique Mercator, variant A (EPSG 9812): lat_0 and lon_0 the centre, alpha the
        // azimuth of the central line, which is also the rectified grid angle.
        private void Omerc(gtDatumDef d, double p, double q, bool inverse, out double r1, out double r2)
        {
            double e2 = d.m_e2, ec = Math.Sqrt(e2), s0 = Math.Sin(m_lat0), c0 = Math.Cos(m_lat0);
            double b = Math.Sqrt(1 + e2 * c0 * c0 * c0 * c0 / (1 - e2));
            double a = d.m_a * b * m_k * Math.Sqrt(1 - e2) / (1 - e2 * s0 * s0);
            // D is held at 1 or more so that the square root below stays real when rounding pushes
            // it under 1 near the equator.
            double t0 = LccT(ec, m_lat0), dd = Math.Max(1, b * Math.Sqrt(1 - e2) / (c0 * Math.Sqrt(1 - e2 * s0 * s0)));
            // With lat_0 = 0, Sign gives 0 and F = D.
            double f = dd + Math.Sqrt(dd * dd - 1) * Math.Sign(m_lat0), h = f * Math.Pow(t0, b), g = (f - 1 / f) / 2;
            double g0 = Math.Asin(Math.Sin(m_alpha) / dd), l0 = m_lon0 - Math.Asin(g * Math.Tan(g0)) / b;
            double cg = Math.Cos(m_alpha), sg = Math.Sin(m_alpha);
            // Forward takes p, q as lat, lon and returns easting, northing. Inverse takes x, y and
            // returns lat, lon.
            if (!inverse)
            {
                double qq = h / Math.Pow(LccT(ec, p), b), s = (qq - 1 / qq) / 2, t = (qq + 1 / qq) / 2;
                double v = Math.Sin(b * (q - l0)), u = (-v * Math.Cos(g0) + s * Math.Sin(g0)) / t;
                double vv = a * Math.Log((1 - u) / (1 + u)) / (2 * b);
                double uu = a * Math.Atan2(s * Math.Cos(g0) + v * Math.Sin(g0), Math.Cos(b * (q - l0))) / b;
                // Rotate from the skew (u, v) axes to the grid by alpha, which is also the
                // rectified angle in variant A.
                r1 = vv * cg + uu * sg;
                r2 = uu * cg - vv * sg;
            }
            else
            {
                // This rotates grid x, y back to the skew axes.
                double vv = p * cg - q * sg, uu = q * cg + p * sg;
                double qq = Math.Exp(-b * vv / a), s = (qq - 1 / qq) / 2, t = (qq + 1 / qq) / 2;
                double v = Math.Sin(b * uu / a), u = (v * Math.Cos(g0) + s * Math.Sin(g0)) / t;
                double tt = Math.Pow(h / Math.Sqrt((1 + u) / (1 - u)), 1 / b);
                r1 = Math.PI / 2 - 2 * Math.Atan(tt);
                for (int i = 0; i < 15; i++) r1 = Math.PI / 2 - 2 * Math.Atan(tt * Math.Pow((1 - ec * Math.Sin(r1)) / (1 + ec * Math.Sin(r1)), ec / 2));
                r2 = l0 - Math.Atan2(s * Math.Cos(g0) - v * Math.Sin(g0), Math.Cos(b * uu / a)) / b;
            }
        }
    }
}
