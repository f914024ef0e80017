using System;
using GpsToolsNET;
using Xunit;

namespace GpsTools.Tests
{
    // Reference values: cs2cs (PROJ 9.1) with the same ellipsoids and +towgs84 shifts (rotations
    // of coordinate-frame shifts negated), and geod on a sphere of radius 6371008.8 m.
    public class PositionTests
    {
        /// <summary>
        /// The datum is set before the coordinates, so the values are taken in that datum and not
        /// converted.
        /// </summary>
        private static Position At(double lat, double lon, Datum d = Datum.WGS_84)
        {
            Position p = new Position();
            p.Datum = d;
            p.Latitude = lat;
            p.Longitude = lon;
            return p;
        }

        [Theory]
        // London to OSGB 36 (position vector): +ellps=airy +towgs84=446.448,-125.157,542.06,0.15,0.247,0.842,-20.489
        [InlineData(51.5072, -0.1276, Datum.OSGB_36, 51.506689564, -0.125993510)]
        // Stockholm to RT 90 (coordinate frame): +ellps=bessel +towgs84=414.1,41.3,603.1,-0.855,2.141,-7.023,0
        [InlineData(59.3293, 18.0686, Datum.RT_90, 59.329789246, 18.072048335)]
        // Chicago to NAD 27 CONUS: +ellps=clrk66 +towgs84=-8,160,176
        [InlineData(41.8781, -87.6298, Datum.NAD_27_US_CONUS, 41.878085902, -87.629783422)]
        public void SetDatumConvertsAndBack(double lat, double lon, Datum d, double lat2, double lon2)
        {
            Position p = At(lat, lon);
            p.Datum = d;
            Assert.Equal(d, p.Datum);
            Assert.Equal(lat2, p.Latitude, 1e-8);
            Assert.Equal(lon2, p.Longitude, 1e-8);
            p.Datum = Datum.WGS_84;
            // 1e-7° is about 1.1 cm of latitude.
            Assert.Equal(lat, p.Latitude, 1e-7);
            Assert.Equal(lon, p.Longitude, 1e-7);
            // The shift changes height on the way out, but the way back returns it to 0 within 1
            // cm.
            Assert.Equal(0, p.Altitude(0), 1e-2);
        }

        [Fact]
        public void CustomDatumConvertsAndBack()
        {
            // +a=6378160 +rf=298.25 +towgs84=-120,-50,140,1.5,-2,3,5
            CustomDatum cd = new CustomDatum { SemiMajorAxis = 6378160, InverseFlattening = 298.25, DX = -120, DY = -50, DZ = 140, RX = 1.5, RY = -2, RZ = 3, DS = 5 };
            Position p = At(-33.8688, 151.2093);
            // CustomDatum must be set before CUSTOM_DATUM is selected; otherwise the datum setter
            // throws.
            p.CustomDatum = cd;
            p.Datum = Datum.CUSTOM_DATUM;
            Assert.Equal(-33.869974311, p.Latitude, 1e-8);
            Assert.Equal(151.207790308, p.Longitude, 1e-8);
            Position q = At(-33.8688, 151.2093);
            Assert.False(q.IsSameDatum(p));
            // MakeSameDatum converts q into p's custom datum, after which both agree to 1e-10°.
            q.MakeSameDatum(p);
            Assert.True(q.IsSameDatum(p));
            Assert.Equal(p.Latitude, q.Latitude, 1e-10);
            p.Datum = Datum.WGS_84;
            Assert.Equal(-33.8688, p.Latitude, 1e-7);
            Assert.Equal(151.2093, p.Longitude, 1e-7);
            // Compare goes by parameter values, not by reference.
            Assert.True(cd.Compare(new CustomDatum { SemiMajorAxis = 6378160, InverseFlattening = 298.25, DX = -120, DY = -50, DZ = 140, RX = 1.5, RY = -2, RZ = 3, DS = 5 }));
            Assert.False(cd.Compare(new CustomDatum()));
        }

