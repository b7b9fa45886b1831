/*
 * Renders a bitmap from two logged data columns, the X and Y inputs, using even and odd pens, or a
 * "No Data" placeholder instead. Size, alignment and both PenSettings round-trip through XML, with
 * the pen attributes prefixed "Even" and "Odd". Configure disposes the previous images and then
 * picks one of three cases: the shared sample log when no logger is given, the placeholder when
 * inputs aren't hooked up, or the input-chosen columns otherwise. Draw prefers the placeholder,
 * then the map.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Xml;
using System.Xml.XPath;
using System.Collections.Generic;
using WelriRa.Property;

namespace WelriRa
{
	public class MapComponent: ComponentWithInputs, IDisposable
	{
		#region constants

		/// <summary>
		/// Positions of the two inputs, matching the order of inputNames, so X is 0 and Y is 1.
		/// </summary>
		private enum INPUT_INDICES
		{
			X_INPUT_INDEX,
			Y_INPUT_INDEX,
		};
		
		// constants for DeSerialization and Serialization
		private const string WIDTH_ATTRIBUTE_NAME = "width";
		private const string HEIGHT_ATTRIBUTE_NAME = "height";
		private const string ALIGN_ATTRIBUTE_NAME = "align";
		private const string VALIGN_ATTRIBUTE_NAME = "vAlign";
		
		/// <summary>
		/// Shared by all instances and returned directly from InputNames.
		/// </summary>
		private static string[] inputNames = new string[] { "X", "Y" };

		#endregion constants

		#region fields

		private bool disposed;

		// fields that are accessed by Clone, DeSerialize, Serialize, Draw, Configure, CreateInstance, or Properties.
		// In the same order as the constructor
		private MapImage.HorizontalAlignment align = MapImage.HorizontalAlignment.Center;
		private MapImage.VerticalAlignment vAlign = MapImage.VerticalAlignment.Center;
		/// <summary>
		/// Pens handed to MapImage; Configure applies the transparency factor to their colours.
		/// </summary>
		PenSettings evenPenSettings, oddPenSettings;

		/// <summary>
		/// Owned by this component: disposed and replaced on each Configure call, and disposed in
		/// Dispose.
		/// </summary>
		public MapImage mapImage;
		/// <summary>
		/// The "No Data" placeholder; when it is set, Draw uses it instead of mapImage.
		/// </summary>
		private Bitmap thumbImage;

		#endregion fields

		#region constructors and destructors

		// default constructor
		public MapComponent()
		{
		}

		~MapComponent()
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

			if (!disposed)
			{
				// Owned graphics objects are released only on an explicit Dispose; the finalizer
				// path only sets the flag.
				if (disposing)
				{
					if (evenPenSettings != null)
						evenPenSettings.Dispose();
					if (oddPenSettings != null)
						oddPenSettings.Dispose();
					if (mapImage != null)
						mapImage.Dispose();
					if (thumbImage != null)
						thumbImage.Dispose();
				}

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
			get { return WelriRa.Properties.Resources.MapComponent_PropertiesHelpTopic; }
		}

		[Obfuscation(Exclude=true)]
		public override string FriendlyName
		{
			get { return WelriRa.Properties.Resources.MapComponent_FriendlyName; }
		}
		
		#endregion properties

		#endregion metadata

		#region serialization methods

		public override void DeSerialize(string gaugeDir, XPathNavigator componentNode)
		{
			base.DeSerialize(gaugeDir, componentNode);
			width = XMLTools.GetRequiredFloatAttribute(componentNode, WIDTH_ATTRIBUTE_NAME);
			height = XMLTools.GetRequiredFloatAttribute(componentNode, HEIGHT_ATTRIBUTE_NAME);
			// Missing alignment attributes fall back to Center. Parsing ignores case, and a name
			// matching no member makes Enum.Parse throw ArgumentException.
			string alignVal = XMLTools.GetStringAttribute(componentNode, ALIGN_ATTRIBUTE_NAME, MapImage.HorizontalAlignment.Center.ToString());
			string vAlignVal = XMLTools.GetStringAttribute(componentNode, VALIGN_ATTRIBUTE_NAME, MapImage.VerticalAlignment.Center.ToString());
			align = (MapImage.HorizontalAlignment)Enum.Parse(align.GetType(), alignVal, true);
			vAlign = (MapImage.VerticalAlignment)Enum.Parse(vAlign.GetType(), vAlignVal, true);
			// The "Even" and "Odd" prefixes match Serialize, so both pens' attributes can share
			// one node without clashing.
			evenPenSettings = new PenSettings(componentNode, "Even");
			oddPenSettings = new PenSettings(componentNode, "Odd");
		}

		public override void Serialize(string gaugeDir, XmlDocument xmlDoc, XmlNode componentNode)
		{
			base.Serialize(gaugeDir, xmlDoc, componentNode);
			XMLTools.AddAttribute(xmlDoc, componentNode, WIDTH_ATTRIBUTE_NAME, width);
			XMLTools.AddAttribute(xmlDoc, componentNode, HEIGHT_ATTRIBUTE_NAME, height);
			XMLTools.AddAttribute(xmlDoc, componentNode, ALIGN_ATTRIBUTE_NAME, align.ToString());
			XMLTools.AddAttribute(xmlDoc, componentNode, VALIGN_ATTRIBUTE_NAME, vAlign.ToString());
			evenPenSettings.Serialize(xmlDoc, componentNode, "Even");
			oddPenSettings.Serialize(xmlDoc, componentNode, "Odd");
		}

		#endregion serialization methods

		#region virtual method inherited from Component

		public override void CloneFrom(Component orig)
		{
			MapComponent source = (MapComponent)orig;

			// The images are not copied; the clone has none until its own Configure builds them.
			width = source.width;
			height = source.height;
			align = source.align;
			vAlign = source.vAlign;
			evenPenSettings = (PenSettings)source.evenPenSettings.Clone();
			oddPenSettings = (PenSettings)source.oddPenSettings.Clone();

			// call super's
			base.CloneFrom(orig);
		}

		public override void Configure(float transparency, IList<Input> inputs, IList<DataProfile> dataLogger)
		{
			ConfigureInputs(inputs, dataLogger);
			
			evenPenSettings.Configure(transparency);
			oddPenSettings.Configure(transparency);

			// The previous images are released before any case runs. Afterwards at most one of the
			// two exists, and neither does when a column lookup fails.
			if (thumbImage != null)
			{
				thumbImage.Dispose();
				thumbImage = null;
			}
			if (mapImage != null)
			{
				mapImage.Dispose();
				mapImage = null;
			}
			// With no logger, the map is built from the shared sample log and its preset X and Y
			// columns.
			if (dataLogger == null)
			{
				// The pens only need to outlive the MapImage constructor; both are disposed as
				// soon as it returns.
				using(Pen evenPen = evenPenSettings.Pen)
				{
					using(Pen oddPen = oddPenSettings.Pen)
						mapImage = new MapImage(width, height, align, vAlign, evenPen, oddPen, Component.sampleDataLogger, Component.sampleDataXColumnIndex, Component.sampleDataYColumnIndex);
				}
			}
			else if (!HasHookedUpInputs)
			{
				// The size is rounded up so a fractional size is still covered: 100.4 by 60 gives
				// a 101 by 60 bitmap at 96 dpi.
				thumbImage = new Bitmap((int)Math.Ceiling(width), (int)Math.Ceiling(height), System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
				// make it the right size
				thumbImage.SetResolution(96.0f, 96.0f);
				using(Graphics thumbBuffer = Graphics.FromImage(thumbImage))
				{
					ImageManager.SetGraphicsOptions(thumbBuffer);
					using(StringFormat strformat = new StringFormat())
					{
						using(Font font = new Font("Arial", 13.0f, FontStyle.Italic | FontStyle.Bold))
						{
							// The text uses the even pen's colour, including its configured alpha.
							using(Brush brush = new SolidBrush(Color.FromArgb(evenPenSettings.ColorSettings.Alpha, evenPenSettings.ColorSettings.Red, evenPenSettings.ColorSettings.Green, evenPenSettings.ColorSettings.Blue)))
							{
								strformat.LineAlignment = StringAlignment.Center;
								strformat.Alignment = StringAlignment.Center;
								// Centres the text both ways in a rectangle the size of the
								// component.
								thumbBuffer.DrawString("No Data", font, brush, new RectangleF(0, 0, width, height), strformat);
							}
						}
					}
				}
			}
			else
			{
				// use the actual datalogger with the input column chosen in the UI
				int tmpDataXColumnIndex = GetDataColumnIndex((int)INPUT_INDICES.X_INPUT_INDEX);
				// Both columns are read from the data file of the X input; the Y input's file
				// index is not used.
				int tmpDataYColumnIndex = GetDataColumnIndex((int)INPUT_INDICES.Y_INPUT_INDEX);

				// When a column is not found, both images stay null. Draw then draws
				// no image.
				if(tmpDataXColumnIndex != -1 && tmpDataYColumnIndex != -1)
				{
					using(Pen evenPen = evenPenSettings.Pen)
					{
						using(Pen oddPen = oddPenSettings.Pen)
							mapImage = new MapImage(width, height, align, vAlign, evenPen, oddPen, dataLogger[GetDataFileIndex((int)(INPUT_INDICES.X_INPUT_INDEX))], tmpDataXColumnIndex, tmpDataYColumnIndex);
					}
				}
			}
			// call super's
			base.Configure(transparency, inputs, dataLogger);
		}

		#endregion virtual method inherited from Component
		
		#region abstract methods inherited from Component

		public override Component CreateInstance()
		{
			// call constructor
			return new MapComponent();
		}
		
		/// <summary>
		/// The placeholder takes priority over the map; with neither, only the base drawing
		/// happens.
		/// </summary>
		public override void Draw(Graphics buffer, float parentX, float parentY, System.Collections.Generic.IList<DataProfile> dataLogger, bool useTestValues)
		{
			// do overall drawing first
			if (thumbImage != null)
				DrawImage(buffer, thumbImage, parentX + x, parentY + y);
			else if (mapImage != null)
				DrawImage(buffer, mapImage.MapBitmap, parentX + x, parentY + y);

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
			width = 100.0f;
			height = 100.0f;
			align = MapImage.HorizontalAlignment.Center;
			vAlign = MapImage.VerticalAlignment.Center;
			evenPenSettings = new PenSettings();
			// The defaults give a 100 by 100 centred map with white even pens and black odd pens,
			// both set up from 1.0.
			evenPenSettings.SetToDefaults(1.0f, Color.White);
			oddPenSettings = new PenSettings();
			oddPenSettings.SetToDefaults(1.0f, Color.Black);
		}

		protected override void GetPropertyGroups(System.Collections.Generic.List<PropertyGroup> propertyGroups)
		{
			// call super's
			base.GetPropertyGroups(propertyGroups);
			
			// size settings
			PropertyGroup propertyGroup = new PropertyGroup("Size Settings");
			propertyGroups.Add(propertyGroup);
			propertyGroup.Properties.Add(new FloatProperty("Width", "Width", (float) 0.000001, (float) 2000.0, (float) 1.0));
			propertyGroup.Properties.Add(new FloatProperty("Height", "Height", (float) 0.000001, (float) 2000.0, (float) 1.0));
			propertyGroup = new PropertyGroup("Path Settings");
			propertyGroups.Add(propertyGroup);
			propertyGroup.Properties.Add(new PenProperty("EvenPenSettings", "Even"));
			propertyGroup.Properties.Add(new PenProperty("OddPenSettings", "Odd"));
			propertyGroup.Properties.Add(new EnumProperty("Align", "Horizontal Alignment"));
			propertyGroup.Properties.Add(new EnumProperty("VAlign", "Vertical Alignment"));
		}

		#endregion concrete methods inherited from Component

		#region concrete properties

		public override IList<String> InputNames
		{
			// Returns the shared static array itself.
			get { return inputNames; }
		}

		[Obfuscation(Exclude=true)]
		public override string XmlNodeName
		{
			get { return WelriRa.Properties.Resources.MapComponent_XmlNodeName; }
		}

		[Obfuscation(Exclude=true)]
		public override string Description
		{
			get { return WelriRa.Properties.Resources.MapComponent_Description; }
		}
		
		#endregion concrete properties
		
		#region properties and their attributes

		[Obfuscation(Exclude=true)]
		public PenSettings EvenPenSettings
		{
			// There is no setter, so pen settings are edited in place through the returned object.
			get { return evenPenSettings; }
		}

		[Obfuscation(Exclude=true)]
		public PenSettings OddPenSettings
		{
			get { return oddPenSettings; }
		}

		[Obfuscation(Exclude=true)]
		public MapImage.HorizontalAlignment Align
		{
			get { return align; }
			set { align = value; }
		}

		[Obfuscation(Exclude=true)]
		public MapImage.VerticalAlignment VAlign
		{
			get { return vAlign; }
			set { vAlign = value; }
		}

		#endregion properties and their attributes

	}
}
