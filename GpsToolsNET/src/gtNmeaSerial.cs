/*
 * Keeps a stream of NMEA sentences flowing from either a gateway connection (gtSimple) or a serial
 * port (gtSerialEx) to the owner. Callback runs m_worker_thread on this object's own thread; each
 * round it calls an autodetection step, or runs m_read_sentence, which feeds incoming bytes into a
 * gtNmeaParser and queues the parsed sentences. ReadSentence hands the queued sentences to the
 * owner, and the connected, read and timeout events tell it when to look. The lock guards the
 * serial object and the queue, which the worker and caller threads both use. Close must set the
 * stop event before it closes the thread and releases the objects.
 */
using System;
using System.Runtime.InteropServices;

namespace GpsToolsNET
{
    internal partial class gtNmeaSerial : gtObject
    {
        /// <summary>
        /// Licence details shared by all instances; GateLicense owns their references.
        /// </summary>
        private static gtString m_gate_email = null;
        private static gtString m_gate_key = null;

        // local variables
        private gtSimple m_simple;
        private gtSerialEx m_serial_ex;

        /// <summary>
        /// Together with m_baud_rate, decides after a timeout or error whether the serial object is
        /// kept (port above 0 and baud rate not 0) or destroyed for a new autodetection.
        /// </summary>
        private int m_port;
        private int m_baud_rate;

        /// <summary>
        /// True from the first parsed sentence until a timeout, an error or the end of a read
        /// session.
        /// </summary>
        private bool m_valid_nmea;
        private gtNmeaParser m_nmea_parser;

        private gtEvent m_timeout_ev;
        private gtEvent m_connected_ev;
        private gtEvent m_read_ev;
        private gtEvent m_stop_ev;

        private gtThread m_thread;

        /// <summary>
        /// Holds parsed sentences between the worker, which inserts, and ReadSentence, which
        /// removes; both sides take the lock.
        /// </summary>
        private gtFifoList m_read_list;

        private bool m_checksum_mandatory;

        // public methods

        public gtNmeaSerial()
        {
            var done = false;
            // If any allocation throws, CleanupObject runs before the exception leaves the
            // constructor.
            try
            {
                m_nmea_parser = null;
                m_simple = null;
                m_serial_ex = null;
                m_port = 0;
                m_baud_rate = 0;
                m_valid_nmea = false;
                m_timeout_ev = new gtEvent();
                m_connected_ev = new gtEvent();
                m_read_ev = new gtEvent();
                m_stop_ev = new gtEvent();
                m_thread = new gtThread();
                m_read_list = new gtFifoList();
                m_checksum_mandatory = true;

                done = true;
            }
            finally
            {
                if (!done) CleanupObject();
            }
        }

        public override void Close()
        {
            if (m_err_num != 0) m_clear_err();

            // The stop event is set first so the worker's wait in m_read_sentence returns and the
            // thread can be closed.
            if (m_thread.IsOpened())
            {
                m_stop_ev.Set();
                m_thread.Close();
            }

            m_connected_ev.Reset();
            m_timeout_ev.Reset();
            m_read_ev.Reset();
            m_read_list.Close();

            // Each held object gives up this instance's reference and is destroyed only when no
            // other holder remains; during process shutdown the release is skipped.
            if (m_nmea_parser != null && !Environment.HasShutdownStarted)
            {
                if (m_nmea_parser.ReleaseObject() == 0)
                {
                    gtNmeaParser nmea_parser = m_nmea_parser;
                    if (nmea_parser != null) nmea_parser.Destroy();
                }
                m_nmea_parser = null;
            }

            if (m_serial_ex != null && !Environment.HasShutdownStarted)
            {
                if (m_serial_ex.ReleaseObject() == 0)
                {
                    var serial_ex = m_serial_ex;
                    if (serial_ex != null) serial_ex.Destroy();
                }

                m_serial_ex = null;
            }

            if (m_simple != null && !Environment.HasShutdownStarted)
            {
                if (m_simple.ReleaseObject() == 0)
                {
                    gtSimple simple = m_simple;
                    if (simple != null) simple.Destroy();
                }
                m_simple = null;
            }

            // Cleared so a later session raises the connected event again.
            m_valid_nmea = false;
        }

