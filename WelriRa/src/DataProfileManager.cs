/*
 * Holds the program's data categories, its data types and its data profiles, and prepares the data
 * files that profiles read. On first use, Singleton builds the calculator prototypes and the
 * lap-related category. When a data directory is set, it then copies the shipped files into that
 * directory, reads the built-in and custom data type files, and loads every profile XML. Profile
 * lookup, matching a file to its best profile, and name checks all work on the shared profile
 * list. HandlePotentialDataFile extracts or converts a chosen file into a destination directory
 * and returns the path that a profile should read.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using ICSharpCode.SharpZipLib.Zip;
using WelriRa.DataLoggers;
using WelriRa.Settings;

namespace WelriRa
{
    /// <summary>
    /// Keeps the data profiles of the data directory, the data categories and types that profile
    /// columns map to, and the calculator prototypes. Also turns logger files of other formats into
    /// the program's CSV before a profile reads them.
    /// </summary>
    public class DataProfileManager
    {
        /// <summary>
        /// A data type, named within its category.
        /// </summary>
        public class DataType
        {
            /// <summary>
            /// The category is kept as a plain name, so a type stays tied to the category it was
            /// read under until the data types are loaded again.
            /// </summary>
            public DataType(string category, string name, bool isReadOnly)
            {
                this.Category = category;
                this.Name = name;
                this.IsReadOnly = isReadOnly;
            }

            public string Category { get; set; }

            public string Name { get; set; }

            public bool IsReadOnly { get; set; }

            /// <summary>
            /// Compares category and name only, ignoring IsReadOnly, so a placeholder from
            /// GetDataType equals the real type of the same name.
            /// </summary>
            public bool IsEqual(DataType other)
            {
                return other != null && this.Category == other.Category && this.Name == other.Name;
            }
        }

        /// <summary>
        /// A named group of data types.
        /// </summary>
        public class DataCategory
        {
            /// <summary>
            /// The list is exposed directly through DataTypes, so callers add and remove types on
            /// this very list.
            /// </summary>
            private readonly List<DataType> dataTypes = new List<DataType>();

            public DataCategory(string name, bool isReadOnly)
            {
                this.Name = name;
                this.IsReadOnly = isReadOnly;
            }

            public string Name { get; set; }

            public bool IsReadOnly { get; set; }

            public IList<DataType> DataTypes
            {
                get { return this.dataTypes; }
            }
        }

        /// <summary>
        /// Names of the columns LapInfoCalculator appends to every data file, in the order of its
        /// column indices.
        /// </summary>
        public static readonly string[] LAP_RELATED_CALCULATED_DATA_TYPE_NAMES =
        {
            "Total Lap Count",
            "Laps Remaining",
            "Current Lap #",
            "Current Lap Time",
            "Current Lap Distance",
            "Previous Lap Time",
            "Fastest Lap, Time",
            "Fastest Lap, #",
            "Fastest Lap, Same Pos, Time Diff",
            "Fastest Lap So Far, Time",
            "Fastest Lap So Far, #",
            "Fastest Lap So Far, Same Pos, Time Diff",
            "Total Segment Count",
            "Segments Remaining",
            "Current Segment #",
            "Current Segment Time",
            "Previous Segment Time",
            "Same Segment, Fastest Lap, Time",
            "Same Segment, Fastest Lap, Same Pos, Time Diff",
            "Same Segment, Fastest Lap So Far, Time",
            "Same Segment, Fastest Lap So Far, Same Pos, Time Diff",
            "Same Segment, Fastest, Time",
            "Same Segment, Fastest, Lap #",
            "Same Segment, Fastest, Same Pos, Time Diff",
            "Same Segment, Fastest So Far, Time",
            "Same Segment, Fastest So Far, Lap #",
            "Same Segment, Fastest So Far, Same Pos, Time Diff"
        };

        /// <summary>
        /// Semicolon-separated wildcard patterns; ExtractDataFile looks for "*&lt;ext&gt;;" in this
        /// string, so every pattern except the last must end with a semicolon.
        /// </summary>
        public const string DataFileExtensions = "*.csv;*.txt;*.gpx;*.tcx;*.fit;*.hrm;*.nmea;*.log;*.sa;*.fuel;*.zip";

        private const string DATA_PROFILES_DIR_NAME = "DataProfiles";
        /// <summary>
        /// The angle brackets keep these names apart from category names that come from the data
        /// type files.
        /// </summary>
        private const string REQUIRED_CATEGORY_NAME = "<Required>";
        private const string LAP_RELATED_CATEGORY_NAME = "<Calculated, Lap-Related>";
        private const string POSITIONAL_CATEGORY_NAME = "Positional";
        private const string G_FORCES_CATEGORY_NAME = "G-Forces";

        private const string DATA_TYPES_NODE_NAME = "DataTypes";
        private const string DATA_CATEGORY_NODE_NAME = "DataCategory";
        private const string DATA_TYPE_NODE_NAME = "DataType";
        private const string VERSION_ATTRIBUTE_NAME = "version";
        private const string NAME_ATTRIBUTE_NAME = "name";
        private const string READ_ONLY_ATTRIBUTE_NAME = "readOnly";
        /// <summary>
        /// Written as the version attribute of the root node by SaveCustomDataTypes.
        /// </summary>
        private const int CURRENT_DATA_TYPES_FILE_VERSION = 1;

        private static DataProfileManager s_singleton;

        /// <summary>
        /// Replaced as a whole by LoadDataTypes and by the setter, so a reference held from an
        /// earlier read can go stale.
        /// </summary>
        private Dictionary<string, DataCategory> mappableDataTypes;
        /// <summary>
        /// Built in the constructor and kept out of mappableDataTypes, so it is never written by
        /// SaveCustomDataTypes and cannot be a mapping target.
        /// </summary>
        private readonly DataCategory lapRelatedCategory;
        private readonly ObservableCollection<DataProfile> profiles = new ObservableCollection<DataProfile>();
        private readonly Dictionary<string, Calculator> calculatorList = new Dictionary<string, Calculator>();

        private DataProfileManager()
        {
            this.lapRelatedCategory = new DataCategory(LAP_RELATED_CATEGORY_NAME, true);
            foreach (string name in LAP_RELATED_CALCULATED_DATA_TYPE_NAMES)
            {
                // Each lap type is read-only and carries the category name, so IsEqual matches it
                // against types that GetDataType looks up.
                this.lapRelatedCategory.DataTypes.Add(new DataType(LAP_RELATED_CATEGORY_NAME, name, true));
            }

            // Every calculator a profile can hold, keyed by the node name it is saved under.
            // LapInfoCalculator is not among them: each data file gets its columns anyway.
            Calculator[] prototypes =
            {
                new AngleConverter(), new AscentDescentCalculator(), new AveragingCalculator(),
                new CoordinateConverter(), new CurrentGearCalculator(), new DegreesToCartesianConverter(),
                new DeltaValueCalculator(), new DistanceConverter(), new DistanceTravelledCalculator(),
                new GPSAccelerationCalculator(), new HeadingCalculator(), new HPAndTorqueCalculator(),
                new LapSummaryCalculator(), new LinearInterpolator(), new MathCalculator(),
                new PpmToRpmConverter(), new PressureConverter(), new SpeedConverter(),
                new TemperatureConverter(), new UsePreviousValueCalculator()
            };
            foreach (Calculator calculator in prototypes)
            {
                // Dictionary.Add throws on a duplicate key, so every prototype must have a
                // distinct XmlNodeName.
                this.calculatorList.Add(calculator.XmlNodeName, calculator);
            }

            // Starts empty, so an instance made without a data directory has no mappable types
            // until LoadDataTypes runs.
            this.mappableDataTypes = new Dictionary<string, DataCategory>();
        }

        /// <summary>
        /// Created on first use; the profiles are loaded once the instance is set, because loading
        /// a profile looks up the calculator prototypes here.
        /// </summary>
        public static DataProfileManager Singleton
        {
            get
            {
                if (s_singleton == null)
                {
                    s_singleton = new DataProfileManager();
                    // Without a data directory, the instance keeps its empty type and profile
                    // lists.
                    if (ApplicationSettings.Singleton.DataDirectory != null)
                    {
                        // The shipped files are copied first so that LoadDataTypes and
                        // EnumerateProfiles read the fresh copies from the data directory.
                        s_singleton.InstallBuiltInFiles();
                        s_singleton.LoadDataTypes();
                        s_singleton.EnumerateProfiles();
                    }
                }
                return s_singleton;
            }
        }

        #region Data types

        /// <summary>
        /// All categories, the lap-related calculated ones included (gauge inputs).
        /// </summary>
        public IDictionary<string, DataCategory> DataTypes
        {
            get
            {
                // A new dictionary is built on each read: adding keys to it leaves
                // mappableDataTypes untouched, but the category objects inside are shared.
                Dictionary<string, DataCategory> all = new Dictionary<string, DataCategory>(this.mappableDataTypes);
                // Set last, so it replaces any category of the same name read from the files.
                all[LAP_RELATED_CATEGORY_NAME] = this.lapRelatedCategory;
                return all;
            }
        }

        /// <summary>
        /// The categories a profile's columns can be mapped to: DataTypes.xml plus CustomDataTypes.xml.
        /// </summary>
        public Dictionary<string, DataCategory> MappableDataTypes
        {
            get { return this.mappableDataTypes; }
            set { this.mappableDataTypes = value; }
        }

        public string RequiredCategoryName
        {
            get { return REQUIRED_CATEGORY_NAME; }
        }

        public string LapTimingInputsCategoryName
        {
            get { return LAP_RELATED_CATEGORY_NAME; }
        }

        public DataType GpsXDataType
        {
            // Looked up on every read; if the positional category lacks this name, the result is a
            // new writable type rather than null.
            get { return GetDataType(POSITIONAL_CATEGORY_NAME, "Longitude / X Position (Feet)"); }
        }

        public DataType GpsYDataType
        {
            get { return GetDataType(POSITIONAL_CATEGORY_NAME, "Latitude / Y Position (Feet)"); }
        }

        public DataType LatGDataType
        {
            get { return GetDataType(G_FORCES_CATEGORY_NAME, "Lateral Gs"); }
        }

        public DataType AccelGDataType
        {
            get { return GetDataType(G_FORCES_CATEGORY_NAME, "Acceleration Gs"); }
        }

        /// <summary>
        /// Returns the known data type of that category and name. A type that is not (or no
        /// longer) defined, such as one of a gauge made elsewhere, is returned as a new writable
        /// type so that it can still be matched by name.
        /// </summary>
        public DataType GetDataType(string category, string name)
        {
            DataCategory dataCategory;
            // Goes through DataTypes, so lap-related names resolve too; a name that appears twice
            // in a category returns its first entry.
            if (DataTypes.TryGetValue(category, out dataCategory))
            {
                foreach (DataType dataType in dataCategory.DataTypes)
                {
                    if (dataType.Name == name)
                    {
                        return dataType;
                    }
                }
            }

            Trace.WriteLine("Unknown data type '" + category + "' / '" + name + "'");
            return new DataType(category, name, false);
        }

        public bool IsDataCategoryNameValid(string name, out string reason)
        {
            reason = null;
            if (String.IsNullOrEmpty(name))
            {
                reason = "The data category name cannot be empty.";
            }
            else if (DataTypes.ContainsKey(name))
            {
                reason = "A data category named '" + name + "' already exists.";
            }
            return reason == null;
        }

        public bool IsDataTypeNameValid(string category, string name, out string reason)
        {
            reason = null;
            DataCategory dataCategory;
            if (String.IsNullOrEmpty(name))
            {
                reason = "The data type name cannot be empty.";
            }
            else if (this.mappableDataTypes.TryGetValue(category, out dataCategory))
            {
                foreach (DataType dataType in dataCategory.DataTypes)
                {
                    if (dataType.Name.Equals(name, StringComparison.CurrentCultureIgnoreCase))
                    {
                        reason = "The data category '" + category + "' already has a data type named '" + name + "'.";
                        break;
                    }
                }
            }
            return reason == null;
        }

        /// <summary>
        /// Writes the user's categories and types (all that are not read-only) to CustomDataTypes.xml.
        /// </summary>
        public void SaveCustomDataTypes()
        {
            XmlDocument doc = new XmlDocument();
            XmlNode root = XMLTools.AddSubNode(doc, doc, DATA_TYPES_NODE_NAME);
            XMLTools.AddAttribute(doc, root, VERSION_ATTRIBUTE_NAME, CURRENT_DATA_TYPES_FILE_VERSION);
            foreach (DataCategory category in this.mappableDataTypes.Values)
            {
                // Created lazily, so a read-only category gets a node only if it holds at least
                // one user type.
                XmlNode categoryNode = null;
                foreach (DataType dataType in category.DataTypes)
                {
                    if (!dataType.IsReadOnly)
                    {
                        if (categoryNode == null)
                        {
                            // For a built-in category this writes readOnly="true". On reload the
                            // category already exists from DataTypes.xml, so the attribute is
                            // ignored and the types are merged into it.
                            categoryNode = AddCategoryNode(doc, root, category);
                        }
                        XmlNode typeNode = XMLTools.AddSubNode(doc, categoryNode, DATA_TYPE_NODE_NAME);
                        XMLTools.AddAttribute(doc, typeNode, NAME_ATTRIBUTE_NAME, dataType.Name);
                    }
                }
                // A writable category with no types is still saved, so empty user categories
                // survive a reload.
                if (categoryNode == null && !category.IsReadOnly)
                {
                    AddCategoryNode(doc, root, category);
                }
            }

            // The folder may not exist on a first save.
            Directory.CreateDirectory(Path.GetDirectoryName(ApplicationSettings.Singleton.CustomDataTypesFilename));
            XMLTools.SaveDocSafely(doc, ApplicationSettings.Singleton.CustomDataTypesFilename);
        }

        /// <summary>
        /// Called once the user's data types were edited and saved: they are read back so that
        /// every type carries the name of the category it now sits in.
        /// </summary>
        public void MapableDataTypesChanged()
        {
            // Rebuilding from the files drops any in-memory edit that SaveCustomDataTypes has not
            // written yet.
            LoadDataTypes();
        }

        private static XmlNode AddCategoryNode(XmlDocument doc, XmlNode root, DataCategory category)
        {
            XmlNode categoryNode = XMLTools.AddSubNode(doc, root, DATA_CATEGORY_NODE_NAME);
            XMLTools.AddAttribute(doc, categoryNode, NAME_ATTRIBUTE_NAME, category.Name);
            XMLTools.AddAttribute(doc, categoryNode, READ_ONLY_ATTRIBUTE_NAME, category.IsReadOnly);
            return categoryNode;
        }

        private void LoadDataTypes()
        {
            // Order matters: the built-in file is read first, so its categories exist and stay
            // read-only when the custom file adds types to them.
            this.mappableDataTypes = new Dictionary<string, DataCategory>();
            ReadDataTypesFile(ApplicationSettings.Singleton.DataTypesFilename, true);
            ReadDataTypesFile(ApplicationSettings.Singleton.CustomDataTypesFilename, false);
        }

        /// <summary>
        /// Adds the categories and types of one file; types of the built-in file are read-only.
        /// </summary>
        private void ReadDataTypesFile(string filename, bool builtIn)
        {
            // A missing file only logs a message; the types read so far stay in place.
            if (!File.Exists(filename))
            {
                Trace.WriteLine("No data types file '" + filename + "'");
                return;
            }

            try
            {
                XPathNavigator root = XMLTools.LoadXPathDocSafely(filename).CreateNavigator();
                XPathNodeIterator categories = root.Select(DATA_TYPES_NODE_NAME + "/" + DATA_CATEGORY_NODE_NAME);
                while (categories.MoveNext())
                {
                    string categoryName = XMLTools.GetRequiredStringAttribute(categories.Current, NAME_ATTRIBUTE_NAME);
                    DataCategory category;
                    // A category named in both files is merged. Its read-only flag comes from the
                    // first file that names it, and the second file's readOnly attribute is
                    // ignored.
                    if (!this.mappableDataTypes.TryGetValue(categoryName, out category))
                    {
                        // Built-in categories are always read-only; a custom one is read-only only
                        // when its attribute says true, and the default is false.
                        bool readOnly = builtIn || XMLTools.GetBoolAttribute(categories.Current, READ_ONLY_ATTRIBUTE_NAME, false).Value;
                        category = new DataCategory(categoryName, readOnly);
                        this.mappableDataTypes.Add(categoryName, category);
                    }

                    XPathNodeIterator types = categories.Current.Select(DATA_TYPE_NODE_NAME);
                    while (types.MoveNext())
                    {
                        string typeName = XMLTools.GetRequiredStringAttribute(types.Current, NAME_ATTRIBUTE_NAME);
                        // Type names are not checked for duplicates, so a name present in both
                        // files appears twice; GetDataType then returns the first entry.
                        category.DataTypes.Add(new DataType(categoryName, typeName, builtIn));
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error reading data types file '" + filename + "': " + ex);
            }
        }

        #endregion Data types

        #region Profiles

        public string DataProfilesDirectory
        {
            get { return Path.Combine(ApplicationSettings.Singleton.DataDirectory, DATA_PROFILES_DIR_NAME); }
        }

        public ObservableCollection<DataProfile> Profiles
        {
            get { return this.profiles; }
        }

        public IDictionary<string, Calculator> CalculatorList
        {
            get { return this.calculatorList; }
        }

        /// <summary>
        /// Reloads the profile list from the data profiles directory, sorted by name.
        /// </summary>
        public void EnumerateProfiles()
        {
            // Cleared first, so when the directory is missing the list ends up empty instead of
            // stale.
            this.profiles.Clear();
            if (!Directory.Exists(DataProfilesDirectory))
            {
                return;
            }

            List<DataProfile> loaded = new List<DataProfile>();
            foreach (string filename in Directory.GetFiles(DataProfilesDirectory, "*.xml"))
            {
                try
                {
                    loaded.Add(new DataProfile(filename));
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("Error loading data profile '" + filename + "': " + ex);
                }
            }
            // Sorting before adding means observers of the collection see the profiles in name
            // order, ignoring case.
            loaded.Sort((a, b) => String.Compare(a.Name, b.Name, StringComparison.CurrentCultureIgnoreCase));
            foreach (DataProfile profile in loaded)
            {
                this.profiles.Add(profile);
            }
        }

        public DataProfile GetProfile(string name)
        {
            foreach (DataProfile profile in this.profiles)
            {
                // Ignores case, matching the sort and IsProfileNameUnique; the first match wins.
                if (profile.Name.Equals(name, StringComparison.CurrentCultureIgnoreCase))
                {
                    return profile;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the profile whose identifier lines all match the file's lines, the one with the
        /// most such lines when several do, or null when none does.
        /// </summary>
        public DataProfile FindBestProfile(string dataFile)
        {
            List<string> lines = new List<string>();
            // The number of leading lines to read is one more than the largest LineIndex of any
            // profile. For example, matchers at indexes 0 and 3 mean 4 lines are read.
            int lineCount = 0;
            foreach (DataProfile profile in this.profiles)
            {
                foreach (DataProfile.FileLineMatcher matcher in profile.FileLineMatchers)
                {
                    lineCount = Math.Max(lineCount, matcher.LineIndex + 1);
                }
            }

            try
            {
                using (StreamReader reader = new StreamReader(dataFile))
                {
                    string line;
                    // Stops early at end of file, so a short file gives fewer lines than
                    // lineCount.
                    while (lines.Count < lineCount && (line = reader.ReadLine()) != null)
                    {
                        lines.Add(line);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error reading data file '" + dataFile + "': " + ex);
                // An unreadable file matches no profile rather than raising an error.
                return null;
            }

            DataProfile best = null;
            foreach (DataProfile profile in this.profiles)
            {
                // A profile without matchers starts as false, so it can never be picked.
                bool allMatch = profile.FileLineMatchers.Count > 0;
                foreach (DataProfile.FileLineMatcher matcher in profile.FileLineMatchers)
                {
                    // An index past the lines that were read counts as a mismatch, so a file too
                    // short for a profile rules that profile out.
                    allMatch &= matcher.LineIndex < lines.Count && matcher.IsMatch(lines[matcher.LineIndex]);
                }
                // Uses a strict greater-than, so when two profiles tie on matcher count, the one
                // earlier in name order is kept.
                if (allMatch && (best == null || profile.FileLineMatchers.Count > best.FileLineMatchers.Count))
                {
                    best = profile;
                }
            }
            return best;
        }

        /// <summary>
        /// Takes the directory as an argument so both the data profiles folder and a project's
        /// folder can be handled; failures are only logged.
        /// </summary>
        public void DeleteProfile(string directory, string name)
        {
            string filename = Path.Combine(directory, name + ".xml");
            try
            {
                if (File.Exists(filename))
                {
                    File.Delete(filename);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error deleting data profile '" + filename + "': " + ex);
            }
        }

        public bool IsProfileNameUnique(string name)
        {
            // Checks the loaded list, ignoring case, and the file on disk, so a profile that
            // failed to load still blocks its name.
            return GetProfile(name) == null && !File.Exists(Path.Combine(DataProfilesDirectory, name + ".xml"));
        }

        public bool IsProfileNameValid(string name, out string error)
        {
            error = null;
            // Checks run in order and only the first failure is reported; the costly uniqueness
            // check runs only for names that could be file names.
            if (String.IsNullOrEmpty(name))
            {
                error = "The data profile name cannot be empty.";
            }
            else if (name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                error = "The data profile name cannot contain any of these characters: \\ / : * ? \" < > |";
            }
            else if (!IsProfileNameUnique(name))
            {
                error = "A data profile named '" + name + "' already exists.";
            }
            return error == null;
        }

        /// <summary>
        /// Loads a project's own copy of a profile (&lt;project&gt;\DataProfiles\&lt;name&gt;.xml).
        /// </summary>
        public DataProfile LoadProjectDataProfile(string projectDir, string profileName)
        {
            // Unlike EnumerateProfiles, nothing is caught here, so a missing or bad file raises an
            // exception to the caller.
            return new DataProfile(Path.Combine(Path.Combine(projectDir, DATA_PROFILES_DIR_NAME), profileName + ".xml"));
        }

        /// <summary>
        /// Replaces the project's profile copies with those of the project sandbox, so profiles of
        /// removed data files go away.
        /// </summary>
        public void CopySandboxDataProfilesToProject(Project project)
        {
            string projectProfilesDir = Path.Combine(project.DirName, DATA_PROFILES_DIR_NAME);
            if (Directory.Exists(projectProfilesDir))
            {
                // The old folder is removed first, so profiles that are no longer in the sandbox
                // do not remain in the project.
                Directory.Delete(projectProfilesDir, true);
            }
            Directory.CreateDirectory(projectProfilesDir);

            string sandboxProfilesDir = Path.Combine(ProjectManager.Singleton.ProjectSandboxDir, DATA_PROFILES_DIR_NAME);
            // With no sandbox folder, the project ends up with an empty profiles folder.
            if (Directory.Exists(sandboxProfilesDir))
            {
                foreach (string filename in Directory.GetFiles(sandboxProfilesDir, "*.xml"))
                {
                    File.Copy(filename, Path.Combine(projectProfilesDir, Path.GetFileName(filename)), true);
                }
            }
        }

        /// <summary>
        /// The data types file and built-in profiles ship in the application directory; they are
        /// put into the data directory, where the program reads them, on every start.
        /// </summary>
        private void InstallBuiltInFiles()
        {
            string appDir = ApplicationSettings.Singleton.ApplicationDirectory;
            string dataDir = ApplicationSettings.Singleton.DataDirectory;
            // Skips copying when either directory is unknown or both resolve to the same folder,
            // ignoring case, since a file would then be copied onto itself.
            if (String.IsNullOrEmpty(appDir) || String.IsNullOrEmpty(dataDir)
                || Path.GetFullPath(appDir).Equals(Path.GetFullPath(dataDir), StringComparison.CurrentCultureIgnoreCase))
            {
                return;
            }

            try
            {
                string shippedDataTypes = Path.Combine(appDir, Path.Combine("Settings", "DataTypes.xml"));
                if (File.Exists(shippedDataTypes))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(ApplicationSettings.Singleton.DataTypesFilename));
                    // Overwrites on every start; user types are saved to CustomDataTypesFilename
                    // instead, which this method does not touch.
                    File.Copy(shippedDataTypes, ApplicationSettings.Singleton.DataTypesFilename, true);
                }

                string shippedProfiles = Path.Combine(appDir, DATA_PROFILES_DIR_NAME);
                if (Directory.Exists(shippedProfiles))
                {
                    Directory.CreateDirectory(DataProfilesDirectory);
                    foreach (string filename in Directory.GetFiles(shippedProfiles, "*.xml"))
                    {
                        // A user profile with the same file name as a shipped one is overwritten
                        // each start.
                        File.Copy(filename, Path.Combine(DataProfilesDirectory, Path.GetFileName(filename)), true);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error installing built-in data files: " + ex);
            }
        }

        #endregion Profiles

        #region Data files

        /// <summary>
        /// Makes a file the user chose ready for a profile: an archive's data file is extracted
        /// into destDir, GPX, TCX, NMEA, Polar, SpeedAngle, NikeFuel and FIT files are converted to
        /// the program's CSV in destDir, and other files may be copied into destDir (the project)
        /// when offerCopyToProject. absPath is the file to read; false means abort.
        /// </summary>
        public bool HandlePotentialDataFile(FileInfo file, bool offerCopyToProject, string destDir, out string absPath)
        {
            absPath = null;
            try
            {
                // Created up front because extraction, the converters and the copy all write into
                // destDir.
                Directory.CreateDirectory(destDir);
                if (file.Extension.Equals(".zip", StringComparison.CurrentCultureIgnoreCase))
                {
                    // The extracted file takes the archive's place and then goes through the same
                    // extension switch as any other file.
                    file = ExtractDataFile(file, destDir);
                    if (file == null)
                    {
                        ShowError("The archive holds no data file.", "No Data File");
                        return false;
                    }
                }

                // Compared in lower case, so ".GPX" and ".gpx" take the same branch.
                switch (file.Extension.ToLowerInvariant())
                {
                    case ".gpx":
                        absPath = GPXImporter.ConvertGPXFileToCSV(file, destDir);
                        break;
                    case ".tcx":
                        absPath = TCXImporter.ConvertTCXFileToCSV(file, destDir);
                        break;
                    case ".hrm":
                        absPath = PolarHRMImporter.ConvertHRMFileToCSV(file, destDir);
                        break;
                    case ".sa":
                        absPath = SpeedAngleImporter.ConvertSAFileToCSV(file, destDir);
                        break;
                    case ".fuel":
                        absPath = NikeFuelImporter.ConvertNikeFuelFileToCSV(file, destDir);
                        break;
                    case ".fit":
                        absPath = FITImporter.ConvertFITFileToCSV(file, destDir);
                        // The importer can return a path whose file was not written; that case is
                        // treated as a failed conversion and reported here.
                        if (absPath != null && !File.Exists(absPath))
                        {
                            ShowError("The FIT file could not be converted.", "FIT Conversion Error");
                            absPath = null;
                        }
                        break;
                    case ".nmea":
                    case ".txt":
                    case ".log":
                        // A ".nmea" file is always converted; a ".txt" or ".log" file is converted
                        // only when its content is recognised as NMEA, and otherwise it is used as
                        // is.
                        if (file.Extension.Equals(".nmea", StringComparison.CurrentCultureIgnoreCase) || NMEAImporter.IsTXTFileNMEA(file))
                        {
                            absPath = NMEAImporter.ConvertNMEAFileToCSV(file, destDir, false, null);
                            break;
                        }
                        goto default;
                    default:
                        absPath = file.FullName;
                        // Trailing separators are trimmed before comparing, so "C:\proj\" and
                        // "C:\proj" count as the same folder and a file already in destDir is not
                        // offered for copying.
                        if (offerCopyToProject
                            && !Path.GetFullPath(file.DirectoryName).TrimEnd(Path.DirectorySeparatorChar).Equals(Path.GetFullPath(destDir).TrimEnd(Path.DirectorySeparatorChar), StringComparison.CurrentCultureIgnoreCase)
                            && AskCopyDataFileToProject())
                        {
                            absPath = Path.Combine(destDir, file.Name);
                            // Overwrites a file of the same name already in destDir.
                            File.Copy(file.FullName, absPath, true);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error handling data file '" + file.FullName + "': " + ex);
                ShowError("Error reading data file '" + file.FullName + "':\n" + ex.Message, "Data File Error");
                absPath = null;
            }
            // A converter that returns null gives false with no message here.
            return absPath != null;
        }

        /// <summary>
        /// Extracts the first data file of a zip archive into destDir.
        /// </summary>
        private static FileInfo ExtractDataFile(FileInfo archive, string destDir)
        {
            using (ZipFile zip = new ZipFile(archive.FullName))
            {
                foreach (ZipEntry entry in zip)
                {
                    string extension = Path.GetExtension(entry.Name).ToLowerInvariant();
                    if (!entry.IsFile || extension == ".zip" || !DataFileExtensions.Contains("*" + extension + ";"))
                    {
                        continue;
                    }

                    // Path.GetFileName drops the folders inside the archive, so the file lands
                    // directly in destDir; File.Create replaces an existing file of that name.
                    string path = Path.Combine(destDir, Path.GetFileName(entry.Name));
                    using (Stream input = zip.GetInputStream(entry))
                    using (FileStream output = File.Create(path))
                    {
                        input.CopyTo(output);
                    }
                    return new FileInfo(path);
                }
            }
            // An archive without a matching entry returns null, which the caller reports.
            return null;
        }

        /// <summary>
        /// Asks, unless the user turned the prompt off, whether to copy a data file into the
        /// project; the answer is remembered as the default.
        /// </summary>
        private static bool AskCopyDataFileToProject()
        {
            // Once the prompt is turned off, the last stored answer is returned without asking.
            // For example, answering Yes with "don't ask again" ticked makes every later call
            // return true.
            if (!ApplicationSettings.Singleton.DisableCopyDataFilesToProjectPrompt)
            {
                bool disablePrompt;
                ApplicationSettings.Singleton.CopyDataFilesToProject = LanvaVanMessageBox.Show("Do you wish to copy this data file into your project directory?",
                    "Copy to Project Directory?", LanvaVanMessageBox.MessageBoxButton.YesNo, true, out disablePrompt) == LanvaVanMessageBox.MessageBoxResult.Yes;
                ApplicationSettings.Singleton.DisableCopyDataFilesToProjectPrompt = disablePrompt;
            }
            return ApplicationSettings.Singleton.CopyDataFilesToProject;
        }

        private static void ShowError(string message, string caption)
        {
            LanvaVanMessageBox.Show(message, caption);
        }

        #endregion Data files
    }
}
