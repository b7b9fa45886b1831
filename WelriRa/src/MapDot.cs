using System.Drawing;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using System;
using System.Reflection;

using System.Windows;
using WelriRa.Property;

namespace WelriRa
{
    /// <summary>
    /// The Map Dot draws a colored dot on top of a map. If
    /// a datalogger is selected, then the dot is located on the map at the current position. If no
    /// datalogger is selected, it displays a dot in the middle of the map.
    /// </summary>
    public class MapDot : ComponentWithInputs, IDisposable
    {
        #region Attributes
        private bool disposed = false;

        private const string RADIUS_ATTRIBUTE_NAME = "radius";
        private float radius = -1;

        private ColorSettings colorSettings;
        private enum INPUT_INDICES
        {
            X_INPUT_INDEX = 0,
            Y_INPUT_INDEX = 1
        };
        /// <summary>
        /// Order must match INPUT_INDICES, since inputs are looked up by those values.
        /// </summary>
        private static string[] inputNames = { "X", "Y" };
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public MapDot()
        {
        }

        ~MapDot()
        {
            // Finalizer calls Dispose(false)
            Dispose(false);
        }

        // Implement IDisposable.
        // Do not make this method virtual.
        // A derived class should not be able to override this method.
        public void Dispose()
        {
            Dispose(true);

            // This object will be cleaned up by the Dispose method.
            // Therefore, you should call GC.SupressFinalize to
            // take this object off the finalization queue 
            // and prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);
        }

        // Dispose(bool disposing) executes in two distinct scenarios.
        // If disposing equals true, the method has been called directly
        // or indirectly by a user's code. Managed and unmanaged resources
        // can be disposed.
        // If disposing equals false, the method has been called by the 
        // runtime from inside the finalizer and you should not reference 
        // other objects. Only unmanaged resources can be disposed.
        protected override void Dispose(bool disposing)
        {
            // Only the base holds anything to release; this class just records that disposal
            // happened.
            base.Dispose(disposing);

            // Check to see if Dispose has already been called.
            if (!this.disposed)
            {
                // Note disposing has been done.
                disposed = true;
            }
        }

        #region Properties
        [System.Reflection.Obfuscation(Exclude = true)]
        override public string PropertiesHelpTopic
        {
            get
            {
                return Properties.Resources.MapDot_PropertiesHelpTopic;
            }
        }
        [System.Reflection.Obfuscation(Exclude = true)]
        override public string FriendlyName
        {
            get
            {
                return Properties.Resources.MapDot_FriendlyName;
            }
        }
        #endregion

        #region De/Serialization Methods
        /// <summary>
        /// DeSerializes the node into this object
        /// </summary>
        /// <param name="componentNode">node to deserialize</param>
        public override void DeSerialize(string gaugeDir, XPathNavigator componentNode)
        {
            base.DeSerialize(gaugeDir, componentNode);
            // The radius attribute is required; a gauge file without it fails to load rather than
            // using the -1 start value.
            radius = XMLTools.GetRequiredFloatAttribute(componentNode, RADIUS_ATTRIBUTE_NAME);
            colorSettings = new ColorSettings(componentNode, null);
        }

        /// <summary>
        /// Serializes this object into the specified xmlNode
        /// </summary>
        /// <param name="xmlDoc"></param>
        /// <param name="componentChild"></param>
        public override void Serialize(string gaugeDir, XmlDocument xmlDoc, XmlNode componentNode)
        {
            base.Serialize(gaugeDir, xmlDoc, componentNode);
            XMLTools.AddAttribute(xmlDoc, componentNode, RADIUS_ATTRIBUTE_NAME, radius);
            colorSettings.Serialize(xmlDoc, componentNode, null);
        }
        #endregion

        #region Clone Methods
        public override void CloneFrom(Component orig)
        {
            MapDot origMapDot = (MapDot)orig;
            
            radius = origMapDot.radius;
            // Clones the color settings so the copy and the original can be edited apart.
            colorSettings = (ColorSettings)origMapDot.colorSettings.Clone();

            // Own fields are copied before the base clone runs.
            base.CloneFrom(orig);
        }

