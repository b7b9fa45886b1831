/*
 * Duplicates a component, subtree included, as a new last sibling in the gauge designer tree, and
 * removes and disposes that copy on undo. Do records the copy's tree index, which Undo uses to
 * find it again, so Undo must follow a Do.
 */
using System.Collections.Generic;

namespace WelriRa.Actions.GaugeDesignerActions
{
    public class CloneComponentAction : GaugeDesignerAction
    {
        IList<int> treeIndex;
        IList<int> cloneTreeIndex;

        public CloneComponentAction(IActionHandler actionHandler, IList<int> treeIndex)
            : base(actionHandler)
        {
            this.treeIndex = treeIndex;
        }

        public override void Do()
        {
            Component component = actionHandler.GetComponent(treeIndex);
            Component clone = (Component)component.Clone();
            clone.Parent = component.Parent;

            // The copy and all of its descendants start unselected.
            ClearSelectedFlags(clone);

            component.Parent.Children.Add(clone);

            // Read after the Add, since the tree index comes from the clone's position under its
            // parent.
            cloneTreeIndex = clone.TreeIndex;

            Component[] changed = { clone };
            actionHandler.OnComponentTreeChanged(changed);
        }

        public override void Undo()
        {
            Component cloned = actionHandler.GetComponent(cloneTreeIndex);
            cloned.Parent.Children.Remove(cloned);
            DeleteComponent(cloned);

            Component origComponent = actionHandler.GetComponent(treeIndex);

            // The original is reported as changed because the clone no longer exists.
            Component[] changed = { origComponent };
            actionHandler.OnComponentTreeChanged(changed);
        }

        private void ClearSelectedFlags(Component component)
        {
            component.Selected = false;
            foreach (Component child in component.Children)
            {
                ClearSelectedFlags(child);
            }
        }

        /// <summary>
        /// Disposes children before their parent, depth first.
        /// </summary>
        private void DeleteComponent(Component component)
        {
            foreach (Component child in component.Children)
            {
                DeleteComponent(child);
            }

            component.Dispose();
        }

        public override string Tag
        {
            get { return "Cloned Component"; }
        }
    }
}
