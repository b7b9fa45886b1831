/*
 * Undoable replacement of one or more data logger profiles after a settings edit, a course marker
 * change or a video trim change. The caller records each affected logger with its before and after
 * profiles through AddDataProfile. Do and Undo build a new profile from the after or before
 * snapshot, give it the data of the profile now in the list, and put it into the list. They then
 * rebuild its GPS extent and lap offsets, refresh chart inputs and notify the handler.
 */
using System.Collections.Generic;

namespace WelriRa.Actions.MainWindowActions
{
    class DataFileSettingsChanged : MainWindowAction
    {
        public enum SubAction
        {
            EditDataSettings,
            SetOpenCourseFinish,
            SetOpenCourseStart,
            SetClosedCourseStartFinish,
            OpenClosedCourseSet,
            StartTrimSet,
            EndTrimSet
        }

        SubAction subAction;
        /// <summary>
        /// Indexed by the SubAction value, so its order must match the enum's: EndTrimSet is 6 and
        /// maps to the seventh string.
        /// </summary>
        string[] SubActionStrings = {"Changed Data Settings", "Set Open Course Finish", "Set Open Course Start", "Set Closed Course Start/Finish", "Changed Open/Closed Course Mode", "Video Start Trim Position Set", "Video End Trim Position Set" };

        double currentTimeValue;
        /// <summary>
        /// Passed through unchanged to the handler on both Do and Undo.
        /// </summary>
        int selectedSyncLoggerIndex = -1;

        /// <summary>
        /// Parallel lists, one entry per changed logger, kept aligned by AddDataProfile.
        /// </summary>
        List<int> loggerIndicies = new List<int>();
        List<DataProfile> oldProfiles = new List<DataProfile>();
        List<DataProfile> newProfiles = new List<DataProfile>();

        public DataFileSettingsChanged(IActionHandler actionHandler, SubAction subAction, int selectedSyncLoggerIndex, double currentTimeValue)
            : base(actionHandler)
        {
            this.subAction = subAction;
            this.selectedSyncLoggerIndex = selectedSyncLoggerIndex;
            this.currentTimeValue = currentTimeValue;
        }

        public void AddDataProfile(int loggerIndex, DataProfile oldDataProfile, DataProfile newDataProfile)
        {
            loggerIndicies.Add(loggerIndex);
            oldProfiles.Add(oldDataProfile);
            newProfiles.Add(newDataProfile);
        }

        public override void Do()
        {
            Project project = actionHandler.GetProject();

            for (int i = 0; i < loggerIndicies.Count; ++i)
            {
                int loggerIndex = loggerIndicies[i];
                DataProfile newDP = newProfiles[i];
                DataProfile currentDataProfile = project.DataLoggerList[loggerIndex];

                // The snapshot itself is never put in the list, only a new profile built from it,
                // so repeated redo and undo start from the same stored settings.
                DataProfile opened = new DataProfile(newDP);
                //Note: Missing TakeDataFrom for videos doesn't currently work.
                if ((this.subAction == SubAction.StartTrimSet) || (this.subAction == SubAction.EndTrimSet))
                {
                    // For trim sub-actions the data is reloaded from the current profile's data
                    // file; other sub-actions take over the data already held by the current
                    // profile.
                    opened.OpenDataFile(currentDataProfile.DataFilename);
                }
                else
                {
                    opened.TakeDataFrom(currentDataProfile);
                }
                project.DataLoggerList[loggerIndex] = opened; 
                opened.InitializeGPSExtent();
                opened.InitializeLapOffsets();

            }

            // Chart inputs are refreshed for every logger, not just the changed ones.
            for (int i = 0; i < project.DataLoggerList.Count; ++i)
            {
                project.ChartManager.UpdateInput(project.DataLoggerList[i]);
            }

            actionHandler.OnDataSettingsChanged(loggerIndicies, selectedSyncLoggerIndex, currentTimeValue);
        }

        public override void Undo()
        {
            Project project = actionHandler.GetProject();

            for (int i = 0; i < loggerIndicies.Count; ++i)
            {
                int loggerIndex = loggerIndicies[i];
                DataProfile oldDP = oldProfiles[i];
                DataProfile currentDataProfile = project.DataLoggerList[loggerIndex];

                DataProfile opened = new DataProfile(oldDP);
                //Note: Missing TakeDataFrom for videos doesn't currently work.
                if ((this.subAction == SubAction.StartTrimSet) || (this.subAction == SubAction.EndTrimSet))
                {
                    opened.OpenDataFile(currentDataProfile.DataFilename);
                }
                else
                {
                    opened.TakeDataFrom(currentDataProfile);
                }
                project.DataLoggerList[loggerIndex] = opened;
                opened.InitializeLapOffsets();
                opened.InitializeGPSExtent();
                project.ChartManager.UpdateInput(opened);
            }

            actionHandler.OnDataSettingsChanged(loggerIndicies, selectedSyncLoggerIndex, currentTimeValue);
        }

        public override string Tag
        {
            get { return SubActionStrings[(int)subAction]; }
        }
    }
}
