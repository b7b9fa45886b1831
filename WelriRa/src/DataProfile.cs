using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Media;
using System.Xml;
using System.Xml.XPath;

using WelriRa.FileConverters.DataProfileConverter;

namespace WelriRa
{
    /// <summary>
    /// A data profile (how to read one kind of logger file: separators, decimal format, header and
    /// data lines, the lines that identify the file, column mappings and calculators) and, once
    /// OpenDataFile has run, the data file read with it.
    /// </summary>
    /// <remarks>
    /// Profile file, saved as "&lt;directory&gt;\&lt;Name&gt;.xml" (the name is the file name):
    /// <code>
    /// &lt;DataProfile version="2" readOnly="true" valueSeparators="," useEuroDecimalFormat="false"
    ///     dataStartLineIndex="2" sortByTime="false" isDalteNoData="false" isAiMData="false" isDriftBoxData="false"
    ///     autoSync="false" autoSyncOffset="0" startFinishDistanceThreshold="50" showDistanceThreshold="true"
    ///     ignoreFirstLap="false" ignoreLastLap="false" lapTimeHoldSecs="0"&gt;
    ///   &lt;HeaderLines&gt;&lt;HeaderLine index="1"/&gt;&lt;/HeaderLines&gt;
    ///   &lt;FileLineMatchers&gt;&lt;FileLineMatcher lineIndex="0" mode="Matches" ignoreCase="false" match="..."/&gt;&lt;/FileLineMatchers&gt;
    ///   &lt;ColumnMappings&gt;&lt;ColumnMapping mode="Matches" ignoreCase="true" match="Time" dataCategory="&amp;lt;Required&amp;gt;" dataType="Data Running Time, Seconds"/&gt;&lt;/ColumnMappings&gt;
    ///   &lt;Calculators&gt;(one element per calculator, named by its XmlNodeName)&lt;/Calculators&gt;
    /// &lt;/DataProfile&gt;
    /// </code>
    /// valueSeparators writes a tab as \t and a backslash as \\. Line indices are zero-based.
    /// Times in the time column are seconds, or dates ("yyyy/MM/dd HH:mm:ss.fff", UTC) which are
    /// read as seconds from the file's first time; DataStartTime is then that first time.
    /// </remarks>
    public partial class DataProfile : INotifyPropertyChanged
    {
        private const int CURRENT_VERSION = 2;

        private const string DATA_PROFILE_NODE_NAME = "DataProfile";
        private const string VERSION_ATTRIBUTE_NAME = "version";
        private const string HEADER_LINES_NODE_NAME = "HeaderLines";
        private const string HEADER_LINE_NODE_NAME = "HeaderLine";
        private const string FILE_LINE_MATCHERS_NODE_NAME = "FileLineMatchers";
        private const string FILE_LINE_MATCHER_NODE_NAME = "FileLineMatcher";
        private const string COLUMN_MAPPINGS_NODE_NAME = "ColumnMappings";
        private const string COLUMN_MAPPING_NODE_NAME = "ColumnMapping";
        private const string CALCULATORS_NODE_NAME = "Calculators";
        private const string LAP_SPLITS_NODE_NAME = "LapSplits";
        private const string LAP_SPLIT_NODE_NAME = "LapSplit";

        #region Nested types

        /// <summary>
        /// Matches a text (a column name or a file line) against MatchString.
        /// </summary>
        public class StringMatcher
        {
            /// <summary>
            /// The column mapping dialog names the modes Contains/Matches, the profile dialog
            /// Substring/Whole; both pairs name the same two modes.
            /// </summary>
            public enum MatchMode
            {
                Contains,
                Matches,
                Substring = Contains,
                Whole = Matches
            }

            public StringMatcher(MatchMode mode, bool ignoreCase, string matchString)
            {
                this.Mode = mode;
                this.IgnoreCase = ignoreCase;
                this.MatchString = matchString;
            }

            public MatchMode Mode { get; set; }
            public bool IgnoreCase { get; set; }
            public string MatchString { get; set; }

            /// <summary>
            /// Whole mode compares the trimmed text with the match string, Substring mode looks for
            /// the match string in it.
            /// </summary>
            public bool IsMatch(string text)
            {
                if (text == null || this.MatchString == null)
                    return false;

                StringComparison comparison = this.IgnoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
                if (this.Mode == MatchMode.Matches)
                    return text.Trim().Equals(this.MatchString.Trim(), comparison);
                return text.IndexOf(this.MatchString, comparison) >= 0;
            }

            internal void Serialize(XmlDocument doc, XmlNode node)
            {
                XMLTools.AddAttribute(doc, node, "mode", this.Mode == MatchMode.Matches ? "Matches" : "Contains");
                XMLTools.AddAttribute(doc, node, "ignoreCase", this.IgnoreCase);
                XMLTools.AddAttribute(doc, node, "match", this.MatchString ?? "");
            }

            internal static StringMatcher DeSerialize(XPathNavigator node)
            {
                return new StringMatcher((MatchMode)XMLTools.GetEnumAttribute(node, "mode", typeof(MatchMode), MatchMode.Matches),
                                         XMLTools.GetBoolAttribute(node, "ignoreCase", false).Value,
                                         XMLTools.GetRequiredStringAttribute(node, "match"));
            }
        }

        /// <summary>
        /// Maps the data columns whose names the matcher matches to a data type.
        /// </summary>
        public class ColumnMapping
        {
            public ColumnMapping(StringMatcher inputColumnMatcher, DataProfileManager.DataType dataType)
            {
                this.InputColumnMatcher = inputColumnMatcher;
                this.DataType = dataType;
            }

            public StringMatcher InputColumnMatcher { get; set; }
            public DataProfileManager.DataType DataType { get; set; }

            public override string ToString()
            {
                return "\"" + this.InputColumnMatcher.MatchString + "\" --> " + this.DataType.Category + ": " + this.DataType.Name;
            }
        }

        /// <summary>
        /// A line of the file (by index) that identifies files of this profile.
        /// </summary>
        public class FileLineMatcher : StringMatcher
        {
            public FileLineMatcher(int lineIndex, MatchMode mode, bool ignoreCase, string text)
                : base(mode, ignoreCase, text)
            {
                this.LineIndex = lineIndex;
            }

            public int LineIndex { get; set; }
        }

