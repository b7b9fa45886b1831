/*
 * Runs an external xdata tool to pull logged data out of a video file into a CSV, showing its
 * progress in a dialog. A static ID query tells a caller whether the video holds data and which
 * aux or CAN tracks it has, and its ID also decides whether an existing CSV may be reused. On
 * first activation the dialog resolves any clash with an existing CSV. It then starts a worker
 * thread that launches xdata and posts each output line, and finally a done call, back to the UI
 * thread through the Dispatcher. Closing or cancelling kills the process and joins the worker; the
 * done callback then sets DialogResult and closes, and CSVFilename gives the resulting file.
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
	/// Interaction logic for CSVExtractionDialog.xaml
	/// </summary>
	public partial class CSVExtractionDialog : System.Windows.Window
	{
		#region STATIC FUNCTIONS
		/// <summary>
		/// Ask xdata.exe if a file has data with the ID command.
		/// </summary>
		public static bool GetDalteNoeVideoDataFileID(string videoFilename, out string uniqueID, out bool hasAuxData, out bool hasCanData)
		{
			// All out values are set before the try, so they are defined even when xdata cannot be
			// started; if no recognised line is read, the method returns false.
			uniqueID = "";
			hasAuxData = false;
			hasCanData = false;
			bool foundData = false;
			try
			{
				using (Process xDataProcess = new Process())
				{
					xDataProcess.StartInfo.FileName = ApplicationSettings.Singleton.XDataPath;
					// The path is quoted so a name with spaces reaches xdata as one argument.
					xDataProcess.StartInfo.Arguments = "/ID \"" + videoFilename + "\"";
					xDataProcess.StartInfo.RedirectStandardOutput = true;
					xDataProcess.StartInfo.RedirectStandardInput = true;
					xDataProcess.StartInfo.UseShellExecute = false;
					xDataProcess.StartInfo.CreateNoWindow = true;
					Trace.WriteLine("Launching xdata with args '" + xDataProcess.StartInfo.Arguments + "'");
					xDataProcess.Start();
					using (StreamReader stdoutStream = xDataProcess.StandardOutput)
					{
						string line;
						// Reading to end of stream consumes all of xdata's output before the
						// process object is disposed.
						while ((line = stdoutStream.ReadLine()) != null)
						{
							Trace.WriteLine("xdata output: '" + line + "'");
							line = line.Trim();
							// The GetID command returns "Unique ID", "No ID" or "Can't find file"
							if (line.StartsWith("Unique ID:", StringComparison.CurrentCultureIgnoreCase))
                            {
								foundData = true;
								// Takes the text two characters past the first colon, skipping ":
								// ". For "Unique ID: A1B2", uniqueID becomes "A1B2".
								uniqueID = line.Substring(line.IndexOf(':') + 2).Trim();
                            }
							else if (line.Equals("no id", StringComparison.CurrentCultureIgnoreCase))
                            {
								// A "No ID" answer also makes the method return true, with
								// uniqueID left empty; any other line leaves the result unchanged.
								foundData = true;
                            }
							else if (line.StartsWith("AUX data:", StringComparison.CurrentCultureIgnoreCase))
                            {
								// The flag follows the last matching line. The test for "present"
								// is case-sensitive, unlike the prefix test.
								hasAuxData = line.Contains("present");
                            }
							else if (line.StartsWith("CAN data:", StringComparison.CurrentCultureIgnoreCase))
                            {
								hasCanData = line.Contains("present");
                            }
						}
					}
				}
			}
			catch (Exception e)
			{
				Trace.WriteLine("Error looking for data unique ID in '" + videoFilename + "': " + e);
				// The error is shown to the user and the method returns false, so callers cannot
				// tell a failure from an answer with no ID.
				MessageBox.Show("Error looking for data unique ID in '" + videoFilename + "':\n" + e.Message);
			}
			return foundData;
		}

		/// <summary>
		/// With /aux:obd2, xdata writes the OBD-II track beside the main file. Returns the merged
		/// file, which goes on to the project, or the main file when there is no aux track.
		/// </summary>
		public static string MergeAuxData(string csvFilename)
		{
			// Builds the aux name from the main one: "E:\proj\run1.csv" gives
			// "E:\proj\run1_OBD-II.csv". The name must contain a '.', because Remove(-1) throws.
			string auxCSVFilename = csvFilename.Remove(csvFilename.LastIndexOf('.')) + "_OBD-II.csv";
			return File.Exists(auxCSVFilename) ? DataMerger.MergeData(csvFilename, auxCSVFilename) : csvFilename;
		}

		/// <summary>
		/// These signatures are used to post worker-thread calls onto the UI thread through
		/// Dispatcher.BeginInvoke.
		/// </summary>
		public delegate void XDataLineDelegate(string line);
		public delegate void XDataDoneDelegate();
		#endregion

		#region PRIVATE MEMBERS
		/// <summary>
		/// OnActivated runs on every activation; this flag makes the extraction start only on the
		/// first.
		/// </summary>
		private bool activatedAtLeastOnce;
		private FileInfo mpgFileInfo;
		/// <summary>
		/// May arrive null; HandleExistingFile then fills it by querying xdata.
		/// </summary>
		private string videoUniqueID;
		private string extractionDir;
		private Thread extractionThread;
		/// <summary>
		/// Shared between the worker, which creates and starts the process, and OnCancel on the UI
		/// thread, which kills and disposes it.
		/// </summary>
		private Process xdataProcess;
		/// <summary>
		/// Written by the worker and read by OnXDataDone, which the worker posts only after writing
		/// it.
		/// </summary>
		private bool successfulExtraction;
		private bool cancelled;
		/// <summary>
		/// Starts as the default output path. HandleExistingFile may replace it with a name the
		/// user chose, and the worker may replace it with the merged file.
		/// </summary>
		private string csvFilename;
		private bool extractAuxData;
		private bool extractCanData;
		/// <summary>
		/// Set by the done callback; until it is set, OnClosing refuses to close while a worker
		/// exists.
		/// </summary>
		private bool extractionDone;
		#endregion

		#region CTOR
		public CSVExtractionDialog(string mpgFilename, string videoUniqueID, string extractionDir, bool extractAuxData, bool extractCanData)
		{
			InitializeComponent();
			this.mpgFileInfo = new FileInfo(mpgFilename);
			// videoUniqueID is passed in to us, so we don't need to get it.
			this.videoUniqueID = videoUniqueID;
			this.extractionDir = extractionDir;
			this.extractAuxData = extractAuxData;
			this.extractCanData = extractCanData;
			// The CSV takes the video's base name in the extraction folder: "D:\vid\run1.mpg" with
			// "E:\proj" gives "E:\proj\run1.csv".
			this.csvFilename = Path.Combine(this.extractionDir, mpgFileInfo.Name.Remove(mpgFileInfo.Name.LastIndexOf('.')) + ".csv");
		}
        #endregion

		#region PROTECTED OVERRIDES
		protected override void OnActivated(EventArgs e)
		{
			base.OnActivated(e);
			if (!activatedAtLeastOnce)
			{
				activatedAtLeastOnce = true;

				// A false return means the dialog has already closed, either to reuse an existing
				// file or because the user gave up, so no worker starts and extractionThread stays
				// null.
				if (!HandleExistingFile(ref this.csvFilename))
                {
					return;
                }
				this.extractionThread = new Thread(new ThreadStart(ExtractionThreadProc));
				this.extractionThread.Name = "CSV Extraction Thread";
				this.extractionThread.Start();
			}
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			// With no worker, or a finished one, closing goes through normally.
			if (!this.extractionDone && this.extractionThread != null)
			{
				// The done callback closes the window once the extraction has stopped.
				e.Cancel = true;
				if (!this.cancelled)
				{
					// Kills xdata so the worker's read loop ends; the worker then posts
					// OnXDataDone, which closes the window for real.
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
				if (this.xdataProcess != null)
				{
					if (!this.xdataProcess.HasExited)
					{
						try
						{
							// Killing the process closes its output, which ends the worker's read
							// loop.
							this.xdataProcess.Kill();
						}
						catch (Exception e)
						{
							Trace.WriteLine("Error killing xdata process: " + e);
						}
					}
					this.xdataProcess.Dispose();
				}

				// Set before Join, so OnXDataDone, which runs after this handler returns, treats
				// the outcome as a cancel and shows no failure message.
				this.cancelled = true;
			}
			catch (Exception)
			{
			}
			try
			{
				// Blocks the UI thread until the worker ends. The worker posts only with
				// BeginInvoke, which does not wait for the UI thread, so the join can finish. If
				// no worker was started, the null reference is swallowed by the catch.
				this.extractionThread.Join();
			}
			catch (Exception)
			{
			}
		}
		#endregion

		#region PRIVATE METHODS
		/// <summary>
		/// Returns true when extraction should go ahead and write to filename, which may have been
		/// changed. Returns false after it has already closed the dialog.
		/// </summary>
		private bool HandleExistingFile(ref string filename)
        {
			if (File.Exists(filename))
			{
				// Got the combine and everything all set, but a file already exists there!
				FileInfo info = new FileInfo(filename);

				bool hasAuxData, hasCanData;
				if (videoUniqueID == null)
				{
					// The aux and CAN flags from this query are discarded; only the ID is used.
					GetDalteNoeVideoDataFileID(this.mpgFileInfo.FullName, out this.videoUniqueID, out hasAuxData, out hasCanData);
				}
				if (!string.IsNullOrEmpty(videoUniqueID))
				{
					string csvUniqueID = null;
					DateTime? dt = null;
					// Reads an ID from the existing file so it can be compared with the video's
					// ID.
					DataProfile.GetDalteNoDataInfo(filename, 20, out csvUniqueID, out dt);
					if (DataProfile.UniqueIDsEqual(csvUniqueID, videoUniqueID))
					{
						if (MessageBox.Show("There is already a data file in your project directory called \"" + info.Name + "\"\n" +
							"that appears to be from the same video file. Do you wish to use it?", "Use Existing Data File?", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
						{
							// Reuse keeps the existing file and reports success without running
							// xdata.
							DialogResult = true;
							Close();
							return false;
						}
					}
				}
				// Reached when the IDs differ, no ID is known, or the user declined reuse.
				if (MessageBox.Show("There is already a data file in your project directory called \"" + info.Name + "\".\n" +
					"Do you wish to overwrite it?", "Overwrite?", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
				{
					var saveFileDialog = new System.Windows.Forms.SaveFileDialog();
					saveFileDialog.Title = "Choose Data File Name";
					saveFileDialog.Filter = "All Data Files (*.csv;*.txt)|*.csv;*.txt|All Files (*.*)|*.*";
					saveFileDialog.InitialDirectory = info.Directory.FullName;
					saveFileDialog.FileName = info.Name;
					saveFileDialog.RestoreDirectory = true;
					if (saveFileDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
					{
						// Cancelling the save dialog abandons the extraction and closes without
						// setting DialogResult.
						Close();
						return false;
					}
					// They chose a new name, use it and re-check things.
					filename = saveFileDialog.FileName;
				}
				// We got to here either because they re-named the file to something new, or the unique IDs didn't
				// match, but the user said we can overwrite the existing data file.
				if (File.Exists(filename))  // Check again since they could have picked an existing filename.
				{
					// Clears the target so the new extraction starts with no file at that path.
					File.Delete(filename);
				}
			}
			return true;
		}
		#endregion

		#region PUBLIC PROPERTIES
		/// <summary>
		/// Read after the dialog returns true: it holds the reused, chosen or extracted file, or
		/// the merged file when aux data was merged.
		/// </summary>
		public string CSVFilename
        {
            get
            {
				return csvFilename;
            }
        }
		#endregion

		#region EVENT HANDLERS
		public void OnXDataLine(string line)
        {
			// Looking for the line of text with a number on it (the progress). Example: "44%"
			if (!string.IsNullOrEmpty(line) && (line.Length > 1))
            {
				// Drops the last character, the percent sign: "44%" becomes "44" and sets the bar
				// to 44. Lines that do not parse as a number are ignored.
				line = line.Substring(0, line.Length - 1);
				int progress = 0;
				if (int.TryParse(line, out progress))
                {
					this.progressBar.Value = progress;
                }
            }
        }

		public void OnXDataDone()
		{
			// Set first so the Close below passes through OnClosing.
			this.extractionDone = true;
			if ((!this.cancelled) && (!this.successfulExtraction))
			{
				MessageBox.Show("Data extraction failed.", "Data Extraction Failed");
			}
			// True only when the run was not cancelled and the worker recorded success; the
			// failure message above is suppressed for a cancel.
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
				Trace.WriteLine("Extracting '" + this.mpgFileInfo.FullName + "' to '" + this.csvFilename + "'");
				this.xdataProcess = new Process();
				this.xdataProcess.StartInfo.FileName = ApplicationSettings.Singleton.XDataPath;
				this.xdataProcess.StartInfo.RedirectStandardOutput = true;
				this.xdataProcess.StartInfo.RedirectStandardInput = true;
				this.xdataProcess.StartInfo.UseShellExecute = false;
				this.xdataProcess.StartInfo.CreateNoWindow = true;
				// With both flags set, the arguments read: /Progress /aux:obd2 /candata
				// "/Csv:E:\proj\run1.csv" "D:\vid\run1.mpg".
				this.xdataProcess.StartInfo.Arguments = "/Progress ";
				if (this.extractAuxData)
                {
					this.xdataProcess.StartInfo.Arguments += "/aux:obd2 ";
                }
				if (this.extractCanData)
                {
					this.xdataProcess.StartInfo.Arguments += "/candata ";
                }
				this.xdataProcess.StartInfo.Arguments += "\"/Csv:" + this.csvFilename + "\" \"" + this.mpgFileInfo.FullName + "\"";
				Trace.WriteLine("Launching xdata with args '" + this.xdataProcess.StartInfo.Arguments + "'");
				this.xdataProcess.Start();
				using (StreamReader stdoutStream = this.xdataProcess.StandardOutput)
				{
					string line;
					// This next line returns null after the last spit of output.
					while ((line = stdoutStream.ReadLine()) != null)
					{
						Trace.WriteLine("xdata output: '" + line + "'");
						// Each line goes to the UI thread because progressBar is touched only
						// there; BeginInvoke keeps the worker from waiting on the UI.
						this.Dispatcher.BeginInvoke(new XDataLineDelegate(OnXDataLine), line);
					}
					Trace.WriteLine("xdata process must be done, got a null line of text.");
				}
				// StandardOutput has closed
				int exitCode = -1;
				try
				{
					// Read in its own try, so a failure to read the code keeps -1 and does not
					// skip the steps below.
					exitCode = this.xdataProcess.ExitCode;
				}
				catch (Exception)
				{
				}
				// Success is recorded once output has closed; the exit code below only chooses the
				// trace message.
				this.successfulExtraction = true;
				if (this.extractAuxData)
				{
					// With aux extraction, the merged file replaces csvFilename, so CSVFilename
					// hands on the merged result.
					this.csvFilename = MergeAuxData(this.csvFilename);
				}
				if (exitCode != 0)
				{
					Trace.WriteLine("Extraction finished but we got an xdata error result = " + exitCode);
				}
				else
                {
					Trace.WriteLine("Extraction succeeded!");
				}
			}
			catch (Exception e)
			{
				Trace.WriteLine("Error extracting CSV data from '" + this.mpgFileInfo.FullName + "' to '" + this.csvFilename + "':" + e);
				MessageBox.Show("Error extracting CSV data:\nFrom: '" +
					this.mpgFileInfo.FullName + "'\nTo: '" + this.csvFilename +
					"':\n" + e.Message);
			}
			// Posted after both the normal path and the error path, so the dialog gets its done
			// call.
			this.Dispatcher.BeginInvoke(new XDataDoneDelegate(OnXDataDone));
		}

        #endregion

    }
}
