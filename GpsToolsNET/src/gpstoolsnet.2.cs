using System;



namespace GpsToolsNET
{
    public partial class Satellite
    {
        private gtSatellite m_pSatellite;
        public short ID
        {
            get
            {
                // The wrapped handle is narrowed to short. The value is truncated if it is larger
                // than 32767.
                var functionReturnValue = (short)m_pSatellite.GetHandle();
                m_check_err();
                return functionReturnValue;
            }
        }
        public short SNR
        {
            get
            {
                var functionReturnValue = m_pSatellite.GetSNR();
                m_check_err();
                return functionReturnValue;
            }
        }
        public short Elevation
        {
            get
            {
                var functionReturnValue = m_pSatellite.GetElevation();
                m_check_err();
                return functionReturnValue;
            }
        }
        public short Azimuth
        {
            get
            {
                var functionReturnValue = m_pSatellite.GetAzimuth();
                m_check_err();
                return functionReturnValue;
            }
        }

        public bool UsedForFix
        {
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            get
            {
                var functionReturnValue = m_pSatellite.GetUsedForFix();
                m_check_err();
                return functionReturnValue;
            }
        }

        internal Satellite(gtSatellite a)
        {
            m_pSatellite = a;
        }
    }
    public partial class Satellites
    {
        private gtSatellites m_pSatellites;
        public Satellite Item(short Index)
        {
            gtSatellite t;
            // The index is passed through unchanged. Any range check and error come from the
            // wrapped object and surface through m_check_err.
            t = m_pSatellites.Item(Index);
            m_check_err();
            return new Satellite(t);
        }
        public short Count
        {
            get
            {
                var functionReturnValue = m_pSatellites.GetCount();
                m_check_err();
                return functionReturnValue;
            }
        }

        internal Satellites(gtSatellites a)
        {
            m_pSatellites = a;
        }
    }

    public enum Algorithm
    {
        GAUSS = 1,
        OBLIQUE_MERCATOR = 2,
        TRANSVERSE_MERCATOR = 3,
        LAMBERT_2SP = 5,
        LAMBERT_1SP = 7,
        STEREOGRAPHIC = 8,
        JTSK_PROJECTION = 12
    }

    public enum Datum
    {
        WGS_84 = 1,
        ETRS_89 = 2,
        OSGB_36 = 3,
        CH_1903_PLUS = 4,
        RT_90 = 5,
        IRELAND_65 = 6,
        FINLAND_HAYFORD = 7,
        LUREF = 8,
        WGS_72 = 9,
        AGD_84 = 10,
        GDA_94 = 11,
        MGI = 12,
        NZGD_49 = 13,
        NZGD_2000 = 14,
        NTF = 15,
        BD_72 = 16,
        ED_50 = 17,
        DHDN_RAUENBERG = 18,
        NAD_83 = 19,
        NAD_27_US_ALASKA = 20,
        NAD_27_US_EAST = 21,
        NAD_27_US_CONUS = 22,
        NAD_27_US_WEST = 23,
        AMERSFOORT = 24,
        ROME_40 = 25,
        NGO_48 = 26,
        ED_50_DENMARK = 27,
        CUSTOM_DATUM = 28,
        JTSK_DATUM = 29
    }

    public enum DistanceMethod
    {
        GREAT_CIRCLE_DISTANCE = 1,
        GREAT_CIRCLE_DISTANCE_RADIANS = 2,
        PYTHAGORAS = 3
    }

    public partial class NmeaSentence
    {
        private gtNmeaSentence m_pNmeaSentence;
        internal NmeaSentence(gtNmeaSentence a)
        {
            m_pNmeaSentence = a;
        }
        public NmeaSentence()
        {
            m_pNmeaSentence = new gtNmeaSentence();
        }
        public string Fields(short Index)
        {
            gtString s;
            string v;
            s = m_pNmeaSentence.GetField(Index);
            m_check_error();
            // A missing field gives null here, not an empty string.
            if (s != null)
            {
                v = s.TString();
            }
            else
            {
                v = null;
            }
            return v;
        }
        public void SetField(short Index, string Value)
        {
            var p = new gtString(Value);
            m_pNmeaSentence.SetField(Index, p);
            m_check_error();
        }
        public short FieldsCount
        {
            get
            {
                var functionReturnValue = m_pNmeaSentence.GetCount();
                m_check_error();
                return functionReturnValue;
            }
        }

