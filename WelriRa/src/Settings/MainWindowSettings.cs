/*
 * Keeps the main window's persisted state: quick project creator options, seven splitter
 * positions, video volume, tracking and map-centering flags, a gauge thumbnail size index, and a
 * nested WindowSettings for the window rectangle. DeSerialize reads all of it from one required
 * MainWindow element, and Serialize writes it back to a new one. In both, the window attributes go
 * on that same element after the others. Both call SanityCheckAll, so values pass through
 * ApplicationSettings.SanityCheck on the way in and on the way out. The double setters give the
 * check the previous value as its last argument, where SanityCheckAll gives the default.
 */
namespace WelriRa.Settings
{
    using System.Xml;
    using System.Xml.XPath;

    internal class MainWindowSettings
    {
        /// <summary>
        /// Element name used by both DeSerialize and Serialize.
        /// </summary>
        private const string MAIN_WINDOW_NODE_NAME                               = "MainWindow";

        /// <summary>
        /// Attribute names on the MainWindow element. The nested WindowSettings writes windowLeft,
        /// windowTop, windowWidth, windowHeight and windowMaximized onto the same element, so none
        /// of these names may reuse those.
        /// </summary>
        private const string QUICK_PROJECT_CREATOR_DONT_SHOW_AT_STARTUP_ATTRIBUTE_NAME         = "quickProjectCreatorDontShowAtStartup";
        private const string QUICK_PROJECT_CREATOR_COPY_FILE_TO_PROJECT_DIR_ATTRIBUTE_NAME     = "quickProjectCreatorCopyFileToProjectDir";
        private const string MAIN_SPLITTER_POSITION_ATTRIBUTE_NAME                              = "mainSplitterPosition";
        private const string PROJECT_GAUGE_SPLITTER_POSITION_ATTRIBUTE_NAME                     = "projectGaugeSplitterPosition";
        private const string SYNC_SPLITTER_POSITION_ATTRIBUTE_NAME                              = "syncSplitterPosition";
        private const string TIME_ANALYSIS_HORIZONTAL_SPLITTER_POSITION_ATTRIBUTE_NAME          = "timeAnalysisHorizontalSplitterPosition";
        private const string TIME_ANALYSIS_VERTICAL_SPLITTER_POSITION_ATTRIBUTE_NAME            = "timeAnalysisVerticalSplitterPosition";
        private const string POSITION_ANALYSIS_HORIZONTAL_SPLITTER_POSITION_ATTRIBUTE_NAME      = "positionAnalysisHorizontalSplitterPosition";
        private const string POSITION_ANALYSIS_VERTICAL_SPLITTER_POSITION_ATTRIBUTE_NAME        = "positionAnalysisVerticalSplitterPosition";
        private const string VIDEO_VOLUME_ATTRIBUTE_NAME                                        = "videoVolume";
        private const string TRACK_POSITION_ATTRIBUTE_NAME                                      = "trackPosition";
        private const string CENTER_SYNC_MAP_ON_POSITION_ATTRIBUTE_NAME                         = "centerSyncMapOnPosition";
        private const string GAUGE_THUMB_SIZE_INDEX_ATTRIBUTE_NAME                              = "gaugeThumbSizeIndex";

