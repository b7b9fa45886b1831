/*
 * Holds one project's state and reads and writes it as XML in the project directory: title slates,
 * the logo rectangle, data logger profiles, the video input with its trims, safe-area settings,
 * gauge settings with the live gauges built from them, and the chart manager. Load parses the
 * file, hands older versions to a converter and reloads, opens every data file with a prompt to
 * relocate missing ones, then drops failed profiles, initializes GPS and lap data, builds gauges
 * and gives the charts to ChartManager. Save writes the same node tree back, and template mode in
 * both skips notes, data files and video input. During rendering DrawGauges paints gauges, the
 * logo and fading title slates onto a Graphics buffer. Add, Insert and RemoveDataProfile keep the
 * gauge input mappings and the reference dalteno index in step with positions in the data logger
 * list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows;
using System.Xml;
using System.Xml.XPath;
using WPFMessageBoxResult = System.Windows.MessageBoxResult;

namespace WelriRa
{
    /// <summary>
    /// Project consists of data logger files, video input, gauges,
    /// and output settings e.g. safe area
    /// </summary>
    public class Project : IDisposable
    {
        /// <summary>
        /// Load and Save combine this name with dirName to get the path of the project XML.
        /// </summary>
        public const string PROJECT_FILENAME = "project.cdp";

        /// <summary>
        /// Load parses only a file whose version attribute equals this value; any other version
        /// goes through the converter stack first, and Save writes the version field back out.
        /// </summary>
        private const int CURRENT_FILE_VERSION = 2;
        // Project.xml node names
        private const string PROJECT_NODE_NAME = "Project";
        /// <summary>
        /// Read from the root Project node; when the attribute is missing Load treats the file as
        /// version 1.
        /// </summary>
        private const string VERSION_ATTRIBUTE_NAME = "version";
        /// <summary>
        /// The Information node holds both title slates, the notes and the four logo attributes.
        /// </summary>
        private const string INFORMATION_NODE_NAME = "Information";
        private const string NOTES_NODE_NAME = "Notes";
        private const string START_TITLE_NODE_NAME = "StartTitle";
        private const string END_TITLE_NODE_NAME = "EndTitle";
        // input settings node names
        private const string INPUT_SETTINGS_NODE_NAME = "InputSettings";
        private const string DATA_FILES_NODE_NAME = "DataFiles";
        private const string DATA_FILE_NODE_NAME = "DataFile";
        /// <summary>
        /// The logo attributes sit on the Information node and read as -1 when absent.
        /// </summary>
        private const string LOGO_X_ATTRIBUTE_NAME = "logoX";
        private const string LOGO_Y_ATTRIBUTE_NAME = "logoY";
        private const string LOGO_WIDTH_ATTRIBUTE_NAME = "logoWidth";
        private const string LOGO_HEIGHT_ATTRIBUTE_NAME = "logoHeight";
        private const string VIDEO_FILES_NODE_NAME = "VideoFiles";
        private const string VIDEO_FILE_NODE_NAME = "VideoFile";
        /// <summary>
        /// Both trim attributes are in milliseconds; when missing, Load uses 0 for the start and -1
        /// for the end.
        /// </summary>
        private const string VIDEO_TRIM_START_ATTRIBUTE_NAME = "trimStart";
        private const string VIDEO_TRIM_END_ATTRIBUTE_NAME = "trimEnd";
        private const string VIDEO_UNIQUE_ID_ATTRIBUTE_NAME = "videoUniqueID";
        private const string ROTATE_VIDEO_ATTRIBUTE_NAME = "rotateVideo";
        // output settings node names
        private const string OUTPUT_SETTINGS_NODE_NAME = "OutputSettings";
        /// <summary>
        /// Save writes an empty Video element and Load only looks it up, so none of its content is
        /// read.
        /// </summary>
        private const string VIDEO_NODE_NAME = "Video";
        private const string OVERSCAN_SETTINGS_NODE_NAME = "OverscanSettings";
        private const string USE_SAFE_AREA_ATTRIBUTE_NAME = "useSafeArea";
        private const string SHOW_SAFE_AREA_ATTRIBUTE_NAME = "showSafeArea";
        private const string OVERSCAN_PERCENTAGE_ATTRIBUTE_NAME = "percentage";
        // gauges node names
        private const string GAUGE_SETTINGS_NODE_NAME = "GaugeSettings";
        private const string CHART_SETTINGS_NODE_NAME = "ChartSettings";

        public const string AVI_FILE_TYPE = "avi";
        public const string WMV_FILE_TYPE = "wmv";
        public const string MPG_FILE_TYPE = "mpg";
        public const string MP4_FILE_TYPE = "mp4";

        /// <summary>
        /// One bitmap shared by every project, loaded once by the static constructor and drawn into
        /// LogoRect by DrawGauges.
        /// </summary>
        public static Bitmap logoBitmap;
        /// <summary>
        /// Lets Dispose(bool) run its cleanup only once, whether it is reached from Dispose or from
        /// the finalizer.
        /// </summary>
        private bool disposed = false;

        /// <summary>
        /// Set from the file during Load, so if conversion fails it can hold an older number, which
        /// Save would then write.
        /// </summary>
        private int version = CURRENT_FILE_VERSION;     // Project Version

        // project information
        private string name = "Enter your project name.";						// Project Name
        /// <summary>
        /// Set from the Notes node only when a non-template project is loaded; Save writes it only
        /// when not saving a template.
        /// </summary>
        private string notes = "Enter your project notes.";						// Notes

        // input 
        private string videoInputFile = "";
        private string videoUniqueID = "";
        /// <summary>
        /// DrawGauges and IsTitleTime divide this by 1000 to turn it into seconds of video time.
        /// </summary>
        private double videoStartTrim = 0;                              // Trim Start In MilliSec
        /// <summary>
        /// Divided by 1000 in the same way to place the end title window, which runs from EndTrim
        /// minus the title duration to one second past EndTrim.
        /// </summary>
        private double videoEndTrim = -1;                               // Trim End   In MilliSec
        /// <summary>
        /// Load deserializes into these existing instances, and Dispose disposes them.
        /// </summary>
        private TitleData startTitle = new TitleData();			        
        private TitleData endTitle = new TitleData();					

        /// <summary>
        /// SetupGauges builds the gauges collection from this list; Save writes this list and never
        /// the gauges themselves, and GaugeChanged pairs gauges and settings by position.
        /// </summary>
        private List<GaugeSettings> gaugeSettingsList = new List<GaugeSettings>();  // Gauge settings used when loading project
        private ObservableCollection<Gauge> gauges = new ObservableCollection<Gauge>();                   // Gauges for project

        /// <summary>
        /// Positions in this list are what InputMapping.DataFileIndex refers to, so every insert or
        /// removal has to shift those mappings.
        /// </summary>
        private ObservableCollection<DataProfile> dataLoggerList = new ObservableCollection<DataProfile>();	// All the Data Profiles
        
        // output
        private bool needToSave = false;
        /// <summary>
        /// Project directory; setting it also replaces name with the directory's last path segment.
        /// </summary>
        private string dirName = null;
        private bool useSafeArea = true;
        private bool showSafeArea = true;
        /// <summary>
        /// Total share of width and height set aside when useSafeArea is on; DrawTitle puts half of
        /// it on each side.
        /// </summary>
        private int overscanPercentage = 10;
        private bool rotateVideo = false;
        /// <summary>
        /// -1 means no dalteno profile has been found yet.
        /// </summary>
        private int refDalteNoDataProfileIndex = -1;       // Index of first dalteno found in dataLoggerList.
        /// <summary>
        /// Scalars read from the reference dalteno profile and passed to every later dalteno
        /// profile; they go back to 1.0 whenever the reference is reset.
        /// </summary>
        private double refDalteNoLongScalar = 1.0;
        private double refDalteNoLatScalar = 1.0;
        /// <summary>
        /// The logo rectangle stays at -1 in every part until LogoRect is set or Load reads the
        /// logo attributes.
        /// </summary>
        private float logoX = -1f;
        private float logoY = -1f;
        private float logoWidth = -1f;
        private float logoHeight = -1f;
        /// <summary>
        /// Created in the constructor with a back-reference to this project; Load and Save hand it
        /// the chart XML.
        /// </summary>
        private ChartManager chartManager;

        static Project()
        {
            // Runs once, before the type is first used, and reads the logo from the application's
            // resources.
            logoBitmap = new Bitmap(Application.GetResourceStream(new Uri("Resources\\BriredexLogo.png", UriKind.Relative)).Stream);
            logoBitmap.SetResolution(96, 96);
        }

        /// <summary>
        /// Project constructor.
        /// </summary>
        public Project(string dirName)
        {
            // The default project name is replaced at once by the directory's last path segment.
            this.dirName = dirName;
            this.name = new DirectoryInfo(this.dirName).Name;

            // ChartManager is given this project, so it exists before Load or Save can use it.
            this.chartManager = new ChartManager(this);
        }

        #region Properties

        public string Name { get { return this.name; } }
        /// <summary>
        /// Only Notes and VideoInputFile mark the project dirty when set; changes through the other
        /// setters leave NeedToSave as it was.
        /// </summary>
        public string Notes { get { return this.notes; } set { this.needToSave = true; this.notes = value; } }
        public string VideoInputFile { get { return this.videoInputFile; } set { this.needToSave = true; this.videoInputFile = value; } }
        /// <summary>
        /// A null value is stored as an empty string, so Save always has a string to write as the
        /// attribute.
        /// </summary>
        public string VideoUniqueID { get { return this.videoUniqueID; } set { this.videoUniqueID = value == null ? "" : value; } }
        public ObservableCollection<DataProfile> DataLoggerList { get { return this.dataLoggerList; } }
        public ObservableCollection<Gauge> Gauges { get { return this.gauges; } }
        public IList<GaugeSettings> GaugeSettingsList { get { return this.gaugeSettingsList; } }

        #endregion // Properties

        #region Property Accessors

        /// <summary>
        /// Cleared at the start of Load and at the end of a successful Save; set by the Notes and
        /// VideoInputFile setters and when a missing file is relocated during Load.
        /// </summary>
        public bool NeedToSave
        {
            get
            {
                return this.needToSave;
            }
            set
            {
                this.needToSave = value;
            }
        }
        public string DirName
        {
            get
            {
                return dirName;
            }
            set
            {
                // Changing the directory also moves where Save writes, and renames the project to
                // the new last path segment.
                this.dirName = value;
                this.name = new DirectoryInfo(this.dirName).Name;
            }
        }
        public double VideoStartTrim
        {
            get
            {
                return this.videoStartTrim;
            }
            set
            {
                this.videoStartTrim = value;
            }
        }
        public double VideoEndTrim
        {
            get
            {
                return this.videoEndTrim;
            }
            set
            {
                this.videoEndTrim = value;
            }
        }
        public TitleData StartTitle
        {
            get
            {
                return this.startTitle;
            }
            set
            {
                this.startTitle = value;
            }
        }
        public TitleData EndTitle
        {
            get
            {
                return this.endTitle;
            }
            set
            {
                this.endTitle = value;
            }
        }
        public bool UseSafeArea
        {
            get
            {
                return useSafeArea;
            }
            set
            {
                useSafeArea = value;
            }
        }
        public bool ShowSafeArea
        {
            get
            {
                return showSafeArea;
            }
            set
            {
                showSafeArea = value;
            }
        }
        public int OverscanPercentage
        {
            get
            {
                return overscanPercentage;
            }
            set
            {
                overscanPercentage = value;
            }
        }
        public bool RotateVideo
        {
            get
            {
                return rotateVideo;
            }
            set
            {
                rotateVideo = value;
            }
        }
        public ChartManager ChartManager
        {
            get
            {
                return chartManager;
            }
        }
        /// <summary>
        /// Built from the four logo fields on every read; all parts stay -1 until loaded or
        /// assigned, and DrawGauges scales the logo bitmap into this rectangle.
        /// </summary>
        public RectangleF LogoRect
        {
            get
            {
                return new RectangleF(logoX, logoY, logoWidth, logoHeight);
            }
            set
            {
                this.logoX = value.X;
                this.logoY = value.Y;
                this.logoWidth = value.Width;
                this.logoHeight = value.Height;
            }
        }

        #endregion // Property Accessors

        #region Construction and Destruction

        /// <summary>
        /// Destructor
        /// </summary>
        ~Project()
        {
            // Passes false, so only the disposed flag is set and no managed member is touched from
            // the finalizer thread.
            Dispose(false);
        }

        /// <summary>
        /// Sub that cleans up all the resources used by this object.
        /// </summary>
        public void Dispose()
        {
            // manually disposed.
            Dispose(true);
            // Explicit disposal already did the cleanup, so the finalizer does not need to run.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Sub that cleans up all the resources used by this object.
        /// </summary>
        /// <param name="disposing">True in the case the manual Dispose method is called as opposed to it being called
        /// inside the destructor. This prevents double disposal.</param>
        private void Dispose(bool disposing)
        {
            // Later calls do nothing, so calling Dispose twice does not dispose the gauges or
            // titles a second time.
            if (!disposed)
            {
                // Gauges and titles are disposed only on explicit disposal, never from the
                // finalizer.
                if (disposing)
                {
                    // Cleanup managed objects by calling their Dispose() methods.
                    ClearGauges();
                    if (startTitle != null)
                        startTitle.Dispose();
                    if (endTitle != null)
                        endTitle.Dispose();
                }
                disposed = true;
            }
        }

        /// <summary>
        /// Rebuilds every gauge from its settings after data types change, showing a message for
        /// each gauge that cannot be configured.
        /// </summary>
        public void DataTypesChanged()
        {
            SetupGauges(true);
        }

        public void ClearGauges()
        {
            // Each gauge is disposed before the collection is emptied, because the collection only
            // drops its references.
            foreach (Gauge gauge in this.gauges)
            {
                gauge.Dispose();
            }
            this.gauges.Clear();
        }

        #endregion // Construction and Destruction

        #region Load and Save

        /// <summary>
        /// Project.Load()
        /// </summary>
        public void Load(bool template)
        {
            // Stays null in template mode, which is how the removal step near the end knows to
            // skip.
            List<int> badDataProfiles = null;
            bool missingVideoFile = false;
            // Maps each missing data file path to the file the user picked instead;
            // ChartManager.DeSerialize receives it.
            Dictionary<string, string> changedDataFilesMap = new Dictionary<string, string>();
            // Reset before reading, because relocating a missing file while loading sets it back
            // to true.
            this.needToSave = false;

            string projectCdpPath = Path.Combine(dirName, PROJECT_FILENAME);
            // Open document
            XPathDocument doc = XMLTools.LoadXPathDocSafely(projectCdpPath);
            XPathNavigator nav = XMLTools.GetRequiredSingleNode(doc.CreateNavigator(), PROJECT_NODE_NAME);
            // A missing version attribute is taken as version 1.
            version = XMLTools.GetInt32Attribute(nav, VERSION_ATTRIBUTE_NAME, 1).Value;

            // Only allow current project file version to be loaded
            if (version != CURRENT_FILE_VERSION)
            {
                // On a successful conversion Load runs again on the rewritten file; either way
                // this call returns, so nothing is parsed twice, and if conversion fails the
                // project is left unloaded.
                if (FileConverters.ProjectFileConverter.ProjectFileConverterStack.Singleton.ConvertToLatest(version,
                    projectCdpPath, template))
                    Load(template);
                return;
            }

            XPathNavigator info = XMLTools.GetRequiredSingleNode(nav, INFORMATION_NODE_NAME);

            //
            // title data for start and end title slates
            //
            XPathNavigator titleStart = XMLTools.GetRequiredSingleNode(info, START_TITLE_NODE_NAME);
            // Titles are read in every mode, so templates carry their title slates.
            startTitle.DeSerialize(titleStart);

            XPathNavigator titleEnd = XMLTools.GetRequiredSingleNode(info, END_TITLE_NODE_NAME);
            endTitle.DeSerialize(titleEnd);

            // The logo rectangle is read in template mode as well, with -1 for any missing
            // attribute.
            logoX = XMLTools.GetFloatAttribute(info, LOGO_X_ATTRIBUTE_NAME, -1).Value;
            logoY = XMLTools.GetFloatAttribute(info, LOGO_Y_ATTRIBUTE_NAME, -1).Value;
            logoWidth = XMLTools.GetFloatAttribute(info, LOGO_WIDTH_ATTRIBUTE_NAME, -1).Value;
            logoHeight = XMLTools.GetFloatAttribute(info, LOGO_HEIGHT_ATTRIBUTE_NAME, -1).Value;

            // Now do input and ouput settings...
            XPathNavigator input = XMLTools.GetRequiredSingleNode(nav, INPUT_SETTINGS_NODE_NAME);
            // A template keeps only titles, logo, output settings, gauge settings and charts;
            // notes, data files and video are loaded only for a real project.
            if (!template)
            {
                badDataProfiles = new List<int>();

                //
                // notes
                //
                this.notes = XMLTools.GetRequiredStringValue(info, NOTES_NODE_NAME);

                //
                // data files
                //
                XPathNodeIterator dataFilesIterator = XMLTools.GetRequiredSingleNode(input, DATA_FILES_NODE_NAME).Select(DATA_FILE_NODE_NAME);
                // Starts at -1 so the first increment gives 0; the count is the position of the
                // DataFile element in the file, not in dataLoggerList, because failed profiles are
                // never added.
                int count = -1;
                while (dataFilesIterator.MoveNext())
                {
                    count++;
                    string loggerModelName = XMLTools.GetRequiredStringAttribute(dataFilesIterator.Current, "profile");
                    // The profile attribute names the data profile, which is loaded relative to
                    // the project directory before its project data is deserialized.
                    DataProfile dataProfile = DataProfileManager.Singleton.LoadProjectDataProfile(dirName, loggerModelName);
                    dataProfile.DeSerializeProjectData(dataFilesIterator.Current);
                    string dataFilename = XMLTools.GetRequiredStringAttribute(dataFilesIterator.Current, "fileName");
                    // May replace dataFilename with a file the user picked; false means the user
                    // declined or cancelled, so the profile is marked bad.
                    if (!EnsureDataFileExists(ref dataFilename, changedDataFilesMap))
                        badDataProfiles.Add(count);
                    else
                    {
                        // Returns null on success; any other value is an error text shown to the
                        // user, and the profile is then marked bad.
                        string error = dataProfile.OpenDataFile(dataFilename);
                        if (error != null)
                        {
                            MessageBox.Show("Error using data profile '" + loggerModelName + "' to read data logger file '" + dataFilename + ":\n" + error,
                                "Data Logger File Error");
                            badDataProfiles.Add(count);
                        }
                        else
                            dataLoggerList.Add(dataProfile);
                    }
                }

                //
                // video file
                //
                XPathNavigator videoFilename = XMLTools.GetRequiredSingleNode(input, VIDEO_FILES_NODE_NAME + "/" + VIDEO_FILE_NODE_NAME);
                // The video path is the element's text; an empty text means the project has no
                // video.
                this.videoInputFile = videoFilename.Value;
                // Returns true for an empty path, so false only means a missing file the user did
                // not relocate; the path is then cleared and the flag set.
                if (!EnsureVideoFileExists(ref this.videoInputFile))
                {
                    missingVideoFile = true;
                    this.videoInputFile = "";
                }

                // The defaults of 0 and -1 match the field initializers, so a file without trim
                // attributes loads an untrimmed video.
                this.videoStartTrim = (double)XMLTools.GetDoubleAttribute(videoFilename, VIDEO_TRIM_START_ATTRIBUTE_NAME, 0);
                this.videoEndTrim = (double)XMLTools.GetDoubleAttribute(videoFilename, VIDEO_TRIM_END_ATTRIBUTE_NAME, -1);
                this.videoUniqueID = XMLTools.GetStringAttribute(videoFilename, VIDEO_UNIQUE_ID_ATTRIBUTE_NAME, "");
                // A missing rotate attribute falls back to false, and so does a null result.
                bool? srbRotateVideo = XMLTools.GetBoolAttribute(videoFilename, ROTATE_VIDEO_ATTRIBUTE_NAME, false);
                if (srbRotateVideo.HasValue)
                    this.rotateVideo = srbRotateVideo.Value;
                else
                    this.rotateVideo = false;
            }

            // Output settings are read in every mode, templates included.
            XPathNavigator output = XMLTools.GetRequiredSingleNode(nav, OUTPUT_SETTINGS_NODE_NAME);
            XMLTools.GetRequiredSingleNode(output, VIDEO_NODE_NAME);
            XPathNavigator overscanSettings = XMLTools.GetRequiredSingleNode(output, OVERSCAN_SETTINGS_NODE_NAME);
            this.useSafeArea = XMLTools.GetRequiredBoolAttribute(overscanSettings, USE_SAFE_AREA_ATTRIBUTE_NAME);
            this.showSafeArea = XMLTools.GetRequiredBoolAttribute(overscanSettings, SHOW_SAFE_AREA_ATTRIBUTE_NAME);
            this.overscanPercentage = XMLTools.GetRequiredInt32Attribute(overscanSettings, OVERSCAN_PERCENTAGE_ATTRIBUTE_NAME);
            // read in gauges ( need to configure after data profiles are read in)
            XPathNodeIterator gaugeSettingsCollection = XMLTools.GetRequiredSingleNode(nav, GAUGE_SETTINGS_NODE_NAME).Select("Gauge");
            while (gaugeSettingsCollection.MoveNext())
            {
                GaugeSettings sgs = new GaugeSettings(gaugeSettingsCollection.Current, template);
                gaugeSettingsList.Add(sgs);
            }

            if (badDataProfiles != null)
            {
                // Removes from the highest bad index down so earlier removals do not shift indices
                // still waiting; with bad files 1 and 3 out of 0 to 4, removing 3 moves mapping 4
                // to 3, then removing 1 moves 2 to 1 and 3 to 2, giving 0, 1, 2 as intended.
                for (int i = badDataProfiles.Count - 1; i >= 0; i--)
                {
                    // forProjectLoad is true, so only the gauge mappings are fixed; failed
                    // profiles were never added to dataLoggerList.
                    RemoveDataProfile(badDataProfiles[i], true, false);
                }
            }

            // When the video could not be found, every loaded profile is marked unsynced.
            if (missingVideoFile)
            {
                foreach (DataProfile dp in dataLoggerList)
                {
                    dp.Synced = false;
                }
            }

            // Important that we do this before anything else, as other code relies on this data...
            if (!template)
            {
                // GPS extents and the reference dalteno are rebuilt first, then lap offsets,
                // before any gauge is configured against the profiles.
                this.InitializeAllGPSData();
                this.InitializeAllLapOffsets();

                ProjectManager.Singleton.InitializeProjectSandboxDir(this.DirName);
                // Gauges are built here with a message for each one that cannot be found, then
                // disposed by the next ClearGauges before the sandbox copy.
                SetupGauges(true);

                // Copy any of the gauges we've initialized to just right in it's corresponding place in the sandbox cache
                // so that these changed gauges don't get recreated when the user chooses the 'Edit Gauges' menu item...
                ClearGauges();
                GaugeManager.Singleton.CopySandboxGaugesToProject(this);
            }

            // ChartSettings is optional; without it, one chart input is added for each loaded
            // profile, in list order.
            XPathNavigator chartSettings = XMLTools.GetSingleNode(nav, CHART_SETTINGS_NODE_NAME);
            if (chartSettings != null)
            {
                this.chartManager.DeSerialize(this, chartSettings, changedDataFilesMap, template);
            }
            else if (this.dataLoggerList.Count > 0)
            {
                foreach (DataProfile dataProfile in this.dataLoggerList)
                {
                    this.chartManager.AddInput(dataProfile);
                }
            }
        }//Load()

        /// <summary>
        /// Project.Save()
        /// </summary>
        public void Save(bool template)
        {
            // The output path is built from dirName, so there is nowhere to save without it.
            if (this.dirName == null)
                throw new Exception("Project.Save() called with null directory name.");

            XmlDocument doc = new XmlDocument();

            // create root node "Project"
            XmlElement project = XMLTools.AddSubNode(doc, doc, PROJECT_NODE_NAME);
            // Writes the version field, which is the current version unless a failed conversion
            // left an older value.
            XMLTools.AddAttribute(doc, project, VERSION_ATTRIBUTE_NAME, version);

            // create node "Information"
            XmlElement information = XMLTools.AddSubNode(doc, project, INFORMATION_NODE_NAME);

            //
            // title data for start and end title slates
            //
            XmlElement titleStart = XMLTools.AddSubNode(doc, information, START_TITLE_NODE_NAME);
            this.startTitle.Serialize(doc, titleStart);
            XmlElement titleEnd = XMLTools.AddSubNode(doc, information, END_TITLE_NODE_NAME);
            this.endTitle.Serialize(doc, titleEnd);

            // The logo rectangle is saved even when it is still the all -1 default.
            XMLTools.AddAttribute(doc, information, LOGO_X_ATTRIBUTE_NAME, this.logoX);
            XMLTools.AddAttribute(doc, information, LOGO_Y_ATTRIBUTE_NAME, this.logoY);
            XMLTools.AddAttribute(doc, information, LOGO_WIDTH_ATTRIBUTE_NAME, this.logoWidth);
            XMLTools.AddAttribute(doc, information, LOGO_HEIGHT_ATTRIBUTE_NAME, this.logoHeight);

            // input settings
            XmlElement input = XMLTools.AddSubNode(doc, project, INPUT_SETTINGS_NODE_NAME);
            // Must mirror Load: both skip notes, data files and video input for a template.
            if (!template)
            {
                //
                // notes
                //
                XmlElement notes = XMLTools.AddSubNode(doc, information, NOTES_NODE_NAME);
                XMLTools.AddNodeText(doc, notes, this.notes);
                // data logger info
                XmlElement dataFiles = XMLTools.AddSubNode(doc, input, DATA_FILES_NODE_NAME);
                // Profiles are written in list order, and that order becomes the DataFileIndex
                // positions on the next load; Load expects profile and fileName attributes on each
                // DataFile element.
                foreach (DataProfile dataLoggerFile in dataLoggerList)
                {
                    XmlElement dataFile = XMLTools.AddSubNode(doc, dataFiles, DATA_FILE_NODE_NAME);
                    dataLoggerFile.SerializeProjectData(doc, dataFile);
                }
                XmlElement videoFiles = XMLTools.AddSubNode(doc, input, VIDEO_FILES_NODE_NAME);
                XmlElement videoFile = XMLTools.AddSubNode(doc, videoFiles, VIDEO_FILE_NODE_NAME);
                // The path is the element text, with trims, ID and rotation as attributes, which
                // is the layout Load reads.
                XMLTools.AddNodeText(doc, videoFile, this.videoInputFile);
                XMLTools.AddAttribute(doc, videoFile, VIDEO_TRIM_START_ATTRIBUTE_NAME, this.videoStartTrim);
                XMLTools.AddAttribute(doc, videoFile, VIDEO_TRIM_END_ATTRIBUTE_NAME, this.videoEndTrim);
                XMLTools.AddAttribute(doc, videoFile, VIDEO_UNIQUE_ID_ATTRIBUTE_NAME, this.videoUniqueID);
                XMLTools.AddAttribute(doc, videoFile, ROTATE_VIDEO_ATTRIBUTE_NAME, this.rotateVideo);
            }

            // output settings
            XmlElement output = XMLTools.AddSubNode(doc, project, OUTPUT_SETTINGS_NODE_NAME);
            // Written empty, only so that Load's lookup finds it.
            XMLTools.AddSubNode(doc, output, VIDEO_NODE_NAME);
            XmlElement overscanSettings = XMLTools.AddSubNode(doc, output, OVERSCAN_SETTINGS_NODE_NAME);
            XMLTools.AddAttribute(doc, overscanSettings, USE_SAFE_AREA_ATTRIBUTE_NAME, this.useSafeArea);
            XMLTools.AddAttribute(doc, overscanSettings, SHOW_SAFE_AREA_ATTRIBUTE_NAME, this.showSafeArea);
            XMLTools.AddAttribute(doc, overscanSettings, OVERSCAN_PERCENTAGE_ATTRIBUTE_NAME, this.overscanPercentage);

            XmlElement gaugeSettingsCollection = XMLTools.AddSubNode(doc, project, GAUGE_SETTINGS_NODE_NAME);

            // cycle through each gauge setting in this projects gauges
            foreach (GaugeSettings gs in gaugeSettingsList)
            {
                // Settings are saved even for gauges that could not be configured, so they survive
                // a reload.
                gs.Serialize(doc, gaugeSettingsCollection, template);	// serialize its settings
            }

            // ChartManager adds its own node under the root, which Load reads back as
            // ChartSettings.
            this.ChartManager.Serialize(doc, project, template);

            // write the physical xml doc
            XMLTools.SaveDocSafely(doc, Path.Combine(this.dirName, PROJECT_FILENAME));

            // mark as properly saved...
            this.needToSave = false;
        }//Save()

        #endregion // Load and Save

        #region Configure

        public void SetupGauges(bool complainAboutMissingGauges)
        {
            // Old gauges are disposed first; a settings entry whose gauge cannot be configured is
            // skipped, so gauges can end up shorter than gaugeSettingsList.
            ClearGauges();
            foreach (GaugeSettings gs in this.gaugeSettingsList)
            {
                Gauge gauge = gs.GetConfiguredGauge(this.dataLoggerList);
                if (gauge != null)
                {
                    gauges.Add(gauge);
                }
                else if (complainAboutMissingGauges)
                    MessageBox.Show("Gauge '" + gs.GaugeName + "' referenced in project could not be found.");
            }
        }

        /// <summary>
        /// Both title slates are configured, start first, then end.
        /// </summary>
        public void SetupTitles()
        {
            this.startTitle.Configure();
            this.endTitle.Configure();
        }

        /// <summary>
        /// Finds the first gauge whose name matches, ignoring case under the current culture, swaps
        /// in a configured clone of changedGauge at the same position and returns that position, or
        /// -1 when none matches.
        /// </summary>
        public int GaugeChanged(Gauge changedGauge)
        {
            int gaugeIndex = 0;
            foreach (Gauge gauge in this.gauges)
            {
                if (gauge.Name.Equals(changedGauge.Name, StringComparison.CurrentCultureIgnoreCase))
                {
                    // A clone is configured with the settings entry at the same position, so
                    // changedGauge itself is left untouched.
                    Gauge newGauge = (Gauge)changedGauge.Clone();
                    newGauge.Configure(this.gaugeSettingsList[gaugeIndex], this.DataLoggerList);
                    // The old gauge is disposed before its slot is replaced; the collection
                    // changes inside the foreach, which only works because the method returns
                    // right after.
                    this.gauges[gaugeIndex].Dispose();
                    this.gauges.RemoveAt(gaugeIndex);
                    this.gauges.Insert(gaugeIndex, newGauge);
                    return gaugeIndex;
                }
                gaugeIndex++;
            }
            return -1;
        }

        #endregion // Configure

        #region Drawing

        private void DrawTitle(Graphics buffer, int width, int height, double currentTime,
            double titleStartTime, double titleEndTime, TitleData titleData)
        {
            // Outside its window, inclusive at both ends, a title draws nothing.
            if (currentTime < titleStartTime || currentTime > titleEndTime)
                return;

            double timeToTitleStart = currentTime - titleStartTime;
            double timeToTitleEnd = titleEndTime - currentTime;

            double alpha = 1.0;
            // Fade-out is checked before fade-in, so when the two overlap the fade-out alpha wins;
            // with FadeOut set, a 1 second fade and 0.5 s left, alpha is 0.5 and a background
            // alpha of 255 becomes 127.
            if (titleData.FadeOut && timeToTitleEnd <= titleData.FadeOutDurationSecs)
            {
                alpha = timeToTitleEnd / titleData.FadeOutDurationSecs;
            }
            else if (titleData.FadeIn && timeToTitleStart <= titleData.FadeInDurationSecs)
            {
                alpha = timeToTitleStart / titleData.FadeInDurationSecs;
            }

            // Only the alpha channel is scaled by the fade; red, green and blue keep the title's
            // colors.
            Color backgroundColor = Color.FromArgb(
                (int)(titleData.BackgroundColor.Color.A * alpha),
                (int)titleData.BackgroundColor.Color.R,
                (int)titleData.BackgroundColor.Color.G,
                (int)titleData.BackgroundColor.Color.B);
            Color fontColor = Color.FromArgb(
                (int)(titleData.TextSettings.ColorSettings.Color.A * alpha),
                (int)titleData.TextSettings.ColorSettings.Color.R,
                (int)titleData.TextSettings.ColorSettings.Color.G,
                (int)titleData.TextSettings.ColorSettings.Color.B);
            // The background is grown by 2 pixels past each edge, so the whole frame is covered.
            RectangleF bounds = new RectangleF(-2, -2, width + 4, height + 4);
            using (Brush backgroundBrush = new SolidBrush(backgroundColor))
            {
                buffer.FillRectangle(backgroundBrush, bounds);
            }

            int safeMarginX = 0;
            int safeMarginY = 0;
            if (this.useSafeArea)
            {
                // Half the overscan share goes on each side; at 10 percent a 1920 by 1080 frame
                // gets margins of 96 and 54 pixels.
                safeMarginX = (int)(((double)width * ((double)overscanPercentage / 100.0)) / 2.0);
                safeMarginY = (int)(((double)height * ((double)overscanPercentage / 100.0)) / 2.0);
            }
            // Text is laid out inside the safe rectangle with the title's own StringFormat; with
            // the safe area off it fills the frame.
            RectangleF safeBounds = new RectangleF(safeMarginX, safeMarginY, width - (safeMarginX * 2), height - (safeMarginY * 2));
            using (Brush fontBrush = new SolidBrush(fontColor))
            {
                buffer.DrawString(titleData.Text, titleData.TextSettings.Font, fontBrush, safeBounds, titleData.TextSettings.StringFormat);
            }
        }

        /// <summary>
        /// Project.DrawGauges()
        /// Entry-point for drawing the gauges onto the gauge overlay, to be applied to each video frame.
        /// </summary>
        public void DrawGauges(Graphics buffer, int width, int height, double sampleTime, bool flipY)
        {
            try
            {
                // With flipY, a point (x, y) maps to (x·XAspect, height·YAspect − y·YAspect), so y
                // = 0 lands on the bottom edge and the overlay is mirrored vertically.
                if (flipY)
                {
                    buffer.TranslateTransform(0, (float)(height * RenderVideo.YAspect));
                    buffer.ScaleTransform((float)RenderVideo.XAspect, (float)(-RenderVideo.YAspect));
                }
                else
                {
                    buffer.ScaleTransform((float)RenderVideo.XAspect, (float)RenderVideo.YAspect);
                }

                foreach (Gauge gauge in gauges)
                {
                    // Gauges are drawn in collection order, so later ones paint over earlier ones.
                    gauge.Draw(buffer, 0, 0, this.dataLoggerList, false);
                }

                if (flipY && LicenseManager.Singleton.IsBriredexLanvaVan) // Logo doesn't appear when Graphics playback
                {
                    buffer.DrawImage(logoBitmap, this.LogoRect);
                }

                // The start title runs from time 0 to StartTrim in seconds plus its duration; a
                // 2000 ms trim and a 3 s title give 0 to 5 s, and titles use the source size, not
                // the width and height passed in.
                if (startTitle.Enabled)
                {
                    DrawTitle(buffer, RenderVideo.SourceWidth, RenderVideo.SourceHeight, sampleTime,
                        0.0, this.videoStartTrim / 1000.0 + this.startTitle.DurationSecs, startTitle);
                }

                if (endTitle.Enabled)
                {
                    // The end title runs from EndTrim in seconds minus its duration to one second
                    // past EndTrim; with 60000 ms and a 4 s title that is 56 to 61 s.
                    DrawTitle(buffer, RenderVideo.SourceWidth, RenderVideo.SourceHeight, sampleTime,
                        this.videoEndTrim / 1000.0 - this.endTitle.DurationSecs, (this.videoEndTrim + 1000.0) / 1000.0, endTitle);
                }
            }
            catch (Exception e)
            {
                // Any exception is written to trace output and not rethrown, so a failing frame
                // draws whatever was painted before it.
                System.Diagnostics.Trace.WriteLine("Project.DrawGauges() caught an exception:\n" + e);
            }
            finally
            {
                // Resets to the identity transform on every path, so the next call starts
                // unscaled; any transform the caller had set is lost too.
                buffer.ResetTransform();
            }
        } // DrawGauges()

        /// <summary>
        /// Uses the same start and end bounds as DrawGauges, inclusive, but has no upper limit
        /// after the end title's start.
        /// </summary>
        public bool IsTitleTime(double currentTime)
        {
            if (startTitle.Enabled && currentTime <= this.videoStartTrim / 1000.0 + this.startTitle.DurationSecs)
            {
                return true;
            }
            if (endTitle.Enabled && currentTime >= this.videoEndTrim / 1000.0 - this.endTitle.DurationSecs)
            {
                return true;
            }
            return false;
        }

        #endregion // Drawing

        #region DataProfile management

        /// <summary>
        /// Store the DataProfile into the data profile list in the correct spot.
        /// </summary>
        /// <param name="newDataProfile">DataProfile instance to add to dataLoggerList</param>
        /// <param name="forAddActionDo">When true, more initializations are done than simply adding to the data logger list</param>
        public void AddDataProfile(DataProfile newDataProfile, bool forAddActionDo)
        {
            // The profile always goes at the end; with forAddActionDo false nothing else is done.
            this.dataLoggerList.Add(newDataProfile);
            if (forAddActionDo)
            {
                if (newDataProfile.IsDalteNoData)
                {
                    // The first dalteno profile becomes the reference and supplies the longitude
                    // and latitude scalars. Later dalteno profiles reuse that reference, so all
                    // of them share one coordinate scaling.
                    if (this.refDalteNoDataProfileIndex < 0)
                    {
                        this.refDalteNoDataProfileIndex = this.dataLoggerList.Count - 1;
                        newDataProfile.GetLatitudeLongitudeScalar(out this.refDalteNoLongScalar, out this.refDalteNoLatScalar);
                    }
                    else
                        newDataProfile.UseRefDalteNoDataProfileParameters(this.dataLoggerList[this.refDalteNoDataProfileIndex],
                            this.refDalteNoLongScalar, this.refDalteNoLatScalar);
                }

                // Only the new profile's GPS extent and lap offsets are set up; the other profiles
                // are left alone.
                newDataProfile.InitializeGPSExtent();
                newDataProfile.InitializeLapOffsets();
            }
        }

        /// <summary>
        /// Store the DataProfile into the data profile list in the specified spot.
        /// </summary>
        /// <param name="index">The spot to insert the DataProfile</param>
        /// <param name="dataProfile">DataProfile instance to add to dataLoggerList</param>
        public void InsertDataProfile(int index, DataProfile dataProfile)
        {
            // Unlike AddDataProfile, inserting does no dalteno, GPS or lap setup.
            this.dataLoggerList.Insert(index, dataProfile);
            foreach (GaugeSettings gs in gaugeSettingsList)
            {
                foreach(KeyValuePair<string,InputMapping> mapEntry in gs.InputMappings)
                {
                    InputMapping im = mapEntry.Value;
                    // Mappings at or after the insert point move up by one; inserting at 1 turns
                    // mapping 1 into 2 and leaves 0 unchanged.
                    if (im.DataFileIndex >= index)
                        im.DataFileIndex++;
                }
            }

            // The reference dalteno index is kept pointing at the same profile after the shift.
            if (this.refDalteNoDataProfileIndex >= index)
                this.refDalteNoDataProfileIndex++;
        }

        /// <summary>
        /// Remove the DataProfile from the data profile list, and fix up gauge mappings.
        /// </summary>
        /// <param name="index">The spot where the DataProfile is being removed</param>
        /// <param name="forAddActionUndo">When true, the dataLoggerList is being maintained by the Undo logic</param>
        public void RemoveDataProfile(int index, bool forProjectLoad, bool forAddActionUndo)
        {
            // For any mappings between gauges and data profiles, we need to either remove the input mapping
            // or reduce the index by one if the mapped data profile index is lower than the one we're removing...
            foreach (GaugeSettings gs in gaugeSettingsList)
            {
                foreach (KeyValuePair<string, InputMapping> mapEntry in gs.InputMappings)
                {
                    InputMapping im = mapEntry.Value;
                    // Removing index 2 clears a mapping to 2 and its column, turns 3 into 2 and
                    // leaves 1 unchanged.
                    if (im.DataFileIndex == index)
                    {
                        im.DataFileIndex = -1;  // DataFileIndex mapping uses >-1 to determine valid mapping
                        im.DataColumn = null;
                    }
                    else if (im.DataFileIndex > index)
                        im.DataFileIndex--;
                }
            }

            // The reference dalteno is cleared only when an add is being undone. Otherwise a
            // later dalteno profile keeps using the old index's parameters. The list entry is
            // read here, so this must run before RemoveAt.
            if (forAddActionUndo && this.dataLoggerList[index].IsDalteNoData && this.refDalteNoDataProfileIndex == index)
            {
                this.refDalteNoDataProfileIndex = -1;
                this.refDalteNoLongScalar = this.refDalteNoLatScalar = 1.0;
            }

            // Keeps the reference pointing at the same profile after the entries above it shift
            // down.
            if (this.refDalteNoDataProfileIndex > index)
                this.refDalteNoDataProfileIndex--;

            // NOTE: If forProjectLoad is true, then it constructed the dataLoggerList like a stack and doesn't want it changed...
            if (!forProjectLoad)
                this.dataLoggerList.RemoveAt(index);
        }//RemoveDataProfile()

        #endregion // DataProfile management

        #region Gauge Selection

        public bool SelectedGaugeClicked(int x, int y)
        {
            foreach (Gauge gauge in this.gauges)
            {
                // True when the point lies inside any selected gauge's bounds, edges included;
                // unselected gauges are ignored.
                if (gauge.Selected && x >= gauge.Left && x <= gauge.Left + gauge.Width
					&& y >= gauge.Top && y <= gauge.Top + gauge.Height)
                {
                    return true;
                }
            }
            return false;
        }

        public Gauge FindGauge(float x, float y)
        {
            // Every gauge is tested and the last match is kept, so of overlapping gauges the one
            // drawn last, on top, is returned; null when none contain the point.
            Gauge gaugeFound = null;

            foreach (Gauge gauge in this.gauges)
            {
                RectangleF selectionRect = new RectangleF(0, 0, 0, 0);
                gauge.GetSelectionBox(0f, 0f, true, ref selectionRect); // must be relative to project overlay
                if (selectionRect.Contains(x, y))
                {
                    gaugeFound = gauge;
                }
            }

            return gaugeFound;
        }
        public void FindGauges(ref List<Gauge> list, RectangleF selectionRect)
        {
            foreach (Gauge gauge in this.gauges)
            {
                // Uses the gauge's own bounds rather than its selection box, and adds every gauge
                // that touches selectionRect to the caller's list without clearing it.
                RectangleF gaugeRect = new RectangleF(gauge.Left, gauge.Top, gauge.Width, gauge.Height);
                if (selectionRect.Contains(gaugeRect) || selectionRect.IntersectsWith(gaugeRect))
                    list.Add(gauge);
            }
        }//FindGauges()

        public void GetSelectionBox(ref RectangleF selectionRect)
        {
            foreach (Gauge gauge in this.gauges)
            {
                if (gauge.Selected)
                {
                    RectangleF gaugeRect = new RectangleF(0, 0, 0, 0);
                    gauge.GetSelectionBox(0f, 0f, true, ref gaugeRect); // must be relative to project overlay
                    // A zero width marks an empty rectangle, so the first selected gauge's box is
                    // copied in; a caller-supplied non-zero rectangle is merged into the union.
                    if (selectionRect.Width == 0)
                    {
                        selectionRect.X = gaugeRect.Left;
                        selectionRect.Y = gaugeRect.Top;
                        selectionRect.Width = gaugeRect.Width;
                        selectionRect.Height = gaugeRect.Height;
                    }
                    else
                    {
                        // Right and bottom are saved before X and Y change, because both are
                        // computed from X and Y; merging (10,10,20,20) with (40,5,10,10) gives
                        // (10,5,40,25).
                        float right = selectionRect.Right;
                        float bottom = selectionRect.Bottom;
                        selectionRect.X = Math.Min(selectionRect.Left, gaugeRect.Left);
                        selectionRect.Y = Math.Min(selectionRect.Top, gaugeRect.Top);
                        selectionRect.Width = Math.Max(right, gaugeRect.Right) - selectionRect.Left;
                        selectionRect.Height = Math.Max(bottom, gaugeRect.Bottom) - selectionRect.Top;
                    }
                }
            }
        }//GetSelectionBox()

        #endregion // Gauge Selection

        #region Special Initialization

        public void InitializeAllGPSData()
        {
            // The reference is reset and then rebuilt in list order, so the first dalteno
            // profile in the list becomes the reference.
            this.refDalteNoDataProfileIndex = -1;
            this.refDalteNoLongScalar = 1.0;
            this.refDalteNoLatScalar = 1.0;

            // Counts positions alongside the foreach, so the reference index matches the profile's
            // position in dataLoggerList.
            int dataProfileIndex = 0;
            foreach (DataProfile dp in this.dataLoggerList)
            {
                if (dp.IsDalteNoData)
                {
                    if (this.refDalteNoDataProfileIndex < 0)
                    {
                        this.refDalteNoDataProfileIndex = dataProfileIndex;
                        dp.GetLatitudeLongitudeScalar(out this.refDalteNoLongScalar, out this.refDalteNoLatScalar);
                    }
                    else
                        dp.UseRefDalteNoDataProfileParameters(dataLoggerList[this.refDalteNoDataProfileIndex],
                            this.refDalteNoLongScalar, this.refDalteNoLatScalar);
                }
                // Every profile gets its GPS extent, whether or not it is dalteno data.
                dp.InitializeGPSExtent();
                dataProfileIndex++;
            }
        }//InitializeAllGPSData()

        public void InitializeAllLapOffsets()
        {
            // Each profile sets up its own lap offsets; Load calls this after
            // InitializeAllGPSData.
            foreach (DataProfile dp in this.DataLoggerList)
            {
                dp.InitializeLapOffsets();
            }
        }//InitializeAllLapOffsets()

        #endregion // Special Initialization

        /// <summary>
        /// Returns true and leaves the name unchanged when the file exists; otherwise asks the
        /// user, and No or a cancelled dialog returns false.
        /// </summary>
        private bool EnsureDataFileExists(ref string dataFilename, Dictionary<string, string> changedDataFilesMap)
        {
            FileInfo dataLoggerInfo = new FileInfo(dataFilename);
            if (!dataLoggerInfo.Exists)
            {
                if (MessageBox.Show("The data logger file '" + dataFilename +
                    "' referenced in your project was not found.\nDo you wish to try and locate it?",
                    "Missing Data Logger File '" + dataLoggerInfo.Name + "'", MessageBoxButton.YesNo) != WPFMessageBoxResult.Yes)
                {
                    return false;
                }

                System.Windows.Forms.OpenFileDialog findDataLoggerFile = new System.Windows.Forms.OpenFileDialog();
                findDataLoggerFile.Title = "Locate Data File '" + dataLoggerInfo.Name + "'";
                // CSV and text files are offered first, with all files as a fallback.
                findDataLoggerFile.Filter = "All Data Files (*.csv;*.txt)|*.csv;*.txt|All Files (*.*)|*.*";
                if (findDataLoggerFile.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    return false;

                // Records the old-to-new mapping for ChartManager, replaces the caller's path
                // through ref and marks the project dirty so the new path gets saved.
                changedDataFilesMap.Add(dataFilename, findDataLoggerFile.FileName);
                dataFilename = findDataLoggerFile.FileName;
                this.needToSave = true;
            }
            return true;
        }//EnsureDataFilesExists()

        private bool EnsureVideoFileExists(ref string videoFilename)
        {
            // Null or empty means the project has no video, which counts as success.
            if (string.IsNullOrEmpty(videoFilename))
                return true;    // Okay to not have a video file...

            FileInfo videoInfo = new FileInfo(videoFilename);
            if (!videoInfo.Exists)
            {
                if (MessageBox.Show("The video file '" + videoFilename +
                    "' referenced in your project was not found.\nDo you wish to try and locate it?",
                    "Missing Video File '" + videoInfo.Name + "'", MessageBoxButton.YesNo) != WPFMessageBoxResult.Yes)
                {
                    return false;
                }

                System.Windows.Forms.OpenFileDialog findVideoFile = new System.Windows.Forms.OpenFileDialog();
                findVideoFile.Title = "Locate Video File '" + videoInfo.Name + "'";
                findVideoFile.Filter = "All Video Files (*.mp4;*.avi;*.mov;*.qt;*.mpg;*.mpeg;*.divx)|*.mp4;*.avi;*.mov;*.qt;*.mpg;*.mpeg;*.divx|All Files (*.*)|*.*";
                if (findVideoFile.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    return false;
                // The new path replaces the caller's through ref; no old-to-new mapping is kept
                // for video, unlike data files.
                videoFilename = findVideoFile.FileName;
                this.needToSave = true;
            }
            return true;
        }//EnsureVideoFilesExists()

    }//Project
}//WelriRa namespace
