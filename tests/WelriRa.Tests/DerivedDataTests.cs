using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using WelriRa.Actions.MainWindowActions;
using Xunit;

namespace WelriRa.Tests
{
    /// <summary>
    /// Calculators, laps, splits and sync on data files the tests write, read as the program reads
    /// them: a profile file with the calculators in its Calculators element, OpenDataFile, then
    /// the GPS and lap set-up Project.AddDataProfile does, and values read per row through the
    /// DataColumns as the data viewer reads them.
    /// </summary>
    public class DerivedDataTests
    {
        private const string GpsXYMappings =
            "<ColumnMapping mode=\"Matches\" ignoreCase=\"True\" match=\"GPS X (Feet)\" dataCategory=\"Positional\" dataType=\"Longitude / X Position (Feet)\" />" +
            "<ColumnMapping mode=\"Matches\" ignoreCase=\"True\" match=\"GPS Y (Feet)\" dataCategory=\"Positional\" dataType=\"Latitude / Y Position (Feet)\" />";

        private static string Columns(string inputs, string outputs)
        {
            var sb = new StringBuilder("<InputColumns>");
            foreach (string s in inputs.Split('|'))
                sb.Append("<InputColumn>").Append(s).Append("</InputColumn>");
            sb.Append("</InputColumns><OutputColumns>");
            foreach (string s in outputs.Split('|'))
                sb.Append("<OutputColumn>").Append(s).Append("</OutputColumn>");
            return sb.Append("</OutputColumns>").ToString();
        }

        private static string WriteProfile(string dir, string mappings, string calculators, string attributes = "")
        {
            string path = Path.Combine(dir, "Test Profile.xml");
            File.WriteAllText(path,
                "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                "<DataProfile version=\"2\" readOnly=\"False\" valueSeparators=\",\" dataStartLineIndex=\"2\" " + attributes + ">" +
                "<HeaderLines><HeaderLine index=\"1\" /></HeaderLines>" +
                "<ColumnMappings><ColumnMapping mode=\"Matches\" ignoreCase=\"True\" match=\"Time\" dataCategory=\"&lt;Required&gt;\" dataType=\"Data Running Time, Seconds\" />" +
                mappings + "</ColumnMappings><Calculators>" + calculators + "</Calculators></DataProfile>");
            return path;
        }

        /// <summary>
        /// Writes "Time,&lt;columns&gt;" with one row per second (time = row index) and the
        /// profile; returns the profile, not yet opened on the file.
        /// </summary>
        private static DataProfile Write(string columns, IList<double[]> rows, string mappings, string calculators, out string csvPath, string attributes = "")
        {
            TestEnvironment.Init();
            string dir = TestEnvironment.NewTempDir();
            var csv = new StringBuilder("Test CSV File\nTime," + columns + "\n");
            for (int i = 0; i < rows.Count; i++)
            {
                csv.Append(i);
                foreach (double v in rows[i])
                    csv.Append(',').Append(v.ToString("R", CultureInfo.InvariantCulture));
                csv.Append('\n');
            }
            csvPath = Path.Combine(dir, "data.csv");
            File.WriteAllText(csvPath, csv.ToString());
            return new DataProfile(WriteProfile(dir, mappings, calculators, attributes));
        }

        private static DataProfile Load(string columns, IList<double[]> rows, string mappings, string calculators)
        {
            string csvPath;
            DataProfile dp = Write(columns, rows, mappings, calculators, out csvPath);
            Assert.Null(dp.OpenDataFile(csvPath));
            dp.InitializeGPSExtent();
            dp.InitializeLapOffsets();
            return dp;
        }

        /// <summary>
        /// A new project with the file added as the window adds one (DataFileAddAction).
        /// </summary>
        private static ProjectKit InProject(string columns, IList<double[]> rows, string mappings, string attributes = "")
        {
            string csvPath;
            DataProfile profile = Write(columns, rows, mappings, "", out csvPath, attributes);
            ProjectKit kit = ProjectKit.Empty("Derived");
            Assert.True(kit.AddDataFile(csvPath, profile).AddedOK);
            return kit;
        }

