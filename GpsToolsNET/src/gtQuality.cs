/*
 * Holds the three dilution-of-precision values of a GPS fix, HDOP, VDOP and PDOP, read from and
 * written to NMEA GSA sentences. Objects can be built empty, copied from another gtQuality or
 * parsed from a sentence. GetSentence writes the values back into a sentence the caller supplies.
 * Each accessor first clears any pending error state.
 */
using System;
namespace GpsToolsNET
{
    class gtQuality : gtObject
    {
        double m_HDOP;
        double m_VDOP;
        double m_PDOP;
        public gtQuality()
        {
            bool done = false;
            try
            {
                m_HDOP = 0;
                m_VDOP = 0;
                m_PDOP = 0;
                done = true;
            }
            finally
            {
                if (!done) Dispose();
            }
        }
        public gtQuality(gtQuality a)
        {
            bool done = false;
            try
            {
                // a must not be null. A null throws before done is set, so the finally block
                // disposes this object and the exception propagates.
                if (a.m_err_num != 0) a.m_clear_err();
                double n = a.m_HDOP;
                m_HDOP = n;
                if (a.m_err_num != 0) a.m_clear_err();
                double n2 = a.m_VDOP;
                m_VDOP = n2;
                if (a.m_err_num != 0) a.m_clear_err();
                double n3 = a.m_PDOP;
                m_PDOP = n3;
                done = true;
            }
            finally
            {
                if (!done) Dispose();
            }
        }
        public gtQuality(gtNmeaSentence p_sentence)
        {
            bool done = false;
            try
            {
                // Values start at 0, so any field the sentence lacks reads as 0. HDOP comes from
                // field 16, VDOP from field 17 and PDOP from the index named by GSA_PDOP.
                m_PDOP = 0;
                m_VDOP = 0;
                m_HDOP = 0;
                // A sentence other than GSA leaves all three values at 0. done is set before the
                // early return so the finally block does not dispose the object.
                if (p_sentence.GetCmd() != (short)NMEA_CMD.NMEA_CMD_GSA) { done = true; return; }
                { gtString v_to_dereference = p_sentence.GetField(16); if (v_to_dereference != null) { m_HDOP = v_to_dereference.ToDouble(); if (!Environment.HasShutdownStarted && v_to_dereference.ReleaseObject() == 0) v_to_dereference.Dispose(); } }
                { gtString v_to_dereference = p_sentence.GetField(17); if (v_to_dereference != null) { m_VDOP = v_to_dereference.ToDouble(); if (!Environment.HasShutdownStarted && v_to_dereference.ReleaseObject() == 0) v_to_dereference.Dispose(); } }
                { gtString v_to_dereference = p_sentence.GetField((short)GSA_FIELD.GSA_PDOP); if (v_to_dereference != null) { m_PDOP = v_to_dereference.ToDouble(); if (!Environment.HasShutdownStarted && v_to_dereference.ReleaseObject() == 0) v_to_dereference.Dispose(); } }
                done = true;
            }
            finally
            {
                if (!done) Dispose();
            }
        }
        public double GetHDOP()
        {
            if (m_err_num != 0) m_clear_err();
            return m_HDOP;
        }
        public double GetVDOP()
        {
            if (m_err_num != 0) m_clear_err();
            return m_VDOP;
        }
        public double GetPDOP()
        {
            if (m_err_num != 0) m_clear_err();
            return m_PDOP;
        }
        public void SetHDOP(double v)
        {
            if (m_err_num != 0) m_clear_err();
            m_HDOP = v;
        }
        public void SetVDOP(double v)
        {
            if (m_err_num != 0) m_clear_err();
            m_VDOP = v;
        }
        public void SetPDOP(double v)
        {
            if (m_err_num != 0) m_clear_err();
            m_PDOP = v;
        }
        public void GetSentence(gtNmeaSentence to_build)
        {
            if (m_err_num != 0) m_clear_err();
            // A null or non-GSA target is left untouched.
            if (to_build == null) return;
            if (to_build.GetCmd() != (short)NMEA_CMD.NMEA_CMD_GSA) return;
            // Each value becomes a temporary string that is stored in its field, and this method's
            // reference to it is then released.
            gtString hd = new gtString(m_HDOP, 1);
            to_build.SetField(16, hd);
            if (hd != null && !Environment.HasShutdownStarted && hd.ReleaseObject() == 0) hd.Dispose();
            gtString vd = new gtString(m_VDOP, 1);
            to_build.SetField(17, vd);
            if (vd != null && !Environment.HasShutdownStarted && vd.ReleaseObject() == 0) vd.Dispose();
            gtString pd = new gtString(m_PDOP, 1);
            to_build.SetField((short)GSA_FIELD.GSA_PDOP, pd);
            if (pd != null && !Environment.HasShutdownStarted && pd.ReleaseObject() == 0) pd.Dispose();
        }
    }
}
