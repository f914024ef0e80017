using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace GpsToolsNET
{
    /// <summary>
    /// Each value is the position in m_cmds plus one, so the two must stay in the same order.
    /// </summary>
    internal enum NMEA_CMD { NMEA_CMD_RMC = 1, NMEA_CMD_GLL = 2, NMEA_CMD_GGA = 3, NMEA_CMD_GSV = 4, NMEA_CMD_GSA = 5, NMEA_CMD_VTG = 6 }
    internal enum GGA_FIELD { GGA_UTC = 1, GGA_LAT = 2, GGA_LAT_IND = 3, GGA_LON = 4, GGA_LON_IND = 5, GGA_GPS_QUALITY = 6, GGA_SATELLITES_IN_VIEW = 7, GGA_HDOP = 8, GGA_ALT = 9, GGA_ALT_IND = 10 }
    internal enum GLL_FIELD { GLL_LAT = 1, GLL_LAT_IND = 2, GLL_LON = 3, GLL_LON_IND = 4, GLL_GPS_UTC = 5, GLL_POSITION_FIX_INDICATOR = 6 }
    internal enum GSV_FIELD { GSV_NUM_MESSAGES = 1, GSV_MESSAGE = 2, GSV_SAT_INFO = 4 }
    internal enum GSA_FIELD { GSA_CHANNELS = 3, GSA_PDOP = 15 }

    /// <summary>
    /// One NMEA sentence split into fields. Field 0 is the full command (talker and sentence id,
    /// as "GPGGA"); the checksum is not a field: GetSentence computes it.
    /// </summary>
    internal class gtNmeaSentence : gtObject
    {
        private static readonly string[] m_cmds = { "RMC", "GLL", "GGA", "GSV", "GSA", "VTG" };
        /// <summary>
        /// Starts with one empty command field, so m_fields[0] always exists. SetSentence keeps
        /// this because Split always returns at least one element.
        /// </summary>
        private List<string> m_fields = new List<string> { string.Empty };
        private char m_start = '$';

        public short GetCmd()
        {
            if (m_err_num != 0) m_clear_err();
            // An unknown command gives IndexOf -1, so GetCmd returns 0.
            return (short)(Array.IndexOf(m_cmds, GetCmdStr().NETGetString()) + 1);
        }

        public gtString GetField(short inx)
        {
            if (m_err_num != 0) m_clear_err();
            if (inx < 0 || inx >= m_fields.Count) return null;
            return new gtString(m_fields[inx]);
        }

        public void SetField(short inx, gtString value)
        {
            if (m_err_num != 0) m_clear_err();
            if (inx < 0)
            {
                m_set_err(1, "Field index out of range");
                return;
            }
            while (m_fields.Count <= inx) m_fields.Add(string.Empty);
            // A null value stores an empty field rather than removing it.
            m_fields[inx] = value != null ? value.NETGetString() ?? string.Empty : string.Empty;
        }

        public short GetCount()
        {
            if (m_err_num != 0) m_clear_err();
            return (short)m_fields.Count;
        }

        public int GetFieldAsInt(int inx)
        {
            // Truncates toward zero: "12.9" gives 12 and "-3.7" gives -3.
            return (int)GetFieldAsDouble(inx);
        }

        public double GetFieldAsDouble(int inx)
        {
            if (m_err_num != 0) m_clear_err();
            double d;
            // The invariant culture makes "12.5" parse with a dot whatever the thread locale. A
            // missing or unparsable field returns 0, the same as a literal 0.
            if (inx < 0 || inx >= m_fields.Count || !double.TryParse(m_fields[inx], NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                return 0;
            return d;
        }

        /// <summary>
        /// The sentence id without its two-letter talker: "GGA" for "GPGGA".
        /// </summary>
        public gtString GetCmdStr()
        {
            if (m_err_num != 0) m_clear_err();
            string c = m_fields[0];
            // Ids starting with 'P' keep all their letters, so "PGRMZ" stays whole. So does any
            // sentence that began with '!'.
            return new gtString(c.Length > 3 && m_start == '$' && c[0] != 'P' ? c.Substring(2) : c);
        }

        /// <summary>
        /// A three-letter id keeps the talker (GP when there is none); a longer one replaces it.
        /// </summary>
        public void SetCmdStr(gtString cmd)
        {
            if (m_err_num != 0) m_clear_err();
            string c = cmd != null ? cmd.NETGetString() ?? string.Empty : string.Empty;
            string old = m_fields[0];
            // "GGA" on a current "GNRMC" gives "GNGGA", and on an empty or three-letter command it
            // gives "GPGGA".
            m_fields[0] = c.Length == 3 ? (old.Length > 3 ? old.Substring(0, 2) : "GP") + c : c;
        }

        public gtString GetFullCmdStr()
        {
            if (m_err_num != 0) m_clear_err();
            return new gtString(m_fields[0]);
        }

        /// <summary>
        /// The sentence with its checksum; crlf adds the line end.
        /// </summary>
        public gtString GetSentence(bool crlf)
        {
            if (m_err_num != 0) m_clear_err();
            string body = string.Join(",", m_fields.ToArray());
            byte sum = 0;
            // XOR of every character between the start character and '*'. Only the low 8 bits of
            // each character count. Example: body "AB" is 0x41 ^ 0x42 = 0x03, written "*03".
            foreach (char ch in body) sum ^= (byte)ch;
            return new gtString(m_start + body + "*" + sum.ToString("X2") + (crlf ? "\r\n" : string.Empty));
        }

        /// <summary>
        /// Splits a sentence; the leading '$' or '!', the checksum and the line end are optional.
        /// </summary>
        public void SetSentence(gtString sentence)
        {
            if (m_err_num != 0) m_clear_err();
            string s = sentence != null ? (sentence.NETGetString() ?? string.Empty).TrimEnd('\r', '\n') : string.Empty;
            // Reset so a sentence without a start character is written back with '$'.
            m_start = '$';
            if (s.Length > 0 && (s[0] == '$' || s[0] == '!'))
            {
                m_start = s[0];
                s = s.Substring(1);
            }
            int star = s.LastIndexOf('*');
            // Only a '*' among the last three characters is taken as the checksum. An earlier '*'
            // stays in the last field. The checksum is dropped, and GetSentence computes a fresh
            // one.
            if (star >= 0 && star >= s.Length - 3) s = s.Substring(0, star);
            m_fields = new List<string>(s.Split(','));
        }

        public void Destroy()
        {
            System.GC.SuppressFinalize(this);
            Finalize();
        }
    }
}
