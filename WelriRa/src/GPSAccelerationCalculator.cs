using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using WelriRa.Property;

namespace WelriRa
{
	/// <summary>
	/// Derives longitudinal and lateral G from GPS speed and heading. Both output series are
	/// computed for every row up front in Initialize; the getters then only index into them.
	/// </summary>
	class GPSAccelerationCalculator : Calculator
	{
        public GPSAccelerationCalculator()
		{
		    inputColumnDescriptions = new string[] { "Input Speed", "Input Heading" };
            inputColumnNameProperties = new string[] { "InputSpeedColumnName", "InputHeadingColumnName" };
		
            outputColumnDescriptions = new string[] { "Output Acceleration Gs", "Output Lateral Gs" };
            outputColumnNameProperties = new string[] { "OutputAccelerationGsColumnName", "OutputLateralGsColumnName" };

            InitializeColumnArrays();
        }

        #region Public Properties

        [System.Reflection.Obfuscation(Exclude = true)]     //Make sure this property name is not obfuscated because it is accessed via reflection
        public override string PropertiesHelpTopic
        {
            get { return Properties.Resources.GPSAccelerationCalculator_PropertiesHelpTopic; }
        }
        [System.Reflection.Obfuscation(Exclude = true)]     //Make sure this property name is not obfuscated because it is accessed via reflection
        public override string FriendlyName
        {
            get { return Properties.Resources.GPSAccelerationCalculator_FriendlyName; }
        }

        #endregion

        #region Public Methods

