using ZedGraph;
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using System.Xml.XPath;
using System.Xml;
using System.Globalization;

namespace WelriRa
{
    /**
     * This class handles all line charts added to the MasterPane of the WelriRaChartView
     * 
     * @inherits            Chart class
     * 
     */
    public class LineChart : Chart
    {
        public LineChart(ChartType chartType) : base(new LanvaVanWinformsHost(), new ZedGraphControl(), chartType)
        {
            z1.Resize += new EventHandler(ResizeEventHandler);
            MasterPane master = z1.MasterPane;

            // Alpha 0 makes the master background fully transparent, so the host's background
            // shows between panes.
            master.Fill = new Fill(Color.FromArgb(0, 0, 0, 0));
            // Starts with no panes; panes are added one per graph name by AddPane.
            master.PaneList.Clear();
            master.Title.IsVisible = false;
            master.Margin.All = 0;
            master.InnerPaneGap = 1;
            // A common scale factor keeps fonts the same size in every pane regardless of pane
            // height.
            master.IsCommonScaleFactor = true;
            master.BaseDimension = 11;
            master.IsFontsScaled = false;
            z1.PointValueEvent += new ZedGraphControl.PointValueHandler(PointValueHandler);

            // all panes in the master pane will be placed below each other
            using (Graphics g = Graphics.FromHwnd(host.Handle))
            {
                master.SetLayout(g, PaneLayout.SingleColumn);
                z1.IsAutoScrollRange = true;
                z1.IsShowHScrollBar = true;
                // Synchronised X axes make zoom and scroll on one pane apply to all, so laps line
                // up vertically.
                z1.IsSynchronizeXAxes = true;
            }
            z1.IsShowPointValues = true;

        }

        public void AxisChangeEventHandler(GraphPane pane)
        {
        }
        public string XScaleFormatEvent(GraphPane pane, Axis axis, double value, int index)
        {
            // Replaces ZedGraph's own date formatting for time charts, so X values are read as
            // seconds and shown as m:ss.fff.
            return DoubleToTime(value);
        }

        private void ResizeEventHandler(object sender, EventArgs e)
        {
            // The marker is repositioned on resize because its place depends on the pane's scale.
            ResizeMarker();
            Refresh();
        }

        // show lap time as mm:ss.mmm. Include negative number to for gap
        private static string DoubleToTime(double value)
        {
            double doubleValue = value;
            String returnString = "";
            if (doubleValue < 0)
            {
                returnString = "-";
                doubleValue = -doubleValue;
            }
            // Minutes are the whole part of seconds divided by 60. The sign was stripped above, so
            // truncation and % both work on a non-negative value. For example, -75.5 gives
            // "-1:15.500" and 125.25 gives "2:05.250".
            returnString = returnString + Math.Truncate(doubleValue / 60) + ":";
            // "00.000" pads seconds to two integer digits and three decimals. The decimal
            // separator follows the current culture.
            returnString += String.Format("{0:00.000}", doubleValue % 60);
            return returnString;
        }

        /**
		 * This function returns the markerY coordinate based on the markerX position for the graph and lap specified.
		 * The points of the lap are searched for the markerX and its corresponding markerY is used.
		 * 
		 * As this is a linechart, referenceRow and closestRow need not be used for our purpose.
		 * XCoordinates increase as the lap progresses. 
		 */
        protected override double GetMarkerY(ChartType chartType, GraphInfo gi, int referenceRow, int closestRow, double markerX, int lap)
        {
            // Find the first XCoordinate that is not smaller than markerX
            double xCoordinatePoint = gi.curveItems[lap].Points[0].X;
            int xCoordinateIndex = 0;
            // Assumes the lap's points are sorted by ascending X, so the scan stops at the first
            // point at or beyond markerX. If markerX lies before the first point, index 0 is
            // returned.
            while (xCoordinatePoint < markerX && xCoordinateIndex < gi.curveItems[lap].Points.Count - 1)
            {
                xCoordinateIndex++;
                xCoordinatePoint = gi.curveItems[lap].Points[xCoordinateIndex].X;
            }

            // Uses the Y of that point as it stands, with no interpolation. A marker between two
            // samples shows the later sample's value.
            return gi.curveItems[lap].Points[xCoordinateIndex].Y;
        }