        private const bool   DEFAULT_QUICK_PROJECT_CREATOR_DONT_SHOW_AT_STARTUP         = true;
        private const bool   DEFAULT_QUICK_PROJECT_CREATOR_COPY_FILE_TO_PROJECT_DIR     = true;
        /// <summary>
        /// Splitter defaults are fractions such as 0.5 and 0.66. They are checked against
        /// ApplicationSettings.MIN_SPLITTER_POSITION and MAX_SPLITTER_POSITION, not against
        /// constants here.
        /// </summary>
        private const double DEFAULT_MAIN_SPLITTER_POSITION                             = 0.5;
        private const double DEFAULT_PROJECT_GAUGE_SPLITTER_POSITION                    = 0.66;
        private const double DEFAULT_SYNC_SPLITTER_POSITION                             = 0.8;
        private const double DEFAULT_TIME_ANALYSIS_HORIZONTAL_SPLITTER_POSITION         = 0.3;
        private const double DEFAULT_TIME_ANALYSIS_VERTICAL_SPLITTER_POSITION           = 0.3;
        private const double DEFAULT_POSITION_ANALYSIS_HORIZONTAL_SPLITTER_POSITION     = 0.3;
        private const double DEFAULT_POSITION_ANALYSIS_VERTICAL_SPLITTER_POSITION       = 0.3;
        /// <summary>
        /// Default volume sits in the middle of the 0 to 1 range given by MIN_VOLUME and
        /// MAX_VOLUME.
        /// </summary>
        private const double DEFAULT_VIDEO_VOLUME                                       = 0.5;
        private const bool   DEFAULT_TRACK_POSITION                                     = true;
        private const bool   DEFAULT_CENTER_SYNC_MAP_ON_POSITION                        = true;
        /// <summary>
        /// Default thumbnail size index. SanityCheckAll and the setter only keep the index
        /// non-negative; no upper bound is checked here.
        /// </summary>
        private const int    DEFAULT_GAUGE_THUMB_SIZE_INDEX                             = 2;

        /// <summary>
        /// Default main window rectangle for the nested WindowSettings: origin 0,0, 800 by 600, not
        /// maximized.
        /// </summary>
        private const double DEFAULT_WINDOW_LEFT      = 0.0;
        private const double DEFAULT_WINDOW_TOP       = 0.0;
        private const double DEFAULT_WINDOW_WIDTH     = 800.0;
        private const double DEFAULT_WINDOW_HEIGHT    = 600.0;
        private const bool   DEFAULT_WINDOW_MAXIMIZED = false;

        /// <summary>
        /// These three flags and trackPosition start at their defaults through field initializers.
        /// The splitter positions, volume and thumb index below start at 0 until SetDefaults or
        /// DeSerialize assigns them.
        /// </summary>
        private bool quickProjectCreatorDontShowAtStartup           = DEFAULT_QUICK_PROJECT_CREATOR_DONT_SHOW_AT_STARTUP;
        private bool quickProjectCreatorCopyFileToProjectDir       = DEFAULT_QUICK_PROJECT_CREATOR_COPY_FILE_TO_PROJECT_DIR;
        private bool centerSyncMapOnPosition                        = DEFAULT_CENTER_SYNC_MAP_ON_POSITION;

        private double mainSplitterPosition;
        private double projectGaugeSplitterPosition;
        private double syncSplitterPosition;
        private double timeAnalysisHorizontalSplitterPosition;
        private double timeAnalysisVerticalSplitterPosition;
        private double positionAnalysisHorizontalSplitterPosition;
        private double positionAnalysisVerticalSplitterPosition;
        private double videoVolume;


        private int    gaugeThumbSizeIndex;
        private bool   trackPosition = DEFAULT_TRACK_POSITION;

        /// <summary>
        /// Set once in the constructor. It reads and writes its attributes on the MainWindow
        /// element itself rather than on a child.
        /// </summary>
        private WindowSettings windowSettings;

        /// <summary>
        /// The volume range, used by the VideoVolume setter and SanityCheckAll.
        /// </summary>
        private const double MIN_VOLUME               = 0;
        private const double MAX_VOLUME               = 1;

        /// <summary>
        /// Only the window defaults are supplied here. Until SetDefaults or DeSerialize runs, the
        /// splitter positions, volume and thumb index reach SanityCheckAll as 0.
        /// </summary>
        public MainWindowSettings()
        {
            this.windowSettings = new WindowSettings( DEFAULT_WINDOW_LEFT, DEFAULT_WINDOW_TOP, DEFAULT_WINDOW_WIDTH, DEFAULT_WINDOW_HEIGHT, DEFAULT_WINDOW_MAXIMIZED );
        }

