/*
 * Hosts a WPF window that edits one gauge. It works on a clone of the caller's Gauge, draws it by
 * regenerating a bitmap snapshot into gaugeImage, and shows its component tree as a flat, indented
 * list in componentsTree; that list's selection drives Component.Selected and an overlay
 * selectionBox. Mouse, keyboard, text-box and command handlers turn edits into Action objects,
 * which are either applied with Do or, when the edit already happened live, only recorded;
 * AddAction pushes them onto actionStack, which feeds undo, redo, the history list and the
 * unsaved-changes flag. Actions call back through the IActionHandler methods to refresh the
 * drawing and lists, and most edits also invoke gaugeChangeDelegate. Initialize must run before
 * the first activation, which restores docking, grid and guide settings and creates the adorners;
 * closing stores those settings again.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Documents;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System.ComponentModel;
using RectangleF = System.Drawing.RectangleF;

using WelriRa.Actions;
using WelriRa.Actions.GaugeDesignerActions;

namespace WelriRa
{
	public partial class GaugeDesigner : Window, INotifyPropertyChanged, IDisposable, Actions.GaugeDesignerActions.IActionHandler, IComponentResizeHandler
	{
	#region Statics
		/// <summary>
		/// Targets for AlignHorizontally; Left needs no calculation because the new box position
		/// starts at 0 and only Right and Center overwrite it.
		/// </summary>
		enum AlignmentHorizontal { Left, Center, Right }
		/// <summary>
		/// Targets for AlignVertically; Top likewise maps to y = 0.
		/// </summary>
		enum AlignmentVertical { Top, Center, Bottom }

		/// <summary>
		/// Labels for zoomComboBox, paired by index with zoomMultipliers; the two arrays must stay
		/// the same length because OnZoomIn bounds its index by zoomStrings while
		/// GaugeZoomMultiplier reads zoomMultipliers.
		/// </summary>
		static string[] zoomStrings;
		static double[] zoomMultipliers;
		/// <summary>
		/// Index of the 100% entry, which Initialize selects.
		/// </summary>
		static int defaultZoomIndex;

		/// <summary>
		/// Builds the zoom tables and every RoutedUICommand of the designer once per process; the
		/// underscore in each label marks the access key, and the gesture collections passed in
		/// give the commands their keyboard shortcuts. Commands built without a gesture collection,
		/// such as the align and remove commands, get no shortcut from here.
		/// </summary>
		static GaugeDesigner()
		{
            // Same length and order as zoomMultipliers; entry 2 is 100%.
            zoomStrings =		new string[] { "50%", "75%", "100%", "125%", "150%", "200%", "400%" };
			zoomMultipliers =	new double[] { 0.5,   0.75,  1,      1.25,   1.5,    2,      4};
			defaultZoomIndex = 2;

			InputGestureCollection saveGaugeAsImageGesture = new InputGestureCollection();
			saveGaugeAsImageGesture.Add(new KeyGesture(Key.S, ModifierKeys.Alt | ModifierKeys.Control));
			SaveGaugeAsImageCommand = new RoutedUICommand("Save Gauge As _Image...", "SaveGaugeAsImageCommand", typeof(GaugeDesigner), saveGaugeAsImageGesture);

			InputGestureCollection autoFitGestures = new InputGestureCollection();
			autoFitGestures.Add(new KeyGesture(Key.F, ModifierKeys.Alt | ModifierKeys.Control));
			AutoFitCommand = new RoutedUICommand("Auto _Fit...", "AutoFitCommand", typeof(GaugeDesigner), autoFitGestures);

			// Input commands use Ctrl+Alt chords, while the component commands below use Alt alone
			// with the same keys (I, Up, Down, Enter), so the two groups do not clash.
			InputGestureCollection addInputGestures = new InputGestureCollection();
			addInputGestures.Add(new KeyGesture(Key.I, ModifierKeys.Alt | ModifierKeys.Control));
			AddInputCommand = new RoutedUICommand("_Add Input...", "AddInputCommand", typeof(GaugeDesigner), addInputGestures);
			RemoveInputCommand = new RoutedUICommand("_Delete Input", "RemoveInputCommand", typeof(GaugeDesigner));

			InputGestureCollection upGestureCollection = new InputGestureCollection();
			upGestureCollection.Add(new KeyGesture(Key.Up, ModifierKeys.Alt | ModifierKeys.Control));
			MoveInputUpCommand = new RoutedUICommand("Move Input _Up", "MoveInputUpCommand", typeof(GaugeDesigner), upGestureCollection);

			InputGestureCollection downGestureCollection = new InputGestureCollection();
			downGestureCollection.Add(new KeyGesture(Key.Down, ModifierKeys.Alt | ModifierKeys.Control));
			MoveInputDownCommand = new RoutedUICommand("Move Input D_own", "MoveInputDownCommand", typeof(GaugeDesigner), downGestureCollection);

			InputGestureCollection editInputGestureCollection = new InputGestureCollection();
			editInputGestureCollection.Add(new KeyGesture(Key.Enter, ModifierKeys.Alt | ModifierKeys.Control));
			EditInputCommand = new RoutedUICommand("_Edit Input...", "EditInputCommand", typeof(GaugeDesigner), editInputGestureCollection);

			InputGestureCollection insertGestureCollection = new InputGestureCollection();
			insertGestureCollection.Add(new KeyGesture(Key.I, ModifierKeys.Alt));
			InsertCommand = new RoutedUICommand("_Insert New Component...", "InsertCommand", typeof(GaugeDesigner), insertGestureCollection);

			InputGestureCollection cloneGestureCollection = new InputGestureCollection();
			cloneGestureCollection.Add(new KeyGesture(Key.C, ModifierKeys.Alt));
			CloneCommand = new RoutedUICommand("_Clone Component", "CloneCommand", typeof(GaugeDesigner), cloneGestureCollection);

			InputGestureCollection upComponentGestureCollection = new InputGestureCollection();
			upComponentGestureCollection.Add(new KeyGesture(Key.Up, ModifierKeys.Alt));
			MoveComponentUpCommand = new RoutedUICommand("Move Component U_p", "MoveComponentUpCommand", typeof(GaugeDesigner), upComponentGestureCollection);

			InputGestureCollection downComponentGestureCollection = new InputGestureCollection();
			downComponentGestureCollection.Add(new KeyGesture(Key.Down, ModifierKeys.Alt));
			MoveComponentDownCommand = new RoutedUICommand("Move Component D_own", "MoveComponentDownCommand", typeof(GaugeDesigner), downComponentGestureCollection);

			InputGestureCollection inComponentGestureCollection = new InputGestureCollection();
			inComponentGestureCollection.Add(new KeyGesture(Key.Right, ModifierKeys.Alt));
			MoveComponentInCommand = new RoutedUICommand("Move Component I_n", "MoveComponentInCommand", typeof(GaugeDesigner), inComponentGestureCollection);

			InputGestureCollection outComponentGestureCollection = new InputGestureCollection();
			outComponentGestureCollection.Add(new KeyGesture(Key.Left, ModifierKeys.Alt));
			MoveComponentOutCommand = new RoutedUICommand("Move Component O_ut", "MoveComponentOutCommand", typeof(GaugeDesigner), outComponentGestureCollection);

			InputGestureCollection removeComponentGestureCollection = new InputGestureCollection();
			removeComponentGestureCollection.Add(new KeyGesture(Key.Enter, ModifierKeys.Alt));
			EditComponentCommand = new RoutedUICommand("_Edit Component Properties...", "EditComponentCommand", typeof(GaugeDesigner), removeComponentGestureCollection);
			RemoveComponentCommand = new RoutedUICommand("_Remove Component", "RemoveComponentCommand", typeof(GaugeDesigner));

			InputGestureCollection deselectAllGestures = new InputGestureCollection();
			deselectAllGestures.Add(new KeyGesture(Key.Escape));
			DeselectAllCommand = new RoutedUICommand("De_select All", "DeselectAllCommand", typeof(GaugeDesigner), deselectAllGestures);

			InputGestureCollection zoomInGestureCollection = new InputGestureCollection();
			// Key.Add and Key.Subtract are the numeric keypad plus and minus keys.
			zoomInGestureCollection.Add(new KeyGesture(Key.Add, ModifierKeys.Control));
			ZoomInCommand = new RoutedUICommand("Zoom _In", "ZoomInCommand", typeof(GaugeDesigner), zoomInGestureCollection);

			InputGestureCollection zoomOutGestureCollection = new InputGestureCollection();
			zoomOutGestureCollection.Add(new KeyGesture(Key.Subtract, ModifierKeys.Control));
			ZoomOutCommand = new RoutedUICommand("Zoom _Out", "ZoomOutCommand", typeof(GaugeDesigner), zoomOutGestureCollection);

			AlignHorizontalLeftCommand = new RoutedUICommand("_Left", "AlignHorizontalLeftCommand", typeof(GaugeDesigner));
			AlignHorizontalCenterCommand = new RoutedUICommand("_Center", "AlignHorizontalCenterCommand", typeof(GaugeDesigner));
			AlignHorizontalRightCommand = new RoutedUICommand("_Right", "AlignHorizontalRightCommand", typeof(GaugeDesigner));
			AlignVerticalTopCommand = new RoutedUICommand("_Top", "AlignVerticalTopCommand", typeof(GaugeDesigner));
			AlignVerticalCenterCommand = new RoutedUICommand("_Center", "AlignVerticalCenterCommand", typeof(GaugeDesigner));
			AlignVerticalBottomCommand = new RoutedUICommand("_Bottom", "AlignVerticalBottomCommand", typeof(GaugeDesigner));
		}

		public static System.Windows.Input.RoutedUICommand SaveGaugeAsImageCommand;
		public static System.Windows.Input.RoutedUICommand AutoFitCommand;
		public static System.Windows.Input.RoutedUICommand AddInputCommand;
		public static System.Windows.Input.RoutedUICommand RemoveInputCommand;
		public static System.Windows.Input.RoutedUICommand MoveInputUpCommand;
		public static System.Windows.Input.RoutedUICommand MoveInputDownCommand;
		public static System.Windows.Input.RoutedUICommand EditInputCommand;
		public static System.Windows.Input.RoutedUICommand InsertCommand;
		public static System.Windows.Input.RoutedUICommand CloneCommand;
		public static System.Windows.Input.RoutedUICommand MoveComponentUpCommand;
		public static System.Windows.Input.RoutedUICommand MoveComponentDownCommand;
		public static System.Windows.Input.RoutedUICommand MoveComponentInCommand;
		public static System.Windows.Input.RoutedUICommand MoveComponentOutCommand;
		public static System.Windows.Input.RoutedUICommand EditComponentCommand;
		public static System.Windows.Input.RoutedUICommand RemoveComponentCommand;
		public static System.Windows.Input.RoutedUICommand DeselectAllCommand;
        public static System.Windows.Input.RoutedUICommand ZoomInCommand;
        public static System.Windows.Input.RoutedUICommand ZoomOutCommand;
		public static System.Windows.Input.RoutedUICommand AlignHorizontalLeftCommand;
		public static System.Windows.Input.RoutedUICommand AlignHorizontalCenterCommand;
		public static System.Windows.Input.RoutedUICommand AlignHorizontalRightCommand;
		public static System.Windows.Input.RoutedUICommand AlignVerticalTopCommand;
		public static System.Windows.Input.RoutedUICommand AlignVerticalCenterCommand;
		public static System.Windows.Input.RoutedUICommand AlignVerticalBottomCommand;
	#endregion

	#region Private Member Variables
		/// <summary>
		/// Stream behind the bitmap now shown in gaugeImage; DrawGauge keeps it open until the next
		/// snapshot replaces it, then disposes it.
		/// </summary>
		private System.IO.MemoryStream oldBitmapMemoryStream = null;
		/// <summary>
		/// True from the first OnGaugeComponentsResized call of a resize gesture until
		/// OnGaugeComponentsResizingComplete, so the status bar background is saved only once per
		/// gesture.
		/// </summary>
		private bool resizeStarted = false;
		private Brush oldStatusBarBackground = null;

		private bool disposed = false;

		/// <summary>
		/// Working copy of the gauge; Initialize stores a clone of the caller's gauge, and
		/// OnNewCmdExecuted and SaveGaugeAs replace it with a fresh instance.
		/// </summary>
		private Gauge gauge;
        private Project project;
		/// <summary>
		/// Index into project.GaugeSettingsList; -1 when editing outside a project, in which case
		/// project is null and the index is not read.
		/// </summary>
		private int projectGaugeIndex = -1;

		public delegate void GaugeChangedDelegate(Gauge changedGauge);
		/// <summary>
		/// Invoked with the working gauge after most edits; it is called without a null check, so
		/// Initialize must receive a non-null delegate.
		/// </summary>
		GaugeChangedDelegate gaugeChangeDelegate = null;
        
		//  Needed for dragging a component in the gauge canvas
		private Point dragStartPoint;
		/// <summary>
		/// Positions of the selected components when a move drag starts, in
		/// componentsTree.SelectedItems order; DragMoved and DragFinished index it in that same
		/// order.
		/// </summary>
		private Point[] dragItemStartPositions;
		/// <summary>
		/// Set when a press on a component or on the selection box arms a move drag.
		/// </summary>
		private bool dragIsMouseDown = false;
		/// <summary>
		/// Set when a press on empty canvas arms a rubber-band selection.
		/// </summary>
		private bool selectionBoxDragIsMouseDown = false;
		/// <summary>
		/// Set once the pointer passes the system drag threshold; shared by both kinds of drag, so
		/// it says a drag is live while the two flags above say which kind.
		/// </summary>
		private bool dragIsDragging = false;
        
		// Needed for showing the gauge canvas grid.
		private bool showGrid = false;

		// Action:
		private ActionStack actionStack = new ActionStack();
		/// <summary>
		/// Raw dirty flag; the GaugeChanged property also compares the stack position with the save
		/// point.
		/// </summary>
		private bool gaugeChanged = false;
		/// <summary>
		/// Last effective GaugeChanged value shown in the title, so the title is rebuilt only when
		/// that value flips.
		/// </summary>
		private bool oldGaugeChanged = false;
		/// <summary>
		/// Created in the first OnActivated; UpdateGaugeUI uses it.
		/// </summary>
		GaugeResizeAdorner gaugeResizeAdorner = null;
		/// <summary>
		/// Created in the first OnActivated; UpdateComponentSelectionBox shows and hides it.
		/// </summary>
		SelectionBoxAdorner selectionBoxAdorner = null;

		public Gauge Gauge
		{
			get { return gauge; }
		}

        /// <summary>
        /// Extra column definitions that DockPane adds to lower layers so they reserve room for
        /// docked panes; a ColumnDefinition can belong to only one Grid, hence separate instances
        /// per layer, and the SharedSizeGroup name set in the constructor ties each to the matching
        /// pane column's width.
        /// </summary>
        ColumnDefinition column1CloneForLayer0 = null;
        ColumnDefinition column2CloneForLayer0 = null;
        ColumnDefinition column3CloneForLayer0 = null;

        ColumnDefinition column2CloneForLayer1 = null;
        ColumnDefinition column3CloneForLayer1 = null;

        ColumnDefinition column3CloneForLayer2 = null;

        /// <summary>
        /// Guards the one-time setup in OnActivated.
        /// </summary>
        bool activatedAtLeastOnce = false;

		/// <summary>
		/// Step per spin-button click, doubled by ConditionallySpeedUpTimer on every second
		/// speed-up.
		/// </summary>
		private int spinMultiplier = 1;
		/// <summary>
		/// Speed-ups since the spin button was pressed.
		/// </summary>
		private int speedUpCount = 0;
		/// <summary>
		/// When the repeat interval last changed; ConditionallySpeedUpTimer measures from here.
		/// </summary>
		private DateTime spinTimerIntervalChangeTime;

		/// <summary>
		/// -1 until zoomComboBox makes its first selection; OnZoomSelectionChanged uses that to
		/// recognise the initial selection, and GaugeZoomMultiplier must not be read while it is
		/// -1.
		/// </summary>
		private int zoomLevelIndex = -1;

		/// <summary>
		/// Non-null only while the thumbnail colour chooser is open;
		/// OnGaugeThumbnailBackgroundColorChanged uses it to tell live chooser edits from changes
		/// replayed by an action.
		/// </summary>
		private Property.ColorProperty gaugeThumbnailBackgroundColorProperty = null;

		/// <summary>
		/// Copy of the project gauge settings taken at the last successful SaveGauge.
		/// </summary>
		private GaugeSettings lastSaveGaugeSettings = null;

		#endregion

	#region Initialization

		/// <summary>
		/// The column clones are built once here, so DockPane and UndockPane add and remove the
		/// same instances every time. Ctrl+Shift+S is attached as a window input binding for
		/// ApplicationCommands.SaveAs.
		/// </summary>
		public GaugeDesigner()
		{
			InitializeComponent();

            column1CloneForLayer0 = new ColumnDefinition();
            column1CloneForLayer0.SharedSizeGroup = "column1";
            column2CloneForLayer0 = new ColumnDefinition();
            column2CloneForLayer0.SharedSizeGroup = "column2";
            column3CloneForLayer0 = new ColumnDefinition();
            column3CloneForLayer0.SharedSizeGroup = "column3";

            column2CloneForLayer1 = new ColumnDefinition();
            column2CloneForLayer1.SharedSizeGroup = "column2";
            column3CloneForLayer1 = new ColumnDefinition();
            column3CloneForLayer1.SharedSizeGroup = "column3";

            column3CloneForLayer2 = new ColumnDefinition();
            column3CloneForLayer2.SharedSizeGroup = "column3";

            InputBindings.Add(new KeyBinding(ApplicationCommands.SaveAs, new KeyGesture(Key.S, ModifierKeys.Control | ModifierKeys.Shift)));
		}

		/// <summary>
		/// Runs Dispose(false), which only marks the object disposed; the gauge is released only
		/// through an explicit Dispose.
		/// </summary>
		~GaugeDesigner()
		{
			Dispose(false);
		}

		/// <summary>
		/// Called from the first OnActivated. Panes saved as docked are made visible and docked,
		/// and the saved widths go to column 1 of each layer. ShowGrid and ShowGuides are set
		/// through their property setters, so the grid rectangle is toggled and the gauge is
		/// redrawn.
		/// </summary>
		private void RestoreSettings()
		{
			Settings.GaugeDesignerSettings gaugeDesignerSettings = Settings.ApplicationSettings.Singleton.GaugeDesignerSettings;
			gaugeDesignerSettings.RestoreWindowSettings(this);

            if (gaugeDesignerSettings.GaugeTabDocked)
            {
                layer1.Visibility = System.Windows.Visibility.Visible;
                DockPane(1);
            }

            if (gaugeDesignerSettings.ComponentsTabDocked)
            {
                layer2.Visibility = System.Windows.Visibility.Visible;
                DockPane(2);
            }

            if (gaugeDesignerSettings.HistoryTabDocked)
            {
                layer3.Visibility = System.Windows.Visibility.Visible;
                DockPane(3);
            }

			layer1.ColumnDefinitions[1].Width = new GridLength(gaugeDesignerSettings.GaugeTabWidth);
			layer2.ColumnDefinitions[1].Width = new GridLength(gaugeDesignerSettings.ComponentsTabWidth);
			layer3.ColumnDefinitions[1].Width = new GridLength(gaugeDesignerSettings.HistoryTabWidth);

			ShowGrid = gaugeDesignerSettings.ShowGrid;
			ShowGuides = gaugeDesignerSettings.ShowGuides;
		}

		/// <summary>
		/// Inverse of RestoreSettings: a pane counts as docked when its flyout button is collapsed,
		/// the convention DockPane and UndockPane keep.
		/// </summary>
		private void SaveSettings()
		{
			Settings.GaugeDesignerSettings gaugeDesignerSettings = Settings.ApplicationSettings.Singleton.GaugeDesignerSettings;
			gaugeDesignerSettings.StoreWindowSettings(this);

            gaugeDesignerSettings.GaugeTabDocked = pane1Button.Visibility == Visibility.Collapsed;
            gaugeDesignerSettings.ComponentsTabDocked = pane2Button.Visibility == Visibility.Collapsed;
            gaugeDesignerSettings.HistoryTabDocked = pane3Button.Visibility == Visibility.Collapsed;

			gaugeDesignerSettings.GaugeTabWidth = layer1.ColumnDefinitions[1].Width.Value;
			gaugeDesignerSettings.ComponentsTabWidth = layer2.ColumnDefinitions[1].Width.Value;
			gaugeDesignerSettings.HistoryTabWidth = layer3.ColumnDefinitions[1].Width.Value;

			gaugeDesignerSettings.ShowGrid = ShowGrid;
			gaugeDesignerSettings.ShowGuides = ShowGuides;
		}
		#endregion

		#region IDisposable Members

		/// <summary>
		/// Standard dispose pattern: releases the gauge and stops the finalizer from running.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Only an explicit Dispose (disposing true) releases the gauge; the disposed flag makes
		/// repeated calls do nothing.
		/// </summary>
		private void Dispose(bool disposing)
		{
            if (!this.disposed)
			{
				if (disposing && gauge != null)
				{
					gauge.Dispose();
					gauge = null;
				}
				disposed = true;
			}
		}

        #endregion

		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raised for computed properties such as CanUndo or HasASelection whenever the state
		/// behind them changes, so bindings re-read them.
		/// </summary>
		protected void OnPropertyChanged(string name)
		{
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(name));
			}
		}
		#endregion
        
		#region Drawing Functions / Misc Functions

		/// <summary>
		/// Overload for gauges outside a project: project is null and the index is -1.
		/// </summary>
		public void Initialize(Gauge gauge, GaugeChangedDelegate gaugeChangeDelegate, bool isNewGauge)
		{
			Initialize(gauge, gaugeChangeDelegate, isNewGauge, null, -1);
		}

		/// <summary>
		/// Must be called before the window is first activated. The gauge is cloned, so edits touch
		/// only the copy and reach the caller through gaugeChangeDelegate or saving. For project
		/// gauges the clone is configured with the project's settings and data loggers and given
		/// test input values. A read-only gauge has its files copied to a new temporary directory
		/// and the clone is pointed there, while IsReadOnly stays set, so CanSave stays false and
		/// saving has to go through SaveGaugeAs.
		/// </summary>
		public void Initialize(Gauge gauge, GaugeChangedDelegate gaugeChangeDelegate, bool isNewGauge, Project project, int projectGaugeIndex)
		{
			this.gaugeChangeDelegate = gaugeChangeDelegate;
			this.gauge = (Gauge)gauge.Clone();
			this.projectGaugeIndex = projectGaugeIndex;
			this.project = project;

			if (this.project != null)
			{
				this.gauge.Configure(this.project.GaugeSettingsList[this.projectGaugeIndex], project.DataLoggerList);
				this.gauge.InitializeTestValues(this.gauge.Inputs, project.DataLoggerList);
			}

			if (this.gauge.IsReadOnly)
			{
				// make a writable temp copy
				
				Random random = new Random();
				
				string tempGaugeName = null;
				string tempGaugeDir = null;
				DirectoryInfo tempGaugeInfo = null;

				do
				{
					// Tries random names until one has no existing directory, so an earlier temp
					// copy is never reused.
					tempGaugeName = "TempGauge" + random.Next();
					tempGaugeDir = Path.Combine(Settings.ApplicationSettings.Singleton.TempDir, tempGaugeName);
					tempGaugeInfo = new DirectoryInfo(tempGaugeDir);
				}
				while (tempGaugeInfo.Exists);

				try
				{
					tempGaugeInfo.Create();
				}
				catch (Exception exc)
				{
					throw new Exception("Could not create temp dir '" + tempGaugeDir + "' for editting a read-only gauge: " + exc);
				}

				// Files come from the original gauge's directory; only after copying is the clone
				// redirected to the temp copy.
				GaugeManager.CopyGaugeFiles(gauge.GaugeDir, tempGaugeDir);

				this.gauge.GaugeDir = tempGaugeDir;
			}

			// These assignments happen before DataContext is set below, so the TextChanged
			// handlers return at their DataContext check and record no actions.
			gaugeWidthTextBox.Text = this.gauge.Width.ToString();
			gaugeHeightTextBox.Text = this.gauge.Height.ToString();
			gaugeTransparencyTextBox.Text = this.gauge.Transparency.ToString();
			gaugeRotationTextBox.Text = this.gauge.GaugeRotation.ToString();

			DataContext = this;
			canvasGridRect.DataContext = canvas;

			GenerateComponentItems();

			// Setting the index raises OnZoomSelectionChanged, which sets zoomLevelIndex and sizes
			// gaugeViewBox.
			zoomComboBox.SelectedIndex = GaugeDesigner.defaultZoomIndex;
            
			DrawGauge();

			if (isNewGauge)
			{
				statusText.Text = "Set up your gauge inputs (if applicable), and then add some components.";
			}
			else
			{
				statusText.Text = "Edit your gauge.";
			}
		}

		/// <summary>
		/// Reconfigures the gauge and renders a fresh snapshot into gaugeImage; nearly every edit
		/// path ends here. For project gauges a copy of the project's settings with X and Y set to
		/// 0 is used, leaving the project's own entry untouched. The canvas is sized to the gauge
		/// and laid out before GenerateThumbnail runs.
		/// </summary>
		public void DrawGauge()
		{
			GaugeSettings gaugeSettings = null;
			IList<DataProfile> dataLogProfileList = null;
			if (project != null)
			{
				gaugeSettings = new GaugeSettings(project.GaugeSettingsList[this.projectGaugeIndex]);
				gaugeSettings.X = 0;
				gaugeSettings.Y = 0;
				dataLogProfileList = project.DataLoggerList;
			}
			gauge.Configure(gaugeSettings, dataLogProfileList);
            
			canvas.Width = gauge.Width;
			canvas.Height = gauge.Height;
            
			// need to force a layout update before we take a snapshot image of the gauge
			canvasBorder.UpdateLayout();

			BitmapSource bitmap = null;
			System.IO.MemoryStream bitmapMemoryStream = null;

			gauge.GenerateThumbnail(gaugeSettings, dataLogProfileList, out bitmap, out bitmapMemoryStream);

			// The new image is shown before the old stream is disposed, so gaugeImage never points
			// at a bitmap whose stream is closed.
			gaugeImage.Source = bitmap;

			// Do this in case an exception was thrown while creating the last 
			// bitmap.  This is the "correct" order in front of the other stuff,
			// but it doesn't matter because exceptions aside we are single threaded.
			if (oldBitmapMemoryStream != null)
			{
				oldBitmapMemoryStream.Dispose();
			}
			oldBitmapMemoryStream = bitmapMemoryStream;
		}

		/// <summary>
		/// Callback handed to PropertyWindow and also called after a cancelled edit: refreshes the
		/// selected item's label, the drawing and the selection box, then notifies the caller. It
		/// assumes componentsTree has a selected item, which OnEditComponent ensures by requiring a
		/// single selection.
		/// </summary>
		public void GaugePropsUpdated()
		{
			((ComponentItem)componentsTree.SelectedItem).UpdateTag();
			DrawGauge();
			
			UpdateComponentSelectionBox();

			gaugeChangeDelegate(this.gauge);
		}

		/// <summary>
		/// Builds titles such as "Gauge Designer - Speed (Read Only)*"; read-only takes precedence
		/// over project gauge, and the asterisk follows the effective GaugeChanged value.
		/// </summary>
		private void SetWindowTitle()
		{
			Title = "Gauge Designer - " + gauge.Name;
			if (gauge.IsReadOnly)
			{
				Title += " (Read Only)";
			}
			else if (gauge.IsProjectGauge)
			{
				Title += " (Project Gauge)";
			}
			
			if (GaugeChanged)
			{
				Title += "*";
			}
		}

		/// <summary>
		/// Pushes gauge-level values to the text boxes and resizes the view box for the current
		/// zoom, e.g. a 400 x 200 gauge at 150% gives 600 x 300. Writing the text boxes re-enters
		/// their TextChanged handlers, but the property setters compare with the current value
		/// before creating an action. It uses gaugeResizeAdorner, so it is valid only after the
		/// first activation.
		/// </summary>
		private void UpdateGaugeUI()
		{
			gaugeWidthTextBox.Text = gauge.Width.ToString();
			gaugeHeightTextBox.Text = gauge.Height.ToString();
			gaugeTransparencyTextBox.Text = gauge.Transparency.ToString();
			gaugeRotationTextBox.Text = gauge.GaugeRotation.ToString();

            double zoomMultiplier = GaugeZoomMultiplier;
            gaugeViewBox.Width = gauge.Width * zoomMultiplier;
            gaugeViewBox.Height = gauge.Height * zoomMultiplier;
            canvasBorder.UpdateLayout();

			gaugeResizeAdorner.AdjustAdorners();
            
			DrawGauge();

			OnPropertyChanged("GaugeWidth");
			OnPropertyChanged("GaugeHeight");

			gaugeChangeDelegate(this.gauge);
		}

		/// <summary>
		/// Window setup that needs the window shown runs only on the first activation.
		/// </summary>
		protected override void OnActivated(EventArgs e)
		{
			base.OnActivated(e);

			if (!activatedAtLeastOnce)
			{
				activatedAtLeastOnce = true;

				RestoreSettings();

				// Do after RestoreSettings() finishes because RestoreSettings() sets these flags programmatically.
				SetWindowTitle();

				// GetAdornerLayer walks up the visual tree, which is in place by activation;
				// UpdateComponentSelectionBox and UpdateGaugeUI rely on these adorners from now
				// on.
				gaugeResizeAdorner = new GaugeResizeAdorner(this, canvasBorder);
				AdornerLayer.GetAdornerLayer(canvas).Add(gaugeResizeAdorner);

				selectionBoxAdorner = new SelectionBoxAdorner(this, selectionBox, false);
				AdornerLayer.GetAdornerLayer(selectionBox).Add(selectionBoxAdorner);
			}
		}

		/// <summary>
		/// Losing focus in the middle of a drag cancels it, so positions or the rubber band revert
		/// and mouse capture is released.
		/// </summary>
		protected override void OnDeactivated(EventArgs e)
		{
			base.OnDeactivated(e);

			if (dragIsDragging)
			{
				if (selectionBoxDragIsMouseDown)
				{
					SelectionBoxDragFinished(true);
				}
				else
				{
					DragFinished(true);
				}
			}
		}

		/// <summary>
		/// CheckGaugeSave may prompt and cancel the close; window settings are stored either way.
		/// </summary>
		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			base.OnClosing(e);
			if (!CheckGaugeSave())
			{
				e.Cancel = true;
			}
			SaveSettings();
		}
		
		/// <summary>
		/// Keeps inputs and components from being selected at once, so Delete and CanDelete act on
		/// one list; passing null clears both lists.
		/// </summary>
		private void UnSelectAllExcept(ListBox listBox)
		{
			if (listBox != inputsListBox)
			{
				inputsListBox.UnselectAll();
			}

			if (listBox != componentsTree)
			{
				componentsTree.UnselectAll();
			}
		}

		#endregion

        #region Main File Cmd Event Handlers

		/// <summary>
		/// Order matters: unsaved changes are offered for saving first, the name dialog and
		/// CreateGaugeDir may still abort, and only then is the current gauge disposed. The new
		/// gauge is saved and registered at once, and the history is cleared with both dirty flags
		/// reset, so the title shows no asterisk.
		/// </summary>
		private void OnNewCmdExecuted(Object target, ExecutedRoutedEventArgs e)
        {
			try
			{
				if (!IsNotProjectGauge)		// can't create a new gauge from a project gauge
				{
					return;
				}

				if (!CheckGaugeSave())
				{
					return;
				}

				GaugeNameDialog dialog = new GaugeNameDialog(GaugeNameDialog.DialogMode.NewGauge);
				dialog.ShowDialog();
				if (dialog.Cancelled)
				{
					return;
				}

				if (!GaugeManager.Singleton.CreateGaugeDir(dialog.GaugeName))
				{
					return;
				}

				if (gauge != null)
				{
					gauge.Dispose();
					gauge = null;
				}
				gauge = new Gauge();
				gauge.SetDefaults();
				gauge.Name = dialog.GaugeName;
                gauge.GaugeDir = Path.Combine(GaugeManager.Singleton.GaugeRootDir, gauge.Name);
                gauge.Save();
				GaugeManager.Singleton.AddGauge(gauge.Name);
                
				gaugeChanged = oldGaugeChanged = false;
				actionStack.Clear();

				UpdateGaugeUI();
				SetWindowTitle();

				GenerateComponentItems();

				OnPropertyChanged("CanSave");
			}
			catch (System.Exception exc)
			{
				System.Windows.Forms.MessageBox.Show("Error saving gauge: " + exc.Message);
				System.Diagnostics.Trace.WriteLine(exc.StackTrace);
			}
        }

		/// <summary>
		/// Ignored for read-only gauges, which can only be saved under a new name.
		/// </summary>
		private void OnSaveCmdExecuted(Object target, ExecutedRoutedEventArgs e)
        {
			try
			{
				if (!CanSave)
				{
					return;
				}

				SaveGauge();
			}
			catch (System.Exception exc)
			{
				System.Windows.Forms.MessageBox.Show("Error saving gauge: " + exc.Message);
				System.Diagnostics.Trace.WriteLine(exc.StackTrace);
			}
        }

        /// <summary>
        /// Project gauges cannot be saved under another name.
        /// </summary>
        private void OnSaveAsCmdExecuted(Object target, ExecutedRoutedEventArgs e)
        {
			try
			{
				if (!IsNotProjectGauge)		// can't save as gauge from a project gauge
				{
					return;
				}

				SaveGaugeAs();
			}
			catch (System.Exception exc)
			{
				System.Windows.Forms.MessageBox.Show("Error saving gauge: " + exc.Message);
				System.Diagnostics.Trace.WriteLine(exc.StackTrace);
			}
        }

        /// <summary>
        /// Close goes through OnClosing, which may ask to save and cancel.
        /// </summary>
        private void OnCloseCmdExecuted(Object target, ExecutedRoutedEventArgs e)
        {
			try
			{
				this.Close();
			}
			catch (System.Exception exc)
			{
				System.Windows.Forms.MessageBox.Show("Error closing gauge: " + exc.Message);
				System.Diagnostics.Trace.WriteLine(exc.StackTrace);
			}
        }

        /// <summary>
        /// Encodes the last snapshot produced by DrawGauge; the encoder is picked by the file
        /// extension, compared ignoring case, so "GAUGE.PNG" works, while any other extension,
        /// including ".jpeg", is rejected with a message.
        /// </summary>
        private void OnSaveGaugeAsImage(Object target, ExecutedRoutedEventArgs e)
        {
			try
			{
				System.Windows.Forms.SaveFileDialog dialog = new System.Windows.Forms.SaveFileDialog();
				dialog.Title = "Save Gauge As Image";
				dialog.Filter = "PNG (*.png)|*.png|Bitmap (*.bmp)|*.bmp|JPEG (*.jpg)|*.jpg";
				dialog.DefaultExt = "png";

				if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				{
					BitmapEncoder encoder = null;
					FileInfo info = new FileInfo(dialog.FileName);
					if (info.Extension.Equals(".png", StringComparison.CurrentCultureIgnoreCase))
					{
						encoder = new PngBitmapEncoder();
					}
					else if (info.Extension.Equals(".bmp", StringComparison.CurrentCultureIgnoreCase))
					{
						encoder = new BmpBitmapEncoder();
					}
					else if (info.Extension.Equals(".jpg", StringComparison.CurrentCultureIgnoreCase))
					{
						encoder = new JpegBitmapEncoder();
					}
					else
					{
						System.Windows.MessageBox.Show("Unsupported file type \"" + info.Extension + "\".\nMust be PNG, BMP, or JPG.", "File Extension Error", MessageBoxButton.OK, MessageBoxImage.Error);
						return;
					}

					// gaugeImage.Source is the BitmapSource that DrawGauge set.
					encoder.Frames.Add(BitmapFrame.Create((BitmapSource) gaugeImage.Source));

					using (System.IO.Stream stream = System.IO.File.Create(dialog.FileName))
					{
						encoder.Save(stream);
					}
				}
			}
			catch (System.Exception exc)
			{
				System.Windows.Forms.MessageBox.Show("Error saving gauge as image: " + exc.Message);
				System.Diagnostics.Trace.WriteLine(exc.StackTrace);
			}
        }

        private void OnUndoCmdExecuted(Object target, ExecutedRoutedEventArgs e)
        {
			try
			{
				Undo();
			}
			catch (System.Exception exc)
			{
				System.Windows.Forms.MessageBox.Show("Undo failed: " + exc.Message);
				System.Diagnostics.Trace.WriteLine(exc.StackTrace);
			}
        }

        private void OnRedoCmdExecuted(Object target, ExecutedRoutedEventArgs e)
        {
			try
			{
				Redo();
			}
			catch (System.Exception exc)
			{
				System.Windows.Forms.MessageBox.Show("Redo failed: " + exc.Message);
				System.Diagnostics.Trace.WriteLine(exc.StackTrace);
			}
        }

        /// <summary>
        /// Inputs take precedence: when an input is selected the component list is not consulted,
        /// though UnSelectAllExcept normally leaves only one list selected.
        /// </summary>
        private void OnDeleteCmdExecuted(Object target, ExecutedRoutedEventArgs e)
        {
			try
			{
				if (inputsListBox.SelectedIndex != -1)
				{
					OnRemoveInput(null, null);
				}
				else if (componentsTree.SelectedIndex != -1)
				{
					OnRemoveComponent(null, null);
				}
			}
			catch (System.Exception exc)
			{
				System.Windows.Forms.MessageBox.Show("Delete failed: " + exc.Message);
				System.Diagnostics.Trace.WriteLine(exc.StackTrace);
			}
        }
        #endregion

		#region Cmd for Align Component(s)

		/// <summary>
		/// Aligns the selection box, the bounding box of the selected components, to the gauge's
		/// left edge, centre or right edge, and moves every selected top-level component by that
		/// one offset, so their layout relative to each other is kept. Example: gauge width 300 and
		/// a box of width 100 at left 40; centring gives 150 - 50 = 100, an offset of 60. The int
		/// casts truncate, so 150.5 - 50 becomes 100.
		/// </summary>
		private void AlignHorizontally(AlignmentHorizontal alignment)
		{
			try
			{
				if (componentsTree.SelectedItems.Count == 0)
				{
					return;
				}

				int selectionBoxNewX = 0;
				if (alignment == AlignmentHorizontal.Right)
				{
					selectionBoxNewX = (int) (gauge.Width - selectionBox.Width);
				}
				else if (alignment == AlignmentHorizontal.Center)
				{
					selectionBoxNewX = (int) (gauge.Width / 2 - selectionBox.Width / 2);
				}

				// Where to move selected components (selection box is position relative to gauge)
				double selectionBoxLeft = Canvas.GetLeft(selectionBox);
				int xDirection = (int) (selectionBoxNewX - selectionBoxLeft);
                
				MoveAction action = new MoveAction(this, xDirection, 0);
				action.BlockAggregation();

				// Can't add ComponentItem here because what the view tree considers
				// to be top-level components, the SelectedComponents and hence, AddMovedComponent() consider 
				// to be child components.  Problem -- we don't want to move
				// child components separately from the parent
				foreach(ComponentItem item in componentsTree.SelectedItems)
				{
					if (!item.Component.HasASelectedParent)
					{
						action.AddMovedComponent(item.Component.TreeIndex);
					}
				}

				// Unlike drag and arrow-key moves, nothing has moved yet, so Do applies the offset
				// before the action is recorded.
				action.Do();
				AddAction(action);
			}
			catch (System.Exception exc)
			{
				System.Windows.Forms.MessageBox.Show("Horizontal Alignment " + alignment + " failed: " + exc.Message);
				System.Diagnostics.Trace.WriteLine(exc.StackTrace);
			}
		}

		private void OnAlignHorizontalLeft(Object target, ExecutedRoutedEventArgs e)
		{
			AlignHorizontally(AlignmentHorizontal.Left);
		}

		private void OnAlignHorizontalCenter(Object target, ExecutedRoutedEventArgs e)
		{
			AlignHorizontally(AlignmentHorizontal.Center);
		}

		private void OnAlignHorizontalRight(Object target, ExecutedRoutedEventArgs e)
		{
			AlignHorizontally(AlignmentHorizontal.Right);
		}

		/// <summary>
		/// Vertical twin of AlignHorizontally; e.g. gauge height 200 and a box of height 60 at top
		/// 10 aligned to the bottom gives 140, an offset of 130.
		/// </summary>
		private void AlignVertically(AlignmentVertical alignment)
		{
			try
			{
				if (componentsTree.SelectedItems.Count == 0)
				{
					return;
				}

				int selectionBoxNewY = 0;
				if (alignment == AlignmentVertical.Bottom)
				{
					selectionBoxNewY = (int) (gauge.Height - selectionBox.Height);
				}
				else if (alignment == AlignmentVertical.Center)
				{
					selectionBoxNewY = (int) (gauge.Height / 2 - selectionBox.Height / 2);
				}

				// Where to move selected components (selection box is position relative to gauge)
				double selectionBoxTop = Canvas.GetTop(selectionBox);
				int yDirection = (int) (selectionBoxNewY - selectionBoxTop);
                
				MoveAction action = new MoveAction(this, 0, yDirection);
				action.BlockAggregation();

				// Can't add ComponentItem here because what the view tree considers
				// to be top-level components, the SelectedComponents and hence, AddMovedComponent() consider 
				// to be child components.  Problem -- we don't want to move
				// child components separately from the parent
				foreach(ComponentItem item in componentsTree.SelectedItems)
				{
					if (!item.Component.HasASelectedParent)
					{
						action.AddMovedComponent(item.Component.TreeIndex);
					}
				}

				action.Do();
				AddAction(action);
			}
			catch (System.Exception exc)
			{
				System.Windows.Forms.MessageBox.Show("Vertical Alignment " + alignment + " failed: " + exc.Message);
				System.Diagnostics.Trace.WriteLine(exc.StackTrace);
			}
		}

		private void OnAlignVerticalTop(Object target, ExecutedRoutedEventArgs e)
		{
			AlignVertically(AlignmentVertical.Top);
		}

		private void OnAlignVerticalCenter(Object target, ExecutedRoutedEventArgs e)
		{
			AlignVertically(AlignmentVertical.Center);
		}

		private void OnAlignVerticalBottom(Object target, ExecutedRoutedEventArgs e)
		{
			AlignVertically(AlignmentVertical.Bottom);
		}
		#endregion

		#region Mouse Event Handlers
    
		/// <summary>
		/// Mirrors the list selection into Component.Selected, which GenerateChildComponentItems
		/// reads to restore the selection after a rebuild. During a rubber-band drag the redraw and
		/// notifications are skipped, because SelectionBoxDragFinished changes the selection many
		/// times and then refreshes once.
		/// </summary>
		private void OnComponentSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Also set items as deselected
			foreach(ComponentItem item in e.RemovedItems)
			{
				item.Component.Selected = false;
			}

			// also set items as selected
			foreach(ComponentItem item in e.AddedItems)
			{
				item.Component.Selected = true;
			}

			if (!selectionBoxDragIsMouseDown)
			{
				DrawGauge();
				UpdateComponentSelectionBox();
				OnPropertyChanged("HasASelection");
				OnPropertyChanged("HasASingleSelection");
				OnPropertyChanged("HasASingleSelectionOrNone");
                OnPropertyChanged("CanDelete");
                // The inputs list is cleared only when a component is now selected; the clearing
                // raises the inputs handler, which finds nothing selected there and so does not
                // clear back.
                if (this.componentsTree.SelectedIndex != -1)
                {
                    this.UnSelectAllExcept(this.componentsTree);
                }
			}
		}

		/**
		 * Since component selection is implemented using just simple, plain ListBox,
		 * we can't easily cancel the second click in a double-click.  We need to cancel it
		 * in order to avoid un-selecting multiple selections if the user double-clicks.
		 */
		private void OnLeftButtonDownOnComponent(Object target, MouseButtonEventArgs e)
		{
			// The second click of a double-click opens the property editor; OnEditComponent does
			// nothing unless exactly one component is selected.
			if (e.ClickCount == 2 && e.OriginalSource != this)
			{
				OnEditComponent(null, null);
			}
		}
		#endregion

		#region Cmd Helper Functions

		/// <summary>
		/// Linear search of the flat list by reference; index is the list position, or -1 with item
		/// null when the component has no item, as for the gauge root, which
		/// GenerateChildComponentItems never lists.
		/// </summary>
		private void FindItemFor(Component component, out ComponentItem item, out int index)
		{
			item = null;
			index = 0;
			foreach (ComponentItem itemTmp in componentsTree.Items)
			{
				if (itemTmp.Component == component)
				{
					item = itemTmp;
					return;
				}
				index++;
			}
			index = -1;
		}

		/// <summary>
		/// Reads the live keyboard state, not the event: Ctrl adds to the selection, Shift removes
		/// an already selected component.
		/// </summary>
		private void CheckSelectionModifierKeys(out bool addMode, out bool addSubMode)
		{
			addMode = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
			addSubMode = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
		}
		
		/// <summary>
		/// Applies one click to the selection. Without modifiers a click on an unselected component
		/// replaces the selection, Ctrl adds it, Shift removes it if already selected and otherwise
		/// adds it; a click on a selected component without Shift keeps everything, so a drag of
		/// the whole selection can start. A null component clears the selection only without
		/// modifiers. addOverride forces add mode, which the rubber band uses so each found
		/// component joins the selection instead of replacing it.
		/// </summary>
		private void ClickedOnComponent(Component component, bool addOverride, bool addMode, bool addSubMode)
		{
			if (addOverride)
			{
				addMode = true;
			}

			if (component == null)
			{
				// Deselect all
				if (!addMode && !addSubMode) 
				{
					componentsTree.SelectedItems.Clear();
				}
			}
			else
			{
				ComponentItem clickedOnComponentItem = null;
				int index = -1;
				FindItemFor(component, out clickedOnComponentItem, out index);

				if (componentsTree.SelectedItems.Contains(clickedOnComponentItem)) // already selected
				{
					// Deselect it?
					if (addSubMode)
					{
						componentsTree.SelectedItems.Remove(clickedOnComponentItem);
					}
					else
					{
						// Keey it selected
					}
				}
				else
				{
					// Deselect all others?
					if (!addMode && !addSubMode) 
					{
						componentsTree.SelectedItems.Clear();
					}
					
					// Select this one
					componentsTree.SelectedItems.Add(clickedOnComponentItem);
				}
			}
		}

		/// <summary>
		/// Hit test in canvas coordinates; System.Drawing.RectangleF.Contains includes the left and
		/// top edges and excludes the right and bottom ones. A hidden box, meaning nothing is
		/// selected, never counts.
		/// </summary>
		private bool ClickedOnSelectionBox(float clickX, float clickY)
		{
			if (selectionBox.Visibility == Visibility.Hidden)
			{
				return false;
			}

			RectangleF selectionRectangle = new RectangleF((float) Canvas.GetLeft(selectionBox), (float) Canvas.GetTop(selectionBox), (float) selectionBox.Width, (float) selectionBox.Height);

			return selectionRectangle.Contains(clickX, clickY);
		}

		/// <summary>
		/// Runs in the preview phase for presses on the gauge snapshot and decides what the press
		/// starts: inside the selection box without modifiers it arms a move of the whole
		/// selection; on a component it updates the selection and arms a move; on empty canvas it
		/// arms a rubber band. Arming only records the start point and captures the mouse; the drag
		/// begins in OnPreviewMouseMove once the pointer passes the system threshold.
		/// </summary>
		private void OnPreviewLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (e.Source == gaugeImage)
			{
				bool addMode = false;
				bool addSubMode = false;
				CheckSelectionModifierKeys(out addMode, out addSubMode);

				Point clickedPoint = e.GetPosition(canvas);

				if (!addMode && !addSubMode && ClickedOnSelectionBox((float) clickedPoint.X, (float) clickedPoint.Y))
				{
					// A double-click returns before arming, so the second press does not start a
					// move.
					if (e.ClickCount == 2)
					{
						if (HasASingleSelection)
						{
							OnEditComponent(null, null);
						}
						e.Handled = true;
						canvas.Focus();
						return;
					}
					dragIsMouseDown = true;
					dragStartPoint = e.GetPosition(canvas);
					canvas.CaptureMouse();
				}
				else
				{
					Component componentAtClickedPoint = gauge.FindChildComponent(0, 0, (float) clickedPoint.X, (float) clickedPoint.Y);
					ClickedOnComponent(componentAtClickedPoint, false, addMode, addSubMode);
					if (componentAtClickedPoint != null)
					{
						// Figure out how to start the move related stuff
						dragIsMouseDown = true;
						dragStartPoint = e.GetPosition(canvas);
						canvas.CaptureMouse();
					}
					else
					{
						// Start drawing the selection box related stuff
						selectionBoxDragIsMouseDown = true;
						dragStartPoint = e.GetPosition(canvas);
						canvas.CaptureMouse();
					}
				}
				// Marking the press handled keeps it from routing further once the canvas has
				// taken it.
				e.Handled = true;
				canvas.Focus();
			}
		}

		/// <summary>
		/// A press stays a click until the pointer moves past SystemParameters' minimum drag
		/// distance on either axis; the event that crosses it both starts the drag and applies its
		/// first update.
		/// </summary>
		private void OnPreviewMouseMove(object sender, MouseEventArgs e)
		{
			if (dragIsMouseDown)
			{
				if (!dragIsDragging)
				{
					Point clickedPoint = e.GetPosition(canvas);
					if (Math.Abs(clickedPoint.X - dragStartPoint.X) > SystemParameters.MinimumHorizontalDragDistance ||
						Math.Abs(clickedPoint.Y - dragStartPoint.Y) > SystemParameters.MinimumVerticalDragDistance)
					{
						DragStarted();
					}
				}
				if (dragIsDragging)
				{
					DragMoved();
				}
			}
			else if (selectionBoxDragIsMouseDown)
			{
				if (!dragIsDragging)
				{
					Point clickedPoint = e.GetPosition(canvas);
					if (Math.Abs(clickedPoint.X - dragStartPoint.X) > SystemParameters.MinimumHorizontalDragDistance ||
						Math.Abs(clickedPoint.Y - dragStartPoint.Y) > SystemParameters.MinimumVerticalDragDistance)
					{
						SelectionBoxDragStarted();
					}
				}
				if (dragIsDragging)
				{
					SelectionBoxDragMoved();
				}
			}
		}
		#endregion

        #region Drag Functions

		/// <summary>
		/// Snapshots X and Y for every selected item, including those whose parent is selected, so
		/// the array lines up one to one with SelectedItems.
		/// </summary>
		private void DragStarted()
		{
			dragIsDragging = true;

			dragItemStartPositions = new Point[componentsTree.SelectedItems.Count];
			int index = 0;
			foreach(object o in componentsTree.SelectedItems)
			{
				Component c = ((ComponentItem) o).Component;
				dragItemStartPositions[index++] = new Point(c.X, c.Y);
			}
		}

		/// <summary>
		/// Starts the rubber band as a 1 x 1 box at the press point; SelectionBoxDragMoved grows
		/// it.
		/// </summary>
		private void SelectionBoxDragStarted()
		{
			dragIsDragging = true;
			Canvas.SetLeft(selectionDragBox, dragStartPoint.X);
			Canvas.SetTop(selectionDragBox, dragStartPoint.Y);
			selectionDragBox.Width = 1.0;
			selectionDragBox.Height = 1.0;
			selectionDragBox.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// Positions come from the start snapshot plus the total pointer offset, not from per-event
		/// steps, so nothing drifts. Example: a component that started at (10, 20) with the pointer
		/// now 7 right and 3 up lands at (17, 17). Children of selected components are skipped
		/// since they go with their parent, but dragIndex still advances to stay aligned with the
		/// snapshot.
		/// </summary>
		private void DragMoved()
		{
			Point dragPos = Mouse.GetPosition(canvas);

			Point moveVector = new Point(dragPos.X - dragStartPoint.X, dragPos.Y - dragStartPoint.Y);

			int dragIndex = 0;

			foreach (ComponentItem item in componentsTree.SelectedItems)
			{
				Component component = item.Component;
				if (!component.HasASelectedParent)
				{
					Point dragItemStartPosition = dragItemStartPositions[dragIndex];
					Point newDragPos = new Point(dragItemStartPosition.X + moveVector.X, dragItemStartPosition.Y + moveVector.Y);

					component.X = (float) newDragPos.X;
					component.Y = (float) newDragPos.Y;
				
					item.UpdateTag();
				}
				dragIndex++;
			}

			DrawGauge();
			UpdateComponentSelectionBox();

			gaugeChangeDelegate(this.gauge);
		}

		/// <summary>
		/// Normalises the box so the start point can be any corner. Example: start (50, 50),
		/// pointer (30, 80) gives xDif -20 and yDif 30, so the box sits at (30, 50) with size 20 x
		/// 30. A zero difference keeps a size of 1.
		/// </summary>
		private void SelectionBoxDragMoved()
		{
			Point dragPos = Mouse.GetPosition(canvas);
            
			double xDif = dragPos.X - dragStartPoint.X;
			double yDif = dragPos.Y - dragStartPoint.Y;

			double rectangleX, rectangleY, rectangleWidth, rectangleHeight;

			if (xDif >= 0)
			{
				rectangleX = dragStartPoint.X;
				rectangleWidth = Math.Max(xDif, 1);
			}
			else
			{
				rectangleX = dragStartPoint.X + xDif;
				rectangleWidth = -xDif;
			}

			if (yDif >= 0)
			{
				rectangleY = dragStartPoint.Y;
				rectangleHeight = Math.Max(yDif, 1);
			}
			else
			{
				rectangleY = dragStartPoint.Y + yDif;
				rectangleHeight = -yDif;
			}

			Canvas.SetLeft(selectionDragBox, rectangleX);
			Canvas.SetTop(selectionDragBox, rectangleY);
			selectionDragBox.Width = rectangleWidth;
			selectionDragBox.Height = rectangleHeight;
		}

		/// <summary>
		/// Consumes the release only when this window armed the press, so ordinary clicks elsewhere
		/// are untouched.
		/// </summary>
		private void OnPreviewLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (dragIsMouseDown)
			{
				e.Handled = true;
				DragFinished(false);
			}
			else if (selectionBoxDragIsMouseDown)
			{
				e.Handled = true;
				SelectionBoxDragFinished(false);
			}
		}

		/// <summary>
		/// A cancel restores every selected component from the snapshot and redraws. Otherwise the
		/// components already sit at their new places, so a MoveAction is only recorded, using the
		/// offset of the first component that really moved, the same vector DragMoved gave every
		/// top-level component. A press that never became a drag only clears the flag and releases
		/// capture.
		/// </summary>
		private void DragFinished(bool cancelled)
		{
			if (dragIsDragging)
			{
				if (cancelled)
				{
					int index = 0;
					foreach(ComponentItem item in componentsTree.SelectedItems)
					{
						Component component = item.Component;
						Point origPos = dragItemStartPositions[index++];
						component.X = (float) origPos.X;
						component.Y = (float) origPos.Y;
						item.UpdateTag();
					}
					DrawGauge();
					UpdateComponentSelectionBox();
				}
				else
				{
					MoveAction action = null;
					int index = 0;
					foreach(object o in componentsTree.SelectedItems)
					{
						Component component = ((ComponentItem) o).Component;
						Point oldPosition = dragItemStartPositions[index++];
						
						// Check to see if we've actually moved
						if (!Object.Equals(component.X, (float) oldPosition.X) ||
							!Object.Equals(component.Y, (float) oldPosition.Y))
						{
							if (action == null)
							{
								float xDif = (float) (component.X - oldPosition.X);
								float yDif = (float) (component.Y - oldPosition.Y);
								action = new MoveAction(this, xDif, yDif);
							}
							action.AddMovedComponent(component.TreeIndex);
						}
					}

					if (action != null)
					{
						AddAction(action);
					}
				}
				dragItemStartPositions = null;
				
				dragIsDragging = false;
			}
			dragIsMouseDown = false;
			canvas.ReleaseMouseCapture();
		}

		/// <summary>
		/// On release, applies the components FindChildComponents returns for the rubber band as
		/// clicks: the selection is cleared first unless Ctrl or Shift is held, then each is added,
		/// or with Shift removed when already selected. OnComponentSelectionChanged skipped its
		/// refresh because selectionBoxDragIsMouseDown is still set, so the box, snapshot and
		/// selection properties are refreshed here once. A cancel just hides the rubber band.
		/// </summary>
		private void SelectionBoxDragFinished(bool cancelled)
		{
			if (dragIsDragging)
			{
				if (!cancelled)
				{
					RectangleF selectionBoxRectangle = new RectangleF((float) Canvas.GetLeft(selectionDragBox), (float) Canvas.GetTop(selectionDragBox), (float) selectionDragBox.Width, (float) selectionDragBox.Height);
					List<Component> components = new List<Component>();
					gauge.FindChildComponents(ref components, 0, 0, selectionBoxRectangle);

					bool addMode = false;
					bool addSubMode = false;
					CheckSelectionModifierKeys(out addMode, out addSubMode);

					// Start fresh
					ClickedOnComponent(null, false, addMode, addSubMode);
					
					foreach (Component component in components)
					{
						ClickedOnComponent(component, true, addMode, addSubMode);
					}
					
					UpdateComponentSelectionBox();
					
					DrawGauge();
					OnPropertyChanged("HasASelection");
					OnPropertyChanged("HasASingleSelection");
					OnPropertyChanged("HasASingleSelectionOrNone");
				}

				selectionDragBox.Visibility = Visibility.Hidden;
				dragIsDragging = false;
			}
			selectionBoxDragIsMouseDown = false;
			canvas.ReleaseMouseCapture();
		}

		/// <summary>
		/// During any drag only Escape is acted on, cancelling it. Otherwise arrow keys nudge the
		/// selected top-level components by 1, or by 5 with Ctrl or Shift; other keys return
		/// unhandled.
		/// </summary>
		private void OnPreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (dragIsDragging)
			{
				// Drags can cancel on an escape, all others are ignored while dragging is in progress
				if (e.Key == Key.Escape && dragIsDragging)
				{
					e.Handled = true;
					if (selectionBoxDragIsMouseDown)
					{
						SelectionBoxDragFinished(true);
					}
					else
					{
						DragFinished(true);
					}
				}
			}
			// Non-dragging
			else 
			{
				// Move with arrow keys
				if (componentsTree.SelectedItems.Count > 0)
				{
					int amount = 1;

					if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl) ||
						Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)) 
					{
						amount = 5;
					}

					Point direction = new Point(0, 0);
					if (e.Key == Key.Left)
					{
						direction.X = -amount;
					}
					else if (e.Key == Key.Right)
					{
						direction.X = amount;
					}
					else if (e.Key == Key.Up)
					{
						direction.Y = -amount;
					}
					else if (e.Key == Key.Down)
					{
						direction.Y = amount;
					}
					else
					{
						return;
					}

					e.Handled = true;
			
					bool first = true;

					List<Component> movedComponents = new List<Component>();
					foreach(ComponentItem item in componentsTree.SelectedItems)
					{
						Component component = item.Component;
						if (!component.HasASelectedParent)
						{
							movedComponents.Add(component);
							float origX = component.X;
							float origY = component.Y;

							component.X += (float) direction.X;
							component.Y += (float) direction.Y;

							// MSnap
							if (first && amount == 5)
							{
								if (direction.X > 0)
								{
									if (component.X >= 0)
									{
										component.X -= ((int) Math.Round(component.X)) % 5;
									}
									else
									{
										int mod = ((int) Math.Round(component.X)) % 5;
										if (mod != 0)
										{
											component.X -= 5 + mod;
										}
									}
									component.X = (float) Math.Round(component.X);
								}
								else if (direction.X < 0)
								{
									if (component.X >= 0)
									{
										if (((int) Math.Round(component.X)) % 5 != 0)
										{
											component.X += 5 - (((int) Math.Round(component.X)) % 5);
										}
									}
									else
									{
										int mod = ((int) Math.Round(component.X)) % 5;
										if (mod != 0)
										{
											component.X -= mod;
										}
									}
									component.X = (float) Math.Round(component.X);
								}

								if (direction.Y > 0)
								{
									if (component.Y >= 0)
									{
										component.Y -= ((int) Math.Round(component.Y)) % 5;
									}
									else
									{
										int mod = ((int) Math.Round(component.Y)) % 5;
										if (mod != 0)
										{
											component.Y -= 5 + mod;
										}
									}
									component.Y = (float) Math.Round(component.Y);
								}
								else if (direction.Y < 0)
								{
									if (component.Y >= 0)
									{
										if (((int) Math.Round(component.Y)) % 5 != 0)
										{
											component.Y += 5 - (((int) Math.Round(component.Y)) % 5);
										}
									}
									else
									{
										int mod = ((int) Math.Round(component.Y)) % 5;
										if (mod != 0)
										{
											component.Y -= mod;
										}
									}
									component.Y = (float) Math.Round(component.Y);
								}

								direction.X = component.X - origX;
								direction.Y = component.Y - origY;
							}
							item.UpdateTag();
						}

						// first is cleared after the first item even when that item was skipped as
						// a child, in which case no snapping happens.
						first = false;
					}

					// Recorded without Do: the loop above already moved the components.
					MoveAction action = new MoveAction(this, (float) direction.X, (float) direction.Y);
					foreach(Component c in movedComponents)
					{
						action.AddMovedComponent(c.TreeIndex);
					}
					AddAction(action);

					DrawGauge();
					UpdateComponentSelectionBox();

					gaugeChangeDelegate(this.gauge);
				}
			}
		}

		/// <summary>
		/// Ctrl+wheel zooms one step per event, toward the user out and away in; without Ctrl the
		/// event is left unhandled.
		/// </summary>
		private void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
		{
			if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
			{
				if (e.Delta < 0)
				{
					OnZoomOut(null, null);
				}
				else
				{
					OnZoomIn(null, null);
				}
				e.Handled = true;
			}
		}
		#endregion

		#region Input List Box Stuff

		/// <summary>
		/// Input edits follow one pattern: ask the user, build the action from the answers, apply
		/// it with Do, then record it with AddAction.
		/// </summary>
		public void OnAddInput(System.Object sender, RoutedEventArgs e)
		{
			InputNameDialog inputNameDialog = new InputNameDialog(gauge);
			inputNameDialog.ShowDialog();
			if (inputNameDialog.Cancelled)
			{
				return;
			}

			AddInputAction action = new AddInputAction(this, inputNameDialog.InputName, inputNameDialog.InputType, inputNameDialog.FromFastestLapSamePos);
			action.Do();
			AddAction(action);
		}

		public void OnRemoveInput(System.Object sender, RoutedEventArgs e)
		{
			int index = inputsListBox.SelectedIndex;
			if (index == -1)
			{
				return;
			}

			DeleteInputAction action = new DeleteInputAction(this, index);
			action.Do();
			AddAction(action);
		}

		/// <summary>
		/// No selection (-1) and the first input (0) both return, since neither can move up.
		/// </summary>
		public void OnInputMoveUp(System.Object sender, RoutedEventArgs e)
		{
			int index = inputsListBox.SelectedIndex;
			if (index <= 0)
			{
				return;
			}
            
			InputMoveAction action = new InputMoveAction(this, index, InputMoveAction.MoveDirection.MoveUp);
			action.Do();
			AddAction(action);
		}

		/// <summary>
		/// No selection and the last input both return, since neither can move down.
		/// </summary>
		public void OnInputMoveDown(System.Object sender, RoutedEventArgs e)
		{
			int index = inputsListBox.SelectedIndex;
			if (index == -1 || index == inputsListBox.Items.Count - 1)
			{
				return;
			}

			InputMoveAction action = new InputMoveAction(this, index, InputMoveAction.MoveDirection.MoveDown);
			action.Do();
			AddAction(action);
		}

		/// <summary>
		/// The dialog starts with the current name, type and fastest-lap flag; when all three come
		/// back unchanged no action is recorded, so confirming without changes leaves the gauge
		/// unmodified.
		/// </summary>
		public void OnEditInput(System.Object sender, RoutedEventArgs e)
		{
			int index = inputsListBox.SelectedIndex;
			if (index == -1)
			{
				return;
			}

            
			Input input = gauge.Inputs[index];
			InputNameDialog inputNameDialog = new InputNameDialog(gauge, input.Name, input.Type, input.FromFastestLapSamePos);
			inputNameDialog.ShowDialog();
			if (inputNameDialog.Cancelled)
			{
				return;
			}

			if (input.Type.IsEqual(inputNameDialog.InputType) && input.Name.Equals(inputNameDialog.InputName) && input.FromFastestLapSamePos == inputNameDialog.FromFastestLapSamePos)
			{
				return;
			}

			InputEditAction action = new InputEditAction(this, index, input.Type, input.Name, input.FromFastestLapSamePos, inputNameDialog.InputType, inputNameDialog.InputName, inputNameDialog.FromFastestLapSamePos);
			action.Do();
			AddAction(action);
		}

		/// <summary>
		/// Refreshes the bound input and delete states; UnSelectAllExcept runs only when an input
		/// is actually selected, so clearing this list from elsewhere does not clear the
		/// components.
		/// </summary>
		public void OnInputSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			OnPropertyChanged("HasASingleInputSelection");
            OnPropertyChanged("CanDelete");
            if (inputsListBox.SelectedIndex != -1)      // only call this when call came from selecting an Input item
            {
                this.UnSelectAllExcept(inputsListBox);
            }
		}

		private void OnLeftButtonDownOnInput(Object target, MouseButtonEventArgs e)
		{
			if (e.ClickCount == 2 && e.OriginalSource != this)
			{
				OnEditInput(null, null);
			}
			return;
		}
		#endregion

		#region History / Undo Stuff

		/// <summary>
		/// Every recorded edit passes through here: the status bar shows the action's tag, the
		/// history list selects the new position and the dirty flag is set. Setting
		/// historyListBox.SelectedIndex raises OnHistorySelectionChanged, which writes that same
		/// index back to the stack.
		/// </summary>
		public void AddAction(Actions.Action action)
		{
			statusText.Text = action.Tag;
			actionStack.AddAction(action);
			historyListBox.SelectedIndex = actionStack.ActionIndex;
			this.GaugeChanged = true;
			OnPropertyChanged("CanUndo");
			OnPropertyChanged("CanRedo");
		}

		/// <summary>
		/// After a successful undo the undone action is the stack's NextAction, so its tag names
		/// what was undone; a false result from Undo changes nothing.
		/// </summary>
		public void Undo()
		{
			if (actionStack.Undo())
			{
				statusText.Text = "\"" + actionStack.NextAction.Tag + "\" action undone.";
				historyListBox.SelectedIndex = actionStack.ActionIndex;
				this.GaugeChanged = true;
				OnPropertyChanged("CanUndo");
				OnPropertyChanged("CanRedo");

			}
		}

		/// <summary>
		/// After a redo the redone action is the stack's LastAction.
		/// </summary>
		public void Redo()
		{
			if (actionStack.Redo())
			{
				statusText.Text = "\"" + actionStack.LastAction.Tag + "\" action redone.";
				historyListBox.SelectedIndex = actionStack.ActionIndex;
				this.GaugeChanged = true;
				OnPropertyChanged("CanUndo");
				OnPropertyChanged("CanRedo");
			}
		}

		/// <summary>
		/// Hands the chosen history position to the stack. GaugeChanged is set, but the property
		/// still reports false when the position is the saved one.
		/// </summary>
		private void OnHistorySelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			actionStack.ActionIndex = historyListBox.SelectedIndex;
			this.GaugeChanged = true;
			OnPropertyChanged("CanUndo");
			OnPropertyChanged("CanRedo");
		}
		#endregion

		#region IActionHandler Members

		/// <summary>
		/// Actions address components by TreeIndex rather than by object, and this resolves it
		/// against the current gauge.
		/// </summary>
		public Component GetComponent(IList<int> treeIndex)
		{
			return gauge.GetComponent(treeIndex);
		}

		public Project GetProject()
		{
			return this.project;
		}
        
		public int GetProjectGaugeIndex()
		{
			return this.projectGaugeIndex;
		}

		/// <summary>
		/// Called by actions that changed components in place: refreshes each component's label,
		/// redraws and moves the selection box. Each component must still have a list item, because
		/// FindItemFor's result is used without a null check.
		/// </summary>
		public void OnComponentsChanged(IList<Component> components)
		{
			this.GaugeChanged = true;
			foreach (Component component in components)
			{
				ComponentItem componentItem = null;
				int index = -1;
				FindItemFor(component, out componentItem, out index);
				componentItem.UpdateTag();
			}

			DrawGauge();
			UpdateComponentSelectionBox();

			gaugeChangeDelegate(this.gauge);
		}

		/// <summary>
		/// Rebuilds the whole list after the tree changed, then selects and scrolls to the
		/// components the action names; the gauge itself is skipped because it is the root and has
		/// no item.
		/// </summary>
		public void OnComponentTreeChanged(IList<Component> componentsToSelect)
		{
			this.GaugeChanged = true;
			GenerateComponentItems();

			if (componentsToSelect != null)
			{
				foreach (Component component in componentsToSelect)
				{
					ComponentItem componentItem = null;
					int index = -1;
					FindItemFor(component, out componentItem, out index);
					
					if (component != gauge)
					{
						componentsTree.SelectedItems.Add(componentItem);
						componentsTree.ScrollIntoView(componentItem);
					}
				}
			}
			
			DrawGauge();

			gaugeChangeDelegate(this.gauge);
		}

		/// <summary>
		/// Gauge-level changes go through UpdateGaugeUI, which also resizes the view box and
		/// adorner.
		/// </summary>
		public void OnGaugeChanged()
		{
			this.GaugeChanged = true;
			UpdateGaugeUI();
		}

		/// <summary>
		/// A change to inputs can affect any component's label, so every tag is refreshed.
		/// </summary>
		public void OnGaugeInputsChanged()
		{
			this.GaugeChanged = true;
			DrawGauge();
			UpdateTags();
			OnPropertyChanged("HasASingleInputSelection");
			gaugeChangeDelegate(this.gauge);
		}

		/// <summary>
		/// Part of IActionHandler; the designer does nothing here.
		/// </summary>
		public void OnGaugeInputIndiciesChanged(IList<int> oldValues, IList<int> newValues)
		{
		}

		/// <summary>
		/// While the chooser is open the new value is applied to this designer as a live preview;
		/// otherwise the change came from an action and only marks the gauge changed. Either way
		/// the bound brush is refreshed.
		/// </summary>
		public void OnGaugeThumbnailBackgroundColorChanged()
		{
			if (null == gaugeThumbnailBackgroundColorProperty)
			{
				this.GaugeChanged = true;
			}
			else
			{
				gaugeThumbnailBackgroundColorProperty.ApplyTo(this);
			}

			OnPropertyChanged("GaugeThumbnailBackgroundBrush");
		}
		#endregion

		#region Context Menu Commands
		#region Gauge Cmds
		/// <summary>
		/// Clamps value into MinGaugeDimension..MaxGaugeDimension and returns whether the caller
		/// should apply it: an out-of-range value is clamped and accepted unless the old value
		/// already equals that limit. Examples: old 1990, new 2005 gives 2000 and true; old 2000,
		/// new 2005 gives false, so spinning past the limit stops.
		/// </summary>
		private bool ValidateNewGaugeDimension(float oldValue, ref float value)
		{
			if (value < MinGaugeDimension)
			{
				if (!Object.Equals(oldValue, MinGaugeDimension))
				{
					value = MinGaugeDimension;
					return true;
				}
				else
				{
					return false;
				}
			}
			else if (value > MaxGaugeDimension)
			{
				if (!Object.Equals(oldValue, MaxGaugeDimension))
				{
					value = MaxGaugeDimension;
					return true;
				}
				else
				{
					return false;
				}
			}
			else
			{
				return true;
			}
		}

		/// <summary>
		/// The DataContext check skips the assignments Initialize makes before setting it.
		/// Unparsable or rejected text is replaced by the current width, which raises this handler
		/// again with valid text. Valid values go through GaugeWidth, which records a
		/// GaugeResizeAction only when the width differs.
		/// </summary>
		public void OnGaugeWidthChanged(Object sender, TextChangedEventArgs e)
		{
			if (DataContext == null)
			{
				return;
			}

			float newGaugeWidth = -1;
			if (float.TryParse(gaugeWidthTextBox.Text, out newGaugeWidth) && ValidateNewGaugeDimension(gauge.Width, ref newGaugeWidth))
			{
				GaugeWidth = newGaugeWidth;
			}
			else
			{
				gaugeWidthTextBox.Text = gauge.Width.ToString();
				e.Handled = true;
			}

			gaugeChangeDelegate(this.gauge);
		}

		/// <summary>
		/// Same flow as OnGaugeWidthChanged, for the height.
		/// </summary>
		public void OnGaugeHeightChanged(Object sender, TextChangedEventArgs e)
		{
			if (DataContext == null)
			{
				return;
			}

			float newGaugeHeight = -1;
			if (float.TryParse(gaugeHeightTextBox.Text, out newGaugeHeight) && ValidateNewGaugeDimension(gauge.Height, ref newGaugeHeight))
			{
				GaugeHeight = newGaugeHeight;
			}
			else
			{
				gaugeHeightTextBox.Text = gauge.Height.ToString();
				e.Handled = true;
			}

			gaugeChangeDelegate(this.gauge);
		}

		/// <summary>
		/// Pressing a spin button resets its acceleration to a 250 ms repeat interval and a step of
		/// 1.
		/// </summary>
		public void OnMouseDownGaugeDimensionChangeButton(object sender, MouseEventArgs e)
		{
			RepeatButton buttonUpOrDown = (RepeatButton) sender;
			buttonUpOrDown.Interval = 250;
			speedUpCount = 0;
			spinMultiplier = 1;
			spinTimerIntervalChangeTime = DateTime.Now;
		}

		/// <summary>
		/// Once at least a second has passed since the last change (Seconds is the seconds
		/// component of the elapsed time), the repeat interval drops to 30% and every second
		/// speed-up doubles the step. Example: interval and step go (250, 1), (75, 1), (22, 2), (6,
		/// 2), (1, 4), then the interval stays at 1.
		/// </summary>
		private void ConditionallySpeedUpTimer(object sender)
		{
			DateTime currTime = DateTime.Now;
			int secsDif = (currTime - spinTimerIntervalChangeTime).Seconds;

			if (secsDif >= 1)
			{
				speedUpCount++;
				RepeatButton button = (RepeatButton) sender;
				button.Interval = (int) Math.Max(1, button.Interval * 0.30);
				if ((speedUpCount % 2) == 0)
				{
					spinMultiplier *= 2;
				}
				spinTimerIntervalChangeTime = currTime;
			}
		}

		/// <summary>
		/// Spin buttons only edit the text; the TextChanged handler validates it and records the
		/// resize. The value is parsed from the box, not the gauge, so steps build on what the user
		/// sees.
		/// </summary>
		public void OnClickGaugeWidthDec(Object sender, RoutedEventArgs e)
		{
			float currentValue = float.Parse(gaugeWidthTextBox.Text);
			float newValue = currentValue - 1 * spinMultiplier;

			if (ValidateNewGaugeDimension(currentValue, ref newValue))
			{
				gaugeWidthTextBox.Text = newValue.ToString();
				ConditionallySpeedUpTimer(sender);
			}
		}

		public void OnClickGaugeWidthInc(Object sender, RoutedEventArgs e)
		{
			float currentValue = float.Parse(gaugeWidthTextBox.Text);
			float newValue = currentValue + 1 * spinMultiplier;

			if (ValidateNewGaugeDimension(currentValue, ref newValue))
			{
				gaugeWidthTextBox.Text = newValue.ToString();
				ConditionallySpeedUpTimer(sender);
			}
		}

		public void OnClickGaugeHeightDec(Object sender, RoutedEventArgs e)
		{
			float currentValue = float.Parse(gaugeHeightTextBox.Text);
			float newValue = currentValue - 1 * spinMultiplier;

			if (ValidateNewGaugeDimension(currentValue, ref newValue))
			{
				gaugeHeightTextBox.Text = newValue.ToString();
				ConditionallySpeedUpTimer(sender);
			}
		}

		public void OnClickGaugeHeightInc(Object sender, RoutedEventArgs e)
		{
			float currentValue = float.Parse(gaugeHeightTextBox.Text);
			float newValue = currentValue + 1 * spinMultiplier;

			if (ValidateNewGaugeDimension(currentValue, ref newValue))
			{
				gaugeHeightTextBox.Text = newValue.ToString();
				ConditionallySpeedUpTimer(sender);
			}
		}

		/// <summary>
		/// Keeps transparency within 0 to 1 by clamping out-of-range values.
		/// </summary>
		private bool ValidateNewGaugeTransparency(float oldValue, ref float value)
		{
			if (value < 0)
			{
				if (!Object.Equals(oldValue, 0))
				{
					value = 0;
					return true;
				}
				else
				{
					return false;
				}
			}
			else if (value > 1)
			{
				if (!Object.Equals(oldValue, 1))
				{
					value = 1;
					return true;
				}
				else
				{
					return false;
				}
			}
			else
			{
				return true;
			}
		}

		/// <summary>
		/// Steps by 0.1; the text box handler validates and applies the result.
		/// </summary>
		public void OnClickGaugeTransparencyDec(Object sender, RoutedEventArgs e)
		{
			float currentValue = float.Parse(gaugeTransparencyTextBox.Text);
			float newValue = currentValue - .1F;

			if (ValidateNewGaugeTransparency(currentValue, ref newValue))
			{
				gaugeTransparencyTextBox.Text = newValue.ToString();
			}
		}

		public void OnClickGaugeTransparencyInc(Object sender, RoutedEventArgs e)
		{
			float currentValue = float.Parse(gaugeTransparencyTextBox.Text);
			float newValue = currentValue + .1F;

			if (ValidateNewGaugeTransparency(currentValue, ref newValue))
			{
				gaugeTransparencyTextBox.Text = newValue.ToString();
			}
		}

		/// <summary>
		/// The accepted value is written back to the text box, so a clamped entry shows the clamped
		/// number; that write re-enters this handler with an equal value, which records nothing.
		/// </summary>
		public void OnGaugeTransparencyChanged(Object sender, TextChangedEventArgs e)
		{
			if (DataContext == null)
			{
				return;
			}

			float newTransparency = -1;
			if (float.TryParse(gaugeTransparencyTextBox.Text, out newTransparency) && ValidateNewGaugeTransparency(gauge.Transparency, ref newTransparency))
			{
				GaugeTransparency = newTransparency;
				gaugeTransparencyTextBox.Text = newTransparency.ToString();
			}
			else
			{
				gaugeTransparencyTextBox.Text = gauge.Transparency.ToString();
				e.Handled = true;
			}

			gaugeChangeDelegate(this.gauge);
		}

		/// <summary>
		/// Keeps rotation within -360 to 360 by clamping out-of-range values.
		/// </summary>
		private bool ValidateNewGaugeRotation(float oldValue, ref float value)
		{
			if (value < -360)
			{
				if (!Object.Equals(oldValue, -360))
				{
					value = -360;
					return true;
				}
				else
				{
					return false;
				}
			}
			else if (value > 360)
			{
				if (!Object.Equals(oldValue, 360))
				{
					value = 360;
					return true;
				}
				else
				{
					return false;
				}
			}
			else
			{
				return true;
			}
		}

		/// <summary>
		/// Steps by one degree; the text box handler validates and applies the result.
		/// </summary>
		public void OnClickGaugeRotationDec(Object sender, RoutedEventArgs e)
		{
			float currentValue = float.Parse(gaugeRotationTextBox.Text);
			float newValue = currentValue - 1F;

			if (ValidateNewGaugeRotation(currentValue, ref newValue))
			{
				gaugeRotationTextBox.Text = newValue.ToString();
			}
		}

		public void OnClickGaugeRotationInc(Object sender, RoutedEventArgs e)
		{
			float currentValue = float.Parse(gaugeRotationTextBox.Text);
			float newValue = currentValue + 1F;

			if (ValidateNewGaugeRotation(currentValue, ref newValue))
			{
				gaugeRotationTextBox.Text = newValue.ToString();
			}
		}

		/// <summary>
		/// Same flow as OnGaugeTransparencyChanged, for rotation.
		/// </summary>
		public void OnGaugeRotationChanged(Object sender, TextChangedEventArgs e)
		{
			if (DataContext == null)
			{
				return;
			}

			float newRotation = -1;
			if (float.TryParse(gaugeRotationTextBox.Text, out newRotation) && ValidateNewGaugeRotation(gauge.GaugeRotation, ref newRotation))
			{
				GaugeRotation = newRotation;
				gaugeRotationTextBox.Text = newRotation.ToString();
			}
			else
			{
				gaugeRotationTextBox.Text = gauge.GaugeRotation.ToString();
				e.Handled = true;
			}

			gaugeChangeDelegate(this.gauge);
		}

		/// <summary>
		/// Fits the gauge to the bounding box of all components. Selecting everything makes
		/// OnComponentSelectionChanged size the selection box, whose offset and size are read here.
		/// Every top-level child is moved by minus the box offset so the box starts at the origin,
		/// then the gauge is resized to the box, each as its own recorded action. Example: a box at
		/// (20, 30) of 100 x 50 moves the children by (-20, -30) and resizes the gauge to 100 x 50.
		/// </summary>
		public void OnClickAutoFitGauge(Object sender, RoutedEventArgs e)
		{
			try
			{
				if (componentsTree.Items.Count == 0)
				{
					return;
				}

				OnSelectAll(null, null);

				float origLeft = (float) Canvas.GetLeft(selectionBox);
				float origTop = (float) Canvas.GetTop(selectionBox);
				float origWidth = (float) selectionBox.Width;
				float origHeight = (float) selectionBox.Height;

				if (!Object.Equals(origLeft, 0) ||
					!Object.Equals(origTop, 0))
				{
					// Only the gauge's direct children are moved; their descendants go with them.
					MoveAction moveAction = new MoveAction(this, -origLeft, -origTop);

					foreach (Component c in gauge.Children)
					{
						moveAction.AddMovedComponent(c.TreeIndex);
					}

					moveAction.Do();
					AddAction(moveAction);
				}

				if (!Object.Equals(origWidth, this.gauge.Width) ||
					!Object.Equals(origHeight, this.gauge.Height))
				{
					GaugeResizeAction gaugeResizeAction = new GaugeResizeAction(this, this.gauge.Width, this.gauge.Height, origWidth, origHeight);
                    gaugeResizeAction.Do();
					AddAction(gaugeResizeAction);
				}
			}
			catch (System.Exception exc)
			{
				System.Windows.MessageBox.Show("Error performing gauge auto fit.");
				System.Diagnostics.Trace.WriteLine("Error performing gauge auto fit: " + exc);
			}
		}

		/// <summary>
		/// Opens a colour chooser bound to GaugeThumbnailBackgroundColorSettings through a
		/// ColorProperty whose change callback previews each pick; afterwards one action is
		/// recorded, without Do, when the final colour differs from the original PreColor. The
		/// finally block clears the property even on failure, so later change callbacks are treated
		/// as replayed actions.
		/// </summary>
		public void OnClickGaugeThumbnailBackgroundColor(Object sender, RoutedEventArgs e)
		{
			try
			{
				System.Drawing.Color oldThumbnailBackgroundColor = this.GaugeThumbnailBackgroundColorSettings.PreColor;

				gaugeThumbnailBackgroundColorProperty = new Property.ColorProperty("GaugeThumbnailBackgroundColorSettings", new Property.Property.PropertyChangedDelegate(OnGaugeThumbnailBackgroundColorChanged));

				gaugeThumbnailBackgroundColorProperty.InitializeFrom(this);
				Property.ColorChooser chooser = new Property.ColorChooser(gaugeThumbnailBackgroundColorProperty);
				chooser.ShowDialog();

				if (oldThumbnailBackgroundColor != gaugeThumbnailBackgroundColorProperty.Color)
				{
					GaugeThumbnailBackgroundColorChangeAction action = new GaugeThumbnailBackgroundColorChangeAction(this, oldThumbnailBackgroundColor, gaugeThumbnailBackgroundColorProperty.Color);
                    this.AddAction(action);
				}
			}
			catch (System.Exception exc)
			{
				System.Windows.MessageBox.Show("Error changing gauge thumbnail background color.");
				System.Diagnostics.Trace.WriteLine("Error changing gauge thumbnail background color: " + exc);
			}
			finally
			{
				gaugeThumbnailBackgroundColorProperty = null;
			}
		}
		#endregion

		#region Component Cmds
		/// <summary>
		/// Builds a new list on each call, in selection order, including components whose parent is
		/// also selected.
		/// </summary>
		public IList<Component> SelectedComponents
		{
			get
			{
				List<Component> selectedComponents = new List<Component>();
				foreach (ComponentItem item in componentsTree.SelectedItems)
				{
					selectedComponents.Add(item.Component);
				}
				return selectedComponents;
			}
		}

		/// <summary>
		/// Same configuration step as the start of DrawGauge, without drawing.
		/// </summary>
		public void ConfigureSelectedGauges()
		{
			GaugeSettings gaugeSettings = null;
			IList<DataProfile> dataLogProfileList = null;
			if (project != null)
			{
				gaugeSettings = new GaugeSettings(project.GaugeSettingsList[this.projectGaugeIndex]);
				gaugeSettings.X = 0;
				gaugeSettings.Y = 0;
				dataLogProfileList = project.DataLoggerList;
			}
			gauge.Configure(gaugeSettings, dataLogProfileList);

		}

		/// <summary>
		/// Depth-first, parent before children, so the flat list reads like an indented tree: gauge
		/// children A and B, with A holding A1, give A (0), A1 (1), B (0). Items whose
		/// Component.Selected is set are selected again, carrying the selection across rebuilds.
		/// </summary>
		private void GenerateChildComponentItems(Component parent, int depth)
		{
			foreach(Component child in parent.Children)
			{
				ComponentItem item = new ComponentItem(child, depth);
				componentsTree.Items.Add(item);
				if (child.Selected)
				{
					componentsTree.SelectedItems.Add(item);
				}
				GenerateChildComponentItems(child, depth+1);
			}
		}

		/// <summary>
		/// Every ComponentItem is recreated, so references to old items must not be kept across a
		/// rebuild.
		/// </summary>
		private void GenerateComponentItems()
		{
			componentsTree.Items.Clear();
			componentsTree.SelectedItems.Clear();
			GenerateChildComponentItems(gauge, 0);
		}

		private void UpdateTags()
		{
			foreach (Object o in componentsTree.Items)
			{
				((ComponentItem)o).UpdateTag();
			}
		}

		/// <summary>
		/// Called repeatedly while a resize gesture runs; the first call switches the status bar to
		/// a bold white-on-black hint that OnGaugeComponentsResizingComplete removes.
		/// </summary>
		public void OnGaugeComponentsResized(IList<Component> resizedComponents)
		{
			if (!resizeStarted)
			{
				oldStatusBarBackground = statusBar.Background;
				resizeStarted = true;
				statusText.Text = Properties.Resources.GaugeDesignerResizeTip;
				statusBar.Background = Brushes.Black;
				statusText.Foreground = Brushes.White;
				statusText.FontWeight = FontWeights.Bold;
			}

			this.OnComponentsChanged(resizedComponents);
		}

		/// <summary>
		/// Ends a resize gesture: restores the status bar, with the text foreground set back to
		/// black rather than to a saved value, and records one ComponentResizeAction without Do
		/// because the sizes are already applied. preResizeProps and postResizeProps are indexed in
		/// parallel with resizedComponents.
		/// </summary>
		public void OnGaugeComponentsResizingComplete(
			IList<Component> resizedComponents, 
			IList<IList<WelriRa.Property.PropertyGroup>> preResizeProps, 
			IList<IList<WelriRa.Property.PropertyGroup>> postResizeProps)
		{
			this.statusBar.Background = this.oldStatusBarBackground;
			this.statusText.Foreground = Brushes.Black;
			this.statusText.FontWeight = FontWeights.Normal;
			this.resizeStarted = false;
			
			this.GaugeChanged = true;
			ComponentResizeAction action = new ComponentResizeAction(this);
			int index = 0;
			foreach (Component component in resizedComponents)
			{
				action.AddComponentInfo(component.TreeIndex, preResizeProps[index], postResizeProps[index]);
				index++;
			}

			this.AddAction(action);
		}

		/// <summary>
		/// Asks the gauge for the bounding rectangle of the selection and places the overlay box
		/// and its adorner there; with nothing selected both are hidden. Needs selectionBoxAdorner,
		/// created at first activation.
		/// </summary>
		private void UpdateComponentSelectionBox()
		{
			if (componentsTree.SelectedItems.Count == 0)
			{
				selectionBox.Visibility = Visibility.Hidden;
				selectionBoxAdorner.Visibility = Visibility.Hidden;
			}
			else
			{
				RectangleF selectionBoxRectangle = new RectangleF(0, 0, 0, 0);
				gauge.GetSelectionBox(0, 0, false, ref selectionBoxRectangle);
				selectionBox.Width = selectionBoxRectangle.Width;
				selectionBox.Height = selectionBoxRectangle.Height;
				Canvas.SetLeft(selectionBox, selectionBoxRectangle.Left);
				Canvas.SetTop(selectionBox, selectionBoxRectangle.Top);
				selectionBox.Visibility = Visibility.Visible;
				selectionBoxAdorner.Visibility = Visibility.Visible;
			}
		}

		#region Cmd Events

		/// <summary>
		/// Selecting through the list raises OnComponentSelectionChanged, which updates
		/// Component.Selected and the selection box.
		/// </summary>
		private void OnSelectAll(Object sender, RoutedEventArgs e)
		{
			try
			{
				componentsTree.SelectAll();
			}
			catch (System.Exception exc)
			{
				System.Windows.Forms.MessageBox.Show("Error selecting all: " + exc.Message);
				System.Diagnostics.Trace.WriteLine(exc.StackTrace);
			}
		}

		/// <summary>
		/// Passing null clears both the inputs and the components list.
		/// </summary>
		private void OnDeselectAll(Object sender, RoutedEventArgs e)
		{
			try
			{
				UnSelectAllExcept(null);
			}
			catch (System.Exception exc)
			{
				System.Windows.Forms.MessageBox.Show("Error de-selecting all: " + exc.Message);
				System.Diagnostics.Trace.WriteLine(exc.StackTrace);
			}
		}
		
		/// <summary>
		/// The new component goes under the single selected component, or under the gauge itself
		/// when nothing is selected; with several selected the command is ignored.
		/// </summary>
		private void OnAddComponent(Object sender, RoutedEventArgs e)
		{
			try
			{
				if (!HasASingleSelectionOrNone)
				{
					return;
				}

				Component selectedComponent = gauge;
				if (componentsTree.SelectedItems.Count == 1)
				{
					selectedComponent = ((ComponentItem) componentsTree.SelectedItem).Component;
				}

				AddComponentDialog dialog = new AddComponentDialog(selectedComponent);
				dialog.ShowDialog();
				if (dialog.Cancelled)
				{
					return;
				}

				AddComponentAction action = new AddComponentAction(this, selectedComponent.TreeIndex, dialog.ChosenComponent);

				action.Do();
				AddAction(action);
			}
			catch (System.Exception exc)
			{
				System.Windows.Forms.MessageBox.Show("Error adding new component: " + exc.Message);
				System.Diagnostics.Trace.WriteLine(exc.StackTrace);
			}
		}

		/// <summary>
		/// Clones the single selected component through an action applied with Do.
		/// </summary>
		private void OnCloneComponent(Object sender, RoutedEventArgs e)
		{
			try
			{
				if (!HasASingleSelection)
				{
					return;
				}

				ComponentItem item = (ComponentItem) componentsTree.SelectedItem;

				CloneComponentAction action = new CloneComponentAction(this, item.Component.TreeIndex);

				action.Do();
				AddAction(action);
			}
			catch (System.Exception exc)
			{
				System.Windows.Forms.MessageBox.Show("Error adding new component: " + exc.Message);
				System.Diagnostics.Trace.WriteLine(exc.StackTrace);
			}
		}

		/// <summary>
		/// Collects, in list order, every selected component and every component below a selected
		/// one, then deletes them all in one action.
		/// </summary>
		private void OnRemoveComponent(Object sender, RoutedEventArgs e)
		{
			if (!HasASelection)
			{
				return;
			}

			DeleteComponentAction action = new DeleteComponentAction(this);

			foreach(ComponentItem item in componentsTree.Items)
			{
				if (componentsTree.SelectedItems.Contains(item) || item.Component.HasASelectedParent)
				{
					action.AddDeletedComponent(item.Component);
				}
			}

			action.Do();
			AddAction(action);
		}

		/// <summary>
		/// Snapshots the component's property groups, opens the property window, which applies
		/// changes live through GaugePropsUpdated, then either reapplies the snapshot on cancel or
		/// takes a second snapshot and records a PropertyChangeAction without Do.
		/// </summary>
		private void OnEditComponent(Object sender, RoutedEventArgs e)
		{
			if (!HasASingleSelection)
			{
				return;
			}
            
			ComponentItem item = (ComponentItem) componentsTree.SelectedItem;

			IList<Property.PropertyGroup> oldProps = item.Component.GetPropertyGroups();
            
			foreach (Property.PropertyGroup props in oldProps)
			{
				props.InitializeFrom(item.Component);
			}

            
			Property.PropertyWindow pw = new Property.PropertyWindow(new Property.Property.PropertyChangedDelegate(GaugePropsUpdated), item.Component);
			pw.ShowDialog();

			if (pw.Cancelled)
			{
				foreach (Property.PropertyGroup props in oldProps)
				{
					props.ApplyTo(item.Component);
				}
				GaugePropsUpdated();
				return;
			}

			IList<Property.PropertyGroup> newProps = item.Component.GetPropertyGroups();
			foreach (Property.PropertyGroup props in newProps)
			{
				props.InitializeFrom(item.Component);
			}

			PropertyChangeAction action = new PropertyChangeAction(this, item.Component.TreeIndex, oldProps, newProps);
			AddAction(action);
		}

		/// <summary>
		/// The property snapshot is taken before Do and handed to the action; the action is
		/// recorded only if it reports ActuallyMoved, so a move that could not happen leaves the
		/// history unchanged.
		/// </summary>
		private void OnComponentMoveUp(Object sender, RoutedEventArgs e)
		{
			if (!HasASingleSelection)
			{
				return;
			}

			Component component = ((ComponentItem) componentsTree.SelectedItem).Component;
			IList<Property.PropertyGroup> oldProps = component.GetPropertyGroups();
            
			foreach (Property.PropertyGroup props in oldProps)
			{
				props.InitializeFrom(component);
			}

			TreeMoveAction action = new TreeMoveAction(this, component.TreeIndex, oldProps, TreeMoveAction.MoveDirection.MoveUp);
			action.Do();
			if (action.ActuallyMoved)
			{
				AddAction(action);
			}
		}

		/// <summary>
		/// Same pattern as OnComponentMoveUp, moving down.
		/// </summary>
		private void OnComponentMoveDown(Object sender, RoutedEventArgs e)
		{
			if (!HasASingleSelection)
			{
				return;
			}

			Component component = ((ComponentItem) componentsTree.SelectedItem).Component;
			IList<Property.PropertyGroup> oldProps = component.GetPropertyGroups();
            
			foreach (Property.PropertyGroup props in oldProps)
			{
				props.InitializeFrom(component);
			}

			TreeMoveAction action = new TreeMoveAction(this, component.TreeIndex, oldProps, TreeMoveAction.MoveDirection.MoveDown);
			action.Do();
			if (action.ActuallyMoved)
			{
				AddAction(action);
			}
		}

		/// <summary>
		/// Same pattern as OnComponentMoveUp, moving out.
		/// </summary>
		private void OnComponentMoveOut(Object sender, RoutedEventArgs e)
		{
			if (!HasASingleSelection)
			{
				return;
			}

			Component component = ((ComponentItem) componentsTree.SelectedItem).Component;
			IList<Property.PropertyGroup> oldProps = component.GetPropertyGroups();
            
			foreach (Property.PropertyGroup props in oldProps)
			{
				props.InitializeFrom(component);
			}

			TreeMoveAction action = new TreeMoveAction(this, component.TreeIndex, oldProps, TreeMoveAction.MoveDirection.MoveOut);
			action.Do();
			if (action.ActuallyMoved)
			{
				AddAction(action);
			}
		}

		/// <summary>
		/// Same pattern as OnComponentMoveUp, moving in.
		/// </summary>
		private void OnComponentMoveIn(Object sender, RoutedEventArgs e)
		{
			if (!HasASingleSelection)
			{
				return;
			}
            
			Component component = ((ComponentItem) componentsTree.SelectedItem).Component;
			IList<Property.PropertyGroup> oldProps = component.GetPropertyGroups();
            
			foreach (Property.PropertyGroup props in oldProps)
			{
				props.InitializeFrom(component);
			}

			TreeMoveAction action = new TreeMoveAction(this, component.TreeIndex, oldProps, TreeMoveAction.MoveDirection.MoveIn);
			action.Do();
			if (action.ActuallyMoved)
			{
				AddAction(action);
			}
		}
		#endregion	
		#endregion
		#endregion

		#region Saving
		/// <summary>
		/// Returns false if user cancelled out of the process.
		/// </summary>
		private bool CheckGaugeSave()
		{
			// Yes saves in place when the gauge is writable and otherwise asks for a new name
			// through SaveGaugeAs; No returns true without saving; a failed or cancelled save
			// returns false, so the caller stops too.
			if (GaugeChanged)
			{
				MessageBoxResult answer = MessageBox.Show("Your gauge has unsaved changes.\n\nDo you wish to save now?", "Save your gauge?", MessageBoxButton.YesNoCancel);
				if (answer == MessageBoxResult.Cancel)
				{
					return false;
				}
				else if (answer == MessageBoxResult.Yes)
				{
					if (CanSave)
					{
						return SaveGauge();
					}
					else
					{
						return SaveGaugeAs();
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Stops at the first component with invalid settings and asks once; that answer covers all
		/// of them.
		/// </summary>
		private bool CheckIfComponentsHaveValidInputs()
		{
			foreach (Object o in componentsTree.Items)
			{
				if (!((ComponentItem)o).Component.HasValidSettings)
				{
					MessageBoxResult result = MessageBox.Show("One or more of your gauge components has unassigned inputs or invalid settings.\nThey will be displayed in red.\n\nSave anyway?", "Invalid Settings", MessageBoxButton.YesNo);
					if (result == MessageBoxResult.No)
					{
						statusText.Text = "Correct components shown in red.";
						return false;
					}
					else
					{
						return true;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Non-project gauges are re-registered by removing and adding their name.
		/// actionStack.Saved marks the current position as the save point that GaugeChanged
		/// compares against, and for project gauges a copy of the current project settings becomes
		/// LastSaveGaugeSettings.
		/// </summary>
		private bool SaveGauge()
		{
			try
			{
				if (!CheckIfComponentsHaveValidInputs())
				{
					return false;
				}

				GaugeManager.Singleton.SaveGauge(gauge);

				if (IsNotProjectGauge)
				{
					GaugeManager.Singleton.RemoveGauge(gauge.Name);
					GaugeManager.Singleton.AddGauge(gauge.Name);
				}

				actionStack.Saved();
				GaugeChanged = false;

				if (null != this.project)
				{
					GaugeSettings currentGaugeSettings = this.project.GaugeSettingsList[this.projectGaugeIndex];
					this.lastSaveGaugeSettings = new GaugeSettings(currentGaugeSettings);
				}
                
                Actions.Action lastAction = actionStack.LastAction;
				if (lastAction != null)
				{
					lastAction.BlockAggregation();
				}
				
				statusText.Text = "Gauge saved successfully.";
				return true;
			}
			catch (System.Exception exc)
			{
				statusText.Text = "Gauge was not saved successfully.";
				System.Windows.Forms.MessageBox.Show("Error saving gauge '" + gauge.Name + "':\n" + exc.Message);
				System.Diagnostics.Trace.WriteLine(exc.StackTrace);
			}
			return false;
		}

		/// <summary>
		/// Copies the gauge's files into a new directory under the gauge root, renames the working
		/// gauge, clears read-only, saves and registers it. The working gauge is then disposed and
		/// reloaded from the new directory, and the text boxes and list are rebuilt from it. A
		/// cancelled dialog or a false CreateGaugeDir returns false before anything changes.
		/// </summary>
		private bool SaveGaugeAs()
		{
			try
			{
				if (!CheckIfComponentsHaveValidInputs())
				{
					return false;
				}

				GaugeNameDialog dialog = new GaugeNameDialog(GaugeNameDialog.DialogMode.SaveGaugeAs, gauge.Name);
				dialog.ShowDialog();
				if (dialog.Cancelled)
				{
					return false;
				}

				if (!GaugeManager.Singleton.CreateGaugeDir(dialog.GaugeName))
				{
					return false;
				}

				string saveToDir = Path.Combine(GaugeManager.Singleton.GaugeRootDir, dialog.GaugeName);
				GaugeManager.CopyGaugeFiles(gauge.GaugeDir, saveToDir);

				gauge.Name = dialog.GaugeName;
				gauge.GaugeDir = saveToDir;
				gauge.IsReadOnly = false;

				GaugeManager.Singleton.SaveGauge(gauge);

				GaugeManager.Singleton.AddGauge(gauge.Name);

				actionStack.Saved();
				this.GaugeChanged = false;
				SetWindowTitle();

				Actions.Action lastAction = actionStack.LastAction;
				if (lastAction != null)
				{
					lastAction.BlockAggregation();
				}

				statusText.Text = "Gauge saved successfully.";

				gauge.Dispose();
				gauge = null;
                gauge = new Gauge(saveToDir);

				UpdateGaugeUI();
				GenerateComponentItems();
				OnPropertyChanged("CanSave");
				
				return true;
			}
			catch (System.Exception exc)
			{
				statusText.Text = "Gauge was not saved successfully.";
				System.Windows.Forms.MessageBox.Show("Error saving gauge '" + gauge.Name + "':\n" + exc.Message);
				System.Diagnostics.Trace.WriteLine(exc.StackTrace);
			}
			return false;
		}
		#endregion

		#region Properties

		/// <summary>
		/// Setting records and applies a resize action only when the width differs.
		/// </summary>
		public float GaugeWidth
		{
			get
			{
				return gauge.Width;
			}
			set
			{
				if (gauge.Width != value)
				{
					GaugeResizeAction gaugeResizeAction = new GaugeResizeAction(this, this.gauge.Width, this.gauge.Height, value, this.gauge.Height);
                    gaugeResizeAction.Do();
                    AddAction(gaugeResizeAction);
				}
			}
		}

		/// <summary>
		/// Setting records and applies a resize action only when the height differs.
		/// </summary>
		public float GaugeHeight
		{
			get
			{
				return gauge.Height;
			}
			set
			{
				if (gauge.Height != value)
				{
					GaugeResizeAction gaugeResizeAction = new GaugeResizeAction(this, this.gauge.Width, this.gauge.Height, this.gauge.Width, value);
                    gaugeResizeAction.Do();
                    AddAction(gaugeResizeAction);
				}
			}
		}

		/// <summary>
		/// Setting records and applies an action only when the value differs.
		/// </summary>
		public float GaugeTransparency
		{
			get
			{
				return gauge.Transparency;
			}
			set
			{
				if (gauge.Transparency != value)
				{
					GaugeTransparencyAction action = new GaugeTransparencyAction(this, this.gauge.Transparency, value);
                    action.Do();
                    AddAction(action);
				}
			}
		}

		/// <summary>
		/// Setting records and applies an action only when the value differs.
		/// </summary>
		public float GaugeRotation
		{
			get
			{
				return gauge.GaugeRotation;
			}
			set
			{
				if (gauge.GaugeRotation != value)
				{
					GaugeRotationAction action = new GaugeRotationAction(this, this.gauge.GaugeRotation, value);
                    action.Do();
                    AddAction(action);
				}
			}
		}

		public ObservableCollection<Input> GaugeInputs
		{
			get
			{
				return gauge.Inputs;
			}
		}

		public bool HasASingleInputSelection
		{
			get
			{
				return inputsListBox.SelectedItems.Count == 1;
			}
		}

		public Canvas Canvas
		{
			get
			{
				return canvas;
			}
		}

		/// <summary>
		/// The grid is hidden, not collapsed, so the canvas layout does not change when toggled.
		/// </summary>
		public bool ShowGrid
		{
			get
			{
				return showGrid;
			}
			set
			{
				showGrid = value;
				if (showGrid)
				{
					canvasGridRect.Visibility = Visibility.Visible;
				}
				else
				{
					canvasGridRect.Visibility = Visibility.Hidden;
				}
				OnPropertyChanged("ShowGrid");
			}
		}

		/// <summary>
		/// Stored on the gauge itself and redrawn at once.
		/// </summary>
		public bool ShowGuides
		{
			get
			{
				return gauge.ShowGuides;
			}
			set
			{
				gauge.ShowGuides = value;
				DrawGauge();
				OnPropertyChanged("ShowGuides");
			}
		}

		public bool HasASelection
		{
			get
			{
				return componentsTree.SelectedItems.Count > 0;
			}
		}

		public bool HasASingleSelection
		{
			get
			{
				return componentsTree.SelectedItems.Count == 1;
			}
		}

		public bool HasASingleSelectionOrNone
		{
			get
			{
				return (HasASingleSelection || !HasASelection);
			}
		}

		/// <summary>
		/// True only when the raw flag is set and the stack position differs from the save point,
		/// so undoing back to the saved state reports no changes even though gaugeChanged stays
		/// true. The setter rebuilds the title only when this effective value flips.
		/// </summary>
		public bool GaugeChanged
		{
			get
			{
				return actionStack.ActionIndex != actionStack.LastSaveActionIndex && gaugeChanged;
			}
			set
			{
				gaugeChanged = value;
				if (GaugeChanged != oldGaugeChanged)
				{
					SetWindowTitle();
					oldGaugeChanged = GaugeChanged;
				}
			}
		}

		public ObservableCollection<Actions.Action> ActionStack
		{
			get
			{
				return actionStack.Stack;
			}
		}

		public bool CanUndo
		{
			get
			{
				return actionStack.CanUndo;
			}
		}

		public bool CanRedo
		{
			get
			{
				return actionStack.CanRedo;
			}
		}

		public string[] ZoomStrings
		{
			get
			{
				return GaugeDesigner.zoomStrings;
			}
		}

		/// <summary>
		/// Valid only after zoomComboBox has made a first selection; while zoomLevelIndex is -1 the
		/// index is out of range.
		/// </summary>
		public double GaugeZoomMultiplier
		{
			get
			{
				return GaugeDesigner.zoomMultipliers[zoomLevelIndex];
			}
		}

		public bool CanSave
		{
			get
			{
				return !gauge.IsReadOnly;
			}
		}

		public bool IsNotProjectGauge
		{
			get
			{
				return !gauge.IsProjectGauge;
			}
		}

        /// <summary>
        /// Limits applied by ValidateNewGaugeDimension to typed and spun sizes.
        /// </summary>
        public static float MinGaugeDimension
        {
            get
            {
                return 1f;
            }
        }

        public static float MaxGaugeDimension
        {
            get
            {
                return 2000f;
            }
        }

		public Brush GaugeThumbnailBackgroundBrush
		{
			get
			{
				return gauge.ThumbnailBackgroundBrush;
			}
		}

		public ColorSettings GaugeThumbnailBackgroundColorSettings
		{
			get
			{
				return gauge.ThumbnailBackgroundColorSettings;
			}
		}

        /// <summary>
        /// True when either list has a selection; OnDeleteCmdExecuted checks inputs first.
        /// </summary>
        public bool CanDelete
        {
            get
            {
                return (this.inputsListBox.SelectedIndex != -1 || this.componentsTree.SelectedIndex != -1);
            }
        }

		/// <summary>
		/// Null until the first successful SaveGauge of a project gauge, and always null outside a
		/// project.
		/// </summary>
		public GaugeSettings LastSaveGaugeSettings
		{
			get
			{
				return this.lastSaveGaugeSettings;
			}
		}
		#endregion

        #region Pin Your Pane

        /// <summary>
        /// A collapsed flyout button means the pane is docked, so the pin toggles between docked
        /// and floating.
        /// </summary>
        public void pane1Pin_Click(Object sender, RoutedEventArgs e)
        {
            if (this.pane1Button.Visibility == System.Windows.Visibility.Collapsed)
            {
                UndockPane(1);
            }
            else
            {
                DockPane(1);
            }
        }

        public void pane2Pin_Click(Object sender, RoutedEventArgs e)
        {
            if (this.pane2Button.Visibility == System.Windows.Visibility.Collapsed)
            {
                UndockPane(2);
            }
            else
            {
                DockPane(2);
            }
        }

        public void pane3Pin_Click(Object sender, RoutedEventArgs e)
        {
            if (this.pane3Button.Visibility == System.Windows.Visibility.Collapsed)
            {
                UndockPane(3);
            }
            else
            {
                DockPane(3);
            }
        }

        /// <summary>
        /// Shows this floating pane's layer above the others by z-index and collapses any other
        /// floating layer; docked layers stay visible.
        /// </summary>
        public void pane1Button_MouseEnter(Object sender, RoutedEventArgs e)
        {
            layer1.Visibility = System.Windows.Visibility.Visible;
            Panel.SetZIndex(layer1, 1);
            Panel.SetZIndex(layer2, 0);
            Panel.SetZIndex(layer3, 0);

            if (this.pane2Button.Visibility == System.Windows.Visibility.Visible)
            {
                layer2.Visibility = System.Windows.Visibility.Collapsed;
            }

            if (this.pane3Button.Visibility == System.Windows.Visibility.Visible)
            {
                layer3.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        public void pane2Button_MouseEnter(Object sender, RoutedEventArgs e)
        {
            layer2.Visibility = System.Windows.Visibility.Visible;
            Panel.SetZIndex(layer1, 0);
            Panel.SetZIndex(layer2, 1);
            Panel.SetZIndex(layer3, 0);

            if (this.pane1Button.Visibility == System.Windows.Visibility.Visible)
            {
                layer1.Visibility = System.Windows.Visibility.Collapsed;
            }

            if (this.pane3Button.Visibility == System.Windows.Visibility.Visible)
            {
                layer3.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        public void pane3Button_MouseEnter(Object sender, RoutedEventArgs e)
        {
            layer3.Visibility = System.Windows.Visibility.Visible;
            Panel.SetZIndex(layer1, 0);
            Panel.SetZIndex(layer2, 0);
            Panel.SetZIndex(layer3, 1);

            if (this.pane1Button.Visibility == System.Windows.Visibility.Visible)
            {
                layer1.Visibility = System.Windows.Visibility.Collapsed;
            }

            if (this.pane2Button.Visibility == System.Windows.Visibility.Visible)
            {
                layer2.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Moving onto the main area hides every floating flyout.
        /// </summary>
        public void layer0_MouseEnter(Object sender, RoutedEventArgs e)
        {
            if (this.pane1Button.Visibility == System.Windows.Visibility.Visible)
            {
                layer1.Visibility = System.Windows.Visibility.Collapsed;
            }

            if (this.pane2Button.Visibility == System.Windows.Visibility.Visible)
            {
                layer2.Visibility = System.Windows.Visibility.Collapsed;
            }

            if (this.pane3Button.Visibility == System.Windows.Visibility.Visible)
            {
                layer3.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Hovering a layer keeps it open and hides the other floating flyouts.
        /// </summary>
        public void layer1_MouseEnter(Object sender, RoutedEventArgs e)
        {
            if (this.pane2Button.Visibility == System.Windows.Visibility.Visible)
            {
                layer2.Visibility = System.Windows.Visibility.Collapsed;
            }

            if (this.pane3Button.Visibility == System.Windows.Visibility.Visible)
            {
                layer3.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        public void layer2_MouseEnter(Object sender, RoutedEventArgs e)
        {
            if (this.pane1Button.Visibility == System.Windows.Visibility.Visible)
            {
                layer1.Visibility = System.Windows.Visibility.Collapsed;
            }

            if (this.pane3Button.Visibility == System.Windows.Visibility.Visible)
            {
                layer3.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        public void layer3_MouseEnter(Object sender, RoutedEventArgs e)
        {
            if (this.pane1Button.Visibility == System.Windows.Visibility.Visible)
            {
                layer1.Visibility = System.Windows.Visibility.Collapsed;
            }

            if (this.pane2Button.Visibility == System.Windows.Visibility.Visible)
            {
                layer2.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Collapses the pane's flyout button, shows the upright pin and adds placeholder columns
        /// so other layers keep room for it: layer0 always gets the pane's column, layer1 holds
        /// clones for panes 2 and 3 and layer2 for pane 3, each added only while both that pane and
        /// the layer's own pane are docked. The separator is hidden once all three are docked.
        /// paneNumber must be 1 to 3.
        /// </summary>
        public void DockPane(int paneNumber)
        {
            switch (paneNumber)
            {
                case 1:
                    this.pane1Button.Visibility = System.Windows.Visibility.Collapsed;
                    this.pane1PinImage.Source = new BitmapImage(new Uri("Resources\\pin.png", UriKind.Relative));

                    layer0.ColumnDefinitions.Add(this.column1CloneForLayer0);
                    if (this.pane2Button.Visibility == System.Windows.Visibility.Collapsed)
                    {
                        layer1.ColumnDefinitions.Add(this.column2CloneForLayer1);
                    }
                    if (this.pane3Button.Visibility == System.Windows.Visibility.Collapsed)
                    {
                        layer1.ColumnDefinitions.Add(this.column3CloneForLayer1);
                    }
                    break;

                case 2:
                    this.pane2Button.Visibility = System.Windows.Visibility.Collapsed;
                    this.pane2PinImage.Source = new BitmapImage(new Uri("Resources\\pin.png", UriKind.Relative));

                    layer0.ColumnDefinitions.Add(this.column2CloneForLayer0);
                    if (this.pane1Button.Visibility == System.Windows.Visibility.Collapsed)
                    {
                        layer1.ColumnDefinitions.Add(this.column2CloneForLayer1);
                    }
                    if (this.pane3Button.Visibility == System.Windows.Visibility.Collapsed)
                    {
                        layer2.ColumnDefinitions.Add(this.column3CloneForLayer2);
                    }
                    break;

                case 3:
                    this.pane3Button.Visibility = System.Windows.Visibility.Collapsed;
                    this.pane3PinImage.Source = new BitmapImage(new Uri("Resources\\pin.png", UriKind.Relative));

                    layer0.ColumnDefinitions.Add(this.column3CloneForLayer0);
                    if (this.pane1Button.Visibility == System.Windows.Visibility.Collapsed)
                    {
                        layer1.ColumnDefinitions.Add(this.column3CloneForLayer1);
                    }
                    if (this.pane2Button.Visibility == System.Windows.Visibility.Collapsed)
                    {
                        layer2.ColumnDefinitions.Add(this.column3CloneForLayer2);
                    }
                    break;

                default:
                    throw new Exception("Illegal paneNumber argument to DockPane(): " + paneNumber);
            }

            if (this.pane1Button.Visibility == System.Windows.Visibility.Collapsed &&
                this.pane2Button.Visibility == System.Windows.Visibility.Collapsed &&
                this.pane3Button.Visibility == System.Windows.Visibility.Collapsed)
            {
                this.buttonBarSeparator.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Reverses DockPane; removing a definition that is not in the collection does nothing, so
        /// all of the pane's clones are removed without checks. The separator is shown because at
        /// least one pane now floats.
        /// </summary>
        public void UndockPane(int paneNumber)
        {
            switch (paneNumber)
            {
                case 1:
                    layer1.Visibility = System.Windows.Visibility.Collapsed;
                    this.pane1Button.Visibility = System.Windows.Visibility.Visible;
                    this.pane1PinImage.Source = new BitmapImage(new Uri("Resources\\pinHorizontal.png", UriKind.Relative));

                    layer0.ColumnDefinitions.Remove(this.column1CloneForLayer0);
                    layer1.ColumnDefinitions.Remove(this.column2CloneForLayer1);
                    layer1.ColumnDefinitions.Remove(this.column3CloneForLayer1);
                    break;
                case 2:
                    layer2.Visibility = System.Windows.Visibility.Collapsed;
                    this.pane2Button.Visibility = System.Windows.Visibility.Visible;
                    this.pane2PinImage.Source = new BitmapImage(new Uri("Resources\\pinHorizontal.png", UriKind.Relative));

                    layer0.ColumnDefinitions.Remove(this.column2CloneForLayer0);
                    layer1.ColumnDefinitions.Remove(this.column2CloneForLayer1);
                    layer2.ColumnDefinitions.Remove(this.column3CloneForLayer2);
                    break;
                case 3:
                    layer3.Visibility = System.Windows.Visibility.Collapsed;
                    this.pane3Button.Visibility = System.Windows.Visibility.Visible;
                    this.pane3PinImage.Source = new BitmapImage(new Uri("Resources\\pinHorizontal.png", UriKind.Relative));

                    layer0.ColumnDefinitions.Remove(this.column3CloneForLayer0);
                    layer1.ColumnDefinitions.Remove(this.column3CloneForLayer1);
                    layer2.ColumnDefinitions.Remove(this.column3CloneForLayer2);
                    break;
                default:
                    throw new Exception("Illegal paneNumber argument to UndockPane(): " + paneNumber);
            }

            this.buttonBarSeparator.Visibility = System.Windows.Visibility.Visible;
        }
        #endregion

        #region Layer0
        /// <summary>
        /// Gives the selection adorner the ratio of the canvas's unscaled width to the view box
        /// width, e.g. 0.5 at 200%; zero widths before layout are skipped to avoid dividing by
        /// zero.
        /// </summary>
        protected void viewBoxLayoutUpdated(Object sender, EventArgs a)
        {
            if (selectionBoxAdorner != null && canvas.ActualWidth != 0 && gaugeViewBox.ActualWidth != 0)
            {
                selectionBoxAdorner.SetAdornerZoom(canvas.ActualWidth / gaugeViewBox.ActualWidth);
            }
        }
        #endregion

        #region Zoom
		/// <summary>
		/// Changes only the combo box; OnZoomSelectionChanged does the work.
		/// </summary>
		private void OnZoomIn(Object sender, RoutedEventArgs e)
		{
			if (zoomLevelIndex < (zoomStrings.Length-1))
			{
				zoomComboBox.SelectedIndex = zoomLevelIndex+1;
			}
		}

		private void OnZoomOut(Object sender, RoutedEventArgs e)
		{
			if (zoomLevelIndex > 0)
			{
				zoomComboBox.SelectedIndex = zoomLevelIndex-1;
			}
		}

		/// <summary>
		/// Applies the selected multiplier to the view box size; the first call, from Initialize,
		/// is recognised by zoomLevelIndex still being -1 and writes no status message.
		/// </summary>
		private void OnZoomSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			bool wasNewlyConstructed = zoomLevelIndex == -1;

			this.zoomLevelIndex = zoomComboBox.SelectedIndex;
            
            double zoomMultiplier = GaugeZoomMultiplier;
        
            gaugeViewBox.Width = this.gauge.Width * zoomMultiplier;
            gaugeViewBox.Height = this.gauge.Height * zoomMultiplier;
			if (!wasNewlyConstructed)
			{
				statusText.Text = "Zoom set to " + zoomStrings[zoomComboBox.SelectedIndex];
			}
		}
		#endregion

		private void OnClickHelp(Object sender, RoutedEventArgs e)
		{
			WelriRa.Help.WelriRaHelpProvider.ShowGaugeDesignerLayout();
		}
	}
}
