using Microsoft.Win32;
using System.Runtime.InteropServices;

namespace GpsToolsNET {
    internal partial class gtRegKey: gtObject {
        /// <summary>
        /// Wraps a RegistryKey; string overloads below build a temporary gtString and release it
        /// after the call.
        /// </summary>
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
        /// Closes the underlying key but keeps the field, so Detach first if the key must stay
        /// open.
        /// </summary>
        public override void Close() {
            if (m_err_num != 0) {
                m_clear_err0();
            }
            RegistryKey hkey = m_hkey;
            if (hkey != null) {
                hkey.Close();
            }
        }
        /// <summary>
        /// Hands the key to the caller, who then owns it; a later Close here no longer affects it.
        /// </summary>
        public RegistryKey Detach() {
            RegistryKey x_1 = m_hkey;
            m_hkey = null;
            return x_1;
        }
        /// <summary>
        /// The key held before is closed first.
        /// </summary>
        public void Attach(RegistryKey hkey) {
            Close();
            m_hkey = hkey;
        }
        public unsafe gtRegKey CreateSubKey(sbyte* key_name) {
            gtString tmp_1 = new gtString(key_name);
            gtRegKey x_3 = CreateSubKey(tmp_1);
            if (tmp_1 != null && !System.Environment.HasShutdownStarted && tmp_1.ReleaseObject() == 0) {
                tmp_1.Destroy();
            }
            return x_3;
        }
        public unsafe void DeleteSubKey(sbyte* key_name) {
            gtString tmp_2 = new gtString(key_name);
            DeleteSubKey(tmp_2);
            if (tmp_2 != null && !System.Environment.HasShutdownStarted && tmp_2.ReleaseObject() == 0) {
                tmp_2.Destroy();
            }
        }
        /// <summary>
        /// Deletes the key with all its subkeys.
        /// </summary>
        public unsafe void DeleteSubKeyTree(sbyte* key_name) {
            gtString tmp_1 = new gtString(key_name);
            DeleteSubKeyTree(tmp_1);
            if (tmp_1 != null && !System.Environment.HasShutdownStarted && tmp_1.ReleaseObject() == 0) {
                tmp_1.Destroy();
            }
        }
        public unsafe void DeleteValue(sbyte* value_name) {
            gtString tmp_3 = new gtString(value_name);
            DeleteValue(tmp_3);
            if (tmp_3 != null && !System.Environment.HasShutdownStarted && tmp_3.ReleaseObject() == 0) {
                tmp_3.Destroy();
            }
        }
        public unsafe gtVariant GetValue(sbyte* value_name) {
            gtString tmp_3 = new gtString(value_name);
            gtVariant x_13 = GetValue(tmp_3);
            if (tmp_3 != null && !System.Environment.HasShutdownStarted && tmp_3.ReleaseObject() == 0) {
                tmp_3.Destroy();
            }
            return x_13;
        }
        public gtRegKey OpenSubKey(gtString key_name) {
            // Opens writable by default.
            return OpenSubKey(key_name, false);
        }
        public unsafe gtRegKey OpenSubKey(sbyte* key_name, [MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool read_only) {
            gtString tmp_1 = new gtString(key_name);
            gtRegKey x_4 = OpenSubKey(tmp_1, read_only);
            if (tmp_1 != null && !System.Environment.HasShutdownStarted && tmp_1.ReleaseObject() == 0) {
                tmp_1.Destroy();
            }
            return x_4;
        }
        public unsafe gtRegKey OpenSubKey(sbyte* key_name) {
            gtString tmp_2 = new gtString(key_name);
            gtRegKey x_4 = OpenSubKey(tmp_2, false);
            if (tmp_2 != null && !System.Environment.HasShutdownStarted && tmp_2.ReleaseObject() == 0) {
                tmp_2.Destroy();
            }
            return x_4;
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
