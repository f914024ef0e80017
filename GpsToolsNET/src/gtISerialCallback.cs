/*
 * Abstract receiver that a gtSerialEx notifies with read data, error objects, written byte counts
 * and status codes; subclasses must implement all four.
 */
namespace GpsToolsNET {
    internal abstract class gtISerialCallback {
        public abstract void OnSerialRead(gtSerialEx source, gtDataObject data);
        public abstract void OnSerialError(gtSerialEx source, gtObject objError);
        public abstract void OnSerialWritten(gtSerialEx source, int iBytesWritten);
        public abstract void OnSerialStatus(gtSerialEx source, int status);
        public gtISerialCallback() {
        }
    }
}
