/*
 * Undoable change of the gauge's width and height, where consecutive resizes can merge into one
 * undo step.
 */
namespace WelriRa.Actions.GaugeDesignerActions
{
    public class GaugeResizeAction : GaugeDesignerAction
    {
        float oldWidth;
        float oldHeight;
        float newWidth;
        float newHeight;

        public GaugeResizeAction(IActionHandler actionHandler, float oldWidth, float oldHeight, float newWidth, float newHeight)
            : base(actionHandler)
        {
            this.oldWidth = oldWidth;
            this.oldHeight = oldHeight;
            this.newWidth = newWidth;
            this.newHeight = newHeight;
        }

        public override void Do()
        {
            Component gauge = actionHandler.GetComponent(null);
            gauge.Width = newWidth;
            gauge.Height = newHeight;
            
            actionHandler.OnGaugeChanged();
        }

        public override void Undo()
        {
            Component gauge = actionHandler.GetComponent(null);
            gauge.Width = oldWidth;
            gauge.Height = oldHeight;

            actionHandler.OnGaugeChanged();
        }

        /// <summary>
        /// Merges a later resize into this one by taking its new size while keeping this old size,
        /// so one Undo returns to the size before the first. Example: 100x50 to 120x60 merged with
        /// 120x60 to 150x75 gives old 100x50, new 150x75. The cast throws if the argument is not a
        /// GaugeResizeAction.
        /// </summary>
        public override bool AggregateWith(WelriRa.Actions.Action action)
        {
            GaugeResizeAction other = (GaugeResizeAction)action;
            this.newWidth = other.newWidth;
            this.newHeight = other.newHeight;

            return true;
        }

        public override string Tag
        {
            get { return "Resized Gauge"; }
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
