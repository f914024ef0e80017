using System;
using System.Windows.Forms;

namespace GpsToolsNET
{
    /// <summary>
    /// The public face of gtEngine: reads NMEA from a GPS on ComPort and hands out fixes, polled
    /// (NoEvents, GetGpsFix...), as events, or through GetEventData in event fetch mode. Events run
    /// on the thread of Parent, or on the reading thread with MultiThreading; with neither they are
    /// dropped.
    /// </summary>
    public partial class NmeaParser : IDisposable
    {
        private gtEngine m_pEngine;
        private Control m_parent;
        private bool m_checksum_mandatory = true;

        public event OnGpsFix OnGpsFix;
        public event OnMovement OnMovement;
        public event OnQuality OnQuality;
        public event OnSatellites OnSatellites;
        public event OnComStatus OnComStatus;
        public event RMC RMC;
        public event GGA GGA;
        public event GLL GLL;
        public event Generic Generic;

        public unsafe NmeaParser()
        {
            m_pEngine = new gtEngine();
            m_pEngine.CallbackGpsFix = (p, a) => { OnGpsFix h = OnGpsFix; if (h != null) h(new GpsFix(m_ref(a))); };
            m_pEngine.CallbackMovement = (p, a) => { OnMovement h = OnMovement; if (h != null) h(new Movement(m_ref(a))); };
            m_pEngine.CallbackQuality = (p, a) => { OnQuality h = OnQuality; if (h != null) h(new Quality(m_ref(a))); };
            m_pEngine.CallbackSatellites = (p, a) => { OnSatellites h = OnSatellites; if (h != null) h(new Satellites(m_ref(a))); };
            m_pEngine.CallbackComStatus = (p, a) => { OnComStatus h = OnComStatus; if (h != null) h(new ComStatus(m_ref(a))); };
            m_pEngine.CallbackRMC = (p, a) => { RMC h = RMC; if (h != null) h(new NmeaRMC(new gtNmeaRMC(a, m_pEngine.GetGpsDatum()))); };
            m_pEngine.CallbackGGA = (p, a) => { GGA h = GGA; if (h != null) h(new NmeaGGA(new gtNmeaGGA(a, m_pEngine.GetGpsDatum()))); };
            m_pEngine.CallbackGLL = (p, a) => { GLL h = GLL; if (h != null) h(new NmeaGLL(new gtNmeaGLL(a, m_pEngine.GetGpsDatum()))); };
            m_pEngine.CallbackGeneric = (p, a) => { Generic h = Generic; if (h != null) h(new NmeaSentence(m_ref(a))); };
        }

        /// <summary>
        /// The form whose thread runs the events.
        /// </summary>
        public Control Parent
        {
            get { return m_parent; }
            set
            {
                m_parent = value;
                gtFormSync fs = m_pEngine.GetFormSync();
                fs.SetSyncControl(value);
                if (!Environment.HasShutdownStarted && fs.ReleaseObject() == 0) fs.Dispose();
            }
        }

        public Datum GpsDatum
        {
            get { return (Datum)m_pEngine.GetGpsDatum(); }
            set { m_pEngine.SetGpsDatum((short)value); }
        }

        /// <summary>
        /// 0 tries the usual GPS baud rates until NMEA arrives.
        /// </summary>
        public int BaudRate
        {
            get { return m_pEngine.GetBaudRate(); }
            set { m_pEngine.SetBaudRate(value); }
        }

        /// <summary>
        /// n is COMn; 0 tries every free port; -1 and -2 read from GpsGate.
        /// </summary>
        public short ComPort
        {
            get { return m_pEngine.GetComPort(); }
            set { m_pEngine.SetComPort(value); }
        }

        /// <summary>
        /// Polled mode: no events; GetGpsFix, GetMovement, GetQuality and GetSatellites read.
        /// </summary>
        public bool NoEvents
        {
            get { return m_pEngine.GetNoEvents(); }
            set { m_pEngine.SetNoEvents(value); }
        }

        public bool PortEnabled
        {
            get { return m_pEngine.GetPortEnabled(); }
            set
            {
                m_pEngine.SetPortEnabled(value);
                m_check_err();
            }
        }

        public bool ChecksumMandatory
        {
            get { return m_checksum_mandatory; }
            set
            {
                m_pEngine.SetChecksumMandatory(value);
                m_check_err();
                m_checksum_mandatory = value;
            }
        }

