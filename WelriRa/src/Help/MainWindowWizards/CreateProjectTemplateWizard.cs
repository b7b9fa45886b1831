/*
 * Builds a six-step wizard for making a project template: open or create a project, read an
 * explanation, add gauges, set up the analysis graphs, edit titles, and save as a template. Each
 * step pairs a resource string with the window controls to highlight, and the base class handles
 * navigation and highlighting.
 */
namespace WelriRa.Help.MainWindowWizards
{
    class CreateProjectTemplateWizard : HowToWizard
    {
        public CreateProjectTemplateWizard(WelriRaWindow window)
             : base(window)
        {
            title = Properties.Resources.Wizard_CreateProjectTemplate;

            WizardStep step;

            step = new WizardStep(Properties.Resources.WizardStep_CreateOrOpenProjectForTemplate);
            // Controls are read from the window's fields at this point, so the window must already
            // be built when the wizard is created.
            step.RelatedControls.Add(window.fileMenuItem);
            step.RelatedControls.Add(window.newProjectMenuItem);
            step.RelatedControls.Add(window.openProjectMenuItem);
            steps.Add(step);

            // This step has no related controls, so animating or resetting it changes nothing.
            step = new WizardStep(Properties.Resources.WizardStep_ExplainTemplate);
            steps.Add(step);

            step = new WizardStep(Properties.Resources.WizardStep_AddGaugesToProject);
            step.RelatedControls.Add(window.toolboxTabItem);
            step.RelatedControls.Add(window.gaugeListBox);
            step.RelatedControls.Add(window.addGaugeToProjectButton);
            steps.Add(step);

            step = new WizardStep(Properties.Resources.WizartStep_AnalysisGraphsForTemplate);
            step.RelatedControls.Add(window.analysisByTimeTabItem);
            step.RelatedControls.Add(window.analysisByDistanceTabItem);
            step.RelatedControls.Add(window.timeAnalysisInputComboBox);
            step.RelatedControls.Add(window.timeAnalysisColumnComboBox);
            step.RelatedControls.Add(window.timeAnalysisLapComboBox);
            step.RelatedControls.Add(window.distanceAnalysisInputComboBox);
            step.RelatedControls.Add(window.distanceAnalysisColumnComboBox);
            step.RelatedControls.Add(window.distanceAnalysisLapComboBox);
            steps.Add(step);

            step = new WizardStep(Properties.Resources.WizardStep_EditTitles);
            step.RelatedControls.Add(window.projectTab);
            step.RelatedControls.Add(window.startTitleButton);
            step.RelatedControls.Add(window.endTitleButton);
            steps.Add(step);

            step = new WizardStep(Properties.Resources.WizardStep_SaveAsTemplate);
            // Each step keeps its own list, so the File menu item is listed again here after
            // appearing in the first step.
            step.RelatedControls.Add(window.fileMenuItem);
            step.RelatedControls.Add(window.saveProjectAsTemplateMenuItem);
            steps.Add(step);
        }
    }
}
