using System;
using System.Xml.XPath;
using System.Xml;
using System.Collections.ObjectModel;

namespace WelriRa
{
    /// <summary>
    /// An ordered list of value and angle pairs that set the non-linear mapping, stored as numbered
    /// XML attributes.
    /// </summary>
    public class AnalogStepSettings: ICloneable
    {
        const string STEP_COUNT_ATTRIBUTE_NAME=	"stepCount";
        const string STEP_VALUE_ATTRIBUTE_NAME_PREFIX= "stepValue";
        const string STEP_ANGLE_ATTRIBUTE_NAME_PREFIX= "stepAngle";

        private ObservableCollection<AnalogStepInfo> steps = new ObservableCollection<AnalogStepInfo>();

        /// <summary>
        /// Constructor. Create an empty AnalogStepSettings.
        /// </summary>
        public AnalogStepSettings()
        {}

        /// <summary>
        /// Constructor. Create a AnalogStepSettings and initialize it from an XmlNode.
        /// </summary>
        /// <param name="componentNode"></param>
        public AnalogStepSettings(XPathNavigator componentNode)
        {
            DeSerialize(componentNode);
        }

        /// <summary>
        /// Any existing steps are cleared first, so loading replaces the list. The steps are added
        /// in file order and are not re-sorted here.
        /// </summary>
        public void DeSerialize(XPathNavigator componentNode)
        {
            steps.Clear();

            // Get the number of steps
            int numSteps = XMLTools.GetRequiredInt32Attribute(componentNode, STEP_COUNT_ATTRIBUTE_NAME);

            // Load up all the steps
            for (int stepIndex = 0; stepIndex < numSteps; ++stepIndex)
            {
                // Read in the step value and angle
                double stepValue = XMLTools.GetRequiredDoubleAttribute(componentNode, STEP_VALUE_ATTRIBUTE_NAME_PREFIX + stepIndex);
                float stepAngle = XMLTools.GetRequiredFloatAttribute(componentNode, STEP_ANGLE_ATTRIBUTE_NAME_PREFIX + stepIndex);

                // Construct a step and add it to our list

                steps.Add(new AnalogStepInfo(stepValue, stepAngle));
            }
        }

        /// <summary>
        /// The index restarts at 0 to match the stepValueN and stepAngleN names that DeSerialize
        /// reads.
        /// </summary>
        public void Serialize(XmlDocument xmlDoc, XmlNode componentNode)
        {
            // First, write out the number of steps
            XMLTools.AddAttribute(xmlDoc, componentNode, STEP_COUNT_ATTRIBUTE_NAME, steps.Count);

            int stepIndex = 0;

            // Write out all the steps
            foreach (AnalogStepInfo step in steps)
            {
                // Write out the value and the angle
                XMLTools.AddAttribute(xmlDoc, componentNode, STEP_VALUE_ATTRIBUTE_NAME_PREFIX + stepIndex, step.stepValue);
                XMLTools.AddAttribute(xmlDoc, componentNode, STEP_ANGLE_ATTRIBUTE_NAME_PREFIX + stepIndex, step.stepAngle);

                ++stepIndex;
            }
        }

        public class AnalogStepInfo
        {
            public double stepValue; /**< The value of this step */
            public float stepAngle; /**< The angle of this step */

            public AnalogStepInfo()
            { }

            public AnalogStepInfo(double stepValue, float stepAngle)
            {
                this.stepValue = stepValue;
                this.stepAngle = stepAngle;
            }

            [System.Reflection.Obfuscation(Exclude = true)]
            public string Tag
            {
                get { return "Value=" + stepValue + ",Angle=" + stepAngle; }
            }
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        public ObservableCollection<AnalogStepInfo> Steps
        {
            get { return steps; }
        }

        /// <summary>
        /// Inserts a copy before the first step with a larger value, which keeps the list
        /// ascending. A step with an equal value goes after the existing ones.
        /// </summary>
        public void AddStep(AnalogStepInfo newStepInfo)
        {
            int idx = 0;
            for (int i = 0; i < steps.Count; ++i)
            {
                //find the place to insert - and NOTE: - it's sorted so we can stop searching when we find the right place
                if (newStepInfo.stepValue < steps[i].stepValue)
                {
                    idx = i;
                    break;
                }

                // last item in the list - make sure we add to the end of the list
                if (i == steps.Count - 1) idx = steps.Count;
            }

            // insert a new item at the specified index
            steps.Insert(idx, new AnalogStepInfo(
                                  newStepInfo.stepValue,
                                  newStepInfo.stepAngle)
                        );
        }

        /// <summary>
        /// The copy builds new step objects, so changing a cloned step never changes this one.
        /// </summary>
        public object Clone()
        {
            AnalogStepSettings clone = new AnalogStepSettings();

            foreach (AnalogStepInfo step in this.steps)
            {
                clone.steps.Add(new AnalogStepInfo(
                                    step.stepValue,
                                    step.stepAngle)
                                );
            }

            return clone;
        }
    }
}
