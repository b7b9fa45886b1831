/*
 * Keeps the saved layout of the data profile window. A WindowSettings holds its position, size and
 * maximized state; this class adds two splitter positions, a line display count and a font size.
 * DeSerialize reads attributes from a "DataProfileWindow" child node, resetting everything to
 * defaults when that node is absent. Serialize writes the same attributes into a new child node,
 * with the window settings nested inside it. The splitter positions go through
 * ApplicationSettings.SanityCheck on load, before save and in their setters; line display and font
 * size are never checked.
 */
using System.Xml;
using System.Xml.XPath;
using System.Windows;

namespace WelriRa.Settings
{
    class DataProfileWindowSettings
    {
        const string DATA_PROFILE_WINDOW_NODE_NAME = "DataProfileWindow";
        const double DEFAULT_DATA_PROFILE_WINDOW_LEFT = 0;
        const double DEFAULT_DATA_PROFILE_WINDOW_TOP = 0;
        const double DEFAULT_DATA_PROFILE_WINDOW_WIDTH = 800;
        const double DEFAULT_DATA_PROFILE_WINDOW_HEIGHT = 600;
        const bool DEFAULT_DATA_PROFILE_WINDOW_MAXIMIZED = true;

        const string HORIZONTAL_SPLITTER_POSITION_ATTRIBUTE_NAME = "horizontalSplitterPosition";
        const string VERTICAL_SPLITTER_POSITION_ATTRIBUTE_NAME = "verticalSplitterPosition";
        const double DEFAULT_HORIZONTAL_SPLITTER_POSITION = 0.7;
        const double DEFAULT_VERTICAL_SPLITTER_POSITION = 0.5;

        const string LINE_DISPLAY_ATTRIBUTE_NAME = "lineDisplay";
        const string FONT_SIZE_ATTRIBUTE_NAME = "fontSize";
        const int DEFAULT_LINE_DISPLAY = 100;
        const double DEFAULT_FONT_SIZE = 12;

        WindowSettings windowSettings;
        double horizontalSplitterPosition;
        double verticalSplitterPosition;
        int lineDisplay;
        double fontSize;

        /// <summary>
        /// Only the window settings get defaults here; the other fields stay at zero until
        /// DeSerialize or SetDefaults runs.
        /// </summary>
        public DataProfileWindowSettings()
        {
            windowSettings = new WindowSettings(DEFAULT_DATA_PROFILE_WINDOW_LEFT, DEFAULT_DATA_PROFILE_WINDOW_TOP, DEFAULT_DATA_PROFILE_WINDOW_WIDTH, DEFAULT_DATA_PROFILE_WINDOW_HEIGHT, DEFAULT_DATA_PROFILE_WINDOW_MAXIMIZED);
        }

        public void DeSerialize(XPathNavigator parentNode)
        {
            XPathNavigator selectedNode = XMLTools.GetSingleNode(parentNode, DATA_PROFILE_WINDOW_NODE_NAME);
            // A missing node resets every field and returns before reading attributes or running
            // the sanity check.
            if (selectedNode == null)
            {
                SetDefaults();
                return;
            }

            // Each read passes its own default constant to XMLTools as the fallback for that
            // attribute.
            horizontalSplitterPosition = XMLTools.GetDoubleAttribute(selectedNode, HORIZONTAL_SPLITTER_POSITION_ATTRIBUTE_NAME, DEFAULT_HORIZONTAL_SPLITTER_POSITION).Value;
            verticalSplitterPosition = XMLTools.GetDoubleAttribute(selectedNode, VERTICAL_SPLITTER_POSITION_ATTRIBUTE_NAME, DEFAULT_VERTICAL_SPLITTER_POSITION).Value;

            lineDisplay = XMLTools.GetInt32Attribute(selectedNode, LINE_DISPLAY_ATTRIBUTE_NAME, DEFAULT_LINE_DISPLAY).Value;
            fontSize = XMLTools.GetDoubleAttribute(selectedNode, FONT_SIZE_ATTRIBUTE_NAME, DEFAULT_FONT_SIZE).Value;

            // Reads from the same node, so the window's own attributes live inside the
            // DataProfileWindow element.
            windowSettings.DeSerialize(selectedNode);
            // Run after reading so stored splitter values are checked, with each default passed as
            // the fallback.
            SanityCheckAll();
        }

