/*
 * Upgrades a data profile XML file from version 1 to version 2. The two-argument ConvertFile loads
 * the source and stamps the DataProfile element's version attribute with 2. It then passes each
 * ColumnMapping's dataCategory and dataType through ConvertDataType to append a unit suffix, and
 * saves the edited document under the destination name. The three-argument overload only throws.
 */
using System;
using System.Xml;

namespace WelriRa.FileConverters.DataProfileConverter
{
	/// <summary>
	/// Converter for V1 to V2
	/// </summary>
	class DataProfileConverterV1toV2 : FileConverter
	{
        private const int SOURCE_FILE_VERSION = 1;
        private const int DEST_FILE_VERSION = 2;

        private const string DATA_PROFILE_NODE_NAME = "DataProfile";
        private const string VERSION_ATTRIBUTE_NAME = "version";
        private const string COLUMN_MAPPINGS_NODE_NAME = "ColumnMappings";
        private const string COLUMN_MAPPING_NODE_NAME = "ColumnMapping";
        private const string DATA_CATEGORY_ATTRIBUTE_NAME = "dataCategory";
        private const string DATA_TYPE_ATTRIBUTE_NAME = "dataType";

        /// <summary>
        /// Returns dataType with a unit suffix chosen by dataCategory, or unchanged when no rule
        /// matches. No branch matches a value it has already suffixed, so running it twice gives
        /// the same result.
        /// </summary>
        public static string ConvertDataType(string dataCategory, string dataType)
        {
            string newDataType = dataType;
            switch (dataCategory)
            {
                case "Positional":

                    // Only these four exact, case-sensitive names gain " (Feet)": "Distance"
                    // becomes "Distance (Feet)", while any other Positional type is left as is.
                    if ((dataType == "Longitude / X Position") ||
                        (dataType == "Latitude / Y Position") ||
                        (dataType == "Altitude / Z Position") ||
                        (dataType == "Distance"))
                    {
                        newDataType = newDataType + " (Feet)";
                    }

                    break;

                case "Velocity":

                    // Any value already ending in ")" counts as carrying a unit: "Speed" becomes
                    // "Speed (MPH)", but "Speed (km/h)" stays.
                    if (!newDataType.EndsWith(")"))
                    {
                        newDataType = newDataType + " (MPH)";
                    }

                    break;

                default:

                    // Every other category, known or not, is matched on the type's ending: "Oil
                    // Temperature" becomes "Oil Temperature (F)" and "Tank Pressure" becomes "Tank
                    // Pressure (psi)".
                    if (newDataType.EndsWith("Temperature"))
                    {
                        newDataType = newDataType + " (F)";
                    }
                    else if (newDataType.EndsWith("Pressure"))
                    {
                        newDataType = newDataType + " (psi)";
                    }
                    break;
            }

            return newDataType;
        }

        public override void ConvertFile(string sourceFilename, string destFilename, bool template)
        {
            throw new NotImplementedException("Wrong ConvertFile() method called.");
        }

        public override void ConvertFile(string sourceFilename, string destFilename)
        {
            XmlDocument sourceDoc = XMLTools.LoadXmlDocSafely(sourceFilename);
            XmlNode dataProfileNode = XMLTools.GetFirstChildXmlNode(sourceDoc, DATA_PROFILE_NODE_NAME);

            int versionAttributeIndex = XMLTools.GetAttributeIndex(dataProfileNode.Attributes, VERSION_ATTRIBUTE_NAME);
            // Overwrites an existing version attribute, or adds one when the element has none, so
            // the output carries version 2 either way.
            if (versionAttributeIndex >= 0)
            {
                dataProfileNode.Attributes[versionAttributeIndex].Value = DEST_FILE_VERSION.ToString();
            }
            else
            {
                XMLTools.AddAttribute(sourceDoc, dataProfileNode, VERSION_ATTRIBUTE_NAME, DEST_FILE_VERSION);
            }

            XmlNode columnMappingsNode = XMLTools.GetFirstChildXmlNode(dataProfileNode, COLUMN_MAPPINGS_NODE_NAME);
            if (columnMappingsNode != null)
            {
                foreach (XmlNode columnMappingNode in columnMappingsNode.ChildNodes)
                {
                    // Skips whitespace, comments and differently named children; the name test is
                    // case-sensitive.
                    if (columnMappingNode.Name.Equals(COLUMN_MAPPING_NODE_NAME))
                    {
                        int dataCategoryAttributeIndex = XMLTools.GetAttributeIndex(columnMappingNode.Attributes, DATA_CATEGORY_ATTRIBUTE_NAME);
                        int dataTypeAttributeIndex = XMLTools.GetAttributeIndex(columnMappingNode.Attributes, DATA_TYPE_ATTRIBUTE_NAME);

                        XmlAttribute dataCategoryAttribute = columnMappingNode.Attributes[dataCategoryAttributeIndex];
                        XmlAttribute dataTypeAttribute = columnMappingNode.Attributes[dataTypeAttributeIndex];

                        string dataType = ConvertDataType(dataCategoryAttribute.Value, dataTypeAttribute.Value);

                        dataTypeAttribute.Value = dataType;
                    }
                }
            }

            // The source file is only read; all edits live in the loaded document and are written
            // to destFilename.
            XMLTools.SaveDocSafely(sourceDoc, destFilename);
        }
    }
}
