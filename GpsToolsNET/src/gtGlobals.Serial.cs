using System;
using System.IO.Ports;

/// <summary>
/// The serial calls of the library over System.IO.Ports: a port handle is a key into a table of
/// open SerialPort objects, and 0 is no port.
/// </summary>
internal static partial class gtGlobals
{
    /// <summary>
    /// A handle for the port by name ("COM7"), not yet open, so that it opens with its settings.
    /// </summary>
    public static int CreateCommXP(string name)
    {
        return m_handle_add(new SerialPort(name));
    }

    /// <summary>
    /// Opens the port of a handle; false with the reason in error.
    /// </summary>
    public static bool OpenCommXP(int handle, ref string error)
    {
        SerialPort port = GetCommXP(handle);
        try
        {
            port.Open();
        }
        catch (Exception e)
        {
            error = port.PortName + ": " + e.Message;
            return false;
        }
        return true;
    }

    /// <summary>
    /// The SerialPort of a handle, or null.
    /// </summary>
    public static SerialPort GetCommXP(int handle)
    {
        return m_handle_get(handle) as SerialPort;
    }

    public static void CloseHandleXP(int handle)
    {
        SerialPort port = GetCommXP(handle);
        m_handle_remove(handle);
        if (port != null)
        {
            try { port.Close(); } catch (Exception) { }
        }
    }

    /// <summary>
    /// Flag 4 discards what was received and not read, flag 8 what is queued for sending.
    /// </summary>
    public static void PurgeCommXP(int handle, int flags)
    {
        SerialPort port = GetCommXP(handle);
        if (port == null || !port.IsOpen) return;
        try
        {
            if ((flags & 4) != 0) port.DiscardInBuffer();
            if ((flags & 8) != 0) port.DiscardOutBuffer();
        }
        catch (Exception) { }
    }
}