        #endregion

        #region Configure/Draw methods

        /// <summary>
        /// Some components need to some more complex analysis of the data before
        /// drawing for optimization purposes. This method is where that will happen
        /// </summary>
        public override void Configure(float transparency, IList<Input> inputs, IList<DataProfile> dataLogger)
        {
            // verify the colors are proper, else set the components to defaults
            colorSettings.Configure(transparency);

            // our width and height is the parents width and height
            MapComponent parentMapComponent = parent as MapComponent;
            // Width and height are copied from the parent below, so a dot outside a map cannot
            // size itself and configuration stops here.
            if (parentMapComponent == null) throw new Exception("A Map Dot may only exist as a child of a MapGauge.");
            this.width = parentMapComponent.Width;
            this.height = parentMapComponent.Height;

            // Own size is set before the base configure runs, so that step sees the parent's
            // dimensions.
            base.Configure(transparency, inputs, dataLogger);
        }


        /// <summary>
        /// Create a new instance of this component. The new instance should have all properties default except
        /// for the position
        /// </summary>
        /// <returns></returns>
        public override Component CreateInstance()
        {
            return new MapDot();
        }

        /// <summary>
        /// Draws the dot at the current position on the parent map
        /// </summary>
        /// <param name="buffer"></param>
        override public void Draw(Graphics buffer, float parentX, float parentY, IList<DataProfile> dataLogger, bool useTestValues)
        {
            MapComponent parentComp = (MapComponent)parent;

            // if there is not data logger, is not hooked up input, or the parent gauge isn't hooked up
            // then draw a dot in the center of the map
            if ((dataLogger == null) || (!HasHookedUpInputs) || (!parentComp.HasHookedUpInputs))
            {
                // draw a dot at the center of the map
                using (Brush brush = new SolidBrush(Color.FromArgb(colorSettings.Alpha, colorSettings.Red,
                    colorSettings.Green, colorSettings.Blue)))
                {
                    // FillEllipse takes a bounding box, so the centre is offset by the radius and
                    // the box is 2*radius wide; radius 2 at centre (50,30) gives a box at (48,28)
                    // sized 4x4.
                    buffer.FillEllipse(brush, parentX + x + (width / 2.0F) - radius, parentY + y +
                        (height / 2.0F) - radius, (radius * 2), (radius * 2));
                }
            }
            else
            {
                PointF pos;  // x,y coordinates of current position
                // Only the X input's file decides the source; the Y input's mapping is not
                // consulted here.
                int fileIndex = GetDataFileIndex((int)INPUT_INDICES.X_INPUT_INDEX);

                // if we're not mapped to a file, draw the dot in the middle
                if (fileIndex == -1)
                {
                    // Unmapped position is the centre in map coordinates; after the Y flip at draw
                    // time it still lands in the middle for a map as tall as the component.
                    pos = new PointF(width / 2.0F, height / 2.0F);
                }
                else
                {
                    try
                    {
                        // if this gauge is set to use the fastest lap's position, determine the position where
                        // the current position crossed the fastest lap
                        if (Inputs[(int)INPUT_INDICES.X_INPUT_INDEX].FromFastestLapSamePos)
                        {
                            // determine the current x,y position of the datalogger
                            System.Windows.Point dlPos = dataLogger[0].CurrentWorldPosition;
                            DataProfile dl = dataLogger[fileIndex];
                            int row = dl.GetFastestLapSamePosRow(dlPos.X, dlPos.Y);
                            pos = ((MapComponent)parent).mapImage.GetPosXY(dl, row);
                        }
                        // else determine the position the dot should go on the map
                        else
                        {
                            pos = ((MapComponent)parent).mapImage.GetCurrentPosXY(dataLogger[fileIndex]);
                        }
                    }
                    catch (Exception)  // if there was an error, location is wrong, so draw the dot in the middle
                    {
                        pos = new PointF(width / 2.0F, height / 2.0F);
                    }
                }

                // draw the dot at the current position
                using (Brush brush = new SolidBrush(Color.FromArgb(colorSettings.Alpha, colorSettings.Red,
                    colorSettings.Green, colorSettings.Blue)))
                {
                    // The map bitmap's Y grows upward, so pos.Y is flipped against the bitmap
                    // height. Subtracting the radius from both coordinates centres the circle on
                    // the point rather than placing its corner there.
                    buffer.FillEllipse(brush, parentX + x + pos.X - radius, parentY + y +
                        (((MapComponent)parent).mapImage.MapBitmap.Height - pos.Y) - radius, radius * 2, radius * 2);
                }
            }

            base.Draw(buffer, parentX, parentY, dataLogger, useTestValues);
        }

