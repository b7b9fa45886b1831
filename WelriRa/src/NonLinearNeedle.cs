/*
 * Draws a gauge needle as a straight line pointing out from a center point. Its angle comes
 * piecewise-linearly from a table of value/angle steps placed between the range's minimum and
 * maximum. The component's x and y are the center, and Configure makes the bounds a square of side
 * twice the length around it. Geometry and options are stored as XML attributes, while the range,
 * step and pen settings serialize themselves. Draw takes the test value or the current logger
 * value, optionally wraps it, finds the bracketing step pair, interpolates the angle and strokes
 * the line between the offset and length radii.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Xml;
using System.Xml.XPath;

namespace WelriRa
{
    internal class NonLinearNeedle : ComponentWithInputs, IDisposable
    {
        private const string LENGTH_ATTRIBUTE_NAME = "length";
        private const string OFFSET_ATTRIBUTE_NAME = "offset";
        private const string LOOP_ATTRIBUTE_NAME = "loop";
        /// <summary>
        /// Position of the single input in inputNames; the same index selects the logger value in
        /// Draw, Configure and InitializeTestValues.
        /// </summary>
        private enum INPUT_INDICES { VALUE_INPUT_INDEX };
        private static string[] inputNames;
        private bool disposed;
        /// <summary>
        /// Holds -1 until DeSerialize, SetDefaults or CloneFrom assigns it; Configure derives the
        /// width and height from it.
        /// </summary>
        private float length = -1;
        private float offset;
        private bool loop;
        private AnalogRangeSettings analogRangeSettings = new AnalogRangeSettings();
        private AnalogStepSettings analogStepSettings;
        private PenSettings penSettings;
        private double testValue;

        static NonLinearNeedle()
        {
            inputNames = new string[1];
            inputNames[(int)INPUT_INDICES.VALUE_INPUT_INDEX] = "Value";
        }

        public NonLinearNeedle() : base()
        {            
        }

        ~NonLinearNeedle()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The base class is disposed on every call, but the pen settings are released only once,
        /// and only on the explicit Dispose path, not from the finalizer.
        /// </summary>
        override protected void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (!disposed)
            {
                // Dispose of stuff
                if ((disposing) && (penSettings != null))
                {
                    penSettings.Dispose();
                }

                // Flag that Dispose has already been called.
                disposed = true;
            }
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        override public string PropertiesHelpTopic
        {
            get { return WelriRa.Properties.Resources.NonLinearNeedle_PropertiesHelpTopic; }
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        override public string FriendlyName
        {
            get { return WelriRa.Properties.Resources.NonLinearNeedle_FriendlyName; }
        }

        override public IList<string> InputNames
        {
            get { return inputNames; }
        }

        override public void DeSerialize(string gaugeDir, XPathNavigator componentNode)
        {
            base.DeSerialize(gaugeDir, componentNode);

            // Length must be present in the node, while offset and loop fall back to 0 and false.
            length = XMLTools.GetRequiredFloatAttribute(componentNode, LENGTH_ATTRIBUTE_NAME);
            offset = XMLTools.GetFloatAttribute(componentNode, OFFSET_ATTRIBUTE_NAME, 0f).Value;
            loop = XMLTools.GetBoolAttribute(componentNode, LOOP_ATTRIBUTE_NAME, false).Value;

            analogRangeSettings.DeSerialize(componentNode);
            analogStepSettings = new AnalogStepSettings(componentNode);
            penSettings = new PenSettings(componentNode, null);
        }

        override public void Serialize(string gaugeDir, XmlDocument xmlDoc, XmlNode componentNode)
        {
            base.Serialize(gaugeDir, xmlDoc, componentNode);

            XMLTools.AddAttribute(xmlDoc, componentNode, LENGTH_ATTRIBUTE_NAME, length);
            XMLTools.AddAttribute(xmlDoc, componentNode, OFFSET_ATTRIBUTE_NAME, offset);
            XMLTools.AddAttribute(xmlDoc, componentNode, LOOP_ATTRIBUTE_NAME, loop);

            analogRangeSettings.Serialize(xmlDoc, componentNode);
            analogStepSettings.Serialize(xmlDoc, componentNode);
            penSettings.Serialize(xmlDoc, componentNode, null);
        }

        /// <summary>
        /// The settings objects are cloned rather than shared, so editing the copy leaves the
        /// original unchanged. This class's own fields are copied before the base class state.
        /// </summary>
        override public void CloneFrom(Component orig)
        {
            NonLinearNeedle origNeedle = (NonLinearNeedle)orig;

            length = origNeedle.length;
            offset = origNeedle.offset;
            loop = origNeedle.loop;
            testValue = origNeedle.testValue;
            analogRangeSettings = (AnalogRangeSettings)origNeedle.analogRangeSettings.Clone();
            analogStepSettings = (AnalogStepSettings)origNeedle.analogStepSettings.Clone();
            penSettings = (PenSettings)origNeedle.penSettings.Clone();

            base.CloneFrom(orig);
        }

        override public void Configure(float transparency, IList<Input> inputs, IList<DataProfile> dataLogger)
        {
            ConfigureInputs(inputs, dataLogger);
            penSettings.Configure(transparency);

            // Binds the range settings to the logger and column that feed the value input.
            analogRangeSettings.Configure(parent, GetLogger((int)INPUT_INDICES.VALUE_INPUT_INDEX, dataLogger), GetLoggerColumnIndex((int)INPUT_INDICES.VALUE_INPUT_INDEX, dataLogger));

            // The needle can point anywhere around the center, so the bounds are a square with
            // side twice the length; for example, length 50 gives 100 by 100.
            width = length * 2;
            height = width;

            base.Configure(transparency, inputs, dataLogger);
        }

        override public Component CreateInstance()
        {
            return new NonLinearNeedle();
        }

        override public void InitializeTestValues(IList<Input> inputs, IList<DataProfile> dataLogger)
        {
            testValue = GetLoggerValue((int)INPUT_INDICES.VALUE_INPUT_INDEX, dataLogger);
            base.InitializeTestValues(inputs, dataLogger);
        }

        override public void Draw(Graphics buffer, float parentX, float parentY, IList<DataProfile> dataLogger, bool useTestValues)
        {
            double value = 0;
            // Without a logger, or when test values are requested, the stored test value is drawn
            // instead of live data.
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
                // When looping is on, the value is adjusted against ScaleMin and ScaleMax before
                // the steps are searched.
                HandleLoopingValue(ref value, analogRangeSettings.ScaleMin, analogRangeSettings.ScaleMax);
            }

            double minValue = analogRangeSettings.ScaleMin;
            double maxValue = analogRangeSettings.ScaleMax;

            float startAngle = analogRangeSettings.MinAngle;
            float endAngle = analogRangeSettings.MaxAngle;

            // The scan narrows the range to the step pair around the value and stops at the first
            // step above it, so steps are expected in ascending value order. Take MinAngle 0,
            // MaxAngle 270, ScaleMax 100 and one step at value 20, angle 180. A value of 10 then
            // uses 0 to 180 degrees over values 0 to 20, and a value of 60 uses 180 to 270 degrees
            // over values 20 to 100.
            foreach (AnalogStepSettings.AnalogStepInfo stepInfo in analogStepSettings.Steps)
            {
                if (value >= stepInfo.stepValue)
                {
                    minValue = stepInfo.stepValue;
                    startAngle = stepInfo.stepAngle;
                }
                else
                {
                    maxValue = stepInfo.stepValue;
                    endAngle = stepInfo.stepAngle;
                    break;
                }
            }

            double valueRatio = SafeComputeRatio(minValue, maxValue, ref value);
            // With ratio r, the 20 to 100 segment of that example gives an angle of 180 + 90 * r
            // degrees.
            double angle = startAngle + (endAngle - startAngle) * valueRatio;

            float endX1;
            float endY1;
            // The line's inner end is computed with the offset as radius and its outer end with
            // the length, both along the same angle.
            CalculatePoint(angle, offset, out endX1, out endY1);

            float endX2;
            float endY2;
            CalculatePoint(angle, length, out endX2, out endY2);

            // The pen obtained here is disposed once the line is drawn.
            using (Pen pen = penSettings.Pen)
            {
                // Each end is placed at the parent position plus the center plus that end point's
                // offset from the center.
                buffer.DrawLine(pen, parentX + x + endX1, parentY + y + endY1, parentX + x + endX2, parentY + y + endY2);
            }

            base.Draw(buffer, parentX, parentY, dataLogger, useTestValues);
        }

        override public void SetDefaults()
        {
            base.SetDefaults();

            length = 50;
            offset = 0;
            loop = false;
            analogStepSettings = new AnalogStepSettings();
            penSettings = new PenSettings();
            penSettings.SetToDefaults(1, Color.White);
            testValue = 50;
            analogRangeSettings.SetDefaults();
        }

        override protected void GetPropertyGroups(List<Property.PropertyGroup> propertyGroups)
        {
            base.GetPropertyGroups(propertyGroups);

            analogRangeSettings.GetPropertyGroups(this, propertyGroups);

            Property.PropertyGroup group = new Property.PropertyGroup("Line Settings");
            propertyGroups.Add(group);
            // Length has a tiny positive lower bound so the needle and its square bounds cannot
            // shrink to zero. The first argument of each property matches the public property it
            // edits.
            group.Properties.Add(new Property.FloatProperty("Length", "Line Length", 0.000001f, 1000, 1));
            group.Properties.Add(new Property.FloatProperty("Offset", "Line Offset", -1000, 1000, 1));
            group.Properties.Add(new Property.PenProperty("PenSettings", "Line"));

            group = new Property.PropertyGroup("Test Settings");
            propertyGroups.Add(group);
            group.Properties.Add(new Property.DoubleProperty("TestValue", "Test Value", MinDoubleDataValue, MaxDoubleDataValue, 1));
        }

        override public void ResizeToRect(RectangleF rect, double deltaRatioWidth, double deltaRatioHeight, double deltaCombinedRatio)
        {
            base.ResizeToRect(rect, deltaRatioWidth, deltaRatioHeight, deltaCombinedRatio);

            // The center is not affected.
            x = rect.Left + rect.Width / 2;
            y = rect.Top + rect.Height / 2;

            // Length and offset scale by the combined ratio, and the offset keeps its sign while
            // its magnitude never drops below 0.000001. For example, an offset of -10 with ratio
            // 0.5 becomes -5, and an offset of 0 becomes +0.000001 because zero is not negative.
            length = (float)(length * deltaCombinedRatio);
            float absOffset = Math.Abs(offset);
            absOffset = (float)Math.Max(0.000001f, absOffset * deltaCombinedRatio);
            if (offset < 0)
            {
                offset = -absOffset;
            }
            else
            {
                offset = absOffset;
            }

            penSettings.Resize(deltaCombinedRatio);
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        override public string XmlNodeName
        {
            get { return WelriRa.Properties.Resources.NonLinearNeedle_XmlNodeName; }
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        override public string Description
        {
            get { return WelriRa.Properties.Resources.NonLinearNeedle_Description; }
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        override public float Left
        {
            // Width and height are equal after Configure, so Top also uses width to place the
            // square's corner half a side from the center.
            get { return x - width / 2; }
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        override public float Top
        {
            get { return y - width / 2; }
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        override public bool HasAFixedAspectRatio
        {
            // The bounds are always a square derived from the length.
            get { return true; }
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        public AnalogStepSettings AnalogStepSettings
        {
            get { return analogStepSettings; }
            set { analogStepSettings = value; }
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        public float Length
        {
            get { return length; }
            set { length = value; }
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        public float Offset
        {
            get { return offset; }
            set { offset = value; }
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        public bool Loop
        {
            get { return loop; }
            set { loop = value; }
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        public PenSettings PenSettings
        {
            // There is no setter. The pen settings object is replaced only by DeSerialize,
            // SetDefaults and CloneFrom.
            get { return penSettings; }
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
            get { return analogRangeSettings; }
        }
    }
}