        public string Command
        {
            get
            {
                gtString t;
                string v;
                t = m_pNmeaSentence.GetCmdStr();
                m_check_error();
                if (t != null)
                {
                    v = t.TString();
                }
                else
                {
                    v = null;
                }
                return v;
            }

            set
            {
                var p = new gtString(value);
                m_pNmeaSentence.SetCmdStr(p);
                m_check_error();
            }
        }
        public string Sentence
        {
            get
            {
                gtString t;
                string v;
                t = m_pNmeaSentence.GetSentence(false);
                m_check_error();
                if (t != null)
                {
                    v = t.TString();
                }
                else
                {
                    v = null;
                }
                return v;
            }

            set
            {
                var p = new gtString(value);
                m_pNmeaSentence.SetSentence(p);
                m_check_error();
            }
        }
        public string FullCommand
        {

            set
            {
                // This setter writes the command string with SetCmdStr, the same as Command. Only
                // the getter returns the full command.
                var p = new gtString(value);
                m_pNmeaSentence.SetCmdStr(p);
                m_check_error();
            }
            get
            {
                gtString t;
                string v;
                t = m_pNmeaSentence.GetFullCmdStr();
                m_check_error();
                if (t != null)
                {
                    v = t.TString();
                }
                else
                {
                    v = null;
                }
                return v;
            }
        }
    }

    public partial class NmeaRMC
    {
        private gtNmeaRMC m_pNmeaRMC;
        public double GroundSpeed(short frm)
        {
            var functionReturnValue = m_pNmeaRMC.GetGroundSpeed(frm);
            m_check_err();
            return functionReturnValue;
        }
        public Position Position
        {
            get
            {
                gtPosition t;
                t = m_pNmeaRMC.GetPosition();
                m_check_err();
                return new Position(t);
            }
        }

        public bool Valid
        {
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            get
            {
                var functionReturnValue = m_pNmeaRMC.GetValid();
                m_check_err();
                return functionReturnValue;
            }
        }
        public DateTime UTC
        {
            get
            {
                gtDateTime t;
                DateTime v;
                t = m_pNmeaRMC.GetUTC();
                m_check_err();
                if (t != null)
                {
                    v = t.GetDateTimeNET();
                    // The reference that GetUTC added is released once the time is read.
                    if (!System.Environment.HasShutdownStarted && t.ReleaseObject() == 0) t.Destroy();
                }
                else
                {
                    // A null time is returned as DateTime tick 0, not as an exception, so callers
                    // must treat that value as "no time".
                    var z = new DateTime(0L);
                    v = z;
                }
                return v;
            }
        }

        public double Heading
        {
            get
            {
                var functionReturnValue = m_pNmeaRMC.GetHeading();
                m_check_err();
                return functionReturnValue;
            }
        }
        public double MagneticVariation
        {
            get
            {
                var functionReturnValue = m_pNmeaRMC.GetMagneticVariation();
                m_check_err();
                return functionReturnValue;
            }
        }

        internal NmeaRMC(gtNmeaRMC a)
        {
            m_pNmeaRMC = a;
        }
    }

    public partial class Quality
    {
        private gtQuality m_pQuality;
        public double HDOP
        {
            get
            {
                var functionReturnValue = m_pQuality.GetHDOP();
                m_check_err();
                return functionReturnValue;
            }
        }
        public double VDOP
        {
            get
            {
                var functionReturnValue = m_pQuality.GetVDOP();
                m_check_err();
                return functionReturnValue;
            }
        }
        public double PDOP
        {
            get
            {
                var functionReturnValue = m_pQuality.GetPDOP();
                m_check_err();
                return functionReturnValue;
            }
        }

        internal Quality(gtQuality a)
        {
            m_pQuality = a;
        }
    }

    public delegate void GGA(NmeaGGA p0);
    public delegate void GLL(NmeaGLL p0);
    public delegate void Generic(NmeaSentence p0);