        private static double Value(DataProfile dp, int row, string column)
        {
            int index = dp.GetColumnIndex(column);
            Assert.True(index >= 0, "no column " + column);
            dp.SetDataViewerRow(row);
            return dp.DataColumns[index].GetCurrentValue(dp);
        }

        private static double[] Col(params double[] v)
        {
            return v;
        }

        [Fact]
        public void UnitConversion_SpeedUnits()
        {
            // 1 m/s = 3.6 km/h; 1 knot = 1852 m / 3600 s.
            DataProfile dp = Load("Speed", new[] { Col(10), Col(25) }, "",
                "<SpeedConverter inputUnit=\"m/s\" outputUnit=\"KPH\">" + Columns("Speed", "Speed KPH") + "</SpeedConverter>" +
                "<SpeedConverter inputUnit=\"Knots\" outputUnit=\"m/s\">" + Columns("Speed", "Knots in m/s") + "</SpeedConverter>" +
                "<SpeedConverter inputUnit=\"m/s\" outputUnit=\"Knots\">" + Columns("Knots in m/s", "Knots again") + "</SpeedConverter>");

            Assert.Equal(90.0, Value(dp, 1, "Speed KPH"), 9);
            Assert.Equal(10 * 1852 / 3600.0, Value(dp, 0, "Knots in m/s"), 4);
            Assert.Equal(10.0, Value(dp, 0, "Knots again"), 4);
        }

        [Fact]
        public void MathExpression_ConstantAndColumnParameter()
        {
            // A * 2.5; sqrt(A^2 + B^2) with B read from its column; the third reads the first
            // one's output: 2.5 A - A.
            DataProfile dp = Load("A,B", new[] { Col(3, 4), Col(6, 8) }, "",
                "<MathCalculator mathOperation=\"Multiply\" parameter=\"2.5\" useConstantParameter=\"True\">" + Columns("A|", "A x 2.5") + "</MathCalculator>" +
                "<MathCalculator mathOperation=\"Pythagorean\" parameter=\"0\" useConstantParameter=\"False\">" + Columns("A|B", "Hyp") + "</MathCalculator>" +
                "<MathCalculator mathOperation=\"Subtract\" parameter=\"0\" useConstantParameter=\"False\">" + Columns("A x 2.5|A", "Diff") + "</MathCalculator>");

            Assert.Equal(7.5, Value(dp, 0, "A x 2.5"), 9);
            Assert.Equal(10.0, Value(dp, 1, "Hyp"), 9);
            Assert.Equal(9.0, Value(dp, 1, "Diff"), 9);
        }

        [Fact]
        public void AveragingWindow_BothWaysOneWayAndAngles()
        {
            // Rows 1 s apart. With a 2 s window both ways, row 2 takes rows 1, 2 (backwards) and
            // 2, 3 (forwards): (2 + 4 + 4 + 8) / 4; row 0 only looks forwards: (1 + 2) / 2; row 4
            // only backwards: (16 + 8) / 2. Backwards only, row 2: (4 + 2) / 2. Angles 350 and 30
            // average to 10 (a simple average would give 190).
            DataProfile dp = Load("V,H", new[] { Col(1, 340), Col(2, 350), Col(4, 30), Col(8, 40), Col(16, 50) }, "",
                "<AveragingCalculator parameter=\"2\">" + Columns("V", "Avg") + "</AveragingCalculator>" +
                "<AveragingCalculator parameter=\"2\" direction=\"Backwards\">" + Columns("V", "AvgBack") + "</AveragingCalculator>" +
                "<AveragingCalculator parameter=\"2\" mode=\"Angle\" direction=\"Backwards\">" + Columns("H", "AvgH") + "</AveragingCalculator>");

            Assert.Equal(4.5, Value(dp, 2, "Avg"), 9);
            Assert.Equal(1.5, Value(dp, 0, "Avg"), 9);
            Assert.Equal(12.0, Value(dp, 4, "Avg"), 9);
            Assert.Equal(3.0, Value(dp, 2, "AvgBack"), 9);
            Assert.Equal(10.0, Value(dp, 2, "AvgH"), 6);
        }

