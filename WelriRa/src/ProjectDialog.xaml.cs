/*
 * Collects the project or template name for one of four actions and reports the outcome through
 * Cancelled, ProjectName and ChosenProject. The constructor adapts the layout and proposes a
 * unique name for the chosen mode. OnActivated restores the saved window layout, column widths and
 * sort order once, and OnClosing writes them back. OK is allowed only for a selection (open) or a
 * non-blank name, and OnOK checks uniqueness and validity against ProjectManager before closing.
 * Sorting keeps its state in lastSortColumn and lastSortDirection so that a repeated header click
 * reverses the order.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Microsoft.Win32;
using WelriRa.Settings;

namespace WelriRa
{
	public partial class ProjectDialog : Window
	{
		/// <summary>
		/// Chooses the title, visible group boxes, help topic and validation rules that the
		/// constructor, OnOK and the refresh and directory buttons use.
		/// </summary>
		public enum DialogMode
		{
			NewProject,
			OpenProject,
			SaveAsProject,
			SaveProjectAsTemplate
		}

		/// <summary>
		/// Set once by the constructor; every later branch on mode reads this field.
		/// </summary>
		private DialogMode dialogMode;
		/// <summary>
		/// Starts true, so any close other than a successful OnOK or a double-click open reports a
		/// cancel to the caller.
		/// </summary>
		private bool wasCancelled = true;
		/// <summary>
		/// Activated fires each time the window regains focus, so this flag limits the restore in
		/// OnActivated to the first activation.
		/// </summary>
		private bool activatedAtLeastOnce = false;
		/// <summary>
		/// The name passed to the constructor, used as the base for the proposed copy or template
		/// name.
		/// </summary>
		private string oldProjectName;
		private string projectName;
		/// <summary>
		/// Stays null unless the dialog is in OpenProject mode and the user confirms a row.
		/// </summary>
		private string chosenProject = null;
		/// <summary>
		/// SortByColumn compares a clicked column with this one to decide between a fresh ascending
		/// sort and a reversal.
		/// </summary>
		private GridViewColumn lastSortColumn = null;
		private ListSortDirection lastSortDirection = ListSortDirection.Ascending;

		/// <summary>
		/// The proposed name is made unique before the dialog is shown. For example, a Save As from
		/// "Clip" proposes "Clip -- Copy", and "Clip -- Copy (1)" if that is already taken. Setting
		/// a row height to zero collapses the space of a hidden group box.
		/// </summary>
		public ProjectDialog(DialogMode dialogMode, string projectName)
		{
			// Any exception here is shown in a message box, and the window is still returned to
			// the caller.
			try
			{
				InitializeComponent();

				this.dialogMode = dialogMode;
				this.oldProjectName = projectName;
				this.projectName = projectName;

				// Change the text in the GUI and depending on the type of dialog.
				switch (this.dialogMode)
				{
				case DialogMode.NewProject:
					{
						Title = "New Project";
						this.projectName = MakeUniqueNewProjectName();
						// Enabled here because a name is already filled in; in OpenProject mode
						// OnSelectionChanged enables OK instead.
						okButton.IsEnabled = true;
                        Help.WelriRaHelpProvider.SetHelpKeyword(this, "Starting_a_New_Project.html");
                    break;
					}

				case DialogMode.OpenProject:
					{
						nameGroupBox.Visibility = Visibility.Hidden;
						templateGroupBox.Visibility = Visibility.Hidden;
						// Open mode hides both the name and template rows, so only the project
						// list takes up space.
						mainGrid.RowDefinitions[0].Height = new GridLength(0);
						mainGrid.RowDefinitions[1].Height = new GridLength(0);
						break;
					}

				case DialogMode.SaveAsProject:
					{
						Title = "Save Project As";
						this.projectName = oldProjectName + " -- Copy";
						EnsureProjectNameUnique();
						okButton.IsEnabled = true;
						templateGroupBox.Visibility = Visibility.Hidden;
						mainGrid.RowDefinitions[1].Height = new GridLength(0);
                        Help.WelriRaHelpProvider.SetHelpKeyword(this, "Saving a Project.html");
                        break;
					}

				case DialogMode.SaveProjectAsTemplate:
					{
						Title = "Save Project As Template";
						this.projectName = oldProjectName + " -- Template";
						EnsureTemplateNameUnique();
						okButton.IsEnabled = true;
						templateGroupBox.Visibility = Visibility.Hidden;
						mainGrid.RowDefinitions[1].Height = new GridLength(0);

						nameGroupBox.Header = "Template Name";
						listGroupBox.Header = "Templates";
						enterNamePromptLabel.Text = "Enter a unique template name:";
						openProjectDirectoryButton.Content = "Open Template Directory";
                        Help.WelriRaHelpProvider.SetHelpKeyword(this, "Save Project as Template.html");
                        break;
					}
				}

				// Sort the template list.
				templateComboBox.Items.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));

				// Change the data context to us so that the data bindings will resolve.
				DataContext = this;
			}
			catch (Exception exc)
			{
				MessageBox.Show("Exception: " + exc.Message + "\n" + exc.StackTrace);
			}
		}

		protected override void OnActivated(EventArgs e)
		{
			base.OnActivated(e);
			try
			{
				// Perform one-shot initialization.
				if (! activatedAtLeastOnce)
				{
					activatedAtLeastOnce = true;

					// Retrieve the project dialog settings.
					ProjectWindowSettings projectWindowSettings = ApplicationSettings.Singleton.ProjectWindowSettings;
					// Runs before the column widths are set, so the saved window position and size
					// are in place before the columns are laid out.
					projectWindowSettings.RestoreWindowSettings(this);

					// Restore the column widths and the sort order.
					this.nameColumn.Width = projectWindowSettings.NameColumnWidth;
					this.createdColumn.Width = projectWindowSettings.CreatedColumnWidth;
					this.modifiedColumn.Width = projectWindowSettings.ModfiedColumnWidth;
					// SortColumn is the column index that OnClosing saved with IndexOf.
					this.lastSortColumn = this.gridView.Columns[projectWindowSettings.SortColumn];
					// The mapping is inverted on purpose because SortByColumn toggles when it gets
					// the same column. Saved Ascending (0) becomes Descending here and flips back
					// to Ascending. Saved Descending (1) becomes Ascending here and flips back to
					// Descending.
					this.lastSortDirection = (projectWindowSettings.SortDirection != 0) ?
						ListSortDirection.Ascending : ListSortDirection.Descending;
					SortByColumn(this.lastSortColumn);

					// Select the first row if there are rows, else put focus back to the name entry field.
					if (dialogMode == DialogMode.OpenProject)
					{
						if (projectListBox.Items.Count > 0)
							projectListBox.SelectedIndex = 0;
						projectListBox.Focus();
					}

					// In the new project dialog, select the last template that was chosen.
					else if (dialogMode == DialogMode.NewProject)
					{
						// Looks for the saved default template, matched by name without regard to
						// case; if no name matches, the first entry is selected below.
						foreach (ProjectManager.ProjectInfo tmp in templateComboBox.Items)
						{
							if (tmp.Name.Equals(projectWindowSettings.DefaultTemplate, StringComparison.CurrentCultureIgnoreCase))
							{
								templateComboBox.SelectedItem = tmp;
								break;
							}
						}

						if (templateComboBox.SelectedItem == null)
							templateComboBox.SelectedIndex = 0;

						projectNameTextBox.Focus();
					}

					// Else we are in the Save As dialog box so put focus back on the name box.
					else
						projectNameTextBox.Focus();
				}
			}
			catch (Exception exc)
			{
				MessageBox.Show("Exception: " + exc.Message + "\n" + exc.StackTrace);
			}
		} // end OnActivated()

		protected override void OnClosing(CancelEventArgs e)
		{
			base.OnClosing(e);
			try
			{
				// Retrieve the project dialog settings.
				ProjectWindowSettings projectWindowSettings = ApplicationSettings.Singleton.ProjectWindowSettings;
				// Runs on every close, whether by OK or by cancel, so the layout persists either
				// way.
				projectWindowSettings.StoreWindowSettings(this);

				// Store the column widths.
				projectWindowSettings.NameColumnWidth = (int)nameColumn.ActualWidth;
				projectWindowSettings.CreatedColumnWidth = (int)createdColumn.ActualWidth;
				projectWindowSettings.ModfiedColumnWidth = (int) modifiedColumn.ActualWidth;
				// The column index and the integer value of the enum are what OnActivated reads
				// back on the next opening.
				projectWindowSettings.SortColumn = gridView.Columns.IndexOf(lastSortColumn);
                projectWindowSettings.SortDirection = (int)lastSortDirection;
            }
			catch (Exception exc)
			{
				MessageBox.Show("Exception: " + exc.Message + "\n" + exc.StackTrace);
			}
		}

		// Look for a click on the set default template button.
		private void OnSetDefaultTemplate(object sender, RoutedEventArgs e)
		{
			// Only the new-project dialog shows a template choice; the stored name is what
			// OnActivated preselects the next time.
			if (dialogMode == DialogMode.NewProject)
			{
				// Store the default name.
				ProjectManager.ProjectInfo tmp = (ProjectManager.ProjectInfo) templateComboBox.SelectedItem;
				ProjectWindowSettings projectWindowSettings = ApplicationSettings.Singleton.ProjectWindowSettings;
				projectWindowSettings.DefaultTemplate = tmp.Name;
			}
		}

		// Used to support sorting in a ListView.
		private void Sort(string sortBy, ListSortDirection direction)
		{
			// Sorts the shared default view of the list source, so the order holds across
			// refreshes of the cache.
			ICollectionView dataView = CollectionViewSource.GetDefaultView(projectListBox.ItemsSource);

			// Clearing first keeps a single sort key, so an earlier column does not act as a
			// secondary sort.
			dataView.SortDescriptions.Clear();
			SortDescription sd = new SortDescription(sortBy, direction);
			dataView.SortDescriptions.Add(sd);
			dataView.Refresh();
		} // end Sort()

		// Support sorting in a gridview.
		private void SortByColumn(GridViewColumn column)
		{
			// A different column starts ascending, and the same column reverses. Clicking Name
			// twice gives Ascending, then Descending.
			ListSortDirection direction;
			if (column != lastSortColumn)
				direction = ListSortDirection.Ascending;
			else
				direction = ((lastSortDirection == ListSortDirection.Ascending) ? ListSortDirection.Descending : ListSortDirection.Ascending);

			// The header text doubles as the name of the ProjectInfo property to sort by.
			string header = column.Header as string;
			Sort(header, direction);

			// The arrow template marks the sorted column and its direction.
			column.HeaderTemplate = direction == ListSortDirection.Ascending ? this.Resources["HeaderTemplateArrowUp"] as DataTemplate
				: this.Resources["HeaderTemplateArrowDown"] as DataTemplate;
				
			// Remove arrow from previously sorted header
			if (lastSortColumn != null && lastSortColumn != column)
			    lastSortColumn.HeaderTemplate = null;
				
			// Saved here so that the next click and OnClosing see this column and direction.
			lastSortColumn = column;
			lastSortDirection = direction;
		} // end SortByColumn()

	    // Called when the user clicks on the project list view header.
		private void GridViewColumnHeaderClickedHandler(object sender, RoutedEventArgs e)
		{
			try
			{
				// The click may bubble up from something other than a header; those clicks are
				// ignored.
				var headerClicked = e.OriginalSource as GridViewColumnHeader;
				if (headerClicked == null)
					return;

				// The padding header fills the space right of the last column and has no column to
				// sort.
				if (headerClicked.Role == GridViewColumnHeaderRole.Padding)
					return;

				SortByColumn(headerClicked.Column);
			}
			catch (Exception exc)
			{
				MessageBox.Show("Exception: " + exc.Message + "\n" + exc.StackTrace);
			}
        } // end GridViewColumnHeaderClickedHandler()


        private void OnClickRefreshList(object sender, RoutedEventArgs a)
		{
			try
			{
				// The template-save mode lists templates, and every other mode lists projects.
				if (dialogMode == DialogMode.SaveProjectAsTemplate)
					ProjectManager.Singleton.EnumerateTemplates();
				else
					ProjectManager.Singleton.EnumerateProjects();

				// We have to do this to get it to update.
				DataContext = this;
			}
			catch (Exception exc)
			{
				MessageBox.Show("Exception: " + exc.Message + "\n" + exc.StackTrace);
			}
		} // end OnClickRefreshList()

		private void OnClickOpenProjectDir(object sender, RoutedEventArgs a)
		{
			try
			{
				// Opens the folder matching the list being shown, so the user can manage the files
				// directly.
				if (dialogMode == DialogMode.SaveProjectAsTemplate)
					Process.Start("explorer", ProjectManager.Singleton.TemplatesRootDir);
				else
					Process.Start("explorer", ProjectManager.Singleton.ProjectsRootDir);
			}
			catch (Exception ex)
			{
				// A failure to start explorer is reported and logged, and the dialog stays open.
				MessageBox.Show("Error starting explorer: " + ex.Message, "Error");
				Trace.WriteLine(ex.StackTrace);
			}
		} // end OnClickOpenProjectDir()

		public string ProjectName
		{
			get
			{
				return projectName;
			}

			set
			{
				projectName = value;
				// OK is disabled while the name is empty or only whitespace.
				okButton.IsEnabled = (value.Trim().Length > 0);
			}
		}

        /// <summary>
        /// True until OnOK succeeds or a double-click opens a project.
        /// </summary>
        public bool Cancelled
		{
			get
			{
				return wasCancelled;
			}
		}

		/// <summary>
		/// Returns the shared cache from ProjectManager, so a refresh that repopulates it changes
		/// what the list shows.
		/// </summary>
		public ObservableCollection<ProjectManager.ProjectInfo> ProjectList
		{
			get
			{
				return ProjectManager.Singleton.ProjectCache;
			}
		}

		public ObservableCollection<ProjectManager.ProjectInfo> TemplateList
		{
			get
			{
				return ProjectManager.Singleton.TemplateCache;
			}
		}

		public string ChosenProject
		{
			get
			{
				return chosenProject;
			}
		}


		private void OnSelectionChanged(object sender, SelectionChangedEventArgs a)
		{
			try
			{
				// Open mode needs a selection to enable OK. Other modes copy the selected name
				// into the name box, so choosing an existing entry leads to the overwrite prompt
				// in OnOK.
				if (dialogMode == DialogMode.OpenProject)
					okButton.IsEnabled = (projectListBox.SelectedIndex != -1);
				else
				{
					if (projectListBox.SelectedIndex >= 0)
					{
						ProjectManager.ProjectInfo projectInfo = (ProjectManager.ProjectInfo) projectListBox.SelectedItem;
						projectNameTextBox.Text = projectInfo.Name;
					}
				}
			}
			catch (Exception exc)
			{
				MessageBox.Show("Exception: " + exc.Message + "\n" + exc.StackTrace);
			}
		} // end OnSelectionChanged()

		/// <summary>
		/// Open mode records the selected name. Other modes trim the name and, if it already
		/// exists, ask before overwriting. A confirmed overwrite skips the validity check. A new
		/// name must pass IsProjectNameValid or IsTemplateNameValid, and their message is shown on
		/// failure.
		/// </summary>
		private void OnOK(object target, RoutedEventArgs e)
		{
			try
			{
				// Make sure that we don't end up overwriting an existing project.
				if (dialogMode == DialogMode.OpenProject)
				{
					if (projectListBox.SelectedItem == null)
					{
						MessageBox.Show("You have not chosen a project.\nPlease select the project you want to open.", "No Project Selected");
						return;
					}

					chosenProject = ((ProjectManager.ProjectInfo) projectListBox.SelectedItem).Name;
				}
				else
				{
					// Trimmed before the checks, so the caller gets the same string that was
					// validated.
					projectName = projectName.Trim();

					if (dialogMode == DialogMode.SaveProjectAsTemplate)
					{
						// Template names are checked against the templates, while new and save-as
						// names are checked against the projects.
						if (! ProjectManager.Singleton.IsTemplateNameUnique(projectName))
						{
							if (MessageBox.Show("There is already a template named '" + projectName + "'.\nDo you wish to overwrite it?",
									"Template Name Used", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
								return;
						}

						else
						{
							string msg = null;
							if (!ProjectManager.Singleton.IsTemplateNameValid(projectName, out msg))
							{
								MessageBox.Show(msg, "Template Name Error");
								return;
							}
						}
					}

					else
					{
						if (! ProjectManager.Singleton.IsProjectNameUnique(projectName))
						{
							if (MessageBox.Show("There is already a project named '" + projectName + "'.\nDo you wish to overwrite it?",
									"Project Name Used", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
								return;
						}

						else
						{
							string msg = null;
							if (! ProjectManager.Singleton.IsProjectNameValid(projectName, out msg))
							{
								MessageBox.Show(msg, "Project Name Error");
								return;
							}
						}
					}
				}

				// Store the state and close the dialog.
				wasCancelled = false;
				// Closing here sends OnClosing, which saves the layout.
				Close();

			}
			catch (Exception exc)
			{
				MessageBox.Show("Exception: " + exc.Message + "\n" + exc.StackTrace);
			}
		} // end OnOK()

		private void OnCancel(object target, RoutedEventArgs e)
		{
			try
			{
				// Leaves wasCancelled at true, so the caller sees a cancel.
				Close();
			}
			catch (Exception exc)
			{
				MessageBox.Show("Exception: " + exc.Message + "\n" + exc.StackTrace);
			}
		} // end OnCancel()

		/// <summary>
		/// Called from the double-click event handler in the ListItem template defined in the XAML.
		/// </summary>
		protected void OnDoubleClickOnItem(object sender, RoutedEventArgs e)
		{
			var originalSource = e.OriginalSource as DependencyObject;
			if (originalSource != null)
			{
				// Walks up from the clicked visual element to the ListViewItem that contains it,
				// so a click on any part of a row counts.
				for (DependencyObject current = originalSource;
				     current != null;
				     current = VisualTreeHelper.GetParent(current))
				{
					var item = current as ListViewItem;
					if (item != null)
					{
						var projectInfo = item.Content as ProjectManager.ProjectInfo;
						if (projectInfo != null)
						{
							if (dialogMode == DialogMode.OpenProject)
							{
								// Open mode needs no name check, so the project is chosen and the
								// dialog closes at once.
								chosenProject = projectInfo.Name;
								wasCancelled = false;
								this.Close();
							}
							else
							{
								// We defer to OnOK because it does project name verification.
								ProjectManager.ProjectInfo tmp = (ProjectManager.ProjectInfo) projectListBox.SelectedItem;
								// Uses the list selection, which the first click of the
								// double-click has already set.
								projectNameTextBox.Text = tmp.Name;
								// OnOK ignores its arguments, so null is passed for both.
								OnOK(null, null);
							}
							// Stops at the first row that holds a ProjectInfo.
							return;
						}
					}
				}
			}
		} // end OnDoubleClickOnItem()

		// Constructs a default project name based on the current date.
		public static string MakeUniqueNewProjectName()
		{
			// Get the current date string.
			DateTime now = DateTime.Now;
			// For example 2024-03-07 gives "2024-03-07 LanvaVan Project", then " (1)", " (2)"
			// until the name is unique.
			string projectName = now.Year.ToString() + "-" + now.Month.ToString().PadLeft(2, '0') + "-" + now.Day.ToString().PadLeft(2, '0') + " LanvaVan Project";

			// Keep going until we find a unique name.
			string newProjectName = projectName;
			int index = 1;
			// The suffix counts up from 1 until ProjectManager reports the name as free.
			while (! ProjectManager.Singleton.IsProjectNameUnique(newProjectName))
				newProjectName = projectName + " (" + index++ + ")";

			return newProjectName;

		} // end MakeUniqueNewProjectName()

		/// <summary>
		/// Uses the current projectName as the prefix and appends " (1)", " (2)" and so on,
		/// changing the field in place until no project has that name.
		/// </summary>
		private void EnsureProjectNameUnique()
		{
			string prefix = projectName;
			int index = 1;
			while (! ProjectManager.Singleton.IsProjectNameUnique(projectName))
			{
				projectName = prefix + " (" + index + ")";
				++index;
			}
		} // end EnsureProjectNameUnique()

		/// <summary>
		/// Works like EnsureProjectNameUnique but checks the template names.
		/// </summary>
		private void EnsureTemplateNameUnique()
		{
			string prefix = projectName;
			int index = 1;
			while (! ProjectManager.Singleton.IsTemplateNameUnique(projectName))
			{
				projectName = prefix + " (" + index + ")";
				++index;
			}
		} // end EnsureTemplateNameUnique()
	}
}