        //--------------------------------------------------|----------------------------------------------------
        //-----------------------COMMON FUNCTIONS FOR LOADING GRAPHS----------------------------------------------
        /**
		 * This function parses the graph and adds the corresponding series to the GraphPane
		 */
        public override void ParseGraph(Project project, DataProfile logger, DataProfile refLogger, XPathNavigator graphNode, List<int> lapList)
        {
            string graphName = XMLTools.GetRequiredStringAttribute(graphNode, DATA_TYPE_ATTRIBUTE);
            string graphCategory = XMLTools.GetStringAttribute(graphNode, DATA_CATEGORY_ATTRIBUTE, "");
            if (graphCategory == "")
            {
                // An empty category attribute is treated the same as no category, so the plain
                // column lookup is used below.
                graphCategory = null;
            }
            if (logger == null)
            {
                // Without a logger there is no data, so only the empty pane is created. This keeps
                // the pane layout when saved settings are loaded before any log.
                AddPane(graphName, graphCategory);
            }
            else if (Type != ChartType.Time)
            {
                // For distance charts, the X column is looked up in the ChartManager's reference
                // logger. AddGraph replaces it anyway, so only its -1 check has any effect.
                AddGraph(logger, refLogger, graphName, graphCategory, project.DataLoggerList.IndexOf(logger),
                    project.ChartManager.RefLogger.GetColumnIndex("Current Lap Distance"),
                                    (graphCategory != null) ? logger.GetMappedColumnIndex(new DataProfileManager.DataType(graphCategory, graphName, true), true) : logger.GetColumnIndex(graphName), lapList);
            }
            else
            {
                // Prefers the lap-relative time column and falls back to the logger's general time
                // column. AddGraph still re-resolves "Current Lap Time" itself.
                int time = logger.GetColumnIndex("Current Lap Time");
                if (time == -1)
                {
                    time = logger.TimeColumnIndex;
                }
                AddGraph(logger, refLogger, graphName, graphCategory, project.DataLoggerList.IndexOf(logger),
                    time,
                                    (graphCategory != null) ? logger.GetMappedColumnIndex(new DataProfileManager.DataType(graphCategory, graphName, true), true) : logger.GetColumnIndex(graphName), lapList);
            }
        }

        /**
		 * This function adds graph attributes to gauge (graphName and category) 
		 */
        public override void AddGraphAttributes(XmlDocument xmldoc, XmlElement node, string name, string category)
        {

            base.AddGraphAttributes(xmldoc, node, name, category);
            XMLTools.AddAttribute(xmldoc, node, DATA_TYPE_ATTRIBUTE, name);
            XMLTools.AddAttribute(xmldoc, node, DATA_CATEGORY_ATTRIBUTE, category);
        }


        public override void AddGraphAttributes(XmlDocument xmldoc, XmlElement node, GraphInfo gi)
        {
            base.AddGraphAttributes(xmldoc, node, gi);
            XMLTools.AddAttribute(xmldoc, node, DATA_TYPE_ATTRIBUTE, gi.graphName);
            // The category is written only when present. ParseGraph reads a missing attribute as
            // null.
            if (gi.category != null)
            {
                XMLTools.AddAttribute(xmldoc, node, DATA_CATEGORY_ATTRIBUTE, gi.category);
            }
        }

        public override void AddChartAttributes(XmlDocument xmldoc, XmlElement node)
        {
            XMLTools.AddAttribute(xmldoc, node, CHART_TYPE_ATTRIBUTE, CHART_TYPE);
        }

        //removing chartlap with option to refresh chart and update axes after removing a single lap
        public override int RemoveLapFromGraph(string graphName, DataProfile refLogger, string inputName, int lap)
        {
            // Refresh comes before UpdateAxis, in the same order as RemoveAllLapsFromGraph.
            int pointsRemoved = base.RemoveLapFromGraph(graphName, refLogger, inputName, lap);
            Refresh();
            UpdateAxis();
            return pointsRemoved;
        }


