/*
 * Collects and validates a gauge name for one of four modes: new, clone, save-as or rename. The
 * constructor picks the list that names must be unique in. That is the caller's project list if
 * one is given; otherwise it is a new collection filled from GaugeManager.Singleton.GaugeList. It
 * then derives a free default name and sets the title, button text and help topic. OnOK trims the
 * name and checks it, both for uniqueness against that list and through GaugeManager. Callers read
 * GaugeName and Cancelled after the window closes.
 */
#region Using Directives

using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using WelriRa.Settings;
using WelriRa.Help;
#endregion 

namespace WelriRa
{
	public partial class GaugeNameDialog : Window
	{
		#region Private Members

        /// <summary>
        /// True only when the caller supplied the gauge list; ToolboxGauge exposes the inverse.
        /// </summary>
        private bool projectGauge; //!< Indicates whether we are creating a gauge to go in the list of toolbox gauges, or we are cloning a gauge that will go in the project's gauge list
        /// <summary>
        /// The list searched by IsGaugeNameUnique; in toolbox mode it is a separate collection, so
        /// later changes to the manager's list are not seen here.
        /// </summary>
        private ObservableCollection<Gauge> gaugeList;
        private DialogMode dialogMode;
        /// <summary>
        /// Activated fires every time the window regains focus, so this guards the one-time restore
        /// of window settings.
        /// </summary>
        private bool activatedAtLeastOnce;
        /// <summary>
        /// May be null when no name was passed; RenameGauge compares against it in OnOK.
        /// </summary>
        private string oldGaugeName; //!< Saved, in case the dialog is canceled
		#endregion

        /// <summary>
        /// The mode chooses the title, the default name pattern and whether OK rechecks an
        /// unchanged name.
        /// </summary>
        public enum DialogMode
        {
            NewGauge,
            CloneGauge,
            SaveGaugeAs,
            RenameGauge
        };

		public GaugeNameDialog(DialogMode dialogMode) : this(null, dialogMode, null) 
		{
		}

        public GaugeNameDialog(DialogMode dialogMode, string gaugeName) : this(null, dialogMode, gaugeName)
        {
        }

        public GaugeNameDialog(ObservableCollection<Gauge> gaugeList, DialogMode dialogMode)
            : this(gaugeList, dialogMode, null)
        {
        }

        private string gaugeName = "New Gauge";
        /// <summary>
        /// Closing through the title bar also leaves this true, because only a successful OnOK
        /// clears it.
        /// </summary>
        private bool wasCancelled = true; //!< If the dialog exits through Cancel then this will remain true

        /// <summary>
        /// A null or empty gaugeName keeps the "New Gauge" default for the name search below, but
        /// oldGaugeName still stores what was passed.
        /// </summary>
        public GaugeNameDialog(ObservableCollection<Gauge> gaugeList, DialogMode dialogMode, string gaugeName)
		{
			InitializeComponent();

            if (gaugeList != null)
            {
                projectGauge = true;
                this.gaugeList = gaugeList;
            }
            else
            {
                projectGauge = false;
                this.gaugeList = new ObservableCollection<Gauge>();
                foreach (Gauge existingGauge in GaugeManager.Singleton.GaugeList)
                {
                    this.gaugeList.Add(existingGauge);
                }
            }

            this.dialogMode = dialogMode;
            this.oldGaugeName = gaugeName;

            if (!String.IsNullOrEmpty(gaugeName))
            {
                this.gaugeName = gaugeName;
            }

            switch (this.dialogMode)
            {
                case DialogMode.NewGauge:
                    // Find a good default for the name
                    string defaultName = this.gaugeName;
                    int i = 1;
                    // IsGaugeNameUnique reads the gaugeName field, so each candidate is assigned
                    // before the test; with "New Gauge" and "New Gauge (1)" taken, the result is
                    // "New Gauge (2)".
                    while (!IsGaugeNameUnique())
                    {
                        this.gaugeName = defaultName + " (" + i + ")";
                        i++;
                    }
                    
                    this.okButton.Content = "Add";

                    WelriRaHelpProvider.SetHelpKeyword(this, "Creating a New Gauge.html");
                    break;

                case DialogMode.CloneGauge:
                    this.Title = "Clone Gauge";
                    
                    // Numbering starts at 1 and j continues from 2; for "Speed" with "Speed --
                    // Clone (1)" present the result is "Speed -- Clone (2)".
                    this.gaugeName = this.oldGaugeName + " -- Clone (1)";
                    int j = 2;
                    while (!IsGaugeNameUnique())
                    {
                        this.gaugeName = this.oldGaugeName + " -- Clone (" + j + ")";
                        j++;
                    }

                    this.okButton.Content = "Add";

                    WelriRaHelpProvider.SetHelpKeyword(this, "Cloning a Gauge.html");

                    break;

                case DialogMode.SaveGaugeAs:
                    this.Title = "Save Gauge As";

                    this.gaugeName = this.oldGaugeName + " -- Copy (1)";
                    int k = 2;
                    while (!IsGaugeNameUnique())
                    {
                        this.gaugeName = this.oldGaugeName + " -- Copy (" + k + ")";
                        k++;
                    }

                    WelriRaHelpProvider.SetHelpKeyword(this, "Creating a New Gauge.html");
                    break;

                case DialogMode.RenameGauge:
                    this.Title = "Rename Gauge";

                    // The name starts unchanged, so pressing OK at once skips all checks in OnOK.
                    this.gaugeName = this.oldGaugeName;

                    WelriRaHelpProvider.SetHelpKeyword(this, "Renaming_a_Gauge.html");
                    break;
            }
            
			// Lets bindings in the window resolve against this dialog's public properties such as
			// GaugeName and GaugeList.
			this.DataContext = this;

            this.gaugeNameTextBox.Focus();
		} // constructor


