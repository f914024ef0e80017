using System;
using GpsToolsNET;
using Xunit;

namespace GpsTools.Tests
{
    // Reference values: cs2cs (PROJ 9.1) from WGS 84 with the grid's PROJ parameters from grids.tsv,
    // spcs27.tsv and spcs83.tsv and the datum's ellipsoid and +towgs84 (coordinate-frame rotations
    // negated); e.g. BRITISH_GRID: +proj=tmerc +lat_0=49 +lon_0=-2 +k=0.9996012717 +x_0=400000
    // +y_0=-100000 +ellps=airy +towgs84=446.448,-125.157,542.06,0.15,0.247,0.842,-20.489.
    public class GridTests
    {
        private static Position At(double lat, double lon)
        {
            Position p = new Position();
            p.Latitude = lat;
            p.Longitude = lon;
            return p;
        }

        /// <summary>
        /// LV95 rows are the LV03 rows plus 2 000 000 east and 1 000 000 north, e.g. 600667.4753
        /// becomes 2600667.4753.
        /// </summary>
        [Theory]
        [InlineData(Grid.BRITISH_GRID, null, 51.5072, -0.1276, 530043.1950, 180358.2086)]
        [InlineData(Grid.IRISH_GRID, null, 53.3498, -6.2603, 315900.5618, 234671.3590)]
        [InlineData(Grid.SWISS_GRID, null, 46.9480, 7.4474, 600667.4753, 199657.3164)]
        [InlineData(Grid.SWISS_GRID_LV95, null, 46.9480, 7.4474, 2600667.4753, 1199657.3164)]
        [InlineData(Grid.DUTCH_GRID, null, 52.3676, 4.9041, 122198.0486, 486789.8017)]
        [InlineData(Grid.FRENCH_GRID_RGF_93, null, 48.8566, 2.3522, 652469.0227, 6862035.2594)]
        [InlineData(Grid.FRENCH_GRID_ZONE_2, null, 48.8566, 2.3522, 601152.2993, 428695.8970)]
        [InlineData(Grid.FRENCH_GRID_GRAND_CHAMP, null, 48.8566, 2.3522, 601151.5929, 806351.0160)]
        [InlineData(Grid.BELGIUM_GRID, null, 50.8503, 4.3517, 148799.1702, 171100.1548)]
        [InlineData(Grid.NZMG, null, -41.2865, 174.7762, 2658759.6242, 5989629.9302)]
        // Krovak +axis=swu: Northing is the southing X, Easting the westing Y
        [InlineData(Grid.JTSK_GRID, null, 50.0755, 14.4378, 741817.8193, 1044492.5393)]
        [InlineData(Grid.SWEDISH_GRID, null, 59.3293, 18.0686, 1628832.5733, 6580908.5981)]
        [InlineData(Grid.NORWEGIAN_GRID_ZONE_3, null, 59.9139, 10.7522, 1908.1109, 213088.5663)]
        [InlineData(Grid.UTM_NORTH, "34", 59.3293, 18.0686, 333230.0612, 6580391.3234)]
        [InlineData(Grid.UTM_SOUTH, "56", -33.8688, 151.2093, 334368.6336, 6250948.3454)]
        [InlineData(Grid.DHDN, "4", 52.52, 13.405, 4595471.6850, 5821692.3673)]
        // Illinois East (tmerc, US survey feet), California III (lcc), Alaska 1 (Hotine oblique Mercator)
        [InlineData(Grid.SPCS_27, "1201", 41.8781, -87.6298, 691604.2189, 1898913.5079)]
        [InlineData(Grid.SPCS_83, "0403", 37.7749, -122.4194, 1830924.1853, 643223.5249)]
        [InlineData(Grid.SPCS_83, "5001", 58.3019, -134.4197, 774519.7794, 720322.4830)]
        [InlineData(Grid.AUSTRIAN_GRID_M34, null, 48.2082, 16.3738, 753096.8044, 5341089.3696)]
        [InlineData(Grid.FINNISH_GRID_ZONE_2, null, 60.1699, 24.9384, 2552271.3285, 6673512.0743)]
        [InlineData(Grid.LUXEMBOURG_GRID, null, 49.6116, 6.1319, 77382.1023, 75219.7595)]
        [InlineData(Grid.NZTM, null, -41.2865, 174.7762, 1748735.5531, 5427916.4789)]
        [InlineData(Grid.ITALIAN_GRID_ZONE_1, null, 45.4642, 9.19, 1514881.4906, 5034556.8124)]
        [InlineData(Grid.UTM_ED_50, "30", 40.4168, -3.7038, 440392.1644, 4474463.8345)]
        [InlineData(Grid.UTM_AMG_84, "50", -31.95, 115.86, 392120.3136, 6464390.2107)]
        [InlineData(Grid.FRENCH_GRID_ZONE_4, null, 41.9192, 8.7386, 530797.6275, 178459.5575)]
        [InlineData(Grid.IRISH_GRID_ITM, null, 53.3498, -6.2603, 715826.5066, 734697.5926)]
        [InlineData(Grid.UTM_ED_50_DENMARK, "33", 55.6761, 12.5683, 347160.2767, 6172911.3453)]
        [InlineData(Grid.UTM_NAD_27, "16", 41.8781, -87.6298, 447741.8448, 4636218.7561)]
        [InlineData(Grid.SPCS_27, "5001", 58.3019, -134.4197, 2541152.8364, 2363752.3898)]
        public void GridCoordinatesAndBack(Grid g, string zone, double lat, double lon, double east, double north)
        {
            Position p = At(lat, lon);
            p.Grid = g;
            // Only SPCS zones are set by hand. Other grids derive the zone from the position: for
            // UTM, floor((18.0686 + 180) / 6) + 1 = 34; for DHDN, round(13.405 / 3) = 4. Grids
            // without zones give null.
            if (g >= Grid.SPCS_27 && g <= Grid.SPCS_83) p.Zone = zone;
            Assert.Equal(zone, p.Zone);
            Assert.Equal(east, p.Easting, 0.01);
            Assert.Equal(north, p.Northing, 0.01);

            Position q = new Position();
            q.Grid = g;
            // The zone goes in before the coordinates, as grid coordinates are read within it.
            if (zone != null) q.Zone = zone;
            q.Northing = north;
            q.Easting = east;
            // Setting Easting after Northing leaves Northing as given, to 1 mm.
            Assert.Equal(north, q.Northing, 0.001);
            // Back to WGS 84: the reverse Helmert shift is the EPSG/PROJ approximation (signs reversed),
            // so a shift with large rotations (RT 90: 7") comes back within about 1 cm, not exactly.
            q.Datum = Datum.WGS_84;
            // 2e-7° is about 2.2 cm of latitude (2e-7 × 111 km), room for the approximate reverse
            // shift.
            Assert.Equal(lat, q.Latitude, 2e-7);
            Assert.Equal(lon, q.Longitude, 2e-7);
        }

