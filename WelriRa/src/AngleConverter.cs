using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using WelriRa.Property;
using System.Xml;
using System.Xml.XPath;

namespace WelriRa
{
	/// <summary>
	/// Calculator for converting an angle from one unit to another.
	/// </summary>
	class AngleConverter : Calculator
	{
		/// <summary>
		/// Represents mathematical definitions of angles.
		/// </summary>
		[Obfuscation(Exclude = true)]
		public enum AngleUnit
		{
			/// <summary>
			/// Each value must equal its position in ANGLE_UNITS. ConvertValue compares these
			/// values with indices found by looking up unit names.
			/// </summary>
			Degrees = 0,
			Radians = 1,
			Percentage = 2
		}

		/// <summary>
		/// All angle units.
		/// </summary>
		static string[] ANGLE_UNITS = {"Degrees","Radians","Grade Percentage"};

		/// <summary>
		/// XML attribute name for the input angular unit.
		/// </summary>
		const string INPUT_UNIT_ATTRIBUTE_NAME = "inputUnit";

		/// <summary>
		/// XML attribute name for the output angular unit.
		/// </summary>
		const string OUTPUT_UNIT_ATTRIBUTE_NAME = "outputUnit";        

		/// <summary>
		/// Index of the output unit in the angle units.
		/// </summary>
		int outputUnitIndex;

		/// <summary>
		/// Name of the input unit.
		/// </summary>
		string inputUnit = ANGLE_UNITS[1];

		/// <summary>
		/// Index of the input unit in the angle units.
		/// </summary>
		int inputUnitIndex = 1;

		/// <summary>
		/// Name of the output unit.
		/// </summary>
		string outputUnit = ANGLE_UNITS[0];

		/// <summary>
		/// Public default constructor, does very little at the moment.
		/// </summary>
		public AngleConverter()
		{
			// Each description pairs by position with a property name. InitializeColumnArrays
			// sizes the name arrays from these descriptions, so it must run last. With the field
			// defaults, a new converter turns radians into degrees.
			this.inputColumnDescriptions = new string[] {"Input Angle"};
			this.inputColumnNameProperties = new string[]{"InputAngleColumnName"};
			this.outputColumnDescriptions = new string[]{"Output Angle"};
			this.outputColumnNameProperties = new string[]{"OutputAngleColumnName"};
			InitializeColumnArrays();
		}

		/// <summary>
		/// Gets the help topic to open for the property window.
		/// </summary>
		//------------------------------------------------------------------------
		[Obfuscation(Exclude = true)]
		public override string PropertiesHelpTopic
		//------------------------------------------------------------------------
		{ 
			get { return Properties.Resources.AngleConverter_PropertiesHelpTopic; }  
		}


		/// <summary>
		/// Gets the FriendlyName property.
		/// </summary>
		/// <value>
		/// The FriendlyName property represents the FriendlyName value of the object.
		/// </value>
		//------------------------------------------------------------------------
		[Obfuscation(Exclude = true)]
		public override string FriendlyName
		//------------------------------------------------------------------------
		{
			get {return Properties.Resources.AngleConverter_FriendlyName;}
		}

		/// <summary>
		/// Assigns the properties of one calculator to another.  
		/// </summary>
		/// <param name="orig">The object to be copied.</param>
		//------------------------------------------------------------------------
		public override void CloneFrom(Calculator orig)
		//------------------------------------------------------------------------
		{
			base.CloneFrom(orig);
			// The cast throws InvalidCastException if orig is another calculator type. Names and
			// indices are copied together, so they stay in step without a lookup.
			AngleConverter calculator = (AngleConverter)orig;
			this.inputUnit = calculator.inputUnit;
			this.inputUnitIndex = calculator.inputUnitIndex;
			this.outputUnit = calculator.outputUnit;
			this.outputUnitIndex = calculator.outputUnitIndex;
		}

		/// <summary>
		/// Initializes the object from the specified XML object
		/// </summary>
		/// <remarks>
		/// This method is used to initialize the object from a XML file.
		/// </remarks>
		/// <param name="calculatorNode">AngleConverter node in the XML document.</param>
		//------------------------------------------------------------------------
		public override void DeSerialize(XPathNavigator calculatorNode)
		//------------------------------------------------------------------------
		{
			base.DeSerialize (calculatorNode);
			// Both unit attributes are required. Only names are stored, so the indices are looked
			// up again. A name not in ANGLE_UNITS gives -1, and ConvertValue then returns the
			// input unchanged.
			this.inputUnit = XMLTools.GetRequiredStringAttribute(calculatorNode, INPUT_UNIT_ATTRIBUTE_NAME);
			this.outputUnit = XMLTools.GetRequiredStringAttribute(calculatorNode, OUTPUT_UNIT_ATTRIBUTE_NAME);
			this.inputUnitIndex = System.Array.IndexOf(ANGLE_UNITS, inputUnit);
			this.outputUnitIndex = System.Array.IndexOf(ANGLE_UNITS, outputUnit);
		}

