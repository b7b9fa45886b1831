/*
 * Remembers a window's position, and optionally its size and maximized state, and copies it
 * between a WPF Window and XML attributes. The two-argument constructor sets rememberPositionOnly.
 * With that flag set, every read, write, restore, store, reset and check skips width, height and
 * maximized state. DeSerialize and Serialize each have one overload that works on a given element
 * and one that first looks up or creates a named child. Current values stay at 0 until
 * SetDefaults, DeSerialize or StoreWindowSettings fills them.
 */
namespace WelriRa.Settings
{
    using System.Xml;
    using System.Xml.XPath;
    using System.Windows;

    internal class WindowSettings
    {
        private bool rememberPositionOnly;
        private double windowLeft;
        private double windowTop;
        private double windowWidth;
        private double windowHeight;
        private bool   windowMaximized;

        private const string WINDOW_LEFT_ATTRIBUTE_NAME      = "windowLeft";
        private const string WINDOW_TOP_ATTRIBUTE_NAME       = "windowTop";
        private const string WINDOW_WIDTH_ATTRIBUTE_NAME     = "windowWidth";
        private const string WINDOW_HEIGHT_ATTRIBUTE_NAME    = "windowHeight";
        private const string WINDOW_MAXIMIZED_ATTRIBUTE_NAME = "windowMaximized";

        /// <summary>
        /// Fallbacks fixed at construction. SetDefaults copies them in, DeSerialize hands them to
        /// XMLTools, and SanityCheckAll passes them to ApplicationSettings.SanityCheck.
        /// </summary>
        private double defaultWindowLeft;
        private double defaultWindowTop;
        private double defaultWindowWidth;
        private double defaultWindowHeight;
        private bool   defaultWindowMaximized;

        /// <summary>
        /// The -1 width and height passed along here are never read, because the flag set below
        /// makes every method skip size and state.
        /// </summary>
        public WindowSettings( double defaultWindowLeft, double defaultWindowTop )
            :this( defaultWindowLeft, defaultWindowTop, -1, -1, false )
        {
            this.rememberPositionOnly = true;
        }

        public WindowSettings( double defaultWindowLeft, double defaultWindowTop, double defaultWindowWidth, double defaultWindowHeight, bool defaultWindowMaximized)
        {
            this.defaultWindowLeft      = defaultWindowLeft;
            this.defaultWindowTop       = defaultWindowTop;
            this.defaultWindowWidth     = defaultWindowWidth;
            this.defaultWindowHeight    = defaultWindowHeight;
            this.defaultWindowMaximized = defaultWindowMaximized;
        }

        /// <summary>
        /// If XMLTools.GetSingleNode returns null, the current values are reset to the defaults
        /// instead of being read.
        /// </summary>
        public void DeSerialize( XPathNavigator parentNode, string nodeName)
        {
            XPathNavigator windowNode = XMLTools.GetSingleNode( parentNode, nodeName );

            if (windowNode != null)
                DeSerialize( windowNode );
            else
                SetDefaults();
        }

        /// <summary>
        /// Reads attributes directly from windowNode, which the other settings classes pass as
        /// their own element.
        /// </summary>
        public void DeSerialize( XPathNavigator windowNode )
        {
            this.windowLeft      = XMLTools.GetDoubleAttribute( windowNode, WINDOW_LEFT_ATTRIBUTE_NAME,   this.defaultWindowLeft   ).Value;
            this.windowTop       = XMLTools.GetDoubleAttribute( windowNode, WINDOW_TOP_ATTRIBUTE_NAME,    this.defaultWindowTop    ).Value;

            if (!this.rememberPositionOnly)
            {
                this.windowWidth     = XMLTools.GetDoubleAttribute( windowNode, WINDOW_WIDTH_ATTRIBUTE_NAME,  this.defaultWindowWidth  ).Value;
                this.windowHeight    = XMLTools.GetDoubleAttribute( windowNode, WINDOW_HEIGHT_ATTRIBUTE_NAME, this.defaultWindowHeight ).Value;
                this.windowMaximized = XMLTools.GetBoolAttribute  ( windowNode, WINDOW_MAXIMIZED_ATTRIBUTE_NAME, this.defaultWindowMaximized).Value;
            }
            
            SanityCheckAll();
        }

