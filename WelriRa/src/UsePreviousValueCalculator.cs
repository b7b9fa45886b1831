/*
 * Fills gaps in one input column: for a requested row it returns the nearest finite value at or
 * before that row, scanning back toward row 0. It has no settings of its own, so cloning, XML
 * handling and property groups all defer to Calculator, and both value methods go through
 * GetGoodValue.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using WelriRa.Property;

namespace WelriRa
{
    class UsePreviousValueCalculator : Calculator
    {
        #region Properties

        [System.Reflection.Obfuscation(Exclude = true)]
        public override string PropertiesHelpTopic
        {
            get { return Properties.Resources.UsePreviousValueCalculator_PropertiesHelpTopic; }
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        public override string FriendlyName
        {
            get { return Properties.Resources.UsePreviousValueCalculator_FriendlyName; }
        }
        #endregion

        #region C-tor
        public UsePreviousValueCalculator()
        {
            // There is one input column and one output column, named through the
            // InputValueColumnName and OutputValueColumnName properties below.
            inputColumnDescriptions = new string[1] { "Input Value" };
            inputColumnNameProperties = new string[1] { "InputValueColumnName" };
            outputColumnDescriptions = new string[1] { "Output Value" };
            outputColumnNameProperties = new string[1] { "OutputValueColumnName" };
            InitializeColumnArrays();
        }
        #endregion

        public override void CloneFrom(Calculator orig)
        {
            base.CloneFrom(orig);
        }

        public override void DeSerialize(XPathNavigator calculatorNode)
        {
            base.DeSerialize(calculatorNode);
        }

        public override void Serialize(XmlDocument xmlDoc, XmlNode calculatorNode)
        {
            base.Serialize(xmlDoc, calculatorNode);
        }

        public override void Initialize(DataProfile logger)
        {
            base.Initialize(logger);
        }

        public override Calculator CreateInstance()
        {
            return new UsePreviousValueCalculator();
        }

        public override double GetCurrentValue(DataProfile logger, int calculatorColumnIndex)
        {
            // The current row is the starting point of the backward scan; GetValueAtRowIndex
            // starts from the caller's row instead.
            return GetGoodValue(logger, logger.CurrentRow, this.inputColumnIndices[0]);
        }

        public override double GetValueAtRowIndex(DataProfile logger, int rowIndex, int calculatorColumnIndex)
        {
            return GetGoodValue(logger, rowIndex, this.inputColumnIndices[0]);
        }

        protected override void GetPropertyGroups(List<PropertyGroup> propertyGroups)
        {
            base.GetPropertyGroups(propertyGroups);
        }

        #region Properties
        [System.Reflection.Obfuscation(Exclude = true)]
        public override string XmlNodeName
        {
            get { return Properties.Resources.UsePreviousValueCalculator_XmlNodeName; }
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        public override string Description
        {
            get { return Properties.Resources.UsePreviousValueCalculator_Description; }
        }
        [System.Reflection.Obfuscation(Exclude = true)]
        public string InputValueColumnName
        {
            get { return inputColumnNames[0]; }
            set { inputColumnNames[0] = value; }
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        public string OutputValueColumnName
        {
            get { return outputColumnNames[0]; }
            set { outputColumnNames[0] = value; }
        }
        #endregion

        /// <summary>
        /// The scan walks from rowIndex down to 0 and returns the first raw value that is neither
        /// NaN nor positive or negative infinity. For example, if rows 0 to 3 hold 5, NaN, +∞ and
        /// NaN, a request for row 3 checks rows 3, 2 and 1 and returns 5 from row 0. If no value in
        /// range is finite, or rowIndex is negative so the loop never runs, the result is 0. The
        /// cost grows with the length of the gap being skipped.
        /// </summary>
        private double GetGoodValue(DataProfile logger, int rowIndex, int columnIndex)
        {
            for (int row = rowIndex; row >= 0; row--)
            {
                double val = logger.GetRawDataValueAtRowIndex(row, columnIndex);

                //Look for decent data
                if (!(double.IsNaN(val) || double.IsInfinity(val)))
                {
                    return val;
                }
            }
            return 0;
        }
    }
}
