/*
 * Undoable action that moves a component one step in the gauge's component tree: up or down among
 * its siblings, in, or out. Do calls the matching move on the component. If the component moved,
 * Do reports the change and records the component's new tree index. Undo finds the component at
 * that recorded index, performs the opposite move, reapplies the saved property groups and reports
 * the change. Callers can read ActuallyMoved to learn whether Do changed anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using WelriRa.Property;

namespace WelriRa.Actions.GaugeDesignerActions
{
    public class TreeMoveAction : GaugeDesignerAction
    {
        public enum MoveDirection
        {
            MoveUp,
            MoveDown,
            MoveIn,
            MoveOut
        }

        IList<int> treeIndex;
        IList<PropertyGroup> preProps;
        /// <summary>
        /// This stays null until a Do succeeds and is set only the first time, so a repeated Do
        /// keeps the index from the first move. Undo returns without doing anything while it is
        /// null.
        /// </summary>
        IList<int> postMoveTreeIndex;
        MoveDirection direction;

        public TreeMoveAction(IActionHandler actionHandler, IList<int> treeIndex, IList<PropertyGroup> preProps, MoveDirection direction)
            :base(actionHandler)
        {
            this.treeIndex = treeIndex;
            this.preProps = preProps;
            this.direction = direction;
        }

        public override void Do()
        {
            Component component = actionHandler.GetComponent(treeIndex);
            bool moved = false;

            switch(direction)
            {
                case MoveDirection.MoveUp:
                    moved = component.MoveUp();
                    break;
                case MoveDirection.MoveDown:
                    moved = component.MoveDown();
                    break;
                case MoveDirection.MoveIn:
                    moved = component.MoveIn();
                    break;
                case MoveDirection.MoveOut:
                    moved = component.MoveOut();
                    break;
            }

            if (moved)
            {
                actionHandler.OnComponentTreeChanged(new Component[] { component});

                if (postMoveTreeIndex == null)
                    postMoveTreeIndex = component.TreeIndex;
            }
        }

        public override void Undo()
        {
            if (postMoveTreeIndex == null)
                return;

            Component component = actionHandler.GetComponent(postMoveTreeIndex);

            switch(direction)
            {
                case MoveDirection.MoveUp:
                    component.MoveDown();
                    break;
                case MoveDirection.MoveDown:
                    component.MoveUp();
                    break;
                case MoveDirection.MoveIn:
                    component.MoveOut();
                    break;
                case MoveDirection.MoveOut:
                    component.MoveIn();

                    // Move out can make the new child appear before the gauge, so we need to move it down to the original
                    // index in order to keep the Do/Undo actions from changing the component order
                    component.Parent.Children.Remove(component);
                    // The last entry of the original tree index is the component's position among
                    // its siblings before Do. For example, an original index of [0, 3] puts the
                    // component back at position 3.
                    component.Parent.Children.Insert(treeIndex[treeIndex.Count - 1], component);
                    break;
            }

            // Restores the property values captured before the move, now that the component is
            // back in its original place.
            foreach (PropertyGroup group in preProps)
                group.ApplyTo(component);

            actionHandler.OnComponentTreeChanged(new Component[] { component });
        }

        public bool ActuallyMoved
        {
            get { return postMoveTreeIndex != null; }
        }

        public override string Tag
        {
            get
            {
                switch (direction)
                {
                    case MoveDirection.MoveUp:
                        return "Moved Component Up";
                    case MoveDirection.MoveDown:
                        return "Moved Component Down";
                    case MoveDirection.MoveIn:
                        return "Moved Component In";
                    case MoveDirection.MoveOut:
                        return "Moved Component Out";
                    default:
                        throw new Exception("Invalid MoveDirection!");
                }
            }
        }
    }
}
