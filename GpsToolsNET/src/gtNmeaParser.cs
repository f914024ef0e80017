using System;

namespace GpsToolsNET
{
    partial class gtNmeaParser:gtObject
    {
        // The ring's size is the buffer's length: 2048 by default, or the length given.
        private int RING_GPS_BUFSZ { get { return m_buf.Length; } }

        private sbyte[] m_buf;
        private ushort m_buf_end;
        private ushort m_sentence_end;
        private ushort m_buf_start;
        private ushort m_sentence_start;
        private bool m_checksum_mandatory;

        /// <summary>
        /// Construct parser for default 2048 bytes long ring buffer.
        /// </summary>
        public gtNmeaParser()
        {
            bool done = false; try { 
            m_checksum_mandatory = true;
            m_buf = new sbyte[2048];
            Reset();
            done = true;}finally{if(false == done)Destroy();}
        }
         
        /// <summary>
        /// Construct parser for specified buffer size
        /// </summary>
        public gtNmeaParser(int iBufferLen)
        {
            bool done = false; try { 
            m_checksum_mandatory = true;
            m_buf = new sbyte[iBufferLen];
            Reset();
            done = true;}finally{if(false == done)Destroy();}

        }
        
     

        /// <summary>
        /// Empty buffer
        /// </summary>
        public void Reset()
        {
            if (m_err_num != 0)
            {
                m_clear_err();
            }
            m_buf_end = 0;
            m_buf_start = 0;

            m_sentence_end = 0;
            m_sentence_start = 0;

        }

        /// <summary>
        /// Parse sentence from data in the buffer. Valid sentence
        /// could be gotten by calling ReadSentence(), it will
        /// remain valid before next call to this function or Reset().
        /// </summary>
        /// <returns></returns>
        public bool Parse()
        {
            if (m_err_num != 0)
            {
                m_clear_err();
            }

            ushort scan_pos;
            ushort i;
            int idx;
            sbyte b;
            sbyte p;
            int j;
            int src_pos;
            int src_idx;
            bool keep_start = false;

            while (true)
            {
                //skip to the start of a sentence
                sbyte first;
                int end = m_buf_end % RING_GPS_BUFSZ;
                while (true)
                {
                    i = m_buf_start;
                    idx = i % RING_GPS_BUFSZ;
                    if (idx == end)
                    {
                        return (false);
                    }
                    first = m_buf[idx];
                    if (first == '$' || first == '!')
                    {
                        break;
                    }
                    m_buf_start = (ushort)(i + 1);
                }

                //look for the CR LF that ends the sentence
                scan_pos = m_buf_start;
                p = 0;
                while (true)
                {
                    idx = scan_pos % RING_GPS_BUFSZ;
                    if (idx == m_buf_end % RING_GPS_BUFSZ)
                    {
                        return (false);
                    }
                    b = m_buf[idx];

                    if (b == '?' && first == '$')
                    {
                        //a '?' ten bytes further on marks garbage, which is cut out of the buffer
                        keep_start = true;
                        j = 0;
                        while ((scan_pos + j) % RING_GPS_BUFSZ != m_buf_end % RING_GPS_BUFSZ)
                        {
                            if (j == 9)
                            {
                                src_pos = scan_pos + 9;
                                src_idx = src_pos % RING_GPS_BUFSZ;
                                if (m_buf[src_idx] == '?')
                                {
                                    while (src_idx != m_buf_end % RING_GPS_BUFSZ)
                                    {
                                        j = j + 1;
                                        src_pos = src_pos + 1;
                                        src_idx = src_pos % RING_GPS_BUFSZ;
                                        m_buf[(j + scan_pos - 10) % RING_GPS_BUFSZ] = m_buf[src_idx];
                                    }
                                    m_buf_end = (ushort)(m_buf_end - 10);
                                    keep_start = false;
                                }
                            }
                            j = j + 1;
                            if (j >= 10)
                            {
                                break;
                            }
                        }
                    }

                    if (p == '\r' && b == '\n')
                    {
                        break;
                    }

                    if (!keep_start && (b == '$' || b == '!'))
                    {
                        m_buf_start = scan_pos;
                    }

                    scan_pos = (ushort)(scan_pos + 1);
                    p = b;
                }

                if (m_check_checksum((short)m_buf_start))
                {
                    m_sentence_start = m_buf_start;
                    m_sentence_end = (ushort)(scan_pos + 1);
                    m_buf_start = m_sentence_end;
                    return (true);
                }
                m_buf_start = (ushort)(scan_pos + 1);
            }
        }
            
        /// <summary>
        /// Write zero terminated string into stream buffer.
        /// returns: true if a line end was written.
        /// </summary>
        public unsafe bool Write(sbyte *a)
        {
            gtString aa;
            if (null != a)
                aa = new gtString(a);
            else
                aa = null;

            bool ret = Write(aa);

            if (null != aa && false == Environment.HasShutdownStarted)
            {
                {
                    if (0 == aa.ReleaseObject())
                    {
                        aa.Destroy();
                    }
                }
            }

            return (ret);
        }

