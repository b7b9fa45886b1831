using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using WelriRa.Actions;
using WelriRa.Actions.GaugeDesignerActions;
using WelriRa.Property;
using Xunit;

namespace WelriRa.Tests
{
    /// <summary>
    /// Stands in for the gauge designer window (which can't be built here) as the actions'
    /// IActionHandler. It answers as the designer does and redraws as its DrawGauge does: the
    /// project's gauge settings with X and Y at 0 (none without a project), then Configure.
    /// </summary>
    internal class DesignerStandIn : IActionHandler
    {
        public Gauge Gauge;
        public Project Project;
        public int Redraws;

        public Component GetComponent(IList<int> treeIndex) { return Gauge.GetComponent(treeIndex); }
        public Project GetProject() { return Project; }
        public int GetProjectGaugeIndex() { return 0; }
        public void OnComponentsChanged(IList<Component> components) { Redraw(); }
        public void OnComponentTreeChanged(IList<Component> componentsToSelect) { Redraw(); }
        public void OnGaugeChanged() { }
        public void OnGaugeInputsChanged() { Redraw(); }
        public void OnGaugeThumbnailBackgroundColorChanged() { }

        private void Redraw()
        {
            GaugeSettings settings = null;
            if (Project != null)
            {
                settings = new GaugeSettings(Project.GaugeSettingsList[0]);
                settings.X = 0;
                settings.Y = 0;
            }
            Gauge.Configure(settings, Project == null ? null : Project.DataLoggerList);
            Redraws++;
        }
    }

    /// <summary>
    /// The gauge designer's edits, made as its handlers make them and kept in its ActionStack.
    /// </summary>
    public class DesignerActionTests
    {
        /// <summary>
        /// Property snapshots as the designer and the selection box adorner take them.
        /// </summary>
        private static IList<PropertyGroup> Snapshot(Component component)
        {
            IList<PropertyGroup> groups = component.GetPropertyGroups();
            foreach (PropertyGroup group in groups)
                group.InitializeFrom(component);
            return groups;
        }

        private static void Record(ActionStack stack, WelriRa.Actions.Action action, bool doIt)
        {
            if (doIt)
                action.Do();
            stack.AddAction(action);
        }

        [Fact]
        public void ComponentEditsUndoBackToTheSavedGauge()
        {
            // A saved toolbox gauge with one bar, opened in the designer (which edits a clone).
            Gauge original = GaugeTests.NewGauge(200, 100);
            Bar bar = GaugeTests.Add(original, new Bar(), 10, 10, "Value");
            string saved = GaugeTests.Saved(original);
            var designer = new DesignerStandIn { Gauge = (Gauge)new Gauge(original.GaugeDir).Clone() };
            Gauge gauge = designer.Gauge;
            var stack = new ActionStack();

            // OnAddComponent: the dialog's choice is one of GaugeManager's prototypes.
            Record(stack, new AddComponentAction(designer, gauge.TreeIndex, GaugeManager.Singleton.GetComponent("FilledRectangleComponent")), true);
            var rect = (FilledRectangleComponent)gauge.Children[1];
            Assert.Same(gauge, rect.Parent);
            Assert.Equal(new[] { 1 }, rect.TreeIndex);
            string added = GaugeTests.Saved(gauge);

            // A drag records the move already made; an arrow key then moves the same component
            // and is merged into the drag's entry.
            rect.X += 20;
            rect.Y += 5;
            var drag = new MoveAction(designer, 20, 5);
            drag.AddMovedComponent(rect.TreeIndex);
            Record(stack, drag, false);
            var arrow = new MoveAction(designer, 5, 0);
            arrow.AddMovedComponent(rect.TreeIndex);
            Record(stack, arrow, true);
            Assert.Equal(2, stack.Stack.Count);
            Assert.Equal(25f, rect.X);
            Assert.Equal(5f, rect.Y);

            // The selection box adorner doubles the rectangle from its top left corner.
            IList<PropertyGroup> preResize = Snapshot(rect);
            rect.ResizeToRect(new RectangleF(rect.X, rect.Y, 100, 100), 2, 2, 2);
            var resize = new ComponentResizeAction(designer);
            resize.AddComponentInfo(rect.TreeIndex, preResize, Snapshot(rect));
            Record(stack, resize, false);
            Assert.Equal(100f, rect.Width);

            // The property window changes the bar's range live; the action is recorded after.
            IList<PropertyGroup> before = Snapshot(gauge.Children[0]);
            ((Bar)gauge.Children[0]).MaxValue = 50;
            Record(stack, new PropertyChangeAction(designer, gauge.Children[0].TreeIndex, before, Snapshot(gauge.Children[0])), false);
            string edited = GaugeTests.Saved(gauge);

            Assert.True(stack.Undo());
            Assert.Equal(100.0, ((Bar)gauge.Children[0]).MaxValue);
            Assert.True(stack.Undo());
            Assert.Equal(50f, gauge.Children[1].Width);
            Assert.True(stack.Undo());
            Assert.Equal(0f, gauge.Children[1].X);
            Assert.Equal(0f, gauge.Children[1].Y);
            Assert.Equal(added, GaugeTests.Saved(gauge));
            Assert.True(stack.Undo());
            Assert.Equal(saved, GaugeTests.Saved(gauge));

            // Redo replays every edit through the actions' Do.
            while (stack.Redo()) { }
            Assert.Equal(edited, GaugeTests.Saved(gauge));
            Assert.True(designer.Redraws >= 8);
        }

