/*
 * Draws one decimal digit of an input value by choosing one of ten images, one per digit. Settings
 * and the ten image paths come from DeSerialize, SetDefaults, CloneFrom or the property setters.
 * Configure then loads each path, redraws it into a bitmap of the component's size and builds the
 * shared ImageAttributes. Draw picks the image for the current value and skips drawing while those
 * attributes are null, which happens whenever any digit image is missing. A width or height of -1
 * means the size should be taken from the first image Configure loads.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows;
using System.Xml;
using System.Xml.XPath;

using WelriRa.Properties;
using WelriRa.Property;

using System.Diagnostics.CodeAnalysis;

namespace WelriRa {
	/// <summary>
	/// A component that draws a single digit of its input value using one image per digit.
	/// </summary>
	[SuppressMessage( "Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "The number of classes that this class uses is beyond this tool's control." )]
	public class Digit : ComponentWithInputs, IDisposable {
		/// <summary>
		/// Slot of the one input in the inputs list; its value is read through GetLoggerValue.
		/// </summary>
		private enum INPUT_INDICES {
			VALUE_INPUT_INDEX = 0,
		};

		private const string TRANSPARENCY_ATTRIBUTE_NAME = "transparency";
		private const string VALUE_TYPE_ATTRIBUTE_NAME = "valueType";
		private const string DIVISOR_ATTRIBUTE_NAME = "divisor";
		private const string SRC_ATTRIBUTE_PREFIX = "src";
		private const string WIDTH_ATTRIBUTE_NAME = "width";
		private const string HEIGHT_ATTRIBUTE_NAME = "height";

		private static string[] inputNames = { "Value" };

		private bool disposed;

        /// <summary>
        /// All of the possible types of values we might display.
        /// </summary>
        public enum ValueTypes {
			Number,
			Minutes,
			Seconds,
		};

		#region Instance data

		/// <summary>
		/// -1 until DeSerialize or SetDefaults assigns a real value; it is multiplied with the
		/// transparency passed to Configure.
		/// </summary>
		private float transparency = -1;

		private ValueTypes valueType;
		/// <summary>
		/// The displayed digit is the ones digit of value / divisor, so 1 selects the units digit,
		/// 10 the tens digit, and so on.
		/// </summary>
		private double divisor = -1;

		/// <summary>
		/// Ten entries indexed by digit; an empty string means no image was chosen for that digit.
		/// </summary>
		private string[] imagePaths;
		private ImageAttributes imageAttributes;
		/// <summary>
		/// Ten bitmaps indexed by digit, already scaled to Width x Height by Configure; a null slot
		/// makes HasAllImages false.
		/// </summary>
		private Bitmap[] digitImages;
        /// <summary>
        /// Used by Draw in place of logger data when no logger is given or test values are
        /// requested.
        /// </summary>
        private double testValue;
		#endregion

		/// <summary>
		/// Constructor
		/// </summary>
		public Digit() {
		}

		/// <summary>
		/// Standard destructor
		/// </summary>
		~Digit() {
			// Passes false so the managed bitmaps and attributes are left alone during
			// finalization.
			this.Dispose( false );
		}

		#region IDisposable Members

		/// <summary>
		/// Called when we are disposing of the given object.
		/// This calls the Dispose( true ) function, and notifies the object not to bother finalizing it, since we already disposed of it.
		/// </summary>
		public void Dispose() {
			this.Dispose( true );
			GC.SuppressFinalize( this );
		}

		protected override void Dispose( bool disposing ) {
			base.Dispose( disposing );

			// The flag stops the bitmaps and attributes from being disposed a second time on
			// repeated calls.
			if( !this.disposed ) {
				if( disposing ) {
					if( this.imageAttributes != null ) {
						this.imageAttributes.Dispose();
					}
					if( this.digitImages != null ) {
						foreach( System.Drawing.Image image in this.digitImages ) {
							if( image != null ) {
								image.Dispose();
							}
						}
					}
				}

				this.disposed = true;
			}
		}
		#endregion // IDisposable Members

		/// <summary>
		/// Get the relative path for the HTML pop-up window that's triggered when the user clicks the Help button in this component's properties dialog.
		/// </summary>
		[System.Reflection.Obfuscation( Exclude = true )]
		public override string PropertiesHelpTopic { get { return Resources.Digit_PropertiesHelpTopic; } }

		[System.Reflection.Obfuscation( Exclude = true )]
		public override string FriendlyName { get { return Resources.Digit_FriendlyName; } }

		public override IList<string> InputNames { get { return inputNames; } }


		#region Public functions

		/// <summary>
		/// File loading support
		/// </summary>
		public override void DeSerialize( string gaugeDir, XPathNavigator componentNode ) {
			base.DeSerialize( gaugeDir, componentNode );

			// Transparency and divisor are required, while the value type falls back to Number
			// when absent.
			this.transparency = XMLTools.GetRequiredFloatAttribute( componentNode, TRANSPARENCY_ATTRIBUTE_NAME );
			this.valueType = (ValueTypes)XMLTools.GetEnumAttribute( componentNode, VALUE_TYPE_ATTRIBUTE_NAME, typeof( ValueTypes ), ValueTypes.Number );
			this.divisor = XMLTools.GetRequiredDoubleAttribute( componentNode, DIVISOR_ATTRIBUTE_NAME );
			// A missing width or height reads as -1, which tells Configure to take the size from
			// the loaded image.
			this.width = XMLTools.GetFloatAttribute( componentNode, WIDTH_ATTRIBUTE_NAME, -1 ).Value;
			this.height = XMLTools.GetFloatAttribute( componentNode, HEIGHT_ATTRIBUTE_NAME, -1 ).Value;

            // Attributes src0 through src9 are all required, one path per digit.
            this.imagePaths = new string[10];
            for( int i = 0; i < 10; i++ ) {
                this.imagePaths[i] = XMLTools.GetRequiredStringAttribute( componentNode, SRC_ATTRIBUTE_PREFIX + i );
            }
		}

		/// <summary>
		/// File serializing support
		/// </summary>
		public override void Serialize( string gaugeDir, XmlDocument xmlDoc, XmlNode componentNode ) {
			base.Serialize( gaugeDir, xmlDoc, componentNode );

			XMLTools.AddAttribute( xmlDoc, componentNode, TRANSPARENCY_ATTRIBUTE_NAME, this.transparency );
			XMLTools.AddAttribute( xmlDoc, componentNode, VALUE_TYPE_ATTRIBUTE_NAME, this.valueType );
			XMLTools.AddAttribute( xmlDoc, componentNode, DIVISOR_ATTRIBUTE_NAME, this.divisor );
			XMLTools.AddAttribute( xmlDoc, componentNode, WIDTH_ATTRIBUTE_NAME, this.width );
			XMLTools.AddAttribute( xmlDoc, componentNode, HEIGHT_ATTRIBUTE_NAME, this.height );

			for( int i = 0; i < 10; i++ ) {
				XMLTools.AddAttribute( xmlDoc, componentNode, SRC_ATTRIBUTE_PREFIX + i, this.imagePaths[i] );
			}
		}

        public override void CloneFrom( Component orig ) {
            Digit digit = (Digit)orig;

            this.transparency = digit.transparency;
            this.valueType = digit.valueType;
            this.divisor = digit.divisor;
            this.width = digit.width;
            this.height = digit.height;
            this.testValue = digit.testValue;

            // Fresh arrays keep the clone's paths independent of the original; its bitmap slots
            // stay null until the clone is configured.
            this.imagePaths = new string[10];
            this.digitImages = new Bitmap[10];
            for( int i=0; i<10; i++ ) {
                this.imagePaths[i] = digit.imagePaths[i];
            }

            base.CloneFrom( orig );
        }

        /// <summary>
        /// Releases any previous bitmaps and attributes before loading, so repeated calls do not
        /// keep old images alive.
        /// </summary>
        public override void Configure( float transparency, IList<Input> inputs, IList<DataProfile> dataLogger ) {
            /////////////////////////////////////////////////////////////////////
            // Free up any resources we were previously using.
            if( this.digitImages != null ) {
                foreach( Image image in this.digitImages ) {
                    if( image != null ) {
                        image.Dispose();
                    }
                }
                this.digitImages = null;
            }
			if ( this.imageAttributes != null ) {
				this.imageAttributes.Dispose();
				this.imageAttributes = null;
			}

			/////////////////////////////////////////////////////////////////////
			// Allocate our new resources.
            this.digitImages = new Bitmap[10];
			// A digit whose path is empty, or whose file fails to load, leaves its slot null and
			// the loop moves on.
			string gaugeDir = this.GetGaugeDir();
			for( int i=0; i<10; i++ ) {
				if( !String.IsNullOrEmpty( this.imagePaths[i] ) ) {
					Bitmap img = null;
                    try {
				        OpenGaugeImageFile( ref img, gaugeDir, this.imagePaths[i] );
						// With a -1 size the first image that loads sets both dimensions, and
						// every later digit is scaled to that size.
						if( this.width < 0 || this.height < 0 ) { this.width = img.Width; this.height = img.Height; }
						// Each source image is redrawn into a 32-bit premultiplied-alpha bitmap at
						// 96 dpi, so Draw works with uniform images.
						this.digitImages[i] = new Bitmap( (int)Math.Ceiling( this.Width ), (int)Math.Ceiling( this.Height ), PixelFormat.Format32bppPArgb );
						this.digitImages[i].SetResolution( 96, 96 );
						using ( Graphics gfx = Graphics.FromImage( this.digitImages[i] ) ) {
							ImageManager.SetGraphicsOptions( gfx );
							ImageAttributes attrs = new ImageAttributes();
							attrs.SetWrapMode(System.Drawing.Drawing2D.WrapMode.TileFlipXY);
							DrawImage( gfx, img, attrs, 0, 0, this.Width, this.Height );
						}
					} catch( Exception ) {
						// The slot stays null, so HasAllImages turns false and Draw will skip this
						// component.
						continue;
					} finally {
						if( img != null ) {
							img.Dispose();
							img = null;
						}
					}
				}
			}

            /////////////////////////////////////////////////////////////////////
            // Allocate our image attributes.
			if( this.HasAllImages ) {
				// The component's own transparency is scaled by the caller's value; for example,
				// 0.5 and 0.8 give attributes built from 0.4.
				this.imageAttributes = this.MakeImageAttributes( this.transparency * transparency );
            } else {
                // Without a full image set nothing is drawn, but the component still gets a 25 x
                // 50 size if none was found.
                if( this.width < 0 ) {
                    this.width = 25;
                }
                if( this.height < 0 ) {
                    this.height = 50;
                }
            }

            base.Configure( transparency, inputs, dataLogger );
        }

        public override Component CreateInstance() {
            return new Digit();
        }

        public override void InitializeTestValues( IList<Input> inputs, IList<DataProfile> dataLogger ) {
            // Seeds the test value from the logger's current reading for the value input.
            this.testValue = this.GetLoggerValue( (int)INPUT_INDICES.VALUE_INPUT_INDEX, dataLogger );

            base.InitializeTestValues( inputs, dataLogger );
        }

        public override void Draw( Graphics buffer, float parentX, float parentY, IList<DataProfile> dataLogger, bool useTestValues ) {
			if( this.imageAttributes != null ) {
                // Grab the right value.
                double value = 0;
                // A null logger forces test values, so Draw still works before any data is
                // attached.
                if( (dataLogger == null) || useTestValues ) {
                    value = this.testValue;
                } else {
                    value = this.GetLoggerValue( (int)INPUT_INDICES.VALUE_INPUT_INDEX, dataLogger );
                }

                // Minutes keeps whole minutes and Seconds keeps the remainder. For example, 125
                // gives 2 as Minutes and 5 as Seconds; Number passes the value unchanged.
                switch( this.valueType ) {
                    case ValueTypes.Minutes: {
                        value = Math.Floor( value / 60 );
                        break;
                    }
                    case ValueTypes.Seconds: {
                        value = value - ( Math.Floor( value / 60 ) * 60 );
                        break;
                    }
                }

                // Figure out which digit needs to be drawn.
                uint lookupIndex = (uint)( value / this.divisor ) % 10;

				// Drawn at the parent offset plus this component's position, stretched to the
				// configured width and height.
				DrawImage( buffer, this.digitImages[lookupIndex], this.imageAttributes, parentX + this.x, parentY + this.y, this.width, this.height );
			}

            base.Draw( buffer, parentX, parentY, dataLogger, useTestValues );
        }

		/// <summary>
		/// Called when a new component has been created and its DeSerialize function has not been called.
		/// Initializes all values to default values.
		/// </summary>
		public override void SetDefaults() {
            base.SetDefaults();

			// Defaults give a fully opaque units digit of a plain number with test value 0.
			this.transparency = 1;
			this.valueType = ValueTypes.Number;
			this.divisor = 1;
            this.testValue = 0;

            // Free up the original images.
            if( this.digitImages != null ) {
                foreach( System.Drawing.Image image in digitImages ) {
                    if( image != null ) {
                        image.Dispose();
                    }
                }
                this.digitImages = null;
            }

            // Paths start empty and the ten image slots start null, so HasAllImages stays false
            // until every digit image is set.
            this.imagePaths = new string[10];
            this.digitImages = new Bitmap[10];
            for( int i = 0; i < 10; i++ ) {
                this.imagePaths[i] = "";
            }
        }
		#endregion // Public functions

		#region Property support

		protected override void GetPropertyGroups( System.Collections.Generic.List<WelriRa.Property.PropertyGroup> propertyGroups ) {
			base.GetPropertyGroups( propertyGroups );

			PropertyGroup settings = new PropertyGroup( "Digit Settings" );
			propertyGroups.Add( settings );

			settings.Properties.Add( new EnumProperty( "ValueType", "Value Type" ) );
			// The divisor is shown to the user as the digit position.
			settings.Properties.Add( new DivisorProperty( "Divisor", "Digit Position" ) );
			settings.Properties.Add( new FloatProperty( "Transparency", "Transparency", 0, 1, TransparencySpinChange ) );
			// Width and height take values from 0.000001 to 2000 and are tied to HasAllImages
			// through their last two arguments.
			settings.Properties.Add( new FloatProperty( "Width", "Width", 0.000001f, 2000, 1, this, "HasAllImages" ) );
			settings.Properties.Add( new FloatProperty( "Height", "Height", 0.000001f, 2000, 1, this, "HasAllImages" ) );
			
			string gaugeDir = this.GetGaugeDir();
			for( int i=0; i<10; i++ ) {
				// One image property per digit; each maps to the matching ImageFile0 to ImageFile9
				// setter, which calls OpenImageN.
				settings.Properties.Add( new ImageProperty( "ImageFile" + i, "Digit " + i + " Image File", gaugeDir ) );
			}

			PropertyGroup testValue = new PropertyGroup( "Test Settings" );
			propertyGroups.Add( testValue );

			testValue.Properties.Add( new DoubleProperty( "TestValue", "Test Value", MinDoubleDataValue, MaxDoubleDataValue, 1 ) );
		}
		#endregion

        /// <summary>
        /// Loads the image for digit n when a property setter assigns a new path. An empty or null
        /// path clears the slot, and the path itself is stored as an empty string.
        /// </summary>
        private void OpenImageN( int n, string value ) {
            try {
                // If we're simply loading the same file, it's a no-op.
                if( this.imagePaths[n] == value ) {
                    return;
                }

                Bitmap image = null;
				if ( String.IsNullOrEmpty( value ) == false ) {
					// A null gauge directory is passed here, unlike Configure, which resolves
					// paths against the gauge directory.
					OpenGaugeImageFile( ref image, null, value );
				}

                // If we're replacing an existing image, free the original resource.
                if ( this.digitImages[n] != null ) {
					this.digitImages[n].Dispose();
				}

                // Save off the path to this file.
                this.imagePaths[n] = (value == null) ? "" : value;

                // Since we have a new image, flag the size to be set to the image size.
                this.digitImages[n] = image;
                // Resetting the size to -1 makes the next Configure adopt the new image's
                // dimensions.
                this.width = -1;
                this.height = -1;

            } catch( Exception e ) {
                // On a load failure the old path and image stay in place; the notifications are
                // still raised so the property view refreshes.
                MessageBox.Show( e.Message );
                OnPropertyChanged( "HasAllImages" );
                OnPropertyChanged( "Width" );
                OnPropertyChanged( "Height" );
                return;
            }
            OnPropertyChanged( "HasAllImages" );
            OnPropertyChanged( "Width" );
            OnPropertyChanged( "Height" );
        }

        #region Properties

        [System.Reflection.Obfuscation( Exclude = true )]
        public override string XmlNodeName { get { return Resources.Digit_XmlNodeName; } }
		[System.Reflection.Obfuscation( Exclude = true )]
		public override string Description { get { return Resources.Digit_Description; } }
		[System.Reflection.Obfuscation( Exclude = true )]
		public override bool HasValidSettings { get { return this.HasValidInputs & this.HasAllImages; } }
		[System.Reflection.Obfuscation( Exclude = true )]
		public bool HasAllImages { get { foreach( Bitmap image in this.digitImages ) { if( image == null ) { return false; } } return true; } }

        [System.Reflection.Obfuscation( Exclude = true )]
        public double Divisor { get { return this.divisor; } set { this.divisor = value; } }
        [System.Reflection.Obfuscation( Exclude = true )]
        public ValueTypes ValueType { get { return this.valueType; } set { this.valueType = value; } }
        [System.Reflection.Obfuscation( Exclude = true )]
        public float Transparency { get { return this.transparency; } set { this.transparency = value; } }

		[System.Reflection.Obfuscation( Exclude = true )]
        public string ImageFile0 { get { return this.imagePaths[0]; } set { OpenImageN( 0, value ); } }
		[System.Reflection.Obfuscation( Exclude = true )]
		public string ImageFile1 { get { return this.imagePaths[1]; } set { OpenImageN( 1, value ); } }
		[System.Reflection.Obfuscation( Exclude = true )]
		public string ImageFile2 { get { return this.imagePaths[2]; } set { OpenImageN( 2, value ); } }
		[System.Reflection.Obfuscation( Exclude = true )]
		public string ImageFile3 { get { return this.imagePaths[3]; } set { OpenImageN( 3, value ); } }
		[System.Reflection.Obfuscation( Exclude = true )]
		public string ImageFile4 { get { return this.imagePaths[4]; } set { OpenImageN( 4, value ); } }
		[System.Reflection.Obfuscation( Exclude = true )]
		public string ImageFile5 { get { return this.imagePaths[5]; } set { OpenImageN( 5, value ); } }
		[System.Reflection.Obfuscation( Exclude = true )]
		public string ImageFile6 { get { return this.imagePaths[6]; } set { OpenImageN( 6, value ); } }
		[System.Reflection.Obfuscation( Exclude = true )]
		public string ImageFile7 { get { return this.imagePaths[7]; } set { OpenImageN( 7, value ); } }
		[System.Reflection.Obfuscation( Exclude = true )]
		public string ImageFile8 { get { return this.imagePaths[8]; } set { OpenImageN( 8, value ); } }
		[System.Reflection.Obfuscation( Exclude = true )]
		public string ImageFile9 { get { return this.imagePaths[9]; } set { OpenImageN( 9, value ); } }

		[System.Reflection.Obfuscation( Exclude = true )]
        public double TestValue { get { return this.testValue; } set { this.testValue = value; } }
        #endregion // Properties
    }
}
