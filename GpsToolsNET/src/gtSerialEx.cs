/*
 * Configures a serial port and queues data between its owner and a worker thread. The baud rate,
 * parity, stop-bit, byte-size and handshake setters store the value and, while a port handle is
 * open, reapply the settings at once through m_init_dcb. The constructor chosen fixes the mode.
 * The callback constructor keeps only the write queue and its event. The parameterless constructor
 * also creates read, written and status queues with owner events. Write queues data under the
 * object's lock and signals the worker. Close stops the thread through the stop event and then
 * resets the events and closes the queues.
 */
using System;
using System.Runtime.InteropServices;

namespace GpsToolsNET
{
    internal partial class gtSerialEx : gtObject
    {
        // local variables
        private bool m_bUseCallbacks;
        /// <summary>
        /// Assigned only by the callback constructor, which also sets m_bUseCallbacks to true; that
        /// flag decides which events and queues exist.
        /// </summary>
        private gtISerialCallback m_serialCallback;

        /// <summary>
        /// Nonzero means a port is open; IsOpened, Purge, Close and the configuration setters all
        /// test it.
        /// </summary>
        private int m_port_handle;
        private int m_baud_rate;
        private int m_port;
        private gtString m_strPrefix;
        private int m_parity;
        private int m_stop_bits;
        private int m_byte_size;
        private int m_handshake;

        /// <summary>
        /// Modem line flags: m_init sets DSR, CTS, RI and DCD false and RTS and DTR true, and
        /// GetRTS and GetDTR return the stored values.
        /// </summary>
        private bool m_dsr;
        private bool m_cts;
        private bool m_ri;
        private bool m_dcd;
        private bool m_rts;
        private bool m_dtr;

        /// <summary>
        /// Callback runs m_worker_thread only when this thread is the caller.
        /// </summary>
        private gtThread m_thread;

        /// <summary>
        /// Set by Close so that the worker can see it must stop before m_thread.Close is called.
        /// </summary>
        private gtEvent m_stop_ev;
        private gtEvent m_owner_read_ev;
        private gtEvent m_written_ev;
        private gtEvent m_error_ev;
        /// <summary>
        /// Signalled by Write after each insert into m_write_fifo; it exists in both modes.
        /// </summary>
        private gtEvent m_owner_write_ev;
        private gtEvent m_status_ev;

        /// <summary>
        /// Read, written and status queues are created only by the parameterless constructor; the
        /// write queue is always created by m_init.
        /// </summary>
        private gtFifoList m_read_fifo;
        private gtFifoList m_write_fifo;
        private gtFifoList m_written_fifo;
        private gtFifoList m_status_fifo;

        /// <summary>
        /// All three start true in m_init; turning one off closes the matching queue under the
        /// lock.
        /// </summary>
        private bool m_read_enabled;
        private bool m_written_enabled;
        private bool m_status_enabled;

        private int m_timing_mode;
        private int m_write_timeout;

        private bool m_bIsOpened;
        /// <summary>
        /// Guards the check of m_port_handle and the clearing of m_bIsOpened in Close.
        /// </summary>
        private gtCriticalSection m_cs;

        // public methods

        public override void Close()
        {
            if (m_err_num != 0) m_clear_err();

            // Locks before testing the handle, so the test and the clearing of m_bIsOpened happen
            // together.
            m_cs.Lock();
            if (m_port_handle != 0)
            {
                m_bIsOpened = false;

                // Released before the thread shutdown below, so the lock is not held while the
                // worker is stopped.
                m_cs.Unlock();

                if (m_thread.IsOpened())
                {
                    // The stop event is set before m_thread.Close, so the worker has a stop signal
                    // to observe.
                    m_stop_ev.Set();
                    m_thread.Close();
                }

                // Read, written, error and status events and their queues exist only in the
                // polling mode; with callbacks they stay null.
                if (!m_bUseCallbacks)
                {
                    m_owner_read_ev.Reset();
                    m_written_ev.Reset();
                    m_error_ev.Reset();
                    m_status_ev.Reset();
                }
                // The write event and write queue exist in both modes, so they are reset and
                // closed without the mode check.
                m_owner_write_ev.Reset();

                if (!m_bUseCallbacks)
                {
                    m_read_fifo.Close();
                    m_written_fifo.Close();
                    m_status_fifo.Close();
                }
                m_write_fifo.Close();
            }
            else
            {
                // With no open port the lock is released here, so each path through Close unlocks
                // exactly once.
                m_cs.Unlock();
            }
        }

