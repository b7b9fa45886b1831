using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using WelriRa.Property;
using WelriRa.Settings;

using WelriRa.DataLoggers;

namespace WelriRa.DataLoggers
{
	/// <summary>
	/// This Dialog class displays the file from a DataLogger, and allows a user
	/// to specify the profile for that file.  
	/// 
	/// A profile allows you to specify what values the data file contains, indentify
	/// where the data actually starts, and specify where each value can be found
	/// if it is not immediately obvious.
	/// </summary>
	public partial class DataProfileDialog : Window, INotifyPropertyChanged
	{
		/// <summary>
		/// The line of the data file - things like what line index, plus is this
		/// line part of the header, data start, or identifier
		/// </summary>
		class FileLine : INotifyPropertyChanged
		{
			/// <summary>
			/// The dialog that owns this line
			/// </summary>
			private DataProfileDialog ownerDialog;

			/// <summary>
			/// The original text of the line
			/// </summary>
			private string text;

			/// <summary>
			/// Is this line part of the header block?
			/// </summary>
			private bool isHeaderLine;

			/// <summary>
			/// Is this line part of the main data section?
			/// </summary>
			private bool isDataLine;

			/// <summary>
			/// Is this line one that is used to identify the profile
			/// (that is, can this profile be used for a particular file?)
			/// </summary>
			private bool isIdentifierLine;

			/// <summary>
			/// Is this line selected
			/// </summary>
			private bool isSelected;

			/// <summary>
			/// Default constructor
			/// </summary>
			/// <param name="ownerDialog">
			/// The dialog that owns this line
			/// </param>
			public FileLine(DataProfileDialog ownerDialog,string line)
			{
				this.ownerDialog = ownerDialog;
				this.text = line;
			}

			/// <summary>
			/// Notify observers of a property change event
			/// </summary>
			/// <param name="name">
			/// The name of the propery that changed
			/// </param>
			protected void OnPropertyChanged(string name)
			{
				PropertyChangedEventHandler p = PropertyChanged;
				if (p != null)
				{
					p(this,new PropertyChangedEventArgs(name));
				}
			}

			/// <summary>
			/// Notify the changes in the font size
			/// </summary>
			public void FontSizeChanged()
			{
				OnPropertyChanged("FontSize");
			}

			/// <summary>
			/// The text of the line
			/// </summary>
			[Obfuscation(Exclude=true)]
			public string Text
			{
				get { return this.text; }
			}

			/// <summary>
			/// The font weight of the line
			/// </summary>
			[Obfuscation(Exclude=true)]
			public FontWeight FontWeight
			{
				// Identifier lines are shown bold, italic and red.
				get { return (this.isIdentifierLine ? FontWeights.Bold : FontWeights.Normal); }
			}

			/// <summary>
			/// The font color of the line 
			/// </summary>
			[Obfuscation(Exclude=true)]
			public Brush FontColor
			{
				get { return (this.isIdentifierLine ? Brushes.Red : Brushes.Black); }
			}

			/// <summary>
			/// The font background of the line
			/// </summary>
			[Obfuscation(Exclude=true)]
			public Brush FontBackgroundColor
			{
				get
				{
					// A header mark takes priority over a data mark, and each uses a stronger
					// shade while selected.
					if (this.isHeaderLine)
					{
						return (this.isSelected ? Brushes.LightGreen : new SolidColorBrush(Color.FromArgb(255,200,255,200)));
					}
					else if (this.isDataLine)
					{
						return (this.isSelected ? Brushes.Yellow : Brushes.LightYellow);
					}
					else
					{
						return (this.isSelected ? Brushes.LightBlue : Brushes.White);
					}
				}
			}

			/// <summary>
			/// The font style of the line
			/// </summary>
			[Obfuscation(Exclude=true)]
			public FontStyle FontStyle
			{
				get { return (this.isIdentifierLine ? FontStyles.Italic : FontStyles.Normal); }
			}

			/// <summary>
			/// Is this line part of the header block?
			/// </summary>
			[Obfuscation(Exclude=true)]
			public bool IsHeaderLine
			{
				get { return this.isHeaderLine; }
				set
				{
					this.isHeaderLine = value;
					// Each setter raises the derived display property the template binds to, not
					// the field's own name.
					OnPropertyChanged("FontBackgroundColor");
				}
			}

			/// <summary>
			/// Is this line part of the main data section?
			/// </summary>
			[Obfuscation(Exclude=true)]
			public bool IsDataLine
			{
				get { return this.isDataLine; }
				set
				{
					this.isDataLine = value;
					OnPropertyChanged("FontBackgroundColor");
				}
			}

			/// <summary>
			/// Is this line one that is used to identify the profile
			/// (that is, can this profile be used for a particular file?)
			/// </summary>
			[Obfuscation(Exclude=true)]
			public bool IsIdentifierLine
			{
				get { return this.isIdentifierLine; }
				set
				{
					this.isIdentifierLine = value;
					OnPropertyChanged("FontWeight");
					OnPropertyChanged("FontStyle");
					OnPropertyChanged("FontColor");
				}
			}

			/// <summary>
			/// Is this line selected
			/// </summary>
			[Obfuscation(Exclude=true)]
			public bool IsSelected
			{
				get { return this.isSelected; }
				set
				{
					this.isSelected = value;
					OnPropertyChanged("FontBackgroundColor");
				}
			}

			/// <summary>
			/// The font size used to display the line
			/// </summary>
			[Obfuscation(Exclude=true)]
			public int FontSize
			{
				// Read from the owning dialog, so every line shares one size and needs
				// FontSizeChanged when it changes.
				get { return this.ownerDialog.LineFontSize; }
			}

			/// <summary>
			/// Notified when a property changes
			/// </summary>
			public event PropertyChangedEventHandler PropertyChanged;
		}
		
		/// <summary>
		/// The full path of the data file
		/// </summary>
		private string dataFilename;
		
		/// <summary>
		/// The current data profile
		/// </summary>
		private DataProfile profile;
		
		/// <summary>
		/// Has this dialog been activated at least once?
		/// </summary>
		private bool activatedAtLeastOnce;
		
		/// <summary>
		/// Was the comma separator used?
		/// </summary>
		private bool commaSeparated;
		
		/// <summary>
		/// Was the semicolon separator used?
		/// </summary>
		private bool semicolonSeparated;

		/// <summary>
		/// Was the tab separator used?
		/// </summary>
		private bool tabSeparated;

		/// <summary>
		/// Was the space separator used>
		/// </summary>
		private bool spaceSeparated;

		/// <summary>
		/// Was another separator used?
		/// </summary>
		private bool otherSeparated;

		/// <summary>
		/// The font size for display the data lines
		/// </summary>
		private int fontSize = 12;

		/// <summary>
		/// The last profile index
		/// </summary>
		private int lastProfileIndex = -1;

		/// <summary>
		/// Has the profile changed
		/// </summary>
		private bool hasProfileChanged;

		/// <summary>
		/// Refreshing profiles?
		/// </summary>
		private bool refreshingProfiles;

		/// <summary>
		/// Default constructor
		/// </summary>
		/// <param name="dataFilename">
		/// The name of the data file for which we are computing profile info
		/// </param>
		/// <param name="dataProfile">
		/// The data profile that was chosen by the main DataLoggerDialog, OR
		/// null if no profile was chosen and we must choose one now.
		/// </param>
		public DataProfileDialog(string dataFilename,DataProfile dataProfile)
		{
			InitializeComponent();
			this.dataFilename = dataFilename;
			// With no profile passed in, the first enumerated profile is used, so the manager must
			// hold at least one.
			if (dataProfile != null)
			{
				this.profile = dataProfile;
			}
			else
			{
				// For now, we will simply assume the first profile
				this.profile = DataProfileManager.Singleton.Profiles[0];
			}

			this.DataContext = this;
		}

		/// <summary>
		/// Notify observers of a property change event
		/// </summary>
		/// <param name="name">
		/// The name of the propery that changed
		/// </param>
		protected void OnPropertyChanged(string name)
		{
			PropertyChangedEventHandler p = PropertyChanged;
			if (p != null)
			{
				p(this,new PropertyChangedEventArgs(name));
			}
		}

