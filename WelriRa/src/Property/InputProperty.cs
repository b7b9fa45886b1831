/*
 * Lets the user choose, for each input a component has, which of its owner gauge's inputs it uses.
 * InitializeFrom clones the component's inputs so edits stay on copies, and AddUIControls gives
 * each copy a combo box listing the gauge's input names. A selection writes the name into the copy
 * through the binding, then copies the matching gauge input's type category and name. ApplyTo
 * clones the edited copies back into the component's list by position.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows;
using System.Windows.Data;

namespace WelriRa.Property
{
    class InputProperty : Property
    {
        /// <summary>
        /// Clones of the component's inputs; ApplyTo indexes this list with the component's count,
        /// so the two must be the same length.
        /// </summary>
        IList<Input> inputs;
        /// <summary>
        /// Labels for the inputs, read from the component's InputNames and matched by index.
        /// </summary>
        IList<String> inputNames;
        IList<Input> gaugeInputs;

        public InputProperty(String propertyName, String friendlyName) :
                this(propertyName, friendlyName, null, null)
        {}

        public InputProperty(String propertyName, String friendlyName, 
                object enableDisableObject, String enableDisablePropertyName) :
            base(propertyName, friendlyName, enableDisableObject, enableDisablePropertyName)
        {}

        public override void InitializeFrom(Object component)
        {
            IList<Input> inputs = (IList<Input>)GetNestedPropertyValue(component, PropertyName);
            this.inputNames = (IList<String>)GetNestedPropertyValue(component, "InputNames");
            this.inputs = new Input[inputs.Count]; // This "copies" the list
            for (int i = 0; i < inputs.Count; i++)
            {
                this.inputs[i] = (Input)inputs[i].Clone();
            }
            // Cast to Component to reach the owner gauge; its inputs are the choices offered in
            // every combo box.
            this.gaugeInputs = ((Component) component).OwnerGauge.Inputs;
        }

        public override void ApplyTo(Object component)
        {
            IList<Input> inputs = (IList<Input>)GetNestedPropertyValue(component, PropertyName);
            for (int i = 0; i < inputs.Count; i++)
            {
                // Each element is replaced by a fresh clone, so the editor's copies stay separate
                // from the component after applying.
                inputs[i] = (Input)this.inputs[i].Clone();
            }
        }

        public override void AddUIControls(StackPanel stackPanel, PropertyChangedDelegate propertyChangedDelegate)
        {
            this.propertyChangedDelegate = propertyChangedDelegate;
            int inputIndex = 0;
            // Create an input selector for each input
            foreach (Input inputName in inputs)
            {
                Grid grid = new Grid();
                stackPanel.Children.Add(grid);
                ColumnDefinition columnDefinition = new ColumnDefinition();
                columnDefinition.Width = GridLength.Auto;
                columnDefinition.SharedSizeGroup = "label";
                grid.ColumnDefinitions.Add(columnDefinition);
                grid.ColumnDefinitions.Add(new ColumnDefinition());
                AddLabel(grid, this.inputNames[inputIndex] + " Input");

                ComboBox comboBox = new ComboBox();
                grid.Children.Add(comboBox);
                Grid.SetColumn(comboBox, 1);
                // Tag holds the input's index so OnSelectionChanged can find its copy.
                comboBox.Tag = inputIndex;
                comboBox.Style = (Style)Application.Current.FindResource("ComboBoxStyle");
                comboBox.VerticalAlignment = VerticalAlignment.Center;
                foreach (Input gaugeInput in this.gaugeInputs)
                {
                    // Add the gauge input and select it if it is the current one
                    comboBox.Items.Add(gaugeInput.Name);
                    // Selects the item just added when names match; an input with a null name or
                    // no matching gauge input starts with no selection.
                    if (inputName.Name != null && inputName.Name.Equals(gaugeInput.Name))
                    {
                        comboBox.SelectedIndex = comboBox.Items.Count - 1;
                    }
                }
                // The TwoWay binding writes the chosen gauge input name into the copy's Name as
                // soon as the selection changes.
                Binding binding = new Binding();
                binding.Source = inputName;
                binding.Path = new System.Windows.PropertyPath("Name");
                binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                binding.Mode = BindingMode.TwoWay;
                comboBox.SetBinding(Selector.SelectedItemProperty, binding);
                // Subscribed after the initial selection is set, so filling the box does not run
                // the handler.
                comboBox.SelectionChanged += OnSelectionChanged;

                inputIndex++;
            }
        }

        public void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Get a reference to the component's input
            ComboBox comboBox = sender as ComboBox;
            Input input = inputs[(int)comboBox.Tag];
            // From the gauge's inputs find the corresponding category
            if (input.Name != null)
            {
                // Looks up the gauge input by the new name the binding has written; with no match
                // the type stays as it was, but the redraw below still runs.
                foreach (Input gaugeInput in gaugeInputs)
                {
                    if (input.Name.Equals(gaugeInput.Name))
                    {
                        input.Type.Category = gaugeInput.Type.Category;
                        input.Type.Name = gaugeInput.Type.Name;
                        break;
                    }
                }
            }
            propertyChangedDelegate();   // Redraw the gauge
        }
    }
}
