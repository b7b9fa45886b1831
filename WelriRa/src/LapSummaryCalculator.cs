/*
 * Computes the minimum, maximum and average of one input column for each lap, and shows the value
 * for a row's lap on every row of that lap. Initialize scans each lap's rows once and fills three
 * arrays indexed by lap. GetCurrentValue and GetValueAtRowIndex both resolve a lap number and read
 * from those arrays through GetSummaryValue. There are no settings of its own, so cloning and XML
 * handling only defer to the base class.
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
	/// Output column 0 is the minimum, 1 is the maximum and 2 is the average, matching the switch
	/// in GetSummaryValue.
	/// </summary>
	internal class LapSummaryCalculator : Calculator
	{
		// Each of these are arrays that have one element per lap.  
		private double[] minValues;
		private double[] maxValues;
		private double[] avgValues;

		public LapSummaryCalculator()
		{
			inputColumnDescriptions = new string[] { 
				"Input Value"
			};

			inputColumnNameProperties = new string[] { 
				"InputValueColumnName"
			};

			outputColumnDescriptions = new string[] { 
				"Min Value", 
				"Max Value", 
				"Average Value", 
			};

			outputColumnNameProperties = new string[] { 
				"MinValueColumnName", 
				"MaxValueColumnName", 
				"AverageValueColumnName", 
			};

			// Calls to this function currently need to occur in all EXP_* calculators
			// to allocate the string arrays similar to what is retreived from the xml
			InitializeColumnArrays();
		}

		[Obfuscation(Exclude = true)]
		public override string PropertiesHelpTopic
		{
			get { return Properties.Resources.LapSummaryCalculator_PropertiesHelpTopic; }
		}

		[Obfuscation(Exclude = true)]
		public override string FriendlyName
		{
			get { return Properties.Resources.LapSummaryCalculator_FriendlyName; }
		}

		public override void CloneFrom(Calculator orig)
		{
			base.CloneFrom(orig);

			// No state of its own needs copying; the per-lap arrays are rebuilt by Initialize.
			LapSummaryCalculator src = (LapSummaryCalculator)orig;
		}

		public override void DeSerialize(XPathNavigator calculatorNode)
		{
			base.DeSerialize(calculatorNode);
		}

		public override void Serialize(XmlDocument xmlDoc, XmlNode calculatorNode)
		{
			base.Serialize(xmlDoc, calculatorNode);
		}

		/// <summary>
		/// For a lap with the values 2, 4 and 9, the minimum is 2, the maximum is 9 and the average
		/// is 15 ÷ 3 = 5.
		/// </summary>
		public override void Initialize(DataProfile logger)
		{
			base.Initialize(logger);

			// Clear these out to handle the case where they are unspecified.
			if ( logger.LapCount <= 0 )
			{
				// With no laps, the arrays are cleared so that GetSummaryValue returns NaN instead
				// of stale results from an earlier run.
				minValues = null;
				maxValues = null;
				avgValues = null;
				return;
			}

			// Allocate the stats arrays
			minValues = new double[logger.LapCount];
			maxValues = new double[logger.LapCount];
			avgValues = new double[logger.LapCount];

			// Loop fox each lap
			for ( int lapIndex = 0; lapIndex < logger.LapCount; lapIndex++ )
			{
				// Rows run from the lap's offset through offset + row count − 1, both ends
				// included.
				int startIndex = logger.GetLapOffset(lapIndex );
				// Open-course laps end at the finish, not where the next lap starts.
				int endIndex = logger.GetLapOffset(lapIndex) + logger.GetLapRowCount(lapIndex) -1;

				double total = 0, value;

				// NaN marks "no sample yet", so the first row always sets both the minimum and the
				// maximum. A lap with zero rows keeps NaN and gets an average of 0/0, which is
				// NaN.
				minValues[lapIndex] = Double.NaN;
				maxValues[lapIndex] = Double.NaN;

				for ( int rowIndex = startIndex; rowIndex <= endIndex; rowIndex++ )
				{
					value = logger.GetDataValueAtRowIndex( rowIndex, inputColumnIndices[0]);

					total += value;

					// initialize the values with the first sample
					if ( Double.IsNaN(minValues[lapIndex]) || value < minValues[lapIndex])
					{
						minValues[lapIndex] = value;
					}

					// adjust the max value if necessary
					if ( Double.IsNaN(maxValues[lapIndex]) || value > maxValues[lapIndex])
					{
						maxValues[lapIndex] = value;
					}
				}

				// Calculate the average based upon all the values in this lap.
				avgValues[lapIndex] = total/(endIndex-startIndex+1);
			}
		}

		public override Calculator CreateInstance()
		{
			return new LapSummaryCalculator();
		}

		public override double GetCurrentValue(DataProfile logger, int calculatorColumnIndex)
		{
			return GetSummaryValue( calculatorColumnIndex, logger.CurrentLap);
		}

		public override double GetValueAtRowIndex(DataProfile logger, int rowIndex, int calculatorColumnIndex )
		{
			// Maps the row to its lap number and uses that number directly as the index into the
			// per-lap arrays.
			return GetSummaryValue( calculatorColumnIndex, logger.GetLapNumberAtRowIndex(rowIndex));
		}

		protected override void GetPropertyGroups(List<PropertyGroup> propertyGroups)
		{
			base.GetPropertyGroups(propertyGroups);
		}

		

		/// <summary>
		/// Returns NaN when Initialize found no laps or has not run yet. Otherwise it picks min,
		/// max or average for the lap by column index.
		/// </summary>
		private double GetSummaryValue (int calculatorColumnIndex, int lapIndex )
		{
			if ( minValues == null )
			{
				return Double.NaN;
			}

			switch ( calculatorColumnIndex )
			{
				case 0:
					return minValues[lapIndex];

				case 1:
					return maxValues[lapIndex];

				case 2:
					return avgValues[lapIndex];

				// Only the three output columns, indexes 0 to 2, are valid; any other index
				// throws.
				default:
					throw new Exception( "Invalid calculatorColumnIndex: " + calculatorColumnIndex );
			}
		}


		[Obfuscation(Exclude = true)]
		public override string XmlNodeName
		{
			get { return Properties.Resources.LapSummaryCalculator_XmlNodeName; }
		}

		[Obfuscation(Exclude = true)]
		public override string Description
		{
			get { return Properties.Resources.LapSummaryCalculator_Description; }
		}

		[Obfuscation(Exclude = true)]
		public string InputValueColumnName
		{
			get { return inputColumnNames[0]; }
			set { inputColumnNames[0] = value; }
		}

		[Obfuscation(Exclude = true)]
		public string MinValueColumnName
		{
			get { return outputColumnNames[0]; }
			set { outputColumnNames[0] = value; }
		}

		[Obfuscation(Exclude = true)]
		public string MaxValueColumnName
		{
			get { return outputColumnNames[1]; }
			set { outputColumnNames[1] = value; }
		}

		[Obfuscation(Exclude = true)]
		public string AverageValueColumnName
		{
			get { return outputColumnNames[2]; }
			set { outputColumnNames[2] = value; }
		}
	}
}
