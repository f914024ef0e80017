using System.Runtime.InteropServices;

namespace GpsToolsNET {
    internal partial class gtVariant: gtObject {
        /// <summary>
        /// Type codes: 0 empty, 1 string, 2 int, 3 double, 4 data, 5 bool.
        /// </summary>
        private int m_type;
        private gtString m_string;
        private double m_double;
        private int m_int;
        private gtDataObject m_data;
        private bool m_bool;
        /// <summary>
        /// Deep copy: strings and data buffers are duplicated, not shared with the source.
        /// </summary>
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
                    gtString tmp_1;
                    gtString x_3;
                    gtDataObject r_tmp_1;
                    gtDataObject bv_2;
                    // Codes are shifted by one, so case 0 is type 1 (string) and case 3 is type 4
                    // (data).
                    switch (a.m_type - 1) {
                    case 0:
                        x_3 = a.GetString();
                        if (x_3 != null) {
                            tmp_1 = new gtString(x_3);
                        }
                        else {
                            tmp_1 = null;
                        }
                        SetString(tmp_1);
                        // The temporary and the reference handed out by the getter are both
                        // released here, leaving only the reference taken by SetString.
                        if (tmp_1 != null && !System.Environment.HasShutdownStarted && tmp_1.ReleaseObject() == 0) {
                            tmp_1.Destroy();
                        }
                        if (x_3 != null && !System.Environment.HasShutdownStarted && x_3.ReleaseObject() == 0) {
                            x_3.Destroy();
                        }
                        break;
                    case 1:
                        int x_5 = a.m_int;
                        SetInt(x_5);
                        break;
                    case 2:
                        double x_7 = a.m_double;
                        SetDouble(x_7);
                        break;
                    case 3:
                        bv_2 = a.GetDataObject();
                        if (bv_2 != null) {
                            // Copying overload, so the new variant owns its own bytes.
                            r_tmp_1 = new gtDataObject(bv_2.GetData(), bv_2.GetLength());
                        }
                        else {
                            r_tmp_1 = null;
                        }
                        SetDataObject(r_tmp_1);
                        if (bv_2 != null && !System.Environment.HasShutdownStarted && bv_2.ReleaseObject() == 0) {
                            bv_2.Destroy();
                        }
                        if (r_tmp_1 != null && !System.Environment.HasShutdownStarted && r_tmp_1.ReleaseObject() == 0) {
                            r_tmp_1.Destroy();
                        }
                        break;
                    case 4:
                        bool y_7 = a.m_bool;
                        SetBool(y_7);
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
                // Close resets every field, so the type is set only after it.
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
        /// Releases any held string or data and returns to type 0, so every setter starts from an
        /// empty value.
        /// </summary>
        public override void Close() {
            m_double = 0;
            m_int = 0;
            // During runtime shutdown the references are dropped without releasing, leaving
            // cleanup to the finalizers.
            if (m_string != null && !System.Environment.HasShutdownStarted) {
                if (m_string.ReleaseObject() == 0) {
                    gtString returnValue_11 = m_string;
                    if (returnValue_11 != null) {
                        returnValue_11.Destroy();
                    }
                }
                m_string = null;
            }
            if (m_data != null && !System.Environment.HasShutdownStarted) {
                if (m_data.ReleaseObject() == 0) {
                    gtDataObject returnValue_12 = m_data;
                    if (returnValue_12 != null) {
                        returnValue_12.Destroy();
                    }
                }
                m_data = null;
            }
            m_bool = false;
            m_type = 0;
        }
        /// <summary>
        /// Values of different types never compare equal; two empty variants do.
        /// </summary>
        [return: MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public bool Compare(gtVariant var) {
            bool returnValue_13 = false;
            if (var != null) {
                int tmp1_1 = m_type;
                if (tmp1_1 == var.m_type) {
                    gtString tmp_2;
                    gtString x_12;
                    switch (tmp1_1) {
                    case 0:
                        returnValue_13 = true;
                        break;
                    case 1:
                        tmp_2 = this.m_string;
                        x_12 = var.m_string;
                        // The same object or two null strings count as equal; a null string never
                        // equals a non-null one.
                        if ((object)tmp_2 == (object)x_12) {
                            returnValue_13 = true;
                        }
                        else if (tmp_2 != null) {
                            returnValue_13 = tmp_2.Compare(x_12);
                        }
                        else {
                            returnValue_13 = false;
                        }
                        break;
                    case 2:
                        returnValue_13 = m_int == var.m_int;
                        break;
                    case 3:
                        returnValue_13 = m_double == var.m_double;
                        break;
                    // Type 4 (data) has no case here, so two data variants always compare unequal.
                    case 5:
                        returnValue_13 = m_bool == var.m_bool;
                        break;
                    }
                }
            }
            return returnValue_13;
        }
        /// <summary>
        /// Hides object.GetType and returns the type code instead of a System.Type.
        /// </summary>
        public new int GetType() {
            return this.m_type;
        }
        public int GetInt() {
            return this.m_int;
        }
        public double GetDouble() {
            return this.m_double;
        }
        /// <summary>
        /// The caller receives an added reference and must release it.
        /// </summary>
        public gtDataObject GetDataObject() {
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
            // Close already released m_string, so the release that follows finds it null.
            Close();
            m_type = 1;
            gtString tmp_1;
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
                tmp_1 = new gtString(v);
            }
            else {
                tmp_1 = null;
            }
            m_string = tmp_1;
        }
        /// <summary>
        /// Takes a reference to the given string rather than copying it.
        /// </summary>
        public void SetString(gtString v) {
            Close();
            m_type = 1;
            if (v != null) {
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
        /// <summary>
        /// Shares the given buffer and takes a reference to it rather than copying.
        /// </summary>
        public void SetDataObject(gtDataObject v) {
            Close();
            m_type = 4;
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
