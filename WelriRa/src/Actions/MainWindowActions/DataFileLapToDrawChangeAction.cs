/*
 * Undoable change of which lap a data logger draws, with the logger identified by its position in
 * the project's DataLoggerList.
 */
namespace WelriRa.Actions.MainWindowActions
{
    class DataFileLapToDrawChangeAction : MainWindowAction
    {
        /// <summary>
        /// The -1 defaults are overwritten by the constructor before any use.
        /// </summary>
        int loggerIndex = -1;
        int oldLapToDraw = -1;
        int newLapToDraw = -1;

        public DataFileLapToDrawChangeAction(IActionHandler actionHandler, int loggerIndex, int oldLapToDraw, int newLapToDraw)
            : base(actionHandler)
        {
            this.loggerIndex = loggerIndex;
            this.oldLapToDraw = oldLapToDraw;
            this.newLapToDraw = newLapToDraw;
        }

        public override void Do()
	    {
            // The logger index is looked up again on each run, so the list must not have been
            // reordered since this action was created.
            actionHandler.GetProject().DataLoggerList[loggerIndex].LapToDraw = newLapToDraw;

            //Update Dependents
            actionHandler.OnLapToDrawChanged(this.loggerIndex);
        }

        public override void Undo()
        {
            actionHandler.GetProject().DataLoggerList[loggerIndex].LapToDraw = oldLapToDraw;
            
            //Update Dependents
            actionHandler.OnLapToDrawChanged(this.loggerIndex);
        }

        public override string Tag
        {
            get { return "Changed which Lap to Draw"; }
        }
    }
}
