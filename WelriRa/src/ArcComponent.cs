/*
 * Draws an arc of a circle on a gauge and keeps its start angle, end angle, radius and pen
 * settings in step with the gauge XML. The values come from DeSerialize or SetDefaults. Configure
 * then derives the bounding size and the center offset from the radius and pen width. Draw renders
 * the arc around the (x, y) point, so x and y mark the center and not a corner. Left and Top turn
 * that center back into a top-left corner. ResizeToRect recenters the arc and scales it uniformly.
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
   internal class ArcComponent : Component
   {
      #region Constructors

      public ArcComponent() {}

      ~ArcComponent() {
         Dispose(false);
      }

      #endregion

      #region IDisposable
 
      /// <summary>
      /// Hides the base Dispose and runs the virtual Dispose(true), which reaches the base class
      /// through the override below.
      /// </summary>
      public new void Dispose() {
         Dispose(true);
         GC.SuppressFinalize(this);
      }
 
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
         get { return Properties.Resources.ArcComponent_PropertiesHelpTopic;  }
      }

      [Obfuscation(Exclude=true)]
      public override string FriendlyName {
         get { return Properties.Resources.ArcComponent_FriendlyName; }
      }
      
      /// <summary>
      /// The base class reads its attributes first. The three float attributes are required, and
      /// the pen settings read unprefixed attributes from the same node.
      /// </summary>
      public override void DeSerialize(string gaugeDir, XPathNavigator componentNode) {
         base.DeSerialize(gaugeDir, componentNode);

         minAngle = XMLTools.GetRequiredFloatAttribute(componentNode, MIN_ANGLE_ATTRIBUTE_NAME);
         maxAngle = XMLTools.GetRequiredFloatAttribute(componentNode, MAX_ANGLE_ATTRIBUTE_NAME);
         radius = XMLTools.GetRequiredFloatAttribute(componentNode, RADIUS_ATTRIBUTE_NAME);

         penSettings = new PenSettings(componentNode, null);
      }
      
      public override void Serialize(string gaugeDir, XmlDocument xmlDoc, XmlNode componentNode) {
         // Serialize our bass class.
         base.Serialize(gaugeDir, xmlDoc, componentNode);

         // Serialize us
         XMLTools.AddAttribute(xmlDoc, componentNode, MIN_ANGLE_ATTRIBUTE_NAME, minAngle);
         XMLTools.AddAttribute(xmlDoc, componentNode, MAX_ANGLE_ATTRIBUTE_NAME, maxAngle);
         XMLTools.AddAttribute(xmlDoc, componentNode, RADIUS_ATTRIBUTE_NAME, radius);

         penSettings.Serialize(xmlDoc, componentNode, null);
      }
      
      /// <summary>
      /// The cast throws if orig is another component type. This class's fields are copied before
      /// the base class copies its own.
      /// </summary>
      public override void CloneFrom(Component orig) {

         ArcComponent origSub = (ArcComponent)orig;

         minAngle = origSub.minAngle;
         maxAngle = origSub.maxAngle;
         radius = origSub.radius;
         
         // Clone our PenSettings instance.
         penSettings = (PenSettings)origSub.penSettings.Clone();
         
         // Clone our base class.
         base.CloneFrom(orig);
      }
      
      /// <summary>
      /// The pen width is added on both sides so the stroke fits inside the bounds. With radius 50
      /// and pen width 1, width and height are 102 and the center offsets are 51. The base call
      /// comes last, after width and height are set.
      /// </summary>
      public override void Configure(float transparency, IList<Input> inputs, IList<DataProfile> dataLogger) {
         // Configure our pen settings.
         penSettings.Configure(transparency);

         width = radius*2 + penSettings.Width*2;
         height = width;
         axisX = width/2;
         axisY = height/2;

         // Call our base class companion.
         base.Configure(transparency, inputs, dataLogger);
      }

      public override Component CreateInstance() {
         return new ArcComponent();
      }
      
      public override void Draw(Graphics buffer, float parentX, float parentY, IList<DataProfile> dataLogger, bool useTestValues) {
         
         float renderObjectX = parentX + x;
         float renderObjectY = parentY + y;

         // An OutOfMemoryException from the draw call is swallowed, so the arc is skipped and
         // base.Draw still runs.
         try
         {
            using(Pen pen = penSettings.Pen)
            {
               // The square has side 2*radius and is centered on the render point. GDI+ takes a
               // start angle and a sweep in degrees, clockwise from the x-axis. The defaults of
               // -225 and 45 give a sweep of 270 degrees.
               buffer.DrawArc(pen, new RectangleF(renderObjectX - radius, renderObjectY - radius, radius * 2, radius * 2), minAngle, maxAngle - minAngle);
            }
         }
         catch (OutOfMemoryException)
         {
         }

         // Let our base class do the rest:
         base.Draw(buffer, parentX, parentY, dataLogger, useTestValues);
      }

      /// <summary>
      /// x and y are set to radius+1, which puts the default arc's top-left corner at 0. With
      /// radius 50 and pen width 1, x is 51, Configure gives axisX 51, and Left is 51 - 51 = 0.
      /// </summary>
      public override void SetDefaults() {
         base.SetDefaults();

         minAngle = -225.0F;
         maxAngle = 45.0F;
         radius = 50;
         penSettings = new PenSettings();
         penSettings.SetToDefaults(1, Color.White);

         x = radius+1;
         y = radius+1;
      }

      /// <summary>
      /// Each entry's first string names a public property declared in this class. Both angles
      /// share the MinAngleValue..MaxAngleValue range, and the radius is limited to 0.000001..1000.
      /// </summary>
      protected override void GetPropertyGroups(List<PropertyGroup> propertyGroups) {
         base.GetPropertyGroups(propertyGroups);

         PropertyGroup group = new PropertyGroup("Range Settings");
         propertyGroups.Add(group);
       
         group.Properties.Add(new FloatProperty("MinAngle", "Min Angle", MinAngleValue, MaxAngleValue, 1));
         group.Properties.Add(new FloatProperty("MaxAngle", "Max Angle", MinAngleValue, MaxAngleValue, 1));

         group = new PropertyGroup("Arc Settings"); 
         propertyGroups.Add(group);

         group.Properties.Add(new FloatProperty("Radius", "Arc Radius", 0.000001F, 1000, 1));
         group.Properties.Add(new PenProperty("PenSettings", "Arc"));
      }

      /// <summary>
      /// The center moves to the middle of the target rectangle. The radius and pen scale by the
      /// single combined ratio, which keeps the arc circular; the floor keeps the radius positive.
      /// </summary>
      public override void ResizeToRect(RectangleF rect, double deltaRatioWidth, double deltaRatioHeight, double deltaCombinedRatio) {
         base.ResizeToRect(rect, deltaRatioWidth, deltaRatioHeight, deltaCombinedRatio);

         x = rect.Left + rect.Width/2;
         y = rect.Top + rect.Height/2;

         radius = (float)Math.Max(0.000001F, radius * deltaCombinedRatio);

         // Resize our pen settings.
         penSettings.Resize(deltaCombinedRatio);
      }
      
      [Obfuscation(Exclude=true)]
      public override string XmlNodeName {
         get { return Properties.Resources.ArcComponent_XmlNodeName; }
      }
      
      [Obfuscation(Exclude=true)]
      public override string Description {
         get { return Properties.Resources.ArcComponent_Description; }
      }
      #endregion

      #region Private Members
      
      private const string MIN_ANGLE_ATTRIBUTE_NAME = "minAngle"; 
      private const string MAX_ANGLE_ATTRIBUTE_NAME = "maxAngle";
      private const string RADIUS_ATTRIBUTE_NAME = "radius";

      private bool disposed = false;
      private PenSettings penSettings;
      private float minAngle = -1;
      private float maxAngle = -1;
      private float radius = -1;
      /// <summary>
      /// Set by Configure to half the bounding size; they stay -1 until Configure has run.
      /// </summary>
      private float axisX = -1; // Points that represents the center of the arc, relative to the top-left corner.
      private float axisY = -1;

      #endregion

      #region Gauge Properties
      
      /// <summary>
      /// x is the arc's center, so the left edge is the center minus half the configured width.
      /// </summary>
      [Obfuscation(Exclude=true)]
      public override float Left {
        get { return x - axisX; }
      }
      
      [Obfuscation(Exclude=true)]
      public override float Top {
        get { return y - axisY; }
      }
      
      /// <summary>
      /// The arc is always a circle, so resizing keeps the aspect ratio fixed.
      /// </summary>
      [Obfuscation(Exclude=true)]
      public override bool HasAFixedAspectRatio {
        get { return true; }
      }
      
      [Obfuscation(Exclude=true)]
      public float MinAngle {
        get { return minAngle; }
        set { minAngle = value; }
      }
      
      [Obfuscation(Exclude=true)]
      public float MaxAngle {
        get { return maxAngle; }
        set { maxAngle = value; }
      }
      
      [Obfuscation(Exclude=true)]
      public float Radius {
        get {return radius;}
        set {radius = value;}
      }
      
      [Obfuscation(Exclude=true)]
      public PenSettings PenSettings  {
        get { return penSettings; }
      }
        
      #endregion
   }
}
