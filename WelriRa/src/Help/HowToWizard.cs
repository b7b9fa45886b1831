/*
 * Drives a step-by-step help wizard that walks the user through a task on a window, showing one
 * step's instructions at a time and highlighting that step's controls. Subclass constructors fill
 * steps and title. The navigation methods move currentStep only through GoToStep, which first
 * restores the old step's controls and then raises change notifications so bound views reread
 * Instructions, CurrentStep and the two position flags. AnimateRelatedControls switches the
 * current step's controls between highlighted and normal looks on each call, and
 * ResetRelatedControls puts them back. The members that read steps[currentStep] need at least one
 * step to exist.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.ConstrainedExecution;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;

namespace WelriRa.Help
{
    public abstract class HowToWizard : INotifyPropertyChanged
    {
        /// <summary>
        /// Kept so that style resources are looked up through this window's resources, falling back
        /// to the application's.
        /// </summary>
        protected HowToWizard(Window window)
        {
            this.window = window;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            // Copying the delegate to a local first means a subscriber removed between the null
            // check and the call cannot leave a null to invoke.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        public void GoToStart()
        {
            // Returning early when already on the target step skips the control reset and the
            // change notifications.
            if (currentStep == 0)
                return;

            GoToStep(0);
        }

        public void GoToPreviousStep()
        {
            if (currentStep == 0)
                return;

            GoToStep(currentStep - 1);
        }

        public void GoToNextStep()
        {
            // With six steps the last index is 5, so on step 5 this returns without calling
            // GoToStep.
            if (currentStep == (steps.Count - 1))
                return;

            GoToStep(currentStep + 1);
        }

        public void GoToEnd()
        {
            if (currentStep == (steps.Count - 1))
                return;

            GoToStep(steps.Count - 1);
        }

        /// <summary>
        /// Depth-first search that checks each child before descending into it and returns the
        /// first element of type childItem, or null when there is none. Parts built from a control
        /// template, such as a Slider's Thumb, only appear in the visual tree once the template has
        /// been applied.
        /// </summary>
        private childItem FindVisualChild<childItem>(DependencyObject obj)
            where childItem : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is childItem)
                    return (childItem)child;
                else
                {
                    childItem childOfChild = FindVisualChild<childItem>(child);
                    if (childOfChild != null)
                        return childOfChild;
                }
            }
            return null;
        }

        public void AnimateRelatedControls()
        {
            WizardStep step = steps[currentStep];
            // Each call changes the parity. After a reset the first call makes it 1 (odd,
            // highlighted) and the next makes it 2 (even, normal), so repeated calls make the
            // controls blink.
            ++animationValue;
            // Orange on odd calls and black on even ones; this is used by the branches that change
            // a brush rather than a style.
            Brush foreground = (animationValue % 2 == 0) ? Brushes.Black : Brushes.Orange;

            foreach (FrameworkElement element in step.RelatedControls)
            {
                // Types are matched exactly, so a subclass of Slider, Button and the like skips
                // these branches and, being a Control, lands in the final Foreground branch.
                if(element.GetType() == typeof(System.Windows.Controls.Slider))
                {
                    System.Windows.Controls.Slider slider = (System.Windows.Controls.Slider)element;
                    // The thumb lives inside the slider's template, so it is found by walking the
                    // visual tree; if it is not there, the slider is left as it is.
                    Thumb thumb = this.FindVisualChild<Thumb>(slider);
                    if (thumb != null)
                    {
                        // FindResource throws if the key is in neither the window's nor the
                        // application's resources.
                        if (animationValue % 2 == 0)
                            thumb.Style = (Style)window.FindResource("SliderThumbStyle");
                        else
                            thumb.Style = (Style)window.FindResource("HighlightedSliderThumbStyle");
                    }
                }
                else if (element.GetType() == typeof(Thumb))
                {
                    Thumb thumb = (Thumb)element;
                    // The polygon is searched for inside the thumb's visual tree; if no polygon is
                    // found, the thumb is left as it is.
                    Polygon polygon = this.FindVisualChild<Polygon>(thumb);
                    if (polygon != null)
                    {
                        if (animationValue % 2 == 0)
                            polygon.Style = (Style)window.FindResource("SelectionPolygonStyle");
                        else
                            polygon.Style = (Style)window.FindResource("HighlightedSelectionPolygonStyle");
                    }
                }
                else if (element.GetType() == typeof(System.Windows.Controls.Button))
                {
                    System.Windows.Controls.Button button = (System.Windows.Controls.Button)element;
                    if (animationValue % 2 == 0)
                        button.Style = (Style)window.FindResource("NormalButtonStyle");
                    else
                        button.Style = (Style)window.FindResource("HighlightedButtonStyle");
                }
                else if (element.GetType() == typeof(System.Windows.Controls.TextBlock))
                {
                    // TextBlock is not a Control, so it needs its own branch to have its
                    // Foreground changed.
                    System.Windows.Controls.TextBlock tb = (System.Windows.Controls.TextBlock)element;
                    tb.Foreground = foreground;
                }
                else if (element.GetType() == typeof(System.Windows.Controls.MenuItem))
                {
                    System.Windows.Controls.MenuItem mi = (System.Windows.Controls.MenuItem)element;
                    if (animationValue % 2 == 0)
                        mi.Background = Brushes.Transparent;
                    else
                        mi.Background = foreground;
                }
                else if (element.GetType() == typeof(System.Windows.Controls.ComboBox))
                {
                    System.Windows.Controls.ComboBox cb = (System.Windows.Controls.ComboBox)element;
                    if (animationValue % 2 == 0)
                        cb.BorderBrush = Brushes.Black;
                    else
                        cb.BorderBrush = foreground;
                }
                else if (element.GetType() == typeof(System.Windows.Controls.ListBox))
                {
                    System.Windows.Controls.ListBox lb = (System.Windows.Controls.ListBox)element;
                    if (animationValue % 2 == 0)
                        lb.BorderBrush = Brushes.Black;
                    else
                        lb.BorderBrush = foreground;
                }
                else if (element.GetType() == typeof(System.Windows.Controls.TabItem))
                {
                    System.Windows.Controls.TabItem ti = (System.Windows.Controls.TabItem)element;
                    if (animationValue % 2 == 0)
                        ti.Style = (Style)window.FindResource("TabItemStyle");
                    else
                        ti.Style = (Style)window.FindResource("HighlightedTabItemStyle");
                }
                else if (element.GetType().IsSubclassOf(typeof(System.Windows.Controls.Control)))
                {
                    System.Windows.Controls.Control control = (System.Windows.Controls.Control)element;
                    control.Foreground = foreground;
                }
            }
        }

        public void ResetRelatedControls()
        {
            WizardStep step = steps[currentStep];
            // Zeroing the counter makes the next AnimateRelatedControls call start on the
            // highlighted look.
            animationValue = 0;
            Brush foreground = Brushes.Black;

            foreach (FrameworkElement element in step.RelatedControls)
            {
                if (element.GetType() == typeof(System.Windows.Controls.Slider))
                {
                    System.Windows.Controls.Slider slider = (System.Windows.Controls.Slider)element;
                    Thumb thumb = this.FindVisualChild<Thumb>(slider);
                    if (thumb != null)
                        thumb.Style = (Style)window.FindResource("SliderThumbStyle");
                }
                else if (element.GetType() == typeof(Thumb))
                {
                    Thumb thumb = (Thumb)element;
                    Polygon polygon = this.FindVisualChild<Polygon>(thumb);
                    if (polygon != null)
                        polygon.Style = (Style)window.FindResource("SelectionPolygonStyle");
                }
                else if (element.GetType() == typeof(System.Windows.Controls.Button))
                {
                    System.Windows.Controls.Button button = (System.Windows.Controls.Button)element;
                    button.Style = (Style)window.FindResource("NormalButtonStyle");
                }
                else if (element.GetType() == typeof(System.Windows.Controls.TextBlock))
                {
                    System.Windows.Controls.TextBlock tb = (System.Windows.Controls.TextBlock)element;
                    tb.Foreground = foreground;
                }
                else if (element.GetType() == typeof(System.Windows.Controls.MenuItem))
                {
                    System.Windows.Controls.MenuItem mi = (System.Windows.Controls.MenuItem)element;
                    mi.Background = Brushes.Transparent;
                }
                else if (element.GetType() == typeof(System.Windows.Controls.ComboBox))
                {
                    System.Windows.Controls.ComboBox cb = (System.Windows.Controls.ComboBox)element;
                    cb.BorderBrush = Brushes.Black;
                }
                else if (element.GetType() == typeof(System.Windows.Controls.ListBox))
                {
                    System.Windows.Controls.ListBox lb = (System.Windows.Controls.ListBox)element;
                    lb.BorderBrush = Brushes.Black;
                }
                else if (element.GetType() == typeof(System.Windows.Controls.TabItem))
                {
                    System.Windows.Controls.TabItem ti = (System.Windows.Controls.TabItem)element;
                    ti.Style = (Style)window.FindResource("TabItemStyle");
                }
                else if (element.GetType().IsSubclassOf(typeof(System.Windows.Controls.Control)))
                {
                    System.Windows.Controls.Control control = (System.Windows.Controls.Control)element;
                    control.Foreground = foreground;
                }
            }
        }

        private void GoToStep(int stepIndex)
        {
            // The controls of the step being left are reset before the index changes; resetting
            // afterwards would restore the new step's controls and leave the old ones highlighted.
            ResetRelatedControls();

            currentStep = stepIndex;

            // Title is not raised because it does not depend on the step.
            OnPropertyChanged("Instructions");
            OnPropertyChanged("CurrentStep");
            OnPropertyChanged("NotOnFirstStep");
            OnPropertyChanged("NotOnLastStep");
        }

        public string Title
        {
            get
            {
                return title;
            }
        }

        public string Instructions
        {
            get
            {
                return steps[currentStep].Instructions;
            }
        }

        public string CurrentStep
        {
            get
            {
                // The number is one-based: index 2 in a six-step list reads "Step 3 of 6".
                return "Step " + (currentStep + 1) + " of " + steps.Count;
            }
        }

        public bool NotOnFirstStep
        {
            get
            {
                return (currentStep > 0);
            }
        }

        public bool NotOnLastStep
        {
            get
            {
                // On a wizard with a single step, both this and NotOnFirstStep are false.
                return (currentStep < (steps.Count - 1));
            }
        }

        public static int WizardHeight
        {
            get
            {
                return 140;
            }
        }

        /// <summary>
        /// Filled in display order by subclass constructors; index 0 is the first step shown.
        /// </summary>
        protected IList<WizardStep> steps = new List<WizardStep>();
        protected Window window;
        protected string title;
        /// <summary>
        /// Starts at 0, so a new wizard opens on its first step; it is changed only by GoToStep.
        /// </summary>
        private int currentStep;
        /// <summary>
        /// Only its parity matters: odd means highlighted, even means normal.
        /// </summary>
        private int animationValue;
    }
}