        public static void GateLicense(gtString email, gtString key)
        {
            // Each new value gains a reference before the old one is released, so passing the
            // current value again does not free it.
            if (email != null)
                email.AddReference();

            // The old value is released only outside process shutdown; it is overwritten either
            // way.
            if (m_gate_email != null && !Environment.HasShutdownStarted)
            {
                if (m_gate_email.ReleaseObject() == 0)
                {
                    gtString gate_email = m_gate_email;
                    if (gate_email != null) gate_email.Dispose();
                }
                m_gate_email = null;
            }
            m_gate_email = email;

            if (key != null)
                key.AddReference();

            if (m_gate_key != null && !Environment.HasShutdownStarted)
            {
                if (m_gate_key.ReleaseObject() == 0)
                {
                    var gate_key = m_gate_key;
                    if (gate_key != null) gate_key.Dispose();
                }
                m_gate_key = null;
            }
            m_gate_key = key;
        }

        /// <summary>
        /// The live port changes at once, and autodetection uses the stored value later.
        /// </summary>
        public void SetBaudRate(int v)
        {
            if (m_err_num != 0) m_clear_err();

            // Under the lock, as the worker may destroy the serial object on a timeout.
            EnterLock();
            if (m_serial_ex != null)
            {
                if (m_err_num != 0) m_clear_err();
                m_serial_ex.SetBaudRate(v);
            }
            ExitLock();
            // Stored for the next autodetection even when no port is open.
            m_baud_rate = v;
        }

        public void SetPort(int v)
        {
            m_port = v;
        }

        /// <summary>
        /// Stored for parsers created later and passed on to the current one.
        /// </summary>
        public void SetChecksumMandatory([MarshalAs(UnmanagedType.U1)] bool v)
        {
            m_checksum_mandatory = v;
            if (m_nmea_parser != null)
                m_nmea_parser.SetChecksumMandatory(v);
        }

        /// <summary>
        /// Returns 0 when no serial object exists, including in gateway mode.
        /// </summary>
        public int GetBaudRate()
        {
            EnterLock();

            int result;
            if (m_serial_ex != null)
            {
                result = m_serial_ex.GetBaudRate();
            }
            else
            {
                result = 0;
            }

            ExitLock();
            return result;
        }

