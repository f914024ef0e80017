using System;
using System.IO.Ports;

using log4net;
using SerialNET;

namespace Nokia.RallaLia.Gadget.Business
{
    /// <summary>
    /// this class extends ISerialPort interface by using the library SerialNET.dll
    /// from SerialTools. It aims to make available utility and methods about serial ports
    /// </summary>
    public class SerialNETSerialPort : ISerialPort, IDisposable
    {
        // logger utility
        private static readonly ILog log = LogManager.GetLogger(typeof(SerialNETSerialPort));

        /// <summary>
        /// This is null until Initialize runs. Open, IsOpen, ReadLine and ReadExisting use it
        /// without a check, so Initialize must be called first.
        /// </summary>
        private Port port;
        /// <summary>
        /// Numeric form of portName. SerialNET addresses ports by number, while this class works
        /// with names.
        /// </summary>
        private short portNumber;
        private String portName;
        private bool disposed = false;

        #region many listeners patter

        private SerialDataReceivedEventHandler handler;

        public event SerialDataReceivedEventHandler DataReceived
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                handler += value;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                handler -= value;
            }
        }

        #endregion

        /// <summary>
        /// default constructor. property portName
        /// SerialNET.cs has its own way to manipulate serial name in numerical format but this
        /// class has been design to use serial name  (aka: COM1, COM2..)
        /// </summary>
        public SerialNETSerialPort()
        {
            // setting the license
            License license = new License();
            // The License object is not kept. Setting its key is the only step.
            license.LicenseKey = Properties.Settings.Default.serialToolLicense;
        }

        public void Initialize(String serialPortName)
        {
            log.Debug("initializing port " + serialPortName);
            // Releases any previous port and its OnRead hook before the new one is built. If
            // disposed is already true, this only logs a warning.
            this.Dispose(true);

            this.portName = serialPortName;
            this.portNumber = SerialUtil.ParseComPort(serialPortName);
            this.port = createSerialNETPort();
            // Every SerialNET read is routed through FireDataReceived to the DataReceived
            // subscribers.
            this.port.OnRead += new OnRead(FireDataReceived);
            // Cleared after the new port exists, so a later Dispose releases this port.
            disposed = false;
        }

        /// <param name="data"> </param>
        internal void FireDataReceived(String data)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("data received from port " + portName + ": " + data);
            }

            // Read once, so a subscriber leaving on another thread cannot null it before the call.
            SerialDataReceivedEventHandler subscribers = handler;
            if (subscribers != null)
            {
                // Null reads are never forwarded to subscribers.
                if (data != null)
                {
                    subscribers(data);
                }

            }

        }

        /// <summary>
        /// this method generate an instance of serialNET.Port class
        /// </summary>
        internal virtual SerialNET.Port createSerialNETPort()
        {
            SerialNET.Port port = new SerialNET.Port();
            port.ComPort = this.portNumber;
            // The baud rate is fixed at 9600. A receiver running at another rate needs a change
            // here.
            port.BaudRate = 9600;
            port.Timeout = 5000;
            return port;
        }

        public String PortName
        {
            get
            {
                return this.portName;
            }
        }

        /// <summary>
        /// this method opens and sets the port for reading
        /// </summary>
        public void Open()
        {
            log.Debug("opening serial port " + this.portName);
            port.Enabled = true;

        }//Method Open

        public bool IsOpen()
        {
            return this.port.Enabled;
        }


        /// <summary>
        /// this method closes the port and releases any resource linked to it
        /// </summary>
        public void Close()
        {
            try
            {
                log.Debug("closing serial port " + this.portName);
                this.port.Enabled = false;
            }
            catch (Exception ex)
            {
                log.Warn("unable to close serial port, " + ex.Message);
            }
        }


        /// <summary>
        /// this method reads the port with a 5secs timeout
        /// </summary>
        public String ReadLine()
        {
            // ReadLine and ReadExisting make the identical Read call, so they behave the same.
            return this.port.Read(0, 5000);
        }

        /// <summary>
        /// this method reads the port with a 5secs timeout
        /// </summary>
        /// <returns> the data read </returns>
        public String ReadExisting()
        {
            return this.port.Read(0, 5000);
        }


        /// <summary>
        /// writes a string to the serial port
        /// </summary>
        /// <param name="sentence"> </param>
        public void Write(String sentence)
        {
            log.Debug("writing:" + sentence);
            try
            {
                port.Write(sentence);
            }
            catch (Exception ex)
            {
                log.Warn("unable to write " + sentence + ", " + ex.Message);
                // The caller learns that nothing was sent.
                throw;
            }

        }

        /// <summary>
        /// this method writes a string to the port, adding an ending LF.
        /// It is used by the NMEA protocol
        /// </summary>
        public void WriteLine(String sentence)
        {
            // NMEA sentences end in a bare LF here. AT commands below end in CR LF.
            this.Write(sentence + "\n");
        }

        public void WriteATCommand(String command)
        {
            this.Write(command + "\r\n");
        }
        
        #region IDisposable methods

        public void Dispose() 
        {
            // Finalization is suppressed before the cleanup runs, so the finalizer stays
            // suppressed even if Dispose(true) throws.
            GC.SuppressFinalize(this);
            this.Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            // A second Dispose only logs a warning.
            if (disposed)
            {
                log.Warn("this istance is already disposed");
                return;
            }

            if (port != null)
            {
                try
                {
                    // A new delegate for the same method and instance compares equal, so this
                    // removes the handler added in Initialize.
                    port.OnRead -= new OnRead(FireDataReceived);
                }
                catch (Exception e)
                {
                    log.Debug("unable to remove event handler, " + e.Message);
                }

                try
                {
                    // The port is closed before it is disposed. Close logs its own errors and does
                    // not throw.
                    if (this.IsOpen())
                    {
                        this.Close();
                    }
                    log.Warn("disposing port " + this.portName);
                    port.Dispose();
                }
                catch (Exception e)
                {
                    log.Warn("unable to dispose port " + this.portName + ", " + e.Message);
                }
            }
            // Set even when port disposal failed, so the cleanup is never retried.
            disposed = true;
        }
        
        ~SerialNETSerialPort()
        {
            this.Dispose(false);
        }
        
        #endregion
    }
}
