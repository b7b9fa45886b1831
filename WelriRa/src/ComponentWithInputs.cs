using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using WelriRa.Property;

namespace WelriRa
{
    /// <summary>
    /// A component driven by data. It has one input slot per entry of InputNames; each slot names
    /// one of the gauge's inputs and, once configured, the data file and column mapped to it.
    /// </summary>
    public abstract class ComponentWithInputs : Component
    {
        public const string INPUTS_NODE_NAME = "Inputs";
        private const string INPUT_NODE_NAME = "Input";

        /// <summary>
        /// Holds exactly one slot per InputNames entry; the shown code replaces slots but never
        /// adds or removes them after construction.
        /// </summary>
        private List<Input> inputs = new List<Input>();

        protected ComponentWithInputs()
        {
            // Every slot starts unnamed and unmapped, with an empty data type and the fastest-lap
            // option off.
            for (int i = 0; i < InputNames.Count; i++)
                inputs.Add(new Input(null, new DataProfileManager.DataType("", "", false), false));
        }

        /// <summary>
        /// Slots are saved by position, each as the name of the gauge input it uses.
        /// </summary>
        public override void Serialize(string gaugeDir, XmlDocument xmlDoc, XmlNode componentNode)
        {
            base.Serialize(gaugeDir, xmlDoc, componentNode);
            XmlElement inputsNode = XMLTools.AddSubNode(xmlDoc, componentNode, INPUTS_NODE_NAME);
            foreach (Input input in inputs)
            {
                XmlElement inputNode = XMLTools.AddSubNode(xmlDoc, inputsNode, INPUT_NODE_NAME);
                // An unnamed slot is still written as an empty Input element, so the slots after
                // it keep their positions when read back.
                if (input.Name != null)
                    XMLTools.AddNodeText(xmlDoc, inputNode, input.Name);
            }
        }

        public override void DeSerialize(string gaugeDir, XPathNavigator componentNode)
        {
            base.DeSerialize(gaugeDir, componentNode);
            XPathNodeIterator iter = componentNode.Select(INPUTS_NODE_NAME + "/" + INPUT_NODE_NAME);
            int slot = 0;
            // Extra Input nodes beyond the slot count are ignored. Slots beyond the saved nodes
            // keep the name they already had.
            while (iter.MoveNext() && slot < inputs.Count)
            {
                string name = iter.Current.Value;
                // Empty text is how Serialize writes an unnamed slot, so it reads back as null.
                inputs[slot++].Name = (name.Length == 0) ? null : name;
            }
        }

        public override void CloneFrom(Component orig)
        {
            ComponentWithInputs source = (ComponentWithInputs)orig;
            // Only the positions both components have are copied. Any further slots of this
            // component keep their own settings.
            for (int i = 0; i < inputs.Count && i < source.inputs.Count; i++)
                inputs[i] = (Input)source.inputs[i].Clone();
            base.CloneFrom(orig);
        }

        public override void Configure(float transparency, IList<Input> gaugeInputs, IList<DataProfile> dataLogger)
        {
            ConfigureInputs(gaugeInputs, dataLogger);
            base.Configure(transparency, gaugeInputs, dataLogger);
        }

        /// <summary>
        /// Copies each slot's mapping from the gauge input of the same name and finds its column in
        /// the mapped data file. A slot with no such input is left unmapped.
        /// </summary>
        protected void ConfigureInputs(IList<Input> gaugeInputs, IList<DataProfile> dataLogger)
        {
            foreach (Input slot in inputs)
            {
                Input gaugeInput = null;
                // With no gauge inputs or an unnamed slot, no lookup is made and the slot falls
                // through to the unmapped branch.
                if (gaugeInputs != null && slot.Name != null)
                {
                    foreach (Input candidate in gaugeInputs)
                    {
                        // Case-sensitive, and the first gauge input with the name wins if names
                        // repeat.
                        if (slot.Name.Equals(candidate.Name))
                        {
                            gaugeInput = candidate;
                            break;
                        }
                    }
                }
                if (gaugeInput == null)
                {
                    slot.DataFileIndex = -1;
                    slot.DataColumnName = null;
                    slot.DataColumnIndex = -1;
                    continue;
                }
                slot.Type = gaugeInput.Type;
                slot.FromFastestLapSamePos = gaugeInput.FromFastestLapSamePos;
                slot.DataFileIndex = gaugeInput.DataFileIndex;
                slot.DataColumnName = gaugeInput.DataColumnName;
                // Stays -1 when the file index is out of range, that file entry is null, or there
                // is no column name, so GetLoggerValue then returns 0.
                slot.DataColumnIndex = -1;
                if (dataLogger != null && slot.DataFileIndex >= 0 && slot.DataFileIndex < dataLogger.Count
                    && dataLogger[slot.DataFileIndex] != null && slot.DataColumnName != null)
                {
                    slot.DataColumnIndex = dataLogger[slot.DataFileIndex].GetColumnIndex(slot.DataColumnName);
                }
            }
        }