		/// <summary>
		/// Serializes the object into an xml node.
		/// </summary>
		/// <param name="xmlDoc">XmlDocument object to create xml nodes.</param>
		/// <returns>An xml element that represents the object.</returns>
		//------------------------------------------------------------------------
		public override void Serialize(XmlDocument xmlDoc, XmlNode calculatorNode)
		//------------------------------------------------------------------------
		{
			base.Serialize (xmlDoc, calculatorNode);
			// Unit names are written, not indices. Renaming an entry in ANGLE_UNITS stops older
			// files from matching it.
			XMLTools.AddAttribute(xmlDoc, calculatorNode, INPUT_UNIT_ATTRIBUTE_NAME, inputUnit);
			XMLTools.AddAttribute(xmlDoc, calculatorNode, OUTPUT_UNIT_ATTRIBUTE_NAME, outputUnit);
		}

		/// <summary>
		/// Initilizes the calculator when the data file is loaded.
		/// </summary>
		/// <param name="logger">DataProfile object loaded from csv file.</param>
		//------------------------------------------------------------------------
		public override void Initialize(DataProfile logger)
		//------------------------------------------------------------------------
		{
			// No cache is built, so every read converts the raw value on demand.
			base.Initialize (logger);
		}

		/// <summary>
		/// Creates a new nstance of the object.
		/// </summary>
		/// <returns>
		/// Returns a new <see cref="AngleConverter"/> object that is a copy of this instance.
		/// </returns>
		//------------------------------------------------------------------------
		public override Calculator CreateInstance()
		//------------------------------------------------------------------------
		{
			return new AngleConverter();
		}

		/// <summary>
		/// This routine gets the angle at the current replay position.
		/// </summary>
		/// <remarks>This routine should not be called during logging.</remarks>
		/// <param name="profile">The profile.</param>
		/// <param name="calculatorColumnIndex">The column index.</param>
		/// <returns>The angle at the current replay position.</returns>
		//------------------------------------------------------------------------
		public override double GetCurrentValue(DataProfile logger, int calculatorColumnIndex)
		//------------------------------------------------------------------------
		{
			// inputColumnIndices is resolved in Initialize, which must run before any read.
			double inputValue = logger.GetDataValueAtRowIndex(logger.CurrentRow, inputColumnIndices[0]);
			return ConvertValue(inputValue);
		}

		/// <summary>
		/// This routine gets the angle at the specified index.
		/// </summary>
		/// <param name="profile">The profile.</param>
		/// <param name="calculatorColumnIndex">The column index.</param>
		/// <param name="rowIndex">The row index.</param>
		/// <returns>The converted angle at the specified index.</returns>
		//------------------------------------------------------------------------
		public override double GetValueAtRowIndex(DataProfile logger, int rowIndex, int calculatorColumnIndex)
		//------------------------------------------------------------------------
		{
			double inputValue = logger.GetDataValueAtRowIndex(rowIndex, inputColumnIndices[0]);
			return ConvertValue(inputValue);
		}

		/// <summary>
		/// Gets the property groups.  Derived classes must call this base class method.
		/// </summary>
		/// <remarks>
		/// The derived implementation should create a uniquely named property group and add it to "groups".
		/// </remarks>
		/// <param name="groups">The groups.</param>
		//-------------------------------------------------------------------------------------------
		protected override void GetPropertyGroups(List<PropertyGroup> propertyGroups)
		//-------------------------------------------------------------------------------------------
		{
			base.GetPropertyGroups (propertyGroups);

			// Conversion Settings
			//----------------------------------------------------------------------
			PropertyGroup group = new PropertyGroup("Conversion Settings");
			propertyGroups.Add(group);
			// The choices are the ANGLE_UNITS names. The InputUnit and OutputUnit setters map them
			// back to indices.
			group.Properties.Add(new StringsProperty("InputUnit", "Input Unit", ANGLE_UNITS, false));
			group.Properties.Add(new StringsProperty("OutputUnit", "Output Unit", ANGLE_UNITS, false));
		}

