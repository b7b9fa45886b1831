using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Forms;
using WelriRa.Settings;

namespace WelriRa
{
    /// <summary>
    /// Interaction logic for AboutDialog.xaml
    /// </summary>
    public partial class AboutDialog : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Window to centre over; read only on the first activation.
        /// </summary>
        private Window parentWindow;
        /// <summary>
        /// Ensures centring happens once, not on every later focus change.
        /// </summary>
        private bool activatedAtLeastOnce = false;
        private Timer timeRemainingUpdateTimer;

        public AboutDialog(Window parentWindow)
        {
            InitializeComponent();
            this.parentWindow = parentWindow;

            // Bindings in the XAML resolve against this window's own properties below.
            this.DataContext = this;

            deactivateButton.IsEnabled = false;
            deactivateButton.Visibility = System.Windows.Visibility.Hidden;

            licenseStateTextBlock.IsEnabled = false;
            licenseStateTextBlock.Visibility = System.Windows.Visibility.Hidden;
            licenseStateTextBox.IsEnabled = false;
            licenseStateTextBox.Visibility = System.Windows.Visibility.Hidden;

            serialNumberTextBlock.IsEnabled = false;
            serialNumberTextBlock.Visibility = System.Windows.Visibility.Hidden;
            serialNumberTextBox.IsEnabled = false;
            serialNumberTextBox.Visibility = System.Windows.Visibility.Hidden;

            okButton.Focus();
        }

        /// <summary>
        /// Raising the change notice makes WPF call the LicenseState getter again, so the bound
        /// text refreshes on each tick.
        /// </summary>
        private void timeRemainingUpdateTimer_Tick(object sender, System.EventArgs e)
        {
            OnPropertyChanged("LicenseState");
        }

        #region Members

        public string Copyright {
            get {
                Assembly assembly = Assembly.GetEntryAssembly();
                AssemblyCopyrightAttribute copyrightAttribute =
                    (AssemblyCopyrightAttribute)(assembly.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false)[0]);
                AssemblyCompanyAttribute companyAttribute =
                    (AssemblyCompanyAttribute)(assembly.GetCustomAttributes(typeof(AssemblyCompanyAttribute), false)[0]);

                return copyrightAttribute.Copyright + " " + companyAttribute.Company;
            }
        }
        

        public string LicenseState {
            get {
                return "Activated (" + LicenseManager.Singleton.ActivationProfileName + ")";
            }
        }

        public string SerialNumber {
            get {
                return LicenseManager.Singleton.SerialNumber;
            }
        }

        public string SoftwareVersion {
            get {
                Version v = Assembly.GetEntryAssembly().GetName().Version;
                return v.Major.ToString() + '.' + v.Minor + '.' + v.Revision;
            }
        }

        public string ProductWebsite {
            get {
                return ApplicationSettings.Singleton.ProductWebURL;
            }
        }

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name) {
            // Copying the delegate to a local keeps the null check and the call working on the
            // same list of subscribers.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        #region Executables

        /// <summary>
        /// Centring waits for activation because ActualWidth and ActualHeight are only known after
        /// layout. Example: a parent at Left 100 and 800 wide has its centre at 500; a dialog 300
        /// wide then gets Left 350.
        /// </summary>
        protected override void OnActivated(EventArgs e) {
            base.OnActivated(e);
            if (!activatedAtLeastOnce) {
                activatedAtLeastOnce = true;
                double parentCenterX = parentWindow.Left + (parentWindow.ActualWidth / 2);
                double parentCenterY = parentWindow.Top + (parentWindow.ActualHeight / 2);
                double halfWidth = ActualWidth / 2;
                double halfHeight = ActualHeight / 2; 
                this.Left = parentCenterX - halfWidth;
                this.Top = parentCenterY - halfHeight;
            }
        }

        private void OnDeactivateLicense(object sender, RoutedEventArgs a)
        {
        }

        private void OnClickGoToWebsite(object sender, RoutedEventArgs a)
        {
            // Passes whatever text the URL block shows straight to Process.Start.
            Process.Start(urlTextBlock.Text);     
        }
      
        private void OnOK(object sender, RoutedEventArgs a)
        {
            this.Close();
        }

        /// <summary>
        /// Base closing runs first; the timer is stopped only if one was created.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);

            if (timeRemainingUpdateTimer != null)
            {
                timeRemainingUpdateTimer.Stop();
            }
        }

        #endregion
    }
}
