// A small stand-in for outside code that cannot be had here: the Windows Mobile Broadband API
// (MbnApi COM interop). It is written from the caller in the gadget component
// (MobileBroadbandListener) and has only the members it uses. It is not the vendor code.
//
// A connection manager hands out one connection point for IMbnConnectionEvents. Advise keeps the
// sink under a new cookie and Unadvise drops it. Like the real service, all managers share one set
// of subscribers: the static MbnConnectionManagerClass.Raise... calls (for tests and the example)
// deliver an event, on the calling thread, to every sink advised on any manager, in advise order,
// and return how many sinks they reached. The connection passed to the sinks is null.

using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace MbnApi
{
    public interface IMbnConnection
    {
    }

    public interface IMbnConnectionEvents
    {
        void OnConnectComplete(IMbnConnection newConnection, uint requestID, int status);

        void OnDisconnectComplete(IMbnConnection newConnection, uint requestID, int status);

        void OnConnectStateChange(IMbnConnection newConnection);

        void OnVoiceCallStateChange(IMbnConnection newConnection);
    }

    public interface IConnectionPoint
    {
        void Advise(object pUnkSink, out uint pdwCookie);

        void Unadvise(uint dwCookie);
    }

    public interface IConnectionPointContainer
    {
        void FindConnectionPoint(ref Guid riid, out IConnectionPoint ppCP);
    }

    public interface MbnConnectionManager
    {
    }

    public class MbnConnectionManagerClass : MbnConnectionManager, IConnectionPointContainer
    {
        // HRESULTs of the COM connection point protocol.
        private const int CONNECT_E_NOCONNECTION = unchecked((int)0x80040200);
        private const int CONNECT_E_CANNOTCONNECT = unchecked((int)0x80040202);

        private static readonly object sync = new object();
        private static readonly SortedDictionary<uint, Advised> advised = new SortedDictionary<uint, Advised>();
        private static uint lastCookie;
        private static uint lastRequestID;

        private readonly ConnectionEventsPoint connectionEvents = new ConnectionEventsPoint();

        public void FindConnectionPoint(ref Guid riid, out IConnectionPoint ppCP)
        {
            if (riid != typeof(IMbnConnectionEvents).GUID)
            {
                ppCP = null;
                throw new COMException("no connection point for " + riid, CONNECT_E_NOCONNECTION);
            }
            ppCP = connectionEvents;
        }

        /// <summary>The number of sinks advised now, on all managers.</summary>
        public static int AdvisedSinkCount
        {
            get
            {
                lock (sync)
                {
                    return advised.Count;
                }
            }
        }

        public static int RaiseConnectComplete(int hr)
        {
            uint requestID = NextRequestID();
            return Raise(sink => sink.OnConnectComplete(null, requestID, hr));
        }

        public static int RaiseDisconnectComplete(int hr)
        {
            uint requestID = NextRequestID();
            return Raise(sink => sink.OnDisconnectComplete(null, requestID, hr));
        }

        public static int RaiseConnectStateChange()
        {
            return Raise(sink => sink.OnConnectStateChange(null));
        }

        public static int RaiseVoiceCallStateChange()
        {
            return Raise(sink => sink.OnVoiceCallStateChange(null));
        }

        private static uint NextRequestID()
        {
            lock (sync)
            {
                return ++lastRequestID;
            }
        }

        /// <summary>
        /// Calls every sink advised when the call starts, so a sink may unadvise from its callback.
        /// An exception from a sink ends the delivery and reaches the caller.
        /// </summary>
        private static int Raise(Action<IMbnConnectionEvents> deliver)
        {
            var sinks = new List<IMbnConnectionEvents>();
            lock (sync)
            {
                foreach (Advised entry in advised.Values)
                {
                    sinks.Add(entry.Sink);
                }
            }
            foreach (IMbnConnectionEvents sink in sinks)
            {
                deliver(sink);
            }
            return sinks.Count;
        }

        private sealed class Advised
        {
            public readonly ConnectionEventsPoint Point;
            public readonly IMbnConnectionEvents Sink;

            public Advised(ConnectionEventsPoint point, IMbnConnectionEvents sink)
            {
                Point = point;
                Sink = sink;
            }
        }

        private sealed class ConnectionEventsPoint : IConnectionPoint
        {
            public void Advise(object pUnkSink, out uint pdwCookie)
            {
                var sink = pUnkSink as IMbnConnectionEvents;
                if (sink == null)
                {
                    throw new COMException("the sink does not implement IMbnConnectionEvents", CONNECT_E_CANNOTCONNECT);
                }
                lock (sync)
                {
                    pdwCookie = ++lastCookie;
                    advised.Add(pdwCookie, new Advised(this, sink));
                }
            }

            public void Unadvise(uint dwCookie)
            {
                lock (sync)
                {
                    Advised entry;
                    if (!advised.TryGetValue(dwCookie, out entry) || entry.Point != this)
                    {
                        throw new COMException("no connection for cookie " + dwCookie, CONNECT_E_NOCONNECTION);
                    }
                    advised.Remove(dwCookie);
                }
            }
        }
    }
}
