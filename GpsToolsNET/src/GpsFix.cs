using System;

namespace GpsToolsNET
{
    public partial class GpsFix
    {
        private gtGpsFix m_pGpsFix;


        /// <summary>
        /// GetPosition hands back a copy, so changing the returned Position leaves the fix
        /// unchanged.
        /// </summary>
        public Position Position
        {
            get
            {
                gtPosition retGtPos = m_pGpsFix.GetPosition();
                m_check_error();
                return new Position(retGtPos);
            }
        }

        public DateTime UTC
        {
            get
            {
                gtDateTime utc = m_pGpsFix.GetUTC();
                m_check_error();
                if (null != utc)
                {
                    DateTime dt = utc.GetDateTimeNET();
                    // The reference that GetUTC added is released once the time is read.
                    if (!System.Environment.HasShutdownStarted && utc.ReleaseObject() == 0) utc.Destroy();
                    return dt;
                }
                else
                    return new DateTime();
            }
        }

        /// <summary>
        /// 0 means no valid fix, 2 a valid fix without altitude and 3 one with altitude, as
        /// gtGpsFix sets it.
        /// </summary>
        public int FixType
        {
            get
            {
                int i = m_pGpsFix.GetFixType();
                m_check_error();
                return i;
            }
        }

        internal GpsFix(gtGpsFix a)
        {
            m_pGpsFix = a;
        }
    }
}
