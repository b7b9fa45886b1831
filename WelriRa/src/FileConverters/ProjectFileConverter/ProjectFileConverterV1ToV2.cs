/*
 * Upgrades a project XML file from version 1 to version 2. It stamps the new version on the
 * Project element. Unless the file is a template, it also rewrites each DataFile entry. The old
 * logger type becomes a data profile, copied into a DataProfiles folder beside the project, and
 * the two sync times collapse into one offset. Lap and threshold attributes get defaults, and old
 * SplitNode children are rebuilt as LapSplit elements. Each VideoFile then gets an empty unique
 * id, and each gauge InputMapping column is renamed from its old calculated-column name. Only the
 * overload taking the template flag works.
 */
namespace WelriRa.FileConverters.ProjectFileConverter
{
  using System;
  using System.Reflection;
  using System.Diagnostics;
  using System.Collections.Generic;
  using System.Xml;
  using System.IO;

  internal class ProjectFileConverterV1ToV2 : FileConverter
  {
    #region Private Types

    /// <summary>
    /// Member order must match DataProfileMap: the member's integer value indexes that array, so
    /// the first member picks entry 0 and Other (4) picks the last entry.
    /// </summary>
    [Obfuscation(Exclude = true)]
    private enum DataLoggerType
    {
      G2X,
      Traqmate,
      DL1,
      AiM,
      Other
    }

    /// <summary>
    /// Temporary holder for splits until we write them out.
    /// </summary>
    private class SplitInfo
    {
      /// <summary>
      /// Kept as the raw attribute text and copied to the new element without parsing; a missing
      /// attribute becomes an empty string.
      /// </summary>
      public string name;
      public string number;
      public string x;
      public string y;
    }

    #endregion Private Types

    #region Public Methods

    /// <summary>
    /// Project conversion needs the template flag, so this overload is not supported.
    /// </summary>
    public override void ConvertFile(String sourceFilename, String destFilename)
    {
      throw new NotImplementedException("Wrong ConvertFile() method called.");
    }

