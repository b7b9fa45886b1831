/*
 * Renders one numeric input as text on a gauge, in one of several display formats: integer,
 * decimal, degrees, degrees-minutes-seconds, running time, or a date/time pattern. Settings are
 * loaded by DeSerialize or SetDefaults, written back by Serialize, and copied by CloneFrom.
 * Configure must run before Draw, because it turns the display type string into the enum and
 * format string that Draw switches on. Draw reads the value from the data logger or from the
 * parsed test value, clamps it and adds a plus sign where the display type allows, formats it, and
 * draws it inside the text rectangle.
 */
#region Using directives

using System;
using System.Xml;
using System.Xml.XPath;
using System.Reflection;
using System.ComponentModel;
using System.Collections.Generic;

using System.Drawing;
using System.Drawing.Imaging;

#endregion // Using directives

namespace WelriRa
{
    /// <summary>
    /// A gauge component with a single input. The display type is kept as the user-facing string,
    /// so the Enable* properties and Configure both compare against the literal entries of
    /// DisplayTypeStrings.
    /// </summary>
    public class DynamicGaugeText : ComponentWithInputs, IDisposable
    {
        private enum INPUT_INDICES
        {
            VALUE_INPUT_INDEX
        }

        private enum DisplayTypeOptimization
        {
            Integer,
            Decimal,
            RunningTime,
            Degrees,
            DegreesMinutesSeconds,
            DateTime
        }

        #region Attribute Names

        private const string DISPLAY_TYPE_ATTRIBUTE_NAME = "displayType";
        private const string DECIMAL_PRECISION_ATTRIBUTE_NAME = "decimalPrecision";
        private const string SHOW_PLUS_ATTRIBUTE_NAME = "showPlus";
        private const string RESTRICT_RANGE_ATTRIBUTE_NAME = "restrictRange";
        private const string RESTRICTED_MIN_VALUE_ATTRIBUTE_NAME = "restrictedMinValue";
        private const string RESTRICTED_MAX_VALUE_ATTRIBUTE_NAME = "restrictedMaxValue";
        private const string CONVERT_FROM_GMT_ATTRIBUTE_NAME = "convertFromGMT";

        #endregion // Attribute Names

        #region Class Member Declarations

        /// <summary>
        /// Shared by every instance and filled once by the static constructor. It has one slot,
        /// indexed by INPUT_INDICES.
        /// </summary>
        private static string[] inputNames;
        /// <summary>
        /// The choices offered by the "Display As" property. Each entry must match a branch in
        /// Configure, or it falls through to the date/time handling there.
        /// </summary>
        private static string[] DisplayTypeStrings;

        private bool disposed = false;

        /// <summary>
        /// Compared by exact string equality throughout, so its spelling must match
        /// DisplayTypeStrings entry for entry.
        /// </summary>
        string displayType = "Decimal";
        /// <summary>
        /// Number of digits after the decimal point. A value of zero or less adds no fraction part
        /// at all: -1 gives the pattern "{0:0}".
        /// </summary>
        int decimalPrecision = -1;
        GaugeTextSettings textSettings;
        bool showPlus = false;
        bool restrictRange = false;
        /// <summary>
        /// The float limits widen to double here. DeSerialize and SetDefaults replace them with
        /// MinDoubleDataValue and MaxDoubleDataValue.
        /// </summary>
        double restrictedMinValue = float.MinValue;
        double restrictedMaxValue = float.MaxValue;
        /// <summary>
        /// When true, Draw converts the logger's start time with ToLocalTime before it adds the
        /// elapsed seconds.
        /// </summary>
        bool convertFromGMT = true;

        // Runtime Members
        private DisplayTypeOptimization displayTypeOptimization;
        /// <summary>
        /// Holds a .NET DateTime format, either a standard one such as "t" or a custom one such as
        /// "HH:mm:ss". Configure sets it only when the display type is a date or time.
        /// </summary>
        private string dateTimeFormatString;

        // Test Values
        private string testValue = "Text";

        #endregion // Class Member Declarations

        #region Constructor

