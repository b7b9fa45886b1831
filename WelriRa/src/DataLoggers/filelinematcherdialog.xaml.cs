using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

using WelriRa.Settings;

namespace WelriRa.DataLoggers
{
  /// <summary>
  /// Used to get settings for a data file line matcher.  Such a matcher will match a line based
  /// upon text.  For example, one might use a line matcher to find the first data profile
  /// line matching "laptime" within a data file for a particular profile.  The user could then specify
  /// that this matcher requires the line to contain "laptime" somewhere in the line, or the user could
  /// specify that the line must only match the string "laptime" within the line.
  /// </summary>
  public partial class FileLineMatcherDialog : Window
  {
    private bool wasCancelled = true;
    private string matchText;
    private bool matchWholeString;
    private bool ignoreCase;
    private bool activatedAtLeastOnce = false;

    public FileLineMatcherDialog(string lineText)
    {
      InitializeComponent();

      // Store off text to match
      this.matchText = lineText;
      // Set again on first activation, after window settings are restored.
      this.DataContext = this;
    }

    protected override void OnActivated(EventArgs e)
    {
      base.OnActivated(e);

      if (!activatedAtLeastOnce)
      {
        activatedAtLeastOnce = true;
        ApplicationSettings.Singleton.FileLineMatcherWindowSettings.RestoreWindowSettings(this);
        this.DataContext = this;
      }
    }

    protected override void OnClosing(CancelEventArgs e)
    {
      base.OnClosing(e);
      ApplicationSettings.Singleton.FileLineMatcherWindowSettings.StoreWindowSettings(this);
    }

    private void OnOK(object target, RoutedEventArgs e)
    {
      // Text that is only whitespace is rejected. Accepted text is kept untrimmed, and a null
      // lineText makes Trim throw.
      if (string.IsNullOrEmpty(matchText.Trim()))
      {
        MessageBox.Show("You must provide text to match against.", "No Match Text");
        return;
      }

      // Read from the radio buttons only on OK. "Contains" is checked by default, and after a
      // Cancel this stays false.
      matchWholeString = matchesRadioButton.IsChecked == true;
      wasCancelled = false;
      Close();
    }

    private void OnCancel(object target, RoutedEventArgs e)
    {
      Close();
    }

    [Obfuscation(Exclude = true)]
    public string MatchText {
      // MatchText and IgnoreCase update live through their bindings, so they hold the edited
      // values even after Cancel; callers check Cancelled first.
      get { return matchText; }
      set { matchText = value; }
    }

    [Obfuscation(Exclude = true)]
    public bool MatchWholeString {
      get { return matchWholeString; }
    }

    [Obfuscation(Exclude = true)]
    public bool IgnoreCase {
      get { return ignoreCase; }
      set { ignoreCase = value; }
    }

    public bool Cancelled {
      get { return wasCancelled; }
    }
  }
}
