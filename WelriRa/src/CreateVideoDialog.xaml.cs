using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using WelriRa.Settings;

namespace WelriRa
{
	/// <summary>
	/// Asks where to write the video with the gauges drawn on it, and at what frame rate, size and
	/// quality (0 to 100). The source's frame rate, size and bit rate are read with ffmpeg.
	/// </summary>
	public partial class CreateVideoDialog : Window
	{
		/// <summary>
		/// Frame rates offered after the source's own.
		/// </summary>
		private static readonly string[] FrameRates = { "23.976", "24", "25", "29.97", "30", "50", "59.94", "60" };

		private string sourceFps;
		private string sourceBitrate;

		/// <summary>
		/// startMs and endMs are the part of the video that will be rendered.
		/// </summary>
		public CreateVideoDialog(Project project, string videoFilename, double startMs, double endMs)
		{
			InitializeComponent();

			string width, height;
			ProbeVideo(videoFilename, out width, out height, out this.sourceFps, out this.sourceBitrate);
			this.sourceTextBlock.Text = Path.GetFileName(videoFilename) + "\n" + width + "x" + height + ", " + this.sourceFps + " fps, " + this.sourceBitrate + " kb/s\n"
				+ "From " + (startMs / 1000.0).ToString("0.0") + " s to " + (endMs / 1000.0).ToString("0.0") + " s";
			this.widthTextBox.Text = width;
			this.heightTextBox.Text = height;
			AddFrameRates(this.fpsComboBox, this.sourceFps);
			this.destFilenameTextBox.Text = Path.Combine(ApplicationSettings.Singleton.VideoExportDir, project.Name + ".mp4");
		}

		public string DestFilename { get { return this.destFilenameTextBox.Text; } }
		public string DestFps { get { return this.fpsComboBox.Text; } }
		public string SourceFps { get { return this.sourceFps; } }
		public string DestWidth { get { return this.widthTextBox.Text.Trim(); } }
		public string DestHeight { get { return this.heightTextBox.Text.Trim(); } }
		public double DestQuality { get { return this.qualitySlider.Value; } }
		/// <summary>
		/// In kb/s; "0" when ffmpeg did not report it.
		/// </summary>
		public string SourceBitrate { get { return this.sourceBitrate; } }

		/// <summary>
		/// Reads the first video stream's size and frame rate, and its bit rate (or the file's),
		/// from what ffmpeg prints about the file. Values it cannot find are left empty, the bit
		/// rate "0".
		/// </summary>
		internal static void ProbeVideo(string videoFilename, out string width, out string height, out string fps, out string bitrate)
		{
			width = height = fps = "";
			bitrate = "0";
			try
			{
				using (Process proc = new Process())
				{
					proc.StartInfo.FileName = ApplicationSettings.Singleton.FFMpegPath;
					proc.StartInfo.Arguments = $"-hide_banner -i \"{videoFilename}\"";
					proc.StartInfo.RedirectStandardError = true;
					proc.StartInfo.UseShellExecute = false;
					proc.StartInfo.CreateNoWindow = true;
					proc.Start();
					string info = proc.StandardError.ReadToEnd();
					proc.WaitForExit();

					Match video = Regex.Match(info, @"Stream #.*Video:.*?, (\d+)x(\d+).*");
					if (video.Success)
					{
						width = video.Groups[1].Value;
						height = video.Groups[2].Value;
						Match m = Regex.Match(video.Value, @"([\d.]+) fps");
						if (m.Success)
						{
							fps = m.Groups[1].Value;
						}

						m = Regex.Match(video.Value, @"(\d+) kb/s");
						if (!m.Success)
						{
							m = Regex.Match(info, @"bitrate: (\d+) kb/s");
						}

						if (m.Success)
						{
							bitrate = m.Groups[1].Value;
						}
					}
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine("Error reading video file '" + videoFilename + "': " + ex);
			}
		}

		/// <summary>
		/// The source's rate, when known, comes first and is selected.
		/// </summary>
		internal static void AddFrameRates(ComboBox comboBox, string sourceFps)
		{
			if (!String.IsNullOrEmpty(sourceFps))
			{
				comboBox.Items.Add(sourceFps);
			}

			foreach (string fps in FrameRates)
			{
				if (!fps.Equals(sourceFps))
				{
					comboBox.Items.Add(fps);
				}
			}

			comboBox.SelectedIndex = 0;
		}

		/// <summary>
		/// Offers a file name, starting in the last folder used, and remembers its folder.
		/// </summary>
		internal static string BrowseForFile(string currentFilename, string filter)
		{
			System.Windows.Forms.SaveFileDialog sfd = new System.Windows.Forms.SaveFileDialog();
			sfd.Filter = filter;
			sfd.InitialDirectory = ApplicationSettings.Singleton.VideoExportDir;
			sfd.FileName = Path.GetFileName(currentFilename);
			if (sfd.ShowDialog() != System.Windows.Forms.DialogResult.OK)
			{
				return currentFilename;
			}

			ApplicationSettings.Singleton.VideoExportDir = Path.GetDirectoryName(sfd.FileName);
			return sfd.FileName;
		}

		private void OnClickBrowse(object sender, RoutedEventArgs e)
		{
			this.destFilenameTextBox.Text = BrowseForFile(this.DestFilename, "MP4 Video Files (*.mp4)|*.mp4|All Files (*.*)|*.*");
		}

		private void OnDestFilenameChanged(object sender, TextChangedEventArgs e)
		{
			this.okButton.IsEnabled = !String.IsNullOrWhiteSpace(this.DestFilename);
		}

		/// <summary>
		/// The gauges are drawn scaled to the chosen size; the window puts the scale back when the
		/// render ends.
		/// </summary>
		private void OnOK(object sender, RoutedEventArgs e)
		{
			// Empty width and height keep the source size.
			uint width, height;
			if (this.DestWidth.Length > 0 || this.DestHeight.Length > 0)
			{
				if (!UInt32.TryParse(this.DestWidth, out width) || !UInt32.TryParse(this.DestHeight, out height) || width == 0 || height == 0)
				{
					MessageBox.Show("The width and height must both be whole numbers of pixels, or both be empty.", "Video Size");
					return;
				}

				RenderVideo.DestWidth = (int)width;
				RenderVideo.DestHeight = (int)height;
			}

			this.DialogResult = true;
		}
	}
}
