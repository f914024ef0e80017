/*
 * Queues callbacks from any thread and runs them on the thread that owns a Windows Forms control.
 * Post stores a callback, a caller and a parameter as a three-entry list in m_sync_list under the
 * lock, then asks the control through BeginInvoke to run m_main_thread. Each such run takes the
 * oldest entry and calls it, so entries run in the order they were posted. SetSyncControl must be
 * called before any Post has effect, and Close drops entries still waiting. Open and IsOpened only
 * track a flag.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
namespace GpsToolsNET
{
    class gtFormSync : gtObject
    {
        gtLinkedList m_sync_list;
        gtObject m_dummy_caller;
        gtObject m_dummy_param;
        bool m_is_opened;
        Control m_sync_control;
        public gtFormSync()
        {
            bool done = false;
            try
            {
                m_sync_list = new gtLinkedList();
                m_dummy_caller = new gtObject();
                m_dummy_param = new gtObject();
                m_sync_control = null;
                m_is_opened = false;
                done = true;
            }
            finally
            {
                if (!done) Dispose();
            }
        }
        public override void Close()
        {
            if (m_err_num != 0) m_clear_err();
            EnterLock();
            m_sync_list.Close();
            ExitLock();
            m_is_opened = false;
        }
        public void Open()
        {
            m_is_opened = true;
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsOpened()
        {
            return m_is_opened;
        }
        public void Post(gtObject callback, gtObject caller, gtObject param)
        {
            // Without a caller or a sync control, the post is ignored.
            if (caller == null || m_sync_control == null) return;
            EnterLock();
            gtLinkedList event_params = new gtLinkedList();
            event_params.Insert(callback, -1, false);
            event_params.Insert(caller, -1, false);
            gtObject run_param;
            // A null param is replaced by m_dummy_param so the entry always has three slots.
            // m_main_thread turns the dummy back into null before the callback sees it.
            if (param != null)
            {
                run_param = param;
            }
            else
            {
                run_param = m_dummy_param;
            }
            event_params.Insert(run_param, -1, false);
            m_sync_list.Insert(event_params, -1, false);
            // BeginInvoke is called while the lock is held. The entry is already in the list, so
            // the handler finds it even if it runs straight away. A control without a window
            // handle (not yet shown, or disposed) cannot run it: the entry is dropped, like a post
            // with no sync control, and the lock is still released below.
            try
            {
                m_sync_control.BeginInvoke(new EventHandler(m_main_thread));
            }
            catch (InvalidOperationException)
            {
                m_sync_list.Remove(event_params.GetHandle());
            }
            // Drops this method's own reference to the triple. The entry in m_sync_list is what
            // the handler reads later.
            if (event_params != null && !Environment.HasShutdownStarted && event_params.ReleaseObject() == 0) event_params.Dispose();
            ExitLock();
        }
        public void SetSyncControl(Control sync_control)
        {
            m_sync_control = sync_control;
        }
        void m_main_thread(object sender, EventArgs ea)
        {
            EnterLock();
            // Only the oldest entry is taken. Each BeginInvoke from Post leads to one run here, so
            // one post matches one entry. If Close emptied the list first, nothing runs.
            gtLinkedList f_list = m_sync_list != null ? (gtLinkedList)m_sync_list.First() : null;
            if (f_list != null)
            {
                gtObject callback = f_list.GetByIndex(1);
                gtObject caller = f_list.GetByIndex(2);
                gtObject param = f_list.GetByIndex(3);
                m_sync_list.Remove(f_list.GetHandle());
                if (!Environment.HasShutdownStarted && f_list.ReleaseObject() == 0) f_list.Dispose();
                // The lock is released before the callback runs, so the callback never executes
                // while holding it.
                ExitLock();
                // The dummies are released and set to null here, so the callback receives null and
                // the releases after it skip them.
                if (m_dummy_caller == caller && caller != null && !Environment.HasShutdownStarted)
                {
                    if (caller.ReleaseObject() == 0) caller.Dispose();
                    caller = null;
                }
                if (m_dummy_param == param && param != null && !Environment.HasShutdownStarted)
                {
                    if (param.ReleaseObject() == 0) param.Dispose();
                    param = null;
                }
                if (callback != null)
                {
                    callback.Callback(caller, param);
                    if (!Environment.HasShutdownStarted && callback.ReleaseObject() == 0) callback.Dispose();
                }
                if (caller != null && !Environment.HasShutdownStarted && caller.ReleaseObject() == 0) caller.Dispose();
                if (param != null && !Environment.HasShutdownStarted && param.ReleaseObject() == 0) param.Dispose();
            }
            else
            {
                ExitLock();
            }
        }
    }
}
