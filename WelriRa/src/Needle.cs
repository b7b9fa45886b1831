#region Using Directives

using System;
using System.Drawing;
using System.Collections.Generic;
using System.Xml.XPath;
using WelriRa.Property;
using T = WelriRa.Properties.Resources;

#endregion

namespace WelriRa
{
    /// <summary>
    /// Draws one line along a radius from the pivot at (x, y), from distance offset out to distance
    /// length, at an angle taken from the input value's place in the scale range.
    /// </summary>
    public class Needle : ComponentWithInputs, IDisposable
    {
        #region Private Constants
        private const string LENGTH_ATTRIBUTE_NAME = "length";
        private const string OFFSET_ATTRIBUTE_NAME = "offset";
        private const string LOOP_ATTRIBUTE_NAME = "loop";
        #endregion

        #region Private Enumerations

        /// <summary>
        /// Each enum value is an index into inputNames and into the logger lookups, so a new input
        /// needs a matching entry in the static constructor.
        /// </summary>
        private enum INPUT_INDICES
        {
            VALUE_INPUT_INDEX       //!< The value we are using to determine the angle of the needle
        }

        #endregion

        #region Private Members

        private static string[] inputNames;
        private bool disposed; //!< Keeps track of whether Dispose has been called

        /// <summary>
        /// Stays -1 until SetDefaults, DeSerialize or CloneFrom sets it; SetDefaults uses 50.
        /// </summary>
        private float length = -1;
        private float offset;
        private bool loop;

        private PenSettings penSettings;

        private double testValue;
        AnalogRangeSettings analogRangeSettings = new AnalogRangeSettings();
        #endregion

        static Needle()
        {
            // The array size must equal the number of INPUT_INDICES values, or the indexed store
            // below throws.
            inputNames = new string[1];
            inputNames[(int) INPUT_INDICES.VALUE_INPUT_INDEX] = "Value";
        }

        public Needle()
        {
        }

        ~Needle()
        {
            // Finalizer calls Dispose(false)
            Dispose(false);
        }

        public new void Dispose()
        {
            // Call the Dispose with disposing=true (deterministic execution)
            Dispose(true);
            // Dispose(true) has already run, so the finalizer must not run Dispose(false) a second
            // time.
            GC.SuppressFinalize(this);
        }

        protected override void Dispose(bool disposing)
        {
            // The base class is disposed on every call, including repeats; the flag below guards
            // only this class's own cleanup.
            base.Dispose(disposing);

            // Don't call twice
            if (!this.disposed)
            {
                // If we are being called from dispose
                if (disposing)
                {
                    // penSettings is null until SetDefaults, DeSerialize or CloneFrom has run.
                    if (penSettings != null)
                    {
                        penSettings.Dispose();
                    }
                }

                this.disposed = true;
            }
        }
        ///<summary>
        /// The Help topic for the properties window.
        ///</summary>
        [System.Reflection.Obfuscation(Exclude = true)] 
        override public string PropertiesHelpTopic
        {
            get
            {
                return T.Needle_PropertiesHelpTopic;
            }
        } // PropertiesHelpTopic
        ///<summary>
        /// The friendly name of the component
        ///</summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        override public string FriendlyName
        {
            get
            {
                return T.Needle_FriendlyName;
            }
        } // FriendlyName

        ///<summary>
        /// Returns the inputNames array
        ///</summary>
        override public IList<string> InputNames
        {
            get
            {
                return inputNames;
            }
        } // InputNames

        /// <summary>
        /// Sets the values of this component from the XML node
        /// </summary>
        /// <param name="gaugeDir">Path in which the gauge XML file has been saved. Not used here</param>
        /// <param name="componentNode">XML node containing values for this component</param>
        override public void DeSerialize(string gaugeDir, XPathNavigator componentNode) 
        {
            base.DeSerialize(gaugeDir, componentNode);

            // Length has no default; offset falls back to 0 and loop to false when their
            // attributes are absent.
            length = XMLTools.GetRequiredFloatAttribute(componentNode, LENGTH_ATTRIBUTE_NAME);
            offset = XMLTools.GetFloatAttribute(componentNode, OFFSET_ATTRIBUTE_NAME, 0).Value; 
            loop = (bool) XMLTools.GetBoolAttribute(componentNode, LOOP_ATTRIBUTE_NAME, false);


            analogRangeSettings.DeSerialize(componentNode);
            // A null prefix makes the pen read the unprefixed "penWidth" attribute from this same
            // node, so Serialize below must also pass null.
            penSettings = new PenSettings(componentNode, null);
        }
        /// <summary>
        /// Writes the values of this component into the XML document
        /// </summary>
        /// <param name="xmlDoc">XML document in which the values are being saved. Not used here</param>
        /// <param name="gaugeDir">Path in which the gauge XML file has been saved. Not used here</param>
        /// <param name="componentNode">XML node to which the component object values will be added</param>
        public override void Serialize(string gaugeDir, System.Xml.XmlDocument xmlDoc, System.Xml.XmlNode componentNode) 
        {
            base.Serialize(gaugeDir, xmlDoc, componentNode);
            XMLTools.AddAttribute(xmlDoc, componentNode, LENGTH_ATTRIBUTE_NAME, length);
            XMLTools.AddAttribute(xmlDoc, componentNode, OFFSET_ATTRIBUTE_NAME, offset);
            XMLTools.AddAttribute(xmlDoc, componentNode, LOOP_ATTRIBUTE_NAME, loop);

            analogRangeSettings.Serialize(xmlDoc, componentNode);
            penSettings.Serialize(xmlDoc, componentNode, null);
        }

