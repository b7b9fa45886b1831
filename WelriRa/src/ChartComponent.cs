/*
 * Draws a scrolling line chart of one data input inside a width by height box on a gauge. Its
 * settings are XML attributes plus a pen, copied by CloneFrom and scaled on resize; Configure
 * applies transparency to the pen before the base class sees the inputs. Draw maps each sampled
 * row to an x position by its offset in the time window and to a y position through ValueToY. It
 * draws a single flat line at the test value instead when test values are requested or no data
 * column is bound.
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
    /// <summary>
    /// A line chart of the input over the last Duration seconds up to the current replay position,
    /// like a LineChart scrolling with the video: the newest value is at the right edge, and the
    /// vertical scale runs from MinValue at the bottom to MaxValue at the top.
    /// </summary>
    public class ChartComponent : ComponentWithInputs, IDisposable
    {
        private const string WIDTH_ATTRIBUTE_NAME = "width";
        private const string HEIGHT_ATTRIBUTE_NAME = "height";
        private const string MIN_VALUE_ATTRIBUTE_NAME = "minValue";
        private const string MAX_VALUE_ATTRIBUTE_NAME = "maxValue";
        private const string DURATION_ATTRIBUTE_NAME = "duration";

        /// <summary>
        /// The single enum value, 0, is the position of "Value" in inputNames and the index passed
        /// to every logger lookup.
        /// </summary>
        private enum INPUT_INDICES
        {
            VALUE_INPUT_INDEX
        }

        private static string[] inputNames = new string[] { "Value" };

        private bool disposed;
        private double minValue;
        private double maxValue;
        private double duration;
        private PenSettings penSettings;
        private double testValue;

        public ChartComponent()
        {
        }

        /// <summary>
        /// The finalizer passes false, so the pen settings are disposed only by an explicit
        /// Dispose.
        /// </summary>
        ~ChartComponent()
        {
            Dispose(false);
        }

        /// <summary>
        /// This method hides rather than overrides the base Dispose, so it runs, and suppresses
        /// finalization, only when called through a ChartComponent reference.
        /// </summary>
        public new void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected override void Dispose(bool disposing)
        {
            // The base is disposed on every call, whatever this class's flag says; the flag guards
            // only the pen settings.
            base.Dispose(disposing);
            if (!disposed)
            {
                if (disposing && penSettings != null)
                    penSettings.Dispose();
                disposed = true;
            }
        }

        [Obfuscation(Exclude = true)]
        public override string PropertiesHelpTopic
        {
            get { return Properties.Resources.ChartComponent_PropertiesHelpTopic; }
        }

        [Obfuscation(Exclude = true)]
        public override string FriendlyName
        {
            get { return Properties.Resources.ChartComponent_FriendlyName; }
        }

        [Obfuscation(Exclude = true)]
        public override string XmlNodeName
        {
            get { return Properties.Resources.ChartComponent_XmlNodeName; }
        }

        [Obfuscation(Exclude = true)]
        public override string Description
        {
            get { return Properties.Resources.ChartComponent_Description; }
        }

        public override IList<string> InputNames
        {
            get { return inputNames; }
        }

        public override void DeSerialize(string gaugeDir, XPathNavigator componentNode)
        {
            base.DeSerialize(gaugeDir, componentNode);
            width = XMLTools.GetRequiredFloatAttribute(componentNode, WIDTH_ATTRIBUTE_NAME);
            height = XMLTools.GetRequiredFloatAttribute(componentNode, HEIGHT_ATTRIBUTE_NAME);
            minValue = XMLTools.GetRequiredDoubleAttribute(componentNode, MIN_VALUE_ATTRIBUTE_NAME);
            maxValue = XMLTools.GetRequiredDoubleAttribute(componentNode, MAX_VALUE_ATTRIBUTE_NAME);
            duration = XMLTools.GetRequiredDoubleAttribute(componentNode, DURATION_ATTRIBUTE_NAME);
            // The pen is read from the same component node; width and height are inherited fields.
            penSettings = new PenSettings(componentNode, null);
        }

        public override void Serialize(string gaugeDir, XmlDocument xmlDoc, XmlNode componentNode)
        {
            base.Serialize(gaugeDir, xmlDoc, componentNode);
            XMLTools.AddAttribute(xmlDoc, componentNode, WIDTH_ATTRIBUTE_NAME, width);
            XMLTools.AddAttribute(xmlDoc, componentNode, HEIGHT_ATTRIBUTE_NAME, height);
            XMLTools.AddAttribute(xmlDoc, componentNode, MIN_VALUE_ATTRIBUTE_NAME, minValue);
            XMLTools.AddAttribute(xmlDoc, componentNode, MAX_VALUE_ATTRIBUTE_NAME, maxValue);
            XMLTools.AddAttribute(xmlDoc, componentNode, DURATION_ATTRIBUTE_NAME, duration);
            penSettings.Serialize(xmlDoc, componentNode, null);
        }

        public override void CloneFrom(Component orig)
        {
            ChartComponent chart = (ChartComponent)orig;
            minValue = chart.minValue;
            maxValue = chart.maxValue;
            duration = chart.duration;
            testValue = chart.testValue;
            // The pen settings are copied through Clone rather than shared by reference, and
            // base.CloneFrom runs after the chart's own fields are copied.
            penSettings = (PenSettings)chart.penSettings.Clone();
            base.CloneFrom(orig);
        }

        public override void Configure(float transparency, IList<Input> inputs, IList<DataProfile> dataLogger)
        {
            penSettings.Configure(transparency);
            base.Configure(transparency, inputs, dataLogger);
        }

        public override Component CreateInstance()
        {
            return new ChartComponent();
        }

        public override void InitializeTestValues(IList<Input> inputs, IList<DataProfile> dataLogger)
        {
            // The test value is refreshed from the bound input here, replacing the one set by
            // SetDefaults or CloneFrom.
            testValue = GetLoggerValue((int)INPUT_INDICES.VALUE_INPUT_INDEX, dataLogger);
            base.InitializeTestValues(inputs, dataLogger);
        }

        /// <summary>
        /// SafeComputeRatio's result is scaled by height and measured up from the bottom edge. If
        /// it returns 0.5 for value 50 on 0 to 100, then with height 75 the point lands at top plus
        /// 37.5. The value is passed by ref.
        /// </summary>
        private float ValueToY(float top, double value)
        {
            return top + height - (float)(SafeComputeRatio(minValue, maxValue, ref value) * height);
        }

        /// <summary>
        /// Rows from Duration seconds ago to the current row are spread across the width, at most
        /// two rows per pixel. Without data a flat line shows the test value.
        /// </summary>
        public override void Draw(Graphics buffer, float parentX, float parentY, IList<DataProfile> dataLogger, bool useTestValues)
        {
            float left = parentX + x;
            float top = parentY + y;
            DataProfile logger = GetLogger((int)INPUT_INDICES.VALUE_INPUT_INDEX, dataLogger);
            int column = GetLoggerColumnIndex((int)INPUT_INDICES.VALUE_INPUT_INDEX, dataLogger);

            // The using block disposes the pen returned by PenSettings.Pen once this frame's line
            // is drawn.
            using (Pen pen = penSettings.Pen)
            {
                if (useTestValues || logger == null || column < 0)
                {
                    float testY = ValueToY(top, testValue);
                    buffer.DrawLine(pen, left, testY, left + width, testY);
                }
                else
                {
                    // The window ends at the current row and begins at the row for Duration
                    // seconds earlier, clamped to row zero. With duration 10 and a current time of
                    // 25 s, it starts at the row for 15 s.
                    int endRow = logger.CurrentRow;
                    int startRow = Math.Max(0, logger.GetRowIndexFromTime(logger.CurrentTime - duration));
                    int rowCount = endRow - startRow;
                    // An empty window draws nothing, which also keeps the x division below from
                    // dividing by zero.
                    if (rowCount > 0)
                    {
                        // Example: 1000 rows in a chart 150 wide give 1000 / 300, truncated to 3,
                        // so every third row is plotted. Fewer rows than twice the width give a
                        // step of one.
                        int step = Math.Max(1, (int)(rowCount / Math.Max(1, width * 2)));
                        List<PointF> points = new List<PointF>();
                        for (int row = startRow; row <= endRow; row += step)
                        {
                            // X follows the row's offset in the window, not its time, so rows are
                            // spaced evenly whatever their sampling interval. When the step skips
                            // endRow, the last point falls short of the right edge.
                            points.Add(new PointF(left + width * (row - startRow) / rowCount, ValueToY(top, logger.GetDataValueAtRowIndex(row, column))));
                        }
                        if (points.Count > 1)
                            buffer.DrawLines(pen, points.ToArray());
                    }
                }
            }
            // The base drawing comes after the line, so anything it draws lies on top.
            base.Draw(buffer, parentX, parentY, dataLogger, useTestValues);
        }

        public override void SetDefaults()
        {
            base.SetDefaults();
            width = 150;
            height = 75;
            minValue = 0;
            maxValue = 100;
            duration = 10;
            penSettings = new PenSettings();
            penSettings.SetToDefaults(1, Color.White);
            // Through ValueToY, the test value of 50 draws the flat test line partway up the
            // default 0 to 100 scale.
            testValue = 50;
        }

        protected override void GetPropertyGroups(List<PropertyGroup> propertyGroups)
        {
            base.GetPropertyGroups(propertyGroups);

            PropertyGroup group = new PropertyGroup("Size Settings");
            propertyGroups.Add(group);
            // The small positive lower bound keeps sizes above zero in the editor.
            group.Properties.Add(new FloatProperty("Width", "Width", 0.000001f, 2000, 1));
            group.Properties.Add(new FloatProperty("Height", "Height", 0.000001f, 2000, 1));

            group = new PropertyGroup("Chart Settings");
            propertyGroups.Add(group);
            group.Properties.Add(new DoubleProperty("MinValue", "Min Value", MinDoubleDataValue, MaxDoubleDataValue, 1));
            group.Properties.Add(new DoubleProperty("MaxValue", "Max Value", MinDoubleDataValue, MaxDoubleDataValue, 1));
            // Duration must also be positive. Draw subtracts it from the logger's current time, so
            // it is in the data's time units.
            group.Properties.Add(new DoubleProperty("Duration", "Duration (seconds)", 0.000001, 100000, 1));
            group.Properties.Add(new PenProperty("PenSettings", "Line"));

            group = new PropertyGroup("Test Settings");
            propertyGroups.Add(group);
            group.Properties.Add(new DoubleProperty("TestValue", "Test Value", MinDoubleDataValue, MaxDoubleDataValue, 1));
        }

        public override void ResizeToRect(RectangleF rect, double deltaRatioWidth, double deltaRatioHeight, double deltaCombinedRatio)
        {
            base.ResizeToRect(rect, deltaRatioWidth, deltaRatioHeight, deltaCombinedRatio);
            // The pen width is scaled by the combined ratio after the base has resized the box.
            penSettings.Resize(deltaCombinedRatio);
        }

        [Obfuscation(Exclude = true)]
        public double MinValue
        {
            get { return minValue; }
            set { minValue = value; }
        }

        [Obfuscation(Exclude = true)]
        public double MaxValue
        {
            get { return maxValue; }
            set { maxValue = value; }
        }

        [Obfuscation(Exclude = true)]
        public double Duration
        {
            get { return duration; }
            set { duration = value; }
        }

        /// <summary>
        /// This property has no setter; in the code shown, the pen settings object is replaced only
        /// by DeSerialize, SetDefaults and CloneFrom.
        /// </summary>
        [Obfuscation(Exclude = true)]
        public PenSettings PenSettings
        {
            get { return penSettings; }
        }

        [Obfuscation(Exclude = true)]
        public double TestValue
        {
            get { return testValue; }
            set { testValue = value; }
        }
    }
}