		/// <summary>
		/// This method override is called when the Window is first opened
		/// </summary>
		/// <param name="e">
		/// The event arguments for the event
		/// </param>
		protected override void OnActivated(EventArgs e)
		{
			base.OnActivated(e);

			// Only the first activation restores settings; later activations, such as after a
			// child dialog closes, do nothing here.
			if (!this.activatedAtLeastOnce)
			{
				// Set before the restores below. OnDisplayLengthChanged and OnFontSizeChanged
				// ignore events until this flag is true, so setting it first lets them react to
				// the restored values.
				this.activatedAtLeastOnce = true;

				// Load up our settings
				DataProfileWindowSettings settings = ApplicationSettings.Singleton.DataProfileWindowSettings;
				settings.RestoreWindowSettings(this);
				// The two rows share star weights that sum to 1. A stored position of 0.6 gives
				// 0.6* and 0.4*.
				this.mainGrid.RowDefinitions[2].Height = new GridLength(settings.HorizontalSplitterPosition,GridUnitType.Star);
				this.mainGrid.RowDefinitions[3].Height = new GridLength(1.0 - settings.HorizontalSplitterPosition,GridUnitType.Star);
				this.lowerGrid.ColumnDefinitions[0].Width = new GridLength(settings.VerticalSplitterPosition,GridUnitType.Star);
				this.lowerGrid.ColumnDefinitions[1].Width = new GridLength(1.0 - settings.VerticalSplitterPosition,GridUnitType.Star);
				SetLinesToDisplay(settings.LineDisplay);
				string sz = settings.FontSize.ToString();
				// Items are matched on their text. If the stored size is not in the list, nothing
				// is selected and the 12-point default stays.
				foreach (ComboBoxItem item in this.fontSizeComboBox.Items)
				{
					if (((string)item.Content).Equals(sz))
					{
						this.fontSizeComboBox.SelectedItem = item;
						break;
					}
				}

				this.DataContext = this;
				// Selecting the profile raises OnProfileSelectionChanged, which loads it into
				// every control through UpdateAllUI.
				this.profileComboBox.SelectedItem = this.profile;
			}
		}

		/// <summary>
		/// Called when the window is to be closed
		/// </summary>
		/// <param name="e">
		/// The event arguments for the event
		/// </param>
		protected override void OnClosing(CancelEventArgs e)
		{
			// Refusing to discard changes keeps the window open and leaves the stored window
			// settings untouched.
			if (!this.CheckProfileSave())
			{
				e.Cancel = true;
				return;
			}

			base.OnClosing(e);

			DataProfileWindowSettings settings = ApplicationSettings.Singleton.DataProfileWindowSettings;

			// Save our settings when you close the window
			settings.StoreWindowSettings(this);
			double top = this.mainGrid.RowDefinitions[2].ActualHeight;
			// A NaN or infinite height is not stored, since it would come back as an invalid star
			// weight.
			if (!Double.IsNaN(top) && !Double.IsInfinity(top))
			{
				// Stored as the upper row's share of both heights: top 300 and bottom 200 give
				// 0.6. The zero test avoids 0/0 when both rows have no height.
				settings.HorizontalSplitterPosition = (top == 0.0 ? 0.0 : top /
					(top +
					this.mainGrid.RowDefinitions[3].ActualHeight));
			}

			double left = this.lowerGrid.ColumnDefinitions[0].ActualWidth;
			if (!Double.IsNaN(left) && !Double.IsInfinity(left))
			{
				settings.VerticalSplitterPosition = (left == 0.0 ? 0.0 : left /
					(left + 
					lowerGrid.ColumnDefinitions[1].ActualWidth));
			}

			settings.LineDisplay = GetLinesToDisplay();
			settings.FontSize = this.fontSize;
		}

		/// <summary>
		/// Called when the user selects the NEW profile button
		/// </summary>
		/// <param name="sender">
		/// The button sending the event
		/// </param>
		/// <param name="a">
		/// The event arguments for the event
		/// </param>
		private void OnNewProfile(object sender,RoutedEventArgs a)
		{
			if (!CheckProfileSave())
			{
				return;
			}

			DataProfileNameDialog pnd = new DataProfileNameDialog(DataProfileNameDialog.DialogMode.NewProfile);
			pnd.ShowDialog();
			if (!pnd.Cancelled)
			{
				// Cleared before the refresh so its CheckProfileSave does not prompt again; the
				// user already agreed at the top.
				this.hasProfileChanged = false;
				this.profile = new DataProfile();
				this.profile.Name = pnd.ProfileName;
				// Saved at once so the enumeration in OnRefreshProfiles finds it and selects it by
				// name.
				this.profile.Save(DataProfileManager.Singleton.DataProfilesDirectory);
				OnRefreshProfiles(null,null);
				UpdateAllUI();
			}
		}

		/// <summary>
		/// Called when the user wishes to create a clone of the current profile
		/// </summary>
		/// <param name="sender">
		/// The button sending the event
		/// </param>
		/// <param name="a">
		/// The event arguments for the event
		/// </param>
		private void OnCloneProfile(object sender,RoutedEventArgs a)
		{
			if (!CheckProfileSave())
			{
				return;
			}

			DataProfileNameDialog pnd = new DataProfileNameDialog(DataProfileNameDialog.DialogMode.CloneProfile,this.profile.Name);
			pnd.ShowDialog();
			if (!pnd.Cancelled)
			{
				this.hasProfileChanged = false;
				// Built from the manager's stored copy, looked up by name, so unsaved edits to the
				// current profile are not carried into the clone.
				this.profile = new DataProfile(DataProfileManager.Singleton.GetProfile(this.profile.Name));
				this.profile.Name = pnd.ProfileName;
				// A clone is always writable, even when made from a read-only profile.
				this.profile.IsReadOnly = false;
				this.profile.Save(DataProfileManager.Singleton.DataProfilesDirectory);
				OnRefreshProfiles(null,null);
				UpdateAllUI();
			}
		}

		/// <summary>
		/// Called when the user wishes to rename the current profile
		/// </summary>
		/// <param name="sender">
		/// The button sending the event
		/// </param>
		/// <param name="a">
		/// The event arguments for the event
		/// </param>
		private void OnRenameProfile(object sender,RoutedEventArgs a)
		{
			if (!CheckProfileSave())
			{
				return;
			}

			DataProfileNameDialog pnd = new DataProfileNameDialog(DataProfileNameDialog.DialogMode.RenameProfile,this.profile.Name);
			pnd.ShowDialog();
			if (!pnd.Cancelled)
			{
				this.hasProfileChanged = false;
				string origName = this.profile.Name;
				this.profile = new DataProfile(DataProfileManager.Singleton.GetProfile(origName));
				this.profile.Name = pnd.ProfileName;
				this.profile.Save(DataProfileManager.Singleton.DataProfilesDirectory);
				// The old profile is deleted only after the new name is saved, and only when the
				// names differ ignoring case. This matches the case-insensitive comparison used
				// when reselecting after a refresh.
				if (!origName.Equals(this.profile.Name,StringComparison.CurrentCultureIgnoreCase))
				{
					DataProfileManager.Singleton.DeleteProfile(DataProfileManager.Singleton.DataProfilesDirectory,origName);
				}
				OnRefreshProfiles(null,null);
				UpdateAllUI();
			}
		}

		/// <summary>
		/// Called when the user wishes to delete the current profile
		/// </summary>
		/// <param name="sender">
		/// The button sending the event
		/// </param>
		/// <param name="a">
		/// The event arguments for the event
		/// </param>
		private void OnDeleteProfile(object sender,RoutedEventArgs a)
		{
			if (MessageBox.Show("Are you sure you wish to delete the data profile '" + this.profile.Name + "'?",
								"Delete Data Profile?",
								MessageBoxButton.YesNo) != MessageBoxResult.Yes)
			{
				return;
			}

			// Cleared before the refresh so OnRefreshProfiles does not ask about losing edits to
			// the profile being deleted.
			this.hasProfileChanged = false;
			int selIndex = this.profileComboBox.SelectedIndex;
			DataProfileManager.Singleton.DeleteProfile(DataProfileManager.Singleton.DataProfilesDirectory,
													   this.profile.Name);

			// Swap out the current profile
			this.profile = null;
			OnRefreshProfiles(null,null);

			// Reset to -1 first so the assignment below always raises a change, even when the
			// clamped index equals the old one, and loads whichever profile now holds that slot.
			// Deleting index 4 of 5 leaves 4 items, so index 3 is chosen.
			this.profileComboBox.SelectedIndex = -1;
			if (this.profileComboBox.Items.Count > 0)
			{
				this.profileComboBox.SelectedIndex = (selIndex > this.profileComboBox.Items.Count - 1 ?
														(this.profileComboBox.Items.Count - 1) : selIndex);
			}
		}