        /*
		 * Removes graph from the chart pane
		 */
        public override GraphInfo RemoveGraph(string graphName, string inputName)
        {
            // Looked up before the base removal so the pane reference is still available
            // afterwards.
            GraphInfo gi = FindGraph(graphName, inputName);
            base.RemoveGraph(graphName, inputName);
            // A pane is dropped only when its last curve is gone. Other loggers' curves keep it
            // alive.
            if (gi.pane.CurveList.Count == 0)
            {
                RemovePane(gi.pane, WindowsFormsHost);
            }
            return gi;
        }

        /*
		 * This funciton only creates the Graph pane
		 */
        public void AddPane(string graphName, string category)
        {
            // Adds the pane only if none with this name exists. An existing pane keeps its current
            // category title.
            GraphPane pane = FindPane(graphName);
            if (pane == null)
            {
                pane = AddPane(host);
                pane.YAxis.Title.Text = graphName;
                pane.Y2Axis.Title.Text = category;
            }
        }

        public override int AddGraph(DataProfile logger, DataProfile refLogger, string graphName, string category, int colorIndex, int xColumnIndex, int yColumnIndex, List<int> lapList)
        {
            // Returns -1 with no pane created when either column is missing or no laps are
            // requested. Callers treat -1 as "nothing added".
            if (xColumnIndex == -1 || yColumnIndex == -1 || lapList.Count == 0)
            {
                return -1;
            }
            // Panes are keyed by YAxis title, so graphs with the same name from different loggers
            // share one pane, one curve per logger and lap.
            GraphPane pane = FindPane(graphName);
            if (pane == null)
            {
                pane = AddPane(host);
                pane.YAxis.Title.Text = graphName;
                // FindUniqueDataTypes reads the category back from here.
                pane.Y2Axis.Title.Text = category;
            }

            EllipseObj marker = new EllipseObj(0, 0, 30, 30, Color.DarkSlateGray, lineColors[CalculateColorIndex(colorIndex, lapList[0])]);
            // The X column passed in is overridden here. Time charts always use the logger's lap
            // time. Distance charts use the reference logger's lap distance when there is one, so
            // laps from different loggers share one distance scale.
            if (Type == ChartType.Time)
            {
                xColumnIndex = logger.GetColumnIndex("Current Lap Time");
            }
            else if (refLogger == null)
            {
                xColumnIndex = logger.GetColumnIndex("Current Lap Distance");
            }
            else
            {
                xColumnIndex = refLogger.GetColumnIndex("Current Lap Distance");
            }
            int index = base.AddGraph(logger, refLogger, pane, graphName, category, colorIndex, xColumnIndex, yColumnIndex, lapList);
            if (index == -1) return -1;
            marker.IsClippedToChartRect = true;
            marker.Location.Width = 0;
            marker.Location.Height = 0;
            // Recomputes the axis ranges so the new curves fall inside the visible scale before
            // redrawing.
            z1.AxisChange();
            Refresh();
            return index;
        }


        /*
		 * This function changes the global minimum and maximum of the graphs (removes the editrange like gauges)
		 */
        public override int RemoveAllLapsFromGraph(string graphName, string inputName)
        {
            int pointsRemoved = base.RemoveAllLapsFromGraph(graphName, inputName);
            Refresh();
            UpdateAxis();
            return pointsRemoved;
        }

