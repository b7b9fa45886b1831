/*
 * Undoable rename of a project gauge: the gauge manager renames it and the settings at the given
 * index take the new name, and Undo does the same with the names swapped.
 */
namespace WelriRa.Actions.MainWindowActions
{
    class GaugeRenameAction : MainWindowAction
    {
        private string oldName;
        private string newName;
        private int gaugeIndex = -1;

        public GaugeRenameAction(IActionHandler actionHandler, int gaugeIndex, string oldName, string newName)
            : base(actionHandler)
        {
            this.gaugeIndex = gaugeIndex;
            this.oldName = oldName;
            this.newName = newName;
        }

        public override void Do()
        {
            Project project = actionHandler.GetProject();

            actionHandler.ReleaseProjectGauges();
            GaugeManager.Singleton.RenameProjectGauge(oldName, newName);

            // The settings entry is found by index, so the list order must match the one the
            // action was created against.
            project.GaugeSettingsList[gaugeIndex].GaugeName = newName;

            // Only the renamed gauge's index is reported to the handler.
            int[] _gaugeIndicies = { gaugeIndex };
            actionHandler.OnGaugeListChanged(_gaugeIndicies);
        }

        public override void Undo()
        {
            Project project = actionHandler.GetProject();

            actionHandler.ReleaseProjectGauges();
            GaugeManager.Singleton.RenameProjectGauge(newName, oldName);

            project.GaugeSettingsList[gaugeIndex].GaugeName = oldName;

            int[] _gaugeIndicies = { gaugeIndex };
            actionHandler.OnGaugeListChanged(_gaugeIndicies);
        }

        public override string Tag
        {
            get { return "Renamed Project Gauge"; }
        }
    }
}
