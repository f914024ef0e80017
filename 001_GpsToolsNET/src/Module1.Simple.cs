using System;

// The client side of the GpsGate connection. Filled by the GpsGate work.
internal static partial class Module1
{
    public static void Simple_Open(int handle, string name) { }
    public static void Simple_Close(int handle) { }
    public static void Simple_StartGpsGate(int handle) { }
    public static void Simple_Write(int handle, string text) { }
    public static bool Simple_Read(int handle, int timeout, ref IntPtr data) { return false; }
    public static int Error_ErrNum(int handle) { return 0; }
    public static void Error_ErrDesc(int handle, ref IntPtr desc) { }
}
