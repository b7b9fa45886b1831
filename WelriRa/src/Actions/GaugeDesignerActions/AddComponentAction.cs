/*
 * Two undoable gauge designer edits: one adds a child component to the gauge tree, the other adds
 * a named input to the gauge and seeds its data mapping in the open project. Both find their
 * targets through the action handler on each run rather than holding object references. Each Undo
 * removes the last entry of the list its Do appended to, so it expects that entry still to be
 * last.
 */
using System.Collections.Generic;

namespace WelriRa.Actions.GaugeDesignerActions
{
    public class AddComponentAction : GaugeDesignerAction
    {
        IList<int> parentTreeIndex;
        /// <summary>
        /// Used only as a template: Do builds a fresh instance from it each time, so a redo never
        /// reinserts an object that Undo disposed.
        /// </summary>
        Component addedComponent;

        public AddComponentAction(IActionHandler actionHandler, IList<int> parentTreeIndex, Component addedComponent)
            : base(actionHandler)
        {
            this.parentTreeIndex = parentTreeIndex;
            this.addedComponent = addedComponent;
        }

        public override void Do()
        {
            Component parent = actionHandler.GetComponent(parentTreeIndex);

            Component newComponent = addedComponent.CreateInstance();
            newComponent.Parent = parent;
            newComponent.SetDefaults();

            parent.Children.Add(newComponent);
            
            Component[] changedComponent = { newComponent };
            actionHandler.OnComponentTreeChanged(changedComponent);
        }

        public override void Undo()
        {
            Component parent = actionHandler.GetComponent(parentTreeIndex);

            // Expects the child added by Do to still be the parent's last child; whatever sits
            // last is what gets removed and disposed.
            int index = parent.Children.Count - 1;
            Component removed = parent.Children[index];
            parent.Children.RemoveAt(index);
            removed.Dispose();

            Component[] changedComponent = { parent };
            actionHandler.OnComponentTreeChanged(changedComponent);
        }

        public override string Tag
        {
            get { return "Added Component"; }
        }
    }

    class AddInputAction : GaugeDesignerAction
    {
        private string newInputName;
        private DataProfileManager.DataType newInputType;
        private bool fromFastestLapSamePos;

        public AddInputAction(IActionHandler actionHandler, string newInputName, DataProfileManager.DataType newInputType, bool fromFastestLapSamePos)
            : base(actionHandler)
        {
            this.newInputName = newInputName;
            this.newInputType = newInputType;
            this.fromFastestLapSamePos = fromFastestLapSamePos;
        }

        public override void Do()
        {
            // A null tree index selects the gauge itself, which is why the result can be cast to
            // Gauge.
            Gauge gauge = (Gauge)actionHandler.GetComponent(null);
            Input newInput = new Input(newInputName, newInputType, fromFastestLapSamePos);
            gauge.Inputs.Add(newInput);

            // Setup an initial input mapping
            Project p = actionHandler.GetProject();
            if (p != null)
            {
                GaugeSettings gs = p.GaugeSettingsList[actionHandler.GetProjectGaugeIndex()];
                InputMapping initialMapping = new InputMapping();
                initialMapping.GaugeInput = newInputName;
                initialMapping.FromFastestLapSamePos = fromFastestLapSamePos;
                // idx starts at -1 because it is incremented at the top of the loop, so it matches
                // each profile's position in DataLoggerList, and the first profile with a column
                // mapped for the input's type wins. Example: if profile 0 returns -1 and profile 1
                // returns column 4, DataFileIndex becomes 1 and DataColumn the name of column 4.
                int idx = -1;
                foreach (DataProfile dataProfile in p.DataLoggerList)
                {
                    idx++;
                    int colIndex = dataProfile.GetMappedColumnIndex(newInputType, true);
                    if (colIndex != -1)
                    {
                        initialMapping.DataFileIndex = idx;
                        initialMapping.DataColumn = dataProfile.DataColumns[colIndex].Name;
                        break;
                    }
                }
                // Indexer assignment replaces any mapping already stored under the same input
                // name.
                gs.InputMappings[newInputName] = initialMapping;
            }

            actionHandler.OnGaugeInputsChanged();
        }

        public override void Undo()
        {
            Gauge gauge = (Gauge)actionHandler.GetComponent(null);
            gauge.Inputs.RemoveAt(gauge.Inputs.Count - 1);

            Project p = actionHandler.GetProject();
            if (p != null)
            {
                p.GaugeSettingsList[actionHandler.GetProjectGaugeIndex()].InputMappings.Remove(newInputName);
            }

            actionHandler.OnGaugeInputsChanged();
        }

        public override string Tag
        {
            get { return "Added Gauge Input"; }
        }
    }
}
