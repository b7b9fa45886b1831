/*
 * Base for gauge designer undo actions: it holds the action handler through which subclasses find
 * components and report changes, and the property lets that handler be replaced.
 */
using WelriRa.Actions;

namespace WelriRa.Actions.GaugeDesignerActions
{
    public abstract class GaugeDesignerAction : Action
    {
        protected IActionHandler actionHandler;

        public GaugeDesignerAction(IActionHandler actionHandler)
        {
            this.actionHandler = actionHandler;
        }

        public IActionHandler ActionHandler
        {
            get { return actionHandler; }
            set { actionHandler = value; }
        }
    }
}
