/*
 * Handles the main window's logo placement, gauge resizing, the animated how-to wizard panel and
 * the events of the two analysis tabs. Edits that can be undone become action objects. Where the
 * change has not happened yet, the action's Do() applies it and AddAction then records it. Where
 * the change has already happened, as with a finished resize or a chart zoom, the action is only
 * recorded. The analysis handlers share `project`, `analysisTabInfo`, `analysisTabIndex` and
 * `analysisTabSelected`: tab 0 works on lap time and tab 1 on lap distance, and `analysisTabIndex`
 * picks the matching chart set in `project.ChartManager.Charts`. While `inActionStack` is set, the
 * lap-check and zoom handlers do nothing, so changes made during that time record no new action.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Drawing;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Runtime.Remoting;

using System.ComponentModel;

using System.Windows.Threading;
using System.Windows.Forms.Integration;

using System.Diagnostics;
using System.Windows.Media;
using ZedGraph;
using WelriRa;
using WelriRa.Actions;
using WelriRa.Actions.MainWindowActions;
using WelriRa.Help;
using System.Diagnostics.Contracts;

using System.Windows.Media.TextFormatting;

using Microsoft.Win32;

using System.Windows.Markup;

using ICSharpCode.SharpZipLib.Zip;
using System.Resources;

namespace WelriRa
{
    /// <summary>
    /// Interaction logic for WelriRaWindow.xaml
    /// </summary>
    public partial class WelriRaWindow : Window, System.ComponentModel.INotifyPropertyChanged, WelriRa.Actions.MainWindowActions.IActionHandler, IComponentResizeHandler
    {
        /// <summary>
        /// Places the logo again after a settings change. With no project, both selection boxes are
        /// hidden and the default size and position is used. Otherwise the rectangle stored in the
        /// project is applied, unless it no longer fits the overlay canvas or is below the minimum
        /// size; in that case the default is used. Every path that gets past the license check ends
        /// by refreshing the selection box.
        /// </summary>
        public void OnLogoSettingsChanged()
        {
            // When this flag is false the method leaves the logo and the selection box untouched.
            if (!LicenseManager.Singleton.IsBriredexLanvaVan)
            {
                return;
            }

            if (project == null)
            {
                logoSelectionBox.Visibility = Visibility.Hidden;
                logoSelectionBoxAdorner.Visibility = Visibility.Hidden;
                SetBriredexLogoSizeAndPos();
            }
            else
            {
                RectangleF rectf = project.LogoRect;
                // The stored width is ignored and derived from the height, which keeps the aspect
                // ratio; for example, a height of 40 with an aspect of 2.5 gives a width of 100.
                rectf.Width = (float)(rectf.Height * brireDexLogoAspect);

                // If the logo is outside the video bounds due to setting change, then
                // set it to the minimum size and position.
                if (rectf.Left < 0 || rectf.Top < 0 ||
                    rectf.Right >= overlayCanvas.Width ||
                    rectf.Bottom >= overlayCanvas.Height || 
                    rectf.Width < WelriRaWindow.BRIREDEX_LOGO_MIN_WIDTH || 
                    rectf.Height < WelriRaWindow.BRIREDEX_LOGO_MIN_HEIGHT)
                {
                    // The right and bottom tests use >=, so a logo that ends exactly on the canvas
                    // edge also counts as outside and is reset.
                    SetBriredexLogoSizeAndPos();
                }
                else
                {
                    // The stored rectangle fits, so it is applied, with the width recomputed above
                    // rather than the stored one.
                    Canvas.SetLeft(briredexLogo, rectf.Left);
                    Canvas.SetTop(briredexLogo, rectf.Top);

                    briredexLogo.Width = rectf.Width;
                    briredexLogo.Height = rectf.Height;
                }
            }

            UpdateLogoSelectionBox();
        }

        /// <summary>
        /// Walks the tree depth-first in pre-order: each child is appended before its own children.
        /// Parent P with children A (child A1) and B gives A, A1, B. The caller is expected to have
        /// added `component` itself.
        /// </summary>
        private void AddAllChildren(List<Component> components, Component component)
        {
            foreach (Component c in component.Children)
            {
                components.Add(c);
                AddAllChildren(components, c);
            }
        }

        /// <summary>
        /// Builds a new list on each read: every selected gauge, each followed by all of its
        /// descendants in the order that AddAllChildren produces.
        /// </summary>
        public IList<Component> SelectedComponents
        {
            get
            {
                // Add children
                List<Component> componentList = new List<Component>();
                // The foreach casts each selected item to Gauge, so the list box is expected to
                // hold only gauges.
                foreach (Gauge gauge in this.projectGaugeListBox.SelectedItems)
                {
                    componentList.Add(gauge);
                    AddAllChildren(componentList, gauge);
                }
                return componentList;
            }
        }

        /// <summary>
        /// Reconfigures every selected gauge against the project's data loggers, passing null as
        /// the first argument. A project must be loaded, because `project` is dereferenced for each
        /// gauge.
        /// </summary>
        public void ConfigureSelectedGauges()
        {
            foreach (Object selectedObj in this.projectGaugeListBox.SelectedItems)
            {
                Gauge gauge = (Gauge)selectedObj;
                gauge.Configure(null, project.DataLoggerList);
            }
        }

        /// <summary>
        /// Live feedback while the logo is dragged. The selection box and the logo are moved to the
        /// same rectangle so they stay aligned. No action is recorded here; that happens once in
        /// OnLogoResizingComplete.
        /// </summary>
        public void OnLogoResized(System.Drawing.RectangleF newSelectionRect)
        {
            Canvas.SetLeft(logoSelectionBox, newSelectionRect.Left);
            Canvas.SetTop(logoSelectionBox, newSelectionRect.Top);

            logoSelectionBox.Width = newSelectionRect.Width;
            logoSelectionBox.Height = newSelectionRect.Height;

            Canvas.SetLeft(briredexLogo, newSelectionRect.Left);
            Canvas.SetTop(briredexLogo, newSelectionRect.Top);

            briredexLogo.Width = newSelectionRect.Width;
            briredexLogo.Height = newSelectionRect.Height;
        }

        /// <summary>
        /// Records one undoable move for the whole drag. When the start and end rectangles are
        /// equal, as after a click with no drag, no action is created, so no empty entry reaches
        /// the action history.
        /// </summary>
        public void OnLogoResizingComplete(System.Drawing.RectangleF origSelectionRect, System.Drawing.RectangleF newSelectionRect)
        {
            if (!origSelectionRect.Equals(newSelectionRect))
            {
                LogoRectChangeAction action = new LogoRectChangeAction(this, LogoRectChangeAction.ActionMode.Move, origSelectionRect, newSelectionRect);
                action.Do();
                AddAction(action);
            }
        }

        /// <summary>
        /// Called repeatedly during a gauge resize. Each call reconfigures and retags the selected
        /// gauges and redraws them. The status bar is switched to a bold white-on-black hint only
        /// on the first call of a drag.
        /// </summary>
        public void OnGaugeComponentsResized(IList<Component> resizedComponents)
        {
            this.ConfigureSelectedGauges();

            foreach (Object selectedObj in this.projectGaugeListBox.SelectedItems)
            {
                Gauge gauge = (Gauge)selectedObj;
                gauge.UpdateTag();
            }

            // The resizeStarted flag makes the background snapshot happen once per drag. If it
            // were taken on every call, the second call would save the black brush, and the end of
            // the drag would restore black instead of the original background.
            if (!resizeStarted)
            {
                oldStatusBarBackground = statusBar.Background;
                resizeStarted = true;
                statusText.Text = Properties.Resources.ProjectGaugeResizeTip;
                statusBar.Background = System.Windows.Media.Brushes.Black;
                statusText.Foreground = System.Windows.Media.Brushes.White;
                statusText.FontWeight = FontWeights.Bold;
            }

            DrawGauges();
            UpdateGaugeSelectionBox();
        }

        /// <summary>
        /// Ends a gauge resize. It restores the status bar and records one GaugeResizeAction built
        /// from the property snapshots taken before and after. The action is only recorded, not run
        /// with Do(), because the gauges are already resized. For each selected gauge, its position
        /// in `project.Gauges` is used as the index into `project.GaugeSettingsList`. The two lists
        /// are therefore expected to match by index. The gauge's current X/Y is copied into its
        /// settings before Save.
        /// </summary>
        public void OnGaugeComponentsResizingComplete(IList<Component> resizedComponents, IList<IList<WelriRa.Property.PropertyGroup>> preResizeProps, IList<IList<WelriRa.Property.PropertyGroup>> postResizeProps)
        {
            statusBar.Background = oldStatusBarBackground;
            // Only the background is restored from the saved value; the text foreground and weight
            // are reset to fixed values.
            statusText.Foreground = System.Windows.Media.Brushes.Black;
            statusText.FontWeight = FontWeights.Normal;
            resizeStarted = false;

            GaugeResizeAction action = new GaugeResizeAction(this, preResizeProps, postResizeProps);

            foreach (Object selectedObj in this.projectGaugeListBox.SelectedItems)
            {
                Gauge gauge = (Gauge)selectedObj;
                int index = project.Gauges.IndexOf(gauge);
                action.AddResizedGauge(index);
                GaugeSettings gaugeSettings = project.GaugeSettingsList[index];
                gaugeSettings.X = gauge.X;
                gaugeSettings.Y = gauge.Y;
                gauge.Save();
            }

            AddAction(action);
        }

        #region Wizard

        /// <summary>
        /// One timer drives the wizard panel in three phases. While closing, the height shrinks by
        /// a fixed step per tick; at 0 the timer stops and the wizard is released. While opening,
        /// the height grows per tick up to the wizard height, clamped with Math.Min; a step of 30
        /// toward 100 gives 30, 60, 90, 100. Once fully open, the timer switches to the flash
        /// interval and animates the related controls on each tick until the panel is closed.
        /// </summary>
        private void WizardTimerEvent(Object myObject, EventArgs myEventArgs)
        {
            if (wizardClosing)
            {
                if (this.wizardBorder.Height == 0)
                {
                    wizardUpdateTimer.Stop();
                    currentWizard.ResetRelatedControls();
                    currentWizard = null;
                    wizardBorder.DataContext = null;
                }
                else
                {
                    // Math.Max clamps at zero, so the Height == 0 test above is eventually met
                    // exactly; starting from 10 with a step of 30 gives 0, not -20.
                    this.wizardBorder.Height = Math.Max(0, wizardBorder.Height - WIZARD_SIZE_CHANGE_AMOUNT);
                }
            }
            else if (wizardBorder.Height != HowToWizard.WizardHeight)
            {
                this.wizardBorder.Height = Math.Min(HowToWizard.WizardHeight, wizardBorder.Height + WIZARD_SIZE_CHANGE_AMOUNT);
            }
            else
            {
                // The interval is set on every tick in this phase, so it always overrides the
                // animation interval that BeginWizard or the close handler set.
                wizardUpdateTimer.Interval = TimeSpan.FromMilliseconds(WIZARD_FLASH_TIMER_INTERVAL);
                currentWizard.AnimateRelatedControls();
            }
        }

        /// <summary>
        /// Starts a wizard. Any current wizard is torn down first, with the same steps as the end
        /// of the closing phase, so its controls stop animating before the new one is bound. The
        /// new wizard becomes the panel's DataContext. The timer restarts at the animation
        /// interval, and the panel grows from whatever height it has now.
        /// </summary>
        private void BeginWizard(HowToWizard wizard)
        {
            try
            {
                // Cleanup the old wizard if necessary.
                if (currentWizard != null)
                {
                    wizardUpdateTimer.Stop();
                    currentWizard.ResetRelatedControls();
                    currentWizard = null;
                    wizardBorder.DataContext = null;
                }

                // Clearing the flag turns a panel that is still closing back into an opening one,
                // starting from its current height.
                wizardClosing = false;
                this.currentWizard = wizard;
                wizardBorder.DataContext = currentWizard;

                wizardUpdateTimer.Interval = TimeSpan.FromMilliseconds(WIZARD_ANIMATION_TIMER_INTERVAL);
                wizardUpdateTimer.Start();
            } catch (Exception e)
            {
                MessageBox.Show("Exception: " + e.Message + "\n" + e.StackTrace);
            }
        }

        /// <summary>
        /// Does not hide the panel directly. It sets the closing flag and the faster animation
        /// interval, and the ticks in WizardTimerEvent then shrink the panel. The timer is not
        /// started here, so the shrink only happens while the timer from BeginWizard is running.
        /// </summary>
        private void OnClickWizardClose(object sender, RoutedEventArgs e)
        {
            try
            {
                wizardUpdateTimer.Interval = TimeSpan.FromMilliseconds(WIZARD_ANIMATION_TIMER_INTERVAL);
                wizardClosing = true;
            } catch (Exception ex)
            {
                MessageBox.Show("Exception: " + ex.Message + "\n" + ex.StackTrace);
            }
        }

        private void OnClickWizardGoToStart(object sender, RoutedEventArgs e)
        {
            try
            {
                // `currentWizard` becomes null once the closing animation finishes, so each
                // navigation handler does nothing after that.
                if (currentWizard != null)
                {
                    currentWizard.GoToStart();
                }
            } catch (Exception ex)
            {
                MessageBox.Show("Exception: " + ex.Message + "\n" + ex.StackTrace);
            }
        }

        private void OnClickWizardGoToPreviousStep(object sender, RoutedEventArgs e)
        {
            try
            {
                if (currentWizard != null)
                {
                    currentWizard.GoToPreviousStep();
                }
            } catch (Exception ex)
            {
                MessageBox.Show("Exception: " + ex.Message + "\n" + ex.StackTrace);
            }
        }

        private void OnClickWizardGoToNextStep(object sender, RoutedEventArgs e)
        {
            try
            {
                if (currentWizard != null)
                {
                    currentWizard.GoToNextStep();
                }
            } catch (Exception ex)
            {
                MessageBox.Show("Exception: " + ex.Message + "\n" + ex.StackTrace);
            }
        }

        private void OnClickWizardGoToLastStep(object sender, RoutedEventArgs e)
        {
            try
            {
                if (currentWizard != null)
                {
                    currentWizard.GoToEnd();
                }
            } catch (Exception ex)
            {
                MessageBox.Show("Exception: " + ex.Message + "\n" + ex.StackTrace);
            }
        }

        #endregion Wizard

        #region Analysis Events

        /// <summary>
        /// Reacts to a new input log in either analysis tab by refreshing both tabs. Marking the
        /// event handled stops the routed SelectionChanged from bubbling up to enclosing selectors,
        /// such as a tab control.
        /// </summary>
        private void OnAnalysisInputSelectionChanged(Object target, SelectionChangedEventArgs e)
        {
            try
            {
                if (analysisTabSelected)
                {
                    AnalysisTabInfo ati = analysisTabInfo[analysisTabIndex];
                    int prevIndex = -1;
                    if (ati.inputComboBox.Tag != null)
                        prevIndex = (int)ati.inputComboBox.Tag;
                    HandleInputSelectionChanged();
                }

                e.Handled = true;
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Error Selecting Analysis Input: " + ex.Message);
                System.Diagnostics.Trace.WriteLine(ex.StackTrace);
            }
        }

        /**
         * Handles changes to the data profile in the analysis list box.
         * */
        private void HandleInputSelectionChanged()
        {
            // Refreshes both tabs, time (0) and distance (1). A tab is rebuilt only when the
            // project has at least one logger, the tab's analysis is initialized and an input is
            // selected. The combo box's SelectedIndex is used directly as the index into
            // DataLoggerList, so the combo items must be in the same order as that list.
            for (int i = 0; i < 2; ++i)
            {
                AnalysisTabInfo ati = analysisTabInfo[i];

                if (project != null && project.DataLoggerList != null && project.DataLoggerList.Count > 0)
                {
                    // Repopulate the analysis selection graph list window with checkboxes:
                    // Lat/Lon and each sensor.
                    if (ati.analysisInitialized && ati.inputComboBox.SelectedIndex >= 0)
                    {
                        // The Tag keeps the index of the last input applied to this tab.
                        ati.inputComboBox.Tag = ati.inputComboBox.SelectedIndex;
                        DataProfile logger = project.DataLoggerList[ati.inputComboBox.SelectedIndex];
                        // Tab 0 is always refreshed. Tab 1 is refreshed only for a logger that
                        // passes this GPS column test; otherwise its column list, lap list, slider
                        // range and markers keep their previous state.
                        if (i == 0 || (logger.GpsYColumnIndex != -1 && logger.GpsXColumnIndex != 0))
                        {
                            PopulateChartColumnComboBox(ati);

                            // The lap list is looked up by the logger's data file name in this
                            // tab's input-to-lap map.
                            ati.lapComboBox.ItemsSource = ati.InputsLapMap[logger.DataFilename];

                            CalculateAnalysisSliderMaximum(ati, logger);

                            // Colors are updated before the markers are moved back to position 0
                            // on the map, G-plot and line charts. All three use the lap range
                            // currently selected on this tab.
                            project.ChartManager.UpdateChartColors();

                            // Reset the charts.
                            project.ChartManager.Charts[i].MapChart.MoveMarker(0, project.ChartManager.RefLogger, logger, GetSelectedLapRange(i));
                            project.ChartManager.Charts[i].PlotChart.MoveMarker(0, project.ChartManager.RefLogger, logger, GetSelectedLapRange(i));
                            project.ChartManager.Charts[i].LineChart.MoveMarker(0, project.ChartManager.RefLogger, logger, GetSelectedLapRange(i));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Pauses video and map playback, then raises a change notification for VideoSliderEnabled
        /// so bindings read that property again.
        /// </summary>
        private void OnSeekWithDataChecked(Object target, RoutedEventArgs a)
        {
            this.PauseVideo(false);
            this.PauseMap();
            OnPropertyChanged("VideoSliderEnabled");
        }

        /// <summary>
        /// Moves the current tab's three chart markers to the slider value, using the selected
        /// logger's lap map for this tab. When the first logger is synced and "seek with data" is
        /// checked, the slider value is also turned into a video position. On the time tab the
        /// value is elapsed time across the selected laps, taken in order. On the distance tab it
        /// is measured in whole fastest-lap times of the reference log. Errors are reported in a
        /// message box, and the event is marked handled in every case.
        /// </summary>
        private void OnAnalysisSliderChanged(Object target, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                if (analysisTabSelected)
                {
                    DataProfile logger = (DataProfile)analysisTabInfo[analysisTabIndex].inputComboBox.SelectedItem;
                    project.ChartManager.Charts[analysisTabIndex].LineChart.MoveMarker(((Slider)target).Value, project.ChartManager.RefLogger, logger, project.ChartManager.Charts[analysisTabIndex].InputsLapMap[logger.DataFilename]);
                    project.ChartManager.Charts[analysisTabIndex].MapChart.MoveMarker(((Slider)target).Value, project.ChartManager.RefLogger, logger, project.ChartManager.Charts[analysisTabIndex].InputsLapMap[logger.DataFilename]);
                    project.ChartManager.Charts[analysisTabIndex].PlotChart.MoveMarker(((Slider)target).Value, project.ChartManager.RefLogger, logger, project.ChartManager.Charts[analysisTabIndex].InputsLapMap[logger.DataFilename]);

                    // Only the first logger's Synced flag is tested, whichever logger is selected
                    // on the tab.
                    if (project.DataLoggerList[0].Synced == true && seekWithDataCheckBox.IsChecked == true)
                    {
                        DataProfile refLog = project.ChartManager.RefLogger;
                        double newPosition = 0;
                        double analysisTime = ((Slider)target).Value;
                        // Get lap map
                        List<int> lapmap = project.ChartManager.Charts[analysisTabIndex].InputsLapMap[logger.DataFilename];
                        // With no laps selected, the video is sent to position 0.
                        if (lapmap.Count == 0)
                        {
                            newPosition = 0;
                        }
                        else if (analysisTabIndex == 0) // Time Analysis
                        {
                            // Finds the lap that holds analysisTime by summing lap times. For laps
                            // [2,3,5] with times 100, 110 and 105 and a value of 150: lap 2 ends
                            // at 100, which is not past 150, so the index becomes 1. Lap 3 ends at
                            // 210, which is past 150, so the loop breaks with fractionOfLapDone =
                            // 150 - 100 = 50. The seek target is the time in lap 3's first row
                            // plus 50.
                            double prevTime = 0;
                            int prevLapIndex = 0;
                            double fractionOfLapDone = 0;
                            foreach (int thisLap in lapmap)
                            {
                                fractionOfLapDone = analysisTime - prevTime;
                                prevTime += logger.GetLapTime(thisLap);
                                if (prevTime > analysisTime)
                                    break;
                                ++prevLapIndex;
                            }
                            // When the value is past the end of all selected laps, the loop ends
                            // without a break and the index equals Count. It is clamped to the
                            // last lap, and the fraction is then measured from that lap's start.
                            // In the example, 400 gives 400 - 210 = 190, which is longer than that
                            // lap.
                            if (prevLapIndex >= lapmap.Count)
                                    prevLapIndex = lapmap.Count - 1;
                            // The lap's start is read from the time column of its first row, so
                            // the result is a log time, not a time from the start of the lap.
                            // GetVideoTimeFromData then maps this log time to the video, and the
                            // result is scaled by 1000 before it reaches MediaPosition.
                            newPosition = logger.GetDataValueAtRowIndex(logger.GetLapOffset(lapmap[prevLapIndex]), logger.TimeColumnIndex); 
                            newPosition += fractionOfLapDone;
                            newPosition = logger.GetVideoTimeFromData(newPosition) * 1000;
                        
                        }
                        else // Distance Analysis
                        {
                            // The whole number of fastest reference laps gives the index into the
                            // selected laps; the remainder gives how far into the reference
                            // fastest lap the marker is.
                            double refLapTime = refLog.GetLapTime(refLog.FastestLap);
                            int lapIndex = (int)Math.Floor(analysisTime / refLapTime); // 181.45 sec / 115 sec = lap 1
                            // Get current lap
                            int refIndex = 0;    // Matching analysis lap row in ref log.
                            int dataIndex = 0;   // Time row in analysis log.
                            int refRowIndexSeek = 0; // Analysis row we seek to. Based on analysisTime
                            // A value that lands exactly at the end of the selected laps gives
                            // lapIndex == Count. In that case the seek uses the last row of the
                            // reference fastest lap against the last selected lap.
                            if (lapIndex == lapmap.Count) // beyond end of laps
                            {
                                refRowIndexSeek = refLog.GetLapOffset(refLog.FastestLap) + refLog.GetLapRowCount(refLog.FastestLap) - 1;
                                dataIndex = lapmap[lapmap.Count - 1];
                                refIndex = Chart.GetReferenceRow(logger, dataIndex, refLog, refRowIndexSeek);
                            }
                            else
                            {
                                dataIndex = lapmap[lapIndex]; // 1
                                // Continuing the example, s = 181.45 - 115 × 1 = 66.45. This is
                                // added to the time in the first row of the reference fastest lap,
                                // and the sum is turned into a reference row.
                                // Chart.GetReferenceRow then maps that row to a row of this logger
                                // for lap dataIndex.
                                double s = analysisTime - (refLapTime * (double)lapIndex);
                                double refLapTime0 = refLog.GetDataValueAtRowIndex(refLog.GetLapOffset(refLog.FastestLap), refLog.TimeColumnIndex);
                                double refLapTimeSeek = refLapTime0 + s; // 181.45 sec / 115 sec = ref lap 1
                                refRowIndexSeek = refLog.GetRowIndexFromTime(refLapTimeSeek);
                                refIndex = Chart.GetReferenceRow(logger, dataIndex, refLog, refRowIndexSeek);
                            }
                            // The row found for this log is read in this log's time column, and
                            // the video time is then taken through this log's own mapping.
                            newPosition = logger.GetDataValueAtRowIndex(refIndex, logger.TimeColumnIndex);
                            newPosition = logger.GetVideoTimeFromData(newPosition) * 1000;
                        }
                        // Setting MediaPosition moves the video to the computed point.
                        this.MediaPosition = newPosition;
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Error Moving Analysis Slider: " + ex.Message);
                System.Diagnostics.Trace.WriteLine(ex.StackTrace);
            }
            finally
            {
                // The null check lets this method run with no event arguments as well as from the
                // slider event.
                if (e != null)
                    e.Handled = true;
            }
        }

        /// <summary>
        /// Turns off mouse-move handling on the current tab's three charts while the splitter is
        /// dragged. OnGraphSplitterDragCompleted turns it back on. Both do nothing when the
        /// analysis tab is not selected.
        /// </summary>
        private void OnGraphSplitterDragStarted(Object sender, DragStartedEventArgs a)
        {
            try
            {
                if (!analysisTabSelected)
                    return;

                project.ChartManager.Charts[analysisTabIndex].MapChart.DisableMouseMove();
                project.ChartManager.Charts[analysisTabIndex].LineChart.DisableMouseMove();
                project.ChartManager.Charts[analysisTabIndex].PlotChart.DisableMouseMove();
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Error starting Analysis graphsplitter drag: " + ex.Message);
                System.Diagnostics.Trace.WriteLine(ex.StackTrace);
            }
        }

        private void OnGraphSplitterDragCompleted(Object sender, DragCompletedEventArgs a)
        {
            try
            {
                if (!analysisTabSelected)
                    return;

                project.ChartManager.Charts[analysisTabIndex].MapChart.EnableMouseMove();
                project.ChartManager.Charts[analysisTabIndex].LineChart.EnableMouseMove();
                project.ChartManager.Charts[analysisTabIndex].PlotChart.EnableMouseMove();
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Error completing Analysis graphsplitter drag: " + ex.Message);
                System.Diagnostics.Trace.WriteLine(ex.StackTrace);
            }
        }

        /// <summary>
        /// The checkbox Tag holds the lap number. The tab index is cast to Chart.ChartType, so the
        /// tab order has to match that enum's order. The action adds the lap through Do() and is
        /// then recorded for undo.
        /// </summary>
        private void OnLapChecked(Object sender, RoutedEventArgs a)
        {
            try
            {
                if (analysisTabSelected && inActionStack == false)
                {
                    CheckBox laptimeCheckBox = (CheckBox)sender;
                    int lapnumber = (int)laptimeCheckBox.Tag;
                    ChartAddLapAction chartAction = new ChartAddLapAction(this, (WelriRa.Chart.ChartType)analysisTabIndex, analysisTabInfo[analysisTabIndex], lapnumber);
                    chartAction.Do();
                    AddAction(chartAction);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error Checking Lap: " + ex);
                System.Windows.Forms.MessageBox.Show("Error Checking Lap: " + ex.Message);
            }
        }

        /// <summary>
        /// Mirrors OnLapChecked with a ChartRemoveLapAction. The selected input's logger is looked
        /// up before the inActionStack test, so this needs a selected input even when no action is
        /// made.
        /// </summary>
        private void OnLapUnchecked(Object sender, RoutedEventArgs a)
        {
            try
            {
                if (analysisTabSelected)
                {
                    AnalysisTabInfo ati = analysisTabInfo[analysisTabIndex];
                    DataProfile logger = project.DataLoggerList[ati.inputComboBox.SelectedIndex];
                    if (inActionStack == false)
                    {
                        CheckBox laptimeCheckBox = (CheckBox)sender;
                        int lap = (int)laptimeCheckBox.Tag;
                        ChartRemoveLapAction action = new ChartRemoveLapAction(this, (WelriRa.Chart.ChartType)analysisTabIndex, ati, lap);
                        action.Do();
                        AddAction(action);
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Error Unchecking Lap: " + ex.Message);
                System.Diagnostics.Trace.WriteLine(ex.StackTrace);
            }
        }

        /// <summary>
        /// Removes one lap of the named input file from the map, G-plot and every line graph of
        /// chart set `index`. The reference logger is passed along. Only the line chart is
        /// refreshed here, whereas RemoveAllLapsFromAllCharts refreshes all three charts.
        /// </summary>
        private void RemoveLapFromAllGraphs(int index, string inputFileName, int lap)
        {
            WelriRa.MapChart mapChart = project.ChartManager.Charts[index].MapChart;
            WelriRa.PlotChart plotChart = project.ChartManager.Charts[index].PlotChart;
            WelriRa.LineChart lineChart = project.ChartManager.Charts[index].LineChart;

            DataProfile refLogger = project.ChartManager.RefLogger;

            mapChart.RemoveLapFromGraph("Map", refLogger, inputFileName, lap);
            plotChart.RemoveLapFromGraph("G-Plot", refLogger, inputFileName, lap);
            lineChart.RemoveLapFromAllGraphs(inputFileName, refLogger, lap);

            lineChart.Refresh();
        }

        /// <summary>
        /// Removes every lap of the named input file from the three charts of set `index` and
        /// refreshes each chart.
        /// </summary>
        private void RemoveAllLapsFromAllCharts(int index, string inputFileName)
        {
            WelriRa.MapChart mapChart = project.ChartManager.Charts[index].MapChart;
            WelriRa.PlotChart plotChart = project.ChartManager.Charts[index].PlotChart;
            WelriRa.LineChart lineChart = project.ChartManager.Charts[index].LineChart;

            mapChart.RemoveAllLapsFromGraph("Map", inputFileName);
            plotChart.RemoveAllLapsFromGraph("G-Plot", inputFileName);
            lineChart.RemoveAllLapsFromAllGraphs(inputFileName);

            mapChart.Refresh();
            plotChart.Refresh();
            lineChart.Refresh();
        }

        /// <summary>
        /// The Unchecked handler for the column checkboxes built in PopulateChartColumnComboBox.
        /// The checkbox text chooses the target: the map entry, the G-plot entry, or a line graph
        /// named after a data column. It returns early unless both the column and the input combo
        /// boxes have a selection.
        /// </summary>
        private void OnDeleteGraph(Object target, RoutedEventArgs a)
        {
            try
            {
                if (analysisTabSelected)
                {
                    CheckBox checkBox = (CheckBox)target;
                    AnalysisTabInfo ati = analysisTabInfo[analysisTabIndex];

                    if (ati.columnComboBox.SelectedIndex < 0 || ati.inputComboBox.SelectedIndex < 0)
                        return;

                    if (checkBox.Content.ToString() == MAP_COLUMN_NAME)
                    {
                        RemoveMap(ati);
                    }
                    else if (checkBox.Content.ToString() == GPLOT_COLUMN_NAME)
                    {
                        RemoveGplot(ati);
                    }
                    else
                    {
                        // Removing a line graph passes the logger's time column as the x column
                        // and null as the GPS logger. AddNewGraph instead passes a lap time or lap
                        // distance column and the reference logger.
                        List<int> selectedItems = GetSelectedLapRange(analysisTabIndex);

                        DataProfile dataLogger = project.DataLoggerList[ati.inputComboBox.SelectedIndex];
                        DataProfile gpsLogger = null;
                        string columnName = checkBox.Content.ToString();
                        ChartRemoveGraphAction chartAction = new ChartRemoveGraphAction(this, project.ChartManager.Charts[analysisTabIndex].LineChart, project.ChartManager.Charts[analysisTabIndex].LineChart.WindowsFormsHost, dataLogger, gpsLogger, ati.inputComboBox.SelectedIndex, dataLogger.TimeColumnIndex, columnName, null, selectedItems);
                        chartAction.Do();
                        AddAction(chartAction);
                    }
                }
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show("Error Deleting Graph: " + e.Message);
                System.Diagnostics.Trace.WriteLine(e.StackTrace);
            }
        }

        private void OnAddNewGraph(Object target, RoutedEventArgs e)
        {
            try
            {
                if (analysisTabSelected)
                {
                    // The Checked handler for the same column checkboxes; the work is done in
                    // AddNewGraph.
                    AddNewGraph((CheckBox)target);
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Error Adding Graph: " + ex.Message);
                System.Diagnostics.Trace.WriteLine(ex.StackTrace);
            }
        }

        public void OnWFSizeChangedEventHandler(object sender, SizeChangedEventArgs e)
        {
            try
            {
                // Marking the routed SizeChanged event handled keeps it from reaching ancestor
                // handlers that were not registered to receive handled events.
                e.Handled = true;
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Error Changing Chart size: " + ex.Message);
                System.Diagnostics.Trace.WriteLine(ex.StackTrace);
            }
        }

        private void OnGroupBoxSizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                e.Handled = true;
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Error Changing Chart size: " + ex.Message);
                System.Diagnostics.Trace.WriteLine(ex.StackTrace);
            }
        }

        private void OnGroupBoxLayoutUpdated(object sender, EventArgs e)
        {
        }

        private void OnWinFormHostLayoutUpdated(object sender, EventArgs e)
        {
        }

        void OnWinFormHostChildChanged(Object sender, ChildChangedEventArgs e)
        {
        }


        /// <summary>
        /// Called after ZedGraph has already zoomed the G-plot. The chart's zoom limits are copied
        /// from the control's axis scales. A new zoom (not a pan) corrects the aspect ratio. The
        /// change is recorded as a FixedAspectChartZoomAction without calling Do(), because the
        /// zoom has already happened. The marker is then resized, the axes are rebuilt, and the
        /// aspect ratio is corrected again.
        /// </summary>
        public void PlotChartZoomEventHandler(ZedGraphControl sender, ZoomState oldState, ZoomState newState)
        {
            try
            {
                if (inActionStack)
                    return;
                AnalysisTabInfo ati = analysisTabInfo[analysisTabIndex];
                PlotChart chart = project.ChartManager.Charts[analysisTabIndex].PlotChart;
                // Built before chart.Zoom's fields are overwritten below, so it comes from the
                // pre-zoom limits; it is passed to the action as the earlier zoom state.
                Chart.ZoomInfo oldZoom = new Chart.ZoomInfo(chart.Zoom);
                if (chart.Zoom != null)
                {
                    chart.Zoom.minX = sender.GraphPane.XAxis.Scale.Min;
                    chart.Zoom.maxX = sender.GraphPane.XAxis.Scale.Max;
                    chart.Zoom.minY = sender.GraphPane.YAxis.Scale.Min;
                    chart.Zoom.maxY = sender.GraphPane.YAxis.Scale.Max;
                    if (newState.Type == ZoomState.StateType.Zoom)
                        chart.CorrectAspectRatio();
                    chart.SetGraphBounds(-1.0E20, 1.0E20, 1000.0);
                    FixedAspectChartZoomAction action = new FixedAspectChartZoomAction(this, sender, chart, chart.Zoom, oldZoom);

                    AddAction(action);
                    chart.ResizeMarker();

                    // Reconfigure the axes because of zoom. This will draw tics.
                    chart.ConfigureAxes();
                    chart.CorrectAspectRatio();
                }
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show("Error Zooming Chart: " + e.Message);
                System.Diagnostics.Trace.WriteLine(e.StackTrace);
            }
        }

        /// <summary>
        /// The same flow as PlotChartZoomEventHandler, applied to the map chart. This one does not
        /// rebuild the axes or correct the aspect ratio a second time. It has no try/catch, so an
        /// exception here goes back to the ZedGraph caller.
        /// </summary>
        public void MapChartZoomEventHandler(ZedGraphControl sender, ZoomState oldState, ZoomState newState)
        {
            if (inActionStack)
                return;
            AnalysisTabInfo ati = analysisTabInfo[analysisTabIndex];

            MapChart chart = project.ChartManager.Charts[analysisTabIndex].MapChart;

            if (chart.Zoom != null)
            {
                Chart.ZoomInfo oldZoom = new Chart.ZoomInfo(chart.Zoom);
                chart.Zoom.minX = sender.GraphPane.XAxis.Scale.Min;
                chart.Zoom.maxX = sender.GraphPane.XAxis.Scale.Max;
                chart.Zoom.minY = sender.GraphPane.YAxis.Scale.Min;
                chart.Zoom.maxY = sender.GraphPane.YAxis.Scale.Max;

                if (newState.Type == ZoomState.StateType.Zoom)
                    chart.CorrectAspectRatio();
                chart.SetGraphBounds(-1.0E20, 1.0E20, 1000.0);

                FixedAspectChartZoomAction action = new FixedAspectChartZoomAction(this, sender, chart, chart.Zoom, oldZoom);
                AddAction(action);
                chart.ResizeMarker();
            }
        }

        /// <summary>
        /// Adds the given laps of `logger` to the current tab's three charts. The map uses the GPS
        /// X/Y columns and the G-plot uses the lateral and acceleration G columns. On the time tab,
        /// the line chart's x column is "Current Lap Time", or the time column when that name is
        /// not found (-1). On the distance tab it is "Current Lap Distance", with no fallback.
        /// </summary>
        private void InsertLapIntoGraphs(AnalysisTabInfo ati, DataProfile logger, DataProfile refLogger, List<int> lapList)
        {
            project.ChartManager.Charts[analysisTabIndex].MapChart.InsertLapIntoGraph(logger, null, null, "Map", ati.inputComboBox.SelectedIndex, logger.GpsXColumnIndex, logger.GpsYColumnIndex, lapList);
            project.ChartManager.Charts[analysisTabIndex].PlotChart.InsertLapIntoGraph(logger, null, null, "G-Plot", ati.inputComboBox.SelectedIndex, logger.LatGColumnIndex, logger.AccelGColumnIndex, lapList);
            if (analysisTabIndex == 0)
            {
                int offset = logger.GetColumnIndex("Current Lap Time");
                if (offset == -1)
                    offset = logger.TimeColumnIndex;
                project.ChartManager.Charts[analysisTabIndex].LineChart.InsertLapIntoGraph(logger, refLogger, ati.inputComboBox.SelectedIndex, offset, lapList);
            }
            else
            {
                logger.GetColumnIndex("Current Lap Distance");
                project.ChartManager.Charts[analysisTabIndex].LineChart.InsertLapIntoGraph(logger, refLogger, ati.inputComboBox.SelectedIndex, logger.GetColumnIndex("Current Lap Distance"), lapList);
            }
        }

        /// <summary>
        /// Clears the chart, map and plot content of both tabs' group boxes, which takes the hosted
        /// charts out of the window's layout. It also disables both analysis grids.
        /// </summary>
        void DisableChartGrids()
        {
            for (int i = 0; i < 2; ++i)
            {
                AnalysisTabInfo ati = analysisTabInfo[i];

                ati.ChartGroupBox.Content = null;
                ati.MapGroupBox.Content = null;
                ati.PlotGroupBox.Content = null;
            }
            this.timeAnalysisMainGrid.IsEnabled = false;
            this.distanceAnalysisMainGrid.IsEnabled = false;
        }

        /// <summary>
        /// Adds a graph for the checked column on the current tab. The map and G-plot entries have
        /// their own paths. Any other column becomes a line graph: the x column is chosen by tab,
        /// as in InsertLapIntoGraphs. The category comes from the column's mapping and is left null
        /// when the column has no mapping. The action is applied with Do() and recorded.
        /// </summary>
        private void AddNewGraph(CheckBox cb)
        {
            AnalysisTabInfo ati = analysisTabInfo[analysisTabIndex];

            if (ati.inputComboBox.SelectedIndex < 0)
                return;

            if (cb.Content.ToString() == MAP_COLUMN_NAME)
            {
                AddNewMap(ati);
            }
            else if (cb.Content.ToString() == GPLOT_COLUMN_NAME)
            {
                AddNewGPlot(ati);
            }
            else
            {
                List<int> selectedLaps = GetSelectedLapRange(analysisTabIndex);
                DataProfile dataLogger = project.DataLoggerList[ati.inputComboBox.SelectedIndex];
                DataProfile gpsLogger = project.ChartManager.RefLogger;
                string columnName = (string)cb.Content;
                int xcolumn;

                if (analysisTabIndex == 0)  // Current lap time
                {
                    xcolumn = dataLogger.GetColumnIndex("Current Lap Time");
                    if (xcolumn == -1)
                        xcolumn = dataLogger.TimeColumnIndex;
                }
                else // Current lap distance.
                {
                    xcolumn = dataLogger.GetColumnIndex("Current Lap Distance");
                }

                // The checked column's name is what the action receives as xName.
                string xName = columnName;
                string category = null;
                DataProfile.ColumnMapping mapping = dataLogger.GetColumnMapping(columnName);
                if (mapping != null)
                    category = mapping.DataType.Category;

                ChartAddGraphAction chartAction = new ChartAddGraphAction(this, project.ChartManager.Charts[analysisTabIndex].LineChart, project.ChartManager.Charts[analysisTabIndex].LineChart.WindowsFormsHost, dataLogger, gpsLogger, ati.inputComboBox.SelectedIndex, xcolumn, xName, category, selectedLaps);
                chartAction.Do();
                AddAction(chartAction);
            }
        }

        /**
		  * Filter out the entries in the analysis tab listbox based on which items are checked.
		  * 
		  */
        private void PopulateChartColumnComboBox(AnalysisTabInfo ati)
        {
            // With no input selected, the combo box keeps its previous items.
            if (ati.inputComboBox.SelectedIndex < 0)
                return;

            DataProfile dataLog = (DataProfile)ati.inputComboBox.SelectedItem;

            // The loop covers only the leading columns and leaves out as many trailing columns as
            // there are lap-related calculated type names. With 20 columns and 3 such names, it
            // covers indices 0 to 16.
            int normalDataColumns = dataLog.DataColumns.Count - DataProfileManager.LAP_RELATED_CALCULATED_DATA_TYPE_NAMES.Length;

            // Add the columns from the active log
            List<CheckBox> list = new List<CheckBox>();
            List<DataProfileManager.DataType> addedDataTypes = new List<DataProfileManager.DataType>();

            // The first two entries are always the map and G-plot, at indices 0 and 1. Each is
            // pre-checked when ChartManager reports it as graphed for this file on this tab.
            // IndexOf(ati) gives the tab number.
            CheckBox checkBox = new CheckBox();
            checkBox.Content = MAP_COLUMN_NAME;
            list.Add(checkBox);
            list[0].IsChecked = project.ChartManager.IsMapGraphed(((DataProfile)ati.inputComboBox.SelectedItem).DataFilename, analysisTabInfo.IndexOf(ati));
            checkBox = new CheckBox();
            checkBox.Content = GPLOT_COLUMN_NAME;
            list.Add(checkBox);
            list[1].IsChecked = project.ChartManager.IsPlotGraphed(((DataProfile)ati.inputComboBox.SelectedItem).DataFilename, analysisTabInfo.IndexOf(ati));

            for (int i = 0; i < normalDataColumns; ++i)
            {
                DataProfile.ColumnMapping mapping = dataLog.GetColumnMapping(dataLog.ColumnNames[i]);
                if (mapping != null)
                {
                    // Only one checkbox is made per data type. A later column whose DataType
                    // IsEqual to one already added is skipped, so the first column of each type is
                    // the one offered. Columns without a mapping are left out.
                    if (!addedDataTypes.Exists(delegate(DataProfileManager.DataType dt)
                    {
                        return dt.IsEqual(mapping.DataType);
                    }
                    ))
                    {
                        addedDataTypes.Add(mapping.DataType);

                        checkBox = new CheckBox();
                        checkBox.Content = dataLog.ColumnNames[i];
                        if (project.ChartManager.IsGraphed(((DataProfile)ati.inputComboBox.SelectedItem).DataFilename, mapping.DataType.Name, analysisTabInfo.IndexOf(ati)))
                        {
                            checkBox.IsChecked = true;
                        }
                        list.Add(checkBox);
                    }
                }
            }

            // Selecting index 0 shows the map entry first.
            ati.columnComboBox.ItemsSource = list;
            ati.columnComboBox.SelectedIndex = 0;

            // The handlers are attached only after IsChecked has been set above, so pre-checking
            // an entry does not raise OnAddNewGraph and add a graph that is already present.
            foreach (CheckBox cb in list)
            {
                cb.Checked -= this.OnAddNewGraph;
                cb.Checked += new RoutedEventHandler(this.OnAddNewGraph);
                cb.Unchecked += new RoutedEventHandler(this.OnDeleteGraph);
            }
        }

        #endregion Analysis Events
    }
}
