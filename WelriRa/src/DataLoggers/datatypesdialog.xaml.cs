/*
 * Edits DataProfileManager.Singleton.MappableDataTypes in place: a dictionary of categories keyed
 * by name, each holding a list of data types. The constructor takes a deep copy of that
 * dictionary, and adding, renaming and deleting categories or types then change the live objects
 * and set hasChanges. OK saves through the manager and signals the change, and Apply saves and
 * takes a fresh snapshot. Closing any other way puts the snapshot back as the manager's
 * dictionary. The bool properties are worked out from the current selections and are announced
 * through PropertyChanged after selections or edits change.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Reflection;

using WelriRa.Settings;

namespace WelriRa.DataLoggers
{
  /// <summary>
  /// Used to add, rename and delete the mappable data categories and data types.
  /// </summary>
  public partial class DataTypesDialog : Window, INotifyPropertyChanged
  {
    /// <summary>
    /// Stays true unless OnOK runs, and OnClosing uses it to decide whether to put the snapshot
    /// back.
    /// </summary>
    private bool wasCancelled = true;
    /// <summary>
    /// Deep copy made by StoreOldDataTypes, built from new objects so edits to the live dictionary
    /// do not reach it.
    /// </summary>
    private Dictionary <string, DataProfileManager.DataCategory> oldDataTypes;
    private bool activatedAtLeastOnce = false;
    /// <summary>
    /// Edits since the last save; OnOK saves only when it is set, and OnCancel asks before
    /// discarding them.
    /// </summary>
    private bool hasChanges;
    /// <summary>
    /// Set by any save, from Apply or OK, and never cleared, so a caller can tell that saved data
    /// types changed even if the dialog was later cancelled.
    /// </summary>
    private bool somethingChanged = false;
    /// <summary>
    /// Set by OnCancel when the user declines to lose changes, so the next OnClosing cancels the
    /// close and clears the flag.
    /// </summary>
    private bool stopCancel;

    /// <summary>
    /// Constructor for editing the data types.
    /// </summary>
    public DataTypesDialog() : base()
    {
      InitializeComponent();

      // Save off the old data types
      StoreOldDataTypes();

      // Both views sort their items, categories by dictionary key and types by Name, so the order
      // of the underlying collections does not matter.
      categoriesListBox.Items.SortDescriptions.Add(new SortDescription("Key", ListSortDirection.Ascending));
      typesListBox.Items.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
    }

    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged(string name)
    {
      PropertyChangedEventHandler handler = PropertyChanged;
      if (handler != null)
      handler(this, new PropertyChangedEventArgs(name));
    }

    protected override void OnActivated(EventArgs e)
    {
      base.OnActivated(e);

      if (!activatedAtLeastOnce)
      {
        activatedAtLeastOnce = true;
        ApplicationSettings.Singleton.DataTypesWindowSettings.RestoreWindowSettings(this);
        // DataContext is set only here, on first activation, after the window settings are
        // restored.
        DataContext = this;
      }
    }

    protected override void OnClosing(CancelEventArgs e)
    {
      if (stopCancel)
      {
        stopCancel = false;
        e.Cancel = true;
        return;
      }

      base.OnClosing(e);
      // The snapshot replaces the manager's dictionary only when the close goes ahead and did not
      // come from OK; because Apply refreshes the snapshot, a cancel reverts to the last applied
      // state.
      if (!e.Cancel && wasCancelled)
      {
        DataProfileManager.Singleton.MappableDataTypes = oldDataTypes;
      }
      ApplicationSettings.Singleton.DataTypesWindowSettings.StoreWindowSettings(this);
    }

    private void OnCategorySelectionChanged(object sender, SelectionChangedEventArgs a)
    {
      if (categoriesListBox.SelectedIndex >= 0)
      {
        KeyValuePair<string, DataProfileManager.DataCategory> c = (KeyValuePair<string, DataProfileManager.DataCategory>)categoriesListBox.SelectedItem;
        // Shows the live DataTypes list of the selected category, so edits change the manager's
        // data directly; only Cancel or closing without OK restores it.
        typesListBox.ItemsSource = c.Value.DataTypes;
      }
      else
      {
        typesListBox.ItemsSource = null;
      }

      // Scrolls back to the top so a newly shown category starts at its first type.
      if (typesListBox.Items.Count > 0)
      {
        typesListBox.ScrollIntoView(typesListBox.Items[0]);
      }

      // These properties are worked out from the selection, so bindings must be told that they may
      // have changed.
      OnPropertyChanged("HasACategorySelected");
      OnPropertyChanged("CanModifyCategory");
      OnPropertyChanged("CanAddToCategory");
    }

    /**
     * ADD CATEGORY
     */
    private void OnNewCategory(object sender, RoutedEventArgs a)
    {
      // Passing true asks the name dialog for a category name; the new category is created as not
      // read-only.
      DataCategoryOrTypeNameDialog dialog = new DataCategoryOrTypeNameDialog(true, null, null);
      dialog.ShowDialog();
      if (!dialog.Cancelled)
      {
        DataProfileManager.DataCategory dataCategory = new DataProfileManager.DataCategory(dialog.Text, false);
        DataProfileManager.Singleton.MappableDataTypes.Add(dialog.Text, dataCategory);

        // Clearing and restoring DataContext makes the list rebind, so it shows the changed
        // dictionary before the new category is selected.
        categoriesListBox.DataContext = null;
        categoriesListBox.DataContext = this;
        SelectCategory(dataCategory);
        hasChanges = true;
        OnPropertyChanged("HasChanges");
      }
    }

    private void OnLeftButtonDownOnCategory(object target, MouseButtonEventArgs e)
    {
      // A double-click opens the rename dialog, but only for a category that is not read-only.
      if (CanModifyCategory && e.ClickCount == 2 && e.OriginalSource != this)
      {
        OnRenameCategory(null, null);
      }
    }

    private void OnRenameCategory(object sender, RoutedEventArgs a)
    {
      KeyValuePair<string, DataProfileManager.DataCategory> keyValue = (KeyValuePair<string, DataProfileManager.DataCategory>)categoriesListBox.SelectedItem;

      DataCategoryOrTypeNameDialog dialog = new DataCategoryOrTypeNameDialog(true, keyValue.Key, null);
      dialog.ShowDialog();
      if (!dialog.Cancelled)
      {
        DataProfileManager.DataCategory cat = keyValue.Value;
        // The key must follow the name, so the entry is removed under the old name before renaming
        // and then re-added with the same object. Its types take the new name as their Category.
        DataProfileManager.Singleton.MappableDataTypes.Remove(cat.Name);
        cat.Name = dialog.Text;
        foreach (DataProfileManager.DataType dt in cat.DataTypes)
        {
          dt.Category = dialog.Text;
        }
        DataProfileManager.Singleton.MappableDataTypes.Add(dialog.Text, cat);

        categoriesListBox.DataContext = null;
        categoriesListBox.DataContext = this;
        SelectCategory(cat);
        hasChanges = true;
        OnPropertyChanged("HasChanges");
      }
    }

    private void OnDeleteCategory(object sender, RoutedEventArgs a)
    {
      MessageBoxResult result = MessageBox.Show("Are you sure you wish to delete this data category, and all its data types?", 
                                                "Delete Data Category?", MessageBoxButton.YesNo);
      if (result != MessageBoxResult.Yes)
      {
        return;
      }

      KeyValuePair<string, DataProfileManager.DataCategory> keyValue = (KeyValuePair<string, DataProfileManager.DataCategory>)categoriesListBox.SelectedItem;
      // Removing the key drops the category together with every data type in its list.
      DataProfileManager.Singleton.MappableDataTypes.Remove(keyValue.Key);

      categoriesListBox.DataContext = null;
      categoriesListBox.DataContext = this;
      hasChanges = true;
      OnPropertyChanged("HasChanges");
    }

    
    /**
     * TYPE NAMES
     */
    private void OnTypeSelectionChanged(object sender, SelectionChangedEventArgs a)
    {
      OnPropertyChanged("CanModifyType");
    }

    private void OnNewType(object sender, RoutedEventArgs a)
    {
      KeyValuePair<string, DataProfileManager.DataCategory> keyValue = (KeyValuePair<string, DataProfileManager.DataCategory>)categoriesListBox.SelectedItem;

      // False asks for a type name; the selected category's key is passed to the dialog and also
      // becomes the new type's Category.
      DataCategoryOrTypeNameDialog dialog = new DataCategoryOrTypeNameDialog(false, keyValue.Key, null);
      dialog.ShowDialog();
      if (!dialog.Cancelled)
      {
        DataProfileManager.DataType dt = new DataProfileManager.DataType(keyValue.Key, dialog.Text, false);

        keyValue.Value.DataTypes.Add(dt);

        // ItemsSource is reset to null and back so the list shows the changed list before the new
        // type is selected and scrolled to.
        typesListBox.ItemsSource = null;
        typesListBox.ItemsSource = keyValue.Value.DataTypes;
        typesListBox.SelectedItem = dt;
        typesListBox.ScrollIntoView(dt);

        hasChanges = true;
        OnPropertyChanged("HasChanges");
      }
    }

    private void OnLeftButtonDownOnType(object target, MouseButtonEventArgs e)
    {
      if (CanModifyType && e.ClickCount == 2 && e.OriginalSource != this)
      {
        OnRenameType(null, null);
      }
    }

    private void OnRenameType(object sender, RoutedEventArgs a)
    {
      KeyValuePair<string, DataProfileManager.DataCategory> keyValue = (KeyValuePair<string, DataProfileManager.DataCategory>)categoriesListBox.SelectedItem;
      DataProfileManager.DataType selectedType = (DataProfileManager.DataType)typesListBox.SelectedItem;

      // The type's current category and name go to the dialog; only Name is changed afterwards,
      // and Category stays as it is.
      DataCategoryOrTypeNameDialog dialog = new DataCategoryOrTypeNameDialog(false, selectedType.Category, selectedType.Name);
      dialog.ShowDialog();
      if (!dialog.Cancelled)
      {
        selectedType.Name = dialog.Text;

        typesListBox.ItemsSource = null;
        typesListBox.ItemsSource = keyValue.Value.DataTypes;
        typesListBox.SelectedItem = selectedType;
        typesListBox.ScrollIntoView(selectedType);

        hasChanges = true;
        OnPropertyChanged("HasChanges");
      }
    }
    
    private void OnDeleteType(object sender, RoutedEventArgs a)
    {
      KeyValuePair<string, DataProfileManager.DataCategory> keyValue = (KeyValuePair<string, DataProfileManager.DataCategory>)categoriesListBox.SelectedItem;
      DataProfileManager.DataType dataType = (DataProfileManager.DataType) typesListBox.SelectedItem;

      // Removes from the live list only; the snapshot keeps its copy until Apply or OK.
      keyValue.Value.DataTypes.Remove(dataType);

      typesListBox.ItemsSource = null;
      typesListBox.ItemsSource = keyValue.Value.DataTypes;

      hasChanges = true;
      OnPropertyChanged("HasChanges");
    }

    private void OnApply(object sender, RoutedEventArgs a)
   {
      // Saves now and makes the saved state the new snapshot, so a later cancel reverts only the
      // edits made after this point.
      somethingChanged = true;
      DataProfileManager.Singleton.SaveCustomDataTypes();
      StoreOldDataTypes();
      hasChanges = false;
      OnPropertyChanged("HasChanges");
    }

    private void OnOK(object sender, RoutedEventArgs a)
    {
      // Unchanged data is neither saved nor announced, and MapableDataTypesChanged is called only
      // here, not by Apply.
      if (hasChanges)
      {
        somethingChanged = true;
        DataProfileManager.Singleton.SaveCustomDataTypes();
        DataProfileManager.Singleton.MapableDataTypesChanged();
      }

      wasCancelled = false;
      Close();
    }

    private void OnCancel(object sender, RoutedEventArgs a)
    {
      a.Handled = true;
      if (HasChanges)
      {
        MessageBoxResult result = MessageBox.Show("You have modified data types, are you sure you wish to lose your changes?", 
                                                  "Lose Changes?", MessageBoxButton.YesNo);
        if (result != MessageBoxResult.Yes)
        {
          stopCancel = true;
          return;
        }
      }

      // OnClosing swaps the snapshot back in.
      Close();
    }

    public void StoreOldDataTypes()
    {
      // Each call replaces the snapshot; categories and types are recreated with the same names
      // and read-only flags and keyed by category name.
      oldDataTypes = new Dictionary<string, DataProfileManager.DataCategory>();
      // Deep copy
      foreach (KeyValuePair<string, DataProfileManager.DataCategory> e in DataProfileManager.Singleton.MappableDataTypes)
      {
        DataProfileManager.DataCategory c = e.Value;
        DataProfileManager.DataCategory d = new DataProfileManager.DataCategory(c.Name, c.IsReadOnly);
        foreach (DataProfileManager.DataType dt in c.DataTypes)
        {
          DataProfileManager.DataType newDt = new DataProfileManager.DataType(dt.Category, dt.Name, dt.IsReadOnly);
          d.DataTypes.Add(newDt);
        }
        oldDataTypes.Add(c.Name, d);
      }
    }

    /// <summary>
    /// Matches the category object by reference, then selects and scrolls to its entry in the
    /// sorted view.
    /// </summary>
    private void SelectCategory(DataProfileManager.DataCategory dataCategory)
    {
      int index = 0;
      foreach (KeyValuePair<string, DataProfileManager.DataCategory> keyValue in categoriesListBox.Items)
      {
        if (keyValue.Value == dataCategory)
        {
          categoriesListBox.SelectedItem = keyValue;
          categoriesListBox.ScrollIntoView(keyValue);
        }
        index++;
      }
    }

    [Obfuscation(Exclude = true)]
    public IDictionary <string, DataProfileManager.DataCategory> Categories {
      // Returns the manager's live dictionary, which after a cancel is the restored snapshot.
      get { return DataProfileManager.Singleton.MappableDataTypes; }
    }

    [Obfuscation(Exclude = true)]
    public bool CanModifyCategory {
      get
      {
        if (categoriesListBox.SelectedItem == null)
        {
          return false;
        }
        return !((KeyValuePair<string, DataProfileManager.DataCategory>)categoriesListBox.SelectedItem).Value.IsReadOnly;
      }
    }

    [Obfuscation(Exclude = true)]
    public bool CanAddToCategory
    {
      get
      {
        if (categoriesListBox.SelectedItem == null)
        {
          return false;
        }
        KeyValuePair<string, DataProfileManager.DataCategory> cat = (KeyValuePair<string, DataProfileManager.DataCategory>) categoriesListBox.SelectedItem;
        // The required and lap timing input categories can be selected but cannot take new types.
        return !cat.Key.Equals(DataProfileManager.Singleton.RequiredCategoryName) 
            && !cat.Key.Equals(DataProfileManager.Singleton.LapTimingInputsCategoryName);
      }
    }

    [Obfuscation(Exclude = true)]
    public bool CanModifyType {
      get
      {
        if (typesListBox.SelectedItem == null)
        {
          return false;
        }
        // A read-only type reports false, which also stops the double-click from opening the
        // rename dialog.
        return !((DataProfileManager.DataType)typesListBox.SelectedItem).IsReadOnly;
      }
    }

    [Obfuscation(Exclude = true)]
    public bool HasACategorySelected
    {
      get { return categoriesListBox.SelectedItem != null; }
    }

    [Obfuscation(Exclude = true)]
    public bool HasChanges {
      get { return hasChanges; }
    }

    [Obfuscation(Exclude = true)]
    public bool Cancelled {
      get { return wasCancelled; }
    }

    [Obfuscation(Exclude = true)]
    public bool SomethingChanged {
      get { return somethingChanged; }
    }
  }
}
