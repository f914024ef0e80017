/*
 * Waits on several events at once. AddEvent and RemoveEvent keep the events in a list, and each
 * wait builds an array of their .NET wait handles, blocks in WaitHandle.WaitAny and maps the
 * signalled slot back to its event. The list is read by 1-based index, while the handle array is
 * 0-based.
 */
using System;
using System.Threading;
namespace GpsToolsNET
{
    class gtEventList : gtObject
    {
        gtLinkedList m_events;
        public gtEventList()
        {
            bool done = false;
            try
            {
                m_events = new gtLinkedList();
                done = true;
            }
            finally
            {
                if (!done) Dispose();
            }
        }
        public override void Close()
        {
            m_events.Close();
        }
        public void AddEvent(gtEvent a)
        {
            m_events.Insert(a, -1, false);
        }
        public void RemoveEvent(gtEvent a)
        {
            if (a == null) return;
            m_events.Remove(a.GetHandle());
        }
        public gtEvent Wait()
        {
            return WaitTimeout(-1);
        }
        public gtEvent WaitTimeout(int timeout)
        {
            gtEvent to_return;
            int i;
            int num = m_events.Count();
            // With no events there is nothing to wait on, so null comes back at once and WaitAny
            // is never handed an empty array.
            if (num == 0) return null;
            int idx;
            WaitHandle[] wait_list = new WaitHandle[num];
            for (i = 1; i <= num; i++)
            {
                to_return = (gtEvent)m_events.GetByIndex(i);
                wait_list[i - 1] = to_return.GetNETObject();
                if (to_return != null && !Environment.HasShutdownStarted && to_return.ReleaseObject() == 0) to_return.Dispose();
            }
            if (timeout == -1)
            {
                idx = WaitHandle.WaitAny(wait_list);
            }
            else
            {
                idx = WaitHandle.WaitAny(wait_list, timeout, false);
            }
            // WaitAny returns a 0-based slot, so slot 1 of three is list entry 2. If the timeout
            // runs out, the result is null.
            to_return = idx == WaitHandle.WaitTimeout ? null : (gtEvent)m_events.GetByIndex(idx + 1);
            return to_return;
        }
    }
}
