using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using WelriRa.Actions.MainWindowActions;

namespace WelriRa
{
	/// <synopsis>
	///  Interaction logic for WelriRaWindow.xaml
	/// </synopsis>
	public partial class WelriRaWindow : Window, INotifyPropertyChanged,
		WelriRa.Actions.MainWindowActions.IActionHandler
	{
		// Gauge Toolbox Methods

		/// <summary>
		/// called when the gauge thumb size is changed
		/// </summary>
		void OnGaugeThumbSizeChanged(object sender, SelectionChangedEventArgs e)
		{
			if (e != null)
				e.Handled = true;

			try
			{
				// The combo box can raise this event during window load before gaugeListBox
				// exists.
				if (gaugeListBox == null)
					return;
				// selectedIndex is not used below; the size comes from SelectedIndex + 1 mapped
				// onto GaugeThumbSize.
				int selectedIndex = Math.Min(0, gaugeThumbSizeComboBox.SelectedIndex);
				GaugeThumbSize gaugeThumbSize =
					(GaugeThumbSize)(gaugeThumbSizeComboBox.SelectedIndex + 1);
				// An index that maps to none of the cases leaves size at 0.
				int size = 0;
				switch (gaugeThumbSize)
				{
					case GaugeThumbSize.SIZE_150:
						size = 150;
						break;
					case GaugeThumbSize.SIZE_100:
						size = 100;
						break;
					case GaugeThumbSize.SIZE_75:
						size = 75;
						break;
					case GaugeThumbSize.SIZE_50:
						size = 50;
						break;
				}
				GaugeManager.Singleton.GaugeThumbSize = size;
				FilterGauges();
			}
			catch (Exception ex)
			{
				System.Windows.MessageBox.Show("Exception: " + ex.Message + "\n" + ex.StackTrace);
			}
		}

		/// <summary>
		/// called when a gauge selection has changed in the browser
		/// </summary>
		void OnGaugeSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			e.Handled = true;

			try
			{
				OnPropertyChanged("HasASingleToolboxGaugeSelected");
				OnPropertyChanged("HasAToolboxGaugeSelected");
				OnPropertyChanged("HasASingleEditableToolboxGaugeSelected");
				OnPropertyChanged("HasOnlyEditableToolboxGaugesSelected");
				OnPropertyChanged("CanCopyGaugeToProject");
				OnPropertyChanged("CanDelete");
				// A selection in the toolbox clears every other list and the logo selection, so
				// only one list has a selection at a time.
				if (gaugeListBox.SelectedIndex != -1)
					UnSelectAllExcept(gaugeListBox);
			}
			catch (Exception ex)
			{
				System.Windows.MessageBox.Show("Exception: " + ex.Message + "\n" + ex.StackTrace);
			}
		}

		/// <summary>
		/// called when a gauge is double-clicked in the browser (to edit the gauge)
		/// </summary>
		void OnLeftButtonDownOnGauge(object target, System.Windows.Input.MouseButtonEventArgs e)
		{
			try
			{
				// Reacts only to the second click of a double-click; a single click only selects.
				if (e.ClickCount == 2 && e.OriginalSource != this)
				{
					// edit the gauge
					this.OnClickEditGauge(null, null);
				}
			}
			catch (Exception ex)
			{
				System.Windows.MessageBox.Show("Exception: " + ex.Message + "\n" + ex.StackTrace);
			}
		}

		/// <summary>
		/// deselects everything and tries to select a gauge in the list with a certain name
		/// </summary>
		void SelectGaugeNamed(string gaugeName)
		{
			gaugeListBox.UnselectAll();

			if (gaugeName == null)
				return;

			// otherwise we have to find the index of the gauge and select it
			int gaugeIndex = -1;
			// Items are matched by exact, case-sensitive name, and only the first match is
			// selected.
			foreach (GaugeManager.GaugeThumb gt in gaugeListBox.Items)
			{
				gaugeIndex++;
				if (gt.Gauge.Name.Equals(gaugeName))
				{
					gaugeListBox.SelectedIndex = gaugeIndex;
					break;
				}
			}
		}

