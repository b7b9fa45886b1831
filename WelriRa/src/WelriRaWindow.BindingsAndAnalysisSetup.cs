/*
 * Exposes the window's state to XAML bindings as properties computed from the loaded project, the
 * list-box selections, the media element and the sliders, and raises PropertyChanged for the
 * values it changes itself. Setters that edit project data build an Action holding the old and new
 * values, apply it with Do and push it with AddAction so it can be undone. The analysis region
 * drives two tabs: entry 0 of analysisTabInfo is the time tab and entry 1 the distance tab, and
 * analysisTabIndex picks between them. InitializeAnalysis must run before any other analysis
 * method, since they all index those two entries. AddProjectToAnalysis then sets
 * analysisInitialized, which UpdateAnalysisLapCheckBoxes needs before it builds the per-logger lap
 * check boxes that UpdateChartManager feeds into the ChartManager.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Markup;
using System.IO;
using System.Diagnostics;
using System.ComponentModel;
using WelriRa.Actions;
using WelriRa.Actions.MainWindowActions;
using ZedGraph;

namespace WelriRa
{
    /// <summary>
    /// Interaction logic for WelriRaWindow.xaml
    /// </summary>
    public partial class WelriRaWindow : System.Windows.Window, INotifyPropertyChanged,
        WelriRa.Actions.MainWindowActions.IActionHandler, IComponentResizeHandler
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The handler is copied to a local first, so a subscriber detaching between the null test
        /// and the call cannot cause a null reference.
        /// </summary>
        private void OnPropertyChanged(string name)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(name));
        }

        #region Project Info Bindings

        /// <summary>
        /// Position is in milliseconds. The setter clamps to the slider selection: with a selection
        /// of 1000–5000, a value of 7000 seeks to 5000 and 200 seeks to 1000. The (long) cast drops
        /// fractional milliseconds, so 1234.7 becomes 1234 ms, or 12,340,000 ticks. No change
        /// notification is raised here.
        /// </summary>
        public double MediaPosition { get { return mediaElement.Position.TotalMilliseconds; }
            set
            {
                try
                {
                    // do not allow Media Position to go outside of the selection bounds
                    var position = Math.Min(Math.Max(value, videoSlider.SelectionStart), videoSlider.SelectionEnd);
                    var timeSpan = new TimeSpan((long)position * TimeSpan.TicksPerMillisecond);
                    mediaElement.Position = timeSpan;
                    videoSlider.Value = position;
                }
                catch (Exception ex)
                {
                    // Exceptions are written to the trace and not rethrown. A seek that fails
                    // after the media position is set can leave the slider at its old value.
                    Trace.WriteLine("Caught exception setting MediaPosition: " + ex.Message);
                    Trace.WriteLine(ex.StackTrace);
                }

            } }

        /// <summary>
        /// The media element's IsEnabled flag doubles as the loaded flag. VideoSliderEnabled is
        /// also notified because its getter reads this property.
        /// </summary>
        public bool MediaIsLoaded { get { return this.mediaElement.IsEnabled; }
            set
            {
                mediaElement.IsEnabled = value;
                OnPropertyChanged("MediaIsLoaded");
                OnPropertyChanged("VideoSliderEnabled");
            }
        }

        public ObservableCollection<string> SyncLapList { get { return lapList; } }

        public ObservableCollection<Actions.Action> ActionStack { get { return actionStack.Stack; } }

        /// <summary>
        /// These pass through to the action stack; this file raises no change notification for
        /// them.
        /// </summary>
        public bool CanUndo { get { return actionStack.CanUndo; } }
        public bool CanRedo { get { return actionStack.CanRedo; } }

        /// <summary>
        /// Hidden keeps the grid rectangle's layout space, so toggling it does not shift the
        /// canvas.
        /// </summary>
        public bool ShowGrid { get { return showGrid; }
            set {
                showGrid = value;
                canvasGridRect.Visibility = showGrid ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
                OnPropertyChanged("ShowGrid");
            }
        }

        /// <summary>
        /// Both read the live selection count, so a count of zero makes each false and
        /// AlignmentEnabled false too.
        /// </summary>
        public bool HasAProjectGaugeSelected { get { return projectGaugeListBox.SelectedItems.Count > 0; } }
        public bool HasASingleProjectGaugeSelected { get { return projectGaugeListBox.SelectedItems.Count == 1; } }

        public bool AlignmentEnabled { get { return this.HasAProjectGaugeSelected; } }

        public double Volume { get { return mediaElement.Volume; } set { mediaElement.Volume = value; } }

        /// <summary>
        /// Returns null without a project, while ProjectVideoInputFile returns an empty string in
        /// that case.
        /// </summary>
        public string ProjectName { get {
                if (project == null)
                    return null;
                return project.Name;
            }
        }

        /// <summary>
        /// The setter requires a loaded project with non-null notes. It records an action only when
        /// the text really changes, so assigning the same notes adds nothing to the undo stack.
        /// </summary>
        public string ProjectNotes {
            get
            {
                if (project == null)
                    return null;
                return project.Notes;
            }
            set
            {
                if (!project.Notes.Equals(value))
                {
                    ProjectNotesChangeAction action = new ProjectNotesChangeAction(this, project.Notes, value);
                    action.Do();
                    AddAction(action);
                }
            }
        }

        public string ProjectVideoInputFile { get {
                if (project == null)
                    return "";
                return project.VideoInputFile;
            }
        }

        /// <summary>
        /// Returns only the file name part: a video at "videos/run1.mp4" shows "run1.mp4". It is
        /// empty without a project or without a video.
        /// </summary>
        public string ProjectVideoInputFileTag
        {
            get
            {
                if (project == null)
                    return "";
                if (string.IsNullOrEmpty(project.VideoInputFile))
                    return "";
                else
                    return new FileInfo(project.VideoInputFile).Name;
            }
        }

        /// <summary>
        /// Blue marks a video whose unique ID matches, through DataProfile.UniqueIDsEqual, the ID
        /// of at least one data logger in the project. Black covers every other case, including no
        /// project and an empty video ID.
        /// </summary>
        public Brush ProjectVideoInputFileTagBrush
        {
            get
            {
                if (project != null && !string.IsNullOrEmpty(project.VideoUniqueID))
                {
                    foreach (DataProfile dataLogger in project.DataLoggerList)
                    {
                        if (DataProfile.UniqueIDsEqual(project.VideoUniqueID, dataLogger.UniqueID))
                        {
                            return Brushes.Blue;
                        }
                    }
                }
                return Brushes.Black;
            }
        }

        /// <summary>
        /// With a project, CanAddProjectVideoFile and HasAProjectVideoFile are opposites. Without
        /// one, both are false.
        /// </summary>
        public bool CanAddProjectVideoFile { get { return project != null && (project.VideoInputFile == null || project.VideoInputFile.Length == 0); } }

        public bool HasAProjectVideoFile { get { return project != null && project.VideoInputFile != null && project.VideoInputFile.Length != 0; } }

        public ObservableCollection<Gauge> ProjectGauges { get { if (project == null)return null; return project.Gauges; } }

        public ObservableCollection<DataProfile> ProjectDataLoggerList { get { if (project == null)return null;  return project.DataLoggerList;}}

        public bool HasAProjectDataLoggerSelected { get { return dataFileListBox.SelectedItems.Count > 0; } }
        public bool HasASingleProjectDataLoggerSelected { get { return dataFileListBox.SelectedItems.Count == 1; } }

        /// <summary>
        /// Saving is needed only when the action stack has moved since the last save and the
        /// project flag is also set. Undoing back to the saved index therefore reports false even
        /// if the flag is still true.
        /// </summary>
        public bool ProjectNeedToSave
        {
            get
            {
                if (project == null)
                    return false;
                else
                    return actionStack.ActionIndex != actionStack.LastSaveActionIndex && this.project.NeedToSave;
            }
            // The setter does nothing without a project. It compares the recomputed getter with
            // oldNeedToSave, so the title is rebuilt only when the combined result flips, not on
            // every assignment.
            set
            {
                if (project == null)
                    return;
                this.project.NeedToSave = value;
                // only need to refresh window title when value changes
                if (ProjectNeedToSave != oldNeedToSave)
                {
                    SetWindowTitle();
                    oldNeedToSave = ProjectNeedToSave;
                }
            }
        }

        /// <summary>
        /// Both overscan setters need a loaded project. They pass the action the old triple (use,
        /// show, percentage) and a new triple that differs only in the field being set, so undo
        /// restores all three together.
        /// </summary>
        public bool ProjectUseSafeArea
        {
            get
            {
                if (project == null)
                    return false;
                else
                    return project.UseSafeArea;
            }

            set
            {
                if (project.UseSafeArea != value)
                {
                    OverscanSettingsChangeAction action = new OverscanSettingsChangeAction(this, project.UseSafeArea,
                        project.ShowSafeArea, project.OverscanPercentage, value,
                        project.ShowSafeArea, project.OverscanPercentage);
                    action.Do();
                    AddAction(action);
                }
            }
        }

        public bool ProjectShowSafeArea
        {
            get
            {
                if (project == null)
                    return false;
                else
                    return project.ShowSafeArea;
            }

            set
            {
                if (project.ShowSafeArea != value)
                {
                    OverscanSettingsChangeAction action = new OverscanSettingsChangeAction(this, project.UseSafeArea,
                        project.ShowSafeArea, project.OverscanPercentage, project.UseSafeArea,
                        value, project.OverscanPercentage);
                    action.Do();
                    AddAction(action);
                }
            }
        }

        #endregion


        #region Sync Bindings

        /// <summary>
        /// Returns 0 when no input is selected. The combo box index is used straight as an index
        /// into DataLoggerList, so the two lists must keep the same order.
        /// </summary>
        public double DataSyncOffset { get { if (InputComboBox.SelectedIndex == -1)return 0; return project.DataLoggerList[InputComboBox.SelectedIndex].SyncOffset; } }

        public bool SyncDataWithVideo
        {
            get
            {
                if (InputComboBox.SelectedIndex == -1)
                    return false;
                return project.DataLoggerList[InputComboBox.SelectedIndex].Synced;
            }
            // Does nothing while no input is selected. Turning sync on stores the offset
            // mapTimeSlider.Value minus the video slider position converted from milliseconds: a
            // map time of 125.5 and a video position of 20000 ms give 125.5 − 20 = 105.5. Turning
            // it off stores offset 0. Both paths go through a DataSyncAction so they can be
            // undone.
            set
            {
                if (InputComboBox.SelectedIndex == -1)
                    return;
                DataSyncAction action = null;
                if (value)
                {
                    action = new DataSyncAction(this, InputComboBox.SelectedIndex, true, mapTimeSlider.Value - (videoSlider.Value / 1000.0));
                }
                else
                {
                    action = new DataSyncAction(this, InputComboBox.SelectedIndex, false, 0); ;
                }
                action.Do();
                AddAction(action);
            }
        }

        public bool CenterOnPosition
        {
            get { return centerOnPosition; }
            // Enabling the option redraws the indicator bitmaps at once, so the view jumps to the
            // current position without waiting for the next update.
            set
            {
                centerOnPosition = value;
                if (value)
                    UpdateIndicatorBitmaps();
                OnPropertyChanged("CenterOnPosition");
            }

        }
        #endregion

        /// <summary>
        /// The thumbnails come from the GaugeManager singleton, so every binding to this property
        /// shares one collection.
        /// </summary>
        public ObservableCollection<GaugeManager.GaugeThumb> GaugeToolBoxThumbnails { get { return GaugeManager.Singleton.GaugeThumbs; } }

        public bool CanCreateVideo { get { return project != null && !string.IsNullOrEmpty(this.project.VideoInputFile); } }

        /// <summary>
        /// The sync map shows only when position tracking is on, an input is selected, and that
        /// logger has GPS X/Y data.
        /// </summary>
        public bool ShowSyncMap
        {
            get
            {
                if (!trackPosition || InputComboBox.SelectedIndex < 0)
                    return false;
                return ((DataProfile)InputComboBox.SelectedItem).HasGpsXYData;
            }
        }

        public bool TrackPosition
        {
            get { return trackPosition; }
            // Turning tracking off dims the map and its scroll viewer to 0.2 opacity instead of
            // hiding them. KeepPositionVisibleEnabled and ShowSyncMap are notified because both
            // read trackPosition.
            set { trackPosition = value;
                if(value)
                {
                    mapBrush.Opacity = mapScrollViewer.Opacity = 1.0;
                }
                else
                {
                    mapBrush.Opacity = mapScrollViewer.Opacity = 0.2;
                }
                OnPropertyChanged("TrackPosition");
                OnPropertyChanged("KeepPositionVisibleEnabled");
                OnPropertyChanged("ShowSyncMap");
            }
        }

        public bool HasASingleToolboxGaugeSelected { get { return gaugeListBox.SelectedItems.Count == 1; } }
        public bool HasASingleEditableToolboxGaugeSelected
        {
            get
            {
                // A single selected toolbox gauge counts as editable only if its gauge is not
                // read-only.
                if (!HasASingleToolboxGaugeSelected)
                    return false;
                return !((GaugeManager.GaugeThumb)gaugeListBox.SelectedItem).Gauge.IsReadOnly;
            }
        }

        public bool HasAToolboxGaugeSelected { get { return gaugeListBox.SelectedItems.Count > 0; } }
        /// <summary>
        /// An empty selection gives false. Otherwise one read-only gauge in the selection makes the
        /// whole result false.
        /// </summary>
        public bool HasOnlyEditableToolboxGaugesSelected
        {
            get
            {
                if (!HasAToolboxGaugeSelected)
                    return false;
                foreach (GaugeManager.GaugeThumb gaugeThumb in gaugeListBox.SelectedItems)
                    if (gaugeThumb.Gauge.IsReadOnly)
                        return false;
                return true;
            }
        }
        public bool CanCopyGaugeToProject { get { return HasASingleToolboxGaugeSelected && project != null; } }

        /// <summary>
        /// True when any of the four list boxes has a selection, whichever one the delete then
        /// applies to.
        /// </summary>
        public bool CanDelete
        {
            get
            {
                return (dataFileListBox.SelectedIndex != -1 || projectGaugeListBox.SelectedIndex != -1 ||
                    splitsListBox.SelectedIndex != -1 || this.gaugeListBox.SelectedIndex != -1);
            }
        }

        public bool ShowGauges {
            get { return showGauges; }
            // Showing gauges makes the overlay visible and redraws it. Hiding them also removes
            // the preview gauges. The selection box is refreshed in both cases after the
            // notification.
            set { showGauges = value;
                if(showGauges)
                {
                    overlayImage.Visibility = System.Windows.Visibility.Visible;
                    DrawGauges();
                }
                else
                {
                    overlayImage.Visibility = System.Windows.Visibility.Hidden;
                    HidePreviewGauges();
                }
                OnPropertyChanged("ShowGauges");
                UpdateGaugeSelectionBox();
            }
        }

        public bool RotateVideoChecked
        {
            get
            {
                return rotateVideoChecked;
            }

            // The check box maps to VideoAngle 180 when checked and 0 when not. VideoAngle raises
            // its own change notification.
            set
            {
                rotateVideoChecked = value;
                if(RotateVideoChecked) 
                    VideoAngle = 180;
                else
                    VideoAngle = 0;
                OnPropertyChanged("RotateVideoChecked");
            }
        }


        public float VideoAngle
        {
            get
            {
                return videoAngle;
            }
            set
            {
                videoAngle = value;
                OnPropertyChanged("VideoAngle");
            }
        }

        /// <summary>
        /// Each of these also needs the sync grid to be enabled. CanSync reads
        /// project.VideoInputFile, so it needs a loaded project.
        /// </summary>
        public bool KeepPositionVisibleEnabled { get { return SyncGrid.IsEnabled && ShowSyncMap; } }
        public bool SetFinishEnabled { get { return SyncGrid.IsEnabled && setFinishButton.IsEnabled; } }
        public bool RemoveSplitEnabled { get { return SyncGrid.IsEnabled && deleteSplitButton.IsEnabled; } }
        public bool CanSync { get { return SyncGrid.IsEnabled && !(project.VideoInputFile == null || project.VideoInputFile.Length == 0); } }

        public bool HasASplitSelection { get { return splitsListBox.SelectedItem != null; } }

        /// <summary>
        /// On the two analysis tabs the video slider is enabled only when "seek with data" is
        /// explicitly unchecked; a null (indeterminate) check state also disables it. On other tabs
        /// only the media state counts.
        /// </summary>
        public bool VideoSliderEnabled { get {
                if (tabControl1.SelectedItem == analysisByTimeTabItem || tabControl1.SelectedItem == analysisByDistanceTabItem)
                {
                    return seekWithDataCheckBox.IsChecked == false && this.MediaIsLoaded;  // seek with data check box unchecked and media
                }
                else
                    return this.MediaIsLoaded;
            }
        }

        public bool SyncTabHasDataSelected { get { return InputComboBox.SelectedIndex >= 0; } }

        /// <summary>
        /// Setting the flag also notifies GaugeToolboxNotRefreshing, because that property is its
        /// inverse and has no setter of its own.
        /// </summary>
        public bool GaugeToolboxRefreshing { get { return this.gaugeToolboxRefreshing; } set { this.gaugeToolboxRefreshing = value; OnPropertyChanged("GaugeToolboxRefreshing");OnPropertyChanged("GaugeToolboxNotRefreshing"); } }
        public bool GaugeToolboxNotRefreshing { get { return !GaugeToolboxRefreshing; } }

        #region analysis

        //Calculate the sum of the lap times for all the input file checked
        private void CalculateAnalysisSliderMaximum(AnalysisTabInfo ati, DataProfile logger)
        {
            // On the time tab the total adds the lap times of checked boxes with a non-negative
            // tag, which skips "All Laps" (−1) and "Fastest Lap" (−2). For example, laps of 62.1
            // and 61.8 give 123.9. On the distance tab the total is the reference logger's fastest
            // lap time times the number of laps mapped for this logger: 60 × 3 = 180. Without a
            // reference logger, the distance total stays 0.
            double min = 0;
            if (analysisTabIndex == 0) // time analysis
            {
                foreach (CheckBox cb in ati.lapComboBox.Items)
                {
                    int index = (int)cb.Tag;
                    if (cb.IsChecked == true && index >= 0)
                    {
                        min += logger.GetLapTime(index);
                    }
                }
            } 
            else if (project.ChartManager.RefLogger != null)
            {
                min = project.ChartManager.RefLogger.GetLapTime(project.ChartManager.RefLogger.FastestLap)
                    * project.ChartManager.Charts[1].InputsLapMap[logger.DataFilename].Count;
            }

            // set the slider maximum as the sum of the lap times
            if (Double.IsNaN(min) || min==0)
            {
                // A total of zero or NaN leaves no usable range, so the slider gets a placeholder
                // range of 0–100 and is disabled. Otherwise the slider runs from 0 to the total.
                // Either way the thumb returns to 0.
                ati.slider.Minimum = 0;
                ati.slider.Maximum = 100;
                ati.slider.Value = ati.slider.Minimum;
                ati.slider.IsEnabled = false;
            }
            else
            {
                ati.slider.Minimum = 0;
                ati.slider.Maximum = min;
                ati.slider.Value = ati.slider.Minimum;
                ati.slider.IsEnabled = true;
            }
        }

        //resetzoom to default on resize 
        //reset marker position and size to align with axis
        private void LineChartResizeEventHandler(object sender, EventArgs e)
        {
            // After the scale resets, the marker is resized and then put back at the current
            // slider value. The slider value is mapped onto the chart through the reference
            // logger, the selected input and that input's lap list from the ChartManager. An input
            // must be selected on the active tab.
            LineChart chart = project.ChartManager.Charts[analysisTabIndex].LineChart;
            chart.ResetScaleToDefault();
            chart.ResizeMarker();
            DataProfile logger = (DataProfile)analysisTabInfo[analysisTabIndex].inputComboBox.SelectedItem;
            chart.MoveMarker(analysisTabInfo[analysisTabIndex].slider.Value, project.ChartManager.RefLogger, logger,
                project.ChartManager.Charts[analysisTabIndex].InputsLapMap[logger.DataFilename]);
        }

        // Event handler for zoom in ZedGraph
        //restrict zoom to x-axis
        //reset marker position and size to align with axis
        public void ZoomEventHandler(ZedGraphControl sender, ZoomState oldState, ZoomState newState)
        {
            // Zoom changes are recorded as ChartZoomAction only while inActionStack is false. When
            // it is true, the whole handler is skipped, including the marker update.
            if(!inActionStack)
            {
                ChartZoomAction action = new ChartZoomAction(this, sender);
                AddAction(action);

                LineChart chart = project.ChartManager.Charts[analysisTabIndex].LineChart;
                // After recording the zoom, the bounds and axes are reapplied. Only then are the
                // marker's size and position recomputed against the new axis scale.
                chart.SetGraphBounds(-1e20, 1e20, 1e3);
                chart.ConfigureAxes();

                chart.ResizeMarker();
                DataProfile logger = (DataProfile)analysisTabInfo[analysisTabIndex].inputComboBox.SelectedItem;
                chart.MoveMarker(analysisTabInfo[analysisTabIndex].slider.Value, project.ChartManager.RefLogger, logger,
                    project.ChartManager.Charts[analysisTabIndex].InputsLapMap[logger.DataFilename]);
            }
        }

        // Populate the inputfiles combobox with the inputs from the project
        //populate laps combobox based on loggers inputs
        //configure graphs and markers based on inputs values
        private void UpdateAnalysisInputFiles()
        {
            // remove inputs from analysis charts
            if (project == null || project.DataLoggerList == null || ProjectDataLoggerList.Count == 0)
            {
                // With no project or no loggers, the charts are detached.
                // RemoveProjectFromAnalysis clears the hosts and all three combo box selections on
                // both tabs.
                int tabs = 2;
                for (int i = 0; i < tabs; i++)
                {
                    RemoveProjectFromAnalysis();
                }
            }
            else
            {
                // Hosts and handlers are wired only when the charts are not yet attached, so
                // adding more loggers does not subscribe the same handlers a second time.
                if (analysisTabInfo[0].ChartGroupBox.Content != project.ChartManager.Charts[0].LineChart.WindowsFormsHost)
                {
                    AddProjectToAnalysis();
                }
                // The lap check boxes are rebuilt before the first input is selected on both tabs,
                // so the selection handler sees lap lists that exist.
                UpdateAnalysisLapCheckBoxes();
                analysisTabInfo[0].inputComboBox.SelectedIndex = 0;
                analysisTabInfo[1].inputComboBox.SelectedIndex = 0;
                this.HandleInputSelectionChanged();
            }
            //Configure Graphs
            int tabCont = 2;
            // Both line charts get their default scale whenever a project exists, even when it has
            // no loggers.
            for (int i = 0; project != null && i < tabCont; i++)
            {
                project.ChartManager.Charts[i].LineChart.ResetScaleToDefault();
            }

        }

        //Add events to the UIComponnents in the tabs for analysis
        private void AddProjectToAnalysis()
        {
            // For each tab, the line, map and plot hosts get size and child-change handlers. Only
            // the line host also gets LayoutUpdated. Placing the hosts in the group boxes is what
            // UpdateAnalysisInputFiles later tests to avoid wiring twice. Setting
            // analysisInitialized enables lap check box building for that tab.
            int tabs = 2;
            for (int i = 0; i < tabs; i++)
            {
                AnalysisTabInfo ati = analysisTabInfo[i];
                if (this.project != null)
                {
                    project.ChartManager.Charts[i].LineChart.WindowsFormsHost.SizeChanged += OnWFSizeChangedEventHandler;
                    project.ChartManager.Charts[i].LineChart.WindowsFormsHost.ChildChanged += OnWinFormHostChildChanged;
                    project.ChartManager.Charts[i].LineChart.WindowsFormsHost.LayoutUpdated += OnWinFormHostLayoutUpdated;
                    project.ChartManager.Charts[i].MapChart.WindowsFormsHost.SizeChanged += OnWFSizeChangedEventHandler;
                    project.ChartManager.Charts[i].MapChart.WindowsFormsHost.ChildChanged += OnWinFormHostChildChanged;
                    project.ChartManager.Charts[i].PlotChart.WindowsFormsHost.SizeChanged += OnWFSizeChangedEventHandler;
                    project.ChartManager.Charts[i].PlotChart.WindowsFormsHost.ChildChanged += OnWinFormHostChildChanged;

                    ati.ChartGroupBox.Content = project.ChartManager.Charts[i].LineChart.WindowsFormsHost;
                    ati.MapGroupBox.Content = project.ChartManager.Charts[i].MapChart.WindowsFormsHost;
                    ati.PlotGroupBox.Content = project.ChartManager.Charts[i].PlotChart.WindowsFormsHost;

                    project.ChartManager.Charts[i].LineChart.ChartControl.ZoomEvent += ZoomEventHandler;
                    project.ChartManager.Charts[i].LineChart.ChartControl.Resize += LineChartResizeEventHandler;
                    project.ChartManager.Charts[i].MapChart.ChartControl.ZoomEvent += MapChartZoomEventHandler;
                    project.ChartManager.Charts[i].PlotChart.ChartControl.ZoomEvent += PlotChartZoomEventHandler;

                    ati.analysisInitialized = true;
                }
            }
        }

        /// <summary>
        /// Detaches the three chart hosts and clears the input, column and lap selections on both
        /// tabs. The event subscriptions made in AddProjectToAnalysis are not removed here.
        /// </summary>
        private void RemoveProjectFromAnalysis()
        {
            int tabs = 2;
            for (int i = 0; i < tabs; i++)
            {
                AnalysisTabInfo ati = analysisTabInfo[i];
                ati.ChartGroupBox.Content = null;
                ati.MapGroupBox.Content = null;
                ati.PlotGroupBox.Content = null;
                ati.inputComboBox.SelectedIndex = -1;
                ati.columnComboBox.SelectedIndex = -1;
                ati.lapComboBox.SelectedIndex = -1;
            }
        }

        //Add uncomponents to the list of tabinfo for the analysis charts
        private void InitializeAnalysis()
        {
            // The time tab is added first and the distance tab second, since analysisTabIndex 0
            // and 1 index this list in that order. Only the time tab's map and plot boxes
            // subscribe to LayoutUpdated. Each tab starts with an empty filename-to-check-box map.
            AnalysisTabInfo ati = new AnalysisTabInfo();
            ati.MainGrid = this.timeAnalysisMainGrid;
            ati.ChartGroupBox = timeChartGroupBox;
            ati.ChartGroupBox.SizeChanged += OnGroupBoxSizeChanged;
            ati.MapGroupBox = timeMapGroupBox;
            ati.MapGroupBox.SizeChanged += OnGroupBoxSizeChanged;
            ati.MapGroupBox.LayoutUpdated += OnGroupBoxLayoutUpdated;
            ati.PlotGroupBox = timeGPlotGroupBox;
            ati.PlotGroupBox.SizeChanged += OnGroupBoxSizeChanged;
            ati.PlotGroupBox.LayoutUpdated += OnGroupBoxLayoutUpdated;
            ati.inputComboBox = timeAnalysisInputComboBox;
            ati.columnComboBox = timeAnalysisColumnComboBox;
            ati.lapComboBox = timeAnalysisLapComboBox;
            ati.slider = timeChartSlider;
            ati.InputsLapMap = new Dictionary<string, List<CheckBox>>();
            analysisTabInfo.Add(ati);

            ati = new AnalysisTabInfo();
            ati.MainGrid = this.distanceAnalysisMainGrid;
            ati.ChartGroupBox = distanceChartGroupBox;
            ati.ChartGroupBox.SizeChanged += OnGroupBoxSizeChanged;
            ati.MapGroupBox = distanceMapGroupBox;
            ati.MapGroupBox.SizeChanged += OnGroupBoxSizeChanged;
            ati.PlotGroupBox = distanceGPlotGroupBox;
            ati.PlotGroupBox.SizeChanged += OnGroupBoxSizeChanged;
            ati.inputComboBox = distanceAnalysisInputComboBox;
            ati.columnComboBox = distanceAnalysisColumnComboBox;
            ati.lapComboBox = distanceAnalysisLapComboBox;
            ati.slider = distanceChartSlider;
            ati.InputsLapMap = new Dictionary<string, List<CheckBox>>();
            analysisTabInfo.Add(ati);
            // Zoom recording starts enabled.
            inActionStack = false;
        }

        //Add the laps selectedto the chartmanager
        private void UpdateChartManager()
        {
            // For the active tab, each logger's checked lap boxes become a list of lap indexes
            // that replaces that logger's entry in the ChartManager; the special boxes are skipped
            // by the tag test. For example, tags −1, −2, 0, 1, 2 with Lap 1 and Lap 3 checked give
            // [0, 2].
            foreach (KeyValuePair<string, List<CheckBox>> pair in analysisTabInfo[analysisTabIndex].InputsLapMap)
            {
                List<int> laps = new List<int>();
                foreach (CheckBox cb in pair.Value)
                {
                    int idx = (int)cb.Tag;
                    if (idx >= 0 && cb.IsChecked == true)
                    {
                        laps.Add(idx);
                    }
                }
                project.ChartManager.Charts[analysisTabIndex].InputsLapMap[pair.Key] = laps;
            }
        }

        //converts a double into a string time format
        private static string DoubleToTime(double value)
        {
            // Converts seconds to m:ss.fff. For example, 83.456 becomes "1:23.456" and −5.2
            // becomes "-0:05.200". Seconds are padded to two integer digits, and the decimal
            // separator follows the current culture.
            double x = (double)value;
            string answer = "";
            
            if (x < 0)
            {
                answer = "-";
                x = -x;
            }
            answer += System.Math.Truncate(x / 60) + ":";
            answer += string.Format("{0:00.000}", x % 60);
            return answer;
        }

        // populate the lapComboBox with checkboxes
        //inputs are identified by their index in the dataloggerlist
        private void UpdateAnalysisLapCheckBoxes()
        {

            //Handling the lapsCombobox
            foreach (DataProfile logger in project.DataLoggerList)
            {
                // Tab 0 always gets the logger. Tab 1 is the last tab, so break skips only tab 1,
                // for loggers whose GPS column test fails.
                for (int i = 0; i < 2; i++)  // for both analysis tabs
                {
                    // if second tab, only show if the file has GPS X and Y channels
                    if (i == 1 && (logger.GpsYColumnIndex == -1 || logger.GpsXColumnIndex == 0))
                    {
                        break;
                    }
                    AnalysisTabInfo ati = analysisTabInfo[i];
                    if (ati.analysisInitialized)
                    {
                        // The chart's lap map must already hold an entry for this logger's file
                        // name, because the loop below reads it without checking.
                        ChartManager.ChartInfo ci = project.ChartManager.Charts[i];

                        //Create checkboxes based on the data in the loggers
                        List<CheckBox> laps = new List<CheckBox>();
                        laps.Clear();
                        // The two special boxes come first, with tags −1 and −2. Real laps follow
                        // with tags 0 to LapCount−1, so a box at position p has tag p−2.
                        // GetSelectedLapRange depends on this layout.
                        laps.Add(new CheckBox { Content = "All Laps", Tag = -1 });
                        laps.Add(new CheckBox { Content = "Fastest Lap", Tag = -2, IsChecked = false });
                        bool allChecked = true;
                        int lap = 1;
                        for (int j = 0; j < logger.LapCount; j++)
                        {
                            // add one to the displayed text so lap array starts with Lap 1
                            CheckBox cb = new CheckBox { Content = "Lap " + lap + " " + DoubleToTime(logger.GetLapTime(lap-1)), Tag= lap - 1 };
                            laps.Add(cb);
                            // Initial check states come from the ChartManager's current lap list,
                            // so rebuilding keeps the user's selection. "Fastest Lap" is checked
                            // if the fastest lap is among the selected laps. "All Laps" is checked
                            // only if every lap is selected. For example, 3 laps mapped as [0, 1,
                            // 2] check "All Laps"; a logger with no laps also leaves allChecked
                            // true.
                            if (ci.InputsLapMap[logger.DataFilename].Contains(j))
                            {
                                cb.IsChecked = true;
                                if (j == logger.FastestLap)
                                    laps[1].IsChecked = true;
                            }
                            else
                            {
                                allChecked = false;
                            }
                            lap++;
                        }
                        if (allChecked)
                            laps[0].IsChecked = true;
                        // Every logger processed sets the combo box to index 1, the "Fastest Lap"
                        // box.
                        ati.lapComboBox.SelectedIndex = 1;
                        // Add to the checkbox list if it tag doesn't exists already
                        foreach (CheckBox cb in laps)
                        {
                            // Handlers are attached only after the initial IsChecked values are
                            // set. Setting them earlier would fire OnLapChecked while the list is
                            // still being built.
                            cb.Checked += OnLapChecked;
                            cb.Unchecked += OnLapUnchecked;
                        }
                        // An existing entry for the file name is replaced, so the previous check
                        // boxes for that logger are dropped from the map.
                        if (!ati.InputsLapMap.ContainsKey(logger.DataFilename))
                            ati.InputsLapMap.Add(logger.DataFilename, laps);
                        else
                            ati.InputsLapMap[logger.DataFilename] = laps;
                    }
                }
            }
        }

        //Returns a list of laps selected for the current Analysis tabs
        private List<int> GetSelectedLapRange(int tabIndex)
        {
            // Needs a selected input on the given tab, because the combo box index is used
            // directly as an index into DataLoggerList.
            AnalysisTabInfo ati = analysisTabInfo[tabIndex];
            DataProfile logger = project.DataLoggerList[ati.inputComboBox.SelectedIndex];
            List<CheckBox> lapCheckBoxList = ati.InputsLapMap[logger.DataFilename];
            List<int> selectedList = new List<int>();

            //Loops through the check boxes
            for (int i = 2; i < lapCheckBoxList.Count; i++)
            {

                if (lapCheckBoxList[i].IsChecked == true)
                {
                    selectedList.Add((int)lapCheckBoxList[i].Tag); //Check if selected
                }
            }
            return selectedList;
        }

        //Adds a new G-plot to the chart and pass the data by column and Time
        //G-plot: Accelartion vs Latticutde -X-AXIS and Y-AXIS is accelartion
        private void AddNewGPlot(AnalysisTabInfo ati)
        {
            //Get Columns Indexes
            List<int> lapRange = GetSelectedLapRange(analysisTabIndex);
            // The G-plot uses the logger's lateral-G column for X and the acceleration-G column
            // for Y, with no reference logger. It is registered under the name "G-Plot", which
            // RemoveGplot uses to find it again.
            DataProfile targetDataFile = project.DataLoggerList[ati.inputComboBox.SelectedIndex];
            DataProfile referenceLogger = null;
            project.ChartManager.Charts[analysisTabIndex].PlotChart.AddGraph(targetDataFile, referenceLogger, "G-Plot", 
                null, ati.inputComboBox.SelectedIndex, targetDataFile.LatGColumnIndex, targetDataFile.AccelGColumnIndex, lapRange);
        }

        //Adds a new map
        //X axis is the input GPS X column index
        //Y axis is the GPS input GPS Y column index
        private void AddNewMap(AnalysisTabInfo ati)
        {
            // The map is built from the laps checked on the active tab. It has no reference logger
            // and is registered under the name "Map".
            List<int> lapRange = GetSelectedLapRange(analysisTabIndex);
            DataProfile targetDataFile = project.DataLoggerList[ati.inputComboBox.SelectedIndex];
            DataProfile referenceLogger = null;
            project.ChartManager.Charts[analysisTabIndex].MapChart.AddGraph(targetDataFile, referenceLogger, "Map",
                null, ati.inputComboBox.SelectedIndex, targetDataFile.GpsXColumnIndex, targetDataFile.GpsYColumnIndex, lapRange);
        }

        //Remove a map from chart
        private void RemoveMap(AnalysisTabInfo ati)
        {
            // The graph is found by its name plus the selected logger's data file name, so only
            // that input's map is removed.
            DataProfile targetDataFile = project.DataLoggerList[ati.inputComboBox.SelectedIndex];
            project.ChartManager.Charts[analysisTabIndex].MapChart.RemoveGraph("Map", targetDataFile.DataFilename);

        }
        //Remove a G-plot from chart 
        private void RemoveGplot(AnalysisTabInfo ati)
        {
            // Uses the same name-plus-file-name lookup as RemoveMap, with the "G-Plot" name from
            // AddNewGPlot.
            DataProfile targetDataFile = project.DataLoggerList[ati.inputComboBox.SelectedIndex];
            project.ChartManager.Charts[analysisTabIndex].PlotChart.RemoveGraph("G-Plot", targetDataFile.DataFilename);
        }

        #endregion
        #region media bindings

        public void TestCreateVideo(string fileName)
        {
            // Passes the file name straight to CreateVideo.
            this.CreateVideo(fileName);
        }

        public void TestSetTrim(double Start, double End)
        {
            // Only the end trim is also written to the project, as VideoEndTrim. The start lives
            // only on the slider. Rearranging the adorners moves the trim handles to the new
            // bounds, and MediaPosition clamps seeks to these same bounds.
            this.videoSlider.SelectionStart = Start;
            this.videoSlider.SelectionEnd = this.project.VideoEndTrim = End;
            this.videoSliderAdorner.ArrangeAdorners();
        }
        #endregion

    }    
}
