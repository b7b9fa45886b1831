using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using System.Xml;
using System.Xml.XPath;
using ZedGraph;

namespace WelriRa
{
    /// <summary>
    /// Base of the analysis charts: a ZedGraph control in a WPF host, the graphs drawn on it (one
    /// curve per logger lap), the moving marker, fixed-aspect zoom and the chart's part of the
    /// project's ChartSettings.
    /// </summary>
    public abstract class Chart
    {
        /// <summary>
        /// The analysis tab of the chart. The values are the tab indices, so a tab index casts to it.
        /// </summary>
        public enum ChartType
        {
            TimeChart = 0,
            DistanceChart = 1,
            Time = TimeChart
        }

        /// <summary>
        /// The data window a fixed-aspect chart is asked to show, before the aspect correction.
        /// </summary>
        public class ZoomInfo
        {
            public double minX;
            public double maxX;
            public double minY;
            public double maxY;

            public ZoomInfo(ZoomInfo other)
                : this(other.minX, other.maxX, other.minY, other.maxY)
            {
            }

            public ZoomInfo(double minX, double maxX, double minY, double maxY)
            {
                this.minX = minX;
                this.maxX = maxX;
                this.minY = minY;
                this.maxY = maxY;
            }
        }

        public const string CHART_TYPE_ATTRIBUTE = "ChartType";
        private const string GRAPH_NODE_NAME = "Graph";
        private const string INPUT_ATTRIBUTE = "Input";
        // Marker diameter in pixels; ResizeMarker converts it to scale units.
        private const float MARKER_SIZE = 10;

        protected WindowsFormsHost host;
        protected ZedGraphControl z1;
        protected List<GraphInfo> graphList = new List<GraphInfo>();
        protected List<Color> lineColors = new List<Color>
        {
            Color.Red, Color.Blue, Color.Green, Color.DarkOrange, Color.Purple,
            Color.Brown, Color.Magenta, Color.Teal, Color.Olive, Color.Navy
        };
        protected SymbolType symbolType = SymbolType.None;
        protected bool lineVisible = true;

        private Dictionary<CurveItem, EllipseObj> markers = new Dictionary<CurveItem, EllipseObj>();
        private bool mouseMoveEnabled = true;

        protected Chart(WindowsFormsHost host, ZedGraphControl control, ChartType chartType)
        {
            this.host = host;
            this.z1 = control;
            this.Type = chartType;
            this.z1.Dock = DockStyle.Fill;
            this.host.Child = this.z1;
            this.z1.MouseMoveEvent += new ZedGraphControl.ZedMouseEventHandler(this.MouseMoveHandler);
        }

        public WindowsFormsHost WindowsFormsHost
        {
            get { return this.host; }
        }

        public ZedGraphControl CoreControl
        {
            get { return this.z1; }
        }

        public ZedGraphControl ChartControl
        {
            get { return this.z1; }
        }

        public ChartType Type { get; private set; }

        public string LineType { get; set; }

        /// <summary>
        /// Null until CorrectAspectRatio fits it to the data; set back to null when the data change.
        /// </summary>
        public ZoomInfo Zoom { get; set; }

        protected int MarkerIndex { get; set; }

        #region Abstract and overridable members
        public abstract void ParseGraph(Project project, DataProfile logger, DataProfile refLogger, XPathNavigator graphNode, List<int> lapList);

        public abstract void AddChartAttributes(XmlDocument xmldoc, XmlElement node);

        public abstract void ConfigureAxes();

        /// <summary>
        /// Attributes of a template graph, which has no input. The base chart has none to add.
        /// </summary>
        public virtual void AddGraphAttributes(XmlDocument xmldoc, XmlElement node, string name, string category)
        {
        }

        public virtual void AddGraphAttributes(XmlDocument xmldoc, XmlElement node, GraphInfo gi)
        {
            XMLTools.AddAttribute(xmldoc, node, INPUT_ATTRIBUTE, gi.logger.DataFilename);
        }

        public virtual void Refresh()
        {
            this.z1.Refresh();
        }