        ///<summary>
        /// Copies the data from <c>orig</c>
        ///</summary>
        public override void CloneFrom(Component orig)
        {
            // Throws InvalidCastException if orig is not a Needle.
            Needle needle = (Needle) orig;

            this.length = needle.length;
            this.offset = needle.offset;
            this.loop = needle.loop;

            this.testValue = needle.testValue;

            // The range and pen settings are cloned so that later edits to this copy leave the
            // original needle unchanged.
            this.analogRangeSettings = (AnalogRangeSettings) (needle.analogRangeSettings.Clone());

            this.penSettings = (PenSettings) needle.penSettings.Clone();

            base.CloneFrom(orig);
        }


        ///<summary>
        /// Setups values for a new gauge
        ///</summary>
        override public void Configure(float transparency, IList<Input> inputs, IList<DataProfile> dataLogger) 
        {
            ConfigureInputs(inputs, dataLogger);

            penSettings.Configure(transparency);

            analogRangeSettings.Configure(parent, GetLogger((int)INPUT_INDICES.VALUE_INPUT_INDEX, dataLogger), GetLoggerColumnIndex((int)INPUT_INDICES.VALUE_INPUT_INDEX, dataLogger));

            // The needle can point in any direction around (x, y), so the box is a square with
            // side 2 * |length|; for example, length -30 gives 60 x 60.
            width = Math.Abs(length * 2);
            height = width; // Needles only have OneDimentional sizing on init, both left/right bounding dragging will both resize as the aspet ration has been locked.

            base.Configure(transparency, inputs, dataLogger);
        }

        ///<summary>
        /// Returns a newly created instance of this class
        ///</summary>
        public override Component CreateInstance() 
        {
            return new Needle();
        }

        ///<summary>
        /// Initialize values for test/design mode
        ///</summary>
        override public void InitializeTestValues(IList<Input> inputs, IList<DataProfile> dataLogger) 
        {
            testValue = GetLoggerValue((int) INPUT_INDICES.VALUE_INPUT_INDEX, dataLogger);

            base.InitializeTestValues(inputs, dataLogger);
        }

        /// <summary>
        /// Draws the component on the specified buffer.
        /// </summary>
        /// <param name="buffer">Buffer to draw on</param>
        /// <param name="parentX">X location of the parent component</param>
        /// <param name="parentY">Y location of the parent component</param>
        /// <param name="dataLogger">Data to be used if not running in test mode</param>
        /// <param name="useTestValues">True if we are running test mode</param>
        override public void Draw(Graphics buffer, float parentX, float parentY, IList<DataProfile> dataLogger, bool useTestValues) 
        {
            double value = 0;

            // Test mode and a missing logger both fall back to testValue.
            if ((dataLogger == null) || useTestValues)
            {
                value = testValue;
            }
            else
            { // If we are in normal run mode.
                value = GetLoggerValue((int)INPUT_INDICES.VALUE_INPUT_INDEX, dataLogger);
            }

            // value is passed by ref, so whatever HandleLoopingValue leaves in it is the value the
            // ratio below uses.
            if (loop)
            {
                HandleLoopingValue(ref value, analogRangeSettings.ScaleMin, analogRangeSettings.ScaleMax);
            }


            // Calculate the ratio of this value
            double ratio = SafeComputeRatio(analogRangeSettings.ScaleMin, analogRangeSettings.ScaleMax, ref value);



            // Now calulate the angle
            double angle = analogRangeSettings.MinAngle + (analogRangeSettings.MaxAngle - analogRangeSettings.MinAngle) * ratio;


            // For example, with MinAngle -120, MaxAngle 120 and ratio 0.25, angle = -120 + 240 *
            // 0.25 = -60.
            float startX, startY;
            CalculatePoint(angle, offset, out startX, out startY);

            float endX, endY;
            CalculatePoint(angle, length, out endX, out endY);

            // The Pen getter builds a new Pen on every call, so it has to be disposed here on each
            // draw.
            using (Pen pen = penSettings.Pen)
            {
                // The points are relative to the pivot, so both the parent origin and (x, y) are
                // added.
                buffer.DrawLine(pen, (parentX + x + startX), (parentY + y + startY), (parentX + x + endX), (parentY + y + endY));
            }

            base.Draw(buffer, parentX, parentY, dataLogger, useTestValues);
        }
        /// <summary>
        /// Sets this component to default values.
        /// </summary>
        override public void SetDefaults() 
        {
            base.SetDefaults();

            // Set geometry
            length = 50;
            offset = 0;
            loop = false;


            // The defaults are a white pen 1 unit wide, a test value of 50 and length 50.
            penSettings = new PenSettings();
            penSettings.SetToDefaults(1, Color.White);

            testValue = 50;

            analogRangeSettings.SetDefaults();
        }

