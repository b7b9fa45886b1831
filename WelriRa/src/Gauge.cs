using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using System.IO;
using WelriRa.FileConverters;
using WelriRa.Property;
using System.Reflection;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using WelriRa.Properties;
using Color = System.Drawing.Color;
using Brush = System.Windows.Media.Brush;
using PixelFormat = System.Drawing.Imaging.PixelFormat;

namespace WelriRa
{
    public class Gauge : Component, IDisposable
    {
        private const int CURRENT_FILE_VERSION = 3;

        private const string GAUGE_NODE_NAME = "Gauge";
        private const string VERSION_ATTRIBUTE_NAME = "version";
        private const string READ_ONLY_ATTRIBUTE_NAME = "readOnly";
        private const string WIDTH_ATTRIBUTE_NAME = "width";
        private const string HEIGHT_ATTRIBUTE_NAME = "height";
        private const string ROTATION_ATTRIBUTE_NAME = "rotation";

        private const string INPUTS_NODE_NAME = "Inputs";
        private const string INPUT_NODE_NAME = "Input";
        private const string INPUT_CATEGORY_ATTRIBUTE_NAME = "category";
        private const string INPUT_NAME_ATTRIBUTE_NAME = "name";
        private const string INPUT_FROM_FASTEST_LAP_SAME_POS_ATTRIBUTE_NAME = "fromFastestLapSamePos";

        private const string THUMBNAIL_BACKGROUND_COLOR_ATTRIBUTE_NAME_PREFIX = "thumbnailBackground";
        private const string TRANSPARENCY_ATTRIBUTE_NAME = "transparency";
        public const float DEFAULT_GAUGE_WIDTH = 200;
        public const float DEFAULT_GAUGE_HEIGHT = 200;

        // default thumbnail background color
        private static Color DefaultThumbnailBackgroundColor
        {
            get
            {
                // Used by the default constructor and whenever a loaded file has no usable
                // thumbnail color.
                return Color.SkyBlue;                       // default light blue
            }
        }

        // data fields
        private bool disposed;		// true if object has been disposed
        protected bool isReadOnly;  // true if the Theme was loaded readonly (e.g. Premade, MyThemes)
        protected bool isProjectGauge; // true if this Gauge is part of a project (in the project's folder)
        protected string gaugeDir;  // the path to the directory containing this Gauge
        protected string name;      // user specified name for this Gauge
        private int version = CURRENT_FILE_VERSION;     // version of this file

        protected ObservableCollection<Input> inputs = new ObservableCollection<Input>();
        protected ColorSettings thumbnailBackgroundColorSettings = new ColorSettings();
        protected bool showGuides = false;
        private float transparency = 1.0f;
        private Bitmap bitmap;
        private ImageAttributes imageAttributes;
        private float imageAttrTransparency = -1;
        private float gaugeRotation;

        // static fields and methods
        static public string GaugesRootDir
        {
            get { return "Gauges"; }
        }
        static public string GaugeFilename
        {
            get { return "gauge.xml"; }
        }
        // default size
        public Gauge()
        {
            thumbnailBackgroundColorSettings.SetToDefaults(DefaultThumbnailBackgroundColor);
        }
        public Gauge(string gaugeDir)
        {
            Load(gaugeDir);
        }

        // the Dispose finalizer
        ~Gauge()
        {

            Dispose(false);
        }

        // this method is called by both the Dispose() and Finalize() method
        // normally disposing is true and all resources get freed
        // if Dispose() get called more than once, the resources get freed the first time and the _disposed variable will be set to true
        // calling Dispose() after that will do nothing since disposed will be true and resources would have already been freed
        // if Dispose() is never called (i.e. a client forgets to call Close() or Dispose()), the Finalize() method will be called when the
        // garbage collector determines it is appropriate to clean up resources, which will call Dispose(false)
        // the GC will call Finalize() at most once, so it is safe to call Dispose() within the Finalize() method
        // which is what base classes should do if they override Dispose() - put their resource-freeing functionality in their override
        // of Dispose(bool disposing) but always allow the class hierarchy to be traversed by calling the very same
        // method back at the base class
		protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

			if (!disposed)
			{
				if(disposing)
				{
					// Release the references to managed resources we have. 
					if (bitmap != null)
					{
						bitmap.Dispose();
						bitmap = null;
					}
                    if (imageAttributes != null)
                    {
                        imageAttributes.Dispose();
                        imageAttributes = null;
                    }
				}
			}
            disposed = true;
		}

