using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using System.Windows;
using System.ComponentModel;
using System.Reflection;

using WelriRa.Property;

namespace WelriRa
{
	/// <summary>
	/// Converts PPM to RPM for a configurable number of cylinders.
	/// </summary>
	public class PpmToRpmConverter : Calculator
	{
        private const string CYLINDER_COUNT_ATTRIBUTE_NAME = "cylinderCount";
        private const string PROMPT_FOR_CYLINDER_COUNT_ATTRIBUTE_NAME = "promptForCylinderCount";

        /// <summary>
        /// Defaults to 4 cylinders, with a prompt when the converter is added.
        /// </summary>
        private int cylinderCount = 4;
        private bool promptForCylinderCount = true;

        public PpmToRpmConverter()
        {
            inputColumnDescriptions = new string[1] { "PPM" };
            inputColumnNameProperties = new string[1] { "PPMColumnName" };
            outputColumnDescriptions = new string[1] { "RPM" };
            outputColumnNameProperties = new string[1] { "RPMColumnName" };
            InitializeColumnArrays();
        }

        /// <summary>
        /// Name of the node in the help file pertaining to the properties
        /// of this component.
        /// </summary>
        [Obfuscation(Exclude = true)]
        public override string PropertiesHelpTopic
        {
            get { return Properties.Resources.PpmToRpmConverter_PropertiesHelpTopic; }
        }

        /// <summary>
        /// A friendly name for this component.
        /// </summary>
        [Obfuscation(Exclude = true)]
        public override string FriendlyName
        {
            get { return Properties.Resources.PpmToRpmConverter_FriendlyName; }
        }

        /// <summary>
        /// Copies the settings from orig into this DataComponent.
        /// </summary>
        /// <param name="orig"></param>
        public override void CloneFrom(
            Calculator orig)
        {
            base.CloneFrom(orig);
            PpmToRpmConverter other = (PpmToRpmConverter)orig;
            cylinderCount = other.cylinderCount;
            promptForCylinderCount = other.promptForCylinderCount;
        }

        /// <summary>
        /// Reads the object from the specified node and then initializes
        /// it with its properties.
        /// </summary>
        /// <param name="calculatorNode">
        /// The XML node that contains the serialized component.
        /// </param>
        public override void DeSerialize(
            XPathNavigator calculatorNode)
        {
            // Call the base class implementation first.
            base.DeSerialize(calculatorNode);

            // Both attributes are required here, unlike the defaults other calculators fall back
            // on.
            cylinderCount = XMLTools.GetRequiredInt32Attribute(
                    calculatorNode,
                    CYLINDER_COUNT_ATTRIBUTE_NAME);
            promptForCylinderCount = XMLTools.GetRequiredBoolAttribute(
                    calculatorNode,
                    PROMPT_FOR_CYLINDER_COUNT_ATTRIBUTE_NAME);
        }

        /// <summary>
        /// Writes the serialized object as a child node of the specified node.
        /// (i.e., the data component will be serialized so that the specified node
        /// is the parent XML node
        /// </summary>
        /// <param name="xmlDoc">The document to which the specified node belongs.</param>
        /// <param name="calculatorNode">The node to which the serialized node will be appended.</param>
        public override void Serialize(
            XmlDocument xmlDoc,
            XmlNode calculatorNode)
        {
            // Always call the base class implementation first.
            base.Serialize(xmlDoc, calculatorNode);

            XMLTools.AddAttribute(xmlDoc, calculatorNode, CYLINDER_COUNT_ATTRIBUTE_NAME, cylinderCount);
            XMLTools.AddAttribute(xmlDoc, calculatorNode, PROMPT_FOR_CYLINDER_COUNT_ATTRIBUTE_NAME, promptForCylinderCount);
        }

        /// <summary>
        /// Initializes the data component in preparation for calls to GetCurrentValue, etc.
        /// </summary>
        /// <param name="logger">The attached logger.</param>
        public override void Initialize(
            DataProfile logger)
        {
            base.Initialize(logger);
        }

