using System;

namespace GpsToolsNET
{
    public partial class GpsFix
    {
        private gtGpsFix m_pGpsFix;


        public Position Position
        {
            get
            {
                gtPosition retGtPos = m_pGpsFix.GetPosition();
                m_check_error();
                Position ret_pos = new Position(retGtPos);
                return ret_pos;
            }
        }

        public DateTime UTC
        {
            get
            {
                gtDateTime retGtPos = m_pGpsFix.GetUTC();
                m_check_error();
                if (null != retGtPos)
                {
                    DateTime dt = retGtPos.GetDateTimeNET();
                    // The reference that GetUTC added is released once the time is read.
                    if (!System.Environment.HasShutdownStarted && retGtPos.ReleaseObject() == 0) retGtPos.Destroy();
                    return dt;
                }
                else
                    return new DateTime();
            }
        }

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