		/// <summary>
		/// Called when the user selects the refresh profiles button
		/// </summary>
		/// <param name="sender">
		/// The button sending the event
		/// </param>
		/// <param name="a">
		/// The event arguments for the event
		/// </param>
		private void OnRefreshProfiles(object sender,RoutedEventArgs a)
		{
			if (!CheckProfileSave())
			{
				return;
			}

			try
			{
				// Suppresses the second unsaved-changes prompt in OnProfileSelectionChanged while
				// the list is rebuilt. The finally block clears it even if enumeration throws.
				this.refreshingProfiles = true;
				DataProfileManager.Singleton.EnumerateProfiles();
				if (this.profile == null)
				{
					// A null profile, as left by a delete, falls back to the first entry.
					this.profileComboBox.SelectedIndex = 0;
				}
				else
				{
					foreach (DataProfile profile in this.profileComboBox.Items)
					{
						// Matched by name, ignoring case, rather than by reference, because the
						// list has just been re-enumerated.
						if (profile.Name.Equals(this.profile.Name,StringComparison.CurrentCultureIgnoreCase))
						{
							// Clearing lastProfileIndex first makes the selection handler reload
							// the profile even when the matching entry sits at the same index as
							// before the refresh.
							this.lastProfileIndex = -1;
							this.profileComboBox.SelectedItem = profile;
							// Recorded here too, because assigning the item that is already
							// selected raises no SelectionChanged.
							this.lastProfileIndex = this.profileComboBox.SelectedIndex;
							break;
						}
					}
				}
			}
			finally
			{
				this.refreshingProfiles = false;
			}
		}

		/// <summary>
		/// Called when the user changes the current profile
		/// </summary>
		/// <param name="sender">
		/// The combo box sending the event
		/// </param>
		/// <param name="a">
		/// The event arguments for the event
		/// </param>
		private void OnProfileSelectionChanged(object sender,SelectionChangedEventArgs a)
		{
			// Setting SelectedIndex back after a refused prompt raises this event again. Because
			// the index then equals lastProfileIndex, that second call returns here instead of
			// prompting a second time.
			if (this.profileComboBox.SelectedIndex == this.lastProfileIndex)
			{
				return;
			}

			// During OnRefreshProfiles the caller has already asked about unsaved changes, so the
			// prompt is skipped here.
			if (!this.refreshingProfiles && !CheckProfileSave())
			{
				this.profileComboBox.SelectedIndex = this.lastProfileIndex;
				return;
			}
			this.lastProfileIndex = this.profileComboBox.SelectedIndex;

			if (this.lastProfileIndex != -1)
			{
				DataProfile p = (DataProfile)this.profileComboBox.SelectedItem;
				// Edits go to a new DataProfile built from the listed entry, not to the entry held
				// in Profiles. Apply saves it and the refresh that follows reloads the list.
				this.profile = new DataProfile(p);
				this.hasProfileChanged = false;
			}

			UpdateAllUI();
		}

		/// <summary>
		/// Called when the selected special type changes
		/// </summary>
		/// <param name="sender">
		/// The control sending the event
		/// </param>
		/// <param name="a">
		/// The event arguments for the event
		/// </param>
		private void OnSpecialChanged(object sender,SelectionChangedEventArgs a)
		{
			if (this.profile == null)
			{
				return;
			}

			// All three flags are cleared first so that at most one is set. Index 0 ("None")
			// leaves all three clear.
			this.profile.IsDalteNoData = false;
			this.profile.IsAiMData = false;
			this.profile.IsDriftBoxData = false;

			switch (this.specialComboBox.SelectedIndex)
			{
				case 1:
					this.profile.IsDalteNoData = true;
					break;
				case 2:
					this.profile.IsAiMData = true;
					break;
				case 3:
					this.profile.IsDriftBoxData = true;
					break;
			}

			// Redisplaying re-applies the line marks and, for a special format, re-enumerates the
			// headers.
			InitFileDisplay();
			ProfileChanged();
		}

		/// <summary>
		/// Updates all our UI
		/// </summary>
		private void UpdateAllUI()
		{
			// Captures the change flag on entry. The Init calls and the special-type selection
			// below run handlers that call ProfileChanged, so without restoring this value, just
			// loading a profile would mark it as changed.
			bool hasProfileChanged = this.hasProfileChanged;
			InitSeparatorUI();
			InitDecimalFormatUI();
			InitFileDisplay();

			OnPropertyChanged("CanModifyProfile");
			OnPropertyChanged("SortByTime");
			OnPropertyChanged("AutoSync");
			OnPropertyChanged("CanModifyAutoSyncOffset");
			OnPropertyChanged("CanModifyOtherSeparators");

			// When we change the profile, we must refresh the list bindings
			this.calculatorsListBox.DataContext = null;
			this.calculatorsListBox.DataContext = this;

			this.columnMappingListBox.DataContext = null;
			this.columnMappingListBox.DataContext = this;

			this.autoSyncTextBox.Text = (this.profile == null ? 0.0 : this.profile.AutoSyncOffset).ToString();

			if (this.profile == null)
			{
				this.specialComboBox.SelectedIndex = 0;
			}
			else if (this.profile.IsDalteNoData)
			{
				specialComboBox.SelectedIndex = 1;
			}
			else if (this.profile.IsAiMData)
			{
				specialComboBox.SelectedIndex = 2;
			}
			else if (this.profile.IsDriftBoxData)
			{
				specialComboBox.SelectedIndex = 3;
			}
			else
			{
				specialComboBox.SelectedIndex = 0;
			}

			// Raised unconditionally so the Apply button's binding is re-read after the handlers
			// above have fired.
			this.hasProfileChanged = hasProfileChanged;
			OnPropertyChanged("HasProfileChanged");
		}

		/// <summary>
		/// Open a new data file
		/// </summary>
		/// <param name="sender">
		/// The sending UI control
		/// </param>
		/// <param name="a">
		/// The arguments for this event
		/// </param>
		private void OnOpenDataFile(object sender,RoutedEventArgs a)
		{
			System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog();
			ofd.Title = "Select Data File";
			ofd.Filter = "All Data Files (" + DataProfileManager.DataFileExtensions + ")|" +
						DataProfileManager.DataFileExtensions +
						"|All Files (*.*)|*.*";
			if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				// Make sure the temp directory exists
				if (!Directory.Exists(ApplicationSettings.Singleton.TempDir))
				{
					Directory.CreateDirectory(ApplicationSettings.Singleton.TempDir);
				}

				// If this is an archive, it is extracted to the temp directory
				FileInfo file = new FileInfo(ofd.FileName);
				string filename = file.FullName;
				// An archive is extracted into the temp folder, and filename becomes the extracted
				// file. On false, the current file stays open.
				if (!DataProfileManager.Singleton.HandlePotentialDataFile(file,
																		  false,
																		  ApplicationSettings.Singleton.TempDir,
																		  out filename))
				{
					return;
				}

				this.dataFilename = filename;
				InitFileDisplay();
			}
		}

		/// <summary>
		/// The user typed in extra separators
		/// </summary>
		/// <param name="sender">
		/// The text box sending the event
		/// </param>
		/// <param name="a">
		/// The arguments for the event
		/// </param>
		private void OnOtherSeparatorsChanged(object sender,TextChangedEventArgs a)
		{
			// We have to filter out comma, semicolons, spaces, and tabs, because they
			// are handled in the other checkboxes up above
			string filtered = "";
			// Comma, semicolon, tab and space are moved to their checkboxes, and repeated
			// characters are dropped. Typing ",|;|" sets Comma and Semicolon and leaves "|".
			// Characters typed here only ever set flags, never clear them.
			string txt = this.otherSeparatorsTextBox.Text;
			for (int i = 0; i < txt.Length; i++)
			{
				switch (txt[i])
				{
					case ',':
						this.commaSeparated = true;
						OnPropertyChanged("CommaSeparated");
						break;
					case ';':
						this.semicolonSeparated = true;
						OnPropertyChanged("SemicolonSeparated");
						break;
					case '\t':
						this.tabSeparated = true;
						OnPropertyChanged("TabSeparated");
						break;
					case ' ':
						this.spaceSeparated = true;
						OnPropertyChanged("SpaceSeparated");
						break;
					default:
						if (!filtered.Contains(txt[i].ToString()))
						{
							filtered = filtered + txt[i];
						}
						break;
				}
			}
			// Assigning a different string raises this handler again. The second pass finds
			// nothing to strip, so the text settles.
			this.otherSeparatorsTextBox.Text = filtered;

			UpdateProfileLoggerSeparators();
		}