        [Fact]
        public void TreeMovesClonesAndDeletesUndoBackToTheSavedGauge()
        {
            Gauge original = GaugeTests.NewGauge(200, 150);
            Needle needle = GaugeTests.Add(original, new Needle(), 60, 60, "Value");
            needle.AnalogRangeSettings.ScaleMax = 200;
            needle.AnalogRangeSettings.MinAngle = 90;
            GaugeTests.Add(original, new Bar(), 10, 20, "Value");
            MapComponent map = GaugeTests.Add(original, new MapComponent(), 30, 40, "X", "Y");
            GaugeTests.Add(map, new MapDot(), 0, 0, "X", "Y");
            string saved = GaugeTests.Saved(original);
            var designer = new DesignerStandIn { Gauge = (Gauge)new Gauge(original.GaugeDir).Clone() };
            Gauge gauge = designer.Gauge;
            var stack = new ActionStack();

            // OnCloneComponent: the copy goes last under the same parent.
            Record(stack, new CloneComponentAction(designer, new[] { 0 }), true);
            Assert.Equal(4, gauge.Children.Count);
            Assert.Equal(200.0, ((Needle)gauge.Children[3]).AnalogRangeSettings.ScaleMax);

            // OnComponentMoveIn / MoveOut (recorded only when something moved): the bar becomes
            // the needle's child and keeps its place on the gauge.
            Assert.False(TreeMove(stack, designer, new[] { 0 }, TreeMoveAction.MoveDirection.MoveUp));
            Assert.True(TreeMove(stack, designer, new[] { 1 }, TreeMoveAction.MoveDirection.MoveIn));
            Component bar = gauge.Children[0].Children.Single();
            Assert.IsType<Bar>(bar);
            Assert.Equal(new PointF(-50, -40), new PointF(bar.X, bar.Y));
            Assert.Equal(new PointF(60, 60), bar.AbsoluteParentOrigin);
            Assert.False(TreeMove(stack, designer, new[] { 0, 0 }, TreeMoveAction.MoveDirection.MoveIn));
            Assert.False(TreeMove(stack, designer, new[] { 1 }, TreeMoveAction.MoveDirection.MoveOut));
            Assert.True(TreeMove(stack, designer, new[] { 0, 0 }, TreeMoveAction.MoveDirection.MoveOut));
            Assert.Same(bar, gauge.Children[1]);
            Assert.Equal(new PointF(10, 20), new PointF(bar.X, bar.Y));

            // OnRemoveComponent: the map and, below it, its dot.
            var delete = new DeleteComponentAction(designer);
            delete.AddDeletedComponent(gauge.Children[2]);
            delete.AddDeletedComponent(gauge.Children[2].Children[0]);
            Record(stack, delete, true);
            Assert.Equal(new[] { typeof(Needle), typeof(Bar), typeof(Needle) }, gauge.Children.Select(c => c.GetType()));

            while (stack.Undo()) { }
            Assert.Equal(saved, GaugeTests.Saved(gauge));
        }

