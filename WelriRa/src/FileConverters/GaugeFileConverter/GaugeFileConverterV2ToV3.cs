/*
 * Upgrades a gauge XML file from version 2 to version 3. It sets the Gauge element's version
 * attribute and rewrites the name attribute of each Input under Inputs. The new name comes from
 * DataProfileConverterV1toV2.ConvertDataType applied to that input's category and old name, so
 * gauge names follow the same renaming as data profiles. Only the two-argument ConvertFile works.
 */
namespace WelriRa.FileConverters.GaugeFileConverter
{
  using WelriRa.FileConverters.DataProfileConverter;
  using System;
  using System.Xml;

  internal class GaugeFileConverterV2ToV3 : FileConverter
  {
    #region Public Methods

    /// <summary>
    /// Gauge files have no template form, so this overload is not supported.
    /// </summary>
    public override void ConvertFile(String sourceFilename, String destFilename, bool template)
    {
      throw new NotImplementedException("Wrong ConvertFile() method called.");
    }

    public override void ConvertFile(String sourceFilename, String destFilename)
    {
      // Load the old file.
      XmlDocument xmlDoc = XMLTools.LoadXmlDocSafely(sourceFilename);

      // Update version attribute in top level node.
      XmlNode gaugeNode = XMLTools.GetFirstChildXmlNode(xmlDoc, GAUGE_NODE_NAME);
      // Expects the version attribute to exist, which the V1ToV2 step always writes, so no add
      // branch is given here.
      int versionAttIndex = XMLTools.GetAttributeIndex(gaugeNode.Attributes, VERSION_ATTRIBUTE_NAME);
      gaugeNode.Attributes[versionAttIndex].Value = DEST_FILE_VERSION.ToString();

      // Get the inputs node.
      XmlNode inputsNode = XMLTools.GetFirstChildXmlNode(gaugeNode, INPUTS_NODE_NAME);

      // Update data types, then save results.
      if (inputsNode != null)
      {
        // Only Input children are rewritten; any other child node is left untouched.
        foreach (XmlNode inputNode in inputsNode.ChildNodes)
        {
          if (inputNode.Name.Equals(INPUT_NODE_NAME))
          {
            // We found an input node - now grab the Category and Name attributes and update the Name attribute accordingly.
            int catAttIndex = XMLTools.GetAttributeIndex(inputNode.Attributes, INPUT_CATEGORY_ATTRIBUTE_NAME);
            // Both the category and name attributes are expected, as the V1ToV2 step adds them to
            // every Input.
            int nameAttIndex = XMLTools.GetAttributeIndex(inputNode.Attributes, INPUT_NAME_ATTRIBUTE_NAME);

            XmlAttribute catAttribute = inputNode.Attributes[catAttIndex];
            XmlAttribute nameAttribute = inputNode.Attributes[nameAttIndex];

            // Only the name changes; the category attribute is passed in for the lookup but keeps
            // its value.
            String newName = DataProfileConverterV1toV2.ConvertDataType(catAttribute.Value, nameAttribute.Value);
            nameAttribute.Value = newName;
          }
        }
      }

      // Save the result.
      XMLTools.SaveDocSafely(xmlDoc, destFilename);
    }

    #endregion Public Methods

    #region Private Fields

    // Version
    private const int SOURCE_FILE_VERSION = 2;
    /// <summary>
    /// Must equal this converter's index in GaugeFileConverterStack plus two, which is 3 for index
    /// 1.
    /// </summary>
    private const int DEST_FILE_VERSION = 3;

    // Constant names
    private const string GAUGE_NODE_NAME = "Gauge";
    private const string VERSION_ATTRIBUTE_NAME = "version";
    private const string INPUTS_NODE_NAME = "Inputs";
    private const string INPUT_NODE_NAME = "Input";
    private const string INPUT_CATEGORY_ATTRIBUTE_NAME = "category";
    private const string INPUT_NAME_ATTRIBUTE_NAME = "name";

    #endregion Private Fields
  }
}
