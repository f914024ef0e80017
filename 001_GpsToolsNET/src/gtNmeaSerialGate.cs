using System;

namespace GpsToolsNET
{
    // The GpsGate side of gtNmeaSerial: ComPort -1 and -2 read from gtSimple. Filled by the GpsGate work.
    internal partial class gtNmeaSerial
    {
        private bool m_autodetect_gpsgate()
        {
            return false;
        }
    }
}
