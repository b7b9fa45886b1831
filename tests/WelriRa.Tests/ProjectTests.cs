/*
 * Builds projects through the same action objects and manager singletons the main window uses,
 * then checks saving and reopening, drawing, hit-testing, name rules, templates, version-1
 * conversion, data-file removal, auto-sync and undo/redo. WindowStandIn receives each action's
 * IActionHandler call and turns it into a direct call on the project, so actions change the same
 * Project object the test then inspects. ProjectKit makes a uniquely named project, a one-bar
 * toolbox gauge and a CSV data file, and records each successful action on its ActionStack for
 * later Undo and Redo. Order matters throughout: a project directory is created before the Project
 * is built, and the sandbox is initialized before SetupGauges. The tests share the program's one
 * project sandbox and static render sizes, so they run one at a time.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Xml;
using WelriRa.Actions;
using WelriRa.Actions.MainWindowActions;
using Xunit;
using ZedGraph;

namespace WelriRa.Tests
{
    /// <summary>
    /// Stands in for the main window as the actions' IActionHandler (the window can't be built
    /// here). Each answer is what the window's own handler does below its screen; the rest are
    /// screen refreshes and do nothing. A proxy, because the interface names WPF types the tests
    /// don't compile against.
    /// </summary>
    internal class WindowStandIn : RealProxy
    {
        /// <summary>
        /// The project every handled call reads or changes; GetProject hands back this very object,
        /// so changes made by actions show up in the test's own reference.
        /// </summary>
        public Project Project;

        /// <summary>
        /// Passing the interface type to RealProxy makes the transparent proxy implement
        /// IActionHandler, so every call made through Handler arrives in Invoke.
        /// </summary>
        public WindowStandIn(Project project) : base(typeof(IActionHandler)) { this.Project = project; }

        /// <summary>
        /// Each read returns the transparent proxy cast to the interface; it is what the kit passes
        /// to every action constructor.
        /// </summary>
        public IActionHandler Handler { get { return (IActionHandler)GetTransparentProxy(); } }

        /// <summary>
        /// Dispatches on the method name alone, so overloads sharing a name take the same branch; a
        /// name not listed does nothing and returns a null result.
        /// </summary>
        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            object result = null;
            switch (call.MethodName)
            {
                case "GetProject": result = Project; break;
                // The call's first argument is an index into the project's Gauges.
                case "GetGauge": result = Project.Gauges[(int)call.InArgs[0]]; break;
                case "ReleaseProjectGauges": Project.ClearGauges(); break;
                // Gauge-list and data-file changes rebuild the gauges with false, input-mapping
                // changes with true, and title changes set the titles up again.
                case "OnGaugeListChanged":
                case "OnProjectDataInputFilesChanged": Project.SetupGauges(false); break;
                case "OnGaugeInputMappingsChanged": Project.SetupGauges(true); break;
                case "OnTitleChanged": Project.SetupTitles(); break;
                // The chart actions' handlers (WelriRaWindow.OverlayAndActionHandler.cs).
                case "OnAddChartGraph":
                    // Argument order: the chart, two data profiles, two strings, three ints and a
                    // list of ints; the chart is refreshed after the graph is added.
                    object[] a = call.Args;
                    ((Chart)a[0]).AddGraph((DataProfile)a[1], (DataProfile)a[2], (string)a[3], (string)a[4], (int)a[5], (int)a[6], (int)a[7], (List<int>)a[8]);
                    ((Chart)a[0]).Refresh();
                    break;
                // The graph to remove is named by the call's second and third arguments, both
                // strings.
                case "OnRemoveChartGraph": ((Chart)call.Args[0]).RemoveGraph((string)call.Args[1], (string)call.Args[2]); break;
                // Here the first argument is the ZedGraphControl and the second the Chart; a new
                // ZoomInfo is built from the third before the aspect ratio is corrected, and the
                // control is refreshed last.
                case "OnFixedAspectChartZoom":
                    ((Chart)call.Args[1]).Zoom = new Chart.ZoomInfo((Chart.ZoomInfo)call.Args[2]);
                    ((Chart)call.Args[1]).CorrectAspectRatio();
                    ((ZedGraphControl)call.Args[0]).Refresh();
                    break;
            }
            // Hands back the result with no out arguments, along with the call's context and the
            // call message itself, which completes the proxied call.
            return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
        }
    }

    /// <summary>
    /// A project built the way the window builds one: a new project, a data file, gauges copied
    /// from the toolbox and bound to the file's columns. The data file ("GPX (Holux)" profile) has
    /// Speed 10, 25, 50, 75, 90 at 0..4 s and Elevation 50 throughout; each gauge is a 100x10 lime
    /// bar, 0..100, on one "Value" input. Empty gives the project and window alone.
    /// </summary>
    internal class ProjectKit
    {
        /// <summary>
        /// Holds only the actions that succeeded, in the order performed, so Undo and Redo walk
        /// back through them.
        /// </summary>
        public readonly ActionStack Stack = new ActionStack();
        public WindowStandIn Window;
        public Project Project;
        /// <summary>
        /// Set only by Create; Empty leaves it null, so AddGauge needs a kit made by Create.
        /// </summary>
        public Gauge ToolboxGauge;
        /// <summary>
        /// Path of the kit's first data file, which is data file index 0 and the file AddGauge
        /// binds to.
        /// </summary>
        public string DataFile;

        /// <summary>
        /// A "GPX (Holux)" CSV; latLon gives each row's "latitude,longitude" (else 45.i,-122.i).
        /// </summary>
        public static string WriteDataFile(string dir, double[] times, double[] speeds, string[] latLon = null)
        {
            // A title line and a column header come before the rows; each row is time, latitude,
            // longitude, elevation 50, speed. Example without latLon: times[2] = 2 and speeds[2] =
            // 50 give "2,45.2,-122.2,50,50".
            var lines = new List<string> { "LanvaVan Holux GPX CSV File", "Time,Latitude,Longitude,Elevation,Speed" };
            // speeds and latLon, when given, must be at least as long as times, or indexing
            // throws.
            for (int i = 0; i < times.Length; i++)
                lines.Add(times[i] + "," + (latLon != null ? latLon[i] : "45." + i + ",-122." + i) + ",50," + speeds[i]);
            // Always named run.csv, so a second file written to the same directory replaces the
            // first; the tests pass a new temp directory each time.
            string file = Path.Combine(dir, "run.csv");
            File.WriteAllLines(file, lines);
            return file;
        }

        /// <summary>
        /// As the toolbox's New Gauge and the gauge designer do: a gauge with one input and a bar
        /// bound to it, saved in the toolbox.
        /// </summary>
        public static Gauge MakeToolboxGauge(string name)
        {
            // Fails the test if the gauge folder can't be made; callers add a Guid fragment so the
            // name is new.
            Assert.True(GaugeManager.Singleton.CreateGaugeDir(name));
            var gauge = new Gauge();
            gauge.SetDefaults();
            gauge.Name = name;
            gauge.GaugeDir = Path.Combine(GaugeManager.Singleton.GaugeRootDir, name);
            // The gauge's one input, "Value", takes a speed in metres per second.
            gauge.Inputs.Add(new Input("Value", DataProfileManager.Singleton.GetDataType("Velocity", "Speed (Meters/Second)"), false));
            var bar = new Bar();
            bar.Parent = gauge;
            // Size and colours are set after SetDefaults, so whatever it sets for them is
            // replaced.
            bar.SetDefaults();
            bar.Width = 100;
            bar.Height = 10;
            // Start and end colours are both lime, so the filled part of the bar is lime at every
            // value and LimeRun can count it.
            bar.StartColorSettings.SetToDefaults(Color.Lime);
            bar.EndColorSettings.SetToDefaults(Color.Lime);
            // The bar's input takes the gauge input's name, which ties the bar to what that input
            // is bound to.
            bar.Inputs[0].Name = "Value";
            gauge.Children.Add(bar);
            gauge.Save();
            return gauge;
        }

        /// <summary>
        /// WelriRaWindow.CreateNewProject without a template.
        /// </summary>
        public static Project NewProject(string name)
        {
            // Same order as a new project in the window: folder, Project on that path, first save,
            // sandbox, then gauges and titles.
            Assert.True(ProjectManager.Singleton.CreateProjectDir(name));
            var project = new Project(Path.Combine(ProjectManager.Singleton.ProjectsRootDir, name));
            project.Save(false);
            Assert.True(ProjectManager.Singleton.InitializeProjectSandboxDir(project.DirName));
            project.SetupGauges(true);
            project.SetupTitles();
            return project;
        }

        public static void Init()
        {
            TestEnvironment.Init();
        }

        public static ProjectKit Empty(string name)
        {
            Init();
            var kit = new ProjectKit();
            // Eight hex digits of a Guid keep project names apart across tests and runs, e.g. "Run
            // 3f2a9c1b", so CreateProjectDir's assertion holds.
            kit.Project = NewProject(name + " " + Guid.NewGuid().ToString("N").Substring(0, 8));
            kit.Window = new WindowStandIn(kit.Project);
            return kit;
        }

        public static ProjectKit Create(double[] times, double[] speeds)
        {
            var kit = Empty("Run");
            // The toolbox gauge is made before the data file, and the file is added through
            // DataFileAddAction so it lands on the stack as in the window.
            kit.ToolboxGauge = MakeToolboxGauge("Bar " + Guid.NewGuid().ToString("N").Substring(0, 8));
            kit.DataFile = WriteDataFile(TestEnvironment.NewTempDir(), times, speeds);
            kit.AddDataFile(kit.DataFile, DataProfileManager.Singleton.GetProfile("GPX (Holux)"));
            return kit;
        }

        public static ProjectKit Create()
        {
            // Five rows: speeds 10, 25, 50, 75, 90 at 0..4 s.
            return Create(new double[] { 0, 1, 2, 3, 4 }, new double[] { 10, 25, 50, 75, 90 });
        }

        /// <summary>
        /// WelriRaWindow.AddDataInputFile.
        /// </summary>
        public DataFileAddAction AddDataFile(string file, DataProfile profile)
        {
            // The owner window is null (its type is WPF's, which the tests don't compile against).
            var action = (DataFileAddAction)Activator.CreateInstance(typeof(DataFileAddAction), Window.Handler, null, file, profile);
            // Do runs first; only an add that reports AddedOK goes on the stack. The action is
            // returned so callers can assert on AddedOK themselves.
            action.Do();
            if (action.AddedOK)
                Stack.AddAction(action);
            return action;
        }

        /// <summary>
        /// OnClickAddGaugeToProject, then OnEditProjectGaugeInputs binding the gauge's input to a
        /// column of the first data file.
        /// </summary>
        public void AddGauge(float x, float y, string column)
        {
            // Copies the toolbox gauge to (x, y) with the toolbox gauge's inputs; it is pushed on
            // the stack as its own step.
            var copy = new GaugeCopyFromToolboxAction(Window.Handler, ToolboxGauge.Name, x, y, ToolboxGauge.Inputs);
            copy.Do();
            Stack.AddAction(copy);

            // The copy is taken to be the last gauge in the list.
            int index = Project.Gauges.Count - 1;
            // The gauge's current mappings are recorded so the change action can restore them on
            // Undo.
            var oldMap = new List<InputMapping>();
            foreach (Input i in Project.Gauges[index].Inputs)
                oldMap.Add(new InputMapping(i.Name, i.DataFileIndex, i.DataColumnName, i.FromFastestLapSamePos));
            // Binds input "Value" to the named column of data file 0, not taken from the fastest
            // lap; e.g. AddGauge(20, 30, "Speed") shows the Speed column.
            var bind = new GaugeInputChangeAction(Window.Handler, index, oldMap, new List<InputMapping> { new InputMapping("Value", 0, column, false) });
            bind.Do();
            Stack.AddAction(bind);
        }

        /// <summary>
        /// WelriRaWindow.SaveProject.
        /// </summary>
        public static void Save(Project project)
        {
            // The project file is written before the sandbox gauges and data profiles are copied
            // into the project folder.
            project.Save(false);
            GaugeManager.Singleton.CopySandboxGaugesToProject(project);
            DataProfileManager.Singleton.CopySandboxDataProfilesToProject(project);
        }

        /// <summary>
        /// WelriRaWindow.SaveProject itself on the kit's project and action stack. The window is made
        /// without its constructor (its screen can't be built here), with only what SaveProject reads.
        /// </summary>
        public void SaveInWindow()
        {
            // Looks the window type up by name; true makes a missing type throw at once rather
            // than return null.
            Type type = typeof(Project).Assembly.GetType("WelriRa.WelriRaWindow", true);
            // No constructor runs, so every field is left at its default; only the fields
            // SaveProject reads are filled in below.
            object window = FormatterServices.GetUninitializedObject(type);
            BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
            type.GetField("project", flags).SetValue(window, Project);
            type.GetField("actionStack", flags).SetValue(window, Stack);
            // The video slider is also an object made without its constructor, so SaveProject
            // finds a non-null value in that field.
            FieldInfo slider = type.GetField("videoSlider", flags);
            slider.SetValue(window, FormatterServices.GetUninitializedObject(slider.FieldType));
            // Reflection wraps anything SaveProject throws in a TargetInvocationException; a false
            // return fails the test.
            Assert.True((bool)type.GetMethod("SaveProject", flags).Invoke(window, null));
        }

        /// <summary>
        /// WelriRaWindow.OpenProject.
        /// </summary>
        public static Project Open(string dir)
        {
            var project = new Project(dir);
            // Load replaces NewProject's first save; the sandbox and gauge setup follow in the
            // same order.
            project.Load(false);
            Assert.True(ProjectManager.Singleton.InitializeProjectSandboxDir(project.DirName));
            project.SetupGauges(true);
            project.SetupTitles();
            return project;
        }

        /// <summary>
        /// Lime pixels in row y from x to x+width.
        /// </summary>
        public static int LimeRun(Bitmap bitmap, int x, int y, int width)
        {
            // Counts pixels whose green is above 150 while red and blue are below 100, over
            // columns x to x + width - 1; GetPixel throws if that passes the bitmap's edge.
            int count = 0;
            for (int i = x; i < x + width; i++)
            {
                Color c = bitmap.GetPixel(i, y);
                if (c.G > 150 && c.R < 100 && c.B < 100)
                    count++;
            }
            return count;
        }
    }

    /// <summary>
    /// Projects share the program's one project sandbox, so these tests run one at a time.
    /// </summary>
    [CollectionDefinition("ProjectSandbox", DisableParallelization = true)]
    public class ProjectSandboxCollection { }

    /// <summary>
    /// Joins the serial collection above, since every test here writes to the shared project
    /// sandbox.
    /// </summary>
    [Collection("ProjectSandbox")]
    public class ProjectTests
    {
        [Fact]
        public void NewProjectSavedAndOpenedAgain()
        {
            var kit = ProjectKit.Create();
            // Two copies of the same toolbox gauge, bound to different columns, at the same X.
            kit.AddGauge(20, 30, "Speed");
            kit.AddGauge(20, 60, "Elevation");
            var title = new TitleData(kit.Project.StartTitle) { Enabled = true, Text = "Race day", DurationSecs = 4 };
            var titleAction = new TitleEditAction(kit.Window.Handler, true, kit.Project.StartTitle, title);
            // Done and pushed as the window does, so the title change is part of the saved state.
            titleAction.Do();
            kit.Stack.AddAction(titleAction);
            ProjectKit.Save(kit.Project);
            string dir = kit.Project.DirName;
            // Disposed before the same folder is opened again.
            kit.Project.Dispose();

            using (Project project = ProjectKit.Open(dir))
            {
                DataProfile logger = Assert.Single(project.DataLoggerList);
                Assert.Equal(kit.DataFile, logger.DataFilename);
                // Five data rows; the two header lines aren't counted.
                Assert.Equal(5, logger.RowCount);
                Assert.Equal(2, project.Gauges.Count);
                Assert.Equal(kit.ToolboxGauge.Name, project.GaugeSettingsList[0].GaugeName);
                // The second copy of one toolbox gauge gets " (1)" after the name.
                Assert.Equal(kit.ToolboxGauge.Name + " (1)", project.GaugeSettingsList[1].GaugeName);
                string[] columns = { "Speed", "Elevation" };
                float[] tops = { 30, 60 };
                for (int i = 0; i < 2; i++)
                {
                    GaugeSettings settings = project.GaugeSettingsList[i];
                    // Checks position both in the saved settings and on the gauge rebuilt from
                    // them.
                    Assert.Equal(20f, settings.X);
                    Assert.Equal(tops[i], settings.Y);
                    Assert.Equal(tops[i], project.Gauges[i].Y);
                    InputMapping mapping = settings.InputMappings["Value"];
                    Assert.Equal(0, mapping.DataFileIndex);
                    Assert.Equal(columns[i], mapping.DataColumn);
                    Assert.Equal(columns[i], project.Gauges[i].Inputs[0].DataColumnName);
                }
                Assert.True(project.StartTitle.Enabled);
                Assert.Equal("Race day", project.StartTitle.Text);
                Assert.Equal(4.0, project.StartTitle.DurationSecs);
                // Only the start title was edited, so the end title keeps its disabled state.
                Assert.False(project.EndTitle.Enabled);
            }
        }

        [Fact]
        public void FrameDrawnAtTwoDataTimes()
        {
            var kit = ProjectKit.Create();
            kit.AddGauge(20, 30, "Speed");
            kit.AddGauge(20, 60, "Elevation");
            DataProfile logger = kit.Project.DataLoggerList[0];
            var runs = new List<int[]>();
            foreach (double time in new[] { 1.0, 3.0 })
            {
                // The logger's current time and the time passed to DrawGauges are the same, 1 s
                // then 3 s.
                logger.CurrentTime = time;
                using (var bitmap = new Bitmap(200, 100))
                {
                    using (Graphics g = Graphics.FromImage(bitmap))
                    {
                        g.Clear(Color.Black);
                        kit.Project.DrawGauges(g, 200, 100, time, false);
                    }
                    // Row 35 crosses the speed bar (y 30 to 39), row 65 the elevation bar (y 60 to
                    // 69) and row 20 lies above both gauges.
                    runs.Add(new[] { ProjectKit.LimeRun(bitmap, 0, 35, 200), ProjectKit.LimeRun(bitmap, 0, 65, 200), ProjectKit.LimeRun(bitmap, 0, 20, 200) });
                    // The first 20 pixels of row 35 lie left of the gauge at x = 20 and must stay
                    // empty.
                    Assert.Equal(0, ProjectKit.LimeRun(bitmap, 0, 35, 20));
                }
            }
            // Speed 25 then 75 of 100 fills a quarter then three quarters of the 100-pixel bar;
            // the elevation bar stays at 50; nothing is drawn above the gauges.
            Assert.InRange(runs[0][0], 24, 26);
            // At 3 s speed is 75, so 75 of the bar's 100 pixels; the range allows one pixel either
            // way at the fill's edge.
            Assert.InRange(runs[1][0], 74, 76);
            Assert.InRange(runs[0][1], 49, 51);
            // Elevation is 50 in every row, so its bar is the same length at both times.
            Assert.Equal(runs[0][1], runs[1][1]);
            Assert.Equal(0, runs[0][2] + runs[1][2]);
        }

        [Fact]
        public void TitlesDrawnInTheirTimes()
        {
            // Start title: red, 2 s with a 1 s fade-in; end credits: blue, 1 s before a 5 s end trim.
            var kit = ProjectKit.Create();
            Project project = kit.Project;
            // A 5 s end trim puts the 1 s end title from 4 s to 5 s.
            project.VideoEndTrim = 5000;
            var start = new TitleData(project.StartTitle) { Enabled = true, DurationSecs = 2, FadeIn = true, FadeInDurationSecs = 1 };
            start.BackgroundColor.SetToDefaults(Color.Red);
            var end = new TitleData(project.EndTitle) { Enabled = true, DurationSecs = 1 };
            end.BackgroundColor.SetToDefaults(Color.Blue);
            // The bool picks the start title (true) or the end title (false); these edits aren't
            // put on the stack.
            new TitleEditAction(kit.Window.Handler, true, project.StartTitle, start).Do();
            new TitleEditAction(kit.Window.Handler, false, project.EndTitle, end).Do();

            var colors = new List<Color>();
            // The render sizes are static and shared, so they are set to the bitmap's 40x30 here
            // and put back to 1 in finally even if drawing throws.
            RenderVideo.SourceWidth = RenderVideo.DestWidth = 40;
            RenderVideo.SourceHeight = RenderVideo.DestHeight = 30;
            try
            {
                // Sample times: mid fade-in, full start title, after it, inside the end title,
                // past the trim.
                foreach (double time in new[] { 0.5, 1.5, 2.5, 4.5, 6.5 })
                {
                    using (var bitmap = new Bitmap(40, 30))
                    {
                        using (Graphics g = Graphics.FromImage(bitmap))
                        {
                            g.Clear(Color.Black);
                            project.DrawGauges(g, 40, 30, time, false);
                        }
                        // Samples one pixel, (5, 5), which lies inside the title background.
                        colors.Add(bitmap.GetPixel(5, 5));
                    }
                }
            }
            finally
            {
                RenderVideo.SourceWidth = RenderVideo.DestWidth = RenderVideo.SourceHeight = RenderVideo.DestHeight = 1;
            }

            // Halfway through the fade-in the red is at half strength over the black frame.
            Assert.InRange(colors[0].R, 120, 135);
            // At 1.5 s the fade-in is over and the red is solid.
            Assert.Equal(Color.FromArgb(255, 0, 0).ToArgb(), colors[1].ToArgb());
            Assert.Equal(Color.Black.ToArgb(), colors[2].ToArgb());
            Assert.Equal(Color.FromArgb(0, 0, 255).ToArgb(), colors[3].ToArgb());
            Assert.Equal(Color.Black.ToArgb(), colors[4].ToArgb());
            // 1.5 s is within the 2 s start title, 2.5 s after it, and 4.5 s within the end title.
            Assert.True(project.IsTitleTime(1.5));
            Assert.False(project.IsTitleTime(2.5));
            Assert.True(project.IsTitleTime(4.5));
        }

        [Fact]
        public void GaugesFoundOnTheOverlay()
        {
            // Two 200x200 gauges, at (20,30) and, drawn over it, at (100,60).
            var kit = ProjectKit.Create();
            kit.AddGauge(20, 30, "Speed");
            kit.AddGauge(100, 60, "Speed");
            Project project = kit.Project;
            // (30, 40) lies only in the first gauge.
            Assert.Same(project.Gauges[0], project.FindGauge(30, 40));
            // (150, 100) lies in both; the later gauge, drawn on top, is the one found.
            Assert.Same(project.Gauges[1], project.FindGauge(150, 100));
            Assert.Null(project.FindGauge(10, 10));

            var inBand = new List<Gauge>();
            // The band (0,0)-(25,35) reaches the first gauge's corner at (20,30) but not the
            // second's at (100,60).
            project.FindGauges(ref inBand, new RectangleF(0, 0, 25, 35));
            Assert.Same(project.Gauges[0], Assert.Single(inBand));

            project.Gauges[1].Selected = true;
            // The second gauge spans 100..300 by 60..260, so its far corner counts as a click on
            // it; (30,40) hits only the unselected first gauge.
            Assert.True(project.SelectedGaugeClicked(300, 260));
            Assert.False(project.SelectedGaugeClicked(30, 40));
            project.Gauges[0].Selected = true;
            var box = new RectangleF();
            // With both selected the box runs from (20,30) to (300,260): width 280, height 230.
            project.GetSelectionBox(ref box);
            Assert.Equal(new RectangleF(20, 30, 280, 230), box);
        }

        [Fact]
        public void ProjectAndTemplateNamesChecked()
        {
            ProjectKit.Init();
            string taken = "Taken " + Guid.NewGuid().ToString("N").Substring(0, 8);
            ProjectKit.NewProject(taken).Dispose();
            // Refreshes the project cache so the new name is known before checking for duplicates.
            ProjectManager.Singleton.EnumerateProjects();
            string error;
            Assert.False(ProjectManager.Singleton.IsProjectNameValid("", out error));
            // The same name in capitals is still taken, and the error message says so.
            Assert.False(ProjectManager.Singleton.IsProjectNameValid(taken.ToUpperInvariant(), out error));
            Assert.Contains("already", error);
            Assert.False(ProjectManager.Singleton.IsProjectNameValid("Lap 1/2", out error));
            // A valid name leaves the error null.
            Assert.True(ProjectManager.Singleton.IsProjectNameValid(taken + " 2", out error));
            Assert.Null(error);
            ProjectManager.Singleton.EnumerateTemplates();
            // The cache's first entry is the "none" template, whose name can't be used for a
            // template.
            Assert.Equal(ProjectManager.PROJECT_NONE_STRING, ProjectManager.Singleton.TemplateCache[0].Name);
            Assert.False(ProjectManager.Singleton.IsTemplateNameValid(ProjectManager.PROJECT_NONE_STRING, out error));
            Assert.False(ProjectManager.Singleton.IsTemplateNameValid("a:b", out error));
            // A project's name is still free as a template name.
            Assert.True(ProjectManager.Singleton.IsTemplateNameValid(taken, out error));
        }

        [Fact]
        public void ProjectSavedUnderAnotherName()
        {
            var kit = ProjectKit.Create();
            kit.AddGauge(40, 50, "Speed");
            ProjectKit.Save(kit.Project);

            // WelriRaWindow.SaveProjectAs: the folder is cloned, the project moves to it and is saved.
            Project project = kit.Project;
            string oldDir = project.DirName;
            string newName = project.Name + " copy";
            string newDir = Path.Combine(ProjectManager.Singleton.ProjectsRootDir, newName);
            // Save As in the window's order: the saved folder is cloned, the project moves to the
            // new folder and is saved there.
            Assert.True(ProjectManager.Singleton.CloneProject(oldDir, newDir));
            project.DirName = newDir;
            ProjectKit.Save(project);
            project.Dispose();

            // Both the old and the new folder open with the same data file and gauge.
            foreach (string dir in new[] { oldDir, newDir })
            {
                using (Project opened = ProjectKit.Open(dir))
                {
                    Assert.Equal(kit.DataFile, Assert.Single(opened.DataLoggerList).DataFilename);
                    Assert.Equal(40f, Assert.Single(opened.Gauges).X);
                }
            }
        }

        [Fact]
        public void TemplateSavedAndProjectCreatedFromIt()
        {
            var kit = ProjectKit.Create();
            kit.AddGauge(40, 50, "Speed");
            ProjectKit.Save(kit.Project);

            // WelriRaWindow.SaveAsTemplate, then CreateNewProject with that template.
            string templateName = "Template " + Guid.NewGuid().ToString("N").Substring(0, 8);
            // The template is written under the templates root from the saved project folder.
            Assert.True(ProjectManager.Singleton.SaveProjectAsTemplate(kit.Project.DirName, Path.Combine(ProjectManager.Singleton.TemplatesRootDir, templateName)));
            // Refreshes the template cache so the new template can be found by name.
            ProjectManager.Singleton.EnumerateTemplates();
            Assert.Contains(ProjectManager.Singleton.TemplateCache, t => t.Name == templateName);
            kit.Project.Dispose();

            string projectName = "From " + templateName;
            // The project folder must exist before the project is created from the template.
            Assert.True(ProjectManager.Singleton.CreateProjectDir(projectName));
            using (Project project = ProjectManager.Singleton.CreateNewProjectFromTemplate(projectName, templateName))
            {
                // Sandbox first, then gauge setup, as with any new project.
                Assert.True(ProjectManager.Singleton.InitializeProjectSandboxDir(project.DirName));
                project.SetupGauges(true);
                // The template keeps gauges and layout but no data files.
                Assert.Empty(project.DataLoggerList);
                Gauge gauge = Assert.Single(project.Gauges);
                Assert.Equal(kit.ToolboxGauge.Name, gauge.Name);
                Assert.Equal(40f, gauge.X);
                Assert.Equal(50f, gauge.Y);
                // A template keeps the input but not its binding to the old project's data.
                Assert.Equal(-1, project.GaugeSettingsList[0].InputMappings["Value"].DataFileIndex);
                Assert.True(File.Exists(Path.Combine(project.DirName, Project.PROJECT_FILENAME)));
                Assert.True(File.Exists(Path.Combine(project.DirName, "Gauges", gauge.Name, "gauge.xml")));
            }
            // The new project shows up once the project list is read again.
            ProjectManager.Singleton.EnumerateProjects();
            Assert.Contains(ProjectManager.Singleton.ProjectCache, p => p.Name == projectName);
        }

        [Fact]
        public void VersionOneProjectConvertedOnLoad()
        {
            ProjectKit.Init();
            string dataDir = TestEnvironment.NewTempDir();
            // A version-1 project names its logger by type; "Traqmate" is found among the data
            // profiles and copied into the project.
            string profileText = File.ReadAllText(Path.Combine(DataProfileManager.Singleton.DataProfilesDirectory, "GPX (Holux).xml"));
            // A copy of the GPX profile is saved under the logger type the old file names, so the
            // lookup by type can find a profile.
            File.WriteAllText(Path.Combine(DataProfileManager.Singleton.DataProfilesDirectory, "Traqmate.xml"), profileText);
            // Re-reads the profile folder so the copy is known before the project loads.
            DataProfileManager.Singleton.EnumerateProfiles();
            string dataFile = ProjectKit.WriteDataFile(dataDir, new double[] { 0, 1, 2 }, new double[] { 10, 20, 30 });

            string dir = Path.Combine(ProjectManager.Singleton.ProjectsRootDir, "Old " + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(dir);
            // Title attributes written out by hand; the rest of TitleData's attributes come from
            // serializing a default TitleData.
            string title = "enabled=\"false\" duration=\"3\" fadeIn=\"false\" fadeInDuration=\"1\" fadeOut=\"false\" fadeOutDuration=\"1\"";
            var titleSettings = new XmlDocument();
            titleSettings.LoadXml("<T/>");
            new TitleData().Serialize(titleSettings, titleSettings.DocumentElement);
            string titleXml = titleSettings.DocumentElement.InnerXml;
            string settingsAttributes = "";
            foreach (XmlAttribute a in titleSettings.DocumentElement.Attributes)
                if (!title.Contains(a.Name + "="))
                    settingsAttributes += " " + a.Name + "=\"" + SecurityElementEscape(a.Value) + "\"";
            // Sync times 12.5 and 2 are expected to load as an offset of 10.5 (12.5 − 2), and the
            // column "<Current Lap #>", escaped in XML, loads without its angle brackets.
            File.WriteAllText(Path.Combine(dir, Project.PROJECT_FILENAME),
                "<Project version=\"1\"><Information><StartTitle " + title + settingsAttributes + ">" + titleXml + "</StartTitle>"
                + "<EndTitle " + title + settingsAttributes + ">" + titleXml + "</EndTitle><Notes>old notes</Notes></Information>"
                + "<InputSettings><DataFiles><DataFile type=\"Traqmate\" fileName=\"" + dataFile + "\" dataSyncTime=\"12.5\" mediaSyncTime=\"2\">"
                + "<LapSplits><SplitNode Name=\"Turn 1\" Number=\"1\" X=\"3\" Y=\"4\" /></LapSplits></DataFile></DataFiles>"
                + "<VideoFiles><VideoFile trimStart=\"0\" trimEnd=\"-1\"></VideoFile></VideoFiles></InputSettings>"
                + "<OutputSettings><Video /><OverscanSettings useSafeArea=\"True\" showSafeArea=\"False\" percentage=\"10\" /></OutputSettings>"
                + "<GaugeSettings><Gauge name=\"Lap\" transparency=\"1\" x=\"5\" y=\"6\"><InputMapping gaugeInput=\"Lap\" dataFileIndex=\"0\" dataColumn=\"&lt;Current Lap #&gt;\" /></Gauge></GaugeSettings></Project>");

            try
            {
                using (Project project = ProjectKit.Open(dir))
                {
                    DataProfile logger = Assert.Single(project.DataLoggerList);
                    Assert.Equal("Traqmate", logger.Name);
                    Assert.Equal(10.5, logger.SyncOffset);
                    Assert.Equal(3, logger.RowCount);
                    Assert.Equal("Turn 1", Assert.Single(logger.SplitList).Name);
                    Assert.Equal("old notes", project.Notes);
                    Assert.Equal("Current Lap #", project.GaugeSettingsList[0].InputMappings["Lap"].DataColumn);
                }
            }
            finally
            {
                // The copied global profile is removed and the list re-read even if the checks
                // fail, so other tests don't see it.
                File.Delete(Path.Combine(DataProfileManager.Singleton.DataProfilesDirectory, "Traqmate.xml"));
                DataProfileManager.Singleton.EnumerateProfiles();
            }
            // Conversion copies the logger's profile into the project, keeps the old file with a
            // ".bak.v1" suffix and writes version 2.
            Assert.True(File.Exists(Path.Combine(dir, "DataProfiles", "Traqmate.xml")));
            Assert.True(File.Exists(Path.Combine(dir, Project.PROJECT_FILENAME + ".bak.v1")));
            var converted = new XmlDocument();
            converted.Load(Path.Combine(dir, Project.PROJECT_FILENAME));
            Assert.Equal("2", converted.DocumentElement.GetAttribute("version"));
        }

        private static string SecurityElementEscape(string s)
        {
            // Escapes characters such as &, <, > and quotes so a value can sit inside a quoted XML
            // attribute.
            return System.Security.SecurityElement.Escape(s);
        }

        [Fact]
        public void RemovingDataFileKeepsBindingsOfTheOthers()
        {
            // Two files read with the same profile, the gauge bound to the second one.
            var kit = ProjectKit.Create();
            string second = ProjectKit.WriteDataFile(TestEnvironment.NewTempDir(), new double[] { 0, 1 }, new double[] { 60, 70 });
            Assert.True(kit.AddDataFile(second, DataProfileManager.Singleton.GetProfile("GPX (Holux)")).AddedOK);
            kit.AddGauge(0, 0, "Speed");
            Project project = kit.Project;
            // The mapping AddGauge made points at file 0; it is moved to file 1 directly and the
            // gauges rebuilt with it.
            project.GaugeSettingsList[0].InputMappings["Value"].DataFileIndex = 1;
            project.SetupGauges(true);

            // WelriRaWindow.OnRemoveDataInputFile with the first file selected.
            var remove = new DataFileRemoveAction(kit.Window.Handler);
            // Marks data file 0 for removal, as the window does with the first file selected.
            remove.AddDataInputFile(0);
            remove.Do();
            kit.Stack.AddAction(remove);
            Assert.Equal(second, Assert.Single(project.DataLoggerList).DataFilename);
            // With file 0 gone the second file becomes index 0, and the binding follows it from 1
            // to 0.
            Assert.Equal(0, project.GaugeSettingsList[0].InputMappings["Value"].DataFileIndex);

            // Undo puts the first file back in front and the binding back at 1.
            Assert.True(kit.Stack.Undo());
            Assert.Equal(new[] { kit.DataFile, second }, new[] { project.DataLoggerList[0].DataFilename, project.DataLoggerList[1].DataFilename });
            Assert.Equal(1, project.GaugeSettingsList[0].InputMappings["Value"].DataFileIndex);

            // Saved without the first file, the project opens with the second one and its binding.
            Assert.True(kit.Stack.Redo());
            ProjectKit.Save(project);
            project.Dispose();
            using (Project reopened = ProjectKit.Open(project.DirName))
            {
                Assert.Equal(second, Assert.Single(reopened.DataLoggerList).DataFilename);
                Assert.Equal(0, reopened.GaugeSettingsList[0].InputMappings["Value"].DataFileIndex);
                // The second file's two rows are read again on opening.
                Assert.Equal(2, reopened.DataLoggerList[0].RowCount);
            }
        }

        [Fact]
        public void DataFilesThatCantBeOpenedAreDroppedWithOnlyTheirBindings()
        {
            // Four files, a gauge bound to the second and one to the fourth; then the first and
            // the third are deleted.
            var kit = ProjectKit.Create();
            var files = new List<string> { kit.DataFile };
            for (int i = 1; i < 4; i++)
            {
                files.Add(ProjectKit.WriteDataFile(TestEnvironment.NewTempDir(), new double[] { 0, 1 }, new double[] { 10 * i, 10 * i }));
                Assert.True(kit.AddDataFile(files[i], DataProfileManager.Singleton.GetProfile("GPX (Holux)")).AddedOK);
            }
            kit.AddGauge(0, 0, "Speed");
            kit.AddGauge(0, 20, "Speed");
            Project project = kit.Project;
            // Gauge 0 is bound to file 1 and gauge 1 to file 3; the project is saved with all four
            // files.
            project.GaugeSettingsList[0].InputMappings["Value"].DataFileIndex = 1;
            project.GaugeSettingsList[1].InputMappings["Value"].DataFileIndex = 3;
            project.SetupGauges(true);
            ProjectKit.Save(project);
            var remove = new DataFileRemoveAction(kit.Window.Handler);
            for (int i = 0; i < 4; i++)
                remove.AddDataInputFile(i);
            remove.Do();
            File.Delete(files[0]);
            File.Delete(files[2]);

            // Undoing the removal puts back the two files that still open, with their bindings.
            remove.Undo();
            Assert.Equal(new[] { files[1], files[3] }, project.DataLoggerList.Select(p => p.DataFilename));
            Assert.Equal(new[] { 0, 1 }, project.GaugeSettingsList.Select(g => g.InputMappings["Value"].DataFileIndex));

            // Opening the saved project drops the same two files and keeps the same bindings.
            project.Dispose();
            // The saved project still lists all four files; opening drops the same two and
            // renumbers the same way.
            using (Project reopened = ProjectKit.Open(project.DirName))
            {
                Assert.Equal(new[] { files[1], files[3] }, reopened.DataLoggerList.Select(p => p.DataFilename));
                Assert.Equal(new[] { 0, 1 }, reopened.GaugeSettingsList.Select(g => g.InputMappings["Value"].DataFileIndex));
            }
        }

        [Fact]
        public void DalteNoClipOfAnotherVideoSyncedByItsStartTime()
        {
            // Two clips of one camera, the second started 12 s after the first, whose video the
            // project has; both files are added with auto-sync at an offset of 1 s.
            var kit = ProjectKit.Empty("Clips");
            kit.Project.VideoUniqueID = "CAM0042_20240501100000";
            // A copy of the profile with auto-sync on and an offset of 1 s, used for both files.
            var profile = new DataProfile(DataProfileManager.Singleton.GetProfile("DalteNo")) { AutoSync = true, AutoSyncOffset = 1 };
            string dir = TestEnvironment.NewTempDir();
            foreach (string id in new[] { "CAM0042_20240501100000", "CAM0042_20240501100012" })
            {
                string file = Path.Combine(dir, id + ".csv");
                // Header line, a Unique ID line, four blank lines, the column header, then two
                // rows.
                File.WriteAllLines(file, new[] { "DalteNo xdata CSV File", "Unique ID:," + id, "", "", "", "", "Time,Speed", "0,50", "30,60" });
                Assert.True(kit.AddDataFile(file, profile).AddedOK);
            }
            // Data time minus video time: the second clip's data is 12 s behind the first's.
            Assert.Equal(1.0, kit.Project.DataLoggerList[0].SyncOffset);
            // The first clip's id matches the project's video, so its offset is the 1 s given; the
            // second started 12 s later, so 1 − 12 = −11.
            Assert.Equal(-11.0, kit.Project.DataLoggerList[1].SyncOffset);
        }

        [Fact]
        public void UndoRedoOfAddingDataFileAndMovingGauge()
        {
            var kit = ProjectKit.Create();
            kit.AddGauge(20, 30, "Speed");
            Project project = kit.Project;
            string profilesDir = Path.Combine(ProjectManager.Singleton.ProjectSandboxDir, "DataProfiles");
            DataProfile added = project.DataLoggerList[0];
            // Adding the file puts the logger's profile into the sandbox's DataProfiles folder.
            string sandboxProfile = Path.Combine(profilesDir, added.Name + ".xml");
            Assert.True(File.Exists(sandboxProfile));

            // Two arrow-key nudges of the gauge (WelriRaWindow.OnPreviewKeyDown) make one move.
            foreach (float dx in new[] { 1f, 5f })
            {
                Gauge gauge = project.Gauges[0];
                // Nudges change the gauge and its settings directly, since the move action here is
                // only recorded, not run with Do.
                gauge.X += dx;
                project.GaugeSettingsList[0].X = gauge.X;
                var move = new GaugeMoveAction(kit.Window.Handler, dx, 0);
                move.AddMovedGauge(0);
                // Pushed without Do; the test expects consecutive moves to merge into one step,
                // since one Undo later takes X from 26 back to 20 (20 + 1 + 5 = 26).
                kit.Stack.AddAction(move);
            }
            Assert.Equal(26f, project.Gauges[0].X);

            // Saved, then moved again: the move after the save is its own step, not merged into
            // the saved one, and undoing it is back at the save point.
            kit.SaveInWindow();
            var align = new GaugeMoveAction(kit.Window.Handler, -26, 0);
            align.AddMovedGauge(0);
            align.Do();
            kit.Stack.AddAction(align);
            Assert.Equal(0f, project.GaugeSettingsList[0].X);
            // The move after the save is its own step, so the stack is no longer at the save
            // point.
            Assert.NotEqual(kit.Stack.LastSaveActionIndex, kit.Stack.ActionIndex);
            Assert.True(kit.Stack.Undo());
            Assert.Equal(26f, project.Gauges[0].X);
            Assert.Equal(kit.Stack.LastSaveActionIndex, kit.Stack.ActionIndex);

            // Undoes the merged nudges in one step, from 26 back to 20, in both the settings and
            // the gauge.
            Assert.True(kit.Stack.Undo());
            Assert.Equal(20f, project.GaugeSettingsList[0].X);
            Assert.Equal(20f, project.Gauges[0].X);
            Assert.True(kit.Stack.Redo());
            Assert.Equal(26f, project.GaugeSettingsList[0].X);
            Assert.Equal(26f, project.Gauges[0].X);

            // Back past the move, the binding and the gauge, to the data file.
            Assert.True(kit.Stack.Undo());
            Assert.True(kit.Stack.Undo());
            Assert.True(kit.Stack.Undo());
            Assert.Empty(project.Gauges);
            // Undoing the data-file add also deletes its profile from the sandbox and empties the
            // stack.
            Assert.True(kit.Stack.Undo());
            Assert.Empty(project.DataLoggerList);
            Assert.False(File.Exists(sandboxProfile));
            Assert.False(kit.Stack.CanUndo);

            Assert.True(kit.Stack.Redo());
            // Redo brings back the same DataProfile object, its sandbox profile file and its five
            // rows.
            Assert.Same(added, Assert.Single(project.DataLoggerList));
            Assert.True(File.Exists(sandboxProfile));
            Assert.Equal(5, added.RowCount);
        }
    }
}