        [Fact]
        public void WrongUseThrows()
        {
            Position p = At(50, 10);
            Assert.Throws<Exception>(() => p.Datum = (Datum)99);
            Assert.Throws<Exception>(() => p.Datum = Datum.CUSTOM_DATUM); // no CustomDatum set
            // A failed datum set leaves WGS_84 in place.
            Assert.Equal(Datum.WGS_84, p.Datum);
            Assert.Throws<Exception>(() => p.Distance(null, DistanceMethod.GREAT_CIRCLE_DISTANCE));
            Assert.Throws<Exception>(() => p.Distance(At(51, 11), 9));
            Assert.Throws<Exception>(() => p.Bearing(At(51, 11), 0));
            Assert.Throws<Exception>(() => p.Move(1, 1, 7));
            Assert.Throws<Exception>(() => p.IsSameDatum(null));
            // Rejected here: latitude degrees above 90, 60 minutes, and a latitude hemisphere on a
            // longitude.
            Assert.Throws<Exception>(() => p.SetLatitudeDMS(91, 0, 0, "N"));
            Assert.Throws<Exception>(() => p.SetLongitudeDMS(10, 60, 0, "E"));
            Assert.Throws<Exception>(() => p.SetLongitudeDMS(10, 0, 0, "N"));
            // Format 7 and altitude unit 2 lie outside the values used elsewhere here, formats 0
            // to 2 and units 0 to 1.
            Assert.Throws<Exception>(() => p.LatitudeString(7));
            Assert.Throws<Exception>(() => p.Altitude(2));
            Assert.Throws<Exception>(() => new CustomDatum().SemiMajorAxis = -1);
            // None of the failed calls moved the position.
            Assert.Equal(50, p.Latitude, 1e-12);
        }

        [Theory]
        [InlineData(-33.8688, 151.2093, 33, 52, 7.68, "S", 151, 12, 33.48, "E", "-33.868800", "33°52.1280'S", "33°52'07.68\"S", "151°12.5580'E")]
        [InlineData(40.7128, -74.0060, 40, 42, 46.08, "N", 74, 0, 21.6, "W", "40.712800", "40°42.7680'N", "40°42'46.08\"N", "74°00.3600'W")]
        public void DmsAndStrings(double lat, double lon, short d, short m, double s, string h, short ld, short lm, double ls, string lh, string s0, string s1, string s2, string lon1)
        {
            Position p = new Position();
            // 33°52'07.68" = 33 + 52/60 + 7.68/3600 = 33.8688, and "S" makes it negative.
            p.SetLatitudeDMS(d, m, s, h);
            p.SetLongitudeDMS(ld, lm, ls, lh);
            Assert.Equal(lat, p.Latitude, 1e-10);
            Assert.Equal(lon, p.Longitude, 1e-10);
            short d2, m2; double s3; string h2;
            p.LatitudeDMS(out d2, out m2, out s3, out h2);
            Assert.Equal(new object[] { d, m, h }, new object[] { d2, m2, h2 });
            Assert.Equal(s, s3, 1e-6);
            p.LongitudeDMS(out d2, out m2, out s3, out h2);
            Assert.Equal(new object[] { ld, lm, lh }, new object[] { d2, m2, h2 });
            Assert.Equal(ls, s3, 1e-6);
            // Format 0 is signed degrees to 6 places, 1 is decimal minutes (52 + 7.68/60 =
            // 52.1280'), and 2 is seconds to 2 places.
            Assert.Equal(new[] { s0, s1, s2, lon1 }, new[] { p.LatitudeString(0), p.LatitudeString(1), p.LatitudeString(2), p.LongitudeString(1) });
        }

        [Fact]
        public void AltitudeUnitsAndModifiedCount()
        {
            Position p = new Position();
            int c = p.ModifiedCount;
            // Unit 1 is feet: 1000 × 0.3048 = 304.8 m.
            p.SetAltitude(1000, 1);
            Assert.Equal(304.8, p.Altitude(0), 1e-9);
            Assert.Equal(1000, p.Altitude(1), 1e-9);
            p.Latitude = 1;
            p.Datum = Datum.ED_50;
            // Each of the three setter calls adds exactly one.
            Assert.Equal(c + 3, p.ModifiedCount);
        }

