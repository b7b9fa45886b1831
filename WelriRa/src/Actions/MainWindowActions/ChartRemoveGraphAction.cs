/*
 * Undoable removal of one line from a line chart, the inverse of adding one. It stores everything
 * needed to rebuild the line and works out the line's name from the logger's column mapping. Do
 * removes the line by that name and the logger's data file name.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms.Integration;

namespace WelriRa.Actions.MainWindowActions
{
    class ChartRemoveGraphAction : MainWindowAction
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

        public ChartRemoveGraphAction(IActionHandler actionHandler, LineChart newChart, WindowsFormsHost winFormHost, DataProfile logger, DataProfile refLogger, int colorIndex, int xColumn, String columnName, String category, List<int> lapList)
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

            // A mapped column is named by its DataType name and an unmapped one by the column
            // name. Do and Undo use the same rule, so the name Undo adds back matches the one Do
            // removed.
            DataProfile.ColumnMapping columnMapping = logger.GetColumnMapping(this.columnName);

            if (columnMapping != null)
                dataType = columnMapping.DataType;

        }

        public override void Do()
        {
            // Only the chart, name and data file name identify the line here; the color, x column
            // and lap list are kept for Undo to rebuild it.
            actionHandler.OnRemoveChartGraph(chart, (dataType == null) ? columnName : dataType.Name, logger.DataFilename);
        }

        public override void Undo()
        {
            // Undo adds the line back under the same name that Do removed it by.
            actionHandler.OnAddChartGraph(chart, logger, refLogger, (dataType == null) ? columnName : dataType.Name, category, colorIndex, xColumn, logger.GetColumnIndex(columnName), lapList);
        }

        public override string Tag
        {
            get
            {
                return "Removed Chart Graph";
            }
        }
    }
}
