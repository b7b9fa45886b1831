/*
 * Makes an image needle whose angle follows a list of value-to-angle steps instead of one straight
 * line across the scale. The step settings are read and written next to the base needle's
 * settings, cloned by CloneFrom and created by SetDefaults. ComputeAngle finds the two steps
 * around the value, falls back to the scale ends and range angles past the outer steps, and
 * interpolates between them.
 */
using System.Reflection;
using System.Xml;
using System.Xml.XPath;

namespace WelriRa
{
    /// <summary>
    /// Image needle whose angle is interpolated piecewise between step points, as NonLinearNeedle
    /// does for a line; outside the steps it falls back to the range's min and max angles.
    /// </summary>
    public class NonLinearImageNeedle : ImageNeedle
    {
        private AnalogStepSettings analogStepSettings;

        [Obfuscation(Exclude = true)]
        public override string PropertiesHelpTopic
        {
            get { return Properties.Resources.NonLinearImageNeedle_PropertiesHelpTopic; }
        }

        [Obfuscation(Exclude = true)]
        public override string FriendlyName
        {
            get { return Properties.Resources.NonLinearImageNeedle_FriendlyName; }
        }

        [Obfuscation(Exclude = true)]
        public override string XmlNodeName
        {
            get { return Properties.Resources.NonLinearImageNeedle_XmlNodeName; }
        }

        [Obfuscation(Exclude = true)]
        public override string Description
        {
            get { return Properties.Resources.NonLinearImageNeedle_Description; }
        }

        public override void DeSerialize(string gaugeDir, XPathNavigator componentNode)
        {
            base.DeSerialize(gaugeDir, componentNode);
            // The step settings are read from the same component node as the base needle's
            // settings.
            analogStepSettings = new AnalogStepSettings(componentNode);
        }

        public override void Serialize(string gaugeDir, XmlDocument xmlDoc, XmlNode componentNode)
        {
            base.Serialize(gaugeDir, xmlDoc, componentNode);
            analogStepSettings.Serialize(xmlDoc, componentNode);
        }

        public override void CloneFrom(Component orig)
        {
            // The copy gets a clone of the original's step settings instead of the same object;
            // the cast throws if orig is another component type.
            analogStepSettings = (AnalogStepSettings)((NonLinearImageNeedle)orig).analogStepSettings.Clone();
            base.CloneFrom(orig);
        }

        public override Component CreateInstance()
        {
            return new NonLinearImageNeedle();
        }

        public override void SetDefaults()
        {
            base.SetDefaults();
            // A new needle gets the steps that AnalogStepSettings' parameterless constructor
            // gives.
            analogStepSettings = new AnalogStepSettings();
        }

        /// <summary>
        /// Steps ascend by value: the last step not above the value starts the segment and the
        /// first step above it ends it.
        /// </summary>
        protected override double ComputeAngle(double value)
        {
            // With no steps the loop does nothing and the whole range is used, from ScaleMin at
            // MinAngle to ScaleMax at MaxAngle.
            double minValue = analogRangeSettings.ScaleMin;
            double maxValue = analogRangeSettings.ScaleMax;
            float startAngle = analogRangeSettings.MinAngle;
            float endAngle = analogRangeSettings.MaxAngle;
            // Example: scale 0 to 100, angles 0 to 270, steps (20, 90) and (50, 180). Value 35
            // passes 20 and stops at 50, giving 20..50 and 90..180. Value 60 passes both steps,
            // giving 50..100 and 180..270. Value 10 stops at the first step, giving 0..20 and
            // 0..90.
            foreach (AnalogStepSettings.AnalogStepInfo stepInfo in analogStepSettings.Steps)
            {
                if (value >= stepInfo.stepValue)
                {
                    minValue = stepInfo.stepValue;
                    startAngle = stepInfo.stepAngle;
                }
                else
                {
                    maxValue = stepInfo.stepValue;
                    endAngle = stepInfo.stepAngle;
                    break;
                }
            }
            // If SafeComputeRatio returns 0.5 for 35 in 20..50, the angle is 90 + (180 − 90) × 0.5
            // = 135.
            double ratio = SafeComputeRatio(minValue, maxValue, ref value);
            return startAngle + (endAngle - startAngle) * ratio;
        }

        [Obfuscation(Exclude = true)]
        public AnalogStepSettings AnalogStepSettings
        {
            get { return analogStepSettings; }
            set { analogStepSettings = value; }
        }
    }
}
