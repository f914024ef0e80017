using System;

namespace GpsToolsNET
{
    /// <summary>
    /// A user-defined datum: its ellipsoid (semi-major axis, inverse flattening; 0 for a sphere)
    /// and its Helmert shift to WGS 84 (dx, dy, dz metres; rx, ry, rz arc-seconds in the
    /// position-vector convention, as PROJ's +towgs84; ds ppm). A new one is WGS 84.
    /// </summary>
    internal class gtCustomDatum : gtObject
    {
        public double m_a = 6378137.0;
        public double m_inv_f = 298.257223563;
        public double m_dx, m_dy, m_dz, m_rx, m_ry, m_rz, m_ds;

        public bool Compare(gtCustomDatum d)
        {
            if (m_err_num != 0) m_clear_err();
            if (d == null)
            {
                m_set_err(1, "No datum to compare with");
                return false;
            }
            return m_a == d.m_a && m_inv_f == d.m_inv_f && m_dx == d.m_dx && m_dy == d.m_dy && m_dz == d.m_dz &&
                m_rx == d.m_rx && m_ry == d.m_ry && m_rz == d.m_rz && m_ds == d.m_ds;
        }

        public void SetEllipsoid(double a, double inv_f)
        {
            if (m_err_num != 0) m_clear_err();
            if (!(a > 0) || !(inv_f == 0 || inv_f > 1))
                m_set_err(1, "Invalid ellipsoid");
            else
            {
                m_a = a;
                m_inv_f = inv_f;
            }
        }
    }

    /// <summary>
    /// A user-defined datum for Position.CustomDatum and CustomGrid.CustomDatum. Rotations are in
    /// the position-vector convention: negate coordinate-frame rotations (e.g. EPSG method 9607).
    /// </summary>
    public class CustomDatum
    {
        private gtCustomDatum m_pCustomDatum;

        internal CustomDatum(gtCustomDatum a)
        {
            m_pCustomDatum = a;
        }

        public CustomDatum()
        {
            m_pCustomDatum = new gtCustomDatum();
        }

        internal gtCustomDatum GetGtCustomDatum()
        {
            return m_pCustomDatum;
        }

        private void m_check_error()
        {
            if (m_pCustomDatum.GetErrNum() != 0) { throw new System.Exception(new string(m_pCustomDatum.GetErrDesc())); }
        }

        /// <summary>Semi-major axis in metres (greater than 0).</summary>
        public double SemiMajorAxis
        {
            get { return m_pCustomDatum.m_a; }
            set { m_pCustomDatum.SetEllipsoid(value, m_pCustomDatum.m_inv_f); m_check_error(); }
        }

        /// <summary>Inverse flattening (greater than 1, or 0 for a sphere).</summary>
        public double InverseFlattening
        {
            get { return m_pCustomDatum.m_inv_f; }
            set { m_pCustomDatum.SetEllipsoid(m_pCustomDatum.m_a, value); m_check_error(); }
        }

        /// <summary>Translations to WGS 84 in metres.</summary>
        public double DX { get { return m_pCustomDatum.m_dx; } set { m_pCustomDatum.m_dx = value; } }
        public double DY { get { return m_pCustomDatum.m_dy; } set { m_pCustomDatum.m_dy = value; } }
        public double DZ { get { return m_pCustomDatum.m_dz; } set { m_pCustomDatum.m_dz = value; } }

        /// <summary>Rotations to WGS 84 in arc-seconds, position-vector convention.</summary>
        public double RX { get { return m_pCustomDatum.m_rx; } set { m_pCustomDatum.m_rx = value; } }
        public double RY { get { return m_pCustomDatum.m_ry; } set { m_pCustomDatum.m_ry = value; } }
        public double RZ { get { return m_pCustomDatum.m_rz; } set { m_pCustomDatum.m_rz = value; } }

        /// <summary>Scale difference to WGS 84 in parts per million.</summary>
        public double DS { get { return m_pCustomDatum.m_ds; } set { m_pCustomDatum.m_ds = value; } }

        /// <summary>True when customDatum holds the same ellipsoid and shift.</summary>
        public bool Compare(CustomDatum customDatum)
        {
            bool b = m_pCustomDatum.Compare(customDatum == null ? null : customDatum.m_pCustomDatum);
            m_check_error();
            return b;
        }
    }
}
