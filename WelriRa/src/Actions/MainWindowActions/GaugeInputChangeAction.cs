/*
 * Undoable change of one gauge's input mappings. For each mapping in the new or old list, Do or
 * Undo finds the gauge's live mapping with the same GaugeInput. It copies the data file index,
 * data column and fastest-lap flag into it, then tells the handler the mappings changed.
 */
using System.Collections.Generic;

namespace WelriRa.Actions.MainWindowActions
{
    class GaugeInputChangeAction : MainWindowAction
    {
        private List<InputMapping> oldMappings;
        private List<InputMapping> newMappings;

        private int gaugeIndex = -1;

        public GaugeInputChangeAction(IActionHandler actionHandler, int gaugeIndex, List<InputMapping> oldMappings, List<InputMapping> newMappings)
            : base(actionHandler)
        {
            this.gaugeIndex = gaugeIndex;
            this.oldMappings = oldMappings;
            this.newMappings = newMappings;
        }

        public override void Do()
        {
            Project project = actionHandler.GetProject();
            GaugeSettings gaugeSettings = project.GaugeSettingsList[gaugeIndex];

            int i = 0;
            foreach (InputMapping newMapping in newMappings)
            {
                // The live mapping objects are edited in place rather than replaced. The lookup
                // expects the gauge settings to hold every GaugeInput in the list.
                InputMapping oldMapping = gaugeSettings.InputMappings[newMapping.GaugeInput];

                oldMapping.DataFileIndex = newMapping.DataFileIndex;
                oldMapping.DataColumn = newMapping.DataColumn;
                oldMapping.FromFastestLapSamePos = newMapping.FromFastestLapSamePos;
                i++;
            }

            actionHandler.OnGaugeInputMappingsChanged();
        }

        public override void Undo()
        {
            Project project = actionHandler.GetProject();
            GaugeSettings gaugeSettings = project.GaugeSettingsList[gaugeIndex];

            int i = 0;
            foreach (InputMapping oldMapping in oldMappings)
            {
                // Undo touches only the inputs in the old list; an input present only in the new
                // list keeps the values Do gave it.
                InputMapping newMapping = gaugeSettings.InputMappings[oldMapping.GaugeInput];

                newMapping.DataFileIndex = oldMapping.DataFileIndex;
                newMapping.DataColumn = oldMapping.DataColumn;
                newMapping.FromFastestLapSamePos = oldMapping.FromFastestLapSamePos;
                i++;
            }

            actionHandler.OnGaugeInputMappingsChanged();
        }

        public override string Tag
        {
            get
            {
                return "Changed Gauge Input Mappings";
            }
        }
    }
}
