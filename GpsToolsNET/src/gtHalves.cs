using System;

namespace GpsToolsNET
{
    // The halves of classes whose other members live in their own files.

    internal partial class gtNmeaGGA
    {
        /// <summary>
        /// The sentence this object was set from, with a reference for the caller; null if none.
        /// </summary>
        public gtNmeaSentence GetSentence()
        {
            if (m_sentence != null) m_sentence.AddReference();
            return m_sentence;
        }
    }

    internal partial class gtNmeaGLL
    {
        public gtNmeaSentence GetSentence()
        {
            if (m_sentence != null) m_sentence.AddReference();
            return m_sentence;
        }
    }

    internal partial class gtNmeaVTG
    {
        public gtNmeaSentence GetSentence()
        {
            if (m_sentence != null) m_sentence.AddReference();
            return m_sentence;
        }
    }

    internal partial class gtNmeaRMC
    {
        public gtNmeaSentence GetSentence()
        {
            if (m_sentence != null) m_sentence.AddReference();
            return m_sentence;
        }

        public void Destroy()
        {
            System.GC.SuppressFinalize(this);
            Finalize();
        }
    }

    internal partial class gtMovement
    {
        /// <summary>
        /// The speed in knots for frm 0, metres per second for 1, km/h for 2 and mph for 3.
        /// </summary>
        public double GetGroundSpeed(int frm)
        {
            if (m_err_num != 0) m_clear_err0();
            switch (frm)
            {
                case 1: return m_ground_speed * 0.51444341959472;
                case 2: return m_ground_speed * 1.85199631054099;
                case 3: return m_ground_speed * 1.1507771555;
                default: return m_ground_speed;
            }
        }
    }

    internal partial class gtNmeaParser
    {
        /// <summary>
        /// The sentence that the last successful Parse found, without its line end; the caller owns it.
        /// </summary>
        public gtNmeaSentence ReadSentence()
        {
            if (m_err_num != 0) m_clear_err0();
            short len = m_sentence_len();
            char[] text = new char[len];
            for (int i = 0; i < len; i++)
                text[i] = (char)(byte)m_buf[(m_sentence_start + i) % RING_GPS_BUFSZ];
            gtNmeaSentence sentence = new gtNmeaSentence();
            sentence.SetSentence(new gtString(new string(text)));
            return sentence;
        }
    }
}

namespace GpsToolsNET
{
    internal partial class gtSatellites
    {
        /// <summary>
        /// The satellite at a 1-based index, with a reference for the caller.
        /// </summary>
        public gtSatellite Item(short index)
        {
            if (m_err_num != 0) m_clear_err0();
            gtSatellite sat = (gtSatellite)m_list.GetByIndex(index);
            if (sat == null) m_set_err(1, "Satellite index out of range");
            return sat;
        }
    }
}
