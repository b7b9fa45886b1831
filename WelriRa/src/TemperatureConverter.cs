/*
 * Converts one input column of a data profile between Fahrenheit, Celsius and Kelvin by reading a
 * row, passing the value through ConvertValue and returning the result. Each unit is kept as a
 * name, which the unit properties and the XML carry, and as an index into TEMPERATURE_UNITS, which
 * ConvertValue switches on. Each place that sets a name also sets its index: the field
 * initializers, the setters, DeSerialize and CloneFrom.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using WelriRa.Property;

namespace WelriRa
{
    class TemperatureConverter : Calculator
    {
        #region Model

        /// <summary>
        /// The member order must match TEMPERATURE_UNITS, because members are cast to int and
        /// compared with indices that Array.IndexOf finds in that array.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        public enum TemperatureUnit { Fahrenheit, Celsius, Kelvin }
        #endregion

        #region Constants
        const string INPUT_UNIT_ATTRIBUTE_NAME = "inputUnit";
        const string OUTPUT_UNIT_ATTRIBUTE_NAME = "outputUnit";

        static string[] TEMPERATURE_UNITS = { "Fahrenheit", "Celsius", "Kelvin" };
        #endregion

        #region Properties

        [System.Reflection.Obfuscation(Exclude = true)]
        public override string PropertiesHelpTopic
        {
            get { return Properties.Resources.TemperatureConverter_PropertiesHelpTopic; }
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        public override string FriendlyName
        {
            get { return Properties.Resources.TemperatureConverter_FriendlyName; }
        }
        #endregion

        #region Fields

        /// <summary>
        /// The defaults are Fahrenheit in and Celsius out. inputUnitIndex keeps the int default 0,
        /// which equals (int)TemperatureUnit.Fahrenheit, and outputUnitIndex is set to 1 to match
        /// "Celsius".
        /// </summary>
        string inputUnit = TEMPERATURE_UNITS[(int)TemperatureUnit.Fahrenheit];
        string outputUnit = TEMPERATURE_UNITS[(int)TemperatureUnit.Celsius];
        int inputUnitIndex;
        int outputUnitIndex = (int)TemperatureUnit.Celsius;
        #endregion

        #region C-tor
        public TemperatureConverter()
        {
            // There is one input column and one output column. The name-property entries refer to
            // the InputTemperatureColumnName and OutputTemperatureColumnName properties below,
            // which read and write slot 0 of the column name arrays.
            inputColumnDescriptions = new string[1] { "Input Temperature" };
            inputColumnNameProperties = new string[1] { "InputTemperatureColumnName" };
            outputColumnDescriptions = new string[1] { "Output Temperature" };
            outputColumnNameProperties = new string[1] { "OutputTemperatureColumnName" };
            InitializeColumnArrays();
        }
        #endregion

        public override void CloneFrom(Calculator orig)
        {
            base.CloneFrom(orig);
            // The cast throws InvalidCastException if orig is another calculator type. The indices
            // are copied directly rather than recomputed from the names.
            var o = (TemperatureConverter)orig;

            this.inputUnit = o.inputUnit;
            this.inputUnitIndex = o.inputUnitIndex;
            this.outputUnit = o.outputUnit;
            this.outputUnitIndex = o.outputUnitIndex;
        }

        public override void DeSerialize(XPathNavigator calculatorNode)
        {
            base.DeSerialize(calculatorNode);
            inputUnit = XMLTools.GetRequiredStringAttribute(calculatorNode, INPUT_UNIT_ATTRIBUTE_NAME);
            outputUnit = XMLTools.GetRequiredStringAttribute(calculatorNode, OUTPUT_UNIT_ATTRIBUTE_NAME);
            // The indices are rebuilt after the names are read, so this order matters. IndexOf is
            // case-sensitive, so "celsius" gives -1, and ConvertValue then returns readings
            // unchanged.
            inputUnitIndex = System.Array.IndexOf(TemperatureConverter.TEMPERATURE_UNITS, inputUnit);
            outputUnitIndex = System.Array.IndexOf(TemperatureConverter.TEMPERATURE_UNITS, outputUnit);
        }

        public override void Serialize(XmlDocument xmlDoc, XmlNode calculatorNode)
        {
            base.Serialize(xmlDoc, calculatorNode);
            // Only the names are stored; the indices are always rebuilt from them on load.
            XMLTools.AddAttribute(xmlDoc, calculatorNode, INPUT_UNIT_ATTRIBUTE_NAME, inputUnit);
            XMLTools.AddAttribute(xmlDoc, calculatorNode, OUTPUT_UNIT_ATTRIBUTE_NAME, outputUnit);
        }

        public override void Initialize(DataProfile logger)
        {
            base.Initialize(logger);
        }

        public override Calculator CreateInstance()
        {
            // The new instance starts with the default units, Fahrenheit to Celsius.
            return new TemperatureConverter();
        }

        public override double GetCurrentValue(DataProfile logger, int calculatorColumnIndex)
        {
            // The value is read from the single input column at the current row. For example, 212
            // read as Fahrenheit with Celsius out gives (212 - 32) * 0.5555555555555556, which is
            // about 100.
            double inputTemperature = logger.GetDataValueAtRowIndex(
                                                    logger.CurrentRow,
                                                    inputColumnIndices[0]);
            return ConvertValue(inputTemperature);
        }

        public override double GetValueAtRowIndex(DataProfile logger, int rowIndex, int calculatorColumnIndex)
        {
            // This matches GetCurrentValue except that the caller chooses the row.
            double inputTemperature = logger.GetDataValueAtRowIndex(
                                                        rowIndex,
                                                        inputColumnIndices[0]);
            return ConvertValue(inputTemperature);
        }

        protected override void GetPropertyGroups(List<PropertyGroup> propertyGroups)
        {
            base.GetPropertyGroups(propertyGroups);
            PropertyGroup conversionGroup = new PropertyGroup("Conversion Settings");
            propertyGroups.Add(conversionGroup);
            // The names here match the public InputUnit and OutputUnit properties below, and the
            // offered choices are the TEMPERATURE_UNITS strings.
            conversionGroup.Properties.Add(new StringsProperty("InputUnit", "Input Unit", TemperatureConverter.TEMPERATURE_UNITS, false));
            conversionGroup.Properties.Add(new StringsProperty("OutputUnit", "Output Unit", TemperatureConverter.TEMPERATURE_UNITS, false));
        }

        /// <summary>
        /// The outer switch picks the input unit and the inner switch the output unit. Each formula
        /// applies its offset and scale in a fixed order: Fahrenheit subtracts 32 before scaling,
        /// while Kelvin to Fahrenheit scales first and then subtracts 459.67, so 300 K gives 540 -
        /// 459.67 = 80.33. An index outside 0..2 leaves the switches and the value is returned
        /// unchanged.
        /// </summary>
        private double ConvertValue(double inputValue)
        {
            // conversions are
            //  F.   ->  C       (F - 32) * 0.5555555555555556
            //  F.   ->  K       (F - 32) * 0.5555555555555556 + 273.15
            //  C.   ->  F       C * 1.8 + 32
            //  C.   ->  K       C + 273.15
            //  K.   ->  F       K * 1.8 - 459.67
            //  K.   ->  C       K - 273.15

            switch (this.inputUnitIndex)
            {
                case (int)TemperatureConverter.TemperatureUnit.Fahrenheit:
                    switch (this.outputUnitIndex)
                    {
                        case (int)TemperatureConverter.TemperatureUnit.Fahrenheit:
                            return inputValue;
                        case (int)TemperatureConverter.TemperatureUnit.Celsius:
                            return (inputValue - 32) * 0.5555555555555556;
                        case (int)TemperatureConverter.TemperatureUnit.Kelvin:
                            // This chains Fahrenheit to Celsius and then Celsius to Kelvin in one
                            // expression, so 32 F gives 0 * 0.5555555555555556 + 273.15 = 273.15.
                            return (inputValue - 32) * 0.5555555555555556 + 273.15;
                    }
                    break;
                case (int)TemperatureConverter.TemperatureUnit.Celsius:
                    switch (this.outputUnitIndex)
                    {
                        case (int)TemperatureConverter.TemperatureUnit.Fahrenheit:
                            return inputValue * 1.8 + 32;
                        case (int)TemperatureConverter.TemperatureUnit.Celsius:
                            return inputValue;
                        case (int)TemperatureConverter.TemperatureUnit.Kelvin:
                            return inputValue + 273.15;
                    }
                    break;
                case (int)TemperatureConverter.TemperatureUnit.Kelvin:
                    switch (this.outputUnitIndex)
                    {
                        case (int)TemperatureConverter.TemperatureUnit.Fahrenheit:
                            return inputValue * 1.8 - 459.67;
                        case (int)TemperatureConverter.TemperatureUnit.Celsius:
                            return inputValue - 273.15;
                        case (int)TemperatureConverter.TemperatureUnit.Kelvin:
                            return inputValue;
                    }
                    break;
            }
            return inputValue;
        }

        #region Properties
        [System.Reflection.Obfuscation(Exclude = true)]
        public override string XmlNodeName
        {
            get { return Properties.Resources.TemperatureConverter_XmlNodeName; }
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        public override string Description
        {
            get { return Properties.Resources.TemperatureConverter_Description; }
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        public string InputTemperatureColumnName
        {
            get { return inputColumnNames[0]; }
            set { inputColumnNames[0] = value; }
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        public string OutputTemperatureColumnName
        {
            get { return outputColumnNames[0]; }
            set { outputColumnNames[0] = value; }
        }
        [System.Reflection.Obfuscation(Exclude = true)]
        public string InputUnit
        {
            get { return inputUnit; }
            set
            {
                // Setting the name recomputes the index at once; a name missing from
                // TEMPERATURE_UNITS gives -1, which turns conversion into a pass-through.
                inputUnit = value;
                inputUnitIndex = System.Array.IndexOf(TEMPERATURE_UNITS, inputUnit);
            }
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        public string OutputUnit
        {
            get { return outputUnit; }
            set
            {
                // This keeps outputUnitIndex in step with the name in the same way as the
                // InputUnit setter.
                outputUnit = value;
                outputUnitIndex = System.Array.IndexOf(TEMPERATURE_UNITS, outputUnit);
            }
        }
        #endregion
    }
}
