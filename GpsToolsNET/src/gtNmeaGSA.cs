namespace GpsToolsNET
{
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
                m_clear_err();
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
                m_clear_err();
            }
            m_iFixType = v;
        }
        public int GetFixType()
        {
            if (m_err_num != 0)
            {
                m_clear_err();
            }
            return m_iFixType;
        }
        public void SetPDOP(double v)
        {
            if (m_err_num != 0)
            {
                m_clear_err();
            }
            m_dblPDOP = v;
        }
        public double GetPDOP()
        {
            if (m_err_num != 0)
            {
                m_clear_err();
            }
            return m_dblPDOP;
        }
        public void SetHDOP(double v)
        {
            if (m_err_num != 0)
            {
                m_clear_err();
            }
            m_dblHDOP = v;
        }
        public double GetHDOP()
        {
            if (m_err_num != 0)
            {
                m_clear_err();
            }
            return m_dblHDOP;
        }
        public void SetVDOP(double v)
        {
            if (m_err_num != 0)
            {
                m_clear_err();
            }
            m_dblVDOP = v;
        }
        public double GetVDOP()
        {
            if (m_err_num != 0)
            {
                m_clear_err();
            }
            return m_dblVDOP;
        }
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public unsafe bool IsSatelliteUsedForFix(int iPRN)
        {
            int vr;
            bool found = false;
            // The unsigned compare accepts only 1 to 99 in one test. A value of zero or less wraps
            // to a large number and is rejected.
            if ((uint)(iPRN - 1) <= (uint)98)
            {
                vr = 0;
                // The search stops at the first match, or after the 12th slot at byte offset 44.
                while (!found)
                {
                    found = *(int*)((byte*)m_iArrPRN + vr) == iPRN;
                    vr = vr + 4;
                    if (vr >= 48)
                    {
                        break;
                    }
                }
            }
            return found;
        }
        public unsafe void SetSentence(gtNmeaSentence a)
        {
            int i;
            gtNmeaSentence s;
            if (m_err_num != 0)
            {
                m_clear_err();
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
                    *(m_iArrPRN + i) = m_sentence.GetFieldAsInt(i + (int)GSA_FIELD.GSA_CHANNELS);
                    i = i + 1;
                }
                while (i < 12);
                m_dblPDOP = m_sentence.GetFieldAsDouble((int)GSA_FIELD.GSA_PDOP);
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
            m_iArrPRN = (int*)gtGlobals.@new(48u);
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
