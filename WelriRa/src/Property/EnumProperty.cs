/*
 * An editor property for any enum-typed value, read and written through a nested property path and
 * shown as a combo box of the enum's member names. The combo box is filled from the runtime type
 * of the current value, so InitializeFrom must run before AddUIControls. A selection is parsed
 * back to that type and stored through Value, which calls the change delegate.
 */
using System;
using System.Windows.Controls;
using System.Windows;

namespace WelriRa.Property
{
    public class EnumProperty : Property
    {
        System.Enum value;
        
        public EnumProperty(string propertyName, string friendlyName)
            : this(propertyName, friendlyName, null, null)
        {
        }

        public EnumProperty(string propertyName, string friendlyName, object enableDisableObject,
            string enableDisablePropertyName) :
            base(propertyName, friendlyName, enableDisableObject,
            enableDisablePropertyName)
        {
        }

        public override void InitializeFrom(object component)
        {
            // The cast keeps the boxed value together with its enum type, which the UI code later
            // reads with GetType.
            this.value = (System.Enum)GetNestedPropertyValue(component, propertyName);
        }

        public override void ApplyTo(object component)
        {
            SetNestedPropertyValue(component, propertyName, this.value);
        }

        public override void AddUIControls(StackPanel stackPanel, PropertyChangedDelegate propertyChangedDelegate)
        {
            this.propertyChangedDelegate = propertyChangedDelegate;

            Grid grid = new Grid();
            stackPanel.Children.Add(grid);
            ColumnDefinition column = new ColumnDefinition();
            column.Width = new GridLength(0, GridUnitType.Auto);
            column.SharedSizeGroup = "label";
            grid.ColumnDefinitions.Add(column);
            grid.ColumnDefinitions.Add(new ColumnDefinition());

            this.AddLabel(grid, this.friendlyName);

            ComboBox comboBox = new ComboBox();
            grid.Children.Add(comboBox);
            Grid.SetColumn(comboBox, 1);
            comboBox.Style = (Style)System.Windows.Application.Current.FindResource("ComboBoxStyle");

            comboBox.VerticalAlignment = VerticalAlignment.Center;

            // GetName returns null for a value that matches no single member, such as combined
            // flags, and then no name below matches.
            string selectedName = System.Enum.GetName(this.value.GetType(), this.value);

            // Each name is added in turn; when it equals the current value's name, its just-added
            // position, Count - 1, becomes the selection.
            foreach (string name in System.Enum.GetNames(this.value.GetType()))
            {
                comboBox.Items.Add(name);
                if (name.Equals(selectedName))
                {
                    comboBox.SelectedIndex = comboBox.Items.Count - 1;
                }
            }

            // If nothing matched, select the first item.
            if (comboBox.SelectedItem == null)
            {
                // This fallback changes only what is shown; the stored value is left as it was,
                // because the change handler is not attached yet.
                comboBox.SelectedIndex = 0;
            }

            // The handler is attached last so that the initial selection made above raises no
            // change.
            comboBox.SelectionChanged += new SelectionChangedEventHandler(this.OnSelectionChanged);
        }

        public void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox comboBox = sender as ComboBox;
            // Items are plain name strings, so Enum.Parse with the stored value's type turns the
            // chosen name back into that member.
            this.Value = (System.Enum)System.Enum.Parse(this.value.GetType(), comboBox.SelectedItem as string);
        }

        public System.Enum Value
        {
            set
            {
                this.value = value;
                this.propertyChangedDelegate();
            }

            get { return this.value; }
        }       
   }
}
