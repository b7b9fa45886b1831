/*
 * Keeps two sets of charts: a time tab at index 0 and a distance tab at index 1. Each set holds a
 * map chart, a G-plot chart, a line chart and a map from input filename to selected laps.
 * AddInput, UpdateInput and RemoveInput keep those charts in step with the project's logger list,
 * and each one re-settles a reference logger, which is the first logger in the list with GPS XY
 * data. Whenever the reference may have changed, the distance tab's charts are moved to it.
 * Serialize writes the tabs, inputs, laps and charts under a ChartSettings node, and DeSerialize
 * reads ChartTab nodes back into the matching tab.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using System.Windows;

namespace WelriRa
{
    public class ChartManager
    {
        // Node names
        private const string CHART_SETTINGS_NODE_NAME = "ChartSettings";
        private const string CHART_TAB_NODE_NAME = "ChartTab";
        private const string CHARTS_NODE_NAME = "Charts";
        private const string CHART_NODE_NAME = "Chart";
        private const string CHART_INPUT_NODE_NAME = "Input";
        private const string CHART_INPUTS_NODE_NAME = "Inputs";
        private const string CHART_LAP_NODE_NAME = "Lap";
        private const string CHART_LAPS_NODE_NAME = "Laps";
        
        // Attribute names
        private const string CHART_DISTANCE_TYPE_VALUE = "Distance";
        /// <summary>
        /// Values of the Type attribute on a ChartTab node; DeSerialize treats any value other than
        /// Time as the distance tab.
        /// </summary>
        private const string CHART_TIME_TYPE_VALUE = "Time";
        private const string CHART_LAP_NUMBER_ATTRIBUTE = "Number";
        private const string CHART_INPUT_FILENAME_ATTRIBUTE = "Filename";
        private const string CHART_TYPE_ATTRIBUTE = "Type";

        /// <summary>
        /// Both constructors fill exactly two entries, time then distance, and the loops below
        /// assume that count.
        /// </summary>
        private ChartInfo[] chartInfo;
        private Project project;

        /// <summary>
        /// The three charts of one tab share the chart type given here. InputsLapMap is keyed by a
        /// logger's DataFilename and holds the lap numbers selected for that input.
        /// </summary>
        public class ChartInfo
        {
            public ChartInfo(Chart.ChartType chartType)
            {
                MapChart = new MapChart(chartType);
                PlotChart = new PlotChart(chartType);
                LineChart = new LineChart(chartType);
                InputsLapMap = new Dictionary<string, List<int>>();
            }

            public MapChart MapChart { get; set; }
            public PlotChart PlotChart { get; set; }
            public LineChart LineChart { get; set; }
            public Dictionary<string, List<int>> InputsLapMap { get; set; }
        }

        public ChartInfo[] Charts
        {
            get
            {
                return chartInfo;
            }
            set
            {
                chartInfo = value;
            }
        }

        /// <summary>
        /// Null until a logger with GPS XY data is found; SetRefLogger never sets it back to null.
        /// </summary>
        public DataProfile RefLogger { get; set; }

        public ChartManager(Project project)
        {
            chartInfo = new ChartInfo[2];
            chartInfo[0] = new ChartInfo(Chart.ChartType.TimeChart);
            chartInfo[1] = new ChartInfo(Chart.ChartType.DistanceChart);
            this.project = project;
        }

        /// <summary>
        /// Reads a saved tree with an empty filename map and as a non-template, so filenames are
        /// kept exactly as they were written.
        /// </summary>
        public ChartManager(Project project, XPathNavigator chartNode)
        {
            chartInfo = new ChartInfo[2];
            chartInfo[0] = new ChartInfo(Chart.ChartType.TimeChart);
            chartInfo[1] = new ChartInfo(Chart.ChartType.DistanceChart);
            this.project = project;
            DeSerialize(project, chartNode, new Dictionary<string, string>(), false);
        }

        /// <summary>
        /// The logger should already be in project.DataLoggerList, because both the reference
        /// search and the graph index come from that list. A filename already in a tab's
        /// InputsLapMap makes Dictionary.Add throw ArgumentException.
        /// </summary>
        public void AddInput(DataProfile logger)
        {
            DataProfile oldRefLogger = RefLogger;
            SetRefLogger();
            // The distance charts move to the new reference before any graph for this logger is
            // added against it.
            if (RefLogger != oldRefLogger)
            {
                ChangeDistanceChartsReference();
            }

            // Add the data to our structures
            List<int> lapsSelected;
            // Each tab starts the input with only its fastest lap selected. The lap entry is added
            // before the GPS check, so the distance tab lists the input even when it gets no
            // graphs there.
            for (int i = 0; i < 2; ++i)
            {
                lapsSelected = new List<int>();
                lapsSelected.Add(logger.FastestLap);
                chartInfo[i].InputsLapMap.Add(logger.DataFilename, lapsSelected);

                if ((i == 1) && !logger.HasGpsXYData)     // Don't add data to distance charts if there is no distance data
                {
                    break;
                }
                chartInfo[i].MapChart.AddGraph(logger, RefLogger, "Map", null, project.DataLoggerList.IndexOf(logger), logger.GpsXColumnIndex, logger.GpsYColumnIndex, lapsSelected);
                chartInfo[i].PlotChart.AddGraph(logger, RefLogger, "G-Plot", null, project.DataLoggerList.IndexOf(logger), logger.LatGColumnIndex, logger.AccelGColumnIndex, lapsSelected);

                // Speed is the default line trace; its column is found through the data type
                // mapping rather than by a fixed name.
                DataProfileManager.DataType dataType = new DataProfileManager.DataType("Velocity", "Speed (MPH)", true);
                int yColumnIndex = logger.GetMappedColumnIndex(dataType, true);
                int xColumnIndex;
                if (i == 0)
                {
                    // The time tab plots against current lap time and falls back to the raw time
                    // column when GetColumnIndex returns -1.
                    xColumnIndex = logger.GetColumnIndex("Current Lap Time");
                    if (xColumnIndex == -1)
                    {
                        xColumnIndex = logger.TimeColumnIndex;
                    }
                }
                else
                {
                    // On the distance tab the x column index is taken from the reference logger
                    // held by the project's chart manager, not from logger.
                    xColumnIndex = project.ChartManager.RefLogger.GetColumnIndex("Current Lap Distance");
                }
                // If the line chart already shows data types, the new input gets one graph per
                // type so that it matches the existing traces; otherwise it starts with speed
                // alone.
                List<DataProfileManager.DataType> uniqueDataType = chartInfo[i].LineChart.FindUniqueDataTypes();
                if (uniqueDataType.Count == 0)
                {
                    chartInfo[i].LineChart.AddGraph(logger, project.ChartManager.RefLogger, dataType.Name, dataType.Category, project.DataLoggerList.IndexOf(logger), xColumnIndex, yColumnIndex,lapsSelected);
                }
                else
                {
                    foreach (DataProfileManager.DataType type in uniqueDataType)
                    {
                        int Index = logger.GetMappedColumnIndex(type, true);
                        chartInfo[i].LineChart.AddGraph(logger, project.ChartManager.RefLogger, type.Name, type.Category, project.DataLoggerList.IndexOf(logger), xColumnIndex, Index,lapsSelected);
                    }
                }
                chartInfo[i].LineChart.ResetScaleToDefault();
            }
        }

        /// <summary>
        /// index selects the tab, 0 for time and 1 for distance; a null from FindGraph means the
        /// file has no graph of that name on that tab.
        /// </summary>
        public bool IsMapGraphed(string inputFileName, int index)
        {
            if (Charts[index].MapChart.FindGraph("Map", inputFileName) != null)
            {
                 return true;
            }
            else
            {
                return false;
            }
        }

        public bool IsPlotGraphed(string inputFileName, int index)
        {
            if (Charts[index].PlotChart.FindGraph("G-Plot", inputFileName) != null)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public bool IsGraphed(string inputFileName, string dataType, int index)
        {
            if (Charts[index].LineChart.FindGraph(dataType, inputFileName) != null)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Picks the first logger in list order that has GPS XY data. If none has any, RefLogger
        /// keeps its previous value. A logger being removed (still in the list) is passed over.
        /// </summary>
        private void SetRefLogger(DataProfile removed = null)
        {
            // Example: with a list of [A without GPS, B with GPS, C with GPS], the result is B,
            // and removing B gives C. If no other logger has GPS, RefLogger keeps pointing at the
            // last one chosen, even if that is the one passed as removed.
            foreach (DataProfile logger in project.DataLoggerList)
            {
                if (logger != removed && logger.HasGpsXYData)
                {
                    RefLogger = logger;
                    break;
                }
            }
        }

        /// <summary>
        /// Resets the input's lap selection to its fastest lap only and refreshes its graphs on
        /// both tabs, including the distance tab even without GPS data.
        /// </summary>
        public void UpdateInput(DataProfile logger)
        {
            DataProfile oldRefLogger = RefLogger;
            SetRefLogger();

            List<int> lapsSelected;
            for (int i = 0; i < 2; ++i)
            {
                lapsSelected = new List<int>();
                lapsSelected.Add(logger.FastestLap);
                // The indexer assigns, unlike Add in AddInput, so a filename missing from the map
                // is added instead of throwing.
                chartInfo[i].InputsLapMap[logger.DataFilename] = lapsSelected;
                chartInfo[i].MapChart.UpdateAllGraphs(logger, project.ChartManager.RefLogger, project.DataLoggerList.IndexOf(logger));
                chartInfo[i].PlotChart.UpdateAllGraphs(logger, project.ChartManager.RefLogger, project.DataLoggerList.IndexOf(logger));
                chartInfo[i].LineChart.UpdateAllGraphs(logger, project.ChartManager.RefLogger, project.DataLoggerList.IndexOf(logger));
            }
            // The other inputs move to a new reference once this one's graphs hold the new profile.
            if (RefLogger != oldRefLogger)
            {
                ChangeDistanceChartsReference();
            }
        }

        /// <summary>
        /// Removes the input's lap entry and graphs from both tabs, and only then picks a new
        /// reference that skips this logger.
        /// </summary>
        public void RemoveInput(DataProfile logger)
        {
            for (int i = 0; i < 2; ++i)
            {
                chartInfo[i].InputsLapMap.Remove(logger.DataFilename);
                chartInfo[i].MapChart.RemoveGraph("Map", logger.DataFilename);
                chartInfo[i].PlotChart.RemoveGraph("G-Plot", logger.DataFilename);
                chartInfo[i].LineChart.RemoveAllGraphs(logger.DataFilename);
            }
            // The reference is only recomputed when the list exists, and the distance charts are
            // then moved even if the reference did not change.
            if (project.DataLoggerList != null)
            {
                SetRefLogger(logger);
                ChangeDistanceChartsReference();
            }
        }

        /// <summary>
        /// Moves the distance tab's charts to the current reference logger.
        /// </summary>
        private void ChangeDistanceChartsReference()
        {
            // Only index 1 is moved; the time tab's charts are left with the reference they were
            // given when their graphs were added.
            chartInfo[1].MapChart.ChangeReferenceLogger(RefLogger, project);
            chartInfo[1].PlotChart.ChangeReferenceLogger(RefLogger, project);
            chartInfo[1].LineChart.ChangeReferenceLogger(RefLogger, project);
        }

        /// <summary>
        /// Each logger passes its current list position, the same index AddInput and UpdateInput
        /// pass for its graphs. Each tab is refreshed once, after all loggers are done.
        /// </summary>
        public void UpdateChartColors()
        {
            // Change the chart color
            for (int i = 0; i < 2; ++i)
            {
                for (int loggerIndex = 0; loggerIndex < project.DataLoggerList.Count; ++loggerIndex)
                {
                    chartInfo[i].MapChart.UpdateGraphColor(project.DataLoggerList[loggerIndex], loggerIndex);
                    chartInfo[i].PlotChart.UpdateGraphColor(project.DataLoggerList[loggerIndex], loggerIndex);
                    chartInfo[i].LineChart.UpdateGraphColor(project.DataLoggerList[loggerIndex], loggerIndex);
                }
                chartInfo[i].MapChart.Refresh();
                chartInfo[i].PlotChart.Refresh();
                chartInfo[i].LineChart.Refresh();
            }
        }
        
        /// <summary>
        /// dataProfileMap renames saved filenames to current ones, and an unmatched filename is
        /// kept. Each tab's lap entries are read before its charts, because non-template chart
        /// reading is handed that map.
        /// </summary>
        public void DeSerialize(Project project, XPathNavigator chartNode, Dictionary<string, string> dataProfileMap, bool isTemplate)
        {
            // With an empty logger list the reference is not searched and RefLogger keeps its
            // current value.
            if (project.DataLoggerList.Count > 0)
            {
                SetRefLogger();
            }
            XPathNodeIterator iterator = chartNode.Select(CHART_TAB_NODE_NAME);
            while (iterator.MoveNext())
            {
                // read tab type and put in corresponding chartInfo
                XPathNavigator chartTab = iterator.Current;
                int chartType;
                // Type="Time" selects index 0, and "Distance" or any other value selects index 1.
                if (XMLTools.GetRequiredStringAttribute(chartTab, CHART_TYPE_ATTRIBUTE) == CHART_TIME_TYPE_VALUE)
                {
                    chartType = 0;
                }
                else
                {
                    chartType = 1;
                }

                // read the inputs in this file
                XPathNodeIterator inputIterator = chartTab.Select("Inputs/*");
                while (inputIterator.MoveNext())
                {
                    XPathNavigator inputNode = inputIterator.Current;
                    string filename = XMLTools.GetRequiredStringAttribute(inputNode, CHART_INPUT_FILENAME_ATTRIBUTE);
                    List<int> selectedLaps = new List<int>();
                    XPathNodeIterator lapIterator = inputNode.Select("Laps/*");
                    while (lapIterator.MoveNext())
                    {
                        int lap = XMLTools.GetRequiredInt32Attribute(lapIterator.Current, CHART_LAP_NUMBER_ATTRIBUTE);
                        selectedLaps.Add(lap); 
                    }
                    if (dataProfileMap.ContainsKey(filename))
                    {
                        // A filename that is already in the map, for example one added earlier by
                        // AddInput or listed twice in the file, makes Dictionary.Add throw.
                        chartInfo[chartType].InputsLapMap.Add(dataProfileMap[filename], selectedLaps);
                    }
                    else
                    {
                        chartInfo[chartType].InputsLapMap.Add(filename, selectedLaps);
                    }
                }

                // read the charts in this file
                XPathNodeIterator chartIterator = chartTab.Select("Charts/*");
                while (chartIterator.MoveNext())
                {
                    XPathNavigator chart = chartIterator.Current;
                    string chartType1 = XMLTools.GetRequiredStringAttribute(chart, "ChartType");
                    switch (chartType1)
                    {
                        case "Map":
                            // Templates read the chart settings only, without the filename and lap
                            // maps.
                            if (isTemplate)
                            {
                                chartInfo[chartType].MapChart.DeserializeTemplate(project, chart);
                            }
                            else
                            {
                                chartInfo[chartType].MapChart.Deserialize(project, chart, dataProfileMap, chartInfo[chartType].InputsLapMap);
                            }
                            chartInfo[chartType].MapChart.ConfigureAxes();
                            break;
                        case "G-Plot":
                            if (isTemplate)
                            {
                                chartInfo[chartType].PlotChart.DeserializeTemplate(project, chart);
                            }
                            else
                            {
                                chartInfo[chartType].PlotChart.Deserialize(project, chart, dataProfileMap, chartInfo[chartType].InputsLapMap);
                            }
                            chartInfo[chartType].PlotChart.ConfigureAxes();
                            break;
                        case "LineChart":
                            if (isTemplate)
                            {
                                chartInfo[chartType].LineChart.DeserializeTemplate(project, chart);
                            }
                            else
                            {
                                chartInfo[chartType].LineChart.Deserialize(project, chart, dataProfileMap, chartInfo[chartType].InputsLapMap);
                            }
                            chartInfo[chartType].LineChart.ConfigureAxes();
                            // Line charts also get their scale reset after their axes are
                            // configured.
                            chartInfo[chartType].LineChart.ResetScaleToDefault();
                            break;
                        // Chart nodes with an unknown ChartType are skipped without error.
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Writes one ChartTab per index, time first. Templates keep an empty Inputs node, so
        /// reading a template back adds no lap entries.
        /// </summary>
        public void Serialize(XmlDocument xmlDoc, XmlElement projectNode, bool isTemplate)
        {
            XmlElement chartSettings = XMLTools.AddSubNode(xmlDoc, projectNode, CHART_SETTINGS_NODE_NAME);
            for (int chartType = 0; chartType < 2; ++chartType)
            {
                ChartInfo info = Charts[chartType];

                // save chart tabs
                XmlElement chartTab = XMLTools.AddSubNode(xmlDoc, chartSettings, CHART_TAB_NODE_NAME);

                // save type of chart (time or distance)
                if (chartType == 0)
                {
                    XMLTools.AddAttribute(xmlDoc, chartTab, CHART_TYPE_ATTRIBUTE, CHART_TIME_TYPE_VALUE);
                }
                else
                {
                    XMLTools.AddAttribute(xmlDoc, chartTab, CHART_TYPE_ATTRIBUTE, CHART_DISTANCE_TYPE_VALUE);
                }

                // save inputs with selected laps
                XmlElement inputs = XMLTools.AddSubNode(xmlDoc, chartTab, CHART_INPUTS_NODE_NAME);
                if (isTemplate == false)
                {
                    foreach (var entry in info.InputsLapMap)
                    {
                        // add a new input
                        XmlElement input = XMLTools.AddSubNode(xmlDoc, inputs, CHART_INPUT_NODE_NAME);
                        XMLTools.AddAttribute(xmlDoc, input, CHART_INPUT_FILENAME_ATTRIBUTE, entry.Key);

                        // add laps to input
                        XmlElement laps = XMLTools.AddSubNode(xmlDoc, input, CHART_LAPS_NODE_NAME);
                        foreach (int lap in entry.Value)
                        {
                            XmlElement lapNode = XMLTools.AddSubNode(xmlDoc, laps, CHART_LAP_NODE_NAME);
                            XMLTools.AddAttribute(xmlDoc, lapNode, CHART_LAP_NUMBER_ATTRIBUTE, lap);
                        }
                    }
                }

                // save chart properties
                XmlElement chartsNode = XMLTools.AddSubNode(xmlDoc, chartTab, CHARTS_NODE_NAME);
                // Charts are written in map, G-plot, line order, but DeSerialize chooses the
                // target by each chart's ChartType attribute, not by its position.
                info.MapChart.Serialize(project, xmlDoc, chartsNode, isTemplate);
                info.PlotChart.Serialize(project, xmlDoc, chartsNode, isTemplate);
                info.LineChart.Serialize(project, xmlDoc, chartsNode, isTemplate);
            }
        }
    }
}
