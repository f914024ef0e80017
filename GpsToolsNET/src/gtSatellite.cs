namespace GpsToolsNET
{
    
using System;
using System.Runtime.InteropServices;    

    /*
     * <DESCRIPTION name="gtSatellite">
     * gtSatellite reponsible for satellite information.
     */
internal class gtSatellite : gtObject
{
/**********************
 * internal variables *
 **********************/

		/** the elevation */
		private short m_Elevation;

		/** the azimuth */
		private short m_Azimuth;

		/** the snr */
		private short m_SNR;
		
		/// <summary>
		/// <para>
		/// 	Whether the satellite has been used for position fix
		/// </para>
		/// </summary>
		private bool m_used_for_fix;
		
		public gtSatellite () {
		m_Elevation = 0;
		m_Azimuth = 0;
		m_SNR = 0;
		m_used_for_fix = false;
	} /* gtSatellite */
    
	/// <summary>
	/// Fetch the elevation of the satellite.
	/// </summary>
	/// <returns>
	/// The elevation.
	/// </returns>
    public short GetElevation() { return m_Elevation; }
    
	/// <summary>
	/// Set the elevation of the satellite.
	/// </summary>
	/// <param name="v">
	/// The new elevation.
	/// </param>
    public void SetElevation(short v) { m_Elevation = v; }
    
	/// <summary>
	/// Fetch the azimuth of the satellite.
	/// </summary>
	/// <returns>
	/// The azimuth.
	/// </returns>
    public short GetAzimuth() { return m_Azimuth; }
    
	/// <summary>
	/// Set the azimuth of the satellite.
	/// </summary>
	/// <param name="v">
	/// The new azimuth.
	/// </param>
    public void SetAzimuth(short v) {  m_Azimuth = v; }
    
	/// <summary>
	/// Fetch the SNR of the satellite.
	/// </summary>
	/// <returns>
	/// The SNR.
	/// </returns>
    public short GetSNR() {  return m_SNR; }
    
	/// <summary>
	/// Set the SNR of the satellite.
	/// </summary>
	/// <param name="v">
	/// The new SNR.
	/// </param>
    public void SetSNR(short v) {  m_SNR = v; }
    
	[return: MarshalAs(UnmanagedType.U1)]
    public bool GetUsedForFix() {  return m_used_for_fix; }
    
	public void SetUsedForFix([MarshalAs(UnmanagedType.U1)]bool v) {  m_used_for_fix = v; }

    public void Destroy(){System.GC.SuppressFinalize(this);Finalize();}

} /* gtSatellite */


    /*
     * <DESCRIPTION name="gtSatellites">
     * gtSatellites is responsible for groups of satellites.
     */
internal partial class gtSatellites : gtObject
{
		/** the list of satellites */
		private gtLinkedList m_list;

		/** the next message to use */
		private int m_next_message;
		
		public gtSatellites() {
		gtLinkedList pTmp = new gtLinkedList();
            m_list = pTmp;
            if(pTmp != null)
            {
              pTmp.Close();
            }
		m_next_message = 1;
	} /* gtSatellites */
		
	/// <summary>
	/// Empty the list of satellites and restart at the first message.
	/// </summary>
	public override void Close()
	{
		m_list.Close();
		m_next_message = 1;
	}

	/// <summary>
	/// Fetch the number of satellites tracked by this object.
	/// </summary>
	/// <returns>
	/// Number of satellites.
	/// </returns>
	public short GetCount()
	{
		if (m_err_num != 0)
		{
			m_clear_err();
		}
		return (short)m_list.Count();
	}
	
	[return: MarshalAs(UnmanagedType.U1)]
public bool Build(gtNmeaSentence p_sentence)
	{
		if (m_err_num != 0)
		{
			m_clear_err();
		}
		if (p_sentence == null)
		{
			return false;
		}
		gtString pField;
		int totalFields;
		
		gtSatellite pSat;
		short num;
		
		if (p_sentence.GetCmd() == (short)NMEA_CMD.NMEA_CMD_GSV)
		{
			pField = p_sentence.GetField((short)GSV_FIELD.GSV_MESSAGE);
			num = pField != null ? pField.ToShort() : (short)0;
			if (pField != null && System.Environment.HasShutdownStarted == false && pField.ReleaseObject() == 0) pField.Destroy();

			if (num != m_next_message)
			{
				m_cleanup();
				return false;
			}
			totalFields = p_sentence.GetCount();
			for (int i = (int)GSV_FIELD.GSV_SAT_INFO; i < totalFields; )
			{
				pField = p_sentence.GetField((short)i);
				num = (pField != null) ? ((short)pField.ToInt()) : ((short)0);
				if (pField != null && System.Environment.HasShutdownStarted == false && pField.ReleaseObject() == 0) pField.Destroy();

				if (num != 0)
				{
					pSat = (gtSatellite)m_list.GetByHandle(num);
					if (pSat == null)
					{
						pSat = new gtSatellite();
						pSat.SetHandle(num);
						m_list.Insert(pSat);
					}
					i = i + 1;
					pField = p_sentence.GetField((short)i);
					pSat.SetElevation(pField != null ? pField.ToShort() : (short)0);
					if (pField != null && System.Environment.HasShutdownStarted == false && pField.ReleaseObject() == 0) pField.Destroy();
					i = i + 1;
					pField = p_sentence.GetField((short)i);
					pSat.SetAzimuth(pField != null ? pField.ToShort() : (short)0);
					if (pField != null && System.Environment.HasShutdownStarted == false && pField.ReleaseObject() == 0) pField.Destroy();
					i = i + 1;
					pField = p_sentence.GetField((short)i);
					num = pField != null ? pField.ToShort() : (short)0;
					if (pField != null && System.Environment.HasShutdownStarted == false && pField.ReleaseObject() == 0) pField.Destroy();
					pSat.SetSNR(num);
					i = i + 1;
if(pSat != null && System.Environment.HasShutdownStarted == false && pSat.ReleaseObject() == 0) pSat.Destroy();
				}
				else
				{
					i = i + 4;
				}
			}
			pField = p_sentence.GetField((short)GSV_FIELD.GSV_NUM_MESSAGES);
			if ((pField != null ? pField.ToShort() : (short)0) == m_next_message)
			{
if (pField != null && System.Environment.HasShutdownStarted == false && pField.ReleaseObject() == 0) pField.Destroy();

				return true;
			}
			m_next_message++;
if (pField != null && System.Environment.HasShutdownStarted == false && pField.ReleaseObject() == 0) pField.Destroy();

			return false;
		}
		
		if (p_sentence.GetCmd() == (short)NMEA_CMD.NMEA_CMD_GSA)
		{
		for (int i = (int)GSA_FIELD.GSA_CHANNELS; i < (int)GSA_FIELD.GSA_PDOP; i++)
		{
			pField = p_sentence.GetField((short)i);
			num = (pField != null) ? ((short)pField.ToInt()) : ((short)0);
			if (pField != null && System.Environment.HasShutdownStarted == false && pField.ReleaseObject() == 0) pField.Destroy();

			if (num != 0)
			{
				pSat = (gtSatellite)m_list.GetByHandle(num);
				if (pSat == null)
				{
					pSat = new gtSatellite();
					pSat.SetHandle(num);
					pSat.SetUsedForFix(true);
					m_list.Insert(pSat);
				}
if(pSat != null && System.Environment.HasShutdownStarted == false && pSat.ReleaseObject() == 0)pSat.Destroy();
			}
		}
		}
		return false;
	} /* Build */
    /*
     * Summary: internal cleanup
     * In: nothing
     * Cautions:
     * Empties the list and restarts at the first message
     */
    private void m_cleanup()
    {
    		m_list.Close();
    		m_next_message = 1;
    	} /* m_cleanup */

    public void Destroy(){System.GC.SuppressFinalize(this);Finalize();}

    /// <summary>
    /// The satellite at a 1-based index, with a reference for the caller.
    /// </summary>
    public gtSatellite Item(short index)
    {
        if (m_err_num != 0) m_clear_err();
        gtSatellite sat = (gtSatellite)m_list.GetByIndex(index);
        if (sat == null) m_set_err(1, "Satellite index out of range");
        return sat;
    }
} /* gtSatellites */

    }
