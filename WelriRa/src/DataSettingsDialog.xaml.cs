/*
 * Lets the user edit a DataProfile's start/finish distance threshold, whether that threshold is
 * shown, first and last lap exclusion, and how long the last lap time is held. The threshold pair
 * gets a live preview, but the lap settings do not. The constructor snapshots the logger's
 * threshold values and copies all five logger values into this window's public properties. It then
 * builds one Property editor per setting, and those editors read from and write back to the
 * properties. Any close other than OK restores the snapshot and notifies the owner again.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

using WelriRa.Help;
using WelriRa.Settings;
using WelriRa.Property;

namespace WelriRa
{
    /// <summary>
    /// Interaction logic for DataSettingsDialog.xaml
    /// </summary>
    public partial class DataSettingsDialog : Window
    {
        /// <summary>
        /// Callback the owner supplies to hear that the logger's threshold settings changed; it
        /// takes no arguments, so the receiver must read the logger itself.
        /// </summary>
        public delegate void DistanceThresholdChangedDelegate();

        private bool activatedAtLeastOnce = false;
        /// <summary>
        /// Starts true so every close path except OnOK counts as a cancel in OnClosing, including
        /// the title-bar button and OnCancel.
        /// </summary>
        private bool wasCancelled = true;
        private DataProfile logger = null;
        /// <summary>
        /// Snapshot of the two live-previewed settings; OnClosing writes these back into the logger
        /// when the dialog is cancelled.
        /// </summary>
        double oldStartFinishDistanceThreshold;
        bool oldShowDistanceThreshold;
        private DistanceThresholdChangedDelegate distanceThresholdChangedDelegate;
        private DoubleProperty startFinishDistanceThresholdProperty;
        private BoolProperty showDistanceThresholdProperty;
        private BoolProperty ignoreFirstLapProperty;
        private BoolProperty ignoreLastLapProperty;
        private DoubleProperty lapHoldTimeSecsProperty;

        public DataSettingsDialog(bool editingDefaults, DataProfile logger, DistanceThresholdChangedDelegate distanceThresholdChangedDelegate)
        {
            InitializeComponent();

            if (editingDefaults == true)
            {
                WelriRaHelpProvider.SetHelpKeyword(this, "Editing_Default_Data_Settings.html");
            }

            oldStartFinishDistanceThreshold = logger.StartFinishDistanceThreshold;
            oldShowDistanceThreshold = logger.ShowDistanceThreshold;

            this.logger = logger;
            this.distanceThresholdChangedDelegate = distanceThresholdChangedDelegate;
            this.StartFinishDistanceThreshold = logger.StartFinishDistanceThreshold;
            this.ShowDistanceThreshold = logger.ShowDistanceThreshold;
            this.IgnoreFirstLap = logger.IgnoreFirstLap;
            this.IgnoreLastLap = logger.IgnoreLastLap;
            this.LapTimeHoldSecs = logger.LapTimeHoldSecs;

            // Each editor is built with the name of one of this dialog's public properties below
            // and is later handed this dialog through InitializeFrom and ApplyTo, so those strings
            // and the property names go together.
            startFinishDistanceThresholdProperty = new DoubleProperty("StartFinishDistanceThreshold", "Start/Finish Distance Threshold", 0, float.MaxValue, 1.0);
            showDistanceThresholdProperty = new BoolProperty("ShowDistanceThreshold", "Show Distance Threshold");
            ignoreFirstLapProperty = new BoolProperty("IgnoreFirstLap", "Ignore First Lap");
            ignoreLastLapProperty = new BoolProperty("IgnoreLastLap", "Ignore Last Lap");
            lapHoldTimeSecsProperty = new DoubleProperty("LapTimeHoldSecs", "Time to Hold Last Lap Time (secs)", 0, float.MaxValue, 1.0);

            // Runs after the logger values have been copied into this dialog's properties, so the
            // editors start from the logger's settings rather than from property defaults.
            startFinishDistanceThresholdProperty.InitializeFrom(this);
            showDistanceThresholdProperty.InitializeFrom(this);
            ignoreFirstLapProperty.InitializeFrom(this);
            ignoreLastLapProperty.InitializeFrom(this);
            lapHoldTimeSecsProperty.InitializeFrom(this);

            // Both threshold editors share a handler that pushes every edit straight into the
            // logger.
            Property.Property.PropertyChangedDelegate myStartFinishPropertyChangedDelegate = new Property.Property.PropertyChangedDelegate(OnDistanceThresholdChanged);
            startFinishDistanceThresholdProperty.AddUIControls(startFinishStackPanel, myStartFinishPropertyChangedDelegate);
            showDistanceThresholdProperty.AddUIControls(startFinishStackPanel, myStartFinishPropertyChangedDelegate);

            // The lap editors get an empty handler, so their edits stay in the controls until OnOK
            // applies them.
            Property.Property.PropertyChangedDelegate myLapPropertyChangedDelegate = new Property.Property.PropertyChangedDelegate(DoNothing);
            ignoreFirstLapProperty.AddUIControls(lapDisplayStackPanel, myLapPropertyChangedDelegate);
            ignoreLastLapProperty.AddUIControls(lapDisplayStackPanel, myLapPropertyChangedDelegate);
            lapHoldTimeSecsProperty.AddUIControls(lapDisplayStackPanel, myLapPropertyChangedDelegate);

        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);

            // Activated fires each time the window regains focus, so the flag limits restoring the
            // saved window settings to the first activation.
            if (activatedAtLeastOnce == false)
            {
                ApplicationSettings.Singleton.DataSettingsWindowSettings.RestoreWindowSettings(this);
                activatedAtLeastOnce = true;
            }
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
            // e.Cancel is read after base.OnClosing, so a handler that vetoes the close also skips
            // the restore. The lap settings need no restore because this dialog never writes them
            // into the logger.
            if (wasCancelled == true && e.Cancel == false)
            {
                logger.StartFinishDistanceThreshold = oldStartFinishDistanceThreshold;
                logger.ShowDistanceThreshold = oldShowDistanceThreshold;
                if (distanceThresholdChangedDelegate != null)
                {
                    distanceThresholdChangedDelegate();
                }
            }
            // Window settings are stored on every close, whether OK or cancelled.
            ApplicationSettings.Singleton.DataSettingsWindowSettings.StoreWindowSettings(this);
        }

        [Obfuscation(Exclude = true)]
        public double StartFinishDistanceThreshold { get; set; }
        [Obfuscation(Exclude = true)]
        public bool ShowDistanceThreshold { get; set; }
        [Obfuscation(Exclude = true)]
        public bool IgnoreFirstLap { get; set; }
        [Obfuscation(Exclude = true)]
        public bool IgnoreLastLap { get; set; }
        [Obfuscation(Exclude = true)]
        public double LapTimeHoldSecs { get; set; }
        public bool Cancelled { get { return wasCancelled; } }

        /// <summary>
        /// Runs on each change in either threshold editor. It copies both editor values into this
        /// dialog, writes them into the logger and then calls the owner's delegate if one was
        /// given.
        /// </summary>
        private void OnDistanceThresholdChanged()
        {
            startFinishDistanceThresholdProperty.ApplyTo(this);
            showDistanceThresholdProperty.ApplyTo(this);
            logger.ShowDistanceThreshold = ShowDistanceThreshold;
            logger.StartFinishDistanceThreshold = StartFinishDistanceThreshold;
            if (distanceThresholdChangedDelegate != null)
            {
                distanceThresholdChangedDelegate();
            }
        }

        private void DoNothing()
        {
        }

        /// <summary>
        /// Applies all five editors, including the threshold pair already applied during preview.
        /// It clears wasCancelled before Close so OnClosing keeps the logger's current values. The
        /// lap values reach the owner only through this dialog's properties.
        /// </summary>
        private void OnOK(object target, RoutedEventArgs e)
        {
            startFinishDistanceThresholdProperty.ApplyTo(this);
            showDistanceThresholdProperty.ApplyTo(this);
            ignoreFirstLapProperty.ApplyTo(this);
            ignoreLastLapProperty.ApplyTo(this);
            lapHoldTimeSecsProperty.ApplyTo(this);

            wasCancelled = false;
            Close();
        }

        /// <summary>
        /// Closing without OK makes OnClosing put back the snapshot values and notify the caller
        /// again, so any preview returns to the state it had before the dialog opened.
        /// </summary>
        private void OnCancel(object target, RoutedEventArgs e)
        {
            Close();
        }
    }
}
