/*
 * Holds one managed string and offers operations on it shaped for code that works with signed-byte
 * character pointers. The operations include building from numbers, from pointers or from up to
 * three pieces, parsing to numbers, taking substrings, case-insensitive comparison, and forward
 * and backward search. Every constructor fills m_pString inside a try block and calls Destroy if
 * the body does not finish. Characters are narrowed to sbyte when handed out. CharString builds a
 * zero-terminated copy in memory from gtGlobals.@new on first use and returns that same buffer on
 * later calls. The pointer-taking search overloads wrap their target in a temporary gtString and
 * release it afterwards.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace GpsToolsNET
{
    internal partial class gtString  : gtObject
    {
        /// <summary>
        /// The text every operation reads. It is assigned only in the constructors and m_create.
        /// </summary>
        private string m_pString;

        /// <summary>
        /// Cached zero-terminated byte copy built by CharString. It stays null until first
        /// requested and is then reused, since m_pString is not reassigned after construction.
        /// </summary>
        unsafe private sbyte* m_char_string;

        //====================================================================================

        public unsafe gtString(string a)
        {
            // The finished flag stays false if the body throws, so the finally block runs Destroy only
            // on a failed construction.
            bool finished = false;
            try
            {
                // Clearing the cache pointer lets CharString build the byte copy on demand.
                m_char_string = (sbyte *)0;
                m_pString = a;
                finished = true;
            }
            finally
            {
                if (finished == false)
                {
                    Destroy();
                }
            }
        }

        public unsafe gtString(int v)
        {
            bool finished = false;
            try
            {
                m_char_string = (sbyte *)0;
                m_pString = v.ToString();
                finished = true;
            }
            finally
            {
                if (finished == false)
                {
                    Destroy();
                }
            }
        }

        public unsafe gtString(double v, int decimals)
        {
            bool finished = false;
            try
            {
                double val;
                m_char_string = (sbyte *)0;
                // The number of decimals is capped at 15, the largest count Math.Round accepts. A
                // negative count skips rounding and keeps the full value.
                if (decimals >= 16)
                {
                    decimals = 15;
                }
                val = v;
                if (decimals >= 0)
                {
                    val = Math.Round(v, decimals);
                }
                // LCID 1033 fixes '.' as the decimal separator, as ToDouble reads it, whatever the
                // machine culture. Example: 3.14159 with 2 decimals gives "3.14".
                m_pString = val.ToString((new System.Globalization.CultureInfo(1033)).NumberFormat);
                finished = true;
            }
            finally
            {
                if (finished == false)
                {
                    this.Destroy();
                }
            }
        }

        public unsafe gtString(gtString a, gtString b, gtString c)
        {
            bool finished = false;
            try
            {
                m_char_string = (sbyte *)0;
                // Concatenates the three parts in order, treating each null part as empty.
                m_create(a, b, c);
                finished = true;
            }
            finally
            {
                if (finished == false)
                {
                    Destroy();
                }
            }
        }

        public unsafe gtString(gtString a, gtString b)
        {
            bool finished = false;
            try
            {
                string text;
                string text2;
                string text3;
                m_char_string = (sbyte *)0;
                // Each null piece contributes nothing, so two nulls give an empty string.
                if (a != null)
                {
                    text = a.m_pString;
                }
                else
                {
                    text = string.Empty;
                }
                if (b != null)
                {
                    text2 = b.m_pString;
                }
                else
                {
                    text2 = string.Empty;
                }
                text3 = string.Empty;
                m_pString = text + text2 + text3;
                finished = true;
            }
            finally
            {
                if (finished == false)
                {
                    this.Destroy();
                }
            }
        }

        public unsafe gtString(gtString a)
        {
            bool finished = false;
            try
            {
                string text;
                string text2;
                string text3;

                m_char_string = (sbyte *)0;
                if (a != null)
                {
                    text = a.m_pString;
                }
                else
                {
                    text = string.Empty;
                }
                text2 = string.Empty;
                text3 = string.Empty;
                m_pString = text + text2 + text3;
                finished = true;
            }
            finally
            {
                if (finished == false)
                {
                    Destroy();
                }
            }
        }

        public unsafe gtString(sbyte *a, sbyte *b, sbyte *c)
        {
            bool finished = false;
            try
            {
                m_char_string = (sbyte *)0;
                m_create(a, b, c);
                finished = true;
            }
            finally
            {
                if (finished == false)
                {
                    Destroy();
                }
            }
        }

        public unsafe gtString(sbyte *a, sbyte *b)
        {
            bool finished = false;
            try
            {
                string text;
                string text2;
                string text3;

                m_char_string = (sbyte *)0;
                if (a != null)
                {
                    // Reads the pointer up to its terminating zero byte.
                    text = new string(a);
                }
                else
                {
                    text = string.Empty;
                }
                if (b != null)
                {
                    text2 = new string(b);
                }
                else
                {
                    text2 = string.Empty;
                }
                text3 = string.Empty;
                m_pString = text + text2 + text3;
                finished = true;
            }
            finally
            {
                if (finished == false)
                {
                    Destroy();
                }
            }
        }

        public unsafe gtString(sbyte *a)
        {
            bool finished = false;
            try
            {
                string text;
                string text2;
                string text3;

                m_char_string = (sbyte *)0;
                if (a != null)
                {
                    text = new string(a);
                }
                else
                {
                    text = string.Empty;
                }
                text2 = string.Empty;
                text3 = string.Empty;
                m_pString = text + text2 + text3;
                finished = true;
            }
            finally
            {
                if (finished == false)
                {
                    Destroy();
                }
            }
        }
 
        public unsafe gtString(sbyte *data, int len)
        {
            bool finished = false;
            try
            {
                m_char_string = (sbyte *)0;
                // Copies exactly len bytes from data, so no terminator is needed.
                m_pString = new string(data, 0, len);
                finished = true;
            }
            finally
            {
                if (finished == false)
                {
                    Destroy();
                }
            }
        }

        //====================================================================================

        public double ToDouble()
        {
            // Empty text and any parse failure both return 0, so a result of 0 does not tell "0"
            // apart from bad input. Example: "1.5e3" parses to 1500 under NumberStyles.Float,
            // while "1,234" is rejected because Float allows no thousands separator.
            if (m_pString.Length != 0)
            {
                try
                {
                    System.Globalization.NumberFormatInfo formatter = (new System.Globalization.CultureInfo(1033)).NumberFormat;
                    return Double.Parse(m_pString, System.Globalization.NumberStyles.Float, formatter);
                }
                catch (System.Exception)
                {
                }
                return 0;
            }
            return 0;
        }

        public short ToShort()
        {
            // Truncates ToInt's result to 16 bits.
            return (short)ToInt();
        }

        public int ToInt()
        {
            sbyte c;
            short j;
            short i;
            
            // Accumulates leading decimal digits only, with no sign or whitespace accepted, and
            // the first non-digit ends the scan. Example: "42abc" gives 4, then 42, then stops at
            // 'a' and returns 42, while "-5" returns 0.
            int val = 0;
            j = (short)m_pString.Length;
            if (j != 0)
            {
                i = 0;
                if (i < j)
                {
                    for(;;)
                    {                        
                        c = 0;
                        // An out-of-range index leaves c at 0, which is below '0' and so ends the
                        // scan.
                        if (i < (short)m_pString.Length)
                        {
                            if (i >= 0)
                            {
                                c = (sbyte)m_pString[i];
                            }
                        }

                        if ((((char)c < '0') || ((char)c > '9')))
                        {
                            break;
                        }
                        val = ((((char)c - '0') + (val * 10)));

                        i = (short)(i + 1);
                        
                        if (i >= j)
                        {
                            break;
                        }
                    }
                }
            }
            return val;
        }

        public short Len()
        {
            return (short)m_pString.Length;
        }

        public gtString Mid(short inx, short len)
        {
            try
            {
                if (len == 0)
                {
                    // A len of 0 means "to the end". Example: on "ABCDE", Mid(2, 0) gives "CDE"
                    // and Mid(1, 2) gives "BC".
                    return new gtString(m_pString.Substring(inx));
                }
                return new gtString(m_pString.Substring(inx, len));
            }
            catch (System.Exception)
            {
            }
            // An out-of-range inx or len makes Substring throw. The exception is swallowed and
            // null is returned instead.
            return null;
        }

        public gtString Mid(short inx)
        {
            return Mid(inx, 0);
        }

        public sbyte GetChar(int inx)
        {
            sbyte r = 0;
            // An index outside the text returns 0 instead of throwing.
            if (inx < (short)m_pString.Length)
            {
                if (inx >= 0)
                {
                    r = (sbyte)m_pString[inx];
                }
            }
            return r;
        }

        public unsafe void CopyToArray(sbyte *dest, int len)
        {
            int i;
            int count;
            
            count = m_pString.Length;
            // At most len - 1 characters are copied, followed by a terminating zero, so dest needs
            // room for len bytes. Example: "HELLO" with len 4 writes "HEL" and puts the zero at
            // dest[3].
            if (count >= len)
            {
                count = len - 1;
            }
            *((dest + count)) = 0;
            i = 0;
            if (i < count)
            {
                do
                {
                    sbyte c = 0;
                    if (i < (short)m_pString.Length && i >= 0)
                    {
                        c = (sbyte)m_pString[i];
                    }
                    *((dest + i)) = c;

                    i = i + 1;
                } while (i < count);
            }
        }

        public unsafe sbyte* CharString()
        {
            // The buffer is built only on the first call, and later calls return the same pointer.
            if (m_char_string == null)
            {
                short i;
                short len;
                
                len = (short)m_pString.Length;
                // One extra byte is allocated for the terminator. Each char is cast to sbyte, so
                // only its low byte is kept.
                void *t = gtGlobals.@new((uint)(len + 1));
                m_char_string = (sbyte *)t;
                
                m_char_string[len] = 0;
                i = 0;
                if (i < len)
                {
                    do
                    {
                        char c = m_pString[i];
                        *((m_char_string + i)) = (sbyte)c;
                        i = (short)(i + 1);
                    } while (i < len);
                }
            }
            return m_char_string;
        }

        [ return:MarshalAs(UnmanagedType.U1)]
        public bool Compare(gtString a, int len, int inx)
        {
            // Compares up to len characters of this text, starting at inx, with the start of a,
            // ignoring case. Example: "abcdef" against "CDx" with len 2 and inx 2 compares "cd"
            // with "CD" and returns true.
            if (System.String.Compare(m_pString, inx, a.m_pString, 0, len, true) != 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        [ return:MarshalAs(UnmanagedType.U1)]
        public bool Compare(gtString a, int len)
        {
            if (System.String.Compare(m_pString, 0, a.m_pString, 0, len, true) != 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        [ return:MarshalAs(UnmanagedType.U1)]
        public bool Compare(gtString a)
        {
            // Whole-string equality ignoring case, so "Abc" matches "aBC".
            if (System.String.Compare(m_pString, a.m_pString, true) != 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        [ return:MarshalAs(UnmanagedType.U1)]
        public unsafe bool Compare(sbyte *a, int len, int inx)
        {
            // The pointer overloads turn a into a string first and then compare exactly as the
            // gtString overloads do.
            if (System.String.Compare(m_pString, inx, new string(a), 0, len, true) != 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        [ return:MarshalAs(UnmanagedType.U1)]
        public unsafe bool Compare(sbyte *a, int len)
        {
            if (System.String.Compare(m_pString, 0, new string(a), 0, len, true) != 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        [ return:MarshalAs(UnmanagedType.U1)]
        public unsafe bool Compare(sbyte *a)
        {
            if (System.String.Compare(m_pString, new string(a), true) != 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        [ return:MarshalAs(UnmanagedType.U1)]
        public static bool IsLetter(sbyte c)
        {
            // Only ASCII A–Z and a–z count. Bytes above 127 are negative as sbyte and fall outside
            // both ranges.
            if (!((((char)c >= 'A') && ((char)c <= 'Z'))))
            {
                if (!((((char)c >= 'a') && ((char)c <= 'z'))))
                {
                    return false;
                }
                return true;
            }
            return true;
        }

        [ return:MarshalAs(UnmanagedType.U1)]
        public static bool IsDigit(sbyte c)
        {
            if (!((((char)c >= '0') && ((char)c <= '9'))))
            {
                return false;
            }
            return true;
        }

        [ return:MarshalAs(UnmanagedType.U1)]
        public static bool IsHexDigit(sbyte c)
        {
            // Accepts 0–9, A–F and a–f.
            if (!((((char)c >= '0') && ((char)c <= '9'))))
            {
                if (!((((((char)c >= 'A') && ((char)c <= 'F'))))))
                {
                    if (!((((((char)c >= 'a') && ((char)c <= 'f')))))) 
                    {
                            return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// TString and NETGetString return the same underlying string.
        /// </summary>
        public string TString()
        {
            return m_pString;
        }
        public string NETGetString()
        {
            return m_pString;
        }

        public int InStr(gtString target, int inx)
        {
            // Returns the first case-insensitive match at or after inx, or -1 when target is null,
            // inx is negative, or no match starts at or before Length minus the target length.
            // Example: searching "xxAbxx" for "ab" from 0 tries 0 and 1, matches at 2 and returns
            // 2.
            if (target != null)
            {
                if (inx >= 0)
                {
                    int len;
                    int max;
                    short target_len;
                    int i;
                    
                    len = (short)target.m_pString.Length;
                    i = -1;
                    max = (short)m_pString.Length - len;

                    for (;;)
                    {
                        if (inx > max)
                        {
                            break;
                        }
                        target_len = (short)target.m_pString.Length;
                        if (System.String.Compare(m_pString, inx, target.m_pString, 0, target_len, true) == 0)
                        {
                            i = inx;
                            break;
                        }
                        inx = inx + 1;
                    }
                    return i;
                }
            }
            return -1;
        }

        unsafe public int InStr(sbyte *target, int inx)
        {
            gtString s = new gtString(target);
            int i = InStr(s, inx);

            // The temporary wrapper is released after the search. When ReleaseObject returns 0, it
            // is finalized at once, and this step is skipped once process shutdown has begun.
            if ((s != null) && (!System.Environment.HasShutdownStarted))
            {
                if (s.ReleaseObject() == 0)
                {
                    System.GC.SuppressFinalize(s);
                    s.Finalize();
                }
            }
            return i;
        }

        public int InStrRev(gtString target, int inx)
        {
            int len;
            int i;
            
            if (target != null)
            {
                len = (short)target.m_pString.Length;
            }
            else
            {
                // A null target is never found, as in InStr.
                return -1;
            }
            i = -1;
            // Indexes below -1 or beyond the length are rejected outright, and an index past the
            // last start where target fits is pulled back to that start.
            if (inx < -1)
            {
                return -1;
            }
            if (inx > m_pString.Length)
            {
                return -1;
            }
            // An inx of -1 means "start from the last position where target fits". Example: in
            // "abXab", searching "AB" with -1 starts at 3 and returns 3, while inx 2 tries 2, 1
            // and 0 and returns 0.
            if (inx == -1)
            {
                inx = m_pString.Length - len;
            }
            else if (inx > (m_pString.Length - len))
            {
                inx = m_pString.Length - len;
            }

            // A target longer than the text makes the start negative, so nothing is searched.
            if (inx < 0)
            {
                return i;
            }

            while (true)
            {
                if (System.String.Compare(m_pString, inx, target.m_pString, 0, len, true) == 0)
                {
                    i = inx;
                    break;
                }
                inx = inx - 1;
                if (inx < 0)
                {
                    return i;
                }
            }
            return i;
        }

        unsafe public int InStrRev(sbyte *target, int inx)
        {
            gtString s = new gtString(target);
            int i = InStrRev(s, inx);

            if ((s != null) && (!System.Environment.HasShutdownStarted))
            {
                if (s.ReleaseObject() == 0)
                {
                    System.GC.SuppressFinalize(s);
                    s.Finalize();
                }
            }
            return i;
        }

        //====================================================================================

        private void m_create(gtString a, gtString b, gtString c)
        {
            // Joins up to three pieces in order, with each null piece treated as empty.
            string text, text2, text3;
         
            if (a != null)
            {
                text = a.m_pString;
            }
            else
            {
                text = string.Empty;
            }
            if (b != null)
            {
                text2 = b.m_pString;
            }
            else
            {
                text2 = string.Empty;
            }
            if (c != null)
            {
                text3 = c.m_pString;
            }
            else
            {
                text3 = string.Empty;
            }
            m_pString = text + text2 + text3;
        }

        unsafe private void m_create(sbyte *a, sbyte *b, sbyte *c)
        {
            // Works like the gtString overload but reads each piece as a zero-terminated byte
            // string.
            string text, text2, text3;
        
            if (a != null)
            {
                text = new string(a);
            }
            else
            {
                text = string.Empty;
            }
            if (b != null)
            {
                text2 = new string(b);
            }
            else
            {
                text2 = string.Empty;
            }
            if (c != null)
            {
                text3 = new string(c);
            }
            else
            {
                text3 = string.Empty;
            }
            m_pString = text + text2 + text3;
        }

        //====================================================================================

        unsafe private void m_init()
        {
            // Resets the cache pointer the same way every constructor does.
            m_char_string = (sbyte *)0;
        }

        public void Destroy()
        {
            // Suppressing the runtime finalizer before calling Finalize directly makes cleanup run
            // now, and the garbage collector does not run it again later.
            System.GC.SuppressFinalize(this);
            Finalize();
        }
    }
}
