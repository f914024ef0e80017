using System;
using log4net;

namespace Nokia.RallaLia.Gadget.Business
{
    /// <summary>
    /// Utility class to deal with serial port details
    /// </summary>
    internal class SerialUtil
    {
        static private readonly ILog log = LogManager.GetLogger(typeof(SerialUtil));

        /// <summary>
        /// Parse the port name and return the number
        /// </summary>
        /// <param name="portName">expected format COM0...COM255</param>
        /// <returns>None=0, COM1=1, COM2=2,...</returns>
        public static short ParseComPort(string portName)
        {
            // 0 is the fallback for a null or unparsable name, so callers cannot tell a real COM0
            // from a failure.
            short port = 0;
            try
            {
                if(portName != null)
                port = short.Parse(portName.Substring(3));
            }
            catch (Exception)
            {
                log.Warn("unable to parse port name=" + portName + ". Using COM0.");
            }
            log.Debug("port COM" + port + " parsed");
            return port;
        }
    }
}
