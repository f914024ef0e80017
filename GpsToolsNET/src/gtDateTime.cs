using System;

namespace GpsToolsNET
{
    class gtDateTime:gtObject
    {
        private System.DateTime m_date_time;

        //constructors
        public gtDateTime(int year, int month, int day, int hour, int minute, int second, int millisecond)
        {
            m_date_time = new DateTime(year, month, day, hour, minute, second, millisecond);
        }

        /// <summary>
        /// Create a DateTime from a System.Datetime
        /// Internal use only.
        /// </summary>
        /// <param name="a"></param>
        internal gtDateTime(DateTime a)
        {
            bool done = false; try { 
            m_date_time = a;
            done = true;}finally{if(false == done)Destroy();}
            
        }


        /// <summary>
        /// <para>Create Date from NMEA time format.</para>
        /// </summary>
        /// <param name="time"></param>
        public gtDateTime(gtString time)
        {
            bool done = false; try { 
            m_set_date_time(null, time);
            done = true;}finally{if(false == done)Destroy();}
        }


        /// <summary>
        /// <para>Construct from NMEA date and time.</para>
        /// </summary>
        /// <param name="date"></param>
        /// <param name="time"></param>
        public gtDateTime(gtString date, gtString time)
        {
            bool done = false; try { 

            m_set_date_time(date, time);
            done = true;}finally{if(false == done)Destroy();}
        }


        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="a"></param>
        public gtDateTime(gtDateTime a)
        {
            bool done = false; try { 
            
            DateTime date_time = new System.DateTime(a.m_date_time.Ticks);
            m_date_time = date_time;
            done = true;}finally{if(false == done)Destroy();}
        }


        /// <summary>
        /// Default constructor.
        /// </summary>
        public gtDateTime()
        {
           bool done = false; try { 
                DateTime date_time = new System.DateTime(0);
                m_date_time = date_time;
                done = true;}finally{if(false == done)Destroy();}
        }

        //methods
        /// <summary>
        /// <para>Returns a DateTime computed by adding </para>
        /// <para>the specified amount of time to the</para>
        /// <para>specified DateTime.</para>
        /// </summary>
        /// <param name="time_span"></param>
        /// <returns></returns>
        public gtDateTime Add(gtTimeSpan time_span)
        {
            if (null == time_span)
            {
                return (new gtDateTime(this));
            }
            System.TimeSpan ts= time_span.GetTimeSpanNET();
            return new gtDateTime(m_date_time.Add(ts));

        }


        /// <summary>
        /// Returns a DateTime computed by subtracting the specified
        /// amount of time from this DateTime.
        /// </summary>
        /// <param name="time_span"></param>
        /// <returns></returns>
        public gtDateTime Subtract(gtTimeSpan time_span)
        {
            if (null == time_span)
            {
                return (new gtDateTime(this));
            }
            System.TimeSpan ts = time_span.GetTimeSpanNET();
            return new gtDateTime(m_date_time.Subtract(ts));
        }


        /// <summary>
        /// <para>frm==4 - short date format</para>
        /// </summary>
        /// <param name="frm"></param>
        /// <returns></returns>
        public gtString ToString(int frm)
        {
            gtString str=null;
            
            if (frm==4)//short date
            {
                str= new gtString(m_date_time.ToShortDateString());
            }
            return str;
        }


        /// <summary>
        /// Year.
        /// </summary>
        /// <returns></returns>
        public int GetYear()
        {
            return (m_date_time.Year);
        }


        /// <summary>
        /// Month of the year.
        /// </summary>
        /// <returns></returns>
        public int GetMonth()
        {
            return (m_date_time.Month);
        }


        /// <summary>
        /// Day of the month.
        /// </summary>
        /// <returns></returns>
        public int GetDay()
        {
            return (m_date_time.Day);
        }


        /// <summary>
        /// The hour component of the date represented by this object
        /// </summary>
        /// <returns></returns>
        public int GetHour()
        {
            return (m_date_time.Hour);
        }


