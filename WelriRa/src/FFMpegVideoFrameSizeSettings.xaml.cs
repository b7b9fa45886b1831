/*
 * Backs a dialog that edits a VideoProfile's frame size and frame rate through two combo boxes.
 * Combo index 0 means Auto, and index i stands for entry i - 1 of the frameSizes or frameRates
 * table. LoadComboBoxes maps the profile's strings to an index when the dialog opens, and
 * okButton_Click maps the chosen indices back to strings before closing.
 */
using System;
using System.Windows.Controls;

namespace WelriRa
{
    class FrameSize
    {
        public int Width;
        public int Height;
    }

    class FrameRate
    {
        public int numerator;
        public int denominator;
    }

    public partial class FFMpegVideoSettings
    {
        const string AUTO_STRING = "Auto";
        VideoProfile vp;
        
        FrameSize[] frameSizes = new FrameSize[] {
            new FrameSize { Width = 1920, Height = 1080 },
            new FrameSize { Width = 1280, Height = 720 },
            new FrameSize { Width = 1280, Height = 960 },
            new FrameSize { Width = 720, Height = 480 },
            new FrameSize { Width = 640, Height = 480 },
            new FrameSize { Width = 320, Height = 240 }
        };

        FrameSize[] aspectRatios = new FrameSize[] {
            new FrameSize { Width = 16, Height = 9 },
            new FrameSize { Width = 5, Height = 4 },
            new FrameSize { Width = 1, Height = 1 }
        };

        /// <summary>
        /// Each entry is kept as the numerator and denominator pair that gets written to the
        /// profile.
        /// </summary>
        FrameRate[] frameRates = new FrameRate[] {
            new FrameRate { numerator = 1001, denominator = 60000 },
            new FrameRate { numerator = 1001, denominator = 30000 },
            new FrameRate { numerator = 1, denominator = 60 },
            new FrameRate { numerator = 1, denominator = 30 },
            new FrameRate { numerator = 1, denominator = 25 }
        };

        public FFMpegVideoSettings(VideoProfile vp)
        {
            // InitializeComponent creates the combo boxes, so LoadComboBoxes has to run after it.
            DataContext = vp;
            this.vp = vp;

            InitializeComponent();
            LoadComboBoxes(vp);
        }

        // Validates the values in the form and, if successful, applies the changes to the VideoParameters structure
        private void okButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // When index 0 is selected, both width and height, and both rate fields, are set to
            // the Auto string together.
            vp.Width = (FrameSizeComboBox.SelectedIndex == 0) ? AUTO_STRING : frameSizes[FrameSizeComboBox.SelectedIndex - 1].Width.ToString();
            vp.Height = (FrameSizeComboBox.SelectedIndex == 0) ? AUTO_STRING : frameSizes[FrameSizeComboBox.SelectedIndex - 1].Height.ToString();
            vp.FrameRateNum = (FrameRateComboBox.SelectedIndex == 0) ? AUTO_STRING : frameRates[FrameRateComboBox.SelectedIndex - 1].numerator.ToString();
            vp.FrameRateDenom = (FrameRateComboBox.SelectedIndex == 0) ? AUTO_STRING : frameRates[FrameRateComboBox.SelectedIndex - 1].denominator.ToString();

            Close();
        }

        // Loads the combo boxes and displays the values in the vp parameter
        private void LoadComboBoxes(VideoProfile vp)
        {
            // Check if the frame size is defaulted or custom
            FrameSizeComboBox.SelectedIndex = (vp.Width == AUTO_STRING) ? 0 : (Array.FindIndex<FrameSize>(frameSizes, frameSize => int.Parse(vp.Width) == frameSize.Width && int.Parse(vp.Height) == frameSize.Height) + 1);

            // Check if the frame rate is defaulted or custom
            FrameRateComboBox.SelectedIndex = (vp.FrameRateNum == AUTO_STRING) ? 0 : (Array.FindIndex<FrameRate>(frameRates, frameRate => int.Parse(vp.FrameRateNum) == frameRate.numerator && int.Parse(vp.FrameRateDenom) == frameRate.denominator) + 1);
        }
    }
}
