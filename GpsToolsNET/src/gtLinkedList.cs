using System;
using System.Threading;

namespace GpsToolsNET
{
    /// <summary>
    /// Doubly linked list of gtObject. Indexes start at 1. The list holds one reference to each
    /// item; the getters hand out an extra reference that the caller releases. Close empties it.
    /// </summary>
    internal class gtLinkedList : gtObject
    {
        private gt_node m_head;
        private gt_node m_tail;
        private int m_count;
        private bool m_thread_safe = true;
        private readonly object m_sync = new object();

        /// <summary>
        /// The chain is detached under the lock, but items are released only after Unlock. A
        /// Dispose triggered by a release therefore runs without m_sync held. The detached nodes
        /// are not changed, so walking next stays valid.
        /// </summary>
        public override void Close()
        {
            Lock();
            gt_node n = m_head;
            m_head = m_tail = null;
            m_count = 0;
            Unlock();
            for (; n != null; n = n.next)
                m_release(n.@object);
        }

        /// <summary>
        /// Closes every item, then empties the list.
        /// </summary>
        public void CloseItems()
        {
            // Items are closed while the list is locked. Close then drops the list's own
            // references.
            Lock();
            for (gt_node n = m_head; n != null; n = n.next)
                if (n.@object != null) n.@object.Close();
            Unlock();
            Close();
        }

        public void Insert(gtObject @object)
        {
            Insert(@object, -1, false);
        }

        /// <summary>
        /// Inserts before the item at index (1-based); -1 or an index past the end appends.
        /// </summary>
        public void Insert(gtObject @object, int index, bool unused)
        {
            // A null item is ignored and not counted.
            if (@object == null) return;
            // This reference belongs to the list. It is released by Remove, RemoveLast or Close.
            @object.AddReference();
            gt_node node = new gt_node();
            node.@object = @object;
            Lock();
            // Any index below 1, including the -1 from Insert(object), appends. So does an index
            // past the end, where m_node returns null.
            gt_node at = index < 1 ? null : m_node(index);
            if (at == null)
            {
                node.prev = m_tail;
                if (m_tail != null) m_tail.next = node; else m_head = node;
                m_tail = node;
            }
            else
            {
                node.next = at;
                node.prev = at.prev;
                if (at.prev != null) at.prev.next = node; else m_head = node;
                at.prev = node;
            }
            m_count++;
            Unlock();
        }

        public gtObject GetByIndex(int index)
        {
            Lock();
            gt_node n = m_node(index);
            gtObject o = m_take(n);
            Unlock();
            return o;
        }

        public gtObject GetByHandle(int handle)
        {
            Lock();
            gt_node n = m_find(handle);
            gtObject o = m_take(n);
            Unlock();
            return o;
        }

        public gtObject First() { return GetByIndex(1); }

        public gtObject Last()
        {
            Lock();
            gtObject o = m_take(m_tail);
            Unlock();
            return o;
        }

        public void Remove(int handle)
        {
            Lock();
            gt_node n = m_find(handle);
            if (n != null) m_unlink(n);
            Unlock();
            if (n != null) m_release(n.@object);
        }

        public void RemoveLast()
        {
            Lock();
            gt_node n = m_tail;
            if (n != null) m_unlink(n);
            Unlock();
            if (n != null) m_release(n.@object);
        }

        public int Count()
        {
            // Read without the lock, so it can be stale while another thread inserts or removes.
            return m_count;
        }

        public void Lock()
        {
            if (m_thread_safe) Monitor.Enter(m_sync);
        }

        public void Unlock()
        {
            // The IsEntered check keeps an Unlock without a matching Lock from throwing
            // SynchronizationLockException.
            if (m_thread_safe && Monitor.IsEntered(m_sync)) Monitor.Exit(m_sync);
        }

        public void SetThreadSafe(bool v)
        {
            // With false, Lock and Unlock do nothing and the caller must serialise access.
            m_thread_safe = v;
        }

        /// <summary>
        /// Index 1 is the head. Returns null for an index below 1 or past the end.
        /// </summary>
        private gt_node m_node(int index)
        {
            gt_node n = m_head;
            for (int i = 1; n != null && i < index; i++) n = n.next;
            return index < 1 ? null : n;
        }

        private gt_node m_find(int handle)
        {
            gt_node n = m_head;
            while (n != null && (n.@object == null || n.@object.GetHandle() != handle)) n = n.next;
            return n;
        }

        private static gtObject m_take(gt_node n)
        {
            // The added reference is the caller's to release.
            if (n == null || n.@object == null) return null;
            n.@object.AddReference();
            return n.@object;
        }

        private void m_unlink(gt_node n)
        {
            if (n.prev != null) n.prev.next = n.next; else m_head = n.next;
            if (n.next != null) n.next.prev = n.prev; else m_tail = n.prev;
            m_count--;
        }

        private static void m_release(gtObject o)
        {
            // After runtime shutdown starts, nothing is released and cleanup is left to
            // finalizers. Otherwise Dispose runs only when the last reference goes.
            if (o != null && !Environment.HasShutdownStarted && o.ReleaseObject() == 0) o.Dispose();
        }
    }
}
