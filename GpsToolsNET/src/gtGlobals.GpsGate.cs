using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;

/// <summary>
/// The client side of the GpsGate connection: a TCP client of the GpsGate server at the settings
/// GPSGATE_HOST (default 127.0.0.1) and GPSGATE_PORT (default 20175). A connection handle is bound
/// to an error handle, which keeps the outcome of the last call on the connection.
/// </summary>
internal static partial class gtGlobals
{
    private class GateError
    {
        public int num;
        public string desc;
        public IntPtr str;
    }

    private class Gate
    {
        public GateError err;
        public Socket sock;
        public volatile bool closed;
        public StringBuilder pending = new StringBuilder();
        public byte[] buf = new byte[1024];
        public IntPtr str;
    }

    private static readonly Encoding m_gate_enc = Encoding.GetEncoding(28591);

    public static int Error_Create()
    {
        return m_handle_add(new GateError());
    }

    public static int Simple_Create(int error_handle)
    {
        return m_handle_add(new Gate { err = m_handle_get(error_handle) as GateError ?? new GateError() });
    }

    /// <summary>
    /// Connects to GpsGate; a name "host:port" overrides the settings.
    /// </summary>
    public static void Simple_Open(int handle, string name)
    {
        var g = m_gate_begin(handle);
        if (g == null) return;
        m_gate_close(g);
        string host = m_gate_setting("GPSGATE_HOST", "127.0.0.1"), port = m_gate_setting("GPSGATE_PORT", "20175");
        int i = name == null ? -1 : name.LastIndexOf(':');
        if (i > 0) { host = name.Substring(0, i); port = name.Substring(i + 1); }
        var s = m_gate_connect(host, port, g.err);
        if (s == null) return;
        g.pending.Length = 0;
        g.closed = false;
        g.sock = s;
    }

    public static void Simple_Close(int handle)
    {
        var g = m_gate_begin(handle);
        if (g != null) m_gate_close(g);
    }

    /// <summary>
    /// Starts GpsGate when nothing answers at its address: the command line in the setting
    /// GPSGATE_START is run and its server is waited for up to 10 s. With no command nothing is
    /// started, and the open that follows reports the connection error.
    /// </summary>
    public static void Simple_StartGpsGate(int handle)
    {
        var g = m_gate_begin(handle);
        string cmd = m_gate_setting("GPSGATE_START", ""), host = m_gate_setting("GPSGATE_HOST", "127.0.0.1"), port = m_gate_setting("GPSGATE_PORT", "20175");
        var probe = new GateError();
        if (g == null || cmd.Trim().Length == 0 || m_gate_probe(host, port, probe)) return;
        try
        {
            cmd = cmd.Trim();
            int i = cmd.IndexOf(' ');
            Process.Start(new ProcessStartInfo(i < 0 ? cmd : cmd.Substring(0, i), i < 0 ? "" : cmd.Substring(i + 1)) { UseShellExecute = false });
        }
        catch (Exception e)
        {
            m_gate_err(g.err, 1, "GpsGate could not be started (" + cmd + "): " + e.Message);
            return;
        }
        for (int n = 0; n < 50; n++)
        {
            if (m_gate_probe(host, port, probe)) return;
            System.Threading.Thread.Sleep(200);
        }
        m_gate_err(g.err, probe.num, "GpsGate was started but does not answer: " + probe.desc);
    }

    public static void Simple_Write(int handle, string text)
    {
        var g = m_gate_begin(handle);
        if (g == null || text == null) return;
        try
        {
            if (g.sock == null) throw new InvalidOperationException("not connected");
            g.sock.Send(m_gate_enc.GetBytes(text));
        }
        catch (Exception e) { m_gate_fail(g.err, e, "GpsGate write failed: "); }
    }

    /// <summary>
    /// Returns the next line, ended by CR LF, as a Unicode string that stays valid until the next
    /// read. A timeout of -1 waits until a line arrives or the connection is closed or lost; a
    /// lost connection leaves its error, a close does not.
    /// </summary>
    public static bool Simple_Read(int handle, int timeout, ref IntPtr data)
    {
        var g = m_handle_get(handle) as Gate;
        if (g == null) return false;
        int start = Environment.TickCount;
        while (true)
        {
            string text = g.pending.ToString();
            int i = text.IndexOf('\n');
            if (i >= 0)
            {
                g.pending.Remove(0, i + 1);
                if (g.str != IntPtr.Zero) Marshal.FreeHGlobal(g.str);
                data = g.str = Marshal.StringToHGlobalUni(text.Substring(0, i).TrimEnd('\r') + "\r\n");
                return true;
            }
            var s = g.sock;
            if (g.closed || s == null) return false;
            try
            {
                if (s.Poll(100000, SelectMode.SelectRead))
                {
                    int n = s.Receive(g.buf);
                    if (n == 0) throw new SocketException((int)SocketError.ConnectionReset);
                    g.pending.Append(m_gate_enc.GetString(g.buf, 0, n));
                }
                else if (timeout >= 0 && Environment.TickCount - start >= timeout)
                    return false;
            }
            catch (Exception e)
            {
                if (!g.closed) m_gate_fail(g.err, e, "GpsGate connection lost: ");
                return false;
            }
        }
    }

    public static int Error_ErrNum(int handle)
    {
        var e = m_handle_get(handle) as GateError;
        return e == null ? 0 : e.num;
    }

    public static void Error_ErrDesc(int handle, ref IntPtr desc)
    {
        var e = m_handle_get(handle) as GateError;
        if (e == null) return;
        lock (e)
        {
            if (e.str != IntPtr.Zero) Marshal.FreeHGlobal(e.str);
            desc = e.str = Marshal.StringToHGlobalUni(e.desc ?? "");
        }
    }

    // private helpers

    // Every call but a read starts by clearing the last error of the connection.
    private static Gate m_gate_begin(int handle)
    {
        var g = m_handle_get(handle) as Gate;
        if (g != null) m_gate_err(g.err, 0, "");
        return g;
    }

    private static void m_gate_close(Gate g)
    {
        g.closed = true;
        var s = g.sock;
        g.sock = null;
        if (s != null) s.Close();
    }

    private static string m_gate_setting(string name, string def)
    {
        var v = Environment.GetEnvironmentVariable(name);
        return string.IsNullOrEmpty(v) ? def : v;
    }

    private static Socket m_gate_connect(string host, string port, GateError err)
    {
        var s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        try
        {
            var r = s.BeginConnect(host, int.Parse(port), null, null);
            if (!r.AsyncWaitHandle.WaitOne(5000)) throw new SocketException((int)SocketError.TimedOut);
            s.EndConnect(r);
            return s;
        }
        catch (Exception e)
        {
            s.Close();
            m_gate_fail(err, e, "GpsGate not reachable at " + host + ":" + port + ": ");
            return null;
        }
    }

    private static bool m_gate_probe(string host, string port, GateError err)
    {
        var s = m_gate_connect(host, port, err);
        if (s != null) s.Close();
        return s != null;
    }

    private static void m_gate_fail(GateError err, Exception e, string what)
    {
        var se = e as SocketException;
        m_gate_err(err, se != null && se.ErrorCode != 0 ? se.ErrorCode : 1, what + e.Message);
    }

    private static void m_gate_err(GateError err, int num, string desc)
    {
        lock (err)
        {
            err.desc = desc;
            err.num = num;
        }
    }
}