        [Fact]
        public void GpsDerived_DistanceAndHeadingFromLatitudeLongitude()
        {
            // Steps of 0.001 degree on the equator: NW, NE, NE, SE. With the spherical Mercator
            // projection each step is 0.001 * pi / 180 * 6378137 m = 111.3195 m on each axis, so
            // 157.4295 m long. Headings are the mean of the headings into and out of a row:
            // (315, 45) -> 0, (45, 45) -> 45, (45, 135) -> 90; the ends take their neighbour's.
            var lonLat = new[] { Col(0, 0), Col(-0.001, 0.001), Col(0, 0.002), Col(0.001, 0.003), Col(0.002, 0.002) };
            DataProfile dp = Load("Longitude,Latitude", lonLat, GpsXYMappings,
                "<DegreesToCartesianConverter inputUnit=\"Degrees\" outputUnit=\"Feet\" algorithm=\"SphericalMercator\">" +
                Columns("Longitude|Latitude", "GPS X (Feet)|GPS Y (Feet)") + "</DegreesToCartesianConverter>" +
                "<DistanceTravelledCalculator inputUnit=\"Feet\" outputUnit=\"Meters\">" + Columns("GPS X (Feet)|GPS Y (Feet)", "Distance") + "</DistanceTravelledCalculator>" +
                "<HeadingCalculator>" + Columns("GPS X (Feet)|GPS Y (Feet)", "Heading") + "</HeadingCalculator>");

            double step = Math.Sqrt(2) * 0.001 * Math.PI / 180 * 6378137;
            Assert.Equal(-0.001 * Math.PI / 180 * 6378137 * 3.2808399, Value(dp, 1, "GPS X (Feet)"), 6);
            Assert.Equal(0.0, Value(dp, 0, "Distance"), 6);
            Assert.Equal(step, Value(dp, 1, "Distance"), 3);
            Assert.Equal(4 * step, Value(dp, 4, "Distance"), 3);

            double[] headings = { 0, 0, 45, 90, 90 };
            for (int row = 0; row < headings.Length; row++)
            {
                double diff = Math.IEEERemainder(Value(dp, row, "Heading") - headings[row], 360);
                Assert.True(Math.Abs(diff) < 0.01, "heading at row " + row + ": " + Value(dp, row, "Heading"));
            }
        }

        /// <summary>
        /// A circle of radius 100 ft through the start (0, 0): one sample per second, lap k in
        /// n[k] samples, then 3 samples of a lap that is not finished.
        /// </summary>
        private static List<double[]> CircleLaps(params int[] samplesPerLap)
        {
            var rows = new List<double[]>();
            foreach (int n in samplesPerLap)
            {
                for (int i = 0; i < n; i++)
                {
                    double a = 2 * Math.PI * i / n;
                    rows.Add(Col(100 * Math.Sin(a), 100 - 100 * Math.Cos(a)));
                }
            }
            rows.Add(Col(0, 0));
            for (int i = 1; i <= 3; i++)
            {
                double a = 2 * Math.PI * i / 8;
                rows.Add(Col(100 * Math.Sin(a), 100 - 100 * Math.Cos(a)));
            }
            return rows;
        }