        /// <summary>
        /// Fills the static tables once, before first use. The input at index 0 is named "Value".
        /// </summary>
        static DynamicGaugeText()
        {
            inputNames = new string[1];
            DisplayTypeStrings = new string[]{"Integer", 
                "Decimal",
                "Degrees", 
                "Degrees, Minutes, Seconds",
                "Running Time",
                "Time: Short",
                "Time: Long",
                "Time: HH:mm:ss",
                "Time: HH:mm:ss.f",
                "Time: HH:mm:ss.ff",
                "Time: HH:mm:ss.fff",
                "Time: hh:mm:ss tt",
                "Time: hh:mm:ss.f tt",
                "Time: hh:mm:ss.ff tt",
                "Time: hh:mm:ss.fff tt",
                "Date: Short",
                "Date: Long",
                "Date: yyyy/MM/dd",
                "Date: MM/dd/yyyy",
                "Date: dd/MM/yyyy"};
            inputNames[(int)INPUT_INDICES.VALUE_INPUT_INDEX] = "Value";
        }

        public DynamicGaugeText()
        {
        }

        /// <summary>
        /// Finalizer path. Dispose(false) skips textSettings, because a managed object may already
        /// have been finalized at this point.
        /// </summary>
        ~DynamicGaugeText()
        {
            Dispose(false);
        }

        #endregion // Constructor

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The base is disposed first. The disposed flag makes repeat calls do nothing, and
        /// textSettings is released only on the explicit Dispose path.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (!this.disposed)
            {
                // If disposing equals true, dispose all managed 
                // and unmanaged resources.
                if (disposing)
                {
                    if (textSettings != null)
                    {
                        textSettings.Dispose();
                    }
                }

                // Note disposing has been done.
                disposed = true;
            }
        }

        #endregion // IDisposable Members

        #region Serialization/Deserialization/Cloning Support

        [Obfuscation(Exclude = true)]
        public override string PropertiesHelpTopic
        {
            get
            {
                return Properties.Resources.DynamicGaugeText_PropertiesHelpTopic;
            }
        }

        [Obfuscation(Exclude = true)]
        public override string FriendlyName
        {
            get
            {
                return Properties.Resources.DynamicGaugeText_FriendlyName;
            }
        }

        [Obfuscation(Exclude = true)]
        public override string XmlNodeName
        {
            get
            {
                return Properties.Resources.DynamicGaugeText_XmlNodeName;
            }
        }

        [Obfuscation(Exclude = true)]
        public override string Description
        {
            get
            {
                return Properties.Resources.DynamicGaugeText_Description;
            }
        }

        /// <summary>
        /// Returns the shared static array, so every instance reports the same single input.
        /// </summary>
        public override IList<string> InputNames
        {
            get
            {
                return DynamicGaugeText.inputNames;
            }
        }

        /// <summary>
        /// Each attribute falls back to a default when it is absent. Note that decimalPrecision
        /// defaults to 3 here, while SetDefaults uses 2.
        /// </summary>
        public override void DeSerialize(String gaugeDir, XPathNavigator componentNode)
        {
            base.DeSerialize(gaugeDir, componentNode);

            this.displayType = XMLTools.GetStringAttribute(componentNode, DISPLAY_TYPE_ATTRIBUTE_NAME, "Decimal");

            this.decimalPrecision = (int)XMLTools.GetInt32Attribute(componentNode, DECIMAL_PRECISION_ATTRIBUTE_NAME, 3);
            this.showPlus = (bool)XMLTools.GetBoolAttribute(componentNode, SHOW_PLUS_ATTRIBUTE_NAME, false);
            this.restrictRange = (bool)XMLTools.GetBoolAttribute(componentNode, RESTRICT_RANGE_ATTRIBUTE_NAME, false);
            this.restrictedMinValue = (double)XMLTools.GetDoubleAttribute(componentNode, RESTRICTED_MIN_VALUE_ATTRIBUTE_NAME, MinDoubleDataValue);
            this.restrictedMaxValue = (double)XMLTools.GetDoubleAttribute(componentNode, RESTRICTED_MAX_VALUE_ATTRIBUTE_NAME, MaxDoubleDataValue);
            this.convertFromGMT = (bool)XMLTools.GetBoolAttribute(componentNode, CONVERT_FROM_GMT_ATTRIBUTE_NAME, true);

            // Map old running time display string to the new running time display string.
            if (this.displayType.Equals("Time"))
            {
                // Layouts saved with the older "Time" value are renamed so that Configure
                // recognizes them as running time; otherwise they would fall into the date/time
                // branch.
                this.displayType = "Running Time";
            }

            // Text font, colour, alignment and rectangle are read from the same component node as
            // the attributes above.
            this.textSettings = new GaugeTextSettings(componentNode, true);
        }

