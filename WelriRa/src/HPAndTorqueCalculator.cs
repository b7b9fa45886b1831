/*
 * Estimates wheel torque and horsepower for every row of a logged run, using vehicle settings that
 * the user edits through properties, XML or cloning. Initialize must run before any values are
 * read. It converts the settings to SI units once, then walks the rows: each row's acceleration,
 * RPM and velocity give an engine-to-wheel ratio, and that ratio gives a torque. The results are
 * stored in a two-column table, so GetCurrentValue and GetValueAtRowIndex only look up stored
 * rows. Serialize and DeSerialize write and read the same set of attributes, so a saved calculator
 * can be restored.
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
	/// Takes four input columns (acceleration in Gs, RPM, velocity, current gear) and produces two
	/// output columns (torque, then horsepower), in that index order.
	/// </summary>
	internal class HPAndTorqueCalculator : Calculator
	{
		/// <summary>
		/// Standard means lbs, inches, square feet and MPH on input, and lb-ft on output; Metric
		/// means the values are used and reported as given.
		/// </summary>
		[Obfuscation(Exclude = true)]
		public enum UnitType
		{
			Standard,
			Metric
		}
		private const string INPUT_UNITS_ATTRIBUTE_NAME = "inputUnits";

		private const string OUTPUT_UNITS_ATTRIBUTE_NAME = "outputUnits";

		/// <summary>
		/// The input and output units are chosen separately, so a run logged in Standard units can
		/// be reported in Metric units, or the other way round.
		/// </summary>
		private UnitType inputUnit = UnitType.Standard;
		private UnitType outputUnit = UnitType.Standard;

		private const string TIRE_DIAMETER_ATTRIBUTE_NAME = "tireDiameter";
		private double tireDiameter = .6;

		private const string GEAR_COUNT_ATTRIBUTE_NAME = "gearCount";
		private int gearCount = 4;

		private const string FINAL_DRIVE_RATIO_ATTRIBUTE_NAME = "finalDriveRatio";
		private double finalDriveRatio = 3.7;

		private const int MAX_GEARS = 6;
		private const string GEAR_1_RATIO_ATTRIBUTE_NAME = "gear1ratio";
		private const string GEAR_2_RATIO_ATTRIBUTE_NAME = "gear2ratio";
		private const string GEAR_3_RATIO_ATTRIBUTE_NAME = "gear3ratio";
		private const string GEAR_4_RATIO_ATTRIBUTE_NAME = "gear4ratio";
		private const string GEAR_5_RATIO_ATTRIBUTE_NAME = "gear5ratio";
		private const string GEAR_6_RATIO_ATTRIBUTE_NAME = "gear6ratio";

		/// <summary>
		/// Always holds MAX_GEARS entries, whatever gearCount is, so the six Gear*Ratio properties
		/// and the XML attributes always have a slot to use.
		/// </summary>
		double[] gearRatios = new double[MAX_GEARS];

		private const string WEIGHT_ATTRIBUTE_NAME = "mass";
		private double mass = 0;

		private const string USE_RESISTANCE_CALCULATION_ATTRIBUTE_NAME = "useResistanceCalculation";
		private bool useResistanceCalculators = false;

		private const string DRAG_COEFFICIENT_ATTRIBUTE_NAME = "dragCoefficient";
		private const string FRONTAL_AREA_ATTRIBUTE_NAME = "frontalArea";
		private const string ROLLING_RESISTANCE_ATTRIBUTE_NAME = "rollingResistance";

		/// <summary>
		/// Filled by Initialize with one row per data row; column 0 is torque and column 1 is
		/// horsepower, both already in the output units. It stays null until Initialize has seen at
		/// least one row.
		/// </summary>
		double[,] values;


		public HPAndTorqueCalculator()
		{
			// The description, name-property and column arrays line up by index: entry 0 is
			// acceleration, 1 is RPM, 2 is velocity and 3 is current gear. Initialize reads
			// inputColumnIndices in this same order.
			inputColumnDescriptions = new string[] { 
				"Acceleration Gs", 
				"RPM", 
				"Velocity", 
				"Current Gear", 
			};

			inputColumnNameProperties = new string[] { 
				"AccelerationColumnName", 
				"RPMColumnName", 
				"VelocityColumnName", 
				"CurrentGearColumnName"
			};

			outputColumnDescriptions = new string[] { 
				"Torque",
				"Horsepower"
			};

			outputColumnNameProperties = new string[] { 
				"TorqueColumnName",
				"HPColumnName",
			};

			// Calls to this function currently need to occur in all EXP_* calculators
			// to allocate the string arrays similar to what is retreived from the xml
			InitializeColumnArrays();
		}

		[Obfuscation(Exclude = true)]
		public override string PropertiesHelpTopic
		{
			get { return Properties.Resources.HPAndTorqueCalculator_PropertiesHelpTopic; }
		}

		[Obfuscation(Exclude = true)]
		public override string FriendlyName
		{
			get { return Properties.Resources.HPAndTorqueCalculator_FriendlyName; }
		}

		public override void CloneFrom(Calculator orig)
		{
			base.CloneFrom(orig);

			// The cast throws if orig is a different calculator type, so clone only between
			// instances of this class.
			HPAndTorqueCalculator src = (HPAndTorqueCalculator)orig;

			inputUnit = src.inputUnit;
			outputUnit = src.outputUnit;
			gearCount = src.gearCount;
			tireDiameter = src.tireDiameter;
			finalDriveRatio = src.finalDriveRatio;
			// The ratios are copied into this instance's own array rather than sharing the
			// source's array, so later edits to one calculator do not change the other.
			src.gearRatios.CopyTo(gearRatios, 0);
			mass = src.mass;

			UseResistanceCalculations = src.UseResistanceCalculations;
			RollingResistance = src.RollingResistance;
			FrontalArea = src.FrontalArea;
			DragCoefficient = src.DragCoefficient;
		}

		/// <summary>
		/// Every attribute is required. If one is missing or an enum name is unknown, the error
		/// becomes a generic "Invalid input" exception, and any fields already read keep their new
		/// values.
		/// </summary>
		public override void DeSerialize(XPathNavigator calculatorNode)
		{
			base.DeSerialize(calculatorNode);

			try
			{
				string inputUnits = XMLTools.GetRequiredStringAttribute(calculatorNode, HPAndTorqueCalculator.INPUT_UNITS_ATTRIBUTE_NAME);
				string outputUnits = XMLTools.GetRequiredStringAttribute(calculatorNode, HPAndTorqueCalculator.OUTPUT_UNITS_ATTRIBUTE_NAME);
				
				// The parse ignores case, so "metric" and "Metric" both work.
				inputUnit = (UnitType) Enum.Parse(typeof(UnitType), inputUnits, true);
				outputUnit = (UnitType)Enum.Parse(typeof(UnitType), outputUnits, true);

				gearCount = XMLTools.GetRequiredInt32Attribute(calculatorNode, HPAndTorqueCalculator.GEAR_COUNT_ATTRIBUTE_NAME);
				tireDiameter = XMLTools.GetRequiredDoubleAttribute(calculatorNode, HPAndTorqueCalculator.TIRE_DIAMETER_ATTRIBUTE_NAME);
				finalDriveRatio = XMLTools.GetRequiredDoubleAttribute(calculatorNode, HPAndTorqueCalculator.FINAL_DRIVE_RATIO_ATTRIBUTE_NAME);
				mass = XMLTools.GetRequiredDoubleAttribute(calculatorNode, HPAndTorqueCalculator.WEIGHT_ATTRIBUTE_NAME);

				gearRatios[0] = XMLTools.GetRequiredDoubleAttribute(calculatorNode, HPAndTorqueCalculator.GEAR_1_RATIO_ATTRIBUTE_NAME);
				gearRatios[1] = XMLTools.GetRequiredDoubleAttribute(calculatorNode, HPAndTorqueCalculator.GEAR_2_RATIO_ATTRIBUTE_NAME);
				gearRatios[2] = XMLTools.GetRequiredDoubleAttribute(calculatorNode, HPAndTorqueCalculator.GEAR_3_RATIO_ATTRIBUTE_NAME);
				gearRatios[3] = XMLTools.GetRequiredDoubleAttribute(calculatorNode, HPAndTorqueCalculator.GEAR_4_RATIO_ATTRIBUTE_NAME);
				gearRatios[4] = XMLTools.GetRequiredDoubleAttribute(calculatorNode, HPAndTorqueCalculator.GEAR_5_RATIO_ATTRIBUTE_NAME);
				gearRatios[5] = XMLTools.GetRequiredDoubleAttribute(calculatorNode, HPAndTorqueCalculator.GEAR_6_RATIO_ATTRIBUTE_NAME);

				UseResistanceCalculations = XMLTools.GetRequiredBoolAttribute(calculatorNode, HPAndTorqueCalculator.USE_RESISTANCE_CALCULATION_ATTRIBUTE_NAME);
				RollingResistance = XMLTools.GetRequiredDoubleAttribute(calculatorNode, HPAndTorqueCalculator.ROLLING_RESISTANCE_ATTRIBUTE_NAME);
				DragCoefficient = XMLTools.GetRequiredDoubleAttribute(calculatorNode, HPAndTorqueCalculator.DRAG_COEFFICIENT_ATTRIBUTE_NAME);
				FrontalArea = XMLTools.GetRequiredDoubleAttribute(calculatorNode, HPAndTorqueCalculator.FRONTAL_AREA_ATTRIBUTE_NAME);
			}
			catch (System.Exception)
			{
				throw new Exception("Invalid input");
			}
		}

		/// <summary>
		/// Writes each attribute that DeSerialize requires, so a node written here can be read back
		/// without the "Invalid input" failure.
		/// </summary>
		public override void Serialize(XmlDocument xmlDoc, XmlNode calculatorNode)
		{
			base.Serialize(xmlDoc, calculatorNode);

			XMLTools.AddAttribute(xmlDoc, calculatorNode, HPAndTorqueCalculator.INPUT_UNITS_ATTRIBUTE_NAME, inputUnit);
			XMLTools.AddAttribute(xmlDoc, calculatorNode, HPAndTorqueCalculator.OUTPUT_UNITS_ATTRIBUTE_NAME, outputUnit);

			XMLTools.AddAttribute(xmlDoc, calculatorNode, HPAndTorqueCalculator.GEAR_COUNT_ATTRIBUTE_NAME, gearCount);
			XMLTools.AddAttribute(xmlDoc, calculatorNode, HPAndTorqueCalculator.TIRE_DIAMETER_ATTRIBUTE_NAME, tireDiameter);
			XMLTools.AddAttribute(xmlDoc, calculatorNode, HPAndTorqueCalculator.FINAL_DRIVE_RATIO_ATTRIBUTE_NAME, finalDriveRatio);

			XMLTools.AddAttribute(xmlDoc, calculatorNode, HPAndTorqueCalculator.GEAR_1_RATIO_ATTRIBUTE_NAME, gearRatios[0]);
			XMLTools.AddAttribute(xmlDoc, calculatorNode, HPAndTorqueCalculator.GEAR_2_RATIO_ATTRIBUTE_NAME, gearRatios[1]);
			XMLTools.AddAttribute(xmlDoc, calculatorNode, HPAndTorqueCalculator.GEAR_3_RATIO_ATTRIBUTE_NAME, gearRatios[2]);
			XMLTools.AddAttribute(xmlDoc, calculatorNode, HPAndTorqueCalculator.GEAR_4_RATIO_ATTRIBUTE_NAME, gearRatios[3]);
			XMLTools.AddAttribute(xmlDoc, calculatorNode, HPAndTorqueCalculator.GEAR_5_RATIO_ATTRIBUTE_NAME, gearRatios[4]);
			XMLTools.AddAttribute(xmlDoc, calculatorNode, HPAndTorqueCalculator.GEAR_6_RATIO_ATTRIBUTE_NAME, gearRatios[5]);

			XMLTools.AddAttribute(xmlDoc, calculatorNode, HPAndTorqueCalculator.WEIGHT_ATTRIBUTE_NAME, mass);

			XMLTools.AddAttribute(xmlDoc, calculatorNode, HPAndTorqueCalculator.USE_RESISTANCE_CALCULATION_ATTRIBUTE_NAME, UseResistanceCalculations);
			XMLTools.AddAttribute(xmlDoc, calculatorNode, HPAndTorqueCalculator.ROLLING_RESISTANCE_ATTRIBUTE_NAME, RollingResistance);
			XMLTools.AddAttribute(xmlDoc, calculatorNode, HPAndTorqueCalculator.DRAG_COEFFICIENT_ATTRIBUTE_NAME, DragCoefficient);
			XMLTools.AddAttribute(xmlDoc, calculatorNode, HPAndTorqueCalculator.FRONTAL_AREA_ATTRIBUTE_NAME, FrontalArea);
		}

		/// <summary>
		/// Rebuilds the torque and horsepower table from the logger's current data. With no rows it
		/// returns early and leaves values as it was.
		/// </summary>
		public override void Initialize(DataProfile logger)
		{
			base.Initialize(logger);

			int rowCount = logger.RowCount;

			if (rowCount <= 0)
			{
				return;
			}

			// Row 0 stays zero because each later row is computed from the samples of the row
			// before it.
			values = new double[rowCount, 2];

			// Assume zero velocity and acceleration for the first sample since we don't have V1 to diff against
			// and must assume zero acceleration
			values[0, 0] = 0;
			values[0, 1] = 0;

			// Local copies are converted, not the fields, so calling Initialize again does not
			// convert the user's settings twice.
			double mass = this.mass;
			double tireDiameter = this.tireDiameter;
			double frontalArea = this.FrontalArea;

			switch(inputUnit) 
			{
				case UnitType.Metric:
					break;
				case UnitType.Standard:
					mass *= 0.45359237d; 			// lbs to kg
					tireDiameter *= .0254;			// inches to meters
					frontalArea *= 0.09290304d;		// ft ^2 to M ^2
					break;
			}


			// Row i is filled from the acceleration, RPM and velocity at row i-1, so each result
			// is shifted one row later than the samples it comes from.
			for (int rowIndex = 1; rowIndex < rowCount; rowIndex++)
			{
				double acceleration = logger.GetDataValueAtRowIndex(
					rowIndex - 1,
					inputColumnIndices[0]);

				// Rows where the previous acceleration is zero or negative get zero torque and
				// zero horsepower instead of a computed value.
				if(acceleration > 0.0f)
				{
					double rpm = logger.GetDataValueAtRowIndex(rowIndex - 1, inputColumnIndices[1]);
					double velocity = logger.GetDataValueAtRowIndex(rowIndex - 1, inputColumnIndices[2]);
					logger.GetDataValueAtRowIndex(rowIndex, inputColumnIndices[3]);

					switch (inputUnit)
					{
						case UnitType.Metric:
							break;
						case UnitType.Standard:
							velocity *= 0.44704d; // MPH to meters per second
							break;
					}

					// Passed to CalculateTorque as its p argument, where it multiplies the drag
					// term.
					double ratio = 1.2d;  
	

					// For example, a 0.6 m tire at 3000 RPM and 20 m/s gives 50 rev/s and 0.4 m
					// per engine revolution. The circumference of 1.885 m divided by 0.4 gives a
					// ratio of about 4.71.
					double engineRatio = CalculateFinalDriveRatio(tireDiameter, velocity, rpm);
					// Continuing the example with 1000 kg at 0.3 G and no resistance: 2.942 m/s² ×
					// 1000 × 0.3 m ÷ 4.71 gives about 187.4 N·m.
					double torque = CalculateTorque(tireDiameter, acceleration, velocity, RollingResistance, DragCoefficient, frontalArea, ratio, engineRatio, mass);

					switch (outputUnit)
					{
						case UnitType.Standard:
							double torqueAsLbFt = torque * .7375621d; // convert N/m to lb/ft
							// Standard horsepower uses lb-ft × RPM ÷ 5252. In the example, 187.4 ×
							// 0.7375621 gives 138.2 lb-ft, and 138.2 × 3000 ÷ 5252 gives about
							// 78.9.
							double hp = torqueAsLbFt * rpm / 5252;
							values[rowIndex, 0] = torqueAsLbFt;
							values[rowIndex, 1] = hp;
							break;

						case UnitType.Metric:
							values[rowIndex, 0] = torque;
							// The Metric column divides the N·m torque times RPM by 9549; 187.4 ×
							// 3000 ÷ 9549 gives about 58.9.
							double hpAsW = torque * rpm / 9549;
							values[rowIndex, 1] = hpAsW;
							break;
					}
				}
				else
				{
					values[rowIndex, 0] = 0;
					values[rowIndex, 1] = 0;
				}
			}
		}

		//Creating a new instance of the class
		public override Calculator CreateInstance()
		{
			return new HPAndTorqueCalculator();
		}

		/// <summary>
		/// Reads the row at logger.CurrentRow from the table that Initialize built. Before
		/// Initialize has filled values, it returns 0.
		/// </summary>
		public override double GetCurrentValue(DataProfile logger, int calculatorColumnIndex)
		{
			if (values == null)
			{
				return 0;
			}

			// Both columns are returned as stored, already in the selected output units, so
			// GetCurrentValue and GetValueAtRowIndex agree for the same row.
			if(calculatorColumnIndex == 0)
			{ 
				return values[logger.CurrentRow, calculatorColumnIndex];
			}

			return values[logger.CurrentRow, calculatorColumnIndex];
		}

		/// <summary>
		/// Same lookup as GetCurrentValue, but for an explicit row; it returns 0 until values
		/// exists.
		/// </summary>
		public override double GetValueAtRowIndex(DataProfile logger, int rowIndex, int calculatorColumnIndex)
		{
			if (values == null)
			{
				return 0;
			}

			return values[rowIndex, calculatorColumnIndex];
		}

		// Convert to desired unit
		private double ConvertValue(double torque)
		{
			// Any outputUnit value other than the two enum members falls through and returns 0.
			switch (outputUnit)
			{
				case HPAndTorqueCalculator.UnitType.Standard:
					return torque * .737562149;

				case HPAndTorqueCalculator.UnitType.Metric:
					return torque;
			}

			return 0;
		}

		/// <summary>
		/// Returns engine revolutions per tire revolution, worked out as circumference ÷ (distance
		/// travelled per engine revolution). Zero RPM or zero speed returns 0, so the division
		/// never runs.
		/// </summary>
		private double CalculateFinalDriveRatio(double tireDiameter, double speed, double rpm)
		{
			double circumference = 3.14159265 * tireDiameter;

			double revolutionsPerSecond = rpm / 60;

			if(revolutionsPerSecond == 0)
			{
				return 0;
			}

			// Distance travelled per engine revolution: speed in m/s divided by engine revolutions
			// per second.
			double speedPerSecond = speed / revolutionsPerSecond;

			if(speedPerSecond == 0)
			{
				return 0;
			}

			return circumference / speedPerSecond;
		}

		/// <summary>
		/// Converts the G reading to m/s² (× 9.80665). When resistance is enabled, it adds the
		/// rolling-resistance and drag forces divided by mass, as extra acceleration. It then
		/// returns mass × tire radius × acceleration ÷ finalRatio; a zero ratio gives 0.
		/// </summary>
		private double CalculateTorque(double tireDiameter, double acceleration, double velocity, double rollingResistance, double Cd, double Area, double p, double finalRatio, double mass)
		{
			// Get Acceleration Force
			acceleration = acceleration * 9.80665d;

			// Calculate Drag Resistance
			if(UseResistanceCalculations)
			{
				// Rolling resistance × m × g plus 0.5 × p × Cd × A × v², divided by mass so the
				// total can be added to an acceleration.
				double FRoll = (rollingResistance * mass * 9.80665d + 0.5 * p * Cd * Area * velocity * velocity) / mass;

				acceleration += FRoll;
			}

			return finalRatio == 0 ? 0 : mass * (tireDiameter/2) * acceleration/finalRatio;
		}

		/// <summary>
		/// Only the properties added here appear in the Vehicle Settings group; FinalDriveRatio,
		/// GearCount and the gear ratios are not listed in it.
		/// </summary>
		protected override void GetPropertyGroups(List<PropertyGroup> propertyGroups)
		{
			base.GetPropertyGroups(propertyGroups);

			PropertyGroup vehicleSettings = new PropertyGroup("Vehicle Settings");
			propertyGroups.Add(vehicleSettings);
			vehicleSettings.Properties.Add(new EnumProperty("InputUnit", "Input Units"));
			vehicleSettings.Properties.Add(new EnumProperty("OutputUnit", "Output Units"));
			vehicleSettings.Properties.Add(new DoubleProperty("TireDiameter", "TireDiameter", float.MinValue, float.MaxValue, 1));
			vehicleSettings.Properties.Add(new DoubleProperty("Mass", "Mass", float.MinValue, float.MaxValue, 1));
			vehicleSettings.Properties.Add(new BoolProperty("UseResistanceCalculations", "Use Resistance Calculations"));
			// The three resistance properties receive this calculator and the name
			// "UseResistanceCalculations", whose setter raises a change notification when it is
			// toggled.
			vehicleSettings.Properties.Add(new DoubleProperty("RollingResistance", "Rolling Resistance", float.MinValue, float.MaxValue, 1, this, "UseResistanceCalculations"));
			vehicleSettings.Properties.Add(new DoubleProperty("DragCoefficient", "Drag Coefficient", float.MinValue, float.MaxValue, 1, this, "UseResistanceCalculations"));
			vehicleSettings.Properties.Add(new DoubleProperty("FrontalArea", "Frontal Area", float.MinValue, float.MaxValue, 1, this, "UseResistanceCalculations"));
		}

		[Obfuscation(Exclude = true)]
		public override string XmlNodeName
		{
			get { return Properties.Resources.HPAndTorqueCalculator_XmlNodeName ; }
		}

		[Obfuscation(Exclude = true)]
		public override string Description
		{
			get { return Properties.Resources.HPAndTorqueCalculator_Description; }
		}

		[Obfuscation(Exclude = true)]
		public UnitType InputUnit
		{
			get { return inputUnit; }
			set {  inputUnit = value; }
		}

		[Obfuscation(Exclude = true)]
		public UnitType OutputUnit
		{
			get { return outputUnit; }
			set { outputUnit = value; }
		}

		/// <summary>
		/// These column-name properties read and write inputColumnNames at the index that matches
		/// the order set in the constructor.
		/// </summary>
		[Obfuscation(Exclude = true)]
		public string RPMColumnName
		{
			get { return inputColumnNames[1]; }
			set { inputColumnNames[1] = value; }
		}
	

		[Obfuscation(Exclude = true)]
		public string AccelerationColumnName
		{
			get { return inputColumnNames[0]; }
			set { inputColumnNames[0] = value; }
		}

		[Obfuscation(Exclude = true)]
		public string VelocityColumnName
		{
			get { return inputColumnNames[2]; }
			set { inputColumnNames[2] = value; }
		}

		[Obfuscation(Exclude = true)]
		public string CurrentGearColumnName
		{
			get { return inputColumnNames[3]; }
			set { inputColumnNames[3] = value; }
		}


		[Obfuscation(Exclude = true)]
		public string TorqueColumnName
		{
			get { return outputColumnNames[0]; }
			set { outputColumnNames[0] = value; }
		}

		[Obfuscation(Exclude = true)]
		public string HPColumnName
		{
			get { return outputColumnNames[1]; }
			set { outputColumnNames[1] = value; }
		}

		//---------------------------------- Vehicle Setup Properties -------------------
		[Obfuscation(Exclude = true)]
		public int GearCount
		{
			get
			{
				return gearCount;
			}

			set
			{
				// The GearNRatioEnabled flags are computed from gearCount, so each one gets a
				// change notification whenever the count is set.
				gearCount = value;

				OnPropertyChanged("Gear1RatioEnabled");
				OnPropertyChanged("Gear2RatioEnabled");
				OnPropertyChanged("Gear3RatioEnabled");
				OnPropertyChanged("Gear4RatioEnabled");
				OnPropertyChanged("Gear5RatioEnabled");
				OnPropertyChanged("Gear6RatioEnabled");
			}
		}

		[Obfuscation(Exclude = true)]
		public bool UseResistanceCalculations
		{
			get
			{
				return useResistanceCalculators;
			}

			set
			{
				useResistanceCalculators = value;

				OnPropertyChanged("UseResistanceCalculations");
			}
		}

		[Obfuscation(Exclude = true)]
		public double RollingResistance { get; set; }

		[Obfuscation(Exclude = true)]
		public double DragCoefficient { get; set; }

		[Obfuscation(Exclude = true)]
		public double FrontalArea { get; set; }	// Frontal Area of the vehicle

		[Obfuscation(Exclude = true)]
		public double TireDiameter
		{
			get { return tireDiameter; }
			set { tireDiameter = value; }
		}

		[Obfuscation(Exclude = true)]
		public double Mass
		{
			get { return mass; }
			set { mass = value; }
		}

		[Obfuscation(Exclude = true)]
		public double FinalDriveRatio
		{
			get { return finalDriveRatio; }
			set{ finalDriveRatio = value; }
		}

		/// <summary>
		/// Gear N's ratio counts as enabled when gearCount is at least N; for example, a count of 4
		/// enables gears 1 to 4 and disables gears 5 and 6.
		/// </summary>
		[Obfuscation(Exclude = true)]
		public bool Gear1RatioEnabled { get { return gearCount >= 1; } }

		[Obfuscation(Exclude = true)]
		public bool Gear2RatioEnabled { get { return gearCount >= 2; } }

		[Obfuscation(Exclude = true)]
		public bool Gear3RatioEnabled { get { return gearCount >= 3; } }

		[Obfuscation(Exclude = true)]
		public bool Gear4RatioEnabled { get { return gearCount >= 4; } }

		[Obfuscation(Exclude = true)]
		public bool Gear5RatioEnabled { get { return gearCount >= 5; } }

		[Obfuscation(Exclude = true)]
		public bool Gear6RatioEnabled { get { return gearCount == 6; } }

		/// <summary>
		/// Each GearNRatio property maps to gearRatios[N-1].
		/// </summary>
		[Obfuscation(Exclude = true)]
		public double Gear1Ratio
		{
			get { return gearRatios[0]; }
			set { gearRatios[0] = value; }
		}

		[Obfuscation(Exclude = true)]
		public double Gear2Ratio
		{
			get { return gearRatios[1]; }
			set { gearRatios[1] = value; }
		}

		[Obfuscation(Exclude = true)]
		public double Gear3Ratio
		{
			get { return gearRatios[2]; }
			set { gearRatios[2] = value; }
		}

		[Obfuscation(Exclude = true)]
		public double Gear4Ratio
		{
			get { return gearRatios[3]; }
			set { gearRatios[3] = value; }
		}

		[Obfuscation(Exclude = true)]
		public double Gear5Ratio
		{
			get { return gearRatios[4]; }
			set { gearRatios[4] = value; }
		}

		[Obfuscation(Exclude = true)]
		public double Gear6Ratio
		{
			get { return gearRatios[5]; }
			set { gearRatios[5] = value; }
		}

	}
}
