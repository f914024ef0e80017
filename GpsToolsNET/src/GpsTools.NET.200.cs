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

    /// <summary>
    /// Values are explicit, so each grid keeps its number regardless of declaration order; reuse no
    /// value and append new grids with new numbers.
    /// </summary>
    public enum Grid
    {
        // Fields
        JTSK_GRID = 0x35,
        CUSTOM_GRID = 0x34,
        SWEDISH_GRID_5gonV = 0x33,
        SWEDEN_LINKOPING = 50,
        SYSTEM_45 = 0x31,
        SYSTEM_34 = 0x30,
        UTM_ED_50_DENMARK = 0x2f,
        FRENCH_GRID_GRAND_CHAMP = 0x2e,
        FRENCH_GRID_ZONE_2_ETENDU = 0x2d,
        NORWEGIAN_GRID_ZONE_8 = 0x2c,
        NORWEGIAN_GRID_ZONE_7 = 0x2b,
        NORWEGIAN_GRID_ZONE_6 = 0x2a,
        NORWEGIAN_GRID_ZONE_5 = 0x29,
        NORWEGIAN_GRID_ZONE_4 = 40,
        NORWEGIAN_GRID_ZONE_3 = 0x27,
        NORWEGIAN_GRID_ZONE_2 = 0x26,
        NORWEGIAN_GRID_ZONE_1 = 0x25,
        ITALIAN_GRID_ZONE_2 = 0x24,
        ITALIAN_GRID_ZONE_1 = 0x23,
        DUTCH_GRID = 0x22,
        UTM_NAD_83 = 0x21,
        UTM_NAD_27 = 0x20,
        SPCS_83 = 0x1f,
        SPCS_27 = 30,
        DHDN = 0x1d,
        UTM_ED_50 = 0x1c,
        FRENCH_GRID_RGF_93 = 0x1b,
        FRENCH_GRID_ZONE_4 = 0x1a,
        FRENCH_GRID_ZONE_3 = 0x19,
        FRENCH_GRID_ZONE_2 = 0x18,
        FRENCH_GRID_ZONE_1 = 0x17,
        BELGIUM_GRID = 0x16,
        NZMG = 0x15,
        NZTM = 20,
        AUSTRIAN_GRID_M34 = 0x13,
        AUSTRIAN_GRID_M31 = 0x12,
        AUSTRIAN_GRID_M28 = 0x11,
        UTM_MGA_94 = 0x10,
        UTM_AMG_84 = 15,
        LUXEMBOURG_GRID = 14,
        UTM_ETRS_89 = 13,
        FINNISH_GRID_ZONE_4 = 12,
        FINNISH_GRID_ZONE_3 = 11,
        FINNISH_GRID_ZONE_2 = 10,
        FINNISH_GRID_ZONE_1 = 9,
        SWISS_GRID_LV95 = 8,
        SWISS_GRID = 7,
        SWEDISH_GRID = 6,
        IRISH_GRID_ITM = 5,
        IRISH_GRID = 4,
        BRITISH_GRID = 3,
        UTM_SOUTH = 2,
        UTM_NORTH = 1,
        /// <summary>
        /// Zero is the default of an unset Grid field, so an unset grid reads as NO_GRID.
        /// </summary>
        NO_GRID = 0
    }

    /// <summary>
    /// Returns an int for ordering two gtObject instances.
    /// </summary>
    internal interface gtICompare
    {
        // Methods
        int Compare(gtObject obj1, gtObject obj2);
    }
}
