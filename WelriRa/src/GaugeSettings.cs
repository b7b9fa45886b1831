/*
 * Holds one gauge's placement (name, transparency, x/y position) and a table that maps each gauge
 * input name to an InputMapping, and moves these to and from an XML "Gauge" element. DeSerialize
 * and Serialize mirror each other. Their template flag leaves out the data file index and column,
 * so a template records only which inputs exist and their fastest-lap flag. GetConfiguredGauge
 * finds the gauge by name through GaugeManager.Singleton, rebuilds the mapping table to match that
 * gauge's inputs, then hands these settings to the gauge's Configure.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml;
using System.Xml.XPath;

namespace WelriRa
{
    public class GaugeSettings
    {
        public const string GAUGE_NODE_NAME = "Gauge";
        private const string NAME_ATTRIBUTE = "name";
        private const string TRANSPARENCY_ATTRIBUTE = "transparency";
        private const string X_ATTRIBUTE = "x";
        private const string Y_ATTRIBUTE = "y";

        private const string INPUT_MAPPING_NODE_NAME = "InputMapping";
        private const string GAUGE_INPUT_ATTRIBUTE = "gaugeInput";
        private const string DATA_FILE_INDEX_ATTRIBUTE = "dataFileIndex";
        private const string DATA_COLUMN_ATTRIBUTE = "dataColumn";
        private const string FROM_FASTEST_LAP_SAME_POS_ATTRIBUTE = "fromFastestLapSamePos";

        private string gaugeName;

        [System.Reflection.Obfuscation(Exclude = true)]
        public string GaugeName { get => gaugeName; set => gaugeName = value; }
        /// <summary>
        /// Defaults to 1 until it is set or read from XML.
        /// </summary>
        private float transparency = 1f;

        [System.Reflection.Obfuscation(Exclude = true)]
        public float Transparency { get => transparency; set => transparency = value; }
        private float x;

        [System.Reflection.Obfuscation(Exclude = true)]
        public float X { get => x; set => x = value; }
        private float y;

        [System.Reflection.Obfuscation(Exclude = true)]
        public float Y { get => y; set => y = value; }
        /// <summary>
        /// Keyed by each mapping's GaugeInput name, so every input name appears at most once.
        /// </summary>
        private Dictionary<string, InputMapping> inputMappings = new Dictionary<string, InputMapping>();

        [System.Reflection.Obfuscation(Exclude = true)]
        public Dictionary<string, InputMapping> InputMappings => inputMappings;

        public GaugeSettings() { }

        public GaugeSettings(string gaugeName) => this.gaugeName = gaugeName;

        /// <summary>
        /// Each mapping is rebuilt with new InputMapping(...) rather than storing the same
        /// instance, so editing the copy's mappings does not go through shared objects.
        /// </summary>
        public GaugeSettings(GaugeSettings other)
        {
            gaugeName = other.gaugeName;
            transparency = other.transparency;
            x = other.x;
            y = other.y;
            foreach (KeyValuePair<string, InputMapping> item in other.inputMappings)
                inputMappings.Add(item.Key, new InputMapping(item.Value));
        }

        public GaugeSettings(XPathNavigator gaugeNode, bool template) => DeSerialize(gaugeNode, template);

        /// <summary>
        /// Mappings are added to the existing table without clearing it first, so a gaugeInput
        /// repeated in the node, or one already present, makes Dictionary.Add throw
        /// ArgumentException.
        /// </summary>
        public void DeSerialize(XPathNavigator gaugeNode, bool template)
        {
            gaugeName = XMLTools.GetRequiredStringAttribute(gaugeNode, NAME_ATTRIBUTE);
            transparency = XMLTools.GetRequiredFloatAttribute(gaugeNode, TRANSPARENCY_ATTRIBUTE);
            x = XMLTools.GetRequiredFloatAttribute(gaugeNode, X_ATTRIBUTE);
            y = XMLTools.GetRequiredFloatAttribute(gaugeNode, Y_ATTRIBUTE);
            foreach (XPathNavigator xPathNavigator in gaugeNode.Select(INPUT_MAPPING_NODE_NAME))
            {
                InputMapping inputMapping = new InputMapping
                {
                    GaugeInput = XMLTools.GetRequiredStringAttribute(xPathNavigator, GAUGE_INPUT_ATTRIBUTE),
                    FromFastestLapSamePos = XMLTools.GetBoolAttribute(xPathNavigator, FROM_FASTEST_LAP_SAME_POS_ATTRIBUTE, false).Value
                };
                // Template nodes carry no data source, so DataFileIndex and DataColumn keep
                // whatever values the InputMapping initializer gives them.
                if (!template)
                {
                    inputMapping.DataFileIndex = XMLTools.GetRequiredInt32Attribute(xPathNavigator, DATA_FILE_INDEX_ATTRIBUTE);
                    inputMapping.DataColumn = XMLTools.GetRequiredStringAttribute(xPathNavigator, DATA_COLUMN_ATTRIBUTE);
                }
                inputMappings.Add(inputMapping.GaugeInput, inputMapping);
            }
        }

        public void Serialize(XmlDocument xmlDoc, XmlElement parentElement, bool template)
        {
            XmlElement newElement = XMLTools.AddSubNode(xmlDoc, parentElement, GAUGE_NODE_NAME);
            XMLTools.AddAttribute(xmlDoc, newElement, NAME_ATTRIBUTE, gaugeName);
            XMLTools.AddAttribute(xmlDoc, newElement, TRANSPARENCY_ATTRIBUTE, transparency);
            XMLTools.AddAttribute(xmlDoc, newElement, X_ATTRIBUTE, x);
            XMLTools.AddAttribute(xmlDoc, newElement, Y_ATTRIBUTE, y);
            foreach (KeyValuePair<string, InputMapping> inputMapping1 in inputMappings)
            {
                InputMapping inputMapping = inputMapping1.Value;
                XmlElement element = XMLTools.AddSubNode(xmlDoc, newElement, INPUT_MAPPING_NODE_NAME);
                XMLTools.AddAttribute(xmlDoc, element, GAUGE_INPUT_ATTRIBUTE, inputMapping.GaugeInput);
                XMLTools.AddAttribute(xmlDoc, element, FROM_FASTEST_LAP_SAME_POS_ATTRIBUTE, inputMapping.FromFastestLapSamePos);
                // Matches DeSerialize, so a template written here can be read back with the same
                // flag without missing-attribute errors.
                if (!template)
                {
                    XMLTools.AddAttribute(xmlDoc, element, DATA_FILE_INDEX_ATTRIBUTE, inputMapping.DataFileIndex);
                    XMLTools.AddAttribute(xmlDoc, element, DATA_COLUMN_ATTRIBUTE, inputMapping.DataColumn);
                }
            }
        }

        public Gauge GetConfiguredGauge(IList<DataProfile> dataLogger)
        {
            // When no project gauge has this name, the method returns null and leaves the mapping
            // table unchanged.
            Gauge projectGauge = GaugeManager.Singleton.GetProjectGauge(gaugeName);
            if (projectGauge == null)
                return null;
            // The old table is set aside and replaced. Mappings for inputs the gauge no longer has
            // are dropped, existing ones are kept, and each new input gets index -1 with no
            // column. Example: stored {Speed, Rpm} with gauge inputs {Speed, Gear} gives {Speed
            // (kept), Gear (new, -1)}.
            Dictionary<string, InputMapping> inputMappings = this.inputMappings;
            this.inputMappings = new Dictionary<string, InputMapping>();
            foreach (Input input in projectGauge.Inputs)
                this.inputMappings[input.Name] = inputMappings.ContainsKey(input.Name) ? inputMappings[input.Name] : new InputMapping(input.Name, -1, null, input.FromFastestLapSamePos);
            // Runs after the rebuild, so Configure sees exactly one mapping for each of the
            // gauge's inputs.
            projectGauge.Configure(this, dataLogger);
            return projectGauge;
        }

        /// <summary>
        /// On an unknown input name this writes a trace message and returns null instead of
        /// throwing, so callers must check for null.
        /// </summary>
        public InputMapping GetInputMapping(string gaugeInput)
        {
            try
            {
                return inputMappings[gaugeInput];
            }
            catch (KeyNotFoundException)
            {
                Trace.WriteLine("Project has a gauge looking for an input named '" + gaugeInput + "', which does not exist.\n");
                return null;
            }
        }
    }
}
