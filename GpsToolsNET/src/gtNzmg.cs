using System;

namespace GpsToolsNET
{
    /// <summary>
    /// New Zealand Map Grid (LINZ): a power series in latitude, then a complex polynomial.
    /// Latitude differences are in units of 1e5 arc-seconds; results are in radians.
    /// </summary>
    internal partial class gtNzmg
    {
        private static readonly double[] s_psi = { 0.6399175073, -0.1358797613, 0.063294409, -0.02526853, 0.0117879, -0.0055161, 0.0026906, -0.001333, 0.00067, -0.00034 };
        private static readonly double[] s_phi = { 1.5627014243, 0.5185406398, -0.03333098, -0.1052906, -0.0368594, 0.007317, 0.01220, 0.00394, -0.0013 };
        private static readonly double[] s_b = { 0.7557853228, 0, 0.249204646, 0.003371507, -0.001541739, 0.041058560, -0.10162907, 0.01727609, -0.26623489, -0.36249218, -0.6870983, -1.1651967 };
        private static readonly double[] s_c = { 1.3231270439, 0, -0.577245789, -0.007809598, 0.508307513, -0.112208952, -0.15094762, 0.18200602, 1.01418179, 1.64497696, 1.9660549, 2.5127645 };
        private const double SEC5 = 180 * 3600 / Math.PI / 1e5;

        private static unsafe nz_complex* cmult(nz_complex* cr, nz_complex* c1, nz_complex* c2)
        {
            double re = c1->real * c2->real - c1->imag * c2->imag;
            cr->imag = c1->real * c2->imag + c1->imag * c2->real;
            cr->real = re;
            return cr;
        }

        private static unsafe nz_complex* cdiv(nz_complex* cr, nz_complex* c1, nz_complex* c2)
        {
            double m = c2->real * c2->real + c2->imag * c2->imag;
            double re = (c1->real * c2->real + c1->imag * c2->imag) / m;
            cr->imag = (c1->imag * c2->real - c1->real * c2->imag) / m;
            cr->real = re;
            return cr;
        }

        /// <summary>sum of coef[k] * z^(k+1), coef holding complex pairs.</summary>
        private static unsafe nz_complex Series(double[] coef, nz_complex z)
        {
            nz_complex r = new nz_complex(), p = z, c = new nz_complex();
            for (int k = 0; k < coef.Length / 2; k++)
            {
                c.real = coef[2 * k]; c.imag = coef[2 * k + 1];
                cmult(&c, &c, &p);
                cadd(&r, &r, &c);
                cmult(&p, &p, &z);
            }
            return r;
        }

        /// <summary>Northing and easting offsets in metres of dlat, dlon (radians) from the origin.</summary>
        public static void Forward(double a, double dlat, double dlon, out double dn, out double de)
        {
            double dp = dlat * SEC5, pw = dp, psi = 0;
            for (int i = 0; i < s_psi.Length; i++) { psi += s_psi[i] * pw; pw *= dp; }
            nz_complex z = Series(s_b, new nz_complex { real = psi, imag = dlon });
            dn = a * z.real;
            de = a * z.imag;
        }

        /// <summary>dlat, dlon (radians) from the origin of northing and easting offsets dn, de (m).</summary>
        public static unsafe void Inverse(double a, double dn, double de, out double dlat, out double dlon)
        {
            nz_complex z = new nz_complex { real = dn / a, imag = de / a };
            nz_complex zeta = Series(s_c, z);
            for (int it = 0; it < 4; it++)
            {
                // Newton: zeta = (z + sum (k-1) b_k zeta^k) / sum k b_k zeta^(k-1)
                nz_complex num = z, den = new nz_complex(), p = new nz_complex { real = 1 }, c = new nz_complex();
                for (int k = 1; k <= 6; k++)
                {
                    c.real = k * s_b[2 * k - 2]; c.imag = k * s_b[2 * k - 1];
                    cmult(&c, &c, &p);
                    cadd(&den, &den, &c);
                    cmult(&p, &p, &zeta);
                    c.real = s_b[2 * k - 2]; c.imag = s_b[2 * k - 1];
                    cmult(&c, &c, &p);
                    cscale(&c, &c, k - 1);
                    cadd(&num, &num, &c);
                }
                cdiv(&zeta, &num, &den);
            }
            double dp = 0, pw = zeta.real;
            for (int i = 0; i < s_phi.Length; i++) { dp += s_phi[i] * pw; pw *= zeta.real; }
            dlat = dp / SEC5;
            dlon = zeta.imag;
        }

        /// <summary>
        /// nz_complex is handled as two adjacent doubles: the real part at offset 0 and the
        /// imaginary part at offset 8. cr may be the same pointer as an input, because each part is
        /// read before it is written.
        /// </summary>
        unsafe static private nz_complex* cadd(nz_complex* cr, nz_complex* c1, nz_complex* c2)
        {
            *(double*)cr = *(double*)c1 + *(double*)c2;
            *(double*)((byte*)cr + 8) = *(double*)((byte*)c1 + 8) + *(double*)((byte*)c2 + 8);
            return cr;
        }
        unsafe static private nz_complex* csub(nz_complex* cr, nz_complex* c1, nz_complex* c2)
        {
            *(double*)cr = *(double*)c1 - *(double*)c2;
            *(double*)((byte*)cr + 8) = *(double*)((byte*)c1 + 8) - *(double*)((byte*)c2 + 8);
            return cr;
        }
        unsafe static private nz_complex* cscale(nz_complex* cr, nz_complex* c1, double sc)
        {
            *(double*)cr = *(double*)c1 * sc;
            *(double*)((byte*)cr + 8) = *(double*)((byte*)c1 + 8) * sc;
            return cr;
        }
    }

    /// <summary>
    /// A complex number for gtNzmg: the real part, then the imaginary part.
    /// </summary>
    internal struct nz_complex
    {
        public double real;
        public double imag;
    }
}
