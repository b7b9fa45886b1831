/*
 * Draws two draggable markers over a WPF Slider to set start and end trim points for either video
 * or data. SelectionStart and SelectionEnd hold positions in slider value units and raise change
 * notifications; ArrangeAdorners turns them into pixel offsets along the track. While dragging,
 * the handlers move a pixel position, clamp it against the slider's current value, convert it back
 * to a value and re-arrange. When a drag ends, the old and new values go to the main window, as an
 * undoable action for video or a direct call for data.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;

namespace WelriRa
{
    public class SliderRangeAdorner : Adorner, INotifyPropertyChanged
    {
        /// <summary>
        /// Pixels of the slider width left out of the track length when mapping values to pixels;
        /// the thumbs are then drawn 6 pixels in from their pixel position.
        /// </summary>
        private const int SELECTION_RANGE_DIFF = 14;
        WelriRaWindow mainWindow;
        /// <summary>
        /// Shared by both thumbs: holds the slider's own SelectionStart or SelectionEnd, read when
        /// a drag begins, and serves as the previous value of the undo action.
        /// </summary>
        private double oldSetting = 0;
        private Thumb startThumb;
        private Thumb endThumb;
        /// <summary>
        /// Pixel offsets of the thumbs. ArrangeAdorners recomputes them from the selection values,
        /// and the drag handlers advance them by each drag change.
        /// </summary>
        private double startX, endX;
        private double selectionStart;
        private double selectionEnd;
        private VisualCollection visualChildren;
        private bool isForVideo = true;

        public SliderRangeAdorner(WelriRaWindow mainWindow, UIElement adornedElement, Style SelectionStartStyle, Style SelectionEndStyle, bool isForVideo)
            : base(adornedElement)
        {
            this.mainWindow = mainWindow;
            this.isForVideo = isForVideo;
            visualChildren = new VisualCollection(this);
            CreateAdornerThumb(ref startThumb, Cursors.Arrow);
            CreateAdornerThumb(ref endThumb, Cursors.Arrow);
            endThumb.Style = SelectionEndStyle;
            startThumb.Style = SelectionStartStyle;

            if (this.isForVideo)
            {
                endThumb.ToolTip = "Set video end trim position.";
                startThumb.ToolTip = "Set video start trim position.";
            }
            else
            {
                endThumb.ToolTip = "Set data end trim position.";
                startThumb.ToolTip = "Set data start trim position.";
            }
            startThumb.DragStarted += HandleStartDragStarted;
            endThumb.DragStarted += HandleEndDragStarted;
            startThumb.DragDelta += new DragDeltaEventHandler(HandleRangeStartThumb);
            endThumb.DragDelta += new DragDeltaEventHandler(HandleRangeEndThumb);
            startThumb.DragCompleted += HandleStartDragCompleted;
            endThumb.DragCompleted += HandleEndDragCompleted;
            // Called directly so the thumbs get a position as soon as the adorner exists.
            this.ArrangeOverride(new Size());
        }

        public void ArrangeAdorners()
        {
            if (AdornedElement == null)
            {
                return;
            }

            Slider slider = (Slider)AdornedElement;
            double tickSize = (slider.Maximum - slider.Minimum);
            // Example: Minimum 0, Maximum 100 and ActualWidth 214 give 2 pixels per unit, so
            // SelectionStart 25 puts startX at 50 and the thumb at 56.
            double unitValue = (slider.ActualWidth - SELECTION_RANGE_DIFF) / tickSize;

            startX = (SelectionStart - slider.Minimum) * unitValue;
            startThumb.Arrange(new Rect(startX + 6, 0, startThumb.ActualWidth, startThumb.ActualHeight));

            endX = (SelectionEnd - slider.Minimum) * unitValue;
            endThumb.Arrange(new Rect(endX + 6, 0, endThumb.ActualWidth, endThumb.ActualHeight));
        }

        private void HandleStartDragStarted(object sender, DragStartedEventArgs args)
        {
            Slider slider = (Slider)AdornedElement;
            oldSetting = slider.SelectionStart;
        }

        private void HandleEndDragStarted(object sender, DragStartedEventArgs args)
        {
            Slider slider = (Slider)AdornedElement;
            oldSetting = slider.SelectionEnd;
        }

        private void HandleRangeStartThumb(object sender, DragDeltaEventArgs args)
        {
            if (AdornedElement == null || sender == null)
                return;
            Slider slider = (Slider)AdornedElement;

            double valuePerPixel = (slider.Maximum - slider.Minimum) / (slider.ActualWidth - SELECTION_RANGE_DIFF);
            // Pixel position of the slider's current value. The start marker cannot be dragged
            // right of it, and in HandleRangeEndThumb the end marker cannot be dragged left of it.
            double endStart = (slider.Value - slider.Minimum) / valuePerPixel;

            startX = Math.Max(0, Math.Min(startX + args.HorizontalChange, endStart));
            // Setting SelectionStart notifies listeners, and the arrange call then recomputes
            // startX from that value, so pixel and value stay in step.
            SelectionStart = slider.Minimum + (startX * valuePerPixel);
            this.ArrangeOverride(new Size());
        }

        private void HandleRangeEndThumb(object sender, DragDeltaEventArgs args)
        {
            if (AdornedElement == null || sender == null)
                return;

            Slider slider = (Slider)AdornedElement;
            double valuePerPixel = (slider.Maximum - slider.Minimum) / (slider.ActualWidth - SELECTION_RANGE_DIFF);
            double endStart = (slider.Value - slider.Minimum) / valuePerPixel;
            
            // Clamped between the current value and the track end, ActualWidth minus
            // SELECTION_RANGE_DIFF, which maps back to slider.Maximum.
            endX = Math.Min(slider.ActualWidth - SELECTION_RANGE_DIFF, Math.Max(endX + args.HorizontalChange, endStart));
            SelectionEnd = slider.Minimum + (endX * valuePerPixel);
            this.ArrangeOverride(new Size());
        }

        private void HandleStartDragCompleted(object sender, DragCompletedEventArgs args)
        {
            if (isForVideo)
            {
                // The action is applied with Do before it is handed to AddAction. Its true flag
                // marks the start point, and false in the end handler marks the end point.
                Actions.MainWindowActions.VideoTrimChangeAction command = new Actions.MainWindowActions.VideoTrimChangeAction(mainWindow, true, oldSetting, SelectionStart);
                command.Do();
                mainWindow.AddAction(command);
            }
            else
            {
                // Data trims go straight to the window, and no previous value is kept.
                mainWindow.SetDataTrim(true, SelectionStart);
            }
        }

        private void HandleEndDragCompleted(object sender, DragCompletedEventArgs args)
        {
            if (isForVideo)
            {
                Actions.MainWindowActions.VideoTrimChangeAction command = new Actions.MainWindowActions.VideoTrimChangeAction(mainWindow, false, oldSetting, SelectionEnd);
                command.Do();
                mainWindow.AddAction(command);
            }
            else
            {
                mainWindow.SetDataTrim(false, SelectionEnd);
            }
        }
        protected override Size ArrangeOverride(Size finalSize)
        {
            ArrangeAdorners();
            return finalSize;
        }

        protected override int VisualChildrenCount
        {
            get { return visualChildren.Count; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return visualChildren[index];
        }

        private void CreateAdornerThumb(ref Thumb thumb, Cursor c)
        {
            // Returns at once if the thumb already exists. Adding it to visualChildren is what
            // lets the adorner render it through GetVisualChild.
            if (thumb != null) { return; }
            thumb = new Thumb();
            thumb.Cursor = c;
            thumb.Opacity = 1;
            visualChildren.Add(thumb);
        }

        private void EnforceSize(FrameworkElement fxe)
        {
            if (fxe.Width.Equals(Double.NaN)) fxe.Width = fxe.DesiredSize.Width;
            if (fxe.Height.Equals(Double.NaN)) fxe.Height = fxe.DesiredSize.Height;
        }

        #region Selection connection
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
        public double SelectionStart
        {
            get { return selectionStart; }
            // Raises the notification on every set, even when the value is unchanged.
            set
            {
                selectionStart = value;
                this.OnPropertyChanged("SelectionStart");
            }
        }
        public double SelectionEnd
        {
            get { return selectionEnd; }
            set
            {
                selectionEnd = value;
                this.OnPropertyChanged("SelectionEnd");
            }
        }
        public Thumb StartThumb
        {
            get { return startThumb; }
        }
        public Thumb EndThumb
        {
            get { return endThumb; }
        }
        #endregion
    }
}
