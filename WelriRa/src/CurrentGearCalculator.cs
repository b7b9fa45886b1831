/*
 * Estimates which gear a vehicle is in at each logged row by comparing the logged speed with the
 * speed each configured gear ratio would give at the logged RPM. Initialize walks every row once
 * and caches the chosen gear number per row in values. GetCurrentValue and GetValueAtRowIndex only
 * read that cache, so Initialize must run on the same data profile before values are requested.
 * Tire diameter, final drive ratio, input unit and up to six gear ratios come from the property
 * editor, from XML or from CloneFrom. GearCount decides which ratio fields the editor enables.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using System.Xml.XPath;
using WelriRa.Property;

namespace WelriRa
{
   class CurrentGearCalculator : Calculator
   {
      private const string INPUT_UNITS_ATTRIBUTE_NAME = "inputUnits";
      private const string OUTPUT_UNITS_ATTRIBUTE_NAME = "outputUnits";
      private const string TIRE_DIAMETER_ATTRIBUTE_NAME = "tireDiameter";
      private const string GEAR_COUNT_ATTRIBUTE_NAME = "gearCount";
      private const string FINAL_DRIVE_RATIO_ATTRIBUTE_NAME = "finalDriveRatio";
      private const string GEAR_1_RATIO_ATTRIBUTE_NAME = "gear1ratio";
      private const string GEAR_2_RATIO_ATTRIBUTE_NAME = "gear2ratio";
      private const string GEAR_3_RATIO_ATTRIBUTE_NAME = "gear3ratio";
      private const string GEAR_4_RATIO_ATTRIBUTE_NAME = "gear4ratio";
      private const string GEAR_5_RATIO_ATTRIBUTE_NAME = "gear5ratio";
      private const string GEAR_6_RATIO_ATTRIBUTE_NAME = "gear6ratio";
      /// <summary>
      /// Fixes the size of gearRatios, the number of slots Initialize tests, and the upper limit of
      /// the GearCount property.
      /// </summary>
      private const int GEAR_COUNT = 6;

      [Obfuscation(Exclude = true)]
      public enum UnitType
      {
         Standard,
         Metric
      }

      /// <summary>
      /// Chooses the speed formula in Initialize; a new instance starts as Standard, the enum's
      /// first value.
      /// </summary>
      private UnitType inputUnit;
      /// <summary>
      /// One gear number per data row, 1-based, with 0 meaning no ratio matched; it stays null
      /// until Initialize runs on a profile that has rows.
      /// </summary>
      private int[] values;
      /// <summary>
      /// Used with the same number whatever the input unit; the speed formulas below treat it as
      /// inches for Standard, as HPAndTorqueCalculator does, and meters for Metric.
      /// </summary>
      private double tireDiameter = 0.6;      // Assumes 0.6 meters (or 2 feet)
      private double finalDriveRatio = 3.7;   // Assumes 3.7 to 1
      /// <summary>
      /// Slots left at 0 are skipped by Initialize, so a new instance with no ratios set reports
      /// gear 0 for every row after the first.
      /// </summary>
      private double[] gearRatios = new double[GEAR_COUNT];
      /// <summary>
      /// Drives only the GearNRatioEnabled flags and is written out by Serialize.
      /// </summary>
      private int gearCount = 4;

      public CurrentGearCalculator()
      {
         // Entries pair by index across these arrays: index 0 is RPM and index 1 is Speed,
         // matching inputColumnIndices[0] and [1] in Initialize and the RPMColumnName and
         // SpeedColumnName properties.
         inputColumnDescriptions = new string[] {
            "RPM" ,
            "Speed"
         };
         inputColumnNameProperties = new string[] {
            "RPMColumnName",
            "SpeedColumnName"
         };


         outputColumnDescriptions = new string[] {
            "Current Gear"
         };
         outputColumnNameProperties = new string[] {
            "CurrentGearColumnName"
            };

         InitializeColumnArrays();
      }

      /// <summary>
      /// Help topic for the properties of this calculator
      /// </summary>
      [Obfuscation(Exclude = true)]
      public override string PropertiesHelpTopic
      {
         get { return Properties.Resources.CurrentGearCalculator_PropertiesHelpTopic; }
      }

      /// <summary>
      /// A friendly name for the calculator to appear in dialog windows, etc.
      /// </summary>
      [Obfuscation(Exclude = true)]
      public override string FriendlyName
      {
         get { return Properties.Resources.CurrentGearCalculator_FriendlyName; }
      }

      /// <summary>
      /// Copies the input unit, gear count, vehicle geometry and ratios from the template.
      /// </summary>
      public override void CloneFrom(Calculator orig)
      {
         base.CloneFrom(orig);
         // The cast throws InvalidCastException if the template is a different calculator type.
         CurrentGearCalculator calculatorTemplate = (CurrentGearCalculator) orig;
         inputUnit = calculatorTemplate.inputUnit;
         gearCount = calculatorTemplate.gearCount;
         tireDiameter = calculatorTemplate.tireDiameter;
         finalDriveRatio = calculatorTemplate.finalDriveRatio;
         // Copies into this instance's own array, so later edits to one calculator's ratios do not
         // change the other's.
         calculatorTemplate.gearRatios.CopyTo(gearRatios, 0);
      }

      public override void DeSerialize(XPathNavigator calculatorNode)
      {
         base.DeSerialize(calculatorNode);
         // Any failure in this block, such as a missing attribute or an unknown unit name,
         // surfaces as the same "Invalid input" exception, and fields assigned before the failure
         // keep their new values.
         try
         {
            string inputUnitString = XMLTools.GetRequiredStringAttribute(calculatorNode, INPUT_UNITS_ATTRIBUTE_NAME);
            // The parse ignores case, so "metric" and "Metric" both load.
            inputUnit = (UnitType) Enum.Parse(typeof(UnitType), inputUnitString, true);
            tireDiameter = XMLTools.GetRequiredDoubleAttribute(calculatorNode, TIRE_DIAMETER_ATTRIBUTE_NAME);
            finalDriveRatio = XMLTools.GetRequiredDoubleAttribute(calculatorNode, FINAL_DRIVE_RATIO_ATTRIBUTE_NAME);
            gearRatios[0] = XMLTools.GetRequiredDoubleAttribute(calculatorNode, GEAR_1_RATIO_ATTRIBUTE_NAME);
            gearRatios[1] = XMLTools.GetRequiredDoubleAttribute(calculatorNode, GEAR_2_RATIO_ATTRIBUTE_NAME);
            gearRatios[2] = XMLTools.GetRequiredDoubleAttribute(calculatorNode, GEAR_3_RATIO_ATTRIBUTE_NAME);
            gearRatios[3] = XMLTools.GetRequiredDoubleAttribute(calculatorNode, GEAR_4_RATIO_ATTRIBUTE_NAME);
            gearRatios[4] = XMLTools.GetRequiredDoubleAttribute(calculatorNode, GEAR_5_RATIO_ATTRIBUTE_NAME);
            gearRatios[5] = XMLTools.GetRequiredDoubleAttribute(calculatorNode, GEAR_6_RATIO_ATTRIBUTE_NAME);
         }
         catch (Exception )
         {
            throw new Exception("Invalid input");
         }
      }

      public override void Serialize(XmlDocument xmlDoc, XmlNode calculatorNode)
      {
         base.Serialize(xmlDoc, calculatorNode);

         XMLTools.AddAttribute(xmlDoc, calculatorNode, INPUT_UNITS_ATTRIBUTE_NAME, inputUnit);

         XMLTools.AddAttribute(xmlDoc, calculatorNode, TIRE_DIAMETER_ATTRIBUTE_NAME, tireDiameter);
         XMLTools.AddAttribute(xmlDoc, calculatorNode, FINAL_DRIVE_RATIO_ATTRIBUTE_NAME, finalDriveRatio);
         XMLTools.AddAttribute(xmlDoc, calculatorNode, GEAR_COUNT_ATTRIBUTE_NAME, gearCount);
         XMLTools.AddAttribute(xmlDoc, calculatorNode, GEAR_1_RATIO_ATTRIBUTE_NAME, gearRatios[0]);
         XMLTools.AddAttribute(xmlDoc, calculatorNode, GEAR_2_RATIO_ATTRIBUTE_NAME, gearRatios[1]);
         XMLTools.AddAttribute(xmlDoc, calculatorNode, GEAR_3_RATIO_ATTRIBUTE_NAME, gearRatios[2]);
         XMLTools.AddAttribute(xmlDoc, calculatorNode, GEAR_4_RATIO_ATTRIBUTE_NAME, gearRatios[3]);
         XMLTools.AddAttribute(xmlDoc, calculatorNode, GEAR_5_RATIO_ATTRIBUTE_NAME, gearRatios[4]);
         XMLTools.AddAttribute(xmlDoc, calculatorNode, GEAR_6_RATIO_ATTRIBUTE_NAME, gearRatios[5]);
      }

      public override void Initialize(DataProfile logger)
      {
         base.Initialize(logger);
         // With no rows, values is left as it was, which is null unless an earlier run filled it.
         if (logger.RowCount <= 0)
         {
            return;
         }

         values = new int[logger.RowCount];
         // Row 0 has no calculation and is always reported as gear 1.
         values[0] = 1;
         for (int rowIndex = 1; rowIndex < logger.RowCount; ++rowIndex)
         {
            int gear = 0;
            // Starting at MaxValue lets the first finite difference win; if the logged speed is
            // NaN every comparison fails and the row gets gear 0.
            double distance = Double.MaxValue;

            for ( int gearIndex = 0 ; gearIndex < GEAR_COUNT; ++gearIndex )
            {
               double testRatio = gearRatios[gearIndex];
               // Unset ratios are 0 and would divide by zero below, so they are not candidates.
               if ( testRatio == 0 )
               {
                  continue;
               }
               double rpm = logger.GetDataValueAtRowIndex(rowIndex, inputColumnIndices[0]);
               double speed = logger.GetDataValueAtRowIndex(rowIndex, inputColumnIndices[1]);

               // Total reduction is final drive times gear ratio; for example 3000 rpm / (3.7 ×
               // 1.0) ≈ 810.8 wheel turns. A final drive of 0 makes this infinite, no difference
               // beats MaxValue, and the row gets gear 0.
               double rotationsPerSecond = rpm / ( finalDriveRatio * testRatio);
               double expectedSpeed = 0;

               double tireCircumference = tireDiameter * Math.PI;

               switch (InputUnit)
               {
                  case UnitType.Standard:
                     {
                        // Inches per minute times the inches-to-miles factor times 60 minutes
                        // gives miles per hour; 811 revolutions of a 75.4 in (24 in diameter) tire
                        // is about 61150 in per minute, about 58 mph.
                        expectedSpeed = rotationsPerSecond * tireCircumference * 0.0000157828283 * 60;
                     }
                     break;
                  // With tire 0.6 m: 810.8 turns × 1.885 m ≈ 1528 m per minute, and × 60 / 1000 ≈
                  // 91.7 km/h.
                  case UnitType.Metric:
                     {
                        expectedSpeed = rotationsPerSecond * tireCircumference * 60 / 1000;
                     }
                     break;
               }

               // Keeps the gear whose expected speed is closest; at 3000 rpm with logged 90 km/h,
               // ratio 1.0 gives 91.7 (gap 1.7) and ratio 1.3 gives 70.5 (gap 19.5), so ratio 1.0
               // wins. The strict < keeps the lower gear on a tie.
               if (Math.Abs(expectedSpeed - speed) < distance)
               {
                  distance = Math.Abs(expectedSpeed - speed);
                  gear = gearIndex + 1;
               }
            }

            // gearIndex + 1 makes the stored value 1-based, so the first ratio slot reports as
            // gear 1.
            values[rowIndex] = gear;
         }
      }

      public override Calculator CreateInstance()
      {
         return new CurrentGearCalculator();
      }

      public override double GetCurrentValue(DataProfile logger, int calculatorColumnIndex)
      {
         // Before Initialize has filled the cache, the output reads 0.
         if (values == null)
         {
            return 0;
         }
         // CurrentRow must fall within the rows counted when Initialize built the array, or the
         // index throws.
         return values[logger.CurrentRow];
      }

      public override double GetValueAtRowIndex(DataProfile logger, int rowIndex, int calculatorColumnIndex)
      {
         if (values == null)
         {
            return 0;
         }
         return values[rowIndex];
      }

      protected override void GetPropertyGroups(List<PropertyGroup> propertyGroups)
      {
         // Base groups come first, so the vehicle settings group appears after them.
         base.GetPropertyGroups(propertyGroups);

         //Vehicle Settings
         PropertyGroup vehicleSettingsGroup = new PropertyGroup("Vehicle Settings");
         // Each property's first argument matches a public property of this class. The gear ratio
         // entries also pass this and a GearNRatioEnabled name, the flags that GearCount's setter
         // announces as changed. Limits of float.MinValue..MaxValue accept zero and negative
         // values, and Initialize skips a zero ratio.
         propertyGroups.Add(vehicleSettingsGroup);

         // InputUnit
         vehicleSettingsGroup.Properties.Add(
            new EnumProperty("InputUnit",
                             "Input Units"));

         // TireDiameter
         vehicleSettingsGroup.Properties.Add(
            new DoubleProperty("TireDiameter",
                               "TireDiameter",
                               float.MinValue,
                               float.MaxValue,
                               1));

         // FinalDriveRatio
         vehicleSettingsGroup.Properties.Add(
            new DoubleProperty("FinalDriveRatio",
                               "Final Drive Ratio",
                               float.MinValue,
                               float.MaxValue,
                               1));

         // GearCount
         vehicleSettingsGroup.Properties.Add(
            new IntProperty("GearCount",
                            "Gear Count",
                            0,
                            GEAR_COUNT,
                            1));
         // Gear1Ratio
         vehicleSettingsGroup.Properties.Add(
            new DoubleProperty("Gear1Ratio",
                               "Gear 1 Ratio",
                               float.MinValue,
                               float.MaxValue,
                               1, this, "Gear1RatioEnabled"));

         // Gear2Ratio
         vehicleSettingsGroup.Properties.Add(
            new DoubleProperty("Gear2Ratio",
                               "Gear 2 Ratio",
                               float.MinValue,
                               float.MaxValue,
                               1, this, "Gear2RatioEnabled"));

         // Gear3Ratio
         vehicleSettingsGroup.Properties.Add(
            new DoubleProperty("Gear3Ratio",
                               "Gear 3 Ratio",
                               float.MinValue,
                               float.MaxValue,
                               1, this, "Gear3RatioEnabled"));

         // Gear4Ratio
         vehicleSettingsGroup.Properties.Add(
            new DoubleProperty("Gear4Ratio",
                               "Gear 4 Ratio",
                               float.MinValue,
                               float.MaxValue,
                               1, this, "Gear4RatioEnabled"));

         // Gear5Ratio
         vehicleSettingsGroup.Properties.Add(
            new DoubleProperty("Gear5Ratio",
                               "Gear 5 Ratio",
                               float.MinValue,
                               float.MaxValue,
                               1, this, "Gear5RatioEnabled"));

         // Gear6Ratio
         vehicleSettingsGroup.Properties.Add(
            new DoubleProperty("Gear6Ratio",
                               "Gear 6 Ratio",
                               float.MinValue,
                               float.MaxValue,
                               1, this, "Gear6RatioEnabled"));
      }

      /// <summary>
      /// The root node for a calculator node
      /// </summary>
      [Obfuscation(Exclude = true)]
      public override string XmlNodeName
      {
         get { return Properties.Resources.CurrentGearCalculator_XmlNodeName; }
      }

      /// <summary>
      /// A user-displayable description of this particular calculator
      /// </summary>
      [Obfuscation(Exclude = true)]
      public override string Description
      {
         get { return Properties.Resources.CurrentGearCalculator_Description; }
      }

      [Obfuscation(Exclude = true)]
      public UnitType InputUnit
      {
         set { this.inputUnit = value; }
         get { return inputUnit; }
      }

      [Obfuscation(Exclude = true)]
      public string RPMColumnName
      {
         set { inputColumnNames[0] = value; }
         get { return inputColumnNames[0]; }
      }

      [Obfuscation(Exclude = true)]
      public string SpeedColumnName
      {
         set { inputColumnNames[1] = value; }
         get { return inputColumnNames[1]; }
      }
      
      [Obfuscation(Exclude = true)]
      public string CurrentGearColumnName
      {
         set { outputColumnNames[0] = value; }
         get { return outputColumnNames[0]; }
      }
      
      [Obfuscation(Exclude = true)]
      public double TireDiameter
      {
         set { tireDiameter = value; }
         get { return tireDiameter; }
      }

      [Obfuscation(Exclude = true)]
      public double FinalDriveRatio
      {
         set { finalDriveRatio = value; }
         get { return finalDriveRatio; }
      }

      [Obfuscation(Exclude = true)]
      public int GearCount
      {
         get { return gearCount; }
         // Notifies all six flags because a single count change can flip any of them, for example
         // going from 4 to 2 disables gears 3 and 4.
         set
         {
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
      public bool Gear1RatioEnabled
      {
         // Gear N is enabled when the count is at least N; a count of 4 enables gears 1–4 and
         // disables 5 and 6.
         get { return gearCount >= 1; }
      }
      [Obfuscation(Exclude = true)]
      public bool Gear2RatioEnabled
      {
         get { return gearCount >= 2; }
      }
      [Obfuscation(Exclude = true)]
      public bool Gear3RatioEnabled
      {
         get { return gearCount >= 3; }
      }
      [Obfuscation(Exclude = true)]
      public bool Gear4RatioEnabled
      {
         get { return gearCount >= 4; }
      }
      [Obfuscation(Exclude = true)]
      public bool Gear5RatioEnabled
      {
         get { return gearCount >= 5; }
      }
      [Obfuscation(Exclude = true)]
      public bool Gear6RatioEnabled
      {
         get { return gearCount == 6; }
      }

      [Obfuscation(Exclude = true)]
      public double Gear1Ratio
      {
         // GearN maps to gearRatios[N-1], the same slot the XML attribute gearNratio uses.
         set { gearRatios[0] = value; }
         get { return gearRatios[0]; }
      }

      [Obfuscation(Exclude = true)]
      public double Gear2Ratio
      {
         set { gearRatios[1] = value; }
         get { return gearRatios[1]; }
      }

      [Obfuscation(Exclude = true)]
      public double Gear3Ratio
      {
         set { gearRatios[2] = value; }
         get { return gearRatios[2]; }
      }

      [Obfuscation(Exclude = true)]
      public double Gear4Ratio
      {
         set { gearRatios[3] = value; }
         get { return gearRatios[3]; }
      }

      [Obfuscation(Exclude = true)]
      public double Gear5Ratio
      {
         set { gearRatios[4] = value; }
         get { return gearRatios[4]; }
      }

      [Obfuscation(Exclude = true)]
      public double Gear6Ratio
      {
         set { gearRatios[5] = value; }
         get { return gearRatios[5]; }
      }
   }
}
