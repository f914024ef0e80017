using System;

internal static partial class Module1
{
    public static void CloseHandleXP(int handle)
    {
    }

    public static void PurgeCommXP(int handle, int flags)
    {
    }
}
