/*
 * Undoable change of a gauge's place in the project's gauge order. The gauge and its settings are
 * moved together, by moveCount places, in their two parallel lists. The handler is then told the
 * gauge's new index.
 */
namespace WelriRa.Actions.MainWindowActions
{
    class GaugeDepthChangeAction : MainWindowAction
    {
        private int gaugeIndex = -1;
        private int moveCount = 1;

        public GaugeDepthChangeAction(IActionHandler actionHandler, int gaugeIndex, int moveCount)
            : base(actionHandler)
        {
            this.gaugeIndex = gaugeIndex;
            this.moveCount = moveCount;
        }

        public override void Do()
        {
            Project project = actionHandler.GetProject();

            Gauge gauge = project.Gauges[gaugeIndex];
            GaugeSettings gaugeSettings = project.GaugeSettingsList[gaugeIndex];

            // Both lists are changed in the same way, so entry i of Gauges keeps matching entry i
            // of GaugeSettingsList.
            project.Gauges.RemoveAt(gaugeIndex);
            project.GaugeSettingsList.RemoveAt(gaugeIndex);

            // The new index counts in the list after the removal. With five gauges, index 2 and
            // moveCount 1, the gauge leaves position 2 and goes in at 3, one place later than
            // before.
            int newGaugeIndex = gaugeIndex + moveCount;

            project.Gauges.Insert(newGaugeIndex, gauge);
            project.GaugeSettingsList.Insert(newGaugeIndex, gaugeSettings);

            int[] gaugeIndicies = { newGaugeIndex };

            actionHandler.OnGaugeListChanged(gaugeIndicies);
        }

        public override void Undo()
        {
            Project project = actionHandler.GetProject();

            // Undo finds the gauge where Do put it and reinserts it at its original index.
            int oldIndex = gaugeIndex + moveCount;

            Gauge gauge = project.Gauges[oldIndex];
            GaugeSettings gaugeSettings = project.GaugeSettingsList[oldIndex];

            project.Gauges.RemoveAt(oldIndex);
            project.GaugeSettingsList.RemoveAt(oldIndex);

            project.Gauges.Insert(gaugeIndex, gauge);
            project.GaugeSettingsList.Insert(gaugeIndex, gaugeSettings);

            int[] gaugeIndicies = { gaugeIndex };

            actionHandler.OnGaugeListChanged(gaugeIndicies);
        }

        public override string Tag
        {
            get
            {
                // A moveCount of zero also counts as forward.
                if (moveCount >= 0)
                    return "Moved Gauge Forward";
                else
                    return "Moved Gauge Backward";
            }
        }
    }
}
