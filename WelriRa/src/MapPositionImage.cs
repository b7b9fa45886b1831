/*
 * Draws a marker image over a parent map component at a position read from logged data, turned by
 * a logged heading. DeSerialize and Serialize move the transparency, src and optional width and
 * height attributes to and from gauge XML. Configure has to run before Draw: it loads the file
 * named by src, draws it at the display size into a premultiplied 32-bit bitmap and builds the
 * image attributes that Draw uses. Draw falls back to the map's centre when the X/Y inputs are not
 * hooked up or the position lookup fails. The bitmap and attributes belong to this component and
 * are released by Dispose or by the next Configure.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml.XPath;
using System.Xml;
using System.Reflection;
using System.Collections;
using System.IO;
using WelriRa.Property;
using System.Windows;
using System.Drawing.Imaging;
using static WelriRa.XMLTools;

namespace WelriRa
{
    /// <summary>
    /// Only a MapComponent may be the parent: CanBeChildOf checks the parent's type, and Configure
    /// and Draw cast parent to it.
    /// </summary>
    class MapPositionImage : ComponentWithInputs, IDisposable
    {
        /// <summary>
        /// These values index both inputNames and the component's Inputs list, so the order X, Y,
        /// Heading has to match in both.
        /// </summary>
        enum INPUT_INDICES
        {
            X_INPUT_INDEX = 0,
            Y_INPUT_INDEX = 1,
            HEADING_INPUT_INDEX = 2,
        }

        private const string TRANSPARENCY_ATTRIBUTE_NAME = "transparency";
        private const string SRC_ATTRIBUTE_NAME = "src";
        private const string WIDTH_ATTRIBUTE_NAME = "width";
        private const string HEIGHT_ATTRIBUTE_NAME = "height";

        /// <summary>
        /// Shared by all instances and filled once by the static constructor; InputNames returns
        /// this array itself.
        /// </summary>
        private static string[] inputNames;
    
        private bool disposed;
        /// <summary>
        /// Stays -1 until DeSerialize, SetDefaults, CloneFrom or the Transparency setter gives it a
        /// value. Configure multiplies it by the transparency passed in.
        /// </summary>
        private float transparency = -1f;

        private string src;
        private Bitmap image;
        private ImageAttributes imageAttributes;
        /// <summary>
        /// -1 means no display size is set, and Configure then takes the loaded file's pixel width
        /// or height instead.
        /// </summary>
        private float imageWidth = -1f;
        private float imageHeight = -1f;

        static MapPositionImage()
        {
            inputNames = new string[3];
            inputNames[(int)INPUT_INDICES.X_INPUT_INDEX] = "X";
            inputNames[(int)INPUT_INDICES.Y_INPUT_INDEX] = "Y";
            inputNames[(int)INPUT_INDICES.HEADING_INPUT_INDEX] = "Heading";
        }

        public MapPositionImage()
        {
        }

        /// <summary>
        /// The finalizer passes false, so the bitmap and attributes are not touched on this path.
        /// </summary>
        ~MapPositionImage()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Calls the base first, then releases the bitmap and attributes only when called through
        /// Dispose. The disposed flag makes a second call do nothing for this class.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (!disposed)
            {
                if (disposing)
                {
                    if (image != null)
                    {
                        image.Dispose();
                    }
                    if (imageAttributes != null)
                    {
                        imageAttributes.Dispose();
                    }
                }
                disposed = true;
            }
        }

        [Obfuscation(Exclude = true)]
        public override string PropertiesHelpTopic
        {
            get
            {
                return Properties.Resources.MapPositionImage_PropertiesHelpTopic;
            }
        }

        [Obfuscation(Exclude = true)]
        public override string FriendlyName
        {
            get
            {
                return Properties.Resources.MapPositionImage_FriendlyName;
            }
        }

        public override void DeSerialize(string gaugeDir, XPathNavigator componentNode)
        {
            base.DeSerialize(gaugeDir, componentNode);
            transparency = GetRequiredFloatAttribute(componentNode, TRANSPARENCY_ATTRIBUTE_NAME);
            // Width and height are optional. A missing attribute gives -1, which Configure reads
            // as "use the image's own size".
            imageWidth = GetFloatAttribute(componentNode, WIDTH_ATTRIBUTE_NAME, -1).Value;
            imageHeight = GetFloatAttribute(componentNode, HEIGHT_ATTRIBUTE_NAME, -1).Value;
            src = GetRequiredStringAttribute(componentNode, SRC_ATTRIBUTE_NAME);
            // An empty src is stored as null, which Configure and Draw treat as having no image.
            if (src.Length == 0)
            {
                src = null;
            }
        }

        public override void Serialize(string gaugeDir, XmlDocument xmlDoc, XmlNode componentNode)
        {
            base.Serialize(gaugeDir, xmlDoc, componentNode);
            AddAttribute(xmlDoc, componentNode, TRANSPARENCY_ATTRIBUTE_NAME, transparency);
            AddAttribute(xmlDoc, componentNode, WIDTH_ATTRIBUTE_NAME, imageWidth);
            AddAttribute(xmlDoc, componentNode, HEIGHT_ATTRIBUTE_NAME, imageHeight);
            AddAttribute(xmlDoc, componentNode, SRC_ATTRIBUTE_NAME, src);
        }

        public override void CloneFrom(Component orig)
        {
            // Copies only the settings, not the loaded bitmap, so the clone has no image until its
            // own Configure runs. The cast throws if orig is some other component type.
            MapPositionImage source = (MapPositionImage)orig;
            transparency = source.transparency;
            imageWidth = source.imageWidth;
            imageHeight = source.imageHeight;
            src = source.src;
            base.CloneFrom(orig);
        }

        public override void Configure(float transparency, IList<Input> inputs, IList<DataProfile> dataLogger)
        {
            // Releases the bitmap and attributes from any earlier Configure before building new
            // ones, so repeated calls do not keep the old objects alive.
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

            // Because 'as' is used, any MapComponent, including a derived type, passes here. Any
            // other parent is an error.
            MapComponent map = parent as MapComponent;
            if (map == null)
            {
                throw new Exception("A Map Position Image may only exist as a child of a MapGauge.");
            }
            // The component takes the whole map's size, so its bounds match the map it sits on.
            width = map.Width;
            height = map.Height;

            if (src != null)
            {
                // The component's own transparency is multiplied by the transparency passed in.
                // For example, 0.5 × 0.8 gives 0.4.
                imageAttributes = MakeImageAttributes(this.transparency * transparency);                
                Bitmap origImage = null;

                try
                {
                    string gaugeDir = GetGaugeDir();
                    OpenGaugeImageFile(ref origImage, gaugeDir, src);
                    // A size missing from the gauge file falls back to the file's own pixel size.
                    if (imageWidth < 0)
                    {
                        imageWidth = origImage.Width;
                    }
                    if (imageHeight < 0)
                    {
                        imageHeight = origImage.Height;
                    }
                    // The target bitmap is rounded up to whole pixels, so a width of 40.3 gives 41
                    // columns. It uses premultiplied ARGB at 96 DPI.
                    image = new Bitmap((int)Math.Ceiling(imageWidth), (int)Math.Ceiling(imageHeight), PixelFormat.Format32bppPArgb);
                    image.SetResolution(96, 96);

                    using (Graphics imageGraphics = Graphics.FromImage(image))
                    {
                        ImageManager.SetGraphicsOptions(imageGraphics);
                        ImageAttributes attr = new ImageAttributes();
                        // TileFlipXY mirrors the source at its edges during the scaled draw, which
                        // keeps the borders from fading into transparency.
                        attr.SetWrapMode(System.Drawing.Drawing2D.WrapMode.TileFlipXY);
                        DrawImage(imageGraphics, origImage, attr, 0, 0, imageWidth, imageHeight);
                    }
                }
                catch (Exception)
                {
                    // couldn't find or load the file so don't draw the image at all
                    src = null;
                }
                finally
                {
                    // The loaded file image serves only as the source for the scaled copy, so it
                    // is released whether or not loading succeeded.
                    if (origImage != null)
                    {
                        origImage.Dispose();
                        origImage = null;
                    }
                }
            }
            base.Configure(transparency, inputs, dataLogger);
        }

        public override Component CreateInstance()
        {
            return new MapPositionImage();
        }

        /// <summary>
        /// The position comes from logged data only when a logger is given and both this
        /// component's X/Y inputs and the map's inputs are hooked up. In every other case, and also
        /// when the X input has no data file (index -1) or the lookup throws, the marker sits at
        /// the map's centre: (100, 75) on a 200 by 150 map. The map's image resolves the position
        /// from the data file that the X input selects. The heading stays 0 unless the logged
        /// branch runs.
        /// </summary>
        public override void Draw(Graphics buffer, float parentX, float parentY, IList<DataProfile> dataLogger, bool useTestValues)
        {
            MapComponent mapParent = (MapComponent)parent;
            PointF pt;

            float heading = 0;

            if (dataLogger != null && HasHookedUpXYInputs && mapParent.HasHookedUpInputs)
            {
                int dataFileIndex = GetDataFileIndex((int)INPUT_INDICES.X_INPUT_INDEX);
                if (dataFileIndex == -1)
                {
                    pt = new PointF(mapParent.Width / 2, mapParent.Height / 2);
                }
                else
                {
                    try
                    {
                        pt = mapParent.mapImage.GetCurrentPosXY(dataLogger[dataFileIndex]);
                    }
                    catch (Exception)
                    {
                        pt = new PointF(mapParent.Width / 2, mapParent.Height / 2);
                    }
                }

                // The heading is read from the logger even when the position has fallen back to
                // the centre.
                heading = (float)GetLoggerValue((int)INPUT_INDICES.HEADING_INPUT_INDEX, dataLogger);
            }
            else
            {
                pt = new PointF(mapParent.Width / 2, mapParent.Height / 2);
            }
            // Nothing is drawn without both a source path and a loaded bitmap, but the base Draw
            // still runs. With the Y flip, a pt.Y of 50 on a map 200 high lands 150 below the
            // map's top. Half the image width and height are handed to DrawRotatedImage together
            // with the heading.
            if (src != null && image != null)
            {
                // the map's y axis runs upwards, so flip the position into buffer coordinates
                DrawRotatedImage(buffer, image, imageAttributes, parentX + x + pt.X, parentY + y + (mapParent.Height - pt.Y), imageWidth, imageHeight, false, imageWidth / 2f, imageHeight / 2f, 1.0, 1.0, heading);
            }
            base.Draw(buffer, parentX, parentY, dataLogger, useTestValues);
        }

        public override void SetDefaults()
        {
            base.SetDefaults();
            // A new component starts fully opaque, with no image and with the size left at -1.
            transparency = 1;
        }

        public override bool CanBeChildOf(Component parentComponent, out string errorMessage)
        {
            // Compares exact types, so only MapComponent itself qualifies here, not a class
            // derived from it.
            if (parentComponent.GetType() != typeof(MapComponent))
            {
                errorMessage = "A Map Position Image component can only exist as a child of a Map component.";
                return false;
            }
            errorMessage = null;
            return true;
        }

        protected override void GetPropertyGroups(List<PropertyGroup> propertyGroups)
        {
            base.GetPropertyGroups(propertyGroups);

            PropertyGroup group = new PropertyGroup("Image Settings");
            propertyGroups.Add(group);
            // The trailing strings name this class's Transparency, ImageWidth, ImageHeight and
            // HasImage properties, so they have to stay in step with those names.
            group.Properties.Add(new ImageProperty("ImageFile", "Image File", GetGaugeDir(), this, null, "Transparency", "ImageWidth", "ImageHeight", "HasImage"));
        }

        public override void ResizeToRect(RectangleF rect, double deltaRatioWidth, double deltaRatioHeight, double deltaCombinedRatio)
        {
            // The base resizes the bounds first. The display size is then scaled by the separate
            // width and height ratios, so 100 × 0.5 gives 50, with a floor of 0.000001 that keeps
            // it positive.
            base.ResizeToRect(rect, deltaRatioWidth, deltaRatioHeight, deltaCombinedRatio);

            // resize the image
            imageWidth = (float)Math.Max(0.000001f, imageWidth * deltaRatioWidth);
            imageHeight = (float)Math.Max(0.000001f, imageHeight * deltaRatioHeight);
        }

        /// <summary>
        /// Every input except the heading needs a non-empty name, a data file index other than -1,
        /// and either a column index or a column name. The heading may be left unhooked. A null
        /// list fails, while an empty list passes because the loop has nothing to check.
        /// </summary>
        private bool HasHookedUpXYInputs
        {
            get
            {
                if (Inputs == null)
                {
                    return false;
                }
                for (int i = 0; i < Inputs.Count; i++)
                {
                    if (i != (int)INPUT_INDICES.HEADING_INPUT_INDEX)
                    {
                        Input input = Inputs[i];
                        if (input == null || input.Name == null || input.Name.Length == 0
                            || input.DataFileIndex == -1 || (input.DataColumnIndex == -1 && input.DataColumnName == null))
                        {
                            return false;
                        }
                    }
                }

                return true;
            }
        }

        public override IList<string> InputNames
        {
            get
            {
                return inputNames;
            }
        }

        [Obfuscation(Exclude = true)]
        public override string XmlNodeName
        {
            get
            {
                return Properties.Resources.MapPositionImage_XmlNodeName;
            }
        }

        [Obfuscation(Exclude = true)]
        public override string Description
        {
            get
            {
                return Properties.Resources.MapPositionImage_Description;
            }
        }

        [Obfuscation(Exclude = true)]
        public override bool HasValidSettings
        {
            get
            {
                // Requires both hooked-up inputs and a loaded image. The non-short-circuit &
                // evaluates both sides every time.
                return HasValidInputs & HasImage;
            }
        }

        [Obfuscation(Exclude = true)]
        public float Transparency
        {
            get
            {
                return transparency;
            }
            set
            {
                transparency = value;
            }
        }

        /// <summary>
        /// Path to the image file name.  Can be fully qualified or relative.
        /// If this is set, images will be loaded.
        /// </summary>
        [Obfuscation(Exclude = true)]
        public string ImageFile
        {
            get
            {
                return src;
            }
            // Loads the new file with a null gauge directory, keeps that bitmap as loaded and
            // takes its pixel size as the display size. A null or empty value, or a load that
            // gives no bitmap, clears src and resets both sizes to -1. If loading throws, the
            // message is shown and src, image and the sizes keep their earlier values, because
            // they are only changed after the load.
            set
            {
                try
                {
                    Bitmap origImage = null;
                    if (value != null && value.Length != 0)
                    {
                        OpenGaugeImageFile(ref origImage, null, value);
                    }
                    src = value;
                    if (image != null)
                    {
                        image.Dispose();
                    }
                    image = origImage;
                    if (image != null)
                    {
                        imageWidth = image.Width;
                        imageHeight = image.Height;
                    }
                    else
                    {
                        src = null;
                        imageWidth = -1f;
                        imageHeight = -1f;
                    }
                    OnPropertyChanged("HasImage");
                    OnPropertyChanged("NeedleImage");
                    OnPropertyChanged("ImageWidth");
                    OnPropertyChanged("ImageHeight");
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show(ex.Message);
                }
            }
        }

        [Obfuscation(Exclude = true)]
        public bool HasImage
        {
            get
            {
                // True only while a bitmap is held. Each Configure clears it first and may then
                // set it again, and the ImageFile setter also sets it.
                return image != null;
            }
        }

        /// <summary>
        /// Width of the image when displayed
        /// </summary>
        [Obfuscation(Exclude = true)]
        public float ImageWidth
        {
            get
            {
                return imageWidth;
            }
            set
            {
                // Draw uses the new value at once, but the bitmap keeps the pixel size it was
                // built at until the next Configure.
                imageWidth = value;
            }
        }

        /// <summary>
        /// Height of the image when displayed
        /// </summary>
        [Obfuscation(Exclude = true)]
        public float ImageHeight
        {
            get
            {
                return imageHeight;
            }
            set
            {
                imageHeight = value;
            }
        }
    }
}
