/*
 * Converts a pair of longitude/latitude columns into planar x and y values, computed per row on
 * request rather than cached. Two projections are offered. Old multiplies degrees by the
 * per-degree lengths in longlen and latlen, which GetLatitudeLongitudeScalar derives from the
 * middle row or SetLatitudeLongitudeScalar sets directly. SphericalMercator projects with a fixed
 * Earth radius. Both paths produce meters, which ConvertValue scales to the chosen output unit,
 * and output column 0 is x from longitude while any other index is y.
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
   /// Takes columns of degree latitudes and longitudes, converts them to
   /// cartesian x and y values, measured in feet, meters, or miles.
   /// </summary>
   class DegreesToCartesianConverter : Calculator
   {
      private const string INPUT_UNIT_ATTRIBUTE_NAME = "inputUnit";
      private const string OUTPUT_UNIT_ATTRIBUTE_NAME = "outputUnit";
      private const string ALGORITHM_ATTRIBUTE_NAME = "algorithm";

      /// <summary>
      /// Supported input units
      /// </summary>
      [Obfuscation( Exclude = true )]
      public enum DegreeUnit
      {
         Degrees
      };

      /// <summary>
      /// Supported output units
      /// </summary>
      [Obfuscation( Exclude = true )]
      public enum CartesianUnit
      {
         Feet,
         Meters,
         Miles,
         Kilometers
      };

      [Obfuscation( Exclude = true )]
      public enum Algorithm
      {
         Old,
         SphericalMercator
      };

      /// <summary>
      /// Used only by the SphericalMercator helpers; the Old path relies on longlen and latlen
      /// instead.
      /// </summary>
      private const double radius = 6378137.0; /* meters approximately, varies by 21 km*/
      private const double D2R = (Math.PI/180.0);
      /// <summary>
      /// Halved again in GetSphericalMercatorY to give π/4.
      /// </summary>
      private const double HALF_PI = (Math.PI/2.0);

      private DegreeUnit inputUnit;
      private CartesianUnit outputUnit;

      /// <summary>
      /// Size of 1 degree of longitude in meters
      /// </summary>
      private double longlen = 90741.56992194439;   // default value, should be overwritten by data

      /// <summary>
      /// Size of 1 degree of latitude in meters
      /// </summary>
      private double latlen = 110949.53635770809;   // default value, should be overwritten by data

      /// <summary>
      /// New instances use SphericalMercator, but DeSerialize falls back to Old when the XML has no
      /// algorithm attribute.
      /// </summary>
      private Algorithm algorithm = Algorithm.SphericalMercator;

      /// <summary>
      /// Converts from a latitude and a longitude column to x and y cartesian
      /// </summary>
      public DegreesToCartesianConverter()
      {
         // Index 0 on each side is longitude/X and index 1 is latitude/Y, the order the value
         // methods read inputColumnIndices in.
         inputColumnDescriptions = new string[] {
            "Input GPS Longitude / X",
            "Input GPS Latitude / Y"
         };
         inputColumnNameProperties = new string[] {
            "InputGPSLongitudeColumnName",
            "InputGPSLatitudeColumnName"
         };

         outputColumnDescriptions = new string[] {
            "Output GPS Longitude / X",
            "Output GPS Latitude / Y"
         };
         outputColumnNameProperties = new string[] {
            "OutputGPSXColumnName",
            "OutputGPSYColumnName"
         };

         InitializeColumnArrays();
      }

      /// <summary>
      /// Help topic for the properties of this calculator
      /// </summary>
      [Obfuscation( Exclude = true )]
      public override string PropertiesHelpTopic
      {
         get { return Properties.Resources.DegreesToCartesianConverter_PropertiesHelpTopic; }
      }

      /// <summary>
      /// A friendly name for the calculator to appear in dialog windows, etc.
      /// </summary>
      [Obfuscation( Exclude = true )]
      public override string FriendlyName
      {
         get { return Properties.Resources.DegreesToCartesianConverter_FriendlyName; }
      }

      public override void CloneFrom( Calculator orig )
      {
         base.CloneFrom( orig );
         DegreesToCartesianConverter calculatorTemplate = ( DegreesToCartesianConverter )orig;
         inputUnit = calculatorTemplate.inputUnit;
         outputUnit = calculatorTemplate.outputUnit;
         // The per-degree lengths are not copied, so the clone keeps its own longlen and latlen.
         algorithm = calculatorTemplate.algorithm;
      }

      public override void DeSerialize( XPathNavigator calculatorNode )
      {
         base.DeSerialize( calculatorNode );

         string inputUnitString = XMLTools.GetRequiredStringAttribute( calculatorNode, INPUT_UNIT_ATTRIBUTE_NAME );
         string outputUnitString = XMLTools.GetRequiredStringAttribute( calculatorNode, OUTPUT_UNIT_ATTRIBUTE_NAME );

         // Unlike the unit attributes this one is optional, and its absence selects the Old
         // projection.
         string algorithmString = XMLTools.GetStringAttribute(calculatorNode, ALGORITHM_ATTRIBUTE_NAME, "Old");

         // Each enum is parsed in its own try so the exception names the string that failed;
         // parsing ignores case.
         try
         {
            inputUnit = ( DegreeUnit )Enum.Parse( typeof( DegreeUnit ),
                                                 inputUnitString,
                                                 true );
         }
         catch ( Exception )
         {
            throw new Exception( "Invalid input unit string '" + inputUnitString + "'" );
         }

         try
         {
            outputUnit = ( CartesianUnit )Enum.Parse(typeof(CartesianUnit),
                                                     outputUnitString,
                                                     true);
         }
         catch (Exception)
         {
            throw new Exception("Invalid output unit string '" + outputUnitString + "'");
         }

         try
         {
            algorithm = (Algorithm)Enum.Parse(typeof(Algorithm),
                                                     algorithmString,
                                                     true);
         }
         catch (Exception)
         {
            throw new Exception("Invalid algorithm string '" + algorithmString + "'");
         }
      }

      public override void Serialize( XmlDocument xmlDoc, XmlNode calculatorNode )
      {
         base.Serialize( xmlDoc, calculatorNode );

         // Writing enum names keeps the output readable by the case-insensitive parse in
         // DeSerialize.
         XMLTools.AddAttribute( xmlDoc,
                                calculatorNode,
                                INPUT_UNIT_ATTRIBUTE_NAME,
                                Enum.GetName( typeof( DegreeUnit ),
                                              inputUnit ) );
         XMLTools.AddAttribute(xmlDoc,
                               calculatorNode,
                               OUTPUT_UNIT_ATTRIBUTE_NAME,
                               Enum.GetName(typeof(CartesianUnit),
                                            outputUnit));
         XMLTools.AddAttribute(xmlDoc,
                              calculatorNode,
                              ALGORITHM_ATTRIBUTE_NAME,
                              Enum.GetName(typeof(Algorithm),
                                           algorithm));
      }

      /// <summary>
      /// Gets the value of Latitude[logger.RowCount/2] and uses it to compute
      /// the size of one degree of longitude and latitude in meters.
      /// </summary>
      public void GetLatitudeLongitudeScalar(DataProfile logger, out double longScalar, out double latScalar)
      {
         // Integer division picks the middle row: 5 rows gives row 2 and 1 row gives row 0.
         int halfway = logger.RowCount / 2;
         double longitudeDegrees = logger.GetDataValueAtRowIndex(halfway, inputColumnIndices[0]);
         double latitudeDegrees = logger.GetDataValueAtRowIndex(halfway, inputColumnIndices[1]);

         double latRadians = (Math.PI * latitudeDegrees) / 180.0;

         const double m1 = 111132.92;      //latitude calculation term 1
         const double m2 = -559.82;        //latitude calculation term 2
         const double m3 = 1.175;          //latitude calculation term 3
         const double m4 = -0.0023;        //latitude calculation term 4

         const double p1 = 111412.84;      //longitude calculation term 1
         const double p2 = -93.5;          //longitude calculation term 2
         const double p3 = 0.118;          //longitude calculation term 3

         // A cosine series in latitude; at latitude 0 it gives 111412.84 − 93.5 + 0.118 ≈
         // 111319.46 m per degree of longitude, shrinking toward the poles as cos(lat) does.
         longScalar = (p1 * Math.Cos(latRadians)) +
                      (p2 * Math.Cos(3.0 * latRadians)) +
                      (p3 * Math.Cos(5.0 * latRadians));

         // At latitude 0 this gives 111132.92 − 559.82 + 1.175 − 0.0023 ≈ 110574.27 m per degree
         // of latitude.
         latScalar = m1 + (m2 * Math.Cos(2.0 * latRadians)) +
                     (m3 * Math.Cos(4.0 * latRadians)) +
                     (m4 * Math.Cos(6.0 * latRadians));

         // Stored as well as returned, so every later Old conversion uses these lengths until they
         // are computed or set again.
         latlen = latScalar;
         longlen = longScalar;
      }

      public void SetLatitudeLongitudeScalar(double longScalar, double latScalar)
      {
        longlen = longScalar;
        latlen = latScalar;
      }

      public double GetSphericalMercatorX(double lon)
      {
         // Arc length on the sphere: 1 degree gives 6378137 × 0.0174533 ≈ 111319.5 m.
         double longRadians = (D2R * lon);
         return radius * longRadians;
      }

      public double GetSphericalMercatorY(double lon, double lat)
      {
         double latRadians = (D2R * lat);
         // ln(tan(π/4 + lat/2)) is 0 at the equator and grows without bound as latitude nears ±90.
         return radius * Math.Log(Math.Tan((HALF_PI / 2.0) + (latRadians / 2.0)));
      }

      public override void Initialize( DataProfile logger )
      {
         // Nothing is precomputed; the Old path uses whatever per-degree lengths are stored, or
         // the defaults if none were set.
         base.Initialize( logger );
      }

      public override Calculator CreateInstance()
      {
         return new DegreesToCartesianConverter();
      }

      public override double GetCurrentValue( DataProfile logger, int calculatorColumnIndex )
      {
         if ( Algo == Algorithm.Old )
         {
            if ( calculatorColumnIndex == 0 )
            {
               double longitudeDegrees = logger.GetDataValueAtRowIndex(logger.CurrentRow, inputColumnIndices[0]);
               // For example 0.5° with the default longlen gives about 45370.8 m, which is about
               // 148854 ft when the output unit is Feet.
               double longMeters = longitudeDegrees * longlen;
               return ConvertValue(longMeters);
            }
            else
            {
               double latitudeDegrees = logger.GetDataValueAtRowIndex(logger.CurrentRow, inputColumnIndices[1]);
               double latMeters = latitudeDegrees * latlen;
               return ConvertValue(latMeters);
            }
         }
         else
         {
            double longitudeDegrees = logger.GetDataValueAtRowIndex(logger.CurrentRow, inputColumnIndices[0]);
            double latitudeDegrees = logger.GetDataValueAtRowIndex(logger.CurrentRow, inputColumnIndices[1]);
           
            // Any column index other than 0 is treated as the y output.
            if (calculatorColumnIndex == 0)
            {
               return ConvertValue(GetSphericalMercatorX(longitudeDegrees));
            }
            else
            {
               return ConvertValue(GetSphericalMercatorY(longitudeDegrees, latitudeDegrees));
            }
         }
      }

      public override double GetValueAtRowIndex( DataProfile logger, int rowIndex, int calculatorColumnIndex  )
      {
         // Same computation as GetCurrentValue, but for an explicit row instead of the profile's
         // current one.
         if ( Algo == Algorithm.Old )
         {
            if (calculatorColumnIndex == 0)
            {
               double longitudeDegrees = logger.GetDataValueAtRowIndex(rowIndex, inputColumnIndices[0]);
               double longMeters = longitudeDegrees * longlen;
               return ConvertValue(longMeters);
            }
            else
            {
               double latitudeDegrees = logger.GetDataValueAtRowIndex(rowIndex, inputColumnIndices[1]);
               double latMeters = latitudeDegrees * latlen;
               return ConvertValue(latMeters);
            }
         }
         else
         {
            double longitudeDegrees = logger.GetDataValueAtRowIndex(rowIndex, inputColumnIndices[0]);
            double latitudeDegrees = logger.GetDataValueAtRowIndex(rowIndex, inputColumnIndices[1]);

            if (calculatorColumnIndex == 0)
            {
               return ConvertValue(GetSphericalMercatorX(longitudeDegrees));
            }
            else
            {
               return ConvertValue(GetSphericalMercatorY(longitudeDegrees, latitudeDegrees));
            }
         }
      }

      protected override void GetPropertyGroups( List<PropertyGroup> propertyGroups )
      {
         base.GetPropertyGroups( propertyGroups );

         // InputUnit is not offered, since DegreeUnit has a single value.
         PropertyGroup group = new PropertyGroup( "Conversion Settings" );
         propertyGroups.Add( group );

         group.Properties.Add(new EnumProperty("Algo",
                                               "Projection Algorithm"));

         group.Properties.Add( new EnumProperty( "OutputUnit",
                                                  "Output Unit" ) );
      }

      /// <summary>
      /// Convert meters to the unit being used (feet, miles, meters, or kilometers)
      /// </summary>
      private double ConvertValue( double coordinate )
      {
         // Scales a meter value by fixed factors: feet per meter, 1/1000 for kilometers, and miles
         // per meter.
         switch( outputUnit )
         {
            case CartesianUnit.Feet:
            {
               return coordinate * 3.2808399;
            }
            case CartesianUnit.Meters:
            {
               return coordinate;
            }
            case CartesianUnit.Kilometers:
            {
               return coordinate / 1000.0;
            }
            case CartesianUnit.Miles:
            {
               return coordinate * 0.000621371192;
            }
         }
         // Reached only when outputUnit holds a value outside the four named cases.
         return 0;
      }

      /// <summary>
      /// The root node for a calculator node
      /// </summary>
      [Obfuscation( Exclude = true )]
      public override string XmlNodeName
      {
         get { return Properties.Resources.DegreesToCartesianConverter_XmlNodeName; }
      }

      /// <summary>
      /// A user-displayable description of this particular calculator
      /// </summary>
      [Obfuscation( Exclude = true )]
      public override string Description
      {
         get { return Properties.Resources.DegreesToCartesianConverter_Description; }
      }
      
      [Obfuscation( Exclude = true )]
      public string InputGPSLongitudeColumnName
      {
         set { inputColumnNames[0] = value; }
         get { return inputColumnNames[0]; }
      }

      [Obfuscation( Exclude = true )]
      public string InputGPSLatitudeColumnName
      {
         set { inputColumnNames[1] = value; }
         get { return inputColumnNames[1]; }
      }

      [Obfuscation( Exclude = true )]
      public string OutputGPSXColumnName
      {
         set { outputColumnNames[0] = value; }
         get { return outputColumnNames[0]; }
      }

      [Obfuscation( Exclude = true )]
      public string OutputGPSYColumnName
      {
         set { outputColumnNames[1] = value; }
         get { return outputColumnNames[1]; }
      }

      [Obfuscation(Exclude = true)]
      public Algorithm Algo
      {
         set { algorithm = value; }
         get { return algorithm; }
      }

      [Obfuscation( Exclude = true )]
      public DegreeUnit InputUnit
      {
         set { inputUnit = value; }
         get { return inputUnit; }
      }

      [Obfuscation( Exclude = true )]
      public CartesianUnit OutputUnit
      {
         set { outputUnit = value; }
         get { return outputUnit; }
      }
   }
}