        [Theory]
        [InlineData(Grid.BRITISH_GRID, Algorithm.TRANSVERSE_MERCATOR, Datum.OSGB_36, 49, -2, 0.9996012717, 400000, -100000, 0, 0, 51.5072, -0.1276)]
        [InlineData(Grid.DHDN, Algorithm.GAUSS, Datum.DHDN_RAUENBERG, 0, 12, 1, 4500000, 0, 0, 0, 52.52, 13.405)]
        [InlineData(Grid.SWISS_GRID, Algorithm.OBLIQUE_MERCATOR, Datum.CH_1903_PLUS, 46.9524055555556, 7.43958333333333, 1, 600000, 200000, 0, 0, 46.5, 8.1)]
        [InlineData(Grid.DUTCH_GRID, Algorithm.STEREOGRAPHIC, Datum.AMERSFOORT, 52.1561605555556, 5.38763888888889, 0.9999079, 155000, 463000, 0, 0, 52.3676, 4.9041)]
        [InlineData(Grid.FRENCH_GRID_ZONE_2, Algorithm.LAMBERT_1SP, Datum.NTF, 46.8, 2.337229166667, 0.99987742, 600000, 200000, 0, 0, 45.7640, 4.8357)]
        [InlineData(Grid.BELGIUM_GRID, Algorithm.LAMBERT_2SP, Datum.BD_72, 90, 4.36748666666667, 1, 150000.013, 5400088.438, 51.1666672333333, 49.8333339, 50.8503, 4.3517)]
        [InlineData(Grid.JTSK_GRID, Algorithm.JTSK_PROJECTION, Datum.JTSK_DATUM, 49.5, 24.8333333333333, 0.9999, 0, 0, 0, 0, 49.1951, 16.6068)]
        public void CustomGridMatchesBuiltIn(Grid g, Algorithm alg, Datum d, double lat0, double lon0, double k, double x0, double y0, double sp1, double sp2, double lat, double lon)
        {
            // The parameters repeat the built-in grid's definition. sp1 and sp2 are zero except in
            // the LAMBERT_2SP row.
            CustomGrid cg = new CustomGrid { Algorithm = alg, Datum = d, LatitudeOfOrigin = lat0, LongitudeOfOrigin = lon0, ScaleFactor = k, FalseEasting = x0, FalseNorthing = y0, LatitudeSP1 = sp1, LatitudeSP2 = sp2 };
            Position p = At(lat, lon), q = At(lat, lon);
            p.Grid = g;
            // CustomGrid must be set before Grid = CUSTOM_GRID; selecting CUSTOM_GRID without one
            // throws.
            q.CustomGrid = cg;
            q.Grid = Grid.CUSTOM_GRID;
            // As with a built-in grid, selecting the custom grid moves the position into that
            // grid's datum.
            Assert.Equal(d, q.Datum);
            Assert.Equal(p.Northing, q.Northing, 1e-6);
            Assert.Equal(p.Easting, q.Easting, 1e-6);
            // Shifting both by the same 1000 m checks the inverse projection too, to 1e-10°.
            q.Easting += 1000;
            p.Easting += 1000;
            Assert.Equal(p.Latitude, q.Latitude, 1e-10);
            Assert.Equal(p.Longitude, q.Longitude, 1e-10);
        }

