/*
 * Undoable change of the gauge's transparency value, where consecutive changes can merge into a
 * single undo step.
 */
using System;
namespace WelriRa.Actions.GaugeDesignerActions
{
    public class GaugeTransparencyAction : GaugeDesignerAction
    {
        float oldTransparency;
        float newTransparency;

        public GaugeTransparencyAction(IActionHandler actionHandler, float oldTransparency, float newTransparency)
            : base(actionHandler)
        {
            this.oldTransparency = oldTransparency;
            this.newTransparency = newTransparency;
        }

        public override void Do()
        {
            Gauge gauge = (Gauge)actionHandler.GetComponent(null);
            gauge.Transparency = newTransparency;

            actionHandler.OnGaugeChanged();
        }

        public override void Undo()
        {
            Gauge gauge = (Gauge)actionHandler.GetComponent(null);
            gauge.Transparency = oldTransparency;

            actionHandler.OnGaugeChanged();
        }

        /// <summary>
        /// Takes the later action's new transparency while keeping this action's old one, so Undo
        /// of the merged step restores the value from before the first change. Example: 1.0 to 0.8
        /// merged with 0.8 to 0.5 leaves old 1.0, new 0.5. The cast throws for any other action
        /// type.
        /// </summary>
        public override bool AggregateWith(WelriRa.Actions.Action action)
        {
            GaugeTransparencyAction other = (GaugeTransparencyAction)action;
            this.newTransparency = other.newTransparency;

            return true;
        }

        public override string Tag
        {
            get { return "Changed Gauge Transparency"; }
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
