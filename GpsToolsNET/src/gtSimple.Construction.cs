using System;

namespace GpsToolsNET
{
    // The construction of gtSimple: its connection and error handles come from gtGlobals, which
    // binds the connection to the error handle that m_check_err reads.
    internal partial class gtSimple
    {
        public gtSimple()
        {
            var done = false;
            try
            {
                m_error_handle = gtGlobals.Error_Create();
                m_simple_handle = gtGlobals.Simple_Create(m_error_handle);
                m_read_list = new gtFifoList();
                m_owner_read_ev = new gtEvent();
                m_error_ev = new gtEvent();
                m_stop_ev = new gtEvent();
                m_thread = new gtThread();
                m_is_opened = false;
                m_multithreading = false;

                done = true;
            }
            finally
            {
                if (!done) CleanupObject();
            }
        }
    }
}
