using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.XPath;
using WelriRa.Property;

namespace WelriRa {
    public class GaugeImage : Component, IDisposable {
        private const string TRANSPARENCY_ATTRIBUTE_NAME = "transparency";
        private const string SRC_ATTRIBUTE_NAME = "src";
        private const string WIDTH_ATTRIBUTE_NAME = "width";
        private const string HEIGHT_ATTRIBUTE_NAME = "height";

        private bool disposed;

        /// <summary>
        /// Stays -1 until SetDefaults or DeSerialize assigns a real value.
        /// </summary>
        private float transparency = -1;
        private String src = null;
        private Bitmap image = null;
        private ImageAttributes imageAttributes = null;

        public GaugeImage () {
        }

        ~GaugeImage () {
            Dispose( false );
        }

        public void Dispose () {
            Dispose( true );
            GC.SuppressFinalize( this );
        }

        /**
         * Dispose of this object's resources.
         */
        protected override void Dispose ( bool disposing ) {
            // The base is disposed on every call, even a repeated one, and disposed is set even
            // when called from the finalizer.
            base.Dispose( disposing );
            // Check to see if Dispose has already been called.
            if ( !this.disposed ) {
                // If disposing equals true, dispose all managed
                // and unmanaged resources.
                if ( disposing ) {
                    // Dispose managed resources.
                    if ( null != this.image ) {
                        image.Dispose();
                    }
                    if ( null != this.imageAttributes ) {
                        imageAttributes.Dispose();
                    }
                }
            }
            disposed = true;
        }

        /*
          Properties
         */

        /**
         * Get the help topic to show for this component's properties.
         */
        [Obfuscation( Exclude = true )]
        public override String PropertiesHelpTopic {
            get {
                return Properties.Resources.GaugeImage_PropertiesHelpTopic;
            }
        }

        /**
         * Get this component's friendly name.
         */
        [Obfuscation( Exclude = true )]
        public override string FriendlyName {
            get {
                return Properties.Resources.GaugeImage_FriendlyName;
            }
        }

        /*
          Methods
         */
        /**
         * Deserialize from XML.
         *
         * gaugeDir can be null for resources, and is only needed by
         * GaugeImage and subclasses.
         */
        public override void DeSerialize ( string gaugeDir, XPathNavigator componentNode ) {
            base.DeSerialize( gaugeDir, componentNode );
            // A missing width or height reads as -1, meaning "not set". Configure later replaces
            // it with 50 when there is no image.
            this.transparency =
                XMLTools.GetRequiredFloatAttribute( componentNode, TRANSPARENCY_ATTRIBUTE_NAME );
            this.src =
                XMLTools.GetRequiredStringAttribute( componentNode, SRC_ATTRIBUTE_NAME );
            this.width =
                ((float)XMLTools.GetFloatAttribute(
                     componentNode, WIDTH_ATTRIBUTE_NAME, -1 ));
            this.height =
                XMLTools.GetFloatAttribute(
                    componentNode, HEIGHT_ATTRIBUTE_NAME, -1 ).Value;
            // Serialize writes a null src as an empty string, so an empty value is read back as
            // null to keep the round trip stable.
            if ( this.src.Length == 0 ) {
                this.src = null;
            }
        }

        /**
         * Serialize to XML.
         *
         * gaugeDir can be null for resources, and is only needed by
         * GaugeImage and subclasses.
         */
        public override void Serialize (
                String gaugeDir, XmlDocument xmlDoc,
                XmlNode componentNode ) {
            base.Serialize( gaugeDir, xmlDoc, componentNode );
            XMLTools.AddAttribute( xmlDoc, componentNode,
                                   TRANSPARENCY_ATTRIBUTE_NAME,
                                   this.transparency );
            XMLTools.AddAttribute( xmlDoc, componentNode,
                                   SRC_ATTRIBUTE_NAME,
                                   this.src == null ? "" : this.src );
            XMLTools.AddAttribute( xmlDoc, componentNode,
                                   WIDTH_ATTRIBUTE_NAME, width );
            XMLTools.AddAttribute( xmlDoc, componentNode,
                                   HEIGHT_ATTRIBUTE_NAME, height );
        }

