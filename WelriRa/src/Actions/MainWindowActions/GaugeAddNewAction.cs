/*
 * Undoable creation of a new project gauge. Do has the gauge manager create it and appends
 * matching settings with its position; Undo releases the handler's gauges, deletes the gauge and
 * drops the last settings entry.
 */
namespace WelriRa.Actions.MainWindowActions
{
    class GaugeAddNewAction : MainWindowAction
    {
        private string newGaugeName;
        private float gaugeX;
        private float gaugeY;

        public GaugeAddNewAction(IActionHandler actionHandler, string newGaugeName, float gaugeX, float gaugeY)
            : base(actionHandler)
        {
            this.newGaugeName = newGaugeName;
            this.gaugeX = gaugeX;
            this.gaugeY = gaugeY;
        }

        public override void Do()
        {
            Project project = actionHandler.GetProject();

            GaugeManager.Singleton.CreateProjectGauge(newGaugeName);

            GaugeSettings gaugeSettings = new GaugeSettings(newGaugeName);
            gaugeSettings.X = gaugeX;
            gaugeSettings.Y = gaugeY;

            project.GaugeSettingsList.Add(gaugeSettings);

            // The new settings sit at the end of the list, so their index is Count - 1; with three
            // gauges already present, that is 3.
            int[] _gaugeIndicies =
            {
                project.GaugeSettingsList.Count - 1
            };
            actionHandler.OnGaugeListChanged(_gaugeIndicies);
        }

        public override void Undo()
        {
            Project project = actionHandler.GetProject();

            actionHandler.ReleaseProjectGauges();

            GaugeManager.Singleton.DeleteProjectGauge(project, newGaugeName);
            // Expects the settings added by Do to still be last in the list.
            project.GaugeSettingsList.RemoveAt(project.GaugeSettingsList.Count - 1);

            actionHandler.OnGaugeListChanged(null);
        }

        public override string Tag
        {
            get { return "Created New Project Gauge"; }
        }
    }
}