		/// <summary>
		/// The auto sync offset has changed
		/// </summary>
		/// <param name="sender">
		/// The sender of the event
		/// </param>
		/// <param name="a">
		/// The event arguments
		/// </param>
		private void OnAutoSyncOffsetChanged(object sender,TextChangedEventArgs a)
		{
			if (this.profile == null)
			{
				return;
			}

			// Writing back the trimmed text raises this handler once more whenever whitespace was
			// removed.
			this.autoSyncTextBox.Text = this.autoSyncTextBox.Text.Trim();
			double d = 0;
			// Parsed with the current culture. Text that fails, including an empty box, is
			// replaced by the stored offset.
			if (Double.TryParse(this.autoSyncTextBox.Text,out d))
			{
				this.profile.AutoSyncOffset = d;
				ProfileChanged();
			}
			else
			{
				this.autoSyncTextBox.Text = this.profile.AutoSyncOffset.ToString();
			}
		}

		/// <summary>
		/// Called when the user checks the period decimal format radio button
		/// </summary>
		/// <param name="sender">
		/// The radio button that caused the event
		/// </param>
		/// <param name="a">
		/// The event arguments for this event
		/// </param>
		private void OnPeriodDecimalFormatChecked(object sender,RoutedEventArgs a)
		{
			if (this.profile == null)
			{
				return;
			}

			this.profile.UseEuroDecimalFormat = false;
			// IsChecked is nullable, so any state other than false on the paired radio button is
			// cleared.
			if (this.commaDecimalFormatRadio.IsChecked != false)
			{
				this.commaDecimalFormatRadio.IsChecked = false;
			}
			UpdateProfileLoggerSeparators();
		}

		/// <summary>
		/// Called when the user checks the comma decimal format radio button
		/// </summary>
		/// <param name="sender">
		/// The radio button that caused the event
		/// </param>
		/// <param name="a">
		/// The event arguments for this event
		/// </param>
		private void OnCommaDecimalFormatChecked(object sender,RoutedEventArgs a)
		{
			if (this.profile == null)
			{
				return;
			}

			this.profile.UseEuroDecimalFormat = true;
			if (this.periodDecimalFormatRadio.IsChecked != false)
			{
				this.periodDecimalFormatRadio.IsChecked = false;
			}
			UpdateProfileLoggerSeparators();
		}

		/// <summary>
		/// Called when the user selects a row in the file list
		/// </summary>
		/// <param name="sender">
		/// The sending UI control
		/// </param>
		/// <param name="a">
		/// The arguments for this event
		/// </param>
		private void OnDataLineSelectionChanged(object sender,SelectionChangedEventArgs a)
		{
			// Events raised before the first activation are ignored, because the profile has not
			// yet been loaded into the controls.
			if (!this.activatedAtLeastOnce)
			{
				return;
			}

			// The marking handlers call this with null arguments just to recompute button text and
			// enablement. The deselected line loses its highlight here because FileLine tracks its
			// own selection.
			if (a != null && a.RemovedItems.Count > 0)
			{
				((FileLine)a.RemovedItems[0]).IsSelected = false;
			}
			if (this.dataFileListBox.SelectedItem != null)
			{
				FileLine line = (FileLine)this.dataFileListBox.SelectedItem;
				line.IsSelected = true;
				if (line.IsHeaderLine)
				{
					this.headerButton.Content = "Unmark Header Line";
					this.headerButton.IsEnabled = true;
				}
				else
				{
					this.headerButton.Content = "Mark Header Line";
					// A header line must lie above the data start. With no data start set (-1),
					// any line may become a header.
					this.headerButton.IsEnabled = (this.profile.DataStartLineIndex == -1 ||
												   this.dataFileListBox.SelectedIndex < this.profile.DataStartLineIndex);
				}

				if (this.dataFileListBox.SelectedIndex == this.profile.DataStartLineIndex)
				{
					this.dataButton.Content = "Unmark Data Start";
					this.dataButton.IsEnabled = true;
				}
				else
				{
					this.dataButton.Content = "Mark Data Start";
					bool belowHeaders = true;
					foreach (int headerIndex in this.profile.HeaderLineIndices)
					{
						if (this.dataFileListBox.SelectedIndex <= headerIndex)
						{
							belowHeaders = false;
							break;
						}
					}
					this.dataButton.IsEnabled = belowHeaders;
				}
				
				if (line.IsIdentifierLine)
				{
					this.identifierButton.Content = "Stop Using Line to Auto-Choose Profile";
				}
				else
				{
					this.identifierButton.Content = "Use Line to Auto-Choose Profile...";
				}
				this.identifierButton.IsEnabled = true;

				// These two special formats skip the header and data-start checks when testing, so
				// both marking buttons are disabled for them.
				if (this.profile.IsAiMData || profile.IsDriftBoxData)
				{
					this.headerButton.IsEnabled = false;
					this.dataButton.IsEnabled = false;
				}
			}
			else
			{
				this.headerButton.Content = "Mark Header Line";
				this.headerButton.IsEnabled = false;
				this.dataButton.Content = "Mark Data Start";
				this.dataButton.IsEnabled = false;
				this.identifierButton.Content = "Use Line to Auto-Choose Profile...";
				this.identifierButton.IsEnabled = false;
			}
		}

		/// <summary>
		/// The number of lines to display has changed
		/// </summary>
		/// <param name="sender">
		/// The sending UI control
		/// </param>
		/// <param name="a">
		/// The arguments for this event
		/// </param>
		private void OnDisplayLengthChanged(object sender,SelectionChangedEventArgs a)
		{
			if (!this.activatedAtLeastOnce)
			{
				return;
			}

			InitFileDisplay();
		}

		/// <summary>
		/// The line font size has changed
		/// </summary>
		/// <param name="sender">
		/// The sending UI control
		/// </param>
		/// <param name="a">
		/// The arguments for this event
		/// </param>
		private void OnFontSizeChanged(object sender,SelectionChangedEventArgs a)
		{
			if (!this.activatedAtLeastOnce)
			{
				return;
			}

			if (this.fontSizeComboBox.SelectedIndex == -1)
			{
				return;
			}
			// The items hold strings such as "12". Each line reads its size from the dialog, so
			// every line must be notified.
			this.fontSize = int.Parse((string)((ComboBoxItem)this.fontSizeComboBox.SelectedItem).Content);
			foreach (FileLine line in this.dataFileListBox.Items)
			{
				line.FontSizeChanged();
			}
		}

		/// <summary>
		/// Called when the user wishes to specify a header line
		/// </summary>
		/// <param name="sender">
		/// The sending UI control
		/// </param>
		/// <param name="a">
		/// The arguments for this event
		/// </param>
		private void OnMarkHeaderLine(object sender,RoutedEventArgs a)
		{
			int lineIndex = this.dataFileListBox.SelectedIndex;
			if (lineIndex == -1)
			{
				return;
			}

			// Clicking a marked line toggles it off. Otherwise the line is appended, so the list
			// is in click order, not file order.
			for (int i = 0; i < this.profile.HeaderLineIndices.Count; i++)
			{
				if (lineIndex == this.profile.HeaderLineIndices[i])
				{
					// They clicked a line that was already marked as header line
					// unmark it as a header line
					this.profile.HeaderLineIndices.RemoveAt(i);
					((FileLine)this.dataFileListBox.Items[lineIndex]).IsHeaderLine = false;

					OnDataLineSelectionChanged(null,null);
					ProfileChanged();
					return;
				}
			}

			// Add the line as a header line
			this.profile.HeaderLineIndices.Add(lineIndex);
			((FileLine)this.dataFileListBox.Items[lineIndex]).IsHeaderLine = true;

			OnDataLineSelectionChanged(null,null);
			ProfileChanged();
		}

		/// <summary>
		/// Called when the user wishes to specify that the data starts
		/// at the given line
		/// </summary>
		/// <param name="sender">
		/// The sending UI control
		/// </param>
		/// <param name="a">
		/// The arguments for this event
		/// </param>
		private void OnMarkDataStart(object sender,RoutedEventArgs a)
		{
			int lineIndex = this.dataFileListBox.SelectedIndex;
			if (lineIndex == -1)
			{
				return;
			}

			if (this.profile.DataStartLineIndex == lineIndex)
			{
				// They clicked a line that was already marked as data start
				// unmark it as data start
				this.profile.DataStartLineIndex = -1;
			}
			else
			{
				// Record the index where the data starts
				this.profile.DataStartLineIndex = lineIndex;
			}

			// Update the data marking on all lines
			int index = 0;
			foreach (FileLine line in this.dataFileListBox.Items)
			{
				// Every line from the data start onward is marked. A value of -1 means there is no
				// data start and clears all marks.
				line.IsDataLine = (this.profile.DataStartLineIndex != -1 && index >= this.profile.DataStartLineIndex);
				++index;
			}
			OnDataLineSelectionChanged(null,null);
			ProfileChanged();
		}

