/*
 * Undoable setting of the video's start or end trim. startTrim chooses which end, and Do and Undo
 * pass the new or old trim value to the handler's SetVideoTrim.
 */
namespace WelriRa.Actions.MainWindowActions
{
    class VideoTrimChangeAction : MainWindowAction
    {
        private bool startTrim;

        private double trimValue;
        /// <summary>
        /// The old value comes from the caller at construction, so Undo restores that value and not
        /// whatever the trim is when Undo runs.
        /// </summary>
        private double oldTrimValue;

        public VideoTrimChangeAction(IActionHandler actionHandler, bool startTrim, double oldTrimValue, double trimValue)
            : base(actionHandler)
        {
            this.startTrim = startTrim;
            this.oldTrimValue = oldTrimValue;
            this.trimValue = trimValue;
        }

        public override void Do()
        {
            actionHandler.SetVideoTrim(startTrim, trimValue);
        }

        public override void Undo()
        {
            actionHandler.SetVideoTrim(startTrim, oldTrimValue);
        }

        public override string Tag
        {
            get
            {
                if (startTrim == false)
                    return "Video End Trim Position Set";
                else
                    return "Video Start Trim Position Set";
            }
        }
    }
}
