/*
 * Draws a solid-filled rectangle whose top-left corner is the component's x and y, optionally with
 * rounded corners. Width, height, the corner flag, the corner radius and a ColorSettings
 * round-trip through the XML node; the corner attributes are optional on read. Configure forwards
 * the transparency factor to the colour, so the brush in Draw uses the scaled alpha. Draw either
 * fills the plain rectangle or builds a closed path of four quarter arcs joined by straight edges,
 * with the corner radius capped at half the shorter side.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Reflection;
using System.Xml;
using System.Xml.XPath;
using WelriRa.Property;

namespace WelriRa
{
	internal class FilledRectangleComponent: Component, IDisposable
	{
		#region constants

		// constants for DeSerialization and Serialization
		private const string WIDTH_ATTRIBUTE_NAME = "width";
		private const string HEIGHT_ATTRIBUTE_NAME = "height";
		private const string ROUND_CORNERS_ATTRIBUTE_NAME = "roundCorners";
		private const string CORNER_RADIUS_ATTRIBUTE_NAME = "cornerRadius";

		#endregion constants

		#region fields

		/// <summary>
		/// Guards the block in Dispose(bool) so it only takes effect once.
		/// </summary>
		private bool disposed;

		// fields that are accessed by Clone, DeSerialize, Serialize, Draw, Configure, CreateInstance, or Properties.
		// In the same order as the constructor
		private bool roundCorners;
		private ColorSettings colorSettings;
		/// <summary>
		/// Only used when roundCorners is set; 5 is also the value used when the attribute is
		/// missing.
		/// </summary>
		private float cornerRadius = 5;

		#endregion fields

		#region constructors and destructors

		// default constructor
		public FilledRectangleComponent()
		{
		}

		~FilledRectangleComponent()
		{
			Dispose(false);
		}

		#region refcounting

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		// Dispose() calls Dispose(true)
		// True says to release both managed and unmanaged resources.
		protected override void Dispose(Boolean disposing)
		{
			// call super's
			base.Dispose(disposing);

			// No resources are held here, so disposal only records that it has happened.
			if (!disposed)
			{
				disposed = true;
			}
		}

		#endregion refcounting

		#endregion constructors and destructors

		#region metadata
		
		#region properties

		[Obfuscation(Exclude=true)]
		public override string PropertiesHelpTopic
		{
			get { return WelriRa.Properties.Resources.FilledRectangleComponent_PropertiesHelpTopic; }
		}

		[Obfuscation(Exclude=true)]
		public override string FriendlyName
		{
			get { return WelriRa.Properties.Resources.FilledRectangleComponent_FriendlyName; }
		}
		
		#endregion properties

		#endregion metadata

		#region serialization methods

		public override void DeSerialize(string gaugeDir, XPathNavigator componentNode)
		{
			base.DeSerialize(gaugeDir, componentNode);
			width = XMLTools.GetRequiredFloatAttribute(componentNode, WIDTH_ATTRIBUTE_NAME);
			height = XMLTools.GetRequiredFloatAttribute(componentNode, HEIGHT_ATTRIBUTE_NAME);
			// Both corner attributes are optional: a missing roundCorners reads as false and a
			// missing cornerRadius as 5. Width, height and the colour attributes are required.
			roundCorners = XMLTools.GetBoolAttribute(componentNode, ROUND_CORNERS_ATTRIBUTE_NAME, false).Value;
			cornerRadius = XMLTools.GetFloatAttribute(componentNode, CORNER_RADIUS_ATTRIBUTE_NAME, (float) 5).Value;
			colorSettings = new ColorSettings(componentNode, null);
		}

		public override void Serialize(string gaugeDir, XmlDocument xmlDoc, XmlNode componentNode)
		{
			base.Serialize(gaugeDir, xmlDoc, componentNode);
			XMLTools.AddAttribute(xmlDoc, componentNode, WIDTH_ATTRIBUTE_NAME, width);
			XMLTools.AddAttribute(xmlDoc, componentNode, HEIGHT_ATTRIBUTE_NAME, height);
			XMLTools.AddAttribute(xmlDoc, componentNode, ROUND_CORNERS_ATTRIBUTE_NAME, roundCorners);
			XMLTools.AddAttribute(xmlDoc, componentNode, CORNER_RADIUS_ATTRIBUTE_NAME, cornerRadius);
			colorSettings.Serialize(xmlDoc, componentNode, null);
		}

		#endregion serialization methods

		#region virtual method inherited from Component

		public override void CloneFrom(Component orig)
		{
			// Throws InvalidCastException if orig is another component type.
			FilledRectangleComponent origFRC = (FilledRectangleComponent)orig;
			width = origFRC.width;
			height = origFRC.height;
			roundCorners = origFRC.roundCorners;
			cornerRadius = origFRC.cornerRadius;

			// settings
			colorSettings = (ColorSettings)origFRC.colorSettings.Clone();

			// call super's
			base.CloneFrom(orig);
		}

		public override void Configure(float transparency, System.Collections.Generic.IList<Input> inputs, System.Collections.Generic.IList<DataProfile> dataLogger)
		{
			// Only the colour needs configuring; width and height are used as stored.
			colorSettings.Configure(transparency);
			
			// call super's
			base.Configure(transparency, inputs, dataLogger);
		}

		#endregion virtual method inherited from Component
		
		#region abstract methods inherited from Component

		public override Component CreateInstance()
		{
			// call constructor
			return new FilledRectangleComponent();
		}
		
		public override void Draw(Graphics buffer, float parentX, float parentY, System.Collections.Generic.IList<DataProfile> dataLogger, bool useTestValues)
		{
			// do overall drawing first

			float trueX = parentX + x;
			float trueY = parentY + y;
			
			using(Brush brush = new SolidBrush(colorSettings.Color))
			{
				if (roundCorners)
				{
					// Example: width 50, height 20 and cornerRadius 15 give min(25, 10, 15) = 10,
					// so opposite arcs meet at most and never overlap along the short side.
					float theRadius = Math.Min(Math.Min(width / 2.0f, height / 2.0f), cornerRadius);		// GDI truncates to fit.

					// Each arc sits in a square of side 2*theRadius at one corner. The arcs start
					// at 180 degrees (top-left), then 270 (top-right), 0 (bottom-right) and 90
					// (bottom-left), each sweeping 90 degrees, with edge lines between them.
					using(GraphicsPath path = new GraphicsPath())
					{
						// build the path
						path.AddArc(trueX, trueY, theRadius * 2.0f, theRadius * 2.0f, 180, 90);
						path.AddLine(trueX + theRadius, trueY, trueX + width - theRadius, trueY);
						path.AddArc(trueX + width - theRadius * 2.0f, trueY, theRadius * 2.0f, theRadius * 2.0f, 270, 90);
						path.AddLine(trueX + width, trueY + theRadius, trueX + width, trueY + height - theRadius);
						path.AddArc(trueX + width - theRadius * 2.0f, trueY + height - theRadius * 2.0f, theRadius * 2.0f, theRadius * 2.0f, 0, 90);
						path.AddLine(trueX + theRadius, trueY + height, trueX + width - theRadius, trueY + height);
						path.AddArc(trueX, trueY + height - theRadius * 2.0f, theRadius * 2.0f, theRadius * 2.0f, 90, 90);
						path.AddLine(trueX, trueY + theRadius, trueX, trueY + height - theRadius);
						// Closes the outline back to the first arc so FillPath fills one closed
						// shape.
						path.CloseAllFigures();

						buffer.FillPath(brush, path);
					}
				}
				else
					buffer.FillRectangle(brush, trueX, trueY, width, height);
			}

			// call super's
			base.Draw(buffer, parentX, parentY, dataLogger, useTestValues);
		}

		#endregion abstract methods inherited from Component
		
		#region concrete methods inherited from Component

		public override void SetDefaults()
		{
			// call super's
			base.SetDefaults();
			
			// attributes
			width = 50.0f;
			// The defaults give a 50 by 50 opaque white square with square corners and a stored
			// radius of 5.
			height = 50.0f;
			colorSettings = new ColorSettings();
			colorSettings.SetToDefaults(Color.White);
			roundCorners = false;
			cornerRadius = 5;
		}

		#region properties

		protected override void GetPropertyGroups(System.Collections.Generic.List<PropertyGroup> propertyGroups)
		{
			// call super's
			base.GetPropertyGroups(propertyGroups);
			
			// size settings
			PropertyGroup propertyGroup = new PropertyGroup("Rectangle Settings");
			propertyGroups.Add(propertyGroup);
			propertyGroup.Properties.Add(new FloatProperty("Width", "Width", (float) 0.000001, (float) 2000.0, (float) 1.0));
			propertyGroup.Properties.Add(new FloatProperty("Height", "Height", (float) 0.000001, (float) 2000.0, (float) 1.0));
			propertyGroup.Properties.Add(new BoolProperty("RoundCorners", "Round Corners"));
			// Unlike the other entries, this one also receives this component and the name
			// "RoundCorners", the property whose setter raises OnPropertyChanged.
			propertyGroup.Properties.Add(new FloatProperty("CornerRadius", "Corner Radius", (float) 0.000001, (float) 2000.0, (float) 1.0, this, "RoundCorners"));
			propertyGroup.Properties.Add(new ColorProperty("ColorSettings", "Fill"));
		}

		/// <summary>
		/// Here only the corner radius is scaled, by the combined ratio, and it is floored at a
		/// tiny positive value; radius 5 with a combined ratio of 2 becomes 10. Width and height
		/// are not changed in this method.
		/// </summary>
		public override void ResizeToRect(RectangleF rect, double deltaRatioWidth, double deltaRatioHeight, double deltaCombinedRatio)
		{
			// call super's
			base.ResizeToRect(rect, deltaRatioWidth, deltaRatioHeight, deltaCombinedRatio);

			// properties that are dimensions
			cornerRadius = (float) Math.Max(0.000000999999974737875, cornerRadius * deltaCombinedRatio);
		}

		#endregion properties

		#endregion concrete methods inherited from Component

		#region concrete properties

		[Obfuscation(Exclude=true)]
		public override string XmlNodeName
		{
			get { return WelriRa.Properties.Resources.FilledRectangleComponent_XmlNodeName; }
		}

		[Obfuscation(Exclude=true)]
		public override string Description
		{
			get { return WelriRa.Properties.Resources.FilledRectangleComponent_Description; }
		}
		
		#endregion concrete properties
		
		#region properties and their attributes

		[Obfuscation(Exclude=true)]
		public bool RoundCorners
		{
			get { return roundCorners; }
			// Raises a change notification named "RoundCorners"; the other setters in this class
			// raise none.
			set { roundCorners = value; OnPropertyChanged("RoundCorners"); }
		}

		[Obfuscation(Exclude=true)]
		public float CornerRadius
		{
			get { return cornerRadius; }
			set { cornerRadius = value; }
		}

		[Obfuscation(Exclude=true)]
		public ColorSettings ColorSettings
		{
			// There is no setter, so the colour is edited in place through the returned object.
			get { return colorSettings; }
		}
		
		#endregion properties and their attributes
	}
}