        /// <summary>
        /// A column of the loaded data: a file column, or one output of a calculator.
        /// </summary>
        public class DataColumn
        {
            private readonly int fileColumnIndex;
            private readonly Calculator calculator;
            private readonly int outputIndex;

            internal DataColumn(string name, int fileColumnIndex)
            {
                this.Name = name;
                this.fileColumnIndex = fileColumnIndex;
            }

            internal DataColumn(string name, Calculator calculator, int outputIndex)
            {
                this.Name = name;
                this.fileColumnIndex = -1;
                this.calculator = calculator;
                this.outputIndex = outputIndex;
            }

            public string Name { get; private set; }

            /// <summary>
            /// The value at the profile's current row.
            /// </summary>
            public double GetCurrentValue(DataProfile p)
            {
                if (this.calculator == null)
                    return p.GetFileValue(p.CurrentRow, this.fileColumnIndex);
                return this.calculator.GetCurrentValue(p, this.outputIndex);
            }

            internal double GetValueAtRowIndex(DataProfile p, int row)
            {
                if (this.calculator == null)
                    return p.GetFileValue(row, this.fileColumnIndex);
                return this.calculator.GetValueAtRowIndex(p, row, this.outputIndex);
            }
        }

        #endregion

        #region Fields

        private char[] valueSeparators = new char[] { ',' };
        private readonly List<int> headerLineIndices = new List<int>();
        private readonly List<FileLineMatcher> fileLineMatchers = new List<FileLineMatcher>();
        private readonly List<ColumnMapping> columnMappings = new List<ColumnMapping>();
        private readonly List<Calculator> calculators = new List<Calculator>();

        // The loaded file: its column names and rows (one value per file column, NaN if blank).
        // Rows are never changed after loading, so copies share them.
        private string[] fileColumnNames = new string[0];
        private List<double[]> rows = new List<double[]>();
        private readonly List<DataColumn> dataColumns = new List<DataColumn>();
        private string[] columnNames = new string[0];
        private LapInfoCalculator lapInfoCalculator = new LapInfoCalculator();

        private int timeColumnIndex = -1;
        private int gpsXColumnIndex = -1;
        private int gpsYColumnIndex = -1;
        private int latGColumnIndex = -1;
        private int accelGColumnIndex = -1;

        private double currentTime;
        private SolidColorBrush dataFileTagBrush = Brushes.Black;

        // Degrees-to-distance scaling shared from a reference DalteNo file (see
        // UseRefDalteNoDataProfileParameters); NaN while the file's own scaling is used.
        private double refLongitudeScalar = double.NaN;
        private double refLatitudeScalar = double.NaN;
        private bool gpsScalarsChanged;

        #endregion

        #region Constructors

        public DataProfile()
        {
            this.Name = "";
            this.DataStartLineIndex = -1;
            this.EndTrim = -1;
        }

        /// <summary>
        /// Loads a profile file; a version 1 file is converted to the current version first.
        /// </summary>
        public DataProfile(string profileFilename)
            : this()
        {
            this.Load(profileFilename);
        }

        /// <summary>
        /// Deep copy of the profile and of the per-file state; a loaded file's data is taken over
        /// (shared rows, own calculators).
        /// </summary>
        public DataProfile(DataProfile other)
            : this()
        {
            this.Name = other.Name;
            this.IsReadOnly = other.IsReadOnly;
            this.valueSeparators = (char[])other.valueSeparators.Clone();
            this.UseEuroDecimalFormat = other.UseEuroDecimalFormat;
            this.SortByTime = other.SortByTime;
            this.headerLineIndices.AddRange(other.headerLineIndices);
            this.DataStartLineIndex = other.DataStartLineIndex;
            foreach (FileLineMatcher m in other.fileLineMatchers)
            {
                this.fileLineMatchers.Add(new FileLineMatcher(m.LineIndex, m.Mode, m.IgnoreCase, m.MatchString));
            }
            foreach (ColumnMapping m in other.columnMappings)
            {
                this.columnMappings.Add(new ColumnMapping(new StringMatcher(m.InputColumnMatcher.Mode, m.InputColumnMatcher.IgnoreCase, m.InputColumnMatcher.MatchString),
                                                          new DataProfileManager.DataType(m.DataType.Category, m.DataType.Name, m.DataType.IsReadOnly)));
            }
            foreach (Calculator calc in other.calculators)
            {
                this.calculators.Add((Calculator)calc.Clone());
            }
            this.IsDalteNoData = other.IsDalteNoData;
            this.IsAiMData = other.IsAiMData;
            this.IsDriftBoxData = other.IsDriftBoxData;
            this.AutoSync = other.AutoSync;
            this.AutoSyncOffset = other.AutoSyncOffset;

            // Per-file state
            this.CopyLapSettingsFrom(other);
            this.DataFilename = other.DataFilename;
            this.Synced = other.Synced;
            this.SyncOffset = other.SyncOffset;
            this.StartTrim = other.StartTrim;
            this.EndTrim = other.EndTrim;
            this.currentTime = other.currentTime;
            this.dataFileTagBrush = other.dataFileTagBrush;
            this.refLongitudeScalar = other.refLongitudeScalar;
            this.refLatitudeScalar = other.refLatitudeScalar;
            if (other.fileColumnNames.Length > 0)
            {
                this.TakeDataFrom(other);
            }
        }

        #endregion

        #region Profile

        public string Name { get; set; }
        public bool IsReadOnly { get; set; }

        /// <summary>
        /// Characters that separate the values of a line.
        /// </summary>
        public char[] ValueSeparators
        {
            get { return this.valueSeparators; }
            set { this.valueSeparators = value; }
        }

        /// <summary>
        /// True when numbers use a decimal comma.
        /// </summary>
        public bool UseEuroDecimalFormat { get; set; }
        public bool SortByTime { get; set; }

        /// <summary>
        /// Lines holding the column names; with several, each column's names are joined by spaces.
        /// </summary>
        public IList<int> HeaderLineIndices
        {
            get { return this.headerLineIndices; }
        }

        /// <summary>
        /// First data line, -1 if not set.
        /// </summary>
        public int DataStartLineIndex { get; set; }

        public IList<FileLineMatcher> FileLineMatchers
        {
            get { return this.fileLineMatchers; }
        }

        public IList<ColumnMapping> ColumnMappings
        {
            get { return this.columnMappings; }
        }