		/// <summary>
		/// Given the input and output units, computes the output value relating to the current input value. 
		/// </summary>
		/// <param name="inputValue">Input value from currently selected angle unit for input column 0.</param>
		/// <returns>The value in terms of currently selected output unit for angle.</returns>
		//------------------------------------------------------------------------
		private double ConvertValue(double inputValue)
		//------------------------------------------------------------------------
		{
			// If input and output units are the same, or either index is -1 from an unknown name,
			// control falls through and the input is returned unchanged.
			switch(inputUnitIndex)
			{
				case (int)AngleUnit.Degrees:
					switch(outputUnitIndex)
					{
						case (int)AngleUnit.Radians:
							// Example: 180 degrees gives pi, about 3.1416.
							return inputValue * Math.PI / 180.0;
						case (int)AngleUnit.Percentage:
							// Grade is tan(angle) * 100. For example, 45 degrees gives 100 and 30
							// degrees gives about 57.7. The value grows without bound near 90
							// degrees.
							return Math.Tan(inputValue * Math.PI / 180.0) * 100.0;
					}
					break;

				case (int)AngleUnit.Radians:
					switch(outputUnitIndex)
					{
						case (int)AngleUnit.Degrees:
							return inputValue * 180.0 / Math.PI;
						case (int)AngleUnit.Percentage:
							// This is the same grade formula with the angle already in radians, so
							// pi/4 gives 100.
							return Math.Tan(inputValue)*100.0;
					}
					break;
						
				case (int)AngleUnit.Percentage:
					switch(outputUnitIndex)
					{
                        case (int)AngleUnit.Degrees:
							// Atan keeps the result between -90 and 90 degrees. For example, 100
							// percent gives 45 and -100 percent gives -45.
							double angle = (Math.Atan(inputValue / 100.0) * 180.0 / Math.PI);
							if (angle > 180)
								angle -= 360;
							return angle;
						case (int)AngleUnit.Radians:
							// The result lies between -pi/2 and pi/2, and 100 percent gives pi/4.
							double angle2 = Math.Atan(inputValue / 100.0);
							if (angle2 > Math.PI)
								angle2 -= 2 * Math.PI;

							return angle2;
					}
					break;
			}

			return inputValue;
        }

		#region Tag Related Methods
		/// <summary>
		/// Gets the node name that should be used for storing this type of calculator in XML.
		/// </summary>
		[Obfuscation(Exclude = true)]
		public override string XmlNodeName
		{
			get {return Properties.Resources.AngleConverter_XmlNodeName;}
		}

		/// <summary>
		/// Gets the Description property.
		/// </summary>
		/// <value>
		/// The Description property represents the description value of the object.
		/// </value>
		[Obfuscation(Exclude = true)]
		public override string Description
		{
			get {return Properties.Resources.AngleConverter_Description;}
		}
		#endregion Tag Related Methods

		#region Property Methods
		/// <summary>
		/// Gets or sets the name of the angle column.
		/// </summary>
		//-----------------------------------------------------------------------------------
		[Obfuscation(Exclude = true)]
		public string InputAngleColumnName
		//-----------------------------------------------------------------------------------
		{
			// Only the name is stored here. Initialize resolves the column index from it.
			get {return inputColumnNames[0];}
			set {inputColumnNames[0] = value;}
		}

		/// <summary>
		/// Gets or sets name of the converted angle column.
		/// </summary>
		//-----------------------------------------------------------------------------------
		[Obfuscation(Exclude = true)]
		public string OutputAngleColumnName
		//-----------------------------------------------------------------------------------
		{
			get {return outputColumnNames[0];}
			set {outputColumnNames[0] = value;}
		}

		/// <summary>
		/// Gets or sets the input unit on treatment of the input value.
		/// </summary>
		//---------------------------------------------------------------------------------------------------
		[Obfuscation(Exclude = true)]
		public string InputUnit		
		//---------------------------------------------------------------------------------------------------
		{
			get { return inputUnit;}
			set 
			{
				this.inputUnit = value;
				// The index is kept in step with the name. An unknown name gives -1, which leaves
				// values unconverted.
				this.inputUnitIndex = System.Array.IndexOf(ANGLE_UNITS,inputUnit);
	
			}
		}

		/// <summary>
		/// Gets or sets the output unit on treatment of the input value.
		/// </summary>
		//-----------------------------------------------------------------------------------
		[Obfuscation(Exclude = true)]
		public string OutputUnit
		//-----------------------------------------------------------------------------------
		{
			get { return outputUnit;}
			set 
			{
				this.outputUnit = value;
				// An unknown name gives -1, the same as for the input unit.
				this.outputUnitIndex = System.Array.IndexOf(ANGLE_UNITS,outputUnit);
			}
		}
		#endregion Property methods
	}
}
