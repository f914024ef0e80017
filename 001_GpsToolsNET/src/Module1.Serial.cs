using System;

internal static partial class Module1
{
    public static void CloseHandleXP(int handle)
    {
    }

    public static void PurgeCommXP(int handle, int flags)
    {
    }

    public static void Simple_Open(int handle, string name) { }
    public static void Simple_Close(int handle) { }
    public static void Simple_StartGpsGate(int handle) { }
    public static void Simple_Write(int handle, string text) { }
    public static bool Simple_Read(int handle, int timeout, ref IntPtr data) { return false; }
    public static int Error_ErrNum(int handle) { return 0; }
    public static void Error_ErrDesc(int handle, ref IntPtr desc) { }
}
