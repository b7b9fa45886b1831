namespace WelriRa.Actions.MainWindowActions
{
    /// <summary>
    /// Syncs one data file to the video with an offset (data seconds minus video seconds), or
    /// unsyncs it; Undo puts back the sync state the file had when the action was made.
    /// </summary>
    class DataSyncAction : MainWindowAction
    {
        private int loggerIndex;
        private bool synced;
        private double syncOffset;
        private bool oldSynced;
        private double oldSyncOffset;

        public DataSyncAction(IActionHandler actionHandler, int loggerIndex, bool synced, double syncOffset)
            : base(actionHandler)
        {
            this.loggerIndex = loggerIndex;
            this.synced = synced;
            this.syncOffset = syncOffset;

            DataProfile dataProfile = actionHandler.GetProject().DataLoggerList[loggerIndex];
            this.oldSynced = dataProfile.Synced;
            this.oldSyncOffset = dataProfile.SyncOffset;
        }

        public override void Do()
        {
            SetSync(synced, syncOffset);
        }

        public override void Undo()
        {
            SetSync(oldSynced, oldSyncOffset);
        }

        private void SetSync(bool sync, double offset)
        {
            DataProfile dataProfile = actionHandler.GetProject().DataLoggerList[loggerIndex];
            dataProfile.SyncOffset = offset;
            dataProfile.Synced = sync;

            actionHandler.OnDataSyncChanged(loggerIndex);
        }

        public override string Tag
        {
            get
            {
                if (synced)
                    return "Synced Data With Video";
                else
                    return "Unsynced Data From Video";
            }
        }
    }
}