		/// <summary>
		/// creates a new standard gauge that live in the toolbox and adds it to the list.
		/// The gauge is opened up in the designer.
		/// </summary>
		/// <param name="target"></param>
		/// <param name="e"></param>
		void OnClickNewGauge(object target, RoutedEventArgs e)
		{
			try
			{
				PauseVideo(false);
				PauseMap();
				// get a new gauge name from the user
				GaugeNameDialog dlg = new GaugeNameDialog(GaugeNameDialog.DialogMode.NewGauge);
				dlg.ShowDialog();
				if (dlg.Cancelled)
					return;
				// When the directory cannot be created, no gauge is made and nothing is added to
				// the list.
				if (!GaugeManager.Singleton.CreateGaugeDir(dlg.GaugeName))
					return;
				using (Gauge gauge = new Gauge())
				{
					gauge.SetDefaults();

					// now set the name
					gauge.Name = dlg.GaugeName;
					gauge.GaugeDir = System.IO.Path.Combine(GaugeManager.Singleton.GaugeRootDir, gauge.Name);
					// The gauge is saved to disk before AddGauge and before the designer opens, so
					// the toolbox lists it even if the designer is cancelled.
					gauge.Save();
					GaugeManager.Singleton.AddGauge(gauge.Name);
					SelectGaugeNamed(gauge.Name);
					// now edit the gauge in the gauge designer
					using (GaugeDesigner gd = new GaugeDesigner())
					{
						gd.Initialize(gauge, OnGaugeChanged, true /* new gauge */);
						gd.ShowDialog();
						// Selects again by the designer's gauge name, because the name may change
						// while editing.
						SelectGaugeNamed(gd.Gauge.Name);
					}
				}
			}
			catch (Exception ex)
			{
				System.Windows.Forms.MessageBox.Show("Error: " + ex.Message);
				Trace.WriteLine(ex.StackTrace);
			}
		}

		/// <summary>
		/// adds a copy of the currently selected toolbox gauge to the current project
		/// </summary>
		/// <param name="target"></param>
		/// <param name="e"></param>
		void OnClickAddGaugeToProject(object target, RoutedEventArgs e)
		{
			try
			{
				if (!CanCopyGaugeToProject)
					return;

				// this gauge is the gauge we're copying to the project
				Gauge newGauge = ((GaugeManager.GaugeThumb) gaugeListBox.SelectedItem).Gauge;

				// get a good default position on screen to drop the gauge
				float gaugeX = 0f;
				float gaugeY = 0f;
				// Centres the gauge on the overlay; for example, a 1280-wide canvas and a 200-wide
				// gauge give gaugeX = 640 - 100 = 540.
				gaugeX = (float)((overlayCanvas.Width / 2.0) - (newGauge.Width / 2.0f));
				gaugeY = (float)((overlayCanvas.Height / 2.0) - (newGauge.Height / 2.0f));

				// copy the gauge as an action
				GaugeCopyFromToolboxAction action = new GaugeCopyFromToolboxAction(this, newGauge.Name, gaugeX, gaugeY, newGauge.Inputs);
				// Runs the copy and then records it through AddAction, so the copy can be undone.
				action.Do();
				AddAction(action);
			}
			catch (Exception ex)
			{
				System.Windows.Forms.MessageBox.Show("Error: " + ex.Message);
				Trace.WriteLine(ex.StackTrace);
			}
		}

		/// <summary>
		/// clones the currently selected gauge in the toolbox and adds it to the list.
		/// </summary>
		/// <param name="target"></param>
		/// <param name="e"></param>
		void OnClickCloneGauge(object target, RoutedEventArgs e)
		{
			try
			{
				if (!HasASingleToolboxGaugeSelected)
					return;

				PauseVideo(false);
				PauseMap();

				Gauge gauge = ((GaugeManager.GaugeThumb)gaugeListBox.SelectedItem).Gauge;

				// get a new gaugename from the user
				GaugeNameDialog dlg = new GaugeNameDialog(GaugeNameDialog.DialogMode.CloneGauge, gauge.Name);
				dlg.ShowDialog();
				if (dlg.Cancelled)
					return;

				// clone the gauge
				GaugeManager.Singleton.CloneGauge(gauge.Name, dlg.GaugeName);
				GaugeManager.Singleton.AddGauge(dlg.GaugeName);
				SelectGaugeNamed(dlg.GaugeName);
			}
			catch (Exception ex)
			{
				System.Windows.Forms.MessageBox.Show("Error: " + ex.Message);
				Trace.WriteLine(ex.StackTrace);
			}
		}

		/// <summary>
		/// edits the currently selected gauge in the toolbox
		/// </summary>
		/// <param name="target"></param>
		/// <param name="e"></param>
		void OnClickEditGauge(object target, RoutedEventArgs e)
		{
			try
			{
				if (!HasASingleToolboxGaugeSelected)
					return;

				PauseVideo(false);
				PauseMap();

				Gauge gauge = ((GaugeManager.GaugeThumb)gaugeListBox.SelectedItem).Gauge;

				using (GaugeDesigner gd = new GaugeDesigner())
				{
					gd.Initialize(gauge, OnGaugeChanged, false /* new gauge */);
					gd.ShowDialog();
					SelectGaugeNamed(gd.Gauge.Name);
				}
			}
			catch (Exception ex)
			{
				System.Windows.Forms.MessageBox.Show("Error: " + ex.Message);
				Trace.WriteLine(ex.StackTrace);
			}
		}

