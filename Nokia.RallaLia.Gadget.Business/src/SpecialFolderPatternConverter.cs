/*
 * A log4net pattern converter that writes the path of the Environment.SpecialFolder named by its
 * option, matched ignoring case; an unknown name makes Enum.Parse throw.
 */
using System;
using System.IO;
using log4net.Util;

namespace Nokia.RallaLia.Gadget.Business
{
    public class SpecialFolderPatternConverter : PatternConverter
    {
        override protected void Convert(TextWriter writer, object state)
        {
            var specialFolder = (Environment.SpecialFolder) Enum.Parse(typeof(Environment.SpecialFolder), Option, true);
            writer.Write(Environment.GetFolderPath(specialFolder));
        }
    }
}
