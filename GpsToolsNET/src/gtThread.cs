/*
 * Runs one callback object on a new managed thread, with an optional reference-counted parameter.
 * Open starts the thread only when none exists, and that thread calls the callback's Callback with
 * this object and the parameter. Close must follow: it joins the thread and releases the
 * parameter, and only then can Open start another.
 */
using System.Runtime.InteropServices;

namespace GpsToolsNET {
    internal class gtThread: gtObject {
        private System.Threading.Thread m_native_thread;
        private gtObject m_callback;
        private gtObject m_param;
        /// <summary>
        /// Set true by Open and false only by Close, so IsOpened stays true after the callback
        /// returns until Close runs.
        /// </summary>
        private bool m_running;
        public gtThread() {
            bool done = false;
            try {
                m_callback = null;
                m_param = null;
                m_running = false;
                m_native_thread = null;
                done = true;
            }
            finally {
                if (!done) {
                    Destroy();
                }
            }
        }
        public void Open(gtObject callback, gtObject param) {
            if (this.m_native_thread == null) {
                m_running = true;
                this.m_callback = callback;
                if (param != null) {
                    // The new parameter gains its reference before the old one is released, so
                    // passing the same object again cannot drop its count to zero and destroy it.
                    param.AddReference();
                }
                if (m_param != null && !System.Environment.HasShutdownStarted) {
                    if (m_param.ReleaseObject() == 0) {
                        gtObject obj = m_param;
                        if (obj != null) {
                            obj.Destroy();
                        }
                    }
                    m_param = null;
                }
                m_param = param;
                m_native_thread = new System.Threading.Thread(new System.Threading.ThreadStart(m_thread_stub));
                m_native_thread.Start();
            }
        }
        public void Open(gtObject callback) {
            Open(callback, null);
        }
        public override void Close() {
            if (m_native_thread != null) {
                // Join blocks the caller until the callback returns; the parameter is released
                // only after that, so the callback can use it to the end.
                m_native_thread.Join();
                m_native_thread = null;
            }
            if (m_param != null && !System.Environment.HasShutdownStarted) {
                if (m_param.ReleaseObject() == 0) {
                    gtObject obj = m_param;
                    if (obj != null) {
                        obj.Destroy();
                    }
                }
                m_param = null;
            }
            m_callback = null;
            m_running = false;
        }
        [return: MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public bool IsOpened() {
            return this.m_running;
        }
        private void m_thread_stub() {
            m_callback.Callback(this, m_param);
        }
        public void Destroy() {
            System.GC.SuppressFinalize(this);
            Finalize();
        }
    }
}
