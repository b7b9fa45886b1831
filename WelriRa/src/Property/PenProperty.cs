/*
 * Edits a pen as two child editors, a width editor and a colour editor, each bound to a dotted
 * sub-path of the given property name. Reading, applying and building controls all forward to
 * width first, then colour, using the same component or panel.
 */
using System;
using System.Windows.Controls;

namespace WelriRa.Property
{
    /// <summary>
    /// Pen editor built from width and colour editors on dotted paths: "Border" gives
    /// "Border.Width" and "Border.ColorSettings". FriendlyName already ends in " Pen".
    /// </summary>
    public class PenProperty : Property
    {
        FloatProperty widthProperty;
        ColorProperty colorProperty;

        /// <summary>
        /// Forwards null for both enable/disable arguments.
        /// </summary>
        public PenProperty(String propertyName, String friendlyNamePrefix) :
            this(propertyName, friendlyNamePrefix, null, null)
        {}

        public PenProperty(String propertyName, String friendlyNamePrefix, 
                object enableDisableObject, String enableDisablePropertyName) :
            base(propertyName, friendlyNamePrefix + " Pen", enableDisableObject, enableDisablePropertyName)
        {
            // The child editors build the controls, so they get the enable/disable source.
            widthProperty = new FloatProperty(propertyName + ".Width", this.FriendlyName + " Width", 0, 100, 1,
                enableDisableObject, enableDisablePropertyName);
            // Gets the pen's label without a suffix, so prefix "Border" yields "Border Pen" here
            // and "Border Pen Width" for width.
            colorProperty = new ColorProperty(propertyName + ".ColorSettings", this.FriendlyName,
                enableDisableObject, enableDisablePropertyName);
        }

        public override void InitializeFrom(Object component)
        {
            this.widthProperty.InitializeFrom(component);
            this.colorProperty.InitializeFrom(component);
        }

        public override void ApplyTo(Object component)
        {
            this.widthProperty.ApplyTo(component);
            this.colorProperty.ApplyTo(component);
        }

        /// <summary>
        /// Both children append to the same panel, width first, so its controls come before the
        /// colour controls.
        /// </summary>
        public override void AddUIControls(StackPanel stackPanel, PropertyChangedDelegate propertyChangedDelegate)
        {
            // Also kept on this pen, not only passed to the children.
            this.propertyChangedDelegate = propertyChangedDelegate;
            this.widthProperty.AddUIControls(stackPanel, propertyChangedDelegate);
            this.colorProperty.AddUIControls(stackPanel, propertyChangedDelegate);
        }
    }
}