    /// <summary>
    /// With template true, only the version attribute changes and the rest of the document is saved
    /// as loaded.
    /// </summary>
    public override void ConvertFile(String sourceFilename, String destFilename, bool template)
    {
      // Load the old file.
      XmlDocument xmlDoc = XMLTools.LoadXmlDocSafely(sourceFilename);
      // The source is the backup written by the stack next to the project, so its directory is the
      // project's directory.
      FileInfo sourceFileInfo = new FileInfo(sourceFilename);

      // Update version attribute in top level node.
      XmlNode projectNode = XMLTools.GetFirstChildXmlNode(xmlDoc, PROJECT_NODE_NAME);
      // A negative index means the attribute is absent; the branch below either overwrites it or
      // adds it.
      int versionAttIndex = XMLTools.GetAttributeIndex(projectNode.Attributes, VERSION_ATTRIBUTE_NAME);
      if (versionAttIndex >= 0)
      {
        projectNode.Attributes[versionAttIndex].Value = DEST_FILE_VERSION.ToString();
      }
      else
      {
        XMLTools.AddAttribute(xmlDoc, projectNode, VERSION_ATTRIBUTE_NAME, DEST_FILE_VERSION);
      }

      // Everything from here to the save expects InputSettings with DataFiles and VideoFiles
      // children, and a GaugeSettings element, to exist under Project.
      if (!template)
      {
        // InputSettings/DataFiles
        XmlNode inputSettingsNode = XMLTools.GetFirstChildXmlNode(projectNode, INPUT_SETTINGS_NODE_NAME);
        // Has no null check, so a project whose InputSettings lacks a DataFiles child stops the
        // conversion with an exception.
        XmlNode dataFilesNode = XMLTools.GetFirstChildXmlNode(inputSettingsNode, DATA_FILES_NODE_NAME);
        foreach (XmlNode dataFileNode in dataFilesNode.ChildNodes)
        {
          if (dataFileNode.Name.Equals(DATA_FILE_NODE_NAME))
          {
            // Set data profile from data type
            DataLoggerType dataLoggerType = DataLoggerType.Other;
            // The type attribute is removed whether or not it parses, so no version 2 DataFile
            // keeps it.
            int dataTypeIndex = XMLTools.GetAttributeIndex(dataFileNode.Attributes, DATA_FILE_TYPE_ATTRIBUTE_NAME);
            if (dataTypeIndex >= 0)
            {
              string dataLoggerTypeStr = dataFileNode.Attributes[dataTypeIndex].Value;
              dataFileNode.Attributes.RemoveAt(dataTypeIndex);
              try
              {
                // The default Enum.Parse overload is case-sensitive; any unmatched or missing
                // value leaves the type as Other.
                dataLoggerType = (DataLoggerType)Enum.Parse(typeof(DataLoggerType), dataLoggerTypeStr);
              }
              catch
              {
                Trace.WriteLine("Unknown input type '" + dataLoggerTypeStr + "' in old gauge file '" + sourceFilename + "'");
              }
            }

            // The enum's integer value indexes DataProfileMap, so Other (4) gives its last entry.
            string sourceProfileName = DataProfileMap[(int)dataLoggerType];
            // This profile is only used below to read StartFinishDistanceThreshold for the new
            // attribute.
            DataProfile profile = DataProfileManager.Singleton.GetProfile(sourceProfileName);
            // Copies the profile once per DataFile. Two DataFiles of the same type get two copies,
            // the second named with a " (1)" suffix, and each DataFile records its own copy's
            // name.
            string newDataProfileName = CopyDataProfileToProjectDir(sourceFileInfo.Directory.FullName, sourceProfileName);

            // Set time offset
            double timeOffset = 0;
            int dataSyncIndex = XMLTools.GetAttributeIndex(dataFileNode.Attributes, DATA_SYNC_TIME_ATTRIBUTE_NAME);
            int mediaSyncIndex = XMLTools.GetAttributeIndex(dataFileNode.Attributes, MEDIA_SYNC_TIME_ATTRIBUTE_NAME);
            // The offset is computed only when both sync times are present; otherwise it stays 0
            // and any single sync attribute is left on the node.
            if (dataSyncIndex >= 0 && mediaSyncIndex >= 0)
            {
              // double.Parse without a format provider uses the current culture, so the stored
              // text must match it.
              double dataSync = double.Parse(dataFileNode.Attributes[dataSyncIndex].Value);
              double mediaSync = double.Parse(dataFileNode.Attributes[mediaSyncIndex].Value);
              // For example, a dataSyncTime of 12.5 and a mediaSyncTime of 2.0 give an offset of
              // 10.5.
              timeOffset = dataSync - mediaSync;


              // Remove old attributes.
              if (dataSyncIndex > mediaSyncIndex)
              {
                // The higher index is removed first because RemoveAt shifts later attributes down.
                // With data at 3 and media at 1, removing 1 first would move the data attribute to
                // 2.
                dataFileNode.Attributes.RemoveAt(dataSyncIndex);
                dataFileNode.Attributes.RemoveAt(mediaSyncIndex);
              }
              else
              {
                dataFileNode.Attributes.RemoveAt(mediaSyncIndex);
                dataFileNode.Attributes.RemoveAt(dataSyncIndex);
              }
            }

            // Add new attributes
            AddAttributeIfMissing(xmlDoc, dataFileNode, LAP_START_X_ATTRIBUTE_NAME, 0);
            // These four keep any lap coordinates the file already has and default missing ones to
            // 0.
            AddAttributeIfMissing(xmlDoc, dataFileNode, LAP_START_Y_ATTRIBUTE_NAME, 0);
            AddAttributeIfMissing(xmlDoc, dataFileNode, LAP_END_X_ATTRIBUTE_NAME, 0);
            AddAttributeIfMissing(xmlDoc, dataFileNode, LAP_END_Y_ATTRIBUTE_NAME, 0);
            // Unlike the lines above, these are added unconditionally.
            XMLTools.AddAttribute(xmlDoc, dataFileNode, DATA_PROFILE_ATTRIBUTE_NAME, newDataProfileName);
            XMLTools.AddAttribute(xmlDoc, dataFileNode, CURRENT_TIME_ATTRIBUTE_NAME, 0);
            XMLTools.AddAttribute(xmlDoc, dataFileNode, SYNC_OFFSET_ATTRIBUTE_NAME, timeOffset);
            XMLTools.AddAttribute(xmlDoc, dataFileNode, CLOSED_COURSE_ATTRIBUTE_NAME, true);
            XMLTools.AddAttribute(xmlDoc, dataFileNode, LAP_TO_DRAW_ATTRIBUTE_NAME, 0);
            // Taken from the source profile, not the project copy, though both come from the same
            // file.
            XMLTools.AddAttribute(xmlDoc, dataFileNode, START_FINISH_DISTANCE_THRESHOLD_ATTRIBUTE_NAME, profile.StartFinishDistanceThreshold);
            XMLTools.AddAttribute(xmlDoc, dataFileNode, SHOW_DISTANCE_THRESHOLD_ATTRIBUTE_NAME, true);
            XMLTools.AddAttribute(xmlDoc, dataFileNode, IGNORE_FIRST_LAP_ATTRIBUTE_NAME, false);
            XMLTools.AddAttribute(xmlDoc, dataFileNode, IGNORE_LAST_LAP_ATTRIBUTE_NAME, false);
            XMLTools.AddAttribute(xmlDoc, dataFileNode, LAP_HOLD_TIME_SECS_ATTRIBUTE_NAME, 0);

            // Get all the split node info into a temporary map.
            List<SplitInfo> splitInfos = new List<SplitInfo>();
            // Splits are read into splitInfos first because the LapSplits node is cleared before
            // the new children are written.
            XmlNode splitsNode = XMLTools.GetFirstChildXmlNode(dataFileNode, LAP_SPLITS_NODE_NAME);
            if (splitsNode != null)
            {
              foreach (XmlNode splitNode in splitsNode.ChildNodes)
              {
                // Only SplitNode children are carried over; any other child is discarded by the
                // clear below.
                if (splitNode.Name.Equals(OLD_SPLIT_NODE_NAME))
                {
                  SplitInfo si = new SplitInfo();
                  si.name = GetAttributeValue(splitNode, OLD_SPLIT_NAME_ATTRIBUTE_NAME, "");
                  si.number = GetAttributeValue(splitNode, OLD_SPLIT_NUMBER_ATTRIBUTE_NAME, "");
                  si.x = GetAttributeValue(splitNode, OLD_SPLIT_X_ATTRIBUTE_NAME, "");
                  si.y = GetAttributeValue(splitNode, OLD_SPLIT_Y_ATTRIBUTE_NAME, "");
                  splitInfos.Add(si);
                }
              }
            }

            // Gotta do it this way cause the documentation is mute.
            if (splitsNode != null)
            {
              // XmlNode.RemoveAll drops both the child nodes and the attributes of LapSplits
              // itself.
              splitsNode.RemoveAll();
              foreach (SplitInfo si in splitInfos)
              {
                // Rebuilds each split in its original order, with the renamed element and
                // lower-case attribute names.
                XmlNode splitNode = XMLTools.AddSubNode(xmlDoc, splitsNode, NEW_LAP_SPLIT_NODE_NAME);
                XMLTools.AddAttribute(xmlDoc, splitNode, NEW_SPLIT_NAME_ATTRIBUTE_NAME, si.name);
                XMLTools.AddAttribute(xmlDoc, splitNode, NEW_SPLIT_NUMBER_ATTRIBUTE_NAME, si.number);
                XMLTools.AddAttribute(xmlDoc, splitNode, NEW_SPLIT_X_ATTRIBUTE_NAME, si.x);
                XMLTools.AddAttribute(xmlDoc, splitNode, NEW_SPLIT_Y_ATTRIBUTE_NAME, si.y);
              }
            }
          }
        }

        // InputSettings/VideoFiles
        XmlNode videoFilesNode = XMLTools.GetFirstChildXmlNode(inputSettingsNode, VIDEO_FILES_NODE_NAME);
        // Has no null check, so a missing VideoFiles node stops the conversion with an exception.
        foreach (XmlNode videoFileNode in videoFilesNode.ChildNodes)
        {
          if (videoFileNode.Name.Equals(VIDEO_FILE_NODE_NAME))
          {
            // Every video entry starts with an empty unique id.
            XMLTools.AddAttribute(xmlDoc, videoFileNode, VIDEO_UNIQUE_ID_ATTRIBUTE_NAME, "");
          }
        }

        // GaugeSettings/Gauge
        XmlNode gaugeSettingsNode = XMLTools.GetFirstChildXmlNode(projectNode, GAUGE_SETTINGS_NODE_NAME);
        // Has no null check, so a missing GaugeSettings node stops the conversion with an
        // exception.
        foreach (XmlNode gaugeNode in gaugeSettingsNode.ChildNodes)
        {
          if (gaugeNode.Name.Equals(GAUGE_NODE_NAME))
          {
            // Gauge
            foreach (XmlNode inputMappingNode in gaugeNode.ChildNodes)
            {
              // Only InputMapping children of each Gauge are changed; nodes without a dataColumn
              // attribute keep their other attributes unchanged.
              if (inputMappingNode.Name.Equals(INPUT_MAPPING_NODE_NAME))
              {
                // Update the calculated columns to the new names.
                int colNameIndex = XMLTools.GetAttributeIndex(inputMappingNode.Attributes, DATA_COLUMN_ATTRIBUTE_NAME);
                if (colNameIndex >= 0)
                {
                  // The value is trimmed before matching, so surrounding spaces do not prevent a
                  // match and are not written back.
                  string columnName = inputMappingNode.Attributes[colNameIndex].Value.Trim();
                  // Removed and re-added, so the dataColumn attribute ends up last on the node.
                  inputMappingNode.Attributes.RemoveAt(colNameIndex);
                  string newColumnName = null;
                  bool fromFastestLapSamePos = false;
                  // Linear search of the parallel arrays: a match at index i takes
                  // newCalculatedColumnNames[i], so "<Prev Split Time>" becomes "Previous Segment
                  // Time".
                  for (int i = 0; i < oldCalculatedColumnNames.Length; i++)
                  {
                    if (oldCalculatedColumnNames[i].Equals(columnName))
                    {
                      newColumnName = newCalculatedColumnNames[i];
                      break;
                    }
                  }

                  // Unmatched names are either unwrapped fast-lap names or plain data columns kept
                  // as they are.
                  if (newColumnName == null)
                  {
                    if (columnName.StartsWith(FAST_LAP_SAME_POS_PREFIX))
                    {
                      fromFastestLapSamePos = true;
                      // Strips the 22-character prefix and the 1-character postfix: "<Fast Lap,
                      // Same Pos - Speed>" has length 28, so Substring(22, 5) gives "Speed".
                      // "<Fast Lap, Same Pos - Time Diff>" never gets here because the table above
                      // matches it first.
                      newColumnName = columnName.Substring(FAST_LAP_SAME_POS_PREFIX.Length, columnName.Length - FAST_LAP_SAME_POS_PREFIX.Length - FAST_LAP_SAME_POS_POSTFIX.Length);
                    }
                    else
                    {
                      newColumnName = columnName;
                    }
                  }

                  XMLTools.AddAttribute(xmlDoc, inputMappingNode, DATA_COLUMN_ATTRIBUTE_NAME, newColumnName);
                  // True only for unwrapped fast-lap names; table matches and plain names get
                  // false.
                  XMLTools.AddAttribute(xmlDoc, inputMappingNode, FROM_FASTEST_LAP_SAME_POS_ATTRIBUTE_NAME, fromFastestLapSamePos);
                }
              }
            }
          }
        }
      }

      // Save the result.
      XMLTools.SaveDocSafely(xmlDoc, destFilename);
    }

