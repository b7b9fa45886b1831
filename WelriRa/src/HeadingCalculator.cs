using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using WelriRa.Property;

namespace WelriRa
{
	/// <summary>
	/// Derives a compass heading in degrees (0 = +Y, increasing clockwise toward +X) from
	/// successive GPS X/Y positions. The result is precomputed for all rows in Initialize.
	/// </summary>
	class HeadingCalculator : Calculator
	{
		public HeadingCalculator()
		{
            inputColumnDescriptions = new string[] { "Input GPS Longitude / X", "Input GPS Latitude / Y" };
            inputColumnNameProperties = new string[] { "InputGPSLongitudeColumnName", "InputGPSLatitudeColumnName" };
		
            outputColumnDescriptions = new string[] { "Output Heading" };
            outputColumnNameProperties = new string[] { "OutputHeadingColumnName" };

            InitializeColumnArrays();
        }

        #region Public Properties

        [System.Reflection.Obfuscation(Exclude = true)]     //Make sure this property name is not obfuscated because it is accessed via reflection
        public override string PropertiesHelpTopic
        {
            get { return Properties.Resources.HeadingCalculator_PropertiesHelpTopic; }
        }
        [System.Reflection.Obfuscation(Exclude = true)]     //Make sure this property name is not obfuscated because it is accessed via reflection
        public override string FriendlyName
        {
            get { return Properties.Resources.HeadingCalculator_FriendlyName; }
        }

        #endregion

        #region Public Methods

        public override void CloneFrom(Calculator orig)
		{
			base.CloneFrom(orig);

			// The cast only checks the type; this calculator has no settings of its own to copy.
			HeadingCalculator origAsMyType = (HeadingCalculator)orig;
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

            //Initialize
            //-Delete old data
            //-If there's nothing to parse, return
            //-Allocate new array for computed heading
            //-Define heading at first data point as NaN
            //-Define heading at last data point as NaN
            values = null;
            // With no GPS XY data, values stays null and the getters return 0.
            if (logger.RowCount == 0 || !logger.HasGpsXYData)
            {
                return;
            }
            values = new double[logger.RowCount];
            values[0] = double.NaN;
            // With a single row this overwrites the same element; the fill passes below then set
            // it to 0.0 because no good value exists.
            values[logger.RowCount-1] = double.NaN;

            //Compute heading
            //-Go from data point 1 to data point n-2  (skip first and last)
            //-Get position values for points before, current and after
            //-Compute heading to current point from point before and from this point towards next point
            //-If either of these are not valid (NaN), set our current heading to the good value, or NaN if both are not valid
            //-Otherwise, average the two headings
            for (int i = 1; i < logger.RowCount-1; i++)
            {
                //Get position values
                double prevX = logger.GetDataValueAtRowIndex(i - 1, logger.GpsXColumnIndex);
                double prevY = logger.GetDataValueAtRowIndex(i - 1, logger.GpsYColumnIndex);
                double curX = logger.GetDataValueAtRowIndex(i, logger.GpsXColumnIndex);
                double curY = logger.GetDataValueAtRowIndex(i, logger.GpsYColumnIndex);
                double nextX = logger.GetDataValueAtRowIndex(i + 1, logger.GpsXColumnIndex);
                double nextY = logger.GetDataValueAtRowIndex(i + 1, logger.GpsYColumnIndex);

                // The heading at a row is the average of the incoming and outgoing segment
                // headings, which smooths single-segment noise.
                double angle1 = ComputeAngle(prevX, prevY, curX, curY);
                double angle2 = ComputeAngle(curX, curY, nextX, nextY);

                if (double.IsNaN(angle1) && double.IsNaN(angle2))
                {
                    values[i] = double.NaN;
                }
                else if (double.IsNaN(angle1))
                {
                    values[i] = angle2;
                }
                else if (double.IsNaN(angle2))
                {
                    values[i] = angle1;
                }
                else
                { 
                    //Compute difference between angle1 and angle2
                    double angleDiff = 0;
                    // Measures the gap between the two headings without considering wrap-around;
                    // wrap-around is handled by the branch below.
                    if (angle2 >= angle1)
                    {
                        angleDiff = angle2 - angle1;
                    }
                    else
                    {
                        angleDiff = angle1 - angle2;
                    }

                    //For angle differences that are small, average them
                    if (angleDiff <= 180)
                    {
                        values[i] = (angle1 + angle2) / 2.0;
                    }
                    else
                    {
                        //Otherwise, the angles lie on both sides of north, so average across the wrap-around
                        values[i] = ((angle1 + angle2 + 360.0) / 2.0) % 360.0;
                    }
                }
            }

            //Fill invalid values
            //-Walk forward over the invalid values at the start of the array, keeping track of the highest index iFwdBadOut and the first good value outFirstGood
            //-Copy the first good value backwards over them
            //-Then walk over the array, copying the last good value into any invalid values encountered
            int iFwdBadOut = -1;
            double outFirstGood = 0.0;
            // Leading NaNs (always including row 0) take the first valid heading. If none exists,
            // all rows become 0.0.
            for (int i = 0; i < logger.RowCount; i++)
            {
                if (double.IsNaN(values[i]) || double.IsInfinity(values[i]))
                {
                    iFwdBadOut = i;
                }
                else
                {
                    outFirstGood = values[i];
                    break;
                }
            }
            for (int i = 0; i <= iFwdBadOut; i++)
            {
                values[i] = outFirstGood;
            }

            double outLastGood = 0.0;
            // Trailing and interior gaps, such as stationary stretches where positions repeat,
            // hold the last valid heading. Row 0 is always valid by this point, so 0.0 is only
            // used when no valid value exists at all.
            for (int i = 0; i < logger.RowCount; i++)
            {
                if (double.IsNaN(values[i]) || double.IsInfinity(values[i]))
                {
                    values[i] = outLastGood;
                }
                else
                {
                    outLastGood = values[i];
                }
            }

		}