        public IList<Calculator> Calculators
        {
            get { return this.calculators; }
        }

        /// <summary>
        /// DalteNo files carry a unique ID and start time in their first lines.
        /// </summary>
        public bool IsDalteNoData { get; set; }

        /// <summary>
        /// AiM and DriftBox files: the header and data start lines are found in the file.
        /// </summary>
        public bool IsAiMData { get; set; }
        public bool IsDriftBoxData { get; set; }

        public bool AutoSync { get; set; }
        public double AutoSyncOffset { get; set; }

        public override string ToString()
        {
            return this.Name;
        }

        /// <summary>
        /// Saves the profile as "&lt;directory&gt;\&lt;Name&gt;.xml".
        /// </summary>
        public void Save(string directory)
        {
            XmlDocument doc = new XmlDocument();
            doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", null));
            XmlElement root = XMLTools.AddSubNode(doc, doc, DATA_PROFILE_NODE_NAME);
            XMLTools.AddAttribute(doc, root, VERSION_ATTRIBUTE_NAME, CURRENT_VERSION);
            XMLTools.AddAttribute(doc, root, "readOnly", this.IsReadOnly);
            XMLTools.AddAttribute(doc, root, "valueSeparators", new string(this.valueSeparators).Replace("\\", "\\\\").Replace("\t", "\\t"));
            XMLTools.AddAttribute(doc, root, "useEuroDecimalFormat", this.UseEuroDecimalFormat);
            XMLTools.AddAttribute(doc, root, "dataStartLineIndex", this.DataStartLineIndex);
            XMLTools.AddAttribute(doc, root, "sortByTime", this.SortByTime);
            XMLTools.AddAttribute(doc, root, "isDalteNoData", this.IsDalteNoData);
            XMLTools.AddAttribute(doc, root, "isAiMData", this.IsAiMData);
            XMLTools.AddAttribute(doc, root, "isDriftBoxData", this.IsDriftBoxData);
            XMLTools.AddAttribute(doc, root, "autoSync", this.AutoSync);
            XMLTools.AddAttribute(doc, root, "autoSyncOffset", this.AutoSyncOffset);
            XMLTools.AddAttribute(doc, root, "startFinishDistanceThreshold", this.StartFinishDistanceThreshold);
            XMLTools.AddAttribute(doc, root, "showDistanceThreshold", this.ShowDistanceThreshold);
            XMLTools.AddAttribute(doc, root, "ignoreFirstLap", this.IgnoreFirstLap);
            XMLTools.AddAttribute(doc, root, "ignoreLastLap", this.IgnoreLastLap);
            XMLTools.AddAttribute(doc, root, "lapTimeHoldSecs", this.LapTimeHoldSecs);

            XmlElement headerLines = XMLTools.AddSubNode(doc, root, HEADER_LINES_NODE_NAME);
            foreach (int index in this.headerLineIndices)
            {
                XMLTools.AddAttribute(doc, XMLTools.AddSubNode(doc, headerLines, HEADER_LINE_NODE_NAME), "index", index);
            }

            XmlElement matchers = XMLTools.AddSubNode(doc, root, FILE_LINE_MATCHERS_NODE_NAME);
            foreach (FileLineMatcher matcher in this.fileLineMatchers)
            {
                XmlElement node = XMLTools.AddSubNode(doc, matchers, FILE_LINE_MATCHER_NODE_NAME);
                XMLTools.AddAttribute(doc, node, "lineIndex", matcher.LineIndex);
                matcher.Serialize(doc, node);
            }

            XmlElement mappings = XMLTools.AddSubNode(doc, root, COLUMN_MAPPINGS_NODE_NAME);
            foreach (ColumnMapping mapping in this.columnMappings)
            {
                XmlElement node = XMLTools.AddSubNode(doc, mappings, COLUMN_MAPPING_NODE_NAME);
                mapping.InputColumnMatcher.Serialize(doc, node);
                XMLTools.AddAttribute(doc, node, "dataCategory", mapping.DataType.Category);
                XMLTools.AddAttribute(doc, node, "dataType", mapping.DataType.Name);
            }

            XmlElement calcs = XMLTools.AddSubNode(doc, root, CALCULATORS_NODE_NAME);
            foreach (Calculator calc in this.calculators)
            {
                calc.Serialize(doc, XMLTools.AddSubNode(doc, calcs, calc.XmlNodeName));
            }

            Directory.CreateDirectory(directory);
            XMLTools.SaveDocSafely(doc, Path.Combine(directory, this.Name + ".xml"));
        }

