using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using WelriRa.Settings;

namespace WelriRa
{
	/// <summary>
	/// Asks where to write the gauge image sequence and at what frame rate. The PNG frames are
	/// numbered after the chosen file's name, in numbered folders beside it.
	/// </summary>
	public partial class CreateImageSequenceDialog : Window
	{
		private double destFpsNumerator;
		private double destFpsDenominator;

		public CreateImageSequenceDialog(Project project, string videoFilename)
		{
			InitializeComponent();

			string width, height, fps, bitrate;
			CreateVideoDialog.ProbeVideo(videoFilename, out width, out height, out fps, out bitrate);
			CreateVideoDialog.AddFrameRates(this.fpsComboBox, fps);
			this.destFilenameTextBox.Text = Path.Combine(ApplicationSettings.Singleton.VideoExportDir, project.Name + ".png");
		}

		public string DestFilename { get { return this.destFilenameTextBox.Text; } }
		/// <summary>
		/// Frames per second is DestFpsNumerator / DestFpsDenominator, e.g. 30000 / 1001.
		/// </summary>
		public double DestFpsNumerator { get { return this.destFpsNumerator; } }
		public double DestFpsDenominator { get { return this.destFpsDenominator; } }

		private void OnClickBrowse(object sender, RoutedEventArgs e)
		{
			this.destFilenameTextBox.Text = CreateVideoDialog.BrowseForFile(this.DestFilename, "PNG Images (*.png)|*.png");
		}

		private void OnDestFilenameChanged(object sender, TextChangedEventArgs e)
		{
			this.okButton.IsEnabled = !String.IsNullOrWhiteSpace(this.DestFilename);
		}

		/// <summary>
		/// The NTSC rates (29.97, 59.94, 23.976) become n*1000/1001, any other rate fps*1000/1000.
		/// </summary>
		private void OnOK(object sender, RoutedEventArgs e)
		{
			double fps;
			if (!Double.TryParse(this.fpsComboBox.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out fps) || fps <= 0)
			{
				MessageBox.Show("The frame rate must be a number of frames per second, such as 29.97.", "Frame Rate");
				return;
			}

			double ntscRate = Math.Round(fps * 1.001);
			if (fps != Math.Round(fps) && Math.Abs(fps * 1.001 - ntscRate) < 0.01)
			{
				this.destFpsNumerator = ntscRate * 1000;
				this.destFpsDenominator = 1001;
			}
			else
			{
				this.destFpsNumerator = Math.Round(fps * 1000);
				this.destFpsDenominator = 1000;
			}

			this.DialogResult = true;
		}
	}
}