        /// <summary>
        /// Events run on the reading thread instead of Parent's.
        /// </summary>
        public bool MultiThreading
        {
            get { return m_pEngine.GetMultiThreading(); }
            set { m_pEngine.SetMultiThreading(value); }
        }

        /// <summary>
        /// Only the Generic event (and OnComStatus) is raised.
        /// </summary>
        public bool AllEventsGeneric
        {
            get { return m_pEngine.GetAllEventsGeneric(); }
            set
            {
                m_pEngine.SetAllEventsGeneric(value);
                m_check_err();
            }
        }

        // The least time in milliseconds, by the receiver's UTC, between two events of a kind; 0
        // raises every one, a negative value none.
        public int GpsFixInterval { get { return m_pEngine.GetInterval(5); } set { m_pEngine.SetInterval(5, value); } }
        public int SatellitesInterval { get { return m_pEngine.GetInterval(6); } set { m_pEngine.SetInterval(6, value); } }
        public int MovementInterval { get { return m_pEngine.GetInterval(7); } set { m_pEngine.SetInterval(7, value); } }
        public int QualityInterval { get { return m_pEngine.GetInterval(8); } set { m_pEngine.SetInterval(8, value); } }

        /// <summary>
        /// The fix of at least fixType (2 for 2D, 3 for 3D) that came since the last call, or the
        /// next one within timeout milliseconds; null if none comes. Needs NoEvents.
        /// </summary>
        public GpsFix GetGpsFix(int timeout, int fixType)
        {
            gtGpsFix fix = m_pEngine.GetGpsFix(timeout, (short)fixType);
            m_check_err();
            return fix != null ? new GpsFix(fix) : null;
        }

        public Movement GetMovement(int timeout)
        {
            gtMovement m = m_pEngine.GetMovement(timeout);
            m_check_err();
            return m != null ? new Movement(m) : null;
        }

        public Quality GetQuality(int timeout)
        {
            gtQuality q = m_pEngine.GetQuality(timeout);
            m_check_err();
            return q != null ? new Quality(q) : null;
        }

        public Satellites GetSatellites(int timeout)
        {
            gtSatellites s = m_pEngine.GetSatellites(timeout);
            m_check_err();
            return s != null ? new Satellites(s) : null;
        }

        public ComStatus GetComStatus()
        {
            gtComStatus status = m_pEngine.GetComStatus();
            m_check_err();
            return new ComStatus(status);
        }

        /// <summary>
        /// In event fetch mode the events are queued for GetEventData instead of raised.
        /// </summary>
        public void SetEventFetchMode(bool v)
        {
            m_pEngine.SetEventFetchMode(v);
            m_check_err();
        }

        /// <summary>
        /// Waits for the next queued event and returns its data: eventType 1 an NmeaSentence, 5 a
        /// GpsFix, 6 Satellites, 7 Movement, 8 Quality, 9 a ComStatus. Null (eventType 0) once the
        /// parser is disposed, or outside event fetch mode.
        /// </summary>
        public unsafe object GetEventData(out int eventType)
        {
            int type = 0;
            gtObject data = m_pEngine.GetEventFetchMode() ? m_pEngine.GetEventData(&type) : null;
            eventType = type;
            switch (type)
            {
                case 1: return new NmeaSentence((gtNmeaSentence)data);
                case 5: return new GpsFix((gtGpsFix)data);
                case 6: return new Satellites((gtSatellites)data);
                case 7: return new Movement((gtMovement)data);
                case 8: return new Quality((gtQuality)data);
                case 9: return new ComStatus((gtComStatus)data);
            }
            return null;
        }

        public void Dispose()
        {
            gtEngine engine = m_pEngine;
            m_pEngine = null;
            if (engine != null && !Environment.HasShutdownStarted && engine.ReleaseObject() == 0) engine.Delete();
        }

        /// <summary>
        /// The public object keeps its own reference to what the engine lends an event.
        /// </summary>
        private static T m_ref<T>(T a) where T : gtObject
        {
            a.AddReference();
            return a;
        }

        private void m_check_err()
        {
            if (m_pEngine.GetErrNum() != 0) { throw new Exception(new string(m_pEngine.GetErrDesc())); }
        }
    }
}