        public void Serialize(XmlDocument xmlDoc, XmlNode parentNode)
        {
            // Checked before writing, so the file receives the checked splitter values.
            SanityCheckAll();

            XmlElement projectWindowNode = XMLTools.AddSubNode(xmlDoc, parentNode, DATA_PROFILE_WINDOW_NODE_NAME);

            XMLTools.AddAttribute(xmlDoc, projectWindowNode, HORIZONTAL_SPLITTER_POSITION_ATTRIBUTE_NAME, horizontalSplitterPosition);
            XMLTools.AddAttribute(xmlDoc, projectWindowNode, VERTICAL_SPLITTER_POSITION_ATTRIBUTE_NAME, verticalSplitterPosition);

            XMLTools.AddAttribute(xmlDoc, projectWindowNode, LINE_DISPLAY_ATTRIBUTE_NAME, lineDisplay);
            XMLTools.AddAttribute(xmlDoc, projectWindowNode, FONT_SIZE_ATTRIBUTE_NAME, fontSize);

            windowSettings.Serialize(xmlDoc, projectWindowNode);
        }

        public void RestoreWindowSettings(Window window)
        {
            windowSettings.RestoreWindowSettings(window);
        }

        public void StoreWindowSettings(Window window)
        {
            windowSettings.StoreWindowSettings(window);
        }

        public void SetDefaults()
        {
            horizontalSplitterPosition = DEFAULT_HORIZONTAL_SPLITTER_POSITION;
            verticalSplitterPosition = DEFAULT_VERTICAL_SPLITTER_POSITION;
            lineDisplay = DEFAULT_LINE_DISPLAY;
            fontSize = DEFAULT_FONT_SIZE;
            windowSettings.SetDefaults();
        }

        private void SanityCheckAll()
        {
            ApplicationSettings.SanityCheck(ref horizontalSplitterPosition, ApplicationSettings.MIN_SPLITTER_POSITION, ApplicationSettings.MAX_SPLITTER_POSITION, DEFAULT_HORIZONTAL_SPLITTER_POSITION);
            ApplicationSettings.SanityCheck(ref verticalSplitterPosition, ApplicationSettings.MIN_SPLITTER_POSITION, ApplicationSettings.MAX_SPLITTER_POSITION, DEFAULT_VERTICAL_SPLITTER_POSITION);
        }

        public double HorizontalSplitterPosition
        {
            get
            {
                return horizontalSplitterPosition;
            }
            set
            {
                // The previous position is the fallback here, not the default, so a rejected value
                // leaves the splitter where it was.
                double oldValue = horizontalSplitterPosition;
                horizontalSplitterPosition = value;
                ApplicationSettings.SanityCheck(ref horizontalSplitterPosition, ApplicationSettings.MIN_SPLITTER_POSITION, ApplicationSettings.MAX_SPLITTER_POSITION, oldValue);
            }
        }

        public double VerticalSplitterPosition
        {
            get
            {
                return verticalSplitterPosition;
            }
            set
            {
                double oldValue = verticalSplitterPosition;
                verticalSplitterPosition = value;
                ApplicationSettings.SanityCheck(ref verticalSplitterPosition, ApplicationSettings.MIN_SPLITTER_POSITION, ApplicationSettings.MAX_SPLITTER_POSITION, oldValue);
            }
        }

        public int LineDisplay
        {
            get
            {
                return lineDisplay;
            }
            set
            {
                // Unlike the splitters, no range check is applied.
                lineDisplay = value;
            }
        }

        public double FontSize
        {
            get
            {
                return fontSize;
            }
            set
            {
                fontSize = value;
            }
        }
    }
}
