/*
 * Holds one wizard step: its instruction text, fixed at construction, and a list of controls to
 * highlight, which wizard constructors fill after creating the step.
 */
using System.Collections.Generic;
using System.Windows;

namespace WelriRa.Help
{
    public class WizardStep
    {
        public WizardStep(string instructions)
        {
            this.instructions = instructions;
        }

        public string Instructions
        {
            get
            {
                return instructions;
            }
        }

        /// <summary>
        /// Returns the live list rather than a copy, so callers add controls straight into the
        /// step.
        /// </summary>
        public IList<FrameworkElement> RelatedControls
        {
            get
            {
                return relatedControls;
            }
        }

        private string instructions;
        private IList<FrameworkElement> relatedControls = new List<FrameworkElement>();
    }
}