        /// <summary>
        /// Writes the same attribute names that DeSerialize reads, so the two methods round-trip.
        /// </summary>
        public override void Serialize(string gaugeDir, XmlDocument xmlDoc, XmlNode componentNode)
        {
            base.Serialize(gaugeDir, xmlDoc, componentNode);

            XMLTools.AddAttribute(xmlDoc, componentNode, DISPLAY_TYPE_ATTRIBUTE_NAME, this.displayType);
            XMLTools.AddAttribute(xmlDoc, componentNode, DECIMAL_PRECISION_ATTRIBUTE_NAME, this.decimalPrecision);
            XMLTools.AddAttribute(xmlDoc, componentNode, SHOW_PLUS_ATTRIBUTE_NAME, this.showPlus);
            XMLTools.AddAttribute(xmlDoc, componentNode, RESTRICT_RANGE_ATTRIBUTE_NAME, this.restrictRange);
            XMLTools.AddAttribute(xmlDoc, componentNode, RESTRICTED_MIN_VALUE_ATTRIBUTE_NAME, this.restrictedMinValue);
            XMLTools.AddAttribute(xmlDoc, componentNode, RESTRICTED_MAX_VALUE_ATTRIBUTE_NAME, this.restrictedMaxValue);
            XMLTools.AddAttribute(xmlDoc, componentNode, CONVERT_FROM_GMT_ATTRIBUTE_NAME, this.convertFromGMT);

            // textSettings must exist, so DeSerialize, SetDefaults or CloneFrom must have run
            // first.
            this.textSettings.Serialize(xmlDoc, componentNode);
        }

        /// <summary>
        /// The cast throws InvalidCastException if orig is not a DynamicGaugeText.
        /// </summary>
        public override void CloneFrom(Component orig)
        {
            DynamicGaugeText origText = (DynamicGaugeText)orig;
            this.displayType = origText.displayType;
            this.decimalPrecision = origText.decimalPrecision;
            this.showPlus = origText.showPlus;
            this.restrictRange = origText.restrictRange;
            this.restrictedMinValue = origText.restrictedMinValue;
            this.restrictedMaxValue = origText.restrictedMaxValue;
            this.convertFromGMT = origText.convertFromGMT;
            // Cloned rather than shared, so that disposing or resizing one copy leaves the other
            // untouched.
            this.textSettings = (GaugeTextSettings)origText.textSettings.Clone();
            this.testValue = origText.testValue;

            base.CloneFrom(orig);
        }

        #endregion // Serialization/Deserialization/Cloning Support

        #region Advanced Rendering Support

        /// <summary>
        /// Resolves the display type string into the enum and format string that Draw uses, so Draw
        /// does no string comparisons per frame. The component's size also follows the text
        /// rectangle.
        /// </summary>
        public override void Configure(float transparency, IList<Input> inputs, IList<DataProfile> dataLogger)
        {
            this.textSettings.Configure(transparency);

            this.width = this.textSettings.RectWidth;
            this.height = this.textSettings.RectHeight;

            // Any string not matched by these five checks is treated as a date or time display.
            if (this.displayType.Equals("Integer"))
            {
                this.displayTypeOptimization = DisplayTypeOptimization.Integer;
            }
            else if (this.displayType.Equals("Decimal"))
            {
                this.displayTypeOptimization = DisplayTypeOptimization.Decimal;
            }
            else if (this.displayType.Equals("Running Time"))
            {
                this.displayTypeOptimization = DisplayTypeOptimization.RunningTime;
            }
            else if (this.displayType.Equals("Degrees"))
            {
                this.displayTypeOptimization = DisplayTypeOptimization.Degrees;
            }
            else if (this.displayType.Equals("Degrees, Minutes, Seconds"))
            {
                this.displayTypeOptimization = DisplayTypeOptimization.DegreesMinutesSeconds;
            }
            else
            {
                this.displayTypeOptimization = DisplayTypeOptimization.DateTime;

                if (this.displayType.Equals("Time: Short"))
                {
                    // "t", "T", "d" and "D" are the .NET standard short/long time and date
                    // formats, and they follow the current culture.
                    this.dateTimeFormatString = "t";
                }
                else if (this.displayType.Equals("Time: Long"))
                {
                    this.dateTimeFormatString = "T";
                }
                else if (this.displayType.Equals("Date: Short"))
                {
                    this.dateTimeFormatString = "d";
                }
                else if (this.displayType.Equals("Date: Long"))
                {
                    this.dateTimeFormatString = "D";
                }
                else
                {
                    // The custom pattern is the text after ": ". For "Time: HH:mm:ss",
                    // IndexOf(':') is 4, so Substring(6) yields "HH:mm:ss".
                    this.dateTimeFormatString = this.displayType.Substring(this.displayType.IndexOf(':') + 2);
                }
            }

            base.Configure(transparency, inputs, dataLogger);
        }

