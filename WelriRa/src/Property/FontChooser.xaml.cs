/*
 * Modal dialog that edits a TextProperty in place: font family, size, bold, italic, underline,
 * orientation, and horizontal and vertical alignment. Each change goes to the property at once and
 * is mirrored on the sampleText preview. The constructor snapshots the property, fills the family
 * list from a static font cache built once per process, maps the property's current values to
 * combo-box indexes, and finally runs the style setters so the preview starts in step. Family
 * names are shown in the current UI language, or the closest related one, as chosen by
 * GetDisplayName. Cancel, or any close without OK, restores the snapshot in OnClosed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace WelriRa.Property
{
    /// <summary>
    /// Interaction logic for FontChooser.xaml
    /// </summary>
    public partial class FontChooser : System.Windows.Window
    {       
        private bool activatedAtLeastOnce = false;

        /// <summary>
        /// TextSize and the style properties below are exposed through grid.DataContext; each
        /// setter writes the TextProperty and updates the preview together.
        /// </summary>
        public float TextSize
        {
            get { return this.textProperty.FontSize; }

            set
            {
                textProperty.FontSize = value;
                this.sampleText.FontSize = value;
            }
        }

        public bool Bold
        {
            set
            {
                textProperty.Bold = value;
                if (value == true)
                {
                    this.sampleText.FontWeight = FontWeights.Bold;
                }
                else
                {
                    this.sampleText.FontWeight = FontWeights.Regular;
                }
            }
            get { return textProperty.Bold; }
        }

        public bool Italic
        {
            set
            {
                textProperty.Italic = value;
                if (value == true)
                {
                    this.sampleText.FontStyle = FontStyles.Italic;
                }
                else
                {
                    this.sampleText.FontStyle = FontStyles.Normal;
                }
            }
            get { return textProperty.Italic; }
        }

        public bool Underline
        {
            set
            {
                textProperty.Underline = value;
                // Decorations are cleared first, so setting the value repeatedly never stacks a
                // second underline.
                this.sampleText.TextDecorations.Clear();
                if (value == true)
                {
                    this.sampleText.TextDecorations.Add(System.Windows.TextDecorations.Underline);
                }
            }
            get { return textProperty.Underline; }
        }

        /// <summary>
        /// Static caches shared by all FontChooser windows; fontFamilyNames[i] is the display name
        /// of fontFamilies[i], and the constructor relies on that pairing.
        /// </summary>
        static private List<string> fontFamilyNames = new List<string>();
        static private List<System.Windows.Media.FontFamily> fontFamilies = new List<System.Windows.Media.FontFamily>();
        static private bool fontsLoaded = false;

        private void LoadFonts()
        {            
            if (fontsLoaded == false)
            {
                foreach (System.Windows.Media.FontFamily fontFamily in System.Windows.Media.Fonts.SystemFontFamilies)
                {
                    string name = GetDisplayName(fontFamily.FamilyNames);

                    try
                    {
                        // The System.Drawing family is built only as a test and disposed at once.
                        // Names it rejects with ArgumentException are left out, so the
                        // System.Drawing lookup in OnFontFamilyChanged only ever sees names that
                        // passed this test.
                        using (System.Drawing.FontFamily drawingFamily = new System.Drawing.FontFamily(name))
                        {
                        }
                    }
                    catch (System.ArgumentException)
                    {
                        // Font family couldn't be processed by System.Drawing.
                        // Exclude the font family from the list.
                        continue;
                    }

                    // Both lists are appended together so their indexes stay aligned.
                    fontFamilyNames.Add(name);                    
                    fontFamilies.Add(fontFamily);
                }
                
                // The flag is set only after the loop, so the cache is built once per process and
                // later dialogs reuse it.
                fontsLoaded = true;
            }
        }

        TextProperty textProperty;
        TextProperty origTextProperty;
        bool okClicked;

        public FontChooser(TextProperty textProperty)
        {
            InitializeComponent();

            this.textProperty = textProperty;
            // The snapshot is taken before any control is set, so OnClosed can put back the values
            // the dialog opened with.
            this.origTextProperty = new TextProperty(textProperty);
                      
            this.fontSize.Text = this.TextSize.ToString();

            this.LoadFonts();
            
            int index = 0;
            foreach (string name in fontFamilyNames)
            {
                TextBlock textBlock = new TextBlock();
                textBlock.Text = name;
                // The index walks fontFamilies in step with fontFamilyNames, so each entry is
                // drawn in its own typeface.
                textBlock.FontFamily = fontFamilies[index++];
                this.familyComboBox.Items.Add(textBlock);

                // The stored face must equal the display name exactly, case included; if several
                // entries match, the last one wins.
                if (textProperty.FontFace.Equals(textBlock.Text))
                {
                    this.familyComboBox.SelectedItem = textBlock;
                }
            }

            // If nothing matched, select the first item in the list.
            if (this.familyComboBox.SelectedItem == null)
            {
                this.familyComboBox.SelectedItem = this.familyComboBox.Items[0];
            }           

            // Bindings inside the grid resolve against this window's properties.
            this.grid.DataContext = this;            

            // A null Direction means horizontal text at index 0; any other value shows as vertical
            // at index 1, the same mapping OnOrientationChanged decodes.
            if (textProperty.Direction == null)
            {
                this.orientationComboBox.SelectedIndex = 0;
            }
            else
            {
                this.orientationComboBox.SelectedIndex = 1;
            }
            
            // Indexes 0, 1 and 2 stand for Near, Center and Far, the same order the alignment
            // handlers decode.
            switch (textProperty.Align)
            {
                case System.Drawing.StringAlignment.Near:
                    this.alignComboBox.SelectedIndex = 0;
                    break;
                case System.Drawing.StringAlignment.Center:
                    this.alignComboBox.SelectedIndex = 1;
                    break;
                case System.Drawing.StringAlignment.Far:
                    this.alignComboBox.SelectedIndex = 2;
                    break;
            }

            switch (textProperty.VAlign)
            {
                case System.Drawing.StringAlignment.Near:
                    this.vAlignComboBox.SelectedIndex = 0;
                    break;
                case System.Drawing.StringAlignment.Center:
                    this.vAlignComboBox.SelectedIndex = 1;
                    break;
                case System.Drawing.StringAlignment.Far:
                    this.vAlignComboBox.SelectedIndex = 2;
                    break;
            }

            // Set the start values so that the bindings
            // work properly.
            this.TextSize = textProperty.FontSize;
            // Running the setters here also applies each style to the preview, since every setter
            // writes both the property and sampleText.
            this.Bold = textProperty.Bold;
            this.Italic = textProperty.Italic;
            this.Underline = textProperty.Underline;            
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);

            if (activatedAtLeastOnce == false)
            {
               activatedAtLeastOnce = true;
               // Without the flag, every later activation, such as refocusing the dialog, would
               // move it back to the stored placement.
               Settings.ApplicationSettings.Singleton.FontWindowSettings.RestoreWindowSettings(this);
            }
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
            // Placement is saved on every close, whether OK or cancel.
            Settings.ApplicationSettings.Singleton.FontWindowSettings.StoreWindowSettings(this);
        }

        /// <summary>
        /// Removes the suffix of a potentially hierarchical RFC 3066-compliant language tag.
        /// </summary>
        private static string TrimSuffix(string tag)
        {
            // For example, "zh-Hant-TW" gives "zh-Hant" and "en" stays "en"; a dash at index 0 is
            // not treated as a separator.
            int suffixBegin = tag.LastIndexOf('-');

            if (suffixBegin > 0)
            {
                return tag.Substring(0, suffixBegin);
            }

            return tag;
        }

        /// <summary>
        /// Returns whether one RFC 3066-compliant language tag is a prefix of another.
        /// </summary>
        private static bool IsPrefixOf(string prefix, string tag)
        {
            // The checks run in this order so that tag[prefix.Length] is in range. "en" is a
            // prefix of "en-US" but not of "en" itself or of "eng", since the next character must
            // be a dash.
            return prefix.Length < tag.Length &&
                   tag[prefix.Length] == '-' &&
                   string.CompareOrdinal(prefix, 0, tag, 0, prefix.Length) == 0;
        }

        /// <summary>
        /// Implements a partial sort order on how two language tags are similar.
        /// </summary>
        private static int GetRelatedness(System.Windows.Markup.XmlLanguage keyLang,
                                          System.Windows.Markup.XmlLanguage userLang)
        {
            // Scores are 2, 1 or 0. For user fr-CA against key fr-FR, the key is not a dash-prefix
            // of the user tag and the user's parent fr differs from fr-FR, so the score is not 2.
            // The trimmed user tag fr is a prefix of fr-FR, so the score is 1. Against key en-FR
            // neither test holds, so the score is 0.
            try
            {
                System.Globalization.CultureInfo keyCulture = System.Globalization.CultureInfo.GetCultureInfoByIetfLanguageTag(keyLang.IetfLanguageTag);
                System.Globalization.CultureInfo userCulture = System.Globalization.CultureInfo.GetCultureInfoByIetfLanguageTag(userLang.IetfLanguageTag);

                // A specific user culture is replaced by its parent, for example fr-CA by fr, so
                // the comparisons below test against the neutral language.
                if (!userCulture.IsNeutralCulture)
                {
                    userCulture = userCulture.Parent;
                }

                // If the languages start with the same characters or
                // if the user culture is the parent of the key culture
                if (IsPrefixOf(keyLang.IetfLanguageTag, userLang.IetfLanguageTag)
                    || userCulture.Equals(keyCulture))
                {
                    // Key language tag is an exact match or a more specific superset of user language tag
                    return 2;
                }
                else
                    // For example, user language is "fr-CA" and existing key is either
                    //  "fr" or "fr-FR".  NOTE: In particular does not match "en-FR" keys.
                    if (IsPrefixOf(TrimSuffix(userLang.IetfLanguageTag), keyLang.IetfLanguageTag)
                    || userCulture.Equals(keyCulture.Parent))
                {
                    // Key language tag is a less specific subset of user language tag
                    // OR both are less specific subsets
                    return 1;
                }
            }
            catch (ArgumentException)
            {
                // GetCultureInfoByIetfLanguageTag may fail if BCP 47 language tag is unknown
            }

            // This is reached for unrelated tags and for tags that could not be resolved.
            return 0;
        }

        /// <summary>
        /// Get the string associated with the specified language from a
        /// LanguageSpecificStringDictionary.  If a match for the specified
        /// language is not found, a partial sort function is used to find
        /// a similar match.
        /// </summary>
        static private string GetDisplayName(System.Windows.Media.LanguageSpecificStringDictionary nameDictionary)
        {
            // ordinarily, we show the font name in the local language
            // since we assume that non-English speakers (or whoever the FontSelector UI'd be localized to)
            // will be more likely to recognize their own language.
            System.Windows.Markup.XmlLanguage lang = System.Windows.Markup.XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentUICulture.IetfLanguageTag);

            string name;

            // An exact entry for the UI language wins outright, without any scoring.
            if (nameDictionary.TryGetValue(lang, out name))
            {
                return name;
            }
            else
            {
                // The font doesn't express its name in this language, so
                // use heuristics to find a language that is similar
                int relatedness = -1;

                // take first name in case there is no match
                string resultName = String.Empty;

                // Relatedness starts at -1, so the first pair always takes the lead; after that,
                // only a strictly higher score replaces it. Among equal scores, the earliest pair
                // in the dictionary's order is kept, and an empty dictionary returns String.Empty.
                foreach (KeyValuePair<System.Windows.Markup.XmlLanguage, string> pair in nameDictionary)
                {
                    int score = GetRelatedness(pair.Key, lang);

                    if (score > relatedness)
                    {
                        resultName = pair.Value;
                        relatedness = score;
                    }
                }

                return resultName;
            }
        }

        public void OnFontFamilyChanged(object sender, SelectionChangedEventArgs e)
        {
            // Items are the TextBlocks built in the constructor; Text holds the display name that
            // FontFace stores.
            TextBlock selected = this.familyComboBox.SelectedItem as TextBlock;
            textProperty.FontFace = selected.Text;
            sampleText.FontFamily = selected.FontFamily;

            // Disable the bold, italic, and underline buttons if the corresponding
            // feature isn't available in the font.
            System.Drawing.FontFamily drawingFamily = new System.Drawing.FontFamily(selected.Text);

            // Each style is tested on its own. When a style is missing, its box is disabled and
            // unchecked; when it is present, the box is only re-enabled, and its checked state
            // stays as the user left it.
            if (drawingFamily.IsStyleAvailable(System.Drawing.FontStyle.Bold))
            {
                this.boldCheckBox.IsEnabled = true;
            }
            else
            {
                this.boldCheckBox.IsEnabled = false;
                this.boldCheckBox.IsChecked = false;
            }

            if (drawingFamily.IsStyleAvailable(System.Drawing.FontStyle.Italic))
            {
                this.italicCheckBox.IsEnabled = true;
            }
            else
            {
                this.italicCheckBox.IsEnabled = false;
                this.italicCheckBox.IsChecked = false;
            }

            if (drawingFamily.IsStyleAvailable(System.Drawing.FontStyle.Underline))
            {
                this.underlineCheckBox.IsEnabled = true;
            }
            else
            {
                this.underlineCheckBox.IsEnabled = false;
                this.underlineCheckBox.IsChecked = false;
            }
        }

        /// <summary>
        /// Accepts text that parses as a float from 1 to 200 inclusive: "12" passes, while "0",
        /// "201" and any unparseable text fail.
        /// </summary>
        private bool IsValidFontSize(string valueString, out float value)
        {
            value = -1;

            if (float.TryParse(valueString, out value) == false)
            {
                return false;
            }

            if (value < 1 || value > 200)
            {
                return false;
            }

            return true;
        }

        public void OnFontSizeChanged(object sender, TextChangedEventArgs e)
        {
            float value = -1;

            // Invalid text is replaced with the last accepted size, so the box falls back to
            // TextSize. Replacing Text raises this handler again, this time with valid text.
            if (IsValidFontSize(this.fontSize.Text, out value) == false)
            {
                this.fontSize.Text = this.TextSize.ToString();
                e.Handled = true;
                return;
            }

            this.TextSize = value;
        }        

        public void OnClickFontSizeDec(object sender, RoutedEventArgs e)
        {
            float value = -1;
            // Parsing relies on the box holding a valid number, which OnFontSizeChanged maintains.
            // A step that would leave the 1 to 200 range, for example from 1 down to 0, is dropped
            // and the text stays as it was.
            string newValue = (float.Parse(this.fontSize.Text) - 1).ToString();
            if (IsValidFontSize(newValue, out value))
            {
                this.fontSize.Text = newValue;
            }

            ConditionallySpeedUpTimer(sender);
        }

        public void OnClickFontSizeInc(object sender, RoutedEventArgs e)
        {
            float value = -1;
            // Works the same as the decrement; for example, 200 + 1 = 201 is rejected.
            string newValue = (float.Parse(this.fontSize.Text) + 1).ToString();
            if (IsValidFontSize(newValue, out value))
            {
                this.fontSize.Text = newValue;
            }

            ConditionallySpeedUpTimer(sender);
        }

        /// <summary>
        /// Time of the last interval change; it is set on mouse down and again each time the repeat
        /// speeds up.
        /// </summary>
        private DateTime spinTimerIntervalChangeTime;

        public void OnMouseDownFontSizeChangeButton(object sender, MouseEventArgs e)
        {
            // Set the interval to 500ms, then conditionally
            // reduce it as the user holds the mouse
            // button down longer.  Eventually it will go down
            // to 1ms, which is very quick.
            ((RepeatButton)sender).Interval = 500;
            this.spinTimerIntervalChangeTime = DateTime.Now;
        }

        protected void ConditionallySpeedUpTimer(object sender)
        {
            const int changeIntervalInSeconds = 3;
            const double changeIntervalRatio = 0.3;

            DateTime now = DateTime.Now;
            // This runs on each repeat click, but the interval changes only once at least three
            // seconds have passed since the last change.
            if ((now - this.spinTimerIntervalChangeTime).Seconds >= changeIntervalInSeconds)
            {                
                RepeatButton repeatButton = (RepeatButton)sender;
                // Each step cuts the interval to 30% of its value: 500, 150, 45, 13, 3, then 1 ms.
                // Math.Max keeps it from going below 1.
                repeatButton.Interval = (int)Math.Max(1, repeatButton.Interval * changeIntervalRatio);
                this.spinTimerIntervalChangeTime = now;
            }
        }

        public void OnOrientationChanged(object sender, SelectionChangedEventArgs e)
        {            
            int selectedIndex = this.orientationComboBox.SelectedIndex;
            // Index 0 is horizontal. Any other index is vertical, stored as DirectionVertical and
            // previewed by rotating the sample 90 degrees.
            switch (selectedIndex)
            {
                case 0:
                    textProperty.Direction = null;
                    this.sampleText.LayoutTransform = null;
                    break;
                default:                    
                    textProperty.Direction = System.Drawing.StringFormatFlags.DirectionVertical;
                    this.sampleText.LayoutTransform = new RotateTransform(90);
                    break;
            }           
        }

        public void OnHorizontalAlignmentChanged(object sender, SelectionChangedEventArgs e)
        {            
            int selectedIndex = this.alignComboBox.SelectedIndex;
            // Any index other than 0 or 1 falls to Far, including -1 when nothing is selected.
            switch (selectedIndex)
            {
                case 0:
                    textProperty.Align = System.Drawing.StringAlignment.Near;
                    this.sampleText.HorizontalContentAlignment = HorizontalAlignment.Left;
                    break;
                case 1:                    
                    textProperty.Align = System.Drawing.StringAlignment.Center;
                    this.sampleText.HorizontalContentAlignment = HorizontalAlignment.Center;
                    break;
                default:                    
                    textProperty.Align = System.Drawing.StringAlignment.Far;
                    this.sampleText.HorizontalContentAlignment = HorizontalAlignment.Right;
                    break;
            }            
        }

        public void OnVerticalAlignmentChanged(object sender, SelectionChangedEventArgs e)
        {
            int selectedIndex =  this.vAlignComboBox.SelectedIndex;
            // Near, Center and Far appear as top, center and bottom in the preview; any index
            // other than 0 or 1 goes to Far.
            switch (selectedIndex)
            {
                case 0:                    
                    textProperty.VAlign = System.Drawing.StringAlignment.Near;
                    this.sampleText.VerticalContentAlignment = VerticalAlignment.Top;
                    break;
                case 1:                    
                    textProperty.VAlign = System.Drawing.StringAlignment.Center;
                    this.sampleText.VerticalContentAlignment = VerticalAlignment.Center;
                    break;
                default:                    
                    textProperty.VAlign = System.Drawing.StringAlignment.Far;
                    this.sampleText.VerticalContentAlignment = VerticalAlignment.Bottom;
                    break;
            }   
        }

        private void OnOK(object target, RoutedEventArgs e)
        {
            // The flag is set before Close because OnClosed, raised during Close, reads it.
            this.okClicked = true;
            this.Close();
        }

        protected override void OnClosed(EventArgs e)
        {
            // Any close without OK ends up here, including Cancel and the window's own close
            // button, and every live edit is undone at once.
            if (okClicked == false)
            {
                // The user cancelled.  Restore original properties.
                textProperty.CopyValuesFrom(this.origTextProperty);
            }

            base.OnClosed(e);           
        }

        void OnCancel(object target, RoutedEventArgs e)
        {
            this.Close();
        }        
    }
}
