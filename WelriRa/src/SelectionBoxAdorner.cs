/*
 * Draws eight square drag handles around a selection rectangle on a canvas and turns handle drags
 * into resizes of the currently selected components. When a drag starts, it snapshots the
 * selection box's bounds and, for each selected component, its property groups and parent origin.
 * Every drag delta restores those snapshots, asks the handler to reconfigure, then scales each
 * component relative to the original box. When the drag completes, the before and after snapshots
 * go to the handler and the per-drag lists are cleared. Shift resizes about the center, Ctrl
 * toggles aspect locking, and zoom scales handle size and outline thickness.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;
using System.Windows.Shapes;

using WelriRa.Property;

using Rectangle = System.Windows.Shapes.Rectangle;
using Size = System.Windows.Size;

namespace WelriRa
{
    /// <summary>
    /// SelectionBoxAdorner is a WPF adorner that implements a "rubber band" box that
    /// generates resize events/notifications. It uses multiple thumb controls placed around the
    /// selection box to generate drag and resize events.
    /// </summary>
    class SelectionBoxAdorner : Adorner, INotifyPropertyChanged
    {
        /// <summary>
        /// Handle edge length at zoom 1. SetAdornerZoom multiplies it by the zoom ratio.
        /// </summary>
        private static double THUMB_PIXEL_SIZE = 15;

        /// <summary>
        /// Source of the selected components and receiver of the per-delta and end-of-drag
        /// notifications.
        /// </summary>
        private IComponentResizeHandler componentResizeHandler;
        /// <summary>
        /// Canvas bounds of the selection box captured at drag start. Every delta is measured from
        /// these bounds, not from the box's current size.
        /// </summary>
        private RectangleF origSelectionRect;
        /// <summary>
        /// These three lists are filled in parallel at drag start, one entry per component at the
        /// same index. They are set to null when the drag completes.
        /// </summary>
        private IList<Component> resizedComponents;
        /// <summary>
        /// Property groups initialized from each component before the drag. They are reapplied on
        /// every delta so that scaling never compounds.
        /// </summary>
        private IList<IList<PropertyGroup>> preResizeProps;
        private IList<PointF> parentOrigins;
  
        /// <summary>
        /// WPF reads this count and GetVisualChild to render and hit-test the thumbs. BuildThumb
        /// adds exactly the eight thumbs to visualChildren.
        /// </summary>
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

        private VisualCollection visualChildren;

        /// <summary>
        /// HandleResize and the aspect logic tell which handle moved by comparing the event sender
        /// with these fields.
        /// </summary>
        Thumb topLeftThumb;
        Thumb topMidThumb;
        Thumb topRightThumb;
        Thumb leftMidThumb;
        Thumb rightMidThumb;
        Thumb bottomLeftThumb;
        Thumb bottomRightThumb;
        Thumb bottomMidThumb;

        public double OutlineStrokeThickness { get; set; }
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            // Copying the delegate to a local first keeps a subscriber that detaches between the
            // null check and the call from causing a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        // Callers can ask the selection box to hide it's resize adorners
        public void HideAdorners()
        {
            // Only the thumbs are hidden. The adorner's own Visibility, which starts as Hidden, is
            // left unchanged.
            topLeftThumb.Visibility = Visibility.Hidden;
            topMidThumb.Visibility = Visibility.Hidden;
            topRightThumb.Visibility = Visibility.Hidden;
            leftMidThumb.Visibility = Visibility.Hidden;
            rightMidThumb.Visibility = Visibility.Hidden;
            bottomLeftThumb.Visibility = Visibility.Hidden;
            bottomMidThumb.Visibility = Visibility.Hidden;
            bottomRightThumb.Visibility = Visibility.Hidden;
        }

        // Callers can ask the selection box to show it's resize adorners
        public void ShowAdorners()
        {
            topLeftThumb.Visibility = Visibility.Visible;
            topMidThumb.Visibility = Visibility.Visible;
            topRightThumb.Visibility = Visibility.Visible;
            leftMidThumb.Visibility = Visibility.Visible;
            rightMidThumb.Visibility = Visibility.Visible;
            bottomLeftThumb.Visibility = Visibility.Visible;
            bottomMidThumb.Visibility = Visibility.Visible;
            bottomRightThumb.Visibility = Visibility.Visible;
        }

        public void SetAdornerZoom(double ratio)
        {
            // The bottom-right thumb is sized first and every other thumb copies its height, so
            // all handles stay square and equal. For example, ratio 2 gives 30-unit handles and a
            // 4-unit outline.
            bottomRightThumb.Width = bottomRightThumb.Height = THUMB_PIXEL_SIZE * ratio;
            bottomMidThumb.Height = bottomMidThumb.Width = bottomLeftThumb.Height = bottomLeftThumb.Width = rightMidThumb.Height = rightMidThumb.Width = leftMidThumb.Width = leftMidThumb.Height = topRightThumb.Height = topRightThumb.Width = topMidThumb.Width = topMidThumb.Height = topLeftThumb.Width = topLeftThumb.Height = bottomRightThumb.Height;
            this.OutlineStrokeThickness = 2.0 * ratio;
            OnPropertyChanged("OutlineStrokeThickness");
            // Rearranges immediately so the handles recenter on the corners at their new size.
            AdjustAdorners();
        }

        public void AdjustAdorners()
        {
            // The cast assumes the adorned element is a Rectangle and throws otherwise.
            Rectangle selectionBox = (Rectangle)AdornedElement;
            double halfWidth = selectionBox.Width / 2;
            double width = selectionBox.Width;
            double halfHeight = selectionBox.Height / 2;
            double height = selectionBox.Height;
            // Handle size is read from the bottom-right thumb because SetAdornerZoom sizes it
            // first and the others copy it.
            double thumbSize = bottomRightThumb.Width;
            double halfThumbSize = bottomRightThumb.Width / 2;

            // Each handle is centered on a corner or edge midpoint by offsetting it by half its
            // size. For example, a 100×50 box with 15-unit handles puts the bottom-right thumb's
            // top-left corner at (92.5, 42.5).
            topLeftThumb.Arrange(new Rect(-halfThumbSize, -halfThumbSize,
                  thumbSize, thumbSize));

            topMidThumb.Arrange(new Rect(halfWidth - halfThumbSize, -halfThumbSize,
                  thumbSize, thumbSize));

            topRightThumb.Arrange(new Rect(width - halfThumbSize, -halfThumbSize,
                  thumbSize, thumbSize));

            leftMidThumb.Arrange(new Rect(-halfThumbSize, halfHeight - halfThumbSize,
                  thumbSize, thumbSize));

            rightMidThumb.Arrange(new Rect(width - halfThumbSize, halfHeight - halfThumbSize,
                  thumbSize, thumbSize));

            bottomLeftThumb.Arrange(new Rect(-halfThumbSize, height - halfThumbSize,
                  thumbSize, thumbSize));

            bottomMidThumb.Arrange(new Rect(halfWidth - halfThumbSize, height - halfThumbSize,
                  thumbSize, thumbSize));

            bottomRightThumb.Arrange(new Rect(width - halfThumbSize, height - halfThumbSize,
                  thumbSize, thumbSize));
        }

        private bool mustKeepFixedAspect = false;
        private bool defaultMaintainAspect = false;
        public SelectionBoxAdorner(IComponentResizeHandler componentResizeHandler, UIElement adornedElement, bool defaultMaintainAspect)
            : base(adornedElement)
        {
            this.Visibility = Visibility.Hidden; // don't show until the project is loaded and all gauges are there
            this.componentResizeHandler = componentResizeHandler;
            this.defaultMaintainAspect = defaultMaintainAspect;
            // The collection must exist before BuildThumb runs, because BuildThumb adds each thumb
            // to it.
            visualChildren = new VisualCollection(this);

            // Build adorner, event handlers
            topLeftThumb = BuildThumb(Cursors.SizeNWSE);
            topMidThumb = BuildThumb(Cursors.SizeNS);
            topRightThumb = BuildThumb(Cursors.SizeNESW);
            leftMidThumb = BuildThumb(Cursors.SizeWE);
            rightMidThumb = BuildThumb(Cursors.SizeWE);
            bottomLeftThumb = BuildThumb(Cursors.SizeNESW);
            bottomMidThumb = BuildThumb(Cursors.SizeNS);
            bottomRightThumb = BuildThumb(Cursors.SizeNWSE);
            // All eight thumbs share the same three handlers, which distinguish the handles by
            // sender.
            topLeftThumb.DragStarted += DragStarted;
            topMidThumb.DragStarted += DragStarted;
            topRightThumb.DragStarted += DragStarted;
            leftMidThumb.DragStarted += DragStarted;
            rightMidThumb.DragStarted += DragStarted;
            bottomLeftThumb.DragStarted += DragStarted;
            bottomMidThumb.DragStarted += DragStarted;
            bottomRightThumb.DragStarted += DragStarted;
            topLeftThumb.DragCompleted += DragCompleted;
            topMidThumb.DragCompleted += DragCompleted;
            topRightThumb.DragCompleted += DragCompleted;
            leftMidThumb.DragCompleted += DragCompleted;
            rightMidThumb.DragCompleted += DragCompleted;
            bottomLeftThumb.DragCompleted += DragCompleted;
            bottomMidThumb.DragCompleted += DragCompleted;
            bottomRightThumb.DragCompleted += DragCompleted;
            topLeftThumb.DragDelta += HandleResize;
            topMidThumb.DragDelta += HandleResize;
            topRightThumb.DragDelta += HandleResize;
            leftMidThumb.DragDelta += HandleResize;
            rightMidThumb.DragDelta += HandleResize;
            bottomLeftThumb.DragDelta += HandleResize;
            bottomMidThumb.DragDelta += HandleResize;
            bottomRightThumb.DragDelta += HandleResize;
        }

        private void DragStarted(object sender, DragStartedEventArgs e)
        {
            try
            {
                // Resets the per-drag lists, the aspect flag and the accumulated deltas, so
                // nothing carries over from the previous drag.
                resizedComponents = new List<Component>();
                preResizeProps = new List<IList<PropertyGroup>>();
                parentOrigins = new List<PointF>();
                mustKeepFixedAspect = false;
                Rectangle selectionBox = (Rectangle)AdornedElement;
                origSelectionRect = new RectangleF((float)Canvas.GetLeft(selectionBox),
                                                    (float)Canvas.GetTop(selectionBox),
                                                    (float)selectionBox.Width,
                                                    (float)selectionBox.Height);
                xDelta = 0;
                yDelta = 0;
                foreach (Component selectedComponent in componentResizeHandler.SelectedComponents)
                {
                    if (selectedComponent.HasAFixedAspectRatio) // if any of the selected components has a fixed aspect
                    { // then we're going to fix the new aspect ratio to that component's
                        mustKeepFixedAspect = true;
                    }
                    IList<PropertyGroup> propGroups = selectedComponent.GetPropertyGroups();
                    foreach (PropertyGroup group in propGroups)
                    {
                        // InitializeFrom fills each group with the component's current values.
                        // This gives the snapshot that HandleResize reapplies and that
                        // DragCompleted reports as the before state.
                        group.InitializeFrom(selectedComponent);
                    }
                    PointF parentOrigin = selectedComponent.AbsoluteParentOrigin;
                    this.resizedComponents.Add(selectedComponent);
                    this.preResizeProps.Add(propGroups);
                    this.parentOrigins.Add(parentOrigin);
                }
            }
            catch (Exception)
            {
                // will happen if mouse dragging outside canvas
            }
        }

        /// <summary>
        /// Running totals since DragStarted, which zeroes them.
        /// </summary>
        double xDelta;
        double yDelta;
        void HandleResize(object sender, DragDeltaEventArgs e)
        {
            Rectangle selectionBox = (Rectangle)AdornedElement;

            // add up deltas because we reset the width and height with each setprops call
            xDelta += e.HorizontalChange;
            yDelta += e.VerticalChange;
            // Each call starts from the original bounds. For example, right-handle deltas of +10
            // then +5 give the original width plus 15.
            RectangleF newRect = new RectangleF(origSelectionRect.Left,
                                                origSelectionRect.Top,
                                                origSelectionRect.Width,
                                                origSelectionRect.Height);
            float realXDelta = (float)xDelta;
            float realYDelta = (float)yDelta;
            // With Shift held the opposite edge also moves, so the delta is doubled to keep the
            // dragged edge under the pointer. The origin is centered further down.
            bool isCenterSizing = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
            if (isCenterSizing)
            {
                realXDelta *= 2;
                realYDelta *= 2;
            }
            // This section computes new width and height values for single element resizing by axis
            if (sender != topMidThumb && sender != bottomMidThumb) // left or right control being used
            {
                // Left-side handles widen the box when dragged left, where the delta is negative,
                // so the delta is subtracted. For example, width 100 with a delta of -20 becomes
                // 120. Width never drops below 1.
                if (sender == topLeftThumb || sender == leftMidThumb || sender == bottomLeftThumb)
                {
                    newRect.Width = Math.Max(1, newRect.Width - realXDelta);
                }
                else
                {
                    newRect.Width = Math.Max(1, newRect.Width + realXDelta);
                }
            }

            // Side-midpoint handles skip this block, so their height keeps its original value.
            if (sender != leftMidThumb && sender != rightMidThumb) // top or bottom control is being used
            {
                if (sender == topLeftThumb || sender == topMidThumb || sender == topRightThumb)
                {
                    newRect.Height = Math.Max(1, newRect.Height - realYDelta);
                }
                else
                {
                    newRect.Height = Math.Max(1, newRect.Height + realYDelta);
                }
            }

            // This section computes new width and height values, trying to maintain aspect ratio
            double xChange = newRect.Width / (double)origSelectionRect.Width;
            // Sizes become scale factors relative to the original box. For example, a width that
            // goes from 100 to 120 gives xChange 1.2.
            double yChange = newRect.Height / (double)origSelectionRect.Height;
            bool isThumbCtrlPressed = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl); 
            // Aspect is locked when any component requires it, or when exactly one of
            // defaultMaintainAspect and Ctrl is true, so Ctrl inverts the default.
            if (mustKeepFixedAspect || (defaultMaintainAspect && !isThumbCtrlPressed || !defaultMaintainAspect & isThumbCtrlPressed ))
            {
                // Side handles drive both factors from the width, and top and bottom handles drive
                // them from the height. Corner handles take the smaller factor, so 1.2 and 1.5
                // both become 1.2.
                if (sender == leftMidThumb || sender == rightMidThumb)
                {
                    yChange = xChange;
                }
                else if (sender == topMidThumb || sender == bottomMidThumb)
                {
                    xChange = yChange;
                }
                else
                {
                    xChange = Math.Min(xChange, yChange);
                    yChange = xChange;
                }
            }
            // handle squish/expand adjustments
            double min = Math.Min(xChange, yChange);
            // For corner handles, min is the smaller factor. For edge handles it is the dragged
            // axis's own factor. It is passed to ResizeToRect together with both factors.
            if (sender == leftMidThumb || sender == rightMidThumb)
            {
                min = xChange;
            }
            else if (sender == topMidThumb || sender == bottomMidThumb)
            {
                min = yChange;
            }

            // Width and height are recomputed from the final factors, so aspect locking is
            // reflected. The deltas are then rederived as the actual growth.
            newRect.Width = (float)(origSelectionRect.Width * xChange);
            newRect.Height = (float)(origSelectionRect.Height * yChange);
            realXDelta = newRect.Width - origSelectionRect.Width;
            realYDelta = newRect.Height - origSelectionRect.Height;
            // Shift resizing moves the origin back by half the growth on each axis, keeping the
            // center fixed. For example, growth of 20 moves X left by 10.
            if (isCenterSizing)
            {
                newRect.X -= realXDelta / 2;
                newRect.Y -= realYDelta / 2;
            }
            else if (sender == topLeftThumb)
            {
                // Top and left handles move the origin by the full growth so that the opposite
                // edge stays put. Right, bottom and bottom-right handles leave the origin
                // unchanged.
                newRect.X = newRect.X - realXDelta;
                newRect.Y = newRect.Y - realYDelta;
            }
            else if (sender == topMidThumb)
            {
                newRect.Y = newRect.Y - realYDelta;
            }
            else if (sender == topRightThumb)
            {
                newRect.Y = newRect.Y - realYDelta;
            }
            else if (sender == leftMidThumb)
            {
                newRect.X = newRect.X - realXDelta;
            }
            else if (sender == bottomLeftThumb)
            {
                newRect.X = newRect.X - realXDelta;
            }

            // Every component is first restored to its drag-start state so the scaling below works
            // from original values. The count index keeps preResizeProps aligned with
            // resizedComponents.
            int count = 0;
            foreach (Component resizedComponent in resizedComponents)
            {
                foreach(PropertyGroup group in preResizeProps[count++])
                {
                    group.ApplyTo(resizedComponent);
                }
            }
            // The handler reconfigures the restored components before any of them is resized.
            componentResizeHandler.ConfigureSelectedGauges();
            count = 0;
            foreach(Component resizedComponent in resizedComponents) 
            {
                 // newRect now has the new width and height as well as the old coords
                PointF parentOrigin = parentOrigins[count++];
                // Adding the drag-start parent origin takes the component's bounds into canvas
                // coordinates.
                RectangleF componentNewRect = new RectangleF(parentOrigin.X + resizedComponent.Left,
                                                             parentOrigin.Y + resizedComponent.Top,
                                                             resizedComponent.Width,
                                                             resizedComponent.Height);
               // Positions are made relative to the original box, scaled, and moved back. For
               // example, a component 30 units inside the box lands 36 units inside it with factor
               // 1.2.
               componentNewRect.X -= origSelectionRect.X;
               componentNewRect.Y -= origSelectionRect.Y;
               componentNewRect.X = (float)(componentNewRect.X * xChange);
               componentNewRect.Width = (float)(componentNewRect.Width * xChange);
               componentNewRect.Y = (float)(componentNewRect.Y * yChange);
               componentNewRect.Height = (float)(componentNewRect.Height * yChange);
               componentNewRect.X += origSelectionRect.X;
               componentNewRect.Y += origSelectionRect.Y;

               // Converts back to parent coordinates using the origin read now, then shifts by the
               // distance the box's origin moved.
               PointF componentOrigin = resizedComponent.AbsoluteParentOrigin;
               componentNewRect.X -= componentOrigin.X;
               componentNewRect.Y -= componentOrigin.Y;
               componentNewRect.X += (newRect.X - origSelectionRect.X);
               componentNewRect.Y += (newRect.Y - origSelectionRect.Y);

               resizedComponent.ResizeToRect(componentNewRect, xChange, yChange, min);
            }
            // Called once per delta, after all components have been resized.
            componentResizeHandler.OnGaugeComponentsResized(resizedComponents);
        }

        private void DragCompleted(object sender, DragCompletedEventArgs e)
        {
            // Snapshots the final state the same way DragStarted took the initial one, so both
            // lists line up with resizedComponents index by index.
            IList<IList<PropertyGroup>> postResizeProps = new List<IList<PropertyGroup>>();
            foreach(Component resizedComponent in resizedComponents)
            {
                IList<PropertyGroup> propGroups = resizedComponent.GetPropertyGroups();
                foreach (PropertyGroup group in propGroups)
                {
                    group.InitializeFrom(resizedComponent);
                }
                postResizeProps.Add(propGroups);
            }

            componentResizeHandler.OnGaugeComponentsResizingComplete(resizedComponents, preResizeProps, postResizeProps);
            // Clearing the lists ends the drag. DragStarted builds new ones for the next drag.
            resizedComponents = null;
            preResizeProps = null;
            this.parentOrigins = null;
        }

        /// <summary>
        /// Every layout pass repositions the handles, so they follow the selection box when it
        /// moves or changes size.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            AdjustAdorners();
            return finalSize;
        }

        private Thumb BuildThumb(Cursor cursor)
        {
            Thumb adorner = new Thumb();
            // FindResource searches the element tree and application resources for ThumbStyle and
            // throws if it is not found.
            adorner.Style = (Style)FindResource("ThumbStyle");
            adorner.Cursor = cursor;
            adorner.Height = adorner.Width = THUMB_PIXEL_SIZE;
            // Bindings in the thumb's style resolve against this adorner, including
            // OutlineStrokeThickness.
            adorner.DataContext = this;
            // The order of the BuildThumb calls sets the index order that GetVisualChild returns.
            visualChildren.Add(adorner);
            return adorner;
        }
    }

}
