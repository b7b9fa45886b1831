/*
 * Holds the settings for one title card: whether it is shown, its text, text appearance,
 * background color, how long it lasts and whether and how long it fades in and out. All of it is
 * saved to and loaded from a single XML node. The timing values are attributes, the text is the
 * node's content, and the text and background color settings are written onto the same node. A
 * copy constructor deep-copies the two settings objects, so a snapshot and a live copy can be
 * changed independently. Configure prepares both settings objects.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Xml;
using System.Xml.XPath;

namespace WelriRa
{
	/// <summary>
	/// Summary description for Title.
	/// </summary>
	public class TitleData: IDisposable
	{	// XML attribute constants
		/// <summary>
		/// Except for the background prefix, each of these names is read as a required attribute in
		/// DeSerialize; the prefix is handed to ColorSettings so the background's attributes stay
		/// distinct on the shared node.
		/// </summary>
		private const string ENABLED_ATTRIBUTE_NAME				= "enabled";
		private const string BACKGROUND_COLOR_ATTRIBUTE_NAME_PREFIX	= "background";
		private const string DURATION_ATTRIBUTE_NAME			= "duration";
		private const string FADE_IN_ATTRIBUTE_NAME				= "fadeIn";
		private const string FADE_IN_DURATION_ATTRIBUTE_NAME	= "fadeInDuration";
		private const string FADE_OUT_ATTRIBUTE_NAME			= "fadeOut";
		private const string FADE_OUT_DURATION_ATTRIBUTE_NAME	= "fadeOutDuration";

		// Instance variables
		private	bool disposed;

		/// <summary>
		/// Starting state: disabled, empty text and 3 seconds on screen, with both fades off but
		/// set to 1 second if switched on.
		/// </summary>
		private	bool			enabled;
		private string			text					= "";
		/// <summary>
		/// Both settings objects are created with the instance, so they are not null after
		/// construction unless a setter assigns null.
		/// </summary>
		private	GaugeTextSettings	textSettings			= new GaugeTextSettings();
		private	ColorSettings	backgroundColor			= new ColorSettings();
		private double			durationSecs			= 3.0;
		private bool			fadeIn;
		private double			fadeInDurationSecs		= 1.0;
		private bool			fadeOut;
		private double			fadeOutDurationSecs		= 1.0;


		// *************************************************************************
		//  Constructor: TitleData()	
		// *************************************************************************
		public TitleData()
		{	// Set default text settings and colors
			// Default look is 64-point Arial in white, centered on both axes, with a 1 by 1
			// rectangle.
			textSettings.SetToDefaults(true, 1.0f, 1.0f, "Arial", 64.0f, false, false, false, null,
				StringAlignment.Center, StringAlignment.Center, System.Drawing.Color.White);
			// The background defaults to Transparent, so by default no background color shows.
			backgroundColor.SetToDefaults(System.Drawing.Color.Transparent);
		}


		// *************************************************************************
		//  Constructor: TitleData()	
		// *************************************************************************
		public TitleData(TitleData other)
		{
			// Flags, durations and the immutable string are copied directly.
			this.enabled					= other.enabled;
			this.text						= other.text;
			// The settings objects are cloned, so the copy and the source can be edited and
			// disposed separately.
			this.textSettings				= (GaugeTextSettings) other.textSettings.Clone();
			this.backgroundColor			= (ColorSettings) other.backgroundColor.Clone();
			this.durationSecs				= other.durationSecs;
			this.fadeIn						= other.fadeIn;
			this.fadeInDurationSecs			= other.fadeInDurationSecs;
			this.fadeOut					= other.fadeOut;
			this.fadeOutDurationSecs		= other.fadeOutDurationSecs;
		}


		// *************************************************************************
		//  Destructor: ~TitleData()	
		// *************************************************************************
		~TitleData()
		{
			Dispose(false);
		}


		// *************************************************************************
		//  Method: Dispose()
		// *************************************************************************
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}


		// *************************************************************************
		//  Method: Dispose()
		// *************************************************************************
		private void Dispose(bool disposing)
		{
			// The guard makes repeated Dispose calls harmless; only textSettings is released on
			// the explicit path.
			if (!disposed)
			{
				if (disposing)
				{
					if (textSettings != null)
					{
						textSettings.Dispose();
					}
				}
				disposed	= true;
			}
		}


		// *************************************************************************
		//  Method: DeSerialize()
		// *************************************************************************
		public void DeSerialize(XPathNavigator titleNode)
		{
			// Each timing value is read with XMLTools' required-attribute helpers, in the same
			// order Serialize writes them.
			this.enabled				= XMLTools.GetRequiredBoolAttribute(titleNode, ENABLED_ATTRIBUTE_NAME);
			this.durationSecs			= XMLTools.GetRequiredDoubleAttribute(titleNode, DURATION_ATTRIBUTE_NAME);
			this.fadeIn					= XMLTools.GetRequiredBoolAttribute(titleNode, FADE_IN_ATTRIBUTE_NAME);
			this.fadeInDurationSecs		= XMLTools.GetRequiredDoubleAttribute(titleNode, FADE_IN_DURATION_ATTRIBUTE_NAME);
			this.fadeOut				= XMLTools.GetRequiredBoolAttribute(titleNode, FADE_OUT_ATTRIBUTE_NAME);
			this.fadeOutDurationSecs	= XMLTools.GetRequiredDoubleAttribute(titleNode, FADE_OUT_DURATION_ATTRIBUTE_NAME);

			// The title text is the node's own text content, selected with the XPath ".", not an
			// attribute.
			this.text					= XMLTools.GetRequiredStringValue(titleNode, ".");

			// The existing settings objects are updated in place from the same node rather than
			// replaced.
			this.textSettings.DeSerialize(titleNode);

			this.backgroundColor.DeSerialize(titleNode, BACKGROUND_COLOR_ATTRIBUTE_NAME_PREFIX);
		}


		// *************************************************************************
		//  Method: Serialize()
		// *************************************************************************
		public void Serialize(XmlDocument xmlDoc, XmlNode titleNode)
		{
			XMLTools.AddAttribute(xmlDoc, titleNode, ENABLED_ATTRIBUTE_NAME, enabled);
			XMLTools.AddAttribute(xmlDoc, titleNode, DURATION_ATTRIBUTE_NAME, durationSecs);
			XMLTools.AddAttribute(xmlDoc, titleNode, FADE_IN_ATTRIBUTE_NAME, fadeIn);
			XMLTools.AddAttribute(xmlDoc, titleNode, FADE_IN_DURATION_ATTRIBUTE_NAME, fadeInDurationSecs);
			XMLTools.AddAttribute(xmlDoc, titleNode, FADE_OUT_ATTRIBUTE_NAME, fadeOut);
			XMLTools.AddAttribute(xmlDoc, titleNode, FADE_OUT_DURATION_ATTRIBUTE_NAME, fadeOutDurationSecs);
			// The text is written as node content, matching the "." read in DeSerialize.
			XMLTools.AddNodeText(xmlDoc, titleNode, text);

			textSettings.Serialize(xmlDoc, titleNode);

			backgroundColor.Serialize(xmlDoc, titleNode, BACKGROUND_COLOR_ATTRIBUTE_NAME_PREFIX);
		}


		// *************************************************************************
		//  Method: Configure()
		// *************************************************************************
		public void Configure()
		{
			// Both settings are configured with a fixed 1.0f, where StaticGaugeText passes a
			// caller-supplied transparency.
			textSettings.Configure(1.0f);
			backgroundColor.Configure(1.0f);
		}


		// *************************************************************************
		//  Property: Enabled
		// *************************************************************************
		public bool Enabled
		{
			get
			{
				return enabled;
			}
			set
			{
				enabled	= value;
			}
		}


		// *************************************************************************
		//  Property: Text
		// *************************************************************************
		public string Text
		{
			get
			{
				return text;
			}
			set
			{
				text	= value;
			}
		}


		// *************************************************************************
		//  Property: TextSettings
		// *************************************************************************
		public GaugeTextSettings TextSettings
		{
			get
			{
				return textSettings;
			}
			set
			{
				// Replaces the settings object outright; ForegroundColor then reads from and
				// writes to the new one.
				textSettings	= value;
			}
		}


		// *************************************************************************
		//  Property: ForegroundColor
		// *************************************************************************
		public ColorSettings ForegroundColor
		{
			get
			{
				// There is no separate field: the foreground color lives inside textSettings, so
				// changing it here changes the text settings' color, and the reverse.
				return textSettings.ColorSettings;
			}
			set
			{
				textSettings.ColorSettings	= value;
			}
		}


		// *************************************************************************
		//  Property: BackgroundColor
		// *************************************************************************
		public ColorSettings BackgroundColor
		{
			get
			{
				return backgroundColor;
			}
			set
			{
				backgroundColor	= value;
			}
		}


		// *************************************************************************
		//  Property: DurationSecs
		// *************************************************************************
		public double DurationSecs
		{
			get
			{
				return durationSecs;
			}
			set
			{
				durationSecs	= value;
			}
		}


		// *************************************************************************
		//  Property: FadeIn
		// *************************************************************************
		public bool FadeIn
		{
			get
			{
				return fadeIn;
			}
			set
			{
				fadeIn	= value;
			}
		}


		// *************************************************************************
		//  Property: FadeInDurationSecs
		// *************************************************************************
		public double FadeInDurationSecs
		{
			get
			{
				return fadeInDurationSecs;
			}
			set
			{
				fadeInDurationSecs	= value;
			}
		}


		// *************************************************************************
		//  Property: FadeOut
		// *************************************************************************
		public bool FadeOut
		{
			get
			{
				return fadeOut;
			}
			set
			{
				fadeOut	= value;
			}
		}


		// *************************************************************************
		//  Property: FadeOutDurationSecs
		// *************************************************************************
		public double FadeOutDurationSecs
		{
			get
			{
				return fadeOutDurationSecs;
			}
			set
			{
				fadeOutDurationSecs	= value;
			}
		}
	}
}
