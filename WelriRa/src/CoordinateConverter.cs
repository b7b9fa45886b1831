/*
 * Converts one input column of coordinates between decimal degrees and a degrees.minutes form, as
 * a calculator that reads each row's input value and returns the converted value. The unit names
 * in COORD_UNITS are held both as strings and as indices into that array, and the index order
 * matches the CoordUnit enum, which ConvertValue switches on. The unit setters, DeSerialize and
 * CloneFrom each keep a unit string and its index in step, while Serialize writes back only the
 * strings.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using System.Xml.XPath;
using WelriRa.Property;

namespace WelriRa
{
	/// <summary>
	/// Calculator that converts coordinates between decimal degrees and degrees.minutes
	/// </summary>
	class CoordinateConverter : Calculator
	{
		#region Constructor

		public CoordinateConverter()
		{
			// The description and property-name arrays are assigned before InitializeColumnArrays
			// runs, so that call sees one input and one output column.
			this.inputColumnDescriptions = new string[] { "Input Coordinate" };
			this.inputColumnNameProperties = new string[] {"InputCoordinateColumnName"};

			this.outputColumnDescriptions = new string[] { "Output Coordinate" };
			this.outputColumnNameProperties = new string[] {"OutputCoordinateColumnName"};

			this.InitializeColumnArrays();
		}
		#endregion

		#region Public Properties
		[Obfuscation(Exclude = true)]
		public override string PropertiesHelpTopic { get { return Properties.Resources.CoordinateConverter_PropertiesHelpTopic; } }
		[Obfuscation(Exclude = true)]
		public override string FriendlyName { get { return Properties.Resources.CoordinateConverter_FriendlyName; } }

		[Obfuscation(Exclude = true)]
		public enum CoordUnit
		{
			DecimalDegrees,
			DegreesMinutes
		}
		/// <summary>
		/// Position in this array must match the CoordUnit values: index 0 is decimal degrees and
		/// index 1 is degrees.minutes.
		/// </summary>
		static string[] COORD_UNITS = { "Decimal Degrees", "Degrees.Minutes" };

		#endregion

		#region XML Serialization
		private const string INPUT_UNIT_ATTRIBUTE_NAME = "inputUnit";
		private const string OUTPUT_UNIT_ATTRIBUTE_NAME = "outputUnit";
		public override void CloneFrom(Calculator orig)
		{
			base.CloneFrom(orig);

			// The cast throws InvalidCastException if orig is any other calculator type.
			CoordinateConverter c = (CoordinateConverter)orig;
			this.inputUnit = c.inputUnit;
			this.inputUnitIndex = c.inputUnitIndex;

			this.outputUnit = c.outputUnit;
			this.outputUnitIndex = c.outputUnitIndex;
		}

		public override void DeSerialize(XPathNavigator calculatorNode)
		{
			base.DeSerialize(calculatorNode);

			this.inputUnit = XMLTools.GetRequiredStringAttribute(calculatorNode, INPUT_UNIT_ATTRIBUTE_NAME);
			this.outputUnit = XMLTools.GetRequiredStringAttribute(calculatorNode, OUTPUT_UNIT_ATTRIBUTE_NAME);

			// A stored unit name that is not in COORD_UNITS gives index -1, and ConvertValue then
			// returns values unchanged.
			this.inputUnitIndex = Array.IndexOf(COORD_UNITS, inputUnit);
			this.outputUnitIndex = Array.IndexOf(COORD_UNITS, outputUnit);
		}

		public override void Serialize(XmlDocument xmlDoc, XmlNode calculatorNode)
		{
			base.Serialize(xmlDoc, calculatorNode);

			XMLTools.AddAttribute(xmlDoc, calculatorNode, INPUT_UNIT_ATTRIBUTE_NAME, this.inputUnit);
			XMLTools.AddAttribute(xmlDoc, calculatorNode, OUTPUT_UNIT_ATTRIBUTE_NAME, this.outputUnit);
		}

		[Obfuscation(Exclude = true)]
		public override string XmlNodeName { get { return Properties.Resources.CoordinateConverter_XmlNodeName; } }
		[Obfuscation(Exclude = true)]
		public override string Description { get { return Properties.Resources.CoordinateConverter_Description; } }
		
		#endregion
		#region Properties
		[Obfuscation(Exclude = true)]
		public string InputCoordinateColumnName
		{
			get { return this.inputColumnNames[0]; }
			set { this.inputColumnNames[0] = value; }
		}

		[Obfuscation(Exclude = true)]
		public string OutputCoordinateColumnName
		{
			get { return this.outputColumnNames[0]; }
			set { this.outputColumnNames[0] = value; }
		}

		/// <summary>
		/// By default, input is read as degrees.minutes and output is decimal degrees.
		/// </summary>
		string inputUnit = COORD_UNITS[1];
		int inputUnitIndex = 1;
		[Obfuscation(Exclude = true)]
		public string InputUnit
		{
			get { return inputUnit; }
			set
			{
				inputUnit = value;
				inputUnitIndex = Array.IndexOf(COORD_UNITS, inputUnit);
			}
		}

		string outputUnit = COORD_UNITS[0];
		/// <summary>
		/// The default int 0 matches the default outputUnit, COORD_UNITS[0].
		/// </summary>
		int outputUnitIndex;
		[Obfuscation(Exclude = true)]
		public string OutputUnit
		{
			get { return outputUnit; }
			set
			{
				outputUnit = value;
				outputUnitIndex = Array.IndexOf(COORD_UNITS, outputUnit);
			}
		}

		#endregion

		#region Public Methods
		public override void Initialize(DataProfile logger)
		{
			base.Initialize(logger);

		}

		public override Calculator CreateInstance()
		{
			return new CoordinateConverter();
		}

		/// <summary>
		/// calculatorColumnIndex is not used, because this calculator has only one output column.
		/// </summary>
		public override double GetCurrentValue(DataProfile logger, int calculatorColumnIndex)
		{
			double inputValue = logger.GetDataValueAtRowIndex(logger.CurrentRow, this.inputColumnIndices[0]);
			return ConvertValue(inputValue);
		}

		public override double GetValueAtRowIndex(DataProfile logger, int rowIndex, int calculatorColumnIndex)
		{
			double inputValue = logger.GetDataValueAtRowIndex(rowIndex, this.inputColumnIndices[0]);
			return ConvertValue(inputValue);
		}
		#endregion


		#region Private Methods
		protected override void GetPropertyGroups(List<PropertyGroup> propertyGroups)
		{
			base.GetPropertyGroups(propertyGroups);			
		}

		/// <summary>
		/// The integer part is kept as degrees, and only the fraction is scaled. Math.Truncate
		/// rounds toward zero, so the sign carries through, for example -45.5 becomes -45.3. Any
		/// unit pair that is equal or unknown falls through to the unconverted return.
		/// </summary>
		private double ConvertValue(double inputValue)
		{
			switch (inputUnitIndex)
			{
				case (int)CoordUnit.DecimalDegrees:
					switch (outputUnitIndex)
					{
						case (int)CoordUnit.DegreesMinutes:
							// For example, 45.5 splits into 45 and 0.5, and 0.5 * 0.6 = 0.3, so
							// the result is 45.30, meaning 45 degrees 30 minutes.
							double degrees = Math.Truncate(inputValue);
							double minutes = (inputValue - degrees) * 0.6;
							return degrees + minutes;
					}
					break;
				case (int)CoordUnit.DegreesMinutes:
					switch (outputUnitIndex)
					{
						case (int)CoordUnit.DecimalDegrees:
							// This reverses the step above: 45.30 splits into 45 and 0.30, and
							// 0.30 / 0.6 = 0.5, so the result is 45.5.
							double degrees = Math.Truncate(inputValue);
							double minutesInDegrees = (inputValue - degrees) / 0.6;
							return degrees + minutesInDegrees;
					}
					break;
			}

			return inputValue;	// default is no conversion
		}

		#endregion
	}
}
