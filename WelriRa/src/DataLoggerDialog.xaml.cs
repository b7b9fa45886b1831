using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

using WelriRa;
using WelriRa.Settings;
using WelriRa.DataLoggers;

namespace WelriRa {
	/// <summary>
	/// Dialog that allows users to edit a phantom data logger.
	/// </summary>
	public partial class DataLoggerDialog : Window, INotifyPropertyChanged {
		private bool activatedAtLeastOnce = false;
		private Project project = null;
		private string fileName = "";
		private DataProfile dataProfile = null;

		/// <summary>
		/// Standard constructor
		/// </summary>
		public DataLoggerDialog( Project project ) : this( project, null ) {
		}

		/// <summary>
		/// Starts true so that closing by Cancel, Escape or the title bar reports Cancelled; only
		/// OnOK clears it.
		/// </summary>
		private bool wasCancelled = true;

		/// <summary>
		/// Constructor that allows you to specify the name of the file used to generate it.
		/// </summary>
		public DataLoggerDialog( Project project, string dataFilename ) {
			InitializeComponent();

			this.project = project;
			this.fileName = dataFilename;

			// This runs before DataContext is set, so OnDataProfileChanged ignores it and
			// dataProfile stays null here.
			dataProfilesComboBox.SelectedIndex = 0;
			// Set after fileName is assigned, so the Filename binding picks up the constructor's
			// value without a change notification.
			this.DataContext = this;

			if( String.IsNullOrEmpty( fileName ) ) {
				browseButton.Focus();
			} else {
				dataProfilesComboBox.Focus();
			}
		}

        /// <summary>
        /// Event used to notify listeners when a given property has been changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Fires off the property changed notification.
        /// </summary>
        protected void OnPropertyChanged( string name ) {
			// Copy to a local so that an unsubscribe between the null check and the call cannot
			// leave a null handler.
			var handler = this.PropertyChanged;
			if ( handler != null ) {
				handler( this, new PropertyChangedEventArgs( name ) );
			}
		}

		#region Events sent to us by the outside world.

		/// <summary>
		/// Called by the OS when the window is activated.
		/// </summary>
		protected override void OnActivated( EventArgs e ) {
			base.OnActivated( e );

			// Activated fires every time the window regains focus, so window settings and the
			// initial profile pick are applied only the first time.
			if( !this.activatedAtLeastOnce ) {
				this.activatedAtLeastOnce = true;

				ApplicationSettings.Singleton.DataLoggerWindowSettings.RestoreWindowSettings( this );

				// Find the profile that best matches the current file, and select it from the drop-down.
				if( !String.IsNullOrEmpty( this.fileName ) ) {
					DataProfile profile = DataProfileManager.Singleton.FindBestProfile( this.fileName );
					if( profile == null ) {
						this.dataProfilesComboBox.SelectedIndex = 0;
					} else {
						this.dataProfilesComboBox.SelectedItem = profile;
					}
				}
			}
		}

		/// <summary>
		/// Called by the OS when the window is closing.
		/// </summary>
		protected override void OnClosing( CancelEventArgs e ) {
			base.OnClosing( e );

			ApplicationSettings.Singleton.DataLoggerWindowSettings.StoreWindowSettings( this );
		}

		/// <summary>
		/// Called when the user clicks the Browse button.
		/// </summary>
		private void OnClickBrowse( object sender, RoutedEventArgs a ) {
			System.Windows.Forms.OpenFileDialog d = new System.Windows.Forms.OpenFileDialog();
			d.Title = "Select Data File";
			d.Filter =
				"All Data Files (" + DataProfileManager.DataFileExtensions + ")|" + DataProfileManager.DataFileExtensions + "|All Files (*.*)|*.*";

			if( d.ShowDialog() == System.Windows.Forms.DialogResult.OK ) {
				System.IO.FileInfo f = new System.IO.FileInfo( d.FileName );

				string absPath;
				// A false result leaves the current filename and profile untouched.
				if( !DataProfileManager.Singleton.HandlePotentialDataFile( f, true, this.project.DirName, out absPath ) ) {
					return;
				}
				// Goes through the property, not the field, so the text box is told about the new
				// path.
				this.Filename = absPath;

				// Find the profile that best matches the current file, and select it from the drop-down.
				DataProfile profile = DataProfileManager.Singleton.FindBestProfile( this.Filename );
				if( profile == null ) {
					this.dataProfilesComboBox.SelectedIndex = 0;
				} else {
					this.dataProfilesComboBox.SelectedItem = profile;
				}
			}
		}

