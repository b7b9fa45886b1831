/*
 * Holds the gauge designer's layout state: which of three tabs are docked, the width of each tab,
 * whether the grid and guides are shown, and a WindowSettings for the designer window. It moves
 * this state to and from one GaugeDesigner XML element. DeSerialize and Serialize hand that same
 * element to the nested WindowSettings, so the window attributes sit beside the tab attributes
 * rather than in a child element. The constructor fills only the window defaults, so call
 * SetDefaults or DeSerialize before reading the tab properties or serializing.
 */
namespace WelriRa.Settings
{
    using System;
    using System.Xml;
    using System.Xml.XPath;

    internal class GaugeDesignerSettings
    {
        /// <summary>
        /// Created once in the constructor with the fixed default rectangle and never replaced. Its
        /// current values are filled only by SetDefaults, DeSerialize or StoreWindowSettings.
        /// </summary>
        private WindowSettings windowSettings;

        /// <summary>
        /// Element name shared by DeSerialize and Serialize; if it changes, elements saved under
        /// the old name are no longer matched on reading.
        /// </summary>
        private const string GAUGE_DESIGNER_NODE_NAME             = "GaugeDesigner";

        private const string GAUGE_TAB_DOCKED_ATTRIBUTE_NAME      = "gaugeTabDocked";
        private const string COMPONENTS_TAB_DOCKED_ATTRIBUTE_NAME = "componentsTabDocked";
        private const string HISTORY_TAB_DOCKED_ATTRIBUTE_NAME    = "historyTabDocked";
        private const string GAUGE_TAB_WIDTH_ATTRIBUTE_NAME       = "gaugeTabWidth";
        private const string COMPONENTS_TAB_WIDTH_ATTRIBUTE_NAME  = "componentsTabWidth";
        private const string HISTORY_TAB_WIDTH_ATTRIBUTE_NAME     = "historyTabWidth";
        private const string SHOW_GRID_ATTRIBUTE_NAME             = "showGrid";
        private const string SHOW_GUIDES_ATTRIBUTE_NAME           = "showGuides";

        /// <summary>
        /// Default designer window rectangle handed to WindowSettings: origin 0,0, 800 by 600, not
        /// maximized.
        /// </summary>
        private const double DEFAULT_WINDOW_LEFT      = 0.0;
        private const double DEFAULT_WINDOW_TOP       = 0.0;
        private const double DEFAULT_WINDOW_WIDTH     = 800.0;
        private const double DEFAULT_WINDOW_HEIGHT    = 600.0;
        private const bool   DEFAULT_WINDOW_MAXIMIZED = false;

        /// <summary>
        /// Current tab and view state. The constructor sets none of these, so each stays false or
        /// 0.0 until SetDefaults or DeSerialize runs.
        /// </summary>
        private bool   gaugeTabDocked;
        private bool   componentsTabDocked;
        private bool   historyTabDocked;
        private double gaugeTabWidth;
        private double componentsTabWidth;
        private double historyTabWidth;
        private bool   showGrid;
        private bool   showGuides;

        private const bool   DEFAULT_GAUGE_TAB_DOCKED       = true;
        private const bool   DEFAULT_COMPONENTS_TAB_DOCKED  = true;
        private const bool   DEFAULT_HISTORY_TAB_DOCKED     = false;
        /// <summary>
        /// Per-tab width defaults, also passed to ApplicationSettings.SanityCheck as its last
        /// argument in SanityCheckAll.
        /// </summary>
        private const double DEFAULT_GAUGE_TAB_WIDTH        = 169.0;
        private const double DEFAULT_COMPONENTS_TAB_WIDTH   = 265.0;
        private const double DEFAULT_HISTORY_TAB_WIDTH      = 170.0;
        private const bool   DEFAULT_SHOW_GRID              = false;
        private const bool   DEFAULT_SHOW_GUIDES            = false;

        public GaugeDesignerSettings()
        {
            this.windowSettings = new WindowSettings( DEFAULT_WINDOW_LEFT, DEFAULT_WINDOW_TOP, DEFAULT_WINDOW_WIDTH, DEFAULT_WINDOW_HEIGHT, DEFAULT_WINDOW_MAXIMIZED );
        }

