/*
 * A modal dialog that asks for a logging interval in seconds. After ShowDialog returns, the caller
 * reads Cancelled and LogInterval.
 */
using System.Windows;
using System.Windows.Controls;


using WelriRa;
using WelriRa.Property;

namespace WelriRa.DataLoggers
{
    /// <summary>
    /// Interaction logic for LoggerRateDialog.xaml
    /// </summary>
    public partial class LoggerRateDialog : System.Windows.Window
    {
        private Property.DoubleProperty intervalProperty;

        private double logInterval = 1.0;

        public LoggerRateDialog()
        {
            InitializeComponent();

            // Starts as cancelled, so closing the window in any way other than OK counts as a
            // cancel; only OnOK clears it.
            this.Cancelled = true;

            // Create rate dialog controls
            intervalProperty = new Property.DoubleProperty("LogInterval", "Log Interval (secs)", 0.0, int.MaxValue, 0.1);
            intervalProperty.InitializeFrom(this);
            intervalProperty.AddUIControls(this.stackPanel, new Property.Property.PropertyChangedDelegate(IntervalChanged));
        }

        private void IntervalChanged()
        {
            this.logInterval = intervalProperty.Value;
        }

        private void OnOK(object sender, RoutedEventArgs a)
        {
            // Only an exact zero is rejected here. The dialog stays open and logInterval keeps its
            // value.
            if (this.logInterval == 0)
            {
                LanvaVanMessageBox.Show("You must enter a number greater than 0.", "Invalid Log Interval");
            }
            else
            {
                this.Cancelled = false;
                this.Close();
            }
        }

        public double LogInterval
        {
            get { return this.logInterval; }
            set { this.logInterval = value; }
        }

        public bool Cancelled { get; set; }
    }
}
