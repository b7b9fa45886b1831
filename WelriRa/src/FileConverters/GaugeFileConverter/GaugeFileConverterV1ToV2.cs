/*
 * Upgrades a gauge XML file from version 1 to version 2. It loads the file, sets the version
 * attribute on the Gauge element and then visits each Input child of Inputs. Each old type
 * attribute is swapped for category and name attributes taken from a fixed table, plus a
 * fromFastestLapSamePos flag. Only the two-argument ConvertFile works; the gauge stack reaches it
 * by passing no template.
 */
namespace WelriRa.FileConverters.GaugeFileConverter
{
  using System;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.Reflection;
  using System.Xml;

  /// <summary>
  /// Stateless apart from a fixed lookup table, so one instance is reused for every conversion.
  /// </summary>
  internal class GaugeFileConverterV1ToV2 : FileConverter
  {
    #region Private Types

    /// <summary>
    /// The member names are the strings stored in the type attribute of version 1 files, because
    /// Enum.Parse matches by name. Every member needs an entry in dataTypeMap or the lookup after
    /// parsing throws.
    /// </summary>
    [Obfuscation(Exclude = true)]
    private enum InputType
    {
      Time,
      MPH,
      KPH,
      Gear,
      RPM,
      LateralGs,
      AccelerationGs,
      Throttle,
      Brake,
      GpsX,
      GpsY,
      Altitude,
      Heading,
      WheelSpeed,
      Voltage,
      LapCount,
      LapNumber,
      LapTime,
      PrevLapTime,
      SplitNumber,
      SplitTime,
      PrevSplitTime,
      SameSplitPrevLapTime,
      FastestLapNumber,
      FastestLapTime,
      FastLapSamePosTimeDiff,
      /// <summary>
      /// The fallback used when a type attribute is missing or cannot be parsed.
      /// </summary>
      Other
    }

    #endregion Private Types

    #region Public Methods

    /// <summary>
    /// Gauge files have no template form, so this overload is not supported.
    /// </summary>
    public override void ConvertFile(String sourceFilename, String destFilename, bool template)
    {
      throw new NotImplementedException("Wrong ConvertFile() method called.");
    }

    /// <summary>
    /// Reads sourceFilename and writes destFilename, both supplied by the stack, so the source file
    /// is left unchanged.
    /// </summary>
    public override void ConvertFile(String sourceFilename, String destFilename)
    {
      // Load the old file.
      XmlDocument xmlDoc = XMLTools.LoadXmlDocSafely(sourceFilename);

      // Update version attribute in top level node.
      XmlNode gaugeNode = XMLTools.GetFirstChildXmlNode(xmlDoc, GAUGE_NODE_NAME);
      // A negative index means the attribute is absent, which the next branch relies on.
      int versionAttIndex = XMLTools.GetAttributeIndex(gaugeNode.Attributes, VERSION_ATTRIBUTE_NAME);
      if (versionAttIndex >= 0)
      {
        // An existing version attribute is overwritten in place, so its position among the
        // attributes is kept.
        gaugeNode.Attributes[versionAttIndex].Value = DEST_FILE_VERSION.ToString();
      }
      else
      {
        // Files without a version attribute get one, so the next converter in the chain can count
        // on finding it.
        XMLTools.AddAttribute(xmlDoc, gaugeNode, VERSION_ATTRIBUTE_NAME, DEST_FILE_VERSION);
      }

      // Update data types.
      XmlNode inputsNode = XMLTools.GetFirstChildXmlNode(gaugeNode, INPUTS_NODE_NAME);
      // A missing Inputs element is added empty, so every version 2 file has one.
      if (inputsNode == null)
      {
        XMLTools.AddSubNode(xmlDoc, gaugeNode, INPUTS_NODE_NAME);
      }
      else
      {
        // Only Input children are converted; any other child node is left as it was.
        foreach (XmlNode inputNode in inputsNode.ChildNodes)
        {
          if (inputNode.Name.Equals(INPUT_NODE_NAME))
          {
            // Read the OLD InputType value and 
            // use the map to get the new corresponding data type.
            InputType inputType = InputType.Other;
            // The old type attribute is read and then removed whether or not it parses, so no type
            // attribute survives into version 2.
            int typeIndex = XMLTools.GetAttributeIndex(inputNode.Attributes, INPUT_TYPE_ATTRIBUTE_NAME);
            if (typeIndex >= 0)
            {
              string inputTypeStr = inputNode.Attributes[typeIndex].Value;
              // Removing before parsing means even an unreadable value is dropped rather than left
              // behind.
              inputNode.Attributes.RemoveAt(typeIndex);
              try
              {
                // The default Enum.Parse overload is case-sensitive, so "mph" is not matched and
                // the input falls back to Other.
                inputType = (InputType)Enum.Parse(typeof(InputType), inputTypeStr);
              }
              catch
              {
                // The failure is only traced; the input keeps the Other type and conversion goes
                // on.
                Trace.WriteLine("Unknown input type '" + inputTypeStr + "' in old gauge file '" + sourceFilename + "'");
              }
            }

            // For example, a type of "RPM" gives the category "Engine, Transmission" and the name
            // "Engine RPM".
            DataProfileManager.DataType dataType = this.dataTypeMap[inputType];

            // Add new attributes.
            XMLTools.AddAttribute(xmlDoc, inputNode, INPUT_CATEGORY_ATTRIBUTE_NAME, dataType.Category);
            XMLTools.AddAttribute(xmlDoc, inputNode, INPUT_NAME_ATTRIBUTE_NAME, dataType.Name);
            // Every converted input starts with this flag set to false.
            XMLTools.AddAttribute(xmlDoc, inputNode, INPUT_FROM_FASTEST_LAP_SAME_POS_ATTRIBUTE_NAME, false);
          }
        }
      }

      // Save the result.
      XMLTools.SaveDocSafely(xmlDoc, destFilename);
    }

