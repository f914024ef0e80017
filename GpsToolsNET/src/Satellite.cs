namespace GpsToolsNET
{
    public partial class Satellite
    {
        private gtSatellite m_pSatellite;
        public short ID
        {
            get
            {
                // The wrapped handle is narrowed to short. The value is truncated if it is larger
                // than 32767.
                var value = (short)m_pSatellite.GetHandle();
                m_check_err();
                return value;
            }
        }
        /// <summary>
        /// SNR, Elevation and Azimuth come back as shorts, exactly as the wrapped satellite returns
        /// them.
        /// </summary>
        public short SNR
        {
            get
            {
                var value = m_pSatellite.GetSNR();
                m_check_err();
                return value;
            }
        }
        public short Elevation
        {
            get
            {
                var value = m_pSatellite.GetElevation();
                m_check_err();
                return value;
            }
        }
        public short Azimuth
        {
            get
            {
                var value = m_pSatellite.GetAzimuth();
                m_check_err();
                return value;
            }
        }

        /// <summary>
        /// The bool is marshalled as one byte when the getter is called from unmanaged code.
        /// </summary>
        public bool UsedForFix
        {
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            get
            {
                var value = m_pSatellite.GetUsedForFix();
                m_check_err();
                return value;
            }
        }

        internal Satellite(gtSatellite a)
        {
            m_pSatellite = a;
        }
    }
    public partial class Satellites
    {
        private gtSatellites m_pSatellites;
        public Satellite Item(short Index)
        {
            gtSatellite t;
            // The index is passed through unchanged. Any range check and error come from the
            // wrapped object and surface through m_check_err.
            t = m_pSatellites.Item(Index);
            m_check_err();
            // A new Satellite wrapper is made on every call, so two calls with the same index
            // return two different objects.
            return new Satellite(t);
        }
        /// <summary>
        /// Count is a short, matching the short index taken by Item.
        /// </summary>
        public short Count
        {
            get
            {
                var value = m_pSatellites.GetCount();
                m_check_err();
                return value;
            }
        }

        internal Satellites(gtSatellites a)
        {
            m_pSatellites = a;
        }
    }
}