        public override Component CreateInstance()
        {
            return new DynamicGaugeText();
        }

        /// <summary>
        /// Saves the current logger value as text. Draw later parses it back when test values are
        /// shown.
        /// </summary>
        public override void InitializeTestValues(IList<Input> inputs, IList<DataProfile> dataLogger)
        {
            this.testValue = this.GetLoggerValue((int)INPUT_INDICES.VALUE_INPUT_INDEX, dataLogger).ToString();

            base.InitializeTestValues(inputs, dataLogger);
        }

        /// <summary>
        /// Builds displayValue from the value, then draws it at the parent offset plus this
        /// component's position. The result depends on Configure having set displayTypeOptimization
        /// and dateTimeFormatString.
        /// </summary>
        public override void Draw(Graphics buffer, float parentX, float parentY, IList<DataProfile> dataLogger, bool useTestValues)
        {
            string displayValue = "";
            double value = 0;
            // Test mode is also used whenever there is no logger at all.
            if ((dataLogger == null) || useTestValues)
            {
                // If parsing fails, TryParse sets value to 0. The default test value "Text"
                // therefore draws as 0.
                double.TryParse(this.testValue, out value);
            }
            else
            {
                value = GetLoggerValue((int)INPUT_INDICES.VALUE_INPUT_INDEX, dataLogger);
            }

            // Clamping applies only to Integer, Decimal and Running Time. For example, with a
            // range of 0 to 100, a value of 150 draws as 100.
            if (this.EnableRestrictRange && this.restrictRange)
            {
                if (value < this.restrictedMinValue)
                {
                    value = this.restrictedMinValue;
                }
                else if (value > this.restrictedMaxValue)
                {
                    value = this.restrictedMaxValue;
                }
            }

            // The "+" is a prefix that the formatting cases below append to. It applies to zero as
            // well as to positive values.
            if (this.EnableShowPlus && this.showPlus)
            {
                if (value >= 0)
                {
                    displayValue = "+";
                }
            }

            switch (this.displayTypeOptimization)
            {
                case DisplayTypeOptimization.Integer:
                    {
                        // The cast truncates toward zero, so -2.7 draws as "-2".
                        displayValue += ((int)value).ToString();
                        break;
                    }
                case DisplayTypeOptimization.Decimal:
                    {
                        // Builds a custom numeric pattern with one "0" per decimal place.
                        // Precision 2 gives "{0:0.00}", so 3.14159 draws as "3.14".
                        string format = "{0:0";
                        for (int i = 0; i < this.decimalPrecision; ++i)
                        {
                            if (i == 0)
                            {
                                format += ".";
                            }
                            format += "0";
                        }
                        format += "}";

                        displayValue += String.Format(format, value);
                        break;
                    }
                case DisplayTypeOptimization.RunningTime:
                    {
                        // The value is made positive so that both the minutes and the seconds
                        // format without a sign. This overwrites any "+", which only happens for
                        // negative values.
                        if (value < 0)
                        {
                            displayValue = "-";
                            value = -value;
                        }

                        // Minutes are whole seconds divided by 60. With 125.5 seconds and
                        // precision 1, this gives "2:" and then "05.5" from 125.5 % 60, for
                        // "2:05.5".
                        displayValue += Math.Truncate(value / 60) + ":";

                        string format = "{0:00";
                        for (int i = 0; i < this.decimalPrecision; ++i)
                        {
                            if (i == 0)
                            {
                                format += ".";
                            }
                            format += "0";
                        }
                        format += "}";

                        displayValue += String.Format(format, value % 60);
                        break;
                    }
                case DisplayTypeOptimization.DateTime:
                    {
                        // This fixed base date is used when there is no logger profile or no start
                        // time. Even in test mode, an available profile's CurrentTime replaces the
                        // test value here.
                        DateTime displayTime = new DateTime(2000, 1, 31);

                        if (dataLogger != null)
                        {
                            DataProfile dataProfile = GetLogger((int)INPUT_INDICES.VALUE_INPUT_INDEX, dataLogger);
                            if (dataProfile != null)
                            {
                                if (dataProfile.DataStartTime.HasValue)
                                {
                                    displayTime = dataProfile.DataStartTime.Value;
                                    if (this.convertFromGMT)
                                    {
                                        displayTime = displayTime.ToLocalTime();
                                    }
                                }

                                // The value becomes the profile's current time in seconds, which
                                // is added to the start time below.
                                value = dataProfile.CurrentTime;
                            }
                        }

                        displayTime = displayTime.AddSeconds(value);

                        // Plain assignment discards any earlier prefix. The Enable* rules never
                        // allow a plus sign or clamping for date types anyway.
                        displayValue = displayTime.ToString(this.dateTimeFormatString);

                        break;
                    }
                case DisplayTypeOptimization.Degrees:
                    {
                        string format = "{0:0";
                        for (int i = 0; i < this.decimalPrecision; ++i)
                        {
                            if (i == 0)
                            {
                                format += ".";
                            }
                            format += "0";
                        }
                        format += "}";

                        displayValue += String.Format(format, value);
                        displayValue += "°";
                        break;
                    }
                case DisplayTypeOptimization.DegreesMinutesSeconds:
                    {
                        // The sign sits on the whole degrees, so a value between -1 and 0 would
                        // lose it there and it is added explicitly. For example, 12.5125 at
                        // precision 0 draws roughly as 12° 30' 45", and -0.5 as -0° 30' 0".
                        int tempInt = (int)Math.Truncate(value);
                        if (value < 0 && tempInt == 0)
                        {
                            displayValue += "-";
                        }
                        displayValue += tempInt.ToString() + "° ";
                        // Takes the fraction using absolute values, so minutes and seconds stay
                        // positive for negative angles.
                        value = Math.Abs(value) - Math.Abs(tempInt);
                        value *= 60.0;
                        tempInt = (int)Math.Truncate(value);
                        displayValue += tempInt.ToString() + "' ";
                        value -= tempInt;
                        value *= 60.0;

                        string format = "{0:0";
                        for (int i = 0; i < this.decimalPrecision; ++i)
                        {
                            if (i == 0)
                            {
                                format += ".";
                            }
                            format += "0";
                        }
                        format += "}";

                        displayValue += String.Format(format, value);
                        displayValue += "\"";
                        break;
                    }
            }

            // The position is relative to the parent, and the rectangle size comes from the text
            // settings.
            float tempX = parentX + this.x;
            float tempY = parentY + this.y;

            // The font, brush and string format are disposed when this block ends.
            using (Font displayFont = this.textSettings.Font)
            using (Brush displayBrush = this.textSettings.Brush)
            using (StringFormat stringFormat = this.textSettings.StringFormat)
            {
                buffer.DrawString(displayValue, displayFont, displayBrush,
                    new RectangleF(tempX, tempY, this.textSettings.RectWidth, this.textSettings.RectHeight), stringFormat);
            }

            base.Draw(buffer, parentX, parentY, dataLogger, useTestValues);
        }

