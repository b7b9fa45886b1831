/*
 * Static helpers for reading and writing XML, used while loading and saving settings-like
 * documents. The load and save methods check whether a path begins with a double backslash
 * followed by a dot. Such paths are routed through a randomly named copy in
 * ApplicationSettings.Singleton.TempDir, and that copy is always deleted afterwards. The typed
 * readers look up a child node or an attribute on an XPathNavigator. They return the caller's
 * default when it is absent and throw when its text does not parse. Each Required variant calls
 * its optional partner with a null default and treats null as "missing". The build methods create
 * nodes from the owning XmlDocument and append them to a parent.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using WelriRa.Settings;

namespace WelriRa
{
    public class XMLTools
    {
        #region Load Document Safely With Network File Name Fix
        /// <summary>
        /// The path is trimmed only for this test, so leading spaces are ignored here but are still
        /// passed on to File.Copy and the loaders. A null path throws at Trim.
        /// </summary>
        private static bool FileOnBadlyNamedHost(string xmlFilename)
        {
            return xmlFilename.Trim().StartsWith(@"\\.");
        }

        /// <summary>
        /// For a matching path, the file is copied locally, parsed from the copy, and the copy is
        /// removed whether or not parsing succeeds. Any other path is parsed in place.
        /// </summary>
        public static XPathDocument LoadXPathDocSafely(string xmlFilename)
        {
            if (FileOnBadlyNamedHost(xmlFilename))
            {
                // The temp directory is created on demand so the copy below has a place to go.
                if (!Directory.Exists(ApplicationSettings.Singleton.TempDir))
                {
                    Directory.CreateDirectory(ApplicationSettings.Singleton.TempDir);
                }

                // The random suffix produces a name such as tmp_load_123456789.xml, and File.Copy
                // is told to overwrite if a file with that name already exists.
                Random rnd = new Random();
                string localTempName = Path.Combine(ApplicationSettings.Singleton.TempDir, "tmp_load_" + rnd.Next() + ".xml");
                File.Copy(xmlFilename, localTempName, true);
                XPathDocument doc = null;

                // If parsing throws, the exception propagates after the finally block deletes the
                // copy, so this method never returns a half-built result.
                try
                {
                    doc = new XPathDocument(localTempName);
                }
                finally
                {
                    File.Delete(localTempName);
                }

                return doc;
            }

            return new XPathDocument(xmlFilename);
        }

        /// <summary>
        /// Takes the same copy, load, delete route as LoadXPathDocSafely, but fills an editable
        /// XmlDocument created before the branch.
        /// </summary>
        public static XmlDocument LoadXmlDocSafely(string xmlFilename)
        {
            XmlDocument doc = new XmlDocument();

            if (FileOnBadlyNamedHost(xmlFilename))
            {
                if (!Directory.Exists(ApplicationSettings.Singleton.TempDir))
                {
                    Directory.CreateDirectory(ApplicationSettings.Singleton.TempDir);
                }
                Random rnd = new Random();
                string localTempName = Path.Combine(ApplicationSettings.Singleton.TempDir, "tmp_load_" + rnd.Next() + ".xml");
                File.Copy(xmlFilename, localTempName, true);
                try
                {
                    doc.Load(localTempName);
                }
                finally
                {
                    File.Delete(localTempName);
                }
            }
            else
            {
                doc.Load(xmlFilename);
            }

            return doc;
        }

        /// <summary>
        /// Works in the reverse direction from the loaders. The document is written to a local temp
        /// file, then copied over the target with overwrite. The temp file is deleted even if the
        /// save or the copy throws.
        /// </summary>
        public static void SaveDocSafely(XmlDocument doc, string xmlFilename)
        {
            if (FileOnBadlyNamedHost(xmlFilename))
            {
                if (!Directory.Exists(ApplicationSettings.Singleton.TempDir))
                {
                    Directory.CreateDirectory(ApplicationSettings.Singleton.TempDir);
                }

                Random rnd = new Random();
                string localTempName = Path.Combine(ApplicationSettings.Singleton.TempDir, "tmp_save_" + rnd.Next() + ".xml");
                try
                {
                    doc.Save(localTempName);
                    File.Copy(localTempName, xmlFilename, true);
                }
                finally
                {
                    File.Delete(localTempName);
                }
            }
            else
            {
                doc.Save(xmlFilename);
            }
        }
        #endregion

        #region Get Node and Attribute

        //*******************************************************************
        /// <summary>
        /// Get single node.  Exception is thrown if node returned is null.
        /// </summary>
        /// <param name="node">The parent of the node we're looking for.</param>
        /// <param name="nodeName">The name of the node to look for.</param>
        //*******************************************************************
        public static XPathNavigator GetRequiredSingleNode(XPathNavigator node, string nodeName)
        {
            // nodeName is an XPath expression evaluated relative to node. The error message names
            // both the expression and the parent's Name, which helps trace the failure to the
            // right spot in the document.
            XPathNavigator singleNode = node.SelectSingleNode(nodeName);
            if (singleNode == null)
            {
                throw new Exception("Missing required node '" + nodeName + "' below '" + node.Name + "'");
            }
            return singleNode;
        }

        /// <summary>
        /// Returns the first match of the XPath expression, or null when nothing matches, so
        /// callers test for null instead of catching an exception.
        /// </summary>
        public static XPathNavigator GetSingleNode(XPathNavigator node, string nodeName)
        {
            XPathNavigator singleNode = node.SelectSingleNode(nodeName);
            if (singleNode == null)
            {
                return null;
            }
            return singleNode;
        }

        /// <summary>
        /// bool.TryParse accepts only "true" or "false", in any letter case and with surrounding
        /// whitespace. Text such as "1" or "yes" throws. An absent node returns defaultValue, which
        /// may itself be null.
        /// </summary>
        public static bool? GetBoolValue(XPathNavigator node, string nodeName, bool? defaultValue)
        {
            XPathNavigator valueNode = node.SelectSingleNode(nodeName);

            if (valueNode == null)
            {
                return defaultValue;
            }

            bool value = false;
            if (!bool.TryParse(valueNode.Value, out value))
            {
                throw new Exception("Node '"+nodeName+"' has an invalid boolean value '" + valueNode.Value + "'");
            }

            return value;
        }

        /// <summary>
        /// A present node always yields a parsed value or an exception, so a null result from the
        /// lookup can only mean the node is absent.
        /// </summary>
        public static bool GetRequiredBoolValue(XPathNavigator node, string nodeName)
        {
            bool? value = GetBoolValue(node, nodeName, null);
            if (value == null)
            {
                throw new Exception("Missing required node '" + nodeName + "' below '" + node.Name + "'");
            }
            return value.Value;
        }

        public static bool? GetBoolAttribute(XPathNavigator node, string attributeName, bool? defaultValue)
        {
            XPathNavigator attribute = node.SelectSingleNode("@" + attributeName);

            if(attribute == null)
            {
                return defaultValue;
            }

            bool value = false;
            if(!bool.TryParse(attribute.Value, out value))
            {
                throw new Exception("Attribute '" + attributeName + "' in node '"+ node.Name + "' has an invalid boolean value '" + attribute.Value + "'");
            }

            return value;
        }

        public static bool GetRequiredBoolAttribute(XPathNavigator node, string attributeName)
        {
            bool? value = GetBoolAttribute(node, attributeName, null);

            if(value == null)
            {
                throw new Exception("Missing required attribute '" + attributeName + "' in node '" + node.Name + "'");
            }

            return value.Value;
        }

        /// <summary>
        /// Int32.TryParse uses the current culture. Text outside the int range, such as
        /// "3000000000", fails to parse and raises an exception here.
        /// </summary>
        public static int? GetInt32Value(XPathNavigator node, string nodeName, int? defaultValue)
        {
            XPathNavigator valueNode = node.SelectSingleNode(nodeName);

            if (valueNode == null)
            {
                return defaultValue;
            }

            int value = 0;
            if (!Int32.TryParse(valueNode.Value, out value))
            {
                throw new Exception("Node '" + nodeName + "' has an invalid integer value '" + valueNode.Value + "'");
            }

            return value;
        }

        public static int GetRequiredInt32Value(XPathNavigator node, string nodeName)
        {
            int? value = GetInt32Value(node, nodeName, null);
            if (value == null)
            {
                throw new Exception("Missing required node '" + nodeName + "' below '" + node.Name + "'");
            }
            return value.Value;
        }

        public static int? GetInt32Attribute(XPathNavigator node, string attributeName, int? defaultValue)
        {
            XPathNavigator attribute = node.SelectSingleNode("@" + attributeName);

            if (attribute == null)
            {
                return defaultValue;
            }

            int value = 0;
            if (!Int32.TryParse(attribute.Value, out value))
            {
                throw new Exception("Attribute '" + attributeName + "' in node '" + node.Name + "' has an invalid integer value '" + attribute.Value + "'");
            }

            return value;
        }

        /// <summary>
        /// Follows the same pattern as GetInt32Attribute but at 64-bit width, so "3000000000"
        /// parses here.
        /// </summary>
        public static long? GetInt64Attribute(XPathNavigator node, string attributeName, long? defaultValue)
        {
            XPathNavigator attribute = node.SelectSingleNode("@" + attributeName);

            if (attribute == null)
            {
                return defaultValue;
            }

            long value = 0;
            if (!Int64.TryParse(attribute.Value, out value))
            {
                throw new Exception("Attribute '" + attributeName + "' in node '" + node.Name + "' has an invalid integer value '" + attribute.Value + "'");
            }

            return value;
        }

        public static int GetRequiredInt32Attribute(XPathNavigator node, string attributeName)
        {
            int? value = GetInt32Attribute(node, attributeName, null);

            if (value == null)
            {
                throw new Exception("Missing required attribute '" + attributeName + "' in node '" + node.Name + "'");
            }

            return value.Value;
        }

        public static long GetRequiredInt64Attribute(XPathNavigator node, string attributeName)
        {
            long? value = GetInt64Attribute(node, attributeName, null);

            if (value == null)
            {
                throw new Exception("Missing required attribute '" + attributeName + "' in node '" + node.Name + "'");
            }

            return value.Value;
        }

        /// <summary>
        /// A negative value such as "-1" fails UInt32.TryParse and throws instead of wrapping.
        /// </summary>
        public static uint? GetUInt32Attribute(XPathNavigator node, string attributeName, uint? defaultValue)
        {
            XPathNavigator attribute = node.SelectSingleNode("@" + attributeName);

            if (attribute == null)
            {
                return defaultValue;
            }

            uint value = 0;
            if (!UInt32.TryParse(attribute.Value, out value))
            {
                throw new Exception("Attribute '" + attributeName + "' in node '" + node.Name + "' has an invalid unsigned integer value '" + attribute.Value + "'");
            }

            return value;
        }

        public static uint GetRequiredUInt32Attribute(XPathNavigator node, string attributeName)
        {
            uint? value = GetUInt32Attribute(node, attributeName, null);
            if (value == null)
            {
                throw new Exception("Missing required attribute '" + attributeName + "' in node '" + node.Name + "'");
            }
            return value.Value;
        }

        /// <summary>
        /// float.TryParse follows the current culture. The expected decimal separator therefore
        /// depends on machine settings, and "1.5" can fail where a comma is the separator.
        /// </summary>
        public static float? GetFloatAttribute(XPathNavigator node, string attributeName, float? defaultValue)
        {
            XPathNavigator attribute = node.SelectSingleNode("@" + attributeName);

            if (attribute == null)
            {
                return defaultValue;
            }

            float value = 0;
            if (!float.TryParse(attribute.Value, out value))
            {
                throw new Exception("Attribute '" + attributeName + "' in node '" + node.Name + "' has an invalid float value '" + attribute.Value + "'");
            }

            return value;
        }

        public static float GetRequiredFloatAttribute(XPathNavigator node, string attributeName)
        {
            float? value = GetFloatAttribute(node, attributeName, null);
            if (value == null)
            {
                throw new Exception("Missing required attribute '" + attributeName + "' in node '" + node.Name + "'");
            }
            return value.Value;
        }

        /// <summary>
        /// Follows the same culture-dependent parsing as GetFloatAttribute, but at double
        /// precision.
        /// </summary>
        public static double? GetDoubleAttribute(XPathNavigator node, string attributeName, double? defaultValue)
        {
            XPathNavigator attribute = node.SelectSingleNode("@" + attributeName);

            if (attribute == null)
            {
                return defaultValue;
            }

            double value = 0;
            if (!double.TryParse(attribute.Value, out value))
            {
                throw new Exception("Attribute '" + attributeName + "' in node '" + node.Name + "' has an invalid double value '" + attribute.Value + "'");
            }

            return value;
        }

        public static double GetRequiredDoubleAttribute(XPathNavigator node, string attributeName)
        {
            double? value = GetDoubleAttribute(node, attributeName, null);
            if (value == null)
            {
                throw new Exception("Missing required attribute '" + attributeName + "' in node '" + node.Name + "'");
            }
            return value.Value;
        }

        /// <summary>
        /// Enum.Parse is called with ignoreCase set to true, so member names match in any letter
        /// case. Numeric text is also accepted, and a numeric value such as "7" is returned even if
        /// no member has that value. Any parse failure, including an enumType that is not an enum,
        /// is rethrown as a generic exception carrying the offending text.
        /// </summary>
        public static Enum GetEnumAttribute(XPathNavigator node, string attributeName, Type enumType, Enum defaultValue)
        {
            XPathNavigator attribute = node.SelectSingleNode("@" + attributeName);

            if (attribute == null)
            {
                return defaultValue;
            }

            Enum enumValue = null;

            try
            {
                enumValue = (Enum)Enum.Parse(enumType, attribute.Value, true);
            }
            catch (Exception )
            {
                throw new Exception("Attribute '" + attributeName + "' in node '" + node.Name + "' has an invalid value '" + attribute.Value + "'");
            }

            return enumValue;
        }

        /// <summary>
        /// The result is returned as the Enum base type, so the caller casts it to the concrete
        /// enum.
        /// </summary>
        public static Enum GetRequiredEnumAttribute(XPathNavigator node, string attributeName, Type enumType)
        {
            Enum value = GetEnumAttribute(node, attributeName, enumType, null);
            if (value == null)
            {
                throw new Exception("Missing required attribute '" + attributeName + "' in node '" + node.Name + "'");
            }
            return value;
        }

        /// <summary>
        /// Value of an element is the concatenated text of all its descendants. An empty element
        /// therefore yields an empty string, not defaultValue.
        /// </summary>
        public static string GetStringValue(XPathNavigator node, string nodeName, string defaultValue)
        {
            XPathNavigator childNode = node.SelectSingleNode(nodeName);
            if (childNode == null)
            {
                return defaultValue;
            }

            return childNode.Value;
        }

        /// <summary>
        /// Only absence throws here. An element with empty text is returned as an empty string.
        /// </summary>
        public static string GetRequiredStringValue(XPathNavigator node, string nodeName)
        {
            string value = GetStringValue(node, nodeName, null);
            if (value == null)
            {
                throw new Exception("Missing required node '" + nodeName + "' below '" + node.Name + "'");
            }
            return value;
        }

        public static string GetStringAttribute(XPathNavigator node, string attributeName, string defaultValue)
        {
            XPathNavigator attrNav = node.SelectSingleNode("@" + attributeName);
            if (attrNav == null)
            {
                return defaultValue;
            }

            return attrNav.Value;
        }

        /// <summary>
        /// The value comes from TypedValue rather than Value. For a document without schema typing
        /// this is the attribute's string, and the default is also a string even though the return
        /// type is object.
        /// </summary>
        public static object GetAttribute(XPathNavigator node, string attributeName, string defaultValue)
        {
            XPathNavigator attrNav = node.SelectSingleNode("@" + attributeName);
            if (attrNav == null)
            {
                return defaultValue;
            }

            return attrNav.TypedValue;
        }

        public static string GetRequiredStringAttribute(XPathNavigator node, string attributeName)
        {
            string value = GetStringAttribute(node, attributeName, null);
            if (value == null)
            {
                throw new Exception("Missing required attribute '" + attributeName + "' in node '" + node.Name + "'");
            }
            return value;
        }

        public static object GetRequiredAttribute(XPathNavigator node, string attributeName)
        {
            object value = GetAttribute(node, attributeName, null);
            if (value == null)
            {
                throw new Exception("Missing required attribute '" + attributeName + "' in node '" + node.Name + "'");
            }
            return value;
        }




        /// <summary>
        /// Scans direct children only, comparing the qualified Name with ordinal, case-sensitive
        /// Equals. A child named "ns:item" therefore does not match "item". Returns null when no
        /// child matches.
        /// </summary>
        public static XmlNode GetFirstChildXmlNode(XmlNode parentNode, string childNodeName)
        {
            foreach (XmlNode node in parentNode.ChildNodes)
            {
                if (node.Name.Equals(childNodeName))
                {
                    return node;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the zero-based position of the first attribute whose Name matches exactly. For
        /// example, looking up "b" on an element with attributes a and b gives 1. Returns -1 when
        /// the attribute is absent.
        /// </summary>
        public static int GetAttributeIndex(XmlAttributeCollection attributeCollection, string attributeName)
        {
            int retVal = 0;
            foreach (XmlAttribute attr in attributeCollection)
            {
                if (attr.Name.Equals(attributeName))
                {
                    return retVal;
                }
                retVal++;
            }
            return -1;
        }
        #endregion

        #region Build Methods
        /// <summary>
        /// The element must come from the document that owns parent, otherwise AppendChild rejects
        /// it. It is added as the parent's last child.
        /// </summary>
        public static XmlElement AddSubNode(XmlDocument xmlDoc,
                                           XmlNode parent,
                                           string nodeName)
        {
            XmlElement childNode = xmlDoc.CreateElement(nodeName);
            parent.AppendChild(childNode);
            return childNode;
        }

        /// <summary>
        /// Creates a text node and appends it after any existing children, so repeated calls
        /// accumulate text in order.
        /// </summary>
        public static XmlText AddNodeText(XmlDocument xmlDoc,
                                         XmlNode parent,
                                         string nodeText)
        {
            XmlText textNode = xmlDoc.CreateTextNode(nodeText);
            parent.AppendChild(textNode);
            return textNode;
        }

        /// <summary>
        /// Calls ToString on the value directly, so a null objValue throws. Formatting follows that
        /// type's ToString; for example, a double uses the current culture.
        /// </summary>
        public static XmlText AddNodeText(XmlDocument xmlDoc,
                                         XmlNode parent,
                                         object objValue)
        {
            return AddNodeText(xmlDoc, parent, objValue.ToString());
        }

        /// <summary>
        /// If parent already has an attribute with this name, Attributes.Append removes it and adds
        /// the new one at the end. A node with no attribute collection, such as a text node, makes
        /// Attributes null.
        /// </summary>
        public static XmlAttribute AddAttribute(XmlDocument xmlDoc,
                                               XmlNode parent,
                                               string name,
                                               string value)
        {
            XmlAttribute newAttr = xmlDoc.CreateAttribute(name);
            newAttr.Value = value;
            parent.Attributes.Append(newAttr);
            return newAttr;
        }

        /// <summary>
        /// Converts the value with ToString before delegating, with the same null and culture
        /// behavior as the object overload of AddNodeText.
        /// </summary>
        public static XmlAttribute AddAttribute(XmlDocument xmlDoc,
                                               XmlNode parent,
                                               string name,
                                               object objValue)
        {
            return AddAttribute(xmlDoc, parent, name, objValue.ToString());
        }
        #endregion
    }
}
