/*
 * Pulls a GPS text track out of a video with ffmpeg into an .nmea file, showing progress in a
 * dialog. Two static probes also run ffmpeg synchronously. One scans ffmpeg's stream listing for a
 * text subtitle track. The other dumps one subtitle stream to a temp file and parses the first DT:
 * time in it. The dialog deletes any old .nmea file on first activation; a worker thread then runs
 * ffmpeg and posts each stderr line to OnFFMpegLine, which turns the duration and the running time
 * into a percentage, and finally posts OnFFMpegDone. Closing mid-run kills ffmpeg and waits for
 * the worker.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using WelriRa.Settings;

namespace WelriRa.DataLoggers
{
	/// <summary>
	/// Interaction logic for ContourGPSExtractionDialog.xaml
	/// </summary>
	public partial class ContourGPSExtractionDialog : System.Windows.Window
	{
		#region STATIC FUNCTIONS
		public static bool VideoHasContourGPSData(string videoFilename)
		{
			bool containsGPSData = false;
			try
			{
				using (Process ffmpegProcess = new Process())
				{
					ffmpegProcess.StartInfo.FileName = ApplicationSettings.Singleton.FFMpegPath;
					// ffmpeg given only an input prints its stream list on stderr, which is read
					// below; stdout is redirected but not read.
					ffmpegProcess.StartInfo.Arguments = "-i \"" + videoFilename + "\"";
					ffmpegProcess.StartInfo.RedirectStandardOutput = true;
					ffmpegProcess.StartInfo.RedirectStandardInput = true;
					ffmpegProcess.StartInfo.RedirectStandardError = true;
					ffmpegProcess.StartInfo.UseShellExecute = false;
					ffmpegProcess.StartInfo.CreateNoWindow = true;
					ffmpegProcess.Start();
					using (StreamReader stderrStream = ffmpegProcess.StandardError)
					{
						string line;
						while((line = stderrStream.ReadLine()) != null)
						{
							// Any text or mov_text subtitle stream marks the file as having GPS
							// data.
							if (line.Contains("Subtitle: text") || line.Contains("Subtitle: mov_text"))
                            {
								containsGPSData = true;
							}
							// A "GoPro EXT" line overrides any earlier match and ends the scan, so
							// such a file reports false.
							if (line.Contains("GoPro EXT"))
                            {
								containsGPSData = false;
								break;
                            }
						}
					}
				}
			}
			catch (Exception e)
			{
				// On error the user is told and the method returns false.
				MessageBox.Show("Error looking for data in '" + videoFilename + "':\n" + e.Message);
			}
			return containsGPSData;
		}
		
		public static DateTime? GetContourGPSStartTime(string videoFilename)
		{
			DateTime? startTime = null;
			try
			{
				if (!Directory.Exists(ApplicationSettings.Singleton.TempDir))
				{
					Directory.CreateDirectory(ApplicationSettings.Singleton.TempDir);
				}
				FileInfo tempInfoFileInfo = new FileInfo(Path.Combine(ApplicationSettings.Singleton.TempDir, "ContourGPSInfo.txt"));
				// Delete any old info file.
				if (tempInfoFileInfo.Exists)
                {
					// With the old file deleted, a run that writes nothing makes the reader below
					// throw and return null, instead of parsing stale data.
					tempInfoFileInfo.Delete();
                }
				using (Process ffmpegProcess = new Process())
				{
					// Oddly, the subtitle stream is index 3 in the video file.
					ffmpegProcess.StartInfo.FileName = ApplicationSettings.Singleton.FFMpegPath;
					// -y overwrites, -an and -vn drop audio and video, -map 0:3 selects stream 3
					// of the input, and the subtitle packets are copied raw into the temp file.
					ffmpegProcess.StartInfo.Arguments = "-y -i \"" + videoFilename + "\" -an -vn -map 0:3 -bsf:s mov2textsub -scodec copy -f rawvideo \"" + tempInfoFileInfo.FullName + "\"";
					ffmpegProcess.StartInfo.RedirectStandardOutput = true;
					ffmpegProcess.StartInfo.RedirectStandardInput = true;
					ffmpegProcess.StartInfo.RedirectStandardError = true;
					ffmpegProcess.StartInfo.UseShellExecute = false;
					ffmpegProcess.StartInfo.CreateNoWindow = true;
					Trace.WriteLine("Launching ffmpeg with args '" + ffmpegProcess.StartInfo.Arguments + "'");
					ffmpegProcess.Start();
					using (StreamReader stderrStream = ffmpegProcess.StandardError)
					{
						string line;
						// Draining stderr until it closes lets ffmpeg finish before the temp file
						// is opened.
						while ((line = stderrStream.ReadLine()) != null)
						{
							Trace.WriteLine("ffmpeg output: '" + line + "'");
						}
					}
					using (StreamReader tempInfoStream = new StreamReader(tempInfoFileInfo.FullName))
					{
						string dataLine;
						while ((dataLine = tempInfoStream.ReadLine()) != null)
						{
							// Upper-casing lets the DT: prefix match in any case.
							dataLine = dataLine.Trim().ToUpper();
							Trace.WriteLine("ContourGPSInfo.txt line: '" + dataLine + "'");
							// Looking for something like: "DT:2015/09/22 19:28:19.394MBD:01FV:0105"
							if (dataLine.StartsWith("DT:"))
                            {
								// Only the date and time after "DT:" are parsed. For "DT:2015/09/22
								// 19:28:19.394MBD:01FV:0105" the trailing "MBD..." is dropped
								// first. FFF allows zero to three fraction digits.
								string dtText = dataLine.Substring(3, dataLine.Length - 3);
								// 19 is the length of "yyyy/MM/dd HH:mm:ss". The loop then takes
								// any following dots and digits, so for the example dtEnd goes
								// from 19 to 23 and stops at 'M'.
								int dtEnd = Math.Min(dtText.Length, 19);
								while (dtEnd < dtText.Length && (dtText[dtEnd] == '.' || char.IsDigit(dtText[dtEnd])))
								{
									dtEnd++;
								}
								// More than three fraction digits, or a date shorter than 19
								// characters, makes ParseExact throw; the catch below then leaves
								// null. AssumeUniversal reads the text as UTC and returns it
								// converted to local time.
								startTime = DateTime.ParseExact(dtText.Substring(0, dtEnd), "yyyy/MM/dd HH:mm:ss.FFF", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeUniversal);
								// Only the first DT: line is used.
								break;
                            }
						}
					}
				}
			}
			catch (Exception e)
			{
				Trace.WriteLine("Error looking for recording start time in '" + videoFilename + "': " + e);
				MessageBox.Show("Error looking for recording start time in '" + videoFilename + "':\n" + e.Message);
			}
			// Null when no DT: line was found or any step failed.
			return startTime;
		}

		/// <summary>
		/// Used to post worker-thread calls onto the UI thread.
		/// </summary>
		public delegate void FFMpegLineDelegate(string line);
        public delegate void FFMpegDoneDelegate();
        #endregion

        #region PRIVATE MEMBERS
        private bool cancelled; 
		private bool activatedAtLeastOnce;
		private FileInfo videoFileInfo;
		private string extractionDir;
		private string nmeaFilename;
		private Thread extractionThread;
		private Process ffmpegProcess;
		private bool successfulExtraction;
		/// <summary>
		/// Zero until a Duration line is parsed; until then progress lines are ignored, which also
		/// avoids dividing by zero.
		/// </summary>
		private double videoDurationSecs;
		private bool extractionDone;
        #endregion

        #region CTOR
        public ContourGPSExtractionDialog(string videoFilename, string extractionDir)
		{
			InitializeComponent();

			this.videoFileInfo = new FileInfo(videoFilename);
			this.extractionDir = extractionDir;
			// "D:\vid\ride.mov" with "E:\proj" gives "E:\proj\ride.nmea"; the name must contain a
			// '.'.
			this.nmeaFilename = Path.Combine(this.extractionDir, videoFileInfo.Name.Remove(videoFileInfo.Name.LastIndexOf('.')) + ".nmea");
		}
        #endregion

        #region PUBLIC PROPERTIES
        public string NMEAFilename
        {
			get
            {
				return this.nmeaFilename;
            }
        }
		#endregion

		#region PROTECTED OVERRIDES
		protected override void OnActivated(EventArgs e)
		{
			base.OnActivated(e);
			if (!activatedAtLeastOnce)
			{
				activatedAtLeastOnce = true;

				if (File.Exists(nmeaFilename))
                {
					// Any existing output is deleted without asking.
					File.Delete(nmeaFilename);
                }
				this.extractionThread = new Thread(new ThreadStart(ExtractionThreadProc));
				this.extractionThread.Name = "NMEA Extraction Thread";
				this.extractionThread.Start();
			}
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			// Closing while ffmpeg runs is refused; OnCancel stops it, and the posted OnFFMpegDone
			// then closes the window.
			if (!this.extractionDone && this.extractionThread != null)
			{
				// The done callback closes the window once the extraction has stopped.
				e.Cancel = true;
				if (!this.cancelled)
				{
					OnCancel(this, null);
				}
				return;
			}
			base.OnClosing(e);
		}
		#endregion

		#region EVENT HANDLERS
		public void OnCancel(object sender, RoutedEventArgs a)
		{
			try
			{
				if (this.ffmpegProcess != null)
				{
					if (!this.ffmpegProcess.HasExited)
					{
						try
						{
							// Killing ffmpeg closes stderr, which ends the worker's read loop.
							this.ffmpegProcess.Kill();
						}
						catch (Exception e)
						{
							Trace.WriteLine("Error killing ffmpg process: " + e);
						}
					}
					this.ffmpegProcess.Dispose();
				}

				// Marked before joining, so OnFFMpegDone shows no failure message.
				this.cancelled = true;
			}
			catch (Exception)
			{
			}
			try
			{
				// The worker posts only with BeginInvoke, so it never waits on this blocked UI
				// thread and the join can finish. A thread that was never started is swallowed by
				// the catch.
				this.extractionThread.Join();
			}
			catch (Exception)
			{
			}
		}

		public void OnFFMpegLine(string line)
        {
			// Upper-cased, so ffmpeg's lower-case "size=" matches "SIZE=".
			line = line.Trim().ToUpper();
			// Looking for something like: Duration: 00:19:59.06, start: 0.000000, bitrate: 177 kb/s
			if (this.videoDurationSecs == 0.0)
			{
				// Find Duration Info
				if (line.StartsWith("DURATION:"))
				{
					// Takes the eight characters after "DURATION: ": "00:19:59.06" yields
					// "00:19:59", or 1199 seconds, and drops the fraction.
					line = line.Substring(10, 8);
					TimeSpan duration;
					if (TimeSpan.TryParse(line, out duration))
					{
						this.videoDurationSecs = duration.TotalSeconds;
					}
				}
			}
			else if (line.StartsWith("SIZE="))
            {
				// Looking for something like: size=  263kB time=00:00:30.06 bitrate=  71.6kbits/s speed=48.9x
				int i = line.IndexOf('=');
				// Two cuts after '=' skip past size= and time=, and the text then stops at the
				// next space: "SIZE=  263KB TIME=00:00:30.06 BITRATE=..." leaves "00:00:30.06".
				line = line.Substring(i + 1, line.Length - (i + 1));
				i = line.IndexOf('=');
				line = line.Substring(i + 1, line.Length - (i + 1));
				i = line.IndexOf(' ');
				line = line.Substring(0, i);
				double timeSecs = 0;
				TimeSpan elapsedSpan;
				if (TimeSpan.TryParse(line, out elapsedSpan))
				{
					timeSecs = elapsedSpan.TotalSeconds;
				}
				else
				{
					// Falls back to a plain number of seconds; if both parses fail, timeSecs stays
					// 0.
					double.TryParse(line, out timeSecs);
				}
				// 30.06 s of a 1199 s video gives 2.5, which truncates to 2 percent.
				int percentDone = (int)(timeSecs / this.videoDurationSecs * 100.0);
				this.progressBar.Value = percentDone;
			}
        }

		public void OnFFMpegDone()
		{
			this.extractionDone = true;
			if ((!this.cancelled) && (!this.successfulExtraction))
			{
				MessageBox.Show("Data extraction failed.", "Data Extraction Failed");
			}
			DialogResult = !this.cancelled && this.successfulExtraction;
			if (DialogResult == true)
			{
				this.progressBar.Value = 100;
			}
			Close();
		}
		#endregion

		#region THREAD
		private void ExtractionThreadProc()
		{
			try
			{
				this.ffmpegProcess = new Process();
				this.ffmpegProcess.StartInfo.FileName = ApplicationSettings.Singleton.FFMpegPath;
				this.ffmpegProcess.StartInfo.RedirectStandardOutput = true;
				this.ffmpegProcess.StartInfo.RedirectStandardInput = true;
				this.ffmpegProcess.StartInfo.RedirectStandardError = true;
				this.ffmpegProcess.StartInfo.UseShellExecute = false;
				this.ffmpegProcess.StartInfo.CreateNoWindow = true;
				// No -map is given here, so the copied stream comes from ffmpeg's default
				// selection with audio and video disabled.
				this.ffmpegProcess.StartInfo.Arguments = "-y -i \"" + this.videoFileInfo.FullName + 
					"\" -an -vn -bsf:s mov2textsub -scodec copy -f rawvideo \"" + nmeaFilename + "\"";
				this.ffmpegProcess.Start();
				using (StreamReader stderrStream = this.ffmpegProcess.StandardError)
				{
					string line;
					while ((line = stderrStream.ReadLine()) != null)
					{
						// ffmpeg writes its progress to stderr; each line goes to the UI thread,
						// where progressBar is updated.
						this.Dispatcher.BeginInvoke(new FFMpegLineDelegate(OnFFMpegLine), line);
					}
				}
				// StandardError has closed
				int exitCode = -1;
				try
				{
					// Waiting makes the exit code available before it is read; if reading fails,
					// -1 stays.
					this.ffmpegProcess.WaitForExit();
					exitCode = this.ffmpegProcess.ExitCode;
				}
				catch (Exception)
				{
				}
				// Only a zero exit code counts as success.
				if (exitCode == 0)
				{
					this.successfulExtraction = true;
				}
			}
			catch (Exception e)
			{
				MessageBox.Show("Error extracting data:\nFrom: '" +
					this.videoFileInfo.FullName + "'\nTo: '" + this.nmeaFilename +
					":\n" + e.Message);
			}
			// Posted after both the normal path and the error path, so the dialog gets its done
			// call.
			this.Dispatcher.BeginInvoke(new FFMpegDoneDelegate(OnFFMpegDone));
		}
        #endregion

    }
}
