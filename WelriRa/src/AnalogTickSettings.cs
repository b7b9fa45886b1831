/*
 * Holds the settings for one set of analog gauge ticks: a tick unit, a tick length and the pen
 * that draws them. The settings come either from XML attributes through DeSerialize or from a
 * SetToDefaults overload, and Serialize writes the same attributes back. Pen work goes to an owned
 * PenSettings instance. Serialize, Configure, Resize, Clone and Pen all use that instance, so one
 * of those setup paths must run before any of them.
 */
using System;
using System.Reflection;
using System.Xml;
using System.Xml.XPath;
using System.Drawing;

namespace WelriRa {
   public class AnalogTickSettings : ICloneable, IDisposable {
      #region Constructors

      public AnalogTickSettings() {}

      /// <summary>
      /// Reads every value from the component node at once, so any required attribute missing from
      /// the XML fails construction.
      /// </summary>
      public AnalogTickSettings(XPathNavigator componentNode, string prefix) {
         DeSerialize(componentNode, prefix);
      }

      /// <summary>
      /// The finalizer passes false, so penSettings is left alone during garbage collection and
      /// only the flag is set.
      /// </summary>
      ~AnalogTickSettings() {
         Dispose(false);
      }

      #endregion

      #region IDisposable
 
      public void Dispose() {
         Dispose(true);
         GC.SuppressFinalize(this);
      }
 
      /// <summary>
      /// The disposed flag makes repeated calls do nothing; the owned pen settings are released
      /// only on an explicit Dispose.
      /// </summary>
      private void Dispose(bool disposing) {
         if(!disposed) {
            if(disposing && penSettings != null)
               penSettings.Dispose();
            disposed = true;
         }
      }
      
      #endregion
      
      #region Public Methods

      /// <summary>
      /// Attribute names are the caller's prefix plus a fixed ending. With prefix "major" this
      /// reads "majorTickUnit" and "majorTickLength", and the pen settings read attributes under
      /// the prefix "majorTick".
      /// </summary>
      public void DeSerialize(XPathNavigator componentNode, string prefix) {
         unit = XMLTools.GetRequiredDoubleAttribute(componentNode, prefix + UNIT_ATTRIBUTE_NAME_END);
         length = XMLTools.GetRequiredFloatAttribute(componentNode, prefix + LENGTH_ATTRIBUTE_NAME_END);
         penSettings = new PenSettings(componentNode, prefix + TICK_PREFIX_APPENDAGE);
      }

      public void Serialize(XmlDocument xmlDoc, XmlNode componentNode, string prefix) {
         XMLTools.AddAttribute(xmlDoc, componentNode, prefix + UNIT_ATTRIBUTE_NAME_END, unit);
         XMLTools.AddAttribute(xmlDoc, componentNode, prefix + LENGTH_ATTRIBUTE_NAME_END, length);
         penSettings.Serialize(xmlDoc, componentNode, prefix + TICK_PREFIX_APPENDAGE);
      }

      /// <summary>
      /// Forwards the gauge transparency to the pen; there is nothing else here to configure.
      /// </summary>
      public void Configure(float transparency) {
         penSettings.Configure(transparency);
      }

      public void SetToDefaults(float unit, float length, float width, float transparency, int red, int green, int blue) {
         this.unit = unit;
         this.length = length;
         penSettings = new PenSettings();
         penSettings.SetToDefaults(width, transparency, red, green, blue);
      }

      public void SetToDefaults(float unit, float length, float width, Color color) {
         this.unit = unit;
         this.length = length;
         penSettings = new PenSettings();
         penSettings.SetToDefaults(width, color);
      }
      
      /// <summary>
      /// Only the length and the pen scale; the unit is a value spacing and stays as it is. A ratio
      /// of 0.5 turns length 8 into 4, and the floor of 0.000001 keeps a tiny or zero ratio from
      /// reaching zero.
      /// </summary>
      public void Resize(double deltaCombinedRatio) {
         length = (float)Math.Max(0.000001F, length * deltaCombinedRatio);
         penSettings.Resize(deltaCombinedRatio);
      }
      
      /// <summary>
      /// Unit and length are copied by value and the pen settings through their own Clone; the
      /// disposed flag starts fresh on the copy.
      /// </summary>
      public object Clone() {
         AnalogTickSettings result = new AnalogTickSettings();
         result.unit = unit;
         result.length = length;
         result.penSettings = (PenSettings)(penSettings.Clone());
         return result;
      }
      
      #endregion

      #region Private Members
      
      private const string UNIT_ATTRIBUTE_NAME_END = "TickUnit";
      private const string LENGTH_ATTRIBUTE_NAME_END = "TickLength";
      private const string TICK_PREFIX_APPENDAGE = "Tick";

      private bool disposed;
      private PenSettings penSettings;
      /// <summary>
      /// -1 marks a value not yet loaded or defaulted.
      /// </summary>
      private double unit = -1;
      private float length = -1;
      #endregion

      #region Gauge Properties

      [Obfuscation(Exclude=true)]
      public double Unit {
         get { return unit; }
         set { unit = value; }
      }
      
      [Obfuscation(Exclude=true)]
      public float Length {
         get {return length;}
         set {length = value;}
      }

      [Obfuscation(Exclude = true)]
      public PenSettings PenSettings
      {
         get { return penSettings; }
      }

      [Obfuscation(Exclude = true)]
      public Pen Pen {
         get { return penSettings.Pen; }
      }

      #endregion
   }
}
