/*
 * Draws an arc gauge whose sweep follows one logged input along a piecewise-linear map of value to
 * angle. DeSerialize, SetDefaults or CloneFrom fill the radius, loop flag, pen, range and step
 * settings; Configure must then run before Draw, because it sizes the bounding box and sets the
 * axis offsets that Left and Top use. In Draw, the value (logged or test) is optionally wrapped,
 * then placed between the two step breakpoints around it, falling back to the range ends. The arc
 * always starts at the range's minimum angle and ends at the angle interpolated inside that
 * segment.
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
	internal class NonLinearAnimatedArcComponent: ComponentWithInputs, IDisposable
	{
		/// <summary>
		/// Guards Dispose so the pen is released only once, even if Dispose is called repeatedly.
		/// </summary>
		private bool disposed = false;
		
		private const string RADIUS_ATTRIBUTE_NAME = "radius";
		private const string LOOP_ATTRIBUTE_NAME = "loop";

		private bool loop = false;

		private PenSettings penSettings;
		private AnalogStepSettings analogStepSettings;
		private AnalogRangeSettings analogRangeSettings = new AnalogRangeSettings();

		private enum INPUT_INDICES
		{
			VALUE_INPUT_INDEX,
		}
		/// <summary>
		/// One name per INPUT_INDICES entry, filled by the static constructor; the enum value is
		/// the array index.
		/// </summary>
		static string[] inputNames;
		static NonLinearAnimatedArcComponent()
		{
		    inputNames = new string[1];
			inputNames[(int)INPUT_INDICES.VALUE_INPUT_INDEX] = "Value";
		}

		/// <summary>
		/// Stays -1 until DeSerialize or SetDefaults sets a real radius.
		/// </summary>
		private float radius = -1;
		private double testValue;

		/// <summary>
		/// Half the configured width and height; Left and Top subtract them, so x and y are the
		/// arc's centre.
		/// </summary>
		private float axisX = -1;
		private float axisY = -1;

		/// <summary>
		/// Constructor.
		/// </summary>
		public NonLinearAnimatedArcComponent()
		{
		}

		/// <summary>
		/// Destructor.
		/// </summary>
		~NonLinearAnimatedArcComponent()
		{
            // Finalizer path: the pen is managed and is not touched here.
            Dispose(false);
		}

		[System.Reflection.Obfuscation(Exclude = true)]
		public override string PropertiesHelpTopic
		{
			get { return(WelriRa.Properties.Resources.NonLinearAnimatedArcComponent_PropertiesHelpTopic); }
		}

		[System.Reflection.Obfuscation(Exclude = true)]
		public override string FriendlyName
		{
			get { return(WelriRa.Properties.Resources.NonLinearAnimatedArcComponent_FriendlyName); }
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
			// The base class is released first; then the pen is disposed only on the explicit
			// Dispose path.
			base.Dispose(disposing);
	
			// Check to see if Dispose has already been called.
			if(!this.disposed)
			{
				// If disposing equals true, dispose all managed and unmanaged resources.
				if(disposing)
				{
					if(penSettings != null)
					{
					    penSettings.Dispose();
					}

				}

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
			// The loop attribute is optional and defaults to false; radius is required.
			loop = XMLTools.GetBoolAttribute(componentNode, LOOP_ATTRIBUTE_NAME, false).Value;

			analogRangeSettings.DeSerialize(componentNode);

			// Pen and step settings read their own attributes from this same component node; the
			// steps use stepCount plus stepValueN/stepAngleN pairs.
			penSettings = new PenSettings(componentNode, null);

			analogStepSettings = new AnalogStepSettings(componentNode);
		}

		public override void Serialize(string gaugeDir, XmlDocument xmlDoc, XmlNode componentNode)
		{
		    base.Serialize(gaugeDir, xmlDoc, componentNode);

			XMLTools.AddAttribute(xmlDoc, componentNode, RADIUS_ATTRIBUTE_NAME, radius);
			XMLTools.AddAttribute(xmlDoc, componentNode, LOOP_ATTRIBUTE_NAME, loop);

			analogRangeSettings.Serialize(xmlDoc, componentNode);

			// Written in the same order DeSerialize reads them, onto the same node.
			penSettings.Serialize(xmlDoc, componentNode, null);

			analogStepSettings.Serialize(xmlDoc, componentNode);
		}

		public override void CloneFrom(Component orig)
		{
			NonLinearAnimatedArcComponent nlac = (NonLinearAnimatedArcComponent)orig;

			radius = nlac.radius;
			loop = nlac.loop;
			testValue = nlac.testValue;
			// Each settings object is cloned so the copy can be edited without changing the
			// original.
			analogRangeSettings = (AnalogRangeSettings)nlac.analogRangeSettings.Clone();


			penSettings = (PenSettings)nlac.penSettings.Clone();

			analogStepSettings = (AnalogStepSettings)nlac.analogStepSettings.Clone();

			base.CloneFrom (orig);
		}

		/// <summary>
		/// Cache settings form a fast draw.
		/// </summary>
		public override void Configure(float transparency, IList<Input> inputs, IList<DataProfile> dataLogger)
		{
			ConfigureInputs(inputs, dataLogger);
			penSettings.Configure(transparency);

			analogRangeSettings.Configure(parent, GetLogger((int)INPUT_INDICES.VALUE_INPUT_INDEX, dataLogger), GetLoggerColumnIndex((int)INPUT_INDICES.VALUE_INPUT_INDEX, dataLogger));

			// The pen width is added on both sides, so a thick stroke still fits inside the box.
			// Radius 50 with pen width 4 gives a 108 by 108 box.
			this.width = radius * 2 + penSettings.Width * 2;
			this.height = width;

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
			return new NonLinearAnimatedArcComponent();
		}

		/// <summary>
		/// SetupTestValues.
		/// </summary>
		public override void InitializeTestValues(IList<Input> inputs, IList<DataProfile> dataLogger)
		{
            // Seeds the test value from the logger's current value, so the preview starts where
            // the data is.
            this.testValue = GetLoggerValue((int)INPUT_INDICES.VALUE_INPUT_INDEX, dataLogger);

			base.InitializeTestValues(inputs, dataLogger);
		}

		/// <summary>
		/// Draw
		/// </summary>
		public override void Draw(Graphics buffer, float parentX, float parentY, IList<DataProfile> dataLogger, bool useTestValues)
		{
			double dataValue = 0;
			
			// With no logger, or when test values are requested, the editable TestValue drives the
			// arc.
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
                // Applied before the step search, so the breakpoints see the adjusted value.
                HandleLoopingValue(ref dataValue, analogRangeSettings.ScaleMin, analogRangeSettings.ScaleMax);
            }

			double stepValueMin = analogRangeSettings.ScaleMin;
			double stepValueMax = analogRangeSettings.ScaleMax;

			float stepAngleMin = analogRangeSettings.MinAngle;
			float stepAngleMax = analogRangeSettings.MaxAngle;

            // Finds the segment around the value: every step at or below it raises the lower
            // bound, and the first step above it sets the upper bound and stops the search. If
            // there are no steps, or none lies above the value, the range maximum stays the upper
            // bound.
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

			// Example: range 0..100 with angles 0..270 and one step (50, 200°). A value of 75
			// gives the segment 50..100 and 200°..270°. A ratio of 0.5 then gives a sweep of 35°.
			double dataRatio = SafeComputeRatio(stepValueMin, stepValueMax, ref dataValue);
			float stepSweep = (float)((stepAngleMax - stepAngleMin) *  dataRatio);

			try
			{
			    using(Pen usePen = penSettings.Pen)
			    {
					RectangleF boundingRect = new RectangleF(currentX - radius, currentY - radius, radius * 2, radius * 2);

					// Sweep runs from MinAngle to stepAngleMin plus the partial sweep. In the
					// example that is 200 - 0 + 35 = 235°.
					buffer.DrawArc(usePen, boundingRect, analogRangeSettings.MinAngle, stepAngleMin - analogRangeSettings.MinAngle + stepSweep);
                }

            }
			catch (OutOfMemoryException)
            {}
			
			// An OutOfMemoryException from drawing is swallowed, so base.Draw still runs for this
			// frame.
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

			penSettings = new PenSettings();
			// Starts with no steps, so the arc maps the whole scale range linearly onto the angle
			// range.
			penSettings.SetToDefaults(1f, Color.White);

			analogStepSettings = new AnalogStepSettings();
			testValue = 50d;
            analogRangeSettings.SetDefaults();
		}

		protected override void GetPropertyGroups(List<PropertyGroup> propertyGroups)
		{
			base.GetPropertyGroups(propertyGroups);

			analogRangeSettings.GetPropertyGroups(this, propertyGroups);

			PropertyGroup gp = new PropertyGroup("Arc Settings");
			propertyGroups.Add (gp);
			// The first argument matches this class's public property name. Radius is limited to
			// 0.000001..1000 in steps of 1.
			gp.Properties.Add(new FloatProperty("Radius", "Arc Radius", 0.000001f, 1000f, 1f));
			gp.Properties.Add(new PenProperty("PenSettings", "Arc"));

			gp = new PropertyGroup("Test Settings");
			propertyGroups.Add (gp);
			// The test value may take any value the data range allows, not just the scale range.
			gp.Properties.Add(new DoubleProperty("TestValue", "Test Value", MinDoubleDataValue, MaxDoubleDataValue, 1d));
		}

		public override void ResizeToRect (RectangleF rect, double deltaRatioWidth, double deltaRatioHeight, double deltaCombinedRatio)
		{
			base.ResizeToRect (rect, deltaRatioWidth, deltaRatioHeight, deltaCombinedRatio);

			// The component's position is the rectangle's centre, matching the centre-based Left
			// and Top.
			x = rect.Left + rect.Width / 2;
			y = rect.Top + rect.Height / 2;
			// The radius scales with the combined ratio but is floored at 0.000001, so it never
			// reaches zero or goes negative.
			radius = (float)Math.Max(0.000001f, radius * deltaCombinedRatio);

			// The stroke width scales with the radius, so the arc keeps its proportions.
			penSettings.Resize(deltaCombinedRatio);
		}

        [System.Reflection.Obfuscation(Exclude = true)]
        public override string XmlNodeName
        {
            get { return (WelriRa.Properties.Resources.NonLinearAnimatedArcComponent_XmlNodeName); }
        }

		[System.Reflection.Obfuscation(Exclude = true)]
		public override string Description
		{
			get { return(WelriRa.Properties.Resources.NonLinearAnimatedArcComponent_Description); }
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
			// Width always equals height in Configure, so resizing keeps the box square.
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
		public PenSettings PenSettings
		{
			get { return penSettings; }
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
