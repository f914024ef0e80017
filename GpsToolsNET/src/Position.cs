/*
 * Wraps a native gtPosition and exposes it through .NET types. Each accessor or method forwards to
 * the wrapped object and then calls m_check_error. gtString results are converted with
 * NETGetString, and enum values pass through short or int casts. Latitude and Longitude add a
 * degree view over the radian getters and setters. Methods that take a second Position pass its
 * wrapped gtPosition, or null when the argument is null. The internal constructor and
 * GetGtPosition share the wrapped object with other code, while the copy constructor and Copy
 * duplicate it.
 */
using System;

namespace GpsToolsNET
{
    public partial class Position
    {
        /// <summary>
        /// The wrapped native object that every member reads or changes; only the constructors
        /// assign it.
        /// </summary>
        private gtPosition m_gtPosition;
        /// <summary>
        /// Adopts the given object without copying it, so changes made through this Position are
        /// seen by any other holder of native_gtPosition.
        /// </summary>
        internal Position(gtPosition native_gtPosition)
        {
            m_gtPosition = native_gtPosition;
        }

        /// <summary>
        /// Makes an independent Position by copying the source's wrapped object, so objPosition
        /// must not be null.
        /// </summary>
        public Position(Position  objPosition)
        {
            m_gtPosition = objPosition.m_gtPosition.Copy();
        }
        /// <summary>
        /// Starts from a new gtPosition built with false; gtPosition decides what that flag
        /// selects.
        /// </summary>
        public Position()
        {
            m_gtPosition = new gtPosition(false);
        }

        /// <summary>
        /// Splits the latitude into degrees, minutes, seconds and a hemisphere text, and converts
        /// the native hemisphere string to a .NET String before the error check.
        /// </summary>
        public void LatitudeDMS(out short Degrees, out short Minutes, out double Seconds, out String Hemisphere)
        {
            gtString tmpHem = null;
            m_gtPosition.GetLatitudeDMS(out Degrees, out Minutes, out Seconds, out tmpHem);
            Hemisphere = tmpHem.NETGetString();
            m_check_error();
        }

        /// <summary>
        /// Same steps as LatitudeDMS, applied to the longitude.
        /// </summary>
        public void LongitudeDMS(out short Degrees, out short Minutes, out double Seconds, out String Hemisphere)
        {
            gtString tmpHem = null;
            m_gtPosition.GetLongitudeDMS(out Degrees, out Minutes, out Seconds, out tmpHem);
            Hemisphere = tmpHem.NETGetString();
            m_check_error();
        }

        /// <summary>
        /// frm is passed unchanged to the native formatter, which picks the text layout; the error
        /// check runs before the conversion to String.
        /// </summary>
        public String LatitudeString(short frm)
        {
            gtString s = m_gtPosition.GetLatitudeString(frm);
            m_check_error();
            return s.NETGetString();
        }

        public String LongitudeString(short frm)
        {
            gtString s = m_gtPosition.GetLongitudeString(frm);
            m_check_error();
            return (s.NETGetString());
        }


        /// <summary>
        /// frm is handed to GetAltitude unchanged, and SetAltitude takes the same kind of code.
        /// </summary>
        public double Altitude(short frm)
        {
            double ret = m_gtPosition.GetAltitude(frm);
            m_check_error();
            return ret;
        }

        /// <summary>
        /// Each part is a double, so fractional degrees or minutes are passed on as given; the
        /// hemisphere text is wrapped in a new gtString.
        /// </summary>
        public void SetLatitudeDMS(double Degrees, double Minutes, double Seconds, String Hemisphere)
        {
            m_gtPosition.SetLatitudeDMS(Degrees, Minutes, Seconds, new gtString(Hemisphere));
            m_check_error();
        }

        public void SetLongitudeDMS(double Degrees, double Minutes, double Seconds, String Hemisphere)
        {
            m_gtPosition.SetLongitudeDMS(Degrees, Minutes, Seconds, new gtString(Hemisphere));
            m_check_error();
        }


        public void SetAltitude(double Alt, short frm)
        {
            m_gtPosition.SetAltitude(Alt, frm);
            m_check_error();
        }

        //
        // Accessor methods
        //
        public double LatitudeRads
        {
            // Raw radian value of the native latitude with no conversion; Latitude below offers
            // the same value in degrees.
            get
            {
                double ret = m_gtPosition.GetLatitudeRads();
                m_check_error();
                return ret;
            }
            set
            {
                m_gtPosition.SetLatitudeRads(value);
                m_check_error();
            }

        }