        /// <summary>
        /// Finds the required GaugeDesigner child of parentNode and reads the window rectangle from
        /// that same element. Then it reads each tab attribute, passing the matching default to
        /// XMLTools.
        /// </summary>
        public void DeSerialize( XPathNavigator parentNode )
        {
            XPathNavigator gaugeDesignerNode = XMLTools.GetRequiredSingleNode( parentNode, GAUGE_DESIGNER_NODE_NAME );

            this.windowSettings.DeSerialize( gaugeDesignerNode );

            this.gaugeTabDocked       = XMLTools.GetBoolAttribute  ( gaugeDesignerNode,   GAUGE_TAB_DOCKED_ATTRIBUTE_NAME,      DEFAULT_GAUGE_TAB_DOCKED      ).Value;
            this.componentsTabDocked  = XMLTools.GetBoolAttribute  ( gaugeDesignerNode,   COMPONENTS_TAB_DOCKED_ATTRIBUTE_NAME, DEFAULT_COMPONENTS_TAB_DOCKED ).Value;
            this.historyTabDocked     = XMLTools.GetBoolAttribute  ( gaugeDesignerNode,   HISTORY_TAB_DOCKED_ATTRIBUTE_NAME,    DEFAULT_HISTORY_TAB_DOCKED    ).Value;
            this.gaugeTabWidth        = XMLTools.GetDoubleAttribute( gaugeDesignerNode,   GAUGE_TAB_WIDTH_ATTRIBUTE_NAME,       DEFAULT_GAUGE_TAB_WIDTH       ).Value;
            this.componentsTabWidth   = XMLTools.GetDoubleAttribute( gaugeDesignerNode,   COMPONENTS_TAB_WIDTH_ATTRIBUTE_NAME,  DEFAULT_COMPONENTS_TAB_WIDTH  ).Value;
            this.historyTabWidth      = XMLTools.GetDoubleAttribute( gaugeDesignerNode,   HISTORY_TAB_WIDTH_ATTRIBUTE_NAME,     DEFAULT_HISTORY_TAB_WIDTH     ).Value;
            this.showGrid             = XMLTools.GetBoolAttribute  ( gaugeDesignerNode,   SHOW_GRID_ATTRIBUTE_NAME,             DEFAULT_SHOW_GRID             ).Value;
            this.showGuides           = XMLTools.GetBoolAttribute  ( gaugeDesignerNode,   SHOW_GUIDES_ATTRIBUTE_NAME,           DEFAULT_SHOW_GUIDES           ).Value;

            // Only the three widths are checked here; the docked and show flags are kept as read.
            SanityCheckAll();
        }

        public void Serialize( XmlDocument xmlDoc, XmlNode parentNode )
        {
            // Runs the checks before anything is written, so a finite width accepted by a setter
            // goes through ApplicationSettings.SanityCheck before it reaches the XML.
            SanityCheckAll();

            // Creates the element DeSerialize later looks for; the window attributes go onto it
            // first and the tab attributes after.
            XmlElement gaugeDesignerNode = XMLTools.AddSubNode( xmlDoc, parentNode, GAUGE_DESIGNER_NODE_NAME );

            this.windowSettings.Serialize( xmlDoc, gaugeDesignerNode );

            XMLTools.AddAttribute( xmlDoc, gaugeDesignerNode, GAUGE_TAB_DOCKED_ATTRIBUTE_NAME,       this.gaugeTabDocked      );
            XMLTools.AddAttribute( xmlDoc, gaugeDesignerNode, COMPONENTS_TAB_DOCKED_ATTRIBUTE_NAME,  this.componentsTabDocked );
            XMLTools.AddAttribute( xmlDoc, gaugeDesignerNode, HISTORY_TAB_DOCKED_ATTRIBUTE_NAME,     this.historyTabDocked    );
            XMLTools.AddAttribute( xmlDoc, gaugeDesignerNode, GAUGE_TAB_WIDTH_ATTRIBUTE_NAME,        this.gaugeTabWidth       );
            XMLTools.AddAttribute( xmlDoc, gaugeDesignerNode, COMPONENTS_TAB_WIDTH_ATTRIBUTE_NAME,   this.componentsTabWidth  );
            XMLTools.AddAttribute( xmlDoc, gaugeDesignerNode, HISTORY_TAB_WIDTH_ATTRIBUTE_NAME,      this.historyTabWidth     );
            XMLTools.AddAttribute( xmlDoc, gaugeDesignerNode, SHOW_GRID_ATTRIBUTE_NAME,              this.showGrid            );
            XMLTools.AddAttribute( xmlDoc, gaugeDesignerNode, SHOW_GUIDES_ATTRIBUTE_NAME,            this.showGuides          );
        }