		public void Dispose() 
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

        [Obfuscation(Exclude = true)]
        public override string FriendlyName
        {
            get { return Resources.Gauge_FriendlyName; }
        }

        public virtual void Load(string gaugeDir)
        {
            this.gaugeDir = gaugeDir;

            DirectoryInfo dirInfo = new DirectoryInfo(gaugeDir);
            // The gauge name is the folder name; the XML file itself is always gauge.xml.
            name = dirInfo.Name;

            string gaugePath = Path.Combine(gaugeDir, GaugeFilename);
            XPathDocument doc = null;
            try
            {
                doc = XMLTools.LoadXPathDocSafely(gaugePath);
            }
            catch (Exception e)
            {
                throw new Exception("Error loading Gauge file '" + gaugePath + "': " + e);
            }

            XPathNavigator gaugeNode = XMLTools.GetRequiredSingleNode(doc.CreateNavigator(), GAUGE_NODE_NAME);
            // A file with no version attribute is treated as version 1 and goes through the
            // converter.
            version = XMLTools.GetInt32Attribute(gaugeNode, VERSION_ATTRIBUTE_NAME, 1).Value;

            // is the Gauge an old file version?  if yes, then convert it to the latest
            if (version != CURRENT_FILE_VERSION)
            {
                // if the Gauge needed to be converted...
                if (FileConverters.GaugeFileConverter.GaugeFileConverterStack.Singleton.ConvertToLatest(version, gaugePath))
                {
                    // then reload it
                    Load(gaugeDir);
                }
                return;
            }

            // call the base class
            base.DeSerialize(gaugeDir, gaugeNode);

            // load the gauge specific data
            isReadOnly = XMLTools.GetBoolAttribute(gaugeNode, READ_ONLY_ATTRIBUTE_NAME, false).Value;
            // Width and height are required, unlike transparency and rotation, which have
            // defaults.
            width = XMLTools.GetRequiredFloatAttribute(gaugeNode, WIDTH_ATTRIBUTE_NAME);
            height = XMLTools.GetRequiredFloatAttribute(gaugeNode, HEIGHT_ATTRIBUTE_NAME);

            // if transparency is missing, use the default value of 1
            transparency = XMLTools.GetFloatAttribute(gaugeNode, TRANSPARENCY_ATTRIBUTE_NAME, 1.0f).Value;

            // if rotation is missing use the default value of 0
            gaugeRotation = XMLTools.GetFloatAttribute(gaugeNode, ROTATION_ATTRIBUTE_NAME, 0.0f).Value;

            XPathNodeIterator nodeIter = gaugeNode.Select(INPUTS_NODE_NAME + '/' + INPUT_NODE_NAME);
            while (nodeIter.MoveNext())
            {
                string category = XMLTools.GetRequiredStringAttribute(nodeIter.Current, INPUT_CATEGORY_ATTRIBUTE_NAME);
                string inputName = XMLTools.GetRequiredStringAttribute(nodeIter.Current, INPUT_NAME_ATTRIBUTE_NAME);
                bool fromFastestLapSamePos = XMLTools.GetBoolAttribute(nodeIter.Current, INPUT_FROM_FASTEST_LAP_SAME_POS_ATTRIBUTE_NAME, false).Value;

                DataProfileManager.DataType dataType = DataProfileManager.Singleton.GetDataType(category, inputName);
                // The element text is the gauge's own input name, matching what Save writes with
                // AddNodeText. The category and name attributes identify the data type instead.
                inputs.Add(new Input(nodeIter.Current.Value, dataType, fromFastestLapSamePos));
            }
            try
            {
                // try to load thumbnailBackgroundColorSettings (may not exist in older Gauge files)
                // both properties must exist for this to be valid...
                if (!String.IsNullOrEmpty((string)XMLTools.GetAttribute(gaugeNode, THUMBNAIL_BACKGROUND_COLOR_ATTRIBUTE_NAME_PREFIX + "Transparency", "")))
                    thumbnailBackgroundColorSettings.DeSerialize(gaugeNode, THUMBNAIL_BACKGROUND_COLOR_ATTRIBUTE_NAME_PREFIX);
                else
                    thumbnailBackgroundColorSettings.SetToDefaults(DefaultThumbnailBackgroundColor);
            }
            catch
            {
                // use defaults, earlier Gauges didn't have this member
                thumbnailBackgroundColorSettings.SetToDefaults(DefaultThumbnailBackgroundColor);
            }
        }
        public virtual void Save()
        {
            XmlDocument doc = new XmlDocument();
            XmlElement gaugeNode = XMLTools.AddSubNode(doc, doc, GAUGE_NODE_NAME);
            XMLTools.AddAttribute(doc, gaugeNode, VERSION_ATTRIBUTE_NAME, version);

            // serialize base class
            base.Serialize(gaugeDir, doc, gaugeNode);

            XMLTools.AddAttribute(doc, gaugeNode, READ_ONLY_ATTRIBUTE_NAME, isReadOnly);
            XMLTools.AddAttribute(doc, gaugeNode, WIDTH_ATTRIBUTE_NAME, width);
            XMLTools.AddAttribute(doc, gaugeNode, HEIGHT_ATTRIBUTE_NAME, height);
            XMLTools.AddAttribute(doc, gaugeNode, TRANSPARENCY_ATTRIBUTE_NAME, transparency);
            XMLTools.AddAttribute(doc, gaugeNode, ROTATION_ATTRIBUTE_NAME, gaugeRotation);

            XmlElement inputsNode = XMLTools.AddSubNode(doc, gaugeNode, INPUTS_NODE_NAME);
            foreach (Input input in inputs)
            {
                XmlElement inputNode = XMLTools.AddSubNode(doc, inputsNode, INPUT_NODE_NAME);
                XMLTools.AddNodeText(doc, inputNode, input.Name);
                XMLTools.AddAttribute(doc, inputNode, INPUT_CATEGORY_ATTRIBUTE_NAME, input.Type.Category);
                XMLTools.AddAttribute(doc, inputNode, INPUT_NAME_ATTRIBUTE_NAME, input.Type.Name);
                XMLTools.AddAttribute(doc, inputNode, INPUT_FROM_FASTEST_LAP_SAME_POS_ATTRIBUTE_NAME, input.FromFastestLapSamePos);
            }
            thumbnailBackgroundColorSettings.Serialize(doc, gaugeNode, THUMBNAIL_BACKGROUND_COLOR_ATTRIBUTE_NAME_PREFIX);
            // The file always gets the version that was read, and a loaded gauge has
            // CURRENT_FILE_VERSION after any conversion.
            XMLTools.SaveDocSafely(doc, Path.Combine(gaugeDir, GaugeFilename));
        }