        [Fact]
        public void ClosedCourse_LapsTimesAndFastestLap()
        {
            // Laps of 8, 6 and 10 s start at rows 0, 8, 14 and end at row 24; rows 24-27 are a
            // partial lap of 3 s, which is shorter but not complete, so lap 2 is the fastest.
            // The lap summary gives each lap's largest X: 100 sin(90) in lap 1, 100 sin(60) in
            // lap 2.
            DataProfile dp = Load("GPS X (Feet),GPS Y (Feet)", CircleLaps(8, 6, 10), GpsXYMappings,
                "<LapSummaryCalculator>" + Columns("GPS X (Feet)", "Min X|Max X|Avg X") + "</LapSummaryCalculator>");

            Assert.Equal(4, dp.LapCount);
            Assert.Equal(new[] { 8.0, 6.0, 10.0, 3.0 }, new[] { dp.GetLapTime(0), dp.GetLapTime(1), dp.GetLapTime(2), dp.GetLapTime(3) });
            Assert.Equal(1, dp.FastestLap);
            Assert.Equal(6.0, dp.FastestLapTime);
            // The fastest lap's row at the point opposite the start: its 4th sample.
            Assert.Equal(11, dp.GetFastestLapSamePosRow(0, 200));

            // Row 10: 2 s into lap 2, two 100 ft chords of the 6-sample lap behind it.
            Assert.Equal(4, Value(dp, 10, "Total Lap Count"));
            Assert.Equal(2, Value(dp, 10, "Current Lap #"));
            Assert.Equal(2.0, Value(dp, 10, "Current Lap Time"), 9);
            Assert.Equal(200.0, Value(dp, 10, "Current Lap Distance"), 6);
            Assert.Equal(8.0, Value(dp, 10, "Previous Lap Time"), 9);
            Assert.Equal(2, Value(dp, 10, "Fastest Lap, #"));
            // Row 4 is opposite the start after 4 s; the fastest lap got there in 3 s.
            Assert.Equal(1.0, Value(dp, 4, "Fastest Lap, Same Pos, Time Diff"), 9);
            Assert.Equal(100.0, Value(dp, 3, "Max X"), 6);
            Assert.Equal(100 * Math.Sin(Math.PI / 3), Value(dp, 10, "Max X"), 6);
            Assert.Equal(0.0, Value(dp, 10, "Avg X"), 6);

            dp.IgnoreLastLap = true;
            dp.IgnoreFirstLap = true;
            dp.InitializeLapOffsets();
            Assert.Equal(2, dp.LapCount);
            Assert.Equal(6.0, dp.GetLapTime(0));
            Assert.Equal(10.0, dp.GetLapTime(1));
        }

        [Fact]
        public void OpenCourse_StartAndFinishSetAtTheCurrentPosition()
        {
            // Two runs along the X axis: 100 ft/s (rows 0-10), then 50 ft/s (rows 11-31). Start at
            // x = 200, finish at x = 800: 6 s and 12 s. The lap summary covers each lap from its
            // start to its finish only: X from 200 to 800, 500 on average.
            var rows = new List<double[]>();
            for (int i = 0; i <= 10; i++)
                rows.Add(Col(100 * i, 0));
            for (int i = 0; i <= 20; i++)
                rows.Add(Col(50 * i, 0));
            DataProfile logger = Load("GPS X (Feet),GPS Y (Feet)", rows, GpsXYMappings,
                "<LapSummaryCalculator>" + Columns("GPS X (Feet)", "Min X|Max X|Avg X") + "</LapSummaryCalculator>");

            // As the window's start and finish buttons and DataFileSettingsChanged do it.
            logger.CurrentTime = 2;
            logger.SetOpenCourseStart();
            logger.CurrentTime = 8;
            logger.SetOpenCourseFinish();
            var opened = new DataProfile(new DataProfile(logger));
            opened.TakeDataFrom(logger);
            opened.InitializeGPSExtent();
            opened.InitializeLapOffsets();

            Assert.False(opened.ClosedCourse);
            Assert.Equal(2, opened.LapCount);
            Assert.Equal(6.0, opened.GetLapTime(0));
            Assert.Equal(12.0, opened.GetLapTime(1));
            Assert.Equal(2, opened.GetLapOffset(0));
            Assert.Equal(15, opened.GetLapOffset(1));
            Assert.Equal(0, opened.FastestLap);
            // Row 18 is x = 350, 3 s after the second start.
            Assert.Equal(2, Value(opened, 18, "Current Lap #"));
            Assert.Equal(3.0, Value(opened, 18, "Current Lap Time"), 9);
            Assert.Equal(200.0, Value(opened, 5, "Min X"));
            Assert.Equal(800.0, Value(opened, 5, "Max X"));
            Assert.Equal(500.0, Value(opened, 5, "Avg X"), 9);
        }

