using System;
using System.IO;
using System.IO.Ports;
using System.Text.RegularExpressions;

namespace GpsToolsNET
{
    // The serial path over System.IO.Ports: port n is "COM" + n (or the prefix + n). Under Mono a
    // SerialPort opens "COMn" as the file COMn in the working directory, so the ports listed are
    // the COMn files there and the COMn names that SerialPort.GetPortNames reports.

    internal partial class gtSerial
    {
        /// <summary>
        /// The ports found, as a list of port names whose handle is the port number, in port order.
        /// A non-zero iPortMask keeps only the ports whose bit (1 for COM1, 2 for COM2...) is set.
        /// There is no device description here, so bDescription changes nothing.
        /// </summary>
        public static gtLinkedList GetPorts(bool bDescription, int iPortMask, gtString strPrefix, object unused)
        {
            string prefix = strPrefix != null ? strPrefix.TString() : "COM";
            Regex re = new Regex("^" + Regex.Escape(prefix) + "([0-9]+)$");
            bool[] found = new bool[257];
            string[] names;
            try
            {
                names = SerialPort.GetPortNames();
            }
            catch (Exception)
            {
                names = new string[0];
            }
            foreach (string name in names) m_mark_port(re, Path.GetFileName(name), found);
            foreach (string name in Directory.GetFiles(".", prefix + "*")) m_mark_port(re, Path.GetFileName(name), found);

            gtLinkedList list = new gtLinkedList();
            for (int port = 1; port <= 256; port++)
            {
                if (!found[port] || !ValidPort(port)) continue;
                if (iPortMask != 0 && (port > 32 || (iPortMask & (1 << (port - 1))) == 0)) continue;
                gtString s = new gtString(prefix + port);
                s.SetHandle(port);
                list.Insert(s);
                if (!Environment.HasShutdownStarted && s.ReleaseObject() == 0) s.Dispose();
            }
            return list;
        }

        /// <summary>
        /// The listed ports up to max_port that can be opened now.
        /// </summary>
        public static gtLinkedList GetFreePorts(int max_port)
        {
            gtLinkedList ports = GetPorts(false, 0, null, null);
            gtLinkedList list = new gtLinkedList();
            for (int i = 1; i <= ports.Count(); i++)
            {
                gtString s = (gtString)ports.GetByIndex(i);
                string error = null;
                if (s.GetHandle() <= max_port)
                {
                    int handle = gtGlobals.CreateCommXP(s.TString());
                    if (gtGlobals.OpenCommXP(handle, ref error)) list.Insert(s);
                    gtGlobals.CloseHandleXP(handle);
                }
                if (!Environment.HasShutdownStarted && s.ReleaseObject() == 0) s.Dispose();
            }
            if (!Environment.HasShutdownStarted && ports.ReleaseObject() == 0) ports.Dispose();
            return list;
        }

        private static void m_mark_port(Regex re, string name, bool[] found)
        {
            Match m = re.Match(name);
            int port;
            if (m.Success && int.TryParse(m.Groups[1].Value, out port) && port > 0 && port <= 256)
                found[port] = true;
        }
    }

    internal partial class gtSerialEx
    {
        /// <summary>
        /// Opens port (COM + port, or the prefix + port) at baud_rate and starts the worker that
        /// reads it. On failure the error is set and the object stays closed.
        /// </summary>
        public void Open(int port, int baud_rate)
        {
            if (m_err_num != 0) m_clear_err();

            Close();

            m_port = port;
            m_baud_rate = baud_rate;
            string name = (m_strPrefix != null ? m_strPrefix.TString() : "COM") + port;
            string error = null;
            m_cs.Lock();
            m_port_handle = gtGlobals.CreateCommXP(name);
            m_cs.Unlock();
            // The port opens at its own settings: opened at another baud rate first, it could
            // pass bytes sent at that rate.
            if (!m_init_dcb() || !gtGlobals.OpenCommXP(m_port_handle, ref error))
            {
                if (error != null) m_set_err(1, error);
                gtGlobals.CloseHandleXP(m_port_handle);
                m_port_handle = 0;
                return;
            }
            m_init_timeouts();
            // What the device sent before the open belongs to no reader.
            gtGlobals.PurgeCommXP(m_port_handle, 12);

            m_stop_ev.Reset();
            m_bIsOpened = true;
            m_thread.Open(this, null);
        }

