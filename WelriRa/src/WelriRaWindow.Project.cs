/*
 * Handles the main window's project lifecycle: opening, saving, save-as, saving as a template, and
 * asking before unsaved changes are lost. It also sets the project's video and adds or removes
 * data-logger files. Most of these edits build an action object, call Do, and push it with
 * AddAction so the change can be undone. The same code keeps the gauge and data-logger list
 * selections, the start and end titles, and the overscan spinner in step with the project. The
 * members share the project field, actionStack, ProjectNeedToSave and the spinner fields
 * speedUpCount, spinMultiplier and spinTimerIntervalChangeTime. OpenProject must close the old
 * project before loading the new one, and it assigns the project field only after load and sandbox
 * setup both succeed.
 */
using Microsoft.Win32;

using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Diagnostics;
using System.Windows.Input;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Forms.Integration;
using System.Windows.Threading;
using System.Management;
using System.Drawing;
using WelriRa.Actions;
using System.Windows.Media.Effects;
using Microsoft.Win32.SafeHandles;

using DataRow = System.Collections.Generic.Dictionary<string, double>;
using WelriRa.Actions.MainWindowActions;
using WelriRa.Settings;

namespace WelriRa
{
    public partial class WelriRaWindow : Window, INotifyPropertyChanged, WelriRa.Actions.MainWindowActions.IActionHandler, IComponentResizeHandler
    {
            /// <summary>
            /// Replaces the open project with the one in the given directory. It then rebuilds each
            /// view that depends on it: grid, action history, window title, gauges, titles, video,
            /// sync pane, map, analysis and gauge drawing. The finally block clears the wait cursor
            /// on every exit, including the early returns inside the inner try.
            /// </summary>
            public void OpenProject(string projectDirFullPath)
            {
                try
                {
                    Mouse.OverrideCursor = Cursors.Wait;

                    // close any existing project
                    CloseProject();

                    // now open the new project...
                    Project projectTmp = null;
                    // The load goes into a local first, so the project field is never given a
                    // half-loaded project. On failure the local is disposed in the catch and the
                    // method returns before any view is rebuilt.
                    try
                    {
                        projectTmp = new Project(projectDirFullPath);
                        projectTmp.Load(false);
                        // If the sandbox directory cannot be initialized, the method returns
                        // without assigning the project field and without a message, so none of
                        // the setup below runs.
                        if (!ProjectManager.Singleton.InitializeProjectSandboxDir(projectTmp.DirName))
                            return;
                        project = projectTmp;

                        // CanCopyGaugeToProject depends on the project field, so its binding is
                        // refreshed right after the assignment.
                        OnPropertyChanged("CanCopyGaugeToProject");
                        tabControl1.SelectedItem = projectTab;
                        // The rotation toggle takes the loaded value here; SaveProject copies
                        // RotateVideoChecked back into the project, so the two stay paired.
                        RotateVideoChecked = projectTmp.RotateVideo;
                    }
                    catch (Exception ex)
                    {
                        // The cursor is cleared before the message box so the error dialog is not
                        // shown under the wait cursor.
                        Mouse.OverrideCursor = null;

                        Trace.WriteLine("Error opening project in '" + projectDirFullPath + "': " + ex);
                        MessageBox.Show("Error opening project in '" + projectDirFullPath + "':\n" + ex.Message);

                        if (projectTmp != null)
                        {
                            projectTmp.Dispose();
                            projectTmp = null;
                        }
                        return;
                    }

                    // Safe-area dimensions are set up before the project grid is filled and before
                    // the gauges are drawn at the end.
                    SetupSafeAreaDimensions();

                    UpdateProjectGrid();

                    // restart the action history
                    actionStack.Clear();
                    // The history is emptied first. If the freshly loaded project already reports
                    // NeedToSave, the stack is told no save point is reachable, so undoing never
                    // makes the project look clean.
                    if ((project != null) && project.NeedToSave)
                        actionStack.CanNotUndoToSavePoint();

                    SetWindowTitle();

                    // Gauges and titles are set up before the video is opened and before the final
                    // DrawGauges, which draws them.
                    project.SetupGauges(true);

                    project.SetupTitles();

                    // Any video left from the previous project is closed first. A new one is
                    // opened only when VideoInputFile is non-empty; an empty or null name leaves
                    // no video open.
                    CloseVideoFile();
                    OnLogoSettingsChanged();
                    if (!String.IsNullOrEmpty(project.VideoInputFile))
                        OpenVideoFile(project.VideoInputFile);

                    // if we opened the sync panel, update it with the current data...
                    UpdateSyncPane();
                    // sync the map with the new project
                    OnMapTimeSliderChanged(null, null);

                    // Analysis gets the project and then its input files, after the sync pane and
                    // map are brought up to date.
                    AddProjectToAnalysis();
                    UpdateAnalysisInputFiles();

                    DrawGauges();
                }
                finally
                {
                    Mouse.OverrideCursor = null;
                }
            }
            /// <summary>
            /// Rebuilds the map position and start/finish indicators and enables or disables the
            /// sync controls, depending on whether the project has any data loggers. It then moves
            /// the map time slider to the selected profile's time and raises change notifications
            /// for each sync-related bound property.
            /// </summary>
            private void UpdateSyncPane()
            {
                // syncTime stays 0 when there is no project, no logger, or no combo selection,
                // which sends control to the direct map refresh further down.
                double syncTime = 0;

                // remove the map pos indicators
                RemoveIndicatorsFromMapCanvas(mapPosIndicators);
                // Both indicator sets are removed before either branch, so recreating them below
                // never leaves duplicates on the map canvas.
                RemoveIndicatorsFromMapCanvas(startFinishIndicators);

                // With no project or an empty logger list, the sync grid, zoom slider and chart
                // grids are all disabled; the else branch re-enables each of them.
                if ((project == null) || (project.DataLoggerList.Count == 0))
                {
                    SyncGrid.IsEnabled = false;
                    Zoom_Slider.IsEnabled = false;

                    DisableChartGrids();
                }
                else
                {
                    // create the map pos indicators
                    CreatePositionIndicators();
                    CreateStartFinishIndicators();

                    // calculate the sync time as the track start time plus the sync time
                    if (InputComboBox.SelectedIndex >= 0)
                    {
                        // The selected combo item is cast to DataProfile. Its ClosedCourse flag
                        // hides the indicator at index 1 (shown otherwise), and its CurrentTime
                        // becomes the slider target.
                        DataProfile dataProfile = (DataProfile)InputComboBox.SelectedItem;

                        // toggle display of finish line indicator
                        startFinishIndicators[1].Visibility = dataProfile.ClosedCourse ? Visibility.Hidden : Visibility.Visible;
                        syncTime = dataProfile.CurrentTime;
                    }

                    // enable everything on the sync page...
                    SyncGrid.IsEnabled = true;
                    Zoom_Slider.IsEnabled = true;

                    // These two analysis grids are re-enabled here, matching DisableChartGrids in
                    // the empty-project branch.
                    timeAnalysisMainGrid.IsEnabled = true;
                    distanceAnalysisMainGrid.IsEnabled = true;

                    // UpdateSyncPane can be called when there is nothing selected, so we try to set the combo box to a valid value
                    if (!initializingSyncPane && (InputComboBox.SelectedIndex == -1))
                        InputComboBox.SelectedIndex = 0;
                    // the combo box can have an invalid selection if we are updating the sync pane after deleting all the data loggers
                    //  so test here...
                    if (InputComboBox.SelectedIndex != -1)
                        ToggleMapControls(!project.DataLoggerList[InputComboBox.SelectedIndex].Synced);
                }

                // The map bitmap is redrawn in both branches, before the slider is moved, so the
                // position update draws onto the current map.
                DrawMapBitmap();

                // if the current time is 0, changing it won't do anything to update the map, so we
                // force it very fast
                if (syncTime == 0)
                {
                    // When the target time is 0, setting the slider to 0 may change nothing and
                    // raise no value-change event, so the handler is called directly.
                    OnMapTimeSliderChanged(null, null);
                }
                else
                {
                    // set the slider to 0 and to the correct sync time so that the
                    // map system will update the current position
                    mapTimeSlider.Value = 0;
                    // Passing through 0 guarantees the value actually changes. For example, if the
                    // slider already holds 12.5 and syncTime is 12.5, setting 12.5 alone would
                    // raise no change; 0 then 12.5 raises it.
                    mapTimeSlider.Value = syncTime;
                }

                // handle our textbox enable states
                OnPropertyChanged("KeepPositionVisibleEnabled");
                // Each sync-pane control bound to these properties re-reads its enable state or
                // value after the changes above.
                OnPropertyChanged("TrackPosition");
                OnPropertyChanged("ShowSyncMap");
                OnPropertyChanged("SetFinishEnabled");
                OnPropertyChanged("RemoveSplitEnabled");
                OnPropertyChanged("SyncDataWithVideo");
                OnPropertyChanged("DataSyncOffset");
                OnPropertyChanged("CanSync");
                OnPropertyChanged("SyncTabHasDataSelected");
            }
            /// <summary>
            /// Creates a template from the saved project directory, which is why unsaved changes
            /// must be saved first. It returns true only when ProjectManager writes the template;
            /// cancelling the save prompt, a failed save, cancelling the name dialog, or a failed
            /// copy all return false.
            /// </summary>
            private bool SaveAsTemplate()
            {
                // Video and map playback are paused before any modal dialog appears.
                PauseVideo(false);
                PauseMap();
                // we can't save the gauges deleted from the project
                if (ProjectNeedToSave)
                {
                    if (MessageBox.Show("You need to save your project before we can create a template from it.\nDo you wish to save now?", "Save your project?",
                        MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        // Answering Yes and failing the save aborts the template; answering No
                        // aborts as well.
                        if (!SaveProject())
                            return false;
                    }
                    else
                    {
                        return false;
                    }
                }

                DirectoryInfo rootDir = new DirectoryInfo(ProjectManager.Singleton.TemplatesRootDir);

                // show project dialog,
                //  default name is the current project dir name
                ProjectDialog projectDialog = new ProjectDialog(ProjectDialog.DialogMode.SaveProjectAsTemplate, ProjectName);
                // The dialog's list is bound one-way to TemplateCache on ProjectManager.Singleton,
                // so existing template names show while the user picks a name.
                Binding binding = new Binding("TemplateCache");
                binding.Source = ProjectManager.Singleton;
                binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                binding.Mode = BindingMode.OneWay;
                projectDialog.projectListBox.SetBinding(ItemsControl.ItemsSourceProperty, binding);
                projectDialog.ShowDialog();
                if (projectDialog.Cancelled)
                    return false;

                // The template path is the templates root plus the chosen name; for example, the
                // name "Track" gives the "Track" directory under TemplatesRootDir.
                string newProjectDir = Path.Combine(ProjectManager.Singleton.TemplatesRootDir, projectDialog.ProjectName);

                // now save the project
                if (ProjectManager.Singleton.SaveProjectAsTemplate(project.DirName, newProjectDir))
                {
                    // Templates are re-enumerated so TemplateCache, and any list bound to it,
                    // includes the new one.
                    ProjectManager.Singleton.EnumerateTemplates();
                    return true;
                }

                return false;
            }
            /// <summary>
            /// Clones the current project directory to a new name under the projects root, points
            /// the project at the clone, and saves into it. Cancelling the dialog or a failed clone
            /// returns false; choosing the same path does a plain save instead.
            /// </summary>
            private bool SaveProjectAs()
            {
                PauseVideo(false);
                PauseMap();
                DirectoryInfo projectDir = new DirectoryInfo(project.DirName);


                // show project dialog,
                //  default name is the current project dir name
                ProjectDialog projectDialog = new ProjectDialog(ProjectDialog.DialogMode.SaveAsProject, projectDir.Name);
                projectDialog.ShowDialog();
                if (projectDialog.Cancelled)
                    return false;

                // The new directory always goes under ProjectsRootDir, whatever directory the
                // current project was opened from.
                string newProjectDir = Path.Combine(ProjectManager.Singleton.ProjectsRootDir, projectDialog.ProjectName);

                // see if they have chosen the same name
                //  then we simply do a regular save
                if (project.DirName.Equals(newProjectDir, StringComparison.CurrentCultureIgnoreCase))
                {
                    // The comparison ignores case, so "race1" and "Race1" count as the same path,
                    // and the project is never cloned onto itself.
                    return SaveProject();
                }

                // now save the project
                if (ProjectManager.Singleton.CloneProject(project.DirName, newProjectDir))
                {
                    // DirName changes only after a successful clone, so the save below and its
                    // sandbox copies write into the new directory; the title is refreshed to
                    // match.
                    project.DirName = newProjectDir;
                    SetWindowTitle();

                    // do a project save
                    SaveProject();

                    return true;
                }

                return false;
            }
            /// <summary>
            /// Writes the project and then copies sandbox-modified gauges and data profiles into
            /// the project directory. Only after both does it mark the action-stack save point and
            /// clear the dirty flag. Any exception is shown and returns false, leaving
            /// ProjectNeedToSave as it was.
            /// </summary>
            private bool SaveProject()
            {
                try
                {
                    // stop the video from moving
                    if (videoSlider.IsEnabled)
                    {
                        // The trim range is read from the slider selection only while the slider
                        // is enabled; otherwise the project keeps its stored trims.
                        project.VideoStartTrim = videoSlider.SelectionStart;
                        project.VideoEndTrim = videoSlider.SelectionEnd;
                    }

                    // copy our rotation setting...
                    project.RotateVideo = RotateVideoChecked;

                    // The project file is written before the sandbox copies, and a throw here
                    // skips those copies and the save-point update.
                    project.Save(false);

                    // copy any gauges modified in the sandbox to the projects directory
                    GaugeManager.Singleton.CopySandboxGaugesToProject(project);

                    // copy any data profiles modified in the sandbox to the project's directory
                    DataProfileManager.Singleton.CopySandboxDataProfilesToProject(project);

                    // restart action stack save point
                    actionStack.Saved();
                    // The dirty flag is cleared after actionStack.Saved(), on the success path
                    // only.
                    ProjectNeedToSave = false;

                    // A later edit merged into the saved action would leave the save point in
                    // place, and the edit would read as saved.
                    if (actionStack.LastAction != null)
                    {
                        actionStack.LastAction.BlockAggregation();
                    }

                    // The project list is re-enumerated so it reflects what was just saved.
                    ProjectManager.Singleton.EnumerateProjects();

                    return true;
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show("Error saving project to directory '" + project.DirName + "':\n" + ex.Message);
                    Trace.WriteLine(ex.StackTrace);
                }
                return false;
            }
            /// <summary>
            /// Returns true when the caller may go on, and false to stop. There is nothing to ask
            /// with no open project or no unsaved changes. No discards the changes and returns
            /// true; Cancel returns false; Yes returns the result of SaveProject.
            /// </summary>
            private bool CheckProjectSave()
            {
                if (project != null)
                {
                    // EnsureProjectValuesApplied runs before ProjectNeedToSave is read, so
                    // anything it applies counts toward the prompt.
                    EnsureProjectValuesApplied();

                    if (ProjectNeedToSave)
                    {
                        MessageBoxResult result = MessageBox.Show("You have unsaved changes in your project. Do you wish to save now?", "Save your project?", MessageBoxButton.YesNoCancel);
                        if (result == MessageBoxResult.Cancel)
                            return false;
                        if (result == MessageBoxResult.Yes)
                        {
                            return SaveProject();
                        }
                    }
                }
                return true;
            }
            /// <summary>
            /// Sets the project video, copying it into the project directory first when it is on a
            /// removable drive. It then checks for embedded DalteNo, Contour or GPMF data and
            /// offers to extract it. Returns false when the copy or a prompt is cancelled or fails.
            /// After the video change has been recorded, cancelling an extraction prompt can also
            /// return false.
            /// </summary>
            private bool AddVideoInputFile(FileInfo fi)
            {
                // check to see if the file is on a removable disk, where it might go away
                DriveInfo drive = null;
                // DriveInfo throws ArgumentException for a root it cannot treat as a drive letter.
                // The drive then stays null and the copy-to-project step is skipped.
                try
                {
                    drive = new DriveInfo(fi.Directory.Root.ToString());
                }
                catch (ArgumentException)
                {
                    ; // ignore exception
                }

                if ((drive != null) && (drive.DriveType == DriveType.Removable))
                {
                    // The stored setting decides when the prompt is disabled. When the prompt is
                    // shown, both the answer and its "don't ask again" choice are written back to
                    // the settings.
                    bool copyVideoFilesToProject = ApplicationSettings.Singleton.CopyVideoFilesToProject;

                    if (!ApplicationSettings.Singleton.DisableCopyVideoFilesToProjectPrompt)
                    {
                        bool disablePromptThisSession = false;
                        copyVideoFilesToProject = LanvaVanMessageBox.Show("This video file appears to be on a removable drive.\nDo you wish to copy it into your project directory?",
                            "Copy to Project Directory?", LanvaVanMessageBox.MessageBoxButton.YesNo, true, out disablePromptThisSession) == LanvaVanMessageBox.MessageBoxResult.Yes;

                        ApplicationSettings.Singleton.CopyVideoFilesToProject = copyVideoFilesToProject;
                        ApplicationSettings.Singleton.DisableCopyVideoFilesToProjectPrompt = disablePromptThisSession;
                    }

                    if (copyVideoFilesToProject)
                    {
                        // The default destination keeps the source file name inside the project
                        // directory.
                        string destPath = Path.Combine(project.DirName, fi.Name);
                        if (File.Exists(destPath))
                        {
                            // if the file already exists and is not the same size, ask the user to either copy
                            //  over it, or change the name
                            if (MessageBox.Show("There is already a video file in your project directory called \"" + fi.Name + "\".\nDo you wish to overwrite it?",
                                "Overwrite?", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                            {
                                // Declining the overwrite opens a save dialog filtered to the
                                // source extension, for example ".mp4" gives "Video Files
                                // (*.mp4)|*.mp4". Cancelling it returns false before any action is
                                // recorded.
                                System.Windows.Forms.SaveFileDialog sfd = new System.Windows.Forms.SaveFileDialog();
                                sfd.Title = "Choose Video File Name";
                                FileInfo destFi = new FileInfo(destPath);
                                sfd.Filter = "Video Files (*" + fi.Extension + ")|*" + fi.Extension + "|All Files (*.*)|*.*";
                                sfd.InitialDirectory = destFi.Directory.FullName;
                                sfd.FileName = destFi.Name;
                                sfd.RestoreDirectory = true;

                                if (sfd.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                                    return false;

                                destPath = sfd.FileName;
                            }

                            // Whichever path was chosen, an existing file there is deleted before
                            // the copy; a new, unused name deletes nothing.
                            if (File.Exists(destPath))
                                File.Delete(destPath);
                        }

                        try
                        {
                            // now we actually copy the file
                            Microsoft.VisualBasic.Devices.Computer computer = new Microsoft.VisualBasic.Devices.Computer();
                            // CopyFile with AllDialogs shows the shell progress dialog. Cancelling
                            // it raises OperationCanceledException, which returns false; any other
                            // failure is reported and also returns false.
                            computer.FileSystem.CopyFile(fi.FullName, destPath, Microsoft.VisualBasic.FileIO.UIOption.AllDialogs);
                        }
                        catch (OperationCanceledException)
                        {
                            return false;
                        }
                        catch (Exception ex)
                        {
                            System.Diagnostics.Trace.WriteLine("Error copying file: " + ex);
                            MessageBox.Show("Error copying file: " + ex, "File Copy Error");
                            return false;
                        }

                        // The original FileInfo is kept so the sidecar .dat can be found next to
                        // the source, while fi now points at the project copy.
                        FileInfo srcFi = fi;

                        // re-setup to point to the project file
                        fi = new FileInfo(destPath);

                        // For .mp4 files, a .dat with the same base name beside the source is
                        // copied beside the destination. For example, E:\clip.mp4 brings
                        // E:\clip.dat to the project as clip.dat, or under the renamed base if
                        // another name was chosen.
                        if (fi.Extension.Equals(".mp4", StringComparison.CurrentCultureIgnoreCase))
                        {
                            FileInfo srcFiDat = new FileInfo(srcFi.FullName.Substring(0, srcFi.FullName.LastIndexOf('.')) + ".dat");
                            if (srcFiDat.Exists)
                            {
                                FileInfo destFiDat = new FileInfo(fi.FullName.Substring(0, fi.FullName.LastIndexOf('.')) + ".dat");
                                // An existing destination .dat is deleted without asking, unlike
                                // the video file.
                                if (destFiDat.Exists)
                                    File.Delete(destFiDat.FullName);

                                try
                                {
                                    // now we actually copy the file
                                    Microsoft.VisualBasic.Devices.Computer computer = new Microsoft.VisualBasic.Devices.Computer();
                                    computer.FileSystem.CopyFile(srcFiDat.FullName, destFiDat.FullName, Microsoft.VisualBasic.FileIO.UIOption.AllDialogs);
                                }
                                catch (OperationCanceledException)
                                {
                                    return false;
                                }
                                catch (Exception ex)
                                {
                                    System.Diagnostics.Trace.WriteLine("Error copying file: " + ex);
                                    MessageBox.Show("Error copying file: " + ex, "File Copy Error");
                                    return false;
                                }
                            }
                        }
                    }
                }
                // These flags are filled by the checks below; the else-if chain sets at most one
                // of the three source flags.
                string dalteNoUniqueID = null;

                bool haveDalteNoDataID = false;
                bool dalteNoHasAuxData = false;
                bool dalteNoHasCanData = false;
                bool haveContourGPSID = false;

                bool haveGPMFData = false;

                // Only one embedded-data source is used, checked in this order: DalteNo first,
                // then Contour, then GPMF. An MP4 can match any of them, so the order decides
                // which one wins.
                if ((fi.Extension.Equals(".mpg", StringComparison.CurrentCultureIgnoreCase)
                    || fi.Extension.Equals(".mp4", StringComparison.CurrentCultureIgnoreCase))
                    && DataLoggers.CSVExtractionDialog.GetDalteNoeVideoDataFileID(fi.FullName,
                        out dalteNoUniqueID, out dalteNoHasAuxData, out dalteNoHasCanData))
                {
                    haveDalteNoDataID = true;
                }
                else if ((fi.Extension.Equals(".mov", StringComparison.CurrentCultureIgnoreCase)
                    || fi.Extension.Equals(".mp4", StringComparison.CurrentCultureIgnoreCase))
                    && DataLoggers.ContourGPSExtractionDialog.VideoHasContourGPSData(fi.FullName))
                {
                    haveContourGPSID = true;
                }
                else if (fi.Extension.Equals(".mp4", StringComparison.CurrentCultureIgnoreCase)
                    && DataLoggers.GPMFExtractionDialog.VideoHasGPMFData(fi.FullName))
                {
                    haveGPMFData = true;
                }

                // The action captures the old video path, unique ID and trim range for undo, plus
                // the new path and dalteNoUniqueID, which stays null unless the first check
                // matched. It is run and recorded before any extraction prompt.
                VideoInputFileChangeAction action = new VideoInputFileChangeAction(this, project.VideoInputFile, project.VideoUniqueID, videoSlider.SelectionStart, videoSlider.SelectionEnd, fi.FullName, dalteNoUniqueID);
                action.Do();
                AddAction(action);

                if (haveDalteNoDataID)
                {
                    // Unlike the copy prompt, this dialog has a Cancel that returns false, and its
                    // ExtractData answer is not written back to the settings here.
                    bool extractDalteNoData = ApplicationSettings.Singleton.ExtractDalteNoData;

                    // do they want to prompt whether to extract data?
                    if (!ApplicationSettings.Singleton.DisableExtractDalteNoDataPrompt)
                    {
                        DataLoggers.ExtractionPromptDialog epd = new DataLoggers.ExtractionPromptDialog();
                        epd.ShowDialog();
                        if (epd.Cancelled)
                            return false;
                        extractDalteNoData = epd.ExtractData;
                    }

                    if (extractDalteNoData)
                    {
                        // do extraction dialog
                        DataLoggers.CSVExtractionDialog ed = new DataLoggers.CSVExtractionDialog(fi.FullName, dalteNoUniqueID, project.DirName, dalteNoHasAuxData, dalteNoHasCanData);

                        // A null or false dialog result skips the logger step.
                        bool? result = ed.ShowDialog();
                        if ((result != null) && (result == true))
                        {
                            // do data log input dialog
                            DataLoggerDialog dd = null;
                            // The extracted CSV goes through DataLoggerDialog to get a profile,
                            // and AddDataInputFile runs only if that dialog is confirmed.
                            dd = new DataLoggerDialog(project, ed.CSVFilename);
                            dd.ShowDialog();
                            if (dd.Cancelled == false)
                                AddDataInputFile(dd.Filename, dd.DataProfile);
                        }
                    }
                }
                // if it is a Contour video...
                else if (haveContourGPSID)
                {
                    // Same pattern as the copy prompt: when shown, the answer and the "don't ask
                    // again" choice are stored in the settings.
                    bool extractContourGPSData = ApplicationSettings.Singleton.ExtractContourGPSData;

                    // do they want to prompt whether to extract data?
                    if (!ApplicationSettings.Singleton.DisableExtractContourGPSDataPrompt)
                    {
                        bool disablePromptThisSession = false;
                        extractContourGPSData = LanvaVanMessageBox.Show("This appears to be a Contour video file containing embedded GPS data.\nExtract embedded data to your project?",
                            "Extract Contour Data?", LanvaVanMessageBox.MessageBoxButton.YesNo, true, out disablePromptThisSession) == LanvaVanMessageBox.MessageBoxResult.Yes;

                        ApplicationSettings.Singleton.ExtractContourGPSData = extractContourGPSData;
                        ApplicationSettings.Singleton.DisableExtractContourGPSDataPrompt = disablePromptThisSession;
                    }

                    if (extractContourGPSData)
                    {
                        // do extraction dialog
                        DataLoggers.ContourGPSExtractionDialog ed = new DataLoggers.ContourGPSExtractionDialog(fi.FullName, project.DirName);                        
                        bool? result = ed.ShowDialog();
                        if ((result != null) && (result == true))
                        {
                            // The video's start time, which may be null, is passed to the
                            // NMEA-to-CSV conversion. A null or empty CSV name skips the logger
                            // dialog.
                            DateTime? startDateTime = DataLoggers.ContourGPSExtractionDialog.GetContourGPSStartTime(fi.FullName);
                            string csvFilename = DataLoggers.NMEAImporter.ConvertNMEAFileToCSV(new FileInfo(ed.NMEAFilename), project.DirName, true, startDateTime);

                            if (!String.IsNullOrEmpty(csvFilename))
                            {
                                // do data log input dialog
                                DataLoggerDialog dd = null;
                                dd = new DataLoggerDialog(project, csvFilename);
                                dd.ShowDialog();
                                if (dd.Cancelled == false)
                                    AddDataInputFile(dd.Filename, dd.DataProfile);
                            }
                        }
                    }
                }
                else if (haveGPMFData)
                {
                    // This branch shows the extraction dialog directly, with no prompt and no
                    // setting consulted.
                    DataLoggers.GPMFExtractionDialog ed = new DataLoggers.GPMFExtractionDialog(fi.FullName, project.DirName);
                    bool? result = ed.ShowDialog();
                    if ((result != null) && (result == true))
                    {
                        // do data log input dialog
                        DataLoggerDialog dd = null;
                        dd = new DataLoggerDialog(project, ed.CsvFilename);
                        dd.ShowDialog();
                        if (dd.Cancelled == false)
                            AddDataInputFile(dd.Filename, dd.DataProfile);
                    }
                }
                // Returns true even when extraction was declined, cancelled or produced no file,
                // because the video change has already been applied.
                return true;
            }
            /// <summary>
            /// Menu or button handler: checks CanAddProjectVideoFile, asks for a file, and hands it
            /// to AddVideoInputFile. That method's return value is not used here, and any exception
            /// is logged and shown.
            /// </summary>
            private void OnAddVideoInputFile(object target, RoutedEventArgs args)
            {
                try
                {
                    if (!CanAddProjectVideoFile)
                        return;

                    PauseVideo(false);
                    PauseMap();
                    System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();
                    dlg.Title = "Select Video File";
                    // VideoProfileFactory.VideoFileExtensions serves as both the filter label and
                    // the pattern list.
                    dlg.Filter = "All Video Files (" + VideoProfileFactory.VideoFileExtensions + ")|" + VideoProfileFactory.VideoFileExtensions + "|All Files (*.*)|*.*";
                    if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                        return;

                    FileInfo fi = new FileInfo(dlg.FileName);
                    AddVideoInputFile(fi);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("Error opening video file: " + ex);
                    System.Windows.Forms.MessageBox.Show("Error opening video file: " + ex.Message);
                }
            }
            /// <summary>
            /// Runs the merge dialog, which is told whether a project is open. The project's video
            /// is switched to the merged file only when the dialog returns true and a project
            /// exists, with a null unique ID.
            /// </summary>
            private void OnMergeVideoFiles(object target, RoutedEventArgs args)
            {
                try
                {
                    
                    PauseVideo(false);
                    PauseMap();

                    MergeVideosDialog dlg = new MergeVideosDialog(project != null, null);
                    bool? result = dlg.ShowDialog();
                    if ((result != null) && (result == true) && (project != null))
                    {
                        VideoInputFileChangeAction action = new VideoInputFileChangeAction(this, project.VideoInputFile, project.VideoUniqueID, videoSlider.SelectionStart, videoSlider.SelectionEnd, dlg.DestFilename, null);
                        action.Do();

                        // A data file produced by the merge goes through DataLoggerDialog.
                        // Cancelling it returns early; the video change stays applied.
                        if (dlg.DestDataFilename != null)
                        {
                            // do data log input dialog
                            DataLoggerDialog dlg2 = new DataLoggerDialog(project, dlg.DestDataFilename);
                            dlg2.ShowDialog();
                            if (dlg2.Cancelled == false)
                                AddDataInputFile(dlg2.Filename, dlg2.DataProfile);
                            else
                                return;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("Error merging video files: " + ex);
                    System.Windows.Forms.MessageBox.Show("Error merging video files: " + ex.Message);
                }
            }
            /// <summary>
            /// Removal reuses VideoInputFileChangeAction with an empty path as the new video. The
            /// old path, ID and trims stay in the action so undo can restore them.
            /// </summary>
            private void OnRemoveVideoInputFile(object target, RoutedEventArgs e)
            {
                try
                {
                    if (!HasAProjectVideoFile)
                        // the "remove video" button should not be enabled in this case
                        return;

                    PauseVideo(false);
                    PauseMap();
                    VideoInputFileChangeAction action = new VideoInputFileChangeAction(this, project.VideoInputFile, project.VideoUniqueID, videoSlider.SelectionStart, videoSlider.SelectionEnd, "", null);
                    action.Do();
                    AddAction(action);
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show("Error opening video file: " + ex.Message);
                    Trace.WriteLine(ex.StackTrace);
                }
            }
            /// <summary>
            /// Opens DataLoggerDialog for a new logger file and passes a confirmed result to
            /// AddDataInputFile.
            /// </summary>
            private void OnAddDataInputFile(object target, RoutedEventArgs e)
            {
                try
                {
                    if (project == null)
                        // the "add data logger" button shouldn't be enabled in this situation
                        return;

                    PauseVideo(false);
                    PauseMap();
                    DataLoggerDialog dlg = new DataLoggerDialog(project);
                    dlg.ShowDialog();
                    if (dlg.Cancelled == false)
                        AddDataInputFile(dlg.Filename, dlg.DataProfile);
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show("Error adding data input file: " + ex.Message);
                    Trace.WriteLine(ex.StackTrace);
                }
            }
            /// <summary>
            /// Shared entry point for adding a logger file from the manual, extraction and merge
            /// paths. The action runs first and is recorded only when AddedOK is true, so a failed
            /// add leaves nothing to undo.
            /// </summary>
            public void AddDataInputFile(string fileName, DataProfile dataProfile)
            {
                DataFileAddAction action = new DataFileAddAction(this, this, fileName, dataProfile);
                action.Do();
                if (action.AddedOK)
                    AddAction(action);
            }
            /// <summary>
            /// Gathers every selected profile into one DataFileRemoveAction, so a single undo
            /// restores them all. Walking Items rather than SelectedItems adds indices in list
            /// order: selecting items 3 and then 0 still adds 0 and then 3.
            /// </summary>
            private void OnRemoveDataInputFile(object target, RoutedEventArgs e)
            {
                try
                {
                    if (!HasAProjectDataLoggerSelected)
                        // the "remove data logger" button shouldn't be enabled in this situation
                        return;

                    if (dataFileListBox.SelectedItems.Count == 0)
                        // the "remove data logger" button shouldn't be enabled in this situation
                        return;

                    DataFileRemoveAction action = new DataFileRemoveAction(this);

                    foreach (DataProfile dataProfile in dataFileListBox.Items)
                    {
                        if (dataFileListBox.SelectedItems.Contains(dataProfile))
                            action.AddDataInputFile(dataFileListBox.Items.IndexOf(dataProfile));
                    }

                    action.Do();
                    AddAction(action);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("Error removing data file(s): " + ex);
                    System.Windows.Forms.MessageBox.Show("Error removing data file(s):\n" + ex.Message);
                }
            }
            void OnProjectDataLoggerSelectionChanged(object sender, SelectionChangedEventArgs e)
            {
                // Marking the event handled stops this SelectionChanged from bubbling to ancestor
                // handlers.
                e.Handled = true;
                try
                {
                    OnPropertyChanged("HasAProjectDataLoggerSelected");
                    OnPropertyChanged("HasASingleProjectDataLoggerSelected");
                    OnPropertyChanged("CanDelete");

                    // Other list boxes are cleared only when this box holds a selection, so a
                    // deselection here leaves them alone.
                    if (dataFileListBox.SelectedIndex != -1)
                        // unselect whatever else was selected in different listboxes...
                        UnSelectAllExcept(dataFileListBox);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Exception: " + ex.Message + "\n" + ex.StackTrace);
                }
            }
            /// <summary>
            /// Places the drag-selection rectangle and its adorner around the selected gauges using
            /// project.GetSelectionBox. Both are hidden when gauges are not shown or nothing is
            /// selected. The project is only touched when the selection is non-empty.
            /// </summary>
            private void UpdateGaugeSelectionBox()
            {
                // if we're not showing a gauge selection box, hide the target selection box
                if (!showGauges || (projectGaugeListBox.SelectedItems.Count == 0))
                {
                    selectionBox.Visibility = Visibility.Hidden;
                    selectionBoxAdorner.Visibility = Visibility.Hidden;
                }
                else
                {
                    // update the drag selection rectangle position and size
                    RectangleF selectionRectF = new RectangleF(0, 0, 0, 0);
                    // GetSelectionBox fills the zeroed rectangle through the ref argument; its
                    // width, height, left and top go straight onto the canvas element.
                    project.GetSelectionBox(ref selectionRectF);

                    selectionBox.Width = selectionRectF.Width;
                    selectionBox.Height = selectionRectF.Height;
                    Canvas.SetLeft(selectionBox, selectionRectF.Left);
                    Canvas.SetTop(selectionBox, selectionRectF.Top);

                    selectionBox.Visibility = Visibility.Visible;
                    selectionBoxAdorner.Visibility = Visibility.Visible;
                }
            }
            void OnProjectGaugeSelectionChanged(object sender, SelectionChangedEventArgs e)
            {
                // we need to manage this, or the selection is carried over to the data list box
                e.Handled = true;
                try
                {
                    // handle gauges that need to be de-selected in the list box...
                    foreach (Gauge removedGauge in e.RemovedItems)
                        removedGauge.Selected = false;

                    // handle gauges that are to be selected in the list box...
                    foreach (Gauge removedGauge in e.AddedItems)
                        removedGauge.Selected = true;

                    // redraw the target selection box, if we aren't drag-selecting it. While we are dragging,
                    //  updating the selection box will cause the drag position to be off.
                    if (!selectionBoxDragIsMouseDown)
                        UpdateGaugeSelectionBox();

                    OnPropertyChanged("HasAProjectGaugeSelected");
                    OnPropertyChanged("HasASingleProjectGaugeSelected");
                    OnPropertyChanged("AlignmentEnabled");
                    OnPropertyChanged("CanDelete");

                    if (projectGaugeListBox.SelectedIndex != -1)
                        // unselect whatever else was selected in different listboxes...
                        UnSelectAllExcept(projectGaugeListBox);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Exception: " + ex.Message + "\n" + ex.StackTrace);
                }
            }
            void OnSelectAll(object sender, RoutedEventArgs e)
            {
                try
                {
                    // SelectAll raises the gauge SelectionChanged handler, which sets Selected on
                    // each gauge and redraws the selection box.
                    projectGaugeListBox.SelectAll();
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show("Error selecting all: " + ex.Message);
                    Trace.WriteLine(ex.StackTrace);
                }
            }
            void OnDeselectAll(object sender, RoutedEventArgs e)
            {
                try
                {
                    // Passing null exempts no list box, so every selection is cleared.
                    UnSelectAllExcept(null);
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show("Error de-selecting all: " + ex.Message);
                    Trace.WriteLine(ex.StackTrace);
                }
            }
            /// <summary>
            /// Builds the title from the base name plus either the no-project text or the project
            /// name. A dirty project gets a trailing asterisk; for example, project "Race1" with
            /// unsaved changes gives the base, then " - Race1*".
            /// </summary>
            private void SetWindowTitle()
            {
                Title = "LanvaVan";

                if (project == null)
                {
                    Title+= " - NO OPEN PROJECT";
                }
                else
                {
                    if (project.Name != null)
                        Title = Title + " - " + project.Name;
                    // add a modified indicator to the title if the project is dirty
                    if (ProjectNeedToSave)
                        Title += "*";
                }
            }
            /// <summary>
            /// OnTitleChanged is passed to the dialog, so the project's title can change while it
            /// is open. On cancel, the project's title is disposed and replaced with a new
            /// TitleData built from OldTitleData, then titles are set up and redrawn. On OK, a
            /// TitleEditAction holding the old and new data is run and recorded. The using block
            /// disposes the dialog on every path.
            /// </summary>
            private void EditTitle(TitleData titleData, bool isStartTitle)
            {
                try
                {
                    PauseVideo(false);
                    PauseMap();
                    using (TitleDialog dlg = new TitleDialog(titleData, isStartTitle, this.OnTitleChanged))
                    {
                        dlg.ShowDialog();

                        if (dlg.Cancelled)
                        {
                            if (isStartTitle)
                            {
                                // Dispose is called on the current title before a fresh TitleData
                                // copied from OldTitleData replaces it.
                                project.StartTitle.Dispose();
                                project.StartTitle = new TitleData(dlg.OldTitleData);
                            }
                            else
                            {
                                project.EndTitle.Dispose();
                                project.EndTitle = new TitleData(dlg.OldTitleData);
                            }

                            project.SetupTitles();
                            DrawGauges();
                            return;
                        }

                        TitleEditAction titleAction = new TitleEditAction(this, isStartTitle, dlg.OldTitleData, dlg.TitleData);
                        titleAction.Do();
                        AddAction(titleAction);
                    }
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show("Error: " + ex.Message);
                    Trace.WriteLine(ex.StackTrace);
                }
            }
            /// <summary>
            /// Ignored with no open project; otherwise edits the start title.
            /// </summary>
            private void OnEditStartTitle(object sender, RoutedEventArgs e)
            {
                try
                {
                    if (project == null)
                        return;
                    EditTitle(project.StartTitle, true);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Exception: " + ex.Message + "\n" + ex.StackTrace);
                }
            }
            /// <summary>
            /// Ignored with no open project; otherwise edits the end title.
            /// </summary>
            private void OnEditEndTitle(object sender, RoutedEventArgs e)
            {
                try
                {
                    if (project == null)
                        return;
                    EditTitle(project.EndTitle, false);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Exception: " + ex.Message + "\n" + ex.StackTrace);
                }
            }
            /// <summary>
            /// Pressing a spinner button resets the acceleration state: a 250 ms repeat interval,
            /// multiplier 1, no speed-ups, and the timestamp set to now.
            /// </summary>
            private void OnMouseDownOverscanPercentageChangeButton(object sender, MouseEventArgs e)
            {
                try
                {
                    RepeatButton button = (RepeatButton)sender;
                    button.Interval = 250;
                    speedUpCount = 0;
                    spinMultiplier = 1;
                    spinTimerIntervalChangeTime = DateTime.Now;
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Exception: " + ex.Message + "\n" + ex.StackTrace);
                }
            }
            /// <summary>
            /// Each time the Seconds part of the time since the last change reaches 1, the repeat
            /// interval drops to 30% of its value, floored at 1 ms, and every second speed-up
            /// doubles the step. Traced from 250 ms: 75, 22, 6, 1, then it stays at 1. The
            /// multiplier goes 1, 2, 2, 4 over the first four speed-ups.
            /// </summary>
            private void ConditionallySpeedUpTimer(Object sender)
            {
                DateTime now = DateTime.Now;
                if ((now - spinTimerIntervalChangeTime).Seconds >= 1)
                {
                    speedUpCount++;
                    RepeatButton button = (RepeatButton)sender;

                    button.Interval = (int)Math.Max(1, button.Interval * 0.3);
                    if ((speedUpCount % 2) == 0)
                        spinMultiplier *= 2;
                    spinTimerIntervalChangeTime = now;
                }
            }
            /// <summary>
            /// Ignored while updatingProjectGrid is set, so filling the grid from code records no
            /// action. A value from 0 to MAX_OVERSCAN_PERCENTAGE becomes an
            /// OverscanSettingsChangeAction that keeps both safe-area flags and changes only the
            /// percentage. Anything else is replaced with the project's current value.
            /// </summary>
            private void OnOverscanPercentageChanged(object sender, TextChangedEventArgs e)
            {
                try
                {
                    if (updatingProjectGrid)
                        return;

                    int result = 0;
                    if (Int32.TryParse(overscanPercentageTextBox.Text, out result) && (result >= 0) && (result <= MAX_OVERSCAN_PERCENTAGE))
                    {
                        OverscanSettingsChangeAction action = new OverscanSettingsChangeAction(this, project.UseSafeArea, project.ShowSafeArea, project.OverscanPercentage, project.UseSafeArea, project.ShowSafeArea, result);
                        action.Do();
                        AddAction(action);
                    }
                    else
                    {
                        // invalid value in the text box... restore it to its proper value
                        overscanPercentageTextBox.Text = project.OverscanPercentage.ToString();
                        e.Handled = true;
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Exception: " + ex.Message + "\n" + ex.StackTrace);
                }
            }
            /// <summary>
            /// Steps down by spinMultiplier and clamps at 0. Starting at 3 with multiplier 4 gives
            /// -1, then 0. At 0 nothing changes and the timer is not sped up. Non-numeric text
            /// makes Int32.Parse throw, which the catch reports.
            /// </summary>
            private void OnClickOverscanPercentageDec(object sender, RoutedEventArgs e)
            {
                try
                {
                    int oldValue = Int32.Parse(overscanPercentageTextBox.Text);
                    int newValue = oldValue - (1 * spinMultiplier);
                    if ((newValue >= 0) || (oldValue !=0))
                    {
                        if (newValue < 0)
                            newValue = 0;
                        overscanPercentageTextBox.Text = newValue.ToString();
                        ConditionallySpeedUpTimer(sender);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Exception: " + ex.Message + "\n" + ex.StackTrace);
                }
            }
            /// <summary>
            /// Mirror of the decrement: steps up by spinMultiplier and clamps at
            /// MAX_OVERSCAN_PERCENTAGE. Once already at the maximum, nothing changes and the timer
            /// is not sped up.
            /// </summary>
            private void OnClickOverscanPercentageInc(object sender, RoutedEventArgs e)
            {
                try
                {
                    int oldValue = Int32.Parse(overscanPercentageTextBox.Text);
                    int newValue = oldValue + (1 * spinMultiplier);
                    if ((newValue <= MAX_OVERSCAN_PERCENTAGE) || (oldValue != MAX_OVERSCAN_PERCENTAGE))
                    {
                        if (newValue > MAX_OVERSCAN_PERCENTAGE)
                            newValue = MAX_OVERSCAN_PERCENTAGE;
                        overscanPercentageTextBox.Text = newValue.ToString();
                        ConditionallySpeedUpTimer(sender);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Exception: " + ex.Message + "\n" + ex.StackTrace);
                }
            }
            /// <summary>
            /// Hands a fixed web address to Process.Start, which opens it with the system's default
            /// handler.
            /// </summary>
            private void OnGetFreeGauges(object sender, RoutedEventArgs e)
            {
                System.Diagnostics.Process.Start("http://www.gauge-downloads.example/download-gauges/");
            }
        
        /// <summary>
        /// Gives each gauge list item its own ToolTip, using the ListBoxToolTip style found from
        /// gaugeListGrid. Its DataContext is the item's own, so the style binds to that gauge. A
        /// sender that is not a FrameworkElement leaves element null, and the resulting exception
        /// is caught and shown.
        /// </summary>
        private void OnGaugeItemLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
             FrameworkElement element = sender as FrameworkElement;

            ToolTip tooltip = new ToolTip();

            tooltip.Style = (Style)this.gaugeListGrid.FindResource("ListBoxToolTip");
            tooltip.DataContext = element.DataContext;
            ToolTipService.SetToolTip(element, tooltip);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Exception: " + ex.Message + "\n" + ex.StackTrace);
            }

        }

    }
}
