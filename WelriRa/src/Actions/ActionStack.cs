using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;

namespace WelriRa.Actions {
    /// <summary>
    /// Undo/redo history. actionIndex is the last applied action, or -1 when none is applied.
    /// Entries after it are undone and can be redone until a new action is added.
    /// </summary>
    public class ActionStack {
        private const double ENABLED_OPACITY = 1.0;
        private const double DISABLED_OPACITY = 0.25;

        private ObservableCollection<Action> actionStack = new ObservableCollection<Action>();
        private int actionIndex = -1;
        /// <summary>
        /// -1 means the save point had nothing applied; -2 means the save point can no longer be
        /// reached by undo or redo.
        /// </summary>
        private int lastSaveActionIndex = -1;

        public void AddAction(Action action)
        {
            if (actionIndex != actionStack.Count - 1)
            {
                // We're adding a new action to the stack after undoing one or more actions.
                // Any actions currently in the action stack after the action index must be removed.
                // Also, we can no longer undo the current action to reach the last save point (if there was one)...

                if (lastSaveActionIndex > actionIndex)
                {
                    // We had previously saved at an action index that we will now remove
                    lastSaveActionIndex = -2;
                }
               
                // Entries are removed from the end so the remaining indices stay valid.
                for (int i = actionStack.Count - 1; i > actionIndex; i--)
                    actionStack.RemoveAt(i);
            }

            // Aggregate the last action with action if supported
            bool aggregated = false;
            // Merging needs the same concrete type, with neither action blocked. When merged, the
            // new action is not stored, and undoing the merged entry reverts both edits at once.
            if (action.SupportsAggregation && actionStack.Count > 0 && actionStack[actionStack.Count - 1].GetType() == action.GetType()
                && action.AggregationBlocked == false && actionStack[actionStack.Count - 1].AggregationBlocked == false)
                aggregated = actionStack[actionStack.Count - 1].AggregateWith(action);

            if (!aggregated)
                actionStack.Add(action);

            actionIndex = actionStack.Count - 1;
        }

        public bool Undo()
        {
            if (actionIndex == -1) return false;

            Action action = actionStack[actionIndex];
            action.Undo();
            // Undone actions stay in the stack, dimmed, so they can be redone.
            action.Opacity = DISABLED_OPACITY;

            --actionIndex;

            return true;
        }

        public bool Redo()
        {
            // There is nothing to redo when actionIndex is at the last entry.
            if (actionIndex >= actionStack.Count - 1) return false;

            Action action = actionStack[actionIndex + 1];
            action.Do();
            action.Opacity = ENABLED_OPACITY;

            ++actionIndex;
            return true;
        }

        /// <summary>
        /// Records the current action index as the save point
        /// </summary>
        public void Saved()
        {
            lastSaveActionIndex = actionIndex;
        }

        public void Clear()
        {
            actionIndex = -1;
            lastSaveActionIndex = -1;
            actionStack.Clear();
        }

        public void CanNotUndoToSavePoint() { lastSaveActionIndex = -2; }

        public int ActionIndex { 
            get { return this.actionIndex; } 
            set {
                // The field changes before the loop, so during the Do and Undo calls ActionIndex
                // already reports the target. Going from 5 to 2 undoes 5, 4 and 3; going from 2 to
                // 5 redoes 3, 4 and 5; an equal value does nothing.
                int oldIndex = this.actionIndex;
                this.actionIndex = value;
               
                if (this.actionIndex < oldIndex)
                    // We're undoing actions. We must undo to 1 index lower than the current actionIndex (so we don't undo the action
                    // at actionIndex against)
                    for (int i = oldIndex; i > this.actionIndex; i--)
                    {
                        Action action = actionStack[i];
                        action.Undo();
                        action.Opacity = DISABLED_OPACITY;
                    }
                else
                    // We're redoing actions. We must redo to actionIndex (inclusive)
                    for (int i = oldIndex + 1; i <= this.actionIndex; i++)
                    {
                        Action action = actionStack[i];
                        action.Do();
                        action.Opacity = ENABLED_OPACITY;
                    }
            }
        }

        public int LastSaveActionIndex { get { return this.lastSaveActionIndex; } set { lastSaveActionIndex =  value;} }
        public Action LastAction { get { return (this.actionIndex >= 0) ? this.actionStack[this.actionIndex] : null; } }
        public Action NextAction { get { return (this.actionIndex + 1 < this.actionStack.Count) ? this.actionStack[this.actionIndex + 1] : null; } }
        public bool CanUndo { get { return (this.actionIndex != -1); } }
        public bool CanRedo { get { return (this.actionIndex != this.actionStack.Count - 1); } }
        public ObservableCollection<Action> Stack { get { return this.actionStack; } }
    }
}
