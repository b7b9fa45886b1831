/*
 * A gauge component that draws a scrolling tape of minor and major ticks around one input value,
 * with a fixed marker line at the tape's centre. Settings come from SetDefaults, DeSerialize or
 * CloneFrom. Configure must then run before Draw, because it measures the labels, sets width and
 * height, and derives valuesPerPixel. Draw clamps or loops the value, calls DrawTicks for the
 * minor and then the major ticks, and draws the marker over them. The orientationIndex derived
 * from the Orientation string picks the horizontal (0, 1) or vertical (2, 3) geometry in
 * Configure, DrawTicks, Draw and ResizeToRect.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using System.Drawing;
using System.Drawing.Imaging;
using System.Reflection;
using WelriRa.Property;
using WelriRa.Properties;

namespace WelriRa
{
	internal class TickerTapeComponent : ComponentWithInputs, IDisposable
	{
		private const string ORIENTATION_ATTRIBUTE_NAME = "orientation";
		private const string REVERSE_ATTRIBUTE_NAME = "reverse";
		private const string MIN_VALUE_ATTRIBUTE_NAME = "minValue";
		private const string MAX_VALUE_ATTRIBUTE_NAME = "maxValue";
		private const string LOOP_ATTRIBUTE_NAME = "loop";
		private const string LENGTH_ATTRIBUTE_NAME = "length";
		private const string SPACING_ATTRIBUTE_NAME = "spacing";
		private const string MINOR_TICK_ATTRIBUTE_NAME_PREFIX = "minor";
		private const string MAJOR_TICK_ATTRIBUTE_NAME_PREFIX = "major";
		private const string LABEL_OFFSET_ATTRIBUTE_NAME = "labelOffset";
		private const string VALUE_LINE_LENGTH_ATTRIBUTE_NAME = "valueLineLength";
		private const string VALUE_LINE_PEN_ATTRIBUTE_NAME_PREFIX = "valueLine";
		
		/// <summary>
		/// The order of this array matters: the index of the matching string drives all the layout
		/// code. The Orientation setter matches strings exactly, so stored values must equal these
		/// entries character for character.
		/// </summary>
		private static string[] ORIENTATION_VALUES = {"Horizontal, Units on Top", "Horizontal, Units on Bottom", "Vertial, Units on Left", "Vertical, Units on Right"};
		
		private static String[] inputNames = new string[1];

		private enum INPUT_INDICES{VALUE_INPUT_INDEX=0};

		private bool disposed;
		private string orientation;
		/// <summary>
		/// Holds -1 until Orientation is set, and also for a string that is not in
		/// ORIENTATION_VALUES. A -1 takes the horizontal branches (&lt; 2) but matches no case in
		/// Draw's switch, so no marker line is drawn.
		/// </summary>
		private int orientationIndex = -1;
		private bool reverse ;
		private double minValue = -1;
		private double maxValue = -1;
		private bool loop;
		private float length = -1;
		private float spacing = -1;
		private AnalogTickSettings minorTickSettings;
		private AnalogTickSettings majorTickSettings;
		private float labelOffset = -1;
		private GaugeTextSettings textSettings;
		private float valueLineLength = -1;
		private PenSettings valueLinePenSettings;
		private double testValue;
		private float labelWidth;
		private float labelHeight;

		/// <summary>
		/// Data units per pixel along the tape, derived in Configure from the major tick unit and
		/// spacing. Draw relies on it being current.
		/// </summary>
		private double valuesPerPixel;

		static TickerTapeComponent()
		{
			inputNames[(int)INPUT_INDICES.VALUE_INPUT_INDEX] = "Value";
		}

		public TickerTapeComponent()
		{

		}

		~TickerTapeComponent()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The disposed flag makes repeated calls harmless. The settings objects are disposed only
		/// on an explicit Dispose, not from the finalizer.
		/// </summary>
		protected override void Dispose(bool disposing)
		{			
			base.Dispose(disposing);
			if (!disposed)
			{
				if (disposing)
				{
					if (minorTickSettings != null)
						minorTickSettings.Dispose();
					if (majorTickSettings != null)
						majorTickSettings.Dispose();			
					if (textSettings != null)
						textSettings.Dispose();
					if (valueLinePenSettings != null)
						valueLinePenSettings.Dispose();
				}
				disposed = true;
			}
		}

		[Obfuscation(Exclude=true)]
		public override string PropertiesHelpTopic
		{
			get
			{
				return WelriRa.Properties.Resources.TickerTape_PropertiesHelpTopic;
			}
		}

		[Obfuscation(Exclude=true)]
		public override string FriendlyName
		{
			get
			{
				return WelriRa.Properties.Resources.TickerTape_FriendlyName;
			}
		}

		public override IList<string> InputNames
		{
			get
			{
				return inputNames;
			}
		}

		public override void DeSerialize(string gaugeDir, XPathNavigator componentNode)
		{
			base.DeSerialize(gaugeDir, componentNode);

			// Assigned through the property so that orientationIndex is recomputed. On a fresh
			// instance textSettings is still null here, so the setter's alignment step is skipped
			// and the alignment comes from the GaugeTextSettings read below.
			Orientation = XMLTools.GetRequiredStringAttribute(componentNode, ORIENTATION_ATTRIBUTE_NAME);
			reverse = XMLTools.GetRequiredBoolAttribute(componentNode, REVERSE_ATTRIBUTE_NAME);
			minValue = XMLTools.GetRequiredDoubleAttribute(componentNode, MIN_VALUE_ATTRIBUTE_NAME);
			maxValue = XMLTools.GetRequiredDoubleAttribute(componentNode, MAX_VALUE_ATTRIBUTE_NAME);
			loop = XMLTools.GetRequiredBoolAttribute(componentNode, LOOP_ATTRIBUTE_NAME);
			length = XMLTools.GetRequiredFloatAttribute(componentNode, LENGTH_ATTRIBUTE_NAME);
			spacing = XMLTools.GetRequiredFloatAttribute(componentNode, SPACING_ATTRIBUTE_NAME);
			labelOffset = XMLTools.GetRequiredFloatAttribute(componentNode, LABEL_OFFSET_ATTRIBUTE_NAME);
			valueLineLength = XMLTools.GetRequiredFloatAttribute(componentNode, VALUE_LINE_LENGTH_ATTRIBUTE_NAME);

			minorTickSettings = new AnalogTickSettings(componentNode, MINOR_TICK_ATTRIBUTE_NAME_PREFIX);
			majorTickSettings = new AnalogTickSettings(componentNode, MAJOR_TICK_ATTRIBUTE_NAME_PREFIX);
		
			textSettings = new GaugeTextSettings(componentNode, false);

			valueLinePenSettings = new PenSettings(componentNode, VALUE_LINE_PEN_ATTRIBUTE_NAME_PREFIX);
		}

		public override void Serialize(string gaugeDir, XmlDocument xmlDoc, XmlNode componentNode)
		{
			base.Serialize(gaugeDir, xmlDoc, componentNode);

			XMLTools.AddAttribute(xmlDoc, componentNode, ORIENTATION_ATTRIBUTE_NAME, orientation);	
			XMLTools.AddAttribute(xmlDoc, componentNode, REVERSE_ATTRIBUTE_NAME, reverse);	
			XMLTools.AddAttribute(xmlDoc, componentNode, MIN_VALUE_ATTRIBUTE_NAME, minValue);
			XMLTools.AddAttribute(xmlDoc, componentNode, MAX_VALUE_ATTRIBUTE_NAME, maxValue);
			XMLTools.AddAttribute(xmlDoc, componentNode, LOOP_ATTRIBUTE_NAME, loop);
			XMLTools.AddAttribute(xmlDoc, componentNode, LENGTH_ATTRIBUTE_NAME, length);
			XMLTools.AddAttribute(xmlDoc, componentNode, SPACING_ATTRIBUTE_NAME, spacing);
			XMLTools.AddAttribute(xmlDoc, componentNode, LABEL_OFFSET_ATTRIBUTE_NAME, labelOffset);
			XMLTools.AddAttribute(xmlDoc, componentNode, VALUE_LINE_LENGTH_ATTRIBUTE_NAME, valueLineLength);

			minorTickSettings.Serialize(xmlDoc, componentNode, MINOR_TICK_ATTRIBUTE_NAME_PREFIX);
			majorTickSettings.Serialize(xmlDoc, componentNode, MAJOR_TICK_ATTRIBUTE_NAME_PREFIX);
		
			textSettings.Serialize(xmlDoc, componentNode);

			valueLinePenSettings.Serialize(xmlDoc, componentNode, VALUE_LINE_PEN_ATTRIBUTE_NAME_PREFIX);
		}

		public override void CloneFrom(Component orig)
		{	
			TickerTapeComponent o = (TickerTapeComponent)orig;
			Orientation = o.orientation;
			reverse = o.reverse;
			minValue = o.minValue;
			maxValue = o.maxValue;
			loop = o.loop;
			length = o.length;
			spacing = o.spacing;
			labelOffset = o.labelOffset;
			testValue = o.testValue;
			valueLineLength = o.valueLineLength;
			// Settings are taken through Clone rather than by reference, because each component
			// disposes its own settings in Dispose.
			minorTickSettings = (AnalogTickSettings)o.minorTickSettings.Clone();
			majorTickSettings = (AnalogTickSettings)o.majorTickSettings.Clone();
			textSettings = (GaugeTextSettings)o.textSettings.Clone();
			valueLinePenSettings = (PenSettings)o.valueLinePenSettings.Clone();

			base.CloneFrom(orig);
		}

		public override void Configure(float transparency, IList<Input> inputs, IList<DataProfile> dataLogger)
		{
			minorTickSettings.Configure(transparency);
			majorTickSettings.Configure(transparency);
			textSettings.Configure(transparency);
			valueLinePenSettings.Configure(transparency);

			labelWidth = 0;
			labelHeight = 0;
			
			// A 1x1 bitmap exists only to provide a Graphics for measuring text. Only the min and
			// max labels are measured, and the larger of each dimension is used as the label size.
			using (Bitmap bitmap = new Bitmap(1, 1, PixelFormat.Format32bppPArgb))
			{
				using (Graphics graphics = Graphics.FromImage(bitmap))
				{
					bitmap.SetResolution(96, 96);
					ImageManager.SetGraphicsOptions(graphics);
				
					using (Font scaledFont = textSettings.Font)
					{
						SizeF minSize = graphics.MeasureString(minValue.ToString(), scaledFont);
						SizeF maxSize = graphics.MeasureString(maxValue.ToString(), scaledFont);
					
						labelWidth = Math.Max(minSize.Width, maxSize.Width);
						labelHeight = Math.Max(minSize.Height, maxSize.Height);
					}
				}
			}

			// For a horizontal tape, width is the tape length plus one label width, which leaves
			// half a label of room at each end because DrawTicks starts the tape at x + labelWidth
			// / 2. Height is the tallest of the marker line, a major tick with its label, and a
			// minor tick.
			if (orientationIndex < 2)
			{
				width = length + labelWidth;
				height = Math.Max(valueLineLength, Math.Max(majorTickSettings.Length + labelOffset + labelHeight, minorTickSettings.Length));
			}
			else
			{
				height = length + labelHeight;
				width = Math.Max(valueLineLength, Math.Max(majorTickSettings.Length + labelOffset + labelWidth, minorTickSettings.Length));
			}

			// Calc pixel to value ratio
			valuesPerPixel = majorTickSettings.Unit / spacing;

			base.Configure(transparency, inputs, dataLogger);
		}

		public override Component CreateInstance()
		{
			return new TickerTapeComponent();
		}

		public override void InitializeTestValues(IList<Input> inputs, IList<DataProfile> dataLogger)
		{
			// Load the test values with initial data.
			testValue = GetLoggerValue((int)INPUT_INDICES.VALUE_INPUT_INDEX, dataLogger);

			base.InitializeTestValues(inputs, dataLogger);
		}

		private void DrawTicks(Graphics buffer, float x, float y, AnalogTickSettings tickSettings, bool showLabel, double value)
		{
			// Avoid locking up is spacing is zero - won't be able to loop though
			// since extra incriments will always spit out a zero...

			using (Font scaledFont = textSettings.Font)
			{
				using (Brush brush = textSettings.Brush)
				{
					using (StringFormat format = textSettings.StringFormat)
					{
						// This is the value at the start edge of the tape, half a length before
						// the centre. For example, a value of 50, a length of 200 and 0.4 units
						// per pixel give 50 - 40 = 10.
						double nearestValueToBegin = value - ((length / 2) * valuesPerPixel);

						// Rounds up to the first tick at or after the start edge. With a unit of
						// 10 and a start of 13, Ceiling(1.3) is 2, so the first tick is 20.
						double dividedValue = nearestValueToBegin / tickSettings.Unit;
						dividedValue = Math.Ceiling(dividedValue);
						double nearestTickValue = tickSettings.Unit * dividedValue;

						// Back up a tick so that we can count forward to the max
						float pos = (float)((nearestTickValue - nearestValueToBegin) / valuesPerPixel);
						float space = spacing;
						// Minor ticks are spaced by the unit ratio. For example, a minor unit of
						// 5, a major unit of 10 and a spacing of 25 give 12.5 pixels.
						if (tickSettings == minorTickSettings)
							space *= (float)(minorTickSettings.Unit / majorTickSettings.Unit);

						if (space <= 0)
							return;

						// Starts one unit early because the loop adds the unit before drawing, so
						// the first tick drawn is nearestTickValue.
						double tickValue = nearestTickValue - tickSettings.Unit;

						if (orientationIndex < 2)
						{
							float curLengthStartX = x + labelWidth / 2;
							float curLengthEndX = curLengthStartX + length;

							using (Pen pen = tickSettings.Pen)
							{
								for (float i = pos; i <= length; i += space)
								{
									tickValue += tickSettings.Unit;

									// Without looping, out-of-range ticks are skipped but their
									// position still advances, so the gaps stay in place. With
									// looping, the tick value is passed to HandleLoopingValue and
									// drawn.
									if (loop)
										HandleLoopingValue(ref tickValue, minValue, maxValue);
									else
										if (tickValue < minValue || tickValue > maxValue)
											continue;

									float tickLine = 0;
									// Reverse mirrors the tape, measuring positions from its end
									// instead of its start.
									if (!reverse)
										tickLine = curLengthStartX + i;
									else
										tickLine = curLengthEndX - i;

									// For index 0, ticks rise from the bottom edge with labels
									// above them. Every other horizontal index, including -1,
									// hangs the ticks from the top edge.
									if (orientationIndex == 0)
									{
										buffer.DrawLine(pen, tickLine, y + height, tickLine, y + height - tickSettings.Length);
										if (showLabel)
											buffer.DrawString(tickValue.ToString(), scaledFont, brush, tickLine, y + height - tickSettings.Length - labelOffset, format);
									}
									else
									{
										buffer.DrawLine(pen, tickLine, y, tickLine, y + tickSettings.Length);
										if (showLabel)
											buffer.DrawString(tickValue.ToString(), scaledFont, brush, tickLine, y + tickSettings.Length + labelOffset, format);
									}
								}
							}
						}
						else
						{
							float curLengthStartY = y + labelHeight / 2;
							float curLengthEndY = curLengthStartY + length;

							using (Pen pen = tickSettings.Pen)
							{
								for (float i = pos; i <= length; i += space)
								{
									tickValue += tickSettings.Unit;

									if (loop)
										HandleLoopingValue(ref tickValue, minValue, maxValue);
									else
										if (tickValue < minValue || tickValue > maxValue)
											continue;

									float tickLine = 0;
									// In the vertical branch, the non-reversed tape counts up from
									// the bottom end.
									if (reverse)
										tickLine = curLengthStartY + i;
									else
										tickLine = curLengthEndY - i;

									// For index 2, ticks grow leftward from the right edge with
									// labels beyond them. Otherwise they grow rightward from the
									// left edge.
									if (orientationIndex == 2)
									{
										buffer.DrawLine(pen, x + width, tickLine, x + width - tickSettings.Length, tickLine);
										if (showLabel)
											buffer.DrawString(tickValue.ToString(), scaledFont, brush, x + width - tickSettings.Length - labelOffset, tickLine, format);
									}
									else
									{
										buffer.DrawLine(pen, x, tickLine, x + tickSettings.Length, tickLine);
										if (showLabel)
											buffer.DrawString(tickValue.ToString(), scaledFont, brush, x + tickSettings.Length + labelOffset, tickLine, format);
									}
								}
							}
						}
					}
				}
			}
		}

		public override void Draw(Graphics buffer, float parentX, float parentY, IList<DataProfile> dataLogger, bool useTestValues)
		{
			// Grab the data to display
			double value = 0;
			// The test value is shown when there is no logger data or when the caller asks for
			// test values.
			if (dataLogger == null || useTestValues)
				value = testValue;
			else
				value = GetLoggerValue((int)INPUT_INDICES.VALUE_INPUT_INDEX, dataLogger);

			// Create a looping or limited effect - limit the value to the min and max value settings.
			if (loop)
				HandleLoopingValue(ref value, minValue, maxValue);
			else if (value < minValue)
				value = minValue;
			else if (value > maxValue)
				value = maxValue;

			float gaugeXpos = parentX + x;
			float gaugeYpos = parentY + y;

			// Major ticks and their labels are drawn after the minor ticks, and the marker after
			// both, so each later layer paints over the earlier ones.
			DrawTicks(buffer, gaugeXpos, gaugeYpos, minorTickSettings, false, value);
			DrawTicks(buffer, gaugeXpos, gaugeYpos, majorTickSettings, true, value);

			using (Pen pen = valueLinePenSettings.Pen)
			{
				// The marker sits at width / 2, which is the tape's centre: the tape starts at x +
				// labelWidth / 2 and width = length + labelWidth. The centre is therefore exactly
				// where DrawTicks places the current value.
				switch (orientationIndex)
				{
					case 0:	// Horizontal, Units on Top
						float x = gaugeXpos + (width / 2);
						float y = gaugeYpos + height;
						float y2 = y - valueLineLength;
						buffer.DrawLine(pen, x, y, x, y2);
						break;
						
					case 1:	// Horizontal, Units on Bottom
						float x1 = gaugeXpos + (width / 2);
						float y1 = gaugeYpos + valueLineLength;
						buffer.DrawLine(pen, x1, gaugeYpos, x1, y1);
						break;
					
					case 2:	// Vertical, Units on Left
						float y3 = gaugeYpos + (height / 2);
						float x3 = gaugeXpos + width;
						float x4 = x3 - valueLineLength;
						buffer.DrawLine(pen, x3, y3, x4, y3);
						break;
					
					case 3:	// Vertical, Units on Right
						float y5 = gaugeYpos + (height / 2);;
						float x5 = gaugeXpos + valueLineLength;
						buffer.DrawLine(pen, gaugeXpos, y5, x5, y5);
						break;
				}
			}

			base.Draw(buffer, parentX, parentY, dataLogger, useTestValues);
		}

		public override void SetDefaults()
		{
			base.SetDefaults ();

			Orientation = ORIENTATION_VALUES[0];
			reverse = false;
			minValue = -100;
			maxValue = 100;
			loop = false;
			length = 200;
			spacing = 25;

			minorTickSettings = new AnalogTickSettings();
			minorTickSettings.SetToDefaults(5, 5, 1, Color.White);

			majorTickSettings = new AnalogTickSettings();
			majorTickSettings.SetToDefaults(10, 10, 1, Color.White);

			labelOffset = 10;

			textSettings = new GaugeTextSettings();
			textSettings.SetToDefaults(false, -1, -1, "Arial", 8, false, false, false, null, StringAlignment.Center, StringAlignment.Center, Color.White);

			valueLineLength = 30;
			valueLinePenSettings = new PenSettings();
			// An alpha of 127 out of 255 makes the default marker half-transparent black.
			valueLinePenSettings.SetToDefaults(1, System.Drawing.Color.FromArgb(127, Color.Black));

			testValue = 0;
		}

		/// <summary>
		/// Each property's first argument names a public property of this class. Length, Spacing
		/// and ValueLineLength have a small positive lower bound, which keeps valuesPerPixel finite
		/// and the tick loops advancing.
		/// </summary>
		protected override void GetPropertyGroups(List<PropertyGroup> propertyGroups)
		{
			base.GetPropertyGroups(propertyGroups);

			PropertyGroup propertyGroup = new PropertyGroup("Layout Settings");
			propertyGroups.Add(propertyGroup);

			propertyGroup.Properties.Add(new StringsProperty("Orientation", "Orientation", ORIENTATION_VALUES, false));
			propertyGroup.Properties.Add(new BoolProperty("Reverse", "Reverse Tape Direction"));

			propertyGroup.Properties.Add(new FloatProperty("Length", "Tape Length", 0.000001f, 2000, 1));

			propertyGroup = new PropertyGroup("Range Settings");
			propertyGroups.Add(propertyGroup);

			propertyGroup.Properties.Add(new DoubleProperty("MinValue", "Min Value", MinDoubleDataValue, MaxDoubleDataValue, 1));
			propertyGroup.Properties.Add(new DoubleProperty("MaxValue", "Max Value", MinDoubleDataValue, MaxDoubleDataValue, 1));
			propertyGroup.Properties.Add(new BoolProperty("Loop", "Loop Range"));

			propertyGroup = new PropertyGroup("Tick Settings");
			propertyGroups.Add(propertyGroup);

			propertyGroup.Properties.Add(new FloatProperty("ValueLineLength", "Current Value Line Length", 0.000001f, 2000, 1));
			propertyGroup.Properties.Add(new PenProperty("ValueLinePenSettings", "Current Value Line"));

			propertyGroup.Properties.Add(new FloatProperty("Spacing", "Major Tick Spacing", 0.000001f, 2000, 1));
			propertyGroup.Properties.Add(new AnalogTickProperty("MajorTickSettings", "Major"));
			propertyGroup.Properties.Add(new AnalogTickProperty("MinorTickSettings", "Minor"));

			propertyGroup = new PropertyGroup("Label Settings");
			propertyGroups.Add(propertyGroup);

			propertyGroup.Properties.Add(new FloatProperty("LabelOffset", "Label Offset", -1000, 1000, 1));
			propertyGroup.Properties.Add(new TextProperty("TextSettings", "Label"));

			propertyGroup = new PropertyGroup("Test Settings");
			propertyGroups.Add(propertyGroup);

			propertyGroup.Properties.Add(new DoubleProperty("TestValue", "Test Value", MinDoubleDataValue, MaxDoubleDataValue, 1));
		}

		/// <summary>
		/// Measures along the tape scale with the ratio in the tape's direction, and measures
		/// across it scale with the other ratio. For example, a horizontal tape widened 1.5 times
		/// goes from a length of 200 and spacing of 25 to 300 and 37.5. After Configure, length
		/// times valuesPerPixel is unchanged, so the same value span stays visible.
		/// </summary>
		public override void ResizeToRect(RectangleF rect, double deltaRatioWidth, double deltaRatioHeight, double deltaCombinedRatio)
		{
			base.ResizeToRect(rect, deltaRatioWidth, deltaRatioHeight, deltaCombinedRatio);

			if (orientationIndex < 2)
			{
				length = (float)(length * deltaRatioWidth);
				spacing = (float)(spacing * deltaRatioWidth);
				labelOffset = (float)(labelOffset * deltaRatioHeight);

				minorTickSettings.Resize(deltaRatioHeight);
				majorTickSettings.Resize(deltaRatioHeight);

				valueLineLength = (float)(valueLineLength * deltaRatioHeight);
				valueLinePenSettings.Resize(deltaRatioHeight);
			}
			else
			{
				length = (float)(length * deltaRatioHeight);
				spacing = (float)(spacing * deltaRatioHeight);
				labelOffset = (float)(labelOffset * deltaRatioWidth);

				minorTickSettings.Resize(deltaRatioWidth);
				majorTickSettings.Resize(deltaRatioWidth);

				valueLineLength = (float)(valueLineLength * deltaRatioWidth);
				valueLinePenSettings.Resize(deltaRatioWidth);
			}

			textSettings.Resize(deltaRatioWidth, deltaRatioHeight, deltaCombinedRatio);
			valueLinePenSettings.Resize(deltaCombinedRatio);
		}

		[Obfuscation(Exclude=true)]
		public override string XmlNodeName
		{
			get
			{
				return WelriRa.Properties.Resources.TickerTape_XmlNodeName;
			}
		}

		[Obfuscation(Exclude=true)]
		public override string Description
		{
			get
			{
				return WelriRa.Properties.Resources.TickerTape_Description;
			}
		}

		[Obfuscation(Exclude=true)]
		public string Orientation
		{
			get
			{
				return orientation;
			}
			set
			{
				orientation = value;
				// A null or unlisted string gives -1.
				orientationIndex = orientation == null ? -1 : ((IList<string>)ORIENTATION_VALUES).IndexOf(orientation);

				// The alignment is applied only when text settings already exist, so it tracks
				// later changes of orientation.
				if (textSettings != null)
				{
					if (orientationIndex == 0)
						textSettings.Align = StringAlignment.Far;
					else if (orientationIndex == 1)
						textSettings.Align = StringAlignment.Near;
					else
						textSettings.Align = StringAlignment.Center;
				}
			}
		}

		[Obfuscation(Exclude=true)]
		public bool Reverse
		{
			get
			{
				return reverse;
			}
			set
			{
				reverse = value;
			}
		}

		[Obfuscation(Exclude=true)]
		public double MinValue
		{
			get
			{
				return minValue;
			}
			set
			{
				minValue = value;
			}
		}

		[Obfuscation(Exclude=true)]
		public double MaxValue
		{
			get
			{
				return maxValue;
			}
			set
			{
				maxValue = value;
			}
		}

		[Obfuscation(Exclude=true)]
		public bool Loop
		{
			get
			{
				return loop;
			}
			set
			{
				loop = value;
			}
		}

		[Obfuscation(Exclude=true)]
		public float Length
		{
			get
			{
				return length;
			}
			// Setters only store their value. Width, height and valuesPerPixel change only when
			// Configure runs again.
			set
			{
				length = value;
			}
		}

		[Obfuscation(Exclude=true)]
		public float Spacing
		{
			get
			{
				return spacing;
			}
			set
			{
				spacing = value;
			}
		}

		[Obfuscation(Exclude=true)]
		public AnalogTickSettings MinorTickSettings
		{
			get
			{
				return minorTickSettings;
			}
		}

		[Obfuscation(Exclude=true)]
		public AnalogTickSettings MajorTickSettings
		{
			get
			{
				return majorTickSettings;
			}
		}

		[Obfuscation(Exclude=true)]
		public float LabelOffset
		{
			get
			{
				return labelOffset;
			}
			set
			{
				labelOffset = value;
			}
		}

		[Obfuscation(Exclude=true)]
		public GaugeTextSettings TextSettings
		{
			get
			{
				return textSettings;
			}
		}

		[Obfuscation(Exclude=true)]
		public float ValueLineLength
		{
			get
			{
				return valueLineLength;
			}
			set
			{
				valueLineLength = value;
			}
		}

		[Obfuscation(Exclude=true)]
		public PenSettings ValueLinePenSettings
		{
			get
			{
				return valueLinePenSettings;
			}
		}

		[Obfuscation(Exclude=true)]
		public double TestValue
		{
			get
			{
				return testValue;
			}
			set
			{
				testValue = value;
			}
		}
	}
}
