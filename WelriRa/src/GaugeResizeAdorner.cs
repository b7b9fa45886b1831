/*
 * Puts three drag handles on the designer's gauge border, at the right edge, the bottom-right
 * corner and the bottom edge, and resizes the designer's gauge as they are dragged. Each drag
 * delta is scaled by the zoom, clamped to the designer's minimum and maximum dimension, and
 * reported through OnGaugeChanged. DragStarted records the size before the drag. DragCompleted
 * compares that size with the final one and, only if they differ, marks the gauge changed and adds
 * one resize action holding the old and new sizes, so a whole drag is recorded once.
 */
using System;
using System.Linq;
using WelriRa;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Input;
using WelriRa.Actions.GaugeDesignerActions;

namespace WelriRa
{
    class GaugeResizeAdorner : Adorner
    {
        private GaugeDesigner gaugeDesigner;
        /// <summary>
        /// Holds the three thumbs. VisualChildrenCount and GetVisualChild expose it so WPF renders
        /// and hit-tests them.
        /// </summary>
        VisualCollection visualChildren;
        private Thumb rightThumb;
        private Thumb cornerThumb;
        private Thumb bottomThumb;
        /// <summary>
        /// The gauge size captured when a drag starts, kept so the completed drag can be compared
        /// with it and recorded against it.
        /// </summary>
        private float oldWidth;
        private float oldHeight;

        public GaugeResizeAdorner(GaugeDesigner gaugeDesigner, UIElement adornedElement)
            : base(adornedElement)
        {
            this.gaugeDesigner = gaugeDesigner;
            visualChildren = new VisualCollection(this);

            rightThumb = BuildThumb(Cursors.SizeWE);
            cornerThumb = BuildThumb(Cursors.SizeNWSE);
            bottomThumb = BuildThumb(Cursors.SizeNS);

            // handlers for drag start and drag completed
            rightThumb.DragStarted += new DragStartedEventHandler(DragStarted);
            cornerThumb.DragStarted += new DragStartedEventHandler(DragStarted);
            bottomThumb.DragStarted += new DragStartedEventHandler(DragStarted);
            // All thumbs share one completion handler, because it only compares the recorded size
            // with the final one.
            rightThumb.DragCompleted += new DragCompletedEventHandler(DragCompleted);
            cornerThumb.DragCompleted += new DragCompletedEventHandler(DragCompleted);
            bottomThumb.DragCompleted += new DragCompletedEventHandler(DragCompleted);

            // handlers for resizing from the right, bottom-right corner, and bottom respectively.
            rightThumb.DragDelta += new DragDeltaEventHandler(HandleRight);
            cornerThumb.DragDelta += new DragDeltaEventHandler(HandleCorner);
            bottomThumb.DragDelta += new DragDeltaEventHandler(HandleBottom);
        }

        public void AdjustAdorners()
        {
            // The cast requires the adorned element to be a Border. Thumb positions are pulled in
            // by its right border thickness.
            Border b = (Border)AdornedElement;
            double borderThickness = b.BorderThickness.Right;

            // For example, a 200x100 border with thickness 1 puts the 8-pixel right thumb at (199,
            // 45): 100/2 - 8/2 - 1 = 45.
            rightThumb.Arrange(new Rect(b.ActualWidth - borderThickness, (b.ActualHeight / 2) - (rightThumb.Height / 2) - borderThickness, rightThumb.Width, rightThumb.Height));
            cornerThumb.Arrange(new Rect(b.ActualWidth - borderThickness, b.ActualHeight - borderThickness, cornerThumb.Width, cornerThumb.Height));
            bottomThumb.Arrange(new Rect((b.ActualWidth / 2) - (bottomThumb.Width / 2) - borderThickness, b.ActualHeight - borderThickness, bottomThumb.Width, bottomThumb.Height));
        }

