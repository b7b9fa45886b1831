/*
 * Undoable change of the project's overscan settings. It holds an old and a new set of safe-area
 * use, safe-area display and overscan percentage. Do writes the new set and Undo the old set onto
 * the project, each followed by OnOverscanSettingsChanged. Successive changes merge into one undo
 * step.
 */
using System;

namespace WelriRa.Actions.MainWindowActions
{
    class OverscanSettingsChangeAction : MainWindowAction
    {
        private bool oldUseSafeArea;
        private bool oldShowSafeArea;
        private int oldOverscanPercentage;

        private bool newUseSafeArea;
        private bool newShowSafeArea;
        private int newOverscanPercentage;

        public OverscanSettingsChangeAction(IActionHandler actionHandler,
            bool oldUseSafeArea, bool oldShowSafeArea, int oldOverscanPercentage,
            bool newUseSafeArea, bool newShowSafeArea, int newOverscanPercentage)
            : base(actionHandler)
        {
            this.oldUseSafeArea = oldUseSafeArea;
            this.oldShowSafeArea = oldShowSafeArea;
            this.oldOverscanPercentage = oldOverscanPercentage;

            this.newUseSafeArea = newUseSafeArea;
            this.newShowSafeArea = newShowSafeArea;
            this.newOverscanPercentage = newOverscanPercentage;
        }

        public override void Do()
        {
            Project project = actionHandler.GetProject();

            // All three values are written before the handler is notified, so it sees them
            // together.
            project.UseSafeArea = newUseSafeArea;
            project.ShowSafeArea = newShowSafeArea;
            project.OverscanPercentage = newOverscanPercentage;

            actionHandler.OnOverscanSettingsChanged();
        }

        public override void Undo()
        {
            Project project = actionHandler.GetProject();

            // Undo writes back all three old values, including any the change left as they were.
            project.UseSafeArea = oldUseSafeArea;
            project.ShowSafeArea = oldShowSafeArea;
            project.OverscanPercentage = oldOverscanPercentage;

            actionHandler.OnOverscanSettingsChanged();
        }

        /// <summary>
        /// Keeps the old settings and takes over the new settings of the given action
        /// </summary>
        /// <param name="action"></param>
        public override bool AggregateWith(Action action)
        {
            // The merge always succeeds and checks nothing about the other action. A series of
            // changes collapses so that Undo restores the values from before the first change and
            // Do applies the last.
            OverscanSettingsChangeAction osAction = (OverscanSettingsChangeAction)action;

            this.newUseSafeArea = osAction.newUseSafeArea;
            this.newShowSafeArea = osAction.newShowSafeArea;
            this.newOverscanPercentage = osAction.newOverscanPercentage;

            return true;
        }

        public override string Tag
        {
            get
            {
                return "Changed Overscan Settings";
            }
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