    #endregion Public Methods

    #region Private Methods

    /// <summary>
    /// Writes the default as text through ToString, so 0 is stored as "0"; an existing attribute of
    /// any value is kept.
    /// </summary>
    private void AddAttributeIfMissing(XmlDocument xmlDoc, XmlNode node, string attName, object defaultValue)
    {
      if (XMLTools.GetAttributeIndex(node.Attributes, attName) < 0)
      {
        XMLTools.AddAttribute(xmlDoc, node, attName, defaultValue.ToString());
      }
    }


    /// <summary>
    /// Returns defaultValue when the attribute is absent; an attribute present with an empty value
    /// returns empty.
    /// </summary>
    private string GetAttributeValue(XmlNode node, string attName, string defaultValue)
    {
      int attIndex = XMLTools.GetAttributeIndex(node.Attributes, attName);
      if (attIndex >= 0)
      {
        return node.Attributes[attIndex].Value;
      }

      return defaultValue;
    }

    private void RenameAttribute(XmlDocument xmlDoc, XmlNode node, string oldName, string newName)
    {
      int attIndex = XMLTools.GetAttributeIndex(node.Attributes, oldName);
      if (attIndex >= 0)
      {
        string val = node.Attributes[attIndex].Value;
        node.Attributes.RemoveAt(attIndex);
        XMLTools.AddAttribute(xmlDoc, node, newName, val);
      }
    }

