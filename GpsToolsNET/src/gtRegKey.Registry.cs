using System;
using Microsoft.Win32;

namespace GpsToolsNET
{
    // gtRegKey's gtString overloads over Microsoft.Win32.RegistryKey; failures set the error.
    internal partial class gtRegKey
    {
        public gtRegKey CreateSubKey(gtString key_name)
        {
            // Each call clears the previous error, so the error reflects only this call. A null
            // name throws inside the try and is reported as an error.
            if (m_err_num != 0) m_clear_err();
            try
            {
                // RegistryKey.CreateSubKey opens the subkey when it exists already.
                return new gtRegKey(m_hkey.CreateSubKey(key_name.NETGetString()));
            }
            catch (Exception e)
            {
                m_set_err(1, e.Message);
                return null;
            }
        }

        public void DeleteSubKey(gtString key_name)
        {
            if (m_err_num != 0) m_clear_err();
            try
            {
                // Fails, setting the error, when the subkey is missing or has subkeys of its own.
                // DeleteSubKeyTree removes those too.
                m_hkey.DeleteSubKey(key_name.NETGetString());
            }
            catch (Exception e)
            {
                m_set_err(1, e.Message);
            }
        }

        public void DeleteSubKeyTree(gtString key_name)
        {
            if (m_err_num != 0) m_clear_err();
            try
            {
                m_hkey.DeleteSubKeyTree(key_name.NETGetString());
            }
            catch (Exception e)
            {
                m_set_err(1, e.Message);
            }
        }

        public void DeleteValue(gtString value_name)
        {
            if (m_err_num != 0) m_clear_err();
            try
            {
                // A missing value makes RegistryKey.DeleteValue throw, so it sets the error.
                m_hkey.DeleteValue(value_name.NETGetString());
            }
            catch (Exception e)
            {
                m_set_err(1, e.Message);
            }
        }

        /// <summary>
        /// A string, number or binary value as a variant; null when the value is missing.
        /// </summary>
        public gtVariant GetValue(gtString value_name)
        {
            if (m_err_num != 0) m_clear_err();
            object v;
            try
            {
                v = m_hkey.GetValue(value_name.NETGetString());
            }
            catch (Exception e)
            {
                m_set_err(1, e.Message);
                return null;
            }
            // A DWORD value arrives as int.
            if (v is int) return new gtVariant((int)v);
            // A QWORD value becomes a double, which is exact only up to 2^53. Above that it
            // rounds, so 2^53 + 1 reads as 2^53.
            if (v is long) return new gtVariant((double)(long)v);
            if (v is byte[])
            {
                byte[] b = (byte[])v;
                // Each byte becomes one char of the same code, so the string length equals the
                // byte count and 0xFF becomes U+00FF.
                return new gtVariant(new gtString(new string(Array.ConvertAll(b, x => (char)x))));
            }
            // A multi-string value is joined with "\n".
            if (v is string[]) return new gtVariant(new gtString(string.Join("\n", (string[])v)));
            return v != null ? new gtVariant(new gtString(v.ToString())) : null;
        }

        /// <summary>
        /// The subkey, or null when it does not exist.
        /// </summary>
        public gtRegKey OpenSubKey(gtString key_name, bool read_only)
        {
            if (m_err_num != 0) m_clear_err();
            try
            {
                // The second argument of OpenSubKey is the writable flag, hence the negation.
                RegistryKey k = m_hkey.OpenSubKey(key_name.NETGetString(), !read_only);
                return k != null ? new gtRegKey(k) : null;
            }
            catch (Exception e)
            {
                m_set_err(1, e.Message);
                return null;
            }
        }

        /// <summary>
        /// Copies the values of src_key into this key, and its subkeys too when recursive.
        /// </summary>
        public void CopyKey(gtRegKey src_key, bool recursive)
        {
            if (m_err_num != 0) m_clear_err();
            try
            {
                // A null src_key throws inside the try and sets the error. Whatever was copied
                // before a failure stays in this key.
                m_copy(src_key.m_hkey, m_hkey, recursive);
            }
            catch (Exception e)
            {
                m_set_err(1, e.Message);
            }
        }

        private static void m_copy(RegistryKey src, RegistryKey dst, bool recursive)
        {
            foreach (string name in src.GetValueNames())
                dst.SetValue(name, src.GetValue(name), src.GetValueKind(name));
            if (!recursive) return;
            foreach (string name in src.GetSubKeyNames())
                using (RegistryKey s = src.OpenSubKey(name))
                using (RegistryKey d = dst.CreateSubKey(name))
                    m_copy(s, d, true);
        }
    }
}
