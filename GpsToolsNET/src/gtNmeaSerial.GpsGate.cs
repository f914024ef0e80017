using System;

namespace GpsToolsNET
{
    // The GpsGate side of gtNmeaSerial: ComPort -1 and -2 read from gtSimple instead of a serial
    // port. -2 first asks for GpsGate to be started (gtSimple.StartGpsGate), then connects as -1.
    internal partial class gtNmeaSerial
    {
        /// <summary>
        /// Open for ports -1 and -2: the first connect is made here, so its error stays set for
        /// the caller; only a connected gateway starts the reading thread.
        /// </summary>
        private void m_open_gpsgate()
        {
            if (m_simple == null) m_simple = new gtSimple();
            if (m_nmea_parser == null)
            {
                m_nmea_parser = new gtNmeaParser();
                m_nmea_parser.SetChecksumMandatory(m_checksum_mandatory);
            }
            m_valid_nmea = false;
            m_stop_ev.Reset();
            if (m_connect_gpsgate()) m_thread.Open(this, null);
            else m_copy_err(m_simple);
        }

        private bool m_connect_gpsgate()
        {
            // A GpsGate that cannot be started leaves its error and nothing is opened.
            if (m_port == -2) m_simple.StartGpsGate();
            if (m_port != -2 || m_simple.GetErrNum() == 0)
            {
                var name = new gtString("");
                m_simple.Open(name);
                if (name != null && !Environment.HasShutdownStarted && name.ReleaseObject() == 0)
                    name.Dispose();
            }
            if (m_simple.GetErrNum() != 0) return false;

            // Bytes left from a lost connection would join the first line of the new one.
            m_nmea_parser.Reset();
            return true;
        }

        /// <summary>
        /// Called by the reading thread while the gateway is closed (after a lost connection):
        /// reconnects, once a second, until it succeeds or the thread is stopped. The error stays
        /// in gtSimple, as no caller waits for it here.
        /// </summary>
        private bool m_autodetect_gpsgate()
        {
            return m_connect_gpsgate() || !m_stop_ev.WaitTimeout(1000);
        }
    }
}