        //configures and updates all axes
        public override void ConfigureAxes()
        {
            foreach (GraphPane pane in z1.MasterPane.PaneList)
            {
                ConfigureAxis(pane);
            }
        }
        public List<DataProfileManager.DataType> FindUniqueDataTypes()
        {
            List<DataProfileManager.DataType> uniqueDataTypes = new List<DataProfileManager.DataType>();
            foreach (GraphPane pane in z1.MasterPane.PaneList)
            {
                // Uniqueness is the pair of YAxis title (name) and Y2Axis title (category). The
                // category title is null for panes created through AddGraph.
                if (!uniqueDataTypes.Exists(x => (x.Name == pane.YAxis.Title.Text) && (x.Category == pane.Y2Axis.Title.Text)))
                {
                    DataProfileManager.DataType dataType = new DataProfileManager.DataType(pane.Y2Axis.Title.Text, pane.YAxis.Title.Text, true);
                    uniqueDataTypes.Add(dataType);
                }

            }
            return uniqueDataTypes;
        }

        // A project loaded as a template (SaveProjectAsTemplate) holds its data types as panes only.
        protected override List<DataProfileManager.DataType> TemplateDataTypes()
        {
            return FindUniqueDataTypes();
        }

        public void RemovePane(GraphPane pane, WindowsFormsHost winFormHost)
        {
            z1.MasterPane.PaneList.Remove(pane);
            MasterPane master = z1.MasterPane;
            if (z1.MasterPane.PaneList.Count == 0)
            {
                // With no panes left, the saved zoom state would refer to panes that no longer
                // exist.
                ZoomState = null;
            }

            using (Graphics g = Graphics.FromHwnd(winFormHost.Handle))
            {
                // Layout must be recomputed after removal, or the remaining panes keep their old
                // slots in the column.
                master.SetLayout(g, PaneLayout.SingleColumn);
                z1.IsAutoScrollRange = true;
                z1.IsShowHScrollBar = true;
                z1.IsSynchronizeXAxes = true;
            }
        }

        /*
		 * This functions adds the lap into the graph basedon matching datalogger
		 */
        public void InsertLapIntoGraph(DataProfile logger, DataProfile refLogger, int colorIndex, int xColumnIndex, List<int> lapList)
        {
            if (Type == ChartType.Time)
            {
                xColumnIndex = logger.GetColumnIndex("Current Lap Time");
            }
            else if (refLogger == null)
            {
                xColumnIndex = logger.GetColumnIndex("Current Lap Distance");
            }
            else
            {
                xColumnIndex = refLogger.GetColumnIndex("Current Lap Distance");
            }
            // Only graphs fed by this same logger get the laps. Each keeps its own Y column and
            // pane.
            foreach (GraphInfo gi in graphList)
            {
                if (gi.logger == logger)
                {
                    base.InsertLapIntoGraph(logger, refLogger, gi.pane, gi.graphName, colorIndex, xColumnIndex, gi.yColumn, lapList);
                }
            }
            base.UpdateAxis();
            base.Refresh();
        }

        /**
		 * This function adds graph name for all the created panes.
		 * DOES not support adding a new Pane (will break function if panes are added or removed)
		 */
        public void AddGraphToAllPanes(DataProfile logger, DataProfile refLogger, int colorIndex,
            int xColumnIndex, List<int> lapList)
        {
            // Takes the first GraphInfo for each graph name, so each pane is visited once even
            // when several loggers already feed it.
            List<GraphInfo> uniqueGraphInfoList = new List<GraphInfo>();
            List<string> namesList = new List<string>();
            foreach (GraphInfo gi in graphList)
            {
                if (!namesList.Contains(gi.graphName))
                {
                    namesList.Add(gi.graphName);
                    uniqueGraphInfoList.Add(gi);
                }
            }
            foreach (GraphInfo uniqueGraphInfo in uniqueGraphInfoList)
            {
                // The Y column is resolved through the new logger's mapping by category and name,
                // because column positions differ between loggers.
                int yColumn = logger.GetMappedColumnIndex(new DataProfileManager.DataType(uniqueGraphInfo.category, uniqueGraphInfo.graphName, true), true);
                AddGraph(logger, refLogger, uniqueGraphInfo.graphName, uniqueGraphInfo.category, colorIndex,
                                    xColumnIndex, yColumn, lapList);
            }
        }