        /// <summary>
        /// slot must be a valid position in Inputs. Returns null for an unmapped slot or a file
        /// index outside dataLogger.
        /// </summary>
        protected DataProfile GetLogger(int slot, IList<DataProfile> dataLogger)
        {
            int fileIndex = inputs[slot].DataFileIndex;
            if (dataLogger == null || fileIndex < 0 || fileIndex >= dataLogger.Count)
                return null;
            return dataLogger[fileIndex];
        }

        protected int GetLoggerColumnIndex(int slot, IList<DataProfile> dataLogger)
        {
            // The stored column index is reported only when the slot's file still resolves against
            // this dataLogger.
            return (GetLogger(slot, dataLogger) == null) ? -1 : inputs[slot].DataColumnIndex;
        }

        /// <summary>
        /// The current value of the slot's column, or 0 when unmapped. A slot set to the fastest
        /// lap reads that lap's row at the first data file's current position (a file without laps
        /// gives its current value).
        /// </summary>
        protected double GetLoggerValue(int slot, IList<DataProfile> dataLogger)
        {
            DataProfile logger = GetLogger(slot, dataLogger);
            int column = GetLoggerColumnIndex(slot, dataLogger);
            if (logger == null || column < 0)
                return 0;
            if (inputs[slot].FromFastestLapSamePos && logger.LapCount > 0)
            {
                // The position always comes from the first data file, even when the slot reads a
                // different file.
                System.Windows.Point position = dataLogger[0].CurrentWorldPosition;
                int row = logger.GetFastestLapSamePosRow(position.X, position.Y);
                // A negative row means no matching row on the fastest lap, and it reads as 0.
                return (row < 0) ? 0 : logger.GetDataValueAtRowIndex(row, column);
            }
            return logger.GetCurrentDataValue(column);
        }

        protected int GetDataFileIndex(int slot)
        {
            return inputs[slot].DataFileIndex;
        }

        protected int GetDataColumnIndex(int slot)
        {
            return inputs[slot].DataColumnIndex;
        }

        public override void RemoveGaugeInputReferences(string inputName, IList<IList<int>> treeIndices, IList<int> slotIndices)
        {
            for (int i = 0; i < inputs.Count; i++)
            {
                // inputName must not be null. Each cleared slot is recorded as a (TreeIndex, slot)
                // pair at the same position in the two lists, which RestoreGaugeInput takes back
                // one slot at a time.
                if (inputName.Equals(inputs[i].Name))
                {
                    inputs[i].Name = null;
                    treeIndices.Add(TreeIndex);
                    slotIndices.Add(i);
                }
            }
            base.RemoveGaugeInputReferences(inputName, treeIndices, slotIndices);
        }

        public override void RestoreGaugeInput(string inputName, int slotIndex)
        {
            // slotIndex must be a valid position. The name is set without checking that the gauge
            // still has such an input.
            inputs[slotIndex].Name = inputName;
        }

        protected override void GetPropertyGroups(List<PropertyGroup> propertyGroups)
        {
            base.GetPropertyGroups(propertyGroups);
            PropertyGroup group = new PropertyGroup("Inputs");
            propertyGroups.Add(group);
            group.Properties.Add(new InputProperty("Inputs", "Inputs"));
        }

        public List<Input> Inputs
        {
            // Returns the live list, so changes made through it change this component's slots.
            get { return inputs; }
        }

        /// <summary>
        /// True when every slot is mapped to a data file and a column.
        /// </summary>
        public bool HasHookedUpInputs
        {
            get
            {
                foreach (Input input in inputs)
                {
                    // A slot with a column name counts as hooked up even while its column index is
                    // still unresolved (-1).
                    if (String.IsNullOrEmpty(input.Name) || input.DataFileIndex == -1
                        || (input.DataColumnIndex == -1 && input.DataColumnName == null))
                        return false;
                }
                return true;
            }
        }

        /// <summary>
        /// True when every slot names an input of the gauge.
        /// </summary>
        public bool HasValidInputs
        {
            get
            {
                Gauge gauge = OwnerGauge;
                foreach (Input input in inputs)
                {
                    // With no owning gauge, this is false as soon as there is one slot. With no
                    // slots at all, it is true.
                    if (gauge == null || input.Name == null)
                        return false;
                    bool found = false;
                    foreach (Input gaugeInput in gauge.Inputs)
                        found |= input.Name.Equals(gaugeInput.Name);
                    if (!found)
                        return false;
                }
                return true;
            }
        }

        public override bool HasValidSettings
        {
            get { return HasValidInputs; }
        }
    }
}
