namespace WelriRa.Actions.MainWindowActions
{
    /// <summary>
    /// Replaces the start or end title with a copy of the stored data, disposing of the title it
    /// replaces.
    /// </summary>
    class TitleEditAction : MainWindowAction
    {
        private TitleData oldTitleData;
        private TitleData newTitleData;

        private bool isStartTitle = true;

        public TitleEditAction(IActionHandler actionHandler, bool isStartTitle, TitleData oldTitleData, TitleData newTitleData)
            : base(actionHandler)
        {
            this.isStartTitle = isStartTitle;

            //create a full new copy of both titles
            this.oldTitleData = new TitleData(oldTitleData);
            this.newTitleData = new TitleData(newTitleData);
        }

        public override void Do()
        {
            Project project = actionHandler.GetProject();

            if (isStartTitle)
            {
                //create a new copy because editing occurs in the main window and we dont want to overwrite any old data
                project.StartTitle.Dispose();
                project.StartTitle = new TitleData(newTitleData);
            }
            else
            {
                //create a new copy because editing occurs in the main window and we dont want to overwrite any old data
                project.EndTitle.Dispose();
                project.EndTitle = new TitleData(newTitleData);
            }

            actionHandler.OnTitleChanged();
        }

        public override void Undo()
        {
            Project project = actionHandler.GetProject();

            if (isStartTitle)
            {
                //create a new copy because editing occurs in the main window and we dont want to overwrite any old data
                project.StartTitle.Dispose();
                project.StartTitle = new TitleData(oldTitleData);
            }
            else
            {
                //create a new copy because editing occurs in the main window and we dont want to overwrite any old data
                project.EndTitle.Dispose();
                project.EndTitle = new TitleData(oldTitleData);
            }

            actionHandler.OnTitleChanged();
        }

        public override string Tag
        {
            get
            {
                if (isStartTitle)
                    return "Editted Start Title";
                else
                    return "Editted End Credits";
            }
        }
    }
}
