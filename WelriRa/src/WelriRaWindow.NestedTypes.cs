/*
 * Declares helper types nested inside the main window: a progress-update delegate, the video
 * profile kinds, a holder for one analysis tab's controls and state, and a pair of combo-box
 * indexes. It also declares private enums for thumbnail sizes, alignment and indicator kinds. None
 * of them has behaviour beyond storing values.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace WelriRa
{
    public partial class WelriRaWindow : Window, INotifyPropertyChanged, WelriRa.Actions.MainWindowActions.IActionHandler, IComponentResizeHandler
    {
        public delegate void UpdateProgressBarDelegate(double curPos);

        public enum VideoProfileTypes
        {
            /// <summary>
            /// Explicit values fix the integer that each profile converts to and from.
            /// </summary>
            FFMpeg = 0,
            DirectShow = 1,
            MediaFoundation = 2
        };

        public class AnalysisTabInfo
        {
            /// <summary>
            /// Holds the controls built for one analysis tab so later handlers can reach them.
            /// </summary>
            public Grid MainGrid { get; set; }
            public Dictionary<string, List<CheckBox>> InputsLapMap { get; set; }

            public GroupBox MapGroupBox { get; set; }
            public GroupBox PlotGroupBox { get; set; }
            public GroupBox ChartGroupBox;
            public ComboBox inputComboBox;
            public ComboBox columnComboBox;
            public ComboBox lapComboBox;
            public Slider slider;
            /// <summary>
            /// Starts false for a new tab.
            /// </summary>
            public bool analysisInitialized = false;
            public AnalysisTabInfo()
            {
            }

            /// <summary>
            /// Names used for the G-plot and map graphs.
            /// </summary>
            public const string PLOT_GRAPH_NAME = "G-Plot";
            public const string MAP_GRAPH_NAME = "Map";
        }

        public class ComboBoxState
        {
            /// <summary>
            /// Keeps a column index and a lap index together.
            /// </summary>
            public ComboBoxState(int columnIndex, int lapIndex)
            {
                this.ColumnIndex = columnIndex;
                this.LapIndex = lapIndex;
            }

            public int ColumnIndex { get; set; }
            public int LapIndex { get; set; }
        }

        private enum GaugeThumbSize
        {
            /// <summary>
            /// Declared in order, so SIZE_FULL is 0 and SIZE_50 is 4.
            /// </summary>
            SIZE_FULL,
            SIZE_150,
            SIZE_100,
            SIZE_75,
            SIZE_50,
        }

        private enum AlignmentHorizontal
        {
            Left,
            Center,
            Right,
        }

        private enum AlignmentVertical
        {
            Top,
            Center,
            Bottom,
        }

        private enum IndicatorType
        {
            /// <summary>
            /// Start, finish, or the distance between start and finish.
            /// </summary>
            Start,
            Finish,
            StartFinishDistance,
        }
    }
}
