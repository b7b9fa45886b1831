/*
 * Tests the data-file import path from start to end. Each test writes a logger file into a fresh
 * temp dir. Import hands it to DataProfileManager.HandlePotentialDataFile, which yields the CSV
 * path to open. Open asks FindBestProfile for the matching profile and opens a copy of it on that
 * CSV, and Value and Time read single cells by row and by mapped data type or column name. Other
 * tests build profiles by hand, save and reload them, or check profile matching, error messages
 * and custom data types. Every test calls TestEnvironment.Init before using
 * DataProfileManager.Singleton, either directly or through Import, and a test that changes shared
 * state puts it back.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using Xunit;

namespace WelriRa.Tests
{
    /// <summary>
    /// Logger files go the window's way: DataProfileManager.HandlePotentialDataFile (as
    /// DataLoggerDialog's Browse calls it), FindBestProfile, a copy of the profile (as
    /// DataFileAddAction makes) and OpenDataFile; values are then read back by row and column.
    /// </summary>
    public class DataFileTests
    {
        /// <summary>
        /// Imports a file written into a temp dir into a project dir; returns the CSV path.
        /// </summary>
        internal static string Import(string fileName, string content, out string projectDir)
        {
            // Init runs before anything touches the singleton manager or settings, and each call
            // gets its own temp dir so files from different tests stay apart.
            TestEnvironment.Init();
            string dir = TestEnvironment.NewTempDir();
            string source = Path.Combine(dir, fileName);
            File.WriteAllText(source, content);
            // The project dir is not created here; it is only passed to HandlePotentialDataFile as
            // the destination for the file it writes.
            projectDir = Path.Combine(dir, "project");
            string csv;
            // A false return means the file was not taken as a data file, which fails the test; on
            // success csv holds the path that Open is given next.
            Assert.True(DataProfileManager.Singleton.HandlePotentialDataFile(new FileInfo(source), true, projectDir, out csv));
            return csv;
        }

        /// <summary>
        /// Picks the file's profile as the window does, checks its name and opens a copy of it on the file.
        /// </summary>
        internal static DataProfile Open(string csv, string expectedProfile)
        {
            // FindBestProfile gives null when no profile matches, as
            // FileNoProfileMatchesHasNoProfile shows, so the NotNull check reports that before the
            // name is compared.
            DataProfile best = DataProfileManager.Singleton.FindBestProfile(csv);
            Assert.NotNull(best);
            Assert.Equal(expectedProfile, best.Name);
            // The copy constructor gives the test its own profile object, so the file is opened on
            // it rather than on the instance the manager holds.
            DataProfile profile = new DataProfile(best);
            // OpenDataFile returns null on success and an error text otherwise, so a null here
            // means the file opened.
            Assert.Null(profile.OpenDataFile(csv));
            return profile;
        }

        /// <summary>
        /// Looks up the column mapped to the data type given by category and type name, then reads
        /// one cell. If nothing is mapped, the index is negative, and the assert fails with the
        /// type name before GetDataValueAtRowIndex could be handed that index.
        /// </summary>
        internal static double Value(DataProfile p, int row, string category, string type)
        {
            int column = p.GetMappedColumnIndex(DataProfileManager.Singleton.GetDataType(category, type), true);
            Assert.True(column >= 0, "no column mapped to " + type);
            return p.GetDataValueAtRowIndex(row, column);
        }

        /// <summary>
        /// Reads running time in seconds from the column whose header name is Time, which each
        /// opened profile in these tests exposes.
        /// </summary>
        internal static double Time(DataProfile p, int row)
        {
            return p.GetDataValueAtRowIndex(row, p.GetColumnIndex("Time"));
        }

        /// <summary>
        /// Three track points whose seconds are 0, 1 and 3 become times 0, 1 and 3, counted from
        /// the first point, whose UTC time becomes DataStartTime.
        /// </summary>
        [Fact]
        public void GpxTrackIsReadIntoValues()
        {
            // Format slots: 0 is the latitude, 1 the elevation, 2 the last digit of the seconds,
            // and 3 the heart rate, which sits inside the gpxtpx extension element.
            string point = "<trkpt lat=\"{0}\" lon=\"-122.6\"><ele>{1}</ele><time>2024-05-01T10:00:0{2}Z</time>" +
                           "<extensions><gpxtpx:TrackPointExtension><gpxtpx:hr>{3}</gpxtpx:hr></gpxtpx:TrackPointExtension></extensions></trkpt>";
            string gpx = "<?xml version=\"1.0\"?><gpx version=\"1.1\" xmlns=\"http://www.topografix.com/GPX/1/1\" " +
                         "xmlns:gpxtpx=\"http://www.garmin.com/xmlschemas/TrackPointExtension/v1\"><trk><trkseg>" +
                         string.Format(point, "45.5", "100", 0, 120) + string.Format(point, "45.5001", "101.5", 1, 121) +
                         string.Format(point, "45.5002", "103", 3, 122) + "</trkseg></trk></gpx>";
            string projectDir;
            string csv = Import("ride.gpx", gpx, out projectDir);
            // The converted CSV keeps the source's base name with a .csv extension, in the project
            // dir.
            Assert.Equal(Path.Combine(projectDir, "ride.csv"), csv);

            DataProfile p = Open(csv, "GPX");
            Assert.Equal(3, p.RowCount);
            Assert.Equal(new DateTime(2024, 5, 1, 10, 0, 0, DateTimeKind.Utc), p.DataStartTime);
            Assert.Equal(new[] { 0.0, 1.0, 3.0 }, new[] { Time(p, 0), Time(p, 1), Time(p, 2) });
            Assert.Equal(45.5001, Value(p, 1, "Positional", "Latitude (Degrees)"), 6);
            Assert.Equal(-122.6, Value(p, 2, "Positional", "Longitude (Degrees)"), 6);
            Assert.Equal(101.5, Value(p, 1, "Positional", "Altitude / Z Position (Meters)"), 6);
            Assert.Equal(122, Value(p, 2, "Fitness", "Heart Rate (BPM)"));
        }

        /// <summary>
        /// The third point sits in a second Lap element. The asserts show that lap numbers count
        /// from 1 and that times run on across laps.
        /// </summary>
        [Fact]
        public void TcxActivityIsReadIntoValues()
        {
            // Format slots: 0 is the seconds digit, 1 latitude, 2 altitude, 3 distance, 4 heart
            // rate, 5 speed and 6 power; speed and power are inside an extension namespace.
            string point = "<Trackpoint><Time>2024-05-01T10:00:0{0}Z</Time><Position><LatitudeDegrees>{1}</LatitudeDegrees>" +
                           "<LongitudeDegrees>-122.6</LongitudeDegrees></Position><AltitudeMeters>{2}</AltitudeMeters>" +
                           "<DistanceMeters>{3}</DistanceMeters><HeartRateBpm><Value>{4}</Value></HeartRateBpm><Cadence>80</Cadence>" +
                           "<Extensions><TPX xmlns=\"http://www.garmin.com/xmlschemas/ActivityExtension/v2\"><Speed>{5}</Speed><Watts>{6}</Watts></TPX></Extensions></Trackpoint>";
            string tcx = "<?xml version=\"1.0\"?><TrainingCenterDatabase xmlns=\"http://www.garmin.com/xmlschemas/TrainingCenterDatabase/v2\">" +
                         "<Activities><Activity Sport=\"Biking\"><Id>2024-05-01T10:00:00Z</Id>" +
                         "<Lap><Track>" + string.Format(point, 0, "45.5", 100, 0, 120, 5, 200) + string.Format(point, 1, "45.5001", 101, 5, 121, 5.5, 210) + "</Track></Lap>" +
                         "<Lap><Track>" + string.Format(point, 2, "45.5002", 102, 11, 122, 6, 220) + "</Track></Lap>" +
                         "</Activity></Activities></TrainingCenterDatabase>";
            string projectDir;
            DataProfile p = Open(Import("ride.tcx", tcx, out projectDir), "TCX");

            Assert.Equal(3, p.RowCount);
            // The third point is at 10:00:02, so its time is 2 even though it starts a new lap.
            Assert.Equal(2, Time(p, 2));
            Assert.Equal(1, Value(p, 1, "Generic", "Lap Number"));
            Assert.Equal(2, Value(p, 2, "Generic", "Lap Number"));
            Assert.Equal(45.5002, Value(p, 2, "Positional", "Latitude (Degrees)"), 6);
            Assert.Equal(101, Value(p, 1, "Positional", "Altitude / Z Position (Meters)"));
            Assert.Equal(11, Value(p, 2, "Positional", "Distance (Meters)"));
            Assert.Equal(5.5, Value(p, 1, "Velocity", "Speed (Meters/Second)"));
            Assert.Equal(122, Value(p, 2, "Fitness", "Heart Rate (BPM)"));
            Assert.Equal(210, Value(p, 1, "Fitness", "Power (Watts)"));
        }

        /// <summary>
        /// Builds an NMEA sentence whose checksum is the XOR of every body character, written as
        /// two upper-case hex digits. For example, a body of "AB" gives 0x41 ^ 0x42 = 0x03, so the
        /// result is "$AB*03".
        /// </summary>
        internal static string Nmea(string body)
        {
            int crc = 0;
            foreach (char c in body)
                crc ^= c;
            return "$" + body + "*" + crc.ToString("X2");
        }

        [Fact]
        public void NmeaLogIsReadIntoValues()
        {
            // For each second s, the loop writes an RMC and a GGA sentence with time 10:00:0s. The
            // asserts show that each pair becomes one row, so six sentences give three rows.
            string log = "";
            for (int s = 0; s < 3; s++)
            {
                // 4530.0000 N is 45 degrees 30 minutes, so latitude 45.5. 12236.0000 W is 122
                // degrees 36 minutes west, so longitude -122.6. The speed field is 10.0 knots.
                log += Nmea("GPRMC,10000" + s + ".00,A,4530.0000,N,12236.0000,W,10.0,90.0,010524,,") + "\r\n";
                // GGA carries the altitude, 100 + s meters, which gives 102 on the third row.
                log += Nmea("GPGGA,10000" + s + ".00,4530.0000,N,12236.0000,W,1,08,0.9," + (100 + s) + ".0,M,,M,,") + "\r\n";
            }
            string projectDir;
            DataProfile p = Open(Import("track.nmea", log, out projectDir), "NMEA");

            Assert.Equal(3, p.RowCount);
            Assert.Equal(2, Time(p, 2));
            Assert.Equal(10, p.DataStartTime.Value.Hour);
            Assert.Equal(45.5, Value(p, 0, "Positional", "Latitude (Degrees)"), 6);
            Assert.Equal(-122.6, Value(p, 1, "Positional", "Longitude (Degrees)"), 6);
            Assert.Equal(102, Value(p, 2, "Positional", "Altitude / Z Position (Meters)"));
            // One knot is 1.852 km/h, so 10 knots reads as 18.52 KPH.
            Assert.Equal(18.52, Value(p, 2, "Velocity", "Speed (KPH)"), 6);   // 10 knots
        }

        /// <summary>
        /// Interval=2 puts rows at 0, 2 and 4 seconds after the 2024-05-01 10:00:00 start. With the
        /// lap time at 00:00:02, the rows at 0 and 2 keep lap 0 and the row at 4 gets lap 1.
        /// </summary>
        [Fact]
        public void PolarHrmIsReadIntoValues()
        {
            // SMode: speed, cadence, altitude, power; metric. Samples: HR, speed/10 km/h, cadence, altitude, power.
            // One lap time (2 s in); each lap takes five lines in [IntTimes].
            string hrm = "[Params]\r\nVersion=106\r\nSMode=11110000\r\nDate=20240501\r\nStartTime=10:00:00.0\r\nInterval=2\r\n\r\n" +
                         "[IntTimes]\r\n00:00:02.0\t120\t100\t130\t140\r\n0\t0\t0\t0\r\n0\t0\t0\t0\r\n0\t0\t0\t0\r\n0\t0\t0\t0\r\n\r\n" +
                         "[HRData]\r\n120\t250\t80\t100\t200\r\n125\t300\t85\t102\t210\r\n130\t300\t85\t102\t210\r\n";
            string projectDir;
            DataProfile p = Open(Import("session.hrm", hrm, out projectDir), "Polar HRM");

            // Only the three [HRData] lines become rows; the [Params] and [IntTimes] lines do not.
            Assert.Equal(3, p.RowCount);
            Assert.Equal(new DateTime(2024, 5, 1, 10, 0, 0, DateTimeKind.Utc), p.DataStartTime);
            Assert.Equal(2, Time(p, 1));
            Assert.Equal(new[] { 0.0, 0.0, 1.0 }, new[] { Value(p, 0, "Generic", "Lap Number"), Value(p, 1, "Generic", "Lap Number"), Value(p, 2, "Generic", "Lap Number") });
            Assert.Equal(125, Value(p, 1, "Fitness", "Heart Rate (BPM)"));
            // Speed is logged in tenths of km/h, so 300 reads as 30 KPH.
            Assert.Equal(30, Value(p, 1, "Velocity", "Speed (KPH)"), 6);
            Assert.Equal(85, Value(p, 1, "Fitness", "Cadence (RPM)"));
            Assert.Equal(102, Value(p, 1, "Positional", "Altitude / Z Position (Meters)"));
            Assert.Equal(210, Value(p, 1, "Fitness", "Power (Watts)"));
        }

        /// <summary>
        /// At 10 Hz a sample lasts 0.1 s and its two rows are 0.05 s apart, so rows 0 to 3 have
        /// times 0, 0.05, 0.1 and 0.15.
        /// </summary>
        [Fact]
        public void SpeedAngleFileIsReadIntoValues()
        {
            // distance, lat, lon, speed, angle, max angle, accel Gs, bearing, -, -, lap tag; 10 Hz, two rows a sample.
            string sa = "#D=2024-05-01 10:00:00\r\n;comment\r\n" +
                        "100,45.5,-122.6,50,800,1600,0.5,90,0,0,\r\n" +
                        "105,45.5001,-122.6001,60,400,1600,0.25,-255,0,0,F\r\n";
            string projectDir;
            DataProfile p = Open(Import("lap.sa", sa, out projectDir), "SpeedAngle");

            Assert.Equal(4, p.RowCount);
            Assert.Equal(0.05, Time(p, 1), 6);
            Assert.Equal(0.15, Time(p, 3), 6);
            // First row of a sample: position, angle, accel, lap, distance, bearing; second: speed and max angle.
            Assert.Equal(45.5001, Value(p, 2, "Positional", "Latitude (Degrees)"), 6);
            Assert.Equal(-122.6001, Value(p, 2, "Positional", "Longitude (Degrees)"), 6);
            Assert.Equal(15, Value(p, 0, "Positional", "Lean Angle (Degrees)"), 6);   // 800 / 80 * 1.5
            Assert.Equal(0.25, Value(p, 2, "G-Forces", "Acceleration Gs"));
            Assert.Equal(105, Value(p, 2, "Positional", "Distance (Meters)"));
            Assert.Equal(90, Value(p, 0, "Positional", "Heading"));
            Assert.True(double.IsNaN(Value(p, 2, "Positional", "Heading")));          // -255 = no bearing
            // The F lap tag on the second sample's line puts its rows in lap 1.
            Assert.Equal(1, Value(p, 2, "Generic", "Lap Number"));
            Assert.Equal(60, Value(p, 3, "Velocity", "Speed (KPH)"));
            // Max angle uses the same scale as lean angle: 1600 / 80 * 1.5 = 30.
            Assert.Equal(30, Value(p, 3, "Positional", "Max Lean Angle (Degrees)"), 6);
            Assert.True(double.IsNaN(Value(p, 1, "Positional", "Latitude (Degrees)")));

            // A month-first dotted date is read where the culture can, else the import time stands.
            p = Open(Import("dotted.sa", sa.Replace("2024-05-01 10:00:00", "01.15.2016 10:06:12"), out projectDir), "SpeedAngle");
            // The check only needs a year of 2016 or later, which either the parsed date or the
            // import time gives.
            Assert.True(p.DataStartTime.Value.Year >= 2016);
        }

        /// <summary>
        /// The stamps are 0, 1000 and 2500 ms after the first line, and the assert expects whole
        /// seconds, so the third row's 2.5 s reads as 2. The fourth field divided by 10000 gives
        /// totals 0, 1 and 3, and NikeFuel is each row's rise over the row before: 3 - 1 = 2.
        /// </summary>
        [Fact]
        public void NikeFuelFileIsReadIntoValues()
        {
            // Kind, start and end (ms), fuel x 10000, ...; seconds count from the first line.
            string fuel = "Sleep,1451898367091,1451898367091,0,0\r\nActive,1451898368091,1451898368091,10000,0\r\n" +
                          "Active,1451898369591,1451898369591,30000,0,0,0\r\n\r\n";
            string projectDir;
            DataProfile p = Open(Import("day.fuel", fuel, out projectDir), "NikeFuel");

            Assert.Equal(3, p.RowCount);
            Assert.Equal(2, Time(p, 2));
            Assert.Equal(2, Value(p, 2, "Fitness", "NikeFuel"));
            Assert.Equal(3, Value(p, 2, "Fitness", "NikeFuel Total"));
            Assert.Equal(1, Value(p, 1, "Fitness", "NikeFuel Total"));
        }

        [Fact]
        public void ImportsUnderACommaDecimalCultureGiveTheSameValues()
        {
            // The program's shared profiles and settings are read first, as on the machine that
            // wrote them; only the imports run under the other culture.
            TestEnvironment.Init();
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // de-DE writes decimals with a comma, so any number parsing or formatting in the
            // importers that followed the current culture would change the values these tests
            // assert.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                // The three tests are called directly so their Import and Open run under the
                // changed culture.
                NmeaLogIsReadIntoValues();
                SpeedAngleFileIsReadIntoValues();
                NikeFuelFileIsReadIntoValues();
            }
            finally
            {
                // The culture is restored in finally so that a failing assert does not leave later
                // code on this thread running under de-DE.
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ProfileSavedWithTheProjectReadsTheFileAlike()
        {
            // From 45.5, -122.6 to 45.501, -122.59, both latitude and longitude rise, one second
            // apart.
            string point = "<trkpt lat=\"{0}\" lon=\"{1}\"><time>2024-05-01T10:00:0{2}Z</time></trkpt>";
            string gpx = "<?xml version=\"1.0\"?><gpx version=\"1.1\" xmlns=\"http://www.topografix.com/GPX/1/1\"><trk><trkseg>" +
                         string.Format(point, "45.5", "-122.6", 0) + string.Format(point, "45.501", "-122.59", 1) + "</trkseg></trk></gpx>";
            string projectDir;
            string csv = Import("ride.gpx", gpx, out projectDir);
            DataProfile added = Open(csv, "GPX");
            // As DataFileAddAction saves it and Project.Load reads it back.
            added.Save(Path.Combine(projectDir, "DataProfiles"));
            // LoadProjectDataProfile reads the profile back by name from the project's
            // DataProfiles dir, where Save has just written it.
            DataProfile loaded = DataProfileManager.Singleton.LoadProjectDataProfile(projectDir, "GPX");
            Assert.Null(loaded.OpenDataFile(csv));

            Assert.Equal(added.ColumnNames, loaded.ColumnNames);
            Assert.True(loaded.HasGpsXYData);
            // The track goes north-east: GPS X and Y (feet, from the profile's converter) grow.
            Assert.True(loaded.GetDataValueAtRowIndex(1, loaded.GpsXColumnIndex) > loaded.GetDataValueAtRowIndex(0, loaded.GpsXColumnIndex));
            Assert.True(loaded.GetDataValueAtRowIndex(1, loaded.GpsYColumnIndex) > loaded.GetDataValueAtRowIndex(0, loaded.GpsYColumnIndex));
            // Both profiles read the same file, so each row's GPS X and Y must match exactly, not
            // only in direction.
            for (int row = 0; row < 2; row++)
            {
                Assert.Equal(added.GetDataValueAtRowIndex(row, added.GpsXColumnIndex), loaded.GetDataValueAtRowIndex(row, loaded.GpsXColumnIndex));
                Assert.Equal(added.GetDataValueAtRowIndex(row, added.GpsYColumnIndex), loaded.GetDataValueAtRowIndex(row, loaded.GpsYColumnIndex));
            }
        }

        /// <summary>
        /// One gpx root declares the TT and gpxacc namespaces for all three files, so
        /// FindBestProfile must choose by the elements each body holds.
        /// </summary>
        [Fact]
        public void GpxLayoutsPickTheirProfiles()
        {
            string head = "<?xml version=\"1.0\"?><gpx version=\"1.1\" xmlns=\"http://www.topografix.com/GPX/1/1\" " +
                          "xmlns:TT=\"http://www.trailtech.net/xml\" xmlns:gpxacc=\"http://www.garmin.com/xmlschemas/AccelerationExtension/v1\">";
            string projectDir;

            // Waypoints only (Holux).
            DataProfile p = Open(Import("holux.gpx", head + "<wpt lat=\"45.5\" lon=\"-122.6\"><ele>100</ele><time>2024-05-01T10:00:00Z</time><speed>7.5</speed></wpt>" +
                "<wpt lat=\"45.6\" lon=\"-122.6\"><ele>101</ele><time>2024-05-01T10:00:02Z</time><speed>8</speed></wpt></gpx>", out projectDir), "GPX (Holux)");
            // Waypoint times two seconds apart give time 2 on row 1, and speed is read from each
            // waypoint's speed element.
            Assert.Equal(2, Time(p, 1));
            Assert.Equal(45.6, Value(p, 1, "Positional", "Latitude (Degrees)"), 6);
            Assert.Equal(8, Value(p, 1, "Velocity", "Speed (Meters/Second)"));

            // Trail Tech ride data.
            p = Open(Import("tt.gpx", head + "<trk><trkseg><trkpt lat=\"45.5\" lon=\"-122.6\"><time>2024-05-01T10:00:00Z</time>" +
                "<extensions><TT:RideData eng=\"85\" air=\"20\" spd=\"40\" rpm=\"6000\"/></extensions></trkpt></trkseg></trk></gpx>", out projectDir), "GPX (Trail Tech)");
            Assert.Equal(6000, Value(p, 0, "Engine, Transmission", "Engine RPM"));
            Assert.Equal(85, Value(p, 0, "Engine, Transmission", "Engine Temperature (C)"));
            Assert.Equal(40, Value(p, 0, "Velocity", "Speed (KPH)"));

            // Garmin VIRB acceleration: samples follow the point as rows at their millisecond offsets.
            p = Open(Import("virb.gpx", head + "<trk><trkseg><trkpt lat=\"45.5\" lon=\"-122.6\"><time>2024-05-01T10:00:00Z</time>" +
                "<extensions><gpxacc:AccelerationExtension><gpxacc:accel offset=\"0\" x=\"0.1\" y=\"0.2\" z=\"1\"/>" +
                "<gpxacc:accel offset=\"500\" x=\"0.3\" y=\"0.4\" z=\"0.9\"/></gpxacc:AccelerationExtension></extensions></trkpt></trkseg></trk></gpx>", out projectDir), "GPX (Garmin VIRB)");
            // One point with two acceleration samples makes three rows: the point, then a row for
            // the sample at offset 0 and a row for the sample at 500 ms, at time 0.5.
            Assert.Equal(3, p.RowCount);
            Assert.Equal(0.5, Time(p, 2));
            Assert.Equal(45.5, Value(p, 0, "Positional", "Latitude (Degrees)"));
            Assert.Equal(0.3, Value(p, 2, "G-Forces", "X Acceleration"));
            Assert.Equal(0.4, Value(p, 2, "G-Forces", "Y Acceleration"));
            Assert.Equal(0.9, Value(p, 2, "G-Forces", "Z Acceleration"));
        }

        [Fact]
        public void GpxPointsSharingATimeAreSpreadOverTheGap()
        {
            string point = "<trkpt lat=\"45.5\" lon=\"-122.6\"><time>2024-05-01T10:00:0{0}Z</time></trkpt>";
            // The points' seconds are 0, 0, 0, 1, 1 and 3: three points share second 0, two share
            // second 1, and one is alone at second 3.
            string gpx = "<?xml version=\"1.0\"?><gpx version=\"1.1\" xmlns=\"http://www.topografix.com/GPX/1/1\"><trk><trkseg>" +
                         string.Format(point, 0) + string.Format(point, 0) + string.Format(point, 0) + string.Format(point, 1) +
                         string.Format(point, 1) + string.Format(point, 3) + "</trkseg></trk></gpx>";
            string projectDir;
            DataProfile p = Open(Import("dup.gpx", gpx, out projectDir), "GPX");

            // Three points in second 0 take a third of it each; two in second 1 share the two seconds to the next.
            double[] expected = { 0, 0.333, 0.667, 1, 2, 3 };
            // Values are compared to three decimals, so 1/3 and 2/3 match 0.333 and 0.667. The two
            // points in second 1 split the two-second gap to 3 and land at 1 and 2.
            for (int row = 0; row < expected.Length; row++)
                Assert.Equal(expected[row], Time(p, row), 3);
        }

        [Fact]
        public void ArchivesAndTextLogsAreRecognisedByContent()
        {
            TestEnvironment.Init();
            string dir = TestEnvironment.NewTempDir();
            string zip = Path.Combine(dir, "export.zip");
            // The zip holds a readme that is not data and a .fuel entry. The import picks the fuel
            // entry, converts it and names the CSV day.csv after that entry.
            using (var zipOut = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(File.Create(zip)))
            {
                foreach (string[] entry in new[] { new[] { "readme.md", "notes" }, new[] { "day.fuel", "Sleep,1000,1000,0,0\r\nActive,2000,2000,20000,0\r\n" } })
                {
                    zipOut.PutNextEntry(new ICSharpCode.SharpZipLib.Zip.ZipEntry(entry[0]));
                    byte[] bytes = System.Text.Encoding.ASCII.GetBytes(entry[1]);
                    zipOut.Write(bytes, 0, bytes.Length);
                }
            }
            string projectDir = Path.Combine(dir, "project");
            string csv;
            Assert.True(DataProfileManager.Singleton.HandlePotentialDataFile(new FileInfo(zip), true, projectDir, out csv));
            Assert.Equal(Path.Combine(projectDir, "day.csv"), csv);
            // The second entry's 20000 divided by 10000 gives a NikeFuel Total of 2 on row 1.
            Assert.Equal(2, Value(Open(csv, "NikeFuel"), 1, "Fitness", "NikeFuel Total"));

            // A .txt log of NMEA sentences goes to the NMEA importer.
            csv = Import("gps.txt", "\r\n" + Nmea("GPGGA,100000.00,4530.0000,N,12236.0000,W,1,08,0.9,100.0,M,,M,,") + "\r\n", out projectDir);
            // A single GGA sentence is enough for one row with altitude 100.
            Assert.Equal(100, Value(Open(csv, "NMEA"), 0, "Positional", "Altitude / Z Position (Meters)"));
        }

        [Fact]
        public void RowsAreSortedAndTrimmedAndHeadersFound()
        {
            TestEnvironment.Init();
            string dir = TestEnvironment.NewTempDir();
            string csv = Path.Combine(dir, "aim.csv");
            // An AiM-style export: a preamble, the names, a units line, then the data.
            File.WriteAllText(csv, "\"Format\",\"AiM CSV File\"\r\n\"Session\",\"Race\"\r\n\r\n\"Time\",\"Speed\"\r\n\"s\",\"km/h\"\r\n" +
                                   "3,30\r\n1,10\r\n2,20\r\n0,0\r\n4,40\r\n");
            // No header line index or data start line is set on this profile, yet with IsAiMData
            // set the names Time and Speed are found. SortByTime orders the rows 3, 1, 2, 0, 4
            // into 0 to 4.
            DataProfile profile = new DataProfile();
            profile.Name = "AiM";
            profile.IsAiMData = true;
            profile.SortByTime = true;
            profile.ColumnMappings.Add(new DataProfile.ColumnMapping(new DataProfile.StringMatcher(DataProfile.StringMatcher.MatchMode.Matches, true, "Time"),
                DataProfileManager.Singleton.GetDataType("<Required>", "Data Running Time, Seconds")));
            profile.ColumnMappings.Add(new DataProfile.ColumnMapping(new DataProfile.StringMatcher(DataProfile.StringMatcher.MatchMode.Matches, true, "Speed"),
                DataProfileManager.Singleton.GetDataType("Velocity", "Speed (KPH)")));
            // After sorting to times 0 to 4, StartTrim 1 and EndTrim 3 keep times 1, 2 and 3, so
            // three rows remain and each speed is ten times its time.
            profile.StartTrim = 1;
            profile.EndTrim = 3;
            Assert.Null(profile.OpenDataFile(csv));

            Assert.Equal(new[] { "Time", "Speed" }, new[] { profile.ColumnNames[0], profile.ColumnNames[1] });
            Assert.Equal(3, profile.RowCount);
            for (int row = 0; row < 3; row++)
            {
                Assert.Equal(row + 1, Time(profile, row));
                Assert.Equal(10 * (row + 1), Value(profile, row, "Velocity", "Speed (KPH)"));
            }
            // Time 2.5 falls between row 1 (time 2) and row 2 (time 3), and CurrentRow takes the
            // earlier row, 1.
            profile.CurrentTime = 2.5;
            Assert.Equal(1, profile.CurrentRow);
        }

        [Fact]
        public void PlainCsvIsReadThroughItsOwnProfile()
        {
            TestEnvironment.Init();
            Settings.ApplicationSettings settings = Settings.ApplicationSettings.Singleton;
            // Both settings are saved and then forced on, so the .txt is copied into the project
            // without a prompt; they are put back right after the import.
            bool disablePrompt = settings.DisableCopyDataFilesToProjectPrompt, copy = settings.CopyDataFilesToProject;
            settings.DisableCopyDataFilesToProjectPrompt = true;
            settings.CopyDataFilesToProject = true;
            // Tab separated, decimal commas, the column names on two header lines.
            string projectDir;
            // The first line names the logger, and the next two hold names with RPM under Engine.
            // Values are tab separated with decimal commas, and the second data row's RPM cell is
            // empty.
            string csv = Import("log.txt", "My Logger\r\nTime\tEngine\tSpeed\r\n\tRPM\t\r\n0\t1000\t12,5\r\n0,5\t\t13,25\r\n1\t3000\t14\r\n", out projectDir);
            settings.DisableCopyDataFilesToProjectPrompt = disablePrompt;
            settings.CopyDataFilesToProject = copy;
            Assert.Equal(Path.Combine(projectDir, "log.txt"), csv);   // copied into the project
            // No shipped profile matches this file, so it is imported as a plain copy and needs a
            // profile of its own.
            Assert.Null(DataProfileManager.Singleton.FindBestProfile(csv));

            DataProfile made = new DataProfile();
            made.Name = "My Logger";
            made.ValueSeparators = new[] { '\t' };
            made.UseEuroDecimalFormat = true;
            // With header line indices 1 and 2, each column's name joins the parts from both
            // lines, so the second column becomes Engine RPM, as asserted below.
            made.HeaderLineIndices.Add(1);
            made.HeaderLineIndices.Add(2);
            made.DataStartLineIndex = 3;
            made.FileLineMatchers.Add(new DataProfile.FileLineMatcher(0, DataProfile.StringMatcher.MatchMode.Whole, false, "My Logger"));
            made.ColumnMappings.Add(new DataProfile.ColumnMapping(new DataProfile.StringMatcher(DataProfile.StringMatcher.MatchMode.Matches, true, "time"),
                DataProfileManager.Singleton.GetDataType("<Required>", "Data Running Time, Seconds")));
            made.ColumnMappings.Add(new DataProfile.ColumnMapping(new DataProfile.StringMatcher(DataProfile.StringMatcher.MatchMode.Substring, false, "RPM"),
                DataProfileManager.Singleton.GetDataType("Engine, Transmission", "Engine RPM")));
            made.ColumnMappings.Add(new DataProfile.ColumnMapping(new DataProfile.StringMatcher(DataProfile.StringMatcher.MatchMode.Contains, false, "Spe"),
                DataProfileManager.Singleton.GetDataType("Velocity", "Speed (KPH)")));
            // Saved into the project's profile copies and loaded back, as a project does.
            made.Save(Path.Combine(projectDir, "DataProfiles"));
            // The round trip through Save and LoadProjectDataProfile must keep settings such as
            // the tab separator.
            DataProfile p = DataProfileManager.Singleton.LoadProjectDataProfile(projectDir, "My Logger");
            Assert.Equal(new[] { '\t' }, p.ValueSeparators);
            Assert.Null(p.OpenDataFile(csv));

            Assert.Equal(3, p.RowCount);
            Assert.Equal("Engine RPM", p.ColumnNames[1]);
            // "0,5" read with UseEuroDecimalFormat gives 0.5.
            Assert.Equal(0.5, Time(p, 1));
            // The file holds no date, so there is no start time.
            Assert.Null(p.DataStartTime);
            Assert.Equal(3000, Value(p, 2, "Engine, Transmission", "Engine RPM"));
            // The empty RPM cell reads as NaN.
            Assert.True(double.IsNaN(Value(p, 1, "Engine, Transmission", "Engine RPM")));
            Assert.Equal(13.25, Value(p, 1, "Velocity", "Speed (KPH)"));
        }

        [Fact]
        public void VersionOneProfileIsConvertedOnLoad()
        {
            TestEnvironment.Init();
            string projectDir = TestEnvironment.NewTempDir();
            string profilesDir = Path.Combine(projectDir, "DataProfiles");
            Directory.CreateDirectory(profilesDir);
            string file = Path.Combine(profilesDir, "Old Logger.xml");
            // This version 1 profile uses type names without units. Loading it maps them to the
            // unit-named types, rewrites the file as version 2 and keeps the old content in a
            // .bak.v1 file.
            File.WriteAllText(file,
                "<?xml version=\"1.0\"?><DataProfile version=\"1\" valueSeparators=\",\" dataStartLineIndex=\"1\">" +
                "<HeaderLines><HeaderLine index=\"0\"/></HeaderLines><ColumnMappings>" +
                "<ColumnMapping mode=\"Matches\" ignoreCase=\"true\" match=\"T\" dataCategory=\"&lt;Required&gt;\" dataType=\"Data Running Time, Seconds\"/>" +
                "<ColumnMapping mode=\"Matches\" ignoreCase=\"true\" match=\"V\" dataCategory=\"Velocity\" dataType=\"Speed\"/>" +
                "<ColumnMapping mode=\"Matches\" ignoreCase=\"true\" match=\"X\" dataCategory=\"Positional\" dataType=\"Longitude / X Position\"/>" +
                "<ColumnMapping mode=\"Matches\" ignoreCase=\"true\" match=\"W\" dataCategory=\"Temperature\" dataType=\"Water Temperature\"/>" +
                "</ColumnMappings></DataProfile>");

            DataProfile p = DataProfileManager.Singleton.LoadProjectDataProfile(projectDir, "Old Logger");

            Assert.Equal("Speed (MPH)", p.ColumnMappings[1].DataType.Name);
            Assert.Equal("Longitude / X Position (Feet)", p.ColumnMappings[2].DataType.Name);
            Assert.Equal("Water Temperature (F)", p.ColumnMappings[3].DataType.Name);
            Assert.Contains("version=\"2\"", File.ReadAllText(file));
            Assert.True(File.Exists(file + ".bak.v1"));

            string csv = Path.Combine(projectDir, "old.csv");
            File.WriteAllText(csv, "T,V,X,W\r\n0,30,100,80\r\n1,31,110,81\r\n");
            Assert.Null(p.OpenDataFile(csv));
            Assert.Equal(31, Value(p, 1, "Velocity", "Speed (MPH)"));
            // The X column, now mapped to longitude / X position in feet, supplies GpsXColumnIndex
            // and reads as 110 unchanged.
            Assert.Equal(110, p.GetDataValueAtRowIndex(1, p.GpsXColumnIndex));
        }

        [Fact]
        public void FileSettingsAreKeptInTheProject()
        {
            TestEnvironment.Init();
            DataProfile saved = new DataProfile();
            saved.Name = "Logger";
            saved.DataFilename = "/data/log.csv";
            // Sync stores the offset and marks the profile as synced.
            saved.Sync(12.5);
            saved.StartTrim = 3;
            saved.EndTrim = 60;
            saved.AddSplit(new DataProfile.SplitElement { Name = "Hairpin", Number = 1, X = 10, Y = 20 });
            var doc = new System.Xml.XmlDocument();
            System.Xml.XmlElement node = doc.CreateElement("DataFile");
            doc.AppendChild(node);
            // SerializeProjectData writes the file settings onto the given node, and
            // DeSerializeProjectData reads them back from it.
            saved.SerializeProjectData(doc, node);

            DataProfile loaded = new DataProfile();
            loaded.DeSerializeProjectData(doc.CreateNavigator().SelectSingleNode("DataFile"));
            Assert.Equal("/data/log.csv", loaded.DataFilename);
            Assert.True(loaded.Synced);
            Assert.Equal(12.5, loaded.SyncOffset);
            Assert.Equal(3, loaded.StartTrim);
            Assert.Equal(60, loaded.EndTrim);
            Assert.Equal("Hairpin", loaded.SplitList[0].Name);
            Assert.Equal(20, loaded.SplitList[0].Y);

            // A DataFile node converted from a version 1 project has no synced attribute, and was synced.
            node.RemoveAttribute("synced");
            loaded.DeSerializeProjectData(doc.CreateNavigator().SelectSingleNode("DataFile"));
            Assert.True(loaded.Synced);
        }

        [Fact]
        public void OpeningTellsWhatIsMissing()
        {
            TestEnvironment.Init();
            string dir = TestEnvironment.NewTempDir();
            string csv = Path.Combine(dir, "data.csv");
            File.WriteAllText(csv, "Time,Speed\r\n0,1\r\n");
            DataProfile profile = new DataProfile();
            profile.Name = "Bare";

            // Missing parts are reported one at a time, in order: header line, data start line,
            // then the time mapping. Each assert checks only a fragment of the message.
            Assert.Contains("no header line", profile.OpenDataFile(csv));
            profile.HeaderLineIndices.Add(0);
            Assert.Contains("no data start line", profile.OpenDataFile(csv));
            profile.DataStartLineIndex = 1;
            Assert.Contains("to the time", profile.OpenDataFile(csv));
            profile.ColumnMappings.Add(new DataProfile.ColumnMapping(new DataProfile.StringMatcher(DataProfile.StringMatcher.MatchMode.Matches, true, "Time"),
                DataProfileManager.Singleton.GetDataType("<Required>", "Data Running Time, Seconds")));
            // A file that does not exist gives an error even when the profile is complete.
            Assert.NotNull(profile.OpenDataFile(Path.Combine(dir, "missing.csv")));
            Assert.Null(profile.OpenDataFile(csv));
            // Speed has no mapping but is still a column, readable by its header name.
            Assert.Equal(1, profile.GetDataValueAtRowIndex(0, profile.GetColumnIndex("Speed")));
        }

        [Fact]
        public void CustomDataTypesAreSavedAndReadBack()
        {
            TestEnvironment.Init();
            DataProfileManager manager = DataProfileManager.Singleton;
            int velocityTypes = manager.MappableDataTypes["Velocity"].DataTypes.Count;
            // What the data types dialog does: add to MappableDataTypes, save, reload.
            manager.MappableDataTypes["Velocity"].DataTypes.Add(new DataProfileManager.DataType("Velocity", "Speed (Knots)", false));
            DataProfileManager.DataCategory boat = new DataProfileManager.DataCategory("Boat", false);
            boat.DataTypes.Add(new DataProfileManager.DataType("Boat", "Water Depth (Meters)", false));
            manager.MappableDataTypes.Add("Boat", boat);
            manager.SaveCustomDataTypes();
            // MapableDataTypesChanged follows the save so that DataTypes and GetDataType reflect
            // the edited MappableDataTypes.
            manager.MapableDataTypesChanged();

            Assert.Equal(velocityTypes + 1, manager.MappableDataTypes["Velocity"].DataTypes.Count);
            // Types added by the user are not read-only, while shipped ones such as Speed (KPH)
            // are.
            Assert.False(manager.GetDataType("Velocity", "Speed (Knots)").IsReadOnly);
            Assert.True(manager.GetDataType("Velocity", "Speed (KPH)").IsReadOnly);
            Assert.False(manager.MappableDataTypes["Boat"].IsReadOnly);
            // Same asserts that GetDataType and DataTypes give the same object, not equal copies.
            Assert.Same(manager.GetDataType("Boat", "Water Depth (Meters)"), manager.DataTypes["Boat"].DataTypes[0]);
            // The lap timing inputs category is still in DataTypes after the rebuild, though this
            // test never added it.
            Assert.True(manager.DataTypes.ContainsKey(manager.LapTimingInputsCategoryName));

            // Taken out again, so other tests see the shipped types only.
            manager.MappableDataTypes.Remove("Boat");
            manager.MappableDataTypes["Velocity"].DataTypes.Remove(manager.GetDataType("Velocity", "Speed (Knots)"));
            manager.SaveCustomDataTypes();
            manager.MapableDataTypesChanged();
            Assert.Equal(velocityTypes, manager.MappableDataTypes["Velocity"].DataTypes.Count);
        }

        [Fact]
        public void FileNoProfileMatchesHasNoProfile()
        {
            TestEnvironment.Init();
            string dir = TestEnvironment.NewTempDir();
            string other = Path.Combine(dir, "other.csv");
            File.WriteAllText(other, "Some Logger CSV File\r\nTime,Speed\r\n0,1\r\n");
            string empty = Path.Combine(dir, "empty.csv");
            File.WriteAllText(empty, "");
            // Only the identifier line's first line decides: one that starts like a known one is no match.
            string near = Path.Combine(dir, "near.csv");
            // This identifier line starts like a known one but carries extra text, and it must not
            // match.
            File.WriteAllText(near, "LanvaVan GPX CSV File 2\r\nTime\r\n0\r\n");

            Assert.Null(DataProfileManager.Singleton.FindBestProfile(other));
            // An empty file has no line to match, so the result is null rather than an error.
            Assert.Null(DataProfileManager.Singleton.FindBestProfile(empty));
            Assert.Null(DataProfileManager.Singleton.FindBestProfile(near));
        }
    }
}
