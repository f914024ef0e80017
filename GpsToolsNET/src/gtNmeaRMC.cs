/*
 * Holds the fields of an NMEA RMC sentence: validity, UTC date and time, position, ground speed,
 * heading and magnetic variation. SetSentence parses a sentence into these fields and keeps a
 * reference to it, while the setters change single fields and set m_sentence_dirty. Position, time
 * and sentence are reference counted: a setter adds a reference to the new object before releasing
 * the old one, and getters that return the stored object add a reference the caller must release.
 * Ground speed is kept in knots and converted on the way in and out.
 */
using System;
using System.Runtime.InteropServices;
namespace GpsToolsNET
{
    partial class gtNmeaRMC : gtObject
    {
        /// <summary>
        /// Multipliers from knots to metres per second, kilometres per hour and miles per hour.
        /// </summary>
        const double kts_to_mps = 0.51444341959472;
        const double kts_to_kph = 1.85199631054099;
        const double kts_to_mph = 1.1507771555;
        double m_ground_speed;
        bool m_valid;
        double m_heading;
        double m_magnetic_variation;
        gtPosition m_position;
        gtDateTime m_utc;
        gtNmeaSentence m_sentence;
        /// <summary>
        /// Set to true when a setter changes a field, and by Close and m_init. It marks that the
        /// stored fields may differ from m_sentence.
        /// </summary>
        bool m_sentence_dirty;
        public gtNmeaRMC(gtNmeaSentence p_sentence, short datum_inx)
        {
            bool done = false;
            try
            {
                m_init();
                SetSentence(p_sentence, datum_inx);
                done = true;
            }
            finally
            {
                if (!done) Dispose();
            }
        }
        public gtNmeaRMC()
        {
            bool done = false;
            try
            {
                m_init();
                done = true;
            }
            finally
            {
                if (!done) Dispose();
            }
        }
        public override void Close()
        {
            // Releases the shared objects and resets every scalar to its empty value. SetSentence
            // relies on this to clear fields a new sentence does not supply. Once runtime shutdown
            // has begun, the releases are skipped.
            if (m_position != null && !Environment.HasShutdownStarted)
            {
                if (m_position.ReleaseObject() == 0) m_position.Dispose();
                m_position = null;
            }
            if (m_utc != null && !Environment.HasShutdownStarted)
            {
                if (m_utc.ReleaseObject() == 0) m_utc.Dispose();
                m_utc = null;
            }
            if (m_sentence != null && !Environment.HasShutdownStarted)
            {
                if (m_sentence.ReleaseObject() == 0) m_sentence.Dispose();
                m_sentence = null;
            }
            m_valid = false;
            m_ground_speed = 0;
            m_heading = 0;
            m_magnetic_variation = 0;
            m_sentence_dirty = true;
        }
        public double GetGroundSpeed(int frm)
        {
            double rv = m_ground_speed;
            double val = rv;
            // frm selects the unit: 0 knots, 1 m/s, 2 km/h, 3 mph. Any other value returns knots
            // unchanged. For 10 knots, frm 1 gives about 5.14 m/s.
            switch (frm)
            {
                case 0:
                    break;
                case 1:
                    rv = val * kts_to_mps;
                    break;
                case 3:
                    rv = val * kts_to_mph;
                    break;
                case 2:
                    rv = val * kts_to_kph;
                    break;
            }
            return rv;
        }
        public void SetGroundSpeed(double speed, int frm)
        {
            if (m_err_num != 0) m_clear_err();
            // val starts at 0, so an unknown frm stores a speed of zero. The input is divided back
            // to knots: 100 km/h with frm 2 stores about 54.0 knots.
            double val = 0;
            switch (frm)
            {
                case 0:
                    val = speed;
                    break;
                case 1:
                    val = speed / kts_to_mps;
                    break;
                case 2:
                    val = speed / kts_to_kph;
                    break;
                case 3:
                    val = speed / kts_to_mph;
                    break;
            }
            m_ground_speed = val;
            m_sentence_dirty = true;
        }
        public void SetVelocity(double east, double north)
        {
            if (m_err_num != 0) m_clear_err();
            double heading;
            // east and north are taken in metres per second, since the magnitude is divided by
            // kts_to_mps. For example, 3 east and 4 north give 5 m/s, about 9.72 knots.
            double speed = Math.Sqrt(east * east + north * north);
            if (m_err_num != 0) m_clear_err();
            m_ground_speed = speed / kts_to_mps;
            m_sentence_dirty = true;
            if (north == 0 && east == 0)
            {
                SetHeading(0);
                return;
            }
            // Turns the math angle, counter-clockwise from east, into a compass bearing, clockwise
            // from north, and wraps negatives into 0..2π. For east -3 and north 0, Atan2 gives π,
            // so π/2 - π = -π/2, which wraps to 3π/2, or 270 degrees.
            double bearing = Math.PI / 2 - Math.Atan2(north, east);
            if (bearing < 0)
                bearing += 2 * Math.PI;
            heading = bearing * 180.0 / Math.PI;
            if (m_err_num != 0) m_clear_err();
            if (m_heading != heading)
            {
                m_heading = heading;
                m_sentence_dirty = true;
            }
        }
        /// <summary>
        /// The caller gets its own reference to the stored time and must release it.
        /// </summary>
        public gtDateTime GetUTC()
        {
            { gtDateTime r_to_reference = m_utc; if (r_to_reference != null) r_to_reference.AddReference(); }
            return m_utc;
        }
        public void SetUTC(gtDateTime date_time)
        {
            // The new value is referenced before the old one is released, so passing the object
            // already stored does not drop its count to zero and dispose it.
            if (date_time != null)
                date_time.AddReference();
            if (m_utc != null && !Environment.HasShutdownStarted)
            {
                if (m_utc.ReleaseObject() == 0) m_utc.Dispose();
                m_utc = null;
            }
            m_utc = date_time;
            m_sentence_dirty = true;
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public bool GetValid()
        {
            return m_valid;
        }
        public void SetValid([MarshalAs(UnmanagedType.U1)] bool valid)
        {
            if (m_valid != valid)
            {
                m_valid = valid;
                m_sentence_dirty = true;
            }
        }
        public double GetHeading()
        {
            return m_heading;
        }
        public void SetHeading(double heading)
        {
            if (m_err_num != 0) m_clear_err();
            if (m_heading != heading)
            {
                m_heading = heading;
                m_sentence_dirty = true;
            }
        }
        public double GetMagneticVariation()
        {
            return m_magnetic_variation;
        }
        public void SetMagneticVariation(double variation)
        {
            if (m_err_num != 0) m_clear_err();
            if (m_magnetic_variation != variation)
            {
                m_magnetic_variation = variation;
                m_sentence_dirty = true;
            }
        }
        public gtPosition GetPosition()
        {
            // Returns a new object from Copy, or null when no position is set. GetPositionNoCopy
            // hands out the stored object itself with an added reference.
            return m_position != null ? m_position.Copy() : null;
        }
        /// <summary>
        /// The caller gets its own reference to the stored position and must release it.
        /// </summary>
        public gtPosition GetPositionNoCopy()
        {
            { gtPosition r_to_reference = m_position; if (r_to_reference != null) r_to_reference.AddReference(); }
            return m_position;
        }
        public void SetPosition(gtPosition position)
        {
            if (m_err_num != 0) m_clear_err();
            if (position != null)
                position.AddReference();
            if (m_position != null && !Environment.HasShutdownStarted)
            {
                if (m_position.ReleaseObject() == 0) m_position.Dispose();
                m_position = null;
            }
            m_position = position;
            m_sentence_dirty = true;
        }
        public void SetSentence(gtNmeaSentence sentence, int datum_inx)
        {
            // Null and non-RMC sentences are ignored and leave every field as it was.
            if (sentence == null) return;
            if (sentence.GetCmd() != (short)NMEA_CMD.NMEA_CMD_RMC) return;
            // Referenced before Close releases the old sentence, which may be this same one.
            sentence.AddReference();
            // Close resets every field, so a scalar field missing from the new sentence stays zero
            // or false afterwards.
            Close();
            if (m_sentence != null && !Environment.HasShutdownStarted)
            {
                if (m_sentence.ReleaseObject() == 0) m_sentence.Dispose();
                m_sentence = null;
            }
            // Fields are read by index: 2 is the status, where 'A' means valid, 7 the speed in
            // knots, 8 the heading, 10 the variation and 11 its direction. Field 11 is read after
            // field 10 because a 'W' negates the value already stored, so 3.1 with W becomes -3.1.
            m_sentence = sentence;
            { gtString v_to_dereference = m_sentence.GetField(2); if (v_to_dereference != null) { m_valid = v_to_dereference.GetChar(0) == 'A'; if (!Environment.HasShutdownStarted && v_to_dereference.ReleaseObject() == 0) v_to_dereference.Dispose(); } }
            { gtString v_to_dereference = m_sentence.GetField(7); if (v_to_dereference != null) { m_ground_speed = v_to_dereference.ToDouble(); if (!Environment.HasShutdownStarted && v_to_dereference.ReleaseObject() == 0) v_to_dereference.Dispose(); } }
            { gtString v_to_dereference = m_sentence.GetField(8); if (v_to_dereference != null) { m_heading = v_to_dereference.ToDouble(); if (!Environment.HasShutdownStarted && v_to_dereference.ReleaseObject() == 0) v_to_dereference.Dispose(); } }
            { gtString v_to_dereference = m_sentence.GetField(10); if (v_to_dereference != null) { m_magnetic_variation = v_to_dereference.ToDouble(); if (!Environment.HasShutdownStarted && v_to_dereference.ReleaseObject() == 0) v_to_dereference.Dispose(); } }
            { gtString v_to_dereference = m_sentence.GetField(11); if (v_to_dereference != null) { if (v_to_dereference.GetChar(0) == 'W') m_magnetic_variation = -m_magnetic_variation; if (!Environment.HasShutdownStarted && v_to_dereference.ReleaseObject() == 0) v_to_dereference.Dispose(); } }
            // The date comes from field 9 and the time from field 1. The temporary strings are
            // released once gtDateTime has been built from them.
            gtString date = m_sentence.GetField(9);
            gtString time = m_sentence.GetField(1);
            m_utc = new gtDateTime(date, time);
            if (date != null && !Environment.HasShutdownStarted && date.ReleaseObject() == 0) date.Dispose();
            if (time != null && !Environment.HasShutdownStarted && time.ReleaseObject() == 0) time.Dispose();
            // Latitude and longitude (fields 3 and 5) are passed with their hemisphere letters
            // (fields 4 and 6) and the datum index. The temporary strings are released after
            // gtPosition is built.
            gtString lat = m_sentence.GetField(3);
            gtString lon = m_sentence.GetField(5);
            gtString lat_hemi = m_sentence.GetField(4);
            gtString lon_hemi = m_sentence.GetField(6);
            m_position = new gtPosition(lat, lon, lat_hemi, lon_hemi, null, null, (short)datum_inx);
            if (lat != null && !Environment.HasShutdownStarted && lat.ReleaseObject() == 0) lat.Dispose();
            if (lon != null && !Environment.HasShutdownStarted && lon.ReleaseObject() == 0) lon.Dispose();
            if (lat_hemi != null && !Environment.HasShutdownStarted && lat_hemi.ReleaseObject() == 0) lat_hemi.Dispose();
            if (lon_hemi != null && !Environment.HasShutdownStarted && lon_hemi.ReleaseObject() == 0) lon_hemi.Dispose();
        }
        public override gtString GetString()
        {
            // Returns the text of the stored sentence, or null if none is set. The reference
            // GetSentence added is released before returning.
            gtNmeaSentence sp = GetSentence();
            gtString rv = sp != null ? sp.GetSentence(true) : null;
            if (sp != null && !Environment.HasShutdownStarted && sp.ReleaseObject() == 0) sp.Dispose();
            return rv;
        }
        void m_init()
        {
            m_valid = false;
            m_ground_speed = 0;
            m_heading = 0;
            m_magnetic_variation = 0;
            m_utc = null;
            m_position = null;
            m_sentence = null;
            m_sentence_dirty = true;
        }
        double m_trig_to_bearing(double v)
        {
            // Same conversion as in SetVelocity: an angle in radians counter-clockwise from east
            // becomes degrees clockwise from north, and a negative result gains one full turn.
            v = Math.PI / 2 - v;
            if (v < 0)
                v += 2 * Math.PI;
            return v * 180.0 / Math.PI;
        }

        public gtNmeaSentence GetSentence()
        {
            // Adds a reference for the caller, who must release it.
            if (m_sentence != null) m_sentence.AddReference();
            return m_sentence;
        }

        public void Destroy()
        {
            // Stops the garbage collector from finalizing this object later and runs Finalize now,
            // so the cleanup runs once, at this call.
            System.GC.SuppressFinalize(this);
            Finalize();
        }
    }
}
