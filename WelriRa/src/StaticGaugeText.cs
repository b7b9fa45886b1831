/*
 * Provides a gauge component that draws one fixed string inside a rectangle, with the font, brush,
 * alignment and rectangle size held in a GaugeTextSettings object. The text and its settings are
 * read from and written to the component's XML node by DeSerialize and Serialize. CloneFrom copies
 * them and SetDefaults gives them starting values. Configure copies the settings' rectangle size
 * into the inherited width and height before the base class configures. Draw places that rectangle
 * at the parent offset plus the component's own x and y. The component owns the settings object
 * and releases it in Dispose.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Reflection;
using System.Xml;
using System.Xml.XPath;
using WelriRa.Property;

namespace WelriRa
{
	/// <summary>
	/// A gauge component that displays a text string.
	/// </summary>
	[SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable",
		Justification = "textSettings is disposed of in Dispose()")]
	public class StaticGaugeText: Component, IDisposable
	{	// XML attribute constants
		private const string TEXT_ATTRIBUTE_NAME	= "text";

		// Instance variables
		private	bool disposed;

		/// <summary>
		/// Displayed string, assigned by DeSerialize, SetDefaults, CloneFrom or the Text property
		/// and drawn unchanged on every Draw.
		/// </summary>
		private string			text;
		/// <summary>
		/// Owned settings object, null until DeSerialize, SetDefaults or CloneFrom assigns it, so
		/// Configure, Draw, Serialize and ResizeToRect need one of those to have run first.
		/// </summary>
		private GaugeTextSettings	textSettings;

		// *************************************************************************
		//  Constructor: StaticGaugeText()	
		// *************************************************************************
		public StaticGaugeText()
		{
		}


		// *************************************************************************
		//  Destructor: ~StaticGaugeText()	
		// *************************************************************************
		~StaticGaugeText()
		{
			// The finalizer passes false, so textSettings, a managed object that may already have
			// been finalized, is left alone.
			Dispose(false);
		}


		#region IDisposable Members

		// *************************************************************************
		//  Method: Dispose()
		// *************************************************************************
		public void Dispose()
		{
			Dispose(true);
			// After an explicit Dispose the finalizer has nothing left to do, so it is skipped.
			GC.SuppressFinalize(this);
		}

		#endregion


		// *************************************************************************
		//  Method: Dispose()
		// *************************************************************************
		protected override void Dispose(bool disposing)
		{
			// The base class is disposed on every call, including repeated ones; only this class's
			// own cleanup below is guarded by the disposed flag.
			base.Dispose(disposing);

			if (!disposed)
			{
				if (disposing)
				{
					if (textSettings != null)
					{
						textSettings.Dispose();
					}
				}
				// Set on both paths, so a later Dispose() after finalization or a second Dispose()
				// does not dispose textSettings again.
				disposed	= true;
			}
		}


		// *************************************************************************
		//  Property: PropertiesHelpTopic
		// *************************************************************************
		[Obfuscation(Exclude = true)]
		public override string PropertiesHelpTopic
		{
			get
			{
				return	Properties.Resources.StaticGaugeText_PropertiesHelpTopic;
			}
		}


		// *************************************************************************
		//  Property: FriendlyName
		// *************************************************************************
		[Obfuscation(Exclude = true)]
		public override string FriendlyName
		{
			get
			{
				return	Properties.Resources.StaticGaugeText_FriendlyName;
			}
		}


		// *************************************************************************
		//  Method: DeSerialize()
		// *************************************************************************
		public override void DeSerialize(string gaugeDir, XPathNavigator componentNode)
		{
			// Base attributes are read first; the text attribute is then fetched with the
			// required-attribute helper rather than an optional one.
			base.DeSerialize(gaugeDir, componentNode);

			text	= XMLTools.GetRequiredStringAttribute(componentNode, TEXT_ATTRIBUTE_NAME);

			// The settings are read from the same component node, not a child node, so their
			// attributes sit beside the text attribute.
			textSettings	= new GaugeTextSettings(componentNode, true);
		}


		// *************************************************************************
		//  Method: Serialize()
		// *************************************************************************
		public override void Serialize(string gaugeDir, XmlDocument xmlDoc, XmlNode componentNode)
		{
			base.Serialize(gaugeDir, xmlDoc, componentNode);

			XMLTools.AddAttribute(xmlDoc, componentNode, TEXT_ATTRIBUTE_NAME, text);

			// Writes the settings onto the same node, mirroring DeSerialize, so a saved component
			// reloads with the same attributes.
			textSettings.Serialize(xmlDoc, componentNode);
		}


		// *************************************************************************
		//  Method: CloneFrom()
		// *************************************************************************
		public override void CloneFrom(Component orig)
		{
			// The cast throws InvalidCastException when orig is some other component type, so only
			// a StaticGaugeText can be cloned from.
			StaticGaugeText	component	= (StaticGaugeText) orig;

			text			= component.text;
			// Cloned rather than shared, so changing the copy's settings leaves the original's
			// untouched.
			textSettings	= (GaugeTextSettings) component.textSettings.Clone();

			// Base fields are copied last, after this class's own state is in place.
			base.CloneFrom(orig);
		}		


		// *************************************************************************
		//  Method: Configure()
		// *************************************************************************
		public override void Configure(float transparency, IList<Input> inputs, IList<DataProfile> dataLogger)
		{
			// The settings are configured with the same transparency the base class receives
			// below.
			textSettings.Configure(transparency);

			// The inherited size follows the text rectangle: the 50 by 25 rectangle from
			// SetDefaults gives the component a width of 50 and a height of 25 before the base
			// class configures.
			width	= textSettings.RectWidth;
			height	= textSettings.RectHeight;

			base.Configure(transparency, inputs, dataLogger);
		}


		// *************************************************************************
		//  Method: CreateInstance()
		// *************************************************************************
		public override Component CreateInstance()
		{
			return new StaticGaugeText();
		}


		// *************************************************************************
		//  Method: Draw()
		// *************************************************************************
		public override void Draw(Graphics buffer, float parentX, float parentY, IList<DataProfile> dataLogger,
			bool useTestValues)
		{
			// The absolute position is the parent origin plus this component's offset, so a parent
			// at (100, 40) with x = 10 and y = 5 draws the text rectangle at (110, 45).
			float	absX	= parentX + x;
			float	absY	= parentY + y;

			// The font, brush and format are disposed after each draw, so these settings
			// properties must hand out objects the caller may release.
			using (Font font	= textSettings.Font)
			using (Brush brush	= textSettings.Brush)
			using (StringFormat stringFormat	= textSettings.StringFormat)
			{
				buffer.DrawString(text, font, brush, new RectangleF(absX, absY, textSettings.RectWidth,
					textSettings.RectHeight), stringFormat);
			}

			// The base class draws after the text, so anything it paints goes over the string.
			base.Draw(buffer, parentX, parentY, dataLogger, useTestValues);
		}


		// *************************************************************************
		//  Method: SetDefaults()
		// *************************************************************************
		public override void SetDefaults()
		{
			base.SetDefaults();

			// The default displayed string reuses the attribute-name constant, so a new component
			// shows the word "text".
			text		= TEXT_ATTRIBUTE_NAME;
			textSettings	= new GaugeTextSettings();

			// The default rectangle is 50 by 25 in 12-point Arial, white, and aligned Near on both
			// axes.
			textSettings.SetToDefaults(true, 50.0f, 25.0f, "Arial", 12.0f, false, false, false, null,
				StringAlignment.Near, StringAlignment.Near, Color.White);
		}


		// *************************************************************************
		//  Method: GetPropertyGroups()
		// *************************************************************************
		protected override void GetPropertyGroups(List<PropertyGroup> propertyGroups)
		{
			// Base groups are added first, so "Text Settings" is appended after them.
			base.GetPropertyGroups(propertyGroups);

			PropertyGroup	propertyGroup	= new PropertyGroup("Text Settings");
			propertyGroups.Add(propertyGroup);

			// The names given match this class's Text and TextSettings properties; the same
			// "TextSettings" name is used by the title dialog's TextProperty.
			propertyGroup.Properties.Add(new StringProperty("Text", "Text", true));
			propertyGroup.Properties.Add(new TextProperty("TextSettings", "Text"));
			// The dotted names reach into the settings object's RectWidth and RectHeight, the same
			// size that Configure copies into width and height.
			propertyGroup.Properties.Add(new FloatProperty("TextSettings.RectWidth", "Text Rectangle Width",
				0.000001f, 2000.0f, 1.0f));
			propertyGroup.Properties.Add(new FloatProperty("TextSettings.RectHeight", "Text Rectangle Height",
				0.000001f, 2000.0f, 1.0f));
		}


		// *************************************************************************
		//  Method: ResizeToRect()
		// *************************************************************************
		public override void ResizeToRect(RectangleF rect, double deltaRatioWidth, double deltaRatioHeight,
			double deltaCombinedRatio)
		{
			base.ResizeToRect(rect, deltaRatioWidth, deltaRatioHeight, deltaCombinedRatio);

			// The text settings are scaled by the same width, height and combined ratios the base
			// class used, so they keep pace with the component's new rectangle.
			textSettings.Resize(deltaRatioWidth, deltaRatioHeight, deltaCombinedRatio);
		}


		// *************************************************************************
		//  Property: XmlNodeName
		// *************************************************************************
		[Obfuscation(Exclude = true)]
		public override string XmlNodeName
		{
			get
			{
				return	Properties.Resources.StaticGaugeText_XmlNodeName;
			}
		}


		// *************************************************************************
		//  Property: Description
		// *************************************************************************
		[Obfuscation(Exclude = true)]
		public override string Description
		{
			get
			{
				return	Properties.Resources.StaticGaugeText_Description;
			}
		}


		// *************************************************************************
		//  Property: Text
		// *************************************************************************
		[Obfuscation(Exclude = true)]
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
		[Obfuscation(Exclude = true)]
		public GaugeTextSettings TextSettings
		{
			get
			{
				// There is no setter; callers change the returned settings object in place.
				return textSettings;
			}
		}
	}
}
