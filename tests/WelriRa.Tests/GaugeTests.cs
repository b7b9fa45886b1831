/*
 * Builds gauges in temporary folders, renders them against a small generated data file, and checks
 * the drawn pixels and the saved gauge files. The helpers run in a fixed order: NewGauge creates
 * the gauge and Add attaches components under a parent. Frames then opens the data, binds each
 * gauge input to the column of its type, configures the gauge and draws one bitmap per requested
 * time. Lit, LitAt and Box probe those bitmaps at points worked out from the data values. The
 * later tests rewrite saved XML, export and import packs, and manage toolbox gauges through
 * GaugeManager.Singleton, which all tests share; those tests make their names unique with a GUID.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Xml;
using Xunit;

namespace WelriRa.Tests
{
    /// <summary>
    /// Gauges as the program keeps them: built from GaugeManager's registered components, saved
    /// with GaugeManager.SaveGauge, loaded with new Gauge(dir), bound to a data file through
    /// GaugeSettings' input mappings (as Project.SetupGauges binds them) and drawn with Gauge.Draw
    /// (as Project.DrawGauges draws a frame). The data file ("GPX (Holux)" profile) has Speed 0, 25,
    /// 50, 100 at 0..3 s, going round a square SW, SE, NE, NW of 0.001 degree sides.
    /// </summary>
    public class GaugeTests
    {
        /// <summary>
        /// Row i of the data file holds Speeds[i] at i seconds, so a frame at 1 s reads 25 and a
        /// frame at 3 s reads 100. The expected angles and offsets in the tests are worked out from
        /// these four values.
        /// </summary>
        internal static readonly double[] Speeds = { 0, 25, 50, 100 };

        /// <summary>
        /// Each call writes and opens a new file, so tests never share a DataProfile or its
        /// CurrentTime.
        /// </summary>
        internal static DataProfile OpenData()
        {
            // Init runs before the profile manager singleton is used below.
            TestEnvironment.Init();
            // Each string is latitude then longitude, and row i gets time i and Speeds[i], so rows
            // 0 and 2 are opposite corners of the square.
            string[] latLon = { "45.000,-122.001", "45.000,-122.000", "45.001,-122.000", "45.001,-122.001" };
            string csv = ProjectKit.WriteDataFile(TestEnvironment.NewTempDir(), new double[] { 0, 1, 2, 3 }, Speeds, latLon);
            // The profile is picked from the file's own content, not named here.
            var profile = new DataProfile(DataProfileManager.Singleton.FindBestProfile(csv));
            // The test requires OpenDataFile to return null, so any other result stops the test
            // here instead of surfacing later as a blank frame.
            Assert.Null(profile.OpenDataFile(csv));
            return profile;
        }

        /// <summary>
        /// Each getter looks the type up again by category and name on every read; the returned
        /// types are what Bind later matches against data columns.
        /// </summary>
        internal static DataProfileManager.DataType SpeedType { get { return DataProfileManager.Singleton.GetDataType("Velocity", "Speed (Meters/Second)"); } }
        internal static DataProfileManager.DataType XType { get { return DataProfileManager.Singleton.GetDataType("Positional", "Longitude / X Position (Feet)"); } }
        internal static DataProfileManager.DataType YType { get { return DataProfileManager.Singleton.GetDataType("Positional", "Latitude / Y Position (Feet)"); } }

        /// <summary>
        /// A new gauge as the toolbox's New Gauge makes one, with the inputs Value, X and Y.
        /// </summary>
        internal static Gauge NewGauge(float width, float height)
        {
            // Init must come first because the singletons used by the type getters and by saving
            // depend on it.
            TestEnvironment.Init();
            var gauge = new Gauge();
            // SetDefaults runs before the assignments below, so the name, folder and size set
            // afterwards are the values the tests rely on.
            gauge.SetDefaults();
            gauge.Name = "Test";
            // Each gauge gets its own temporary folder, so saved files and written images from
            // different tests never mix.
            gauge.GaugeDir = TestEnvironment.NewTempDir();
            gauge.Width = width;
            gauge.Height = height;
            // The input order Value, X, Y matters: the round-trip test checks this order after
            // loading, and the version-one test assigns old types by position.
            gauge.Inputs.Add(new Input("Value", SpeedType, false));
            gauge.Inputs.Add(new Input("X", XType, false));
            gauge.Inputs.Add(new Input("Y", YType, false));
            return gauge;
        }

        /// <summary>
        /// As AddComponentAction adds one (parent first, then defaults) and InputProperty binds its
        /// slots by gauge input name.
        /// </summary>
        internal static T Add<T>(Component parent, T component, float x, float y, params string[] slots) where T : Component
        {
            // The parent is assigned before SetDefaults, the same order the program uses when
            // adding a component.
            component.Parent = parent;
            component.SetDefaults();
            component.X = x;
            component.Y = y;
            // Slots bind by position, with slots[i] naming the component's i-th input. With no
            // slots the defaults stay. Passing slots to a component without inputs makes the cast
            // throw InvalidCastException; the cast goes through object because T cannot be cast
            // directly.
            for (int i = 0; i < slots.Length; i++)
                ((ComponentWithInputs)(object)component).Inputs[i].Name = slots[i];
            // The child is appended last, so the order of children follows the order of Add calls,
            // which the load tests compare.
            parent.Children.Add(component);
            return component;
        }

        /// <summary>
        /// The project's settings for the gauge: each input mapped to the data file's column of
        /// its type, as GaugeInputDialog and AddInputAction choose it.
        /// </summary>
        internal static GaugeSettings Bind(Gauge gauge, DataProfile data)
        {
            // The settings take the gauge's name, and each mapping stores the column by its name,
            // not by its index.
            var settings = new GaugeSettings(gauge.Name);
            foreach (Input input in gauge.Inputs)
            {
                // The second argument asks for a mapped column; a negative result means the file
                // has no column of that type, and the next line fails the test naming the input.
                int column = data.GetMappedColumnIndex(input.Type, true);
                Assert.True(column >= 0, "no column for " + input.Name);
                // The mapping is keyed by input name, so two inputs with the same name would leave
                // only the last mapping.
                settings.InputMappings[input.Name] = new InputMapping(input.Name, 0, data.DataColumns[column].Name, false);
            }
            return settings;
        }

        /// <summary>
        /// One frame at the data time, on a transparent bitmap.
        /// </summary>
        internal static Bitmap Frame(Gauge gauge, DataProfile data, double time)
        {
            // CurrentTime is set before drawing so the components read that row; time 2 gives
            // Speed 50.
            data.CurrentTime = time;
            // A 32-bit ARGB bitmap starts fully transparent, so any pixel with alpha above zero
            // was drawn by the gauge. Lit and Box depend on this. Fractional sizes are truncated.
            var bitmap = new Bitmap((int)gauge.Width, (int)gauge.Height, PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                // The program's own graphics options are applied so antialiasing and text
                // rendering match a real frame.
                ImageManager.SetGraphicsOptions(g);
                gauge.Draw(g, 0, 0, new List<DataProfile> { data }, false);
            }
            return bitmap;
        }

        /// <summary>
        /// Configures the gauge as a project does and draws it at each time.
        /// </summary>
        internal static Bitmap[] Frames(Gauge gauge, params double[] times)
        {
            // A new data file is opened for each call, and all the frames below share it, each
            // Frame moving its CurrentTime.
            DataProfile data = OpenData();
            // Configure takes the bound settings before any drawing happens.
            gauge.Configure(Bind(gauge, data), new List<DataProfile> { data });
            // ToArray draws every frame at once and in the order of times. A lazy sequence would
            // draw later, at whatever CurrentTime was left.
            return times.Select(t => Frame(gauge, data, t)).ToArray();
        }

        /// <summary>
        /// True when a pixel of the 3x3 square around the point is drawn.
        /// </summary>
        internal static bool Lit(Bitmap b, double x, double y)
        {
            // The 3x3 window allows for rounding and antialiased edges. For example, Lit(b, 98,
            // 57.5) rounds y to 58 and checks x 97..99, y 57..59.
            for (int dx = -1; dx <= 1; dx++)
                for (int dy = -1; dy <= 1; dy++)
                {
                    int px = (int)Math.Round(x) + dx, py = (int)Math.Round(y) + dy;
                    // Points outside the bitmap are skipped rather than read, and alpha above 60
                    // counts faint antialiased edges as drawn.
                    if (px >= 0 && py >= 0 && px < b.Width && py < b.Height && b.GetPixel(px, py).A > 60)
                        return true;
                }
            return false;
        }

        /// <summary>
        /// The point at the radius along the angle (degrees clockwise from +x, as GDI+ draws).
        /// </summary>
        internal static bool LitAt(Bitmap b, float cx, float cy, double angle, double radius)
        {
            // Degrees become radians, and because bitmap y grows downward a positive angle turns
            // clockwise. From (60, 60) at radius 30, 270 degrees gives (60, 30), straight up, and
            // 202.5 gives about (32.3, 71.5), down and to the left.
            double r = angle * Math.PI / 180;
            return Lit(b, cx + radius * Math.Cos(r), cy + radius * Math.Sin(r));
        }

        /// <summary>
        /// The box of the pixels in the area that match.
        /// </summary>
        internal static RectangleF Box(Bitmap b, Rectangle area, Func<Color, bool> match)
        {
            // Minimums start at int.MaxValue and maximums at -1, so the first match sets all four;
            // if maxX is still -1, nothing matched.
            int minX = int.MaxValue, minY = int.MaxValue, maxX = -1, maxY = -1;
            // The area's Right and Bottom are exclusive, so a 50-pixel-wide area starting at 320
            // scans x 320..369.
            for (int x = area.Left; x < area.Right; x++)
                for (int y = area.Top; y < area.Bottom; y++)
                    if (match(b.GetPixel(x, y)))
                    {
                        minX = Math.Min(minX, x); maxX = Math.Max(maxX, x);
                        minY = Math.Min(minY, y); maxY = Math.Max(maxY, y);
                    }
            // The +1 makes the size inclusive: a single matching pixel at (5, 7) gives the box (5,
            // 7, 1, 1). When nothing matched, the result is RectangleF.Empty, which the tests
            // compare against.
            return maxX < 0 ? RectangleF.Empty : new RectangleF(minX, minY, maxX - minX + 1, maxY - minY + 1);
        }

        /// <summary>
        /// Sets the range to come from the data (0..100 here) in place of a manual 0..200.
        /// </summary>
        internal static void RangeFromData(Gauge gauge)
        {
            // Every child must have a public AnalogRangeSettings property; otherwise GetProperty
            // returns null and the GetValue call throws.
            foreach (Component c in gauge.Children)
            {
                // The range is read by reflection because the components expose it under the same
                // name without a common type shown here.
                var range = (AnalogRangeSettings)c.GetType().GetProperty("AnalogRangeSettings").GetValue(c);
                // A manual maximum of 200 makes the expected angles fail unless it is ignored. For
                // 50 on 135..405 degrees, a range of 0..200 gives 135 + 67.5 = 202.5, while the
                // data range 0..100 gives 270.
                range.ScaleMax = 200;
                range.ManualMinAndMaxValue = false;
            }
        }

        /// <summary>
        /// The alpha and channel limits accept the solid red car image with its antialiased edge
        /// pixels. The position test expects the dots of MapDot and GPlot to match it as well.
        /// </summary>
        internal static bool IsRed(Color c) { return c.A > 100 && c.R > 150 && c.G < 100 && c.B < 100; }

        internal static string WriteImage(string dir, string name, int w, int h, Color color)
        {
            // Each image is a single solid color over the whole size. Color.FromArgb with three
            // values is fully opaque, so its red channel can be read back exactly.
            using (var bitmap = new Bitmap(w, h))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                    g.Clear(color);
                bitmap.Save(Path.Combine(dir, name), ImageFormat.Png);
            }
            // Only the bare name is returned, which the tests assign to ImageFile while the file
            // itself goes into the gauge's folder.
            return name;
        }

        /// <summary>
        /// The gauge file as Gauge.Save writes it, read back as text.
        /// </summary>
        internal static string Saved(Gauge gauge)
        {
            // Saving goes through the manager, and the whole file is read back as text so that two
            // saves can be compared exactly.
            GaugeManager.Singleton.SaveGauge(gauge);
            return File.ReadAllText(Path.Combine(gauge.GaugeDir, Gauge.GaugeFilename));
        }

        [Fact]
        public void GaugeOfEveryKindIsSavedAndLoadedBackEqual()
        {
            Gauge gauge = NewGauge(300, 200);
            gauge.Transparency = 0.5f;
            gauge.GaugeRotation = 10;
            gauge.ThumbnailBackgroundColorSettings.SetToDefaults(Color.Olive);
            var kinds = GaugeManager.Singleton.ComponentList;
            // The count of registered kinds is fixed here, so adding a kind fails this test until
            // the new kind is covered.
            Assert.Equal(26, kinds.Count);
            MapComponent map = null;
            // Ordering by XmlNodeName gives a fixed order of children, which makes the
            // type-by-type comparison after loading meaningful.
            foreach (Component kind in kinds.Values.OrderBy(k => k.XmlNodeName))
            {
                // The two map children are skipped here and added under the map afterwards, since
                // they are placed inside a map rather than on the gauge.
                if (kind is MapDot || kind is MapPositionImage)
                    continue;
                // CreateInstance makes a new component from the registered kind, and no slots are
                // passed, so the loop below names every slot.
                Component c = Add(gauge, kind.CreateInstance(), 3, 4);
                if (c is ComponentWithInputs)
                    foreach (Input slot in ((ComponentWithInputs)c).Inputs)
                        slot.Name = "Value";
                if (c is MapComponent)
                    map = (MapComponent)c;
            }
            // map is set only if the registry holds a MapComponent; otherwise Add would get a null
            // parent and throw.
            Add(map, new MapDot(), 1, 2, "X", "Y");
            Add(map, new MapPositionImage(), 5, 6, "X", "Y", "Value");
            // A filled rectangle nested under the first bar checks that children of a component
            // other than a map survive saving.
            Component bar = gauge.Children.First(c => c is Bar);
            Add(bar, new FilledRectangleComponent(), 7, 8);
            WriteImage(gauge.GaugeDir, "pic.png", 8, 6, Color.Blue);
            // Single requires exactly one GaugeImage among the children, which holds because each
            // kind was added once.
            gauge.Children.OfType<GaugeImage>().Single().ImageFile = "pic.png";
            // Settings away from their defaults in the kinds and settings written for this program.
            var needle = gauge.Children.OfType<NonLinearImageNeedle>().Single();
            needle.ImageFile = "pic.png";
            needle.AxisX = 3;
            needle.Loop = true;
            needle.AnalogRangeSettings.ScaleMax = 150;
            needle.AnalogRangeSettings.MinAngle = 100;
            needle.AnalogRangeSettings.ManualMinAndMaxValue = false;
            needle.AnalogStepSettings.AddStep(new AnalogStepSettings.AnalogStepInfo(40, 200));
            var plot = gauge.Children.OfType<GPlot>().Single();
            plot.MaxG = 3;
            plot.RingCount = 2;
            plot.DotColorSettings.SetToDefaults(Color.Lime);
            var chart = gauge.Children.OfType<ChartComponent>().Single();
            chart.Duration = 4;
            chart.MinValue = -5;
            var text = gauge.Children.OfType<DynamicGaugeText>().Single().TextSettings;
            text.FontFace = "Courier New";
            text.Bold = true;
            text.Align = StringAlignment.Far;
            text.RectWidth = 77;
            // The saved text is captured before loading so later saves can be compared with it.
            string saved = Saved(gauge);

            var loaded = new Gauge(gauge.GaugeDir);
            // Children must come back as the same types in the same order.
            Assert.Equal(gauge.Children.Select(c => c.GetType()), loaded.Children.Select(c => c.GetType()));
            Assert.IsType<FilledRectangleComponent>(loaded.Children.First(c => c is Bar).Children.Single());
            Assert.Equal(new[] { typeof(MapDot), typeof(MapPositionImage) }, loaded.Children.OfType<MapComponent>().Single().Children.Select(c => c.GetType()));
            Assert.Equal(new[] { "Value", "X", "Y" }, loaded.Inputs.Select(i => i.Name));
            Assert.Equal("Speed (Meters/Second)", loaded.Inputs[0].Type.Name);
            Assert.Equal(0.5f, loaded.Transparency);
            Assert.Equal(10f, loaded.GaugeRotation);
            Assert.Equal(Color.Olive.ToArgb(), loaded.ThumbnailBackgroundColorSettings.Color.ToArgb());
            // The map position image's slots must come back in the order X, Y, Value.
            Assert.Equal(new[] { "X", "Y", "Value" }, ((ComponentWithInputs)loaded.Children.OfType<MapComponent>().Single().Children[1]).Inputs.Select(i => i.Name));
            var loadedNeedle = loaded.Children.OfType<NonLinearImageNeedle>().Single();
            // Boxed values are compared with Equals, so their types must match as well: 150.0 is a
            // double and 100f is a float, and a float 150 would not equal the saved double.
            Assert.Equal(new object[] { "pic.png", 3f, true, 150.0, 100f, false, 40.0, 200f },
                new object[] { loadedNeedle.ImageFile, loadedNeedle.AxisX, loadedNeedle.Loop, loadedNeedle.AnalogRangeSettings.ScaleMax, loadedNeedle.AnalogRangeSettings.MinAngle,
                               loadedNeedle.AnalogRangeSettings.ManualMinAndMaxValue, loadedNeedle.AnalogStepSettings.Steps.Single().stepValue, loadedNeedle.AnalogStepSettings.Steps.Single().stepAngle });
            var loadedPlot = loaded.Children.OfType<GPlot>().Single();
            Assert.Equal(new object[] { 3.0, 2, Color.Lime.ToArgb() }, new object[] { loadedPlot.MaxG, loadedPlot.RingCount, loadedPlot.DotColorSettings.Color.ToArgb() });
            var loadedChart = loaded.Children.OfType<ChartComponent>().Single();
            Assert.Equal(new[] { 4.0, -5.0 }, new[] { loadedChart.Duration, loadedChart.MinValue });
            var loadedText = loaded.Children.OfType<DynamicGaugeText>().Single().TextSettings;
            Assert.Equal(new object[] { "Courier New", true, StringAlignment.Far, 77f }, new object[] { loadedText.FontFace, loadedText.Bold, loadedText.Align, loadedText.RectWidth });
            // Saving the loaded gauge must reproduce the file text exactly, so loading keeps
            // everything the saver writes.
            Assert.Equal(saved, Saved(loaded));

            // A clone (what the designer edits) saves the same file.
            var clone = (Gauge)loaded.Clone();
            // A clone must also save the same text.
            Assert.Equal(saved, Saved(clone));
        }

        [Fact]
        public void NeedlesPointAtTheValue()
        {
            // Range 0..100 (from the data) over 135..405 degrees: 25 -> 202.5, 50 -> 270. The non-linear ones have
            // a step putting 50 at 180 degrees: 25 -> 157.5.
            Gauge gauge = NewGauge(480, 120);
            // The four needles sit at x 60, 180, 300 and 420, all centred at y 60, which the
            // probes below use as centres.
            Add(gauge, new Needle(), 60, 60, "Value");
            // The step is added to the returned component, so each non-linear needle maps 50 to
            // 180 degrees.
            Add(gauge, new NonLinearNeedle(), 180, 60, "Value").AnalogStepSettings.AddStep(new AnalogStepSettings.AnalogStepInfo(50, 180));
            // One white 50x4 image serves both image needles.
            string image = WriteImage(gauge.GaugeDir, "needle.png", 50, 4, Color.White);
            Add(gauge, new ImageNeedle(), 300, 60, "Value").ImageFile = image;
            var nonLinearImage = Add(gauge, new NonLinearImageNeedle(), 420, 60, "Value");
            nonLinearImage.ImageFile = image;
            nonLinearImage.AnalogStepSettings.AddStep(new AnalogStepSettings.AnalogStepInfo(50, 180));
            RangeFromData(gauge);
            // Frames at 1 s and 2 s read 25 and 50.
            Bitmap[] frames = Frames(gauge, 1, 2);

            // The linear needles are probed at radius 30. Each lit probe is paired with an unlit
            // probe at the other frame's angle, so a needle that stays still or draws everywhere
            // fails.
            foreach (float cx in new float[] { 60, 300 })
            {
                Assert.True(LitAt(frames[0], cx, 60, 202.5, 30), "linear needle at 25, x " + cx);
                Assert.False(LitAt(frames[0], cx, 60, 270, 30));
                Assert.True(LitAt(frames[1], cx, 60, 270, 30), "linear needle at 50, x " + cx);
                Assert.False(LitAt(frames[1], cx, 60, 202.5, 30));
            }
            foreach (float cx in new float[] { 180, 420 })
            {
                // With the step, 25 lies halfway between 135 and 180, at 157.5.
                Assert.True(LitAt(frames[0], cx, 60, 157.5, 30), "non-linear needle at 25, x " + cx);
                Assert.False(LitAt(frames[0], cx, 60, 202.5, 30));
                Assert.True(LitAt(frames[1], cx, 60, 180, 30), "non-linear needle at 50, x " + cx);
                Assert.False(LitAt(frames[1], cx, 60, 157.5, 30));
            }
        }

        [Fact]
        public void DesignerPreviewDrawsTheTestValuesAtTheGaugeTransparency()
        {
            // The designer's DrawGauge: the project's settings with X and Y at 0, then
            // GenerateThumbnail, which draws with the components' test values (here 25) instead of
            // the data's current value (50), into a bitmap blended at the gauge's transparency.
            Gauge gauge = NewGauge(240, 120);
            // Transparency 0.5 is expected to halve the alpha of the preview.
            gauge.Transparency = 0.5f;
            // The test value 25 differs from the data's 50 at 2 s, so the probes can tell which
            // value was drawn.
            Add(gauge, new Needle(), 60, 60, "Value").TestValue = 25;
            var nonLinear = Add(gauge, new NonLinearNeedle(), 180, 60, "Value");
            nonLinear.AnalogStepSettings.AddStep(new AnalogStepSettings.AnalogStepInfo(50, 180));
            nonLinear.TestValue = 25;
            Bar bar = Add(gauge, new Bar(), 0, 110, "Value");
            bar.Width = 100;
            bar.Height = 10;
            bar.TestValue = 25;
            DataProfile data = OpenData();
            data.CurrentTime = 2;
            GaugeSettings settings = Bind(gauge, data);
            // X and Y are set to 0 the way the designer sets them before drawing the preview.
            settings.X = 0;
            settings.Y = 0;
            // GenerateThumbnail's BitmapSource is WPF's, which the tests don't compile against.
            var args = new object[] { settings, new List<DataProfile> { data }, null, null };
            // The overload is chosen by having four parameters, and Single fails if there is none
            // or more than one.
            typeof(Gauge).GetMethods().Single(m => m.Name == "GenerateThumbnail" && m.GetParameters().Length == 4).Invoke(gauge, args);
            var frame = new Bitmap((MemoryStream)args[3]);

            Assert.True(LitAt(frame, 60, 60, 202.5, 30), "needle");
            Assert.False(LitAt(frame, 60, 60, 270, 30));
            Assert.True(LitAt(frame, 180, 60, 157.5, 30), "non-linear needle");
            // Nothing is drawn at 180 degrees, where the data value 50 would put the non-linear
            // needle.
            Assert.False(LitAt(frame, 180, 60, 180, 30));
            // Pixel (20, 115) lies inside the bar's 25-pixel fill, and an alpha of 120..135 is
            // about half of 255 at transparency 0.5.
            Assert.InRange(frame.GetPixel(20, 115).A, 120, 135);
            // Pixel (30, 115) lies beyond that fill and stays fully transparent.
            Assert.Equal(0, frame.GetPixel(30, 115).A);
        }

        [Fact]
        public void RotatedGaugeIsTurnedAboutItsCentre()
        {
            // A 100x20 gauge whose bar fills x 0..25, y 0..10 at 1 s; turned half round about its
            // centre (50, 10) the fill lies at x 75..100, y 10..20.
            Gauge gauge = NewGauge(100, 20);
            // A rotation of 180 degrees makes the expected fill the point reflection of the
            // unrotated one through (50, 10).
            gauge.GaugeRotation = 180;
            Bar bar = Add(gauge, new Bar(), 0, 0, "Value");
            bar.Width = 100;
            bar.Height = 10;
            // The frame at 1 s reads 25, so the unrotated fill would span x 0..25.
            Bitmap frame = Frames(gauge, 1)[0];
            // (90, 15) lies inside the rotated fill at x 75..100, y 10..20.
            Assert.True(Lit(frame, 90, 15));
            // (10, 5) is where the unrotated fill would be, so it must be empty.
            Assert.False(Lit(frame, 10, 5));
            // (60, 15) is left of the rotated fill's edge at x 75.
            Assert.False(Lit(frame, 60, 15));
        }

        [Fact]
        public void ArcsAndPiesSweepToTheValue()
        {
            // Each sweeps over 0..100 (from the data) from 135 degrees: to 202.5 at 25 and to 405 at
            // 100; the non-linear ones (step 50 at 180 degrees) to 157.5 at 25 and 180 at 50.
            Gauge gauge = NewGauge(480, 120);
            Add(gauge, new AnimatedArcComponent(), 60, 60, "Value");
            Add(gauge, new AnimatedPieComponent(), 180, 60, "Value");
            Add(gauge, new NonLinearAnimatedArcComponent(), 300, 60, "Value").AnalogStepSettings.AddStep(new AnalogStepSettings.AnalogStepInfo(50, 180));
            Add(gauge, new NonLinearAnimatedPieComponent(), 420, 60, "Value").AnalogStepSettings.AddStep(new AnalogStepSettings.AnalogStepInfo(50, 180));
            RangeFromData(gauge);
            // Frames at 1, 2 and 3 s read 25, 50 and 100.
            Bitmap[] frames = Frames(gauge, 1, 2, 3);

            // Each pair is a centre x and a probe radius: the arc is probed on its ring at radius
            // 50, the pie inside its body at radius 25.
            var linear = new[] { Tuple.Create(60f, 50.0), Tuple.Create(180f, 25.0) };
            foreach (var c in linear)
            {
                // At 25 the sweep covers 135..202.5, so 180 is lit and 240 is not.
                Assert.True(LitAt(frames[0], c.Item1, 60, 180, c.Item2), "linear at 25, x " + c.Item1);
                Assert.False(LitAt(frames[0], c.Item1, 60, 240, c.Item2));
                // At 100 the sweep covers 135..405, everything but the bottom gap: 240 and 30
                // (which is 390) are lit, and 90, straight down, is not.
                Assert.True(LitAt(frames[2], c.Item1, 60, 240, c.Item2), "linear at 100, x " + c.Item1);
                Assert.True(LitAt(frames[2], c.Item1, 60, 30, c.Item2));
                Assert.False(LitAt(frames[2], c.Item1, 60, 90, c.Item2));
            }
            var nonLinear = new[] { Tuple.Create(300f, 50.0), Tuple.Create(420f, 25.0) };
            foreach (var c in nonLinear)
            {
                // With the step, 25 sweeps 135..157.5, so 150 is lit and 170 is not; 50 sweeps to
                // 180, so 170 is lit and 200 is not.
                Assert.True(LitAt(frames[0], c.Item1, 60, 150, c.Item2), "non-linear at 25, x " + c.Item1);
                Assert.False(LitAt(frames[0], c.Item1, 60, 170, c.Item2));
                Assert.True(LitAt(frames[1], c.Item1, 60, 170, c.Item2), "non-linear at 50, x " + c.Item1);
                Assert.False(LitAt(frames[1], c.Item1, 60, 200, c.Item2));
            }
        }

        [Fact]
        public void BarChartAndTapeFollowTheValue()
        {
            Gauge gauge = NewGauge(240, 140);
            Bar bar = Add(gauge, new Bar(), 0, 0, "Value");
            bar.Width = 100;
            bar.Height = 10;
            ChartComponent chart = Add(gauge, new ChartComponent(), 0, 20, "Value");
            chart.Width = 100;
            chart.Height = 50;
            Add(gauge, new TickerTapeComponent(), 0, 80, "Value");
            // Frames at 0..3 s read 0, 25, 50 and 100.
            Bitmap[] frames = Frames(gauge, 0, 1, 2, 3);

            // The bar fills 25 and 50 of its 100 pixels.
            Assert.True(Lit(frames[1], 20, 5));
            // x 30 lies outside the 25-pixel fill even with the 3x3 window, which reaches x 31 at
            // most.
            Assert.False(Lit(frames[1], 30, 5));
            Assert.True(Lit(frames[2], 45, 5));
            Assert.False(Lit(frames[2], 55, 5));
            // The chart's line ends at the right edge at the current value: 25 is 12.5 up from the
            // bottom (y 70), 100 is the top (y 20).
            Assert.True(Lit(frames[1], 98, 57.5));
            Assert.False(Lit(frames[1], 98, 22));
            // 100 puts the line at the top edge, y 20, and the probe at 21.5 still covers y
            // 21..23.
            Assert.True(Lit(frames[3], 98, 21.5));
            Assert.False(Lit(frames[3], 98, 57.5));
            // The 200-pixel tape shows 40 units each side of the value (25 pixels per 10): at 0
            // its right part has ticks, at 100 (its maximum) nothing lies right of the middle.
            var rightPart = new Rectangle(130, 80, 60, 60);
            // Box returns Empty only when no pixel matched, so NotEqual means something is drawn
            // there.
            Assert.NotEqual(RectangleF.Empty, Box(frames[0], rightPart, c => c.A > 60));
            Assert.Equal(RectangleF.Empty, Box(frames[3], rightPart, c => c.A > 60));
        }

        [Fact]
        public void TextAndDigitsShowTheValue()
        {
            Gauge gauge = NewGauge(200, 60);
            DynamicGaugeText text = Add(gauge, new DynamicGaugeText(), 0, 0, "Value");
            // Integer display makes the widths compare "0" with "100".
            text.DisplayAs = "Integer";
            Digit digit = Add(gauge, new Digit(), 100, 0, "Value");
            // Digit image n is a 10x10 square with red 20n+10.
            for (int n = 0; n < 10; n++)
                typeof(Digit).GetProperty("ImageFile" + n).SetValue(digit, WriteImage(gauge.GaugeDir, "d" + n + ".png", 10, 10, Color.FromArgb(20 * n + 10, 0, 0)));
            // Frames at 0, 1 and 3 s read 0, 25 and 100.
            Bitmap[] frames = Frames(gauge, 0, 1, 3);

            // "0" and "100": two more Arial 12 digits (16 px, 0.556 em each) make the text ~18 px wider.
            var textArea = new Rectangle(0, 0, 50, 25);
            RectangleF zero = Box(frames[0], textArea, c => c.A > 60);
            RectangleF hundred = Box(frames[2], textArea, c => c.A > 60);
            // Two extra digits at 16 × 0.556 ≈ 8.9 px each add about 17.8 px, and the range 14..22
            // allows for rendering.
            Assert.InRange(hundred.Width - zero.Width, 14, 22);
            // The digit takes its images' size; the ones digit of 25 is 5, of 100 is 0.
            Assert.Equal(10f, digit.Width);
            // x 112 lies beyond the 10-pixel digit drawn from x 100, so only the ones digit is
            // drawn at that place.
            Assert.Equal(0, frames[1].GetPixel(112, 5).A);
            Assert.Equal(110, frames[1].GetPixel(105, 5).R);
            Assert.Equal(10, frames[2].GetPixel(105, 5).R);
        }

        [Fact]
        public void MapDotImageAndGPlotSitAtThePosition()
        {
            // The square track is 1.414 times taller than wide in the map's feet (Mercator at 45
            // degrees), so in a 100x100 map with a 1.5 pixel margin it spans x 15.7..84.3 and y
            // 1.5..98.5: SW (row 0) at (15.7, 98.5), NE (row 2) at (84.3, 1.5).
            Gauge gauge = NewGauge(360, 120);
            // The first map sits at (10, 10) and the second at (130, 10); the expected points
            // below are offsets from these corners.
            MapComponent map = Add(gauge, new MapComponent(), 10, 10, "X", "Y");
            Add(map, new MapDot(), 0, 0, "X", "Y");
            MapComponent map2 = Add(gauge, new MapComponent(), 130, 10, "X", "Y");
            Add(map2, new MapPositionImage(), 0, 0, "X", "Y", "Value").ImageFile = WriteImage(gauge.GaugeDir, "car.png", 6, 6, Color.Red);
            // Both slots take Value, so the dot moves equally on both axes.
            GPlot plot = Add(gauge, new GPlot(), 300, 60, "Value", "Value");
            // MaxG 100 makes a speed of 100 reach the edge of the plot's radius.
            plot.MaxG = 100;
            // Frames at 0, 2 and 3 s use rows 0 (SW corner), 2 (NE corner) and 3.
            Bitmap[] frames = Frames(gauge, 0, 2, 3);

            foreach (float left in new float[] { 10, 130 })
            {
                var area = new Rectangle((int)left, 10, 100, 100);
                // AssertCentre allows 2 pixels either way for antialiasing and the dot's size.
                AssertCentre(new PointF(left + 15.7f, 10 + 98.5f), Box(frames[0], area, IsRed));
                AssertCentre(new PointF(left + 84.3f, 10 + 1.5f), Box(frames[1], area, IsRed));
            }
            // The G-plot's dot (both inputs on Speed, -100..100 G over the 50 radius): 0 is the
            // centre, 50 a quarter up and right, 100 the top right corner.
            var plotArea = new Rectangle(245, 5, 110, 110);
            AssertCentre(new PointF(300, 60), Box(frames[0], plotArea, IsRed));
            // 50 of 100 G over radius 50 moves 25 right and 25 up, since y decreases upward.
            AssertCentre(new PointF(325, 35), Box(frames[1], plotArea, IsRed));
            AssertCentre(new PointF(350, 10), Box(frames[2], plotArea, IsRed));
        }

        private static void AssertCentre(PointF expected, RectangleF box)
        {
            // The Empty check comes first, so a missing dot fails here instead of comparing the
            // centre of an empty box.
            Assert.NotEqual(RectangleF.Empty, box);
            Assert.InRange(box.X + box.Width / 2, expected.X - 2, expected.X + 2);
            Assert.InRange(box.Y + box.Height / 2, expected.Y - 2, expected.Y + 2);
        }

        [Fact]
        public void FixedKindsDrawInTheirPlace()
        {
            Gauge gauge = NewGauge(480, 240);
            // The face takes its range from the data, like the needles.
            Add(gauge, new AnalogFace(), 60, 60, "Value").AnalogRangeSettings.ManualMinAndMaxValue = false;
            Add(gauge, new ArcComponent(), 180, 60);                                   // -225..45
            Add(gauge, new PieComponent(), 300, 60);                                   // 0..45, r 50
            Add(gauge, new EllipseComponent(), 420, 60);                               // r 10
            Add(gauge, new FilledEllipseComponent(), 60, 180);                         // r 10
            Add(gauge, new RectangleComponent(), 130, 130);                            // 50x50
            Add(gauge, new FilledRectangleComponent(), 250, 130);                      // 50x50
            Add(gauge, new StaticGaugeText(), 320, 130).Text = "WWWW";                 // 50x25 box
            Add(gauge, new GaugeImage(), 400, 130).ImageFile = WriteImage(gauge.GaugeDir, "logo.png", 20, 10, Color.Blue);
            Bitmap frame = Frames(gauge, 1)[0];

            // The face's arc runs 135..405 degrees, leaving the bottom open.
            Assert.True(LitAt(frame, 60, 60, 0, 50));
            Assert.True(LitAt(frame, 60, 60, 270, 50));
            Assert.False(LitAt(frame, 60, 60, 90, 50));
            // For the arc, 180 lies within -225..45, but 90 does not.
            Assert.True(LitAt(frame, 180, 60, 180, 50));
            Assert.False(LitAt(frame, 180, 60, 90, 50));
            // The pie is probed at half its radius: 22.5 lies inside its 0..45 sweep, 90 outside.
            Assert.True(LitAt(frame, 300, 60, 22.5, 25));
            Assert.False(LitAt(frame, 300, 60, 90, 25));
            // The ellipse outline is lit on its radius of 10, and its centre is not.
            Assert.True(LitAt(frame, 420, 60, 0, 10));
            Assert.False(Lit(frame, 420, 60));
            // The filled ellipse is lit at its centre; (60, 195) is 15 below, outside its radius
            // of 10.
            Assert.True(Lit(frame, 60, 180));
            Assert.False(Lit(frame, 60, 195));
            // The rectangle outline is lit on its left edge at x 130, and its interior at x 155 is
            // empty.
            Assert.True(Lit(frame, 130, 155));
            Assert.False(Lit(frame, 155, 155));
            // The filled rectangle spans x 250..300, so x 275 is lit and x 305 is not.
            Assert.True(Lit(frame, 275, 155));
            Assert.False(Lit(frame, 305, 155));
            Assert.NotEqual(RectangleF.Empty, Box(frame, new Rectangle(320, 130, 50, 25), c => c.A > 60));
            // An exact ARGB match at (410, 135) means the 20x10 image is drawn opaque at its own
            // size from (400, 130).
            Assert.Equal(Color.Blue.ToArgb(), frame.GetPixel(410, 135).ToArgb());
            // x 425 is beyond the image's 20-pixel width.
            Assert.Equal(0, frame.GetPixel(425, 135).A);
        }

        [Fact]
        public void VersionOneGaugeFileIsConvertedOnLoad()
        {
            // A gauge file of the first version: no version attribute, inputs named by their
            // old type only.
            Gauge gauge = NewGauge(120, 40);
            Add(gauge, new Bar(), 0, 0, "Value");
            string file = Path.Combine(gauge.GaugeDir, Gauge.GaugeFilename);
            // The gauge is saved first so the file can be edited into the first-version form.
            Saved(gauge);
            var doc = new XmlDocument();
            doc.Load(file);
            doc.DocumentElement.RemoveAttribute("version");
            string[] oldTypes = { "MPH", "GpsX", "Throttle" };
            int i = 0;
            // Old types are assigned by position, Value to MPH, X to GpsX and Y to Throttle; more
            // than three Input elements would run past oldTypes and throw.
            foreach (XmlElement input in doc.SelectNodes("/Gauge/Inputs/Input"))
            {
                input.RemoveAttribute("category");
                input.RemoveAttribute("name");
                input.RemoveAttribute("fromFastestLapSamePos");
                input.SetAttribute("type", oldTypes[i++]);
            }
            doc.Save(file);

            var loaded = new Gauge(gauge.GaugeDir);
            // After conversion the inputs keep the names Value, X and Y, and their types become
            // the listed categories and names.
            Assert.Equal(new[] { "Value", "X", "Y" }, loaded.Inputs.Select(n => n.Name));
            Assert.Equal(new[] { "Velocity", "Positional", "Steering, Throttle, Brakes" }, loaded.Inputs.Select(n => n.Type.Category));
            Assert.Equal(new[] { "Speed (MPH)", "Longitude / X Position (Feet)", "Throttle Position" }, loaded.Inputs.Select(n => n.Type.Name));
            Assert.Equal("Value", ((Bar)loaded.Children.Single()).Inputs[0].Name);
            // The first-version file is kept as a backup by appending ".bak.v1" to its name.
            Assert.True(File.Exists(file + ".bak.v1"));
            var converted = new XmlDocument();
            converted.Load(file);
            // The file is rewritten carrying version 3.
            Assert.Equal("3", converted.DocumentElement.GetAttribute("version"));
        }

        [Fact]
        public void UnknownComponentElementIsSkipped()
        {
            Gauge gauge = NewGauge(120, 40);
            Add(gauge, new Bar(), 0, 0, "Value");
            Add(gauge, new RectangleComponent(), 5, 5);
            string file = Path.Combine(gauge.GaugeDir, Gauge.GaugeFilename);
            Saved(gauge);
            var doc = new XmlDocument();
            doc.Load(file);
            // The unknown element holds a Bar inside it and is placed right after the real Bar.
            XmlElement unknown = doc.CreateElement("FancyDial");
            unknown.SetAttribute("x", "1");
            unknown.AppendChild(doc.CreateElement("Bar"));
            doc.DocumentElement.InsertAfter(unknown, doc.DocumentElement.SelectSingleNode("Bar"));
            // An unknown child element is also added inside the real Bar.
            doc.DocumentElement.SelectSingleNode("Bar").AppendChild(doc.CreateElement("Sparkles"));
            doc.Save(file);

            var loaded = new Gauge(gauge.GaugeDir);
            // Neither the unknown element nor the Bar nested in it is loaded, and the known
            // components keep their order.
            Assert.Equal(new[] { typeof(Bar), typeof(RectangleComponent) }, loaded.Children.Select(c => c.GetType()));
            // The unknown child inside Bar is dropped, leaving the bar with no children.
            Assert.Empty(loaded.Children[0].Children);
            Assert.Equal("Value", ((Bar)loaded.Children[0]).Inputs[0].Name);
            Assert.Equal(3, loaded.Inputs.Count);
        }

        [Fact]
        public void GaugePackIsExportedAndImportedIntoTheToolbox()
        {
            // Two gauges outside the toolbox, one with an image beside its file.
            Gauge first = NewGauge(120, 40);
            // A GUID in the name keeps the imported toolbox copy from clashing with earlier runs.
            first.Name = "PackBar" + Guid.NewGuid().ToString("N");
            Add(first, new Bar(), 0, 0, "Value");
            // Position and the read-only flag are set before saving so the exported file carries
            // them.
            first.X = 30;
            first.Y = 40;
            first.IsReadOnly = true;
            Gauge second = NewGauge(60, 60);
            second.Name = "PackImage" + Guid.NewGuid().ToString("N");
            Add(second, new GaugeImage(), 0, 0).ImageFile = WriteImage(second.GaugeDir, "logo.png", 20, 10, Color.Blue);
            string firstFile = Saved(first), secondFile = Saved(second);

            // OnClickExportGauges, then OnClickImportGauges with new names typed in the name dialog.
            string pack = Path.Combine(TestEnvironment.NewTempDir(), "pack" + GaugeManager.LanvaVanResourceExtension);
            // The call returns the pack path it wrote.
            Assert.Equal(pack, GaugeManager.Singleton.CreateLanvaVanResourceFileFromGauges(pack, new[] { first, second }));
            string unpackDir;
            string[] names;
            GaugeManager.Singleton.UnpackLanvaVanResourceFile(pack, out unpackDir, out names);
            // Both lists are sorted, so the order of names in the pack does not matter.
            Assert.Equal(new[] { first.Name, second.Name }.OrderBy(n => n), names.OrderBy(n => n));
            foreach (string name in names)
            {
                // Each gauge is copied under its new name before AddGauge registers it, and
                // GetGauge finds it only after that.
                GaugeManager.Singleton.CopyGaugeResource(unpackDir, name, "Imported " + name);
                GaugeManager.Singleton.AddGauge("Imported " + name);
            }

            Gauge importedFirst = GaugeManager.Singleton.GetGauge("Imported " + first.Name);
            Gauge importedSecond = GaugeManager.Singleton.GetGauge("Imported " + second.Name);
            Assert.Equal(Path.Combine(GaugeManager.Singleton.GaugeRootDir, "Imported " + first.Name), importedFirst.GaugeDir);
            // The copy is placed at 0,0 and is editable; the rest is as exported.
            Assert.Equal(0f, importedFirst.X);
            Assert.Equal(0f, importedFirst.Y);
            Assert.False(importedFirst.IsReadOnly);
            // The fields that import resets are set back, so the rest of the file can be compared
            // whole.
            importedFirst.X = 30;
            importedFirst.Y = 40;
            importedFirst.IsReadOnly = true;
            // Saving elsewhere keeps the comparison from overwriting the imported toolbox copy.
            Assert.Equal(firstFile, SavedElsewhere(importedFirst));
            Assert.True(File.Exists(Path.Combine(importedSecond.GaugeDir, "logo.png")));
            // Configure with nulls is enough for the image component to load its file, which
            // HasImage then reports.
            importedSecond.Configure(null, null);
            Assert.True(((GaugeImage)importedSecond.Children.Single()).HasImage);
            Assert.Equal(secondFile, SavedElsewhere(importedSecond));
        }

        [Fact]
        public void PackEntriesLeadingOutOfTheUnpackFolderAreSkipped()
        {
            TestEnvironment.Init();
            string dir = TestEnvironment.NewTempDir();
            string pack = Path.Combine(dir, "evil" + GaugeManager.LanvaVanResourceExtension);
            // A GUID in the name means a file left by another run cannot affect the checks below.
            string escape = "escape" + Guid.NewGuid().ToString("N") + ".txt";
            using (var zip = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(File.Create(pack)))
            {
                // One normal entry and two entries whose paths climb out with "..", each holding
                // the same small gauge text.
                foreach (string entry in new[] { "Gauges/Good/gauge.xml", "../../" + escape, "Gauges/../../" + escape })
                {
                    zip.PutNextEntry(new ICSharpCode.SharpZipLib.Zip.ZipEntry(entry));
                    byte[] bytes = System.Text.Encoding.UTF8.GetBytes("<Gauge/>");
                    zip.Write(bytes, 0, bytes.Length);
                }
            }
            string unpackDir;
            string[] names;
            GaugeManager.Singleton.UnpackLanvaVanResourceFile(pack, out unpackDir, out names);
            // Only the normal entry's gauge is reported.
            Assert.Equal(new[] { "Good" }, names);
            Assert.True(File.Exists(Path.Combine(unpackDir, "Gauges", "Good", "gauge.xml")));
            string tempDir = Settings.ApplicationSettings.Singleton.TempDir;
            Assert.False(File.Exists(Path.Combine(tempDir, escape)));
            // The trailing '/' is removed so GetDirectoryName returns the temp folder's parent
            // rather than the folder itself.
            Assert.False(File.Exists(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(tempDir).TrimEnd('/')), escape)));
            // The escaping file name must not appear anywhere under the unpack folder either.
            Assert.Empty(Directory.GetFiles(unpackDir, escape, SearchOption.AllDirectories));
        }

        private static string SavedElsewhere(Gauge gauge)
        {
            // The original folder is kept so finally can restore it even if saving throws; the
            // text is read from the temporary folder.
            string dir = gauge.GaugeDir;
            gauge.GaugeDir = TestEnvironment.NewTempDir();
            try { return Saved(gauge); }
            finally { gauge.GaugeDir = dir; }
        }

        [Fact]
        public void ToolboxGaugesAreCreatedListedClonedRenamedAndDeleted()
        {
            TestEnvironment.Init();
            GaugeManager manager = GaugeManager.Singleton;
            // The tag makes every name and folder in this test unique within the shared gauge
            // root.
            string tag = Guid.NewGuid().ToString("N");
            string name = "Box " + tag, cloneName = "Copy " + tag, newName = "Moved " + tag;

            // OnClickNewGauge, then a bar added and saved by the designer; the toolbox copy of a
            // premade gauge is read-only.
            Gauge gauge = ProjectKit.MakeToolboxGauge(name);
            // The gauge is marked read-only and saved, and AddGauge then registers it in the
            // toolbox.
            gauge.IsReadOnly = true;
            gauge.Save();
            manager.AddGauge(name);
            Assert.Equal(200f, manager.GetGauge(name).Width);
            // A registered name is no longer unique, and a '/' makes a name invalid.
            Assert.False(manager.IsGaugeNameUnique(name));
            string error;
            Assert.False(manager.IsGaugeNameValid("a/b", out error));
            Assert.True(manager.IsGaugeNameValid(cloneName, out error));

            // Refresh lists every folder holding a gauge file and passes over the others.
            Directory.CreateDirectory(Path.Combine(manager.GaugeRootDir, "Empty " + tag));
            Directory.CreateDirectory(Path.Combine(manager.GaugeRootDir, "Broken " + tag));
            File.WriteAllText(Path.Combine(manager.GaugeRootDir, "Broken " + tag, Gauge.GaugeFilename), "<Gauge version=\"3\"/>");
            var listed = new List<string>();
            manager.EnumerateGauges(g => listed.Add(g.Name));
            // Only listed names ending in this test's tag are compared, so other gauges in the
            // shared root don't affect the result.
            Assert.Equal(new[] { name }, listed.Where(n => n.EndsWith(tag)));

            // OnClickCloneGauge: an editable copy.
            Assert.True(manager.CloneGauge(name, cloneName));
            manager.AddGauge(cloneName);
            Gauge clone = manager.GetGauge(cloneName);
            // The clone is editable while the source stays read-only.
            Assert.False(clone.IsReadOnly);
            Assert.Equal("Value", ((Bar)clone.Children.Single()).Inputs[0].Name);
            Assert.True(manager.GetGauge(name).IsReadOnly);
            // The clone is listed after its source.
            Assert.True(manager.GaugeList.IndexOf(manager.GetGauge(name)) < manager.GaugeList.IndexOf(clone));

            // OnClickRenameGauge, OnClickDeleteGauge.
            manager.RemoveGauge(cloneName);
            Assert.True(manager.RenameGauge(cloneName, newName));
            manager.AddGauge(newName);
            Assert.Null(manager.GetGauge(cloneName));
            Assert.Equal(newName, manager.GetGauge(newName).Name);
            // Renaming moves the folder, so the old folder no longer exists.
            Assert.False(Directory.Exists(Path.Combine(manager.GaugeRootDir, cloneName)));
            // Deleting likewise removes the gauge from the list first, then the folder goes.
            manager.RemoveGauge(newName);
            Assert.True(manager.DeleteGauge(newName));
            Assert.Null(manager.GetGauge(newName));
            Assert.False(Directory.Exists(Path.Combine(manager.GaugeRootDir, newName)));
        }

        [Fact]
        public void ToolboxFilterMatchesNameOrInputTag()
        {
            Gauge speedo = NewGauge(50, 50);
            speedo.Name = "Speedo";
            // Clearing the inputs leaves Speedo matchable only by its name.
            speedo.Inputs.Clear();
            Gauge tach = NewGauge(50, 50);
            tach.Name = "Tach";
            tach.Inputs.Clear();
            tach.Inputs.Add(new Input("Revs", DataProfileManager.Singleton.GetDataType("Engine, Transmission", "Engine RPM"), false));
            Gauge dial = NewGauge(50, 50);
            dial.Name = "Dial";     // inputs Value (Velocity: Speed ...), X, Y
            GaugeManager manager = GaugeManager.Singleton;
            // The filter lives on the shared manager, so the old value is restored in finally.
            string old = manager.GaugeToolboxFilter;
            try
            {
                // The filter is expected to ignore surrounding spaces and case, since "  SPEED "
                // matches Speedo and Dial's Speed input.
                manager.GaugeToolboxFilter = "  SPEED ";
                Assert.True(manager.GaugeMatchesFilter(speedo));      // by name
                Assert.True(manager.GaugeMatchesFilter(dial));        // by an input's type
                Assert.False(manager.GaugeMatchesFilter(tach));
                manager.GaugeToolboxFilter = "engine rpm";
                Assert.True(manager.GaugeMatchesFilter(tach));
                Assert.False(manager.GaugeMatchesFilter(dial));
                manager.GaugeToolboxFilter = "revs (";
                Assert.True(manager.GaugeMatchesFilter(tach));        // the tag is "Revs (Engine, ...: Engine RPM)"
                // A filter of only spaces matches every gauge.
                manager.GaugeToolboxFilter = "   ";
                Assert.True(manager.GaugeMatchesFilter(tach));
            }
            finally
            {
                manager.GaugeToolboxFilter = old;
            }
        }
    }
}