		/// <summary>
		/// Called when the user clicks the Edit Profiles button.
		/// </summary>
		private void OnClickEditProfiles( object sender, RoutedEventArgs a ) {
			DataProfileDialog d = new WelriRa.DataLoggers.DataProfileDialog( this.fileName, this.dataProfile );
			d.ShowDialog();

			// After we've done our editing, restore the currently selected profile.
			DataProfile profile = null;
			// With no file chosen there is nothing to match, so the first profile is selected.
			if( !String.IsNullOrEmpty( this.fileName ) ) {
				profile = DataProfileManager.Singleton.FindBestProfile( this.Filename );
			} 
			if( profile == null ) {
				this.dataProfilesComboBox.SelectedIndex = 0;
			} else {
				this.dataProfilesComboBox.SelectedItem = profile;
			}
		}

		/// <summary>
		/// Called when the user selects a new profile type in the drop-down.
		/// </summary>
		private void OnDataProfileChanged( object sender, SelectionChangedEventArgs a ) {
			// DataContext is set at the end of the constructor; ignore selection changes made before then.
			if( this.DataContext == null ) {
				return;
			}

			// A cleared selection is forced back to the first entry; that assignment raises this
			// event again, and the second pass stores the profile.
			if( this.dataProfilesComboBox.SelectedIndex < 0 ) {
				this.dataProfilesComboBox.SelectedIndex = 0;
			} else {
                this.dataProfile = (DataProfile)this.dataProfilesComboBox.SelectedItem;
			}
		}

		private void OnOK( object target, RoutedEventArgs e ) {
			// Trimmed before the check so that a filename of only spaces counts as empty.
			this.fileName = ( this.fileName == null ) ? "" : this.fileName.Trim();

			// Check to see if the user selected any data file yet.
			if( String.IsNullOrEmpty( this.fileName ) ) {
				MessageBox.Show( "You must choose a data file to add to your project.", "No Data File Chosen" );
				return;
			}
			foreach( DataProfile d in this.project.DataLoggerList ) {
				// Case-insensitive, so paths that differ only in letter case count as the same
				// file.
				if( d.DataFilename.Equals( this.Filename, StringComparison.CurrentCultureIgnoreCase ) ) {
					MessageBox.Show( "Your project already contains the data file '" + this.Filename + "'.\nPlease choose a different file.", "Duplicate File" );
					return;
				}
			}

			this.wasCancelled = false;
			this.Close();
		}

		private void OnCancel( object target, RoutedEventArgs e ) {
			this.Close();
		}

		#endregion // Events sent to us by the outside world.

		/// <summary>
		/// Getter for the list of available data profiles.
		/// </summary>
		public ObservableCollection<DataProfile> DataProfiles {
			get { return DataProfileManager.Singleton.Profiles; }
		}

		/// <summary>
		/// Getter/setter for the data profile selected for this data file.
		/// </summary>
		public DataProfile DataProfile {
			get { return this.dataProfile; }
			set { this.dataProfile = value; }
		}

		/// <summary>
		/// Getter/setter for the name of this logger file.
		/// </summary>
		public string Filename {
			get { return this.fileName; }
			set {
				this.fileName = value;
				this.OnPropertyChanged( "Filename" );
			}
		}

		/// <summary>
		/// Getter for the state of the OK/Cancel buttons.
		/// </summary>
		public bool Cancelled { get { return this.wasCancelled; } }
	}
}
