/*
 * Builds one GPS fix from a parsed NMEA sentence. The constructor dispatches on the sentence
 * command and lets a gtNmeaRMC, gtNmeaGLL or gtNmeaGGA parse it with the given datum index. It
 * keeps that parser's position and time. A fix type of 0, 2 or 3 follows from the sentence's
 * validity and, for RMC and GLL, from whether a previous position was supplied. Shared objects are
 * reference counted: an object is destroyed only when ReleaseObject returns 0, and releases are
 * skipped once runtime shutdown has started.
 */
using System;

namespace GpsToolsNET
{
    class gtGpsFix:gtObject
    {
        private double m_UTC;
        /// <summary>
        /// 0 when the sentence is invalid or not handled, 2 for a valid RMC or GLL without
        /// last_pos, and 3 for a valid GGA, or a valid RMC or GLL with last_pos.
        /// </summary>
        private int m_FixType;
        /// <summary>
        /// The parser's own position object, or a copy when built by the copy constructor.
        /// </summary>
        private gtPosition m_pPosition;
        /// <summary>
        /// Either the sentence's own time object or a new gtDateTime that joins last_date's day
        /// with the sentence's time of day.
        /// </summary>
        private gtDateTime m_pDate;


        /// <summary>
        /// last_pos supplies altitude for RMC and GLL fixes, and last_date supplies year, month and
        /// day for GLL and GGA fixes; either may be null.
        /// </summary>
        public gtGpsFix(gtNmeaSentence p_sentence, short datum_inx, gtPosition last_pos,gtDateTime last_date)
        {
            // If anything below throws, done stays false and the finally block calls Destroy on
            // the partly built object.
            bool done = false; try { 
            // Starting from type 0 and null fields means an unhandled command leaves an empty fix.
            m_FixType = 0;    
            m_pDate = null;
            m_pPosition = null;
            
            gtDateTime gll_utc, gga_utc;

            int cmd = p_sentence.GetCmd();
            switch (cmd)
            {
                case (int)NMEA_CMD.NMEA_CMD_RMC:
                    {
                        gtNmeaRMC a_nmea_rmc = new gtNmeaRMC(p_sentence, datum_inx);

                        // Keeps the parser's position object itself rather than a copy, so the
                        // altitude set below changes that object.
                        m_pPosition = a_nmea_rmc.GetPositionNoCopy();
                        m_pDate = a_nmea_rmc.GetUTC();

                        if (false == a_nmea_rmc.GetValid())
                        {
                            m_FixType = 0;
                        }
                        else
                        {
                            // With a previous position, the altitudes for frm codes 1 and 0 are
                            // both copied from it and the fix counts as type 3; otherwise it is
                            // type 2.
                            if (last_pos !=null)
                            {
                                m_FixType = 3;
                                m_pPosition.SetAltitude(last_pos.GetAltitude(1), 1);
                                m_pPosition.SetAltitude(last_pos.GetAltitude(0), 0);
                            }
                            else
                            {
                                m_FixType = 2;
                            }
                            
                        }
                        // Drops this constructor's reference to the parser, which is destroyed
                        // only when that was the last one.
                        if (null != a_nmea_rmc && false == Environment.HasShutdownStarted)
                        {
                            if (0 == a_nmea_rmc.ReleaseObject())
                            {
                                a_nmea_rmc.Destroy();
                            }
                        }
                    };
                    break;
                case (int)NMEA_CMD.NMEA_CMD_GLL:
                    {
                        gtNmeaGLL a_nmea_gll = new gtNmeaGLL(p_sentence, datum_inx);

                        m_pPosition = a_nmea_gll.GetPositionNoCopy();
                        gll_utc = a_nmea_gll.GetUTC();
                        
                        
                        if (false == a_nmea_gll.GetValid())
                        {
                            m_FixType = 0;
                        }
                        else
                        {
                            if (last_pos != null)
                            {
                                m_pPosition.SetAltitude(last_pos.GetAltitude(1), 1);
                                m_pPosition.SetAltitude(last_pos.GetAltitude(0), 0);
                                m_FixType = 3;
                            }
                            else
                            {
                                m_FixType = 2;
                            }
                            
                        }
                        // Example: a last_date on day D and a gll_utc of 12:34:56.789 give day D
                        // at 12:34:56.789, and gll_utc itself is then released below.
                        if (null != last_date)
                        {
                            m_pDate = new gtDateTime(last_date.GetYear(), last_date.GetMonth(), last_date.GetDay(), gll_utc.GetHour(), gll_utc.GetMinute(), gll_utc.GetSecond(), gll_utc.GetMillisecond());
                        }
                        else
                        {
                            // The extra reference balances the release after this branch, so
                            // gll_utc stays alive as m_pDate.
                            if (null != gll_utc)
                                gll_utc.AddReference();

                            // Any earlier m_pDate is released before it is replaced; it is null at
                            // this point in this constructor.
                            if (null != m_pDate && false == Environment.HasShutdownStarted)
                            {
                                if (0 == m_pDate.ReleaseObject())
                                {
                                    gtDateTime aa = m_pDate;
                                    if (null != aa) aa.Destroy();
                                }
                                m_pDate = null;
                            }
                            m_pDate = gll_utc;
                        }

                        // Drops this constructor's own hold on gll_utc; when last_date was used,
                        // m_pDate is a separate object, so this may destroy gll_utc.
                        if (null != gll_utc && false == Environment.HasShutdownStarted)
                        {
                            if (0 == gll_utc.ReleaseObject())
                            {
                                gll_utc.Destroy();
                            }
                        }
                        if (null != a_nmea_gll && false == Environment.HasShutdownStarted)
                        {
                            if (0 == a_nmea_gll.ReleaseObject())
                            {
                                a_nmea_gll.Destroy();
                            }
                        }
                    }; 
                   break;
                case (int)NMEA_CMD.NMEA_CMD_GGA:
                    {
                        gtNmeaGGA a_nmea_gga = new gtNmeaGGA(p_sentence, datum_inx);

                        m_pPosition = a_nmea_gga.GetPositionNoCopy();

                        gga_utc = a_nmea_gga.GetUTC();
                        if (false == a_nmea_gga.GetValid())
                        {
                            m_FixType = 0;
                        }
                        else
                        {
                            // A valid GGA is type 3 whether or not last_pos was given, and no
                            // altitude is copied.
                            m_FixType = 3;
                        }
                      

                        // Same date merge and ownership steps as in the GLL case.
                        if (null != last_date)
                        {
                            m_pDate = new gtDateTime(last_date.GetYear(), last_date.GetMonth(), last_date.GetDay(), gga_utc.GetHour(), gga_utc.GetMinute(), gga_utc.GetSecond(), gga_utc.GetMillisecond());
                        }
                        else
                        {
                            if (null != gga_utc)
                                gga_utc.AddReference();

                            if (null != m_pDate && false == Environment.HasShutdownStarted)
                            {
                                if (0 == m_pDate.ReleaseObject())
                                {
                                    gtDateTime aa = m_pDate;
                                    if (null != aa) aa.Destroy();
                                }
                                m_pDate = null;
                            }
                            m_pDate = gga_utc;
                        }

                        if (null != gga_utc && false == Environment.HasShutdownStarted)
                        {
                            if (0 == gga_utc.ReleaseObject())
                            {
                                gga_utc.Destroy();
                            }
                        }
                        if (null != a_nmea_gga && false == Environment.HasShutdownStarted)
                        {
                            if (0 == a_nmea_gga.ReleaseObject())
                            {
                                a_nmea_gga.Destroy();
                            }
                        }
                    };
                    break;
                // Any other command leaves the fix at type 0 with no position or date.
                default:
                    break;
            }
            done = true;}finally{if(false == done)Destroy();}

        }

