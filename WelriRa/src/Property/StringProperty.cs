/*
 * Edits a single string member of a component: InitializeFrom copies the value found at
 * PropertyName into the value field, AddUIControls shows it as a labeled text box, and ApplyTo
 * writes the field back. Setting Value stores the string and calls the delegate that AddUIControls
 * stored, so each edit is reported to whoever built the UI.
 */
using System.Windows;
using System.Windows.Controls;

namespace WelriRa.Property
{
    #region Classes

    public class StringProperty : Property
    {
        #region Constructors

        public StringProperty(string propertyName, string friendlyName, bool acceptsReturn)
            : this(propertyName, friendlyName, acceptsReturn, null, null)
        {
        }

        public StringProperty(string propertyName, string friendlyName, bool acceptsReturn, object enableDisableObject, string enableDisablePropertyName)
            : base(propertyName, friendlyName, enableDisableObject, enableDisablePropertyName)
        {
            // Stored only to be handed to AddTextBox when the UI is built.
            this.acceptsReturn = acceptsReturn;
        }

        #endregion

        #region Methods

        #region Methods - Overrides

        public override void InitializeFrom(object component)
        {
            // The nested value is cast to string, so a member of another type throws an
            // InvalidCastException here, while null passes through unchanged.
            value = (string)GetNestedPropertyValue(component, PropertyName);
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
            // The "label" shared size group lets this label column take the same width as the
            // other property grids using that group, such as DoubleProperty's, within a shared
            // size scope.
            colDef.SharedSizeGroup = "label";
            grid.ColumnDefinitions.Add(colDef);
            grid.ColumnDefinitions.Add(new ColumnDefinition());

            // Add label and text box.
            AddLabel(grid, FriendlyName);
            // The text box is given the member name "Value", which is the property below, not a
            // piece of text.
            AddTextBox(grid, "Value", acceptsReturn);
        }

        #endregion

        #endregion

        #region Properties

        public string Value
        {
            get { return value; }
            // Every assignment calls the delegate, even one that sets the same string again.
            set { this.value = value; propertyChangedDelegate(); }
        }

        #endregion

        #region Fields

        private bool acceptsReturn;
        private string value;

        #endregion
    }

    #endregion
}
