/*
 * Builds a five-step wizard for a video-only project: create the project, add a video file, trim
 * it, edit titles and create the video. It uses the same steps and controls as the video-and-data
 * wizard, minus the data, gauge, synchronization and analysis steps.
 */
namespace WelriRa.Help.MainWindowWizards
{
    public class CreateVideoOnlyProjectWizard : HowToWizard
    {
        public CreateVideoOnlyProjectWizard(WelriRaWindow window, bool fromWelcomeDialog)
             : base(window)
        {
            title = Properties.Resources.Wizard_CreateVideoOnlyProject;

            WizardStep step;

            // From the welcome dialog, the first step uses different text and highlights nothing.
            step = new WizardStep(fromWelcomeDialog ? Properties.Resources.WizardStep_NewProjectFromWelcomeDialog : Properties.Resources.WizardStep_NewProject);
            if (fromWelcomeDialog == false)
            {
                step.RelatedControls.Add(window.fileMenuItem);
                step.RelatedControls.Add(window.newProjectMenuItem);
            }
            steps.Add(step);

            step = new WizardStep(Properties.Resources.WizardStep_AddVideoInputFile);
            step.RelatedControls.Add(window.projectTab);
            step.RelatedControls.Add(window.addVideoInputFileButton);
            steps.Add(step);

            step = new WizardStep(Properties.Resources.WizardStep_TrimVideo);
            step.RelatedControls.Add(window.videoSlider);
            // Reading the adorner's thumbs here requires videoSliderAdorner to be set before this
            // constructor runs.
            step.RelatedControls.Add(window.videoSliderAdorner.StartThumb);
            step.RelatedControls.Add(window.videoSliderAdorner.EndThumb);
            steps.Add(step);

            step = new WizardStep(Properties.Resources.WizardStep_EditTitles);
            step.RelatedControls.Add(window.projectTab);
            step.RelatedControls.Add(window.startTitleButton);
            step.RelatedControls.Add(window.endTitleButton);
            steps.Add(step);

            step = new WizardStep(Properties.Resources.WizardStep_CreateVideo);
            step.RelatedControls.Add(window.fileMenuItem);
            step.RelatedControls.Add(window.createVideoMenuItem);
            steps.Add(step);
        }
    }
}
