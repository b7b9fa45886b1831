/*
 * Fills a single pie wedge of one color inside a circle of the given radius, centred on the
 * component's x and y. The wedge starts at minAngle and sweeps maxAngle minus minAngle degrees,
 * using GDI+ angles that turn clockwise from the positive x axis. The defaults of 0 and 45
 * therefore fill the 45 degrees just below the right-hand axis. Configure derives width, height
 * and the axis offsets used by Left and Top from the radius, so it has to run before those are
 * relied on.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml.XPath;
using System.Xml;
using System.Reflection;
using WelriRa.Property;
using static WelriRa.XMLTools;

namespace WelriRa
{
    class PieComponent : Component, IDisposable
    {
        private const string MIN_ANGLE_ATTRIBUTE_NAME = "minAngle";
        private const string MAX_ANGLE_ATTRIBUTE_NAME = "maxAngle";
        private const string RADIUS_ATTRIBUTE_NAME = "radius";        

        private bool disposed;
        private ColorSettings colorSettings;

        private float minAngle = -1f;
        private float maxAngle = -1f;
        private float radius = -1f;
        /// <summary>
        /// Half the width and height. Left and Top subtract them, so the stored x and y stay at the
        /// centre. Both are -1 until Configure runs.
        /// </summary>
        private float axisX = -1f;
        private float axisY = -1f;

        public PieComponent()
        {
        }

        ~PieComponent()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Apart from the base cleanup, this only records that disposal has happened.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (!disposed)
            {
                disposed = true;
            }
        }

        [Obfuscation(Exclude = true)]
        public override string PropertiesHelpTopic
        {
            get
            {
                return Properties.Resources.PieComponent_PropertiesHelpTopic;
            }
        }

        [Obfuscation(Exclude = true)]
        public override string FriendlyName
        {
            get
            {
                return Properties.Resources.PieComponent_FriendlyName;
            }
        }

        public override void DeSerialize(string gaugeDir, XPathNavigator componentNode)
        {
            base.DeSerialize(gaugeDir, componentNode);
            minAngle = GetRequiredFloatAttribute(componentNode, MIN_ANGLE_ATTRIBUTE_NAME);
            maxAngle = GetRequiredFloatAttribute(componentNode, MAX_ANGLE_ATTRIBUTE_NAME);
            radius = GetRequiredFloatAttribute(componentNode, RADIUS_ATTRIBUTE_NAME);

            // The color settings are read from the same component node that holds the angles and
            // radius.
            colorSettings = new ColorSettings(componentNode, null);
        }

        public override void Serialize(string gaugeDir, XmlDocument xmlDoc, XmlNode componentNode)
        {
            base.Serialize(gaugeDir, xmlDoc, componentNode);
            
            AddAttribute(xmlDoc, componentNode, MIN_ANGLE_ATTRIBUTE_NAME, minAngle);
            AddAttribute(xmlDoc, componentNode, MAX_ANGLE_ATTRIBUTE_NAME, maxAngle);
            AddAttribute(xmlDoc, componentNode, RADIUS_ATTRIBUTE_NAME, radius);
            colorSettings.Serialize(xmlDoc, componentNode, null);
        }

        public override void CloneFrom(Component orig)
        {
            PieComponent origPie = (PieComponent)orig;
            minAngle = origPie.minAngle;
            maxAngle = origPie.maxAngle;
            radius = origPie.radius;            
            // The color settings are cloned rather than shared, so the two pies do not hold the
            // same object.
            colorSettings = (ColorSettings)origPie.colorSettings.Clone();

            base.CloneFrom(orig);
        }

        /// <summary>
        /// The diameter sets the bounds: a radius of 50 gives a width and height of 100 and axis
        /// offsets of 50. colorSettings must already exist, from DeSerialize, CloneFrom or
        /// SetDefaults.
        /// </summary>
        public override void Configure(float transparency, IList<Input> inputs, IList<DataProfile> dataLogger)
        {
            colorSettings.Configure(transparency);
            width = radius * 2;
            height = radius * 2;
            axisX = width / 2;
            axisY = height / 2;

            base.Configure(transparency, inputs, dataLogger);
        }

        public override Component CreateInstance()
        {
            return new PieComponent();
        }

        public override void Draw(Graphics buffer, float parentX, float parentY, IList<DataProfile> dataLogger, bool useTestValues)
        {
            // x and y mark the centre, so the bounding square starts one radius up and left of it.
            // A centre of (51, 51) with radius 50 gives a square from (1, 1) with side 100.
            float tempX = parentX + x;
            float tempY = parentY + y;

            using (Brush colorBrush = new SolidBrush(colorSettings.Color))
            {
                buffer.FillPie(colorBrush, tempX - radius, tempY - radius, radius * 2, radius * 2, minAngle, maxAngle - minAngle);
            }

            base.Draw(buffer, parentX, parentY, dataLogger, useTestValues);
        }

        public override void SetDefaults()
        {
            base.SetDefaults();

            minAngle = 0F;
            maxAngle = 45F;
            radius = 50F;
            colorSettings = new ColorSettings();
            colorSettings.SetToDefaults(Color.White);
            // Placing the centre one unit past the radius puts the bounding square's corner at (1,
            // 1).
            x = radius + 1;
            y = radius + 1;
        }

        protected override void GetPropertyGroups(List<PropertyGroup> propertyGroups)
        {
            base.GetPropertyGroups(propertyGroups);

            PropertyGroup group;

            group = new PropertyGroup("Range Settings");
            propertyGroups.Add(group);
            // Both angle fields share the same range and a step of 1. If MinAngle ends up above
            // MaxAngle, the sweep is negative and FillPie draws it counterclockwise.
            group.Properties.Add(new FloatProperty("MinAngle", "Min Angle", MinAngleValue, MaxAngleValue, 1.0F));
            group.Properties.Add(new FloatProperty("MaxAngle", "Max Angle", MinAngleValue, MaxAngleValue, 1.0F));

            group = new PropertyGroup("Pie Settings");
            propertyGroups.Add(group);
            group.Properties.Add(new FloatProperty("Radius", "Pie Radius", 0.000001f, 1000f, 1f));
            group.Properties.Add(new ColorProperty("ColorSettings", "Pie"));
        }

        public override void ResizeToRect(RectangleF rect, double deltaRatioWidth, double deltaRatioHeight, double deltaCombinedRatio)
        {
            // The base adjusts the bounds first. The centre then moves to the middle of rect, and
            // the radius scales by the combined ratio, so 50 × 2 gives 100, with a floor of
            // 0.000001. Width, height and the axis offsets catch up only at the next Configure.
            base.ResizeToRect(rect, deltaRatioWidth, deltaRatioHeight, deltaCombinedRatio);

            // resize the radius
            x = rect.Left + rect.Width / 2;
            y = rect.Top + rect.Height / 2;            
            radius = (float)Math.Max(0.000001f, radius * deltaCombinedRatio);            
        }

        [Obfuscation(Exclude = true)]
        public override string XmlNodeName
        {
            get
            {
                return Properties.Resources.PieComponent_XmlNodeName;
            }
        }

        [Obfuscation(Exclude = true)]
        public override string Description
        {
            get
            {
                return Properties.Resources.PieComponent_Description;
            }
        }

        [Obfuscation(Exclude = true)]
        public override float Left
        {
            get
            {
                // Since x is the centre, subtracting axisX gives the left edge: a centre of 51
                // with an axis of 50 gives 1.
                return x - axisX;
            }
        }

        [Obfuscation(Exclude = true)]
        public override float Top
        {
            get
            {
                return y - axisY;
            }
        }

        [Obfuscation(Exclude = true)]
        public override bool HasAFixedAspectRatio
        {
            get
            {
                // Reports a fixed aspect ratio, which matches the square bounds that Configure
                // derives from the radius.
                return true;
            }
        }

        [Obfuscation(Exclude = true)]
        public float MinAngle
        {
            get
            {
                return minAngle;
            }
            set
            {
                minAngle = value;
            }
        }

        [Obfuscation(Exclude = true)]
        public float MaxAngle
        {
            get
            {
                return maxAngle;
            }
            set
            {
                maxAngle = value;
            }
        }

        [Obfuscation(Exclude = true)]
        public float Radius
        {
            get
            {
                return radius;
            }
            set
            {
                radius = value;
            }
        }

        [Obfuscation(Exclude = true)]
        public ColorSettings ColorSettings
        {
            get
            {
                return colorSettings;
            }
        }
    }
}
