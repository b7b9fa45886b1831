/*
 * Records a batch resize of gauge designer components as undoable property snapshots. The caller
 * adds one entry per component through AddComponentInfo, storing its tree index with the property
 * groups from before and after the resize. Do applies the after groups and Undo the before groups,
 * and both then report every touched component to the handler in a single call.
 */
using System.Collections.Generic;

using WelriRa.Property;

namespace WelriRa.Actions.GaugeDesignerActions
{
    class ComponentResizeAction : GaugeDesignerAction
    {
        /// <summary>
        /// These three lists are parallel: entry i of each belongs to the same component, which
        /// AddComponentInfo keeps true by appending to all three together.
        /// </summary>
        private IList<IList<int>> resizedComponents = new List<IList<int>>();
        private IList<IList<PropertyGroup>> preResizeProps = new List<IList<PropertyGroup>>();
        private IList<IList<PropertyGroup>> postResizeProps = new List<IList<PropertyGroup>>();

        public ComponentResizeAction(IActionHandler actionHandler)
            : base(actionHandler)
        {
        }

        public void AddComponentInfo(IList<int> treeIndex, IList<PropertyGroup> preResizeProps, IList<PropertyGroup> postResizeProps)
        {
            resizedComponents.Add(treeIndex);
            this.preResizeProps.Add(preResizeProps);
            this.postResizeProps.Add(postResizeProps);
        }

        public override void Do()
        {
            // Iterate resized components, applying post resize props
            Component[] changedComponents = new Component[resizedComponents.Count];
            int idx = 0;
            foreach (IList<int> componentIndex in resizedComponents)
            {
                // Components are looked up by tree index on each run, so the tree must have the
                // same shape it had when the indices were recorded.
                Component component = actionHandler.GetComponent(componentIndex);
                changedComponents[idx] = component;
                foreach (PropertyGroup group in postResizeProps[idx])
                {
                    group.ApplyTo(component);
                }
                ++idx;
            }

            // Signal changes to dependents
            actionHandler.OnComponentsChanged(changedComponents);
        }

        public override void Undo()
        {
            // Iterate resized components, applying pre resize props
            Component[] changedComponents = new Component[resizedComponents.Count];
            int idx = 0;
            foreach (IList<int> componentIndex in resizedComponents)
            {
                Component component = actionHandler.GetComponent(componentIndex);
                changedComponents[idx] = component;
                foreach (PropertyGroup group in preResizeProps[idx])
                {
                    group.ApplyTo(component);
                }
                ++idx;
            }

            // Signal changes to dependents
            actionHandler.OnComponentsChanged(changedComponents);
        }

        public override string Tag
        {
            get
            {
                // Exactly one component gives the singular label; zero or several give the plural.
                return resizedComponents.Count == 1 ? "Resized Component" : "Resized Components";
            }
        }
    }
}
