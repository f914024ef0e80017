/*
 * Wraps one RegistryKey in a gtObject. Attach and Detach move ownership of the key in and out:
 * Attach closes any key already held, while Detach hands the key back without closing it. Each
 * overload taking an sbyte* name wraps it in a temporary gtString, forwards to the gtString
 * overload, then releases the temporary.
 */
using Microsoft.Win32;
using System.Runtime.InteropServices;

namespace GpsToolsNET {
    internal partial class gtRegKey: gtObject {
        private RegistryKey m_hkey;
        public gtRegKey(RegistryKey hkey) {
            bool done = false;
            try {
                m_hkey = hkey;
                done = true;
            }
            finally {
                if (!done) {
                    Destroy();
                }
            }
        }
        /// <summary>
        /// Clears any stored error first, then closes the key but keeps the field, so a later
        /// Detach still returns the closed key.
        /// </summary>
        public override void Close() {
            if (m_err_num != 0) {
                m_clear_err();
            }
            RegistryKey hkey = m_hkey;
            if (hkey != null) {
                hkey.Close();
            }
        }
        public RegistryKey Detach() {
            // After Detach the field is null, so Close no longer touches the key and the caller
            // owns it.
            RegistryKey key = m_hkey;
            m_hkey = null;
            return key;
        }
        public void Attach(RegistryKey hkey) {
            // The previous key is closed before it is replaced, so detach it first if it must stay
            // open.
            Close();
            m_hkey = hkey;
        }
        public unsafe gtRegKey CreateSubKey(sbyte* key_name) {
            gtString name = new gtString(key_name);
            gtRegKey result = CreateSubKey(name);
            // The temporary name is destroyed only when this was its last reference; while the
            // runtime is shutting down it is left alone.
            if (name != null && !System.Environment.HasShutdownStarted && name.ReleaseObject() == 0) {
                name.Destroy();
            }
            return result;
        }
        public unsafe void DeleteSubKey(sbyte* key_name) {
            gtString name = new gtString(key_name);
            DeleteSubKey(name);
            if (name != null && !System.Environment.HasShutdownStarted && name.ReleaseObject() == 0) {
                name.Destroy();
            }
        }
        /// <summary>
        /// Deletes the key with all its subkeys.
        /// </summary>
        public unsafe void DeleteSubKeyTree(sbyte* key_name) {
            gtString name = new gtString(key_name);
            DeleteSubKeyTree(name);
            if (name != null && !System.Environment.HasShutdownStarted && name.ReleaseObject() == 0) {
                name.Destroy();
            }
        }
        public unsafe void DeleteValue(sbyte* value_name) {
            gtString name = new gtString(value_name);
            DeleteValue(name);
            if (name != null && !System.Environment.HasShutdownStarted && name.ReleaseObject() == 0) {
                name.Destroy();
            }
        }
        public unsafe gtVariant GetValue(sbyte* value_name) {
            gtString name = new gtString(value_name);
            gtVariant result = GetValue(name);
            if (name != null && !System.Environment.HasShutdownStarted && name.ReleaseObject() == 0) {
                name.Destroy();
            }
            return result;
        }
        public gtRegKey OpenSubKey(gtString key_name) {
            // Opens without the read-only flag, as the sbyte* overload without a flag does too.
            return OpenSubKey(key_name, false);
        }
        public unsafe gtRegKey OpenSubKey(sbyte* key_name, [MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool read_only) {
            gtString name = new gtString(key_name);
            gtRegKey result = OpenSubKey(name, read_only);
            if (name != null && !System.Environment.HasShutdownStarted && name.ReleaseObject() == 0) {
                name.Destroy();
            }
            return result;
        }
        public unsafe gtRegKey OpenSubKey(sbyte* key_name) {
            gtString name = new gtString(key_name);
            gtRegKey result = OpenSubKey(name, false);
            if (name != null && !System.Environment.HasShutdownStarted && name.ReleaseObject() == 0) {
                name.Destroy();
            }
            return result;
        }
        public void CopyKey(gtRegKey src_key) {
            CopyKey(src_key, false);
        }
        public void Destroy() {
            System.GC.SuppressFinalize(this);
            Finalize();
        }
    }
}
