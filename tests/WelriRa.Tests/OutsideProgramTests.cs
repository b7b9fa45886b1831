/*
 * Runs outside programs and reads what they produce through the import path of DataFileTests. Node
 * encodes a FIT file for HandlePotentialDataFile to convert. ffmpeg builds small videos with GPS
 * subtitles, with a data track, or with nothing embedded, and the programs at the xdata and
 * DataTool paths from ApplicationSettings extract CSVs. Dialog reaches the extraction dialogs'
 * static detection methods by reflection, and tests call them in the window's detection order
 * before extracting. Run asserts each program's exit code, so a missing or failing tool fails the
 * test and shows its output.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using WelriRa.DataLoggers;
using WelriRa.Settings;
using Xunit;

namespace WelriRa.Tests
{
    /// <summary>
    /// Jobs handed to outside programs: the FIT converter (stubs/FIT2LanvaVanCSV, on Garmin's SDK),
    /// ffmpeg for Contour GPS subtitles, xdata (DalteNo) and DataTool (GoPro) stand-ins in stubs/.
    /// Videos are made with ffmpeg; each extraction's CSV is read through FindBestProfile's profile.
    /// </summary>
    public class OutsideProgramTests
    {
        /// <summary>
        /// Runs a program to its end (it must succeed) and returns its output. VideoTests uses it too.
        /// </summary>
        internal static string Run(string program, string arguments)
        {
            using (Process p = new Process())
            {
                p.StartInfo.FileName = program;
                p.StartInfo.Arguments = arguments;
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.RedirectStandardError = true;
                p.Start();
                // Standard error is drained by a task while standard output is read here, so a
                // program that fills one pipe cannot stall while the other is being read.
                var error = p.StandardError.ReadToEndAsync();
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                // A nonzero exit fails the test with the command line followed by both outputs.
                Assert.True(p.ExitCode == 0, program + " " + arguments + ":\n" + output + error.Result);
                return output.Trim();
            }
        }

        private static string FFMpeg
        {
            // The ffmpeg path comes from the shared application settings.
            get { return ApplicationSettings.Singleton.FFMpegPath; }
        }

        /// <summary>
        /// Calls a detection step of an extraction dialog. The dialogs derive from WPF's Window,
        /// which the tests do not compile against, so the static methods are reached by name.
        /// </summary>
        private static object Dialog(string dialog, string method, object[] args)
        {
            // GetType with throwOnError true throws on a wrong dialog name instead of returning
            // null. GetMethod finds the public method by name, and Invoke with a null target calls
            // it as a static method.
            Type type = typeof(DataProfile).Assembly.GetType("WelriRa.DataLoggers." + dialog, true);
            return type.GetMethod(method).Invoke(null, args);
        }

        private static bool HasContourGPSData(string video)
        {
            return (bool)Dialog("ContourGPSExtractionDialog", "VideoHasContourGPSData", new object[] { video });
        }

        private static bool HasGPMFData(string video)
        {
            return (bool)Dialog("GPMFExtractionDialog", "VideoHasGPMFData", new object[] { video });
        }

        /// <summary>
        /// CSVExtractionDialog.GetDalteNoeVideoDataFileID: { found, unique ID, has aux data, has CAN data }.
        /// </summary>
        private static object[] DalteNoID(string video)
        {
            // Invoke copies the values of ref and out parameters back into args, so after the call
            // slots 1 to 3 hold the ID and the two flags.
            object[] args = { video, null, false, false };
            return new object[] { Dialog("CSVExtractionDialog", "GetDalteNoeVideoDataFileID", args), args[1], args[2], args[3] };
        }

        [Fact]
        public void FitFileIsConvertedAndReadIntoValues()
        {
            TestEnvironment.Init();
            string dir = TestEnvironment.NewTempDir();
            string script = Path.Combine(dir, "make.mjs");
            string sdk = Path.Combine(TestEnvironment.RepoRoot, "stubs", "FIT2LanvaVanCSV", "node_modules", "@garmin", "fitsdk", "src", "index.js");
            // The FIT SDK module is imported from the converter's node_modules, with its path
            // given as a file URI for the ES module import.
            File.WriteAllText(script,
                "import { Encoder, Profile } from '" + new Uri(sdk).AbsoluteUri + "';\n" +
                "import fs from 'fs';\n" +
                "const t0 = new Date(Date.UTC(2024, 4, 1, 10, 0, 0));\n" +
                "const e = new Encoder();\n" +
                "e.onMesg(Profile.MesgNum.FILE_ID, { manufacturer: 'development', product: 1, timeCreated: t0, type: 'activity' });\n" +
                "for (let i = 0; i < 5; i++) {\n" +
                "  e.onMesg(Profile.MesgNum.RECORD, { timestamp: new Date(t0.getTime() + i * 1000),\n" +
                "    positionLat: Math.round((45.5 + i * 0.0001) * 2 ** 31 / 180), positionLong: Math.round(-122.6 * 2 ** 31 / 180),\n" +
                "    altitude: 100 + i, distance: 5 * i, speed: 5, heartRate: 120 + i, cadence: 80, power: 200 + i, temperature: 21 });\n" +
                "}\n" +
                "fs.writeFileSync(process.argv[2], e.close());\n");
            string fit = Path.Combine(dir, "ride.fit");
            // The quoted FIT path becomes process.argv[2], where the script writes the encoded
            // file.
            Run("node", "\"" + script + "\" \"" + fit + "\"");

            string projectDir = Path.Combine(dir, "project");
            string csv;
            Assert.True(DataProfileManager.Singleton.HandlePotentialDataFile(new FileInfo(fit), true, projectDir, out csv));
            Assert.Equal(Path.Combine(projectDir, "ride.csv"), csv);

            DataProfile p = DataFileTests.Open(csv, "FIT");
            Assert.Equal(5, p.RowCount);
            Assert.Equal(new DateTime(2024, 5, 1, 10, 0, 0, DateTimeKind.Utc), p.DataStartTime);
            // Five records one second apart put the last one at time 4.
            Assert.Equal(4, DataFileTests.Time(p, 4));
            Assert.Equal(45.5002, DataFileTests.Value(p, 2, "Positional", "Latitude (Degrees)"), 5);
            Assert.Equal(-122.6, DataFileTests.Value(p, 2, "Positional", "Longitude (Degrees)"), 5);
            Assert.Equal(103, DataFileTests.Value(p, 3, "Positional", "Altitude / Z Position (Meters)"), 6);
            // Distance is 5 * i meters, which gives 10 for row 2.
            Assert.Equal(10, DataFileTests.Value(p, 2, "Positional", "Distance (Meters)"), 6);
            Assert.Equal(5, DataFileTests.Value(p, 2, "Velocity", "Speed (Meters/Second)"), 6);
            Assert.Equal(124, DataFileTests.Value(p, 4, "Fitness", "Heart Rate (BPM)"));
            Assert.Equal(80, DataFileTests.Value(p, 4, "Fitness", "Cadence (RPM)"));
            Assert.Equal(201, DataFileTests.Value(p, 1, "Fitness", "Power (Watts)"));
            Assert.Equal(21, DataFileTests.Value(p, 1, "Temperature", "Air Temperature (C)"));
        }

        [Fact]
        public void ContourVideoGpsIsExtractedAndImported()
        {
            TestEnvironment.Init();
            string dir = TestEnvironment.NewTempDir();
            // An ASS subtitle script with one Dialogue event per second, whose text holds an RMC
            // and a GGA sentence separated by \N.
            StringBuilder ass = new StringBuilder("[Script Info]\nScriptType: v4.00+\n\n[V4+ Styles]\n" +
                "Format: Name, Fontname, Fontsize, PrimaryColour, SecondaryColour, OutlineColour, BackColour, Bold, Italic, Underline, StrikeOut, ScaleX, ScaleY, Spacing, Angle, BorderStyle, Outline, Shadow, Alignment, MarginL, MarginR, MarginV, Encoding\n" +
                "Style: Default,Arial,20,&H00FFFFFF,&H000000FF,&H00000000,&H00000000,0,0,0,0,100,100,0,0,1,1,0,2,10,10,10,1\n\n" +
                "[Events]\nFormat: Layer, Start, End, Style, Name, MarginL, MarginR, MarginV, Effect, Text\n");
            for (int s = 0; s < 5; s++)
            {
                ass.Append("Dialogue: 0,0:00:0" + s + ".00,0:00:0" + (s + 1) + ".00,Default,,0,0,0,,")
                   .Append(DataFileTests.Nmea("GPRMC,10000" + s + ".00,A,4530.0000,N,12236.0000,W,10.0,90.0,010524,,") + "\\N")
                   .Append(DataFileTests.Nmea("GPGGA,10000" + s + ".00,4530.0000,N,12236.0000,W,1,08,0.9," + (100 + s) + ".0,M,,M,,") + "\\N\n");
            }
            File.WriteAllText(Path.Combine(dir, "nmea.ass"), ass.ToString());
            // A second subtitle file, in SRT form, carries the start date and time on its DT:
            // line.
            File.WriteAllText(Path.Combine(dir, "info.srt"), "1\n00:00:00,000 --> 00:00:05,000\nDT:2024/05/01 10:00:00.000\n");
            string video = Path.Combine(dir, "contour.mp4");
            // ffmpeg muxes 5 s of black video, silent audio and both subtitle files, encoded as
            // mov_text, into an MP4.
            Run(FFMpeg, "-f lavfi -i color=c=black:s=64x64:d=5 -f lavfi -i anullsrc=r=8000:cl=mono -i \"" + Path.Combine(dir, "nmea.ass") +
                "\" -i \"" + Path.Combine(dir, "info.srt") + "\" -map 0:v -map 1:a -map 2 -map 3 -t 5 -c:v libx264 -c:a aac -c:s mov_text \"" + video + "\"");

            // The window's detection order: not a DalteNo video, then Contour.
            Assert.False((bool)DalteNoID(video)[0]);
            Assert.True(HasContourGPSData(video));
            // The start time comes back as local time; converted to UTC it equals the DT line's
            // 10:00:00.
            DateTime? start = (DateTime?)Dialog("ContourGPSExtractionDialog", "GetContourGPSStartTime", new object[] { video });
            Assert.Equal(new DateTime(2024, 5, 1, 10, 0, 0), start.Value.ToUniversalTime());

            // ContourGPSExtractionDialog's extraction, with its arguments, into the project dir.
            string projectDir = Path.Combine(dir, "project");
            Directory.CreateDirectory(projectDir);
            string nmea = Path.Combine(projectDir, "contour.nmea");
            // Video and audio are dropped and the subtitle data is copied out raw into the .nmea
            // file, which the importer then converts using the start time.
            Run(FFMpeg, "-y -i \"" + video + "\" -an -vn -bsf:s mov2textsub -scodec copy -f rawvideo \"" + nmea + "\"");
            string csv = NMEAImporter.ConvertNMEAFileToCSV(new FileInfo(nmea), projectDir, true, start);

            DataProfile p = DataFileTests.Open(csv, "Contour GPS");
            Assert.Equal(5, p.RowCount);
            Assert.Equal(new DateTime(2024, 5, 1, 10, 0, 0, DateTimeKind.Utc), p.DataStartTime);
            Assert.Equal(4, DataFileTests.Time(p, 4));
            Assert.Equal(45.5, DataFileTests.Value(p, 3, "Positional", "Latitude (Degrees)"), 6);
            Assert.Equal(-122.6, DataFileTests.Value(p, 3, "Positional", "Longitude (Degrees)"), 6);
            Assert.Equal(104, DataFileTests.Value(p, 4, "Positional", "Altitude / Z Position (Meters)"));
            Assert.Equal(18.52, DataFileTests.Value(p, 4, "Velocity", "Speed (KPH)"), 6);

            // Start dates on either side of daylight saving time keep the logged UTC times.
            string zone = Environment.GetEnvironmentVariable("TZ");
            Environment.SetEnvironmentVariable("TZ", "America/New_York");
            TimeZoneInfo.ClearCachedData();
            try
            {
                foreach (int month in new[] { 1, 7 })
                {
                    DateTime day = new DateTime(2024, month, 15, 10, 0, 0, DateTimeKind.Utc);
                    csv = NMEAImporter.ConvertNMEAFileToCSV(new FileInfo(nmea), projectDir, true, day.ToLocalTime());
                    Assert.Equal(day, DataFileTests.Open(csv, "Contour GPS").DataStartTime);
                }
            }
            finally
            {
                // TZ is restored, and the cache cleared again, so later tests see the machine's
                // own zone.
                Environment.SetEnvironmentVariable("TZ", zone);
                TimeZoneInfo.ClearCachedData();
            }
        }

        [Fact]
        public void DalteNoExtractionIsMergedWithItsObdData()
        {
            TestEnvironment.Init();
            string dir = TestEnvironment.NewTempDir();
            string video = Path.Combine(dir, "clip 1.mp4");
            // The video is 64 zero bytes. The asserts that follow depend on the .xdata.csv and
            // .xdata-obd2.csv files written beside it.
            File.WriteAllBytes(video, new byte[64]);
            File.WriteAllText(video + ".xdata.csv", "Unique ID: CAM0042_20240501100000\nTime,Latitude,Longitude,Altitude,Speed\n" +
                "0,45.5,-122.6,100,50\n1,45.5001,-122.6,101,52\n2,45.5002,-122.6,102,54\n");
            File.WriteAllText(video + ".xdata-obd2.csv", "Time,Engine RPM,Throttle Position,Coolant Temperature,Vehicle Speed\n" +
                "0.5,3000,20,90,49\n1.5,3500,40,91,53\n");

            // The result is: found, the unique ID from the first line of .xdata.csv, aux data
            // present, and no CAN data.
            Assert.Equal(new object[] { true, "CAM0042_20240501100000", true, false }, DalteNoID(video));

            // CSVExtractionDialog's xdata run, with its arguments, into the project dir, then its
            // merge of the aux track, whose result goes on to the project.
            string projectDir = Path.Combine(dir, "project");
            Directory.CreateDirectory(projectDir);
            string main = Path.Combine(projectDir, "clip 1.csv");
            // The whole /Csv: argument is quoted because the path contains a space.
            Run(ApplicationSettings.Singleton.XDataPath, "/Progress /aux:obd2 \"/Csv:" + main + "\" \"" + video + "\"");
            Assert.Equal("DalteNo", DataProfileManager.Singleton.FindBestProfile(main).Name);
            // Without an OBD-II file nothing is merged.
            Assert.Equal(main, DataMerger.MergeData(main, Path.Combine(projectDir, "none.csv")));
            // MergeAuxData writes the merged CSV beside the main one, with _WITH_OBD-II added to
            // its name.
            string merged = (string)Dialog("CSVExtractionDialog", "MergeAuxData", new object[] { main });
            Assert.Equal(Path.Combine(projectDir, "clip 1_WITH_OBD-II.csv"), merged);

            DataProfile p = DataFileTests.Open(merged, "DalteNo with OBD-II");
            Assert.Equal("CAM0042_20240501100000", p.UniqueID);
            Assert.Equal(new DateTime(2024, 5, 1, 10, 0, 0, DateTimeKind.Utc), p.DataStartTime);
            // Main and OBD-II rows in time order, each with only its own values.
            Assert.Equal(5, p.RowCount);
            // Main rows at 0, 1 and 2 and OBD-II rows at 0.5 and 1.5 interleave by time.
            Assert.Equal(new[] { 0, 0.5, 1, 1.5, 2 }, new[] { DataFileTests.Time(p, 0), DataFileTests.Time(p, 1), DataFileTests.Time(p, 2), DataFileTests.Time(p, 3), DataFileTests.Time(p, 4) });
            Assert.Equal(45.5001, DataFileTests.Value(p, 2, "Positional", "Latitude (Degrees)"), 6);
            Assert.Equal(54, DataFileTests.Value(p, 4, "Velocity", "Speed (KPH)"));
            Assert.Equal(3500, DataFileTests.Value(p, 3, "Engine, Transmission", "Engine RPM"));
            Assert.Equal(20, DataFileTests.Value(p, 1, "Steering, Throttle, Brakes", "Throttle Position"));
            Assert.Equal(53, DataFileTests.Value(p, 3, "Velocity", "Wheel Speed Combined All"));
            // Row 2 is a main row, so its OBD-II columns are NaN; row 1 is an OBD-II row, so its
            // position is NaN.
            Assert.True(double.IsNaN(DataFileTests.Value(p, 2, "Engine, Transmission", "Engine RPM")));
            Assert.True(double.IsNaN(DataFileTests.Value(p, 1, "Positional", "Latitude (Degrees)")));
        }

        [Fact]
        public void GoProTelemetryIsExtracted()
        {
            TestEnvironment.Init();
            string dir = TestEnvironment.NewTempDir();
            // Random seeded with 1 gives the same 400 bytes on every run. ffmpeg stores them as a
            // data track with the gpmd tag and the handler_name metadata.
            byte[] gpmf = new byte[400];
            new Random(1).NextBytes(gpmf);
            File.WriteAllBytes(Path.Combine(dir, "g.bin"), gpmf);
            string video = Path.Combine(dir, "GOPR0001.MP4");
            Run(FFMpeg, "-f lavfi -i color=c=black:s=64x64:d=2 -f data -i \"" + Path.Combine(dir, "g.bin") +
                "\" -map 0:v -map 1 -c:v libx264 -c:d copy -f mov -tag:d gpmd -metadata:s:d:0 handler_name=\"GoPro MET\" \"" + video + "\"");
            // These rows, in the file named after the video plus .gpmf.csv, are what the extracted
            // CSV is expected to hold.
            File.WriteAllText(video + ".gpmf.csv", "Time,Latitude,Longitude,Altitude,Speed,AccelX\n" +
                "0,45.5,-122.6,100,5,0.5\n0.05,45.5001,-122.6,100.5,5.5,-0.25\n0.1,45.5002,-122.6,101,6,0\n");

            // The window's detection order: not DalteNo, not Contour, then GPMF.
            Assert.False((bool)DalteNoID(video)[0]);
            Assert.False(HasContourGPSData(video));
            Assert.True(HasGPMFData(video));

            // GPMFExtractionDialog's DataTool run, with its arguments, into the project dir.
            string projectDir = Path.Combine(dir, "project");
            Directory.CreateDirectory(projectDir);
            string csv = Path.Combine(projectDir, "GOPR0001.csv");
            // The DataTool writes its CSV into the project dir, named after the video.
            Run(ApplicationSettings.Singleton.DataToolPath, "\"" + video + "\" -r 20 -p -o \"" + csv + "\"");

            DataProfile p = DataFileTests.Open(csv, "GoPro");
            Assert.Equal(3, p.RowCount);
            Assert.Equal(0.05, DataFileTests.Time(p, 1), 6);
            Assert.Equal(45.5002, DataFileTests.Value(p, 2, "Positional", "Latitude (Degrees)"), 6);
            Assert.Equal(100.5, DataFileTests.Value(p, 1, "Positional", "Altitude / Z Position (Meters)"));
            Assert.Equal(5.5, DataFileTests.Value(p, 1, "Velocity", "Speed (Meters/Second)"));
            Assert.Equal(-0.25, DataFileTests.Value(p, 1, "G-Forces", "X Acceleration"));
        }

        [Fact]
        public void VideoWithoutEmbeddedDataIsDetectedAsSuch()
        {
            TestEnvironment.Init();
            string dir = TestEnvironment.NewTempDir();
            string video = Path.Combine(dir, "plain.mp4");
            Run(FFMpeg, "-f lavfi -i color=c=black:s=64x64:d=1 -f lavfi -i anullsrc=r=8000:cl=mono -t 1 -c:v libx264 -c:a aac \"" + video + "\"");

            // When nothing is found, the ID is empty and both flags are false.
            Assert.Equal(new object[] { false, "", false, false }, DalteNoID(video));
            Assert.False(HasContourGPSData(video));
            Assert.False(HasGPMFData(video));
        }
    }
}