    /// <summary>
    /// Returns the name the copy was saved under, which may carry a numeric suffix.
    /// </summary>
    private string CopyDataProfileToProjectDir(string projectDirName, string dataProfileName)
    {
      // Copy the profile to the project dir, and add a suffix if it already exists.
      string projectDataProfileDirName = Path.Combine(projectDirName, "DataProfiles");
      // Creates the project's DataProfiles folder on first use.
      if (!Directory.Exists(projectDataProfileDirName))
      {
        Directory.CreateDirectory(projectDataProfileDirName);
      }

      String destFile = Path.Combine(projectDataProfileDirName, dataProfileName + ".xml");
      string newDataProfileName = dataProfileName;
      int count = 0;
      // Tries "Name (1)", "Name (2)" and so on until a free file name is found. If "Name.xml" and
      // "Name (1).xml" exist, the copy becomes "Name (2).xml".
      while (File.Exists(destFile))
      {
        newDataProfileName = dataProfileName + " (" + ++count + ")";
        destFile = Path.Combine(projectDataProfileDirName, newDataProfileName + ".xml");
      }
      // The source is always the unsuffixed profile in the application's DataProfiles folder.
      String sourceFile = Path.Combine(Path.Combine(Settings.ApplicationSettings.Singleton.DataDirectory, "DataProfiles"), dataProfileName + ".xml");
      // Copies without overwrite; the loop above has already found a destination that does not
      // exist.
      File.Copy(sourceFile, destFile);

      return newDataProfileName;
    }
    #endregion Private Methods