    #endregion Public Methods

    #region Private Fields

    // Version
    private const int SOURCE_FILE_VERSION = 1;
    /// <summary>
    /// Written into the version attribute; it must equal this converter's index in
    /// GaugeFileConverterStack plus two, which is 2 for index 0.
    /// </summary>
    private const int DEST_FILE_VERSION = 2;

    // Constant names
    private const string GAUGE_NODE_NAME = "Gauge";
    private const string VERSION_ATTRIBUTE_NAME = "version";
    private const string INPUTS_NODE_NAME = "Inputs";
    private const string INPUT_NODE_NAME = "Input";
    private const string INPUT_TYPE_ATTRIBUTE_NAME = "type";
    private const string INPUT_CATEGORY_ATTRIBUTE_NAME = "category";
    private const string INPUT_NAME_ATTRIBUTE_NAME = "name";
    private const string INPUT_FROM_FASTEST_LAP_SAME_POS_ATTRIBUTE_NAME = "fromFastestLapSamePos";

    /// <summary>
    /// Maps each old input type to a category and name pair. MPH and KPH both map to Speed, so the
    /// unit is not kept. SameSplitPrevLapTime maps to the same Generic Other pair as Other. Every
    /// entry passes true as the third argument.
    /// </summary>
    private Dictionary<InputType, DataProfileManager.DataType> dataTypeMap = new Dictionary<InputType, DataProfileManager.DataType>
                                                                             {
                                                                               {InputType.Time, new DataProfileManager.DataType("<Required>", "Data Running Time, Seconds", true)},
                                                                               {InputType.MPH, new DataProfileManager.DataType("Velocity", "Speed", true)},
                                                                               {InputType.KPH, new DataProfileManager.DataType("Velocity", "Speed", true)},
                                                                               {InputType.Gear, new DataProfileManager.DataType("Engine, Transmission", "Gear", true)},
                                                                               {InputType.RPM, new DataProfileManager.DataType("Engine, Transmission", "Engine RPM", true)},
                                                                               {InputType.LateralGs, new DataProfileManager.DataType("G-Forces", "Lateral Gs", true)},
                                                                               {InputType.AccelerationGs, new DataProfileManager.DataType("G-Forces", "Acceleration Gs", true)},
                                                                               {InputType.Throttle, new DataProfileManager.DataType("Steering, Throttle, Brakes", "Throttle Position", true)},
                                                                               {InputType.Brake, new DataProfileManager.DataType("Steering, Throttle, Brakes", "Brake Position", true)},
                                                                               {InputType.GpsX, new DataProfileManager.DataType("Positional", "Longitude / X Position", true)},
                                                                               {InputType.GpsY, new DataProfileManager.DataType("Positional", "Latitude / Y Position", true)},
                                                                               {InputType.Altitude, new DataProfileManager.DataType("Positional", "Altitude / Z Position", true)},
                                                                               {InputType.Heading, new DataProfileManager.DataType("Positional", "Heading", true)},
                                                                               {InputType.WheelSpeed, new DataProfileManager.DataType("Velocity", "Wheel Speed Combined All", true)},
                                                                               {InputType.Voltage, new DataProfileManager.DataType("Engine, Transmission", "Battery Voltage", true)},
                                                                               {InputType.LapCount, new DataProfileManager.DataType("<Calculated, Lap-Related>", "Total Lap Count", true)},
                                                                               {InputType.LapNumber, new DataProfileManager.DataType("<Calculated, Lap-Related>", "Current Lap #", true)},
                                                                               {InputType.LapTime, new DataProfileManager.DataType("<Calculated, Lap-Related>", "Current Lap Time", true)},
                                                                               {InputType.PrevLapTime, new DataProfileManager.DataType("<Calculated, Lap-Related>", "Previous Lap Time", true)},
                                                                               {InputType.SplitNumber, new DataProfileManager.DataType("<Calculated, Lap-Related>", "Current Segment #", true)},
                                                                               {InputType.SplitTime, new DataProfileManager.DataType("<Calculated, Lap-Related>", "Current Segment Time", true)},
                                                                               {InputType.PrevSplitTime, new DataProfileManager.DataType("<Calculated, Lap-Related>", "Previous Segment Time", true)},
                                                                               {InputType.SameSplitPrevLapTime, new DataProfileManager.DataType("Generic", "Other", true)},
                                                                               {InputType.FastestLapNumber, new DataProfileManager.DataType("<Calculated, Lap-Related>", "Fastest Lap, #", true)},
                                                                               {InputType.FastestLapTime, new DataProfileManager.DataType("<Calculated, Lap-Related>", "Fastest Lap, Time", true)},
                                                                               {InputType.FastLapSamePosTimeDiff, new DataProfileManager.DataType("<Calculated, Lap-Related>", "Fastest Lap, Same Pos, Time Diff", true)},
                                                                               {InputType.Other, new DataProfileManager.DataType("Generic", "Other", true)}
                                                                             };

    #endregion Private Fields
  }
}