        public int GetPort()
        {
            int port;
            if (m_simple != null)
            {
                // -1 marks a gateway connection, which has no port number.
                port = -1;

                return port;
            }
            // Returns 0 when neither a gateway nor a serial object exists.
            EnterLock();
            gtSerialEx serial_ex = m_serial_ex;
            int serial_port;
            if (serial_ex != null)
            {
                serial_port = serial_ex.GetPort();
            }
            else
            {
                serial_port = 0;
            }
            port = serial_port;
            ExitLock();

            return port;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsOpened()
        {
            // Reports whether the worker thread runs, not whether a device is connected; ValidNmea
            // tells that.
            return m_thread.IsOpened();
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool ValidNmea()
        {
            return m_valid_nmea;
        }

        /// <summary>
        /// Example: a three-character string gives a three-byte buffer; an empty string skips the
        /// copy and writes zero bytes. The buffer is freed after Write returns.
        /// </summary>
        public unsafe void Write(gtString str)
        {
            sbyte* buffer;
            if (m_err_num != 0) m_clear_err();

            int i;
            int length = str.Len();
            // Native buffer holding one byte per character; each character is cut to its low byte.
            buffer = (sbyte*)gtGlobals.@new((uint)length);
            i = 0;
            if (0 < length)
            {
                do
                {
                    buffer[i] = str.GetChar(i);
                    i = i + 1;
                }
                while (i < length);
            }

            Write(buffer, length);
            if (buffer != null) gtGlobals.delete(buffer);
        }

        public unsafe void Write(sbyte* buf, int len)
        {
            if (m_err_num != 0) m_clear_err();

            EnterLock();
            if (m_serial_ex != null)
            {
                // The serial object queues the data; this method's reference is released
                // afterwards.
                var dataObject = new gtDataObject(buf, len);
                // Only the serial path writes; with the gateway open the data is dropped.
                m_serial_ex.Write(dataObject);
                if (dataObject != null && !Environment.HasShutdownStarted && dataObject.ReleaseObject() == 0)
                    dataObject.Destroy();
            }
            ExitLock();
        }

        public void Flush()
        {
            // Only clears a stored error; no data is flushed.
            if (m_err_num != 0) m_clear_err();
        }

        public gtEvent GetTimeoutEvent()
        {
            // The caller gets its own reference and must release it; the same holds for the
            // connected and read events.
            var result = m_timeout_ev;
            if (result != null) result.AddReference();

            return m_timeout_ev;
        }

        public gtEvent GetConnectedEvent()
        {
            var result = m_connected_ev;
            if (result != null) result.AddReference();

            return m_connected_ev;
        }

        public gtEvent GetReadEvent()
        {
            var result = m_read_ev;
            if (result != null) result.AddReference();

            return m_read_ev;
        }

        public gtNmeaSentence ReadSentence()
        {
            EnterLock();
            // Returns null when no sentence is queued; the caller owns the sentence.
            var result = (gtNmeaSentence)m_read_list.Get();
            ExitLock();
            return result;
        }

        // public methods
        public override void Callback(gtObject caller, gtObject param)
        {
            // Calls from any other object are ignored.
            if (m_thread == caller) 
                m_worker_thread();
        }

        // private methods
        private unsafe int m_read_sentence()
        {
            // Returns 1 when the stop event ends the loop and 2 when an error or an unusable
            // serial setup ends it. A gateway timeout also sets 2 but keeps looping, so a later
            // stop returns 1.
            gtEvent waitResult;
            gtNmeaSentence sentence;

            var event_list = new gtEventList();
            // The worker calls this only when an open gateway or a serial object exists, so one of
            // the two sources is always used.
            gtSerialEx serial_ex = m_serial_ex;
            gtEvent event_err, event_dev;
            gtDataObject data;
            if (serial_ex != null)
            {
                event_dev = serial_ex.GetReadEvent();
                event_err = m_serial_ex.GetErrorEvent();
            }
            else
            {
                event_dev = m_simple.GetReadEvent();
                event_err = m_simple.GetErrorEvent();
            }

            // The order sets wait priority: stop, then data, then error.
            event_list.AddEvent(m_stop_ev);
            event_list.AddEvent(event_dev);
            event_list.AddEvent(event_err);

            int result = 0;
            bool loop = true;
            do
            {
                // Sentences already parsed are queued before waiting, so they are not held for the
                // next wake-up.
                if (m_nmea_parser.Parse())
                {
                    do
                    {
                        // Each sentence goes into the queue under the lock, since ReadSentence may
                        // remove from it at the same time; the worker's own reference is dropped
                        // after the insert.
                        sentence = m_nmea_parser.ReadSentence();

                        EnterLock();
                        m_read_list.Insert(sentence);
                        ExitLock();

                        if (sentence != null && !Environment.HasShutdownStarted && sentence.ReleaseObject() == 0)
                            sentence.Destroy();

                    } while (m_nmea_parser.Parse());

                    // The first valid sentence after a connect or a timeout raises the connected
                    // event once.
                    if (!m_valid_nmea)
                    {
                        m_valid_nmea = true;
                        m_connected_ev.Set();
                    }

                    // Set once per batch of sentences, not once per sentence.
                    m_read_ev.Set();
                }


                // Waits up to 20000 ms; null means a timeout with no data.
                waitResult = event_list.WaitTimeout(20000);
                // Events are reset by hand because the list wait does not reset them.
                if (waitResult != null) waitResult.Reset();

                // A stop wins over everything else and ends the session with result 1.
                if (m_stop_ev == waitResult)
                {
                    loop = false;
                    result = 1;
                }
                else if (event_dev == waitResult)
                {
                    // Read again each time, as the field may have changed since the events were
                    // taken.
                    serial_ex = m_serial_ex;
                    data = serial_ex != null ? serial_ex.Read() : m_simple.Read();
                    // Drains every queued chunk; one signal can stand for several.
                    while (data != null)
                    {
                        // Bytes only accumulate in the parser here; they become sentences at the
                        // top of the next round.
                        m_nmea_parser.Write((sbyte*)data.GetData(), data.GetLen());

                        if (!Environment.HasShutdownStarted && data.ReleaseObject() == 0)
                            data.Destroy();

                        serial_ex = m_serial_ex;
                        data = serial_ex != null ? serial_ex.Read() : m_simple.Read();
                    }
                }
                else if (event_err == waitResult || waitResult == null)
                {
                    // A timeout alone keeps the serial port open; only an error event closes it.
                    if (waitResult != null)
                    {
                        serial_ex = m_serial_ex;
                        if (serial_ex != null) serial_ex.Close();
                    }

                    // Example: serial on port 3 at 4800 baud times out; the port stays open, the
                    // loop goes on, and only the timeout event is raised. With port 0, the serial
                    // object is destroyed and the loop ends with 2.
                    gtSerialEx serex;
                    gtSimple simple = m_simple;
                    if (simple != null)
                    {
                        // On a gateway timeout the loop goes on; only an error closes the gateway
                        // and ends the loop.
                        if (waitResult != null)
                        {
                            simple.Close();
                            loop = false;
                        }

                        result = 2;
                    }
                    else if (m_port <= 0 || m_baud_rate == 0)
                    {
                        // Under the lock, so SetBaudRate and Write never use a destroyed object.
                        EnterLock();
                        if (m_serial_ex != null && !Environment.HasShutdownStarted)
                        {
                            if (m_serial_ex.ReleaseObject() == 0)
                            {
                                serex = m_serial_ex;
                                if (serex != null) serex.Destroy();
                            }
                            m_serial_ex = null;
                        }
                        ExitLock();

                        loop = false;
                        result = 2;

                    }

                    // A timeout is reported once, on the change from valid to invalid.
                    if (m_valid_nmea)
                    {
                        m_valid_nmea = false;
                        m_timeout_ev.Set();
                    }
                }

                // The event returned by the wait is released each round.
                if (waitResult != null && !Environment.HasShutdownStarted && waitResult.ReleaseObject() == 0)
                    waitResult.Destroy();
            }
            while (loop);

            // The list and the two device events each hold a reference from this call and are
            // released here.
            if (event_list != null && !Environment.HasShutdownStarted && event_list.ReleaseObject() == 0)
                event_list.Destroy();

            if (event_dev != null && !Environment.HasShutdownStarted && event_dev.ReleaseObject() == 0)
                event_dev.Destroy();

            if (event_err != null && !Environment.HasShutdownStarted && event_err.ReleaseObject() == 0)
                event_err.Destroy();

            // Leaves the flag false so the next session raises the connected event again.
            m_valid_nmea = false;
            return result;
        }

        private void m_worker_thread()
        {
            // Every round picks a step from the current state; an autodetection that fails ends
            // the thread, as does a read session ending with a stop.
            while (true)
            {
                gtSimple simple = m_simple;
                if (simple != null && !simple.IsOpened())
                {
                    // A gateway object that exists but is closed is reconnected first.
                    if (!m_autodetect_gpsgate()) break;

                }
                else if (m_serial_ex == null && simple == null)
                {
                    // With neither source present, a serial port is searched for.
                    if (!m_autodetect_serial()) break;
                }
                else
                {
                    // Result 2 loops back, so a destroyed serial object or a closed gateway leads
                    // to autodetection in the next round.
                    if (m_read_sentence() == 1)
                        break;
                    continue;
                }
            }

        }


        public void Destroy()
        {
            // Finalization is suppressed first, so the cleanup runs here once and not again from
            // the garbage collector.
            GC.SuppressFinalize(this);
            Finalize();
        }

    }
}