        public double LongitudeRads
        {
            get
            {
                double ret = m_gtPosition.GetLongitudeRads();
                m_check_error();
                return ret;
            }
            set
            {
                m_gtPosition.SetLongitudeRads(value);
                m_check_error();
            }

        }

        /// <summary>
        /// Northing and Easting go straight to the native getters and setters with no unit
        /// conversion.
        /// </summary>
        public double Northing
        {
            get
            {
                double ret = m_gtPosition.GetNorthing();
                m_check_error();
                return ret;
            }
            set
            {
                m_gtPosition.SetNorthing(value);
                m_check_error();
            }
        }

        public double Easting
        {
            get
            {
                double ret = m_gtPosition.GetEasting();
                m_check_error();
                return ret;
            }
            set
            {
                m_gtPosition.SetEasting(value);
                m_check_error();
            }

        }

        public String Zone
        {
            get
            {
                gtString s = m_gtPosition.GetZoneStr();
                m_check_error();
                // A null native zone string becomes a null String instead of a call on null.
                if (null != s)
                    return s.NETGetString();
                else
                    return null;
            }
            set
            {
                gtString s = new gtString(value);
                m_gtPosition.SetZoneStr(s);
                m_check_error();
            }
        }

        public Datum Datum
        {
            get
            {
                short d = m_gtPosition.GetDatum();
                m_check_error();
                // The native code is cast to Datum without a range check, so a code with no named
                // member still comes back as a Datum value.
                return (Datum)d;
            }
            set
            {
                m_gtPosition.SetDatum((short)value);
                m_check_error();
            }
        }

        public Grid Grid
        {
            get
            {
                short d = m_gtPosition.GetGrid();
                m_check_error();
                // Same unchecked cast as Datum, here to the Grid enum.
                return (Grid)d;
            }
            set
            {
                m_gtPosition.SetGrid((short)value);
                m_check_error();
            }

        }

        public double Latitude
        {
            get
            {
                double d = m_gtPosition.GetLatitudeRads();
                // Radians to degrees: a native value of π/4 gives 0.785398 × 180 / π = 45.
                d = d * 180 / System.Math.PI;
                m_check_error();
                return d;
            }
            set
            {
                // Degrees to radians: 90 becomes (90 / 180) × π = π/2, which is what
                // SetLatitudeRads stores.
                m_gtPosition.SetLatitudeRads((value / 180) * System.Math.PI);
                m_check_error();
            }
        }

        public double Longitude
        {
            get
            {
                double d = m_gtPosition.GetLongitudeRads();
                // Same radian-to-degree conversion as Latitude.
                d = d * 180 / System.Math.PI;
                m_check_error();
                return d;
            }
            set
            {
                m_gtPosition.SetLongitudeRads((value / 180) * System.Math.PI);
                m_check_error();
            }
        }

        public Position Copy()
        {
            // The native copy is checked for null, so a failed copy yields null instead of a
            // Position around nothing.
            gtPosition d = m_gtPosition.Copy();
            m_check_error();
            if (null != d)
                return new Position(d);
            else
                return null;
        }

        /// <summary>
        /// Casts Method to int and otherwise matches the int overload below; a null Position2 is
        /// forwarded as a null native position.
        /// </summary>
        public double Distance(Position Position2, DistanceMethod Method)
        {
            gtPosition p_gt_pos2;
            if (null != Position2)
                p_gt_pos2 = Position2.m_gtPosition;
            else
                p_gt_pos2 = null;

            double dist = m_gtPosition.Distance(p_gt_pos2, (int)Method);
            m_check_error();
            return dist;
        }

        public double Distance(Position Position2, int Method)
        {
            gtPosition p_gt_pos2;
            if (null != Position2)
                p_gt_pos2 = Position2.m_gtPosition;
            else
                p_gt_pos2 = null;

            double dist = m_gtPosition.Distance(p_gt_pos2, Method);
            m_check_error();
            return dist;
        }

        /// <summary>
        /// Returns the degree result of BearingDeg; this overload lets callers pass a method code
        /// that has no DistanceMethod name.
        /// </summary>
        public double Bearing(Position Position2,int Method)
        {
            gtPosition p_gt_pos2;
            if (null != Position2)
                p_gt_pos2 = Position2.m_gtPosition;
            else
                p_gt_pos2 = null;

            double b = m_gtPosition.BearingDeg(p_gt_pos2, Method);
            m_check_error();
            return b;

        }

