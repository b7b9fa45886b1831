using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using System.Windows;
using System.ComponentModel;
using System.Collections;
using System.Reflection;

using WelriRa.Property;

namespace WelriRa
{
	/// <summary>
    /// A simple math-oriented calculator
	/// </summary>
	class MathCalculator : Calculator
	{
        private const string MATH_OPERATION_ATTRIBUTE_NAME = "mathOperation";
        private const string USE_CONSTANT_PARAMETER_ATTRIBUTE_NAME = "useConstantParameter";
        private const string PARAMETER_ATTRIBUTE_NAME = "parameter";

		/// <summary>
		/// The supported math operations.
		/// WARNING: This enum may not be changed because it is serialized to XML.
		/// </summary>
		[Obfuscation(Exclude = true)]
		public enum MathOperations : int
		{
			/// <summary>
			/// Numbers are written to XML as enum names and also index MATH_OPERATIONS and the
			/// switch in PerformMathOperation, so all three must stay in step.
			/// </summary>
			Add = 0,
			Subtract = 1,
			Multiply = 2,
			Divide = 3,
			SquareRoot = 4,
			Exponent = 5,
			Modulus = 6,
			Log = 7,
			Pythagorean = 8,
			Sin = 9,
			Cos = 10,
			Tan = 11,
			ASin = 12,
			ACos = 13,
			ATan = 14,
			Inverse = 15,
		}

		/// <summary>
		/// Array of all the supported math operations.
		/// </summary>
		private static string[] MATH_OPERATIONS = new string[]
		{
			"Add (Input Value + Parameter)",
			"Subtract (Input Value - Parameter)",
            "Multiply (Input Value * Parameter)",
            "Divide (Input Value / Parameter)",
            "Square Root (Parameter n/a)",
			"Exponent (Input Value to the Power of Parameter)",
			"Modulus (Input Value mod Parameter)",
			"Log (log(Input Value) to the Base of Parameter",
			"Pythagorean (SqRoot[Input Value^2 + Parameter^2])",
			"Sine (Parameter n/a)",
			"Cosine (Parameter n/a)",
			"Tangent (Parameter n/a)",
			"Arc Sine (Parameter n/a)",
			"Arc Cosine (Parameter n/a)",
			"Arc Tangent (Parameter n/a)",
			"Inverse (1 / Input Value; Parameter n/a)",
		};


		private string mathOperation = MATH_OPERATIONS[0];
		private int mathOperationIndex = 0;
		private double parameter = 0.0;
		private bool useConstantParameter = true;

        public MathCalculator()
        {
            inputColumnDescriptions = new string[2] { "Input Value", "Input Parameter Column" };
            inputColumnNameProperties = new string[2] { "InputValueColumnName", "InputParameterColumnName" };
            outputColumnDescriptions = new string[1] { "Output Value" };
            outputColumnNameProperties = new string[1] { "OutputValueColumnName" };
            InitializeColumnArrays();
        }

        /// <summary>
        /// Name of the node in the help file pertaining to the properties
        /// of this component.
        /// </summary>
        [Obfuscation(Exclude = true)]
        public override string PropertiesHelpTopic
        {
            get { return Properties.Resources.MathCalculator_PropertiesHelpTopic; }
        }

        /// <summary>
        /// A friendly name for this component.
        /// </summary>
        [Obfuscation(Exclude = true)]
        public override string FriendlyName
        {
            get { return Properties.Resources.MathCalculator_FriendlyName; }
        }

