/*
 * Converts one input speed column from one unit to another, computed row by row with nothing
 * cached. Each unit is kept twice: as a display string from SPEED_UNITS and as that string's
 * position in the array. The string is what gets edited, saved and cloned, while the index drives
 * ConvertValue. The InputUnit and OutputUnit setters and DeSerialize recompute the index from the
 * string, so the two stay in step whichever way a unit is set.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using System.Reflection;
using System.Xml.Schema;
using WelriRa.Property;
using WelriRa;

namespace WelriRa
{
    class SpeedConverter : Calculator
    {
        private const string INPUT_UNIT_ATTRIBUTE_NAME = "inputUnit";
        private const string OUTPUT_UNIT_ATTRIBUTE_NAME = "outputUnit";

        [Obfuscation(Exclude = true)]
        public enum SpeedUnit { MPH, KPH, Knots, mPS, FPM };
        /// <summary>
        /// Positions 0 to 4 in this array are the cases ConvertValue handles; these strings, such
        /// as m/s, are what XML stores, not the enum member names.
        /// </summary>
        private static string[] SPEED_UNITS = new string[5]
        {
            "MPH",
            "KPH",
            "Knots",
            "m/s",
            "FPM",
        };

        /// <summary>
        /// The default indices 0 and 1 match the default strings MPH and KPH, so a new converter
        /// turns MPH into KPH before any setting is applied.
        /// </summary>
        int inputUnitIndex;
        string inputUnit = SPEED_UNITS[0];
        string outputUnit = SPEED_UNITS[1];
        int outputUnitIndex = 1;

        public SpeedConverter()
        {
            inputColumnDescriptions = new string[1]
            {
                "Input Speed",
            };

            inputColumnNameProperties = new string[1]
            {
                "InputSpeedColumnName",
            };

            outputColumnDescriptions = new string[1]
            {
                "Output Speed",
            };

            outputColumnNameProperties = new string[1]
            {
                "OutputSpeedColumnName",
            };

            InitializeColumnArrays();
        }

        [Obfuscation(Exclude = true)]
        public override String PropertiesHelpTopic
        {
            get { return Properties.Resources.SpeedConverter_PropertiesHelpTopic; }
        }

        [Obfuscation(Exclude = true)]
        public override String FriendlyName
        {
            get { return Properties.Resources.SpeedConverter_FriendlyName; }
        }

        [Obfuscation(Exclude = true)]
        public override string XmlNodeName
        {
            get { return Properties.Resources.SpeedConverter_XmlNodeName; }
        }

        [Obfuscation(Exclude = true)]
        public override String Description
        {
            get { return Properties.Resources.SpeedConverter_Description; }
        }

        public override void CloneFrom(Calculator orig)
        {
            base.CloneFrom(orig);
            SpeedConverter z = (SpeedConverter)orig;
            inputUnit = z.inputUnit;
            // Both string and index are copied, so the clone converts correctly without going
            // through the setters.
            inputUnitIndex = z.inputUnitIndex;
            outputUnit = z.outputUnit;
            outputUnitIndex = z.outputUnitIndex;
        }

        public override void DeSerialize(XPathNavigator calculatorNode)
        {
            base.DeSerialize(calculatorNode);

            // Attribute strings are kept verbatim. One not found in SPEED_UNITS, where matching is
            // exact and case-sensitive, gives index -1, which ConvertValue treats as no
            // conversion.
            inputUnit = XMLTools.GetRequiredStringAttribute(calculatorNode, INPUT_UNIT_ATTRIBUTE_NAME);
            outputUnit = XMLTools.GetRequiredStringAttribute(calculatorNode, OUTPUT_UNIT_ATTRIBUTE_NAME);

            inputUnitIndex = Array.IndexOf(SPEED_UNITS, inputUnit);
            outputUnitIndex = Array.IndexOf(SPEED_UNITS, outputUnit);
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
            return new SpeedConverter();
        }

        public override double GetCurrentValue(DataProfile logger, int calculatorColumnIndex)
        {
            // Reads the input column afresh on every call with no cache, so Initialize needs
            // nothing beyond the base setup.
            double inputValue = logger.GetDataValueAtRowIndex(logger.CurrentRow, inputColumnIndices[0]);
            return ConvertValue(inputValue);
        }

        public override double GetValueAtRowIndex(DataProfile logger, int rowIndex, int calculatorColumnIndex)
        {
            double inputValue = logger.GetDataValueAtRowIndex(rowIndex, inputColumnIndices[0]);
            return ConvertValue(inputValue);
        }

        protected override void GetPropertyGroups(List<PropertyGroup> propertyGroups)
        {
            base.GetPropertyGroups(propertyGroups);

            PropertyGroup conversionSettings = new PropertyGroup("Conversion Settings");
            propertyGroups.Add(conversionSettings);

            // The editors are built over the SPEED_UNITS strings and the property names InputUnit
            // and OutputUnit below.
            conversionSettings.Properties.Add(new StringsProperty("InputUnit", "Input Unit", SPEED_UNITS, false));
            conversionSettings.Properties.Add(new StringsProperty("OutputUnit", "Output Unit", SPEED_UNITS, false));
        }

        /// <summary>
        /// The outer switch selects the input index and the inner one the output index; e.g. input
        /// 0 (MPH) to output 1 (KPH) turns 60 into 60 * 1.609344 = 96.56. Each inner switch omits
        /// its own unit, so equal units break out to the final return, as does index -1.
        /// </summary>
        private double ConvertValue(double inputValue)
        {
            switch (inputUnitIndex)
            {
                // convert from mph
                case 0:
                    switch (outputUnitIndex)
                    {
                        case 1:
                            return inputValue * 1.609344; // kph
                        case 2:
                            return inputValue * 0.868976242; // knots
                        case 3:
                            return inputValue * 0.44704; // m/s
                        case 4:
                            return inputValue * 88; // FPM
                    }
                    break;

                // convert from kph
                case 1:
                    switch (outputUnitIndex)
                    {
                        case 0:
                            return inputValue * 0.621371192; // mph
                        case 2:
                            return inputValue * 0.539956803; // knots
                        case 3:
                            return inputValue * 0.277777778; // m/s
                        case 4:
                            return inputValue * 54.6806649; // FPM
                    }
                    break;

                // convert from knots
                case 2:
                    switch (outputUnitIndex)
                    {
                        case 0:
                            return inputValue * 1.15077945; // mph
                        case 1:
                            return inputValue * 1.852; // kph
                        case 3:
                            return inputValue * 0.514444444; // m/s
                        case 4:
                            return inputValue * 101.268591; // FPM
                    }
                    break;

                // convert from m/s
                case 3:
                    switch (outputUnitIndex)
                    {
                        case 0:
                            return inputValue * 2.23693629; // mph
                        case 1:
                            return inputValue * 3.6; // kph
                        case 2:
                            return inputValue * 1.94384449; // knots
                        case 4:
                            return inputValue * 196.850394; // FPM
                    }
                    break;

                // convert from FPM
                case 4:
                    switch (outputUnitIndex)
                    {
                        case 0:
                            return inputValue * 0.0113636364; // mph
                        case 1:
                            return inputValue * 0.018288; // kph
                        case 2:
                            return inputValue * 0.00987473002; // knots
                        case 3:
                            return inputValue * 0.00508; // m/s
                    }
                    break;
            }

            // Reached for same-unit pairs and unknown indices, returning the speed unchanged.
            return inputValue;
        }

        [Obfuscation(Exclude = true)]
        public string InputSpeedColumnName
        {
            get { return inputColumnNames[0]; }
            set { inputColumnNames[0] = value; }
        }

        [Obfuscation(Exclude = true)]
        public string OutputSpeedColumnName
        {
            get { return outputColumnNames[0]; }
            set { outputColumnNames[0] = value; }
        }

        [Obfuscation(Exclude = true)]
        public string InputUnit
        {
            get { return inputUnit; }
            // Recomputes the index along with the string, so ConvertValue sees the new unit at
            // once.
            set
            {
                inputUnit = value;
                inputUnitIndex = Array.IndexOf(SPEED_UNITS, inputUnit);
            }
        }

        [Obfuscation(Exclude = true)]
        public string OutputUnit
        {
            get { return outputUnit; }
            set
            {
                outputUnit = value;
                outputUnitIndex = Array.IndexOf(SPEED_UNITS, outputUnit);
            }
        }
    }
}