        private void DragStarted(object sender, DragStartedEventArgs e)
        {
            Gauge gauge = gaugeDesigner.Gauge;
            oldWidth = gauge.Width;
            oldHeight = gauge.Height;       
        }

        private void DragCompleted(object sender, DragCompletedEventArgs e)
        {
            Gauge gauge = gaugeDesigner.Gauge;
            // A drag that ends at the starting size records nothing.
            if (oldWidth != gauge.Width || oldHeight != gauge.Height)
            {
                // mark this gauge as changed
                gaugeDesigner.GaugeChanged = true;
                // add the action to the gaugeDesigner
                GaugeResizeAction action = new GaugeResizeAction(gaugeDesigner, oldWidth, oldHeight, gauge.Width, gauge.Height);
                gaugeDesigner.OnGaugeChanged();
                gaugeDesigner.AddAction(action);
            }
        }

        private void HandleRight(object sender, DragDeltaEventArgs e)
        {
            // Converts screen distance to gauge units, so at a zoom multiplier of 2 a 10-pixel
            // drag adds 5 to the width.
            double multiplier = 1 / gaugeDesigner.GaugeZoomMultiplier;
            double horizChange = e.HorizontalChange * multiplier;

            Gauge gauge = gaugeDesigner.Gauge;
            // Adds the change to the current width, then clamps the result to the designer's
            // minimum and maximum dimension.
            gauge.Width = (float)(Math.Min(Math.Max(GaugeDesigner.MinGaugeDimension, gauge.Width + horizChange), GaugeDesigner.MaxGaugeDimension));
            gaugeDesigner.OnGaugeChanged();
        }

        private void HandleCorner(object sender, DragDeltaEventArgs e)
        {
            double multiplier = 1 / gaugeDesigner.GaugeZoomMultiplier;
            double horizChange = e.HorizontalChange * multiplier;
            double vertChange = e.VerticalChange * multiplier;

            Gauge gauge = gaugeDesigner.Gauge;
            // The corner changes width and height independently, so one axis can hit its limit
            // while the other keeps changing.
            gauge.Width = (float)(Math.Min(Math.Max(GaugeDesigner.MinGaugeDimension, gauge.Width + horizChange), GaugeDesigner.MaxGaugeDimension));
            gauge.Height = (float)(Math.Min(Math.Max(GaugeDesigner.MinGaugeDimension, gauge.Height + vertChange), GaugeDesigner.MaxGaugeDimension));
            gaugeDesigner.OnGaugeChanged();
        }

        private void HandleBottom(object sender, DragDeltaEventArgs e)
        {
            double multiplier = 1 / gaugeDesigner.GaugeZoomMultiplier;
            double vertChange = e.VerticalChange * multiplier;

            Gauge gauge = gaugeDesigner.Gauge;
            gauge.Height = (float)(Math.Min(Math.Max(GaugeDesigner.MinGaugeDimension, gauge.Height + vertChange), GaugeDesigner.MaxGaugeDimension));
            gaugeDesigner.OnGaugeChanged();
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // Runs on every arrange pass, so the thumbs follow the border as its size changes.
            AdjustAdorners();
            return finalSize;
        }

        protected override int VisualChildrenCount
        {
            get
            {
                return visualChildren.Count;
            }
        }

        protected override Visual GetVisualChild(int index)
        {
            return visualChildren[index];
        }

        private Thumb BuildThumb(Cursor cursor)
        {
            Thumb thumb = new Thumb();
            thumb.Cursor = cursor;
            // AdjustAdorners uses these 8-pixel sizes to center the edge thumbs.
            thumb.Height = thumb.Width = 8;
            thumb.Opacity = 0.9;
            thumb.Background = new RadialGradientBrush(Colors.White, Colors.OrangeRed);
            // Adding the thumb to visualChildren is what makes it part of the adorner's visual
            // tree.
            visualChildren.Add(thumb);
            return thumb;
        }
    }
}
