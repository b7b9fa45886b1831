/*
 * Holds a pen width and a ColorSettings, reads and writes both as XML attributes whose names can
 * carry an optional prefix, and builds a System.Drawing Pen on demand. colorSettings is only
 * assigned by DeSerialize, either SetToDefaults overload or Clone. One of these must therefore run
 * before Configure, Serialize, Clone or the Pen property is used. Resize scales the width and
 * keeps it above zero.
 */
using System;
using System.Drawing;
using System.Xml.XPath;
using WelriRa.Property;
using T = WelriRa.Properties.Resources;

#region Using Directives

#endregion

namespace WelriRa
{
    public class PenSettings : IDisposable
    {
        #region Private Constants
        private const string WIDTH_ATTRIBUTE_NAME     = "penWidth";
        /// <summary>
        /// Used after a prefix, so prefix "border" yields the attribute "borderPenWidth"; without a
        /// prefix the name is "penWidth".
        /// </summary>
        private const string WIDTH_ATTRIBUTE_NAME_END = "PenWidth";
        #endregion

        #region Private Members
        private bool disposed; //!< Keeps track of whether Dispose has been called

        private ColorSettings colorSettings;
        /// <summary>
        /// Stays -1 until DeSerialize, SetToDefaults or Clone assigns a real width.
        /// </summary>
        private float width = -1;
        #endregion

        public PenSettings()
        {
        }

        public PenSettings(XPathNavigator componentNode, string prefix)
        {
            DeSerialize(componentNode, prefix);
        }

        ~PenSettings()
        {
            // Finalizer calls Dispose(false)
            this.Dispose(false);
        }

        public void Dispose()
        {
            // Call the Dispose with disposing=true (deterministic execution)
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only records that disposal happened; the class holds no Pen of its own to release.
        /// </summary>
        private void Dispose(bool disposing)
        {
            // Don't call twice
            if (!this.disposed)
            {
                this.disposed = true;
            }
        }


        /// <summary>
        /// The width attribute is required, while colorSettings is read from the same node with the
        /// same prefix, so both share one naming scheme.
        /// </summary>
        public void DeSerialize(XPathNavigator componentNode, string prefix)
        { // prefix can be null

            // Width
            if (prefix == null)
            {
                width = XMLTools.GetRequiredFloatAttribute(componentNode, WIDTH_ATTRIBUTE_NAME);
            }
            else
            {
                width = XMLTools.GetRequiredFloatAttribute(componentNode, prefix + WIDTH_ATTRIBUTE_NAME_END);
            }

            colorSettings = new ColorSettings(componentNode, prefix);

        }

        /// <summary>
        /// Writes the same attribute names DeSerialize reads, so a saved node can be loaded back
        /// with an equal prefix.
        /// </summary>
        public void Serialize(System.Xml.XmlDocument xmlDoc, System.Xml.XmlNode componentNode, string prefix)
        { // prefix can be null

            // Width
            if (prefix == null)
            {
                XMLTools.AddAttribute(xmlDoc, componentNode, WIDTH_ATTRIBUTE_NAME, width);
            }
            else
            {
                XMLTools.AddAttribute(xmlDoc, componentNode, prefix + WIDTH_ATTRIBUTE_NAME_END, width);
            }

            colorSettings.Serialize(xmlDoc, componentNode, prefix);
        }


        public void Configure(float transparency)
        {
            // Brush
            colorSettings.Configure(transparency);
        }

        public void SetToDefaults(float width, float transparency, int red, int green, int blue)
        {
            this.width = width;

            colorSettings = new ColorSettings();
            colorSettings.SetToDefaults(transparency, red, green, blue);
        }

        public void SetToDefaults(float width, Color color)
        {
            this.width = width;

            colorSettings = new ColorSettings();
            colorSettings.SetToDefaults(color);
        }

        /// <summary>
        /// Scales by the combined ratio with a floor of 0.000001; width 2 at ratio 0.5 gives 1, and
        /// ratio 0 gives 0.000001 instead of 0.
        /// </summary>
        public void Resize(double deltaCombinedRatio)
        {
            this.width = (float)Math.Max(0.000001f, (this.width * deltaCombinedRatio));
        }

        /// <summary>
        /// Gives the copy its own cloned ColorSettings, so changing the copy's color leaves this
        /// instance unchanged.
        /// </summary>
        public object Clone()
        {
            PenSettings clone = new PenSettings();
            clone.width = width;
            clone.colorSettings = (ColorSettings)colorSettings.Clone();
            return clone;
        }

		#region Public Properties

        [System.Reflection.Obfuscation(Exclude = true)] 
        public Pen Pen 
		{
			get 
			{
				// Each read creates a new Pen from the current color and width; the caller owns it
				// and must dispose it.
				return (new Pen(Color.FromArgb(colorSettings.Alpha, colorSettings.Red, colorSettings.Green, colorSettings.Blue), width));
			}
		} // Pen

        [System.Reflection.Obfuscation(Exclude = true)] 
        public float Width 
		{
			get 
			{
				return width;
			}
			set 
			{
				width = value;
			}
		} // Width

        [System.Reflection.Obfuscation(Exclude = true)] 
        public ColorSettings ColorSettings 
		{
			get 
			{
				return colorSettings;
			}
		} // ColorSettings

		#endregion
    }
}