        private bool m_init_dcb()
        {
            SerialPort port = gtGlobals.GetCommXP(m_port_handle);
            if (port == null) return false;
            try
            {
                port.BaudRate = m_baud_rate;
                port.DataBits = m_byte_size;
                // Windows DCB numbering: parity 0 none, 1 odd, 2 even, 3 mark, 4 space; stop bits
                // 0 one, 1 one and a half, 2 two.
                port.Parity = (Parity)m_parity;
                port.StopBits = m_stop_bits == 1 ? StopBits.OnePointFive : m_stop_bits == 2 ? StopBits.Two : StopBits.One;
                port.Handshake = (Handshake)m_handshake;
                port.DtrEnable = m_dtr;
                port.RtsEnable = m_rts;
            }
            catch (Exception e)
            {
                m_set_err(1, port.PortName + ": " + e.Message);
                return false;
            }
            return true;
        }

        private void m_init_timeouts()
        {
            SerialPort port = gtGlobals.GetCommXP(m_port_handle);
            if (port == null) return;
            // The worker reads only what has arrived, so only writes can wait; 0 waits forever.
            port.WriteTimeout = m_write_timeout > 0 ? m_write_timeout : SerialPort.InfiniteTimeout;
        }

        /// <summary>
        /// Moves bytes between the port and the queues (or the callback) until the stop event. A
        /// device error signals the error event and ends the transfer. The worker owns the port:
        /// it closes the handle when it is stopped.
        /// </summary>
        private unsafe void m_worker_thread()
        {
            SerialPort port = gtGlobals.GetCommXP(m_port_handle);
            byte[] buf = new byte[1024];
            bool failed = port == null;
            while (!failed && !m_stop_ev.WaitTimeout(0))
            {
                try
                {
                    if (m_owner_write_ev.WaitTimeout(0))
                    {
                        m_owner_write_ev.Reset();
                        m_write_queued(port);
                    }

                    int n = port.BytesToRead;
                    if (n == 0)
                    {
                        m_stop_ev.WaitTimeout(20);
                        continue;
                    }
                    n = port.Read(buf, 0, Math.Min(n, buf.Length));
                    gtDataObject data;
                    fixed (byte* p = buf) data = new gtDataObject(p, n, true);
                    if (m_bUseCallbacks)
                    {
                        m_serialCallback.OnSerialRead(this, data);
                    }
                    else if (m_read_enabled)
                    {
                        EnterLock();
                        m_read_fifo.Insert(data);
                        ExitLock();
                        m_owner_read_ev.Set();
                    }
                    if (!Environment.HasShutdownStarted && data.ReleaseObject() == 0) data.Destroy();
                }
                catch (Exception)
                {
                    // The device is gone (a pulled cable, a closed line).
                    failed = true;
                    if (m_bUseCallbacks) m_serialCallback.OnSerialError(this, null);
                    else m_error_ev.Set();
                }
            }

            m_stop_ev.Wait();
            m_cs.Lock();
            gtGlobals.CloseHandleXP(m_port_handle);
            m_port_handle = 0;
            m_cs.Unlock();
        }

        private unsafe void m_write_queued(SerialPort port)
        {
            while (true)
            {
                EnterLock();
                gtDataObject data = (gtDataObject)m_write_fifo.Get();
                ExitLock();
                if (data == null) break;

                int len = data.GetLen();
                byte[] bytes = new byte[len];
                if (len > 0) System.Runtime.InteropServices.Marshal.Copy((IntPtr)data.GetData(), bytes, 0, len);
                if (!Environment.HasShutdownStarted && data.ReleaseObject() == 0) data.Destroy();
                port.Write(bytes, 0, len);

                if (!m_written_enabled) continue;
                if (m_bUseCallbacks)
                {
                    m_serialCallback.OnSerialWritten(this, len);
                }
                else
                {
                    gtVariant written = new gtVariant(len);
                    EnterLock();
                    m_written_fifo.Insert(written);
                    ExitLock();
                    if (!Environment.HasShutdownStarted && written.ReleaseObject() == 0) written.Dispose();
                    m_written_ev.Set();
                }
            }
        }
    }

    internal partial class gtNmeaSerial
    {
        /// <summary>
        /// The baud rates tried, most usual for a GPS first, when the baud rate is 0.
        /// </summary>
        private static readonly int[] m_gps_baud_rates = { 4800, 9600, 38400, 19200, 57600, 115200, 2400 };

