/*
 * Draws a rectangular bar gauge. The bar fills a share of its width or height in proportion to one
 * input value that lies between a minimum and a maximum. The fill uses a linear gradient between
 * two colors. DeSerialize or SetDefaults supplies size, range, direction and colors. Configure
 * then fixes the gradient's end points for the chosen direction. Draw takes either the test value
 * or the live logged value, turns it into a ratio and fills the matching part of the bar. The
 * gradient always spans the whole bar, so a partly filled bar shows only the start of the
 * gradient.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Reflection;
using System.Xml;
using System.Xml.XPath;
using WelriRa.Property;

namespace WelriRa
{
   public class Bar : ComponentWithInputs
   {
      #region Constructors

      public Bar() {}

      ~Bar() {
         Dispose(false);
      }

      #endregion

      #region IDisposable
 
      public new void Dispose() {
         Dispose(true);
         GC.SuppressFinalize(this);
      }
 
      protected override void Dispose(bool disposing) {
         base.Dispose(disposing);
         if(!disposed) {
            disposed = true;
         }
      }

      #endregion

      #region Component Overrides
      
      [Obfuscation(Exclude=true)]
      public override string PropertiesHelpTopic {
         get { return Properties.Resources.Bar_PropertiesHelpTopic; }
      }

      [Obfuscation(Exclude=true)]
      public override string FriendlyName {
         get { return Properties.Resources.Bar_FriendlyName; }
      }
      
      /// <summary>
      /// Shared by every Bar: one input named "Value", filled in by the static constructor.
      /// </summary>
      public override IList<string> InputNames {
         get { return inputNames; }
      }
      
      /// <summary>
      /// Every attribute here is required. The direction is read as text and parsed after the
      /// colors have loaded.
      /// </summary>
      public override void DeSerialize(string gaugeDir, XPathNavigator componentNode) {
         base.DeSerialize(gaugeDir, componentNode);

         width = XMLTools.GetRequiredFloatAttribute(componentNode, WIDTH_ATTRIBUTE_NAME);
         height =  XMLTools.GetRequiredFloatAttribute(componentNode, HEIGHT_ATTRIBUTE_NAME);
         minValue = XMLTools.GetRequiredDoubleAttribute(componentNode, MIN_VALUE_ATTRIBUTE_NAME);
         maxValue = XMLTools.GetRequiredDoubleAttribute(componentNode, MAX_VALUE_ATTRIBUTE_NAME);

         string directionString = XMLTools.GetRequiredStringAttribute(componentNode, DIRECTION_ATTRIBUTE_NAME);
         
         // Deserialize our start and end colors.
         startColorSettings =  new ColorSettings(componentNode, START_COLOR_ATTRIBUTE_NAME_PREFIX);
         endColorSettings =  new ColorSettings(componentNode, END_COLOR_ATTRIBUTE_NAME_PREFIX);

         // Convert our direction string to its Direction enum
         try {
            // direction.GetType() is only used to name the Direction enum. The match ignores case,
            // so "lefttoright" is accepted. Enum.Parse also accepts numeric text, such as "3" for
            // BottomToTop. Any parse failure is rethrown with the bad text in the message.
            direction = (Direction)Enum.Parse(direction.GetType(), directionString, true);
         } catch (Exception) {
            throw new Exception("Invalid bar direction string '" + directionString + "'");
         }

         // Test rendering starts with the value at the top of the range.
         testValue = maxValue;
      }
      
      public override void Serialize(string gaugeDir, XmlDocument xmlDoc, XmlNode componentNode) {
         // Serialize our bass class.
         base.Serialize(gaugeDir, xmlDoc, componentNode);

         // Serialize us
         XMLTools.AddAttribute(xmlDoc, componentNode, WIDTH_ATTRIBUTE_NAME, width);
         XMLTools.AddAttribute(xmlDoc, componentNode, HEIGHT_ATTRIBUTE_NAME, height);
         XMLTools.AddAttribute(xmlDoc, componentNode, MIN_VALUE_ATTRIBUTE_NAME, minValue);
         XMLTools.AddAttribute(xmlDoc, componentNode, MAX_VALUE_ATTRIBUTE_NAME, maxValue);
         XMLTools.AddAttribute(xmlDoc, componentNode, DIRECTION_ATTRIBUTE_NAME, Enum.GetName(direction.GetType(), direction));

         startColorSettings.Serialize(xmlDoc, componentNode, START_COLOR_ATTRIBUTE_NAME_PREFIX);
         endColorSettings.Serialize(xmlDoc, componentNode, END_COLOR_ATTRIBUTE_NAME_PREFIX);
      }
      
      /// <summary>
      /// The cast throws for any other component type. The start and end colors are cloned, not
      /// shared, before the base class copies its fields.
      /// </summary>
      public override void CloneFrom(Component orig) {

         Bar origSub = (Bar)orig;

         width = origSub.width;
         height = origSub.height;
         minValue = origSub.minValue;
         maxValue = origSub.maxValue;
         direction = origSub.direction;
         testValue = origSub.testValue;

         // Clone our ColorSettings instances.
         startColorSettings = (ColorSettings)origSub.startColorSettings.Clone();
         endColorSettings = (ColorSettings)origSub.endColorSettings.Clone();

         // Clone our base class.
         base.CloneFrom(orig);
      }
      
      /// <summary>
      /// The gradient end points live in the bar's local coordinates, because Draw translates to
      /// the bar's position before filling.
      /// </summary>
      public override void Configure(float transparency, IList<Input> inputs, IList<DataProfile> dataLogger) {

         // Configure our pen settings.
         startColorSettings.Configure(transparency);
         endColorSettings.Configure(transparency);

         startPoint = new PointF(0, 0);
         endPoint = new PointF(0, 0);
         
         switch(direction) {
            
            // Each gradient runs from one pixel outside the near edge to the far edge. For a
            // 75-wide LeftToRight bar, that is (-1, 0) to (75, 0).
            case Direction.LeftToRight:
               startPoint = new PointF(-1, 0);
               endPoint = new PointF(width, 0);
               break;
            
            case Direction.RightToLeft:
               startPoint = new PointF(width, 0);
               endPoint = new PointF(-1, 0);
               break;
            
            case Direction.TopToBottom:
               startPoint = new PointF(0, -1);
               endPoint = new PointF(0, height);
               break;
            
            case Direction.BottomToTop:
               startPoint = new PointF(0, height);
               endPoint = new PointF(0, -1);
               break;
         }
         
         // Call our base class companion.
         base.Configure(transparency, inputs, dataLogger);
      }

      public override Component CreateInstance() {
         return new Bar();
      }
      
      /// <summary>
      /// Takes the current logged value of the single input as the test value, then lets the base
      /// class set its own.
      /// </summary>
      public override void InitializeTestValues(IList<Input> inputs, IList<DataProfile> dataLogger) {
         testValue = GetLoggerValue((int)INPUT_INDICES.VALUE_INPUT_INDEX, dataLogger);
         
         // Let our base class initialize its test values as well.
         base.InitializeTestValues(inputs, dataLogger);
      }

      public override void Draw(Graphics buffer, float parentX, float parentY, IList<DataProfile> dataLogger, bool useTestValues) {
         
         // The test value is used when there is no data logger or test values are requested;
         // otherwise the live value of input 0 is used.
         double val = 0;
         if(dataLogger == null || useTestValues) {
            val = testValue;
         } else {
            val = GetLoggerValue((int)INPUT_INDICES.VALUE_INPUT_INDEX, dataLogger);
         }
         
         // val is passed by reference. The returned ratio scales the filled length: a ratio of 0.4
         // on a 75-wide LeftToRight bar fills 30 units from the left.
         double ratio = SafeComputeRatio(minValue, maxValue, ref val);

         float renderObjectX = parentX + x;
         float renderObjectY = parentY + y;
         
         float rectX = -1;
         float rectY = -1;
         float rectWidth = -1;
         float rectHeight = -1;
         switch(direction) {
            
            case Direction.LeftToRight:
               rectX = 0;
               rectY = 0;
               rectWidth = (float)(width * ratio);
               rectHeight = height;
               break;
            
            // The fill grows from the right edge. With width 75 and ratio 0.4, rectWidth is 30 and
            // rectX is 75 - 30 = 45.
            case Direction.RightToLeft:
               rectWidth = (float)(width * ratio);
               rectHeight = height;
               rectX = width - rectWidth; // Stays against the right border.
               rectY = 0;
               break;
            
            case Direction.TopToBottom:
               rectX = 0;
               rectY = 0;
               rectWidth = width;
               rectHeight = (float)(height * ratio);
               break;
            
            // The fill grows upward. With height 25 and ratio 0.2, rectHeight is 5 and rectY is
            // 20.
            case Direction.BottomToTop:
               rectWidth = width;
               rectHeight = (float)(height * ratio);
               rectX = 0;
               rectY = height - rectHeight;
               break;
         }
         
         // Moves the origin to the bar's position so the local rectangle and gradient points
         // apply. The finally block undoes the move even if the fill throws, so base.Draw and
         // later drawing see the original transform.
         buffer.TranslateTransform(renderObjectX, renderObjectY);
         try
         {
            // The colors are built from each setting's alpha and RGB parts after Configure has
            // applied the transparency. The brush is disposed after the single fill.
            using (Brush brush = new LinearGradientBrush(startPoint, endPoint, Color.FromArgb(startColorSettings.Alpha, startColorSettings.Red, startColorSettings.Green, startColorSettings.Blue), Color.FromArgb(endColorSettings.Alpha, endColorSettings.Red, endColorSettings.Green, endColorSettings.Blue)))
            {
               buffer.FillRectangle(brush, new RectangleF(rectX, rectY, rectWidth, rectHeight));
            }
         }
         finally
         {
            buffer.TranslateTransform(-renderObjectX, -renderObjectY);
         }

         // Let our base class do the rest:
         base.Draw(buffer, parentX, parentY, dataLogger, useTestValues);
      }

      /// <summary>
      /// A 75 by 25 bar over 0..100, shading red to blue left to right. The test value is 100, the
      /// top of the range.
      /// </summary>
      public override void SetDefaults() {
         base.SetDefaults();

         width = 75.0f;
         height = 25.0f;

         minValue = 0.0d;
         maxValue = 100.0d;

         startColorSettings = new ColorSettings();
         startColorSettings.SetToDefaults(Color.Red);
         endColorSettings = new ColorSettings();
         endColorSettings.SetToDefaults(Color.Blue);

         direction = Direction.LeftToRight;

         testValue = maxValue;
      }

      /// <summary>
      /// Each entry's first string names a public property declared in this class. Width and height
      /// are limited to 0.000001..2000. The value range and the test value use
      /// MinDoubleDataValue..MaxDoubleDataValue.
      /// </summary>
      protected override void GetPropertyGroups(List<PropertyGroup> propertyGroups) {
         base.GetPropertyGroups(propertyGroups);
         
         PropertyGroup group = new PropertyGroup("Size Settings");
         propertyGroups.Add(group);

         group.Properties.Add(new FloatProperty("Width", "Width", 0.000001F, 2000, 1));
         group.Properties.Add(new FloatProperty("Height", "Height", 0.000001F, 2000, 1));
      
         group = new PropertyGroup("Range Settings");
         propertyGroups.Add(group);
     
         group.Properties.Add(new DoubleProperty("MinValue", "Min Value", MinDoubleDataValue, MaxDoubleDataValue, 1));
         group.Properties.Add(new DoubleProperty("MaxValue", "Max Value", MinDoubleDataValue, MaxDoubleDataValue, 1));
         
         group = new PropertyGroup("Gradient Settings"); 
         propertyGroups.Add(group);

         group.Properties.Add(new EnumProperty("BarDirection", "Direction"));
         group.Properties.Add(new ColorProperty("StartColorSettings", "Start"));
         group.Properties.Add(new ColorProperty("EndColorSettings", "End"));
         
         group = new PropertyGroup("Test Settings");
         propertyGroups.Add(group);
      
         group.Properties.Add(new DoubleProperty("TestValue", "Test Value", MinDoubleDataValue, MaxDoubleDataValue, 1));
      }
      
      [Obfuscation(Exclude=true)]
      public override string XmlNodeName {
         get { return Properties.Resources.Bar_XmlNodeName; }
      }

      [Obfuscation(Exclude=true)]
      public override string Description {
         get { return Properties.Resources.Bar_Description; }
      }
      #endregion

      #region Private Members
      
      private const string WIDTH_ATTRIBUTE_NAME = "width";
      private const string HEIGHT_ATTRIBUTE_NAME = "height";
      private const string MIN_VALUE_ATTRIBUTE_NAME = "minValue";
      private const string MAX_VALUE_ATTRIBUTE_NAME = "maxValue";
      private const string START_COLOR_ATTRIBUTE_NAME_PREFIX = "start";
      private const string END_COLOR_ATTRIBUTE_NAME_PREFIX = "end";
      private const string DIRECTION_ATTRIBUTE_NAME = "direction";
      
      /// <summary>
      /// Maps the bar's single input to its index in inputNames and in the GetLoggerValue calls.
      /// </summary>
      private enum INPUT_INDICES {
                                   VALUE_INPUT_INDEX = 0
                                };
      private static string[] inputNames;

      /// <summary>
      /// Runs once per type, so every Bar shares the same one-entry name array.
      /// </summary>
      static Bar() {
         inputNames = new string[1];
         inputNames[(int)INPUT_INDICES.VALUE_INPUT_INDEX] = "Value";
      }
      
      private bool disposed = false;
      private ColorSettings startColorSettings;
      private ColorSettings endColorSettings;
      private double minValue = -1;
      private double maxValue = -1;
      private Direction direction;

      // Gradient brush fields.
      private PointF startPoint;
      private PointF endPoint;

      // Test fields
      private double testValue;

      #endregion

      #region Gauge Properties

      /// <summary>
      /// DeSerialize and Serialize read and write these values by member name, so renaming a member
      /// changes the XML they accept and produce.
      /// </summary>
      [Obfuscation(Exclude=true)]
      public enum Direction { LeftToRight = 0,
                              RightToLeft = 1,
                              TopToBottom = 2,
                              BottomToTop = 3
                            }

      [Obfuscation(Exclude=true)]
      public double MinValue {
         get { return minValue; }
         set { minValue = value; }
      }
      
      [Obfuscation(Exclude=true)]
      public double MaxValue {
         get { return maxValue; }
         set { maxValue = value; }
      }

      [Obfuscation(Exclude=true)]
      public ColorSettings StartColorSettings {
         get { return startColorSettings; }
      }
      
      [Obfuscation(Exclude=true)]
      public ColorSettings EndColorSettings {
         get { return endColorSettings; }
      }

      [Obfuscation(Exclude=true)]
      public Direction BarDirection {
         get { return direction; }
         set { direction = value; }
      }
      
      [Obfuscation(Exclude=true)]
      public double TestValue {
         get { return testValue; }
         set { testValue = value; }
      }
      
      #endregion
   }
}