        [Theory]
        // Paris - New York, London - Paris, Sydney - Auckland: geod on the sphere (distance, forward azimuth)
        [InlineData(48.8566, 2.3522, 40.7128, -74.0060, 5837248.967, 291.793863)]
        [InlineData(51.5072, -0.1276, 48.8566, 2.3522, 343530.340, 148.115775)]
        [InlineData(-33.8688, 151.2093, -36.8485, 174.7633, 2155901.304, 105.575654)]
        public void GreatCircleDistanceAndBearing(double lat1, double lon1, double lat2, double lon2, double dist, double bearing)
        {
            Position a = At(lat1, lon1), b = At(lat2, lon2);
            Assert.Equal(dist, a.Distance(b, DistanceMethod.GREAT_CIRCLE_DISTANCE), 1e-2);
            // The radians method gives the metre distance over the sphere radius 6371008.8 m,
            // while the bearing stays in degrees for both methods.
            Assert.Equal(dist / 6371008.8, a.Distance(b, DistanceMethod.GREAT_CIRCLE_DISTANCE_RADIANS), 1e-9);
            Assert.Equal(bearing, a.Bearing(b, DistanceMethod.GREAT_CIRCLE_DISTANCE), 1e-5);
            Assert.Equal(bearing, a.Bearing(b, DistanceMethod.GREAT_CIRCLE_DISTANCE_RADIANS), 1e-5);
        }

        [Fact]
        public void PythagorasFlatAndOnGrid()
        {
            // Flat: dn = R dlat, de = R cos(mean lat) dlon
            Position a = At(51.5072, -0.1276), b = At(48.8566, 2.3522);
            // dn = 6371008.8 × -2.6506° in radians ≈ -294.7 km and de = R × cos 50.18° × 2.4798° ≈
            // 176.6 km. √(dn² + de²) ≈ 343.58 km, and the bearing is 180 - atan(176.6/294.7) ≈
            // 149.07°.
            Assert.Equal(343577.5444, a.Distance(b, DistanceMethod.PYTHAGORAS), 1e-3);
            Assert.Equal(149.074631, a.Bearing(b, DistanceMethod.PYTHAGORAS), 1e-5);
            // On a grid: differences of grid coordinates, the other position taken into the same grid and zone
            a.Grid = Grid.UTM_NORTH;
            double n = a.Northing, e = a.Easting;
            Position c = At(51.5072, -0.1276);
            c.Move(3000, 90, DistanceMethod.GREAT_CIRCLE_DISTANCE);
            c.Grid = Grid.UTM_NORTH;
            // London at -0.1276 lies in UTM zone 30, and so does c, 3 km east, so zone 30 gives
            // the differences in a's grid.
            c.Zone = "30";
            double dn = c.Northing - n, de = c.Easting - e;
            // Moving c to zone 31 leaves the result unchanged, because Distance takes c into a's
            // grid and zone first.
            c.Zone = "31";
            Assert.Equal(Math.Sqrt(dn * dn + de * de), a.Distance(c, DistanceMethod.PYTHAGORAS), 1e-6);
            // On the grid, 100 m at 30° is 100 cos 30° = 86.60 m north and 100 sin 30° = 50 m
            // east.
            a.Move(100, 30, DistanceMethod.PYTHAGORAS);
            Assert.Equal(n + 100 * Math.Cos(Math.PI / 6), a.Northing, 1e-4);
            Assert.Equal(e + 50, a.Easting, 1e-4);
        }

        [Fact]
        public void MoveAndWayBack()
        {
            // geod: London, azimuth 148.115775, 343530.340 m reaches Paris; back azimuth -29.97890558
            Position p = At(51.5072, -0.1276);
            p.Move(343530.340, 148.115775, DistanceMethod.GREAT_CIRCLE_DISTANCE);
            Assert.Equal(48.85659999, p.Latitude, 1e-6);
            Assert.Equal(2.35219997, p.Longitude, 1e-6);
            // The back azimuth -29.98° is passed as 330.02°.
            p.Move(343530.340, 360 - 29.97890558, DistanceMethod.GREAT_CIRCLE_DISTANCE);
            Assert.Equal(51.5072, p.Latitude, 1e-6);
            Assert.Equal(-0.1276, p.Longitude, 1e-6);
            // The radians method takes the distance as an angle, metres over 6371008.8.
            p.Move(343530.340 / 6371008.8, 148.115775, DistanceMethod.GREAT_CIRCLE_DISTANCE_RADIANS);
            Assert.Equal(48.8566, p.Latitude, 1e-6);
            Position q = At(10, 179.9);
            // 50 km at 80° from 179.9°E at latitude 10 is about 0.45° of longitude, past 180, so
            // the longitude wraps to about -179.65.
            q.Move(50000, 80, DistanceMethod.PYTHAGORAS);
            Assert.True(q.Longitude < -179);
            q.Move(50000, 260, DistanceMethod.PYTHAGORAS);
            Assert.Equal(10, q.Latitude, 1e-3);
            Assert.Equal(179.9, q.Longitude, 1e-9);
        }
    }
}