        /// <summary>
        /// Reads every attribute from the required MainWindow child of parentNode, handing XMLTools
        /// each default, then reads the window rectangle from the same element. It checks ranges
        /// last, so values from the XML pass through SanityCheckAll before any getter returns them.
        /// </summary>
        public void DeSerialize( XPathNavigator parentNode )
        {
            XPathNavigator mainWindowNode = XMLTools.GetRequiredSingleNode( parentNode, MAIN_WINDOW_NODE_NAME );

            // The two quick project creator flags both default to true when their attributes are
            // read.
            this.quickProjectCreatorDontShowAtStartup          = XMLTools.GetBoolAttribute  ( mainWindowNode,      QUICK_PROJECT_CREATOR_DONT_SHOW_AT_STARTUP_ATTRIBUTE_NAME,       DEFAULT_QUICK_PROJECT_CREATOR_DONT_SHOW_AT_STARTUP      ).Value;
            this.quickProjectCreatorCopyFileToProjectDir      = XMLTools.GetBoolAttribute  ( mainWindowNode,      QUICK_PROJECT_CREATOR_COPY_FILE_TO_PROJECT_DIR_ATTRIBUTE_NAME,   DEFAULT_QUICK_PROJECT_CREATOR_COPY_FILE_TO_PROJECT_DIR  ).Value;   
            this.mainSplitterPosition                         = XMLTools.GetDoubleAttribute( mainWindowNode,      MAIN_SPLITTER_POSITION_ATTRIBUTE_NAME,                           DEFAULT_MAIN_SPLITTER_POSITION                          ).Value;   
            this.projectGaugeSplitterPosition                 = XMLTools.GetDoubleAttribute( mainWindowNode,      PROJECT_GAUGE_SPLITTER_POSITION_ATTRIBUTE_NAME,                  DEFAULT_PROJECT_GAUGE_SPLITTER_POSITION                 ).Value;   
            this.syncSplitterPosition                         = XMLTools.GetDoubleAttribute( mainWindowNode,      SYNC_SPLITTER_POSITION_ATTRIBUTE_NAME,                           DEFAULT_SYNC_SPLITTER_POSITION                          ).Value;   
            this.timeAnalysisHorizontalSplitterPosition       = XMLTools.GetDoubleAttribute( mainWindowNode,      TIME_ANALYSIS_HORIZONTAL_SPLITTER_POSITION_ATTRIBUTE_NAME,       DEFAULT_TIME_ANALYSIS_HORIZONTAL_SPLITTER_POSITION      ).Value;   
            this.timeAnalysisVerticalSplitterPosition         = XMLTools.GetDoubleAttribute( mainWindowNode,      TIME_ANALYSIS_VERTICAL_SPLITTER_POSITION_ATTRIBUTE_NAME,         DEFAULT_TIME_ANALYSIS_VERTICAL_SPLITTER_POSITION        ).Value;   
            this.positionAnalysisHorizontalSplitterPosition   = XMLTools.GetDoubleAttribute( mainWindowNode,      POSITION_ANALYSIS_HORIZONTAL_SPLITTER_POSITION_ATTRIBUTE_NAME,   DEFAULT_POSITION_ANALYSIS_HORIZONTAL_SPLITTER_POSITION  ).Value;   
            this.positionAnalysisVerticalSplitterPosition     = XMLTools.GetDoubleAttribute( mainWindowNode,      POSITION_ANALYSIS_VERTICAL_SPLITTER_POSITION_ATTRIBUTE_NAME,     DEFAULT_POSITION_ANALYSIS_VERTICAL_SPLITTER_POSITION    ).Value;   
            this.videoVolume                                  = XMLTools.GetDoubleAttribute( mainWindowNode,      VIDEO_VOLUME_ATTRIBUTE_NAME,                                     DEFAULT_VIDEO_VOLUME                                    ).Value;   
            this.trackPosition                                = XMLTools.GetBoolAttribute  ( mainWindowNode,      TRACK_POSITION_ATTRIBUTE_NAME,                                   DEFAULT_TRACK_POSITION                                  ).Value;
            this.centerSyncMapOnPosition                      = XMLTools.GetBoolAttribute  ( mainWindowNode,      CENTER_SYNC_MAP_ON_POSITION_ATTRIBUTE_NAME,                      DEFAULT_CENTER_SYNC_MAP_ON_POSITION                     ).Value;
            // A negative index read here is replaced by SanityCheckAll below; for example,
            // gaugeThumbSizeIndex of -1 comes back as 2.
            this.gaugeThumbSizeIndex                          = XMLTools.GetInt32Attribute ( mainWindowNode,      GAUGE_THUMB_SIZE_INDEX_ATTRIBUTE_NAME,                           DEFAULT_GAUGE_THUMB_SIZE_INDEX                          ).Value;

            // Window attributes are read after the others here, and Serialize writes them after
            // the others, both on this same element.
            this.windowSettings.DeSerialize( mainWindowNode );

            SanityCheckAll();
        }

