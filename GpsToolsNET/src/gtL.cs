namespace GpsToolsNET
{
    internal class gtL : gtObject
    {
        private int m_l_handle;
        private int m_error_handle;
        public void Destroy()
        {
            // Suppressing first stops the GC from running the finalizer again after this call.
            System.GC.SuppressFinalize(this);
            Finalize();
        }
    }
}
