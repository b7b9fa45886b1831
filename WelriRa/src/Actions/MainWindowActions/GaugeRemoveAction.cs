/*
 * Undoable removal of gauges from the project. Indices are collected with AddDeletedGauge. Do
 * releases the project gauges, moves each gauge's files to a backup directory and drops its
 * settings; Undo moves the files back and reinserts the settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace WelriRa.Actions.MainWindowActions
{
    class GaugeRemoveAction : MainWindowAction
    {
        IList<int> gaugeIndicies = new List<int>();
        /// <summary>
        /// Do pushes onto both stacks together and Undo pops them together, so their tops always
        /// belong to the same gauge.
        /// </summary>
        Stack<GaugeSettings> deletedGaugeSettings = new Stack<GaugeSettings>();
        Stack<string> deleteGaugeBackupDirs = new Stack<string>();

        public GaugeRemoveAction(IActionHandler actionHandler)
            : base(actionHandler)
        {
        }

        public void AddDeletedGauge(int gaugeIndex)
        {
            gaugeIndicies.Add(gaugeIndex);
        }

        public override void Do()
        {
            Project project = actionHandler.GetProject();

            actionHandler.ReleaseProjectGauges();

            // Indices are handled from last added to first. If they were added in ascending order,
            // higher positions are removed first and the lower ones stay valid.
            for (int i = gaugeIndicies.Count - 1; i >= 0; i--)
            {
                int gaugeIndex = gaugeIndicies[i];

                GaugeSettings gaugeSettings = project.GaugeSettingsList[gaugeIndex];

                deletedGaugeSettings.Push(gaugeSettings);

                string backupDir = GaugeManager.Singleton.MoveProjectGaugeToBackup(gaugeSettings.GaugeName);
                deleteGaugeBackupDirs.Push(backupDir);

                project.GaugeSettingsList.RemoveAt(gaugeIndex);
            }

            actionHandler.OnGaugeListChanged(null);
        }

        public override void Undo()
        {
            Project project = actionHandler.GetProject();

            foreach (int gaugeIndex in gaugeIndicies)
            {
                // Do pushed the last index first, so the top of each stack belongs to the first
                // index. Popping while walking forward pairs each index with its own settings and
                // backup directory.
                GaugeSettings gaugeSettings = deletedGaugeSettings.Pop();

                string backupDir = deleteGaugeBackupDirs.Pop();

                GaugeManager.Singleton.MoveBackupGaugeToProject(gaugeSettings.GaugeName, backupDir);

                project.GaugeSettingsList.Insert(gaugeIndex, gaugeSettings);
            }

            actionHandler.OnGaugeListChanged(gaugeIndicies);
        }

        public override string Tag
        {
            get
            {
                if (gaugeIndicies.Count <= 1)
                    return "Removed Gauge from Project";
                else
                    return "Removed Gauges from Project";
            }
        }
    }
}