        public void Serialize( XmlDocument xmlDoc, XmlNode parentNode )
        {
            // Runs the checks first, so the values written are the ones SanityCheckAll leaves in
            // the fields.
            SanityCheckAll();

            XmlElement mainWindowNode = XMLTools.AddSubNode( xmlDoc, parentNode, MAIN_WINDOW_NODE_NAME );

            // Attributes are written in the same order DeSerialize reads them, though reading goes
            // by name only.
            XMLTools.AddAttribute( xmlDoc, mainWindowNode, QUICK_PROJECT_CREATOR_DONT_SHOW_AT_STARTUP_ATTRIBUTE_NAME,       this.quickProjectCreatorDontShowAtStartup       );     
            XMLTools.AddAttribute( xmlDoc, mainWindowNode, QUICK_PROJECT_CREATOR_COPY_FILE_TO_PROJECT_DIR_ATTRIBUTE_NAME,   this.quickProjectCreatorCopyFileToProjectDir   );     
            XMLTools.AddAttribute( xmlDoc, mainWindowNode, MAIN_SPLITTER_POSITION_ATTRIBUTE_NAME,                           this.mainSplitterPosition                       );     
            XMLTools.AddAttribute( xmlDoc, mainWindowNode, PROJECT_GAUGE_SPLITTER_POSITION_ATTRIBUTE_NAME,                  this.projectGaugeSplitterPosition               );     
            XMLTools.AddAttribute( xmlDoc, mainWindowNode, SYNC_SPLITTER_POSITION_ATTRIBUTE_NAME,                           this.syncSplitterPosition                       );     
            XMLTools.AddAttribute( xmlDoc, mainWindowNode, TIME_ANALYSIS_HORIZONTAL_SPLITTER_POSITION_ATTRIBUTE_NAME,       this.timeAnalysisHorizontalSplitterPosition     );     
            XMLTools.AddAttribute( xmlDoc, mainWindowNode, TIME_ANALYSIS_VERTICAL_SPLITTER_POSITION_ATTRIBUTE_NAME,         this.timeAnalysisVerticalSplitterPosition       );     
            XMLTools.AddAttribute( xmlDoc, mainWindowNode, POSITION_ANALYSIS_HORIZONTAL_SPLITTER_POSITION_ATTRIBUTE_NAME,   this.positionAnalysisHorizontalSplitterPosition );     
            XMLTools.AddAttribute( xmlDoc, mainWindowNode, POSITION_ANALYSIS_VERTICAL_SPLITTER_POSITION_ATTRIBUTE_NAME,     this.positionAnalysisVerticalSplitterPosition   );     
            XMLTools.AddAttribute( xmlDoc, mainWindowNode, VIDEO_VOLUME_ATTRIBUTE_NAME,                                     this.videoVolume                                );     
            XMLTools.AddAttribute( xmlDoc, mainWindowNode, TRACK_POSITION_ATTRIBUTE_NAME,                                   this.trackPosition                              );   
            XMLTools.AddAttribute( xmlDoc, mainWindowNode, CENTER_SYNC_MAP_ON_POSITION_ATTRIBUTE_NAME,                      this.centerSyncMapOnPosition                    );
            XMLTools.AddAttribute( xmlDoc, mainWindowNode, GAUGE_THUMB_SIZE_INDEX_ATTRIBUTE_NAME,                           this.gaugeThumbSizeIndex                        );

            // Window attributes land on mainWindowNode itself, matching the single-argument
            // DeSerialize overload used when reading.
            this.windowSettings.Serialize( xmlDoc, mainWindowNode );
        }