        // Creates a new instance of this type initialized with default values
        // (same as calling the default constructor)
        public override Calculator CreateInstance()
        {
            return new PpmToRpmConverter();
        }

        /// <summary>
        /// Returns the value associated with the current row of the specified logger / column
        /// 
        /// This method should not throw an exception.
        /// </summary>
        /// <param name="logger">The logger containing the data.</param>
        /// <param name="columnIndex">The data column.</param>
        /// <returns>The value.</returns>
        public override double GetCurrentValue(
            DataProfile logger,
            int calculatorColumnIndex)
        {
			// cylinderCount is used as a divisor. The property editor keeps it within 1 to 2000,
			// but the setter and the XML load do not check it.
			return logger.GetDataValueAtRowIndex(logger.CurrentRow, inputColumnIndices[0]) * 2.0 / cylinderCount;
        }

        /// <summary>
        /// Returns the value associated with the row at the specified row index of the specified logger / column
        /// 
        /// This method should not throw an exception.
        /// </summary>
        /// <param name="logger">The logger containing the data.</param>
        /// <param name="rowIndex">The row from which the data is to be retrieved /param>
        /// <param name="columnIndex">The data column.</param>
        /// <returns>The value.</returns>
        public override double GetValueAtRowIndex(
            DataProfile logger,
            int rowIndex,
            int calculatorColumnIndex)
        {
			return logger.GetDataValueAtRowIndex(rowIndex, inputColumnIndices[0]) * 2.0 / cylinderCount;
        }

        protected override void GetPropertyGroups(List<PropertyGroup> propertyGroups)
        {
            base.GetPropertyGroups(propertyGroups);

            PropertyGroup grp = new PropertyGroup("Cylinder Count");
            propertyGroups.Add(grp);

            // The range is 1 to 2000 with a step of 1. The lower bound of 1 keeps the RPM division
            // away from zero.
            grp.Properties.Add(new IntProperty(
                "CylinderCount",
                "Number of Cylinders",
                1,
                2000,
                1));

            grp.Properties.Add(new BoolProperty(
                "PromptForCylinderCount",
                "Always prompt for cylinder count"));
        }

        /// <summary>
        /// Opens the cylinder-count dialog modally over the given window. It is requested through
        /// ShouldPromptForInfo.
        /// </summary>
        public override void PromptForInfo(
            Window parentWindow)
        {
            CylinderCountDialog dialog = new CylinderCountDialog(parentWindow, this);
            dialog.ShowDialog();
        }
	
		/// <summary>
		/// The name of the node within DataWare.xml to which 
		/// the properties of this object are serialized.
		/// </summary>
		[Obfuscation(Exclude = true)]
		public override string XmlNodeName
		{
			get { return Properties.Resources.PpmToRpmConverter_XmlNodeName; }
		}
		/// <summary>
		/// A brief description of this component.
		/// </summary>
		[Obfuscation(Exclude = true)]
		public override string Description
		{
			get { return Properties.Resources.PpmToRpmConverter_Description; }
		}

		#region Properties

        [Obfuscation(Exclude = true)]
        public string PPMColumnName
        {
            get
            {
                return inputColumnNames[0];
            }
            set
            {
                inputColumnNames[0] = value;
            }
        }

        [Obfuscation(Exclude = true)]
        public string RPMColumnName
        {
            get
            {
                return outputColumnNames[0];
            }
            set
            {
                outputColumnNames[0] = value;
            }
        }

        [Obfuscation(Exclude = true)]
        public int CylinderCount
        {
            get { return cylinderCount; }
            set { cylinderCount = value; }
        }

        [Obfuscation(Exclude = true)]
        public bool PromptForCylinderCount
        {
            get { return promptForCylinderCount; }
            set { promptForCylinderCount = value; }
        }

        public override bool ShouldPromptForInfo
        {
            get
            {
                // The user is asked for info only while the "always prompt" option is on.
                return promptForCylinderCount;
            }
        }

		#endregion
	}
}
