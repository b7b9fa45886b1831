/*
 * Keeps the program's saved preferences in one shared instance: folder locations, helper program
 * paths, licence server addresses, four prompt choices, a GPS data offset, and the position and
 * size of every dialog. The private constructor only fills in built-in window defaults and reads
 * no files. Load then reads Settings.xml under DataDirectory, and Save rebuilds that file from
 * scratch. DataDirectory must therefore be set before either call, and ApplicationDirectory must
 * be set before the tool path getters can fall back to their built-in locations. The four larger
 * window objects and each WindowSettings read and write their own child nodes under the root
 * Settings element. When Load fails for any reason, it tells the user and runs SetDefaults.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.XPath;
using System.Windows;
using System.Xml;
using System.Diagnostics;


#endregion

namespace WelriRa.Settings
{
	/// <summary>
	/// The ApplicationSettings class keeps track of the application settings that are
	/// saved and restored when the user starts and stops the application.
	/// </summary>
	///
	class ApplicationSettings
	{
		/// <summary>
		/// These paths are relative to ApplicationDirectory and are joined to it in that property's
		/// setter. For example, an ApplicationDirectory of C:\App gives C:\App\xdata\xdata.exe as
		/// the default for XDataPath. The backslash separators assume Windows-style paths.
		/// </summary>
		private const string XDATA_RELATIVE_PATH = "xdata\\xdata.exe";
		private const string FFMPEG_RELATIVE_PATH = "ffmpeg.exe";
		private const string DATA_TOOL_RELATIVE_PATH = "DataTool\\DataTool.exe";
		private const string FFPROBE_RELATIVE_PATH = "ffprobe.exe";
		private const string FIT2LANVAVANCSV_RELATIVE_PATH = "FIT2LanvaVanCSV.exe";

		/// <summary>
		/// ProductWebURL returns this value unchanged; nothing reads it from or writes it to the
		/// settings file.
		/// </summary>
		private const string PRODUCT_WEB_PAGE =
			"http://www.product-site.example";
		private const string DALTENO_PRODUCT_WEB_PAGE =
			"http://www.camera-vendor.example/product";

		/// <summary>
		/// Load and SetDefaults append this folder name to the user's Personal folder when no
		/// ProjectsDir is saved.
		/// </summary>
		private const string PROJECT_BASE_DIR_NAME = "LanvaVan Projects";

		/// <summary>
		/// The DataDirectory setter joins this name to the new data directory to form TemplatesDir.
		/// </summary>
		public const string TEMPLATE_BASE_DIR_NAME = "Templates";
		/// <summary>
		/// Load and Save both combine this with DataDirectory, so the two always use the same file,
		/// including the Settings subfolder.
		/// </summary>
		public const string APP_SETTINGS_FILENAME = "Settings\\Settings.xml";
		private const string FILTER_SETTINGS_FILENAME = "Settings\\FilterSettings";
		/// <summary>
		/// DataTypesFilename and CustomDataTypesFilename join these names to dataDirectory on every
		/// read, so they always follow its current value.
		/// </summary>
		private const string DATA_TYPES_FILENAME = "Settings\\DataTypes.xml";
		public const string CUSTOM_DATA_TYPES_FILENAME = "Settings\\CustomDataTypes.xml";

		/// <summary>
		/// The constructor joins this name to the system temp path once; the result is never
		/// persisted.
		/// </summary>
		private const string TEMP_DIR_NAME = "LanvaVanTemp";

		/// <summary>
		/// Save writes this into the root version attribute, and Load uses it as the fallback when
		/// that attribute is absent.
		/// </summary>
		private const int CURRENT_FILE_VERSION = 1;
		private const int CURRENT_FILTERS_FILE_VERSION = 1;

		/// <summary>
		/// The instance is created when the type is first used. Its constructor does no file input
		/// or output, so callers must call Load themselves.
		/// </summary>
		private static readonly ApplicationSettings s_singleton =
			new ApplicationSettings();

		////
		//// Global application settings.
		////
		private const string SETTINGS_NODE_NAME = "Settings";

		/// <summary>
		/// Load and Save must use the same node and attribute names. If one of these strings
		/// changes, an existing settings file silently loses that value on the next Load, and the
		/// code falls back to defaults.
		/// </summary>
		private const string VERSION_ATTRIBUTE_NAME = "version";

		private const string PROJECTS_DIR_NODE_NAME = "ProjectsDir";

		private const string DEBUG_SETTINGS_NODE_NAME = "DebugSettings";
		private const string DATA_LOGGER_SETTINGS_NODE_NAME = "DataLoggerSettings";
		private const string VIDEO_EXPORT_DIR_NODE_NAME = "VideoExportDir";

		/// <summary>
		/// This attribute sits on the DebugSettings child node, not on the root.
		/// </summary>
		private const string DEBUG_SETTINGS_WRITE_GRAPH_FILES_ATTRIBUTE_NAME =
			"DebugWriteGraphFiles";

		/// <summary>
		/// Unlike most values, this attribute sits directly on the root Settings element, next to
		/// version.
		/// </summary>
		private const string DALTENO_GPS_DATA_OFFSET_ATTRIBUTE_NAME =
			"dalteNoGPSDataOffset";

		private const string VIDEO_PROFILE_VERSION_ATTRIBUTE_NAME =
			"VideoProfileVersion";

		/// <summary>
		/// This same default seeds the field, serves as the Load fallback when the attribute is
		/// missing, and is restored by SetDefaults.
		/// </summary>
		private const double DEFAULT_DALTENO_GPS_DATA_OFFSET = -0.4;

		private const string PROMPT_SETTINGS_NODE_NAME = "PromptSettings";

		/// <summary>
		/// Every attribute on this node is copied into toolSettings under its own name. Save writes
		/// the node back only when at least one entry exists.
		/// </summary>
		private const string TOOL_SETTINGS_NODE_NAME = "ToolSettings";

		private const string TOLD_USER_HOW_TO_REENABLE_PROMPTS_ATTRIBUTE_NAME =
			"toldUserHowToReEnablePrompts";

		/// <summary>
		/// Each prompt node carries both attributes: one records whether the prompt is switched
		/// off, and the other records the answer to use when it is.
		/// </summary>
		private const string DISABLE_PROMPT_ATTRIBUTE_NAME = "disablePrompt";
		private const string PROMPT_ANSWER_ATTRIBUTE_NAME = "promptAnswer";

		private const string COPY_VIDEO_FILES_TO_PROJECT_PROMPT_NODE_NAME =
			"CopyVideoFilesToProjectPrompt";

		private const string COPY_DATA_FILES_TO_PROJECT_PROMPT_NODE_NAME =
			"CopyDataFilesToProjectPrompt";

		private const string EXTRACT_DALTENO_DATA_PROMPT_NODE_NAME =
			"ExtractDalteNoDataPrompt";

		private const string EXTRACT_CONTOUR_GPS_DATA_PROMPT_NODE_NAME =
			"ExtractContourGPSDataPrompt";

		////
		//// Property window settings.
		////
		private const string PROPERTY_WINDOW_NODE_NAME = "PropertyWindow";
		/// <summary>
		/// These defaults go only to the WindowSettings constructor. The later SetDefaults call on
		/// the same object is what restores them after a failed Load.
		/// </summary>
		private const double DEFAULT_PROPERTY_WINDOW_LEFT = 500;
		private const double DEFAULT_PROPERTY_WINDOW_TOP = 0;
		private const double DEFAULT_PROPERTY_WINDOW_WIDTH = 300;
		private const double DEFAULT_PROPERTY_WINDOW_HEIGHT = 600;
		private const bool DEFAULT_PROPERTY_WINDOW_MAXIMIZED = false;
		////
		//// Color chooser window settings.
		////
		private const string COLOR_WINDOW_NODE_NAME = "ColorChooserWindow";
		/// <summary>
		/// Only a position is given for this window, so it uses the two-argument WindowSettings
		/// constructor, as do the other windows with no size defaults below.
		/// </summary>
		private const double DEFAULT_COLOR_WINDOW_LEFT = 225;
		private const double DEFAULT_COLOR_WINDOW_TOP = 0;
		////
		//// Font chooser window settings.
		////
		private const string FONT_WINDOW_NODE_NAME = "FontChooserWindow";
		private const double DEFAULT_FONT_WINDOW_LEFT = 400;
		private const double DEFAULT_FONT_WINDOW_TOP = 0;
		private const double DEFAULT_FONT_WINDOW_WIDTH = 500;
		private const double DEFAULT_FONT_WINDOW_HEIGHT = 400;
		private const bool DEFAULT_FONT_WINDOW_MAXIMIZED = false;
		////
		//// AddComponent window settings.
		////
		private const string ADD_COMPONENT_WINDOW_NODE_NAME = "AddComponentWindow";
		private const double DEFAULT_ADD_COMPONENT_WINDOW_LEFT = 150;
		private const double DEFAULT_ADD_COMPONENT_WINDOW_TOP = 100;
		private const double DEFAULT_ADD_COMPONENT_WINDOW_WIDTH = 500;
		private const double DEFAULT_ADD_COMPONENT_WINDOW_HEIGHT = 450;
		private const bool DEFAULT_ADD_COMPONENT_WINDOW_MAXIMIZED = false;
		////
		//// Gauge name window settings.
		////
		private const string GAUGE_NAME_WINDOW_NODE_NAME = "GaugeNameWindow";
		private const double DEFAULT_GAUGE_NAME_WINDOW_LEFT = 250;
		private const double DEFAULT_GAUGE_NAME_WINDOW_TOP = 0;
		private const double DEFAULT_GAUGE_NAME_WINDOW_WIDTH = 300;
		private const double DEFAULT_GAUGE_NAME_WINDOW_HEIGHT = 400;
		private const bool DEFAULT_GAUGE_NAME_WINDOW_MAXIMIZED = false;
		////
		//// Input name window settings.
		////
		private const string INPUT_NAME_WINDOW_NODE_NAME = "InputNameWindow";
		private const double DEFAULT_INPUT_NAME_WINDOW_LEFT = 250;
		private const double DEFAULT_INPUT_NAME_WINDOW_TOP = 100;
		////
		//// Progress window settings.
		////
		private const string PROGRESS_WINDOW_NODE_NAME = "ProgressWindow";
		private const double DEFAULT_PROGRESS_WINDOW_LEFT = 250;
		private const double DEFAULT_PROGRESS_WINDOW_TOP = 200;
		private const double DEFAULT_PROGRESS_WINDOW_WIDTH = 300;
		private const double DEFAULT_PROGRESS_WINDOW_HEIGHT = 125;
		private const bool DEFAULT_PROGRESS_WINDOW_MAXIMIZED = false;
		////
		//// Gauge input window settings.
		////
		private const string GAUGE_INPUT_WINDOW_NODE_NAME = "GaugeInputWindow";
		private const double DEFAULT_GAUGE_INPUT_WINDOW_LEFT = 100;
		private const double DEFAULT_GAUGE_INPUT_WINDOW_TOP = 0;
		private const double DEFAULT_GAUGE_INPUT_WINDOW_WIDTH = 400;
		private const double DEFAULT_GAUGE_INPUT_WINDOW_HEIGHT = 400;
		private const bool DEFAULT_GAUGE_INPUT_WINDOW_MAXIMIZED = false;
		////
		//// Title window settings.
		////
		private const string TITLE_WINDOW_NODE_NAME = "TitleWindow";
		private const double DEFAULT_TITLE_WINDOW_LEFT = 300;
		private const double DEFAULT_TITLE_WINDOW_TOP = 0;
		private const double DEFAULT_TITLE_WINDOW_WIDTH = 500;
		private const double DEFAULT_TITLE_WINDOW_HEIGHT = 350;
		private const bool DEFAULT_TITLE_WINDOW_MAXIMIZED = false;
		////
		//// Data logger window settings.
		////
		private const string DATA_LOGGER_WINDOW_NODE_NAME = "DataLoggerWindow";
		private const double DEFAULT_DATA_LOGGER_WINDOW_LEFT = 200;
		private const double DEFAULT_DATA_LOGGER_WINDOW_TOP = 100;
		////
		//// Video profiler window settings.
		////
		private const string VIDEO_PROFILE_WINDOW_NODE_NAME = "VideoProfileWindow";
		private const double DEFAULT_VIDEO_PROFILE_WINDOW_LEFT = 100;
		private const double DEFAULT_VIDEO_PROFILE_WINDOW_TOP = 100;
		////
		//// Video split window settings.
		////
		private const string SPLIT_WINDOW_NODE_NAME = "SplitWindow";
		private const double DEFAULT_SPLIT_WINDOW_LEFT = 200;
		private const double DEFAULT_SPLIT_WINDOW_TOP = 100;
		////
		//// Video create window settings.
		////
		private const string CREATE_VIDEO_WINDOW_NODE_NAME = "CreateVideoWindow2";
		private const double DEFAULT_CREATE_VIDEO_WINDOW_LEFT = 200;
		private const double DEFAULT_CREATE_VIDEO_WINDOW_TOP = 100;
		private const double DEFAULT_CREATE_VIDEO_WINDOW_WIDTH = 640;
		private const double DEFAULT_CREATE_VIDEO_WINDOW_HEIGHT = 480;
		private const bool DEFAULT_CREATE_VIDEO_WINDOW_MAXIMIZED = false;
		////
		//// Video merge window settings.
		////
		private const string MERGE_VIDEOS_WINDOW_NODE_NAME = "MergeVideosWindow";
		private const double DEFAULT_MERGE_VIDEOS_WINDOW_LEFT = 200;
		private const double DEFAULT_MERGE_VIDEOS_WINDOW_TOP = 100;
		private const double DEFAULT_MERGE_VIDEOS_WINDOW_WIDTH = 800;
		private const double DEFAULT_MERGE_VIDEOS_WINDOW_HEIGHT = 500;
		private const bool DEFAULT_MERGE_VIDEOS_WINDOW_MAXIMIZED = false;
		////
		//// Analog Step Radial window settings.
		////
		private const string ANALOG_STEP_SETTINGS_WINDOW_NODE_NAME = "AnalogStepSettingsWindow";
		private const double DEFAULT_ANALOG_STEP_SETTINGS_WINDOW_LEFT = 250;
		private const double DEFAULT_ANALOG_STEP_SETTINGS_WINDOW_TOP = 100;
		////
		//// Calculator chooser window settings.
		////
		private const string CALCULATOR_CHOOSER_WINDOW_NODE_NAME = "CalculatorChooserWindow";
		private const double DEFAULT_CALCULATOR_CHOOSER_WINDOW_LEFT = 150;
		private const double DEFAULT_CALCULATOR_CHOOSER_WINDOW_TOP = 100;
		private const double DEFAULT_CALCULATOR_CHOOSER_WINDOW_WIDTH = 500;
		private const double DEFAULT_CALCULATOR_CHOOSER_WINDOW_HEIGHT = 450;
		private const bool DEFAULT_CALCULATOR_CHOOSER_WINDOW_MAXIMIZED = false;
		////
		//// Data Category or Type name window settings.
		////
		private const string DATA_CATEGORY_OR_TYPE_NAME_WINDOW_NODE_NAME = "DataCategoryOrTypeNameWindow";
		private const double DEFAULT_DATA_CATEGORY_OR_TYPE_NAME_WINDOW_LEFT = 150;
		private const double DEFAULT_DATA_CATEGORY_OR_TYPE_NAME_WINDOW_TOP = 100;
		////
		//// Data column mapping window settings.
		////
		private const string DATA_COLUMN_MAPPING_WINDOW_NODE_NAME = "DataColumnMappingWindow";
		private const double DEFAULT_DATA_COLUMN_MAPPING_WINDOW_LEFT = 150;
		private const double DEFAULT_DATA_COLUMN_MAPPING_WINDOW_TOP = 100;
		////
		//// Data profile name window settings.
		////
		private const string DATA_PROFILE_NAME_WINDOW_NODE_NAME = "DataProfileNameWindow";
		private const double DEFAULT_DATA_PROFILE_NAME_WINDOW_LEFT = 250;
		private const double DEFAULT_DATA_PROFILE_NAME_WINDOW_TOP = 0;
		private const double DEFAULT_DATA_PROFILE_NAME_WINDOW_WIDTH = 300;
		private const double DEFAULT_DATA_PROFILE_NAME_WINDOW_HEIGHT = 400;
		private const bool DEFAULT_DATA_PROFILE_NAME_WINDOW_MAXIMIZED = false;
		////
		//// Data Types window settings.
		////
		private const string DATA_TYPES_WINDOW_NODE_NAME = "DataTypesWindow";
		private const double DEFAULT_DATA_TYPES_WINDOW_LEFT = 150;
		private const double DEFAULT_DATA_TYPES_WINDOW_TOP = 0;
		private const double DEFAULT_DATA_TYPES_WINDOW_WIDTH = 500;
		private const double DEFAULT_DATA_TYPES_WINDOW_HEIGHT = 400;
		private const bool DEFAULT_DATA_TYPES_WINDOW_MAXIMIZED = false;
		////
		//// Data viewer window settings.
		////
		private const string DATA_VIEWER_WINDOW_NODE_NAME = "DataViewerWindow";
		private const double DEFAULT_DATA_VIEWER_WINDOW_LEFT = 0;
		private const double DEFAULT_DATA_VIEWER_WINDOW_TOP = 0;
		private const double DEFAULT_DATA_VIEWER_WINDOW_WIDTH = 800;
		private const double DEFAULT_DATA_VIEWER_WINDOW_HEIGHT = 600;
		/// <summary>
		/// The data viewer is the only window whose default state is maximized; every other
		/// five-argument window here starts unmaximized.
		/// </summary>
		private const bool DEFAULT_DATA_VIEWER_WINDOW_MAXIMIZED = true;
		////
		//// File line matcher window settings.
		////
		private const string FILE_LINE_MATCHER_WINDOW_NODE_NAME = "FileLineMatcherWindow";
		private const double DEFAULT_FILE_LINE_MATCHER_WINDOW_LEFT = 100;
		private const double DEFAULT_FILE_LINE_MATCHER_WINDOW_TOP = 100;
		////
		//// Data settings window settings.
		////
		private const string DATA_SETTINGS_WINDOW_NODE_NAME = "DataSettingsWindow";
		private const double DEFAULT_DATA_SETTINGS_WINDOW_LEFT = 100;
		private const double DEFAULT_DATA_SETTINGS_WINDOW_TOP = 100;

		////
		//// Filter stuff
		////
		private const string FILTERS_NODE_NAME = "Filters";
		private const string DEMUXERS_NODE_NAME = "DeMuxerFilters";
		private const string VIDEO_DECODERS_NODE_NAME = "VideoDecoderFilters";
		private const string AUDIO_DECODERS_NODE_NAME = "AudioDecoderFilters";
		private const string DEMUXER_NODE_NAME = "DeMuxerFilter";
		private const string VIDEO_DECODER_NODE_NAME = "VideoDecoderFilter";
		private const string AUDIO_DECODER_NODE_NAME = "AudioDecoderFilter";

		////
		//// Min and Max window position values.  Can be negative due possiblity of having
		////	multiple monitors, and the main monitor is not on the left hand side.
		////
		public const double MIN_POSITION_VALUE = -1000;
		public const double MAX_POSITION_VALUE = 5000;

		////
		//// Min and Max window dimension values.
		////
		public const double MIN_DIMENSION_VALUE = 1;
		public const double MAX_DIMENSION_VALUE = 5000.0;

		////
		//// Min and Max Splitter position 0 to 1.  0 = under minimum size, 1 = over maximum size.
		////
		public const double MIN_SPLITTER_POSITION = 0.0;
		public const double MAX_SPLITTER_POSITION = 1.0;

		/// <summary>
		/// This value is read from the file and written back unchanged; no code here acts on it.
		/// </summary>
		private int version = CURRENT_FILE_VERSION;
		/// <summary>
		/// This field and the five tool path fields below are set together by the
		/// ApplicationDirectory setter. Until that setter runs, the derived paths are null.
		/// </summary>
		private string applicationDirectory;
		private string xdataPath;
		private string fit2LanvaVanCSVPath;
		private string ffMpegPath;
		private string dataToolPath;
		private string ffProbePath;
		/// <summary>
		/// The other file locations are built from this field, and it must be set before Load or
		/// Save. A null value makes Path.Combine throw, which both methods catch.
		/// </summary>
		private string dataDirectory;
		/// <summary>
		/// Paths of the helper programs and the licence server addresses given in the settings
		/// file's ToolSettings node, by attribute name. Each one given replaces the default.
		/// </summary>
		private readonly Dictionary<string, string> toolSettings = new Dictionary<string, string>();
		/// <summary>
		/// This is set once in the constructor and has no setter.
		/// </summary>
		private string tempDir;
		/// <summary>
		/// Both of these stay null until Load or SetDefaults runs.
		/// </summary>
		private string projectsDir;
		private string videoExportDir;
		private string templatesDir;
		/// <summary>
		/// SetDefaults leaves this flag unchanged; only Load and the property setter change it.
		/// </summary>
		private bool debugWriteGraphFiles;
		/// <summary>
		/// There is no public setter, so only Load and SetDefaults change this value.
		/// </summary>
		private double dalteNoGPSDataOffset = DEFAULT_DALTENO_GPS_DATA_OFFSET;
		/// <summary>
		/// These initial values remain in force whenever the file has no PromptSettings node,
		/// because Load then skips all prompt fields. SetDefaults does not reset them either.
		/// </summary>
		private bool toldUserHowToReEnablePrompts;
		private bool disableCopyVideoFilesToProjectPrompt;
		private bool copyVideoFilesToProject = true;
		private bool disableCopyDataFilesToProjectPrompt;
		private bool copyDataFilesToProject = true;
		private bool disableExtractDalteNoDataPrompt;
		private bool extractDalteNoData = true;
		private bool disableExtractContourGPSDataPrompt;
		private bool extractContourGPSData = true;

		/// <summary>
		/// These four objects are created once and never replaced. Load and SetDefaults update them
		/// in place, so references returned by the getters stay valid across a reload.
		/// </summary>
		private MainWindowSettings mainWindowSettings =
			new MainWindowSettings();
		private GaugeDesignerSettings gaugeDesignerSettings =
			new GaugeDesignerSettings();
		private ProjectWindowSettings projectWindowSettings =
			new ProjectWindowSettings();
		private DataProfileWindowSettings dataProfileWindowSettings =
			new DataProfileWindowSettings();

		/// <summary>
		/// Each of these is assigned once in the constructor and afterwards only changed in place,
		/// so callers may keep the instance they get from a getter.
		/// </summary>
		private WindowSettings propertyWindowSettings;
		private WindowSettings colorWindowSettings;
		private WindowSettings fontWindowSettings;
		private WindowSettings addComponentWindowSettings;
		private WindowSettings gaugeNameWindowSettings;
		private WindowSettings inputNameWindowSettings;
		private WindowSettings progressWindowSettings;
		private WindowSettings gaugeInputWindowSettings;
		private WindowSettings titleWindowSettings;
		private WindowSettings dataLoggerWindowSettings;
		private WindowSettings videoProfileWindowSettings;
		private WindowSettings splitWindowSettings;
		private WindowSettings createVideoWindowSettings;
		private WindowSettings mergeVideosWindowSettings;
		private WindowSettings analogStepSettingsWindowSettings;
		private WindowSettings calculatorChooserWindowSettings;
		private WindowSettings dataCategoryOrTypeNameWindowSettings;
		private WindowSettings dataColumnMappingWindowSettings;
		private WindowSettings dataProfileNameWindowSettings;
		private WindowSettings dataTypesWindowSettings;
		private WindowSettings dataViewerWindowSettings;
		private WindowSettings fileLineMatcherWindowSettings;
		private WindowSettings dataSettingsWindowSettings;

		////
		//// Filters.
		////
		private XPathNavigator filtersRootNode;

		/// <summary>
		/// Every caller shares this one instance, so a change made through any property is what the
		/// next Save writes.
		/// </summary>
		public static ApplicationSettings Singleton
		{
			get { return s_singleton; }
		}

		/// <summary>
		/// Making the constructor private ensures the only instance is the one held in s_singleton.
		/// </summary>
		private ApplicationSettings()
		{
			// Path.GetTempPath supplies the per-user temp folder, and LanvaVanTemp is appended to
			// it. The folder itself is not created here.
			tempDir = Path.Combine(Path.GetTempPath(), TEMP_DIR_NAME);

			//
			// Properties.
			//
			propertyWindowSettings =
				new WindowSettings(DEFAULT_PROPERTY_WINDOW_LEFT,
					DEFAULT_PROPERTY_WINDOW_TOP, DEFAULT_PROPERTY_WINDOW_WIDTH,
					DEFAULT_PROPERTY_WINDOW_HEIGHT, DEFAULT_PROPERTY_WINDOW_MAXIMIZED);
			//
			// Colors.
			//
			colorWindowSettings =
				new WindowSettings(DEFAULT_COLOR_WINDOW_LEFT,
					DEFAULT_COLOR_WINDOW_TOP);
			//
			// Fonts.
			//
			fontWindowSettings =
				new WindowSettings(DEFAULT_FONT_WINDOW_LEFT,
					DEFAULT_FONT_WINDOW_TOP, DEFAULT_FONT_WINDOW_WIDTH,
					DEFAULT_FONT_WINDOW_HEIGHT, DEFAULT_FONT_WINDOW_MAXIMIZED);
			//
			// Component (add new component).
			//
			addComponentWindowSettings =
				new WindowSettings(DEFAULT_ADD_COMPONENT_WINDOW_LEFT,
					DEFAULT_ADD_COMPONENT_WINDOW_TOP,
					DEFAULT_ADD_COMPONENT_WINDOW_WIDTH,
					DEFAULT_ADD_COMPONENT_WINDOW_HEIGHT,
					DEFAULT_ADD_COMPONENT_WINDOW_MAXIMIZED);
			//
			// Gauge name.
			//
			gaugeNameWindowSettings =
				new WindowSettings(DEFAULT_GAUGE_NAME_WINDOW_LEFT,
					DEFAULT_GAUGE_NAME_WINDOW_TOP, DEFAULT_GAUGE_NAME_WINDOW_WIDTH,
					DEFAULT_GAUGE_NAME_WINDOW_HEIGHT, DEFAULT_GAUGE_NAME_WINDOW_MAXIMIZED);
			//
			// Input name.
			//
			inputNameWindowSettings =
				new WindowSettings(DEFAULT_INPUT_NAME_WINDOW_LEFT,
					DEFAULT_INPUT_NAME_WINDOW_TOP);
			//
			// Progress.
			//
			progressWindowSettings =
				new WindowSettings(DEFAULT_PROGRESS_WINDOW_LEFT,
					DEFAULT_PROGRESS_WINDOW_TOP, DEFAULT_PROGRESS_WINDOW_WIDTH,
					DEFAULT_PROGRESS_WINDOW_HEIGHT, DEFAULT_PROGRESS_WINDOW_MAXIMIZED);
			//
			// Gauge input.
			//
			gaugeInputWindowSettings =
				new WindowSettings(DEFAULT_GAUGE_INPUT_WINDOW_LEFT,
					DEFAULT_GAUGE_INPUT_WINDOW_TOP, DEFAULT_GAUGE_INPUT_WINDOW_WIDTH,
					DEFAULT_GAUGE_INPUT_WINDOW_HEIGHT, DEFAULT_GAUGE_INPUT_WINDOW_MAXIMIZED);
			//
			// Title and Unit TextBlock.
			//
			titleWindowSettings =
				new WindowSettings(DEFAULT_TITLE_WINDOW_LEFT,
					DEFAULT_TITLE_WINDOW_TOP, DEFAULT_TITLE_WINDOW_WIDTH,
					DEFAULT_TITLE_WINDOW_HEIGHT, DEFAULT_TITLE_WINDOW_MAXIMIZED);
			//
			// Data Logger.
			//
			dataLoggerWindowSettings =
				new WindowSettings(DEFAULT_DATA_LOGGER_WINDOW_LEFT,
					DEFAULT_DATA_LOGGER_WINDOW_TOP);
			//
			// Video Profiler.
			//
			videoProfileWindowSettings =
				new WindowSettings(DEFAULT_VIDEO_PROFILE_WINDOW_LEFT,
					DEFAULT_VIDEO_PROFILE_WINDOW_TOP);
			//
			// Video Split.
			//
			splitWindowSettings =
				new WindowSettings(DEFAULT_SPLIT_WINDOW_LEFT,
					DEFAULT_SPLIT_WINDOW_TOP);
			//
			// Video Create.
			//
			createVideoWindowSettings =
				new WindowSettings(DEFAULT_CREATE_VIDEO_WINDOW_LEFT,
					DEFAULT_CREATE_VIDEO_WINDOW_TOP,
					DEFAULT_CREATE_VIDEO_WINDOW_WIDTH,
					DEFAULT_CREATE_VIDEO_WINDOW_HEIGHT,
					DEFAULT_CREATE_VIDEO_WINDOW_MAXIMIZED);
			//
			// Video Merge.
			//
			mergeVideosWindowSettings =
				new WindowSettings(DEFAULT_MERGE_VIDEOS_WINDOW_LEFT,
					DEFAULT_MERGE_VIDEOS_WINDOW_TOP,
					DEFAULT_MERGE_VIDEOS_WINDOW_WIDTH,
					DEFAULT_MERGE_VIDEOS_WINDOW_HEIGHT,
					DEFAULT_MERGE_VIDEOS_WINDOW_MAXIMIZED);
			//
			// Analog Radial Step.
			//
			analogStepSettingsWindowSettings =
				new WindowSettings(DEFAULT_ANALOG_STEP_SETTINGS_WINDOW_LEFT,
					DEFAULT_ANALOG_STEP_SETTINGS_WINDOW_TOP);
			//
			// Calculator chooser.
			//
			calculatorChooserWindowSettings =
				new WindowSettings(DEFAULT_CALCULATOR_CHOOSER_WINDOW_LEFT,
					DEFAULT_CALCULATOR_CHOOSER_WINDOW_TOP,
					DEFAULT_CALCULATOR_CHOOSER_WINDOW_WIDTH,
					DEFAULT_CALCULATOR_CHOOSER_WINDOW_HEIGHT,
					DEFAULT_CALCULATOR_CHOOSER_WINDOW_MAXIMIZED);
			//
			// Data Category or Type name.
			//
			dataCategoryOrTypeNameWindowSettings =
				new WindowSettings(DEFAULT_DATA_CATEGORY_OR_TYPE_NAME_WINDOW_LEFT,
					DEFAULT_DATA_CATEGORY_OR_TYPE_NAME_WINDOW_TOP);
			//
			// Data column mapping.
			//
			dataColumnMappingWindowSettings =
				new WindowSettings(DEFAULT_DATA_COLUMN_MAPPING_WINDOW_LEFT,
					DEFAULT_DATA_COLUMN_MAPPING_WINDOW_TOP);
			//
			// Data profile name.
			//
			dataProfileNameWindowSettings =
				new WindowSettings(DEFAULT_DATA_PROFILE_NAME_WINDOW_LEFT,
					DEFAULT_DATA_PROFILE_NAME_WINDOW_TOP,
					DEFAULT_DATA_PROFILE_NAME_WINDOW_WIDTH,
					DEFAULT_DATA_PROFILE_NAME_WINDOW_HEIGHT,
					DEFAULT_DATA_PROFILE_NAME_WINDOW_MAXIMIZED);
			//
			// Data Types.
			//
			dataTypesWindowSettings =
				new WindowSettings(DEFAULT_DATA_TYPES_WINDOW_LEFT,
					DEFAULT_DATA_TYPES_WINDOW_TOP,
					DEFAULT_DATA_TYPES_WINDOW_WIDTH,
					DEFAULT_DATA_TYPES_WINDOW_HEIGHT,
					DEFAULT_DATA_TYPES_WINDOW_MAXIMIZED);
			//
			// Data viewer.
			//
			dataViewerWindowSettings =
				new WindowSettings(DEFAULT_DATA_VIEWER_WINDOW_LEFT,
					DEFAULT_DATA_VIEWER_WINDOW_TOP,
					DEFAULT_DATA_VIEWER_WINDOW_WIDTH,
					DEFAULT_DATA_VIEWER_WINDOW_HEIGHT,
					DEFAULT_DATA_VIEWER_WINDOW_MAXIMIZED);
			//
			// File line matcher viewer.
			//
			fileLineMatcherWindowSettings =
				new WindowSettings(DEFAULT_FILE_LINE_MATCHER_WINDOW_LEFT,
					DEFAULT_FILE_LINE_MATCHER_WINDOW_TOP);
			//
			// Data settings viewer.
			//
			dataSettingsWindowSettings =
				new WindowSettings(DEFAULT_DATA_SETTINGS_WINDOW_LEFT,
					DEFAULT_DATA_SETTINGS_WINDOW_TOP);
		}

		/// <summary>
		/// Reads Settings.xml and overwrites every field the file describes. Absent optional nodes
		/// fall back to fixed defaults, while prompt fields keep their current values. On any
		/// exception it traces the error, shows a message box, and resets through SetDefaults, so
		/// some values loaded before the failure can be replaced.
		/// </summary>
		public void Load()
		{
			try
			{
				// DataDirectory must already be set; if it is null, Path.Combine throws and the
				// catch below applies the defaults.
				var settingsFile =
					new FileInfo(Path.Combine(DataDirectory, APP_SETTINGS_FILENAME));
				// A missing file is treated as a first run: defaults are applied without showing
				// any message to the user.
				if (!settingsFile.Exists)
				{
					SetDefaults();
					return;
				}
				// The root element must be named Settings. If it is not, this required lookup is
				// expected to fail, and the catch handles it like any other load error.
				var settingsRootNode = XMLTools.GetRequiredSingleNode(
					XMLTools.LoadXPathDocSafely(settingsFile.FullName).CreateNavigator(),
					SETTINGS_NODE_NAME);
				// If the file has no version attribute, the current version is assumed; otherwise
				// the saved number is kept and written back by Save.
				version = (int)XMLTools.GetInt32Attribute(settingsRootNode,
					VERSION_ATTRIBUTE_NAME, CURRENT_FILE_VERSION);
				//
				// Projects directory.
				//
				var projectsDirNode = settingsRootNode.SelectSingleNode(PROJECTS_DIR_NODE_NAME);
				// If the ProjectsDir node is absent, this uses "LanvaVan Projects" under the
				// user's Personal folder, the same default as SetDefaults.
				if (projectsDirNode == null)
				{
					projectsDir = Path.Combine(
						Environment.GetFolderPath(
							Environment.SpecialFolder.Personal),
						PROJECT_BASE_DIR_NAME);
				}
				else
				{
					projectsDir = projectsDirNode.Value;
				}
				//
				// Video export directory.
				//
				var videoExportDirNode = settingsRootNode.SelectSingleNode(VIDEO_EXPORT_DIR_NODE_NAME);
				// If no directory is saved, the user's My Videos folder is used, matching
				// SetDefaults.
				if (videoExportDirNode == null)
				{
					videoExportDir =
						Environment.GetFolderPath(Environment.SpecialFolder.MyVideos);
				}
				else
				{
					videoExportDir = videoExportDirNode.Value;
				}
				//
				// Debug settings.
				//
				var debugSettingsNode = settingsRootNode.SelectSingleNode(DEBUG_SETTINGS_NODE_NAME);
				// A missing DebugSettings node turns graph file writing off, and a missing
				// attribute on the node does the same.
				if (debugSettingsNode == null)
				{
					debugWriteGraphFiles = false;
				}
				else
				{
					// The DalteNo offset read after this is a root attribute with its own default,
					// so files written before it existed still load.
					debugWriteGraphFiles = (bool)XMLTools.GetBoolAttribute(debugSettingsNode,
						DEBUG_SETTINGS_WRITE_GRAPH_FILES_ATTRIBUTE_NAME, false);
				}
				//
				// DalteNo GPS Data offset.
				//
				dalteNoGPSDataOffset =
					(double)XMLTools.GetDoubleAttribute(settingsRootNode,
						DALTENO_GPS_DATA_OFFSET_ATTRIBUTE_NAME,
						DEFAULT_DALTENO_GPS_DATA_OFFSET);
				//
				// Prompt settings.
				//
				var promptSettingsNode =
					settingsRootNode.SelectSingleNode(PROMPT_SETTINGS_NODE_NAME);
				// When this node is absent, every prompt field keeps its present value. On a first
				// Load that means the field initializers: prompts enabled and all answers true.
				if (promptSettingsNode != null)
				{
					// The told-user flag and the first three prompt nodes are read as required
					// values. Of the prompt nodes, only ExtractContourGPSDataPrompt is checked for
					// absence below.
					toldUserHowToReEnablePrompts = XMLTools.GetRequiredBoolAttribute(
						promptSettingsNode,
						TOLD_USER_HOW_TO_REENABLE_PROMPTS_ATTRIBUTE_NAME);
					var copyVideoFilesToProjectPromptNode =
						promptSettingsNode.SelectSingleNode(COPY_VIDEO_FILES_TO_PROJECT_PROMPT_NODE_NAME);
					disableCopyVideoFilesToProjectPrompt = XMLTools.GetRequiredBoolAttribute(
						copyVideoFilesToProjectPromptNode, DISABLE_PROMPT_ATTRIBUTE_NAME);
					copyVideoFilesToProject = XMLTools.GetRequiredBoolAttribute(
						copyVideoFilesToProjectPromptNode, PROMPT_ANSWER_ATTRIBUTE_NAME);
					var copyDataFilesToProjectPromptNode =
						promptSettingsNode.SelectSingleNode(COPY_DATA_FILES_TO_PROJECT_PROMPT_NODE_NAME);
					disableCopyDataFilesToProjectPrompt = XMLTools.GetRequiredBoolAttribute(
						copyDataFilesToProjectPromptNode,
						DISABLE_PROMPT_ATTRIBUTE_NAME);
					copyDataFilesToProject = XMLTools.GetRequiredBoolAttribute(
						copyDataFilesToProjectPromptNode,
						PROMPT_ANSWER_ATTRIBUTE_NAME);
					var extractDalteNoDataPromptNode =
						promptSettingsNode.SelectSingleNode(EXTRACT_DALTENO_DATA_PROMPT_NODE_NAME);
					disableExtractDalteNoDataPrompt = XMLTools.GetRequiredBoolAttribute(
						extractDalteNoDataPromptNode, DISABLE_PROMPT_ATTRIBUTE_NAME);
					extractDalteNoData = XMLTools.GetRequiredBoolAttribute(
						extractDalteNoDataPromptNode, PROMPT_ANSWER_ATTRIBUTE_NAME);
					var extractContourGPSDataPromptNode =
						promptSettingsNode.SelectSingleNode(EXTRACT_CONTOUR_GPS_DATA_PROMPT_NODE_NAME);
					// If the ExtractContourGPSDataPrompt node is missing, its prompt is treated as
					// enabled with an answer of true, the same as a fresh start.
					if (extractContourGPSDataPromptNode != null)
					{
						disableExtractContourGPSDataPrompt = XMLTools.GetRequiredBoolAttribute(
							extractContourGPSDataPromptNode,
							DISABLE_PROMPT_ATTRIBUTE_NAME);
						extractContourGPSData = XMLTools.GetRequiredBoolAttribute(
							extractContourGPSDataPromptNode,
							PROMPT_ANSWER_ATTRIBUTE_NAME);
					}
					else
					{
						disableExtractContourGPSDataPrompt = false;
						extractContourGPSData = true;
					}
				}
				//
				// MainWindow settings.
				//
				mainWindowSettings.DeSerialize(settingsRootNode);
				//
				// GaugeProfilerDesigner settings.
				//
				gaugeDesignerSettings.DeSerialize(settingsRootNode);
				//
				// ProjectProfilerWindow settings.
				//
				projectWindowSettings.DeSerialize(settingsRootNode);
				//
				// DataProfileWindow settings.
				//
				dataProfileWindowSettings.DeSerialize(settingsRootNode);
				//
				// Helper program paths and licence server addresses.
				//
				toolSettings.Clear();
				// toolSettings was just emptied, so entries from an earlier Load do not linger.
				// Afterwards the dictionary holds exactly the attributes of this node, if it
				// exists.
				var toolSettingsNode = settingsRootNode.SelectSingleNode(TOOL_SETTINGS_NODE_NAME);
				// MoveToFirstAttribute returns false for a node without attributes, which skips
				// the loop. Otherwise the navigator walks the attributes one by one until
				// MoveToNextAttribute returns false.
				if (toolSettingsNode != null && toolSettingsNode.MoveToFirstAttribute())
				{
					do
					{
						// The attribute name becomes the key. For example,
						// ffmpeg="D:\Tools\ffmpeg.exe" makes FFMpegPath return that path instead
						// of the one under ApplicationDirectory.
						toolSettings[toolSettingsNode.Name] = toolSettingsNode.Value;
					}
					while (toolSettingsNode.MoveToNextAttribute());
				}
				//
				// Property window settings.
				//
				propertyWindowSettings.DeSerialize(settingsRootNode,
					PROPERTY_WINDOW_NODE_NAME);
				//
				// Colors window settings.
				//
				colorWindowSettings.DeSerialize(settingsRootNode,
					COLOR_WINDOW_NODE_NAME);
				//
				// Font window settings.
				//
				fontWindowSettings.DeSerialize(settingsRootNode,
					FONT_WINDOW_NODE_NAME);
				//
				// Add Component window settings.
				//
				addComponentWindowSettings.DeSerialize(settingsRootNode,
					ADD_COMPONENT_WINDOW_NODE_NAME);
				//
				// GaugeName window settings.
				//
				gaugeNameWindowSettings.DeSerialize(settingsRootNode,
					GAUGE_NAME_WINDOW_NODE_NAME);
				//
				// InputName window settings.
				//
				inputNameWindowSettings.DeSerialize(settingsRootNode,
					INPUT_NAME_WINDOW_NODE_NAME);
				//
				// Progress window settings.
				//
				progressWindowSettings.DeSerialize(settingsRootNode,
					PROGRESS_WINDOW_NODE_NAME);
				//
				// GaugeInput window settings.
				//
				gaugeInputWindowSettings.DeSerialize(settingsRootNode,
					GAUGE_INPUT_WINDOW_NODE_NAME);
				//
				// TitleWindow settings.
				//
				titleWindowSettings.DeSerialize(settingsRootNode,
					TITLE_WINDOW_NODE_NAME);
				//
				// Data Logger settings.
				//
				dataLoggerWindowSettings.DeSerialize(settingsRootNode,
					DATA_LOGGER_WINDOW_NODE_NAME);
				//
				// Video Profile window settings.
				//
				videoProfileWindowSettings.DeSerialize(settingsRootNode,
					VIDEO_PROFILE_WINDOW_NODE_NAME);
				//
				// Video split window settings.
				//
				splitWindowSettings.DeSerialize(settingsRootNode,
					SPLIT_WINDOW_NODE_NAME);
				//
				// Video create window settings.
				//
				createVideoWindowSettings.DeSerialize(settingsRootNode,
					CREATE_VIDEO_WINDOW_NODE_NAME);
				//
				// Video merge window settings.
				//
				mergeVideosWindowSettings.DeSerialize(settingsRootNode,
					MERGE_VIDEOS_WINDOW_NODE_NAME);
				//
				// Analog radial settings.
				//
				analogStepSettingsWindowSettings.DeSerialize(settingsRootNode,
					ANALOG_STEP_SETTINGS_WINDOW_NODE_NAME);
				//
				// Calculator chooser window settings.
				//
				calculatorChooserWindowSettings.DeSerialize(settingsRootNode,
					CALCULATOR_CHOOSER_WINDOW_NODE_NAME);
				//
				// Data Category or Type window settings.
				//
				dataCategoryOrTypeNameWindowSettings.DeSerialize(settingsRootNode,
					DATA_CATEGORY_OR_TYPE_NAME_WINDOW_NODE_NAME);
				//
				// Data column mapping window settings.
				//
				dataColumnMappingWindowSettings.DeSerialize(settingsRootNode,
					DATA_COLUMN_MAPPING_WINDOW_NODE_NAME);
				//
				// Data profile name window settings.
				//
				dataProfileNameWindowSettings.DeSerialize(settingsRootNode,
					DATA_PROFILE_NAME_WINDOW_NODE_NAME);
				//
				// Data Types window settings.
				//
				dataTypesWindowSettings.DeSerialize(settingsRootNode,
					DATA_TYPES_WINDOW_NODE_NAME);
				//
				// Data viewer window settings.
				//
				dataViewerWindowSettings.DeSerialize(settingsRootNode,
					DATA_VIEWER_WINDOW_NODE_NAME);
				//
				// File line matcher window settings.
				//
				fileLineMatcherWindowSettings.DeSerialize(settingsRootNode,
					FILE_LINE_MATCHER_WINDOW_NODE_NAME);
				//
				// Data settings window settings.
				//
				dataSettingsWindowSettings.DeSerialize(settingsRootNode,
					DATA_SETTINGS_WINDOW_NODE_NAME);
			}

			catch (Exception ex)
			{
				// Because SetDefaults leaves prompt flags, the debug flag and toolSettings as they
				// stand, values read before the failure in those fields survive.
				Trace.WriteLine("Error restoring application settings: " + ex);
				MessageBox.Show("Error restoring application settings.\n"
					+ "Using application defaults.");
				SetDefaults();
			}
		}

		/// <summary>
		/// Builds a new XmlDocument holding every setting and writes it over Settings.xml under
		/// DataDirectory. Nothing from the old file is merged in, so anything this method does not
		/// write is gone after a save.
		/// </summary>
		public void Save()
		{
			try
			{
				// The document starts empty, and Settings becomes its only root element, matching
				// what Load requires.
				var settingsDoc = new XmlDocument();
				var settingsRootNode = XMLTools.AddSubNode(settingsDoc, settingsDoc, SETTINGS_NODE_NAME);
				XMLTools.AddAttribute(settingsDoc, settingsRootNode,
					VERSION_ATTRIBUTE_NAME, version);
				var projectsDirNode =
					XMLTools.AddSubNode(settingsDoc, settingsRootNode, PROJECTS_DIR_NODE_NAME);
				// ProjectsDir and VideoExportDir are stored as element text, which Load reads back
				// through the node's Value.
				XMLTools.AddNodeText(settingsDoc, projectsDirNode, projectsDir);
				//
				// Video export directory.
				//
				var videoExportDirNode =
					XMLTools.AddSubNode(settingsDoc, settingsRootNode, VIDEO_EXPORT_DIR_NODE_NAME);
				XMLTools.AddNodeText(settingsDoc, videoExportDirNode, videoExportDir);
				//
				// Debug settings.
				//
				var debugSettingsNode =
					XMLTools.AddSubNode(settingsDoc, settingsRootNode, DEBUG_SETTINGS_NODE_NAME);
				// The flag is always written, so a saved file always contains DebugSettings even
				// when the flag is false.
				XMLTools.AddAttribute(settingsDoc, debugSettingsNode,
					DEBUG_SETTINGS_WRITE_GRAPH_FILES_ATTRIBUTE_NAME, debugWriteGraphFiles);
				//
				// DalteNo GPS Data offset.
				//
				XMLTools.AddAttribute(settingsDoc, settingsRootNode,
					DALTENO_GPS_DATA_OFFSET_ATTRIBUTE_NAME, dalteNoGPSDataOffset);
				//
				// Prompt settings.
				//
				var promptSettingsNode =
					XMLTools.AddSubNode(settingsDoc, settingsRootNode, PROMPT_SETTINGS_NODE_NAME);
				if (promptSettingsNode != null)
				{
					XMLTools.AddAttribute(settingsDoc, promptSettingsNode,
						TOLD_USER_HOW_TO_REENABLE_PROMPTS_ATTRIBUTE_NAME,
						toldUserHowToReEnablePrompts);
					var copyVideoFilesToProjectPromptNode =
						XMLTools.AddSubNode(settingsDoc, promptSettingsNode,
						COPY_VIDEO_FILES_TO_PROJECT_PROMPT_NODE_NAME);
					XMLTools.AddAttribute(settingsDoc, copyVideoFilesToProjectPromptNode,
						DISABLE_PROMPT_ATTRIBUTE_NAME, disableCopyVideoFilesToProjectPrompt);
					XMLTools.AddAttribute(settingsDoc, copyVideoFilesToProjectPromptNode,
						PROMPT_ANSWER_ATTRIBUTE_NAME, copyVideoFilesToProject);
					var copyDataFilesToProjectPromptNode =
						XMLTools.AddSubNode(settingsDoc, promptSettingsNode,
						COPY_DATA_FILES_TO_PROJECT_PROMPT_NODE_NAME);
					XMLTools.AddAttribute(settingsDoc, copyDataFilesToProjectPromptNode,
						DISABLE_PROMPT_ATTRIBUTE_NAME, disableCopyDataFilesToProjectPrompt);
					XMLTools.AddAttribute(settingsDoc, copyDataFilesToProjectPromptNode,
						PROMPT_ANSWER_ATTRIBUTE_NAME, copyDataFilesToProject);
					var extractDalteNoDataPromptNode =
						XMLTools.AddSubNode(settingsDoc, promptSettingsNode,
						EXTRACT_DALTENO_DATA_PROMPT_NODE_NAME);
					XMLTools.AddAttribute(settingsDoc, extractDalteNoDataPromptNode,
						DISABLE_PROMPT_ATTRIBUTE_NAME, disableExtractDalteNoDataPrompt);
					XMLTools.AddAttribute(settingsDoc, extractDalteNoDataPromptNode,
						PROMPT_ANSWER_ATTRIBUTE_NAME, extractDalteNoData);
					// All four prompt nodes are always written, including the Contour one, so a
					// file saved here passes the required-value reads in Load.
					var extractContourGPSDataPromptNode =
						XMLTools.AddSubNode(settingsDoc, promptSettingsNode,
						EXTRACT_CONTOUR_GPS_DATA_PROMPT_NODE_NAME);
					XMLTools.AddAttribute(settingsDoc, extractContourGPSDataPromptNode,
						DISABLE_PROMPT_ATTRIBUTE_NAME, disableExtractContourGPSDataPrompt);
					XMLTools.AddAttribute(settingsDoc, extractContourGPSDataPromptNode,
						PROMPT_ANSWER_ATTRIBUTE_NAME, extractContourGPSData);
				}
				//
				// Window settings.
				//
				mainWindowSettings.Serialize(settingsDoc, settingsRootNode);
				// Each of the four larger window objects writes its own nodes under the root,
				// which its DeSerialize call later finds again.
				gaugeDesignerSettings.Serialize(settingsDoc, settingsRootNode);
				projectWindowSettings.Serialize(settingsDoc, settingsRootNode);
				dataProfileWindowSettings.Serialize(settingsDoc, settingsRootNode);
				// The ToolSettings node is written only when the file supplied entries, and no
				// code here adds any. Its entries therefore pass through Load and Save unchanged.
				if (toolSettings.Count > 0)
				{
					var toolSettingsNode =
						XMLTools.AddSubNode(settingsDoc, settingsRootNode, TOOL_SETTINGS_NODE_NAME);
					foreach (var toolSetting in toolSettings)
						XMLTools.AddAttribute(settingsDoc, toolSettingsNode, toolSetting.Key, toolSetting.Value);
				}
				// Each dialog's values go into a child node named by its constant, the same name
				// its DeSerialize call in Load looks up.
				propertyWindowSettings.Serialize(settingsDoc,
					settingsRootNode, PROPERTY_WINDOW_NODE_NAME);
				colorWindowSettings.Serialize(settingsDoc,
					settingsRootNode, COLOR_WINDOW_NODE_NAME);
				fontWindowSettings.Serialize(settingsDoc,
					settingsRootNode, FONT_WINDOW_NODE_NAME);
				addComponentWindowSettings.Serialize(settingsDoc,
					settingsRootNode, ADD_COMPONENT_WINDOW_NODE_NAME);
				gaugeNameWindowSettings.Serialize(settingsDoc,
					settingsRootNode, GAUGE_NAME_WINDOW_NODE_NAME);
				inputNameWindowSettings.Serialize(settingsDoc,
					settingsRootNode, INPUT_NAME_WINDOW_NODE_NAME);
				progressWindowSettings.Serialize(settingsDoc,
					settingsRootNode, PROGRESS_WINDOW_NODE_NAME);
				gaugeInputWindowSettings.Serialize(settingsDoc,
					settingsRootNode, GAUGE_INPUT_WINDOW_NODE_NAME);
				titleWindowSettings.Serialize(settingsDoc,
					settingsRootNode, TITLE_WINDOW_NODE_NAME);
				dataLoggerWindowSettings.Serialize(settingsDoc,
					settingsRootNode, DATA_LOGGER_WINDOW_NODE_NAME);
				videoProfileWindowSettings.Serialize(settingsDoc,
					settingsRootNode, VIDEO_PROFILE_WINDOW_NODE_NAME);
				splitWindowSettings.Serialize(settingsDoc,
					settingsRootNode, SPLIT_WINDOW_NODE_NAME);
				createVideoWindowSettings.Serialize(settingsDoc,
					settingsRootNode, CREATE_VIDEO_WINDOW_NODE_NAME);
				mergeVideosWindowSettings.Serialize(settingsDoc,
					settingsRootNode, MERGE_VIDEOS_WINDOW_NODE_NAME);
				analogStepSettingsWindowSettings.Serialize(settingsDoc,
					settingsRootNode, ANALOG_STEP_SETTINGS_WINDOW_NODE_NAME);
				calculatorChooserWindowSettings.Serialize(settingsDoc,
					settingsRootNode, CALCULATOR_CHOOSER_WINDOW_NODE_NAME);
				dataCategoryOrTypeNameWindowSettings.Serialize(settingsDoc,
					settingsRootNode, DATA_CATEGORY_OR_TYPE_NAME_WINDOW_NODE_NAME);
				dataColumnMappingWindowSettings.Serialize(settingsDoc,
					settingsRootNode, DATA_COLUMN_MAPPING_WINDOW_NODE_NAME);
				dataProfileNameWindowSettings.Serialize(settingsDoc,
					settingsRootNode, DATA_PROFILE_NAME_WINDOW_NODE_NAME);
				dataTypesWindowSettings.Serialize(settingsDoc,
					settingsRootNode, DATA_TYPES_WINDOW_NODE_NAME);
				dataViewerWindowSettings.Serialize(settingsDoc,
					settingsRootNode, DATA_VIEWER_WINDOW_NODE_NAME);
				fileLineMatcherWindowSettings.Serialize(settingsDoc,
					settingsRootNode, FILE_LINE_MATCHER_WINDOW_NODE_NAME);
				dataSettingsWindowSettings.Serialize(settingsDoc,
					settingsRootNode, DATA_SETTINGS_WINDOW_NODE_NAME);

				// The path is combined in the same way as in Load, so a save followed by a load
				// reads the same file.
				XMLTools.SaveDocSafely(settingsDoc, Path.Combine(DataDirectory,
					APP_SETTINGS_FILENAME));
			}

			catch (Exception ex)
			{
				// The error is reported and traced but not rethrown, so callers of Save cannot
				// tell that it failed.
				MessageBox.Show("Error saving application settings.");
				Trace.WriteLine("Error: writing file " + Path.Combine(DataDirectory,
					APP_SETTINGS_FILENAME) + " " + ex.Message);
				Trace.WriteLine(ex.StackTrace);
			}
		}

		/// <summary>
		/// Replaces the value with defaultIfOutOfRange when it is NaN, infinite, below minAllowed
		/// or above maxAllowed; both bounds are inclusive. For example, value 0.5 with bounds 0 and
		/// 1 stays 0.5, while NaN or 1.2 become the default.
		/// </summary>
		public static void SanityCheck(ref double value,
			double minAllowed, double maxAllowed, double defaultIfOutOfRange)
		{
			if (Double.IsNaN(value) || Double.IsInfinity(value) ||
				value < minAllowed || value > maxAllowed)
			{
				value = defaultIfOutOfRange;
			}
		}

		/// <summary>
		/// This is the integer form of the check above. It needs no NaN or infinity test because an
		/// int cannot hold those values.
		/// </summary>
		public static void SanityCheck(ref int value,
			int minAllowed, int maxAllowed, int defaultIfOutOfRange)
		{
			if (value < minAllowed || value > maxAllowed)
			{
				value = defaultIfOutOfRange;
			}
		}

		/// <summary>
		/// Returns the first dimension's share of the sum of both dimensions. For example, 300 and
		/// 100 give 300 / 400 = 0.75, and 0 and 250 give 0. If either dimension is NaN or infinite,
		/// or both are zero, oldValue is returned unchanged.
		/// </summary>
		public static double GetSplitterPosition(double oldValue,
			double firstDimension, double secondDimension)
		{
			// The both-zero case is caught here, before the division, because 0 / (0 + 0) would
			// otherwise produce NaN.
			if (Double.IsNaN(firstDimension) || Double.IsInfinity(firstDimension)
				|| Double.IsNaN(secondDimension) || Double.IsInfinity(secondDimension)
				|| (firstDimension == 0 && secondDimension == 0))
			{
				////
				//// Sizing isn't initialized yet.  Just return the previous
				////	value for now.
				////
				return oldValue;
			}

			////
			//// You should never hit the zero case, because you can't have both
			////	widths be zero.  So whichever unit isn't zero, so assign 100% to
			////	that unit.
			////
			return firstDimension != 0 ? firstDimension / (firstDimension + secondDimension) : 0;
		}

		/// <summary>
		/// Restores the directories, the GPS offset, and every window object's defaults. Prompt
		/// fields, the debug flag and toolSettings are left untouched.
		/// </summary>
		private void SetDefaults()
		{
			////
			//// The data logging project directory.
			////
			projectsDir = Path.Combine(
					Environment.GetFolderPath(
						Environment.SpecialFolder.Personal), PROJECT_BASE_DIR_NAME);

			////
			//// Video export directory.
			////
			videoExportDir =
				Environment.GetFolderPath(Environment.SpecialFolder.MyVideos);

			// The offset is reset along with the directories, so a failed Load never leaves a
			// partly read value in it.
			dalteNoGPSDataOffset = DEFAULT_DALTENO_GPS_DATA_OFFSET;

			////
			//// Top-level window settings.
			////
			mainWindowSettings.SetDefaults();
			gaugeDesignerSettings.SetDefaults();
			projectWindowSettings.SetDefaults();
			dataProfileWindowSettings.SetDefaults();
			////
			//// Dialog window settings.
			////
			propertyWindowSettings.SetDefaults();
			// Each dialog's WindowSettings restores its own defaults in place, keeping the same
			// object that callers may already hold.
			colorWindowSettings.SetDefaults();
			fontWindowSettings.SetDefaults();
			addComponentWindowSettings.SetDefaults();
			gaugeNameWindowSettings.SetDefaults();
			inputNameWindowSettings.SetDefaults();
			progressWindowSettings.SetDefaults();
			gaugeInputWindowSettings.SetDefaults();
			titleWindowSettings.SetDefaults();
			dataLoggerWindowSettings.SetDefaults();
			videoProfileWindowSettings.SetDefaults();
			splitWindowSettings.SetDefaults();
			createVideoWindowSettings.SetDefaults();
			mergeVideosWindowSettings.SetDefaults();
			analogStepSettingsWindowSettings.SetDefaults();
			calculatorChooserWindowSettings.SetDefaults();
			dataCategoryOrTypeNameWindowSettings.SetDefaults();
			dataColumnMappingWindowSettings.SetDefaults();
			dataProfileNameWindowSettings.SetDefaults();
			dataTypesWindowSettings.SetDefaults();
			dataViewerWindowSettings.SetDefaults();
			fileLineMatcherWindowSettings.SetDefaults();
			dataSettingsWindowSettings.SetDefaults();
		}

		/// <summary>
		/// The licence server addresses given in the settings file, or null for the built-in ones.
		/// </summary>
		public string ActivationURL
		{
			// The key is looked up exactly as written, because the dictionary uses the default
			// case-sensitive string comparison, as XML attribute names do.
			get { return ToolSetting("activationURL", null); }
		}

		/// <summary>
		/// Like ActivationURL, this returns null unless the ToolSettings node has a deactivationURL
		/// attribute.
		/// </summary>
		public string DeactivationURL
		{
			get { return ToolSetting("deactivationURL", null); }
		}

		/// <summary>
		/// Returns the entry from the settings file when one exists, otherwise defaultValue. An
		/// attribute that is present but empty still wins over the default.
		/// </summary>
		private string ToolSetting(string name, string defaultValue)
		{
			string value;
			return toolSettings.TryGetValue(name, out value) ? value : defaultValue;
		}

		/// <summary>
		/// The value comes from a constant and cannot be changed through the settings file.
		/// </summary>
		public string ProductWebURL
		{
			get { return PRODUCT_WEB_PAGE; }
		}

		public string ApplicationDirectory
		{
			get { return applicationDirectory; }
			// Setting this recomputes all five default tool paths at once. A null value makes
			// Path.Combine throw and leaves those paths as they were.
			set
			{
				applicationDirectory = value;
				xdataPath = Path.Combine(applicationDirectory, XDATA_RELATIVE_PATH);
				ffMpegPath = Path.Combine(applicationDirectory, FFMPEG_RELATIVE_PATH);
				dataToolPath = Path.Combine(applicationDirectory, DATA_TOOL_RELATIVE_PATH);
				ffProbePath = Path.Combine(applicationDirectory, FFPROBE_RELATIVE_PATH);
				fit2LanvaVanCSVPath = Path.Combine(applicationDirectory, FIT2LANVAVANCSV_RELATIVE_PATH);
			}
		}

		public string XDataPath
		{
			// An xdata entry in ToolSettings takes precedence; otherwise this is the path derived
			// from ApplicationDirectory, which is null if that was never set.
			get { return ToolSetting("xdata", xdataPath); }
		}

		public string FFMpegPath
		{
			// The ffmpeg entry in ToolSettings, if present, replaces the default path under
			// ApplicationDirectory.
			get { return ToolSetting("ffmpeg", ffMpegPath); }
		}

		public string DataToolPath
		{
			// The dataTool entry in ToolSettings, if present, replaces the default path in the
			// DataTool subfolder.
			get { return ToolSetting("dataTool", dataToolPath); }
		}

		public string FFProbePath
		{
			// The ffprobe entry in ToolSettings, if present, replaces the default path under
			// ApplicationDirectory.
			get { return ToolSetting("ffprobe", ffProbePath); }
		}

		public string FIT2LanvaVanCSVPath
		{
			// The fit2LanvaVanCSV entry in ToolSettings, if present, replaces the default path
			// under ApplicationDirectory.
			get { return ToolSetting("fit2LanvaVanCSV", fit2LanvaVanCSVPath); }
		}

		public string DataDirectory
		{
			get { return dataDirectory; }
			// Setting this overwrites templatesDir. A TemplatesDir set earlier is therefore lost,
			// so set DataDirectory first.
			set
			{
				dataDirectory = value;
				templatesDir = Path.Combine(
					dataDirectory, TEMPLATE_BASE_DIR_NAME);
			}
		}

		public string DataTypesFilename
		{
			get
			{
				// This is rebuilt on every read, so it follows later changes to DataDirectory. It
				// throws if DataDirectory is null.
				return Path.Combine(
					dataDirectory, DATA_TYPES_FILENAME);
			}
		}

		public string CustomDataTypesFilename
		{
			get
			{
				// This works like DataTypesFilename but names the custom data types file.
				return Path.Combine(
					dataDirectory, CUSTOM_DATA_TYPES_FILENAME);
			}
		}

		public string TempDir
		{
			// The value is fixed when the instance is built; it does not depend on DataDirectory
			// or on the settings file.
			get { return tempDir; }
		}

		public string ProjectsDir
		{
			// Assigning a value only changes memory; it reaches disk on the next Save.
			get { return projectsDir; }
			set { projectsDir = value; }
		}

		public string VideoExportDir
		{
			// This is the same as ProjectsDir: a change is persisted only by a later Save.
			get { return videoExportDir; }
			set { videoExportDir = value; }
		}

		////
		//// Debug settings.
		////
		public bool DebugWriteGraphFiles
		{
			// Save stores this in the DebugSettings node; Load reads it back, with false as the
			// default.
			get { return debugWriteGraphFiles; }
			set { debugWriteGraphFiles = value; }
		}

		////
		//// DalteNo GPS Data offset.
		////
		public double DalteNoGPSDataOffset
		{
			// The value comes from the root attribute or the default; callers cannot change it.
			get { return dalteNoGPSDataOffset; }
		}

		////
		//// Templates directory.
		////
		public string TemplatesDir
		{
			// The setter only affects memory; templatesDir is never written to the file, and the
			// next DataDirectory assignment replaces it.
			get { return templatesDir; }
			set { templatesDir = value; }
		}

		////
		//// Prompt settings.
		////
		public bool ToldUserHowToReEnablePrompts
		{
			// This flag is saved as an attribute of PromptSettings, and Load requires it to be
			// there.
			get { return toldUserHowToReEnablePrompts; }
			set { toldUserHowToReEnablePrompts = value; }
		}

		public bool DisableCopyVideoFilesToProjectPrompt
		{
			// If this is true, the saved CopyVideoFilesToProject answer applies in place of
			// asking; both values are stored on the same prompt node.
			get { return disableCopyVideoFilesToProjectPrompt; }
			set { disableCopyVideoFilesToProjectPrompt = value; }
		}

		public bool CopyVideoFilesToProject
		{
			get { return copyVideoFilesToProject; }
			set { copyVideoFilesToProject = value; }
		}

		public bool DisableCopyDataFilesToProjectPrompt
		{
			// This pairs with CopyDataFilesToProject on the CopyDataFilesToProjectPrompt node.
			get { return disableCopyDataFilesToProjectPrompt; }
			set { disableCopyDataFilesToProjectPrompt = value; }
		}

		public bool CopyDataFilesToProject
		{
			get { return copyDataFilesToProject; }
			set { copyDataFilesToProject = value; }
		}

		public bool DisableExtractDalteNoDataPrompt
		{
			// This pairs with ExtractDalteNoData on the ExtractDalteNoDataPrompt node.
			get { return disableExtractDalteNoDataPrompt; }
			set { disableExtractDalteNoDataPrompt = value; }
		}

		public bool ExtractDalteNoData
		{
			get { return extractDalteNoData; }
			set { extractDalteNoData = value; }
		}

		public bool DisableExtractContourGPSDataPrompt
		{
			// This pairs with ExtractContourGPSData. Their node is the one prompt node that Load
			// treats as optional.
			get { return disableExtractContourGPSDataPrompt; }
			set { disableExtractContourGPSDataPrompt = value; }
		}

		public bool ExtractContourGPSData
		{
			get { return extractContourGPSData; }
			set { extractContourGPSData = value; }
		}

		////
		//// MainWindow settings.
		////
		public MainWindowSettings MainWindowSettings
		{
			// This returns the live object; changes made to it are what the next Save writes.
			get { return mainWindowSettings; }
		}

		////
		//// GaugeProfilerDesigner settings.
		////
		public GaugeDesignerSettings GaugeDesignerSettings
		{
			get { return gaugeDesignerSettings; }
		}

		////
		//// GaugeProfilerWindow settings.
		////
		public ProjectWindowSettings ProjectWindowSettings
		{
			get { return projectWindowSettings; }
		}

		////
		//// DataProfileWindow settings.
		////
		public DataProfileWindowSettings DataProfileWindowSettings
		{
			get { return dataProfileWindowSettings; }
		}

		////
		//// Component properties window settings.
		////
		public WindowSettings PropertyWindowSettings
		{
			// Like every window getter below, this returns the single instance built in the
			// constructor, which Load and SetDefaults update in place.
			get { return propertyWindowSettings; }
		}

		////
		//// ColorChooser window settings.
		////
		public WindowSettings ColorWindowSettings
		{
			get { return colorWindowSettings; }
		}

		////
		//// FontChooser window settings.
		////
		public WindowSettings FontWindowSettings
		{
			get { return fontWindowSettings; }
		}

		////
		//// Add Component window settings.
		////
		public WindowSettings AddComponentWindowSettings
		{
			get { return addComponentWindowSettings; }
		}

		////
		//// Gauge Name window settings.
		////
		public WindowSettings GaugeNameWindowSettings
		{
			get { return gaugeNameWindowSettings; }
		}

		////
		//// Input Name window settings.
		////
		public WindowSettings InputNameWindowSettings
		{
			get { return inputNameWindowSettings; }
		}

		////
		//// Progress window settings.
		////
		public WindowSettings ProgressWindowSettings
		{
			get { return progressWindowSettings; }
		}

		////
		//// Gauge input window settings.
		////
		public WindowSettings GaugeInputWindowSettings
		{
			get { return gaugeInputWindowSettings; }
		}

		////
		//// Title window settings.
		////
		public WindowSettings TitleWindowSettings
		{
			get { return titleWindowSettings; }
		}

		////
		//// DataLogger window settings.
		////
		public WindowSettings DataLoggerWindowSettings
		{
			get { return dataLoggerWindowSettings; }
		}

		////
		//// VideoProfiler window settings.
		////
		public WindowSettings VideoProfileWindowSettings
		{
			get { return videoProfileWindowSettings; }
		}

		////
		//// Video Split window settings.
		////
		public WindowSettings SplitWindowSettings
		{
			get { return splitWindowSettings; }
		}

		////
		//// Video Create window settings.
		////
		public WindowSettings CreateVideoWindowSettings
		{
			get { return createVideoWindowSettings; }
		}

		////
		//// Video Merge window settings.
		////
		public WindowSettings MergeVideosWindowSettings
		{
			get { return mergeVideosWindowSettings; }
		}

		////
		//// Analog Step Settings window settings.
		////
		public WindowSettings AnalogStepSettingsWindowSettings
		{
			get { return analogStepSettingsWindowSettings; }
		}

		////
		//// Calculator chooser window settings.
		////
		public WindowSettings CalculatorChooserWindowSettings
		{
			get { return calculatorChooserWindowSettings; }
		}

		////
		//// Data Category or Type window settings.
		////
		public WindowSettings DataCategoryOrTypeNameWindowSettings
		{
			get { return dataCategoryOrTypeNameWindowSettings; }
		}

		////
		//// Data column mapping window settings.
		////
		public WindowSettings DataColumnMappingWindowSettings
		{
			get { return dataColumnMappingWindowSettings; }
		}

		////
		//// Data Profile name window settings.
		////
		public WindowSettings DataProfileNameWindowSettings
		{
			get { return dataProfileNameWindowSettings; }
		}

		////
		//// Data Types window settings.
		////
		public WindowSettings DataTypesWindowSettings
		{
			get { return dataTypesWindowSettings; }
		}

		////
		//// Data Viewer window settings.
		////
		public WindowSettings DataViewerWindowSettings
		{
			// This is the window whose default settings start maximized.
			get { return dataViewerWindowSettings; }
		}

		////
		//// File Line Matcher window settings.
		////
		public WindowSettings FileLineMatcherWindowSettings
		{
			get { return fileLineMatcherWindowSettings; }
		}

		////
		//// Data settings window settings.
		////
		public WindowSettings DataSettingsWindowSettings
		{
			// This is the last dialog entry, and it matches the DataSettingsWindow node that Load
			// and Save handle last.
			get { return dataSettingsWindowSettings; }
		}

		public XPathNodeIterator DeMuxerIterator
		{
			get { return filtersRootNode.Select("DeMuxerFilters/DeMuxerFilter"); }
		}

		public XPathNodeIterator VideoDecoderIterator
		{
			get { return filtersRootNode.Select("VideoDecoderFilters/VideoDecoderFilter"); }
		}

		public XPathNodeIterator AudioDecoderIterator
		{
			get { return filtersRootNode.Select("AudioDecoderFilters/AudioDecoderFilter"); }
		}
	}
}
