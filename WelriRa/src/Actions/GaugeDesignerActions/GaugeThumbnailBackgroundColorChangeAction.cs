/*
 * Undoable change of the gauge's thumbnail background color, written to the PreColor of its
 * ThumbnailBackgroundColorSettings.
 */
using System.Drawing;

namespace WelriRa.Actions.GaugeDesignerActions
{
    class GaugeThumbnailBackgroundColorChangeAction : GaugeDesignerAction
    {
        Color oldColor;
        Color newColor;

        public GaugeThumbnailBackgroundColorChangeAction(IActionHandler actionHandler, Color oldColor, Color newColor)
            : base(actionHandler)
        {
            this.oldColor = oldColor;
            this.newColor = newColor;
        }

        /// <summary>
        /// Both directions set the stored color on the gauge fetched fresh through the handler,
        /// then raise the thumbnail color notification rather than the general gauge change.
        /// </summary>
        public override void Do()
        {
            Gauge gauge = (Gauge)actionHandler.GetComponent(null);
            gauge.ThumbnailBackgroundColorSettings.PreColor = newColor;

            actionHandler.OnGaugeThumbnailBackgroundColorChanged();
        }

        public override void Undo()
        {
            Gauge gauge = (Gauge)actionHandler.GetComponent(null);
            gauge.ThumbnailBackgroundColorSettings.PreColor = oldColor;

            actionHandler.OnGaugeThumbnailBackgroundColorChanged();
        }

        public override string Tag
        {
            get { return "Changed Gauge Thumbnail Background Color"; }
        }
    }
}
