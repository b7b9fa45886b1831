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
	/// Computes the average of an input column over a time window around each data point.
	/// </summary>
	class AveragingCalculator : Calculator
	{
		/// <summary>
		/// Represents statistical means of averaging.
		/// </summary>
		[Obfuscation(Exclude = true)]
		public enum AveragingMode
		{
			/// <summary>
			/// Each value must equal its position in AVERAGING_MODES. Initialize treats index 0 as
			/// simple mode and sends every other index, including -1 from an unknown name, down the
			/// angle path.
			/// </summary>
			Simple = 0,
			Angle = 1
		}

		/// <summary>
		/// All averaging modes.
		/// </summary>
		static string[] AVERAGING_MODES = {"Simple", "Angle"};

		/// <summary>
		/// Represents the averaging directions.
		/// </summary>
		[Obfuscation(Exclude = true)]
		public enum AveragingDirection
		{
			/// <summary>
			/// Each value must equal its position in AVERAGING_DIRECTIONS. Initialize skips the
			/// backward pass only for 2 and the forward pass only for 1, so -1 from an unknown name
			/// runs both passes.
			/// </summary>
			BackwardsAndForwards = 0,
			Backwards = 1,
			Forwards = 2
		}

		/// <summary>
		/// All averaging directions.
		/// </summary>
		static string[] AVERAGING_DIRECTIONS = {"Backwards and Forwards", "Backwards", "Forwards"};
		
		/// <summary>
		/// XML attribute name for the window width.
		/// </summary>
		const string PARAMETER_ATTRIBUTE_NAME = "parameter";

		/// <summary>
		/// XML attribute name for the averaging mode.
		/// </summary>
		const string AVERAGING_MODE_ATTRIBUTE_NAME = "mode";

		/// <summary>
		/// XML attribute name for the averaging direction.
		/// </summary>
		const string AVERAGING_DIRECTION_ATTRIBUTE_NAME = "direction";

		/// <summary>
		/// The averaged values, one per row.
		/// </summary>
		double[] values;

		/// <summary>
		/// Index of the averaging mode.
		/// </summary>
		int averagingMode;

		/// <summary>
		/// Index of the averaging direction.
		/// </summary>
		int averagingDirection;

		/// <summary>
		/// The window width, in seconds.
		/// </summary>
		double parameter = 0.5;

		/// <summary>
		/// Name of the averaging mode.
		/// </summary>
		string averagingModeString = AVERAGING_MODES[0];

		/// <summary>
		/// Name of the averaging direction.
		/// </summary>
		string averagingDirectionString = AVERAGING_DIRECTIONS[0];

		/// <summary>
		/// Default constructor.
		/// </summary>
		public AveragingCalculator()
		{
			this.inputColumnDescriptions = new string[] {"Input Value"};
			this.inputColumnNameProperties = new string[]{"InputValueColumnName"};
			this.outputColumnDescriptions = new string[]{"Output Value"};
			this.outputColumnNameProperties = new string[]{"OutputValueColumnName"};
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
			get { return Properties.Resources.AveragingCalculator_PropertiesHelpTopic; }  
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
			get {return Properties.Resources.AveragingCalculator_FriendlyName;}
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
			AveragingCalculator calculator = (AveragingCalculator)orig;
			// The cached values are not copied. A clone returns 0 from every read until Initialize
			// runs on it.
			this.parameter = calculator.parameter;
			this.averagingModeString = calculator.averagingModeString;
			this.averagingMode = calculator.averagingMode;
			this.averagingDirectionString = calculator.averagingDirectionString;
			this.averagingDirection = calculator.averagingDirection;
		}

		/// <summary>
		/// Initializes the object from the specified XML object
		/// </summary>
		/// <remarks>
		/// This method is used to initialize the object from a XML file.
		/// </remarks>
		/// <param name="calculatorNode">Average node in the XML document.</param>
		//------------------------------------------------------------------------
		public override void DeSerialize(XPathNavigator calculatorNode)
		//------------------------------------------------------------------------
		{
			base.DeSerialize (calculatorNode);
			// The window width is required. Mode and direction are optional and fall back to the
			// first entry of their lists, so a file without them loads as simple averaging in both
			// directions.
			this.parameter = XMLTools.GetRequiredDoubleAttribute(calculatorNode, PARAMETER_ATTRIBUTE_NAME);
			this.averagingModeString = XMLTools.GetStringAttribute(calculatorNode, AVERAGING_MODE_ATTRIBUTE_NAME, AVERAGING_MODES[0]);
			this.averagingDirectionString =  XMLTools.GetStringAttribute(calculatorNode, AVERAGING_DIRECTION_ATTRIBUTE_NAME, AVERAGING_DIRECTIONS[0]);
			this.averagingMode =  System.Array.IndexOf(AVERAGING_MODES, averagingModeString);
			this.averagingDirection = System.Array.IndexOf(AVERAGING_DIRECTIONS, averagingDirectionString);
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
			// Mode and direction are written as names. Renaming an array entry stops older files
			// from matching it.
			XMLTools.AddAttribute(xmlDoc, calculatorNode, PARAMETER_ATTRIBUTE_NAME, parameter);
			XMLTools.AddAttribute(xmlDoc, calculatorNode, AVERAGING_MODE_ATTRIBUTE_NAME, averagingModeString);
			XMLTools.AddAttribute(xmlDoc, calculatorNode, AVERAGING_DIRECTION_ATTRIBUTE_NAME, averagingDirectionString);
		}

		/// <summary>
		/// Initilizes the calculator when the data file is loaded.
		/// </summary>
		/// <param name="logger">DataProfile object loaded from csv file.</param>
		//------------------------------------------------------------------------
		public override void Initialize(DataProfile logger)
		//------------------------------------------------------------------------
		{
			base.Initialize (logger);
			// With no rows, values stays null and every read returns 0.
			if(logger.RowCount < 1)
			{
				values = null;
				return;
			}

			// The array is sized to the row count at this moment. If the profile's rows change,
			// Initialize must run again, or reads by row index can run past the end.
			values = new double[logger.RowCount];

			// Each window is clamped to the time available before and after its row, measured from
			// the first and last time stamps.
			double start_time = logger.GetDataValueAtRowIndex(0, logger.TimeColumnIndex);
			double end_time = logger.GetDataValueAtRowIndex(logger.RowCount - 1, logger.TimeColumnIndex);

			const double DEGREES_TO_RADIANS = 0.017453292519943295;
			const double RADIANS_TO_DEGREES = 57.29577951308232;

			// Each row walks its own window, so the cost grows with row count times rows per
			// window.
			for(int rowIndex = 0; rowIndex < logger.RowCount; rowIndex++)
			{
				// Both passes add into the same sum and count, so the result is one average over
				// both sides.
				double sum = 0.0;
				int count = 0;
				double x_sum = 0.0;
				double y_sum = 0.0;
				
				int averageRowIndex = rowIndex;
				double delta_t = 0;
				
				if(this.averagingDirection != 2) // if(direction == backwards or backwards and forwards)
				{
					// Example: rows are 0.25 s apart, Parameter is 0.5 and the row is at 2.0 s.
					// The window is min(2.0, 0.5) = 0.5, so the pass takes this row (total 0.25),
					// then the previous row (total 0.5), and stops. At the first row the window is
					// 0 and the pass adds nothing.
					double time_window = Math.Min((logger.GetDataValueAtRowIndex(rowIndex, logger.TimeColumnIndex)-start_time), parameter);
					while(delta_t < time_window)
					{
						if(averagingMode == 0) // if(simple)
						{
							sum += logger.GetDataValueAtRowIndex(averageRowIndex, inputColumnIndices[0]);
							count++;
						}
						else // if(angle)
						{
							// In angle mode the input is in degrees and unit vectors are summed.
							// This way 350 and 10 average to 0 rather than 180.
							double angle = logger.GetDataValueAtRowIndex(averageRowIndex, inputColumnIndices[0]);
							x_sum += Math.Cos(angle * DEGREES_TO_RADIANS);
							y_sum += Math.Sin(angle * DEGREES_TO_RADIANS);
						}
						// The pass stops at the first row so row -1 is never read. The row just
						// added still counts.
						if(averageRowIndex == 0)
							break;
					
						double dt = logger.GetDataValueAtRowIndex(averageRowIndex, logger.TimeColumnIndex)-logger.GetDataValueAtRowIndex(averageRowIndex-1, logger.TimeColumnIndex);
						delta_t += dt;
						averageRowIndex--;
					} //while(dt<time_window)
				} 

				if(this.averagingDirection != 1) // if(direction == forwards or backwards and forwards)
				{
					// This uses the same clamping against the last time stamp. At the last row the
					// window is 0 and the pass adds nothing.
					double time_window = Math.Min((end_time - logger.GetDataValueAtRowIndex(rowIndex, logger.TimeColumnIndex)), parameter);

					// The pass restarts at this row with a fresh time total. Sum and count carry
					// over from the backward pass.
					averageRowIndex = rowIndex;
					delta_t = 0;
					while(delta_t < time_window)
					{
						if(averagingMode == 0) // if(simple)
						{
							sum += logger.GetDataValueAtRowIndex(averageRowIndex, inputColumnIndices[0]);
							count++;
						}
						else // if(angle)
						{
							double angle = logger.GetDataValueAtRowIndex(averageRowIndex, inputColumnIndices[0]);
							x_sum += Math.Cos(angle * DEGREES_TO_RADIANS);
							y_sum += Math.Sin(angle * DEGREES_TO_RADIANS);
						}
						if(averageRowIndex == logger.RowCount-1)
							break;

						double dt = logger.GetDataValueAtRowIndex(averageRowIndex+1, logger.TimeColumnIndex)-logger.GetDataValueAtRowIndex(averageRowIndex, logger.TimeColumnIndex);
						delta_t += dt;
						averageRowIndex++;
					}
				} 

				if(averagingMode == 0) // simple
				{
					// If neither pass added a sample, the raw input value is used. This happens
					// with a zero or negative Parameter, or at an edge row in one-sided mode.
					if(count == 0)
						values[rowIndex] = logger.GetDataValueAtRowIndex(rowIndex, inputColumnIndices[0]);
					else
						values[rowIndex] = sum / count;
				}
				else // angle
				{
					// Atan2 gives -180 to 180 degrees, and negatives are raised by 360, so results
					// lie in [0, 360). For example, 350 and 10 sum along +x and give 0. With no
					// samples both sums are 0 and the result is 0.
					values[rowIndex] = Math.Atan2(y_sum, x_sum) * RADIANS_TO_DEGREES;
					if(values[rowIndex] < 0.0)
						values[rowIndex] += 360.0;
				}						
			}// for rowIndex
		}

		/// <summary>
		/// Creates a new nstance of the object.
		/// </summary>
		/// <returns>
		/// Returns a new <see cref="AveragingCalculator"/> object that is a copy of this instance.
		/// </returns>
		//------------------------------------------------------------------------
		public override Calculator CreateInstance()
		//------------------------------------------------------------------------
		{
			return new AveragingCalculator();
		}

		/// <summary>
		/// This routine gets the averaged value at the current replay position.
		/// </summary>
		/// <remarks>This routine should not be called during logging.</remarks>
		/// <param name="profile">The profile.</param>
		/// <param name="calculatorColumnIndex">The column index.</param>
		/// <returns>The averaged value at the current replay position.</returns>
		//------------------------------------------------------------------------
		public override double GetCurrentValue(DataProfile logger, int calculatorColumnIndex)
		//------------------------------------------------------------------------
		{
			// values is null before the first Initialize and after an Initialize on an empty
			// profile.
			if(this.values == null)
				return 0;
			// CurrentRow must be below the row count seen at the last Initialize.
			return this.values[logger.CurrentRow];
		}

		/// <summary>
		/// This routine gets the averaged value at the specified index.
		/// </summary>
		/// <param name="profile">The profile.</param>
		/// <param name="calculatorColumnIndex">The column index.</param>
		/// <param name="rowIndex">The row index.</param>
		/// <returns>The averaged value at the specified index.</returns>
		//------------------------------------------------------------------------
		public override double GetValueAtRowIndex(DataProfile logger, int rowIndex, int calculatorColumnIndex)
		//------------------------------------------------------------------------
		{
			if(this.values == null)
				return 0;
			return this.values[rowIndex];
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

			// Averaging Settings
			//----------------------------------------------------------------------
			PropertyGroup group = new PropertyGroup("Averaging Settings");
			propertyGroups.Add(group);
			group.Properties.Add(new StringsProperty("AveragingModeString", "Averaging Mode", AVERAGING_MODES, false));
			group.Properties.Add(new StringsProperty("AveragingDirectionString", "Averaging Direction(s)", AVERAGING_DIRECTIONS, false));
			// The range allows zero and negative widths. Those make both passes empty, so simple
			// mode then returns the raw value.
			group.Properties.Add(new DoubleProperty("Parameter", "Time Window (secs)", float.MinValue, float.MaxValue, 1.0f));
		}

		#region Tag Related Methods
		/// <summary>
		/// Gets the node name that should be used for storing this type of calculator in XML.
		/// </summary>
		[Obfuscation(Exclude = true)]
		public override string XmlNodeName
		{
			get {return Properties.Resources.AveragingCalculator_XmlNodeName;}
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
			get {return Properties.Resources.AveragingCalculator_Description;}
		}
		#endregion Tag Related Methods


		#region Property Methods
		/// <summary>
		/// Gets or sets the name of the input value column.
		/// </summary>
		//-----------------------------------------------------------------------------------
		[Obfuscation(Exclude = true)]
		public string InputValueColumnName
		//-----------------------------------------------------------------------------------
		{
			get {return inputColumnNames[0];}
			set {inputColumnNames[0] = value;}
		}

		/// <summary>
		/// Gets or sets name of the the output value column.
		/// </summary>
		//-----------------------------------------------------------------------------------
		[Obfuscation(Exclude = true)]
		public string OutputValueColumnName
		//-----------------------------------------------------------------------------------
		{
			get {return outputColumnNames[0];}
			set {outputColumnNames[0] = value;}
		}

		/// <summary>
		/// Gets or sets the averaging mode.
		/// </summary>
		/// <value>
		/// The averaging mode.
		/// </value>
		//-----------------------------------------------------------------------------------
		[Obfuscation(Exclude = true)]
		public string AveragingModeString
		//-----------------------------------------------------------------------------------
		{
			get { return averagingModeString;}
			set	
			{
				this.averagingModeString = value;
				// The index is kept in step with the name, and an unknown name gives -1. Changing
				// mode, direction or width does not recompute the cached values; only Initialize
				// does.
				this.averagingMode = System.Array.IndexOf(AVERAGING_MODES,averagingModeString);
			}
		}

		/// <summary>
		/// Gets or sets the averaging direction.
		/// </summary>
		/// <value>
		/// The averaging direction.
		/// </value>
		//-----------------------------------------------------------------------------------
		[Obfuscation(Exclude = true)]
		public string AveragingDirectionString
		//-----------------------------------------------------------------------------------
		{
			get { return averagingDirectionString;}
			set	
			{
				this.averagingDirectionString = value;
				// An unknown name gives -1, which runs both passes.
				this.averagingDirection = System.Array.IndexOf(AVERAGING_DIRECTIONS,averagingDirectionString);
			}
		}

		/// <summary>
		/// Gets or sets the window width, in seconds.
		/// </summary>
		/// <value>
		/// The window width.
		/// </value>
		//---------------------------------------------------------------------------------------------------
		[Obfuscation(Exclude = true)]
		public double Parameter		
		//---------------------------------------------------------------------------------------------------
		{
			get { return parameter;}
			set {parameter = value;}
		}
		#endregion Property methods
	}
}