        /// <summary>
        /// Applies the remembered rectangle to the window. Nothing here touches XML.
        /// </summary>
        public void RestoreWindowSettings( WelriRaWindow window )
        {
            this.windowSettings.RestoreWindowSettings( window );
        }

        /// <summary>
        /// Captures the window's current rectangle into the nested WindowSettings. It stays in
        /// memory until Serialize runs and writes it out.
        /// </summary>
        public void StoreWindowSettings( WelriRaWindow window )
        {
            this.windowSettings.StoreWindowSettings( window );
        }

        /// <summary>
        /// Resets every field, including the nested window rectangle, to the constants above.
        /// Unlike DeSerialize, it does not call SanityCheckAll.
        /// </summary>
        public void SetDefaults()
        {
            this.quickProjectCreatorDontShowAtStartup        = DEFAULT_QUICK_PROJECT_CREATOR_DONT_SHOW_AT_STARTUP;
            this.quickProjectCreatorCopyFileToProjectDir     = DEFAULT_QUICK_PROJECT_CREATOR_COPY_FILE_TO_PROJECT_DIR;
            this.mainSplitterPosition                        = DEFAULT_MAIN_SPLITTER_POSITION;                      
            this.projectGaugeSplitterPosition                = DEFAULT_PROJECT_GAUGE_SPLITTER_POSITION;       
            this.syncSplitterPosition                        = DEFAULT_SYNC_SPLITTER_POSITION;
            this.timeAnalysisHorizontalSplitterPosition      = DEFAULT_TIME_ANALYSIS_HORIZONTAL_SPLITTER_POSITION;
            this.timeAnalysisVerticalSplitterPosition        = DEFAULT_TIME_ANALYSIS_VERTICAL_SPLITTER_POSITION;  
            this.positionAnalysisHorizontalSplitterPosition  = DEFAULT_POSITION_ANALYSIS_HORIZONTAL_SPLITTER_POSITION;
            this.positionAnalysisVerticalSplitterPosition    = DEFAULT_POSITION_ANALYSIS_VERTICAL_SPLITTER_POSITION; 
            this.videoVolume                                 = DEFAULT_VIDEO_VOLUME;                                 
            this.trackPosition                               = DEFAULT_TRACK_POSITION;
            this.centerSyncMapOnPosition                     = DEFAULT_CENTER_SYNC_MAP_ON_POSITION;
            this.gaugeThumbSizeIndex                         = DEFAULT_GAUGE_THUMB_SIZE_INDEX;

            this.windowSettings.SetDefaults();

        }

