/*
 * Holds one mapping from a named gauge input to a column in a chosen data file, plus a flag for
 * taking the position from the fastest lap. Instances are plain mutable records with no
 * validation, and the copy constructor routes through the full constructor.
 */
using System.Linq;

namespace WelriRa
{
    public class InputMapping
    {
        private string gaugeInput;                  // gauge input name
        /// <summary>
        /// Starts at -1 and keeps that value until a file index is assigned.
        /// </summary>
        private int dataFileIndex = -1;             // data file the user selected (index into dataloggerlist)
        private string dataColumn;                  // data logger data column name
        private bool fromFastestLapSamePos = false; // true if the position should come from the fastest lap.

        /// <summary>
        /// Leaves both names null, the index at -1 and the flag false.
        /// </summary>
        public InputMapping()
        {
        }

        /// <summary>
        /// Copies all four field values, so changing the copy's properties later leaves the
        /// original alone; a null argument throws NullReferenceException.
        /// </summary>
        public InputMapping(InputMapping other)
            :
            this(other.gaugeInput, other.dataFileIndex, other.dataColumn, other.fromFastestLapSamePos)
        {
        }

        /// <summary>
        /// Stores the arguments as given, including negative indices or null names.
        /// </summary>
        public InputMapping(string gaugeInput,
            int dataFileIndex, string dataColumn, bool fromFastestLapSamePos)
        {
            this.gaugeInput = gaugeInput;
            this.dataFileIndex = dataFileIndex;
            this.dataColumn = dataColumn;
            this.fromFastestLapSamePos = fromFastestLapSamePos;
        }
        [System.Reflection.Obfuscation(Exclude = true)]
        public string GaugeInput
        {
            get
            {
                return gaugeInput;
            }
            set
            {
                gaugeInput = value;
            }
        }
        [System.Reflection.Obfuscation(Exclude = true)]
        public int DataFileIndex
        {
            get
            {
                return dataFileIndex;
            }
            set
            {
                dataFileIndex = value;
            }
        }
        [System.Reflection.Obfuscation(Exclude = true)]
        public string DataColumn
        {
            get
            {
                return dataColumn;
            }
            set
            {
                dataColumn = value;
            }
        }
        [System.Reflection.Obfuscation(Exclude = true)]
        public bool FromFastestLapSamePos
        {
            get
            {
                return fromFastestLapSamePos;
            }
            set
            {
                fromFastestLapSamePos = value;
            }
        }
    }
}