        public override Calculator CreateInstance()
		{
			return new HeadingCalculator();
		}


		public override double GetCurrentValue(DataProfile logger, int calculatorColumnIndex)
		{
            if (null == values)
            {
                return 0;
            }
            return values[logger.CurrentRow];
		}


		public override double GetValueAtRowIndex(DataProfile logger, int rowIndex, int calculatorColumnIndex)
		{
            if (null == values)
            {
                return 0;
            }
            return values[rowIndex];
        }

        #endregion

        #region Protected Methods

        protected override void GetPropertyGroups(List<PropertyGroup> propertyGroups)
        {
            base.GetPropertyGroups(propertyGroups);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Returns NaN when either delta is zero. This skips divide-by-zero, but also discards
        /// exactly north/south or east/west segments along with stationary ones.
        /// </summary>
        private double ComputeAngle(double prevX, double prevY, double curX, double curY)
        {
            double deltaX = (curX - prevX);
            double deltaY = (curY - prevY);

            double ret = 0;
            if (deltaX == 0 || deltaY == 0)
            {
                ret = double.NaN;
            }
            else
            {
                // Atan only covers -90..90, so the sign of deltaX picks the half circle. Example:
                // deltaX=1, deltaY=1 gives 45, which becomes heading 45. deltaX=-1, deltaY=1 gives
                // -45, which becomes 270+45 = 315.
                ret = (Math.Atan(deltaY / deltaX)) * 180.0 / Math.PI;

                if (deltaX > 0)  // 0~180
                {
                    ret = 90.0 - ret;  // convert from -90~90 degree range to heading (0 to 180 range)
                }
                else
                {  // 180~360
                    ret = 270 - ret;  // convert from -90~90 degree range to heading, (180 to 360 range)
                }
            }

            return ret;
        }

        #endregion

        #region Overrides ProfileSectionBase

        [System.Reflection.Obfuscation(Exclude = true)]     //Make sure this property name is not obfuscated because it is accessed via reflection
        public override string XmlNodeName
        {
            get { return Properties.Resources.HeadingCalculator_XmlNodeName; }
        }

        [System.Reflection.Obfuscation(Exclude = true)]     //Make sure this property name is not obfuscated because it is accessed via reflection
        public override string Description
        {
            get { return Properties.Resources.HeadingCalculator_Description; }
        }
        #endregion

        #region Public Properties that work with the Objects tree in the Edit User Module form

        [System.Reflection.Obfuscation(Exclude = true)]     //Make sure this property name is not obfuscated because it is accessed via reflection
        public string InputGPSLongitudeColumnName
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
        public string InputGPSLatitudeColumnName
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
        public string OutputHeadingColumnName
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

        #endregion

        #region Private Members

        private double[] values;

        #endregion

    }
}
