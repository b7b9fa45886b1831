/*
 * Options window that edits a working copy of the projects folder and four settings taken from
 * ApplicationSettings.Singleton. Each setting pairs a copy-or-extract choice with a flag that
 * disables its prompt. The constructor copies current values into fields and radio button pairs,
 * and the window is its own data context. OK writes everything back to the singleton and closes
 * with Cancelled false. Cancel, or any other way of closing, leaves the singleton untouched and
 * Cancelled true. Browse changes only the local folder and raises PropertyChanged so the bound
 * display refreshes.
 */
using System.ComponentModel;
using System.Windows;
using Microsoft.Win32;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Animation;

namespace WelriRa.Settings
{
    /// <summary>
    /// Interaction logic for OptionsDialog.xaml
    /// </summary>
    public partial class OptionsDialog : Window, INotifyPropertyChanged
    {
        string projectsDir;
        bool disableCopyVideoFilesToHDPrompt = false;
        bool disableCopyDataFilesToHDPrompt = false;
        bool disableExtractDalteNoDataPrompt = false;
        bool disableExtractContourGPSDataPrompt = false;

        /// <summary>
        /// Starts true so that any close other than OK reports the dialog as cancelled.
        /// </summary>
        bool cancelled = true;

        // ***********************************************
        // Public methods
        // ***********************************************

        public OptionsDialog()
        {
            InitializeComponent();

            projectsDir = ApplicationSettings.Singleton.ProjectsDir;
            disableCopyVideoFilesToHDPrompt = ApplicationSettings.Singleton.DisableCopyVideoFilesToProjectPrompt;
            copyVideoFilesRadioButton.IsChecked = ApplicationSettings.Singleton.CopyVideoFilesToProject;
            // Each choice is shown as two radio buttons set to opposite states from the same
            // setting.
            dontCopyVideoFilesRadioButton.IsChecked = !ApplicationSettings.Singleton.CopyVideoFilesToProject;

            disableCopyDataFilesToHDPrompt = ApplicationSettings.Singleton.DisableCopyDataFilesToProjectPrompt;
            copyDataFilesRadioButton.IsChecked = ApplicationSettings.Singleton.CopyDataFilesToProject;
            dontCopyDataFilesRadioButton.IsChecked = !ApplicationSettings.Singleton.CopyDataFilesToProject;

            disableExtractDalteNoDataPrompt = ApplicationSettings.Singleton.DisableExtractDalteNoDataPrompt;
            extractDataRadioButton.IsChecked = ApplicationSettings.Singleton.ExtractDalteNoData;
            dontExtractDataRadioButton.IsChecked = !ApplicationSettings.Singleton.ExtractDalteNoData;

            disableExtractContourGPSDataPrompt = ApplicationSettings.Singleton.DisableExtractContourGPSDataPrompt;
            extractContourGPSDataRadioButton.IsChecked = ApplicationSettings.Singleton.ExtractContourGPSData;
            dontExtractContourGPSDataRadioButton.IsChecked = !ApplicationSettings.Singleton.ExtractContourGPSData;
            // Set last, so bindings without an explicit source resolve against this dialog's
            // properties, which already hold the loaded values.
            this.DataContext = this;
        }

        // ***********************************************
        // INotifyPropertyChanged implementation
        // ***********************************************
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            // Copying the event to a local first means a handler removed between the null check
            // and the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion

        // ***********************************************
        // Event Handlers
        // ***********************************************

        private void OnBrowseForProjectsDir(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dlgProjectsDir = new System.Windows.Forms.FolderBrowserDialog();

            dlgProjectsDir.Description = "Choose a LanvaVan Projects Folder";
            dlgProjectsDir.ShowNewFolderButton = true;
            if (dlgProjectsDir.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                projectsDir = dlgProjectsDir.SelectedPath;
                // Only the folder raises PropertyChanged. The other property setters do not, so
                // controls bound to them are not refreshed by code changes.
                OnPropertyChanged("ProjectsDir");
            }
        }

        private void OnOK(object sender, RoutedEventArgs e)
        {
            // Cleared first so the caller sees the dialog as accepted once Close returns.
            cancelled = false;
            ApplicationSettings.Singleton.ProjectsDir = projectsDir;

            ApplicationSettings.Singleton.DisableCopyVideoFilesToProjectPrompt = disableCopyVideoFilesToHDPrompt;
            // IsChecked is a nullable bool, and Value throws if it is null. The constructor set
            // each radio button to true or false.
            ApplicationSettings.Singleton.CopyVideoFilesToProject = copyVideoFilesRadioButton.IsChecked.Value;

            ApplicationSettings.Singleton.DisableCopyDataFilesToProjectPrompt = disableCopyDataFilesToHDPrompt;
            ApplicationSettings.Singleton.CopyDataFilesToProject = copyDataFilesRadioButton.IsChecked.Value;

            ApplicationSettings.Singleton.DisableExtractDalteNoDataPrompt = disableExtractDalteNoDataPrompt;
            ApplicationSettings.Singleton.ExtractDalteNoData = extractDataRadioButton.IsChecked.Value;

            ApplicationSettings.Singleton.DisableExtractContourGPSDataPrompt = disableExtractContourGPSDataPrompt;
            ApplicationSettings.Singleton.ExtractContourGPSData = extractContourGPSDataRadioButton.IsChecked.Value;

            // Closes after everything is written; the caller reads Cancelled to tell OK from
            // Cancel.
            Close();
        }


        private void OnCancel(object sender, RoutedEventArgs e)
        {
            cancelled = true;
            Close();
        }

        // ***********************************************
        // Public Properties
        // ***********************************************

        public bool Cancelled
        {
            get { return cancelled; }
            set { cancelled = value; }
        }
        public string ProjectsDir
        {
            get { return projectsDir; }
            // The setter does not raise PropertyChanged, unlike the browse handler.
            set { projectsDir = value; }
        }
        public bool DisableCopyVideoFilesToHDPrompt
        {
            get { return disableCopyVideoFilesToHDPrompt; }
            set { disableCopyVideoFilesToHDPrompt = value; }
        }
        public bool DisableCopyDataFilesToHDPrompt
        {
            get { return disableCopyDataFilesToHDPrompt; }
            set { disableCopyDataFilesToHDPrompt = value; }
        }
        public bool DisableExtractDalteNoDataPrompt
        {
            get { return disableExtractDalteNoDataPrompt; }
            set { disableExtractDalteNoDataPrompt = value; }
        }
        public bool DisableExtractContourGPSDataPrompt
        {
            get { return disableExtractContourGPSDataPrompt; }
            set { disableExtractContourGPSDataPrompt = value; }
        }
    }
}
