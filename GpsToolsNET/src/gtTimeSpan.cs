using System;

namespace GpsToolsNET
{
    internal class gtTimeSpan : gtObject
    {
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

    /// <summary>
    /// A re-entrant lock for one object's critical section.
    /// </summary>
    internal class gtCriticalSection
    {
        private readonly object m_sync = new object();
        public void Lock() { System.Threading.Monitor.Enter(m_sync); }
        public void Unlock() { System.Threading.Monitor.Exit(m_sync); }
    }

    internal struct OVERLAPPED
    {
        public int Internal;
        public int InternalHigh;
        public int Offset;
        public int OffsetHigh;
        public IntPtr hEvent;
    }

    /// <summary>
    /// A complex number for gtNzmg: the real part, then the imaginary part.
    /// </summary>
    internal struct nz_complex
    {
        public double real;
        public double imag;
    }
}
