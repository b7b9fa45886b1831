/*
 * Holds and persists the scale of an analog gauge component: value range, start and end angles,
 * major and minor steps, and whether the range is set by hand. Serialize and DeSerialize write and
 * read the range, the angles and the manual flag as XML attributes; the steps are not written
 * here. Configure fills in an automatic range from a parent face or from data. GetPropertyGroups
 * hands the property editor path strings that name the properties below.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Xml;
using System.Xml.XPath;
using WelriRa.Property;

namespace WelriRa
{
    /// <summary>
    /// The value range of an analog component and the angles it maps to (degrees, clockwise from
    /// +x). Unless the range is manual, Configure takes it from the data, or from a parent face.
    /// </summary>
    public class AnalogRangeSettings : ICloneable, INotifyPropertyChanged
    {
        private const string SCALE_MIN_ATTRIBUTE_NAME = "scaleMin";
        private const string SCALE_MAX_ATTRIBUTE_NAME = "scaleMax";
        private const string MIN_ANGLE_ATTRIBUTE_NAME = "scaleMinAngle";
        private const string MAX_ANGLE_ATTRIBUTE_NAME = "scaleMaxAngle";
        private const string MANUAL_ATTRIBUTE_NAME = "manualMinMax";

        private double scaleMin;
        /// <summary>
        /// Field defaults match SetDefaults: 0 to 100, 135 to 405 degrees, steps of 10 and 5, and a
        /// manual range.
        /// </summary>
        private double scaleMax = 100;
        private float minAngle = 135;
        private float maxAngle = 405;
        private double majorStep = 10;
        private double minorStep = 5;
        private bool manualMinAndMaxValue = true;

        public event PropertyChangedEventHandler PropertyChanged;

        public AnalogRangeSettings()
        {
        }

        /// <summary>
        /// The copy has no change listeners of its own.
        /// </summary>
        public object Clone()
        {
            // Every copied field is a value type, so the shallow copy is independent. Only the
            // event field would be shared, which is why it is cleared.
            AnalogRangeSettings settings = (AnalogRangeSettings)MemberwiseClone();
            settings.PropertyChanged = null;
            return settings;
        }

        /// <summary>
        /// 0 to 100 over 135 to 405 degrees, a three-quarter dial open at the bottom.
        /// </summary>
        public void SetDefaults()
        {
            scaleMin = 0;
            scaleMax = 100;
            minAngle = 135;
            maxAngle = 405;
            majorStep = 10;
            minorStep = 5;
            // The flag is set through its property, unlike the other fields, so listeners hear
            // that it changed.
            ManualMinAndMaxValue = true;
        }

        public void DeSerialize(XPathNavigator componentNode)
        {
            scaleMin = XMLTools.GetRequiredDoubleAttribute(componentNode, SCALE_MIN_ATTRIBUTE_NAME);
            scaleMax = XMLTools.GetRequiredDoubleAttribute(componentNode, SCALE_MAX_ATTRIBUTE_NAME);
            minAngle = XMLTools.GetRequiredFloatAttribute(componentNode, MIN_ANGLE_ATTRIBUTE_NAME);
            maxAngle = XMLTools.GetRequiredFloatAttribute(componentNode, MAX_ANGLE_ATTRIBUTE_NAME);
            // A missing manualMinMax attribute reads as true, so such nodes load with a manual
            // range. The steps are not read and keep their current values.
            ManualMinAndMaxValue = XMLTools.GetBoolAttribute(componentNode, MANUAL_ATTRIBUTE_NAME, true).Value;
        }

        public void Serialize(XmlDocument xmlDoc, XmlNode componentNode)
        {
            XMLTools.AddAttribute(xmlDoc, componentNode, SCALE_MIN_ATTRIBUTE_NAME, scaleMin);
            XMLTools.AddAttribute(xmlDoc, componentNode, SCALE_MAX_ATTRIBUTE_NAME, scaleMax);
            XMLTools.AddAttribute(xmlDoc, componentNode, MIN_ANGLE_ATTRIBUTE_NAME, minAngle);
            XMLTools.AddAttribute(xmlDoc, componentNode, MAX_ANGLE_ATTRIBUTE_NAME, maxAngle);
            XMLTools.AddAttribute(xmlDoc, componentNode, MANUAL_ATTRIBUTE_NAME, manualMinAndMaxValue);
        }

        /// <summary>
        /// With an automatic range, a component placed on an analog face follows the face's scale;
        /// otherwise the scale spans the data column's values, rounded out to a 1, 2 or 5 step
        /// giving about ten major steps. The minor step keeps its ratio to the major step.
        /// </summary>
        public void Configure(Component parent, DataProfile logger, int columnIndex)
        {
            if (manualMinAndMaxValue)
                return;

            AnalogFace face = parent as AnalogFace;
            // Comparing against this keeps a face's own settings from copying from themselves. The
            // face's angles are not copied, so the component keeps its own sweep.
            if (face != null && face.AnalogRangeSettings != this)
            {
                AnalogRangeSettings faceRange = face.AnalogRangeSettings;
                scaleMin = faceRange.scaleMin;
                scaleMax = faceRange.scaleMax;
                majorStep = faceRange.majorStep;
                minorStep = faceRange.minorStep;
                return;
            }

            // With no logger, no column or no rows, the previous range stays.
            if (logger == null || columnIndex < 0 || logger.RowCount == 0)
                return;

            // Starting min at MaxValue and max at MinValue lets the first finite value set both.
            // If every row is NaN or infinite, min stays above max and the range is left
            // unchanged.
            double min = double.MaxValue;
            double max = double.MinValue;
            for (int row = 0; row < logger.RowCount; row++)
            {
                double value = logger.GetDataValueAtRowIndex(row, columnIndex);
                if (double.IsNaN(value) || double.IsInfinity(value))
                    continue;
                min = Math.Min(min, value);
                max = Math.Max(max, value);
            }
            if (min > max)
                return;
            // A constant column gets a span of one, so the step calculation below always works on
            // a positive span.
            if (max == min)
                max = min + 1;

            // Example: data from 3 to 87 gives roughStep 8.4, magnitude 1 and normalized 8.4, so
            // niceStep is 10 and majorStep is 10. The scale becomes 0 to 90, and the default ratio
            // of 5/10 gives minorStep 5. Without positive steps, the minor step falls back to a
            // fifth of the major step.
            double minorRatio = (majorStep > 0 && minorStep > 0) ? minorStep / majorStep : 0.2;
            double roughStep = (max - min) / 10;
            double magnitude = Math.Pow(10, Math.Floor(Math.Log10(roughStep)));
            double normalized = roughStep / magnitude;
            double niceStep = (normalized <= 1) ? 1 : (normalized <= 2) ? 2 : (normalized <= 5) ? 5 : 10;
            majorStep = niceStep * magnitude;
            minorStep = majorStep * minorRatio;
            scaleMin = Math.Floor(min / majorStep) * majorStep;
            scaleMax = Math.Ceiling(max / majorStep) * majorStep;
        }

        /// <summary>
        /// Adds the range editors, and the step editor when the owner has AnalogStepSettings.
        /// </summary>
        public void GetPropertyGroups(Component owner, List<PropertyGroup> propertyGroups)
        {
            // The path strings must match the property names below, reached through the owner's
            // AnalogRangeSettings. MANUAL_PATH is also handed to the two scale editors along with
            // the owner.
            const string MANUAL_PATH = "AnalogRangeSettings.ManualMinAndMaxValue";
            PropertyGroup group = new PropertyGroup("Range Settings");
            propertyGroups.Add(group);
            group.Properties.Add(new BoolProperty(MANUAL_PATH, "Manual Min and Max Values"));
            group.Properties.Add(new DoubleProperty("AnalogRangeSettings.ScaleMin", "Scale Min", -1000000000.0, 1000000000.0, 1, owner, MANUAL_PATH));
            group.Properties.Add(new DoubleProperty("AnalogRangeSettings.ScaleMax", "Scale Max", -1000000000.0, 1000000000.0, 1, owner, MANUAL_PATH));
            group.Properties.Add(new FloatProperty("AnalogRangeSettings.MinAngle", "Min Angle", Component.MinAngleValue, Component.MaxAngleValue, 1));
            group.Properties.Add(new FloatProperty("AnalogRangeSettings.MaxAngle", "Max Angle", Component.MinAngleValue, Component.MaxAngleValue, 1));

            // Reflection looks on the owner's runtime type for a public property named
            // AnalogStepSettings, so only components that declare one get the step group.
            if (owner.GetType().GetProperty("AnalogStepSettings") != null)
            {
                group = new PropertyGroup("Step Settings");
                propertyGroups.Add(group);
                group.Properties.Add(new AnalogStepProperty("AnalogStepSettings", "Step", owner, "AnalogRangeSettings.ScaleMin", "AnalogRangeSettings.MinAngle"));
            }
        }

        [Obfuscation(Exclude = true)]
        public double ScaleMin
        {
            get { return scaleMin; }
            set { scaleMin = value; }
        }

        [Obfuscation(Exclude = true)]
        public double ScaleMax
        {
            get { return scaleMax; }
            set { scaleMax = value; }
        }

        [Obfuscation(Exclude = true)]
        public float MinAngle
        {
            get { return minAngle; }
            set { minAngle = value; }
        }

        [Obfuscation(Exclude = true)]
        public float MaxAngle
        {
            get { return maxAngle; }
            set { maxAngle = value; }
        }

        [Obfuscation(Exclude = true)]
        public double MajorStep
        {
            get { return majorStep; }
            set { majorStep = value; }
        }

        [Obfuscation(Exclude = true)]
        public double MinorStep
        {
            get { return minorStep; }
            set { minorStep = value; }
        }

        [Obfuscation(Exclude = true)]
        public bool ManualMinAndMaxValue
        {
            get { return manualMinAndMaxValue; }
            // Only this setter raises PropertyChanged, and it does so even when the value is
            // unchanged; the other properties change silently.
            set
            {
                manualMinAndMaxValue = value;
                PropertyChangedEventHandler handler = PropertyChanged;
                if (handler != null)
                    handler(this, new PropertyChangedEventArgs("ManualMinAndMaxValue"));
            }
        }

        /// <summary>
        /// An automatic range needs a data input to take its values from.
        /// </summary>
        [Obfuscation(Exclude = true)]
        public bool NeedsValueInput
        {
            // Derived from the manual flag, so it changes with that flag but raises no change
            // event of its own.
            get { return !manualMinAndMaxValue; }
        }
    }
}
