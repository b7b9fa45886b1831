/*
 * Undoable addition of a lap to a chart. It stores the chart type, the analysis tab info and the
 * lap number, and Do and Undo pass them to the handler's ChartOnAddLap and ChartOnRemoveLap.
 */
namespace WelriRa.Actions.MainWindowActions
{
    class ChartAddLapAction : MainWindowAction
    {
        private int lap;
        private Chart.ChartType chartType;
        private WelriRaWindow.AnalysisTabInfo ati;

        public ChartAddLapAction(IActionHandler actionHandler, Chart.ChartType chartType, WelriRaWindow.AnalysisTabInfo ati, int lap)
            : base(actionHandler)
        {
            this.lap = lap;
            this.chartType = chartType;
            this.ati = ati;
        }

        public override void Do()
        {
            actionHandler.ChartOnAddLap(chartType, ati, lap);
        }

        public override void Undo()
        {
            // Undo removes exactly the lap number that Do added.
            actionHandler.ChartOnRemoveLap(chartType, ati, lap);
        }

        public override string Tag
        {
            get
            {
                return "Added Chart Lap";
            }
        }
    }
}