        public virtual int AddGraph(DataProfile logger, DataProfile refLogger, string graphName, string category, int colorIndex, int xColumnIndex, int yColumnIndex, List<int> lapList)
        {
            return AddGraph(logger, refLogger, this.z1.GraphPane, graphName, category, colorIndex, xColumnIndex, yColumnIndex, lapList);
        }

        /// <summary>
        /// Adds a graph of the logger's columns to the pane with one curve per lap, or the missing
        /// laps when the graph already exists. Distance line charts with a reference logger are
        /// drawn against the reference's lap distance (the X column is then the reference's).
        /// Returns the graph's index, or -1 when a column is missing or no lap is given.
        /// </summary>
        protected int AddGraph(DataProfile logger, DataProfile refLogger, GraphPane pane, string graphName, string category, int colorIndex, int xColumnIndex, int yColumnIndex, List<int> lapList)
        {
            if (xColumnIndex == -1 || yColumnIndex == -1 || lapList.Count == 0)
            {
                return -1;
            }
            int index = GetGraphIndex(graphName, logger.DataFilename);
            if (index != -1)
            {
                return InsertLapIntoGraph(logger, refLogger, pane, graphName, colorIndex, xColumnIndex, yColumnIndex, lapList);
            }
            // The G-plot draws symbols only and has no distance axis, and the map passes no
            // reference, so only distance line charts are aligned.
            bool aligned = refLogger != null && this.Type == ChartType.DistanceChart && this.lineVisible;
            GraphInfo gi = new GraphInfo(graphName, category, logger, aligned ? refLogger : null, pane, xColumnIndex, yColumnIndex);
            this.graphList.Add(gi);
            this.Zoom = null;
            AddLapCurves(gi, colorIndex, lapList);
            return this.graphList.Count - 1;
        }

        /// <summary>
        /// Adds curves for the laps not drawn yet to the logger's graph. Returns the graph's index,
        /// or -1 when the logger has no such graph or a column is missing.
        /// </summary>
        public virtual int InsertLapIntoGraph(DataProfile logger, DataProfile refLogger, GraphPane pane, string graphName, int colorIndex, int xColumnIndex, int yColumnIndex, List<int> lapList)
        {
            int index = GetGraphIndex(graphName, logger.DataFilename);
            if (index == -1 || xColumnIndex == -1 || yColumnIndex == -1)
            {
                return -1;
            }
            GraphInfo gi = this.graphList[index];
            gi.xColumn = xColumnIndex;
            gi.yColumn = yColumnIndex;
            this.Zoom = null;
            AddLapCurves(gi, colorIndex, lapList);
            return index;
        }

        /// <summary>
        /// Removes the graph and its curves. Returns the graph, or null when there is none.
        /// </summary>
        public virtual GraphInfo RemoveGraph(string graphName, string inputName)
        {
            GraphInfo gi = FindGraph(graphName, inputName);
            if (gi == null)
            {
                return null;
            }
            RemoveCurves(gi);
            this.graphList.Remove(gi);
            this.Zoom = null;
            return gi;
        }

        /// <summary>
        /// Removes one lap's curve from the graph. Returns the number of points removed, or -1 when
        /// the graph or lap is not drawn.
        /// </summary>
        public virtual int RemoveLapFromGraph(string graphName, DataProfile refLogger, string inputName, int lap)
        {
            GraphInfo gi = FindGraph(graphName, inputName);
            if (gi == null || lap < 0 || lap >= gi.curveItems.Count || gi.curveItems[lap] == null)
            {
                return -1;
            }
            this.Zoom = null;
            return RemoveCurve(gi, lap);
        }

        /// <summary>
        /// Removes every lap's curve but keeps the graph, so laps can be inserted again. Returns the
        /// number of points removed, or -1 when there is no such graph.
        /// </summary>
        public virtual int RemoveAllLapsFromGraph(string graphName, string inputName)
        {
            GraphInfo gi = FindGraph(graphName, inputName);
            if (gi == null)
            {
                return -1;
            }
            this.Zoom = null;
            return RemoveCurves(gi);
        }

