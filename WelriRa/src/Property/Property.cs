/*
 * Base for each editor row in the property window. A subclass copies one setting out of a
 * component in InitializeFrom, builds WPF controls in AddUIControls and writes back in ApplyTo.
 * The helpers here read and write settings by dotted property paths through reflection, build
 * labels, text boxes and spin controls, and bind controls' IsEnabled to another object's property.
 * Spin buttons share per-instance acceleration state: a press resets it, and repeated clicks may
 * shorten the repeat interval and double the step multiplier that subclasses read.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows;
using System.Windows.Data;
using System.Reflection;

namespace WelriRa.Property
{
    public abstract class Property
    {
        protected String propertyName;
        protected String friendlyName;
        /// <summary>
        /// Source and property name for the IsEnabled binding; both must be non-null for controls
        /// to be bound.
        /// </summary>
        protected Object enableDisableObject;
        protected String enableDisablePropertyName;

        /// <summary>
        /// Change callback passed to AddUIControls; subclasses store it there and call it after
        /// edits.
        /// </summary>
        protected PropertyChangedDelegate propertyChangedDelegate;
        /// <summary>
        /// Spin acceleration state, reset on each button press by OnPreviewMouseDownSpinButton.
        /// </summary>
        protected DateTime spinTimerIntervalChangeTime;
        protected int speedUpCount;
        protected int spinMultiplier = 1;

        public Property(String propertyName, String friendlyName, object enableDisableObject, String enableDisablePropertyName)
        {
            this.propertyName = propertyName;
            this.friendlyName = friendlyName;
            this.enableDisableObject = enableDisableObject;
            this.enableDisablePropertyName = enableDisablePropertyName;
        }

        public abstract void InitializeFrom(Object component);
        public abstract void ApplyTo(Object component);
        public abstract void AddUIControls(StackPanel stackPanel,
                                           PropertyChangedDelegate propertyChangedDelegate);

        /// <summary>
        /// Walks a dotted path through public properties: for "Gauge.Name" it reads
        /// component.Gauge, then that object's Name. A missing segment gives a null PropertyInfo
        /// and the call throws, as does a null value partway along.
        /// </summary>
        protected Object GetNestedPropertyValue(Object component, String propertyPath)
        {
            Object value = component;
            foreach (String pathComponent in propertyPath.Split('.'))
            {
                value = value.GetType().GetProperty(pathComponent).GetValue(value, null);
            }
            return value;
        }

        /// <summary>
        /// Reads every segment but the last, then sets the last one on the object reached: for
        /// "A.B.C" it reads A, then B, and sets C on B.
        /// </summary>
        protected void SetNestedPropertyValue(Object component, String propertyPath, object value)
        {
            Object container = component;
            String[] propertyPathComponents = propertyPath.Split('.');
            int componentCount = 0;
            foreach (String pathComponent in propertyPathComponents)
            {
                componentCount++;
                PropertyInfo propertyInfo = container.GetType().GetProperty(pathComponent);
                if (componentCount == propertyPathComponents.Length)
                {
                    propertyInfo.SetValue(container, value, null);
                    break;
                }
                container = propertyInfo.GetValue(container, null);
            }
        }

        protected void BindEnabledDisabled(FrameworkElement element)
        {
            // With no source or property name the element keeps its own IsEnabled.
            if (enableDisableObject != null && enableDisablePropertyName != null)
            {
                Binding binding = new Binding();
                binding.Source = enableDisableObject;
                binding.Path = new System.Windows.PropertyPath(enableDisablePropertyName);
                binding.Mode = BindingMode.OneWay;
                element.SetBinding(UIElement.IsEnabledProperty, binding);
            }
        }

        protected TextBlock AddLabel(Grid grid, String label)
        {
            TextBlock textBlock = new TextBlock();
            grid.Children.Add(textBlock);
            Grid.SetColumn(textBlock, 0);
            // TextBlockStyle must be in the application resources; FindResource throws when the
            // key is not found.
            textBlock.Style = (Style)Application.Current.FindResource("TextBlockStyle");

            textBlock.Text = label + ":";
            textBlock.Margin = new Thickness(4, 4, 4, 4);
            textBlock.VerticalAlignment = VerticalAlignment.Center;

            BindEnabledDisabled(textBlock);

            return textBlock;
        }

        /// <summary>
        /// This creates a TextBox, which is bound TwoWay to the propertyPath of the Property object.
        /// </summary>
        protected TextBox AddTextBox(Grid grid, String propertyPath, bool acceptsReturn)
        {
            TextBox textBox = new TextBox();
            grid.Children.Add(textBox);
            Grid.SetColumn(textBox, 1);
            textBox.Style = (Style)Application.Current.FindResource("TextBoxStyle");
            textBox.Margin = new Thickness(0);
            textBox.AcceptsReturn = acceptsReturn;
            textBox.VerticalAlignment = VerticalAlignment.Center;

            BindEnabledDisabled(textBox);

            Binding binding = new Binding();
            // The source is this Property, so propertyPath names a property of the subclass, such
            // as ImagePath.
            binding.Source = this;
            binding.Path = new System.Windows.PropertyPath(propertyPath);
            binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            binding.Mode = BindingMode.TwoWay;
            textBox.SetBinding(TextBox.TextProperty, binding);

            return textBox;
        }

        protected TextBox AddSpinControl(Grid grid, String initialValue, RoutedEventHandler onClickDecValue,
                                        RoutedEventHandler onClickIncValue, TextChangedEventHandler onValueChanged)
        {
            RepeatButton decValueButton = new RepeatButton();
            grid.Children.Add(decValueButton);
            Grid.SetColumn(decValueButton, 1);
            // Hold time in milliseconds before repeating begins; the repeat interval itself is set
            // on each press.
            decValueButton.Delay = 500;
            decValueButton.PreviewMouseDown += OnPreviewMouseDownSpinButton;
            decValueButton.Click += onClickDecValue;
            decValueButton.VerticalAlignment = VerticalAlignment.Center;
            decValueButton.Content = "-";

            BindEnabledDisabled(decValueButton);

            TextBox valueTextBox = new TextBox();
            grid.Children.Add(valueTextBox);
            Grid.SetColumn(valueTextBox, 2);
            valueTextBox.Style = (Style)Application.Current.FindResource("TextBoxStyle");
            valueTextBox.Margin = new Thickness(0);
            // Text is set before the TextChanged handler is attached, so the initial value does
            // not run it.
            valueTextBox.Text = initialValue;
            valueTextBox.TextChanged += onValueChanged;
            valueTextBox.VerticalAlignment = VerticalAlignment.Center;
            valueTextBox.HorizontalContentAlignment = HorizontalAlignment.Right;

            BindEnabledDisabled(valueTextBox);

            RepeatButton incValueButton = new RepeatButton();
            grid.Children.Add(incValueButton);
            Grid.SetColumn(incValueButton, 3);
            incValueButton.Delay = 500;
            incValueButton.PreviewMouseDown += OnPreviewMouseDownSpinButton;
            incValueButton.Click += onClickIncValue;
            incValueButton.VerticalAlignment = VerticalAlignment.Center;
            incValueButton.Content = "+";

            BindEnabledDisabled(incValueButton);

            // The minus button's width follows the plus button's actual width so both buttons
            // match.
            Binding binding = new Binding();
            binding.Source = incValueButton;
            binding.Path = new System.Windows.PropertyPath("ActualWidth");
            binding.Mode = BindingMode.OneWay;
            decValueButton.SetBinding(FrameworkElement.WidthProperty, binding);

            return valueTextBox;
        }

        /// <summary>
        /// Runs on each repeated click. When the Seconds part of the time since the last change is
        /// 1 or more, the interval drops to 30% (at least 1 ms) and every second speed-up doubles
        /// the multiplier. From 250 ms: 75, 22, 6, 1, with multiplier 1, 2, 2, 4.
        /// </summary>
        protected void ConditionallySpeedUpTimer(object sender)
        {
            DateTime now = DateTime.Now;
            if ((now - this.spinTimerIntervalChangeTime).Seconds >= 1)
            {
                this.speedUpCount++;
                RepeatButton repeatButton = (RepeatButton)sender;
                repeatButton.Interval = (int)(Math.Max(1, repeatButton.Interval * 0.3));
                if ((this.speedUpCount % 2) == 0)
                {
                    this.spinMultiplier *= 2;
                }
                this.spinTimerIntervalChangeTime = now;
            }
        }

        /// <summary>
        /// Each press sets the interval back to 250 ms and clears the count and multiplier, so
        /// acceleration starts over.
        /// </summary>
        public void OnPreviewMouseDownSpinButton(object sender, System.Windows.Input.MouseEventArgs e)
        {
            RepeatButton repeatButton = (RepeatButton)sender;
            repeatButton.Interval = 250;
            this.speedUpCount = 0;
            this.spinMultiplier = 1;
            this.spinTimerIntervalChangeTime = DateTime.Now;
        }

        public String PropertyName
        {
            get
            {
                return propertyName;
            }
            set 
            {
                propertyName = value;
            }
        }

        public String FriendlyName
        {
            get
            {
                return friendlyName;
            }
            set
            {
                friendlyName = value;
            }
        }

        /// <summary>
        /// Step factor used by subclasses in their spin handlers; it stays 1 until a held button
        /// speeds up.
        /// </summary>
        public int SpinMultiplier
        {
            get
            {
                return this.spinMultiplier;
            }
        }


        /// <summary>
        /// Argument-free callback telling the owner that a value changed.
        /// </summary>
        public delegate void PropertyChangedDelegate();
    }
}
