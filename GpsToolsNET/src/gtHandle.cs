namespace GpsToolsNET
{
    internal class gtHandle
    {
        static public int CreateNewHandle()
        {
            // Handles come from a shared counter with an atomic increment, so concurrent objects
            // never get the same value. The first handle is the counter's start value plus one.
            return gtInterlocked.Increment(ref gtGlobals.last_handle);
        }
    }

    internal class gtInterlocked
    {
        static public int Increment(ref int v)
        {
            return System.Threading.Interlocked.Increment(ref v);
        }
        static public int Decrement(ref int v)
        {
            return System.Threading.Interlocked.Decrement(ref v);
        }

    }
}
