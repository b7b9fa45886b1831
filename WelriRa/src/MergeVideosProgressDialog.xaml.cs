/*
 * Shows progress while ffmpeg joins the chosen videos and, when the first video carries GPMF data,
 * while a separate data tool writes a CSV from all of them. The constructor writes a concat list
 * file in the application temp folder and totals the input sizes. First activation starts one
 * background thread per process. Each thread reads its process output line by line and posts every
 * line, then a done callback, to the UI thread with Dispatcher.BeginInvoke, so progress values and
 * done flags change only there. The dialog closes once every started thread has reported done,
 * with DialogResult true only if the video merge succeeded; a failed video merge or Cancel kills
 * both processes and joins the threads.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using WelriRa.DataLoggers;
using WelriRa.Settings;

namespace WelriRa
{
	public partial class MergeVideosProgressDialog : Window
	{
		public delegate void DoneDelegate();
		public delegate void ProcessLineDelegate(string line);

		private const string MERGE_LIST_FILENAME = "merge_list.txt";
		private bool activatedAtLeastOnce;
		private bool cancelled;

		private Stopwatch stopWatch = new Stopwatch();

		private Thread mergeThread;
		private Process ffmpegProcess;
		private bool successfulMerge;

		private Thread mergeDataThread;
		private Process dataToolProcess;
		private bool successfulDataMerge;

		private IList<string> videoPaths;
		private string destFilename;
		private string destDataFilename;

		private long totalInputFileSizeInKB;
		private bool hasGPMFData;

		private double lastMergeProgress;
		private double lastDataMergeProgress;

		private string listFile;
		private bool mergeThreadDone;
		private bool mergeDataThreadDone;

		public MergeVideosProgressDialog(IList<string> videoPaths, string destFilename)
		{
			InitializeComponent();

			stopWatch.Reset();
			stopWatch.Start();

			this.videoPaths = videoPaths;
			this.destFilename = destFilename;

			if (!Directory.Exists(ApplicationSettings.Singleton.TempDir))
			{
				Directory.CreateDirectory(ApplicationSettings.Singleton.TempDir);
			}
			listFile = Path.Combine(ApplicationSettings.Singleton.TempDir, "merge_list.txt");

			if (File.Exists(listFile))
			{
				File.Delete(listFile);
			}

			totalInputFileSizeInKB = 0;
			hasGPMFData = false;
			// first starts false and flips on the first path, so only the first video is checked
			// for GPMF data. The CSV name is destFilename plus .CSV, so out.mp4 gives out.mp4.CSV.
			bool first = false;

			// fake out ffmpeg on how to merge the files.
			using (StreamWriter outfile = new StreamWriter(listFile))
			{
				foreach (var filename in this.videoPaths)
				{
					if (!first)
					{
						hasGPMFData = GPMFExtractionDialog.VideoHasGPMFData(filename);
						destDataFilename = this.destFilename + ".CSV";
						first = true;
					}

					// The list quotes names in single quotes, so each single quote becomes '\''
					// (close the quote, an escaped quote, reopen it); it's is written as it'\''s.
					var safeFilename = filename.Replace("'", "'\\''");
					outfile.WriteLine("file '" + safeFilename + "'");

					var fileInfo = new System.IO.FileInfo(filename);
					// This sums bytes; the conversion to KB follows the loop.
					totalInputFileSizeInKB += fileInfo.Length;
				}
			}

			// get size in kb instead of bytes
			if (totalInputFileSizeInKB != 0)
			{
				// Three 1,048,576-byte clips total 3,145,728 bytes, which becomes 3072 KB; this
				// value is the denominator for ffmpeg progress.
				totalInputFileSizeInKB = totalInputFileSizeInKB / 1024;
			}

			this.DataContext = this;
		}

		/// <summary>
		/// -y overwrites an existing output file, and -c copy joins the clips without re-encoding,
		/// in the order given by the list file; -safe 0 lets the list name absolute paths.
		/// </summary>
		internal string MergeArguments
		{
			get { return "-y -f concat -safe 0 -i \"" + listFile + "\" -c copy \"" + destFilename + "\""; }
		}

		public bool HasGPMFData
		{
			get
			{
				return hasGPMFData;
			}
		}

		public bool SuccessfulDataMerge
		{
			get
			{
				return successfulDataMerge;
			}
		}

		public string DestDataFilename
		{
			get
			{
				return destDataFilename;
			}
		}

		protected override void OnActivated(EventArgs e)
		{
			base.OnActivated(e);
			// Threads start only on the first activation, so refocusing the window does not launch
			// a second merge.
			if (!activatedAtLeastOnce)
			{
				activatedAtLeastOnce = true;

				// start background thread
				mergeThread = new Thread(new ThreadStart(MergeThreadProc));
				mergeThread.Name = "Video Merge Thread";
				mergeThread.Start();
				if (hasGPMFData)
				{
					mergeDataThread = new Thread(new ThreadStart(MergeDataThreadProc));
					mergeDataThread.Name = "Data Merge Thread";
					mergeDataThread.Start();
				}
			}
		}

		public void OnCancel(object sender, RoutedEventArgs a)
		{
			try
			{
				// cancelled is set first, so done callbacks that arrive later return without
				// showing messages or closing again.
				cancelled = true;
				// Setting DialogResult on a window shown with ShowDialog closes it and returns
				// false to the caller.
				DialogResult = false;
				// A process field stays null if its worker has not created it yet, and a process
				// that has already exited is only disposed.
				if (ffmpegProcess != null)
				{
					if (!ffmpegProcess.HasExited)
					{
						try
						{
							ffmpegProcess.Kill();
						}
						catch (Exception e)
						{
							Trace.WriteLine("Error killing ffmpg process: " + e);
						}
					}
					ffmpegProcess.Dispose();
				}
				if (dataToolProcess != null)
				{
					if (!dataToolProcess.HasExited)
					{
						try
						{
							dataToolProcess.Kill();
						}
						catch (Exception e)
						{
							Trace.WriteLine("Error killing DataTool process: " + e);
						}
					}
					dataToolProcess.Dispose();
				}
			}
			catch (Exception)
			{
			}

			// join on merge threads
			try
			{
				// Killing the processes closes their output streams, so each worker leaves its
				// read loop. BeginInvoke does not wait for the UI thread, so the workers' posted
				// callbacks do not hold up this join.
				mergeThread.Join();
				if (mergeDataThread != null)
				{
					mergeDataThread.Join();
				}
			}
			catch (Exception)
			{

			}
		}

		// process a list of lines (Strings) from the ffmpeg process's stderr. called on UI thread
		public void OnFFMpegLine(string line)
		{
			// Upper-casing lets "SIZE=" match ffmpeg's "size=" or "Lsize=" field and lets "KB"
			// match its unit.
			line = line.Trim().ToUpper();
			if (line.StartsWith("FRAME="))
			{
				// parse value, for example:
				// "frame=       14 fps=  0 q=-1.0 Lsize=     398kB time=00:00:00.46 bitrate=7146.5kbits/s dup=0 drop=17"
				int sizeStart = line.IndexOf("SIZE=");
				if (sizeStart < 0)
				{
					return;
				}

				// 5 is the length of "SIZE=".
				int valueStart = sizeStart + 5;
				if (valueStart >= line.Length)
				{
					return;
				}

				int valueEnd = line.IndexOf("KB", valueStart);
				if (valueEnd < 0)
				{
					return;
				}

				// In the sample line the value is "     398", which long.TryParse accepts with its
				// padding. Lines without the field, or with a value that is not an integer, are
				// ignored.
				string valueString = line.Substring(valueStart, valueEnd - valueStart);
				long val = 0;
				if (!long.TryParse(valueString, out val))
				{
					return;
				}

				// Output size over total input size gives the share done: 398 KB written of 3072
				// KB in is about 0.13, or 13%.
				double currentOverall = (double)val / (double)totalInputFileSizeInKB;

				lastMergeProgress = currentOverall * 100.0;
				if (hasGPMFData)
				{
					// While the data tool is also running, the bar shows the lower of the two
					// percentages so it never runs ahead of the slower job.
					mergeProgressBar.Value = Math.Min(lastMergeProgress, lastDataMergeProgress);
				}
				else
				{
					mergeProgressBar.Value = lastMergeProgress;
				}

				var ts = stopWatch.Elapsed;
				m_elapsedTime.Text = TimeSpan.FromSeconds(Math.Round(ts.TotalSeconds)).ToString();

				if (currentOverall > 0.0)
				{
					// estimate
					double totalTime = ts.TotalSeconds * (1.0 / currentOverall);
					double remainingTime = totalTime - ts.TotalSeconds;
					m_totalTime.Text = TimeSpan.FromSeconds(Math.Round(totalTime)).ToString();
					m_remainingTime.Text = TimeSpan.FromSeconds(Math.Round(remainingTime)).ToString();
				}
			}
		}

		public void OnDataToolLine(string line)
		{
			// "Progress:32.2"
			if (line.StartsWith("Progress"))
			{
				string[] parts = line.Split(':');
				if (parts.Length == 2)
				{
					double val = 0;
					// A line such as "Progress:32.2" sets the data percentage to 32.2; other
					// lines, or a value that fails to parse, are ignored.
					if (double.TryParse(parts[1], out val))
					{
						lastDataMergeProgress = val;
						mergeProgressBar.Value = Math.Min(lastMergeProgress, lastDataMergeProgress);
					}
				}
			}
		}

		public void OnFFMpegDone()
		{
			// The flag is set before the cancel check, so OnDataToolDone still sees that this job
			// has finished.
			mergeThreadDone = true;
			if (cancelled)
			{
				return;
			}

			var ts = stopWatch.Elapsed;
			Console.WriteLine("Video merge time = " + ts.ToString());
			if (!successfulMerge)
			{
				MessageBox.Show("Video merge failed.", "Video Merge Failed");
				// A failed video merge cancels the whole dialog, which kills a data tool that may
				// still be running.
				OnCancel(null, null);
				return;
			}

			// While the data tool is still running, closing is left to OnDataToolDone.
			if (hasGPMFData && !mergeDataThreadDone)
			{
				return;
			}

			if (successfulMerge)
			{
				DialogResult = true;
				mergeProgressBar.Value = 100;
			}
			Close();
		}

		public void OnDataToolDone()
		{
			mergeDataThreadDone = true;
			if (cancelled)
			{
				return;
			}

			// A failed data merge is reported, but it does not stop a successful video merge from
			// returning true.
			if (!successfulDataMerge)
			{
				MessageBox.Show("Data extraction/merge failed.", "Data Extraction/Merge Failed");
			}

			// While ffmpeg is still running, closing is left to OnFFMpegDone.
			if (!mergeThreadDone)
			{
				return;
			}

			if (successfulMerge)
			{
				DialogResult = true;
				mergeProgressBar.Value = 100;
			}
			Close();
		}

		private void MergeThreadProc()
		{
			try
			{
				ffmpegProcess = new Process();
				ffmpegProcess.StartInfo.FileName = ApplicationSettings.Singleton.FFMpegPath;
				ffmpegProcess.StartInfo.RedirectStandardOutput = true;
				ffmpegProcess.StartInfo.RedirectStandardInput = true;
				ffmpegProcess.StartInfo.RedirectStandardError = true;
				ffmpegProcess.StartInfo.UseShellExecute = false;
				ffmpegProcess.StartInfo.CreateNoWindow = true;
				ffmpegProcess.StartInfo.Arguments = this.MergeArguments;


				ffmpegProcess.Start();

				// ffmpeg writes its progress lines to stderr, so that is the stream read, and the
				// loop ends when the stream closes.
				using (StreamReader reader = ffmpegProcess.StandardError)
				{
					while (true)
					{
						string line = reader.ReadLine();
						if (line == null)
						{
							break;
						}

						this.Dispatcher.BeginInvoke(new ProcessLineDelegate(OnFFMpegLine), line);
					}
				}

				// exitCode stays -1 if waiting fails, and that counts as failure.
				int exitCode = -1;
				try
				{
					ffmpegProcess.WaitForExit();
					exitCode = ffmpegProcess.ExitCode;
				}
				catch (Exception)
				{
				}

				if (exitCode == 0)
				{
					successfulMerge = true;
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show("Error merging videos to: '" + destFilename + ":\n" + ex.Message);
			}

			// This is posted outside the try, so the dialog is told the job has ended even after
			// an exception.
			this.Dispatcher.BeginInvoke(new DoneDelegate(OnFFMpegDone));
		}

		private void MergeDataThreadProc()
		{
			try
			{
				dataToolProcess = new Process();
				dataToolProcess.StartInfo.FileName = ApplicationSettings.Singleton.DataToolPath;
				dataToolProcess.StartInfo.RedirectStandardOutput = true;
				dataToolProcess.StartInfo.RedirectStandardInput = true;
				dataToolProcess.StartInfo.RedirectStandardError = true;
				dataToolProcess.StartInfo.UseShellExecute = false;
				dataToolProcess.StartInfo.CreateNoWindow = true;
				dataToolProcess.StartInfo.Arguments = "";

				foreach (var videoPath in videoPaths)
				{
					// Each path is quoted and followed by a space; the fixed options and the
					// quoted CSV path are appended after the loop.
					dataToolProcess.StartInfo.Arguments += "\"" + videoPath + "\" ";
				}

				dataToolProcess.StartInfo.Arguments += " -r 20 -p -o \"" + destDataFilename + "\"";

				dataToolProcess.Start();

				// Unlike ffmpeg, the data tool reports progress on stdout.
				using (StreamReader reader = dataToolProcess.StandardOutput)
				{
					while (true)
					{
						string line = reader.ReadLine();
						if (line == null)
						{
							break;
						}

						this.Dispatcher.BeginInvoke(new ProcessLineDelegate(OnDataToolLine), line);
					}
				}

				int exitCode = -1;
				try
				{
					dataToolProcess.WaitForExit();
					exitCode = dataToolProcess.ExitCode;
				}
				catch (Exception)
				{
				}

				// success?
				var destInfo = new FileInfo(destDataFilename);
				// Success needs both a zero exit code and the CSV file on disk.
				if (exitCode == 0 && destInfo.Exists)
				{
					successfulDataMerge = true;
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show("Error extracting/merging data to:\n'" + destDataFilename + ":\n" + ex.Message);
			}

			this.Dispatcher.BeginInvoke(new DoneDelegate(OnDataToolDone));
		}
	}
}
