/*
 * Edits an integer setting of a component with a minus button, a text box and a plus button,
 * keeping the value between a minimum and maximum. Typing and button clicks both end up as text in
 * the box; OnValueChanged parses and range-checks that text, clamps it by rewriting the box, and
 * stores accepted values through Value, which calls the change delegate unless blocked. The button
 * step grows while one is held, through SpinMultiplier and the timer handling of the base class.
 */
using System;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows;

namespace WelriRa.Property
{
    public class IntProperty : Property
    {
        /// <summary>
        /// Set by AddUIControls; BindValueFrom and the handlers use it, so they work only after the
        /// controls are built.
        /// </summary>
        TextBox valueTextBox;
        /// <summary>
        /// When true, Value still stores new values but skips the change delegate.
        /// </summary>
        bool blockPropertyChangedDelegate;

        public IntProperty(String propertyName, String friendlyName, int minValue, int maxValue, int spinChange) :
            this(propertyName, friendlyName, minValue, maxValue, spinChange, null, null)
        {}

        /// <summary>
        /// Defaults until the constructor assigns the limits and step; value stays -1 until
        /// InitializeFrom reads the component.
        /// </summary>
        private int minValue = -1;
        private int maxValue = -1;
        private int spinChange = -1;
        private int value = -1;

        public IntProperty(String propertyName, String friendlyName, int minValue, int maxValue, int spinChange, 
                object enableDisableObject, String enableDisablePropertyName) :
            base(propertyName, friendlyName, enableDisableObject, enableDisablePropertyName)
        {
            this.minValue = minValue;
            this.maxValue = maxValue;
            this.spinChange = spinChange;
        }

        public override void InitializeFrom(Object component)
        {
            this.value = (int)GetNestedPropertyValue(component, PropertyName);
        }

        public override void ApplyTo(Object component)
        {
            SetNestedPropertyValue(component, PropertyName, this.value);
        }

        public override void AddUIControls(StackPanel stackPanel, PropertyChangedDelegate propertyChangedDelegate)
        {
            this.propertyChangedDelegate = propertyChangedDelegate;
            // Makes this stack panel the scope in which all "label" shared-size columns get one
            // width, so labels align across rows.
            Grid.SetIsSharedSizeScope(stackPanel, true);
            Grid grid = new Grid();
            stackPanel.Children.Add(grid);
            ColumnDefinition columnDefinition;

            // Four columns matching AddSpinControl: label, minus button, stretching text box, plus
            // button.
            columnDefinition = new ColumnDefinition();
            columnDefinition.Width = GridLength.Auto;
            columnDefinition.SharedSizeGroup = "label";
            grid.ColumnDefinitions.Add(columnDefinition);
            columnDefinition = new ColumnDefinition();
            columnDefinition.Width = GridLength.Auto;
            grid.ColumnDefinitions.Add(columnDefinition);
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            columnDefinition = new ColumnDefinition();
            columnDefinition.Width = GridLength.Auto;
            grid.ColumnDefinitions.Add(columnDefinition);

            AddLabel(grid, FriendlyName);
            valueTextBox = AddSpinControl(grid, value.ToString(), OnClickDecValue, OnClickIncValue, OnValueChanged);
        }

        /// <summary>
        /// Later changes to the source property rewrite the box one way, which runs OnValueChanged
        /// when the box is visible.
        /// </summary>
        public void BindValueFrom(object sourceObject, String propertyName)
        {
            Binding binding = new Binding();
            binding.Source = sourceObject;
            binding.Path = new System.Windows.PropertyPath(propertyName);
            binding.Mode = BindingMode.OneWay;
            valueTextBox.SetBinding(TextBox.TextProperty, binding);
        }

        /// <summary>
        /// Returns true when value can be used, clamping it to the nearest bound if needed. With
        /// min 0 and max 10: 7 passes unchanged; 12 becomes 10 when the old value was 5; 12 is
        /// refused when the old value is already 10.
        /// </summary>
        private bool ValidateNewValue(int oldValue, ref int value)
        {
            if (value < minValue)
            {
                if (oldValue != minValue)
                {
                    value = minValue;
                    return true;
                }
            }
            else if (value > maxValue)
            {
                if (oldValue != maxValue)
                {
                    value = maxValue;
                    return true;
                }
            }
            else
            {
                return true;
            }
            return false;
        }

        public void OnValueChanged(object sender, TextChangedEventArgs e)
        {
            //Don't do the processing if the text box isn't visible.
            if (!this.valueTextBox.IsVisible)
            {
                return;  
            }

            // A lone minus would not parse, so when negatives are allowed it becomes -1 with the
            // caret at the end.
            if (minValue < 0 && this.valueTextBox.Text.Trim().Equals("-"))
            {
                //Handle the change to negative condition that is stdDev or holdTime
                this.valueTextBox.Text = "-1";
                this.valueTextBox.CaretIndex = this.valueTextBox.Text.Length;
                e.Handled = true;
                return;
            }

            // Range checks compare against this.value, the last stored value, not the previous
            // text.
            int value = -1;
            if (Int32.TryParse(valueTextBox.Text, out value) &&
                ValidateNewValue(this.value, ref value))
            {
                // A clamped value is written back to the box; that pass stores it.
                if (Int32.Parse(valueTextBox.Text) != value)
                {
                    valueTextBox.Text = value.ToString();
                    valueTextBox.CaretIndex = valueTextBox.Text.Length;
                }
                else
                {
                    this.Value = value;
                }
            } 
            else
            {
                // Text that doesn't parse, or is out of range while the value already sits at that
                // bound, is replaced by the stored value; this write raises TextChanged and comes
                // back through this handler.
                valueTextBox.Text = this.value.ToString();
                e.Handled = true;
            }
        }

        public void OnClickDecValue(object sender, RoutedEventArgs e)
        {
            // Steps from the text shown, not the stored value; writing the new text runs
            // OnValueChanged, which stores it. With step 1 and multiplier 4, 10 becomes 6.
            int oldValue = int.Parse(valueTextBox.Text);
            int value = oldValue - this.spinChange * this.SpinMultiplier;
            // When the value already sits at the bound nothing changes and the timer is not sped
            // up.
            if (ValidateNewValue(oldValue, ref value))
            {
                valueTextBox.Text = value.ToString();
                this.ConditionallySpeedUpTimer(sender);
            }
        }

        public void OnClickIncValue(object sender, RoutedEventArgs e)
        {
            int oldValue = int.Parse(valueTextBox.Text);
            // Same as OnClickDecValue but adding the step, clamped to maxValue the same way.
            int value = oldValue + this.spinChange * this.SpinMultiplier;
            if (ValidateNewValue(oldValue, ref value))
            {
                valueTextBox.Text = value.ToString();
                this.ConditionallySpeedUpTimer(sender);
            }
        }

        public int Value
        {
            get
            {
                return this.value;
            }
            set
            {
                // Only stores and notifies; the text box is not updated from here.
                this.value = value;
                if (!this.blockPropertyChangedDelegate)
                {
                    this.propertyChangedDelegate();
                }
            }
        }

        /// <summary>
        /// Lets a parent editor store values without each one calling the change delegate.
        /// </summary>
        public bool BlockPropertyChangedDelegate
        {
            get
            {
                return this.blockPropertyChangedDelegate;
            }
            set
            {
                this.blockPropertyChangedDelegate = value;
            }
        }
    }
}
