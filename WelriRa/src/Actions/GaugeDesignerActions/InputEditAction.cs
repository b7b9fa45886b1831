using System.Collections.Generic;

namespace WelriRa.Actions.GaugeDesignerActions
{
    /// <summary>
    /// Changes one gauge input's name, type and fastest-lap flag; the component slots and the
    /// project mapping that refer to the input by name follow a rename.
    /// </summary>
    class InputEditAction : GaugeDesignerAction
    {
        int inputIndex = -1;
        DataProfileManager.DataType oldType;
        string oldName;
        bool oldFromFastestLapSamePos;
        DataProfileManager.DataType newType;
        string newName;
        bool newFromFastestLapSamePos;

        public InputEditAction(IActionHandler actionHandler, int inputIndex,
            DataProfileManager.DataType oldType, string oldName, bool oldFromFastestLapSamePos,
            DataProfileManager.DataType newType, string newName, bool newFromFastestLapSamePos)
            : base(actionHandler)
        {
            this.inputIndex = inputIndex;
            this.oldType = oldType;
            this.oldName = oldName;
            this.oldFromFastestLapSamePos = oldFromFastestLapSamePos;
            this.newType = newType;
            this.newName = newName;
            this.newFromFastestLapSamePos = newFromFastestLapSamePos;
        }

        public override void Do()
        {
            SetInput(oldName, newType, newName, newFromFastestLapSamePos);
        }

        public override void Undo()
        {
            SetInput(newName, oldType, oldName, oldFromFastestLapSamePos);
        }

        private void SetInput(string fromName, DataProfileManager.DataType type, string name, bool fromFastestLapSamePos)
        {
            Gauge gauge = (Gauge)actionHandler.GetComponent(null);
            gauge.Inputs[inputIndex] = new Input(name, type, fromFastestLapSamePos);

            if (!fromName.Equals(name))
            {
                // The slots bound to the old name are cleared and recorded, then bound to the new
                // name at the same slot.
                IList<IList<int>> affectedComponentTreeIndicies = new List<IList<int>>();
                IList<int> inputIndicies = new List<int>();
                gauge.RemoveGaugeInputReferences(fromName, affectedComponentTreeIndicies, inputIndicies);
                for (int i = 0; i < affectedComponentTreeIndicies.Count; i++)
                {
                    actionHandler.GetComponent(affectedComponentTreeIndicies[i]).RestoreGaugeInput(name, inputIndicies[i]);
                }
            }

            Project project = actionHandler.GetProject();
            if (project != null)
            {
                // The mapping keeps its data file and column under the new name.
                GaugeSettings gaugeSettings = project.GaugeSettingsList[actionHandler.GetProjectGaugeIndex()];
                InputMapping mapping = gaugeSettings.InputMappings[fromName];
                gaugeSettings.InputMappings.Remove(fromName);
                gaugeSettings.InputMappings[name] = new InputMapping(name, mapping.DataFileIndex, mapping.DataColumn, fromFastestLapSamePos);
            }

            actionHandler.OnGaugeInputsChanged();
        }

        public override string Tag
        {
            get
            {
                return "Edited Gauge Input";
            }
        }
    }
}
