using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace GpsToolsNET
{
    /// <summary>
    /// Base of the library's objects: a reference count (a new object holds one), the last error
    /// (number and description), a lock, a handle and the destroy path (Close runs once).
    /// </summary>
    internal class gtObject : IDisposable
    {
        public int m_err_num;
        private string m_err_desc = string.Empty;
        private int m_ref_count = 1;
        private int m_handle = gtHandle.CreateNewHandle();
        private int m_destroyed;
        private readonly object m_lock = new object();

        public int AddReference()
        {
            return Interlocked.Increment(ref m_ref_count);
        }

        /// <summary>
        /// Drops one reference and returns how many remain; the caller destroys the object at zero.
        /// </summary>
        public int ReleaseObject()
        {
            return Interlocked.Decrement(ref m_ref_count);
        }

        public virtual void Close()
        {
        }

        public virtual gtString GetString()
        {
            return new gtString(GetType().Name);
        }

        public virtual void Callback(gtObject caller, gtObject param)
        {
        }

        /// <summary>
        /// Runs Close once, however many of the destroy methods are called.
        /// </summary>
        public void Finalize()
        {
            if (Interlocked.Exchange(ref m_destroyed, 1) == 0)
            {
                Close();
            }
        }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
            Finalize();
        }

        public void Delete() { Dispose(); }
        public void Destroy() { Dispose(); }
        public void CleanupObject() { Dispose(); }

        public void EnterLock() { Monitor.Enter(m_lock); }
        public void ExitLock() { Monitor.Exit(m_lock); }

        public int GetHandle() { return m_handle; }
        public void SetHandle(int handle) { m_handle = handle; }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsSame(gtObject other)
        {
            return ReferenceEquals(this, other);
        }

        public int GetErrNum() { return m_err_num; }
        public char[] GetErrDesc() { return m_err_desc.ToCharArray(); }

        public void m_clear_err()
        {
            m_err_num = 0;
            m_err_desc = string.Empty;
        }

        public void m_set_err(int num, string desc)
        {
            m_err_desc = desc ?? string.Empty;
            m_err_num = num;
        }

        public unsafe void m_set_err(int num, sbyte* desc)
        {
            m_set_err(num, desc != null ? new string(desc) : null);
        }

        /// <summary>
        /// Takes over the error of another object and returns its number (0 when it has none).
        /// </summary>
        public int m_copy_err(gtObject other)
        {
            if (other != null && other.m_err_num != 0)
                m_set_err(other.m_err_num, other.m_err_desc);
            return other != null ? other.m_err_num : 0;
        }
    }
}