        /// <summary>
        /// Creates a child named nodeName and writes into it; this is the counterpart of the
        /// two-argument DeSerialize.
        /// </summary>
        public void Serialize( XmlDocument xmlDoc, XmlNode parentNode, string nodeName)
        {
            XmlElement windowNode = XMLTools.AddSubNode( xmlDoc, parentNode, nodeName );
            Serialize( xmlDoc, windowNode );
        }

        public void Serialize( XmlDocument xmlDoc, XmlNode windowNode )
        {
            SanityCheckAll();

            XMLTools.AddAttribute( xmlDoc, windowNode, WINDOW_LEFT_ATTRIBUTE_NAME,      this.windowLeft      );
            XMLTools.AddAttribute( xmlDoc, windowNode, WINDOW_TOP_ATTRIBUTE_NAME,       this.windowTop       );

            if (!this.rememberPositionOnly)
            {
                XMLTools.AddAttribute( xmlDoc, windowNode, WINDOW_WIDTH_ATTRIBUTE_NAME,     this.windowWidth     );
                XMLTools.AddAttribute( xmlDoc, windowNode, WINDOW_HEIGHT_ATTRIBUTE_NAME,    this.windowHeight    );
                XMLTools.AddAttribute( xmlDoc, windowNode, WINDOW_MAXIMIZED_ATTRIBUTE_NAME, this.windowMaximized );
            }
        }

        /// <summary>
        /// Copies the stored values to the window as they are. True for maximized gives
        /// WindowState.Maximized and false gives Normal.
        /// </summary>
        public void RestoreWindowSettings(Window window)
        {
            window.Left = this.windowLeft;
            window.Top = this.windowTop;

            if (!this.rememberPositionOnly)
            {
                window.Width = this.windowWidth;
                window.Height = this.windowHeight;
                window.WindowState = this.windowMaximized ? WindowState.Maximized : WindowState.Normal;
            }
        }

        /// <summary>
        /// Captures Left and Top and, unless position-only, Width, Height and whether the state is
        /// Maximized. A minimized window is stored as not maximized.
        /// </summary>
        public void StoreWindowSettings(Window window)
        {
            this.windowLeft = window.Left;
            this.windowTop = window.Top;

            if (!this.rememberPositionOnly)
            {
                this.windowWidth = window.Width;
                this.windowHeight = window.Height;
                this.windowMaximized = (window.WindowState == WindowState.Maximized);
            }
        }

        /// <summary>
        /// Copies the constructor's defaults into the current values. With rememberPositionOnly
        /// set, width, height and maximized keep whatever they already held.
        /// </summary>
        public void SetDefaults()
        {
            this.windowLeft      = this.defaultWindowLeft;
            this.windowTop       = this.defaultWindowTop;

            if (!this.rememberPositionOnly)
            {
                this.windowWidth     = this.defaultWindowWidth;
                this.windowHeight    = this.defaultWindowHeight;
                this.windowMaximized = this.defaultWindowMaximized;
            }

        }

        /// <summary>
        /// Left and top use the position bounds and width and height the dimension bounds from
        /// ApplicationSettings, each with its constructor default as the last argument. Maximized
        /// has no check.
        /// </summary>
        private void SanityCheckAll()
        {
            ApplicationSettings.SanityCheck( ref this.windowLeft,   ApplicationSettings.MIN_POSITION_VALUE, ApplicationSettings.MAX_POSITION_VALUE, this.defaultWindowLeft    );
            ApplicationSettings.SanityCheck( ref this.windowTop,    ApplicationSettings.MIN_POSITION_VALUE, ApplicationSettings.MAX_POSITION_VALUE, this.defaultWindowTop     );

            if (!this.rememberPositionOnly)
            {
                ApplicationSettings.SanityCheck( ref this.windowWidth,      ApplicationSettings.MIN_DIMENSION_VALUE, ApplicationSettings.MAX_DIMENSION_VALUE, this.defaultWindowWidth     );
                ApplicationSettings.SanityCheck( ref this.windowHeight,     ApplicationSettings.MIN_DIMENSION_VALUE, ApplicationSettings.MAX_DIMENSION_VALUE, this.defaultWindowHeight    );
            }

        }

    }

}
