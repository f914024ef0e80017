/*
 * Finds the serial port names of the GPS data and control interfaces by asking WMI for logical
 * devices whose captions mention either interface. Initialize runs the detection under a lock.
 * Each returned caption is parsed for a "(COMn)" segment, which fills the matching property, and
 * the scan stops once both properties are set. Failures are logged rather than thrown, so a
 * property stays null when its device is not found.
 */
using System.Management;
using System;
using System.Threading;
using log4net;


namespace Nokia.RallaLia.Gadget.Business
{
    /// <summary>
    /// WMIPersister class is used to detect the control and data serial ports
    /// </summary>
    public class WMIPersister
    {
        /// <summary>
        /// Held for the whole query so concurrent Initialize calls run one scan at a time.
        /// </summary>
        private readonly object detectPortLockObj = new object();
        private const string dataInterfaceCaption = "%GPS Data Interface%";
        private const string controlInterfaceCaption = "%GPS Control Interface%";
        private const string wmiQuery = "select *   from CIM_LogicalDevice  where Caption like '%GPS Control Interface%'     or Caption like '%GPS Data Interface%'";
        private static readonly ILog log = LogManager.GetLogger(typeof(WMIPersister));

        public string DataInterfacePortName{get; private set; }
        public virtual string ControlInterfacePortName {get; private set; }


        public virtual void Initialize()
        {
            DetectPorts();
        }

        private void DetectPorts()
        {
            lock (detectPortLockObj)
            {
                try
                {
                    using (var searcher = new ManagementObjectSearcher(wmiQuery))
                    {         
                        // Limits how long the WMI query may wait to fifteen seconds.
                        searcher.Options.Timeout = new TimeSpan(0, 0, 0, 15);
                        foreach (ManagementObject entry in searcher.Get())
                        {
                            var caption = (string)entry.GetPropertyValue("Caption");
                            SetPortIfDetected(caption);

                            // Stops early once both names are known, because a later matching
                            // device would otherwise overwrite them.
                            if (ArePortsDetected())
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors are swallowed, leaving any names already found in place.
                    log.Error("unable to detect com ports, " + ex.Message);
                }
            }
        }

        internal void SetPortIfDetected(string entry)
        {
            // A caption containing both markers sets both properties from the same parsed name.
            if (entry.Contains("GPS Data Interface"))
            {
                string dataPortName = GetPortName(entry);
                if (!string.IsNullOrEmpty(dataPortName))
                {
                    DataInterfacePortName = dataPortName;
                }
            }

            if (entry.Contains("GPS Control Interface"))
            {
                string controlPortName = GetPortName(entry);
                if (!string.IsNullOrEmpty(controlPortName))
                {
                    ControlInterfacePortName = controlPortName;
                }
            }
        }

        private bool ArePortsDetected()
        {
            // Null rather than empty marks a name as unset, since SetPortIfDetected never stores
            // an empty name.
            return DataInterfacePortName != null && ControlInterfacePortName != null;
        }

        internal static string GetPortName(string caption)
        {
            string portName = null;
            int i = caption.IndexOf("(COM");
            if (i > -1)
            {
                // If no ')' follows "(COM", IndexOf returns -1, the length goes negative,
                // Substring throws, and null is returned.
                try
                {
                    // Takes the characters up to the closing parenthesis, so "(COM3)" gives "COM3"
                    // and "(COM123)" gives "COM123".
                    portName = caption.Substring(i + 1, caption.IndexOf(')', i) - i - 1);
                }
                catch (Exception)
                {
                    log.Warn("unable to parse " + caption + " into a port name");
                }
            }

            return portName;
        }
    }
}
