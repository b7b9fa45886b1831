/*
 * Runs a WPF dialog that collects a name, organization, serial number and activation profile,
 * shows how much of the trial remains, and lets the user start or continue the trial, activate
 * online, or cancel. The constructor fills the fields from the caller's stored values and, only
 * when a trial has already begun, starts a one-second timer that refreshes the remaining time from
 * LicenseManager.Singleton. Activation cleans the input, checks the serial number against a fixed
 * pattern, then calls LicenseManager.Singleton.Activate and closes only when that returns null.
 * After the window closes, the caller reads Cancelled, TrialMode, FullyActivated and the copied
 * field values to decide what to do next.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System.Windows.Forms;

using WelriRa.Settings;

namespace WelriRa
{
    /// <summary>
    /// Interaction logic for ActivationDialog.xaml
    /// </summary>
    public partial class ActivationDialog : Window
    {
        /// <summary>
        /// Created only when a trial is under way; the expired branch of the tick handler depends
        /// on this, because GetTrialTimeInfo reports expiry only for a started trial.
        /// </summary>
        private Timer timeRemainingUpdateTimer;
        /// <summary>
        /// Starts true, so closing the window any way other than Trial or Activate, including the
        /// title-bar close box, reports a cancellation.
        /// </summary>
        private bool cancelled = true;
        private bool trialMode = false;
        private bool activated = false;
        private bool trialStarted;

        /// <summary>
        /// Keeps whitespace, letters, digits and punctuation other than the comma, then trims.
        /// Symbols such as '+' or '$' are not punctuation and are also dropped. For example, "Acme,
        /// Inc." becomes "Acme Inc." and modified is set to true. Commas are removed because
        /// LicenseManager joins fields with commas.
        /// </summary>
        private string CleanupInputField(string field, out bool modified)
        {
            string output = "";
            foreach (char c in field)
            {
                if (char.IsWhiteSpace(c) || char.IsLetterOrDigit(c) || ((char.IsPunctuation(c)) && (c != ',')))
                {
                    output += c;
                }
            }
            output = output.Trim();
            // The caller has already trimmed the text, so leading or trailing spaces alone never
            // count as a change.
            modified = !field.Equals(output);
            return output;
        }

        /// <summary>
        /// Rewrites the boxes in place, so the user sees the cleaned text. The serial number is
        /// only trimmed because OnClickActivate checks its characters separately. Returns true when
        /// the name or the organization lost characters.
        /// </summary>
        private bool CleanupInputFields()
        {
            bool m1, m2;
            this.nameTextBox.Text = CleanupInputField(this.nameTextBox.Text.Trim(), out m1);
            this.organizationTextBox.Text = CleanupInputField(this.organizationTextBox.Text.Trim(), out m2);
            this.serialNumberTextBox.Text = this.serialNumberTextBox.Text.Trim();
            return m1 || m2;
        }

        public ActivationDialog(bool trialStarted, string name, string organization, string serialNumber, int activationProfile)
        {
            InitializeComponent();

            this.trialStarted = trialStarted;

            nameTextBox.Text = name;
            organizationTextBox.Text = organization;
            serialNumberTextBox.Text = serialNumber;
            // Used directly as the combo box index, so the stored profile number must match the
            // order of the items.
            profileComboBox.SelectedIndex = activationProfile;
            CleanupInputFields();

            trialTimeProgressBar.Minimum = 0;
            // The range is measured in seconds, so the tick handler can assign elapsed seconds
            // directly; a 30-day trial gives a maximum of 2,592,000.
            trialTimeProgressBar.Maximum = LicenseManager.Singleton.TrialLength.TotalSeconds;
            trialTimeProgressBar.Value = 0;

            if (trialStarted)
            {
                this.timeRemainingUpdateTimer = new Timer();
                this.timeRemainingUpdateTimer.Interval = 1000;
                this.timeRemainingUpdateTimer.Tick += new EventHandler(timeRemainingUpdateTimer_Tick);
                this.timeRemainingUpdateTimer.Start();
            }
            // Called once by hand so the text and bar are filled before the first tick, and also
            // when no timer was created.
            timeRemainingUpdateTimer_Tick(null, null);
        }

        private void timeRemainingUpdateTimer_Tick(object sender, EventArgs e)
        {
            TimeSpan trialTimeElapsed = new TimeSpan();
            string timeRemainingString = "";
            bool expired = false;

            // The locals start as zero, empty and false because GetTrialTimeInfo assigns them only
            // on some paths.
            LicenseManager.Singleton.GetTrialTimeInfo(ref trialTimeElapsed, ref timeRemainingString, ref expired);

            trialTimeTextBox.Text = "Remaining Trial Time: " + timeRemainingString;
            if (expired)
            {
                // Only reached when a trial has started, so the timer exists at this point.
                if (timeRemainingUpdateTimer.Enabled)
                    timeRemainingUpdateTimer.Stop();
                trialTimeProgressBar.Value = trialTimeProgressBar.Maximum;
                trialButton.IsEnabled = false;
                return;
            }

            // When no trial has started, the elapsed time stays zero and the bar stays empty.
            trialTimeProgressBar.Value = trialTimeElapsed.TotalSeconds;
        }

        /// <summary>
        /// Does not set ActivationProfile, so that property keeps its default value after the user
        /// chooses the trial.
        /// </summary>
        private void OnClickTrial(object sender, RoutedEventArgs redevent)
        {
            CleanupInputFields();
            this.RegName = this.nameTextBox.Text;
            this.Organization = this.organizationTextBox.Text;
            this.SerialNumber = this.serialNumberTextBox.Text;
            this.trialMode = true;
            this.cancelled = false;
            Close();
        }

        private void OnClickWebsite(object sender, RoutedEventArgs redevent)
        {
            //jump to website
            Process.Start(ApplicationSettings.Singleton.ProductWebURL);
        }

        private void BadSerialNumberFormatMessage(string format)
        {
            LanvaVanMessageBox.Show("The serial number you entered is not in the right format.\n" +
                         "Serial number should be formatted like:\n" +
                         format,
                         "Invalid Serial Number");
        }

        /// <summary>
        /// Runs the checks in a fixed order: cleanup, a required name, a required serial number,
        /// its length, its pattern, the invalid-character notice, and only then the server call.
        /// Any failure shows a message and leaves the dialog open.
        /// </summary>
        private void OnClickActivate(object sender, RoutedEventArgs redevent)
        {
            try
            {
                bool m = CleanupInputFields();

                if (string.IsNullOrEmpty(this.nameTextBox.Text))
                {
                    LanvaVanMessageBox.Show("Name is required for activation.\nPlease enter your name.",
                                 "Missing Name");
                    return;
                }

                if (string.IsNullOrEmpty(this.serialNumberTextBox.Text))
                {
                    LanvaVanMessageBox.Show("Serial number is required for activation.\nPlease enter your LanvaVan serial number.",
                                 "Missing Serial Number");
                    return;
                }

                // Each 'X' position must hold a letter or digit and every other position must be
                // '-'. For example, "AB1-2C3D4-5E6F7-8G9H-0J1K" passes, while a space where a dash
                // belongs fails.
                string SERIAL_NUMBER_FORMAT = "XXX-XXXXX-XXXXX-XXXX-XXXX";
                if (this.serialNumberTextBox.Text.Length != SERIAL_NUMBER_FORMAT.Length)
                {
                    BadSerialNumberFormatMessage(SERIAL_NUMBER_FORMAT);
                    return;
                }

                for (int i = 0; i < this.serialNumberTextBox.Text.Length; ++i)
                {
                    if (SERIAL_NUMBER_FORMAT[i] == 'X')
                    {
                        if (Char.IsLetterOrDigit(this.serialNumberTextBox.Text[i]) == false)
                        {
                            BadSerialNumberFormatMessage(SERIAL_NUMBER_FORMAT);
                            return;
                        }
                    }
                    else if (this.serialNumberTextBox.Text[i] != '-')
                    {
                        BadSerialNumberFormatMessage(SERIAL_NUMBER_FORMAT);
                        return;
                    }
                }

                // The boxes already hold the cleaned text, so a second click finds nothing to
                // remove and goes on to activation.
                if (m == true) {
                    LanvaVanMessageBox.Show("One or more invalid characters were removed from your name and/or organization.\nPlease verify contents are acceptable then click Activate again.", "Invalid Characters Entered");
                    return;
                }

                // Returns null on success, otherwise the text to show the user.
                string errMessage = LicenseManager.Singleton.Activate(this.nameTextBox.Text, this.organizationTextBox.Text, this.serialNumberTextBox.Text, this.profileComboBox.SelectedIndex);
                if (errMessage != null)
                {
                    LanvaVanMessageBox.Show(errMessage, "Activation Failed");
                    return;
                }

                // Copied only after a successful server call, so a failed attempt leaves these
                // properties unset.
                this.RegName = this.nameTextBox.Text;
                this.Organization = this.organizationTextBox.Text;
                this.SerialNumber = this.serialNumberTextBox.Text;
                this.ActivationProfile = this.profileComboBox.SelectedIndex;
                this.cancelled = false;
                this.trialMode = false;
                this.activated = true;
                LanvaVanMessageBox.Show("Activation successful!", "Success!");
                Close();
            }
            catch (Exception e)
            {
                // The trace records the full exception, but the user sees only its message.
                Trace.WriteLine("Error activating:\n" + e);
                LanvaVanMessageBox.Show("Error activating:\n" + e.Message);
            }
        }

        private void OnClickCancel(object sender, RoutedEventArgs redevent)
        {
            this.cancelled = true;
            Close();
        }

        /// <summary>
        /// Filled only by the Trial or successful Activate paths; after a cancel they keep their
        /// defaults.
        /// </summary>
        public string RegName { get; set; }
        public string Organization { get; set; }
        public string SerialNumber { get; set; }
        public int ActivationProfile { get; set; }
        public bool Cancelled { get { return this.cancelled; } }
        public bool TrialMode { get { return this.trialMode; } }
        public bool FullyActivated { get { return this.activated; } }
    }
}