        #region Dialog Events

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            if (!this.activatedAtLeastOnce)
            {
                this.activatedAtLeastOnce = true;
                ApplicationSettings.Singleton.GaugeNameWindowSettings.RestoreWindowSettings(this);
            }
        }


        /// <summary>
        /// Window settings are stored on every close, whether OK or Cancel.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
            ApplicationSettings.Singleton.GaugeNameWindowSettings.StoreWindowSettings(this);
        }


        #endregion


		#region Event Handlers

		/// <summary>
		/// SelectedIndex is -1 when the selection is cleared, so no gauge is read then.
		/// </summary>
		private void OnSelectionChanged(object sender, SelectionChangedEventArgs args) 
		{
			if (this.listBox.SelectedIndex != -1)
			{
                Gauge gauge = (Gauge) this.listBox.SelectedItem;
                this.gaugeNameTextBox.Text = gauge.Name;
			}
		} // OnSelectionChanged

		private void OnOK(object target, RoutedEventArgs e) 
		{
			// Trimming first makes " Speed " collide with an existing "Speed" and returns the
			// trimmed name to the caller.
			this.gaugeName = this.gaugeName.Trim();

			// A rename whose name is unchanged skips validation, since the gauge would otherwise
			// collide with its own entry in the list.
			if ((this.dialogMode != DialogMode.RenameGauge) || (!this.oldGaugeName.Equals(this.gaugeName)))
			{
				if (!IsGaugeNameUnique())
				{
					MessageBox.Show("There is already a gauge named '" + this.gaugeName + "'.\nPlease enter a unique name.", "Gauge Name Error");
					return;
				}

				string errorMessage;
				if (!GaugeManager.Singleton.IsGaugeNameValid(this.gaugeName, out errorMessage ))
				{
					// IsGaugeNameValid may fail without a message; the dialog then stays open with
					// no prompt.
					if (errorMessage != null)
					{
						MessageBox.Show(errorMessage, "Gauge Name Error" );
					}
					return;
				}
			}
			this.wasCancelled = false;
			this.Close();
		} // OnOK

		private void OnCancel(object target, RoutedEventArgs e) 
		{
			this.Close();
		} // OnCancel
		
		#endregion

        /// <summary>
        /// The comparison ignores case using the current culture, so "speed" matches "Speed"; an
        /// empty list always yields true.
        /// </summary>
        private bool IsGaugeNameUnique()
        {
            foreach (Gauge gauge in gaugeList)
            {
                if (gauge.Name.Equals(gaugeName, StringComparison.CurrentCultureIgnoreCase))
                {
                    return false;
                }
            }
            return true;
        } // IsGaugeNameUnique
        

		#region Public Properties

        [System.Reflection.Obfuscation(Exclude = true)] 
        public ObservableCollection<Gauge> GaugeList
        {
            get 
            {
                return gaugeList;
            }
        } // GaugeList

        [System.Reflection.Obfuscation(Exclude = true)] 
        public bool ToolboxGauge
        {
            get 
            {
                // True when the dialog built its own list from GaugeManager rather than receiving
                // a project list.
                return (!projectGauge);
            }
        } // ToolboxGauge

        [System.Reflection.Obfuscation(Exclude = true)] 
        public string GaugeName 
		{
			get 
			{
				return gaugeName;
			}
			set 
			{
				gaugeName = value;
			}
		} // GaugeName

        public bool Cancelled
        {
            get
            {
                return wasCancelled;
            }
        } // Cancelled

        #endregion

    }
}
