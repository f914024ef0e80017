namespace GpsToolsNET
{
    
using System;
using System.Runtime.InteropServices;
    
    /*
     * <DESCRIPTION name="gtNmeaGGA">
     * NMEA GGA class
     */
    internal partial class gtNmeaGGA : gtObject
    {
    	/// <summary>
    	/// <para>
    	/// operative private data members associated with this object.
    	/// </para><para>
    	/// m_position - position at which GGA data was issued
    	/// m_utc - UTC at which GGA data was issued
    	/// m_bValid - Data validity
    	/// m_bDifferentialFix - Differential fix?
    	/// m_siSatellitesInView - No. of sats in view
    	/// m_dblHdop - Horizontal dilution of precision
    	/// m_sentence - a copy of the relevant NMEA sentence for internal use
    	/// m_bSentenceDirty - TRUE if any data items of sentence are different
    	/// to the corresponding object values, the sentence should be rebuilt
    	/// next time the sentence is requested
    	/// </para>
    	/// </summary>
    	/// <remarks>
    	/// Sentence building is a relatively expensive process considering
    	/// how often this class is used, so we minimise work done.
    	/// </remarks>
    	
    	private bool m_bValid;

    	private bool m_bDifferentialFix;

    	private short m_siSatellitesInView;

    	/// <summary>
    	/// <para>
    	/// 	Horizontal dilution of precision
    	/// </para>
    	/// </summary>
    	private double m_dblHdop;

    	private gtPosition m_position;

    	private gtDateTime m_utc;

    	private gtNmeaSentence m_sentence;

    	private bool m_bSentenceDirty;

    	public gtNmeaGGA(gtNmeaSentence p_sentence, int datum_inx)
    	{
    		m_init();
    		SetSentence(p_sentence, datum_inx);
    	}
    	
    	/// <summary>
    	/// Constructor
    	/// </summary>
    	public gtNmeaGGA()
    	{
    		m_init();
    	}
    	
    	/// <summary>
    	/// <para>
    	/// Reset all the contained data items to default values.
    	/// </para>
    	/// </summary>
    	/// <remarks>
    	/// This function is mainly of use to a derived class which may want
    	/// a generic reset method for a super-set of data items.
    	/// </remarks>
    	public override void Close()
    	{
    		// Each owned object is released only when its reference count drops to zero, and
    		// nothing is released once runtime shutdown has begun, since finalization order is
    		// then unreliable.
    		if (m_position != null && System.Environment.HasShutdownStarted == false)
    		{
    			if (m_position.ReleaseObject() == 0)
    			{
    				gtPosition pTmp = this.m_position; if(pTmp != null) pTmp.Destroy();
    			}
    			// The field is cleared even when other holders keep the object alive, so this
    			// instance never touches it again.
    			m_position = null;
    		}
    
    		if (m_utc != null && System.Environment.HasShutdownStarted == false)
    		{
    			if (m_utc.ReleaseObject() == 0)
    			{
    				gtDateTime pTmp = this.m_utc; if(pTmp != null) pTmp.Destroy();
    			}
    			m_utc = null;
    		}
    
    		if (m_sentence != null && System.Environment.HasShutdownStarted == false)
    		{
    			if (m_sentence.ReleaseObject() == 0)
    			{
    				gtNmeaSentence pTmp = this.m_sentence; if(pTmp != null) pTmp.Destroy();
    			}
    			m_sentence = null;
    		}
    
    		m_dblHdop = 0.0;
    		m_bValid = false;
    		m_bDifferentialFix = false;
    		m_siSatellitesInView = 0;
    		// Marks the sentence as needing rebuild, because every data item was just reset.
    		m_bSentenceDirty = true;
    	}

    	/// <summary>
    	/// Fetch the validity of the data
    	/// </summary>
    	/// <returns>
    	/// Current validity
    	/// </returns>
    	[return: MarshalAs(UnmanagedType.U1)]
    public bool GetValid()
    	{
    		if (m_err_num != 0)
    		{
    			m_clear_err();
    		}
    		return m_bValid;
    	}
    	
    	/// <summary>
    	/// Set the validty of the data
    	/// </summary>
    	/// <param name="valid">
    	/// New validity of this object
    	/// </param>
    	public void SetValid([MarshalAs(UnmanagedType.U1)] bool valid)
    	{
    		if (m_err_num != 0)
    		{
    			m_clear_err();
    		}
    		// The dirty flag is set only on a real change, which avoids rebuilding the sentence on
    		// repeated identical writes.
    		if (m_bValid != valid)
    		{
    			m_bValid = valid;
    			m_bSentenceDirty = true;
    		}
    	}
    	
    	/// <summary>
    	/// Fetch whether the fix is a differential fix
    	/// </summary>
    	/// <returns>
    	/// Current differential fix flag
    	/// </returns>
    	[return: MarshalAs(UnmanagedType.U1)] public bool GetDifferentialFix()
    	{
    		if (m_err_num != 0)
    		{
    			m_clear_err();
    		}
    		return m_bDifferentialFix;
    	} /* GetDifferentialFix */

    	/// <summary>
    	/// Set whether the fix is a differential fix
    	/// </summary>
    	/// <param name="v">
    	/// New differential fix flag of this object
    	/// </param>
    	public void SetDifferentialFix([MarshalAs(UnmanagedType.U1)] bool v)
    	{
    		if (m_err_num != 0)
    		{
    			m_clear_err();
    		}
    		if (v != m_bDifferentialFix)
    		{
    			m_bDifferentialFix = v;
    			m_bSentenceDirty = true;
    		}
    	} /* SetDifferentialFix */

    	/// <summary>
    	/// Fetch the satellites for the current fix.
    	/// </summary>
    	/// <returns>
    	/// Number of satellites in view
    	/// </returns>
    	public short GetSatellitesInView()
    	{
    		if (m_err_num != 0)
    		{
    			m_clear_err();
    		}
    		return m_siSatellitesInView;
    	} /* GetSatellitesInView */
    	
    	/// <summary>
    	/// Set the number of satellites in view
    	/// </summary>
    	/// <param name="v">
    	/// Number of satellites in view
    	/// </param>
    	public void SetSatellitesInView(int v)
    	{
    		if (m_err_num != 0)
    		{
    			m_clear_err();
    		}
    		// The comparison uses the full int, but the stored value is truncated to short; a
    		// value above 32767 wraps, for example 40000 is stored as -25536.
    		if (m_siSatellitesInView != v)
    		{
    			m_siSatellitesInView = (short)v;
    			m_bSentenceDirty = true;
    		}
    	} /* SetSatellitesInView */
    	
    	/// <summary>
    	/// Fetch the horizontal dilution of precision for the current fix.
    	/// </summary>
    	/// <returns>
    	/// Current horizontal dilution of precision.
    	/// </returns>
    	public double GetHDOP()
    	{
    		if (m_err_num != 0)
    		{
    			m_clear_err();
    		}
    		return m_dblHdop;
    	} /* GetHDOP */
    	
    	/// <summary>
    	/// set the HDOP value.
    	/// </summary>
    	/// <param name="hdop">
    	/// new value for HDOP
    	/// </param>
    	public void SetHDOP(double hdop)
    	{
    		if (m_err_num != 0)
    		{
    			m_clear_err();
    		}
    		// This is an exact floating-point comparison, so a value that differs only by rounding
    		// still marks the sentence dirty.
    		if (m_dblHdop != hdop)
    		{
    			m_dblHdop = hdop;
    			m_bSentenceDirty = true;
    		}
    	} /* SetHDOP */
    	
    	/// <summary>
    	/// Fetch the UTC for the current object
    	/// </summary>
    	/// <returns>
    	/// Current UTC
    	/// </returns>
    	public gtDateTime GetUTC()
    	{
    		if (m_err_num != 0)
    		{
    			m_clear_err();
    		}
    
    		{ gtDateTime pTmp = this.m_utc; if(pTmp != null) pTmp.AddReference(); }
    		// The caller receives a shared reference with its count already raised, and must
    		// release it when done.
    		return m_utc;
    	}

    	/// <summary>
    	/// Set the UTC of the fix.
    	/// </summary>
    	/// <param name="utc">
    	/// Current UTC
    	/// </param>
    	public void SetUTC(gtDateTime utc)
    	{
    		if (m_err_num != 0)
    		{
    			m_clear_err();
    		}
    
    		if (utc != null)
    		{
    			// The new value is referenced before the old one is released, so passing the
    			// current object back in cannot drop its count to zero and free it mid-swap.
    			utc.AddReference();
    		}
    
    		if (m_utc != null && System.Environment.HasShutdownStarted == false)
    		{
    			if (m_utc.ReleaseObject() == 0)
    			{
    				gtDateTime pTmp = this.m_utc; if(pTmp != null) pTmp.Destroy();
    			}
    			m_utc = null;
    		}
    
    		m_utc = utc;
    		m_bSentenceDirty = true;
    	}

    	/// <summary>
    	/// Fetch the position for the current sentence
    	/// </summary>
    	/// <returns>
    	/// Current position
    	/// </returns>
    	public gtPosition GetPosition()
    	{
    		if (m_err_num != 0)
    		{
    			m_clear_err();
    		}
    		// Returns a separate copy, so the caller may change it without affecting this object;
    		// null when no position is set.
    		return (m_position != null) ? m_position.Copy() : null;
    	}

    	/// <summary>
    	/// Fetch the position for the current sentence but don't return a
    	/// copy.
    	/// </summary>
    	/// <remarks>
    	/// This may be a useful optimisation
    	/// </remarks>
    	/// <returns>
    	/// Current position
    	/// </returns>
    	public gtPosition GetPositionNoCopy()
    	{
    		if (m_err_num != 0)
    		{
    			m_clear_err();
    		}
    		if (m_position != null)
    		{
    			{ gtPosition pTmp = this.m_position; if(pTmp != null) pTmp.AddReference(); }
    		}
    		// Unlike GetPosition, this returns the stored object itself with an added reference;
    		// changes made by the caller show up here, and the caller must release it.
    		return m_position;
    	}

    	/// <summary>
    	/// Set the position of the fix
    	/// </summary>
    	/// <param name="position">
    	/// The new position
    	/// </param>
    	public void SetPosition(gtPosition position)
    	{
    		if (m_err_num != 0)
    		{
    			m_clear_err();
    		}
    		if (position != null)
    		{
    			// Reference first, then release the old one, so setting the same position again
    			// keeps it alive.
    			position.AddReference();
    		}
    		if (m_position != null && System.Environment.HasShutdownStarted == false)
    		{
    			if (m_position.ReleaseObject() == 0)
    			{
    				gtPosition pTmp = this.m_position; if(pTmp != null) pTmp.Destroy();
    			}
    			m_position = null;
    		}
    
    		m_position = position;
    		m_bSentenceDirty = true;
    	} /* SetPosition */
    	
    	/// <summary>
    	/// Fetch the altitude for the current sentence
    	/// </summary>
    	/// <returns>
    	/// Current altitude, 0 if there is no position
    	/// </returns>
    	public double GetAltitude()
    	{
    		// Altitude is taken from the position; 0 means either no position or an altitude of
    		// zero, and callers cannot tell which.
    		return (m_position != null) ? m_position.GetAltitude(0) : 0.0;
    	}
    	
    	/// <summary>
    	/// Set the content of this object from the values of the supplied
    	/// sentence.
    	/// </summary>
    	/// <param name="sentence">
    	/// The sentence to use to set the contents of this object
    	/// </param>
    	public void SetSentence(gtNmeaSentence sentence, int datum_inx)
    	{
    		if (m_err_num != 0)
    		{
    			m_clear_err();
    		}
    
    		// Sentences of any other type, or null, are ignored and leave the current contents
    		// untouched.
    		if (sentence != null && sentence.GetCmd() == (short)NMEA_CMD.NMEA_CMD_GGA)
    		{
    			// The reference is taken before Close releases the previous sentence, so the same
    			// sentence passed in again stays alive. Close releases the previous position, UTC
    			// and sentence and resets every field, so values missing from the new sentence
    			// fall back to defaults instead of keeping old data.
    			sentence.AddReference();
    			Close();
    
    			// Close has already set m_sentence to null unless shutdown has started, so this
    			// release normally does nothing.
    			if (m_sentence != null  && System.Environment.HasShutdownStarted == false)
    			{
    				if (m_sentence.ReleaseObject() == 0)
    				{
    				gtNmeaSentence pTmp = this.m_sentence; if(pTmp != null) pTmp.Destroy();
    				}
    			}
    			m_sentence = sentence;
    
    			gtString pField = sentence.GetField((short)GGA_FIELD.GGA_GPS_QUALITY);
    			if (pField != null)
    			{
    				// GPS quality '0' means no fix; any other digit counts as valid, and '2'
    				// additionally marks a differential fix.
    				m_bValid = (pField.GetChar(0) != '0');
    				m_bDifferentialFix = pField.GetChar(0) == '2';
    // Each field returned by GetField is released here after use.
    if (System.Environment.HasShutdownStarted == false && pField.ReleaseObject() == 0) pField.Destroy();
    			}
    
    			pField = m_sentence.GetField((short)GGA_FIELD.GGA_HDOP);
    			if (pField != null)
    			{
    				m_dblHdop = pField.ToDouble();
    if (System.Environment.HasShutdownStarted == false && pField.ReleaseObject() == 0) pField.Destroy();
    			}
    
    			pField = m_sentence.GetField((short)GGA_FIELD.GGA_SATELLITES_IN_VIEW);
    			if (pField != null)
    			{
    				m_siSatellitesInView = pField.ToShort();
    if (System.Environment.HasShutdownStarted == false && pField.ReleaseObject() == 0) pField.Destroy();
    			}
    
    			pField = m_sentence.GetField((short)GGA_FIELD.GGA_UTC);
    			// The date-time is built even when the field is null, so m_utc is always non-null
    			// after a GGA sentence has been accepted.
    			m_utc = new gtDateTime(pField);
    			if (pField != null  && System.Environment.HasShutdownStarted == false && pField.ReleaseObject() == 0) pField.Destroy();
    
    			gtString pLat = m_sentence.GetField((short)GGA_FIELD.GGA_LAT);
    			gtString pLatH = m_sentence.GetField((short)GGA_FIELD.GGA_LAT_IND);
    			gtString pLon = m_sentence.GetField((short)GGA_FIELD.GGA_LON);
    			gtString pLonH = m_sentence.GetField((short)GGA_FIELD.GGA_LON_IND);
    			gtString pAlt = m_sentence.GetField((short)GGA_FIELD.GGA_ALT);
    			gtString pAltH = m_sentence.GetField((short)GGA_FIELD.GGA_ALT_IND);
    
    			// All six fields may be null; the position constructor receives them as they are,
    			// along with the datum index truncated to short.
    			m_position = new gtPosition(pLat, pLon, pLatH, pLonH, pAlt, pAltH, (short)datum_inx);
    
    if (pLat != null  && System.Environment.HasShutdownStarted == false && pLat.ReleaseObject() == 0) pLat.Destroy();
    if (pLon != null  && System.Environment.HasShutdownStarted == false && pLon.ReleaseObject() == 0) pLon.Destroy();
    if (pLatH != null  && System.Environment.HasShutdownStarted == false && pLatH.ReleaseObject() == 0) pLatH.Destroy();
    if (pLonH != null  && System.Environment.HasShutdownStarted == false && pLonH.ReleaseObject() == 0) pLonH.Destroy();
    if (pAlt != null  && System.Environment.HasShutdownStarted == false && pAlt.ReleaseObject() == 0) pAlt.Destroy();
    if (pAltH != null  && System.Environment.HasShutdownStarted == false && pAltH.ReleaseObject() == 0) pAltH.Destroy();
    		}
    	}

    	public override gtString GetString()
    	{
    		// The sentence is released after its text is taken, so the returned string is the only
    		// thing the caller owns.
    		gtNmeaSentence s = GetSentence();
    		gtString str = default(gtString);
    
    		if (s != null)
    		{
    			str = s.GetSentence(true);
    		}
    if (s != null  && System.Environment.HasShutdownStarted == false && s.ReleaseObject() == 0) s.Destroy();
    		return str;
    	} /* GetString */

    	/// <summary>
    	/// Initialise the data items associated with this object to their
    	/// default values.
    	/// </summary>
    	private void m_init()
    	{
    		m_dblHdop = 0.0;
    		m_bValid = false;
    		m_bDifferentialFix = false;
    		m_siSatellitesInView = 0;
    		m_utc = null;
    		m_position = null;
    		m_sentence = null;
    		m_bSentenceDirty = true;
    	}

    public void Destroy(){System.GC.SuppressFinalize(this);Finalize();}

        /// <summary>
        /// The sentence this object was set from, with a reference for the caller; null if none.
        /// </summary>
        public gtNmeaSentence GetSentence()
        {
            if (m_sentence != null) m_sentence.AddReference();
            return m_sentence;
        }
    } /* gtNmeaGGA */
    
    public class NmeaGGA
    {
    // *********************
    // *** Private area ****
    // *********************
    
    private gtNmeaGGA m_pNmeaGGA = default(gtNmeaGGA);

    public Position Position
    {
        get {
            gtPosition pPos = m_pNmeaGGA.GetPosition();
    	// Errors are checked after the call and raised as an exception carrying the error text, so
    	// callers never see values from a failed read.
    	if (m_pNmeaGGA.GetErrNum() != 0) { throw new System.Exception(new string(m_pNmeaGGA.GetErrDesc())); }
            return new Position(pPos);
        }
    }
    
    public bool Valid
    {
        [return: MarshalAs(UnmanagedType.U1)] get {
            bool val = m_pNmeaGGA.GetValid();
            if (m_pNmeaGGA.GetErrNum() != 0) { throw new System.Exception(new string(m_pNmeaGGA.GetErrDesc())); }
            return val;
        }
    } /* Valid */

    public System.DateTime UTC
    {
        get {
            System.DateTime dt;
            gtDateTime rhs = m_pNmeaGGA.GetUTC();
    	if (m_pNmeaGGA.GetErrNum() != 0) { throw new System.Exception(new string(m_pNmeaGGA.GetErrDesc())); }
            // With no UTC, DateTime with zero ticks (0001-01-01 00:00) is returned instead of
            // throwing.
            if(rhs != null)
            {
                dt = rhs.GetDateTimeNET();
                // The reference that GetUTC added is released once the time is read.
                if (!System.Environment.HasShutdownStarted && rhs.ReleaseObject() == 0) rhs.Destroy();
            }
            else
            {
    	    System.DateTime dtTemp = new System.DateTime(0);
                dt = dtTemp;
            }
            return dt;
        }
    } /* UTC */

    public short SatellitesInView
    {
        get {
            short sviw = m_pNmeaGGA.GetSatellitesInView();
            if (m_pNmeaGGA.GetErrNum() != 0) { throw new System.Exception(new string(m_pNmeaGGA.GetErrDesc())); }
            return sviw;
        }
    } /* SatellitesInView */

    public double HDOP
    {
        get {
            double hdop = m_pNmeaGGA.GetHDOP();
            if (m_pNmeaGGA.GetErrNum() != 0) { throw new System.Exception(new string(m_pNmeaGGA.GetErrDesc())); }
            return hdop;
        }
    } /* HDOP */
    
    /*
     * Summary: constructor
     * Params:
     * Returns:
     */
    internal NmeaGGA(gtNmeaGGA p)
    {
        m_pNmeaGGA = p;
    } /* NmeaGGA */
    
    private void m_check_err()
    {
        if (m_pNmeaGGA.GetErrNum() != 0) { throw new System.Exception(new string(m_pNmeaGGA.GetErrDesc())); }
    }

    } /* NmeaGGA */
}
