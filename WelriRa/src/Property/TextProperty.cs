/*
 * Edits the font and color of one text setting on a component. The font is kept as eight separate
 * values, each read by InitializeFrom from a member under PropertyName and written back by ApplyTo
 * in the same order. The color is handed to a nested ColorProperty rooted at PropertyName plus
 * ".ColorSettings". AddUIControls shows a button carrying the font face that opens a modal
 * FontChooser given this instance, then adds the color editor beneath it with the same change
 * delegate. Every setter calls that delegate, and FontFace also refreshes the button text.
 */
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace WelriRa.Property
{
    #region Classes

    public class TextProperty : Property
    {
        #region Constructors

        public TextProperty(string propertyName, string friendlyNamePrefix)
            : this(propertyName, friendlyNamePrefix, null, null)
        {
        }

        /// <summary>
        /// Rebuilds the base settings from the other instance's fields, then copies the eight font
        /// values through CopyValuesFrom; the color state of other is not copied, and the new
        /// instance's own ColorProperty is filled only by InitializeFrom.
        /// </summary>
        public TextProperty(TextProperty other)
            : this(other.propertyName, other.friendlyName, other.enableDisableObject, other.enableDisablePropertyName)
        {
            CopyValuesFrom(other);
        }

        /// <summary>
        /// The friendly name gets " Font" appended, so a prefix "Title" is shown as "Title Font".
        /// </summary>
        public TextProperty(string propertyName, string friendlyNamePrefix, object enableDisableObject, string enableDisablePropertyName)
            : base(propertyName, friendlyNamePrefix + " Font", enableDisableObject, enableDisablePropertyName)
        {
            // Runs after the base constructor, so FriendlyName is already set; for a property
            // named "Header" the color editor works on "Header.ColorSettings" and is labeled with
            // this property's FriendlyName.
            colorProperty = new ColorProperty(propertyName + ".ColorSettings", FriendlyName);
        }

        #endregion

        #region Methods

        #region Methods - Overrides

        /// <summary>
        /// Copies all fields from the other TextProperty instance to this one. This ensures that the UI contents also
        /// get updated if applicable.
        /// </summary>
        /// <param name="other">TextProperty instance to copy all fields from.</param>
        public void CopyValuesFrom(TextProperty other)
        {
            fontFace = other.fontFace;
            fontSize = other.fontSize;
            bold = other.bold;
            italic = other.italic;
            underline = other.underline;
            direction = other.direction;
            align = other.align;
            vAlign = other.vAlign;

            // The delegate and the button are set by AddUIControls, so a copy made before the UI
            // exists only changes the fields; after that, one delegate call reports all eight
            // values at once and the button text is refreshed.
            if (propertyChangedDelegate != null)
            {
                propertyChangedDelegate();
                if (fontButton != null)
                {
                    fontButton.Content = fontFace;
                }
            }
        }

        public override void InitializeFrom(object component)
        {
            // We have "wrapper" properties forwarding to the current font, so get only them and reconstitute the font.
            fontFace = (string)GetNestedPropertyValue(component, PropertyName + ".FontFace");
            // FontSize is unboxed as float and the style flags as bool, so the component's members
            // must have exactly these types or the cast throws.
            fontSize = (float)GetNestedPropertyValue(component, PropertyName + ".FontSize");
            bold = (bool)GetNestedPropertyValue(component, PropertyName + ".Bold");
            italic = (bool)GetNestedPropertyValue(component, PropertyName + ".Italic");
            underline = (bool)GetNestedPropertyValue(component, PropertyName + ".Underline");
            // Direction is read as a nullable StringFormatFlags, so a null value from the
            // component is kept as null.
            direction = (StringFormatFlags?) GetNestedPropertyValue(component, PropertyName + ".Direction");
            align = (StringAlignment)GetNestedPropertyValue(component, PropertyName + ".Align");
            vAlign = (StringAlignment)GetNestedPropertyValue(component, PropertyName + ".VAlign");

            // Initialize the color property.
            colorProperty.InitializeFrom(component);
        }

        public override void ApplyTo(object component)
        {
            // Set all properties again
            SetNestedPropertyValue(component, PropertyName + ".FontFace", fontFace);
            // Writes the values back in the same order InitializeFrom read them, each under
            // PropertyName plus its member name, e.g. "Header.FontSize".
            SetNestedPropertyValue(component, PropertyName + ".FontSize", fontSize);
            SetNestedPropertyValue(component, PropertyName + ".Bold", bold);
            SetNestedPropertyValue(component, PropertyName + ".Italic", italic);
            SetNestedPropertyValue(component, PropertyName + ".Underline", underline);
            SetNestedPropertyValue(component, PropertyName + ".Direction", direction);
            SetNestedPropertyValue(component, PropertyName + ".Align", align);
            SetNestedPropertyValue(component, PropertyName + ".VAlign", vAlign);

            // Apply the color property.
            colorProperty.ApplyTo(component);
        }

        public override void AddUIControls(StackPanel stackPanel, PropertyChangedDelegate propertyChangedDelegate)
        {
            // Stored so the setters and CopyValuesFrom can report changes; the same delegate goes
            // to the color editor below, so font and color edits reach the same listener.
            this.propertyChangedDelegate = propertyChangedDelegate;

            // Prepare a row based grid with a shared label size group.
            Grid grid = new Grid();
            stackPanel.Children.Add(grid);
            ColumnDefinition colDef = new ColumnDefinition();
            colDef.Width = GridLength.Auto;
            colDef.SharedSizeGroup = "label";
            grid.ColumnDefinitions.Add(colDef);
            grid.ColumnDefinitions.Add(new ColumnDefinition());

            // Add label and simple font chooser dialog.
            AddLabel(grid, FriendlyName);
            // The button shows the current font face as its content and is kept in a field so
            // FontFace and CopyValuesFrom can update that text later.
            fontButton = new Button();
            grid.Children.Add(fontButton);
            Grid.SetColumn(fontButton, 1);
            fontButton.Click += OnFontButtonClicked;
            fontButton.VerticalAlignment = VerticalAlignment.Center;
            fontButton.VerticalContentAlignment = VerticalAlignment.Center;
            fontButton.HorizontalContentAlignment = HorizontalAlignment.Center;
            fontButton.MinWidth = 50;
            fontButton.Content = fontFace;

            // Add UI for color changing.
            colorProperty.AddUIControls(stackPanel, propertyChangedDelegate);
        }

        /// <summary>
        /// Handles the Clicked event of the small button which opens the font selection modal.
        /// </summary>
        public void OnFontButtonClicked(object sender, RoutedEventArgs e)
        {
            // Show modal FontChooser asking for font change.
            FontChooser chooser = new FontChooser(this);
            // ShowDialog blocks until the chooser closes; the chooser receives this instance, and
            // the button text follows any FontFace assignment through its setter.
            chooser.ShowDialog();
        }

        #endregion

        #endregion

        #region Properties

        public string FontFace
        {
            get { return fontFace; }
            // Besides storing the face, the setter updates the button text once the UI exists, so
            // the button shows the last assigned face.
            set { fontFace = value; if (fontButton != null) { fontButton.Content = fontFace; } propertyChangedDelegate(); }
        }

        public float FontSize
        {
            get { return fontSize; }
            // This and each setter below store the value and call the change delegate, even when
            // the value is unchanged.
            set { fontSize = value; propertyChangedDelegate(); }
        }

        public bool Bold
        {
            get { return bold; }
            set { bold = value; propertyChangedDelegate(); }
        }

        public bool Italic
        {
            get { return italic; }
            set { italic = value; propertyChangedDelegate(); }
        }

        public bool Underline
        {
            get { return underline; }
            set { underline = value; propertyChangedDelegate(); }
        }

        public StringFormatFlags? Direction
        {
            get { return direction; }
            set { direction = value; propertyChangedDelegate(); }
        }

        public StringAlignment Align
        {
            get { return align; }
            set { align = value; propertyChangedDelegate(); }
        }

        public StringAlignment VAlign
        {
            get { return vAlign; }
            set { vAlign = value; propertyChangedDelegate(); }
        }

        #endregion

        #region Fields

        private string fontFace;
        /// <summary>
        /// Starts at -1 until InitializeFrom or CopyValuesFrom assigns a size.
        /// </summary>
        private float fontSize = -1;
        private bool bold;
        private bool italic;
        private bool underline;

        /// <summary>
        /// Nullable, so a missing direction is carried through InitializeFrom, ApplyTo and
        /// CopyValuesFrom as null.
        /// </summary>
        private StringFormatFlags? direction;
        private StringAlignment align;
        private StringAlignment vAlign;

        /// <summary>
        /// Created in the constructor and never replaced; InitializeFrom, ApplyTo and AddUIControls
        /// forward to it after handling the font values.
        /// </summary>
        private ColorProperty colorProperty;
        private Button fontButton;

        #endregion
    }

    #endregion
}