		/// <summary>
		/// Called when the user wishes to use or stop using the selected line
		/// to identify the profile
		/// </summary>
		/// <param name="sender">
		/// The sending UI control
		/// </param>
		/// <param name="a">
		/// The arguments for this event
		/// </param>
		private void OnMarkIndentifierLine(object sender,RoutedEventArgs a)
		{
			int lineIndex = this.dataFileListBox.SelectedIndex;
			if (lineIndex == -1)
			{
				return;
			}

			// There is at most one matcher per line index; a marked line is toggled off instead of
			// receiving a second matcher.
			for (int i = 0; i < this.profile.FileLineMatchers.Count; i++)
			{
				if (lineIndex == this.profile.FileLineMatchers[i].LineIndex)
				{
					// They clicked a line that was already marked as an identifier line
					// unmark it as an identifier line
					this.profile.FileLineMatchers.RemoveAt(i);
					((FileLine)this.dataFileListBox.Items[lineIndex]).IsIdentifierLine = false;

					OnDataLineSelectionChanged(null,null);
					ProfileChanged();
					return;
				}
			}

			FileLine line = (FileLine)dataFileListBox.Items[lineIndex];
			FileLineMatcherDialog d = new FileLineMatcherDialog(line.Text);
			d.ShowDialog();
			if (!d.Cancelled)
			{
				DataProfile.FileLineMatcher matcher = new DataProfile.FileLineMatcher(lineIndex,
																	 (d.MatchWholeString ? DataProfile.StringMatcher.MatchMode.Whole : DataProfile.StringMatcher.MatchMode.Substring),
																	 d.IgnoreCase,
																	 d.MatchText);

				// Add the matcher and mark the line as an identifier line
				this.profile.FileLineMatchers.Add(matcher);
				line.IsIdentifierLine = true;

				OnDataLineSelectionChanged(null,null);
				ProfileChanged();
			}
		}

		/// <summary>
		/// Called when the user wishes to test the current profile against
		/// the data file
		/// </summary>
		/// <param name="sender">
		/// The sending UI control
		/// </param>
		/// <param name="a">
		/// The arguments for this event
		/// </param>
		private void OnTestFile(object sender,RoutedEventArgs a)
		{
			bool ok = true;
			if (!this.profile.IsAiMData && !this.profile.IsDriftBoxData && this.profile.HeaderLineIndices.Count == 0)
			{
				MessageBox.Show("You need to select 1 or more header lines.\n"+
								"They should appear above the data and should have a format similar to:\n"+
								"Time,Speed,Engine RPM, etc...\nOR:\n"+
								"\"Time\",\"Distance\",\"LongAcc\", etc...",
								"Need to Select Header Line(s)");
				// Both checks run, so both messages can appear before the test is refused.
				ok = false;
			}

			if (!this.profile.IsAiMData && !this.profile.IsDriftBoxData && this.profile.DataStartLineIndex == -1)
			{
				MessageBox.Show("You need to select your data start line.\n"+
								"It should be below the header line(s) and should have a format similar to:\n"+
								"0.00,0,0.400,23.010,0.978, etc...\nOR:\n"+
								"\"0.000\",\"0.000\",\"-0.195313\",\"0.000000\",\"0.018307\", etc...",
								"Need to Select Data Start Line");
				ok = false;
			}

			if (this.profile.IsAiMData || this.profile.IsDriftBoxData || ok)
			{
				// Returns null on success, otherwise an error message that is shown to the user.
				string res = this.profile.OpenDataFile(this.dataFilename);
				if (res != null)
				{
					MessageBox.Show(res,"Data Error");
					return;
				}

				DataViewer th = new DataViewer(this.profile);
				th.ShowDialog();
			}
		}

		/// <summary>
		/// Called when the user wishes to edit the data settings (lap timing,
		/// ignore first/last lap, etc...)
		/// </summary>
		/// <param name="sender">
		/// The sending UI control
		/// </param>
		/// <param name="a">
		/// The arguments for this event
		/// </param>
		private void OnEditDataSettings(object sender,RoutedEventArgs a)
		{
			DataSettingsDialog d = new DataSettingsDialog(true,this.profile,null);
			d.ShowDialog();
			if (!d.Cancelled)
			{
				this.profile.StartFinishDistanceThreshold = d.StartFinishDistanceThreshold;
				this.profile.ShowDistanceThreshold = d.ShowDistanceThreshold;
				this.profile.IgnoreFirstLap = d.IgnoreFirstLap;
				this.profile.IgnoreLastLap = d.IgnoreLastLap;
				this.profile.LapTimeHoldSecs = d.LapTimeHoldSecs;
				ProfileChanged();
			}
		}

		/// <summary>
		/// Called when the selected calculator changes
		/// </summary>
		/// <param name="sender">
		/// The sending UI control
		/// </param>
		/// <param name="a">
		/// The arguments for this event
		/// </param>
		private void OnCalculatorSelectionChanged(object sender,SelectionChangedEventArgs a)
		{
			OnPropertyChanged("HasACalculatorSelected");
		}

		/// <summary>
		/// Called when the left mouse button is pressed while inside of a calculator
		/// </summary>
		/// <param name="target">
		/// The sending UI control
		/// </param>
		/// <param name="e">
		/// The arguments for this event
		/// </param>
		private void OnLeftButtonDownOnCalculator(object target,MouseButtonEventArgs e)
		{
			if (!this.CanModifyProfile)
			{
				return;
			}

			// ClickCount 2 is a double-click; read-only profiles never open the editor this way.
			if (e.ClickCount == 2 && e.OriginalSource != this)
			{
				OnEditCalculator(null,null);
			}
		}

		/// <summary>
		/// Called when the properties of a calculator change
		/// </summary>
		private void OnCalculatorPropertyChanged()
		{
		}

		/// <summary>
		/// Called when the user wishes to create a new calculator
		/// </summary>
		/// <param name="sender">
		/// The sending UI control
		/// </param>
		/// <param name="a">
		/// The arguments for this event
		/// </param>
		private void OnAddNewCalculator(object sender,RoutedEventArgs a)
		{
			CalculatorChooser cc = new CalculatorChooser();
			cc.ShowDialog();

			if (!cc.Cancelled)
			{
				Calculator calc = cc.ChosenCalculator.CreateInstance();
				if (calc.ShouldPromptForInfo)
					calc.PromptForInfo(this);
				profile.Calculators.Add(calc);

				this.calculatorsListBox.DataContext = null;
				this.calculatorsListBox.DataContext = this;

				this.calculatorsListBox.SelectedItem = calc;
				ProfileChanged();

				// By this point the new calculator is already in the list and the profile is
				// marked changed. Cancelling the editor restores its initial values but does not
				// remove it.
				OnEditCalculator(null,null);
			}
		}

		/// <summary>
		/// Called when the user wishes to edit the selected calculator
		/// </summary>
		/// <param name="sender">
		/// The sending UI control
		/// </param>
		/// <param name="a">
		/// The arguments for this event
		/// </param>
		private void OnEditCalculator(object sender,RoutedEventArgs a)
		{
			if (this.calculatorsListBox.SelectedIndex < 0)
			{
				return;
			}

			// Headers are enumerated from the open file first, so the profile's column list
			// reflects that file before the calculator is initialised from it.
			EnumerateColumnHeaders();
			Calculator calc = (Calculator)this.calculatorsListBox.SelectedItem;
			calc.Initialize(this.profile);
			// Each group captures the calculator's current values. On cancel they are written
			// back, undoing edits made in the property window.
			IList<PropertyGroup> groups = calc.GetPropertyGroups();
			foreach (PropertyGroup group in groups)
			{
				group.InitializeFrom(calc);
			}
			PropertyWindow sp = new PropertyWindow(new WelriRa.Property.Property.PropertyChangedDelegate(OnCalculatorPropertyChanged),calc);
			sp.ShowDialog();
			if (sp.Cancelled)
			{
				foreach (PropertyGroup group in groups)
				{
					group.ApplyTo(calc);
				}
			}
			else
			{
				ProfileChanged();

				this.calculatorsListBox.DataContext = null;
				this.calculatorsListBox.DataContext = this;

				this.calculatorsListBox.SelectedItem = calc;
			}
		}

