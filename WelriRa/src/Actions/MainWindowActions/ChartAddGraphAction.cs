/*
 * Undoable addition of one line to a line chart. The constructor works out the line's name from
 * the logger's column mapping. Do asks the handler to add the graph with the stored profiles,
 * color, x column and laps. Undo asks it to remove the graph by that same name and the logger's
 * data file name.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms.Integration;

namespace WelriRa.Actions.MainWindowActions
{
    class ChartAddGraphAction : MainWindowAction
    {

        LineChart chart;
        WindowsFormsHost winFormHost;
        string columnName;
        string category;
        DataProfileManager.DataType dataType;
        int xColumn;
        DataProfile logger;
        DataProfile refLogger;
        List<int> lapList;
        int colorIndex;

        public ChartAddGraphAction(IActionHandler actionHandler, LineChart newChart, WindowsFormsHost winFormHost, DataProfile logger, DataProfile refLogger, int colorIndex, int xColumn, String columnName, String category, List<int> lapList)
            : base(actionHandler)
        {
            this.chart = newChart;
            this.winFormHost = winFormHost;
            this.columnName = columnName;
            this.category = category;
            this.logger = logger;
            this.refLogger = refLogger;
            this.xColumn = xColumn;
            this.colorIndex = colorIndex;
            this.lapList = lapList;

            // When the column has a mapping, its DataType name names the line. Otherwise dataType
            // stays null and the raw column name is used, both in Do and in Undo.
            DataProfile.ColumnMapping columnMapping = logger.GetColumnMapping(this.columnName);

            if (columnMapping != null)
                dataType = columnMapping.DataType;

        }

        public override void Do()
        {
            // The y column index is looked up from the column name each time Do runs, not stored
            // at construction.
            actionHandler.OnAddChartGraph(chart, logger, refLogger, (dataType == null) ? columnName : dataType.Name, category, colorIndex, xColumn, logger.GetColumnIndex(columnName), lapList);
        }

        public override void Undo()
        {
            actionHandler.OnRemoveChartGraph(chart, (dataType == null) ? columnName : dataType.Name, logger.DataFilename);
        }

        public override string Tag
        {
            get
            {
                return "Added Chart Line";
            }
        }
    }
}
