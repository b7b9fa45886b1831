/*
 * Undoable change of the gauge's rotation, where successive changes can be merged into one undo
 * step.
 */
using System;

namespace WelriRa.Actions.GaugeDesignerActions
{
    public class GaugeRotationAction : GaugeDesignerAction
    {
        float oldRotation;
        float newRotation;

        public GaugeRotationAction(IActionHandler actionHandler, float oldRotation, float newRotation)
            : base(actionHandler)
        {
            this.oldRotation = oldRotation;
            this.newRotation = newRotation;
        }

        public override void Do()
        {
            Gauge gauge = (Gauge)actionHandler.GetComponent(null);
            gauge.GaugeRotation = newRotation;

            actionHandler.OnGaugeChanged();
        }

        public override void Undo()
        {
            Gauge gauge = (Gauge)actionHandler.GetComponent(null);
            gauge.GaugeRotation = oldRotation;

            actionHandler.OnGaugeChanged();
        }

        /// <summary>
        /// Keeps this action's old rotation and adopts the other's new one. Example: 0 to 10 merged
        /// with 10 to 25 leaves old 0, new 25, so Undo returns to 0. Merging returns true here; the
        /// cast throws for any other action type.
        /// </summary>
        public override bool AggregateWith(WelriRa.Actions.Action action)
        {
            GaugeRotationAction other = (GaugeRotationAction)action;
            this.newRotation = other.newRotation;

            return true;
        }

        public override string Tag
        {
            get { return "Changed Gauge Rotation"; }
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
