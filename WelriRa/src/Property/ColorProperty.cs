/*
 * A color-valued editor property: it reads a System.Drawing.Color from a component through a
 * nested property path, shows it as a swatch button in a labelled grid row, and writes it back
 * with ApplyTo. Clicking the button opens a ColorChooser on this same instance. That dialog edits
 * the color through the Color setter and, on cancel, resets it through CopyValuesFrom. The swatch
 * background is repainted from the stored color whenever values are copied or applied.
 */
using System.Windows.Controls;
using System.Windows;

namespace WelriRa.Property
{
    public class ColorProperty : Property
    {
        private System.Drawing.Color color;
        private Button colorButton;

        public ColorProperty(string propertyName, Property.PropertyChangedDelegate propertyChangedDelegate)
            : this(propertyName, null, null, null)
        {
            this.propertyChangedDelegate = propertyChangedDelegate;
        }
        
        public ColorProperty(string propertyName, string friendlyNamePrefix) :
            this(propertyName, friendlyNamePrefix, null, null)
        {
        }               

        public ColorProperty(ColorProperty other) :
            this(other.propertyName, other.friendlyName, other.enableDisableObject, other.enableDisablePropertyName)
        {
            this.CopyValuesFrom(other);
        }

        /// <summary>
        /// The base gets ".PreColor" appended to the path and " Color" appended to the label, so
        /// propertyName "Title" with prefix "Title" becomes path "Title.PreColor" labelled "Title
        /// Color".
        /// </summary>
        public ColorProperty(string propertyName, string friendlyNamePrefix, object enableDisableObject,
            string enableDisablePropertyName) :
            base(propertyName + ".PreColor", friendlyNamePrefix + " Color", enableDisableObject,
            enableDisablePropertyName)
        {
        }

        public void CopyValuesFrom(ColorProperty other)
        {
            // Only the color is copied; the name and the enable/disable settings stay as they are.
            this.color = other.color;

            // Notification and the swatch repaint happen only once a change delegate has been set,
            // as the first constructor and AddUIControls do.
            if (this.propertyChangedDelegate != null)
            {
                this.propertyChangedDelegate();

                if (this.colorButton != null && this.colorButton.IsVisible)
                {
                    this.colorButton.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(
                        this.color.A, this.color.R, this.color.G, this.color.B));
                }
            }
        }

        public override void InitializeFrom(object component)
        {
            this.color = (System.Drawing.Color)GetNestedPropertyValue(component, propertyName);
        }

        public override void ApplyTo(object component)
        {
            this.SetNestedPropertyValue(component, propertyName, this.color);

            // The swatch is repainted only while it is shown; a hidden button keeps its old brush
            // until the next copy or apply.
            if (this.colorButton != null && this.colorButton.IsVisible)
            {
                this.colorButton.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(
                    this.color.A, this.color.R, this.color.G, this.color.B));
            }
        }

        public override void AddUIControls(StackPanel stackPanel, PropertyChangedDelegate propertyChangedDelegate)
        {
            this.propertyChangedDelegate = propertyChangedDelegate;

            Grid grid = new Grid();
            stackPanel.Children.Add(grid);
            ColumnDefinition column = new ColumnDefinition();
            // Auto width plus the shared size group "label" lets the label columns of sibling rows
            // all take the width of the widest label, provided an ancestor is a shared size scope.
            column.Width = new GridLength(0, GridUnitType.Auto);
            column.SharedSizeGroup = "label";
            grid.ColumnDefinitions.Add(column);
            grid.ColumnDefinitions.Add(new ColumnDefinition());

            this.AddLabel(grid, this.friendlyName);

            // The button is kept in a field so CopyValuesFrom and ApplyTo can repaint it later.
            this.colorButton = new System.Windows.Controls.Button();
            grid.Children.Add(this.colorButton);
            Grid.SetColumn(this.colorButton, 1);
            this.colorButton.Style = (Style)System.Windows.Application.Current.FindResource("ColorButtonStyle");
            this.colorButton.Click += new RoutedEventHandler(this.OnClickColorButton);
            this.colorButton.VerticalAlignment = VerticalAlignment.Center;
            this.colorButton.Height = 22;
            this.colorButton.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(
                this.color.A, this.color.R, this.color.G, this.color.B));
            BindEnabledDisabled(this.colorButton);
        }        

        public void OnClickColorButton(object target, RoutedEventArgs e)
        {
            // Passing this instance lets the dialog edit the property directly; ShowDialog blocks
            // until the dialog closes.
            ColorChooser colorChooser = new ColorChooser(this);
            colorChooser.ShowDialog();
        }       

        public System.Drawing.Color Color
        {
            set
            {
                this.color = value;
                // Every assignment notifies, including each change coming from the color picker
                // while the dialog is open.
                this.propertyChangedDelegate();
            }
            get { return this.color; }
        }
    }
}// end namespace
