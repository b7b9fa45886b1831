/*
 * Edits a needle image together with its rotation axis. It wraps an image editor and two float
 * editors for axis X and Y, then adds a preview that shows the image with a crosshair at the axis
 * point. All three children get PropertyChangedHandler as their change delegate, which forwards to
 * the outer delegate and then redraws the preview, so every edit updates it. AddUIControls creates
 * the canvas, border and images that SetupAxisThumbnail uses, so it must run before any redraw.
 */
using System.Windows.Controls;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Drawing;

namespace WelriRa.Property
{
    /// <summary>
    /// a property associated with an image
    /// </summary>
    class ImageNeedleImageProperty : Property
    {
        #region "marking"
        static readonly System.Drawing.Pen guidePen;
        static readonly System.Drawing.Pen guideOutlinePen;

        static ImageNeedleImageProperty()
        {
            // System.Drawing's stock pens cannot be modified, so the outline pen is cloned before
            // its width is set to 3. Both pens are static and shared by all instances.
            guidePen = (System.Drawing.Pen)System.Drawing.Pens.Yellow.Clone();
            guideOutlinePen = (System.Drawing.Pen)System.Drawing.Pens.DarkBlue.Clone();
            guideOutlinePen.Width = 3.0f;
        }
        #endregion

        #region "constructors"
        public ImageNeedleImageProperty(string imagePropertyName, string imageSrcPropertyName, string gaugeDir, object enableDisableObject, string enableDisablePropertyName,
                                        string transparencyPropertyName, string widthPropertyName, string heightPropertyName, string dimensionEnableDisablePropertyName,
                                        string axisXPropertyName, string axisYPropertyName)
            : base(imagePropertyName, null, enableDisableObject, dimensionEnableDisablePropertyName)
        {
            // The base gets no friendly name and uses the dimension property for enabling. The
            // image editor gets a null enable property name but the dimension property name for
            // its own size fields.
            imageProperty = new ImageProperty(imageSrcPropertyName, "Image File", gaugeDir, enableDisableObject, null, transparencyPropertyName, widthPropertyName, heightPropertyName, dimensionEnableDisablePropertyName);
            // The range runs well outside typical image sizes, so the axis may lie off the image.
            // SetupAxisThumbnail then pads the canvas to keep the crosshair visible.
            axisXProperty = new FloatProperty(axisXPropertyName, "Rotation Axis X", -2000.0f, 2000.0f, 1.0f, enableDisableObject, dimensionEnableDisablePropertyName);
            axisYProperty = new FloatProperty(axisYPropertyName, "Rotation Axis Y", -2000.0f, 2000.0f, 1.0f, enableDisableObject, dimensionEnableDisablePropertyName);
        }
        #endregion

        #region "setup"

        public override void InitializeFrom(object component)
        {
            imageProperty.InitializeFrom(component);
            axisXProperty.InitializeFrom(component);
            axisYProperty.InitializeFrom(component);
        }

        public override void ApplyTo(object component)
        {
            imageProperty.ApplyTo(component);
            axisXProperty.ApplyTo(component);
            axisYProperty.ApplyTo(component);
        }

        /// grab some image properties from the image and add them to the bitmap
        public override void AddUIControls(StackPanel stackPanel, PropertyChangedDelegate propertyChangedDelegate)
        {
            this.propertyChangedDelegate = propertyChangedDelegate;
            // Wrapped so that a child edit reaches the outer delegate and also refreshes the axis
            // preview.
            PropertyChangedDelegate setupAxisThumbnailDelegate = new PropertyChangedDelegate(PropertyChangedHandler);

            // filename, image-src, etc
            imageProperty.AddUIControls(stackPanel, setupAxisThumbnailDelegate);

            // axis
            axisXProperty.AddUIControls(stackPanel, setupAxisThumbnailDelegate);
            axisYProperty.AddUIControls(stackPanel, setupAxisThumbnailDelegate);

            Grid grid = new Grid();
            stackPanel.Children.Add(grid);

            ColumnDefinition columnDefinition = new ColumnDefinition();
            columnDefinition.Width = System.Windows.GridLength.Auto;
			columnDefinition.SharedSizeGroup = "label";
            grid.ColumnDefinitions.Add(columnDefinition);

            grid.ColumnDefinitions.Add(new ColumnDefinition());

            AddLabel(grid, "Axis Position");

            // make a border around the canvas
            canvasBorder = new Border();
            grid.Children.Add(canvasBorder);
            Grid.SetColumn(canvasBorder, 1);
            canvasBorder.BorderThickness = new Thickness(1);
            canvasBorder.BorderBrush = System.Windows.Media.Brushes.Black;
            canvasBorder.Margin = new Thickness(0, 4, 0, 4);
            canvasBorder.HorizontalAlignment = HorizontalAlignment.Left;
            canvasBorder.VerticalAlignment = VerticalAlignment.Center; // need this in case the height of the textbox is more than the height of the row
            canvasBorder.Style = (Style)Application.Current.FindResource("EnableDisableStyle");
            BindEnabledDisabled(canvasBorder);

            // make a canvas, for clipping
            axisCanvas = new Canvas();
            canvasBorder.Child = axisCanvas;
            axisCanvas.ClipToBounds = true;
            axisCanvas.Background = System.Windows.Media.Brushes.SkyBlue;


            // make an image in the canvas for the thumbnail
            axisThumbImage = new System.Windows.Controls.Image();
            axisCanvas.Children.Add(axisThumbImage);
            axisThumbImage.Stretch = System.Windows.Media.Stretch.Fill;

            // make an image in the canvas for the target
            axisIndicatorImage = new System.Windows.Controls.Image();
            axisCanvas.Children.Add(axisIndicatorImage);

            // make the target image
            System.Drawing.Bitmap newBitmap = new System.Drawing.Bitmap(21, 21);
            using (Graphics graph = Graphics.FromImage(newBitmap))
            {
                graph.DrawLine(guideOutlinePen, 0, 10, 21, 10);
                graph.DrawLine(guideOutlinePen, 10, 0, 10, 21);

                graph.DrawLine(guidePen, 1, 10, 19, 10);
                graph.DrawLine(guidePen, 10, 1, 10, 19);

            }

            // point the target-image to the target-bitmap
            MemoryStream mStream = new MemoryStream();
            // Encoded to PNG in memory because WPF image controls cannot take a System.Drawing
            // bitmap directly.
            newBitmap.Save(mStream, System.Drawing.Imaging.ImageFormat.Png);
            axisIndicatorImage.Source = BitmapFrame.Create(mStream);

            SetupAxisThumbnail();
        }