        /*
		 * This function removes all the entries for a particular lap. Used in the case when closelogger or reload logger is called
		 */
        public void RemoveLapFromAllGraphs(string inputName, DataProfile refLogger, int lap)
        {
            // Matches are collected first because RemoveLapFromGraph may change graphList while it
            // is being enumerated.
            List<GraphInfo> removableList = new List<GraphInfo>();
            foreach (GraphInfo gi in graphList)
            {
                if (gi.logger.DataFilename == inputName)
                {
                    removableList.Add(gi);
                }
            }
            foreach (GraphInfo gi in removableList)
            {
                RemoveLapFromGraph(gi.graphName, refLogger, inputName, lap);
            }
        }

        /*
		 * This function removes all the graphs in the current chart based off a filename, to be called in closelogger/reload logger calls
		 */
        public void RemoveAllGraphs(string inputName)
        {
            // Collected into a separate list so base.RemoveGraph can change graphList without
            // breaking the loop. The base version is called, so empty panes are not removed here.
            List<GraphInfo> removableList = new List<GraphInfo>();
            foreach (GraphInfo gi in graphList)
            {
                if (gi.logger.DataFilename == inputName)
                {
                    removableList.Add(gi);
                }
            }
            foreach (GraphInfo gi in removableList)
            {
                base.RemoveGraph(gi.graphName, gi.logger.DataFilename);
            }

        }

        /*
		 * Removes all laps of one file from the graphs of the current chart
		 */
        public void RemoveAllLapsFromAllGraphs(string inputName)
        {
            // Iterates graphList directly, so this depends on RemoveAllLapsFromGraph leaving the
            // list's membership unchanged.
            foreach (GraphInfo gi in graphList)
            {
                if (gi.logger.DataFilename == inputName)
                {
                    RemoveAllLapsFromGraph(gi.graphName, inputName);
                }
            }

        }

        protected override void DrawMarkerObjects(GraphInfo gi, DataProfile selectedLogger, double markerX, double markerY, int lapIndex)
        {
            base.DrawMarkerObjects(gi, selectedLogger, markerX, markerY, lapIndex);

            // The vertical line and label are drawn only for graphs of the selected logger.
            if (gi.logger == selectedLogger)
            {
                // MarkerIndex and markerTextIndex are fields overwritten by each AddPane. They
                // index correctly only while every pane has the same GraphObjList order: line
                // first, then text, at the same positions.
                LineObj line = (LineObj)gi.pane.GraphObjList[MarkerIndex];
                // Zero width with a height of the Y range makes a vertical line spanning the
                // current Y scale at markerX.
                line.Location.Rect = new RectangleF((float)markerX, (float)gi.pane.YAxis.Scale.Min, 0,
                    (float)(gi.pane.YAxis.Scale.Max - gi.pane.YAxis.Scale.Min));
                line.ZOrder = ZOrder.E_BehindCurves;
                // Update the text
                TextObj text = (TextObj)gi.pane.GraphObjList[markerTextIndex];
                text.Location.X = markerX;
                // The label sits right of the line in the left half of the X scale and left of it
                // in the right half. This keeps the text inside the chart. The half is taken as
                // Max / 2, not the midpoint of Min and Max.
                if (text.Location.X < gi.pane.XAxis.Scale.Max / 2)
                {
                    text.Location.AlignH = AlignH.Left;
                }
                else
                {
                    text.Location.AlignH = AlignH.Right;
                }
                text.Location.Y = gi.pane.YAxis.Scale.Min;
                text.Location.AlignV = AlignV.Bottom; // Bottom AlignV means the zero-y would form the bottom border of the text
                text.IsVisible = true;
                // Lap is shown 1-based. Values use the invariant culture with two decimals.
                text.Text = "Lap = " + (lapIndex + 1) + " : " + string.Format(markerX.ToString("F", CultureInfo.InvariantCulture)) + ", " +
                    string.Format(markerY.ToString("F", CultureInfo.InvariantCulture));
            }
        }