        /// <summary>
        /// Copies the settings from orig into this DataComponent.
        /// </summary>
        /// <param name="orig"></param>
        public override void CloneFrom(
            Calculator orig)
        {
            base.CloneFrom(orig);

			MathCalculator other = (MathCalculator)orig;
            mathOperation = other.mathOperation;
			mathOperationIndex = other.mathOperationIndex;
            parameter = other.parameter;
            useConstantParameter = other.useConstantParameter;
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

			// The enum is read first, and the fields are set only after the parameter reads
			// succeed. A missing required attribute therefore never leaves a half-updated
			// operation.
			MathOperations op = (MathOperations)XMLTools.GetRequiredEnumAttribute(
				calculatorNode,
				MATH_OPERATION_ATTRIBUTE_NAME,
				typeof(MathOperations));

            parameter = XMLTools.GetRequiredDoubleAttribute(
                calculatorNode,
                PARAMETER_ATTRIBUTE_NAME);

            useConstantParameter = (XMLTools.GetBoolAttribute(
                    calculatorNode,
                    USE_CONSTANT_PARAMETER_ATTRIBUTE_NAME,
                    true)).Value;

			mathOperationIndex = (int)op;
			// A value outside 0 to 15 would throw here because the array has exactly 16 entries.
			mathOperation = MATH_OPERATIONS[mathOperationIndex];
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

			MathOperations op = (MathOperations)mathOperationIndex;
			XMLTools.AddAttribute(xmlDoc, calculatorNode, MATH_OPERATION_ATTRIBUTE_NAME, op);
			XMLTools.AddAttribute(xmlDoc, calculatorNode, PARAMETER_ATTRIBUTE_NAME, parameter);
            XMLTools.AddAttribute(xmlDoc, calculatorNode, USE_CONSTANT_PARAMETER_ATTRIBUTE_NAME, useConstantParameter);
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
            return new MathCalculator();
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
			double input = logger.GetDataValueAtRowIndex(logger.CurrentRow, inputColumnIndices[0]);
            double param;

            if (useConstantParameter)
            { 
                param = parameter;
            }
            else
            {
				param = logger.GetDataValueAtRowIndex(logger.CurrentRow, inputColumnIndices[1]);
            }
            return PerformMathOperation(input, param);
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
			double input = logger.GetDataValueAtRowIndex(rowIndex, inputColumnIndices[0]);
			double param;

            if (useConstantParameter)
            {
                param = parameter;
            }
            else
            {
				param = logger.GetDataValueAtRowIndex(rowIndex, inputColumnIndices[1]);
            }
			return PerformMathOperation(input, param);
		}

        /// <summary>
        /// The base groups are not added. This class builds its own input list so the parameter
        /// column can show only when the constant parameter is off.
        /// </summary>
        protected override void GetPropertyGroups(List<PropertyGroup> propertyGroups)
        {
            PropertyGroup group = new PropertyGroup("Inputs");
            propertyGroups.Add(group);

            group.Properties.Add(new StringsProperty(
                inputColumnNameProperties[0],
                inputColumnDescriptions[0],
                loggerInputColumnNames,
                true));

            group.Properties.Add(new BoolProperty(
                "UseConstantParameter",
                "Use Constant Parameter"));

            group.Properties.Add(new DoubleProperty(
                "Parameter",
                "Constant Parameter",
                float.MinValue,
                float.MaxValue,
                1.0,
                this,
                "UseConstantParameter"));

            // Shown only when DoNotUseConstantParameter is true, which is why UseConstantParameter
            // raises change notifications for both names.
            group.Properties.Add(new StringsProperty(
                inputColumnNameProperties[1],
                inputColumnDescriptions[1],
                loggerInputColumnNames,
                true,
                this,
                "DoNotUseConstantParameter"));

            group = new PropertyGroup("Output Columns");
            propertyGroups.Add(group);

            int i = 0;
            foreach (string desc in outputColumnDescriptions)
                group.Properties.Add(new StringProperty(outputColumnNameProperties[i++], desc, false));

            group = new PropertyGroup("Math Operation Settings");
            propertyGroups.Add(group);

            group.Properties.Add(new StringsProperty(
                "MathOperation",
                "Math Operation",
                MATH_OPERATIONS,
                false));
        }

