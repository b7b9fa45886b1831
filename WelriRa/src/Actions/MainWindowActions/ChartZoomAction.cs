/*
 * Undoable zoom of a ZedGraph control. The constructor snapshots every pane of the control's
 * MasterPane, and Do and Undo pass the new or the old states to the handler. Consecutive zooms on
 * the same control merge into one undo step.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms.Integration;
using ZedGraph;


namespace WelriRa.Actions.MainWindowActions
{
    class ChartZoomAction : MainWindowAction
    {
        public ZedGraphControl z1;
        
        public List<ZoomState> newZoomStateList = new List<ZoomState>();
        public List<ZoomState> oldZoomStateList = new List<ZoomState>();

        public List<GraphPane> paneList = new List<GraphPane>();

        public ChartZoomAction(IActionHandler actionHandler, ZedGraphControl z1)
            : base(actionHandler)
        {
            this.z1 = z1;

            foreach (GraphPane myPane in z1.MasterPane.PaneList)
            {
                // The old state is the top of the pane's ZoomStack, taken only when the stack
                // holds more than one entry. Panes with no earlier zoom add nothing, so the old
                // list can be shorter than the pane list.
                if (myPane.ZoomStack.Count > 1)
                {
                    oldZoomStateList.Add(myPane.ZoomStack[myPane.ZoomStack.Count - 1]);
                }
                newZoomStateList.Add(new ZoomState(myPane, ZoomState.StateType.Zoom));

                paneList.Add(myPane);

            }

        }

        public override void Do()
        {
            actionHandler.OnChartZoom(z1, newZoomStateList);
        }

        public override void Undo()
        {
            actionHandler.OnChartUnzoom(z1, oldZoomStateList);
        }

        public override bool AggregateWith(Action action)
        {
            ChartZoomAction zoomAction = (ChartZoomAction)action;

            // Zooms on different controls are not merged.
            if (z1 != zoomAction.z1)
                return false;

            // Only the new states come from the later action and the old ones stay, so one Undo
            // goes back to the state before the first merged zoom.
            this.newZoomStateList = zoomAction.newZoomStateList;

            return true;
        }

        public override string Tag
        {
            get
            {
                return "Zoomed Chart";
            }
        }

        public override bool SupportsAggregation
        {
            get
            {
                return true;
            }
        }
    }
}
