/*
 * Checks that the line, map and G-plot charts draw the points written to a synthetic two-lap CSV
 * file. WriteProfileAndData writes the file and its profile. LoadData or AddDataFile reads them,
 * and each test then builds charts or runs window actions on the result. AssertPoints compares
 * every drawn point with the rows the helpers predict. Tests that build a project share the
 * ProjectSandbox collection, and the chart manager's tabs are reached as Charts[0] (time) and
 * Charts[1] (distance).
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using WelriRa.Actions.MainWindowActions;
using Xunit;
using ZedGraph;

namespace WelriRa.Tests
{
    /// <summary>
    /// The analysis charts on two-lap data files: a square track of 200 ft sides from (1000, 2000)
    /// sampled every `step` ft, lap 0 at 100 ft/s (8 s), lap 1 at 200 ft/s (4 s, the fastest).
    /// Most tests use the 100 ft file: rows 0-7 lap 0, rows 8-15 lap 1, row 16 back at the start.
    /// </summary>
    [Collection("ProjectSandbox")]
    public class ChartTests
    {
        /// <summary>
        /// Distance along the track, wrapping every 800 ft lap: row 10 at a 100 ft step gives 1000
        /// % 800 = 200 ft, the first corner.
        /// </summary>
        private static double PathAt(int row, int step) { return (row * step) % 800; }
        /// <summary>
        /// Running time of a row: the first lap covers its 800 ft at 100 ft/s, and later rows add
        /// time at 200 ft/s from the 8 s mark.
        /// </summary>
        private static double TimeAt(int row, int step)
        {
            // Rows per lap: 8 at a 100 ft step, 16 at a 50 ft step.
            int n = 800 / step;
            // Row n gives 8 s from either branch. Row 10 at a 100 ft step gives 8 + 2 * 100 / 200
            // = 9 s, 1 s into lap 1.
            return row <= n ? row * step / 100.0 : 8 + (row - n) * step / 200.0;
        }
        /// <summary>
        /// X of a path position on the square: out along +X for 0-200 ft, held at 1200 for 200-400,
        /// back for 400-600 and at 1000 for the last side. For example, p = 500 gives X = 1100.
        /// </summary>
        private static double XOf(double p) { return 1000 + (p < 200 ? p : p < 400 ? 200 : p < 600 ? 600 - p : 0); }
        /// <summary>
        /// Y rises only on the second side and falls on the fourth: p = 500 gives 2200 and p = 700
        /// gives 2100.
        /// </summary>
        private static double YOf(double p) { return 2000 + (p < 200 ? 0 : p < 400 ? p - 200 : p < 600 ? 200 : 800 - p); }

        /// <summary>
        /// Shorthands for the 100 ft file that most tests load.
        /// </summary>
        private static double TimeAt(int row) { return TimeAt(row, 100); }
        /// <summary>
        /// Each column has a formula of the row index, so an expected point can be computed
        /// straight from its row.
        /// </summary>
        private static double SpeedAt(int row) { return 10 * row; }
        private static double LatGAt(int row) { return 0.1 * row - 0.5; }
        /// <summary>
        /// Cycles through -0.5, -0.25, 0 and 0.25 every four rows.
        /// </summary>
        private static double AccelGAt(int row) { return 0.25 * (row % 4) - 0.5; }
        private static double XAt(int row) { return XOf(PathAt(row, 100)); }
        private static double YAt(int row) { return YOf(PathAt(row, 100)); }

        /// <summary>
        /// Writes "&lt;name&gt;.xml" and "&lt;name&gt;.csv" into dir and returns the CSV path. The
        /// step must divide 800 so that every lap has a whole number of rows.
        /// </summary>
        private static string WriteProfileAndData(string dir, string name, int step = 100)
        {
            string profile = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n" +
                "<DataProfile version=\"2\" valueSeparators=\",\" dataStartLineIndex=\"2\">\n" +
                "  <HeaderLines><HeaderLine index=\"1\" /></HeaderLines>\n" +
                "  <FileLineMatchers><FileLineMatcher lineIndex=\"0\" mode=\"Matches\" ignoreCase=\"True\" match=\"Chart Test\" /></FileLineMatchers>\n" +
                "  <ColumnMappings>\n" +
                "    <ColumnMapping mode=\"Matches\" ignoreCase=\"True\" match=\"Time\" dataCategory=\"&lt;Required&gt;\" dataType=\"Data Running Time, Seconds\" />\n" +
                "    <ColumnMapping mode=\"Matches\" ignoreCase=\"True\" match=\"X\" dataCategory=\"Positional\" dataType=\"Longitude / X Position (Feet)\" />\n" +
                "    <ColumnMapping mode=\"Matches\" ignoreCase=\"True\" match=\"Y\" dataCategory=\"Positional\" dataType=\"Latitude / Y Position (Feet)\" />\n" +
                "    <ColumnMapping mode=\"Matches\" ignoreCase=\"True\" match=\"Speed\" dataCategory=\"Velocity\" dataType=\"Speed (MPH)\" />\n" +
                "    <ColumnMapping mode=\"Matches\" ignoreCase=\"True\" match=\"LatG\" dataCategory=\"G-Forces\" dataType=\"Lateral Gs\" />\n" +
                "    <ColumnMapping mode=\"Matches\" ignoreCase=\"True\" match=\"AccelG\" dataCategory=\"G-Forces\" dataType=\"Acceleration Gs\" />\n" +
                "  </ColumnMappings>\n</DataProfile>\n";
            File.WriteAllText(Path.Combine(dir, name + ".xml"), profile);
            var csv = new StringBuilder("Chart Test\nTime,X,Y,Speed,LatG,AccelG\n");
            // Two laps plus one closing row: 2 * 800 / 100 = 16 gives rows 0-16, with row 16 back
            // at the start at 12 s, ending lap 1.
            for (int row = 0; row <= 2 * 800 / step; ++row)
            {
                // The invariant culture keeps '.' as the decimal point, so a value never contains
                // the ',' that separates the columns.
                csv.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "{0},{1},{2},{3},{4},{5}\n",
                    TimeAt(row, step), XOf(PathAt(row, step)), YOf(PathAt(row, step)), SpeedAt(row), LatGAt(row), AccelGAt(row));
            }
            string file = Path.Combine(dir, name + ".csv");
            File.WriteAllText(file, csv.ToString());
            return file;
        }

        /// <summary>
        /// The data file read with a copy of the profile as DataFileAddAction does, and its GPS and
        /// laps initialized as Project.AddDataProfile does.
        /// </summary>
        private static DataProfile LoadData()
        {
            // Sets up the shared test environment before any profile is read.
            TestEnvironment.Init();
            string dir = TestEnvironment.NewTempDir();
            string file = WriteProfileAndData(dir, "Laps");
            // The profile read from disk and then copied, so the data is opened on the copy.
            var logger = new DataProfile(new DataProfile(Path.Combine(dir, "Laps.xml")));
            // OpenDataFile returns null when the file was read without an error.
            Assert.Null(logger.OpenDataFile(file));
            // The GPS extent is set before the lap offsets, the order named in the summary above.
            logger.InitializeGPSExtent();
            logger.InitializeLapOffsets();
            // The 4 s lap 1 beats the 8 s lap 0, so it is the fastest.
            Assert.Equal(2, logger.LapCount);
            Assert.Equal(1, logger.FastestLap);
            return logger;
        }

        // A data file added as the window adds it: DataFileAddAction.
        private static DataProfile AddDataFile(ProjectKit kit, string name, int step)
        {
            string dir = TestEnvironment.NewTempDir();
            string file = WriteProfileAndData(dir, name, step);
            // AddedOK reports whether the add succeeded. The new profile is appended, so it is
            // read back as the last entry of DataLoggerList.
            Assert.True(kit.AddDataFile(file, new DataProfile(Path.Combine(dir, name + ".xml"))).AddedOK);
            return kit.Project.DataLoggerList.Last();
        }

        // The test is not compiled against the WPF stand-ins, so constructors and members whose
        // signatures name a WPF type (WindowsFormsHost) are reached by reflection.
        private static T New<T>(params object[] args)
        {
            // The constructor is chosen from the runtime types of args, so a host passed as object
            // still matches a parameter typed as the WPF host.
            return (T)Activator.CreateInstance(typeof(T), args);
        }

        private static object Host(Chart chart)
        {
            // Read by name through reflection and returned untyped, ready to pass to New.
            return typeof(Chart).GetProperty("WindowsFormsHost").GetValue(chart);
        }

        private static void AssertPoints(CurveItem curve, IEnumerable<int> rows, Func<int, double> x, Func<int, double> y)
        {
            // Builds one expected (x, y) pair per row, in row order, so the curve must list its
            // points in that same order.
            var expected = rows.Select(r => Tuple.Create(x(r), y(r))).ToList();
            var actual = Enumerable.Range(0, curve.Points.Count).Select(i => Tuple.Create(curve.Points[i].X, curve.Points[i].Y)).ToList();
            // The count is checked first, so a missing or extra point fails here rather than as a
            // shifted value.
            Assert.Equal(expected.Count, actual.Count);
            for (int i = 0; i < expected.Count; ++i)
            {
                // Compared to 6 decimal places, which absorbs rounding from the CSV text and from
                // the chart's arithmetic.
                Assert.Equal(expected[i].Item1, actual[i].Item1, 6);
                Assert.Equal(expected[i].Item2, actual[i].Item2, 6);
            }
        }

        /// <summary>
        /// Rows 0-7 are lap 0 and rows 8-15 are lap 1 in the 100 ft file. Row 16, which closes lap
        /// 1, is in neither set of expected points.
        /// </summary>
        private static readonly IEnumerable<int> Lap0Rows = Enumerable.Range(0, 8);
        private static readonly IEnumerable<int> Lap1Rows = Enumerable.Range(8, 8);

        /// <summary>
        /// The speed type in the same category and name as the Speed column mapping in the written
        /// profile.
        /// </summary>
        private static readonly DataProfileManager.DataType Speed = new DataProfileManager.DataType("Velocity", "Speed (MPH)", true);

        // A line of speed on the fastest lap, as ChartManager.AddInput draws it on a new input.
        private static LineChart SpeedChart(Chart.ChartType type, DataProfile logger, params int[] laps)
        {
            // The x column is the current lap time on the time tab and the current lap distance on
            // the distance tab.
            var chart = new LineChart(type);
            int x = logger.GetColumnIndex(type == Chart.ChartType.TimeChart ? "Current Lap Time" : "Current Lap Distance");
            // With no laps given, only lap 1, the fastest, is drawn.
            var lapList = new List<int>(laps.Length > 0 ? laps : new[] { 1 });
            // The same profile is passed for both profile arguments, and the y column is the one
            // mapped to Speed. A result of 0 is asserted as success.
            Assert.Equal(0, chart.AddGraph(logger, logger, Speed.Name, Speed.Category, 0, x, logger.GetMappedColumnIndex(Speed, true), lapList));
            return chart;
        }

        [Fact]
        public void LineChartOfADataTypeByTimeAndByDistance()
        {
            DataProfile logger = LoadData();

            GraphInfo byTime = SpeedChart(Chart.ChartType.TimeChart, logger).FindGraph(Speed.Name, logger.DataFilename);
            Assert.Equal(new List<int> { 1 }, byTime.DrawnLaps);
            // Indexes curveItems by lap number. Lap 1 starts at 8 s, so its points run from 0 to
            // 3.5 s in 0.5 s steps, with speeds of 80-150.
            AssertPoints(byTime.curveItems[1], Lap1Rows, r => TimeAt(r) - 8, SpeedAt);
            GraphInfo byDistance = SpeedChart(Chart.ChartType.DistanceChart, logger).FindGraph(Speed.Name, logger.DataFilename);
            // Lap 1's distance restarts at 0 and grows by 100 ft a row, from 0 to 700 ft.
            AssertPoints(byDistance.curveItems[1], Lap1Rows, r => 100 * (r - 8), SpeedAt);

            // Another data type added by its column through the window's action, in its own pane;
            // undo takes the line and its pane away.
            LineChart chart = SpeedChart(Chart.ChartType.TimeChart, logger);
            // Here the column is named by its CSV header "LatG", while the graph is found further
            // down by its data type name "Lateral Gs".
            var action = New<ChartAddGraphAction>(new WindowStandIn(null).Handler, chart, Host(chart), logger, logger, 0,
                logger.GetColumnIndex("Current Lap Time"), "LatG", "G-Forces", new List<int> { 1 });
            action.Do();
            // The lateral G line shares the speed line's lap times: for row 8 the point is (0,
            // 0.3).
            AssertPoints(chart.FindGraph("Lateral Gs", logger.DataFilename).curveItems[1], Lap1Rows, r => TimeAt(r) - 8, LatGAt);
            // A second pane means the new data type did not go onto the speed pane.
            Assert.Equal(2, chart.ChartControl.MasterPane.PaneList.Count);
            // Undo removes both the graph and the pane that Do created.
            action.Undo();
            Assert.Null(chart.FindGraph("Lateral Gs", logger.DataFilename));
            Assert.Single(chart.ChartControl.MasterPane.PaneList);
        }

        [Fact]
        public void LapAddedAndRemoved()
        {
            DataProfile logger = LoadData();
            var map = new MapChart(Chart.ChartType.DistanceChart);
            var plot = new PlotChart(Chart.ChartType.DistanceChart);
            map.AddGraph(logger, logger, "Map", null, 0, logger.GpsXColumnIndex, logger.GpsYColumnIndex, new List<int> { 1 });
            plot.AddGraph(logger, logger, "G-Plot", null, 0, logger.LatGColumnIndex, logger.AccelGColumnIndex, new List<int> { 1 });
            LineChart line = SpeedChart(Chart.ChartType.DistanceChart, logger);
            // The G-plot's curve count before the insert. It is kept as a baseline rather than
            // assumed, and checked again after the removal.
            int plotCurves = plot.ChartControl.GraphPane.CurveList.Count;

            // Lap 0 checked on the distance tab: WelriRaWindow.InsertLapIntoGraphs.
            var lap0 = new List<int> { 0 };
            // The map and G-plot take no reference profile (null), unlike the line chart below,
            // which gets the profile twice.
            map.InsertLapIntoGraph(logger, null, null, "Map", 0, logger.GpsXColumnIndex, logger.GpsYColumnIndex, lap0);
            plot.InsertLapIntoGraph(logger, null, null, "G-Plot", 0, logger.LatGColumnIndex, logger.AccelGColumnIndex, lap0);
            line.InsertLapIntoGraph(logger, logger, 0, logger.GetColumnIndex("Current Lap Distance"), lap0);
            foreach (Chart chart in new Chart[] { map, plot, line })
            {
                Assert.Equal(new List<int> { 0, 1 }, chart.FindGraph(chart == map ? "Map" : chart == plot ? "G-Plot" : Speed.Name, logger.DataFilename).DrawnLaps);
            }
            // Lap 0 is drawn against the fastest lap's distance: the same 100 ft steps.
            AssertPoints(line.FindGraph(Speed.Name, logger.DataFilename).curveItems[0], Lap0Rows, r => 100 * r, SpeedAt);
            // Map points are offset from the track's first point (1000, 2000), so lap 0 traces the
            // square from (0, 0).
            AssertPoints(map.FindGraph("Map", logger.DataFilename).curveItems[0], Lap0Rows, r => XAt(r) - 1000, r => YAt(r) - 2000);
            // Inserting a lap adds exactly one curve to the G-plot.
            Assert.Equal(plotCurves + 1, plot.ChartControl.GraphPane.CurveList.Count);

            // Unchecked again: WelriRaWindow.RemoveLapFromAllGraphs.
            map.RemoveLapFromGraph("Map", logger, logger.DataFilename, 0);
            // The line chart removes the lap from all of its graphs at once, while the map and
            // G-plot remove it per graph name.
            plot.RemoveLapFromGraph("G-Plot", logger, logger.DataFilename, 0);
            line.RemoveLapFromAllGraphs(logger.DataFilename, logger, 0);
            Assert.Equal(new List<int> { 1 }, map.FindGraph("Map", logger.DataFilename).DrawnLaps);
            Assert.Equal(new List<int> { 1 }, line.FindGraph(Speed.Name, logger.DataFilename).DrawnLaps);
            Assert.Single(map.ChartControl.GraphPane.CurveList);
            // One curve on the first pane: only lap 1's speed line is left.
            Assert.Single(line.ChartControl.MasterPane.PaneList[0].CurveList);
            Assert.Equal(plotCurves, plot.ChartControl.GraphPane.CurveList.Count);
        }

        [Fact]
        public void MapChartDrawsTheTrackFromTheLapStart()
        {
            DataProfile logger = LoadData();
            var map = new MapChart(Chart.ChartType.TimeChart);
            map.AddGraph(logger, logger, "Map", null, 0, logger.GpsXColumnIndex, logger.GpsYColumnIndex, new List<int> { 1 });

            // Lap 1's rows 8-15 repeat the track from the same start, so the offsets match lap
            // 0's.
            AssertPoints(map.FindGraph("Map", logger.DataFilename).curveItems[1], Lap1Rows, r => XAt(r) - 1000, r => YAt(r) - 2000);
            // The view is fitted to the track, a 200 ft square from the lap start.
            Assert.Equal(new[] { 0.0, 200, 0, 200 }, new[] { map.Zoom.minX, map.Zoom.maxX, map.Zoom.minY, map.Zoom.maxY });
        }

        [Fact]
        public void GPlotDrawsLateralAgainstAccelerationGs()
        {
            DataProfile logger = LoadData();
            var plot = new PlotChart(Chart.ChartType.TimeChart);
            plot.AddGraph(logger, logger, "G-Plot", null, 0, logger.LatGColumnIndex, logger.AccelGColumnIndex, new List<int> { 1 });

            // The x value is lateral G and the y value is acceleration G. Row 8, for example,
            // gives (0.3, -0.5).
            AssertPoints(plot.FindGraph("G-Plot", logger.DataFilename).curveItems[1], Lap1Rows, LatGAt, AccelGAt);
        }

        [Fact]
        public void ChartSettingsAreSavedWithTheProjectAndRestored()
        {
            ProjectKit kit = ProjectKit.Empty("Charts");
            Project project = kit.Project;
            // AddInput draws the fastest lap (1).
            DataProfile logger = AddDataFile(kit, "Laps", 100);
            // On the time tab: lateral Gs added and lap 0 checked (InsertLapIntoGraphs, UpdateChartManager).
            ChartManager.ChartInfo time = project.ChartManager.Charts[0];
            New<ChartAddGraphAction>(kit.Window.Handler, time.LineChart, Host(time.LineChart), logger, logger, 0,
                logger.GetColumnIndex("Current Lap Time"), "LatG", "G-Forces", new List<int> { 1 }).Do();
            var lap0 = new List<int> { 0 };
            time.MapChart.InsertLapIntoGraph(logger, null, null, "Map", 0, logger.GpsXColumnIndex, logger.GpsYColumnIndex, lap0);
            time.PlotChart.InsertLapIntoGraph(logger, null, null, "G-Plot", 0, logger.LatGColumnIndex, logger.AccelGColumnIndex, lap0);
            time.LineChart.InsertLapIntoGraph(logger, logger, 0, logger.GetColumnIndex("Current Lap Time"), lap0);
            // The tab's record of the checked laps per file is set by hand, because only the
            // charts were changed above.
            time.InputsLapMap[logger.DataFilename] = new List<int> { 0, 1 };

            // Saved as WelriRaWindow.SaveProject does, opened as OpenProject does.
            project.Save(false);
            // Copies the profiles the project uses into its directory, so that the reopened
            // project finds them.
            DataProfileManager.Singleton.CopySandboxDataProfilesToProject(project);
            // A fresh Project read from the same directory, so every value asserted below comes
            // from the saved files.
            var reopened = new Project(project.DirName);
            reopened.Load(false);

            string f = reopened.DataLoggerList[0].DataFilename;
            ChartManager.ChartInfo restored = reopened.ChartManager.Charts[0];
            Assert.Equal(new List<int> { 0, 1 }, restored.InputsLapMap[f]);
            Assert.Equal(new List<int> { 0, 1 }, restored.MapChart.FindGraph("Map", f).DrawnLaps);
            Assert.Equal(new List<int> { 0, 1 }, restored.PlotChart.FindGraph("G-Plot", f).DrawnLaps);
            Assert.Equal(new List<int> { 0, 1 }, restored.LineChart.FindGraph(Speed.Name, f).DrawnLaps);
            // Lap 0 starts at 0 s, so its lap times equal the running times 0-7 s.
            AssertPoints(restored.LineChart.FindGraph("Lateral Gs", f).curveItems[0], Lap0Rows, TimeAt, LatGAt);
            Assert.Equal(2, restored.LineChart.ChartControl.MasterPane.PaneList.Count);
            // The distance tab kept its own selection: the fastest lap, speed only.
            ChartManager.ChartInfo distance = reopened.ChartManager.Charts[1];
            // Only the time tab was changed, so the distance tab still draws the fastest lap
            // alone.
            Assert.Equal(new List<int> { 1 }, distance.InputsLapMap[f]);
            // Lap 1's distance points run from 0 to 700 ft, the same as for the freshly loaded
            // file.
            AssertPoints(distance.LineChart.FindGraph(Speed.Name, f).curveItems[1], Lap1Rows, r => 100 * (r - 8), SpeedAt);
            Assert.Single(distance.LineChart.ChartControl.MasterPane.PaneList);
        }

        [Fact]
        public void ASecondDataFileIsChartedAgainstTheReferenceUntilItBecomesTheReference()
        {
            ProjectKit kit = ProjectKit.Empty("Charts");
            Project project = kit.Project;
            DataProfile coarse = AddDataFile(kit, "Coarse", 100);
            DataProfile fine = AddDataFile(kit, "Fine", 50);
            ChartManager charts = project.ChartManager;
            // The first file added becomes the reference the other files are charted against.
            Assert.Same(coarse, charts.RefLogger);

            // The fine file (rows 16-31 are its lap 1) gets the speed line the charts already show.
            var fineLap1 = Enumerable.Range(16, 16);
            // The 50 ft file has 16 rows per lap at 0.25 s apart on lap 1: row 16 is at 0 s and
            // row 17 at 0.25 s.
            AssertPoints(charts.Charts[0].LineChart.FindGraph(Speed.Name, fine.DataFilename).curveItems[1], fineLap1,
                r => TimeAt(r, 50) - 8, SpeedAt);
            // By distance it is sampled at the reference's fastest lap: every other row, 100 ft apart.
            AssertPoints(charts.Charts[1].LineChart.FindGraph(Speed.Name, fine.DataFilename).curveItems[1], Enumerable.Range(0, 8),
                k => 100 * k, k => SpeedAt(16 + 2 * k));

            // The coarse file removed as the window removes it: the fine one is the reference now.
            var remove = new DataFileRemoveAction(kit.Window.Handler);
            // Queues the first data file, the coarse one, for the remove action.
            remove.AddDataInputFile(0);
            remove.Do();
            // With the coarse file gone, the only remaining file becomes the reference.
            Assert.Same(fine, charts.RefLogger);
            Assert.Null(charts.Charts[1].LineChart.FindGraph(Speed.Name, coarse.DataFilename));
            AssertPoints(charts.Charts[1].LineChart.FindGraph(Speed.Name, fine.DataFilename).curveItems[1], fineLap1,
                r => 50 * (r - 16), SpeedAt);

            // Undone, the coarse file is the reference again and the fine one is charted against it.
            remove.Undo();
            // The reference is matched by file name here, not by object identity.
            Assert.Equal(coarse.DataFilename, charts.RefLogger.DataFilename);
            AssertPoints(charts.Charts[1].LineChart.FindGraph(Speed.Name, fine.DataFilename).curveItems[1], Enumerable.Range(0, 8),
                k => 100 * k, k => SpeedAt(16 + 2 * k));
        }

        private static string MarkerText(LineChart chart)
        {
            // Exactly one text object in the first pane may be visible: the marker's label.
            return chart.ChartControl.MasterPane.PaneList[0].GraphObjList.OfType<TextObj>().Single(t => t.IsVisible).Text;
        }

        [Fact]
        public void TheMarkerFollowsTheSliderThroughTheSelectedLaps()
        {
            DataProfile logger = LoadData();
            // Time tab: the slider runs through laps 0 (8 s) and 1 (4 s) laid end to end.
            LineChart byTime = SpeedChart(Chart.ChartType.TimeChart, logger, 0, 1);
            var map = new MapChart(Chart.ChartType.TimeChart);
            map.AddGraph(logger, logger, "Map", null, 0, logger.GpsXColumnIndex, logger.GpsYColumnIndex, new List<int> { 0, 1 });
            var laps = new List<int> { 0, 1 };
            // Slider time 3 falls in lap 0 at 3 s, which is row 3 with speed 30. The label shows
            // the lap numbered from 1.
            byTime.MoveMarker(3, logger, logger, laps);
            Assert.Equal("Lap = 1 : 3.00, 30.00", MarkerText(byTime));
            // Slider time 9 is past lap 0's 8 s, so it lands 1 s into lap 1.
            byTime.MoveMarker(9, logger, logger, laps);
            map.MoveMarker(9, logger, logger, laps);
            // 1 s into lap 1 is row 10, 200 ft along the track: the first corner.
            Assert.Equal("Lap = 2 : 1.00, 100.00", MarkerText(byTime));
            // The map's marker is the one visible ellipse, and its Tag holds its point.
            EllipseObj marker = map.ChartControl.GraphPane.GraphObjList.OfType<EllipseObj>().Single(e => e.IsVisible);
            // Row 10 at (1200, 2000), offset from the track start, gives (200, 0).
            Assert.Equal(new PointPair(200, 0), (PointPair)marker.Tag);

            // Distance tab: the slider runs through the reference's fastest lap (4 s).
            LineChart byDistance = SpeedChart(Chart.ChartType.DistanceChart, logger, 1);
            // On the distance tab, 1 s into the fastest lap is row 10, 200 ft along, with speed
            // 100.
            byDistance.MoveMarker(1, logger, logger, new List<int> { 1 });
            Assert.Equal("Lap = 2 : 200.00, 100.00", MarkerText(byDistance));
        }

        [Fact]
        public void AMapZoomKeepsEqualScalesAndIsUndone()
        {
            DataProfile logger = LoadData();
            var map = new MapChart(Chart.ChartType.TimeChart);
            // A 400 x 200 control makes the plot area wider than high, which forces the zoom to
            // widen X.
            map.ChartControl.Size = new System.Drawing.Size(400, 200);
            map.AddGraph(logger, logger, "Map", null, 0, logger.GpsXColumnIndex, logger.GpsYColumnIndex, new List<int> { 1 });
            GraphPane pane = map.ChartControl.GraphPane;
            // A copy of the zoom fitted to the track, which the action restores on Undo.
            var fitted = new Chart.ZoomInfo(map.Zoom);

            // The user zooms to the square (0, 0)-(100, 100) in a chart twice as wide as high.
            var zoom = new FixedAspectChartZoomAction(new WindowStandIn(null).Handler, map.ChartControl, map,
                new Chart.ZoomInfo(0, 100, 0, 100), fitted);
            zoom.Do();
            // The square's 100 units span the shorter side (the height), which fixes the scale for
            // both axes.
            double unitsPerPixel = 100 / Math.Min(pane.Chart.Rect.Width, pane.Chart.Rect.Height);
            Assert.True(pane.Chart.Rect.Width > pane.Chart.Rect.Height);
            // X is centred on 50 and widened to the full plot width at the same scale. For
            // example, a 300 x 150 px area gives 2/3 unit per pixel and an X range of -50 to 150.
            Assert.Equal(50 - unitsPerPixel * pane.Chart.Rect.Width / 2, pane.XAxis.Scale.Min, 3);
            Assert.Equal(50 + unitsPerPixel * pane.Chart.Rect.Width / 2, pane.XAxis.Scale.Max, 3);
            // Y keeps exactly the requested 0-100 range, because the height is the limiting side.
            Assert.Equal(0, pane.YAxis.Scale.Min, 6);
            Assert.Equal(100, pane.YAxis.Scale.Max, 6);

            // Undo puts back the fitted 0-200 square from before the zoom.
            zoom.Undo();
            Assert.Equal(new[] { 0.0, 200, 0, 200 }, new[] { map.Zoom.minX, map.Zoom.maxX, map.Zoom.minY, map.Zoom.maxY });
            Assert.Equal(0, pane.YAxis.Scale.Min, 6);
            Assert.Equal(200, pane.YAxis.Scale.Max, 6);
        }

        [Fact]
        public void ATemplateKeepsTheChartedDataTypesForTheNextProjectsData()
        {
            ProjectKit kit = ProjectKit.Empty("Charts");
            Project project = kit.Project;
            DataProfile logger = AddDataFile(kit, "Laps", 100);
            ChartManager.ChartInfo time = project.ChartManager.Charts[0];
            New<ChartAddGraphAction>(kit.Window.Handler, time.LineChart, Host(time.LineChart), logger, logger, 0,
                logger.GetColumnIndex("Current Lap Time"), "LatG", "G-Forces", new List<int> { 1 }).Do();
            project.Save(false);
            DataProfileManager.Singleton.CopySandboxDataProfilesToProject(project);

            // Saved as a template and a new project made from it, as the window does.
            string template = "Template" + Guid.NewGuid().ToString("N");
            // A GUID-suffixed name keeps each run's template and project distinct from earlier
            // runs.
            Assert.True(ProjectManager.Singleton.SaveProjectAsTemplate(project.DirName, Path.Combine(ProjectManager.Singleton.TemplatesRootDir, template)));
            string name = "FromTemplate" + Guid.NewGuid().ToString("N");
            Assert.True(ProjectManager.Singleton.CreateProjectDir(name));
            Project created = ProjectManager.Singleton.CreateNewProjectFromTemplate(name, template);
            var reopened = new Project(created.DirName);
            reopened.Load(false);
            // The new project's sandbox is set up before a file is added to it.
            Assert.True(ProjectManager.Singleton.InitializeProjectSandboxDir(reopened.DirName));

            // The new project's data gets a line for each data type the template charts.
            DataProfile data = AddDataFile(new ProjectKit { Project = reopened, Window = new WindowStandIn(reopened) }, "Next", 100);
            // The template carried over both data types, speed and lateral G, with their separate
            // panes.
            LineChart line = reopened.ChartManager.Charts[0].LineChart;
            AssertPoints(line.FindGraph(Speed.Name, data.DataFilename).curveItems[1], Lap1Rows, r => TimeAt(r) - 8, SpeedAt);
            AssertPoints(line.FindGraph("Lateral Gs", data.DataFilename).curveItems[1], Lap1Rows, r => TimeAt(r) - 8, LatGAt);
            Assert.Equal(2, line.ChartControl.MasterPane.PaneList.Count);
        }

        [Fact]
        public void ChangedDataSettingsRedrawTheChartsWithTheNewLaps()
        {
            ProjectKit kit = ProjectKit.Empty("Charts");
            Project project = kit.Project;
            DataProfile logger = AddDataFile(kit, "Laps", 100);
            LineChart line = project.ChartManager.Charts[0].LineChart;

            // Ignoring the first lap leaves the 4 s lap (rows 8-15) as lap 0, the fastest.
            var ignoreFirst = new DataProfile(logger);
            // Ignoring lap 0 leaves rows 8-15 as the only lap, numbered 0.
            ignoreFirst.IgnoreFirstLap = true;
            // The two zeros are the data file index and a current time of 0.
            var change = new DataFileSettingsChanged(kit.Window.Handler, DataFileSettingsChanged.SubAction.EditDataSettings, 0, 0);
            // The first profile is the old settings, copied before the change, and the second is
            // the new one.
            change.AddDataProfile(0, new DataProfile(logger), ignoreFirst);
            change.Do();
            DataProfile changed = project.DataLoggerList[0];
            // The single remaining lap is both lap 0 and the fastest.
            Assert.Equal(1, changed.LapCount);
            Assert.Same(changed, project.ChartManager.RefLogger);
            Assert.Equal(new List<int> { 0 }, project.ChartManager.Charts[0].InputsLapMap[changed.DataFilename]);
            GraphInfo speed = line.FindGraph(Speed.Name, changed.DataFilename);
            // The graph now reads from the new profile object that replaced the old one in
            // DataLoggerList.
            Assert.Same(changed, speed.logger);
            Assert.Equal(new List<int> { 0 }, speed.DrawnLaps);
            // The same rows 8-15 as before, still timed from 8 s, now drawn as lap 0.
            AssertPoints(speed.curveItems[0], Lap1Rows, r => TimeAt(r) - 8, SpeedAt);

            change.Undo();
            // Undo puts a profile back in the list, and the speed graph follows it to lap 1 again.
            Assert.Same(project.DataLoggerList[0], line.FindGraph(Speed.Name, logger.DataFilename).logger);
            Assert.Equal(new List<int> { 1 }, line.FindGraph(Speed.Name, logger.DataFilename).DrawnLaps);
        }
    }
}
