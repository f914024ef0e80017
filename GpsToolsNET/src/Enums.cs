/*
 * Named integer codes for projection algorithms, geodetic datums, distance methods and grids.
 * Every member has an explicit value, so casting a stored integer back to one of these types
 * yields the same member.
 */
namespace GpsToolsNET
{
    /// <summary>
    /// Values skip 4, 6 and 9 to 11, and none is 0. A cast from one of those integers gives an
    /// unnamed Algorithm that Enum.IsDefined reports as false.
    /// </summary>
    public enum Algorithm
    {
        GAUSS = 1,
        OBLIQUE_MERCATOR = 2,
        TRANSVERSE_MERCATOR = 3,
        LAMBERT_2SP = 5,
        LAMBERT_1SP = 7,
        STEREOGRAPHIC = 8,
        JTSK_PROJECTION = 12
    }

    /// <summary>
    /// Members run from 1 to 29 with no gaps and no zero member, so default(Datum), as in an
    /// unassigned field, is 0 and names no datum.
    /// </summary>
    public enum Datum
    {
        WGS_84 = 1,
        ETRS_89 = 2,
        OSGB_36 = 3,
        CH_1903_PLUS = 4,
        RT_90 = 5,
        IRELAND_65 = 6,
        FINLAND_HAYFORD = 7,
        LUREF = 8,
        WGS_72 = 9,
        AGD_84 = 10,
        GDA_94 = 11,
        MGI = 12,
        NZGD_49 = 13,
        NZGD_2000 = 14,
        NTF = 15,
        BD_72 = 16,
        ED_50 = 17,
        DHDN_RAUENBERG = 18,
        NAD_83 = 19,
        NAD_27_US_ALASKA = 20,
        NAD_27_US_EAST = 21,
        NAD_27_US_CONUS = 22,
        NAD_27_US_WEST = 23,
        AMERSFOORT = 24,
        ROME_40 = 25,
        NGO_48 = 26,
        ED_50_DENMARK = 27,
        CUSTOM_DATUM = 28,
        JTSK_DATUM = 29
    }

    /// <summary>
    /// As with Datum, no member is 0, so default(DistanceMethod) is unnamed.
    /// </summary>
    public enum DistanceMethod
    {
        GREAT_CIRCLE_DISTANCE = 1,
        GREAT_CIRCLE_DISTANCE_RADIANS = 2,
        PYTHAGORAS = 3
    }

    /// <summary>
    /// Though listed from highest to lowest in mixed hex and decimal, the values cover 0 to 53
    /// exactly once each. NO_GRID is 0, so default(Grid) equals NO_GRID.
    /// </summary>
    public enum Grid
    {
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
        NO_GRID = 0
    }
}