        #endregion // Advanced Rendering Support

        #region Default Properties/Configuration Support

        /// <summary>
        /// Gives a new component a 50×25 rectangle with white 12-point Arial text and two decimal
        /// places.
        /// </summary>
        public override void SetDefaults()
        {
            base.SetDefaults();
            this.displayType = "Decimal";
            this.decimalPrecision = 2;
            this.showPlus = false;
            this.restrictRange = false;
            this.restrictedMinValue = MinDoubleDataValue;
            this.restrictedMaxValue = MaxDoubleDataValue;
            this.convertFromGMT = true;
            this.textSettings = new GaugeTextSettings();
            this.textSettings.SetToDefaults(true /*isResizable*/, 50f, 25f, "Arial", 12f, false /*bold*/, false /*italic*/, false /*underline*/,
                null /*formatFlags*/, StringAlignment.Near, StringAlignment.Near, Color.White);
            this.testValue = "Text";
        }

        /// <summary>
        /// Property names are strings that must match this class's public property names, including
        /// the nested "TextSettings.RectWidth". The trailing name on some entries is the Enable*
        /// property that controls whether the editor field is active.
        /// </summary>
        protected override void GetPropertyGroups(List<Property.PropertyGroup> propertyGroups)
        {
            base.GetPropertyGroups(propertyGroups);

            Property.PropertyGroup mainSetupPG = new Property.PropertyGroup("Text Settings");
            propertyGroups.Add(mainSetupPG);
            mainSetupPG.Properties.Add(new Property.TextProperty("TextSettings", "Text"));
            mainSetupPG.Properties.Add(new Property.FloatProperty("TextSettings.RectWidth", "Text Rectangle Width", 0.000001f, 2000f, 1f));
            mainSetupPG.Properties.Add(new Property.FloatProperty("TextSettings.RectHeight", "Text Rectangle Height", 0.000001f, 2000f, 1f));

            mainSetupPG = new Property.PropertyGroup("Value Settings");
            propertyGroups.Add(mainSetupPG);
            // The editor offers only the strings in DisplayTypeStrings, which keeps DisplayAs
            // within the values that Configure recognizes.
            mainSetupPG.Properties.Add(new Property.StringsProperty("DisplayAs", "Display As", DisplayTypeStrings, false));
            // The editor limits precision to between 0 and 2000 places.
            mainSetupPG.Properties.Add(new Property.IntProperty("DecimalPrecision", "Decimal Precision", 0, 2000, 1, this, "EnableDecimalPrecision"));
            mainSetupPG.Properties.Add(new Property.BoolProperty("ShowPlus", "Show Plus Sign for Positive Numbers", this, "EnableShowPlus"));
            mainSetupPG.Properties.Add(new Property.BoolProperty("RestrictRange", "Restrict Display Range", this, "EnableRestrictRange"));
            mainSetupPG.Properties.Add(new Property.DoubleProperty("RestrictedMinValue", "Min Display Value", MinDoubleDataValue, MaxDoubleDataValue, 1, this, "EnableRestrictRangeValues"));
            mainSetupPG.Properties.Add(new Property.DoubleProperty("RestrictedMaxValue", "Max Display Value", MinDoubleDataValue, MaxDoubleDataValue, 1, this, "EnableRestrictRangeValues"));
            mainSetupPG.Properties.Add(new Property.BoolProperty("ConvertFromGMT", "Convert from GMT to local time", this, "EnableConvertTimezone"));

            mainSetupPG = new Property.PropertyGroup("Test Settings");
            propertyGroups.Add(mainSetupPG);
            mainSetupPG.Properties.Add(new Property.StringProperty("TestValue", "Test Value", false));
        }