        [Fact]
        public void Splits_DivideEveryLapIntoSegments()
        {
            // A split opposite the start halves each complete lap: 4+4, 3+3, 5+5 s. The partial
            // lap never comes within 50 ft of it, so it keeps one segment. Added and removed by
            // the window's split actions.
            ProjectKit kit = InProject("GPS X (Feet),GPS Y (Feet)", CircleLaps(8, 6, 10), GpsXYMappings);
            DataProfile dp = kit.Project.DataLoggerList[0];
            var split = new DataProfile.SplitElement { Name = "Far side", X = 0, Y = 200 };
            Assert.False(dp.HasASplitAtSamePointAs(split));
            var add = new SplitAddAction(kit.Window.Handler, 0, split);
            add.Do();
            kit.Stack.AddAction(add);
            Assert.True(dp.HasASplitAtSamePointAs(split));

            Assert.Equal(2, Value(dp, 12, "Total Segment Count"));
            Assert.Equal(2, Value(dp, 12, "Current Segment #"));
            Assert.Equal(1.0, Value(dp, 12, "Current Segment Time"), 9);
            Assert.Equal(3.0, Value(dp, 12, "Previous Segment Time"), 9);
            Assert.Equal(0, Value(dp, 12, "Segments Remaining"));
            Assert.Equal(1, Value(dp, 9, "Segments Remaining"));
            Assert.Equal(1, Value(dp, 26, "Total Segment Count"));
            // Second segments: 4, 3, 5 s; row 21 is 2 s into lap 3's second segment, after its
            // first segment of 5 s.
            Assert.Equal(3.0, Value(dp, 21, "Same Segment, Fastest, Time"), 9);
            Assert.Equal(2, Value(dp, 21, "Same Segment, Fastest, Lap #"));
            Assert.Equal(5.0, Value(dp, 21, "Previous Segment Time"), 9);
            Assert.Equal(3.0, Value(dp, 21, "Same Segment, Fastest Lap So Far, Time"), 9);

            var remove = new SplitRemoveAction(kit.Window.Handler, 0, 0);
            remove.Do();
            kit.Stack.AddAction(remove);
            Assert.Empty(dp.SplitList);
            Assert.Equal(1, Value(dp, 12, "Total Segment Count"));
            Assert.Equal(4.0, Value(dp, 12, "Current Segment Time"), 9);

            Assert.True(kit.Stack.Undo());
            Assert.Equal(2, Value(dp, 12, "Total Segment Count"));
            Assert.True(kit.Stack.Undo());
            Assert.Empty(dp.SplitList);
        }

