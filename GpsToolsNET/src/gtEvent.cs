using System;
using System.Threading;

namespace GpsToolsNET
{
    class gtEvent:gtObject
    {
        private bool m_state;
        private ManualResetEvent m_event;
        private int m_source;
        private int m_type;

        public gtEvent(int source_handle, int type)
        {
           
            bool done = false;
            try
            {
                m_source = 0; m_type = 0;
                m_event = new ManualResetEvent(false);
                m_source = source_handle;
                m_type = type;
                done = true;
            }
            finally
            {
                if (false == done)
                    Destroy();
            }
            
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public gtEvent()
        {
            bool done = false;
            try
            {
                m_source = 0; m_type = 0;
                m_event = new ManualResetEvent(false);
                done = true;
            }
            finally
            {
                if (false == done)
                    Destroy();
            }
        }

        /// <summary>
        /// Set (signal) event if initial state was false. Do nothing if 
        /// event already set. Restart Waiter.
        /// </summary>
        public void Set()
        {
            m_event.Set();
        }

        /// <summary>
        /// 
        /// Set event state to false. Do nothing if state is already false.
        /// </summary>
        public void Reset()
        {
            m_event.Reset();
        }

        /// <summary>
        /// Infinitly wait for the event to be signaled with Set(). 
        /// </summary>
        public void Wait()
        {
            m_event.WaitOne();
        }

        /// <summary>
        /// 
        /// wait untill timeout(milliseconds) specified for event to be signaled
        /// </summary>
        public bool WaitTimeout(int timeout)
        {
            return m_event.WaitOne(timeout,false);
        }

        /// <summary>
        /// 
        /// Set source field value
        /// Put any object handle in the field to identify the event.
        /// </summary>
        /// <param name="handle"></param>
        public void SetSourceHandle(int handle)
        {
            m_source = handle;
        }
       

        /// <summary>
        /// Get objects handle field value. (0 by default)
        /// </summary>
        public int GetSourceHandle()
        {
            return m_source;
        }
        
        /// <summary>
        /// Set event type. Put constants to 
        /// identify events as well.
        /// </summary>
        public void SetType(int type)
        {
            m_type = type;
        }

        /// <summary>
        /// Get event type. (0 by default).
        /// </summary>
        /// <returns>
        /// Event type value.
        /// </returns>
        public int GetType()
        {
            return m_type;
        }


        /// <summary>
        /// Return native event object. Use at your risk.
        /// </summary>
        /// <returns></returns>
        public IntPtr GetNativeHandle()
        {
            return m_event.SafeWaitHandle.DangerousGetHandle();
        }

        /// <summary>
        /// (Internal use only).
        /// From .NET object.
        /// </summary>
        /// <returns></returns>
        public ManualResetEvent GetNETObject()
        {
            return m_event;
        }


        /// <summary>
        /// Init class data. For internal use only. Used in constructors.
        /// </summary>
        private void m_init()
        {
            m_source = 0; m_type = 0;
            m_event = new ManualResetEvent(false);
        }

        /// <summary>
        /// Destructor user method.
        /// </summary>
        public void Destroy()
        {
            System.GC.SuppressFinalize(this);
            Finalize();
        }
    }
}
