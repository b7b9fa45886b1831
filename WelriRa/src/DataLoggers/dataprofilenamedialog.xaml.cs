/*
 * Prompts for a data profile name in one of three modes and hands back the result through
 * ProfileName and Cancelled once the window has closed. The constructor picks a starting name by
 * asking DataProfileManager.Singleton.IsProfileNameUnique about candidates with a rising counter
 * until one is free. It then binds the window to itself and the profile list to the manager.
 * Picking a listed profile copies its name into the text box, and OK trims and validates the name
 * before clearing the cancelled flag. Window placement is restored on first activation and stored
 * on closing.
 */
using System;
using System.Windows;
using System.ComponentModel;
using System.Reflection;
using System.Diagnostics;

using WelriRa.Settings;

namespace WelriRa.DataLoggers
{
  /// <summary>
  /// Used to enter a name for a new, cloned or renamed Data Profile.
  /// </summary>
  public partial class DataProfileNameDialog : Window
  {
    private DialogMode dialogMode;
    private string profileName = "New Data Profile";
    /// <summary>
    /// Stays true unless OnOK gets past validation, so closing the window by any other route
    /// reports a cancel.
    /// </summary>
    private bool wasCancelled = true;
    private bool activatedAtLeastOnce = false;
    private string oldProfileName;

    public enum DialogMode { NewProfile = 0, CloneProfile = 1, RenameProfile = 2 };

    /// <summary>
    /// Constructor for adding a new profile.
    /// </summary>
    /// <param name="dialogMode"></param>
    public DataProfileNameDialog(DialogMode dialogMode) : this(dialogMode, null)
    {
    }

    /// <summary>
    /// Constructor for adding, cloning an existing profile, or renaming an existing profile.
    /// </summary>
    /// <param name="dialogMode"></param>
    /// <param name="profileName"></param>
    public DataProfileNameDialog(DialogMode dialogMode, string profileName)
    {
      InitializeComponent();

      this.dialogMode = dialogMode;
      oldProfileName = profileName; // Note: profileName is only not null when cloning or renaming

      switch (this.dialogMode)
      {
        case DialogMode.NewProfile:
          // Starts at 1: if "New Data Profile" is taken, the next tries are "New Data Profile
          // (1)", then "(2)", and so on until one is unique.
          int iNext = 1;
          while (!DataProfileManager.Singleton.IsProfileNameUnique(this.profileName))
          {
            this.profileName = "New Data Profile (" + iNext + ")";
            iNext++;
          }
          okButton.Content = "Add";
          break;

        case DialogMode.CloneProfile:
          Title = "Clone Data Profile";
          // The first candidate already carries (1), so the counter below starts at 2; for a
          // profile named Track the tries are "Track -- Clone (1)", then "Track -- Clone (2)".
          this.profileName = oldProfileName + " -- Clone (1)";
          int iNext2 = 2;
          while (!DataProfileManager.Singleton.IsProfileNameUnique(this.profileName))
          {
            this.profileName = oldProfileName + " -- Clone (" + iNext2 + ")";
            iNext2++;
          }
          break;

        case DialogMode.RenameProfile:
          Title = "Rename Data Profile";
          this.profileName = oldProfileName;
          break;
      }

      // The window is its own binding source for ProfileName, while the list box reads its
      // profiles from the manager.
      this.DataContext = this;
      listBox.DataContext = DataProfileManager.Singleton;

      profileNameTextBox.Focus();
    }

    protected override void OnActivated(EventArgs e)
    {
      base.OnActivated(e);

      // Activated fires each time the window regains focus, so the flag limits the restore to the
      // first time and later activations leave the window where the user put it.
      if (!activatedAtLeastOnce)
      {
        activatedAtLeastOnce = true;
        ApplicationSettings.Singleton.DataProfileNameWindowSettings.RestoreWindowSettings(this);
      }
    }

    protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
    {
      base.OnClosing(e);
      ApplicationSettings.Singleton.DataProfileNameWindowSettings.StoreWindowSettings(this);
    }

    private void OnClickRefreshList(object sender, RoutedEventArgs a)
    {
      try
      {
        DataProfileManager.Singleton.EnumerateProfiles();
      }
      catch (Exception e)
      {
        MessageBox.Show("Exception: " + e.Message + "\n" + e.StackTrace);
      }
    }

    private void OnClickOpenDataProfilesDir(object sender, RoutedEventArgs a)
    {
      try
      {
        Process.Start("explorer", DataProfileManager.Singleton.DataProfilesDirectory);
      }
      catch (Exception e)
      {
        MessageBox.Show("Error starting explorer: " + e.Message, "Error");
        Trace.WriteLine(e.StackTrace);
      }
    }

    private void OnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs a)
    {
      if (listBox.SelectedIndex != -1)
      {
        DataProfile profile = (DataProfile) listBox.SelectedItem;
        profileNameTextBox.Text = profile.Name;
      }
    }

    private void OnOK(object target, RoutedEventArgs e)
    {
      // Trimmed before validation, so surrounding spaces are neither checked nor returned to the
      // caller.
      profileName = profileName.Trim();
      // Check if name is OK before closing
      if (dialogMode != DialogMode.RenameProfile || !oldProfileName.Equals(profileName))
      {
        string error = null;
        // A rename that keeps the old name skips this check; every other case must pass the
        // manager's validation, and on failure its error text is shown while the dialog stays
        // open.
        if (!DataProfileManager.Singleton.IsProfileNameValid(profileName, out error))
        {
          MessageBox.Show(error, "Data Profile Name Error");
          return;
        }
      }

      wasCancelled = false;
      Close();
    }

    private void OnCancel(object target, RoutedEventArgs e)
    {
      Close();
    }

    /// <summary>
    /// Holds the suggested name at first and, after OnOK succeeds, the trimmed name to use.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public string ProfileName {
      get { return profileName; }
      set { profileName = value; }
    }

    public bool Cancelled {
      get { return wasCancelled; }
    }
  }
}
