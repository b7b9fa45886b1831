/*
 * Draws an ellipse outline on a gauge and keeps its two radii and its pen settings in step with
 * the gauge XML. The values come from DeSerialize or SetDefaults. Configure then derives the
 * bounding size and center offsets from the radii and pen width. Draw strokes the ellipse around
 * the (x, y) point, so x and y mark the center. Left and Top turn that center back into a top-left
 * corner. Unlike the arc, ResizeToRect scales each radius by its own axis ratio, so a circle can
 * become an ellipse.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Xml;
using System.Xml.XPath;
using WelriRa.Property;

namespace WelriRa
{
   internal class EllipseComponent : Component
   {
      #region Constructors

      public EllipseComponent() {}

      ~EllipseComponent() {
         Dispose(false);
      }

      #endregion

      #region IDisposable
 
      public new void Dispose() {
         Dispose(true);
         GC.SuppressFinalize(this);
      }
 
      /// <summary>
      /// The base class is disposed first. The flag makes repeated calls do nothing, and the pen
      /// settings are released only on an explicit Dispose, not from the finalizer.
      /// </summary>
      protected override void Dispose(bool disposing) {
         base.Dispose(disposing);
         if(!disposed) {
            if(disposing) {
               if(penSettings != null)
                  penSettings.Dispose();
            }
            disposed = true;
         }
      }

      #endregion

      #region Component Overrides

      [Obfuscation(Exclude=true)]
      public override string PropertiesHelpTopic {
         get { return Properties.Resources.EllipseComponent_PropertiesHelpTopic;  }
      }
      
      [Obfuscation(Exclude=true)]
      public override string FriendlyName {
         get { return Properties.Resources.EllipseComponent_FriendlyName; }
      }
      
      /// <summary>
      /// The base class reads its attributes first. Both radii are required, and the pen settings
      /// read unprefixed attributes from the same node.
      /// </summary>
      public override void DeSerialize(string gaugeDir, XPathNavigator componentNode) {
         base.DeSerialize(gaugeDir, componentNode);

         horizontalRadius = XMLTools.GetRequiredFloatAttribute(componentNode, HORIZONTAL_RADIUS_ATTRIBUTE_NAME);
         verticalRadius = XMLTools.GetRequiredFloatAttribute(componentNode, VERTICAL_RADIUS_ATTRIBUTE_NAME);

         penSettings = new PenSettings(componentNode, null);
      }
      
      public override void Serialize(string gaugeDir, XmlDocument xmlDoc, XmlNode componentNode) {
         // Serialize our base class.
         base.Serialize(gaugeDir, xmlDoc, componentNode);

         // Serialize us
         XMLTools.AddAttribute(xmlDoc, componentNode, HORIZONTAL_RADIUS_ATTRIBUTE_NAME, horizontalRadius);
         XMLTools.AddAttribute(xmlDoc, componentNode, VERTICAL_RADIUS_ATTRIBUTE_NAME, verticalRadius);

         penSettings.Serialize(xmlDoc, componentNode, null);
      }
      
      public override void CloneFrom(Component orig) {

         EllipseComponent origSub = (EllipseComponent)orig;

         horizontalRadius = origSub.horizontalRadius;
         verticalRadius = origSub.verticalRadius;
         
         // Clone our PenSettings instances.
         penSettings = (PenSettings)origSub.penSettings.Clone();
         
         // Clone our base class.
         base.CloneFrom(orig);
      }
      
      /// <summary>
      /// The pen width is added on every side so the stroke fits inside the bounds. With radii 10
      /// and 20 and pen width 1, width is 22, height is 42, and the center offsets are 11 and 21.
      /// The base call comes last, after width and height are set.
      /// </summary>
      public override void Configure(float transparency, IList<Input> inputs, IList<DataProfile> dataLogger) {

         // Configure our pen settings.
         penSettings.Configure(transparency);

         width = horizontalRadius*2 + penSettings.Width*2;
         height = verticalRadius*2 + penSettings.Width*2;
         axisX = width/2;
         axisY = height/2;

         // Call our base class companion.
         base.Configure(transparency, inputs, dataLogger);
      }
      
      public override Component CreateInstance() {
         return new EllipseComponent();
      }
      
      /// <summary>
      /// x and y are the center, offset by the parent's position.
      /// </summary>
      public override void Draw(Graphics buffer, float parentX, float parentY, IList<DataProfile> dataLogger, bool useTestValues) {
         
         float renderObjectX = parentX + x;
         float renderObjectY = parentY + y;

         using(Pen pen = penSettings.Pen)
         {
            // The bounding box has sides 2*horizontalRadius by 2*verticalRadius, with its corner
            // one radius up and left of the center.
            buffer.DrawEllipse(pen, renderObjectX - horizontalRadius, renderObjectY - verticalRadius, horizontalRadius * 2, verticalRadius * 2);
         }

         // Let our base class do the rest:
         base.Draw(buffer, parentX, parentY, dataLogger, useTestValues);
      }
      
      /// <summary>
      /// A 10-radius circle with a 1-wide white outline. x and y are 11, so once Configure sets
      /// axisX and axisY to 22/2 = 11, Left and Top are both 0.
      /// </summary>
      public override void SetDefaults() {
         base.SetDefaults();

         horizontalRadius = 10;
         verticalRadius = 10;
         penSettings = new PenSettings();
         penSettings.SetToDefaults(1.0f, Color.White);

         x = horizontalRadius+1;
         y = verticalRadius+1;
      }
      
      protected override void GetPropertyGroups(List<PropertyGroup> propertyGroups) {
         base.GetPropertyGroups(propertyGroups);

         PropertyGroup group = new PropertyGroup("Ellipse Settings"); 
         propertyGroups.Add(group);

         group.Properties.Add(new FloatProperty("HorizontalRadius", "Horizontal Radius", 0.000001F, 2000, 1));
         group.Properties.Add(new FloatProperty("VerticalRadius", "Vertical Radius", 0.000001F, 2000, 1));
         group.Properties.Add(new PenProperty("PenSettings", "Outline"));
      }
      
      /// <summary>
      /// The center moves to the middle of the target rectangle. The horizontal radius scales by
      /// the width ratio and the vertical radius by the height ratio, each kept above zero by the
      /// floor. The pen scales by the combined ratio.
      /// </summary>
      public override void ResizeToRect(RectangleF rect, double deltaRatioWidth, double deltaRatioHeight, double deltaCombinedRatio) {
         base.ResizeToRect(rect, deltaRatioWidth, deltaRatioHeight, deltaCombinedRatio);
         
         x = rect.Left + rect.Width/2;
         y = rect.Top + rect.Height/2;
         horizontalRadius = (float)Math.Max(0.000001F, horizontalRadius * deltaRatioWidth);
         verticalRadius = (float)Math.Max(0.000001F, verticalRadius * deltaRatioHeight);

         // Resize our penSettings.
         penSettings.Resize(deltaCombinedRatio);
      }

      [Obfuscation(Exclude=true)]
      public override string XmlNodeName {
         get { return Properties.Resources.EllipseComponent_XmlNodeName; }
      }
      
      [Obfuscation(Exclude=true)]
      public override string Description {
         get { return Properties.Resources.EllipseComponent_Description; }
      }
      #endregion

      #region Private Members
      
      private const string HORIZONTAL_RADIUS_ATTRIBUTE_NAME = "horizontalRadius"; 
      private const string VERTICAL_RADIUS_ATTRIBUTE_NAME = "verticalRadius";

      private bool disposed = false;
      private PenSettings penSettings;
      private float horizontalRadius = -1;
      private float verticalRadius = -1;
      /// <summary>
      /// Set by Configure to half the bounding size; they stay -1 until Configure has run.
      /// </summary>
      private float axisX = -1; // Points that represents the center of the ellipse, relative to the top-left corner.
      private float axisY = -1;

      #endregion

      #region Gauge Properties
      
      /// <summary>
      /// x is the center, so the left edge is the center minus half the configured width.
      /// </summary>
      [Obfuscation(Exclude=true)]
      public override float Left {
        get { return x - axisX; }
      }
      
      [Obfuscation(Exclude=true)]
      public override float Top {
        get { return y - axisY; }
      }
      
      [Obfuscation(Exclude=true)]
      public float HorizontalRadius {
        get {return horizontalRadius;}
        set {horizontalRadius = value;}
      }
      
      [Obfuscation(Exclude=true)]
      public float VerticalRadius {
        get {return verticalRadius;}
        set {verticalRadius = value;}
      }
      
      [Obfuscation(Exclude=true)]
      public PenSettings PenSettings  {
        get { return penSettings; }
      }
      
      #endregion
   }
}