        /// <summary>
        /// The base resizes the component itself, and the text settings then scale by the same
        /// ratios.
        /// </summary>
        public override void ResizeToRect(RectangleF rect, double deltaRatioWidth, double deltaRatioHeight, double deltaCombinedRatio)
        {
            base.ResizeToRect(rect, deltaRatioWidth, deltaRatioHeight, deltaCombinedRatio);
            this.textSettings.Resize(deltaRatioWidth, deltaRatioHeight, deltaCombinedRatio);
        }

        #endregion // Default Properties/Configuration Support

        #region Properties

        [Obfuscation(Exclude = true)]
        public GaugeTextSettings TextSettings
        {
            get
            {
                return this.textSettings;
            }
        }

        [Obfuscation(Exclude = true)]
        public string DisplayAs
        {
            get
            {
                return this.displayType;
            }
            // Every Enable* property depends on displayType, so each is re-announced to refresh
            // the editor. The drawn format changes only once Configure runs again.
            set
            {
                this.displayType = value;

                OnPropertyChanged("EnableDecimalPrecision");
                OnPropertyChanged("EnableShowPlus");
                OnPropertyChanged("EnableRestrictRange");
                OnPropertyChanged("EnableRestrictRangeValues");
                OnPropertyChanged("EnableConvertTimezone");
            }
        }