        /// <summary>
        /// Returns the bool as a single byte to native callers; the other U1 attributes in both
        /// classes do the same for parameters and results.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsOpened()
        {
            return (m_port_handle != 0);
        }

        /// <summary>
        /// Example: SetBaudRate(4800) with an open port rewrites the settings at once; with no port
        /// open, 4800 is only stored for later.
        /// </summary>
        public void SetBaudRate(int baud_rate)
        {
            if (m_err_num != 0) m_clear_err();

            m_baud_rate = baud_rate;
            if (m_port_handle != 0)
                m_init_dcb();
        }

        public int GetBaudRate()
        {
            if (m_err_num != 0) m_clear_err();

            return m_baud_rate;
        }

        /// <summary>
        /// A null pointer gives a null gtString, which clears the prefix. Otherwise the temporary
        /// string is passed to the overload, which takes its own reference, and the temporary's
        /// reference is then dropped.
        /// </summary>
        public unsafe void SetPrefix(sbyte* pcharPrefix)
        {
            gtString gtStrPrefix = pcharPrefix != null ? new gtString(pcharPrefix) : null;
            SetPrefix(gtStrPrefix);
            if (gtStrPrefix != null && !Environment.HasShutdownStarted && gtStrPrefix.ReleaseObject() == 0)
                gtStrPrefix.Dispose();
        }

        public void SetPrefix(gtString strPrefix)
        {
            if (m_err_num != 0) m_clear_err();

            // The new reference is added before the old one is released. Example: setting the
            // current prefix again raises its count from 1 to 2 and then drops it back to 1, so it
            // is not disposed.
            if (strPrefix != null) strPrefix.AddReference();

            // During runtime shutdown the old prefix is not released or cleared, only replaced.
            if (m_strPrefix != null && !Environment.HasShutdownStarted)
            {
                if (m_strPrefix.ReleaseObject() == 0)
                    m_strPrefix.Dispose();

                m_strPrefix = null;
            }

            m_strPrefix = strPrefix;
        }

        /// <summary>
        /// The caller receives an extra reference on the returned prefix and owns releasing it.
        /// </summary>
        public gtString GetPrefix()
        {
            if (m_err_num != 0) m_clear_err();
            
            var result = m_strPrefix;
            if (result != null) result.AddReference();

            return result;
        }

        public int GetPort()
        {
            if (m_err_num != 0) m_clear_err();

            return m_port;
        }

        public void SetParity(int v)
        {
            if (m_err_num != 0) m_clear_err();

            m_parity = v;
            if (m_port_handle != 0) m_init_dcb();
        }

        public int GetParity()
        {
            if (m_err_num != 0) m_clear_err();

            return m_parity;
        }

        public int GetStopBits()
        {
            if (m_err_num != 0) m_clear_err();

            return m_stop_bits;
        }

        public void SetStopBits(int v)
        {
            if (m_err_num != 0) m_clear_err();

            m_stop_bits = v;
            if (m_port_handle != 0)
                m_init_dcb();
        }

        public int GetByteSize()
        {
            if (m_err_num != 0) m_clear_err();

            return m_byte_size;
        }

        public void SetByteSize(int v)
        {
            if (m_err_num != 0) m_clear_err();

            m_byte_size = v;
            if (m_port_handle != 0)
                m_init_dcb();
        }

        public int GetHandshake()
        {
            if (m_err_num != 0) m_clear_err();

            return m_handshake;
        }

