/*
 * Runs the main window from construction to closing: the constructor loads the settings, sets up
 * the timers, renderer and slider adorners and restores the layout, OnActivated attaches the
 * adorners and handles the command line once, and OnClosing stores the layout and settings. Moving
 * videoSlider seeks the video, sets every synced data file to the video time and redraws the map
 * dots and the gauge overlay, while unsynced data on the sync tab is stepped through mapTimeSlider
 * by mapTimer. Starting either playback pauses the other. System.Drawing bitmaps reach WPF as PNG
 * streams, each kept until the next image replaces it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using Microsoft.Shell;
using WelriRa.Actions.MainWindowActions;
using WelriRa.Settings;

using ActionStack = WelriRa.Actions.ActionStack;
using Bitmap = System.Drawing.Bitmap;
using RectangleF = System.Drawing.RectangleF;

namespace WelriRa
{
    /// <summary>
    /// Construction, start-up and shut-down of the main window, video and data playback, the sync
    /// map and the overlay drawing.
    /// </summary>
    public partial class WelriRaWindow : Window, INotifyPropertyChanged, WelriRa.Actions.MainWindowActions.IActionHandler, IComponentResizeHandler
    {
        /// <summary>
        /// Receives the undoable actions passed to AddAction, such as the lap change recorded in
        /// OnSyncLapSelectionChanged.
        /// </summary>
        ActionStack actionStack = new ActionStack();
        List<AnalysisTabInfo> analysisTabInfo = new List<AnalysisTabInfo>();
        List<GaugeManager.GaugeThumb> tempGaugeCache = new List<GaugeManager.GaugeThumb>();
        object filterLocker = new object();
        object imageSequenceLocker = new object();
        /// <summary>
        /// Entries of the sync tab's lap combo box; index n is DataProfile.LapToDraw n.
        /// </summary>
        ObservableCollection<string> lapList = new ObservableCollection<string>();
        /// <summary>
        /// These start-up values are replaced from the stored settings in the constructor.
        /// </summary>
        bool centerOnPosition = true;
        bool trackPosition = true;
        bool showGauges = true;
        int spinMultiplier = 1;
        double brireDexLogoAspect = BRIREDEX_LOGO_MIN_WIDTH / BRIREDEX_LOGO_MIN_HEIGHT;
        DispatcherTimer wizardUpdateTimer = new DispatcherTimer();

        /// <summary>
        /// The media timer moves the video slider while the video plays; the map timer steps the
        /// data slider while data plays on its own (sync tab, unsynced data).
        /// </summary>
        DispatcherTimer mediaTimer = new DispatcherTimer();
        DispatcherTimer mapTimer = new DispatcherTimer();
        /// <summary>
        /// Checks the trial's end while the program runs: a warning near it, exit once it is over.
        /// </summary>
        DispatcherTimer licenseTimer = new DispatcherTimer();
        /// <summary>
        /// Set only by OnClickPlay and cleared by PauseVideo, so Pause is called on the media
        /// element only while it is actually playing.
        /// </summary>
        bool mediaIsPlaying = false;
        /// <summary>
        /// OnClickPlayMap reads this to decide whether its button starts or pauses the data.
        /// </summary>
        bool mapIsPlaying = false;

        public WelriRaWindow()
        {
            // App has set DataDirectory before it creates the window.
            ApplicationSettings.Singleton.Load();

            // Setting DataContext to the window lets the XAML bind to the window's own properties,
            // which OnPropertyChanged later refreshes.
            InitializeComponent();
            this.DataContext = this;

            InitializeAnalysis();

            wizardUpdateTimer.Tick += WizardTimerEvent;
            mediaTimer.Interval = TimeSpan.FromMilliseconds(MEDIA_PROPERTY_UPDATE_TIMER_INTERVAL);
            mediaTimer.Tick += OnMediaTimer;
            // OnMapTimer advances the data by this same interval in seconds, so data playback
            // keeps real time as long as ticks arrive on schedule.
            mapTimer.Interval = TimeSpan.FromMilliseconds(MAP_UPDATE_TIMER_INTERVAL);
            mapTimer.Tick += OnMapTimer;
            licenseTimer.Interval = TimeSpan.FromMilliseconds(LICENSE_CHECK_TIMER_INTERVAL);
            licenseTimer.Tick += OnLicenseTimer;
            // The licence timer starts here and runs for the whole life of the window.
            licenseTimer.Start();

            // The three callbacks are called on the renderer's thread and marshal their work to
            // the UI thread.
            renderMF = new RenderVideoMF(OnRenderStart, OnRenderStreamUpdate, OnRenderComplete);

            // The adorners go onto their layers once the visual tree exists (first activation, and
            // each time the sync tab is shown for the data slider).
            videoSliderAdorner = new SliderRangeAdorner(this, videoSlider, (Style)FindResource("SelectionStartThumbStyle"), (Style)FindResource("SelectionEndThumbStyle"), true);
            dataSliderAdorner = new SliderRangeAdorner(this, mapTimeSlider, (Style)FindResource("SelectionStartThumbStyle"), (Style)FindResource("SelectionEndThumbStyle"), false);
            // After this, writing the adorner's SelectionStart or SelectionEnd also moves the
            // slider's selection, and the other way round.
            BindSliderSelection(videoSlider, videoSliderAdorner);
            BindSliderSelection(mapTimeSlider, dataSliderAdorner);
            selectionBoxAdorner = new SelectionBoxAdorner(this, selectionBox, true);
            logoSelectionBoxAdorner = new LogoSelectionBoxAdorner(this, logoSelectionBox, BRIREDEX_LOGO_MIN_WIDTH, BRIREDEX_LOGO_MIN_HEIGHT);
            // The logo selection box starts hidden.
            logoSelectionBoxAdorner.Visibility = Visibility.Hidden;

            MainWindowSettings settings = ApplicationSettings.Singleton.MainWindowSettings;
            // Each splitter position is the first pane's share of the two panes, e.g. 0.3 gives
            // 0.3* and 0.7*.
            settings.RestoreWindowSettings(this);
            RestoreSplitter(mainSplitGrid, true, settings.MainSplitterPosition);
            RestoreSplitter(rightPaneGrid, false, settings.ProjectGaugeSplitterPosition);
            RestoreSplitter(SyncGrid, true, settings.SyncSplitterPosition);
            RestoreSplitter(timeAnalysisChartGrid, false, settings.TimeAnalysisHorizontalSplitterPosition);
            RestoreSplitter(timeAnalysisTopGrid, true, settings.TimeAnalysisVerticalSplitterPosition);
            RestoreSplitter(distanceAnalysisChartGrid, false, settings.PositionAnalysisHorizontalSplitterPosition);
            RestoreSplitter(distanceAnalysisTopGrid, true, settings.PositionAnalysisVerticalSplitterPosition);
            Volume = settings.VideoVolume;
            TrackPosition = settings.TrackPosition;
            CenterOnPosition = settings.CenterSyncMapOnPosition;
            // The stored index is capped to the last item, e.g. an index of 5 with three sizes
            // gives 2.
            gaugeThumbSizeComboBox.SelectedIndex = Math.Min(settings.GaugeThumbSizeIndex, gaugeThumbSizeComboBox.Items.Count - 1);

            RefreshGauges();

            SetWindowTitle();
            UpdateProjectGrid();
            UpdateSyncPane();
        }

        #region Start-up and shut-down

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);

            // Activated fires each time the window gains focus, and this flag limits the set-up
            // below to the first activation.
            if (activatedAtLeastOnce)
                return;
            activatedAtLeastOnce = true;

            // Adorner layers exist only once the visual tree is built, so the video slider's layer
            // is fetched here and not in the constructor.
            videoSliderAdornerLayer = AdornerLayer.GetAdornerLayer(videoSlider);
            videoSliderAdornerLayer.Add(videoSliderAdorner);
            AdornerLayer.GetAdornerLayer(selectionBox).Add(selectionBoxAdorner);
            AdornerLayer.GetAdornerLayer(logoSelectionBox).Add(logoSelectionBoxAdorner);
            UseWizardThumbStyle(videoSlider);

            // The licence has been validated by now.
            briredexLogo.Visibility = LicenseManager.Singleton.IsBriredexLanvaVan ? Visibility.Visible : Visibility.Hidden;
            OnLogoSettingsChanged();

            // Runs once activation is over, so the dialogs it may open have a shown owner.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // The first copy's own command line; later copies' come through App.SignalExternalCommandLineArgs.
                HandleProcessArgs(SingleInstance<App>.CommandLineArgs ?? Environment.GetCommandLineArgs());

                // The quick project creator opens only when the command line opened no project and
                // the user has not turned it off.
                if (project == null && !ApplicationSettings.Singleton.MainWindowSettings.QuickProjectCreatorDontShowAtStartup)
                    OnShowQuickProjectCreator(null, null);

                // fullyInitialized is set last, after the command line and the start-up dialog
                // have been handled.
                fullyInitialized = true;
            }), DispatcherPriority.Background);
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);

            // Both kinds of playback stop before the save prompt so that neither advances while it
            // is open.
            PauseVideo(false);
            PauseMap();
            // When CheckProjectSave returns false the close is cancelled and no settings are
            // stored.
            if (!CheckProjectSave())
            {
                e.Cancel = true;
                return;
            }

            // Errors while saving are only logged and the window still closes.
            try
            {
                MainWindowSettings settings = ApplicationSettings.Singleton.MainWindowSettings;
                settings.StoreWindowSettings(this);
                // Each splitter's new position comes from GetSplitterPosition, which receives the
                // old position and the actual sizes of the two panes.
                settings.MainSplitterPosition = StoreSplitter(mainSplitGrid, true, settings.MainSplitterPosition);
                settings.ProjectGaugeSplitterPosition = StoreSplitter(rightPaneGrid, false, settings.ProjectGaugeSplitterPosition);
                settings.SyncSplitterPosition = StoreSplitter(SyncGrid, true, settings.SyncSplitterPosition);
                settings.TimeAnalysisHorizontalSplitterPosition = StoreSplitter(timeAnalysisChartGrid, false, settings.TimeAnalysisHorizontalSplitterPosition);
                settings.TimeAnalysisVerticalSplitterPosition = StoreSplitter(timeAnalysisTopGrid, true, settings.TimeAnalysisVerticalSplitterPosition);
                settings.PositionAnalysisHorizontalSplitterPosition = StoreSplitter(distanceAnalysisChartGrid, false, settings.PositionAnalysisHorizontalSplitterPosition);
                settings.PositionAnalysisVerticalSplitterPosition = StoreSplitter(distanceAnalysisTopGrid, true, settings.PositionAnalysisVerticalSplitterPosition);
                settings.VideoVolume = Volume;
                settings.TrackPosition = TrackPosition;
                settings.CenterSyncMapOnPosition = CenterOnPosition;
                settings.GaugeThumbSizeIndex = gaugeThumbSizeComboBox.SelectedIndex;
                ApplicationSettings.Singleton.Save();

                // The project is closed only after the settings have been saved.
                CloseProject();
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error closing the main window: " + ex);
            }
        }

        /// <summary>
        /// Handles a command line (element 0 is the program): a project folder (or its project
        /// file) is opened, an .xml file is run as a test script.
        /// </summary>
        public void HandleProcessArgs(IList<string> args)
        {
            // App shows the window only after the licence check; a later copy's arguments that
            // arrive before then are dropped.
            if (!IsVisible)
                return;

            // Index 0 is the executable path, so the arguments start at 1.
            for (int i = 1; i < args.Count; i++)
            {
                string arg = args[i];
                try
                {
                    // A folder counts as a project only if it holds the project file; it is
                    // checked before the plain-file cases.
                    if (Directory.Exists(arg) && File.Exists(System.IO.Path.Combine(arg, Project.PROJECT_FILENAME)))
                    {
                        // The open project is replaced only if CheckProjectSave returns true;
                        // otherwise this argument is skipped.
                        if (CheckProjectSave())
                            OpenProject(new DirectoryInfo(arg).FullName);
                    }
                    else if (File.Exists(arg) && System.IO.Path.GetFileName(arg).Equals(Project.PROJECT_FILENAME, StringComparison.CurrentCultureIgnoreCase))
                    {
                        if (CheckProjectSave())
                            OpenProject(new FileInfo(arg).DirectoryName);
                    }
                    else if (File.Exists(arg) && System.IO.Path.GetExtension(arg).Equals(".xml", StringComparison.CurrentCultureIgnoreCase))
                    {
                        test = new Test(new FileInfo(arg).FullName);
                        test.Execute(this);
                    }
                    else
                    {
                        Trace.WriteLine("Ignoring command line argument '" + arg + "'.");
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("Error handling command line argument '" + arg + "': " + ex);
                    MessageBox.Show("Error handling command line argument '" + arg + "':\n" + ex.Message);
                }
            }
        }

        private static void RestoreSplitter(Grid grid, bool columns, double position)
        {
            // Both panes get star sizes that add up to 1, e.g. 0.25 gives 0.25* and 0.75*.
            GridLength first = new GridLength(position, GridUnitType.Star);
            GridLength second = new GridLength(1.0 - position, GridUnitType.Star);
            if (columns)
            {
                // Columns or rows 0 and 2 hold the panes, with the splitter in between at index 1.
                grid.ColumnDefinitions[0].Width = first;
                grid.ColumnDefinitions[2].Width = second;
            }
            else
            {
                grid.RowDefinitions[0].Height = first;
                grid.RowDefinitions[2].Height = second;
            }
        }

        private static double StoreSplitter(Grid grid, bool columns, double oldPosition)
        {
            // Reads the panes' actual laid-out sizes, not their star values.
            if (columns)
                return ApplicationSettings.GetSplitterPosition(oldPosition, grid.ColumnDefinitions[0].ActualWidth, grid.ColumnDefinitions[2].ActualWidth);
            return ApplicationSettings.GetSplitterPosition(oldPosition, grid.RowDefinitions[0].ActualHeight, grid.RowDefinitions[2].ActualHeight);
        }

        /// <summary>
        /// The slider's selection follows the trim adorner both ways.
        /// </summary>
        private static void BindSliderSelection(Slider slider, SliderRangeAdorner adorner)
        {
            slider.SetBinding(Slider.SelectionStartProperty, new Binding("SelectionStart") { Source = adorner, Mode = BindingMode.TwoWay });
            slider.SetBinding(Slider.SelectionEndProperty, new Binding("SelectionEnd") { Source = adorner, Mode = BindingMode.TwoWay });
        }

        /// <summary>
        /// Gives the slider's thumb the look the how-to wizards put back after flashing it.
        /// </summary>
        private void UseWizardThumbStyle(Slider slider)
        {
            // FindName finds the track only once the template has been applied, which is why this
            // runs after activation and on load, and a missing part is skipped.
            Track track = slider.Template.FindName("PART_Track", slider) as Track;
            if (track != null && track.Thumb != null)
                track.Thumb.Style = (Style)FindResource("SliderThumbStyle");
        }

        /// <summary>
        /// The sync tab's content joins the visual tree each time the tab is shown, and the adorner
        /// layer drops adorners of elements that left it.
        /// </summary>
        private void OnSyncGridLoaded(object sender, RoutedEventArgs e)
        {
            // The adorner is taken off the previous layer first so that it is never on two layers
            // at once.
            if (dataSliderAdornerLayer != null)
                dataSliderAdornerLayer.Remove(dataSliderAdorner);
            dataSliderAdornerLayer = AdornerLayer.GetAdornerLayer(mapTimeSlider);
            // GetAdornerLayer can return null, and then the adorner is not shown.
            if (dataSliderAdornerLayer != null)
                dataSliderAdornerLayer.Add(dataSliderAdorner);
            UseWizardThumbStyle(mapTimeSlider);
        }

        #endregion

        #region Video

        private void OpenVideoFile(string fileName)
        {
            try
            {
                // Building the Uri throws on a malformed path, which is reported below.
                mediaElement.Source = new Uri(fileName);
                // Opens the file and shows its first frame; OnMediaOpened finishes the set-up.
                mediaElement.Pause();
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error opening video file '" + fileName + "': " + ex);
                MessageBox.Show("Error opening video file '" + fileName + "':\n" + ex.Message);
            }
        }

        private void CloseVideoFile()
        {
            // The timer stops before the media closes, and MediaIsLoaded then makes the slider
            // handler ignore later moves.
            PauseVideo(false);
            mediaElement.Close();
            mediaElement.Source = null;
            MediaIsLoaded = false;
        }

        private void OnMediaOpened(object sender, RoutedEventArgs e)
        {
            try
            {
                // The overlay takes the video's own size; the Viewbox scales both to the window.
                if (mediaElement.NaturalVideoWidth > 0 && mediaElement.NaturalVideoHeight > 0)
                {
                    // A source without a video frame size leaves the canvas at its current size;
                    // otherwise the canvas and the media element take the natural size, e.g. 1920
                    // × 1080.
                    mediaElement.Width = overlayCanvas.Width = mediaElement.NaturalVideoWidth;
                    mediaElement.Height = overlayCanvas.Height = mediaElement.NaturalVideoHeight;
                }
                // The renderer's source and destination size are both the overlay size, so the
                // gauges are rendered at the size they were laid out at.
                RenderVideo.SourceWidth = RenderVideo.DestWidth = (int)overlayCanvas.Width;
                RenderVideo.SourceHeight = RenderVideo.DestHeight = (int)overlayCanvas.Height;

                // Without a known duration the slider's maximum becomes 0.
                videoSlider.Maximum = mediaElement.NaturalDuration.HasTimeSpan ? mediaElement.NaturalDuration.TimeSpan.TotalMilliseconds : 0;
                videoSliderAdorner.SelectionStart = project.VideoStartTrim;
                // A negative end trim means none: the selection runs to the end, and the project
                // gets that end, which its end credits are placed against.
                if (project.VideoEndTrim < 0)
                    project.VideoEndTrim = videoSlider.Maximum;
                // The end trim is set after the start trim and after a missing end has been
                // replaced by the duration.
                videoSliderAdorner.SelectionEnd = project.VideoEndTrim;
                videoSliderAdorner.ArrangeAdorners();

                // MediaIsLoaded has to be set before the calls below, and before the slider
                // handler, which does nothing while it is false.
                MediaIsLoaded = true;
                SetupSafeAreaDimensions();
                OnLogoSettingsChanged();
                UpdateGaugeSelectionBox();

                MediaPosition = videoSlider.SelectionStart;
                // This is called directly so the data and the gauges follow even when setting the
                // position raised no change event.
                OnMediaSliderChanged(null, null);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error setting up the opened video: " + ex);
            }
        }

        private void OnMediaEnded(object sender, RoutedEventArgs e)
        {
            // Pausing without rewinding leaves the slider at the end and stops the media timer.
            PauseVideo(false);
        }

        private void OnMediaFailed(object sender, ExceptionRoutedEventArgs e)
        {
            Trace.WriteLine("Error playing video file: " + e.ErrorException);
            MessageBox.Show("Error playing video file:\n" + e.ErrorException.Message);
            CloseVideoFile();
        }

        /// <summary>
        /// rewind also puts the video back at the start trim.
        /// </summary>
        private void PauseVideo(bool rewind)
        {
            // The timer stops even when the video was not playing.
            mediaTimer.Stop();
            if (mediaIsPlaying)
            {
                mediaElement.Pause();
                mediaIsPlaying = false;
            }
            // Only a loaded video can be rewound, to the start of the trim selection.
            if (rewind && MediaIsLoaded)
                MediaPosition = videoSlider.SelectionStart;
        }

        private void OnClickPlay(object sender, RoutedEventArgs e)
        {
            if (!MediaIsLoaded || mediaIsPlaying)
                return;

            // Data playback is paused so that only one kind of playback runs at a time.
            PauseMap();
            // A slider within VIDEO_END_MARGIN of the selection end, e.g. at the end itself,
            // starts again from the selection start.
            if (videoSlider.Value >= videoSlider.SelectionEnd - VIDEO_END_MARGIN)
                MediaPosition = videoSlider.SelectionStart;
            mediaElement.Play();
            mediaIsPlaying = true;
            mediaTimer.Start();
        }

        private void OnClickPause(object sender, RoutedEventArgs e)
        {
            PauseVideo(false);
        }

        private void OnClickStop(object sender, RoutedEventArgs e)
        {
            PauseVideo(true);
        }

        /// <summary>
        /// The button's Tag holds the direction, -1 or 1.
        /// </summary>
        private void OnClickSeek(object sender, RoutedEventArgs e)
        {
            PauseVideo(false);
            // The slider is in milliseconds; a Tag of "-1" moves back SEEK_AMOUNT, and a Tag that
            // is not an integer makes Parse throw.
            MediaPosition = videoSlider.Value + Int32.Parse((string)((FrameworkElement)sender).Tag) * SEEK_AMOUNT;
        }

        private void OnMediaTimer(object sender, EventArgs e)
        {
            double position = mediaElement.Position.TotalMilliseconds;
            // Near the selection end the video is paused and the slider is placed exactly on the
            // end.
            if (position >= videoSlider.SelectionEnd - VIDEO_END_MARGIN)
            {
                PauseVideo(false);
                position = videoSlider.SelectionEnd;
            }

            // The flag tells OnMediaSliderChanged not to seek the playing video to the value it
            // has just reported; finally clears it even if the handler throws.
            mediaTimerUpdateEventOccurring = true;
            try
            {
                videoSlider.Value = position;
            }
            finally
            {
                mediaTimerUpdateEventOccurring = false;
            }
        }

        private void OnMediaSliderDragStarted(object sender, DragStartedEventArgs e)
        {
            mediaSliderDragging = true;
            // The playing state is saved before PauseVideo clears mediaIsPlaying, so it can be
            // restored after the drag.
            mediaWasPlayingBeforeDrag = mediaIsPlaying;
            PauseVideo(false);
        }

        private void OnMediaSliderDragCompleted(object sender, DragCompletedEventArgs e)
        {
            mediaSliderDragging = false;
            // Playback resumes from wherever the drag left the slider.
            if (mediaWasPlayingBeforeDrag)
                OnClickPlay(null, null);
        }

        /// <summary>
        /// Seeks the video to the slider (unless the playing video moved the slider), brings the
        /// synced data to the video time and redraws the gauges.
        /// </summary>
        private void OnMediaSliderChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                if (!MediaIsLoaded)
                    return;

                // Skipped while the media timer moves the slider, so only user moves seek the
                // video.
                if (!mediaTimerUpdateEventOccurring)
                    mediaElement.Position = TimeSpan.FromMilliseconds(videoSlider.Value);

                if (project == null)
                    return;

                // Slider milliseconds become seconds, e.g. 12500 gives 12.5 s, which each synced
                // file converts to its own time through GetVideoTimeValue.
                double videoSecs = videoSlider.Value / 1000.0;
                foreach (DataProfile logger in project.DataLoggerList)
                {
                    if (logger.Synced)
                        logger.CurrentTime = logger.GetVideoTimeValue(videoSecs);
                }

                int index = InputComboBox.SelectedIndex;
                // Moving the data slider of a synced file runs OnMapTimeSliderChanged, which
                // returns early while media is loaded, so drawing happens once, below.
                if (index >= 0 && project.DataLoggerList[index].Synced)
                    mapTimeSlider.Value = project.DataLoggerList[index].CurrentTime;

                UpdateIndicatorBitmaps();
                DrawGauges();
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error moving the video slider: " + ex);
            }
        }

        #endregion

        #region Data playback and the sync map

        private void PauseMap()
        {
            mapTimer.Stop();
            mapIsPlaying = false;
            // The button text goes back to its start label whenever data playback stops.
            playMapButton.Content = "Play Data";
        }

        private void OnClickPlayMap(object sender, RoutedEventArgs e)
        {
            if (mapIsPlaying)
            {
                PauseMap();
                return;
            }
            // Without a selected data file there is nothing to play.
            if (InputComboBox.SelectedIndex < 0)
                return;

            // Pausing the video keeps both playbacks from running at once.
            PauseVideo(false);
            mapIsPlaying = true;
            playMapButton.Content = "Pause Data";
            mapTimer.Start();
        }

        private void OnLicenseTimer(object sender, EventArgs e)
        {
            LicenseManager.Singleton.CheckForPendingExpiration();
        }

        private void OnMapTimer(object sender, EventArgs e)
        {
            // The selection end is used only when the selection is not empty; otherwise playback
            // runs to the slider maximum.
            double end = (mapTimeSlider.SelectionEnd > mapTimeSlider.SelectionStart) ? mapTimeSlider.SelectionEnd : mapTimeSlider.Maximum;
            // The data slider is in seconds, so each tick adds the interval in seconds, e.g. an
            // interval of 50 ms adds 0.05.
            double next = mapTimeSlider.Value + MAP_UPDATE_TIMER_INTERVAL / 1000.0;
            // Past the end the value is placed on the end and playback stops there.
            if (next >= end)
            {
                next = end;
                PauseMap();
            }
            mapTimeSlider.Value = next;
        }

        /// <summary>
        /// Moves the sync tab's data file to the slider time; while the video moves the synced
        /// data, the video slider handler redraws instead.
        /// </summary>
        private void OnMapTimeSliderChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                int index = InputComboBox.SelectedIndex;
                // The range check also covers the empty selection index of -1.
                if (project == null || index < 0 || index >= project.DataLoggerList.Count)
                    return;

                DataProfile logger = project.DataLoggerList[index];
                // The data file's time is always updated, even when it is synced.
                logger.CurrentTime = mapTimeSlider.Value;
                // Synced data with a loaded video returns here, because the video slider handler
                // does the redraw.
                if (logger.Synced && MediaIsLoaded)
                    return;

                UpdateIndicatorBitmaps();
                DrawGauges();
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error moving the data slider: " + ex);
            }
        }

        /// <summary>
        /// Keeps the selection changes of the analysis graph and lap lists (set from code as well)
        /// from reaching the tab control's handler, which clears every list's selection.
        /// </summary>
        private void OnAnalysisComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Synced data follows the video, so its own time controls are off.
        /// </summary>
        private void ToggleMapControls(bool enabled)
        {
            // Turning the controls off also stops data playback that is running.
            if (!enabled)
                PauseMap();
            mapTimeSlider.IsEnabled = enabled;
            playMapButton.IsEnabled = enabled;
        }

        private void OnSyncInputSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Marking the event handled keeps it from reaching the tab control's handler.
            e.Handled = true;
            try
            {
                PauseMap();
                int index = InputComboBox.SelectedIndex;

                // While the flag is set, OnSyncLapSelectionChanged ignores the lap combo box being
                // filled and selected from code and records no undo action.
                initializingSyncPane = true;
                try
                {
                    // The lap list is emptied even when no data file is selected.
                    lapList.Clear();
                    if (project != null && index >= 0)
                    {
                        DataProfile logger = project.DataLoggerList[index];

                        // Entry 0 is all laps and entry n is lap n, matching LapToDraw, e.g. a
                        // file with three laps gives four entries.
                        lapList.Add("All Laps");
                        for (int lap = 1; lap <= logger.LapCount; lap++)
                            lapList.Add("Lap " + lap);
                        lapComboBox.SelectedIndex = logger.LapToDraw;
                        closedMapCheckBox.IsChecked = logger.ClosedCourse;
                        // The closed-course handler is called directly so the checkbox state takes
                        // effect at once.
                        OnClosedCourseCheckBox(null, null);

                        double min = 0, max = 0;
                        // The range runs from the first to the last row's time, and stays 0 to 0
                        // when the file has no rows or no time column.
                        if (logger.RowCount > 0 && logger.TimeColumnIndex >= 0)
                        {
                            min = logger.GetDataValueAtRowIndex(0, logger.TimeColumnIndex);
                            max = logger.GetDataValueAtRowIndex(logger.RowCount - 1, logger.TimeColumnIndex);
                        }
                        mapTimeSlider.Minimum = min;
                        mapTimeSlider.Maximum = max;
                        // The start trim is raised to the data start, e.g. a first time of 3.2
                        // with a start trim of 0 gives 3.2; a negative end trim means the data
                        // end.
                        dataSliderAdorner.SelectionStart = Math.Max(min, logger.StartTrim);
                        dataSliderAdorner.SelectionEnd = (logger.EndTrim < 0) ? max : logger.EndTrim;
                        dataSliderAdorner.ArrangeAdorners();
                        // The value is set after the new range so the old range does not clamp it.
                        mapTimeSlider.Value = logger.CurrentTime;

                        ToggleMapControls(!logger.Synced);
                    }
                }
                finally
                {
                    // finally clears the flag even when filling the pane throws.
                    initializingSyncPane = false;
                }

                // Every new data file selection redraws the map and resets the zoom to fit.
                DrawMapBitmap();
                SetDefaultZoom();

                // These notifications refresh the bound controls, whose values depend on the newly
                // selected file.
                OnPropertyChanged("SyncDataWithVideo");
                OnPropertyChanged("DataSyncOffset");
                OnPropertyChanged("ShowSyncMap");
                OnPropertyChanged("KeepPositionVisibleEnabled");
                OnPropertyChanged("SyncTabHasDataSelected");
                OnPropertyChanged("CanSync");
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error selecting sync data file: " + ex);
                MessageBox.Show("Error selecting sync data file: " + ex.Message);
            }
        }

        private void OnSyncLapSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            e.Handled = true;
            try
            {
                int index = InputComboBox.SelectedIndex;
                // Lap changes made from code while the pane is being filled, or without a file or
                // lap, are ignored.
                if (initializingSyncPane || project == null || index < 0 || lapComboBox.SelectedIndex < 0)
                    return;

                DataProfile logger = project.DataLoggerList[index];
                // Selecting the lap that is already drawn records no action.
                if (logger.LapToDraw == lapComboBox.SelectedIndex)
                    return;

                // The action holds the old and new lap so it can be undone; it is applied first
                // and then added to the undo history.
                DataFileLapToDrawChangeAction action = new DataFileLapToDrawChangeAction(this, index, logger.LapToDraw, lapComboBox.SelectedIndex);
                action.Do();
                AddAction(action);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error selecting lap to draw: " + ex);
                MessageBox.Show("Error selecting lap to draw: " + ex.Message);
            }
        }

        public void OnDataSyncChanged(int loggerIndex)
        {
            // A sync change always marks the project as unsaved.
            ProjectNeedToSave = true;
            // Only the file shown on the sync tab has its time controls switched.
            if (loggerIndex == InputComboBox.SelectedIndex)
                ToggleMapControls(!project.DataLoggerList[loggerIndex].Synced);
            OnPropertyChanged("SyncDataWithVideo");
            OnPropertyChanged("DataSyncOffset");
            // Running the video slider handler again brings newly synced data to the video time
            // and redraws.
            OnMediaSliderChanged(null, null);
        }

        /// <summary>
        /// Draws the track of the sync tab's data file into mapImage and shows it on the map.
        /// </summary>
        private void DrawMapBitmap()
        {
            // The old map is disposed and the brush emptied first, so a file without GPS data
            // leaves an empty map.
            if (mapImage != null)
            {
                mapImage.Dispose();
                mapImage = null;
            }
            mapBrush.ImageSource = null;

            int index = InputComboBox.SelectedIndex;
            if (project == null || index < 0 || index >= project.DataLoggerList.Count)
                return;
            DataProfile logger = project.DataLoggerList[index];
            if (!logger.HasGpsXYData)
                return;

            // The two pens are made once and reused for every later map.
            if (syncMapPen == null)
            {
                syncMapPen = new System.Drawing.Pen(System.Drawing.Color.DarkBlue, 3);
                syncMapPen2 = new System.Drawing.Pen(System.Drawing.Color.RoyalBlue, 3);
            }
            mapImage = new MapImage(MAP_MAX_WIDTH, MAP_MAX_HEIGHT, MapImage.HorizontalAlignment.Center, MapImage.VerticalAlignment.Center,
                syncMapPen, syncMapPen2, logger, logger.GpsXColumnIndex, logger.GpsYColumnIndex);

            // The new stream stays in oldMapMemoryStream while the brush shows its image; the
            // previous stream is disposed only after the brush has switched to the new image.
            MemoryStream stream = new MemoryStream();
            mapBrush.ImageSource = ToBitmapImage(mapImage.MapBitmap, stream);
            if (oldMapMemoryStream != null)
                oldMapMemoryStream.Dispose();
            oldMapMemoryStream = stream;

            SetMapImageZoom();
        }

        /// <summary>
        /// The stream has to live as long as the image, so the caller keeps it.
        /// </summary>
        private static BitmapImage ToBitmapImage(Bitmap bitmap, MemoryStream stream)
        {
            // PNG keeps the alpha channel, so transparent parts stay transparent in WPF.
            bitmap.Save(stream, ImageFormat.Png);
            // The stream is rewound so BitmapImage reads it from the start.
            stream.Position = 0;
            BitmapImage image = new BitmapImage();
            image.BeginInit();
            image.StreamSource = stream;
            image.EndInit();
            return image;
        }

        /// <summary>
        /// Fits the whole map into the view.
        /// </summary>
        private void SetDefaultZoom()
        {
            if (mapBrush.ImageSource != null && mapScrollViewer.ActualWidth > 0 && mapScrollViewer.ActualHeight > 0)
            {
                // The zoom fits the whole image, e.g. a 600 × 400 view and a 1200 × 600 image give
                // min(0.5, 0.67) = 0.5, limited to the slider's range.
                double fit = Math.Min(mapScrollViewer.ActualWidth / mapBrush.ImageSource.Width, mapScrollViewer.ActualHeight / mapBrush.ImageSource.Height);
                Zoom_Slider.Value = Math.Max(Zoom_Slider.Minimum, Math.Min(Zoom_Slider.Maximum, fit));
            }
            else
            {
                // Without an image or before the view is laid out (size 0), the zoom is 1.
                Zoom_Slider.Value = 1;
            }
            // Resetting the pan centres the map again.
            m_mapHorizontalScrollChange = 0;
            m_mapVerticalScrollChange = 0;
            SetMapImageZoom();
        }

        private void OnZoomSliderChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            SetMapImageZoom();
        }

        /// <summary>
        /// Keeps the user's pan as an offset from the centred view at zoom 1, which SetMapImageZoom
        /// applies again at the new zoom.
        /// </summary>
        private void OnMapScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Scroll events caused by a change of extent, i.e. a zoom, and events before the
            // canvas has a size do not change the pan.
            if (e.ExtentWidthChange != 0 || e.ExtentHeightChange != 0 || Double.IsNaN(mapCanvas.Width) || Double.IsNaN(mapCanvas.Height))
                return;

            double zoomFactor = Zoom_Slider.Value;
            // Example: canvas width 1000, view 600, offset 300: the centred offset is 200, so the
            // pan is 100 pixels, stored as 50 at zoom 2.
            m_mapHorizontalScrollChange = (e.HorizontalOffset - (mapCanvas.Width - mapScrollViewer.ActualWidth) / 2) / zoomFactor;
            m_mapVerticalScrollChange = (e.VerticalOffset - (mapCanvas.Height - mapScrollViewer.ActualHeight) / 2) / zoomFactor;
        }

        private void UpdateIndicatorBitmaps()
        {
            if (project == null || mapPosIndicators == null)
                return;

            // The count is the smaller of the dots and the data files, so a dot array shorter than
            // the file list is not overrun.
            for (int i = 0; i < Math.Min(mapPosIndicators.Length, project.DataLoggerList.Count); i++)
                UpdateMapPositionIndicator(i);
            // Start and finish markers are shown only for the sync tab's data file.
            UpdateStartFinishIndicators(InputComboBox.SelectedIndex);
        }

        /// <summary>
        /// One dot per data file, in the file's colour.
        /// </summary>
        private void CreatePositionIndicators()
        {
            mapPosIndicators = new Ellipse[project.DataLoggerList.Count];
            for (int i = 0; i < mapPosIndicators.Length; i++)
            {
                Ellipse dot = new Ellipse();
                // Colours repeat with modulo, e.g. with four brushes the fifth file gets the first
                // colour.
                dot.Fill = syncMapDotBrushes[i % syncMapDotBrushes.Length];
                dot.Stroke = Brushes.Black;
                mapPosIndicators[i] = dot;
                mapCanvas.Children.Add(dot);
            }
        }

        /// <summary>
        /// Start (or start/finish), finish, and the start/finish distance threshold circle.
        /// </summary>
        private void CreateStartFinishIndicators()
        {
            startFinishIndicators = new Ellipse[3];
            startFinishIndicators[0] = new Ellipse() { Fill = Brushes.LimeGreen, Stroke = Brushes.Black };
            startFinishIndicators[1] = new Ellipse() { Fill = Brushes.Red, Stroke = Brushes.Black };
            // The threshold circle is not hit-testable, so clicks go through it to whatever lies
            // beneath.
            startFinishIndicators[2] = new Ellipse() { Stroke = Brushes.LimeGreen, StrokeThickness = 2, IsHitTestVisible = false };
            foreach (Ellipse indicator in startFinishIndicators)
                mapCanvas.Children.Add(indicator);
        }

        private void RemoveIndicatorsFromMapCanvas(Ellipse[] indicators)
        {
            if (indicators == null)
                return;
            foreach (Ellipse indicator in indicators)
            {
                // Null entries are skipped.
                if (indicator != null)
                    mapCanvas.Children.Remove(indicator);
            }
        }

        #endregion

        #region Overlay

        /// <summary>
        /// Draws the project's gauges and titles at the current video time into overlayBitmap and
        /// shows it in overlayImage.
        /// </summary>
        private void DrawGauges()
        {
            // With gauges hidden the overlay is left as it is.
            if (project == null || !showGauges)
                return;

            int width = (int)overlayCanvas.Width;
            int height = (int)overlayCanvas.Height;
            // The bitmap is reused across frames and rebuilt only when the canvas size changes.
            if (overlayBitmap == null || overlayBitmap.Width != width || overlayBitmap.Height != height)
            {
                if (overlayBitmap != null)
                    overlayBitmap.Dispose();
                overlayBitmap = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
                overlayBitmap.SetResolution(96, 96);
            }

            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(overlayBitmap))
            {
                ImageManager.SetGraphicsOptions(g);
                // Clearing to transparent removes the previous frame so the video shows through.
                g.Clear(System.Drawing.Color.Transparent);
                // The gauges are drawn at the video slider's time in seconds.
                project.DrawGauges(g, width, height, videoSlider.Value / 1000.0, false);
            }

            MemoryStream stream = new MemoryStream();
            overlayImage.Source = ToBitmapImage(overlayBitmap, stream);
            // The previous overlay stream is disposed only after overlayImage has switched to the
            // new one.
            if (oldBitmapMemoryStream != null)
                oldBitmapMemoryStream.Dispose();
            oldBitmapMemoryStream = stream;
        }

        /// <summary>
        /// Clears the overlay, including gauges drawn while the gauge designer previewed them.
        /// </summary>
        private void HidePreviewGauges()
        {
            overlayImage.Source = null;
        }

        private int ComputeSafeWidthGap()
        {
            // Half the overscan is taken from each side, e.g. width 1920 at 10 % gives 96 pixels.
            return (int)((overlayCanvas.Width * (project.OverscanPercentage / 100.0)) / 2.0);
        }

        private int ComputeSafeHeightGap()
        {
            return (int)((overlayCanvas.Height * (project.OverscanPercentage / 100.0)) / 2.0);
        }

        private void SetupSafeAreaDimensions()
        {
            if (project == null)
                return;

            int widthGap = ComputeSafeWidthGap();
            int heightGap = ComputeSafeHeightGap();
            Canvas.SetLeft(safeAreaBox, widthGap);
            Canvas.SetTop(safeAreaBox, heightGap);
            // Max keeps the box size from going negative when the overscan exceeds 100 %.
            safeAreaBox.Width = Math.Max(0, overlayCanvas.Width - 2 * widthGap);
            safeAreaBox.Height = Math.Max(0, overlayCanvas.Height - 2 * heightGap);
        }

        /// <summary>
        /// The logo at its minimum size in the bottom right corner, inside the safe area when the
        /// project uses one.
        /// </summary>
        private void SetBriredexLogoSizeAndPos()
        {
            float width = BRIREDEX_LOGO_MIN_WIDTH;
            float height = BRIREDEX_LOGO_MIN_HEIGHT;
            bool useSafeArea = (project != null) && project.UseSafeArea;
            // The -1 keeps the logo inside the last pixel column, e.g. canvas 1920 with safe-area
            // gap 96 gives left 1919 − width − 96.
            float left = (float)(overlayCanvas.Width - 1 - width - (useSafeArea ? ComputeSafeWidthGap() : 0));
            float top = (float)(overlayCanvas.Height - 1 - height - (useSafeArea ? ComputeSafeHeightGap() : 0));

            Canvas.SetLeft(briredexLogo, left);
            Canvas.SetTop(briredexLogo, top);
            briredexLogo.Width = width;
            briredexLogo.Height = height;

            // The project's LogoRect follows the logo's place on the canvas.
            if (project != null)
                project.LogoRect = new RectangleF(left, top, width, height);
        }

        #endregion

        #region Rendering progress

        private void UpdateUserInterface(double value)
        {
            // Progress updates that arrive when there is no dialog are dropped.
            if (progressDialog != null)
                progressDialog.UpdateProgressBar(value);
        }

        private void ProgressDialogComplete(double value)
        {
            if (progressDialog != null)
                progressDialog.Complete();
        }

        /// <summary>
        /// The renderer calls these three on its own thread.
        /// </summary>
        private void OnRenderStart()
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // When the selection runs to the slider maximum, the media's own duration is used;
                // e.g. a selection from 5000 to 65000 ms gives a duration of 60 s.
                double end = (videoSlider.SelectionEnd == videoSlider.Maximum) ? mediaElement.NaturalDuration.TimeSpan.TotalMilliseconds : videoSlider.SelectionEnd;
                progressDialog.Duration = (end - videoSlider.SelectionStart) / 1000.0;
            }));
        }

        private void OnRenderStreamUpdate(double timeStamp)
        {
            // The timestamp is passed to UpdateUserInterface on the UI thread.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new UpdateProgressBarDelegate(UpdateUserInterface), timeStamp);
        }

        private void OnRenderComplete()
        {
            // The 0.0 only fills the delegate's parameter; ProgressDialogComplete ignores it.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new UpdateProgressBarDelegate(ProgressDialogComplete), 0.0);
        }

        #endregion
    }
}
