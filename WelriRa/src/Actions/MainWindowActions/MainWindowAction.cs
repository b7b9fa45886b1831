using System;

namespace WelriRa.Actions.MainWindowActions
{
    /// <summary>
    /// Each action needs to be able to negotiate with the gui to do and undo itself
    /// </summary>
    public abstract class MainWindowAction : Action
    {
        /// <summary>
        /// This is the gateway between the main window and the action. all communication goes through the actionhandler
        /// </summary>
        protected IActionHandler actionHandler;

        public MainWindowAction(IActionHandler actionHandler)
        {
            this.actionHandler = actionHandler;
        }

        public IActionHandler ActionHandler
        {
            get
            {
                return actionHandler;
            }
            set
            {
                actionHandler = value;
            }
        }

        /// <summary>
        /// Returns the first dalteno profile that has a start time and whose unique ID matches
        /// the project's video, or null if none does.
        /// </summary>
        protected DataProfile FindDataProfileTiedToVideoByUniqueID(Project project)
        {
            foreach (DataProfile dp in project.DataLoggerList)
            {
                if (dp.IsDalteNoData == false)
                {
                    continue;
                }

                if (dp.DataStartTime.HasValue == false)
                {
                    continue;
                }

                if (DataProfile.UniqueIDsEqual(project.VideoUniqueID, dp.UniqueID) == false)
                {
                    continue;
                }

                return dp;
            }

            return null;
        }

        /// <summary>
        /// Syncs a profile by its own offset, except for a dalteno profile from a different
        /// video, which is also shifted by its start time difference from the synced reference
        /// profile.
        /// </summary>
        protected void HandleAutoSync(Project project, DataProfile dataProfile, DataProfile referenceProfile)
        {
            if (dataProfile.IsDalteNoData == false)
            {
                if (dataProfile.AutoSync == true)
                {
                    dataProfile.Sync(dataProfile.AutoSyncOffset);
                }

                return;
            }

            if (dataProfile.AutoSync == false)
            {
                return;
            }

            if (DataProfile.UniqueIDsEqual(project.VideoUniqueID, dataProfile.UniqueID) == true)
            {
                dataProfile.Sync(dataProfile.AutoSyncOffset);
                return;
            }

            // Without both start times and a synced reference, the time difference cannot be
            // worked out, so only the plain offset is used.
            if ((dataProfile.DataStartTime.HasValue == false) || (referenceProfile == null) || (referenceProfile.Synced == false))
            {
                dataProfile.Sync(dataProfile.AutoSyncOffset);
                return;
            }

            // The offset is data time minus video time, so a profile that starts 12.5 s after the
            // reference, with an offset of 1, is synced to -11.5 s.
            TimeSpan dataLoggerTimeDifference = dataProfile.DataStartTime.Value.Subtract(referenceProfile.DataStartTime.Value);

            dataProfile.Sync(dataProfile.AutoSyncOffset - dataLoggerTimeDifference.TotalSeconds);
        }
    }
}
