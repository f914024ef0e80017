using System;
using System.Collections.Generic;
using System.IO.Ports;

/// <summary>
/// The serial calls of the library over System.IO.Ports: a port handle is a key into a table of
/// open SerialPort objects, and 0 is no port.
/// </summary>
internal static partial class Module1
{
    private static readonly Dictionary<int, SerialPort> m_ports = new Dictionary<int, SerialPort>();

    /// <summary>
    /// A handle for the port by name ("COM7"), not yet open, so that it opens with its settings.
    /// </summary>
    public static int CreateCommXP(string name)
    {
        int handle = System.Threading.Interlocked.Increment(ref gp);
        lock (m_ports) m_ports[handle] = new SerialPort(name);
        return handle;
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
        SerialPort port;
        lock (m_ports) m_ports.TryGetValue(handle, out port);
        return port;
    }

    public static void CloseHandleXP(int handle)
    {
        SerialPort port = GetCommXP(handle);
        lock (m_ports) m_ports.Remove(handle);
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
