/*
 * Exposes the logger's lap and segment statistics as calculated columns, one output column per
 * name in DataProfileManager.LAP_RELATED_CALCULATED_DATA_TYPE_NAMES. It keeps no state of its own.
 * Its name, XML and description members return null, and Serialize, DeSerialize and Initialize do
 * nothing. Every value is read straight from the DataProfile when asked for.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using System.Reflection;
using System.Xml.Schema;
using WelriRa.Property;
using WelriRa;

namespace WelriRa
{
    class LapInfoCalculator : Calculator
    {
        public LapInfoCalculator()
        {
            // Output names are copied one by one from the shared array, so the column count
            // follows that array's length; no input columns are set up here.
            outputColumnNames = new string[DataProfileManager.LAP_RELATED_CALCULATED_DATA_TYPE_NAMES.Length];
            for (int i = 0; i < outputColumnNames.Length; ++i)
            {
                outputColumnNames[i] = DataProfileManager.LAP_RELATED_CALCULATED_DATA_TYPE_NAMES[i];
            }
        }

        [Obfuscation(Exclude = true)]
        public override String PropertiesHelpTopic
        {
            get { return null; }
        }

        [Obfuscation(Exclude = true)]
        public override String FriendlyName
        {
            get { return null; }
        }

        [Obfuscation(Exclude = true)]
        public override string XmlNodeName
        {
            get { return null; }
        }

        [Obfuscation(Exclude = true)]
        public override String Description
        {
            get { return null; }
        }

        public override void CloneFrom(Calculator orig)
        {
            base.CloneFrom(orig);
            // There are no fields of its own, so only base state is copied; the cast still throws
            // if orig is another Calculator type.
            LapInfoCalculator z = (LapInfoCalculator)orig;
        }

        /// <summary>
        /// Left empty without calling base, so this calculator reads nothing from XML; Serialize
        /// likewise writes nothing.
        /// </summary>
        public override void DeSerialize(XPathNavigator calculatorNode)
        {
        }

        public override void Serialize(XmlDocument xmlDoc, XmlNode calculatorNode)
        {
        }

        public override void Initialize(DataProfile logger)
        {
        }

        public override Calculator CreateInstance()
        {
            return new LapInfoCalculator();
        }

        public override double GetCurrentValue(DataProfile logger, int calculatorColumnIndex)
        {
            // The column index picks one statistic, and any index outside 0 to 26 gives 0. Lap and
            // segment numbers get 1 added, e.g. CurrentLap 0 shows as 1, while times, counts and
            // differences pass through as the logger reports them.
            switch (calculatorColumnIndex)
            {
                case 0: return logger.LapCount;
                case 1: return logger.LapsRemaining;
                case 2: return logger.CurrentLap + 1;
                case 3: return logger.CurrentLapTime;
                case 4: return logger.CurrentLapDistance;
                case 5: return logger.PreviousLapTime;
                case 6: return logger.FastestLapTime;
                case 7: return logger.FastestLap + 1;
                case 8: return logger.FastestLapSamePosTimeDiff;
                case 9: return logger.FastestLapSoFarTime;
                case 10: return logger.FastestLapSoFar + 1;
                case 11: return logger.FastestLapSoFarSamePosTimeDiff;
                case 12: return logger.TotalSegmentCount;
                case 13: return logger.SegmentsRemaining;
                case 14: return logger.CurrentSegment + 1;
                case 15: return logger.CurrentSegmentTime;
                case 16: return logger.PreviousSegmentTime;
                case 17: return logger.SameSegmentFastestLapTime;
                case 18: return logger.SameSegmentFastestLapSamePosTimeDiff;
                case 19: return logger.SameSegmentFastestLapSoFarTime;
                case 20: return logger.SameSegmentFastestLapSoFarSamePosTimeDiff;
                case 21: return logger.SameSegmentFastestTime;
                case 22: return logger.SameSegmentFastestLap + 1;
                case 23: return logger.SameSegmentFastestSamePosTimeDiff;
                case 24: return logger.SameSegmentFastestSoFarTime;
                case 25: return logger.SameSegmentFastestSoFarLap + 1;
                case 26: return logger.SameSegmentFastestSoFarSamePosTimeDiff;
                default: return 0;
            }
        }

        public override double GetValueAtRowIndex(DataProfile logger, int rowIndex, int calculatorColumnIndex)
        {
            // Only lap time (column 3) and lap distance (column 4) have per-row values. Every
            // other column reads 0 for any row, even though GetCurrentValue gives a live figure
            // for it.
            if (calculatorColumnIndex == 4)
            {
                return logger.GetLapDistanceAtRowIndex(rowIndex);
            }
            else if (calculatorColumnIndex == 3)
            {
                return logger.GetLapTimeAtRowIndex(rowIndex);
            }

            return 0;
        }

        /// <summary>
        /// Offers no editable settings; unlike the other calculators it skips
        /// base.GetPropertyGroups, so the list is left as passed in.
        /// </summary>
        protected override void GetPropertyGroups(List<PropertyGroup> propertyGroups)
        {
        }
    }
}
