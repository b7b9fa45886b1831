using WelriRa.Actions;
using Xunit;

namespace WelriRa.Tests
{
    public class ActionStackTests
    {
        // An edit of one integer, merged with the next edit like the program's move actions.
        private class SetValueAction : Action
        {
            private readonly int[] target;
            private readonly int oldValue;
            private int newValue;

            public SetValueAction(int[] target, int newValue)
            {
                this.target = target;
                this.oldValue = target[0];
                this.newValue = newValue;
            }

            public override void Do() { this.target[0] = this.newValue; }
            public override void Undo() { this.target[0] = this.oldValue; }
            public override string Tag { get { return "Set " + this.newValue; } }
            public override bool SupportsAggregation { get { return true; } }

            public override bool AggregateWith(Action action)
            {
                this.newValue = ((SetValueAction)action).newValue;
                return true;
            }
        }

        [Fact]
        public void UndoRedoAggregationAndSavePoint()
        {
            var value = new[] { 0 };
            var stack = new ActionStack();

            var first = new SetValueAction(value, 1);
            first.Do();
            stack.AddAction(first);
            var second = new SetValueAction(value, 2);
            second.Do();
            stack.AddAction(second);
            Assert.Single(stack.Stack);

            stack.Saved();
            Assert.Equal(stack.ActionIndex, stack.LastSaveActionIndex);

            var blocked = new SetValueAction(value, 3);
            blocked.BlockAggregation();
            blocked.Do();
            stack.AddAction(blocked);
            Assert.Equal(2, stack.Stack.Count);

            Assert.True(stack.Undo());
            Assert.Equal(2, value[0]);
            Assert.Equal(stack.ActionIndex, stack.LastSaveActionIndex);
            Assert.True(stack.Undo());
            Assert.Equal(0, value[0]);
            Assert.False(stack.CanUndo);

            Assert.True(stack.Redo());
            Assert.True(stack.Redo());
            Assert.Equal(3, value[0]);
            Assert.False(stack.CanRedo);
        }
    }
}
