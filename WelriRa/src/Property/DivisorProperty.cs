/*
 * Lets the user pick a double divisor from fourteen powers of ten, 10^-7 through 10^6, in a combo
 * box. InitializeFrom loads the value from the component, and AddUIControls fills the list and
 * preselects the entry equal to that value. A selection change parses the chosen text back into
 * Value, which notifies the change delegate, and ApplyTo writes the value back.
 */
using System.Windows.Controls;
using System.Windows;

namespace WelriRa.Property
{
    /// a divisor property, chosen among the powers of 10
    class DivisorProperty : Property
    {
        #region "constructors"
        public DivisorProperty(string propertyName, string friendlyName)
            : this(propertyName, friendlyName, null, null)
        {
        }
		public DivisorProperty(string propertyName, string friendlyName, object enableDisableObject, string enableDisablePropertyName)
            : base(propertyName, friendlyName, enableDisableObject, enableDisablePropertyName)
        {
        }
		
		/// <summary>
		/// Starts at 1.0, so an instance that never calls InitializeFrom holds 1.
		/// </summary>
		double value = 1.0;
		#endregion

		#region "setup"

        public override void InitializeFrom(object component)
        {
            // If the fetched object is null or not a boxed double, the cast throws.
            value = (double)GetNestedPropertyValue(component, PropertyName);
        }

        public override void ApplyTo(object component)
        {
            SetNestedPropertyValue(component, PropertyName, value);
        }
		
		public override void AddUIControls (StackPanel stackPanel, PropertyChangedDelegate propertyChangedDelegate)
		{
			this.propertyChangedDelegate = propertyChangedDelegate;
		
			Grid grid = new Grid ();
			stackPanel.Children.Add (grid);
			
			ColumnDefinition columnDefinition = new ColumnDefinition ();
			columnDefinition.Width = System.Windows.GridLength.Auto;			
            // The "label" shared size group gives this label column the same width as other rows
            // using that group.
            columnDefinition.SharedSizeGroup = "label";
			grid.ColumnDefinitions.Add (columnDefinition);
				
			grid.ColumnDefinitions.Add (new ColumnDefinition ());

            AddLabel(grid, FriendlyName);

            ComboBox comboBox = new ComboBox();
            grid.Children.Add(comboBox);
            Grid.SetColumn(comboBox, 1);
            comboBox.Style = (Style)Application.Current.FindResource("ComboBoxStyle");
			comboBox.VerticalAlignment = VerticalAlignment.Center; // need this in case the height of the combobox is more than the height of the row

            double thisValue;
            // Builds the powers of ten from their exponents, starting at 0.0000001 and
            // stopping at 1000000. Each is shown zero-padded, e.g. 1 as "0000001.0000000".
            for (int exponent = -7; exponent <= 6; exponent++)
            {
                // Each entry is stored as text, e.g. exponent 6 gives "1000000.0000000". It is
                // parsed back so the comparison below uses the same number that selecting this
                // text would later store.
                string text = string.Format("{0:0000000.0000000}", System.Math.Pow(10.0, exponent));
                thisValue = double.Parse(text);
                comboBox.Items.Add(text);
                // Exact equality, so a loaded value that is not one of these fourteen, such as
                // 2.0, selects nothing here.
                if (value == thisValue)
                {
                    comboBox.SelectedIndex = comboBox.Items.Count - 1;
                }
            }

            if (comboBox.SelectedItem == null)
            {
                // Matches an existing item because the items are strings in the same format. Only
                // the displayed selection changes here; the value field keeps whatever was loaded
                // until the user picks an entry.
                comboBox.SelectedItem = string.Format("{0:0000000.0000000}", 1.0);
            }

            // Attached only after the initial selection, so the setup above does not run the Value
            // setter or fire the change delegate.
            comboBox.SelectionChanged += this.OnSelectionChanged;


		}

        public void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox appliedTo = sender as ComboBox;
            // Items are the formatted strings added above, so the cast and parse reproduce the
            // chosen power of ten.
            Value = double.Parse((string)appliedTo.SelectedItem);
        }
        #endregion

        #region "accessors"
        /// the value of this property
        public double Value
        {
            get
            {
                return value;
            }

            set
            {
                this.value = value;
                propertyChangedDelegate();
            }
        }
        #endregion

    }
}