        private void Load(string profileFilename)
        {
            this.Name = Path.GetFileNameWithoutExtension(profileFilename);
            XPathNavigator root = XMLTools.GetRequiredSingleNode(XMLTools.LoadXPathDocSafely(profileFilename).CreateNavigator(), DATA_PROFILE_NODE_NAME);
            int version = XMLTools.GetInt32Attribute(root, VERSION_ATTRIBUTE_NAME, 1).Value;
            if (version != CURRENT_VERSION)
            {
                if (!DataProfileConverterStack.Singleton.ConvertToLatest(version, profileFilename))
                    throw new Exception("Could not convert data profile '" + profileFilename + "' from version " + version);
                root = XMLTools.GetRequiredSingleNode(XMLTools.LoadXPathDocSafely(profileFilename).CreateNavigator(), DATA_PROFILE_NODE_NAME);
            }

            this.IsReadOnly = XMLTools.GetBoolAttribute(root, "readOnly", false).Value;
            this.valueSeparators = XMLTools.GetStringAttribute(root, "valueSeparators", ",").Replace("\\t", "\t").Replace("\\\\", "\\").ToCharArray();
            this.UseEuroDecimalFormat = XMLTools.GetBoolAttribute(root, "useEuroDecimalFormat", false).Value;
            this.DataStartLineIndex = XMLTools.GetInt32Attribute(root, "dataStartLineIndex", -1).Value;
            this.SortByTime = XMLTools.GetBoolAttribute(root, "sortByTime", false).Value;
            this.IsDalteNoData = XMLTools.GetBoolAttribute(root, "isDalteNoData", false).Value;
            this.IsAiMData = XMLTools.GetBoolAttribute(root, "isAiMData", false).Value;
            this.IsDriftBoxData = XMLTools.GetBoolAttribute(root, "isDriftBoxData", false).Value;
            this.AutoSync = XMLTools.GetBoolAttribute(root, "autoSync", false).Value;
            this.AutoSyncOffset = XMLTools.GetDoubleAttribute(root, "autoSyncOffset", 0).Value;
            this.StartFinishDistanceThreshold = XMLTools.GetDoubleAttribute(root, "startFinishDistanceThreshold", this.StartFinishDistanceThreshold).Value;
            this.ShowDistanceThreshold = XMLTools.GetBoolAttribute(root, "showDistanceThreshold", this.ShowDistanceThreshold).Value;
            this.IgnoreFirstLap = XMLTools.GetBoolAttribute(root, "ignoreFirstLap", false).Value;
            this.IgnoreLastLap = XMLTools.GetBoolAttribute(root, "ignoreLastLap", false).Value;
            this.LapTimeHoldSecs = XMLTools.GetDoubleAttribute(root, "lapTimeHoldSecs", 0).Value;

            XPathNodeIterator iter = root.Select(HEADER_LINES_NODE_NAME + "/" + HEADER_LINE_NODE_NAME);
            while (iter.MoveNext())
            {
                this.headerLineIndices.Add(XMLTools.GetRequiredInt32Attribute(iter.Current, "index"));
            }

            iter = root.Select(FILE_LINE_MATCHERS_NODE_NAME + "/" + FILE_LINE_MATCHER_NODE_NAME);
            while (iter.MoveNext())
            {
                StringMatcher m = StringMatcher.DeSerialize(iter.Current);
                this.fileLineMatchers.Add(new FileLineMatcher(XMLTools.GetRequiredInt32Attribute(iter.Current, "lineIndex"), m.Mode, m.IgnoreCase, m.MatchString));
            }

            iter = root.Select(COLUMN_MAPPINGS_NODE_NAME + "/" + COLUMN_MAPPING_NODE_NAME);
            while (iter.MoveNext())
            {
                this.columnMappings.Add(new ColumnMapping(StringMatcher.DeSerialize(iter.Current),
                    new DataProfileManager.DataType(XMLTools.GetRequiredStringAttribute(iter.Current, "dataCategory"),
                                                    XMLTools.GetRequiredStringAttribute(iter.Current, "dataType"), false)));
            }

            iter = root.Select(CALCULATORS_NODE_NAME + "/*");
            while (iter.MoveNext())
            {
                Calculator calc = CreateCalculator(iter.Current.Name);
                if (calc == null)
                {
                    Trace.WriteLine("Unknown calculator '" + iter.Current.Name + "' in data profile '" + profileFilename + "'");
                    continue;
                }
                calc.DeSerialize(iter.Current);
                this.calculators.Add(calc);
            }
        }

        private static Calculator CreateCalculator(string xmlNodeName)
        {
            Calculator prototype;
            return DataProfileManager.Singleton.CalculatorList.TryGetValue(xmlNodeName, out prototype) ? prototype.CreateInstance() : null;
        }

        #endregion

        #region Data file

        public string DataFilename { get; set; }

        /// <summary>
        /// All columns: the file's, then each calculator's outputs, then the lap-related columns
        /// (LAP_RELATED_CALCULATED_DATA_TYPE_NAMES, always last).
        /// </summary>
        public IList<DataColumn> DataColumns
        {
            get { return this.dataColumns; }
        }

        /// <summary>
        /// Names of DataColumns, same indices.
        /// </summary>
        public string[] ColumnNames
        {
            get { return this.columnNames; }
        }

        /// <summary>
        /// Number of columns in the file's header.
        /// </summary>
        public int RawHeaderCount
        {
            get { return this.fileColumnNames.Length; }
        }

        public int RowCount
        {
            get { return this.rows.Count; }
        }

        public int TimeColumnIndex
        {
            get { return this.timeColumnIndex; }
        }

        public int GpsXColumnIndex
        {
            get { return this.gpsXColumnIndex; }
        }

        public int GpsYColumnIndex
        {
            get { return this.gpsYColumnIndex; }
        }

        public int LatGColumnIndex
        {
            get { return this.latGColumnIndex; }
        }

        public int AccelGColumnIndex
        {
            get { return this.accelGColumnIndex; }
        }

        public bool HasGpsXYData
        {
            get { return this.gpsXColumnIndex >= 0 && this.gpsYColumnIndex >= 0; }
        }

        /// <summary>
        /// UTC time of the file's first time value (or a DalteNo file's start), null when the file
        /// gives none.
        /// </summary>
        public DateTime? DataStartTime { get; private set; }

        /// <summary>
        /// DalteNo files: the ID of the video the data came from.
        /// </summary>
        public string UniqueID { get; private set; }

        public int CurrentRow { get; private set; }

        /// <summary>
        /// Current data time in seconds; setting it moves CurrentRow to the row at that time.
        /// </summary>
        public double CurrentTime
        {
            get { return this.currentTime; }
            set
            {
                this.currentTime = value;
                this.CurrentRow = this.GetRowIndexFromTime(value);
            }
        }

        /// <summary>
        /// Colour of the file in the window's data file list.
        /// </summary>
        public SolidColorBrush DataFileTagBrush
        {
            get { return this.dataFileTagBrush; }
            set
            {
                this.dataFileTagBrush = value;
                OnPropertyChanged("DataFileTagBrush");
            }
        }

