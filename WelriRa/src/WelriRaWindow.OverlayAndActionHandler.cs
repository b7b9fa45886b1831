/*
 * Handles mouse and keyboard editing of the logo and gauges on the overlay canvas, and sends each
 * committed edit to the undo stack. An item drag runs in three steps. DragStarted stores start
 * positions in dragItemStartPositions, DragMoved offsets items from those positions, and
 * DragFinished either puts the items back or records a LogoRectChangeAction or GaugeMoveAction
 * through AddAction. A separate set of three methods drives the rubber-band box that selects
 * gauges inside a rectangle. The flags dragIsDragging, dragIsMouseDown and
 * selectionBoxDragIsMouseDown are shared by these paths and decide which finish method runs. The
 * public callbacks refresh views, mark the project as needing a save and rebuild gauges, and the
 * chart callbacks set inActionStack around their work.
 */
namespace WelriRa
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Forms;
    using System.Windows.Input;
    using System.Windows.Media;
    using WelriRa.Actions;
    using WelriRa.Actions.MainWindowActions;
    using ZedGraph;
    using Application = System.Windows.Application;
    using CheckBox = System.Windows.Controls.CheckBox;
    using Clipboard = System.Windows.Clipboard;
    using Color = System.Windows.Media.Color;
    using Control = System.Windows.Controls.Control;
    using DataObject = System.Windows.DataObject;
    using HorizontalAlignment = System.Windows.HorizontalAlignment;
    using Image = System.Windows.Controls.Image;
    using ListBox = System.Windows.Controls.ListBox;
    using MessageBox = System.Windows.MessageBox;
    using Rectangle = System.Windows.Shapes.Rectangle;
    using Size = System.Windows.Size;
    using Timer = System.Windows.Forms.Timer;
    using VerticalAlignment = System.Windows.VerticalAlignment;

    public partial class WelriRaWindow : Window, INotifyPropertyChanged, IActionHandler, IComponentResizeHandler
    {
        /// <summary>
        /// A visible logoSelectionBox means the logo is the dragged item, so the array holds one
        /// point; otherwise it holds one point per selected gauge. DragMoved and DragFinished
        /// repeat the same visibility test to read this array, so the layout only matches if that
        /// visibility stays the same for the whole drag.
        /// </summary>
        private void DragStarted()
        {
            this.dragIsDragging = true;

            if (logoSelectionBox.Visibility == Visibility.Visible)
            {
                this.dragItemStartPositions = new System.Windows.Point[1];
                this.dragItemStartPositions[0] = new System.Windows.Point(Canvas.GetLeft(this.briredexLogo), Canvas.GetTop(this.briredexLogo));
            }
            else
            {
                // Slots follow the enumeration order of SelectedItems. DragMoved and DragFinished
                // walk SelectedItems in the same order with a parallel index, so the selection
                // must not change while a drag is in progress.
                this.dragItemStartPositions = new System.Windows.Point[this.projectGaugeListBox.SelectedItems.Count];
                int index = 0;
                foreach (Gauge gauge in this.projectGaugeListBox.SelectedItems)
                {
                    this.dragItemStartPositions[index++] = new System.Windows.Point(gauge.X, gauge.Y);
                }
            }
        }

        /// <summary>
        /// The box starts as a 1x1 rectangle at dragStartPoint so it is already visible before the
        /// first mouse move resizes it.
        /// </summary>
        private void SelectionBoxDragStarted()
        {
            this.dragIsDragging = true;
            Canvas.SetLeft(this.selectionDragBox, this.dragStartPoint.X);
            Canvas.SetTop(this.selectionDragBox, this.dragStartPoint.Y);
            this.selectionDragBox.Width = 1;
            this.selectionDragBox.Height = 1;
            this.selectionDragBox.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Keeps the selection outline exactly over the logo; it is called after each logo move or
        /// restore so the two stay in step.
        /// </summary>
        private void UpdateLogoSelectionBox()
        {
            Canvas.SetLeft(this.logoSelectionBox, Canvas.GetLeft(this.briredexLogo));
            Canvas.SetTop(this.logoSelectionBox, Canvas.GetTop(this.briredexLogo));
            this.logoSelectionBox.Width = this.briredexLogo.Width;
            this.logoSelectionBox.Height = this.briredexLogo.Height;
        }

        /// <summary>
        /// Each move rebuilds positions from the stored start positions plus the total mouse offset
        /// since dragStartPoint, instead of adding small steps, so float rounding does not build
        /// up. Example: start point (100,50) and mouse at (130,40) give a delta of (30,-10), so a
        /// gauge that started at (20,20) is placed at (50,10).
        /// </summary>
        private void DragMoved()
        {
            System.Windows.Point dragPosition = Mouse.GetPosition(this.overlayCanvas);
            System.Windows.Point deltaPosition = new System.Windows.Point(dragPosition.X - this.dragStartPoint.X, dragPosition.Y - this.dragStartPoint.Y);

            if (this.logoSelectionBox.Visibility == Visibility.Visible)
            {
                System.Windows.Point startPos = this.dragItemStartPositions[0];
                System.Windows.Point newPos = new System.Windows.Point(startPos.X + deltaPosition.X, startPos.Y + deltaPosition.Y);
                // Keeps the logo inside the canvas, with left limited to [0, canvas width - 1 -
                // logo width]. Example: a 640-wide canvas and a 100-wide logo give a left range of
                // 0..539, so a requested left of 600 becomes 539 and -5 becomes 0.
                Canvas.SetLeft(this.briredexLogo, Math.Max(0.0, Math.Min(this.overlayCanvas.Width - 1 - this.briredexLogo.Width, newPos.X)));
                Canvas.SetTop(this.briredexLogo, Math.Max(0.0, Math.Min(this.overlayCanvas.Height - 1 - this.briredexLogo.Height, newPos.Y)));
                UpdateLogoSelectionBox();
            }
            else
            {
                // Unlike the logo, gauge positions are not clamped here, so gauges can follow the
                // mouse past the canvas edge until the check below.
                int index = 0;
                foreach (Gauge gauge in this.projectGaugeListBox.SelectedItems)
                {
                    System.Windows.Point startPos = this.dragItemStartPositions[index];
                    System.Windows.Point newPos = new System.Windows.Point(startPos.X + deltaPosition.X, startPos.Y + deltaPosition.Y);
                    gauge.X = (float)newPos.X;
                    gauge.Y = (float)newPos.Y;
                    gauge.UpdateTag();
                    index++;
                }

                this.UpdateGaugeSelectionBox();
                this.DrawGauges();

                // Once the mouse leaves the canvas, the drag stops being a move. The gauges are
                // first put back at their start positions, then handed to an OLE drag as a file so
                // they can be copied outside the window.
                if (dragPosition.X < 0 || dragPosition.Y < 0 || dragPosition.X >= this.overlayCanvas.Width || dragPosition.Y >= this.overlayCanvas.Height)
                {
                    DragFinished(true);

              // The selection is copied into an array because GaugeManager takes the gauges as an
              // array. The drag was cancelled just above, so the gauges it receives are back at
              // their start positions.
              Gauge[] gauges = new Gauge[this.projectGaugeListBox.SelectedItems.Count];
                    this.projectGaugeListBox.SelectedItems.CopyTo(gauges, 0);
                    string[] dropResources = new string[] { GaugeManager.Singleton.CreateLanvaVanResourceFileFromGauges(gauges) };

                    var data = new DataObject();
                    data.SetData(System.Windows.DataFormats.FileDrop, dropResources);
                    // DoDragDrop runs a modal drag loop and returns only when the drop ends. Only
                    // the Copy effect is offered, so the project's gauges are not removed.
                    DragDrop.DoDragDrop(this.gaugeListBox, data, System.Windows.DragDropEffects.Copy);
                }
            }
        }

        /// <summary>
        /// Turns the start point and the current mouse position into a rectangle with non-negative
        /// size: a negative offset moves left or top back by that offset. Example: start (200,100)
        /// and mouse (150,130) give left 150, width 50, top 100, height 30. A zero offset still
        /// gives a size of 1.
        /// </summary>
        private void SelectionBoxDragMoved()
        {
            System.Windows.Point dragPosition = Mouse.GetPosition(this.overlayCanvas);
            double deltaPositionX = dragPosition.X - this.dragStartPoint.X;
            double deltaPositionY = dragPosition.Y - this.dragStartPoint.Y;
            double left;
            double width;

            if (deltaPositionX >= 0)
            {
                left = this.dragStartPoint.X;
                width = Math.Max(deltaPositionX, 1);
            }
            else
            {
                left = this.dragStartPoint.X + deltaPositionX;
                width = -deltaPositionX;
            }

            double top;
            double height;

            if (deltaPositionY >= 0)
            {
                top = this.dragStartPoint.Y;
                height = Math.Max(deltaPositionY, 1);
            }
            else
            {
                top = this.dragStartPoint.Y + deltaPositionY;
                height = -deltaPositionY;
            }

            Canvas.SetLeft(this.selectionDragBox, left);
            Canvas.SetTop(this.selectionDragBox, top);
            this.selectionDragBox.Width = width;
            this.selectionDragBox.Height = height;
        }

        /// <summary>
        /// The preview handler sees the release before child controls do. An item drag is checked
        /// before a rubber-band drag, so only one of them ends per release. Exceptions are shown in
        /// a message box instead of leaving the event handler.
        /// </summary>
        private void OnPreviewLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (this.dragIsMouseDown)
                {
                    e.Handled = true;
                    DragFinished(false);
                }
                else if (this.selectionBoxDragIsMouseDown)
                {
                    e.Handled = true;
                    SelectionBoxDragFinished(false);
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show("Exception: " + exc.Message + "\n" + exc.StackTrace);
            }
        }

        /// <summary>
        /// cancelled is true for Escape and for dragging out of the canvas, and false for a normal
        /// button release. If dragIsDragging was never set, the stored positions are left alone and
        /// only the mouse-down flag and capture are cleared.
        /// </summary>
        private void DragFinished(bool cancelled)
        {
            if (this.dragIsDragging)
            {
                if (cancelled)
                {
                    // put the item(s) back
                    if (this.logoSelectionBox.Visibility == Visibility.Visible)
                    {
                        System.Windows.Point oldPos = this.dragItemStartPositions[0];
                        // Restoring clamps the left to [0, canvas width - logo width], a range one
                        // pixel wider than the clamp used while moving.
                        Canvas.SetLeft(this.briredexLogo, Math.Max(0.0, Math.Min(this.overlayCanvas.Width - this.briredexLogo.Width, oldPos.X)));
                        Canvas.SetTop(this.briredexLogo, Math.Max(0.0, Math.Min(this.overlayCanvas.Height - this.briredexLogo.Height, oldPos.Y)));
                        UpdateLogoSelectionBox();
                    }
                    else
                    {
                        int index = 0;
                        foreach (Gauge gauge in this.projectGaugeListBox.SelectedItems)
                        {
                            // The same parallel index is used as in DragMoved, so each gauge gets
                            // back its own start position.
                            System.Windows.Point oldPos = this.dragItemStartPositions[index++];
                            gauge.X = (float)oldPos.X;
                            gauge.Y = (float)oldPos.Y;
                            gauge.UpdateTag();
                        }

                        this.DrawGauges();
                        this.UpdateGaugeSelectionBox();
                    }
                }
                else
                {
                    if (this.logoSelectionBox.Visibility == Visibility.Visible)
                    {
                        // Both rectangles use the current logo size, so only a change of position
                        // can make them differ. A drag that ends where it began adds no history
                        // entry.
                        System.Drawing.RectangleF originalRect = new System.Drawing.RectangleF((float)this.dragItemStartPositions[0].X, (float)this.dragItemStartPositions[0].Y, (float)this.briredexLogo.Width, (float)this.briredexLogo.Height);
                        System.Drawing.RectangleF newRect = new System.Drawing.RectangleF((float)Canvas.GetLeft(this.briredexLogo), (float)Canvas.GetTop(this.briredexLogo), (float)this.briredexLogo.Width, (float)this.briredexLogo.Height);
                        if (!originalRect.Equals(newRect))
                        {
                            var action = new LogoRectChangeAction(this, LogoRectChangeAction.ActionMode.Move, originalRect, newRect);
                            // The logo is already at newRect here, so Do sets the same rectangle
                            // again. The action is then pushed so it can be undone.
                            action.Do();
                            this.AddAction(action);
                        }
                    }
                    else
                    {
                        // Writes the final positions into the matching GaugeSettings so they are
                        // stored with the project. The lookup uses the gauge's index in
                        // project.Gauges, which relies on GaugeSettingsList being parallel to
                        // Gauges.
                        foreach (Gauge gauge in this.projectGaugeListBox.SelectedItems)
                        {
                            GaugeSettings gaugeSettings = this.project.GaugeSettingsList[this.project.Gauges.IndexOf(gauge)];
                            gaugeSettings.X = gauge.X;
                            gaugeSettings.Y = gauge.Y;
                        }

                        // One GaugeMoveAction covers the whole group. Its delta is taken from the
                        // first gauge that moved, because every selected gauge moved by the same
                        // mouse offset. The gauges are already in place, so the action is pushed
                        // without calling Do.
                        GaugeMoveAction moveAction = null;
                        int index = 0;
                        foreach (Gauge gauge in this.projectGaugeListBox.SelectedItems)
                        {
                            System.Windows.Point startPos = this.dragItemStartPositions[index++];
                            if (!gauge.X.Equals((float)startPos.X) || !gauge.Y.Equals((float)startPos.Y))
                            {
                                if (moveAction == null)
                                {
                                    float deltaX = gauge.X - (float)startPos.X;
                                    float deltaY = gauge.Y - (float)startPos.Y;
                                    moveAction = new GaugeMoveAction(this, deltaX, deltaY);
                                }

                                moveAction.AddMovedGauge(this.project.Gauges.IndexOf(gauge));
                            }
                        }

                        if (moveAction != null)
                        {
                            this.AddAction(moveAction);
                        }
                    }
                }

                // Clearing the stored positions and the flag makes a later DragFinished call, such
                // as a button release after an Escape cancel, skip this block.
                this.dragItemStartPositions = null;
                this.dragIsDragging = false;
            }

            // These run whether or not a drag started, so a simple click also releases the mouse
            // capture taken on mouse down.
            this.dragIsMouseDown = false;
            this.overlayCanvas.ReleaseMouseCapture();
        }

        /// <summary>
        /// The box rectangle is in overlay-canvas coordinates, the same space FindGauges searches
        /// in. Cancelling skips the selection change but still hides the box.
        /// </summary>
        private void SelectionBoxDragFinished(bool cancelled)
        {
            if (this.dragIsDragging)
            {
                if (!cancelled)
                {
                    RectangleF rect = new RectangleF((float)Canvas.GetLeft(this.selectionDragBox), (float)Canvas.GetTop(this.selectionDragBox), (float)this.selectionDragBox.Width, (float)this.selectionDragBox.Height);
                    List<Gauge> foundGauges = new List<Gauge>();
                    this.project.FindGauges(ref foundGauges, rect);

                    bool controlIsDown;
                    bool shiftIsDown;
                    // The modifier state is read once and used for every call below, so Ctrl and
                    // Shift apply the same way to each gauge found.
                    this.CheckSelectionModifierKeys(out controlIsDown, out shiftIsDown);
                    // The call with null and no add comes before the per-gauge calls, so whatever
                    // it does with the current selection happens before the found gauges are
                    // added.
                    ClickedOnGauge(null, false /* don't add to selected list */, controlIsDown, shiftIsDown);
                    foreach (Gauge gauge in foundGauges)
                    {
                        ClickedOnGauge(gauge, true /* add to selected list */, controlIsDown, shiftIsDown);
                    }

                    this.UpdateGaugeSelectionBox();
                    this.DrawGauges();
                }

                // The box is hidden on both paths, so a cancelled rubber band leaves the selection
                // as it was.
                this.selectionDragBox.Visibility = Visibility.Hidden;
                this.dragIsDragging = false;
            }

            this.selectionBoxDragIsMouseDown = false;
            this.overlayCanvas.ReleaseMouseCapture();
        }

        private void OnPreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                // While any drag is active, only Escape is handled and other keys pass through
                // unchanged. Escape ends whichever drag kind is in progress.
                if (this.dragIsDragging)
                {
                    if ((e.Key == Key.Escape) && this.dragIsDragging)
                    {
                        e.Handled = true;

                        if (this.selectionBoxDragIsMouseDown)
                        {
                            this.SelectionBoxDragFinished(true);
                        }
                        else
                        {
                            DragFinished(true);
                        }
                    }
                }
                else if (this.projectGaugeListBox.SelectedItems.Count > 0 || this.logoSelectionBox.Visibility == Visibility.Visible)
                {
                    // Nudge step sizes: 1 unit plain, 5 with Shift, 10 with Ctrl, and the value of
                    // MAX_OVERSCAN_PERCENTAGE with Ctrl and Shift together.
                    int amount = 1;

                    bool controlIsDown = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
                    bool shiftIsDown = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);

                    if (controlIsDown && shiftIsDown)
                    {
                        amount = MAX_OVERSCAN_PERCENTAGE;
                    }
                    else if (controlIsDown)
                    {
                        amount = 10;
                    }
                    else if (shiftIsDown)
                    {
                        amount = 5;
                    }

                    System.Windows.Point direction = new System.Windows.Point(0, 0);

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
                        // not a direction key
                        return;
                    }

                    // Only arrow keys are marked handled. Other keys return above and still reach
                    // the focused control.
                    e.Handled = true;

                    if (this.logoSelectionBox.Visibility == Visibility.Visible)
                    {
                        // A logo nudge uses the same clamp as dragging. Pressing an arrow against
                        // the canvas edge leaves the rectangle unchanged, so no history entry is
                        // added.
                        float currX = (float)Canvas.GetLeft(this.briredexLogo);
                        float currY = (float)Canvas.GetTop(this.briredexLogo);
                        float newX = currX + (float)direction.X;
                        float newY = currY + (float)direction.Y;
                        RectangleF originalRect = new System.Drawing.RectangleF((float)Canvas.GetLeft(this.briredexLogo), (float)Canvas.GetTop(this.briredexLogo), (float)this.briredexLogo.Width, (float)this.briredexLogo.Height);
                        Canvas.SetLeft(this.briredexLogo, Math.Max(0.0, Math.Min(this.overlayCanvas.Width - 1 - this.briredexLogo.Width, newX)));
                        Canvas.SetTop(this.briredexLogo, Math.Max(0.0, Math.Min(this.overlayCanvas.Height - 1 - this.briredexLogo.Height, newY)));
                        RectangleF newRect = new System.Drawing.RectangleF((float)Canvas.GetLeft(this.briredexLogo), (float)Canvas.GetTop(this.briredexLogo), (float)this.briredexLogo.Width, (float)this.briredexLogo.Height);
                        if (!originalRect.Equals(newRect))
                        {
                            var action = new LogoRectChangeAction(this, LogoRectChangeAction.ActionMode.Move, originalRect, newRect);
                            action.Do();
                            this.AddAction(action);
                        }
                    }
                    else
                    {
                        // Gauges are nudged without clamping, and their settings are updated at
                        // once. Each key press pushes its own GaugeMoveAction, so holding an arrow
                        // key adds one history entry per repeat.
                        List<Component> addedUndoActionList = new List<Component>();

                        foreach (Gauge gauge in this.projectGaugeListBox.SelectedItems)
                        {
                            addedUndoActionList.Add(gauge);

                            gauge.X += (float)direction.X;
                            gauge.Y += (float)direction.Y;
                            GaugeSettings gaugeSettings = this.project.GaugeSettingsList[this.project.Gauges.IndexOf(gauge)];
                            gaugeSettings.X = gauge.X;
                            gaugeSettings.Y = gauge.Y;
                            gauge.UpdateTag();
                        }

                        // The action is built after the gauges have moved and is pushed without
                        // Do, the same as in DragFinished.
                        GaugeMoveAction action = new GaugeMoveAction(this, (float)direction.X, (float)direction.Y);
                        foreach (Gauge gauge in addedUndoActionList)
                        {
                            action.AddMovedGauge(this.project.Gauges.IndexOf(gauge));
                        }

                        this.AddAction(action);
                        this.UpdateGaugeSelectionBox();
                        this.DrawGauges();
                    }
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show("Exception: " + exc.Message + "\n" + exc.StackTrace);
            }
        }

        /// <summary>
        /// Shows the action's tag in the status bar and the trace, then pushes the action. It moves
        /// the history list selection to the stack's ActionIndex; that selection change sets the
        /// same index back on the stack through OnProjectHistorySelectionChanged. CanUndo and
        /// CanRedo are raised so bound controls refresh.
        /// </summary>
        public void AddAction(Actions.Action action)
        {
            this.statusText.Text = action.Tag;
            Trace.WriteLine(action.Tag);
            this.actionStack.AddAction(action);
            this.projectHistoryListBox.SelectedIndex = this.actionStack.ActionIndex;
            this.ProjectNeedToSave = true;

            this.OnPropertyChanged("CanUndo");
            this.OnPropertyChanged("CanRedo");
        }

        public void Undo()
        {
            // After a successful undo, the undone action is the stack's NextAction, which is why
            // its tag is read from there. Redo reads LastAction for the same reason.
            if (this.actionStack.Undo())
            {
                this.statusText.Text = "\"" + this.actionStack.NextAction.Tag + "\" action undone.";
                Trace.WriteLine(this.statusText.Text);
                this.projectHistoryListBox.SelectedIndex = this.actionStack.ActionIndex;
                this.ProjectNeedToSave = true;

                this.OnPropertyChanged("CanUndo");
                this.OnPropertyChanged("CanRedo");
            }
        }

        public void Redo()
        {
            if (this.actionStack.Redo())
            {
                this.statusText.Text = "\"" + this.actionStack.LastAction.Tag + "\" action redone.";
                Trace.WriteLine(this.statusText.Text);
                this.projectHistoryListBox.SelectedIndex = this.actionStack.ActionIndex;
                this.ProjectNeedToSave = true;

                this.OnPropertyChanged("CanUndo");
                this.OnPropertyChanged("CanRedo");
            }
        }

        /// <summary>
        /// Picking a row in the history list sets the stack's ActionIndex directly, which can undo
        /// or redo several steps in one go.
        /// </summary>
        private void OnProjectHistorySelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            e.Handled = true;
            this.actionStack.ActionIndex = this.projectHistoryListBox.SelectedIndex;

            this.OnPropertyChanged("CanUndo");
            this.OnPropertyChanged("CanRedo");
        }

        public Gauge GetGauge(int index)
        {
            return this.project.Gauges[index];
        }

        public Project GetProject()
        {
            return this.project;
        }

        /// <summary>
        /// Any call marks the project as needing a save. A negative end value means no end trim:
        /// the slider selection extends to the slider maximum while the project keeps the negative
        /// value. Example: -1 shows the selection to the end and stores -1.
        /// </summary>
        public void SetVideoTrim(bool startTrim, double trimValue)
        {
            this.ProjectNeedToSave = true;

            if (startTrim)
            {
                this.videoSliderAdorner.SelectionStart = this.project.VideoStartTrim = trimValue;
            }
            else if (trimValue < 0)
            {
                this.videoSliderAdorner.SelectionEnd = this.videoSlider.Maximum;
                this.project.VideoEndTrim = trimValue;
            }
            else
            {
                this.videoSliderAdorner.SelectionEnd = this.project.VideoEndTrim = trimValue;
            }

            // Passing null for both arguments reuses the slider-change handler to refresh the view
            // for the new trim.
            this.OnMediaSliderChanged(null, null);
            this.videoSliderAdorner.ArrangeAdorners();
        }

        /// <summary>
        /// Works on the logger selected in InputComboBox. Copies of the profile are taken before
        /// and after the change so the action can restore either state. The change is applied
        /// before Do, and any failure is traced and shown instead of thrown.
        /// </summary>
        public void SetDataTrim(bool startTrim, double trimValue)
        {
            try
            {
                int loggerIndex = this.InputComboBox.SelectedIndex;
                DataProfile logger = this.project.DataLoggerList[loggerIndex];
                DataProfile oldProfile = new DataProfile(logger);
                DataFileSettingsChanged.SubAction subAction = DataFileSettingsChanged.SubAction.StartTrimSet;

                if (startTrim)
                {
                    logger.StartTrim = trimValue;
                    this.mapTimeSlider.SelectionStart = this.dataSliderAdorner.SelectionStart = trimValue;
                }
                else
                {
                    subAction = DataFileSettingsChanged.SubAction.EndTrimSet;
                    // Unlike SetVideoTrim, a negative end value is replaced by the map slider
                    // maximum before it is stored in the logger.
                    if (trimValue < 0)
                    {
                        trimValue = this.mapTimeSlider.Maximum;
                    }

                    logger.EndTrim = trimValue;
                    this.mapTimeSlider.SelectionEnd = this.dataSliderAdorner.SelectionEnd = trimValue;
                }

                DataProfile newProfile = new DataProfile(logger);
                DataFileSettingsChanged action = new DataFileSettingsChanged(this, subAction, loggerIndex, logger.CurrentTime);
                action.AddDataProfile(loggerIndex, oldProfile, newProfile);
                action.Do();
                this.AddAction(action);
            }
            catch (Exception exc)
            {
                Trace.WriteLine("Error trimming data: " + exc);
                MessageBox.Show("Error trimming data: " + exc.Message);
            }
        }

        public void OnProjectAttributesChanged()
        {
            this.ProjectNeedToSave = true;
            this.OnPropertyChanged("ProjectName");
            this.OnPropertyChanged("ProjectNotes");
        }

        /// <summary>
        /// Pauses the map before rebuilding, refreshes the sync and analysis panes and the file
        /// colours, then rebuilds the gauges while keeping the current selection.
        /// </summary>
        public void OnProjectDataInputFilesChanged()
        {
            // At least one data profile has been added or removed
            this.ProjectNeedToSave = true;

            this.PauseMap();
            this.UpdateSyncPane();
            this.OnPropertyChanged("ProjectDataLoggerList");
            this.OnPropertyChanged("ProjectVideoInputFileTagBrush");
            this.UpdateDataFileListColors();

            this.UpdateAnalysisInputFiles();
            this.SetupProjectGaugesKeepingSelection();
        }

        public void OnProjectVideoInputFileChanged()
        {
            this.ProjectNeedToSave = true;

            // The current video is always closed first. An empty or null path leaves no video
            // open, which the raised properties report.
            this.CloseVideoFile();
            this.videoSliderAdorner.ArrangeAdorners();

            if (!string.IsNullOrEmpty(this.project.VideoInputFile))
            {
                this.OpenVideoFile(this.project.VideoInputFile);
            }

            this.OnPropertyChanged("ProjectVideoInputFile");
            this.OnPropertyChanged("ProjectVideoInputFileTag");
            this.OnPropertyChanged("ProjectVideoInputFileTagBrush");
            this.OnPropertyChanged("CanCreateVideo");
            this.OnPropertyChanged("CanAddProjectVideoFile");
            this.OnPropertyChanged("HasAProjectVideoFile");
            // This also marks the project as needing a save, and it calls
            // UpdateDataFileListColors, which then runs a second time below.
            this.OnProjectDataInputFilesChanged();

            this.UpdateDataFileListColors();
        }

        /// <summary>
        /// Replaces the list selection with the given gauges. Null clears the selection and selects
        /// nothing.
        /// </summary>
        public void OnGaugesChanged(IList<Gauge> gauges)
        {
            this.ProjectNeedToSave = true;
            this.projectGaugeListBox.UnselectAll();

            if (gauges != null)
            {
                foreach (Gauge gauge in gauges)
                {
                    gauge.UpdateTag();
                    this.projectGaugeListBox.SelectedItems.Add(gauge);
                }
            }

            this.DrawGauges();
            this.UpdateGaugeSelectionBox();
        }

        public void OnGaugeListChanged(IList<int> gaugeIndices)
        {
            this.ProjectNeedToSave = true;
            // Gauges are rebuilt before selecting, so the indices refer to the rebuilt list. Given
            // indices are added to the selection already there, and Contains stops a gauge from
            // being added twice.
            this.project.SetupGauges(false /* don't want to preserve input mappings, if any, of new gauges that replaced old version */);

            if (gaugeIndices != null)
            {
                foreach (int index in gaugeIndices)
                {
                    Gauge gauge = this.project.Gauges[index];
                    if (!this.projectGaugeListBox.SelectedItems.Contains(gauge))
                    {
                        this.projectGaugeListBox.SelectedItems.Add(gauge);
                    }
                }
            }

            this.DrawGauges();
        }

        public void OnGaugeInputMappingsChanged()
        {
            this.ProjectNeedToSave = true;
            // Passes true, unlike the other SetupGauges calls here, so existing input mappings are
            // kept while the gauges are rebuilt.
            this.project.SetupGauges(true);
            this.DrawGauges();
        }

        public void OnTitleChanged()
        {
            this.ProjectNeedToSave = true;
            this.project.SetupTitles();
            this.DrawGauges();
        }

        public void OnOverscanSettingsChanged()
        {
            this.ProjectNeedToSave = true;
            this.UpdateProjectGrid();
            this.SetupSafeAreaDimensions();
            this.DrawGauges();
        }

        /// <summary>
        /// Returns the chart control of the analysis tab at analysisTabIndex.
        /// </summary>
        public ZedGraphControl GetChartControl()
        {
            return this.project.ChartManager.Charts[this.analysisTabIndex].LineChart.ChartControl;
        }

        /// <summary>
        /// lap -2 adds the logger's fastest lap, -1 adds every lap, and other values add that one
        /// lap. In lapComboBox, lap n sits at item n + 2, and a lap that is the fastest also checks
        /// item 1. Example: with fastest lap 3, -2 checks item 5.
        /// </summary>
        public void ChartOnAddLap(Chart.ChartType chartType, AnalysisTabInfo ati, int lap)
        {
            DataProfile logger = this.project.DataLoggerList[ati.inputComboBox.SelectedIndex];
            DataProfile refLogger = this.project.ChartManager.RefLogger;

            inActionStack = true;

            List<int> lapList;
            if (lap == -2)
            {
                // Fastest
                lap = logger.FastestLap;
                ((CheckBox)ati.lapComboBox.Items[lap + 2]).IsChecked = true;
                lapList = new List<int>();
                lapList.Add(lap);
                InsertLapIntoGraphs(ati, logger, refLogger, lapList);
            }
            else if (lap == -1)
            {
                // All
                List<CheckBox> itemList = ati.InputsLapMap[logger.DataFilename];

                lapList = new List<int>();
                // Only laps whose box is unchecked are added, with the lap number taken from each
                // box's Tag, so laps already on the graphs are not inserted a second time.
                for (int i = 2; i < itemList.Count; i++)
                {
                    if (itemList[i].IsChecked == false)
                    {
                        itemList[i].IsChecked = true;
                        lapList.Add((int)itemList[i].Tag);
                    }
                }

                InsertLapIntoGraphs(ati, logger, refLogger, lapList);
            }
            else
            {
                lapList = new List<int>();
                lapList.Add(lap);
                InsertLapIntoGraphs(ati, logger, refLogger, lapList);
                if (lap == logger.FastestLap)
                {
                    // Fastest = true
                    ((CheckBox)ati.lapComboBox.Items[1]).IsChecked = true;
                }
            }

            // The chart manager is updated and the slider maximum is recomputed after the lap set
            // changes, because both depend on which laps are shown.
            this.UpdateChartManager();

            this.CalculateAnalysisSliderMaximum(ati, logger);

            inActionStack = false;
        }

        /// <summary>
        /// Mirrors ChartOnAddLap with the same -2 and -1 codes and item layout, but unchecks boxes
        /// and removes the graphs.
        /// </summary>
        public void ChartOnRemoveLap(Chart.ChartType chartType, AnalysisTabInfo ati, int lap)
        {
            DataProfile selectedLogger = this.project.DataLoggerList[ati.inputComboBox.SelectedIndex];

            inActionStack = true;

            if (lap == -2)
            {
                // Fastest
                lap = selectedLogger.FastestLap;
                ((CheckBox)ati.lapComboBox.Items[selectedLogger.FastestLap + 2]).IsChecked = false;
                this.RemoveLapFromAllGraphs(this.analysisTabIndex, selectedLogger.DataFilename, lap);
            }
            else if (lap == -1)
            {
                // All
                List<CheckBox> itemList = ati.InputsLapMap[selectedLogger.DataFilename];
                itemList[1].IsChecked = false; // "All" = false
                // Unchecks every lap box from index 2 onward; item 1 has already been cleared just
                // above.
                for (int i = 2; i < itemList.Count; i++)
                {
                    itemList[i].IsChecked = false;
                }

                // The profile comes from the same combo selection as selectedLogger, so both refer
                // to one data file.
                var profile = (DataProfile)ati.inputComboBox.SelectedItem;
                this.RemoveAllLapsFromAllCharts(this.analysisTabIndex, profile.DataFilename);
            }
            else
            {
                if (lap == selectedLogger.FastestLap)
                {
                    // Fastest = false
                    ((CheckBox)ati.lapComboBox.Items[1]).IsChecked = false;
                }
                this.RemoveLapFromAllGraphs(this.analysisTabIndex, selectedLogger.DataFilename, lap);
            }

            this.UpdateChartManager();

            this.CalculateAnalysisSliderMaximum(ati, selectedLogger);

            inActionStack = false;
        }

        /// <summary>
        /// zoomStateList is matched to PaneList by index. A null entry means the pane returns to
        /// full extent through ZoomOutAll and RestoreScale; other entries apply their saved state.
        /// </summary>
        public void OnChartUnzoom(ZedGraphControl zg, List<ZoomState> zoomStateList)
        {
            inActionStack = true;
            foreach (GraphPane pane in zg.MasterPane.PaneList)
            {
                if (pane != null)
                {
                    int index = zg.MasterPane.PaneList.IndexOf(pane);
                    if (zoomStateList[index] == null)
                    {
                        zg.ZoomOutAll(pane);
                        zg.RestoreScale(pane);
                    }
                    else
                    {
                        zoomStateList[index].ApplyState(pane);
                    }
                }
            }

            zg.Refresh();

            inActionStack = false;
        }

        /// <summary>
        /// Panes with a null saved state are left at their current zoom, unlike in OnChartUnzoom.
        /// </summary>
        public void OnChartZoom(ZedGraphControl z1, List<ZoomState> zoomStateList)
        {
            inActionStack = true;

            foreach (GraphPane pane in z1.MasterPane.PaneList)
            {
                int index = z1.MasterPane.PaneList.IndexOf(pane);
                if (pane != null && zoomStateList[index] != null)
                {
                    zoomStateList[index].ApplyState(pane);
                }
            }

            z1.Refresh();

            inActionStack = false;
        }

        /// <summary>
        /// CorrectAspectRatio runs after the new zoom is set, so the stored zoom is adjusted to the
        /// chart's fixed aspect before the redraw.
        /// </summary>
        public void OnFixedAspectChartZoom(ZedGraphControl z1, Chart chart, Chart.ZoomInfo zoom)
        {
            inActionStack = true;
            chart.Zoom = new Chart.ZoomInfo(zoom);

            chart.CorrectAspectRatio();
            z1.Refresh();

            inActionStack = false;
        }

        /// <summary>
        /// Adds the graph for the given columns and laps, then refreshes so it is drawn at once.
        /// </summary>
        public void OnAddChartGraph(Chart chart, DataProfile logger, DataProfile refLogger, string graphName, string category, int colorIndex, int xColumn, int yColumn, List<int> lapList)
        {
            inActionStack = true;

            chart.AddGraph(logger, refLogger, graphName, category, colorIndex, xColumn, yColumn, lapList);
            chart.Refresh();

            inActionStack = false;
        }

        public void OnRemoveChartGraph(Chart chart, string graphName, string loggerFileName)
        {
            inActionStack = true;

            chart.RemoveGraph(graphName, loggerFileName);

            inActionStack = false;
        }

        public void OnAnalysisSelectionChange(System.Windows.Controls.ComboBox combo, int index)
        {
            inActionStack = true;

            combo.SelectedIndex = index;

            inActionStack = false;
        }

        /// <summary>
        /// Clears the project's gauges and hides the preview gauges so none are left on screen.
        /// </summary>
        public void ReleaseProjectGauges()
        {
            this.project.ClearGauges();
            this.HidePreviewGauges();
        }

        /// <summary>
        /// For each input of the gauge, a mapping that already has a file index of 0 or more and a
        /// column name is kept. An unmapped input takes the first logger, in list order, whose
        /// strict GetMappedColumnIndex finds a column for that input type. An action is built only
        /// if at least one input was connected this way; it is run but not passed to AddAction.
        /// </summary>
        public void AutoHookUpGauge(Gauge gauge)
        {
            if (this.project == null)
            {
                return;
            }

            // If some inputs are missing mappings, loop thru all the loggers and try to find a match
            if (this.project.DataLoggerList.Count <= 0)
            {
                return;
            }

            int gaugeIndex = this.project.Gauges.IndexOf(gauge);
            bool autoConnected = false;
            List<InputMapping> oldMaps = new List<InputMapping>();
            List<InputMapping> newMaps = new List<InputMapping>();
            int inputIndex = -1;

            // inputIndex counts the mapping entries to look up gauge.Inputs, so the enumeration
            // order of InputMappings must match the order of Inputs.
            foreach (var kvp in this.project.GaugeSettingsList[gaugeIndex].InputMappings)
            {
                ++inputIndex;
                InputMapping existingMap = kvp.Value;
                oldMaps.Add(new InputMapping(existingMap.GaugeInput, existingMap.DataFileIndex, existingMap.DataColumn, existingMap.FromFastestLapSamePos));

                InputMapping newMap = null;
                if (existingMap.DataFileIndex >= 0 && !string.IsNullOrEmpty(existingMap.DataColumn))
                {
                    newMap = new InputMapping(existingMap.GaugeInput, existingMap.DataFileIndex, existingMap.DataColumn, existingMap.FromFastestLapSamePos);
                }
                else
                {
                    int i = -1;
                    foreach (var logger in this.project.DataLoggerList)
                    {
                        ++i;
                        int columnIndex = logger.GetMappedColumnIndex(gauge.Inputs[inputIndex].Type, true /* strict -- must have room for a data value go through with the re-mapping */);
                        if (columnIndex >= 0)
                        {
                            newMap = new InputMapping(existingMap.GaugeInput, i, logger.DataColumns[columnIndex].Name, existingMap.FromFastestLapSamePos);
                            autoConnected = true;
                            break;
                        }
                    }

                    // If no logger matches, the input is written out as unmapped, with -1 and a
                    // null column.
                    if (newMap == null)
                    {
                        newMap = new InputMapping(existingMap.GaugeInput, -1, null, existingMap.FromFastestLapSamePos);
                    }
                }

                newMaps.Add(newMap);
            }

            if (autoConnected)
            {
                var action = new GaugeInputChangeAction(this, gaugeIndex, oldMaps, newMaps);
                action.Do();
            }
        }

        /// <summary>
        /// Selection is saved as indices, because SetupGauges builds the gauges again. The same
        /// positions are selected afterwards, so a rebuild that changes the gauge count or order
        /// selects by position and not by identity.
        /// </summary>
        private void SetupProjectGaugesKeepingSelection()
        {
            List<int> selectedItems = new List<int>();
            int index = 0;
            foreach (Gauge gauge in this.project.Gauges)
            {
                if (gauge.Selected)
                {
                    selectedItems.Add(index);
                }

                index++;
            }

            if (this.project != null)
            {
                this.project.SetupGauges(false /* don't want to preserve input mappings, if any, of new gauges that replaced old version */);
            }

            foreach (int selectedIndex in selectedItems)
            {
                this.projectGaugeListBox.SelectedItems.Add(this.project.Gauges[selectedIndex]);
            }

            this.DrawGauges();
        }

        /// <summary>
        /// The map and its indicators are redrawn only when the changed logger is the one shown in
        /// InputComboBox. Gauges are rebuilt in either case.
        /// </summary>
        public void OnLapToDrawChanged(int loggerIndex)
        {
            if (loggerIndex == this.InputComboBox.SelectedIndex)
            {
                DataProfile logger = this.project.DataLoggerList[loggerIndex];

                // Redraw the map using the new lap
                this.lapComboBox.SelectedIndex = logger.LapToDraw;
                this.DrawMapBitmap();
                this.UpdateIndicatorBitmaps();
                this.SetDefaultZoom();
            }

            this.SetupProjectGaugesKeepingSelection();
        }

        /// <summary>
        /// Switches the visible logger to the given index and sets its current time before
        /// rebuilding gauges and panes, so they are built from that logger and time.
        /// </summary>
        public void OnDataSettingsChanged(IList<int> loggerIndicies, int selectedLoggerIndex, double currentTimeValue)
        {
            this.InputComboBox.SelectedIndex = selectedLoggerIndex;
            this.project.DataLoggerList[selectedLoggerIndex].CurrentTime = currentTimeValue;

            this.SetupProjectGaugesKeepingSelection();
            this.UpdateSyncPane();
            this.UpdateAnalysisInputFiles();
            this.DrawMapBitmap();
        }

        public void OnSplitsChanged(int loggerIndex)
        {
            // Only the shown logger's map is redrawn; gauges are rebuilt for any logger.
            if (loggerIndex == this.InputComboBox.SelectedIndex)
            {
                this.DrawMapBitmap();
            }

            this.SetupProjectGaugesKeepingSelection();
        }

    }
}
