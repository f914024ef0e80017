/*
 * Receives Mobile Broadband connection events from the Windows MbnApi COM interfaces and raises
 * them as .NET events. StartListening creates a connection manager, finds its connection point for
 * IMbnConnectionEvents, and advises a ConnectionEventsSink. The sink forwards each callback to the
 * matching Invoke method, which calls the current subscribers. The cookie that Advise returns is
 * kept so that a later StartListening or Dispose can unadvise.
 */
using System;


using MbnApi;

using log4net;

namespace Nokia.RallaLia.Gadget.Business
{
    public class MobileBroadbandListener : IDisposable
    {
        /// <summary>
        /// Receives the status from the COM callback. Only CONNECTION_SUCCEEDED reaches this
        /// handler.
        /// </summary>
        public delegate void ConnectCompleteHandler(int status);
        public delegate void DisconnectCompleteHandler(int status);
        /// <summary>
        /// Takes no arguments, so subscribers must query the connection state themselves.
        /// </summary>
        public delegate void ConnectStateChangeHandler();

        #region fields and constructors

        private static readonly ILog log = LogManager.GetLogger(typeof(MobileBroadbandListener));

        // status returned in the event OnConnectComplete upon successful connection
        public const int CONNECTION_SUCCEEDED = 0;
        /// <summary>
        /// Private backing fields for the public events below. Their accessors add and remove
        /// handlers here.
        /// </summary>
        private event ConnectCompleteHandler OnConnectCompleteDelegate;
        private event DisconnectCompleteHandler OnDisconnectCompleteDelegate;
        private event ConnectStateChangeHandler OnConnectStateChangeDelegate;

        /// <summary>
        /// Issued by Advise and required by Unadvise to end that same subscription.
        /// </summary>
        private uint cookieConnection;
        private IConnectionPoint icpConnection;

        #endregion

        #region accept of many listeners

        /// <summary>
        /// MethodImplOptions.Synchronized locks the instance, so concurrent add and remove calls do
        /// not lose handlers.
        /// </summary>
        public event ConnectCompleteHandler OnConnectComplete
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                OnConnectCompleteDelegate += value;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                OnConnectCompleteDelegate -= value;
            }
        }


        public event DisconnectCompleteHandler OnDisconnectComplete
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                OnDisconnectCompleteDelegate += value;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                OnDisconnectCompleteDelegate -= value;
            }
        }

        public event ConnectStateChangeHandler OnConnectStateChange
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                OnConnectStateChangeDelegate += value;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                OnConnectStateChangeDelegate -= value;
            }
        }

        #endregion

        public virtual void StartListening()
        {
            // Each call makes a new manager and overwrites icpConnection and cookieConnection, so
            // the subscription of an earlier call is ended first. Dispose unadvises the latest.
            if (icpConnection != null)
            {
                icpConnection.Unadvise(cookieConnection);
            }
            // Creating the coclass starts a COM connection manager. The cast to
            // IConnectionPointContainer is a COM interface query.
            MbnApi.MbnConnectionManager manager = new MbnApi.MbnConnectionManagerClass();
            IConnectionPointContainer icpContainer = (IConnectionPointContainer)manager;
            // The GUID of IMbnConnectionEvents selects the connection point that delivers
            // connection callbacks.
            Guid iidConnectionEventsGuid = typeof(IMbnConnectionEvents).GUID;
            icpContainer.FindConnectionPoint(ref iidConnectionEventsGuid, out icpConnection);
            // The sink keeps a reference to this listener so its callbacks can reach the Invoke
            // methods.
            icpConnection.Advise(new ConnectionEventsSink(this), out cookieConnection);

            log.Debug("started listening, " + "cookieConnection=" + cookieConnection);
        }


        /// <param name="status"> </param>
        internal void InvokeConnectComplete(int status)
        {
            // Called by ConnectionEventsSink. With no subscribers the event is dropped. Any status
            // other than CONNECTION_SUCCEEDED is dropped here as well.
            // Each handler field is read once, so a subscriber leaving on another thread cannot null
            // it between the check and the call.
            ConnectCompleteHandler subscribers = OnConnectCompleteDelegate;
            if (subscribers != null)
            {
                // forward the status only in case of successful connection. In case of failure the correct handler is
                // this.OnDisconnectComplete()
                if (status == CONNECTION_SUCCEEDED)
                {
                    subscribers(status);
                }                
            }
        }

        /// <param name="status"> </param>
        internal void InvokeDisconnectComplete(int status)
        {
            // Every status is forwarded here, whether the disconnect succeeded or failed.
            DisconnectCompleteHandler subscribers = OnDisconnectCompleteDelegate;
            if (subscribers != null)
            {
                subscribers(status);
            }
        }

        internal void InvokeConnectStateChange()
        {
            ConnectStateChangeHandler subscribers = OnConnectStateChangeDelegate;
            if (subscribers != null)
            {
                subscribers();
            }
        }

        #region IDisposable members

        public void Dispose()
        {
            log.Debug("calling Dispose");
            this.Dispose(true);
            GC.SuppressFinalize(this);
            log.Debug("end Disposing");
        }

        /// <summary>
        /// There is no disposed flag, so a second call unadvises the same cookie again. Any
        /// exception from Unadvise is logged rather than thrown, so neither Dispose nor the
        /// finalizer fails because of it.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            try
            {
                if (icpConnection != null)
                {
                    icpConnection.Unadvise(cookieConnection);
                }
            }
            catch (Exception e)
            {
                log.Error("unable to dispose, " + e.Message);
            }
        }

        /// <summary>
        /// Runs only if Dispose was not called, because Dispose suppresses finalization.
        /// </summary>
        ~MobileBroadbandListener()
        {
            this.Dispose(false);
        }

        #endregion

        #region nested class

        /// <summary>
        /// Implements the COM event interface for one listener. Each callback logs its arguments
        /// and forwards only what the matching .NET event carries.
        /// </summary>
        private class ConnectionEventsSink : IMbnConnectionEvents
        {
            private readonly MobileBroadbandListener listener;
            private static readonly ILog log = LogManager.GetLogger(typeof(MobileBroadbandListener.ConnectionEventsSink));

            internal ConnectionEventsSink(MobileBroadbandListener listener)
            {
                this.listener = listener;
            }

            public virtual void OnConnectComplete(IMbnConnection newConnection, uint requestID, int status)
            {
                // The connection object and request ID are only logged; only the status is passed
                // on.
                log.Debug("OnConnectComplete called, newConnection=" + newConnection + ", requestID=" + requestID + ", status=" + status);
                listener.InvokeConnectComplete(status);
            }

            public virtual void OnDisconnectComplete(IMbnConnection newConnection, uint requestID, int status)
            {
                log.Debug("OnDisconnectComplete called, " + "newConnection=" + newConnection + ", requestID=" + requestID + ", status=" + status);
                listener.InvokeDisconnectComplete(status);                
            }

            public virtual void OnConnectStateChange(IMbnConnection newConnection)
            {
                log.Debug("OnConnectStateChange called, newConnection=" + newConnection);
                listener.InvokeConnectStateChange();
            }

            /// <summary>
            /// Required by IMbnConnectionEvents. Voice call state changes are not forwarded.
            /// </summary>
            public virtual void OnVoiceCallStateChange(IMbnConnection newConnection)
            {
            }
        }

        #endregion

    }
}