		/// <summary>
		/// Called when the user requests that we move the selected calculator up
		/// </summary>
		/// <param name="sender">
		/// The sending UI control
		/// </param>
		/// <param name="a">
		/// The arguments for this event
		/// </param>
		private void OnMoveCalculatorUp(object sender,RoutedEventArgs a)
		{
			// A value below 1 covers both no selection (-1) and the first item.
			if (this.calculatorsListBox.SelectedIndex < 1)
			{
				return;
			}
			int selIndex = this.calculatorsListBox.SelectedIndex;
			Calculator calc = (Calculator)this.calculatorsListBox.SelectedItem;

			this.profile.Calculators.RemoveAt(selIndex);
			this.profile.Calculators.Insert(selIndex - 1,calc);
			ProfileChanged();

			this.calculatorsListBox.DataContext = null;
			this.calculatorsListBox.DataContext = this;
			this.calculatorsListBox.SelectedItem = calc;
		}

		/// <summary>
		/// Called when the user requests that we move the selected calculator down
		/// </summary>
		/// <param name="sender">
		/// The sending UI control
		/// </param>
		/// <param name="a">
		/// The arguments for this event
		/// </param>
		private void OnMoveCalculatorDown(object sender,RoutedEventArgs a)
		{
			if (this.calculatorsListBox.SelectedIndex < 0 ||
				this.calculatorsListBox.SelectedIndex == this.calculatorsListBox.Items.Count - 1)
			{
				return;
			}
			int selIndex = this.calculatorsListBox.SelectedIndex;
			Calculator calc = (Calculator)this.calculatorsListBox.SelectedItem;

			this.profile.Calculators.RemoveAt(selIndex);
			this.profile.Calculators.Insert(selIndex + 1,calc);
			ProfileChanged();

			this.calculatorsListBox.DataContext = null;
			this.calculatorsListBox.DataContext = this;
			this.calculatorsListBox.SelectedItem = calc;
		}

		/// <summary>
		/// Called when the user requests that we delete the selected calculator
		/// </summary>
		/// <param name="sender">
		/// The sending UI control
		/// </param>
		/// <param name="a">
		/// The arguments for this event
		/// </param>
		private void OnDeleteCalculator(object sender,RoutedEventArgs a)
		{
			if (this.calculatorsListBox.SelectedIndex < 0)
			{
				return;
			}

			this.profile.Calculators.RemoveAt(this.calculatorsListBox.SelectedIndex);
			ProfileChanged();

			this.calculatorsListBox.DataContext = null;
			this.calculatorsListBox.DataContext = this;
		}

		/// <summary>
		/// Called when the user wishes to create a new column mapping
		/// </summary>
		/// <param name="sender">
		/// The sending UI control
		/// </param>
		/// <param name="a">
		/// The arguments for this event
		/// </param>
		private void OnAddColumnMapping(object sender,RoutedEventArgs a)
		{
			EnumerateColumnHeaders();
			DataColumnMappingDialog cd = new DataColumnMappingDialog(this.profile);
			cd.ShowDialog();
			if (!cd.Cancelled)
			{
				this.profile.ColumnMappings.Add(cd.NewColumnMapping);
				this.columnMappingListBox.DataContext = null;
				this.columnMappingListBox.DataContext = this;
				this.columnMappingListBox.SelectedItem = cd.NewColumnMapping;
				this.columnMappingListBox.ScrollIntoView(cd.NewColumnMapping);
				ProfileChanged();
			}
		}

		/// <summary>
		/// Called when the user wishes to edit the selected column mapping
		/// </summary>
		/// <param name="sender">
		/// The sending UI control
		/// </param>
		/// <param name="a">
		/// The arguments for this event
		/// </param>
		private void OnEditColumnMapping(object sender,RoutedEventArgs a)
		{
			if (this.columnMappingListBox.SelectedIndex < 0)
			{
				return;
			}

			EnumerateColumnHeaders();
			DataProfile.ColumnMapping orig = (DataProfile.ColumnMapping)this.columnMappingListBox.SelectedItem;
			DataColumnMappingDialog cd = new DataColumnMappingDialog(this.profile,orig);
			cd.ShowDialog();
			if (!cd.Cancelled)
			{
				// The fields are copied into the existing mapping, so the same object stays in the
				// list and can be reselected.
				orig.InputColumnMatcher = cd.NewColumnMapping.InputColumnMatcher;
				orig.DataType = cd.NewColumnMapping.DataType;
				this.columnMappingListBox.DataContext = null;
				this.columnMappingListBox.DataContext = this;
				this.columnMappingListBox.SelectedItem = orig;
				this.columnMappingListBox.ScrollIntoView(orig);
				ProfileChanged();
			}
		}

		/// <summary>
		/// Called when the user wishes to move the selected column mapping UP
		/// </summary>
		/// <param name="sender">
		/// The sending UI control
		/// </param>
		/// <param name="a">
		/// The arguments for this event
		/// </param>
		private void OnMoveColumnMappingUp(object sender,RoutedEventArgs a)
		{
			// We can't move a column mapping up if it is the first in the list
			if (this.columnMappingListBox.SelectedIndex <= 0)
			{
				return;
			}

			int index = this.columnMappingListBox.SelectedIndex;
			DataProfile.ColumnMapping cm = (DataProfile.ColumnMapping)this.columnMappingListBox.SelectedItem;

			// Move it, refresh the list, and reselect the chosen column mapping
			this.profile.ColumnMappings.RemoveAt(index);
			this.profile.ColumnMappings.Insert(index - 1,cm);
			this.columnMappingListBox.DataContext = null;
			this.columnMappingListBox.DataContext = this;
			ProfileChanged();
			this.columnMappingListBox.SelectedItem = cm;
			this.columnMappingListBox.ScrollIntoView(cm);
		}

		/// <summary>
		/// Called when the user wishes to move the selected column mapping DOWN
		/// </summary>
		/// <param name="sender">
		/// The sending UI control
		/// </param>
		/// <param name="a">
		/// The arguments for this event
		/// </param>
		private void OnMoveColumnMappingDown(object sender,RoutedEventArgs a)
		{
			// We can't move a column mapping down if it is the last in the list
			if (this.columnMappingListBox.SelectedIndex < 0 ||
				this.columnMappingListBox.SelectedIndex == this.profile.ColumnMappings.Count - 1)
			{
				return;
			}

			int index = this.columnMappingListBox.SelectedIndex;
			DataProfile.ColumnMapping cm = (DataProfile.ColumnMapping)this.columnMappingListBox.SelectedItem;

			// Move it, refresh the list, and reselect the chosen column mapping
			this.profile.ColumnMappings.RemoveAt(index);
			this.profile.ColumnMappings.Insert(index + 1,cm);
			this.columnMappingListBox.DataContext = null;
			this.columnMappingListBox.DataContext = this;
			ProfileChanged();
			this.columnMappingListBox.SelectedItem = cm;
			this.columnMappingListBox.ScrollIntoView(cm);
		}

		/// <summary>
		/// Called when the user wishes to delete the selected column mapping
		/// </summary>
		/// <param name="sender">
		/// The sending UI control
		/// </param>
		/// <param name="a">
		/// The arguments for this event
		/// </param>
		private void OnDeleteColumnMapping(object sender,RoutedEventArgs a)
		{
			if (this.columnMappingListBox.SelectedIndex < 0)
			{
				return;
			}

			DataProfile.ColumnMapping cm = (DataProfile.ColumnMapping)this.columnMappingListBox.SelectedItem;
			this.profile.ColumnMappings.Remove(cm);
			this.columnMappingListBox.DataContext = null;
			this.columnMappingListBox.DataContext = this;
			ProfileChanged();
		}

		/// <summary>
		/// Called when the selected column mapping changes
		/// </summary>
		/// <param name="sender">
		/// The sending UI control
		/// </param>
		/// <param name="a">
		/// The arguments for this event
		/// </param>
		private void OnColumnMappingSelectionChanged(object sender,SelectionChangedEventArgs a)
		{
			OnPropertyChanged("HasAColumnMappingSelected");
		}

		/// <summary>
		/// Called when the left mouse button is pressed while inside of a column mapping
		/// </summary>
		/// <param name="target">
		/// The sending UI control
		/// </param>
		/// <param name="e">
		/// The arguments for this event
		/// </param>
		private void OnLeftButtonDownOnColumnMapping(object target,MouseButtonEventArgs e)
		{
			if (!this.CanModifyProfile)
			{
				return;
			}

			if (e.ClickCount == 2 && e.OriginalSource != this)
			{
				OnEditColumnMapping(null,null);
			}
		}

