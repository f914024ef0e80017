namespace GpsToolsNET
{
    public partial class Quality
    {
        private gtQuality m_pQuality;
        /// <summary>
        /// The DOP values are passed through unchanged, with no scaling or range check here.
        /// </summary>
        public double HDOP
        {
            get
            {
                var value = m_pQuality.GetHDOP();
                m_check_err();
                return value;
            }
        }
        public double VDOP
        {
            get
            {
                var value = m_pQuality.GetVDOP();
                m_check_err();
                return value;
            }
        }
        public double PDOP
        {
            get
            {
                var value = m_pQuality.GetPDOP();
                m_check_err();
                return value;
            }
        }

        /// <summary>
        /// Wraps the given object without copying it.
        /// </summary>
        internal Quality(gtQuality a)
        {
            m_pQuality = a;
        }
    }
}