        public override void CloneFrom(Calculator orig)
		{
			base.CloneFrom(orig);

			// Throws InvalidCastException if orig is not a GPSAccelerationCalculator. The computed
			// arrays are not copied, so the clone needs Initialize before it returns data.
			GPSAccelerationCalculator origAsMyType = (GPSAccelerationCalculator)orig;

			inputUnit = origAsMyType.inputUnit;
		}

		
		public override void DeSerialize(XPathNavigator calculatorNode)
		{
			base.DeSerialize(calculatorNode);

			string inputUnitString = XMLTools.GetRequiredStringAttribute(calculatorNode, INPUT_UNIT_ATTRIBUTE_NAME);
            try
            {
                // Parsing ignores case, so "mph" loads as MPH. Numeric strings such as "1" also
                // parse, even to values outside the defined members.
                inputUnit = (SpeedUnit)Enum.Parse(typeof(SpeedUnit), inputUnitString, true);
            }
            catch (Exception)
            {
                throw new Exception("Invalid input unit string '" + inputUnitString + "'");
            }
		}
		
		
		public override void Serialize(XmlDocument xmlDoc, XmlNode calculatorNode)
		{
			base.Serialize(xmlDoc, calculatorNode);

			XMLTools.AddAttribute(xmlDoc, calculatorNode, INPUT_UNIT_ATTRIBUTE_NAME, Enum.GetName(typeof(SpeedUnit), inputUnit));
		}
		
		
		public override void Initialize(DataProfile logger)
		{
			base.Initialize(logger);
		
            // Cleared first so that an empty log leaves the getters returning 0 rather than
            // results from an earlier log.
            accelerationGs = null;
            lateralGs = null;

            if (logger.RowCount == 0)
            {
                return;
            }

            //Put velocity x and y values into a data set
            double[] velocityX = new double[logger.RowCount];
            double[] velocityY = new double[logger.RowCount];
            for (int i = 0; i < logger.RowCount; i++)
            {
                double displayedSpeed = logger.GetDataValueAtRowIndex(i, inputColumnIndices[0]);
                // The heading is taken as degrees clockwise from north, so cos gives the north
                // (Y-like) part and sin the east part. The velocity arrays therefore hold north in
                // velocityX and east in velocityY.
                double displayedHeading = logger.GetDataValueAtRowIndex(i, inputColumnIndices[1]) * Math.PI / 180.0;  //Convert degrees to radians

                velocityX[i] = ConvertToMetersPerSecond(displayedSpeed * Math.Cos(displayedHeading));
                velocityY[i] = ConvertToMetersPerSecond(displayedSpeed * Math.Sin(displayedHeading));
            }

            //Figure out starting and stopping points
            //Compute the acceleration and lateral gs
            accelerationGs = new double[logger.RowCount];
            lateralGs = new double[logger.RowCount];
            // Row 0 has no earlier sample to form an interval, so it stays at the array default of
            // 0 rather than NaN.
            for (int i = 1; i < logger.RowCount; i++)
			{
				bool goodIntervalFound = false;

                //Now walk back until we find a time 0.15 seconds earlier
                int prevIndex = i - 1;
				double prevTime = logger.GetDataValueAtRowIndex(prevIndex, logger.TimeColumnIndex);
				double curTime = logger.GetDataValueAtRowIndex(i, logger.TimeColumnIndex);
				double deltaTime = curTime - prevTime;
				// Requires a gap strictly greater than 0.15 s on each side, so that at high sample
				// rates small GPS speed jitter is not divided by tiny time steps. Example: at 10
				// Hz, a row at t=1.0 uses t=0.8 and t=1.2, giving a 0.4 s span.
				if (deltaTime > 0.15)
				{
					goodIntervalFound = true;
				}
				else
				{
                    //Start one previous
                    prevIndex--;
                    // If no earlier row is far enough back (near the start of the log), prevIndex
                    // ends at -1 and the row becomes NaN.
                    for (; prevIndex >= 0; prevIndex--)
                    {
                        prevTime = logger.GetDataValueAtRowIndex(prevIndex, logger.TimeColumnIndex);
                        deltaTime = curTime - prevTime;
                        if (deltaTime > 0.15)
                        {
                            goodIntervalFound = true;
                            break;
                        }
                    }
				}
				
                //Now, if we got a starting time that is good enough, go forward in time 0.15 seconds from the current time
				if (goodIntervalFound)
				{
                    //Reset the loop control variable
                    goodIntervalFound = false;

                    //Save start point
                    int startIndex = prevIndex;

                    //Now walk forward until we find a time 0.15 seconds later
                    int nextIndex = i + 1;
					double nextTime = 0;
					// The last row has no later sample, so goodIntervalFound stays false and the
					// row becomes NaN.
					if (nextIndex < logger.RowCount)
					{
						nextTime = logger.GetDataValueAtRowIndex(nextIndex, logger.TimeColumnIndex);
						deltaTime = nextTime - curTime;
						if (deltaTime > 0.15)
						{
							goodIntervalFound = true;
						}
						else
						{
							//Start one beyond
							nextIndex++;
							for (; nextIndex < logger.RowCount; nextIndex++)
							{
								nextTime = logger.GetDataValueAtRowIndex(nextIndex, logger.TimeColumnIndex);
								deltaTime = nextTime - curTime;
								if (deltaTime > 0.15)
								{
									goodIntervalFound = true;
									break;
								}
							}
						}
					}
					
                    //Now, if we got a stopping time that is good enough, compute acceleration
					if (goodIntervalFound)
					{
                        // The span is measured between the two chosen rows, not 2 * 0.15, so
                        // uneven sample spacing is handled.
                        double actualDeltaTime = nextTime - prevTime;

                        //Velocity delta is in meters / second
                        double deltaVelocityX = velocityX[nextIndex] - velocityX[startIndex];
						double deltaVelocityY = velocityY[nextIndex] - velocityY[startIndex];
						
                        //Accelleration in meters / second^2
                        double accelerationX = deltaVelocityX / actualDeltaTime;
						double accelerationY = deltaVelocityY / actualDeltaTime;
						
                        //Convert to Gs
                        accelerationGs[i] = accelerationY / 9.80665;
						lateralGs[i] = accelerationX / 9.80665;

                        //Perform rotational transform so that acceleration is measured relative to the vehicle heading
                        double displayedHeading = logger.GetDataValueAtRowIndex(i, inputColumnIndices[1]) * Math.PI / 180.0;  //Convert degrees to radians
                        // Rotates the world-frame acceleration by -heading into the vehicle frame.
                        // Example: heading 0 (north) with 1 m/s^2 along X gives longitudinal 1
                        // m/s^2, which is about 0.102 G.
                        double longitudinalAccel = accelerationX * Math.Cos(-displayedHeading) - accelerationY * Math.Sin(-displayedHeading);
                        double lateralAccel = accelerationX * Math.Sin(-displayedHeading) + accelerationY * Math.Cos(-displayedHeading);

                        accelerationGs[i] = longitudinalAccel / 9.80665;
                        // Sign is flipped so that lateral G follows the sign convention of the
                        // vehicle frame used here.
                        lateralGs[i] = -lateralAccel / 9.80665;

                        // Magnitudes above 3 G are treated as GPS glitches and blanked to NaN
                        // rather than clamped.
                        if (Math.Abs(accelerationGs[i]) > 3.0)
                        {
                            accelerationGs[i] = double.NaN;
                        }
                        if (Math.Abs(lateralGs[i]) > 3.0)
                        {
                            lateralGs[i] = double.NaN;
                        }
					}
				}
				
				// Covers both a missing start and a missing end interval, since goodIntervalFound
				// is reset to false between the two searches.
				if (!goodIntervalFound)
				{
					accelerationGs[i] = double.NaN;
                    lateralGs[i] = double.NaN;
				}
			
			}
		}


