namespace GpsToolsNET
{
    public partial class Movement
    {
    // *********************
    // *** Private area ****
    // *********************
    
    private gtMovement m_pMovement = default(gtMovement);

    /*
     * Summary: Get ground speed
     * Params:
     * Returns: double
     */
    public double Speed(short frm)
    {
    	// The error check runs after the read, so an error set by GetGroundSpeed is raised here
    	// instead of the speed being returned.
    	double speed = m_pMovement.GetGroundSpeed(frm);
        m_check_err();
    	return speed;
    } /* Speed */
    
    /*
     * Summary: Get heading
     * Params:
     * Returns: double
     */
    public double Heading
    {
        get {			
            // The value is read before the error check, so a pending error from the read surfaces
            // as an exception rather than a stale heading.
            double heading = m_pMovement.GetHeading();
            m_check_err();
            return heading;
        }
    }
        
    /*
     * Summary: Get magnetic variation
     * Params:
     * Returns: double
     */
    public double MagneticVariation
    {
        get {
            // Read first, then check, so any error from the call is thrown before the value
            // reaches the caller.
            double mag_var = m_pMovement.GetMagneticVariation();
            m_check_err();
            return mag_var;
        }
    } /* MagneticVariation */

    /*
     * Summary: constructor
     * Params:
     * Returns:
     */
    internal Movement(gtMovement m)
    {
        m_pMovement = m;
    } /* Movement */

    }
}