        /// <summary>
        /// Copies the fix type, shares the date by taking a reference on it, and deep-copies the
        /// position, so a later change to either position leaves the other alone.
        /// </summary>
        public gtGpsFix(gtGpsFix a)
        {
            bool done = false; try { 
            // Clears a's error state before each read of its fields, as the getters do.
            if (0 != a.m_err_num)
                a.m_clear_err();

            int n = a.m_FixType;
            m_FixType = n;

            if (0 != a.m_err_num)
                a.m_clear_err();

            gtDateTime src_date = a.m_pDate;
            if (src_date != null) src_date.AddReference();

            gtDateTime date = a.m_pDate;
            m_pDate = date;

            if (0 != a.m_err_num)
                a.m_clear_err();

            gtPosition src_pos = a.m_pPosition;
            gtPosition copy_pos;

            if (src_pos != null) copy_pos = src_pos.Copy();
            else copy_pos = null;


            m_pPosition = copy_pos;
            done = true;}finally{if(false == done)Destroy();}
            

        }

        /// <summary>
        /// Returns the shared date with one more reference, which the caller must release; returns
        /// null when the fix has no date.
        /// </summary>
        public gtDateTime GetUTC()
        {
            if (m_err_num != 0)
                m_clear_err();

            gtDateTime date = m_pDate;
            if (date != null)
            {
                date.AddReference();
            }
            return (m_pDate);
        }

        public int GetFixType()
        {
            if (m_err_num != 0)
                m_clear_err();

            return (this.m_FixType);
        }

        /// <summary>
        /// Gives the caller an independent copy, or null when there is no position.
        /// </summary>
        public gtPosition GetPosition()
        {
	        if (m_err_num != 0) 
                m_clear_err();

            gtPosition pos = m_pPosition;
            gtPosition copy_pos;
            if (pos == null)
            {
                copy_pos = null;
            }
            else
            {
                copy_pos = pos.Copy();
            }
            return copy_pos;
        }

        /// <summary>
        /// Returns the object this fix holds, with a reference added for the caller to release;
        /// changes made through it alter this fix.
        /// </summary>
        public gtPosition GetPositionNoCopy()
        {
	        if (m_err_num != 0) 
                m_clear_err();

            gtPosition pos = m_pPosition;
            if (pos != null)
            {
                pos.AddReference();
            }
            return (m_pPosition);
        }


        /// <summary>
        /// Suppresses the finalizer and runs finalization now; the constructors rely on this when
        /// they fail part way.
        /// </summary>
        public void Destroy()
        {
            System.GC.SuppressFinalize(this);
            Finalize();
        }
    }
}
