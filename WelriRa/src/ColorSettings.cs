/*
 * Holds one colour as a 0-to-1 transparency plus integer red, green and blue, and reads and writes
 * them as XML attributes. Attribute names are either bare lower-case names or a caller's prefix
 * followed by a capitalised suffix, so several colours can share one node. Configure multiplies
 * the stored transparency by a caller factor into configuredTransparency, which Alpha and Color
 * read. PreAlpha and PreColor read the stored value directly.
 */
using System.Drawing;
using System.Reflection;
using System.Xml;
using System.Xml.XPath;
using WelriRa.Property;

namespace WelriRa
{
	public class ColorSettings
	{
		
		#region constants
		
		// constants for DeSerialization and Serialization
		private const string TRANSPARENCY_ATTRIBUTE_NAME = "transparency";
		private const string TRANSPARENCY_ATTRIBUTE_NAME_END = "Transparency";
		private const string RED_ATTRIBUTE_NAME = "red";
		private const string RED_ATTRIBUTE_NAME_END = "Red";
		private const string GREEN_ATTRIBUTE_NAME = "green";
		private const string GREEN_ATTRIBUTE_NAME_END = "Green";
		private const string BLUE_ATTRIBUTE_NAME = "blue";
		private const string BLUE_ATTRIBUTE_NAME_END = "Blue";

		#endregion constants
		
		#region fields and their accessors
		
		// fields that are accessed by Clone, DeSerialize, Serialize, Configure, or Properties.  In the same order as the constructor
		private float transparency = 1.0f;
		private int red;
		private int green;
		private int blue;

		// the following fields are not written and are defaulted in the constructor.  It is ok to redefault them
		// when the constructor is called.  the configuredTransparency is reset in each Configure call.
		private float configuredTransparency = 1.0f;			// configureTransparency * transparency = color after configure

		#endregion fields and their accessors

		public ColorSettings()
		{
		}

		public ColorSettings(XPathNavigator componentNode, string prefix)
		{
			DeSerialize(componentNode, prefix);
		}

		public void DeSerialize(XPathNavigator componentNode, string prefix)
		{
			// With a null prefix the names are "transparency", "red" and so on; with prefix "Even"
			// they become "EvenTransparency", "EvenRed", etc. All four attributes are required.
			if (prefix == null)
			{
				transparency = XMLTools.GetRequiredFloatAttribute(componentNode, TRANSPARENCY_ATTRIBUTE_NAME);
				red = XMLTools.GetRequiredInt32Attribute(componentNode, RED_ATTRIBUTE_NAME);
				green = XMLTools.GetRequiredInt32Attribute(componentNode, GREEN_ATTRIBUTE_NAME);
				blue = XMLTools.GetRequiredInt32Attribute(componentNode, BLUE_ATTRIBUTE_NAME);
			}
			else
			{
				transparency = XMLTools.GetRequiredFloatAttribute(componentNode, prefix + TRANSPARENCY_ATTRIBUTE_NAME_END);
				red = XMLTools.GetRequiredInt32Attribute(componentNode, prefix + RED_ATTRIBUTE_NAME_END);
				green = XMLTools.GetRequiredInt32Attribute(componentNode, prefix + GREEN_ATTRIBUTE_NAME_END);
				blue = XMLTools.GetRequiredInt32Attribute(componentNode, prefix + BLUE_ATTRIBUTE_NAME_END);
			}
		}

		public void Serialize(XmlDocument xmlDoc, XmlNode componentNode, string prefix)
		{
			// Uses the same naming rule as DeSerialize, so a node written with a given prefix
			// reads back with that prefix.
			if (prefix == null)
			{
				XMLTools.AddAttribute(xmlDoc, componentNode, TRANSPARENCY_ATTRIBUTE_NAME, transparency);
				XMLTools.AddAttribute(xmlDoc, componentNode, RED_ATTRIBUTE_NAME, red);
				XMLTools.AddAttribute(xmlDoc, componentNode, GREEN_ATTRIBUTE_NAME, green);
				XMLTools.AddAttribute(xmlDoc, componentNode, BLUE_ATTRIBUTE_NAME, blue);
			}
			else
			{
				XMLTools.AddAttribute(xmlDoc, componentNode, prefix + TRANSPARENCY_ATTRIBUTE_NAME_END, transparency);
				XMLTools.AddAttribute(xmlDoc, componentNode, prefix + RED_ATTRIBUTE_NAME_END, red);
				XMLTools.AddAttribute(xmlDoc, componentNode, prefix + GREEN_ATTRIBUTE_NAME_END, green);
				XMLTools.AddAttribute(xmlDoc, componentNode, prefix + BLUE_ATTRIBUTE_NAME_END, blue);
			}
		}

		public void Configure(float transparency)
		{
			// Example: stored 0.5 and factor 0.8 give 0.4, which Alpha turns into (int)(0.4*255) =
			// 102. Each call starts again from the stored value, so repeated calls do not
			// compound.
			this.configuredTransparency = this.transparency * transparency;
		}

		public void SetToDefaults(float transparency, int red, int green, int blue)
		{
			this.transparency = transparency;
			this.red = red;
			this.green = green;
			this.blue = blue;
		}

		public void SetToDefaults(Color color)
		{
			// The byte alpha is scaled into the 0-to-1 range, so Color.White with A=255 gives
			// transparency 1.0.
			SetToDefaults(((float)color.A) / 255.0f, color.R, color.G, color.B);
		}

		public object Clone()
		{
			// Only the four persisted fields are copied; the copy's configuredTransparency stays
			// 1.0 until its own Configure call.
			ColorSettings newColorSettings = new ColorSettings();
			newColorSettings.transparency = transparency;
			newColorSettings.red = red;
			newColorSettings.green = green;
			newColorSettings.blue = blue;
			return newColorSettings;
		}

		#region properties
		
		// shadow properties that convert the underlying value to the value to be displayed in the PropertyGrid and help
		[Obfuscation(Exclude=true)]
		public float Transparency
		{
			get { return transparency; }
			set { transparency = value; }
		}
		
		[Obfuscation(Exclude=true)]
		public int PreAlpha
		{
			// Truncates rather than rounds: transparency 0.5 gives 127.
			get { return (int)(transparency * 255.0f); }
			set { transparency = (value == 0) ? 0.0f : (float)value / 255.0f; }
		}

		[Obfuscation(Exclude=true)]
		public int Alpha
		{
			// Before any Configure call this returns 255, since configuredTransparency starts at
			// 1.0.
			get { return (int)(configuredTransparency * 255.0f); }
		}

		[Obfuscation(Exclude=true)]
		public int Red
		{
			get { return red; }
			set { red = value; }
		}

		[Obfuscation(Exclude=true)]
		public int Green
		{
			get { return green; }
			set { green = value; }
		}

		[Obfuscation(Exclude=true)]
		public int Blue
		{
			get { return blue; }
			set { blue = value; }
		}

		[Obfuscation(Exclude=true)]
		public Color PreColor
		{
			// Color.FromArgb throws ArgumentException if any component lies outside 0-255.
			get { return Color.FromArgb(PreAlpha, Red, Green, Blue); }
			set { PreAlpha = value.A; Red = value.R; Green = value.G; Blue = value.B; }
		}

		[Obfuscation(Exclude=true)]
		public Color Color
		{
			// Unlike PreColor, this uses the configured alpha, so it reflects the factor passed to
			// Configure.
			get { return Color.FromArgb(Alpha, Red, Green, Blue); }
		}

		#endregion properties
	}
}