        public void Configure(GaugeSettings gaugeSettings, IList<DataProfile> dataLogger)
        {
            float myTransparency = 1.0f;
            // With null settings, transparency stays 1, X and Y keep their current values and no
            // input gets a mapping.
            if (gaugeSettings != null)
            {
                // get or add an InputMapping for this input
                foreach (Input input in inputs)
                {
                    // configure the input
                    InputMapping inputMapping = gaugeSettings.GetInputMapping(input.Name);
                    input.Configure(inputMapping);
                }
                // configure our location
                x = gaugeSettings.X;
                y = gaugeSettings.Y;
                myTransparency = gaugeSettings.Transparency;
            }

            base.Configure(myTransparency, inputs, dataLogger);
        }

        public Component GetComponent(IList<int> treeIndex)
        {
            // Null and an empty list both give the gauge itself. Each index goes one level deeper
            // into Children, and an out-of-range index throws.
            if (treeIndex == null)
                return this;

            Component comp = this;
            foreach (int index in treeIndex)
                comp = comp.Children[index];
            return comp;
        }
        public bool IsInputNameUnique(string inputName)
        {
            // see if we already have this input...
            foreach (Input input in inputs)
            {
                // Names are compared ignoring case, so "Speed" and "speed" count as the same
                // input.
                if (input.Name.Equals(inputName, StringComparison.CurrentCultureIgnoreCase))
                    return false;
            }
            return true;
        }
        public bool IsInputNameValid(string inputName, out string errorMessage)
        {
            // Empty and null names are rejected before the uniqueness and character checks.
            if (inputName == null || inputName.Length == 0)
            {
                errorMessage = "You must specify an input name.";
                return false;
            }

            if (!IsInputNameUnique(inputName))
            {
                errorMessage = "There is already an input named '" + inputName + "'.\nPlease enter a unique name.";
                return false;
            }

            // check for invalid characters
            // valid characters are letters, numbers, punctuation, and whitespace
            foreach (char ch in inputName)
            {
                // '<' and '>' are math symbols, not punctuation, to char.IsPunctuation, so they
                // are allowed explicitly.
                if (!char.IsLetterOrDigit(ch) && !char.IsWhiteSpace(ch) && !char.IsPunctuation(ch)
                    && ch != '<' && ch != '>')
                {
                    errorMessage = "Invalid input name '" + inputName + "'.\nAn input name may only contain letters, numbers, punctuation, and whitespace.";
                    // string is not valid
                    return false;
                }
            }

            errorMessage = null;
            return true;
        }
        public void UpdateTag()
        {
            // GaugeTag is computed from the name and position and has no setter, so the change has
            // to be announced here for bound views to refresh.
            OnPropertyChanged("GaugeTag");
        }
        #region Component overrides
        public override void CloneFrom(Component orig)
        {
            Gauge src = (Gauge)orig;
            isReadOnly = src.isReadOnly;
            isProjectGauge = src.isProjectGauge;
            gaugeDir = src.gaugeDir;
            name = src.name;
            width = src.width;
            height = src.height;
            transparency = src.transparency;
            gaugeRotation = src.gaugeRotation;
            // The color settings are cloned, not shared, so editing a clone's thumbnail color
            // leaves the source alone.
            thumbnailBackgroundColorSettings = (ColorSettings)src.thumbnailBackgroundColorSettings.Clone();
            showGuides = src.showGuides;
            // Inputs are appended to this gauge's list. An instance from CreateInstance starts
            // with none, giving a one-to-one copy.
            foreach (Input input in src.inputs)
                this.inputs.Add((Input)input.Clone());
            base.CloneFrom(orig);
        }
        public override void Configure(float transparency, IList<Input> inputs, IList<DataProfile> dataLogger)
        {
            throw new Exception("Not supported yet...");
        }
        public override Component CreateInstance()
        {
            return new Gauge();
        }
        public override void Draw(Graphics buffer, float parentX, float parentY, IList<DataProfile> dataLogger, bool useTestValues)
        {
            try
            {
                // are we drawing fully opaque and unrotated?
                if (transparency == 1 && gaugeRotation == 0)
                {
                    // then we don't need the bitmap
                    base.Draw(buffer, parentX, parentY, dataLogger, useTestValues);
                }
                else
                {
                    // we are drawing non zero rotation or partial alpha, create the temporary bitmap & graphics object
                    int gaugeWidth = (int)Math.Ceiling(Width);
                    int gaugeHeight = (int)Math.Ceiling(Height);
                    // The offscreen bitmap is reused across frames and rebuilt only when the
                    // rounded-up size changes. For example, widths 200.2 and 200.9 both give 201
                    // px and share one bitmap.
                    if (bitmap == null || bitmap.Width != gaugeWidth || bitmap.Height != gaugeHeight)
                    {
                        if (bitmap != null)
                        {
                            bitmap.Dispose();
                            bitmap = null;
                        }
                        bitmap = new Bitmap(gaugeWidth, gaugeHeight, PixelFormat.Format32bppPArgb);
                        bitmap.SetResolution(96, 96);
                    }

                    // imageAttrTransparency starts at -1, outside any transparency in use, so the
                    // first non-opaque draw always builds the attributes. After that they are
                    // rebuilt only when transparency changes.
                    if (imageAttributes == null || imageAttrTransparency != transparency)
                    {
                        if (imageAttributes != null)
                        {
                            imageAttributes.Dispose();
                            imageAttributes = null;
                        }
                        imageAttributes = MakeImageAttributes(transparency);
                        imageAttrTransparency = transparency;
                    }

                    // draw the child components at the specified parent offsets
                    float gaugeX = parentX + X;
                    float gaugeY = parentY + Y;

                    using (Graphics g = Graphics.FromImage(bitmap))
                    {
                        ImageManager.SetGraphicsOptions(g);
                        // clear to transparent
                        g.Clear(Color.Transparent);
                        // The negated gauge position is passed as the parent offset, and the
                        // bitmap is then placed back at gaugeX, gaugeY in the real buffer.
                        base.Draw(g, -gaugeX, -gaugeY, dataLogger, useTestValues);
                    }

                    if (gaugeRotation == 0)
                    {
                        // blend the bitmap into the buffer -- no rotation
                        DrawImage(buffer, bitmap, imageAttributes, gaugeX, gaugeY, gaugeWidth, gaugeHeight);
                    }
                    else
                    {
                        // blend the bitmap into the buffer -- rotation
                        float centerX = width / 2;
                        float centerY = height / 2;
                        // The image is placed by its center and rotated about its own center. For
                        // example, a 200x100 gauge at (10,20) is centered at (110,70) and pivots
                        // on bitmap point (100,50).
                        DrawRotatedImage(buffer, bitmap, imageAttributes, gaugeX + centerX, gaugeY + centerY, false, centerX, centerY, 1.0, 1.0, gaugeRotation);
                    }
                }
            }
            catch (OutOfMemoryException)
            {
                Trace.WriteLine("OutOfMemoryException in Gauge.Draw(). Width = [" + Width + "], Height = [" + Height + "]");
                // The frame is skipped rather than rethrown. Waiting for pending finalizers lets
                // GDI+ bitmaps that are already unreachable be released before the next draw.
                GC.WaitForPendingFinalizers();
            }
        }
        public override void SetDefaults()
        {
            base.SetDefaults();
            width = DEFAULT_GAUGE_WIDTH;
            height = DEFAULT_GAUGE_HEIGHT;
            transparency = 1.0f;
            gaugeRotation = 0;
        }
        protected override void GetPropertyGroups(List<WelriRa.Property.PropertyGroup> propertyGroups)
        {
            base.GetPropertyGroups(propertyGroups);

            PropertyGroup gaugeSettings = new PropertyGroup("Gauge Settings");
            propertyGroups.Add(gaugeSettings);
            // The lower bound keeps the size above zero, since drawing builds a bitmap of at least
            // 1 px from it.
            gaugeSettings.Properties.Add(new FloatProperty("Width", "Width", 0.000001f, 2000f, 1));
            gaugeSettings.Properties.Add(new FloatProperty("Height", "Height", 0.000001f, 2000f, 1));
            gaugeSettings.Properties.Add(new FloatProperty("GaugeRotation", "Rotation", Component.MinAngleValue, Component.MaxAngleValue, 1));
        }

