using System;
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
	/// Performs linear interpolation between rows containing non-blank values.
	/// </summary>
	class LinearInterpolator : Calculator
	{
        private const string FILTER_VALUES_ATTRIBUTE_NAME = "filterValues";
        private const string STD_DEV_CEILING_ATTRIBUTE_NAME = "standardDevCeiling";
        private const double DEFAULT_STD_DEV_CEILING = 5.0;

		/// <summary>
		/// Interpolated output, one entry per logger row; null when the column has fewer than two
		/// usable values.
		/// </summary>
		private double[] values;

        /// <summary>
        /// Filtered copy of the input column, used only while Initialize runs; released in its
        /// finally block.
        /// </summary>
        private double[] tempValues;
        /// <summary>
        /// Value returned for every row when the column holds exactly one usable value, and 0.0
        /// when it holds none.
        /// </summary>
        private double onlyValue;
        private bool filterValues;
        private double standardDevCeiling = DEFAULT_STD_DEV_CEILING;

        public LinearInterpolator()
        {
            inputColumnDescriptions = new string[1] { "Input Value" };
            inputColumnNameProperties = new string[1] { "InputValueColumnName" };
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
            get { return Properties.Resources.LinearInterpolator_PropertiesHelpTopic; }
        }

        /// <summary>
        /// A friendly name for this component.
        /// </summary>
        [Obfuscation(Exclude = true)]
        public override string FriendlyName
        {
            get { return Properties.Resources.LinearInterpolator_FriendlyName; }
        }

        /// <summary>
        /// Copies the settings from orig into this DataComponent.
        /// </summary>
        /// <param name="orig"></param>
        public override void CloneFrom(
            Calculator orig)
        {
            base.CloneFrom(orig);

            LinearInterpolator other = (LinearInterpolator)orig;
            filterValues = other.filterValues;
            standardDevCeiling = other.standardDevCeiling;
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

            filterValues = XMLTools.GetBoolAttribute(
                    calculatorNode,
                    FILTER_VALUES_ATTRIBUTE_NAME,
                    false).Value;

            standardDevCeiling = XMLTools.GetDoubleAttribute(
                    calculatorNode,
                    STD_DEV_CEILING_ATTRIBUTE_NAME,
                    DEFAULT_STD_DEV_CEILING).Value;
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

            XMLTools.AddAttribute(xmlDoc, calculatorNode, FILTER_VALUES_ATTRIBUTE_NAME, filterValues);
            XMLTools.AddAttribute(xmlDoc, calculatorNode, STD_DEV_CEILING_ATTRIBUTE_NAME, standardDevCeiling);
        }

        /// <summary>
        /// Initializes the data component in preparation for calls to GetCurrentValue, etc.
        /// </summary>
        /// <param name="logger">The attached logger.</param>
        public override void Initialize(
            DataProfile logger)
        {
            try
            {
                base.Initialize(logger);

                // Filtering has to run before the row scans because GetValueAtRow reads tempValues
                // whenever filterValues is set.
                if (filterValues)
                    FilterDataValues(logger, inputColumnIndices[0]);

                // Results from an earlier Initialize are cleared so that a column that is now
                // empty or single-valued does not keep stale output.
                values = null;
                onlyValue = 0.0;

                // An empty column leaves values null and onlyValue at 0.0, so every row reads as
                // zero.
                int firstNonEmptyRow = FindNonEmptyRow(logger, 0);
                if (firstNonEmptyRow < 0)
                    return;

                int nextNonEmptyRow = FindNonEmptyRow(logger, firstNonEmptyRow + 1);
                if (nextNonEmptyRow < 0)
                {
					// Only one non-blank value
					onlyValue = GetValueAtRow(logger, firstNonEmptyRow, inputColumnIndices[0]);
                    return;
                }

                // The array only gets allocated once two usable rows are found. Readers therefore
                // check values for null instead of relying on RowCount.
                values = new double[logger.RowCount];

				// Fill in the values before the first non-blank value ...
				double firstNonEmptyValue = GetValueAtRow(logger, firstNonEmptyRow, inputColumnIndices[0]);
                // Leading blank rows are held flat at the first usable value, since there is no
                // earlier point to interpolate from.
                for (int i = 0; i <= firstNonEmptyRow; i++)
                    values[i] = firstNonEmptyValue;

                int endRow;
                int startRow;

                // Linearly interpolate between each non-empty rows ...
                startRow = firstNonEmptyRow;
                do
                {
                    endRow = nextNonEmptyRow;

                    // When two usable rows are adjacent there is nothing between them to fill.
                    if (endRow > startRow + 1)
                        Interpolate(logger, startRow, endRow);

                    startRow = endRow;
					// The end row of each span is written here. Interpolate only fills rows
					// strictly between its two endpoints.
					values[startRow] = GetValueAtRow(logger, startRow, inputColumnIndices[0]);
                    
                    nextNonEmptyRow = FindNonEmptyRow(logger, startRow + 1);
                } while (nextNonEmptyRow >= 0);

                // Fill in the rows after the last non-blank value
				double lastNonEmptyValue = GetValueAtRow(logger, startRow, inputColumnIndices[0]);
                // Trailing blank rows are held flat at the last usable value.
                for (int i = startRow + 1; i < logger.RowCount; i++)
                    values[i] = lastNonEmptyValue;
            }
            finally
            {
                // The filtered copy is dropped even if Initialize throws, so it never outlives one
                // initialization.
                tempValues = null;
            }
        }

        // Creates a new instance of this type initialized with default values
        // (same as calling the default constructor)
        public override Calculator CreateInstance()
        {
            return new LinearInterpolator();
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
            // A null array covers both the one-value and no-value cases, and both return
            // onlyValue.
            if (values == null)
                return onlyValue;
            else
                return values[logger.CurrentRow];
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
            if (values == null)
                return onlyValue;
            else
                return values[rowIndex];
        }

        protected override void GetPropertyGroups(List<PropertyGroup> propertyGroups)
        {
            base.GetPropertyGroups(propertyGroups);

            PropertyGroup group = new PropertyGroup("Filter Settings");
            propertyGroups.Add(group);

            group.Properties.Add(new BoolProperty(
                "FilterValues",
                "Filter Values"));

            // The ceiling setting is tied to FilterValues, with a lower bound of 0.000001 and a
            // step of 1.0.
            group.Properties.Add(new DoubleProperty(
                "StandardDevCeiling",
                "Standard Deviation Ceiling",
                0.000001f,
                float.MaxValue,
                1.0,
                this,
                "FilterValues"));
        }

        /// <summary>
        /// Returns the input value at the specified row, taken from the filtered
        /// values when filtering is enabled.
        /// </summary>
        private double GetValueAtRow(
            DataProfile logger,
            int rowIndex,
            int columnIndex)
        {
            // tempValues is only populated during Initialize, so this path is valid only while
            // filtering runs there.
            if (filterValues)
                return tempValues[rowIndex];
            else
                return logger.GetRawDataValueAtRowIndex(rowIndex, columnIndex);
        }

        /// <summary>
        /// Copies the values of the specified column and blanks out those that lie
        /// further from the mean than the standard deviation ceiling allows.
        /// </summary>
        private void FilterDataValues(
            DataProfile logger,
            int columnIndex)
        {
            // NaN marks a blank row. Blanks are copied through unchanged and left out of the mean
            // and deviation.
            tempValues = new double[logger.RowCount];

            // Compute the mean of the non-blank values ...
            double sum = 0.0;
            int count = 0;
            for (int i = 0; i < logger.RowCount; i++)
            {
                double val = logger.GetRawDataValueAtRowIndex(i, columnIndex);
                tempValues[i] = val;
                if (!double.IsNaN(val) && !double.IsInfinity(val))
                {
                    sum += val;
                    count++;
                }
            }
            // An all-blank column gives a mean of 0.0 instead of dividing by zero.
            double mean = (count == 0 ? 0.0 : sum / count);

            // ... then the standard deviation ...
            double sumOfSquares = 0.0;
            for (int i = 0; i < logger.RowCount; i++)
            {
                double val = tempValues[i];
                if (!double.IsNaN(val) && !double.IsInfinity(val))
                {
                    double diff = val - mean;
                    sumOfSquares += diff * diff;
                }
            }
            // Population deviation, dividing by the count of usable values. For example, values 2,
            // 4, 4, 4, 5, 5, 7, 9 give mean 5 and deviation 2, so with a ceiling of 5.0 only
            // values more than 10 from 5 are blanked.
            double standardDev = Math.Sqrt(sumOfSquares / count);

            // ... and blank out the values that lie too far from the mean.
            double ceiling = standardDev * standardDevCeiling;
            for (int i = 0; i < logger.RowCount; i++)
            {
                // Rejected values become NaN. FindNonEmptyRow then skips them and they are
                // interpolated over like any other blank.
                if (!double.IsNaN(tempValues[i]) && Math.Abs(tempValues[i] - mean) > ceiling)
                    tempValues[i] = double.NaN;
            }
        }

        private int FindNonEmptyRow(
            DataProfile logger,
            int startRowIndex)
        {
            for (int i = startRowIndex; i < logger.RowCount; i++)
            {
				double val = GetValueAtRow(logger, i, inputColumnIndices[0]);
                // Infinite values count as blank as well, so they never become interpolation
                // endpoints.
                if (!double.IsNaN(val) && !double.IsInfinity(val))
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Fills the rows strictly between two usable rows along a straight line in time, not in
        /// row count.
        /// </summary>
        private void Interpolate(
            DataProfile logger,
            int startRowIndex,
            int endRowIndex)
        {
            double time1 = logger.GetDataValueAtRowIndex(startRowIndex, logger.TimeColumnIndex);
            double time2 = logger.GetDataValueAtRowIndex(endRowIndex, logger.TimeColumnIndex);

			double start = GetValueAtRow(logger, startRowIndex, inputColumnIndices[0]);
			// Example: value 10 at time 2 and value 20 at time 4 give slope 5, so a row at time 3
			// gets 15.
			double slope = (GetValueAtRow(logger, endRowIndex, inputColumnIndices[0]) - start) / (time2 - time1);

            // It won't hurt to check for NaN and Infinity ...
            if (double.IsNaN(slope) || double.IsInfinity(slope))
                slope = 0.0;

            for (int rowIndex = startRowIndex + 1; rowIndex < endRowIndex; rowIndex++)
            {
                double time = logger.GetDataValueAtRowIndex(rowIndex, logger.TimeColumnIndex);
                values[rowIndex] = start + (time - time1) * slope;
            }
        }
	
		/// <summary>
		/// The name of the node within DataWare.xml to which 
		/// the properties of this object are serialized.
		/// </summary>
		[Obfuscation(Exclude = true)]
		public override string XmlNodeName
		{
			get { return Properties.Resources.LinearInterpolator_XmlNodeName; }
		}
		/// <summary>
		/// A brief description of this component.
		/// </summary>
		[Obfuscation(Exclude = true)]
		public override string Description
		{
			get { return Properties.Resources.LinearInterpolator_Description; }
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

        [Obfuscation(Exclude = true)]
        public bool FilterValues
        {
            get
            {
                return filterValues;
            }
            set
            {
                filterValues = value;
                OnPropertyChanged("FilterValues");
            }
        }

        [Obfuscation(Exclude = true)]
        public double StandardDevCeiling
        {
            get
            {
                return standardDevCeiling;
            }
            set
            {
                standardDevCeiling = value;
            }
        }

        #endregion
    }
}
