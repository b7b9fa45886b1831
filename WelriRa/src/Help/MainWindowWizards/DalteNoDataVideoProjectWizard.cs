
/*
 * Builds a how-to wizard for making a video project with no data file. It sets the wizard title
 * and appends eight steps to the inherited steps list, in the order they are added. Each step
 * pairs a resource text with the main-window controls that the step concerns.
 */
namespace WelriRa.Help.MainWindowWizards
{
    class DalteNoDataVideoProjectWizard : HowToWizard
    {
        /// <summary>
        /// Every control is read from the window once, inside this constructor, so the window's
        /// controls must already exist when the wizard is created.
        /// </summary>
        public DalteNoDataVideoProjectWizard(WelriRaWindow window, bool fromWelcomeDialog) : base(window)
        {
            title = Properties.Resources.Wizard_CreateDalteNoDataVideoProject;

            // create new project
            WizardStep step = new WizardStep(fromWelcomeDialog ? Properties.Resources.WizardStep_NewProjectFromWelcomeDialog : Properties.Resources.WizardStep_NewProject);
            // A start from the welcome dialog gets its own step text and no menu controls;
            // otherwise the step links the File menu and its New Project item.
            if (!fromWelcomeDialog)
            {
                step.RelatedControls.Add(window.fileMenuItem);
                step.RelatedControls.Add(window.newProjectMenuItem);
            }
            steps.Add(step);

            // add a video file
            step = new WizardStep(Properties.Resources.WizardStep_AddDalteNoDataVideoInputFile);
            step.RelatedControls.Add(window.projectTab);
            step.RelatedControls.Add(window.addVideoInputFileButton);
            steps.Add(step);
            
            // set start/finish
            step = new WizardStep(Properties.Resources.WizardStep_DalteNoSetStartFinish);
            // The start/finish step gathers six controls, from the sync tab through to the
            // separate finish button.
            step.RelatedControls.Add(window.SyncTabItem);
            step.RelatedControls.Add(window.InputComboBox);
            step.RelatedControls.Add(window.videoSlider);
            step.RelatedControls.Add(window.closedMapCheckBox);
            step.RelatedControls.Add(window.setStartFinishButton);
            step.RelatedControls.Add(window.setFinishButton);
            steps.Add(step);

            // project complete
            step = new WizardStep(Properties.Resources.WizardStep_DalteNoProjectComplete);
            step.RelatedControls.Add(window.projectTab);
            step.RelatedControls.Add(window.fileMenuItem);
            step.RelatedControls.Add(window.createVideoMenuItem);
            steps.Add(step);

            // select data analysis
            step = new WizardStep(Properties.Resources.WizardStep_AnalyzeYourData);
            // The analysis step covers both the by-time and by-distance tabs, each with its own
            // input, column and lap combo boxes.
            step.RelatedControls.Add(window.analysisByTimeTabItem);
            step.RelatedControls.Add(window.analysisByDistanceTabItem);
            step.RelatedControls.Add(window.timeAnalysisInputComboBox);
            step.RelatedControls.Add(window.timeAnalysisColumnComboBox);
            step.RelatedControls.Add(window.timeAnalysisLapComboBox);
            step.RelatedControls.Add(window.distanceAnalysisInputComboBox);
            step.RelatedControls.Add(window.distanceAnalysisColumnComboBox);
            step.RelatedControls.Add(window.distanceAnalysisLapComboBox);
            steps.Add(step);

            // trim video
            step = new WizardStep(Properties.Resources.WizardStep_TrimVideo);
            step.RelatedControls.Add(window.videoSlider);
            // The trim thumbs belong to the slider's adorner, which must be non-null here or the
            // constructor throws.
            step.RelatedControls.Add(window.videoSliderAdorner.StartThumb);
            step.RelatedControls.Add(window.videoSliderAdorner.EndThumb);
            steps.Add(step);
            
            // titles
            step = new WizardStep(Properties.Resources.WizardStep_EditTitles);
            step.RelatedControls.Add(window.projectTab);
            step.RelatedControls.Add(window.startTitleButton);
            step.RelatedControls.Add(window.endTitleButton);
            steps.Add(step);

            // create video
            step = new WizardStep(Properties.Resources.WizardStep_CreateVideo);
            step.RelatedControls.Add(window.projectTab);
            step.RelatedControls.Add(window.fileMenuItem);
            step.RelatedControls.Add(window.createVideoMenuItem);
            steps.Add(step);
        }
    }
}
