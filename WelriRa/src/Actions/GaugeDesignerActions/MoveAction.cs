/*
 * Records a move of one or more gauge designer components as a single undoable step. Tree indices
 * are added with AddMovedComponent after construction. Do and Undo look up each index again
 * through the action handler, shift X and Y by the offset or its negation, and report all moved
 * components in one OnComponentsChanged call. Consecutive moves of the same set can be folded into
 * one step through AggregateWith.
 */
using System.Collections.Generic;

namespace WelriRa.Actions.GaugeDesignerActions
{
    /// <summary>
    /// Shifts a set of components, given by tree index, by one shared offset.
    /// </summary>
    class MoveAction : GaugeDesignerAction
    {
        private float deltaX;
        private float deltaY;

        /// <summary>
        /// The list holds the caller's index lists themselves, in the order added; Move walks this
        /// order and AggregateWith compares it.
        /// </summary>
        IList<IList<int>> movedComponents = new List<IList<int>>();

        public MoveAction(IActionHandler actionHandler, float deltaX, float deltaY)
            : base(actionHandler)
        {
            this.deltaX = deltaX;
            this.deltaY = deltaY;
        }

        public void AddMovedComponent(IList<int> treeIndex)
        {
            movedComponents.Add(treeIndex);
        }

        public override void Do()
        {
            Move(this.deltaX, this.deltaY);
        }

        public override void Undo()
        {
            Move(-this.deltaX, -this.deltaY);
        }

        /// <summary>
        /// Components are fetched by tree index on each call, so no component reference is held
        /// between Do and Undo. Undo passes the negated deltas: Do with (5,1) takes a component
        /// from (10,10) to (15,11), and Undo brings it back to (10,10).
        /// </summary>
        private void Move(float dx, float dy)
        {
            Component[] changedComponents = new Component[movedComponents.Count];
            int i = 0;
            foreach (IList<int> treeIndex in movedComponents)
            {
                Component component = actionHandler.GetComponent(treeIndex);
                component.X += dx;
                component.Y += dy;
                changedComponents[i++] = component;
            }

            actionHandler.OnComponentsChanged(changedComponents);
        }

        public override bool AggregateWith(Action action)
        {
            // Merges only when the same components were moved in the same order; the deltas then
            // add, so moves of (3,0) and (2,1) become one move of (5,1).
            MoveAction moveAction = (MoveAction)action;

            if (movedComponents.Count != moveAction.movedComponents.Count)
                return false;
            for (int i = 0; i < movedComponents.Count; i++)
            {
                IList<int> treeIndex = movedComponents[i];
                IList<int> otherTreeIndex = moveAction.movedComponents[i];
                if (treeIndex.Count != otherTreeIndex.Count)
                    return false;
                for (int j = 0; j < treeIndex.Count; j++)
                {
                    if (treeIndex[j] != otherTreeIndex[j])
                        return false;
                }
            }
            // Only the stored deltas change here; the merge itself moves no component.
            this.deltaX += moveAction.deltaX;
            this.deltaY += moveAction.deltaY;

            return true;
        }

        public override string Tag
        {
            get
            {
                // Exactly one component gives the singular tag; zero or several give the plural.
                if (movedComponents.Count == 1)
                    return "Moved Component";
                else
                    return "Moved Components";
            }
        }

        public override bool SupportsAggregation
        {
            get
            {
                return true;
            }
        }
    }
}