		/// <summary>
		/// renames the currently selected gauge in the toolbox
		/// </summary>
		/// <param name="target"></param>
		/// <param name="e"></param>
		void OnClickRenameGauge(object target, RoutedEventArgs e)
		{
			try
			{
				if (!HasASingleEditableToolboxGaugeSelected)
					return;

				PauseVideo(false);
				PauseMap();

				string oldName = ((GaugeManager.GaugeThumb)gaugeListBox.SelectedItem).Gauge.Name;

				// get a new gaugename from the user
				GaugeNameDialog dlg = new GaugeNameDialog(GaugeNameDialog.DialogMode.RenameGauge, oldName);
				dlg.ShowDialog();
				if (dlg.Cancelled)
					return;

				// Keeping the same name is a no-op, so the gauge is not removed and added again.
				if (oldName.Equals(dlg.GaugeName))
					return;

				// rename the gauge
				GaugeManager.Singleton.RemoveGauge(oldName);
				GaugeManager.Singleton.RenameGauge(oldName, dlg.GaugeName);
				GaugeManager.Singleton.AddGauge(dlg.GaugeName);
				SelectGaugeNamed(dlg.GaugeName);
			}
			catch (Exception ex)
			{
				System.Windows.Forms.MessageBox.Show("Error: " + ex.Message);
				Trace.WriteLine(ex.StackTrace);
			}
		}

		/// <summary>
		/// deletes the currently selected gauge in the toolbox
		/// </summary>
		/// <param name="target"></param>
		/// <param name="e"></param>
		void OnClickDeleteGauge(object target, RoutedEventArgs e)
		{
			try
			{
				if (!HasOnlyEditableToolboxGaugesSelected)
					return;

				// Names are copied first because deleting gauges changes SelectedItems while the
				// loop runs.
				string[] gaugeNames = new string[gaugeListBox.SelectedItems.Count];
				int i = 0;
				foreach (GaugeManager.GaugeThumb gt in gaugeListBox.SelectedItems)
				{
					gaugeNames[i] = gt.Gauge.Name;
					i++;
				}

				foreach (string gaugeName in gaugeNames)
				{
					System.Windows.MessageBoxResult result =
						System.Windows.MessageBox.Show("Are you sure you wish to delete the gauge '" + gaugeName + "' and all the files in its gauge directory?\nThis cannot be undone.",
													   "Delete Gauge?", System.Windows.MessageBoxButton.YesNoCancel);
					// Cancel stops at this gauge and keeps the rest; No skips only this gauge.
					if (result == System.Windows.MessageBoxResult.Cancel)
						return;
					if (result == System.Windows.MessageBoxResult.Yes)
					{
						GaugeManager.Singleton.RemoveGauge(gaugeName);
						GaugeManager.Singleton.DeleteGauge(gaugeName);
					}
				}
			}
			catch (Exception ex)
			{
				System.Windows.Forms.MessageBox.Show("Error: " + ex.Message);
				Trace.WriteLine(ex.StackTrace);
			}
		}

