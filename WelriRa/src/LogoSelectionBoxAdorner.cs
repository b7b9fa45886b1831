/*
 * Puts eight resize handles on the corners and edge midpoints of a Rectangle on a Canvas that
 * marks a logo's area over video, and turns handle drags into a new rectangle for the window.
 * DragStarted takes a snapshot of the rectangle. Each HandleResize then works from that snapshot
 * plus the summed drag, applies the aspect lock and Shift's centred resize, pushes the result back
 * inside the video dimensions and passes it to window.OnLogoResized. DragCompleted sends the
 * original and final rectangles to window.OnLogoResizingComplete. SetAdornerZoom and
 * AdjustAdorners scale handle size and stroke with a zoom ratio and keep the handles centred on
 * the outline.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using WelriRa.Actions;
using System.Drawing;
using Rectangle = System.Windows.Shapes.Rectangle;
using Point = System.Windows.Point;
using Size = System.Windows.Size;

namespace WelriRa
{
    class LogoSelectionBoxAdorner : Adorner, INotifyPropertyChanged
    {
        private WelriRaWindow window;
        /// <summary>
        /// Handle edge length at zoom ratio 1; SetAdornerZoom multiplies it by the ratio.
        /// </summary>
        private static double THUMB_PIXEL_SIZE = 15;

        /// <summary>
        /// Set to true and not assigned anywhere else in this class, so HandleResize keeps the
        /// aspect ratio on every drag whether or not Ctrl is held.
        /// </summary>
        private bool mustKeepFixedAspect = true;

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
        /// <summary>
        /// Set only by SetAdornerZoom, which raises the change notification itself because the
        /// auto-property does not.
        /// </summary>
        public double OutlineStrokeThickness
        {
            get;
            set;
        }
        /// <summary>
        /// Repositioning the handles on every arrange pass keeps them on the outline when the
        /// rectangle's size changes.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            AdjustAdorners();
            return finalSize;
        }

        /// <summary>
        /// Position and size of the rectangle when the current drag began. HandleResize always
        /// builds from this, so the result depends on the total drag and not on earlier
        /// intermediate rectangles.
        /// </summary>
        RectangleF origSelectionRect;


        VisualCollection visualChildren;
        Thumb topLeftThumb;
        Thumb topMidThumb;
        Thumb topRightThumb;
        Thumb leftMidThumb;
        Thumb rightMidThumb;
        Thumb bottomLeftThumb;
        Thumb bottomRightThumb;
        Thumb bottomMidThumb;
        /// <summary>
        /// Lower limits for width and height while resizing, set by the constructor.
        /// </summary>
        private float minWidth = 1;
        private float minHeight = 1;

        public LogoSelectionBoxAdorner(WelriRaWindow window, UIElement adornedElement, float minWidth, float minHeight)
            : base(adornedElement)
        {
            // The adorner starts hidden and stays so until its Visibility is changed from outside
            // this class.
            this.Visibility = Visibility.Hidden;
            this.window = window;
            this.minWidth = minWidth;
            this.minHeight = minHeight;
            // build inside drag window

            visualChildren = new VisualCollection(this);

            topLeftThumb = BuildThumb(Cursors.SizeNWSE);
            topMidThumb = BuildThumb(Cursors.SizeNS);
            topRightThumb = BuildThumb(Cursors.SizeNESW);

            leftMidThumb = BuildThumb(Cursors.SizeWE);
            rightMidThumb = BuildThumb(Cursors.SizeWE);

            bottomLeftThumb = BuildThumb(Cursors.SizeNESW);
            bottomMidThumb = BuildThumb(Cursors.SizeNS);
            bottomRightThumb = BuildThumb(Cursors.SizeNWSE);

            // All eight handles share one handler per event; the handlers tell them apart by
            // comparing sender with these fields.
            topLeftThumb.DragStarted += new DragStartedEventHandler(DragStarted);
            topMidThumb.DragStarted += new DragStartedEventHandler(DragStarted);
            topRightThumb.DragStarted += new DragStartedEventHandler(DragStarted);
            leftMidThumb.DragStarted += new DragStartedEventHandler(DragStarted);
            rightMidThumb.DragStarted += new DragStartedEventHandler(DragStarted);
            bottomLeftThumb.DragStarted += new DragStartedEventHandler(DragStarted);
            bottomMidThumb.DragStarted += new DragStartedEventHandler(DragStarted);
            bottomRightThumb.DragStarted += new DragStartedEventHandler(DragStarted);

            topLeftThumb.DragCompleted += new DragCompletedEventHandler(DragCompleted);
            topMidThumb.DragCompleted += new DragCompletedEventHandler(DragCompleted);
            topRightThumb.DragCompleted += new DragCompletedEventHandler(DragCompleted);
            leftMidThumb.DragCompleted += new DragCompletedEventHandler(DragCompleted);
            rightMidThumb.DragCompleted += new DragCompletedEventHandler(DragCompleted);
            bottomLeftThumb.DragCompleted += new DragCompletedEventHandler(DragCompleted);
            bottomMidThumb.DragCompleted += new DragCompletedEventHandler(DragCompleted);
            bottomRightThumb.DragCompleted += new DragCompletedEventHandler(DragCompleted);

            topLeftThumb.DragDelta += new DragDeltaEventHandler(HandleResize);
            topMidThumb.DragDelta += new DragDeltaEventHandler(HandleResize);
            topRightThumb.DragDelta += new DragDeltaEventHandler(HandleResize);
            leftMidThumb.DragDelta += new DragDeltaEventHandler(HandleResize);
            rightMidThumb.DragDelta += new DragDeltaEventHandler(HandleResize);
            bottomLeftThumb.DragDelta += new DragDeltaEventHandler(HandleResize);
            bottomMidThumb.DragDelta += new DragDeltaEventHandler(HandleResize);
            bottomRightThumb.DragDelta += new DragDeltaEventHandler(HandleResize);

        }

        public void HideAdorners()
        {
            topLeftThumb.Visibility = Visibility.Hidden;
            topMidThumb.Visibility = Visibility.Hidden;
            topRightThumb.Visibility = Visibility.Hidden;

            leftMidThumb.Visibility = Visibility.Hidden;
            rightMidThumb.Visibility = Visibility.Hidden;

            bottomLeftThumb.Visibility = Visibility.Hidden;
            bottomMidThumb.Visibility = Visibility.Hidden;
            bottomRightThumb.Visibility = Visibility.Hidden;
        }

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
            // Each assignment copies the previous handle's size, so all eight end up at
            // THUMB_PIXEL_SIZE * ratio. For example, ratio 2 gives 30 by 30 handles and a stroke
            // of 4.
            bottomRightThumb.Width = bottomRightThumb.Height = THUMB_PIXEL_SIZE * ratio;
            bottomMidThumb.Height = bottomRightThumb.Height;
            bottomMidThumb.Width = bottomMidThumb.Height;
            bottomLeftThumb.Height = bottomMidThumb.Width;
            bottomLeftThumb.Width = bottomLeftThumb.Height;
            rightMidThumb.Height = bottomLeftThumb.Width;
            rightMidThumb.Width = rightMidThumb.Height;
            leftMidThumb.Height = rightMidThumb.Width;
            leftMidThumb.Width = leftMidThumb.Height;
            topRightThumb.Height = leftMidThumb.Width;
            topRightThumb.Width = topRightThumb.Height;
            topMidThumb.Height = topRightThumb.Width;
            topMidThumb.Width = topMidThumb.Height;
            topLeftThumb.Height = topMidThumb.Width;
            topLeftThumb.Width = topLeftThumb.Height;

            OutlineStrokeThickness = 2 * ratio;
            OnPropertyChanged("OutlineStrokeThickness");

            AdjustAdorners();
        }

        public void AdjustAdorners()
        {
            // Coordinates are relative to the adorned element, and the cast requires that element
            // to be a Rectangle.
            Rectangle rect = (Rectangle)AdornedElement;
            double midHoriz = rect.Width / 2;
            double outerHoriz = rect.Width;
            double midVert = rect.Height / 2;
            double outerVert = rect.Height;
            // The bottom-right handle's width is used for every handle, since SetAdornerZoom keeps
            // them all equal.
            double thumbSize = bottomRightThumb.Width;
            double halfThumbSize = bottomRightThumb.Width / 2;

            // Each handle is offset by half its size so its centre sits on a corner or edge
            // midpoint. For a 200 by 100 rectangle with 15-pixel handles, topMid lands at (92.5,
            // -7.5) and bottomRight at (192.5, 92.5).
            topLeftThumb.Arrange(new Rect(-halfThumbSize, -halfThumbSize, thumbSize, thumbSize));
			topMidThumb.Arrange(new Rect(midHoriz - halfThumbSize, -halfThumbSize, thumbSize, thumbSize));
            topRightThumb.Arrange(new Rect(outerHoriz - halfThumbSize, -halfThumbSize, thumbSize, thumbSize));

            leftMidThumb.Arrange(new Rect(-halfThumbSize, midVert - halfThumbSize, thumbSize, thumbSize));
            rightMidThumb.Arrange(new Rect(outerHoriz - halfThumbSize, midVert - halfThumbSize, thumbSize, thumbSize));

            bottomLeftThumb.Arrange(new Rect(-halfThumbSize, outerVert - halfThumbSize, thumbSize, thumbSize));
            bottomMidThumb.Arrange(new Rect(midHoriz - halfThumbSize, outerVert - halfThumbSize, thumbSize, thumbSize));
            bottomRightThumb.Arrange(new Rect(outerHoriz - halfThumbSize, outerVert - halfThumbSize, thumbSize, thumbSize));
        }

        private void DragStarted(object sender, DragStartedEventArgs e)
        {
            try
            {
                Rectangle rect = (Rectangle)AdornedElement;
                // Canvas.Left and Canvas.Top give the position, and the summed drag is reset for
                // the new gesture. If anything here throws, it is caught and the previous snapshot
                // stays.
                origSelectionRect = new RectangleF((float)Canvas.GetLeft(rect), (float)Canvas.GetTop(rect), (float)rect.Width, (float)rect.Height);
                xDelta = 0;
                yDelta = 0;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Running total of drag changes since DragStarted; each DragDelta adds its change here.
        /// </summary>
        double xDelta, yDelta;    
        private void HandleResize(object sender, DragDeltaEventArgs e)
        {
            Rectangle rect = (Rectangle)AdornedElement;

            xDelta += e.HorizontalChange;
            yDelta += e.VerticalChange;
     
            RectangleF newSelectionRect = new RectangleF(origSelectionRect.Left, origSelectionRect.Top, origSelectionRect.Width, origSelectionRect.Height);

            float deltaX = (float)xDelta;
            float deltaY = (float)yDelta;

            // Shift resizes around the centre: the change is doubled here and the origin later
            // moved back by half of it. Dragging the right handle 10 pixels widens by 20 and moves
            // X left by 10, so each side moves 10.
            bool shiftKeyDown = (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift));
            if (shiftKeyDown)
            {
                deltaX *= 2;
                deltaY *= 2;
            }

            // Top and bottom middle handles leave the width alone. Left-side handles subtract the
            // drag because a leftward, negative change widens: width 100 dragged by -20 becomes
            // 120. The width never drops below minWidth.
            if (sender != topMidThumb && sender != bottomMidThumb)
            {
                if (sender == topLeftThumb || sender == leftMidThumb || sender == bottomLeftThumb)
                {
                    newSelectionRect.Width = Math.Max(minWidth, newSelectionRect.Width - deltaX);
                }
                else
                {
                    newSelectionRect.Width = Math.Max(minWidth, newSelectionRect.Width + deltaX);
                }
            }

            // Same rule vertically: side middle handles leave the height alone, top handles
            // subtract the drag, and minHeight is the floor.
            if (sender != leftMidThumb && sender != rightMidThumb)
            {
                if (sender == topLeftThumb || sender == topMidThumb || sender == topRightThumb)
                {
                    newSelectionRect.Height = Math.Max(minHeight, newSelectionRect.Height - deltaY);
                }
                else
                {
                    newSelectionRect.Height = Math.Max(minHeight, newSelectionRect.Height + deltaY);
                }
            }

            double desiredWidthRatio = (double)newSelectionRect.Width / (double)origSelectionRect.Width;
            double desiredHeightRatio = (double)newSelectionRect.Height / (double)origSelectionRect.Height;

            // Edge handles copy their own axis' ratio to the other axis. Corner handles take the
            // smaller ratio for both, so width ratio 1.5 and height ratio 1.2 both become 1.2.
            if (mustKeepFixedAspect || Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                if (sender == leftMidThumb || sender == rightMidThumb)
                {
                    desiredHeightRatio = desiredWidthRatio;
                }
                else if (sender == topMidThumb || sender == bottomMidThumb)
                {
                    desiredWidthRatio = desiredHeightRatio;
                }
                else
                {
                    desiredWidthRatio = Math.Min(desiredWidthRatio, desiredHeightRatio);
                    desiredHeightRatio = desiredWidthRatio;
                }
            }
            newSelectionRect.Width = (float)(origSelectionRect.Width * desiredWidthRatio);
            newSelectionRect.Height = (float)(origSelectionRect.Height * desiredHeightRatio);

            // From here deltaX and deltaY mean the total size change against the snapshot, which
            // the loop below turns into an origin shift.
            deltaX = newSelectionRect.Width - origSelectionRect.Width;
            deltaY = newSelectionRect.Height - origSelectionRect.Height;

            // Keep inside bounds
            Point baseImgDims = window.GetVideoDimensions();
            // Each pass moves the origin by the current size change and measures how far the
            // rectangle reaches past 0 or the last pixel of the video. If it reaches past either,
            // the size shrinks by that overflow and the loop repeats with the shrink as the new
            // change.
            bool keepChecking = true;
            do
            {
                if (shiftKeyDown)
                {
                    newSelectionRect.X -= deltaX / 2;
                    newSelectionRect.Y -= deltaY / 2;
                }
                else
                {
                    // Top and left handles move the origin by the size change so the opposite edge
                    // stays put. The right, bottom and bottom-right handles leave the origin
                    // alone, so growth goes right and down.
                    if (sender == topLeftThumb)
                    {
                        newSelectionRect.X -= deltaX;
                        newSelectionRect.Y -= deltaY;
                    }
                    else if (sender == topMidThumb)
                    {
                        newSelectionRect.Y -= deltaY;
                    }
                    else if (sender == topRightThumb)
                    {
                        newSelectionRect.Y -= deltaY;
                    }
                    else if (sender == leftMidThumb)
                    {
                        newSelectionRect.X -= deltaX;
                    }
                    else if (sender == bottomLeftThumb)
                    {
                        newSelectionRect.X -= deltaX;
                    }
                }

                // Only the larger of the left and right overflow is kept, and likewise for top and
                // bottom below. The right and bottom limits are the last pixel, the dimension
                // minus 1. With Shift held the overflow is doubled, because shrinking by 2d moves
                // each side in by d.
                float gotLeftBy = 0;
                if (newSelectionRect.X < 0)
                {
                    gotLeftBy = -newSelectionRect.X * (shiftKeyDown ? 2 : 1);
                }
                if (newSelectionRect.Right >= baseImgDims.X)
                {
                    float gotRightBy = (newSelectionRect.Right - (((float)baseImgDims.X) - 1)) * (shiftKeyDown ? 2 : 1);
                    if (gotRightBy > gotLeftBy)
                    {
                        gotLeftBy = gotRightBy;
                    }
                }

                float gotTopBy = 0;
                if (newSelectionRect.Y < 0)
                {
                    gotTopBy = -newSelectionRect.Y * (shiftKeyDown ? 2 : 1);
                }
                if (newSelectionRect.Bottom >= baseImgDims.Y)
                {
                    float gotBottomBy = (newSelectionRect.Bottom - (((float)baseImgDims.Y) - 1)) * (shiftKeyDown ? 2 : 1);
                    if (gotBottomBy > gotTopBy)
                    {
                        gotTopBy = gotBottomBy;
                    }
                }

                if (gotLeftBy == 0 && gotTopBy == 0)
                {
                    keepChecking = false;
                }
                else
                {
                    // Overflow on one axis is converted to the other through the snapshot's
                    // height-to-width ratio, so the shrink keeps the shape. For a 200 by 100
                    // snapshot (ratio 0.5), 10 pixels of left overflow shrinks width by 10 and
                    // height by 5. When both axes overflow, the one needing more height wins.
                    float aspectRatio = origSelectionRect.Height / origSelectionRect.Width;
                    float topAsLeft = gotTopBy / aspectRatio;
                    float leftAsTop = gotLeftBy * aspectRatio;
                    if (gotLeftBy > 0 && gotTopBy > 0)
                    {
                        if (leftAsTop > gotTopBy)
                        {
                            deltaX = -gotLeftBy;
                            deltaY = -leftAsTop;
                        }
                        else
                        {
                            deltaX = -topAsLeft;
                            deltaY = -gotTopBy;
                        }
                    }
                    else if (gotLeftBy > 0)
                    {
                        deltaX = -gotLeftBy;
                        deltaY = -leftAsTop;
                    }
                    else if (gotTopBy > 0)
                    {
                        deltaX = -topAsLeft;
                        deltaY = -gotTopBy;
                    }

                    // The change is negative here; on the next pass the origin step above uses it
                    // to keep the anchored edge fixed.
                    newSelectionRect.Width += deltaX;
                    newSelectionRect.Height += deltaY;
                }

            } while (keepChecking);

            // The rectangle itself is not changed here; the window receives the computed
            // rectangle.
            window.OnLogoResized(newSelectionRect);
        }

        private void DragCompleted(object sender, DragCompletedEventArgs e)
        {
            // Reads the rectangle as it stands after the drag, so the window gets the DragStarted
            // snapshot and the final result together.
            Rectangle rect = (Rectangle)AdornedElement;
            RectangleF updatedRectF = new RectangleF((float)Canvas.GetLeft(rect), (float)Canvas.GetTop(rect), (float)rect.Width, (float)rect.Height);
            double desiredWidthRatio = (double)updatedRectF.Width / (double)origSelectionRect.Width;
            double desiredHeightRatio = (double)updatedRectF.Height / (double)origSelectionRect.Height;
            double aspectRatio = (float)Math.Min(desiredWidthRatio, desiredHeightRatio);
            window.OnLogoResizingComplete(origSelectionRect, updatedRectF);
        }

        private Thumb BuildThumb(Cursor cursor)
        {
            Thumb thumb = new Thumb();
            // FindResource searches this element's resource chain and throws when no ThumbStyle is
            // found. Setting DataContext to the adorner lets bindings in that style resolve
            // against its properties.
            thumb.Style = (Style)FindResource("ThumbStyle");
            thumb.Cursor = cursor;
            thumb.Height = thumb.Width = THUMB_PIXEL_SIZE;
            thumb.DataContext = this;

            visualChildren.Add(thumb);
            return thumb;
        }

        protected override int VisualChildrenCount
        {
            get
            {
                return visualChildren.Count;
            }
        }

        protected override System.Windows.Media.Visual GetVisualChild(int index)
        {
            return visualChildren[index];
        }
    }
}