        public override Calculator CreateInstance()
		{
			return new GPSAccelerationCalculator();
		}


		public override double GetCurrentValue(DataProfile logger, int calculatorColumnIndex)
		{
            if (0 == calculatorColumnIndex)
            {
                if (accelerationGs == null)
                {
                    return 0;
                }
                // Expects CurrentRow to lie inside the RowCount that was used in the last
                // Initialize; a longer log without re-initializing would index out of range.
                return accelerationGs[logger.CurrentRow];
            }
            else
            {
                if (lateralGs == null)
                {
                    return 0;
                }
                return lateralGs[logger.CurrentRow];
            }
		}


        public override double GetValueAtRowIndex(DataProfile logger, int rowIndex, int calculatorColumnIndex)
        {
            if (0 == calculatorColumnIndex)
            {
                if (accelerationGs == null)
                {
                    return 0;
                }
                return accelerationGs[rowIndex];
            }
            else
            {
                if (lateralGs == null)
                {
                    return 0;
                }
                return lateralGs[rowIndex];
            }
		}

        #endregion

        #region Protected Methods

        protected override void GetPropertyGroups(List<PropertyGroup> propertyGroups)
        {
            base.GetPropertyGroups(propertyGroups);

            PropertyGroup conversionGroup = new PropertyGroup("Conversion Settings");
            propertyGroups.Add(conversionGroup);
            conversionGroup.Properties.Add(new EnumProperty("InputUnit", "Input Unit"));
        }

        #endregion

        #region Private Methods

        private double ConvertToMetersPerSecond(double speed)
        {
            switch (inputUnit)
            {
                case SpeedUnit.MPH:
                    return speed * 0.44704;
                case SpeedUnit.KPH:
                    // Equals 1000/3600. Speeds in any other unit pass through as if already in
                    // m/s.
                    return speed * 0.277777778;
                default:
                    return speed;
            }
        }

		#endregion

        #region Overrides ProfileSectionBase

        [System.Reflection.Obfuscation(Exclude = true)]     //Make sure this property name is not obfuscated because it is accessed via reflection
        public override string XmlNodeName
        {
            get { return Properties.Resources.GPSAccelerationCalculator_XmlNodeName; }
        }

        [System.Reflection.Obfuscation(Exclude = true)]     //Make sure this property name is not obfuscated because it is accessed via reflection
        public override string Description
        {
            get { return Properties.Resources.GPSAccelerationCalculator_Description; }
        }
        #endregion

        #region Private Members

        private const string INPUT_UNIT_ATTRIBUTE_NAME = "inputUnit";
        [System.Reflection.Obfuscation(Exclude = true)]     //Exclude from renaming because view project in design window uses the enumeration names
        public enum SpeedUnit { MPH=0, KPH=1 };
        private SpeedUnit inputUnit = SpeedUnit.MPH;

        private double[] accelerationGs;
        private double[] lateralGs;

        #endregion

        #region Public Properties that work with the Objects tree in the Edit User Module form

        [System.Reflection.Obfuscation(Exclude = true)]     //Make sure this property name is not obfuscated because it is accessed via reflection
        public string InputSpeedColumnName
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

        [System.Reflection.Obfuscation(Exclude = true)]     //Make sure this property name is not obfuscated because it is accessed via reflection
        public string InputHeadingColumnName
        {
            get
            {
                return inputColumnNames[1];
            }
            set
            {
                inputColumnNames[1] = value;
            }
        }

        [System.Reflection.Obfuscation(Exclude = true)]     //Make sure this property name is not obfuscated because it is accessed via reflection
        public string OutputAccelerationGsColumnName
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
        public string OutputLateralGsColumnName
        {
            get
            {
                return outputColumnNames[1];
            }
            set
            {
                outputColumnNames[1] = value;
            }
        }

        [System.Reflection.Obfuscation(Exclude = true)]     //Make sure this property name is not obfuscated because it is accessed via reflection
        public SpeedUnit InputUnit
        {
            get { return inputUnit; }
            set
            {
                inputUnit = value;
            }
        }

        #endregion
    }
}
