namespace GpsToolsNET
{
    
using System;
using System.Runtime.InteropServices;
/*
 * <DESCRIPTION name="NmeaGLL">
 * NMEA GLL class
 */

    public class NmeaGLL
    {
        private gtNmeaGLL m_pNmeaGLL = default(gtNmeaGLL);

        public Position Position
        {
            get {
                // Position wraps a copy, so later sentences do not change a Position already
                // handed out.
                gtPosition pPos = m_pNmeaGLL.GetPosition();
                if (m_pNmeaGLL.GetErrNum() != 0) { throw new System.Exception(new string(m_pNmeaGLL.GetErrDesc())); }
                return new Position(pPos);
            }
        }

        public bool Valid
        {
            [return: MarshalAs(UnmanagedType.U1)] 
            get {
                bool val = m_pNmeaGLL.GetValid();
                if (m_pNmeaGLL.GetErrNum() != 0) { throw new System.Exception(new string(m_pNmeaGLL.GetErrDesc())); }
                return val;
            }
        } /* Valid */

        public System.DateTime UTC
        {
            get {
                System.DateTime dt;
                gtDateTime rhs = m_pNmeaGLL.GetUTC();
                if (m_pNmeaGLL.GetErrNum() != 0) { throw new System.Exception(new string(m_pNmeaGLL.GetErrDesc())); }
                // With no UTC, a zero-tick DateTime is returned as a placeholder.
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

        internal NmeaGLL(gtNmeaGLL p)
        {
            m_pNmeaGLL = p;
        } /* NmeaGLL */
        
        private void m_check_err()
        {
            if (m_pNmeaGLL.GetErrNum() != 0) { throw new System.Exception(new string(m_pNmeaGLL.GetErrDesc())); }
        }
    } /* NmeaGLL */

    /*
     * <DESCRIPTION name="gtNmeaGLL">
     * NMEA GLL class
     */
internal partial class gtNmeaGLL : gtObject
{
	/// <summary>
	/// <para>
	/// operative private data members associated with this object.
	/// </para><para>
	/// m_position - position at which GLL data was issued
	/// m_utc - UTC at which GLL data was issued
	/// m_valid - Data validity
	/// m_sentence - a copy of the relevant NMEA sentence for internal use
	/// m_sentence_dirty - TRUE if any data items of sentence are different
	/// to the corresponding object values, the sentence should be rebuilt
	/// next time the sentence is requested
	/// </para>
	/// </summary>
	/// <remarks>
	/// Sentence building is a relatively expensive process considering
	/// how often this class is used, so we minimise work done.
	/// </remarks>
	
	private bool m_valid;

	private gtPosition m_position;

	private gtDateTime m_utc;

	private gtNmeaSentence m_sentence;

	private bool m_sentence_dirty;

	public gtNmeaGLL(gtNmeaSentence p_sentence, int datum_inx)
	{
		m_valid = false;
		m_utc = null;
		m_position = null;
		m_sentence = null;
		m_sentence_dirty = true;
		// The fields are set to defaults before SetSentence, which calls Close and so releases
		// only fields that have been initialised.
		this.SetSentence(p_sentence, datum_inx);
	}
	
	/// <summary>
	/// Constructor. Set all the members of this object to their default
	/// values.
	/// </summary>
	///
	public gtNmeaGLL()
	{
		m_valid = false;
		m_utc = null;
		m_position = null;
		m_sentence = null;
		m_sentence_dirty = true;
	} /* gtNmeaGLL */
	
	/// <summary>
	/// <para>
	/// 
	///     Reset all the contained data items to default values.
	/// 
	/// </para>
	/// </summary>
	/// <remarks>
	/// This function is mainly of use to a derived class which may want
	/// a generic reset method for a super-set of data items.
	/// </remarks>
	public override void Close()
	{
		if (m_position != null && System.Environment.HasShutdownStarted == false)
		{
			if (m_position.ReleaseObject() == 0)
			{
				gtPosition pTmp = this.m_position; if(pTmp != null) pTmp.Destroy();
			}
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
		m_valid = false;
		m_sentence_dirty = true;
	}

		/// <summary>
		/// Fetch the UTC for the current object
		/// </summary>
		/// <returns>
		/// Current UTC
		/// </returns>
		public gtDateTime GetUTC()
		{
			// The caller receives the shared object with an added reference and must release it.
			if (m_utc != null)
			{
				{ gtDateTime pTmp = this.m_utc; if(pTmp != null) pTmp.AddReference(); }
			}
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
			if (utc != null)
			{
				// The new value is referenced before the old one is released, so passing in the
				// current object does not free it.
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
			m_sentence_dirty = true;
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
			return m_valid;
		}
		
		/// <summary>
		/// Set the validty of the data
		/// </summary>
		/// <param name="valid">
		/// New validity of this object
		/// </param>
		public void SetValid([MarshalAs(UnmanagedType.U1)]bool valid)
		{
			if (m_valid != valid)
			{
				m_valid = valid;
				m_sentence_dirty = true;
			}
		}
		
		/// <summary>
		/// Fetch the position for the current sentence
		/// </summary>
		/// <returns>
		/// Current position
		/// </returns>
		public gtPosition GetPosition()
		{
			// Returns an independent copy, or null when there is no position.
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
			// Returns the stored object itself with an added reference, so the caller must release
			// it.
			if (m_position != null)
			{
				{ gtPosition pTmp = this.m_position; if(pTmp != null) pTmp.AddReference(); }
			}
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
			if (position != null)
			{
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
			m_sentence_dirty = true;
		}
		
		public void SetSentence(gtNmeaSentence sentence, int datum_inx)
		{
			// Only GLL sentences are accepted; anything else, including null, leaves the current
			// state unchanged.
			if (sentence != null && sentence.GetCmd() == (short)NMEA_CMD.NMEA_CMD_GLL)
			{
				// The reference is taken before Close releases the old sentence, so the same
				// sentence passed in again stays alive. Close resets and releases the old data, so
				// fields missing from the new sentence come back as defaults.
				sentence.AddReference();
				this.Close();
				if (m_sentence != null && System.Environment.HasShutdownStarted == false)
				{
					if (m_sentence.ReleaseObject() == 0)
					{
					gtNmeaSentence pTmp = this.m_sentence; if(pTmp != null) pTmp.Destroy();
					}
					m_sentence = null;
				}
				m_sentence = sentence;
				gtString pField = sentence.GetField((short)GLL_FIELD.GLL_POSITION_FIX_INDICATOR);
				if (pField != null)
				{
					// Only status 'A' counts as valid; any other character, such as 'V', marks the
					// data as invalid.
					m_valid = pField.GetChar(0) == 'A';
					if (System.Environment.HasShutdownStarted == false && pField.ReleaseObject() == 0) pField.Destroy();
				}
				pField = m_sentence.GetField((short)GLL_FIELD.GLL_GPS_UTC);

				// The UTC object is created even when the field is null, so m_utc is set once a
				// GLL sentence has been accepted.
				m_utc = new gtDateTime(pField);
			if(pField != null && System.Environment.HasShutdownStarted == false && pField.ReleaseObject() == 0) pField.Destroy();
				
				gtString pLat = m_sentence.GetField((short)GLL_FIELD.GLL_LAT);
				gtString pLatH = m_sentence.GetField((short)GLL_FIELD.GLL_LAT_IND);
				gtString pLon = m_sentence.GetField((short)GLL_FIELD.GLL_LON);
				gtString pLonH = m_sentence.GetField((short)GLL_FIELD.GLL_LON_IND);
				
				// GLL carries no altitude, so both altitude arguments are null.
				m_position = new gtPosition(pLat, pLon, pLatH, pLonH, null, null, (short)datum_inx);
				
				if(pLat != null && System.Environment.HasShutdownStarted == false && pLat.ReleaseObject() == 0) pLat.Destroy();
				if(pLon != null && System.Environment.HasShutdownStarted == false && pLon.ReleaseObject() == 0) pLon.Destroy();
				if(pLatH != null && System.Environment.HasShutdownStarted == false && pLatH.ReleaseObject() == 0) pLatH.Destroy();
				if(pLonH != null && System.Environment.HasShutdownStarted == false && pLonH.ReleaseObject() == 0) pLonH.Destroy();
			}
		}

    public override gtString GetString()
    {
    	gtNmeaSentence s = GetSentence();
    	gtString str = default(gtString);
    
    	if (s != null)
    	{
    		str = s.GetSentence(true);
    	}
// The temporary sentence is released after its text has been taken.
if (s != null && System.Environment.HasShutdownStarted == false && s.ReleaseObject() == 0) s.Destroy();
    	return str;
    } /* GetString */

    private void m_init()
    {
    	m_valid = false;
    	m_utc = null;
    	m_position = null;
    	m_sentence = null;
    	m_sentence_dirty = true;
    } /* m_init */

    public void Destroy(){System.GC.SuppressFinalize(this);Finalize();}

        public gtNmeaSentence GetSentence()
        {
            if (m_sentence != null) m_sentence.AddReference();
            return m_sentence;
        }
    } /* gtNmeaGLL */
}