		/// <summary>
		/// Performs the math operation selected by the user.
		/// </summary>
		/// <param name="inputValue"></param>
		/// <param name="param"></param>
		/// <returns></returns>
		private double PerformMathOperation(
			double inputValue,
			double param)
		{
			// Cases use the numeric enum values and must match MATH_OPERATIONS order. An unknown
			// index, such as -1 from an unmatched string, passes the input through unchanged.
			switch (mathOperationIndex)
			{
				case 0: // MathOperations.Add:
					return inputValue + param;
				case 1: // MathOperations.Subtract:
					return inputValue - param;
				case 2: // MathOperations.Multiply:
					return inputValue * param;
				case 3: // MathOperations.Divide:
					// Division by zero is not guarded, so it yields an infinity or NaN following
					// IEEE rules.
					return inputValue / param;
				case 4: // MathOperations.SquareRoot:
					return Math.Sqrt(inputValue);
				case 5: // MathOperations.Exponent:
					return Math.Pow(inputValue, param);
				case 6: // MathOperations.Modulus:
					return inputValue % param;
				case 7: // MathOperations.Log:
					return Math.Log(inputValue, param);
				case 8: // MathOperations.Pythagorean:
					return Math.Sqrt(inputValue * inputValue + param * param);
				case 9: // MathOperations.Sin:
					// The trigonometric cases take the input in radians, as the Math functions
					// expect.
					return Math.Sin(inputValue);
				case 10: // MathOperations.Cos:
					return Math.Cos(inputValue);
				case 11: // MathOperations.Tan:
					return Math.Tan(inputValue);
				case 12: // MathOperations.ASin:
					return Math.Asin(inputValue);
				case 13: // MathOperations.ACos:
					return Math.Acos(inputValue);
				case 14: // MathOperations.ATan:
					return Math.Atan(inputValue);
				case 15: // MathOperations.Inverse:
					// Unlike Divide, a zero input returns 0.0 rather than an infinity.
					return (inputValue == 0.0 ? 0.0 : 1.0 / inputValue);
				default:
					return inputValue;
			}
		}
	
		/// <summary>
		/// The name of the node within DataWare.xml to which 
		/// the properties of this object are serialized.
		/// </summary>
		[Obfuscation(Exclude = true)]
		public override string XmlNodeName
		{
			get { return Properties.Resources.MathCalculator_XmlNodeName; }
		}
		/// <summary>
		/// A brief description of this component.
		/// </summary>
		[Obfuscation(Exclude = true)]
		public override string Description
		{
			get { return Properties.Resources.MathCalculator_Description; }
		}

        public override IList<string> RequiredColumnNames
        {
            get 
            {
                // With a constant parameter only the value column is required, so a missing
                // parameter column does not block use.
                if (useConstantParameter)
                    return new string[] { inputColumnNames[0] };
                else
                    return inputColumnNames;
            }
        }

		#region Properties

        [Obfuscation(Exclude = true)]
        public string InputValueColumnName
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
        public string InputParameterColumnName
        {
            get
            {
                return inputColumnNames[1];
            }
            set
            {
                inputColumnNames[1] = value;
            }
        }

        [Obfuscation(Exclude = true)]
        public string OutputValueColumnName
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

		/// <summary>
		/// The math operation to be applied to the values.
		/// </summary>
		[Obfuscation(Exclude = true)]
		public string MathOperation
		{
			get { return mathOperation; }
			set
			{
				mathOperation = value;
				// The index is looked up by exact string match. Text that is not in
				// MATH_OPERATIONS gives -1, and PerformMathOperation then passes the input
				// through.
				mathOperationIndex = ((IList<string>)MATH_OPERATIONS).IndexOf(mathOperation);
			}
		}
		/// <summary>
		/// The constant value to be used as one component of the math expression.
		/// </summary>
		[Obfuscation(Exclude = true)]
		public double Parameter
		{
			get { return parameter; }
			set { parameter = value; }
		}

        [Obfuscation(Exclude = true)]
        public bool UseConstantParameter
        {
            get
            {
                return useConstantParameter;
            }
            set
            {
                useConstantParameter = value;
                OnPropertyChanged("UseConstantParameter");
                OnPropertyChanged("DoNotUseConstantParameter");
            }
        }

        [Obfuscation(Exclude = true)]
        public bool DoNotUseConstantParameter
        {
            get
            {
                return !useConstantParameter;
            }
        }
		#endregion
	}
}
