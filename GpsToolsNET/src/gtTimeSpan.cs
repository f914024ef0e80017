using System;

namespace GpsToolsNET
{
    internal class gtTimeSpan : gtObject
    {
        /// <summary>
        /// TimeSpan is a struct, so this field holds its own copy.
        /// </summary>
        private TimeSpan m_time_span;

        public gtTimeSpan(TimeSpan ts)
        {
            m_time_span = ts;
        }

        public TimeSpan GetTimeSpanNET()
        {
            return m_time_span;
        }
    }
}
