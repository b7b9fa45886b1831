/*
 * Declares the main window's compile-time limits and intervals, the routed UI commands that menus
 * and key bindings can target, and the per-window state fields that its methods share. Only static
 * initialization runs here. Each command is built once, when the type is first used, from its menu
 * text, a command name, the window as owner type and, for most, a keyboard gesture. Every instance
 * field starts at its default, mostly false, null or zero, except for the few with explicit
 * initializers, such as the two-slot indicator array and the zero-valued counters.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

using Bitmap = System.Drawing.Bitmap;
using Point = System.Windows.Point;

namespace WelriRa
{
    /// <summary>
    /// Interaction logic for WelriRaWindow.xaml
    /// </summary>
    public partial class WelriRaWindow : Window, INotifyPropertyChanged, WelriRa.Actions.MainWindowActions.IActionHandler, IComponentResizeHandler
    {
        #region Constants
        /// <summary>
        /// A 1024 limit for both height and width, so the bound they set is square.
        /// </summary>
        private const int MAP_MAX_HEIGHT = 1024;
        private const int MAP_MAX_WIDTH = 1024;

        /// <summary>
        /// Both sizes are 16, so a dot is square; an Ellipse sized with them draws a circle.
        /// </summary>
        private const int DOT_WIDTH = 16;
        private const int DOT_HEIGHT = 16;

        /// <summary>
        /// Seek step in milliseconds; at 100, ten steps move one second.
        /// </summary>
        const int SEEK_AMOUNT = 100; // ms
        /// <summary>
        /// Expressed as a percentage, so 50 caps overscan at half of whatever size it is applied
        /// to.
        /// </summary>
        const int MAX_OVERSCAN_PERCENTAGE = 50;
        /// <summary>
        /// At 30 frames per second one frame lasts about 33 ms, so this 3 ms margin is well under a
        /// single frame.
        /// </summary>
        const int VIDEO_END_MARGIN = 3; // ms

        /// <summary>
        /// The 141.95 by 51 pair gives a width-to-height ratio of about 2.78.
        /// </summary>
        private const float BRIREDEX_LOGO_MIN_WIDTH = 141.95f;
        private const float BRIREDEX_LOGO_MIN_HEIGHT = 51;

        /// <summary>
        /// Public constants, so other types can match these exact strings, angle brackets and the
        /// hyphen in G-Force included.
        /// </summary>
        public const string MAP_COLUMN_NAME = "<Map>";
        public const string GPLOT_COLUMN_NAME = "<G-Force Plot>";

        /// <summary>
        /// Timer periods share one unit: the wizard flash at 500 fires once per five ticks of the
        /// timers at 100, and the license check at 60000 fires once per 600 of them.
        /// </summary>
        const int MAP_UPDATE_TIMER_INTERVAL = 100;
        const int MEDIA_PROPERTY_UPDATE_TIMER_INTERVAL = 100;
        const int WIZARD_ANIMATION_TIMER_INTERVAL = 100;
        const int WIZARD_FLASH_TIMER_INTERVAL = 500;
        /// <summary>
        /// A change of 20 per step, so a size change of 100 takes five steps.
        /// </summary>
        const int WIZARD_SIZE_CHANGE_AMOUNT = 20;
        const int TEST_WAIT_INTERVAL = 100;
        const int GAUGE_UPDATE_TIMER_INTERVAL = 100;
        const int LICENSE_CHECK_TIMER_INTERVAL = 60000;
        #endregion
        #region Commands
        /// <summary>
        /// The underscore in each text marks the menu access key, and the gesture collection, here
        /// Ctrl+F4, fires the command wherever a CommandBinding for it is in scope.
        /// </summary>
        public static RoutedUICommand CloseProjectCommand = new RoutedUICommand("_Close Project", "CloseProjectCommand", typeof(WelriRaWindow),
            new InputGestureCollection() { new KeyGesture(Key.F4, ModifierKeys.Control) });

        /// <summary>
        /// Modifiers combine with bitwise OR, so Control | Shift means both keys must be held with
        /// N.
        /// </summary>
        public static RoutedUICommand QuickProjectCreatorCommand = new RoutedUICommand("_Quick Project Creator...",
            "QuickProjectCreatorCommand", typeof(WelriRaWindow),
            new InputGestureCollection() { new KeyGesture(Key.N, ModifierKeys.Control | ModifierKeys.Shift) });

        public static RoutedUICommand SaveAsTemplateCommand = new RoutedUICommand("Save Project As _Template...", "SaveAsTemplateCommand", typeof(WelriRaWindow),
            new InputGestureCollection() { new KeyGesture(Key.S, ModifierKeys.Alt | ModifierKeys.Control) });

        public static RoutedUICommand MergeVideosCommand = new RoutedUICommand("_Merge Videos...", "MergeVideosCommand", typeof(WelriRaWindow),
            new InputGestureCollection() { new KeyGesture(Key.M, ModifierKeys.Control | ModifierKeys.Shift) });

        /// <summary>
        /// Three commands use C with different modifiers: Ctrl+Shift+C here, Ctrl+Alt+C for the
        /// image sequence and Alt+Shift+C for cloning a toolbox gauge, so the modifier set alone
        /// tells them apart.
        /// </summary>
        public static RoutedUICommand CreateVideoCommand = new RoutedUICommand("Create _Video...", "CreateVideoCommand", typeof(WelriRaWindow),
            new InputGestureCollection() { new KeyGesture(Key.C, ModifierKeys.Control | ModifierKeys.Shift) });

        public static RoutedUICommand CreateImageSequenceCommand = new RoutedUICommand("Create Gauge _Image Sequence...", "CreateImageSequenceCommand",
            typeof(WelriRaWindow),
            new InputGestureCollection() { new KeyGesture(Key.C, ModifierKeys.Alt | ModifierKeys.Control) });

        /// <summary>
        /// The three editor commands carry no gesture, so only a command source bound to them, such
        /// as a menu item, can invoke them.
        /// </summary>
        public static RoutedUICommand EditVideoProfilesCommand = new RoutedUICommand("Edit Video _Profiles...", "EditVideoProfilesCommand", typeof(WelriRaWindow));

        public static RoutedUICommand EditDataProfilesCommand = new RoutedUICommand("Edit _Data Profiles...", "EditDataProfilesCommand", typeof(WelriRaWindow));

        public static RoutedUICommand EditDataTypesCommand = new RoutedUICommand("Edit Data _Types...", "EditDataTypesCommand", typeof(WelriRaWindow));

        /// <summary>
        /// Escape with no modifier, so a bare key press raises deselection.
        /// </summary>
        public static RoutedUICommand DeselectAllCommand = new RoutedUICommand("De_select All", "DeselectAllCommand", typeof(WelriRaWindow),
            new InputGestureCollection() { new KeyGesture(Key.Escape) });

        /// <summary>
        /// Alt+S and Alt+E; the access letters S and E in the two texts match their shortcut keys.
        /// </summary>
        public static RoutedUICommand EditStartTitleCommand = new RoutedUICommand("Edit _Start Title...", "EditStartTitleCommand", typeof(WelriRaWindow),
            new InputGestureCollection() { new KeyGesture(Key.S, ModifierKeys.Alt) });
        public static RoutedUICommand EditEndCreditsCommand = new RoutedUICommand("Edit _End Credits...", "EditEndCreditsCommand", typeof(WelriRaWindow),
            new InputGestureCollection() { new KeyGesture(Key.E, ModifierKeys.Alt) });

        public static RoutedUICommand AddVideoCommand = new RoutedUICommand("Add _Video File to Project...", "AddVideoCommand", typeof(WelriRaWindow),
            new InputGestureCollection() { new KeyGesture(Key.V, ModifierKeys.Alt) });
        /// <summary>
        /// No gesture, so removing a video file needs an explicit menu or button action.
        /// </summary>
        public static RoutedUICommand RemoveVideoCommand = new RoutedUICommand("_Remove Video File from Project", "RemoveVideoCommand", typeof(WelriRaWindow));

        /// <summary>
        /// Alt+L, the same letter as the access key in the text.
        /// </summary>
        public static RoutedUICommand AddDataLoggerCommand = new RoutedUICommand("Add Data _Logger File to Project...", "AddDataLoggerCommand", typeof(WelriRaWindow),
            new InputGestureCollection() { new KeyGesture(Key.L, ModifierKeys.Alt) });
        public static RoutedUICommand RemoveDataLoggerCommand = new RoutedUICommand("Remove Data L_ogger(s) from Project", "RemoveDataLoggerCommand", typeof(WelriRaWindow));

        /// <summary>
        /// Alt+Return; in WPF Key.Return and Key.Enter are the same key value.
        /// </summary>
        public static RoutedUICommand EditGaugeInputsCommand = new RoutedUICommand("Edit Gauge _Input Assignments...", "EditGaugeInputsCommand", typeof(WelriRaWindow),
            new InputGestureCollection() { new KeyGesture(Key.Return, ModifierKeys.Alt) });
        /// <summary>
        /// Project-gauge commands pair Alt with a letter, while the toolbox-gauge commands further
        /// down add Shift to the same letters, as with C for clone and G for edit.
        /// </summary>
        public static RoutedUICommand CloneProjectGaugeCommand = new RoutedUICommand("Clo_ne Project Gauge...", "CloneProjectGaugeCommand", typeof(WelriRaWindow),
            new InputGestureCollection() { new KeyGesture(Key.C, ModifierKeys.Alt) });
        public static RoutedUICommand EditProjectGaugeCommand = new RoutedUICommand("Edit Project _Gauge...", "EditProjectGaugeCommand", typeof(WelriRaWindow),
            new InputGestureCollection() { new KeyGesture(Key.G, ModifierKeys.Alt) });

        /// <summary>
        /// Alt+Up steps backward and Ctrl+Alt+Up goes straight to the back; the Down arrow does the
        /// same toward the front.
        /// </summary>
        public static RoutedUICommand MoveGaugeBackwardCommand = new RoutedUICommand("Move Gauge _Backward", "MoveGaugeBackwardCommand", typeof(WelriRaWindow),
            new InputGestureCollection() { new KeyGesture(Key.Up, ModifierKeys.Alt) });
        public static RoutedUICommand MoveGaugeToBackCommand = new RoutedUICommand("Move Gauge to B_ack", "MoveGaugeToBackCommand", typeof(WelriRaWindow),
            new InputGestureCollection() { new KeyGesture(Key.Up, ModifierKeys.Alt | ModifierKeys.Control) });
        public static RoutedUICommand MoveGaugeForwardCommand = new RoutedUICommand("Move Gauge _Forward", "MoveGaugeForwardCommand", typeof(WelriRaWindow),
            new InputGestureCollection() { new KeyGesture(Key.Down, ModifierKeys.Alt) });
        public static RoutedUICommand MoveGaugeToFrontCommand = new RoutedUICommand("Move Gauge to Fron_t", "MoveGaugeToFrontCommand", typeof(WelriRaWindow),
            new InputGestureCollection() { new KeyGesture(Key.Down, ModifierKeys.Alt | ModifierKeys.Control) });
        /// <summary>
        /// No gesture for removal, unlike the neighbouring gauge commands.
        /// </summary>
        public static RoutedUICommand RemoveProjectGaugeCommand = new RoutedUICommand("Remo_ve Gauge(s) from Project", "RemoveProjectGaugeCommand", typeof(WelriRaWindow));
        public static RoutedUICommand CopyProjectGaugeToToolboxCommand = new RoutedUICommand("Copy Project Gauge to Toolbo_x...", "CopyProjectGaugeToToolboxCommand", typeof(WelriRaWindow),
            new InputGestureCollection() { new KeyGesture(Key.T, ModifierKeys.Alt) });

        /// <summary>
        /// None of the six align commands has a gesture; the horizontal and vertical centre
        /// commands share the text _Center and differ only by command name.
        /// </summary>
        public static RoutedUICommand AlignHorizontalLeftCommand = new RoutedUICommand("_Left", "AlignHorizontalLeftCommand", typeof(WelriRaWindow));
        public static RoutedUICommand AlignHorizontalCenterCommand = new RoutedUICommand("_Center", "AlignHorizontalCenterCommand", typeof(WelriRaWindow));
        public static RoutedUICommand AlignHorizontalRightCommand = new RoutedUICommand("_Right", "AlignHorizontalRightCommand", typeof(WelriRaWindow));

        public static RoutedUICommand AlignVerticalTopCommand = new RoutedUICommand("_Top", "AlignVerticalTopCommand", typeof(WelriRaWindow));
        public static RoutedUICommand AlignVerticalCenterCommand = new RoutedUICommand("_Center", "AlignVerticalCenterCommand", typeof(WelriRaWindow));
        public static RoutedUICommand AlignVerticalBottomCommand = new RoutedUICommand("_Bottom", "AlignVerticalBottomCommand", typeof(WelriRaWindow));

        /// <summary>
        /// Set start and finish both use Ctrl+Alt, with S and F as the letters.
        /// </summary>
        public static RoutedUICommand SetStartCommand = new RoutedUICommand("Set _Start", "SetStartCommand", typeof(WelriRaWindow),
            new InputGestureCollection() { new KeyGesture(Key.S, ModifierKeys.Alt | ModifierKeys.Control) });
        public static RoutedUICommand SetFinishCommand = new RoutedUICommand("Set _Finish", "SetFinishCommand", typeof(WelriRaWindow),
            new InputGestureCollection() { new KeyGesture(Key.F, ModifierKeys.Alt | ModifierKeys.Control) });

        /// <summary>
        /// Ctrl+Alt+T; the matching remove command has no gesture.
        /// </summary>
        public static RoutedUICommand AddSplitCommand = new RoutedUICommand("Add New Spli_t...", "AddSplitCommand", typeof(WelriRaWindow),
            new InputGestureCollection() { new KeyGesture(Key.T, ModifierKeys.Alt | ModifierKeys.Control) });
        public static RoutedUICommand RemoveSplitCommand = new RoutedUICommand("_Remove Split(s)...", "RemoveSplitCommand", typeof(WelriRaWindow));

        /// <summary>
        /// Toolbox-gauge commands use Alt+Shift with a letter.
        /// </summary>
        public static RoutedUICommand CopyGaugeToProjectCommand = new RoutedUICommand("Copy Gauge to _Project", "CopyGaugeToProjectCommand", typeof(WelriRaWindow),
            new InputGestureCollection() { new KeyGesture(Key.P, ModifierKeys.Alt | ModifierKeys.Shift) });
        public static RoutedUICommand CreateNewGaugeCommand = new RoutedUICommand("_Create a New Gauge...", "CreateNewGaugeCommand", typeof(WelriRaWindow),
            new InputGestureCollection() { new KeyGesture(Key.N, ModifierKeys.Alt | ModifierKeys.Shift) });
        public static RoutedUICommand CloneGaugeCommand = new RoutedUICommand("C_lone Gauge...", "CloneGaugeCommand", typeof(WelriRaWindow),
            new InputGestureCollection() { new KeyGesture(Key.C, ModifierKeys.Alt | ModifierKeys.Shift) });
        public static RoutedUICommand EditGaugeCommand = new RoutedUICommand("_Edit Gauge...", "EditGaugeCommand", typeof(WelriRaWindow),
            new InputGestureCollection() { new KeyGesture(Key.G, ModifierKeys.Alt | ModifierKeys.Shift) });
        public static RoutedUICommand RenameGaugeCommand = new RoutedUICommand("Re_name Gauge...", "RenameGaugeCommand", typeof(WelriRaWindow),
            new InputGestureCollection() { new KeyGesture(Key.N, ModifierKeys.Alt | ModifierKeys.Shift) });
        public static RoutedUICommand DeleteGaugeCommand = new RoutedUICommand("_Delete Gauge(s)", "DeleteGaugeCommand", typeof(WelriRaWindow));
        /// <summary>
        /// F5 with no modifier refreshes the toolbox.
        /// </summary>
        public static RoutedUICommand RefreshGaugeToolboxCommand = new RoutedUICommand("_Refresh Toolbox", "RefreshGaugeToolboxCommand", typeof(WelriRaWindow),
            new InputGestureCollection() { new KeyGesture(Key.F5) });
        #endregion

        #region Member Variables/Fields
        /// <summary>
        /// Two related flags, both false at start: one for a slider drag under way, one for the
        /// playback state when it began.
        /// </summary>
        private bool mediaSliderDragging = false;
        private bool mediaWasPlayingBeforeDrag = false;
        private bool wasInTitleTime = false;

        /// <summary>
        /// Null until assigned; a MemoryStream owns its buffer, so holding the reference keeps that
        /// buffer alive.
        /// </summary>
        private MemoryStream oldBitmapMemoryStream = null;

        /// <summary>
        /// Static, so every window instance shares one array of 16 brushes; the Brushes members are
        /// frozen and can be read from any thread.
        /// </summary>
        static Brush[] syncMapDotBrushes = { Brushes.Red, Brushes.Blue, Brushes.Green, Brushes.Orange, 
		Brushes.Violet, Brushes.YellowGreen, Brushes.Aqua, Brushes.Beige, Brushes.LightBlue,
		Brushes.Coral, Brushes.DarkMagenta, Brushes.DarkSeaGreen, Brushes.Gold, Brushes.IndianRed,
		Brushes.PeachPuff, Brushes.Teal };

        MemoryStream oldMapMemoryStream = null;

        private bool initializingSyncPane = false;
        private bool cancelFilterThread = false;

        /// <summary>
        /// Point resolves to System.Windows.Point through the alias above, so it holds double
        /// coordinates.
        /// </summary>
        private Point gaugeDragStartPoint;
        private bool clickedOnToolboxGauge = false;

        /// <summary>
        /// Kept as doubles, so dividing numerator by denominator does not truncate the way int
        /// division would.
        /// </summary>
        private double imageSequenceNumerator;
        private double imageSequenceDenominator;
        private double imageSequenceStartTime;
        private double imageSequenceEndTime;
        private string imageSequenceFilename;
        /// <summary>
        /// Integer pixel sizes for the image sequence, zero until set.
        /// </summary>
        private int imageSequenceWidth;
        private int imageSequenceHeight;
        private bool resizeStarted = false;

        private Brush oldStatusBarBackground;

        /// <summary>
        /// activatedAtLeastOnce belongs to each window, while inActionStack is public and static,
        /// so one value is shared by every instance and readable from other types.
        /// </summary>
        private bool activatedAtLeastOnce = false;
        public static bool inActionStack = false;


        bool fullyInitialized = false;

        bool wasSyncMapInitialized = false;
        bool mapTimeSliderDragging = false;

        /// <summary>
        /// Object references that stay null until assigned.
        /// </summary>
        Test test;
        RenderVideoMF renderMF;
        Project project;

        ProgressDialog progressDialog;

        /// <summary>
        /// Bitmap resolves to System.Drawing.Bitmap through the alias, a disposable GDI+ type,
        /// unlike the WPF brushes and shapes declared alongside it.
        /// </summary>
        Bitmap overlayBitmap;
        MapImage mapImage;

        /// <summary>
        /// GDI+ pens from System.Drawing, distinct from WPF brushes and also disposable; null until
        /// assigned.
        /// </summary>
        System.Drawing.Pen syncMapPen;
        System.Drawing.Pen syncMapPen2;


        #region Various Slider Adorners
        /// <summary>
        /// Each slider has its own adorner layer paired with a range adorner; the adorners are
        /// public, so other types can reach them.
        /// </summary>
        private System.Windows.Documents.AdornerLayer videoSliderAdornerLayer;
        public SliderRangeAdorner videoSliderAdorner;

        private System.Windows.Documents.AdornerLayer dataSliderAdornerLayer;
        public SliderRangeAdorner dataSliderAdorner;
        #endregion

        #region Gauge Drag-and-Drop support
        /// <summary>
        /// dragItemStartPositions is null until assigned; the three flags separate a mouse-down for
        /// an item drag, a mouse-down for a selection box and an active drag.
        /// </summary>
        Point dragStartPoint;
        Point[] dragItemStartPositions;
        bool dragIsMouseDown = false;
        bool selectionBoxDragIsMouseDown = false;
        bool dragIsDragging = false;
        #endregion

        /// <summary>
        /// mapPosIndicators is null until created, whereas startFinishIndicators is created with
        /// exactly two slots that hold null until filled.
        /// </summary>
        Ellipse[] mapPosIndicators;

        Ellipse[] startFinishIndicators = new Ellipse[2];

        /// <summary>
        /// Doubles that start at 0.
        /// </summary>
        double m_mapVerticalScrollChange;
        double m_mapHorizontalScrollChange;

        private SelectionBoxAdorner selectionBoxAdorner;
        private LogoSelectionBoxAdorner logoSelectionBoxAdorner;

        /// <summary>
        /// No initializer, so it starts false.
        /// </summary>
        bool oldNeedToSave;


        #region Window Event Handlers

        // Repeat button speedup variables
        bool showGrid = false;
        /// <summary>
        /// speedUpCount starts at zero, and new DateTime() equals DateTime.MinValue.
        /// </summary>
        int speedUpCount = 0;
        DateTime spinTimerIntervalChangeTime = new DateTime();
        bool updatingProjectGrid = false;
        #endregion

        /// <summary>
        /// Starts false.
        /// </summary>
        bool mediaTimerUpdateEventOccurring = false;
        #endregion

        #region Wizard Member Variables
        /// <summary>
        /// Null until a wizard is assigned; wizardClosing starts false.
        /// </summary>
        WelriRa.Help.HowToWizard currentWizard = null;
        bool wizardClosing = false;
        #endregion

        /// <summary>
        /// The index starts at 0, the default for int, alongside a false selection flag.
        /// </summary>
        int analysisTabIndex;
        bool analysisTabSelected = false;

        /// <summary>
        /// Three separate Thread fields, each null until assigned, so each worker can be held and
        /// checked on its own.
        /// </summary>
        Thread refreshGaugesWorker;
        Thread filterGaugesWorker;
        Thread imageSequenceWorker;
        bool cancelImageSequenceThread = false;

        /// <summary>
        /// videoAngle is a float starting at 0, next to a flag that starts false.
        /// </summary>
        bool rotateVideoChecked = false;
        float videoAngle = 0;

        /// <summary>
        /// Starts false.
        /// </summary>
        private bool gaugeToolboxRefreshing = false;
    }
}