        /// <summary>
        /// Reads the data file with this profile. Returns null when it succeeded, otherwise the
        /// error to show.
        /// </summary>
        public string OpenDataFile(string fileName)
        {
            try
            {
                this.DataFilename = fileName;
                string[] lines = File.ReadAllLines(fileName);
                List<int> headerLines;
                int dataStart;
                this.FindHeaderAndDataLines(lines, out headerLines, out dataStart);
                if (headerLines.Count == 0)
                    return "The data profile '" + this.Name + "' has no header line for the file '" + fileName + "'.";
                if (dataStart < 0)
                    return "The data profile '" + this.Name + "' has no data start line for the file '" + fileName + "'.";

                this.fileColumnNames = this.ReadHeader(lines, headerLines);
                int fileTimeColumn = -1;
                for (int i = 0; i < this.fileColumnNames.Length && fileTimeColumn < 0; i++)
                {
                    ColumnMapping mapping = GetColumnMapping(this.fileColumnNames[i]);
                    if (mapping != null && mapping.DataType.Category == DataProfileManager.Singleton.RequiredCategoryName)
                        fileTimeColumn = i;
                }
                if (fileTimeColumn < 0)
                    return "The data profile '" + this.Name + "' maps no column of the file '" + fileName + "' to the time.";

                string uniqueID = null;
                DateTime? startTime = null;
                if (this.IsDalteNoData)
                    GetDalteNoDataInfo(fileName, 20, out uniqueID, out startTime);
                this.UniqueID = uniqueID;

                // Data rows; rows without a time are left out.
                IFormatProvider format = this.NumberFormat;
                DateTime? firstDate = null;
                List<double[]> newRows = new List<double[]>();
                for (int lineIndex = dataStart; lineIndex < lines.Length; lineIndex++)
                {
                    string[] fields = this.SplitLine(lines[lineIndex]);
                    if (fields.Length <= fileTimeColumn || fields[fileTimeColumn].Length == 0)
                        continue;

                    double[] row = new double[this.fileColumnNames.Length];
                    for (int i = 0; i < row.Length; i++)
                    {
                        row[i] = i < fields.Length ? ParseValue(fields[i], format) : double.NaN;
                    }
                    if (double.IsNaN(row[fileTimeColumn]))
                    {
                        DateTime date;
                        if (!DateTime.TryParseExact(fields[fileTimeColumn], "yyyy/MM/dd HH:mm:ss.fff", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out date) &&
                            !DateTime.TryParse(fields[fileTimeColumn], CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out date))
                            continue;
                        if (!firstDate.HasValue)
                            firstDate = date;
                        row[fileTimeColumn] = (date - firstDate.Value).TotalSeconds;
                    }
                    newRows.Add(row);
                }
                this.DataStartTime = startTime ?? firstDate;

                if (this.SortByTime)
                {
                    // OrderBy is a stable sort, so rows with equal times keep their file order.
                    newRows = new List<double[]>(System.Linq.Enumerable.OrderBy(newRows, r => r[fileTimeColumn]));
                }

                // Data trims (data seconds): a start trim above 0 and an end trim of 0 or more.
                if (this.StartTrim > 0 || this.EndTrim >= 0)
                {
                    newRows.RemoveAll(r => (this.StartTrim > 0 && r[fileTimeColumn] < this.StartTrim) ||
                                           (this.EndTrim >= 0 && r[fileTimeColumn] > this.EndTrim));
                }
                this.rows = newRows;

                this.BuildColumns();
                this.InitializeCalculators();
                this.CurrentTime = this.currentTime;
                Trace.WriteLine("Read " + this.rows.Count + " rows of " + this.fileColumnNames.Length + " columns from '" + fileName + "' with profile '" + this.Name + "'");
                return null;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error reading data file '" + fileName + "' with profile '" + this.Name + "': " + ex);
                return "Error reading data file '" + fileName + "': " + ex.Message;
            }
        }

        /// <summary>
        /// Reads only the column names of the file, so that DataColumns lists the columns it would
        /// have (with no rows).
        /// </summary>
        public void EnumerateHeaders(string dataFileName)
        {
            string[] lines = File.ReadAllLines(dataFileName);
            List<int> headerLines;
            int dataStart;
            this.FindHeaderAndDataLines(lines, out headerLines, out dataStart);
            this.fileColumnNames = this.ReadHeader(lines, headerLines);
            this.rows = new List<double[]>();
            this.BuildColumns();
        }

        /// <summary>
        /// Takes the loaded data of another profile read from the same file, and initializes this
        /// profile's calculators on it.
        /// </summary>
        public void TakeDataFrom(DataProfile other)
        {
            this.DataFilename = other.DataFilename;
            this.fileColumnNames = other.fileColumnNames;
            this.rows = other.rows;
            this.DataStartTime = other.DataStartTime;
            this.UniqueID = other.UniqueID;
            this.BuildColumns();
            this.InitializeCalculators();
            this.CurrentTime = this.currentTime;
        }