        /// <summary>
        /// Rebuilds the graph's curves from the logger: the laps drawn now that the logger still
        /// has, or its fastest lap when none is left.
        /// </summary>
        protected virtual void UpdateGraph(GraphInfo gi, DataProfile logger, DataProfile refLogger, int loggerIndex)
        {
            List<int> laps = gi.DrawnLaps.FindAll(lap => lap < logger.LapCount);
            if (laps.Count == 0)
            {
                laps.Add(logger.FastestLap);
            }
            RemoveCurves(gi);
            // The X column is looked up again by name when the logger that supplies X changes.
            DataProfile xSource = (gi.refLogger != null) ? gi.refLogger : gi.logger;
            DataProfile newXSource = (gi.refLogger != null && refLogger != null) ? refLogger : logger;
            if (xSource != newXSource)
            {
                gi.xColumn = newXSource.GetColumnIndex(xSource.ColumnNames[gi.xColumn]);
            }
            gi.refLogger = (gi.refLogger != null) ? refLogger : null;
            gi.logger = logger;
            this.Zoom = null;
            if (gi.xColumn != -1)
            {
                AddLapCurves(gi, loggerIndex, laps);
            }
        }

        /// <summary>
        /// The points of the logger's laps, X and Y read from the logger's own rows.
        /// </summary>
        protected virtual FilteredPointList BuildFilteredPointList(DataProfile logger, int xColumnIndex, int yColumnIndex, List<int> lapList)
        {
            List<double> x = new List<double>();
            List<double> y = new List<double>();
            foreach (int lap in lapList)
            {
                int end = logger.GetLapOffset(lap) + logger.GetLapRowCount(lap);
                for (int row = logger.GetLapOffset(lap); row < end; ++row)
                {
                    x.Add(logger.GetDataValueAtRowIndex(row, xColumnIndex));
                    y.Add(logger.GetDataValueAtRowIndex(row, yColumnIndex));
                }
            }
            return new FilteredPointList(x.ToArray(), y.ToArray());
        }

        /// <summary>
        /// Shows the graph's marker for the lap at the given scale position.
        /// </summary>
        protected virtual void DrawMarkerObjects(GraphInfo gi, DataProfile selectedLogger, double markerX, double markerY, int lapIndex)
        {
            CurveItem curve = gi.curveItems[lapIndex];
            EllipseObj marker;
            if (!this.markers.TryGetValue(curve, out marker))
            {
                marker = new EllipseObj(0, 0, 0, 0, Color.DarkSlateGray, curve.Color);
                marker.IsClippedToChartRect = true;
                marker.ZOrder = ZOrder.A_InFront;
                gi.pane.GraphObjList.Add(marker);
                this.markers[curve] = marker;
            }
            marker.Tag = new PointPair(markerX, markerY);
            marker.IsVisible = true;
            SizeMarker(marker, gi.pane);
        }

        protected virtual double GetMarkerX(ChartType chartType, GraphInfo gi, int referenceRow, int closestRow)
        {
            if (gi.refLogger != null)
            {
                return gi.refLogger.GetDataValueAtRowIndex(referenceRow, gi.xColumn);
            }
            return gi.logger.GetDataValueAtRowIndex(closestRow, gi.xColumn);
        }

        protected virtual double GetMarkerY(ChartType chartType, GraphInfo gi, int referenceRow, int closestRow, double markerX, int lap)
        {
            return gi.logger.GetDataValueAtRowIndex(closestRow, gi.yColumn);
        }
        #endregion

        #region Graph lookup and updates
        public GraphInfo FindGraph(string graphName, string inputName)
        {
            int index = GetGraphIndex(graphName, inputName);
            return (index == -1) ? null : this.graphList[index];
        }

        public int GetGraphIndex(string graphName, string inputName)
        {
            return this.graphList.FindIndex(gi => gi.graphName == graphName && gi.logger.DataFilename == inputName);
        }

        /// <summary>
        /// Redraws the graphs of a reloaded logger (matched by file name) with its fastest lap, as
        /// the ChartManager resets the selected laps to it.
        /// </summary>
        public void UpdateAllGraphs(DataProfile logger, DataProfile refLogger, int loggerIndex)
        {
            foreach (GraphInfo gi in this.graphList)
            {
                if (gi.logger.DataFilename == logger.DataFilename)
                {
                    RemoveCurves(gi);
                    UpdateGraph(gi, logger, refLogger, loggerIndex);
                }
            }
            UpdateAxis();
            Refresh();
        }