        /// <summary>
        /// Starts reading. A port with a baud rate is opened here, so a failure leaves the error
        /// set; port 0 or baud rate 0 is found by the worker (m_autodetect_serial), and ports -1
        /// and -2 read from GpsGate (m_open_gpsgate).
        /// </summary>
        public void Open()
        {
            if (m_err_num != 0) m_clear_err();

            Close();
            m_nmea_parser = new gtNmeaParser();
            m_nmea_parser.SetChecksumMandatory(m_checksum_mandatory);
            m_stop_ev.Reset();

            if (m_port == -1 || m_port == -2)
            {
                m_open_gpsgate();
                return;
            }
            if (m_port > 0 && m_baud_rate != 0)
            {
                gtSerialEx serial_ex = new gtSerialEx();
                serial_ex.Open(m_port, m_baud_rate);
                if (m_copy_err(serial_ex) != 0)
                {
                    if (!Environment.HasShutdownStarted && serial_ex.ReleaseObject() == 0) serial_ex.Destroy();
                    return;
                }
                m_serial_ex = serial_ex;
            }
            m_thread.Open(this, null);
        }

        /// <summary>
        /// Tries each port (the set one, or every free port for port 0) at each baud rate (the set
        /// one, or every usual one for 0) until NMEA arrives, and keeps that port open. Returns
        /// false only when the stop event ends the search.
        /// </summary>
        private unsafe bool m_autodetect_serial()
        {
            gtLinkedList ports;
            if (m_port > 0)
            {
                ports = new gtLinkedList();
                gtString s = new gtString("COM" + m_port);
                s.SetHandle(m_port);
                ports.Insert(s);
                if (!Environment.HasShutdownStarted && s.ReleaseObject() == 0) s.Dispose();
            }
            else
            {
                ports = gtSerial.GetFreePorts();
            }
            int[] rates = m_baud_rate != 0 ? new int[] { m_baud_rate } : m_gps_baud_rates;
            bool found = false;

            for (int i = 1; i <= ports.Count() && !found; i++)
            {
                gtObject port = ports.GetByIndex(i);
                int port_no = port.GetHandle();
                if (!Environment.HasShutdownStarted && port.ReleaseObject() == 0) port.Dispose();

                foreach (int rate in rates)
                {
                    if (m_stop_ev.WaitTimeout(0)) break;
                    gtSerialEx serial_ex = new gtSerialEx();
                    serial_ex.Open(port_no, rate);
                    if (serial_ex.IsOpened() && m_wait_nmea(serial_ex))
                    {
                        EnterLock();
                        m_serial_ex = serial_ex;
                        ExitLock();
                        found = true;
                        break;
                    }
                    // A port that does not open is not tried at other baud rates.
                    bool failed = serial_ex.GetErrNum() != 0;
                    if (!Environment.HasShutdownStarted && serial_ex.ReleaseObject() == 0) serial_ex.Destroy();
                    if (failed) break;
                }
            }
            if (!Environment.HasShutdownStarted && ports.ReleaseObject() == 0) ports.Dispose();

            // With nothing found the search starts again after a pause.
            return found || !m_stop_ev.WaitTimeout(1000);
        }

        /// <summary>
        /// Feeds the parser from serial_ex for up to 2.5 seconds; true as soon as it parses a valid
        /// sentence. The sentences after it are read by m_read_sentence.
        /// </summary>
        private unsafe bool m_wait_nmea(gtSerialEx serial_ex)
        {
            gtEvent read_ev = serial_ex.GetReadEvent();
            m_nmea_parser.Reset();
            uint start = gtDateTime.Ticks();
            bool valid = false;
            while (!valid && gtDateTime.Ticks() - start < 2500 && !m_stop_ev.WaitTimeout(0))
            {
                if (!read_ev.WaitTimeout(100)) continue;
                read_ev.Reset();
                gtDataObject data = serial_ex.Read();
                while (data != null)
                {
                    m_nmea_parser.Write((sbyte*)data.GetData(), data.GetLen());
                    if (!Environment.HasShutdownStarted && data.ReleaseObject() == 0) data.Destroy();
                    data = serial_ex.Read();
                }
                valid = m_nmea_parser.Parse();
            }
            if (!Environment.HasShutdownStarted && read_ev.ReleaseObject() == 0) read_ev.Destroy();
            return valid;
        }
    }

    internal partial class gtLicense
    {
        private static string m_key;

        public static void SetKey(string key)
        {
            m_key = key;
        }

        /// <summary>
        /// The licence check of a product. The maker's key format is not part of this code, so no
        /// key passes: the error is set and false returned.
        /// </summary>
        public bool LicenseKey(string product)
        {
            m_set_err(1, "License key not valid");
            return false;
        }
    }
}
