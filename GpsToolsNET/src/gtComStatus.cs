using System;

namespace GpsToolsNET
{
    /// <summary>
    /// State of the GPS connection: port, baud rate, whether NMEA arrives and whether it holds a fix.
    /// </summary>
    internal class gtComStatus : gtObject
    {
        private bool m_valid_fix;
        private bool m_valid_nmea;
        private short m_com_port;
        private int m_baud_rate;

        public gtComStatus()
        {
        }

        /// <summary>
        /// Copies all four fields, so the copy doesn't follow later changes to a.
        /// </summary>
        public gtComStatus(gtComStatus a)
        {
            m_valid_fix = a.m_valid_fix;
            m_valid_nmea = a.m_valid_nmea;
            m_com_port = a.m_com_port;
            m_baud_rate = a.m_baud_rate;
        }

        /// <summary>
        /// Clears only the validity flags. The port and baud rate stay, so the last settings can
        /// still be read after closing.
        /// </summary>
        public override void Close()
        {
            m_valid_fix = false;
            m_valid_nmea = false;
        }

        public bool GetValidFix() { return m_valid_fix; }
        public void SetValidFix(bool v) { m_valid_fix = v; }
        public bool GetValidNmea() { return m_valid_nmea; }
        public void SetValidNmea(bool v) { m_valid_nmea = v; }
        public short GetComPort() { return m_com_port; }
        public void SetComPort(short v) { m_com_port = v; }
        public int GetBaudRate() { return m_baud_rate; }
        public void SetBaudRate(int v) { m_baud_rate = v; }
    }

    /// <summary>
    /// A read-only view that holds the gtComStatus itself rather than a copy, so it shows later
    /// changes to that status.
    /// </summary>
    public class ComStatus
    {
        private gtComStatus m_pComStatus;

        internal ComStatus(gtComStatus a)
        {
            m_pComStatus = a;
        }

        public bool ValidFix { get { return m_pComStatus.GetValidFix(); } }
        public bool ValidNmea { get { return m_pComStatus.GetValidNmea(); } }
        public short ComPort { get { return m_pComStatus.GetComPort(); } }
        public int BaudRate { get { return m_pComStatus.GetBaudRate(); } }
    }
}