        /// <summary>
        /// Redraws the aligned graphs against the new reference logger, keeping their laps.
        /// </summary>
        public void ChangeReferenceLogger(DataProfile refLogger, Project project)
        {
            foreach (GraphInfo gi in this.graphList)
            {
                if (gi.refLogger != null && gi.DrawnLaps.Count > 0)
                {
                    UpdateGraph(gi, gi.logger, refLogger, project.DataLoggerList.IndexOf(gi.logger));
                }
            }
            UpdateAxis();
            Refresh();
        }

        public void UpdateGraphColor(DataProfile logger, int loggerIndex)
        {
            foreach (GraphInfo gi in this.graphList)
            {
                if (gi.logger.DataFilename == logger.DataFilename)
                {
                    foreach (int lap in gi.DrawnLaps)
                    {
                        SetCurveColor(gi.curveItems[lap], this.lineColors[CalculateColorIndex(loggerIndex, lap)]);
                    }
                }
            }
        }

        /// <summary>
        /// Each logger and lap gets a colour of lineColors; the list repeats after its last colour.
        /// </summary>
        protected int CalculateColorIndex(int loggerIndex, int lap)
        {
            return (loggerIndex + lap) % this.lineColors.Count;
        }

        /// <summary>
        /// The row of the logger's lap at the same lap distance as the reference logger's row.
        /// A logger's own row in that lap is its own reference.
        /// </summary>
        public static int GetReferenceRow(DataProfile logger, int lap, DataProfile refLogger, int refRow)
        {
            int first = logger.GetLapOffset(lap);
            int last = first + logger.GetLapRowCount(lap) - 1;
            if (logger == refLogger && refRow >= first && refRow <= last)
            {
                return refRow;
            }
            double distance = refLogger.GetLapDistanceAtRowIndex(refRow);
            // Lap distance only grows within a lap, so a binary search finds the first row at or
            // past the reference distance (the last row when the lap is shorter).
            while (first < last)
            {
                int mid = (first + last) / 2;
                if (logger.GetLapDistanceAtRowIndex(mid) < distance)
                {
                    first = mid + 1;
                }
                else
                {
                    last = mid;
                }
            }
            return first;
        }
        #endregion

        #region Axes, zoom and marker
        public void UpdateAxis()
        {
            this.z1.AxisChange();
            ResizeMarker();
        }

        /// <summary>
        /// Puts every pane back to automatic scaling. inActionStack is raised so the zoom events
        /// this raises are not taken for a user zoom.
        /// </summary>
        public void ResetScaleToDefault()
        {
            foreach (GraphPane pane in this.z1.MasterPane.PaneList)
            {
                WelriRaWindow.inActionStack = true;
                this.z1.RestoreScale(pane);
                WelriRaWindow.inActionStack = false;
            }
            ResizeMarker();
        }

        /// <summary>
        /// Shows the Zoom window (fitted to the data when Zoom is null) with equal units per pixel
        /// on both axes, widening the axis that would otherwise be stretched.
        /// </summary>
        public void CorrectAspectRatio()
        {
            GraphPane pane = this.z1.GraphPane;
            if (this.Zoom == null)
            {
                double minX = double.MaxValue, maxX = double.MinValue, minY = double.MaxValue, maxY = double.MinValue;
                foreach (CurveItem curve in pane.CurveList)
                {
                    if (curve.Points.Count == 0)
                    {
                        continue;
                    }
                    double xMin, xMax, yMin, yMax;
                    // Not ignoring initial zeros: a map track starts at the lap start, (0, 0).
                    curve.GetRange(out xMin, out xMax, out yMin, out yMax, false, false, pane);
                    minX = Math.Min(minX, xMin);
                    maxX = Math.Max(maxX, xMax);
                    minY = Math.Min(minY, yMin);
                    maxY = Math.Max(maxY, yMax);
                }
                if (minX > maxX || minY > maxY)
                {
                    return;
                }
                this.Zoom = new ZoomInfo(minX, maxX, minY, maxY);
            }
            double width = this.Zoom.maxX - this.Zoom.minX;
            double height = this.Zoom.maxY - this.Zoom.minY;
            RectangleF rect = pane.Chart.Rect;
            if (rect.Width > 0 && rect.Height > 0 && width > 0 && height > 0)
            {
                double unitsPerPixel = Math.Max(width / rect.Width, height / rect.Height);
                width = unitsPerPixel * rect.Width;
                height = unitsPerPixel * rect.Height;
            }
            double centerX = (this.Zoom.minX + this.Zoom.maxX) / 2;
            double centerY = (this.Zoom.minY + this.Zoom.maxY) / 2;
            pane.XAxis.Scale.Min = centerX - width / 2;
            pane.XAxis.Scale.Max = centerX + width / 2;
            pane.YAxis.Scale.Min = centerY - height / 2;
            pane.YAxis.Scale.Max = centerY + height / 2;
            ResizeMarker();
        }

