/*
 * Draws the outline of a rectangle at the component's x and y with the stored width and height,
 * with either square or rounded corners. DeSerialize reads the size, the corner flag, a corner
 * radius that defaults to 5 and the pen settings from the component node, and Serialize writes
 * them back. Configure applies the transparency to the pen before Draw uses it. ResizeToRect
 * scales the pen and the corner radius after the base has resized the bounds. The pen settings are
 * released on Dispose.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Xml.XPath;
using System.Xml;
using System.Reflection;
using WelriRa.Property;
using static WelriRa.XMLTools;

namespace WelriRa
{
    class RectangleComponent : Component, IDisposable
    {
        private const string WIDTH_ATTRIBUTE_NAME = "width";
        private const string HEIGHT_ATTRIBUTE_NAME = "height";
        private const string ROUND_CORNERS_ATTRIBUTE_NAME = "roundCorners";
        private const string CORNER_RADIUS_ATTRIBUTE_NAME = "cornerRadius";

        private bool disposed;

        private bool roundCorners;
        /// <summary>
        /// Used only when roundCorners is set. Draw clamps it to half the shorter side.
        /// </summary>
        private float cornerRadius = 5F;
        private PenSettings penSettings;

        public RectangleComponent()
        {
        }

        ~RectangleComponent()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The pen settings are released only when called through Dispose, not from the finalizer.
        /// The flag keeps a repeated call from releasing them twice.
        /// </summary>
        protected override void Dispose(bool disposing)
        {            
            base.Dispose(disposing);
            if (!disposed)
            {
                if (disposing)
                {
                    if (penSettings != null)
                    {
                        penSettings.Dispose();                        
                    }
                }
                disposed = true;
            }
        }

        [Obfuscation(Exclude = true)]
        public override string PropertiesHelpTopic
        {
            get
            {
                return Properties.Resources.RectangleComponent_PropertiesHelpTopic;
            }
        }

        [Obfuscation(Exclude = true)]
        public override string FriendlyName
        {
            get
            {
                return Properties.Resources.RectangleComponent_FriendlyName;
            }
        }

        public override void DeSerialize(string gaugeDir, XPathNavigator componentNode)
        {
            base.DeSerialize(gaugeDir, componentNode);
         
            width = GetRequiredFloatAttribute(componentNode, WIDTH_ATTRIBUTE_NAME);
            height = GetRequiredFloatAttribute(componentNode, HEIGHT_ATTRIBUTE_NAME);
            // Both corner attributes are optional: missing ones give square corners and a radius
            // of 5.
            roundCorners = GetBoolAttribute(componentNode, ROUND_CORNERS_ATTRIBUTE_NAME, false).Value;
            cornerRadius = GetFloatAttribute(componentNode, CORNER_RADIUS_ATTRIBUTE_NAME, 5).Value;
            penSettings = new PenSettings(componentNode, null);
        }

        public override void Serialize(string gaugeDir, XmlDocument xmlDoc, XmlNode componentNode)
        {
            base.Serialize(gaugeDir, xmlDoc, componentNode);

            AddAttribute(xmlDoc, componentNode, WIDTH_ATTRIBUTE_NAME, width);
            AddAttribute(xmlDoc, componentNode, HEIGHT_ATTRIBUTE_NAME, height);
            AddAttribute(xmlDoc, componentNode, ROUND_CORNERS_ATTRIBUTE_NAME, roundCorners);
            AddAttribute(xmlDoc, componentNode, CORNER_RADIUS_ATTRIBUTE_NAME, cornerRadius);
            penSettings.Serialize(xmlDoc, componentNode, null); 
        }

        public override void CloneFrom(Component orig)
        {
            RectangleComponent origRect = (RectangleComponent)orig;
            width = origRect.width;
            height = origRect.height;
            roundCorners = origRect.roundCorners;
            cornerRadius = origRect.cornerRadius;
            // The pen settings are cloned rather than shared, so the two rectangles do not hold
            // the same object.
            penSettings = (PenSettings)origRect.penSettings.Clone();

            base.CloneFrom(orig);
        }

        public override void Configure(float transparency, IList<Input> inputs, IList<DataProfile> dataLogger)
        {
            // penSettings must already exist, from DeSerialize, CloneFrom or SetDefaults.
            penSettings.Configure(transparency);

            base.Configure(transparency, inputs, dataLogger);
        }

        public override Component CreateInstance()
        {
            return new RectangleComponent();
        }

        public override void Draw(Graphics buffer, float parentX, float parentY, IList<DataProfile> dataLogger, bool useTestValues)
        {
            float tempX = parentX + x;
            float tempY = parentY + y;

            if (roundCorners)
            {
                // The radius is clamped to half the shorter side so that opposite arcs never
                // overlap. For example, width 50, height 20 and cornerRadius 15 give min(25, 10,
                // 15) = 10.
                float minRad = Math.Min(Math.Min(width / 2, height / 2), cornerRadius);
                // The outline is four quarter arcs, each in a corner square of side twice the
                // radius, joined by straight edges. The top-left arc starts at 180 degrees,
                // top-right at 270, bottom-right at 0 and bottom-left at 90, and each sweeps 90
                // degrees.
                using (GraphicsPath path = new GraphicsPath())
                {
                    path.AddArc(tempX, tempY, minRad * 2, minRad * 2, 180, 90);
                    path.AddLine(tempX + minRad, tempY, tempX + width - minRad, tempY);
                    path.AddArc(tempX + width - minRad * 2, tempY, minRad * 2, minRad * 2, 270, 90);
                    path.AddLine(tempX + width, tempY + minRad, tempX + width, tempY + height - minRad);
                    path.AddArc(tempX + width - minRad * 2, tempY + height - minRad * 2, minRad * 2, minRad * 2, 0, 90);
                    path.AddLine(tempX + minRad, tempY + height, tempX + width - minRad, tempY + height);
                    path.AddArc(tempX, tempY + height - minRad * 2, minRad * 2, minRad * 2, 90, 90);
                    path.AddLine(tempX, tempY + minRad, tempX, tempY + height - minRad);
                    // Closing the figure joins its end back to its start, so the outline has no
                    // gap.
                    path.CloseAllFigures();
                    // The Pen taken from penSettings is disposed once this path has been drawn.
                    using (Pen pen = penSettings.Pen)
                    {
                        buffer.DrawPath(pen, path);
                    }
                }
            }
            else
            {
                buffer.DrawRectangle(penSettings.Pen, tempX, tempY, width, height);
            }

            base.Draw(buffer, parentX, parentY, dataLogger, useTestValues);
        }

        /// <summary>
        /// A new rectangle is 50 by 50, with a 1-wide white pen and square corners.
        /// </summary>
        public override void SetDefaults()
        {
            base.SetDefaults();
         
            width = 50;
            height = 50;
            penSettings = new PenSettings();
            penSettings.SetToDefaults(1, Color.White);
            roundCorners = false;
            cornerRadius = 5F;
        }

        protected override void GetPropertyGroups(List<PropertyGroup> propertyGroups)
        {
            base.GetPropertyGroups(propertyGroups);

            PropertyGroup group;

            group = new PropertyGroup("Rectangle Settings");
            propertyGroups.Add(group);
            group.Properties.Add(new FloatProperty("Width", "Width", 0.000001f, 2000f, 1f));
            group.Properties.Add(new FloatProperty("Height", "Height", 0.000001f, 2000f, 1f));
            group.Properties.Add(new BoolProperty("RoundCorners", "Round Corners"));
            // Passing this and "RoundCorners" ties the corner radius field to the RoundCorners
            // property, whose setter raises a change notice under that same name.
            group.Properties.Add(new FloatProperty("CornerRadius", "Corner Radius", 0.000001f, 2000f, 1f, this, "RoundCorners"));
            group.Properties.Add(new PenProperty("PenSettings", "Outline"));
        }

        public override void ResizeToRect(RectangleF rect, double deltaRatioWidth, double deltaRatioHeight, double deltaCombinedRatio)
        {
            // The base resizes the bounds. The pen settings and the corner radius then follow the
            // combined ratio, so a radius of 5 at ratio 2 becomes 10, with a floor of 0.000001.
            base.ResizeToRect(rect, deltaRatioWidth, deltaRatioHeight, deltaCombinedRatio);

            penSettings.Resize(deltaCombinedRatio);
            cornerRadius = (float)Math.Max(0.000001f, cornerRadius * deltaCombinedRatio);
        }

        [Obfuscation(Exclude = true)]
        public override string XmlNodeName
        {
            get
            {
                return Properties.Resources.RectangleComponent_XmlNodeName;
            }
        }

        [Obfuscation(Exclude = true)]
        public override string Description
        {
            get
            {
                return Properties.Resources.RectangleComponent_Description;
            }
        }

        [Obfuscation(Exclude = true)]
        public bool RoundCorners
        {
            get
            {
                return roundCorners;
            }
            set
            {
                // Raises a change notice named RoundCorners, which is the name the corner radius
                // property in GetPropertyGroups is tied to.
                roundCorners = value;
                OnPropertyChanged("RoundCorners");                
            }
        }

        [Obfuscation(Exclude = true)]
        public float CornerRadius
        {
            get
            {
                return cornerRadius;
            }
            set
            {
                cornerRadius = value;
            }
        }

        [Obfuscation(Exclude = true)]
        public PenSettings PenSettings
        {
            get
            {
                return penSettings;
            }
        }
    }
}
