using System;
using System.Runtime.InteropServices;

/// <summary>
/// Global helpers of the library: the handle counter and the unmanaged allocator.
/// </summary>
internal static partial class Module1
{
    public static int gp;

    public static unsafe void* @new(uint size)
    {
        return (void*)Marshal.AllocHGlobal((int)Math.Max(size, 1u));
    }

    public static unsafe void delete(void* p)
    {
        if (p != null) Marshal.FreeHGlobal((IntPtr)p);
    }
}