        /// <summary>
        /// Filters every curve to the points with X in [min, max], at most maxPoints of them.
        /// </summary>
        public void SetGraphBounds(double min, double max, double maxPoints)
        {
            foreach (GraphInfo gi in this.graphList)
            {
                foreach (CurveItem curve in gi.curveItems)
                {
                    FilteredPointList points = (curve != null) ? curve.Points as FilteredPointList : null;
                    if (points != null)
                    {
                        points.SetBounds(min, max, (int)maxPoints);
                    }
                }
            }
        }

        /// <summary>
        /// Moves the marker to the slider position: on the time tab the time into the selected
        /// laps laid end to end, on the distance tab the reference logger's fastest lap time once
        /// per selected lap. Only the logger's curves of the lap reached show a marker.
        /// </summary>
        public void MoveMarker(double sliderValue, DataProfile refLogger, DataProfile logger, List<int> lapList)
        {
            foreach (EllipseObj marker in this.markers.Values)
            {
                marker.IsVisible = false;
            }
            if (logger == null || lapList.Count == 0 || (this.Type == ChartType.DistanceChart && refLogger == null))
            {
                this.z1.Refresh();
                return;
            }
            int lapIndex = 0;
            int row;
            int refRow = -1;
            if (this.Type == ChartType.TimeChart)
            {
                double time = sliderValue;
                while (lapIndex < lapList.Count - 1 && time >= logger.GetLapTime(lapList[lapIndex]))
                {
                    time -= logger.GetLapTime(lapList[lapIndex]);
                    ++lapIndex;
                }
                row = RowAtLapTime(logger, lapList[lapIndex], time);
            }
            else
            {
                double refLapTime = refLogger.GetLapTime(refLogger.FastestLap);
                lapIndex = Math.Min((int)Math.Floor(sliderValue / refLapTime), lapList.Count - 1);
                refRow = RowAtLapTime(refLogger, refLogger.FastestLap, sliderValue - refLapTime * lapIndex);
                row = GetReferenceRow(logger, lapList[lapIndex], refLogger, refRow);
            }
            int lap = lapList[lapIndex];
            foreach (GraphInfo gi in this.graphList)
            {
                if (gi.logger == logger && lap < gi.curveItems.Count && gi.curveItems[lap] != null)
                {
                    double x = GetMarkerX(this.Type, gi, refRow, row);
                    double y = GetMarkerY(this.Type, gi, refRow, row, x, lap);
                    DrawMarkerObjects(gi, logger, x, y, lap);
                }
            }
            this.z1.Refresh();
        }

        /// <summary>
        /// Sizes every shown marker to MARKER_SIZE pixels at its pane's current scale.
        /// </summary>
        public void ResizeMarker()
        {
            foreach (GraphInfo gi in this.graphList)
            {
                foreach (CurveItem curve in gi.curveItems)
                {
                    EllipseObj marker;
                    if (curve != null && this.markers.TryGetValue(curve, out marker) && marker.Tag != null)
                    {
                        SizeMarker(marker, gi.pane);
                    }
                }
            }
        }

        public void EnableMouseMove()
        {
            this.mouseMoveEnabled = true;
        }