        void SetupAxisThumbnail()
        {
            // Reads the bitmap from the enable/disable object under this property's name. A
            // non-null value of another type makes the cast throw.
            Bitmap thumbnail = (Bitmap)GetNestedPropertyValue(enableDisableObject, propertyName);
            // With no image, the canvas shrinks to the crosshair size, the crosshair sits at the
            // origin and the preview border is disabled.
            if (thumbnail == null)
            {
                // if there's no image, use the target as the image
                axisThumbImage.Source = null;
                axisThumbImage.Visibility = Visibility.Hidden;
                axisCanvas.Width = axisIndicatorImage.Source.Width;
                axisCanvas.Height = axisIndicatorImage.Source.Height;
                Canvas.SetLeft(axisIndicatorImage, 0);
                Canvas.SetTop(axisIndicatorImage, 0);
				
                canvasBorder.IsEnabled = false;
            }
            else
            {
                // point the image to the bitmap
                MemoryStream mStream = new MemoryStream();
                thumbnail.Save(mStream, System.Drawing.Imaging.ImageFormat.Png);
                axisThumbImage.Source = BitmapFrame.Create(mStream);
                // Sized from the image editor's width and height, not the bitmap's own;
                // Stretch.Fill scales the bitmap to fit.
                axisThumbImage.Width = imageProperty.ImageWidth;
                axisThumbImage.Height = imageProperty.ImageHeight;
                axisThumbImage.Visibility = Visibility.Visible;

                canvasBorder.IsEnabled = true;
				
                
                // compute clipping offsets
                float axisX = axisXProperty.Value;
                float axisY = axisYProperty.Value;
                float left = 0;
                float right = 0;
                float top = 0;
                float bottom = 0;

                // With the 21-pixel target, each half is 10.5.
                float targetHalfWidth = (float)(axisIndicatorImage.Source.Width / 2);
                float targetHalfHeight = (float)(axisIndicatorImage.Source.Height / 2);
                // Pads each side the crosshair would cross. With a 100-wide image and axisX 4,
                // left = 10.5 − 4 = 6.5. With axisX 95, 95 > 100 − 11.5, so right = 11.5 + (95 −
                // 100) = 6.5.
                if (axisX < targetHalfWidth)
                {
                    left += targetHalfWidth - axisX;
                }
                if (axisX > imageProperty.ImageWidth - (targetHalfWidth + 1))
                {
                    right += (targetHalfWidth + 1) + (axisX - imageProperty.ImageWidth);
                }
                if (axisY < targetHalfHeight)
                {
                    top += targetHalfHeight - axisY;
                }
                if (axisY > imageProperty.ImageHeight - (targetHalfHeight + 1))
                {
                    bottom += (targetHalfHeight + 1) + (axisY - imageProperty.ImageHeight);
                }

                // The canvas grows by the padding; ClipToBounds cuts off anything still beyond it.
                axisCanvas.Width = left + axisThumbImage.Width + right;
                axisCanvas.Height = top + axisThumbImage.Height + bottom;


                Canvas.SetLeft(axisThumbImage, left);
                Canvas.SetTop(axisThumbImage, top);
                // Centres the crosshair on the axis point, shifted by the padding. With axisX 4
                // and left 6.5, it lands at 4 + 6.5 − 10.5 = 0.
                Canvas.SetLeft(axisIndicatorImage, axisX + left - targetHalfWidth);
                Canvas.SetTop(axisIndicatorImage, axisY + top - targetHalfHeight);
            }

        }

        public void PropertyChangedHandler()
        {
            // The outer delegate runs first, and the preview is then rebuilt from the child
            // editors' already-updated values.
            propertyChangedDelegate();
            SetupAxisThumbnail();
        }
        #endregion

        #region "private"
        // the encapsulated property
        ImageProperty imageProperty;
        FloatProperty axisXProperty;
        FloatProperty axisYProperty;
        Border canvasBorder;
        Canvas axisCanvas;
        System.Windows.Controls.Image axisThumbImage;
        System.Windows.Controls.Image axisIndicatorImage;
        #endregion
    }
}
