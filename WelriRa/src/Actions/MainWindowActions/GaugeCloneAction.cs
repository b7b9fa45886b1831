using System.Collections.Generic;

namespace WelriRa.Actions.MainWindowActions
{
    /// <summary>
    /// Copies a project gauge under a new name at (gaugeX, gaugeY), with the same input mappings
    /// as the original; the clone's settings go at the end of the gauge list.
    /// </summary>
    class GaugeCloneAction : MainWindowAction
    {
        private string gaugeName;
        private string cloneGaugeName;
        private float gaugeX;
        private float gaugeY;

        private IList<InputMapping> gaugeInputMappings = new List<InputMapping>();

        public GaugeCloneAction(IActionHandler actionHandler, string gaugeName, float gaugeX, float gaugeY, IList<Input> gaugeInputs, string cloneGaugeName)
            : base(actionHandler)
        {
            this.gaugeName = gaugeName;
            this.gaugeX = gaugeX;
            this.gaugeY = gaugeY;
            this.cloneGaugeName = cloneGaugeName;

            // The configured inputs carry the original's mappings.
            foreach (Input input in gaugeInputs)
                gaugeInputMappings.Add(new InputMapping(input.Name, input.DataFileIndex, input.DataColumnName, input.FromFastestLapSamePos));
        }

        public override void Do()
        {
            Project project = actionHandler.GetProject();

            GaugeManager.Singleton.CloneProjectGauge(gaugeName, cloneGaugeName);

            GaugeSettings gaugeSettings = new GaugeSettings(cloneGaugeName);
            gaugeSettings.X = gaugeX;
            gaugeSettings.Y = gaugeY;

            // Fresh mapping objects on every Do, so a redone clone shares none with settings
            // removed by an earlier Undo.
            foreach (InputMapping gaugeInputMapping in this.gaugeInputMappings)
                gaugeSettings.InputMappings.Add(gaugeInputMapping.GaugeInput, new InputMapping(gaugeInputMapping));

            project.GaugeSettingsList.Add(gaugeSettings);

            actionHandler.OnGaugeListChanged(new int[] { project.GaugeSettingsList.Count - 1 });
        }

        /// <summary>
        /// Assumes the clone is still the last entry, so later actions must be undone first.
        /// </summary>
        public override void Undo()
        {
            Project project = actionHandler.GetProject();

            actionHandler.ReleaseProjectGauges();

            GaugeManager.Singleton.DeleteProjectGauge(project, cloneGaugeName);
            project.GaugeSettingsList.RemoveAt(project.GaugeSettingsList.Count - 1);

            actionHandler.OnGaugeListChanged(null);
        }

        public override string Tag
        {
            get { return "Cloned Project Gauge"; }
        }
    }
}
