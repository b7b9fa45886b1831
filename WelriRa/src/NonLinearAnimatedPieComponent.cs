/*
 * Draws a filled pie wedge whose angle follows one logged input through a piecewise-linear
 * value-to-angle map. Radius, loop flag, colour, range and step settings come from DeSerialize,
 * SetDefaults or CloneFrom. Configure must run before Draw, because it sets the size and the
 * centre offsets used by Left and Top. Draw chooses the logged or test value and optionally wraps
 * it. It then locates the value between the surrounding step breakpoints, or the range ends, and
 * fills a wedge from the range's minimum angle to the interpolated angle.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.XPath;
using System.Xml;
using System.Drawing;
using System.Drawing.Text;
using System.Drawing.Imaging;
using WelriRa.Property;

namespace WelriRa
{
	internal class NonLinearAnimatedPieComponent: ComponentWithInputs, IDisposable
	{
		/// <summary>
		/// Only marks that disposal happened; this class releases nothing of its own beyond the
		/// base class.
		/// </summary>
		private bool disposed = false;
		
		private const string RADIUS_ATTRIBUTE_NAME = "radius";
		private const string LOOP_ATTRIBUTE_NAME = "loop";

		private bool loop = false;

		private ColorSettings colorSettings;
		private AnalogStepSettings analogStepSettings;
		private AnalogRangeSettings analogRangeSettings = new AnalogRangeSettings();

		private enum INPUT_INDICES
		{
			VALUE_INPUT_INDEX,
		}
		/// <summary>
		/// Indexed by INPUT_INDICES; the single entry names the value input.
		/// </summary>
		static string[] inputNames;
		static NonLinearAnimatedPieComponent()
		{
		    inputNames = new string[1];
			inputNames[(int)INPUT_INDICES.VALUE_INPUT_INDEX] = "Value";
		}

		/// <summary>
		/// Remains -1 until DeSerialize or SetDefaults supplies a radius.
		/// </summary>
		private float radius = -1;
		private double testValue;

		/// <summary>
		/// Set by Configure to half the size, so x and y denote the pie's centre.
		/// </summary>
		private float axisX = -1;
		private float axisY = -1;

		/// <summary>
		/// Constructor.
		/// </summary>
		public NonLinearAnimatedPieComponent()
		{
		}

		/// <summary>
		/// Destructor.
		/// </summary>
		~NonLinearAnimatedPieComponent()
		{
            Dispose(false);
		}

		[System.Reflection.Obfuscation(Exclude = true)]
		public override string PropertiesHelpTopic
		{
			get { return(WelriRa.Properties.Resources.NonLinearAnimatedPieComponent_PropertiesHelpTopic); }
		}

		[System.Reflection.Obfuscation(Exclude = true)]
		public override string FriendlyName
		{
			get { return(WelriRa.Properties.Resources.NonLinearAnimatedPieComponent_FriendlyName); }
		}
	
		/// <summary>
		/// Release resources.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			// Take yourself off the Finalization queue 
			GC.SuppressFinalize(this);
		}
	
		/// <summary>
		/// Release resources.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
	
			// Check to see if Dispose has already been called.
			if(!this.disposed)
			{
				// Note disposing has been done.
				disposed = true;
			}
		}

		public override IList<string> InputNames
		{
			get {
			    return(inputNames);
			}
		}
		
		public override void DeSerialize(string gaugeDir, XPathNavigator componentNode)
		{
			base.DeSerialize(gaugeDir, componentNode);

			radius = XMLTools.GetRequiredFloatAttribute(componentNode, RADIUS_ATTRIBUTE_NAME);
			// A missing loop attribute reads as false, while a missing radius is an error from the
			// required-attribute reader.
			loop = XMLTools.GetBoolAttribute(componentNode, LOOP_ATTRIBUTE_NAME, false).Value;

			analogRangeSettings.DeSerialize(componentNode);

			colorSettings = new ColorSettings(componentNode, null);

			// Steps come from the same node as stepCount plus indexed stepValue and stepAngle
			// attributes.
			analogStepSettings = new AnalogStepSettings(componentNode);
		}

		public override void Serialize(string gaugeDir, XmlDocument xmlDoc, XmlNode componentNode)
		{
		    base.Serialize(gaugeDir, xmlDoc, componentNode);

			XMLTools.AddAttribute(xmlDoc, componentNode, RADIUS_ATTRIBUTE_NAME, radius);
			XMLTools.AddAttribute(xmlDoc, componentNode, LOOP_ATTRIBUTE_NAME, loop);

			analogRangeSettings.Serialize(xmlDoc, componentNode);

			colorSettings.Serialize(xmlDoc, componentNode, null);

			analogStepSettings.Serialize(xmlDoc, componentNode);
		}

		public override void CloneFrom(Component orig)
		{
			NonLinearAnimatedPieComponent source = (NonLinearAnimatedPieComponent)orig;

			radius = source.radius;
			loop = source.loop;
			testValue = source.testValue;
			analogRangeSettings = (AnalogRangeSettings)source.analogRangeSettings.Clone();


			// Colour and step settings are cloned rather than shared, so edits to the copy stay
			// separate.
			colorSettings = (ColorSettings)source.colorSettings.Clone();
			analogStepSettings = (AnalogStepSettings)source.analogStepSettings.Clone();

			base.CloneFrom (orig);
		}

		/// <summary>
		/// Cache settings form a fast draw.
		/// </summary>
		public override void Configure(float transparency, IList<Input> inputs, IList<DataProfile> dataLogger)
		{
			ConfigureInputs(inputs, dataLogger);
			colorSettings.Configure(transparency);

			analogRangeSettings.Configure(parent, GetLogger((int)INPUT_INDICES.VALUE_INPUT_INDEX, dataLogger), GetLoggerColumnIndex((int)INPUT_INDICES.VALUE_INPUT_INDEX, dataLogger));

			// A filled pie has no stroke, so its box is exactly the diameter. Radius 50 gives 100
			// by 100.
			this.width = radius * 2;
			this.height = radius * 2;

			axisX = width / 2;
			axisY = height / 2;

			base.Configure(transparency, inputs, dataLogger);
		}

		/// <summary>
		/// Create a new instance of the component.
		/// </summary>
		/// <returns></returns>
		public override Component CreateInstance()
		{
			return new NonLinearAnimatedPieComponent();
		}

		/// <summary>
		/// SetupTestValues.
		/// </summary>
		public override void InitializeTestValues(IList<Input> inputs, IList<DataProfile> dataLogger)
		{
            this.testValue = GetLoggerValue((int)INPUT_INDICES.VALUE_INPUT_INDEX, dataLogger);

			base.InitializeTestValues(inputs, dataLogger);
		}

		/// <summary>
		/// Draw
		/// </summary>
		public override void Draw(Graphics buffer, float parentX, float parentY, IList<DataProfile> dataLogger, bool useTestValues)
		{
			double dataValue = 0;
			
			// The test value is used when there is no logger or when test values are requested.
			if(dataLogger == null || useTestValues)
			{
			    dataValue = testValue;
			}
			else
			{
			    dataValue = GetLoggerValue((int)INPUT_INDICES.VALUE_INPUT_INDEX, dataLogger);
			}

            if (loop)
            {
                // Wrapping happens first, so the segment lookup uses the wrapped value.
                HandleLoopingValue(ref dataValue, analogRangeSettings.ScaleMin, analogRangeSettings.ScaleMax);
            }

			double stepValueMin = analogRangeSettings.ScaleMin;
			double stepValueMax = analogRangeSettings.ScaleMax;

			float stepAngleMin = analogRangeSettings.MinAngle;
			float stepAngleMax = analogRangeSettings.MaxAngle;

            // Walks the steps in list order: steps at or below the value move the lower
            // breakpoint, and the first higher step fixes the upper one and ends the walk.
            // Otherwise the range's ScaleMax and MaxAngle remain the upper breakpoint.
            foreach (AnalogStepSettings.AnalogStepInfo step in analogStepSettings.Steps)
            {
				if(dataValue >= step.stepValue)
				{
				    stepValueMin = step.stepValue;
				    stepAngleMin = step.stepAngle;
				}
				else
				{
				    stepValueMax = step.stepValue;
				    stepAngleMax = step.stepAngle;
				    break;
				}
			}

			float currentX = parentX + x;
			float currentY = parentY + y;

			// Example: range 0..100 over 0..270° with a step (50, 200°). A value of 25 uses the
			// segment 0..50 over 0..200°. A ratio of 0.5 gives a 100° partial sweep.
			double dataRatio = SafeComputeRatio(stepValueMin, stepValueMax, ref dataValue);
			float stepSweep = (float)((stepAngleMax - stepAngleMin) * dataRatio);

			// A new brush is built from the configured colour on each draw and disposed right
			// after the fill.
			using(Brush useBrush = new SolidBrush(colorSettings.Color))
            {
                // The wedge starts at MinAngle and spans to stepAngleMin plus the partial sweep.
                // In the example that is 0 - 0 + 100 = 100°.
                buffer.FillPie(useBrush, currentX - radius, currentY - radius, radius * 2, radius * 2, analogRangeSettings.MinAngle, stepAngleMin - analogRangeSettings.MinAngle + stepSweep);
            }
			
			base.Draw(buffer, parentX, parentY, dataLogger, useTestValues);
		}

		/// <summary>
		/// Set the defaults.
		/// </summary>
		public override void SetDefaults()
		{
			base.SetDefaults ();
			
			radius = 50f;
			loop = false;

			colorSettings = new ColorSettings();
			// With an empty step list, Draw interpolates straight across the scale range.
			colorSettings.SetToDefaults(Color.White);

			analogStepSettings = new AnalogStepSettings();
			testValue = 50d;
            analogRangeSettings.SetDefaults();
		}

		protected override void GetPropertyGroups(List<PropertyGroup> propertyGroups)
		{
			base.GetPropertyGroups(propertyGroups);

			analogRangeSettings.GetPropertyGroups(this, propertyGroups);

			PropertyGroup gp = new PropertyGroup("Pie Settings");
			propertyGroups.Add (gp);
			// The names match public properties of this class. Radius is limited to 0.000001..1000
			// with a step of 1.
			gp.Properties.Add(new FloatProperty("Radius", "Pie Radius", 0.000001f, 1000f, 1f));
			gp.Properties.Add(new ColorProperty("ColorSettings", "Pie"));

			gp = new PropertyGroup("Test Settings");
			propertyGroups.Add (gp);
			// The test value may range over the full data limits.
			gp.Properties.Add(new DoubleProperty("TestValue", "Test Value", MinDoubleDataValue, MaxDoubleDataValue, 1d));
		}

		public override void ResizeToRect (RectangleF rect, double deltaRatioWidth, double deltaRatioHeight, double deltaCombinedRatio)
		{
			base.ResizeToRect (rect, deltaRatioWidth, deltaRatioHeight, deltaCombinedRatio);

			// Centres the pie in the rectangle, matching the centre-based Left and Top.
			x = rect.Left + rect.Width / 2;
			y = rect.Top + rect.Height / 2;
			// The radius is scaled by the combined ratio and floored at 0.000001 to stay positive;
			// the colour needs no resizing.
			radius = (float)Math.Max(0.000001f, radius * deltaCombinedRatio);
		}

        [System.Reflection.Obfuscation(Exclude = true)]
        public override string XmlNodeName
        {
            get { return (WelriRa.Properties.Resources.NonLinearAnimatedPieComponent_XmlNodeName); }
        }

		[System.Reflection.Obfuscation(Exclude = true)]
		public override string Description
		{
			get { return(WelriRa.Properties.Resources.NonLinearAnimatedPieComponent_Description); }
		}

		[System.Reflection.Obfuscation(Exclude = true)]
		public override float Left
		{
			get { return(x - axisX); }
		}

		[System.Reflection.Obfuscation(Exclude = true)]
		public override float Top
		{
			get { return(y - axisY); }
		}

		[System.Reflection.Obfuscation(Exclude = true)]
		public override bool HasAFixedAspectRatio
		{
			// Configure always makes width equal height.
			get {return (true);}
		}

		[System.Reflection.Obfuscation(Exclude = true)]
		public bool Loop
		{
			get { return loop; }
			set { loop = value; }
		}

		[System.Reflection.Obfuscation(Exclude = true)]
		public float Radius
		{
			get { return radius; }
			set { radius = value; }
		}

		[System.Reflection.Obfuscation(Exclude = true)]
		public ColorSettings ColorSettings
		{
			get { return colorSettings; }
		}

		[System.Reflection.Obfuscation(Exclude = true)]
		public AnalogStepSettings AnalogStepSettings
		{
			get { return analogStepSettings; }
			set { analogStepSettings = value; }
		}

		[System.Reflection.Obfuscation(Exclude = true)]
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

		[System.Reflection.Obfuscation(Exclude = true)]
		public AnalogRangeSettings AnalogRangeSettings
		{
			get
			{
				return analogRangeSettings;
			}
		}


	}
}
