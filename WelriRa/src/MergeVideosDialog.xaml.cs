/*
 * Collects an ordered list of video paths to join into one file, proposes an output path, then
 * hands both to MergeVideosProgressDialog. Paths come from the constructor (sorted by
 * GoProSorter), from an open-file dialog or from a file drop, and any full path already listed is
 * skipped. The selection can be moved up or down or removed. After every change
 * SetDefaultOutputName rewrites DestFilename from the first path unless the user picked one with
 * Browse, and raises PropertyChanged so bindings re-read DestFilename, CanMerge and the selection
 * properties. Window placement is restored on first activation and stored on closing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using WelriRa.Settings;

namespace WelriRa
{
	/// <summary>
	/// Interaction logic for MergeVideosDialog.xaml
	/// </summary>
	public partial class MergeVideosDialog : Window , INotifyPropertyChanged
	{
		public MergeVideosDialog(bool closeOnSuccess, IList<FileInfo> videoFiles = null)
		{
			InitializeComponent();
			this.closeOnSuccess = closeOnSuccess;
			// Binding the window to itself lets the XAML bind directly to VideoPaths,
			// DestFilename, CanMerge and the selection properties.
			this.DataContext	= this;

			if (videoFiles != null)
			{
				// Only this initial list is sorted; files added later are appended in the order
				// they arrive.
				var files = videoFiles.OrderBy(x => x, new GoProSorter()).ToList();
				foreach (var file in files)
				{
					videoPaths.Add(file.FullName);
				}

				SetDefaultOutputName();
			}
		}

		// sort GoPro files in order.  
		private class GoProSorter : IComparer<FileInfo>
		{
			/// <summary>
			/// Orders by directory path first. Within one folder, when both names end in .mp4 (any
			/// case) and have an eight-character base name, it compares the last four characters of
			/// the base and then the whole base; any other pair compares by full name. For example,
			/// ABCD0012.MP4 and WXYZ0011.MP4 compare "0012" with "0011", so WXYZ0011 comes first
			/// even though ABCD sorts before WXYZ.
			/// </summary>
			public int Compare(FileInfo a, FileInfo b)
			{
				string aDir = a.Directory.FullName;
				string bDir = b.Directory.FullName;

				if (aDir != bDir)
				{
					return aDir.CompareTo(bDir);
				}

				string aExt = a.Extension.ToLower();
				string bExt = b.Extension.ToLower();
				if (aExt != ".mp4" || bExt != ".mp4")
				{
					return a.Name.CompareTo(b.Name);
				}

				string aBase = a.Name.Substring(0, a.Name.Length - aExt.Length);
				string bBase = b.Name.Substring(0, b.Name.Length - bExt.Length);

				// Base names of any other length fall back to plain base-name order.
				if (aBase.Length != 8 || bBase.Length != 8)
				{
					return aBase.CompareTo(bBase);
				}

				string aNumeric = aBase.Substring(4);
				string bNumeric = bBase.Substring(4);

				if (aNumeric != bNumeric)
				{
					return aNumeric.CompareTo(bNumeric);
				}

				return aBase.CompareTo(bBase);
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;
		protected void OnPropertyChanged(string name)
		{
			// Copying the handler to a local keeps it from becoming null between the check and the
			// call if a subscriber is removed in between.
			var handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(name));
			}
		}

		protected override void OnActivated(EventArgs e)
		{
			base.OnActivated(e);
			// Activated fires each time the window regains focus, so the saved settings are
			// restored only on the first activation.
			if (!activatedAtLeastOnce)
			{
				activatedAtLeastOnce = true;

				ApplicationSettings.Singleton.MergeVideosWindowSettings.RestoreWindowSettings(this);
			}
		}

		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			base.OnClosing(e);

			ApplicationSettings.Singleton.MergeVideosWindowSettings.StoreWindowSettings(this);
		}

		private void OnVideoSelectionChanged(object sender, SelectionChangedEventArgs a)
		{
			// HasASingleSelection and HasASelection read mergeList directly, so bindings learn of
			// a new selection only through these notifications.
			OnPropertyChanged("HasASingleSelection");
			OnPropertyChanged("HasASelection");
		}

		private void OnAddVideo(object sender, RoutedEventArgs a)
		{
			try
			{
				System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();

				dlg.Title = "Select Video Files";
				dlg.Filter = "All Video Files (" + VideoProfileFactory.VideoFileExtensions + ")|" + VideoProfileFactory.VideoFileExtensions + "|All Files (*.*)|*.*";

				dlg.Multiselect = true;

				if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK)
				{
					return;
				}

				foreach (string filename in dlg.FileNames)
				{
					var file = new FileInfo(filename);
					// Duplicate full paths are skipped, so each file appears in the list at most
					// once.
					if (!videoPaths.Contains(file.FullName))
					{
						videoPaths.Add(file.FullName);
					}
				}

				SetDefaultOutputName();
			}
			catch (Exception e)
			{
				Trace.WriteLine("Error adding video file: " + e);
				System.Windows.Forms.MessageBox.Show("Error adding video file: " + e.Message);
			}
		}

		private void OnVideoMoveUp(object sender, RoutedEventArgs a)
		{
			try
			{
				if (!HasASingleSelection)
				{
					return;
				}

				int index = mergeList.SelectedIndex;
				// The top item cannot move further up.
				if (index == 0)
				{
					return;
				}

				videoPaths.Move(index, index - 1);

				SetDefaultOutputName();
			}
			catch (Exception e)
			{
				Trace.WriteLine("Error removing video file: " + e);
				System.Windows.Forms.MessageBox.Show("Error removing video file: " + e.Message);
			}
		}

		private void OnVideoMoveDown(object sender, RoutedEventArgs a)
		{
			try
			{
				if (!HasASingleSelection)
				{
					return;
				}

				int index = mergeList.SelectedIndex;
				// The last item cannot move further down.
				if (index == videoPaths.Count - 1)
				{
					return;
				}

				videoPaths.Move(index, index + 1);

				SetDefaultOutputName();
			}
			catch (Exception e)
			{
				Trace.WriteLine("Error removing video file: " + e);
				System.Windows.Forms.MessageBox.Show("Error removing video file: " + e.Message);
			}
		}

		private void OnRemoveVideo(object sender, RoutedEventArgs a)
		{
			try
			{
				if (HasASelection)
				{
					// The loop relies on each removal also dropping that item from mergeList's
					// selection, and it stops once SelectedIndex reads -1.
					while (mergeList.SelectedIndex >= 0)
					{
						videoPaths.RemoveAt(mergeList.SelectedIndex);
					}

					SetDefaultOutputName();
				}
			}
			catch (Exception e)
			{
				Trace.WriteLine("Error removing video file: " + e);
				System.Windows.Forms.MessageBox.Show("Error removing video file: " + e.Message);
			}
		}

		private void OnFileDragOver(object sender, DragEventArgs e)
		{
			try
			{
				e.Handled = true;
				// Effects starts at None and becomes Copy only when at least one dropped entry
				// that is not a directory is a video file, so a drop made only of folders or other
				// files is refused.
				e.Effects = DragDropEffects.None;

				if (e.Data.GetDataPresent(DataFormats.FileDrop))
				{
					// Note that you can have more than one file.
					string[] files = e.Data.GetData(DataFormats.FileDrop, true) as string[];

					foreach (var filename in files)
					{
						if (File.GetAttributes(filename).HasFlag(FileAttributes.Directory))
						{
							// this is a directory, not a file
							continue;
						}
						var fileInfo = new FileInfo(filename);
						if (VideoProfileFactory.IsVideoFile(fileInfo))
						{
							e.Effects = DragDropEffects.Copy;
							return;
						}
					}
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine("Error handling drag-over: " + ex);
				System.Windows.Forms.MessageBox.Show("Error handling drag-over: " + ex.Message);
			}
		}

		private void OnFileDragDrop(object sender, DragEventArgs e)
		{
			try
			{
				e.Handled = true;

				if (e.Data.GetDataPresent(DataFormats.FileDrop))
				{
					string[] files = e.Data.GetData(DataFormats.FileDrop, true) as string[];
					foreach (var filename in files)
					{
						if (File.GetAttributes(filename).HasFlag(FileAttributes.Directory))
						{
							// this is a directory, not a file
							continue;
						}

						var file = new FileInfo(filename);
						// Non-video files and paths already in the list are ignored without a
						// message.
						if (VideoProfileFactory.IsVideoFile(file) && !videoPaths.Contains(file.FullName))
						{
							videoPaths.Add(file.FullName);
						}
					}

					SetDefaultOutputName();
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine("Error handling dropped file: " + ex);
				System.Windows.Forms.MessageBox.Show("Error handling dropped file: " + ex.Message);
			}
		}

		private void OnClickBrowse(object sender, RoutedEventArgs e)
		{
			try
			{
				System.Windows.Forms.SaveFileDialog dlg = new System.Windows.Forms.SaveFileDialog();

				dlg.Title = "Choose Video Filename";
				dlg.Filter = "All Video Files (" + VideoProfileFactory.VideoFileExtensions + ")|" + VideoProfileFactory.VideoFileExtensions + "|All Files (*.*)|*.*";
				dlg.DefaultExt = ".mp4";

				// Seeds the dialog from the current path, so Browse opens in its folder with its
				// name and extension.
				if (!string.IsNullOrEmpty(DestFilename))
				{
					var info = new FileInfo(DestFilename);
					dlg.InitialDirectory = info.DirectoryName;
					dlg.FileName = info.Name;
					dlg.DefaultExt = info.Extension;
				}

				if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK)
				{
					return;
				}

				// From now on SetDefaultOutputName leaves DestFilename alone, even when the list
				// changes.
				userChoseDestFilename = true;
				DestFilename = dlg.FileName;
				OnPropertyChanged("DestFilename");
				OnPropertyChanged("CanMerge");
			}
			catch (Exception ex)
			{
				Trace.WriteLine("Error handling dropped file: " + ex);
				System.Windows.Forms.MessageBox.Show("Error handling dropped file: " + ex.Message);
			}
		}

		public bool HasASingleSelection
		{
			get
			{
				return (mergeList.SelectedItems.Count == 1);
			}
		}

		public bool HasASelection
		{
			get
			{
				return (mergeList.SelectedItems.Count >= 1);
			}
		}

		private void OnMergeVideos(object sender, RoutedEventArgs a)
		{
			try
			{
				if (!CanMerge)
				{
					return;
				}

				MergeVideosProgressDialog dialog = new MergeVideosProgressDialog(videoPaths, DestFilename);
				// ShowDialog blocks until the progress dialog closes, and it returns true only
				// when the video merge succeeded.
				if (dialog.ShowDialog() == true)
				{
					if (closeOnSuccess)
					{
						// DestDataFilename is filled only when the first clip carried GPMF data
						// and its data merge succeeded; otherwise it is left unchanged.
						if (dialog.HasGPMFData && dialog.SuccessfulDataMerge)
						{
							DestDataFilename = dialog.DestDataFilename;
						}

						DialogResult = true;
						Close();
					}
					else
					{
						LanvaVanMessageBox.Show("Video merge successful!");
					}
				}
			}
			catch (Exception e)
			{
				Trace.WriteLine("Error merging videos: " + e);
				System.Windows.Forms.MessageBox.Show("Error merging videos: " + e.Message);
			}
		}

		private void SetDefaultOutputName()
		{
			// With clips\ride.mp4 as the first path, the default becomes clips\ride_Merged.mp4,
			// and an empty list clears the name.
			if (!userChoseDestFilename)
			{
				if (videoPaths.Count == 0)
				{
					DestFilename = "";
				}
				else
				{
					var fileInfo = new FileInfo(videoPaths[0]);
					DestFilename = Path.Combine(fileInfo.DirectoryName, fileInfo.Name.Substring(0, fileInfo.Name.Length - fileInfo.Extension.Length) + "_Merged" + fileInfo.Extension);
				}
				OnPropertyChanged("DestFilename");
			}

			// CanMerge is raised even for a user-chosen name, because the path count it tests may
			// have changed.
			OnPropertyChanged("CanMerge");
		}

		public bool CanMerge
		{
			get
			{
				// Merging needs at least two paths and a non-empty destination.
				return (videoPaths.Count >= 2) && !string.IsNullOrEmpty(DestFilename);
			}
		}

		public ObservableCollection<string> VideoPaths
		{
			get
			{
				return videoPaths;
			}
		}

		public string DestFilename { get; set; }
		public string DestDataFilename { get; set; }

		private bool		activatedAtLeastOnce;
		private bool		userChoseDestFilename;
		private bool		closeOnSuccess;

		private ObservableCollection<string> videoPaths = new ObservableCollection<string>();
	}
}