        public double Bearing(Position Position2, DistanceMethod Method)
        {
            gtPosition p_gt_pos2;
            if (null != Position2)
                p_gt_pos2 = Position2.m_gtPosition;
            else
                p_gt_pos2 = null;

   
                double b = m_gtPosition.BearingDeg(p_gt_pos2, (int)Method);
                m_check_error();
                return b;

        }

        /// <summary>
        /// Changes this position in place by Distance along Bearing in degrees through MoveDeg; the
        /// enum overload only casts Method.
        /// </summary>
        public void Move(double Distance, double Bearing, DistanceMethod Method)
        {
            m_gtPosition.MoveDeg(Distance, Bearing, (int)Method);
            m_check_error();
        }

        public void Move(double Distance, double Bearing, int Method)
        {
            m_gtPosition.MoveDeg(Distance, Bearing, Method);
            m_check_error();
        }

        public int ModifiedCount
        {
            get
            {
                // Read straight from the native counter and, unlike the other members, not
                // followed by m_check_error.
                return m_gtPosition.GetModifiedCount();
            }
        }

        /// <summary>
        /// IsSameGrid and IsSameDatum return the native comparison result; MakeSameGrid and
        /// MakeSameDatum below use the same null mapping for Position2.
        /// </summary>
        public bool IsSameGrid(Position Position2)
        {
            gtPosition p_gt_pos2;
            if (null != Position2)
                p_gt_pos2 = Position2.m_gtPosition;
            else
                p_gt_pos2 = null;

            bool b = m_gtPosition.IsSameGrid(p_gt_pos2);
            m_check_error();
            return b;
        }

        public bool IsSameDatum(Position Position2)
        {
            gtPosition p_gt_pos2;
            if (null != Position2)
                p_gt_pos2 = Position2.m_gtPosition;
            else
                p_gt_pos2 = null;

            bool b = m_gtPosition.IsSameDatum(p_gt_pos2);
            m_check_error();
            return b;
        }

        public void MakeSameGrid(Position Position2)
        {
            gtPosition p_gt_pos2;
            if (null != Position2)
                p_gt_pos2 = Position2.m_gtPosition;
            else
                p_gt_pos2 = null;

            m_gtPosition.MakeSameGrid(p_gt_pos2);
            m_check_error();
        }

        public void MakeSameDatum(Position Position2)
        {
            gtPosition p_gt_pos2;
            if (null != Position2)
                p_gt_pos2 = Position2.m_gtPosition;
            else
                p_gt_pos2 = null;

            m_gtPosition.MakeSameDatum(p_gt_pos2);
            m_check_error();
        }

        public CustomDatum CustomDatum
        {
            set
            {
                gtCustomDatum gtCdatum;
                // Unwraps the CustomDatum to its native object; a null value is passed on as a
                // null native datum.
                if (null != value)
                    gtCdatum = value.GetGtCustomDatum();
                else
                    gtCdatum = null;


                m_gtPosition.SetCustomDatum(gtCdatum);
                m_check_error();
            }

            get
            {
                // Each read builds a new CustomDatum around the returned native object, so two
                // reads give different wrappers; null stays null.
                gtCustomDatum a = m_gtPosition.GetCustomDatum();
                CustomDatum ret;
                if (null != a)
                    ret = new CustomDatum(a);
                else
                    ret = null;
                m_check_error();
                return ret;
            }
        }


        public CustomGrid CustomGrid
        {
            set
            {
                gtCustomGrid gtCgrid;
                if (null != value)
                    gtCgrid = value.GetGtCustomGrid();
                else
                    gtCgrid = null;

                m_gtPosition.SetCustomGrid(gtCgrid);
                m_check_error();
            }

            get
            {
                // Same wrapping rule as CustomDatum: a new CustomGrid on each read, and null when
                // there is none.
                gtCustomGrid a = m_gtPosition.GetCustomGrid();
                CustomGrid ret;
                if (null != a)
                    ret = new CustomGrid(a);
                else
                    ret = null;
                m_check_error();
                return ret;
            }
        }


        /// <summary>
        /// Internal functions
        /// </summary>
        /// <returns></returns>
        internal gtPosition GetGtPosition()
        {
            // Returns the wrapped object itself rather than a copy, so callers inside the assembly
            // share this Position's state and can change it.
            return (m_gtPosition);
        }
    }
}
