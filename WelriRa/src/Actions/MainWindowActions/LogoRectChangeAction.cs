/*
 * Undoable move or resize of the project's logo rectangle: Do writes the new rectangle and Undo
 * writes the old one, each followed by a logo-settings notification. Consecutive actions of the
 * same mode merge, so several moves in a row undo in one step back to the first old value.
 */
using System;
using System.Linq;
using System.Drawing;

namespace WelriRa.Actions.MainWindowActions {
    class LogoRectChangeAction : MainWindowAction {
        public enum ActionMode { Move, Resize }

        private RectangleF oldValue, newValue;
        private ActionMode actionMode;

        public LogoRectChangeAction(IActionHandler actionHandler, ActionMode actionMode, RectangleF oldValue, RectangleF newValue)
            : base(actionHandler)
        {
            this.actionMode = actionMode;
            this.oldValue = oldValue;
            this.newValue = newValue;
        }

        public override void Do()
        {
            actionHandler.GetProject().LogoRect = newValue;
            actionHandler.OnLogoSettingsChanged();
        }

        public override void Undo()
        {
            actionHandler.GetProject().LogoRect = oldValue;
            actionHandler.OnLogoSettingsChanged();
        }

        // This function attempts to merge another logo rect change action into this action
        // Returns true if merged
        public override bool AggregateWith(Action action)
        {
            // The cast holds when ActionStack calls this, because it checks that both actions have
            // the same type first.
            LogoRectChangeAction otherAction = (LogoRectChangeAction)action;

            // A move next to a resize is refused, so the stack keeps them as separate entries.
            if (this.actionMode != otherAction.actionMode)
                return false;

            // Aggregate the two together, take the new value from the other action
            this.newValue = otherAction.newValue;
            return true;
        }

        public override string Tag { get { return (this.actionMode != ActionMode.Move) ? "Resized Logo" : "Moved Logo"; } }
        public override bool SupportsAggregation { get { return true; } }
    }
}