    #region Private Fields

    private const string FAST_LAP_SAME_POS_PREFIX = "<Fast Lap, Same Pos - ";
    /// <summary>
    /// Assumed to close every fast-lap column name; its length is subtracted from the substring
    /// even though the match checks only the prefix.
    /// </summary>
    private const string FAST_LAP_SAME_POS_POSTFIX = ">";

    /// <summary>
    /// Indexed by the DataLoggerType value, so its order and length must follow the enum's five
    /// members.
    /// </summary>
    private string[] DataProfileMap = new string[] { "Racepak G2X", "Traqmate", "Race Technologies DL1", "AiM", "Deprecated Other" };

    // Constant names
    private const int SOURCE_FILE_VERSION = 1;
    /// <summary>
    /// Written into the version attribute; it must equal this converter's index in
    /// ProjectFileConverterStack plus two, which is 2 for index 0.
    /// </summary>
    private const int DEST_FILE_VERSION = 2;
    private const string PROJECT_NODE_NAME = "Project";
    private const string VERSION_ATTRIBUTE_NAME = "version";
    private const string INPUT_SETTINGS_NODE_NAME = "InputSettings";
    private const string DATA_FILES_NODE_NAME = "DataFiles";
    private const string DATA_FILE_NODE_NAME = "DataFile";
    private const string DATA_FILE_TYPE_ATTRIBUTE_NAME = "type";
    private const string DATA_SYNC_TIME_ATTRIBUTE_NAME = "dataSyncTime";
    private const string MEDIA_SYNC_TIME_ATTRIBUTE_NAME = "mediaSyncTime";
    private const string LAP_SPLITS_NODE_NAME = "LapSplits";
    private const string OLD_SPLIT_NODE_NAME = "SplitNode";
    private const string OLD_SPLIT_NAME_ATTRIBUTE_NAME = "Name";
    private const string OLD_SPLIT_NUMBER_ATTRIBUTE_NAME = "Number";
    private const string OLD_SPLIT_X_ATTRIBUTE_NAME = "X";
    private const string OLD_SPLIT_Y_ATTRIBUTE_NAME = "Y";
    private const string VIDEO_FILES_NODE_NAME = "VideoFiles";
    private const string VIDEO_FILE_NODE_NAME = "VideoFile";
    private const string GAUGE_SETTINGS_NODE_NAME = "GaugeSettings";
    private const string GAUGE_NODE_NAME = "Gauge";
    private const string INPUT_MAPPING_NODE_NAME = "InputMapping";
    private const string DATA_COLUMN_ATTRIBUTE_NAME = "dataColumn";
    private const string DATA_PROFILE_ATTRIBUTE_NAME = "profile";
    private const string CURRENT_TIME_ATTRIBUTE_NAME = "currentTime";
    private const string SYNC_OFFSET_ATTRIBUTE_NAME = "syncOffset";
    private const string CLOSED_COURSE_ATTRIBUTE_NAME = "closedCourse";
    private const string LAP_START_X_ATTRIBUTE_NAME = "lapStartX";
    private const string LAP_START_Y_ATTRIBUTE_NAME = "lapStartY";
    private const string LAP_END_X_ATTRIBUTE_NAME = "lapEndX";
    private const string LAP_END_Y_ATTRIBUTE_NAME = "lapEndY";
    private const string LAP_TO_DRAW_ATTRIBUTE_NAME = "lapToDraw";

