/*
 * Draws a gauge needle from an image file, rotated to the angle the input value maps to on the
 * scale held by analogRangeSettings. Configure must run before Draw: it binds the input to a
 * logger column, loads the file from the gauge directory, redraws it once into a premultiplied
 * 32-bit bitmap of imageWidth by imageHeight, and sizes the component to the square the image
 * sweeps around its axis. Draw reads the value from the logger or the test value, wraps it when
 * loop is set, and rotates the cached bitmap about (axisX, axisY) placed at the pivot (x, y).
 * DeSerialize, Serialize and CloneFrom carry the path, size, axis, transparency, loop flag and
 * range settings.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Reflection;
using System.Xml;
using System.Xml.XPath;
using WelriRa.Property;

namespace WelriRa
{
    /// <summary>
    /// A needle drawn as an image, turned about its rotation axis at the pivot (x, y) by the angle
    /// the input value takes in the scale range. At angle 0 the image is drawn upright, so an image
    /// of a needle pointing right follows the angles of a line Needle.
    /// </summary>
    public class ImageNeedle : ComponentWithInputs, IDisposable
    {
        /// <summary>
        /// In the gauge file, width, height, axisX, axisY and loop are optional when read;
        /// transparency and src are required.
        /// </summary>
        private const string TRANSPARENCY_ATTRIBUTE_NAME = "transparency";
        private const string SRC_ATTRIBUTE_NAME = "src";
        private const string WIDTH_ATTRIBUTE_NAME = "width";
        private const string HEIGHT_ATTRIBUTE_NAME = "height";
        private const string AXIS_X_ATTRIBUTE_NAME = "axisX";
        private const string AXIS_Y_ATTRIBUTE_NAME = "axisY";
        private const string LOOP_ATTRIBUTE_NAME = "loop";

        /// <summary>
        /// Position of the single input in inputNames and in the input lists passed to GetLogger
        /// and GetLoggerValue.
        /// </summary>
        private enum INPUT_INDICES
        {
            VALUE_INPUT_INDEX
        }

        private static string[] inputNames = new string[] { "Value" };

        private bool disposed;
        /// <summary>
        /// -1 until DeSerialize, SetDefaults or CloneFrom sets it.
        /// </summary>
        private float transparency = -1;
        private string src;
        /// <summary>
        /// The scaled copy built by Configure, or the file just chosen through ImageFile; this
        /// component disposes it on replacement and in Dispose.
        /// </summary>
        private Bitmap image;
        private ImageAttributes imageAttributes;
        /// <summary>
        /// -1 means the size is not known yet; Configure then takes it from the file's pixel size.
        /// </summary>
        private float imageWidth = -1;
        private float imageHeight = -1;
        /// <summary>
        /// Rotation axis in image pixels, measured from the image's top-left corner, as the corner
        /// distances in Configure assume.
        /// </summary>
        private float axisX;
        private float axisY;
        private bool loop;
        private double testValue;
        protected AnalogRangeSettings analogRangeSettings = new AnalogRangeSettings();

        public ImageNeedle()
        {
        }

        /// <summary>
        /// Passes false, so the bitmaps are released only by an explicit Dispose; here just the
        /// disposed flag is set.
        /// </summary>
        ~ImageNeedle()
        {
            Dispose(false);
        }

        /// <summary>
        /// Declared new, so this method runs only when called through an ImageNeedle reference.
        /// </summary>
        public new void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// base.Dispose runs on every call, before the disposed check; the bitmap and attributes
        /// are released once, and only when disposing is true.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (!disposed)
            {
                if (disposing)
                {
                    if (image != null)
                        image.Dispose();
                    if (imageAttributes != null)
                        imageAttributes.Dispose();
                }
                disposed = true;
            }
        }

        [Obfuscation(Exclude = true)]
        public override string PropertiesHelpTopic
        {
            get { return Properties.Resources.ImageNeedle_PropertiesHelpTopic; }
        }

        [Obfuscation(Exclude = true)]
        public override string FriendlyName
        {
            get { return Properties.Resources.ImageNeedle_FriendlyName; }
        }

        [Obfuscation(Exclude = true)]
        public override string XmlNodeName
        {
            get { return Properties.Resources.ImageNeedle_XmlNodeName; }
        }

        [Obfuscation(Exclude = true)]
        public override string Description
        {
            get { return Properties.Resources.ImageNeedle_Description; }
        }

        public override IList<string> InputNames
        {
            get { return inputNames; }
        }

        /// <summary>
        /// Reads the needle attributes after the base attributes; the image itself is not loaded
        /// here but in Configure.
        /// </summary>
        public override void DeSerialize(string gaugeDir, XPathNavigator componentNode)
        {
            base.DeSerialize(gaugeDir, componentNode);
            transparency = XMLTools.GetRequiredFloatAttribute(componentNode, TRANSPARENCY_ATTRIBUTE_NAME);
            src = XMLTools.GetRequiredStringAttribute(componentNode, SRC_ATTRIBUTE_NAME);
            // An empty path is kept as null, which Configure and Draw treat as having no image.
            if (src.Length == 0)
                src = null;
            imageWidth = XMLTools.GetFloatAttribute(componentNode, WIDTH_ATTRIBUTE_NAME, -1).Value;
            imageHeight = XMLTools.GetFloatAttribute(componentNode, HEIGHT_ATTRIBUTE_NAME, -1).Value;
            axisX = XMLTools.GetFloatAttribute(componentNode, AXIS_X_ATTRIBUTE_NAME, 0).Value;
            axisY = XMLTools.GetFloatAttribute(componentNode, AXIS_Y_ATTRIBUTE_NAME, 0).Value;
            loop = XMLTools.GetBoolAttribute(componentNode, LOOP_ATTRIBUTE_NAME, false).Value;
            analogRangeSettings.DeSerialize(componentNode);
        }

        public override void Serialize(string gaugeDir, XmlDocument xmlDoc, XmlNode componentNode)
        {
            base.Serialize(gaugeDir, xmlDoc, componentNode);
            XMLTools.AddAttribute(xmlDoc, componentNode, TRANSPARENCY_ATTRIBUTE_NAME, transparency);
            XMLTools.AddAttribute(xmlDoc, componentNode, SRC_ATTRIBUTE_NAME, src == null ? "" : src);
            XMLTools.AddAttribute(xmlDoc, componentNode, WIDTH_ATTRIBUTE_NAME, imageWidth);
            XMLTools.AddAttribute(xmlDoc, componentNode, HEIGHT_ATTRIBUTE_NAME, imageHeight);
            XMLTools.AddAttribute(xmlDoc, componentNode, AXIS_X_ATTRIBUTE_NAME, axisX);
            XMLTools.AddAttribute(xmlDoc, componentNode, AXIS_Y_ATTRIBUTE_NAME, axisY);
            XMLTools.AddAttribute(xmlDoc, componentNode, LOOP_ATTRIBUTE_NAME, loop);
            analogRangeSettings.Serialize(xmlDoc, componentNode);
        }

        /// <summary>
        /// Copies settings but not image or imageAttributes, so the copy has no bitmap until its
        /// own Configure runs; the range settings are cloned, not shared.
        /// </summary>
        public override void CloneFrom(Component orig)
        {
            ImageNeedle needle = (ImageNeedle)orig;
            transparency = needle.transparency;
            src = needle.src;
            imageWidth = needle.imageWidth;
            imageHeight = needle.imageHeight;
            axisX = needle.axisX;
            axisY = needle.axisY;
            loop = needle.loop;
            testValue = needle.testValue;
            analogRangeSettings = (AnalogRangeSettings)needle.analogRangeSettings.Clone();
            base.CloneFrom(orig);
        }

        /// <summary>
        /// Scales the image once to its display size. The box is the square the image sweeps
        /// around the pivot.
        /// </summary>
        public override void Configure(float transparency, IList<Input> inputs, IList<DataProfile> dataLogger)
        {
            // Inputs are bound first, because the range settings need the logger and column of the
            // Value input.
            ConfigureInputs(inputs, dataLogger);
            analogRangeSettings.Configure(parent, GetLogger((int)INPUT_INDICES.VALUE_INPUT_INDEX, dataLogger), GetLoggerColumnIndex((int)INPUT_INDICES.VALUE_INPUT_INDEX, dataLogger));

            // Any bitmap from an earlier Configure or from ImageFile is released before a new one
            // is built, so repeated calls keep only the latest.
            if (image != null)
            {
                image.Dispose();
                image = null;
            }
            if (imageAttributes != null)
            {
                imageAttributes.Dispose();
                imageAttributes = null;
            }
            if (src != null)
            {
                // The stored transparency is multiplied by the one passed in, e.g. 0.8 here and
                // 0.5 from the gauge give 0.4.
                imageAttributes = MakeImageAttributes(this.transparency * transparency);
                Bitmap origImage = null;
                try
                {
                    // origImage is passed by ref so the finally block can dispose whatever was
                    // opened, even when a later step throws.
                    OpenGaugeImageFile(ref origImage, GetGaugeDir(), src);
                    // A size missing from the gauge file falls back to the file's own pixel size.
                    if (imageWidth < 0)
                        imageWidth = origImage.Width;
                    if (imageHeight < 0)
                        imageHeight = origImage.Height;
                    // The cached bitmap rounds up to whole pixels, e.g. 40.2 by 10.5 becomes 41 by
                    // 11, and uses premultiplied alpha.
                    image = new Bitmap((int)Math.Ceiling(imageWidth), (int)Math.Ceiling(imageHeight), PixelFormat.Format32bppPArgb);
                    // Fixes the resolution at 96 DPI whatever the source file states.
                    image.SetResolution(96, 96);
                    using (Graphics graphics = Graphics.FromImage(image))
                    {
                        ImageManager.SetGraphicsOptions(graphics);
                        ImageAttributes wrap = new ImageAttributes();
                        // TileFlipXY makes scaling sample mirrored copies of the image at its
                        // edges instead of transparent pixels, which keeps a faint border off the
                        // scaled image.
                        wrap.SetWrapMode(System.Drawing.Drawing2D.WrapMode.TileFlipXY);
                        DrawImage(graphics, origImage, wrap, 0, 0, imageWidth, imageHeight);
                    }
                }
                catch (Exception)
                {
                    // Any failure while loading or scaling clears src, so Draw skips the needle
                    // and the box falls back to 50 x 50.
                    src = null;
                }
                finally
                {
                    if (origImage != null)
                        origImage.Dispose();
                }
            }

            // Without an image a 50 x 50 box keeps the needle selectable in the editor.
            float reach = 25;
            if (src != null)
            {
                reach = 0;
                // reach becomes the largest distance from the axis to a corner, the radius the
                // image sweeps as it turns; e.g. a 100 x 20 image with axis (0, 10) gives corner
                // distances 10, 100.5, 10 and 100.5, so reach is about 100.5 and the box about 201
                // square.
                foreach (PointF corner in new PointF[] { new PointF(0, 0), new PointF(imageWidth, 0), new PointF(0, imageHeight), new PointF(imageWidth, imageHeight) })
                    reach = (float)Math.Max(reach, Math.Sqrt((corner.X - axisX) * (corner.X - axisX) + (corner.Y - axisY) * (corner.Y - axisY)));
            }
            // Width and height are set equal so the box is a square centred on the pivot, as Left
            // and Top assume.
            width = reach * 2;
            height = width;

            // The base Configure runs after width and height are set.
            base.Configure(transparency, inputs, dataLogger);
        }

        public override Component CreateInstance()
        {
            return new ImageNeedle();
        }

        public override void InitializeTestValues(IList<Input> inputs, IList<DataProfile> dataLogger)
        {
            // The input's current logger value becomes the starting test value.
            testValue = GetLoggerValue((int)INPUT_INDICES.VALUE_INPUT_INDEX, dataLogger);
            base.InitializeTestValues(inputs, dataLogger);
        }

        /// <summary>
        /// The angle for a value: linear across the scale range.
        /// </summary>
        protected virtual double ComputeAngle(double value)
        {
            // With scale 0 to 200 and angles -120 to 120, value 50 gives ratio 0.25 and angle -120
            // + 240 × 0.25 = -60.
            double ratio = SafeComputeRatio(analogRangeSettings.ScaleMin, analogRangeSettings.ScaleMax, ref value);
            return analogRangeSettings.MinAngle + (analogRangeSettings.MaxAngle - analogRangeSettings.MinAngle) * ratio;
        }

        public override void Draw(Graphics buffer, float parentX, float parentY, IList<DataProfile> dataLogger, bool useTestValues)
        {
            // Test values are used when there is no logger or the caller asks for them.
            double value = (dataLogger == null || useTestValues) ? testValue : GetLoggerValue((int)INPUT_INDICES.VALUE_INPUT_INDEX, dataLogger);
            // With loop set, HandleLoopingValue brings the value back into the scale range before
            // the angle is computed.
            if (loop)
                HandleLoopingValue(ref value, analogRangeSettings.ScaleMin, analogRangeSettings.ScaleMax);

            // Both checks are needed: src is null when no file is set or loading failed, and image
            // is null until Configure has built it.
            if (src != null && image != null)
            {
                // The pivot lands at the absolute position parentX + x, parentY + y; the 1.0 scale
                // factors mean the bitmap is already at display size.
                DrawRotatedImage(buffer, image, imageAttributes, parentX + x, parentY + y, imageWidth, imageHeight,
                                 false, axisX, axisY, 1.0, 1.0, (float)ComputeAngle(value));
            }
            base.Draw(buffer, parentX, parentY, dataLogger, useTestValues);
        }

        public override void SetDefaults()
        {
            base.SetDefaults();
            // src, size and axis are left untouched, so a new needle has no image until one is
            // chosen.
            transparency = 1;
            loop = false;
            testValue = 50;
            analogRangeSettings.SetDefaults();
        }

        protected override void GetPropertyGroups(List<PropertyGroup> propertyGroups)
        {
            base.GetPropertyGroups(propertyGroups);

            analogRangeSettings.GetPropertyGroups(this, propertyGroups);

            PropertyGroup group = new PropertyGroup("Image Settings");
            propertyGroups.Add(group);
            group.Properties.Add(new ImageNeedleImageProperty("NeedleImage", "ImageFile", GetGaugeDir(), this, null,
                                 "Transparency", "ImageWidth", "ImageHeight", "HasImage", "AxisX", "AxisY"));
            group.Properties.Add(new BoolProperty("Loop", "Loop"));

            group = new PropertyGroup("Test Settings");
            propertyGroups.Add(group);
            group.Properties.Add(new DoubleProperty("TestValue", "Test Value", MinDoubleDataValue, MaxDoubleDataValue, 1));
        }

        /// <summary>
        /// The pivot moves to the rectangle's centre; image and axis scale by the combined ratio.
        /// </summary>
        public override void ResizeToRect(RectangleF rect, double deltaRatioWidth, double deltaRatioHeight, double deltaCombinedRatio)
        {
            base.ResizeToRect(rect, deltaRatioWidth, deltaRatioHeight, deltaCombinedRatio);
            // The pivot goes to the rectangle's centre, matching Left and Top, which place the
            // square box around x and y.
            x = rect.Left + rect.Width / 2;
            y = rect.Top + rect.Height / 2;
            // Using one ratio for both sides keeps the image's aspect ratio; e.g. ratio 2 turns
            // 100 x 20 with axis (0, 10) into 200 x 40 with axis (0, 20). The size is clamped at
            // 0.000001, the axis is not.
            imageWidth = (float)Math.Max(0.000001f, imageWidth * deltaCombinedRatio);
            imageHeight = (float)Math.Max(0.000001f, imageHeight * deltaCombinedRatio);
            axisX = (float)(axisX * deltaCombinedRatio);
            axisY = (float)(axisY * deltaCombinedRatio);
        }

        [Obfuscation(Exclude = true)]
        public override float Left
        {
            // x is the pivot, so the box's left edge lies half its width to the left.
            get { return x - width / 2; }
        }

        [Obfuscation(Exclude = true)]
        public override float Top
        {
            get { return y - height / 2; }
        }

        [Obfuscation(Exclude = true)]
        public override bool HasAFixedAspectRatio
        {
            get { return true; }
        }

        [Obfuscation(Exclude = true)]
        public override bool HasValidSettings
        {
            // Non-short-circuit &, so HasImage is read even when the inputs are invalid; both must
            // hold.
            get { return HasValidInputs & HasImage; }
        }

        [Obfuscation(Exclude = true)]
        public float Transparency
        {
            get { return transparency; }
            set { transparency = value; }
        }

        /// <summary>
        /// Setting a file loads it at its own size, with the axis at the middle of its left edge.
        /// </summary>
        [Obfuscation(Exclude = true)]
        public string ImageFile
        {
            get { return src; }
            set
            {
                // Choosing the same path again does nothing, so the image and axis are not reset.
                if (src == value)
                    return;
                try
                {
                    Bitmap newImage = null;
                    // A null or empty path loads nothing, which the else branch below treats as
                    // clearing the image.
                    if (value != null && value.Length != 0)
                        OpenGaugeImageFile(ref newImage, null, value);
                    src = value;
                    if (image != null)
                        image.Dispose();
                    // The full-size file bitmap stands in for the cached one until the next
                    // Configure rescales it.
                    image = newImage;
                    if (image != null)
                    {
                        imageWidth = image.Width;
                        imageHeight = image.Height;
                        // So an image of a needle pointing right turns about its left end.
                        axisX = 0;
                        axisY = imageHeight / 2;
                    }
                    else
                    {
                        // Clearing stores null rather than an empty string, as DeSerialize does;
                        // the -1 sizes let Configure take the size from the next file.
                        src = null;
                        imageWidth = -1;
                        imageHeight = -1;
                    }
                    OnPropertyChanged("HasImage");
                    OnPropertyChanged("NeedleImage");
                    OnPropertyChanged("ImageWidth");
                    OnPropertyChanged("ImageHeight");
                }
                catch (Exception ex)
                {
                    // A file that fails to open is reported in a message box and leaves src, image
                    // and sizes as they were, since the exception comes before any of them is
                    // assigned.
                    System.Windows.MessageBox.Show(ex.Message);
                }
            }
        }

        [Obfuscation(Exclude = true)]
        public Bitmap NeedleImage
        {
            get { return image; }
        }

        [Obfuscation(Exclude = true)]
        public bool HasImage
        {
            get { return image != null; }
        }

        [Obfuscation(Exclude = true)]
        public float ImageWidth
        {
            get { return imageWidth; }
            set { imageWidth = value; }
        }

        [Obfuscation(Exclude = true)]
        public float ImageHeight
        {
            get { return imageHeight; }
            set { imageHeight = value; }
        }

        [Obfuscation(Exclude = true)]
        public float AxisX
        {
            get { return axisX; }
            set { axisX = value; }
        }

        [Obfuscation(Exclude = true)]
        public float AxisY
        {
            get { return axisY; }
            set { axisY = value; }
        }

        [Obfuscation(Exclude = true)]
        public bool Loop
        {
            get { return loop; }
            set { loop = value; }
        }

        [Obfuscation(Exclude = true)]
        public double TestValue
        {
            get { return testValue; }
            set { testValue = value; }
        }

        [Obfuscation(Exclude = true)]
        public AnalogRangeSettings AnalogRangeSettings
        {
            get { return analogRangeSettings; }
        }
    }
}