        /// <summary>
        /// Delegates to the shared WindowSettings, which copies its stored values onto the window;
        /// StoreWindowSettings below does the reverse.
        /// </summary>
        public void RestoreWindowSettings( GaugeDesigner window )
        {
            this.windowSettings.RestoreWindowSettings( window );
        }

        public void StoreWindowSettings( GaugeDesigner window )
        {
            this.windowSettings.StoreWindowSettings( window );
        }

        /// <summary>
        /// Resets the window rectangle and every tab setting to the constants above without
        /// touching any XML and without calling SanityCheckAll.
        /// </summary>
        public void SetDefaults()
        {
            this.windowSettings.SetDefaults();

            this.gaugeTabDocked       = DEFAULT_GAUGE_TAB_DOCKED;
            this.componentsTabDocked  = DEFAULT_COMPONENTS_TAB_DOCKED;
            this.historyTabDocked     = DEFAULT_HISTORY_TAB_DOCKED;
            this.gaugeTabWidth        = DEFAULT_GAUGE_TAB_WIDTH;
            this.componentsTabWidth   = DEFAULT_COMPONENTS_TAB_WIDTH;
            this.historyTabWidth      = DEFAULT_HISTORY_TAB_WIDTH;
            this.showGrid             = DEFAULT_SHOW_GRID;
            this.showGuides           = DEFAULT_SHOW_GUIDES;
        }

        /// <summary>
        /// Works through ref on the fields themselves, so whatever ApplicationSettings.SanityCheck
        /// writes back lands directly in the stored width. Each width uses the dimension bounds
        /// from ApplicationSettings.
        /// </summary>
        private void SanityCheckAll()
        {
            ApplicationSettings.SanityCheck( ref this.gaugeTabWidth,      ApplicationSettings.MIN_DIMENSION_VALUE, ApplicationSettings.MAX_DIMENSION_VALUE, DEFAULT_GAUGE_TAB_WIDTH      );
            ApplicationSettings.SanityCheck( ref this.componentsTabWidth, ApplicationSettings.MIN_DIMENSION_VALUE, ApplicationSettings.MAX_DIMENSION_VALUE, DEFAULT_COMPONENTS_TAB_WIDTH );
            ApplicationSettings.SanityCheck( ref this.historyTabWidth,    ApplicationSettings.MIN_DIMENSION_VALUE, ApplicationSettings.MAX_DIMENSION_VALUE, DEFAULT_HISTORY_TAB_WIDTH    );
        }

        public bool GaugeTabDocked
        {
            get { return this.gaugeTabDocked; }
            set { this.gaugeTabDocked = value; }
        }

        public bool ComponentsTabDocked
        {
            get { return this.componentsTabDocked; }
            set { this.componentsTabDocked = value; }
        }

        public bool HistoryTabDocked
        {
            get { return this.historyTabDocked; }
            set { this.historyTabDocked = value; }
        }

        public double GaugeTabWidth
        {
            get { return this.gaugeTabWidth; }
            set
            {
                // NaN and infinite input is ignored and the previous width kept. Any finite value
                // is stored unchecked, for example 0 or 1e9, and stays until SanityCheckAll runs
                // in Serialize.
                if (!Double.IsNaN(value) && !Double.IsInfinity(value))
                    this.gaugeTabWidth = value;
            }
        }

        public double ComponentsTabWidth
        {
            get { return this.componentsTabWidth; }
            set
            {
                // Same NaN and infinity filter as GaugeTabWidth, with no range check until
                // SanityCheckAll.
                if (!Double.IsNaN(value) && !Double.IsInfinity(value))
                    this.componentsTabWidth = value;
            }
        }

        public double HistoryTabWidth
        {
            get { return this.historyTabWidth; }
            set
            {
                // Same NaN and infinity filter as the other two widths.
                if (!Double.IsNaN(value) && !Double.IsInfinity(value))
                    this.historyTabWidth = value;
            }
        }

        public bool ShowGrid
        {
            get { return this.showGrid; }
            set { this.showGrid = value; }
        }

        public bool ShowGuides
        {
            get { return this.showGuides; }
            set { this.showGuides = value; }
        }
    }
}