        public void DisableMouseMove()
        {
            this.mouseMoveEnabled = false;
        }

        protected string PointValueHandler(ZedGraphControl sender, GraphPane pane, CurveItem curve, int iPt)
        {
            PointPair point = curve.Points[iPt];
            return curve.Label.Text + ": " + point.X.ToString("F", CultureInfo.InvariantCulture) + ", " +
                point.Y.ToString("F", CultureInfo.InvariantCulture);
        }
        #endregion

        #region Serialization
        /// <summary>
        /// Writes a Chart node with one Graph node per graph; a template keeps only the graph names.
        /// </summary>
        public void Serialize(Project project, XmlDocument xmlDoc, XmlElement chartsNode, bool isTemplate)
        {
            XmlElement chartNode = XMLTools.AddSubNode(xmlDoc, chartsNode, "Chart");
            AddChartAttributes(xmlDoc, chartNode);
            if (!isTemplate)
            {
                foreach (GraphInfo gi in this.graphList)
                {
                    AddGraphAttributes(xmlDoc, XMLTools.AddSubNode(xmlDoc, chartNode, GRAPH_NODE_NAME), gi);
                }
            }
            // Data types charted for no input yet (a project made from a template) are kept as
            // template graphs too.
            foreach (DataProfileManager.DataType type in TemplateDataTypes())
            {
                if (isTemplate || !this.graphList.Exists(gi => gi.graphName == type.Name))
                {
                    AddGraphAttributes(xmlDoc, XMLTools.AddSubNode(xmlDoc, chartNode, GRAPH_NODE_NAME), type.Name, type.Category);
                }
            }
        }

        /// <summary>
        /// The graph names and categories a template keeps, each once.
        /// </summary>
        protected virtual List<DataProfileManager.DataType> TemplateDataTypes()
        {
            List<DataProfileManager.DataType> types = new List<DataProfileManager.DataType>();
            foreach (GraphInfo gi in this.graphList)
            {
                if (!types.Exists(t => t.Name == gi.graphName && t.Category == gi.category))
                {
                    types.Add(new DataProfileManager.DataType(gi.category, gi.graphName, true));
                }
            }
            return types;
        }

        /// <summary>
        /// Draws each saved graph of a loaded input with that input's selected laps; a graph without
        /// an input is read as a template's. renamedFiles maps saved file names to the files
        /// located during loading.
        /// </summary>
        public void Deserialize(Project project, XPathNavigator chartNode, Dictionary<string, string> renamedFiles, Dictionary<string, List<int>> inputsLapMap)
        {
            XPathNodeIterator iterator = chartNode.Select(GRAPH_NODE_NAME);
            while (iterator.MoveNext())
            {
                string filename = XMLTools.GetStringAttribute(iterator.Current, INPUT_ATTRIBUTE, null);
                if (filename == null)
                {
                    ParseGraph(project, null, null, iterator.Current, new List<int>());
                    continue;
                }
                if (renamedFiles.ContainsKey(filename))
                {
                    filename = renamedFiles[filename];
                }
                DataProfile logger = null;
                foreach (DataProfile profile in project.DataLoggerList)
                {
                    if (profile.DataFilename == filename)
                    {
                        logger = profile;
                        break;
                    }
                }
                if (logger == null || !inputsLapMap.ContainsKey(filename))
                {
                    Trace.WriteLine("Chart.Deserialize: no loaded input " + filename);
                    continue;
                }
                ParseGraph(project, logger, project.ChartManager.RefLogger, iterator.Current, inputsLapMap[filename]);
            }
        }

        public void DeserializeTemplate(Project project, XPathNavigator chartNode)
        {
            XPathNodeIterator iterator = chartNode.Select(GRAPH_NODE_NAME);
            while (iterator.MoveNext())
            {
                ParseGraph(project, null, null, iterator.Current, new List<int>());
            }
        }
        #endregion

