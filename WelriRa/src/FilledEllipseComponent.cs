/*
 * Draws an ellipse filled with one solid colour and centred on the component's x and y. The two
 * radii and a ColorSettings are read from and written to the component's XML node, copied by
 * CloneFrom and scaled by ResizeToRect. Configure passes the transparency factor on to the colour
 * and derives width, height and the half-axes from the radii. The half-axes feed Left and Top, so
 * those two are only meaningful after Configure has run. Draw offsets the centre by the parent
 * position and fills the bounding box around it.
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
	internal class FilledEllipseComponent: Component, IDisposable
	{
		#region constants

		// constants for DeSerialization and Serialization
		private const string HORIZONTAL_RADIUS_ATTRIBUTE_NAME = "horizontalRadius";
		private const string VERTICAL_RADIUS_ATTRIBUTE_NAME = "verticalRadius";

		#endregion constants

		#region fields

		/// <summary>
		/// Set once Dispose(bool) has run; later calls skip the guarded block.
		/// </summary>
		private bool disposed;

		// fields that are accessed by Clone, DeSerialize, Serialize, Draw, Configure, CreateInstance, or Properties.
		// In the same order as the constructor
		private float horizontalRadius = -1.0f;
		/// <summary>
		/// The radii hold -1 until SetDefaults, DeSerialize or CloneFrom assigns them.
		/// </summary>
		private float verticalRadius = -1.0f;
		private ColorSettings colorSettings;

		// the following fields are not written and are defaulted in the constructor.  It is ok to redefault them
		// when the constructor is called.
		private float axisX = -1.0f;
		/// <summary>
		/// Half-width and half-height of the ellipse, set by Configure; both stay -1 until it runs.
		/// </summary>
		private float axisY = -1.0f;

		#endregion fields

		#region constructors and destructors

		// default constructor
		public FilledEllipseComponent()
		{
		}

		~FilledEllipseComponent()
		{
			// Finalizer path: passes false, so no managed objects are expected to be touched.
			Dispose(false);
		}

		#region refcounting

		public void Dispose()
		{
			Dispose(true);
			// Explicit disposal has already happened, so the runtime need not run the finalizer.
			GC.SuppressFinalize(this);
		}

		// Dispose() calls Dispose(true)
		// True says to release both managed and unmanaged resources.
		protected override void Dispose(Boolean disposing)
		{
			// call super's
			base.Dispose(disposing);

			// This class holds nothing of its own to release, so disposal only records the flag.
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
			get { return WelriRa.Properties.Resources.FilledEllipseComponent_PropertiesHelpTopic; }
		}

		[Obfuscation(Exclude=true)]
		public override string FriendlyName
		{
			get { return WelriRa.Properties.Resources.FilledEllipseComponent_FriendlyName; }
		}
		
		#endregion properties

		#endregion metadata

		#region serialization methods

		public override void DeSerialize(string gaugeDir, XPathNavigator componentNode)
		{
			base.DeSerialize(gaugeDir, componentNode);
			// Both radii are required, and the colour attributes are read from the same node
			// without a prefix.
			horizontalRadius = XMLTools.GetRequiredFloatAttribute(componentNode, HORIZONTAL_RADIUS_ATTRIBUTE_NAME);
			verticalRadius = XMLTools.GetRequiredFloatAttribute(componentNode, VERTICAL_RADIUS_ATTRIBUTE_NAME);
			colorSettings = new ColorSettings(componentNode, null);
		}

		public override void Serialize(string gaugeDir, XmlDocument xmlDoc, XmlNode componentNode)
		{
			base.Serialize(gaugeDir, xmlDoc, componentNode);
			XMLTools.AddAttribute(xmlDoc, componentNode, HORIZONTAL_RADIUS_ATTRIBUTE_NAME, horizontalRadius);
			XMLTools.AddAttribute(xmlDoc, componentNode, VERTICAL_RADIUS_ATTRIBUTE_NAME, verticalRadius);
			colorSettings.Serialize(xmlDoc, componentNode, null);
		}

		#endregion serialization methods

		#region virtual method inherited from Component

		public override void CloneFrom(Component orig)
		{
			// The cast throws InvalidCastException if orig is not a FilledEllipseComponent.
			FilledEllipseComponent origFEC = (FilledEllipseComponent)orig;
			horizontalRadius = origFEC.horizontalRadius;
			verticalRadius = origFEC.verticalRadius;

			// settings
			colorSettings = (ColorSettings)origFEC.colorSettings.Clone();

			// call super's
			base.CloneFrom(orig);
		}

		public override void Configure(float transparency, System.Collections.Generic.IList<Input> inputs, System.Collections.Generic.IList<DataProfile> dataLogger)
		{
			colorSettings.Configure(transparency);
			// Example: radius 10 gives width 20 and axisX 10, so Left becomes x - 10, the
			// ellipse's left edge.
			width = horizontalRadius * 2.0f;
			height = verticalRadius * 2.0f;
			
			axisX = width / 2.0f;
			axisY = height / 2.0f;

			// call super's
			base.Configure(transparency, inputs, dataLogger);
		}

		#endregion virtual method inherited from Component
		
		#region abstract methods inherited from Component

		public override Component CreateInstance()
		{
			// call constructor
			return new FilledEllipseComponent();
		}
		
		public override void Draw(Graphics buffer, float parentX, float parentY, System.Collections.Generic.IList<DataProfile> dataLogger, bool useTestValues)
		{
			// do overall drawing first

			float trueX = parentX + x;
			float trueY = parentY + y;
			
			// x and y are the centre, so the box starts one radius left and up. A centre of
			// (50,40) with radii 10 and 5 fills a 20 by 10 box at (40,35). The brush is disposed
			// right after the fill.
			using(Brush brush = new SolidBrush(colorSettings.Color))
				buffer.FillEllipse(brush, trueX - horizontalRadius, trueY - verticalRadius, horizontalRadius * 2.0f, verticalRadius * 2.0f);
			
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
			horizontalRadius = 10.0f;
			verticalRadius = 10.0f;
			colorSettings = new ColorSettings();
			colorSettings.SetToDefaults(Color.White);
			
			// derived from other values
			x = horizontalRadius + 1.0f;
			// With both radii at 10, the default centre is (11,11), which puts the bounding box
			// one unit in from the origin.
			y = verticalRadius + 1.0f;
		}

		#region properties

		protected override void GetPropertyGroups(System.Collections.Generic.List<PropertyGroup> propertyGroups)
		{
			// call super's
			base.GetPropertyGroups(propertyGroups);
			
			// size settings
			PropertyGroup propertyGroup = new PropertyGroup("Ellipse Settings");
			propertyGroups.Add(propertyGroup);
			// The group collects both radii and the fill colour under "Ellipse Settings".
			propertyGroup.Properties.Add(new FloatProperty("HorizontalRadius", "Horizontal Radius", (float) 0.000001, (float) 2000.0, (float) 1.0));
			propertyGroup.Properties.Add(new FloatProperty("VerticalRadius", "Vertical Radius", (float) 0.000001, (float) 2000.0, (float) 1.0));
			propertyGroup.Properties.Add(new ColorProperty("ColorSettings", "Fill"));
		}

		public override void ResizeToRect(RectangleF rect, double deltaRatioWidth, double deltaRatioHeight, double deltaCombinedRatio)
		{
			// call super's
			base.ResizeToRect(rect, deltaRatioWidth, deltaRatioHeight, deltaCombinedRatio);

			// x is now the center, and we need to reset y too because is potentially has been flipped because scaled by a negative
			x = rect.Left + (rect.Width / 2.0f);
			y = rect.Top + (rect.Height / 2.0f);

			// properties that are dimensions
			horizontalRadius = (float) Math.Max(0.000000999999974737875, horizontalRadius * deltaRatioWidth);
			// Each radius scales by its own axis ratio and is floored at a tiny positive value, so
			// a zero or negative ratio still leaves a positive radius. Radius 10 with a width
			// ratio of 1.5 becomes 15.
			verticalRadius = (float) Math.Max(0.000000999999974737875, verticalRadius * deltaRatioHeight);
		}

		#endregion properties

		#endregion concrete methods inherited from Component

		#region concrete properties

		[Obfuscation(Exclude=true)]
		public override string XmlNodeName
		{
			get { return WelriRa.Properties.Resources.FilledEllipseComponent_XmlNodeName; }
		}

		[Obfuscation(Exclude=true)]
		public override string Description
		{
			get { return WelriRa.Properties.Resources.FilledEllipseComponent_Description; }
		}

		[Obfuscation(Exclude=true)]
		public override float Left
		{
			// Depends on axisX from Configure; before that axisX is -1, and this returns x + 1.
			get { return x - axisX; }
		}

		[Obfuscation(Exclude=true)]
		public override float Top
		{
			get { return y - axisY; }
		}
		
		#endregion concrete properties
		
		#region properties and their attributes

		[Obfuscation(Exclude=true)]
		public float HorizontalRadius
		{
			get { return horizontalRadius; }
			set { horizontalRadius = value; }
		}

		[Obfuscation(Exclude=true)]
		public float VerticalRadius
		{
			get { return verticalRadius; }
			set { verticalRadius = value; }
		}

		[Obfuscation(Exclude=true)]
		public ColorSettings ColorSettings
		{
			// There is no setter, so callers edit the returned ColorSettings in place.
			get { return colorSettings; }
		}
		
		#endregion properties and their attributes
	}
}
