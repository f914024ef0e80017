namespace GpsToolsNET
{
    using System.Windows.Forms;

    /// <summary>
    /// Raised with the ComStatus object as sender; each public callback here takes one argument
    /// carrying the data it reports.
    /// </summary>
    public delegate void OnComStatus(ComStatus sender);

    public delegate void OnGpsFix(GpsFix sender);

    public delegate void OnMovement(Movement sender);

    public delegate void OnQuality(Quality sender);

    public delegate void OnSatellites(Satellites sender);

    public delegate void RMC(NmeaRMC sender);

    /// <summary>
    /// The void* userData is passed back unchanged to the callback, so signatures must match the
    /// native side exactly; a mismatch corrupts the call.
    /// </summary>
    internal unsafe delegate void fpComStatus(void* userData, gtComStatus status);

    internal unsafe delegate void fpGGA(void* userData, gtNmeaSentence sentence);

    internal unsafe delegate void fpGLL(void* userData, gtNmeaSentence sentence);

    /// <summary>
    /// GGA, GLL, RMC and generic sentences share one signature taking a gtNmeaSentence.
    /// </summary>
    internal unsafe delegate void fpGeneric(void* userData, gtNmeaSentence sentence);

    internal unsafe delegate void fpGpsFix(void* userData, gtGpsFix gpsFix);

    internal unsafe delegate void fpMovement(void* userData, gtMovement movement);

    internal unsafe delegate void fpQuality(void* userData, gtQuality quality);

    internal unsafe delegate void fpRMC(void* userData, gtNmeaSentence sentence);

    internal unsafe delegate void fpSatellites(void* userData, gtSatellites satellites);

    public delegate void GGA(NmeaGGA sender);
    public delegate void GLL(NmeaGLL sender);
    public delegate void Generic(NmeaSentence sender);
}
