using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

// This file declares a float property suitable for use with the "Edit One Property" window.
namespace WelriRa.Property {
	public class FloatProperty : Property {
		# region member variables
		float			minValue				= -1;
		float			maxValue				= -1;
		float			spinChange				= -1;
		float			value					= -1;

		TextBox			valueTextBox			= null;
		bool			blockPropertyChangedDelegate = false;

		# endregion

		# region constructors
		//********************************************************************
		/// <summary>
		/// Float constructor
		/// </summary>
		//********************************************************************
		public FloatProperty( string propertyName, string friendlyName, float minValue, float maxValue,
			float spinChange )
				: this( propertyName, friendlyName, minValue, maxValue, spinChange, null, null ) {
		}

		//********************************************************************
		/// <summary>
		/// Extended float constructor
		/// </summary>
		//********************************************************************
		public FloatProperty( string propertyName, string friendlyName, float minValue, float maxValue,
			float spinChange, object enableDisableObject, string enableDisablePropertyName )
				: base( propertyName, friendlyName, enableDisableObject, enableDisablePropertyName ) {
			this.minValue = minValue;
			this.maxValue = maxValue;
			this.spinChange = spinChange;
		}

		# endregion
		# region Property overrides
		//********************************************************************
		/// <summary>
		/// Read the value from an object using property name.
		/// </summary>
		//********************************************************************
		public override void InitializeFrom( object component ) {
			// Unboxing needs the property to hold a float exactly; a boxed double or int throws
			// InvalidCastException.
			value = ( float )GetNestedPropertyValue( component, PropertyName );
		}

		//********************************************************************
		/// <summary>
		/// Set the value on an object using property name.
		/// </summary>
		//********************************************************************
		public override void ApplyTo( object component ) {
			SetNestedPropertyValue( component, PropertyName, value );
		}

		//********************************************************************
		/// <summary>
		/// Add the label and spin controls for this property to the panel.
		/// </summary>
		//********************************************************************
		public override void AddUIControls( StackPanel stackPanel, PropertyChangedDelegate propertyChangedDelegate ) {
			this.propertyChangedDelegate = propertyChangedDelegate;

			Grid grid = new System.Windows.Controls.Grid();
			stackPanel.Children.Add( grid );

			ColumnDefinition d = new ColumnDefinition();
			d.Width = GridLength.Auto;
			// The shared size group keeps label widths equal across all property rows inside one
			// shared-size scope.
			d.SharedSizeGroup = "label";
			grid.ColumnDefinitions.Add( d );

			d = new ColumnDefinition();
			d.Width = GridLength.Auto;
			grid.ColumnDefinitions.Add( d );

			// With no width set this column takes the remaining space.
			d = new ColumnDefinition();
			grid.ColumnDefinitions.Add( d );

			d = new ColumnDefinition();
			d.Width = GridLength.Auto;
			grid.ColumnDefinitions.Add( d );

			AddLabel( grid, FriendlyName );

			// create the text control
			valueTextBox = AddSpinControl( grid, value.ToString(), OnClickDecValue, OnClickIncValue, OnValueChanged );
		}

		//********************************************************************
		/// <summary>
		/// Not present in base class, this is for properties that can be bound.
		///
		/// We're assuming that the binding will be one-way to the value.
		/// </summary>
		//********************************************************************
		public void BindValueFrom( object sourceObject, string propertyName ) {
			System.Windows.Data.Binding binding = new System.Windows.Data.Binding();
			binding.Source = sourceObject;
			binding.Path = new PropertyPath( propertyName );
			binding.Mode = System.Windows.Data.BindingMode.OneWay;
			// valueTextBox exists only after AddUIControls, so that call must come first. Bound
			// text updates still pass through OnValueChanged.
			valueTextBox.SetBinding( TextBox.TextProperty, binding );
		}
		# endregion

		# region private methods
		/// <summary>
		/// The new value is legal if it's with our min,max bounds or if it's trying to change
		/// to the min or to the max.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		private bool ValidateNewValue( float oldValue, ref float value ) {
			// Out-of-range input is clamped to the nearest limit unless the old value already sits
			// on it; then the change is rejected. With limits 0 to 10, old 3 and new -2 gives 0
			// and is accepted, but old 0 and new -2 is rejected.
			if ( value < minValue ) {
				if ( oldValue != minValue ) {
					value = minValue;
					return true;
				}
				return false;
			}
			if ( value > maxValue ) {
				if ( oldValue != maxValue ) {
					value = maxValue;
					return true;
				}
				return false;
			}

			return true;
		}

		# endregion

		# region Event handlers
		//********************************************************************
		/// <summary>
		/// Event handler for textbox text entry
		/// </summary>
		//********************************************************************
		public void OnValueChanged( object sender, System.Windows.Controls.TextChangedEventArgs e ) {
			// special case where they're typing in a negative sign and our min is < 0
			if ( minValue < 0 && valueTextBox.Text.Trim().Equals( "-" ) ) {
				valueTextBox.Text = "-1";
				valueTextBox.CaretIndex = valueTextBox.Text.Length;
				e.Handled = true;
				return;
			}

			float i = -1;
			// On a failed parse or a rejected value the stored value is written back, which raises
			// this handler again with text that parses.
			if ( !float.TryParse( valueTextBox.Text, out i ) || !ValidateNewValue( value, ref i ) ) {
				valueTextBox.Text = value.ToString();
				e.Handled = true;
				return;
			}

			if ( i != float.Parse( valueTextBox.Text ) ) {
				valueTextBox.Text = i.ToString();
				valueTextBox.CaretIndex = valueTextBox.Text.Length;
				e.Handled = true;
				return;
			}

			this.Value = i;
		}

		//********************************************************************
		/// <summary>
		/// Event handler for the dec value button
		/// </summary>
		//********************************************************************
		public void OnClickDecValue( object sender, System.Windows.RoutedEventArgs e ) {
			// By the time we get here, the number should be a valid float
			float i = float.Parse( valueTextBox.Text );
			// The step is spinChange times SpinMultiplier, so 0.5 with a multiplier of 4 moves by
			// 2.
			float j = i - ( spinChange * SpinMultiplier );

			// do not change past the min, max
			if ( ValidateNewValue( i, ref j ) ) {
				// Setting Text raises OnValueChanged, which stores the value and reports the
				// change. At a limit the step is rejected, so neither the text nor the timer
				// changes.
				valueTextBox.Text = j.ToString();
				ConditionallySpeedUpTimer( sender );
			}
		}

		//********************************************************************
		/// <summary>
		/// Event handler for the inc value button
		/// </summary>
		//********************************************************************
		public void OnClickIncValue( object sender, System.Windows.RoutedEventArgs e ) {
			// By the time we get here, the number should be a valid float
			float i = float.Parse( valueTextBox.Text );
			float j = i + ( spinChange * SpinMultiplier );

			// do not change past the min, max
			if ( ValidateNewValue( i, ref j ) ) {
				valueTextBox.Text = j.ToString();
				ConditionallySpeedUpTimer( sender );
			}
		}
		# endregion

		# region public properties
		public float Value {
			get { return value; }
			set {
				this.value = value;

				// When blocked, the value is still stored and only the report to the window is
				// skipped.
				if ( !blockPropertyChangedDelegate ) {
					propertyChangedDelegate();
				}
			}
		}

		public bool BlockPropertyChangedDelegate {
			get { return blockPropertyChangedDelegate; }
			set { blockPropertyChangedDelegate = value; }
		}
		# endregion
	}
}
