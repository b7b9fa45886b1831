/*
 * Undoable action that deletes one input from the gauge being designed, removes its references
 * from the gauge's components, and, if a project is loaded, drops the project's mapping for that
 * input. Do saves everything Undo needs: the input's name, type and flag, the tree indices of the
 * affected components with their former input indices, and the mapping's data file index and
 * column. Undo puts the input back at its original position, restores each component reference and
 * recreates the mapping. Both steps end by notifying the handler.
 */
using System;
using System.Collections.Generic;

using WelriRa.Property;

namespace WelriRa.Actions.GaugeDesignerActions
{
    class DeleteInputAction : GaugeDesignerAction
    {
        int inputIndex = -1;
        int projectInputDataFileIndex = -1;
        string inputName;
        DataProfileManager.DataType inputType;
        bool fromFastestLapSamePos;
        /// <summary>
        /// RemoveGaugeInputReferences fills this list and oldInputIndicies in step. Undo pairs
        /// entry i of this list with entry i of oldInputIndicies.
        /// </summary>
        IList<IList<int>> affectedComponentTreeIndicies;
        IList<int> oldInputIndicies;
        string projectInputDataColumn;

        public DeleteInputAction(IActionHandler actionHandler, int inputIndex)
            :base(actionHandler)
        {
            this.inputIndex = inputIndex;
        }

        public override void Do()
        {
            Gauge gauge = (Gauge)actionHandler.GetComponent(null);
            Input input = gauge.Inputs[inputIndex];
            inputName = input.Name;
            inputType = input.Type;
            fromFastestLapSamePos = input.FromFastestLapSamePos;

            // Delete the input and hold the information for restoration.
            gauge.Inputs.RemoveAt(inputIndex);
            affectedComponentTreeIndicies = new List<IList<int>>();
            oldInputIndicies = new List<int>();
            gauge.RemoveGaugeInputReferences(inputName, affectedComponentTreeIndicies, oldInputIndicies);

            // In order to validate the gauge as a part of the project, we need to have the InputMapping removed,
            // and then restored for the Undo.
            Project project = actionHandler.GetProject();
            if (project != null)
            {
                GaugeSettings gaugeSettings = project.GaugeSettingsList[actionHandler.GetProjectGaugeIndex()];
                // Looking the mapping up by name assumes the project has a mapping for every gauge
                // input whenever a project is present.
                InputMapping mapping = gaugeSettings.InputMappings[inputName];
                projectInputDataColumn = mapping.DataColumn;
                projectInputDataFileIndex = mapping.DataFileIndex;
                gaugeSettings.InputMappings.Remove(inputName);
            }

            actionHandler.OnGaugeInputsChanged();
        }

        public override void Undo()
        {
            Gauge gauge = (Gauge)actionHandler.GetComponent(null);

            // The input is reinserted before the component references are restored, which reverses
            // the order Do used.
            gauge.Inputs.Insert(inputIndex, new Input(inputName, inputType, fromFastestLapSamePos));
            for (int i = 0; i < affectedComponentTreeIndicies.Count; i++)
            {
                actionHandler.GetComponent(affectedComponentTreeIndicies[i]).RestoreGaugeInput(inputName, oldInputIndicies[i]);
            }

            Project project = actionHandler.GetProject();
            if (project != null)
            {
                GaugeSettings gaugeSettings = project.GaugeSettingsList[actionHandler.GetProjectGaugeIndex()];
                InputMapping mapping = new InputMapping(inputName, projectInputDataFileIndex, projectInputDataColumn, fromFastestLapSamePos);
                gaugeSettings.InputMappings[inputName] = mapping;
            }

            actionHandler.OnGaugeInputsChanged();
        }

        public override string Tag
        {
            get
            {
                return "Deleted Gauge Input";
            }
        }
    }
}