        public void SetHandshake(int v)
        {
            if (m_err_num != 0) m_clear_err();

            m_handshake = v;
            if (m_port_handle != 0)
                m_init_dcb();
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool GetRTS()
        {
            if (m_err_num != 0) m_clear_err();

            return m_rts;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool GetDTR()
        {
            if (m_err_num != 0) m_clear_err();

            return m_dtr;
        }

        public void SetInfraRed([MarshalAs(UnmanagedType.U1)] bool v)
        {
            if (m_err_num != 0) m_clear_err();
        }

        /// <summary>
        /// Unlike the other setters, this one calls m_init_timeouts without testing whether a port
        /// handle is open.
        /// </summary>
        public void SetWriteTimeout(int v)
        {
            if (m_err_num != 0) m_clear_err();

            m_write_timeout = v;
            this.m_init_timeouts();
        }

        /// <summary>
        /// Inserts under the object's lock and sets the event after releasing it; this method does
        /// not clear a pending error.
        /// </summary>
        public void Write(gtDataObject data)
        {
            EnterLock();
            m_write_fifo.Insert(data);
            ExitLock();
            m_owner_write_ev.Set();
        }

        /// <summary>
        /// Callback mode uses only what m_init creates. If m_init throws, done stays false and
        /// CleanupObject runs before the exception leaves.
        /// </summary>
        public gtSerialEx(gtISerialCallback serialCallback)
        {
            var done = false;
            try
            {
                m_init();
                m_bUseCallbacks = true;
                m_serialCallback = serialCallback;

                done = true;
            }
            finally
            {
                if (!done) CleanupObject();
            }
        }

        /// <summary>
        /// Polling mode adds four events bound to this object's handle, with ids 1 to 4, and three
        /// queues. The done flag triggers CleanupObject if any step throws.
        /// </summary>
        public gtSerialEx()
        {
            var done = false;
            try
            {
                m_init();
                m_written_ev = new gtEvent(GetHandle(), 2);
                m_error_ev = new gtEvent(GetHandle(), 3);
                m_owner_read_ev = new gtEvent(GetHandle(), 1);
                m_status_ev = new gtEvent(GetHandle(), 4);
                m_read_fifo = new gtFifoList();
                m_written_fifo = new gtFifoList();
                m_status_fifo = new gtFifoList();

                done = true;
            }
            finally
            {
                if (!done) CleanupObject();
            }
        }

        /// <summary>
        /// In callback mode m_read_fifo is null, so the null-conditional yields a null result.
        /// WrittenResults and StatusCode behave the same way.
        /// </summary>
        public gtDataObject Read()
        {
            this.EnterLock();
            var result = (gtDataObject)this.m_read_fifo?.Get();
            this.ExitLock();
            return result;
        }

        public gtVariant WrittenResults()
        {
            this.EnterLock();
            var result = (gtVariant)this.m_written_fifo?.Get();
            this.ExitLock();
            return result;
        }

        public gtVariant StatusCode()
        {
            EnterLock();
            var result = (gtVariant)this.m_status_fifo?.Get();
            this.ExitLock();
            return result;
        }

        /// <summary>
        /// Adds a reference to the returned event, which is null in callback mode. The other event
        /// getters work the same way.
        /// </summary>
        public gtEvent GetReadEvent()
        {
            var result = m_owner_read_ev;
            if (result != null) result.AddReference();

            return m_owner_read_ev;
        }

        public gtEvent GetWrittenEvent()
        {
            var result = m_written_ev;
            if (result != null) result.AddReference();

            return m_written_ev;
        }

        public gtEvent GetErrorEvent()
        {
            var result = m_error_ev;
            if (result != null) result.AddReference();

            return m_error_ev;
        }

        public gtEvent GetStatusEvent()
        {
            var result = m_status_ev;
            if (result != null) result.AddReference();

            return m_status_ev;
        }

        /// <summary>
        /// In callback mode there is no written queue, so only the flag changes.
        /// </summary>
        public void SetWrittenEnabled([MarshalAs(UnmanagedType.U1)] bool v)
        {
            EnterLock();
            m_written_enabled = v;
            if (!v)
            {
                if(m_written_fifo != null)
                m_written_fifo.Close();
            }
            ExitLock();
        }

        public void SetStatusEnabled([MarshalAs(UnmanagedType.U1)] bool v)
        {
            EnterLock();
            m_status_enabled = v;
            if (!v)
            {
                if (m_status_fifo != null)
                    m_status_fifo.Close();
            }
            ExitLock();
        }

        public void SetReadEnabled([MarshalAs(UnmanagedType.U1)] bool v)
        {
            EnterLock();
            m_read_enabled = v;
            if (!v)
            {
                if (m_read_fifo != null)
                    m_read_fifo.Close();
            }
            ExitLock();
        }

        /// <summary>
        /// Works only while a port handle is open. The chosen local queues are closed under the
        /// lock, and then the native purge runs. In the flags, purge_read gives 4 and purge_write
        /// ORs in 8, so both give 12 and neither gives 0.
        /// </summary>
        public void Purge([MarshalAs(UnmanagedType.U1)] bool purge_read, [MarshalAs(UnmanagedType.U1)] bool purge_write)
        {
            if (m_err_num != 0) m_clear_err();

            if (m_port_handle != 0)
            {
                EnterLock();
                if(purge_read)
                {
                    if (m_read_fifo != null)
                        m_read_fifo.Close();
                }

                if (purge_write)
                {
                    m_write_fifo.Close();
                }

                ExitLock();

                int flags = 0;
                if (purge_read) flags = 4;
                if (purge_write) flags |= 8;

                gtGlobals.PurgeCommXP(m_port_handle, flags);
            }
        }

        /// <summary>
        /// Only stores the mode: no error clearing and no reapply. m_init sets it to 1.
        /// </summary>
        public void SetTimingMode(int mode)
        {
            m_timing_mode = mode;
        }

        public int GetTimingMode()
        {
            return m_timing_mode;
        }

        // public methods
        public override void Callback(gtObject caller, gtObject param)
        {
            // Calls from any object other than this instance's thread are ignored.
            if (m_thread == caller)
                m_worker_thread();
        }

        // private methods
        private void m_init()
        {
            // Defaults are 9600 baud, 8 data bits, and 0 for port, parity, stop bits and
            // handshake. Polling-only events and queues start null.
            m_port_handle = 0;

            m_baud_rate = 9600;
            m_port = 0;
            m_parity = 0;
            m_stop_bits = 0;
            m_byte_size = 8;
            m_handshake = 0;
            m_dsr = false;
            m_cts = false;
            m_ri = false;
            m_dcd = false;
            m_dtr = true;
            m_rts = true;
            m_timing_mode = 1;


            m_thread = new gtThread();

            m_stop_ev = new gtEvent();
            m_owner_write_ev = new gtEvent();

            m_read_fifo = null;
            m_written_fifo = null;
            m_status_fifo = null;

            m_write_fifo = new gtFifoList();

            m_written_ev = null;
            m_error_ev = null;
            m_owner_read_ev = null;
            m_status_ev = null;

            m_written_enabled = true;
            m_read_enabled = true;
            m_status_enabled = true;
                    
            m_write_timeout = 0;
            m_bUseCallbacks = false;
            m_serialCallback = null;
            m_bIsOpened = false;
            m_cs = new gtCriticalSection();

            m_strPrefix = null;
        }

        /// <summary>
        /// Clears the four offset and status fields; hEvent is left as it was.
        /// </summary>
        private unsafe void m_init_overlapped(OVERLAPPED* a)
        {
            a->Internal = 0;
            a->InternalHigh = 0;
            a->Offset = 0;
            a->OffsetHigh = 0;
        }


        /// <summary>
        /// Suppresses the garbage-collector finalization and then runs Finalize directly, so
        /// cleanup runs now and not again later from the collector.
        /// </summary>
        public void Destroy()
        {
            GC.SuppressFinalize(this);
            Finalize();
        }
    }

    /// <summary>
    /// A re-entrant lock for one object's critical section.
    /// </summary>
    internal class gtCriticalSection
    {
        /// <summary>
        /// Monitor is re-entrant: a thread may Lock again while it already holds the lock, and it
        /// must call Unlock as many times as it locked.
        /// </summary>
        private readonly object m_sync = new object();
        public void Lock() { System.Threading.Monitor.Enter(m_sync); }
        public void Unlock() { System.Threading.Monitor.Exit(m_sync); }
    }

    /// <summary>
    /// Fields are in declaration order: four ints and then a pointer-sized event handle.
    /// </summary>
    internal struct OVERLAPPED
    {
        public int Internal;
        public int InternalHigh;
        public int Offset;
        public int OffsetHigh;
        public IntPtr hEvent;
    }
}