        [Fact]
        public void Sync_VideoTimeFollowsTheOffset()
        {
            // Values are 10 x the data time. The profile syncs its files by itself, 3 s ahead of
            // the video. The offset is data seconds minus video seconds, and the window moves a
            // synced file to GetVideoTimeValue(video seconds).
            var rows = new List<double[]>();
            for (int i = 0; i <= 10; i++)
                rows.Add(Col(10 * i));
            ProjectKit kit = InProject("V", rows, "", "autoSync=\"True\" autoSyncOffset=\"3\"");
            DataProfile dp = kit.Project.DataLoggerList[0];
            Assert.True(dp.Synced);
            dp.CurrentTime = dp.GetVideoTimeValue(2);
            Assert.Equal(5, dp.CurrentRow);
            Assert.Equal(50.0, dp.DataColumns[dp.GetColumnIndex("V")].GetCurrentValue(dp));
            Assert.Equal(2.0, dp.GetVideoTimeFromData(5));

            // Sync box ticked with the map at 4 s and the video at 5500 ms.
            var sync = new DataSyncAction(kit.Window.Handler, 0, true, 4 - 5500 / 1000.0);
            sync.Do();
            dp.CurrentTime = dp.GetVideoTimeValue(6);
            Assert.Equal(4, dp.CurrentRow);
            Assert.Equal(7.5, dp.GetVideoTimeFromData(6));
            sync.Undo();
            Assert.True(dp.Synced);
            Assert.Equal(3.0, dp.GetVideoTimeValue(0));

            // Data trims (data seconds) as the window sets them: the file is read again without
            // the rows outside them; the rows keep their times, so the sync still holds.
            foreach (bool start in new[] { true, false })
            {
                DataProfile logger = kit.Project.DataLoggerList[0];
                DataProfile oldProfile = new DataProfile(logger);
                if (start)
                    logger.StartTrim = 2;
                else
                    logger.EndTrim = 8;
                var trim = new DataFileSettingsChanged(kit.Window.Handler, start ? DataFileSettingsChanged.SubAction.StartTrimSet : DataFileSettingsChanged.SubAction.EndTrimSet, 0, logger.CurrentTime);
                trim.AddDataProfile(0, oldProfile, new DataProfile(logger));
                trim.Do();
            }
            DataProfile trimmed = kit.Project.DataLoggerList[0];
            Assert.Equal(7, trimmed.RowCount);
            Assert.True(trimmed.Synced);
            trimmed.CurrentTime = trimmed.GetVideoTimeValue(2);
            Assert.Equal(50.0, trimmed.DataColumns[trimmed.GetColumnIndex("V")].GetCurrentValue(trimmed));
            trimmed.CurrentTime = trimmed.GetVideoTimeValue(10);
            Assert.Equal(80.0, trimmed.DataColumns[trimmed.GetColumnIndex("V")].GetCurrentValue(trimmed));

            new DataSyncAction(kit.Window.Handler, 0, false, 0).Do();
            Assert.False(kit.Project.DataLoggerList[0].Synced);
        }

        [Fact]
        public void GearTorqueAndPower_InTheirUnitsOnACopyOfTheProfile()
        {
            // Every row: 0.5 G at 3000 rpm, velocity 20 (m/s or mph), 30 km/h; the calculators run
            // on a copy of the profile, as DataFileAddAction adds a file.
            string vehicle = " tireDiameter=\"0.6\" finalDriveRatio=\"3.7\" gear1ratio=\"3\" gear2ratio=\"2\" gear3ratio=\"1\" gear4ratio=\"0\" gear5ratio=\"0\" gear6ratio=\"0\"";
            string car = vehicle + " gearCount=\"3\" mass=\"1000\" useResistanceCalculation=\"False\" rollingResistance=\"0\" dragCoefficient=\"0\" frontalArea=\"0\"";
            string csvPath;
            DataProfile written = Write("G,RPM,V,Kph", new[] { Col(0.5, 3000, 20, 30), Col(0.5, 3000, 20, 30) }, "",
                "<CurrentGearCalculator inputUnits=\"Metric\"" + vehicle + ">" + Columns("RPM|Kph", "Gear") + "</CurrentGearCalculator>" +
                "<HPAndTorqueCalculator inputUnits=\"Metric\" outputUnits=\"Metric\"" + car + ">" + Columns("G|RPM|V|Gear", "Nm|kW") + "</HPAndTorqueCalculator>" +
                "<HPAndTorqueCalculator inputUnits=\"Standard\" outputUnits=\"Standard\"" + car + ">" + Columns("G|RPM|V|Gear", "LbFt|HP") + "</HPAndTorqueCalculator>",
                out csvPath);
            DataProfile dp = new DataProfile(written);
            Assert.Null(dp.OpenDataFile(csvPath));

            // 3000 rpm through 3.7 and 3 turns the 0.6 m wheel 270 times a minute: 30.6 km/h.
            Assert.Equal(1.0, Value(dp, 1, "Gear"));
            // The wheel turns 20 / 0.6 pi times a second while the engine turns 50 times.
            double torque = 1000 * 0.5 * 9.80665 * 0.3 / (50 / (20 / (0.6 * Math.PI)));
            Assert.Equal(torque, Value(dp, 1, "Nm"), 3);
            Assert.Equal(torque * 3000 / 9549, Value(dp, 1, "kW"), 3);
            // Horsepower is lb-ft times rpm over 5252.
            Assert.Equal(Value(dp, 1, "LbFt") * 3000 / 5252, Value(dp, 1, "HP"), 6);
        }

