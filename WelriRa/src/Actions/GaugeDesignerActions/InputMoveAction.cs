/*
 * Undoable action that moves one gauge input up or down by one place in the gauge's input list. Do
 * removes the input at the stored index and reinserts it at the neighbouring index that
 * GetNewIndex returns. Undo takes the input out of that neighbouring slot and puts it back at the
 * original index. Both steps then notify the handler.
 */
using System;
using System.Linq;

namespace WelriRa.Actions.GaugeDesignerActions
{
    class InputMoveAction : GaugeDesignerAction
    {
        public enum MoveDirection
        {
            MoveUp,
            MoveDown
        }

        int inputIndex = -1;
        MoveDirection direction;

        public InputMoveAction(IActionHandler actionHandler, int inputIndex, MoveDirection direction)
            :base(actionHandler)
        {
            this.inputIndex = inputIndex;
            this.direction = direction;
        }

        public override void Do()
        {
            Gauge gauge = (Gauge)actionHandler.GetComponent(null);
            Input movingInput = gauge.Inputs[inputIndex];

            // remove it and move it to new position
            gauge.Inputs.RemoveAt(inputIndex);
            // The index is applied after the removal. For example, in [a, b, c, d], moving index 2
            // down removes c and inserts it at 3, giving [a, b, d, c]. Moving index 2 up gives [a,
            // c, b, d].
            int newIndex = GetNewIndex();
            gauge.Inputs.Insert(newIndex, movingInput);

            actionHandler.OnGaugeInputsChanged();
        }

        public override void Undo()
        {
            Gauge gauge = (Gauge)actionHandler.GetComponent(null);

            // remove it from new location and put it in old location.
            int newIndex = GetNewIndex();
            Input movedInput = gauge.Inputs[newIndex];
            gauge.Inputs.RemoveAt(newIndex);
            gauge.Inputs.Insert(inputIndex, movedInput);

            actionHandler.OnGaugeInputsChanged();
        }

        /// <summary>
        /// Returns only the neighbouring index and does no bounds check. The caller must not move
        /// the first input up or the last input down.
        /// </summary>
        int GetNewIndex()
        {
            switch (direction)
            {
                case MoveDirection.MoveUp:
                    return inputIndex - 1;
                case MoveDirection.MoveDown:
                    return inputIndex + 1;
                default:
                    return -1;  // error
            }
        }

        public override string Tag
        {
            get
            {
                switch(direction)
                {
                    case MoveDirection.MoveUp:
                        return "Moved Input Up";
                    case MoveDirection.MoveDown:
                        return "Moved Input Down";
                    default:
                        throw new Exception("Invalid MoveDirection!");
                }
            }
        }
    }
}
