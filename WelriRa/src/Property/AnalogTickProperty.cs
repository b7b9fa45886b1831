/*
 * Groups three child editors under one tick name: a double unit, a float length and a pen. Each
 * child's path is the given property name plus ".Unit", ".Length" or ".PenSettings", so each reads
 * and writes its own sub-member of the component. Every setup call is forwarded to the children in
 * the same order: unit, length, pen.
 */
using System.Windows.Controls;
using System.Windows;

namespace WelriRa.Property
{
    /// a tick property for analog tick marks
    public class AnalogTickProperty : Property
    {
        #region "constructors"
        public AnalogTickProperty(string propertyName, string friendlyNamePrefix)
            : this(propertyName, friendlyNamePrefix, null, null)
        {
        }
		public AnalogTickProperty(string propertyName, string friendlyNamePrefix, object enableDisableObject, string enableDisablePropertyName)
            : base(propertyName, friendlyNamePrefix + " Tick", enableDisableObject, enableDisablePropertyName)
        {
            // Only the unit editor gets the enable/disable object and property name. Its upper
            // bound is float.MaxValue even though the editor holds a double.
            unitProperty = new DoubleProperty(propertyName + ".Unit", FriendlyName + " Unit", 0, float.MaxValue, 1.0, enableDisableObject, enableDisablePropertyName);
            // The lower bound of 0.000001 keeps the length strictly above zero.
            lengthProperty = new FloatProperty(propertyName + ".Length", FriendlyName + " Length", 0.000001f, 1000.0f, 1.0f);
			penProperty = new PenProperty(propertyName + ".PenSettings", FriendlyName);
        }
        #endregion

        #region "setup"

        public override void InitializeFrom(object component)
        {
            unitProperty.InitializeFrom(component);
            lengthProperty.InitializeFrom (component);
			penProperty.InitializeFrom (component);
		}

        public override void ApplyTo(object component)
        {
            unitProperty.ApplyTo(component);
			lengthProperty.ApplyTo (component);
			penProperty.ApplyTo(component);
		}
		
		public override void AddUIControls (StackPanel stackPanel, PropertyChangedDelegate propertyChangedDelegate)
		{
			// The children get the delegate directly. This stored copy is only for members of the
			// base class that read propertyChangedDelegate.
			this.propertyChangedDelegate = propertyChangedDelegate;
		
			unitProperty.AddUIControls(stackPanel, propertyChangedDelegate);
			lengthProperty.AddUIControls(stackPanel, propertyChangedDelegate);
			penProperty.AddUIControls(stackPanel, propertyChangedDelegate);
		}
        #endregion

		#region "private"
        DoubleProperty unitProperty;
		FloatProperty lengthProperty;
        PenProperty penProperty;
		#endregion
    }
}
