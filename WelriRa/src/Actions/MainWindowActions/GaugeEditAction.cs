/*
 * Undoable edit of a project gauge that swaps both its settings and its stored gauge files. Each
 * direction first backs up the gauge as it stands, then installs the other settings and restores
 * the files from the backup the opposite direction made, and clears that path. The two backup
 * fields therefore alternate. After restoring, the gauges are set up again and the edited one is
 * sent to the handler.
 */
namespace WelriRa.Actions.MainWindowActions
{
    class GaugeEditAction : MainWindowAction
    {
        private string gaugeName;
        private int gaugeIndex = -1;
        private GaugeSettings oldGS;
        private string backupDir;

        private GaugeSettings newGS;
        private string newGaugeBackupDir;

        public GaugeEditAction(IActionHandler actionHandler, string gaugeName, int gaugeIndex, GaugeSettings oldGS, string backupDir, GaugeSettings newGS)
            : base(actionHandler)
        {
            this.gaugeName = gaugeName;
            this.gaugeIndex = gaugeIndex;
            this.oldGS = oldGS;
            this.backupDir = backupDir;
            this.newGS = newGS;
        }

        public override void Do()
        {
            Project project = actionHandler.GetProject();

            // The backupDir passed to the constructor is replaced here with a backup of the gauge
            // as it was before the edit, which Undo restores.
            backupDir = GaugeManager.Singleton.BackupProjectGauge(gaugeName);

            project.GaugeSettingsList[gaugeIndex] = new GaugeSettings(newGS);

            actionHandler.ReleaseProjectGauges();
            GaugeManager.Singleton.RestoreProjectGaugeFromBackup(project, gaugeName, newGaugeBackupDir);
            newGaugeBackupDir = null;

            project.SetupGauges(false);

            Gauge[] _gauges = new Gauge[] { project.Gauges[gaugeIndex] };
            actionHandler.OnGaugesChanged(_gauges);
        }

        public override void Undo()
        {
            Project project = actionHandler.GetProject();

            newGaugeBackupDir = GaugeManager.Singleton.BackupProjectGauge(gaugeName);

            project.GaugeSettingsList[gaugeIndex] = new GaugeSettings(oldGS);

            actionHandler.ReleaseProjectGauges();
            GaugeManager.Singleton.RestoreProjectGaugeFromBackup(project, gaugeName, backupDir);
            backupDir = null;
            project.SetupGauges(false);

            Gauge[] _gauges = new Gauge[] { project.Gauges[gaugeIndex] };
            actionHandler.OnGaugesChanged(_gauges);
        }

        public override string Tag
        {
            get { return "Edited Project Gauge"; }
        }
    }
}