        #endregion

        public void GenerateThumbnail(int size, out BitmapSource bitmapSource, out MemoryStream memoryStream)
        {
            GenerateThumbnail(null, null, size, out bitmapSource, out memoryStream);
        }
        public void GenerateThumbnail(out BitmapSource bitmapSource, out MemoryStream memoryStream)
        {
            GenerateThumbnail(null, null, 0, out bitmapSource, out memoryStream);
        }
        public void GenerateThumbnail(GaugeSettings gaugeSettings, IList<DataProfile> dataLogger,
                                        out BitmapSource bitmapSource, out MemoryStream memoryStream)
        {
            GenerateThumbnail(gaugeSettings, dataLogger, 0, out bitmapSource, out memoryStream);
        }
        public void GenerateThumbnail(GaugeSettings gaugeSettings, IList<DataProfile> dataLogger, int size,
                                        out BitmapSource bitmapSource, out MemoryStream memoryStream)
        {
            bitmapSource = null;
            memoryStream = null;

            // clone this gauge -- so we don't screw up the real thing
            using (Gauge thumbnailGauge = (Gauge)this.Clone())
            {
                // create an image that contains the entire gauge
                using (Bitmap bitmap = new Bitmap((int)Math.Ceiling(thumbnailGauge.width), (int)Math.Ceiling(thumbnailGauge.height), PixelFormat.Format32bppPArgb))
                {
                    bitmap.SetResolution(96, 96);
                    thumbnailGauge.Configure(gaugeSettings, dataLogger);
                    using (Graphics g = Graphics.FromImage(bitmap))
                    {
                        ImageManager.SetGraphicsOptions(g);
                        thumbnailGauge.Draw(g, 0, 0, dataLogger, true);
                        // draw adorners as necessary
                        if (thumbnailGauge.showGuides)
                            thumbnailGauge.DrawGuides(g, 0, 0);
                    }
                    // is no resize is requested?
                    if (size == 0)
                    {
                        // write to memory stream in PNG format
                        memoryStream = new MemoryStream();
                        bitmap.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Png);
                        // BitmapFrame decodes from the stream, so the stream is handed back to the
                        // caller instead of being disposed here.
                        bitmapSource = BitmapFrame.Create(memoryStream);
                        return;
                    }
                    // need to resize down to size
                    float scaleFactor = 1.0F;
                    float offsetX = 0.0F;
                    float offsetY = 0.0F;
                    if (thumbnailGauge.width >= thumbnailGauge.height)
                    {
                        // wider than tall (or square) -- scale down to fit in thumbnail size
                        scaleFactor = scaleFactor = (size / thumbnailGauge.width);
                        if (thumbnailGauge.width != thumbnailGauge.height)
                        {
                            // width > height -- center the thumbnail vertically
                            offsetY = (size - (thumbnailGauge.height * scaleFactor)) / 2;
                        }
                    }
                    else
                    {
                        // taller than wide -- scale down to fit in thumbnail size
                        scaleFactor = scaleFactor = (size / thumbnailGauge.height);

                        // center the thumbnail horizontally
                        offsetX = (size - (thumbnailGauge.width * scaleFactor)) / 2;
                    }

                    using (Bitmap scaledBitmap = new Bitmap(size, size, PixelFormat.Format32bppPArgb))
                    {
                        scaledBitmap.SetResolution(96, 96);

                        using (Graphics g = Graphics.FromImage(scaledBitmap))
                        {
                            ImageManager.SetGraphicsOptions(g);

                            // draw the background color
                            using (System.Drawing.SolidBrush brush = new System.Drawing.SolidBrush(thumbnailGauge.thumbnailBackgroundColorSettings.Color))
                            {
                                // The fill extends 2 px past each edge so smoothing from the
                                // graphics options leaves no unfilled rim.
                                g.FillRectangle(brush, -2, -2, size + 4, size + 4);
                            }
                            // mirror the gauge if it doesn't fit in the thumbnail area
                            ImageAttributes imageAttributes = new ImageAttributes();
                            // The wrap mode decides which pixels are sampled past the bitmap's
                            // edge while it is scaled down.
                            imageAttributes.SetWrapMode(System.Drawing.Drawing2D.WrapMode.TileFlipXY);

                            // draw the gauge into the scaledBitmap
                            float gaugeWidth = thumbnailGauge.width * scaleFactor;
                            float gaugeHeight = thumbnailGauge.height * scaleFactor;
                            DrawImage(g, bitmap, imageAttributes, offsetX, offsetY, gaugeWidth, gaugeHeight);
                        }
                        // write to memory stream in PNG format
                        memoryStream = new MemoryStream();
                        scaledBitmap.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Png);
                        bitmapSource = BitmapFrame.Create(memoryStream);
                    }
                }
            }
        }
        #region Properties
        [Obfuscation(Exclude = true)]
        public override string XmlNodeName
        {
            get { return WelriRa.Properties.Resources.Gauge_XmlNodeName; }
        }
        [Obfuscation(Exclude = true)]
        public override string Description
        {
            get { return WelriRa.Properties.Resources.Gauge_Description; }
        }
        [Obfuscation(Exclude = true)]
        public float Transparency
        {
            get { return transparency; }
            set { transparency = value; }
        }
        [Obfuscation(Exclude = true)]
        public float GaugeRotation
        {
            get { return gaugeRotation; }
            set { gaugeRotation = value; }
        }
        [Obfuscation(Exclude = true)]
        public bool IsReadOnly
        {
            get { return isReadOnly; }
            set { isReadOnly = value; }
        }
        [Obfuscation(Exclude = true)]
        public bool IsProjectGauge
        {
            get { return isProjectGauge; }
            set { isProjectGauge = value; }
        }
        [Obfuscation(Exclude = true)]
        public string GaugeDir
        {
            get { return gaugeDir; }
            set { gaugeDir = value; }
        }
        [Obfuscation(Exclude = true)]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        [Obfuscation(Exclude = true)]
        public string GaugeTag
        {
            // Changes to Name, Left or Top reach bindings only through UpdateTag.
            get { return name + " (" + Left + "," + Top + ")"; }
        }
        [Obfuscation(Exclude = true)]
        public bool ShowGuides
        {
            get { return showGuides; }
            set { showGuides = value; }
        }
        [Obfuscation(Exclude = true)]
        public ObservableCollection<Input> Inputs
        {
            get { return inputs; }
        }
        [Obfuscation(Exclude = true)]
        public Brush ThumbnailBackgroundBrush
        {
            get
            {
                // Each channel is cast to a byte for the WPF color.
                SolidColorBrush brush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(
                    (byte)thumbnailBackgroundColorSettings.Alpha, (byte)thumbnailBackgroundColorSettings.Red, (byte)thumbnailBackgroundColorSettings.Green, (byte)thumbnailBackgroundColorSettings.Blue));
                // The brush is made new on every get and frozen, so it can be shared with the WPF
                // render thread and carries no change tracking.
                if (brush.CanFreeze)
                    brush.Freeze();
                return brush;
            }
        }
        [Obfuscation(Exclude = true)]
        public ColorSettings ThumbnailBackgroundColorSettings
        {
            get { return thumbnailBackgroundColorSettings; }
        }
        #endregion
    }
}