        /// <summary>
        /// Checks each splitter position with the shared splitter bounds and the volume with 0 and
        /// 1, each with its default as the last argument. A negative thumb index is reset to its
        /// default. The quick project creator, track and center flags are not checked.
        /// </summary>
        private void SanityCheckAll()
        {
            ApplicationSettings.SanityCheck( ref this.mainSplitterPosition                      , ApplicationSettings.MIN_SPLITTER_POSITION, ApplicationSettings.MAX_SPLITTER_POSITION, DEFAULT_MAIN_SPLITTER_POSITION                      );
            ApplicationSettings.SanityCheck( ref this.projectGaugeSplitterPosition              , ApplicationSettings.MIN_SPLITTER_POSITION, ApplicationSettings.MAX_SPLITTER_POSITION, DEFAULT_PROJECT_GAUGE_SPLITTER_POSITION             );
            ApplicationSettings.SanityCheck( ref this.syncSplitterPosition                      , ApplicationSettings.MIN_SPLITTER_POSITION, ApplicationSettings.MAX_SPLITTER_POSITION, DEFAULT_SYNC_SPLITTER_POSITION                      );
            ApplicationSettings.SanityCheck( ref this.timeAnalysisHorizontalSplitterPosition    , ApplicationSettings.MIN_SPLITTER_POSITION, ApplicationSettings.MAX_SPLITTER_POSITION, DEFAULT_TIME_ANALYSIS_HORIZONTAL_SPLITTER_POSITION  );
            ApplicationSettings.SanityCheck( ref this.timeAnalysisVerticalSplitterPosition      , ApplicationSettings.MIN_SPLITTER_POSITION, ApplicationSettings.MAX_SPLITTER_POSITION, DEFAULT_TIME_ANALYSIS_VERTICAL_SPLITTER_POSITION    );
            ApplicationSettings.SanityCheck( ref this.positionAnalysisHorizontalSplitterPosition, ApplicationSettings.MIN_SPLITTER_POSITION, ApplicationSettings.MAX_SPLITTER_POSITION, DEFAULT_POSITION_ANALYSIS_HORIZONTAL_SPLITTER_POSITION );
            ApplicationSettings.SanityCheck( ref this.positionAnalysisVerticalSplitterPosition  , ApplicationSettings.MIN_SPLITTER_POSITION, ApplicationSettings.MAX_SPLITTER_POSITION, DEFAULT_POSITION_ANALYSIS_VERTICAL_SPLITTER_POSITION   );
            ApplicationSettings.SanityCheck( ref this.videoVolume                               , MIN_VOLUME, MAX_VOLUME, DEFAULT_VIDEO_VOLUME                                );

            // Only the lower bound is enforced; an index past the last thumbnail size is not
            // caught here.
            if (this.gaugeThumbSizeIndex < 0)
                this.gaugeThumbSizeIndex = DEFAULT_GAUGE_THUMB_SIZE_INDEX;

        }

        /// <summary>
        /// Stored as given; neither quick project creator flag is checked anywhere in this class.
        /// </summary>
        public bool QuickProjectCreatorDontShowAtStartup
        {
            get { return this.quickProjectCreatorDontShowAtStartup; }
            set { this.quickProjectCreatorDontShowAtStartup = value; }
        }

        public bool QuickProjectCreatorCopyFileToProjectDir
        {
            get { return this.quickProjectCreatorCopyFileToProjectDir; }
            set { this.quickProjectCreatorCopyFileToProjectDir = value; }
        }

        public double MainSplitterPosition
        {
            get { return this.mainSplitterPosition; }
            set
            {
                // Stores the new value first so SanityCheck can examine it in place through ref,
                // and passes the value held before the assignment as the last argument. With a
                // prior position of 0.7, that argument is 0.7, not the default 0.5.
                double currentValue = this.mainSplitterPosition;
                this.mainSplitterPosition = value;
                ApplicationSettings.SanityCheck( ref this.mainSplitterPosition, ApplicationSettings.MIN_SPLITTER_POSITION, ApplicationSettings.MAX_SPLITTER_POSITION, currentValue );
            }
        }

        public double ProjectGaugeSplitterPosition
        {
            get { return this.projectGaugeSplitterPosition; }
            set
            {
                // Same store-then-check pattern as MainSplitterPosition, with the previous
                // position as the last argument; each remaining splitter setter repeats it.
                double currentValue = this.projectGaugeSplitterPosition;
                this.projectGaugeSplitterPosition = value;
                ApplicationSettings.SanityCheck( ref this.projectGaugeSplitterPosition, ApplicationSettings.MIN_SPLITTER_POSITION, ApplicationSettings.MAX_SPLITTER_POSITION, currentValue );
            }
        }

