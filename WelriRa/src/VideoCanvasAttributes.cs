/*
 * Holds the width, height, frame rate, duration and background color of a video canvas, defaulting
 * to 1920×1080 at 30 frames per second for 60 seconds. Frame rate, duration and color are exposed
 * as one editable property group. All five values are read from and written to attributes of a
 * single XML node, with the color stored as one packed ARGB integer. The copy constructor
 * duplicates every value.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;

using WelriRa.Property;
using System.Xml;
using System.Xml.XPath;

namespace WelriRa
{
    public class VideoCanvasAttributes : IPropertyObject
    {
        private const string WIDTH_ATTRIBUTE_NAME = "width";
        private const string HEIGHT_ATTRIBUTE_NAME = "height";
        private const string FRAMES_PER_SECOND_ATTRIBUTE_NAME = "framesPerSecond";
        private const string DURATION_ATTRIBUTE_NAME = "duration";
        private const string COLOR_ATTRIBUTE_NAME = "color";
        public class VideoFormats 
        {
        }

        public VideoCanvasAttributes()
        {
            Width = 1920;
            Height = 1080;
            FramesPerSecond = 30;
            Duration = 60;
            // FromArgb(0) has alpha, red, green and blue all zero, which is fully transparent
            // black.
            Color = Color.FromArgb(0);
        }

        public VideoCanvasAttributes(VideoCanvasAttributes other)
        {
            Width = other.Width;
            Height = other.Height;
            FramesPerSecond = other.FramesPerSecond;
            Duration = other.Duration;
            Color = other.Color;
        }

        [Obfuscation(Exclude = true)]
        public string PropertiesHelpTopic
        {
            get { return Properties.Resources.VideoCanvasAttributes_PropertiesHelpTopic; }
        }

        [Obfuscation(Exclude = true)]
        public string FriendlyName
        {
            get { return Properties.Resources.VideoCanvasAttributes_FriendlyName; }
        }

        public IList<PropertyGroup> GetPropertyGroups()
        {
            // A fresh list is built on every call. Width and Height are not in the group, so they
            // change only in code, through the copy constructor or through DeSerialize.
            List<PropertyGroup> list = new List<PropertyGroup>();
            PropertyGroup group = new PropertyGroup("Data Only Video Settings");
            list.Add(group);
            group.Properties.Add(new IntProperty("FramesPerSecond", "Frames Per Second", 0, 60, 1));
            group.Properties.Add(new IntProperty("Duration", "Duration in Seconds", 0, 10300, 300));
            group.Properties.Add(new IntProperty("Duration", "Duration in Seconds", 0, 10300, 300));
            group.Properties.Add(new ColorProperty("Color", "BackGround Color"));
            
            return list;
        }

        //Canvas initial dimensions are arbitrary
        public int Width { get; set; }
        public int Height { get; set; }
        public int FramesPerSecond { get; set; }
        public int Duration { get; set; }
        Color Color { get; set; }

        public void OnPropertyChanged()
        { }

        /// <summary>
        /// DeSerializes the XmlNode passed in as a parameter and initializes this object's state using xmlNode's data attributess.
        /// </summary>
        /// <param name="videoCanvasNode">The xmlNode object used to populate width, height, frame rate, duration and color</param>
        public void DeSerialize(XPathNavigator videoCanvasNode)
        {
            // A null node leaves the current values, whether defaults or copied, unchanged.
            if (videoCanvasNode != null)
            {
                // Attributes are read in this order. If one is missing and the call throws, the
                // properties assigned before it keep their new values.
                Width = XMLTools.GetRequiredInt32Attribute(videoCanvasNode, WIDTH_ATTRIBUTE_NAME);
                Height = XMLTools.GetRequiredInt32Attribute(videoCanvasNode, HEIGHT_ATTRIBUTE_NAME);
                FramesPerSecond = XMLTools.GetRequiredInt32Attribute(videoCanvasNode, FRAMES_PER_SECOND_ATTRIBUTE_NAME);
                Duration = XMLTools.GetRequiredInt32Attribute(videoCanvasNode, DURATION_ATTRIBUTE_NAME);
                int color = XMLTools.GetRequiredInt32Attribute(videoCanvasNode, COLOR_ATTRIBUTE_NAME);
                // The integer is read back as packed ARGB, the inverse of ToArgb in Serialize, so
                // alpha also survives a round trip.
                Color = Color.FromArgb(color);
            }
        }

        /// <summary>
        /// Serializes this instance into an XML document fragment.
        /// Serialized values include the width, height, frame rate, duration and color. 
        /// </summary>
        /// <param name="videoCanvasNode">A blank node that will be populated with the current object's serialized output.</param>
        public void Serialize(XmlDocument xmldoc, XmlNode videoCanvasNode)
        {
            // A null node writes nothing.
            if (videoCanvasNode != null)
            {
                XMLTools.AddAttribute( xmldoc, videoCanvasNode, WIDTH_ATTRIBUTE_NAME,  Width );
                XMLTools.AddAttribute(xmldoc, videoCanvasNode, HEIGHT_ATTRIBUTE_NAME, Height );
                XMLTools.AddAttribute(xmldoc, videoCanvasNode, FRAMES_PER_SECOND_ATTRIBUTE_NAME, FramesPerSecond);
                XMLTools.AddAttribute(xmldoc, videoCanvasNode, DURATION_ATTRIBUTE_NAME, Duration);
                // ToArgb puts alpha in the top byte, so opaque colors serialize as negative
                // numbers. For example, opaque white becomes -1.
                int alphaArgb = Color.ToArgb();
                XMLTools.AddAttribute(xmldoc, videoCanvasNode, COLOR_ATTRIBUTE_NAME, alphaArgb);
            }
        }

    }
}