        [Fact]
        public void CalculatorsSaveAndLoadWithTheProfile()
        {
            TestEnvironment.Init();
            var names = new HashSet<string>();
            foreach (KeyValuePair<string, Calculator> entry in DataProfileManager.Singleton.CalculatorList)
            {
                Assert.Equal(entry.Value.GetType().Name, entry.Key);
                Assert.True(names.Add(entry.Key));
            }

            DataProfile dp = Load("A", new[] { Col(4), Col(9) }, "",
                "<MathCalculator mathOperation=\"SquareRoot\" parameter=\"0\" useConstantParameter=\"True\">" + Columns("A|", "Root") + "</MathCalculator>" +
                "<AveragingCalculator parameter=\"1.5\" mode=\"Angle\" direction=\"Forwards\">" + Columns("A", "Avg") + "</AveragingCalculator>");
            string dir = TestEnvironment.NewTempDir();
            dp.Name = "Saved";
            dp.Save(dir);
            var loaded = new DataProfile(Path.Combine(dir, "Saved.xml"));

            Assert.Equal(2, loaded.Calculators.Count);
            for (int i = 0; i < 2; i++)
                Assert.Equal(dp.Calculators[i].Tag, loaded.Calculators[i].Tag);
            Assert.Equal("Square Root (Parameter n/a)", ((MathCalculator)loaded.Calculators[0]).MathOperation);
            var avg = (AveragingCalculator)loaded.Calculators[1];
            Assert.Equal(1.5, avg.Parameter);
            Assert.Equal("Angle", avg.AveragingModeString);
            Assert.Equal("Forwards", avg.AveragingDirectionString);
        }

        [Fact]
        public void ErrorPaths()
        {
            TestEnvironment.Init();
            string dir = TestEnvironment.NewTempDir();

            // A math operation that is not one of the operations: the profile does not load.
            string bad = WriteProfile(dir, "",
                "<MathCalculator mathOperation=\"Power\" parameter=\"2\">" + Columns("A|", "Out") + "</MathCalculator>");
            Assert.ThrowsAny<Exception>(() => new DataProfile(bad));

            // An averaging window without its required width: the profile does not load.
            bad = WriteProfile(dir, "", "<AveragingCalculator>" + Columns("A", "Out") + "</AveragingCalculator>");
            Assert.ThrowsAny<Exception>(() => new DataProfile(bad));

            // An unknown calculator is left out; a calculator whose input column the file lacks
            // gives NaN (converter) or 0 (distance); 1 / 0 gives 0 with Inverse.
            DataProfile dp = Load("A", new[] { Col(0), Col(2) }, "",
                "<NoSuchCalculator />" +
                "<SpeedConverter inputUnit=\"MPH\" outputUnit=\"KPH\">" + Columns("Missing", "Kph") + "</SpeedConverter>" +
                "<DistanceTravelledCalculator inputUnit=\"Feet\" outputUnit=\"Feet\">" + Columns("Missing|A", "Dist") + "</DistanceTravelledCalculator>" +
                "<MathCalculator mathOperation=\"Inverse\" parameter=\"0\">" + Columns("A|", "Inv") + "</MathCalculator>");
            Assert.Equal(3, dp.Calculators.Count);
            Assert.True(double.IsNaN(Value(dp, 1, "Kph")));
            Assert.Equal(0.0, Value(dp, 1, "Dist"));
            Assert.Equal(0.0, Value(dp, 0, "Inv"));
            Assert.Equal(0.5, Value(dp, 1, "Inv"));
        }
    }
}
