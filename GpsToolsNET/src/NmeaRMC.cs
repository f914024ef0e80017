using System;

namespace GpsToolsNET
{
    public partial class NmeaRMC
    {
        private gtNmeaRMC m_pNmeaRMC;
        /// <summary>
        /// frm is passed through unchanged to the wrapped object, which decides its meaning.
        /// </summary>
        public double GroundSpeed(short frm)
        {
            var value = m_pNmeaRMC.GetGroundSpeed(frm);
            m_check_err();
            return value;
        }
        public Position Position
        {
            get
            {
                gtPosition t;
                t = m_pNmeaRMC.GetPosition();
                m_check_err();
                return new Position(t);
            }
        }

        public bool Valid
        {
            // The bool is marshalled as one byte when the getter is called from unmanaged code.
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            get
            {
                var value = m_pNmeaRMC.GetValid();
                m_check_err();
                return value;
            }
        }
        public DateTime UTC
        {
            get
            {
                gtDateTime t;
                DateTime v;
                t = m_pNmeaRMC.GetUTC();
                m_check_err();
                if (t != null)
                {
                    v = t.GetDateTimeNET();
                    // The reference that GetUTC added is released once the time is read.
                    if (!System.Environment.HasShutdownStarted && t.ReleaseObject() == 0) t.Destroy();
                }
                else
                {
                    // A null time is returned as DateTime tick 0, not as an exception, so callers
                    // must treat that value as "no time".
                    var z = new DateTime(0L);
                    v = z;
                }
                return v;
            }
        }

        public double Heading
        {
            get
            {
                var value = m_pNmeaRMC.GetHeading();
                m_check_err();
                return value;
            }
        }
        public double MagneticVariation
        {
            get
            {
                var value = m_pNmeaRMC.GetMagneticVariation();
                m_check_err();
                return value;
            }
        }

        /// <summary>
        /// Wraps the given object without copying it, so every member reads from it live.
        /// </summary>
        internal NmeaRMC(gtNmeaRMC a)
        {
            m_pNmeaRMC = a;
        }
    }
}
