/*
 * Holds helpers for a licence key: two inverse character maps over the 62 symbols 0-9, A-Z and a-z
 * shifted by a cipher amount, a reader for fixed-width runs of decimal digits, and an early
 * finalizer. License is the public face and only forwards a key, or an email and key pair, to
 * static methods of gtLicense and gtNmeaSerial.
 */
using System;

namespace GpsToolsNET
{
    partial class gtLicense:gtObject
    {
        public gtLicense()
        {
        }

        /// <summary>
        /// Maps the character to its index (digits 0-9, A-Z 10-35, a-z 36-61), adds chiffer modulo
        /// 62 and maps back; any other character counts as index 0. Example: 'Z' is 35, and with
        /// chiffer 3 it becomes 38, which is 'c'.
        /// </summary>
        sbyte m_de_char(sbyte encoded, sbyte chiffer)
        {
            //expand encoded
            sbyte orig_byte;
            if ((encoded >= '0') && (encoded <= '9'))
                orig_byte = (sbyte)(encoded - '0');
            else
                if ((encoded >= 'A') && (encoded <= 'Z'))
                    orig_byte = (sbyte)(encoded - 'A' + 10);
                else
                    if ((encoded >= 'a') && (encoded <= 'z'))
                        orig_byte = (sbyte)(encoded - 'a' + 36);
                    else
                        orig_byte = 0;



            orig_byte = (sbyte)((orig_byte + chiffer) % 62);

            sbyte ret;

            if ((orig_byte >= 0) && (orig_byte <= 9))
                ret = (sbyte)(orig_byte + '0');
            else
                if ((orig_byte >= 10) && (orig_byte <= 35))
                    ret = (sbyte)(orig_byte + (sbyte)'A' - (sbyte)10);
                else
                    if ((orig_byte >= 36) && (orig_byte <= 61))
                        ret = (sbyte)(orig_byte + (sbyte)'a' - (sbyte)36);
                    else
                        ret = 0;

            return ret;

        }

        /// <summary>
        /// Inverse of m_de_char: it subtracts chiffer and adds 62 first, so the remainder stays
        /// non-negative for chiffer up to 62. Example: 'c' with chiffer 3 gives (38 - 3 + 62) % 62
        /// = 35, which is 'Z'.
        /// </summary>
        sbyte m_en_char(sbyte plain, sbyte chiffer)
        {
            //expand plain
            sbyte orig_byte;
            if ((plain >= '0') && (plain <= '9'))
            {
                orig_byte = (sbyte)(plain - '0');
            }
            else
                if ((plain >= 'A') && (plain <= 'Z'))
                {
                    orig_byte = (sbyte)(plain - 'A' + 10);
                }
                else
                    if ((plain >= 'a') && (plain <= 'z'))
                    {
                        orig_byte = (sbyte)(plain - 'a' + 36);
                    }
                    else
                        orig_byte = 0;

            orig_byte = (sbyte)((orig_byte - chiffer + 62) % 62);

            if ((orig_byte >= 0) && (orig_byte <= 9))
                return ((sbyte)(orig_byte + '0'));
            else
                if ((orig_byte >= 10) && (orig_byte <= 35))
                    return ((sbyte)(orig_byte - 10 + 'A'));
                else
                    if ((orig_byte >= 36) && (orig_byte <= 61))
                        return ((sbyte)(orig_byte - 36 + 'a'));
                    else
                        return (0);
        }


        /// <summary>
        /// Reads len ASCII digits from start as a decimal number; only lengths 4 and 2 are handled
        /// and any other length returns 0. Example: '1','2','3','4' gives 1234.
        /// </summary>
        short m_array_to_short(sbyte[] arr, short start, short len)
        {
            short ret = 0;
            if (len == 4)
            {
                ret = (short)((arr[start] - '0') * 1000 + (arr[start + 1] - '0') * 100 + (arr[start + 2] - '0') * 10 + (arr[start + 3] - '0'));
            }
            if (len == 2)
            {
                ret = (short)((arr[start] - '0') * 10 + (arr[start + 1] - '0'));
            }
            return (ret);
        }


        /// <summary>
        /// Suppresses the finalizer and runs finalization at once, like Destroy in the other
        /// classes.
        /// </summary>
        public void mw()
        {
            System.GC.SuppressFinalize(this);
            Finalize();
        }

        static gtLicense m_unload_stopper;

        static bool m_license_key_valid = false;


    }

    public class License
    {
        private gtLicense m_pLicense;

        public License()
        {
            m_pLicense = new gtLicense();
        }

        /// <summary>
        /// Keeps the key for the library's licence check.
        /// </summary>
        public String LicenseKey
        {
            // Set-only; the key goes to the static gtLicense.SetKey, so it is not stored in this
            // License instance.
            set { gtLicense.SetKey(value); }
        }

        /// <summary>
        /// Null arguments stay null rather than becoming empty gtStrings, and both go to the static
        /// gtNmeaSerial.GateLicense.
        /// </summary>
        public void GateLicense(String Email, String Key)
        {
            gtString key_str;
            if (null != Key)
                key_str = new gtString(Key);
            else
                key_str = null;

            gtString email_str;
            if (null != Email)
                email_str = new gtString(Email);
            else
                email_str = null;

            gtNmeaSerial.GateLicense(email_str, key_str);
        }
    }
}
