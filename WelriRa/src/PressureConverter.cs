/*
 * Converts one input column of a data profile between psi, kPa and bar, and can subtract one
 * atmosphere so the result is relative to atmospheric pressure. Each unit is held twice: as a
 * string, which the unit properties and the XML carry, and as an index into the parallel unit and
 * atmosphere arrays, which ConvertValue and the offset use. Each place that sets a unit string
 * also sets its index: the field initializers, the setters, DeSerialize and CloneFrom. Every row
 * read goes through ConvertValue and then the optional offset.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using WelriRa.Property;

namespace WelriRa
{
    class PressureConverter : Calculator
    {
        #region Model

        /// <summary>
        /// The member order must match PRESSURE_UNITS and ATMOSPHERIC_PRESSURES. Members are cast
        /// to int and used as indices into both arrays, so (int)kPa is 1 and picks "kPa" and
        /// 101.32501.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        public enum PressureUnit { psi, kPa, bar }
        #endregion

        #region Constants

        const string INPUT_UNIT_ATTRIBUTE_NAME = "inputUnit";
        const string OUTPUT_UNIT_ATTRIBUTE_NAME = "outputUnit";
        const string MAKE_RELATIVE_TO_ATMOSPHERE_ATTRIBUTE_NAME = "makeRelativeToAtmosphere";

        /// <summary>
        /// These are parallel arrays indexed by PressureUnit. Entry i of ATMOSPHERIC_PRESSURES is
        /// one atmosphere in unit PRESSURE_UNITS[i], so the offset always matches whichever unit is
        /// indexed.
        /// </summary>
        static string[] PRESSURE_UNITS = { "psi", "kPa", "bar" };
        static double[] ATMOSPHERIC_PRESSURES = { 14.695950254, 101.32501, 1.0132501 };
        #endregion

        #region Properties

        [System.Reflection.Obfuscation(Exclude = true)]
        public override string PropertiesHelpTopic
        {
            get { return Properties.Resources.PressureConverter_PropertiesHelpTopic; }
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        public override string FriendlyName
        {
            get { return Properties.Resources.PressureConverter_FriendlyName; }
        }
        #endregion

        #region Fields

        string inputUnit = PRESSURE_UNITS[(int)PressureConverter.PressureUnit.psi];
        string outputUnit = PRESSURE_UNITS[(int)PressureConverter.PressureUnit.kPa];
        /// <summary>
        /// This is left at the int default 0, which is (int)PressureUnit.psi, so it matches the
        /// "psi" default above. outputUnitIndex is set explicitly so that it matches "kPa".
        /// </summary>
        int inputUnitIndex;
        int outputUnitIndex = (int)PressureUnit.kPa;
        bool makeRelativeToAtmosphere;
        #endregion

        #region C-tor
        public PressureConverter()
        {
            // There is one input column and one output column. The name-property entries refer to
            // the InputPressureColumnName and OutputPressureColumnName properties below, which
            // read and write slot 0 of the column name arrays.
            inputColumnDescriptions = new string[1] { "Input Pressure" };
            inputColumnNameProperties = new string[1] { "InputPressureColumnName" };
            outputColumnDescriptions = new string[1] { "Output Pressure" };
            outputColumnNameProperties = new string[1] { "OutputPressureColumnName" };
            InitializeColumnArrays();
        }
        #endregion

        public override void CloneFrom(Calculator orig)
        {
            base.CloneFrom(orig);
            // The cast throws InvalidCastException if orig is another calculator type. The indices
            // are copied along with the strings rather than recomputed from them.
            var o = (PressureConverter)orig;

            this.inputUnit = o.inputUnit;
            this.inputUnitIndex = o.inputUnitIndex;
            this.outputUnit = o.outputUnit;
            this.outputUnitIndex = o.outputUnitIndex;
            this.makeRelativeToAtmosphere = o.makeRelativeToAtmosphere;
        }

        public override void DeSerialize(XPathNavigator calculatorNode)
        {
            base.DeSerialize(calculatorNode);
            inputUnit = XMLTools.GetRequiredStringAttribute(calculatorNode, INPUT_UNIT_ATTRIBUTE_NAME);
            outputUnit = XMLTools.GetRequiredStringAttribute(calculatorNode, OUTPUT_UNIT_ATTRIBUTE_NAME);
            makeRelativeToAtmosphere = XMLTools.GetBoolAttribute(calculatorNode, MAKE_RELATIVE_TO_ATMOSPHERE_ATTRIBUTE_NAME, false).Value;
            // The indices are rebuilt from the strings just read, so these lines must come after
            // those reads. IndexOf compares strings case-sensitively, so a value such as "KPA"
            // gives -1. ConvertValue then passes values through unchanged, and with the atmosphere
            // option on, indexing ATMOSPHERIC_PRESSURES with -1 throws IndexOutOfRangeException.
            inputUnitIndex = System.Array.IndexOf(PressureConverter.PRESSURE_UNITS, inputUnit);
            outputUnitIndex = System.Array.IndexOf(PressureConverter.PRESSURE_UNITS, outputUnit);
        }

        public override void Serialize(XmlDocument xmlDoc, XmlNode calculatorNode)
        {
            base.Serialize(xmlDoc, calculatorNode);
            // Only the unit names and the flag are written; DeSerialize recomputes the indices
            // from the names.
            XMLTools.AddAttribute(xmlDoc, calculatorNode, INPUT_UNIT_ATTRIBUTE_NAME, inputUnit);
            XMLTools.AddAttribute(xmlDoc, calculatorNode, OUTPUT_UNIT_ATTRIBUTE_NAME, outputUnit);
            XMLTools.AddAttribute(
                xmlDoc,
                calculatorNode,
                MAKE_RELATIVE_TO_ATMOSPHERE_ATTRIBUTE_NAME,
                makeRelativeToAtmosphere);
        }

        public override void Initialize(DataProfile logger)
        {
            base.Initialize(logger);
        }

        public override Calculator CreateInstance()
        {
            return new PressureConverter();
        }

        public override double GetCurrentValue(DataProfile logger, int calculatorColumnIndex)
        {
            // The value is read from the single input column at the current row, converted, and
            // then optionally shifted. For example, 30 psi to kPa gives 30 * 6.89475 = 206.8425,
            // and with the offset 206.8425 - 101.32501 = 105.51749.
            double inputPressure = logger.GetDataValueAtRowIndex(
                                                    logger.CurrentRow,
                                                    inputColumnIndices[0]);
            var output = ConvertValue(inputPressure);

            if (makeRelativeToAtmosphere)
            {
                // The offset is looked up by the output index because it is subtracted after
                // conversion, when the value is already in the output unit.
                output -= PressureConverter.ATMOSPHERIC_PRESSURES[this.outputUnitIndex];
            }
            return output;
        }

        public override double GetValueAtRowIndex(DataProfile logger, int rowIndex, int calculatorColumnIndex)
        {
            // This follows the same path as GetCurrentValue but for an explicit row instead of
            // logger.CurrentRow, so the two bodies must change together.
            double inputPressure = logger.GetDataValueAtRowIndex(
                                                        rowIndex,
                                                        inputColumnIndices[0]);
            var output = ConvertValue(inputPressure);

            if (makeRelativeToAtmosphere)
            {
                output -= PressureConverter.ATMOSPHERIC_PRESSURES[this.outputUnitIndex];
            }
            return output;
        }

        protected override void GetPropertyGroups(List<PropertyGroup> propertyGroups)
        {
            base.GetPropertyGroups(propertyGroups);
            // The property names given here match the public InputUnit, OutputUnit and
            // MakeRelativeToAtmosphere properties below, and the unit choices offered are the
            // PRESSURE_UNITS strings.
            PropertyGroup conversionGroup = new PropertyGroup("Conversion Settings");
            propertyGroups.Add(conversionGroup);
            conversionGroup.Properties.Add(new StringsProperty("InputUnit", "Input Unit", PressureConverter.PRESSURE_UNITS, false));
            conversionGroup.Properties.Add(new StringsProperty("OutputUnit", "Output Unit", PressureConverter.PRESSURE_UNITS, false));
            conversionGroup.Properties.Add(new BoolProperty("MakeRelativeToAtmosphere", "Make relative to atmospheric pressure."));
        }

        /// <summary>
        /// The outer switch picks the input unit and the inner switch the output unit; each pair
        /// applies a single multiplication, and equal units return the value as is. For example, 2
        /// bar to psi is 2 * 14.50377 = 29.00754. An index outside 0..2, such as -1 from an unknown
        /// name, breaks out of both switches and the value is returned unchanged.
        /// </summary>
        private double ConvertValue(double inputValue)
        {
            // conversions are
            //  PSI     ->  kPa     * 6.89475
            //  PSI     ->  bar     * 0.06894
            //  bar     ->  PSI     * 14.50377
            //  bar     ->  kPa     * 100
            //  kPa     ->  bar     / 100
            //  kPa     ->  PSI     * 0.14503

            switch (this.inputUnitIndex)
            {
                case (int)PressureConverter.PressureUnit.kPa:
                    switch (this.outputUnitIndex)
                    {
                        case (int)PressureConverter.PressureUnit.kPa:
                            return inputValue;
                        case (int)PressureConverter.PressureUnit.psi:
                            return inputValue * 0.14503;
                        case (int)PressureConverter.PressureUnit.bar:
                            return inputValue * 0.01;
                    }
                    break;
                case (int)PressureConverter.PressureUnit.psi:
                    switch (this.outputUnitIndex)
                    {
                        case (int)PressureConverter.PressureUnit.kPa:
                            return inputValue * 6.89475;
                        case (int)PressureConverter.PressureUnit.psi:
                            return inputValue;
                        case (int)PressureConverter.PressureUnit.bar:
                            return inputValue * 0.06894;
                    }
                    break;
                case (int)PressureConverter.PressureUnit.bar:
                    switch (this.outputUnitIndex)
                    {
                        case (int)PressureConverter.PressureUnit.kPa:
                            return inputValue * 100;
                        case (int)PressureConverter.PressureUnit.psi:
                            return inputValue * 14.50377;
                        case (int)PressureConverter.PressureUnit.bar:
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
            get { return Properties.Resources.PressureConverter_XmlNodeName; }
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        public override string Description
        {
            get { return Properties.Resources.PressureConverter_Description; }
        }
        [System.Reflection.Obfuscation(Exclude = true)]
        public string InputPressureColumnName
        {
            get { return inputColumnNames[0]; }
            set { inputColumnNames[0] = value; }
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        public string OutputPressureColumnName
        {
            get { return outputColumnNames[0]; }
            set { outputColumnNames[0] = value; }
        }
        [System.Reflection.Obfuscation(Exclude = true)]
        public bool MakeRelativeToAtmosphere
        {
            get { return makeRelativeToAtmosphere; }
            set { makeRelativeToAtmosphere = value; }
        }
        [System.Reflection.Obfuscation(Exclude = true)]
        public string InputUnit
        {
            get { return inputUnit; }
            set
            {
                // Setting the name recomputes the index, so the next ConvertValue call uses the
                // new unit. A name missing from PRESSURE_UNITS leaves the index at -1.
                inputUnit = value;
                inputUnitIndex = System.Array.IndexOf(PRESSURE_UNITS, inputUnit);
            }
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        public string OutputUnit
        {
            get { return outputUnit; }
            set
            {
                // outputUnitIndex also selects the atmosphere entry, so an unknown name here makes
                // that lookup throw when MakeRelativeToAtmosphere is on.
                outputUnit = value;
                outputUnitIndex = System.Array.IndexOf(PRESSURE_UNITS, outputUnit);
            }
        }
        #endregion
    }
}
