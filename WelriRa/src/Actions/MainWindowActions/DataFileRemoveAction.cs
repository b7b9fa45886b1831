/*
 * Undoable removal of one or more data input files from the project. Indices are added one at a
 * time and kept sorted, each with a copy of its profile and its file name. Do removes the files
 * from the highest index down, deletes their saved profiles from the sandbox and re-hooks every
 * gauge. Undo saves and reopens the copies, puts them back at their indices and restores the gauge
 * input mappings that pointed at them. Those mappings are recorded on the first Do.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;

namespace WelriRa.Actions.MainWindowActions
{
    class DataFileRemoveAction : MainWindowAction
    {
        /// <summary>
        /// These three lists are parallel: entry i of each belongs to the same removed file, in
        /// ascending index order.
        /// </summary>
        private IList<int> removedFileIndices = new List<int>();
        private IList<DataProfile> removedDataProfiles = new List<DataProfile>();
        private IList<String> removedFilenames = new List<String>();

        struct ProjectDataLoggerReference
        {
            public int gaugeIndex;
            public InputMapping inputMapping;
        }

        /// <summary>
        /// Gauge input mappings that referred to a removed file, each paired with its gauge's
        /// position, so Undo can put them back.
        /// </summary>
        private IList<ProjectDataLoggerReference> projectDataLoggerReferences = new List<ProjectDataLoggerReference>();

        public DataFileRemoveAction(IActionHandler actionHandler)
            : base(actionHandler)
        {
        }

        public void AddDataInputFile(int fileIndex)
        {
            DataProfile dataProfile = actionHandler.GetProject().DataLoggerList[fileIndex];

            int i = 0;

            // Finds the first stored index greater than the new one, so the list stays ascending
            // and a duplicate goes after its equal. For example, adding 3 to [1, 4] inserts it at
            // position 1, giving [1, 3, 4].
            while (i < removedFileIndices.Count)
            {
                if (fileIndex < removedFileIndices[i])
                {
                    break;
                }

                i++;
            }

            removedFileIndices.Insert(i, fileIndex);
            removedDataProfiles.Insert(i, new DataProfile(dataProfile));
            removedFilenames.Insert(i, dataProfile.DataFilename);
        }

        public override void Do()
        {
            Project project = actionHandler.GetProject();

            // Mappings are gathered only while the list is empty, so a redo after Undo does not
            // add them a second time.
            if (projectDataLoggerReferences.Count == 0)
            {
                RememberAffectedInputMappings(project);
            }

            // Removing from the highest index down keeps the lower stored indices pointing at the
            // same files. For [1, 3], index 3 goes first and index 1 is still correct.
            for (int i = removedFileIndices.Count - 1; i >= 0; i--)
            {
                DataProfile dataProfile = project.DataLoggerList[removedFileIndices[i]];

                project.ChartManager.RemoveInput(dataProfile);

                project.RemoveDataProfile(removedFileIndices[i], false, false);

                // The saved profile is deleted by the stored copy's name from the DataProfiles
                // folder of the project sandbox.
                DataProfileManager.Singleton.DeleteProfile(System.IO.Path.Combine(ProjectManager.Singleton.ProjectSandboxDir, "DataProfiles"), removedDataProfiles[i].Name);
            }

            project.InitializeAllGPSData();
            project.InitializeAllLapOffsets();

            for (int j = 0; j < project.Gauges.Count; j++)
            {
                actionHandler.AutoHookUpGauge(project.Gauges[j]);
            }

            actionHandler.OnProjectDataInputFilesChanged();
        }

        public override void Undo()
        {
            Project project = actionHandler.GetProject();

            IList<int> errorIndices = new List<int>();

            for (int i = 0; i < removedFileIndices.Count; i++)
            {
                // Each Undo builds a new profile from the stored one rather than inserting the
                // stored instance itself.
                DataProfile newProfile = new DataProfile(removedDataProfiles[i]);

                newProfile.Save(Path.Combine(ProjectManager.Singleton.ProjectSandboxDir, "DataProfiles"));

                String status = newProfile.OpenDataFile(removedFilenames[i]);
                // A non-null status means the data file failed to open. The user is told and the
                // index is noted, but the profile is still inserted so that later indices stay
                // aligned.
                if (status != null)
                {
                    MessageBox.Show("Error Undoing '" + Tag + "' Action:\n" + status, "Error Undoing '" + Tag + "' Action");

                    errorIndices.Add(removedFileIndices[i]);
                }

                // Going in ascending order, each file returns to its original index, because all
                // lower ones are already back in place.
                project.InsertDataProfile(removedFileIndices[i], newProfile);
            }

            foreach (ProjectDataLoggerReference reference in projectDataLoggerReferences)
            {
                GaugeSettings settings = project.GaugeSettingsList[reference.gaugeIndex];

                // A saved mapping is restored only if the gauge settings still have its input, and
                // it then replaces the live entry.
                if (settings.InputMappings.ContainsKey(reference.inputMapping.GaugeInput) == false)
                {
                    continue;
                }

                settings.InputMappings[reference.inputMapping.GaugeInput] = new InputMapping(reference.inputMapping);
            }

            // Error indices are in ascending order, so they are removed from the highest down to
            // keep the lower ones valid while the list shrinks.
            for (int k = errorIndices.Count - 1; k >= 0; k--)
            {
                project.RemoveDataProfile(errorIndices[k], false, false);
            }

            project.InitializeAllGPSData();
            project.InitializeAllLapOffsets();

            for (int i = 0; i < removedFileIndices.Count; i++)
            {
                int index = removedFileIndices[i];

                // Failed files get no chart input. For removed indices [1, 3, 5] with 3 failing,
                // file 5 now sits at 5 - 1 = 4.
                if (errorIndices.Contains(index) == true)
                {
                    continue;
                }

                // The failed files below this index were removed again, so it moves down by
                // their number.
                project.ChartManager.AddInput(project.DataLoggerList[index - errorIndices.Count(e => e < index)]);
            }

            project.SetupGauges(false);

            actionHandler.OnProjectDataInputFilesChanged();
        }

        private void RememberAffectedInputMappings(Project project)
        {
            for (int i = 0; i < project.Gauges.Count; i++)
            {
                InputMapping[] keys = new InputMapping[project.GaugeSettingsList[i].InputMappings.Values.Count];

                project.GaugeSettingsList[i].InputMappings.Values.CopyTo(keys, 0);

                foreach (InputMapping inputMapping in keys)
                {
                    // Only mappings whose DataFileIndex is one of the removed indices are kept,
                    // each as a new InputMapping together with its gauge position.
                    if (removedFileIndices.Contains(inputMapping.DataFileIndex) == false)
                    {
                        continue;
                    }

                    ProjectDataLoggerReference reference;

                    reference.gaugeIndex = i;
                    reference.inputMapping = new InputMapping(inputMapping);

                    projectDataLoggerReferences.Add(reference);
                }
            }
        }

        public override string Tag
        {
            get
            {
                if (removedFileIndices.Count == 1)
                    return "Removed Data Input File";
                else
                    return "Removed Data Input Files";
            }
        }
    }
}
