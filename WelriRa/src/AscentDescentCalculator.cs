/*
 * Turns one altitude input column into four output columns: running total ascent, running total
 * descent, and the lowest and highest altitude over the whole profile. Initialize walks every row
 * once and stores the running sums in two arrays indexed by row, along with the overall minimum
 * and maximum. The two getters then only look values up. Initialize must run before either getter,
 * and the getters' column index follows the order of the output arrays set in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Xml;
using System.Xml.XPath;
using WelriRa.Property;
using WelriRa.Properties;

namespace WelriRa
{
    /// <summary>
    /// Summary description for AscentDescentCalculator.
    /// </summary>
    internal class AscentDescentCalculator : Calculator
    {
        /// <summary>
        /// Running totals per row: ascentValues[i] sums every rise between consecutive rows up to
        /// row i, and descentValues[i] sums every drop as a positive number. Both start at 0 in row
        /// 0, and both are null when the profile has no rows.
        /// </summary>
        private double[] ascentValues;
        private double[] descentValues;
        /// <summary>
        /// These extremes cover all rows, not only the rows up to the current one, so the min and
        /// max columns hold the same value on every row.
        /// </summary>
        private double minAltitude;
        private double maxAltitude;

        public AscentDescentCalculator()
        {
            // The four output entries are matched by position: index 0 to 3 match the
            // outputColumnNames slots used by the name properties below and the cases in the
            // getters' switch.
            inputColumnDescriptions = new String[] { "Input Altitude" };
            inputColumnNameProperties = new String[] { "InputAltitudeColumnName" };
            outputColumnDescriptions = new String[] { "Total Ascent", "Total Descent", "Altitude Min", "Altitude Max" };
            outputColumnNameProperties = new String[] { "TotalAscentColumnName", "TotalDescentColumnName", "AltitudeMinColumnName", "AltitudeMaxColumnName" };
            InitializeColumnArrays();
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        public override string PropertiesHelpTopic
        {
            get { return Resources.AscentDescentCalculator_PropertiesHelpTopic; }
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        public override string FriendlyName
        { 
            get { return Resources.AscentDescentCalculator_FriendlyName; } 
        }

        public override void CloneFrom(Calculator orig)
        {
            base.CloneFrom(orig);
            AscentDescentCalculator origGM = (AscentDescentCalculator)orig;
        }

        /// <summary>
        /// Only base state is read and written, here and in Serialize; the ascent and descent
        /// arrays are never stored and are rebuilt by Initialize.
        /// </summary>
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

            // An empty profile leaves the arrays null, and the getters take that as the signal to
            // return 0 for every column.
            if (logger.RowCount <= 0)
            {
                ascentValues = null;
                descentValues = null;
                return;
            }

            ascentValues = new double[logger.RowCount];
            descentValues = new double[logger.RowCount];

            // Row 0 seeds the previous value and both extremes; its ascent and descent stay at the
            // array default of 0.
            double lastValue = logger.GetDataValueAtRowIndex(0, inputColumnIndices[0]);
            maxAltitude = minAltitude = lastValue;

            for (int i = 1; i < logger.RowCount; i++)
            {
                double value = logger.GetDataValueAtRowIndex(i, inputColumnIndices[0]);
                double diff = value - lastValue;
                // A flat step (diff 0) goes down this branch and adds nothing. Example: altitudes
                // 100, 110, 105, 120 give ascent 0, 10, 10, 25 and descent 0, 0, 5, 5, with min
                // 100 and max 120.
                if (diff >= 0)
                {
                    ascentValues[i] = ascentValues[i - 1] + diff;
                    descentValues[i] = descentValues[i - 1];
                }
                else
                {
                    // diff is negative here, so subtracting it adds the size of the drop.
                    descentValues[i] = descentValues[i - 1] - diff;
                    ascentValues[i] = ascentValues[i - 1];
                }

                if(value > maxAltitude)
                {
                    maxAltitude = value;
                }

                if(value < minAltitude)
                {
                    minAltitude = value;
                }

                lastValue = value;                
            }
        }

        public override Calculator CreateInstance()
        {
            return new AscentDescentCalculator();
        }

        public override double GetCurrentValue(DataProfile logger, int calculatorColumnIndex)
        {
            if (ascentValues == null)
            {
                return 0;
            }

            // Index 0 and 1 read the row the logger is positioned on; index 2 gives the minimum,
            // and 3 or any other index falls through to the maximum.
            switch(calculatorColumnIndex)
            {
                case 0: return ascentValues[logger.CurrentRow];
                case 1: return descentValues[logger.CurrentRow];
                case 2: return minAltitude;
                default: return maxAltitude;
            }
        }

        /// <summary>
        /// Same lookup as GetCurrentValue but for an explicit row, which must lie within the row
        /// count seen by the last Initialize.
        /// </summary>
        public override double GetValueAtRowIndex(DataProfile logger, int rowIndex, int calculatorColumnIndex)
        {
            if (ascentValues == null)
            {
                return 0;
            }

            switch (calculatorColumnIndex)
            {
                case 0: return ascentValues[rowIndex];
                case 1: return descentValues[rowIndex];
                case 2: return minAltitude;
                default: return maxAltitude;
            }
        }

        protected override void GetPropertyGroups(List<PropertyGroup> propertyGroups)
        {
            base.GetPropertyGroups(propertyGroups);
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        public override String XmlNodeName
        {
            get { return Resources.AscentDescentCalculator_XmlNodeName; }
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        public override String Description
        {
            get { return Resources.AscentDescentCalculator_Description; }
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        public String InputAltitudeColumnName
        {
            // Each name property reads and writes one slot of the base column-name arrays, so
            // setting it renames the column at that position.
            get { return inputColumnNames[0]; }
            set { inputColumnNames[0] = value; }
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        public String TotalAscentColumnName
        {
            get { return outputColumnNames[0]; }
            set { outputColumnNames[0] = value; }
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        public String TotalDescentColumnName
        {
            get { return outputColumnNames[1]; }
            set { outputColumnNames[1] = value; }
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        public String AltitudeMinColumnName
        {
            get { return outputColumnNames[2]; }
            set { outputColumnNames[2] = value; }
        }
        
        [System.Reflection.Obfuscation(Exclude = true)]
        public String AltitudeMaxColumnName
        {
            get { return outputColumnNames[3]; }
            set { outputColumnNames[3] = value; }
        }
    }
}
