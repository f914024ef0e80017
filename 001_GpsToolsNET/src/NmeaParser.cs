using System;
using System.Windows.Forms;

namespace GpsToolsNET
{
    /// <summary>
    /// The public face of gtEngine: reads NMEA from a GPS and hands out fixes. Filled by the NmeaParser work.
    /// </summary>
    public partial class NmeaParser : IDisposable
    {
        public Control Parent { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public Datum GpsDatum { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public int BaudRate { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public short ComPort { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public bool NoEvents { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public bool PortEnabled { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public GpsFix GetGpsFix(int timeout, int fixType) { throw new NotImplementedException(); }
        public ComStatus GetComStatus() { throw new NotImplementedException(); }
        public void Dispose() { }
    }
}
