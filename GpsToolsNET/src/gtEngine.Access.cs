using System;
namespace GpsToolsNET
{
/*********************************************************/
/* class gtEngine: the settings NmeaParser reaches and   */
/* the polled reads of the last fix, movement, quality   */
/* and satellites                                        */
/*********************************************************/

internal partial class gtEngine
{
public void SetNoEvents (bool v) { m_no_events = v; }
public bool GetNoEvents () { return (m_no_events); }
public void SetComPort (short v) { m_com_port = v; }
public short GetComPort () { return (m_com_port); }
public void SetBaudRate (int v) { m_baud_rate = v; }
public int GetBaudRate () { return (m_baud_rate); }
public void SetGpsDatum (short v) { m_datum_inx = v; }
public bool GetPortEnabled () { return (m_port_enabled != 0); }
public bool GetMultiThreading () { return (m_multi_enabled); }
public bool GetAllEventsGeneric () { return (m_all_events_generic); }
public bool GetEventFetchMode () { return (m_ef_mode); }

/************************************************/
/* gtEngine::SetInterval / GetInterval           */
/* kind 5 fix, 6 satellites, 7 movement,         */
/* 8 quality (the event types); milliseconds,    */
/* 0 every time, negative never                  */
/************************************************/

public void SetInterval (int kind, int v)
{
switch (kind) {
case 5: m_gpsfix_interval = v; break;
case 6: m_satellites_interval = v; break;
case 7: m_movement_interval = v; break;
case 8: m_quality_interval = v; break;
}
} /* gtEngine::SetInterval */

public int GetInterval (int kind)
{
switch (kind) {
case 5: return (m_gpsfix_interval);
case 6: return (m_satellites_interval);
case 7: return (m_movement_interval);
default: return (m_quality_interval);
}
} /* gtEngine::GetInterval */

/************************************************/
/* gtEngine::GetGpsFix                           */
/* Polled mode: the fix of at least fix_type not */
/* yet handed out, or the next one within        */
/* timeout ms; null if none comes. The caller    */
/* owns the result.                              */
/************************************************/

public gtGpsFix GetGpsFix (int timeout, short fix_type)
{
EnterLock ();
m_expected_fix_type = fix_type;
if (m_gps_fix_event == null) {
	m_gps_fix_event = new gtEvent ();
}
ExitLock ();
return ((gtGpsFix) m_wait_last (5, timeout));
} /* gtEngine::GetGpsFix */

public gtMovement GetMovement (int timeout)
{
EnterLock ();
if (m_movement_event == null) {
	m_movement_event = new gtEvent ();
}
ExitLock ();
return ((gtMovement) m_wait_last (7, timeout));
} /* gtEngine::GetMovement */

public gtQuality GetQuality (int timeout)
{
EnterLock ();
if (m_quality_event == null) {
	m_quality_event = new gtEvent ();
}
ExitLock ();
return ((gtQuality) m_wait_last (8, timeout));
} /* gtEngine::GetQuality */

public gtSatellites GetSatellites (int timeout)
{
EnterLock ();
if (m_satellites_event == null) {
	m_satellites_event = new gtEvent ();
}
ExitLock ();
return ((gtSatellites) m_wait_last (6, timeout));
} /* gtEngine::GetSatellites */

/************************************************/
/* gtEngine::m_wait_last                         */
/************************************************/

private gtObject m_wait_last (int kind, int timeout)
{
if (m_err_num != 0) {
	m_clear_err ();
}

gtEvent ev = kind == 5 ? m_gps_fix_event : kind == 6 ? m_satellites_event :
    kind == 7 ? m_movement_event : m_quality_event;
// The event is reset under the lock before the buffer is read: an object stored after this read
// sets it again.
EnterLock ();
ev.Reset ();
gtObject obj = m_take_last (kind);
ExitLock ();

if ((obj == null) && ev.WaitTimeout (timeout)) {
	EnterLock ();
	obj = m_take_last (kind);
	ExitLock ();
}
return (obj);
} /* gtEngine::m_wait_last */

/************************************************/
/* gtEngine::m_take_last                         */
/* Takes the buffered object with its reference, */
/* so a later call waits for a newer one. A fix  */
/* below the expected type is dropped.           */
/************************************************/

private gtObject m_take_last (int kind)
{
gtObject obj;
switch (kind) {
case 5:
	obj = m_last_gpsfix;
	m_last_gpsfix = null;
	if ((obj != null) && (m_expected_fix_type > ((gtGpsFix) obj).GetFixType ())) {
		if (obj.ReleaseObject () == 0) {
			obj.Delete ();
		}
		obj = null;
	}
	break;
case 6: obj = m_last_satellites; m_last_satellites = null; break;
case 7: obj = m_last_movement; m_last_movement = null; break;
default: obj = m_last_quality; m_last_quality = null; break;
}
return (obj);
} /* gtEngine::m_take_last */
} /* gtEngine */
} /* GpsToolsNET */