        /// <summary>
        /// Integer and the date/time types have no fractional digits, so precision is disabled for
        /// them.
        /// </summary>
        [Obfuscation(Exclude = true)]
        public bool EnableDecimalPrecision
        {
            get
            {
                return (this.displayType.Equals("Decimal") ||
                    this.displayType.Equals("Running Time") ||
                    this.displayType.Equals("Degrees") ||
                    this.displayType.Equals("Degrees, Minutes, Seconds"));
            }
        }

        [Obfuscation(Exclude = true)]
        public bool EnableShowPlus
        {
            get
            {
                return (this.displayType.Equals("Integer") ||
                    this.displayType.Equals("Decimal") ||
                    this.displayType.Equals("Running Time") ||
                    this.displayType.Equals("Degrees") ||
                    this.displayType.Equals("Degrees, Minutes, Seconds"));
            }
        }

        /// <summary>
        /// Clamping is offered only for the plain numeric and running-time displays, the same set
        /// that Draw checks.
        /// </summary>
        [Obfuscation(Exclude = true)]
        public bool EnableRestrictRange
        {
            get
            {
                return (this.displayType.Equals("Integer") ||
                    this.displayType.Equals("Decimal") ||
                    this.displayType.Equals("Running Time"));
            }
        }

        /// <summary>
        /// The min and max fields are editable only when clamping is both allowed for this display
        /// type and switched on.
        /// </summary>
        [Obfuscation(Exclude = true)]
        public bool EnableRestrictRangeValues
        {
            get
            {
                return ((this.displayType.Equals("Integer") ||
                    this.displayType.Equals("Decimal") ||
                    this.displayType.Equals("Running Time")) &&
                    this.RestrictRange);
            }
        }

        /// <summary>
        /// Matches by prefix, so "Running Time" is excluded: it does not start with "Time:".
        /// </summary>
        [Obfuscation(Exclude = true)]
        public bool EnableConvertTimezone
        {
            get
            {
                return this.displayType.StartsWith("Time:") ||
                    this.displayType.StartsWith("Date:");
            }
        }

        [Obfuscation(Exclude = true)]
        public int DecimalPrecision
        {
            get
            {
                return this.decimalPrecision;
            }
            set
            {
                this.decimalPrecision = value;
            }
        }

        [Obfuscation(Exclude = true)]
        public bool ShowPlus
        {
            get
            {
                return this.showPlus;
            }
            set
            {
                this.showPlus = value;
            }
        }

        [Obfuscation(Exclude = true)]
        public bool RestrictRange
        {
            get
            {
                return this.restrictRange;
            }
            set
            {
                // EnableRestrictRangeValues depends on this flag, so the editor is told to refresh
                // it.
                this.restrictRange = value;
                OnPropertyChanged("EnableRestrictRangeValues");
            }
        }

        [Obfuscation(Exclude = true)]
        public double RestrictedMinValue
        {
            get
            {
                return this.restrictedMinValue;
            }
            set
            {
                this.restrictedMinValue = value;
            }
        }

        [Obfuscation(Exclude = true)]
        public double RestrictedMaxValue
        {
            get
            {
                return this.restrictedMaxValue;
            }
            set
            {
                this.restrictedMaxValue = value;
            }
        }

        [Obfuscation(Exclude = true)]
        public bool ConvertFromGMT
        {
            get
            {
                return this.convertFromGMT;
            }
            set
            {
                this.convertFromGMT = value;
            }
        }

        [Obfuscation(Exclude = true)]
        public string TestValue
        {
            get
            {
                return this.testValue;
            }
            // Kept as raw text; Draw parses it as a double and uses 0 if it is not a number.
            set
            {
                this.testValue = value;
            }
        }

        #endregion // Properties
    }
}
