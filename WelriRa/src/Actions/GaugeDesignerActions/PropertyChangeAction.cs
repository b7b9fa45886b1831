/*
 * Undoable action that changes a component's properties by applying saved property groups. Do
 * applies the groups from after the change and Undo applies the groups from before it, each time
 * to the component found by its tree index. Each step then reports that one component as changed.
 */
using System.Collections.Generic;

using WelriRa.Property;

namespace WelriRa.Actions.GaugeDesignerActions
{
    public class PropertyChangeAction : GaugeDesignerAction
    {
        /// <summary>
        /// The component is looked up by this path on every Do and Undo, so the path must still
        /// address the same component each time.
        /// </summary>
        IList<int> treeIndex;
        IList<PropertyGroup> preProps, postProps;

        public PropertyChangeAction(IActionHandler actionHandler, IList<int> treeIndex, IList<PropertyGroup> preProps, IList<PropertyGroup> postProps)
            :base(actionHandler)
        {
            this.treeIndex = treeIndex;
            this.preProps = preProps;
            this.postProps = postProps;
        }

        public override void Do()
        {
            Component component = actionHandler.GetComponent(treeIndex);

            foreach(PropertyGroup group in postProps)
                group.ApplyTo(component);

            actionHandler.OnComponentsChanged(new Component[] { component});
        }

        public override void Undo()
        {
            Component component = actionHandler.GetComponent(treeIndex);

            foreach (PropertyGroup group in preProps)
                group.ApplyTo(component);

            actionHandler.OnComponentsChanged(new Component[] { component });
        }

        public override string Tag
        {
            get { return "Modified Component Properties"; }
        }
    }
}
