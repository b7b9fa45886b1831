namespace WelriRa {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Linq;
    using System.Resources;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Windows.Threading;
    using WelriRa.Actions;
    using WelriRa.Actions.MainWindowActions;
    using WelriRa.DataLoggers;
    using WelriRa.Help;
    using WelriRa.Help.MainWindowWizards;
    using WelriRa.Settings;
    using Drawing = System.Drawing;
    using Forms = System.Windows.Forms;
    using Wpf = System.Windows;
    using WpfControls = System.Windows.Controls;
    using WpfInput = System.Windows.Input;
    using WpfShape = System.Windows.Shapes;

    /// <summary>
    /// Interaction logic for WelriRaWindow.xaml
    /// </summary>
    public partial class WelriRaWindow : Wpf.Window,
        INotifyPropertyChanged,
        WelriRa.Actions.MainWindowActions.IActionHandler,
        IComponentResizeHandler {

        /// <summary>
        /// Returns without doing anything when no project is open or when CheckProjectSave returns
        /// false, so the project is closed only after the save check agrees. Any failure is traced
        /// and shown, and never propagates out of the command handler.
        /// </summary>
        private void OnCloseProject( object target, WpfInput.ExecutedRoutedEventArgs e ) {
            try {
                if ( this.project == null ) {
                    return;
                }

                if (!this.CheckProjectSave()) {
                    return;
                }

                this.CloseProject();
            } 
            catch ( Exception ex ) {
                Trace.WriteLine( "Error closing project: " + ex );
                Wpf.MessageBox.Show("Error closing project: " + ex.Message);
		    }
        }

        /// <summary>
        /// Stops the video and hides the preview gauges before DisposeOfProject runs. The property
        /// change and the grid, title, logo and sync updates come after disposal, so they refresh
        /// the window against the post-disposal state. The temporary folder is removed last.
        /// </summary>
        private void CloseProject() {
            this.CloseVideoFile();
            this.HidePreviewGauges();
            this.DisposeOfProject();
            this.OnPropertyChanged("CanCopyGaugeToProject");
            this.RemoveProjectFromAnalysis();
            this.UpdateProjectGrid();
            this.SetWindowTitle();
            this.OnLogoSettingsChanged();
            this.UpdateSyncPane();

            // Remove any old temporary folders
            if ( Directory.Exists( ApplicationSettings.Singleton.TempDir ) ) {
                Directory.Delete( ApplicationSettings.Singleton.TempDir, true );
            }
        }

        /// <summary>
        /// Any exception raised while the window closes is traced and shown in a message box rather
        /// than propagated.
        /// </summary>
        private void OnCloseCmdExecuted( object target, WpfInput.ExecutedRoutedEventArgs e ) {
            try {
                this.Close();
            } 
            catch ( Exception ex ) {
                Trace.WriteLine( "Error closing: " + ex );
                Wpf.MessageBox.Show("Error closing: " + ex.Message);
		    }
        }

        /// <summary>
        /// Passing null makes CreateVideo show its dialog so the user picks the destination file
        /// and settings.
        /// </summary>
        private void OnCreateVideo(object target, Wpf.RoutedEventArgs e) {
            this.CreateVideo( null );
        }

        /// <summary>
        /// Runs on the background thread started by OnCreateImageSequence; the thread is started
        /// with no argument, so sender is not used. It renders one transparent PNG of the gauges
        /// per output frame from imageSequenceStartTime to imageSequenceEndTime (seconds), reusing
        /// a single bitmap for every frame.
        /// </summary>
        private void imageSequenceWorker_DoWork(object sender) {
            try {
                FileInfo destInfo = new FileInfo(this.imageSequenceFilename);
                // Strips the extension from the chosen file name, e.g. "clip.png" gives "clip",
                // which then prefixes both the subfolders and the frame files.
                string name = destInfo.Name.Substring(0, destInfo.Name.Length - destInfo.Extension.Length);

                // Premultiplied 32-bit ARGB keeps the alpha channel, so pixels cleared to
                // Transparent stay transparent in the saved PNGs.
                using ( Drawing.Bitmap bitmap = new Drawing.Bitmap(this.imageSequenceWidth, this.imageSequenceHeight, Drawing.Imaging.PixelFormat.Format32bppPArgb) ) {
                    bitmap.SetResolution(96, 96);

                    DirectoryInfo subdir = null;
                    int subDirNum = 0;
                    int dirNum = 0;
                    int frame = 0;

                    // Time is recomputed from the frame count rather than by adding a step each
                    // pass, so rounding does not build up over long runs. With numerator 25 and
                    // denominator 1, frame 50 lands at start + 2 s. The loop stops once time
                    // passes the end, so the end time itself is rendered only when a frame lands
                    // exactly on it.
                    for (var time = imageSequenceStartTime; time <= imageSequenceEndTime; time = imageSequenceStartTime + ( frame * imageSequenceDenominator / imageSequenceNumerator ) ) {
                        // A new subfolder is opened for the first frame and again after every
                        // 25000 frames, named from the base name plus a three-digit counter:
                        // "clip000", "clip001" and so on.
                        if ( subdir == null ) {
                            subdir = new DirectoryInfo(Path.Combine(destInfo.Directory.ToString(), name + dirNum.ToString(@"000")));
                            if ( !subdir.Exists ) {
                                subdir.Create();
                            }
                            dirNum++;
                            subDirNum = 0;
                        }

                        using ( Drawing.Graphics g = Drawing.Graphics.FromImage(bitmap) ) {
                            ImageManager.SetGraphicsOptions(g);

                            // The bitmap is reused across frames, so it must be cleared each time
                            // or earlier gauges would show through.
                            g.Clear(Drawing.Color.Transparent);
                            // Only synced data profiles get their CurrentTime moved to the data
                            // time that matches this video time, so the gauges drawn next show
                            // values for this frame.
                            foreach (DataProfile dataProfile in this.project.DataLoggerList) {
                                if ( dataProfile.Synced ) {
                                    dataProfile.CurrentTime = dataProfile.GetVideoTimeValue(time);
                                }
                            }

                            this.project.DrawGauges(g, this.imageSequenceWidth, this.imageSequenceHeight, time, false);
                        }

                        // Files are numbered by the global frame index with six digits, so
                        // numbering continues across subfolders. Frames 0 to 24999 go into
                        // "clip000", and frame 25000 is saved as "clip025000.png" in "clip001".
                        bitmap.Save(Path.Combine(subdir.ToString(), name + frame.ToString(@"000000") + ".png"), ImageFormat.Png);
                        frame++;
                        subDirNum++;
                        if (subDirNum >= 25000) {
                            subdir = null;
                        }

                        // The cancel flag is read under the same lock the UI thread uses to set
                        // it. It is checked only after the current frame is saved, so a cancelled
                        // run leaves every finished frame on disk.
                        lock( this.imageSequenceLocker ) {
                            if ( this.cancelImageSequenceThread ) {
                                return;
                            }
                        }

                        // Progress is posted every 15 frames with the elapsed seconds since the
                        // start time. BeginInvoke queues the call without waiting, so the worker
                        // keeps rendering while the UI updates.
                        if ( frame % 15 == 0 ) {
                            this.mainGrid.Dispatcher.BeginInvoke( DispatcherPriority.Normal, new UpdateProgressBarDelegate( this.UpdateUserInterface ), time - this.imageSequenceStartTime );
                        }
                    }
                }

                // Completion is posted only when the loop runs to the end; a cancelled run returns
                // early and never posts it, and an exception closes the dialog and reports the error.
                this.mainGrid.Dispatcher.BeginInvoke( DispatcherPriority.Normal, new UpdateProgressBarDelegate( this.ProgressDialogComplete ), 0 );
            }
            catch ( Exception ex ) {
                Trace.WriteLine( "imageSequenceWorker_DoWork() error: " + ex );
                // The dialog is closed and the message shown on the UI thread, because WPF windows
                // can only be touched from their own thread. Closing the dialog ends the modal
                // wait in OnCreateImageSequence.
                this.mainGrid.Dispatcher.BeginInvoke( DispatcherPriority.Normal, new System.Action( () => {
                    this.progressDialog.Close();
                    Wpf.MessageBox.Show( "Error Image Sequence: " + ex.Message );
                } ) );
            }
        }

        /// <summary>
        /// Collects settings from CreateImageSequenceDialog, copies them into the shared fields,
        /// starts the worker thread and then blocks in a modal progress dialog until the worker
        /// finishes, fails or the user cancels.
        /// </summary>
        private void OnCreateImageSequence( object target, Wpf.RoutedEventArgs e ) {
            try {
                // Only one image sequence run may be in progress; a second request while the
                // worker thread is alive is ignored.
                if ( this.imageSequenceWorker != null && this.imageSequenceWorker.IsAlive ) {
                    return;
                }

                if ( !this.CanCreateVideo ) {
                    return;
                }

                // Playback of the video and map is paused before rendering starts.
                this.PauseVideo(false);
                this.PauseMap();

                var imageSequenceDialog = new CreateImageSequenceDialog( project, this.project.VideoInputFile );
                if ( imageSequenceDialog.ShowDialog() != true ) {
                    return;
                }
                this.progressDialog = new ProgressDialog();
                this.progressDialog.Owner = this;

                this.imageSequenceFilename = imageSequenceDialog.DestFilename;
                this.imageSequenceNumerator = imageSequenceDialog.DestFpsNumerator;
                this.imageSequenceDenominator = imageSequenceDialog.DestFpsDenominator;

                // The slider works in milliseconds and the worker in seconds, e.g. a
                // SelectionStart of 12500 becomes 12.5.
                this.imageSequenceStartTime = videoSlider.SelectionStart / 1000.0;
                // A selection that reaches the slider's Maximum is replaced by the media's real
                // duration, so the sequence runs to the actual end of the video.
                if ( videoSlider.SelectionEnd == videoSlider.Maximum ) {
                    this.imageSequenceEndTime = this.mediaElement.NaturalDuration.TimeSpan.TotalMilliseconds / 1000.0;
                }
                else {
                    this.imageSequenceEndTime = videoSlider.SelectionEnd / 1000.0;
                }

                // Output frames have the same pixel size as the overlay bitmap.
                this.imageSequenceWidth = this.overlayBitmap.Width;
                this.imageSequenceHeight = this.overlayBitmap.Height;

                // Duration is in seconds, the same unit as the elapsed time the worker posts with
                // its progress updates.
                progressDialog.Duration = this.imageSequenceEndTime - this.imageSequenceStartTime;
                // Resetting the flag before Start keeps an earlier cancellation from stopping the
                // new run at its first frame.
                this.cancelImageSequenceThread = false;
                this.imageSequenceWorker = new Thread(new ParameterizedThreadStart(this.imageSequenceWorker_DoWork));
                this.imageSequenceWorker.Start();

                // ShowDialog blocks here while the worker renders; only a true result is treated
                // as a finished run.
                if ( this.progressDialog.ShowDialog() == true ) {
                    this.TaskbarItemInfo.ProgressState = System.Windows.Shell.TaskbarItemProgressState.Indeterminate;
                    LanvaVanMessageBox.Show( "Image sequence rendering complete!", "Done!" );
                    this.TaskbarItemInfo.ProgressState = System.Windows.Shell.TaskbarItemProgressState.None;
                }
                else {
                    this.TaskbarItemInfo.ProgressState = System.Windows.Shell.TaskbarItemProgressState.Error;
                    // On any other result the worker is told to stop, and Join waits until it
                    // notices the flag after its current frame. BeginInvoke calls from the worker
                    // do not wait on the UI thread, so the worker can still reach the flag check
                    // while the UI thread is blocked in Join.
                    if ( this.imageSequenceWorker != null && this.imageSequenceWorker.IsAlive ) {
                        lock ( this.imageSequenceLocker ) {
                            this.cancelImageSequenceThread = true;
                        }

                        this.imageSequenceWorker.Join();
                        this.TaskbarItemInfo.ProgressState = System.Windows.Shell.TaskbarItemProgressState.None;
                    }
                }

            }
            catch ( Exception ex ) {
                this.TaskbarItemInfo.ProgressState = System.Windows.Shell.TaskbarItemProgressState.Error;
                if ( this.progressDialog != null ) {
                    this.progressDialog.Close();
                }
                Trace.WriteLine( "Error Creating Image Sequence: " + ex );
                Wpf.MessageBox.Show( "Error Image Sequence: " + ex );
                this.TaskbarItemInfo.ProgressState = System.Windows.Shell.TaskbarItemProgressState.None;
            }
        }

        /// <summary>
        /// With a null or empty fileName the dialog is shown to pick the destination. Otherwise the
        /// given name is used with the dialog's values left unshown. destFilenameSpecified is set
        /// only on the dialog path, and only then is the completion message shown.
        /// </summary>
        private void CreateVideo(string fileName) {
            try {
                if ( !this.CanCreateVideo ) {
                    return;
                }

                this.PauseVideo(false);
                this.PauseMap();

                // Holds the selection end in milliseconds, or the full media length when the
                // selection reaches the slider's Maximum; this is what is passed on as the
                // duration.
                double destDuration = this.videoSlider.SelectionEnd;
                if ( this.videoSlider.SelectionEnd == this.videoSlider.Maximum ) {
                    destDuration = this.mediaElement.NaturalDuration.TimeSpan.TotalMilliseconds;
                }

                var createVideoDialog = new CreateVideoDialog( project, this.project.VideoInputFile, this.videoSlider.SelectionStart, destDuration );
                bool destFilenameSpecified = false;
                if ( String.IsNullOrEmpty( fileName ) ) {
                    if ( createVideoDialog.ShowDialog() != true ) {
                        return;
                    }

                    fileName = createVideoDialog.DestFilename;
                    destFilenameSpecified = true;
                }

                double destFps = 0.0;
                string destFpsNum = null, destFpsDenom = null;

                // A frame rate is set only when the chosen rate differs from the source rate and
                // parses as a number. The pair stores seconds per frame: "25" gives 1/25, and
                // "59.94" gives 1001/60000. A fractional rate that starts with neither "59." nor
                // "29." leaves both values null, so no frame rate is set on the profile.
                if ( !createVideoDialog.DestFps.Equals( createVideoDialog.SourceFps ) && Double.TryParse( createVideoDialog.DestFps, out destFps ) ) {
                    if ( Math.Truncate( destFps ) == destFps ) {
                        destFpsNum = "1";
                        destFpsDenom = ( (int)destFps ).ToString();
                    }
                    else if ( createVideoDialog.DestFps.StartsWith( "59." ) ) {
                        destFpsNum = "1001";
                        destFpsDenom = "60000";
                    }
                    else if ( createVideoDialog.DestFps.StartsWith( "29." ) ) {
                        destFpsNum = "1001";
                        destFpsDenom = "30000";
                    }
                }

                var videoProfile = new VideoProfile();

                // Width and height are applied only as a pair; if either is empty, neither is set.
                if ( !String.IsNullOrEmpty( createVideoDialog.DestWidth ) && !String.IsNullOrEmpty( createVideoDialog.DestHeight ) ) {
                    videoProfile.Width = createVideoDialog.DestWidth;
                    videoProfile.Height = createVideoDialog.DestHeight;
                }

                // Quality is rounded to a whole number before being stored as text, e.g. 72.6
                // becomes "73".
                videoProfile.Quality = ( (int)Math.Round( createVideoDialog.DestQuality ) ).ToString();
                
                if ( !String.IsNullOrEmpty( destFpsNum ) && !String.IsNullOrEmpty( destFpsDenom ) ) {
                    videoProfile.FrameRateNum = destFpsNum;
                    videoProfile.FrameRateDenom = destFpsDenom;
                }

		videoProfile.SourceBitRate = createVideoDialog.SourceBitrate;

                // The progress dialog is created and owned by this window before Render is called,
                // and it is shown modally afterwards.
                this.progressDialog = new ProgressDialog();
                this.progressDialog.Owner = this;

                RenderVideo renderer = this.renderMF;
                renderer.Render( project, this.project.VideoInputFile, fileName, this.videoSlider.SelectionStart, destDuration, videoProfile, this.RotateVideoChecked );

                if ( this.progressDialog.ShowDialog() == true ) {
                    if ( destFilenameSpecified ) {
                        this.TaskbarItemInfo.ProgressState = System.Windows.Shell.TaskbarItemProgressState.Indeterminate;
                        LanvaVanMessageBox.Show( "Video rendering complete!\n\n** TIP **\nAdding camera, data source and video overlay software (LanvaVan) details to your video\ndescription will make it easier for interested viewers and us to find them on YouTube and Vimeo.", "Done!" );
                    }
                }
                else {
                    // Any result other than true stops the renderer.
                    renderer.Stop();
                }
            }
            catch ( Exception ex ) {
                this.TaskbarItemInfo.ProgressState = System.Windows.Shell.TaskbarItemProgressState.Error;
                if ( this.progressDialog != null ) {
                    this.progressDialog.Close();
                }
                Trace.WriteLine( "Error Creating Video: " + ex );
                Wpf.MessageBox.Show( "Error Creating Video: " + ex );
            }
            finally {
                // The finally block runs on every path, including the early returns for
                // CanCreateVideo and a cancelled dialog. It clears the taskbar progress and resets
                // the static RenderVideo source and destination sizes to the media element's size.
                this.TaskbarItemInfo.ProgressState = System.Windows.Shell.TaskbarItemProgressState.None;
                RenderVideo.SourceWidth = (int)this.mediaElement.Width;
                RenderVideo.SourceHeight = (int)this.mediaElement.Height;
                RenderVideo.DestWidth = RenderVideo.SourceWidth;
                RenderVideo.DestHeight = RenderVideo.SourceHeight;
            }
        }

        /// <summary>
        /// Any exception from Undo is traced and shown rather than escaping the command.
        /// </summary>
        private void OnUndoCmdExecuted( object target, WpfInput.ExecutedRoutedEventArgs e ) {
            try {
                this.Undo();
            } 
            catch ( Exception ex ) {
                Trace.WriteLine( "Undo failed: " + ex );
                Forms.MessageBox.Show( "Undo failed: " + ex.Message );
            }
        }

        /// <summary>
        /// Any exception from Redo is traced and shown rather than escaping the command.
        /// </summary>
        private void OnRedoCmdExecuted( object target, WpfInput.ExecutedRoutedEventArgs e ) {
            try {

                this.Redo();
            } 
            catch ( Exception ex ) {
                Trace.WriteLine( "Redo failed: " + ex );
                Forms.MessageBox.Show( "Redo failed: " + ex.Message );
            }
        }

        /// <summary>
        /// Deletes from the first list that has a selection, in a fixed order: data files, project
        /// gauges, splits, then gauges. Each press deletes from one list only. The handlers are
        /// called with null sender and arguments.
        /// </summary>
        private void OnDeleteCmdExecuted( object target, WpfInput.ExecutedRoutedEventArgs e ) {
            try {
                if ( this.dataFileListBox.SelectedIndex != -1 ) {
                    this.OnRemoveDataInputFile( null, null );
                }
                else if( this.projectGaugeListBox.SelectedIndex != -1 ) {
                    this.OnProjectGaugeRemove( null, null );
                }
                else if( this.splitsListBox.SelectedIndex != -1 ) {
                    this.OnDeleteSplit( null, null );
                }
                else if (this.gaugeListBox.SelectedIndex != -1) {
                    this.OnClickDeleteGauge(null, null);
                }
            }
            catch ( Exception ex ) {
                Wpf.MessageBox.Show( "Delete failed: " + ex );
                Trace.WriteLine( ex.StackTrace );
            }
            
        }


        /// <summary>
        /// Moves all selected project gauges by one horizontal distance, so selectionBox lands at
        /// the left edge, centre or right edge of the overlay canvas. The gauges keep their spacing
        /// relative to each other. With the safe area on, the left and right targets are pulled
        /// inward by ComputeSafeWidthGap; centring ignores it.
        /// </summary>
        private void AlignHorizontally( AlignmentHorizontal alignment ) {
            try {
                if ( this.projectGaugeListBox.SelectedItems.Count == 0 ) {
                    return;
                }

                int offset = 0;
                if ( alignment == AlignmentHorizontal.Left ) {
                    if ( project.UseSafeArea ) {
                        offset = this.ComputeSafeWidthGap();
                    }
                }
                else if ( alignment == AlignmentHorizontal.Right ) {
                    // Example: canvas 1920 wide, box 400 wide, safe gap 96 gives a target left of
                    // 1920 - 400 - 96 = 1424; with the box at 100 it moves 1324 to the right.
                    offset = (int)( overlayCanvas.Width - selectionBox.Width );
                    if ( project.UseSafeArea ) {
                        offset -= this.ComputeSafeWidthGap();
                    }
                }
                else {
                    // Centring the same 400-wide box on a 1920 canvas gives 960 - 200 = 760.
                    offset = (int)( overlayCanvas.Width / 2.0 - selectionBox.Width / 2.0 );
                }

                // The distance is the target minus the box's current left edge, truncated to a
                // whole number; a negative value moves the gauges left.
                int moveDistance = (int)( offset - WpfControls.Canvas.GetLeft( selectionBox ) );

                WelriRa.Actions.MainWindowActions.GaugeMoveAction moveAction = 
                    new WelriRa.Actions.MainWindowActions.GaugeMoveAction( this, moveDistance, 0 );

                moveAction.BlockAggregation();
                foreach ( Gauge gauge in this.projectGaugeListBox.SelectedItems ) {
                    // Gauges are identified to the action by their index in project.Gauges.
                    moveAction.AddMovedGauge( project.Gauges.IndexOf( gauge ) );
                }
                // The action is applied immediately and then recorded with AddAction, so it can be
                // reversed later.
                moveAction.Do();
                this.AddAction( moveAction );
            }
            catch ( Exception ex ) {
                Forms.MessageBox.Show( "Horizontal Alignment " + alignment + " failed: " + ex.Message );
                Wpf.MessageBox.Show( "Exception: " + ex.Message + "\n" + ex.StackTrace );
                Trace.WriteLine( ex.StackTrace );
            }
        }

        /// <summary>
        /// Each alignment command only picks the edge; any exception that escapes is shown with its
        /// stack trace.
        /// </summary>
        private void OnAlignHorizontalLeft( object target, WpfInput.ExecutedRoutedEventArgs e  ) {
            try {
                this.AlignHorizontally(AlignmentHorizontal.Left);
            }
            catch ( Exception ex ) {
                Wpf.MessageBox.Show( "Exception: " + ex.Message + "\n" + ex.StackTrace );
            }
            
        }

        private void OnAlignHorizontalCenter( object target, WpfInput.ExecutedRoutedEventArgs e ) {
            try {
                this.AlignHorizontally(AlignmentHorizontal.Center);
            }
            catch ( Exception ex ) {
                Wpf.MessageBox.Show( "Exception: " + ex.Message + "\n" + ex.StackTrace );
            }
        }

        private void OnAlignHorizontalRight( object target, WpfInput.ExecutedRoutedEventArgs e ) {
            try {
                this.AlignHorizontally(AlignmentHorizontal.Right);
            }
            catch ( Exception ex ) {
                Wpf.MessageBox.Show( "Exception: " + ex.Message + "\n" + ex.StackTrace );
            }
        }


        /// <summary>
        /// The vertical counterpart of AlignHorizontally. It moves the selected gauges so
        /// selectionBox sits at the top, middle or bottom of the canvas, with the top and bottom
        /// targets pulled inward by ComputeSafeHeightGap when the safe area is on. Example: canvas
        /// 1080 high, box 200 high, centre target 440.
        /// </summary>
        private void AlignVertically( AlignmentVertical alignment ) {
            try {
                if ( this.projectGaugeListBox.SelectedItems.Count == 0 ) {
                    return;
                }

                int offset = 0;
                if ( alignment == AlignmentVertical.Top ) {
                    if ( project.UseSafeArea ) {
                        offset = this.ComputeSafeHeightGap();
                    }
                }
                else if ( alignment == AlignmentVertical.Bottom ) {
                    offset = (int)( overlayCanvas.Height - selectionBox.Height );
                    if ( project.UseSafeArea ) {
                        offset -= this.ComputeSafeHeightGap();
                    }
                }
                else {
                    offset = (int)( overlayCanvas.Height / 2.0 - selectionBox.Height / 2.0 );
                }

                // Example: a box whose top is at 300, aligned to a bottom target of 880, moves
                // down 580.
                int moveDistance = (int)( offset - WpfControls.Canvas.GetTop( selectionBox ) );

                WelriRa.Actions.MainWindowActions.GaugeMoveAction moveAction = 
                    new WelriRa.Actions.MainWindowActions.GaugeMoveAction( this, 0, moveDistance );

                moveAction.BlockAggregation();
                foreach ( Gauge gauge in this.projectGaugeListBox.SelectedItems ) {
                    moveAction.AddMovedGauge( project.Gauges.IndexOf( gauge ) );
                }
                moveAction.Do();
                this.AddAction( moveAction );
            }
            catch ( Exception ex ) {
                Forms.MessageBox.Show( "Vertical Alignment " + alignment + " failed: " + ex.Message );
                Wpf.MessageBox.Show( "Exception: " + ex.Message + "\n" + ex.StackTrace );
                Trace.WriteLine( ex.StackTrace );
            }
        }

        /// <summary>
        /// Each of these handlers passes a fixed vertical alignment; any exception that escapes is
        /// shown with its stack trace.
        /// </summary>
        private void OnAlignVerticalTop( object target, WpfInput.ExecutedRoutedEventArgs e ) {
            try {
                this.AlignVertically(AlignmentVertical.Top);
            }
            catch ( Exception ex ) {
                Wpf.MessageBox.Show( "Exception: " + ex.Message + "\n" + ex.StackTrace );
            }
        }

        private void OnAlignVerticalCenter( object target, WpfInput.ExecutedRoutedEventArgs e ) {
            try {
                this.AlignVertically(AlignmentVertical.Center);
            }
            catch ( Exception ex ) {
                Wpf.MessageBox.Show( "Exception: " + ex.Message + "\n" + ex.StackTrace );
            }
        }

        private void OnAlignVerticalBottom( object target, WpfInput.ExecutedRoutedEventArgs e ) {
            try {
                this.AlignVertically(AlignmentVertical.Bottom);
            }
            catch ( Exception ex ) {
                Wpf.MessageBox.Show( "Exception: " + ex.Message + "\n" + ex.StackTrace );
            }
        }

        /// <summary>
        /// Playback is paused while the options dialog is open, and projects are re-enumerated
        /// unless the dialog was cancelled.
        /// </summary>
        private void OnOptions( object sender, Wpf.RoutedEventArgs a ) {
            this.PauseVideo(false);
            this.PauseMap();

            var optionsDialog = new WelriRa.Settings.OptionsDialog();
            optionsDialog.ShowDialog();

            if ( !optionsDialog.Cancelled ) {
                ProjectManager.Singleton.EnumerateProjects();
            }
        }

        private void OnHelpCmdExecuted( object sender, Wpf.RoutedEventArgs a ) {
        }

        /// <summary>
        /// sender == null tells the wizard whether it was started from code with a null sender
        /// rather than from a click on a control.
        /// </summary>
        private void OnClickCreateDalteNoDataVideoProjectWizard( object sender, Wpf.RoutedEventArgs a ) {
            this.BeginWizard( new DalteNoDataVideoProjectWizard( this, sender == null ) );
        }

        private void OnClickCreateVideoOnlyProjectWizard( object sender, Wpf.RoutedEventArgs a ) {
            this.BeginWizard( new CreateVideoOnlyProjectWizard( this, sender == null ) );
        }

        private void OnClickCreateVideoAndDataProjectWizard( object sender, Wpf.RoutedEventArgs a ) {
            this.BeginWizard( new CreateVideoAndDataProjectWizard( this, sender == null ) );
        }

        /// <summary>
        /// The template wizard is created without the null-sender flag the other wizards receive.
        /// </summary>
        private void OnClickCreateProjectTemplateWizard( object sender, Wpf.RoutedEventArgs a ) {
            this.BeginWizard( new CreateProjectTemplateWizard( this ) );
        }

        private void OnClickHelp( object sender, Wpf.RoutedEventArgs a ) {
            WelriRaHelpProvider.ShowTableOfContents();
        }

        /// <summary>
        /// Builds a whole project from QuickProjectCreatorDialog. It saves and closes the current
        /// project, creates a new one from the default template, optionally copies the video (and a
        /// matching .dat file) into the project folder, sets the video, optionally imports data
        /// extracted from it, then saves and clears the undo history.
        /// </summary>
        private void OnShowQuickProjectCreator( object sender, Wpf.RoutedEventArgs a ) {
            try {
                this.PauseVideo(false);
                this.PauseMap();

                if ( !this.CheckProjectSave() ) {
                    return;
                }

                this.CloseProject();

                QuickProjectCreatorDialog prjCreator = new QuickProjectCreatorDialog(
                    this, 
                    ApplicationSettings.Singleton.MainWindowSettings.QuickProjectCreatorDontShowAtStartup,
                    ApplicationSettings.Singleton.MainWindowSettings.QuickProjectCreatorCopyFileToProjectDir);

                prjCreator.ShowDialog();

                // Both checkbox choices are written back to the settings even when the dialog is
                // cancelled.
                ApplicationSettings.Singleton.MainWindowSettings.QuickProjectCreatorDontShowAtStartup =
                    prjCreator.DontShowOnStartup;

                ApplicationSettings.Singleton.MainWindowSettings.QuickProjectCreatorCopyFileToProjectDir =
                    prjCreator.CopyFileToProject;

                if ( prjCreator.Cancelled ) {
                    return;
                }

                // The new project is created before anything is copied, because the copy
                // destination is the project's DirName.
                this.CreateNewProject( prjCreator.ProjectName, ApplicationSettings.Singleton.ProjectWindowSettings.DefaultTemplate );

                FileInfo fi = new FileInfo( prjCreator.VideoFilename );

                // An existing file with the same name in the project folder is deleted first.
                // CopyFile with AllDialogs shows the system copy progress, and a user cancel
                // surfaces as OperationCanceledException. That ends quick creation with the new
                // project created but no video set.
                if ( prjCreator.CopyFileToProject ) {
                    string destFilename = Path.Combine( this.project.DirName, fi.Name );
                    FileInfo copyFileInfo = new FileInfo( destFilename );
                    if ( File.Exists( destFilename ) ) {
                        File.Delete( destFilename );
                    }

                    try {
                        new Microsoft.VisualBasic.Devices.Computer().FileSystem.CopyFile(
                            fi.FullName,
                            destFilename,
                            Microsoft.VisualBasic.FileIO.UIOption.AllDialogs
                        );
                    }
                    catch ( OperationCanceledException ) {
                        return;
                    }
                    catch ( Exception e ) {
                        Trace.WriteLine( "Error copying file: " + e );
                        Wpf.MessageBox.Show( "Error copying file: " + e, "File Copy Error" );
                        return;
                    }


                    // From here fi points at the copy, so the project references the file inside
                    // its own folder.
                    fi = new FileInfo( destFilename );

                    // For .mp4 videos, a .dat file with the same base name is copied too, e.g.
                    // "lap.mp4" brings "lap.dat" into the project folder. The extension test
                    // ignores case.
                    if ( fi.Extension.Equals( ".mp4", StringComparison.CurrentCultureIgnoreCase ) ) {
                        FileInfo currentFile = new FileInfo( prjCreator.VideoFilename.Substring( 0, prjCreator.VideoFilename.LastIndexOf( '.' ) ) + ".dat" );
                        if ( currentFile.Exists ) {
                            string sourceFilename = fi.FullName.Substring( 0, fi.FullName.LastIndexOf( '.' ) ) + ".dat";

                            if ( File.Exists( sourceFilename ) ) {
                                File.Delete( sourceFilename );
                            }

                            try {
                                new Microsoft.VisualBasic.Devices.Computer().FileSystem.CopyFile(
                                    currentFile.FullName,
                                    sourceFilename,
                                    Microsoft.VisualBasic.FileIO.UIOption.AllDialogs
                                );
                            }
                            catch ( OperationCanceledException ) {
                                return;
                            }
                            catch ( Exception e ) {
                                Trace.WriteLine( "Error copying file: " + e );
                                Wpf.MessageBox.Show( "Error copying file: " + e, "File Copy Error" );
                                return;
                            }
                        }
                    }
                }

                // The video is set through the action's Do without recording it; the undo history
                // is cleared at the end anyway.
                new WelriRa.Actions.MainWindowActions.VideoInputFileChangeAction( this, null, null, videoSlider.SelectionStart, videoSlider.SelectionEnd, fi.FullName, prjCreator.UniqueID ).Do();

                // For a chase data video, data is extracted to CSV and added only when the
                // extraction dialog returns true and a data profile matches the CSV.
                if ( prjCreator.IsChaseDataVideo ) {
                    CSVExtractionDialog dlg = new CSVExtractionDialog( fi.FullName, prjCreator.UniqueID, this.project.DirName, prjCreator.HasAuxData, prjCreator.HasCanData );
                    if ( dlg.ShowDialog() == true ) {
                        DataProfile csvProfile = DataProfileManager.Singleton.FindBestProfile( dlg.CSVFilename );
                        if ( csvProfile != null ) {
                            this.AddDataInputFile( dlg.CSVFilename, csvProfile );
                        }
                    }
                }
                else if ( prjCreator.IsContourGPSDataVideo ) {
                    // For a Contour GPS video, NMEA data is extracted and converted to CSV in the
                    // project folder. An empty result or no matching profile skips the data file.
                    ContourGPSExtractionDialog dlg = new ContourGPSExtractionDialog( fi.FullName, this.project.DirName );
                    if ( dlg.ShowDialog() == true ) {
                        string destCsvFilename = NMEAImporter.ConvertNMEAFileToCSV( new FileInfo( dlg.NMEAFilename ), this.project.DirName, true, prjCreator.StartDateTime );
                        if ( !String.IsNullOrEmpty( destCsvFilename ) ) {
                            DataProfile csvProfile = DataProfileManager.Singleton.FindBestProfile( destCsvFilename );
                            if ( csvProfile != null ) {
                                this.AddDataInputFile( destCsvFilename, csvProfile );
                            }
                        }
                    }
                }

                // Saving and clearing the action stack last means undo cannot step back into the
                // half-built project.
                this.SaveProject();
                this.actionStack.Clear();
            }
            catch ( Exception ex ) {
                Wpf.MessageBox.Show( "Error quick creating new project: " + ex.Message );
                Trace.WriteLine( "Error quick creating new project: " + ex );
            }
        }

        private void OnShowAboutDialog( object sender, Wpf.RoutedEventArgs a ) {
            var aboutDialog = new AboutDialog( this );
            aboutDialog.ShowDialog();
        }

        /// <summary>
        /// Returns the overlay canvas size, with X holding the width and Y the height.
        /// </summary>
        public Wpf.Point GetVideoDimensions() {
            return new Wpf.Point( this.overlayCanvas.Width, this.overlayCanvas.Height );
        }

        /// <summary>
        /// Either Ctrl key sets addMode and either Shift key sets addSubMode.
        /// </summary>
        private void CheckSelectionModifierKeys( out bool addMode, out bool addSubMode ) {
            addMode = WpfInput.Keyboard.IsKeyDown( WpfInput.Key.LeftCtrl ) || WpfInput.Keyboard.IsKeyDown( WpfInput.Key.RightCtrl );
            addSubMode = WpfInput.Keyboard.IsKeyDown( WpfInput.Key.LeftShift ) || WpfInput.Keyboard.IsKeyDown( WpfInput.Key.RightShift );
        }

        /// <summary>
        /// Applies a click to the project gauge selection. A plain click on an unselected gauge
        /// replaces the selection, Ctrl adds to it, and Shift on a selected gauge removes it. Shift
        /// on an unselected gauge adds it without clearing the others. A plain click on empty space
        /// clears the selection. A plain click on an already selected gauge changes nothing.
        /// addOverride forces add mode.
        /// </summary>
        private void ClickedOnGauge( Gauge gauge, bool addOverride, bool addMode, bool addSubMode ) {
            try {
            
            if ( addOverride ) {
                addMode = true;
            }

            if ( gauge == null ) {
                if ( !addMode && !addSubMode ) {
                    this.projectGaugeListBox.SelectedItems.Clear();
                }
            }
            else {
                if ( this.projectGaugeListBox.SelectedItems.Contains( gauge ) ) {
                    if ( addSubMode ) {
                        this.projectGaugeListBox.SelectedItems.Remove( gauge );
                    }
                }
                else {
                    if ( !addMode && !addSubMode ) {
                        this.projectGaugeListBox.SelectedItems.Clear();
                    }

                    this.projectGaugeListBox.SelectedItems.Add( gauge );
                }
            }
            }
            catch ( Exception ex ) {
                Wpf.MessageBox.Show( "Exception: " + ex.Message + "\n" + ex.StackTrace );
            }
        }

        /// <summary>
        /// A hidden box never counts as hit. Coordinates are in overlay canvas space.
        /// RectangleF.Contains includes the left and top edges and excludes the right and bottom
        /// edges.
        /// </summary>
        private bool ClickedOnSelectionBox( WpfShape.Rectangle selBox, float clickX, float clickY ) {
            if ( selBox.Visibility == Wpf.Visibility.Hidden ) {
                return false;
            }

            Drawing.RectangleF selBounds = new Drawing.RectangleF( (float)WpfControls.Canvas.GetLeft( selBox ), (float)WpfControls.Canvas.GetTop( selBox ), (float)selBox.Width, (float)selBox.Height );
            return selBounds.Contains( clickX, clickY );
        }

        /// <summary>
        /// Handles only presses on the canvas or its overlay images while gauges are shown. A plain
        /// press inside the gauge selection box either edits the single selected gauge (double
        /// click) or arms a move. A plain press in the logo selection box arms a logo move. A press
        /// on the logo selects the logo. Any other press hit-tests the gauges, arming a gauge move
        /// or a rubber-band selection.
        /// </summary>
        private void OnPreviewLeftButtonDown( object sender, WpfInput.MouseButtonEventArgs e ) {
            try {
		if ( e.Source == this.overlayCanvas || e.Source == this.overlayImage || e.Source == this.watermarkImage || e.Source == this.briredexLogo ) {
		    if ( this.showGauges ) {

			bool addMode, addSubMode;
			this.CheckSelectionModifierKeys( out addMode, out addSubMode );

			Wpf.Point mouseLoc = e.GetPosition( this.overlayCanvas );

			if ( !addMode && !addSubMode && this.ClickedOnSelectionBox( this.selectionBox, (float)mouseLoc.X, (float)mouseLoc.Y ) ) {
			    // A double click inside the selection box opens the editor only when exactly one
			    // gauge is selected, and it returns without arming a drag.
			    if ( e.ClickCount == 2 ) {
				if ( this.projectGaugeListBox.SelectedItems.Count == 1 ) {
				    this.OnEditProjectGauge( null, null );
				}
				e.Handled = true;
				overlayCanvas.Focus();
				return;
			    }

			    // Capturing the mouse keeps move and release events coming to the canvas even if
			    // the pointer leaves it during the drag.
			    this.dragIsMouseDown = true;
			    this.dragStartPoint = e.GetPosition( this.overlayCanvas );
			    overlayCanvas.CaptureMouse();
			}
			else if ( !addMode && !addSubMode && this.ClickedOnSelectionBox( this.logoSelectionBox, (float)mouseLoc.X, (float)mouseLoc.Y ) ) {

			    this.dragIsMouseDown = true;
			    this.dragStartPoint = e.GetPosition( this.overlayCanvas );
			    overlayCanvas.CaptureMouse();
			}
			else if ( this.project != null ) {
			    if ( e.Source == this.briredexLogo ) {
				// Clearing the other selections first leaves the logo as the only selected item.
				this.UnSelectAllExcept( null );
				this.UpdateLogoSelectionBox();
				this.logoSelectionBox.Visibility = Wpf.Visibility.Visible;
				this.logoSelectionBoxAdorner.Visibility = Wpf.Visibility.Visible;
				this.dragIsMouseDown = true;
				this.dragStartPoint = e.GetPosition( this.overlayCanvas );
				overlayCanvas.CaptureMouse();
			    }
			    else {
				this.UnSelectAllExcept( null );
				// When no gauge is under the pointer, the press starts a rubber-band selection
				// instead of a move.
				Gauge gauge = this.project.FindGauge( (float)mouseLoc.X, (float)mouseLoc.Y );
				this.ClickedOnGauge( gauge, false, addMode, addSubMode );

				if ( gauge != null ) {
				    this.dragIsMouseDown = true;
				    this.dragStartPoint = e.GetPosition( this.overlayCanvas );
				    overlayCanvas.CaptureMouse();
				}
				else {
				    this.selectionBoxDragIsMouseDown = true;
				    this.dragStartPoint = e.GetPosition( this.overlayCanvas );
				    overlayCanvas.CaptureMouse();
				}
			    }
			}

			// Marking the event handled stops further routing, and focusing the canvas sends
			// following keyboard input to it.
			e.Handled = true;
			overlayCanvas.Focus();
                    }
                }
            }
            catch ( Exception ex ) {
                Wpf.MessageBox.Show( "Exception: " + ex.Message + "\n" + ex.StackTrace );
            }
        }

        /// <summary>
        /// A press becomes a drag only once the pointer moves past the system minimum drag distance
        /// on either axis. If that distance were 4, moving from x=100 to x=103 would start nothing,
        /// while x=105 would start the drag. After that, every move updates the drag. Gauge moves
        /// and rubber-band selection share the dragIsDragging flag.
        /// </summary>
        private void OnPreviewMouseMove( object sender, WpfInput.MouseEventArgs e ) {
            try {
                if ( this.dragIsMouseDown ) {
                    if ( !this.dragIsDragging ) {
                        if ( ( Math.Abs( e.GetPosition( this.overlayCanvas ).X - this.dragStartPoint.X ) > Wpf.SystemParameters.MinimumHorizontalDragDistance ) ||
                                     ( Math.Abs( e.GetPosition( this.overlayCanvas ).Y - this.dragStartPoint.Y ) > Wpf.SystemParameters.MinimumVerticalDragDistance ) ) {
                            this.DragStarted();
                        }
                    }

                    if ( this.dragIsDragging ) {
                        this.DragMoved();
                    }
                }
                else if ( this.selectionBoxDragIsMouseDown ) {
                    if ( !this.dragIsDragging ) {
                        if ( ( Math.Abs( e.GetPosition( this.overlayCanvas ).X - this.dragStartPoint.X ) > Wpf.SystemParameters.MinimumHorizontalDragDistance ) ||
                                     ( Math.Abs( e.GetPosition( this.overlayCanvas ).Y - this.dragStartPoint.Y ) > Wpf.SystemParameters.MinimumVerticalDragDistance ) ) {
                            this.SelectionBoxDragStarted();
                        }
                    }

                    if ( this.dragIsDragging ) {
                        this.SelectionBoxDragMoved();
                    }
                }
            }
            catch ( Exception ex ) {
                Wpf.MessageBox.Show( "Exception: " + ex.Message + "\n" + ex.StackTrace );
            }
        }
    }
}
