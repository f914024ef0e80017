/*
 * Reads NMEA sentences from a serial source on a worker thread and turns them into raw sentence
 * callbacks, derived fix, movement, satellite and quality objects, and com-status reports.
 * SetPortEnabled and Close drive the worker (m_serial_func, reached through Callback) with open,
 * close and end events, and SetPortEnabled blocks on a confirm event until the worker has acted.
 * Each sentence or status is wrapped in a gtMessage. That message either goes straight to
 * m_data_dispatch on the worker thread (no-events or multi-threading mode) or is posted through
 * gtFormSync, whose callback runs m_data_dispatch later. Handlers throttle by GPS UTC and then
 * call a callback, queue into the event-fetch FIFO, or in no-events mode keep the latest object
 * under the lock. Shared objects are reference counted: each holder calls ReleaseObject and
 * deletes at zero, skipping this while the runtime is shutting down.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
namespace GpsToolsNET
{
/*********************************************************/
/* class gtEngine                                        */
/*********************************************************/

internal partial class gtEngine : gtObject
{
public fpGeneric CallbackGeneric = null;	/* Called for every message */
public fpGGA CallbackGGA = null;		/* NULL if not enabled */
public fpGLL CallbackGLL = null;		/* NULL if not enabled */
public fpRMC CallbackRMC = null;		/* NULL if not enabled */

public fpGpsFix CallbackGpsFix = null;		/* NULL if not enabled */
public fpMovement CallbackMovement = null;	/* NULL if not enabled */
public fpSatellites CallbackSatellites = null;	/* NULL if not enabled */
public fpQuality CallbackQuality = null;	/* NULL if not enabled */
public fpComStatus CallbackComStatus = null;	/* NULL if not enabled */
public unsafe void *Parent = null;	/* COM parent of this engine */

/* Event fetch mode variables */
private bool		m_ef_mode = false; /* In event fetch mode? */
private gtFifoList	m_ef_msg_list = null; /* Message list for event fetch mode */
private gtEvent		m_ef_stop_ev = null;  /* Stop event fetch mode */
private gtEvent		m_ef_new_ev = null;  /* New event arrived */
private gtEventList	m_ef_event_list = null;  /* Event list for event fetch mode */

/// <summary>
/// Serial NMEA source; supplies the connected, read and timeout events the worker waits on and the
/// sentences it reads.
/// </summary>
private gtNmeaSerial	m_nmea_serial;
private gtNmeaParser	m_nmea_parser;
/// <summary>
/// Cached once a license check succeeds; a failed check is retried on the next call.
/// </summary>
private bool		m_license_valid = false;
/// <summary>
/// When true, m_data_dispatch skips the per-command handlers and only the generic sentence path
/// runs.
/// </summary>
private bool		m_all_events_generic = false;
/// <summary>
/// Datum index handed to every gtGpsFix built from a sentence.
/// </summary>
private short		m_datum_inx = (short)Datum.WGS_84;
/// <summary>
/// 1 while the port is enabled, 0 otherwise; only SetPortEnabled changes it, after the worker
/// confirms.
/// </summary>
private short		m_port_enabled = 0;
/// <summary>
/// Port 0 means the port is not opened by SetPortEnabled; ports -1 and -2 are opened even when the
/// baud rate is 0.
/// </summary>
private short		m_com_port = 0;
private int		m_baud_rate = 4800;
/// <summary>
/// In no-events mode with a fix wait event, fixes with a lower fix type are not stored.
/// </summary>
private short		m_expected_fix_type = 0;
/// <summary>
/// Switches handlers from callbacks and event fetch to keeping the latest object of each kind under
/// the lock.
/// </summary>
private bool		m_no_events = false;
private gtThread	m_serial_thread = null;
/// <summary>
/// Set by Close to make the worker leave both of its wait loops and return.
/// </summary>
private gtEvent		m_end_serial_ev = null;
private gtEvent		m_open_serial_ev = null;
private gtEvent		m_close_serial_ev = null;
/// <summary>
/// Set by the worker after it has acted on an open or close request; SetPortEnabled waits on it.
/// </summary>
private gtEvent		m_confirm_serial_ev = null;
private bool		m_multi_enabled = false;
private gtFormSync	m_form_sync = null;
/// <summary>
/// Accumulates GSV and GSA sentences until Build reports a complete set, then is released and
/// rebuilt from scratch.
/// </summary>
private gtSatellites	m_build_satellites = null;
/// <summary>
/// Latest complete objects kept in no-events mode; each holds its own reference and is replaced
/// under the lock.
/// </summary>
private gtSatellites	m_last_satellites = null;
private gtGpsFix	m_last_gpsfix = null;
private gtMovement	m_last_movement = null;
private gtQuality	m_last_quality = null;
private gtComStatus	m_com_status = null;
/// <summary>
/// When not null, set after a new latest object of that kind is stored in no-events mode.
/// </summary>
private gtEvent		m_gps_fix_event = null;
private gtEvent		m_movement_event = null;
private gtEvent		m_satellites_event = null;
private gtEvent		m_quality_event = null;
/// <summary>
/// Position of the last GGA fix, passed into each new gtGpsFix.
/// </summary>
private gtPosition	m_last_position = null;
/// <summary>
/// UTC of the most recent fix; serves as the clock for all interval throttling.
/// </summary>
private gtDateTime	m_last_utc = null;
/// <summary>
/// Tick count of the last valid fix; 0 means no valid fix is being tracked for the timeout check.
/// </summary>
private uint		m_last_fix_ticks = 0;
/// <summary>
/// Event intervals in milliseconds: negative disables the event outside no-events mode, zero
/// delivers every event, and positive values are divided by 1000 to get the minimum whole seconds
/// between events.
/// </summary>
private int		m_gpsfix_interval = 0;
private int		m_movement_interval = 0;
private int		m_quality_interval = 0;
private int		m_satellites_interval = 0;
/// <summary>
/// UTC at which each kind of event was last delivered, compared against m_last_utc for throttling.
/// </summary>
private gtDateTime	m_last_gpsfix_utc = null;
private gtDateTime	m_last_movement_utc = null;
private gtDateTime	m_last_quality_utc = null;
private gtDateTime	m_last_satellite_utc = null;

/************************************************/
/* gtEngine Constructor                          */
/************************************************/

public unsafe gtEngine ()
{
// The flag stays false if any step throws, so the finally block tears down whatever was already
// built.
bool success = false;
try {
	Parent = null;
	m_nmea_parser = new gtNmeaParser ();
	m_nmea_serial = new gtNmeaSerial ();
	m_port_enabled = 0;
	m_license_valid = false;
	m_all_events_generic = false;
	m_datum_inx = (short)Datum.WGS_84;
	m_no_events = false;
	m_com_port = 0;
	m_baud_rate = 4800;
	m_last_gpsfix = null;
	m_last_movement = null;
	m_last_quality = null;
	m_last_satellites = null;
	m_com_status = new gtComStatus ();
	m_last_fix_ticks = 0;
	m_last_utc = null;
	m_last_position = null;
	m_build_satellites = null;
	m_end_serial_ev = new gtEvent ();
	m_close_serial_ev = new gtEvent ();
	m_open_serial_ev = new gtEvent ();
	m_confirm_serial_ev = new gtEvent ();
	m_multi_enabled = false;

	// The form sync is opened here so posted messages can reach m_data_dispatch through Callback.
	m_form_sync = new gtFormSync ();
	m_form_sync.Open ();

	m_gps_fix_event = null;
	m_movement_event = null;
	m_satellites_event = null;
	m_quality_event = null;

	CallbackGeneric = null;
	CallbackGGA = null;
	CallbackGLL = null;
	CallbackRMC = null;
	CallbackGpsFix = null;
	CallbackMovement = null;
	CallbackSatellites = null;
	CallbackQuality = null;
	CallbackComStatus = null;

	m_ef_mode = false;
	m_ef_msg_list = null;
	m_ef_stop_ev = null;
	m_ef_new_ev = null;
	m_ef_event_list = null;

	m_gpsfix_interval = 0;
	m_movement_interval = 0;
	m_satellites_interval = 0;
	m_quality_interval = 0;
	m_last_gpsfix_utc = null;
	m_last_movement_utc = null;
	m_last_satellite_utc = null;
	m_last_quality_utc = null;

	// The worker is opened last, with this engine as its target; its callback runs m_serial_func.
	m_serial_thread = new gtThread ();
	m_serial_thread.Open (this, null);
	success = true;

} finally {
	if (!success) {
		Delete ();
	}
} /* try .. finally */
} /* gtEngine::gtEngine */

/************************************************/
/* gtEngine::Close                               */
/************************************************/

public override void Close ()
{
// The port is disabled first so the worker closes the serial source and confirms before it is told
// to end.
SetPortEnabled (false);

if (m_serial_thread.IsOpened ()) {
	m_end_serial_ev.Set ();
	m_serial_thread.Close ();
}

// Wakes any GetEventData call blocked in its wait so it returns with no event.
gtEvent ev = m_ef_stop_ev;
if (ev != null) {
	ev.Set ();
}

m_form_sync.Close ();

} /* gtEngine::Close */

/************************************************/
/* gtEngine::SetAllEventsGeneric                 */
/************************************************/

public void SetAllEventsGeneric (bool v)
{
if (m_err_num != 0) {
	m_clear_err ();
}

m_all_events_generic = v;
} /* gtEngine::SetAllEventsGeneric */

/************************************************/
/* gtEngine::SetPortEnabled                      */
/************************************************/

public void SetPortEnabled (bool v)
{
if (m_err_num != 0) {
	m_clear_err ();
}

// A failed license check leaves the copied error set and the port state unchanged.
if (!m_check_license ())
	return ;

// Enabling or disabling again is a no-op, because m_port_enabled is checked before signalling the
// worker.
if (v) {
	if (m_port_enabled == 0) {
		m_nmea_serial.SetPort (m_com_port);
		m_nmea_serial.SetBaudRate (m_baud_rate);

		short port = m_com_port;

		// The port is opened here on the caller's thread so open errors can be copied back.
		// Example: port 3 at 4800 opens now. Port 0 or baud 0 skips this, and the worker then
		// calls Open itself on the open request.
		if (((port != 0) && (m_baud_rate != 0)) ||
		    (port == -1) ||
		    (port == -2) ) {
			m_nmea_serial.Open ();

			// On an open error the worker is never signalled and m_port_enabled stays 0.
			if (m_copy_err (m_nmea_serial) != 0) {
				goto L0;
			}
		}

		// Handshake: the worker sets the confirm event after it has the port open. Resetting it
		// here lets the next request block again.
		m_open_serial_ev.Set ();
		m_confirm_serial_ev.Wait ();
		m_confirm_serial_ev.Reset ();
		m_port_enabled = 1;
	}
} else {  /* if (v) */
	if (m_port_enabled != 0) {
		// The worker confirms only after it has released buffered objects and closed the serial
		// source.
		m_close_serial_ev.Set ();
		m_confirm_serial_ev.Wait ();
		m_confirm_serial_ev.Reset ();
		m_port_enabled = 0;
	}
}

L0:
return ;
} /* gtEngine::SetPortEnabled */

/************************************************/
/* gtEngine::SetMultiThreading                   */
/************************************************/

public void SetMultiThreading (bool v)
{
// True makes m_thread_dispatch run handlers directly on the worker thread instead of posting
// through the form sync.
m_multi_enabled = v;
} /* gtEngine::SetMultiThreading */

/************************************************/
/* gtEngine::SetChecksumMandatory                */
/************************************************/

public void SetChecksumMandatory (bool v)
{
if (m_err_num != 0) {
	m_clear_err ();
}

// Applied to both the parser and the serial reader so both treat checksums the same way.
m_nmea_parser.SetChecksumMandatory (v);
m_nmea_serial.SetChecksumMandatory (v);
} /* gtEngine::SetChecksumMandatory */

/************************************************/
/* gtEngine::GetGpsDatum                         */
/************************************************/

public short GetGpsDatum ()
{
if (m_err_num != 0) {
	m_clear_err ();
}

return (m_datum_inx);
} /* gtEngine::GetGpsDatum */

/************************************************/
/* gtEngine::GetComStatus                        */
/************************************************/

public gtComStatus GetComStatus ()
{
if (m_err_num != 0) {
	m_clear_err ();
}

EnterLock ();
// The status is copied under the lock because the worker thread changes m_com_status.
gtComStatus status = new gtComStatus (m_com_status);
ExitLock ();

return (status);
} /* gtEngine::GetComStatus */

/************************************************/
/* gtEngine::GetFormSync                         */
/************************************************/

public gtFormSync GetFormSync ()
{
// Adds a reference for the caller, who is expected to release it.
gtFormSync fs = m_form_sync;
if (fs != null) {
	fs.AddReference ();
}
return (m_form_sync);
} /* gtEngine::GetFormSync */

/************************************************/
/* gtEngine::SetEventFetchMode                   */
/************************************************/

public void SetEventFetchMode (bool v)
{
if (m_err_num != 0) {
	m_clear_err ();
}

m_ef_mode = v;
// Queue and events are created on the first enable only and are kept when the mode is switched
// off.
if ((m_ef_msg_list == null) && v) {
	m_ef_msg_list = new gtFifoList ();
	m_ef_stop_ev = new gtEvent ();
	m_ef_new_ev = new gtEvent ();
	m_ef_event_list = new gtEventList ();
	m_ef_event_list.AddEvent (m_ef_new_ev);
	m_ef_event_list.AddEvent (m_ef_stop_ev);
}
} /* gtEngine::SetEventFetchMode */

/************************************************/
/* gtEngine::GetEventData                        */
/************************************************/

public unsafe gtObject GetEventData (int *event_type)
{
*event_type = 0;
gtObject param = null;
gtMessage msg = null;

// WaitTimeout(0) only polls: once the stop event is set, every call returns null with event_type 0
// without draining the queue.
if (!m_ef_stop_ev.WaitTimeout (0)) {
	/* continue to get pending events */
	EnterLock ();
	// A queued message is taken first without waiting, so messages left over from earlier wakeups
	// are returned at once.
	msg = (gtMessage) m_ef_msg_list.Get ();
	ExitLock ();

	while (msg == null) {
		// Blocks with no timeout until a new message is signalled or the engine stops.
		gtEvent ev = m_ef_event_list.WaitTimeout (-1);

		/* determine if engine is stopping */
		bool close = false;
		if (m_ef_stop_ev == ev) {
			close = true;
		} else {
			gtEvent ev1 = m_ef_new_ev;
			if (ev1 == ev) {
				// The new event is reset before reading, so an insert after this point sets it
				// again. One signal may cover several messages; the rest are taken by the initial
				// Get on later calls.
				ev1.Reset ();
				EnterLock ();
				msg = (gtMessage) m_ef_msg_list.Get ();
				ExitLock ();
			}
		}

		// The event returned by the wait carries a reference that is released here.
		if ((ev != null) && !Environment.HasShutdownStarted &&
		    (ev.ReleaseObject () == 0)) {
			ev.Delete ();
		}

		if (msg != null) {
			break;
		}

		if (close) {
			break;
		}
	} /* while true */
}

// IDs come from the insert sites: 1 sentence, 5 fix, 6 satellites, 7 movement, 8 quality, 9 com
// status.
if (msg != null) {
	*event_type = msg.GetMessageID ();
	param = msg.GetParam ();

	if ((msg != null) && !Environment.HasShutdownStarted &&
	    (msg.ReleaseObject () == 0)) {
		msg.Delete ();
	}
}
return (param);
} /* gtEngine::GetEventData */

/************************************************/
/* gtEngine::Callback                            */
/* Used for a callback only                      */
/************************************************/

public override void Callback (gtObject caller, gtObject param)
{
// The caller's identity decides the work: the worker thread runs the serial loop, and the form
// sync delivers a posted message.
if (m_serial_thread == caller) {
	m_serial_func ();
} else if (m_form_sync == caller) {
	m_data_dispatch ((gtMessage) param);
}

} /* gtEngine::Callback */

/************************************************/
/* gtEngine::m_ef_insert                         */
/************************************************/

private void m_ef_insert (gtObject event_data, int event_type)
{
// Does nothing unless event fetch mode is on, so handlers can call it unconditionally.
if (m_ef_mode) {
	gtMessage msg = new gtMessage ();
	msg.SetMessageID (event_type);
	msg.SetParam (event_data);
	EnterLock ();
	// The insert is done under the lock because GetEventData removes messages on another thread.
	m_ef_msg_list.Insert (msg);
	ExitLock ();
	m_ef_new_ev.Set ();
	// Drops this method's reference once the message is queued and the waiter signalled.
	if ((msg != null) && !Environment.HasShutdownStarted &&
	    (msg.ReleaseObject () == 0)) {
		msg.Delete ();
	}
}
} /* gtEngine::m_ef_insert */

/************************************************/
/* gtEngine::m_check_license                     */
/************************************************/

private bool m_check_license ()
{
// Checked once per engine until valid; on failure the license error is copied into this engine.
if (!m_license_valid) {
	gtLicense license = new gtLicense ();
	bool valid = license.LicenseKey ("NAVIGLSER");
	m_license_valid = valid;

	if (!valid) {
		m_copy_err (license);
	}
	if ((license != null) && !Environment.HasShutdownStarted &&
	    (license.ReleaseObject () == 0)) {
		license.Delete ();
	}
}

return (m_license_valid);
} /* m_check_license */

/************************************************/
/* gtEngine::m_GGA                               */
/************************************************/

private unsafe void m_GGA (gtNmeaSentence sentence)
{
// Raw GGA, GLL and RMC callbacks are suppressed in no-events mode and are never queued for event
// fetch.
if (!m_no_events) {
	if (CallbackGGA != null) {
		CallbackGGA (Parent, sentence);
	}
}
} /* gtEngine::m_GGA */

/************************************************/
/* gtEngine::m_GLL                               */
/************************************************/

private unsafe void m_GLL (gtNmeaSentence sentence)
{
if (!m_no_events) {
	if (CallbackGLL != null) {
		CallbackGLL (Parent, sentence);
	}
}
} /* gtEngine::m_GLL */

/************************************************/
/* gtEngine::m_RMC                               */
/************************************************/

private unsafe void m_RMC (gtNmeaSentence sentence)
{
if (!m_no_events) {
	if (CallbackRMC != null) {
		CallbackRMC (Parent, sentence);
	}
}
} /* gtEngine::m_RMC */

/************************************************/
/* gtEngine::m_Satellites                        */
/************************************************/

private unsafe void m_Satellites (gtNmeaSentence sentence)
{
// Runs only when something consumes satellites: no-events storage, a callback, or event fetch.
if (m_no_events || (CallbackSatellites != null) || m_ef_mode) {
	// A negative interval disables satellite events, except in no-events mode, where storage goes
	// on regardless.
	if (m_no_events || (m_satellites_interval >= 0)) {
		if (m_build_satellites == null) {
			m_build_satellites = new gtSatellites ();
		}

		// Build returns true only when the set is complete; until then the builder is kept for the
		// next GSV or GSA sentence.
		if (m_build_satellites.Build (sentence)) {
			if (m_no_events) {
				EnterLock ();
				if (m_satellites_event != null) {
					// The extra reference belongs to m_last_satellites, because the builder's own
					// reference is released at L0.
					gtSatellites sat = m_build_satellites;
					if (sat != null)
						sat.AddReference ();
					if ((m_last_satellites != null) &&
					    !Environment.HasShutdownStarted) {
						if (m_last_satellites.ReleaseObject () == 0) {
							gtSatellites sat2 = m_last_satellites;
							if (sat2 != null) {
								sat2.Delete ();
							}
						}
						m_last_satellites = null;
					}

					m_last_satellites = m_build_satellites;
					ExitLock ();
					// The event is set after the lock is released so a waiter can read the stored
					// object at once.
					m_satellites_event.Set ();
				} else {
					gtSatellites sat = m_build_satellites;
					if (sat != null)
						sat.AddReference ();
					if ((m_last_satellites != null) &&
					    !Environment.HasShutdownStarted) {
						if (m_last_satellites.ReleaseObject () == 0) {
							gtSatellites sat2 = m_last_satellites;
							if (sat2 != null) {
								sat2.Delete ();
							}
						}
						m_last_satellites = null;
					}

					m_last_satellites = m_build_satellites;
					ExitLock ();
				}
			} else { /* if no events */
				// Throttle example: a 5000 ms interval gives 5 s. With the last delivery at
				// 12:00:00 and the fix at 12:00:03, diff 3 < 5 skips the event. A negative diff
				// delivers.
				if (m_satellites_interval != 0) {
					gtDateTime fix_utc = m_last_utc;
					if (fix_utc != null) {
						gtDateTime last_utc =
						    m_last_satellite_utc;
						if (last_utc != null) {
							int diff =
							    gtDateTime.DiffSeconds
							    (last_utc, fix_utc);
							if ((diff >= 0)
							    && (diff <
								m_satellites_interval /
								1000)) {
								goto L0;
							}
						}
					}
				}

				if (m_ef_mode) {
					m_ef_insert (m_build_satellites, 6);
				} else {
					// Outside no-events and event fetch mode, reaching here means the outer test
					// found CallbackSatellites not null.
					CallbackSatellites (Parent,
							    m_build_satellites);
				}

				// The delivery time is stored with its own reference. While m_last_utc is null,
				// throttling stays off.
				gtDateTime utc = m_last_utc;
				if (utc != null)
					utc.AddReference ();
				if ((m_last_satellite_utc != null) &&
				    !Environment.HasShutdownStarted) {
					if (m_last_satellite_utc.
					    ReleaseObject () == 0) {
						gtDateTime utc2 =
						    m_last_satellite_utc;
						if (utc2 != null) {
							utc2.Delete ();
						}
					}
					m_last_satellite_utc = null;
				}
				m_last_satellite_utc = m_last_utc;
			}
// Every completed set, whether delivered or throttled, releases the builder so the next set starts
// empty.
L0:
			if ((m_build_satellites != null) &&
			    !Environment.HasShutdownStarted) {
				if (m_build_satellites.ReleaseObject () ==
				    0) {
					gtSatellites sat = m_build_satellites;
					if (sat != null) {
						sat.Delete ();
					}
				}
				m_build_satellites = null;
			}
		} /* if (m_build_satellites.Build (sentence)) */
	}
}
} /* m_Satellites */

/************************************************/
/* gtEngine::m_GpsFix                            */
/************************************************/

private unsafe void m_GpsFix (gtNmeaSentence sentence)
{
gtGpsFix fix;

// Nothing consumes fixes, so no fix object is built.
if (!m_no_events && (CallbackGpsFix == null) && (!m_ef_mode))
	return ;

fix = new gtGpsFix (sentence, m_datum_inx, m_last_position,
		    m_last_utc);
// A non-zero fix type marks a valid fix, which drives the valid-fix status and the timeout
// tracking.
int fix_type = fix.GetFixType ();
// m_last_utc is replaced before the interval checks, so other handlers on the same sentence
// throttle against this fix's time.
if ((m_last_utc != null) && !Environment.HasShutdownStarted) {
	if (m_last_utc.ReleaseObject () == 0) {
		gtDateTime utc = m_last_utc;
		if (utc != null) {
			utc.Delete ();
		}
	}
	m_last_utc = null;
}
m_last_utc = fix.GetUTC ();

// A negative interval returns here, before L0, so the stored GGA position is not updated in this
// case.
if (!m_no_events && (m_gpsfix_interval < 0)) {
	if ((fix != null) && !Environment.HasShutdownStarted &&
	    (fix.ReleaseObject () == 0)) {
		fix.Delete ();
	}
	return;
}

if (fix_type != 0) {
	EnterLock ();
	// Recorded so the worker can report a lost fix once 5000 ticks pass without another valid fix.
	m_last_fix_ticks = gtDateTime.Ticks ();

	/* Set status.m_valid_fix = true; */
	gtComStatus status = m_com_status;
	// A status report is sent only when validity changes. The copy is taken under the lock and
	// reported after releasing it.
	if (!status.GetValidFix ()) {
		status.SetValidFix (true);
		gtComStatus status2 = new gtComStatus (m_com_status);
		ExitLock ();
		m_ComStatus (status2);

		if ((status2 != null) && !Environment.HasShutdownStarted &&
		    (status2.ReleaseObject () == 0)) {
			status2.Delete ();
		}
	} else {
		ExitLock ();
	}

	if (m_no_events) {
		EnterLock ();
		if (m_gps_fix_event != null) {
			// Only fixes at least as good as m_expected_fix_type are stored and signalled; a
			// weaker fix leaves the previous one in place.
			if (fix_type >= m_expected_fix_type) {
				if (fix != null)
					fix.AddReference ();
				if ((m_last_gpsfix != null) &&
				    !Environment.HasShutdownStarted) {
					if (m_last_gpsfix.
					    ReleaseObject () == 0) {
						gtGpsFix fix2 = m_last_gpsfix;
						if (fix2 != null) {
							fix2.Delete ();
						}
					}
					m_last_gpsfix = null;
				}

				m_last_gpsfix = fix;
				ExitLock ();
				m_gps_fix_event.Set ();
			} else {
				ExitLock ();
			}
		} else {
			// With no wait event, every valid fix is stored whatever its type.
			if (fix != null)
				fix.AddReference ();
			if ((m_last_gpsfix != null) &&
			    !Environment.HasShutdownStarted) {
				if (m_last_gpsfix.ReleaseObject () == 0) {
					gtGpsFix fix2 = m_last_gpsfix;
					if (fix2 != null) {
						fix2.Delete ();
					}
				}
				m_last_gpsfix = null;
			}
			m_last_gpsfix = fix;
			ExitLock ();
		}
	} else { /* if (m_no_events) */
		// Same throttling rule as for satellites, applied with m_gpsfix_interval and
		// m_last_gpsfix_utc.
		if (m_gpsfix_interval != 0) {
			gtDateTime fix_utc = m_last_utc;
			if (fix_utc != null) {
				gtDateTime last_utc = m_last_gpsfix_utc;
				if (last_utc != null) {
					int diff =
					    gtDateTime.DiffSeconds (last_utc,
								    fix_utc);
					if ((diff >= 0)
					    && (diff <
						m_gpsfix_interval / 1000)) {
						goto L0;
					}
				}
			}
		}

		if (m_ef_mode) {
			m_ef_insert (fix, 5);
		} else {
			// Outside event fetch mode, the early return guarantees CallbackGpsFix is not null
			// here.
			CallbackGpsFix (Parent, fix);
		}
		
		gtDateTime utc = m_last_utc;
		if (utc != null)
			utc.AddReference ();
		if ((m_last_gpsfix_utc != null) &&
		    !Environment.HasShutdownStarted) {
			if (m_last_gpsfix_utc.ReleaseObject () == 0) {
				gtDateTime utc2 = m_last_gpsfix_utc;
				if (utc2 != null) {
					utc2.Delete ();
				}
			}
			m_last_gpsfix_utc = null;
		}
		m_last_gpsfix_utc = m_last_utc;
	} /* if (m_no_events) ... else */
	      } else {/* if (fix_type != 0) */
	// An invalid fix reports a status change only when the stored status still says the fix is
	// valid.
	EnterLock ();

	/* Set m_com_status.m_valid_fix = false; */
	gtComStatus status = m_com_status;
	if (status.GetValidFix ()) {
		status.SetValidFix (false);
		gtComStatus status2 = new gtComStatus (m_com_status);
		ExitLock ();
		m_ComStatus (status2);

		if ((status2 != null) && !Environment.HasShutdownStarted &&
		    (status2.ReleaseObject () == 0)) {
			status2.Delete ();
		}
	} else {
		ExitLock ();
	}
}

// Only GGA updates the stored position, and throttled fixes fall through here too, so the
// position stays current when events are skipped.
L0:
if (sentence.GetCmd () == (short)NMEA_CMD.NMEA_CMD_GGA) {
	if ((m_last_position != null) && !Environment.HasShutdownStarted) {
		if (m_last_position.ReleaseObject () == 0) {
			gtPosition pos = m_last_position;
			if (pos != null) {
				pos.Delete ();
			}
		}
		m_last_position = null;
	}
	// The new position is stored and handed to the next gtGpsFix as its last position.
	m_last_position = fix.GetPositionNoCopy ();
}

// Releases the constructor's reference; stored copies hold their own added references.
if ((fix != null) && !Environment.HasShutdownStarted &&
    (fix.ReleaseObject () == 0)) {
	fix.Delete ();
}
} /* gtEngine::m_GpsFix */

/************************************************/
/* gtEngine::m_Movement                          */
/************************************************/

private unsafe void m_Movement (gtNmeaSentence sentence)
{
if (m_no_events || (CallbackMovement != null) || m_ef_mode) {
	if (m_no_events || (m_movement_interval >= 0)) {
		// A movement object is built from each RMC or VTG sentence that reaches this handler.
		gtMovement m = new gtMovement (sentence);

		// An invalid movement is neither stored nor delivered, but it is still released at L0.
		if (m.GetValid ()) {
			if (m_no_events) {
				EnterLock ();
				if (m_movement_event != null) {
					if (m != null)
						m.AddReference ();
					if ((m_last_movement != null) &&
					    !Environment.HasShutdownStarted) {
						if (m_last_movement.
						    ReleaseObject () == 0) {
							gtMovement m2 =
							    m_last_movement;
							if (m2 != null) {
								m2.Delete ();
							}
						}
						m_last_movement = null;
					}

					m_last_movement = m;
					ExitLock ();
					m_movement_event.Set ();
				} else {
					if (m != null)
						m.AddReference ();
					if ((m_last_movement != null) &&
					    !Environment.HasShutdownStarted) {
						if (m_last_movement.
						    ReleaseObject () == 0) {
							gtMovement m2 =
							    m_last_movement;
							if (m2 != null) {
								m2.Delete ();
							}
						}
						m_last_movement = null;
					}

					m_last_movement = m;
					ExitLock ();
				}
			} else { /* if (m_no_events) */
				// Throttled against the fix UTC with m_movement_interval, as for satellites; RMC
				// runs m_GpsFix first, so its own time is used.
				if (m_movement_interval != 0) {
					gtDateTime fix_utc = m_last_utc;
					if (fix_utc != null) {
						gtDateTime last_utc =
						    m_last_movement_utc;
						if (last_utc != null) {
							int diff =
							    gtDateTime.DiffSeconds
							    (last_utc, fix_utc);
							if ((diff >= 0)
							    && (diff <
								m_movement_interval /
								1000)) {
								goto L0;
							}
						}
					}
				}

				if (m_ef_mode) {
					m_ef_insert (m, 7);
				} else {
					// Reaching here outside event fetch mode implies CallbackMovement was found
					// not null by the outer test.
					CallbackMovement (Parent, m);
				}
				gtDateTime utc = m_last_utc;
				if (utc != null)
					utc.AddReference ();
				if ((m_last_movement_utc != null) &&
				    !Environment.HasShutdownStarted) {
					if (m_last_movement_utc.
					    ReleaseObject () == 0) {
						gtDateTime utc2 =
						    m_last_movement_utc;
						if (utc2 != null) {
							utc2.Delete ();
						}
					}
					m_last_movement_utc = null;
				}
				m_last_movement_utc = m_last_utc;
			} /* if (m_no_events) ... else */
		}
L0:
		if ((m != null) && !Environment.HasShutdownStarted &&
		    (m.ReleaseObject () == 0)) {
			m.Delete ();
		}
	}
}
} /* gtEngine::m_Movement */

/************************************************/
/* gtEngine::m_Quality                           */
/************************************************/

private unsafe void m_Quality (gtNmeaSentence sentence)
{
if (m_no_events || (CallbackQuality != null) || m_ef_mode) {
	if (m_no_events || (m_quality_interval >= 0)) {
		// Quality has no validity test: every GSA sentence that reaches here produces a stored or
		// delivered object.
		gtQuality q = new gtQuality (sentence);

		if (m_no_events) {
			EnterLock ();
			if (m_quality_event != null) {
				if (q != null)
					q.AddReference ();
				if ((m_last_quality != null) &&
				    !Environment.HasShutdownStarted) {
					if (m_last_quality.ReleaseObject ()
					    == 0) {
						gtQuality q2 = m_last_quality;
						if (q2 != null) {
							q2.Delete ();
						}
					}
					m_last_quality = null;
				}

				m_last_quality = q;
				ExitLock ();
				m_quality_event.Set ();
			} else {
				if (q != null)
					q.AddReference ();
				if ((m_last_quality != null) &&
				    !Environment.HasShutdownStarted) {
					if (m_last_quality.ReleaseObject ()
					    == 0) {
						gtQuality q2 = m_last_quality;
						if (q2 != null) {
							q2.Delete ();
						}
					}
					m_last_quality = null;
				}
				m_last_quality = q;
				ExitLock ();
			}
		} else { /* if (m_no_events) */
			// Same interval rule as the other derived events, using m_quality_interval and
			// m_last_quality_utc.
			if (m_quality_interval != 0) {
				gtDateTime fix_utc = m_last_utc;
				if (fix_utc != null) {
					gtDateTime last_utc =
					    m_last_quality_utc;
					if (last_utc != null) {
						int diff =
						    gtDateTime.DiffSeconds
						    (last_utc, fix_utc);
						if ((diff >= 0)
						    && (diff <
							m_quality_interval /
							1000)) {
							goto L0;
						}
					}
				}
			}

			if (m_ef_mode) {
				m_ef_insert (q, 8);
			} else {
				CallbackQuality (Parent, q);
			}
			gtDateTime utc = m_last_utc;
			if (utc != null)
				utc.AddReference ();
			if ((m_last_quality_utc != null) &&
			    !Environment.HasShutdownStarted) {
				if (m_last_quality_utc.ReleaseObject () ==
				    0) {
					gtDateTime utc2 = m_last_quality_utc;
					if (utc2 != null) {
						utc2.Delete ();
					}
				}
				m_last_quality_utc = null;
			}
			m_last_quality_utc = m_last_utc;
		} /* if (m_no_events) ... else */
L0:
		if ((q != null) && !Environment.HasShutdownStarted &&
		    (q.ReleaseObject () == 0)) {
			q.Delete ();
		}
	}
}
} /* m_Quality */

/************************************************/
/* gtEngine::m_ComStatus                         */
/************************************************/

private unsafe void m_ComStatus (gtComStatus status)
{
if (!m_no_events) {
	// Event fetch mode takes precedence, so the status callback is not called while it is on.
	if (m_ef_mode) {
		m_ef_insert (status, 9);
		return;
	}
	if (CallbackComStatus != null) {
		CallbackComStatus (Parent, status);
	}
}
} /* gtEngine::m_ComStatus */

/************************************************/
/* gtEngine::m_Sentence                          */
/************************************************/

private unsafe void m_Sentence (gtNmeaSentence sentence)
{
if (!m_no_events) {
	// In event fetch mode every sentence is queued as ID 1 instead of going to the generic
	// callback.
	if (m_ef_mode) {
		m_ef_insert (sentence, 1);
		return;
	}
	if (CallbackGeneric != null) {
		CallbackGeneric (Parent, sentence);
	}
}
} /* gtEngine::m_Sentence */

/************************************************/
/* gtEngine::m_serial_func                       */
/************************************************/

private void m_serial_func ()
{
// The wait list is built once per run of the worker and covers every event it reacts to.
gtEventList events = new gtEventList ();
events.AddEvent (m_end_serial_ev);
gtEvent connected_ev = m_nmea_serial.GetConnectedEvent ();
events.AddEvent (connected_ev);
gtEvent read_ev = m_nmea_serial.GetReadEvent ();
events.AddEvent (read_ev);
gtEvent timeout_ev = m_nmea_serial.GetTimeoutEvent ();
events.AddEvent (timeout_ev);
events.AddEvent (m_close_serial_ev);
events.AddEvent (m_open_serial_ev);

bool running = true;

// Each pass of the outer loop is one open-then-close cycle of the port.
do {
	bool waiting = true;

	/* Wait for the port to be opened */
	while (running) {
		// The wait returns the signalled event with a reference; it is reset here and released at
		// the end of the pass.
		gtEvent ev = events.Wait ();
		if (ev != null) {
			ev.Reset ();
		}

		// The port is opened here when SetPortEnabled skipped it (port 0 or baud 0). The confirm
		// then releases the waiting caller.
		if (m_open_serial_ev.IsSame (ev)) {
			gtNmeaSerial nmea = m_nmea_serial;
			if (!nmea.IsOpened ()) {
				nmea.Open ();
			}
			waiting = false;
			m_confirm_serial_ev.Set ();

		} else if (m_end_serial_ev.IsSame (ev)) {
			running = false;
		}

		if ((ev != null) && !Environment.HasShutdownStarted &&
		    (ev.ReleaseObject () == 0)) {
			ev.Delete ();
		}

		if (!waiting) {
			break;
		}
	} /* while running ... */

	// Starts true so that an end request closes the port without setting the confirm event.
	bool open = true;

	/* Wait for the port to be closed */
	while (running) {
		gtEvent ev = events.Wait ();
		if (ev != null) {
			ev.Reset ();
		}

		// An end request breaks out after this event is handled, because clearing running also stops
		// this inner loop.
		if (m_end_serial_ev.IsSame (ev)) {
			running = false;
		}

		if (m_close_serial_ev.IsSame (ev)) {
			open = false;

		} else if (timeout_ev.IsSame (ev)) {
			// On a timeout, buffered objects and status are cleared, then the port and baud are
			// written back and the loss of signal is reported as message 2.
			m_release_buffered_objects ();
			EnterLock ();
			m_com_status.SetComPort ((short) m_nmea_serial.
						 GetPort ());
			m_com_status.SetBaudRate (m_nmea_serial.GetBaudRate ());
			ExitLock ();

			/* Report loss of NMEA signal */
			if (!m_no_events) {
				EnterLock ();
				gtComStatus status =
				    new gtComStatus (m_com_status);
				ExitLock ();
				m_thread_dispatch (status, 2);
				if ((status != null) && !Environment.HasShutdownStarted &&
				    (status.ReleaseObject () == 0)) {
					status.Delete ();
				}
			}

		} else if (read_ev.IsSame (ev)) {
			// Every sentence already buffered is dispatched as message 1 before the next wait, and
			// each one's reference is released after dispatch.
			gtNmeaSentence sentence =
			    m_nmea_serial.ReadSentence ();
			if (sentence != null) {
				while (true) {
					m_thread_dispatch (sentence, 1);
					if ((sentence != null) &&
					    !Environment.HasShutdownStarted &&
					    (sentence.ReleaseObject () == 0)) {
						sentence.Delete ();
					}
					sentence =
					    m_nmea_serial.ReadSentence ();
					if (sentence == null) {
						break;
					}
				}
			}

			// Unsigned subtraction copes with tick wraparound. Example: last 4294967000 and now
			// 4000 give diff 4296, below 5000, so no report.
			uint ticks = gtDateTime.Ticks ();
			uint diff = ticks - m_last_fix_ticks;
			if ((m_last_fix_ticks != 0) && (diff >= 5000)) {
				EnterLock ();
				m_com_status.SetValidFix (false);
				gtComStatus status =
				    new gtComStatus (m_com_status);
				ExitLock ();
				m_thread_dispatch (status, 2);
				if ((status != null) && !Environment.HasShutdownStarted &&
				    (status.ReleaseObject () == 0)) {
					status.Delete ();
				}
				// Clearing the ticks makes the loss report fire once, until the next valid fix
				// records new ticks.
				m_last_fix_ticks = 0;
			}
		} else if (connected_ev.IsSame (ev)) {
			EnterLock ();
			m_com_status.SetComPort ((short) m_nmea_serial.
						 GetPort ());
			m_com_status.SetBaudRate (m_nmea_serial.GetBaudRate ());
			// A connection marks NMEA as valid and reports it as message 2, unless events are off.
			m_com_status.SetValidNmea (true);
			ExitLock ();

			/* Report discovery of NMEA signal */
			if (!m_no_events) {
				EnterLock ();
				gtComStatus status =
				    new gtComStatus (m_com_status);
				ExitLock ();
				m_thread_dispatch (status, 2);
				if ((status != null) && !Environment.HasShutdownStarted &&
				    (status.ReleaseObject () == 0)) {
					status.Delete ();
				}
			}
		}

		if ((ev != null) && !Environment.HasShutdownStarted &&
		    (ev.ReleaseObject () == 0)) {
			ev.Delete ();
		}

		if (!open) {
			break;
		}
	} /* while running ... */

	// Runs for both a close and an end request: buffered state is cleared and the serial source
	// closed before any confirm.
	m_release_buffered_objects ();

	m_nmea_serial.Close ();

	if (!open) {
		m_confirm_serial_ev.Set ();
	}

} while (running);

// Releases the wait list and the three serial events fetched at the start of the run.
if ((events != null) && !Environment.HasShutdownStarted &&
    (events.ReleaseObject () == 0)) {
	events.Delete ();
}
if ((connected_ev != null) && !Environment.HasShutdownStarted &&
    (connected_ev.ReleaseObject () == 0)) {
	connected_ev.Delete ();
}
if ((read_ev != null) && !Environment.HasShutdownStarted &&
    (read_ev.ReleaseObject () == 0)) {
	read_ev.Delete ();
}
if ((timeout_ev != null) && !Environment.HasShutdownStarted &&
    (timeout_ev.ReleaseObject () == 0)) {
	timeout_ev.Delete ();
}

} /* m_serial_func */

/************************************************/
/* gtEngine::m_thread_dispatch                   */
/************************************************/

private void m_thread_dispatch (gtObject obj, int message_id)
{

// Wraps the object in a message and drops this method's reference once it has been dispatched or
// posted.
gtMessage msg = new gtMessage ();
msg.SetParam (obj);
msg.SetMessageID (message_id);
m_thread_dispatch (msg);

if ((msg != null) && !Environment.HasShutdownStarted &&
    (msg.ReleaseObject () == 0)) {
	msg.Delete ();
}

} /* m_thread_dispatch */

/************************************************/
/* gtEngine::m_thread_dispatch                   */
/************************************************/

private void m_thread_dispatch (gtMessage msg)
{
// In no-events or multi-threading mode, handlers run synchronously on the worker thread.
if (m_no_events) {
	m_data_dispatch (msg);
} else if (m_multi_enabled) {
	m_data_dispatch (msg);
} else {
	// Otherwise the message is posted, and m_data_dispatch runs later when the form sync calls
	// back into Callback.
	gtFormSync fs = m_form_sync;
	if (fs != null) {
		// Post's list holds its own reference to msg, since the caller releases msg at once
		// after this.
		fs.Post (this, fs, msg);
	}
}

} /* m_thread_dispatch */

/************************************************/
/* gtEngine::m_data_dispatch                     */
/************************************************/

private void m_data_dispatch (gtMessage msg)
{
gtNmeaSentence nmea = null;
gtComStatus status = null;

// ID 1 carries a sentence and ID 2 a com status; any other ID is ignored apart from this check.
if (msg != null) {
	switch (msg.GetMessageID ()) {
	case 1:
		nmea = (gtNmeaSentence) msg.GetParam ();
		break;

	case 2:
		status = (gtComStatus) msg.GetParam ();
		break;
	}

	if (nmea != null) {
		if (!m_all_events_generic) {
			switch (nmea.GetCmd ()) {
			// RMC feeds three handlers. m_GpsFix runs before m_Movement so m_last_utc already
			// holds this sentence's time for the movement throttle.
			case (short)NMEA_CMD.NMEA_CMD_RMC:
				m_RMC (nmea);
				m_GpsFix (nmea);
				m_Movement (nmea);
				break;

			case (short)NMEA_CMD.NMEA_CMD_GLL:
				m_GLL (nmea);
				m_GpsFix (nmea);
				break;

			case (short)NMEA_CMD.NMEA_CMD_GGA:
				m_GGA (nmea);
				m_GpsFix (nmea);
				break;

			case (short)NMEA_CMD.NMEA_CMD_GSV:
				m_Satellites (nmea);
				break;

			// GSA feeds quality and also the shared satellite builder that GSV sentences fill.
			case (short)NMEA_CMD.NMEA_CMD_GSA:
				m_Quality (nmea);
				m_Satellites (nmea);
				break;

			case (short)NMEA_CMD.NMEA_CMD_VTG:
				m_Movement (nmea);
				break;
			}
		}

		// The generic sentence path runs for every sentence, after any specific handlers.
		m_Sentence (nmea);

	} else if (status != null) {
		m_ComStatus (status);
	}

	// Releases the references obtained from the message parameter.
	if ((nmea != null) && !Environment.HasShutdownStarted &&
	    (nmea.ReleaseObject () == 0)) {
		nmea.Delete ();
	}
	if ((status != null) && !Environment.HasShutdownStarted &&
	    (status.ReleaseObject () == 0)) {
		status.Delete ();
	}
}
} /* gtEngine::m_data_dispatch */

/************************************************/
/* gtEngine::m_release_buffered_objects          */
/************************************************/

private void m_release_buffered_objects ()
{
// Called on a serial timeout and on port close; all latest objects, UTC marks and the position are
// cleared under one lock.
EnterLock ();

if ((m_last_gpsfix != null) && !Environment.HasShutdownStarted) {
	if (m_last_gpsfix.ReleaseObject () == 0) {
		gtGpsFix fix = m_last_gpsfix;
		if (fix != null) {
			fix.Delete ();
		}
	}
	m_last_gpsfix = null;
}
if ((m_last_movement != null) && !Environment.HasShutdownStarted) {
	if (m_last_movement.ReleaseObject () == 0) {
		gtMovement movement = m_last_movement;
		if (movement != null) {
			movement.Delete ();
		}
	}
	m_last_movement = null;
}
if ((m_last_satellites != null) && !Environment.HasShutdownStarted) {
	if (m_last_satellites.ReleaseObject () == 0) {
		gtSatellites satellites = m_last_satellites;
		if (satellites != null) {
			satellites.Delete ();
		}
	}
	m_last_satellites = null;
}
if ((m_last_quality != null) && !Environment.HasShutdownStarted) {
	if (m_last_quality.ReleaseObject () == 0) {
		gtQuality quality = m_last_quality;
		if (quality != null) {
			quality.Delete ();
		}
	}
	m_last_quality = null;
}

// The status is closed and the fix ticks cleared, so the loss-of-fix check stays idle until a new
// valid fix.
m_com_status.Close ();
m_last_fix_ticks = 0;

if ((m_last_utc != null) && !Environment.HasShutdownStarted) {
	if (m_last_utc.ReleaseObject () == 0) {
		gtDateTime utc = m_last_utc;
		if (utc != null) {
			utc.Delete ();
		}
	}
	m_last_utc = null;
}

if ((m_last_position != null) && !Environment.HasShutdownStarted) {
	if (m_last_position.ReleaseObject () == 0) {
		gtPosition pos = m_last_position;
		if (pos != null) {
			pos.Delete ();
		}
	}
	m_last_position = null;
}

/* Clear out event fetch */
gtFifoList fl = m_ef_msg_list;
// The event-fetch queue is closed here as well when it exists.
if (fl != null)
	fl.Close ();

if ((m_last_gpsfix_utc != null) && !Environment.HasShutdownStarted) {
	if (m_last_gpsfix_utc.ReleaseObject () == 0) {
		gtDateTime utc = m_last_gpsfix_utc;
		if (utc != null) {
			utc.Delete ();
		}
	}
	m_last_gpsfix_utc = null;
}

if ((m_last_movement_utc != null) && !Environment.HasShutdownStarted) {
	if (m_last_movement_utc.ReleaseObject () == 0) {
		gtDateTime utc = m_last_movement_utc;
		if (utc != null) {
			utc.Delete ();
		}
	}
	m_last_movement_utc = null;
}

if ((m_last_satellite_utc != null) && !Environment.HasShutdownStarted) {
	if (m_last_satellite_utc.ReleaseObject () == 0) {
		gtDateTime utc = m_last_satellite_utc;
		if (utc != null) {
			utc.Delete ();
		}
	}
	m_last_satellite_utc = null;
}

if ((m_last_quality_utc != null) && !Environment.HasShutdownStarted) {
	if (m_last_quality_utc.ReleaseObject () == 0) {
		gtDateTime utc = m_last_quality_utc;
		if (utc != null) {
			utc.Delete ();
		}
	}
	m_last_quality_utc = null;
}

ExitLock ();
} /* gtEngine::m_release_buffered_objects */
} /* gtEngine */
} /* GpsToolsNET */
