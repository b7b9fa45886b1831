/*
 * Holds one boolean read from a component by its property name, edits it with a check box, and
 * writes it back. InitializeFrom copies the component's value into the field, AddUIControls binds
 * the check box two-way to Value, and ApplyTo pushes the field back to the component. The Value
 * setter calls the stored change delegate, so AddUIControls must have stored a delegate before the
 * binding or other code sets Value.
 */
using System.Windows.Controls;
using System.IO;
using System.Windows;
using System.Windows.Data;

namespace WelriRa.Property
{
    /// <summary>
    /// a boolean property
    /// </summary>
    public class BoolProperty : Property
    {
        #region "constructors"
        public BoolProperty(string propertyName, string friendlyName)
            : this(propertyName, friendlyName, null, null)
        {
        }
		public BoolProperty(string propertyName, string friendlyName, object enableDisableObject, string enableDisablePropertyName)
            : base(propertyName, friendlyName, enableDisableObject, enableDisablePropertyName)
        {
        }
		
		bool value;
		#endregion

		#region "setup"

        public override void InitializeFrom(object component)
        {
            // If the fetched object is null or not a boxed bool, the cast throws.
            value = (bool)GetNestedPropertyValue(component, PropertyName);
        }

        public override void ApplyTo(object component)
        {
            SetNestedPropertyValue(component, PropertyName, value);
        }
		
		public override void AddUIControls (StackPanel stackPanel, PropertyChangedDelegate propertyChangedDelegate)
		{
			// Stored before the binding is created so that check box clicks reaching the Value
			// setter can report the change.
			this.propertyChangedDelegate = propertyChangedDelegate;
			
			
			// check box
			CheckBox checkBox = new CheckBox();
            stackPanel.Children.Add(checkBox);
            checkBox.Margin = new Thickness(4, 4, 4, 4);
            checkBox.VerticalAlignment = VerticalAlignment.Center;
            BindEnabledDisabled(checkBox);

            // label
            TextBlock textBlock = new TextBlock();
            // Putting the label inside the check box as its content makes a click on the text
            // toggle the box as well.
            checkBox.Content = textBlock;
            textBlock.Text = FriendlyName;
            textBlock.Margin = new Thickness(0);
            textBlock.VerticalAlignment = VerticalAlignment.Center;
            BindEnabledDisabled(textBlock);

            // binding
            Binding binding = new Binding();
            // The binding reads and writes this object's Value property. PropertyChanged as the
            // update trigger pushes each click to Value at once, instead of waiting for focus to
            // leave.
            binding.Source = this;
            binding.Path = new PropertyPath("Value");
            binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            binding.Mode = BindingMode.TwoWay;
            checkBox.SetBinding(CheckBox.IsCheckedProperty, binding);
		}

        public bool Value
        {
            get
            {
                return this.value;
            }

            set
            {
                this.value = value;
                // Called unconditionally, so setting Value before a delegate has been stored
                // throws.
                propertyChangedDelegate();
            }
        }
        #endregion
    }
}
