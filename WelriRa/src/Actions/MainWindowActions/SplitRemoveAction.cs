/*
 * Undoable removal of one split from a data logger's profile, chosen by its position in SplitList.
 */
namespace WelriRa.Actions.MainWindowActions
{
    class SplitRemoveAction : MainWindowAction
    {
        int loggerIndex = -1;
        int splitIndex = -1;
        DataProfile.SplitElement removedSplitElement = null;
        
        public SplitRemoveAction(IActionHandler actionHandler, int loggerIndex, int splitIndex)
            : base(actionHandler)
        {
            this.loggerIndex = loggerIndex;
            this.splitIndex = splitIndex;
        }
        
        public override void Do()
        {
            DataProfile dataProfile = actionHandler.GetProject().DataLoggerList[loggerIndex];

            // Captured before removal so Undo can add it back; until Do has run, this field is
            // null.
            removedSplitElement = dataProfile.SplitList[splitIndex];

            dataProfile.RemoveSplitAt(splitIndex);

            //Update Dependents
            actionHandler.OnSplitsChanged(this.loggerIndex);
        }

        public override void Undo()
        {
            // Adds the element back through AddSplit rather than at splitIndex, then drops the
            // reference so only a fresh Do sets it again.
            actionHandler.GetProject().DataLoggerList[loggerIndex].AddSplit(removedSplitElement);
            removedSplitElement = null;

            //Update Dependents
            actionHandler.OnSplitsChanged(this.loggerIndex);
        }

        public override string Tag
        {
            get { return "Removed a Split"; }
        }
    }
}