        [Fact]
        public void ZonesAndSameGrid()
        {
            // UTM zone from longitude, or fixed; the same point read in the neighbouring zone
            Position p = At(59.3293, 18.0686);
            p.Grid = Grid.UTM_NORTH;
            Assert.Equal("34", p.Zone);
            double e34 = p.Easting;
            // Zone 33 (central meridian 15°) puts the point about 3.07° east of it, easting near
            // 675 km. In its own zone 34 (21°) it lies 2.93° west, near 333 km.
            p.Zone = "33";
            Assert.Equal("33", p.Zone);
            Assert.True(p.Easting > 600000 && e34 < 400000);
            Position q = At(59.3293, 18.0686);
            q.Grid = Grid.UTM_NORTH;
            // The same grid also needs the same zone; MakeSameGrid takes over p's fixed zone 33.
            Assert.False(q.IsSameGrid(p));
            q.MakeSameGrid(p);
            Assert.True(q.IsSameGrid(p));
            Assert.Equal(p.Easting, q.Easting, 1e-6);
            // An empty zone goes back to choosing the zone from the longitude.
            p.Zone = "";
            Assert.Equal("34", p.Zone);
            // Setting a grid converts the position into its datum
            q.Grid = Grid.BRITISH_GRID;
            Assert.Equal(Datum.OSGB_36, q.Datum);
            // A grid without zones reports a null Zone.
            Assert.Null(q.Zone);
            // DHDN zone = round(lon/3)
            Position b = At(52.52, 13.405);
            b.Grid = Grid.DHDN;
            Assert.Equal("4", b.Zone);
            Assert.Equal(Datum.DHDN_RAUENBERG, b.Datum);
        }

        [Fact]
        public void WrongGridUseThrows()
        {
            Position p = At(50, 10);
            // The setter rejects these members outright, as well as CUSTOM_GRID without a
            // CustomGrid and values outside the enum.
            Assert.Throws<Exception>(() => p.Grid = Grid.SYSTEM_34);
            Assert.Throws<Exception>(() => p.Grid = Grid.SYSTEM_45);
            Assert.Throws<Exception>(() => p.Grid = Grid.SWEDEN_LINKOPING);
            Assert.Throws<Exception>(() => p.Grid = Grid.CUSTOM_GRID);
            Assert.Throws<Exception>(() => p.Grid = (Grid)77);
            // Failed grid sets leave the grid at NO_GRID, where grid coordinates throw.
            Assert.Throws<Exception>(() => p.Northing);
            Assert.Equal(Grid.NO_GRID, p.Grid);
            p.Grid = Grid.SPCS_83;
            // SPCS_83 is accepted without a zone, but coordinates throw until a valid zone is set;
            // "9999" is not one.
            Assert.Throws<Exception>(() => p.Easting);
            Assert.Throws<Exception>(() => p.Zone = "9999");
            p.Grid = Grid.BRITISH_GRID;
            // A grid without zones refuses any zone.
            Assert.Throws<Exception>(() => p.Zone = "30");
            Assert.Throws<Exception>(() => p.IsSameGrid(null));
        }
    }
}
