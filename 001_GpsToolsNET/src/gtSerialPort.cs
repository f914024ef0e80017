using System;

namespace GpsToolsNET
{
    // The serial path: opening a port and moving its bytes. Filled by the NmeaParser work.

    internal partial class gtSerial
    {
        public static gtLinkedList GetPorts(bool bDescription, int iPortMask, gtString strPrefix, object unused)
        {
            return new gtLinkedList();
        }

        public static gtLinkedList GetFreePorts(int max_port)
        {
            return new gtLinkedList();
        }
    }

    internal partial class gtSerialEx
    {
        private bool m_init_dcb()
        {
            m_set_err(1, "Serial ports are not available in this build");
            return false;
        }

        private void m_init_timeouts()
        {
        }

        private void m_worker_thread()
        {
        }
    }

    internal partial class gtNmeaSerial
    {
        public void Open()
        {
            if (m_err_num != 0) m_clear_err0();
            m_set_err(1, "Serial ports are not available in this build");
        }

        private bool m_autodetect_serial()
        {
            return false;
        }
    }

    internal partial class gtLicense
    {
        private static string m_key;

        public static void SetKey(string key)
        {
            m_key = key;
        }

        public bool LicenseKey(string product)
        {
            m_set_err(1, "License key not valid");
            return false;
        }
    }
}
