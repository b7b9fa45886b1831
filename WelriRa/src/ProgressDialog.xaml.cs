using System;
using System.Windows;
using System.Diagnostics;

namespace WelriRa
{
    /// <summary>
    /// Interaction logic for ProgressDialog.xaml
    /// </summary>
    public partial class ProgressDialog : Window
    {
        private Stopwatch m_stopWatch = new Stopwatch();

        /// <summary>
        /// Duration is in the same units as the value passed to UpdateProgressBar; progress is
        /// value divided by Duration.
        /// </summary>
        private double duration = 0; // in seconds

        public ProgressDialog()
        {
            InitializeComponent();
            m_stopWatch.Reset();
            // This needs the main window to have a TaskbarItemInfo; if it is null, the constructor
            // throws.
            Application.Current.MainWindow.TaskbarItemInfo.ProgressValue = 0;
            Application.Current.MainWindow.TaskbarItemInfo.ProgressState = System.Windows.Shell.TaskbarItemProgressState.Normal;
        } // end ctor()
		
		public void UpdateProgressBar(double value)
        {

            // If the stopwatch is not already running, start it 
            if (!m_stopWatch.IsRunning)
            {
                // Timing starts at the first progress update, not when the dialog opens.
                m_stopWatch.Start();
            }

            // Find the percent rendered
            double percentRendered = value / Duration;

            // Set the progress bar GUI element with the current value
            VideoProgressBar.Value = percentRendered * 100;
            // The taskbar takes a value from 0 to 1, while the bar takes 0 to 100.
            Application.Current.MainWindow.TaskbarItemInfo.ProgressValue = percentRendered;

			// Update elapsed time
			TimeSpan elapsedTime = m_stopWatch.Elapsed;
			m_elapsedTime.Text = TimeSpan.FromSeconds(Math.Round(elapsedTime.TotalSeconds)).ToString();

			// Update total and remaining times.
			if (percentRendered > 0)
			{
				// This projects the time so far over the whole render: 30 s at 25% gives 120 s in
				// total and 90 s left.
				double estimatedTotalTime = elapsedTime.TotalSeconds * ( 1 / percentRendered);
				double estimatedRemainingTime = estimatedTotalTime - elapsedTime.TotalSeconds;

				m_totalTime.Text = TimeSpan.FromSeconds(Math.Round(estimatedTotalTime)).ToString();
				m_remainingTime.Text = TimeSpan.FromSeconds(Math.Round(estimatedRemainingTime)).ToString();
			}

		} // end UpdateProgressBar)

		public double Duration
        {
            get
            {
                return duration;
            }
            set
            {
                duration = value;
            }
        } // end Duration()

        public void Complete()
        {
            // Print the total render time to standard output.
            var renderTime = m_stopWatch.Elapsed;
            Console.WriteLine("Video rendering time = " + renderTime.ToString());
            
            // Setting DialogResult closes the dialog; this only works if it was opened with
            // ShowDialog.
            this.DialogResult = true;

        } // end Complete()

        // Cancel the progress dialog
        public void Cancel()
        {
            // As in Complete, this closes the dialog and requires it to have been opened with
            // ShowDialog.
            this.DialogResult = false;
        } // end Cancel()

        // A button event handler for cancelling the dialog
        // Cancel() can be called outside of GUI context so this is a separate event handler
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
             Cancel();
        } // end Cancel_Click()
    }
}