        public int GetColumnIndex(string name)
        {
            for (int i = 0; i < this.columnNames.Length; i++)
            {
                if (this.columnNames[i] == name)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// The first column mapping that matches the column name, or null.
        /// </summary>
        public ColumnMapping GetColumnMapping(string columnName)
        {
            foreach (ColumnMapping mapping in this.columnMappings)
            {
                if (mapping.InputColumnMatcher.IsMatch(columnName))
                    return mapping;
            }
            return null;
        }

        /// <summary>
        /// Index of the first column mapped to the data type (strict: same category and name,
        /// otherwise the same name), or of the lap-related column of that name; -1 if none.
        /// </summary>
        public int GetMappedColumnIndex(DataProfileManager.DataType dataType, bool strict)
        {
            if (dataType == null)
                return -1;
            for (int i = 0; i < this.columnNames.Length; i++)
            {
                ColumnMapping mapping = GetColumnMapping(this.columnNames[i]);
                if (mapping != null && (strict ? mapping.DataType.IsEqual(dataType) : mapping.DataType.Name == dataType.Name))
                    return i;
            }
            if (Array.IndexOf(DataProfileManager.LAP_RELATED_CALCULATED_DATA_TYPE_NAMES, dataType.Name) >= 0)
                return GetColumnIndex(dataType.Name);
            return -1;
        }

        /// <summary>
        /// Value of any column at a row; NaN for a row or column that does not exist.
        /// </summary>
        public double GetDataValueAtRowIndex(int row, int column)
        {
            if (row < 0 || row >= this.rows.Count || column < 0 || column >= this.dataColumns.Count)
                return double.NaN;
            return this.dataColumns[column].GetValueAtRowIndex(this, row);
        }

        /// <summary>
        /// The value as read from the file (NaN if blank); for a calculated column, the value its
        /// calculator gives. NaN for a row or column that does not exist.
        /// </summary>
        public double GetRawDataValueAtRowIndex(int row, int column)
        {
            if (column < this.fileColumnNames.Length)
                return GetFileValue(row, column);
            return GetDataValueAtRowIndex(row, column);
        }

        /// <summary>
        /// Value of a column at the current row (lap-related columns give the current lap values).
        /// </summary>
        public double GetCurrentDataValue(int column)
        {
            if (column < 0 || column >= this.dataColumns.Count || this.rows.Count == 0)
                return double.NaN;
            return this.dataColumns[column].GetCurrentValue(this);
        }

        /// <summary>
        /// The last row whose time is at or before the time (the first row before the data starts).
        /// </summary>
        public int GetRowIndexFromTime(double time)
        {
            int low = 0;
            int high = this.rows.Count - 1;
            if (high < 0 || this.timeColumnIndex < 0)
                return 0;
            while (low < high)
            {
                int mid = (low + high + 1) / 2;
                if (this.rows[mid][this.timeColumnIndex] <= time)
                    low = mid;
                else
                    high = mid - 1;
            }
            return low;
        }

        /// <summary>
        /// Moves to a row (the data viewer reads each row's current values).
        /// </summary>
        public void SetDataViewerRow(int row)
        {
            this.currentTime = GetDataValueAtRowIndex(row, this.timeColumnIndex);
            this.CurrentRow = row;
        }

        /// <summary>
        /// Meters per degree of longitude and latitude at the middle of the track, from the
        /// profile's degrees-to-cartesian converter (which then uses them); 1 and 1 without one.
        /// </summary>
        public void GetLatitudeLongitudeScalar(out double longitudeScalar, out double latitudeScalar)
        {
            longitudeScalar = latitudeScalar = 1.0;
            DegreesToCartesianConverter converter = this.FindDegreesConverter();
            if (converter != null && this.rows.Count > 0)
            {
                converter.GetLatitudeLongitudeScalar(this, out longitudeScalar, out latitudeScalar);
                // A file that used a reference file's scaling goes back to its own.
                this.gpsScalarsChanged |= !double.IsNaN(this.refLongitudeScalar);
                this.refLongitudeScalar = this.refLatitudeScalar = double.NaN;
            }
        }

        /// <summary>
        /// Makes this DalteNo file use the degrees-to-distance scaling of the reference DalteNo
        /// file, so that all of them share one map. InitializeGPSExtent then applies it.
        /// </summary>
        public void UseRefDalteNoDataProfileParameters(DataProfile reference, double longitudeScalar, double latitudeScalar)
        {
            this.refLongitudeScalar = longitudeScalar;
            this.refLatitudeScalar = latitudeScalar;
            DegreesToCartesianConverter converter = this.FindDegreesConverter();
            if (converter != null)
            {
                converter.SetLatitudeLongitudeScalar(longitudeScalar, latitudeScalar);
                this.gpsScalarsChanged = true;
            }
        }

        /// <summary>
        /// Brings the GPS positions up to date with the degrees-to-distance scaling: when it was
        /// changed since the calculators were initialized, the calculators after the converter
        /// (which may read positions) are initialized again.
        /// </summary>
        public void InitializeGPSExtent()
        {
            if (!this.gpsScalarsChanged)
                return;
            this.gpsScalarsChanged = false;
            int index = this.calculators.IndexOf(this.FindDegreesConverter());
            for (int i = index + 1; i < this.calculators.Count; i++)
            {
                this.calculators[i].Initialize(this);
            }
        }

        private DegreesToCartesianConverter FindDegreesConverter()
        {
            foreach (Calculator calc in this.calculators)
            {
                if (calc is DegreesToCartesianConverter)
                    return (DegreesToCartesianConverter)calc;
            }
            return null;
        }

        /// <summary>
        /// Reads a DalteNo file's unique ID and start time from its first lines: the line
        /// "Unique ID:,&lt;id&gt;" (quotes allowed), whose last 14 characters are the UTC start
        /// time as yyyyMMddHHmmss. Both stay null when not found.
        /// </summary>
        public static void GetDalteNoDataInfo(string csvFilename, int maxLines, out string uniqueID, out DateTime? startTime)
        {
            uniqueID = null;
            startTime = null;
            using (StreamReader reader = new StreamReader(csvFilename))
            {
                for (int i = 0; i < maxLines; i++)
                {
                    string line = reader.ReadLine();
                    if (line == null)
                        break;
                    string[] fields = line.Split(',');
                    if (fields.Length < 2 || !fields[0].Trim().Trim('"').TrimEnd(':').Trim().Equals("Unique ID", StringComparison.OrdinalIgnoreCase))
                        continue;

                    uniqueID = fields[1].Trim().Trim('"');
                    DateTime dt;
                    if (uniqueID.Length >= 14 &&
                        DateTime.TryParseExact(uniqueID.Substring(uniqueID.Length - 14), "yyyyMMddHHmmss", CultureInfo.InvariantCulture,
                                               DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out dt))
                    {
                        startTime = dt;
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// True when both IDs are given and equal (ignoring case and surrounding spaces).
        /// </summary>
        public static bool UniqueIDsEqual(string id1, string id2)
        {
            return !string.IsNullOrEmpty(id1) && !string.IsNullOrEmpty(id2) &&
                   id1.Trim().Equals(id2.Trim(), StringComparison.OrdinalIgnoreCase);
        }

        private IFormatProvider NumberFormat
        {
            get
            {
                NumberFormatInfo nfi = (NumberFormatInfo)CultureInfo.InvariantCulture.NumberFormat.Clone();
                if (this.UseEuroDecimalFormat)
                {
                    nfi.NumberDecimalSeparator = ",";
                    nfi.NumberGroupSeparator = ".";
                }
                return nfi;
            }
        }

        private static double ParseValue(string field, IFormatProvider format)
        {
            double value;
            if (field.Length > 0 && double.TryParse(field, NumberStyles.Float, format, out value))
                return value;
            return double.NaN;
        }

        internal double GetFileValue(int row, int fileColumn)
        {
            if (row < 0 || row >= this.rows.Count || fileColumn < 0 || fileColumn >= this.fileColumnNames.Length)
                return double.NaN;
            return this.rows[row][fileColumn];
        }

        /// <summary>
        /// Splits a line at the separators; values may be in double quotes (which may hold
        /// separators), runs of spaces count as one separator, values are trimmed.
        /// </summary>
        private string[] SplitLine(string line)
        {
            List<string> fields = new List<string>();
            StringBuilder field = new StringBuilder();
            bool inQuotes = false;
            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                if (c == '"')
                {
                    inQuotes = !inQuotes;
                }
                else if (!inQuotes && Array.IndexOf(this.valueSeparators, c) >= 0)
                {
                    if (c == ' ' && (field.ToString().Trim().Length == 0 || (i + 1 < line.Length && line[i + 1] == ' ')))
                        continue;
                    fields.Add(field.ToString().Trim());
                    field.Length = 0;
                }
                else
                {
                    field.Append(c);
                }
            }
            fields.Add(field.ToString().Trim());
            return fields.ToArray();
        }

        private string[] ReadHeader(string[] lines, List<int> headerLines)
        {
            List<string> names = new List<string>();
            foreach (int lineIndex in headerLines)
            {
                if (lineIndex >= lines.Length)
                    continue;
                string[] fields = this.SplitLine(lines[lineIndex]);
                for (int i = 0; i < fields.Length; i++)
                {
                    if (i == names.Count)
                        names.Add(fields[i]);
                    else if (fields[i].Length > 0)
                        names[i] = names[i].Length > 0 ? names[i] + " " + fields[i] : fields[i];
                }
            }
            return names.ToArray();
        }

        /// <summary>
        /// The profile's header and data start lines; AiM and DriftBox files are searched for them:
        /// the data starts at the first line of numbers followed by one with as many values, and the
        /// header is the line above it with as many names that starts with "Time", else the nearest.
        /// </summary>
        private void FindHeaderAndDataLines(string[] lines, out List<int> headerLines, out int dataStart)
        {
            headerLines = new List<int>(this.headerLineIndices);
            dataStart = this.DataStartLineIndex;
            if (!this.IsAiMData && !this.IsDriftBoxData)
                return;

            headerLines.Clear();
            dataStart = -1;
            IFormatProvider format = this.NumberFormat;
            for (int i = 0; i + 1 < lines.Length && dataStart < 0; i++)
            {
                string[] fields = this.SplitLine(lines[i]);
                if (fields.Length >= 2 && this.IsNumberLine(fields, format) && this.SplitLine(lines[i + 1]).Length == fields.Length)
                    dataStart = i;
            }
            if (dataStart < 0)
                return;

            int columnCount = this.SplitLine(lines[dataStart]).Length;
            for (int i = dataStart - 1; i >= 0; i--)
            {
                string[] fields = this.SplitLine(lines[i]);
                if (fields.Length != columnCount || this.IsNumberLine(fields, format))
                    continue;
                if (headerLines.Count == 0)
                    headerLines.Add(i);
                if (fields[0].Equals("Time", StringComparison.OrdinalIgnoreCase))
                {
                    headerLines[0] = i;
                    break;
                }
            }
        }

        private bool IsNumberLine(string[] fields, IFormatProvider format)
        {
            bool any = false;
            foreach (string field in fields)
            {
                if (field.Length == 0)
                    continue;
                if (double.IsNaN(ParseValue(field, format)))
                    return false;
                any = true;
            }
            return any;
        }

        /// <summary>
        /// Builds DataColumns (file columns, calculator outputs, lap-related columns) and finds the
        /// time, GPS and G-force columns.
        /// </summary>
        private void BuildColumns()
        {
            this.dataColumns.Clear();
            for (int i = 0; i < this.fileColumnNames.Length; i++)
            {
                this.dataColumns.Add(new DataColumn(this.fileColumnNames[i], i));
            }
            this.lapInfoCalculator = new LapInfoCalculator();
            List<Calculator> all = new List<Calculator>(this.calculators);
            all.Add(this.lapInfoCalculator);
            foreach (Calculator calc in all)
            {
                for (int i = 0; i < calc.OutputColumnNames.Count; i++)
                {
                    this.dataColumns.Add(new DataColumn(calc.OutputColumnNames[i], calc, i));
                }
            }
            this.columnNames = new string[this.dataColumns.Count];
            for (int i = 0; i < this.columnNames.Length; i++)
            {
                this.columnNames[i] = this.dataColumns[i].Name;
            }

            this.timeColumnIndex = -1;
            for (int i = 0; i < this.fileColumnNames.Length && this.timeColumnIndex < 0; i++)
            {
                ColumnMapping mapping = GetColumnMapping(this.fileColumnNames[i]);
                if (mapping != null && mapping.DataType.Category == DataProfileManager.Singleton.RequiredCategoryName)
                    this.timeColumnIndex = i;
            }
            DataProfileManager manager = DataProfileManager.Singleton;
            this.gpsXColumnIndex = GetMappedColumnIndex(manager.GpsXDataType, true);
            this.gpsYColumnIndex = GetMappedColumnIndex(manager.GpsYDataType, true);
            this.latGColumnIndex = GetMappedColumnIndex(manager.LatGDataType, true);
            this.accelGColumnIndex = GetMappedColumnIndex(manager.AccelGDataType, true);
        }

        /// <summary>
        /// Initializes the calculators in list order (each may read the columns before it). The
        /// degrees-to-cartesian converter gets its scaling first: the reference file's for a DalteNo
        /// file that shares one, else from this file's own positions.
        /// </summary>
        private void InitializeCalculators()
        {
            foreach (Calculator calc in this.calculators)
            {
                calc.Initialize(this);
                DegreesToCartesianConverter converter = calc as DegreesToCartesianConverter;
                if (converter != null && this.rows.Count > 0)
                {
                    if (double.IsNaN(this.refLongitudeScalar))
                    {
                        double longitudeScalar, latitudeScalar;
                        converter.GetLatitudeLongitudeScalar(this, out longitudeScalar, out latitudeScalar);
                    }
                    else
                    {
                        converter.SetLatitudeLongitudeScalar(this.refLongitudeScalar, this.refLatitudeScalar);
                    }
                }
            }
            this.lapInfoCalculator.Initialize(this);
            this.gpsScalarsChanged = false;
        }

        #endregion

        #region Sync with video

        /// <summary>
        /// True when the data is tied to the video by SyncOffset.
        /// </summary>
        public bool Synced { get; set; }

        /// <summary>
        /// Data seconds minus video seconds.
        /// </summary>
        public double SyncOffset { get; set; }

        public void Sync(double offset)
        {
            this.SyncOffset = offset;
            this.Synced = true;
        }

        /// <summary>
        /// Data time (seconds) at a video time (seconds).
        /// </summary>
        public double GetVideoTimeValue(double videoSeconds)
        {
            return videoSeconds + this.SyncOffset;
        }

        /// <summary>
        /// Video time (seconds) at a data time (seconds).
        /// </summary>
        public double GetVideoTimeFromData(double dataSeconds)
        {
            return dataSeconds - this.SyncOffset;
        }

        /// <summary>
        /// Data seconds before which rows are left out when the file is read (0: none).
        /// </summary>
        public double StartTrim { get; set; }

        /// <summary>
        /// Data seconds after which rows are left out when the file is read (-1: none).
        /// </summary>
        public double EndTrim { get; set; }

        #endregion

        #region Project data

        /// <summary>
        /// Writes the file's settings in the project as attributes (and LapSplits) of its DataFile
        /// node.
        /// </summary>
        public void SerializeProjectData(XmlDocument doc, XmlElement dataFile)
        {
            XMLTools.AddAttribute(doc, dataFile, "profile", this.Name);
            XMLTools.AddAttribute(doc, dataFile, "fileName", this.DataFilename);
            XMLTools.AddAttribute(doc, dataFile, "currentTime", this.currentTime);
            XMLTools.AddAttribute(doc, dataFile, "synced", this.Synced);
            XMLTools.AddAttribute(doc, dataFile, "syncOffset", this.SyncOffset);
            XMLTools.AddAttribute(doc, dataFile, "startTrim", this.StartTrim);
            XMLTools.AddAttribute(doc, dataFile, "endTrim", this.EndTrim);
            XMLTools.AddAttribute(doc, dataFile, "closedCourse", this.ClosedCourse);
            XMLTools.AddAttribute(doc, dataFile, "lapStartX", this.LapStart.X);
            XMLTools.AddAttribute(doc, dataFile, "lapStartY", this.LapStart.Y);
            XMLTools.AddAttribute(doc, dataFile, "lapEndX", this.LapEnd.X);
            XMLTools.AddAttribute(doc, dataFile, "lapEndY", this.LapEnd.Y);
            XMLTools.AddAttribute(doc, dataFile, "startFinishSetInUI", this.StartFinishSetInUI);
            XMLTools.AddAttribute(doc, dataFile, "lapToDraw", this.LapToDraw);
            XMLTools.AddAttribute(doc, dataFile, "startFinishDistanceThreshold", this.StartFinishDistanceThreshold);
            XMLTools.AddAttribute(doc, dataFile, "showDistanceThreshold", this.ShowDistanceThreshold);
            XMLTools.AddAttribute(doc, dataFile, "ignoreFirstLap", this.IgnoreFirstLap);
            XMLTools.AddAttribute(doc, dataFile, "ignoreLastLap", this.IgnoreLastLap);
            XMLTools.AddAttribute(doc, dataFile, "lapTimeHoldSecs", this.LapTimeHoldSecs);
            XmlElement splits = XMLTools.AddSubNode(doc, dataFile, LAP_SPLITS_NODE_NAME);
            foreach (SplitElement split in this.SplitList)
            {
                XmlElement node = XMLTools.AddSubNode(doc, splits, LAP_SPLIT_NODE_NAME);
                XMLTools.AddAttribute(doc, node, "name", split.Name ?? "");
                XMLTools.AddAttribute(doc, node, "number", split.Number);
                XMLTools.AddAttribute(doc, node, "x", split.X);
                XMLTools.AddAttribute(doc, node, "y", split.Y);
            }
        }

        /// <summary>
        /// Reads the file's settings from its DataFile node in the project (before OpenDataFile).
        /// Files converted from version 1 have no synced attribute and were synced.
        /// </summary>
        public void DeSerializeProjectData(XPathNavigator dataFile)
        {
            this.DataFilename = XMLTools.GetStringAttribute(dataFile, "fileName", null);
            this.currentTime = XMLTools.GetDoubleAttribute(dataFile, "currentTime", 0).Value;
            this.Synced = XMLTools.GetBoolAttribute(dataFile, "synced", true).Value;
            this.SyncOffset = XMLTools.GetDoubleAttribute(dataFile, "syncOffset", 0).Value;
            this.StartTrim = XMLTools.GetDoubleAttribute(dataFile, "startTrim", 0).Value;
            this.EndTrim = XMLTools.GetDoubleAttribute(dataFile, "endTrim", -1).Value;
            this.ClosedCourse = XMLTools.GetBoolAttribute(dataFile, "closedCourse", this.ClosedCourse).Value;
            this.LapStart = new System.Windows.Point(XMLTools.GetDoubleAttribute(dataFile, "lapStartX", 0).Value, XMLTools.GetDoubleAttribute(dataFile, "lapStartY", 0).Value);
            this.LapEnd = new System.Windows.Point(XMLTools.GetDoubleAttribute(dataFile, "lapEndX", 0).Value, XMLTools.GetDoubleAttribute(dataFile, "lapEndY", 0).Value);
            this.StartFinishSetInUI = XMLTools.GetBoolAttribute(dataFile, "startFinishSetInUI", false).Value;
            this.LapToDraw = XMLTools.GetInt32Attribute(dataFile, "lapToDraw", 0).Value;
            this.StartFinishDistanceThreshold = XMLTools.GetDoubleAttribute(dataFile, "startFinishDistanceThreshold", this.StartFinishDistanceThreshold).Value;
            this.ShowDistanceThreshold = XMLTools.GetBoolAttribute(dataFile, "showDistanceThreshold", this.ShowDistanceThreshold).Value;
            this.IgnoreFirstLap = XMLTools.GetBoolAttribute(dataFile, "ignoreFirstLap", this.IgnoreFirstLap).Value;
            this.IgnoreLastLap = XMLTools.GetBoolAttribute(dataFile, "ignoreLastLap", this.IgnoreLastLap).Value;
            this.LapTimeHoldSecs = XMLTools.GetDoubleAttribute(dataFile, "lapTimeHoldSecs", this.LapTimeHoldSecs).Value;
            this.SplitList.Clear();
            XPathNodeIterator iter = dataFile.Select(LAP_SPLITS_NODE_NAME + "/" + LAP_SPLIT_NODE_NAME);
            while (iter.MoveNext())
            {
                SplitElement split = new SplitElement();
                split.Name = XMLTools.GetStringAttribute(iter.Current, "name", "");
                int number;
                int.TryParse(XMLTools.GetStringAttribute(iter.Current, "number", ""), out number);
                split.Number = number;
                split.X = XMLTools.GetDoubleAttribute(iter.Current, "x", 0).Value;
                split.Y = XMLTools.GetDoubleAttribute(iter.Current, "y", 0).Value;
                this.SplitList.Add(split);
            }
        }

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(name));
        }
    }
}
