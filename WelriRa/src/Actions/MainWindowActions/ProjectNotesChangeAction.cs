/*
 * Keeps the notes text from before and after an edit. Do and Undo each write one of the two texts
 * to the project, then call OnProjectAttributesChanged.
 */
namespace WelriRa.Actions.MainWindowActions
{
    /// <summary>
    /// Undo step for an edit of the project notes.
    /// </summary>
    class ProjectNotesChangeAction : MainWindowAction
    {
        private string oldNotes;
        private string newNotes;

        public ProjectNotesChangeAction(IActionHandler actionHandler, string oldNotes, string newNotes)
            : base(actionHandler)
        {
            this.oldNotes = oldNotes;
            this.newNotes = newNotes;
        }

        public override void Do()
        {
            // The new text is assigned whole and is not compared with the old, so a step whose two
            // texts are equal still raises the notification.
            actionHandler.GetProject().Notes = newNotes;
            actionHandler.OnProjectAttributesChanged();
        }

        public override void Undo()
        {
            actionHandler.GetProject().Notes = oldNotes;
            actionHandler.OnProjectAttributesChanged();
        }

        public override string Tag
        {
            get { return "Changed Project Notes"; }
        }
    }
}
