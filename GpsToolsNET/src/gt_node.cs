/*
 * A doubly linked list node that carries a gtObject payload and an integer priority. A new node
 * starts unlinked, and Destroy finalizes it at once.
 */
using System;

namespace GpsToolsNET
{
    internal class gt_node : gtObject
    {
        public gt_node next;
        public gt_node prev;
        public gtObject @object;
        public int priority;
        
        //====================================================================================

        public gt_node()
        {
            next = null;
            prev = null;
        }
                       
        public void Destroy()
        {
            System.GC.SuppressFinalize(this);
            Finalize();
        }
    }
}
