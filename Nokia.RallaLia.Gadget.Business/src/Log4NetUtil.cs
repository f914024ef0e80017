using System.IO;
using System.Reflection;
using log4net;
using log4net.Config;

namespace Nokia.RallaLia.Gadget.Business
{
    /// <summary>
    /// Utility class, that initialize the log4net
    /// </summary>
    public class Log4NetUtil
    {
        //For log
        static private readonly ILog log = LogManager.GetLogger(typeof(Log4NetUtil));

        /// <summary>
        /// Practically this is a part of log4net initialization. It is placed here due to:
        /// log4net configuration and appenders are per AppDomain, while version logging
        /// is per assembly. For corect function of log4net XmlConfigurator.Configure
        /// needs to find configuration in the same Assembly.
        /// </summary>
        public static void InitLog4Net()
        {                      
            // The resource name is the assembly name plus ".log4net.xml", so the file must be
            // embedded at the project root of this assembly; a folder or renamed assembly changes
            // the name.
            string containedXmlResource = Assembly.GetExecutingAssembly().GetName().Name + ".log4net.xml";
            using (Stream configStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(containedXmlResource))
            {                            
                // If the resource is missing the stream is null and log4net gets no configuration
                // from it.
                XmlConfigurator.Configure(configStream);
            }                       
        }

        public static void LogAssemblyVersion()
        {
            Assembly assembly = Assembly.GetExecutingAssembly();            
            // FullName carries the assembly version and public key token, so one line records the
            // version.
            log.Info("File Version:" + assembly.FullName);

            AssemblyName[] referencedAssemblies = assembly.GetReferencedAssemblies();
            foreach (AssemblyName referencedAssembly in referencedAssemblies)
            {
                log.Info("Reference :" + referencedAssembly.FullName);
            }
        }
    }
}
