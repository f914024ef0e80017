using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Threading;
using GpsToolsNET;
using Xunit;

namespace GpsTools.Tests
{
    public class NmeaTests
    {
        /// <summary>
        /// Both checksums are valid. Sentences derived from them below carry recomputed checksums.
        /// </summary>
        const string GGA = "$GPGGA,123519,4807.038,N,01131.000,E,1,08,0.9,545.4,M,46.9,M,,*47";
        const string RMC = "$GPRMC,123519,A,4807.038,N,01131.000,E,022.4,084.4,230394,003.1,W*6A";

        static gtNmeaSentence Sentence(string s)
        {
            var n = new gtNmeaSentence();
            n.SetSentence(new gtString(s));
            return n;
        }

        static List<string> Parse(gtNmeaParser parser, params string[] writes)
        {
            var found = new List<string>();
            foreach (string w in writes)
            {
                parser.Write(new gtString(w));
                // Parse is true once per complete sentence, so the loop drains everything a write
                // completed. A sentence split over writes comes out after the write that ends it.
                while (parser.Parse())
                    found.Add(parser.ReadSentence().GetSentence(false).NETGetString());
            }
            return found;
        }

        [Fact]
        public void ParserReturnsSentencesFromBytes()
        {
            string bad = RMC.Replace("*6A", "*00");
            var parser = new gtNmeaParser();
            // Leading noise, the "#junk" line and the *00 line are dropped while checksums are
            // mandatory. GGA, split over two writes, still comes out whole and without CRLF.
            var found = Parse(parser, "noise" + GGA.Substring(0, 20), GGA.Substring(20) + "\r\n#junk\r\n", bad + "\r\n" + RMC + "\r\n");
            Assert.Equal(new[] { GGA, RMC }, found);

            // With checksums optional, the wrong *00 comes back replaced by the computed *6A, and
            // a sentence without a checksum gets one appended.
            parser.SetChecksumMandatory(false);
            found = Parse(parser, bad + "\r\n", "$GPGLL,4916.45,N,12311.12,W,225444,A\r\n");
            Assert.Equal(2, found.Count);
            Assert.Equal(RMC, found[0]);
            Assert.StartsWith("$GPGLL,4916.45,N,12311.12,W,225444,A*", found[1]);

            // A parser with a smaller ring wraps at its own size.
            string[] writes = new string[10];
            for (int i = 0; i < writes.Length; i++) writes[i] = GGA + "\r\n";
            // Each write is 65 + 2 = 67 chars, 670 in all, more than 512, so the ring must wrap.
            Assert.Equal(writes.Length, Parse(new gtNmeaParser(512), writes).Count);
        }

        [Fact]
        public void SettingTheAttachedSentenceAgainKeepsIt()
        {
            // Reads a private field by name; if m_destroyed is renamed, GetField returns null and
            // this test fails.
            FieldInfo destroyed = typeof(gtObject).GetField("m_destroyed", BindingFlags.NonPublic | BindingFlags.Instance);
            gtNmeaSentence vtg = Sentence("$GPVTG,054.7,T,034.4,M,005.5,N,010.2,K*48"), gga = Sentence(GGA), rmc = Sentence(RMC),
                gll = Sentence("$GPGLL,4916.45,N,12311.12,W,225444,A");
            var v = new gtNmeaVTG(vtg); var g = new gtNmeaGGA(gga, 1); var r = new gtNmeaRMC(rmc, 1); var l = new gtNmeaGLL(gll, 1);
            foreach (var s in new[] { vtg, gga, rmc, gll }) s.ReleaseObject(); // each part holds the only reference
            // Setting the sentence a part already holds must not release it first; with the only
            // reference gone, that would destroy it.
            v.SetSentence(vtg); g.SetSentence(gga, 1); r.SetSentence(rmc, 1); l.SetSentence(gll, 1);
            foreach (var s in new[] { vtg, gga, rmc, gll }) Assert.Equal(0, destroyed.GetValue(s));
        }

        [Fact]
        public void NmeaSentenceSplitsAndBuilds()
        {
            var s = new NmeaSentence();
            s.Sentence = GGA;
            Assert.Equal("GGA", s.Command);
            Assert.Equal("GPGGA", s.FullCommand);
            // 15 is the command at index 0 plus 14 data fields, counting the two empty ones before
            // the checksum.
            Assert.Equal(15, s.FieldsCount);
            Assert.Equal("4807.038", s.Fields(2));
            Assert.Null(s.Fields(20));
            Assert.Equal(GGA, s.Sentence);

            // Field 6 goes from "1" to "0"; since '1' XOR '0' is 1, the checksum 0x47 becomes
            // 0x46.
            s.SetField(6, "0");
            Assert.Equal("$GPGGA,123519,4807.038,N,01131.000,E,0,08,0.9,545.4,M,46.9,M,,*46", s.Sentence);

            var built = new NmeaSentence();
            // Only the command is set, so the "GP" talker is added and the sentence ends at the
            // last set field.
            built.Command = "GLL";
            built.SetField(1, "4916.45");
            built.SetField(2, "N");
            Assert.Equal("$GPGLL,4916.45,N*3B", built.Sentence);
        }