        /**
         * Copy all properties on this from given.
         * Subclasses must override this.
         */
        public override void CloneFrom ( Component orig ) {
            // This throws InvalidCastException unless orig is a GaugeImage. Only settings are
            // copied, not the bitmap, so Configure must run before this draws.
            GaugeImage source = (GaugeImage)orig;
            this.transparency = source.transparency;
            this.src = source.src;
            this.width = source.width;
            this.height = source.height;
            base.CloneFrom( orig );
        }

        /**
         * Configure to the current preferences.
         *
         * Called after deserializing, after cloning, and after the
         * user has changed any settings at end of wizard before OK is clicked.
         */
        public override void Configure ( float transparency,
                                         IList<Input> inputs,
                                         IList<DataProfile> dataLogger ) {
            // The old bitmap and attributes are released before new ones are built, because
            // Configure can run many times on one instance.
            if ( this.image != null ) {
                // Subclasses apparently linger around waiting longer
                // than predicted for the GC to run, so release the
                // Bitmap now.
                image.Dispose();
                image = null;
            }
            if ( this.imageAttributes != null ) {
                // Dispose of old one first.
                imageAttributes.Dispose();
                imageAttributes = null;
            }
            if ( this.src != null ) {
                // The effective opacity is this gauge's own value times the overlay's. For
                // example, 0.5 × 0.8 gives 0.4.
                this.imageAttributes =
                    MakeImageAttributes( this.transparency * transparency );
                Bitmap tmpImage = null;
                try {
                    String gaugeDir = GetGaugeDir();
                    OpenGaugeImageFile( ref tmpImage, gaugeDir, src );
                    // The image is pre-scaled once here so Draw does not resample it every frame.
                    // Fractional sizes round up, so 100.2 × 50 becomes 101 × 50 pixels. A size
                    // below 1 makes this constructor throw, which lands in the catch.
                    image = new Bitmap(
                        (int)Math.Ceiling((Double)this.Width),
                        (int)Math.Ceiling((Double)this.Height),
                        PixelFormat.Format32bppPArgb);
                    image.SetResolution( 96f, 96f );
                    using ( Graphics graphics = Graphics.FromImage(image) ) {
                        ImageManager.SetGraphicsOptions( graphics );
                        ImageAttributes wrap = new ImageAttributes();
                        // Mirrored tiling gives the resampler real edge pixels to blend with at
                        // the borders, instead of empty space.
                        wrap.SetWrapMode( WrapMode.TileFlipXY );
                        DrawImage ( graphics, tmpImage, wrap,
                                    0, 0, this.Width, this.Height );
                    }
                } catch ( Exception ) {
                    // OpenGaugeImageFile can throw almost anything.
                    // Use static gauge if open fails.
                    src = null;
                } finally {
                    // Release the image loaded to copy from.
                    if ( null != tmpImage ) {
                        tmpImage.Dispose();
                        tmpImage = null;
                    }
                }
            }
            // Image was not loadable, but width or height might have been
            // changed since gauge was loaded, so reset those
            if ( src == null ) {
                // A 50 × 50 fallback keeps an image-less gauge at a usable size in the editor.
                if (this.width < 0) {
                    this.width = 50;
                }
                if (this.height < 0) {
                    this.height = 50;
                }
            }
            // Called last so the base sees the final width and height.
            base.Configure( transparency, inputs, dataLogger );
        }

        /**
         * Create an instance while deserializing.
         */
        public override Component CreateInstance () {
            return new GaugeImage();
        }

