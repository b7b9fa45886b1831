using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace WelriRa.Actions.MainWindowActions {
    /// <summary>
    /// Adds a toolbox gauge to the project at (gaugeX, gaugeY), with all inputs unmapped.
    /// </summary>
    class GaugeCopyFromToolboxAction : MainWindowAction {
        private string gaugeName;
        private string projectGaugeName;
        private float gaugeX;
        private float gaugeY;

        private string tempGaugeName;
        private IList<InputMapping> gaugeInputMappings = new List<InputMapping>();

        public GaugeCopyFromToolboxAction(IActionHandler actionHandler, string gaugeName, float gaugeX, float gaugeY, IList<Input> gaugeInputs)
            : base(actionHandler)
        {
            this.gaugeName = gaugeName;
            this.gaugeX = gaugeX;
            this.gaugeY = gaugeY;

            // Copy the gauge to a project temporary location. It will be inaccessible to the user but will allow us to look
            // at the gauge properties (Opacity, Rect, etc)
            tempGaugeName = GaugeManager.Singleton.CopyToolboxGaugeToTempDir(this.gaugeName);
            // The toolbox gauge is copied once here, so every Do, including redo, copies from this
            // temp copy. A failed copy throws, and no action is created.
            if (tempGaugeName == null)
                throw new Exception("Could not copy gauge to temp dir.");

            // Each input starts unmapped, with file index -1 and no column.
            foreach (Input input in gaugeInputs)
                gaugeInputMappings.Add(new InputMapping(input.Name, -1, null, input.FromFastestLapSamePos));  // -1 means empty mapping
        }

        public override void Do()
        {
            Project project = actionHandler.GetProject();

            // Copy the Gauge to the project
            projectGaugeName = GaugeManager.Singleton.CopyTempDirGaugeToProjectSandbox(tempGaugeName, gaugeName);
            // projectGaugeName is replaced on each Do, and Undo deletes the gauge by this name.
            if (projectGaugeName == null)
                throw new Exception("Could not copy gauge to project.");

            // Create new gauge settings
            GaugeSettings gaugeSettings = new GaugeSettings(projectGaugeName);
            gaugeSettings.X = gaugeX;
            gaugeSettings.Y = gaugeY;

            // Fresh mapping objects are made on every Do, so a redone gauge shares none with
            // settings removed by an earlier Undo.
            foreach (InputMapping gaugeInputMapping in this.gaugeInputMappings)
                gaugeSettings.InputMappings.Add(gaugeInputMapping.GaugeInput, new InputMapping(gaugeInputMapping.GaugeInput,
                    gaugeInputMapping.DataFileIndex, gaugeInputMapping.DataColumn, gaugeInputMapping.FromFastestLapSamePos));

            // Add the gauge settings and gauge
            project.GaugeSettingsList.Add(gaugeSettings);
            Gauge gauge = new Gauge(Path.Combine(Path.Combine(ProjectManager.Singleton.ProjectSandboxDir, Gauge.GaugesRootDir), projectGaugeName));
            project.Gauges.Add(gauge);

            actionHandler.AutoHookUpGauge(gauge);
            // The new gauge's index is the last one in the list.
            actionHandler.OnGaugeListChanged(new int[] { project.GaugeSettingsList.Count - 1 });
        }

        /// <summary>
        /// Gauges are released before the gauge files are deleted, and a failed delete throws with
        /// the settings list unchanged. Removing the last settings entry relies on later actions
        /// being undone first, which keeps this gauge at the end.
        /// </summary>
        public override void Undo()
        {
            Project project = actionHandler.GetProject();

            // GaugeList must be released
            actionHandler.ReleaseProjectGauges();

            // Delete the project gauge
            if (!GaugeManager.Singleton.DeleteProjectGauge(project, projectGaugeName))
                throw new Exception("Could not remove gauge from project.");

            // Remove the gauge from the gaugelist settings (It will always be added to the end of the stack)
            project.GaugeSettingsList.RemoveAt(project.GaugeSettingsList.Count - 1);
            actionHandler.OnGaugeListChanged(null);
        }

        public override string Tag { get { return "Copied Gauge to Project"; } }
    }
}
