/*
 * Draws an analog dial: an arc between the range settings' minimum and maximum angles, minor and
 * major tick marks just inside the arc, and value labels beside the major ticks. Settings come
 * from SetDefaults or DeSerialize, round-trip through XML attributes in Serialize, and are copied
 * by CloneFrom. Configure must run before Draw: it applies transparency, exchanges tick units with
 * the range's step sizes, and computes the square size from radius, pen width and label widths. x
 * and y mark the arc's centre, and Left and Top step back by half that size. The pen, tick and
 * text settings are disposed with the face.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using WelriRa.Property;

namespace WelriRa
{
    /// <summary>
    /// Represents an analog speedometer-style face.
    /// </summary>
    public class AnalogFace : ComponentWithInputs, IDisposable
    {
        #region IDisposable Members

        public void Dispose() {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Base disposal runs first; the null checks cover settings that stay unset until
        /// SetDefaults, DeSerialize or CloneFrom runs.
        /// </summary>
        protected override void Dispose(bool disposing) {
            base.Dispose(disposing);
            if (!disposed) {
                if (disposing) {
                    if (this.arcPenSettings != null) {
                        this.arcPenSettings.Dispose();
                    }

                    if (this.minorTickSettings != null) {
                        this.minorTickSettings.Dispose();
                    }

                    if (this.majorTickSettings != null) {
                        this.majorTickSettings.Dispose();
                    }

                    if (this.textSettings != null) {
                        this.textSettings.Dispose();
                    }
                }
            }
            disposed = true;
        }

        #endregion

        #region Attribute Constants

        private const string ARC_RADIUS_ATTRIBUTE_NAME = "arcRadius";
        /// <summary>
        /// Prefixes keep the arc pen and the two tick sets apart, since all three store attributes
        /// on the same XML node.
        /// </summary>
        private const string ARC_ATTRIBUTE_NAME_PREFIX = "arc";
        private const string MINOR_TICK_ATTRIBUTE_NAME_PREFIX = "minor";
        private const string MAJOR_TICK_ATTRIBUTE_NAME_PREFIX = "major";
        private const string LABEL_OFFSET_ATTRIBUTE_NAME = "labelOffset";

        #endregion

        #region IInput Members

        [Obfuscation(Exclude = true)]
        public override string PropertiesHelpTopic {
            get {
                return WelriRa.Properties.Resources.AnalogFace_PropertiesHelpTopic;
            }
        }

        #endregion

        #region IComponent Members

        [Obfuscation(Exclude = true)]
        public override string FriendlyName {
            get {
                return WelriRa.Properties.Resources.AnalogFace_FriendlyName;
            }
        }

        public override System.Collections.Generic.IList<string> InputNames {
            get { return inputNames; }
        }

        /// <summary>
        /// Only one input exists; index 0 is the "Value" input named in the constructor.
        /// </summary>
        private enum INPUT_INDICES {
            VALUE_INPUT_INDEX,
        }

        /// <summary>
        /// Radius and label offset are required attributes; the settings objects read their own
        /// prefixed attributes from the same node.
        /// </summary>
        public override void DeSerialize(string gaugeDir, XPathNavigator componentNode) {
            base.DeSerialize(gaugeDir, componentNode);
            arcRadius = XMLTools.GetRequiredFloatAttribute(componentNode, ARC_RADIUS_ATTRIBUTE_NAME);
            labelOffset = XMLTools.GetRequiredFloatAttribute(componentNode, LABEL_OFFSET_ATTRIBUTE_NAME);
            analogRangeSettings.DeSerialize(componentNode);
            this.arcPenSettings = new PenSettings(componentNode, ARC_ATTRIBUTE_NAME_PREFIX);
            this.minorTickSettings = new AnalogTickSettings(componentNode, MINOR_TICK_ATTRIBUTE_NAME_PREFIX);
            this.majorTickSettings = new AnalogTickSettings(componentNode, MAJOR_TICK_ATTRIBUTE_NAME_PREFIX);
            this.textSettings = new GaugeTextSettings(componentNode, false);
        }
        /// <summary>
        /// Writes the same attribute names and prefixes that DeSerialize reads, so a saved face
        /// reloads with matching settings.
        /// </summary>
        public override void Serialize(string gaugeDir, XmlDocument xmlDoc, XmlNode componentNode) {
            base.Serialize(gaugeDir, xmlDoc, componentNode);
            XMLTools.AddAttribute(xmlDoc, componentNode, ARC_RADIUS_ATTRIBUTE_NAME, this.arcRadius);
            XMLTools.AddAttribute(xmlDoc, componentNode, LABEL_OFFSET_ATTRIBUTE_NAME, labelOffset);
            this.analogRangeSettings.Serialize(xmlDoc, componentNode);
            this.arcPenSettings.Serialize(xmlDoc, componentNode, ARC_ATTRIBUTE_NAME_PREFIX);
            this.minorTickSettings.Serialize(xmlDoc, componentNode, MINOR_TICK_ATTRIBUTE_NAME_PREFIX);
            this.majorTickSettings.Serialize(xmlDoc, componentNode, MAJOR_TICK_ATTRIBUTE_NAME_PREFIX);
            textSettings.Serialize(xmlDoc, componentNode);
        }

        public override void CloneFrom(Component orig) {
            // Each settings object is cloned rather than shared, and the base copy runs last.
            AnalogFace face = (AnalogFace)orig;
            this.arcRadius = face.arcRadius;
            this.labelOffset = face.labelOffset;
            this.analogRangeSettings = (AnalogRangeSettings)face.analogRangeSettings.Clone();
            this.arcPenSettings = (PenSettings)face.arcPenSettings.Clone();
            this.minorTickSettings = (AnalogTickSettings)face.minorTickSettings.Clone();
            this.majorTickSettings = (AnalogTickSettings)face.majorTickSettings.Clone();
            this.textSettings = (GaugeTextSettings)face.textSettings.Clone();
            base.CloneFrom(orig);
        }

        /// <summary>
        /// Order matters here. The current tick units go into the range's step sizes before the
        /// range is configured. When min and max are automatic, the steps the range settles on are
        /// copied back into the tick units. Size is computed only after that, because it measures
        /// the ScaleMin and ScaleMax labels the range has just fixed.
        /// </summary>
        public override void Configure(float transparency, IList<Input> inputs, IList<DataProfile> dataLogger) {
            this.ConfigureInputs(inputs, dataLogger);

            this.arcPenSettings.Configure(transparency);
            this.minorTickSettings.Configure(transparency);
            this.majorTickSettings.Configure(transparency);
            this.textSettings.Configure(transparency);

            this.analogRangeSettings.MajorStep = this.majorTickSettings.Unit;
            this.analogRangeSettings.MinorStep = this.minorTickSettings.Unit;
            this.analogRangeSettings.Configure(
                this.parent,
                this.GetLogger((int)INPUT_INDICES.VALUE_INPUT_INDEX, dataLogger),
                this.GetLoggerColumnIndex((int)INPUT_INDICES.VALUE_INPUT_INDEX, dataLogger));

            // If the auto value is enabled update the ticks and unit display setting.
            if (!this.analogRangeSettings.ManualMinAndMaxValue)
            {
                this.majorTickSettings.Unit = this.analogRangeSettings.MajorStep;
                this.minorTickSettings.Unit = this.analogRangeSettings.MinorStep;
            }

            // Sets width, height and axis offsets from the final scale and label font.
            this.ComputeWidthAndHeight();

            base.Configure(transparency, inputs, dataLogger);
        }

        public override Component CreateInstance() {
            return new AnalogFace();
        }

        public override void Draw(System.Drawing.Graphics buffer, float parentX, float parentY, System.Collections.Generic.IList<DataProfile> dataLogger, bool useTestValues) {
            // Coordinates are relative to the parent; adding its position gives the arc centre on
            // the buffer.
            float absoluteX = parentX + x;
            float absoluteY = parentY + y;

            try {
                using (Pen pen = this.arcPenSettings.Pen) {
                    // The bounding square has side 2 × radius around the centre, and the sweep is
                    // MaxAngle minus MinAngle degrees.
                    buffer.DrawArc(pen,
                        new RectangleF(absoluteX - arcRadius, absoluteY - arcRadius, arcRadius * 2, arcRadius * 2),
                        this.analogRangeSettings.MinAngle, this.analogRangeSettings.MaxAngle - this.analogRangeSettings.MinAngle);
                }
            } catch (OutOfMemoryException) { }
            // Minor ticks are drawn first so major ticks paint over them where they coincide.
            this.DrawTicks(buffer, absoluteX, absoluteY, this.minorTickSettings, false);
            this.DrawTicks(buffer, absoluteX, absoluteY, this.majorTickSettings, true);

            base.Draw(buffer, parentX, parentY, dataLogger, useTestValues);
        }

        public override void SetDefaults() {
            base.SetDefaults();
            this.arcRadius = 50;
            this.arcPenSettings = new PenSettings();
            this.arcPenSettings.SetToDefaults(1.0f, Color.White);
            this.minorTickSettings = new AnalogTickSettings();
            this.minorTickSettings.SetToDefaults(5.0f, 4.0f, 1.0f, Color.White);
            this.majorTickSettings = new AnalogTickSettings();
            this.majorTickSettings.SetToDefaults(10.0f, 8.0f, 1.0f, Color.White);
            this.labelOffset = 15;
            this.textSettings = new GaugeTextSettings();
            textSettings.SetToDefaults(false, -1, -1, "Arial", 8.0f, false, false, false, null, StringAlignment.Center, StringAlignment.Center, Color.White);
            this.analogRangeSettings.SetDefaults();
            // Placing the centre at radius + 1 keeps the default circle, radius 50 and centre 51,
            // just inside the origin.
            this.x = arcRadius + 1;
            this.y = arcRadius + 1;
        }

        #region Property Methods

        protected override void GetPropertyGroups(List<PropertyGroup> propertyGroups) {
            base.GetPropertyGroups(propertyGroups);

            this.analogRangeSettings.GetPropertyGroups(this, propertyGroups);

            PropertyGroup group = new PropertyGroup("Arc Settings");
            propertyGroups.Add(group);
            // The minimum keeps the radius positive, matching the clamp in ResizeToRect.
            group.Properties.Add(new FloatProperty("ArcRadius", "Arc Radius", 0.000001f, 1000, 1.0f));
            group.Properties.Add(new PenProperty("ArcPenSettings", "Arc"));

            group = new PropertyGroup("Tick Settings");
            propertyGroups.Add(group);
            // Both tick properties get the path to the range's manual min/max flag, which decides
            // in Configure whether tick units are overwritten.
            group.Properties.Add(new AnalogTickProperty("MajorTickSettings", "Major", this, "AnalogRangeSettings.ManualMinAndMaxValue"));
            group.Properties.Add(new AnalogTickProperty("MinorTickSettings", "Minor", this, "AnalogRangeSettings.ManualMinAndMaxValue"));
            
            group = new PropertyGroup("Label Settings");
            propertyGroups.Add(group);
            group.Properties.Add(new FloatProperty("LabelOffset", "Label Offset", -1000, 1000, 1.0f));
            group.Properties.Add(new TextProperty("TextSettings", "Label"));
        }

        public override void ResizeToRect(System.Drawing.RectangleF rect, double deltaRatioWidth
            , double deltaRatioHeight, double deltaCombinedRatio) {
            base.ResizeToRect(rect, deltaRatioWidth, deltaRatioHeight, deltaCombinedRatio);
            // The centre moves to the middle of the new rectangle; lengths scale by the combined
            // ratio, e.g. radius 50 at ratio 0.5 becomes 25.
            x = rect.Left + rect.Width /2;
            y = rect.Top +  rect.Height/2;
            arcRadius = (float)Math.Max(0.000001f, arcRadius * deltaCombinedRatio);
            labelOffset = (float)(labelOffset * deltaCombinedRatio);
            arcPenSettings.Resize(deltaCombinedRatio);
            minorTickSettings.Resize(deltaCombinedRatio);
            majorTickSettings.Resize(deltaCombinedRatio);
            textSettings.Resize(deltaRatioWidth, deltaRatioHeight, deltaCombinedRatio);
        }
        private void DrawTicks(Graphics buffer, float axisX, float axisY, AnalogTickSettings tickSettings, bool showLabel) {
            // The loop adds Unit on each pass, so a zero unit would never reach ScaleMax.
            if (tickSettings.Unit == 0.0) {
                return;
            }
            // Runs from ScaleMin to ScaleMax inclusive, so a tick lands on ScaleMax when the range
            // is a whole number of units.
            for (double tickValue = this.analogRangeSettings.ScaleMin; tickValue <= this.analogRangeSettings.ScaleMax; tickValue += tickSettings.Unit) {
                double tickPositionRatio = AnalogFace.SafeComputeRatio(this.analogRangeSettings.ScaleMin, this.analogRangeSettings.ScaleMax, ref tickValue);
                // Maps the ratio linearly into the angle range and converts degrees to radians.
                // Example: MinAngle 135, MaxAngle 405 and ratio 0.5 give 270°.
                double tickPositionRadiansAngle = (this.analogRangeSettings.MinAngle + (this.analogRangeSettings.MaxAngle - this.analogRangeSettings.MinAngle) * tickPositionRatio) * Math.PI / 180;
                // The tick runs inward from the arc's inner edge. With radius 50, pen width 1 and
                // length 8 it spans distances 41.5 to 49.5 from the centre.
                float tickPosStartX = (float)((arcRadius - arcPenSettings.Width / 2 - tickSettings.Length) * Math.Cos(tickPositionRadiansAngle));
                float tickPosStartY = (float)((arcRadius - arcPenSettings.Width / 2 - tickSettings.Length) * Math.Sin(tickPositionRadiansAngle));
                float tickPosEndX = (float)((arcRadius - arcPenSettings.Width / 2) * Math.Cos(tickPositionRadiansAngle));
                float tickPosEndY = (float)((arcRadius - arcPenSettings.Width / 2) * Math.Sin(tickPositionRadiansAngle));
                using (Pen pen = tickSettings.Pen) {
                    buffer.DrawLine(pen, axisX + tickPosStartX, axisY + tickPosStartY, axisX + tickPosEndX, axisY + tickPosEndY);
                }
                if (showLabel) {
                    // Labels sit at radius − labelOffset from the centre, 35 with the defaults,
                    // and a negative offset moves them outside the arc.
                    float labelPositionX = (float)((arcRadius - labelOffset) * Math.Cos(tickPositionRadiansAngle));
                    float labelPositionY = (float)((arcRadius - labelOffset) * Math.Sin(tickPositionRadiansAngle));
                    using (Font font = textSettings.Font) {
                        using (Brush brush = this.textSettings.Brush) {
                            using (StringFormat stringFormat = textSettings.StringFormat) {
                                buffer.DrawString(tickValue.ToString(), font, brush, axisX + labelPositionX, axisY + labelPositionY, stringFormat);
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #endregion

        #region Accessors

        [Obfuscation(Exclude = true)]
        public override string XmlNodeName {
            get { return WelriRa.Properties.Resources.AnalogFace_XmlNodeName; }
        }

        [Obfuscation(Exclude = true)]
        public override string Description {
            get { return WelriRa.Properties.Resources.AnalogFace_Description; }
        }

        [Obfuscation(Exclude = true)]
        public override float Left {
            // x is the arc centre and axisX is half the width, so this yields the left edge.
            get { return this.x - this.axisX; }
        }

        [Obfuscation(Exclude = true)]
        public override float Top {
            get { return this.y - this.axisY; }
        }

        [Obfuscation(Exclude = true)]
        public override bool HasAFixedAspectRatio {
            get { return true; }
        }

        [Obfuscation(Exclude = true)]
        public override bool HasValidSettings {
            get {
                // When the range needs no value input, the face is valid without one; otherwise
                // the base input checks apply.
                if (!analogRangeSettings.NeedsValueInput) {
                    return true;
                }
                return base.HasValidSettings;
            }
        }

        #endregion

        #region Members
        public float ArcRadius {
            get { return arcRadius; }
            set { arcRadius = value; }
        }

        [Obfuscation(Exclude = true)]
        public PenSettings ArcPenSettings {
            get { return arcPenSettings; }
        }

        [Obfuscation(Exclude = true)]
        public AnalogTickSettings MinorTickSettings {
            get { return minorTickSettings; }
        }

        [Obfuscation(Exclude = true)]
        public AnalogTickSettings MajorTickSettings {
            get { return majorTickSettings; }
        }

        [Obfuscation(Exclude = true)]
        public float LabelOffset {
            get { return labelOffset; }
            set { labelOffset = value; }
        }

        [Obfuscation(Exclude = true)]
        public GaugeTextSettings TextSettings {
            get { return textSettings; }
        }

        [Obfuscation(Exclude = true)]
        public AnalogRangeSettings AnalogRangeSettings {
            get { return analogRangeSettings; }
        }

        #endregion

        #region Member Functions

        private void ComputeWidthAndHeight() {
            float maxLabelWidth = 0;
            // A 1×1 bitmap at 96 dpi serves only as a surface for measuring text.
            using (Bitmap bitmap = new Bitmap(1, 1, System.Drawing.Imaging.PixelFormat.Format32bppPArgb)) {
                using (Graphics graphics = Graphics.FromImage(bitmap)) {
                    using (Font font = this.textSettings.Font) {
                        bitmap.SetResolution(96, 96);
                        ImageManager.SetGraphicsOptions(graphics);
                        SizeF scaleMinStringSize = graphics.MeasureString(this.analogRangeSettings.ScaleMin.ToString(), font);
                        SizeF scaleMaxStringSize = graphics.MeasureString(this.analogRangeSettings.ScaleMax.ToString(), font);
                        maxLabelWidth = Math.Max(scaleMinStringSize.Width, scaleMaxStringSize.Width);
                    }
                }
            }
            // Label overhang is added only where half a label is wider than labelOffset. Example:
            // radius 50, pen 1, widest label 40 and offset 15 give 100 + 2 + 2 × 5 = 112.
            width = arcRadius * 2 + arcPenSettings.Width * 2 + Math.Max(0, maxLabelWidth / 2.0f - labelOffset) * 2;
            // The face is square, with its axis at the centre, 56 in the example above.
            height = width;
            axisX = width / 2;
            axisY = height / 2;
        }

        #endregion
        public AnalogFace() {
            // inputNames is static, so every instance writes the same shared entry.
            inputNames[0] = "Value";
        }

        ~AnalogFace() {
            // The finalizer passes false, so managed settings objects are left alone.
            Dispose(false);
        }

        private bool disposed;

        // Shared properties
        private float arcRadius = -1;
        private float labelOffset = -1;

        // Arc Settings
        private PenSettings arcPenSettings;

        // Tick Mark Settings
        private AnalogTickSettings minorTickSettings;
        private AnalogTickSettings majorTickSettings;

        // Label Settings
        private GaugeTextSettings textSettings;

        // Analog range - min, max and color range
        private AnalogRangeSettings analogRangeSettings = new AnalogRangeSettings();

        /// <summary>
        /// Remain −1 until ComputeWidthAndHeight runs in Configure, so Left and Top are only
        /// meaningful afterwards.
        /// </summary>
        float axisX = -1;
        float axisY = -1;

        private static string[] inputNames = new string[1];
    }
}