        [Fact]
        public void GgaAfterRmcTakesTheDateAndGivesA3DFix()
        {
            var rmcFix = new gtGpsFix(Sentence(RMC), 1, null, null);
            // The date field 230394 reads as 23 March 1994.
            Assert.Equal(2, rmcFix.GetFixType());
            Assert.Equal(new DateTime(1994, 3, 23, 12, 35, 19), rmcFix.GetUTC().GetDateTimeNET());

            // GGA carries no date, so it comes from the earlier UTC passed in. 123519 to 123520
            // changes '1' to '2' and '9' to '0'; 0x03 ^ 0x09 = 0x0A, so checksum 0x47 becomes
            // 0x4D.
            var ggaFix = new gtGpsFix(Sentence(GGA.Replace("123519", "123520").Replace("*47", "*4D")), 1, rmcFix.GetPosition(), rmcFix.GetUTC());
            Assert.Equal(3, ggaFix.GetFixType());
            Assert.Equal(new DateTime(1994, 3, 23, 12, 35, 20), ggaFix.GetUTC().GetDateTimeNET());
            var fix = new GpsFix(ggaFix);
            // 4807.038 is 48 + 7.038/60 = 48.1173°; 01131.000 is 11 + 31/60 = 11.516667°.
            Assert.Equal(48.1173, fix.Position.Latitude, 4);
            Assert.Equal(11.516667, fix.Position.Longitude, 5);
            // Altitude is the 545.4 m field alone, without the later 46.9 m field added.
            Assert.Equal(545.4, fix.Position.Altitude(0), 6);

            // Quality 0 gives fix type 0, with the other fields empty.
            var noFix = new gtGpsFix(Sentence("$GPGGA,123519,,,,,0,00,,,M,,M,,*66"), 1, null, null);
            Assert.Equal(0, noFix.GetFixType());
        }

        [Fact]
        public void MovementQualityAndSatellitesFromSentences()
        {
            var rmc = new Movement(new gtMovement(Sentence(RMC)));
            // Unit 0 is the knot value carried in the sentence; units 1 to 3 scale it by the
            // constants shown.
            Assert.Equal(22.4, rmc.Speed(0), 6);
            Assert.Equal(22.4 * 0.51444341959472, rmc.Speed(1), 6);
            Assert.Equal(22.4 * 1.85199631054099, rmc.Speed(2), 6);
            Assert.Equal(22.4 * 1.1507771555, rmc.Speed(3), 6);
            Assert.Equal(84.4, rmc.Heading, 6);
            var vtg = new Movement(new gtMovement(Sentence("$GPVTG,054.7,T,034.4,M,005.5,N,010.2,K*48")));
            // VTG speed comes from the knots field and heading from the true track 54.7, not the
            // magnetic 34.4.
            Assert.Equal(5.5, vtg.Speed(0), 6);
            Assert.Equal(54.7, vtg.Heading, 6);

            var q = new Quality(new gtQuality(Sentence("$GPGSA,A,3,04,05,,09,12,,,24,,,,,2.5,1.3,2.1*39")));
            Assert.Equal(2.5, q.PDOP, 6);
            Assert.Equal(1.3, q.HDOP, 6);
            Assert.Equal(2.1, q.VDOP, 6);
            // Built fields keep the NMEA decimal point under a decimal-comma culture.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var built = Sentence("$GPGSA,A,3");
                new gtQuality(Sentence("$GPGSA,A,3,04,05,,09,12,,,24,,,,,2.5,1.3,2.1*39")).GetSentence(built);
                Assert.Equal("2.5", built.GetField(15).NETGetString());
            }
            finally { Thread.CurrentThread.CurrentCulture = culture; }

            string gsv1 = "$GPGSV,2,1,08,01,40,083,46,02,17,308,41,12,07,344,39,14,22,228,45*75";
            string gsv2 = "$GPGSV,2,2,08,15,10,100,30,16,05,050,20,17,60,270,40,18,30,180,35*7C";
            var sats = new gtSatellites();
            // Build is true only when the last message of the set (2 of 2) arrives; two messages
            // of four satellites make 8.
            Assert.False(sats.Build(Sentence(gsv1)));
            Assert.True(sats.Build(Sentence(gsv2)));
            var pub = new Satellites(sats);
            Assert.Equal(8, pub.Count);
            // Item is 1-based: the third listed satellite is 12, at azimuth 344.
            Assert.Equal(12, pub.Item(3).ID);
            Assert.Equal(344, pub.Item(3).Azimuth);

            var broken = new gtSatellites();
            Assert.False(broken.Build(Sentence(gsv1)));
            // Repeating message 1 starts the set over; the count stays 0 until a complete set
            // follows.
            Assert.False(broken.Build(Sentence(gsv1)));
            Assert.Equal(0, broken.GetCount());
            Assert.False(broken.Build(Sentence(gsv1)));
            Assert.True(broken.Build(Sentence(gsv2)));
            Assert.Equal(8, broken.GetCount());
        }
    }
}