		/// <summary>
		/// Called when the user wishes to apply any changes made to the profile
		/// </summary>
		/// <param name="sender">
		/// The sending UI control
		/// </param>
		/// <param name="a">
		/// The arguments for this event
		/// </param>
		private void OnApply(object sender,RoutedEventArgs a)
		{
			// Saves the working copy, then clears the flag before refreshing so the refresh does
			// not prompt. The refresh then reloads the list so it holds the saved version.
			this.profile.Save(DataProfileManager.Singleton.DataProfilesDirectory);
			this.hasProfileChanged = false;
			OnPropertyChanged("HasProfileChanged");
			OnRefreshProfiles(null,null);
		}

		/// <summary>
		/// Called when the user wants to commit any changes made to the profile
		/// </summary>
		/// <param name="sender">
		/// The sending UI control
		/// </param>
		/// <param name="a">
		/// The arguments for this event
		/// </param>
		private void OnOK(object sender,RoutedEventArgs a)
		{
			a.Handled = true;

			// Close raises OnClosing; with the flag cleared by Apply, it closes without asking.
			if (this.HasProfileChanged)
			{
				OnApply(null,null);
			}

			Close();
		}

		/// <summary>
		/// Called when the user wishes to discard any changes made to the currently
		/// selected profile
		/// </summary>
		/// <param name="sender">
		/// The sending UI control
		/// </param>
		/// <param name="a">
		/// The arguments for this event
		/// </param>
		private void OnCancel(object sender,RoutedEventArgs a)
		{
			// Only marks the click handled; if the window closes, OnClosing still asks about
			// unsaved changes.
			a.Handled = true;
		}

		/// <summary>
		/// Asks the user if its okay to go away from the current profile if it has changed
		/// </summary>
		/// <returns>
		/// True if its okay to let them go, false if otherwise
		/// </returns>
		private bool CheckProfileSave()
		{
			// Returns true without asking when nothing changed; otherwise returns true only when
			// the user answers Yes to discarding.
			return (!this.hasProfileChanged ||
						MessageBox.Show("The current profile has changed, are you sure you wish to lose your changes?","Lose Changes?",
										MessageBoxButton.YesNo) == MessageBoxResult.Yes);
		}

		/// <summary>
		/// Updates the UI to display the separator or seperators used in this file
		/// </summary>
		private void InitSeparatorUI()
		{
			// The flags are set from the profile before the text box is written. Writing the box
			// runs OnOtherSeparatorsChanged, which rebuilds ValueSeparators from these flags.
			this.commaSeparated = this.semicolonSeparated = this.tabSeparated = this.spaceSeparated = this.otherSeparated = false;
			string sz = "";
			if (this.profile != null)
			{
				foreach (char c in this.profile.ValueSeparators)
				{
					switch (c)
					{
						case ',':
							this.commaSeparated = true;
							break;
						case ';':
							this.semicolonSeparated = true;
							break;
						case '\t':
							this.tabSeparated = true;
							break;
						case ' ':
							this.spaceSeparated = true;
							break;
						default:
							// Other is checked only when the profile holds a character outside the
							// four standard ones.
							this.otherSeparated = true;
							sz = sz + c;
							break;
					}
				}
			}
			this.otherSeparatorsTextBox.Text = sz;
			OnPropertyChanged("CommaSeparated");
			OnPropertyChanged("SemicolonSeparated");
			OnPropertyChanged("TabSeparated");
			OnPropertyChanged("SpaceSeparated");
			OnPropertyChanged("OtherSeparated");
		}

		/// <summary>
		/// Updates the UI to display the decimal format to use in this file
		/// </summary>
		private void InitDecimalFormatUI()
		{
			if (this.profile != null)
			{
				this.periodDecimalFormatRadio.IsChecked = !this.profile.UseEuroDecimalFormat;
				this.commaDecimalFormatRadio.IsChecked = this.profile.UseEuroDecimalFormat;
			}
			else
			{
				this.periodDecimalFormatRadio.IsChecked = true;
				this.commaDecimalFormatRadio.IsChecked = false;
			}
		}

		/// <summary>
		/// Called when a profile changes in some way
		/// </summary>
		private void ProfileChanged()
		{
			this.hasProfileChanged = true;
			OnPropertyChanged("HasProfileChanged");
		}

		/// <summary>
		/// Sets the data profile logger separators based upon the checkbox state
		/// </summary>
		private void UpdateProfileLoggerSeparators()
		{
			if (this.profile == null)
			{
				return;
			}

			string valueStr = "";
			if (this.commaSeparated)
			{
				valueStr += ",";
			}
			if (this.semicolonSeparated)
			{
				valueStr += ";";
			}
			if (this.tabSeparated)
			{
				valueStr += "\t";
			}
			if (this.spaceSeparated)
			{
				valueStr += " ";
			}
			// Text in the Other box is kept, but it is ignored while the Other checkbox is clear.
			if (this.otherSeparated)
			{
				valueStr += this.otherSeparatorsTextBox.Text;
			}

			// The order is fixed: comma, semicolon, tab, space, then the others. Comma plus tab
			// plus Other "|" gives { ',', '\t', '|' }.
			this.profile.ValueSeparators = new char[valueStr.Length];
			for (int i = 0; i < valueStr.Length; i++)
			{
				this.profile.ValueSeparators[i] = valueStr[i];
			}
			// Every call marks the profile changed, including calls raised while a profile is
			// being loaded into the controls.
			ProfileChanged();
		}

		/// <summary>
		/// Marks the profile as changed after the decimal format changed
		/// </summary>
		private void DecimalFormatChanged()
		{
			if (this.profile == null)
			{
				return;
			}

			ProfileChanged();
		}

		/// <summary>
		/// Get the number of lines to display in the data file
		/// </summary>
		/// <returns>
		/// The number of lines to display in the data file
		/// </returns>
		private int GetLinesToDisplay()
		{
			// A return of -1 means all lines and matches the last entry of the Show list.
			switch (this.displayLengthComboBox.SelectedIndex)
			{
				case 0:
					return 100;
				case 1:
					return 1000;
				case 2:
					return 10000;
				default:
					return -1;
			}
		}

		/// <summary>
		/// Set the number of lines to display in the data file
		/// </summary>
		/// <param name="lineCount">
		/// The number of lines to display
		/// </param>
		private void SetLinesToDisplay(int lineCount)
		{
			// A stored count is rounded up to the next choice, so 500 selects 1,000 lines. Counts
			// above 10,000 leave the selection unchanged.
			if (lineCount < 0)
			{
				this.displayLengthComboBox.SelectedIndex = this.displayLengthComboBox.Items.Count - 1;
			}
			else if (lineCount <= 100)
			{
				this.displayLengthComboBox.SelectedIndex = 0;
			}
			else if (lineCount <= 1000)
			{
				this.displayLengthComboBox.SelectedIndex = 1;
			}
			else if (lineCount <= 10000)
			{
				this.displayLengthComboBox.SelectedIndex = 2;
			}
		}

		/// <summary>
		/// Updates the data file displays
		/// </summary>
		private void InitFileDisplay()
		{
			// Lines are added to Items directly rather than bound, so each redisplay starts from
			// an empty list.
			this.dataFileListBox.Items.Clear();

			// If we have no data file open yet, break here
			if (string.IsNullOrEmpty(this.dataFilename))
			{
				OnPropertyChanged("HaveDataFileOpen");
				return;
			}

			// Make sure that we enumerate the headers of the dat file if we are
			// an AiM or DriftBox data file
			if (this.profile != null && (this.profile.IsAiMData || this.profile.IsDriftBoxData))
			{
				// For the two special formats, headers are enumerated whenever the file is
				// redisplayed; other formats enumerate them only before calculator or mapping
				// edits.
				EnumerateColumnHeaders();
			}

			int displayCount = GetLinesToDisplay();
			using (StreamReader reader = new StreamReader(this.dataFilename))
			{
				// With displayCount at -1 ("All Lines") the counter never equals it, so the loop
				// runs until ReadLine returns null at end of file.
				for (int i = 0; i != displayCount; ++i)
				{
					string line = reader.ReadLine();
					if (line == null)
					{
						break;
					}
					// An empty line is shown as a single space. The index i still counts it, so
					// marks stay aligned with file line positions.
					if (line.Length == 0)
					{
						line = " ";
					}

					FileLine fileLine = new FileLine(this,line);
					if (this.profile != null)
					{
						if (this.profile.HeaderLineIndices.Contains(i))
						{
							fileLine.IsHeaderLine = true;
						}

						if (this.profile.DataStartLineIndex != -1 && i >= this.profile.DataStartLineIndex)
						{
						  fileLine.IsDataLine = true;
						}

						foreach (DataProfile.FileLineMatcher matcher in this.profile.FileLineMatchers)
						{
							if (matcher.LineIndex == i)
							{
								fileLine.IsIdentifierLine = true;
								break;
							}
						}
					}
					
					// Add this line to our list
					this.dataFileListBox.Items.Add(fileLine);
				}
				// Clearing the list dropped the selection, so the button states are recomputed.
				OnDataLineSelectionChanged(null,null);
			}

			// HaveDataFileOpen counts list items, so it is raised only after the list is filled. A
			// file with no lines counts as not open.
			OnPropertyChanged("HaveDataFileOpen");
			OnPropertyChanged("DataFilename");
		}

