/*
 * Undoable addition of a split to one data logger's profile, with the logger identified by its
 * index in DataLoggerList.
 */
namespace WelriRa.Actions.MainWindowActions
{
    class SplitAddAction : MainWindowAction
    {
        int loggerIndex = -1;

        DataProfile.SplitElement splitElement;

        public SplitAddAction(IActionHandler actionHandler, int loggerIndex, DataProfile.SplitElement splitElement)
            : base(actionHandler)
        {
            this.loggerIndex = loggerIndex;
            this.splitElement = splitElement;
        }

        public override void Do()
        {
            // AddSplit receives a new SplitElement built from the stored one rather than the
            // stored instance itself, while Undo passes the stored instance to RemoveSplit.
            actionHandler.GetProject().DataLoggerList[loggerIndex].AddSplit(new DataProfile.SplitElement(splitElement));

            //Update Dependents
            actionHandler.OnSplitsChanged(this.loggerIndex);
        }

        public override void Undo()
        {
            actionHandler.GetProject().DataLoggerList[loggerIndex].RemoveSplit(splitElement);

            //Update Dependents
            actionHandler.OnSplitsChanged(this.loggerIndex);
        }

        public override string Tag
        {
            get { return "Added a Split"; }
        }
    }
}