		/// <summary>
		/// exports the currently selected gauge in the toolbox
		/// </summary>
		/// <param name="target"></param>
		/// <param name="e"></param>
		void OnClickExportGauges(object target, RoutedEventArgs e)
		{
			try
			{
				if (gaugeListBox.SelectedItem == null)
					return;

				Gauge[] gaugesToExport = new Gauge[gaugeListBox.SelectedItems.Count];
				int i = 0;
				foreach (GaugeManager.GaugeThumb gt in gaugeListBox.SelectedItems)
				{
					gaugesToExport[i++] = gt.Gauge;
				}

				SaveFileDialog dlg = new SaveFileDialog();
				dlg.Title = "Export Gauge(s)";
				dlg.Filter = "LanvaVan Resource File|*" +
					GaugeManager.LanvaVanResourceExtension + "|All Files (*.*)|*.*";
				dlg.DefaultExt = GaugeManager.LanvaVanResourceExtension;
				if (gaugesToExport.Length == 1)
					dlg.FileName = gaugesToExport[0].Name;
				else
					dlg.FileName = "LanvaVan Gauge Pack";

				if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK)
					return;
				// The cast succeeds because a Gauge array implements IList<Gauge>.
				GaugeManager.Singleton.CreateLanvaVanResourceFileFromGauges(dlg.FileName, (IList<Gauge>)gaugesToExport);
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine(ex);
				System.Windows.Forms.MessageBox.Show("Error: " + ex.Message);
			}
		}

		/// <summary>
		/// imports a gauge into the gauge toolbox
		/// </summary>
		/// <param name="target"></param>
		/// <param name="e"></param>
		void OnClickImportGauges(object target, RoutedEventArgs e)
		{
			try
			{
				OpenFileDialog dlg = new OpenFileDialog();
				dlg.Title = "Import Gauge(s)";
				dlg.Filter = "LanvaVan Resource File|*" +
					GaugeManager.LanvaVanResourceExtension + "|All Files (*.*)|*.*";
				dlg.Multiselect = false;

				if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK)
					return;

				string tempPackDir;
				string[] gaugeNames;
				GaugeManager.Singleton.UnpackLanvaVanResourceFile(dlg.FileName, out tempPackDir, out gaugeNames);

				// A pack with no gauge names imports nothing.
				if (gaugeNames != null)
				{
					foreach (string existingGaugeName in gaugeNames)
					{
						GaugeNameDialog itemNameDlg =
							new GaugeNameDialog(GaugeNameDialog.DialogMode.NewGauge, existingGaugeName);
						itemNameDlg.ShowDialog();
						// Cancel stops the import; gauges already copied from the pack stay in the
						// toolbox.
						if (itemNameDlg.Cancelled)
							return;

						GaugeManager.Singleton.CopyGaugeResource(tempPackDir, existingGaugeName, itemNameDlg.GaugeName);
						GaugeManager.Singleton.AddGauge(itemNameDlg.GaugeName);
					}
				}
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine(ex);
				System.Windows.Forms.MessageBox.Show("Error: " + ex.Message);
			}
		}

		/// <summary>
		/// called when a gauge has been changed through the gauge designer or as
		/// part of the generation process.
		/// </summary>
		/// <param name="changedGauge"></param>
		void OnGaugeChanged(Gauge changedGauge)
		{
			try
			{
				// Only project gauges update the overlay; toolbox gauge changes are ignored here.
				if (changedGauge.IsProjectGauge)
				{
					int gaugeIndex = project.GaugeChanged(changedGauge);
					projectGaugeListBox.SelectedIndex = gaugeIndex;
					DrawGauges();
				}
			}
			catch (Exception ex)
			{
				System.Windows.MessageBox.Show("Exception: " + ex.Message + "\n" + ex.StackTrace);
			}
		}



		/// <summary>
		/// called from refreshGaugesWorker to refresh all the gauges together, and all
		/// at the same time.
		/// </summary>
		/// <param name="gauge"></param>
		void RefreshGaugesDel(Gauge gauge)
		{
			GaugeManager.Singleton.AddGauge(gauge, false);
			if (GaugeManager.Singleton.GaugeMatchesFilter(gauge))
			{
				GaugeManager.GaugeThumb gt = new GaugeManager.GaugeThumb(gauge, GaugeManager.Singleton.GaugeThumbSize);
				tempGaugeCache.Add(gt);
				// Thumbs are posted in batches of 32 so the UI thread gets one AddGauges call per
				// batch rather than one per gauge; for example, 70 matching gauges give two posts
				// here and one post of 6 at the end of the worker.
				if (tempGaugeCache.Count >= 32)
				{
					this.Dispatcher.BeginInvoke(new Action<IEnumerable<GaugeManager.GaugeThumb>>(
							(IEnumerable<GaugeManager.GaugeThumb> gaugeCache) => { GaugeManager.Singleton.AddGauges(gaugeCache); }),
						tempGaugeCache);
					// Replaced rather than cleared because the queued delegate still refers to the
					// list just posted.
					tempGaugeCache = new List<GaugeManager.GaugeThumb>();
				}
			}
		}

		/// <summary>
		/// worker thread to refresh all the gauges together, and all at the same time.
		/// </summary>
		void refreshGaugesWorker_DoWork(object sender)
		{
			try
			{
				// The worker thread is given a fixed en-US culture, so gauge parsing on this
				// thread does not follow the user's regional settings.
				Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
				Thread.CurrentThread.CurrentUICulture = Thread.CurrentThread.CurrentCulture;
				GaugeManager.Singleton.EnumerateGauges(RefreshGaugesDel);

				// Flushes the last batch of fewer than 32 thumbs; with no matching gauges nothing
				// is posted.
				if (tempGaugeCache.Count > 0)
				{
					this.Dispatcher.BeginInvoke(new Action<IEnumerable<GaugeManager.GaugeThumb>>(
							(IEnumerable<GaugeManager.GaugeThumb> gaugeCache) => { GaugeManager.Singleton.AddGauges(gaugeCache); }),
						tempGaugeCache);
					tempGaugeCache = new List<GaugeManager.GaugeThumb>();
				}
			}
			finally
			{
				// Runs in finally so the refreshing flag is reset on the UI thread even if
				// enumeration throws.
				Dispatcher.BeginInvoke(new Action(() => { GaugeToolboxRefreshing = false; }));
			}
		}

		/// <summary>
		/// called when a refresh of the complete gauge list is initiated in the gauge toolbox
		/// </summary>
		void RefreshGauges()
		{
			// Only one refresh runs at a time; a request made while one is running is dropped, not
			// queued.
			if (refreshGaugesWorker != null && refreshGaugesWorker.IsAlive)
				return;

			// cancel the current worker thread if it's running
			CancelFilterGaugesThread();
			tempGaugeCache.Clear();
			GaugeManager.Singleton.Clear();

			refreshGaugesWorker = new Thread(new ParameterizedThreadStart(refreshGaugesWorker_DoWork));
			// Set before Start so the flag is already true when the worker's finally posts it back
			// to false.
			GaugeToolboxRefreshing = true;
			refreshGaugesWorker.Start();
		}

		/// <summary>
		/// worker thread to filter gauges.
		/// </summary>
		void filterGaugesWorker_DoWork(object sender)
		{
			var cache = GaugeManager.Singleton.GaugeList;

			foreach (Gauge gauge in cache)
			{
				lock (filterLocker)
				{
					// Checked before each gauge so a cancel from CancelFilterGaugesThread stops
					// the scan within one gauge; the flag is read under filterLocker because the
					// UI thread writes it.
					if (cancelFilterThread)
						return;
				}

				if (GaugeManager.Singleton.GaugeMatchesFilter(gauge))
				{
					GaugeManager.GaugeThumb gt = new GaugeManager.GaugeThumb(gauge, GaugeManager.Singleton.GaugeThumbSize);
					tempGaugeCache.Add(gt);
					if (tempGaugeCache.Count >= 32)
					{
						// Checked again before posting a batch so thumbs from a cancelled pass are
						// not added after FilterGauges has cleared the list.
						lock (filterLocker)
						{
							if (cancelFilterThread)
								return;
						}
						// A full batch is posted and tempGaugeCache is replaced, not cleared,
						// because the posted delegate still holds the old list and reads it later
						// on the UI thread.
						this.Dispatcher.BeginInvoke(new Action<IEnumerable<GaugeManager.GaugeThumb>>(
								(IEnumerable<GaugeManager.GaugeThumb> gaugeCache) => { GaugeManager.Singleton.AddGauges(gaugeCache); }),
							tempGaugeCache);
						// A new list, not Clear(): clearing would empty the batch the dispatcher
						// has not run yet.
						tempGaugeCache = new List<GaugeManager.GaugeThumb>();
					}
				}
			}
			// A cancel that arrives after the last gauge still drops the final partial batch.
			lock (filterLocker)
			{
				if (cancelFilterThread)
					return;
			}
			if (tempGaugeCache.Count > 0)
			{
				this.Dispatcher.BeginInvoke(new Action<IEnumerable<GaugeManager.GaugeThumb>>(
						(IEnumerable<GaugeManager.GaugeThumb> gaugeCache) => { GaugeManager.Singleton.AddGauges(gaugeCache); }),
					tempGaugeCache);
				tempGaugeCache = new List<GaugeManager.GaugeThumb>();
			}
		}

		/// <summary>
		/// called when the thread to filter gauges should be cancelled.
		/// </summary>
		void CancelFilterGaugesThread()
		{
			if (filterGaugesWorker == null)
				return;
			if (filterGaugesWorker.IsAlive == false)
				return;
			lock (filterLocker)
			{
				cancelFilterThread = true;
			}
			// Blocks the UI thread until the worker sees the flag and exits; the worker checks it
			// once per gauge, so the wait is short.
			filterGaugesWorker.Join();
		}

		/// <summary>
		/// called when a change in a filter occurs, requiring a change in the list of displayed gauge thumbs
		/// </summary>
		void FilterGauges()
		{
			// While a refresh is running no filter pass starts; the refresh already applies
			// GaugeMatchesFilter to each gauge.
			if (refreshGaugesWorker != null && refreshGaugesWorker.IsAlive)
				return;

			CancelFilterGaugesThread();
			tempGaugeCache.Clear();
			GaugeManager.Singleton.ClearThumbs();

			// Reset only after the previous worker has been joined, so the old thread cannot miss
			// its cancel.
			lock (filterLocker)
			{
				cancelFilterThread = false;
			}
			filterGaugesWorker = new Thread(new ParameterizedThreadStart(filterGaugesWorker_DoWork));
			filterGaugesWorker.Start();
		}

		/// <summary>
		/// called when the "Reload Gauges" button is clicked to just reload/refresh the
		/// gauge list from disk.
		/// </summary>
		/// <param name="target"></param>
		/// <param name="e"></param>
		void OnClickRefreshGaugeList(object target, RoutedEventArgs e)
		{
			try
			{
				RefreshGauges();
			}
			catch (Exception ex)
			{
				System.Windows.Forms.MessageBox.Show("Error refreshing gauge list: " + ex.Message);
				Trace.WriteLine(ex.StackTrace);
			}
		}

		// drag stuff

		/// <summary>
		/// called when we click anywhere in the gaugeListBox to see if the selected oordinates
		/// are within an actual gauge thumb or not
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void GaugeList_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			try
			{
				clickedOnToolboxGauge = false;
				// A drag may start only from a click on an actual list item, not on empty space in
				// the list.
				if (ItemsControl.ContainerFromElement(gaugeListBox, e.OriginalSource as DependencyObject) is ListBoxItem)
				{
					clickedOnToolboxGauge = true;
					gaugeDragStartPoint = e.GetPosition(null);
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine(ex);
				System.Windows.Forms.MessageBox.Show("Error trying to drag gauge: " + ex.Message);
			}
		}

		/// <summary>
		/// called when the mouse is moved (possibly dragging on the gaugeListBox)
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void GaugeList_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
		{
			try
			{
				// see if we're dragging
				Point currentPosition = e.GetPosition(null);
				Vector diff = gaugeDragStartPoint - currentPosition;
				if (clickedOnToolboxGauge == true && e.LeftButton == MouseButtonState.Pressed)
				{
					// The drag starts only after the mouse moves past the system drag threshold on
					// either axis.
					if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
						Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
					{
						if (gaugeListBox.SelectedItem == null)
							return;

						Gauge[] gaugesToExport = new Gauge[gaugeListBox.SelectedItems.Count];
						int i = 0;
						foreach (GaugeManager.GaugeThumb gt in gaugeListBox.SelectedItems)
						{
							gaugesToExport[i++] = gt.Gauge;
						}

						// Writes a resource file for the selected gauges on each drag start, so
						// the drop can also go to Explorer or other programs as a file.
						string[] dragFilePaths = {GaugeManager.Singleton.CreateLanvaVanResourceFileFromGauges((IList<Gauge>)gaugesToExport)};

						// create the drag/drop DataObject holding the file drop and our special, lanvavan only info
						// so we can drop them in the gauge toolbox of an extisting project
						var dragData = new System.Windows.DataObject();
						// Gauge objects are carried under the app's own format as well as the file
						// path, so a drop inside the app can use them directly.
						dragData.SetData(GaugeManager.LanvaVanGaugesDragDropName, gaugesToExport);
						dragData.SetData(System.Windows.DataFormats.FileDrop, dragFilePaths);
						DragDrop.DoDragDrop(this.gaugeListBox, dragData, System.Windows.DragDropEffects.Copy);
						e.Handled = true;
					}
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine(ex);
				System.Windows.Forms.MessageBox.Show("Error trying to drag gauge: " + ex.Message);
			}
		}

		/// <summary>
		/// called when gauge items are dragged in the toolbox
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnGaugeToolboxDragOver(object sender, System.Windows.DragEventArgs e)
		{
			try
			{
				e.Handled = true;
				e.Effects = System.Windows.DragDropEffects.None;

				if (e.Data.GetDataPresent(System.Windows.DataFormats.FileDrop))
				{
					// only accept the drop if every dropped file is a directory or a resource file
					bool allAreOk = true;
					string[] droppedFiles = e.Data.GetData(System.Windows.DataFormats.FileDrop, true) as string[];
					// The drop is accepted only if every path is a directory or a resource file;
					// one other file refuses the whole drop.
					foreach (string item in droppedFiles)
					{
						if ((File.GetAttributes(item) & FileAttributes.Directory) != FileAttributes.Directory && 
							!new FileInfo(item).Extension.Equals(GaugeManager.LanvaVanResourceExtension, 
								StringComparison.CurrentCultureIgnoreCase))
						{
							allAreOk = false;
							break;
						}
					}
					if (allAreOk == true)
						e.Effects = System.Windows.DragDropEffects.Copy;
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine("Error handling dropped toolbox gauge: " + ex);
				System.Windows.Forms.MessageBox.Show("Error handling dropped toolbox gauge: " + ex.Message);
			}
		}

		/// <summary>
		/// called when gauge items are dropped into the toolbox
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnGaugeToolboxDragDrop(object sender, System.Windows.DragEventArgs e)
		{
			try
			{
				e.Handled = true;

				if (e.Data.GetDataPresent(System.Windows.DataFormats.FileDrop))
				{
					foreach (var item in e.Data.GetData(System.Windows.DataFormats.FileDrop, true) as string[])
					{
						// Directories pass the drag-over check but nothing imports them here.
						if ((File.GetAttributes(item) & FileAttributes.Directory) != FileAttributes.Directory)
						{
							FileInfo fileInfo = new FileInfo(item);
							if (fileInfo.Extension.Equals(GaugeManager.LanvaVanResourceExtension,
								StringComparison.CurrentCultureIgnoreCase))
							{
								string tempPackDir;
								string[] gaugeNames;
								GaugeManager.Singleton.UnpackLanvaVanResourceFile(fileInfo.FullName, out tempPackDir,
								                                                  out gaugeNames);

								if (gaugeNames != null)
								{
									foreach (string existingGaugeName in gaugeNames)
									{
										GaugeNameDialog itemNameDlg =
											new GaugeNameDialog(GaugeNameDialog.DialogMode.NewGauge, existingGaugeName);
										itemNameDlg.ShowDialog();
										// Cancel stops the whole drop, including any files not yet
										// handled.
										if (itemNameDlg.Cancelled)
											return;

										GaugeManager.Singleton.CopyGaugeResource(tempPackDir, existingGaugeName, itemNameDlg.GaugeName);
										GaugeManager.Singleton.AddGauge(itemNameDlg.GaugeName);
									}
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine("Error handling dropped toolbox gauge: " + ex);
				System.Windows.Forms.MessageBox.Show("Error handling dropped toolbox gauge: " + ex.Message);
			}
		}

		/// <summary>
		/// occurs when the user hits the "X" button in the TextBox that clears a filter you've typed in
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void OnClickClearGaugeToolboxFilter(object sender, System.Windows.RoutedEventArgs e)
		{
			try
			{
				gaugeToolboxFilter.Text = "";
			}
			catch (Exception ex)
			{
				Trace.WriteLine("Error clearing gauge toolbox filter: " + ex);
				System.Windows.Forms.MessageBox.Show("Error clearing gauge toolbox filter: " + ex.Message);
			}
		}
		
		/// <summary>
		/// occurs when any change is made to the Gauge Toolbox Filter
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void OnGaugeToolboxFilterChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
		{
			try
			{
				GaugeManager.Singleton.GaugeToolboxFilter = gaugeToolboxFilter.Text;
				FilterGauges();
			}
			catch (Exception ex)
			{
				Trace.WriteLine("Error handling gauge toolbox filter changed: " + ex);
				System.Windows.Forms.MessageBox.Show("Error handling gauge toolbox filter changed: " + ex.Message);
			}
		}

		/// <summary>
		/// Generic function for listbox unselections
		/// </summary>
		/// <param name="listBox"></param>
		/// <remarks></remarks>
		private void UnSelectAllExcept(System.Windows.Controls.ListBox listBox)
		{
			// De-select the other listboxes
			if ((listBox != dataFileListBox))
				this.dataFileListBox.UnselectAll();
			if ((listBox != projectGaugeListBox))
				this.projectGaugeListBox.UnselectAll();
			if ((listBox != splitsListBox))
				this.splitsListBox.UnselectAll();
			if ((listBox != gaugeListBox))
				this.gaugeListBox.UnselectAll();

			// De-select logo
			this.logoSelectionBox.Visibility = Visibility.Hidden;
			if (logoSelectionBoxAdorner != null)
				this.logoSelectionBoxAdorner.Visibility = Visibility.Hidden;
		}

		/// <summary>
		/// called when the tab selection changes
		/// </summary>
		/// <param name="target"></param>
		/// <param name="e"></param>
		void OnTabSelectionChanged(object target, System.Windows.Controls.SelectionChangedEventArgs a)
		{
			a.Handled = true;
			// Passing null clears the selection in every list and hides the logo selection.
			UnSelectAllExcept(null);

			// show the seek-with-data option only on the analysis tabs
			if (tabControl1.SelectedItem == analysisByTimeTabItem)
			{
				analysisTabSelected = true;
				analysisTabIndex = 0;
				seekWithDataCheckBox.Visibility = Visibility.Visible;
				// Pauses playback on entering an analysis tab only when seek-with-data is checked.
				if (seekWithDataCheckBox.IsChecked == true)
				{
					PauseVideo(false);
					PauseMap();
				}
			}
			else if (tabControl1.SelectedItem == analysisByDistanceTabItem)
			{
				analysisTabSelected = true;
				analysisTabIndex = 1;
				seekWithDataCheckBox.Visibility = Visibility.Visible;
				if (seekWithDataCheckBox.IsChecked == true)
				{
					PauseVideo(false);
					PauseMap();
				}
			}
			else
			{
				analysisTabSelected = false;
				seekWithDataCheckBox.Visibility = Visibility.Hidden;
			}
			// The video slider's enabled state depends on analysisTabSelected, so it is told to
			// update.
			OnPropertyChanged("VideoSliderEnabled");
		}

		/// <summary>
		/// called when the new command is executed from the file menu
		/// </summary>
		/// <param name="target"></param>
		/// <param name="e"></param>
		void OnNewCmdExecuted(object target, ExecutedRoutedEventArgs a)
		{
			try
			{
				ProjectManager.ProjectInfo templateInfo = null;

				PauseVideo(false);
				PauseMap();

				// determine if we have unsaved changes
				if (!CheckProjectSave())
					return;
				// The current project is closed before the name dialog, so cancelling that dialog
				// leaves no project open.
				CloseProject();

				// get the project name from the user
				ProjectDialog dlg = new ProjectDialog(ProjectDialog.DialogMode.NewProject, null);
				dlg.ShowDialog();
				if (dlg.Cancelled)
					return;

				templateInfo = (ProjectManager.ProjectInfo) dlg.templateComboBox.SelectedItem;
				// create the new project
				CreateNewProject(dlg.ProjectName, templateInfo.Name);
			}
			catch (Exception ex)
			{
				System.Windows.MessageBox.Show("Error creating new project: " + ex.Message);
				System.Diagnostics.Trace.WriteLine("Error creating new project: " + ex);
			}
		}

		/// <summary>
		/// creates a new, blank project
		/// </summary>
		/// <param name="projectName"></param>
		private void CreateNewProject(string projectName, string templateName)
		{
			Project newProject = null;
			try
			{
				if (!ProjectManager.Singleton.CreateProjectDir(projectName))
					return;

				bool haveTemplate = false;
				// An empty name or the none entry, or a name not in the template cache, gives a
				// blank project rather than an error.
				if (!String.IsNullOrEmpty(templateName) && templateName != ProjectManager.PROJECT_NONE_STRING)
				{
					foreach (ProjectManager.ProjectInfo projectInfo in ProjectManager.Singleton.TemplateCache)
					{
						// Template names are compared without regard to case.
						if (projectInfo.Name.Equals(templateName, StringComparison.CurrentCultureIgnoreCase))
						{
							haveTemplate = true;
							break;
						}
					}
				}

				if (haveTemplate)
				{
					newProject = ProjectManager.Singleton.CreateNewProjectFromTemplate(projectName, templateName);
				}
				else
				{
					newProject = new Project(System.IO.Path.Combine(ProjectManager.Singleton.ProjectsRootDir, projectName));
					newProject.Save(false);
				}
			}
			catch (Exception ex)
			{
				// Only a project object that was created is disposed; the created project
				// directory is kept.
				if (newProject != null)
					newProject.Dispose();
				System.Windows.MessageBox.Show("Error creating new project: " + ex.Message);
				System.Diagnostics.Trace.WriteLine("Error creating new project: " + ex);
				return;
			}
			// If the sandbox cannot be set up, the project is left unassigned.
			if (!ProjectManager.Singleton.InitializeProjectSandboxDir(newProject.DirName))
				return;

			// The new project is assigned before the updates below, because they read the current
			// project.
			project = newProject;
			OnPropertyChanged("CanCopyGaugeToProject");
			ProjectManager.Singleton.EnumerateProjects();
			UpdateProjectGrid();

			// update the title of the window
			SetWindowTitle();
			UpdateSyncPane();
			this.tabControl1.SelectedItem = this.projectTab;
			OnLogoSettingsChanged();

			// setup the project
			project.SetupGauges(true /*full*/);
			project.SetupTitles();
			DrawGauges();
		}

		/// <summary>
		/// called when the open command is executed from the file menu
		/// </summary>
		/// <param name="target"></param>
		/// <param name="e"></param>
		void OnOpenCmdExecuted(object target, ExecutedRoutedEventArgs e)
		{
			try
			{
				PauseVideo(false);
				PauseMap();

				// determine if we have unsaved changes
				if (!CheckProjectSave())
					return;

				// get the project name from the user
				ProjectDialog dlg = new ProjectDialog(ProjectDialog.DialogMode.OpenProject, null);
				dlg.ShowDialog();
				if (dlg.Cancelled)
					return;
				if (dlg.ChosenProject != null)
				{
					// The path is built by joining the root directory and the chosen name with a
					// backslash.
					OpenProject(ProjectManager.Singleton.ProjectsRootDir + "\\" + dlg.ChosenProject);
				}
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Error opening project file: " + ex);
				System.Windows.Forms.MessageBox.Show("Error opening project file: " + ex.Message);
			}
		}

		

		/// <summary>
		/// called when the save command is executed from the file menu
		/// </summary>
		/// <param name="target"></param>
		/// <param name="e"></param>
		void OnSaveCmdExecuted(object target, ExecutedRoutedEventArgs e)
		{
			try
			{
				if (project == null)
					return;
				// Pending edits are pushed into the project first so they are part of what gets
				// saved.
				EnsureProjectValuesApplied();
				SaveProject();
			}
			catch (Exception ex)
			{
				System.Windows.Forms.MessageBox.Show("Error saving project: " + ex.Message);
				System.Windows.MessageBox.Show("Exception: " + ex.Message + "\n" + ex.StackTrace);
				Trace.WriteLine(ex.StackTrace);
			}
		}

		/// <summary>
		/// called when the saveAs command is executed from the file menu
		/// </summary>
		/// <param name="target"></param>
		/// <param name="e"></param>
		void OnSaveAsCmdExecuted(object target, ExecutedRoutedEventArgs e)
		{
			try
			{
				if (project == null)
					return;
				EnsureProjectValuesApplied();
				SaveProjectAs();
			}
			catch (Exception ex)
			{
				System.Windows.Forms.MessageBox.Show("Error saving project file: " + ex.Message);
				System.Windows.MessageBox.Show("Exception: " + ex.Message + "\n" + ex.StackTrace);
				Trace.WriteLine(ex.StackTrace);
			}
		}

		/// <summary>
		/// called when the TemplateSave command is executed from the file menu
		/// </summary>
		/// <param name="target"></param>
		/// <param name="e"></param>
		void OnSaveAsTemplate(object target, ExecutedRoutedEventArgs e)
		{
			try
			{
				if (project == null)
					return;

				EnsureProjectValuesApplied();
				SaveAsTemplate();
				
			}
			catch (Exception ex)
			{
				System.Windows.MessageBox.Show("Count not save as Template. Exception: " + ex.Message + "\n" + ex.StackTrace);
				Trace.WriteLine(ex.StackTrace);
			}
		}
	}
}
