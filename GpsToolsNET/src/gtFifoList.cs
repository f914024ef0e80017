/*
 * First-in first-out queue built on one gtLinkedList: Insert adds items, Get takes and removes the
 * first, Peek reads without removing, and Last takes and removes the tail.
 */
using System;
using System.Runtime.InteropServices;

namespace GpsToolsNET {
    internal class gtFifoList: gtObject {
        private gtLinkedList m_listLinked;
        public gtFifoList() {
            bool done = false;
            try {
                m_listLinked = new gtLinkedList();
                done = true;
            }
            finally {
                if (!done) {
                    Destroy();
                }
            }
        }
        public override void Close() {
            m_listLinked.Close();
        }
        public void CloseItems() {
            m_listLinked.CloseItems();
        }
        public void Insert(gtObject @object) {
            m_listLinked.Insert(@object, -1, false);
        }
        /// <summary>
        /// The index is shifted by one before the lookup, so Peek(0) asks the list for element 1.
        /// </summary>
        public gtObject Peek(int index) {
            return m_listLinked.GetByIndex(index + 1);
        }
        public gtObject Peek() {
            return m_listLinked.First();
        }
        public gtObject Get() {
            // The lock spans both reading the first item and removing it by handle, so two locked
            // callers cannot take the same item.
            m_listLinked.Lock();
            gtObject result = m_listLinked.First();
            if (result != null) {
                m_listLinked.Remove(result.GetHandle());
            }
            m_listLinked.Unlock();
            return result;
        }
        public gtObject Last() {
            m_listLinked.Lock();
            // Unlike Peek, this removes the tail item as well as returning it.
            gtObject result = m_listLinked.Last();
            m_listLinked.RemoveLast();
            m_listLinked.Unlock();
            return result;
        }
        public int Count() {
            return m_listLinked.Count();
        }
        public int GetLength() {
            return m_listLinked.Count();
        }
        public void SetThreadSafe([MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool v) {
            m_listLinked.SetThreadSafe(v);
        }
        public void Destroy() {
            System.GC.SuppressFinalize(this);
            Finalize();
        }
    }
}