        /// <summary>
        /// Gets the property groups.
        /// </summary>
        /// <param name="propertyGroups"></param>
        override protected void GetPropertyGroups(List<PropertyGroup> propertyGroups) 
        {
            // Get base class property groups
            base.GetPropertyGroups(propertyGroups);


            // Analog Range Settings
            analogRangeSettings.GetPropertyGroups(this, propertyGroups);



            // Configure
            PropertyGroup configureGroup = new PropertyGroup("Line Settings");
            // The first argument of each property matches a public property of this class: Length,
            // Offset, PenSettings or TestValue.
            propertyGroups.Add(configureGroup);

            // Length
            configureGroup.Properties.Add(new FloatProperty("Length", "Line Length", -1000f, 1000f, 1));

            // Offset
            configureGroup.Properties.Add(new FloatProperty("Offset", "Line Offset", -1000f, 1000f, 1));

            // Pen Settings
            configureGroup.Properties.Add(new PenProperty("PenSettings", "Line"));





            // Design time
            PropertyGroup testGroup = new PropertyGroup("Test Settings");
            propertyGroups.Add(testGroup);

            // Test value
            testGroup.Properties.Add(new DoubleProperty("TestValue", "Test Value", MinDoubleDataValue, MaxDoubleDataValue, 1));
        }


        /// <summary>
        /// Moves the pivot to the centre of the rectangle. Length, offset and pen width are scaled
        /// by deltaCombinedRatio, and length and offset keep their sign.
        /// </summary>
        public override void ResizeToRect(RectangleF rect, double deltaRatioWidth, double deltaRatioHeight, double deltaCombinedRatio)
        {
            base.ResizeToRect(rect, deltaRatioWidth, deltaRatioHeight, deltaCombinedRatio);

            this.x = rect.Left + (rect.Width / 2);
            this.y = rect.Top + (rect.Height / 2);

            float absLength = Math.Abs(this.length);
            // The magnitude never drops below 0.000001. For example, length -40 with ratio 1.5
            // gives -60.
            absLength = (float)Math.Max(0.000001f, absLength * deltaCombinedRatio);
            if (this.length < 0.0f)
            {
                this.length = -absLength;
            }
            else
            {
                this.length = absLength;
            }

            float absOffset = Math.Abs(this.offset);
            // The same floor means an offset of 0 becomes 0.000001 after any resize.
            absOffset = (float)Math.Max(0.000001f, absOffset * deltaCombinedRatio);
            if (this.offset < 0.0f)
            {
                this.offset = -absOffset;
            }
            else
            {
                this.offset = absOffset;
            }

            // Pen width is scaled by the same ratio, with the same floor, so line thickness keeps
            // its proportion to the needle.
            this.penSettings.Resize(deltaCombinedRatio);
        }

		#region Public Properties

		/// <summary>
		/// Gets the name to put in the gauge XML file
		/// </summary>
        [System.Reflection.Obfuscation(Exclude = true)] 
        override public string XmlNodeName 
		{
			get 
			{ 
				return T.Needle_XmlNodeName;
			}
		} // XmlNodeName

        [System.Reflection.Obfuscation(Exclude = true)]
        override public string Description 
		{
			get
			{
				return T.Needle_Description;
			}
		} // Description

        [System.Reflection.Obfuscation(Exclude = true)] 
        override public float Left 
		{
			get 
			{ 
				// (x, y) is the pivot, so the box starts half a side to the left of it.
				return (x - width/2);
			}
		} // Left

        [System.Reflection.Obfuscation(Exclude = true)] 
        override public float Top 
		{
			get 
			{ 
				return (y - width/2);
			}
		} // Top

		/// <summary>
		/// Needles have a fixed aspect ratio; they can only be resized
        /// along one axis.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)] 
        override public bool HasAFixedAspectRatio 
		{
			get 
			{ 
				// Configure makes height equal to width, and resizing scales length by a single
				// combined ratio.
				return(true); 
			}
		} // HasAFixedAspectRatio

        [System.Reflection.Obfuscation(Exclude = true)]
        public float Length
        {
            get
            {
                return length;
            }
            set
            {
                length = value;
            }
        } // Length

        [System.Reflection.Obfuscation(Exclude = true)]
        public float Offset
        {
            get
            {
                return offset;
            }
            set
            {
                offset = value;
            }
        } // Offset

        [System.Reflection.Obfuscation(Exclude = true)]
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
        } // Loop

        [System.Reflection.Obfuscation(Exclude = true)]
        public PenSettings PenSettings
        {
            get
            {
                return penSettings;
            }
        } // PenSettings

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
        } // TestValue


        [System.Reflection.Obfuscation(Exclude = true)]
        public AnalogRangeSettings AnalogRangeSettings
        {
            get
            {
                return analogRangeSettings;
            }
        }
        #endregion

    }
}