    private const string START_FINISH_DISTANCE_THRESHOLD_ATTRIBUTE_NAME = "startFinishDistanceThreshold";
    private const string SHOW_DISTANCE_THRESHOLD_ATTRIBUTE_NAME = "showDistanceThreshold";
    private const string IGNORE_FIRST_LAP_ATTRIBUTE_NAME = "ignoreFirstLap";
    private const string IGNORE_LAST_LAP_ATTRIBUTE_NAME = "ignoreLastLap";
    private const string LAP_HOLD_TIME_SECS_ATTRIBUTE_NAME = "lapTimeHoldSecs";
    private const string NEW_LAP_SPLIT_NODE_NAME = "LapSplit";
    private const string NEW_SPLIT_NAME_ATTRIBUTE_NAME = "name";
    private const string NEW_SPLIT_NUMBER_ATTRIBUTE_NAME = "number";
    private const string NEW_SPLIT_X_ATTRIBUTE_NAME = "x";
    private const string NEW_SPLIT_Y_ATTRIBUTE_NAME = "y";
    private const string VIDEO_UNIQUE_ID_ATTRIBUTE_NAME = "videoUniqueID";
    private const string FROM_FASTEST_LAP_SAME_POS_ATTRIBUTE_NAME = "fromFastestLapSamePos";

    /// <summary>
    /// Parallel to newCalculatedColumnNames: both hold eleven entries, and the new name for an old
    /// entry sits at the same index.
    /// </summary>
    private static string[] oldCalculatedColumnNames = { "<Total Lap Count>",
                                                         "<Current Lap #>",
                                                         "<Current Lap Time>",
                                                         "<Prev Lap Time>",
                                                         "<Current Split #>",
                                                         "<Current Split Time>",
                                                         "<Prev Split Time>",
                                                         "<Same Split, Prev Lap - Time>",
                                                         "<Fastest Lap #>",
                                                         "<Fastest Lap Time>",
                                                         "<Fast Lap, Same Pos - Time Diff>"
                                                       };

    /// <summary>
    /// Entries must stay in the same order as oldCalculatedColumnNames; inserting into only one
    /// array would pair every later name with the wrong new one.
    /// </summary>
    private static string[] newCalculatedColumnNames = { "Total Lap Count",
                                                         "Current Lap #",
                                                         "Current Lap Time",
                                                         "Previous Lap Time",
                                                         "Current Segment #",
                                                         "Current Segment Time",
                                                         "Previous Segment Time",
                                                         "Same Segment, Fastest Lap, Time",
                                                         "Fastest Lap, #",
                                                         "Fastest Lap, Time",
                                                         "Fastest Lap, Same Pos, Time Diff"
                                                       };

    #endregion Private Fields
  }
}
