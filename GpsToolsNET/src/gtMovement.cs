namespace GpsToolsNET
{
    
using System;
using System.Runtime.InteropServices;

    /*
     * <DESCRIPTION name="gtMovement">
     * gtMovement implements movement information intended as a GPS receiver abstraction.
     */

    internal partial class gtMovement : gtObject
    {
    	/**********************
    	 * internal variables *
    	 **********************/
    
    
    
    
    		/** the ground speed */
    		private double m_ground_speed;
    
    		/** the heading */
    		private double m_heading;
    
    		/** the magnetic variation */
    		private double m_magnetic_variation;
    
    		/** validity */
    		private bool m_valid;

    /*
     * <METHOD name="gtMovement">
     * <PROTOTYPE>
     * public gtMovement()
     * </PROTOTYPE>
     * <DESCRIPTION>
     * constructor
     * </DESCRIPTION>
     * </METHOD>
     */

    /*
     * Summary: constructor
     * Params:
     * In:
     * Returns:
     */
    public gtMovement()
    {
    			m_init();
    		} /* gtMovement */

    /*
     * <METHOD name="gtMovement">
     * <PROTOTYPE>
     * public gtMovement(gtMovement a);
     * </PROTOTYPE>
     * <DESCRIPTION>
     * copy constructor
     * </DESCRIPTION>
     * <ARGUMENT name="a">
     * gtMovement object to copy
     * </ARGUMENT>
     * </METHOD>
     */

    /*
     * Summary: copy constructor
     * Params:
     *   In: a - gtMovement
     * Returns:
     */
    public gtMovement(gtMovement a)
    {
    			double dValue;
    			bool bValue;
    
    			m_init();
    			if (a.m_err_num != 0) a.m_clear_err();
    			dValue = a.m_heading;
    			m_heading = dValue;
    			if (a.m_err_num != 0) a.m_clear_err();
    			dValue = a.m_magnetic_variation;
    			m_magnetic_variation = dValue;
    			if (a.m_err_num != 0) a.m_clear_err();
    			bValue = a.m_valid;
    			m_valid = bValue;
    			m_ground_speed = a.GetGroundSpeed(0);
    		} /* gtMovement */

    /*
     * <METHOD name="gtMovement">
     * <PROTOTYPE>
     * public gtMovement(gtNmeaSentence p_sentence);
     * </PROTOTYPE>
     * <DESCRIPTION>
     * constructor
     * </DESCRIPTION>
     * <ARGUMENT name="p_sentence">
     * gtNmeaSentence to use
     * </ARGUMENT>
     * </METHOD>
     */

    /*
     * Summary: constructor
     * Params:
     *   In: (gtNmeaSentence *)sentence
     * Returns:
     */
    public gtMovement(gtNmeaSentence p_sentence)
    {
    			m_init();
    			gtNmeaRMC pRMC;
    			gtNmeaVTG pVTG;
    
    			switch (p_sentence.GetCmd())
    			{
    				case (short)NMEA_CMD.NMEA_CMD_RMC:
    					pRMC = new gtNmeaRMC(p_sentence, (short)Datum.WGS_84);
    					m_ground_speed = pRMC.GetGroundSpeed(0);
    					m_heading = pRMC.GetHeading();
    					m_magnetic_variation = pRMC.GetMagneticVariation();
    					m_valid = pRMC.GetValid();
    					if (pRMC != null && System.Environment.HasShutdownStarted == false && pRMC.ReleaseObject() == 0) pRMC.Destroy();
    					break;
    
    				case (short)NMEA_CMD.NMEA_CMD_VTG:
    					pVTG = new gtNmeaVTG(p_sentence);
    					m_ground_speed = pVTG.GetGroundSpeed(0);
    					m_heading = pVTG.GetHeading();
    					m_magnetic_variation = pVTG.GetMagneticVariation();
    					m_valid = pVTG.GetValid();
    					if (pVTG != null && System.Environment.HasShutdownStarted == false && pVTG.ReleaseObject() == 0) pVTG.Destroy();
    					break;
    
    				default:
    					m_valid = false;
    					m_ground_speed = 0.0;
    					m_heading = 0.0;
    					m_magnetic_variation = 0.0;
    					break;
    			}
    		} /* gtMovement */

    /*
     * <METHOD name="GetHeading">
     * <PROTOTYPE>
     * public double GetHeading();
     * </PROTOTYPE>
     * <DESCRIPTION>
     * Get the heading
     * </DESCRIPTION>
     * </METHOD>
     */

    /*
     * Summary: Get heading
     * Params:
     * Returns: double
     */
    public double GetHeading()
    {
    			if (m_err_num != 0) m_clear_err();
    			return m_heading;
    		} /* GetHeading */

    /*
     * <METHOD name="GetMagneticVariation">
     * <PROTOTYPE>
     * public double GetMagneticVariation();
     * </PROTOTYPE>
     * <DESCRIPTION>
     * Get the magnetic variation
     * </DESCRIPTION>
     * </METHOD>
     */

    /*
     * Summary: Get magnetic variation
     * Params:
     * Returns: double
     */
    public double GetMagneticVariation()
    {
    			if (m_err_num != 0) m_clear_err();
    			return m_magnetic_variation;
    		} /* GetMagneticVariation */

    /*
     * <METHOD name="GetValid">
     * <PROTOTYPE>
     * public boolean GetValid();
     * </PROTOTYPE>
     * <DESCRIPTION>
     * Tell us if the data is valid
     * </DESCRIPTION>
     * </METHOD>
     */

    /*
     * Summary: get validity
     * Params:
     * Returns: bool
     */
    [return: MarshalAs(UnmanagedType.U1)]
    public bool GetValid()
    {
    			if (m_err_num != 0) m_clear_err();
    			return m_valid;
    		} /* GetValid */

    /*
     * <METHOD name="SetVelocity">
     * <PROTOTYPE>
     * public void SetVelocity(double east, double north, double up);
     * </PROTOTYPE>
     * <DESCRIPTION>
     * Accepts a velocity in m/sec; the values are not stored
     * </DESCRIPTION>
     * </METHOD>
     */

    /*
     * Summary: set velocity
     * Params:
     *   In: east, north, up - double
     * Returns:
     */
    public void SetVelocity(double east, double north, double up)
    {
    			if (m_err_num != 0) m_clear_err();
    		} /* SetVelocity */

    /*
     * <METHOD name="SetGroundSpeed">
     * <PROTOTYPE>
     * public void SetGroundSpeed(double p_v);
     * </PROTOTYPE>
     * <DESCRIPTION>
     * Set the ground speed
     * In m/sec
     * </DESCRIPTION>
     * </METHOD>
     */

    /*
     * Summary: set ground speed
     * Params:
     *   In: v - double
     * Returns:
     */
    public void SetGroundSpeed(double v)
    {
    			if (m_err_num != 0) m_clear_err();
    			m_ground_speed = v;
    		} /* SetGroundSpeed */

    /*
     * <METHOD name="SetHeading">
     * <PROTOTYPE>
     * public void SetHeading(double p_v);
     * </PROTOTYPE>
     * <DESCRIPTION>
     * Set the heading
     * </DESCRIPTION>
     * </METHOD>
     */

    /*
     * Summary: set heading
     * Params:
     *   In: v - double
     * Returns:
     */
    public void SetHeading(double v)
    {
    			if (m_err_num != 0) m_clear_err();
    			m_heading = v;
    		} /* SetHeading */

    /*
     * <METHOD name="SetMagneticVariation">
     * <PROTOTYPE>
     * public void SetMagneticVariation(double p_v);
     * </PROTOTYPE>
     * <DESCRIPTION>
     * Set the magnetic variation
     * </DESCRIPTION>
     * </METHOD>
     */

    /*
     * Summary: set magnetic variation
     * Params:
     *   In: v - double
     * Returns:
     */
    public void SetMagneticVariation(double v)
    {
    			if (m_err_num != 0) m_clear_err();
    			m_magnetic_variation = v;
    		} /* SetMagneticVariation */

    /*
     * <METHOD name="SetValid">
     * <PROTOTYPE>
     * public void SetValid(boolean p_v);
     * </PROTOTYPE>
     * <DESCRIPTION>
     * Set the validity
     * </DESCRIPTION>
     * </METHOD>
     */

    /*
     * Summary: set valid
     * Params:
     *   In: v - bool
     * Returns:
     */
    public void SetValid([MarshalAs(UnmanagedType.U1)] bool v)
    {
    			if (m_err_num != 0) m_clear_err();
    			m_valid = v;
    		} /* SetValid */

    /*
     * <METHOD name="GetSentence">
     * <PROTOTYPE>
     * public void GetSentence(gtNmeaSentence sentence);
     * </PROTOTYPE>
     * <DESCRIPTION>
     * get the sentence
     * </DESCRIPTION>
     * <ARGUMENT name="sentence">
     * The sentence to get
     * </ARGUMENT>
     * </METHOD>
     */
    public void GetSentence(gtNmeaSentence sentence)
    {
    			if (m_err_num != 0) m_clear_err();
    			if (sentence != null && sentence.GetCmd() != (short)NMEA_CMD.NMEA_CMD_RMC)
    			{
    				sentence.GetCmd();
    			}
    		} /* GetSentence */

    /*
     * Summary: initialise instance
     * Params:
     * Returns:
     */
    private void m_init()
    {
    			m_heading = 0.0;
    			m_magnetic_variation = 0.0;
    			m_valid = false;
    			m_ground_speed = 0.0;
    		} /* m_init */

    public void Destroy(){System.GC.SuppressFinalize(this);Finalize();}

        /// <summary>
        /// The speed in knots for frm 0, metres per second for 1, km/h for 2 and mph for 3.
        /// </summary>
        public double GetGroundSpeed(int frm)
        {
            if (m_err_num != 0) m_clear_err();
            switch (frm)
            {
                case 1: return m_ground_speed * 0.51444341959472;
                case 2: return m_ground_speed * 1.85199631054099;
                case 3: return m_ground_speed * 1.1507771555;
                default: return m_ground_speed;
            }
        }
    } /* gtMovement */
}
