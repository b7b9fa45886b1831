/*
 * Draws one arc whose sweep follows a single input value. Draw takes the value from the data
 * logger or from a test value, and when looping is on it passes the value through
 * HandleLoopingValue. It then turns the value into a ratio of the scale range and multiplies that
 * ratio by the angle span held in analogRangeSettings. Configure must run after DeSerialize or
 * SetDefaults, because it sizes a square box from radius and pen width and sets the axis offsets
 * that Left and Top subtract from the centre point x, y. The pen settings are created by
 * DeSerialize or SetDefaults and are disposed with the component.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;

using WelriRa.Property;
using WelriRa.Properties;

namespace WelriRa
{
    /// <summary>
    /// The base class's x and y are used as the arc's centre, not its top-left corner; Left and Top
    /// turn them into the corner by subtracting half the box size.
    /// </summary>
    class AnimatedArcComponent : ComponentWithInputs, IDisposable
    {
        /// <summary>
        /// Created here so DeSerialize and SetDefaults fill it in place; CloneFrom replaces it with
        /// a clone of the original's settings.
        /// </summary>
        private AnalogRangeSettings analogRangeSettings = new AnalogRangeSettings();

        /// <summary>
        /// Stays -1 until DeSerialize, SetDefaults or the Radius setter assigns it; ResizeToRect
        /// keeps it at 0.000001 or more.
        /// </summary>
        private float radius = -1;
        /// <summary>
        /// When true, Draw passes the input through HandleLoopingValue with the scale minimum and
        /// maximum before the ratio is taken.
        /// </summary>
        private bool loop;

        /// <summary>
        /// Null until DeSerialize or SetDefaults creates it. Configure, Draw, Serialize, CloneFrom
        /// and ResizeToRect use it without a null check, so one of those two must run first.
        /// </summary>
        private PenSettings penSettings;

        // test values
        private double testValue;

        // axis coords
        private float axisX = -1f;
        /// <summary>
        /// Half of width and height, set in Configure; they stay -1 until then, so Left and Top
        /// only give the corner after Configure.
        /// </summary>
        private float axisY = -1f;

        /// <summary>
        /// Indexes into inputNames and into the base class's logger lookups; the arc reads one
        /// input only.
        /// </summary>
        private enum INPUT_INDICES
        {
            VALUE_INPUT_INDEX = 0
        }

        private const string RADIUS_ATTRIBUTE_NAME = "radius";
        private const string LOOP_ATTRIBUTE_NAME = "loop";
        /// <summary>
        /// Shared by every instance and returned by InputNames; the static constructor fills it
        /// once, with one name per INPUT_INDICES entry.
        /// </summary>
        private static string[] inputNames;

        /// <summary>
        /// Guards the clean-up in Dispose(bool), so a second Dispose call does not dispose the pen
        /// settings again.
        /// </summary>
        private bool disposed = false;

        static AnimatedArcComponent()
        {
            inputNames = new string[1];
            inputNames[(int)INPUT_INDICES.VALUE_INPUT_INDEX] = "Value";
        }

        public AnimatedArcComponent()
        { }

        ~AnimatedArcComponent()
        {
            // Do not re-create Dispose clean-up code here.
            // Calling Dispose(false) is optimal in terms of
            // readability and maintainability.
            Dispose(false);
        }

        // Implement IDisposable.
        // Do not make this method virtual.
        // A derived class should not be able to override this method.
        public void Dispose()
        {
            Dispose(true);

            // This object will be cleaned up by the Dispose method.
            // Therefore, you should call GC.SupressFinalize to
            // take this object off the finalization queue
            // and prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);
        }

        // Dispose(bool disposing) executes in two distinct scenarios.
        // If disposing equals true, the method has been called directly
        // or indirectly by a user's code. Managed and unmanaged resources
        // can be disposed.
        // If disposing equals false, the method has been called by the
        // runtime from inside the finalizer and you should not reference
        // other objects. Only unmanaged resources can be disposed.
        protected override void Dispose(bool disposing)
        {
            // The base class is disposed first and on every call, before this class checks its own
            // disposed flag.
            base.Dispose(disposing);

            // Check to see if Dispose has already been called.
            if (!disposed)
            {
                // If disposing equals true, dispose all managed
                // and unmanaged resources.
                if (disposing)
                {
                    // Dispose managed resources.
                    if (penSettings != null)
                    {
                        penSettings.Dispose();
                    }
                } // if (disposing)

                // Note disposing has been done.
                disposed = true;
            } // if (!this.disposed)
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        public override string PropertiesHelpTopic
        {
            get { return Resources.AnimatedArcComponent_PropertiesHelpTopic; }
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        public override string FriendlyName
        {
            get { return Resources.AnimatedArcComponent_FriendlyName; }
        }

        public override IList<String> InputNames
        {
            get
            {
                return inputNames;
            }
        }

        /// <summary>
        /// The base class reads its attributes first. Radius is read with the required-attribute
        /// reader, while loop is read with a default of false.
        /// </summary>
        public override void DeSerialize(string gaugeDir, XPathNavigator componentNode)
        {
            base.DeSerialize(gaugeDir, componentNode);

            radius = XMLTools.GetRequiredFloatAttribute(componentNode, RADIUS_ATTRIBUTE_NAME);
            // GetBoolAttribute returns a nullable value; the false default is passed so that
            // .Value has something to read.
            loop = XMLTools.GetBoolAttribute(componentNode, LOOP_ATTRIBUTE_NAME, false).Value;
            analogRangeSettings.DeSerialize(componentNode);
            penSettings = new PenSettings(componentNode, null);
        }

        /// <summary>
        /// Writes the same attributes that DeSerialize reads, so the two must change together; the
        /// test value is not written.
        /// </summary>
        public override void Serialize(string gaugeDir, XmlDocument xmlDoc, XmlNode componentNode)
        {
            base.Serialize(gaugeDir, xmlDoc, componentNode);

            XMLTools.AddAttribute(xmlDoc, componentNode, RADIUS_ATTRIBUTE_NAME, radius);
            XMLTools.AddAttribute(xmlDoc, componentNode, LOOP_ATTRIBUTE_NAME, loop);

            analogRangeSettings.Serialize(xmlDoc, componentNode);
            penSettings.Serialize(xmlDoc, componentNode, null);
        }

        /// <summary>
        /// orig must be an AnimatedArcComponent or the cast throws InvalidCastException. The range
        /// and pen settings are taken through Clone() rather than as the same references, and the
        /// base copy runs last.
        /// </summary>
        public override void CloneFrom(Component orig)
        {
            AnimatedArcComponent origArcComponent = (AnimatedArcComponent)orig;

            radius = origArcComponent.radius;
            loop = origArcComponent.loop;
            testValue = origArcComponent.testValue;
            analogRangeSettings = (AnalogRangeSettings)origArcComponent.analogRangeSettings.Clone();
            penSettings = (PenSettings)origArcComponent.penSettings.Clone();

            base.CloneFrom(orig);
        }

        /// <summary>
        /// Inputs are configured before the range settings ask for the logger and column of the
        /// value input, and the size is fixed before the base Configure runs.
        /// </summary>
        public override void Configure(float transparency, IList<Input> inputs, IList<DataProfile> dataLogger)
        {
            ConfigureInputs(inputs, dataLogger);

            penSettings.Configure(transparency);

            analogRangeSettings.Configure(parent, GetLogger((int)INPUT_INDICES.VALUE_INPUT_INDEX, dataLogger), GetLoggerColumnIndex((int)INPUT_INDICES.VALUE_INPUT_INDEX, dataLogger));
			
            // The box has to hold the stroke on both sides. For example, radius 50 with pen width
            // 1 gives width 50*2 + 1*2 = 102, a height of 102 and axis offsets of 51.
            width = radius * 2 + (penSettings.Width * 2);
            height = width;

            axisX = width / 2f;
            axisY = height / 2f;

            base.Configure(transparency, inputs, dataLogger);
        }

        public override Component CreateInstance()
        {
            return new AnimatedArcComponent();
        }

        /// <summary>
        /// Seeds the test value from the logger's current reading of the value input.
        /// </summary>
        public override void InitializeTestValues(IList<Input> inputs, IList<DataProfile> dataLogger)
        {
            testValue = GetLoggerValue((int)INPUT_INDICES.VALUE_INPUT_INDEX, dataLogger);

            base.InitializeTestValues(inputs, dataLogger);
        }

        public override void Draw(Graphics buffer, float parentX, float parentY, IList<DataProfile> dataLogger, bool useTestValues)
        {
            double dataValue = 0;
            // A null logger list also falls back to the test value, so Draw works before any data
            // is loaded.
            if ((dataLogger == null) || useTestValues)
            {
                dataValue = testValue;
            }
            else
            {
                dataValue = GetLoggerValue((int)INPUT_INDICES.VALUE_INPUT_INDEX, dataLogger);
            }

            if (loop)
            {
                HandleLoopingValue(ref dataValue, analogRangeSettings.ScaleMin, analogRangeSettings.ScaleMax);
            }
			
			// The centre point is offset by the parent's position.
			float currX = parentX + x;
			float currY = parentY + y;

            // For example, with MinAngle 135, MaxAngle 405 and a ratio of 0.5, the sweep is
            // (405-135)*0.5 = 135 degrees, starting at 135.
            double currRatio = SafeComputeRatio(analogRangeSettings.ScaleMin, analogRangeSettings.ScaleMax, ref dataValue);
            float figSweepAngle = (float)((analogRangeSettings.MaxAngle - analogRangeSettings.MinAngle) * currRatio);

            try
            {
                using (Pen pen = penSettings.Pen)
                {
                    // The rectangle is the circle's bounding square around the centre; DrawArc
                    // takes both angles in degrees, measured clockwise from the x-axis.
                    buffer.DrawArc(pen, new RectangleF(currX - radius, currY - radius, radius * 2, radius * 2), analogRangeSettings.MinAngle, figSweepAngle);
                }
            }
            catch (OutOfMemoryException)
            {
                // for some reason re-sizing the widget sometimes gives us an out of memory exception;
                // ignore this
            }

            base.Draw(buffer, parentX, parentY, dataLogger, useTestValues);
        }

        /// <summary>
        /// Replaces the pen settings with a new white, width 1 pen setting; Configure must still
        /// run afterwards to size the box.
        /// </summary>
        public override void SetDefaults()
        {
            base.SetDefaults();

            radius = 50f;
            loop = false;

            penSettings = new PenSettings();
            penSettings.SetToDefaults(1.0f, Color.White);

            testValue = 50;

            analogRangeSettings.SetDefaults();
        }

        /// <summary>
        /// The string keys "Radius", "PenSettings" and "TestValue" match the public property names
        /// declared below.
        /// </summary>
        protected override void GetPropertyGroups(List<WelriRa.Property.PropertyGroup> propertyGroups)
        {
            base.GetPropertyGroups(propertyGroups);

            analogRangeSettings.GetPropertyGroups(this, propertyGroups);

            WelriRa.Property.PropertyGroup shapeGroup = new WelriRa.Property.PropertyGroup("Arc Settings");
            propertyGroups.Add(shapeGroup);

            shapeGroup.Properties.Add(new FloatProperty("Radius", "Arc Radius", 0.000001f, 1000f, 1f));
			
            shapeGroup.Properties.Add(new PenProperty("PenSettings", "Arc"));

            WelriRa.Property.PropertyGroup testGroup = new WelriRa.Property.PropertyGroup("Test Settings");
            propertyGroups.Add(testGroup);

            testGroup.Properties.Add(new DoubleProperty("TestValue", "Test Value", MinDoubleDataValue, MaxDoubleDataValue, 1d));
        }

        /// <summary>
        /// Centres the arc in the new rectangle and scales radius and pen by the combined ratio.
        /// For example, a rect with Left 10 and Width 100 gives x = 60, and a ratio of 2 turns
        /// radius 50 into 100.
        /// </summary>
        public override void ResizeToRect(RectangleF rect, double deltaRatioWidth, double deltaRatioHeight, double deltaCombinedRatio)
        {
            base.ResizeToRect(rect, deltaRatioWidth, deltaRatioHeight, deltaCombinedRatio);

            x = rect.Left + rect.Width / 2f;
            y = rect.Top + rect.Height / 2f;
            // The floor of 0.000001 keeps a shrinking resize from driving the radius to zero or
            // below.
            radius = (float)Math.Max(0.000001f, radius * deltaCombinedRatio);
        
            penSettings.Resize(deltaCombinedRatio);
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        public override string XmlNodeName
        {
            get { return Resources.AnimatedArcComponent_XmlNodeName; }
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        public override string Description
        {
            get { return Resources.AnimatedArcComponent_Description; }
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        public override float Left
        {
            // x is the centre, so with x = 60 and axisX = 51 the left edge is 9.
            get { return x - axisX; }
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        public override float Top
        {
            get { return y - axisY; }
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        public override bool HasAFixedAspectRatio
        {
            // A single radius needs a square box, so the aspect ratio is fixed.
            get { return true; }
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
            // Setting the radius leaves width, height and the axis offsets unchanged until the
            // next Configure.
            set { radius = value; }
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        public PenSettings PenSettings
        {
            get { return penSettings; }
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        public double TestValue
        {
            get { return testValue; }
            set { testValue = value; }
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        public AnalogRangeSettings AnalogRangeSettings
        {
            get { return analogRangeSettings; }
        }
    }
}
