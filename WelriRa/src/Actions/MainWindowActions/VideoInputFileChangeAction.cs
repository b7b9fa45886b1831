/*
 * Swaps the project's video file and its unique ID as one undoable step. Do first records every
 * data file's sync flag and offset. It then sets the new video, runs auto sync for each data file
 * against the profile found by FindDataProfileTiedToVideoByUniqueID, and resets the trims. Undo
 * restores the file and ID, restores the recorded sync state by position, and restores the trims
 * given at construction.
 */
using System.Collections.Generic;

namespace WelriRa.Actions.MainWindowActions
{
    /// <summary>
    /// Sets, replaces or (with an empty name) removes the project video. A new video starts
    /// untrimmed, and data files set to auto sync are synced to it; Undo puts back the old video,
    /// its trims and the data files' sync state.
    /// </summary>
    class VideoInputFileChangeAction : MainWindowAction
    {
        private string oldVideoFile;
        private string oldUniqueID;
        private double oldStartTrim;
        private double oldEndTrim;
        private string newVideoFile;
        private string newUniqueID;

        /// <summary>
        /// These are parallel lists with one entry per data file, in DataLoggerList order. They are
        /// cleared and refilled on each Do, so a redo records the sync state as it is at that
        /// moment.
        /// </summary>
        private IList<bool> oldSynced = new List<bool>();
        private IList<double> oldSyncOffsets = new List<double>();

        public VideoInputFileChangeAction(IActionHandler actionHandler, string oldVideoFile, string oldUniqueID, double oldStartTrim, double oldEndTrim, string newVideoFile, string newUniqueID)
            : base(actionHandler)
        {
            this.oldVideoFile = oldVideoFile;
            this.oldUniqueID = oldUniqueID;
            this.oldStartTrim = oldStartTrim;
            this.oldEndTrim = oldEndTrim;
            this.newVideoFile = newVideoFile;
            this.newUniqueID = newUniqueID;
        }

        public override void Do()
        {
            Project project = actionHandler.GetProject();

            oldSynced.Clear();
            oldSyncOffsets.Clear();
            foreach (DataProfile dataProfile in project.DataLoggerList)
            {
                oldSynced.Add(dataProfile.Synced);
                oldSyncOffsets.Add(dataProfile.SyncOffset);
            }

            project.VideoInputFile = newVideoFile;
            project.VideoUniqueID = newUniqueID;

            // The reference profile is looked up once, after the new unique ID is set, so every
            // data file syncs against the same profile.
            DataProfile referenceProfile = FindDataProfileTiedToVideoByUniqueID(project);
            foreach (DataProfile dataProfile in project.DataLoggerList)
            {
                HandleAutoSync(project, dataProfile, referenceProfile);
            }

            actionHandler.OnProjectVideoInputFileChanged();
            // A negative end trim means no end trim.
            actionHandler.SetVideoTrim(true, 0);
            actionHandler.SetVideoTrim(false, -1);
        }

        public override void Undo()
        {
            Project project = actionHandler.GetProject();

            project.VideoInputFile = oldVideoFile;
            project.VideoUniqueID = oldUniqueID;

            // Recorded states are matched by index, so the data file list must keep the order it
            // had when Do ran. The loop covers only as many files as were recorded.
            for (int i = 0; i < oldSynced.Count; i++)
            {
                project.DataLoggerList[i].SyncOffset = oldSyncOffsets[i];
                project.DataLoggerList[i].Synced = oldSynced[i];
            }

            actionHandler.OnProjectVideoInputFileChanged();
            actionHandler.SetVideoTrim(true, oldStartTrim);
            actionHandler.SetVideoTrim(false, oldEndTrim);
        }

        public override string Tag
        {
            get
            {
                if (string.IsNullOrEmpty(newVideoFile))
                    return "Removed Video Input File";
                else
                    return "Changed Video Input File";
            }
        }
    }
}