        #region Helpers
        private void AddLapCurves(GraphInfo gi, int colorIndex, List<int> lapList)
        {
            foreach (int lap in lapList)
            {
                while (gi.curveItems.Count <= lap)
                {
                    gi.curveItems.Add(null);
                }
                if (gi.curveItems[lap] != null)
                {
                    continue;
                }
                FilteredPointList points = (gi.refLogger != null) ? BuildAlignedPointList(gi, lap) :
                    BuildFilteredPointList(gi.logger, gi.xColumn, gi.yColumn, new List<int> { lap });
                string label = Path.GetFileNameWithoutExtension(gi.logger.DataFilename) + " Lap " + (lap + 1);
                LineItem curve = gi.pane.AddCurve(label, points, Color.Black, this.symbolType);
                curve.Line.IsVisible = this.lineVisible;
                curve.Symbol.Size = 3;
                SetCurveColor(curve, this.lineColors[CalculateColorIndex(colorIndex, lap)]);
                gi.curveItems[lap] = curve;
            }
        }

        /// <summary>
        /// The lap's points sampled at the rows of the reference logger's fastest lap: X is the
        /// reference's value, Y the logger's at the same lap distance.
        /// </summary>
        private FilteredPointList BuildAlignedPointList(GraphInfo gi, int lap)
        {
            int refOffset = gi.refLogger.GetLapOffset(gi.refLogger.FastestLap);
            int count = gi.refLogger.GetLapRowCount(gi.refLogger.FastestLap);
            double[] x = new double[count];
            double[] y = new double[count];
            for (int i = 0; i < count; ++i)
            {
                int row = GetReferenceRow(gi.logger, lap, gi.refLogger, refOffset + i);
                x[i] = gi.refLogger.GetDataValueAtRowIndex(refOffset + i, gi.xColumn);
                y[i] = gi.logger.GetDataValueAtRowIndex(row, gi.yColumn);
            }
            return new FilteredPointList(x, y);
        }

        private static void SetCurveColor(CurveItem curve, Color color)
        {
            LineItem line = (LineItem)curve;
            line.Color = color;
            line.Symbol.Fill = new Fill(color);
        }

        private int RemoveCurve(GraphInfo gi, int lap)
        {
            CurveItem curve = gi.curveItems[lap];
            EllipseObj marker;
            if (this.markers.TryGetValue(curve, out marker))
            {
                gi.pane.GraphObjList.Remove(marker);
                this.markers.Remove(curve);
            }
            gi.pane.CurveList.Remove(curve);
            gi.curveItems[lap] = null;
            return curve.Points.Count;
        }

        private int RemoveCurves(GraphInfo gi)
        {
            int pointsRemoved = 0;
            foreach (int lap in gi.DrawnLaps)
            {
                pointsRemoved += RemoveCurve(gi, lap);
            }
            gi.curveItems.Clear();
            return pointsRemoved;
        }

        private void SizeMarker(EllipseObj marker, GraphPane pane)
        {
            RectangleF rect = pane.Chart.Rect;
            if (rect.Width <= 0 || rect.Height <= 0)
            {
                return;
            }
            PointPair center = (PointPair)marker.Tag;
            double width = MARKER_SIZE * (pane.XAxis.Scale.Max - pane.XAxis.Scale.Min) / rect.Width;
            double height = MARKER_SIZE * (pane.YAxis.Scale.Max - pane.YAxis.Scale.Min) / rect.Height;
            // The location is the top left corner, and scale Y grows upwards.
            marker.Location.X = center.X - width / 2;
            marker.Location.Y = center.Y + height / 2;
            marker.Location.Width = width;
            marker.Location.Height = height;
        }

        private static int RowAtLapTime(DataProfile logger, int lap, double lapTime)
        {
            int offset = logger.GetLapOffset(lap);
            double startTime = logger.GetDataValueAtRowIndex(offset, logger.TimeColumnIndex);
            int row = logger.GetRowIndexFromTime(startTime + lapTime);
            return Math.Max(offset, Math.Min(row, offset + logger.GetLapRowCount(lap) - 1));
        }

        // Returning true stops ZedGraph's own mouse-move handling (point values, zoom box, pan).
        private bool MouseMoveHandler(ZedGraphControl sender, MouseEventArgs e)
        {
            return !this.mouseMoveEnabled;
        }
        #endregion
    }
}
