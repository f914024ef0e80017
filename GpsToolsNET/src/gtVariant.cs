/*
 * Tagged value holding one of a string, int, double, data buffer or bool, with m_type as the tag:
 * 0 empty, 1 string, 2 int, 3 double, 4 data, 5 bool. Each setter first calls Close, which
 * releases any held string or data object and zeroes every field. It then sets the tag and one
 * field, so only the field matching the tag is non-zero. Strings and data objects are reference
 * counted: setters add a reference to what they store, GetDataObject adds one for the caller, and
 * Close drops the variant's own. The copy constructor builds new gtString and gtDataObject objects
 * from the source's.
 */
using System.Runtime.InteropServices;

namespace GpsToolsNET {
    internal partial class gtVariant: gtObject {
        private int m_type;
        private gtString m_string;
        private double m_double;
        private int m_int;
        private gtDataObject m_data;
        private bool m_bool;
        public unsafe gtVariant(gtVariant a) {
            bool done = false;
            try {
                m_string = null;
                m_data = null;
                m_double = 0;
                m_int = 0;
                m_bool = false;
                m_type = 0;
                if (a != null) {
                    gtString str_copy;
                    gtString src_str;
                    gtDataObject data_copy;
                    gtDataObject src_data;
                    // The tag is shifted down by one, so case 0 is a string and case 4 a bool. An
                    // empty source gives -1, matches no case and leaves this variant empty.
                    // Example: a source with m_type 3 lands in case 2, and SetDouble copies its
                    // value.
                    switch (a.m_type - 1) {
                    case 0:
                        // src_str is released below, after the copy has been made and stored.
                        src_str = a.GetString();
                        if (src_str != null) {
                            str_copy = new gtString(src_str);
                        }
                        else {
                            str_copy = null;
                        }
                        SetString(str_copy);
                        // SetString took its own reference, so the local one from construction is
                        // dropped; while the runtime is shutting down, releases are skipped.
                        if (str_copy != null && !System.Environment.HasShutdownStarted && str_copy.ReleaseObject() == 0) {
                            str_copy.Destroy();
                        }
                        if (src_str != null && !System.Environment.HasShutdownStarted && src_str.ReleaseObject() == 0) {
                            src_str.Destroy();
                        }
                        break;
                    case 1:
                        SetInt(a.m_int);
                        break;
                    case 2:
                        SetDouble(a.m_double);
                        break;
                    case 3:
                        src_data = a.GetDataObject();
                        if (src_data != null) {
                            // The two-argument gtDataObject constructor copies the bytes, so the
                            // new variant does not share the source buffer.
                            data_copy = new gtDataObject(src_data.GetData(), src_data.GetLength());
                        }
                        else {
                            data_copy = null;
                        }
                        SetDataObject(data_copy);
                        // GetDataObject added a reference for this call, which is released here.
                        // data_copy's local reference goes next, leaving only the one
                        // SetDataObject added.
                        if (src_data != null && !System.Environment.HasShutdownStarted && src_data.ReleaseObject() == 0) {
                            src_data.Destroy();
                        }
                        if (data_copy != null && !System.Environment.HasShutdownStarted && data_copy.ReleaseObject() == 0) {
                            data_copy.Destroy();
                        }
                        break;
                    case 4:
                        SetBool(a.m_bool);
                        break;
                    }
                }
                done = true;
            }
            finally {
                if (!done) {
                    Destroy();
                }
            }
        }
        public gtVariant([MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool a) {
            bool done = false;
            try {
                m_string = null;
                m_data = null;
                m_double = 0;
                m_int = 0;
                m_bool = false;
                m_type = 0;
                // Close on freshly zeroed fields only re-zeroes them; the tag is set after it
                // because Close resets m_type to 0.
                Close();
                m_type = 5;
                m_bool = a;
                done = true;
            }
            finally {
                if (!done) {
                    Destroy();
                }
            }
        }
        public gtVariant(gtString a) {
            bool done = false;
            try {
                m_string = null;
                m_data = null;
                m_double = 0;
                m_int = 0;
                m_bool = false;
                m_type = 0;
                SetString(a);
                done = true;
            }
            finally {
                if (!done) {
                    Destroy();
                }
            }
        }
        public unsafe gtVariant(sbyte* a) {
            bool done = false;
            try {
                m_string = null;
                m_data = null;
                m_double = 0;
                m_int = 0;
                m_bool = false;
                m_type = 0;
                SetString(a);
                done = true;
            }
            finally {
                if (!done) {
                    Destroy();
                }
            }
        }
        public gtVariant(gtDataObject a) {
            bool done = false;
            try {
                m_string = null;
                m_data = null;
                m_double = 0;
                m_int = 0;
                m_bool = false;
                m_type = 0;
                SetDataObject(a);
                done = true;
            }
            finally {
                if (!done) {
                    Destroy();
                }
            }
        }
        public gtVariant(double a) {
            bool done = false;
            try {
                m_string = null;
                m_data = null;
                m_double = 0;
                m_int = 0;
                m_bool = false;
                m_type = 0;
                Close();
                m_type = 3;
                m_double = a;
                done = true;
            }
            finally {
                if (!done) {
                    Destroy();
                }
            }
        }
        public gtVariant(int a) {
            bool done = false;
            try {
                m_string = null;
                m_data = null;
                m_double = 0;
                m_int = 0;
                m_bool = false;
                m_type = 0;
                Close();
                m_type = 2;
                m_int = a;
                done = true;
            }
            finally {
                if (!done) {
                    Destroy();
                }
            }
        }
        public gtVariant() {
            bool done = false;
            try {
                m_string = null;
                m_data = null;
                m_double = 0;
                m_int = 0;
                m_bool = false;
                m_type = 0;
                done = true;
            }
            finally {
                if (!done) {
                    Destroy();
                }
            }
        }
        /// <summary>
        /// Zeroes the numbers and the bool and drops this variant's reference to any string or data
        /// object, destroying it when that was the last reference. It then marks the variant empty.
        /// While the runtime is shutting down, the references are not released and the fields keep
        /// them.
        /// </summary>
        public override void Close() {
            m_double = 0;
            m_int = 0;
            if (m_string != null && !System.Environment.HasShutdownStarted) {
                if (m_string.ReleaseObject() == 0) {
                    gtString obj = m_string;
                    if (obj != null) {
                        obj.Destroy();
                    }
                }
                m_string = null;
            }
            if (m_data != null && !System.Environment.HasShutdownStarted) {
                if (m_data.ReleaseObject() == 0) {
                    gtDataObject obj = m_data;
                    if (obj != null) {
                        obj.Destroy();
                    }
                }
                m_data = null;
            }
            m_bool = false;
            m_type = 0;
        }
        [return: MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public bool Compare(gtVariant other) {
            // Variants of different types never compare equal, and two empty variants are equal.
            // Two strings are equal when they are the same object or both null, or when
            // gtString.Compare says so; a null string against a non-null one is unequal. Numbers
            // use ==, so two variants holding NaN compare unequal.
            bool result = false;
            if (other != null) {
                if (m_type == other.m_type) {
                    gtString str;
                    gtString other_str;
                    switch (m_type) {
                    case 0:
                        result = true;
                        break;
                    case 1:
                        str = this.m_string;
                        other_str = other.m_string;
                        if (str == other_str) {
                            result = true;
                        }
                        else if (str != null) {
                            result = str.Compare(other_str);
                        }
                        else {
                            result = false;
                        }
                        break;
                    case 2:
                        result = m_int == other.m_int;
                        break;
                    case 3:
                        result = m_double == other.m_double;
                        break;
                    case 5:
                        result = m_bool == other.m_bool;
                        break;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Hides object.GetType with new and returns the int tag instead of a System.Type; calls
        /// made through an object reference still reach object.GetType.
        /// </summary>
        public new int GetType() {
            return this.m_type;
        }
        /// <summary>
        /// Returns the stored field whatever the tag is; since setters zero the other fields,
        /// GetInt on a double variant returns 0.
        /// </summary>
        public int GetInt() {
            return this.m_int;
        }
        public double GetDouble() {
            return this.m_double;
        }
        public gtDataObject GetDataObject() {
            // Adds a reference for the caller, who must release it; the variant keeps holding the
            // data object as well.
            gtDataObject obj = m_data;
            if (obj != null) {
                obj.AddReference();
            }
            return m_data;
        }
        [return: MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public bool GetBool() {
            return this.m_bool;
        }
        public unsafe void SetString(sbyte* v) {
            // A null pointer still gives a string-typed variant, with no string object behind it.
            Close();
            m_type = 1;
            gtString str;
            if (m_string != null && !System.Environment.HasShutdownStarted) {
                if (m_string.ReleaseObject() == 0) {
                    gtString obj = m_string;
                    if (obj != null) {
                        obj.Destroy();
                    }
                }
                m_string = null;
            }
            if (v != null) {
                // The characters are wrapped in a new gtString, whose reference this variant keeps
                // until Close.
                str = new gtString(v);
            }
            else {
                str = null;
            }
            m_string = str;
        }
        public void SetString(gtString v) {
            Close();
            m_type = 1;
            if (v != null) {
                // The variant takes its own reference, so the caller still holds its own and must
                // release it.
                v.AddReference();
            }
            if (m_string != null && !System.Environment.HasShutdownStarted) {
                if (m_string.ReleaseObject() == 0) {
                    gtString obj = m_string;
                    if (obj != null) {
                        obj.Destroy();
                    }
                }
                m_string = null;
            }
            m_string = v;
        }
        public void SetInt(int v) {
            Close();
            m_type = 2;
            this.m_int = v;
        }
        public void SetDouble(double v) {
            Close();
            m_type = 3;
            this.m_double = v;
        }
        public void SetDataObject(gtDataObject v) {
            Close();
            m_type = 4;
            // As with SetString, a null argument still sets the data tag and leaves m_data null.
            if (v != null) {
                v.AddReference();
            }
            if (m_data != null && !System.Environment.HasShutdownStarted) {
                if (m_data.ReleaseObject() == 0) {
                    gtDataObject obj = m_data;
                    if (obj != null) {
                        obj.Destroy();
                    }
                }
                m_data = null;
            }
            m_data = v;
        }
        public void SetBool([MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool v) {
            Close();
            m_type = 5;
            this.m_bool = v;
        }
        [return: MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public bool IsString() {
            return m_type == 1;
        }
        [return: MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public bool IsInt() {
            return m_type == 2;
        }
        [return: MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public bool IsDouble() {
            return m_type == 3;
        }
        [return: MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public bool IsData() {
            return m_type == 4;
        }
        [return: MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public bool IsBool() {
            return m_type == 5;
        }
        private void m_init() {
            m_string = null;
            m_data = null;
            m_double = 0;
            m_int = 0;
            m_bool = false;
            m_type = 0;
        }
        public void Destroy() {
            System.GC.SuppressFinalize(this);
            Finalize();
        }
    }
}