    internal partial class gtNzmg
    {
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
                m_clear_err0();
            }
            // The east and north components are combined into one ground speed; dividing by
            // 0.514443419594720 stores it in knots, the unit every getter and setter here converts
            // from. Example: east 3, north 4 gives 5 in the input unit, stored as about 9.719.
            double vr = Math.Sqrt(east * east + north * north);
            double v = vr / 0.514443419594720;
            m_ground_speed = v;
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
                double vtr = 1.5707963267948966 - Math.Atan2(north, east);
                // Atan2 can return up to pi, so the difference can fall below zero; adding 2*pi
                // keeps the bearing within 0 to 360 degrees. Example: east -1, north 0 gives pi/2
                // - pi = -pi/2, which wraps to 3*pi/2, or 270 degrees.
                if (vtr < 0.0)
                {
                    vtr = vtr + 6.283185307179586;
                }
                double rv = vtr * 180.0 / 3.141592653589793;
                if (m_heading != rv)
                {
                    m_heading = rv;
                    m_sentence_dirty = true;
                }
            }
        }
        public double GetGroundSpeed(int frm)
        {
            double functionReturnValue;
            double v;
            v = m_ground_speed;
            double vr = v;
            // The stored value is in knots. Code 1 multiplies by 0.5144 (metres per second), 2 by
            // 1.852 (kilometres per hour) and 3 by 1.1508 (miles per hour). Code 0 and any unknown
            // code return the raw knots value.
            switch (frm)
            {
                case 1:
                    vr = v * 0.514443419594720;
                    break;
                case 2:
                    vr = v * 1.85199631054099;
                    break;
                case 3:
                    vr = v * 1.1507771555;
                    break;
            }
            functionReturnValue = vr;
            return functionReturnValue;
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
            // Only a sentence whose command id is 6 is accepted. Any other sentence, or null,
            // leaves the current state unchanged.
            if ((sentence != null) && (sentence.GetCmd() == 6))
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
                    // Field 2 is valid only when its first character is 84, ASCII 'T'.
                    bool vv = so.GetChar(0) == 84;
                    m_valid = vv;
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
            gtString functionReturnValue;
            // The sentence obtained here is released after the text is taken from it.
            // GetSentence(true) is used here, while the public Sentence property passes false.
            s = GetSentence();
            if (s != null)
            {
                functionReturnValue = s.GetSentence(true);
            }
            else
            {
                functionReturnValue = null;
            }
            if ((s != null) && (!System.Environment.HasShutdownStarted) && (s.ReleaseObject() == 0))
            {
                s.Destroy();
            }
            return functionReturnValue;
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
            v = 1.5707963267948966 - v;
            if (v < 0.0)
            {
                v = v + 6.283185307179586;
            }
            return v * 180.0 / 3.141592653589793;
        }
        public void Destroy()
        {
            System.GC.SuppressFinalize(this);
            Finalize();
        }
    }

    internal class gtL : gtObject
    {
        private int m_l_handle;
        private int m_error_handle;
        public void Destroy()
        {
            System.GC.SuppressFinalize(this);
            Finalize();
        }
    }

    internal class gtHandle
    {
        static public int CreateNewHandle()
        {
            // Handles come from a shared counter with an atomic increment, so concurrent objects
            // never get the same value. The first handle is the counter's start value plus one.
            return gtInterlocked.Increment(ref Module1.gp);
        }
    }

    internal class gtInterlocked
    {
        static public int Increment(ref int v)
        {
            return System.Threading.Interlocked.Increment(ref v);
        }
        static public int Decrement(ref int v)
        {
            return System.Threading.Interlocked.Decrement(ref v);
        }

    }

    internal class gtNmeaGSA : gtObject
    {
        private int m_iFixType;
        private double m_dblPDOP;
        private double m_dblHDOP;
        private double m_dblVDOP;
        /// <summary>
        /// This is an unmanaged block of 12 ints, 48 bytes, holding the satellite PRNs from the GSA
        /// fields. It is allocated in m_init; the loops count in bytes, with a step of 4.
        /// </summary>
        private unsafe int* m_iArrPRN;
        private gtNmeaSentence m_sentence;
        private bool m_sentence_dirty;

        public gtNmeaGSA()
        {
            bool ok = false;
            try
            {
                m_init();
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
        public override unsafe void Close()
        {
            int vr;
            gtNmeaSentence s;
            if (m_err_num != 0)
            {
                m_clear_err0();
            }
            if ((m_sentence != null) && (!System.Environment.HasShutdownStarted))
            {
                if (m_sentence.ReleaseObject() == 0)
                {
                    s = m_sentence;
                    if (s != null) s.Destroy();
                }
                m_sentence = (null);
            }
            m_iFixType = 0;
            m_dblPDOP = 0.0;
            m_dblHDOP = 0.0;
            m_dblVDOP = 0.0;
            vr = 0;
            // Every PRN slot is zeroed. Zero also means "unused slot" in IsSatelliteUsedForFix,
            // because only PRNs 1 to 99 are searched for.
            do
            {
                *(int*)((byte*)m_iArrPRN + vr) = 0;
                vr = vr + 4;
            }
            while (vr < 48);
            m_sentence_dirty = true;
        }
        public void SetFixType(int v)
        {
            if (m_err_num != 0)
            {
                m_clear_err0();
            }
            m_iFixType = v;
        }
        public int GetFixType()
        {
            int functionReturnValue;
            if (m_err_num != 0)
            {
                m_clear_err0();
            }
            functionReturnValue = m_iFixType;
            return functionReturnValue;
        }
        public void SetPDOP(double v)
        {
            if (m_err_num != 0)
            {
                m_clear_err0();
            }
            m_dblPDOP = v;
        }
        public double GetPDOP()
        {
            double functionReturnValue;
            if (m_err_num != 0)
            {
                m_clear_err0();
            }
            functionReturnValue = m_dblPDOP;
            return functionReturnValue;
        }
        public void SetHDOP(double v)
        {
            if (m_err_num != 0)
            {
                m_clear_err0();
            }
            m_dblHDOP = v;
        }
        public double GetHDOP()
        {
            double functionReturnValue;
            if (m_err_num != 0)
            {
                m_clear_err0();
            }
            functionReturnValue = m_dblHDOP;
            return functionReturnValue;
        }
        public void SetVDOP(double v)
        {
            if (m_err_num != 0)
            {
                m_clear_err0();
            }
            m_dblVDOP = v;
        }
        public double GetVDOP()
        {
            double functionReturnValue;
            if (m_err_num != 0)
            {
                m_clear_err0();
            }
            functionReturnValue = m_dblVDOP;
            return functionReturnValue;
        }
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public unsafe bool IsSatelliteUsedForFix(int iPRN)
        {
            int vr;
            bool functionReturnValue = false;
            // The unsigned compare accepts only 1 to 99 in one test. A value of zero or less wraps
            // to a large number and is rejected.
            if ((uint)(iPRN - 1) <= (uint)98)
            {
                vr = 0;
                // The search stops at the first match, or after the 12th slot at byte offset 44.
                while (!functionReturnValue)
                {
                    functionReturnValue = *(int*)((byte*)m_iArrPRN + vr) == iPRN;
                    vr = vr + 4;
                    if (vr >= 48)
                    {
                        break;
                    }
                }
            }
            return functionReturnValue;
        }
        public unsafe void SetSentence(gtNmeaSentence a)
        {
            int i;
            gtNmeaSentence s;
            if (m_err_num != 0)
            {
                m_clear_err0();
            }
            // A null sentence is ignored, and the previous values and sentence are kept.
            if (a != null)
            {
                a.AddReference();
                if ((m_sentence != null) && (!System.Environment.HasShutdownStarted))
                {
                    if (m_sentence.ReleaseObject() == 0)
                    {
                        s = m_sentence;
                        if (s != null) s.Destroy();
                    }
                    m_sentence = (null);
                }
                m_sentence = a;
                // In the field layout used here, field 2 is the fix type, fields 3 to 14 are the
                // 12 PRN slots, and fields 15 to 17 are PDOP, HDOP and VDOP.
                m_iFixType = a.GetFieldAsInt(2);
                i = 0;
                do
                {
                    *(m_iArrPRN + i) = m_sentence.GetFieldAsInt(i + 3);
                    i = i + 1;
                }
                while (i < 12);
                m_dblPDOP = m_sentence.GetFieldAsDouble(15);
                m_dblHDOP = m_sentence.GetFieldAsDouble(16);
                m_dblVDOP = m_sentence.GetFieldAsDouble(17);
            }
        }
        private unsafe void m_init()
        {
            m_iFixType = 0;
            m_dblPDOP = 0.0;
            m_dblHDOP = 0.0;
            m_dblVDOP = 0.0;
            // The PRN block is allocated once per object. Close only zeroes it and never frees it,
            // so m_init must run exactly once.
            m_iArrPRN = (int*)Module1.@new(48u);
            int vr = 0;
            do
            {
                *(int*)((byte*)m_iArrPRN + vr) = 0;
                vr = vr + 4;
            }
            while (vr < 48);
            m_sentence = (null);
            m_sentence_dirty = true;
        }
        public void Destroy()
        {
            System.GC.SuppressFinalize(this);
            Finalize();
        }
    }
}
