/*
 * Undoable zoom of a fixed aspect chart: it holds both zoom states and hands the chosen one, with
 * the graph control and chart, to the handler, which does the zooming.
 */
using ZedGraph;

namespace WelriRa.Actions.MainWindowActions
{
    class FixedAspectChartZoomAction : MainWindowAction
    {
        public FixedAspectChartZoomAction(IActionHandler actionHandler, ZedGraphControl zg, Chart chart, Chart.ZoomInfo newZoomInfo, Chart.ZoomInfo oldZoomInfo)
            : base(actionHandler)
        {
            this.ZedGraph = zg;
            // Keeps ZoomInfo objects of its own, built from the arguments, rather than the
            // caller's instances.
            this.NewZoomInfo = new Chart.ZoomInfo(newZoomInfo);
            this.OldZoomInfo = new Chart.ZoomInfo(oldZoomInfo);
            this.Chart = chart;
        }

        public override void Do()
        {
            actionHandler.OnFixedAspectChartZoom(this.ZedGraph, this.Chart, NewZoomInfo);
        }

        public override void Undo()
        {
            actionHandler.OnFixedAspectChartZoom(this.ZedGraph, this.Chart, OldZoomInfo);
        }

        public override string Tag
        {
            get { return "Zoomed Chart"; }
        }

        private ZedGraphControl ZedGraph
        {
            get;
            set;
        }

        private Chart.ZoomInfo NewZoomInfo
        {
            get;
            set;
        }

        private Chart.ZoomInfo OldZoomInfo
        {
            get;
            set;
        }

        private Chart Chart
        {
            get;
            set;
        }
    }
}
