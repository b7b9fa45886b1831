using System.Windows;

using WelriRa.Settings;

namespace WelriRa.DataLoggers
{
  /// <summary>
  /// Used to determine whether dalteno data should be extracted
  /// from a video file or not.
  /// </summary>
  public partial class ExtractionPromptDialog : Window
  {
    public ExtractionPromptDialog()
    {
      InitializeComponent();

      // Stays true unless OK is pressed, so closing any other way counts as cancelled.
      Cancelled = true;

      // Preselects the choice saved the last time OK was pressed.
      ExtractData = ApplicationSettings.Singleton.ExtractDalteNoData;
      extractRadioButton.IsChecked = ExtractData;
      dontExtractRadioButton.IsChecked = !ExtractData;
    }

    /// <summary>
    /// Gets whether the user cancelled or not.
    /// </summary>
    public bool Cancelled {
      get;
      set;
    }

    /// <summary>
    /// Gets whether the dalteno data should be extracted from the video file.
    /// </summary>
    public bool ExtractData {
      get;
      set;
    }

    private void OnClickAlwaysPerformAction(object sender, RoutedEventArgs a)
    {
      // The tip is shown at most once. The flag is set before showing, and it also fires when the
      // box is being unchecked.
      if (ApplicationSettings.Singleton.ToldUserHowToReEnablePrompts)
      {
        return;
      }

      ApplicationSettings.Singleton.ToldUserHowToReEnablePrompts = true;
      LanvaVanMessageBox.Show("Prompts can be be enabled/disabled in the LanvaVan Program Options (Tools menu).", "Tip!");
    }

    private void OnOK(object sender, RoutedEventArgs a)
    {
      Cancelled = false;
      ExtractData = extractRadioButton.IsChecked.Value;
      // Only OK saves the choice and the don't-ask-again flag; Cancel leaves settings untouched.
      ApplicationSettings.Singleton.ExtractDalteNoData = ExtractData;
      ApplicationSettings.Singleton.DisableExtractDalteNoDataPrompt = alwaysPerformActionCheckBox.IsChecked.Value;

      Close();
    }

    private void OnCancel(object sender, RoutedEventArgs a)
    {
      Cancelled = true;
      Close();
    }
  }
}
