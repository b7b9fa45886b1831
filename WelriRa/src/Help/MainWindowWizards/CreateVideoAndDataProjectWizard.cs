/*
 * Builds a ten-step wizard for a project that combines video and data files. The steps are: create
 * the project, add the video and data inputs, add gauges, synchronize, set start and finish,
 * analyse, trim, edit titles and create the video. The fromWelcomeDialog flag changes only the
 * first step, namely its text and whether the File and New Project menu items are highlighted.
 * Each later step lists the window controls that the base class highlights while that step is
 * shown.
 */
namespace WelriRa.Help.MainWindowWizards
{
    class CreateVideoAndDataProjectWizard : HowToWizard
    {
        public CreateVideoAndDataProjectWizard(WelriRaWindow window, bool fromWelcomeDialog)
             : base(window)
        {
            title = Properties.Resources.Wizard_CreateVideoAndDataProject;

            WizardStep step;

            // When started from the welcome dialog, the first step gets the welcome-dialog text
            // and no related controls, so nothing is highlighted on it.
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

            step = new WizardStep(Properties.Resources.WizardStep_AddDataInputFile);
            // Steps have separate lists, so the project tab is added again for the data-file step.
            step.RelatedControls.Add(window.projectTab);
            step.RelatedControls.Add(window.addDataInputFileButton);
            steps.Add(step);

            step = new WizardStep(Properties.Resources.WizardStep_AddGaugesToProject);
            step.RelatedControls.Add(window.toolboxTabItem);
            step.RelatedControls.Add(window.gaugeListBox);
            step.RelatedControls.Add(window.addGaugeToProjectButton);
            steps.Add(step);

            step = new WizardStep(Properties.Resources.WizardStep_SynchronizeVideoAndData);
            // The synchronize step and the start/finish step share the sync tab, the input combo
            // box and both sliders; the later step adds the closed-map check box and the two
            // start/finish buttons.
            step.RelatedControls.Add(window.SyncTabItem);
            step.RelatedControls.Add(window.InputComboBox);
            // For sliders the base class restyles the thumb found inside them rather than the
            // slider itself.
            step.RelatedControls.Add(window.videoSlider);
            step.RelatedControls.Add(window.mapTimeSlider);
            // A check box matches no exact-type branch in the base class, so it is highlighted
            // through its Foreground as a general Control.
            step.RelatedControls.Add(window.SyncCheckBox);
            steps.Add(step);

            step = new WizardStep(Properties.Resources.WizardStep_SetStartFinish);
            step.RelatedControls.Add(window.SyncTabItem);
            step.RelatedControls.Add(window.InputComboBox);
            step.RelatedControls.Add(window.videoSlider);
            step.RelatedControls.Add(window.mapTimeSlider);
            step.RelatedControls.Add(window.closedMapCheckBox);
            step.RelatedControls.Add(window.setStartFinishButton);
            step.RelatedControls.Add(window.setFinishButton);
            steps.Add(step);

            step = new WizardStep(Properties.Resources.WizardStep_AnalyzeYourData);
            step.RelatedControls.Add(window.analysisByTimeTabItem);
            step.RelatedControls.Add(window.analysisByDistanceTabItem);
            step.RelatedControls.Add(window.timeAnalysisInputComboBox);
            step.RelatedControls.Add(window.timeAnalysisColumnComboBox);
            step.RelatedControls.Add(window.timeAnalysisLapComboBox);
            step.RelatedControls.Add(window.distanceAnalysisInputComboBox);
            step.RelatedControls.Add(window.distanceAnalysisColumnComboBox);
            step.RelatedControls.Add(window.distanceAnalysisLapComboBox);
            steps.Add(step);

            step = new WizardStep(Properties.Resources.WizardStep_TrimVideo);
            step.RelatedControls.Add(window.videoSlider);
            // The adorner must already exist because its thumbs are read here. They get the
            // polygon restyling only if their type is exactly Thumb.
            step.RelatedControls.Add(window.videoSliderAdorner.StartThumb);
            step.RelatedControls.Add(window.videoSliderAdorner.EndThumb);
            steps.Add(step);

            step = new WizardStep(Properties.Resources.WizardStep_EditTitles);
            step.RelatedControls.Add(window.projectTab);
            step.RelatedControls.Add(window.startTitleButton);
            step.RelatedControls.Add(window.endTitleButton);
            steps.Add(step);

            step = new WizardStep(Properties.Resources.WizardStep_CreateVideo);
            // The last step ends on the File menu's create-video item.
            step.RelatedControls.Add(window.fileMenuItem);
            step.RelatedControls.Add(window.createVideoMenuItem);
            steps.Add(step);
        }
    }
}
