using System;

namespace GpsToolsNET
{
    internal partial class gtNmeaVTG : gtObject
    {
        private double m_ground_speed;
        private double m_heading;
        private double m_magnetic_variation;
        private bool m_valid;
        private gtNmeaSentence m_sentence;
        private bool m_sentence_dirty;

        public gtNmeaVTG(gtNmeaSentence p_sentence)
        {
            bool ok = false;
            try
            {
                m_valid = false;
                m_ground_speed = 0.0;
                m_heading = 0.0;
                m_magnetic_variation = 0.0;
                m_sentence = (null);
                m_sentence_dirty = true;
                SetSentence(p_sentence);
                ok = true;
            }
            finally
            {
                if (!ok)
                {
                    Destroy();
                }
            }
        }
        public gtNmeaVTG()
        {
            bool ok = false;
            try
            {
                m_valid = false;
                m_ground_speed = 0.0;
                m_heading = 0.0;
                m_magnetic_variation = 0.0;
                m_sentence = (null);
                m_sentence_dirty = true;
                ok = true;
            }
            finally
            {
                if (!ok)
                {
                    Destroy();
                }
            }
        }

        public override void Close()
        {
            gtNmeaSentence s;
            // Once shutdown has started, the release is skipped and only the reference is dropped,
            // because finalizers may already have run on the sentence.
            if ((m_sentence != null) && (!System.Environment.HasShutdownStarted))
            {
                if (m_sentence.ReleaseObject() == 0)
                {
                    s = m_sentence;
                    if (s != null) s.Destroy();
                }
                m_sentence = (null);
            }
            m_valid = false;
            m_ground_speed = 0.0;
            m_heading = 0.0;
            m_magnetic_variation = 0.0;
            m_sentence_dirty = true;
        }
        public void SetVelocity(double east, double north)
        {
            if (m_err_num != 0)
            {
                m_clear_err();
            }
            // The east and north components are combined into one ground speed; dividing by
            // 0.514443419594720 stores it in knots, the unit every getter and setter here converts
            // from. Example: east 3, north 4 gives 5 in the input unit, stored as about 9.719.
            double speed = Math.Sqrt(east * east + north * north);
            m_ground_speed = speed / 0.514443419594720;
            m_sentence_dirty = true;
            // With no movement Atan2 has no meaningful direction, so the heading is reset to zero
            // instead of being computed.
            if ((north == 0.0) && (east == 0.0))
            {
                if (m_heading != 0.0)
                {
                    m_heading = 0.0;
                    m_sentence_dirty = true;
                }
            }
            else
            {
                // This turns the math angle, counted anticlockwise from east, into a compass
                // bearing, counted clockwise from north. Example: east 0, north 1 gives pi/2 -
                // pi/2 = 0, due north; east 1, north 0 gives pi/2, which is 90 degrees.
                double bearing = Math.PI / 2 - Math.Atan2(north, east);
                // Atan2 can return up to pi, so the difference can fall below zero; adding 2*pi
                // keeps the bearing within 0 to 360 degrees. Example: east -1, north 0 gives pi/2
                // - pi = -pi/2, which wraps to 3*pi/2, or 270 degrees.
                if (bearing < 0.0)
                {
                    bearing = bearing + 2 * Math.PI;
                }
                double degrees = bearing * 180.0 / Math.PI;
                if (m_heading != degrees)
                {
                    m_heading = degrees;
                    m_sentence_dirty = true;
                }
            }
        }
        public double GetGroundSpeed(int frm)
        {
            double knots;
            knots = m_ground_speed;
            double speed = knots;
            // The stored value is in knots. Code 1 multiplies by 0.5144 (metres per second), 2 by
            // 1.852 (kilometres per hour) and 3 by 1.1508 (miles per hour). Code 0 and any unknown
            // code return the raw knots value.
            switch (frm)
            {
                case 1:
                    speed = knots * 0.514443419594720;
                    break;
                case 2:
                    speed = knots * 1.85199631054099;
                    break;
                case 3:
                    speed = knots * 1.1507771555;
                    break;
            }
            return speed;
        }
        public void SetGroundSpeed(double speed, int frm)
        {
            double v = 0.0;
            // This is the inverse of GetGroundSpeed. Code 0 means knots; any code outside 0 to 3
            // stores 0.0, not the input.
            switch (frm)
            {
                case 0:
                    v = speed;
                    break;
                case 1:
                    v = speed / 0.514443419594720;
                    break;
                case 2:
                    v = speed / 1.85199631054099;
                    break;
                case 3:
                    v = speed / 1.1507771555;
                    break;
            }
            m_ground_speed = v;
            m_sentence_dirty = true;
        }
        public double GetHeading()
        {
            return m_heading;
        }
        public void SetHeading(double heading)
        {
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
            if (m_magnetic_variation != variation)
            {
                m_magnetic_variation = variation;
                m_sentence_dirty = true;
            }
        }
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public bool GetValid()
        {
            return m_valid;
        }
        public void SetValid([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool valid)
        {
            if (m_valid != valid)
            {
                m_valid = valid;
                m_sentence_dirty = true;
            }
        }
        public void SetSentence(gtNmeaSentence sentence)
        {
            gtNmeaSentence s;
            // Only a VTG sentence is accepted. Any other sentence, or null, leaves the current state
            // unchanged.
            if ((sentence != null) && (sentence.GetCmd() == (short)NMEA_CMD.NMEA_CMD_VTG))
            {
                // The new sentence gets its reference before the old one is released. This keeps
                // it alive when the same object is passed in again.
                sentence.AddReference();
                // Close resets all fields, so a field missing from the new sentence reads as
                // zero or false rather than keeping its old value.
                Close();
                if ((m_sentence != null) && (!System.Environment.HasShutdownStarted))
                {
                    if (m_sentence.ReleaseObject() == 0)
                    {
                        s = m_sentence;
                        if (s != null) s.Destroy();
                    }
                    m_sentence = (null);
                }
                m_sentence = sentence;
                gtString so;
                so = sentence.GetField(2);
                if (so != null)
                {
                    // Field 2 is valid only when its first character is 'T'.
                    m_valid = so.GetChar(0) == 'T';
                    // Every field string returned by GetField is released once it has been read.
                    // It is freed when the count reaches zero, except during shutdown, when
                    // finalization order makes the release unreliable.
                    if ((!System.Environment.HasShutdownStarted) && (so.ReleaseObject() == 0))
                    {
                        so.Destroy();
                    }
                }
                gtString gs;
                gs = m_sentence.GetField(5);
                if (gs != null)
                {
                    m_ground_speed = gs.ToDouble();
                    if ((!System.Environment.HasShutdownStarted) && (gs.ReleaseObject() == 0))
                    {
                        gs.Destroy();
                    }
                }
                gtString hs;
                hs = m_sentence.GetField(1);
                if (hs != null)
                {
                    m_heading = hs.ToDouble();
                    if ((!System.Environment.HasShutdownStarted) && (hs.ReleaseObject() == 0))
                    {
                        hs.Destroy();
                    }
                }
                gtString ms;
                ms = m_sentence.GetField(3);
                if (ms != null)
                {
                    // A zero in field 3 leaves the variation as Close reset it. Any other value is
                    // stored as the heading minus this field, so field 1 must be read first.
                    double mv = ms.ToDouble();
                    if (mv != 0.0)
                    {
                        m_magnetic_variation = m_heading - mv;
                    }
                    if ((!System.Environment.HasShutdownStarted) && (ms.ReleaseObject() == 0))
                    {
                        ms.Destroy();
                    }
                }
                // The cached values now match the attached sentence. Any setter that changes a
                // value marks it dirty again.
                m_sentence_dirty = false;
            }
        }
        public override gtString GetString()
        {
            gtNmeaSentence s;
            gtString text;
            // The sentence obtained here is released after the text is taken from it.
            // GetSentence(true) is used here, while the public Sentence property passes false.
            s = GetSentence();
            if (s != null)
            {
                text = s.GetSentence(true);
            }
            else
            {
                text = null;
            }
            if ((s != null) && (!System.Environment.HasShutdownStarted) && (s.ReleaseObject() == 0))
            {
                s.Destroy();
            }
            return text;
        }
        private void m_init()
        {
            m_valid = false;
            m_ground_speed = 0.0;
            m_heading = 0.0;
            m_magnetic_variation = 0.0;
            m_sentence = (null);
            m_sentence_dirty = true;
        }
        /// <summary>
        /// This applies the same east-based-angle-to-bearing conversion as SetVelocity, taking
        /// radians and returning degrees in the range 0 to 360.
        /// </summary>
        private double m_trig_to_bearing(double v)
        {
            v = Math.PI / 2 - v;
            if (v < 0.0)
            {
                v = v + 2 * Math.PI;
            }
            return v * 180.0 / Math.PI;
        }
        public void Destroy()
        {
            System.GC.SuppressFinalize(this);
            Finalize();
        }

        public gtNmeaSentence GetSentence()
        {
            if (m_sentence != null) m_sentence.AddReference();
            return m_sentence;
        }
    }
}
