/*
 * Undoable change of an analysis combo box's selection. It keeps the combo with its old and new
 * index, and Do and Undo pass one of them to the handler's OnAnalysisSelectionChange.
 */
using System.Windows.Controls;

namespace WelriRa.Actions.MainWindowActions
{
    class AnalysisComboBoxSelectionChangeAction : MainWindowAction
    {
        private ComboBox Combo { get; set; }
        private int NewComboBoxIndex { get; set; }
        private int OldComboBoxIndex { get; set; }

        public AnalysisComboBoxSelectionChangeAction(IActionHandler actionHandler, ComboBox combo, int oldIndex, int newIndex)
            : base(actionHandler)
        {
            Combo = combo;
            NewComboBoxIndex = newIndex;
            OldComboBoxIndex = oldIndex;
        }

        public override void Do()
        {
            // Do and Undo differ only in which stored index they pass; this class never touches
            // the combo itself.
            actionHandler.OnAnalysisSelectionChange(Combo,NewComboBoxIndex);
        }

        public override void Undo()
        {
            actionHandler.OnAnalysisSelectionChange(Combo, OldComboBoxIndex);
        }

        public override string Tag
        {
            get
            {
                return "Zoomed Chart";
            }
        }
    }
}
