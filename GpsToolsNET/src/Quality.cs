
namespace GpsToolsNET
{
    public partial class Quality
    {
        private gtQuality m_pQuality;
        public double HDOP
        {
            get
            {
                var functionReturnValue = m_pQuality.GetHDOP();
                m_check_err();
                return functionReturnValue;
            }
        }
        public double VDOP
        {
            get
            {
                var functionReturnValue = m_pQuality.GetVDOP();
                m_check_err();
                return functionReturnValue;
            }
        }
        public double PDOP
        {
            get
            {
                var functionReturnValue = m_pQuality.GetPDOP();
                m_check_err();
                return functionReturnValue;
            }
        }

        internal Quality(gtQuality a)
        {
            m_pQuality = a;
        }
    }
}
