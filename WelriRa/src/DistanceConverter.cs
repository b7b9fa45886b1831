/*
 * Converts one input column of distance values into another distance unit, one row at a time, as a
 * calculator plugged into the Calculator framework. Each unit choice is kept twice: as a unit name
 * that gets saved to XML and shown in the property editor, and as an index into DISTANCE_UNITS
 * that ConvertValue switches on. Every path that sets a unit name (DeSerialize, the
 * InputUnit/OutputUnit setters, CloneFrom) also sets its index, so the two stay in step. Values
 * are computed on demand from the data profile, so Initialize keeps no per-row state.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using WelriRa.Property;

namespace WelriRa
{
    class DistanceConverter : Calculator
    {
        
		/// <summary>
		/// Declares one input column and one output column. Each entry in the *ColumnNameProperties
		/// arrays is the name of a property further down that reads or writes slot 0 of the
		/// matching column-name array.
		/// </summary>
		public DistanceConverter()
        {
            inputColumnDescriptions = new string[] { "Input Distance" };
            inputColumnNameProperties = new string[] { "InputDistanceColumnName" };

            outputColumnDescriptions = new string[] { "Output Distance" };
            outputColumnNameProperties = new string[] { "OutputDistanceColumnName" };

            InitializeColumnArrays();
        }

        #region Public Properties

        [System.Reflection.Obfuscation(Exclude = true)]     //Make sure this property name is not obfuscated because it is accessed via reflection
        public override string PropertiesHelpTopic
        {
            get { return Properties.Resources.DistanceConverter_PropertiesHelpTopic; }
        }
        [System.Reflection.Obfuscation(Exclude = true)]     //Make sure this property name is not obfuscated because it is accessed via reflection
        public override string FriendlyName
        {
            get { return Properties.Resources.DistanceConverter_FriendlyName; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The cast throws InvalidCastException if orig is some other Calculator type. Both the
        /// names and the indices are copied, so no lookup in DISTANCE_UNITS is needed.
        /// </summary>
        public override void CloneFrom(Calculator orig)
        {
            base.CloneFrom(orig);

            DistanceConverter origAsMyType = (DistanceConverter)orig;

            inputUnit = origAsMyType.inputUnit;
            inputUnitIndex = origAsMyType.inputUnitIndex;
            outputUnit = origAsMyType.outputUnit;
            outputUnitIndex = origAsMyType.outputUnitIndex;

        }

        public override void DeSerialize(XPathNavigator calculatorNode)
        {
            base.DeSerialize(calculatorNode);

            // Unit names are stored as the display strings from DISTANCE_UNITS (for example
            // "Miles"), not as enum names.
            inputUnit = XMLTools.GetRequiredStringAttribute(calculatorNode, INPUT_UNIT_ATTRIBUTE_NAME);
            outputUnit = XMLTools.GetRequiredStringAttribute(calculatorNode, OUTPUT_UNIT_ATTRIBUTE_NAME);

            // Array.IndexOf matches exactly and is case-sensitive. A name not in DISTANCE_UNITS
            // gives -1, and ConvertValue then returns its input unchanged.
            inputUnitIndex = System.Array.IndexOf(DISTANCE_UNITS, inputUnit);
            outputUnitIndex = System.Array.IndexOf(DISTANCE_UNITS, outputUnit);
        }

        public override void Serialize(XmlDocument xmlDoc, XmlNode calculatorNode)
        {
            base.Serialize(xmlDoc, calculatorNode);

            XMLTools.AddAttribute(xmlDoc, calculatorNode, INPUT_UNIT_ATTRIBUTE_NAME, inputUnit);
            XMLTools.AddAttribute(xmlDoc, calculatorNode, OUTPUT_UNIT_ATTRIBUTE_NAME, outputUnit);
        }

        public override void Initialize(DataProfile logger)
        {
            base.Initialize(logger);
        }

        public override Calculator CreateInstance()
        {
            return new DistanceConverter();
        }

        /// <summary>
        /// calculatorColumnIndex is ignored because there is only one output column. The input is
        /// read from the profile's current row.
        /// </summary>
        public override double GetCurrentValue(DataProfile logger, int calculatorColumnIndex)
        {
            double inputValue = logger.GetDataValueAtRowIndex(logger.CurrentRow, inputColumnIndices[0]);

            return ConvertValue(inputValue);
        }

        public override double GetValueAtRowIndex(DataProfile logger, int rowIndex, int calculatorColumnIndex)
        {
            double inputValue = logger.GetDataValueAtRowIndex(rowIndex, inputColumnIndices[0]);

            return ConvertValue(inputValue);
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Both properties offer DISTANCE_UNITS as their choices. Their names match the
        /// InputUnit/OutputUnit properties, whose setters refresh the indices.
        /// </summary>
        protected override void GetPropertyGroups(List<PropertyGroup> propertyGroups)
        {
            base.GetPropertyGroups(propertyGroups);

            PropertyGroup conversionGroup = new PropertyGroup("Conversion Settings");
            propertyGroups.Add(conversionGroup);
            conversionGroup.Properties.Add(new StringsProperty("InputUnit", "Input Unit", DISTANCE_UNITS, false));
            conversionGroup.Properties.Add(new StringsProperty("OutputUnit", "Output Unit", DISTANCE_UNITS, false));
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Switches first on the source unit, then on the target unit, and multiplies by a fixed
        /// factor. Example: Mile to Kilometer turns 2 into 2 × 1.609344 = 3.218688. Foot to Meter
        /// turns 100 into 100 × 0.3048 = 30.48. Converting a unit to itself, or using an index of
        /// -1, falls through to a default branch that returns the value as is.
        /// </summary>
        private double ConvertValue(double inputValue)
        {
            switch (inputUnitIndex)
            {
                case ((int)DistanceUnit.Mile):
                    switch (outputUnitIndex)
                    {
                        case ((int)DistanceUnit.Kilometer):
                            return inputValue * 1.609344;
                        case ((int)DistanceUnit.Foot):
                            return inputValue * 5280;
                        case ((int)DistanceUnit.Meter):
                            return inputValue * 1609.344;
                        default:
                            return inputValue;
                    }
                case ((int)DistanceUnit.Kilometer):
                    switch (outputUnitIndex)
                    {
                        case ((int)DistanceUnit.Mile):
                            return inputValue * 0.621371192;
                        case ((int)DistanceUnit.Foot):
                            return inputValue * 3280.8399;
                        case ((int)DistanceUnit.Meter):
                            return inputValue * 1000;
                        default:
                            return inputValue;
                    }
                case ((int)DistanceUnit.Foot):
                    switch (outputUnitIndex)
                    {
                        case ((int)DistanceUnit.Mile):
                            // This factor is 1/5280, so 5280 feet gives about 1 mile.
                            return inputValue * 0.000189393939;
                        case ((int)DistanceUnit.Kilometer):
                            return inputValue * 0.0003048;
                        case ((int)DistanceUnit.Meter):
                            return inputValue * 0.3048;
                        default:
                            return inputValue;
                    }
                case ((int)DistanceUnit.Meter):
                    switch (outputUnitIndex)
                    {
                        case ((int)DistanceUnit.Mile):
                            return inputValue * 0.000621371192;
                        case ((int)DistanceUnit.Kilometer):
                            return inputValue * 0.001;
                        case ((int)DistanceUnit.Foot):
                            return inputValue * 3.2808399;
                        default:
                            return inputValue;
                    }
                default:
                    return inputValue;
            }
        }

        #endregion

        #region Overrides ProfileSectionBase

        [System.Reflection.Obfuscation(Exclude = true)]     //Make sure this property name is not obfuscated because it is accessed via reflection
        public override string XmlNodeName
        {
            get { return Properties.Resources.DistanceConverter_XmlNodeName; }
        }

        [System.Reflection.Obfuscation(Exclude = true)]     //Make sure this property name is not obfuscated because it is accessed via reflection
        public override string Description
        {
            get { return Properties.Resources.DistanceConverter_Description; }
        }
        #endregion

        #region Private Members

        /// <summary>
        /// The order must match the DistanceUnit values, because an index found in this array is
        /// compared against those enum values cast to int.
        /// </summary>
        private static string[] DISTANCE_UNITS = { "Miles", "Kilometers", "Feet", "Meters" };
        [System.Reflection.Obfuscation(Exclude = true)]     //Exclude from renaming because view project in design window uses the enumeration names
        public enum DistanceUnit { Mile = 0, Kilometer, Foot, Meter };
        private const string INPUT_UNIT_ATTRIBUTE_NAME = "inputUnit";
        private const string OUTPUT_UNIT_ATTRIBUTE_NAME = "outputUnit";
        private String inputUnit = DISTANCE_UNITS[(int)DistanceUnit.Mile];
        /// <summary>
        /// Left at the default 0, which is Mile and agrees with the default inputUnit above.
        /// </summary>
        private int inputUnitIndex;
        private String outputUnit = DISTANCE_UNITS[(int)DistanceUnit.Kilometer];
        /// <summary>
        /// Set to match outputUnit, so a new instance converts miles to kilometers.
        /// </summary>
        private int outputUnitIndex = (int)DistanceUnit.Kilometer;

        #endregion

        #region Public Properties that work with the Objects tree in the Edit User Module form

        [System.Reflection.Obfuscation(Exclude = true)]     //Make sure this property name is not obfuscated because it is accessed via reflection
        public string InputDistanceColumnName
        {
            get
            {
                // Slot 0 is the only input column, the one read by GetCurrentValue and
                // GetValueAtRowIndex.
                return inputColumnNames[0];
            }
            set
            {
                inputColumnNames[0] = value;
            }
        }

        [System.Reflection.Obfuscation(Exclude = true)]     //Make sure this property name is not obfuscated because it is accessed via reflection
        public string OutputDistanceColumnName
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
        [System.Reflection.Obfuscation(Exclude = true)]     //Make sure this property name is not obfuscated because it is accessed via reflection
        public string InputUnit
        {
            get { return inputUnit; }
            set
            {
                inputUnit = value;
                // Looks the index up again on every set. An unlisted name gives -1, which passes
                // values through unconverted.
                inputUnitIndex = System.Array.IndexOf(DISTANCE_UNITS, inputUnit);
            }
        }
        [System.Reflection.Obfuscation(Exclude = true)]     //Make sure this property name is not obfuscated because it is accessed via reflection
        public string OutputUnit
        {
            get { return outputUnit; }
            set
            {
                outputUnit = value;
                // Same lookup as InputUnit, so the output index always follows the stored name.
                outputUnitIndex = System.Array.IndexOf(DISTANCE_UNITS, outputUnit);
            }
        }

        #endregion


    }
}