        private static bool TreeMove(ActionStack stack, DesignerStandIn designer, IList<int> treeIndex, TreeMoveAction.MoveDirection direction)
        {
            var action = new TreeMoveAction(designer, treeIndex, Snapshot(designer.Gauge.GetComponent(treeIndex)), direction);
            action.Do();
            if (action.ActuallyMoved)
                stack.AddAction(action);
            return action.ActuallyMoved;
        }

        [Fact]
        public void ClicksAndRubberBandFindComponentsAndTheSelectionBox()
        {
            Gauge gauge = GaugeTests.NewGauge(200, 100);
            RectangleComponent rect = GaugeTests.Add(gauge, new RectangleComponent(), 10, 10);     // 50x50
            FilledRectangleComponent inner = GaugeTests.Add(rect, new FilledRectangleComponent(), 5, 5);
            inner.Width = 10;
            inner.Height = 10;
            GPlot plot = GaugeTests.Add(gauge, new GPlot(), 150, 50, "Value", "Value");        // centre, radius 50
            plot.Radius = 20;
            gauge.Configure(null, null);

            // A click finds the topmost component under it, children before their parent.
            Assert.Same(inner, gauge.FindChildComponent(0, 0, 20, 20));
            Assert.Same(rect, gauge.FindChildComponent(0, 0, 40, 40));
            Assert.Same(plot, gauge.FindChildComponent(0, 0, 135, 35));
            Assert.Null(gauge.FindChildComponent(0, 0, 100, 90));
            // A rubber band takes every box it touches.
            var found = new List<Component>();
            gauge.FindChildComponents(ref found, 0, 0, new RectangleF(0, 0, 18, 18));
            Assert.Equal(new Component[] { rect, inner }, found);

            // The selection box spans the selected boxes (inner at 15..25, the plot at 130..170 x
            // 30..70). (A project's overlay box of a gauge: ProjectTests.GaugesFoundOnTheOverlay.)
            inner.Selected = true;
            plot.Selected = true;
            Assert.False(rect.HasASelectedParent);
            var box = new RectangleF();
            gauge.GetSelectionBox(0, 0, false, ref box);
            Assert.Equal(new RectangleF(15, 15, 155, 55), box);
        }

        [Fact]
        public void EveryKindFillsTheBoxItIsResizedTo()
        {
            // The selection box adorner hands each component its new box (relative to its parent)
            // and the ratios; after the next Configure the component's box must be that box.
            Gauge gauge = GaugeTests.NewGauge(400, 400);
            var failures = new List<string>();
            foreach (Component kind in GaugeManager.Singleton.ComponentList.Values)
            {
                // A map's dot and position image take the map's box.
                if (kind is MapDot || kind is MapPositionImage)
                    continue;
                Component c = GaugeTests.Add(gauge, kind.CreateInstance(), 0, 0);
                if (c is ImageNeedle)
                    ((ImageNeedle)c).ImageFile = GaugeTests.WriteImage(gauge.GaugeDir, "needle.png", 50, 4, Color.White);
                gauge.Configure(null, null);
                var rect = new RectangleF(c.Left + 5, c.Top + 7, c.Width * 2, c.Height * 2);
                c.ResizeToRect(rect, 2, 2, 2);
                gauge.Configure(null, null);
                var box = new RectangleF(c.Left, c.Top, c.Width, c.Height);
                if (Math.Abs(box.X - rect.X) > 1 || Math.Abs(box.Y - rect.Y) > 1 || Math.Abs(box.Width - rect.Width) > 1 || Math.Abs(box.Height - rect.Height) > 1)
                    failures.Add(kind.XmlNodeName + ": asked " + rect + ", got " + box);
            }
            Assert.True(failures.Count == 0, string.Join("\n", failures));
        }

