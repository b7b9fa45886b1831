/*
 * Turns two position columns into a running distance travelled from the first row. Initialize
 * walks every row once and stores each point with its cumulative distance in a per-row cache. Feet
 * and Meters inputs add straight-line steps, while Degrees treats the columns as longitude and
 * latitude and adds great-circle steps in feet. GetCurrentValue and GetValueAtRowIndex read the
 * cache and pass the stored figure through ConvertValue into the chosen output unit. The two unit
 * settings round-trip through XML attributes and through the InputUnit and OutputUnit properties
 * that the Conversion Settings group edits.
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
    class DistanceTravelledCalculator : Calculator
    {
        private const string INPUT_UNIT_ATTRIBUTE_NAME = "inputUnit";
        private const string OUTPUT_UNIT_ATTRIBUTE_NAME = "outputUnit";

        [Obfuscation(Exclude = true)]
        public enum DistanceUnit { Feet, Meters, Degrees };

        DistanceUnit inputUnit;
        DistanceUnit outputUnit;

        /// <summary>
        /// One row's position plus the distance summed from row 0 up to that row, held in input
        /// units, or in feet for Degrees.
        /// </summary>
        private class CacheEntry
        {
            public double x;
            public double y;
            public double distance;
            public CacheEntry() { }
        }

        CacheEntry[] cachedValues;

        public DistanceTravelledCalculator()
        {
            // The two input slots hold X then Y; in Degrees mode Initialize reads the X column as
            // longitude and the Y column as latitude.
            inputColumnDescriptions = new string[2]
            {
                "Input GPS Longitude / X",
                "Input GPS Latitude / Y",
            };

            inputColumnNameProperties = new string[2]
            {
                "InputGPSXColumnName",
                "InputGPSYColumnName",
            };

            outputColumnDescriptions = new string[1]
            {
                "Output Distance",
            };

            outputColumnNameProperties = new string[1]
            {
                "OutputDistanceColumnName",
            };

            InitializeColumnArrays();
        }

        [Obfuscation(Exclude = true)]
        public override String PropertiesHelpTopic
        {
            get { return Properties.Resources.DistanceTravelledCalculator_PropertiesHelpTopic; }
        }

        [Obfuscation(Exclude = true)]
        public override String FriendlyName
        {
            get { return Properties.Resources.DistanceTravelledCalculator_FriendlyName; }
        }

        [Obfuscation(Exclude = true)]
        public override string XmlNodeName
        {
            get { return Properties.Resources.DistanceTravelledCalculator_XmlNodeName; }
        }

        [Obfuscation(Exclude = true)]
        public override String Description
        {
            get { return Properties.Resources.DistanceTravelledCalculator_Description; }
        }

        public override void CloneFrom(Calculator orig)
        {
            base.CloneFrom(orig);
            // Throws InvalidCastException if orig is another Calculator type.
            DistanceTravelledCalculator z = (DistanceTravelledCalculator)orig;
            inputUnit = z.inputUnit;
            outputUnit = z.outputUnit;
        }

        public override void DeSerialize(XPathNavigator calculatorNode)
        {
            base.DeSerialize(calculatorNode);

            String iuStr = XMLTools.GetRequiredStringAttribute(calculatorNode, INPUT_UNIT_ATTRIBUTE_NAME);
            String ouStr = XMLTools.GetRequiredStringAttribute(calculatorNode, OUTPUT_UNIT_ATTRIBUTE_NAME);

            try
            {
                // Parsing ignores case, so "meters" loads as Meters. Any failure is rethrown as a
                // plain Exception naming the bad string, and the original exception is not kept.
                inputUnit = (DistanceUnit)Enum.Parse(typeof(DistanceUnit), iuStr, true);
            }
            catch (Exception)
            {
                throw new Exception("Invalid input unit string '" + iuStr + "'");
            }

            try
            {
                outputUnit = (DistanceUnit)Enum.Parse(typeof(DistanceUnit), ouStr, true);
            }
            catch (Exception)
            {
                throw new Exception("Invalid output unit string '" + ouStr + "'");
            }
        }

        public override void Serialize(XmlDocument xmlDoc, XmlNode calculatorNode)
        {
            base.Serialize(xmlDoc, calculatorNode);

            // Enum.GetName writes the member name, e.g. Feet, which DeSerialize parses back.
            XMLTools.AddAttribute(xmlDoc, calculatorNode, INPUT_UNIT_ATTRIBUTE_NAME, Enum.GetName(typeof(DistanceUnit), inputUnit));
            XMLTools.AddAttribute(xmlDoc, calculatorNode, OUTPUT_UNIT_ATTRIBUTE_NAME, Enum.GetName(typeof(DistanceUnit), outputUnit));
        }

        public override void Initialize(DataProfile logger)
        {
            base.Initialize(logger);

            // Cleared first so a profile lacking either input column or any rows keeps no cache
            // from an earlier profile, and both getters then return 0.
            cachedValues = null;

            if (inputColumnIndices[0] < 0 || inputColumnIndices[1] < 0)
            {
                return;
            }

            if (logger.RowCount <= 0)
            {
                return;
            }

            // The cache has one entry per row and is rebuilt in full on every Initialize, so
            // changed data shows up only after another Initialize.
            cachedValues = new CacheEntry[logger.RowCount];

            cachedValues[0] = new CacheEntry();
            cachedValues[0].x = logger.GetDataValueAtRowIndex(0, inputColumnIndices[0]);
            cachedValues[0].y = logger.GetDataValueAtRowIndex(0, inputColumnIndices[1]);
            cachedValues[0].distance = 0;

            for (int i = 1; i < logger.RowCount; ++i)
            {
                cachedValues[i] = new CacheEntry();

                cachedValues[i].x = logger.GetDataValueAtRowIndex(i, inputColumnIndices[0]);
                cachedValues[i].y = logger.GetDataValueAtRowIndex(i, inputColumnIndices[1]);

                // Feet and Meters are planar: each step is the Euclidean distance between
                // consecutive points, e.g. going from (0,0) to (3,4) adds 5 to the running total.
                if (inputUnit != DistanceUnit.Degrees)
                {
                    double xDist = cachedValues[i].x - cachedValues[i - 1].x;
                    double yDist = cachedValues[i].y - cachedValues[i - 1].y;

                    cachedValues[i].distance = cachedValues[i - 1].distance + Math.Sqrt((xDist * xDist) + (yDist * yDist));
                }
                else
                {
                    // Degrees mode applies the spherical law of cosines to latitude (Y) and
                    // longitude (X); dividing by 57.2958 turns degrees into radians.
                    double lat1 = cachedValues[i - 1].y;
                    double lat2 = cachedValues[i].y;

                    double lon1 = cachedValues[i - 1].x;
                    double lon2 = cachedValues[i].x;

                    // Example: two points on latitude 0 and one degree of longitude apart give
                    // Acos(cos 0.017453) = 0.017453. Times 3963.0 that is about 69.17, and times
                    // 5280 about 365,200 feet.
                    double distance = 3963.0 * Math.Acos((Math.Sin(lat1 / 57.2958) * Math.Sin(lat2 / 57.2958)) + (Math.Cos(lat1 / 57.2958) * Math.Cos(lat2 / 57.2958) * Math.Cos((lon2 / 57.2958) - (lon1 / 57.2958))));
                    distance *= 5280; // convert to feet
                    // Rounding can push the Acos argument just above 1 for identical or very close
                    // points, which yields NaN. Treating that step as 0 stops NaN from spreading
                    // into the running total of every later row.
                    if (Double.IsNaN(distance))
                    {
                        distance = 0;
                    }

                    cachedValues[i].distance = cachedValues[i - 1].distance + distance;
                }
            }
        }

        public override Calculator CreateInstance()
        {
            return new DistanceTravelledCalculator();
        }

        public override double GetCurrentValue(DataProfile logger, int calculatorColumnIndex)
        {
            if (cachedValues == null)
            {
                return 0;
            }

            // CurrentRow indexes the cache directly, so it must lie within the RowCount captured
            // at Initialize.
            return ConvertValue(cachedValues[logger.CurrentRow].distance);
        }

        public override double GetValueAtRowIndex(DataProfile logger, int rowIndex, int calculatorColumnIndex)
        {
            if (cachedValues == null)
            {
                return 0;
            }

            return ConvertValue(cachedValues[rowIndex].distance);
        }

        protected override void GetPropertyGroups(List<PropertyGroup> propertyGroups)
        {
            base.GetPropertyGroups(propertyGroups);

            PropertyGroup conversionSettings = new PropertyGroup("Conversion Settings");
            propertyGroups.Add(conversionSettings);

            conversionSettings.Properties.Add(new EnumProperty("InputUnit", "Input Unit"));
            conversionSettings.Properties.Add(new EnumProperty("OutputUnit", "Output Unit"));
        }

        /// <summary>
        /// The cache holds input units for Feet and Meters but feet for Degrees, so Degrees
        /// converts exactly like Feet. For example, 365,200 feet with Meters output gives about
        /// 111,313 meters, and same-unit pairs return the value unchanged.
        /// </summary>
        private double ConvertValue(double distance)
        {
            switch (inputUnit)
            {
                // convert from feet
                case DistanceUnit.Feet:
                    switch (outputUnit)
                    {
                        case DistanceUnit.Feet:
                            return distance;
                        case DistanceUnit.Meters:
                            return distance * 0.30480;
                    }
                    break;

                // convert from meters
                case DistanceUnit.Meters:
                    switch (outputUnit)
                    {
                        case DistanceUnit.Feet:
                            return distance * 3.28083990;
                        case DistanceUnit.Meters:
                            return distance;
                    }
                    break;

                // convert from degrees (distance is already in feet)
                case DistanceUnit.Degrees:
                    switch (outputUnit)
                    {
                        case DistanceUnit.Feet:
                            return distance;
                        case DistanceUnit.Meters:
                            return distance * 0.30480;
                    }
                    break;
            }

            return 0;
        }

        /// <summary>
        /// These expose the base class's column-name arrays at fixed positions, matching the names
        /// listed in the constructor's ...ColumnNameProperties arrays.
        /// </summary>
        [Obfuscation(Exclude = true)]
        public string InputGPSXColumnName
        {
            get { return inputColumnNames[0]; }
            set { inputColumnNames[0] = value; }
        }

        [Obfuscation(Exclude = true)]
        public string InputGPSYColumnName
        {
            get { return inputColumnNames[1]; }
            set { inputColumnNames[1] = value; }
        }

        [Obfuscation(Exclude = true)]
        public string OutputDistanceColumnName
        {
            get { return outputColumnNames[0]; }
            set { outputColumnNames[0] = value; }
        }

        [Obfuscation(Exclude = true)]
        public DistanceUnit InputUnit
        {
            get { return inputUnit; }
            set { inputUnit = value; }
        }

        [Obfuscation(Exclude = true)]
        public DistanceUnit OutputUnit
        {
            get { return outputUnit; }
            set { outputUnit = value; }
        }
    }
}