        /**
         * Draw this on the given device.
         *
         * This is expected to clear the part of the buffer this
         * Component uses.
         * parentX and parentY are the upper-left position on the device
         * that this's x and y are relative to.
         */
        public override void Draw ( Graphics buffer, float parentX, float parentY,
                                    IList<DataProfile> dataLogger,
                                    bool useTestValues ) {
            if ( src != null && image != null ) {
                // The bitmap was already scaled to width × height in Configure. Transparency comes
                // from imageAttributes.
                DrawImage ( buffer, image, imageAttributes,
                            parentX + this.x, parentY + this.y,
                            this.width, this.height );
            }
            // Base drawing happens after the image, so it appears on top of it.
            base.Draw( buffer, parentX, parentY, dataLogger, useTestValues );
        }

        /**
         * Set the defaults for this Component.
         */
        public override void SetDefaults () {
            base.SetDefaults();
            this.transparency = 1;
        }

        /**
         * Add special subclass properties.
         */
        protected override void GetPropertyGroups(
                List<PropertyGroup> propertyGroups ) {
            base.GetPropertyGroups( propertyGroups );
            PropertyGroup propertyGroup =
                new PropertyGroup( "Image Settings" );
            propertyGroups.Add( propertyGroup );
            // The quoted names refer to this class's properties. They must match the names raised
            // by OnPropertyChanged in ImageFile.
            ImageProperty p = new ImageProperty(
                "ImageFile", "Image File", this.GetGaugeDir(),
                this, null, "Transparency",
                "Width", "Height", "HasImage" );
            propertyGroup.Properties.Add( p );
        }

        /**
         * Override in subclasses to return the xml node name to deserialize.
         */
        [Obfuscation( Exclude = true )]
        public override string XmlNodeName {
            get {
                return Properties.Resources.GaugeImage_XmlNodeName;
            }
        }

        /**
         * Get a one-line description of this Component.
         */
        [Obfuscation( Exclude = true )]
        public override String Description {
            get {
                return Properties.Resources.GaugeImage_Description;
            }
        }

        /**
         * Indicates if the Component has all the required settings in order
         * to do its thing.
         */
        [Obfuscation( Exclude = true )]
        public override bool HasValidSettings {
            get {
                // Valid only while a bitmap is loaded; the file name alone is not enough.
                return HasImage;
            }
        }

        /*
          Getters and Setters
         */

        [Obfuscation( Exclude = true )]
        public float Transparency {
            get {
                return this.transparency;
            }
            set {
                this.transparency = value;
            }
        }
        [Obfuscation( Exclude = true )]
        public string ImageFile {
            get {
                return this.src;
            }
            set {
                // Choosing the same file again returns early and keeps the current width and
                // height.
                if ( this.src == value ) {
                    return;
                }

                try {
                    Bitmap tmpImage = null;
                    if ( value != null && value.Length != 0 ) {
                        OpenGaugeImageFile( ref tmpImage, null, value );
                    }
                    // Nothing changes until the file has opened. If opening throws, the previous
                    // src, image and size stay in place and only a message is shown.
                    this.src = value;
                    if ( this.image != null ) {
                        this.image.Dispose();
                    }
                    // The unscaled bitmap is kept until the next Configure replaces it with a
                    // scaled copy. Width and height take its pixel size.
                    this.image = tmpImage;
                    if ( this.image != null ) {
                        this.width = image.Width;
                        this.height = image.Height;
                    } else {
                        // An empty or null value clears the image. The size goes back to -1, so
                        // Configure will apply the 50 fallback.
                        this.src = null;
                        this.width = -1;
                        this.height = -1;
                    }
                    // These three notices let the property editor refresh the fields that depend
                    // on the image.
                    OnPropertyChanged( "HasImage" );
                    OnPropertyChanged( "Width" );
                    OnPropertyChanged( "Height" );
                } catch ( Exception e ) {
                    System.Windows.MessageBox.Show( e.Message );
                }
            }
        }
        [Obfuscation( Exclude = true )]
        public bool HasImage {
            get {
                return image != null;
            }
        }
    }
}
