/*
 * Keeps the text style of a gauge element (font, style flags, optional direction flags, horizontal
 * and vertical alignment, colour and, for resizable text, a layout rectangle) and moves it to and
 * from attributes on an XML node. DeSerialize and Serialize use the same attribute names and
 * include the rectangle attributes only when isResizable is set, so that flag must be fixed by the
 * constructor or SetToDefaults before either runs. Colour is handled by a nested ColorSettings,
 * and Configure passes the gauge transparency on to it. Resize scales the font and, when
 * resizable, the rectangle.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Xml;
using System.Xml.XPath;

namespace WelriRa
{
    /// <summary>
    /// Font, colour, alignment and (when resizable) the layout rectangle of a text, stored as
    /// attributes on the owner's node. Font, Brush and StringFormat build new objects that the
    /// caller disposes.
    /// </summary>
    public class GaugeTextSettings : ICloneable, IDisposable
    {
        /// <summary>
        /// Attribute names shared by DeSerialize and Serialize; changing one changes the stored
        /// format, so files written with the old name no longer supply that value.
        /// </summary>
        private const string FONT_FACE_ATTRIBUTE_NAME = "fontFace";
        private const string FONT_SIZE_ATTRIBUTE_NAME = "fontSize";
        private const string BOLD_ATTRIBUTE_NAME = "bold";
        private const string ITALIC_ATTRIBUTE_NAME = "italic";
        private const string UNDERLINE_ATTRIBUTE_NAME = "underline";
        private const string DIRECTION_ATTRIBUTE_NAME = "direction";
        private const string ALIGN_ATTRIBUTE_NAME = "align";
        private const string VALIGN_ATTRIBUTE_NAME = "vAlign";
        private const string RECT_WIDTH_ATTRIBUTE_NAME = "rectWidth";
        private const string RECT_HEIGHT_ATTRIBUTE_NAME = "rectHeight";
        /// <summary>
        /// Passed to ColorSettings for both reading and writing; the two calls must use the same
        /// value for the colour to round-trip.
        /// </summary>
        private const string COLOR_ATTRIBUTE_NAME_PREFIX = "text";

        /// <summary>
        /// When false the rectangle is -1 and unused; the text is placed at a point.
        /// </summary>
        private bool isResizable;
        /// <summary>
        /// Stays -1 unless the text is resizable or a caller sets RectWidth or RectHeight directly.
        /// </summary>
        private float rectWidth = -1;
        private float rectHeight = -1;
        /// <summary>
        /// Defaults used by the parameterless constructor until DeSerialize or SetToDefaults
        /// replaces them.
        /// </summary>
        private string fontFace = "Arial";
        private float fontSize = 12;
        private bool bold;
        private bool italic;
        private bool underline;
        /// <summary>
        /// null means no flags are applied to the StringFormat; it is stored as an empty direction
        /// attribute.
        /// </summary>
        private StringFormatFlags? direction;
        private StringAlignment align = StringAlignment.Center;
        private StringAlignment vAlign = StringAlignment.Center;
        private ColorSettings colorSettings = new ColorSettings();

        public GaugeTextSettings()
        {
        }

        /// <summary>
        /// isResizable is set before DeSerialize because it decides whether the rectangle
        /// attributes are read.
        /// </summary>
        public GaugeTextSettings(XPathNavigator node, bool isResizable)
        {
            this.isResizable = isResizable;
            DeSerialize(node);
        }

        /// <summary>
        /// Reads every field back from node; the enum attributes are parsed by name, so an unknown
        /// name throws ArgumentException from Enum.Parse after the fields above it have already
        /// been overwritten.
        /// </summary>
        public void DeSerialize(XPathNavigator node)
        {
            fontFace = XMLTools.GetRequiredStringAttribute(node, FONT_FACE_ATTRIBUTE_NAME);
            fontSize = XMLTools.GetRequiredFloatAttribute(node, FONT_SIZE_ATTRIBUTE_NAME);
            bold = XMLTools.GetBoolAttribute(node, BOLD_ATTRIBUTE_NAME, false).Value;
            italic = XMLTools.GetBoolAttribute(node, ITALIC_ATTRIBUTE_NAME, false).Value;
            underline = XMLTools.GetBoolAttribute(node, UNDERLINE_ATTRIBUTE_NAME, false).Value;
            string directionText = XMLTools.GetStringAttribute(node, DIRECTION_ATTRIBUTE_NAME, "");
            // An empty or missing direction becomes null; otherwise Enum.Parse also accepts
            // comma-separated names, so a combined value such as "DirectionRightToLeft,
            // DirectionVertical" becomes both flags, which is the form Serialize writes for
            // combined flags.
            direction = (directionText.Length == 0) ? (StringFormatFlags?)null : (StringFormatFlags)Enum.Parse(typeof(StringFormatFlags), directionText);
            align = (StringAlignment)Enum.Parse(typeof(StringAlignment), XMLTools.GetStringAttribute(node, ALIGN_ATTRIBUTE_NAME, "Center"));
            vAlign = (StringAlignment)Enum.Parse(typeof(StringAlignment), XMLTools.GetStringAttribute(node, VALIGN_ATTRIBUTE_NAME, "Center"));
            // Rectangle attributes are read only for resizable text; otherwise rectWidth and
            // rectHeight keep their current values (-1 on a fresh object).
            if (isResizable)
            {
                rectWidth = XMLTools.GetRequiredFloatAttribute(node, RECT_WIDTH_ATTRIBUTE_NAME);
                rectHeight = XMLTools.GetRequiredFloatAttribute(node, RECT_HEIGHT_ATTRIBUTE_NAME);
            }
            // The colour settings are replaced by a new object rather than updated, so a
            // ColorSettings obtained earlier through the property no longer belongs to this text.
            colorSettings = new ColorSettings(node, COLOR_ATTRIBUTE_NAME_PREFIX);
        }

        /// <summary>
        /// Writes the same attributes DeSerialize reads, so a node written here can be read back by
        /// an object with the same isResizable value.
        /// </summary>
        public void Serialize(XmlDocument xmlDoc, XmlNode node)
        {
            XMLTools.AddAttribute(xmlDoc, node, FONT_FACE_ATTRIBUTE_NAME, fontFace);
            XMLTools.AddAttribute(xmlDoc, node, FONT_SIZE_ATTRIBUTE_NAME, fontSize);
            XMLTools.AddAttribute(xmlDoc, node, BOLD_ATTRIBUTE_NAME, bold);
            XMLTools.AddAttribute(xmlDoc, node, ITALIC_ATTRIBUTE_NAME, italic);
            XMLTools.AddAttribute(xmlDoc, node, UNDERLINE_ATTRIBUTE_NAME, underline);
            // null is written as an empty string, which DeSerialize turns back into null; a flags
            // value is written as its enum name or names.
            XMLTools.AddAttribute(xmlDoc, node, DIRECTION_ATTRIBUTE_NAME, direction.HasValue ? direction.Value.ToString() : "");
            XMLTools.AddAttribute(xmlDoc, node, ALIGN_ATTRIBUTE_NAME, align.ToString());
            XMLTools.AddAttribute(xmlDoc, node, VALIGN_ATTRIBUTE_NAME, vAlign.ToString());
            if (isResizable)
            {
                XMLTools.AddAttribute(xmlDoc, node, RECT_WIDTH_ATTRIBUTE_NAME, rectWidth);
                XMLTools.AddAttribute(xmlDoc, node, RECT_HEIGHT_ATTRIBUTE_NAME, rectHeight);
            }
            colorSettings.Serialize(xmlDoc, node, COLOR_ATTRIBUTE_NAME_PREFIX);
        }

        /// <summary>
        /// Replaces every field at once, including isResizable; with isResizable false the given
        /// width and height are discarded and -1 is stored.
        /// </summary>
        public void SetToDefaults(bool isResizable, float rectWidth, float rectHeight, string fontFace, float fontSize,
                                  bool bold, bool italic, bool underline, StringFormatFlags? direction,
                                  StringAlignment align, StringAlignment vAlign, Color color)
        {
            this.isResizable = isResizable;
            this.rectWidth = isResizable ? rectWidth : -1;
            this.rectHeight = isResizable ? rectHeight : -1;
            this.fontFace = fontFace;
            this.fontSize = fontSize;
            this.bold = bold;
            this.italic = italic;
            this.underline = underline;
            this.direction = direction;
            this.align = align;
            this.vAlign = vAlign;
            // A new ColorSettings is created before its defaults are set, so an object obtained
            // earlier from the ColorSettings property is left untouched.
            colorSettings = new ColorSettings();
            colorSettings.SetToDefaults(color);
        }

        /// <summary>
        /// Only the colour depends on transparency; font, alignment and rectangle are not affected.
        /// </summary>
        public void Configure(float transparency)
        {
            colorSettings.Configure(transparency);
        }

        public object Clone()
        {
            // MemberwiseClone copies the value fields and the immutable fontFace string;
            // ColorSettings is mutable and would otherwise be shared between the two objects, so
            // it is cloned separately.
            GaugeTextSettings settings = (GaugeTextSettings)MemberwiseClone();
            settings.colorSettings = (ColorSettings)colorSettings.Clone();
            return settings;
        }

        /// <summary>
        /// Holds no drawing objects: Font, Brush and StringFormat belong to their callers.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// The font scales by the combined ratio; a resizable rectangle by width and height.
        /// </summary>
        public void Resize(double deltaRatioWidth, double deltaRatioHeight, double deltaCombinedRatio)
        {
            // Sizes are clamped at 0.000001 so a zero ratio or repeated shrinking never yields
            // zero or a negative size; e.g. fontSize 12 with ratio 0.5 gives 6, and ratio 0 gives
            // 0.000001.
            fontSize = (float)Math.Max(0.000001, fontSize * deltaCombinedRatio);
            // Skipped for non-resizable text, so the -1 marker is never scaled; otherwise it would
            // be clamped up to 0.000001.
            if (isResizable)
            {
                rectWidth = (float)Math.Max(0.000001, rectWidth * deltaRatioWidth);
                rectHeight = (float)Math.Max(0.000001, rectHeight * deltaRatioHeight);
            }
        }

        public Font Font
        {
            get
            {
                // Each true flag is ORed in, e.g. bold and underline give Bold | Underline; none
                // gives Regular.
                FontStyle style = FontStyle.Regular;
                if (bold) style |= FontStyle.Bold;
                if (italic) style |= FontStyle.Italic;
                if (underline) style |= FontStyle.Underline;
                // This Font constructor takes fontSize in points.
                return new Font(fontFace, fontSize, style);
            }
        }

        public Brush Brush
        {
            get { return new SolidBrush(colorSettings.Color); }
        }

        public StringFormat StringFormat
        {
            get
            {
                // Alignment places the text horizontally and LineAlignment vertically, within the
                // layout rectangle or around the point when drawn at a point.
                StringFormat format = new StringFormat();
                format.Alignment = align;
                format.LineAlignment = vAlign;
                // FormatFlags is set only when a direction is stored, leaving the StringFormat's
                // default flags otherwise.
                if (direction.HasValue)
                    format.FormatFlags = direction.Value;
                return format;
            }
        }

        [Obfuscation(Exclude = true)]
        public float RectWidth
        {
            get { return rectWidth; }
            set { rectWidth = value; }
        }

        [Obfuscation(Exclude = true)]
        public float RectHeight
        {
            get { return rectHeight; }
            set { rectHeight = value; }
        }

        [Obfuscation(Exclude = true)]
        public string FontFace
        {
            get { return fontFace; }
            set { fontFace = value; }
        }

        [Obfuscation(Exclude = true)]
        public float FontSize
        {
            get { return fontSize; }
            set { fontSize = value; }
        }

        [Obfuscation(Exclude = true)]
        public bool Bold
        {
            get { return bold; }
            set { bold = value; }
        }

        [Obfuscation(Exclude = true)]
        public bool Italic
        {
            get { return italic; }
            set { italic = value; }
        }

        [Obfuscation(Exclude = true)]
        public bool Underline
        {
            get { return underline; }
            set { underline = value; }
        }

        [Obfuscation(Exclude = true)]
        public StringFormatFlags? Direction
        {
            get { return direction; }
            set { direction = value; }
        }

        [Obfuscation(Exclude = true)]
        public StringAlignment Align
        {
            get { return align; }
            set { align = value; }
        }

        [Obfuscation(Exclude = true)]
        public StringAlignment VAlign
        {
            get { return vAlign; }
            set { vAlign = value; }
        }

        [Obfuscation(Exclude = true)]
        public ColorSettings ColorSettings
        {
            get { return colorSettings; }
            set { colorSettings = value; }
        }
    }
}
