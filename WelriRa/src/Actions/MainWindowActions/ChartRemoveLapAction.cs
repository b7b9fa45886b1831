/*
 * Undoable removal of a lap from a chart, mirroring the add-lap action. Do calls the handler's
 * ChartOnRemoveLap and Undo its ChartOnAddLap, both with the same chart type, tab info and lap
 * number.
 */
namespace WelriRa.Actions.MainWindowActions
{
    class ChartRemoveLapAction : MainWindowAction
    {
        private int lap;
        private Chart.ChartType chartType;
        private WelriRaWindow.AnalysisTabInfo ati;

        public ChartRemoveLapAction(IActionHandler actionHandler, Chart.ChartType chartType, WelriRaWindow.AnalysisTabInfo ati, int lap)
            : base(actionHandler)
        {
            this.lap = lap;
            this.chartType = chartType;
            this.ati = ati;
        }

        public override void Do()
        {
            actionHandler.ChartOnRemoveLap(chartType, ati, lap);
        }

        public override void Undo()
        {
            // Undo re-adds the lap through the handler instead of restoring any saved chart state.
            actionHandler.ChartOnAddLap(chartType, ati, lap);
        }

        public override string Tag
        {
            get
            {
                return "Removed Chart Lap";
            }
        }
    }
}
