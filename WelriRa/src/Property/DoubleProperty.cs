using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace WelriRa.Property
{
    #region Classes

    /// <summary>
    /// Edits a double through a text box and spin buttons, clamping input to the range from
    /// minValue to maxValue.
    /// </summary>
    public class DoubleProperty : Property
    {
        #region Constructors

        public DoubleProperty(string propertyName, string friendlyName, double minValue, double maxValue, double spinChange)
            : this(propertyName, friendlyName, minValue, maxValue, spinChange, null, null)
        {
        }

        public DoubleProperty(string propertyName, string friendlyName, double minValue, double maxValue, double spinChange, object enableDisableObject, string enableDisablePropertyName)
            : base(propertyName, friendlyName, enableDisableObject, enableDisablePropertyName)
        {
            this.minValue = minValue;
            this.maxValue = maxValue;
            this.spinChange = spinChange;
        }

        #endregion

        #region Methods

        #region Methods - Overrides

        public override void InitializeFrom(object component)
        {
            value = (double)GetNestedPropertyValue(component, PropertyName);
        }

        public override void ApplyTo(object component)
        {
            SetNestedPropertyValue(component, PropertyName, value);
        }

        public override void AddUIControls(StackPanel stackPanel, PropertyChangedDelegate propertyChangedDelegate)
        {
            this.propertyChangedDelegate = propertyChangedDelegate;

            // Prepare a row based grid with a shared label size group.
            Grid grid = new Grid();
            stackPanel.Children.Add(grid);
            ColumnDefinition colDef = new ColumnDefinition();
            colDef.Width = GridLength.Auto;
            colDef.SharedSizeGroup = "label";
            grid.ColumnDefinitions.Add(colDef);
            colDef = new ColumnDefinition();
            colDef.Width = GridLength.Auto;
            grid.ColumnDefinitions.Add(colDef);
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            colDef = new ColumnDefinition();
            colDef.Width = GridLength.Auto;
            grid.ColumnDefinitions.Add(colDef);

            // Add label.
            AddLabel(grid, FriendlyName);

            // Add text box with spinner.
            valueTextBox = AddSpinControl(grid, value.ToString(), OnClickDecValue, OnClickIncValue, OnValueChanged);
        }

        #endregion

        /// <summary>
        /// Intializes the UI element for editing to bind to the given property instead of directly editing it.
        /// </summary>
        /// <param name="sourceObject">The associated object whose properties serves as the source, e.g. a Range instance.</param>
        /// <param name="propertyName">The name of the property on the associated object, e.g. "Low" or "High".</param>
        public void BindValueFrom(object sourceObject, string propertyName)
        {
            // Set the binding and make sure this is only a one-way binding - the user can still edit the binding,
            // but it won't actually update the source object later when he clicks Save.
            Binding binding = new Binding();
            // valueTextBox is created in AddUIControls, so this must be called only afterwards.
            // Source changes rewrite the text, which then goes through OnValueChanged.
            binding.Source = sourceObject;
            binding.Path = new PropertyPath(propertyName);
            binding.Mode = BindingMode.OneWay;
            valueTextBox.SetBinding(TextBox.TextProperty, binding);
        }

        #endregion

        #region Event Methods

        /// <summary>
        /// Clamps an out-of-range value to the nearest bound. It returns false only when the old
        /// value already sits on that bound. With min 0: old 3 and new -5 gives 0 and true; old 0
        /// and new -5 gives false.
        /// </summary>
        private bool ValidateNewValue(double oldValue, ref double value)
        {
            if (value < minValue)
            {
                if (oldValue != minValue)
                {
                    value = minValue;
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else if (value > maxValue)
            {
                if (oldValue != maxValue)
                {
                    value = maxValue;
                    return true;
                }
                else
                {
                    return false;
                }
            }

            return true;
        }

        public void OnValueChanged(object sender, TextChangedEventArgs e)
        {
            // Special handling of first hyphen inserted - we can go from no value to the minus, which is editable.
            // Automatically transform this into a -1 in that case to get a valid value.
            if ((minValue < 0) && (valueTextBox.Text.Trim().Equals("-")))
            {
                // A lone minus cannot be parsed, so it becomes -1. Negative input can then be
                // typed starting from an empty box. Setting Text raises TextChanged again, and
                // that pass parses "-1".
                valueTextBox.Text = "-1";
                valueTextBox.CaretIndex = valueTextBox.Text.Length;
                e.Handled = true;
            }
            else
            {
                // Try to get a double value out of the input.
                double newValue = -1;
                // TryParse without a provider uses the current culture's number format.
                if (Double.TryParse(valueTextBox.Text, out newValue) && ValidateNewValue(value, ref newValue))
                {
                    Value = newValue;
                    if (Double.Parse(valueTextBox.Text) != newValue)
                    {
                        valueTextBox.Text = newValue.ToString();
                        valueTextBox.CaretIndex = valueTextBox.Text.Length;
                    }
                }
                else
                {
                    // Rejected input reverts to the last accepted value. The reassignment
                    // re-enters this handler with parseable text.
                    valueTextBox.Text = value.ToString();
                    e.Handled = true;
                }
            }
        }

        public void OnClickDecValue(object sender, RoutedEventArgs e)
        {
            double oldValue = Double.Parse(valueTextBox.Text);
            // Only the text is written, so OnValueChanged parses, validates and stores the new
            // value. Each click moves by spinChange times SpinMultiplier.
            double newValue = oldValue - spinChange * SpinMultiplier;
            if (ValidateNewValue(oldValue, ref newValue))
            {
                valueTextBox.Text = newValue.ToString();
                ConditionallySpeedUpTimer(sender);
            }
        }

        public void OnClickIncValue(object sender, RoutedEventArgs e)
        {
            double oldValue = Double.Parse(valueTextBox.Text);
            double newValue = oldValue + spinChange * SpinMultiplier;
            if (ValidateNewValue(oldValue, ref newValue))
            {
                valueTextBox.Text = newValue.ToString();
                ConditionallySpeedUpTimer(sender);
            }
        }

        #endregion

        #region Properties

        public double Value
        {
            get { return value; }
            set
            {
                this.value = value;
                // While blocked, the value is still stored, but listeners are not told.
                if (!blockPropertyChangedDelegate)
                {
                    propertyChangedDelegate();
                }
            }
        }

        public bool BlockPropertyChangedDelegate
        {
            get { return blockPropertyChangedDelegate; }
            set { blockPropertyChangedDelegate = value; }
        }

        #endregion

        #region Fields

        private double minValue = -1;
        private double maxValue = -1;
        private double spinChange = -1;
        private double value = -1;
        
        private TextBox valueTextBox;
        private bool blockPropertyChangedDelegate;

        #endregion
    }

    #endregion
}
