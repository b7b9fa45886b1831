/*
 * Code for the sync pane's map and for the project gauge commands of the main window. The map code
 * converts logger GPS positions to bitmap pixels through mapImage, then scales and flips them onto
 * mapRect inside mapCanvas using Zoom_Slider's value, so dots must be placed after SetMapImageZoom
 * has sized mapRect. The split, start/finish and course-type commands all act on the logger chosen
 * by InputComboBox.SelectedIndex. Most commands build an action object, call Do and pass it to
 * AddAction. Profile edits first change the DataProfile in place, then hand before and after
 * copies to the action, and dalteno loggers are changed together in one action.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

using WelriRa.DataLoggers;

using WelriRa.Actions;
using WelriRa.Actions.MainWindowActions;

using ICSharpCode.SharpZipLib.Zip;

namespace WelriRa
{
    /// <summary>
    /// Interaction logic for WelriRaWindow.xaml.
    /// </summary>
    public partial class WelriRaWindow : Window, INotifyPropertyChanged, WelriRa.Actions.MainWindowActions.IActionHandler, IComponentResizeHandler
    {
#region Main Window Actions

        /// <summary>
        /// Places the start/finish dots for the logger at index; -1 means no logger is selected.
        /// startFinishIndicators needs at least three ellipses: [0] marks the start, [1] the
        /// open-course finish and [2] the start/finish distance threshold circle.
        /// </summary>
        private void UpdateStartFinishIndicators(int index)
        {
            if (index != -1 && project != null)
            {
                if(index < project.DataLoggerList.Count && project.DataLoggerList[index] != null)
                {
                    if (startFinishIndicators != null && mapImage != null)
                    {
                        DataProfile logger = project.DataLoggerList[index];

                        Point startPos = logger.LapStart;
                        System.Drawing.PointF p1 = mapImage.TranslateWorldToPixelCoords(logger, startPos.X, startPos.Y);

                        // A closed course starts and finishes at one point, so only [0] is drawn
                        // here; whether [1] is on the canvas at all is handled in
                        // OnClosedCourseCheckBox.
                        if (logger.ClosedCourse)
                            DrawMapDot(p1, startFinishIndicators[0]);
                        else
                        {
                            Point endPos = logger.LapEnd;
                            System.Drawing.PointF p2 = mapImage.TranslateWorldToPixelCoords(logger, endPos.X, endPos.Y);
                            DrawMapDot(p1, startFinishIndicators[0]);
                            DrawMapDot(p2, startFinishIndicators[1]);
                        }

                        if (logger.ShowDistanceThreshold)
                        {
                            // The threshold is a radius, while DrawMapDot takes the ellipse's full
                            // width and height, so it is doubled. A threshold of 10 pixels gives a
                            // 20 by 20 ellipse centred on the start, and DrawMapDot then scales
                            // that by the zoom.
                            double distanceThreshold = mapImage.WorldToPixelDistance(logger.StartFinishDistanceThreshold) * 2;
                            DrawMapDot(p1, startFinishIndicators[2], distanceThreshold, distanceThreshold);
                            startFinishIndicators[2].Visibility = Visibility.Visible;
                        }
                        else
                            startFinishIndicators[2].Visibility = Visibility.Hidden;
                    }
                }
            }
        }
        
        /// <summary>
        /// Moves the current-position dot of the logger at index, using one ellipse per logger in
        /// mapPosIndicators under the same index. Nothing happens while the sync map is hidden or
        /// when the logger has no GPS X/Y data.
        /// </summary>
        private void UpdateMapPositionIndicator(int index)
        {
            if (ShowSyncMap == false)
                return;

            if (index != -1 && project != null)
            {
                if (index < project.DataLoggerList.Count && project.DataLoggerList[index] != null)
                {
                    if (mapPosIndicators != null && mapImage != null)
                    {
                        DataProfile logger = project.DataLoggerList[index];
                        if (!logger.HasGpsXYData)
                            return;

                        Ellipse indicator = mapPosIndicators[index];
                        
                        System.Drawing.PointF p = mapImage.GetCurrentPosXY(logger);
                        DrawMapDot(p, indicator);

                        if (centerOnPosition == true && index == InputComboBox.SelectedIndex)
                        {
                            /// Center the scroll bars on the present location, only if it's the current logger on the map

                            double x = Canvas.GetLeft(indicator);
                            if (double.IsNaN(x))
                                x = 0;
                            x += indicator.Width / 2;

                            double y = Canvas.GetTop(indicator);
                            if (double.IsNaN(y))
                                y = 0;
                            y += indicator.Height / 2;

                            // Puts the dot's centre in the middle of the viewport: a centre at x =
                            // 900 in a 600-wide viewer gives a horizontal offset of 600.
                            mapScrollViewer.ScrollToHorizontalOffset(x - mapScrollViewer.ActualWidth / 2);
                            mapScrollViewer.ScrollToVerticalOffset(y - mapScrollViewer.ActualHeight / 2);
                        }
                    }
                }
            }
         }

        /// <summary>
        /// Draws a dot of the standard DOT_WIDTH by DOT_HEIGHT size, before zoom.
        /// </summary>
        private void DrawMapDot(System.Drawing.PointF p, Ellipse indicator)
        {
            DrawMapDot(p, indicator, DOT_WIDTH, DOT_HEIGHT);
        }

        /// <summary>
        /// Sizes the ellipse by the zoom factor and centres it on p, a point in map bitmap pixels.
        /// p is scaled by mapRect's displayed size over the bitmap size, so mapRect must already
        /// have its zoomed size.
        /// </summary>
        private void DrawMapDot(System.Drawing.PointF p, Ellipse indicator, double dotWidth, double dotHeight)
        {
            double zoomFactor = Zoom_Slider.Value;
            indicator.Width = dotWidth * zoomFactor;
            indicator.Height = dotHeight * zoomFactor;

            // The scale ratio already contains the zoom: a 200-pixel-high bitmap shown in a
            // 400-high mapRect doubles every coordinate.
            double x = p.X * (mapRect.Width / mapImage.MapBitmap.Width);
            double y = p.Y * (mapRect.Height / mapImage.MapBitmap.Height);

            Canvas.SetLeft(indicator, Canvas.GetLeft(mapRect) + (x - indicator.Width / 2));
            // Bitmap Y is counted from the bottom here, so it is subtracted from mapRect's height.
            // With mapRect 400 high and a scaled y of 100, the dot's centre lands 300 below
            // mapRect's top.
            Canvas.SetTop(indicator, Canvas.GetTop(mapRect) + (mapRect.Height - y - indicator.Height / 2));
        }

        /// <summary>
        /// Resizes the map for the slider's zoom and recentres or rescrolls it. The canvas is kept
        /// at least as large as the viewer, so a map smaller than the viewer can be centred inside
        /// it, while a larger one fills the canvas and is scrolled.
        /// </summary>
        private void SetMapImageZoom()
        {
            if (mapBrush != null && mapBrush.ImageSource != null && project != null)
            {
                if (project.DataLoggerList[0] != null)
                {
                    double zoomFactor = Zoom_Slider.Value;
                    double im_width = (mapBrush.ImageSource.Width * zoomFactor);
                    double im_height = (mapBrush.ImageSource.Height * zoomFactor);

                    mapCanvas.Width = Math.Max(im_width, mapScrollViewer.ActualWidth);
                    mapCanvas.Height = Math.Max(im_height, mapScrollViewer.ActualHeight);

                    mapRect.Width = mapBrush.ImageSource.Width * zoomFactor;
                    mapRect.Height = mapBrush.ImageSource.Height * zoomFactor;

                    ///If the the canvas is bigger on the X, then the scrollbar is not shown
                    ///center the canvas
                    if (mapCanvas.Width > mapRect.Width)
                    {
                        Canvas.SetLeft(mapRect, (mapCanvas.Width - mapRect.Width) / 2);
                        mapScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
                        mapScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
                    }
                    /// The canvas is bigger then the size of the scroll window,
                    /// move the scroll x-offset to the edge position before resizing
                    else if (im_width > mapScrollViewer.ActualWidth)
                    {
                        double hOffset = (mapCanvas.Width - mapScrollViewer.ActualWidth) / 2;
                        mapScrollViewer.ScrollToHorizontalOffset(hOffset + m_mapHorizontalScrollChange * zoomFactor);
                    }

                    // Same rule as the horizontal case, applied to height and the vertical scroll
                    // offset.
                    if (mapCanvas.Height > mapRect.Height)
                    {
                        Canvas.SetTop(mapRect, (mapCanvas.Height - mapRect.Height) / 2);
                        mapScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
                        mapScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                    }
                    else if (im_height > mapScrollViewer.ActualHeight)
                    {
                        double vOffset = (mapCanvas.Height - mapScrollViewer.ActualHeight) / 2;
                        mapScrollViewer.ScrollToVerticalOffset(vOffset + m_mapVerticalScrollChange * zoomFactor);
                    }

                    // Indicators depend on mapRect's new size and must be redrawn after every zoom
                    // change.
                    UpdateIndicatorBitmaps();
                }
            }
        }

        /// <summary>
        /// Adds a split at the selected logger's current GPS position once the user confirms it in
        /// SplitDialog. It is recorded as a SplitAddAction.
        /// </summary>
        private void OnNewSplit(object sender, RoutedEventArgs a)
        {
            try
            {
                if (SyncGrid.IsEnabled == false)
                    return;

                DataProfile logger = project.DataLoggerList[InputComboBox.SelectedIndex];
                Debug.Assert(logger != null);

                double x, y;
                GetCurrentXY(logger, out x, out y);

                /// Check to see that if it's a closed course, that the start and finish don't have the same X,Y position,
                /// and if it's not a closed course, that the end position is not the same as the starting position either
                if ((logger.LapStart.X == x && logger.LapStart.Y == y) ||
                    (logger.LapEnd.X == x && logger.LapEnd.Y == y))
                {
                    MessageBox.Show("Split point cannot be in same location as Start/Finish.");
                    return;
                }

                DataProfile.SplitElement split = new DataProfile.SplitElement();
                split.X = x;
                split.Y = y;

                if (logger.HasASplitAtSamePointAs(split))
                {
                    MessageBox.Show("You already have a split at this point.");
                    return;
                }

                // The dialog edits the new split through its DataContext; on cancel nothing is
                // added or recorded.
                SplitDialog d = new SplitDialog();
                d.DataContext = split;
                d.ShowDialog();

                if (d.Cancelled)
                    return;

                SplitAddAction action = new SplitAddAction(this, InputComboBox.SelectedIndex, split);
                action.Do();
                AddAction(action);
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error adding split: " + e);
                MessageBox.Show("Error adding split: " + e.Message);
            }
        }

        /// <summary>
        /// Marks the event handled so the routed SelectionChanged does not bubble to enclosing
        /// selectors. It then refreshes the properties that enable the split commands.
        /// </summary>
        private void OnSplitSelectionChanged(Object target, SelectionChangedEventArgs e)
        {
            e.Handled = true;
            try
            {
                OnPropertyChanged("CanDelete");
                OnPropertyChanged("RemoveSplitEnabled");
                OnPropertyChanged("HasASplitSelection");

                // Selecting a split clears the selection in the other lists, so only one list
                // holds a selection at a time.
                if (splitsListBox.SelectedIndex != -1)
                    UnSelectAllExcept(splitsListBox);

                SetupProjectGaugesKeepingSelection();
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error selecting split: " + ex);
                MessageBox.Show("Error selecting split: " + ex.Message);
            }
        }

        /// <summary>
        /// The list box position is passed as the split's index within the selected logger, so the
        /// list must show the splits in the logger's own order.
        /// </summary>
        private void OnDeleteSplit(object sender, RoutedEventArgs a)
        {
            try
            {
                if (RemoveSplitEnabled == false)
                    return;

                SplitRemoveAction action = new SplitRemoveAction(this, InputComboBox.SelectedIndex, splitsListBox.SelectedIndex);
                action.Do();
                AddAction(action);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error deleting split: " + ex);
                MessageBox.Show("Error deleting split: " + ex.Message);
            }
        }

        /// <summary>
        /// Sets the open-course finish of the selected logger and records the change as one
        /// DataFileSettingsChanged action.
        /// </summary>
        private void OnSetOpenCourseFinish(object sender, RoutedEventArgs a)
        {
            try
            {
                if (SetFinishEnabled == false)
                    return;

                int index = InputComboBox.SelectedIndex;
                DataProfile logger = project.DataLoggerList[index];
                // The logger is changed in place on the next line, so a copy taken before and
                // another taken after are what give the action both states.
                DataProfile oldProfile = new DataProfile(logger);
                logger.SetOpenCourseFinish();
                DataProfile newProfile = new DataProfile(logger);

                DataFileSettingsChanged action =
                    new DataFileSettingsChanged(this
                                                , DataFileSettingsChanged.SubAction.SetOpenCourseFinish
                                                , index
                                                , logger.CurrentTime);

                action.AddDataProfile(index, oldProfile, newProfile);

                // Dalteno loggers share course geometry. Every other dalteno file gets the
                // same finish point, and all the changes go into one action, so a single undo
                // reverts them together.
                if (logger.IsDalteNoData)
                {
                    for (int i = 0; i < project.DataLoggerList.Count; ++i)
                    {
                        DataProfile other = project.DataLoggerList[i];
                        if (i != index && other.IsDalteNoData)
                        {
                            DataProfile oldProf = new DataProfile(other);
                            other.SetOpenCourseFinish(logger.LapEnd);
                            DataProfile newProf = new DataProfile(other);
                            action.AddDataProfile(i, oldProf, newProf);
                        }
                    }
                }

                // The profiles are already changed at this point; Do runs after that, and the
                // action is then recorded.
                action.Do();
                AddAction(action);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error Setting Open Course finish: " + ex);
                MessageBox.Show("Error Setting Open Course finish: " + ex.Message);
            }
        }

        /// <summary>
        /// Sets the start (closed course: start/finish) of the selected logger from its current GPS
        /// position. Which case applies comes from the checkbox, not from logger.ClosedCourse.
        /// </summary>
        private void OnSetStartFinish(object sender, RoutedEventArgs a)
        {
            try
            {
                if (SyncGrid.IsEnabled == false)
                    return;

                int index = InputComboBox.SelectedIndex;
                DataProfile logger = project.DataLoggerList[index];
                DataProfile oldProfile = new DataProfile(logger);

                /// Set the start/finish based on the current point
                double x, y;
                GetCurrentXY(logger, out x, out y);

                DataFileSettingsChanged.SubAction action = DataFileSettingsChanged.SubAction.SetClosedCourseStartFinish;

                // Closed course: the current point becomes LapStart directly. Open course:
                // SetOpenCourseStart picks the start, and the sub-action recorded changes to
                // match.
                if (closedMapCheckBox.IsChecked == true)
                {
                    logger.LapStart = new Point(x, y);
                    logger.StartFinishSetInUI = true;       //!< This DataProfile was actually set from the UI
                }
                else
                {
                    logger.SetOpenCourseStart();
                    action = DataFileSettingsChanged.SubAction.SetOpenCourseStart;
                }

                DataProfile newProfile = new DataProfile(logger);

                DataFileSettingsChanged dataFileAction =
                    new DataFileSettingsChanged(this
                                                , action
                                                , index
                                                , logger.CurrentTime);

                dataFileAction.AddDataProfile(index, oldProfile, newProfile);

                /// Let other dalteno logger's start point be for any dalteno file
                if (logger.IsDalteNoData)
                {
                    for (int i = 0; i < project.DataLoggerList.Count; ++i)
                    {
                        DataProfile other = project.DataLoggerList[i];
                        if (i != index && other.IsDalteNoData)
                        {
                            DataProfile oldProf = new DataProfile(other);
                            if (action == DataFileSettingsChanged.SubAction.SetClosedCourseStartFinish)
                            {
                                // Other dalteno loggers receive the selected logger's LapStart as
                                // just set, through the same path the selected logger took.
                                other.LapStart = logger.LapStart;
                                other.StartFinishSetInUI = true;       //!< This DataProfile was actually set from the UI
                            }
                            else
                            {
                                other.SetOpenCourseStart(logger.LapStart);
                            }
                            DataProfile newProf = new DataProfile(other);
                            dataFileAction.AddDataProfile(i, oldProf, newProf);
                        }
                    }
                }

                dataFileAction.Do();
                AddAction(dataFileAction);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error Setting start finish: " + ex);
                MessageBox.Show("Error Setting start finish: " + ex.Message);
            }
        }

        /// <summary>
        /// Serves two roles. While initializingSyncPane is set it only adjusts the UI to the
        /// logger's stored course type; otherwise a user toggle is recorded as an
        /// OpenClosedCourseSet action.
        /// </summary>
        void OnClosedCourseCheckBox(object sender, RoutedEventArgs a)
        {
            try
            {
                if (project == null || InputComboBox.SelectedIndex < 0)
                    return;

                int index = InputComboBox.SelectedIndex;
                DataProfile logger = project.DataLoggerList[index];

                if (!initializingSyncPane)
                {
                    DataProfile oldProfile = new DataProfile(logger);
                    // An indeterminate (null) checkbox state is treated as an open course.
                    logger.ClosedCourse = closedMapCheckBox.IsChecked ?? false;
                    DataProfile newProfile = new DataProfile(logger);

                    DataFileSettingsChanged action =
                        new DataFileSettingsChanged(this
                                                    , DataFileSettingsChanged.SubAction.OpenClosedCourseSet
                                                    , index
                                                    , logger.CurrentTime);

                    action.AddDataProfile(index, oldProfile, newProfile);

                    if (logger.IsDalteNoData)
                    {
                        for (int i = 0; i < project.DataLoggerList.Count; ++i)
                        {
                            DataProfile other = project.DataLoggerList[i];
                            if (i != index && other.IsDalteNoData)
                            {
                                DataProfile oldProf = new DataProfile(other);
                                // Other dalteno loggers take their closed-course setting from the
                                // selected logger.
                                other.SetClosedCourse(logger);
                                DataProfile newProf = new DataProfile(other);
                                action.AddDataProfile(i, oldProf, newProf);
                            }
                        }
                    }

                    action.Do();
                    AddAction(action);
                }
                else
                {
                    /// The opposite button of this checkbox for open/closed races is what changes
                    /// the text of the set start button
                    if (logger.ClosedCourse)
                    {
                        setStartFinishButton.Content = "Set Start/Finish";
                        setFinishButton.IsEnabled = false;
                        // An element can belong to only one parent panel, and adding it twice
                        // throws, so membership is checked before every Remove and Add.
                        if (mapCanvas.Children.Contains(startFinishIndicators[1]))
                            mapCanvas.Children.Remove(startFinishIndicators[1]);
                    }
                    else
                    {
                        setStartFinishButton.Content = "Set Start";
                        setFinishButton.IsEnabled = true;
                        if (!mapCanvas.Children.Contains(startFinishIndicators[1]))
                            mapCanvas.Children.Add(startFinishIndicators[1]);
                    }
                    // The menu items mirror the buttons, so both always show the same label and
                    // enabled state.
                    menuSetStart.Header = setStartFinishButton.Content;
                    menuSetFinish.IsEnabled = setFinishButton.IsEnabled;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error Checking checkbox: " + ex);
                MessageBox.Show("Error Checking checkbox: " + ex.Message);
            }
        }

        /// <summary>
        /// Reads the GPS X and Y columns of the logger's current data row; both out values come
        /// from the same row.
        /// </summary>
        void GetCurrentXY(DataProfile logger, out double x, out double y)
        {
            x = logger.GetCurrentDataValue(logger.GpsXColumnIndex);
            y = logger.GetCurrentDataValue(logger.GpsYColumnIndex);
        }
#endregion // Main Window Actions
#region Project Gauge Commands

        private void OnLeftButtonDownOnProjectGauge(Object target, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
            // Only a double click opens the input mapping editor, and not when the click's
            // original source is the window itself.
            if (e.ClickCount == 2 && e.OriginalSource != this)
                OnEditProjectGaugeInputs(null, null);
            }
            catch (Exception ex)
            {
            	System.Windows.MessageBox.Show("Exception: " + ex.Message + "\n" + ex.StackTrace );
            }
        }

        /// <summary>
        /// Lets the user remap the single selected gauge's inputs to data file columns. It does
        /// nothing when there are no data files or the gauge has no inputs.
        /// </summary>
        private void OnEditProjectGaugeInputs(object sender, RoutedEventArgs a)
        {
            try
            {
                if (!HasASingleProjectGaugeSelected)
                    return;

                // Nothing to map if we have no Data Files, so we can stop now
                if (project.DataLoggerList.Count == 0)
                    return;

                Gauge g = (Gauge)projectGaugeListBox.SelectedItem;
                if (g.Inputs.Count == 0)            // We also can't modify inputs if we don't have any inputs
                    return;

                // Playback and the map are paused before any modal dialog opens; the other gauge
                // editors do the same.
                PauseVideo(false);
                PauseMap();

                // Snapshot of every input's current mapping: its name, data file index, column
                // name and fastest-lap flag. It serves the dialog as a starting point and the
                // action as its old state.
                List<InputMapping> oldMap = new List<InputMapping>();
                foreach (Input i in g.Inputs)
                    oldMap.Add(new InputMapping(i.Name, i.DataFileIndex, i.DataColumnName, i.FromFastestLapSamePos));

                GaugeInputDialog d = new GaugeInputDialog(project, g, oldMap);
                d.ShowDialog();
                if (d.Cancelled)
                    return;

                // The action stores the gauge by its list position together with the old and new
                // mapping lists.
                GaugeInputChangeAction action =
                    new GaugeInputChangeAction(this
                                               , projectGaugeListBox.SelectedIndex
                                               , oldMap
                                               , d.NewMappings);

                action.Do();
                AddAction(action);
            }
            catch (System.Exception e)
            {
                System.Windows.Forms.MessageBox.Show("Error: " + e.Message); System.Diagnostics.Trace.WriteLine(e.StackTrace);
            }
        }

        /// <summary>
        /// Creates a named project gauge and then opens the gauge designer on the selection.
        /// </summary>
        private void OnAddNewProjectGauge(object sender, RoutedEventArgs a)
        {
            try
            {
                if (project == null)
                    return;

                PauseVideo(false);
                PauseMap();

                GaugeNameDialog dlg = new GaugeNameDialog(project.Gauges, GaugeNameDialog.DialogMode.NewGauge);
                dlg.ShowDialog();

                if (!dlg.Cancelled)
                {
                    // Places the new gauge 100 units up and left of the overlay's centre: a 1280
                    // by 720 overlay gives (540, 260).
                    float x = (float)(overlayCanvas.Width / 2 - 100);
                    float y = (float)(overlayCanvas.Height / 2 - 100);

                    GaugeAddNewAction action = new GaugeAddNewAction(this, dlg.GaugeName, x, y);
                    action.Do();
                    AddAction(action);
                }

                // Runs whether or not the dialog was cancelled; OnEditProjectGauge itself returns
                // unless exactly one project gauge is selected.
                OnEditProjectGauge(null,null);
            }
            catch (System.Exception e)
            {
                System.Diagnostics.Trace.WriteLine("Error: " + e);
                System.Windows.Forms.MessageBox.Show("Error: " + e.Message);
            }
        }

        private void OnRenameProjectGauge(object sender, RoutedEventArgs a)
        {
            try
            {
                if (!HasASingleProjectGaugeSelected)
                    return;

                PauseVideo(false);
                PauseMap();

                Gauge g = (Gauge)projectGaugeListBox.SelectedItem;
                int index = projectGaugeListBox.SelectedIndex;

                GaugeNameDialog dlg = new GaugeNameDialog(project.Gauges, GaugeNameDialog.DialogMode.RenameGauge, g.Name);
                dlg.ShowDialog();

                // String.Equals is ordinal and case-sensitive, so a change of letter case alone
                // still counts as a rename; an unchanged name records nothing.
                if (!dlg.Cancelled && !dlg.GaugeName.Equals(g.Name))
                {
                    GaugeRenameAction action = new GaugeRenameAction(this, index, g.Name, dlg.GaugeName);
                    action.Do();
                    AddAction(action);
                }
            }
            catch (System.Exception e)
            {
                System.Diagnostics.Trace.WriteLine("Error: " + e);
                System.Windows.Forms.MessageBox.Show("Error: " + e.Message);
            }
        }

        /// <summary>
        /// Opens the gauge designer on a clone of the selected gauge. Saved settings are kept and
        /// recorded; otherwise the backed-up gauge is restored. index stays -1 until a gauge is
        /// known, so an exception thrown before that makes the last line clear the list selection.
        /// An early return skips the trailing redraw.
        /// </summary>
        private void OnEditProjectGauge(object sender, RoutedEventArgs a)
        {
            int index = -1;
            try
            {
                if (!HasASingleProjectGaugeSelected)
                    return;

                PauseVideo(false);
                PauseMap();

                Gauge g = (Gauge)projectGaugeListBox.SelectedItem;
                index = projectGaugeListBox.SelectedIndex;

                // The gauge's files are backed up before editing; the directory is needed both to
                // undo a saved edit and to restore the gauge after an unsaved one.
                string oldBackupDir = GaugeManager.Singleton.BackupProjectGauge(g.Name);

                GaugeSettings old_gs = new GaugeSettings(project.GaugeSettingsList[index]);
                GaugeSettings new_gs = null;
                using (Gauge cloned_g = (Gauge)g.Clone())
                {
                    // The clone is deselected and moved to the origin for the designer, while the
                    // project gauge keeps its own position.
                    cloned_g.Selected = false;
                    cloned_g.X = 0;
                    cloned_g.Y = 0;
                    using (GaugeDesigner d = new GaugeDesigner())
                    {
                        d.Initialize(cloned_g, new GaugeDesigner.GaugeChangedDelegate(OnGaugeChanged), false, project, index);
                        d.ShowDialog();
                        // LastSaveGaugeSettings is null when the designer was closed without
                        // saving; that choice drives the two branches below.
                        new_gs = d.LastSaveGaugeSettings;
                    }
                }

                HidePreviewGauges();

                if (new_gs != null)
                {
                    project.GaugeSettingsList[index] = new GaugeSettings(new_gs);

                    // The designer has already applied the edit, so this action is only recorded
                    // through AddAction and Do is not called.
                    GaugeEditAction action = new GaugeEditAction(this, g.Name, index, old_gs, oldBackupDir, new_gs);

                    AddAction(action);
                }
                else
                {
                    // Without a save, the old settings are put back and the project gauges are
                    // released before their files are restored from the backup, in that order.
                    project.GaugeSettingsList[index] = old_gs;
                    ReleaseProjectGauges();
                    GaugeManager.Singleton.RestoreProjectGaugeFromBackup(project, g.Name, oldBackupDir);

                    if (index < project.Gauges.Count)
                    {
                        projectGaugeListBox.SelectedIndex = index;
                        projectGaugeListBox.ScrollIntoView(projectGaugeListBox.SelectedItem);
                    }
                }
            }
            catch (System.Exception e)
            {
                System.Diagnostics.Trace.WriteLine("Error: " + e);
                System.Windows.Forms.MessageBox.Show("Error: " + e.Message);
            }
            // Runs after success or a caught exception: gauges are rebuilt and redrawn, then the
            // edited position is reselected.
            project.SetupGauges(true);
            DrawGauges();
            projectGaugeListBox.SelectedIndex = index;
        }

        /// <summary>
        /// Moving keyboard focus to the overlay canvas takes it away from any focused input
        /// control, so bindings that update on lost focus write their pending values.
        /// </summary>
        private void EnsureProjectValuesApplied()
        {
            overlayCanvas.Focus();
        }

        /// <summary>
        /// Opens the data profile editor; nothing in the window is refreshed afterwards.
        /// </summary>
        private void OnEditDataProfiles(object sender, RoutedEventArgs a)
        {
            try
            {
                PauseVideo(false);
                PauseMap();

                DataProfileDialog d = new DataProfileDialog(null, null);
                d.ShowDialog();
            }
            catch (System.Exception e)
            {
                System.Windows.Forms.MessageBox.Show("Error: " + e.Message);
                System.Diagnostics.Trace.WriteLine(e.ToString());
            }
        }

        /// <summary>
        /// After the data types dialog reports a change, gauges are refreshed, the profiles are
        /// enumerated again and any open project is told that the types changed.
        /// </summary>
        private void OnEditDataTypes(object sender, RoutedEventArgs a)
        {
            try
            {
                PauseVideo(false);
                PauseMap();

                DataTypesDialog d = new DataTypesDialog();
                d.ShowDialog();

                if (d.SomethingChanged)
                {
                    RefreshGauges();
                    DataProfileManager.Singleton.EnumerateProfiles();
                    if (project != null)
                        project.DataTypesChanged();
                }
            }
            catch (System.Exception e)
            {
                System.Windows.Forms.MessageBox.Show("Error: " + e.Message);
                System.Diagnostics.Trace.WriteLine(e.ToString());
            }
        }

        /// <summary>
        /// Clones the selected gauge under a new name, passing the source's position and inputs so
        /// the copy starts with the same layout and mappings.
        /// </summary>
        private void OnCloneProjectGauge(Object target, RoutedEventArgs e)
        {
            try
            {
                if (!HasASingleProjectGaugeSelected)
                    return;

                Gauge g = (Gauge)projectGaugeListBox.SelectedItem;

                GaugeNameDialog dlg = new GaugeNameDialog(project.Gauges, GaugeNameDialog.DialogMode.CloneGauge, g.Name);
                dlg.ShowDialog();

                if (!dlg.Cancelled)
                {
                    GaugeCloneAction action = new GaugeCloneAction(this, g.Name, g.X, g.Y, g.Inputs, dlg.GaugeName);
                    action.Do();
                    AddAction(action);
                }
            }
            catch (System.Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Error: " + ex.Message);
                System.Diagnostics.Trace.WriteLine(ex.StackTrace);
            }
        }
		
        /// <summary>
        /// Copies the selected project gauge into the gauge manager's collection under a new name
        /// and registers it there. This is not passed to AddAction.
        /// </summary>
        private void OnCopyProjectGaugeToToolbox(Object target, RoutedEventArgs e)
        {
            try
            {
                if (!HasASingleProjectGaugeSelected)
                    return;

                PauseVideo(false);
                PauseMap();

                string brushName = ((Gauge)projectGaugeListBox.SelectedItem).Name;
                
                GaugeNameDialog dlg = new GaugeNameDialog(GaugeNameDialog.DialogMode.NewGauge, brushName);
                dlg.ShowDialog();

                if (dlg.Cancelled)
                    return;

                GaugeManager.Singleton.CopyGaugeFromProject(brushName, dlg.GaugeName);
                GaugeManager.Singleton.AddGauge(dlg.GaugeName);
            }
            catch (System.Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Error: " + ex.Message);
                System.Diagnostics.Trace.WriteLine(ex.StackTrace);
            }
        }

        /// <summary>
        /// GaugeDepthChangeAction takes a list position and a signed step; a negative step moves
        /// toward position 0, the top.
        /// </summary>
        private void OnProjectGaugeMoveUp(Object target, RoutedEventArgs e)
        {
            try
            {
                if (!HasASingleProjectGaugeSelected)
                    return;

                if (projectGaugeListBox.SelectedIndex == 0)
                    return;

                GaugeDepthChangeAction action = new GaugeDepthChangeAction(this, projectGaugeListBox.SelectedIndex, -1);
                action.Do();
                AddAction(action);
            }

            catch (System.Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Error: " + ex.Message);
                System.Diagnostics.Trace.WriteLine(ex.StackTrace);
            }
        }

        private void OnProjectGaugeMoveToTop(Object target, RoutedEventArgs e)
        {
            try
            {
                if (!HasASingleProjectGaugeSelected)
                    return;

                if (projectGaugeListBox.SelectedIndex == 0)
                    return;

                // The step is minus the current position, so the gauge at position 3 moves by -3
                // to position 0.
                GaugeDepthChangeAction action = new GaugeDepthChangeAction(this, projectGaugeListBox.SelectedIndex, -projectGaugeListBox.SelectedIndex);
                action.Do();
                AddAction(action);
            }

            catch (System.Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Error: " + ex.Message);
                System.Diagnostics.Trace.WriteLine(ex.StackTrace);
            }
        }

        private void OnProjectGaugeMoveDown(Object target, RoutedEventArgs e)
        {
            try
            {
                if (!HasASingleProjectGaugeSelected)
                    return;

                // The last position is Items.Count - 1; a gauge already there cannot move down.
                if (projectGaugeListBox.SelectedIndex == projectGaugeListBox.Items.Count - 1)
                    return;

                GaugeDepthChangeAction action = new GaugeDepthChangeAction(this, projectGaugeListBox.SelectedIndex, 1);
                action.Do();
                AddAction(action);
            }

            catch (System.Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Error: " + ex.Message);
                System.Diagnostics.Trace.WriteLine(ex.StackTrace);
            }
        }

        private void OnProjectGaugeMoveToBottom(Object target, RoutedEventArgs e)
        {
            try
            {
                if (!HasASingleProjectGaugeSelected)
                    return;

                if (projectGaugeListBox.SelectedIndex == projectGaugeListBox.Items.Count - 1)
                    return;

                // The step is the distance to the last position: with 5 gauges, the gauge at
                // position 1 moves by 3 to position 4.
                GaugeDepthChangeAction action = new GaugeDepthChangeAction(this, 
                                                                           projectGaugeListBox.SelectedIndex, 
                                                                           projectGaugeListBox.Items.Count - 1 - projectGaugeListBox.SelectedIndex);
                action.Do();
                AddAction(action);
            }

            catch (System.Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Error: " + ex.Message);
                System.Diagnostics.Trace.WriteLine(ex.StackTrace);
            }
        }

        /// <summary>
        /// Exports every selected gauge, the whole multi-selection, into a single resource file
        /// chosen by the user.
        /// </summary>
        private void OnClickExportProjectGauges(Object target, RoutedEventArgs e)
        {
            try
            {
                if (projectGaugeListBox.SelectedItem == null)
                    return;

                Gauge[] gaugeList = new Gauge[projectGaugeListBox.SelectedItems.Count];
                projectGaugeListBox.SelectedItems.CopyTo(gaugeList, 0);

                System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog();
                saveFileDialog.Title = "Export Project Gauge(s)";
                saveFileDialog.Filter = "LanvaVan Resource File|*" + GaugeManager.LanvaVanResourceExtension + "|All Files (*.*)|*.*";
                saveFileDialog.DefaultExt = GaugeManager.LanvaVanResourceExtension;

                // One gauge suggests its own name as the file name; several suggest a gauge pack
                // name.
                if (gaugeList.Length == 1)
                    saveFileDialog.FileName = gaugeList[0].Name;
                else
                    saveFileDialog.FileName = "LanvaVan Gauge Pack";    /// Default name for a gauge pack of gauges

                if (saveFileDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    return;
                GaugeManager.Singleton.CreateLanvaVanResourceFileFromGauges(saveFileDialog.FileName, gaugeList);
            }
            catch (System.Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex);
                System.Windows.Forms.MessageBox.Show("Error: " + ex.Message);
            }
        }

        /// <summary>
        /// Collects every selected gauge's position into one GaugeRemoveAction, so the deletions
        /// are applied and recorded together.
        /// </summary>
        private void OnProjectGaugeRemove(Object target, RoutedEventArgs e)
        {
            try
            {
                if (!HasAProjectGaugeSelected)
                    return;

                GaugeRemoveAction action = new GaugeRemoveAction(this);

                // Walking Items instead of SelectedItems adds the positions in list order, top to
                // bottom, whatever order the gauges were selected in.
                foreach (Gauge g in projectGaugeListBox.Items)
                {
                    if (projectGaugeListBox.SelectedItems.Contains(g))
                    {
                        action.AddDeletedGauge(projectGaugeListBox.Items.IndexOf(g));
                    }
                }

                action.Do();
                AddAction(action); 
            }
            catch (System.Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Error: " + ex.Message);
                System.Diagnostics.Trace.WriteLine(ex.StackTrace);
            }
        }
#endregion // Project Gauge Commands

#region Update methods

        /// <summary>
        /// Tags the data file whose unique ID matches the project video's in blue and every other
        /// data file in black.
        /// </summary>
        private void UpdateDataFileListColors()
        {
            if (project != null)
            {
                foreach (DataProfile d in project.DataLoggerList)
                {
                    d.DataFileTagBrush = DataProfile.UniqueIDsEqual(project.VideoUniqueID, d.UniqueID) ? Brushes.Blue : Brushes.Black;
                }
            }
        }

        /// <summary>
        /// Raises change notifications for every bound project property, then writes the controls
        /// that are set directly.
        /// </summary>
        private void UpdateProjectGrid()
        {
            projectGrid.IsEnabled = (project == null) ? false : true;

            OnPropertyChanged("ProjectName");
            OnPropertyChanged("ProjectNotes");
            OnPropertyChanged("ProjectVideoInputFile");
            OnPropertyChanged("ProjectVideoInputFileTag");
            OnPropertyChanged("ProjectVideoInputFileTagBrush");
            OnPropertyChanged("ProjectDataLoggerList");
            OnPropertyChanged("ProjectGauges");
            OnPropertyChanged("CanCreateVideo");
            OnPropertyChanged("ProjectUseSafeArea");
            OnPropertyChanged("ProjectShowSafeArea");

            OnPropertyChanged("CanAddProjectVideoFile");
            OnPropertyChanged("HasAProjectVideoFile");

            UpdateDataFileListColors();
            
            try
            {
                // updatingProjectGrid is set while the controls are written and cleared in
                // finally, even if a write throws.
                updatingProjectGrid = true;

                if (project != null)
                {
                    overscanPercentageTextBox.Text = project.OverscanPercentage.ToString();
                    // The safe area box shows only when the safe area is both used and shown.
                    safeAreaBox.Visibility = (project.UseSafeArea && project.ShowSafeArea) ? Visibility.Visible : Visibility.Hidden;
                }
                else
                {
                    overscanPercentageTextBox.Text = "0";
                    safeAreaBox.Visibility = Visibility.Hidden;
                }
            }
            finally
            {
                updatingProjectGrid = false;
            }
        }

        /// <summary>
        /// Disposes the open project, closes its video, clears the overlay image and empties the
        /// action stack, so no recorded action outlives the project.
        /// </summary>
        private void DisposeOfProject()
        {
            if (project != null)
            {
                project.Dispose();
                project = null;
                CloseVideoFile();
                overlayImage.Source = null;
                actionStack.Clear();
            }
            // The project sandbox directory is deleted even when no project was open.
            ProjectManager.Singleton.DeleteProjectSandboxDir();
        }
#endregion // Update methods
    }
}