        public override void SetDefaults()
        {
            base.SetDefaults();
            // Defaults are radius 2 and red; colorSettings is null until this or DeSerialize runs,
            // and Draw, Serialize and Configure all use it.
            radius = 2;
            colorSettings = new ColorSettings();
            colorSettings.SetToDefaults(Color.Red);
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Returns true if the passed in component may be the parent of this component
        /// </summary>
        /// <param name="parentComponent">the possible parent of this method</param>
        /// <param name="errorMessage">null if true is returned, else an HTML error message as to why not</param>
        /// <returns></returns>
        override public bool CanBeChildOf(Component parentComponent, out string errorMessage)
        {
            // Exact type comparison, so a class derived from MapComponent is refused as a parent.
            if (parentComponent.GetType() != typeof(MapComponent))
            {
                errorMessage = "A Map Position Dot component can only exist as a child of a Map component.";
                return false;
            }
            else
            {
                errorMessage = null;
                return true;
            }
        }

        protected override void GetPropertyGroups(List<PropertyGroup> propertyGroups)
        {
            base.GetPropertyGroups(propertyGroups);

            PropertyGroup dotGroup = new PropertyGroup("Dot Settings");
            propertyGroups.Add(dotGroup);
            // Lower bound matches the floor kept by ResizeToRect, so the radius stays positive.
            dotGroup.Properties.Add(new FloatProperty("Radius", "Dot Radius", 0.000001F, 1000.0F, 1.0F));
            dotGroup.Properties.Add(new ColorProperty("ColorSettings", "Dot"));
        }

        public override void ResizeToRect(System.Drawing.RectangleF rect, double deltaRatioWidth,
            double deltaRatioHeight, double deltaCombinedRatio)
        {
            base.ResizeToRect(rect, deltaRatioWidth, deltaRatioHeight, deltaCombinedRatio);
            // Scaling by the combined ratio keeps the dot proportional; the floor stops repeated
            // shrinking from reaching zero or going negative, e.g. 2 scaled by 0.5 gives 1.
            radius = (float)Math.Max(0.000001F, radius * deltaCombinedRatio);
       }
       
        public override IList<String> InputNames
        {
            get
            {
                return inputNames;
            }
        }

        #endregion

        #region Private Properties
        [System.Reflection.Obfuscation(Exclude = true)]
        public override string XmlNodeName
        {
            get
            {
                return Properties.Resources.MapDot_XmlNodeName;
            }
        }
        [System.Reflection.Obfuscation(Exclude = true)]
        public override string Description
        {
            get
            {
                return Properties.Resources.MapDot_Description;
            }
        }
        #endregion

        #region Serialized Properties
        [System.Reflection.Obfuscation(Exclude = true)]
        public float Radius
        {
            get
            {
                return radius;
            }
            set
            {
                radius = value;
            }
        }
        [System.Reflection.Obfuscation(Exclude = true)]
        public ColorSettings ColorSettings
        {
            get
            {
                return colorSettings;
            }
        }

        #endregion
    }
}