        public GraphPane AddPane(WindowsFormsHost winformHost)
        {
            // Create a chart object as usual
            GraphPane pane = new GraphPane();
            // You can edit the cart settings (title, colors etc) here
            pane.Title.Text = "Fix me";
            pane.Title.FontSpec.Size = 8;
            pane.IsFontsScaled = false;

            // need to reset the fill settings of the chart and legend
            pane.Fill.IsVisible = false;
            pane.Chart.Fill = new Fill(Color.White, Color.LightYellow, 45f);
            pane.Legend.IsVisible = true;
            pane.Legend.IsShowLegendSymbols = false;
            pane.Legend.Gap = 0;
            pane.Legend.Position = LegendPos.InsideTopLeft;
            // Disable the legend border
            pane.Legend.Border.IsVisible = false;
            // Set the legend background fill to be transparent
            pane.Legend.Fill = new Fill(Color.Transparent);
            // Set the font fill for the legend to be transparent
            pane.Legend.FontSpec.Fill = new Fill(Color.Transparent);
            pane.Border.IsVisible = false;

            pane.Title.IsVisible = false;
            pane.Margin.All = 0;

            ConfigureAxis(pane);
            // Setup an event recognizer for the y-axis change
            pane.AxisChangeEvent += new GraphPane.AxisChangeEventHandler(AxisChangeEventHandler);
            pane.XAxis.Scale.IsLabelsInside = true;
            pane.XAxis.Scale.Align = AlignP.Inside;
            pane.XAxis.Scale.IsSkipFirstLabel = true;
            // Skipping the end labels avoids clipping, since labels are drawn inside the chart.
            pane.XAxis.Scale.IsSkipLastLabel = true;

            // To left align all the panes, we create invisible space in y-axix ticks
            pane.YAxis.MinSpace = 45;
            pane.Y2Axis.MinSpace = 5;

            // Create a marker for this pane for which doesn't have any points on scrolling.
            LineObj marker = new LineObj(Color.DarkSlateGray, 0, 0, 0, 1000);
            marker.IsClippedToChartRect = true;
            pane.GraphObjList.Add(marker);
            // Records the index just after adding. DrawMarkerObjects casts whatever sits at this
            // index to LineObj, so objects must not be inserted before it.
            MarkerIndex = pane.GraphObjList.Count - 1;
            // The label stays hidden until DrawMarkerObjects fills it in for the selected logger.
            TextObj text = new TextObj("Test Text", 0, 0, CoordType.AxisXYScale, AlignH.Center, AlignV.Top);
            text.IsVisible = false;
            pane.GraphObjList.Add(text);
            markerTextIndex = pane.GraphObjList.Count - 1;

            // After doing all your stuff to the chart, make sure you call this method!
            z1.MasterPane.Add(pane);
            MasterPane master = z1.MasterPane;

            using (Graphics g = Graphics.FromHwnd(winformHost.Handle))
            {
                master.SetLayout(g, PaneLayout.SingleColumn);
                z1.IsAutoScrollRange = true;
                z1.IsShowHScrollBar = true;
                z1.IsSynchronizeXAxes = true;
            }
            // Restores each pane's scale after the relayout. The inActionStack flag is set around
            // each call so handlers can tell this is not a user zoom.
            foreach (GraphPane zgPane in z1.MasterPane.PaneList)
            {
                // Set and cleared around each RestoreScale, so the flag is true only during the
                // call.
                WelriRaWindow.inActionStack = true;
                z1.RestoreScale(zgPane);
                WelriRaWindow.inActionStack = false;
            }
            return pane;
        }

