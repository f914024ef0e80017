using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

/// <summary>
/// Global helpers of the library: the handle counter and the unmanaged allocator.
/// </summary>
internal static partial class gtGlobals
{
    public static int last_handle;

    public static unsafe void* @new(uint size)
    {
        return (void*)Marshal.AllocHGlobal((int)Math.Max(size, 1u));
    }

    public static unsafe void delete(void* p)
    {
        if (p != null) Marshal.FreeHGlobal((IntPtr)p);
    }

    private static readonly Dictionary<int, object> m_handles = new Dictionary<int, object>();

    /// <summary>
    /// The handle table of the serial and GpsGate calls: a new handle for o, from last_handle.
    /// </summary>
    private static int m_handle_add(object o)
    {
        int h = System.Threading.Interlocked.Increment(ref last_handle);
        lock (m_handles) m_handles[h] = o;
        return h;
    }

    private static object m_handle_get(int handle)
    {
        object o;
        lock (m_handles) m_handles.TryGetValue(handle, out o);
        return o;
    }

    private static void m_handle_remove(int handle)
    {
        lock (m_handles) m_handles.Remove(handle);
    }
}
