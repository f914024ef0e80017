// A small stand-in for outside code that cannot be had here: the SerialNET serial library (from
// SerialTools). It is written from the caller in the gadget component (SerialNETSerialPort) and has
// only the members it uses. It is not the vendor code.
//
// Port hands the work to System.IO.Ports.SerialPort, on the port "COM" + ComPort (under Mono on
// Linux that is the file of that name in the working directory, e.g. a link to a pty). While the
// port is enabled a background thread reads it: the text received goes to the OnRead handlers,
// or, when there are none, into a buffer that Read takes from. ComPort, BaudRate and Timeout take
// effect at the next enabling. License keeps the key it is given and checks nothing.

using System;
using System.Diagnostics;
using System.IO.Ports;
using System.Text;
using System.Threading;

namespace SerialNET
{
    public delegate void OnRead(string data);

    public class License
    {
        public string LicenseKey { get; set; }
    }

    public class Port : IDisposable
    {
        /// <summary>How long the reader thread waits for data before it checks for closing.</summary>
        private const int ReadPollMilliseconds = 100;

        private readonly object stateLock = new object();
        private readonly object bufferLock = new object();
        private readonly StringBuilder received = new StringBuilder();
        private volatile SerialPort serial;
        private Thread reader;

        public Port()
        {
            BaudRate = 9600;
        }

        public event OnRead OnRead;

        public short ComPort { get; set; }

        public int BaudRate { get; set; }

        /// <summary>Write timeout in milliseconds; 0 or less waits without limit.</summary>
        public int Timeout { get; set; }

        public bool Enabled
        {
            get { return serial != null; }
            set
            {
                if (value)
                {
                    Open();
                }
                else
                {
                    Close();
                }
            }
        }

        /// <summary>
        /// Returns the buffered text: all of it when count is 0 or less, else at most count
        /// characters. It waits up to timeoutMs (no limit when negative) for any text, or for count
        /// characters, and returns what there is then, possibly "".
        /// </summary>
        public string Read(int count, int timeoutMs)
        {
            if (!Enabled)
            {
                throw new InvalidOperationException("port COM" + ComPort + " is not enabled");
            }
            DateTime deadline = timeoutMs < 0 ? DateTime.MaxValue : DateTime.UtcNow.AddMilliseconds(timeoutMs);
            lock (bufferLock)
            {
                while (received.Length == 0 || (count > 0 && received.Length < count))
                {
                    TimeSpan left = deadline - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero)
                    {
                        break;
                    }
                    Monitor.Wait(bufferLock, left.TotalMilliseconds > int.MaxValue ? int.MaxValue : (int)left.TotalMilliseconds + 1);
                }
                int take = count > 0 ? Math.Min(count, received.Length) : received.Length;
                string text = received.ToString(0, take);
                received.Remove(0, take);
                return text;
            }
        }

        public void Write(string data)
        {
            SerialPort port = serial;
            if (port == null)
            {
                throw new InvalidOperationException("port COM" + ComPort + " is not enabled");
            }
            port.Write(data);
        }

        public void Dispose()
        {
            Close();
        }

        private void Open()
        {
            lock (stateLock)
            {
                if (serial != null)
                {
                    return;
                }
                var port = new SerialPort("COM" + ComPort);
                if (BaudRate > 0)
                {
                    port.BaudRate = BaudRate;
                }
                if (Timeout > 0)
                {
                    port.WriteTimeout = Timeout;
                }
                port.ReadTimeout = ReadPollMilliseconds;
                port.Open();

                serial = port;
                reader = new Thread(ReadLoop);
                reader.IsBackground = true;
                reader.Name = "SerialNET COM" + ComPort;
                reader.Start(port);
            }
        }

        private void Close()
        {
            SerialPort port;
            Thread thread;
            lock (stateLock)
            {
                if (serial == null)
                {
                    return;
                }
                port = serial;
                thread = reader;
                serial = null;
                reader = null;
            }
            // The reader sees that its port is no longer current within one read poll. An OnRead
            // handler that disables the port runs on the reader thread itself, which is not joined.
            if (thread != Thread.CurrentThread)
            {
                thread.Join();
            }
            port.Close();
            lock (bufferLock)
            {
                received.Clear();
            }
        }

        private void ReadLoop(object state)
        {
            var port = (SerialPort)state;
            Decoder decoder = port.Encoding.GetDecoder();
            var bytes = new byte[256];
            var chars = new char[port.Encoding.GetMaxCharCount(bytes.Length)];
            while (serial == port)
            {
                int length;
                try
                {
                    length = port.Read(bytes, 0, bytes.Length);
                }
                catch (TimeoutException)
                {
                    continue;
                }
                catch (Exception e)
                {
                    Trace.WriteLine("SerialNET: reading COM" + ComPort + " ended, " + e.Message);
                    break;
                }
                int count = decoder.GetChars(bytes, 0, length, chars, 0);
                if (count > 0)
                {
                    Deliver(new string(chars, 0, count));
                }
            }
        }

        private void Deliver(string text)
        {
            OnRead handlers = OnRead;
            if (handlers == null)
            {
                lock (bufferLock)
                {
                    received.Append(text);
                    Monitor.PulseAll(bufferLock);
                }
                return;
            }
            try
            {
                handlers(text);
            }
            catch (Exception e)
            {
                // A failing handler must not end the reader thread.
                Trace.WriteLine("SerialNET: OnRead handler failed, " + e);
            }
        }
    }
}
