/*
 * Lets the user pick a video file, checks whether it carries an embedded data ID or Contour GPS
 * data, and proposes a project name built from a start timestamp and the file name that is unique
 * among existing projects. OnBrowseForVideoFile clears the earlier detection results, sets the
 * flags, StartDateTime and name, then raises PropertyChanged so bound controls refresh. OnOK
 * checks the name against ProjectManager.Singleton and closes with Cancelled false only when it
 * passes. The caller reads the choices back through the public properties once the dialog closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Reflection;
using System.Diagnostics;
using System.ComponentModel;
using System.Threading;
using WelriRa.DataLoggers;

namespace WelriRa
{
    /// <summary>
    /// Interaction logic for QuickProjectCreatorDialog.xaml
    /// </summary>
    public partial class QuickProjectCreatorDialog : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Used only on first activation, to center the dialog, so it must not be null.
        /// </summary>
        private Window parentWindow;
        private string videoFilename = "";
        private string projectName = "";
        private bool dontShowOnStartup = true;
        /// <summary>
        /// Activated fires each time the window regains focus; this flag limits centering to the
        /// first time, so a later move by the user is not undone.
        /// </summary>
        private bool activatedAtLeastOnce;
        private bool copyFileToProject;

        /// <summary>
        /// Filled through the out parameter of the data-ID probe and reset to null before each new
        /// file is checked.
        /// </summary>
        private string uniqueID;
        private bool isChaseDataVideo;
        private bool hasAuxData;
        private bool hasCanData;
        
        private bool isContourGPSDataVideo;

        // The time of the video start
        public System.DateTime? StartDateTime { get; set; }

        #region PropertyChanged Event

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion

        /// <summary>
        /// Create a new dialog.
        /// </summary>
        /// <param name="parentWindow">Used to center on parent window. Required.</param>
        /// <param name="dontShowOnStartup">Initial state of the "don't show on startup" option.</param>
        /// <param name="copyFileToProject">Initial state of the "copy file to project" option.</param>
        public QuickProjectCreatorDialog(Window parentWindow, bool dontShowOnStartup, bool copyFileToProject)
        {
            InitializeComponent();

            this.parentWindow = parentWindow;

            this.dontShowOnStartup = dontShowOnStartup;
            this.copyFileToProject = copyFileToProject;
            // Starts as true so closing by any route other than OK reports cancellation.
            Cancelled = true;

            // The dialog is its own binding source, so bindings resolve against the properties
            // below.
            DataContext = this;
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);

            if (!activatedAtLeastOnce)
            {
                activatedAtLeastOnce = true;

                // Centers on the parent: with parent Left 100 and width 800, x is 500; a 400-wide
                // dialog gives w 200 and Left 300. Top is worked out the same way.
                double x = parentWindow.Left + (parentWindow.ActualWidth / 2.0);
                double y = parentWindow.Top + (parentWindow.ActualHeight / 2.0);

                double w = ActualWidth / 2.0;
                double h = ActualHeight / 2.0;

                this.Left = x - w;
                this.Top = y - h;
            }
        }

        private void OnBrowseForVideoFile(object sender, RoutedEventArgs a)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Title = "Select your video File";

            dlg.Filter = "All Video Files (*.mp4;*.avi;*.mov;*.qt;*.mpg;*.mpeg;*.divx;*.mts)|*.mp4;*.avi;*.mov;*.qt;*.mpg;*.mpeg;*.divx;*.mts"
                + "|All Files (*.*)|*.*";
                
            if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }

            // Fallback start time, midnight today, kept when no timestamp is found in the file.
            DateTime dt = DateTime.Today;

            FileInfo fileInfo = new FileInfo(dlg.FileName);
            videoFilename = fileInfo.FullName;

            // Clears every detection result so flags from a previously chosen file never carry
            // over to this one.
            uniqueID = null;
            isChaseDataVideo = false;
            isContourGPSDataVideo = false;
            hasAuxData = false;
            hasCanData = false;

            projectName = "";


            // The ID probe runs only for .mpg and .mp4 files because of short-circuiting. An .mp4
            // without an ID falls through to the Contour GPS check below.
            if ((fileInfo.Extension.Equals(".mpg", StringComparison.CurrentCultureIgnoreCase)
                || fileInfo.Extension.Equals(".mp4", StringComparison.CurrentCultureIgnoreCase))
                && CSVExtractionDialog.GetDalteNoeVideoDataFileID(fileInfo.FullName, out uniqueID, out hasAuxData, out hasCanData))
            {
                isChaseDataVideo = true;
                try
                {
                    // Takes the last 14 characters of the ID as yyyyMMddHHmmss, read as UTC. An ID
                    // shorter than 14 characters or a null ID throws, and the catch logs it.
                    if (!DateTime.TryParseExact(uniqueID.Substring(uniqueID.Length - 14), "yyyyMMddHHmmss", Thread.CurrentThread.CurrentCulture, System.Globalization.DateTimeStyles.AssumeUniversal, out dt))
                    {
                        System.Diagnostics.Trace.WriteLine("Error extracting timestamp from uniqueID.");
                    }
                }
                catch (Exception err)
                {                        
                    System.Diagnostics.Trace.WriteLine("Error extracting timestamp from uniqueID: " + err);
                }
            }
            else if (fileInfo.Extension.Equals(".mov", StringComparison.CurrentCultureIgnoreCase)
                || fileInfo.Extension.Equals(".mp4", StringComparison.CurrentCultureIgnoreCase))
            {
                if (ContourGPSExtractionDialog.VideoHasContourGPSData(fileInfo.FullName))
                {
                    isContourGPSDataVideo = true;

                    // Get start time so timeline will match video exactly
                    DateTime? dt2 = ContourGPSExtractionDialog.GetContourGPSStartTime(fileInfo.FullName);
                    if (dt2 != null)
                        dt = dt2.Value;
                }
            }
            // Exposed so the caller can align its timeline with the video start.
            StartDateTime = dt;

            // A file "run.mp4" yields a name of the form "yyyy-MM-dd HH.mm.ss run" for the
            // detected start time.
            projectName = dt.ToString("yyyy-MM-dd HH.mm.ss") + " " + Path.GetFileNameWithoutExtension(fileInfo.Name);

            string v = projectName;
            int n = 2;
            // If the base name is taken, tries "base (2)", then "base (3)", and so on until
            // ProjectManager reports the name unique.
            while (!ProjectManager.Singleton.IsProjectNameUnique(projectName))
            {
                projectName = v + " (" + n + ")";
                n++;
            }

            // The fields were set directly, so bound controls learn of the new file and name only
            // from these notifications.
            OnPropertyChanged("VideoFilename");
            OnPropertyChanged("ProjectName");
        }

        private void OnOK(object sender, RoutedEventArgs a)
        {
            if (String.IsNullOrEmpty(videoFilename))
            {
                LanvaVanMessageBox.Show("You need to choose a video file by clicking on \"Browse...\"", "Choose a Video File");
                return;
            }

            if (String.IsNullOrEmpty(projectName))
            {
                LanvaVanMessageBox.Show("You need to enter a project name.", "Enter a Project Name");
                return;
            }

            // An existing name is offered for overwrite. IsProjectNameValid is checked only for
            // new names, in the else branch.
            if (!ProjectManager.Singleton.IsProjectNameUnique(projectName))
            {
                if (System.Windows.MessageBox.Show("There is already a project named '" + projectName + "'.\nDo you wish to overwrite it?",
                    "Project Name Used", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                {
                    return;
                }
            }
            else
            {
                String reason;
                if (!ProjectManager.Singleton.IsProjectNameValid(projectName, out reason))
                {
                    System.Windows.MessageBox.Show(reason, "Project Name Error");
                    return;
                }
            }

            // Cancelled is cleared only here, after every check has passed.
            Cancelled = false;
            Close();
        }

        private void OnCancel(object sender, RoutedEventArgs a)
        {
            Cancelled = true;
            Close();
        }

        public string Copyright
        {
            get
            {
                AssemblyCopyrightAttribute copyright =
                    (AssemblyCopyrightAttribute)Assembly.GetEntryAssembly().GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false)[0];
                AssemblyCompanyAttribute company =
                    (AssemblyCompanyAttribute)Assembly.GetEntryAssembly().GetCustomAttributes(typeof(AssemblyCompanyAttribute), false)[0];
                return copyright.Copyright + " " + company.Company;
            }
        }

        /// <summary>
        /// Setter changes the field without raising PropertyChanged.
        /// </summary>
        public string VideoFilename
        {
            get
            {
                return videoFilename;
            }

            set
            {
                videoFilename = value;
            }
        }

        public bool CopyFileToProject
        {
            get
            {
                return copyFileToProject;
            }

            set
            {
                copyFileToProject = value;
            }
        }

        /// <summary>
        /// Edits made through this setter are what OnOK validates, since it reads the same field.
        /// </summary>
        public string ProjectName
        {
            get
            {
                return projectName;
            }

            set
            {
                projectName = value;
            }
        }

        public bool DontShowOnStartup
        {
            get
            {
                return dontShowOnStartup;
            }

            set
            {
                dontShowOnStartup = value;
            }
        }

        /// <summary>
        /// True unless OK passed validation. Callers should check it before using the other values.
        /// </summary>
        public bool Cancelled { get; set; }

        /// <summary>
        /// Meaningful only when IsChaseDataVideo is true, since it is written only by the data-ID
        /// probe.
        /// </summary>
        public String UniqueID
        {
            get
            {
                return uniqueID;
            }
        }

        public bool IsChaseDataVideo
        {
            get
            {
                return isChaseDataVideo;
            }
        }

        public bool HasAuxData
        {
            get
            {
                return hasAuxData;
            }
        }

        public bool HasCanData
        {
            get
            {
                return hasCanData;
            }
        }

        /// <summary>
        /// Set only for .mov or .mp4 files without a data ID, when Contour GPS data is found.
        /// </summary>
        public bool IsContourGPSDataVideo
        {
            get
            {
                return isContourGPSDataVideo;
            }
        }
    }
}
