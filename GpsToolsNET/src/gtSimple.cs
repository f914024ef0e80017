/*
 * Wraps a native object reached through the gtGlobals Simple_* calls, identified by
 * m_simple_handle, with errors read through m_error_handle. Open opens it by name and, if no error
 * occurs, starts a worker thread. The worker blocks on Simple_Read, turns each UTF-16 string into
 * a gtDataObject on m_read_list, and signals the read event. When a read fails without a stop
 * request, the worker signals the error event and waits for Close. Close sets the stop event
 * before closing the native handle, so the worker exits quietly. m_check_err copies native errors
 * into this object's error state.
 */
using System;
using System.Runtime.InteropServices;

namespace GpsToolsNET
{
    internal partial class gtSimple : gtObject
    {
        // local variables
        private gtFifoList m_read_list;
        private gtEvent m_owner_read_ev;
        private gtEvent m_error_ev;

        private gtThread m_thread;
        private gtEvent m_stop_ev;
        private bool m_is_opened;

        /// <summary>
        /// Zero means no native object; Open, Write and StartGpsGate then do nothing.
        /// </summary>
        private int m_simple_handle;
        private int m_error_handle;

        /// <summary>
        /// Only stored and returned here.
        /// </summary>
        private bool m_multithreading;

        // public methods

        public void Open(gtString Name)
        {
            if (m_err_num != 0) m_clear_err();

            // A null name or a zero handle leaves the object unopened without setting an error.
            if (Name != null)
            {
                if (m_simple_handle != 0)
                {
                    gtGlobals.Simple_Open(m_simple_handle, Name.TString());
                    if (!m_check_err())
                    {
                        // Both events are cleared before the worker starts, so an old signal
                        // cannot stop it or report an error at once.
                        m_error_ev.Reset();
                        m_stop_ev.Reset();
                        m_thread.Open(this, null);
                        m_is_opened = true;
                    }
                }
            }
        }

        /// <summary>
        /// Wraps the pointer, opens with it, and then drops this method's reference to the
        /// temporary string.
        /// </summary>
        public unsafe void Open(sbyte* name)
        {
            var sname = new gtString(name);
            Open(sname);
            if (sname != null && !Environment.HasShutdownStarted && sname.ReleaseObject() == 0)
                sname.Dispose();
        }

        public override void Close()
        {
            if (m_err_num != 0) m_clear_err();

            // The opened flag is cleared even when no worker thread is running.
            m_is_opened = false;
            if (m_thread.IsOpened())
            {
                // The stop event is set first, so the worker takes the failed read that closing
                // the native handle causes as a stop, not an error, and exits.
                m_stop_ev.Set();
                gtGlobals.Simple_Close(m_simple_handle);
                m_thread.Close();
                // Records any error left by the native close.
                m_check_err();
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool GetMultiThreading()
        {
            if (m_err_num != 0) m_clear_err();

            return m_multithreading;
        }

        public void SetMultiThreading([MarshalAs(UnmanagedType.U1)] bool v)
        {
            if (m_err_num != 0) m_clear_err();

            m_multithreading = v;
        }

        public void StartGpsGate()
        {
            if (m_err_num != 0) m_clear_err();

            if (m_simple_handle != 0)
            {
                gtGlobals.Simple_StartGpsGate(m_simple_handle);
                m_check_err();
            }
            return;
        }

        /// <summary>
        /// Copies GetLen bytes from the data into a temporary gtString and passes its text to the
        /// native write. Null data or a zero handle does nothing.
        /// </summary>
        public unsafe void Write(gtDataObject data)
        {
            if (m_err_num != 0)	m_clear_err();

            if (data != null && m_simple_handle != 0)
            {
                var cstr = new gtString((sbyte*)data.GetData(), data.GetLen());
                gtGlobals.Simple_Write(m_simple_handle, cstr.TString());
                if (cstr != null && !Environment.HasShutdownStarted && cstr.ReleaseObject() == 0)
                    cstr.Dispose();
                m_check_err();
            }
        }

        public gtDataObject Read()
        {
            if(m_err_num != 0)
                m_clear_err();

            gtDataObject result;
            EnterLock();
            // Takes the lock because the worker inserts into the same list.
            result = (gtDataObject)m_read_list.Get();
            ExitLock();
            return result;
        }

        public gtEvent GetReadEvent()
        {
            var result = m_owner_read_ev;
            if (result != null) result.AddReference();

            return m_owner_read_ev;
        }

        public gtEvent GetErrorEvent()
        {
            var result = m_error_ev;
            if (result != null) result.AddReference();

            return m_error_ev;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsOpened()
        {
            return m_is_opened;
        }

        // public methods
        public override void Callback(gtObject caller, gtObject param)
        {
            if (m_thread == caller)
            {
                m_worker_func();
            }
        }

        // private methods
        private void m_worker_func()
        {
            int read_result;
            IntPtr pd;
            gtDataObject dobj;
            gtString str;
            pd = default;

            // Passes -1 as the timeout and turns the result into 1 for success or 0 for failure.
            read_result = gtGlobals.Simple_Read(m_simple_handle, -1, ref pd) ? 1 : 0;
            // If Close has already set the stop event, the loop and the error report are skipped.
            if (!m_stop_ev.WaitTimeout(0))
            {
                bool stopped = false;
                while (read_result != 0)
                {
                    str = new gtString(Marshal.PtrToStringUni(pd));
                    dobj = new gtDataObject(str);

                    this.EnterLock();
                    m_read_list.Insert(dobj);
                    this.ExitLock();

                    // Signals the owner after the item is queued and the lock is released.
                    m_owner_read_ev.Set();

                    // Drops the references taken in this loop; Destroy or Dispose runs only when a
                    // count reaches zero.
                    if (dobj != null && !Environment.HasShutdownStarted && dobj.ReleaseObject() == 0)
                        dobj.Destroy();

                    if (str != null && !Environment.HasShutdownStarted && str.ReleaseObject() == 0)
                        str.Dispose();

                    read_result = gtGlobals.Simple_Read(m_simple_handle, -1, ref pd) ? 1 : 0;
                    if (m_stop_ev.WaitTimeout(0))
                    {
                        stopped = true;
                        break;
                    }
                }

                // A failed read with no stop request is reported as an error. The worker then
                // blocks until Close sets the stop event.
                if (!stopped)
                {
                    m_error_ev.Set();
                    m_stop_ev.Wait();
                }
            }
            // The stop event is cleared on every exit path.
            m_stop_ev.Reset();
        }

        /// <summary>
        /// Returns true when the native side reports an error, and copies its number and
        /// description into this object. Otherwise it clears any error this object still holds and
        /// returns false.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private unsafe bool m_check_err()
        {
            gtString str;
            var num = gtGlobals.Error_ErrNum(m_error_handle);
            if (num != 0)
            {
                var ppsz = new IntPtr(0);
                gtGlobals.Error_ErrDesc(m_error_handle, ref ppsz);
                str = new gtString(Marshal.PtrToStringUni(ppsz));
                m_set_err(num, str.CharString());
                if (str != null && !Environment.HasShutdownStarted && str.ReleaseObject() == 0)
                    str.Dispose();

                return true;
            }
            else if (m_err_num != 0)
            {
                m_clear_err();
                return false;
            }

            return false;
        }

        public void Destroy()
        {
            GC.SuppressFinalize(this);
            Finalize();
        }
    }
}