        public double SyncSplitterPosition
        {
            get { return this.syncSplitterPosition; }
            set
            {
                // Sync splitter uses the same pattern, so its default of 0.8 is passed only by
                // SanityCheckAll, never by this setter.
                double currentValue = this.syncSplitterPosition;
                this.syncSplitterPosition = value;
                ApplicationSettings.SanityCheck( ref this.syncSplitterPosition, ApplicationSettings.MIN_SPLITTER_POSITION, ApplicationSettings.MAX_SPLITTER_POSITION, currentValue );
            }
        }

        public double TimeAnalysisHorizontalSplitterPosition
        {
            get { return this.timeAnalysisHorizontalSplitterPosition; }
            set
            {
                // Horizontal and vertical time analysis splitters are kept separately, each
                // checked against the same shared splitter bounds.
                double currentValue = this.timeAnalysisHorizontalSplitterPosition;
                this.timeAnalysisHorizontalSplitterPosition = value;
                ApplicationSettings.SanityCheck( ref this.timeAnalysisHorizontalSplitterPosition, ApplicationSettings.MIN_SPLITTER_POSITION, ApplicationSettings.MAX_SPLITTER_POSITION, currentValue );
            }
        }

        public double TimeAnalysisVerticalSplitterPosition
        {
            get { return this.timeAnalysisVerticalSplitterPosition; }
            set
            {
                double currentValue = this.timeAnalysisVerticalSplitterPosition;
                this.timeAnalysisVerticalSplitterPosition = value;
                ApplicationSettings.SanityCheck( ref this.timeAnalysisVerticalSplitterPosition, ApplicationSettings.MIN_SPLITTER_POSITION, ApplicationSettings.MAX_SPLITTER_POSITION, currentValue );
            }
        }

        public double PositionAnalysisHorizontalSplitterPosition
        {
            get { return this.positionAnalysisHorizontalSplitterPosition; }
            set
            {
                // Position analysis splitters follow the same pattern as the time analysis pair.
                double currentValue = this.positionAnalysisHorizontalSplitterPosition;
                this.positionAnalysisHorizontalSplitterPosition = value;
                ApplicationSettings.SanityCheck( ref this.positionAnalysisHorizontalSplitterPosition, ApplicationSettings.MIN_SPLITTER_POSITION, ApplicationSettings.MAX_SPLITTER_POSITION, currentValue );
            }
        }

        public double PositionAnalysisVerticalSplitterPosition
        {
            get { return this.positionAnalysisVerticalSplitterPosition; }
            set
            {
                double currentValue = this.positionAnalysisVerticalSplitterPosition;
                this.positionAnalysisVerticalSplitterPosition = value;
                ApplicationSettings.SanityCheck( ref this.positionAnalysisVerticalSplitterPosition, ApplicationSettings.MIN_SPLITTER_POSITION, ApplicationSettings.MAX_SPLITTER_POSITION, currentValue );
            }
        }

        public double VideoVolume
        {
            get { return this.videoVolume; }
            set
            {
                // Same pattern with MIN_VOLUME and MAX_VOLUME. Assigning 1.5 while the volume is
                // 0.4 stores 1.5 and then calls SanityCheck with 0.4 as the last argument.
                double currentValue = this.videoVolume;
                this.videoVolume = value;
                ApplicationSettings.SanityCheck( ref this.videoVolume, MIN_VOLUME, MAX_VOLUME, currentValue );
            }
        }

        /// <summary>
        /// Track and center flags are stored as given and never checked.
        /// </summary>
        public bool TrackPosition
        {
            get { return this.trackPosition; }
            set{ this.trackPosition = value; }
        }

        public bool CenterSyncMapOnPosition
        {
            get { return this.centerSyncMapOnPosition; }
            set{ this.centerSyncMapOnPosition = value; }
        }

        public int GaugeThumbSizeIndex
        {
            get { return this.gaugeThumbSizeIndex; }
            set
            {
                // Negative values are ignored and the previous index kept; setting -3 while the
                // index is 1 leaves 1. SanityCheckAll instead replaces a negative index with the
                // default 2.
                if (value >= 0)
                    this.gaugeThumbSizeIndex = value;
            }
        }

    }
}