        /// <summary>
        /// Write string into stream buffer.
        /// returns: true if a line end was written.
        /// </summary>
        /// <param name="a"></param>
        /// <returns></returns>
        public bool Write(gtString a)
        {
            if (0 != m_err_num)
            {
                m_clear_err();
            }

            short i;
            sbyte b;
            short len_a;

            bool ret = false;
            if (null != a)
            {
                len_a = a.Len();
                i = 0;
                if (0 < len_a)
                {
                    do
                    {
                        b = a.GetChar(i);
                        // A full ring drops its oldest unread byte, so the end never catches the start.
                        if ((ushort)(m_buf_end - m_buf_start) >= RING_GPS_BUFSZ - 1) m_buf_start = (ushort)(m_buf_start + 1);
                        m_buf[m_buf_end % RING_GPS_BUFSZ] = b;
                        m_buf_end = (ushort)(m_buf_end + 1);
                        if (b == '\n')
                        {
                            ret = true;
                        }
                        ++i;
                    } while (i < len_a);
                }
            }
            return (ret);
        }


        /// <summary>
        /// Write required len of chars into stream buffer from buffer. The range should be valid, caller is responsible of that.
        /// returns: true if a line end was written.
        /// </summary>
        public unsafe bool Write(sbyte* buf, int len)
        {
            if (0 != m_err_num)
            {
                m_clear_err();
            }
            short i;
            sbyte b;
            bool ret = false;


            if (null != buf && len > 0)
            {

                i = 0;
                if (0 < len)
                {
                    do
                    {
                        b = buf[i];
                        // A full ring drops its oldest unread byte, so the end never catches the start.
                        if ((ushort)(m_buf_end - m_buf_start) >= RING_GPS_BUFSZ - 1) m_buf_start = (ushort)(m_buf_start + 1);
                        m_buf[m_buf_end % RING_GPS_BUFSZ] = b;
                        m_buf_end = (ushort)(m_buf_end + 1);
                        if (b == '\n')
                        {
                            ret = true;
                        }
                        ++i;
                    } while (i < len);
                }
            }
            return (ret);

        }



        /// <summary>
        /// This is mandatory for every sentence to have NMEA 
        /// checksum. Some GPS's do not write checsum in every sentence.
        /// </summary>
        /// <param name="v"></param>
        public void SetChecksumMandatory(bool v)
        {
            if (0 != m_err_num)
            {
                m_clear_err();
            }
            m_checksum_mandatory = v;
        }

        //
        // Private
        //
        /// <summary>
        /// Init private data
        /// </summary>
        /// <param name="iBufferLen"></param>
        private void m_Init(int iBufferLen)
        {
            m_checksum_mandatory = true;
            m_buf = new sbyte[iBufferLen];
            Reset();
        }

        /// <summary>
        /// Check NMEA sum in the sentence situated at buffer offset.
        /// </summary>
        /// <param name="inx"></param>
        /// <returns></returns>
        private bool m_check_checksum(short inx)
        {
            bool r = true;
            ushort i = ((ushort)(inx + 1));
            sbyte a;
            sbyte computed;
      
            computed = 0;
            a = m_buf[i % RING_GPS_BUFSZ];
            i = (ushort)(i + 1);

            if (a != '*')
            {
                do
                {
                    if (a == '\r')
                    {
                        //no checksum in the sentence
                        return (!m_checksum_mandatory);
                    }


                    computed =(sbyte)( a ^ computed);
                    a = m_buf[i % RING_GPS_BUFSZ];
                    i = (ushort)(i + 1);
                } while (a != '*');
            }


            sbyte top,bottom;
            short digit;
            digit = m_buf[i % RING_GPS_BUFSZ];


            if (digit >= '0' && digit <= '9')
            {
                top = (sbyte)(digit - '0');
            }
            else
            {
                top = (sbyte)(digit - '7');
            }


            digit = (m_buf[((i + 1) % RING_GPS_BUFSZ)]);
            if (digit >= '0' && digit <= '9')
            {
                bottom = (sbyte)(digit - '0');
            }
            else
            {
                bottom = (sbyte)(digit - '7');
            }
            if ((sbyte)(top * 16 + bottom) != computed)

            {
                int ret_b;
                if (m_checksum_mandatory != r)
                    ret_b = 1;
                else
                    ret_b = 0;
                
                return ret_b != 0;
            }

            else {
                  return (true);
                }
        }


        /// <summary>
        /// Return length of tagged sentence from class data. 
        /// </summary>
        /// <returns></returns>
        private short m_sentence_len()
        {
            short start = (short)(m_sentence_start % RING_GPS_BUFSZ);
            short end = (short)(m_sentence_end % RING_GPS_BUFSZ);

            if (end > start)
            {

                return (short)(end - start - 2);
            }
            else
            {
                return (short)(end - start + RING_GPS_BUFSZ - 2);//minus crlf
                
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

        /// <summary>
        /// The sentence that the last successful Parse found, without its line end; the caller owns it.
        /// </summary>
        public gtNmeaSentence ReadSentence()
        {
            if (m_err_num != 0) m_clear_err();
            short len = m_sentence_len();
            char[] text = new char[len];
            for (int i = 0; i < len; i++)
                text[i] = (char)(byte)m_buf[(m_sentence_start + i) % RING_GPS_BUFSZ];
            gtNmeaSentence sentence = new gtNmeaSentence();
            sentence.SetSentence(new gtString(new string(text)));
            return sentence;
        }
    }
}
