/*
 * Draws a filled pie wedge whose sweep follows one input value, scaled between the minimum and
 * maximum angles of its range settings. The radius, loop flag, range and color are read from and
 * written to a component XML node. Configure derives the bounding size and the center offsets from
 * the radius before drawing. Draw takes its value from the stored test value or from the data
 * logger, passes it through the loop handling if that is on, turns it into a ratio and fills a
 * wedge centered on x and y. Left and Top depend on the offsets that Configure sets.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;
using WelriRa.Property;
using WelriRa.Properties;

namespace WelriRa
{
    internal class AnimatedPieComponent : ComponentWithInputs, IDisposable
    {
        /// <summary>
        /// Input indices; there is one input, matching the single entry in inputNames.
        /// </summary>
        private enum INPUT_INDICES
        {
            VALUE_INPUT_INDEX = 0
        }

        private AnalogRangeSettings analogRangeSettings = new AnalogRangeSettings();
        private bool disposed;
        /// <summary>
        /// radius, axisX and axisY start at -1. Until Configure runs, axisX and axisY stay -1, so
        /// Left and Top return x + 1 and y + 1.
        /// </summary>
        private float radius = -1f;
        private float axisX = -1f;
        private float axisY = -1f;
        private bool loop;
        private ColorSettings colorSettings;
        /// <summary>
        /// Value drawn when no logger is given or test values are requested. InitializeTestValues
        /// fills it from the logger, and the TestValue property lets it be edited.
        /// </summary>
        private double testValue;
        private const string RADIUS_ATTRIBUTE_NAME = "radius";
        private const string LOOP_ATTRIBUTE_NAME = "loop";
        private static string[] inputNames;

        [System.Reflection.Obfuscation(Exclude = true)]
        public override string PropertiesHelpTopic
        {
            get { return Resources.AnimatedPieComponent_PropertiesHelpTopic; }
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        public override string FriendlyName
        {
            get { return Resources.AnimatedPieComponent_FriendlyName; }
        }

        public override IList<string> InputNames
        {
            get { return inputNames; }
        }


        /// <summary>
        /// Builds the input name array once for all instances. InputNames returns this shared array
        /// itself.
        /// </summary>
        static AnimatedPieComponent()
        {
            inputNames = new string[1];

            inputNames[0] = "Value";
        }

        public AnimatedPieComponent()
        {
        }

        ~AnimatedPieComponent()
        {
            // Do not re-create Dispose clean-up code here.
            // Calling Dispose(false) is optimal in terms of
            // readability and maintainability.
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);

            // Take this object off the finalization queue 
            // and prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);
        }

        protected override void Dispose(bool disposing)
        {
            // The base disposal runs on every call, before the disposed flag is checked.
            base.Dispose(disposing);

            // Check to see if Dispose has already been called.
            if (disposed == false)
            {
                disposed = true;
            }
        }

        public override void DeSerialize(string gaugeDir, XPathNavigator componentNode)
        {
            base.DeSerialize(gaugeDir, componentNode);

            // The radius attribute is required, while the loop attribute falls back to false.
            radius = XMLTools.GetRequiredFloatAttribute(componentNode, RADIUS_ATTRIBUTE_NAME);
            loop = XMLTools.GetBoolAttribute(componentNode, LOOP_ATTRIBUTE_NAME, false).Value;
            analogRangeSettings.DeSerialize(componentNode);
            // The color is rebuilt from the same node, replacing any earlier ColorSettings
            // instance.
            colorSettings = new ColorSettings(componentNode, null);
        }

        public override void Serialize(string gaugeDir, XmlDocument xmlDoc, XmlNode componentNode)
        {
            base.Serialize(gaugeDir, xmlDoc, componentNode);

            XMLTools.AddAttribute(xmlDoc, componentNode, RADIUS_ATTRIBUTE_NAME, radius);
            XMLTools.AddAttribute(xmlDoc, componentNode, LOOP_ATTRIBUTE_NAME, loop);
            analogRangeSettings.Serialize(xmlDoc, componentNode);
            colorSettings.Serialize(xmlDoc, componentNode, null);
        }

        public override void CloneFrom(Component orig)
        {
            // The cast throws InvalidCastException if orig is not an AnimatedPieComponent. Fields
            // owned here are copied before base.CloneFrom runs.
            AnimatedPieComponent componentOrig = (AnimatedPieComponent)orig;

            radius = componentOrig.radius;
            loop = componentOrig.loop;
            testValue = componentOrig.testValue;
            analogRangeSettings = (AnalogRangeSettings)componentOrig.analogRangeSettings.Clone();
            colorSettings = (ColorSettings)componentOrig.colorSettings.Clone();

            base.CloneFrom(orig);
        }

        public override void Configure(float transparency, IList<WelriRa.Input> inputs, IList<DataProfile> dataLogger)
        {
            ConfigureInputs(inputs, dataLogger);

            colorSettings.Configure(transparency);
            // Range settings are given the logger and column of the value input, so they read the
            // same data that Draw uses.
            analogRangeSettings.Configure(parent, GetLogger((int)INPUT_INDICES.VALUE_INPUT_INDEX, dataLogger), GetLoggerColumnIndex((int)INPUT_INDICES.VALUE_INPUT_INDEX, dataLogger));

            // The component's size is the square around the circle, and the axis offsets equal the
            // radius. For example, radius 50 gives width and height 100 and offsets 50, so Left is
            // x - 50.
            width = radius * 2;
            height = radius * 2;
            axisX = width / 2;
            axisY = height / 2;
	
            base.Configure(transparency, inputs, dataLogger);
        }

        public override Component CreateInstance()
        {
            return new AnimatedPieComponent();
        }

        public override void InitializeTestValues(IList<WelriRa.Input> inputs, IList<DataProfile> dataLogger)
        {
            testValue = GetLoggerValue((int)INPUT_INDICES.VALUE_INPUT_INDEX, dataLogger);
            base.InitializeTestValues(inputs, dataLogger);
        }
        
        public override void Draw(Graphics buffer, float parentX, float parentY, IList<DataProfile> dataLogger, bool useTestValues)
        {
            double value = 0.0;
            // A null logger forces the test value even when useTestValues is false.
            if ((dataLogger == null) || useTestValues)
            {
                value = testValue;
            }
            else
            {
                value = GetLoggerValue((int)INPUT_INDICES.VALUE_INPUT_INDEX, dataLogger);
            }

            if (loop)
            {
                // With looping on, the value goes by reference to HandleLoopingValue with the
                // scale bounds, before the ratio is computed from it.
                HandleLoopingValue(ref value, analogRangeSettings.ScaleMin, analogRangeSettings.ScaleMax);
            }

            float XPos = parentX + x;
            float YPos = parentY + y;

            // The ratio scales the angle span. With MinAngle 0, MaxAngle 360 and ratio 0.25, the
            // sweep is 90 degrees starting at 0.
            double ratio = SafeComputeRatio(analogRangeSettings.ScaleMin, analogRangeSettings.ScaleMax, ref value);
            float sweepAngle = (float)((analogRangeSettings.MaxAngle - analogRangeSettings.MinAngle) * ratio);
            using (Brush brush = new SolidBrush(colorSettings.Color))
            {
                // The bounding square has side radius * 2 and is centered on XPos, YPos. A new
                // brush is created for each draw and disposed right after the fill.
                buffer.FillPie(brush, XPos - radius, YPos - radius, radius * 2, radius * 2, analogRangeSettings.MinAngle, sweepAngle);
            }

            base.Draw(buffer, parentX, parentY, dataLogger, useTestValues);
        }

        public override void SetDefaults()
        {
            base.SetDefaults();

            // Defaults are radius 50, a white pie, test value 50 and looping off.
            radius = 50;
            loop = false;
            colorSettings = new ColorSettings();
            colorSettings.SetToDefaults(Color.White);
            testValue = 50;
            analogRangeSettings.SetDefaults();
        }
        
        protected override void GetPropertyGroups(List<PropertyGroup> propertyGroups)
        {
            base.GetPropertyGroups(propertyGroups);
            analogRangeSettings.GetPropertyGroups(this, propertyGroups);

            PropertyGroup propertyGroup = new PropertyGroup("Pie Settings");
            propertyGroups.Add(propertyGroup);
            // Radius is editable from 1e-06 to 1000 in steps of 1. The first argument of each
            // property matches a public property name of this class.
            propertyGroup.Properties.Add(new FloatProperty("Radius", "Pie Radius", 1e-06f, 1000f, 1f));
            propertyGroup.Properties.Add(new ColorProperty("ColorSettings", "Pie"));

            propertyGroup = new PropertyGroup("Test Settings");
            propertyGroups.Add(propertyGroup);
            // The test value is bounded by the shared minimum and maximum data values.
            propertyGroup.Properties.Add(new DoubleProperty("TestValue", "Test Value", MinDoubleDataValue, MaxDoubleDataValue, 1));
        }

        public override void ResizeToRect(RectangleF rect, double deltaRatioWidth, double deltaRatioHeight, double deltaCombinedRatio)
        {
            base.ResizeToRect(rect, deltaRatioWidth, deltaRatioHeight, deltaCombinedRatio);

            // x and y become the center of the target rectangle, which matches how Left and Top
            // subtract the offsets. The radius scales by the combined ratio and is floored at
            // 1e-06: 50 with ratio 1.5 gives 75, and ratio 0 gives 1e-06. The axis offsets keep
            // their old values until Configure runs again.
            x = rect.Left + rect.Width / 2.0f;
            y = rect.Top + rect.Height / 2.0f;
            radius = (float)Math.Max(1e-06f, radius * deltaCombinedRatio);
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        public override string XmlNodeName
        {
            get { return Resources.AnimatedPieComponent_XmlNodeName; }
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        public override string Description
        {
            get { return Resources.AnimatedPieComponent_Description; }
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        public override float Left
        {
            get { return x - axisX; }
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        public override float Top
        {
            get { return y - axisY; }
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        public override bool HasAFixedAspectRatio
        {
            // A circle has a single radius, so resizing keeps the aspect ratio.
            get { return true; }
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        public bool Loop
        {
            get { return loop; }
            set { loop = value; }
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        public float Radius
        {
            get { return radius; }
            // Setting Radius alone leaves width, height and the axis offsets unchanged until
            // Configure runs.
            set { radius = value; }
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        public ColorSettings ColorSettings
        {
            // Only a getter is exposed, so callers change colors through the returned settings
            // object.
            get { return colorSettings; }
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        public double TestValue
        {
            get { return testValue; }
            set { testValue = value; }
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        public AnalogRangeSettings AnalogRangeSettings
        {
            // Only a getter is exposed, so the range is edited through the returned settings
            // object.
            get { return analogRangeSettings; }
        }
    }
}
