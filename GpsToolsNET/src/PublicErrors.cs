namespace GpsToolsNET
{
    // The error halves of the public classes: after each call into the inner object, its error
    // (if any) is raised as an exception carrying the error text, as NmeaGGA and NmeaGLL do.

    public partial class Position
    {
        /// <summary>
        /// The inner calls clear their error on entry, as gtGpsFix and gtCustomGrid do, so a
        /// nonzero number belongs to the call just made. Errors surface as a plain System.Exception
        /// carrying the description, so callers can't catch a narrower type.
        /// </summary>
        private void m_check_error()
        {
            if (m_gtPosition.GetErrNum() != 0) { throw new System.Exception(new string(m_gtPosition.GetErrDesc())); }
        }
    }

    public partial class GpsFix
    {
        private void m_check_error()
        {
            if (m_pGpsFix.GetErrNum() != 0) { throw new System.Exception(new string(m_pGpsFix.GetErrDesc())); }
        }
    }

    public partial class CustomGrid
    {
        private void m_check_error()
        {
            if (m_pCustomGrid.GetErrNum() != 0) { throw new System.Exception(new string(m_pCustomGrid.GetErrDesc())); }
        }
    }

    public partial class NmeaSentence
    {
        private void m_check_error()
        {
            if (m_pNmeaSentence.GetErrNum() != 0) { throw new System.Exception(new string(m_pNmeaSentence.GetErrDesc())); }
        }
    }

    public partial class Satellite
    {
        /// <summary>
        /// Same check as m_check_error. Only the name differs by class.
        /// </summary>
        private void m_check_err()
        {
            if (m_pSatellite.GetErrNum() != 0) { throw new System.Exception(new string(m_pSatellite.GetErrDesc())); }
        }
    }

    public partial class Satellites
    {
        private void m_check_err()
        {
            if (m_pSatellites.GetErrNum() != 0) { throw new System.Exception(new string(m_pSatellites.GetErrDesc())); }
        }
    }

    public partial class NmeaRMC
    {
        private void m_check_err()
        {
            if (m_pNmeaRMC.GetErrNum() != 0) { throw new System.Exception(new string(m_pNmeaRMC.GetErrDesc())); }
        }
    }

    public partial class Quality
    {
        private void m_check_err()
        {
            if (m_pQuality.GetErrNum() != 0) { throw new System.Exception(new string(m_pQuality.GetErrDesc())); }
        }
    }

    public partial class Movement
    {
        private void m_check_err()
        {
            if (m_pMovement.GetErrNum() != 0) { throw new System.Exception(new string(m_pMovement.GetErrDesc())); }
        }
    }
}