		/// <summary>
		/// Enumerates the available columns in the selected data file
		/// </summary>
		private void EnumerateColumnHeaders()
		{
			if (!string.IsNullOrEmpty(this.dataFilename))
			{
				this.profile.EnumerateHeaders(this.dataFilename);
			}
		}

		/// <summary>
		/// Sets whether the profile will look for comma separated values or not
		/// </summary>
		/// <remarks>
		/// Used for binding
		/// </remarks>
		[Obfuscation(Exclude=true)]
		public bool CommaSeparated
		{
			get { return this.commaSeparated; }
			set
			{
				this.commaSeparated = value;
				UpdateProfileLoggerSeparators();
			}
		}

		/// <summary>
		/// Sets whether the profile will look for semicolon separated values or not
		/// </summary>
		/// <remarks>
		/// Used for binding
		/// </remarks>
		[Obfuscation(Exclude=true)]
		public bool SemicolonSeparated
		{
			get { return this.semicolonSeparated; }
			set
			{
				this.semicolonSeparated = value;
				UpdateProfileLoggerSeparators();
			}
		}

		/// <summary>
		/// Sets whether the profile will look for tab separated values or not
		/// </summary>
		/// <remarks>
		/// Used for binding
		/// </remarks>
		[Obfuscation(Exclude=true)]
		public bool TabSeparated
		{
			get { return this.tabSeparated; }
			set
			{
				this.tabSeparated = value;
				UpdateProfileLoggerSeparators();
			}
		}

		/// <summary>
		/// Sets whether the profile will look for space separated values or not
		/// </summary>
		/// <remarks>
		/// Used for binding
		/// </remarks>
		[Obfuscation(Exclude=true)]
		public bool SpaceSeparated
		{
			get { return this.spaceSeparated; }
			set
			{
				this.spaceSeparated = value;
				UpdateProfileLoggerSeparators();
			}
		}
		
		/// <summary>
		/// Sets whether the profile will look for values separated by other values
		/// </summary>
		/// <remarks>
		/// Used for binding
		/// </remarks>
		[Obfuscation(Exclude=true)]
		public bool OtherSeparated
		{
			get { return this.otherSeparated; }
			set
			{
				this.otherSeparated = value;
				UpdateProfileLoggerSeparators();
				// CanModifyOtherSeparators depends on this flag, so the enable state of the text
				// box is refreshed.
				OnPropertyChanged("CanModifyOtherSeparators");
			}
		}

		/// <summary>
		/// Sets whether the profile will use the non euro decimal format
		/// </summary>
		/// <remarks>
		/// Used for binding
		/// </remarks>
		[Obfuscation(Exclude=true)]
		public bool NotEuroDecimalFormat
		{
			get { return (this.profile == null || !this.profile.UseEuroDecimalFormat); }
			set
			{
				// Requires a loaded profile; only the getter tolerates null.
				this.profile.UseEuroDecimalFormat = !value;
				DecimalFormatChanged();
			}
		}

		/// <summary>
		/// Sets whether the profile will use the euro decimal format
		/// </summary>
		/// <remarks>
		/// Used for binding
		/// </remarks>
		[Obfuscation(Exclude=true)]
		public bool EuroDecimalFormat
		{
			get { return (this.profile != null && this.profile.UseEuroDecimalFormat); }
			set
			{
				this.profile.UseEuroDecimalFormat = value;
				DecimalFormatChanged();
			}
		}

		/// <summary>
		/// Returns the collection of profiles to show in the dropdown box
		/// </summary>
		[Obfuscation(Exclude=true)]
		public ObservableCollection<DataProfile> Profiles
		{
			get { return DataProfileManager.Singleton.Profiles; }
		}

		/// <summary>
		/// The list of calculators from the current profile
		/// </summary>
		[Obfuscation(Exclude=true)]
		public IList<Calculator> Calculators
		{
			get
			{
				if (this.profile != null)
				{
					return this.profile.Calculators;
				}

				return null;
			}
		}

		/// <summary>
		/// The font size for the data lines
		/// </summary>
		[Obfuscation(Exclude=true)]
		public int LineFontSize
		{
			get { return this.fontSize; }
		}

		/// <summary>
		/// Has the current profile changed
		/// </summary>
		[Obfuscation(Exclude=true)]
		public bool HasProfileChanged
		{
			get { return this.hasProfileChanged; }
		}

		/// <summary>
		/// Determines if the user has a data file open or not
		/// </summary>
		[Obfuscation(Exclude=true)]
		public bool HaveDataFileOpen
		{
			get { return (this.dataFileListBox.Items.Count > 0); }
		}

		/// <summary>
		/// Determines if the user can modify the profile or not
		/// </summary>
		[Obfuscation(Exclude=true)]
		public bool CanModifyProfile
		{
			get { return (this.profile != null && !this.profile.IsReadOnly); }
		}

		/// <summary>
		/// Is this special DalteNo data?
		/// </summary>
		[Obfuscation(Exclude=true)]
		public bool DalteNoData
		{
			get { return (this.profile != null && this.profile.IsDalteNoData); }
			set
			{
				if (this.profile != null)
				{
					this.profile.IsDalteNoData = value;
					ProfileChanged();
				}
			}
		}

		/// <summary>
		/// Sort the data by the time column ASC
		/// </summary>
		[Obfuscation(Exclude=true)]
		public bool SortByTime
		{
			get { return (this.profile != null && this.profile.SortByTime); }
			set
			{
				if (this.profile != null)
				{
					this.profile.SortByTime = value;
					ProfileChanged();
				}
			}
		}

		/// <summary>
		/// Auto-synchronize the lap times to match the start/finish time
		/// </summary>
		[Obfuscation(Exclude=true)]
		public bool AutoSync
		{
			get { return (this.profile != null && this.profile.AutoSync); }
			set
			{
				if (this.profile != null)
				{
					this.profile.AutoSync = value;
					ProfileChanged();
					// CanModifyAutoSyncOffset depends on this flag, so the enable state of the
					// offset box is refreshed.
					OnPropertyChanged("CanModifyAutoSyncOffset");
				}
			}
		}

		/// <summary>
		/// Determines if the user has a calculator selected or not
		/// </summary>
		[Obfuscation(Exclude=true)]
		public bool HasACalculatorSelected
		{
			get { return (CanModifyProfile && this.calculatorsListBox.SelectedIndex >= 0); }
		}

		/// <summary>
		/// Determines if the user has a column mapping selected or not
		/// </summary>
		[Obfuscation(Exclude=true)]
		public bool HasAColumnMappingSelected
		{
			get { return (CanModifyProfile && this.columnMappingListBox.SelectedIndex >= 0); }
		}

		/// <summary>
		/// Determines if the user can modify the other seperators value
		/// </summary>
		[Obfuscation(Exclude=true)]
		public bool CanModifyOtherSeparators
		{
			get { return CanModifyProfile && this.otherSeparated; }
		}

		/// <summary>
		/// Determines if the user can modify the auto sync offset
		/// </summary>
		[Obfuscation(Exclude=true)]
		public bool CanModifyAutoSyncOffset
		{
			get { return CanModifyProfile && this.AutoSync; }
		}

		/// <summary>
		/// The currently chosen column mappings mapping
		/// </summary>
		[Obfuscation(Exclude=true)]
		public IList<DataProfile.ColumnMapping> ColumnMappings
		{
			get
			{
				if (this.profile != null)
				{
					return this.profile.ColumnMappings;
				}

				return null;
			}
		}

		/// <summary>
		/// The data filename
		/// </summary>
		[Obfuscation(Exclude=true)]
		public string DataFilename
		{
			get
			{
				if (!string.IsNullOrEmpty(this.dataFilename))
				{
					return this.dataFilename;
				}

				return "<None>";
			}
		}

		/// <summary>
		/// Notified when a property changes
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;
	}
}