        /// <summary>
        /// The minute component of the date represented by this object
        /// </summary>
        /// <returns></returns>
        public int GetMinute()
        {
            return (m_date_time.Minute);
        }
        

        /// <summary>
        /// The second component of the date represented by this object
        /// </summary>
        /// <returns></returns>
        public int GetSecond()
        {
            return (m_date_time.Second);
        }


        /// <summary>
        /// The millisecond component of the date represented by this object.
        /// </summary>
        /// <returns></returns>
        public int GetMillisecond()
        {
            return (m_date_time.Millisecond);
        }


        /// <summary>
        /// Creates this object from system local time.
        /// </summary>
        /// <returns></returns>
        public static gtDateTime Now()
        {
            return (new gtDateTime(System.DateTime.Now));
        }


        /// <summary>
        /// Creates this object from UTC system time.
        /// </summary>
        /// <returns></returns>
        public static gtDateTime UTC()
        {
            return (new gtDateTime(System.DateTime.UtcNow));
        }


        /// <summary>
        /// Return difference in seconds.
        /// </summary>
        /// <param name="first"></param>
        /// <param name="last"></param>
        /// <returns></returns>
        public static int DiffSeconds(gtDateTime first, gtDateTime last)
        {
            if (null != first && null != last)
            {
                TimeSpan span = last.m_date_time.Subtract(first.m_date_time);
                return((int)span.TotalSeconds);
            }
            return (0);
        }
        static long m_first_tick=0;
        /// <summary>
        /// Return TicksCount from start
        /// </summary>
        /// <returns></returns>
        public static uint Ticks()
        {
            if (0 == m_first_tick)
            {
                m_first_tick = System.DateTime.Now.Ticks;
            }

          
            return ((uint)((System.DateTime.Now.Ticks - m_first_tick) / TimeSpan.TicksPerMillisecond));
        }


        /// <summary>
        /// Return underline System.DateTime object
        /// </summary>
        /// <returns></returns>
        public System.DateTime GetDateTimeNET()
        {
            return (m_date_time);
        }


        /// <summary>
        /// Initialize object member variables. Call from constructor.
        /// </summary>
        private void m_init()
        {
        }


        /// <summary>
        /// Set date time from NMEA formatted string. Time zone not supported here.
        /// </summary>
        /// <param name="date">NMEA date field</param>
        /// <param name="time">NMEA time field</param>
        private void m_set_date_time(gtString date, gtString time)
        {
            int dt; int ct;
            double dtm;
            int day = 1; int month = 1; int year = 1;
            int hour = 0; int min = 0; int sec = 0; int milsec = 0;
            double flsec;

            day = month = 1;
            if (date != null)
            {
                int ddmmyy = date.ToInt();
                day = (ddmmyy / 10000);
                dt = ddmmyy / 100;
                month = dt % 100;
                ct = ddmmyy - dt * 100;
                if (ct < 80)//two-digit year pivot
                    year = ct + 2000;
                else
                    year = ct + 1900;
            }


            hour = min = sec = milsec = 0;
            if (time != null)
            {
                
                //hhmmss.ss
                dtm = time.ToDouble();
                hour = (int)(dtm / 10000);
                min = (int)((dtm) / 100) % 100;
                flsec = dtm - (hour * 10000) - (min * 100);
                sec = (int)flsec;
                milsec = (int)((flsec - sec) * 1000 + 0.000005);
            }

            try
            {
                System.DateTime d = new System.DateTime(year, month, day, hour, min, sec, milsec);
                m_date_time = d;
            }
            catch (System.Exception)//out of range
            {
               System.DateTime d = new System.DateTime(1, 1, 1, 1, 1, 1, 1);
                m_date_time = d;
            }
        }

        /// <summary>
        /// Destructor user method.
        /// </summary>
        public void Destroy()
        {
            System.GC.SuppressFinalize(this);
            Finalize();
        }
    }	
}
