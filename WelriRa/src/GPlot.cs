/*
 * Draws a G-G plot from two logged inputs: lateral G moves a dot across and acceleration G moves
 * it up or down. The plot is drawn over scale rings and cross hairs. Settings come from
 * DeSerialize, from SetDefaults or from CloneFrom, and are written back by Serialize. One of these
 * must run before Configure and Draw, because both use ringPenSettings and dotColorSettings.
 * Configure applies transparency and sets the bounding size from the radius. Each Draw either
 * reads the logger or falls back to the stored test values, then draws the rings, the axes and
 * finally the dot. ResizeToRect re-centres the plot and scales its sizes, and Left and Top derive
 * the bounding box from the centre.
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
    /// G-G plot like the analysis G-Plot: concentric scale rings and cross hairs centred on (x, y),
    /// with a dot at the current lateral G (across) and acceleration G (up). The outer ring is
    /// MaxG; values beyond it are held at the edge.
    /// </summary>
    public class GPlot : ComponentWithInputs, IDisposable
    {
        private const string RADIUS_ATTRIBUTE_NAME = "radius";
        private const string MAX_G_ATTRIBUTE_NAME = "maxG";
        private const string RING_COUNT_ATTRIBUTE_NAME = "ringCount";
        private const string DOT_RADIUS_ATTRIBUTE_NAME = "dotRadius";
        private const string RING_ATTRIBUTE_NAME_PREFIX = "ring";
        private const string DOT_ATTRIBUTE_NAME_PREFIX = "dot";

        /// <summary>
        /// The numeric values 0 and 1 are used both as logger input indexes and as positions in
        /// inputNames, so the two must stay in the same order.
        /// </summary>
        private enum INPUT_INDICES
        {
            LATERAL_G_INPUT_INDEX,
            ACCELERATION_G_INPUT_INDEX
        }

        private static string[] inputNames = new string[] { "Lateral G", "Acceleration G" };

        private bool disposed;
        /// <summary>
        /// Stays -1 until DeSerialize or SetDefaults assigns it.
        /// </summary>
        private float radius = -1;
        /// <summary>
        /// Full-scale G on both axes. The outer ring and the ends of the cross hairs represent plus
        /// or minus this value.
        /// </summary>
        private double maxG;
        /// <summary>
        /// Number of equally spaced rings. A value of zero or less draws no rings but still draws
        /// the cross hairs.
        /// </summary>
        private int ringCount;
        private float dotRadius;
        private PenSettings ringPenSettings;
        private ColorSettings dotColorSettings;
        private double testLateralG;
        private double testAccelerationG;

        public GPlot()
        {
        }

        /// <summary>
        /// Passes false so the finalizer does not touch ringPenSettings, which may already have
        /// been finalized.
        /// </summary>
        ~GPlot()
        {
            Dispose(false);
        }

        /// <summary>
        /// Hides the base Dispose so that the virtual Dispose(true) runs. Suppressing finalization
        /// then stops the finalizer from repeating the work.
        /// </summary>
        public new void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposed flag means ringPenSettings is disposed at most once, even if Dispose is
        /// called repeatedly. The dot uses only a colour, so there is nothing of its own to
        /// dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (!disposed)
            {
                if (disposing && ringPenSettings != null)
                    ringPenSettings.Dispose();
                disposed = true;
            }
        }

        [Obfuscation(Exclude = true)]
        public override string PropertiesHelpTopic
        {
            get { return Properties.Resources.GPlot_PropertiesHelpTopic; }
        }

        [Obfuscation(Exclude = true)]
        public override string FriendlyName
        {
            get { return Properties.Resources.GPlot_FriendlyName; }
        }

        [Obfuscation(Exclude = true)]
        public override string XmlNodeName
        {
            get { return Properties.Resources.GPlot_XmlNodeName; }
        }

        [Obfuscation(Exclude = true)]
        public override string Description
        {
            get { return Properties.Resources.GPlot_Description; }
        }

        /// <summary>
        /// Listed in INPUT_INDICES order: lateral first, then acceleration.
        /// </summary>
        public override IList<string> InputNames
        {
            get { return inputNames; }
        }

        /// <summary>
        /// Each attribute is read as required, and the pen and colour settings are read from the
        /// attributes that carry the "ring" and "dot" prefixes.
        /// </summary>
        public override void DeSerialize(string gaugeDir, XPathNavigator componentNode)
        {
            base.DeSerialize(gaugeDir, componentNode);
            radius = XMLTools.GetRequiredFloatAttribute(componentNode, RADIUS_ATTRIBUTE_NAME);
            maxG = XMLTools.GetRequiredDoubleAttribute(componentNode, MAX_G_ATTRIBUTE_NAME);
            ringCount = XMLTools.GetRequiredInt32Attribute(componentNode, RING_COUNT_ATTRIBUTE_NAME);
            dotRadius = XMLTools.GetRequiredFloatAttribute(componentNode, DOT_RADIUS_ATTRIBUTE_NAME);
            ringPenSettings = new PenSettings(componentNode, RING_ATTRIBUTE_NAME_PREFIX);
            dotColorSettings = new ColorSettings(componentNode, DOT_ATTRIBUTE_NAME_PREFIX);
        }

        public override void Serialize(string gaugeDir, XmlDocument xmlDoc, XmlNode componentNode)
        {
            base.Serialize(gaugeDir, xmlDoc, componentNode);
            XMLTools.AddAttribute(xmlDoc, componentNode, RADIUS_ATTRIBUTE_NAME, radius);
            XMLTools.AddAttribute(xmlDoc, componentNode, MAX_G_ATTRIBUTE_NAME, maxG);
            XMLTools.AddAttribute(xmlDoc, componentNode, RING_COUNT_ATTRIBUTE_NAME, ringCount);
            XMLTools.AddAttribute(xmlDoc, componentNode, DOT_RADIUS_ATTRIBUTE_NAME, dotRadius);
            ringPenSettings.Serialize(xmlDoc, componentNode, RING_ATTRIBUTE_NAME_PREFIX);
            dotColorSettings.Serialize(xmlDoc, componentNode, DOT_ATTRIBUTE_NAME_PREFIX);
        }

        /// <summary>
        /// Takes Clone results rather than the original's settings objects, because Dispose on this
        /// plot disposes its own ringPenSettings.
        /// </summary>
        public override void CloneFrom(Component orig)
        {
            GPlot plot = (GPlot)orig;
            radius = plot.radius;
            maxG = plot.maxG;
            ringCount = plot.ringCount;
            dotRadius = plot.dotRadius;
            ringPenSettings = (PenSettings)plot.ringPenSettings.Clone();
            dotColorSettings = (ColorSettings)plot.dotColorSettings.Clone();
            testLateralG = plot.testLateralG;
            testAccelerationG = plot.testAccelerationG;
            base.CloneFrom(orig);
        }

        /// <summary>
        /// The bounding box is the circle's square, so a radius of 50 gives a width and height of
        /// 100, set before base.Configure is called.
        /// </summary>
        public override void Configure(float transparency, IList<Input> inputs, IList<DataProfile> dataLogger)
        {
            ringPenSettings.Configure(transparency);
            dotColorSettings.Configure(transparency);
            width = radius * 2;
            height = width;
            base.Configure(transparency, inputs, dataLogger);
        }

        public override Component CreateInstance()
        {
            return new GPlot();
        }

        /// <summary>
        /// Captures the logger's current readings as the test values, so later test draws show
        /// them.
        /// </summary>
        public override void InitializeTestValues(IList<Input> inputs, IList<DataProfile> dataLogger)
        {
            testLateralG = GetLoggerValue((int)INPUT_INDICES.LATERAL_G_INPUT_INDEX, dataLogger);
            testAccelerationG = GetLoggerValue((int)INPUT_INDICES.ACCELERATION_G_INPUT_INDEX, dataLogger);
            base.InitializeTestValues(inputs, dataLogger);
        }

        /// <summary>
        /// The stored test values are used unless a logger is supplied and useTestValues is false.
        /// </summary>
        public override void Draw(Graphics buffer, float parentX, float parentY, IList<DataProfile> dataLogger, bool useTestValues)
        {
            double lateralG = testLateralG;
            double accelerationG = testAccelerationG;
            if (dataLogger != null && !useTestValues)
            {
                lateralG = GetLoggerValue((int)INPUT_INDICES.LATERAL_G_INPUT_INDEX, dataLogger);
                accelerationG = GetLoggerValue((int)INPUT_INDICES.ACCELERATION_G_INPUT_INDEX, dataLogger);
            }

            // x and y hold the centre relative to the parent, not the top-left corner.
            float centerX = parentX + x;
            float centerY = parentY + y;
            using (Pen pen = ringPenSettings.Pen)
            {
                for (int ring = 1; ring <= ringCount; ring++)
                {
                    // Rings are evenly spaced out to the full radius. With a radius of 50 and 4
                    // rings, the radii are 12.5, 25, 37.5 and 50.
                    float ringRadius = radius * ring / ringCount;
                    buffer.DrawEllipse(pen, centerX - ringRadius, centerY - ringRadius, ringRadius * 2, ringRadius * 2);
                }
                // The two cross-hair lines span the full diameter through the centre, marking zero
                // G on each axis.
                buffer.DrawLine(pen, centerX - radius, centerY, centerX + radius, centerY);
                buffer.DrawLine(pen, centerX, centerY - radius, centerX, centerY + radius);
            }

            // Each ratio runs 0..1 across -MaxG..MaxG; e.g. 1 G with MaxG 2 is three quarters across.
            float dotX = centerX + (float)((SafeComputeRatio(-maxG, maxG, ref lateralG) * 2 - 1) * radius);
            // Subtracting moves positive acceleration upward, because screen Y grows downward.
            // With MaxG 2, radius 50 and 1 G, (0.75 * 2 - 1) * 50 = 25, so the dot sits 25 above
            // the centre.
            float dotY = centerY - (float)((SafeComputeRatio(-maxG, maxG, ref accelerationG) * 2 - 1) * radius);
            // The dot is filled after the rings and axes so it draws on top of them.
            using (Brush brush = new SolidBrush(dotColorSettings.Color))
            {
                buffer.FillEllipse(brush, dotX - dotRadius, dotY - dotRadius, dotRadius * 2, dotRadius * 2);
            }

            base.Draw(buffer, parentX, parentY, dataLogger, useTestValues);
        }

        /// <summary>
        /// With these defaults, a test value of 0.5 G on each axis places the dot 12.5 right of and
        /// 12.5 above the centre, using the mapping described in Draw.
        /// </summary>
        public override void SetDefaults()
        {
            base.SetDefaults();
            radius = 50;
            maxG = 2;
            ringCount = 4;
            dotRadius = 4;
            ringPenSettings = new PenSettings();
            ringPenSettings.SetToDefaults(1, Color.White);
            dotColorSettings = new ColorSettings();
            dotColorSettings.SetToDefaults(Color.Red);
            testLateralG = 0.5;
            testAccelerationG = 0.5;
            // Setting the centre to radius + 1 puts Left and Top at 1.
            x = radius + 1;
            y = radius + 1;
        }

        protected override void GetPropertyGroups(List<PropertyGroup> propertyGroups)
        {
            base.GetPropertyGroups(propertyGroups);

            PropertyGroup group = new PropertyGroup("Plot Settings");
            propertyGroups.Add(group);
            // Each first argument equals the name of a public property of this class. The minimums
            // keep radius, MaxG and dot radius positive and require at least one ring.
            group.Properties.Add(new FloatProperty("Radius", "Radius", 0.000001f, 1000, 1));
            group.Properties.Add(new DoubleProperty("MaxG", "Max G", 0.000001, 100, 0.5));
            group.Properties.Add(new IntProperty("RingCount", "Ring Count", 1, 20, 1));
            group.Properties.Add(new PenProperty("RingPenSettings", "Ring"));

            group = new PropertyGroup("Dot Settings");
            propertyGroups.Add(group);
            group.Properties.Add(new FloatProperty("DotRadius", "Dot Radius", 0.000001f, 1000, 1));
            group.Properties.Add(new ColorProperty("DotColorSettings", "Dot"));

            group = new PropertyGroup("Test Settings");
            propertyGroups.Add(group);
            // Test values may lie outside plus or minus MaxG. In that case Draw holds the dot at
            // the edge.
            group.Properties.Add(new DoubleProperty("TestLateralG", "Test Lateral G", MinDoubleDataValue, MaxDoubleDataValue, 0.1));
            group.Properties.Add(new DoubleProperty("TestAccelerationG", "Test Acceleration G", MinDoubleDataValue, MaxDoubleDataValue, 0.1));
        }

        /// <summary>
        /// The centre moves to the rectangle's centre; sizes scale by the combined ratio.
        /// </summary>
        public override void ResizeToRect(RectangleF rect, double deltaRatioWidth, double deltaRatioHeight, double deltaCombinedRatio)
        {
            // The centre moves to the middle of the new rectangle. Sizes use the combined ratio
            // rather than separate width and height ratios, so the plot stays circular.
            base.ResizeToRect(rect, deltaRatioWidth, deltaRatioHeight, deltaCombinedRatio);
            x = rect.Left + rect.Width / 2;
            y = rect.Top + rect.Height / 2;
            // The floor matches the property minimum and stops the radius reaching zero. For
            // example, a radius of 50 with a ratio of 0.5 becomes 25.
            radius = (float)Math.Max(0.000001f, radius * deltaCombinedRatio);
            dotRadius = (float)Math.Max(0.000001f, dotRadius * deltaCombinedRatio);
            // Ring line width scales with the same ratio as the radius.
            ringPenSettings.Resize(deltaCombinedRatio);
        }

        [Obfuscation(Exclude = true)]
        public override float Left
        {
            // Converts the stored centre to the bounding box's left edge. Top does the same for
            // the top edge.
            get { return x - radius; }
        }

        [Obfuscation(Exclude = true)]
        public override float Top
        {
            get { return y - radius; }
        }

        [Obfuscation(Exclude = true)]
        public override bool HasAFixedAspectRatio
        {
            // Width and height are both derived from the same radius, so the box is always square.
            get { return true; }
        }

        [Obfuscation(Exclude = true)]
        public float Radius
        {
            get { return radius; }
            set { radius = value; }
        }

        [Obfuscation(Exclude = true)]
        public double MaxG
        {
            get { return maxG; }
            set { maxG = value; }
        }

        [Obfuscation(Exclude = true)]
        public int RingCount
        {
            get { return ringCount; }
            set { ringCount = value; }
        }

        [Obfuscation(Exclude = true)]
        public float DotRadius
        {
            get { return dotRadius; }
            set { dotRadius = value; }
        }

        [Obfuscation(Exclude = true)]
        public PenSettings RingPenSettings
        {
            get { return ringPenSettings; }
        }

        [Obfuscation(Exclude = true)]
        public ColorSettings DotColorSettings
        {
            get { return dotColorSettings; }
        }

        [Obfuscation(Exclude = true)]
        public double TestLateralG
        {
            get { return testLateralG; }
            set { testLateralG = value; }
        }

        [Obfuscation(Exclude = true)]
        public double TestAccelerationG
        {
            get { return testAccelerationG; }
            set { testAccelerationG = value; }
        }
    }
}
