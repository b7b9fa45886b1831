using System.IO;
using System.Windows;

namespace WelriRa.Actions.MainWindowActions
{
    /// <summary>
    /// Opens a data file with a copy of the given profile and appends it to the project, saving the
    /// profile into the project's sandbox. AddedOK is false when the file could not be opened, and
    /// the action should then not be recorded.
    /// </summary>
    class DataFileAddAction : MainWindowAction
    {
        private Window owner;
        private string fileName;
        private DataProfile dataProfile;
        private DataProfile addedProfile;
        private bool addedOK;

        public DataFileAddAction(IActionHandler actionHandler, Window owner, string fileName, DataProfile dataProfile)
            : base(actionHandler)
        {
            this.owner = owner;
            this.fileName = fileName;
            this.dataProfile = dataProfile;
        }

        public bool AddedOK { get { return this.addedOK; } }

        public override void Do()
        {
            Project project = actionHandler.GetProject();

            // The file is opened on the first Do only; a redo adds the same loaded profile again.
            if (addedProfile == null)
            {
                DataProfile newProfile = new DataProfile(dataProfile);
                string status = newProfile.OpenDataFile(fileName);
                if (status != null)
                {
                    MessageBox.Show(owner, "Error opening data file '" + fileName + "':\n" + status, "Error Adding Data Input File");
                    return;
                }

                // Each file keeps its own copy of the profile in the project ("name (1)" when the
                // name is taken), so removing one file leaves the copies of the others.
                string baseName = newProfile.Name;
                for (int count = 1; File.Exists(Path.Combine(Path.Combine(ProjectManager.Singleton.ProjectSandboxDir, "DataProfiles"), newProfile.Name + ".xml")); count++)
                {
                    newProfile.Name = baseName + " (" + count + ")";
                }

                addedProfile = newProfile;
            }

            addedProfile.Save(Path.Combine(ProjectManager.Singleton.ProjectSandboxDir, "DataProfiles"));
            project.AddDataProfile(addedProfile, true);
            HandleAutoSync(project, addedProfile, FindDataProfileTiedToVideoByUniqueID(project));
            project.ChartManager.AddInput(addedProfile);

            for (int i = 0; i < project.Gauges.Count; i++)
            {
                actionHandler.AutoHookUpGauge(project.Gauges[i]);
            }

            addedOK = true;
            actionHandler.OnProjectDataInputFilesChanged();
        }

        /// <summary>
        /// Assumes the added file is still the last one, so later actions must be undone first.
        /// Mappings the add hooked up to it are detached again.
        /// </summary>
        public override void Undo()
        {
            Project project = actionHandler.GetProject();

            project.ChartManager.RemoveInput(addedProfile);
            project.RemoveDataProfile(project.DataLoggerList.Count - 1, false, true);
            DataProfileManager.Singleton.DeleteProfile(Path.Combine(ProjectManager.Singleton.ProjectSandboxDir, "DataProfiles"), addedProfile.Name);

            project.InitializeAllGPSData();
            project.InitializeAllLapOffsets();

            actionHandler.OnProjectDataInputFilesChanged();
        }

        public override string Tag
        {
            get { return "Added Data Input File"; }
        }
    }
}
