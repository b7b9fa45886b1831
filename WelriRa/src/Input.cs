using System;
using System.ComponentModel;
using System.Reflection;

namespace WelriRa
{
    /// <summary>
    /// A named data input. On a gauge it has a data type and, once configured from the project's
    /// InputMapping, a data file and column. On a component it is a slot naming a gauge input.
    /// </summary>
    public class Input : ICloneable, INotifyPropertyChanged
    {
        private string name;
        private DataProfileManager.DataType type;
        private bool fromFastestLapSamePos;
        private int dataFileIndex = -1;
        private string dataColumnName;
        private int dataColumnIndex = -1;

        public event PropertyChangedEventHandler PropertyChanged;

        public Input(string name, DataProfileManager.DataType type, bool fromFastestLapSamePos)
        {
            this.name = name;
            this.type = type;
            this.fromFastestLapSamePos = fromFastestLapSamePos;
        }

        /// <summary>
        /// Takes the data file and column from the mapping; null leaves the input unmapped.
        /// </summary>
        public void Configure(InputMapping mapping)
        {
            dataColumnIndex = -1;
            if (mapping == null)
            {
                dataFileIndex = -1;
                dataColumnName = null;
                return;
            }
            dataFileIndex = mapping.DataFileIndex;
            dataColumnName = mapping.DataColumn;
            fromFastestLapSamePos = mapping.FromFastestLapSamePos;
        }

        /// <summary>
        /// Deep copy: the type is copied too, because editors change the copy's type in place.
        /// </summary>
        public object Clone()
        {
            Input input = new Input(name, type == null ? null : new DataProfileManager.DataType(type.Category, type.Name, type.IsReadOnly), fromFastestLapSamePos);
            input.dataFileIndex = dataFileIndex;
            input.dataColumnName = dataColumnName;
            input.dataColumnIndex = dataColumnIndex;
            return input;
        }

        [Obfuscation(Exclude = true)]
        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                PropertyChangedEventHandler handler = PropertyChanged;
                if (handler != null)
                {
                    handler(this, new PropertyChangedEventArgs("Name"));
                    handler(this, new PropertyChangedEventArgs("Tag"));
                }
            }
        }

        [Obfuscation(Exclude = true)]
        public DataProfileManager.DataType Type
        {
            get { return type; }
            set { type = value; }
        }

        [Obfuscation(Exclude = true)]
        public bool FromFastestLapSamePos
        {
            get { return fromFastestLapSamePos; }
            set { fromFastestLapSamePos = value; }
        }

        /// <summary>
        /// For example "Speed (Vehicle: Speed)".
        /// </summary>
        [Obfuscation(Exclude = true)]
        public string Tag
        {
            get { return name + " (" + type.Category + ": " + type.Name + ")"; }
        }

        public int DataFileIndex
        {
            get { return dataFileIndex; }
            set { dataFileIndex = value; }
        }

        public string DataColumnName
        {
            get { return dataColumnName; }
            set { dataColumnName = value; }
        }

        public int DataColumnIndex
        {
            get { return dataColumnIndex; }
            set { dataColumnIndex = value; }
        }
    }
}
