/*
 * Edits a string-valued setting through a combo box, which can optionally accept free text.
 * InitializeFrom reads the current string from a component's nested property, AddUIControls builds
 * a labelled row bound to Value and StringList, and ApplyTo writes Value back. Each change made
 * through the combo box goes through the Value setter, which reports it through the delegate
 * stored by AddUIControls.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace WelriRa.Property
{
    public class StringsProperty : Property
    {
        /// <summary>
        /// Passes null for both enable/disable arguments.
        /// </summary>
        public StringsProperty(string propertyName, string friendlyName, IList<string> stringList, bool allowCustom) :
            this(propertyName, friendlyName, stringList, allowCustom,
                null, null)
        {

        }

        public StringsProperty(string propertyName, string friendlyName,
            IList<string> stringList, bool allowCustom, object enableDisableObject, string enableDisablePropertyName) :
            base(propertyName, friendlyName, enableDisableObject, enableDisablePropertyName)
        {
            this.stringList = stringList;
            this.allowCustom = allowCustom;
        }

        public override void InitializeFrom(object component)
        {
            // The cast accepts a string or null; a value of any other type throws
            // InvalidCastException.
            value = (string)GetNestedPropertyValue(component, this.PropertyName);
        }

        public override void ApplyTo(object component)
        {
            SetNestedPropertyValue(component, PropertyName, value);
        }

        public override void AddUIControls(StackPanel stackPanel, PropertyChangedDelegate propertyChangedDelegate)
        {
            this.propertyChangedDelegate = propertyChangedDelegate;
            Grid grid = new Grid();
            stackPanel.Children.Add(grid);
            ColumnDefinition col = new ColumnDefinition();
            col.Width = System.Windows.GridLength.Auto;
            // Label columns that share this size group take a common width inside an ancestor that
            // enables shared size scope, so the labels of different rows line up.
            col.SharedSizeGroup = "label";
            grid.ColumnDefinitions.Add(col);
            ColumnDefinition col2 = new ColumnDefinition();
            grid.ColumnDefinitions.Add(col2);
            AddLabel(grid, FriendlyName);
            ComboBox comboBox = new ComboBox();
            grid.Children.Add(comboBox);
            Grid.SetColumn(comboBox, 1);

            comboBox.Style = (Style)Application.Current.FindResource("ComboBoxStyle");

            BindEnabledDisabled(comboBox);

            // Editable only when custom values are allowed; otherwise the user can only pick items
            // from the list.
            comboBox.IsEditable = allowCustom;
			Binding binding = new Binding();
            binding.Source = this;
			binding.Path = new PropertyPath("Value");
			// Writes back on every change of Text, so typing calls the Value setter once per
			// keystroke.
			binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
			binding.Mode = BindingMode.TwoWay;
            comboBox.SelectedItem = value;
			comboBox.SetBinding(ComboBox.TextProperty, binding);

            binding = new Binding();
            binding.Source = this;
			binding.Path = new PropertyPath("StringList");
            binding.Mode = BindingMode.OneWay;
            // The one-way binding fills the drop-down from StringList.
            comboBox.SetBinding(ComboBox.ItemsSourceProperty, binding);
        }

		public string Value
		{
			get
			{
				return value;
			}
			set
			{
				this.value = value;
				// AddUIControls must have run first, since that is the only place the delegate is
				// stored.
				propertyChangedDelegate();
			}
		}

		public IList<String> StringList
		{
			get
			{
				return stringList;
			}
		}

        private IList<String> stringList;
        private bool allowCustom;
        private string value;
    }
}
