/*
 * Holds a byte buffer and its length behind an unmanaged pointer. The buffer is taken from a
 * gtString whose reference is kept, allocated through gtGlobals.@new, or taken from a caller
 * pointer, either copied or used as is. Bytes are read and written by bounds-checked index, and
 * GetString turns the buffer into a reference-counted gtString. Each constructor wraps its work so
 * that a thrown exception destroys the partly built object.
 */
using System.Runtime.InteropServices;

namespace GpsToolsNET {
    internal class gtDataObject: gtObject {
        private unsafe void* m_data;
        private int m_len;
        /// <summary>
        /// Source string whose characters m_data points at; the object holds a reference on it for
        /// as long as it does.
        /// </summary>
        private gtString m_org_str;
        /// <summary>
        /// Built from the buffer on the first GetString call when there is no source string, then
        /// reused by later calls.
        /// </summary>
        private gtString m_copy_str;
        public unsafe gtDataObject(gtString a) {
            // done stays false if anything below throws, so the finally block destroys the partly
            // built object.
            bool done = false;
            try {
                m_data = null;
                m_len = 0;
                m_org_str = null;
                m_copy_str = null;
                // A null string leaves the object empty with length zero.
                if (a != null) {
                    a.AddReference();
                    if (m_org_str != null && !System.Environment.HasShutdownStarted) {
                        if (m_org_str.ReleaseObject() == 0) {
                            gtString obj = m_org_str;
                            if (obj != null) {
                                obj.Destroy();
                            }
                        }
                        m_org_str = null;
                    }
                    m_org_str = a;
                    m_len = a.Len();
                    m_data = a.CharString();
                }
                done = true;
            }
            finally {
                if (!done) {
                    Destroy();
                }
            }
        }
        public unsafe gtDataObject(void* data, int len, [MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool copy_data) {
            bool done = false;
            try {
                m_init_data(data, len, copy_data);
                done = true;
            }
            finally {
                if (!done) {
                    Destroy();
                }
            }
        }
        public unsafe gtDataObject(int len) {
            bool done = false;
            try {
                m_data = null;
                m_len = 0;
                m_org_str = null;
                m_copy_str = null;
                // Zero or a negative length allocates nothing and leaves m_data null.
                if (len > 0) {
                    m_data = gtGlobals.@new((uint)len);
                    m_len = len;
                }
                done = true;
            }
            finally {
                if (!done) {
                    Destroy();
                }
            }
        }
        public unsafe gtDataObject(void* data, int len) {
            bool done = false;
            try {
                m_init_data(data, len, true);
                done = true;
            }
            finally {
                if (!done) {
                    Destroy();
                }
            }
        }
        public unsafe void* GetData() {
            return m_data;
        }
        public unsafe int GetByte(int index) {
            // Out-of-range indexes return 0, the same value as a stored zero byte; bytes read back
            // unsigned, 0 to 255.
            if ((index >= 0) && (index < m_len)) {
                return *((byte*)m_data + index);
            }
            return 0;
        }
        public unsafe void SetByte(int index, int data) {
            // Out-of-range indexes are ignored and only the low 8 bits are kept: SetByte(0, 300)
            // stores 44, and SetByte(0, 255) stores -1, which GetByte(0) reads back as 255.
            if ((index >= 0) && (index < m_len)) {
                *((sbyte*)m_data + index) = (sbyte)data;
            }
        }
        public int GetLen() {
            return this.m_len;
        }
        public int GetLength() {
            return this.m_len;
        }
        /// <summary>
        /// Each call adds a reference to the string it returns, which the caller must release. The
        /// copy is made only once, so bytes changed by SetByte afterwards do not show in it.
        /// </summary>
        public unsafe override gtString GetString() {
            gtString obj;
            obj = m_org_str;
            if (obj != null) {
                obj.AddReference();
                return this.m_org_str;
            }
            if (m_copy_str == null) {
                m_copy_str = new gtString((sbyte*)m_data, m_len);
            }
            obj = m_copy_str;
            if (obj != null) {
                obj.AddReference();
            }
            return m_copy_str;
        }
        private unsafe void m_init() {
            m_data = null;
            m_len = 0;
            m_org_str = null;
            m_copy_str = null;
        }
        private unsafe void m_init_data(void* data, int len, [MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool copy_data) {
            m_data = null;
            m_len = 0;
            m_org_str = null;
            m_copy_str = null;
            // Null data or a non-positive length leaves the object empty. Otherwise the length is
            // kept, and the bytes are either copied into a new allocation or the caller's pointer
            // is stored directly.
            if ((data != null) && (len > 0)) {
                this.m_len = len;
                if (copy_data) {
                    sbyte* newData = (sbyte*)gtGlobals.@new((uint)len);
                    m_data = newData;
                    sbyte* source = (sbyte*)data;
                    for (int i = 0; i < m_len; i++) {
                        newData[i] = source[i];
                    }
                }else {
                    m_data = data;
                }
            }
        }
        public void Destroy() {
            // Finalization is suppressed before Finalize is called directly, so the cleanup runs
            // now and the garbage collector does not repeat it.
            System.GC.SuppressFinalize(this);
            Finalize();
        }
    }
}