        [Fact]
        public void InputsAddedEditedAndDeletedTakeTheSlotsAlong()
        {
            // A project gauge: its Value input bound to the data file's Speed column.
            Gauge gauge = GaugeTests.NewGauge(200, 100);
            gauge.Inputs.RemoveAt(2);
            gauge.Inputs.RemoveAt(1);
            Bar bar = GaugeTests.Add(gauge, new Bar(), 0, 0, "Value");
            bar.Width = 100;
            bar.Height = 10;
            Needle needle = GaugeTests.Add(gauge, new Needle(), 150, 50, "Value");
            DataProfile data = GaugeTests.OpenData();
            var project = new Project(TestEnvironment.NewTempDir());
            project.DataLoggerList.Add(data);
            project.GaugeSettingsList.Add(GaugeTests.Bind(gauge, data));
            var designer = new DesignerStandIn { Gauge = gauge, Project = project };
            var stack = new ActionStack();
            IDictionary<string, InputMapping> mappings = project.GaugeSettingsList[0].InputMappings;

            // OnAddInput: the new input gets a mapping to the first file with a column of its type.
            Record(stack, new AddInputAction(designer, "Pos X", GaugeTests.XType, false), true);
            Assert.Equal(new[] { "Value", "Pos X" }, gauge.Inputs.Select(i => i.Name));
            Assert.Equal(0, mappings["Pos X"].DataFileIndex);
            Assert.Equal(data.DataColumns[data.GetMappedColumnIndex(GaugeTests.XType, true)].Name, mappings["Pos X"].DataColumn);

            // OnEditInput renames Value to Speed: the slots and the project mapping follow, so the
            // bar still draws the data (25 of 100 at 1 s).
            Record(stack, new InputEditAction(designer, 0, gauge.Inputs[0].Type, "Value", false, GaugeTests.SpeedType, "Speed", false), true);
            Assert.Equal("Speed", gauge.Inputs[0].Name);
            Assert.Equal("Speed", bar.Inputs[0].Name);
            Assert.Equal("Speed", needle.Inputs[0].Name);
            Assert.False(mappings.ContainsKey("Value"));
            Assert.Equal(data.DataColumns[data.GetMappedColumnIndex(GaugeTests.SpeedType, true)].Name, mappings["Speed"].DataColumn);
            Assert.True(bar.HasHookedUpInputs);
            Bitmap frame = GaugeTests.Frame(gauge, data, 1);
            Assert.True(GaugeTests.Lit(frame, 20, 5));
            Assert.False(GaugeTests.Lit(frame, 30, 5));

            // OnRemoveInput: the slots that used it are cleared, and the gauge can't be saved.
            Record(stack, new DeleteInputAction(designer, 0), true);
            Assert.Equal(new[] { "Pos X" }, gauge.Inputs.Select(i => i.Name));
            Assert.Null(bar.Inputs[0].Name);
            Assert.Null(needle.Inputs[0].Name);
            Assert.False(mappings.ContainsKey("Speed"));
            Assert.False(bar.HasValidSettings);

            Assert.True(stack.Undo());
            Assert.Equal(new[] { "Speed", "Pos X" }, gauge.Inputs.Select(i => i.Name));
            Assert.Equal("Speed", bar.Inputs[0].Name);
            Assert.Equal("Speed", needle.Inputs[0].Name);
            Assert.True(bar.HasValidSettings);
            Assert.Equal(0, mappings["Speed"].DataFileIndex);
            Assert.True(stack.Undo());
            Assert.Equal("Value", gauge.Inputs[0].Name);
            Assert.Equal("Value", bar.Inputs[0].Name);
            Assert.True(mappings.ContainsKey("Value"));
            Assert.False(mappings.ContainsKey("Speed"));
            Assert.True(stack.Undo());
            Assert.Equal(new[] { "Value" }, gauge.Inputs.Select(i => i.Name));
            Assert.False(mappings.ContainsKey("Pos X"));
        }
    }
}