        /*
		 * Zedgraph API does not allow gap to be 0. So we find the maximum width (largest pane) and then subtract the current pane's width.
		 * We add that to the minspace property of the current pane and set adjust the minspace of the rest of the panes accordingly.
		 */
        private void AlignPanesOnLeft()
        {
            float maxWidth = 0;
            foreach (GraphPane zgpane in z1.MasterPane.PaneList)
            {
                if (zgpane.Chart.Rect.Width > maxWidth)
                {
                    maxWidth = zgpane.Chart.Rect.Width;
                }
            }
            foreach (GraphPane zgpane in z1.MasterPane.PaneList)
            {
                if (zgpane.Chart.Rect.Width < maxWidth)
                {
                    // Gap is the pane's outer width minus the widest chart area, added to the Y2
                    // minimum space to widen the Y axis area.
                    float gap = (zgpane.Rect.Width - maxWidth);
                    zgpane.YAxis.MinSpace = gap + zgpane.Y2Axis.MinSpace;
                }

            }
        }
        //sets the parameters for all the x and y axes, NOTE that these parameters can be changed
        private void ConfigureAxis(GraphPane pane)
        {

            pane.XAxis.Scale.FontSpec.Size = 10;
            //Hide x-axis title
            pane.XAxis.Title.IsVisible = false;
            if (Type == ChartType.Time)
            {
                // The handler is attached every time ConfigureAxis runs, and ConfigureAxes runs it
                // for every pane. Each call adds another subscription to the same axis.
                pane.XAxis.ScaleFormatEvent += new Axis.ScaleFormatHandler(XScaleFormatEvent);
                // The Date type and its Format string only set the tick layout. The label text
                // comes from XScaleFormatEvent.
                pane.XAxis.Type = AxisType.Date;
                pane.XAxis.Scale.Format = "mm:ss.fff";
            }
            else
            {
                pane.XAxis.Scale.FormatAuto = true;
                pane.XAxis.Type = AxisType.Linear;
            }
            pane.XAxis.MajorTic.IsAllTics = true;

            pane.XAxis.MinorGrid.IsVisible = true;
            pane.XAxis.MajorGrid.IsVisible = true;
            pane.XAxis.Scale.IsVisible = true;

            pane.XAxis.MajorTic.IsOutside = false;
            pane.XAxis.MinorTic.IsOutside = false;
            pane.XAxis.MajorGrid.IsVisible = true;
            pane.XAxis.Scale.IsUseTenPower = false;
            pane.XAxis.Scale.MagAuto = false;
            // Add some extra space for first and last displayed numbers
            pane.XAxis.Scale.MaxGrace = 0.1;
            pane.XAxis.Scale.MinGrace = 0.1;

            // Add grid lines
            pane.YAxis.MajorGrid.IsVisible = true;
            pane.YAxis.MinorGrid.IsVisible = false;
            pane.YAxis.Title.FontSpec.Size = 10;
            pane.YAxis.Scale.FontSpec.Size = 10;
            pane.YAxis.Scale.IsSkipLastLabel = true;
            pane.YAxis.MajorGrid.IsVisible = true;
            // No top grace, so the Y scale ends at the data maximum, or at the next major step if
            // the scale rounds up.
            pane.YAxis.Scale.MaxGrace = 0;

            pane.YAxis.MajorTic.IsOutside = false;
            pane.YAxis.MinorTic.IsOutside = false;
        }

        // Find the graphpane based off the graphName (unique) and return the netire graphpane
        private GraphPane FindPane(string graphName)
        {
            GraphPane foundPane = null;
            foreach (GraphPane pane in z1.MasterPane.PaneList)
            {
                // Returns the first pane with a matching YAxis title, or null. Names are compared
                // exactly, including case.
                if (pane.YAxis.Title.Text == graphName)
                {
                    foundPane = pane;
                    break;
                }
            }
            return foundPane;
        }

        public ZoomState ZoomState { get => zoomState; set => zoomState = value; }

        private ZoomState zoomState;
        private int markerTextIndex;


        #region ParsingVariableTypesDeclarations
        private const string DATA_TYPE_ATTRIBUTE = "DataType";
        private const string DATA_CATEGORY_ATTRIBUTE = "DataCategory";
        private const string CHART_TYPE = "LineChart";
        #endregion

        private class LineChartMarker
        {
            public EllipseObj marker;
            public GraphPane pane;
            public double markerWidth = 30;
            public double markerHeight = 30;
            public double x;
            public double y;

            public LineChartMarker(EllipseObj marker, GraphPane pane)
            {
                this.marker = marker;
                this.pane = pane;
                this.x = 0;
                this.y = 0;
            }

        }
    }
}
